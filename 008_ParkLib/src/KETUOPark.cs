/*
 * Plain data classes that hold the fields of parking requests and responses, with no logic beyond
 * constructors and initializers that set defaults. Request types derive from a shared base that
 * carries the identifying and per-request fields, and response types derive from a base that
 * carries a code and a message. KETUOParkInfoRes keeps its payload only in the string field data,
 * and no code here turns it into KETUOParkInfoData.
 */
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Web;

namespace ParkLib
{
    public class KETUOParkBase
    {
        public string appId { get; set; }
        public string key { get; set; }
        public int parkId { get; set; }
        public string serviceCode { get; set; }
        public string ts { get; set; }
        public string reqId { get; set; }
        /// <summary>
        /// Starts every string at String.Empty rather than null and parkId at zero, so an unset
        /// request carries empty values.
        /// </summary>
        public KETUOParkBase() 
        {
            appId = String.Empty;
            key = String.Empty;
            parkId = 0;
            serviceCode = String.Empty;
            ts = String.Empty;
            reqId = String.Empty;
        }
    }


    public class KETUOParkResBase
    {
        public int resCode { get; set; }
        public string resMsg { get; set; }
        /// <summary>
        /// A new response reads as code zero with an empty message.
        /// </summary>
        public KETUOParkResBase() 
        {
            resCode = 0;
            resMsg = String.Empty;
        }
    }
    /// <summary>
    /// 查询缴费信息
    /// </summary>
    public class KETUOParkInfoReq: KETUOParkBase
    {
        public string plateNo { get; set; }
        public int freeTime { get; set; }
        public int freeMoney { get; set; }
        /// <summary>
        /// The base constructor runs first, so a new query also has empty base fields.
        /// </summary>
        public KETUOParkInfoReq()
        {
            plateNo = String.Empty;
            freeTime = 0;
            freeMoney = 0;
        }  
    }

    public class KETUOParkInfoRes: KETUOParkResBase
    {
        /// <summary>
        /// A public field, unlike the base properties, so it stays null until it is assigned.
        /// </summary>
        public string data;
    }


    /// <summary>
    /// No field has an initializer, so strings start as null and numbers as zero.
    /// </summary>
    public class KETUOParkInfoData
    {
        public string parkId;
        public string parkName;//市、县、区 +停车场名称
        public string orderNo;
        public string plateNo;
        public string entryTime;
        public int elapsedTime;
        public string payTime;
        public double totalAmount;
        public double deductionAmount;
        public double paidAmount;
        public double payable;
        public int delayTime;
        public string trafficId;
    }

    /// <summary>
    /// Holds the payment values together with apiurl, token and signKey in one object, and nothing
    /// here initializes them.
    /// </summary>
    public class KETUOPayNoteReqBody
    {
        public string OrderID;
        public int PayWay;
        public int Amount;
        public int DeductionAmount;
        public string OnLineOrderID;
        public string Url;
        public string PayTime;
        public string apiurl;
        public string token;
        public string signKey;
    }
    public class KETUOPayNoteRes
    {
        public int Status;
        public string Message;
    }
    /// <summary>
    /// 查询停车场内订单号
    /// </summary>
    public class KETUOQueryOrder
    {
        public string serviceId = String.Empty;
        public int resultCode = 0;

        /// <summary>
        /// Created along with the object, so attributes is never null on a new instance and
        /// attributes.orderNo reads as empty.
        /// </summary>
        public KETUOAttributes attributes = new KETUOAttributes();
    }

    public class KETUOAttributes
    {
        public string orderNo = String.Empty;
    }
    /// <summary>
    /// 停车缴费统一下单参数定义
    /// </summary>
    public class KETUOParkOtherPay_Param
    {
        public string orderNo = String.Empty;
        public int freeMinute = 0;
        public string backpath = String.Empty;
    }
}
