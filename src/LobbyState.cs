/*
 * The player's lobby status: outside, inside, or inside and waiting for a partner.
 */
using UnityEngine;

public enum LobbyState  {NotInLobby, InLobby, WaitingForPartner}
