/*
 * Runs as a Windows service that polls a database for online transactions not yet processed and
 * turns them into point-of-sale records: sales with stock movements and tenders, and renewals of
 * SSB contracts that close the old items and open a new contract. OnStart waits for the database
 * service, loads system defaults and the API address into StaticGlobalVariables, then starts two
 * timers. One timer processes pending transactions; the other re-sends error logs that have not
 * reached the online API. All work shares one PosEntities context, and both timer callbacks lock
 * it so they run one at a time. Any failure goes through LogError, which drops the pending tracked
 * changes, then writes an event log entry and a ServiceErrorLog row.
 */
using TorraTia.Classes;
using TorraTia.DTO;
using TorraTia.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Install;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace TorraTia
{
    /// <summary>
    /// Windows service class; the service name set in InitializeComponent is the one the service
    /// controller registers and starts.
    /// </summary>
    public class TorraTia : ServiceBase
    {
        /// <summary>
        /// Fires CheckOnlineTransactions; created only when the TimeToRun setting is non-empty, and
        /// disposed in OnStop.
        /// </summary>
        private Timer _salesTimer;
        /// <summary>
        /// Fires the resend of unprocessed error logs; created only when the ErrorQueueInterval
        /// setting is non-empty.
        /// </summary>
        private Timer _failedLogTimer;

        /// <summary>
        /// Delay before the first tick of both timers, so the first run comes 30 seconds after
        /// start whatever interval is configured.
        /// </summary>
        private readonly long _firstTickSeconds = 30;
        /// <summary>
        /// Single context shared by every method and used as the lock object of both timers;
        /// OnStart replaces it before the timers exist, so both timers lock the same instance.
        /// </summary>
        private PosEntities _context = new PosEntities();
        /// <summary>
        /// Set as a side effect of GetOnlineCashierSession and read later by DoStockMovement and by
        /// an error message, so it is zero until a cashier session lookup has found the system
        /// user.
        /// </summary>
        private long _onlineSystemUser;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Headers for both API posts: "Content" is the media type for Accept and the request body,
        /// and "api-key" is sent as a custom header on every call.
        /// </summary>
        private readonly Dictionary<string, string> _APIProperties = new Dictionary<string, string>
        {
            { "Content", "application/json" },
            { "api-key", "YOUR_API_KEY" }
        };

        public TorraTia()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs as async void, so the service controller sees start complete at the first await;
        /// any failure after that is caught here and only written to the event log.
        /// </summary>
        protected override async void OnStart(string[] args)
        {
            // On Windows, blocks with no timeout until the named SQL Server service reports
            // Running, so the context below does not open before its database is up.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                var sc = new ServiceController();
                sc.ServiceName = "MSSQL$SQLEXPRESS";

                if (sc.Status != ServiceControllerStatus.Running)
                {
                    sc.WaitForStatus(ServiceControllerStatus.Running);
                }
            }

            try
            {
                // The context is created again here, and the timers are started only after the
                // defaults load, so the first tick already has SystemDefaultList and the API
                // address.
                _context = new PosEntities();
                await SetStoreInformation().ConfigureAwait(false);
                StartTimers();
            }
            catch (Exception ex)
            {
                CreateEventViewerLog(string.Format("OnStart Error: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Timers are disposed before the context, so no new callback starts against a disposed
        /// context; a callback already running can still be using it.
        /// </summary>
        protected override void OnStop()
        {
            if (_salesTimer != null)
                _salesTimer.Dispose();
            if (_failedLogTimer != null)
                _failedLogTimer.Dispose();
            if (_context != null)
                _context.Dispose();
        }

        #region Processing

        /// <summary>
        /// Handles each sales transaction on its own: a failure is logged and the loop moves on. A
        /// transaction that is saved as processed is not read again, because
        /// GetOnlineTransactionList loads only rows with MelterexProcessed null.
        /// </summary>
        private async Task ProcessSalesTransactionRecords(List<OnlineTransaction> _onlineSalesTransactions)
        {
            if (_onlineSalesTransactions.Any())
            {
                foreach (var i in _onlineSalesTransactions)
                {
                    var _availableStockCodes = new List<string>();
                    try
                    {
                        var _salesTransactionHolder = JsonConvert.DeserializeObject<DTO.SalesTransaction>(i.TransactionDetail);
                        // Sorts the lines by stock. A code with stock on the retail floor is kept;
                        // a code without it gets a no-stock notification, and the return only
                        // leaves the lambda for that line, so the other lines are still checked.
                        _salesTransactionHolder.TransactionLines.ToList().ForEach(k =>
                        {
                            var _stockItemCount = GetStockItemCount(k.StockCode);

                            if (_stockItemCount != null && _stockItemCount.TotalStockCount > 0)
                            {
                                _availableStockCodes.Add(k.StockCode);
                            }
                            else
                            {
                                // Blocks on the notification so that its error rows are saved
                                // before the next line is checked.
                                SendNoStockNotification(k.StockCode, Convert.ToInt64(i.WebTransactionId), i.OnlineTransactionNumber).Wait();
                                return;
                            }
                        });

                        // Some stock found: the sale is built from the stocked lines only. No
                        // stock for any line: the transaction is marked processed but not
                        // successful, so it is not picked up again.
                        if (_availableStockCodes.Count > 0)
                        {
                            await CreateSalesTransaction(_salesTransactionHolder, _availableStockCodes, i).ConfigureAwait(false);
                        }
                        else
                        {
                            i.MelterexProcessed = StaticGlobalVariables.GetCurrentServerDate();
                            i.IsSuccessful = false;
                            await _context.SaveChangesAsync().ConfigureAwait(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogError(Convert.ToInt64(i.WebTransactionId), ServiceErrorE.SalesTransaction, ex.Message, true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns an anonymous object with StockCode and TotalStockCount, or null when no count
        /// row matches; the caller reads it through dynamic.
        /// </summary>
        private dynamic GetStockItemCount(string stockCode)
        {
            var _stockHoldingGroup = new int[] { (int)StockholdingGroupE.RetailFloor };
            // Joins count rows to their stock item, keeps only retail-floor rows with a positive
            // count for this code, and sums them per code. Example: counts of 2 and 3 give a total
            // of 5; with no matching rows FirstOrDefault yields null.
            return _context.Stock_Item_Count.Join(_context.Stock_Item, si => si.Stock_Item_ID, s => s.Stock_Item_ID, (StockItemCount, StockItem) => new { StockItemCount, StockItem })
                .Where(l => _stockHoldingGroup.Contains(l.StockItemCount.Stock_Holding_Group_ID) && l.StockItemCount.Stock_Count > 0 && l.StockItem.Stock_Code == stockCode)
                .GroupBy(l => new { l.StockItem.Stock_Code }, l => l)
                .Select(l => new { StockCode = l.Key.Stock_Code, TotalStockCount = l.Sum(p => p.StockItemCount.Stock_Count) })
                .FirstOrDefault();
        }

        /// <summary>
        /// Builds the sale, its lines, the online order and a tender in two saves: the sale first,
        /// then stock movement and the tender. A failed check or exception goes to LogError, which
        /// drops whatever is unsaved.
        /// </summary>
        private async Task CreateSalesTransaction(DTO.SalesTransaction onlineSalesTransaction, List<string> availableStockCodes, OnlineTransaction onlineWebTransaction)
        {
            string _validationErrors;
            try
            {
                var curDate = StaticGlobalVariables.GetCurrentServerDate();
                // Turns the stored percentage into a fraction; for example a Vat_Percentage of
                // "15" gives 0.15.
                var _vatPercentage = Convert.ToDecimal(StaticGlobalVariables.SystemDefaultList["Vat_Percentage"]) / 100;
                _validationErrors = string.Empty;

                // Returns an existing seller by ID number, a new one, or the cash buyer record;
                // null means the seller could not be resolved.
                var _seller = await GetOrCreateCustomerProfile(onlineSalesTransaction.Seller, Convert.ToInt64(onlineWebTransaction.WebTransactionId), ServiceErrorE.SalesTransaction).ConfigureAwait(false);

                if (_seller != null)
                {
                    var _cashierSession = await GetOnlineCashierSession().ConfigureAwait(false);
                    if (_cashierSession != null)
                    {
                        // Only the lines whose stock codes passed the stock check become sale
                        // lines.
                        var _reservedTransactionLines = (from i in onlineSalesTransaction.TransactionLines.ToList()
                                                         where availableStockCodes.Contains(i.StockCode)
                                                         select i).ToList();

                        // VAT is taken out of the VAT-inclusive total. With 0.15 and a total of
                        // 115.00, Vat_Total is 115 × 0.15 / 1.15 = 15.00. Amount_Tendered is
                        // rounded to whole units, so 123.45 gives 123.
                        var _salesTransaction = new Sales_Transaction
                        {
                            Created = curDate,
                            Completed = curDate,
                            Cashier_Session_ID = _cashierSession.Cashier_Session_ID,
                            Transaction_Number = onlineWebTransaction.OnlineTransactionNumber,
                            Client_ID = _seller.Seller_ID,
                            Transaction_Total = Math.Round(onlineSalesTransaction.TransactionTotalVatIncl, 2),
                            Vat_Total = Math.Round(onlineSalesTransaction.TransactionTotalVatIncl * _vatPercentage / (1 + _vatPercentage), 2),
                            Amount_Tendered = Math.Round(onlineSalesTransaction.TransactionTotalVatIncl),
                            Sales_Transaction_Type_ID = (int)SalesTransactionTypeE.Standard,
                            Sales_Status_ID = (int)SalesTransactionStatusE.Completed,
                            Store_ID = Convert.ToInt64(StaticGlobalVariables.SystemDefaultList["Main_Store_ID"]),
                            OnlineTransactionId = onlineWebTransaction.OnlineTransactionId,
                        };

                        _reservedTransactionLines.ForEach(k =>
                        {
                            // The stock item is found by code with FirstOrDefault, so when several
                            // items share a code the first one is used for product, cost and stock
                            // item id.
                            var _stockItem = _context.Stock_Item.FirstOrDefault(i => i.Stock_Code == k.StockCode);
                            // Line VAT is added on top of the line price rather than taken out of
                            // it: RRP 100.00 at 0.15 gives Vat 15.00. Cost_Vat uses the unit cost
                            // the same way.
                            var _salesTransactionLine = new Sales_Transaction_Line
                            {
                                Product_ID = _stockItem.Product_ID,
                                Quantity = k.Quantity,
                                RPP = Math.Round(k.RRP, 2),
                                Discount_Amount = Math.Round(k.DiscountAmount, 2),
                                is_Vat = true,
                                Vat = Math.Round(k.RRP * _vatPercentage, 2),
                                Stock_Item_ID = _stockItem.Stock_Item_ID,
                                Unit_Cost = _stockItem.Unit_Cost,
                                Cost_Vat = Math.Round(_stockItem.Unit_Cost * _vatPercentage, 2)
                            };

                            _salesTransaction.Sales_Transaction_Line.Add(_salesTransactionLine);
                        });

                        _context.Sales_Transaction.Add(_salesTransaction);

                        // The online order row reads Sales_Transaction_ID before anything has been
                        // saved, so it takes the value the new sale has at this point.
                        _context.OnlineOrders.Add(new OnlineOrder()
                        {
                            SalesTransactionId = _salesTransaction.Sales_Transaction_ID,
                            OnlineOrderStatusId = (int)OnlineOrderE.Processed,
                            ProcessedDate = curDate,
                            OnlineTransactionId = Convert.ToInt64(onlineWebTransaction.WebTransactionId),
                            OnlineTransactionNumber = onlineWebTransaction.OnlineTransactionNumber,
                        });

                        // These flags are set before validation. If validation fails, LogError
                        // discards the change and the transaction stays unprocessed in the
                        // database.
                        onlineWebTransaction.MelterexProcessed = curDate;
                        onlineWebTransaction.IsSuccessful = true;

                        // Runs validation on every tracked entity, not just the new ones, so an
                        // invalid entity left from earlier work also blocks this save.
                        if (NoValidationErrors(out _validationErrors))
                        {
                            await _context.SaveChangesAsync().ConfigureAwait(false);

                            // Runs after the first save so each line has its database ids. Its
                            // stock changes are saved only by the second save below.
                            DoStockMovement(_salesTransaction.Sales_Transaction_Line.ToList());

                            var _tender = new Tender
                            {
                                Tender_Source_ID = (int)TenderSourceE.SalesTransaction,
                                Tender_Amount = Convert.ToDecimal(_salesTransaction.Transaction_Total),
                                Source_Document_ID = _salesTransaction.Sales_Transaction_ID,
                                Cashier_Session_ID = _cashierSession.Cashier_Session_ID,
                                Store_ID = Convert.ToInt64(StaticGlobalVariables.SystemDefaultList["Main_Store_ID"]),
                                Tender_Type_ID = (int)TenderTypeE.OnlinePayment,
                                Rounding = 0
                            };

                            // The tender points at the sale through its saved id and takes the
                            // full rounded total, with no rounding amount.
                            _context.Tenders.Add(_tender);

                            if (NoValidationErrors(out _validationErrors))
                            {
                                await _context.SaveChangesAsync().ConfigureAwait(false);
                            }
                            else
                            {
                                LogError(Convert.ToInt64(onlineWebTransaction.WebTransactionId), ServiceErrorE.SalesTransaction, string.Format("Unable to create tender record for sales transaction: {0}", _validationErrors), true);
                            }
                        }
                        else
                        {
                            LogError(Convert.ToInt64(onlineWebTransaction.WebTransactionId), ServiceErrorE.SalesTransaction, string.Format("The following errors where encountered attempting to process the sales transaction: {0}", _validationErrors), true);
                        }
                    }
                    else
                    {
                        // The message tells two cases apart: no system user was found
                        // (_onlineSystemUser still 0), or the user was found but has no cashier
                        // session for today's trading day.
                        LogError(Convert.ToInt64(onlineWebTransaction.WebTransactionId), ServiceErrorE.SalesTransaction, string.Format("Unable to retrieve online cashier session: {0}", _onlineSystemUser > 0 ? string.Format("Unable to retrieve cashier session from cashier session table using system user id ({0})", _onlineSystemUser.ToString()) : string.Format("Online system user id value set to {0}", _onlineSystemUser.ToString())), true);
                    }

                }
                else
                {
                    LogError(Convert.ToInt64(onlineWebTransaction.WebTransactionId), ServiceErrorE.SalesTransaction, "Unable to retrieve seller profile: Profile returned null", true);
                }
            }
            catch (Exception ex)
            {
                LogError(Convert.ToInt64(onlineWebTransaction.WebTransactionId), ServiceErrorE.SalesTransaction, ex.Message, true);
            }
        }

        /// <summary>
        /// Each renewal is done on its own and logged on failure. The old contract comes from the
        /// first item in the payload, and the new contract is given that contract's seller.
        /// </summary>
        private async Task ProcessSSBRenewals(List<OnlineTransaction> _onlineSSbRenewals)
        {
            foreach (var onlineTransaction in _onlineSSbRenewals)
            {
                try
                {
                    var onlineSSB = JsonConvert.DeserializeObject<OnlineSSBDTO>(onlineTransaction.TransactionDetail);

                    var _ssbItems = onlineSSB.sSBItems;
                    // No null check here: if no online cashier session exists, the exception that
                    // follows goes to the catch and is logged as a renewal error.
                    var _cashierSession = await GetOnlineCashierSession();
                    var oldSSBId = _ssbItems.FirstOrDefault().SSBId;
                    var _oldSSB = _context.SSBs.Where(i => i.SSB_ID == oldSSBId).FirstOrDefault();

                    // The till transaction is only added here; CreateNewSSBContract saves it
                    // together with the new contract.
                    var SSBTillTransactionHolder = new SSB_Till_Transaction()
                    {
                        Cashier_Session_ID = _cashierSession.Cashier_Session_ID,
                        Created = onlineTransaction.ReceivedDate,
                        Customer_ID = _oldSSB.Seller.Seller_ID,
                        Transaction_Number = onlineTransaction.OnlineTransactionNumber,
                        IsRedemption = false
                    };
                    _context.Set<SSB_Till_Transaction>().Add(SSBTillTransactionHolder);

                    await CreateNewSSBContract(onlineSSB, _oldSSB.Seller, onlineSSB.NewContractInitiationFee, SSBTillTransactionHolder, _cashierSession, onlineTransaction);
                }
                catch (Exception ex)
                {
                    LogError(Convert.ToInt64(onlineTransaction.WebTransactionId), ServiceErrorE.SSBRenewal, ex.Message, true);
                }
            }
        }

        /// <summary>
        /// Two saves: the first stores the contract, its items, the stock changes and any fee
        /// payment; the second stores the closure of the old items. Any exception is thrown back to
        /// ProcessSSBRenewals.
        /// </summary>
        private async Task CreateNewSSBContract(OnlineSSBDTO onlineSSB, Seller seller, decimal initiationFee, SSB_Till_Transaction sSB_Till_Transaction, Cashier_Session cashier_Session, OnlineTransaction onlineTransaction)
        {
            try
            {
                var newContract = new SSB
                {
                    Seller = seller,
                    Identity_Type_ID = seller.Identity_Type_ID,
                    Identity_Number = seller.ID_Number,
                    Store_ID = Convert.ToInt64(StaticGlobalVariables.SystemDefaultList["Main_Store_ID"]),
                    Approved_By = cashier_Session.System_User_ID,
                    Initiated_By = cashier_Session.System_User_ID,
                    ContractNumber = onlineSSB.OnlineTransactionNumber,
                    CreationDate = onlineTransaction.ReceivedDate,
                    InitiationFee = onlineSSB.NewContractInitiationFee,
                    InitiationFeeVat = onlineSSB.NewContractInitiationFee * (Convert.ToDecimal(StaticGlobalVariables.SystemDefaultList["Vat_Percentage"]) / 100),
                    InitiationFeePaid = onlineSSB.InitPaid,
                    Secured_Amount = onlineSSB.Capital,
                    Cashier_Session_ID = cashier_Session.Cashier_Session_ID,
                    CCF_Funded = false,
                    MaturityDate = onlineTransaction.ReceivedDate.AddDays(29),
                    Repayment_Amount = onlineSSB.InitPaid == false ? (onlineSSB.sSBItems.Sum(i => i.Capital) + initiationFee) : onlineSSB.sSBItems.Sum(i => i.Capital),
                    InterestPerc = onlineSSB.InterestPercent,
                    AdminFeePercentage = onlineSSB.ServiceFeePercent,
                    Interest_Amount = onlineSSB.Capital * (onlineSSB.InterestPercent / 100),
                    AdminFeeAmount = onlineSSB.Capital * (onlineSSB.ServiceFeePercent / 100),
                    AdminFeeVat = onlineSSB.Capital * (onlineSSB.ServiceFeePercent / 100) * (Convert.ToDecimal(StaticGlobalVariables.SystemDefaultList["Vat_Percentage"]) / 100),
                    IsPawnExpress = false
                };

                _context.Set<SSB>().Add(newContract);

                // Spreads the initiation fee over items by their share of Secured_Amount: fee 50,
                // item capital 300, secured 1000 gives 15.00. The amount goes into
                // Initiation_Owing or Initiation_Paid depending on InitPaid, and the other field
                // is 0.
                _context.Set<SSB_Item>().AddRange(onlineSSB.sSBItems.Select(i => new SSB_Item
                {
                    SSB = newContract,
                    Stock_Item_ID = i.StockItemId,
                    Store_ID = newContract.Store_ID,
                    Capital = i.Capital,
                    Initiation_Owing = onlineSSB.InitPaid == false ? Math.Round(newContract.InitiationFee * (i.Capital / newContract.Secured_Amount), 2) : 0,
                    Initiation_Paid = onlineSSB.InitPaid == true ? Math.Round(newContract.InitiationFee * (i.Capital / newContract.Secured_Amount), 2) : 0,
                    Buyshop_Transaction_Line_ID = null,
                }).ToList());

                if (sSB_Till_Transaction != null)
                {
                    var stockItemids = onlineSSB.sSBItems.Select(i => i.StockItemId).ToList();

                    (await _context.Set<Stock_Item>().Where(z => stockItemids.Contains(z.Stock_Item_ID)).ToListAsync().ConfigureAwait(false)).ForEach(z =>
                    {
                        z.Target_Release_Date = newContract.CreationDate.AddDays(32).Date;
                        _context.Database.ExecuteSqlCommand("Delete from Quarintine_Rel_Line where stock_item_ID={0}", z.Stock_Item_ID);
                    });
                }

                if (onlineSSB.InitPaid == true)
                {
                    ProcessNewContractInitPayment(newContract, sSB_Till_Transaction, onlineTransaction.ReceivedDate, cashier_Session);
                }

                // This save gives the new contract and the till transaction their ids, which
                // ProcessItemClosure and the tender in ProcessSSBClosures read.
                await _context.SaveChangesAsync().ConfigureAwait(false);

                ProcessSSBClosures(onlineSSB, seller, onlineTransaction, sSB_Till_Transaction, newContract);

                await _context.SaveChangesAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Only queues a till detail and a payment; nothing is saved here. The payment is the fee
        /// plus its VAT, so a fee of 100 with VAT of 15 records 115.
        /// </summary>
        private void ProcessNewContractInitPayment(SSB newContract, SSB_Till_Transaction tillTransaction, DateTime transDate, Cashier_Session cashier_Session)
        {
            try
            {
                // Without a till transaction only the payment row is added.
                if (tillTransaction != null)
                {
                    _context.Set<SSB_Till_Transaction_Detail>().Add(new SSB_Till_Transaction_Detail
                    {
                        SSB_Till_Transaction = tillTransaction,
                        SSB = newContract,
                        isSubItem = false,
                        PaidInitFee = true,
                        InitFeePaid = newContract.InitiationFee,
                        VatOnFeePaid = newContract.InitiationFeeVat,
                        IniterestOnFeePaid = 0,
                    });
                }

                _context.Set<SSB_Payment>().Add(new SSB_Payment
                {
                    SSB = newContract,
                    Amount_Paid = newContract.InitiationFee + (decimal)newContract.InitiationFeeVat,
                    Cashier_Session_ID = cashier_Session.Cashier_Session_ID,
                    Payment_Date = transDate,
                    SSB_Payment_Type_ID = (int)SSBPaymentTypeE.InitiationFee,
                    Vat = newContract.InitiationFeeVat,
                    Store_ID = newContract.Store_ID,
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Closes the old contracts covered by the renewal: one tender for the total payment,
        /// unpaid initiation fees per old contract, a closure per item, then a final check per
        /// contract. The transaction is marked successful at the end and saved by the caller's next
        /// save.
        /// </summary>
        private void ProcessSSBClosures(OnlineSSBDTO onlineSSB, Seller seller, OnlineTransaction onlineTransaction, SSB_Till_Transaction till_Transaction, SSB newContract)
        {
            try
            {
                // Groups the items by old contract and keeps the fee details of the first item in
                // each group, so each contract's fee is handled once even when it has several
                // items.
                var _onlineSsbPayments = onlineSSB.sSBItems.GroupBy(i => i.SSBId, i => new SsBPaymentContractProxy
                {
                    ContractId = i.SSBId,
                    InitiationFee = i.InitiationFee,
                    InitiationFeeVatPortion = i.InitiationFeeVatPortion,
                    InitiationFeeInterest = 0,
                    InitFeePaid = i.InitPaid
                })
                .Select(g => g.First()).ToList();

                var transDate = till_Transaction.Created;

                _context.Tenders.Add(new Tender
                {
                    Tender_Source_ID = (int)TenderSourceE.SSBPayment,
                    Tender_Amount = onlineSSB.Totalpayment,
                    Source_Document_ID = till_Transaction.SSB_Till_Transaction_ID,
                    Cashier_Session_ID = newContract.Cashier_Session_ID.Value,
                    Store_ID = newContract.Store_ID,
                    Tender_Type_ID = (int)TenderTypeE.OnlinePayment,
                    Rounding = 0,
                });

                // Saves the tender before the fee and item rows are added.
                _context.SaveChanges();

                _onlineSsbPayments.Where(i => i.InitFeePaid == false).ToList().ForEach(i =>
                {
                    ProcessInitFee(i, till_Transaction.SSB_Till_Transaction_ID, newContract.CreationDate, newContract.Cashier_Session);
                });

                onlineSSB.sSBItems.ForEach(i =>
                {
                    ProcessItemClosure(i, till_Transaction.SSB_Till_Transaction_ID, seller, newContract.CreationDate, newContract);
                });

                // The items must be saved as redeemed before CheckContractFinal, because its Any
                // query runs against the database and does not see unsaved changes.
                _context.SaveChanges();

                _onlineSsbPayments.ForEach(i =>
                {
                    CheckContractFinal(i, seller, transDate.Value);
                });

                onlineTransaction.IsSuccessful = true;
                onlineTransaction.MelterexProcessed = DateTime.Now;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Marks an old contract redeemed only when the database has no item left for it with
        /// Redeemed_By null; the changes are saved by the caller's next save.
        /// </summary>
        private void CheckContractFinal(SsBPaymentContractProxy i, Seller seller, DateTime transDate)
        {
            try
            {
                var anyItemUnredeemed = _context.Set<SSB_Item>().Any(c => c.SSB_ID == i.ContractId && c.Redeemed_By == null);

                if (anyItemUnredeemed)
                    return;

                var ssb = _context.Set<SSB>().Find(i.ContractId);
                ssb.Redeemed_By = string.Format("{0} {1} Online Renewal", seller.First_Name, seller.Surname);
                ssb.Identity_Type_ID = seller.Identity_Type_ID;
                ssb.Identity_Number = seller.ID_Number;
                ssb.Repayment_Date = transDate;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Closes one old contract item: a till detail row, the seller's redemption details on the
        /// item, interest and admin-fee payments, and removal of its quarantine row.
        /// </summary>
        private void ProcessItemClosure(SSBItemDTO item, long tillTransactionId, Seller seller, DateTime transDate, SSB newContract = null)
        {
            try
            {
                // Loads the contract and the stock item's product and brand together, since the
                // description below reads all three.
                var ssbItem = _context.Set<SSB_Item>().Where(i => i.SSB_Item_ID == item.SSBItemId).Include(i => i.SSB).Include(i => i.Stock_Item.Product.Product_Brand).FirstOrDefault();

                _context.Set<SSB_Till_Transaction_Detail>().Add(new SSB_Till_Transaction_Detail
                {
                    SSB_Till_Transaction_ID = tillTransactionId,
                    SSB_ID = item.SSBId,
                    SSbItemId = item.SSBItemId,
                    isSubItem = true,
                    PaidInitFee = false,
                    ProductDescription = string.Format("{0}{1} {2}", ssbItem.Stock_Item.Product.Product_Brand.Description, ssbItem.Stock_Item.Product.Product_Code, ssbItem.Stock_Item.Item_Description),
                    Serial_No = ssbItem.Stock_Item.Serial_Number,
                    Stock_Code = ssbItem.Stock_Item.Stock_Code,
                    CapitalPaid = newContract == null ? item.Capital : 0,
                    InterestPaid = item.sSBPayments.Where(i => i.PaymentTypeId == Convert.ToInt32(SSBPaymentTypeE.Interest)).FirstOrDefault().Amount_Paid,
                    AdminFee = item.sSBPayments.Where(i => i.PaymentTypeId == Convert.ToInt32(SSBPaymentTypeE.AdminFee)).FirstOrDefault().Amount_Paid / StaticGlobalVariables.InclusiveVatFactor,
                    VatOnAdminFee = item.sSBPayments.Where(i => i.PaymentTypeId == Convert.ToInt32(SSBPaymentTypeE.AdminFee)).FirstOrDefault().Amount_Paid - (item.sSBPayments.Where(i => i.PaymentTypeId == Convert.ToInt32(SSBPaymentTypeE.AdminFee)).FirstOrDefault().Amount_Paid / StaticGlobalVariables.InclusiveVatFactor)
                });

                ssbItem.Redeemed = true;
                ssbItem.Redeemed_By = string.Format("{0} {1}", seller.First_Name, seller.Surname);
                ssbItem.Redeemed_ID_Number = seller.ID_Number;
                ssbItem.Identity_Type_ID = seller.Identity_Type_ID;
                ssbItem.Redeemed_Date = transDate;
                if (newContract != null)
                    ssbItem.NewContractID = newContract.SSB_ID;

                // Each payment amount is the first payment of that type for the item; interest is
                // recorded with no VAT.
                _context.Set<SSB_Payment>().Add(new SSB_Payment
                {
                    Amount_Paid = item.sSBPayments.Where(i => i.PaymentTypeId == Convert.ToInt32(SSBPaymentTypeE.Interest)).FirstOrDefault().Amount_Paid,
                    SSB = ssbItem.SSB,
                    Payment_Date = transDate,
                    SSB_Item = ssbItem,
                    Cashier_Session_ID = newContract.Cashier_Session_ID.Value,
                    SSB_Payment_Type_ID = (int)SSBPaymentTypeE.Interest,
                    Vat = 0,
                    Store_ID = newContract.Store_ID
                });

                _context.Set<SSB_Payment>().Add(new SSB_Payment
                {
                    Amount_Paid = item.sSBPayments.Where(i => i.PaymentTypeId == Convert.ToInt32(SSBPaymentTypeE.AdminFee)).FirstOrDefault().Amount_Paid / StaticGlobalVariables.InclusiveVatFactor,
                    SSB = ssbItem.SSB,
                    Payment_Date = transDate,
                    SSB_Item = ssbItem,
                    Cashier_Session_ID = newContract.Cashier_Session.Cashier_Session_ID,
                    SSB_Payment_Type_ID = (int)SSBPaymentTypeE.AdminFee,
                    Vat = item.sSBPayments.Where(i => i.PaymentTypeId == Convert.ToInt32(SSBPaymentTypeE.AdminFee)).FirstOrDefault().Amount_Paid - (item.sSBPayments.Where(i => i.PaymentTypeId == Convert.ToInt32(SSBPaymentTypeE.AdminFee)).FirstOrDefault().Amount_Paid / StaticGlobalVariables.InclusiveVatFactor),
                    Store_ID = newContract.Store_ID,
                });

                // Executes at once, like the delete in CreateNewSSBContract, and is not undone
                // when the change tracker is reset.
                _context.Database.ExecuteSqlCommand("Delete from Quarintine_Rel_Line where stock_item_ID={0}", ssbItem.Stock_Item_ID);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Records an old contract's unpaid initiation fee: the till detail holds the fee without
        /// VAT, and the payment holds the full fee. Example: fee 57.50 with a VAT part of 7.50
        /// gives InitFeePaid 50.00 and Amount_Paid 57.50.
        /// </summary>
        private void ProcessInitFee(SsBPaymentContractProxy contract, long tillTransactionId, DateTime transDate, Cashier_Session cashier_Session)
        {
            try
            {
                _context.Set<SSB_Till_Transaction_Detail>().Add(new SSB_Till_Transaction_Detail
                {
                    SSB_Till_Transaction_ID = tillTransactionId,
                    SSB_ID = contract.ContractId,
                    isSubItem = false,
                    PaidInitFee = true,
                    InitFeePaid = (contract.InitiationFee - contract.InitiationFeeVatPortion),
                    VatOnFeePaid = contract.InitiationFeeVatPortion,
                    IniterestOnFeePaid = contract.InitiationFeeInterest
                });

                _context.Set<SSB_Payment>().Add(new SSB_Payment
                {
                    Amount_Paid = contract.InitiationFee,
                    Cashier_Session_ID = cashier_Session.Cashier_Session_ID,
                    Payment_Date = transDate,
                    SSB_ID = contract.ContractId,
                    SSB_Payment_Type_ID = (int)SSBPaymentTypeE.InitiationFee,
                    Store_ID = Convert.ToInt64(StaticGlobalVariables.SystemDefaultList["Main_Store_ID"]),
                    Vat = contract.InitiationFeeVatPortion,
                });

                // An interest payment row is always added, even though InitiationFeeInterest is
                // set to 0 in ProcessSSBClosures.
                _context.Set<SSB_Payment>().Add(new SSB_Payment
                {
                    Amount_Paid = contract.InitiationFeeInterest,
                    Payment_Date = transDate,
                    SSB_ID = contract.ContractId,
                    SSB_Payment_Type_ID = (int)SSBPaymentTypeE.Interest,
                    Cashier_Session_ID = cashier_Session.Cashier_Session_ID,
                    Store_ID = Convert.ToInt64(StaticGlobalVariables.SystemDefaultList["Main_Store_ID"]),
                    Vat = 0
                });

                // Find looks at tracked entities before it queries, so the flag goes onto the
                // contract instance already in the context.
                var ssb = _context.Set<SSB>().Find(contract.ContractId);
                ssb.InitiationFeePaid = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Controllers

        /// <summary>
        /// Both intervals are read as minutes from the service's own config file. A callback runs
        /// on a thread-pool thread, and the lock plus Wait keep the two jobs from using the shared
        /// context at the same time.
        /// </summary>
        private void StartTimers()
        {
            var timeToRun = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["TimeToRun"].Value;
            var errInterval = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["ErrorQueueInterval"].Value;

            if (!string.IsNullOrEmpty(timeToRun))
            {
                _salesTimer = new System.Threading.Timer(i =>
                {
                    lock (_context)
                    {
                        // Wait blocks inside the lock until the whole run, its saves included, has
                        // finished, so the other timer cannot start halfway through.
                        CheckOnlineTransactions().Wait();
                    }
                },
                null, TimeSpan.FromSeconds(_firstTickSeconds), TimeSpan.FromMinutes(Convert.ToDouble(timeToRun)));
            }

            if (!string.IsNullOrEmpty(errInterval))
            {
                _failedLogTimer = new System.Threading.Timer(i =>
                {
                    lock (_context)
                    {
                        ProcessErrorQueueItems(GetErrorQueue()).Wait();
                    }
                },
                null, TimeSpan.FromSeconds(_firstTickSeconds), TimeSpan.FromMinutes(Convert.ToDouble(errInterval)));
            }
        }

        /// <summary>
        /// Loads System_Default into the shared dictionary only when a Main_Store_ID row exists; if
        /// not, later lookups of Main_Store_ID and Vat_Percentage in the dictionary fail.
        /// </summary>
        private async Task SetStoreInformation()
        {
            try
            {
                var _systemDefaults = await _context.System_Default.FirstOrDefaultAsync(i => i.Default_Name == "Main_Store_ID").ConfigureAwait(false);
                if (_systemDefaults != null)
                {
                    // ToDictionary throws on duplicate Default_Name values, which makes OnStart
                    // log the error and skip starting the timers.
                    StaticGlobalVariables.SystemDefaultList = _context.System_Default.ToDictionary(i => i.Default_Name, i => i.Default_Value);
                    // Factor for taking VAT out of inclusive amounts: a Vat_Percentage of 15 gives
                    // (100 + 15) / 100 = 1.15.
                    StaticGlobalVariables.InclusiveVatFactor = (100m + Convert.ToDecimal(StaticGlobalVariables.SystemDefaultList["Vat_Percentage"])) / 100;
                }

                var _onlineApiSetting = await _context.SystemSettings.FirstOrDefaultAsync(i => i.SettingKey == "OnlineServiceAPI").ConfigureAwait(false);
                if (_onlineApiSetting != null)
                {
                    StaticGlobalVariables.OnlineServiceAPI = _onlineApiSetting.SettingValueString;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task CheckOnlineTransactions()
        {
            try
            {
                // Also sets StaticGlobalVariables.CurrentTradingDay, which GetOnlineCashierSession
                // uses to find today's session.
                var TodaysTradingDay = GetTodaysTradingDay();

                if (IsTradingDayActiveAndValid(TodaysTradingDay))
                {
                    var onlineTransaction = await GetOnlineTransactionList().ConfigureAwait(false);

                    // Sales are handled before renewals, and each group only when today's trading
                    // day is open.
                    var salesTransactions = onlineTransaction.Where(i => i.OnlineTransactionTypeId == (int)OnlineSalesTransactionTypeE.Sales).ToList();
                    await ProcessSalesTransactionRecords(salesTransactions).ConfigureAwait(false);

                    if (onlineTransaction.Where(i => i.OnlineTransactionTypeId == (int)OnlineSalesTransactionTypeE.SSBRenewal).Any())
                    {
                        var sSBRenewals = onlineTransaction.Where(i => i.OnlineTransactionTypeId == (int)OnlineSalesTransactionTypeE.SSBRenewal).ToList();
                        await ProcessSSBRenewals(sSBRenewals).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                CreateEventViewerLog(string.Format("CheckOnlineTransactions: {0}", ex.Message));
            }
        }

        /// <summary>
        /// For each sold line, calls CreateStockMovement twice: once with 0 then the quantity
        /// against the retail floor, and once with the quantity then 0 against the collection
        /// basket. Then it stamps the stock item's sale date and net price. Nothing is saved here.
        /// </summary>
        private void DoStockMovement(List<Sales_Transaction_Line> salesTransactionLineItems)
        {
            var stockMoveBus = new Classes.StockMovementBusiness(_context, Convert.ToInt64(StaticGlobalVariables.SystemDefaultList["Main_Store_ID"]));
            var curDate = StaticGlobalVariables.GetCurrentServerDate().Date;

            salesTransactionLineItems.ForEach(i =>
            {
                stockMoveBus.CreateStockMovement((ItemStockTypeE)i.Stock_Item.Item_Stock_Type_ID, 0, i.Quantity,
                i.Sales_Transaction_ID, SourceDocumentTypeE.OnlineSalesTransaction,
                StockholdingGroupE.RetailFloor, i.Stock_Item.Product_ID, Convert.ToInt64(i.Stock_Item_ID), _onlineSystemUser);

                stockMoveBus.CreateStockMovement((ItemStockTypeE)i.Stock_Item.Item_Stock_Type_ID, i.Quantity, 0,
                i.Sales_Transaction_ID, SourceDocumentTypeE.OnlineSalesTransaction,
                StockholdingGroupE.CollectionBasket, i.Stock_Item.Product_ID, Convert.ToInt64(i.Stock_Item_ID), _onlineSystemUser);

                i.Stock_Item.Sales_Date = curDate;
                // Net sale price is the line price less its discount: RPP 100.00 with a discount
                // of 10.00 gives 90.00.
                i.Stock_Item.Sales_Ex_Price = Math.Round(Convert.ToDecimal(i.RPP - i.Discount_Amount), 2);
            });
        }

        /// <summary>
        /// With an ID number, the seller is looked up and created when missing. Without one, the
        /// shared record whose first name is "//CASH BUYER//" is used. Null comes back when
        /// validation fails or no cash buyer record exists.
        /// </summary>
        private async Task<Seller> GetOrCreateCustomerProfile(DTO.Seller seller, long onlineWebTransactionId, ServiceErrorE serviceErrorType)
        {
            var _validationErrors = string.Empty;

            if (!string.IsNullOrEmpty(seller.IDNumber))
            {
                var _customer = await _context.Sellers.FirstOrDefaultAsync(i => i.ID_Number == seller.IDNumber).ConfigureAwait(false);

                if (_customer != null)
                    return _customer;

                var _newSeller = new Seller()
                {
                    First_Name = seller.FirstName,
                    Middle_Name = seller.MiddleName,
                    Surname = seller.Surname,
                    Telephone = seller.PhoneNumber,
                    Cell_Number = seller.CellNumber,
                    Email_Address = seller.EmailAddress,
                    Identity_Type_ID = Convert.ToInt32(seller.IdentityType),
                    ID_Number = seller.IDNumber,
                    Title_ID = Convert.ToInt32(seller.TitleId),
                    TV_Licence_No = seller.TVLicenceNumber,
                    Gender = seller.Gender,
                    Address_1 = seller.Address,
                    Postal_Code = seller.PostalCode,
                    Suburb = seller.Suburb,
                };

                _context.Sellers.Add(_newSeller);

                if (NoValidationErrors(out _validationErrors))
                {
                    await _context.SaveChangesAsync().ConfigureAwait(false);
                    // Reads the seller back by the id the save assigned.
                    return await _context.Sellers.FirstOrDefaultAsync(i => i.Seller_ID == _newSeller.Seller_ID).ConfigureAwait(false);
                }
                else
                {
                    LogError(onlineWebTransactionId, serviceErrorType, string.Format("Unable to create new seller profile: {0}", _validationErrors), true);
                }
            }
            else
            {
                var _customer = await _context.Sellers.FirstOrDefaultAsync(i => i.First_Name == "//CASH BUYER//").ConfigureAwait(false);
                if (_customer != null)
                    return _customer;
            }
            return null;
        }

        private async Task<Cashier_Session> GetOnlineCashierSession()
        {
            // The system user is matched by a fixed Global_User_ID. Null comes back when that
            // user, today's trading day or today's session for the user is missing.
            var systemUser = await _context.System_User.FirstOrDefaultAsync(i => i.Global_User_ID == 1000).ConfigureAwait(false);
            var todayTrading = GetTodaysTradingDay();

            if (systemUser != null && todayTrading != null)
            {
                _onlineSystemUser = systemUser.System_User_ID;

                var cashierSession = await _context.Cashier_Session.FirstOrDefaultAsync(i => i.System_User_ID == systemUser.System_User_ID && i.Trading_Day_ID == StaticGlobalVariables.CurrentTradingDay.TradingDateID).ConfigureAwait(false);

                if (cashierSession != null)
                    return cashierSession;
            }
            return null;
        }

        private async Task<List<OnlineTransaction>> GetOnlineTransactionList()
        {
            return await _context.OnlineTransactions.Where(i => i.MelterexProcessed == null).ToListAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// True only for a day that has no completed date and whose Trading_Locked is null or true;
        /// for example Trading_Locked false gives false.
        /// </summary>
        private bool IsTradingDayActiveAndValid(Trading_Day tradingDate)
        {
            if (tradingDate != null)
            {
                if ((!tradingDate.Trading_Locked.HasValue || tradingDate.Trading_Locked.Value) && (!tradingDate.Completed_Date.HasValue))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches on the date part of the server date. It also caches the day in
        /// StaticGlobalVariables.CurrentTradingDay, with a null lock flag stored as false.
        /// </summary>
        private Trading_Day GetTodaysTradingDay()
        {
            var curDate = StaticGlobalVariables.GetCurrentServerDate().Date;
            var tradingDay = _context.Trading_Day.FirstOrDefault(i => i.Trading_Date == curDate);
            if (tradingDay != null)
            {
                if (tradingDay.Trading_Date == null)
                    return null;

                var currentTradingDay = new TradingDayDTO
                {
                    TradingDate = tradingDay.Trading_Date.Value,
                    TradingDateID = tradingDay.Trading_Day_ID,
                    TradingLocked = (tradingDay.Trading_Locked.HasValue ? tradingDay.Trading_Locked.Value : false),
                    Completed = tradingDay.Completed_Date.HasValue
                };

                StaticGlobalVariables.CurrentTradingDay = currentTradingDay;

                return tradingDay;
            }
            return null;
        }

        /// <summary>
        /// Posts the no-stock notice to the API and always saves a local error row. When the post
        /// succeeds, the row is stamped as processed. When it fails, two rows are saved: an
        /// unprocessed out-of-stock row, which the error queue timer re-sends, and an API-failure
        /// row with the reason.
        /// </summary>
        private async Task SendNoStockNotification(string stockCode, long WebTransactionId, string OnlineTransactionNumber)
        {
            try
            {
                var noStockResult = await SendNoStockMessage(new NoStockDTO
                {
                    Message = string.Format("No stock count found for stock code: {0}", stockCode),
                    OnlineTransactionNumber = OnlineTransactionNumber,
                    OnlineWebTransactionId = WebTransactionId,
                    StockCode = stockCode,
                    ErrorTypeId = (int)ServiceErrorE.OutofStock,
                    ErrorTypeDescription = "No stock available for item"
                }).ConfigureAwait(false);

                if (noStockResult.Item1)
                {
                    var createDate = StaticGlobalVariables.GetCurrentServerDate();
                    var serviceErrorLog = new ServiceErrorLog()
                    {
                        ErrorLog = string.Format("No stock count found for stock code: {0}", stockCode),
                        Created = createDate,
                        ErrorTypeId = (int)ServiceErrorE.OutofStock,
                        ProcessedDate = createDate,
                        WebOnlineOrderId = WebTransactionId,
                        StockCode = stockCode,
                    };

                    _context.ServiceErrorLogs.Add(serviceErrorLog);
                }
                else
                {
                    ServiceErrorLog serviceErrorLog = new ServiceErrorLog()
                    {
                        ErrorLog = string.Format("No stock count found for stock code: {0}", stockCode),
                        Created = StaticGlobalVariables.GetCurrentServerDate(),
                        ErrorTypeId = (int)ServiceErrorE.OutofStock,
                        WebOnlineOrderId = WebTransactionId,
                        StockCode = stockCode,
                    };
                    _context.ServiceErrorLogs.Add(serviceErrorLog);

                    serviceErrorLog = new ServiceErrorLog()
                    {
                        Created = StaticGlobalVariables.GetCurrentServerDate(),
                        ErrorTypeId = (int)ServiceErrorE.APIFailure,
                        WebOnlineOrderId = WebTransactionId,
                        ErrorLog = noStockResult.Item2,
                        StockCode = stockCode,
                    };
                    _context.ServiceErrorLogs.Add(serviceErrorLog);
                }

                _context.SaveChanges();

            }
            catch (Exception ex)
            {
                LogError(WebTransactionId, ServiceErrorE.OutofStock, string.Format("Unable to send out of stock notification: {0}", ex.Message));
            }
        }

        /// <summary>
        /// GetValidationErrors checks tracked entities without saving; each message is followed by
        /// a newline, and true comes back only when there are none.
        /// </summary>
        private bool NoValidationErrors(out string _validationErrors)
        {
            _validationErrors = string.Empty;
            foreach (DbEntityValidationResult result in _context.GetValidationErrors())
            {
                foreach (DbValidationError error in result.ValidationErrors)
                {
                    _validationErrors += error.ErrorMessage + Environment.NewLine;
                }
            }
            return string.IsNullOrEmpty(_validationErrors);
        }

        /// <summary>
        /// Has no await, so it runs to the end before returning: it blocks on the upload, writes
        /// the event log, drops pending changes and saves the error row. ProcessedDate is stamped
        /// only when the upload reported success, so other rows stay in the error queue.
        /// </summary>
        private async void LogError(long onlineWebTransactionId, ServiceErrorE serviceErrorType, string message, bool blUploadErrorLog = true)
        {
            bool? uploadSucceeded = null;
            try
            {
                if (blUploadErrorLog)
                {
                    var result = SendErrorLog(new ServiceErrorLogDTO
                    {
                        Created = StaticGlobalVariables.GetCurrentServerDate(),
                        ErrorLog = message,
                        WebOnlineOrderId = onlineWebTransactionId,
                        ErrorTypeId = (int)serviceErrorType
                    });

                    uploadSucceeded = result.Result.Item1;
                }
            }
            catch (Exception ex)
            {
                uploadSucceeded = false;
                CreateEventViewerLog(string.Format("Failed uploading log error: {0}", ex.Message));
            }
            finally
            {
                var fullMessage = string.Format("Message: {0}",
                    string.Format("Online Web Transaction ID - {0}{1}", onlineWebTransactionId, Environment.NewLine) +
                    string.Format("Service Error Type - {0}{1}", (int)serviceErrorType, Environment.NewLine) +
                    string.Format("Log - {0}", message));

                CreateEventViewerLog(fullMessage);

                // Runs before the error row is added, so the SaveChanges below stores only the
                // log.
                DiscardPendingChanges();

                var serviceErrorlog = new ServiceErrorLog()
                {
                    Created = StaticGlobalVariables.GetCurrentServerDate(),
                    ErrorLog = message,
                    ErrorTypeId = (int)serviceErrorType,
                    WebOnlineOrderId = onlineWebTransactionId,
                    ProcessedDate = uploadSucceeded == true ? StaticGlobalVariables.GetCurrentServerDate() : (DateTime?)null,
                };

                _context.ServiceErrorLogs.Add(serviceErrorlog);

                _context.SaveChanges();
            }
        }

        // The work that failed is not saved with its error log, nor retried by the saves that follow it.
        private void DiscardPendingChanges()
        {
            // Added entries are detached, and modified ones get their original values back and
            // become unchanged; deleted entries are left as they are.
            foreach (var entry in _context.ChangeTracker.Entries().Where(e => e.State == EntityState.Added || e.State == EntityState.Modified).ToList())
            {
                if (entry.State == EntityState.Modified)
                    entry.CurrentValues.SetValues(entry.OriginalValues);
                entry.State = entry.State == EntityState.Added ? EntityState.Detached : EntityState.Unchanged;
            }
        }

        /// <summary>
        /// Any failure, such as lacking rights to create the event source, is swallowed so that
        /// logging never throws into its callers.
        /// </summary>
        private void CreateEventViewerLog(string errorMessage)
        {
            try
            {
                string sSource = "TorraTiaSource";
                string sLog = "COSEventLog";

                if (!EventLog.SourceExists(sSource))
                {
                    EventLog.CreateEventSource(new EventSourceCreationData(sSource, sLog));
                }

                using (EventLog eventLog = new EventLog(sLog, ".", sSource))
                {
                    eventLog.Source = sSource;
                    eventLog.WriteEntry(errorMessage, EventLogEntryType.Error);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unprocessed error rows, oldest first, so they are re-sent in the order they were
        /// created.
        /// </summary>
        private async Task<List<ServiceErrorLog>> GetErrorQueue()
        {
            return await _context.ServiceErrorLogs.Where(i => i.ProcessedDate == null).OrderBy(i => i.Created).ToListAsync();
        }

        /// <summary>
        /// Re-sends each queued row. A row is stamped as processed and saved only after its own
        /// upload succeeds; failed rows stay queued for the next tick.
        /// </summary>
        private async Task ProcessErrorQueueItems(Task<List<ServiceErrorLog>> onlineTransactionErrorLogs)
        {
            foreach (var failedLogItem in await onlineTransactionErrorLogs)
            {
                var uploadResult = SendErrorLog(new ServiceErrorLogDTO
                {
                    Created = failedLogItem.Created,
                    ErrorLog = failedLogItem.ErrorLog,
                    OnlineOrderStatusId = failedLogItem.OnlineOrderStatusId,
                    ErrorTypeId = failedLogItem.ErrorTypeId,
                    ProcessedDate = failedLogItem.ProcessedDate,
                    WebOnlineOrderId = Convert.ToInt64(failedLogItem.WebOnlineOrderId),
                });

                if (uploadResult.Result.Item1)
                {
                    var serviceErrorLog = await _context.ServiceErrorLogs.FirstOrDefaultAsync(l => l.ServiceLogId == failedLogItem.ServiceLogId).ConfigureAwait(false);
                    if (serviceErrorLog != null)
                    {
                        serviceErrorLog.ProcessedDate = StaticGlobalVariables.GetCurrentServerDate();
                        _context.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// The endpoint is the OnlineServiceAPI setting with "NoStock" appended directly, so the
        /// setting must end with a separator. The result holds the success flag and the reason
        /// phrase, or false and the exception message.
        /// </summary>
        private async Task<Tuple<bool, string>> SendNoStockMessage(NoStockDTO errorMessage)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(_APIProperties["Content"]));
                    client.DefaultRequestHeaders.Add("api-key", _APIProperties["api-key"]);

                    using (var response = await client.PostAsync(new Uri(StaticGlobalVariables.OnlineServiceAPI + "NoStock"),
                    new StringContent(JsonConvert.SerializeObject(errorMessage),
                                                   Encoding.UTF8,
                                                   _APIProperties["Content"])).ConfigureAwait(false))
                    {
                        return new Tuple<bool, string>(response.IsSuccessStatusCode, response.ReasonPhrase);
                    }
                }
            }
            catch (Exception ex)
            {
                return new Tuple<bool, string>(false, ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as SendNoStockMessage, posting to "ServiceErrorLog" and never throwing;
        /// callers decide what to do from Item1.
        /// </summary>
        private async Task<Tuple<bool, string>> SendErrorLog(ServiceErrorLogDTO message)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(_APIProperties["Content"]));
                    client.DefaultRequestHeaders.Add("api-key", _APIProperties["api-key"]);

                    using (var response = await client.PostAsync(new Uri(StaticGlobalVariables.OnlineServiceAPI + "ServiceErrorLog"),
                    new StringContent(JsonConvert.SerializeObject(message),
                                                   Encoding.UTF8,
                                                   _APIProperties["Content"])).ConfigureAwait(false))
                    {
                        return new Tuple<bool, string>(response.IsSuccessStatusCode, response.ReasonPhrase);
                    }
                }
            }
            catch (Exception ex)
            {
                return new Tuple<bool, string>(false, ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Disposes only the component container; the timers and the context are released in
        /// OnStop.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "TorraTia";
        }
    }
}
