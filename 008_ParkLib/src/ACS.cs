/*
 * Looks up the pending parking charge for a plate over HTTP and maps the reply into the caller's
 * bill or payment-result object. GetBillInfo and BillPay take the same path: they strip hyphens
 * from the plate, POST {"carCode": plate} as JSON to the caller's base URL plus "GetCarInfo", and
 * deserialize the reply into ParkInfo. Only when resCode is 0 do they copy fields across,
 * converting money from whole hundredths and seconds to minutes. A single static log writer is
 * shared by every instance.
 */
using System;
namespace ParkLib
{
    public class ParkInfo
    {
        /// <summary>
        /// Both lookups treat 0 as success; any other value makes them return false with resMsg
        /// appended to a fixed failure text.
        /// </summary>
        public int resCode;
        public string resMsg;
        #region "查询"
        public string carCode;
        public string inTime;
        /// <summary>
        /// The money fields are whole hundredths: callers divide by 100.00, so 1250 becomes 12.5.
        /// </summary>
        public int chargeMoney;
        public int paidMoney;
        public int JMMoney;
        public string payTime;
        /// <summary>
        /// A numeric string that callers pass through Convert.ToInt32 and integer-divide by 60, so
        /// "3599" gives 59 minutes.
        /// </summary>
        public string parkingSeconds;
        public string carImage;
        #endregion

        #region"交易"

        public int isDiscount;
        public string note;
        public int remainLeaveTime;

        #endregion


    }
}
namespace ParkLib
{
    public partial class ACS : IPark
    {
        private ParkBase _parkBase;
        /// <summary>
        /// Static, so every ACS instance writes to the same "IParkYunTuo" log.
        /// </summary>
        private static BFLogFactory.LogWriter _log = new BFLogFactory.LogWriter("IParkYunTuo");
        public static BFLogFactory.LogWriter ILog
        {
            get
            {
                // The getter rebuilds the writer only if the static field has become null.
                if (_log == null)
                {
                    _log = new BFLogFactory.LogWriter("IParkYunTuo");
                }
                return _log;
            }
        }

        #region 设置对外接口信息
        void IPark.SetParkBase(ParkBase parkBase)
        {
            // Kept per instance; neither lookup method below reads it.
            _parkBase = parkBase;
        }
        #endregion

        #region 获取停车场待缴费订单信息
        public bool GetBillInfo(ReqBillInfo reqBillInfo, out BillInfo billInfo, out string rMsg)
        {
            billInfo = new BillInfo();
            var parkInfo = new ParkInfo();
            rMsg = string.Empty;

            string URL = reqBillInfo.url + "GetCarInfo";
            // This writes the hyphen-free plate back into the caller's request object, so the
            // caller sees the change after the call.
            reqBillInfo.PlateNo = reqBillInfo.PlateNo.Replace("-", "");
            var postEntity = new
            {
                carCode = reqBillInfo.PlateNo
            };
            string postData = Newtonsoft.Json.JsonConvert.SerializeObject(postEntity);
            var getData = ParkBaseRequest.HttpPost_UTF8(URL, postData, "json");
            parkInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<ParkInfo>(getData);

            billInfo.Code = parkInfo.resCode;
            if (billInfo.Code == 0)
            {
                //调用接口成功
                billInfo.Data = new BillInfo.PayInfooutitem();
                // Puts a hyphen after the first character, so "A12345" becomes "A-12345";
                // Substring(0, 1) throws if carCode is empty.
                billInfo.Data.CarCode = parkInfo.carCode.Substring(0, 1) + "-" + parkInfo.carCode.Substring(1);
                // Convert.ToDateTime parses with the current culture's date rules.
                billInfo.Data.EnterTime = Convert.ToDateTime(parkInfo.inTime);
                billInfo.Data.outTime = parkInfo.payTime;
                billInfo.Data.ParkingTime = Convert.ToInt32(parkInfo.parkingSeconds) / 60;
                billInfo.Data.ParkingFee = (parkInfo.chargeMoney) / 100.00;
                // ShouldPayValue comes from paidMoney, and DiscountedValue from JMMoney.
                billInfo.Data.ShouldPayValue =  (parkInfo.paidMoney) / 100.00;
                billInfo.Data.DiscountedValue =  (parkInfo.JMMoney) / 100.00;

                // On success, rMsg carries the server's own message.
                rMsg = parkInfo.resMsg;  //调用接口成功
                return true;
            }
            else
            {
                rMsg = "调用停车场接口查询数据失败!" + parkInfo.resMsg;
                return false;
            }
        }

        #endregion

        #region 调用银联前获取账单信息
        /// <summary>
        /// Sends the same GetCarInfo query as GetBillInfo but fills PayfinishInfo, leaving both
        /// times as the server's strings and the minutes as text.
        /// </summary>
        bool IPark.BillPay(PaymentInfo paymentInfo, out PayfinishInfo payfinishInfo, out string rMsg)
        {
            payfinishInfo = new PayfinishInfo();
            var parkInfo = new ParkInfo();
            rMsg = string.Empty;

            string URL = paymentInfo.apiurl + "GetCarInfo";
            paymentInfo.PlateNo = paymentInfo.PlateNo.Replace("-", "");
            var postEntity = new
            {
                carCode = paymentInfo.PlateNo
            };
            string postData = Newtonsoft.Json.JsonConvert.SerializeObject(postEntity);
            var getData = ParkBaseRequest.HttpPost_UTF8(URL, postData, "json");
            parkInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<ParkInfo>(getData);

            
            payfinishInfo.Code = parkInfo.resCode;
            if (payfinishInfo.Code == 0)
            {
                // Insert(1, "-") gives the same hyphenated plate as the Substring join in
                // GetBillInfo.
                payfinishInfo.cardNo = parkInfo.carCode.Insert(1, "-");
                payfinishInfo.startTime = parkInfo.inTime;
                payfinishInfo.endTime = parkInfo.payTime;
                payfinishInfo.serviceTime = Convert.ToString(Convert.ToInt32(parkInfo.parkingSeconds) / 60);
                payfinishInfo.totalFee = (parkInfo.chargeMoney) / 100.00;
                payfinishInfo.serviceFee = (parkInfo.paidMoney) / 100.00;
                payfinishInfo.discountFee = (parkInfo.JMMoney) / 100.00;
                
                // Unlike GetBillInfo, this leaves rMsg empty on success.
                return true;
            }
            else
            {
                rMsg = "调用停车场接口查询数据失败!" + parkInfo.resMsg;
                return false;
            }
        }
        #endregion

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
