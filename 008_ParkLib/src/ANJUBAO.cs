/*
 * Connects a parking vendor to IPark through two signed calls: a discount payment in BillPay and a
 * paged entry-record query in GetBillInfo. The other members throw NotImplementedException. Both
 * calls build a query string of key=value pairs added in alphabetical key order. They pass the
 * full URL to Base64.ToBase64hmac with the Key that SetParkBase stores, append the signature, and
 * post a JSON copy of the caller's request object. The vendor's success code is mapped to 10000,
 * and rMsg carries the vendor message on every return path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace ParkLib
{
    public class ANJUBAO : IPark
    {
        /// <summary>
        /// Set by SetParkBase. Both working calls read its Key, so it must be set before either one
        /// runs.
        /// </summary>
        private ParkBase _parkbase;

        public bool findPunitInfo(FindParkInfoReq findParkInfoReq, out FindParkInfoRes findPark, out string rMsg)
        {
            throw new NotImplementedException();
        }

        public bool LoginToken(PaymentInfo paymentInfo, out JHTYParkInfoRes infoRes, out string rMsg)
        {
            throw new NotImplementedException();
        }

        public bool parkingFeeSale(PaymentInfo parkInfoReq, out string rMsg)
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

        public bool GetBillInfo(PaymentInfo paymentInfo, out PayfinishInfo payfinishInfo, out string rMsg)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Picks one of three parameter sets by PlateType: "1" sends a money reduction as value,
        /// "2" sends a time reduction as time, and any other value sends the discount field. The
        /// three sets share every other key.
        /// </summary>
        bool IPark.BillPay(PaymentInfo paymentInfo, out PayfinishInfo payfinishInfo, out string rMsg)
        {
            payfinishInfo = new PayfinishInfo();
            rMsg = string.Empty;
            string url = paymentInfo.apiurl;
            string signature = "";
            string key = _parkbase.Key;
            ParkLib.AJB.ParkBasefv parkpara = new ParkLib.AJB.ParkBasefv();
            // secretId and merchantId are fixed strings on parkpara, not values from _parkbase;
            // both are signed and sent.
            parkpara.sercetId = "YOUR_SECRET_ID";
            parkpara.merchantId = "YOUR_MERCHANT_ID";
            // Taken once per call and placed in the signed query.
            string timeStamp = Timestamp.GetTimeStamp();
            string requrl = "";
            string json = "";
            if (paymentInfo.PlateType == "1")
            {
                // Each branch adds its keys in alphabetical order, so the query comes out sorted.
                // A new key placed anywhere else changes the signed text.
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("barCode", paymentInfo.barCode);
                dict.Add("carNo", paymentInfo.PlateNo);
                dict.Add("endTime", paymentInfo.EndTime.ToString("yyyy-MM-dd HH:mm:ss"));
                dict.Add("merchantId", parkpara.merchantId);
                dict.Add("parkCode", paymentInfo.ParkCode);
                dict.Add("secretId", parkpara.sercetId);
                dict.Add("startTime", paymentInfo.StartTime.ToString("yyyy-MM-dd HH:mm:ss"));
                dict.Add("timeStamp", timeStamp);
                // type is the PlateType string itself, so the query repeats the branch value.
                dict.Add("type", paymentInfo.PlateType.ToString());
                dict.Add("value", paymentInfo.ReduceMoney.ToString());
                StringBuilder builder = new StringBuilder();
                foreach (KeyValuePair<string, string> keyValue in dict)
                {
                    builder.Append(keyValue.Key + "=" + keyValue.Value + "&");
                }
                // Drops the trailing '&' left by the loop, e.g. "barCode=B1&carNo=C1&" becomes
                // "barCode=B1&carNo=C1". The dictionary is never empty here, so the length is at
                // least 1.
                string waitEnTxt = builder.ToString().Substring(0, builder.Length - 1);
                string paras = url + "?" + waitEnTxt;
                // The signed text is the whole URL, base address included, so the same parameters
                // sent to a different apiurl produce a different signature.
                signature = Base64.ToBase64hmac(paras, key);
                // The signature is appended after signing and is not part of the signed text. The
                // posted JSON body is separate from the signed query.
                requrl = paras + "&signature=" + signature;
                json = JsonHelper.JsonSerializer<PaymentInfo>(paymentInfo);
            }
            else if (paymentInfo.PlateType == "2")
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("barCode", paymentInfo.barCode);
                dict.Add("carNo", paymentInfo.PlateNo);
                dict.Add("endTime", paymentInfo.EndTime.ToString("yyyy-MM-dd HH:mm:ss"));
                dict.Add("merchantId", parkpara.merchantId);
                dict.Add("parkCode", paymentInfo.ParkCode);
                dict.Add("secretId", parkpara.sercetId);
                dict.Add("startTime", paymentInfo.StartTime.ToString("yyyy-MM-dd HH:mm:ss"));
                // Type 2 differs from type 1 only by sending ReduceTime under time instead of
                // ReduceMoney under value; time sorts before timeStamp.
                dict.Add("time", paymentInfo.ReduceTime.ToString());
                dict.Add("timeStamp", timeStamp);
                dict.Add("type", paymentInfo.PlateType.ToString());
                StringBuilder builder = new StringBuilder();
                foreach (KeyValuePair<string, string> keyValue in dict)
                {
                    builder.Append(keyValue.Key + "=" + keyValue.Value + "&");
                }
                string waitEnTxt = builder.ToString().Substring(0, builder.Length - 1);
                string paras = url + "?" + waitEnTxt;
                signature = Base64.ToBase64hmac(paras, key);
                requrl = paras + "&signature=" + signature;
                json = JsonHelper.JsonSerializer<PaymentInfo>(paymentInfo);
            }
            else
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("barCode", paymentInfo.barCode);
                dict.Add("carNo", paymentInfo.PlateNo);
                // Any other type sends discount, which sorts right after carNo.
                dict.Add("discount", paymentInfo.discount);
                dict.Add("endTime", paymentInfo.EndTime.ToString("yyyy-MM-dd HH:mm:ss"));
                dict.Add("merchantId", parkpara.merchantId);
                dict.Add("parkCode", paymentInfo.ParkCode);
                dict.Add("secretId", parkpara.sercetId);
                dict.Add("startTime", paymentInfo.StartTime.ToString("yyyy-MM-dd HH:mm:ss"));
                dict.Add("timeStamp", timeStamp);
                dict.Add("type", paymentInfo.PlateType.ToString());
                StringBuilder builder = new StringBuilder();
                foreach (KeyValuePair<string, string> keyValue in dict)
                {
                    builder.Append(keyValue.Key + "=" + keyValue.Value + "&");
                }
                string waitEnTxt = builder.ToString().Substring(0, builder.Length - 1);
                string paras = url + "?" + waitEnTxt;
                signature = Base64.ToBase64hmac(paras, key);
                requrl = paras + "&signature=" + signature;
                json = JsonHelper.JsonSerializer<PaymentInfo>(paymentInfo);
            }
            string respJson = ParkBaseRequest.HttpPost(requrl, json, "json");
            ParkLib.AJB.ParkBaseYOUHUIPF ParkInfoRes = JsonConvert.DeserializeObject<ParkLib.AJB.ParkBaseYOUHUIPF>(respJson);
            // status is copied before the code check, so callers see it whether or not the call
            // succeeded.
            payfinishInfo.status = ParkInfoRes.status;
            // The vendor signals success with the string "1"; the code is then mapped to 10000
            // for callers.
            if (ParkInfoRes.code == "1")
            {
                payfinishInfo.Code = 10000;
                if (payfinishInfo.Code == 10000)
                {
                    rMsg = ParkInfoRes.msg;
                    return true;
                }
                else
                {
                    rMsg = ParkInfoRes.msg;
                    return false;
                }
            }
            else
            {
                rMsg = ParkInfoRes.msg;
                return false;
            }
        }

        /// <summary>
        /// Queries the entry records for a plate between StartTime and EndTime, one page at a time,
        /// with isLike passed through as sent. Only secretId is signed here; merchantId is not part
        /// of this request.
        /// </summary>
        bool IPark.GetBillInfo(ReqBillInfo reqBillInfo, out BillInfo billInfo, out string rMsg)
        {
            billInfo = new BillInfo();
            rMsg = string.Empty;
            string url = reqBillInfo.url;
            string signature = "";
            string key = _parkbase.Key;
            ParkLib.AJB.ParkBasefv parkpara = new ParkLib.AJB.ParkBasefv();
            parkpara.sercetId = "YOUR_SECRET_ID";
            // Taken once and placed in the signed query.
            string timeStamp = Timestamp.GetTimeStamp();
            string requrl = "";
            string json = "";
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("carNo", reqBillInfo.PlateNo);
            dict.Add("endTime", reqBillInfo.EndTime.ToString("yyyy-MM-dd HH:mm:ss"));
            dict.Add("isLike", reqBillInfo.isLike);
            dict.Add("page", reqBillInfo.CurPage.ToString());
            dict.Add("pageSize", reqBillInfo.PageSize.ToString());
            dict.Add("parkCode", reqBillInfo.ParkCode);
            dict.Add("secretId", parkpara.sercetId);
            dict.Add("startTime", reqBillInfo.StartTime.ToString("yyyy-MM-dd HH:mm:ss"));
            dict.Add("timeStamp", timeStamp);
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, string> keyValue in dict)
            {
                builder.Append(keyValue.Key + "=" + keyValue.Value + "&");
            }
            // Removes the trailing '&' the same way BillPay does, and the signed text is again url
            // + "?" + pairs.
            string waitEnTxt = builder.ToString().Substring(0, builder.Length - 1);
            string paras = url + "?" + waitEnTxt;
            signature = Base64.ToBase64hmac(paras, key);
            requrl = paras + "&signature=" + signature;
            // The body is the whole ReqBillInfo as JSON, including fields such as url that are not
            // in the signed query.
            json = JsonHelper.JsonSerializer<ReqBillInfo>(reqBillInfo);
            string respJson = ParkBaseRequest.HttpPost(requrl, json, "json");
            // The reply's data holds the paging counts and a result list of entry records.
            ParkLib.AJB.ParkCarInfoout findParkRes = JsonConvert.DeserializeObject<ParkLib.AJB.ParkCarInfoout>(respJson);
            billInfo.status = findParkRes.status;
            // Here success is code "0", not the "1" that BillPay expects; both are mapped to
            // 10000.
            if (findParkRes.code == "0")
            {
                billInfo.Code = 10000;
                if (billInfo.Code == 10000)
                {
                    // Data is filled only on success; a failed call returns only status and the
                    // message.
                    billInfo.Data = new BillInfo.PayInfooutitem();
                    billInfo.Data.page = findParkRes.data.page;
                    billInfo.Data.pageSize = findParkRes.data.pageSize;
                    // pageCount and count are converted to int, while page and pageSize are copied
                    // with their own types.
                    billInfo.Data.PageCount = Convert.ToInt32(findParkRes.data.pageCount);
                    billInfo.Data.Count = Convert.ToInt32(findParkRes.data.count);
                    BillInfo.PayInfooutitem.BillInfoout billInfoout = new BillInfo.PayInfooutitem.BillInfoout();
                    // Each entry record of the reply is copied; a reply without a list leaves
                    // result empty.
                    billInfo.Data.result = new List<BillInfo.PayInfooutitem.BillInfoout>();
                    for (int i = 0; findParkRes.data.result != null && i < findParkRes.data.result.Count; i++)
                    {
                        billInfoout = new BillInfo.PayInfooutitem.BillInfoout();
                        billInfoout.cardId = findParkRes.data.result[i].cardId;
                        billInfoout.cardSnId = findParkRes.data.result[i].cardSnId;
                        billInfoout.cardType = findParkRes.data.result[i].cardType;
                        billInfoout.carNo = findParkRes.data.result[i].carNo;
                        billInfoout.doorName = findParkRes.data.result[i].doorName;
                        billInfoout.filePath = findParkRes.data.result[i].filePath;
                        billInfoout.id = findParkRes.data.result[i].id;
                        billInfoout.inTime = findParkRes.data.result[i].inTime;
                        billInfoout.ltdCode = findParkRes.data.result[i].ltdCode;
                        billInfoout.parkCode = findParkRes.data.result[i].parkCode;
                        billInfoout.parkName = findParkRes.data.result[i].parkName;
                        billInfo.Data.result.Add(billInfoout);
                    }
                    // This reply names its text field message, whereas the payment reply uses msg.
                    rMsg = findParkRes.message;
                    return true;
                }
                else
                {
                    rMsg = findParkRes.message;
                    return false;
                }
            }
            else
            {
                rMsg = findParkRes.message;
                return false;
            }
        }

        /// <summary>
        /// Stores the configuration whose Key signs both calls.
        /// </summary>
        void IPark.SetParkBase(ParkBase parkBase)
        {
            _parkbase = parkBase;
        }
    }
}
