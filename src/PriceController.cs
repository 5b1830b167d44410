using System;

/// <summary>
/// Tells one product's prices to its owner: the full and the discount price, as soon as the
/// store knows them and again whenever it reports them anew. It lives as long as its owner.
/// </summary>
public class PriceController
{
    private readonly int productId;
    private readonly Action<string, string> onPriceUpdated;

    private PriceController(int productId, Action<string, string> onPriceUpdated)
    {
        this.productId = productId;
        this.onPriceUpdated = onPriceUpdated;
    }

    public static PriceController CreateController(int productId, Action<string, string> onPriceUpdated)
    {
        PriceController controller = new PriceController(productId, onPriceUpdated);

        // Asking first may open the store, which reports its prices before the controller listens,
        // so the owner hears them once.
        controller.UpdatePrice();
        Purchaser.PricesUpdated += controller.UpdatePrice;

        return controller;
    }

    private void UpdatePrice()
    {
        // An owner that has been destroyed gets no more prices.
        if (onPriceUpdated.Target is UnityEngine.Object owner && owner == null)
        {
            Purchaser.PricesUpdated -= UpdatePrice;
            return;
        }

        ShopManager shopManager = Singleton<ShopManager>.Instance;
        if (shopManager == null || shopManager.InApp == null)
        {
            return;
        }

        string fullPrice = shopManager.InApp.GetPrice(productId, false);
        if (fullPrice == null)
        {
            return;
        }

        string discountPrice = shopManager.InApp.GetPrice(productId, true);
        onPriceUpdated.SafeInvoke(fullPrice, discountPrice);
    }
}
