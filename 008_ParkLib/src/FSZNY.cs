/*
 * Talks to a parking system through signed JSON POSTs. Each supported call builds its JSON text by
 * hand, signs param, secret and timestamp with the stored appKey, and posts the text with appid,
 * sign and timestamp to a path under the given base URL; MessageCode 200 means success.
 * GetBillInfo looks up a fee by plate or by exit lane, BillPay reports a payment together with its
 * coupon, and UnlicensedCarsIn and UnlicensedCarsOut form a pair linked by a generated card
 * number. Every supported call reads appSecret, appKey and appid from the ParkBase given to
 * SetParkBase, so that call must come first.
 */
using Newtonsoft.Json;
using System;

namespace ParkLib
{
  public class FSZNY : IPark
    {
        /// <summary>
        /// Shared log writer named IParkYunTuo; the getter recreates it only if the static field is
        /// null.
        /// </summary>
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
        static BFLogFactory.LogWriter _log = new BFLogFactory.LogWriter("IParkYunTuo");

        /// <summary>
        /// Settings stored by either SetParkBase; null until one of them is called.
        /// </summary>
        private ParkBase _parkBase;


        bool IPark.BillPay(PaymentInfo paymentInfo, out PayfinishInfo payfinishInfo, out string rMsg)
        {
            payfinishInfo = new PayfinishInfo();
            FSZNYOut oo = new FSZNYOut();
            rMsg = string.Empty;
            //拼接URl
            rMsg = string.Empty;
            // apiurl is the base address, and the endpoint path is appended to it when posting.
            var m_UserKey = paymentInfo.apiurl;
            var secret = _parkBase.appSecret;
            string defaultKey = _parkBase.appKey;
            string appid = _parkBase.appid;
            string timestamp = Timestamp.GetTimeStamp();
            // The coupon object is built as JSON text. String fields go through JsonEscape so a
            // quote or backslash cannot break the text, and every value, numeric ones included, is
            // written inside quotes and so is sent as a JSON string.
            string temporary = "{" +
           "\"MerchantName\":\"" + JsonEscape(paymentInfo.MerchantName) + "\"," +
           "\"CouponType\":\"" + JsonEscape(paymentInfo.PlateType) + "\"," +
           "\"CouponValue\":\"" + paymentInfo.ReduceMoney.ToString() + "\"," +
           "\"CouponCode\":\"" + JsonEscape(paymentInfo.barCode) + "\"," +
           "\"FavorableType\":\"" + paymentInfo.FavorableType.ToString() + "\"," +
           "\"UseStatus\":\"" + paymentInfo.UseStatus.ToString()  + "\"," +
           "\"IsAuto\":\"" + paymentInfo.IsAuto.ToString() + "\"," +
           "\"EndTime\":\"" + paymentInfo.EndTime.ToString() + "\"," +
           "\"CouponDescribe\":\"" + JsonEscape(paymentInfo.CouponDescribe) + "\"," +
           "\"CouponName\":\"" + JsonEscape(paymentInfo.CouponName) + "\"" +
           "}";
            // In the outer payment object, CouponList holds the coupon text as an escaped string
            // rather than a nested object, so {"A":"1"} is sent as "{\"A\":\"1\"}".
            string temp = "{" +
                      "\"Amount\":\"" + paymentInfo.Amount.ToString() + "\"," +
                       "\"ActualAmount\":\"" + paymentInfo.PayAmount.ToString() + "\"," +
                       "\"DeductionAmount\":\"" + paymentInfo.DeductionAmount.ToString() + "\"," +
                      "\"Reason\":\"" + JsonEscape(paymentInfo.Reason) + "\"," +
                      "\"DealNo\":\"" + JsonEscape(paymentInfo.DealNo) + "\"," +
                      "\"PayStyle\":\"" + paymentInfo.PayType.ToString() + "\"," +
                      "\"CarNo\":\"" + JsonEscape(paymentInfo.PlateNo)  + "\"," +
                      "\"ParkingCode\":\"" + JsonEscape(paymentInfo.ParkCode)  + "\"," +
                    
                      "\"CardNo\":\"" + JsonEscape(paymentInfo.CardNo) + "\"," +
                         "\"PayCostMachineOrderId\":\"" + JsonEscape(paymentInfo.PayCostMachineOrderId) + "\"," +
                            "\"CouponList\":\"" + JsonEscape(temporary) + "\"" +
                      "}";
            // The signed text is param=<body>&secret=<appSecret>&timestamp=<timestamp> with the
            // body unencoded, signed with appKey as UTF-8. The secret appears only in the signed
            // text and is not among the posted values.
            string sp = string.Format("param={0}&secret={1}&timestamp={2}", temp, secret, timestamp);
            var sign = Signature.signForSha(sp, defaultKey, "utf-8");
            var re = new RequestHelper().PostMothsNew(m_UserKey+ "/CalculationCost/ApiThirdPartyTemporaryCardPay", temp, appid, sign, timestamp);

            oo = Newtonsoft.Json.JsonConvert.DeserializeObject<FSZNYOut>(re);
            // Code is copied from MessageCode before the check, so callers see the remote code on
            // failure as well. Only 200 returns true; MessageContent goes to Message on success
            // and to rMsg on failure.
            payfinishInfo.Code = oo.MessageCode;
            if (payfinishInfo.Code == 200)
            {
                payfinishInfo.Message = oo.MessageContent;
                return true;
            }
            else
            {
                rMsg = oo.MessageContent;
                return false;
            }
        }

