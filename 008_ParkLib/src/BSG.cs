/*
 * Connects a parking vendor to IPark for two calls: a fee calculation with a free amount and free
 * minutes (QueryCharge) and a payment notice (PayNote). The rest throw NotImplementedException.
 * Both calls put their fields and the ParkBase secret into a SortedDictionary and sign it with
 * Signature. They then copy the fields and the sign into a request object and post it as "data="
 * followed by its JSON. Each call logs the URL, request and reply through the shared ILog writer
 * and treats reply Status 0 as success. SetParkBase must run first, since both calls read
 * _parkbase.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ParkLib
{
    public class BSG : IPark
    {
        private ParkBase _parkbase;
        /// <summary>
        /// Shared by all instances; ILog recreates it if it is ever null.
        /// </summary>
        private static BFLogFactory.LogWriter _log = new BFLogFactory.LogWriter("IPark");
        public static BFLogFactory.LogWriter ILog
        {
            get
            {
                if (_log == null)
                {
                    _log = new BFLogFactory.LogWriter("IPark");
                }
                return _log;
            }
        }
        public bool BillPay(PaymentInfo paymentInfo, out PayfinishInfo payfinishInfo, out string rMsg)
        {
            throw new NotImplementedException();
        }

        public bool GetBillInfo(ReqBillInfo reqBillInfo, out BillInfo billInfo, out string rMsg)
        {
            throw new NotImplementedException();
        }

        public bool ProcCoupon(ReqCouponInfo reqCouponInfo, out CouponResponse responseInfo, out string rMsg)
        {
            throw new NotImplementedException();
        }

        public bool GetBillInfo(PaymentInfo paymentInfo, out PayfinishInfo payfinishInfo, out string rMsg)
        {
            throw new NotImplementedException();
        }

        public bool QueryCouponList(QueryCouponsParmaInfo paramInfo, out List<QueryCouponInfo> couponList, out string rMsg)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Signs with the fixed business code DeductionAndCalTemp_001 and the SignType default of a
        /// new ReqQueryCharge.
        /// </summary>
        bool IPark.QueryCharge(ReqQueryChargeBody req, out ResQueryCharge responseInfo, out string rMsg)
        {
            responseInfo = new ResQueryCharge();
            ReqQueryCharge Reqquerycharment = new ReqQueryCharge();
            rMsg = String.Empty;
            string timeStamp = Timestamp.GetTimeStamp();
            //获取请求地址
            string url = req.Url;
            string testdata = "";
            // A SortedDictionary orders its keys with the default string comparer, so the order of
            // the Add calls below does not affect the signed text.
            SortedDictionary<string, string> sortedDic = new SortedDictionary<string, string>();
            sortedDic.Add("AccessCode", _parkbase.AccessCode);
            sortedDic.Add("BusinessCode", "DeductionAndCalTemp_001");
            sortedDic.Add("CompanyID", _parkbase.CompanyID);
            sortedDic.Add("FreeAmount", req.FreeAmount.ToString());
            sortedDic.Add("FreeMinutes", req.FreeMinutes.ToString());
            sortedDic.Add("ParkingID", _parkbase.ParkingID);
            sortedDic.Add("PlateNumber", req.PlateNumber);
            // The secret enters the sign input but is never copied to the request object, so it is
            // not sent.
            sortedDic.Add("Secretkey", _parkbase.Key);
            sortedDic.Add("SignType", Reqquerycharment.SignType);

            // Sign is computed from the dictionary alone, before the other fields are set, so any
            // field added to the request must also be added to sortedDic to be signed.
            Reqquerycharment.Sign = Signature(sortedDic);
            Reqquerycharment.AccessCode = _parkbase.AccessCode;
            Reqquerycharment.BusinessCode = "DeductionAndCalTemp_001";
            Reqquerycharment.CompanyID = _parkbase.CompanyID;
            Reqquerycharment.FreeAmount = req.FreeAmount;
            Reqquerycharment.FreeMinutes = req.FreeMinutes;
            Reqquerycharment.ParkingID = _parkbase.ParkingID;
            Reqquerycharment.PlateNumber = req.PlateNumber;
            // The body is form-style text, "data=" plus the JSON of the request, posted with an
            // empty content-type argument.
            testdata = "data=" + JsonHelper.JsonSerializer(Reqquerycharment);
            ILog.Info("停车场算费接口DeductionAndCalTemp_001:\r\n" + "请求停车场数据url:\r\n" + url + "\r\n" + "request：\r\n" + testdata + "\r\n");
            string testresult = ParkBaseRequest.HttpPost(url, testdata, "");
            ILog.Info("停车场算费接口DeductionAndCalTemp_001:\r\n" + "返回停车场数据：\r\n" + testresult + "\r\n");
            ResQueryCharge feeResp = Newtonsoft.Json.JsonConvert.DeserializeObject<ResQueryCharge>(testresult);
            responseInfo.Status = feeResp.Status;
            // On success, responseInfo is replaced by the whole parsed reply; on failure it holds
            // only Status.
            if (responseInfo.Status == 0)
            {
                responseInfo = feeResp;
                rMsg = feeResp.Message;
                return true;
            }
            else
            {
                rMsg = feeResp.Message;
                return false;
            }

        }


        bool IPark.PayNote(PayNoteReqBody req, out PayNoteRes responinfo, out string rMsg)
        {
            responinfo = new PayNoteRes();
            // BusinessCode and SignType come from the defaults of a new BSG1.PayNoteReq and are
            // never reassigned, so the values signed are the values sent.
            BSG1.PayNoteReq reqnote = new BSG1.PayNoteReq();
            rMsg = String.Empty;
            string timeStamp = Timestamp.GetTimeStamp();
            //获取请求地址
            string url = req.Url;
            string data = "";
            SortedDictionary<string, string> sortedDic = new SortedDictionary<string, string>();
            sortedDic.Add("AccessCode", _parkbase.AccessCode);
            sortedDic.Add("BusinessCode", reqnote.BusinessCode);
            sortedDic.Add("CompanyID", _parkbase.CompanyID);
            // Numeric fields are signed as their ToString text, so the sign depends on how Amount,
            // DeductionAmount and PayWay format.
            sortedDic.Add("Amount", req.Amount.ToString());
            sortedDic.Add("DeductionAmount", req.DeductionAmount.ToString());
            sortedDic.Add("ParkingID", _parkbase.ParkingID);
            sortedDic.Add("OnLineOrderID", req.OnLineOrderID);
            sortedDic.Add("OrderID", req.OrderID);
            sortedDic.Add("SignType", reqnote.SignType);
            sortedDic.Add("PayTime", req.PayTime);
            sortedDic.Add("PayWay", req.PayWay.ToString());
            sortedDic.Add("Secretkey", _parkbase.Key);

            reqnote.Sign = Signature(sortedDic);
            reqnote.AccessCode = _parkbase.AccessCode;
            reqnote.CompanyID = _parkbase.CompanyID;
            reqnote.ParkingID = _parkbase.ParkingID;
            reqnote.Amount = req.Amount;
            reqnote.DeductionAmount = req.DeductionAmount;
            reqnote.OnLineOrderID = req.OnLineOrderID;
            reqnote.OrderID = req.OrderID;
            reqnote.PayWay = req.PayWay;
            reqnote.PayTime = req.PayTime;

            data = "data=" + JsonHelper.JsonSerializer(reqnote);
            ILog.Info("停车场通知接口DeductionAndPayTemp_001:\r\n" + "请求停车场数据url:\r\n" + url + "\r\n" + "request：\r\n" + data + "\r\n");
            string result = ParkBaseRequest.HttpPost(url, data, "");
            ILog.Info("停车场通知接口DeductionAndPayTemp_001:\r\n" + "返回停车场数据：\r\n" + result + "\r\n");
            PayNoteRes payResq = Newtonsoft.Json.JsonConvert.DeserializeObject<PayNoteRes>(result);
            responinfo.Status = payResq.Status;
            // Follows the same rule as QueryCharge: Status 0 returns the whole parsed reply, and
            // anything else returns only its Status and Message.
            if (payResq.Status == 0)
            {
                responinfo = payResq;
                rMsg = payResq.Message;
                return true;
            }
            else
            {
                rMsg = payResq.Message;
                return false;
            }
        }
        /// <summary>
        /// Joins key=value pairs with '&amp;' in the dictionary's sorted order, hashes the UTF-8
        /// bytes with SHA-1 and returns 40 lowercase hex characters. For {AccessCode: A1,
        /// CompanyID: C1}, the hashed text is "AccessCode=A1&amp;CompanyID=C1". Values are not
        /// escaped, and TrimEnd also strips any '&amp;' that the last value itself ends with.
        /// </summary>
        public static string Signature(SortedDictionary<string, string> dic)
        {
            // 拼接参数
            var sb = new StringBuilder();
            foreach (var key in dic.Keys)
            {
                sb.AppendFormat("{0}={1}&", key, dic[key]);
            }
            string toSign = sb.ToString().TrimEnd('&');
            var provider = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            var buffer = provider.ComputeHash(System.Text.Encoding.UTF8.GetBytes(toSign));
            string signature = BitConverter.ToString(buffer).Replace("-", "").ToLower();

            return signature;
        }

        /// <summary>
        /// Stores the configuration that supplies AccessCode, CompanyID, ParkingID and Key.
        /// </summary>
        void IPark.SetParkBase(ParkBase parkBase)
        {
            _parkbase = parkBase;
        }

        public bool parkingFeeSale(PaymentInfo parkInfoReq, out string rMsg)
        {
            throw new NotImplementedException();
        }


        public bool findPunitInfo(FindParkInfoReq findParkInfoReq, out FindParkInfoRes findPark, out string rMsg)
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
