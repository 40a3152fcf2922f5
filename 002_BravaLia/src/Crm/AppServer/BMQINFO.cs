/*
 * Plain data holder with no logic: an int id, two DateTime values, a double amount, an int count
 * and cxid.
 */
using System;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 包月信息
    /// </summary>
    public class BMQINFO
    {
        public int bmqid { get; set; }
        public DateTime bmqksrq { get; set; }
        public DateTime bmqjsrq { get; set; }
        public double bmqje { get; set; }
        public int bmqsl { get; set; }
        public int cxid { get; set; }
    }
}
