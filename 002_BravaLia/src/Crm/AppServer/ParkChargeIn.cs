using System.Collections.Generic;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Request body for recording a parking payment. The constructor leaves every string empty
    /// rather than null, while both discount lists start as null and must be assigned before items
    /// are added.
    /// </summary>
    public class ParkChargeIn
    {
        /// <summary>
        /// 车牌
        /// </summary>
        public string carCode { get; set; }
        /// <summary>
        /// 停车单号
        /// </summary>
        public string serial { get; set; }
        /// <summary>
        /// 计费总金额
        /// </summary>
        public int chargeMoney { get; set; }
        /// <summary>
        /// 实际支付总金额
        /// </summary>
        public int paidMoney { get; set; }
        /// <summary>
        /// 折扣总金额
        /// </summary>
        public int JMMoney { get; set; }
        /// <summary>
        /// 缴费时间
        /// </summary>
        public string payTime { get; set; }
        /// <summary>
        /// 1缴费2二维码缴费3开门记录
        /// </summary>
        public int chargeType { get; set; }
        /// <summary>
        /// 缴费来源
        /// </summary>
        public string chargeSource { get; set; }
        /// <summary>
        /// 操作人员
        /// </summary>
        public string userID { get; set; }
        /// <summary>
        /// 缴费终端ID
        /// </summary>
        public string stationNo { get; set; }
        /// <summary>
        /// 折扣信息列表
        /// </summary>
        public List<JMList> chargeJMList { get; set; }
        /// <summary>
        /// 折扣信息列表-优惠券
        /// </summary>
        public List<customJMList> customizedChargeJMList { get; set; }

        /// <summary>
        /// Numeric fields start at zero, so an unset chargeType does not match any of the 1, 2 or 3
        /// codes described on the property.
        /// </summary>
        public ParkChargeIn()
        {
            carCode = string.Empty;
            serial = string.Empty;
            chargeMoney = 0;
            paidMoney = 0;
            JMMoney = 0;
            payTime = string.Empty;
            chargeType = 0;
            chargeSource = string.Empty;
            userID = string.Empty;
            stationNo = string.Empty;
            // Both discount lists stay null when there are no discounts, so readers must treat
            // null as an empty list.
            chargeJMList = null;
            customizedChargeJMList = null;
        }
    }
    /// <summary>
    /// One discount entry by rule, type and code, with all three fields being integers that default
    /// to zero.
    /// </summary>
    public class JMList
    {
        /// <summary>
        /// 折扣类别
        /// </summary>
        public int discountRuleId { get; set; }
        /// <summary>
        /// 优惠类型
        /// </summary>
        public int discountType { get; set; }
        /// <summary>
        /// 优惠码
        /// </summary>
        public int discountCode { get; set; }

        public JMList()
        {
            discountRuleId = 0;
            discountType = 0;
            discountCode = 0;
        }

    }
    /// <summary>
    /// One coupon-style discount entry. Unlike JMList, its code is a string and it carries its own
    /// amount and time.
    /// </summary>
    public class customJMList
    {
        /// <summary>
        /// 折扣类别
        /// </summary>
        public int chargeJMType { get; set; }
        /// <summary>
        /// 折扣时间
        /// </summary>
        public string chargeJMTime { get; set; }
        /// <summary>
        /// 折扣金额
        /// </summary>
        public int chargeJMMoney { get; set; }
        /// <summary>
        /// 折扣码
        /// </summary>
        public string chargeJMCode { get; set; }

        public customJMList()
        {
            chargeJMType = 0;
            chargeJMTime = string.Empty;
            chargeJMMoney = 0;
            chargeJMCode = string.Empty;
        }
    }

    /// <summary>
    /// Reply to a parking payment. Only resCode 0 means success, and as plain fields with no
    /// constructor, resMsg stays null unless set.
    /// </summary>
    public class ParkChargeOut
    {
        /// <summary>
        /// 是否成功，成功：0
        /// </summary>
        public int resCode;
        /// <summary>
        /// 备注信息
        /// </summary>
        public string resMsg;
    }
}
