/*
 * Adapts one parking vendor to IPark, and only the bill query does real work; every other member
 * throws NotImplementedException. SetParkBase stores the ParkBase whose access key and password
 * GetBillInfo reads, so it must run before any query. GetBillInfo signs the plate and park code
 * with an MD5 digest and posts them as JSON to the URL in the request. When the reply code is 200,
 * it copies the reply's data into a BillInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace ParkLib
{
    class AD : IPark
    {
        /// <summary>
        /// Set only by SetParkBase; GetBillInfo dereferences it with no null check.
        /// </summary>
        private ParkBase _parkBase;
        public bool BillPay(PaymentInfo paymentInfo, out PayfinishInfo payfinishInfo, out string rMsg)
        {
            throw new NotImplementedException();
        }
        public bool findPunitInfo(FindParkInfoReq findParkInfoReq, out FindParkInfoRes findPark, out string rMsg)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This is an explicit interface member, so it is reached only through an IPark reference.
        /// On failure the vendor's msg goes to billInfo.Message, and rMsg stays empty.
        /// </summary>
        bool IPark.GetBillInfo(ReqBillInfo reqBillInfo, out BillInfo billInfo, out string rMsg)
        {
            billInfo = new BillInfo();
            rMsg = string.Empty;
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("accessKey", _parkBase.accessKeyID);
            dict.Add("carId", reqBillInfo.PlateNo);
            dict.Add("parkCode", reqBillInfo.ParkCode);
            dict.Add("accespassword", _parkBase.accesskeysecret);
            // The sign input is the four values joined with no keys or separators, in the order
            // they were added: access key, plate, park code, then password. Reordering the Add
            // calls changes the sign.
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, string> keyValue in dict)
            {
                builder.Append(keyValue.Value);
            }
            string waitEnTxt = builder.ToString().Substring(0, builder.Length);

            string sign = Md5.MD5Encrypt(waitEnTxt).ToLower();
            // Keeps the 16 characters that start at index 8 of the lowercased digest string, e.g.
            // characters 8 to 23 of a 32-character digest.
            string signtxt = sign.Substring(8, 16);

            string url = reqBillInfo.url;

            // The password goes into the sign only. The JSON body carries the access key, park
            // code, plate and the shortened sign.
            string data = JsonConvert.SerializeObject(new { accessKey = _parkBase.accessKeyID, parkCode = reqBillInfo.ParkCode, carId = reqBillInfo.PlateNo, sign = signtxt });
            string respJson = ParkBaseRequest.HttpPost(url, data, "json");
            FindParkRes findPark = JsonConvert.DeserializeObject<FindParkRes>(respJson);
            // Only 200 counts as success here; the other vendors in this library check 0 or "1".
            billInfo.Code = Convert.ToInt32(findPark.code);

            if (billInfo.Code == 200)
            {

                billInfo.Data = new BillInfo.PayInfooutitem();
                billInfo.Data.serialno = findPark.data.serialno;
                billInfo.Data.ParkCode = findPark.data.parkCode;
                billInfo.Data.ParkName = findPark.data.parkName;
                billInfo.Data.CarCode = findPark.data.carId;
                billInfo.Data.ParkingTime = Convert.ToInt32(findPark.data.parkTime);
                billInfo.Data.EnterTime = Convert.ToDateTime(findPark.data.entryTime);
                // The exit time is copied as it arrives, while the entry time is parsed to a
                // DateTime.
                billInfo.Data.outTime = findPark.data.exitTime;
                billInfo.Data.OutstandingAmount = Convert.ToDouble(findPark.data.unpaidAmt);
                billInfo.Data.DiscountAmount = Convert.ToDouble(findPark.data.elecCouponAmt);
                billInfo.Data.PayAmount = Convert.ToDouble(findPark.data.paidAmt);
                billInfo.Data.TotalAmount = Convert.ToDouble(findPark.data.totalAmount);                                  
                return true;

            }
            else
            {
                billInfo.Message = findPark.msg;
                return false;
            }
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

        public void SetParkBase(ParkBase parkBase)
        {
            _parkBase = parkBase;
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
    }
}
