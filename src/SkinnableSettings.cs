/*
 * Applies a skin to the settings box: meshes, materials and animator controllers of skinnable
 * elements, the underbox, and the font and color of texts. Values come from serialized tables
 * keyed by element or text type and then by skin. Awake collects child elements and texts plus the
 * extra listed ones, and builds the lookups that SetPermanentSkin uses. After reskinning, the
 * rotator repositions panels, whose poses depend on the skin. SetMeshVisibility ties renderers to
 * both the given flag and settings tracking visibility.
 */
using UnityEngine;

using System.Collections.Generic;

using System.Linq;
using System.Collections;
using Scripts.Extensions;
using UnityEngine.Rendering;

public class SkinnableSettings : MonoBehaviour, ISkinnable {

    [SerializeField]
    private ElementSkinInfo[] elementSkins;

    [SerializeField]
    private UnderboxInfo[] underboxSkin;

    [SerializeField]
    private SkinnableElement underboxSkinnableElement;

    [SerializeField]
    private TextSkinInfo[] textSkins;

    [SerializeField]
    private GameObject[] holographicObjects;

    [SerializeField]
    private SkinnableElement[] notInPanelButSkinnable;

    [SerializeField]
    private SkinnableText[] notInPanelButSkinnableText;

    private SkinnableElement[] elements;

    private SkinnableText[] texts;

    /// <summary>
    /// Maps an element type to its index in elementSkins.
    /// </summary>
    private Dictionary<SkinnableElementType, int> elementNumbers;
    private Dictionary<SkinnableTextType, TextSkinInfo> textSkinsDictionary;

    private void Awake() {
        elements = GetComponentsInChildren<SkinnableElement>(true);
        texts = GetComponentsInChildren<SkinnableText>(true);

        textSkinsDictionary = new Dictionary<SkinnableTextType, TextSkinInfo>();
        elementNumbers = new Dictionary<SkinnableElementType, int>();
        // Child components and the extra serialized lists are merged into single arrays used by
        // every later pass.
        List<SkinnableElement> allElements = elements.ToList();
        foreach(var element in notInPanelButSkinnable) {
            allElements.Add(element);
        }
        elements = allElements.ToArray();
        List<SkinnableText> allTexts = texts.ToList();
        foreach(var skinText in notInPanelButSkinnableText) {
            allTexts.Add(skinText);
        }
        texts = allTexts.ToArray();

        for(int i = 0; i < elementSkins.Length; i++) {
            // Add throws if two entries in elementSkins share a type.
            elementNumbers.Add(elementSkins[i].type, i);
        }

        foreach(TextSkinInfo info in textSkins) {
            textSkinsDictionary.Add(info.type, info);
        }
    }

    public void SetPermanentSkin(Skin skin) {
        // Magic and None are rendered as Default.
        if(skin == Skin.Magic || skin == Skin.None) {
            skin = Skin.Default;
        }
        bool isHolographic = skin == Skin.Holographic;
        foreach(var holoObject in holographicObjects) {
            holoObject.SetActive(isHolographic);
        }
        foreach(var element in elements) {
            // An element is left unchanged unless its type has an entry and that entry has data
            // for this skin.
            if(elementNumbers.ContainsKey(element.Type) && elementSkins[elementNumbers[element.Type]] != null && elementSkins[elementNumbers[element.Type]].SkinInfos.ContainsKey(skin)) {
                // Shadows change only with the separated tracking handler: they are turned off for
                // Holographic and on otherwise.
                if(element.Renderer != null && SettingsTrackingHandler.Instance is SeparatedSettingsTrackingHandler) {
                    element.Renderer.shadowCastingMode = isHolographic ? ShadowCastingMode.Off : ShadowCastingMode.On;
                }
                element.SetMesh(elementSkins[elementNumbers[element.Type]].SkinInfos[skin].mesh);
                if(element.Type == SkinnableElementType.Image) {
                    // Image elements keep their pictures: main textures are read before the
                    // materials are swapped and then written back by index, so textures A and B on
                    // two materials end up on the two new ones.
                    List<Texture> textures = new List<Texture>();
                    foreach(var material in element.Renderer.materials) {
                        textures.Add(material.mainTexture);
                    }
                    element.SetMaterials(elementSkins[elementNumbers[element.Type]].SkinInfos[skin].materials);
                    for(int i = 0; i < element.Renderer.materials.Length; i++) {
                        element.Renderer.materials[i].mainTexture = textures[i];
                    }
                } else {
                    element.SetMaterials(elementSkins[elementNumbers[element.Type]].SkinInfos[skin].materials);
                }
                element.SetAnimatorController(elementSkins[elementNumbers[element.Type]].SkinInfos[skin].animatorController);
                if(element.Type == SkinnableElementType.ToggleAnimator) {
                    // The toggle is looked up by element name and re-applied after the new
                    // animator controller has been set.
                    StartCoroutine(ToggleWithDelay(Singleton<SettingsController>.Instance.GetToggle(element.name)));
                }
            }
        }
        // Uses the first underbox entry that matches the skin.
        if(underboxSkinnableElement != null && underboxSkin != null && underboxSkin.Any(sk => sk.skin == skin)) {
            UnderboxInfo info = underboxSkin.First(sk => sk.skin == skin);
            underboxSkinnableElement.SetMesh(info.mesh);
            underboxSkinnableElement.SetMaterials(info.materials);
            underboxSkinnableElement.SetAnimatorController(info.animatorController);
            underboxSkinnableElement.transform.localScale = info.scale;
            underboxSkinnableElement.transform.localPosition = info.position;
        }
        foreach(var skinnableText in texts) {
            // Unlike elements, every text must have an entry for its type and this skin, or the
            // indexer throws KeyNotFoundException.
            TextInfo textInfo = textSkinsDictionary[skinnableText.type].TextInfos[skin];
            skinnableText.SetFont(textInfo.font, textInfo.color);
        }

        // Panel positions depend on the skin, so the rotator re-places them.
        Singleton<SettingsController>.Instance.Rotator.AdjustPanels();
    }

    public void SetMeshVisibility(bool value) {
        foreach(var element in elements) {
            if(element.Renderer != null) {
                // A renderer is shown only when value is true and the settings target is currently
                // visible.
                element.Renderer.enabled = (value && SettingsTrackingHandler.Instance.IsVisible);
            }
        }

        foreach(var text in texts) {
            if(text.GetComponent<Renderer>() != null) {
                text.GetComponent<Renderer>().enabled = (value && SettingsTrackingHandler.Instance.IsVisible);
            }
        }
    }

    private IEnumerator ToggleWithDelay(UIToggle3D toggle) {
        // Waits two frames, then calls Toggle with the toggle's current IsEnabled state.
        yield return null;
        yield return null;
        toggle.Toggle(toggle.IsEnabled);
    }
}
