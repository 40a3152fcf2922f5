using System;

namespace ParkLib
{
  /// <summary>
  /// Reply envelope for a fee lookup. An ecode of 1 means success. Data is the only part to read,
  /// and only on success.
  /// </summary>
  public  class FindParkInfoRes
    {
        /// <summary>
        /// 返回码 1成功
        /// </summary>
        public int ecode;
        /// <summary>
        /// 返回消息（成功或错误信息）
        /// </summary>
        public string msg;
        /// <summary>
        /// 返回数据
        /// </summary>
        public FindParkInfoResitem Data;

        /// <summary>
        /// Car-park details and the current bill for one vehicle. Several fields arrive as strings,
        /// and callers must parse them.
        /// </summary>
        public class FindParkInfoResitem
        {
            /// <summary>
            /// 停车场名称
            /// </summary>
            public string unitName;
            /// <summary>
            /// 停车场编码
            /// </summary>
            public string parkCode;
            /// <summary>
            /// Carries no description, unlike the other address field below. Both addr and address
            /// can be present.
            /// </summary>
            public string addr;
            /// <summary>
            /// 唯一标识
            /// </summary>
            public string iden;
            /// <summary>
            /// 车牌号
            /// </summary>
            public string plateNum;
            /// <summary>
            /// 分色标志
            /// 1、蓝色，2、黑色，3、黄色，4、白色，5、绿色，0、未知颜色
            /// </summary>
            public int plateColor;
            /// <summary>
            /// 卡号
            /// </summary>
            public string cardNo;
            /// <summary>
            /// 图片
            /// </summary>
            public string picUrl;
            /// <summary>
            /// 类型
            /// 临时
            /// </summary>
            public int cardTypeId;
            /// <summary>
            /// 入场时间
            /// </summary>
            public DateTime inTime;
            /// <summary>
            /// 出场时间
            /// </summary>
            public string outTime;
            /// <summary>
            /// 停车时长
            /// </summary>
            public string parkTime;
            /// <summary>
            /// 停车时长（分钟数）
            /// </summary>
            public int parkTimeLong;
            /// <summary>
            /// 当前收费
            /// </summary>
            public double chargeMoney;
            /// <summary>
            /// 总优惠金额
            /// </summary>
            public double saleMoney;
            /// <summary>
            /// 还需要缴纳的费用
            /// </summary>
            public double payOfMoney;
            /// <summary>
            /// 缴费时间
            /// </summary>
            public string payTime;
            /// <summary>
            /// 总金额
            /// </summary>
            public double money;
           
            /// <summary>
            /// 订单号，出场时优惠后调用路边支付需要的参数
            /// </summary>
            public string orderNo;
            /// <summary>
            /// 停车场名称
            /// </summary>
            public string pname;
            /// <summary>
            /// 停车场地址
            /// </summary>
            public string address;
            /// <summary>
            /// 经度
            /// </summary>
            public string lng;
            /// <summary>
            /// 纬度
            /// </summary>
            public string lat;
            /// <summary>
            /// 总停车位，为0表示没有该信息
            /// </summary>
            public int parkTotalCount;
            /// <summary>
            /// 剩余车位，为0表示没有该信息
            /// </summary>
            public int parkEmptyCount;
            /// <summary>
            /// 0:正常，1:驾车者抵达时段，2：支付超时，3：离场超时
            /// </summary>
            public int outDelay;
        }
    }
}
