/*
 * Wraps CRM platform functions, one method per function. Each public method names its function,
 * passes its typed input to the private generic Request, and returns the deserialized output
 * through an out parameter. Request calls CrmUtil.apiBaseRequest in Crm mode and turns the reply
 * into a bool and a message. A call succeeds only when a result arrives, RetCode is "0", and
 * SubRetCode is empty or "0". Every call shares the one CrmUtil configured in the constructor, so
 * an instance targets a single URL and secret.
 */
using System.Collections.Generic;
using ICrmLib.Model;
using ICrmLib.Model.CashCard;
using ICrmLib.Model.Cent;
using ICrmLib.Model.Coupon;
using ICrmLib.Model.CouponCode;
using ICrmLib.Model.Park;
using ICrmLib.Model.Sale;
using ICrmLib.Model.vipCard;
using ICrmLib.Utils;

namespace ICrmLib
{
    /// <summary>
    /// 新百福(TELVOTIX)CRM平台接口：每个方法把入参作为JSON(format/timestamp/data)签名后POST到
    /// 平台的 op 方法（verifycode = MD5(secret + body + secret) 大写），RetCode 为 "0" 时把 Data 读入出参。
    /// 失败时返回 false，rMsg 为平台的 RetMsg（如 "未找到该会员"）或通讯错误信息。
    /// </summary>
    public class TelvotixBLL
    {
        /// <summary>
        /// Created with the instance and configured only in the constructor; every Request goes
        /// through it.
        /// </summary>
        private readonly CrmUtil crmUtil = new CrmUtil();

        /// <param name="apiBaseUrl">Crm接口地址（可带查询串，如 ?source=Wechat&amp;dest=KEY&amp;m_authId=0）</param>
        /// <param name="apiAppSecret">签名密钥</param>
        public TelvotixBLL(string apiBaseUrl, string apiAppSecret)
        {
            // Both settings are assigned here before any method can run, and Request has no other
            // source for them.
            crmUtil.TelvotixApiBaseUrl = apiBaseUrl;
            crmUtil.ApiAppSecret = apiAppSecret;
        }

        /// <summary>
        /// 请求平台方法并读取 Data
        /// </summary>
        private bool Request<P, R>(string apiName, string functionName, P paramInfo, out R resultInfo, out string rMsg)
        {
            // Set first so that every early return leaves resultInfo at default, which is null for
            // the class, string and list outputs used here.
            resultInfo = default(R);
            // rMsg is an out parameter of apiBaseRequest, so it is always assigned there. Its text
            // is kept when it already explains a null result.
            TelvotixApiResult<R> apiResult = crmUtil.apiBaseRequest<P, R>(ICrmLibType.Crm, apiName, functionName, paramInfo, out rMsg);
            if (apiResult == null)
            {
                // A null result that comes with no message gets a generic one. On this path a
                // false return therefore always carries text, while the RetCode and SubRetCode
                // paths pass the platform's text on as it is, even when empty.
                if (string.IsNullOrEmpty(rMsg))
                {
                    rMsg = "Crm接口请求失败";
                }
                return false;
            }
            // The comparison is with the exact string "0", so a code such as "00" or " 0" counts
            // as failure.
            if (apiResult.RetCode != "0")
            {
                rMsg = apiResult.RetMsg;
                return false;
            }
            // Checked only after RetCode passes, and a null or empty SubRetCode counts as success.
            // For example, RetCode "0" with SubRetCode "1" fails and returns SubRetMsg.
            if (!string.IsNullOrEmpty(apiResult.SubRetCode) && apiResult.SubRetCode != "0")
            {
                rMsg = apiResult.SubRetMsg;
                return false;
            }
            // Cleared on success, so an empty message goes with a true return.
            rMsg = string.Empty;
            // data is not checked here, so a successful call can still hand back null;
            // Get_TELVOTIX_CRM_VIP_CARDList guards for that.
            resultInfo = apiResult.data;
            return true;
        }

