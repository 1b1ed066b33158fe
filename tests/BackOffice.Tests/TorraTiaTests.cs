using System;
using System.IO;
using System.Linq;
using Xunit;

namespace BackOffice.Tests
{
    public class TorraTiaTests : IDisposable
    {
        private const string Sale = "OnlineTransaction WHERE MelterexProcessed IS NOT NULL AND IsSuccessful = 1";
        private readonly string _apiRecord = Environment.GetEnvironmentVariable("ONLINE_API_RECORD") ?? "/tmp/online-api.log";
        private readonly ServiceHost _host;
        private readonly AppDomain _domain;

        public TorraTiaTests()
        {
            PosDatabase.Reset();
            File.WriteAllText(_apiRecord, string.Empty);
            _host = ServiceHost.Create(out _domain);
        }

        public void Dispose()
        {
            AppDomain.Unload(_domain);
        }

        [Fact]
        public void OnStart_LoadsStoreInformationAndStartsTimers_OnStopEndsThem()
        {
            _host.Start();

            Assert.Equal("1 15 1.15 http://localhost:5080/api/", _host.StoreInformation());
            Assert.True(_host.TimersRunning());
            _host.Stop();
        }

        [Fact]
        public void OnlineSales_TwoInOneTick_BothSellWithTheirSellers()
        {
            OpenTradingDay(true);
            AddStock("SC-1", 1);
            AddStock("SC-2", 1);
            AddStock("SC-3", 1);
            PosDatabase.Execute("INSERT INTO Seller (First_Name, Identity_Type_ID) VALUES ('//CASH BUYER//', 1)");
            AddOnlineSale(501, "WEB-501", "8001015009087", "SC-1", "SC-2");
            AddOnlineSale(502, "WEB-502", "", "SC-3");

            _host.LoadStore();
            _host.CheckOnlineTransactions();

            Assert.Equal(2, PosDatabase.WaitForCount(Sale, 2));
            Assert.Equal(2, PosDatabase.WaitForCount("Tender WHERE Tender_Source_ID = 1 AND Tender_Type_ID = 10", 2));
            var newSeller = PosDatabase.Scalar("SELECT Seller_ID FROM Seller WHERE ID_Number = '8001015009087'");
            Assert.NotNull(newSeller);
            var sale = PosDatabase.Scalar("SELECT Sales_Transaction_ID FROM Sales_Transaction WHERE Transaction_Number = 'WEB-501' AND Client_ID = " + newSeller + " AND Sales_Status_ID = 4 AND Store_ID = 1");
            Assert.NotNull(sale);
            Assert.Equal(2, PosDatabase.Count("Sales_Transaction_Line WHERE Sales_Transaction_ID = " + sale + " AND Vat = 15"));
            Assert.Equal(1, PosDatabase.Count("Sales_Transaction WHERE Sales_Transaction_ID = " + sale + " AND Vat_Total = 26.09"));
            Assert.Equal(1, PosDatabase.Count("OnlineOrder WHERE OnlineTransactionId = 501 AND SalesTransactionId = " + sale));
            Assert.Equal(1, PosDatabase.Count("Sales_Transaction s JOIN Seller c ON c.Seller_ID = s.Client_ID WHERE s.Transaction_Number = 'WEB-502' AND c.First_Name = '//CASH BUYER//'"));
            Assert.Equal(4, PosDatabase.Count("Stock_Movement WHERE Source_Document_Type_ID = 31 AND Source_Document_ID = " + sale));
            Assert.Equal(3, PosDatabase.Count("Stock_Item_Count WHERE Stock_Holding_Group_ID = 2 AND Stock_Count = 0"));
            Assert.Equal(3, PosDatabase.Count("Stock_Item_Count WHERE Stock_Holding_Group_ID = 16 AND Stock_Count = 1"));
            Assert.Equal(3, PosDatabase.Count("Stock_Item WHERE Sales_Date IS NOT NULL AND Sales_Ex_Price = 100"));
        }

