/*
 * Two payload shapes for a fingerprint switch: a request carrying bj_finger and czid, and a
 * response carrying only bj_finger.
 */
using System.Data.Common;
using System.Web;
using EVVONEX.Pub;
using BravaLia.Pub;

namespace BravaLia.Crm.AppServer
{
    public class wechatfinger
    {
        public int bj_finger { get; set; }//(int) - 指纹标识0关闭1开启
        public int czid { get; set; }//(int) - 商户编号
    }

    public class wechatfingerresponse
    {
        public int bj_finger { get; set; }//(int) - 指纹标识0关闭1开启
    }
}
