/*
 * Entity classes for stock items, their counts and movements, settings, users, tenders and trading
 * days, with navigation properties linking them. Scalar ID properties hold the foreign key values,
 * and virtual navigation properties expose the related objects; being virtual lets Entity
 * Framework substitute lazy-loading proxies. Each class that has collection properties fills every
 * one of them with an empty HashSet in its constructor, so code can add to a new instance without
 * null checks. Nullable<T> properties mark columns that may hold no value.
 */
using System;
using System.Collections.Generic;
namespace TorraTia
{
    /// <summary>
    /// A stockable item with its cost, VAT, holding group and store, linked to one Product and to
    /// its counts, movements and sale lines.
    /// </summary>
    public class Stock_Item
    {
        public Stock_Item()
        {
            this.Sales_Transaction_Line = new HashSet<Sales_Transaction_Line>();
            this.Stock_Item_Count = new HashSet<Stock_Item_Count>();
            this.Quarintine_Rel_Line = new HashSet<Quarintine_Rel_Line>();
            this.SSB_Item = new HashSet<SSB_Item>();
            this.Stock_Movement = new HashSet<Stock_Movement>();
        }

        public long Stock_Item_ID { get; set; }
        public string Item_Description { get; set; }
        public long Product_ID { get; set; }
        public string Stock_Code { get; set; }
        public int Item_Stock_Type_ID { get; set; }
        public string Serial_Number { get; set; }
        public decimal Unit_Cost { get; set; }
        public int Stock_Holding_Group_ID { get; set; }
        public long Store_ID { get; set; }
        public Nullable<System.DateTime> Target_Release_Date { get; set; }
        public string Source_Contract { get; set; }
        public Nullable<long> Consignment_Supplier_ID { get; set; }
        public Nullable<decimal> Consignment_Percentage { get; set; }
        public decimal Vat { get; set; }
        public bool Is_Cost_Price_Inclusive { get; set; }
        public Nullable<System.DateTime> Original_Purchase_Date { get; set; }
        public Nullable<System.DateTime> Sales_Date { get; set; }
        public Nullable<decimal> Sales_Ex_Price { get; set; }
        public Nullable<long> Buyshop_Trans_Line_ID { get; set; }
        /// <summary>
        /// This and the other Nullable&lt;bool&gt; flags have three states, so code must handle
        /// null apart from false, for example by testing == true.
        /// </summary>
        public Nullable<bool> is_Client_Stock { get; set; }
        public Nullable<System.DateTime> Last_Stock_Age_Change { get; set; }
        public string Last_Stock_Age_Reason { get; set; }
        public Nullable<bool> CCF_Funded { get; set; }
        public Nullable<bool> Locked { get; set; }
        public Nullable<long> Locking_User_ID { get; set; }
        public Nullable<bool> Soiled { get; set; }
        public virtual ICollection<Sales_Transaction_Line> Sales_Transaction_Line { get; set; }
        public virtual ICollection<Stock_Item_Count> Stock_Item_Count { get; set; }
        public virtual ICollection<Quarintine_Rel_Line> Quarintine_Rel_Line { get; set; }
        public virtual ICollection<SSB_Item> SSB_Item { get; set; }
        public virtual ICollection<Stock_Movement> Stock_Movement { get; set; }
        public virtual Product Product { get; set; }
    }
    /// <summary>
    /// Ties a Stock_Count to one stock item, a holding group ID and a store ID.
    /// </summary>
    public class Stock_Item_Count
    {
        public long Stock_Item_Count_ID { get; set; }
        public long Stock_Item_ID { get; set; }
        public int Stock_Holding_Group_ID { get; set; }
        public int Stock_Count { get; set; }
        public long Store_ID { get; set; }
        public virtual Stock_Item Stock_Item { get; set; }
    }
    /// <summary>
    /// One audit row per stock change, recording the item, product, store, holding group and user,
    /// the units moved in or out, and the counts before and after.
    /// </summary>
    public class Stock_Movement
    {
        public long Stock_Movement_ID { get; set; }
        public System.DateTime Movement_Date { get; set; }
        public int Item_Stock_Type_ID { get; set; }
        /// <summary>
        /// StockMovementBusiness sets both Stock_In and Stock_Out from int arguments, so its rows
        /// never leave them null, although the columns accept null.
        /// </summary>
        public Nullable<int> Stock_In { get; set; }
        public Nullable<int> Stock_Out { get; set; }
        /// <summary>
        /// No navigation property covers Source_Document_ID. It is read together with
        /// Source_Document_Type_ID, which CreateStockMovement fills from SourceDocumentTypeE: 7 for
        /// a sales transaction and 31 for an online one.
        /// </summary>
        public long Source_Document_ID { get; set; }
        public int Source_Document_Type_ID { get; set; }
        /// <summary>
        /// CreateStockMovement sets Reason to an empty string and leaves Notes null.
        /// </summary>
        public string Reason { get; set; }
        public string Notes { get; set; }
        public long System_User_ID { get; set; }
        public int Stock_Holding_Group_ID { get; set; }
        public long Product_ID { get; set; }
        public long Store_ID { get; set; }
        public long Stock_Item_ID { get; set; }
        /// <summary>
        /// Filled from the OldCount and NewCount that the count stored procedure returns; both stay
        /// null until UpdateStockCount has run on the row.
        /// </summary>
        public Nullable<int> Prev_Count_Val { get; set; }
        public Nullable<int> New_Count_Val { get; set; }
        public virtual Stock_Item Stock_Item { get; set; }
        public virtual System_User System_User { get; set; }
        public virtual Product Product { get; set; }
    }
    /// <summary>
    /// A keyed setting with separate typed value columns; a reader must know which column applies
    /// to a given key, since any of the nullable ones may be empty.
    /// </summary>
    public class SystemSetting
    {
        public int SystemSettingId { get; set; }
        public string SettingKey { get; set; }
        public int SettingCategoryId { get; set; }
        public string SettingValueString { get; set; }
        public Nullable<int> SettingValueInt { get; set; }
        public Nullable<decimal> SettingValueDecimal { get; set; }
        public Nullable<bool> SettingValueBit { get; set; }
        public int TypeFlag { get; set; }
    }
    /// <summary>
    /// A name and string value pair; StaticGlobalVariables.SystemDefaultList has the same
    /// string-to-string shape.
    /// </summary>
    public class System_Default
    {
        public long System_Default_ID { get; set; }
        public string Default_Name { get; set; }
        public string Default_Value { get; set; }
    }

