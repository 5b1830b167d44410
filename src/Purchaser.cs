using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The in-app purchases of the themes. Product ids are ShopItem.GetId(skin), 105 (Skin.None's)
/// being all themes; each id is sold at its full price and at a discount price as two store
/// products. A purchase is only reported once the store has processed it.
/// </summary>
public class Purchaser : IStoreListener
{
    private const string PRODUCT_PREFIX = "theme_";
    private const string DISCOUNT_SUFFIX = "_discount";

    private IStoreController storeController;
    private IExtensionProvider storeExtensions;

    /// <summary>
    /// Product id and whether it was owned already (a restored or repeated purchase) rather than
    /// bought just now.
    /// </summary>
    public static event Action<int, bool> SuccessfullPurchase;

    /// <summary>
    /// Raised when the store has told the products' prices.
    /// </summary>
    public static event Action PricesUpdated;

    /// <summary>
    /// False while a purchase is under way, from BuyProduct until the store answers.
    /// </summary>
    public static bool IsEventsCallsAvailable { get; private set; } = true;

    public bool IsInitialized
    {
        get { return storeController != null && storeExtensions != null; }
    }

    public void Initialize()
    {
        if (IsInitialized)
        {
            return;
        }

        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (Skin skin in Enum.GetValues(typeof(Skin)))
        {
            int productId = ShopItem.GetId(skin);
            builder.AddProduct(GetStoreProductId(productId, false), ProductType.NonConsumable);
            builder.AddProduct(GetStoreProductId(productId, true), ProductType.NonConsumable);
        }

        UnityPurchasing.Initialize(this, builder);
    }

    public void BuyProduct(int productId, bool discount)
    {
        if (!IsInitialized)
        {
            Debug.LogError("BuyProduct failed: purchases are not initialized");
            return;
        }

        Product product = storeController.products.WithID(GetStoreProductId(productId, discount));
        if (product == null || !product.availableToPurchase)
        {
            Debug.LogError("BuyProduct failed: product " + productId + " is not available");
            return;
        }

        // The store holds a receipt only for a product paid for, at either price.
        if (HasReceipt(productId))
        {
            SuccessfullPurchase.SafeInvoke(productId, true);
            return;
        }

        Debug.Log("Buying product " + product.definition.id);
        IsEventsCallsAvailable = false;
        storeController.InitiatePurchase(product);
    }

    /// <summary>
    /// The store's price of the product, or null while the store does not know it.
    /// </summary>
    public string GetPrice(int productId, bool discount)
    {
        if (!IsInitialized)
        {
            return null;
        }

        Product product = storeController.products.WithID(GetStoreProductId(productId, discount));
        if (product == null || product.metadata == null || string.IsNullOrEmpty(product.metadata.localizedPriceString))
        {
            return null;
        }

        return product.metadata.localizedPriceString;
    }

    #region IStoreListener

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("Purchases initialized");

        storeController = controller;
        storeExtensions = extensions;

        // Products paid for earlier come back with a receipt (at either price): each id is
        // reported once as already owned.
        HashSet<int> ownedProductIds = new HashSet<int>();
        foreach (Product product in controller.products.all)
        {
            if (product.hasReceipt)
            {
                ownedProductIds.Add(GetProductId(product.definition.id));
            }
        }

        foreach (int productId in ownedProductIds)
        {
            SuccessfullPurchase.SafeInvoke(productId, true);
        }

        PricesUpdated.SafeInvoke();
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogError("Purchases initialization failed: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        int productId = GetProductId(e.purchasedProduct.definition.id);
        Debug.Log("Purchase of " + e.purchasedProduct.definition.id + " succeeded");

        // Available again before the event, so the purchased theme can be equipped at once.
        IsEventsCallsAvailable = true;
        SuccessfullPurchase.SafeInvoke(productId, false);

        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        IsEventsCallsAvailable = true;
        Debug.Log("Purchase of " + (product != null ? product.definition.id : "unknown product") + " failed: " + failureReason);
    }

    #endregion

    private static string GetStoreProductId(int productId, bool discount)
    {
        return PRODUCT_PREFIX + productId.ToString(CultureInfo.InvariantCulture) + (discount ? DISCOUNT_SUFFIX : string.Empty);
    }

    private bool HasReceipt(int productId)
    {
        Product fullProduct = storeController.products.WithID(GetStoreProductId(productId, false));
        Product discountProduct = storeController.products.WithID(GetStoreProductId(productId, true));

        return (fullProduct != null && fullProduct.hasReceipt) || (discountProduct != null && discountProduct.hasReceipt);
    }

    private static bool IsDiscountProduct(string storeProductId)
    {
        return storeProductId.EndsWith(DISCOUNT_SUFFIX, StringComparison.Ordinal);
    }

    private static int GetProductId(string storeProductId)
    {
        string id = storeProductId.Substring(PRODUCT_PREFIX.Length);
        if (IsDiscountProduct(id))
        {
            id = id.Substring(0, id.Length - DISCOUNT_SUFFIX.Length);
        }

        return int.Parse(id, CultureInfo.InvariantCulture);
    }
}
