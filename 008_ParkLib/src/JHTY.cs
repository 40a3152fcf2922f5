/*
 * Implements IPark for a parking operator whose API takes each call as a GET on paymentInfo.apiurl
 * with query parameters. LoginToken sends cid, usr and psw from the ParkBase given to SetParkBase
 * and returns a token. parkingFeeSale, BillPay and PayNote then each build a JSON envelope p
 * holding serviceId, requestType DATA and an attributes object. They sign it as the upper-case MD5
 * of p followed by signKey, and send cid, tn (the token), sn (the signature), v=2 and p. Replies
 * are read as JHTYParkInfo, where resultCode 0 means success.
 */
namespace ParkLib
{
    using BFLogFactory;
    using Newtonsoft.Json;
    using System;

    public class JHTY : IPark
    {
        /// <summary>
        /// Supplies cid, usr and psw. It is null until IPark.SetParkBase runs, and every request
        /// method reads _parkBase.cid.
        /// </summary>
        private ParkBase _parkBase;
        /// <summary>
        /// Shared by all instances and read through ILog, which recreates it if it is null.
        /// </summary>
        private static LogWriter _log = new LogWriter("IPark");

        /// <summary>
        /// Asks the operator to apply a discount under 3c.order.discount for the plate, with
        /// couponType taken from PlateType and couponValue from ReduceMoney. Returns true when
        /// resultCode is 0, and rMsg carries the operator's message in both outcomes.
        /// </summary>
        public bool parkingFeeSale(PaymentInfo paymentInfo, out string rMsg)
        {
            PayfinishInfo payfinishInfo = new PayfinishInfo();
            JHTYParkInfo info = new JHTYParkInfo();
            rMsg = string.Empty;
            string url = paymentInfo.apiurl;
            string serviceId = "3c.order.discount";
            string timeStamp = Timestamp.GetTimeStamp();
            string token = paymentInfo.token;
            string attributes = "";
            // The attributes JSON is built by concatenation, so its key order and spacing are
            // exactly the text that is signed below.
            attributes = "{\"businesserCode\":\"" + paymentInfo.businesserCode + "\",\"parkCode\":\"" + paymentInfo.ParkCode + "\",\"orderType\":\"VNP\",\"carNo\":\"" + paymentInfo.PlateNo + "\",\"couponType\":\"" + paymentInfo.PlateType + "\",\"couponValue\":\"" + paymentInfo.ReduceMoney.ToString() + "\"}";
            string s = Json.JsonRegex(attributes);
            // p2 is both the signed text and the p parameter, so the signature is computed over
            // this exact string.
            string p2 = "{\"serviceId\":\"" + serviceId + "\",\"requestType\":\"DATA\",\"attributes\":" + attributes + "}";
            string key = paymentInfo.signKey;
            string sign = p2 + key;
            // The signature is the MD5 of the envelope with signKey appended, upper-cased. For
            // example, p2 "{...}" with key K hashes "{...}K".
            string p5 = Md5.MD5Encrypt(sign).ToUpper();
            // v is fixed at 2, and p2 is appended to the query text as it stands.
            string requestUrl = url + "?cid=" + this._parkBase.cid + "&tn=" + paymentInfo.token + "&sn=" + p5 + "&v=" + 2.ToString() + "&p=" + p2;
            ILog.Info("停车场车费打折接口parkingFeeSale:\r\n请求停车场数据url:\r\n" + url + "\r\nrequest：\r\n" + requestUrl + "\r\n");
            string data = ParkBaseRequest.GetRequestData(requestUrl, "json");
            ILog.Info("停车场车费打折接口parkingFeeSale:\r\n返回停车场数据：\r\n" + data + "\r\n");
            // If data is empty, DeserializeObject returns null and the next line throws
            // NullReferenceException.
            info = Newtonsoft.Json.JsonConvert.DeserializeObject<JHTYParkInfo>(data);
            payfinishInfo.Code = info.resultCode;
            if (payfinishInfo.Code == 0)
            {
                rMsg = info.message;
                return true;
            }
            rMsg = info.message;
            return false;
        }