    /// <summary>
    /// A staff user record with personal, address, employment and login fields, plus links to the
    /// sessions, transactions, trading days and other rows that refer to it.
    /// </summary>
    public class System_User
    {
        public System_User()
        {
            this.Cashier_Session = new HashSet<Cashier_Session>();
            this.Sales_Transaction = new HashSet<Sales_Transaction>();
            this.Sales_Transaction1 = new HashSet<Sales_Transaction>();
            this.Sales_Transaction_Line = new HashSet<Sales_Transaction_Line>();
            this.Sales_Transaction_Line1 = new HashSet<Sales_Transaction_Line>();
            this.System_User1 = new HashSet<System_User>();
            this.Trading_Day = new HashSet<Trading_Day>();
            this.Quarantine_Release = new HashSet<Quarantine_Release>();
            this.Quarintine_Rel_Line = new HashSet<Quarintine_Rel_Line>();
            this.Quarintine_Rel_Line1 = new HashSet<Quarintine_Rel_Line>();
            this.Quarintine_Rel_Line2 = new HashSet<Quarintine_Rel_Line>();
            this.SSBs = new HashSet<SSB>();
            this.SSBs1 = new HashSet<SSB>();
            this.SSBs2 = new HashSet<SSB>();
            this.Stock_Movement = new HashSet<Stock_Movement>();
            this.Products = new HashSet<Product>();
        }