        /// <summary>
        /// Not supported; throws NotSupportedException.
        /// </summary>
        bool IPark.findPunitInfo(FindParkInfoReq findParkInfoReq, out FindParkInfoRes findPark, out string rMsg)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the text as it would appear inside a JSON string literal. JsonConvert.ToString
        /// adds the quotes and the escapes, and Substring drops the first and last character, which
        /// are the quotes: a"b becomes "a\"b" and then a\"b. Null or empty input gives an empty
        /// string, so a null field is sent as "" and not as JSON null.
        /// </summary>
        private static string JsonEscape(object value)
        {
            string text = Convert.ToString(value);
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            string quoted = JsonConvert.ToString(text);
            return quoted.Substring(1, quoted.Length - 2);
        }

        /// <summary>
        ///去往云拓查询停车费
        /// </summary>
        /// <param name="reqBillInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        bool IPark.GetBillInfo(ReqBillInfo reqBillInfo, out BillInfo billInfo, out string rMsg)
        {
            // Both branches sign and post the same way as BillPay, and both treat only MessageCode
            // 200 as success.
            billInfo = new BillInfo();
            rMsg = string.Empty;
            String ClientUrl = reqBillInfo.url;
            var secret = _parkBase.appSecret;
            string defaultKey = _parkBase.appKey;
            string appid = _parkBase.appid;
            string timestamp = Timestamp.GetTimeStamp();
            // Only an ExportCode of exactly "" selects the plate query. Any other value, null
            // included, selects the exit-lane query; a null is sent as an empty ExportCode.
            if (reqBillInfo.ExportCode == "")
            {
                FSZNYOut oo = new FSZNYOut();

                String parameter = "{\"ParkingCode\":\"" + JsonEscape(reqBillInfo.ParkCode) + "\",\"CarNo\":\"" + JsonEscape(reqBillInfo.PlateNo) + "\"}";
                string sp = string.Format("param={0}&secret={1}&timestamp={2}", parameter, secret, timestamp);
                var sign = Signature.signForSha(sp, defaultKey, "utf-8");
                var re = new RequestHelper().PostMothsNew(ClientUrl + "/Park/GetParkInfoByCarNo", parameter, appid, sign, timestamp);

                oo = Newtonsoft.Json.JsonConvert.DeserializeObject<FSZNYOut>(re);
                billInfo.Code = oo.MessageCode;

                if (billInfo.Code == 200)
                {
                billInfo.Data = new BillInfo.PayInfooutitem();
                    billInfo.Data.CarCode = oo.JsonParam.CarNo;
                    billInfo.Data.EnterTime = Convert.ToDateTime(oo.JsonParam.BeginTime);
                    rMsg = oo.MessageContent;
                    billInfo.Data.ParkingFee = Convert.ToDouble(oo.JsonParam.ActualAmount);
                    return true;
                }
                else
                {
                    rMsg = oo.MessageContent;
                    return false;
                }
            }
            else
            {

                ApiGetDistributeData xo = new ApiGetDistributeData();

                String parameter = "{\"ParkingCode\":\"" + JsonEscape(reqBillInfo.ParkCode) + "\",\"ExportCode\":\"" + JsonEscape(reqBillInfo.ExportCode) + "\"}";
                string sp = string.Format("param={0}&secret={1}&timestamp={2}", parameter, secret, timestamp);
                var sign = Signature.signForSha(sp, defaultKey, "utf-8");
                var re = new RequestHelper().PostMothsNew(ClientUrl + "/CalculationCost/ApiGetDistributeData", parameter, appid, sign, timestamp);

                xo = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiGetDistributeData>(re);
                // The exit-lane reply fills more fields from Result: CardNo goes to cardId,
                // CardType to CarChargeType, PayDate to ChargeTime, and Amount and DiscountAmount
                // to OutstandingAmount and DiscountAmount. LongStop is copied unchanged into
                // ParkingTime. On success rMsg stays empty here, whereas the plate query returns
                // MessageContent.
                billInfo.Code = xo.MessageCode;

                if (billInfo.Code == 200)
                {
                    billInfo.Data = new BillInfo.PayInfooutitem();
                    billInfo.Data.ParkCode = xo.Result.ParkingCode;
                    billInfo.Data.CarCode = xo.Result.CarNo;
                    billInfo.Data.cardId = xo.Result.CardNo;
                    billInfo.Data.CarChargeType = xo.Result.CardType;//停车卡类型  0：临时卡 1：储值卡 2：月卡 3：次卡 4：优惠券 5：绑定车牌
                               billInfo.Data.EnterTime = xo.Result.AdmissionDate;
                    billInfo.Data.LandSenseDate = xo.Result.LandSenseDate;
                    billInfo.Data.LineDate = xo.Result.LineDate;
                    billInfo.Data.ChargeTime = xo.Result.PayDate;
                    billInfo.Data.ParkingTime = xo.Result.LongStop;
                    billInfo.Data.OutstandingAmount = Convert.ToDouble(xo.Result.Amount);
                    billInfo.Data.DiscountAmount = Convert.ToDouble(xo.Result.DiscountAmount);
                    return true;
                }
                else
                {
                    rMsg = xo.MessageContent;
                    return false;
                }

            }
           
        }

