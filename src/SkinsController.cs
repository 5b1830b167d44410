/*
 * Switches the visual skin of every registered ISkinnable item and keeps the last ten skins,
 * newest first. A change either applies at once, through SetLocalSkinImmediately or when board
 * tracking isn't initialized, or it is animated. An animated change waits for panel and board
 * transitions to end and plays a full board reveal. At the reveal's midpoint it re-skins items one
 * per frame, then fires SkinChanged and SkinChangeInTheMiddle. allowSkinChanging blocks a second
 * animated change until BoardRevealer reports the reveal ended; the last skin asked for meanwhile
 * is applied then. The Network methods only forward the skin to GlobalCalls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkinsController : Singleton<SkinsController>
{
    public static event Action<Skin> SkinChangeStarted;
    public static event Action<Skin> SkinChangeInTheMiddle;
    public static event Action<bool> SkinChanged;

    [SerializeField] private UIToggle3D[] magicDisabledToggles;
    [SerializeField] private GameObject[] skinnableObjects;

    public bool IsSkinChangeEnded { get; private set; }
    /// <summary>
    /// Returns the second history entry, or the current skin when fewer than two entries exist.
    /// </summary>
    public Skin PreviousSkin
    {
        get
        {
            return (skins.Count > 1) ? skins.First.Next.Value : CurrentSkin;
        }
    }
    public Skin CurrentSkin
    {
        get
        {
            // An empty history reports Skin.Default.
            return (skins.Count == 0) ? Skin.Default : skins.First.Value;
        }
    }

    /// <summary>
    /// The newest skin sits at First; pushing an eleventh skin drops the oldest.
    /// </summary>
    private readonly FixedSizeStack<Skin> skins = new FixedSizeStack<Skin>(10);

    private List<ISkinnable> skinnableItems;
    private Coroutine revealWaitingCoroutine;
    private bool allowSkinChanging;
    private Skin delayedSkin;

    private void Awake()
    {
        // Initialize runs only if it hasn't already, so the event handlers are never subscribed
        // twice.
        if (!initialized)
            Initialize();
    }

    /// <summary>
    /// Runs after every change, animated or immediate. While Magic is active, each toggle in
    /// magicDisabledToggles is forced off and locked; otherwise each is unlocked.
    /// </summary>
    private void OnSkinChanged(bool immediately)
    {
        IsSkinChangeEnded = true;

        foreach (UIToggle3D toggle in magicDisabledToggles)
        {
            if (CurrentSkin == Skin.Magic)
            {
                toggle.AllowToggle = false;
                toggle.Toggle(false);
            }
            else
                toggle.AllowToggle = true;
        }
    }

    public override void Initialize()
    {
        base.Initialize();

        delayedSkin = Skin.None;
        allowSkinChanging = true;
        IsSkinChangeEnded = true;

        SkinChanged += OnSkinChanged;

        skinnableItems = new List<ISkinnable>();
        // Every entry in skinnableObjects needs an ISkinnable component, because each item in
        // skinnableItems is called on every change.
        for (int i = 0; i < skinnableObjects.Length; i++)
            skinnableItems.Add(skinnableObjects[i].GetComponent<ISkinnable>());

        BoardRevealer.RevealEnded += OnRevealEnded;
    }

    public void AddSkinnableElement(ISkinnable skinnableGameObject)
    {
        skinnableItems.Add(skinnableGameObject);
    }

    public void RemoveSkinnableElement(ISkinnable skinnableGameObject)
    {
        skinnableItems.Remove(skinnableGameObject);
    }

    public void SetNetworkSkinImmediately(Skin skin)
    {
        GlobalCalls.Instance.CallSetSkinImmediately(skin);
    }

    public void SetLocalSkinImmediately(Skin skin)
    {
        if (CurrentSkin == skin)
            return;

        Debug.Log("<color=#9966ffff>Skins:</color> Settings skin immediately " + skin);

        // With no animated change running, the skin is pushed and applied synchronously. During
        // one, the request goes to SetLocalSkin instead of interrupting it.
        if (IsSkinChangeEnded)
        {
            skins.Push(skin);
            SetSkinForItems(skin);
        }
        else
            SetLocalSkin(skin);
    }

    public void SetNetworkSkin(Skin skin)
    {
        GlobalCalls.Instance.CallSetSkin(skin);
    }
    public void SetLocalSkin(Skin skin)
    {
        if (CurrentSkin == skin)
            return;

        // Without board tracking there is no reveal to play, so the change is applied at once,
        // unless an animated change is still running: then it goes on below, as any request
        // made during one does.
        if (!ChessboardTrackingHandler.Instance.Initialized && IsSkinChangeEnded)
        {
            SetLocalSkinImmediately(skin);
            return;
        }

        if (allowSkinChanging)
        {
            Debug.Log("<color=#9966ffff>Skins:</color> Settings skin " + skin);

            // Any waiting coroutine and midpoint subscription left from an earlier request are
            // dropped, so only this skin reaches OnReadyToReskin.
            this.SafeStopCoroutine(ref revealWaitingCoroutine);
            BoardRevealer.FullRevealOnMiddle -= OnReadyToReskin;

            SkinChangeStarted.SafeInvoke(skin);

            revealWaitingCoroutine = StartCoroutine(WaitForRevealEndAndStartSkinChanging(skin));
        }
        else
        {
            // delayedSkin holds only the latest deferred request; a later one overwrites it.
            Debug.Log("<color=#9966ffff>Skins:</color> Prepairing delayed skin " + skin);
            delayedSkin = skin;
        }
    }

    private IEnumerator WaitForRevealEndAndStartSkinChanging(Skin skin)
    {
        // Both flags are set before waiting, so requests that arrive during the wait are deferred.
        IsSkinChangeEnded = false;
        allowSkinChanging = false;

        // Polls every 0.1 s until neither the settings panel nor the board is in a transition.
        while (SettingsPanelRotator.InTransition || BoardRevealer.InTransition)
            yield return new WaitForSeconds(0.1f);

        Singleton<SettingsController>.Instance.Rotator.StartSkinChange();
        // The skin is pushed only now, so CurrentSkin reports the old skin throughout the wait.
        skins.Push(skin);

        if (ChessboardTrackingHandler.Instance.Initialized)
        {
            BoardRevealer.FullRevealOnMiddle += OnReadyToReskin;
            BoardRevealer.Instance.PlayFullReveal();
        }
        else
            OnReadyToReskin();
    }

    private void OnReadyToReskin()
    {
        BoardRevealer.FullRevealOnMiddle -= OnReadyToReskin;

        // CurrentSkin is the skin pushed in WaitForRevealEndAndStartSkinChanging.
        StartCoroutine(SetSkinForItemsDelayed(CurrentSkin));
    }

    private void OnRevealEnded()
    {
        // Reveals that end while changes are allowed are ignored. Otherwise changes are unlocked
        // and a deferred skin, reset to None first, is applied now.
        if (allowSkinChanging)
            return;

        allowSkinChanging = true;
        if (delayedSkin != Skin.None)
        {
            Skin skin = delayedSkin;
            delayedSkin = Skin.None;
            SetLocalSkin(skin);
        }
    }

    private IEnumerator SetSkinForItemsDelayed(Skin skin)
    {
        // The reveal animation is frozen while items swap, and all meshes are hidden until the
        // swap is done.
        BoardRevealer.Instance.SetAnimatorSpeed(0.0f);

        StrategyType strategy = (skin == Skin.Magic) ? StrategyType.Magic : StrategyType.Default;
        Singleton<StrategiesController>.Instance.SetStrategy(strategy);

        foreach (ISkinnable item in skinnableItems)
            item.SetMeshVisibility(false);

        foreach (ISkinnable item in skinnableItems)
        {
            item.SetPermanentSkin(skin);
            // Swapping one item per frame spreads the cost, so 40 items take 40 frames.
            yield return new WaitForEndOfFrame();
        }

        BoardRevealer.Instance.SetAnimatorSpeed(1.0f);
        Singleton<SettingsController>.Instance.Rotator.FinishSkinChange();

        SkinChanged.SafeInvoke(false);
        SkinChangeInTheMiddle.SafeInvoke(skin);

        // Meshes reappear one frame after the events fire.
        yield return null;

        foreach (ISkinnable item in skinnableItems)
            item.SetMeshVisibility(true);
    }

    private void SetSkinForItems(Skin skin)
    {
        StrategyType strategy = (skin == Skin.Magic) ? StrategyType.Magic : StrategyType.Default;
        Singleton<StrategiesController>.Instance.SetStrategy(strategy);

        foreach (ISkinnable item in skinnableItems)
            item.SetPermanentSkin(skin);

        // true tells SkinChanged listeners that the change was immediate.
        SkinChanged.SafeInvoke(true);
    }

    /// <summary>
    /// Walks the history from newest to oldest and returns the first skin the shop allows. For
    /// example, history [Magic, Flat, Default] with Magic no longer available returns Flat. An
    /// empty history, or None on top, gives Default.
    /// </summary>
    public Skin GetLastAvailableSkin()
    {
        LinkedListNode<Skin> lastSkin = skins.First;

        if (skins.Count == 0 || lastSkin.Value == Skin.None)
            return Skin.Default;

        while (lastSkin != null)
        {
            Skin skin = lastSkin.Value;
            if (IsSkinAvailable(skin))
                return skin;

            lastSkin = lastSkin.Next;
        }

        return Skin.Default;
    }

    public bool IsSkinAvailable(Skin skin)
    {
        // Every skin checked needs an entry in ShopPanel.ShopItems under ShopItem.GetId(skin).
        ItemState state = ShopPanel.ShopItems[ShopItem.GetId(skin)].State;
        return (state == ItemState.Free || state == ItemState.Owned || state == ItemState.TempUsage);
    }
}
