// Stand-in for Unity IAP's Product, ProductDefinition, ProductMetadata, ProductCollection and PurchaseEventArgs: plain data; a product is never for sale and never paid (no receipt).
namespace UnityEngine.Purchasing
{
	public class ProductDefinition
	{
		public string id { get; private set; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString = "";
		public string localizedTitle = "";
		public string localizedDescription = "";
		public string isoCurrencyCode = "";
		public decimal localizedPrice;
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }

		// the stand-in store sells nothing
		public bool availableToPurchase { get { return false; } }

		// nothing is ever paid: no receipt
		public bool hasReceipt { get { return false; } }
		public string receipt { get { return null; } }
		public string transactionID { get { return null; } }
	}

	public class ProductCollection
	{
		private Product[] itsProducts = new Product[0];

		public Product[] all { get { return itsProducts; } }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }
	}
}
