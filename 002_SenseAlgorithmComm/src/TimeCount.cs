using System.Diagnostics;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// A stopwatch that starts when it is made. GetTime gives the milliseconds since construction
    /// or the last Reset, without resetting.
    /// </summary>
    public class TimeCount
    {
        private long _start = Stopwatch.GetTimestamp();

        public void Reset()
        {
            _start = Stopwatch.GetTimestamp();
        }

        public double GetTime()
        {
            return Stopwatch.GetElapsedTime(_start).TotalMilliseconds;
        }
    }
}
