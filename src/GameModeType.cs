/*
 * Game mode kinds, with None last at value 3, after Classic, Pawns and HP.
 */
using UnityEngine;

public enum GameModeType {Classic, Pawns, HP, None}