        [Fact]
        public void OnlineSale_LineOutOfStock_ReportsNoStockAndSellsTheRest()
        {
            OpenTradingDay(true);
            AddStock("SC-1", 1);
            AddStock("SC-9", 0);
            PosDatabase.Execute("INSERT INTO Seller (First_Name, Identity_Type_ID) VALUES ('//CASH BUYER//', 1)");
            AddOnlineSale(601, "WEB-601", "", "SC-1", "SC-9");

            _host.LoadStore();
            _host.CheckOnlineTransactions();

            Assert.Equal(1, PosDatabase.WaitForCount(Sale, 1));
            Assert.Equal(1, PosDatabase.WaitForCount("ServiceErrorLog WHERE ErrorTypeId = 4 AND StockCode = 'SC-9' AND WebOnlineOrderId = 601 AND ProcessedDate IS NOT NULL", 1));
            Assert.Equal(1, PosDatabase.Count("Sales_Transaction_Line"));
            Assert.Contains(File.ReadAllLines(_apiRecord), l => l.StartsWith("POST\t/api/NoStock\tYOUR_API_KEY\t") && l.Contains("\"StockCode\":\"SC-9\""));
        }

        [Fact]
        public void OnlineSale_AllLinesOutOfStock_ReportedOnceAndClosedUnsold()
        {
            OpenTradingDay(true);
            AddStock("SC-9", 0);
            AddOnlineSale(602, "WEB-602", "", "SC-9");

            _host.LoadStore();
            _host.CheckOnlineTransactions();
            _host.CheckOnlineTransactions();

            Assert.Equal(1, PosDatabase.Count("OnlineTransaction WHERE MelterexProcessed IS NOT NULL AND IsSuccessful = 0"));
            Assert.Equal(1, PosDatabase.Count("ServiceErrorLog WHERE ErrorTypeId = 4 AND StockCode = 'SC-9'"));
            Assert.Equal(0, PosDatabase.Count("Sales_Transaction"));
        }

        [Fact]
        public void OnlineSales_DatabaseRefusesOne_ErrorLoggedAndTheNextSells()
        {
            OpenTradingDay(true);
            AddStock("SC-1", 1);
            AddStock("SC-2", 1);
            PosDatabase.Execute("INSERT INTO Seller (First_Name, Identity_Type_ID) VALUES ('//CASH BUYER//', 1)");
            AddOnlineSale(1001, "WEB-1001", "", "SC-1");
            AddOnlineSale(1002, "WEB-1002", "", "SC-2");
            PosDatabase.Execute("ALTER TABLE Sales_Transaction ADD CONSTRAINT Refuse_WEB_1001 CHECK (Transaction_Number <> 'WEB-1001')");
            try
            {
                _host.LoadStore();
                _host.CheckOnlineTransactions();
            }
            finally
            {
                PosDatabase.Execute("ALTER TABLE Sales_Transaction DROP CONSTRAINT Refuse_WEB_1001");
            }

            Assert.Equal(1, PosDatabase.Count("ServiceErrorLog WHERE ErrorTypeId = 2 AND WebOnlineOrderId = 1001"));
            Assert.Equal(1, PosDatabase.Count("OnlineTransaction WHERE WebTransactionId = 1001 AND MelterexProcessed IS NULL"));
            Assert.Equal(1, PosDatabase.Count("Sales_Transaction WHERE Transaction_Number = 'WEB-1002'"));
            Assert.Equal(1, PosDatabase.Count(Sale));
        }

        [Fact]
        public void OnlineSale_NoCashierSession_LogsErrorToApiTableAndEventLog()
        {
            OpenTradingDay(false);
            AddStock("SC-1", 1);
            PosDatabase.Execute("INSERT INTO Seller (First_Name, Identity_Type_ID) VALUES ('//CASH BUYER//', 1)");
            AddOnlineSale(701, "WEB-701", "", "SC-1");

            _host.LoadStore();
            _host.CheckOnlineTransactions();

            Assert.Equal(1, PosDatabase.WaitForCount("ServiceErrorLog WHERE ErrorTypeId = 2 AND WebOnlineOrderId = 701 AND ProcessedDate IS NOT NULL AND ErrorLog LIKE 'Unable to retrieve online cashier session%'", 1));
            Assert.Equal(0, PosDatabase.Count("Sales_Transaction"));
            Assert.Contains(File.ReadAllLines(_apiRecord), l => l.StartsWith("POST\t/api/ServiceErrorLog\t") && l.Contains("\"WebOnlineOrderId\":701"));
            var eventLog = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE").Substring("local:".Length);
            Assert.Contains(Directory.GetFiles(eventLog, "*", SearchOption.AllDirectories), f => File.ReadAllText(f).Contains("Online Web Transaction ID - 701"));
        }

