/*
 * Loads a promotion bill from the CRMDB database by bill id and caches it in memory, so later
 * calls with the same authorization id can reuse it. GetRuleBill scans the cached list under a
 * lock. On a miss it calls CreateRuleBill, which runs several queries on one connection and one
 * command: the bill header, its dated rows, its stores, the rule the header points to, that rule's
 * gift groups and the values for each gift group. A loaded bill is stamped with the caller's
 * authorization id before it is cached. Query failures reach the caller as MyDbException.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System;
using BravaLia.Crm.AppServer;
namespace BravaLia.Crm.AppRule
{
   public class AppPromRuleBillPool
    {
       /// <summary>
       /// Cached bills shared by every caller of this pool instance. The list itself serves as the
       /// lock object, and entries are added or removed only inside GetRuleBill, so nothing here
       /// expires them.
       /// </summary>
       private List<AppPromBill> billList = new List<AppPromBill>();
       /// <summary>
       /// An entry is reused only when its authorization id, rule id and bill id all match. For
       /// example, with a cached entry of auth "A", rule 5, bill 10 and PromId 0, the call (11, 5,
       /// 0, "A") removes that entry and loads bill 11. The call (11, 5, 3, "A") keeps the entry
       /// and adds bill 11 beside it.
       /// </summary>
       public AppPromBill GetRuleBill(int billId, int ruleId, int promId,string m_authId)
       {
           // The lock stays held while CreateRuleBill queries the database, so concurrent callers
           // of this pool wait for that load to finish.
           lock (billList)
           {
               for (int i = 0; i < billList.Count; i++)
               {
                   if (billList[i].m_authId == m_authId)
                   {
                       AppPromBill info = billList[i];
                       if (info.RuleId == ruleId)
                       {
                           if (info.BillId == billId)
                               return info;
                           // A same-rule entry for another bill is discarded when the PromId
                           // argument matches its PromId. Entries loaded by this pool start with
                           // PromId 0, so a caller passing 0 replaces them.
                           if (info.PromId == promId)
                           {
                               // Removing by index inside the loop works here only because the
                               // loop ends right after, so entries past this one are not checked.
                               billList.RemoveAt(i);
                               break;
                           }
                       }
                   }
               }
               // The promId and ruleId arguments are not passed to the loader. The new entry's
               // RuleId is whatever the bill header in the database holds.
               AppPromBill newInfo = CreateRuleBill(billId,m_authId);
               // A bill with no header row is not cached, so the next call for it queries the
               // database again.
               if (newInfo != null)
               {
                   newInfo.m_authId = m_authId;
                   billList.Add(newInfo);
               }
               return newInfo;
           }
       }


       /// <summary>
       /// Builds the bill with a fixed sequence of queries on a single connection and a single
       /// command. The reader from each query is closed before the command runs again. Returns null
       /// when the header row is missing, and in every case the finally block closes the
       /// connection.
       /// </summary>
       private AppPromBill CreateRuleBill(int billId,string m_authId)
       {
           AppPromBill returnPromInfo = null;
           DbConnection dbConn = DbConnManager.GetDbConnection("CRMDB");
           DbCommand dbCmd = dbConn.CreateCommand();
           StringBuilder sqlBuilder = new StringBuilder();
           try
           {
               try
               {
                   // An open failure is wrapped with the flag true and no SQL text. This keeps it
                   // apart from query failures, which the catch below wraps together with the
                   // failing command text.
                   dbConn.Open();
               }
               catch (Exception e)
               {
                   throw new EVVONEX.Pub.MyDbException(e.Message, true);
               }
               try
               {
                   #region   //查询主单资料

                   // Reads the bill header. Only the first row is read, and its GZID column
                   // becomes RuleId, which drives the rule and gift-group queries further down.
                   sqlBuilder.Append("select KSRQ,JSRQ,GZID,LJYXQ,DJLX from MOBILE_LPFFGZDYD where JLBH = ")
                       .Append(billId);

                   dbCmd.CommandText = sqlBuilder.ToString();
                   // Each statement is logged with the current time before it executes, so the log
                   // shows the statement that was running when a failure occurred.
                   CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                   DbDataReader dbReader = dbCmd.ExecuteReader();
                   if (dbReader.Read())
                   {
                       returnPromInfo = new AppPromBill();

                       returnPromInfo.BillId = billId;
                       returnPromInfo.BeginTime = BravaLia.Pub.DbUtils.GetDateTime(dbReader, 0);
                       returnPromInfo.EndTime = BravaLia.Pub.DbUtils.GetDateTime(dbReader, 1);
                       returnPromInfo.RuleId = BravaLia.Pub.DbUtils.GetInt(dbReader, 2);
                       // PromId is set to 0 on every load, and GetRuleBill compares against this
                       // value when it decides whether to replace an entry.
                       returnPromInfo.PromId = 0;
                       returnPromInfo.PrizeValidDate = BravaLia.Pub.DbUtils.GetDateTime(dbReader, 3);
                       returnPromInfo.BillType = BravaLia.Pub.DbUtils.GetInt(dbReader, 4);
                   }
                   dbReader.Close();
                   // Leaving here still passes through the finally block, so the connection is
                   // closed without a bill being built.
                   if (returnPromInfo == null)
                       return null;

                   #endregion

                   #region   //查询旬

                   // Setting Length to 0 empties the shared builder so the next statement does not
                   // get appended onto the previous one.
                   sqlBuilder.Length = 0;
                   sqlBuilder.Append("select RQ,XZSL,WXTS from MOBILE_LPFFGZDYDITEM where JLBH = ")
                       .Append(billId);

                   dbCmd.CommandText = sqlBuilder.ToString();
                   CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                   dbReader = dbCmd.ExecuteReader();
                   while (dbReader.Read())
                   {
                       // Items is created only when the first row arrives, so it stays null for a
                       // bill with no dated rows. The gift-value query later in this method
                       // depends on that null check.
                       if(returnPromInfo.Items==null)
                           returnPromInfo.Items=new List<AppPromBillItem>();

                       AppPromBillItem info = new AppPromBillItem();
                       returnPromInfo.Items.Add(info);

                       info.PromDate = BravaLia.Pub.DbUtils.GetInt(dbReader, 0);
                       info.LimitNumber = BravaLia.Pub.DbUtils.GetInt(dbReader, 1);
                       info.Note = BravaLia.Pub.DbUtils.GetString(dbReader,2,CrmAppServerPlatform.Config.DbCharSetIsNotChinese,100);
                   }
                   dbReader.Close();

                   #endregion

                   #region   //门店

                   sqlBuilder.Length = 0;
                   sqlBuilder.Append(" select MDID from MOBILE_LPFFGZDYD_MD where JLBH = ")
                            .Append(billId);

                   dbCmd.CommandText = sqlBuilder.ToString();
                   CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                   dbReader = dbCmd.ExecuteReader();
                   while (dbReader.Read())
                   {
                       // StoreItem is likewise left null when the bill has no store rows.
                       if (returnPromInfo.StoreItem == null)
                           returnPromInfo.StoreItem = new List<AppBillStoreItem>();

                       AppBillStoreItem store = new AppBillStoreItem();
                       returnPromInfo.StoreItem.Add(store);

                       store.storeId = BravaLia.Pub.DbUtils.GetInt(dbReader, 0);
                   }

                   dbReader.Close();

                   #endregion

                   #region   //查询规则资料

                   sqlBuilder.Length = 0;
                   // Looks up the rule through the RuleId that was read from the header, not
                   // through the ruleId the caller passed to GetRuleBill.
                   sqlBuilder.Append("select GZID,GZMC,XZCS_HY,XZCS_DAY_HY,XZCS,XZTS_HY,XZTS_DAY_HY,XZTS,JFCLFS,JF,JF_TS,GZJS from MOBILE_LPFFGZ where GZID = ")
                       .Append(returnPromInfo.RuleId);

                   dbCmd.CommandText = sqlBuilder.ToString();
                   CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                   dbReader = dbCmd.ExecuteReader();
                   if (dbReader.Read())
                   {
                       returnPromInfo.RuleName = BravaLia.Pub.DbUtils.GetString(dbReader, 1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 300);
                       returnPromInfo.LimitNumberOfSingleMember = BravaLia.Pub.DbUtils.GetInt(dbReader, 2);
                       returnPromInfo.LimitNumberOfSingleMemberEveryDay = BravaLia.Pub.DbUtils.GetInt(dbReader, 3);
                       returnPromInfo.LimitNumberOfOnePromotion = BravaLia.Pub.DbUtils.GetInt(dbReader, 4);
                       returnPromInfo.NoteOfLimitSingleMember = BravaLia.Pub.DbUtils.GetString(dbReader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                       returnPromInfo.NoteOfLimitSingleMemberEveryDay = BravaLia.Pub.DbUtils.GetString(dbReader, 6, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                       returnPromInfo.NoteOfLimitOnePromotion = BravaLia.Pub.DbUtils.GetString(dbReader, 7, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                       // payCentType, payCent and payCentTitle take columns 8, 9 and 10, that is
                       // JFCLFS, JF and JF_TS in the select list. Reordering the select list means
                       // changing these indexes too.
                       returnPromInfo.payCentType = BravaLia.Pub.DbUtils.GetInt(dbReader, 8);
                       returnPromInfo.payCent = BravaLia.Pub.DbUtils.GetDouble(dbReader, 9);
                       returnPromInfo.payCentTitle = BravaLia.Pub.DbUtils.GetString(dbReader, 10, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                       returnPromInfo.ruleDetail= BravaLia.Pub.DbUtils.GetString(dbReader, 11, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 4000);
                       // jflxid is not read from the database and is set to 0 on every load.
                       returnPromInfo.jflxid = 0;
                   }
                   else
                   {
                       // With no rule row, the bill comes back with its header, dated rows and
                       // stores, but with no rule fields and no gift groups.
                       dbReader.Close();
                       return returnPromInfo;
                   }
                   dbReader.Close();

                   #endregion

                   #region   //加载礼品资料

                   sqlBuilder.Length = 0;
                   sqlBuilder.Append("select a.XH,a.LBID,a.FFZSL,a.WXZY,a.IMG,b.lbmc from MOBILE_LPFFGZ_LP a,MOBILE_LPZDEF_YHQ b  where a.lbid=b.lbid and a.GZID = ")
                       .Append(returnPromInfo.RuleId);
                   // Sorting by XH and then FFZSL, both descending, fixes the order of GiftGroups
                   // for every consumer of the bill.
                   sqlBuilder.Append(" order by XH desc,FFZSL desc");

                   dbCmd.CommandText = sqlBuilder.ToString();
                   CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                   dbReader = dbCmd.ExecuteReader();
                   while (dbReader.Read())
                   {
                       if (returnPromInfo.GiftGroups == null)
                           returnPromInfo.GiftGroups = new List<AppGiftGroup>();

                       AppGiftGroup groupInfo = new AppGiftGroup();
                       returnPromInfo.GiftGroups.Add(groupInfo);

                       groupInfo.Inx = BravaLia.Pub.DbUtils.GetInt(dbReader, 0);
                       groupInfo.GiftGroupId = BravaLia.Pub.DbUtils.GetInt(dbReader, 1);
                       // GiftGroupNumber starts at 0 and is not read from the database.
                       groupInfo.GiftGroupNumber = 0;
                       groupInfo.LimitGiftGroupNumber = BravaLia.Pub.DbUtils.GetInt(dbReader, 2);
                       groupInfo.Note = BravaLia.Pub.DbUtils.GetString(dbReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 400);
                       groupInfo.GiftImg = CrmPubUtils.ImageMakeBuildWildeUrl(BravaLia.Pub.DbUtils.GetString(dbReader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 400));
                       groupInfo.GiftGoupName = BravaLia.Pub.DbUtils.GetString(dbReader, 5);// 礼品组名称
                   }
                   dbReader.Close();

                   // The value query runs only when the bill has at least one dated row, that is
                   // when Items is not null. Whether gift groups exist plays no part in this test.
                   if (returnPromInfo.Items != null)
                   {
                       sqlBuilder.Length = 0;
                       sqlBuilder.Append("select XH,VAL from MOBILE_LPFFGZ_LP_ITEM where GZID = ")
                           .Append(returnPromInfo.RuleId);
                       sqlBuilder.Append(" order by XH desc");

                       dbCmd.CommandText = sqlBuilder.ToString();
                       CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                       dbReader = dbCmd.ExecuteReader();
                       while (dbReader.Read())
                       {
                           int rowIndex = BravaLia.Pub.DbUtils.GetInt(dbReader, 0);
                           int val = BravaLia.Pub.DbUtils.GetInt(dbReader, 1);

                           // Each value row is attached to the first gift group whose Inx equals
                           // the row's XH, and rows with no matching group are dropped. For
                           // example, with groups of Inx 2 and 1, a row with XH 2 and VAL 50 adds
                           // a value of 50 to the Inx 2 group.
                           for (int i = 0; i < returnPromInfo.GiftGroups.Count; i++)
                           {
                               if (returnPromInfo.GiftGroups[i].Inx == rowIndex)
                               {
                                   if (returnPromInfo.GiftGroups[i].ValList == null)
                                   {
                                       returnPromInfo.GiftGroups[i].ValList = new List<AppGiftGroupVal>();
                                   }
                                   AppGiftGroupVal valInfo = new AppGiftGroupVal();
                                   returnPromInfo.GiftGroups[i].ValList.Add(valInfo);
                                   valInfo.Val = val;
                                   break;
                               }
                           }
                       }
                       dbReader.Close();
                   }
                   #endregion
                   return returnPromInfo;
               }
               catch (Exception e)
               {
                   // An exception that is already a MyDbException is thrown again as is. Any other
                   // exception is wrapped together with the command text that was running when it
                   // failed.
                   if (e is EVVONEX.Pub.MyDbException)
                       throw e;
                   throw new EVVONEX.Pub.MyDbException(e.Message, dbCmd.CommandText);
               }
           }
           finally
           {
               // Closes the connection on every exit: a normal return, an early null return, or a
               // thrown exception.
               dbConn.Close();
           }
           return null;
       }
    }
}
