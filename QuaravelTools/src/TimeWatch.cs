/*
 * Wraps a Stopwatch under a name. Instances made with allocate are kept in a static list for the
 * life of the process, while ones built with the constructor are not. start and stop accumulate
 * elapsed time across runs until reset clears it.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Quaravel.Tools
{
    public class TimeWatch
    {
        private static List<TimeWatch> m_Timewatches = new List<TimeWatch>();

        public static TimeWatch allocate(string name)
        {
            TimeWatch timer = new TimeWatch(name);
            m_Timewatches.Add(timer);
            return timer;
        }

        public static void writeReport(string filename)
        {
        }

        private string m_Name;
        private Stopwatch m_Watch = new Stopwatch();
        public TimeWatch(string name)
        {
            m_Name = name;
        }

        public void reset()
        {
            m_Watch.Reset();
        }

        public void start()
        {
            m_Watch.Start();
        }

        public void stop()
        {
            m_Watch.Stop();
        }
    }
}