        public long System_User_ID { get; set; }
        public int Salutation_ID { get; set; }
        public string First_Name { get; set; }
        public string Middle_Name { get; set; }
        public string Surname { get; set; }
        public string ID_Number { get; set; }
        public int Identity_Type_ID { get; set; }
        public System.DateTime Date_Of_Birth { get; set; }
        public string Preferred_Name { get; set; }
        public bool Gender_Code { get; set; }
        public string Home_Address_1 { get; set; }
        public string Home_Address_2 { get; set; }
        public string Suburb { get; set; }
        public string Postal_Code { get; set; }
        public Nullable<long> City_ID { get; set; }
        public string Contact_No { get; set; }
        public string Cell_Number { get; set; }
        public string Email_Address { get; set; }
        public Nullable<int> Marital_Status_ID { get; set; }
        public Nullable<int> Ethnicity_ID { get; set; }
        public System.DateTime Start_Date { get; set; }
        public Nullable<System.DateTime> Termination_Date { get; set; }
        public Nullable<decimal> Leave_Entitlement { get; set; }
        public Nullable<decimal> Leave_Carried { get; set; }
        public Nullable<decimal> GP_Percentage { get; set; }
        public string Login_Name { get; set; }
        public string Password { get; set; }
        public Nullable<long> Supervisor_ID { get; set; }
        public string Sales_Code { get; set; }
        public Nullable<System.DateTime> Last_Password_Reset { get; set; }
        public string Postal_Address_1 { get; set; }
        public string Postal_Address_2 { get; set; }
        public string Postal_Suburb { get; set; }
        public string Postal_Post_Code { get; set; }
        public Nullable<long> Postal_City_ID { get; set; }
        public long Store_ID { get; set; }
        public Nullable<bool> Locked { get; set; }
        public Nullable<bool> Certification_Completed { get; set; }
        public Nullable<long> Global_User_ID { get; set; }
        public int AccountType { get; set; }
        public Nullable<int> TerminationReasonID { get; set; }
        public Nullable<bool> Reorder_Override_Authority { get; set; }
        public Nullable<bool> Par_Override_Authority { get; set; }
        public Nullable<bool> Reorder_On_Order { get; set; }
        public virtual ICollection<Cashier_Session> Cashier_Session { get; set; }
        public virtual ICollection<Sales_Transaction> Sales_Transaction { get; set; }
        /// <summary>
        /// Suffixed collections such as Sales_Transaction1 or SSBs2 hold the same entity type
        /// reached through a different relationship, so pick the one whose foreign key is wanted.
        /// </summary>
        public virtual ICollection<Sales_Transaction> Sales_Transaction1 { get; set; }
        public virtual ICollection<Sales_Transaction_Line> Sales_Transaction_Line { get; set; }
        public virtual ICollection<Sales_Transaction_Line> Sales_Transaction_Line1 { get; set; }
        /// <summary>
        /// System_User1 and System_User2 form a self-relationship: a collection of users on one
        /// side and a single user on the other.
        /// </summary>
        public virtual ICollection<System_User> System_User1 { get; set; }
        public virtual System_User System_User2 { get; set; }
        public virtual ICollection<Trading_Day> Trading_Day { get; set; }
        public virtual ICollection<Quarantine_Release> Quarantine_Release { get; set; }
        public virtual ICollection<Quarintine_Rel_Line> Quarintine_Rel_Line { get; set; }
        public virtual ICollection<Quarintine_Rel_Line> Quarintine_Rel_Line1 { get; set; }
        public virtual ICollection<Quarintine_Rel_Line> Quarintine_Rel_Line2 { get; set; }
        public virtual ICollection<SSB> SSBs { get; set; }
        public virtual ICollection<SSB> SSBs1 { get; set; }
        public virtual ICollection<SSB> SSBs2 { get; set; }
        public virtual ICollection<Stock_Movement> Stock_Movement { get; set; }
        public virtual ICollection<Product> Products { get; set; }
    }

