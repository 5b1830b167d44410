/*
 * Controls one skin tile in the shop. Its ItemState picks which of the buy, try, equip, timer and
 * name elements are shown, and it is saved in PlayerPrefs under "Skin" plus Id. A trial
 * (TempUsage) is timed by a TimerHandler: it starts after an ad or directly, is paused when
 * another item is equipped and resumes when this one is equipped again. Items coordinate through
 * the static ItemEquipped event and the static currentTemporary, which marks the item whose trial
 * is running. Room sync can lend ownership or a trial, saving the prior state and timer so
 * RestoreStateBeforeNetwork can put them back. Awake registers the item, and Init must follow it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Advertisements;
using TMPro;

public class ShopItem : MonoBehaviour
{
    /// <summary>
    /// The single item whose trial is currently running; a paused trial leaves this null.
    /// </summary>
    private static ShopItem currentTemporary;

    [SerializeField]
    private bool isFree;

    [SerializeField]
    private Skin skin;

    [HideIfEquals("isFree", true)]
    [SerializeField]
    private Renderer image;
    [HideIfEquals("isFree", true)]
    [SerializeField]
    private Texture2D previewTexture;

    [HideIfEquals("isFree", true)]
    [SerializeField]
    private UIButton3D buyButton;
    [HideIfEquals("isFree", true)]
    [SerializeField]
    private UIButton3D equipButton;
    [HideIfEquals("isFree", true)]
    [SerializeField]
    private UIButton3D tryButton;

    [HideIfEquals("isFree", true)]
    [SerializeField]
    private TextMeshPro timerText;
    [HideIfEquals("isFree", true)]
    [SerializeField]
    private TextMeshPro nameText;


    /// <summary>
    /// Snapshot taken when the room lends ownership, put back by RestoreStateBeforeNetwork.
    /// </summary>
    private ItemState stateBeforeNetwork;
    private TimerElement timerBeforeNetwork;
    /// <summary>
    /// Keeps the trial-timer refill in OnSomeItemEquipped to once per object lifetime.
    /// </summary>
    private bool isChecked;

    /// <summary>
    /// Ids are ID_OFFSET plus the skin's enum value, e.g. a skin with value 3 gets id 103.
    /// </summary>
    private const int ID_OFFSET = 100;
    private int id;
    private ItemState state;

    /// <summary>
    /// Static, so equipping or unequipping any item notifies every live item with (id, equipped).
    /// </summary>
    private static event Action<int, bool> ItemEquipped;
    public event Action<ShopItem, ItemState> ItemStateChanged;

    public Skin Skin { get { return skin; } }

    /// <summary>
    /// Persisted so that a loan still in place when the app closed is seen by Init on the next
    /// start.
    /// </summary>
    private bool isNetworkOwned
    {
        get
        {
            return PlayerPrefs.GetInt("IsNetworkOwnedSkin" + Id) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("IsNetworkOwnedSkin" + Id, value ? 1 : 0);
        }
    }

    /// <summary>
    /// Persisted per item; while unset, the next trial uses the first-start duration.
    /// </summary>
    private bool isFirstStartPassed
    {
        get
        {
            return PlayerPrefs.GetInt("isFirstStart" + Id) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("isFirstStart" + Id, value ? 1 : 0);
        }
    }

    public bool IsEquipped { get; set; }
    public TimerHandler TimerHandler { get; private set; }

    public bool IsFree { get { return isFree; } }

    public int Id
    {
        get
        {
            // Whichever runs first, Awake or this getter, computes the id and registers the item;
            // the zero check keeps it to once per instance.
            if (id == 0)
            {
                id = GetId(skin);
                ShopPanel.ShopItems.Add(id, this);
            }

            return id;
        }
    }

    public static int GetId(Skin skin)
    {
        return ID_OFFSET + (int)skin;
    }

    public ItemState State
    {
        get { return state; }
        set { SetState(value); }
    }

    private void Awake()
    {
        if (id == 0)
        {
            id = GetId(skin);
            ShopPanel.ShopItems.Add(id, this);
        }
        
        if (IsFree)
        {
            state = ItemState.Free;
        }
        else
        {
            // The inspector hides these fields for free items, so they are used only on the
            // non-free path.
            image.material.mainTexture = previewTexture;

            TimerHandler = gameObject.AddComponent<TimerHandler>();
            PriceController.CreateController(Id, OnPriceUpdated);

            Purchaser.SuccessfullPurchase += OnSuccessfulPurchase;
        }

        // Every item, free ones included, listens for equips and skin changes.
        ItemEquipped += OnSomeItemEquipped;
        SkinsController.SkinChanged += OnSkinChanged;
    }

    public void Init()
    {
        if (!IsFree)
        {
            
            // Must run after Awake, which creates the TimerHandler.
            TimerHandler.Init(this, OnTimerStarted, OnTimerUpdated, OnTimerElapsed);

            // Each clock activation restarts the clock skin's trial from full length.
            if (skin == Skin.Clocks)
                Singleton<ClockController>.Instance.ClockActivated += RestartTempUsage;			

			// A loan flag still set at startup means the loan was never restored, so the item
			// falls back to Default instead of the saved value.
			if (isNetworkOwned)
            {
                Debug.Log("Setting default state because app crushed on previous time and we have network borrowed skin for " + skin);
                State = ItemState.Default;
            }
			else
			State = (ItemState)PlayerPrefs.GetInt("Skin" + Id);			

			
		}
    }

    public void DebugReset()
    {
        if (IsFree)
            return;

        TimerHandler.Remove();
        State = ItemState.Default;
    }

    private void OnDestroy()
    {
        // Puts back any loaned state before unsubscribing, so the loan is not left saved.
        RestoreStateBeforeNetwork();

        Purchaser.SuccessfullPurchase -= OnSuccessfulPurchase;
        ItemEquipped -= OnSomeItemEquipped;
        SkinsController.SkinChanged -= OnSkinChanged;
    }

    private void OnSkinChanged(bool immediately)
    {
        if (Singleton<SkinsController>.Instance.CurrentSkin == skin)
        {
            // The clock skin starts a trial when it becomes current while not owned and with no
            // timer.
            if (skin == Skin.Clocks && State != ItemState.Owned && TimerHandler.Timer == null)
                StartTempTimer(TimerType.TempUsage);

            IsEquipped = true;
            ItemEquipped.SafeInvoke(Id, true);
        }
    }

    private void SetState(ItemState stateToSet, bool isNetworkChanged = false)
    {
        if (IsFree)
            return;

        // A local Owned clears the loan bookkeeping, so a later RestoreStateBeforeNetwork does
        // nothing and the purchase stands.
        if (!isNetworkChanged && stateToSet == ItemState.Owned)
        {
            isNetworkOwned = false;
            stateBeforeNetwork = ItemState.Owned;
            timerBeforeNetwork = null;
        }

        // ItemStateChanged fires only for real local changes; room-driven changes are silent.
        if (State != stateToSet && !isNetworkChanged)
            ItemStateChanged.SafeInvoke(this, stateToSet);

        Debug.Log(skin + " state set to " + stateToSet);
        state = stateToSet;

        // Room-driven states are saved too, which is why the loan flag is needed to undo them.
        PlayerPrefs.SetInt("Skin" + Id, (int)state);

        switch (state)
        {
            case ItemState.Default:
                buyButton.gameObject.SetActive(true);
                tryButton.gameObject.SetActive(true);
                timerText.gameObject.SetActive(false);
                nameText.gameObject.SetActive(true);
                equipButton.gameObject.SetActive(false);
                break;
            case ItemState.Owned:
                buyButton.gameObject.SetActive(false);
                tryButton.gameObject.SetActive(false);
                timerText.gameObject.SetActive(false);
                nameText.gameObject.SetActive(false);
                equipButton.gameObject.SetActive(true);
                break;
            case ItemState.TempUsage:
                buyButton.gameObject.SetActive(true);
                // Only the running trial shows its countdown; a paused trial shows the try button
                // and name again.
                tryButton.gameObject.SetActive(currentTemporary != this);
                timerText.gameObject.SetActive(currentTemporary == this);
                nameText.gameObject.SetActive(currentTemporary != this);
                equipButton.gameObject.SetActive(false);
                break;
        }
    }

    public void OnTestClick()
    {
        OnEquipClick();
    }

    public void OnBuyClick()
    {
        if (!NetworkStatus.NetworkAvailable)
        {
            NetworkStatus.InvokeNoNetwork();
            return;
        }

        if (!Singleton<ShopManager>.Instance.InApp.IsInitialized)
            return;

        // The second argument selects the discount price: false here, true in OnBuyDiscountClick.
        Singleton<ShopManager>.Instance.InApp.BuyProduct(Id, false);
    }

    public void OnBuyDiscountClick()
    {
        if (!NetworkStatus.NetworkAvailable)
        {
            NetworkStatus.InvokeNoNetwork();
            return;
        }

        if (!Singleton<ShopManager>.Instance.InApp.IsInitialized)
            return;

        Singleton<ShopManager>.Instance.InApp.BuyProduct(Id, true);
    }

    private void OnPriceUpdated(string fullPrice, string discountPrice)
    {
        buyButton.SetLabel(fullPrice);
    }

    private void OnSuccessfulPurchase(int id, bool alreadyOwned)
    {
        if (Id != id)
            return;

        State = ItemState.Owned;

        // A restored purchase (alreadyOwned) is not equipped automatically; a new one is.
        if (!alreadyOwned)
            OnEquipClick();
    }

    public void OnEquipClick()
    {
        // Equipping goes through SetNetworkSkin and removes any running timer, which ends a trial
        // on this path.
        if (Purchaser.IsEventsCallsAvailable)
        {
            Singleton<SkinsController>.Instance.SetNetworkSkin(skin);

            if (TimerHandler != null)
                TimerHandler.Remove();
        }
    }

    private void OnSomeItemEquipped(int itemId, bool equipped)
    {
        // Three cases: this item was equipped, another item was equipped, or some item was
        // unequipped.
        if (Id == itemId)
        {
            if (State == ItemState.TempUsage && equipped)
            {
                // When IsShouldBeReset holds, the trial is refilled to the full TEMP_USAGE_TIME,
                // at most once per object lifetime.
                if (IsShouldBeReset() && !isChecked)
                {
                    var totalTime = TimerHandler.TEMP_USAGE_TIME.TotalSeconds;
                    TimerHandler.Timer.SetLeftTime(totalTime);
                    isChecked = true;
                }

                ResumeTempUsage();
            }
        }
        else
        {
            if (equipped)
            {
                // Another item took over, so this item's trial is paused and keeps its remaining
                // time.
                IsEquipped = false;

                if (State == ItemState.TempUsage)
                    PauseTempUsage();
            }
            else
            {
                // After an unequip, the item whose skin is the last available one takes over,
                // resuming its trial or equipping.
                if (Singleton<SkinsController>.Instance.GetLastAvailableSkin() == skin)
                {
                    if (State == ItemState.TempUsage)
                        ResumeTempUsage();
                    else
                        OnEquipClick();
                }
            }
        }
    }

    public void RestartTempUsage()
    {
        if (State == ItemState.TempUsage)
        {
            if (TimerHandler != null)
                TimerHandler.Remove();

            StartTempTimer(TimerType.TempUsage);
        }
    }

    public void OnWatchAdClick()
    {
        Debug.LogError("OnWatchAdClick1");
        if (Purchaser.IsEventsCallsAvailable)
        {
            Debug.LogError("OnWatchAdClick2");
            // An existing trial timer is resumed rather than replaced.
            if (TimerHandler.Timer != null && TimerHandler.Timer.Type == TimerType.TempUsage)
            {
                Debug.LogError("OnWatchAdClick3");
                ResumeTempUsage();
            }
            else
            {
                Debug.LogError("OnWatchAdClick4");
                // With debugAdsEnabled an ad is shown and its result matters; otherwise the ad
                // step is skipped and treated as finished.
                if (DebugUI.debugAdsEnabled)
                {
                    Debug.LogError("OnWatchAdClick5");
                    ShowAd(true);
                }
                else
                {
                    Debug.LogError("OnWatchAdClick6");
                    Singleton<ShopManager>.Instance.Ads.IsResultImportant = true;
                    OnAdShown(ShowResult.Finished);
                }
            }
        }
    }

    /// <summary>
    /// If ad should be important -- shown with all of it's features
    /// </summary>
    private void ShowAd(bool isResultImportant)
    {
        if (!NetworkStatus.NetworkAvailable)
        {
            NetworkStatus.InvokeNoNetwork();
            return;
        }

        // Read before the ad is prepared and passed on to WatchAdClicked.
        bool opensFromLeft = Singleton<SettingsController>.Instance.Rotator.ShouldOpenFromLeft();

        Singleton<ShopManager>.Instance.Ads.IsResultImportant = isResultImportant;
        Singleton<ShopManager>.Instance.Ads.LocalAdPrepare(OnAdShown);

        GlobalCalls.Instance.WatchAdClicked(opensFromLeft);
    }

    private void OnAdShown(ShowResult result)
    {
        // When the result matters only Finished starts the trial, and the flag is cleared
        // afterwards; otherwise any result starts it.
        if (Singleton<ShopManager>.Instance.Ads.IsResultImportant)
        {
            if (result == ShowResult.Finished)
            {
                Debug.Log("Ad shown successfully for next shop item: " + gameObject.name);
                OnAdShownSuccessful();
            }
            else
            {
                Debug.Log("Failed to show ad for next shop item: " + gameObject.name + ". Result: " + result);
            }

            Singleton<ShopManager>.Instance.Ads.IsResultImportant = false;
        }
        else
            OnAdShownSuccessful();
    }

    private void OnAdShownSuccessful()
    {
        // Coroutines cannot start on an inactive GameObject, so an inactive item starts its timer
        // at once.
        if (gameObject.activeInHierarchy)
            StartCoroutine(StartTempUsageOnBoxClose());
        else
            StartTempTimer(TimerType.TempUsage);
    }

    private IEnumerator StartTempUsageOnBoxClose()
    {
        // Checks every 0.2 s until the settings panel is closed and the client is in a Photon
        // room; a non-master client waits one more second.
        while (SettingsPanelRotator.IsOpen || !PhotonNetwork.inRoom)
            yield return new WaitForSeconds(0.2f);

        if (PhotonNetwork.isNonMasterClientInRoom)
            yield return new WaitForSeconds(1f);

        StartTempTimer(TimerType.TempUsage);
    }

    private void StartTempTimer(TimerType type)
    {
        TimeSpan time;

        switch (type)
        {
            case TimerType.TempUsage:
                var tempUsageTime = TimerHandler.TEMP_USAGE_TIME;

                // The first trial for this item uses FIRST_START_TEMP_USAGE_TIME, and the flag is
                // saved before the timer launches.
                if (!isFirstStartPassed)
                {
                    tempUsageTime = TimerHandler.FIRST_START_TEMP_USAGE_TIME;
                    isFirstStartPassed = true;
                }

                time = tempUsageTime;
                break;
            // Only TempUsage timers are supported; any other type is logged and nothing launches.
            default:
                Debug.LogError("Wrong timer started " + type);
                return;
        }

        TimerHandler.Launch(type, time);
    }

    private void OnTimerStarted(TimerType type)
    {
        switch (type)
        {
            case TimerType.TempUsage:
                // An active timer starts the trial and equips the skin; an inactive one leaves the
                // trial paused.
                if (TimerHandler.Timer.IsActive)
                    StartTempUsage();
                else
                    PauseTempUsage();

                break;
            default:
                Debug.LogError("Wrong timer started " + TimerHandler.Timer.Type);
                break;
        }
    }

    public void SyncLeftTime(double leftTime)
    {
        if (TimerHandler.Timer != null)
            TimerHandler.Timer.SetLeftTime(leftTime);
    }

    private void OnTimerUpdated(TimeSpan leftTime)
    {
        // The master client sends the remaining seconds on every tick; others apply them through
        // SyncLeftTime.
        if (PhotonNetwork.isMasterClient)
            GlobalCalls.Instance.CallSyncShopItemLeftTrialTime(leftTime.TotalSeconds, Skin);

        // Shows only the Minutes and Seconds components: 125 s shows "02:05", and any whole hours
        // are dropped.
        timerText.text = string.Format("{0:00}:{1:00}", leftTime.Minutes, leftTime.Seconds);
    }

    private void OnTimerElapsed(TimerType type)
    {
        switch (type)
        {
            case TimerType.TempUsage:
                // When the clock skin's trial ends while it is shown, the clock is paused and the
                // ad path runs again, and both branches end by starting a new trial; any other
                // item just ends its trial.
                if (Singleton<SkinsController>.Instance.CurrentSkin == Skin.Clocks && Skin == Skin.Clocks)
                {
                    if (!Singleton<ClockController>.Instance.IsPaused)
                        Singleton<ClockController>.Instance.ClockPanel.OnPauseClick();

                    if (DebugUI.debugAdsEnabled)
                        ShowAd(false);
                    else
                    {
                        Singleton<ShopManager>.Instance.Ads.IsResultImportant = false;
                        OnAdShown(ShowResult.Finished);
                    }
                }
                else
                    EndTempUsage();
                break;
            default:
                break;
        }
    }

    private void StartTempUsage()
    {
        currentTemporary = this;

        State = ItemState.TempUsage;
        Singleton<SkinsController>.Instance.SetNetworkSkin(skin);
    }

    private void PauseTempUsage()
    {
        currentTemporary = null;

        // Setting the state again re-evaluates the buttons now that currentTemporary is null, so
        // the try button shows.
        State = ItemState.TempUsage;
        IsEquipped = false;

        TimerHandler.Pause();
    }

    private void ResumeTempUsage()
    {
        currentTemporary = this;

        State = ItemState.TempUsage;
        TimerHandler.Resume();
        Singleton<SkinsController>.Instance.SetNetworkSkin(skin);
    }

    private void EndTempUsage()
    {
        if (currentTemporary == this)
            currentTemporary = null;

        State = ItemState.Default;

        // Broadcasting the unequip lets the item with the last available skin take over.
        if (IsEquipped)
        {
            IsEquipped = false;
            ItemEquipped.SafeInvoke(Id, false);
        }
    }

    public void RestoreStateBeforeNetwork()
    {
        if (isNetworkOwned)
        {
            // A saved trial resumes active only if its skin is still the current one.
            if (stateBeforeNetwork == ItemState.TempUsage)
            {
                if (Singleton<SkinsController>.Instance.CurrentSkin != skin)
                {
                    timerBeforeNetwork.IsActive = false;
                    currentTemporary = null;
                }
                else
                {
                    timerBeforeNetwork.IsActive = true;
                    currentTemporary = this;
                }
            }

            TimerHandler.TrySetTimerAndLaunch(timerBeforeNetwork);

            State = stateBeforeNetwork;
            isNetworkOwned = false;
        }
    }

    public void ForceNetworkSync(ShopItemNetworkModel shopItemNetworkModel)
    {
        // The snapshot is taken only when the room says Owned and the item is not owned locally,
        // so the first pre-loan state is what gets restored.
        if (shopItemNetworkModel.state == ItemState.Owned && State != ItemState.Owned)
        {
            isNetworkOwned = true;
            stateBeforeNetwork = State;
            timerBeforeNetwork = TimerHandler.Timer;
        }

        currentTemporary = null;

        if (shopItemNetworkModel.state == ItemState.TempUsage)
        {
            // The item is marked as the running trial only if the room's timer launched.
            currentTemporary = (TimerHandler.TrySetTimerAndLaunch(shopItemNetworkModel.timerElement) ? this : null);
        }

        SetState(shopItemNetworkModel.state, true);
    }

    public void CompareAndSync(ShopItemNetworkModel shopItemNetworkModel)
    {
        // Rules: a local Owned or an identical state wins; a remote Owned becomes a loan; a local
        // trial with over five seconds left ignores a remote non-trial state; otherwise a remote
        // trial or Default replaces the local state.
        currentTemporary = null;

        if (State == shopItemNetworkModel.state || State == ItemState.Owned)
            return;

        if (shopItemNetworkModel.state == ItemState.Owned)
        {
            isNetworkOwned = true;
            stateBeforeNetwork = State;
            timerBeforeNetwork = TimerHandler.Timer;

            TimerHandler.Remove();
            SetState(ItemState.Owned, true);

            return;
        }

        if (State == ItemState.TempUsage)
        {
            if (shopItemNetworkModel.state == ItemState.TempUsage)
            {
                if (TimerHandler.Timer.LeftTime < shopItemNetworkModel.timerElement.LeftTime)
                    currentTemporary = (TimerHandler.TrySetTimerAndLaunch(shopItemNetworkModel.timerElement) ? this : null);
            }
            else
            {
                // With five seconds or less left, the remote state is applied below instead.
                if (TimerHandler.Timer.LeftTime.TotalSeconds > 5)
                    return;
            }
        }

        if (shopItemNetworkModel.state == ItemState.TempUsage)
        {
            currentTemporary = (TimerHandler.TrySetTimerAndLaunch(shopItemNetworkModel.timerElement) ? this : null);
            SetState(ItemState.TempUsage, true);

            return;
        }

        // A local Default item keeps its state past this point.
        if (State == ItemState.Default)
            return;

        if (shopItemNetworkModel.state == ItemState.Default)
        {
            TimerHandler.Remove();
            SetState(ItemState.Default, true);
        }
    }

    private bool IsShouldBeReset()
    {
        var lastLaunchTime = Singleton<DateManager>.Instance.GetTimeSinceLastLaunch();

        // True when DateManager reports more than 40 since the last launch.
        return lastLaunchTime > 40f;
    }

    public bool IsPurchased()
    {
        // Loaned ownership counts as purchased.
        return State == ItemState.Owned || isNetworkOwned;
    }
}

[Serializable]
public class ShopItemNetworkModel
{
    /// <summary>
    /// Per-item payload sent between clients: the item id, its state and, for a trial, its timer.
    /// </summary>
    public int id;
    public ItemState state;
    public TimerElement timerElement;
}
