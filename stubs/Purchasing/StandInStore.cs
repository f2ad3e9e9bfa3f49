// Stand-in for the billing back end of Unity IAP: nothing is ever paid; only a test may mark a product as purchased.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public static class StandInStore
	{
		private static HashSet<string> theTestPurchases = new HashSet<string>();

		// for tests only: the one way a product gets a receipt
		public static void SetPurchasedForTest(string theProductId)
		{
			theTestPurchases.Add(theProductId);
		}

		public static void ClearPurchasesForTest()
		{
			theTestPurchases.Clear();
		}

		public static bool IsPurchased(string theProductId)
		{
			return theProductId != null && theTestPurchases.Contains(theProductId);
		}
	}
}
