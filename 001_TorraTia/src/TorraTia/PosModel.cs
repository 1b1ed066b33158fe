/*
 * Declares the entity classes for a point-of-sale database, the Entity Framework 6 context
 * `PosEntities` that exposes them as `DbSet` properties, and the entry point and installer that
 * host the program as a Windows service named TorraTia. Each entity is a plain property bag:
 * scalar properties hold column values, and virtual properties link to related rows or to
 * collections of them. Classes on the "one" side of a relation create their collections as empty
 * `HashSet` instances in the constructor. Code elsewhere creates a `PosEntities`, queries or
 * changes these sets and saves through it. `Main` hands a `TorraTia` instance to
 * `ServiceBase.Run`, and `ProjectInstaller` registers it under the same name.
 */
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Lookup row for categories of service errors; `ServiceErrorLog` rows point back to one of
    /// these through their `ErrorTypeId`.
    /// </summary>
    public class ErrorType
    {
        public ErrorType()
        {
            // Starting with an empty set means a newly built instance can have logs added straight
            // away without a null check; rows loaded by EF may get the collection replaced or
            // filled by the framework.
            this.ServiceErrorLogs = new HashSet<ServiceErrorLog>();
        }
    
        public long ErrorTypeId { get; set; }
        public string Description { get; set; }
    
        /// <summary>
        /// Virtual so EF can override it in a runtime proxy and load the related rows on first
        /// access when lazy loading is on; reading it after the context is disposed then throws
        /// instead of returning data.
        /// </summary>
        public virtual ICollection<ServiceErrorLog> ServiceErrorLogs { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// One online order tied to a sales transaction and a status row, with dates that record how
    /// far the order has progressed.
    /// </summary>
    public class OnlineOrder
    {
        public long OnlineOrderId { get; set; }
        public long SalesTransactionId { get; set; }
        public int OnlineOrderStatusId { get; set; }
        /// <summary>
        /// Not nullable, so it defaults to `DateTime.MinValue` unless assigned; set it before
        /// saving a new order.
        /// </summary>
        public System.DateTime ProcessedDate { get; set; }
        /// <summary>
        /// Nullable, so null means no date has been recorded yet, unlike the required
        /// `ProcessedDate`.
        /// </summary>
        public Nullable<System.DateTime> PackedDate { get; set; }
        public Nullable<System.DateTime> CollectedDate { get; set; }
        public string IdNumberForCollection { get; set; }
        public long OnlineTransactionId { get; set; }
        public string OnlineTransactionNumber { get; set; }
    
        /// <summary>
        /// The type and property are named `OnlineOrderStatu` as they stand; code must use that
        /// exact spelling.
        /// </summary>
        public virtual OnlineOrderStatu OnlineOrderStatu { get; set; }
        public virtual Sales_Transaction Sales_Transaction { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Lookup row for order states; its `OnlineOrders` collection holds the orders that reference
    /// it.
    /// </summary>
    public class OnlineOrderStatu
    {
        public OnlineOrderStatu()
        {
            this.OnlineOrders = new HashSet<OnlineOrder>();
        }
    
        /// <summary>
        /// An `int` key, while most other keys in this model are `long`; values assigned from
        /// `OnlineOrder.OnlineOrderStatusId` match because both are `int`.
        /// </summary>
        public int OnlineOrderStatusId { get; set; }
        public string Description { get; set; }
    
        public virtual ICollection<OnlineOrder> OnlineOrders { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// One incoming online transaction, with its raw detail text, a type, and optional fields that
    /// stay null until a result is stored.
    /// </summary>
    public class OnlineTransaction
    {
        public long OnlineTransactionId { get; set; }
        /// <summary>
        /// Nullable, so a transaction can be stored before any web id is known.
        /// </summary>
        public Nullable<long> WebTransactionId { get; set; }
        public int OnlineTransactionTypeId { get; set; }
        public System.DateTime ReceivedDate { get; set; }
        /// <summary>
        /// Free text with no format enforced by this class; any parsing is the caller's job.
        /// </summary>
        public string TransactionDetail { get; set; }
        public Nullable<System.DateTime> MelterexProcessed { get; set; }
        /// <summary>
        /// Three states: null for no result yet, `true` for success, `false` for failure. A LINQ to
        /// Entities filter `t.IsSuccessful != true` therefore picks up both failed and
        /// not-yet-processed rows.
        /// </summary>
        public Nullable<bool> IsSuccessful { get; set; }
        public Nullable<System.DateTime> OnlineUpdated { get; set; }
        public string PaymentRefNumber { get; set; }
        public string OnlineTransactionNumber { get; set; }
    
        public virtual OnlineTransactionType OnlineTransactionType { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    public class OnlineTransactionType
    {
        public OnlineTransactionType()
        {
            this.OnlineTransactions = new HashSet<OnlineTransaction>();
        }
    
        public int OnlineTransactionTypeId { get; set; }
        public string Description { get; set; }
    
        public virtual ICollection<OnlineTransaction> OnlineTransactions { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    /// <summary>
    /// Unit-of-work context: one instance tracks loaded and added entities until `SaveChanges`, and
    /// should be disposed after use, since `DbContext` holds a connection and change-tracking
    /// state.
    /// </summary>
    public class PosEntities : DbContext
    {
        /// <summary>
        /// The `name=` prefix makes EF look up a connection string called PosEntities in the
        /// application config file and throw if none exists rather than build a new database name.
        /// </summary>
        public PosEntities()
            : base("name=PosEntities")
        {
        }
    
        /// <summary>
        /// Throwing here stops EF from building the model by convention; the context must get its
        /// model from the connection string's metadata, and running it with a plain connection
        /// string fails on first use.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// Each set is virtual so a derived context can replace it; the property name, not the
        /// entity class name, is what queries start from.
        /// </summary>
        public virtual DbSet<OnlineTransaction> OnlineTransactions { get; set; }
        public virtual DbSet<OnlineTransactionType> OnlineTransactionTypes { get; set; }
        /// <summary>
        /// Several sets such as this one share the entity's class name rather than a plural, so
        /// `context.Sales_Status` is a set of `Sales_Status` rows.
        /// </summary>
        public virtual DbSet<Sales_Status> Sales_Status { get; set; }
        public virtual DbSet<Sales_Transaction_Line> Sales_Transaction_Line { get; set; }
        public virtual DbSet<Sales_Transaction_Type> Sales_Transaction_Type { get; set; }
        public virtual DbSet<Stock_Item> Stock_Item { get; set; }
        public virtual DbSet<Stock_Item_Count> Stock_Item_Count { get; set; }
        public virtual DbSet<System_Default> System_Default { get; set; }
        public virtual DbSet<SystemSetting> SystemSettings { get; set; }
        public virtual DbSet<Trading_Day> Trading_Day { get; set; }
        public virtual DbSet<Tender> Tenders { get; set; }
        public virtual DbSet<Tender_Source> Tender_Source { get; set; }
        public virtual DbSet<Tender_Type> Tender_Type { get; set; }
        public virtual DbSet<Sales_Transaction> Sales_Transaction { get; set; }
        public virtual DbSet<Cashier_Session> Cashier_Session { get; set; }
        public virtual DbSet<System_User> System_User { get; set; }
        public virtual DbSet<Seller> Sellers { get; set; }
        public virtual DbSet<OnlineOrder> OnlineOrders { get; set; }
        public virtual DbSet<OnlineOrderStatu> OnlineOrderStatus { get; set; }
        public virtual DbSet<Quarantine_Release> Quarantine_Release { get; set; }
        public virtual DbSet<Quarintine_Rel_Line> Quarintine_Rel_Line { get; set; }
        public virtual DbSet<SSB> SSBs { get; set; }
        public virtual DbSet<SSB_Item> SSB_Item { get; set; }
        public virtual DbSet<SSB_Payment> SSB_Payment { get; set; }
        public virtual DbSet<SSB_Till_Transaction> SSB_Till_Transaction { get; set; }
        public virtual DbSet<SSB_Till_Transaction_Detail> SSB_Till_Transaction_Detail { get; set; }
        public virtual DbSet<Stock_Movement> Stock_Movement { get; set; }
        public virtual DbSet<ErrorType> ErrorTypes { get; set; }
        public virtual DbSet<ServiceErrorLog> ServiceErrorLogs { get; set; }
        public virtual DbSet<Product> Products { get; set; }
        public virtual DbSet<Product_Brand> Product_Brand { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// A catalogue product with codes, brand, warranty and HQ-sync fields, and the sales lines,
    /// stock items and stock movements that refer to it.
    /// </summary>
    public class Product
    {
        public Product()
        {
            // All three collections start empty so new products can take children at once; loaded
            // products get them filled by EF.
            this.Sales_Transaction_Line = new HashSet<Sales_Transaction_Line>();
            this.Stock_Item = new HashSet<Stock_Item>();
            this.Stock_Movement = new HashSet<Stock_Movement>();
        }
    
        public long Product_ID { get; set; }
        public string Product_Code { get; set; }
        public long Product_Category_ID { get; set; }
        /// <summary>
        /// Declared `int` to match `Product_Brand.Product_Brand_ID`, while `Product_ID` and most
        /// other ids here are `long`.
        /// </summary>
        public int Product_Brand_ID { get; set; }
        public string Description { get; set; }
        public string Third_Descriptor { get; set; }
        public string Accessories_List { get; set; }
        public long New_Warranty_Period_ID { get; set; }
        public long C2nd_Warranty_Period_ID { get; set; }
        public int Last_Par_Level { get; set; }
        public Nullable<long> HQ_Product_ID { get; set; }
        public long Store_ID { get; set; }
        public string Pilot_Bar_Code { get; set; }
        /// <summary>
        /// Nullable, so in a LINQ to Entities query `p.Active == true` leaves out rows where it is
        /// null as well as those set to false.
        /// </summary>
        public Nullable<bool> Active { get; set; }
        public Nullable<bool> HODisabled { get; set; }
        public Nullable<System.DateTime> Uploaded { get; set; }
        public Nullable<long> Master_Replacement_ID { get; set; }
        public Nullable<System.DateTime> HQ_Processed { get; set; }
        public Nullable<System.DateTime> Store_ReProcessed { get; set; }
        /// <summary>
        /// Plain `bool`, so a new product defaults to false unless set, unlike the nullable flags
        /// around it.
        /// </summary>
        public bool ForHQReview { get; set; }
        public Nullable<System.DateTime> Created { get; set; }
        public Nullable<long> System_User_ID { get; set; }
        public Nullable<long> Master_Product_ID { get; set; }
        public Nullable<bool> LowMargin { get; set; }
        public Nullable<System.DateTime> LowMarginStart { get; set; }
        public Nullable<System.DateTime> LowMarginEnd { get; set; }
        public Nullable<long> RegionalRanking_ID { get; set; }
        public Nullable<long> NationalRanking_ID { get; set; }
        public Nullable<long> Master_Supplier_ID { get; set; }
        public Nullable<long> ItemMonsterId { get; set; }
        public bool InstantExchange { get; set; }
    
        /// <summary>
        /// Paired here with the nullable `System_User_ID`, so a product may have no linked user and
        /// this property can be null.
        /// </summary>
        public virtual System_User System_User { get; set; }
        public virtual ICollection<Sales_Transaction_Line> Sales_Transaction_Line { get; set; }
        public virtual ICollection<Stock_Item> Stock_Item { get; set; }
        public virtual ICollection<Stock_Movement> Stock_Movement { get; set; }
        /// <summary>
        /// Navigation to the brand row; the brand's `Products` collection is the reverse side of
        /// the same link.
        /// </summary>
        public virtual Product_Brand Product_Brand { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Brand lookup row; `Products` lists products that reference it.
    /// </summary>
    public class Product_Brand
    {
        public Product_Brand()
        {
            this.Products = new HashSet<Product>();
        }
    
        public int Product_Brand_ID { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Plain `bool` that defaults to false on a new brand unless assigned.
        /// </summary>
        public bool Approved { get; set; }
        public Nullable<long> Category_Filter_ID { get; set; }
        public Nullable<System.DateTime> Uploaded { get; set; }
        public Nullable<long> Master_Make_ID { get; set; }
        public Nullable<long> ItemMonsterAssociationId { get; set; }
    
        public virtual ICollection<Product> Products { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.ServiceProcess;
    
    /// <summary>
    /// Process entry point when Windows starts the service.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // An array is used because `ServiceBase.Run` accepts several services for one process;
            // here it holds only the TorraTia service.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new TorraTia()
            };
            // Blocks while the Service Control Manager runs the service and returns once it stops;
            // started from a console or debugger instead, it shows an error rather than running.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.ServiceProcess;
    
    
    /// <summary>
    /// `RunInstaller(true)` lets install tools such as InstallUtil find and run this installer when
    /// the assembly is installed.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        /// <summary>
        /// Describes the process account the service runs under.
        /// </summary>
        private ServiceProcessInstaller MelterexOnlineProcessInstaller;
        /// <summary>
        /// Describes the service itself: the names shown in the service console and the key used by
        /// service commands.
        /// </summary>
        private ServiceInstaller TorraTiaInstaller;

        /// <summary>
        /// Sets up both installers before the install tool calls into this class.
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Disposes the owned components first and then lets the base `Installer` clean up its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Running as `LocalSystem` means no user name or password is needed, which is why both are
        /// null. Both installers must be added to `Installers`, or the install tool will not
        /// register the account or the service. `ServiceName` is the key used by commands like `net
        /// start`, and `DisplayName` and `Description` are what the services console shows.
        /// </summary>
        private void InitializeComponent()
        {
            MelterexOnlineProcessInstaller = new ServiceProcessInstaller();
            TorraTiaInstaller = new ServiceInstaller();

            MelterexOnlineProcessInstaller.Account = ServiceAccount.LocalSystem;
            MelterexOnlineProcessInstaller.Password = null;
            MelterexOnlineProcessInstaller.Username = null;
            TorraTiaInstaller.Description = "Melterex - Process online transactions";
            TorraTiaInstaller.DisplayName = "TorraTia";
            TorraTiaInstaller.ServiceName = "TorraTia";
            Installers.AddRange(new Installer[] { MelterexOnlineProcessInstaller, TorraTiaInstaller });
        }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Header for a quarantine release batch, holding its release date, last amendment and the
    /// lines it contains.
    /// </summary>
    public class Quarantine_Release
    {
        public Quarantine_Release()
        {
            // Empty collection so new releases can take lines at once.
            this.Quarintine_Rel_Line = new HashSet<Quarintine_Rel_Line>();
        }
    
        public long Quarantine_Release_ID { get; set; }
        public System.DateTime Release_Date { get; set; }
        public Nullable<System.DateTime> Last_Amended { get; set; }
        /// <summary>
        /// Nullable user id for the last amendment; `System_User` may be null when no amendment was
        /// recorded.
        /// </summary>
        public Nullable<long> Last_Amended_By { get; set; }
        public Nullable<long> Store_ID { get; set; }
    
        public virtual System_User System_User { get; set; }
        public virtual ICollection<Quarintine_Rel_Line> Quarintine_Rel_Line { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// One stock item inside a quarantine release, with pricing figures and three approval steps
    /// (allow release, release, accept), each storing a flag, the user who did it and a date.
    /// </summary>
    public class Quarintine_Rel_Line
    {
        public long Quarintine_Rel_Line_ID { get; set; }
        public Nullable<long> Stock_Item_ID { get; set; }
        public string Contract { get; set; }
        public Nullable<decimal> MarkupPerc { get; set; }
        public Nullable<decimal> GP { get; set; }
        public Nullable<decimal> GPPerc { get; set; }
        public Nullable<decimal> RRP { get; set; }
        /// <summary>
        /// The three steps use nullable flags, so null, false and true are distinct; nothing in
        /// this class makes one step depend on another.
        /// </summary>
        public Nullable<bool> AllowRelease { get; set; }
        public Nullable<long> AllowReleaseBy { get; set; }
        public Nullable<bool> Release { get; set; }
        public Nullable<long> ReleaseBy { get; set; }
        public Nullable<bool> Accepted { get; set; }
        public Nullable<long> AcceptedBy { get; set; }
        public Nullable<System.DateTime> AllowReleaseDate { get; set; }
        public Nullable<System.DateTime> ReleaseDate { get; set; }
        public Nullable<System.DateTime> AcceptedDate { get; set; }
        /// <summary>
        /// Spelled `Quarintine_Release_ID` here, while the parent key is `Quarantine_Release_ID`;
        /// use each spelling where it appears.
        /// </summary>
        public long Quarintine_Release_ID { get; set; }
        public Nullable<System.DateTime> Target_Release_Date { get; set; }
    
        public virtual Quarantine_Release Quarantine_Release { get; set; }
        public virtual System_User System_User { get; set; }
        /// <summary>
        /// The numbered user properties carry no meaning in this class, which does not pair them
        /// with `AllowReleaseBy`, `ReleaseBy` or `AcceptedBy`; do not assume any order.
        /// </summary>
        public virtual System_User System_User1 { get; set; }
        public virtual System_User System_User2 { get; set; }
        public virtual Stock_Item Stock_Item { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Lookup row for sale states; transactions reference it through a nullable `Sales_Status_ID`.
    /// </summary>
    public class Sales_Status
    {
        public Sales_Status()
        {
            this.Sales_Transaction = new HashSet<Sales_Transaction>();
        }
    
        public long Sales_Status_ID { get; set; }
        public string Description { get; set; }
    
        public virtual ICollection<Sales_Transaction> Sales_Transaction { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Header of a till sale: session, client, totals, VAT, deposit details, an optional link to an
    /// online transaction, and its lines and online orders.
    /// </summary>
    public class Sales_Transaction
    {
        public Sales_Transaction()
        {
            this.Sales_Transaction_Line = new HashSet<Sales_Transaction_Line>();
            // Both collections start empty so a new sale can take lines and online orders before
            // it is saved.
            this.OnlineOrders = new HashSet<OnlineOrder>();
        }
    
        public long Sales_Transaction_ID { get; set; }
        public System.DateTime Created { get; set; }
        public Nullable<System.DateTime> Completed { get; set; }
        public long Cashier_Session_ID { get; set; }
        public Nullable<decimal> Discount_Percentage { get; set; }
        public Nullable<long> Discount_Authorizer_ID { get; set; }
        public string Transaction_Number { get; set; }
        public Nullable<long> Sales_Person_ID { get; set; }
        public long Client_ID { get; set; }
        /// <summary>
        /// The totals are nullable decimals, so C# lifted arithmetic such as `Transaction_Total -
        /// Amount_Tendered` gives null if either side is null, not zero; use `?? 0m` where a number
        /// is needed.
        /// </summary>
        public Nullable<decimal> Transaction_Total { get; set; }
        public Nullable<decimal> Vat_Total { get; set; }
        public Nullable<decimal> Vat_Percentage { get; set; }
        public Nullable<decimal> Amount_Tendered { get; set; }
        public int Sales_Transaction_Type_ID { get; set; }
        /// <summary>
        /// Nullable, so a sale can exist with no status and `Sales_Status` is then null.
        /// </summary>
        public Nullable<long> Sales_Status_ID { get; set; }
        public long Store_ID { get; set; }
        public string Reason { get; set; }
        public Nullable<System.DateTime> DepositHoldExpiry { get; set; }
        public Nullable<decimal> DepositPaid { get; set; }
        public Nullable<System.DateTime> DepositSaleCompleted { get; set; }
        public string TV_Licence_Ref { get; set; }
        /// <summary>
        /// Nullable, so only sales tied to an online transaction carry a value.
        /// </summary>
        public Nullable<long> OnlineTransactionId { get; set; }
    
        public virtual Sales_Status Sales_Status { get; set; }
        public virtual ICollection<Sales_Transaction_Line> Sales_Transaction_Line { get; set; }
        public virtual Sales_Transaction_Type Sales_Transaction_Type { get; set; }
        public virtual Cashier_Session Cashier_Session { get; set; }
        public virtual System_User System_User { get; set; }
        /// <summary>
        /// `System_User` and `System_User1` are two separate user links; which id each follows is
        /// not stated in this class.
        /// </summary>
        public virtual System_User System_User1 { get; set; }
        public virtual Seller Seller { get; set; }
        public virtual ICollection<OnlineOrder> OnlineOrders { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// One product line within a sale, with price, quantity, discounts, VAT, cost and optional
    /// coupon.
    /// </summary>
    public class Sales_Transaction_Line
    {
        public long Sale_Transaction_Line_ID { get; set; }
        public long Product_ID { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// Non-nullable price, so it is 0 unless set; the discount fields beside it are nullable
        /// and may stay null.
        /// </summary>
        public decimal RPP { get; set; }
        public Nullable<decimal> Discount_Percentage { get; set; }
        public Nullable<decimal> Discount_Amount { get; set; }
        public Nullable<bool> is_Vat { get; set; }
        public Nullable<decimal> Vat { get; set; }
        public long Sales_Transaction_ID { get; set; }
        public Nullable<long> Sales_Person_ID { get; set; }
        public string Serial_Number { get; set; }
        public Nullable<long> Discount_Authorizer_ID { get; set; }
        public Nullable<long> Stock_Item_ID { get; set; }
        public Nullable<decimal> Unit_Cost { get; set; }
        public Nullable<decimal> Cost_Vat { get; set; }
        /// <summary>
        /// Non-nullable, so it defaults to 0, while `CouponId` is nullable and null when no coupon
        /// applies.
        /// </summary>
        public decimal MarketingCouponDisc { get; set; }
        public Nullable<long> CouponId { get; set; }
    
        public virtual Stock_Item Stock_Item { get; set; }
        public virtual Sales_Transaction Sales_Transaction { get; set; }
        public virtual System_User System_User { get; set; }
        public virtual System_User System_User1 { get; set; }
        public virtual Product Product { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Lookup row for kinds of sale; its `int` key matches
    /// `Sales_Transaction.Sales_Transaction_Type_ID`.
    /// </summary>
    public class Sales_Transaction_Type
    {
        public Sales_Transaction_Type()
        {
            this.Sales_Transaction = new HashSet<Sales_Transaction>();
        }
    
        public int Sales_Transaction_Type_ID { get; set; }
        public string Description { get; set; }
    
        public virtual ICollection<Sales_Transaction> Sales_Transaction { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// A person or customer record with contact, identity, address and marketing fields, linked to
    /// sales, SSB contracts and SSB till transactions.
    /// </summary>
    public class Seller
    {
        public Seller()
        {
            this.Sales_Transaction = new HashSet<Sales_Transaction>();
            this.SSBs = new HashSet<SSB>();
            // The three collections start empty so a new record can take related rows before
            // saving.
            this.SSB_Till_Transaction = new HashSet<SSB_Till_Transaction>();
        }
    
        public long Seller_ID { get; set; }
        public string First_Name { get; set; }
        public string Middle_Name { get; set; }
        public string Surname { get; set; }
        public string Telephone { get; set; }
        public string Cell_Number { get; set; }
        public string Email_Address { get; set; }
        public int Identity_Type_ID { get; set; }
        public string ID_Number { get; set; }
        public Nullable<int> Seller_Status_ID { get; set; }
        public string Status_Reason { get; set; }
        public string Status_Store { get; set; }
        public string TV_Licence_No { get; set; }
        public string Address_1 { get; set; }
        public string Address_2 { get; set; }
        public string Suburb { get; set; }
        public string Postal_Code { get; set; }
        /// <summary>
        /// `City_ID` is a required `long`, so a new record has 0 until a city id is set.
        /// </summary>
        public long City_ID { get; set; }
        public Nullable<long> Store_ID { get; set; }
        public Nullable<int> Customer_Type_ID { get; set; }
        public Nullable<int> Title_ID { get; set; }
        public string Gender { get; set; }
        public string OldTradeSoftID { get; set; }
        public Nullable<bool> SMSOptOut { get; set; }
        public Nullable<bool> NoticeFlag { get; set; }
        public string CustomerNotes { get; set; }
        public string CustomerFlagNote { get; set; }
        public string LoyaltyNumber { get; set; }
        /// <summary>
        /// Nullable `byte` rather than `bool`, so values besides 0 and 1 can be stored.
        /// </summary>
        public Nullable<byte> NewsletterOpt { get; set; }
        public Nullable<System.DateTime> NewsletterOptDate { get; set; }
        public Nullable<int> TV_Licence_Type { get; set; }
    
        public virtual ICollection<Sales_Transaction> Sales_Transaction { get; set; }
        public virtual ICollection<SSB> SSBs { get; set; }
        public virtual ICollection<SSB_Till_Transaction> SSB_Till_Transaction { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// One error entry with time, error type and optional order, status, date and stock details.
    /// </summary>
    public class ServiceErrorLog
    {
        public long ServiceLogId { get; set; }
        public System.DateTime Created { get; set; }
        /// <summary>
        /// Required link to an `ErrorType`; the nullable fields that follow may stay null when the
        /// error has no order context.
        /// </summary>
        public long ErrorTypeId { get; set; }
        public Nullable<long> WebOnlineOrderId { get; set; }
        public Nullable<int> OnlineOrderStatusId { get; set; }
        public Nullable<System.DateTime> ProcessedDate { get; set; }
        public string ErrorLog { get; set; }
        public string StockCode { get; set; }
    
        public virtual ErrorType ErrorType { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// SSB contract header: amounts, rates, fees, dates, identity details, approving users, and the
    /// items, payments and till details recorded against it.
    /// </summary>
    public class SSB
    {
        public SSB()
        {
            this.SSB_Item = new HashSet<SSB_Item>();
            this.SSB_Payment = new HashSet<SSB_Payment>();
            // Collections start empty so a new contract can take items, payments and details at
            // once.
            this.SSB_Till_Transaction_Detail = new HashSet<SSB_Till_Transaction_Detail>();
        }
    
        public long SSB_ID { get; set; }
        public decimal InitiationFee { get; set; }
        public long Seller_ID { get; set; }
        public string ContractNumber { get; set; }
        public decimal InterestPerc { get; set; }
        public bool InitiationFeePaid { get; set; }
        public decimal Secured_Amount { get; set; }
        public System.DateTime CreationDate { get; set; }
        /// <summary>
        /// Both dates are required `DateTime`s and default to `DateTime.MinValue` if never set.
        /// </summary>
        public System.DateTime MaturityDate { get; set; }
        public string Redeemed_By { get; set; }
        public int Identity_Type_ID { get; set; }
        public string Identity_Number { get; set; }
        public Nullable<long> Initiated_By { get; set; }
        public Nullable<long> Approved_By { get; set; }
        public long Store_ID { get; set; }
        public Nullable<decimal> Interest_Amount { get; set; }
        public Nullable<decimal> Repayment_Amount { get; set; }
        public Nullable<long> Cashier_Session_ID { get; set; }
        public Nullable<System.DateTime> Repayment_Date { get; set; }
        public Nullable<bool> CCF_Funded { get; set; }
        public Nullable<decimal> AdminFeePercentage { get; set; }
        public Nullable<decimal> AdminFeeAmount { get; set; }
        public Nullable<bool> IsInitFeePaidIn { get; set; }
        public Nullable<int> HoldDays { get; set; }
        public Nullable<long> HoldAuthorizerId { get; set; }
        /// <summary>
        /// Plain `bool` that defaults to false, unlike the nullable flags around it.
        /// </summary>
        public bool IsPawnExpress { get; set; }
        public Nullable<decimal> InitiationFeeVat { get; set; }
        public Nullable<decimal> AdminFeeVat { get; set; }
    
        public virtual Cashier_Session Cashier_Session { get; set; }
        public virtual Seller Seller { get; set; }
        public virtual System_User System_User { get; set; }
        public virtual ICollection<SSB_Item> SSB_Item { get; set; }
        public virtual ICollection<SSB_Payment> SSB_Payment { get; set; }
        /// <summary>
        /// `System_User`, `System_User1` and `System_User2` are separate user links; this class
        /// does not say which of `Initiated_By`, `Approved_By` or `HoldAuthorizerId` each follows.
        /// </summary>
        public virtual System_User System_User1 { get; set; }
        public virtual System_User System_User2 { get; set; }
        public virtual ICollection<SSB_Till_Transaction_Detail> SSB_Till_Transaction_Detail { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// One stock item held under an SSB contract, with capital, paid amounts, redemption details
    /// and its own payments and till details.
    /// </summary>
    public class SSB_Item
    {
        public SSB_Item()
        {
            this.SSB_Payment = new HashSet<SSB_Payment>();
            this.SSB_Till_Transaction_Detail = new HashSet<SSB_Till_Transaction_Detail>();
        }
    
        public long SSB_Item_ID { get; set; }
        public long Stock_Item_ID { get; set; }
        public long SSB_ID { get; set; }
        public long Store_ID { get; set; }
        public Nullable<decimal> Capital { get; set; }
        public Nullable<decimal> Interest_Paid { get; set; }
        public Nullable<decimal> Paid_Amount { get; set; }
        /// <summary>
        /// Nullable, so null, false and true are three separate states in queries.
        /// </summary>
        public Nullable<bool> Redeemed { get; set; }
        public Nullable<long> NewContractID { get; set; }
        public Nullable<decimal> Initiation_Paid { get; set; }
        public Nullable<decimal> Initiation_Owing { get; set; }
        public string Redeemed_By { get; set; }
        public string Redeemed_ID_Number { get; set; }
        public Nullable<int> Identity_Type_ID { get; set; }
        public Nullable<System.DateTime> Redeemed_Date { get; set; }
        public Nullable<long> Buyshop_Transaction_Line_ID { get; set; }
        public Nullable<decimal> AdminFeePaid { get; set; }
    
        public virtual SSB SSB { get; set; }
        public virtual Stock_Item Stock_Item { get; set; }
        public virtual ICollection<SSB_Payment> SSB_Payment { get; set; }
        public virtual ICollection<SSB_Till_Transaction_Detail> SSB_Till_Transaction_Detail { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// One payment against an SSB contract, optionally narrowed to one item through the nullable
    /// `SSB_Item_ID`.
    /// </summary>
    public class SSB_Payment
    {
        public long SSB_Payment_ID { get; set; }
        public System.DateTime Payment_Date { get; set; }
        /// <summary>
        /// Required amount; `Vat` beside it is nullable and may stay null.
        /// </summary>
        public decimal Amount_Paid { get; set; }
        public long Cashier_Session_ID { get; set; }
        public long SSB_ID { get; set; }
        public long Store_ID { get; set; }
        public Nullable<decimal> Vat { get; set; }
        public int SSB_Payment_Type_ID { get; set; }
        public Nullable<long> SSB_Item_ID { get; set; }
    
        public virtual Cashier_Session Cashier_Session { get; set; }
        public virtual SSB SSB { get; set; }
        public virtual SSB_Item SSB_Item { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// A till transaction that groups SSB detail lines under one transaction number and cashier
    /// session.
    /// </summary>
    public class SSB_Till_Transaction
    {
        public SSB_Till_Transaction()
        {
            this.SSB_Till_Transaction_Detail = new HashSet<SSB_Till_Transaction_Detail>();
        }
    
        public long SSB_Till_Transaction_ID { get; set; }
        public string Transaction_Number { get; set; }
        public Nullable<long> Customer_ID { get; set; }
        public Nullable<System.DateTime> Created { get; set; }
        public Nullable<long> Cashier_Session_ID { get; set; }
        /// <summary>
        /// Nullable, so a query for `IsRedemption == false` leaves out rows where it is null.
        /// </summary>
        public Nullable<bool> IsRedemption { get; set; }
    
        public virtual Cashier_Session Cashier_Session { get; set; }
        /// <summary>
        /// Navigation to a `Seller`, shown beside the nullable `Customer_ID`; the link may be null
        /// when no customer is set.
        /// </summary>
        public virtual Seller Seller { get; set; }
        public virtual ICollection<SSB_Till_Transaction_Detail> SSB_Till_Transaction_Detail { get; set; }
    }
}
namespace TorraTia
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// One detail line of an SSB till transaction: fees, VAT, capital and interest paid, and the
    /// product identifiers, each linked to a contract and optionally an item.
    /// </summary>
    public class SSB_Till_Transaction_Detail
    {
        public long SSB_Till_Transaction_Detail_ID { get; set; }
        public Nullable<long> SSB_Till_Transaction_ID { get; set; }
        public Nullable<long> SSB_ID { get; set; }
        public Nullable<decimal> InitFeePaid { get; set; }
        public Nullable<decimal> VatOnFeePaid { get; set; }
        public Nullable<decimal> IniterestOnFeePaid { get; set; }
        /// <summary>
        /// Plain `bool` defaulting to false, while the amount fields around it are nullable.
        /// </summary>
        public bool PaidInitFee { get; set; }
        public string ProductDescription { get; set; }
        public Nullable<decimal> CapitalPaid { get; set; }
        public Nullable<decimal> InterestPaid { get; set; }
        public Nullable<bool> isSubItem { get; set; }
        public string Serial_No { get; set; }
        public string Stock_Code { get; set; }
        public Nullable<decimal> AdminFee { get; set; }
        public Nullable<decimal> VatOnAdminFee { get; set; }
        /// <summary>
        /// Named `SSbItemId` here but paired with the `SSB_Item` navigation; use the spelling as it
        /// stands.
        /// </summary>
        public Nullable<long> SSbItemId { get; set; }
    
        public virtual SSB SSB { get; set; }
        public virtual SSB_Item SSB_Item { get; set; }
        public virtual SSB_Till_Transaction SSB_Till_Transaction { get; set; }
    }
}
