/*
 * Represents one cashier session as a data record, pairing scalar IDs, times and the cash float
 * with navigation properties to its user, its trading day and its related sales, tender and SSB
 * records.
 */
namespace TorraTia

{
    using System;
    using System.Collections.Generic;

    public class Cashier_Session
    {
        public Cashier_Session()
        {
            // Collections start empty rather than null, so a new session can be added to or
            // counted straight away.
            this.Sales_Transaction = new HashSet<Sales_Transaction>();
            this.Tenders = new HashSet<Tender>();
            this.SSBs = new HashSet<SSB>();
            this.SSB_Payment = new HashSet<SSB_Payment>();
            this.SSB_Till_Transaction = new HashSet<SSB_Till_Transaction>();
        }

        public long Cashier_Session_ID { get; set; }
        /// <summary>
        /// Nullable IDs may stay unset, while Trading_Day_ID and Store_ID default to 0.
        /// </summary>
        public Nullable<long> System_User_ID { get; set; }
        public Nullable<System.DateTime> Session_Start { get; set; }
        public Nullable<System.DateTime> Session_End { get; set; }
        public long Trading_Day_ID { get; set; }
        public Nullable<decimal> Cash_Float_Total { get; set; }
        public Nullable<long> Till_Point_ID { get; set; }
        public int Session_Type_ID { get; set; }
        public long Store_ID { get; set; }

        /// <summary>
        /// Nothing here keeps these objects in step with the matching ID fields.
        /// </summary>
        public virtual System_User System_User { get; set; }
        public virtual Trading_Day Trading_Day { get; set; }
        public virtual ICollection<Sales_Transaction> Sales_Transaction { get; set; }
        public virtual ICollection<Tender> Tenders { get; set; }
        public virtual ICollection<SSB> SSBs { get; set; }
        public virtual ICollection<SSB_Payment> SSB_Payment { get; set; }
        public virtual ICollection<SSB_Till_Transaction> SSB_Till_Transaction { get; set; }
    }
}
