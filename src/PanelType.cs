/*
 * Panel kinds. None is 3 and MySets is fixed at 5, so the value 4 is unused.
 */
using UnityEngine;

public enum PanelType { Settings, Shop, GameModes, None, MySets = 5, Lobby, Clock, ClockSettings}
