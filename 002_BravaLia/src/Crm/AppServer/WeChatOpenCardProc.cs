/*
 * Declares plain data classes that carry fields for WeChat card opening, verification codes, card
 * information and replies; none of them has members beyond fields, properties and a constructor.
 * Where a constructor exists, it sets string members to empty and counts or ids to 0, so a caller
 * reading an unset field gets an empty string rather than null. Gender and sex, where they are
 * ints, start at -1 instead of 0. Several classes use public fields with initializers in place of
 * properties, and some members, noted below, are left null or at their type default.
 */
using BravaLia.Pub;
using System;
using System.Collections.Generic;
using EVVONEX.Pub;
using System.Data.Common;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json.Serialization;
using System.Web.Configuration;
using System.Web;
using System.Security.Policy;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// Input for opening a card. Strings start empty, recommandId and storeId start at 0, and
    /// gender starts at -1, so an unset gender differs from 0.
    /// </summary>
    public class WeChatOpenCard
    {
        /// <summary>
        ///输入字段
        /// </summary>
        public int recommandId { get; set; }
        public string vipName { get; set; }
        public string mobile { get; set; }
        public string IDNumber { get; set; }
        public string verifyCode { get; set; }
        public int storeId { get; set; }
        public string refereeMobile { get; set; }
        public int gender { get; set; }
        public string openid { get; set; }
        public string unionid { get; set; }
        public string cph { get; set; }//车牌号

        /// <summary>
        /// birthDay and name are also set to empty by the constructor.
        /// </summary>
        public string birthDay { get; set; }
        public string name { get; set; }

        public WeChatOpenCard()
        {
            vipName = string.Empty;
            mobile = string.Empty;
            IDNumber = string.Empty;
            verifyCode = string.Empty;
            storeId = 0;
            refereeMobile = string.Empty;
            recommandId = 0;
            openid = string.Empty;
            unionid = string.Empty;
            gender = -1;
            cph = string.Empty;
            birthDay = string.Empty;
            name = string.Empty;
        }

    }

    /// <summary>
    /// Carries the same members as WeChatOpenCard except name, plus xxfs, typeid, engName,
    /// cardValidDate and idbegindate.
    /// </summary>
    public class WeChatOpenCardZCF
    {
        /// <summary>
        ///输入字段
        /// </summary>
        public int recommandId { get; set; }
        public string vipName { get; set; }
        public string mobile { get; set; }
        public string IDNumber { get; set; }
        public string verifyCode { get; set; }
        public int storeId { get; set; }
        public string refereeMobile { get; set; }
        public int gender { get; set; }
        public string openid { get; set; }
        public string unionid { get; set; }
        public string cph { get; set; }
        public string birthDay { get; set; }
        public string xxfs { get; set; }
        public int typeid { get; set; }
        public string engName { get; set; }
        public string cardValidDate { get; set; }
        public string idbegindate { get; set; }
        /// <summary>
        /// The five extra members are not set here: the four strings stay null and typeid stays 0.
        /// </summary>
        public WeChatOpenCardZCF()
        {
            vipName = string.Empty;
            mobile = string.Empty;
            IDNumber = string.Empty;
            verifyCode = string.Empty;
            storeId = 0;
            refereeMobile = string.Empty;
            recommandId = 0;
            openid = string.Empty;
            unionid = string.Empty;
            gender = -1;
            cph = string.Empty;
            birthDay = string.Empty;
        }
    }

    /// <summary>
    /// sex is an int that starts at -1, and birth is a string that starts empty.
    /// </summary>
    public class WeChatOpenCodeCards
    {
        public string vipName { get; set; }
        public string mobile { get; set; }
        public int sex { get; set; }
        public string verifyCode { get; set; }
        public string birth { get; set; }
        public WeChatOpenCodeCards()
        {
            vipName = string.Empty;
            mobile = string.Empty;
            verifyCode = string.Empty;
            sex = -1;
            birth = string.Empty;
        }
    }

    /// <summary>
    /// Wraps one activate_ticket as a public field initialized to empty.
    /// </summary>
    public class Ticket
    {
        public string activate_ticket = string.Empty;
    }

    /// <summary>
    /// Holds nickName, openid, activate_ticket, card_id and code, and the constructor sets all five
    /// to empty.
    /// </summary>
    public class WeChatOpenCodeCard
    {
        public string nickName { get; set; }
        public string openid { get; set; }
        public string activate_ticket { get; set; }
        public string card_id { get; set; }
        public string code { get; set; }
        public WeChatOpenCodeCard()
        {
            nickName = string.Empty;
            openid = string.Empty;
            activate_ticket = string.Empty;
            code = string.Empty;
            card_id = string.Empty;
        }
    }

    /// <summary>
    /// Unlike WeChatOpenCard, sex here is a string and starts empty, and there is no gender, openid
    /// or unionid.
    /// </summary>
    public class WeChatOpenCardAPP
    {
        /// <summary>
        ///输入字段
        /// </summary>
        public string vipName { get; set; }
        public string mobile { get; set; }
        public string IDNumber { get; set; }
        public string verifyCode { get; set; }
        public int storeId { get; set; }
        public string refereeMobile { get; set; }
        public string sex { get; set; }
        public WeChatOpenCardAPP()
        {
            vipName = string.Empty;
            mobile = string.Empty;
            IDNumber = string.Empty;
            verifyCode = string.Empty;
            storeId = 0;
            refereeMobile = string.Empty;
            sex = string.Empty;

        }
    }

    public class WeChatSendVerifyCode
    {
        /// <summary>
        ///输入字段
        /// </summary>
        public string mobile { get; set; }
        public string vipNo { get; set; }
        public string openid { get; set; }
        public string unionid { get; set; }
        public int sendType { get; set; }

        /// <summary>
        /// sendType starts at 0, and all four string members start empty.
        /// </summary>
        public WeChatSendVerifyCode()
        {
            mobile = string.Empty;
            sendType = 0;
            vipNo = string.Empty;
            openid = string.Empty;
            unionid = string.Empty;

        }
    }

    public class WeChatSendVerifyCodeBack
    {
        public string verifyCode { get; set; }
        public int life { get; set; }
        public List<WeChatSendVerifyCodeBacklist> item { get; set; }
        /// <summary>
        /// item is not set by the constructor, so it stays null until a caller assigns a list.
        /// </summary>
        public WeChatSendVerifyCodeBack()
        {
            verifyCode = string.Empty;
            life = 0;
        }
    }
    /// <summary>
    /// No constructor: hycode starts null and hykjf starts at 0.
    /// </summary>
    public class WeChatSendVerifyCodeBacklist
    {
        public string hycode { get; set; }

        public double hykjf { get; set; }

    }

    /// <summary>
    /// Public fields with empty-string initializers in place of properties.
    /// </summary>
    public class OpenCard
    {
        public string unionid = string.Empty;
        public string idno = string.Empty;
        public string phone = string.Empty;
        public string name = string.Empty;
        public string txdz = string.Empty;
    }

    public class WeChatRegisterBindImage
    {
        public string registerImg { get; set; }
        public string bindImg { get; set; }
        public string registerBrief { get; set; }
        public string bindBrief { get; set; }
        /// <summary>
        /// All four strings start empty.
        /// </summary>
        public WeChatRegisterBindImage()
        {
            registerImg = string.Empty;
            bindImg = string.Empty;
            registerBrief = string.Empty;
            bindBrief = string.Empty;
        }
    }


    /// <summary>
    ///app开卡
    /// </summary>
    public class WeChatAppOpenCard
    {
        public string note { get; set; }

        public string hykno { get; set; }

        public string card_id { get; set; }

        public int iswxcard { get; set; }

        public string cdnr { get; set; }

        public int hyid { get; set; }

        public string qrcode { get; set; }

        public int vipType { get; set; }
        public string vipTypeName { get; set; }

        /// <summary>
        /// Sets every one of the nine members: the strings to empty, and iswxcard, hyid and vipType
        /// to 0.
        /// </summary>
        public WeChatAppOpenCard()
        {
            note = string.Empty;
            hykno = string.Empty;
            card_id = string.Empty;
            iswxcard = 0;
            cdnr = string.Empty;
            hyid = 0;
            qrcode = string.Empty;
            vipType = 0;
            vipTypeName = string.Empty;
        }
    }
    /// <summary>
    ///领取礼品
    /// </summary>
    public class IsPrize
    {
        public string note { get; set; }

        public bool isGet { get; set; }

        public string giftDetail { get; set; }

        /// <summary>
        /// isGet starts false, and note and giftDetail start empty.
        /// </summary>
        public IsPrize()
        {
            note = string.Empty;
            isGet = false;
            giftDetail = string.Empty;
        }
    }


    public class WeChatGetVipCardInfo
    {
        /// <summary>
        ///输入字段
        /// </summary>
        public string membership_number { get; set; }

        public int vipID { get; set; }

        public string card_id { get; set; }

        public string code { get; set; }

        /// <summary>
        /// membership_number, card_id and code start empty, and vipID starts at 0.
        /// </summary>
        public WeChatGetVipCardInfo()
        {
            membership_number = string.Empty;
            vipID = 0;
            card_id = string.Empty;
            code = string.Empty;
        }
    }

    /// <summary>
    /// No constructor: bj_yjkk starts at 0 and IsVip starts false.
    /// </summary>
    public class opencodecard
    {
        public int bj_yjkk { get; set; }
        public Boolean IsVip { get; set; }
    }

    public class getWeChatInfoBack
    {
        public string errCode { get; set; }
        public string errmsg { get; set; }
        /// <summary>
        /// Typed object and set to null by the constructor, so any value may be stored here and a
        /// reader must check for null.
        /// </summary>
        public object info { get; set; }

        public getWeChatInfoBack()
        {
            errCode = string.Empty;
            errmsg = string.Empty;
            info = null;
        }

    }

    public class getWeChatInfoBackResult
    {
        public List<getWeChatInfoValues> common_field_list { get; set; }
        public List<getWeChatInfoValues> custom_field_list { get; set; }


        /// <summary>
        /// Both lists are set to null, so a caller must check each one before iterating.
        /// </summary>
        public getWeChatInfoBackResult()
        {
            common_field_list = null;
            custom_field_list = null;
        }

    }

    public class getWeChatInfoValues
    {
        public string name { get; set; }
        public string value { get; set; }

        /// <summary>
        /// name and value start empty.
        /// </summary>
        public getWeChatInfoValues()
        {
            name = string.Empty;
            value = string.Empty;
        }
    }
    /// <summary>
    /// Uses public fields: errCode starts at 0, and errMessage and result start empty.
    /// </summary>
    public class getWeChatInfo
    {
        public int errCode = 0;
        public string errMessage = String.Empty;
        public string result = String.Empty;
    }

    /// <summary>
    /// Public fields: code starts at 0 and note starts empty.
    /// </summary>
    public class WeChatOpenAndBindCard_R
    {
        public int code = 0;
        public string note = String.Empty;
    }
}
