namespace Sybetra.Interface
{
    /// <summary>
    /// A timer that counts up to an interval. A struct, so a field of this type can be used
    /// without being created first.
    /// </summary>
    public struct TimerValues
    {
        public float Timer;
        public float Interval;
    }
}
