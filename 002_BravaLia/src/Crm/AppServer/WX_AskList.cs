/*
 * Holds keyword query input as a list of WeChat_AskItem entries, null until a caller fills it.
 */
using System.Collections.Generic;
using System.Web;
using System.Data.Common;
using BravaLia.Pub;
using EVVONEX.Pub;
using BravaLia.Crm.AppServer;
using Newtonsoft.Json.Linq;
using LitJson;

namespace BravaLia.Crm.AppServer
{
    #region 关键词查询输入
    public class WX_AskList
    {
        public List<WeChat_AskItem> keyWord = null;
    }
    #endregion


}
