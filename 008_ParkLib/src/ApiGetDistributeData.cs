using Newtonsoft.Json;
using System;

namespace ParkLib
{
   /// <summary>
   /// Reply for the lookup by exit lane. Result is an object here and is filled only when
   /// MessageCode is 200.
   /// </summary>
   public class ApiGetDistributeData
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
        /// 获取或设置  未领优惠券
        /// <para>Result=</para>
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public ApiGetDistributeDataitem Result;

        /// <summary>
        /// 未领优惠券500
        /// </summary>
        /// <seealso cref="System.Object" />
        public class ApiGetDistributeDataitem
        {
            /// <summary>
            /// 获取或设置  收费金额表编号
            /// </summary>
            /// <value>
            /// The amount code.
            /// </value>
            public string AmountCode;

            /// <summary>
            /// 获取或设置  线上收费记录编号
            /// </summary>
            /// <value>
            /// The line record code.
            /// </value>
            public string LineRecordCode;

            /// <summary>
            /// 获取或设置  停车场编号
            /// </summary>
            /// <value>
            /// The parking code.
            /// </value>
            public string ParkingCode;

            /// <summary>
            /// 获取或设置  车牌号
            /// </summary>
            /// <value>
            /// The car no.
            /// </value>
            public string CarNo;

            /// <summary>
            /// 获取或设置  停车卡号
            /// </summary>
            /// <value>
            /// The card no.
            /// </value>
            public string CardNo;

            /// <summary>
            /// 获取或设置  卡类型 0：临时卡 1：储值卡 2：月卡 3：次卡 4：优惠券 5：绑定车牌
            /// </summary>
            /// <value>
            /// The type of the card.
            /// </value>
            public string CardType;

            /// <summary>
            /// 获取或设置  车辆类型
            /// </summary>
            /// <value>
            /// The type of the car.
            /// </value>
            public string CarType;

            /// <summary>
            /// 获取或设置  地磁颜色
            /// </summary>
            /// <value>
            /// The color.
            /// </value>
            public string Color;

            /// <summary>
            /// 获取或设置  图片
            /// </summary>
            /// <value>
            /// The image.
            /// </value>
            public string Img;

            /// <summary>
            /// 获取或设置  入场时间
            /// </summary>
            /// <value>
            /// The admission date.
            /// </value>
            public DateTime AdmissionDate;

            /// <summary>
            /// 获取或设置  地磁入场时间
            /// </summary>
            /// <value>
            /// The land sense date.
            /// </value>
            public DateTime LandSenseDate;

            /// <summary>
            /// 获取或设置  线上收费时间
            /// <para>LineDate=</para>
            /// </summary>
            /// <value>
            /// The line date.
            /// </value>
            public DateTime LineDate;

            /// <summary>
            /// 获取或设置  计费时间
            /// </summary>
            /// <value>
            /// The pay date.
            /// </value>
            public DateTime PayDate;

            /// <summary>
            /// 获取或设置  停车时长(S)
            /// </summary>
            /// <value>
            /// The long stop.
            /// </value>
            public int LongStop;

            /// <summary>
            /// 获取或设置  当前停车费
            /// </summary>
            /// <value>
            /// The amount.
            /// </value>
            public decimal Amount;

            /// <summary>
            /// 获取或设置  已优惠金额
            /// </summary>
            /// <value>
            /// The discount amount.
            /// </value>
            public decimal DiscountAmount;
        }
    }
}
