/*
 * Manages a two-sided shop panel whose items sit in a static dictionary keyed by id, and keeps
 * their states in step over the network. When another player's NetworkCalls spawns, the panel
 * subscribes to each item's state changes, and a non-master client sends its non-free item models.
 * The master merges incoming models and broadcasts its own list back, while other clients apply
 * them directly. Buying product 105 marks every item owned. Side switches and purchase results
 * wait for the rotator's RevealOnMiddle event, and each handler unsubscribes itself once it has
 * run.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class ShopPanel : CustomPanel
{
    #region Inspector fields
    [SerializeField]
    private UIButton3D shopButton;
    [SerializeField]
    private GameObject firstShopSide;
    [SerializeField]
    private GameObject secondShopSide;
    [SerializeField]
    private UIButton3D firstShopSideBuyAllButton;
    [SerializeField]
    private UIButton3D secondShopSideBuyAllButton;
    #endregion

    #region Members
    static ShopPanel()
    {
        // ShopPanel never adds entries; it only reads the values and indexes them by id.
        ShopItems = new Dictionary<int, ShopItem>();
    }

    private bool isFirstSideActive = true;
    #endregion

    #region Properties 
    public static Dictionary<int, ShopItem> ShopItems { get; private set; }
    public static ShopPanel Instance { get; private set; }
    #endregion

    #region Specific for this class methods

    protected void Awake()
    {
        // Instance refers to the last ShopPanel to run Awake.
        Instance = this;

        NetworkCalls.NetworkCallsSpawned += OnConnected;
        NetworkCalls.NetworkCallsDestroyed += OnDisconnected;
        Purchaser.SuccessfullPurchase += OnSuccessfulPurchase;

        // 105 is the same product bought in OnBuyAllButtonPressed and checked in
        // OnSuccessfulPurchase; its price text arrives through OnPriceUpdated.
        PriceController.CreateController(105, OnPriceUpdated);

        firstShopSide.SetActive(isFirstSideActive);
        secondShopSide.SetActive(!isFirstSideActive);
    }

    protected override void Start()
    {
        base.Start();

        // Items are initialized before CheckPurchases, which calls IsPurchased on each of them.
        foreach (var item in ShopItems.Values)
            item.Init();

        SetPanelSide();
        CheckPurchases();
    }

    private void OnDestroy()
    {
        NetworkCalls.NetworkCallsSpawned -= OnConnected;
        NetworkCalls.NetworkCallsDestroyed -= OnDisconnected;
        Purchaser.SuccessfullPurchase -= OnSuccessfulPurchase;
    }

    private void OnConnected(NetworkCalls networkCalls)
    {
        // Only another player's NetworkCalls starts syncing; the local one is ignored.
        if (networkCalls.photonView.isMine)
            return;

        foreach (var item in ShopItems.Values)
            item.ItemStateChanged += OnShopItemStateChanged;

        // The non-master client sends first, and the master answers from UpdateShopFromNetwork
        // with its merged list.
        if (!PhotonNetwork.isMasterClient)
        {
            var shopItemNetworkModels = PrepareNetworkModels();
            GlobalCalls.Instance.CallUpdateShop(shopItemNetworkModels);
        }
    }

    private void OnDisconnected(NetworkCalls networkCalls)
    {
        // If there is ad active, other player (who showed ad) is disconnected, so keep themes
        if (Singleton<ShopManager>.Instance != null && Singleton<ShopManager>.Instance.Ads.IsAdvertismentActivated)
        {
            Debug.LogWarning("Is AdvertismentActivated and other theme will be loaded");

            Singleton<ShopManager>.Instance.Ads.ResetAdActivatedFlag(); 
            return;
        }

        // Handlers are removed before the room check, so even the early return below leaves items
        // no longer broadcasting changes.
        foreach (var item in ShopItems.Values)
            item.ItemStateChanged -= OnShopItemStateChanged;

        if (PhotonNetwork.inRoom && PhotonNetwork.playerList.Length > 1)
        {
            Debug.LogWarning("After disconnect we are in room and there are 2+ people. Shouldn't happen.");
            return;
        }

        // Only when alone does each item go back to its state from before networking, with the
        // local skin falling back to the last available one.
        foreach (var item in ShopItems.Values)
            item.RestoreStateBeforeNetwork();

        // SkinsController may already be gone when the scene closes
        if (Singleton<SkinsController>.Instance)
        {
            var lastAvialableSkin = Singleton<SkinsController>.Instance.GetLastAvailableSkin();
            Singleton<SkinsController>.Instance.SetLocalSkin(lastAvialableSkin);
        }
    }

    private List<ShopItemNetworkModel> PrepareNetworkModels()
    {
        var shopItemNetworkModels = new List<ShopItemNetworkModel>();

        foreach (var item in ShopItems.Values)
        {
            // Free items are left out, matching OnShopItemStateChanged, which refuses to send
            // them.
            if (item.IsFree)
                continue;

            var shopItemNetworkModel = new ShopItemNetworkModel()
            {
                id = item.Id,
                state = item.State,
                timerElement = item.TimerHandler.Timer
            };

            shopItemNetworkModels.Add(shopItemNetworkModel);
        }

        return shopItemNetworkModels;
    }

    public override void OpenPanel()
    {
        base.OpenPanel();

        // Workaround for handling situation, when ads for unlocking purchase 
        // will be fail or we just cancel it because slow internet connection 
        // and we won't be able to fix it in other way
        CheckPurchases();
    }

    public void UpdateShopFromNetwork(List<ShopItemNetworkModel> shopItemNetworkModels)
    {
        // The master merges each incoming model and then broadcasts its full list, so both sides
        // end up with the master's view.
        if (PhotonNetwork.isMasterClient)
        {
            foreach (var item in shopItemNetworkModels)
                CompareAndSyncFromNetwork(item);

            var newShopItemNetworkModels = PrepareNetworkModels();
            GlobalCalls.Instance.CallUpdateShop(newShopItemNetworkModels);
        }
        else
        {
            // A non-master applies each model as given, through the single-item path.
            foreach (var item in shopItemNetworkModels)
                UpdateShopItemFromNetwork(item);
        }
    }

    public void UpdateShopItemFromNetwork(ShopItemNetworkModel shopItemNetworkModel)
    {
        if (PhotonNetwork.isMasterClient)
        {
            CompareAndSyncFromNetwork(shopItemNetworkModel);

            // An Owned state is merged without a broadcast; any other state makes the master
            // resend its whole list.
            if (shopItemNetworkModel.state != ItemState.Owned)
            {
                // sync after ad hack
                var shopItemNetworkModels = PrepareNetworkModels();
                GlobalCalls.Instance.CallUpdateShop(shopItemNetworkModels);
            }
        }
        else
            ShopItems[shopItemNetworkModel.id].ForceNetworkSync(shopItemNetworkModel);
    }

    public void OnBuyAllButtonPressed()
    {
        // With no network or an uninitialized in-app store, the no-network notice is shown instead
        // of starting a purchase.
        if (!NetworkStatus.NetworkAvailable || !Singleton<ShopManager>.Instance.InApp.IsInitialized)
        {
            NetworkStatus.InvokeNoNetwork();
            return;
        }

        Singleton<ShopManager>.Instance.InApp.BuyProduct(105, false);
    }

    private void CheckPurchases()
    {
        // All is true for an empty dictionary, so with no items both buy-all buttons are hidden.
        if (ShopItems.Values.All(item => item.IsPurchased()))
        {
            firstShopSideBuyAllButton.gameObject.SetActive(false);
            secondShopSideBuyAllButton.gameObject.SetActive(false);
        }
    }

    private void OnSuccessfulPurchase(int id, bool alreadyOwned)
    {
        // Only product 105 is handled; alreadyOwned isn't read.
        if (id != 105)
            return;

        GlobalCalls.Instance.CallRotateToPanel(PanelType.Shop);
        // States change only when the rotator raises RevealOnMiddle, and the handler then
        // unsubscribes itself.
        SettingsPanelRotator.RevealOnMiddle += OnSuccessfulPurchaseHandler;
    }

    private void OnSuccessfulPurchaseHandler()
    {
        foreach (var item in ShopItems.Values)
            item.State = ItemState.Owned;

        firstShopSideBuyAllButton.gameObject.SetActive(false);
        secondShopSideBuyAllButton.gameObject.SetActive(false);

        SettingsPanelRotator.RevealOnMiddle -= OnSuccessfulPurchaseHandler;
    }

    public void OnSwitchSideButtonPressed()
    {
        GlobalCalls.Instance.CallSwitchSideButtonPressed();
    }

    public void SwitchShopSide()
    {
        // Subscribing before rotating makes the side flip happen mid-rotation, and
        // SwitchActiveSide unsubscribes itself, so it runs once per request.
        SettingsPanelRotator.RevealOnMiddle += SwitchActiveSide;
        Singleton<SettingsController>.Instance.Rotator.RotateToPanel(PanelType.Shop);
    }

    private void SwitchActiveSide()
    {
        isFirstSideActive = !isFirstSideActive;
        SetPanelSide();

        SettingsPanelRotator.RevealOnMiddle -= SwitchActiveSide;
    }

    private void SetPanelSide()
    {
        firstShopSide.SetActive(isFirstSideActive);
        secondShopSide.SetActive(!isFirstSideActive);
    }

    private void OnPriceUpdated(string fullPrice, string discountPrice)
    {
        // Only fullPrice is shown; for example, "4.99" gives "BUY ALL 4.99".
        string text = string.Format("BUY ALL {0}", fullPrice);

        firstShopSideBuyAllButton.SetLabel(text);
        secondShopSideBuyAllButton.SetLabel(text);
    }

    public override void ClosePanel()
    {
        base.ClosePanel();

        // Need to flip shop side in other views
        GlobalCalls.Instance.CallSyncShopSides();
    }

    /// <summary>
    /// If the second side is showing, the next RevealOnMiddle flips back to the first; on the first
    /// side nothing is queued.
    /// </summary>
    public void SyncShopSides()
    {
        // Close current panel side 
        if (!isFirstSideActive)
            SettingsPanelRotator.RevealOnMiddle += SwitchActiveSide;
    }

    private void CompareAndSyncFromNetwork(ShopItemNetworkModel shopItemNetworkModel)
    {
        // The indexer throws KeyNotFoundException for an id not in ShopItems.
        var shopItem = ShopItems[shopItemNetworkModel.id];
        shopItem.CompareAndSync(shopItemNetworkModel);
    }

    private void OnShopItemStateChanged(ShopItem item, ItemState newItemState)
    {
        if (item.IsFree)
        {
            Debug.LogError("Trying to sync free item.");
            return;
        }

        var shopItemNetworkModel = new ShopItemNetworkModel()
        {
            id = item.Id,
            state = newItemState,
            timerElement = item.TimerHandler.Timer
        };

        GlobalCalls.Instance.CallUpdateShopItem(shopItemNetworkModel);
    }

    public bool IsSpecificThemePurchased(Skin skin)
    {
        // First throws InvalidOperationException when no item has this skin.
        var shopItem = ShopItems.Values.First(item => item.Skin == skin);
        return shopItem.IsPurchased();
    }

    public bool IsCurrentThemePurchased()
    {
        var currentTheme = Singleton<SkinsController>.Instance.CurrentSkin;

        // Skin.None has no shop item, so the method returns false before First could throw.
        if (currentTheme == Skin.None)
            return false;

        var shopItem = ShopItems.Values.First(item => item.Skin == currentTheme);
        return shopItem.IsPurchased();
    }

    public ShopItem GetShopItem(Skin skin)
    {
        return ShopItems.Values.First(item => item.Skin == skin);
    }
    #endregion
}
