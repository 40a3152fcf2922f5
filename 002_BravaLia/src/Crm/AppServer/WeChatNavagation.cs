/*
 * Declares the request and reply shapes for the WeChat home page, its navigation details and its
 * image swap. It has no logic of its own. Constructors set strings to empty, numbers to 0 and
 * lists to null, so callers must create each list before adding items.
 */
using System.Data.Common;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Web;
using System.Web.Security;

using BravaLia.Pub;
using BravaLia.Crm.AppServer;

namespace BravaLia.Crm.AppServer
{
    // 微信端首页接口：请求类型
    public class WeChatGetNavagation
    {
        /// <summary>
        /// Defaults to 0 when the request does not set it.
        /// </summary>
        public int homeType { get; set; }

        public WeChatGetNavagation()
        {
            homeType = 0;
        }
    }

    // 物理卡拉新注册奖励过程
    public class WeChatGetGiftCardRule
    {
        /// <summary>
        /// Defaults to 0, like the other request types in this file.
        /// </summary>
        public int homeType { get; set; } // 请求类型
        public string code { get; set; } // 物理卡号

        public WeChatGetGiftCardRule()
        {
            homeType = 0;
            code = string.Empty;
        }
    }

    //微信端展示信息列表
    public class WeChatGetNavagationBack
    {
        /// <summary>
        /// The constructor leaves id at 0.
        /// </summary>
        public int id { get; set; }
        public int isProm { get; set; } // 是否有活动 0没有 1 有
        /// <summary>
        /// All three lists start as null rather than empty.
        /// </summary>
        public List<WeChatNavSliders> sliders { get; set; }
        public List<WeChatNavItems> navigations { get; set; }
        public List<WeChatNavPublicitys> publicitys { get; set; }
        /// <summary>
        /// The constructor leaves myBill and myWallet unset, so they stay null until assigned.
        /// </summary>
        public WeChatNavItems myBill { get; set; }
        public WeChatNavItems myWallet { get; set; }

        public WeChatGetNavagationBack()
        {
            this.sliders = null;
            this.navigations = null;
            this.publicitys = null;
            this.isProm = 0; // 默认没有活动
        }
    }

    public class WeChatNavSliders
    {
        /// <summary>
        /// Both strings default to empty, not null.
        /// </summary>
        public string picUrl { get; set; }
        public string href { get; set; }

        public WeChatNavSliders()
        {
            this.picUrl = string.Empty;
            this.href = string.Empty;
        }
    }

    public class WeChatNavItems
    {
        public string name { get; set; }
        public string picUrl { get; set; }
        public string href { get; set; }

        public WeChatNavItems()
        {
            this.name = string.Empty;
            this.picUrl = string.Empty;
            this.href = string.Empty;
        }
    }

    /// <summary>
    /// One publicity entry; its detail list stays null until something assigns it.
    /// </summary>
    public class WeChatNavPublicitys
    {
        public int showId { get; set; }
        public string name { get; set; }
        public string picUrl { get; set; }
        public string href { get; set; }
        /// <summary>
        /// Starts at 0; nothing in these types ties it to the size of publicitysDetail.
        /// </summary>
        public int count { get; set; }
        public List<WeChatNavPublicitysDetal> publicitysDetail { get; set; }

        public WeChatNavPublicitys()
        {
            this.name = string.Empty;
            this.picUrl = string.Empty;
            this.href = string.Empty;
            this.showId = 0; // 默认是 0 不带展开

            this.publicitysDetail = null;
            this.count = 0;
        }
    }

    public class WeChatNavPublicitysDetal
    {
        public int showId { get; set; }
        public int inx { get; set; }
        public string picUrl { get; set; }
        public string href { get; set; }

        public WeChatNavPublicitysDetal()
        {
            this.showId = 0; // 默认是 0 不带展开

            this.picUrl = string.Empty;
            this.href = string.Empty;
            this.inx = 0; // 第几个
        }
    }

    // 请求
    public class WeChatGetNavDetail
    {
        public int homeType { get; set; }

        public WeChatGetNavDetail()
        {
            homeType = 0;
        }
    }

    // 应答
    public class WeChatGetNavDetailBack
    {
        public List<WeChatNavDetails> details { get; set; }
        public WeChatGetNavDetailBack()
        {
            this.details = null;
        }
    }

    public class WeChatNavDetails
    {
        public string name { get; set; }
        /// <summary>
        /// Held as a string, so any price formatting happens before it is stored.
        /// </summary>
        public string price { get; set; }
        public string icon { get; set; }
        public int id { get; set; }

        public WeChatNavDetails()
        {
            this.name = string.Empty;
            this.price = string.Empty;
            this.icon = string.Empty;
            this.id = 0;
        }
    }

    // 请求
    public class WeChatNavSwapCon
    {
        public int id { get; set; }
        public int storeId { get; set; }

        public WeChatNavSwapCon()
        {
            this.id = 0;
            this.storeId = 0;
        }
    }

    /// <summary>
    /// Reply for the image swap; it reuses the slider and publicity shapes of the home-page reply,
    /// with both lists starting null.
    /// </summary>
    public class WeChatNavSwapImg
    {
        public List<WeChatNavSliders> sliders { get; set; }
        public List<WeChatNavPublicitys> publicitys { get; set; }

        public WeChatNavSwapImg()
        {
            this.sliders = null;
            this.publicitys = null;
        }
    }
}
