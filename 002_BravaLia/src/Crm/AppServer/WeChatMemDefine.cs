/*
 * Data holders for member profile options. WeChatMemberInfoDefine bundles five lists of
 * id-and-name entries, and regionList nests cityList, which nests itemList, forming a three-level
 * tree. Constructors set strings to empty and numbers to zero, but every list to null. Callers
 * therefore must assign a new list before adding entries, and readers must check for null before
 * iterating.
 */
using System.Collections.Generic;

namespace BravaLia.Crm.AppServer
{
    public class getInfoMethod
    {
        public int methodId { get; set; }
        public string methodName { get; set; }

        public getInfoMethod()
        {
            methodId = 0;
            methodName = string.Empty;
        }
    }

    public class wantInfo
    {
        public int wantId { get; set; }
        public string wantName { get; set; }

        public wantInfo()
        {
            wantId = 0;
            wantName = string.Empty;
        }
    }

    public class WeChatChangeFirstCardCon
    {
        public int vipId { get; set; }

        public WeChatChangeFirstCardCon()
        {
            vipId = 0;
        }
    }

    public class WeChatMemberInfoDefine
    {
        public List<edudationList> eduList { get; set; }
        public List<regionList> regList { get; set; }
        public List<incomeList> incList { get; set; }
        public List<getInfoMethod> methods { get; set; }
        public List<wantInfo> infos { get; set; }

        public WeChatMemberInfoDefine()
        {
            // All five lists start null, not empty, so a caller that adds entries must first
            // assign a new list to the property.
            eduList = null;
            regList = null;
            methods = null;
            incList = null;
            infos = null;
        }
    }

    public class edudationList
    {
        public int educateId { get; set; }
        public string educateName { get; set; }

        public edudationList()
        {
            educateId = 0;
            educateName = string.Empty;
        }
    }

    public class incomeList
    {
        public int incomeId { get; set; }
        public string incomeName { get; set; }
        public incomeList()
        {
            incomeId = 0;
            incomeName = string.Empty;
        }
    }
    /// <summary>
    /// Each region has both a numeric id and a string code, and the same id, code and name pattern
    /// repeats in cityList and itemList.
    /// </summary>
    public class regionList
    {
        public int regionId { get; set; }
        public string regionCode { get; set; }
        public string regionName { get; set; }
        /// <summary>
        /// Second level of the region tree, which stays null until a caller assigns a list.
        /// </summary>
        public List<cityList> citys { get; set; }

        public regionList()
        {
            regionId = 0;
            regionCode = string.Empty;
            regionName = string.Empty;
            citys = null;
        }
    }

    public class cityList
    {
        public int cityId { get; set; }
        public string cityCode { get; set; }
        public string cityName { get; set; }
        /// <summary>
        /// Third and deepest level of the tree under regionList and cityList; it is also null by
        /// default.
        /// </summary>
        public List<itemList> item { get; set; }

        public cityList()
        {
            cityId = 0;
            cityCode = string.Empty;
            cityName = string.Empty;
            item = null;
        }
    }

    public class itemList
    {
        public int itemId { get; set; }
        public string itemCode { get; set; }
        public string itemName { get; set; }

        public itemList()
        {
            itemId = 0;
            itemCode = string.Empty;
            itemName = string.Empty;
        }
    }
}
