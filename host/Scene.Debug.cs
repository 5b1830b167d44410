using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The debug tools on the screen: DebugUI's panel of buttons with the log viewer it opens, the
    /// button that hides and shows that panel, DebugLabel and FPSCounter. DebugController shows them
    /// only in a debug build. The scene is the released game's, so they stay hidden: the panel
    /// clears the saved data and skips the trial timers, which would let a player pass the shop's
    /// trial and block times.
    /// </summary>
    public partial class Scene
    {
        /// <summary>
        /// A developer's build, whose DebugController shows the debug tools. Only tests set it.
        /// </summary>
        public static bool DebugBuild;

        private void BuildDebug()
        {
            var debug = Child(canvas, "Debug");
            var reporter = Child(debug, "Reporter").AddComponent<Reporter>();

            var panel = Child(debug, "DebugPanel");
            var ads = ScreenButton(panel, "AdsButton", "Disable Ads");
            var debugUI = Add<DebugUI>(panel, "adsButtonText", ads.GetComponentInChildren<Text>(true), "reporter", reporter);
            ads.onClick.AddListener(debugUI.OnChangeAdsClick);
            ScreenButton(panel, "ClearDataButton", "Clear data", debugUI.OnClearDataClick);
            ScreenButton(panel, "AdFinishedButton", "Ad finished", debugUI.OnAdCloseClick);
            ScreenButton(panel, "SkipTimersButton", "Skip timers", debugUI.OnSkipTimerClick);
            ScreenButton(panel, "ShowLogButton", "Show log", debugUI.OnShowLogsClick);
            ScreenButton(panel, "Size150Button", "150%", debugUI.MakeSize150);
            ScreenButton(panel, "Size40Button", "40%", debugUI.MakeSize40);
            var toggle = ScreenButton(debug, "DebugButton", "Debug", debugUI.OnSwitchUIVisibilityClick);

            var label = ScreenText(debug, "DebugLabel");
            Add<DebugLabel>(label.gameObject, "showVersion", true, "showNetworkStatus", true, "showIfIsServer", true,
                "showConnectionState", true, "showConnectionVersion", true);
            var fps = ScreenText(debug, "FPSCounter");
            Add<FPSCounter>(fps.gameObject, "text", fps);

            Add<DebugController>(debug, "enableDebug", DebugBuild, "enableSpectators", false,
                "debugObjects", new[] { panel, toggle.gameObject, label.gameObject, fps.gameObject });
        }
    }
}
