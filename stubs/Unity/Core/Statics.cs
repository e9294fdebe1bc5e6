// Stand-in for UnityEngine.Time, Application, RuntimePlatform, Screen, AnimationCurve and UnityException.
using System;

namespace UnityEngine
{
    /// <summary>Frame timing, advanced by StandIn.Engine.Step from real elapsed time.</summary>
    public static class Time
    {
        internal static float s_DeltaTime;
        internal static float s_UnscaledDeltaTime;
        internal static float s_Time;
        internal static bool s_InFixedUpdate;
        internal static int s_FrameCount;
        /// <summary>Fixed steps run so far, counted up as each starts.</summary>
        internal static int s_FixedStepCount;

        /// <summary>Scaled seconds since the last frame; the fixed step inside FixedUpdate.</summary>
        public static float deltaTime => s_InFixedUpdate ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time => s_Time;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => s_FrameCount;
        public static float realtimeSinceStartup => (float)StandIn.Engine.s_Clock.Elapsed.TotalSeconds;
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public static class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isPlaying => true;
        public static string persistentDataPath => StandIn.Engine.DataPath;

        /// <summary>Asks the host to stop: sets StandIn.Engine.QuitRequested.</summary>
        public static void Quit() => StandIn.Engine.QuitRequested = true;
    }

    /// <summary>A fixed 1920x1080 screen.</summary>
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    /// <summary>A curve without keys: it evaluates to 0 everywhere, as an empty Unity curve does.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public float Evaluate(float time) => 0f;
    }

    public class UnityException : SystemException
    {
        public UnityException()
        {
        }

        public UnityException(string message) : base(message)
        {
        }
    }
}
