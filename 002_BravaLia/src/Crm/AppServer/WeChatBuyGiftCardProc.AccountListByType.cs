/*
 * Builds the gift-card list that a WeChat user sees, choosing the query by the condition's
 * vaildType and ordering it by the condition's sort codes. One connection, one DbCommand and one
 * StringBuilder are shared by every statement. Each statement first clears the builder and the
 * parameters, and binds the user's unionid through AddDbParameter so the placeholder matches the
 * database dialect. For the valid and bought-cash-card lists it then asks TELVOTIXProc for live
 * card data. It copies missing member cards into WX_MZKXX and WX_CARDXX, refreshes balances, drops
 * cards that fail the status and balance rules, de-duplicates, and can remove the member's own
 * card. The list ends up in AppInterfaceData.data, and apiStatus 1 marks a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Text;
using Newtonsoft.Json;
using BravaLia.Crm.TelvoTix;

namespace BravaLia.Crm.AppServer
{
    /// <summary>我的账户
    /// 
    /// </summary>
    public partial class WeChatBuyGiftCardProc
    {
        #region 账户信息查询
        /// <summary>获取账户列表
        /// 
        /// </summary>
        public static void WeChatGetGiftCardOrderByType(out CrmAppInterface AppInterfaceData, WeChatGetGiftCard conditon,
            AppHtml5Interface AppHtml5InterfaceData)
        {
            // errMsg carries text from the TELVOTIXProc calls to the final check. The catch blocks
            // return before that check, so for vaildType 1, 2 and 3 it keeps its empty start
            // value.
            string errMsg = string.Empty;
            // Created here so the open-failure path can report a status.
            // FindWeChatGiftCardBaseInformation and FindVipBaseInformation later assign a new
            // object to this out parameter, replacing this instance.
            AppInterfaceData = new CrmAppInterface();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            string strErr = "";
            // The payload. It stays empty for vaildType 3 or any code outside 0 to 4, and is
            // returned as an empty list rather than null.
            List<GiftCardAccount> cardList = new List<GiftCardAccount>();
            //定义数据库连接
            System.Data.Common.DbConnection conn = DbConnManager.GetDbConnection("CRMDB");
            System.Data.Common.DbCommand cmd = conn.CreateCommand();
            // A single reader variable is reused for every query, and each reader is closed before
            // the shared command runs its next statement.
            System.Data.Common.DbDataReader reader = null;
            StringBuilder SqlStr = new StringBuilder();
            try
            {
                //打开数据库
                conn.Open();
            }
            catch (Exception E)
            {
                // Both branches set the same status and message. Only the logged text differs: for
                // a non-database exception it also carries the command text.
                errMsg = "微信服务处理出错";
                if (E is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errMsg;
                    strErr = errMsg + " " + E.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errMsg;
                    strErr = errMsg + " " + E.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetGiftCardAccount:unionid=" + AppHtml5InterfaceData.unionid
                    + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErr + "\r\n");
                // On an open failure the method returns here without assigning data.
                conn.Close();
                return;
            }
            try
            {
                // publicid is an int and goes into the SQL as a number literal, while unionid is
                // always bound as a parameter.
                int publicid = AppHtml5InterfaceData.publicid;
                string unionid = AppHtml5InterfaceData.unionid;
                string openid = AppHtml5InterfaceData.openid;
                FindWeChatGiftCardBaseInformation(out AppInterfaceData, AppHtml5InterfaceData, cmd);
                #region 排序
                // Maps the sort code to a column. Codes 0 and 1 both sort by QCYE, 2 by YXQ and 3
                // by YE, and any other code leaves the field empty. For example, sortField 2 with
                // sortType 1 appends " order by c.YXQ desc".
                string sortField = string.Empty;
                switch (conditon.sortField)
                {
                    case 0:
                        sortField = "c.QCYE";
                        break;
                    case 1:
                        sortField = "c.QCYE";
                        break;
                    case 2:
                        sortField = "c.YXQ";
                        break;
                    case 3:
                        sortField = "c.YE";
                        break;
                    default:
                        break;
                }
                // Code 0 gives asc and 1 gives desc. Any other code appends nothing after the
                // column, so the database's default ascending order applies.
                string sortType = string.Empty;
                switch (conditon.sortType)
                {
                    case 0:
                        sortType = "asc";
                        break;
                    case 1:
                        sortType = "desc";
                        break;
                    default:
                        break;
                }
                #endregion
                DateTime dtNow = BravaLia.Pub.DbUtils.GetDbServerTime(cmd);

                #region 拉取卡券
                // Selects the list: 0 is cards bound to the user with status 0 or above, 1 is
                // cards received, 2 is cards given away, 3 runs no query, and 4 is bought cash
                // cards with status exactly 0.
                switch (conditon.vaildType)
                {
                    case 0://有效
                        {
                            SqlStr.Length = 0;
                            cmd.Parameters.Clear();
                            // The MySQL branch writes the outer join as LEFT JOIN and the other
                            // branch uses the (+) form. Both keep cards that have no CARD_KMDEF
                            // row, returning a null name and image for them.
                            if (BravaLia.Pub.DbUtils.GetDbSystemName(conn) == "MYSQL")
                            {
                                SqlStr.Append(" SELECT A.CARDID,C.CARDNO,C.YE,C.YXQ,C.BJ_ZS,D.KMMC,D.IMG FROM WX_CARDXX A,WX_MZKXX C LEFT JOIN CARD_KMDEF D ON C.KMID=D.KMID");
                                SqlStr.Append(" WHERE A.CARDID=C.CARDID  ");
                            }
                            else
                            {
                                SqlStr.Append(" SELECT A.CARDID,C.CARDNO,C.YE,C.YXQ,C.BJ_ZS,D.KMMC,D.IMG FROM WX_CARDXX A,WX_MZKXX C,CARD_KMDEF D ");
                                SqlStr.Append(" WHERE A.CARDID=C.CARDID AND C.KMID=D.KMID(+) ");
                            }
                            // The user's unionid goes in as a bound parameter. AddDbParameter
                            // returns the placeholder text that is spliced into the SQL.
                            SqlStr.Append(" and A.UNIONID=").Append(AddDbParameter(conn, cmd, "unionid", AppHtml5InterfaceData.unionid));
                            // Status 0 and above; the received and given lists instead filter on
                            // status -2.
                            SqlStr.Append(" and C.STATUS>=0");
                            SqlStr.Append(" order by ").Append(sortField).Append(" ").Append(sortType);
                            cmd.CommandText = SqlStr.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            // Columns are read by position: 0 CARDID, 1 CARDNO, 3 YXQ, 4 BJ_ZS, 5
                            // KMMC, 6 IMG. Money is filled only later, from TELVOTIX data, for
                            // cards it returns.
                            reader = cmd.ExecuteReader();
                            while (reader.Read())
                            {
                                GiftCardAccount account = new GiftCardAccount();
                                account.cardID = BravaLia.Pub.DbUtils.GetInt(reader, 0);
                                account.cardNumber = BravaLia.Pub.DbUtils.GetString(reader, 1);
                                // .Date drops the time of day, so an expiry stored at 18:30 is
                                // reported as midnight of that day.
                                account.vaildDate = BravaLia.Pub.DbUtils.GetDateTime(reader, 3).Date;
                                account.iGive = BravaLia.Pub.DbUtils.GetInt(reader, 4);
                                account.cardName = BravaLia.Pub.DbUtils.GetString(reader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                // The stored image path goes through ImageMakeBuildWildeUrl, and
                                // an empty result falls back to the default card image.
                                account.imgUrl = CrmPubUtils.ImageMakeBuildWildeUrl( BravaLia.Pub.DbUtils.GetString(reader, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                                if (string.IsNullOrEmpty(account.imgUrl))
                                    account.imgUrl = "../image/lpk.jpg";
                                cardList.Add(account);
                            }
                            reader.Close();
                        }
                        break;
                    // Received cards come from a UNION of two branches. The first matches
                    // transfers addressed to this unionid directly. The second matches transfers
                    // addressed to a phone number SJHM that WX_CARDPHONEXX links to this unionid.
                    // UNION also drops rows that both branches return.
                    case 1: //收到
                        int m = 0;
                        SqlStr.Length = 0;
                        cmd.Parameters.Clear();
                        // Wrapping the union in a derived table aliased c lets the shared "order
                        // by c." clause sort the whole result. QCYE is selected in both branches
                        // so c.QCYE resolves for sort codes 0 and 1.
                        SqlStr.Append(" select * from (");
                        if (BravaLia.Pub.DbUtils.GetDbSystemName(conn) == "MYSQL")
                        {
                            SqlStr.Append(" SELECT A.JLBH,A.ZYXX,A.NAME_FROM,A.ZSSJ,C.CARDID,C.CARDNO,C.YE,C.YXQ,C.BJ_ZS,D.KMMC,D.IMG,C.QCYE");
                            SqlStr.Append(" FROM CARD_ZZJL A, CARD_ZZJLITEM E,WX_MZKXX C LEFT JOIN CARD_KMDEF D ON C.KMID = D.KMID");
                            SqlStr.Append(" WHERE A.JLBH = E.JLBH AND E.CARDID = C.CARDID");
                        }
                        else
                        {
                            SqlStr.Append(" SELECT A.JLBH,A.ZYXX,A.NAME_FROM,A.ZSSJ,C.CARDID,C.CARDNO,C.YE,C.YXQ,C.BJ_ZS,D.KMMC,D.IMG,C.QCYE");
                            SqlStr.Append(" FROM CARD_ZZJL A, CARD_ZZJLITEM E,WX_MZKXX C, CARD_KMDEF D");
                            SqlStr.Append(" WHERE A.JLBH = E.JLBH AND E.CARDID = C.CARDID AND C.KMID = D.KMID(+)");
                        }
                        // The first branch keeps cards with status -2 and a positive balance, on
                        // transfer records with status 0 sent from this public account.
                        SqlStr.Append(" AND C.STATUS = -2 AND C.YE>0");
                        SqlStr.Append(" AND A.STATUS = 0");
                        SqlStr.Append(" AND A.PUBLICID_FROM=").Append(publicid);
                        // The two branches use different parameter names, unionid_to and
                        // unionid_phone, because both are added to the same command for one
                        // statement.
                        SqlStr.Append(" AND  A.UNIONID_TO=").Append(AddDbParameter(conn, cmd, "unionid_to", AppHtml5InterfaceData.unionid));
                        SqlStr.Append(" UNION");
                        if (BravaLia.Pub.DbUtils.GetDbSystemName(conn) == "MYSQL")
                        {
                            SqlStr.Append(" SELECT  A.JLBH,A.ZYXX,A.NAME_FROM,A.ZSSJ,C.CARDID,C.CARDNO,C.YE,C.YXQ,C.BJ_ZS,D.KMMC,D.IMG,C.QCYE");
                            SqlStr.Append(" FROM CARD_ZZJL A, CARD_ZZJLITEM E,WX_CARDPHONEXX F, WX_MZKXX C LEFT JOIN CARD_KMDEF D ON C.KMID = D.KMID");
                            SqlStr.Append(" WHERE A.SJHM = F.SJHM  AND A.JLBH = E.JLBH AND E.CARDID = C.CARDID ");
                        }
                        else
                        {
                            SqlStr.Append(" SELECT  A.JLBH,A.ZYXX,A.NAME_FROM,A.ZSSJ,C.CARDID,C.CARDNO,C.YE,C.YXQ,C.BJ_ZS,D.KMMC,D.IMG,C.QCYE");
                            SqlStr.Append(" FROM CARD_ZZJL A, CARD_ZZJLITEM E,WX_CARDPHONEXX F, WX_MZKXX C,CARD_KMDEF D");
                            SqlStr.Append(" WHERE A.SJHM = F.SJHM  AND A.JLBH = E.JLBH AND E.CARDID = C.CARDID AND C.KMID = D.KMID(+)");
                        }
                        SqlStr.Append(" AND C.STATUS = -2 AND C.YE > 0 AND A.STATUS = 0");
                        SqlStr.Append(" AND A.PUBLICID_FROM=").Append(publicid);
                        SqlStr.Append(" AND F.UNIONID=").Append(AddDbParameter(conn, cmd, "unionid_phone", AppHtml5InterfaceData.unionid));
                        SqlStr.Append("  ) c");
                        SqlStr.Append(" order by ").Append(sortField).Append(" ").Append(sortType);
                        cmd.CommandText = SqlStr.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            // m counts rows from 1 to build a two-character display id: row 3 gets
                            // "03" and row 12 gets "12".
                            m++;
                            GiftCardAccount account = new GiftCardAccount();
                            if (m < 10)
                            {
                                account.id = "0" + m.ToString();
                            }
                            else
                            {
                                account.id = m.ToString() ?? "";
                            }
                            // Positions 0 to 10 match the select list, and column 11, QCYE, is
                            // selected only for sorting.
                            account.seq = BravaLia.Pub.DbUtils.GetInt(reader, 0);
                            account.sendMessage = BravaLia.Pub.DbUtils.GetString(reader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            account.nickNameFrom = BravaLia.Pub.DbUtils.GetString(reader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            account.sendTime = BravaLia.Pub.DbUtils.GetDateTime(reader, 3);
                            account.cardID = BravaLia.Pub.DbUtils.GetInt(reader, 4);
                            account.cardNumber = BravaLia.Pub.DbUtils.GetString(reader, 5);
                            account.money = BravaLia.Pub.DbUtils.GetDouble(reader, 6);
                            account.vaildDate = BravaLia.Pub.DbUtils.GetDateTime(reader, 7).Date;
                            account.iGive = BravaLia.Pub.DbUtils.GetInt(reader, 8);
                            account.cardName = BravaLia.Pub.DbUtils.GetString(reader, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            account.imgUrl = CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(reader, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                            if (string.IsNullOrEmpty(account.imgUrl))
                                account.imgUrl = "../image/lpk.jpg";
                            cardList.Add(account);
                        }
                        reader.Close();
                        break;
                    // Given cards are transfers this unionid sent (UNIONID_FROM) where the card
                    // status is -2 or higher and the balance is positive. Here "c." in the order
                    // clause refers to the WX_MZKXX alias C.
                    case 2: //转赠
                        int k = 0;
                        SqlStr.Length = 0;
                        cmd.Parameters.Clear();
                        if (BravaLia.Pub.DbUtils.GetDbSystemName(conn) == "MYSQL")
                        {
                            SqlStr.Append(" SELECT A.JLBH,A.ZYXX,A.NAME_FROM,A.ZSSJ,C.CARDID,C.CARDNO,C.YE,C.YXQ,C.BJ_ZS,D.KMMC,D.IMG");
                            SqlStr.Append(" FROM CARD_ZZJL A, CARD_ZZJLITEM E,WX_MZKXX C LEFT JOIN CARD_KMDEF D ON C.KMID = D.KMID");
                            SqlStr.Append(" WHERE A.JLBH = E.JLBH AND E.CARDID = C.CARDID ");
                        }
                        else
                        {
                            SqlStr.Append(" SELECT A.JLBH,A.ZYXX,A.NAME_FROM,A.ZSSJ,C.CARDID,C.CARDNO,C.YE,C.YXQ,C.BJ_ZS,D.KMMC,D.IMG");
                            SqlStr.Append(" FROM CARD_ZZJL A, CARD_ZZJLITEM E,WX_MZKXX C, CARD_KMDEF D");
                            SqlStr.Append(" WHERE A.JLBH = E.JLBH AND E.CARDID = C.CARDID AND C.KMID = D.KMID(+)");
                        }
                        SqlStr.Append(" and c.STATUS>=-2 and C.YE>0 ");
                        SqlStr.Append(" and a.STATUS=0");
                        SqlStr.Append(" and a.PUBLICID_FROM=").Append(publicid);
                        SqlStr.Append(" and a.UNIONID_FROM=").Append(AddDbParameter(conn, cmd, "unionid", AppHtml5InterfaceData.unionid));
                        SqlStr.Append(" order by ").Append(sortField).Append(" ").Append(sortType);
                        cmd.CommandText = SqlStr.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                        reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            // k numbers the rows the same way as the received list, giving "01" to
                            // "09" and then plain numbers.
                            k++;
                            GiftCardAccount account = new GiftCardAccount();
                            if (k < 10)
                            {
                                account.id = "0" + k.ToString();
                            }
                            else
                            {
                                account.id = k.ToString() ?? "";
                            }
                            account.seq = BravaLia.Pub.DbUtils.GetInt(reader, 0);
                            account.sendMessage = BravaLia.Pub.DbUtils.GetString(reader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            account.nickNameFrom = BravaLia.Pub.DbUtils.GetString(reader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            account.sendTime = BravaLia.Pub.DbUtils.GetDateTime(reader, 3);
                            account.cardID = BravaLia.Pub.DbUtils.GetInt(reader, 4);
                            account.cardNumber = BravaLia.Pub.DbUtils.GetString(reader, 5);
                            account.money = BravaLia.Pub.DbUtils.GetDouble(reader, 6);
                            account.vaildDate = BravaLia.Pub.DbUtils.GetDateTime(reader, 7).Date;
                            account.iGive = BravaLia.Pub.DbUtils.GetInt(reader, 8);
                            account.cardName = BravaLia.Pub.DbUtils.GetString(reader, 9, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                            account.imgUrl = CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(reader, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                            if (string.IsNullOrEmpty(account.imgUrl))
                                account.imgUrl = "../image/lpk.jpg";
                            cardList.Add(account);
                        }
                        reader.Close();
                        break;
                    // No query runs, so the list stays empty and the TELVOTIX steps below are
                    // skipped.
                    case 3: //失效
                        break;
                    // Same query as the valid list, but only status 0 is kept, and KMID is also
                    // selected.
                    case 4: //购买现金卡
                        {
                            SqlStr.Length = 0;
                            cmd.Parameters.Clear();
                            if (BravaLia.Pub.DbUtils.GetDbSystemName(conn) == "MYSQL")
                            {
                                SqlStr.Append(" SELECT A.CARDID,C.CARDNO,C.YE,C.YXQ,C.BJ_ZS,D.KMMC,D.IMG,C.KMID FROM WX_CARDXX A,WX_MZKXX C LEFT JOIN CARD_KMDEF D ON C.KMID=D.KMID");
                                SqlStr.Append(" WHERE A.CARDID=C.CARDID");
                            }
                            else
                            {
                                SqlStr.Append(" SELECT A.CARDID,C.CARDNO,C.YE,C.YXQ,C.BJ_ZS,D.KMMC,D.IMG,C.KMID FROM WX_CARDXX A,WX_MZKXX C,CARD_KMDEF D ");
                                SqlStr.Append(" WHERE A.CARDID=C.CARDID AND C.KMID=D.KMID(+) ");
                            }
                            SqlStr.Append(" and A.UNIONID=").Append(AddDbParameter(conn, cmd, "unionid", AppHtml5InterfaceData.unionid));
                            SqlStr.Append(" and C.STATUS=0");//购卡的现金卡  未赠送过的卡券
                            SqlStr.Append(" order by ").Append(sortField).Append(" ").Append(sortType);
                            cmd.CommandText = SqlStr.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            reader = cmd.ExecuteReader();
                            while (reader.Read())
                            {
                                GiftCardAccount account = new GiftCardAccount();
                                account.cardID = BravaLia.Pub.DbUtils.GetInt(reader, 0);
                                account.cardNumber = BravaLia.Pub.DbUtils.GetString(reader, 1);
                                account.vaildDate =BravaLia.Pub.DbUtils.GetDateTime(reader, 3).Date;
                                account.iGive = BravaLia.Pub.DbUtils.GetInt(reader, 4);
                                account.cardName = BravaLia.Pub.DbUtils.GetString(reader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                account.imgUrl = CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(reader, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                                if (string.IsNullOrEmpty(account.imgUrl))
                                    account.imgUrl = "../image/lpk.jpg";
                                // KMID, at position 7, is stored in cardimgid.
                                account.cardimgid = BravaLia.Pub.DbUtils.GetInt(reader, 7);                               

                                cardList.Add(account);
                            }
                            reader.Close();
                            break;
                        }
                    default:
                        break;
                }
                // Clears the last list query's parameters before the shared command is handed to
                // the member lookup.
                cmd.Parameters.Clear();
                #endregion

                #region 查找实体卡
                List<CRM_VIP_CASHCARDInfo> cashCardlist = null;
                List<int> Ids = new List<int>();
                WeChatMemberCardInfo vipInfo = null;
                //查询微信端是否绑定会员卡 
                PromProc.FindVipBaseInformation(out AppInterfaceData, out vipInfo, AppHtml5InterfaceData, cmd);
                // A positive apiStatus returns at once. The finally block still closes the
                // connection, and data is not assigned.
                if (AppInterfaceData.apiStatus > 0) return;
                int vipId = vipInfo.vipId;
                //有效卡
                if (conditon.vaildType == 0 && cardList != null)
                {
                    // For this first call Ids holds only the member id.
                    Ids.Add(vipId);//加入自己卡信息
                    //拉取会员下所有的卡，当会员体系中有该卡时直接插入到数据库中返回给前端展示
                    bool b = TELVOTIXProc.GetGiftCashCardList(Ids, out cashCardlist, out  errMsg);
                    if (b && cashCardlist != null && cashCardlist.Count > 0)
                    {
                        #region 向本地创建已经开通的卡信息
                        // For each card TELVOTIX reports, the loop checks whether WX_MZKXX already
                        // has it, then inserts it or refreshes its balance.
                        for (int m = 0; m < cashCardlist.Count; m++)
                        {
                            cmd.Parameters.Clear();
                            SqlStr.Length = 0;
                            SqlStr.Append(" SELECT CARDID FROM WX_MZKXX WHERE CARDID=").Append(cashCardlist[m].CardId);
                            cmd.CommandText = SqlStr.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                            reader = cmd.ExecuteReader();
                            // Read() is true when at least one row matches. The reader is closed
                            // before the next statement reuses the command.
                            bool cardExists = reader.Read();
                            reader.Close();
                            if (!cardExists)//没有该卡
                            {
                                cmd.Parameters.Clear();
                                SqlStr.Length = 0;
                                // Copies the card from MZKXX with its MZK_JEZH balance. HYID fills
                                // both CARDID and HYID, the discount amounts are 0, and the name
                                // and image are empty. No row is inserted when the balance is not
                                // positive or the card is absent.
                                SqlStr.Append("INSERT INTO  WX_MZKXX(CARDID,CARDNO,CARDTYPE,CARDNAME,HYID,QCYE,YE,QCZKJE,ZKJE,JKRQ,YXQ,DJSJ,DJR,DJRMC,MDID,STATUS,CARDIMG) ");
                                SqlStr.Append(" SELECT A.HYID,A.HYK_NO,A.HYKTYPE,'',A.HYID,B.QCYE,B.YE,0 AS QCZKYE,0 AS ZKJE,A.JKRQ,A.YXQ,A.DJSJ,A.DJR,A.DJRMC,A.MDID,A.STATUS,''");
                                SqlStr.Append(" FROM MZKXX A,MZK_JEZH B WHERE A.HYID=B.HYID AND B.YE>0 AND A.HYID=").Append(cashCardlist[m].CardId);
                                cmd.CommandText = SqlStr.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                // The WX_CARDXX binding row, with unionid, card id and publicid,
                                // is written only when exactly one card row was copied. This makes
                                // the card visible to later WX_CARDXX queries for this unionid.
                                if (cmd.ExecuteNonQuery() == 1)
                                {
                                    cmd.Parameters.Clear();
                                    SqlStr.Length = 0;
                                    SqlStr.Append(" INSERT INTO  WX_CARDXX (UNIONID,CARDID,PUBLICID)");
                                    SqlStr.Append(" VALUES(").Append(AddDbParameter(conn, cmd, "unionid", unionid));
                                    SqlStr.Append(",").Append(cashCardlist[m].CardId).Append(",").Append(publicid).Append(")");
                                    cmd.CommandText = SqlStr.ToString();
                                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                #region 卡信息更新
                                // For an existing card only YE is overwritten, with the TELVOTIX
                                // balance.
                                cmd.Parameters.Clear();
                                SqlStr.Length = 0;
                                //余额修改
                                SqlStr.Append(" update WX_MZKXX set YE=").Append(cashCardlist[m].Balance);
                                SqlStr.Append(" where cardid=").Append(cashCardlist[m].CardId);
                                cmd.CommandText = SqlStr.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + cmd.CommandText + "\r\n");
                                cmd.ExecuteNonQuery();
                                #endregion
                            }
                            // Adds a stub holding only cardID, whether or not the insert
                            // succeeded. The next block fills or removes it, and the
                            // de-duplication step drops it if the id is already listed.
                            GiftCardAccount account = new GiftCardAccount();
                            account.cardID = cashCardlist[m].CardId;
                            cardList.Add(account);
                        }
                        #endregion
                    }
                }
                //有效卡和购买现金卡
                if ((conditon.vaildType == 0 || conditon.vaildType == 4) && (cardList != null && cardList.Count > 0))
                {
                    List<CRM_VIP_CASHCARDInfo> hyCashCardlist = null;
                    // For the valid list Ids already holds vipId. For type 4 it gets only the ids
                    // from the list.
                    for (int m = 0; m < cardList.Count; m++)
                    {
                        Ids.Add(cardList[m].cardID);
                    }
                    // Replaces errMsg again with the second call's message.
                    bool b = TELVOTIXProc.GetGiftCashCardList(Ids, out hyCashCardlist, out  errMsg);
                    if (b && hyCashCardlist != null && hyCashCardlist.Count > 0)
                    {
                        // 如果在线强制刷新数据时，hyCashCardlist数据中一条有效卡的记录
                        //，其中cardName更新为1实体卡生效可以使用时,下面的每个for循环中新增一个else判断把其不需要的有效卡去掉。
                        List<int> removeList = new List<int>();
                        for (int m = 0; m < cardList.Count; m++)
                        {
                            // Cards that TELVOTIX does not return are kept unchanged.
                            if (hyCashCardlist.Any(o => o.CardId == cardList[m].cardID))
                            {
                                CRM_VIP_CASHCARDInfo info = hyCashCardlist.Find(o => o.CardId == cardList[m].cardID);// copy 一下字段信息
                                // A card is kept when its balance is positive and either the list
                                // is type 0 with status 0 or above, or the list is type 4 with
                                // status exactly 0 and an id other than the member's. For example,
                                // a type 4 card with status 0 whose id equals vipId is removed.
                                if (info.Balance > 0 && ((conditon.vaildType == 0 && info.Status >= 0) || (conditon.vaildType == 4 && info.Status == 0 && info.CardId != vipId)))
                                {
                                    cardList[m].money = info.Balance;
                                    cardList[m].cardNumber = info.CardCode;
                                    // DateTime.Parse throws on text it cannot read. The catch
                                    // below then fails the whole request.
                                    cardList[m].vaildDate = DateTime.Parse(info.validDate);
                                    // The balance is appended to the name: "Gift" with balance 100
                                    // becomes "Gift100", and a stub with a null name becomes
                                    // "100".
                                    cardList[m].cardName = cardList[m].cardName + info.Balance.ToString();
                                    #region
                                    if (string.IsNullOrEmpty(cardList[m].imgUrl))
                                    {
                                        cardList[m].imgUrl = "../image/lpk.jpg";
                                    }
                                    #endregion
                                }
                                else
                                {
                                    // Removal is by card id, so RemoveAll drops every entry with
                                    // that id, duplicates included.
                                    removeList.Add(info.CardId);
                                }
                            }
                        }
                        if (removeList.Count > 0)
                        {
                            cardList.RemoveAll(o => removeList.Contains(o.cardID));
                            
                            removeList = null;
                            // 下列ID重新序列化，否则会造成显示界面有问题
                            if (cardList.Count > 0)
                            {
                                // Renumbers from 1 with a "0" prefix for the first nine: index 8
                                // gives "09" and index 9 gives "10". For types 0 and 4 this is the
                                // only place the id field is set.
                                string id = "0";
                                for (int m = 0; m < cardList.Count; m++)
                                {
                                    cardList[m].id = (m < 9 ? id : string.Empty) + (m + 1).ToString();
                                }
                            }
                        }
                    }

                    #region 數據去重

                    // Keeps the first entry for each cardID. The inner loop runs backward so
                    // RemoveAt never shifts an index it has yet to check. For example, ids
                    // [5,7,5,5] become [5,7].
                    for (int m = 0; m < cardList.Count; m++)
                    {
                        for (int n = cardList.Count - 1; n > m; n--)
                        {
                            if (cardList[n].cardID == cardList[m].cardID)
                            {
                                cardList.RemoveAt(n);
                            }
                        }
                    }

                    #endregion

                    #region 不允许出现自己的卡
                    // iscz 1 removes the member's own card. This runs after de-duplication, so at
                    // most one entry can carry vipId.
                    if (conditon.iscz == 1)
                    {
                        for (int m = 0; m < cardList.Count; m++)
                        {
                            if (cardList[m].cardID == vipId)
                            {
                                cardList.RemoveAt(m);
                            }
                        }
                    }
                    #endregion
                }
                #endregion
            }
            catch (Exception E)
            {
                // Same handling as an open failure, including the return, so data is not assigned.
                // The finally block still closes the connection.
                errMsg = "微信服务处理出错";
                if (E is EVVONEX.Pub.MyDbException)
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errMsg;
                    strErr = errMsg + " " + E.Message;
                }
                else
                {
                    AppInterfaceData.apiStatus = 1;
                    AppInterfaceData.info = errMsg;
                    strErr = errMsg + " " + E.Message + " " + cmd.CommandText;
                }
                CrmPubUtils.WriteErrorLog("WeChatGetGiftCardAccount:unionid=" + AppHtml5InterfaceData.unionid
                    + ",time=" + DateTime.Now.ToLongTimeString() + "\r\n" + strErr + "\r\n");
                return;
            }
            finally
            {
                // Runs on every path out of the try, including the early return after the member
                // lookup.
                conn.Close();
            }
            #region 接口的数据返回
            // errMsg here can only come from the TELVOTIX calls. It marks the response as failed,
            // but the card list is still attached.
            if (errMsg.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = errMsg;
            }
            AppInterfaceData.data = cardList;
            #endregion
        }
        #endregion

        private static string AddDbParameter(System.Data.Common.DbConnection conn, System.Data.Common.DbCommand cmd, string name, object value)
        {
            bool isMySql = BravaLia.Pub.DbUtils.GetDbSystemName(conn) == "MYSQL";
            System.Data.Common.DbParameter parameter = cmd.CreateParameter();
            parameter.ParameterName = isMySql ? "@" + name : name;
            parameter.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(parameter);
            return (isMySql ? "@" : ":") + name;
        }

    }    

}