        /// <summary>
        /// Logs in with cid, usr and psw from _parkBase passed as query parameters. On resultCode 0
        /// it returns the token that later calls send as tn through PaymentInfo.token. On failure,
        /// infoRes holds only resultCode and rMsg holds the operator's message.
        /// </summary>
        bool IPark.LoginToken(PaymentInfo paymentInfo, out JHTYParkInfoRes infoRes, out string rMsg)
        {
            infoRes = new JHTYParkInfoRes();
            rMsg = string.Empty;
            string url = paymentInfo.apiurl;
            string requestUrl = url + "?cid=" + this._parkBase.cid + "&usr=" + this._parkBase.usr + "&psw=" + this._parkBase.psw;
            // Builds the same URL with the password masked, so that only this copy reaches the
            // log.
            string logUrl = url + "?cid=" + this._parkBase.cid + "&usr=" + this._parkBase.usr + "&psw=******";
            ILog.Info("停车场登录接口LoginToken:\r\n请求停车场数据url:\r\n" + url + "\r\nrequest：\r\n" + logUrl + "\r\n");
            string data = ParkBaseRequest.GetRequestData(requestUrl, "json");
            ILog.Info("停车场登录接口LoginToken:\r\n返回停车场数据：\r\n" + data + "\r\n");
            JHTYParkInfoRes res = Newtonsoft.Json.JsonConvert.DeserializeObject<JHTYParkInfoRes>(data);
            infoRes.resultCode = res.resultCode;
            if (infoRes.resultCode == 0)
            {
                infoRes.token = res.token;
                return true;
            }
            else
            {
                rMsg = res.message;
                return false;
            }
        }

        /// <summary>
        /// Creates an order for the plate under 3c.pay.createorderbycarno and copies the fee
        /// details of the first data item into payfinishInfo. Fees pass through as the doubles
        /// received, with no scaling, whereas KETUO divides by 100.
        /// </summary>
        bool IPark.BillPay(PaymentInfo paymentInfo, out PayfinishInfo payfinishInfo, out string rMsg)
        {
            payfinishInfo = new PayfinishInfo();
            JHTYParkInfo info = new JHTYParkInfo();
            rMsg = string.Empty;
            string url = paymentInfo.apiurl;
            string serviceId = "3c.pay.createorderbycarno";
            string timeStamp = Timestamp.GetTimeStamp();
            string token = paymentInfo.token;
            string attributes = "";
            // Coupon fields are sent only when PlateType is non-null. Otherwise the attributes
            // carry just businesserCode, parkCode, orderType and carNo.
            if (paymentInfo.PlateType != null)
            {
                attributes = "{\"businesserCode\":\"" + paymentInfo.businesserCode + "\",\"parkCode\":\"" + paymentInfo.ParkCode + "\",\"orderType\":\"VNP\",\"carNo\":\"" + paymentInfo.PlateNo + "\",\"couponType\":\"" + paymentInfo.PlateType + "\",\"couponValue\":\"" + paymentInfo.ReduceMoney.ToString() + "\"}";
            }
            else
            {
                attributes = "{\"businesserCode\":\"" + paymentInfo.businesserCode + "\",\"parkCode\":\"" + paymentInfo.ParkCode + "\",\"orderType\":\"VNP\",\"carNo\":\"" + paymentInfo.PlateNo + "\"}";
            }
            string s = Json.JsonRegex(attributes);
            string p2 = "{\"serviceId\":\"" + serviceId + "\",\"requestType\":\"DATA\",\"attributes\":" + attributes + "}";
            string key = paymentInfo.signKey;
            string sign = p2 + key;
            string p5 = Md5.MD5Encrypt(sign).ToUpper();
            string requestUrl = url + "?cid=" + this._parkBase.cid + "&tn=" + paymentInfo.token + "&sn=" + p5 + "&v=" + 2.ToString() + "&p=" + p2;
            ILog.Info("停车场算费接口findParkInfo:\r\n请求停车场数据url:\r\n" + url + "\r\nrequest：\r\n" + requestUrl + "\r\n");
            string data = ParkBaseRequest.GetRequestData(requestUrl, "json");
            ILog.Info("停车场算费接口findParkInfo:\r\n返回停车场数据：\r\n" + data + "\r\n");
            info = Newtonsoft.Json.JsonConvert.DeserializeObject<JHTYParkInfo>(data);
            JHTYParkInfoRes item = new JHTYParkInfoRes();
            payfinishInfo.Code = info.resultCode;
            // On success the reply must hold at least one data item, because an empty dataItems
            // list makes index 0 throw ArgumentOutOfRangeException.
            if (payfinishInfo.Code == 0)
            {
                item = info.dataItems[0].attributes;
                payfinishInfo.serviceId = item.serviceId;
                payfinishInfo.cardNo = item.cardNo;
                payfinishInfo.startTime = item.startTime;
                payfinishInfo.serviceTime = item.serviceTime;
                payfinishInfo.createTime = item.createTime;
                payfinishInfo.endTime = item.endTime;
                payfinishInfo.serviceFee = item.serviceFee;
                payfinishInfo.deductFee = item.deductFee;
                payfinishInfo.discountFee = item.discountFee;
                payfinishInfo.totalFee = item.totalFee;
                payfinishInfo.validTimeLen = item.validTimeLen;
                payfinishInfo.freeMinute = item.freeMinute;
                payfinishInfo.orderNo = item.orderNo;
                payfinishInfo.retCode = item.retCode;
                // Joins message and retmsg with no separator. A null in either is treated as empty
                // by string concatenation.
                rMsg = item.message + item.retmsg;
                return true;
            }
            else
            {
                rMsg = info.message;
                return false;
            }
        }

