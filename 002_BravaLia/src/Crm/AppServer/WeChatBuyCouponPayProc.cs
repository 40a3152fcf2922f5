/*
 * Runs once a WeChat payment for buying a coupon has succeeded. It reads the paid record by its
 * code, loads the matching coupon-purchase rule for that bill, card type and coupon, and checks
 * the purchase limits through conformBuyCouponLimit. Only if no message has been set by then does
 * it build the gift parameters and pass them to PromProc.SetPromGift. The caller's DbCommand is
 * reused for every query, so parameters are cleared and each reader is closed before the next
 * statement. Errors come back through msg, and an empty msg marks the success path.
 */
using System;
using System.Data.Common;
using System.Text;
using BravaLia.Pub;

namespace BravaLia.Crm.AppServer
{
    public partial class WeChatBuyCouponPayProc
    {
        //微信钱买券支付成功后执行的方法
        private static void BuyCouponSuccess(out string msg, DbCommand cmd, WeChatPaySuccessCondition condition, int vipId, DateTime serverTime, int seq)
        {
            // msg starts empty because the later steps treat an empty msg as "no error so far";
            // the check before issuing the coupon depends on it.
            msg = string.Empty;
            
            #region get temp info!

            //临时数据集
            DbDataReader tempDataReader = null;
            StringBuilder SB = new StringBuilder();
            //临时分店id
            int storeId = 0;
            //临时卡类型
            int cardType = 0;
            //临时卡号(假如是会员发生修改则需要替换成会员卡卡号)
            string cardCode = string.Empty;
            //临时券号
            int couponId = 0;
            //临时券面值
            double couponMoney = 0;
            //临时券数量
            int couponCount = 1;
            //临时券有效期
            DateTime couponValidDate = DateTime.MinValue;
            //临时规则单据编号
            int billId = 0;
            // Defaults to the server time and is replaced by the bill time (DJSJ) when the payment
            // record is found; this date is what the limit check counts against.
            System.DateTime currentDate = serverTime;

            WeChatPayBuyCouponRule tempBuyCouponRule = new WeChatPayBuyCouponRule();


            // The command comes from the caller and may still carry parameters, so it is cleared
            // before the CODE parameter is added.
            cmd.Parameters.Clear();
            #region 取单据信息

            SB.Length = 0;//精简接口，取出单据相关字段，减少后面的处理工作
            SB.Append(" select a.YHQID,a.YHQJSRQ,a.SETMONEY,a.SL,b.HYKTYPE,b.HYK_NO,a.BILLMDID,b.GZJLBH,b.DJSJ from WX_PAYJL_YHQ a,WX_PAYJL b");
            // The placeholder text is built for the connection's provider, and the matching value
            // is bound after the text is set (max length 32).
            SB.Append(" where a.CODE=b.CODE and a.CODE=").Append(BravaLia.Pub.DbUtils.SpellSqlParameter(cmd.Connection, "CODE"));
            cmd.CommandText = SB.ToString();
            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");//增加日志记录
            BravaLia.Pub.DbUtils.AddStrInputParameterAndValue(cmd, 32, "CODE", condition.code);
            tempDataReader = cmd.ExecuteReader();
            // Only the first row is used; if none matches, every temp keeps its default and billId
            // stays 0, which leads to the rule error below.
            if (tempDataReader.Read())
            {

                //取出券号
                couponId = DbUtils.GetInt(tempDataReader, 0);
                //取出券有效期
                couponValidDate = DbUtils.GetDateTime(tempDataReader, 1).Date;
                //取出券面值
                couponMoney = DbUtils.GetDouble(tempDataReader, 2);
                //取出券数量
                couponCount = DbUtils.GetInt(tempDataReader, 3);
                //取出卡类型
                cardType = DbUtils.GetInt(tempDataReader, 4);
                //避免信息未空报错
                cardCode = DbUtils.GetString(tempDataReader, 5);
                //取出门店ID
                storeId = DbUtils.GetInt(tempDataReader, 6);
                //取出单据号
                billId = DbUtils.GetInt(tempDataReader, 7);
                //"billDate"
                currentDate = DbUtils.GetDateTime(tempDataReader, 8);
            }
            // The reader must be closed before the same command runs another statement.
            tempDataReader.Close();

            cmd.Parameters.Clear();

            #endregion

            // A missing record or a zero or negative rule bill number ends the process here with
            // an error message, and nothing is issued.
            if (!(billId > 0))
            {
                msg = "规则错误！";
            }
            else
            {
                #region 判断有效期 带日期字段筛选单据SHR

                SB.Length = 0;
                SB.Append(" select A.PAYMONEY,A.YHQID,A.YHQJE,A.JSRQ,A.LIMIT1,A.LIMITCONTENT,A.LIMIT_HY,A.LIMITCONTENT_HY");
                SB.Append(" ,B.LIMIT_HYKTYPE,B.LIMITCONTENT_HYKTYPE,A.LIMIT_DAY,A.LIMITCONTENT_DAY ");//精简接口
                SB.Append(" from WX_BUGCOUPONDYDITEM A,WX_BUGCOUPONDYDITEM_HYKTYPE B");
                // Bill, card type and coupon are integers appended into the SQL text, so this
                // query needs no parameters.
                SB.Append(" where  A.JLBH=").Append(billId);
                SB.Append(" and B.HYKTYPE=").Append(cardType);
                SB.Append(" and A.YHQID=").Append(couponId);
                SB.Append(" and A.JLBH=B.JLBH and A.YHQID=B.YHQID ");
                cmd.CommandText = SB.ToString();
                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");//增加日志记录
                tempDataReader = cmd.ExecuteReader();
                // If no rule row matches, tempBuyCouponRule keeps its default field values and is
                // still passed to the limit check.
                if (tempDataReader.Read())
                {

                    tempBuyCouponRule.cardType = cardType;//取出卡类型
                    tempBuyCouponRule.billId = billId;//单据id
                    tempBuyCouponRule.payMoney = DbUtils.GetInt(tempDataReader, 0);//参与用券最低金额
                    tempBuyCouponRule.couponId = DbUtils.GetInt(tempDataReader, 1);//券编号
                    tempBuyCouponRule.couponMoney = DbUtils.GetDouble(tempDataReader, 2);//字段5	YHQJE	C(18,6)	0	0	否	优惠券面额
                    tempBuyCouponRule.validDate = DbUtils.GetDateTime(tempDataReader, 3);//字段6	YHQJSRQ	D(8)	0	0	否	优惠券结束时间
                    tempBuyCouponRule.limitNumber = DbUtils.GetInt(tempDataReader, 4);//字段7	LIMIT1	N(6)	0	0	是	每人可领
                    tempBuyCouponRule.limitContent = DbUtils.GetString(tempDataReader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);//字段8	LIMITCONTENT	C(36)	0	0	是	提示语
                    tempBuyCouponRule.limitNumberVip = DbUtils.GetInt(tempDataReader, 6);//字段9 LIMIT_HY 整数(20)   0  0  False  会员可领取数量
                    tempBuyCouponRule.limitContentVip = DbUtils.GetString(tempDataReader, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);//字段10	LIMITCONTENT_HY	memo(250)	20	0	False	会员提示内容
                    tempBuyCouponRule.limitNumber_VipType = DbUtils.GetInt(tempDataReader, 8);//字段10	LIMIT_HYKTYPE	memo(10)	10	0	False	会员卡类型可领
                    tempBuyCouponRule.limitContent_VipType = DbUtils.GetString(tempDataReader, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);//字段10	LIMITCONTENT_HYKTYPE	memo(250)	20	0	False	会员卡类型提示内容
                    tempBuyCouponRule.limitNumber_Day = DbUtils.GetInt(tempDataReader, 10);//字段7	LIMIT_DAY	N(6)	0	0	是	1日发券上限
                    tempBuyCouponRule.limitContent_Day = DbUtils.GetString(tempDataReader, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 10000);//字段8	LIMITCONTENT_Day	C(36)	0	0	是	等级限制内容提示
                }
                tempDataReader.Close();

                cmd.Parameters.Clear();

                #endregion

                // Converts the store id from the payment record into the store code that the
                // change-account parameters need.
                string storeCode = CrmPubUtils.GetMDDM(cmd, storeId);

                //获取客户当前优惠券的发放数量
                bool isOk = false;

                // Checks the bought quantity against the rule's limits for this openid at the bill
                // date; the method may set msg itself.
                isOk = conformBuyCouponLimit(out msg, cmd, couponCount, currentDate, tempBuyCouponRule, 1, condition.openid);

                // A failed check that leaves no message gets a generic over-limit message, while
                // any message the check wrote is kept as is.
                if (!isOk && string.IsNullOrEmpty(msg))//无错、欠发情况返回
                {
                    msg = "券已超过限制数量，无法发放！";
                }

                #endregion
                // Reached with an empty msg only when the bill was found and the limit check
                // passed without a message.
                if (msg.Length == 0)
                {
                    WeChatChangeAccoutParameters tempParameter = new WeChatChangeAccoutParameters();
                    // seq, the caller's sequence, becomes the change-account bill id, separate
                    // from the rule bill id read above.
                    tempParameter.billId = seq;
                    tempParameter.storeId = storeId;
                    tempParameter.serverTime = serverTime;
                    tempParameter.vipId = vipId;
                    tempParameter.vipType = cardType;
                    tempParameter.WeChatType = 9;//微信优惠券规则
                    tempParameter.note = "微信钱买券";
                    tempParameter.pointType = 0;
                    tempParameter.cardCode = cardCode;
                    tempParameter.crmType = 1;
                    // Flags that a deposit record is wanted; the gift item below sets the same
                    // flag.
                    tempParameter.isNeedDepositRecord = 1;
                    tempParameter.code = condition.code;
                    tempParameter.storeCode = storeCode;

                    // The gift is typed as a coupon (giftType 1) whose id, face value and end date
                    // come from the payment record, not from the rule row.
                    WeiXinOpenCardRuleBillItem tempPromSetPromGiftPara = new WeiXinOpenCardRuleBillItem();
                    tempPromSetPromGiftPara.couponMoney = couponMoney;
                    tempPromSetPromGiftPara.giftType = 1;
                    tempPromSetPromGiftPara.giftId = couponId;
                    tempPromSetPromGiftPara.vipType = cardType;
                    tempPromSetPromGiftPara.couponValidDate = couponValidDate;
                    tempPromSetPromGiftPara.isNeedDepositRecord = 1;

                    WeChatBillPrimaryKey parameter = new WeChatBillPrimaryKey();
                    // The primary key is derived from the gift item first, and SetPromGift then
                    // overwrites msg with its own result.
                    PromProc.GetPromPrimaryKey(tempPromSetPromGiftPara, out parameter);
                    PromProc.SetPromGift(out msg, cmd, tempPromSetPromGiftPara, parameter, tempParameter);
                }
            }
        }

        /// <summary>
        /// Handles a successful parking payment by returning an empty message; it does not touch
        /// the command.
        /// </summary>
        private static void PayParkingSuccess(out string msg, DbCommand cmd, WeChatPaySuccessCondition condition, int publicid)
        {
            msg = string.Empty;
        }

    }
}
