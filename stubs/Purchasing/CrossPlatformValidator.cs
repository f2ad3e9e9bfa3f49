// Stand-in for Unity IAP's receipt validation (CrossPlatformValidator, receipts, IAPSecurityException): no receipt ever validates.
using System;

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message)
		{
		}
	}

	public interface IPurchaseReceipt
	{
		string productID { get; }
		DateTime purchaseDate { get; }
		string transactionID { get; }
	}

	public class AppleInAppPurchaseReceipt : IPurchaseReceipt
	{
		public string productID { get; set; }
		public DateTime purchaseDate { get; set; }
		public string transactionID { get; set; }
		public string originalTransactionIdentifier { get; set; }
		public DateTime subscriptionExpirationDate { get; set; }
		public DateTime cancellationDate { get; set; }
		public int quantity { get; set; }
	}

	public class CrossPlatformValidator
	{
		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			// This stub throws for every receipt, while Unity IAP's validator returns the parsed
			// receipts when a receipt checks out.
			throw new IAPSecurityException("Stand-in store: no receipt is valid.");
		}
	}
}
