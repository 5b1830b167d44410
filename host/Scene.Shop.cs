using System.Linq;

using TMPro;

using UnityEngine;

namespace Host
{
    /// <summary>
    /// The shop panel: a shop item for each theme on two sides, the side switch and the buy-all buttons.
    /// </summary>
    public partial class Scene
    {
        private GameObject shopPanel;

        private CustomPanel BuildShopPanel()
        {
            var panel = Panel<ShopPanel>("ShopPanel", PanelType.Shop);
            var go = panel.gameObject;
            shopPanel = go;
            var pages = Root("ShopPages");
            var firstSide = Child(pages, "FirstShopSide");
            var secondSide = Child(pages, "SecondShopSide");
            ShopItem(firstSide, Skin.Default, true, 0);
            ShopItem(firstSide, Skin.Magic, false, 1);
            ShopItem(firstSide, Skin.Holographic, false, 2);
            ShopItem(secondSide, Skin.Medieval, false, 0);
            ShopItem(secondSide, Skin.Clocks, false, 1);
            var firstBuyAll = Button3D<UIButton3D>(firstSide, "FirstSideBuyAllButton", 0, 3, null, panel.OnBuyAllButtonPressed);
            var secondBuyAll = Button3D<UIButton3D>(secondSide, "SecondSideBuyAllButton", 0, 3, null, panel.OnBuyAllButtonPressed);
            Button3D<UIButton3D>(firstSide, "FirstSideNextButton", 3, 3, null, panel.OnSwitchSideButtonPressed).SetLabelText("MORE");
            Button3D<UIButton3D>(secondSide, "SecondSideNextButton", 3, 3, null, panel.OnSwitchSideButtonPressed).SetLabelText("MORE");
            Button3D<UIButton3D>(go, "ShopBackButton", 3, -1, StringKey.BACK, panel.ClosePanel);
            Set(panel, "shopButton", controls.ContainsKey("ShopButton") ? controls["ShopButton"].GetComponent<UIButton3D>() : null,
                "firstShopSide", firstSide, "secondShopSide", secondSide,
                "firstShopSideBuyAllButton", firstBuyAll, "secondShopSideBuyAllButton", secondBuyAll);
            return panel;
        }

        /// <summary>
        /// The pages go under the shop panel once their items have woken, as in the editor's scene.
        /// </summary>
        private void JoinShopPages()
        {
            foreach (Transform page in Root("ShopPages").transform.Cast<Transform>().ToArray())
                page.SetParent(shopPanel.transform, false);
        }

        /// <summary>
        /// One theme: its name, preview, trial time, and Buy, Equip and Watch Ad buttons in a row;
        /// a free theme has only its name and Equip.
        /// </summary>
        private void ShopItem(GameObject side, Skin skin, bool isFree, int row)
        {
            var go = Child(side, skin + "Item");
            string prefix = skin.ToString();
            var image = Child(go, prefix + "Image", GridPosition(0, row));
            var imageRenderer = Art(image);
            var nameText = Label(go, prefix + "Name", skin.ToString());
            var item = go.AddComponent<ShopItem>();
            if (isFree)
            {
                Button3D<UIButton3D>(go, prefix + "EquipButton", 2, row, StringKey.EQUIP, item.OnEquipClick);
                Set(item, "isFree", true, "skin", skin, "image", imageRenderer);
                return;
            }
            var timerText = Label(go, prefix + "Timer");
            var buy = Button3D<UIButton3D>(go, prefix + "BuyButton", 1, row, null, item.OnBuyClick);
            var equip = Button3D<UIButton3D>(go, prefix + "EquipButton", 2, row, StringKey.EQUIP, item.OnEquipClick);
            var tryButton = Button3D<UIButton3D>(go, prefix + "WatchAdButton", 3, row, StringKey.WATCH_AD, item.OnWatchAdClick);
            Set(item, "isFree", isFree, "skin", skin, "image", imageRenderer, "previewTexture", new Texture2D(),
                "buyButton", buy, "equipButton", equip, "tryButton", tryButton, "timerText", timerText, "nameText", nameText);
        }
    }

    internal static class ButtonLabels
    {
        /// <summary>
        /// A fixed label for a button whose text no StringKey names.
        /// </summary>
        public static UIButton3D SetLabelText(this UIButton3D button, string text)
        {
            button.GetComponentInChildren<TextMeshPro>(true).text = text;
            return button;
        }
    }
}
