/*
 * Connects a parking vendor to IPark with four working calls: a bill query, a payment, a discount
 * and a free-space count. The rest throw NotImplementedException. Each call serializes its fields
 * to JSON and escapes it with UrlEncode into a data=... string. It builds an MD5 sign over
 * accessKeyID, commKey, data, timestamp and version, with accessKeySecret appended last. The same
 * parameters, with sign in place of the secret, form the query on apiurl plus a command name, and
 * the data string is also posted as the body. A reply code of 0 counts as success, and SetParkBase
 * must run before any call.
 */
using System;
using System.Linq;
using System.Text;

namespace ParkLib
{
    public class DLY : IPark
    {
        /// <summary>
        /// Holds the accessKeyID, commKey, version and accessKeySecret used by every call; set only
        /// by SetParkBase.
        /// </summary>
        private ParkBase _parkBase;
        /// <summary>
        /// Shared by all instances and recreated by ILog if null.
        /// </summary>
        private static BFLogFactory.LogWriter _log = new BFLogFactory.LogWriter("IParkYunTuo");
        public static BFLogFactory.LogWriter ILog
        {
            get
            {
                if (_log == null)
                {
                    _log = new BFLogFactory.LogWriter("IParkYunTuo");
                }
                return _log;
            }
        }
        void IPark.SetParkBase(ParkBase parkBase)
        {
            _parkBase = parkBase;
        }
        /// <summary>
        /// Queries the current bill for a plate with the findParkInfo command. It copies the times,
        /// the duration and four money values into BillInfo.Data.
        /// </summary>
        public bool GetBillInfo(ReqBillInfo reqBillInfo, out BillInfo billInfo, out string rMsg)
        {
            billInfo = new BillInfo();
            //请求接口实体
            FindParkInfoRes ParkInfoReq = new FindParkInfoRes();
            rMsg = String.Empty;
            string url = reqBillInfo.url;
            string Reqcommand = "findParkInfo";
            string timeStamp = Timestamp.GetTimeStamp();
            // Only the plate number is sent, and this JSON text becomes part of the signed string.
            string findparkcon = Newtonsoft.Json.JsonConvert.SerializeObject(new { plateNum = reqBillInfo.PlateNo });
            // The JSON is escaped character by character, and the escaped form, not the raw JSON,
            // is both signed and sent.
            string urlencode = "data=" + UrlEncode(findparkcon);
            // The sign input keeps the fixed key order accessKeyID, commKey, data, timestamp,
            // version and ends with the secret. Any change in order or spacing changes the sign.
            string signdata = "accessKeyID=" + _parkBase.accessKeyID + "&commKey=" + _parkBase.commKey + "&" + urlencode.Trim() + "&timestamp=" + timeStamp.Trim() + "&version=" + _parkBase.version + "&accessKeySecret=" + _parkBase.accesskeysecret;
            string singnStr = Md5.GetMD5(signdata.Trim(), "").ToLower();
            // The command name is appended straight to the base url, e.g. a url ending in "/"
            // gives ".../findParkInfo?...", so the url must end where the command belongs.
            string findparkconsd = reqBillInfo.url + Reqcommand + "?accessKeyID=" + _parkBase.accessKeyID + "&commKey=" + _parkBase.commKey + "&" + urlencode.Trim() + "&timestamp=" + timeStamp.Trim() + "&version=" + _parkBase.version + "&sign=" + singnStr.Trim();
            ILog.Info("停车场算费接口findParkInfo:\r\n" + "请求停车场数据url:\r\n" + findparkconsd + "\r\n" + "request：\r\n" + urlencode + "\r\n");
            string result = ParkBaseRequest.HttpPost(findparkconsd.Trim(), urlencode.Trim(), "");
            ILog.Info("停车场算费接口findParkInfo:\r\n" + "返回停车场数据：\r\n" + result + "\r\n");
            ParkInfoReq = Newtonsoft.Json.JsonConvert.DeserializeObject<FindParkInfoRes>(result);
            // ecode is copied into Code before the check, so callers also see the vendor code on
            // failure.
            billInfo.Code = ParkInfoReq.ecode;
            if (billInfo.Code == 0)
            {
                billInfo.Data = new BillInfo.PayInfooutitem();
                billInfo.Data.CarCode = ParkInfoReq.Data.plateNum;
                billInfo.Data.EnterTime = ParkInfoReq.Data.inTime;
                billInfo.Data.outTime = ParkInfoReq.Data.outTime;
                billInfo.Data.ParkingTime = ParkInfoReq.Data.parkTimeLong;
                rMsg = ParkInfoReq.msg;
                // chargeMoney, payOfMoney, saleMoney and money map to the fee, paid, discounted
                // and payable amounts.
                billInfo.Data.ParkingFee = ParkInfoReq.Data.chargeMoney;
                billInfo.Data.PaidValue = ParkInfoReq.Data.payOfMoney;
                billInfo.Data.DiscountedValue = ParkInfoReq.Data.saleMoney;
                billInfo.Data.ShouldPayValue = ParkInfoReq.Data.money;
                return true;
            }
            else
            {
                rMsg = ParkInfoReq.msg;
                return false;
            }
        }

