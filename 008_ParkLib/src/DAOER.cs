/*
 * Connects payment to a parking system over signed HTTP: GetBillInfo sends a plate number by GET
 * and maps the fee reply into BillInfo, and BillPay posts the paid and discounted amounts as a
 * form body and maps the reply into PayfinishInfo. Both take a Unix-seconds timestamp, pass their
 * fields to makeSign, and only then append signature and t, so those two never enter the signed
 * text. makeSign relies on wordsHasChines and MD5Encrypt. SetParkBase must run first, because both
 * requests read the appKey of the stored ParkBase.
 */
using ParkLib;
using ParkLib.DR;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Web;


namespace ParkLib
{
    public class DAOER : IPark
    {
     
        /// <summary>
        /// Log writer shared by all instances; the getter builds a new one named IParkDr only if
        /// the static field is null, otherwise it returns the one made by the field initializer.
        /// </summary>
        public static BFLogFactory.LogWriter ILog
        {
            get
            {
                if (_log == null)
                {
                    _log = new BFLogFactory.LogWriter("IParkDr");
                }
                return _log;
            }
        }
        static BFLogFactory.LogWriter _log = new BFLogFactory.LogWriter("IParkDr");

        /// <summary>
        /// Settings stored by SetParkBase; its appKey is the signing key for both requests, and it
        /// stays null until SetParkBase runs.
        /// </summary>
        private ParkBase _parkbase;

        /// <summary>
        /// 优惠后通知道尔停车场系统已经支付成功
        /// </summary>
        /// <param name="paymentInfo"></param>
        /// <returns></returns>
        bool IPark.BillPay(PaymentInfo paymentInfo, out PayfinishInfo payfinishInfo, out string rMsg)
        {
            payfinishInfo = new PayfinishInfo();
            rMsg = string.Empty;
            // Fields are keyed by the names the remote system expects: amounts go through
            // ToString, times use yyyy-MM-dd HH:mm:ss, and operator is a fixed 1. Insertion order
            // does not affect the signature because makeSign sorts the keys, so paymentTnx,
            // purchaseAmount, paymentType is signed as paymentTnx, paymentType, purchaseAmount.
            Dictionary<string, object> body = new Dictionary<string, object>();
            body.Add("amount", paymentInfo.Amount.ToString());
            body.Add("carNo", paymentInfo.PlateNo);
            body.Add("chargeDuration", paymentInfo.chargeDuration);
            body.Add("couponAmount", paymentInfo.ReduceMoney.ToString());
            body.Add("entryTime", paymentInfo.StartTime.ToString("yyyy-MM-dd HH:mm:ss"));
            body.Add("operator", "1");
            body.Add("payTime", paymentInfo.EndTime.ToString("yyyy-MM-dd HH:mm:ss"));
            body.Add("paymentTnx", paymentInfo.OrderId);
            body.Add("purchaseAmount", paymentInfo.PayAmount.ToString());
            body.Add("paymentType", paymentInfo.PayType);
            DateTime dateTime = DateTime.Now;
            dateTime = dateTime.ToUniversalTime();
            // Seconds since 1970-01-01 UTC, found by dividing the tick difference by 10,000,000
            // ticks per second and truncating, so a moment 1.9 s after the epoch gives 1.
            long timestamp = (dateTime.Ticks - new DateTime(1970, 1, 1).Ticks) / 10000000;
            string requestUrl = paymentInfo.apiurl;
            string signatureKey = _parkbase.appKey;
            string signature = makeSign(requestUrl, body, timestamp, signatureKey);
            body.Add("signature", signature);
            body.Add("t",timestamp.ToString());

            // ParseQueryString on an empty string returns a collection whose ToString emits
            // URL-encoded key=value pairs joined by &, and that text becomes the POST body.
            NameValueCollection nameValue = HttpUtility.ParseQueryString(string.Empty);
            foreach (var item in body.Keys)
            {
                nameValue.Add(item, body[item].ToString());
            }
            var data = ParkBaseRequest.HttpPost(paymentInfo.apiurl, nameValue.ToString(), "json");
            // A null or blank reply becomes an error message, and the check below then returns
            // false with Code 0 before any JSON parsing.
            if (string.IsNullOrWhiteSpace(data)) rMsg = "empty response";
            ILog.Info("BillPay-POST", requestUrl, "requestData", body, "responData", data, "rMsg", rMsg);
            if (!string.IsNullOrEmpty(rMsg))
            {
                payfinishInfo = new PayfinishInfo();
                payfinishInfo.Code = 0;
                payfinishInfo.status = false;
                payfinishInfo.Message = rMsg;
                return false;
            }
            PAYOUT info = Newtonsoft.Json.JsonConvert.DeserializeObject<PAYOUT>(data);
            // Only head.status 1 counts as paid and reports Code 10000; any other status reports
            // Code 0 and passes head.message back through rMsg.
            payfinishInfo.status = info.head.status == 1 ? true : false;
            if (payfinishInfo.status)
            {
                payfinishInfo.Code = 10000;
                return true;
            }
            else
            {
                payfinishInfo.Code = 0;
                rMsg = info.head.message;
                return false;
            }
        }

