/*
 * Records a stock movement for one stock item and adjusts its stored count in the same call.
 * CreateStockMovement builds a Stock_Movement row and adds it to the shared context.
 * UpdateStockCount then runs a stored procedure and writes the returned old and new counts onto
 * that same tracked row. The row is saved only when the caller saves the context, while the
 * procedure runs at once.
 */
using TorraTia.DTO;
using TorraTia.Enums;
using System;
using System.Data.Entity;
using System.Linq;

namespace TorraTia.Classes
{
    public class StockMovementBusiness
    {
        private PosEntities _context;
        private long _storeID;
        /// <summary>
        /// Takes a context owned by the caller; every movement and count update made through this
        /// instance uses the store ID given here.
        /// </summary>
        public StockMovementBusiness(PosEntities context, long storeID)
        {
            _context = context;
            _storeID = storeID;
        }

        public void CreateStockMovement(ItemStockTypeE ItemStockType, int stockIn, int stockOut, long sourceDocumentID, SourceDocumentTypeE sourceDocumentType, StockholdingGroupE stockHoldingGroup, long productID, long stockItemID, long systemUserID)
        {
            var stockMovement = new Stock_Movement()
            {
                Movement_Date = StaticGlobalVariables.GetCurrentServerDate(),
                Item_Stock_Type_ID = (int)ItemStockType,
                Stock_In = stockIn,
                Stock_Out = stockOut,
                Source_Document_ID = sourceDocumentID,
                Source_Document_Type_ID = Convert.ToInt32(sourceDocumentType),
                System_User_ID = systemUserID,
                Stock_Holding_Group_ID = Convert.ToInt32(stockHoldingGroup),
                Product_ID = productID,
                Store_ID = _storeID,
                Stock_Item_ID = stockItemID,
                Reason = string.Empty
            };
            _context.Stock_Movement.Add(stockMovement);

           // The counts are written onto this already-added object, so they are saved with it; the
           // context tracks the instance itself.
           UpdateStockCount(stockItemID, stockIn, stockOut, stockHoldingGroup, stockMovement, sourceDocumentType);
        }
        private void UpdateStockCount(long stockItemID, int stockIn, int stockOut, StockholdingGroupE stockHoldingGroup, Stock_Movement stockMovement, SourceDocumentTypeE sourceDocumentType)
        {
            var prevCountVal = _context.Database.SqlQuery<StockCountReturnDTO>("spStockCountIncrementer @Stock_Item_ID,@Stock_Holding_Group_ID,@Store_ID,@Count_Increment,@Doc_Type_ID",
                           new System.Data.SqlClient.SqlParameter("@Stock_Item_ID", stockItemID),
                           new System.Data.SqlClient.SqlParameter("@Stock_Holding_Group_ID", Convert.ToInt32(stockHoldingGroup)),
                           new System.Data.SqlClient.SqlParameter("@Store_ID", _storeID),
                           new System.Data.SqlClient.SqlParameter("@Count_Increment", stockIn > 0 ? stockIn : stockOut * -1),
                           new System.Data.SqlClient.SqlParameter("@Doc_Type_ID", Convert.ToInt32(sourceDocumentType))

                           ).FirstOrDefault();
            stockMovement.Prev_Count_Val = prevCountVal.OldCount;
            stockMovement.New_Count_Val = prevCountVal.NewCount;
        }


    }
}
