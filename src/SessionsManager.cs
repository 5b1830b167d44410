/*
 * Decides which saved session the room plays and applies it. The master client loads its own save
 * under the device id, or a default session if none exists. Other players ask for a sync and then
 * compare the reported save with their own, keeping whichever is newer. Applying a session goes
 * through a board reveal: if pieces are already on the board, the session is applied halfway
 * through a full reveal. The game is also saved when a piece leaves a card, when focus is lost and
 * on quit.
 */
using UnityEngine;
using System;

public class SessionsManager : MonoBehaviour
{
    /// <summary>
    /// Marks that loadedSession was chosen locally and should be applied once. RunLoadedSession
    /// clears it.
    /// </summary>
    private bool isSessionLoaded;

    private SessionData loadedSession;
    /// <summary>
    /// The session received through OnSessionReady, used when no local choice is pending.
    /// </summary>
    private SessionData networkLoadedSession;

    private void Awake()
    {
        // These are static events, so they are removed again in OnDestroy.
        NetworkCalls.NetworkCallsSpawned += OnConnected;
        NetworkController.MasterClientSwitched += OnMasterClientSwitched;
        PlayerCard.PieceDetached += OnPieceDetached;
    }

    private void OnDestroy()
    {
        NetworkCalls.NetworkCallsSpawned -= OnConnected;
        NetworkController.MasterClientSwitched -= OnMasterClientSwitched;
        PlayerCard.PieceDetached -= OnPieceDetached;
    }

    /// <summary>
    /// Goes through the throttled save, so a detach within two seconds of the last save writes
    /// nothing.
    /// </summary>
    private void OnPieceDetached(bool isLocal, ChessPiece piece)
    {
        SessionSaver.SaveSession();
    }

    private void OnApplicationQuit()
    {
        SessionSaver.SaveSession();
        Application.Quit();
    }

    private void OnApplicationFocus(bool isFocused)
    {
        if (!isFocused)
        {
            SessionSaver.SaveSession();
        }
    }

    /// <summary>
    /// A player who becomes master with no session yet takes the device id as session id and loads,
    /// but only while GlobalCalls is the networked kind.
    /// </summary>
    private void OnMasterClientSwitched(PhotonPlayer master)
    {
        if (PhotonNetwork.isMasterClient && SessionSaver.sessionId == null && GlobalCalls.Instance is NetworkCalls)
        {
            SessionSaver.sessionId = SystemInfo.deviceUniqueIdentifier;
            TryLoadSession();
        }
    }

    private void OnConnected(NetworkCalls nc)
    {
        isSessionLoaded = false;

        // Only the local player's own network object, or a spectator's, goes on.
        if (!nc.photonView.isMine && !NetworkController.IsPlayerSpectator)
            return;

        if (PhotonNetwork.isMasterClient)
        {
            // A master that already has a session id keeps its current game.
            if (SessionSaver.sessionId == null)
            {
                SessionSaver.sessionId = SystemInfo.deviceUniqueIdentifier;
                TryLoadSession();
            }
        }
        else
        {
            GlobalCalls.Instance.CallSyncOnServer();
        }
    }

    /// <summary>
    /// Answers a sync request for a session id. If that id is already loaded, the current session
    /// is sent. Otherwise the save for the id is loaded and its version and date are reported, or
    /// its absence.
    /// </summary>
    public void SyncOnServer(string id)
    {
        GlobalCalls.Instance.CallSyncOnClient();

        if (SessionSaver.sessionId == id)
        {
            Debug.LogWarning("<color=#f4ee42ff>Sessions:</color> Session already loaded");
            GlobalCalls.Instance.CallLoadServerCurrentSession();
            return;
        }

        SessionSaver.sessionId = id;
        loadedSession = SessionSaver.TryLoadData();
        if (loadedSession != null)
        {
            Debug.Log("<color=#f4ee42ff>Sessions:</color> There is session on server");
            GlobalCalls.Instance.CallServerHasSession(loadedSession.version, loadedSession.date);
        }
        else
        {
            Debug.Log("<color=#f4ee42ff>Sessions:</color> No session on server");
            GlobalCalls.Instance.CallServerHasNoSession();
        }
    }

    public void SyncOnClient(string id)
    {
        SessionSaver.sessionId = id;
    }

