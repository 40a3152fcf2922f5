using BravaLia.Pub;
using System.Data.Common;
using ZXing.QrCode;
using System.Drawing.Imaging;
using EVVONEX.Pub;
using EVVONEX.PaymentMode.BLL;
using EVVONEX.PaymentMode.Model;
using EVVONEX.PaymentMode;
using System.Security.Cryptography;
using System.Resources;
using BravaLia.Crm.AppServer.Utils;
using BravaLia.Cache;
using BravaLia.Pub;
using Newtonsoft.Json.Linq;
using BravaLia.Crm.AppRule;
using BravaLia.Crm.AppServer.PromRuleSearcher;
using EVVONEX.MachineLearning;
using BravaLia.MemberCard.Model;
using System.Net.Http;
using System.Web.Http;
using System.Net.Http.Headers;
using EVVONEX.ParkSystem;
using EVVONEX.ParkSystem.Model;
using EVVONEX.ParkSystem.BLL;
using EVVONEX.Note.Message;
using ParkDataLib.Model.Import;
using BillTrans.Distribution.PKModel;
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
