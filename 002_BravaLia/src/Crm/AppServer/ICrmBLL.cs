/*
 * Wraps calls to the ICrmLib CRM service behind methods that take the app's own request models and
 * return the app's own result models. A method may check its input first. It then copies fields
 * into an ICrmLib request object, builds a new TelvotixBLL from ApiBaseUrl and ApiAppSecret, and
 * copies the response back. Outcome is a bool plus a message in rMsg. The address and secret come
 * from static fields that are filled lazily from CrmAppServerPlatform configuration and shared by
 * all instances. Some methods catch exceptions, log them through Log_Error and put a fixed busy
 * message in rMsg. PrepareGiftCardTrans returns a transId that ConfirmGiftCardTrans and
 * ChanelGiftCardTrans take in their request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICrmLib;
using ICrmLib.Model.vipCard;
using ICrmLib.Model.Cent;
using ICrmLib.Model.Coupon;
using ICrmLib.Model.CouponCode;
using ICrmLib.Model.Sale;
using System.Security.Cryptography;
using CRMAppServerProc.src.Crm.Server;
using System.IO.Compression;
using static System.Net.Mime.MediaTypeNames;
using Newtonsoft.Json;
namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Icrm系统相关服务能力
    /// </summary>
    public class ICrmBLL
    {            
        /// <summary>
        /// Cache for the CRM root address, shared by every instance. It stays empty until a
        /// non-empty Crmurl is read, so a setting that is null or empty is looked up again on every
        /// access.
        /// </summary>
        private static string api_BaseUrl = string.Empty;
        /// <summary>
        /// Cache for the CRM secret. ApiAppSecret fills it from CrmSecret using the same lazy rule
        /// as the address.
        /// </summary>
        private static string api_appSecret = string.Empty;

        /// <summary>
        /// Crm接口环境根地址
        /// </summary>
        public static string ApiBaseUrl
        {
            // Read on every CRM call in this class. Only the root address is cached; CrmKey and
            // m_authId are read fresh on each access, so a change in either shows up on the next
            // call without a restart.
            get
            { 
                if (string.IsNullOrEmpty(api_BaseUrl))
                {
                    // If Crmurl is null, the cache stays empty and the root part of the returned
                    // string is empty. What remains is only the query part, starting with "?".
                    if (CrmAppServerPlatform.Configsever.Crmurl != null)
                    {
                        api_BaseUrl = CrmAppServerPlatform.Configsever.Crmurl;
                    }
                }
                // Fetched on each access and never cached, unlike the root address.
                string m_authId = BaseUtil.getMAuthid();
                // The resulting address has the form base?source=Wechat&dest=key&m_authId=id.
                // Every TelvotixBLL created in this class gets this address.
                return api_BaseUrl + "?source=Wechat&dest=" + CrmAppServerPlatform.Configsever.CrmKey + "&m_authId=" + m_authId;
            }
        }

        /// <summary>
        /// Crm接口AppSecret
        /// </summary>
        public static string ApiAppSecret
        {
            // Returns an empty string while CrmSecret is null. Once a non-empty value is cached,
            // later changes to CrmSecret are not seen by this property.
            get
            {
                if (string.IsNullOrEmpty(api_appSecret))
                {
                    if (CrmAppServerPlatform.Configsever.CrmSecret != null)
                    {
                        api_appSecret = CrmAppServerPlatform.Configsever.CrmSecret;
                    }
                }
                return api_appSecret;
            }
        }


        /// <summary>
        /// Cache fields for a second CRM endpoint configured under Configsever_mzk. They are filled
        /// with the same lazy, fill-once-non-empty rule as api_BaseUrl and api_appSecret.
        /// </summary>
        private static string api_BaseUrl_mzk = string.Empty;
        private static string api_appSecret_mzk = string.Empty;

        /// <summary>
        /// Crm接口环境根地址
        /// </summary>
        public static string ApiBaseUrl_mzk
        {
            // Builds the same query string as ApiBaseUrl, but from Configsever_mzk's address and
            // key. It still fetches a fresh m_authId on each access.
            get
            {
                if (string.IsNullOrEmpty(api_BaseUrl_mzk))
                {
                    if (CrmAppServerPlatform.Configsever_mzk.Crmurl != null)
                    {
                        api_BaseUrl_mzk = CrmAppServerPlatform.Configsever_mzk.Crmurl;
                    }
                }
                string m_authId = BaseUtil.getMAuthid();
                return api_BaseUrl_mzk + "?source=Wechat&dest=" + CrmAppServerPlatform.Configsever_mzk.CrmKey + "&m_authId=" + m_authId;
            }
        }

        /// <summary>
        /// Crm接口AppSecret
        /// </summary>
        public static string ApiAppSecret_mzk
        {
            // Mirror of ApiAppSecret for Configsever_mzk: cached once non-empty, and empty while
            // CrmSecret is null.
            get
            {
                if (string.IsNullOrEmpty(api_appSecret_mzk))
                {
                    if (CrmAppServerPlatform.Configsever_mzk.CrmSecret != null)
                    {
                        api_appSecret_mzk = CrmAppServerPlatform.Configsever_mzk.CrmSecret;
                    }
                }
                return api_appSecret_mzk;
            }
        }


        #region 会员服务

        /// <summary>
        /// CRM会员服务-查询会员信息
        /// </summary>
        /// <param name="paramInfo">查询条件参数</param>
        /// <param name="cardInfo">返回会员卡基础信息</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns>查询结果</returns>
        public bool GetVipCardInfo(GetVipCardInfo_P paramInfo, out VipCardInfo cardInfo, out string rMsg)
        {
            // Outputs are set before anything else, so every early return leaves cardInfo null
            // unless a member was fully mapped below.
            cardInfo = null;
            rMsg = string.Empty;
            bool result = false;

            try
            {
                // Only condType and condValue go to the CRM. The wrapper methods below choose
                // condType 1, 2, 3 or 5 for member id, card number, mobile or UnionId.
                ICrmLib.Model.vipCard.CRM_VIP_GETVIPCARD_P param = new ICrmLib.Model.vipCard.CRM_VIP_GETVIPCARD_P()
                {
                    condType = paramInfo.condType,
                    condValue = paramInfo.condValue
                };
                ICrmLib.Model.vipCard.CRM_VIPCARD cardInfos = null;
                // A new TelvotixBLL is built per call, using the address and secret as they are at
                // that moment, including a fresh m_authId.
                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
                result = bll.Get_TELVOTIX_CRM_VIP_CARDInfo(param, out cardInfos, out rMsg);
                // A card with vipId 0 or less counts as no match, even when the call reported
                // success. In that case cardInfo stays null and the library's result is passed on.
                if (!result || cardInfos == null || cardInfos.vipId <= 0)
                {
                    // The CRM's not-found message is turned into success with an empty rMsg and a
                    // null cardInfo. Callers therefore tell "no such member" apart from an error
                    // by checking cardInfo, not the bool. Example: a mobile with no card gives
                    // true, null and "".
                    if("未找到该会员".Equals(rMsg))
                    {
                        rMsg = string.Empty;
                        return true;
                    }

                    // Any other no-match case returns the library's flag and message. This can be
                    // true when the call succeeded but returned no usable card.
                    return result;
                }
                // From here the member exists. Top-level fields are copied one by one, with jkrq
                // mapped to registerDate, unionid to unionId and invalidCent to invalidcent.
                cardInfo = new VipCardInfo();
                cardInfo.vipId = cardInfos.vipId;
                cardInfo.vipCode = cardInfos.vipCode;
                cardInfo.vipCardType = cardInfos.vipCardType;
                cardInfo.vipCardTypeName = cardInfos.vipCardTypeName;
                cardInfo.validDate = cardInfos.validDate;
                cardInfo.validPoint = cardInfos.validPoint;
                cardInfo.curPeriodMoney = cardInfos.curPeriodMoney;
                cardInfo.mobile = cardInfos.mobile;
                cardInfo.vipName = cardInfos.vipName;
                cardInfo.registerDate = cardInfos.jkrq;
                cardInfo.unionId = cardInfos.unionid;
                cardInfo.idCardCode = cardInfos.idCardCode;
                cardInfo.gender = cardInfos.gender;               
                cardInfo.birthday = cardInfos.birthday;
                cardInfo.address = cardInfos.address;
                cardInfo.email = cardInfos.email;
                cardInfo.storeid = cardInfos.storeid;
                cardInfo.storecode = cardInfos.storecode;
                cardInfo.status = cardInfos.status;
                cardInfo.invalidcent = cardInfos.invalidCent;
                cardInfo.invalidCentDate = cardInfos.invalidCentDate;
                cardInfo.balance = cardInfos.balance;
                cardInfo.couponNum = cardInfos.couponNum;
                cardInfo.needpoint = cardInfos.needpoint;

                cardInfo.nextvipType = cardInfos.nextvipType;
                cardInfo.nextvipTypeName = cardInfos.nextvipTypeName;
                cardInfo.upgradeMode = cardInfos.upgradeMode;
                cardInfo.isPremium = cardInfos.isPremium;
                cardInfo.cardCost = cardInfos.cardCost;
                cardInfo.payDate = cardInfos.payDate;
                cardInfo.payValidDate = cardInfos.payValidDate;
                // All six lists are created empty before filling. A found member therefore always
                // has non-null lists, even when the CRM sends none.
                cardInfo.VipPointList = new System.Collections.Generic.List<VipCard_PointSroreInfo>();
                cardInfo.VipGroups = new System.Collections.Generic.List<VipCard_GroupInfo>();
                cardInfo.idCardLists = new System.Collections.Generic.List<idCardLists>();
                cardInfo.VipCardTypeList = new System.Collections.Generic.List<TypeList>();
                cardInfo.MessageTypeInfos = new System.Collections.Generic.List<MessageTypeInfos>();
                cardInfo.PointsTypeInfoList = new System.Collections.Generic.List<PointsTypeList>();

                // Point balances per store: mdid, mdmc and syjf are copied under the same names,
                // one new item per source entry, in source order.
                if (cardInfos.VipPointList != null && cardInfos.VipPointList.Count != 0)
                {
                    for (int i = 0; i < cardInfos.VipPointList.Count; i++)
                    {
                        VipCard_PointSroreInfo vipPoint = new VipCard_PointSroreInfo();
                        cardInfo.VipPointList.Add(vipPoint);
                        vipPoint.mdid = cardInfos.VipPointList[i].mdid;
                        vipPoint.mdmc = cardInfos.VipPointList[i].mdmc;
                        vipPoint.syjf = cardInfos.VipPointList[i].syjf;
                    }
                }
                // Group memberships keep GroupId and GroupName.
                if (cardInfos.VipGroups != null && cardInfos.VipGroups.Count != 0)
                {
                    for (int i = 0; i < cardInfos.VipGroups.Count; i++)
                    {
                        VipCard_GroupInfo vipGroup = new VipCard_GroupInfo();
                        cardInfo.VipGroups.Add(vipGroup);
                        vipGroup.GroupId = cardInfos.VipGroups[i].GroupId;
                        vipGroup.GroupName = cardInfos.VipGroups[i].GroupName;
                    }
                }
                // The CRM's TypeList feeds VipCardTypeList, keeping currentType, vipType, the type
                // image and the type name.
                if (cardInfos.TypeList != null && cardInfos.TypeList.Count != 0)
                {
                    for (int i = 0; i < cardInfos.TypeList.Count; i++)
                    {
                        TypeList typeItem = new TypeList();
                        cardInfo.VipCardTypeList.Add(typeItem);
                        typeItem.currentType = cardInfos.TypeList[i].currentType;
                        typeItem.vipType = cardInfos.TypeList[i].vipType;
                        typeItem.vipTypeImg = cardInfos.TypeList[i].vipTypeImg;
                        typeItem.vipTypeName = cardInfos.TypeList[i].vipTypeName;
                    }
                }
               

                if (cardInfos != null)
                {
                    // Identity documents, message subscriptions and point types are copied the
                    // same way: one new item per source entry. An empty or null source leaves the
                    // matching list empty.
                    if (cardInfos.idCardLists != null && cardInfos.idCardLists.Count > 0)
                    {
                        for (int i = 0; i < cardInfos.idCardLists.Count; i++)
                        {
                            idCardLists vipil = new idCardLists();
                            cardInfo.idCardLists.Add(vipil);
                            vipil.idcard_type = cardInfos.idCardLists[i].idcard_type;
                            vipil.idcard_name = cardInfos.idCardLists[i].idcard_name;
                            vipil.idcardCode = cardInfos.idCardLists[i].idcardCode;

                        }
                    }
                }

                if (cardInfos != null)
                {
                    if (cardInfos.MessageTypeInfos != null && cardInfos.MessageTypeInfos.Count > 0)
                    {
                        for (int i = 0; i < cardInfos.MessageTypeInfos.Count; i++)
                        {
                            MessageTypeInfos item = new MessageTypeInfos();
                            cardInfo.MessageTypeInfos.Add(item);
                            item.isSelected = cardInfos.MessageTypeInfos[i].isSelected;
                            item.typeName = cardInfos.MessageTypeInfos[i].typeName;
                            item.typeId = cardInfos.MessageTypeInfos[i].typeId;

                        }
                    }
                }

                if (cardInfos != null)
                {
                    if (cardInfos.PointsTypeInfoList != null && cardInfos.PointsTypeInfoList.Count > 0)
                    {
                        for (int i = 0; i < cardInfos.PointsTypeInfoList.Count; i++)
                        {
                            PointsTypeList item = new PointsTypeList();
                            cardInfo.PointsTypeInfoList.Add(item);
                            item.PointsTypeId = cardInfos.PointsTypeInfoList[i].PointsTypeId;
                            item.PointsTypeName = cardInfos.PointsTypeInfoList[i].PointsTypeName;
                            item.ValidCent = cardInfos.PointsTypeInfoList[i].ValidCent;

                        }
                    }
                }


            }
            catch (Exception ep)
            {
                result = false;
                rMsg = "服务器繁忙，请稍后重试!";
                cardInfo = null;
                // Logs the request and the exception. Callers get false, a null card and a fixed
                // busy message instead of the exception text.
                Log_Error.Error("Crm调用-会员卡基础信息查询", "ICrmBLL.GetVipCardInfo-Exception", new object[] { paramInfo, ep });
            }

            return result;
        }


        /// <summary>
        /// CRM会员服务-查询会员信息-按会员Id
        /// </summary>
        /// <param name="vipId">会员id</param>
        /// <param name="cardInfo">返回会员卡基础信息</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns>查询结果</returns>
        public bool GetVipCardInfoById(int vipId, out VipCardInfo cardInfo, out string rMsg)
        {
            cardInfo = null;
            rMsg = string.Empty;
            bool result = false;

            // condType 1 with the id as decimal text, so vipId 42 is sent as "42". The not-found
            // rule and all outputs come straight from GetVipCardInfo.
            GetVipCardInfo_P paramInfo = new GetVipCardInfo_P()
            {
                condType = 1,
                condValue = vipId.ToString()
            };

            result = GetVipCardInfo(paramInfo, out cardInfo, out rMsg);

            return result;
        }

        /// <summary>
        /// CRM会员服务-查询会员信息-按会员卡号id
        /// </summary>
        /// <param name="vipCode">会员卡号</param>
        /// <param name="cardInfo">返回会员卡基础信息</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns>查询结果</returns>
        public bool GetVipCardInfoByNo(string vipCode, out VipCardInfo cardInfo, out string rMsg)
        {
            cardInfo = null;
            rMsg = string.Empty;
            bool result = false;

            // condType 2 looks the member up by card number, passed as given.
            GetVipCardInfo_P paramInfo = new GetVipCardInfo_P()
            {
                condType = 2,
                condValue = vipCode
            };

            result = GetVipCardInfo(paramInfo, out cardInfo, out rMsg);

            return result;
        }

        /// <summary>
        /// CRM会员服务-查询会员信息-按手机号
        /// </summary>
        /// <param name="mobile">会员手机号</param>
        /// <param name="cardInfo">返回会员卡基础信息</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns>查询结果</returns>
        public bool GetVipCardInfoByMobile(string mobile, out VipCardInfo cardInfo, out string rMsg)
        {
            cardInfo = null;
            rMsg = string.Empty;
            bool result = false;

            // condType 3 looks the member up by mobile number. If the CRM matches no card, the
            // result is true with a null cardInfo.
            GetVipCardInfo_P paramInfo = new GetVipCardInfo_P()
            {
                condType = 3,
                condValue = mobile
            };

            result = GetVipCardInfo(paramInfo, out cardInfo, out rMsg);

            return result;
        }

        /// <summary>
        /// CRM会员服务-查询会员信息-按微信UnionId的微信号
        /// </summary>
        /// <param name="unionId">会员微信UnionId的微信号</param>
        /// <param name="cardInfo">返回会员卡基础信息</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns>查询结果</returns>
        public bool GetVipCardInfoByUnionid(string unionId, out VipCardInfo cardInfo, out string rMsg)
        {
            cardInfo = null;
            rMsg = string.Empty;
            bool result = false;

            // condType 5 looks the member up by UnionId.
            GetVipCardInfo_P paramInfo = new GetVipCardInfo_P()
            {
                condType = 5,
                condValue = unionId
            };

            result = GetVipCardInfo(paramInfo, out cardInfo, out rMsg);

            return result;
        }

        /// <summary>
        /// CRM会员服务-获取经验值信息
        /// </summary>
        /// <param name="vipid">会员ID</param>
        /// <param name="vipinfos">返回会员经验值信息</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns>查询结果</returns>
        public bool GetVipUpgradeInfo(int vipid, out CrmVipUpgradeInfos vipinfos, out string rMsg)
        {
            vipinfos = null;
            // vipinfos is always a new object, even on failure. Callers get a non-null value whose
            // vipTypeList is null unless the CRM returned a type list.
            vipinfos = new CrmVipUpgradeInfos();
            rMsg = string.Empty;
            bool result = false;
            ICrmLib.Model.vipCard.GetVIPGroupInfo_P param = new ICrmLib.Model.vipCard.GetVIPGroupInfo_P();
            param.vipId = vipid;
            ICrmLib.Model.vipCard.CrmVipUpgradeInfo_R crmVipinfo = new ICrmLib.Model.vipCard.CrmVipUpgradeInfo_R();
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            // This library call takes the response by ref, so crmVipinfo starts as an empty object
            // rather than null.
            result = bll.Get_TELVOTIX_CRM_VIP_UPGRADEINFO(param, ref crmVipinfo, out rMsg);
            if (!result)
            {
                return result;
            }            

            // Without a type list, note is not copied either, so vipinfos keeps both note and
            // vipTypeList unset.
            if (crmVipinfo != null && crmVipinfo.vipTypeList != null)
            {
                vipinfos.note = crmVipinfo.note;
                vipinfos.vipTypeList = new List<CrmVipUpgradeInfoitem>();                

                // One item per card level is added in source order. Each item copies the level's
                // name, its bj_now and bj_next values, and the upgrade and relegation money.
                foreach (var vipcard in crmVipinfo.vipTypeList)
                {
                    CrmVipUpgradeInfoitem vipinfositem = new CrmVipUpgradeInfoitem();
                    vipinfositem.vipType = vipcard.vipType;
                    vipinfositem.vipTypeName = vipcard.vipTypeName;

                    vipinfositem.bj_next = vipcard.bj_next;
                    vipinfositem.bj_now = vipcard.bj_now;
                    vipinfositem.upgradeMoney = vipcard.upgradeMoney;
                    vipinfositem.relegationMoney = vipcard.relegationMoney;

                    vipinfos.vipTypeList.Add(vipinfositem);
                }
            }
            return result;
        }

        /// <summary>
        /// CRM会员服务-查询会员信息列表
        /// </summary>
        /// <param name="paramInfo">查询条件参数</param>
        /// <param name="cardList">返回会员卡列表</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns>查询结果</returns>
        public bool GetVipCardList(GetVipCardInfo_P paramInfo, out VipCardInfo[] cardList, out string rMsg)
        {
            cardList = null;
            rMsg = string.Empty;
            bool result = false;

            try
            {
                // Same request shape as the single-card lookup, but this library call returns an
                // array with one entry per card.
                ICrmLib.Model.vipCard.CRM_VIP_GETVIPCARD_P param = new ICrmLib.Model.vipCard.CRM_VIP_GETVIPCARD_P()
                {
                    condType = paramInfo.condType,
                    condValue = paramInfo.condValue
                };
                ICrmLib.Model.vipCard.CRM_VIPCARD[] cardInfos = null;
                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
                result = bll.Get_TELVOTIX_CRM_VIP_CARDList(param, out cardInfos, out rMsg);
                // A null array returns the library's flag with cardList left null.
                if (!result || cardInfos == null)
                {
                    return result;
                }
                // An empty array counts as success with cardList still null, not a zero-length
                // array.
                if (cardInfos.Length == 0)
                {
                    return true;
                }
                // The output array has the same length and order as the CRM's array.
                cardList = new VipCardInfo[cardInfos.Length];

                for (int i = 0; i < cardInfos.Length; i++)
                {
                    // Fewer fields are copied than in GetVipCardInfo. Period money, upgrade data
                    // and the nested lists are not set here.
                    cardList[i] = new VipCardInfo();
                    cardList[i].vipId = cardInfos[i].vipId;
                    cardList[i].vipCode = cardInfos[i].vipCode;
                    cardList[i].vipCardType = cardInfos[i].vipCardType;
                    cardList[i].vipCardTypeName = cardInfos[i].vipCardTypeName;
                    cardList[i].validDate = cardInfos[i].validDate;
                    cardList[i].validPoint = cardInfos[i].validPoint;
                    cardList[i].mobile = cardInfos[i].mobile;
                    cardList[i].vipName = cardInfos[i].vipName;
                    cardList[i].registerDate = cardInfos[i].jkrq;
                    cardList[i].unionId = cardInfos[i].unionid;
                    cardList[i].idCardCode = cardInfos[i].idCardCode;
                    cardList[i].gender = cardInfos[i].gender;                   
                    cardList[i].birthday = cardInfos[i].birthday;
                    cardList[i].address = cardInfos[i].address;
                    cardList[i].email = cardInfos[i].email;
                    cardList[i].storeid = cardInfos[i].storeid;
                    cardList[i].storecode = cardInfos[i].storecode;
                    cardList[i].status = cardInfos[i].status;
                    cardList[i].invalidcent = cardInfos[i].invalidCent;
                    cardList[i].invalidCentDate = cardInfos[i].invalidCentDate;
                    cardList[i].balance = cardInfos[i].balance;
                    cardList[i].couponNum = cardInfos[i].couponNum;
                }
            }
            catch (Exception ep)
            {
                result = true;
                rMsg = "服务器繁忙，请稍后重试!";
                cardList = null;
                Log_Error.Error("Crm调用-会员自有多张卡列表查询", "ICrmBLL.GetVipCardList-Exception", new object[] { paramInfo, ep });
            }

            return result;
        }


        /// <summary>
        /// CRM会员服务-查询会员信息列表-按手机号
        /// </summary>
        /// <param name="mobile">会员手机号</param>
        /// <param name="cardList">返回会员卡基础信息</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns>查询结果</returns>
        public bool GetVipCardListByMobile(string mobile, out VipCardInfo[] cardList, out string rMsg)
        {
            cardList = null;
            rMsg = string.Empty;
            bool result = false;

            // condType 3 through the list call, so one mobile can yield several cards.
            GetVipCardInfo_P paramInfo = new GetVipCardInfo_P()
            {
                condType = 3,
                condValue = mobile
            };

            result = GetVipCardList(paramInfo, out cardList, out rMsg);

            return result;
        }

        /// <summary>
        /// CRM会员服务-提交注册会员卡
        /// </summary>
        /// <param name="paramInfo">参数</param>
        /// <param name="resultInfo">返回注册成功的会员信息</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool SubmitRegisterVipCard(RegisterVipCard_P paramInfo, out RegisterVipCard_R resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            bool result = false;

            //检查参数
            if (paramInfo == null)
            {
                rMsg = "无输入数据";
                return result;
            }
            // Checks run in order and stop at the first gap: mobile, name, store code, then a
            // channel id of at least 1. A vipfromId of 0 fails with the channel message even when
            // the other fields are present.
            if (string.IsNullOrEmpty(paramInfo.mobile))
            {
                rMsg = "参数缺失：会员手机号";
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.vipName))
            {
                rMsg = "参数缺失：会员姓名";
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.storecode))
            {
                rMsg = "参数缺失：开卡门店";
                return result;
            }
            if (paramInfo.vipfromId < 1)
            {
                rMsg = "参数缺失：注册渠道";
                return result;
            }

            ICrmLib.Model.vipCard.CRM_VIP_REGISTER3_P param = new ICrmLib.Model.vipCard.CRM_VIP_REGISTER3_P();

            ICrmLib.Model.vipCard.CRM_VIP_REGISTER3_R res = null;

            // Optional fields such as birthday, address, identity code and referrer are passed
            // through without checks.
            param.publicId = paramInfo.publicId;
            param.mobile = paramInfo.mobile;
            param.vipName = paramInfo.vipName;
            param.birthday = paramInfo.birthday;
            param.gender = paramInfo.gender;
            param.address = paramInfo.address;
            param.idcard_code = paramInfo.idcard_code;
            param.e_mail = paramInfo.e_mail;
            param.openid = paramInfo.openid;
            param.unionid = paramInfo.unionid;
            param.storecode = paramInfo.storecode;
            param.vipfromId = paramInfo.vipfromId;
            param.tjrid = paramInfo.tjrid;
            param.tjrmobile = paramInfo.tjrmobile;
            // The app's cph field is sent as the CRM's plateNo.
            param.plateNo = paramInfo.cph;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            // rMsg keeps the library's message whatever the outcome.
            result = bll.Submit_TELVOTIX_CRM_VIP_REGISTER3(param, out res, out rMsg);
            // A success flag with no response body is still reported as false. resultInfo is
            // therefore non-null only when the CRM returned a member.
            if (!result || res == null)
            {
                return false;
            }
            else
            {
                // Copies the new member's id, card number and card type, the givingCent and
                // givingCoupon values, and the token.
                resultInfo = new RegisterVipCard_R();
                resultInfo.vipId = res.vipId;
                resultInfo.vipCode = res.vipCode;
                resultInfo.vipCardTypeId = res.vipCardTypeId;
                resultInfo.vipCardTypeName = res.vipCardTypeName;
                resultInfo.givingCent = res.givingCent;
                resultInfo.givingCoupon = res.givingCoupon;
                resultInfo.token = res.token;
            }

            return result;
        }

        /// <summary>
        /// CRM会员服务-提交注册会员卡
        /// </summary>
        /// <param name="paramInfo">参数</param>
        /// <param name="resultInfo">返回注册成功的会员信息</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool SubmitRegisterVipCardZCF(RegisterVipCardZCF_P paramInfo, out RegisterVipCard_R resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            bool result = false;

            //检查参数
            if (paramInfo == null)
            {
                rMsg = "无输入数据";
                return result;
            }
            // Same five checks as SubmitRegisterVipCard, in the same order and with the same
            // messages.
            if (string.IsNullOrEmpty(paramInfo.mobile))
            {
                rMsg = "参数缺失：会员手机号";
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.vipName))
            {
                rMsg = "参数缺失：会员姓名";
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.storecode))
            {
                rMsg = "参数缺失：开卡门店";
                return result;
            }
            if (paramInfo.vipfromId < 1)
            {
                rMsg = "参数缺失：注册渠道";
                return result;
            }

            // The request differs from SubmitRegisterVipCard. It has no publicId, and adds xxfs,
            // an identity document type taken from typeid, and eName taken from engName.
            ICrmLib.Model.vipCard.CRM_VIP_ZCFREGISTER3_P param = new ICrmLib.Model.vipCard.CRM_VIP_ZCFREGISTER3_P();

            ICrmLib.Model.vipCard.CRM_VIP_REGISTER3_R res = null;

            param.mobile = paramInfo.mobile;
            param.vipName = paramInfo.vipName;
            param.birthday = paramInfo.birthday;
            param.gender = paramInfo.gender;
            param.address = paramInfo.address;
            param.idcard_code = paramInfo.idcard_code;
            param.e_mail = paramInfo.e_mail;
            param.openid = paramInfo.openid;
            param.unionid = paramInfo.unionid;
            param.storecode = paramInfo.storecode;
            param.vipfromId = paramInfo.vipfromId;
            param.tjrid = paramInfo.tjrid;
            param.tjrmobile = paramInfo.tjrmobile;
            param.plateNo = paramInfo.cph;
            param.xxfs = paramInfo.xxfs;
            param.idcard_type = paramInfo.typeid;
            param.eName = paramInfo.engName;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            // Uses the same response type as the plain registration. The null-response rule and
            // the mapping are the same.
            result = bll.Submit_TELVOTIX_CRM_VIP_ZCFREGISTER3(param, out res, out rMsg);
            if (!result || res == null)
            {
                return false;
            }
            else
            {
                resultInfo = new RegisterVipCard_R();
                resultInfo.vipId = res.vipId;
                resultInfo.vipCode = res.vipCode;
                resultInfo.vipCardTypeId = res.vipCardTypeId;
                resultInfo.vipCardTypeName = res.vipCardTypeName;
                resultInfo.givingCent = res.givingCent;
                resultInfo.givingCoupon = res.givingCoupon;
                resultInfo.token = res.token;
            }

            return result;
        }

        /// <summary>
        /// CRM会员服务-获取注册用证件类型及消息订阅方式列表
        /// </summary>
        /// <param name="crminfo">会员信息</param>
        /// <param name="resultInfo">返回证件类型及消息订阅方式</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns>查询结果</returns>
        public bool GetRegisterInfoItem(crminfo crminfo, out GetTypeInfo resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            bool result = false;

            ICrmLib.Model.vipCard.CRM_VIP_ZMCARDTYPE_P param =
                new ICrmLib.Model.vipCard.CRM_VIP_ZMCARDTYPE_P();
            ICrmLib.Model.vipCard.CRM_VIP_ZMCARDTYPE_R resultInfos =
                new ICrmLib.Model.vipCard.CRM_VIP_ZMCARDTYPE_R();
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            result = bll.Submit_TELVOTIX_CRM_VIP_GETREGISTERTYPELIST(param, out resultInfos, out rMsg);

            // A null response counts as failure and leaves resultInfo null.
            if (!result || resultInfos == null)
            {
                return false;
            }

            // Both lists start empty, so a successful call always yields non-null lists even when
            // the CRM sends none.
            resultInfo = new GetTypeInfo();
            resultInfo.CardTypeItem = new List<CardType>();
            resultInfo.MsgTypeItem = new List<MsgType>();
            // Identity document types, copied as typeId and typeName per entry.
            if (resultInfos.iDTypeInfos != null && resultInfos.iDTypeInfos.Count != 0)
            {
                for (int i = 0; i < resultInfos.iDTypeInfos.Count; i++)
                {
                    CardType type = new CardType();

                    type.typeId = resultInfos.iDTypeInfos[i].typeId;
                    type.typeName = resultInfos.iDTypeInfos[i].typeName;
                    resultInfo.CardTypeItem.Add(type);
                }
            }
            // Message subscription types, copied the same way into MsgTypeItem.
            if (resultInfos.MessageTypeInfos != null && resultInfos.MessageTypeInfos.Count != 0)
            {
                for (int i = 0; i < resultInfos.MessageTypeInfos.Count; i++)
                {
                    MsgType MsgItem = new MsgType();

                    MsgItem.typeId = resultInfos.MessageTypeInfos[i].typeId;
                    MsgItem.typeName = resultInfos.MessageTypeInfos[i].typeName;
                    resultInfo.MsgTypeItem.Add(MsgItem);
                }
            }
            return result;
        }

        /// <summary>
        /// CRM会员服务-绑定会员卡
        /// </summary>
        /// <param name="paramInfo">参数</param>
        /// <param name="resultInfo">返回绑定的会员信息</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool SubmitBindVipCard(BindVipCard_P paramInfo, out BindVipCard_R resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            bool result = false;

            //检查参数
            if (paramInfo == null)
            {
                rMsg = "无输入数据";
                return result;
            }
            // Either a mobile or a card number identifies the member; only both missing is
            // rejected. The UnionId is required in every case.
            if (string.IsNullOrEmpty(paramInfo.mobile) && string.IsNullOrEmpty(paramInfo.vipCode))
            {
                rMsg = "参数缺失：会员数据";
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.unionId))
            {
                rMsg = "参数缺失：用户UIONID";
                return result;
            }

            ICrmLib.Model.vipCard.CRM_VIP_BINGDCARD2_P param = new ICrmLib.Model.vipCard.CRM_VIP_BINGDCARD2_P();

            ICrmLib.Model.vipCard.CRM_VIP_BINGDCARD2_R res = null;

            // publicId and plateNo are passed through as given.
            param.publicId = paramInfo.publicId;
            param.mobile = paramInfo.mobile;
            param.vipCode = paramInfo.vipCode;
            param.unionId = paramInfo.unionId;
            param.plateNo = paramInfo.plateNo;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

            result = bll.Submit_TELVOTIX_CRM_VIP_BINGDCARD2(param, out res, out rMsg);
            // As with registration, success without a response body becomes false and resultInfo
            // stays null.
            if (!result || res == null)
            {
                return false;
            }
            else
            {
                // Only id, card number and card type come back; the other response fields are not
                // copied.
                resultInfo = new BindVipCard_R();
                resultInfo.vipId = res.vipId;
                resultInfo.vipCode = res.vipCode;
                resultInfo.vipCardTypeId = res.vipCardTypeId;
                resultInfo.vipCardTypeName = res.vipCardTypeName;
            }

            return result;
        }

        /// <summary>
        /// CRM会员服务-解除会员卡绑定
        /// </summary>
        /// <param name="paramInfo">参数</param>
        /// <param name="resultInfo">返回解绑结果</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool SubmitUnBindVipCard(UnBindVipCard_P paramInfo, out string resultInfo, out string rMsg)
        {
            resultInfo = string.Empty;
            rMsg = string.Empty;
            bool result = false;

            //检查参数
            if (paramInfo == null)
            {
                rMsg = "无输入数据";
                return result;
            }
            // Same identification rule as binding: a mobile or a card number, plus a UnionId.
            if (string.IsNullOrEmpty(paramInfo.mobile) && string.IsNullOrEmpty(paramInfo.vipCode))
            {
                rMsg = "参数缺失：会员数据";
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.unionId))
            {
                rMsg = "参数缺失：用户UIONID";
                return result;
            }

            // Unlike binding, neither publicId nor a plate number is sent.
            ICrmLib.Model.vipCard.CRM_VIP_CANCLEBIND_P param = new ICrmLib.Model.vipCard.CRM_VIP_CANCLEBIND_P();

            string res = null;

            param.mobile = paramInfo.mobile;
            param.vipCode = paramInfo.vipCode;
            param.unionId = paramInfo.unionId;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

            result = bll.SubTELVOTIX_CRM_VIP_CANCELBINGDCARD2(param, out res, out rMsg);
            if (!result)
            {
                return false;
            }
            else
            {
                // resultInfo carries the CRM's text only on success. On failure it stays an empty
                // string, not null.
                resultInfo = res;
            }

            return result;
        }

        /// <summary>
        /// CRM会员服务-修改会员信息
        /// </summary>
        /// <param name="paramInfo">参数</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool SubmitUpdateVipCard(UpdateVipCard_P paramInfo, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;

            //检查参数
            if (paramInfo == null)
            {
                rMsg = "无输入数据";
                return result;
            }
            // Only the member id is required. Every other field, including null or empty ones, is
            // sent as given.
            if (paramInfo.vipId <= 0)
            {
                rMsg = "参数缺失：会员id";
                return result;
            }

            ICrmLib.Model.vipCard.UPDATEVIPINFO_P param = new ICrmLib.Model.vipCard.UPDATEVIPINFO_P();

            ICrmLib.Model.vipCard.UPDATEVIPINFO_R res = null;

            param.vipId = paramInfo.vipId;
            param.mobile = paramInfo.mobile;
            param.vipName = paramInfo.vipName;
            param.birthday = paramInfo.birthday;
            param.gender = paramInfo.gender;
            param.address = paramInfo.address;
            param.idcard_code = paramInfo.idcard_code;
            param.cph = paramInfo.cph;
            param.xxfs = paramInfo.xxfs;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

            // The response object is discarded, so callers see only the flag and rMsg.
            result = bll.Submit_TELVOTIX_CRM_VIP_UPDATEVIPINFO(param, out res, out rMsg);

            return result;
        }

        /// <summary>
        /// CRM会员服务-获取会员二维码信息
        /// </summary>
        /// <param name="vipId">会员ID</param>
        /// <param name="vipQrcode">会员二维码</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool GetVipQrcode(int vipId, out string vipQrcode, out string rMsg)
        {
            rMsg = string.Empty;
            vipQrcode = string.Empty;

            bool result = false;

            // An id of 0 or less is rejected before any CRM call.
            if (vipId <= 0)
            {
                rMsg = "参数缺失：会员id";
                return result;
            }

            ICrmLib.Model.vipCard.CRM_VIP_GEVIPQRCODE_P param = new ICrmLib.Model.vipCard.CRM_VIP_GEVIPQRCODE_P();

            param.vipId = vipId;

            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            // The library fills vipQrcode directly, and this method returns it without change.
            result = bll.Get_TELVOTIX_CRM_VIP_GEVIPQRCODE(param, out vipQrcode, out rMsg);

            return result;
        }
        #endregion
        #region 积分记录明细
        /// <summary>
        /// CRM会员服务-获取会员积分明细记录
        /// </summary>
        /// <param name="paramInfo">查询条件</param>
        /// <param name="records">会员积分变动记录</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool GetVipCentRecords(Crm_CentRecord_P paramInfo, out List<Crm_CentRecord> records, out string rMsg)
        {
            records = null;
            rMsg = string.Empty;
            bool result = false;
            try
            {
                // Only the member id and the begin and end times are sent. The time values are
                // passed in whatever form the caller supplies.
                ICrmLib.Model.Cent.CRM_VIP_CENTRECORD_P param = new ICrmLib.Model.Cent.CRM_VIP_CENTRECORD_P()
                {
                    vipId = paramInfo.vipId,
                    time_Begin = paramInfo.time_Begin,
                    time_End = paramInfo.time_End
                };
                ICrmLib.Model.Cent.CRM_VIP_CENTRECORD_R map = null;
                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
                result = bll.Get_TELVOTIX_CRM_VIP_GETCENTRECORD(param, out map, out rMsg);
                if (!result)
                {
                    return result;
                }

                // records stays null, not empty, when the CRM returns no entries.
                if (map != null && map.VipScoreItems != null && map.VipScoreItems.Count > 0)
                {
                    records = new List<Crm_CentRecord>();
                    for (int i = 0; i < map.VipScoreItems.Count; i++)
                    {
                        Crm_CentRecord rec = new Crm_CentRecord();

                        // Each entry keeps its processing date, type, store, till, bill and brief
                        // text.
                        rec.procdate = map.VipScoreItems[i].procdate;
                        rec.proctype = map.VipScoreItems[i].proctype;
                        // The CRM's socre value is stored in socredoublsocre.
                        rec.socredoublsocre = map.VipScoreItems[i].socre;
                        rec.storeCode = map.VipScoreItems[i].storeCode;
                        rec.storeName = map.VipScoreItems[i].storeName;
                        rec.posId = map.VipScoreItems[i].posId;
                        rec.billId = map.VipScoreItems[i].billId;
                        rec.brief = map.VipScoreItems[i].brief;
                        rec.pointTypeId = map.VipScoreItems[i].pointTypeId;
                        rec.pointTypeName = map.VipScoreItems[i].pointTypeName;
                        records.Add(rec);
                    }
                }
            }
            catch (Exception ep)
            {
                result = true;
                rMsg = "服务器繁忙，请稍后重试!";
                records = null;
                Log_Error.Error("Crm调用-获取会员积分变动记录", "ICrmBLL.GetVipCentRecords-Exception", new object[] { paramInfo, ep });
            }

            return result;
        }
        #endregion

        #region 积分更新

        /// <summary>
        /// CRM会员服务-会员积分调整
        /// </summary>
        /// <param name="paramInfo">会员积分调整信息</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool UpdateVipCent(Crm_UpdateCent_P paramInfo,out string rMsg)
        {           
            rMsg = string.Empty;
            bool result = false;

            //检查参数
            if (paramInfo == null)
            {
                rMsg = "无输入数据";
                return result;
            }
            // Only a positive member id is checked. updateCent, updateType and the other fields
            // pass through unchecked.
            if (paramInfo.vipId <= 0)
            {
                rMsg = "参数缺失：会员id";
                return result;
            }

            ICrmLib.Model.Cent.CRM_VIP_UPDATECENT_P param = new ICrmLib.Model.Cent.CRM_VIP_UPDATECENT_P();

            ICrmLib.Model.Cent.CRM_VIP_UPDATECENT_R res = null;

            param.vipId = paramInfo.vipId;
            param.updateCent = paramInfo.updateCent;
            param.updateType = paramInfo.updateType;
            param.storecode = paramInfo.storecode;
            param.billId = paramInfo.billId;
            param.brief = paramInfo.brief;
            param.protype = paramInfo.protype;
            
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

            // The response object is not read; the outcome is the flag and rMsg.
            result = bll.Submit_TELVOTIX_CRM_VIP_UPDATECENT(param, out res, out rMsg);

            return result;
        }

        /// <summary>
        /// CRM会员服务-指定积分类型积分调整
        /// </summary>
        /// <param name="paramInfo">会员积分调整信息</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool UpdateVipCentMSD(Crm_UpdateCent_P paramInfo, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;

            //检查参数
            if (paramInfo == null)
            {
                rMsg = "无输入数据";
                return result;
            }
            if (paramInfo.vipId <= 0)
            {
                rMsg = "参数缺失：会员id";
                return result;
            }

            // Same fields as UpdateVipCent, but a different request type that also carries a
            // per-point-type list.
            ICrmLib.Model.Cent.CRM_VIP_UPDATECENTMSD_P param = new ICrmLib.Model.Cent.CRM_VIP_UPDATECENTMSD_P();

            ICrmLib.Model.Cent.CRM_VIP_UPDATECENT_R res = null;

            param.vipId = paramInfo.vipId;
            param.updateCent = paramInfo.updateCent;
            param.updateType = paramInfo.updateType;
            param.storecode = paramInfo.storecode;
            param.billId = paramInfo.billId;
            param.brief = paramInfo.brief;
            param.protype = paramInfo.protype;

            // The list always holds one entry, with jflxid as the point type and the same amount
            // as the top-level updateCent. For updateCent 100 and jflxid 3, the request carries
            // 100 at both levels, with point type 3 in the entry.
            param.updateCentList = new List<UpdateCentType>();
            UpdateCentType uct = new UpdateCentType();
            uct.pointType = paramInfo.jflxid;
            uct.updateCent = paramInfo.updateCent;
            param.updateCentList.Add(uct);

            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

            result = bll.Submit_TELVOTIX_CRM_VIP_UPDATECENT(param, out res, out rMsg);

            return result;
        }

        /// <summary>
        /// CRM会员服务-获取送积分金额
        /// </summary>
        /// <param name="paramInfo">参数</param>
        /// <param name="billCentInfo">会员积分信息</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool SumbitCalcrSaleBillCentWeb(Crm_CalcrsaleBillCent_Web_P paramInfo, out Crm_CalcrsaleBillCent_Web_R billCentInfo, out string rMsg)
        {

            rMsg = string.Empty;
            billCentInfo = null;
            bool result = false;

            //检查参数
            if (paramInfo == null)
            {
                rMsg = "无输入数据";
                return result;
            }
            // Checks stop at the first failure: member id above 0, merchant code, merchant name,
            // then amount above 0. An amount of 0 or -5 is rejected before any call.
            if (paramInfo.vipId <= 0)
            {
                rMsg = "参数缺失：会员id";
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.merchantCode))
            {
                rMsg = "参数缺失:商铺代码";
                return result;
            }
            if (string.IsNullOrEmpty(paramInfo.merchantName))
            {
                rMsg = "参数缺失：门店代码";
                return result;
            }
            if (paramInfo.amount <= 0)
            {
                rMsg = "参数缺失：积分金额格式错误";
                return result;
            }

            ICrmLib.Model.Cent.CRM_VIP_CALCRSALEBILLCENT_WEB_P param = new ICrmLib.Model.Cent.CRM_VIP_CALCRSALEBILLCENT_WEB_P();
            ICrmLib.Model.Cent.CRM_VIP_CALCRSALEBILLCENT_WEB_R res = null;

            // Request field names are capitalised. billSerialNumber, storeCode and accountDate are
            // copied without checks.
            param.VipId = paramInfo.vipId;
            param.MerchantCode = paramInfo.merchantCode;
            param.MerchantName = paramInfo.merchantName;
            param.Amount = paramInfo.amount;
            param.BillserialNumber = paramInfo.billSerialNumber;
            param.StoreCode = paramInfo.storeCode;
            param.AccountDate = paramInfo.accountDate;

            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            result = bll.Submit_TELVOTIX_CRM_VIP_CALCRSALEBILLCENT_WEB(param, out res, out rMsg);
            // On success, the server bill id, the points gained and the valid points are copied
            // out. On failure billCentInfo stays null.
            if (result)
            {
                billCentInfo = new Crm_CalcrsaleBillCent_Web_R()
                {
                    serverBillId = res.ServerBillId,
                    gainCent = res.GainCent,
                    validCent = res.ValidCent
                };
            }
            return result;

        }
        /// <summary>
        /// CRM会员服务-根据小票ID，重新积分
        /// </summary>
        /// <param name="paramInfo">参数</param>
        /// <param name="billCentInfo">会员积分信息</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool SumbitCalcrSaleBillCent(Crm_CalcrsaleBillCent_P paramInfo, out Crm_CalcrsaleBillCent_R billCentInfo, out string rMsg)
        {

            rMsg = string.Empty;
            billCentInfo = null;
            bool result = false;


            CRM_VIP_XSJL param = new CRM_VIP_XSJL();
            CRM_VIP_XSJLR res = null;

            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            result = bll.Submit_TELVOTIX_CRM_VIP_CALCRSALEBILLCENT(param, out res, out rMsg);
            // On success the three values are copied under the same names; otherwise billCentInfo
            // stays null.
            if (result)
            {
                billCentInfo = new Crm_CalcrsaleBillCent_R()
                {
                    ServerBillId = res.ServerBillId,
                    GainCent = res.GainCent,
                    ValidCent = res.ValidCent
                };
            }
            return result;

        }
        #endregion

        #region 电子优惠券
        /// <summary>
        /// CRM电子优惠券服务-获取会员的电子优惠券列表
        /// </summary>
        /// <param name="paramInfo">参数</param>
        /// <param name="coupons">电子优惠券列表</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool GetVipCoupons(Crm_GetCoupon_P paramInfo, out List<Crm_CouponInfo> coupons, out string rMsg)
        {
            coupons = null;
            rMsg = string.Empty;
            bool result = false;

            try
            {
                // condType, condValue, couponEndTime and isPark are sent as given, with no checks
                // in this method.
                ICrmLib.Model.Coupon.CRM_VIP_GETCOUPON2_P param = new ICrmLib.Model.Coupon.CRM_VIP_GETCOUPON2_P()
                {
                    condType = paramInfo.condType,
                    condValue = paramInfo.condValue,
                    couponEndTime = paramInfo.couponEndTime,
                    isPark = paramInfo.isPark,
                };
                ICrmLib.Model.Coupon.CRM_VIP_GETCOUPON2_R res = null;
                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
                result = bll.Get_TELVOTIX_CRM_VIP_GETCOUPON2(param, out res, out rMsg);
                if (!result)
                {
                    return result;
                }

                // coupons stays null, not empty, when the CRM returns none.
                if (res != null && res.vipCardCoupons != null && res.vipCardCoupons.Count > 0)
                {
                    coupons = new List<Crm_CouponInfo>();
                    for (int i = 0; i < res.vipCardCoupons.Count; i++)
                    {
                        Crm_CouponInfo coupon = new Crm_CouponInfo();
                        // Each coupon's member id, type, type name, end time, balance, expiry flag
                        // and detail text are copied one to one.
                        coupon.vipId = res.vipCardCoupons[i].vipId;
                        coupon.couponType = res.vipCardCoupons[i].couponType;
                        coupon.couponTypeName = res.vipCardCoupons[i].couponTypeName;
                        coupon.couponEndTime = res.vipCardCoupons[i].couponEndTime;
                        coupon.balance = res.vipCardCoupons[i].balance;
                        coupon.isexpired = res.vipCardCoupons[i].isexpired;
                        coupon.coupondetail = res.vipCardCoupons[i].coupondetail;
                        coupons.Add(coupon);
                    }

                }
            }
            catch (Exception ep)
            {
                result = true;
                rMsg = "服务器繁忙，请稍后重试!";
                coupons = null;
                Log_Error.Error("Crm调用-查询会员电子优惠券", "ICrmBLL.GetVipCoupons-Exception", new object[] { paramInfo, ep });
            }

            return result;
        }

        /// <summary>
        /// CRM电子优惠券服务-获取会员的电子优惠券列表
        /// </summary>
        /// <param name="vipId">会员Id</param>
        /// <param name="couponEndTime">电子优惠券使用截至日期</param>
        /// <param name="coupons">电子优惠券列表</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool GetVipCouponsById(int vipId, string couponEndTime, out List<Crm_CouponInfo> coupons, out string rMsg)
        {
            coupons = null;
            rMsg = string.Empty;
            bool result = false;

            // condType 1 with the id as text. isPark is not set, so it keeps whatever default
            // Crm_GetCoupon_P gives it.
            Crm_GetCoupon_P paramInfo = new Crm_GetCoupon_P()
            {
                condType = 1,
                condValue = vipId.ToString(),
                couponEndTime = couponEndTime
            };


            // Outputs, including null for no coupons, come straight from GetVipCoupons.
            result = this.GetVipCoupons(paramInfo, out coupons, out rMsg);
            return result;
        }

        /// <summary>
        /// CRM电子优惠券服务-更新会员的电子优惠券
        /// </summary>
        /// <param name="paramInfo">参数</param>
        /// <returns>操作结果</returns>
        public bool UpdateVipCoupon(Crm_UpdateCoupon_P paramInfo, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;

            //检查参数
            if (paramInfo == null)
            {
                rMsg = "无输入数据";
                return result;
            }
            // Only the member id is checked. couponMoney, couponEndTime and the other fields go
            // through as given.
            if (paramInfo.vipId <= 0)
            {
                rMsg = "参数缺失：会员id";
                return result;
            }

            ICrmLib.Model.Coupon.CRM_VIP_UPDATECOUPON_P param = new ICrmLib.Model.Coupon.CRM_VIP_UPDATECOUPON_P();

            ICrmLib.Model.Coupon.CRM_VIP_UPDATECOUPON_R res = null;

            // The app's orderNo is sent as orderno.
            param.orderno = paramInfo.orderNo;
            param.vipId = paramInfo.vipId;
            param.couponType = paramInfo.couponType;
            param.promotionId = paramInfo.promotionId;
            param.couponMoney = paramInfo.couponMoney;
            param.couponEndTime = paramInfo.couponEndTime;
            param.storecode = paramInfo.storecode;
            param.cashier = paramInfo.cashier;
            param.brief = paramInfo.brief;

            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

            // The response object is not read; callers get the flag and rMsg.
            result = bll.Submit_TELVOTIX_CRM_VIP_UPDATECOUPON(param, out res, out rMsg);

            return result;
        }
        #endregion
        #region 编码券

        /// <summary>
        /// CRM编码券服务-获取会员的编码优惠券列表
        /// </summary>
        /// <param name="vipId">会员id</param>
        /// <param name="couponCode">编码券券号</param>
        /// <param name="couponCodes">编码券列表</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool GetVipCouponCodes(int vipId, string couponCode, out List<Crm_CouponCodeInfo> couponCodes, out string rMsg)
        {
            couponCodes = null;
            rMsg = string.Empty;
            bool result = false;

            try
            {
                // This overload sends no isPark, so the request keeps its default for that field.
                // The other overload sets it from an argument.
                ICrmLib.Model.CouponCode.CRM_VIP_GETCOUPONCODE2_P param = new ICrmLib.Model.CouponCode.CRM_VIP_GETCOUPONCODE2_P()
                {
                    vipId = vipId,
                    couponCode = couponCode,                  
                };
                ICrmLib.Model.CouponCode.CRM_VIP_GETCOUPONCODE2_R res = null;
                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
                result = bll.Get_TELVOTIX_CRM_VIP_GETCOUPONCODE2(param, out res, out rMsg);
                if (!result)
                {
                    return result;
                }

                // couponCodes stays null when no codes come back.
                if (res != null && res.vipCouponCodes != null && res.vipCouponCodes.Count > 0)
                {
                    couponCodes = new List<Crm_CouponCodeInfo>();
                    for (int i = 0; i < res.vipCouponCodes.Count; i++)
                    {
                        Crm_CouponCodeInfo couponCode1 = new Crm_CouponCodeInfo();
                        // codeCouponTypeID becomes codeCouponTypeId and isexpired becomes
                        // isExpired. ffdh and the other fields keep their names.
                        couponCode1.couponCode = res.vipCouponCodes[i].couponCode;
                        couponCode1.codeCouponTypeId = res.vipCouponCodes[i].codeCouponTypeID;
                        couponCode1.couponType = res.vipCouponCodes[i].couponType;
                        couponCode1.couponTypeName = res.vipCouponCodes[i].couponTypeName;
                        couponCode1.amount = res.vipCouponCodes[i].amount;
                        couponCode1.beginDate = res.vipCouponCodes[i].beginDate;
                        couponCode1.endDate = res.vipCouponCodes[i].endDate;
                        couponCode1.storeCode = res.vipCouponCodes[i].storeCode;
                        couponCode1.status = res.vipCouponCodes[i].status;
                        couponCode1.isExpired = res.vipCouponCodes[i].isexpired;
                        couponCode1.codecoupondetails = res.vipCouponCodes[i].codecoupondetails;
                        couponCode1.ffdh = res.vipCouponCodes[i].ffdh;
                        couponCodes.Add(couponCode1);
                    }

                }
            }
            catch (Exception ep)
            {
                result = true;
                rMsg = "服务器繁忙，请稍后重试!";
                couponCodes = null;
                Log_Error.Error("Crm调用-查询会员编码券", "ICrmBLL.GetVipCouponCodes-Exception", new object[] { vipId, couponCode, ep });
            }

            return result;
        }


        /// <summary>
        /// CRM编码券服务-获取会员的编码优惠券列表
        /// </summary>
        /// <param name="ispark">是否停车券</param>
        /// <param name="vipId">会员id</param>
        /// <param name="couponCode">编码券券号</param>
        /// <param name="couponCodes">编码券列表</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool GetVipCouponCodes(int ispark, int vipId, string couponCode, out List<Crm_CouponCodeInfo> couponCodes, out string rMsg)
        {
            couponCodes = null;
            rMsg = string.Empty;
            bool result = false;

            try
            {
                // Same as the three-argument overload, except that isPark is taken from ispark.
                ICrmLib.Model.CouponCode.CRM_VIP_GETCOUPONCODE2_P param = new ICrmLib.Model.CouponCode.CRM_VIP_GETCOUPONCODE2_P()
                {
                    vipId = vipId,
                    couponCode = couponCode,
                    isPark = ispark
                };
                ICrmLib.Model.CouponCode.CRM_VIP_GETCOUPONCODE2_R res = null;
                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
                result = bll.Get_TELVOTIX_CRM_VIP_GETCOUPONCODE2(param, out res, out rMsg);
                if (!result)
                {
                    return result;
                }

                // Same null-when-empty rule and the same field mapping as the other overload.
                if (res != null && res.vipCouponCodes != null && res.vipCouponCodes.Count > 0)
                {
                    couponCodes = new List<Crm_CouponCodeInfo>();
                    for (int i = 0; i < res.vipCouponCodes.Count; i++)
                    {
                        Crm_CouponCodeInfo couponCode1 = new Crm_CouponCodeInfo();
                        couponCode1.couponCode = res.vipCouponCodes[i].couponCode;
                        couponCode1.codeCouponTypeId = res.vipCouponCodes[i].codeCouponTypeID;
                        couponCode1.couponType = res.vipCouponCodes[i].couponType;
                        couponCode1.couponTypeName = res.vipCouponCodes[i].couponTypeName;
                        couponCode1.amount = res.vipCouponCodes[i].amount;
                        couponCode1.beginDate = res.vipCouponCodes[i].beginDate;
                        couponCode1.endDate = res.vipCouponCodes[i].endDate;
                        couponCode1.storeCode = res.vipCouponCodes[i].storeCode;
                        couponCode1.status = res.vipCouponCodes[i].status;
                        couponCode1.isExpired = res.vipCouponCodes[i].isexpired;
                        couponCode1.codecoupondetails = res.vipCouponCodes[i].codecoupondetails;
                        couponCode1.ffdh = res.vipCouponCodes[i].ffdh;
                        couponCodes.Add(couponCode1);
                    }

                }
            }
            catch (Exception ep)
            {
                result = true;
                rMsg = "服务器繁忙，请稍后重试!";
                couponCodes = null;
                Log_Error.Error("Crm调用-查询会员编码券", "ICrmBLL.GetVipCouponCodes-Exception", new object[] { vipId, couponCode, ep });
            }

            return result;
        }


        /// <summary>
        /// CRM编码券服务-发放会员的编码优惠券
        /// </summary>
        /// <param name="paramInfo">参数</param>
        /// <param name="couponCodes">发放的编码券列表</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool SaveVipCouponCode(Crm_SaveCouponCode_P paramInfo, out List<Crm_CouponCodeInfo> couponCodes, out string rMsg)
        {
            rMsg = string.Empty;
            couponCodes = null;
            bool result = false;

            #region 参数验证
            if (paramInfo == null)
            {
                rMsg = "无输入数据";
                return result;
            }
            // A null or empty coupon list is rejected. vipId, orderNo and storeCode are not
            // checked here.
            if (paramInfo.couponCodeList == null || paramInfo.couponCodeList.Count <= 0)
            {
                rMsg = "无编码券发放明细";
                return result;
            }
            #endregion
            List<CRM_VIP_SAVECODECOOUPON> respInfo = null;

            CRM_VIP_SAVECODECOOUPON_P param = new CRM_VIP_SAVECODECOOUPON_P();

            // vipId goes into the lower-case vipid field, and orderNo into orderno.
            param.vipid = paramInfo.vipId;
            param.orderno = paramInfo.orderNo;
            param.storecode = paramInfo.storeCode;
            param.codecouponlist = new List<CRM_VIP_SAVECODECOOUPONItem_P>();

            // One request item is built per input entry, in order. Each item copies dates,
            // balance, quantity and promotion id, and sends wxjlbh as ffdh.
            for (int j = 0; j < paramInfo.couponCodeList.Count; j++)
            {
                CRM_VIP_SAVECODECOOUPONItem_P paramItem = new CRM_VIP_SAVECODECOOUPONItem_P();
                paramItem.codeCouponId = paramInfo.couponCodeList[j].codeCouponId;
                paramItem.useBeginDate = paramInfo.couponCodeList[j].useBeginDate;
                paramItem.useEndDate = paramInfo.couponCodeList[j].useEndDate;
                paramItem.balance = paramInfo.couponCodeList[j].balance;
                paramItem.offerQuantity = paramInfo.couponCodeList[j].offerQuantity;
                paramItem.promId = paramInfo.couponCodeList[j].promId;
                paramItem.ffdh = paramInfo.couponCodeList[j].wxjlbh;
                param.codecouponlist.Add(paramItem);
            }

            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

            result = bll.Submit_TELVOTIX_CRM_VIP_SAVECODECOOUPON(param, out respInfo, out rMsg);

            // couponCodes stays null unless the call succeeds and returns at least one code.
            if (result && respInfo != null && respInfo.Count > 0)
            {
                couponCodes = new List<Crm_CouponCodeInfo>();
                for (int i = 0; i < respInfo.Count; i++)
                {
                    Crm_CouponCodeInfo couponCode1 = new Crm_CouponCodeInfo();
                    //只返回了编码券号、编码券券种id、编码券券种名称、金额、使用开始日期、使用截至日期
                    couponCode1.couponCode = respInfo[i].code;
                    couponCode1.codeCouponTypeId = respInfo[i].codeCouponId;
                    // Fields the response does not carry get fixed values: couponType 0, an empty
                    // store code and detail text, status 1 and isExpired 1 for every issued code.
                    // ffdh is not set.
                    couponCode1.couponType = 0;
                    couponCode1.couponTypeName = respInfo[i].codeCouponName;
                    couponCode1.amount = respInfo[i].balance;
                    couponCode1.beginDate = respInfo[i].useBeginDate;
                    couponCode1.endDate = respInfo[i].useEndDate;
                    couponCode1.storeCode = string.Empty;
                    couponCode1.status = 1;
                    couponCode1.isExpired = 1;
                    couponCode1.codecoupondetails = string.Empty;
                    couponCodes.Add(couponCode1);

                }

            }
            return result;
        }

        /// <summary>
        /// CRM编码券服务-删除(置为无效)会员的编码优惠券
        /// </summary>
        /// <param name="vipId">会员Id</param>
        /// <param name="couponCode">编码券券号</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool SetCouponCodeUnavailable(int vipId, string couponCode, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;

            #region 参数验证
            // Both checks run before any CRM call: id above 0, then a non-empty code.
            if (vipId <= 0)
            {
                rMsg = "会员Id无效！";
                return result;
            }
            if (string.IsNullOrEmpty(couponCode))
            {
                rMsg = "编码券券号不能为空！";
                return result;
            }
            #endregion

            CRM_VIP_INVALIDATECOUPONCODE_R respInfo = null;
            //请求内容
            CRM_VIP_INVALIDATECOUPONCODE_P paramInfo = new CRM_VIP_INVALIDATECOUPONCODE_P();
            // One code per call: codeCouponList receives a single entry holding couponCode.
            paramInfo.vipId = vipId;
            CodeCouponListInfo cclInfo = new CodeCouponListInfo();
            cclInfo.couponCode = couponCode;
            paramInfo.codeCouponList.Add(cclInfo);

            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

            // respInfo is not read; the flag and rMsg are the outcome.
            result = bll.Submit_TELVOTIX_CRM_VIP_INVALIDATECOUPONCODE(paramInfo, out respInfo, out rMsg);

            return result;
        }
        #endregion
        #region
        /// <summary>
        /// 获取编码券二维码
        /// </summary>
        /// <param name="couponCodeTypeId">编码券券种id</param>
        /// <param name="couponCode">编码券编码</param>
        /// <param name="qrcode">二维码</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool GetCouponCodeQrcode(int couponCodeTypeId, string couponCode, out string qrcode, out string rMsg)
        {
            qrcode = string.Empty;
            rMsg = string.Empty;
            bool result = false;

            // Requires a coupon type id above 0 and a non-empty code, in that order.
            if (couponCodeTypeId <= 0)
            {
                rMsg = "参数缺失：编码券Id";
                return result;
            }
            if (string.IsNullOrEmpty(couponCode))
            {
                rMsg = "参数缺失：编码券券号";
                return result;
            }

            ICrmLib.Model.CouponCode.CRM_VIP_GETCOUPONCODEQRCODE_P param = new ICrmLib.Model.CouponCode.CRM_VIP_GETCOUPONCODEQRCODE_P();

            // The type id is sent as BmqId and the code as BmqCode.
            param.BmqId = couponCodeTypeId;
            param.BmqCode = couponCode;

            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            // qrcode is filled by the library and returned as it comes.
            result = bll.Get_TELVOTIX_CRM_VIP_GETCOUPONCODERQCODE(param, out qrcode, out rMsg);

            return result;
        }

        #endregion
        #region 交易记录

        /// <summary>
        /// CRM会员服务-获取会员的销售商品明细查询
        /// </summary>
        /// <param name="paramInfo">查询参数</param>
        /// <param name="saleRecords">返回销售记录</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns>查询结果</returns>
        public bool GetVipSaleDetailRecords(Crm_GetSale_P paramInfo, out List<Crm_SaleRecordInfo> saleRecords, out string rMsg)
        {
            saleRecords = null;
            rMsg = string.Empty;
            bool result = false;

            try
            {
                ICrmLib.Model.Sale.CRM_VIP_GETSALEITEM_R map = null;
                // Filters by member, time range, store, till and bill. All filters are passed as
                // given.
                ICrmLib.Model.Sale.CRM_VIP_GETSALEITEM_P param = new ICrmLib.Model.Sale.CRM_VIP_GETSALEITEM_P();
                param.vipId = paramInfo.vipId;
                param.time_Begin = paramInfo.time_Begin;
                param.time_End = paramInfo.time_End;
                param.storeCode = paramInfo.storeCode;
                param.posId = paramInfo.posId;
                param.billId = paramInfo.billId;
                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
                result = bll.Get_TELVOTIX_CRM_VIP_GETSALEITEM(param, out map, out rMsg);
                if (!result)
                {
                    return result;
                }

                // saleRecords stays null when no item lines come back.
                if (map != null && map.VipSaleItems != null && map.VipSaleItems.Count > 0)
                {
                    saleRecords = new List<Crm_SaleRecordInfo>();

                    // Item lines are grouped into one header per sale. The key is bill id, till,
                    // store name and sale time together, and anonymous-type keys compare all four
                    // by value. Quantity, money, points and discount are summed per group.
                    var grpHd = map.VipSaleItems.GroupBy(
                                s => new { s.billId, s.posId, s.storeName, s.saleTime }).
                        Select(g => new { sale = new { g.Key, saleNum = g.Sum(o => o.saleNum), saleMoney = g.Sum(o => o.saleMoney), gainedCent = g.Sum(o => o.gainedCent), discount = g.Sum(o => o.discount) } });

                    // rowso numbers headers 1, 2, 3 in the order each key first appears in the
                    // response, since LINQ GroupBy keeps first-seen order.
                    int rowso = 0;
                    foreach (var po in grpHd)
                    {
                        rowso++;
                        Crm_SaleRecordInfo hd = new Crm_SaleRecordInfo();
                        hd.orderId = rowso;
                        hd.billId = po.sale.Key.billId;
                        hd.posId = po.sale.Key.posId;
                        // storeId and storeCode are not part of the grouped data, so they are
                        // fixed to 0 and empty for every header.
                        hd.storeId = 0;
                        hd.storeCode = string.Empty;
                        hd.storeName = po.sale.Key.storeName;
                        hd.saleTime = po.sale.Key.saleTime;
                        // Example: lines (bill 7, qty 2, money 30) and (bill 7, qty 1, money 10)
                        // with the same till, store and time give one header with saleNum 3 and
                        // saleMoney 40.
                        hd.saleNum = po.sale.saleNum;
                        hd.saleMoney = po.sale.saleMoney;
                        hd.gainedCent = po.sale.gainedCent;
                        hd.discount = po.sale.discount;
                        hd.items = new List<Crm_SaleRecordItemInfo>();
                        // The lines for this header are found again by filtering the whole
                        // response on the same four fields. Each header rescans every line, so n
                        // lines in g sales cost n times g comparisons.
                        IEnumerable<CRM_VIP_SaleItemInfo> qoCti = map.VipSaleItems.Where(s => s.billId == po.sale.Key.billId && s.posId == po.sale.Key.posId && s.storeName == po.sale.Key.storeName && s.saleTime == po.sale.Key.saleTime);
                        int rowsCt = 0;
                        foreach (CRM_VIP_SaleItemInfo field in qoCti)
                        {
                            rowsCt++;
                            Crm_SaleRecordItemInfo ct = new Crm_SaleRecordItemInfo();
                            ct.inx = rowsCt;
                            ct.billId = field.billId;
                            ct.posId = field.posId;
                            ct.storeName = field.storeName;
                            ct.saleTime = field.saleTime;
                            ct.deptName = field.deptName;
                            // brandName is always empty, because the response lines are not read
                            // for a brand.
                            ct.brandName = string.Empty;
                            ct.articleName = field.articleName;
                            ct.saleNum = field.saleNum;
                            ct.saleMoney = field.saleMoney;
                            ct.gainedCent = field.gainedCent;
                            ct.discount = field.discount;
                            hd.items.Add(ct);
                        }
                        saleRecords.Add(hd);
                    }

                }
            }
            catch (Exception ep)
            {
                result = true;
                rMsg = "服务器繁忙，请稍后重试!";
                saleRecords = null;
                Log_Error.Error("Crm调用-会员销售商品明细查询", "ICrmBLL.GetVipSaleDetailRecords-Exception", new object[] { paramInfo, ep });
            }

            return result;
        }

        /// <summary>
        /// CRM会员服务-获取会员的销售订单明细查询
        /// </summary>
        /// <param name="paramInfo">查询参数</param>
        /// <param name="saleRecords">返回销售记录</param>
        /// <param name="rMsg">错误信息</param>
        /// <returns>查询结果</returns>
        public bool GetVipSaleRecords(Crm_GetSale_P paramInfo, out List<Crm_SaleRecordInfo> saleRecords, out string rMsg)
        {
            saleRecords = null;
            rMsg = string.Empty;
            bool result = false;

            try
            {
                ICrmLib.Model.Sale.CRM_VIP_GETSALE_R map = null;
                ICrmLib.Model.Sale.CRM_VIP_GETSALE_P param = new ICrmLib.Model.Sale.CRM_VIP_GETSALE_P();
                param.vipId = paramInfo.vipId;
                param.time_Begin = paramInfo.time_Begin;
                param.time_End = paramInfo.time_End;
                param.storeCode = paramInfo.storeCode;
                // The app's orderId is sent as saleBillId.
                param.saleBillId = paramInfo.orderId;
                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
                result = bll.Get_TELVOTIX_CRM_VIP_GETSALES(param, out map, out rMsg);
                if (!result)
                {
                    return result;
                }

                // saleRecords is null, not empty, when the CRM returns nothing.
                if (map != null && map.VipSaleItems != null && map.VipSaleItems.Count > 0)
                {
                    saleRecords = new List<Crm_SaleRecordInfo>();
                    // One record per response entry, with no grouping. saleBillId becomes orderId
                    // and saleDate becomes saleTime, while points, discount and item lines are not
                    // set.
                    foreach (var rec in map.VipSaleItems)
                    {
                        Crm_SaleRecordInfo record = new Crm_SaleRecordInfo();
                        record.orderId = rec.saleBillId;
                        record.billId = rec.billId;
                        record.posId = rec.posId;
                        // storeId is fixed to 0, while storeCode here comes from the CRM, unlike
                        // the detail query.
                        record.storeId = 0;
                        record.storeCode = rec.storeCode;
                        record.storeName = rec.storeName;
                        record.saleTime = rec.saleDate;
                        record.saleNum = rec.saleNum;
                        record.saleMoney = rec.saleMoney;
                        saleRecords.Add(record);

                    }
                }
            }
            catch (Exception ep)
            {
                result = true;
                rMsg = "服务器繁忙，请稍后重试!";
                saleRecords = null;
                Log_Error.Error("Crm调用-会员销售订单细查询", "ICrmBLL.GetVipSaleRecords-Exception", new object[] { paramInfo, ep });
            }

            return result;
        }

        #endregion

        #region OCR积分
        /// <summary>
        /// CRM会员服务-提交百度OCR小票识别板块数据提交积分
        /// </summary>
        /// <param name="paramInfo">参数</param>
        /// <param name="resultInfo">返回会员加积分信息</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool Submit_baiduOcrPicture(PictureInfo paramInfo, out CRM_PICTURECENT_R resultInfo, out string rMsg)
        {
            resultInfo = null;
            rMsg = string.Empty;
            bool result = false;
            try
            {
                //检查参数
                if (paramInfo == null)
                {
                    rMsg = "无输入数据";
                    return result;
                }
                // Only an id that converts to 0 is rejected. The same conversion is repeated when
                // the request is filled, and a value that cannot be converted throws inside the
                // try.
                if (Convert.ToInt32(paramInfo.vipid) == 0)
                {
                    rMsg = "参数缺失：会员id";
                    return result;
                }

                ICrmLib.Model.Cent.CRM_BaiduocrPicture_P param = new ICrmLib.Model.Cent.CRM_BaiduocrPicture_P();

                ICrmLib.Model.Cent.CRM_PICTURECENT_R res = null;

                // imgurl is sent as imageUrl and data as textInfo.
                param.imageUrl = paramInfo.imgurl;
                param.vipId = Convert.ToInt32(paramInfo.vipid);
                param.textInfo = paramInfo.data;
                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

                result = bll.Submit_BaiduOcr_Picture(param, out res, out rMsg);
                // Success without a response body is reported as false.
                if (!result || res == null)
                {
                    return false;
                }
                else
                {
                    // Copies the member id, upload time, points gained, sale money, status, shop
                    // name, bj_zdjf and ticket number.
                    resultInfo = new CRM_PICTURECENT_R();
                    resultInfo.vipId = res.vipId;
                    resultInfo.uploadTime = res.uploadTime;
                    resultInfo.gainCent = res.gainCent;
                    resultInfo.saleMoney = res.saleMoney;
                    resultInfo.status = res.status;
                    resultInfo.shopName = res.shopName;
                    resultInfo.bj_zdjf = res.bj_zdjf;
                    resultInfo.ticketNo = res.ticketNo;
                }
            }
            catch (Exception ep)
            {
                result = true;
                rMsg = "服务器繁忙，请稍后重试!";
                resultInfo = null;
                Log_Error.Error("Crm调用-百度OCR小票识别积分", "ICrmBLL.Submit_baiduOcrPicture-Exception", new object[] { paramInfo, ep });
            }

            return result;
        }

        /// <summary>
        /// CRM会员服务-获取会员的图片识别积分明细查询
        /// </summary>
        /// <param name="vipid"></param>
        /// <param name="pitItem"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool Get_VipPictureRecord(int vipid, out List<PictureRecordItem> pitItem, out string rMsg)
        {
            pitItem = null;
            rMsg = string.Empty;
            bool result = false;
            try
            {

                // Only the member id is sent.
                ICrmLib.Model.Cent.CRM_VIP_VIPINFO_P param = new ICrmLib.Model.Cent.CRM_VIP_VIPINFO_P()
                {
                    vipId = vipid
                };
                ICrmLib.Model.Cent.CRM_VIP_PICTURERECORD_R resItem1 = null;

                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
                result = bll.Get_TELVOTIX_CRM_VIP_GETPICTUREPOINTRECORD(param, out resItem1, out rMsg);
                if (!result)
                {
                    return result;
                }

                // pitItem stays null when no tickets come back.
                if (resItem1 != null && resItem1.ticketInfoList != null && resItem1.ticketInfoList.Count > 0)
                {
                    pitItem = new List<PictureRecordItem>();

                    for (int i = 0; i < resItem1.ticketInfoList.Count; i++)
                    {
                        PictureRecordItem pItem = new PictureRecordItem();

                        pItem.bj_zdjf = resItem1.ticketInfoList[i].bj_zdjf;
                        pItem.gainCent = resItem1.ticketInfoList[i].gainCent;
                        // JLBH becomes jlbh. The remaining ticket fields, including imageUrl and
                        // status, keep their names.
                        pItem.jlbh = resItem1.ticketInfoList[i].JLBH;
                        pItem.saleMoney = resItem1.ticketInfoList[i].saleMoney;
                        pItem.shopName = resItem1.ticketInfoList[i].shopName;
                        pItem.ticketNo = resItem1.ticketInfoList[i].ticketNo;
                        pItem.transTime = resItem1.ticketInfoList[i].transTime;
                        pItem.uploadTime = resItem1.ticketInfoList[i].uploadTime;
                        pItem.vipId = resItem1.ticketInfoList[i].vipId;
                        pItem.status = resItem1.ticketInfoList[i].status;
                        pItem.imageUrl = resItem1.ticketInfoList[i].imageUrl;

                        pitItem.Add(pItem);
                    }

                }
            }
            catch (Exception ep)
            {
                result = true;
                rMsg = "服务器繁忙，请稍后重试!";
                pitItem = null;
                Log_Error.Error("Crm调用-百度OCR会员自助积分记录", "ICrmBLL.Get_VipPictureRecord-Exception", new object[] { vipid, ep });
            }
            return result;
        }
        #endregion
        #region 车牌
        /// <summary>
        /// CRM-添加车牌
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="returninfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool Submit_VIP_ADDCARNO(WeChatVipCar condition, out string returninfo, out string rMsg)
        {
            returninfo = null;
            rMsg = string.Empty;
            bool result = false;
            try
            {

                // Add and delete build the same request and call the same UPDATECARNO method.
                // condition.type, supplied by the caller, is the only field that can tell an add
                // from a delete.
                ICrmLib.Model.vipCard.CRM_VIP_CARCONDITION_P param = new ICrmLib.Model.vipCard.CRM_VIP_CARCONDITION_P()
                {
                    unionid = condition.unionid,
                    carNo = condition.carno,
                    type = condition.type
                };
                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

                // returninfo is the library's text, passed back as returned.
                result = bll.Submit_TELVOTIX_CRM_VIP_UPDATECARNO(param, out returninfo, out rMsg);
                if (!result)
                {
                    return result;
                }
            }
            catch (Exception ep)
            {
                result = true;
                rMsg = "服务器繁忙，请稍后重试!";
                returninfo = null;
                Log_Error.Error("Crm调用-Submit_VIP_ADDCARNO", "ICrmBLL.Submit_VIP_ADDCARNO-Exception", new object[] { condition, ep });
            }
            return result;
        }

        /// <summary>
        /// CRM-删除车牌
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="returninfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool Submit_VIP_DELETECARNO(WeChatVipCar condition, out string returninfo, out string rMsg)
        {
            returninfo = null;
            rMsg = string.Empty;
            bool result = false;
            try
            {

                // Identical request to Submit_VIP_ADDCARNO. The caller's type value decides the
                // action.
                ICrmLib.Model.vipCard.CRM_VIP_CARCONDITION_P param = new ICrmLib.Model.vipCard.CRM_VIP_CARCONDITION_P()
                {
                    unionid = condition.unionid,
                    carNo = condition.carno,
                    type = condition.type
                };
                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

                result = bll.Submit_TELVOTIX_CRM_VIP_UPDATECARNO(param, out returninfo, out rMsg);
                if (!result)
                {
                    return result;
                }
            }
            catch (Exception ep)
            {
                result = true;
                rMsg = "服务器繁忙，请稍后重试!";
                returninfo = null;
                Log_Error.Error("Crm调用-Submit_VIP_DELETECARNO", "ICrmBLL.Submit_VIP_DELETECARNO-Exception", new object[] { condition, ep });
            }
            return result;
        }

        /// <summary>
        /// CRM-查询会员绑定的车牌号
        /// </summary>
        /// <param name="unionId"></param>
        /// <param name="pitItem"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool Get_VIP_CARLIST(string unionId, out List<WeChatMyCarList> pitItem, out string rMsg)
        {
            pitItem = null;
            rMsg = string.Empty;
            bool result = false;
            try
            {
                // The lookup is by UnionId, not member id.
                ICrmLib.Model.vipCard.CRM_VIP_INFO_P param = new ICrmLib.Model.vipCard.CRM_VIP_INFO_P()
                {
                    unionid = unionId
                };
                ICrmLib.Model.vipCard.CRM_VIP_CARITEM_R pitItem1 = null;


                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

                result = bll.Get_TELVOTIX_CRM_VIP_GETVIPCARNO(param, out pitItem1, out rMsg);
                if (!result)
                {
                    return result;
                }

                // pitItem stays null when no plates come back.
                if (pitItem1 != null && pitItem1.carNoInfos != null && pitItem1.carNoInfos.Count > 0)
                {
                    result = true;
                    pitItem = new List<WeChatMyCarList>();

                    for (int i = 0; i < pitItem1.carNoInfos.Count; i++)
                    {
                        WeChatMyCarList pItem = new WeChatMyCarList();

                        // Only the plate number is copied from each entry.
                        pItem.carNo = pitItem1.carNoInfos[i].carNo;

                        pitItem.Add(pItem);
                    }

                }
            }
            catch (Exception ep)
            {
                result = true;
                rMsg = "服务器繁忙，请稍后重试!";
                pitItem = null;
                Log_Error.Error("Crm调用-Get_VIP_CARLIST", "ICrmBLL.Get_VIP_CARLIST-Exception", new object[] { unionId, ep });
            }
            return result;
        }
        #endregion
        #region 微信积分确认
        /// <summary>
        /// CRM会员服务-微信小票积分确认
        /// </summary>
        /// <param name="condition">参数</param>
        /// <param name="returninfo">返回会员加积分信息</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool Submit_VIPCONFIRMCENT(WeChatConfirmJifen condition, out CrmReturnInfo returninfo, out string rMsg)
        {
            returninfo = null;
            rMsg = string.Empty;
            bool result = false;
            try
            {
                // Confirms a ticket by its jlbh together with the member id.
                ICrmLib.Model.Cent.CRM_VIP_CENTINFO_P param = new ICrmLib.Model.Cent.CRM_VIP_CENTINFO_P()
                {
                    jlbh = condition.jlbh,
                    vipId = condition.vipid
                };

                ICrmLib.Model.Cent.CRM_VIP_CENT_R resItem1 = new ICrmLib.Model.Cent.CRM_VIP_CENT_R();
                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

                result = bll.Submit_TELVOTIX_CRM_VIP_CONFIRMPICTUREPOINT(param, out resItem1, out rMsg);
                if (!result)
                {
                    return result;
                }
                // A successful call with no response body returns true with returninfo null.
                if (resItem1 != null)
                {
                    returninfo = new CrmReturnInfo();
                    returninfo.GainCent = resItem1.GainCent;
                    returninfo.ServerBillId = resItem1.ServerBillId;
                    returninfo.ValidCent = resItem1.ValidCent;
                }
            }
            catch (Exception ep)
            {
                // An exception here reports false with the busy message.
                result = false;
                rMsg = "服务器繁忙，请稍后重试!";
                returninfo = null;
                Log_Error.Error("Crm调用-Submit_VIPCONFIRMCENT", "ICrmBLL.Submit_VIPCONFIRMCENT-Exception", new object[] { condition, ep });
            }
            return result;
        }
        #endregion

        #region 微信储值卡支付
        /// <summary>
        /// CRM会员服务-微信储值卡支付
        /// </summary>
        /// <param name="condition">参数</param>
        /// <param name="returninfo">返回会员账户信息</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool Submit_VIPPAYACCONT(CRMAppServerProc.src.Crm.Server.WeChatCZKPayInfo condition, out CRMAppServerProc.src.Crm.Server.CrmPayReturn returninfo, out string rMsg)
        {
            returninfo = null;
            rMsg = string.Empty;
            bool result = false;
            try
            {
                // paymoney becomes cashMoney and posid becomes posId. Cashier, bill, accounting
                // date, store and order number keep their names.
                ICrmLib.Model.CashCard.CRM_VIP_CZKRechargeInfo_P param = new ICrmLib.Model.CashCard.CRM_VIP_CZKRechargeInfo_P()
                {
                    vipId = condition.vipid,
                    cashMoney = condition.paymoney,
                    cashierCode = condition.cashierCode,
                    billId = condition.billId,
                    accountDate = condition.accountDate,
                    storeCode = condition.storeCode,
                    posId = condition.posid,
                    orderNo = condition.orderNo
                };


                ICrmLib.Model.CashCard.CRM_VIP_CZKRETURNINFO_R resItem1 = new ICrmLib.Model.CashCard.CRM_VIP_CZKRETURNINFO_R();
                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

                // The library call used is SAVEMONEYTOACCOUNT; resItem1 starts as an empty object.
                result = bll.Submit_TELVOTIX_CRM_VIP_SAVEMONEYTOACCOUNT(param, out resItem1, out rMsg);
                if (!result)
                {
                    return result;
                }
                // returninfo stays null when the response is missing, even on success.
                if (resItem1 != null)
                {
                    returninfo = new CRMAppServerProc.src.Crm.Server.CrmPayReturn();
                    // serverBillid is returned as crmBillId, next to the balance.
                    returninfo.balance = resItem1.balance;
                    returninfo.crmBillId = resItem1.serverBillid;
                }
            }
            catch (Exception ep)
            {
                // Exceptions give false here, with the busy message.
                result = false;
                rMsg = "服务器繁忙，请稍后重试!";
                returninfo = null;
                Log_Error.Error("Crm调用-Submit_VIPPAYACCONT", "ICrmBLL.Submit_VIPPAYACCONT-Exception", new object[] { condition, ep });
            }
            return result;
        }
        /// <summary>
        /// CRM会员服务-获取会员储值卡信息
        /// </summary>
        /// <param name="condition">参数</param>
        /// <param name="returninfo">返回会员账户信息</param>
        /// <param name="rMsg">错误提示</param>
        /// <returns>操作结果</returns>
        public bool GET_VIPCZKINFO(CRMAppServerProc.src.Crm.Server.WeChatCashCardInfo condition, out CRMAppServerProc.src.Crm.Server.CrmCashCardInfo returninfo, out string rMsg)
        {
            returninfo = null;
            rMsg = string.Empty;
            bool result = false;
            try
            {
                // condType and condValue select the card lookup, and storeCode is sent alongside.
                ICrmLib.Model.CashCard.CRM_VIP_CZKINFO_P param = new ICrmLib.Model.CashCard.CRM_VIP_CZKINFO_P()
                {
                    condType = condition.condType,
                    condValue = condition.condValue,
                    storeCode = condition.storeCode
                };
                ICrmLib.Model.CashCard.CRM_VIP_CARDINFO_R resItem1 = new ICrmLib.Model.CashCard.CRM_VIP_CARDINFO_R();
                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

                result = bll.Submit_TELVOTIX_CRM_VIP_GETCASHCARD(param, out resItem1, out rMsg);
                if (!result)
                {
                    return result;
                }
                // A missing response returns true with a null returninfo.
                if (resItem1 != null)
                {
                    returninfo = new CRMAppServerProc.src.Crm.Server.CrmCashCardInfo();
                    // Card id, code, type id and name, opening balance, status and valid date are
                    // copied.
                    returninfo.CardId = resItem1.CardId;
                    returninfo.CardCode = resItem1.CardCode;
                    returninfo.CardTypeId = resItem1.CardTypeId;
                    returninfo.CardTypeName = resItem1.CardTypeName;
                    returninfo.OpeningBalance = resItem1.OpeningBalance;
                    returninfo.status = resItem1.status;
                    returninfo.validDate = resItem1.validDate;
                }
            }
            catch (Exception ep)
            {
                result = true;
                rMsg = "服务器繁忙，请稍后重试!";
                returninfo = null;
                Log_Error.Error("Crm调用-GET_VIPCZKINFO", "ICrmBLL.GET_VIPCZKINFO-Exception", new object[] { condition, ep });
            }
            return result;
        }
        #endregion
        #region 充值卡
        /// <summary>
        /// CRM-查询会员充值交易记录
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="pitItem"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool Get_VIP_CZKLIST(CRMAppServerProc.src.Crm.Server.WeChatGetCZKRechargeItem condition, out CRMAppServerProc.src.Crm.Server.WeChatCZKRecord pitItem, out string rMsg)
        {
            pitItem = null;
            rMsg = string.Empty;
            bool result = false;
            // pitItem is created before the call, so a CRM failure still returns a non-null object
            // with PayRecord unset. Only an exception leaves it null.
            pitItem = new CRMAppServerProc.src.Crm.Server.WeChatCZKRecord();
            try
            {
                // Records are requested per member and year.
                ICrmLib.Model.CashCard.CRM_VIP_GETVIPPAYRECORD_P param = new ICrmLib.Model.CashCard.CRM_VIP_GETVIPPAYRECORD_P()
                {
                    vipId = condition.vipId,
                    year = condition.year
                };
                ICrmLib.Model.CashCard.CRM_VIP_PAYRECORD_R pitItem1 = null;


                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

                result = bll.Submit_TELVOTIX_CRM_VIP_GETVIPSAVEMONEYRECORD(param, out pitItem1, out rMsg);
                if (!result)
                {
                    return result;
                }

                // PayRecord stays unset when there are no entries.
                if (pitItem1 != null && pitItem1.CashProcItems != null && pitItem1.CashProcItems.Count > 0)
                {
                    pitItem.PayRecord = new List<CZKItem>();

                    for (int i = 0; i < pitItem1.CashProcItems.Count; i++)
                    {
                        CZKItem pItem = new CZKItem();

                        pItem.procdate = pitItem1.CashProcItems[i].procdate;
                        pItem.proctype = pitItem1.CashProcItems[i].proctype;
                        pItem.storeCode = pitItem1.CashProcItems[i].storeCode;
                        pItem.storeName = pitItem1.CashProcItems[i].storeName;
                        pItem.posId = pitItem1.CashProcItems[i].posId;
                        // debitMoney, creditMoney and the balance are copied per entry as they
                        // come, with no totals computed here.
                        pItem.debitMoney = pitItem1.CashProcItems[i].debitMoney;
                        pItem.creditMoney = pitItem1.CashProcItems[i].creditMoney;
                        pItem.brief = pitItem1.CashProcItems[i].brief;
                        pItem.billId = pitItem1.CashProcItems[i].billId;
                        pItem.balance = pitItem1.CashProcItems[i].balance;
                        pitItem.PayRecord.Add(pItem);
                    }

                }
            }
            catch (Exception ep)
            {
                result = true;
                rMsg = "服务器繁忙，请稍后重试!";
                pitItem = null;
                Log_Error.Error("Crm调用-Get_VIP_CZKLIST", "ICrmBLL.Get_VIP_CZKLIST-Exception", new object[] { condition, ep });
            }
            return result;
        }
        #endregion
        #region 基本信息请求
        /// <summary>
        /// CRM-查询会员身份证信息
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="pitItem"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool CRM_GetIdCardinfo(CrmParaminfo condition, out VipIdCardList pitItem, out string rMsg)
        {
            pitItem = null;
            rMsg = string.Empty;
            bool result = false;
            try
            {
                // zjlxid selects which identity document is read.
                ICrmLib.Model.vipCard.CRM_VIP_GetVipIdInfo_P param = new ICrmLib.Model.vipCard.CRM_VIP_GetVipIdInfo_P()
                {
                    vipId = condition.vipId,
                    zjlxid = condition.zjlxid
                };
                ICrmLib.Model.vipCard.CRM_VIP_VipIdCardList_R pitItem1 = new ICrmLib.Model.vipCard.CRM_VIP_VipIdCardList_R();
                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

                result = bll.Get_TELVOTIX_CRM_VIP_GETVIPIDINFO(param, out pitItem1, out rMsg);
                if (!result)
                {
                    return result;
                }
                CrmPubUtils.WriteErrorLog("WeChatMobileIsVip:unionid=" + pitItem1?.ToString() + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n");
                // On success pitItem is non-null even if the response is null; in that case its
                // fields stay unset.
                pitItem = new VipIdCardList();

                if (pitItem1 != null)
                {
                    pitItem.eName = pitItem1.eName;
                    pitItem.vipName = pitItem1.vipName;
                    pitItem.validDate = pitItem1.validDate;
                    pitItem.idcardCode = pitItem1.idcardCode;

                    pitItem.idcard_name = pitItem1.idcard_name;
                    pitItem.idcard_type = pitItem1.idcard_type;
                    // beginDate becomes begindate.
                    pitItem.begindate = pitItem1.beginDate;
                }
                CrmPubUtils.WriteErrorLog("WeChatMobileIsVip:unionid=" + pitItem?.ToString() + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n");
            }


            catch (Exception ep)
            {
                result = true;
                rMsg = "服务器繁忙，请稍后重试!";
                pitItem = null;
                Log_Error.Error("Crm调用-Get_VIP_CZKLIST", "ICrmBLL.Get_VIP_CZKLIST-Exception", new object[] { condition, ep });
            }
            return result;
        }

        /// <summary>
        /// CRM-修改会员身份证件信息
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="vipId"></param>
        /// <param name="vipname"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool CRM_UpdateIdCardinfo(UpdateVipIdInfo paramInfo, int vipId, string vipname, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;

            //检查参数
            if (paramInfo == null)
            {
                rMsg = "无输入数据";
                return result;
            }
            // vipId and vipname come as separate arguments, not from paramInfo. Only a positive id
            // is checked.
            if (vipId <= 0)
            {
                rMsg = "参数缺失：会员id";
                return result;
            }

            ICrmLib.Model.vipCard.UpdateVipIdInfo_P param = new ICrmLib.Model.vipCard.UpdateVipIdInfo_P();

            string res = null;

            param.vipId = vipId;
            // typeId becomes zjlxid, cardValidDate becomes validDate, cardCode becomes
            // idcard_code, engName becomes eNAME and begindate becomes beginDate.
            param.zjlxid = paramInfo.typeId;
            param.vipName = vipname;
            param.validDate = paramInfo.cardValidDate;
            param.idcard_code = paramInfo.cardCode;
            param.eNAME = paramInfo.engName;
            param.beginDate = paramInfo.begindate;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

            // res is not read; the flag and rMsg are the outcome.
            result = bll.Get_TELVOTIX_CRM_VIP_UPDATEVIPIDINFO(param, out res, out rMsg);
            CrmPubUtils.WriteErrorLog("WeChatUpdateMemberInfo:unionid=" + result.ToString() + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n");
            return result;


        }

        /// <summary>
        /// CRM-修改会员邮箱
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="vipId"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool CRM_UPDATEVIPEMAIL(UpdateVipEmailInfo paramInfo, int vipId, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;

            //检查参数
            if (paramInfo == null)
            {
                rMsg = "无输入数据";
                return result;
            }

            if (vipId <= 0)
            {
                rMsg = "参数缺失：会员id";
                return result;
            }

            ICrmLib.Model.vipCard.UPDATEVIPEMAIL_P param = new ICrmLib.Model.vipCard.UPDATEVIPEMAIL_P();

            string res = null;
            param.vipId = vipId;
            // email is sent as e_mail without any format check.
            param.e_mail = paramInfo.email;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

            result = bll.Get_TELVOTIX_CRM_VIP_UPDATEVIPEMAIL(param, out res, out rMsg);
            if (!result)
            {
                return result;
            }
            return result;

        }
        #endregion
        #region 消息中心
        /// <summary>
        /// crm-查询消息列表
        /// </summary>
        /// <param name="vipId"></param>
        /// <param name="msglist"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GETMESSAGELIST(int vipId, out Messagelist msglist, out string rMsg)
        {
            msglist = null;
            rMsg = string.Empty;
            bool result = false;
            try
            {
                ICrmLib.Model.vipCard.GETMESSAGELIST_P param = new ICrmLib.Model.vipCard.GETMESSAGELIST_P
                { vipId = vipId };
                ICrmLib.Model.vipCard.MESSAGELIST_R item = null;

                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
                result = bll.Get_CRM_MessageList(param, out item, out rMsg);
                if (!result)
                {
                    return result;
                }
                // msglist stays null when there are no messages.
                if (item != null && item.messages != null && item.messages.Count > 0)
                {
                    msglist = new Messagelist();
                    msglist.mesList = new List<messageitem>();
                    for (int i = 0; i < item.messages.Count; i++)
                    {
                        messageitem pItem = new messageitem();
                        // Each entry keeps JLBH, send time, status, title and subtitle. The
                        // message body is only in GetMessageInfo's result.
                        pItem.JLBH = item.messages[i].JLBH;
                        pItem.sendTime = item.messages[i].sendTime;
                        pItem.status = item.messages[i].status;

                        pItem.subTitle = item.messages[i].subTitle;
                        pItem.Title = item.messages[i].Title;
                        msglist.mesList.Add(pItem);
                    }

                }
            }
            catch (Exception ep)
            {
                result = true;
                rMsg = "服务器繁忙，请稍后重试!";
                msglist = null;
                Log_Error.Error("Crm调用-查询会员编码券", "ICrmBLL.GETMESSAGELIST-Exception", new object[] { vipId, msglist, ep });
            }
            return result;
        }

        /// <summary>
        /// CRM-查询消息详情
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="msginfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GetMessageInfo(int jlbh, out messagedetail msginfo, out string rMsg)
        {
            msginfo = null;
            rMsg = string.Empty;
            bool result = false;
            try
            {
                // A message is addressed by JLBH alone.
                ICrmLib.Model.vipCard.MESSAGEINFO_P param = new ICrmLib.Model.vipCard.MESSAGEINFO_P
                { JLBH = jlbh };
                ICrmLib.Model.vipCard.MESSAGEINFO_R item = null;

                ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
                result = bll.Get_CRM_MessageInfo(param, out item, out rMsg);
                if (!result)
                {
                    return result;
                }
                if (item != null && item != null)
                {
                    // Copies the same fields as a list entry, plus Content.
                    messagedetail pItem = new messagedetail();
                    pItem.JLBH = item.JLBH;
                    pItem.sendTime = item.sendTime;
                    pItem.status = item.status;

                    pItem.subTitle = item.subTitle;
                    pItem.Title = item.Title;
                    pItem.Content = item.Content;
                    msginfo = pItem;

                }
            }
            catch (Exception ep)
            {
                result = true;
                rMsg = "服务器繁忙，请稍后重试!";
                msginfo = null;
                Log_Error.Error("Crm调用-查询会员编码券", "ICrmBLL.GetVipCouponCodes-Exception", new object[] { jlbh, msginfo, ep });
            }
            return result;
        }

        /// <summary>
        /// crm-修改消息状态
        /// </summary>
        /// <param name="jlbh"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool CRM_UPDATEMESSAGESTATUS(int jlbh, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;


            // Reuses the message-detail request type with only JLBH set. jlbh is not checked
            // before the call.
            ICrmLib.Model.vipCard.MESSAGEINFO_P param = new ICrmLib.Model.vipCard.MESSAGEINFO_P
            { JLBH = jlbh };
            string item = null;

            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            // item is not read; the flag and rMsg are the outcome.
            result = bll.Update_TELVOTIX_CRM_VIP_UPDATEMESSAGESTATUS(param, out item, out rMsg);
            if (!result)
            {
                return result;
            }

            return result;
        }

        #endregion
        #region 短信通知
        /// <summary>
        /// crm-发送短信验证码
        /// </summary>
        /// <param name="sendinfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool SendVerifycode(SendShortCode sendinfo, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;

            ICrmLib.Model.vipCard.SendShortCode_P param = new ICrmLib.Model.vipCard.SendShortCode_P();
            ICrmLib.Model.vipCard.SendShortCode_R item = null;
            // The five fields are copied as given, with no checks and no try/catch. A null
            // sendinfo or an exception from the library reaches the caller.
            param.Mobile = sendinfo.Mobile;
            param.SignName = sendinfo.SignName;
            param.TemplateCode = sendinfo.TemplateCode;
            param.TemplateParam = sendinfo.TemplateParam;
            param.Content = sendinfo.Content;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            result = bll.Submit_TELVOTIX_CRM_VIP_SENDSMS(param, out item, out rMsg);
            if (!result)
            {
                return result;
            }

            return result;
        }
        #endregion
        #region 会员等级
        /// <summary>
        /// 会员等级查询
        /// </summary>
        /// <param name="vipId"></param>
        /// <param name="groupInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GetVipGroupById(int vipId, out List<VipCard_GroupInfo> groupInfo, out string rMsg)
        {
            groupInfo = null;
            rMsg = string.Empty;
            bool result = false;

            ICrmLib.Model.vipCard.GetVIPGroupInfo_P param = new ICrmLib.Model.vipCard.GetVIPGroupInfo_P();

            param.vipId = vipId;
            ICrmLib.Model.vipCard.CrmVipGroupInfo_R res = new ICrmLib.Model.vipCard.CrmVipGroupInfo_R();
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

            // Same request type as the upgrade queries, with only vipId set.
            result = bll.Get_TELVOTIX_CRM_VIP_GETVIPGROUPINFO(param, out res, out rMsg);
            if (!result)
            {
                return result;
            }

            if (res != null)
            {
                // groupInfo stays null unless at least one group comes back.
                if (res.vipGroups.Count > 0)
                {
                    groupInfo = new List<VipCard_GroupInfo>();
                    for (int j = 0; j < res.vipGroups.Count; j++)
                    {
                        VipCard_GroupInfo groupInfos = new VipCard_GroupInfo();
                        groupInfos.GroupId = res.vipGroups[j].GroupId;
                        groupInfos.GroupName = res.vipGroups[j].GroupName;
                        groupInfo.Add(groupInfos);
                    }
                }

            }

            return result;

        }

        /// <summary>
        /// 会员升级规则
        /// </summary>
        /// <param name="vipid"></param>
        /// <param name="vipinfos"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GetVipGroupVipCardInfo(int vipid, out CrmVipGroupInfos vipinfos, out string rMsg)
        {
            vipinfos = null;
            // Always returns a non-null vipinfos, which stays empty on failure.
            vipinfos = new CrmVipGroupInfos();
            rMsg = string.Empty;
            bool result = false;
            ICrmLib.Model.vipCard.GetVIPGroupInfo_P param = new ICrmLib.Model.vipCard.GetVIPGroupInfo_P();
            param.vipId = vipid;
            ICrmLib.Model.vipCard.CrmVipGroupInfo_R crmVipinfo = new ICrmLib.Model.vipCard.CrmVipGroupInfo_R();
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            // Calls GETVIPUPGRADEINFO, a different library method from the UPGRADEINFO call in
            // GetVipUpgradeInfo, and reads the group-info response type.
            result = bll.Get_TELVOTIX_CRM_VIP_GETVIPUPGRADEINFO(param, out crmVipinfo, out rMsg);
            if (!result)
            {
                return result;
            }

            if (crmVipinfo != null)
            {
                vipinfos.note = crmVipinfo.note;
                vipinfos.vipTypeList = new List<CrmVipUpgradeRules>();
                foreach (var vipcard in crmVipinfo.vipTypeList)
                {
                    CrmVipUpgradeRules vipinfositem = new CrmVipUpgradeRules();
                    // The level image is rebuilt through CrmPubUtils.ImageMakeBuildWildeUrl before
                    // it is returned. Upgrade and relegation money are not copied in this method.
                    vipinfositem.img = CrmPubUtils.ImageMakeBuildWildeUrl(vipcard.img);
                    vipinfositem.vipType = vipcard.vipType;
                    vipinfositem.vipTypeName = vipcard.vipTypeName;
                    vipinfositem.bj_next = vipcard.bj_next;
                    vipinfositem.bj_now = vipcard.bj_now;                   

                    vipinfos.vipTypeList.Add(vipinfositem);
                }

            }
            return result;
        }
        #endregion
        #region 自定义会员充值

        /// <summary>
        /// 提交会员充值
        /// </summary>
        /// <param name="totalmoney"></param>
        /// <param name="vipid"></param>
        /// <param name="mdid"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool submitHykCharge(double totalmoney, int vipid, int mdid, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;
            string resultMsg = string.Empty;

            ICrmLib.Model.CashCard.CRM_VIPCHARGE_P param =
                new ICrmLib.Model.CashCard.CRM_VIPCHARGE_P();
            // totalmoney becomes payMoney, and mdid becomes storeId.
            param.payMoney = totalmoney;
            param.vipId = vipid;
            param.storeId = mdid;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);

            // The library's own text in resultMsg is discarded. Callers see only the flag and
            // rMsg.
            result = bll.Submit_TELVOTIX_CRM_VIP_RENEWAL(param, out resultMsg, out rMsg);
            if (!result)
            {
                return result;
            }

            return result;
        }

        /// <summary>
        /// 会员权益缴费-查询会员权益售价
        /// </summary>
        /// <param name="viptype"></param>
        /// <param name="type"></param>
        /// <param name="resultCrmInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GetMemberPayRuleInfo(int viptype, int type, out ICrmLib.Model.CashCard.CRM_VIP_MEMBERPAYRETURN_R resultCrmInfo, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;
            // resultCrmInfo starts as a new object and is replaced by whatever the library
            // outputs. The library's own model type is returned with no mapping.
            resultCrmInfo = new ICrmLib.Model.CashCard.CRM_VIP_MEMBERPAYRETURN_R();
            ICrmLib.Model.CashCard.CRM_VIP_MEMBERPAY_P param =
                new ICrmLib.Model.CashCard.CRM_VIP_MEMBERPAY_P();
            // VipType is the only field sent.
            param.VipType = viptype;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            result = bll.GetTELVOTIX_CRM_VIP_GETMEMBERPAYMENTINFO(param, out resultCrmInfo, out rMsg);
            if (!result)
            {
                return result;
            }

            return result;

        }

        /// <summary>
        /// 会员权益缴费-提交缴费
        /// </summary>
        /// <param name="vipid"></param>
        /// <param name="type"></param>
        /// <param name="resultCrm"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool SubmitMemberPay(int vipid, int type, out ICrmLib.Model.CashCard.MemberPayRuleResponse resultCrm, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;
            resultCrm = null;
            ICrmLib.Model.CashCard.MemberPayRuleResponse resultCrmInfo = new ICrmLib.Model.CashCard.MemberPayRuleResponse();

            ICrmLib.Model.CashCard.CRM_VIP_MEMBERPAYINFO_P param =
                new ICrmLib.Model.CashCard.CRM_VIP_MEMBERPAYINFO_P();
            // The type argument is sent as payType, together with the member id.
            param.payType = type;
            param.vipId = vipid;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            // The CRM response is returned in resultCrm when the call succeeds.
            result = bll.SubmitTELVOTIX_CRM_VIP_PAYMEMBERSHIP(param, out resultCrmInfo, out rMsg);
            if (!result)
            {
                return result;
            }
            resultCrm = resultCrmInfo;

            return result;

        }
        #endregion

        #region 积分兑换抵现规则

        /// <summary>
        /// 积分兑换抵现规则
        /// </summary>
        /// <param name="viptype"></param>
        /// <param name="storecode"></param>
        /// <param name="resultCrmInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool GetPointExchangeMoeny(int viptype, string storecode, out ICrmLib.Model.CashCard.CRM_VIP_CentExchange_R resultCrmInfo, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;
            resultCrmInfo = new ICrmLib.Model.CashCard.CRM_VIP_CentExchange_R();
            ICrmLib.Model.CashCard.CRM_VIP_CentExchage_P param =
                new ICrmLib.Model.CashCard.CRM_VIP_CentExchage_P();
            // Store code and member type are the only inputs. The library's type comes back
            // unmapped.
            param.storeCode = storecode;
            param.vipType = viptype;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            result = bll.SubmitTELVOTIX_CRM_VIP_GETPOINTEXCHANGERULE(param, out resultCrmInfo, out rMsg);
            if (!result)
            {
                return result;
            }

            return result;

        }

        #endregion
        #region 升级升级类型

        /// <summary>
        /// 升级升级类型
        /// </summary>
        /// <param name="vipId"></param>
        /// <param name="resultCrmInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool UPDATEVIPTYPE_LJ(int vipId, out UpdateVipCardTypeResp_R resultCrmInfo, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;
            resultCrmInfo = null;
            ICrmLib.Model.vipCard.UpdateVipCardType_R resCrm = new ICrmLib.Model.vipCard.UpdateVipCardType_R();
            ICrmLib.Model.vipCard.UpdateCardType_P param =
                new ICrmLib.Model.vipCard.UpdateCardType_P();
            // Only vipId is sent.
            param.vipId = vipId;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            // The CRM response is returned in resultCrmInfo when the call succeeds.
            result = bll.SubmitTELVOTIX_CRM_VIP_UPDATEVIPTYPE_LJ(param, out resCrm, out rMsg);
            if (!result)
            {
                return result;
            }
            // Only the new card number and card type name are passed back. A null response leaves
            // resultCrmInfo null even when the flag is true.
            if (resCrm != null)
            {
                resultCrmInfo = new UpdateVipCardTypeResp_R();
                resultCrmInfo.vipCode = resCrm.vipCode;
                resultCrmInfo.vipCardTypeName = resCrm.vipCardTypeName;
            }

            return result;

        }

        #endregion

        #region 会员消费电子券收款

        /// <summary>
        /// 会员消费电子券收款
        /// </summary>
        /// <param name="codecouponInfo"></param>
        /// <param name="resultCrmInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool SUBMITTRANSCOUPONCODEPAYMENT(ICrmLib.Model.CashCard.TransCouponCodePaymentReq_P codecouponInfo, out string resultCrmInfo, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;
            resultCrmInfo = null;

            // The caller's request is rebuilt into a fresh object of the same type. It holds only
            // vipId, onlineOrderNumber and each coupon code, so any other fields are dropped.
            ICrmLib.Model.CashCard.TransCouponCodePaymentReq_P param =
                new ICrmLib.Model.CashCard.TransCouponCodePaymentReq_P();
            param.vipId = codecouponInfo.vipId;
            param.onlineOrderNumber = codecouponInfo.onlineOrderNumber;
            param.codeCouponList = new List<ICrmLib.Model.CashCard.CodeCouponListInfo>();
            // Entries are copied in order. A null codeCouponList throws here, and an empty one
            // sends an empty list.
            for (int j = 0; j < codecouponInfo.codeCouponList.Count; j++)
            {
                ICrmLib.Model.CashCard.CodeCouponListInfo paramItem = new ICrmLib.Model.CashCard.CodeCouponListInfo();
                paramItem.couponCode = codecouponInfo.codeCouponList[j].couponCode;
                param.codeCouponList.Add(paramItem);
            }
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            // resultCrmInfo is the library's text, returned as is.
            result = bll.SubmitTELVOTIX_CRM_VIP_TRANSCOUPONCODEPAYMENT(param, out resultCrmInfo, out rMsg);
            if (!result)
            {
                return result;
            }

            return result;
        }

        #endregion

        #region 会员消费积分抵扣
        /// <summary>
        /// 会员消费积分抵扣
        /// </summary>
        /// <param name="codecouponInfo"></param>
        /// <param name="resultCrmInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool SUBMITUPDATEVIPCOUNPON(ICrmLib.Model.CashCard.CRM_UpdateVipCouponReq_P codecouponInfo, out string resultCrmInfo, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;
            resultCrmInfo = null;

            // Rebuilt the same way: eleven fields, from vipId through procType, are copied into a
            // fresh request of the same type.
            ICrmLib.Model.CashCard.CRM_UpdateVipCouponReq_P param =
                new ICrmLib.Model.CashCard.CRM_UpdateVipCouponReq_P();
            param.vipId = codecouponInfo.vipId;
            param.promotionId = codecouponInfo.promotionId;
            param.couponType = codecouponInfo.couponType;
            param.couponMoney = codecouponInfo.couponMoney;
            param.couponBeginTime = codecouponInfo.couponBeginTime;
            param.couponEndTime = codecouponInfo.couponEndTime;
            param.storeCode = codecouponInfo.storeCode;
            param.cashier = codecouponInfo.cashier;
            param.brief = codecouponInfo.brief;
            param.orderno = codecouponInfo.orderno;
            param.procType = codecouponInfo.procType;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            result = bll.SubmitTELVOTIX_CRM_VIP_UPDATECOUPONACCOUNT(param, out resultCrmInfo, out rMsg);
            if (!result)
            {
                return result;
            }

            return result;

        }

        #endregion

        #region 会员开卡赠礼卡

        /// <summary>
        /// 储值卡尝试预充值
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="resultCrmInfos"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool PrepareGiftCardTrans(PrepareTransVipCardRechargingReq condition, out PrepareTransCashCardRechargingResp resultCrmInfos, out string rMsg)
        {
            rMsg = string.Empty;
            // resultCrmInfos is always non-null; transId is filled only on success.
            resultCrmInfos = new PrepareTransCashCardRechargingResp();
            ICrmLib.Model.CashCard.PrepareTransCashCardRechargingResp_P resultCrmInfo = new ICrmLib.Model.CashCard.PrepareTransCashCardRechargingResp_P();
            bool result = false;
            // Here the request type name ends in _R and the response type name ends in _P.
            ICrmLib.Model.CashCard.PrepareTransVipCardRechargingReq_R param =
              new ICrmLib.Model.CashCard.PrepareTransVipCardRechargingReq_R();
            param.accountDate = condition.accountDate;
            param.billId = condition.billId;
            param.cashier = condition.cashier;
            param.posId = condition.posId;
            param.storeCode = condition.storeCode;
            param.transMoney = condition.transMoney;
            param.vipId = condition.vipId;
            // stockCards is assigned as given; the other six fields are copied one to one.
            param.stockCards = condition.stockCards;

            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            // The transId returned here is what the confirm and cancel methods send back in their
            // requests.
            result = bll.PREPAREBFPLAT_CRM_VIP_PREPARETRANSVIPCARDRECHARGING(param, out resultCrmInfo, out rMsg);
            if (!result)
            {
                return result;
            }
            else
            {
                // Only transId is taken from the response.
                resultCrmInfos.transId = resultCrmInfo.transId;
            }
            return result;

        }
        /// <summary>
        /// 确认交易
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="resultCrmInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ConfirmGiftCardTrans(TransVipCardRechargingReq condition, out string resultCrmInfo, out string rMsg)
        {
            rMsg = string.Empty;
            resultCrmInfo = null;
            bool result = false;
            ICrmLib.Model.CashCard.TransVipCardRechargingReq_R param =
              new ICrmLib.Model.CashCard.TransVipCardRechargingReq_R();
            // The confirm and cancel requests both carry only transId and transMoney.
            param.transId = condition.transId;
            param.transMoney = condition.transMoney;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            // resultCrmInfo is the library's text.
            result = bll.CONFIRMBFPLAT_CRM_VIP_CONFIRMTRANSVIPCARDRECHARGING(param, out resultCrmInfo, out rMsg);
            if (!result)
            {
                return result;
            }

            return result;

        }
        /// <summary>
        /// 取消交易
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="resultCrmInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool ChanelGiftCardTrans(TransVipCardRechargingReq condition, out string resultCrmInfo, out string rMsg)
        {
            rMsg = string.Empty;
            resultCrmInfo = null;
            bool result = false;
            ICrmLib.Model.CashCard.TransVipCardRechargingReq_R param =
               new ICrmLib.Model.CashCard.TransVipCardRechargingReq_R();
            // Same request as ConfirmGiftCardTrans, sent to the cancel call instead.
            param.transId = condition.transId;
            param.transMoney = condition.transMoney;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            result = bll.CANCELBFPLAT_CRM_VIP_CANCELTRANSVIPCARDRECHARGING(param, out resultCrmInfo, out rMsg);
            if (!result)
            {
                return result;
            }

            return result;

        }

        #endregion

        #region 停车记录
        /// <summary>
        /// 停车时间查询接口
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="resultCrmInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool SUBMITGETPARKTIMEINFO(ICrmLib.Model.Park.CRM_VIP_GETPARKTIMEINFO_P paramInfo, out ICrmLib.Model.Park.CRM_VIP_GETPARKTIMEINFO_R resultCrmInfo, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;
            resultCrmInfo = null;
            // Four fields are copied: condType, condValue, publicId and storeCode. The response
            // comes back unmapped.
            ICrmLib.Model.Park.CRM_VIP_GETPARKTIMEINFO_P param =
              new ICrmLib.Model.Park.CRM_VIP_GETPARKTIMEINFO_P();
            param.condType = paramInfo.condType;
            param.condValue = paramInfo.condValue;
            param.publicId = paramInfo.publicId;
            param.storeCode = paramInfo.storeCode;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            result = bll.SubmitTELVOTIX_CRM_VIP_GETPARKTIMEINFO(param, out resultCrmInfo, out rMsg);
            if (!result)
            {
                return result;
            }

            return result;
        }

        /// <summary>
        /// 停车时间抵扣
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="resultCrmInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool SUBMITGETPARKTIMEPROC(ICrmLib.Model.Park.GET_VIP_PARKTIMEPROC_P paramInfo, out ICrmLib.Model.Park.GET_VIP_PARKTIMEPROC_R resultCrmInfo, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;
            resultCrmInfo = null;
            ICrmLib.Model.Park.GET_VIP_PARKTIMEPROC_P param =
              new ICrmLib.Model.Park.GET_VIP_PARKTIMEPROC_P();
            // Shopping, point and free parking times are sent separately, along with the order
            // number, store and publicId.
            param.vipId = paramInfo.vipId;
            param.shoppingParkTime = paramInfo.shoppingParkTime;
            param.pointParkTime = paramInfo.pointParkTime;
            param.orderNo = paramInfo.orderNo;
            param.freeParkTime = paramInfo.freeParkTime;
            param.publicId = paramInfo.publicId;
            param.storeCode = paramInfo.storeCode;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            result = bll.SubmitTELVOTIX_CRM_VIP_PARKTIMEPROC(param, out resultCrmInfo, out rMsg);
            if (!result)
            {
                return result;
            }

            return result;
        }

        #endregion

        #region 停车抵扣促销券数量
        /// <summary>
        /// 停车抵扣促销券数量查询
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="resultCrmInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool SUBMITGETPARKGETCODECOUPON(ICrmLib.Model.Park.GET_GETCODECOUPON_P paramInfo, out ICrmLib.Model.Park.GET_GETCODECOUPON_R resultCrmInfo, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;
            // resultCrmInfo starts as a new object and is replaced by the library's output.
            resultCrmInfo = new ICrmLib.Model.Park.GET_GETCODECOUPON_R();
            ICrmLib.Model.Park.GET_GETCODECOUPON_P param =
              new ICrmLib.Model.Park.GET_GETCODECOUPON_P();
            param.code = paramInfo.code;
            param.codeType = paramInfo.codeType;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            result = bll.SubmitTELVOTIX_CRM_PARK_GETCODECOUPON(param, out resultCrmInfo, out rMsg);
            if (!result)
            {
                return result;
            }

            return result;
        }

        #endregion

        #region 停车场核销券
        /// <summary>
        /// 停车场核销券
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="resultCrmInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool SUBMITGETPARKCODECOUPONWRITEOFF(ICrmLib.Model.Park.GET_Park_CODECOUPONWRITEOFF_P paramInfo, out ICrmLib.Model.Park.GET_Park_CODECOUPONWRITEOFF_R resultCrmInfo, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;
            resultCrmInfo = new ICrmLib.Model.Park.GET_Park_CODECOUPONWRITEOFF_R();
            ICrmLib.Model.Park.GET_Park_CODECOUPONWRITEOFF_P param =
              new ICrmLib.Model.Park.GET_Park_CODECOUPONWRITEOFF_P();
            // One entry per coupon, with code and amount. A null list throws here.
            param.orderNo = paramInfo.orderNo;
            param.codeCouponList = new List<ICrmLib.Model.Park.Get_Park_codeCouponList>();
            for (int j = 0; j < paramInfo.codeCouponList.Count; j++)
            {
                ICrmLib.Model.Park.Get_Park_codeCouponList paramItem = new ICrmLib.Model.Park.Get_Park_codeCouponList();
                paramItem.code = paramInfo.codeCouponList[j].code;
                paramItem.amount = paramInfo.codeCouponList[j].amount;
                param.codeCouponList.Add(paramItem);
            }
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            result = bll.SubmitTELVOTIX_CRM_PARK_CODECOUPON_WRITEOFF(param, out resultCrmInfo, out rMsg);
            if (!result)
            {
                return result;
            }

            return result;
        }

        #endregion
        #region 停车反结账业务

        /// <summary>
        /// 停车反结账
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="resultCrmInfo"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        public bool SUBMITGETPARKCANCELPAYPROC(ICrmLib.Model.Park.GET_PARK_CANCELPAYPROC_P paramInfo, out ICrmLib.Model.Park.GET_PARK_CANCELPAYPROC_R resultCrmInfo, out string rMsg)
        {
            rMsg = string.Empty;
            bool result = false;
            resultCrmInfo = null;
            ICrmLib.Model.Park.GET_PARK_CANCELPAYPROC_P param =
              new ICrmLib.Model.Park.GET_PARK_CANCELPAYPROC_P();
            // cancelType and orderNo are the only fields sent.
            param.cancelType = paramInfo.cancelType;
            param.orderNo = paramInfo.orderNo;
            ICrmLib.TelvotixBLL bll = new ICrmLib.TelvotixBLL(ApiBaseUrl, ApiAppSecret);
            result = bll.SubmitTELVOTIX_CRM_PARK_CANCELPAYPROC(param, out resultCrmInfo, out rMsg);
            if (!result)
            {
                return result;
            }

            return result;
        }

        #endregion
    }
}
