/*
 * Repeats WeChatBuyGiftCardProc.WeChatTransfertAutoBack forever, about every three minutes,
 * ignoring any exception it throws.
 */
using System;
using System.Web;
using System.Threading;
using EVVONEX.Pub;


namespace BravaLia.Crm.AppServer {
    public class BackgroundProc{
        public void AutoRollBackTrans() {
            while (true) {
                DateTime t1 = DateTime.Now;
                try {
                    WeChatBuyGiftCardProc.WeChatTransfertAutoBack();//  '转增 返还
                } catch (Exception) {
                }
                DateTime t3 = DateTime.Now;
                // The sleep is shortened by the call's run time, so a 5000 ms call leads to a
                // 175000 ms sleep.
                int timeInterval = 180000 - MathUtils.Truncate((t3 - t1).TotalMilliseconds);
                // A call longer than 179000 ms gets a one-minute sleep instead of a tiny or
                // negative one.
                if (timeInterval < 1000) timeInterval = 1000 * 60;
                Thread.Sleep(timeInterval);
            }
        }

    }
}
