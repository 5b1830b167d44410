/*
 * Visual skins for pieces, with None last at value 5 after the five named styles.
 */
using Skinning;
using UnityEngine;

public enum Skin { Default, Flat, Holographic, Medieval, Magic, None}
