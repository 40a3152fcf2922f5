/*
 * Holds the data for one message about a purchase as public string fields plus one bool flag. A
 * caller fills the fields and then calls Log to write them into its own StringBuilder as a single
 * text fragment.
 */
using System.Linq;
using System.Text;

namespace BravaLia.Crm.AppServer
{
    public class SendWeChatSendMassageData
    {
        public string OpenId = string.Empty;
        public string MemberId = string.Empty;
        public string CardCode = string.Empty;
        public string TimeShopping = string.Empty;
        public string StoreId = string.Empty;
        public string StoreName = string.Empty;
        public string ServerBillId = string.Empty;
        public string Sale = string.Empty;
        public string Balance = string.Empty;
        public string Cent = string.Empty;
        public string ValidCent = string.Empty;
        public string vipType = string.Empty; //会员类型
        public bool isSearch  =  false; //是否查询券后面拼接字符串
        public string publicId = string.Empty;
        public string unionId = string.Empty;
        public string IsSaveMsg = string.Empty;

        /// <summary>
        /// Appends name=value pairs inside "( " and " )" and returns nothing. It does not clear sb,
        /// so the text lands after whatever the caller already wrote. vipType is the only field it
        /// does not write. Example: with OpenId set to "o1" and all else default, it adds "(
        /// OpenId=o1,MemberId=,...,isSearch=False,...,IsSaveMsg= )".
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
            sb.Append(",ServerBillId=")
                .Append(this.ServerBillId);
            sb.Append(",Sale=")
                 .Append(this.Sale);
            sb.Append(",Balance=")
                .Append(this.Balance);
            sb.Append(",Cent=")
                .Append(this.Cent);
            sb.Append(",ValidCent=")
                .Append(this.ValidCent);
             // isSearch is a bool, so StringBuilder writes it as True or False.
             sb.Append(",isSearch=")
                .Append(this.isSearch);
            sb.Append(",publicId=")
                .Append(this.publicId);

            sb.Append(",unionId=")
                .Append(this.unionId);

            sb.Append(",IsSaveMsg=")
                .Append(this.IsSaveMsg);

            // The space before the closing bracket mirrors the space after the opening "( ".
            sb.Append(" )");
        }

    }
}
