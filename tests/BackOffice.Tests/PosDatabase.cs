using System;
using System.Data.SqlClient;
using System.Threading;

namespace BackOffice.Tests
{
    // The POS database of the SQL Server stand-in, reached as the programs reach it.
    public static class PosDatabase
    {
        public const string ConnectionString = "Data Source=localhost,14330;Initial Catalog=pos;User ID=pos;Password=pos;Encrypt=False";

        public static void Reset()
        {
            Execute("TRUNCATE TABLE OnlineTransaction, Sales_Transaction, Sales_Transaction_Line, Stock_Item, Stock_Item_Count, Trading_Day, Tender, Cashier_Session, System_User, Seller, OnlineOrder, SSB, SSB_Item, SSB_Payment, SSB_Till_Transaction, SSB_Till_Transaction_Detail, Stock_Movement, ServiceErrorLog, Product, Product_Brand, Quarintine_Rel_Line, WebStockMovement RESTART IDENTITY");
            Execute("UPDATE SystemSetting SET SettingValueString = 'http://localhost:5080/api/' WHERE SettingKey = 'OnlineServiceAPI'");
        }

        public static void Execute(string sql)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                var value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        public static long Count(string sql)
        {
            return Convert.ToInt64(Scalar("SELECT COUNT(*) FROM " + sql));
        }

        // The service finishes its work in async void methods after the tick returns: wait for the rows it writes.
        public static long WaitForCount(string sql, long expected)
        {
            var count = Count(sql);
            for (var i = 0; i < 100 && count != expected; i++)
            {
                Thread.Sleep(200);
                count = Count(sql);
            }
            return count;
        }
    }
}
