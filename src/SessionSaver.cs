/*
 * Saves the whole game to a file named by sessionId and loads it back. Saves are throttled and run
 * only once the pieces are ready. A single SessionData instance is refreshed from the live
 * singletons before each save or GetCurrentSession call. Restoring applies the skin, mode, panel,
 * toggles, pieces, history and clocks in that order.
 */
using System;
using UnityEngine;

public static class SessionSaver
{
    public const int CURRENT_VERSION = 2;
    /// <summary>
    /// Minimum game-time gap between two writes made by SaveSession.
    /// </summary>
    private const float SAVE_INTERVAL_SEC = 2;


    /// <summary>
    /// Used as the save file name for session data.
    /// </summary>
    public static string sessionId = null;
    /// <summary>
    /// Reused on every save. Piece entries are replaced by name, so a piece that is on a card at
    /// save time keeps its last saved entry.
    /// </summary>
    private static readonly SessionData sessionData = new SessionData();
    private static float lastSaveTime;

    public static void SaveSession()
    {
        // With a save at Time.time 10.0, a call at 11.5 is dropped and one at 12.0 writes. Since
        // lastSaveTime starts at 0, calls in the first two seconds of game time are dropped too.
        if (Time.time - lastSaveTime < SAVE_INTERVAL_SEC || !Singleton<ChessPiecesHolder>.Instance.PiecesAreReady) return;
        lastSaveTime = Time.time;

        UpdatePiecesData();
        UpdateSessionAdditionalData();

        Debug.Log("<color=#f4ee42ff>Sessions:</color> Saving session: " + sessionId);
        DataSaver.Save(sessionId, sessionData);

        // Timers of paid shop items and both clocks go to their own files, apart from the session
        // file.
        foreach (var shopItem in ShopPanel.ShopItems.Values)
        {
            if (shopItem.IsFree)
            {
                continue;
            }

            DataSaver.Save(shopItem.TimerHandler.SaveFileName, shopItem.TimerHandler.Timer);
        }

        DataSaver.Save(Singleton<ClockController>.Instance.WhiteClock.SaveFileName, Singleton<ClockController>.Instance.WhiteClock.Timer);
        DataSaver.Save(Singleton<ClockController>.Instance.BlackClock.SaveFileName, Singleton<ClockController>.Instance.BlackClock.Timer);
    }

    private static void UpdatePiecesData()
    {
        foreach (var piece in Singleton<ChessPiecesHolder>.Instance.Controllers.Values)
        {
            if (piece.IsAttachedToCard)
            {
                continue;
            }

            UpdatePieceData(piece);
        }
    }

    /// <summary>
    /// Replaces the entry with the same piece name, or appends one the first time that name is
    /// seen.
    /// </summary>
    private static void UpdatePieceData(ChessPiece piece)
    {
        var newPieceData = piece.ToChessData();

        var index = sessionData.chessData.FindIndex(x => x.name == piece.name);
        if (index != -1)
        {
            sessionData.chessData[index] = newPieceData;
        }
        else
        {
            sessionData.chessData.Add(newPieceData);
        }
    }

    private static void UpdateSessionAdditionalData()
    {
        sessionData.version = CURRENT_VERSION;
        sessionData.date = DateTime.UtcNow;
        sessionData.skin = Singleton<SkinsController>.Instance.CurrentSkin;
        sessionData.gameMode = Singleton<GameModesController>.Instance.CurrentGameModeType;
        sessionData.modeInfo = Singleton<GameModesController>.Instance.CurrentGameMode.GetModeInfo();
        sessionData.currentPanel = Singleton<SettingsController>.Instance.CurrentPanel;

        sessionData.toggleData = Singleton<SettingsController>.Instance.GetTogglesData();
        sessionData.historyData = Singleton<HistoryManager>.Instance.ToHistoryData();
        sessionData.clockData = Singleton<ClockController>.Instance.ToClockData();
    }

    /// <summary>
    /// A missing save or one with another version is deleted and null is returned. A skin that is
    /// no longer available is swapped for Default.
    /// </summary>
    public static SessionData TryLoadData()
    {
        var loadedData = DataSaver.Load<SessionData>(sessionId);
        if (loadedData == null || loadedData.version != CURRENT_VERSION)
        {
            DataSaver.Delete(sessionId);
            return null;
        }

        Debug.Log("<color=#f4ee42ff>Sessions:</color> Loading session: " + sessionId);

        if (!Singleton<SkinsController>.Instance.IsSkinAvailable(loadedData.skin))
        {
            loadedData.skin = Skin.Default;
        }

        return loadedData;
    }

    public static SessionData GetNewSession()
    {
        return SessionData.GetDefault();
    }

    /// <summary>
    /// Unlike SaveSession, this skips the throttle and writes nothing to disk.
    /// </summary>
    public static SessionData GetCurrentSession()
    {
        UpdatePiecesData();
        UpdateSessionAdditionalData();
        return sessionData;
    }

    /// <summary>
    /// Skin None maps to Default. The skin is applied immediately, before the rest of the session.
    /// </summary>
    public static void UpdateSessionFromSave(SessionData data)
    {
        var skin = data.skin == Skin.None ? Skin.Default : data.skin;
        Singleton<SkinsController>.Instance.SetLocalSkinImmediately(skin);
        UpdateSession(data);
    }

    private static void UpdateSession(SessionData data)
    {
        // The mode must be set before its info is applied. A panel that cannot be saved falls back
        // to Settings.
        Singleton<GameModesController>.Instance.SetLocalGameMode(data.gameMode);
        Singleton<GameModesController>.Instance.CurrentGameMode.SetModeInfo(data.modeInfo);
        Singleton<SettingsController>.Instance.Rotator.SetPanelImmediately(SettingsController.IsPanelSavable(data.currentPanel) ? data.currentPanel : PanelType.Settings);
        Singleton<SettingsController>.Instance.SetTogglesStatus(data.toggleData);
        UpdatePiecesFromSave(data);

        // History and clocks are restored after the pieces, so the history cleared in
        // UpdatePiecesFromSave is refilled here.
        Singleton<HistoryManager>.Instance.FromHistoryData(data.historyData);
        Singleton<ClockController>.Instance.FromClockData(data.clockData);
    }

    private static void UpdatePiecesFromSave(SessionData data)
    {
        // With no piece data the game is reset instead. History and clocks are still applied
        // afterwards by UpdateSession.
        if (data.chessData == null || data.chessData.Count == 0)
        {
            GlobalCalls.Instance.CallReset();
            return;
        }

        foreach (var chessData in data.chessData)
        {
            // Entries whose name matches no live piece are logged and skipped.
            if (!Singleton<ChessPiecesHolder>.Instance.Controllers.ContainsKey(chessData.name))
            {
                Debug.LogError(chessData.name + " has bad name " + chessData.name);
                continue;
            }

            var controller = Singleton<ChessPiecesHolder>.Instance.Controllers[chessData.name];
            if (controller.IsAttachedToCard)
            {
                continue;
            }

            controller.FromChessData(chessData);
        }

        Singleton<HistoryManager>.Instance.ClearHistory();
    }
}
