/*
 * Kinds of game sounds, from piece, board and collision events to UI clicks, panels and arm
 * motions. They are numbered from 0 in declared order, so inserting a member renumbers every
 * member after it.
 */
using UnityEngine;

public enum SoundType : int { ChessAttached, Reset, Undo, Redo, SquareLift, ChessCollidedWithBoard, ChessCollidedWithChess, ChessCollidedWithTable , ChessToppleOver, ButtonClicked, ToggleSwitchedOn, ToggleSwitchedOff, ChessboardAppear, SettingsAppear, ChessAttack, ChessDie, ChessLastStep, ChessTurn, ChessWalk, QueenWalk, KnightWalk, KnightTurnEnd, KnightAttack, KnightLand,  MagicGrabberLoop, SelectMagicChess, SelectEnemy, SelectPoint, ArmToCameraMoving, ArmBackToBoxMoving, ArmBackToBoxEnd, ArmBackNoTrackingStepOne, ArmBackNoTrackingStepTwo, OpenPanel, ClosePanel, PhoneCollidedWithGrabber, CardCollidedWithCard}
