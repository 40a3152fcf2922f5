using System.Collections.Generic;

namespace BravaLia.Crm.AppServer
{
    /// <summary>
    /// 当前 unionid 绑定的会员卡列表
    /// </summary>
    public class WeChatBoundCards
    {
        public List<BoundCards> Cards = null;
    }
}
