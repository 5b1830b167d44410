/*
 * Groups per-skin TextInfo entries for one text type. A Skin-keyed dictionary is built from the
 * serialized array on first access and cached after that.
 */
using UnityEngine;

using System.Collections.Generic;

[System.Serializable]
public class TextSkinInfo {
    public SkinnableTextType type;

    [SerializeField]
    private TextInfo[] textInfos;

    private Dictionary<Skin, TextInfo> textInfosDictionary;

    public Dictionary<Skin, TextInfo> TextInfos {
        get {
            if(textInfosDictionary == null) {
                textInfosDictionary = new Dictionary<Skin, TextInfo>();

                foreach(var item in textInfos) {
                    // Dictionary.Add throws on a duplicate skin. The cache is never rebuilt after
                    // the first access.
                    textInfosDictionary.Add(item.skin, item);
                }
            }

            return textInfosDictionary;
        }
    }
}
