using System;
using System.Collections.Generic;
using System.Data.Common;
using BravaLia.Pub;


namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 返回的token登录体
    /// </summary>
    public class BravaliaLoginResult
    {
        /// <summary>
        /// 唯一令牌
        /// </summary>
        public String token = String.Empty;
    }

    /// <summary>
    /// Envelope for the REST replies. RetCode carries the status and Data carries the payload,
    /// whose type depends on the endpoint.
    /// </summary>
    public class BravaliaInterfaceResult
    {
        /// <summary>
        /// 错误码
        /// </summary>
        public Int32 RetCode = 0;
        /// <summary>
        /// 0：成功；-401：错误的请求指令；-402：服务器内部错误；-502：用户或者密码错误；-600：系统忙，请稍后再试；-601：接口解密异常；-602：TOKEN失效；
        /// </summary>
        public String RetMsg = String.Empty;
        /// <summary>
        /// 具体数据，不同接口数据不同
        /// </summary>
        public Object Data;
    }

    #region 销售小票
    /// <summary>
    /// 销售小票头信息
    /// </summary>
    public class SktxsmxMoudle
    {
        /// <summary>
        ///  销售小票号
        /// </summary>
        public string SKTNO { get; set; }

        /// <summary>
        ///  记录编号
        /// </summary>
        public Int32 JLBH { get; set; }

        /// <summary>
        ///  编号
        /// </summary>
        public Int32 FDBH { get; set; }

        /// <summary>
        ///  名称(对应的名称)
        /// </summary>
        public string FDMC { get; set; }

        /// <summary>
        ///  原记录编号
        /// </summary>
        public Int32? JLBH_OLD { get; set; }

        /// <summary>
        ///  销售数量
        /// </summary>
        public decimal? XSSL { get; set; }

        /// <summary>
        ///  销售金额
        /// </summary>
        public decimal XSJE { get; set; }

        /// <summary>
        ///  订单号或美团单号
        /// </summary>
        public string ORDERNO { get; set; }

        /// <summary>
        ///  业务时间
        /// </summary>
        public DateTime JZRQ { get; set; }

        /// <summary>
        ///  记账日期(入账日期)默认account
        /// </summary>
        public DateTime? DZRQ { get; set; }

        /// <summary>
        ///  交易时间
        /// </summary>
        public DateTime JYSJ { get; set; }

        /// <summary>
        ///  收款员(工号)
        /// </summary>
        public string SKY { get; set; }

        /// <summary>
        ///  订单状态 100为制单,400已完成,350是第三方发送过来的单子，是退货的时候有此状态
        /// </summary>
        public Int32? DJDSTATUS { get; set; }

        /// <summary>
        ///  手机号码
        /// </summary>
        public string PHONE { get; set; }

        /// <summary>
        ///  开始时间(对应美团开台时间)
        /// </summary>
        public DateTime? KSSJ { get; set; }

        /// <summary>
        ///  订单的撤销时间
        /// </summary>
        public DateTime? CLSJ { get; set; }

        /// <summary>
        ///  部门代码
        /// </summary>
        public string BMDM { get; set; }

        /// <summary>
        ///  用户姓名
        /// </summary>
        public string DEPT_NAME { get; set; }

        /// <summary>
        ///  撤销小票号
        /// </summary>
        public string SKTNO_CL { get; set; }

        /// <summary>
        ///  记录编号
        /// </summary>
        public Int32? JLBH_CL { get; set; }

        /// <summary>
        ///  订单国第三方同步状态0-订单请求成功（未接受订单）；1-商户已接受订单；2-下单失败，订单已取消
        /// </summary>
        public Int32? DDGN { get; set; }

        /// <summary>
        ///  合同号
        /// </summary>
        public Int32 HTH { get; set; }

        /// <summary>
        ///  是否撤销订单
        /// </summary>
        public DateTime? QXSJ { get; set; }

        /// <summary>
        ///  会员卡号
        /// </summary>
        public string HYKNO { get; set; }

        /// <summary>
        ///  撤销前小票号
        /// </summary>
        public string SKTNO_OLD { get; set; }

        /// <summary>
        /// 销售单商品项
        /// </summary>
        public List<Sktxsmx_Item_SPMoudle> ITEMS_SP { get; set; }

        /// <summary>
        /// 销售小票付款项
        /// </summary>
        public List<Sktxsmx_itemModule> ITEMS_SKFS { get; set; }

        /// <summary>
        /// 销售小票商品付款项
        /// </summary>
        public List<Xsjlc_hsfsModule> ITEMS_SP_SKFS { get; set; }

        /// <summary>
        /// 销售小票商品折扣项
        /// </summary>
        public List<Xsjlc_zklxModule> ITEMS_SP_ZKLX { get; set; }
    }


    /// <summary>
    /// 销售单商品项
    /// </summary>
    public class Sktxsmx_Item_SPMoudle
    {
        /// ///<summary>
        ///销售小票号
        ///</summary>
        public string SKTNO { get; set; }

        /// ///<summary>
        ///记录编号
        ///</summary>
        public int JLBH { get; set; }

        /// ///<summary>
        ///优惠折扣金额
        ///</summary>
        public decimal YHJE { get; set; }

        /// ///<summary>
        ///序号
        ///</summary>
        public int INX { get; set; }
        
        /// <summary>
        ///零售价格
        ///</summary>
        public decimal? LSDJ { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal XSSL { get; set; }
        /// ///<summary>
        ///销售金额
        ///</summary>
        public decimal XSJE { get; set; }

        /// ///<summary>
        ///折扣金额
        ///</summary>
        public decimal ZKJE { get; set; }

        /// ///<summary>
        ///折扣类型
        ///</summary>
        public Int32? ZKLX { get; set; }

        /// ///<summary>
        ///VIP折扣金额
        ///</summary>
        public decimal? VIP_ZKJE { get; set; }

        /// ///<summary>
        ///HT折扣金额
        ///</summary>
        public decimal? HT_ZKJE { get; set; }

        /// ///<summary>
        ///其他折扣金额
        ///</summary>
        public decimal? QT_ZKJE { get; set; }

        /// ///<summary>
        ///促销折扣金额
        ///</summary>
        public decimal? SL_ZKJE { get; set; }

        /// ///<summary>
        ///商品代码
        ///</summary>
        public string SPCODE { get; set; }

        /// ///<summary>
        ///折扣对帐编号
        ///</summary>
        public Int32? ZKDBH { get; set; }

        /// ///<summary>
        ///销项税金率
        ///</summary>
        public Int32 TAX_RATE { get; set; }

        /// ///<summary>
        ///进项税率
        ///</summary>
        public Int32 JXSL { get; set; }

        /// ///<summary>
        ///商品条码
        ///</summary>
        public string BARCODE { get; set; }

        /// ///<summary>
        ///商品名称
        ///</summary>
        public string SPNAME { get; set; }

        /// ///<summary>
        ///商品规格
        ///</summary>
        public string SB { get; set; }

        /// ///<summary>
        ///部门代码
        ///</summary>
        public string BMDM { get; set; }

        /// ///<summary>
        ///部门编号
        ///</summary>
        public string DEPT_NAME { get; set; }
    }

    /// <summary>
    /// 销售单付款项item
    /// </summary>
    public class Sktxsmx_itemModule
    {
        /// ///<summary>
        ///销售小票号
        ///</summary>
        public string SKTNO { get; set; }

        /// ///<summary>
        ///记录编号
        ///</summary>
        public Int32 JLBH {get; set;}

        /// ///<summary>
        ///付款方式
        ///</summary>
        public Int32 SKFS {get; set;}

        /// ///<summary>
        ///付款金额
        ///</summary>
        public decimal SKJE {get; set;}

        /// ///<summary>
        ///原币金额
        ///</summary>
        public decimal? YYJE {get; set;}

        /// <summary>
        /// Name shown for the payment method, alongside the SKFS code.
        /// </summary>
        public string NAME {get; set;}
    }

    /// <summary>
    /// 销售小票商品付款项
    /// </summary>
    public class Xsjlc_hsfsModule
    {
        /// ///<summary>
        ///销售小票号
        ///</summary>
        public string SKTNO { get; set; }

        /// ///<summary>
        ///记录编号
        ///</summary>
        public Int32 JLBH { get; set; }

        /// ///<summary>
        ///付款方式
        ///</summary>
        public Int32 SKFS { get; set; }

        /// ///<summary>
        ///付款金额
        ///</summary>
        public decimal SKJE { get; set; }

        /// ///<summary>
        ///原币金额
        ///</summary>
        public decimal? YYJE { get; set; }

        /// ///<summary>
        ///收费名称
        ///</summary>
        public string SKMC { get; set; }

        /// ///<summary>
        ///商品名称
        ///</summary>
        public string SPMC { get; set; }

        /// ///<summary>
        ///商品代码
        ///</summary>
        public string SPCODE { get; set; }
    }

    /// <summary>
    /// 销售小票商品折扣项
    /// </summary>
    public class Xsjlc_zklxModule
    {
        /// ///<summary>
        ///销售小票号
        ///</summary>
        public string SKTNO { get; set; }

        /// ///<summary>
        ///记录编号
        ///</summary>
        public Int32 JLBH { get; set; }

        /// ///<summary>
        ///折扣类型
        ///</summary>
        public Int32 ZKLX { get; set; }

        /// ///<summary>
        ///折扣金额
        ///</summary>
        public decimal ZKJE { get; set; }

        /// ///<summary>
        ///促销代币
        ///</summary>
        public Int32? CXDBH { get; set; }

        /// ///<summary>
        ///商品名称
        ///</summary>
        public string SPMC { get; set; }

        /// ///<summary>
        ///商品代码
        ///</summary>
        public string SPCODE { get; set; }
    }
    #endregion

    /// <summary>
    /// 小票二维码
    /// </summary>
    public class WeChatSaleBillQrCodeInfo
    {
        /// <summary>
        /// 二维码
        /// </summary>
        public String qrCode { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatSaleBillQrCodeInfo()
        {
            // Starts as an empty string, so a serialized reply with no code carries "" rather than
            // null.
            qrCode = String.Empty;
        }
    }







    #region 拍照积分
    /// <summary>
    /// 积分换物-拍照赚积分上传照片记录DTO
    /// </summary>
    public class PictureItem
    {
        /// <summary>
        /// 积分换物-拍照赚积分上传照片记录列表DTO
        /// </summary>
        public List<PictureRecordItem> pItem { get; set; }
    }

    /// <summary>
    /// One uploaded receipt photo claim. jlbh is the claim's key, and gainCent and bj_zdjf relate
    /// to how many points were awarded.
    /// </summary>
    public class PictureRecordItem
    {
        /// <summary>
        /// 积分换物-拍照赚积分上传照片序号
        /// </summary>
        public Int32 jlbh { get; set; }

        /// <summary>
        /// 积分换物-拍照赚积分上传照片用于会员编码
        /// </summary>
        public Int32 vipId { get; set; }

        /// <summary>
        /// 积分换物-拍照赚积分上传照片领取积分百分点数
        /// </summary>
        public Double gainCent { get; set; }

        /// <summary>
        /// 积分换物-拍照赚积分上传照片累计销售金额
        /// </summary>
        public Double saleMoney { get; set; }

        /// <summary>
        /// 积分换物-拍照赚积分上传照片小票号
        /// </summary>
        public String ticketNo { get; set; }

        /// <summary>
        /// 积分换物-拍照赚积分上传照片状态
        /// </summary>
        public Int32 status { get; set; }

        /// <summary>
        /// 积分换物-拍照赚积分上传照片上传时间
        /// </summary>
        public String uploadTime { get; set; }

        /// <summary>
        ///门店积分换物-拍照赚积分上传照片门店店名
        /// </summary>
        public String shopName { get; set; }

        /// <summary>
        /// 指定积分百分比
        /// </summary>
        public Int32 bj_zdjf { get; set; }

        /// <summary>
        /// 指定积分处理时间
        /// </summary>
        public string transTime { get; set; }

        /// <summary>
        /// 图片地址
        /// </summary>
        public string imageUrl { get; set; } 

    }

    #endregion



    /// <summary>
    /// 二维码消费积分计算对应的returndata实体
    /// </summary>
    public class VipCalcRSaleBillCentResp
    {
        /// <summary>
        /// 获得积分
        /// </summary>
        public Double gainPoint { get; set; }

        /// <summary>
        /// 有限期积分
        /// </summary>
        public Double validPoint { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public String vipName { get; set; }

        /// <summary>
        /// 总积分
        /// </summary>
        public Double totalPoint { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public String note { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public VipCalcRSaleBillCentResp()
        {
            // All points are zero and all text is empty by default, so a reply built for a failed
            // calculation still serializes every field.
            gainPoint = 0;
            validPoint = 0;
            totalPoint = 0;
            vipName = String.Empty;
            note = String.Empty;
        }

    }

    /// <summary>
    /// crm小票头信息手机端
    /// </summary>
    public class CrmRSaleBillHead
    {
        /// <summary>
        /// 小票服务端主键
        /// </summary>
        public Int32 ServerBillId;

        /// <summary>
        /// 公司代码
        /// </summary>
        public String CompanyCode;

        /// <summary>
        /// 门店编号
        /// </summary>
        public Int32 StoreId;

        /// <summary>
        /// 会员Id
        /// </summary>
        public Int32 vipId;

        /// <summary>
        /// 门店代码(根据门店编号，查门店表指定门店代码)
        /// </summary>
        public String storeCode;

        /// <summary>
        /// 收银机号
        /// </summary>
        public String posId;

        /// <summary>
        /// POS小票号
        /// </summary>
        public Int32 BillId;

        /// <summary>
        /// 交易时间
        /// </summary>
        public DateTime TimeShopping;

        /// <summary>
        /// 交易获取积分
        /// </summary>
        public Double TotalGainedCent;

        /// <summary>
        /// 交易金额
        /// </summary>
        public Double TotalSaleMoney;

        /// <summary>
        /// 交易类型 101销售小票  201退货小票
        /// </summary>
        public Int32 BillType;

        /// <summary>
        /// 0非会员
        /// </summary>
        public Int32 VipType;

        /// <summary>
        /// 会员卡号
        /// </summary>
        public String VipCode;

        /// <summary>
        /// 小票数量
        /// </summary>
        public Double TotalSaleNum;

        /// <summary>
        /// 结算日期
        /// </summary>
        public DateTime dateAccount;

        /// <summary>
        /// 收银员
        /// </summary>
        public String Cashier;

        /// <summary>
        /// 是否备份小票（true：备份,false:当前）
        /// </summary>
        public Boolean IsFromBackupTable;

        /// <summary>
        /// 当前可用金额
        /// </summary>
        public Double validCent;

        /// <summary>
        /// 商品项
        /// </summary>
        public List<ArticleItem> articleList;

        /// <summary>
        /// 付款项
        /// </summary>
        public List<CrmPayment> paymentList;
        /// <summary>
        /// Dates default to DateTime.MinValue as a marker for "not set". The article and payment
        /// lists stay null until they are filled, so callers must check for null before iterating.
        /// </summary>
        public CrmRSaleBillHead()
        {
            ServerBillId = 0;
            CompanyCode = string.Empty;
            StoreId = 0;
            vipId = 0;
            storeCode = string.Empty;
            posId = string.Empty;
            BillId = 0;
            TimeShopping = System.DateTime.MinValue;
            TotalGainedCent = 0;
            TotalSaleMoney = 0;
            BillType = 0;
            VipType = 0;
            VipCode = String.Empty;
            TotalSaleNum = 0;
            // MinValue already falls at midnight, so .Date does not change the value.
            dateAccount = System.DateTime.MinValue.Date;
            Cashier = string.Empty;
            IsFromBackupTable = false;
            validCent = 0;
            articleList = null;
            paymentList = null;
        }
    }

    /// <summary>
    /// 会员交易记录款号
    /// </summary>
    public class ArticleItem
    {

        /// <summary>
        /// 商品款号 
        /// </summary>
        public String ArticleInx = string.Empty;
        /// <summary>
        /// 部门代码
        /// </summary>
        public string DeptCode = string.Empty;
        /// <summary>
        /// 商品代码
        /// </summary>
        public string ArticleCode = string.Empty;
        /// <summary>
        /// 商品数量
        /// </summary>
        public Double Quantity = 0;
        /// <summary>
        /// 实际销售金额
        /// </summary>
        public Double SaleMoney = 0;

        /// <summary>
        /// Per-item discount amount.
        /// </summary>
        public Double mDisc = 0;

        /// <summary>
        /// Left at the int default of 0 unless it is assigned.
        /// </summary>
        public int ArticleId;
    }

    /// <summary>
    /// 同年同月积分扣除请求体DTO
    /// </summary>
    public class WeChatConditionOfYearMonthCentDelete
    {
        /// <summary>
        /// 积分换物-拍照赚积分上传照片序号
        /// </summary>
        public Int32 jlbh { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatConditionOfYearMonthCentDelete()
        {
            // 0 means no record has been chosen.
            jlbh = 0;
        }
    }

    /// <summary>
    /// crm小票付款项信息手机端
    /// </summary>
    public class CrmPayment
    {
        /// ///<summary>
        ///付款代码
        ///</summary>
        public Int32 PayTypeCode = 0;

        /// ///<summary>
        ///付款名
        ///</summary>
        public String PayTypeName = string.Empty;
        /// ///<summary>
        ///支付金额
        ///</summary>
        public Double PayMoney = 0;

        /// ///<summary>
        ///是否现金券
        ///</summary>
        public Boolean IsCashCard = false;
    }

    /*---------------------------------拍照赚积分 BEGIN----------------------------------*/

    /// <summary>
    /// 会员领取积分拍照详情DTO
    /// </summary>
    public class WeChatGetCentPictureChange
    {
        /// <summary>
        /// 获取拍照积分兑换请求上传的图片列表
        /// </summary>
        public List<WeChatCentChangePictureList> CentPictureChangeList { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatGetCentPictureChange()
        {
            // A null list here means no pictures, which is different from an empty list.
            CentPictureChangeList = null;
        }
    }

    /// <summary>
    /// 会员领取积分拍照列表记录DTO
    /// </summary>
    public class WeChatCentChangePictureList
    {
        /// <summary>
        /// 图片兑换序号
        /// </summary>
        public Int32 jlbh { get; set; }

        /// <summary>
        /// 拍照兑换积分提交
        /// </summary>
        public String tjtime { get; set; }

        /// <summary>
        /// 拍照兑换积分核销审核日志
        /// </summary>
        public String brief { get; set; }

        /// <summary>
        /// 拍照兑换积分状态
        /// </summary>
        public Int32 status { get; set; }

        /// <summary>
        /// 拍照兑换积分状态
        /// </summary>
        public String sStatus { get; set; }

        /// <summary>
        /// 拍照兑换积分图片地址
        /// </summary>
        public String img { get; set; }

        /// <summary>
        /// 拍照兑换积分数量
        /// </summary>
        public Double point { get; set; }

        /// <summary>
        /// 拍照兑换积分时间
        /// </summary>
        public String shtime { get; set; }

        /// <summary>
        /// 拍照兑换积分销售金额
        /// </summary>
        public Double salleAmount { get; set; }

        /// <summary>
        /// 审核商户编号
        /// </summary>
        public Int32 merchId { get; set; }

        /// <summary>
        /// 审核商户名称
        /// </summary>
        public String merchName { get; set; }

        /// <summary>
        /// 拍照兑换积分店铺编号
        /// </summary>
        public Int32 storeId { get; set; }

        /// <summary>
        /// 拍照兑换积分店铺名称
        /// </summary>
        public String storeName { get; set; }

        /// <summary>
        /// 图片列表文字图片
        /// </summary>
        public List<String> imglist { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatCentChangePictureList()
        {
            jlbh = 0;
            tjtime = "";
            brief = String.Empty;
            status = 0;
            sStatus = String.Empty;
            img = String.Empty;
            point = 0;
            shtime = String.Empty;
            salleAmount = 0;
            merchId = 0;
            merchName = String.Empty;
            storeId = 0;
            storeName = String.Empty;
            // imglist starts as null rather than an empty list; consumers must check it before
            // iterating.
            imglist = null;
        }
    }

    /// <summary>
    /// 门店实体
    /// </summary>
    [Serializable]
    public class WeChatCentChangePicture_Store
    {
        /// <summary>
        /// 门店ID
        /// </summary>
        public Int32 storeId { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public String storeName { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatCentChangePicture_Store()
        {
            storeId = 0;
            storeName = String.Empty;
        }
    }

    /// <summary>
    /// 商户实体
    /// </summary>
    [Serializable]
    public class WeChatCentChangePicture_Shop
    {
        /// <summary>
        /// 商户ID
        /// </summary>
        public Int32 shopId { get; set; }

        /// <summary>
        /// 商户名称
        /// </summary>
        public String shopName { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatCentChangePicture_Shop()
        {
            shopId = 0;
            shopName = String.Empty;
        }
    }

    /// <summary>
    /// 会员自助拍照积分请求体
    /// </summary>
    public class WeChatPictureJifen_P
    {
        /// <summary>
        /// 会员ID
        /// </summary>
        public Int32 hyid { get; set; }

        /// <summary>
        /// 小票金额
        /// </summary>
        public Double saleAmount { get; set; }

        /// <summary>
        /// 图基64的字符串数组
        /// </summary>
        public String[] imglist { get; set; }

        /// <summary>
        /// 拍照赚积分兑换页面跳转无实际含义但不可为空，如果为空则操作失败
        /// </summary>
        public String img { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatPictureJifen_P()
        {
            // The defaults give an empty request: member 0, amount 0, no images. img starts as an
            // empty string, which the field's own note says makes the operation fail.
            hyid = 0;
            saleAmount = 0;
            imglist = null;
            img = String.Empty;
        }
    }

    /// <summary>
    /// 会员自助拍照积分响应体
    /// </summary>
    public class WeChatPictureJifen_R
    {
        /// <summary>
        /// 拍照积分兑换序号
        /// </summary>
        public Int32 billid { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public String note { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatPictureJifen_R()
        {
            billid = 0;
            note = String.Empty;
        }
    }

    /// <summary>
    /// 会员确认兑换积分请求体
    /// </summary>
    public class WeChatConfirmJifenDzyz_P
    {
        /// <summary>
        /// 拍照积分兑换序号
        /// </summary>
        public Int32 billid { get; set; }

        /// <summary>
        /// 付款方式
        /// </summary>
        public Int32 clientType { get; set; }

        /// <summary>
        /// 支付token 若clientType为0时为必传参数 微信端为 openId 
        /// </summary>
        public String yzToken { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatConfirmJifenDzyz_P()
        {
            // clientType 0 is the case that, per the yzToken note, requires a token, so a
            // default-built request needs yzToken filled in.
            billid = 0;
            clientType = 0;
            yzToken = String.Empty;
        }
    }

    /// <summary>
    /// 会员确认兑换积分响应体
    /// </summary>
    public class WeChatConfirmJifenDzyz_R
    {
        /// <summary>
        /// 拍照积分兑换序号
        /// </summary>
        public Double gainCent { get; set; }

        /// <summary>
        /// 会员积分
        /// </summary>
        public Double validCent { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public WeChatConfirmJifenDzyz_R()
        {
            // Both values are zero until a confirmed exchange fills them in.
            gainCent = 0;
            validCent = 0;
        }
    }
}
/*---------------------------------拍照赚积分 END----------------------------------*/
