using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the current game mode and feature flags. Click handlers broadcast changes, and the
/// SetLocal methods apply them on each client.
/// </summary>
public class GameModesController : Singleton<GameModesController>
{
    public GameMode CurrentGameMode { get; private set; }
    public readonly Dictionary<GameFeature, bool> featureStatuses = new Dictionary<GameFeature, bool>();

    public GameModeType CurrentGameModeType => CurrentGameMode == null ? GameModeType.None : CurrentGameMode.type;

    void Start()
    {
        CurrentGameMode = ClassicMode.Instance;
        CurrentGameMode.Enable();

        // ZeroGravity starts off. GetGameFeaturesValues relies on keys being the range 0..Count-1.
        featureStatuses.Add(GameFeature.ZeroGravity, false);
    }

    /// <summary>
    /// Set game mode to Classic
    /// </summary>
    public void OnSetClassicModeClick()
    {
        // History is saved only for a real mode change, but the mode is broadcast either way.
        if (CurrentGameMode.type != GameModeType.Classic) HistoryManager.SaveStateToHistory();
        SetNetworkMode(GameModeType.Classic);
    }

    /// <summary>
    /// Set game mode to Pawns
    /// </summary>
    public void OnSetPawnsModeClick()
    {
        if (CurrentGameMode.type != GameModeType.Pawns) HistoryManager.SaveStateToHistory();
        SetNetworkMode(GameModeType.Pawns);
    }

    /// <summary>
    /// Set game mode to HP
    /// </summary>
    public void OnSetHPModeClick()
    {
        if (CurrentGameMode.type != GameModeType.HP) HistoryManager.SaveStateToHistory();
        SetNetworkMode(GameModeType.HP);
    }

    /// <summary>
    /// Toggle the zero gravity game feature for all
    /// </summary>
    public void OnToggleZeroGravityFeature(bool toEnable)
    {
        // The local flag is stored here at once. SetLocalGameFeature stores it on every client
        // and applies the gravity change.
        featureStatuses[GameFeature.ZeroGravity] = toEnable;
        GlobalCalls.Instance.CallSetGameFeature(GameFeature.ZeroGravity, toEnable);
    }

    /// <summary>
    /// Reset current mode 
    /// </summary>
    public void ResetCurrentMode()
    {
        CurrentGameMode.Enable();
    }

    #region LOCAL_LOGIC

    /// <summary>
    /// Set chosen game mode for all
    /// </summary>
    public void SetNetworkMode(GameModeType mode)
    {
        GlobalCalls.Instance.CallSetGameMode(mode);
    }

    /// <summary>
    /// Set chosen game mode locally
    /// </summary>
    public void SetLocalGameMode(GameModeType mode)
    {
        // Re-selecting the current mode does nothing, so Disable and Enable don't run again.
        if (CurrentGameMode.type == mode)
        {
            return;
        }

        CurrentGameMode.Disable();

        switch (mode)
        {
            case GameModeType.Pawns:
                CurrentGameMode = PawnMode.Instance;
                break;

            case GameModeType.HP:
                CurrentGameMode = HPMode.Instance;
                break;

            // Any type other than Pawns or HP, including None, falls back to Classic.
            default:
                CurrentGameMode = ClassicMode.Instance;
                break;
        }

        CurrentGameMode.Enable();
    }

    /// <summary>
    /// Set chosen game feature locally
    /// </summary>
    public void SetLocalGameFeature(GameFeature feature, bool toEnable)
    {
        Debug.Log("<color=#42f47aff>Game modes:</color> Feature " + feature + (toEnable ? " is enabled" : " is disabled"));
        switch (feature)
        {
            case GameFeature.ZeroGravity:
                featureStatuses[feature] = toEnable;
                SetActiveZeroGravityFeature(toEnable);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Apply or remove zero gravity for the chess pieces
    /// </summary>
    private void SetActiveZeroGravityFeature(bool toEnable)
    {
        Singleton<ChessPiecesHolder>.Instance.SetGravityForce(toEnable ? ParentRelativeForce.ZERO_FORCE : ParentRelativeForce.DEFAULT_FORCE);
    }

    /// <summary>
    /// The array is indexed by the enum's int value. A feature whose value is at least Count would
    /// overflow it.
    /// </summary>
    public bool[] GetGameFeaturesValues()
    {
        bool[] result = new bool[featureStatuses.Count];

        foreach (KeyValuePair<GameFeature, bool> feature in featureStatuses)
        {
            result[(int)feature.Key] = feature.Value;
        }

        return result;
    }

    /// <summary>
    /// Each received flag is stored and applied locally, and unknown indices are added as new
    /// features.
    /// </summary>
    public void SetGameFeaturesValues(bool[] values)
    {
        for (int feature = 0; feature < values.Length; feature++)
        {
            GameFeature gameFeature = (GameFeature)feature;

            if (featureStatuses.ContainsKey(gameFeature))
            {
                featureStatuses[gameFeature] = values[feature];
            }
            else
            {
                featureStatuses.Add(gameFeature, values[feature]);
            }

            SetLocalGameFeature(gameFeature, values[feature]);
        }
    }

    #endregion
}
