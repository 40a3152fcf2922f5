/*
 * Plain data classes for the points calls of TelvotixBLL: change history, point updates, sale-bill
 * points, receipt-photo points and their confirmation. They have public fields only and no logic.
 * CRM_VIP_UPDATECENT_R and CRM_VIP_XSJL declare no fields, so a call using them reports its
 * outcome only through the bool and message. Several reply classes repeat the trio ServerBillId,
 * GainCent and ValidCent, with differing numeric types.
 */
using System.Collections.Generic;

namespace ICrmLib.Model.Cent
{
    /// <summary>
    /// 会员积分变动记录：入参
    /// </summary>
    public class CRM_VIP_CENTRECORD_P
    {
        public int vipId;
        /// <summary>
        /// Both time bounds start as empty strings, not null, so an unfilled range reads as empty
        /// text.
        /// </summary>
        public string time_Begin = string.Empty;  //开始时间(可不填)
        public string time_End = string.Empty;    //结束时间(可不填)
    }

    /// <summary>
    /// 会员积分变动记录：出参
    /// </summary>
    public class CRM_VIP_CENTRECORD_R
    {
        /// <summary>
        /// Null until filled, like the other list fields here.
        /// </summary>
        public List<CRM_VIP_CentRecordInfo> VipScoreItems;
    }

    /// <summary>
    /// 积分变动明细
    /// </summary>
    public class CRM_VIP_CentRecordInfo
    {
        public string procdate;      //时间
        public string proctype;      //类型
        public double socre;         //积分
        public string storeCode;
        public string storeName;
        public string posId;
        /// <summary>
        /// billId is an int here but a string in CRM_VIP_UPDATECENT_P, so values may need
        /// converting between the two.
        /// </summary>
        public int billId;
        public string brief;
        public int pointTypeId;
        public string pointTypeName;
    }

    /// <summary>
    /// 积分更新：入参
    /// </summary>
    public class CRM_VIP_UPDATECENT_P
    {
        public int vipId;
        public double updateCent;    //更新积分数(负数为扣减)
        public int updateType;       //积分类型
        public string storecode;
        public string billId;        //单据号
        public string brief;
        public int protype;
    }

    /// <summary>
    /// 积分更新(按积分类型)：入参
    /// </summary>
    public class CRM_VIP_UPDATECENTMSD_P : CRM_VIP_UPDATECENT_P
    {
        /// <summary>
        /// Inherits every single-amount field of the base input and adds per-type amounts. Because
        /// of that, an instance also fits wherever CRM_VIP_UPDATECENT_P is taken.
        /// </summary>
        public List<UpdateCentType> updateCentList;
    }

    /// <summary>
    /// 按积分类型的更新积分数
    /// </summary>
    public class UpdateCentType
    {
        public int pointType;
        public double updateCent;
    }

    /// <summary>
    /// 积分更新：出参
    /// </summary>
    public class CRM_VIP_UPDATECENT_R
    {
    }

    /// <summary>
    /// 商户消费积分(网页)：入参
    /// </summary>
    public class CRM_VIP_CALCRSALEBILLCENT_WEB_P
    {
        public int VipId;
        public string MerchantCode;
        public string MerchantName;
        public double Amount;
        public string BillserialNumber;
        public string StoreCode;
        public string AccountDate;
    }

    /// <summary>
    /// 商户消费积分(网页)：出参
    /// </summary>
    public class CRM_VIP_CALCRSALEBILLCENT_WEB_R
    {
        /// <summary>
        /// These three fields have the same names and double types as CRM_VIP_CENT_R.
        /// </summary>
        public int ServerBillId;
        public double GainCent;
        public double ValidCent;
    }

    /// <summary>
    /// 销售记录积分：入参
    /// </summary>
    public class CRM_VIP_XSJL
    {
    }

    /// <summary>
    /// 销售记录积分：出参
    /// </summary>
    public class CRM_VIP_XSJLR
    {
        public int ServerBillId;
        /// <summary>
        /// GainCent and ValidCent are decimal here but double in CRM_VIP_CENT_R and
        /// CRM_VIP_CALCRSALEBILLCENT_WEB_R, so mixing the types needs a conversion.
        /// </summary>
        public decimal GainCent;
        public decimal ValidCent;
    }

    /// <summary>
    /// 小票拍照积分(百度OCR)：入参
    /// </summary>
    public class CRM_BaiduocrPicture_P
    {
        public int vipId;
        public string imageUrl;
        public string[] textInfo;    //OCR识别出的文字行
    }

    /// <summary>
    /// 小票拍照积分：出参
    /// </summary>
    public class CRM_PICTURECENT_R
    {
        public int vipId;
        public string uploadTime;
        public double gainCent;
        public double saleMoney;
        public int status;
        public string shopName;
        public int bj_zdjf;
        public string ticketNo;
    }

    /// <summary>
    /// 按会员查询：入参
    /// </summary>
    public class CRM_VIP_VIPINFO_P
    {
        public int vipId;
    }

    /// <summary>
    /// 小票拍照积分记录：出参
    /// </summary>
    public class CRM_VIP_PICTURERECORD_R
    {
        /// <summary>
        /// Null until filled; each entry is a CRM_VIP_PictureRecordInfo.
        /// </summary>
        public List<CRM_VIP_PictureRecordInfo> ticketInfoList;
    }

    /// <summary>
    /// 小票拍照积分记录明细
    /// </summary>
    public class CRM_VIP_PictureRecordInfo
    {
        public int JLBH;
        public int vipId;
        public double gainCent;
        public double saleMoney;
        public string ticketNo;
        public int status;
        public string uploadTime;
        public string shopName;
        public int bj_zdjf;
        public string transTime;
        public string imageUrl;
    }

    /// <summary>
    /// 小票拍照积分确认：入参
    /// </summary>
    public class CRM_VIP_CENTINFO_P
    {
        /// <summary>
        /// jlbh and vipId together pick the photo record to confirm.
        /// </summary>
        public int jlbh;
        public int vipId;
    }

    /// <summary>
    /// 积分结果：出参
    /// </summary>
    public class CRM_VIP_CENT_R
    {
        public int ServerBillId;
        public double GainCent;
        public double ValidCent;
    }
}