    /// <summary>
    /// A version other than the current one starts a default session. Otherwise the local save wins
    /// only if its date is strictly later than the reported one. Equal dates, or no local save,
    /// load the remote session.
    /// </summary>
    public void OnServerHasSession(int version, DateTime date)
    {
        if (version != SessionSaver.CURRENT_VERSION)
        {
            Debug.Log("<color=#f4ee42ff>Sessions:</color> Wrong version");
            loadedSession = SessionSaver.GetNewSession();
            UpdateGameFromSession();
            return;
        }

        loadedSession = SessionSaver.TryLoadData();
        if (loadedSession != null)
        {
            Debug.Log("<color=#f4ee42ff>Sessions:</color> Session is too");
            if (loadedSession.date > date)
            {
                Debug.Log("<color=#f4ee42ff>Sessions:</color> Take local");
                UpdateGameFromSession();
            }
            else
            {
                Debug.Log("<color=#f4ee42ff>Sessions:</color> Take remote");
                GlobalCalls.Instance.CallLoadServerSession();
            }
        }
        else
        {
            Debug.Log("<color=#f4ee42ff>Sessions:</color> No session, take remote");
            GlobalCalls.Instance.CallLoadServerSession();
        }
    }

    /// <summary>
    /// Uses the local save if there is one; otherwise it asks for the session currently being
    /// played.
    /// </summary>
    public void OnServerHasNoSession()
    {
        Debug.Log("<color=#f4ee42ff>Sessions:</color> Try Load Session");
        loadedSession = SessionSaver.TryLoadData();
        if (loadedSession != null)
        {
            UpdateGameFromSession();
        }
        else
        {
            Debug.Log("<color=#f4ee42ff>Sessions:</color> No session loaded; Loading server current session");
            GlobalCalls.Instance.CallLoadServerCurrentSession();
        }
    }

    /// <summary>
    /// Unlike OnServerHasNoSession, a missing save falls back to a fresh default session.
    /// </summary>
    public void TryLoadSession()
    {
        Debug.Log("<color=#f4ee42ff>Sessions:</color> Try Load Session");
        loadedSession = SessionSaver.TryLoadData();
        if (loadedSession != null)
        {
            UpdateGameFromSession();
        }
        else
        {
            Debug.Log("<color=#f4ee42ff>Sessions:</color> No session loaded; Loading new session");
            loadedSession = SessionSaver.GetNewSession();
            UpdateGameFromSession();
        }
    }

    /// <summary>
    /// The flag is set before broadcasting, so RunLoadedSession prefers loadedSession over the copy
    /// that comes back.
    /// </summary>
    public void UpdateGameFromSession()
    {
        isSessionLoaded = true;
        GlobalCalls.Instance.CallSessionReady(false, loadedSession);
    }

    /// <summary>
    /// If pieces are already placed, the session is applied halfway through a full reveal.
    /// Otherwise it is applied first and the reveal follows.
    /// </summary>
    public void OnSessionReady(bool wasLoadedPreviously, SessionData networkData)
    {
        networkLoadedSession = networkData;
        if (Singleton<ChessPiecesHolder>.Instance.PiecesAreReady)
        {
            BoardRevealer.FullRevealOnMiddle += OnReadyToRunSession;
            BoardRevealer.Instance.PlayFullReveal();
        }
        else
        {
            RunLoadedSession();
            BoardRevealer.Instance.TryPlayReveal();
        }
    }

    public void SyncSessionOnClient(SessionData data)
    {
        // The master already runs its own session, so it ignores this.
        if (PhotonNetwork.isMasterClient)
        {
            return;
        }

        SessionSaver.UpdateSessionFromSave(data);
        BoardRevealer.Instance.TryPlayReveal();
    }


    private void OnReadyToRunSession()
    {
        // Unsubscribes first, so the handler runs once per reveal.
        BoardRevealer.FullRevealOnMiddle -= OnReadyToRunSession;
        RunLoadedSession();

        Singleton<SoundManager>.Instance.PlaySound(SoundType.ChessboardAppear, transform, IntensityLevel.Medium);
    }

    /// <summary>
    /// A pending local session takes priority and is used only once. After that, the network copy
    /// is applied.
    /// </summary>
    private void RunLoadedSession()
    {
        if (isSessionLoaded && loadedSession != null)
        {
            isSessionLoaded = false;
            SessionSaver.UpdateSessionFromSave(loadedSession);
        }
        else if (networkLoadedSession != null)
        {
            SessionSaver.UpdateSessionFromSave(networkLoadedSession);
        }
    }
}
