// Stand-in for Unity IAP's ConfigurationBuilder, StandardPurchasingModule, IDs and store names: talks to no store.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public interface IPurchasingModule
	{
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		private static StandardPurchasingModule theInstance;

		public static StandardPurchasingModule Instance()
		{
			if (theInstance == null)
			{
				theInstance = new StandardPurchasingModule();
			}
			return theInstance;
		}
	}

	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		private Dictionary<string, string> itsStoreIds = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (string aStore in stores)
			{
				itsStoreIds[aStore] = id;
			}
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return itsStoreIds.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class ConfigurationBuilder
	{
		private ConfigurationBuilder()
		{
		}

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		/// <summary>
		/// The product ID, type and store IDs are dropped here; Unity IAP's builder records each
		/// product so that initialization can fetch it from the stores.
		/// </summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			return this;
		}
	}

	public static class GooglePlay
	{
		public const string Name = "GooglePlay";
	}

	public static class AppleAppStore
	{
		public const string Name = "AppleAppStore";
	}
}