        [Fact]
        public void ErrorQueue_SendsLogsWrittenWhileApiWasDown()
        {
            OpenTradingDay(false);
            AddOnlineSale(801, "WEB-801", "", "SC-1");
            PosDatabase.Execute("INSERT INTO Seller (First_Name, Identity_Type_ID) VALUES ('//CASH BUYER//', 1)");
            AddStock("SC-1", 1);
            PosDatabase.Execute("UPDATE SystemSetting SET SettingValueString = 'http://localhost:5081/api/' WHERE SettingKey = 'OnlineServiceAPI'");
            _host.LoadStore();
            _host.CheckOnlineTransactions();
            Assert.Equal(1, PosDatabase.WaitForCount("ServiceErrorLog WHERE WebOnlineOrderId = 801 AND ProcessedDate IS NULL", 1));

            PosDatabase.Execute("UPDATE SystemSetting SET SettingValueString = 'http://localhost:5080/api/' WHERE SettingKey = 'OnlineServiceAPI'");
            AppDomain domain;
            var restarted = ServiceHost.Create(out domain);
            restarted.LoadStore();
            restarted.ProcessErrorQueue();
            AppDomain.Unload(domain);

            Assert.Equal(0, PosDatabase.Count("ServiceErrorLog WHERE ProcessedDate IS NULL"));
            Assert.Contains(File.ReadAllLines(_apiRecord), l => l.StartsWith("POST\t/api/ServiceErrorLog\t") && l.Contains("\"WebOnlineOrderId\":801"));
        }

        [Fact]
        public void SsbRenewal_RenewsContractOfTwoItemsAndClosesTheOldOne()
        {
            OpenTradingDay(true);
            AddStock("SC-1", 0);
            AddStock("SC-2", 0);
            PosDatabase.Execute("INSERT INTO Seller (First_Name, Surname, ID_Number, Identity_Type_ID) VALUES ('Sipho', 'Dlamini', '7505055009081', 1)");
            PosDatabase.Execute("INSERT INTO SSB (InitiationFee, Seller_ID, ContractNumber, InterestPerc, InitiationFeePaid, Secured_Amount, CreationDate, MaturityDate, Identity_Type_ID, Store_ID, IsPawnExpress, Cashier_Session_ID) VALUES (50, 1, 'C-100', 10, 0, 1000, GETDATE(), GETDATE(), 1, 1, 0, 1)");
            PosDatabase.Execute("INSERT INTO SSB_Item (Stock_Item_ID, SSB_ID, Store_ID, Capital) VALUES (1, 1, 1, 600), (2, 1, 1, 400)");
            PosDatabase.Execute("INSERT INTO Quarintine_Rel_Line (Stock_Item_ID, Quarintine_Release_ID) VALUES (1, 1), (2, 1)");
            var items = string.Join(",", new[] { "1,1,600", "2,2,400" }.Select(i => i.Split(',')).Select(i =>
                "{\"SSBItemId\":" + i[0] + ",\"StockItemId\":" + i[1] + ",\"SSBId\":1,\"Capital\":" + i[2] + ",\"InitiationFee\":50,\"InitiationFeeVatPortion\":6.52,\"InitPaid\":false,"
                + "\"sSBPayments\":[{\"SSBId\":1,\"Amount_Paid\":60,\"PaymentTypeId\":3},{\"SSBId\":1,\"Amount_Paid\":34.5,\"PaymentTypeId\":4}]}"));
            var detail = "{\"OnlineTransactionNumber\":\"WEB-901\",\"NewContractInitiationFee\":50,\"InitPaid\":true,\"InterestPercent\":10,\"ServiceFeePercent\":5,\"Capital\":1000,\"Totalpayment\":287.5,\"sSBItems\":[" + items + "]}";
            PosDatabase.Execute("INSERT INTO OnlineTransaction (WebTransactionId, OnlineTransactionTypeId, ReceivedDate, TransactionDetail, OnlineTransactionNumber) VALUES (901, 2, GETDATE(), '" + detail + "', 'WEB-901')");

            _host.LoadStore();
            _host.CheckOnlineTransactions();

            Assert.Equal(1, PosDatabase.WaitForCount(Sale, 1));
            Assert.Equal(1, PosDatabase.Count("SSB WHERE SSB_ID = 2 AND ContractNumber = 'WEB-901' AND Seller_ID = 1 AND Secured_Amount = 1000 AND InitiationFeePaid = 1 AND Interest_Amount = 100 AND AdminFeeAmount = 50 AND AdminFeeVat = 7.5 AND InitiationFeeVat = 7.5"));
            Assert.Equal(2, PosDatabase.Count("SSB_Item WHERE SSB_ID = 2"));
            Assert.Equal(2, PosDatabase.Count("Stock_Item WHERE Target_Release_Date IS NOT NULL"));
            Assert.Equal(0, PosDatabase.Count("Quarintine_Rel_Line"));
            Assert.Equal(1, PosDatabase.Count("SSB_Till_Transaction t JOIN Tender d ON d.Source_Document_ID = t.SSB_Till_Transaction_ID WHERE t.Customer_ID = 1 AND d.Tender_Source_ID = 3 AND d.Tender_Amount = 287.5"));
            Assert.Equal(7, PosDatabase.Count("SSB_Payment"));
            Assert.Equal(4, PosDatabase.Count("SSB_Till_Transaction_Detail"));
            Assert.Equal(2, PosDatabase.Count("SSB_Item WHERE SSB_ID = 1 AND Redeemed = 1 AND NewContractID = 2"));
            Assert.Equal(1, PosDatabase.Count("SSB WHERE SSB_ID = 1 AND InitiationFeePaid = 1 AND Redeemed_By = 'Sipho Dlamini Online Renewal' AND Repayment_Date IS NOT NULL"));
        }

