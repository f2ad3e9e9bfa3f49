// Stand-in for Unity IAP's store interfaces (IStoreListener, IStoreController, IExtensionProvider, IAppleExtensions): no store is ever reached.
using System;

namespace UnityEngine.Purchasing
{
	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	/// <summary>
	/// Only products is declared here; Unity IAP's controller also has InitiatePurchase and
	/// ConfirmPendingPurchase.
	/// </summary>
	public interface IStoreController
	{
		ProductCollection products { get; }
	}

	public interface IStoreExtension
	{
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
		void RegisterPurchaseDeferredListener(Action<Product> callback);
	}
}
