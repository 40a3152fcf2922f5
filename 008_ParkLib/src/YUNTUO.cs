/*
 * Adapts one parking platform to the IPark interface with a bill lookup by plate over HTTP GET and
 * a payment sent as a JSON POST. Both methods build the request by hand from the caller's object,
 * send it through ParkBaseRequest, log the URL, request and response, and deserialize the reply
 * with Newtonsoft.Json. A Code of 10000 is the only success. Other codes come back as false with
 * the reply message in rMsg, and any exception comes back as false with the exception message.
 */
using ParkLib.YT;
using System;
using BFLogFactory;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Net;
using ParkLib.ketuo;

namespace ParkLib
{
    /// <summary>
    /// ParkFactory.CreateInstance builds this class by reflection from the name "ParkLib." plus
    /// parkType and then calls SetParkBase. It therefore relies on the implicit public
    /// parameterless constructor.
    /// </summary>
    public class YUNTUO : IPark
    {
        private ParkBase _parkBase;
        /// <summary>
        /// One logger is shared by every instance; the ILog getter recreates it if the field is
        /// ever null.
        /// </summary>
        private static LogWriter _log = new LogWriter("IParkYunTuo");
        public static LogWriter ILog
        {
            get
            {
                if (_log == null)
                {
                    _log = new LogWriter("IParkYunTuo");
                }
                return _log;
            }
        }
        /// <summary>
        /// This is an explicit interface implementation, so it can only be called through an IPark
        /// reference. It returns true only when the reply Code is 10000, and copies the reply
        /// Message into both payfinishInfo and rMsg either way.
        /// </summary>
        bool IPark.BillPay(PaymentInfo paymentInfo, out PayfinishInfo payfinishInfo, out string rMsg)
        {
            // The out values are set before the try, so a caller gets a non-null PayfinishInfo
            // even when an exception is caught.
            payfinishInfo = new PayfinishInfo();
            rMsg = string.Empty;
            string url = paymentInfo.apiurl;
            // The request body sends every value as a quoted JSON string, numeric ones included;
            // for example, PayType 1 is sent as "1".
            try
            {
                //构造请求参数
                string data = "{\"ParkCode\":\"" + paymentInfo.ParkCode
                                    + "\",\"PlateNo\":\"" + paymentInfo.PlateNo
                                    + "\",\"PlateType\":\"" + paymentInfo.PlateType
                                    + "\",\"Amount\":\"" + paymentInfo.Amount.ToString()
                                    + "\",\"ReduceTime\":\"" + paymentInfo.ReduceTime.ToString()
                                    + "\",\"ReduceMoney\":\"" + paymentInfo.ReduceMoney.ToString()
                                    + "\",\"ReduceReason\":\"" + paymentInfo.ReduceReason
                                    + "\",\"PayAmount\":\"" + paymentInfo.PayAmount.ToString()
                                    + "\",\"RecordId\":\"" + paymentInfo.RecordId
                                    + "\",\"OrderId\":\"" + paymentInfo.OrderId
                                    + "\",\"PayType\":\"" + paymentInfo.PayType.ToString()
                                    + "\",\"Bak\":\"" + paymentInfo.Bak
                                    + "\"}";
                // The response is logged together with the URL and request before parsing, so a
                // reply that then fails to deserialize is still recorded.
                string respondata = ParkBaseRequest.HttpPost(url, data, "json");
                ILog.Info("BillPay-POST", url, "requestData", data, "responData", respondata);
                //返回数据处理
                ParkBasePayInfo parkpay = JsonConvert.DeserializeObject<ParkBasePayInfo>(respondata);
                // A reply that is not valid JSON throws inside DeserializeObject and ends in the
                // catch, which returns false.
                payfinishInfo.Code = parkpay.Code;
                //支付方状态验证
                if (payfinishInfo.Code == 10000)
                {
                    // Any code other than 10000, such as 0 or 10001, takes the else branch, which
                    // fills Message the same way but returns false.
                    payfinishInfo.Message = parkpay.Message;
                    rMsg = parkpay.Message;
                    return true;
                }
                else
                {
                    payfinishInfo.Message = parkpay.Message;
                    rMsg = parkpay.Message;
                    return false;
                }

            }
            catch (Exception ex)
            {
                // After an exception payfinishInfo stays as created at the start, with Code 0 and
                // Message null.
                rMsg = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Maps a Code 10000 reply into a new BillInfo.Data. On any other code Data stays null, so
        /// callers must check the return value before reading it.
        /// </summary>
        bool IPark.GetBillInfo(ReqBillInfo reqBillInfo, out BillInfo billInfo, out string rMsg)
        {
            string url = reqBillInfo.url;
            billInfo = new BillInfo();
            rMsg = string.Empty;
            // The first step inside the try sets the process-wide
            // ServicePointManager.SecurityProtocol to TLS 1.0, 1.1 and 1.2. That setting affects
            // every later connection in the process, not only this request.
            try
            {

                //构造请求参数
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 |
                    SecurityProtocolType.Tls12;
                // The query is assembled in a fixed order, e.g.
                // url?ParkCode=P1&PlateNo=A1&PlateType=2&ReduceTime=30&ReduceMoney=5&LockTime=0;
                // the double ReduceMoney 5.0 prints as 5.
                string pardata = url + "?ParkCode=" + reqBillInfo.ParkCode
                                             + "&PlateNo=" + reqBillInfo.PlateNo
                                             + "&PlateType=" + reqBillInfo.PlateType
                                             + "&ReduceTime=" + reqBillInfo.ReduceTime.ToString()
                                             + "&ReduceMoney=" + reqBillInfo.ReduceMoney.ToString()
                                             + "&LockTime=" + reqBillInfo.LockTime.ToString();
                string responData = ParkBaseRequest.GetRequestData(pardata, "json");
                ILog.Info("GetBillInfo-Get", pardata, "responData", responData);

                // parkbase.Data is only read inside the 10000 branch, so a failure reply that has
                // no Data does not fault.
                ParkBaseInfo parkbase = JsonConvert.DeserializeObject<ParkBaseInfo>(responData);
                billInfo.Code = parkbase.Code;
                if (billInfo.Code == 10000)
                {
                    billInfo.Data = new BillInfo.PayInfooutitem();
                    //返回数据整理
                    billInfo.Data.ParkingFee = Convert.ToDouble(parkbase.Data.Amount);
                    billInfo.Data.DiscountedValue = Convert.ToDouble(parkbase.Data.Discount);
                    // Convert.ToDateTime turns a null InTime into DateTime.MinValue and throws on
                    // text it cannot parse; the catch turns that into false.
                    billInfo.Data.EnterTime = Convert.ToDateTime(parkbase.Data.InTime);
                    // OwnerId arrives as a string. Convert.ToInt32 maps null to 0 and throws on
                    // non-numeric text.
                    billInfo.Data.OwnerId = Convert.ToInt32(parkbase.Data.OwnerId);
                    billInfo.Data.PaidValue = Convert.ToDouble(parkbase.Data.PaidAmount);
                    billInfo.Data.ParkCode = parkbase.Data.ParkCode;
                    billInfo.Data.ParkName = parkbase.Data.ParkName;
                    billInfo.Data.ShouldPayValue = Convert.ToDouble(parkbase.Data.PayAmount);
                    billInfo.Data.CarCode = parkbase.Data.PlateNo;
                    billInfo.Data.ParkingCode = parkbase.Data.RecordId;
                    // The decimal product cannot overflow, but Convert.ToInt32 throws
                    // OverflowException once TimeSpan*60 passes int.MaxValue (TimeSpan above
                    // 35791394), and the catch then returns false.
                    decimal sumtime = (decimal)parkbase.Data.TimeSpan * 60;
                    billInfo.Data.ParkingTime = Convert.ToInt32(sumtime);
                    billInfo.Message = parkbase.Message;
                    rMsg = parkbase.Message;
                    return true;
                }
                else
                {
                    // Only Message is set on failure; Code already holds the reply code from
                    // above.
                    billInfo.Message = parkbase.Message;
                    rMsg = parkbase.Message;
                    return false;
                }
            }
            catch (Exception ex)
            {
                rMsg = ex.Message;
                return false;
            }
        }

        void IPark.SetParkBase(ParkBase parkBase)
        {
            // Keeps the settings handed over by ParkFactory.CreateInstance right after
            // construction.
            this._parkBase = parkBase;
        }

        public bool GetBillInfo(PaymentInfo paymentInfo, out PayfinishInfo payfinishInfo, out string rMsg)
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

        public bool findPunitInfo(FindParkInfoReq findParkInfoReq, out FindParkInfoRes findPark, out string rMsg)
        {
            throw new NotImplementedException();
        }

        public bool parkingFeeSale(PaymentInfo parkInfoReq, out string rMsg)
        {
            throw new NotImplementedException();
        }
    }
}
