/*
 * Stand-in for the Unity engine (not rebuilt here): the waits a coroutine yields and the frame
 * time, one frame at 60 frames a second.
 */
namespace UnityEngine
{
    public class WaitForSeconds
    {
        public readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public class WaitForSecondsRealtime
    {
        public readonly float Seconds;

        public WaitForSecondsRealtime(float seconds)
        {
            Seconds = seconds;
        }
    }

    public static class Time
    {
        public static float deltaTime
        {
            get { return 1f / 60f; }
        }

        public static float unscaledDeltaTime
        {
            get { return 1f / 60f; }
        }
    }
}
