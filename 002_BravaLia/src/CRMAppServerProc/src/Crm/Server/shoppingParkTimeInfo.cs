/*
 * Holds the figures for parking time earned by shopping, from the amount spent and the spend per
 * hour to the deductible amount, the deductible hours and the granted hours. It has only public
 * fields, all starting at 0, and no logic.
 */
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

namespace CRMAppServerProc.src.Crm.Server
{
    /// <summary>
    /// 购物可抵的时长，当前消费所得时长，已抵扣的时长
    /// </summary>
    public class shoppingParkTimeInfo
    {
        public double currSaleMoney = 0;  //消费金额
        public double saleMoneyOfHour = 0; //消费可抵时长标准
        public double limitDeduParkTime = 0; //可抵金额
        public double canDeduParkTime = 0; //可抵时长
        public double shoppingParkTime = 0; //购物赠送时长
    }
}