        private static void OpenTradingDay(bool withCashierSession)
        {
            PosDatabase.Execute("INSERT INTO Trading_Day (Trading_Date, Store_ID) VALUES (CAST(GETDATE() AS date), 1)");
            PosDatabase.Execute("INSERT INTO System_User (First_Name, Identity_Type_ID, Global_User_ID, Store_ID) VALUES ('Online', 1, 1000, 1)");
            if (withCashierSession)
                PosDatabase.Execute("INSERT INTO Cashier_Session (System_User_ID, Trading_Day_ID, Store_ID) VALUES (1, 1, 1)");
        }

        private static void AddStock(string stockCode, int retailFloorCount)
        {
            PosDatabase.Execute("INSERT INTO Product_Brand (Description) VALUES ('Brand " + stockCode + "')");
            var brand = PosDatabase.Scalar("SELECT MAX(Product_Brand_ID) FROM Product_Brand");
            PosDatabase.Execute("INSERT INTO Product (Product_Code, Product_Brand_ID, Store_ID) VALUES ('P-" + stockCode + "', " + brand + ", 1)");
            var product = PosDatabase.Scalar("SELECT MAX(Product_ID) FROM Product");
            PosDatabase.Execute("INSERT INTO Stock_Item (Stock_Code, Product_ID, Item_Stock_Type_ID, Unit_Cost, Item_Description, Serial_Number, Stock_Holding_Group_ID, Store_ID, Vat) VALUES ('" + stockCode + "', " + product + ", 1, 60, 'Item " + stockCode + "', 'SN-" + stockCode + "', 2, 1, 0)");
            var item = PosDatabase.Scalar("SELECT MAX(Stock_Item_ID) FROM Stock_Item");
            PosDatabase.Execute("INSERT INTO Stock_Item_Count (Stock_Item_ID, Stock_Holding_Group_ID, Stock_Count, Store_ID) VALUES (" + item + ", 2, " + retailFloorCount + ", 1)");
        }

        private static void AddOnlineSale(long webTransactionId, string number, string idNumber, params string[] stockCodes)
        {
            var lines = string.Join(",", stockCodes.Select(c => "{\"StockCode\":\"" + c + "\",\"Quantity\":1,\"RRP\":100,\"DiscountAmount\":0}"));
            var detail = "{\"TransactionNumber\":\"" + number + "\",\"TransactionTotalVatIncl\":" + (100 * stockCodes.Length) + ",\"Seller\":{\"TitleId\":\"1\",\"FirstName\":\"Thandi\",\"Surname\":\"Mokoena\",\"IDNumber\":\"" + idNumber + "\",\"IdentityType\":\"1\"},\"TransactionLines\":[" + lines + "]}";
            PosDatabase.Execute("INSERT INTO OnlineTransaction (WebTransactionId, OnlineTransactionTypeId, ReceivedDate, TransactionDetail, OnlineTransactionNumber) VALUES (" + webTransactionId + ", 1, GETDATE(), '" + detail + "', '" + number + "')");
        }
    }
}
