/*
 * Keys naming localizable strings. Unity stores fields of an enum type by number, so the values
 * must stay stable.
 */
using UnityEngine;

[System.Serializable]
public enum StringKey{
    SEEKING_IMAGE,
    GET_PRINTABLE_IMAGE,
    IMAGE_SAVED_TO,

    MANIPULATOR_TUTORIAL_TEXT,

    RESET,

    UNDO,
    REDO,
    PLACEMENT_INDICATORS,

    WHITE,
    BLACK,


    WATCH_AD,
    EQUIP,
    UNEQUIP,
    ITEM_EXPIRES_IN,

    CLASSIC,
    PAWNS,
    ZERO_G,
    SHOP,
    MODES,
    BACK,

    BUY_FOR,

    SKIN_HOLO,
    SKIN_MEDIEVAL,
    SKIN_WIZARD,
    /// <summary>
    /// SKIN_CLASSIC is fixed at 32 and KINGDOM restarts at 24, so KINGDOM through MOVE run 24 to 31
    /// and GAME takes 33.
    /// </summary>
    SKIN_CLASSIC = 32,
    KINGDOM = 24,

    MENU,
    MORE,

    RESTART_CLASSIC,

    MY_SETS,
    LOBBY,
    OPTIONS,
    MOVE,
    GAME = 33,
}
