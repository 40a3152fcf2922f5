using System.Collections.Generic;
using System.Web;
using System.Data.Common;
using BravaLia.Pub;
using BF.Xml.Main;
using EVVONEX.Pub;
using CyPubPro;
using BravaLia.Crm.AppServer;
using BF.Library.Config;
using BravaLia.PayMent.ZCBCPT.Item;
using BF.XmlDbCmd;
using BravaLia.PubCyStore;
using BravaLia.Pub.BFPayMent;
using CyPubPro.PubOrder;
using CyPubPro.PubStore;
using Newtonsoft.Json.Linq;
using LitJson;

namespace BravaLia.Crm.AppServer
{
    #region 关键词查询输入
    /// <summary>
    /// Keyword query input. keyWord is null until set, so readers must handle a missing list.
    /// </summary>
    public class WX_AskList
    {
        public List<WeChat_AskItem> keyWord = null;
    }
    #endregion


}
