/*
 * Holds one message's member, store, bill and cent data as public fields, and writes them into a
 * caller's StringBuilder through Log. Compared with SendWeChatSendMassageData it has BillId
 * instead of ServerBillId, no Sale or Balance, vipName instead of vipType, and an extra int type.
 */
using System.Linq;
using System.Text;

namespace BravaLia.Crm.AppServer
{
    public class SendWeChatSendMassageData_CentUsed
    {
        public string OpenId = string.Empty;
        public string MemberId = string.Empty;
        public string CardCode = string.Empty;
        public string TimeShopping = string.Empty;
        public string StoreId = string.Empty;
        public string StoreName = string.Empty;
        public string BillId = string.Empty;
        public string Cent = string.Empty;
        public string ValidCent = string.Empty;
        public string vipName = string.Empty; //会员类型
        public bool isSearch = false; //是否查询券后面拼接字符串
        public string publicId = string.Empty;
        public string unionId = string.Empty;
        public string IsSaveMsg = string.Empty;
        /// <summary>
        /// Starts at 0 and is written to the log as a plain number.
        /// </summary>
        public int type = 0;

        /// <summary>
        /// Appends every field in declaration order as name=value pairs inside "( " and " )",
        /// without clearing sb first. Unlike the other Log, vipName is included here, and isSearch
        /// comes out as True or False. Example: a fresh instance adds "(
        /// OpenId=,MemberId=,...,isSearch=False,...,IsSaveMsg=,type=0 )".
        /// </summary>
        public void Log(StringBuilder sb)
        {
            sb.Append("( OpenId=")
               .Append(this.OpenId);
            sb.Append(",MemberId=")
                .Append(this.MemberId);
            sb.Append(",CardCode=")
               .Append(this.CardCode);
            sb.Append(",TimeShopping=")
                .Append(this.TimeShopping);
            sb.Append(",StoreId=")
                .Append(this.StoreId);
            sb.Append(",StoreName=")
                .Append(this.StoreName);
            sb.Append(",BillId=")
                .Append(this.BillId);
            sb.Append(",Cent=")
                .Append(this.Cent);
            sb.Append(",ValidCent=")
                .Append(this.ValidCent);
            sb.Append(",vipName=")
                .Append(this.vipName);
            sb.Append(",isSearch=")
               .Append(this.isSearch);
            sb.Append(",publicId=")
                .Append(this.publicId);
            sb.Append(",unionId=")
                 .Append(this.unionId);
            sb.Append(",IsSaveMsg=")
                .Append(this.IsSaveMsg);
            sb.Append(",type=")
                .Append(this.type);
            sb.Append(" )");
        }
    }
}