        /// <summary>
        /// 去往道尔查询停车费
        /// </summary>
        /// <param name="reqBillInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        bool IPark.GetBillInfo(ReqBillInfo reqBillInfo, out BillInfo billInfo, out string rMsg)
        {
            billInfo = new BillInfo();
            rMsg = string.Empty;
            DateTime dateTime = DateTime.Now;
            dateTime = dateTime.ToUniversalTime();
            long timestamp = (dateTime.Ticks - new DateTime(1970, 1, 1).Ticks) / 10000000;
            string requestUrl = reqBillInfo.url;
            Dictionary<string, object> JsonData = new Dictionary<string, object>();
            JsonData.Add("carNo", reqBillInfo.PlateNo);
            string signatureKey = _parkbase.appKey;
            string signature = makeSign(requestUrl, JsonData, timestamp, signatureKey);
            List<string> signatureList = new List<string>();
            // carNo is the only field, so the final URL has the form
            // base?carNo=value&signature=...&t=....
            foreach (var item in JsonData.Keys)
            {
                signatureList.Add(string.Format("{0}={1}", item, JsonData[item].ToString()));
            }
            signatureList.Add("signature=" + signature);
            signatureList.Add("t=" + timestamp);
            var result = string.Empty;
            requestUrl = string.Format("{0}?{1}", requestUrl, string.Join("&", signatureList));
            result = ParkBaseRequest.GetRequestData(requestUrl, "json");
            if (string.IsNullOrWhiteSpace(result)) rMsg = "empty response";
            ILog.Info("GetBillInfo-GET", requestUrl, "requestData", string.Join("&", signatureList), "responData", result, "rMsg", rMsg);
            // On an empty reply only status is set to false; Code keeps its default and no Data is
            // created.
            if (!string.IsNullOrEmpty(rMsg))
            {
                billInfo.status = false;
                return false;
            }
            CFOUT parkBill_ReqDto = JsonConvert.DeserializeObject<CFOUT>(result);
            // Status 1 fills Data and returns head.message in rMsg even on success; any other
            // status leaves Data unset and sets Code 0.
            billInfo.status = (parkBill_ReqDto.head.status == 1 ? true : false);
            if (billInfo.status)
            {
                 billInfo.Code = 10000;
                billInfo.Data = new BillInfo.PayInfooutitem();
                billInfo.Data.CarCode = parkBill_ReqDto.body.carNo;
                billInfo.Data.cardNo = parkBill_ReqDto.body.cardNo;
                billInfo.Data.cardId = parkBill_ReqDto.body.cardId;
                billInfo.Data.EnterTime = Convert.ToDateTime(parkBill_ReqDto.body.entryTime);
                billInfo.Data.ChargeTime = Convert.ToDateTime(parkBill_ReqDto.body.chargeTime);
                billInfo.Data.OutFlg =parkBill_ReqDto.body.paymentType.ToString();//离场标志 	1：已经可以离场了 /3：仍然还有金额没有交纳； /4：线上已缴费且在免费时间范围内 /5：线上已缴费且不在免费时间范围内
                billInfo.Data.chargeDuration = parkBill_ReqDto.body.chargeDuration.ToString();
                // chargeDuration is multiplied by 60, so a duration of 90 gives a ParkingTime of
                // 5400.
                billInfo.Data.ParkingTime = parkBill_ReqDto.body.chargeDuration * 60;
                billInfo.Data.ParkingFee = Convert.ToDouble(parkBill_ReqDto.body.amount);
                billInfo.Data.DiscountedValue = Convert.ToDouble(parkBill_ReqDto.body.discountAmount);
                // The amount still due is the fee minus the discount, for example 20 - 5 = 15.
                billInfo.Data.ShouldPayValue = billInfo.Data.ParkingFee - billInfo.Data.DiscountedValue;
                billInfo.Data.ParkCode = reqBillInfo.ParkCode;
                rMsg = parkBill_ReqDto.head.message;
                return true;
            }
            else
            {
                billInfo.Code = 0;
                rMsg = parkBill_ReqDto.head.message;
                return false;
            }
        }

        /// <summary>
        /// Not supported; every call throws NotSupportedException.
        /// </summary>
        public bool GetBillInfo(PaymentInfo paymentInfo, out PayfinishInfo payfinishInfo, out string rMsg)
        {
            throw new NotSupportedException();
        }

        void IPark.SetParkBase(ParkBase parkBase)
        {
            _parkbase = parkBase;
        }