        bool IPark.parkingFeeSale(PaymentInfo parkInfoReq, out string rMsg)
        {
            throw new NotSupportedException();
        }

        public bool cancelSale(FindParkInfoReq parkInfoReq, out FindParkInfoRes parkInfoRes, out string rMsg)
        {
            throw new NotSupportedException();
        }

        void IPark.SetParkBase(ParkBase parkBase)
        {
            _parkBase = parkBase;
        }

        public bool GetBillInfo(PaymentInfo paymentInfo, out PayfinishInfo payfinishInfo, out string rMsg)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The explicit and the public SetParkBase write the same field, so either one configures
        /// the instance.
        /// </summary>
        public void SetParkBase(ParkBase parkBase)
        {
            _parkBase = parkBase;
        }

        /// <summary>
        /// This member and the next two throw NotSupportedException.
        /// </summary>
        bool IPark.QueryCharge(ReqQueryChargeBody reqCouponInfo, out ResQueryCharge responseInfo, out string rMsg)
        {
            throw new NotSupportedException();
        }

        bool IPark.PayNote(PayNoteReqBody paramInfo, out PayNoteRes responinfo, out string rMsg)
        {
            throw new NotSupportedException();
        }

        bool IPark.LoginToken(PaymentInfo paymentInfo, out JHTYParkInfoRes infoRes, out string rMsg)
        {
            throw new NotSupportedException();
        }

