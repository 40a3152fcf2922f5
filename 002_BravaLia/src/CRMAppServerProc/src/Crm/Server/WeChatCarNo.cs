/*
 * Carries a vehicle plate number and a store id for a WeChat request; the constructor makes carNo
 * an empty string and storeId 1, so a store id that is never set reads as 1.
 */
using BravaLia.Pub;
using System.Data.Common;
using ZXing.QrCode;
using System.Drawing.Imaging;
using EVVONEX.Pub;
using System.Security.Cryptography;
using System.Resources;
using BravaLia.Pub;
using Newtonsoft.Json.Linq;
using BravaLia.Crm.AppRule;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;

namespace CRMAppServerProc.src.Crm.Server
{
    /// <summary>
    /// 微信车牌号对象
    /// </summary>
    public class WeChatCarNo
    {
        public string carNo { get; set; }

        public int storeId { get; set; }

        public WeChatCarNo() 
        {
            this.carNo = string.Empty;
            this.storeId = 1;
        }
    }
}
