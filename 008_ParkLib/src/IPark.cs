namespace ParkLib
{
    /// <summary>
    /// 所有停车场必须建立的接口，以便扩展
    /// </summary>
    public interface IPark
    {
        /// <summary>
        /// 传入公共停车场参数
        /// </summary>
        /// <param name="parkBase"></param>
        void SetParkBase(ParkBase parkBase);

        /// <summary>
        /// 计费信息查询
        /// </summary>
        /// <param name="reqBillInfo"></param>
        /// <param name="billInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        bool GetBillInfo(ReqBillInfo reqBillInfo, out BillInfo billInfo, out string rMsg);

        /// <summary>
        /// 该方法出参改成付款信息类。
        /// </summary>
        /// <param name="reqBillInfo"></param>
        /// <param name="billInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        bool GetBillInfo(PaymentInfo reqBillInfo, out PayfinishInfo billInfo, out string rMsg);

        /// <summary>
        /// 离场缴费
        /// </summary>
        /// <param name="paymentInfo"></param>
        /// <param name="payfinishInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        bool BillPay(PaymentInfo paymentInfo, out PayfinishInfo payfinishInfo, out string rMsg);

        /// <summary>
        /// 停车费销售
        /// </summary>
        /// <param name="parkInfoReq"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        bool parkingFeeSale(PaymentInfo parkInfoReq, out string rMsg);

        /// <summary>
        /// 查询停车场收费情况
        /// </summary>
        /// <param name="findParkInfoReq"></param>
        /// <param name="findPark"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        bool findPunitInfo(FindParkInfoReq findParkInfoReq, out FindParkInfoRes findPark, out string rMsg);

        /// <summary>
        /// 查询优惠券
        /// </summary>
        /// <param name="reqCouponInfo"></param>
        /// <param name="responseInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        bool QueryCharge(ReqQueryChargeBody reqCouponInfo, out ResQueryCharge responseInfo, out string rMsg);

        /// <summary>
        /// 无车牌无进场信息缴费
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="responinfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        bool PayNote(PayNoteReqBody paramInfo, out PayNoteRes responinfo, out string rMsg);

        /// <summary>
        /// 登录获取token方法
        /// </summary>
        /// <param name="paymentInfo"></param>
        /// <param name="infoRes"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        bool LoginToken(PaymentInfo paymentInfo, out JHTYParkInfoRes infoRes, out string rMsg);
        /// <summary>
        /// Every car park connection must implement all members, including these two for cars
        /// without plates.
        /// </summary>
        bool UnlicensedCarsIn(ReqBillInfo reqBillInfo, out BillInfo billInfo, out string rMsg); /*无车牌车辆进场*/

        /// <summary>
        /// Like the rest, this reports success through the return value and puts any message in
        /// rMsg.
        /// </summary>
        bool UnlicensedCarsOut(ReqBillInfo reqBillInfo, out BillInfo billInfo, out string rMsg); /*无车牌车辆出场*/

    }
}
