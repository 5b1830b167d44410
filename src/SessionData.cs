/*
 * Everything written to and read back from a saved session: version, save time, skin, mode and
 * mode info, panel, toggles, pieces, history and clocks.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SessionData
{
    public int version;
    public DateTime date;

    public Skin skin;
    public GameModeType gameMode;
    public PanelType currentPanel;
    public byte[] modeInfo;

    public List<ToggleData> toggleData;
    public List<ChessPieceData> chessData = new List<ChessPieceData>();
    public HistoryData historyData;
    public ClockData clockData;

    /// <summary>
    /// Same defaults as a fresh game: current version, Default skin, Classic mode, Settings panel,
    /// no mode info or toggles.
    /// </summary>
    public static SessionData GetDefault()
    {
        return new SessionData { version = SessionSaver.CURRENT_VERSION, date = DateTime.UtcNow, skin = Skin.Default, currentPanel = PanelType.Settings, gameMode = GameModeType.Classic, modeInfo = null };
    }
}