        /// <summary>
        /// 会员卡列表查询（TELVOTIX.CRM.VIP.GETVIPCARDLIST）
        /// </summary>
        public bool Get_TELVOTIX_CRM_VIP_CARDList(CRM_VIP_GETVIPCARD_P paramInfo, out CRM_VIPCARD[] cardInfos, out string rMsg)
        {
            Get_TELVOTIX_CRM_VIP_CARDList_Result res;
            // Request reads Data into the wrapper type Get_TELVOTIX_CRM_VIP_CARDList_Result, not
            // straight into an array.
            bool result = Request("会员卡列表查询", "TELVOTIX.CRM.VIP.GETVIPCARDLIST", paramInfo, out res, out rMsg);
            // A failed call or a null Data leaves res null, which makes cardInfos null. The bool
            // from Request is returned unchanged, so true together with null cardInfos is
            // possible.
            cardInfos = res == null ? null : res.vipCardInfos;
            return result;
        }

        /// <summary>
        /// 会员经验值查询（TELVOTIX.CRM.VIP.UPGRADEINFO）
        /// </summary>
        public bool Get_TELVOTIX_CRM_VIP_UPGRADEINFO(GetVIPGroupInfo_P paramInfo, ref CrmVipUpgradeInfo_R resultInfo, out string rMsg)
        {
            // resultInfo is ref here but passed on as out, so the caller's value is always
            // overwritten: with Data on success and with null on any failure.
            return Request("会员经验值查询", "TELVOTIX.CRM.VIP.UPGRADEINFO", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员卡基础信息查询（TELVOTIX.CRM.VIP.GETVIPCARD）
        /// </summary>
        public bool Get_TELVOTIX_CRM_VIP_CARDInfo(CRM_VIP_GETVIPCARD_P paramInfo, out CRM_VIPCARD resultInfo, out string rMsg)
        {
            // Takes the same input type as the card list call; only the function name and the
            // single CRM_VIPCARD output differ.
            return Request("会员卡基础信息查询", "TELVOTIX.CRM.VIP.GETVIPCARD", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员等级规则查询（TELVOTIX.CRM.VIP.GETVIPUPGRADEINFO）
        /// </summary>
        public bool Get_TELVOTIX_CRM_VIP_GETVIPUPGRADEINFO(GetVIPGroupInfo_P paramInfo, out CrmVipGroupInfo_R resultInfo, out string rMsg)
        {
            // Shares both input and output types with Get_TELVOTIX_CRM_VIP_GETVIPGROUPINFO. Only
            // the function string tells the two apart, so a wrong string calls the other function
            // without any type error.
            return Request("会员等级规则查询", "TELVOTIX.CRM.VIP.GETVIPUPGRADEINFO", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员分组查询（TELVOTIX.CRM.VIP.GETVIPGROUPINFO）
        /// </summary>
        public bool Get_TELVOTIX_CRM_VIP_GETVIPGROUPINFO(GetVIPGroupInfo_P paramInfo, out CrmVipGroupInfo_R resultInfo, out string rMsg)
        {
            // Same shapes as the upgrade-rule query above, with a different function string.
            return Request("会员分组查询", "TELVOTIX.CRM.VIP.GETVIPGROUPINFO", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员注册（TELVOTIX.CRM.VIP.REGISTER3）
        /// </summary>
        public bool Submit_TELVOTIX_CRM_VIP_REGISTER3(CRM_VIP_REGISTER3_P paramInfo, out CRM_VIP_REGISTER3_R resultInfo, out string rMsg)
        {
            // Returns CRM_VIP_REGISTER3_R, the same output type the certificate-based registration
            // below uses.
            return Request("会员注册", "TELVOTIX.CRM.VIP.REGISTER3", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员注册(证件)（TELVOTIX.CRM.VIP.ZCFREGISTER3）
        /// </summary>
        public bool Submit_TELVOTIX_CRM_VIP_ZCFREGISTER3(CRM_VIP_ZCFREGISTER3_P paramInfo, out CRM_VIP_REGISTER3_R resultInfo, out string rMsg)
        {
            // Sends CRM_VIP_ZCFREGISTER3_P instead of the plain registration input, but reads the
            // reply into the same CRM_VIP_REGISTER3_R.
            return Request("会员注册(证件)", "TELVOTIX.CRM.VIP.ZCFREGISTER3", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员证件类型查询（TELVOTIX.CRM.VIP.GETREGISTERTYPELIST）
        /// </summary>
        public bool Submit_TELVOTIX_CRM_VIP_GETREGISTERTYPELIST(CRM_VIP_ZMCARDTYPE_P paramInfo, out CRM_VIP_ZMCARDTYPE_R resultInfo, out string rMsg)
        {
            // Behaves like every other wrapper; the Submit prefix does not change how the call is
            // made.
            return Request("会员证件类型查询", "TELVOTIX.CRM.VIP.GETREGISTERTYPELIST", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员绑卡（TELVOTIX.CRM.VIP.BINGDCARD2）
        /// </summary>
        public bool Submit_TELVOTIX_CRM_VIP_BINGDCARD2(CRM_VIP_BINGDCARD2_P paramInfo, out CRM_VIP_BINGDCARD2_R resultInfo, out string rMsg)
        {
            // Returns CRM_VIP_BINGDCARD2_R. The unbinding call below uses a different input type
            // and returns only a string.
            return Request("会员绑卡", "TELVOTIX.CRM.VIP.BINGDCARD2", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员解绑（TELVOTIX.CRM.VIP.CANCELBINGDCARD2）
        /// </summary>
        public bool SubTELVOTIX_CRM_VIP_CANCELBINGDCARD2(CRM_VIP_CANCLEBIND_P paramInfo, out string resultInfo, out string rMsg)
        {
            // R is string here, so Data is taken as a plain string, and it is null on failure.
            return Request("会员解绑", "TELVOTIX.CRM.VIP.CANCELBINGDCARD2", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 修改会员信息（TELVOTIX.CRM.VIP.UPDATEVIPINFO）
        /// </summary>
        public bool Submit_TELVOTIX_CRM_VIP_UPDATEVIPINFO(UPDATEVIPINFO_P paramInfo, out UPDATEVIPINFO_R resultInfo, out string rMsg)
        {
            // On a false return resultInfo is null, and rMsg holds RetMsg, SubRetMsg or the
            // message from apiBaseRequest.
            return Request("修改会员信息", "TELVOTIX.CRM.VIP.UPDATEVIPINFO", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员码（TELVOTIX.CRM.VIP.GEVIPQRCODE）
        /// </summary>
        public bool Get_TELVOTIX_CRM_VIP_GEVIPQRCODE(CRM_VIP_GEVIPQRCODE_P paramInfo, out string resultInfo, out string rMsg)
        {
            // Data is read as a string, and interpreting that string is left to the caller.
            return Request("会员码", "TELVOTIX.CRM.VIP.GEVIPQRCODE", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员证件查询（TELVOTIX.CRM.VIP.GETVIPIDINFO）
        /// </summary>
        public bool Get_TELVOTIX_CRM_VIP_GETVIPIDINFO(CRM_VIP_GetVipIdInfo_P paramInfo, out CRM_VIP_VipIdCardList_R resultInfo, out string rMsg)
        {
            return Request("会员证件查询", "TELVOTIX.CRM.VIP.GETVIPIDINFO", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 修改会员证件（TELVOTIX.CRM.VIP.UPDATEVIPIDINFO）
        /// </summary>
        public bool Get_TELVOTIX_CRM_VIP_UPDATEVIPIDINFO(UpdateVipIdInfo_P paramInfo, out string resultInfo, out string rMsg)
        {
            // Despite the Get prefix, this sends an update; Data comes back as a string.
            return Request("修改会员证件", "TELVOTIX.CRM.VIP.UPDATEVIPIDINFO", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 修改会员邮箱（TELVOTIX.CRM.VIP.UPDATEVIPEMAIL）
        /// </summary>
        public bool Get_TELVOTIX_CRM_VIP_UPDATEVIPEMAIL(UPDATEVIPEMAIL_P paramInfo, out string resultInfo, out string rMsg)
        {
            // Like the certificate update above, this replies with a string Data.
            return Request("修改会员邮箱", "TELVOTIX.CRM.VIP.UPDATEVIPEMAIL", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员升级（TELVOTIX.CRM.VIP.UPDATEVIPTYPE_LJ）
        /// </summary>
        public bool SubmitTELVOTIX_CRM_VIP_UPDATEVIPTYPE_LJ(UpdateCardType_P paramInfo, out UpdateVipCardType_R resultInfo, out string rMsg)
        {
            return Request("会员升级", "TELVOTIX.CRM.VIP.UPDATEVIPTYPE_LJ", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员车牌绑定/解绑（TELVOTIX.CRM.VIP.UPDATECARNO）
        /// </summary>
        public bool Submit_TELVOTIX_CRM_VIP_UPDATECARNO(CRM_VIP_CARCONDITION_P paramInfo, out string resultInfo, out string rMsg)
        {
            // One function serves both binding and unbinding. The choice travels inside
            // CRM_VIP_CARCONDITION_P, not in this method.
            return Request("会员车牌绑定/解绑", "TELVOTIX.CRM.VIP.UPDATECARNO", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员车牌查询（TELVOTIX.CRM.VIP.GETVIPCARNO）
        /// </summary>
        public bool Get_TELVOTIX_CRM_VIP_GETVIPCARNO(CRM_VIP_INFO_P paramInfo, out CRM_VIP_CARITEM_R resultInfo, out string rMsg)
        {
            return Request("会员车牌查询", "TELVOTIX.CRM.VIP.GETVIPCARNO", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员消息列表（TELVOTIX.CRM.VIP.GETMESSAGELIST）
        /// </summary>
        public bool Get_CRM_MessageList(GETMESSAGELIST_P paramInfo, out MESSAGELIST_R resultInfo, out string rMsg)
        {
            return Request("会员消息列表", "TELVOTIX.CRM.VIP.GETMESSAGELIST", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员消息详情（TELVOTIX.CRM.VIP.GETMESSAGEINFO）
        /// </summary>
        public bool Get_CRM_MessageInfo(MESSAGEINFO_P paramInfo, out MESSAGEINFO_R resultInfo, out string rMsg)
        {
            // MESSAGEINFO_P is also the input for marking a message read below, so one object can
            // serve both calls.
            return Request("会员消息详情", "TELVOTIX.CRM.VIP.GETMESSAGEINFO", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员消息已读（TELVOTIX.CRM.VIP.UPDATEMESSAGESTATUS）
        /// </summary>
        public bool Update_TELVOTIX_CRM_VIP_UPDATEMESSAGESTATUS(MESSAGEINFO_P paramInfo, out string resultInfo, out string rMsg)
        {
            // Takes the same input as the detail query, but the reply is only a string.
            return Request("会员消息已读", "TELVOTIX.CRM.VIP.UPDATEMESSAGESTATUS", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 发送短信（TELVOTIX.CRM.VIP.SENDSMS）
        /// </summary>
        public bool Submit_TELVOTIX_CRM_VIP_SENDSMS(SendShortCode_P paramInfo, out SendShortCode_R resultInfo, out string rMsg)
        {
            return Request("发送短信", "TELVOTIX.CRM.VIP.SENDSMS", paramInfo, out resultInfo, out rMsg);
        }


        /// <summary>
        /// 会员积分变动记录（TELVOTIX.CRM.VIP.GETCENTRECORD）
        /// </summary>
        public bool Get_TELVOTIX_CRM_VIP_GETCENTRECORD(CRM_VIP_CENTRECORD_P paramInfo, out CRM_VIP_CENTRECORD_R resultInfo, out string rMsg)
        {
            // time_Begin and time_End are sent as empty strings unless the caller sets them,
            // because of their initializers.
            return Request("会员积分变动记录", "TELVOTIX.CRM.VIP.GETCENTRECORD", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 积分更新（TELVOTIX.CRM.VIP.UPDATECENT）
        /// </summary>
        public bool Submit_TELVOTIX_CRM_VIP_UPDATECENT(CRM_VIP_UPDATECENT_P paramInfo, out CRM_VIP_UPDATECENT_R resultInfo, out string rMsg)
        {
            // CRM_VIP_UPDATECENT_R declares no fields, so success shows only in the return value.
            // A CRM_VIP_UPDATECENTMSD_P instance also fits here, since it derives from the input
            // type.
            return Request("积分更新", "TELVOTIX.CRM.VIP.UPDATECENT", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 商户消费积分（TELVOTIX.CRM.VIP.CALCRSALEBILLCENT_WEB）
        /// </summary>
        public bool Submit_TELVOTIX_CRM_VIP_CALCRSALEBILLCENT_WEB(CRM_VIP_CALCRSALEBILLCENT_WEB_P paramInfo, out CRM_VIP_CALCRSALEBILLCENT_WEB_R resultInfo, out string rMsg)
        {
            // Returns GainCent and ValidCent as double, in the same shape as CRM_VIP_CENT_R.
            return Request("商户消费积分", "TELVOTIX.CRM.VIP.CALCRSALEBILLCENT_WEB", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 销售记录积分（TELVOTIX.CRM.VIP.CALCRSALEBILLCENT）
        /// </summary>
        public bool Submit_TELVOTIX_CRM_VIP_CALCRSALEBILLCENT(CRM_VIP_XSJL paramInfo, out CRM_VIP_XSJLR resultInfo, out string rMsg)
        {
            // CRM_VIP_XSJL declares no fields. The reply's point values are decimal, unlike the
            // double values of the web variant above.
            return Request("销售记录积分", "TELVOTIX.CRM.VIP.CALCRSALEBILLCENT", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 小票拍照积分（TELVOTIX.CRM.VIP.PICTUREPOINT）
        /// </summary>
        public bool Submit_BaiduOcr_Picture(CRM_BaiduocrPicture_P paramInfo, out CRM_PICTURECENT_R resultInfo, out string rMsg)
        {
            // Sends the recognized text lines in textInfo along with imageUrl and vipId. The reply
            // includes gainCent, saleMoney and status.
            return Request("小票拍照积分", "TELVOTIX.CRM.VIP.PICTUREPOINT", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 小票拍照积分记录（TELVOTIX.CRM.VIP.GETPICTUREPOINTRECORD）
        /// </summary>
        public bool Get_TELVOTIX_CRM_VIP_GETPICTUREPOINTRECORD(CRM_VIP_VIPINFO_P paramInfo, out CRM_VIP_PICTURERECORD_R resultInfo, out string rMsg)
        {
            // The input carries only vipId, and the reply holds a list of
            // CRM_VIP_PictureRecordInfo.
            return Request("小票拍照积分记录", "TELVOTIX.CRM.VIP.GETPICTUREPOINTRECORD", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 小票拍照积分确认（TELVOTIX.CRM.VIP.CONFIRMPICTUREPOINT）
        /// </summary>
        public bool Submit_TELVOTIX_CRM_VIP_CONFIRMPICTUREPOINT(CRM_VIP_CENTINFO_P paramInfo, out CRM_VIP_CENT_R resultInfo, out string rMsg)
        {
            // Sends jlbh and vipId, and reads the reply into CRM_VIP_CENT_R.
            return Request("小票拍照积分确认", "TELVOTIX.CRM.VIP.CONFIRMPICTUREPOINT", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员销售商品明细（TELVOTIX.CRM.VIP.GETSALEITEM）
        /// </summary>
        public bool Get_TELVOTIX_CRM_VIP_GETSALEITEM(CRM_VIP_GETSALEITEM_P paramInfo, out CRM_VIP_GETSALEITEM_R resultInfo, out string rMsg)
        {
            return Request("会员销售商品明细", "TELVOTIX.CRM.VIP.GETSALEITEM", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员销售记录（TELVOTIX.CRM.VIP.GETSALES）
        /// </summary>
        public bool Get_TELVOTIX_CRM_VIP_GETSALES(CRM_VIP_GETSALE_P paramInfo, out CRM_VIP_GETSALE_R resultInfo, out string rMsg)
        {
            return Request("会员销售记录", "TELVOTIX.CRM.VIP.GETSALES", paramInfo, out resultInfo, out rMsg);
        }


        /// <summary>
        /// 会员电子优惠券查询（TELVOTIX.CRM.VIP.GETCOUPON2）
        /// </summary>
        public bool Get_TELVOTIX_CRM_VIP_GETCOUPON2(CRM_VIP_GETCOUPON2_P paramInfo, out CRM_VIP_GETCOUPON2_R resultInfo, out string rMsg)
        {
            return Request("会员电子优惠券查询", "TELVOTIX.CRM.VIP.GETCOUPON2", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 领取优惠券（TELVOTIX.CRM.VIP.UPDATECOUPON）
        /// </summary>
        public bool Submit_TELVOTIX_CRM_VIP_UPDATECOUPON(CRM_VIP_UPDATECOUPON_P paramInfo, out CRM_VIP_UPDATECOUPON_R resultInfo, out string rMsg)
        {
            return Request("领取优惠券", "TELVOTIX.CRM.VIP.UPDATECOUPON", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员电子券账户变动（TELVOTIX.CRM.VIP.UPDATECOUPONACCOUNT）
        /// </summary>
        public bool SubmitTELVOTIX_CRM_VIP_UPDATECOUPONACCOUNT(CRM_UpdateVipCouponReq_P paramInfo, out string resultInfo, out string rMsg)
        {
            // Data comes back as a string; the change itself is described by the input's procType,
            // couponType and couponMoney.
            return Request("会员电子券账户变动", "TELVOTIX.CRM.VIP.UPDATECOUPONACCOUNT", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员编码券查询（TELVOTIX.CRM.VIP.GETCOUPONCODE2）
        /// </summary>
        public bool Get_TELVOTIX_CRM_VIP_GETCOUPONCODE2(CRM_VIP_GETCOUPONCODE2_P paramInfo, out CRM_VIP_GETCOUPONCODE2_R resultInfo, out string rMsg)
        {
            return Request("会员编码券查询", "TELVOTIX.CRM.VIP.GETCOUPONCODE2", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 发放编码券（TELVOTIX.CRM.VIP.SAVECODECOOUPON）
        /// </summary>
        public bool Submit_TELVOTIX_CRM_VIP_SAVECODECOOUPON(CRM_VIP_SAVECODECOOUPON_P paramInfo, out List<CRM_VIP_SAVECODECOOUPON> resultInfo, out string rMsg)
        {
            // R is a list, so Data is read straight into List<CRM_VIP_SAVECODECOOUPON> with no
            // wrapper type, unlike the card list query.
            return Request("发放编码券", "TELVOTIX.CRM.VIP.SAVECODECOOUPON", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 编码券失效（TELVOTIX.CRM.VIP.INVALIDATECOUPONCODE）
        /// </summary>
        public bool Submit_TELVOTIX_CRM_VIP_INVALIDATECOUPONCODE(CRM_VIP_INVALIDATECOUPONCODE_P paramInfo, out CRM_VIP_INVALIDATECOUPONCODE_R resultInfo, out string rMsg)
        {
            return Request("编码券失效", "TELVOTIX.CRM.VIP.INVALIDATECOUPONCODE", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 编码券二维码（TELVOTIX.CRM.VIP.GETCOUPONCODEQRCODE）
        /// </summary>
        public bool Get_TELVOTIX_CRM_VIP_GETCOUPONCODERQCODE(CRM_VIP_GETCOUPONCODEQRCODE_P paramInfo, out string resultInfo, out string rMsg)
        {
            // Sends BmqId and BmqCode, and returns Data as a string.
            return Request("编码券二维码", "TELVOTIX.CRM.VIP.GETCOUPONCODEQRCODE", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员消费电子券收款（TELVOTIX.CRM.VIP.TRANSCOUPONCODEPAYMENT）
        /// </summary>
        public bool SubmitTELVOTIX_CRM_VIP_TRANSCOUPONCODEPAYMENT(TransCouponCodePaymentReq_P paramInfo, out string resultInfo, out string rMsg)
        {
            // Data comes back as a string. The coupons go in codeCouponList, which is null unless
            // the caller sets it.
            return Request("会员消费电子券收款", "TELVOTIX.CRM.VIP.TRANSCOUPONCODEPAYMENT", paramInfo, out resultInfo, out rMsg);
        }


        /// <summary>
        /// 储值卡查询（TELVOTIX.CRM.VIP.GETCASHCARD）
        /// </summary>
        public bool Submit_TELVOTIX_CRM_VIP_GETCASHCARD(CRM_VIP_CZKINFO_P paramInfo, out CRM_VIP_CARDINFO_R resultInfo, out string rMsg)
        {
            // Returns one CRM_VIP_CARDINFO_R for the condition sent, not a list.
            return Request("储值卡查询", "TELVOTIX.CRM.VIP.GETCASHCARD", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 储值账户支付（TELVOTIX.CRM.VIP.SAVEMONEYTOACCOUNT）
        /// </summary>
        public bool Submit_TELVOTIX_CRM_VIP_SAVEMONEYTOACCOUNT(CRM_VIP_CZKRechargeInfo_P paramInfo, out CRM_VIP_CZKRETURNINFO_R resultInfo, out string rMsg)
        {
            // The reply gives balance and serverBillid. On a false return resultInfo is null, so
            // neither value can be read.
            return Request("储值账户支付", "TELVOTIX.CRM.VIP.SAVEMONEYTOACCOUNT", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 储值账户记录（TELVOTIX.CRM.VIP.GETVIPSAVEMONEYRECORD）
        /// </summary>
        public bool Submit_TELVOTIX_CRM_VIP_GETVIPSAVEMONEYRECORD(CRM_VIP_GETVIPPAYRECORD_P paramInfo, out CRM_VIP_PAYRECORD_R resultInfo, out string rMsg)
        {
            // vipId and year are sent, with year as a string; the reply's CashProcItems list holds
            // the entries.
            return Request("储值账户记录", "TELVOTIX.CRM.VIP.GETVIPSAVEMONEYRECORD", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员续费充值（TELVOTIX.CRM.VIP.RENEWAL）
        /// </summary>
        public bool Submit_TELVOTIX_CRM_VIP_RENEWAL(CRM_VIPCHARGE_P paramInfo, out string resultInfo, out string rMsg)
        {
            // The reply Data is a plain string.
            return Request("会员续费充值", "TELVOTIX.CRM.VIP.RENEWAL", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 付费会员规则（TELVOTIX.CRM.VIP.GETMEMBERPAYMENTINFO）
        /// </summary>
        public bool GetTELVOTIX_CRM_VIP_GETMEMBERPAYMENTINFO(CRM_VIP_MEMBERPAY_P paramInfo, out CRM_VIP_MEMBERPAYRETURN_R resultInfo, out string rMsg)
        {
            // On failure resultInfo is null, not an object with an empty MemberPayRuleInfoList, so
            // check the bool before reading the list.
            return Request("付费会员规则", "TELVOTIX.CRM.VIP.GETMEMBERPAYMENTINFO", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 付费会员购买（TELVOTIX.CRM.VIP.PAYMEMBERSHIP）
        /// </summary>
        public bool SubmitTELVOTIX_CRM_VIP_PAYMEMBERSHIP(CRM_VIP_MEMBERPAYINFO_P paramInfo, out MemberPayRuleResponse resultInfo, out string rMsg)
        {
            // MemberPayRuleResponse declares no fields, so only the bool and rMsg report the
            // outcome.
            return Request("付费会员购买", "TELVOTIX.CRM.VIP.PAYMEMBERSHIP", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 积分抵现规则（TELVOTIX.CRM.VIP.GETPOINTEXCHANGERULE）
        /// </summary>
        public bool SubmitTELVOTIX_CRM_VIP_GETPOINTEXCHANGERULE(CRM_VIP_CentExchage_P paramInfo, out CRM_VIP_CentExchange_R resultInfo, out string rMsg)
        {
            // CRM_VIP_CentExchange_R declares no fields, so this wrapper returns no rule values of
            // its own.
            return Request("积分抵现规则", "TELVOTIX.CRM.VIP.GETPOINTEXCHANGERULE", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 礼品卡充值会员账户预操作（TELVOTIX.CRM.VIP.PREPARETRANSVIPCARDRECHARGING）
        /// </summary>
        public bool PREPAREBFPLAT_CRM_VIP_PREPARETRANSVIPCARDRECHARGING(PrepareTransVipCardRechargingReq_R paramInfo, out PrepareTransCashCardRechargingResp_P resultInfo, out string rMsg)
        {
            // The first of three steps. Its output carries the transId that the confirm or cancel
            // call below sends back, together with transMoney.
            return Request("礼品卡充值会员账户预操作", "TELVOTIX.CRM.VIP.PREPARETRANSVIPCARDRECHARGING", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 礼品卡充值会员账户确认（TELVOTIX.CRM.VIP.CONFIRMTRANSVIPCARDRECHARGING）
        /// </summary>
        public bool CONFIRMBFPLAT_CRM_VIP_CONFIRMTRANSVIPCARDRECHARGING(TransVipCardRechargingReq_R paramInfo, out string resultInfo, out string rMsg)
        {
            // Uses the same input type as the cancel call; only the function name decides whether
            // the prepared recharge is confirmed or cancelled.
            return Request("礼品卡充值会员账户确认", "TELVOTIX.CRM.VIP.CONFIRMTRANSVIPCARDRECHARGING", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 礼品卡充值会员账户取消（TELVOTIX.CRM.VIP.CANCELTRANSVIPCARDRECHARGING）
        /// </summary>
        public bool CANCELBFPLAT_CRM_VIP_CANCELTRANSVIPCARDRECHARGING(TransVipCardRechargingReq_R paramInfo, out string resultInfo, out string rMsg)
        {
            // Sends the transId from the prepare step, and returns Data as a string.
            return Request("礼品卡充值会员账户取消", "TELVOTIX.CRM.VIP.CANCELTRANSVIPCARDRECHARGING", paramInfo, out resultInfo, out rMsg);
        }


        /// <summary>
        /// 会员停车时长查询（TELVOTIX.CRM.VIP.GETPARKTIMEINFO）
        /// </summary>
        public bool SubmitTELVOTIX_CRM_VIP_GETPARKTIMEINFO(CRM_VIP_GETPARKTIMEINFO_P paramInfo, out CRM_VIP_GETPARKTIMEINFO_R resultInfo, out string rMsg)
        {
            return Request("会员停车时长查询", "TELVOTIX.CRM.VIP.GETPARKTIMEINFO", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 会员停车时长赠送记录（TELVOTIX.CRM.VIP.PARKTIMEPROC）
        /// </summary>
        public bool SubmitTELVOTIX_CRM_VIP_PARKTIMEPROC(GET_VIP_PARKTIMEPROC_P paramInfo, out GET_VIP_PARKTIMEPROC_R resultInfo, out string rMsg)
        {
            return Request("会员停车时长赠送记录", "TELVOTIX.CRM.VIP.PARKTIMEPROC", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 兑换券停车时长查询（TELVOTIX.CRM.PARK.GETCODECOUPON）
        /// </summary>
        public bool SubmitTELVOTIX_CRM_PARK_GETCODECOUPON(GET_GETCODECOUPON_P paramInfo, out GET_GETCODECOUPON_R resultInfo, out string rMsg)
        {
            // This and the two calls below use the PARK group of function names instead of the VIP
            // group, yet they go through the same Crm-mode Request.
            return Request("兑换券停车时长查询", "TELVOTIX.CRM.PARK.GETCODECOUPON", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 停车场核销兑换券（TELVOTIX.CRM.PARK.CODECOUPON_WRITEOFF）
        /// </summary>
        public bool SubmitTELVOTIX_CRM_PARK_CODECOUPON_WRITEOFF(GET_Park_CODECOUPONWRITEOFF_P paramInfo, out GET_Park_CODECOUPONWRITEOFF_R resultInfo, out string rMsg)
        {
            return Request("停车场核销兑换券", "TELVOTIX.CRM.PARK.CODECOUPON_WRITEOFF", paramInfo, out resultInfo, out rMsg);
        }

        /// <summary>
        /// 停车反结账（TELVOTIX.CRM.PARK.CANCELPAYPROC）
        /// </summary>
        public bool SubmitTELVOTIX_CRM_PARK_CANCELPAYPROC(GET_PARK_CANCELPAYPROC_P paramInfo, out GET_PARK_CANCELPAYPROC_R resultInfo, out string rMsg)
        {
            // Failure handling is the same as for the other wrappers: null resultInfo and the
            // platform or transport message in rMsg.
            return Request("停车反结账", "TELVOTIX.CRM.PARK.CANCELPAYPROC", paramInfo, out resultInfo, out rMsg);
        }
    }
}
