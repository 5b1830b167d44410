/*
 * Gives the local card one static entry point, Instance, for routing game actions. Most methods
 * pass straight through to a singleton controller, the shop panel, the highlighter or the piece
 * itself, while others have empty bodies in this class. Every method is virtual, so a subclass can
 * replace any route while callers such as PawnModeComponent keep calling through Instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GlobalCalls : MonoBehaviour
{
    // FIELDS: --------------------------------------------------------------------------------------/

    [SerializeField]
    public CubesHighlighter cubesHighlighter;
    [SerializeField]
    public SessionsManager sessionsManager;

    // PROPERTIES: ----------------------------------------------------------------------------------/
    public static GlobalCalls Instance { get; protected set; }

    // METHODS: -------------------------------------------------------------------------------------/

    protected virtual void Awake()
    {
        // Only the local card keeps this component and becomes the instance; a remote card's,
        // whenever it wakes, leaves the instance as it is.
        if (!GetComponent<PlayerCard>().IsLocal)
        {
            // Needs a PlayerCard on the same GameObject, since its IsLocal is read directly.
            // Destroy(this) removes only this component and leaves the card object in place.
            Destroy(this);
        }
        else
        {
            // If more than one local card wakes, the last one to wake owns Instance.
            Instance = this;
        }
    }

    /// <summary>
    /// Passes the piece, its current point and the points to highlight straight to the highlighter;
    /// ending the highlight needs only the piece.
    /// </summary>
    public virtual void CallStartNewHighlighting(GameObject piece, BoardPoint currentPoint, BoardPoint[] availableMoves)
    {
        cubesHighlighter.StartNewHighlighting(piece, currentPoint, availableMoves);
    }

    public virtual void CallEndHighlighting(GameObject piece)
    {
        cubesHighlighter.EndHighlighting(piece);
    }

    public virtual void CallSetGameMode(GameModeType mode)
    {
        Singleton<GameModesController>.Instance.SetLocalGameMode(mode);
    }

    public virtual void CallSetGameFeature(GameFeature feature, bool toEnable)
    {
        Singleton<GameModesController>.Instance.SetLocalGameFeature(feature, toEnable);
    }

    public virtual void CallTransformToNextType(ChessPiece piece)
    {
        // PawnModeComponent reaches the piece's own TransformToNextType through this method, so
        // the per-color transformation counter advances wherever this call runs.
        piece.PawnMode.TransformToNextType();
    }

    public virtual void CallSyncOnServer()
    {
        
    }

    public virtual void CallSyncOnClient()
    {
        
    }

    public virtual void CallServerHasSession(int version, DateTime date)
    {

    }

    public virtual void CallServerHasNoSession()
    {

    }

    public virtual void CallLoadServerSession()
    {

    }

    public virtual void CallSessionReady(bool wasLoadedPreviously, SessionData data)
    {

    }

    public virtual void CallLoadServerCurrentSession()
    {

    }

    public virtual void CallRotateToPanel(PanelType type)
    {
        Singleton<SettingsController>.Instance.Rotator.RotateToPanel(type);
    }

    public virtual void CallToggleSwitch(string name, bool toEnable)
    {
        // The name must match a toggle the SettingsController can return, because the result is
        // used at once.
        Singleton<SettingsController>.Instance.GetToggle(name).Toggle(toEnable);
    }

    public virtual void CallResetToggles()
    {
        Singleton<SettingsController>.Instance.ResetToggles();
    }

    public virtual void CallSetSkin(Skin skin)
    {
        Singleton<SkinsController>.Instance.SetLocalSkin(skin);
    }

    public virtual void CallSetSkinImmediately(Skin skin)
    {
        Singleton<SkinsController>.Instance.SetLocalSkinImmediately(skin);
    }

    public virtual void WatchAdClicked(bool isLeft)
    {

    }

    public virtual void CallReset()
    {
        Singleton<ChessPiecesHolder>.Instance.ResetPiecesAndMode();
    }

    public virtual void CallLoadPieceAsDead(string pieceName)
    {
        // The name is a key into the holder's Controllers, in the same form PawnModeComponent
        // builds, such as rookWhite_01.
        Singleton<ChessPiecesHolder>.Instance.Controllers[pieceName].Strategies.MagicStrategy.LoadAsDead();
    }

    public virtual void SendPieceUpdate(ChessPiece piece, Vector3 position, Quaternion rotation)
    {

    }

    public virtual void CallMovePieceOnFallenDetach(ChessPiece piece, Vector3 targetPosition, float duration)
    {
        piece.Strategies.MagicStrategy.MovePieceOnFallenDetach(targetPosition, duration);
    }

    public virtual void CallUndo()
    {
        Singleton<HistoryManager>.Instance.Undo_Internal();
    }

    public virtual void CallRedo()
    {
        Singleton<HistoryManager>.Instance.Redo_Internal();
    }

    public virtual void CallSaveHistoryState(HistoryState state)
    {
        Singleton<HistoryManager>.Instance.SaveStateToHistory_Internal(state);
    }

    public virtual void CallSyncCurrentState()
    {

    }

    public virtual void CallUpdateShop(List<ShopItemNetworkModel> shopItemModels)
    {

    }

    public virtual void CallUpdateShopItem(ShopItemNetworkModel shopItemModel)
    {

    }

    public virtual void CallSwitchSideButtonPressed()
    {
        // Shop side calls go to the static ShopPanel.Instance, not to the Singleton helper.
        ShopPanel.Instance.SwitchShopSide();
    }

    public virtual void CallSyncShopSides()
    {
        ShopPanel.Instance.SyncShopSides();
    }

    public virtual void CallSetClockType(ClockController.ClockType clockType)
    {
        Singleton<ClockController>.Instance.SetClockType(clockType);
    }

    public virtual void CallPauseClock(double blackLeftTime, double whiteLeftTime)
    {
        Singleton<ClockController>.Instance.Pause(blackLeftTime, whiteLeftTime);
    }

    public virtual void CallResumeClock()
    {
        Singleton<ClockController>.Instance.Resume();
    }

    public virtual void CallResetClock(bool showsAd)
    {
        Singleton<ClockController>.Instance.ResetClock(showsAd);
    }

    public virtual void CallSwitchTimer(double blackLeftTime, double whiteLeftTime, ClockController.ClockState state)
    {
        Singleton<ClockController>.Instance.SwitchTimer(blackLeftTime, whiteLeftTime, state);
    }

    public virtual void CallClockSettingsChange(string name)
    {
        // Runs the named clock settings button's click handler with a null argument, as if the
        // button had been pressed.
        Singleton<ClockController>.Instance.ClockSettingsPanel.GetSettingsButton(name).OnClicked(null);
    }

    public virtual void CallChangeSwitchButtonsState()
    {
        Singleton<ClockController>.Instance.ClockPanel.ChangeSwitchButtonsState();
    }

    public virtual void CallSyncShopItemLeftTrialTime(double leftTime, Skin skin)
    {
        // Looks up the shop item for the skin and passes it the remaining trial time directly.
        var shopItem = ShopPanel.Instance.GetShopItem(skin);
        shopItem.SyncLeftTime(leftTime);
    }

    public virtual void CallPlayClickSound(Vector3 holderPosition)
    {
        Singleton<SoundManager>.Instance.PlaySound(SoundType.ButtonClicked, holderPosition, IntensityLevel.Medium);
    }

    public virtual void CallSyncPanel(PanelType panelType)
    {
        // A rotation is requested only when the current panel's type differs, so syncing to the
        // panel already on show does nothing.
        if (SettingsPanelRotator.CurrentPanel.Type != panelType)
        {
            Singleton<SettingsController>.Instance.Rotator.RotateToPanel(panelType);
        }
    }
}