    /// <summary>
    /// A payment line within a cashier session, holding the amount, card or voucher details, and
    /// change and rounding.
    /// </summary>
    public class Tender
    {
        public long Tender_ID { get; set; }
        /// <summary>
        /// Source_Document_ID pairs with Tender_Source_ID, whose known codes are the TenderSourceE
        /// values 1, 3 and 8.
        /// </summary>
        public int Tender_Source_ID { get; set; }
        public decimal Tender_Amount { get; set; }
        public long Source_Document_ID { get; set; }
        public Nullable<int> Card_Type_ID { get; set; }
        public Nullable<int> Credit_Card_Type_ID { get; set; }
        public string Card_Number { get; set; }
        public string Card_Holder { get; set; }
        public string Reference_Number { get; set; }
        public string Card_Name { get; set; }
        public string Voucher_Number { get; set; }
        public long Cashier_Session_ID { get; set; }
        public Nullable<int> Voucher_Type_ID { get; set; }
        public string Voucher_Description { get; set; }
        public string Credit_Initiator { get; set; }
        public Nullable<long> Store_ID { get; set; }
        public Nullable<System.DateTime> Expiry_Date { get; set; }
        /// <summary>
        /// Tender_Type_ID is nullable while Tender_Source_ID is not, so a tender may have no type;
        /// TenderTypeE defines only 10.
        /// </summary>
        public Nullable<int> Tender_Type_ID { get; set; }
        public Nullable<decimal> Change_Amount { get; set; }
        public Nullable<decimal> Rounding { get; set; }
        public virtual Tender_Source Tender_Source { get; set; }
        public virtual Tender_Type Tender_Type { get; set; }
        public virtual Cashier_Session Cashier_Session { get; set; }
    }
    /// <summary>
    /// A lookup row with an ID and a description; Tenders lists the tenders that use it.
    /// </summary>
    public class Tender_Source
    {
        public Tender_Source()
        {
            this.Tenders = new HashSet<Tender>();
        }
        public int Tender_Source_ID { get; set; }
        public string Description { get; set; }
        public virtual ICollection<Tender> Tenders { get; set; }
    }
    /// <summary>
    /// Same shape as Tender_Source, for Tender_Type_ID.
    /// </summary>
    public class Tender_Type
    {
        public Tender_Type()
        {
            this.Tenders = new HashSet<Tender>();
        }
        public int Tender_Type_ID { get; set; }
        public string Description { get; set; }
        public virtual ICollection<Tender> Tenders { get; set; }
    }
    /// <summary>
    /// A store's trading day with its lock state, day-end progress timestamps, success flag and
    /// last error.
    /// </summary>
    public class Trading_Day
    {
        public Trading_Day()
        {
            this.Cashier_Session = new HashSet<Cashier_Session>();
        }
        public long Trading_Day_ID { get; set; }
        public Nullable<long> System_User_ID { get; set; }
        public Nullable<System.DateTime> Completed_Date { get; set; }
        public Nullable<long> Store_ID { get; set; }
        /// <summary>
        /// The matching fields in TradingDayDTO are non-nullable, so copying Trading_Date or
        /// Trading_Locked into it needs a value for null; GetValueOrDefault would give
        /// DateTime.MinValue and false.
        /// </summary>
        public Nullable<System.DateTime> Trading_Date { get; set; }
        public Nullable<bool> Trading_Locked { get; set; }
        public Nullable<System.DateTime> Day_End_Started { get; set; }
        public Nullable<System.DateTime> Day_End_Completed { get; set; }
        public Nullable<bool> Day_End_Success { get; set; }
        public string Last_Error { get; set; }
        public Nullable<System.DateTime> Day_End_Upload_Complete { get; set; }
        public Nullable<long> Day_End_User_Session_ID { get; set; }
        public Nullable<System.DateTime> InitialDayendStart { get; set; }
        public virtual ICollection<Cashier_Session> Cashier_Session { get; set; }
        public virtual System_User System_User { get; set; }
    }
}
