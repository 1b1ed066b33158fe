using System;
using System.Collections.Generic;
namespace TorraTia.DTO
{
    public class NoStockDTO
    {
        public string OnlineTransactionNumber { get; set; }
        public long OnlineWebTransactionId { get; set; }
        public string StockCode { get; set; }
        public string Message { get; set; }
        public int ErrorTypeId { get; set; }
        public string ErrorTypeDescription { get; set; }
    }
    public class SsBPaymentContractProxy
    {
        public long ContractId { get; set; }
        public bool InitFeePaid { get; set; }
        public decimal InitiationFee { get; set; }
        public decimal InitiationFeeInterest { get; set; }
        public decimal InitiationFeeVatPortion { get; set; }
    }
    public class ServiceErrorLogDTO
    {
        public string ErrorLog { get; set; }
        public DateTime Created { get; set; }
        public long ErrorTypeId { get; set; }
        public long WebOnlineOrderId { get; set; }
        public int? OnlineOrderStatusId { get; set; }
        public DateTime? ProcessedDate { get; set; }
    }
    internal class SalesTransaction
    {
        public SalesTransaction()
        {
            TransactionLines = new HashSet<SalesTransactionLines>();
        }
        // refers to the Online Transaction Sales Transaction Number
        public string TransactionNumber { get; set; }
        public decimal TransactionTotalVatIncl { get; set; }
        public DateTime TransactionDate { get; set; }
        public Seller Seller { get; set; }
        public ICollection<SalesTransactionLines> TransactionLines { get; set; }
    }
    internal class SalesTransactionLines
    {
        public long StockItemId { get; set; }
        public string StockCode { get; set; }
        public int Quantity { get; set; }
        public decimal RRP { get; set; }
        public decimal DiscountAmount { get; set; }

    }
    internal class Seller
    {
        public string TitleId { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string Surname { get; set; }
        public string IDNumber { get; set; }
        public string Gender { get; set; }
        public string PhoneNumber { get; set; }
        public string CellNumber { get; set; }
        public string EmailAddress { get; set; }
        public string IdentityType { get; set; }
        public string TVLicenceNumber { get; set; }
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public string Suburb { get; set; }

    }
    internal class OnlineSSBDTO
    {
        public long OnlineTransactionId { get; set; }
        public string OnlineTransactionNumber { get; set; }
        public decimal NewContractInitiationFee { get; set; }
        public string PaymentReferenceNumber { get; set; }
        public bool InitPaid { get; set; }
        public decimal InterestPercent { get; set; }
        public decimal ServiceFeePercent { get; set; }
        public decimal Capital { get; set; }
        public List<SSBItemDTO> sSBItems { get; set; }
        public decimal Totalpayment { get; set; }

    }

    internal class SSBItemDTO
    {
        public long SSBItemId { get; set; }
        public long StockItemId { get; set; }
        public long SSBId { get; set; }
        public List<SSBPaymentDTO> sSBPayments { get; set; }
        public decimal Capital { get; set; }
        public decimal InitiationFee { get; set; }
        public decimal InitiationFeeVatPortion { get; set; }
        public bool InitPaid { get; set; }
    }
    internal class SSBPaymentDTO
    {
        public long SSBId { get; set; }
        public decimal Amount_Paid { get; set; }
        public short PaymentTypeId { get; set; }
    }
    public class StockCountReturnDTO
    {
        public int OldCount { get; set; }
        public int NewCount { get; set; }
    }
}
