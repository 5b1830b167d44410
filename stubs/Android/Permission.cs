// Stand-in for Unity's UnityEngine.Android.Permission: answers as a phone whose user has not granted the permission; a request prints what was asked.
namespace UnityEngine.Android
{
    public static class Permission
    {
        public const string Microphone = "android.permission.RECORD_AUDIO";

        public static bool HasUserAuthorizedPermission(string permission)
        {
            return false;
        }

        public static void RequestUserPermission(string permission)
        {
            Debug.Log("Android: request permission " + permission);
        }
    }
}
