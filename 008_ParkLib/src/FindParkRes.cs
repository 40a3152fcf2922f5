namespace ParkLib
{
    public class FindParkRes
    {
        /// <summary>
        /// 返回码（200为成功，其他为失败）
        /// </summary>
        public string code;
        /// <summary>
        /// 返回信息
        /// </summary>
        public string msg;
        /// <summary>
        /// 详细消息
        /// </summary>
        public OnParkingRoecrd data;

        public class OnParkingRoecrd
        {
            /// <summary>
            /// 流水号
            /// </summary>
            public string serialno;
            /// <summary>
            /// 车场编号
            /// </summary>
            public string parkCode;
            /// <summary>
            /// 车场名称
            /// </summary>
            public string parkName;
            /// <summary>
            /// 车牌号报文车牌名称(HaoMa)
            /// </summary>
            public string carId;
            /// <summary>
            /// 停车时间
            /// </summary>
            public string parkTime;
            /// <summary>
            /// 入场时间
            /// </summary>
            public string entryTime;
            /// <summary>
            /// 离场时间
            /// </summary>
            public string exitTime;
            /// <summary>
            /// 未支付金额
            /// </summary>
            public string unpaidAmt;
            /// <summary>
            /// 电子优惠金额
            /// </summary>
            public string elecCouponAmt;
            /// <summary>
            /// 已支付金额
            /// </summary>
            public string paidAmt;
            /// <summary>
            /// 总金额
            /// </summary>
            public string totalAmount;
            /// <summary>
            ///入口压缩照片（文件为文件ID）
            ///建议使用场景：获取停车缴费信息、获取停车订单信息并附加图片信息的场景
            ///</summary>
            public string inSmallPhoto;
            /// <summary>
            ///入口原始照片（文件为文件ID）
            ///建议使用场景：获取停车缴费信息、获取停车订单信息并附加图片信息的场景
            ///</summary>
            public string inPhoto;
        }


    }
}
