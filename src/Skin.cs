/*
 * Visual skins for pieces: the five named styles, None at value 5, then Clocks.
 */
using UnityEngine;

public enum Skin { Default, Flat, Holographic, Medieval, Magic, None, Clocks}