        /// <summary>
        /// 签名
        /// </summary>
        /// <param name="requestUrl"></param>
        /// <param name="JsonData"></param>
        /// <param name="timestamp"></param>
        /// <param name="signatureKey"></param>
        /// <returns></returns>
        public string makeSign(string requestUrl, Dictionary<string, object> JsonData, long timestamp, string signatureKey)
        {
            // Signs the text url?k1=v1&k2=v2@#timestamp@#key and returns its uppercase MD5 hex.
            // Keys are sorted ordinally, so uppercase sorts before lowercase and no culture rules
            // apply. For url U, {carNo: A1}, timestamp 100 and key K, the text is
            // U?carNo=A1@#100@#K; a null dictionary gives U?@#100@#K.
            string signatureComputed = string.Empty;
            List<string> request = new List<string>();
            if (JsonData != null)
            {
                var s = JsonData.Keys.ToArray();
                Array.Sort(s, string.CompareOrdinal);
                var valueString = string.Empty;
                foreach (var key in s)
                {
                    valueString = JsonData[key].ToString();
                    // Values that contain a CJK ideograph are path-encoded and then uppercased,
                    // which uppercases the escape hex digits and any Latin letters in the value.
                    // Other values are only path-encoded.
                    if (wordsHasChines(valueString))
                    {
                        valueString = HttpUtility.UrlPathEncode(valueString).ToUpper();
                    }
                    else
                    {
                        valueString = HttpUtility.UrlPathEncode(valueString);
                    }
                    request.Add(string.Format("{0}={1}", key, valueString));
                }
            }
            requestUrl = string.Format("{0}?{1}", requestUrl, string.Join("&", request));
            string sigPar = string.Format("{0}@#{1}@#{2}", requestUrl, timestamp, signatureKey);
            signatureComputed = MD5Encrypt(sigPar);
            return signatureComputed;
        }
        /// <summary>
        /// 验证是否存在汉字
        /// </summary>
        /// <param name="words"></param>
        /// <returns></returns>
        public bool wordsHasChines(string words)
        {
            // Null or empty gives false. Otherwise each character is tested alone against U+4E00
            // to U+9FA5, and the first match returns true; characters outside that range, such as
            // full-width punctuation, never match.
            if (string.IsNullOrEmpty(words))
            {
                return false;
            }
            var charArr = words.ToArray();
            for (int i = 0; i < words.Length; i++)
            {
                System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("^[\u4e00-\u9fa5]$");
                if (re.IsMatch(words[i].ToString()))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 32位MD5方法
        /// </summary>
        /// <param name="strText"></param>
        /// <returns></returns>
        public string MD5Encrypt(string strText)
        {
            string MD5Pwd = "";
            try
            {
                // The UTF-8 bytes are hashed, and each of the 16 digest bytes is written as two
                // hex digits, padded so 0x0A becomes 0a. The 32-character result is uppercased.
                // Any exception makes the method return an empty string.
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] buffer = Encoding.UTF8.GetBytes(strText);
                buffer = md5.ComputeHash(buffer);
                md5.Clear();
                string result = "";
                for (int i = 0; i < buffer.Length; i++)
                {
                    result += Convert.ToString(buffer[i], 16).PadLeft(2, '0');
                }
                string str_md5_out = result.PadLeft(32, '0');
                return str_md5_out.ToUpper();
            }
            catch (Exception ex)
            {
                MD5Pwd = ex.Message;
            }
            return "";
        }

        /// <summary>
        /// This member and all below it throw NotSupportedException.
        /// </summary>
        public bool parkingFeeSale(PaymentInfo parkInfoReq, out string rMsg)
        {
            throw new NotSupportedException();
        }

        public bool cancelSale(FindParkInfoReq parkInfoReq, out FindParkInfoRes parkInfoRes, out string rMsg)
        {
            throw new NotSupportedException();
        }

        public bool findPunitInfo(FindParkInfoReq findParkInfoReq, out FindParkInfoRes findPark, out string rMsg)
        {
            throw new NotSupportedException();
        }

        public bool QueryCharge(ReqQueryChargeBody reqCouponInfo, out ResQueryCharge responseInfo, out string rMsg)
        {
            throw new NotSupportedException();
        }

        public bool PayNote(PayNoteReqBody paramInfo, out PayNoteRes responinfo, out string rMsg)
        {
            throw new NotSupportedException();
        }

        public bool LoginToken(PaymentInfo paymentInfo, out JHTYParkInfoRes infoRes, out string rMsg)
        {
            throw new NotSupportedException();
        }

        public bool UnlicensedCarsIn(ReqBillInfo reqBillInfo, out BillInfo billInfo, out string rMsg)
        {
            throw new NotSupportedException();
        }

        public bool UnlicensedCarsOut(ReqBillInfo reqBillInfo, out BillInfo billInfo, out string rMsg)
        {
            throw new NotSupportedException();
        }
    }
}
