/*
 * Implements IPark for a second operator whose API takes JSON POSTs to paths under the request's
 * base URL. Each call fills a request object and signs it as the upper-case MD5 of
 * GetSignStr.getSignStr(param) plus "&" plus the appSecret from the ParkBase given to SetParkBase.
 * appId and key are set only after signing, so they still hold their defaults when the sign string
 * is built. The reply is read as KETUOParkInfoRes, where resCode 0 means success, and its data
 * string is deserialized again into the call's own type. Money is sent as integer cents and read
 * back divided by 100.
 */
namespace ParkLib
{
    using BFLogFactory;
    using Newtonsoft.Json;
    using ParkLib.ketuo;
    using System;

    public class KETUO : IPark
    {
        /// <summary>
        /// Supplies appid and appSecret, and must be set through SetParkBase before any request.
        /// </summary>
        private ParkBase _parkBase;
        private static LogWriter _log = new LogWriter("IPark");

        void IPark.SetParkBase(ParkBase parkBase)
        {
            this._parkBase = parkBase;
        }

        /// <summary>
        /// Queries the status of orderNo through GetOrderStatus and returns true only when resCode
        /// is 0 and the data's status is 1. findPark receives only ecode. rMsg holds the operator's
        /// message on a non-zero resCode, and otherwise whatever getSignStr left in it.
        /// </summary>
        public bool findPunitInfo(FindParkInfoReq findParkInfoReq, out FindParkInfoRes findPark, out string rMsg)
        {
            findPark = new FindParkInfoRes();
            KETUOFindParkInfoReq param = new KETUOFindParkInfoReq();
            rMsg = string.Empty;
            string url = findParkInfoReq.Url + "api/wec/GetOrderStatus";
            string timeStamp = TimestampMill.GetTimeStamp();
            // parkId is parsed from tradeNo. Convert.ToInt32 returns 0 for null and throws
            // FormatException for non-numeric text.
            param.parkId = Convert.ToInt32(findParkInfoReq.tradeNo);
            param.serviceCode = "getOrderStatus";
            param.ts = timeStamp;
            param.reqId = OrderHelper.GetSerialNumber();
            param.orderNo = findParkInfoReq.orderNo;
            // getSignStr assigns rMsg here, and the success paths return it unchanged.
            string signKey = Md5.MD5Encrypt(GetSignStr.getSignStr(param, out rMsg) + "&" + this._parkBase.appSecret).ToUpper();
            param.appId = this._parkBase.appid;
            param.key = signKey;
            string strjson = JsonConvert.SerializeObject(param);
            ILog.Info("停车场算费接口getOrderStatus:\r\n请求停车场数据url:\r\n" + url + "\r\nrequest：\r\n" + strjson + "\r\n");
            string data = ParkBaseRequest.HttpPost_KETUO(url, strjson, "json");
            ILog.Info("停车场算费接口getOrderStatus:\r\n返回停车场数据：\r\n" + data + "\r\n");
            KETUOParkInfoRes res = JsonConvert.DeserializeObject<KETUOParkInfoRes>(data);
            findPark.ecode = res.resCode;
            if (findPark.ecode == 0)
            {
                // res.data is a JSON string nested inside the reply, so it needs a second
                // deserialization.
                PunitInfoData info = JsonConvert.DeserializeObject<PunitInfoData>(res.data);
                // Any status other than 1 returns false, with rMsg left as getSignStr set it.
                if (info.status != 1)
                {
                    return false;
                }
                return true;
            }
            else
            {
                rMsg = res.resMsg;
                return false;
            }
        }

        /// <summary>
        /// Fetches the current fee for a plate through GetParkingPaymentInfo and maps the reply
        /// into payfinishInfo, converting amounts from cents. On failure only retCode is set, and
        /// rMsg carries resMsg.
        /// </summary>
        public bool GetBillInfo(PaymentInfo paymentInfo, out PayfinishInfo payfinishInfo, out string rMsg)
        {
            payfinishInfo = new PayfinishInfo();
            KETUOParkInfoReq param = new KETUOParkInfoReq();
            rMsg = string.Empty;
            string url = paymentInfo.apiurl + "api/wec/GetParkingPaymentInfo";
            string timeStamp = TimestampMill.GetTimeStamp();
            param.parkId = Convert.ToInt32(paymentInfo.ParkCode);
            param.serviceCode = "getParkingPaymentInfo";
            param.ts = timeStamp;
            param.reqId = OrderHelper.GetSerialNumber();
            param.plateNo = paymentInfo.PlateNo;
            // Zero free time and zero free money are sent, so this query requests no reduction.
            param.freeTime = 0;
            param.freeMoney = 0;
            string signKey = Md5.MD5Encrypt(GetSignStr.getSignStr(param, out rMsg) + "&" + this._parkBase.appSecret).ToUpper();
            param.appId = this._parkBase.appid;
            param.key = signKey;
            string strjson = JsonConvert.SerializeObject(param);
            ILog.Info("停车场算费接口findParkInfo:\r\n请求停车场数据url:\r\n" + url + "\r\nrequest：\r\n" + strjson + "\r\n");
            string data = ParkBaseRequest.HttpPost_KETUO(url, strjson, "json");
            ILog.Info("停车场算费接口findParkInfo:\r\n返回停车场数据：\r\n" + data + "\r\n");
            KETUOParkInfoRes res = JsonConvert.DeserializeObject<KETUOParkInfoRes>(data);
            payfinishInfo.retCode = res.resCode;
            if (payfinishInfo.retCode == 0)
            {
                KETUOParkInfoData info = JsonConvert.DeserializeObject<KETUOParkInfoData>(res.data);
                payfinishInfo.serviceId = info.trafficId;
                payfinishInfo.cardNo = info.plateNo;
                payfinishInfo.startTime = info.entryTime;
                // serviceTime is elapsedTime times 60, written as text: elapsedTime 95 gives
                // "5700". validTimeLen below keeps the raw elapsedTime.
                payfinishInfo.serviceTime = (info.elapsedTime * 60).ToString();
                payfinishInfo.createTime = info.payTime;
                // Amounts arrive in cents and are divided by 100 as doubles, so totalAmount 1250
                // gives 12.5.
                payfinishInfo.serviceFee = info.totalAmount / 100d;
                payfinishInfo.discountFee = info.deductionAmount / 100d;
                payfinishInfo.totalFee = info.payable / 100d;
                payfinishInfo.validTimeLen = info.elapsedTime;
                payfinishInfo.freeMinute = info.delayTime;
                payfinishInfo.orderNo = info.orderNo;
                return true;
            }
            else
            {
                rMsg = res.resMsg;
                return false;
            }
        }

