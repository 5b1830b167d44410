// Stand-in for Vuforia's CameraDevice: the phone's camera; it runs from the start, and a focus request prints what was asked.
using UnityEngine;

namespace Vuforia
{
    public class CameraDevice
    {
        public enum FocusMode
        {
            FOCUS_MODE_NORMAL,
            FOCUS_MODE_TRIGGERAUTO
        }

        private static readonly CameraDevice instance = new CameraDevice();
        private bool running = true;

        public static CameraDevice Instance
        {
            get { return instance; }
        }

        public bool IsActive()
        {
            return running;
        }

        public bool SetFocusMode(FocusMode mode)
        {
            Debug.Log("Camera: focus mode " + mode);
            return true;
        }

        /// <summary>Host-facing: the camera starts again (after an ad, say).</summary>
        public bool Start()
        {
            running = true;
            return true;
        }

        /// <summary>Host-facing: the camera stops, as while another app holds it.</summary>
        public bool Stop()
        {
            running = false;
            return true;
        }
    }
}
