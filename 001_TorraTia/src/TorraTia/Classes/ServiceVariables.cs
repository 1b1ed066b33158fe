/*
 * Keeps process-wide static state shared by every caller and reads the database server's clock;
 * the static properties are null or zero until something assigns them.
 */
using TorraTia.Classes;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using TorraTia.Enums;
using System.Timers;

namespace TorraTia.Classes
{
    public static class StaticGlobalVariables
    {
        public static TradingDayDTO CurrentTradingDay { get; set; }
        public static Dictionary<string, string> SystemDefaultList { get; set; }
        public static string OnlineServiceAPI { get; set; }
        public static decimal InclusiveVatFactor { get; set; }
        public static DateTime GetCurrentServerDate()
        {
            try
            {
                using (var context = new PosEntities())
                {
                    var dateTime = context.Database.SqlQuery<DateTime>("SELECT CURRENT_TIMESTAMP").First();

                    return dateTime;
                }
            }
            catch (Exception)
            {
                // On any exception the local machine clock is used instead, so the caller always
                // gets a time, though not always the server's.
                return DateTime.Now;
            }
        }



    }



}
