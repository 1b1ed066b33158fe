/*
 * Plain data holder for one trading day; StaticGlobalVariables.CurrentTradingDay holds an
 * instance.
 */
using System;

namespace TorraTia.Classes
{
    public class TradingDayDTO
    {
        public DateTime TradingDate { get; set; }
        public long TradingDateID { get; set; }
        public bool TradingLocked { get; set; }
        public bool Completed { get; set; }
    }
}
