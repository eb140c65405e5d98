/*
 * Limits reports to one per second. Tick returns 0 until the stopwatch, started in the
 * constructor, reaches 1000 ms. It then returns the elapsed milliseconds and restarts.
 */
using System.Diagnostics;

namespace WelroRa.URIResource
{
    /// <summary>
    /// 心跳时钟: 每隔一秒报告一次经过的毫秒数
    /// </summary>
    public class HeartTick
    {
        Stopwatch stopwatch;

        /// <summary>
        /// 构造并开始计时
        /// </summary>
        public HeartTick()
        {
            this.stopwatch = Stopwatch.StartNew();
        }

        /// <summary>
        /// 距上次报告已满一秒时返回经过的毫秒数并重新计时, 否则返回 0
        /// </summary>
        public long Tick
        {
            get {
                long elapsed = this.stopwatch.ElapsedMilliseconds;
                if (elapsed < 1000) return 0;
                // Restarting drops any overshoot: a read at 1350 ms returns 1350, and the next
                // interval counts from zero.
                this.stopwatch.Restart();
                return elapsed;
            }
        }
    }
}