        bool IPark.UnlicensedCarsIn(ReqBillInfo reqBillInfo, out BillInfo billInfo, out string rMsg)
        {
            billInfo = new BillInfo();
            FSZNYOut oo = new FSZNYOut();
            rMsg = string.Empty;
            //拼接URl
            rMsg = string.Empty;
            var m_UserKey = reqBillInfo.url;
            var secret = _parkBase.appSecret;
            string defaultKey = _parkBase.appKey;
            string appid = _parkBase.appid;
            string timestamp = Timestamp.GetTimeStamp();
            // A fresh card number is made from RandomNumber.GuidToLongID for each entry and is
            // sent in CardNo.
            string randomNumber = RandomNumber.GuidToLongID().ToString();
            string temp = "{" +
                      "\"ParkingCode\":\"" + reqBillInfo.ParkCode + "\"," +
                       "\"WatchhouseCode\":\"" + reqBillInfo.WatchhouseCode + "\"," +
                      "\"CardNo\":\"" + randomNumber + "\"" +
                      "}";

            // The signing and posting follow the BillPay pattern and target
            // /Park/UnlicensedCarsIn.
            string sp = string.Format("param={0}&secret={1}&timestamp={2}", temp, secret, timestamp);
            var sign = Signature.signForSha(sp, defaultKey, "utf-8");
            var re = new RequestHelper().PostMothsNew(m_UserKey + "/Park/UnlicensedCarsIn", temp, appid, sign, timestamp);

            oo = Newtonsoft.Json.JsonConvert.DeserializeObject<FSZNYOut>(re);
            // Code is copied before the check. A non-200 reply returns false with Data null, so
            // the generated card number never reaches the caller.
            billInfo.Code = oo.MessageCode;
            if (billInfo.Code == 200)
            {
                // A successful entry returns only a message. Data carries the card number sent,
                // which the exit must send again.
                billInfo.Message = oo.MessageContent;
                billInfo.Data = new BillInfo.PayInfooutitem();
                billInfo.Data.cardId = randomNumber;
                return true;
            }
            else
            {
                rMsg = oo.MessageContent;
                return false;
            }

        }


        bool IPark.UnlicensedCarsOut(ReqBillInfo reqBillInfo, out BillInfo billInfo, out string rMsg)
        {
            billInfo = new BillInfo();
            FSZNYOut oo = new FSZNYOut();
            // Posts to /Park/UnlicensedCarsOut and reads the same reply shape as the plate query
            // in GetBillInfo.
            rMsg = string.Empty;
            //拼接URl
            rMsg = string.Empty;
            var m_UserKey = reqBillInfo.url;
            var secret = _parkBase.appSecret;
            string defaultKey = _parkBase.appKey;
            string appid = _parkBase.appid;
            string timestamp = Timestamp.GetTimeStamp();
            // The exit sends the card number of the entry (its Data.cardId), given in CardNo.
            string temp = "{" +
                      "\"ParkingCode\":\"" + reqBillInfo.ParkCode + "\"," +
                       "\"WatchhouseCode\":\"" + reqBillInfo.WatchhouseCode + "\"," +
                      "\"CardNo\":\"" + reqBillInfo.CardNo + "\"" +
                      "}";

            string sp = string.Format("param={0}&secret={1}&timestamp={2}", temp, secret, timestamp);
            var sign = Signature.signForSha(sp, defaultKey, "utf-8");
            var re = new RequestHelper().PostMothsNew(m_UserKey + "/Park/UnlicensedCarsOut", temp, appid, sign, timestamp);

            oo = Newtonsoft.Json.JsonConvert.DeserializeObject<FSZNYOut>(re);
            billInfo.Code = oo.MessageCode;

            // On 200 the plate, the entry time and the fee come from JsonParam, parsed as in the
            // plate query, and MessageContent goes to rMsg. Otherwise rMsg gets MessageContent and
            // Data stays null.
            if (billInfo.Code == 200)
            {
                billInfo.Data = new BillInfo.PayInfooutitem();
                billInfo.Data.CarCode = oo.JsonParam.CarNo;
                billInfo.Data.EnterTime = Convert.ToDateTime(oo.JsonParam.BeginTime);
                rMsg = oo.MessageContent;
                billInfo.Data.ParkingFee = Convert.ToDouble(oo.JsonParam.ActualAmount);
                return true;
            }
            else
            {
                rMsg = oo.MessageContent;
                return false;
            }
        }
    }
}
