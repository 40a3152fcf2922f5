using System;
using System.Collections.Generic;

namespace ParkLib
{
    /// <summary>
    /// Common reply envelope for this operator. A MessageCode of 200 is the only success value the
    /// adapter checks. IsSuccess is not consulted.
    /// </summary>
    public class FSZNYOut
    {
        /// <summary>
        /// 获取或设置  跳转Uml
        /// <para>Redirect=</para>
        /// </summary>
        /// <value>
        /// The redirect.
        /// </value>
        public string Redirect;

        /// <summary>
        /// 获取或设置  状态
        /// <para>IsSuccess=</para>
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is success; otherwise, <c>false</c>.
        /// </value>
        public bool IsSuccess;

        /// <summary>
        /// 获取或设置  状态码
        /// <para>MessageCode=</para>
        /// </summary>
        /// <value>
        /// The message code.
        /// </value>
        public int MessageCode;

        /// <summary>
        /// 获取或设置  msg
        /// <para>MessageContent=</para>
        /// </summary>
        /// <value>
        /// The message content.
        /// </value>
        public string MessageContent;

        /// <summary>
        /// 获取或设置  类型
        /// <para>DataType=</para>
        /// </summary>
        /// <value>
        /// The type of the data.
        /// </value>
        public string DataType;

        /// <summary>
        /// 获取或设置  参数
        /// <para>JsonParam=</para>
        /// </summary>
        /// <value>
        /// The json parameter.
        /// </value>
        public FSZNYOutitem JsonParam;
        /// <summary>
        /// Unlike the bill-lookup reply, where Result is an object, here it is plain text.
        /// </summary>
        public string Result;
        public string TradeNo;

        /// <summary>
        /// 参数
        /// </summary>
        /// <seealso cref="System.Object" />
        public class FSZNYOutitem
        {
            /// <summary>
            /// 获取或设置  压线车标记
            /// <para>IsLine=</para>
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is line; otherwise, <c>false</c>.
            /// </value>
            public bool IsLine;

            /// <summary>
            /// 获取或设置  记录编号
            /// <para>RecordCode=</para>
            /// </summary>
            /// <value>
            /// The record code.
            /// </value>
            public string RecordCode;

            /// <summary>
            /// 获取或设置  停车场编号
            /// <para>ParkingCode=</para>
            /// </summary>
            /// <value>
            /// The parking code.
            /// </value>
            public string ParkingCode;

            /// <summary>
            /// 获取或设置  车牌号
            /// <para>CarNo=</para>
            /// </summary>
            /// <value>
            /// The car no.
            /// </value>
            public string CarNo;

            /// <summary>
            /// 获取或设置  停车场名称
            /// <para>ParkingName=</para>
            /// </summary>
            /// <value>
            /// The name of the parking.
            /// </value>
            public string ParkingName;

            /// <summary>
            /// 获取或设置  出入场图片
            /// <para>ImageUrl=</para>
            /// </summary>
            /// <value>
            /// The image URL.
            /// </value>
            public string ImageUrl;

            /// <summary>
            /// 获取或设置  车辆类型 			0：临时车 1：储值车 2：月卡车 3：次卡车 4：优惠券车 5：绑定车牌车
            /// <para>CardType=</para>
            /// </summary>
            /// <value>
            /// The type of the card.
            /// </value>
            public string CardType;

            /// <summary>
            /// 获取或设置  入场时间
            /// <para>BeginTime=</para>
            /// </summary>
            /// <value>
            /// The begin time.
            /// </value>
            public string BeginTime;

            /// <summary>
            /// 获取或设置  可收费时间
            /// <para>ChargeableTime=</para>
            /// </summary>
            /// <value>
            /// The chargeable time.
            /// </value>
            public string ChargeableTime;

            /// <summary>
            /// 获取或设置 空闲车位
            /// <para>ParkingCard=</para>
            /// </summary>
            /// <value>
            /// The parking card.
            /// </value>
            public string ParkingCard;

            /// <summary>
            /// 获取或设置  停车费用
            /// <para>ParkingFee=</para>
            /// </summary>
            /// <value>
            /// The parking fee.
            /// </value>
            public string ParkingFee;

            /// <summary>
            /// 获取或设置  实际金额
            /// <para>ActualAmount=</para>
            /// </summary>
            /// <value>
            /// The actual amount.
            /// </value>
            public string ActualAmount;

            /// <summary>
            /// 获取或设置  卡号
            /// <para>CardNo=</para>
            /// </summary>
            /// <value>
            /// The card no.
            /// </value>
            public string CardNo;

            /// <summary>
            /// 获取或设置  免费时长
            /// <para>FreeTime=</para>
            /// </summary>
            /// <value>
            /// The free time.
            /// </value>
            public string FreeTime;

            /// <summary>
            /// 获取或设置  超时		用于计算超时收费               
            /// <para>OverTime=</para>
            /// </summary>
            /// <value>
            /// The over time.
            /// </value>
            public string OverTime;

