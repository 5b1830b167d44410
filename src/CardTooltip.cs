/*
 * Shows one text tooltip at a time, which hides itself once Time.time passes a deadline set for
 * each message. On a first run, as recorded in PlayerPrefs, it shows a pick-up hint until the
 * local player first attaches a piece, then stores that the hint was seen. It also shows a network
 * message for 4.5 seconds when NetworkStatus raises its event, and hides when the chess clock
 * turns on. ShowCustomTooltip and HideTooltip raise CustomTooltipStateChanged, but the clock path
 * hides without raising it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardTooltip : MonoBehaviour
{
    // FIELDS: --------------------------------------------------------------------------------------/

    // Fields with [SerializeField]
    #region STANDARD
    [SerializeField]
    private TextMeshPro tooltipText;
    #endregion

    // Other fields
    #region STANDARD
    private bool toShowTutorial;
    private float hideTime;

    private const string PREFS_SHOW_TUTORIAL = "ShowTutorial";

    private const string PICK_ME_TEXT = "Pick me up to control\nthe chess pieces";
    private const string OLD_VERSION_TEXT = "You're using old version of the game.\nPlease update the application.";
    private const string NETWORK_REQUIRED_TEXT = "Please turn on internet access in order to try or purchase a Collection";

    public const float DEFAULT_FONT_SIZE = 4.5f;
    public const float LARGE_FONT_SIZE = 12f;
    #endregion

    // Properties
    public bool IsShown { get; private set; }

    // EVENTS: --------------------------------------------------------------------------------------/

    public event Action<bool> CustomTooltipStateChanged;

    // METHODS: -------------------------------------------------------------------------------------/

    #region UNITY CALLBACKS
    private void Awake()
    {
        // A missing key defaults to 1, so a first launch shows the tutorial; only a stored 0 turns
        // it off.
        toShowTutorial = PlayerPrefs.GetInt(PREFS_SHOW_TUTORIAL, 1) != 0;

        NetworkStatus.NetworkRequiredAction += OnNetworkRequiredAction;
        Singleton<CardChessClock>.Instance.CardChessClockStateChanged += OnCardChessClockStateChanged;
    }

    private void Start()
    {
        if (toShowTutorial)
        {
            // A delay of float.MaxValue makes hideTime too large for Time.time to pass, so the
            // hint stays until something hides it.
            ShowCustomTooltip(PICK_ME_TEXT, DEFAULT_FONT_SIZE, float.MaxValue);
            PlayerCard.PieceAttached += OnFirstTimeAttached;
        }
    }

    private void OnDestroy()
    {
        PlayerCard.PieceAttached -= OnFirstTimeAttached;
        NetworkStatus.NetworkRequiredAction -= OnNetworkRequiredAction;
        if (Singleton<CardChessClock>.Instance != null)
        {
            Singleton<CardChessClock>.Instance.CardChessClockStateChanged -= OnCardChessClockStateChanged;
        }
    }

    private void Update()
    {
        if (gameObject.activeSelf && Time.time > hideTime)
        {
            HideTooltip();
        }
    }
    #endregion

    #region EVENTS CALLBACKS
    private void OnFirstTimeAttached(bool isLocal, ChessPiece piece)
    {
        if (!isLocal) return;

        PlayerCard.PieceAttached -= OnFirstTimeAttached;
        PlayerPrefs.SetInt(PREFS_SHOW_TUTORIAL, 0);
        toShowTutorial = false;

        // Hides only if the hint is still the text on show, so a later message, such as the
        // network one, is left up.
        if (tooltipText.text.Equals(PICK_ME_TEXT))
            HideTooltip();
    }

    private void OnNetworkRequiredAction()
    {
        ShowCustomTooltip(NETWORK_REQUIRED_TEXT, DEFAULT_FONT_SIZE, 4.5f);
    }
    #endregion

    public void ShowCustomTooltip(string text, float size = DEFAULT_FONT_SIZE, float delay = float.MaxValue)
    {
        StopAllCoroutines();
        tooltipText.text = text;
        tooltipText.fontSize = size;
        gameObject.SetActive(true);
        // Example: shown at Time.time 10 with delay 4.5, hideTime is 14.5, and Update hides the
        // tooltip on the first frame after that.
        hideTime = Time.time + delay;
        IsShown = true;

        CustomTooltipStateChanged?.Invoke(true);
    }

    public void HideTooltip()
    {
        IsShown = false;
        gameObject.SetActive(false);

        CustomTooltipStateChanged?.Invoke(false);
    }

    private void OnCardChessClockStateChanged(bool enabled)
    {
        if (enabled)
        {
            // Hides directly instead of calling HideTooltip, so CustomTooltipStateChanged is not
            // raised in this case.
            IsShown = false;
            gameObject.SetActive(false);
        }
    }
}
