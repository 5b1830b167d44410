/*
 * Gives the settings box and the three cards' grabbers their per-theme looks.
 * BuildSkinnableSettings first tags what it finds under settingsBox with SkinnableElement or
 * SkinnableText: button meshes, switch parts, shop images, underbox halves and texts. It then
 * builds one entry per theme in BOX_SKINS for each element type, each text type and the underbox,
 * using placeholder meshes, materials, fonts and controllers named after type and look, and hands
 * them all to a SkinnableSettings on the box. It reads settingsBox and rotatorObject, so it must
 * run after BuildSettingsBox. BuildSkinnableGrabbers fills a SkinnableGrabber on each card's
 * grabber the same way.
 */
using System.Collections.Generic;

using TMPro;

using UnityEngine;

namespace Host
{
    /// <summary>
    /// The settings box's and the cards' grabbers' looks per theme: SkinnableSettings with a
    /// SkinnableElement on each button, switch, image and underbox half and a SkinnableText on
    /// each text, and a SkinnableGrabber on each card.
    /// </summary>
    public partial class Scene
    {
        /// <summary>The themes the box has a look of its own for; Magic and None take Default's.</summary>
        private static readonly Skin[] BOX_SKINS = { Skin.Default, Skin.Flat, Skin.Holographic, Skin.Medieval, Skin.Clocks };

        private void BuildSkinnableSettings()
        {
            // Each element type with the number of materials each look gets; ToggleAnimator gets
            // none and no mesh, only an animator controller.
            var elements = new Dictionary<SkinnableElementType, int>
            {
                { SkinnableElementType.Button, 1 }, { SkinnableElementType.Toggle, 3 }, { SkinnableElementType.ToggleBase, 3 },
                { SkinnableElementType.Image, 1 }, { SkinnableElementType.Underbox, 1 }, { SkinnableElementType.ToggleAnimator, 0 }
            };
            foreach (UIButton3D button in settingsBox.GetComponentsInChildren<UIButton3D>(true))
            {
                // GetComponentInChildren checks the button first, then its children in order, so
                // it finds the mesh child made before the label; the TextMeshPro check keeps a
                // label's renderer from being taken as the button's art.
                var mesh = button.GetComponentInChildren<MeshRenderer>(true);
                if (mesh != null && mesh.GetComponent<TextMeshPro>() == null)
                    Add<SkinnableElement>(mesh.gameObject, "type", SkinnableElementType.Button);
            }
            foreach (UIToggle3D toggle in settingsBox.GetComponentsInChildren<UIToggle3D>(true))
            {
                Add<SkinnableElement>(Get<Renderer>(toggle, "ToggleRenderer").gameObject, "type", SkinnableElementType.Toggle);
                Add<SkinnableElement>(Get<Renderer>(toggle, "BaseRenderer").gameObject, "type", SkinnableElementType.ToggleBase);
                // The switch's own object holds its Animator, so that object is the ToggleAnimator
                // element.
                Add<SkinnableElement>(toggle.gameObject, "type", SkinnableElementType.ToggleAnimator);
            }
            foreach (ShopItem item in settingsBox.GetComponentsInChildren<ShopItem>(true))
                Add<SkinnableElement>(Get<Renderer>(item, "image").gameObject, "type", SkinnableElementType.Image);
            var underbox = Get<GameObject>(rotatorObject.GetComponent<SettingsPanelRotator>(), "underbox");
            foreach (Transform half in underbox.transform)
                Add<SkinnableElement>(half.gameObject, "type", SkinnableElementType.Underbox);
            // Any text under a button, including the label under its mesh, is button text; every
            // other text, switch labels and panel labels among them, is panel text.
            var buttonTexts = new HashSet<TextMeshPro>();
            foreach (UIButton3D button in settingsBox.GetComponentsInChildren<UIButton3D>(true))
                buttonTexts.UnionWith(button.GetComponentsInChildren<TextMeshPro>(true));
            foreach (TextMeshPro text in settingsBox.GetComponentsInChildren<TextMeshPro>(true))
                Add<SkinnableText>(text.gameObject, "type", buttonTexts.Contains(text) ? SkinnableTextType.ButtonText : SkinnableTextType.PanelText);

            var elementSkins = new List<ElementSkinInfo>();
            foreach (var element in elements)
            {
                var infos = new List<SkinInfo>();
                foreach (Skin skin in BOX_SKINS)
                {
                    // A name is the type plus the look. Button in Flat gives ButtonDefault with
                    // material ButtonDefault0, and Toggle in Holographic gives ToggleHolographic0
                    // to ToggleHolographic2. Flat and Clocks keep entries of their own that carry
                    // Default's names.
                    string look = element.Key + LookName(skin);
                    var materials = new Material[element.Value];
                    for (int i = 0; i < materials.Length; i++)
                        materials[i] = new Material(look + i);
                    infos.Add(new SkinInfo
                    {
                        skin = skin, mesh = element.Value == 0 ? null : BlankMesh(look, BUTTON_SIZE), materials = materials,
                        animatorController = element.Key == SkinnableElementType.ToggleAnimator ? ToggleController(look) : null
                    });
                }
                var info = new ElementSkinInfo { type = element.Key };
                Set(info, "skinInfos", infos.ToArray());
                elementSkins.Add(info);
            }

            var textSkins = new List<TextSkinInfo>();
            foreach (SkinnableTextType type in new[] { SkinnableTextType.PanelText, SkinnableTextType.ButtonText, SkinnableTextType.NumberText, SkinnableTextType.OnWhiteBackgroundText })
            {
                var infos = new List<TextInfo>();
                foreach (Skin skin in BOX_SKINS)
                {
                    // Holographic and Medieval texts get colours of their own and every other
                    // theme white. The font is a new asset that only carries a name, such as
                    // PanelTextMedieval. NumberText and OnWhiteBackgroundText get entries too,
                    // though nothing here tags a text with those types.
                    var color = skin == Skin.Holographic ? new Color32(80, 230, 255, 255) : skin == Skin.Medieval ? new Color32(230, 200, 130, 255) : new Color32(255, 255, 255, 255);
                    infos.Add(new TextInfo { skin = skin, font = new TMP_FontAsset { name = type + LookName(skin) }, color = color });
                }
                var info = new TextSkinInfo { type = type };
                Set(info, "textInfos", infos.ToArray());
                textSkins.Add(info);
            }

            var underboxSkins = new List<UnderboxInfo>();
            foreach (Skin skin in BOX_SKINS)
            {
                // The underbox keeps its current local position in every theme and takes no
                // materials; only Medieval scales it, by 1.15.
                underboxSkins.Add(new UnderboxInfo
                {
                    skin = skin, position = underbox.transform.localPosition, materials = new Material[0],
                    scale = skin == Skin.Medieval ? ONE * 1.15f : ONE
                });
            }
            // The underbox object itself gets an Underbox element too, apart from its halves, and
            // SkinnableSettings is given it as underboxSkinnableElement.
            var underboxElement = Add<SkinnableElement>(underbox, "type", SkinnableElementType.Underbox);

            // The frame starts hidden and is the only entry in holographicObjects.
            var holographicFrame = Child(settingsBox, "HolographicFrame");
            Art(holographicFrame, new Vector3(0.45f, 0.01f, 0.4f));
            holographicFrame.SetActive(false);

            // Unlike the grabbers, the box is listed among the scene's skinnables.
            skinnables.Add(settingsBox);
            Add<SkinnableSettings>(settingsBox, "elementSkins", elementSkins.ToArray(), "underboxSkin", underboxSkins.ToArray(),
                "underboxSkinnableElement", underboxElement, "textSkins", textSkins.ToArray(),
                "holographicObjects", new[] { holographicFrame },
                "notInPanelButSkinnable", new SkinnableElement[0], "notInPanelButSkinnableText", new SkinnableText[0]);
        }

