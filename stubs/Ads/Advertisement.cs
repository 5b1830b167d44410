// Stands in for Unity Ads (UnityEngine.Advertisements): shows nothing and reports the result the host chose for the next ad.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>
        /// Host-facing: how the next ad ends. Finished (watched) by default; `ad skip` sets
        /// Skipped. It goes back to Finished once an ad has used it.
        /// </summary>
        public static ShowResult NextResult { get; set; } = ShowResult.Finished;

        /// <summary>
        /// The stand-in has an ad ready for every placement.
        /// </summary>
        public static bool IsReady(string placementId)
        {
            return true;
        }

        /// <summary>
        /// Shows nothing: takes NextResult (resetting it to Finished), prints it and reports it to
        /// the callback at once.
        /// </summary>
        public static void Show(string placementId, ShowOptions showOptions)
        {
            ShowResult result = NextResult;
            NextResult = ShowResult.Finished;

            Debug.Log("[Ads stand-in] ad '" + placementId + "' shown, result: " + result);

            if (showOptions != null && showOptions.resultCallback != null)
            {
                showOptions.resultCallback(result);
            }
        }
    }
}