        /// <summary>
        /// Reports a payment for OrderId through PayParkingFee, sending amounts as integer cents,
        /// and on success copies the trip fields back. retCode and Message are set before the
        /// check, so they describe failures too.
        /// </summary>
        public bool BillPay(PaymentInfo paramInfo, out PayfinishInfo payfinishInfo, out string rMsg)
        {
            KETUOPayNoteReq param = new KETUOPayNoteReq();
            rMsg = string.Empty;
            string url = paramInfo.apiurl + "api/wec/PayParkingFee";
            string timeStamp = TimestampMill.GetTimeStamp();
            payfinishInfo = new PayfinishInfo();
            param.parkId = Convert.ToInt32(paramInfo.ParkCode);
            param.serviceCode = "payParkingFee";
            param.ts = timeStamp;
            // payTime is the local clock at send time, in yyyy-MM-dd HH:mm:ss format.
            param.payTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            param.reqId = OrderHelper.GetSerialNumber();
            param.orderNo = paramInfo.OrderId;
            param.payType = 4;
            param.payMethod = 4;
            // Convert.ToInt32 on a double rounds to the nearest integer, with halves going to the
            // even one. For example, Amount 0.125 gives 12.5, which is sent as 12.
            param.payableAmount = Convert.ToInt32(paramInfo.Amount * 100d);
            param.amount = Convert.ToInt32(paramInfo.PayAmount * 100d);
            param.freeTime = paramInfo.ReduceTime;
            param.freeMoney = Convert.ToInt32(paramInfo.ReduceMoney * 100d);
            param.freeDetail = paramInfo.couponList;

            string signKey = Md5.MD5Encrypt(GetSignStr.getSignStr(param, out rMsg) + "&" + this._parkBase.appSecret).ToUpper();
            param.appId = this._parkBase.appid;
            param.key = signKey;
            string strjson = JsonConvert.SerializeObject(param);
            ILog.Info("停车场算费接口BillPay:\r\n请求停车场数据url:\r\n" + url + "\r\nrequest：\r\n" + strjson + "\r\n");
            string data = ParkBaseRequest.HttpPost_KETUO(url, strjson, "json");
            ILog.Info("停车场算费接口BillPay:\r\n返回停车场数据：\r\n" + data + "\r\n");
            KETUOParkInfoRes res = JsonConvert.DeserializeObject<KETUOParkInfoRes>(data);
            payfinishInfo.retCode = res.resCode;
            payfinishInfo.Message = res.resMsg;
            if (payfinishInfo.retCode == 0)
            {
                KETUOParkInfoData info = JsonConvert.DeserializeObject<KETUOParkInfoData>(res.data);
                payfinishInfo.serviceId = info.trafficId;
                payfinishInfo.cardNo = info.plateNo;
                payfinishInfo.startTime = info.entryTime;
                // Only trip fields are copied, so the fee fields of payfinishInfo stay at their
                // defaults.
                payfinishInfo.serviceTime = (info.elapsedTime * 60).ToString();
                payfinishInfo.createTime = info.payTime;
                return true;
            }
            else
            {
                rMsg = res.resMsg;
                return false;
            }
        }

        /// <summary>
        /// Lazy accessor over the static _log, which the field initializer already sets.
        /// </summary>
        public static LogWriter ILog
        {
            get
            {
                if (_log == null)
                {
                    _log = new LogWriter("IPark");
                }
                return _log;
            }
        }

        public bool GetBillInfo(ReqBillInfo reqBillInfo, out BillInfo billInfo, out string rMsg)
        {
            throw new NotImplementedException();
        }

        public bool LoginToken(PaymentInfo paymentInfo, out JHTYParkInfoRes infoRes, out string rMsg)
        {
            throw new NotImplementedException();
        }

        public bool PayNote(PayNoteReqBody paramInfo, out PayNoteRes responinfo, out string rMsg)
        {
            throw new NotImplementedException();
        }

        public bool QueryCharge(ReqQueryChargeBody reqCouponInfo, out ResQueryCharge responseInfo, out string rMsg)
        {
            throw new NotImplementedException();
        }

        public bool UnlicensedCarsIn(ReqBillInfo reqBillInfo, out BillInfo billInfo, out string rMsg)
        {
            throw new NotImplementedException();
        }

        public bool UnlicensedCarsOut(ReqBillInfo reqBillInfo, out BillInfo billInfo, out string rMsg)
        {
            throw new NotImplementedException();
        }

        public bool parkingFeeSale(PaymentInfo parkInfoReq, out string rMsg)
        {
            throw new NotImplementedException();
        }
    }
}
