using System.Threading;

namespace SolteTra.LogicUnit
{
    /// <summary>
    /// 空闲计时: begin starts the countdown; when it runs out isRun goes false and monitor is
    /// invoked. stop cancels it.
    /// </summary>
    public class Calculagraph
    {
        public delegate void monitorValue();
        public static monitorValue monitor;
        public static bool isRun = false;
        /// <summary>
        /// 空闲时间 (ms)
        /// </summary>
        public static int idleTime = 60000;

        private static Timer timer;

        public static void begin()
        {
            isRun = true;
            timer = new Timer(state =>
            {
                isRun = false;
                if (monitor != null)
                    monitor();
            }, null, idleTime, Timeout.Infinite);
        }

        public static void stop()
        {
            if (timer != null)
                timer.Dispose();
            isRun = false;
        }
    }
}
