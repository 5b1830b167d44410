// Stand-in for Unity's Time: game time advanced by the host at a fixed step (not the wall clock), so runs repeat.
namespace UnityEngine
{
    public static class Time
    {
        public static float time => (float)EngineCore.s_Time;

        public static float deltaTime => EngineHost.FrameTime;
    }
}