            /// <summary>
            /// 获取或设置  收费政策编号
            /// <para>PaulCode=</para>
            /// </summary>
            /// <value>
            /// The paul code.
            /// </value>
            public string PaulCode;

            /// <summary>
            /// 获取或设置  结束时间
            /// <para>EndTime=</para>
            /// </summary>
            /// <value>
            /// The end time.
            /// </value>
            public DateTime EndTime;

            /// <summary>
            /// 获取或设置  停车费用上限
            /// <para>MaxPrice=</para>
            /// </summary>
            /// <value>
            /// The maximum price.
            /// </value>
            public decimal MaxPrice;

            /// <summary>
            /// 获取或设置  免费时长
            /// <para>MaxTime=</para>
            /// </summary>
            /// <value>
            /// The maximum time.
            /// </value>
            public decimal MaxTime;

            /// <summary>
            /// 获取或设置  多优惠券是否支持
            /// <para>IsMoreCoupon=</para>
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is more coupon; otherwise, <c>false</c>.
            /// </value>
            public bool IsMoreCoupon;

            /// <summary>
            /// 获取或设置  最终支付时间(中止后导致无法计算费用，无法支付时间。)
            /// <para>FinalPaymentTime=</para>
            /// </summary>
            /// <value>
            /// The final payment time.
            /// </value>
            public DateTime FinalPaymentTime;

            /// <summary>
            /// 优惠券列表
            /// </summary>
            /// <seealso cref="System.Object" />
            public List<MCoupon> CouponList;

            /// <summary>
            /// 获取或设置  卡出场超时后是否能使用优惠券抵扣费用
            /// <para></para><para></para>
            /// TimeoutUseCoupon=</summary>
            /// <value>
            /// The timeout use coupon.
            /// </value>
            public int TimeoutUseCoupon;

            /// <summary>
            /// 获取或设置  是否锁定0 :解锁1 :锁定
            /// <para></para><para></para>
            /// LockStatus=</summary>
            /// <value>
            /// The lock status.
            /// </value>
            public int LockStatus;

            /// <summary>
            /// 优惠券列表
            /// </summary>
            /// <seealso cref="System.Object" />
            public class MCoupon
            {

                /// <summary>
                /// 获取或设置  优惠名称
                /// <para>MerchantName=</para>
                /// </summary>
                /// <value>
                /// The name of the merchant.
                /// </value>
                public string MerchantName;

                /// <summary>
                /// 获取或设置  优惠券类型  1:金额优惠券;2:时长优惠券;3:折扣优惠券;4:尊享停车卡;5:尊享停车卡(时长)
                /// <para>CouponType=</para>
                /// </summary>
                /// <value>
                /// The type of the coupon.
                /// </value>
                public int CouponType;

                /// <summary>
                /// 获取或设置  优惠券值
                /// <para>优惠券面值,代表(优惠券类型):金额(1),时长(秒)(2),折扣(5折为50)(3)</para>
                /// <para>CouponValue=</para>
                /// </summary>
                /// <value>
                /// The coupon value.
                /// </value>
                public decimal CouponValue;

                /// <summary>
                /// 获取或设置  优惠券编码
                /// <para>CouponCode=</para>
                /// </summary>
                /// <value>
                /// The coupon code.
                /// </value>
                public int CouponCode;

                /// <summary>
                /// 获取或设置 优惠券标记 0分享优惠，1支付宝微信优惠, 2现金优惠
                /// <para></para><para></para>
                /// FavorableType=</summary>
                /// <value>
                /// The type of the favorable.
                /// </value>
                public int FavorableType;

                /// <summary>
                /// 获取或设置  有效期(yyyy-MM-dd HH:mm:ss)
                /// <para>EndTime=</para>
                /// </summary>
                /// <value>
                /// The end time.
                /// </value>
                public string EndTime;

                /// <summary>
                /// 获取或设置  优惠券描述
                /// <para>CouponDescribe=</para>
                /// </summary>
                /// <value>
                /// The coupon describe.
                /// </value>
                public string CouponDescribe;

                /// <summary>
                /// 获取或设置  优惠券名称
                /// <para>CouponName=</para>
                /// </summary>
                /// <value>
                /// The name of the coupon.
                /// </value>
                public string CouponName;

                /// <summary>
                /// 获取或设置  优惠券使用状态0:可用1:不可用
                /// <para></para><para></para>
                /// UseStatus=</summary>
                /// <value>
                /// The use status.
                /// </value>
                public int UseStatus;

                /// <summary>
                /// 获取或设置  是否自动使用优惠券（判断长停）0:可用1:不可用
                /// <para></para><para></para>
                /// IsAuto=</summary>
                /// <value>
                /// The is automatic.
                /// </value>
                public int IsAuto;
            }
        }
    }
}