        /// <summary>
        /// Sends the payment for a plate with the payOrder command. money and saleMoney are Amount
        /// and ReduceMoney as strings, and the vendor's orderNo is returned on success.
        /// </summary>
        public bool BillPay(PaymentInfo paymentInfo, out PayfinishInfo payfinishInfo, out string rMsg)
        {
            payfinishInfo = new PayfinishInfo();
            FindParkInfoRes ParkInfoReq = new FindParkInfoRes();
            rMsg = String.Empty;
            string url = paymentInfo.apiurl;
            string Reqcommand = "payOrder";
            string timeStamp = Timestamp.GetTimeStamp();
            string findparkcon = Newtonsoft.Json.JsonConvert.SerializeObject(new { money = paymentInfo.Amount.ToString(), plateNum = paymentInfo.PlateNo, saleMoney = paymentInfo.ReduceMoney.ToString() });
            //参数加入私钥用MD5进行签名
            string urlencode = "data=" + UrlEncode(findparkcon);
            string signdata = "accessKeyID=" + _parkBase.accessKeyID + "&commKey=" + _parkBase.commKey + "&" + urlencode.Trim() + "&timestamp=" + timeStamp.Trim() + "&version=" + _parkBase.version + "&accessKeySecret=" + _parkBase.accesskeysecret;
            string singnStr = Md5.GetMD5(signdata.Trim(), "").ToLower();
            string payOrderconsd = paymentInfo.apiurl + Reqcommand + "?accessKeyID=" + _parkBase.accessKeyID + "&commKey=" + _parkBase.commKey + "&" + urlencode.Trim() + "&timestamp=" + timeStamp.Trim() + "&version=" + _parkBase.version + "&sign=" + singnStr.Trim();
            ILog.Info("停车场算费接口findParkInfo:\r\n" + "请求停车场数据url:\r\n" + payOrderconsd + "\r\n" + "request：\r\n" + urlencode + "\r\n");
            string result = ParkBaseRequest.HttpPost(payOrderconsd.Trim(), urlencode.Trim(), "");
            ILog.Info("停车场算费接口findParkInfo:\r\n" + "返回停车场数据：\r\n" + result + "\r\n");
            ParkInfoReq = Newtonsoft.Json.JsonConvert.DeserializeObject<FindParkInfoRes>(result);
            // ecode 0 means success, and the order number is read only in that case.
            payfinishInfo.Code = ParkInfoReq.ecode;
            if (payfinishInfo.Code == 0)
            {
                payfinishInfo.orderNo = ParkInfoReq.Data.orderNo;
                rMsg = ParkInfoReq.msg;
                return true;
            }
            else
            {
                rMsg = ParkInfoReq.msg;
                return false;
            }
        }

