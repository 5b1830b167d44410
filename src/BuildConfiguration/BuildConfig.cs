/*
 * Compile-time constants giving the app's version string and its integer bundle version.
 */
namespace BuildConfiguration
{
    public static class BuildConfig
    {
        public const string VERSION = "1.04.21";
        public const int BUNDLE_VERSION = 9;
    }
}
