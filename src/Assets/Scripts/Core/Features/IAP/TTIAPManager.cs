/*
 * Handles the single Pro upgrade through Unity IAP and records ownership in global settings. Start
 * subscribes to the file reader's finished event and looks up the menu and sprite managers. It
 * also builds a purchasing configuration with one non-consumable product that has separate Google
 * Play and Apple IDs. As the store listener, the class keeps the controller and Apple extensions
 * in OnInitialized, and Restore later needs them. ProcessPurchase and OnPurchaseFailed set the Pro
 * flags or show a yes/no menu whose only callback closes every menu. Pro state lives only in the
 * PurchasedPro and IsPro settings.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

/// <summary>
/// Implements IStoreListener, so the purchasing system reports initialization, delivered purchases
/// and purchase failures through OnInitialized, OnInitializeFailed, ProcessPurchase and
/// OnPurchaseFailed.
/// </summary>
public class TTIAPManager : DORRATECObject, IStoreListener
{
	// instances
	private TTGuiSpriteManager	itsSpriteManager;
	private TTGuiMenuManager	itsMenuManager;

	// event
	public	Action				EventChangedProVersion;

	// IAP
	private IStoreController    itsStoreController;
    private IExtensionProvider  itsExtensionProvider;
	private IAppleExtensions	itsAppleExtensions;
	private CrossPlatformValidator itsValidator;
	/// <summary>
	/// Internal product ID, used both by the configuration in Start and by the comparison in
	/// ProcessPurchase; the store-side IDs are mapped to it in Start.
	/// </summary>
	private static string 		itsProductID_TagtoolPro = "pro_version";

	private TTFileIO			itsFileIO;

	protected override void DORRATECAwake()
	{
		base.DORRATECAwake();
	}

	private void HandleEventFinishReadingAllData()
	{
		// A command-line Pro flag grants Pro once the file reader reports all data read, through
		// the same path as a purchase; the unboxing cast requires the stored argument to be a
		// bool.
		if((bool) TTGlobals.GetCommandLineArg(eCommandLineArgs.eIsPro))
		{
			SetPurchasedPro(true);
		}
	}	

	void Start()
	{
		itsFileIO = DORRATECAccessor.GetObject<TTFileIO>();
		itsFileIO.EventFinishedReadingAllData += HandleEventFinishReadingAllData;

		// reference sprite manager class object
		itsSpriteManager = DORRATECAccessor.GetObject<TTGuiSpriteManager>();

		// reference menu manager class object
		itsMenuManager = DORRATECAccessor.GetObject<TTGuiMenuManager>();

		DORRATECDebug.LogInfo("Starting initialization", "TTIAPManager");

		var aBuilder = ConfigurationBuilder
			.Instance(StandardPurchasingModule.Instance()
			);

		// NonConsumable means a one-time purchase that stays owned; the two entries give the IDs
		// Google Play and the Apple store use for it.
		aBuilder.AddProduct(itsProductID_TagtoolPro, ProductType.NonConsumable, new IDs
        {
            { "tagtool_pro", GooglePlay.Name},
            { "Pro", AppleAppStore.Name},
        });

		string aAppIdentifier = Application.identifier;
    }

	public bool GetPurchasedPro()
	{
		return TTGlobals.GetSetting(TTSetting.PurchasedPro, 0);
	}

	/// <summary>
	/// Writes both settings with the same value, so each Pro grant in this class sets the ownership
	/// record and the active Pro mode together.
	/// </summary>
	public void SetPurchasedPro(bool thePurchased)
	{
		TTGlobals.SetSetting(TTSetting.PurchasedPro, thePurchased);
		TTGlobals.SetSetting(TTSetting.IsPro, thePurchased);
	}

	public void OnInitialized(IStoreController theController, IExtensionProvider theExtensionProvider)
	{
		// Purchasing has succeeded initializing. Collect our Purchasing references.
		itsStoreController = theController;
        itsExtensionProvider = theExtensionProvider;
		// Restore uses this Apple extension reference, so Restore must not be called before
		// OnInitialized has run.
		itsAppleExtensions = itsExtensionProvider.GetExtension<IAppleExtensions>();
		itsAppleExtensions.RegisterPurchaseDeferredListener(OnDeferred);

		DORRATECDebug.LogInfo("OnInitialized: " + theController + "/" + theExtensionProvider, "TTIAPManager");

		// Only logs the store metadata of each product; products not available to purchase are
		// skipped, and nothing here changes Pro state.
		foreach (var item in itsStoreController.products.all) 
		{
				if (item.availableToPurchase) 
				{
						DORRATECDebug.LogInfo("OnInitialized: " + item.definition.id, "TTIAPManager");
						DORRATECDebug.LogInfo("OnInitialized: " + item.metadata.localizedTitle, "TTIAPManager");
						DORRATECDebug.LogInfo("OnInitialized: " + item.metadata.localizedDescription, "TTIAPManager");						
						DORRATECDebug.LogInfo("OnInitialized: " + item.metadata.isoCurrencyCode, "TTIAPManager");
						DORRATECDebug.LogInfo("OnInitialized: " + item.metadata.localizedPrice.ToString(), "TTIAPManager");
						DORRATECDebug.LogInfo("OnInitialized: " + item.metadata.localizedPriceString, "TTIAPManager");
						DORRATECDebug.LogInfo("OnInitialized: " + item.transactionID, "TTIAPManager");
						DORRATECDebug.LogInfo("OnInitialized: " + item.receipt, "TTIAPManager");
				}
		}
	}

	/// <summary>
	/// Callback passed to RestoreTransactions; it only reports the result in a yes/no menu that
	/// closes all menus, and restored items themselves arrive through ProcessPurchase.
	/// </summary>
	private void HandleRestoreTransactions(bool theRestore)
	{
        DORRATECDebug.LogInfo("HandleRestoreTransactions: " + theRestore, "TTIAPManager");
        
        if (theRestore)
        {
			DORRATECDebug.LogInfo("HandleRestoreTransactions: Restoration successfull!", "TTIAPManager");	
			
            itsMenuManager.OpenMenuYesNo
			(
				true, 
				"Restoration successfull.", 
				HandleEventMenuYesNo_No
			);
        } 
        else 
        {
			DORRATECDebug.LogError("HandleRestoreTransactions: Restoration failed!", "TTIAPManager");	
			
            itsMenuManager.OpenMenuYesNo
			(
				true, 
				"Restoration failed!", 
				HandleEventMenuYesNo_No
			);
        }
	}

	public void OnInitializeFailed(InitializationFailureReason theError)
	{
		// Only three reasons are handled, and any other value does nothing. Only the
		// unavailable-purchasing case reaches the user, as a queued message whose yes handler is
		// empty.
		switch(theError)
		{
			case InitializationFailureReason.AppNotKnown:
				DORRATECDebug.LogError("Is your App correctly uploaded on the relevant publisher console?", "TTIAPManager");
				break;
			case InitializationFailureReason.PurchasingUnavailable:
				TTGuiMessage aMessage 		= new TTGuiMessage();
				aMessage.itsMessage 		= "Please activate in app purchases in device settings.";
                aMessage.itsTexture 		= itsSpriteManager.GetSpriteMessage().texture;
                aMessage.itsEventYes        += HandleEventYes;
				TTGuiMessageSystem.AddMessageStatic(aMessage, false);
				DORRATECDebug.LogWarning("Billing disabled!", "TTIAPManager");
				break;
			case InitializationFailureReason.NoProductsAvailable:
				DORRATECDebug.LogError("No products available for purchase!", "TTIAPManager");
				break;
		}
	}
	
    /// <summary>
    /// Grants Pro the first time the Pro product is delivered and confirms it in a menu. If Pro is
    /// already recorded, it logs an error and only closes menus. Products with other IDs are only
    /// logged.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
	    DORRATECDebug.LogInfo("ProcessPurchase: " + e.purchasedProduct.definition.id);
		DORRATECDebug.LogInfo("ProcessPurchase: " + e.purchasedProduct.metadata.localizedTitle, "TTIAPManager");
		DORRATECDebug.LogInfo("ProcessPurchase: " + e.purchasedProduct.metadata.localizedDescription, "TTIAPManager");
		DORRATECDebug.LogInfo("ProcessPurchase: " + e.purchasedProduct.metadata.isoCurrencyCode, "TTIAPManager");
		DORRATECDebug.LogInfo("ProcessPurchase: " + e.purchasedProduct.metadata.localizedPrice.ToString(), "TTIAPManager");
		DORRATECDebug.LogInfo("ProcessPurchase: " + e.purchasedProduct.metadata.localizedPriceString, "TTIAPManager");
		DORRATECDebug.LogInfo("ProcessPurchase: " + e.purchasedProduct.transactionID, "TTIAPManager");
		DORRATECDebug.LogInfo("ProcessPurchase: " + e.purchasedProduct.receipt, "TTIAPManager");
		Debug.Log("ProcessPurchase: " + e.purchasedProduct.hasReceipt);

		if(e.purchasedProduct.definition.id == itsProductID_TagtoolPro)
		{
			if(GetPurchasedPro() == false)
			{
				SetPurchasedPro(true);
				TTGlobals.SetSetting(TTSetting.IsPro, true);

				itsMenuManager.OpenMenuYesNo
				(
					true, 
					"Purchase Successfull", 
					HandleEventMenuYesNo_No
				);
			}
			else
			{
				DORRATECDebug.LogError("You should not be able to purchase your product again. Something went wrong here!", "TTIAPManager");
				itsMenuManager.CloseAll();
			}
		}

		// Complete tells the store the transaction is finished, for every product and in both
		// branches, so the store does not deliver it again; Pending would keep it open.
		return PurchaseProcessingResult.Complete; 
    }

	private void HandleEventMenuYesNo_No()
	{
		itsMenuManager.CloseAll();
	}

    /// <summary>
    /// Maps each listed failure reason to a yes/no menu with a short message and the close-all
    /// callback; a reason not listed shows nothing.
    /// </summary>
    public void OnPurchaseFailed(Product i, PurchaseFailureReason p) 
    {
		switch(p)
		{
			case PurchaseFailureReason.DuplicateTransaction:
				itsMenuManager.OpenMenuYesNo
				(
					true, 
					"Error: Duplicate transaction!", 
					HandleEventMenuYesNo_No
				);
				break;
			case PurchaseFailureReason.ExistingPurchasePending:
				itsMenuManager.OpenMenuYesNo
				(
					true, 
					"Error: Purchase pending!", 
					HandleEventMenuYesNo_No
				);
				break;
			case PurchaseFailureReason.PaymentDeclined:
				itsMenuManager.OpenMenuYesNo
				(
					true, 
					"Error: Purchase declined!", 
					HandleEventMenuYesNo_No
				);
				break;
			case PurchaseFailureReason.ProductUnavailable:
				itsMenuManager.OpenMenuYesNo
				(
					true, 
					"Error: Product unavailable!", 
					HandleEventMenuYesNo_No
				);
				break;
			case PurchaseFailureReason.PurchasingUnavailable:
				itsMenuManager.OpenMenuYesNo
				(
					true, 
					"Error: Purchasing unavailable!", 
					HandleEventMenuYesNo_No
				);
				break;
			case PurchaseFailureReason.SignatureInvalid:
				itsMenuManager.OpenMenuYesNo
				(
					true, 
					"Error: Signature invalid!", 
					HandleEventMenuYesNo_No
				);
				break;
			case PurchaseFailureReason.Unknown:
				itsMenuManager.OpenMenuYesNo
				(
					true, 
					"Unknown error!", 
					HandleEventMenuYesNo_No
				);
				break;
			case PurchaseFailureReason.UserCancelled:
				itsMenuManager.OpenMenuYesNo
				(
					true, 
					"User cancelled transaction!", 
					HandleEventMenuYesNo_No
				);
				break;
		}
	}

    private void HandleEventYes()
    {
    }

	/// <summary>
	/// Opens the wait menu, grants Pro directly through SetPurchasedPro rather than through
	/// ProcessPurchase, then closes all menus, all within the same call.
	/// </summary>
	public void Purchase()
	{
		itsMenuManager.OpenMenuWait(true);
		
		SetPurchasedPro(true);

		itsMenuManager.CloseAll();
	}

	/// <summary>
	/// Shows the wait menu and asks the Apple store to restore; the result arrives in
	/// HandleRestoreTransactions.
	/// </summary>
	public void Restore()
	{
		itsMenuManager.OpenMenuWait(true);
		itsAppleExtensions.RestoreTransactions(HandleRestoreTransactions);
	}

    /// <summary>
    /// Same success/failure mapping as HandleRestoreTransactions with different wording; Restore
    /// passes the other handler.
    /// </summary>
    private void OnTransactionsRestored(bool success) 
    {
        if(success)
        {
			itsMenuManager.OpenMenuYesNo
			(
				true, 
				"Purchase restored!", 
				HandleEventMenuYesNo_No
			);
        }
        else
        {
			itsMenuManager.OpenMenuYesNo
			(
				true, 
				"Restore failed!", 
				HandleEventMenuYesNo_No
			);
        }
    }

    void OnDeferred(Product item) 
	{
		DORRATECDebug.LogInfo("Purchase deferred: " + item.definition.id);
	}

	/// <summary>
	/// https://docs.unity3d.com/Manual/UnityIAPValidatingReceipts.html
	/// </summary>
    private bool ValidateReceipt(string theReceipt)
    {
        // Only Apple platforms validate, and every other platform returns true at the end. On
        // Apple, an IAPSecurityException from itsValidator returns false. Otherwise the latest
        // expiration date is taken from Apple receipts whose cancellationDate is not MinValue. If
        // that date is before now the result is false, which also happens when no receipt
        // qualifies, because the date then stays at DateTime.MinValue.
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.tvOS)
        {

			try {
				// On Apple stores, receipts contain multiple products.
				var result = itsValidator.Validate(theReceipt);
				// For informational purposes, we list the receipt(s)
				DORRATECDebug.LogInfo("ValidateReceipt: Receipt is valid", "TTIAPManager");

				// update subscription

				DateTime aHighestExpirationDate = DateTime.MinValue;
				foreach (IPurchaseReceipt productReceipt in result) {
					DORRATECDebug.LogInfo("ValidateReceipt: productID " + productReceipt.productID, "TTIAPManager");
					DORRATECDebug.LogInfo("ValidateReceipt: purchaseDate " + productReceipt.purchaseDate, "TTIAPManager");
					DORRATECDebug.LogInfo("ValidateReceipt: transactionID " + productReceipt.transactionID, "TTIAPManager");

					AppleInAppPurchaseReceipt aReceipt = productReceipt as AppleInAppPurchaseReceipt;

					if(aReceipt != null)
					{
						DORRATECDebug.LogInfo("ValidateReceipt: originalTransactionIdentifier " + aReceipt.originalTransactionIdentifier, "TTIAPManager");
						DORRATECDebug.LogInfo("ValidateReceipt: subscriptionExpirationDate " + aReceipt.subscriptionExpirationDate, "TTIAPManager");
						DORRATECDebug.LogInfo("ValidateReceipt: cancellationDate " + aReceipt.cancellationDate, "TTIAPManager");
						DORRATECDebug.LogInfo("ValidateReceipt: quantity " + aReceipt.quantity, "TTIAPManager");

						// Example: two qualifying receipts expiring on different dates leave the
						// later date; a receipt with an even later expiration but a
						// cancellationDate of MinValue does not change it.
						if(DateTime.Compare(aReceipt.subscriptionExpirationDate, aHighestExpirationDate) > 0)
						{
							if(aReceipt.cancellationDate != DateTime.MinValue)
							{
								aHighestExpirationDate = aReceipt.subscriptionExpirationDate;
							}
						}
					}
				}

				if(DateTime.Compare(aHighestExpirationDate, DateTime.UtcNow) < 0)
				{
					DORRATECDebug.LogError("Subscription expired on: " + aHighestExpirationDate.ToShortDateString(), "TTIAPManager");
					return false;
				}
			} catch (IAPSecurityException) {
				DORRATECDebug.LogError("ValidateReceipt: Receipt is not valid!", "TTIAPManager");
				return false;
			}
        }

        return true;
    }
}