        public bool GetBillInfo(PaymentInfo paymentInfo, out PayfinishInfo payfinishInfo, out string rMsg)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Escapes one character at a time with HttpUtility.UrlEncode and uppercases each escape,
        /// so '{' becomes %7B and a non-ASCII character becomes its UTF-8 bytes, e.g. three %XX
        /// groups for a common CJK character. A character whose encoding is one character long is
        /// kept as it is; this also keeps a space as a raw space, since a space encodes to '+'.
        /// </summary>
        public string UrlEncode(string str)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                var b = str[i];
                if (System.Web.HttpUtility.UrlEncode(b.ToString()).Length > 1)
                {
                    sb.Append(System.Web.HttpUtility.UrlEncode(b.ToString()).ToUpper());
                }
                else
                {
                    sb.Append(b);
                }
            }
            return (sb.ToString());
        }
        /// <summary>
        /// Applies a discount to a plate with the carSale command. DistType goes as saleType and
        /// ReduceMoney as saleValue, and the result is only the bool and rMsg.
        /// </summary>
        bool IPark.parkingFeeSale(PaymentInfo parkInfoReq, out string rMsg)
        {
            PayfinishInfo PayinfoRes = new PayfinishInfo();
            rMsg = String.Empty;
            string Reqcommand = "carSale";
            string timeStamp = Timestamp.GetTimeStamp();
            // All values are sent as strings, so saleType is the ToString text of DistType.
            string findparkcon = Newtonsoft.Json.JsonConvert.SerializeObject(new { plateNum = parkInfoReq.PlateNo, saleType = parkInfoReq.DistType.ToString(), saleValue = parkInfoReq.ReduceMoney.ToString() });
            //参数加入私钥用MD5进行签名
            string urlencode = "data=" + UrlEncode(findparkcon);
            string signdata = "accessKeyID=" + _parkBase.accessKeyID + "&commKey=" + _parkBase.commKey + "&" + urlencode.Trim() + "&timestamp=" + timeStamp.Trim() + "&version=" + _parkBase.version + "&accessKeySecret=" + _parkBase.accesskeysecret;
            string singnStr = Md5.GetMD5(signdata.Trim(), "").ToLower();
            string findparkconsd = parkInfoReq.apiurl + Reqcommand + "?accessKeyID=" + _parkBase.accessKeyID + "&commKey=" + _parkBase.commKey + "&" + urlencode.Trim() + "&timestamp=" + timeStamp.Trim() + "&version=" + _parkBase.version + "&sign=" + singnStr.Trim();
            ILog.Info("停车场打折接口carSale:\r\n" + "请求停车场数据url:\r\n" + findparkconsd + "\r\n" + "request：\r\n" + urlencode + "\r\n");
            string result = ParkBaseRequest.HttpPost(findparkconsd.Trim(), urlencode.Trim(), "");
            ILog.Info("停车场打折接口carSale:\r\n" + "返回停车场数据：\r\n" + result + "\r\n");
            PayfinishInfo PayfinResq = Newtonsoft.Json.JsonConvert.DeserializeObject<PayfinishInfo>(result);
            // This reply is parsed as PayfinishInfo and checked on Code, unlike the ecode field
            // the other calls read.
            if (PayfinResq.Code == 0)
            {
                rMsg = PayfinResq.Message;
                return true;
            }
            else
            {
                rMsg = PayfinResq.Message;
                return false;
            }

        }


        /// <summary>
        /// Asks for the free-space count with the findPunitInfo command and no payload. The data
        /// string is just "data=", so the sign input contains "&amp;data=&amp;".
        /// </summary>
        bool IPark.findPunitInfo(FindParkInfoReq findParkInfoReq, out FindParkInfoRes findPark, out string rMsg)
        {
            findPark = new FindParkInfoRes();
            rMsg = String.Empty;
            string url = findParkInfoReq.Url;
            string Reqcommand = "findPunitInfo";
            string timeStamp = Timestamp.GetTimeStamp();
            string findparkcon = "";
            //参数加入私钥用MD5进行签名
            string urlencode = "data=" + UrlEncode(findparkcon);
            string signdata = "accessKeyID=" + _parkBase.accessKeyID + "&commKey=" + _parkBase.commKey + "&" + urlencode.Trim() + "&timestamp=" + timeStamp.Trim() + "&version=" + _parkBase.version + "&accessKeySecret=" + _parkBase.accesskeysecret;
            string singnStr = Md5.GetMD5(signdata.Trim(), "").ToLower();
            string findparkconsd = findParkInfoReq.Url + Reqcommand + "?accessKeyID=" + _parkBase.accessKeyID + "&commKey=" + _parkBase.commKey + "&" + urlencode.Trim() + "&timestamp=" + timeStamp.Trim() + "&version=" + _parkBase.version + "&sign=" + singnStr.Trim();
            ILog.Info("停车场查询空车位接口findParkInfo:\r\n" + "请求停车场数据url:\r\n" + findparkconsd + "\r\n" + "request：\r\n" + urlencode + "\r\n");
            string result = ParkBaseRequest.HttpPost(findparkconsd.Trim(), urlencode.Trim(), "");
            ILog.Info("停车场查询空车位接口findParkInfo:\r\n" + "返回停车场数据：\r\n" + result + "\r\n");
            FindParkInfoRes ParkInfoRes = Newtonsoft.Json.JsonConvert.DeserializeObject<FindParkInfoRes>(result);
            findPark.ecode = ParkInfoRes.ecode;
            if (findPark.ecode == 0)
            {
                findPark.Data = new FindParkInfoRes.FindParkInfoResitem();
                // Only parkEmptyCount is copied from the reply.
                findPark.Data.parkEmptyCount = ParkInfoRes.Data.parkEmptyCount;
                rMsg = ParkInfoRes.msg;
                return true;
            }
            else
            {
                rMsg = ParkInfoRes.msg;
                return false;
            }
        }

        public bool QueryCharge(ReqQueryChargeBody reqCouponInfo, out ResQueryCharge responseInfo, out string rMsg)
        {
            throw new NotImplementedException();
        }

        public bool PayNote(PayNoteReqBody paramInfo, out PayNoteRes responinfo, out string rMsg)
        {
            throw new NotImplementedException();
        }


        public bool LoginToken(PaymentInfo paymentInfo, out JHTYParkInfoRes infoRes, out string rMsg)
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
    }
}
