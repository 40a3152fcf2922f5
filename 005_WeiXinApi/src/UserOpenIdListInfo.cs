using System.Collections.Generic;

namespace WeiXinApi
{
    /// <summary>
    /// 用户opId列表
    /// </summary>
    public class UserOpenIdListInfo
    {

        /// <summary>
        /// 关注该公众账号的总用户数
        /// </summary>
        public int total;
        /// <summary>
        /// 拉取的OPENID个数，最大值为10000
        /// </summary>
        public int count;
        /// <summary>
        /// 列表数据，OPENID的列表
        /// </summary>
        public List<string> openIds;
        /// <summary>
        /// 拉取列表的最后一个用户的OPENID
        /// </summary>
        public string next_openid;

    }
}