        /// <summary>
        /// The magnet and the arrow of each card's grabber; a SkinnableGrabber joins SkinsController
        /// by itself, so it is not among the scene's skinnables.
        /// </summary>
        private void BuildSkinnableGrabbers()
        {
            foreach (string card in new[] { "PlayerCard", "RemotePlayerCard", "RemoteSparePlayerCard" })
            {
                // Each card needs a DefaultGrabber with a Magnet and an Arrow somewhere below it;
                // if one is missing, Descendant returns null and the next use of it throws.
                var grabber = Descendant(Root(card), "DefaultGrabber");
                var magnet = Descendant(grabber, "Magnet");
                var arrow = Descendant(grabber, "Arrow");
                // Fields go as name-value pairs: first the card's current renderers and mesh
                // filters, then, for each of classic, medieval and holo, a mesh and one material
                // for the arrow and the magnet, such as classicArrowMesh with a mesh named
                // Arrowclassic.
                var fields = new List<object>
                {
                    "arrowRenderer", arrow.GetComponent<Renderer>(), "magnetRenderer", magnet.GetComponent<Renderer>(),
                    "arrowMesh", arrow.GetComponent<MeshFilter>(), "magnetMesh", magnet.GetComponent<MeshFilter>()
                };
                foreach (string look in new[] { "classic", "medieval", "holo" })
                {
                    fields.AddRange(new object[]
                    {
                        look + "ArrowMesh", BlankMesh("Arrow" + look, new Vector3(0.02f, 0.02f, 0.02f)),
                        look + "ArrowMaterials", new[] { new Material("Arrow" + look) },
                        look + "MagnetMesh", BlankMesh("Magnet" + look, new Vector3(0.02f, 0.02f, 0.02f)),
                        look + "MagnetMaterials", new[] { new Material("Magnet" + look) }
                    });
                }
                Add<SkinnableGrabber>(grabber, fields.ToArray());
            }
        }

        private static string LookName(Skin skin)
        {
            // Clocks and Flat reuse Default's names; every other theme uses its own name.
            return skin == Skin.Clocks || skin == Skin.Flat ? Skin.Default.ToString() : skin.ToString();
        }

        /// <summary>
        /// A switch's animator in one look: Off, and On while IsOn is set.
        /// </summary>
        private static PlaceholderAnimatorController ToggleController(string look)
        {
            // Same states and IsOn transitions as Toggle3D's controller, only named Toggle plus
            // the look, for example ToggleToggleAnimatorHolographic.
            var controller = Controller("Toggle" + look, "Off");
            controller.AddState("On", 0.2f, true);
            controller.AddBool("IsOn", true, "On");
            controller.AddBool("IsOn", false, "Off");
            return controller;
        }

        private static GameObject Descendant(GameObject parent, string name)
        {
            // Depth-first: each child is compared and then its whole subtree searched before the
            // next sibling, so the first match in that order wins. The parent itself is never
            // compared, and null comes back when nothing matches.
            foreach (Transform child in parent.transform)
            {
                if (child.gameObject.name == name)
                    return child.gameObject;
                var found = Descendant(child.gameObject, name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
