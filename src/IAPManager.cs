/*
 * Lazily created singleton that sets up Unity IAP and acts as its store listener. Initialize
 * registers the product catalog and starts UnityPurchasing, and the store later calls
 * OnInitialized, which keeps the controller and extensions and marks the biller ready. Purchases
 * arrive in ProcessPurchase: a receipt that passes local validation is handed to the local player
 * and left pending until CompletePurchase confirms it. Most other members dereference the
 * controller and so need Ready to be true.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.Purchasing.Extension;

public class IAPManager : IStoreListener
{
    private IStoreController _controller;
    private IExtensionProvider _extensions;
    private ConfigurationBuilder _confbuilder;
    private LocalPlayer _local;
    private static IAPManager _instance;

    /// <summary>
    /// Must run before the store can report purchases, since ProcessPurchase hands them to lp.
    /// </summary>
    public void Initialize(LocalPlayer lp)
    {
        _local = lp;
        _confbuilder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        _confbuilder.Configure<IGooglePlayConfiguration>().SetPublicKey("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
        // The product type decides how the store handles it: consumables can be bought again and
        // again, while non-consumables are owned once and can be restored.
        _confbuilder.AddProduct("com.jallerel.cts.noads", ProductType.NonConsumable);
        // consumables
        _confbuilder.AddProduct("com.jallerel.cts.5k", ProductType.Consumable);
        _confbuilder.AddProduct("com.jallerel.cts.12k", ProductType.Consumable);
        _confbuilder.AddProduct("com.jallerel.cts.30k", ProductType.Consumable);
        _confbuilder.AddProduct("com.jallerel.cts.100k", ProductType.Consumable);
        // non-consumables are all vehicles packs and accessories
        // prize jobs
        _confbuilder.AddProduct("com.jallerel.cts.outbreak", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.race", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.halloween", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.christmas", ProductType.NonConsumable);
        // vehicle sets
        _confbuilder.AddProduct("com.jallerel.cts.kamazset", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.triton", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.arcticlt", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.arctic16", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.gazoon", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.scanline", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.scanlinel", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.namtgx", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.volleyfl", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.volleyf16", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.peter", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.peterxs", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.freight", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.reinholdpremlt", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.reinholdprem", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.reinholdm", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.daphnexf", ProductType.NonConsumable);
        _confbuilder.AddProduct("com.jallerel.cts.volf", ProductType.NonConsumable);
        // Initialization is asynchronous; the result arrives later through OnInitialized or
        // OnInitializeFailed.
        UnityPurchasing.Initialize(this, _confbuilder);
    }

    public static IAPManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // IAPManager is a plain object rather than a MonoBehaviour, so it is created with
                // new on first access.
                _instance = new IAPManager();
            }
            return _instance;
        }
    }

    public bool Ready 
    {
        // _controller is set only in OnInitialized.
        get { return _controller != null; }
    }

    public Product GetProduct(string id)
    {
        // Returns null before initialization; after it, WithID returns null for an unknown id.
        if (_controller == null)
            return null;
        return _controller.products.WithID(id);
    }

    public Product[] AllProducts
    {
        get { return _controller.products.all; }
    }

    public void InitiatePurchase(Product p)
    {
        _controller.InitiatePurchase(p);
    }

    public void InitiatePurchase(string id)
    {
        _controller.InitiatePurchase(id);
    }

    public void CompletePurchase(Product p)
    {
        _controller.ConfirmPendingPurchase(p);
    }

    public void Restore()
    {
        // Restores through the Apple extension and ignores the result flag; restored purchases
        // come back through ProcessPurchase.
        _extensions.GetExtension<IAppleExtensions>().RestoreTransactions((bool result) => { });
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        _controller = controller;
        _extensions = extensions;
        // Other code can read CTSGlobals.BillerReady to know the store is usable.
        CTSGlobals.BillerReady = true;
        foreach (var product in _controller.products.all)
        {
            Debug.Log(product.definition.id + " " + product.metadata.localizedTitle + " " + product.metadata.localizedPriceString);
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("IAP InitializeFailed " + error.ToString());
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        if (ValidatePurchase(e))
        {
            _local.AddPurchase(e.purchasedProduct);
            // Pending keeps the transaction open in the store until CompletePurchase confirms it,
            // so an unconfirmed purchase is delivered to ProcessPurchase again later. An invalid
            // receipt returns Complete, which closes the transaction without granting anything.
            return PurchaseProcessingResult.Pending;
        }
        return PurchaseProcessingResult.Complete;
    }

    private bool ValidatePurchase(PurchaseEventArgs e)
    {
        bool validPurchase = true; // assume valid, change to false if invalid
        // Checks the receipt against the GooglePlayTangle and AppleTangle key data and this app's
        // identifier. Validate throws IAPSecurityException for a bad receipt, and only that
        // exception marks the purchase invalid; any other exception propagates.
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
        try
        {
            var result = validator.Validate(e.purchasedProduct.receipt);
            Debug.Log("Receipt is valid. Contents:");
            foreach (IPurchaseReceipt productReceipt in result)
            {
                Debug.Log(productReceipt.productID);
                Debug.Log(productReceipt.purchaseDate);
                Debug.Log(productReceipt.transactionID);
            }
        }
        catch (IAPSecurityException)
        {
            Debug.Log("Invalid receipt, not unlocking content");
            validPurchase = false;
        }
        return validPurchase;
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
    }
}