        /// <summary>
        /// Must run before any request method, since each of them reads _parkBase.cid.
        /// </summary>
        void IPark.SetParkBase(ParkBase parkBase)
        {
            this._parkBase = parkBase;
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

        public bool GetBillInfo(PaymentInfo paymentInfo, out PayfinishInfo payfinishInfo, out string rMsg)
        {
            throw new NotImplementedException();
        }

        public bool GetBillInfo(ReqBillInfo reqBillInfo, out BillInfo billInfo, out string rMsg)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Tells the operator under "3c.pay.notify" that its order OrderID is paid, in the same
        /// signed form as BillPay. Status and Message are the operator's resultCode and message;
        /// success is resultCode == 0.
        /// </summary>
        public bool PayNote(PayNoteReqBody paramInfo, out PayNoteRes responinfo, out string rMsg)
        {
            responinfo = new PayNoteRes();
            string serviceId = "3c.pay.notify";
            string attributes = "{\"orderNo\":\"" + paramInfo.OrderID + "\"}";
            string p2 = "{\"serviceId\":\"" + serviceId + "\",\"requestType\":\"DATA\",\"attributes\":" + attributes + "}";
            string p5 = Md5.MD5Encrypt(p2 + paramInfo.signKey).ToUpper();
            string requestUrl = paramInfo.apiurl + "?cid=" + this._parkBase.cid + "&tn=" + paramInfo.token + "&sn=" + p5 + "&v=" + 2.ToString() + "&p=" + p2;
            ILog.Info("停车场支付通知接口PayNote:\r\n请求停车场数据url:\r\n" + paramInfo.apiurl + "\r\nrequest：\r\n" + requestUrl + "\r\n");
            string data = ParkBaseRequest.GetRequestData(requestUrl, "json");
            ILog.Info("停车场支付通知接口PayNote:\r\n返回停车场数据：\r\n" + data + "\r\n");
            JHTYParkInfo info = Newtonsoft.Json.JsonConvert.DeserializeObject<JHTYParkInfo>(data);
            // Status, Message and rMsg are set before the result check, so callers see the
            // operator's code and message on failure too.
            responinfo.Status = info.resultCode;
            responinfo.Message = info.message;
            rMsg = info.message;
            return info.resultCode == 0;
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

        public bool findPunitInfo(FindParkInfoReq findParkInfoReq, out FindParkInfoRes findPark, out string rMsg)
        {
            throw new NotImplementedException();
        }
    }
}
