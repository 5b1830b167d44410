/*
 * Groups per-skin SkinInfo entries for one skinnable element type. A Skin-keyed dictionary is
 * built from the serialized array on first access and cached after that.
 */
using UnityEngine;

using System.Collections.Generic;

[System.Serializable]
public class ElementSkinInfo {
    public SkinnableElementType type;

    [SerializeField]
    private SkinInfo[] skinInfos;

    private Dictionary<Skin, SkinInfo> skinInfosDictionary;

    public Dictionary<Skin, SkinInfo> SkinInfos {
        get {
            if(skinInfosDictionary == null) {
                skinInfosDictionary = new Dictionary<Skin, SkinInfo>();

                foreach(var item in skinInfos) {
                    // Dictionary.Add throws if two entries share a skin. The cache is never
                    // rebuilt, so later changes to skinInfos are not seen.
                    skinInfosDictionary.Add(item.skin, item);
                }
            }

            return skinInfosDictionary;
        }
    }
}
