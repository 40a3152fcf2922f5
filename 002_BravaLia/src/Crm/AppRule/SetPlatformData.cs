/*
 * Plain data holders that pair a survey record number (jlbh) with a list of id and nrid entries.
 */
using System.Collections.Generic;

namespace BravaLia.Crm.AppRule
{
    public class WeiXinSetDCJL
    {
        public int jlbh = 0;              // 调查表单
        public List<WeiXinSetDCJLitem> item = null;
    }
    public class WeiXinSetDCJLitem
    {
        public int id = 0;               // ID
        public int nrid = 0;              // 内容ID
    }
}
