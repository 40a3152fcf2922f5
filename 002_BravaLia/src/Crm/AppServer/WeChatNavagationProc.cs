/*
 * Builds the WeChat navigation page data from the CRMDB database for the H5 front end. Each of the
 * three static methods opens its own connection, reuses one command, one reader and one
 * StringBuilder for a chain of SELECTs, fills a reply object and stores it in
 * AppInterfaceData.data. Inside the inner try, an exception is logged and turned into apiStatus 1
 * with a fixed message, and the connection is closed in finally. WeChatGetNavigation reads the
 * navigation definition and its sliders, entries and recommended blocks, WeChatGetNavDetail lists
 * the goods marked for display, and WeChatGetNavSwapImg reads a store's sliders and blocks and
 * falls back to the base definition for any section the store leaves empty.
 */
using EVVONEX.Pub;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Configuration;
using BravaLia.Pub;

namespace BravaLia.Crm.AppServer
{
    //微信导航页
    public class WeChatNavagationProc
    {
        /// <summary>
        /// Fills a WeChatGetNavagationBack for one page type and public account. The definition ID
        /// is read first, and every later query filters on it. On the home page the member is
        /// looked up first, and only for type 0 are the block images loaded and the open-card
        /// promotion checked. The bill and wallet links are added on every successful path.
        /// </summary>
        public static void WeChatGetNavigation(out CrmAppInterface AppInterfaceData, WeChatGetNavagation submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            string ls_errorMessage = string.Empty;
            // Created before any database work so the error paths always have an object to mark.
            // On the member-lookup path it is replaced by the object FindVipBaseInformation
            // returns, so values set here do not carry over there.
            AppInterfaceData = new CrmAppInterface();
            WeChatGetNavagationBack back = new WeChatGetNavagationBack();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DateTime startTime = System.DateTime.Now;
            string exMessage = string.Empty;

            // Drives three branches: it filters the definition table by LX, a value of 1 triggers
            // the member lookup, and a value of 0 loads the block images and the promotion flag.
            int homeType = submitData.homeType; 
          
            DbConnection oraConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand oraComm = oraConn.CreateCommand();
            DbDataReader oraReader = null;
            StringBuilder selectSQL = new StringBuilder(); 
            try
            {
                // A failed open is rethrown as MyDbException from outside the inner try, so the
                // catch below does not handle it. The finally still closes the connection and the
                // exception leaves the method.
                try { oraConn.Open(); }
                catch (System.Exception e) { throw new MyDbException(e.Message, true); }

                try
                {
                    // The lists are created before any query, so a page with no rows is returned
                    // with empty lists rather than nulls.
                    if (back.sliders == null)
                        back.sliders = new List<WeChatNavSliders>();
                    if (back.navigations == null)
                        back.navigations = new List<WeChatNavItems>();
                    if (back.publicitys == null)
                        back.publicitys = new List<WeChatNavPublicitys>();

                    int publicId = AppHtml5InterfaceData.publicid;
                    int vipId = 0;
                    // The member is looked up only on the home page with an openid. Otherwise
                    // vipId stays 0 (no member known), so the card-opening promotion below is shown.
                    if (homeType == 1 && !string.IsNullOrEmpty(AppHtml5InterfaceData.openid))
                    {
                        WeChatMemberCardInfo data = null;
                        // When the lookup reports apiStatus above 0, the method returns at once
                        // with the lookup's status. The finally block still closes the connection,
                        // but no navigation data is attached to the reply.
                        PromProc.FindVipBaseInformation(out AppInterfaceData, out data, AppHtml5InterfaceData, oraComm);
                        if (AppInterfaceData.apiStatus > 0)
                            return;
                        vipId = data.vipId;
                    }
                    // The current time comes from the database server, not the local clock, and is
                    // passed to the open-card rule lookup below.
                    DateTime currTime = DbUtils.GetDbServerTime(oraComm);
                    int currDay = CrmPubUtils.ConvertDateTimeInt(currTime);
                    
                    //导航定义页
                    selectSQL.Length = 0;
                    // Only enabled rows (BJ_TY=0) of the requested type and public account are
                    // selected. The page type and account ID are appended straight into the SQL
                    // text.
                    selectSQL.Append(" select ID,NAME from WX_NAVIGATIONDEF where BJ_TY=0 and LX=").Append(homeType);   //LX=1 首页 LX=2微信个人中心 LX=0所有
                    selectSQL.Append(" and PUBLICID=").Append(AppHtml5InterfaceData.publicid);
                    oraComm.CommandText = selectSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oraComm.CommandText + "\r\n");
                    oraReader = oraComm.ExecuteReader();
                    // Only the first matching row is used. If none matches, back.id keeps the
                    // value the reply object was created with, and the queries that follow filter
                    // on that value.
                    if (oraReader.Read())
                    {
                        back.id = DbUtils.GetInt(oraReader,0);   //导航定义ID
                    }
                    // The reader has to be closed before the shared command can run the next
                    // query.
                    oraReader.Close();

                    //目录滚动图片
                    oraComm.Parameters.Clear();
                    // Setting Length to 0 empties the builder so it can be reused for the next
                    // statement.
                    selectSQL.Length = 0;
                    selectSQL.Append(" select TURNID,INX,IMG,URL from WX_NAVIGATIONDEFITEM where ID=").Append(back.id);
                    selectSQL.Append(" order by INX");   
                    oraComm.CommandText = selectSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oraComm.CommandText + "\r\n");
                    oraReader = oraComm.ExecuteReader();
                    while (oraReader.Read())
                    {
                        WeChatNavSliders sliders = new  WeChatNavSliders();
                        back.sliders.Add(sliders);
                        // The IMG column goes through ImageMakeBuildWildeUrl, while URL is stored
                        // as read. TURNID and INX are selected but serve only to order the rows.
                        sliders.picUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(oraReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                        sliders.href = DbUtils.GetString(oraReader,3,CrmAppServerPlatform.Config.DbCharSetIsNotChinese,200);
                    }
                    oraReader.Close();


                    //目录二级标题
                     oraComm.Parameters.Clear();
                    selectSQL.Length = 0;
                    selectSQL.Append(" select NAVIID,INX,NAME,VIEWNAME,IMG,URL from WX_NAVIGATIONDEF_DETAIL where ID=").Append(back.id);
                    selectSQL.Append(" order by INX");   
                    oraComm.CommandText = selectSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oraComm.CommandText + "\r\n");
                    oraReader = oraComm.ExecuteReader();
                    while (oraReader.Read())
                    {
                        WeChatNavItems navigation = new WeChatNavItems();
                        back.navigations.Add(navigation);
                        // NAME becomes the label and VIEWNAME is not read. Unlike the sliders and
                        // blocks, the IMG value here is used as stored, without
                        // ImageMakeBuildWildeUrl.
                        navigation.name = DbUtils.GetString(oraReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        navigation.picUrl = DbUtils.GetString(oraReader,4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        navigation.href = DbUtils.GetString(oraReader, 5, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    }
                    oraReader.Close();

                    //图文推荐
                    oraComm.Parameters.Clear();
                    selectSQL.Length = 0;
                    selectSQL.Append(" select SHOWID,INX,SHOWNAME,IMG,URL from WX_NAVIGATIONDEF_SHOW where ID=").Append(back.id);
                    selectSQL.Append(" order by INX");  
                    oraComm.CommandText = selectSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oraComm.CommandText + "\r\n");
                    oraReader = oraComm.ExecuteReader();
                    while (oraReader.Read())
                    {
                        WeChatNavPublicitys publicityItems = new WeChatNavPublicitys();
                        back.publicitys.Add(publicityItems);
                        // SHOWID is kept on each block because the image query for type 0 filters
                        // on it.
                        publicityItems.showId = DbUtils.GetInt(oraReader,0);
                        publicityItems.name = DbUtils.GetString(oraReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        publicityItems.picUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(oraReader,3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100));
                        publicityItems.href = DbUtils.GetString(oraReader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    }
                    oraReader.Close();
                    // Counts image rows for one block at a time. For example, a block with 3 image
                    // rows gets count 3, and the counter is reset to 0 before the next block,
                    // which might get 2.
                    int count = 0;

                    //图文推荐图片信息
                    if (homeType == 0)
                    {
                        if (back.publicitys != null)
                        {
                            // Runs one extra query per block, so N recommended blocks cost N more
                            // round trips on the same command.
                            for (int inx = 0; inx < back.publicitys.Count; inx++)
                            {
                                if (back.publicitys[inx].publicitysDetail == null)
                                    back.publicitys[inx].publicitysDetail = new List<WeChatNavPublicitysDetal>();

                                selectSQL.Length = 0;
                                selectSQL.Append(" select SHOWID,INX,IMG,URL from WX_NAVIGATIONDEF_SHOWITEM where ID=").Append(back.id);
                                selectSQL.Append(" and SHOWID=").Append(back.publicitys[inx].showId);
                                selectSQL.Append(" order by INX");
                                oraComm.CommandText = selectSQL.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oraComm.CommandText + "\r\n");
                                oraReader = oraComm.ExecuteReader();
                                while (oraReader.Read())
                                {
                                    WeChatNavPublicitysDetal publicityDetail = new  WeChatNavPublicitysDetal();
                                    back.publicitys[inx].publicitysDetail.Add(publicityDetail);
                                    publicityDetail.showId = DbUtils.GetInt(oraReader, 0);
                                    publicityDetail.inx = DbUtils.GetInt(oraReader, 1);
                                    publicityDetail.picUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(oraReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                                    publicityDetail.href = DbUtils.GetString(oraReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                    count++;
                                }

                                oraReader.Close();
                                back.publicitys[inx].count = count;
                                count = 0;
                            }
                        }

                        //微信会员卡活动，根据获取的会员信息
                        back.isProm = 0;
                        int  openCardType = CrmPubUtils.GetOpenCardType(oraComm, publicId);
                        string promRuleName = string.Empty;
                        WeiXinOpenCardRuleBill billHead = null;
                        WeiXinOpenCardRuleBillItem billItem = null;
                        // The call returns true when an open-card rule matches the card type, the
                        // database time and the public account. The bill head and item it returns
                        // are not used further here.
                        bool ret = PromRuleSearcher.LookupPromOpenCardRule(out billHead,out billItem, oraComm, 1, openCardType, currTime, AppHtml5InterfaceData.publicid, 0, AppHtml5InterfaceData.m_authId);
                        if (ret)
                        {
                            // The flag is set only when no member ID was found, that is, when
                            // vipId is still 0.
                            if (vipId <= 0)
                            {
                                back.isProm = 1;
                            }
                        }
                    }

                    //我的账单和我的钱包
                    back.myBill = new WeChatNavItems() { name = "我的账单", href = String.Empty };
                    back.myWallet = new WeChatNavItems() {name = "我的钱包", href = String.Empty};

                    // AppSettings returns null for a missing key, so the href is replaced only
                    // when MyBillUrl is configured.
                    if (ConfigurationManager.AppSettings["MyBillUrl"] != null)
                    {
                        string url = ConfigurationManager.AppSettings["MyBillUrl"].ToString();
                        back.myBill.href = url;
                    }

                    if (ConfigurationManager.AppSettings["MyWalletUrl"] != null)
                    {
                        string url = ConfigurationManager.AppSettings["MyWalletUrl"].ToString();
                        back.myWallet.href = url;
                    }
                }
                catch (Exception e)
                {
                    // Any failure inside the inner try, including one thrown while a reader is
                    // open, lands here. The method then returns status 1 with this fixed message
                    // instead of throwing.
                    ls_errorMessage = "微信服务处理出错";

                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ls_errorMessage;
                        exMessage = ls_errorMessage + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ls_errorMessage;
                        // For errors that are not database errors, the text of the last command is
                        // added to the log so the failing SQL can be seen.
                        exMessage = ls_errorMessage + " " + e.Message + " " + oraComm.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetNavigation:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + exMessage + "\r\n");
                }
            }
            finally
            {
                // Closes the connection on every exit: normal completion, a handled error, the
                // early return after the member lookup, or an escaping open failure.
                oraConn.Close();
            }

            // Re-marks the reply after the connection is closed. Data is still attached below, so
            // a caller can receive lists that were partly filled before the failure.
            if (ls_errorMessage.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = ls_errorMessage;
            }
            AppInterfaceData.data = back;
        }

        //获取导航详情信息
        public static void WeChatGetNavDetail(out CrmAppInterface AppInterfaceData, WeChatGetNavDetail submitData, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Returns every goods row of WX_SP with BJ_SHOW=1, ordered by INX, with no paging or
            // store filter. The homeType read below does not affect the query.
            string ls_errorMessage = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            WeChatGetNavDetailBack back = new WeChatGetNavDetailBack();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DateTime startTime = System.DateTime.Now;
            string exMessage = string.Empty;

            int homeType = submitData.homeType; 

            DbConnection oraConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand oraComm = oraConn.CreateCommand();
            DbDataReader oraReader = null;
            StringBuilder selectSQL = new StringBuilder(); 
            try
            {
                try { oraConn.Open(); }
                catch (System.Exception e) { throw new MyDbException(e.Message, true); }

                try
                {
                    if (back.details == null)
                        back.details = new List<WeChatNavDetails>();

                    selectSQL.Length = 0;
                    // Column positions are fixed by this select list, as follows: 0 SPDM, 1 SPJC
                    // (aliased SPMC), 2 SPJG, 3 WX_MDID, 4 LOGO, 5 SPID. The reads below depend on
                    // that order.
                    selectSQL.Append(" select SPDM,SPJC SPMC,SPJG,WX_MDID,LOGO,SPID from WX_SP where BJ_SHOW=1");  
                    selectSQL.Append(" order by INX");              
                    oraComm.CommandText = selectSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oraComm.CommandText + "\r\n");
                    oraReader = oraComm.ExecuteReader();
                    while (oraReader.Read())
                    {
                        WeChatNavDetails detail = new WeChatNavDetails();
                        back.details.Add(detail);
                        detail.name = DbUtils.GetString(oraReader,1, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        // The price column is read as a string, so it reaches the client as the
                        // text the reader returns, with no numeric formatting.
                        detail.price = DbUtils.GetString(oraReader,2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        // The LOGO column goes through ImageMakeBuildWildeUrl. The SPID column
                        // becomes the item id.
                        detail.icon = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(oraReader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                        detail.id = DbUtils.GetInt(oraReader, 5);
                    }
                    oraReader.Close();
                }
                catch (Exception e)
                {
                    ls_errorMessage = "微信服务处理出错";

                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ls_errorMessage;
                        exMessage = ls_errorMessage + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ls_errorMessage;
                        exMessage = ls_errorMessage + " " + e.Message + " " + oraComm.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetNavDetail:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + exMessage + "\r\n");
                }
            }
            finally
            {
                oraConn.Close();
            }

            if (ls_errorMessage.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = ls_errorMessage;
            }
            AppInterfaceData.data = back;
        }


        //获取导航轮播图片
        public static void WeChatGetNavSwapImg(out CrmAppInterface AppInterfaceData, WeChatNavSwapCon condition, AppHtml5Interface AppHtml5InterfaceData)
        {
            // Reads the sliders and recommended blocks of navigation definition id for store
            // storeId. If the store has no slider rows, the base definition's sliders are used
            // instead, and the same is done separately for the blocks. The WeChatNavSwapImg in
            // data is the object returned, and back is not used.
            string ls_errorMessage = string.Empty;
            AppInterfaceData = new CrmAppInterface();
            WeChatGetNavDetailBack back = new WeChatGetNavDetailBack();
            AppInterfaceData.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            DateTime startTime = System.DateTime.Now;
            string exMessage = string.Empty;
            WeChatNavSwapImg data = new WeChatNavSwapImg();

            DbConnection oraConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand oraComm = oraConn.CreateCommand();
            DbDataReader oraReader = null;
            StringBuilder selectSQL = new StringBuilder(); 
            try
            {
                try { oraConn.Open(); }
                catch (System.Exception e) { throw new MyDbException(e.Message, true); }

                try
                {
                    int id = condition.id;
                    int storeId = condition.storeId;

                    if (data.sliders == null)
                        data.sliders = new List<WeChatNavSliders>();

                    if (data.publicitys == null)
                        data.publicitys = new List<WeChatNavPublicitys>();

                    //目录滚动图片
                    selectSQL.Length = 0;
                    oraComm.Parameters.Clear();
                    // These are store-level sliders, matched on both the definition ID and the
                    // store ID (MDID).
                    selectSQL.Append(" select TURNID,INX,IMG,URL from WX_NAVTURNITEM");
                    selectSQL.Append(" where ID=").Append(id);
                    selectSQL.Append(" and MDID=").Append(storeId);
                    selectSQL.Append(" order by INX");
                    oraComm.CommandText = selectSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oraComm.CommandText + "\r\n");
                    oraReader = oraComm.ExecuteReader();
                    while (oraReader.Read())
                    {
                        WeChatNavSliders sliders = new WeChatNavSliders();
                        data.sliders.Add(sliders);
                        sliders.picUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(oraReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                        sliders.href = DbUtils.GetString(oraReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    }
                    oraReader.Close();
                    //如果门店没有定义轮播则读取基础信息定义
                    if (data.sliders.Count <= 0)
                    {
                        oraComm.Parameters.Clear();
                        selectSQL.Length = 0;
                        selectSQL.Append(" select TURNID,INX,IMG,URL from WX_NAVIGATIONDEFITEM where ID=").Append(id);
                        selectSQL.Append(" order by INX");
                        oraComm.CommandText = selectSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oraComm.CommandText + "\r\n");
                        oraReader = oraComm.ExecuteReader();
                        while (oraReader.Read())
                        {
                            WeChatNavSliders sliders = new WeChatNavSliders();
                            data.sliders.Add(sliders);
                            sliders.picUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(oraReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                            sliders.href = DbUtils.GetString(oraReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        }
                        oraReader.Close();
                    }

                    //图文推荐
                    oraComm.Parameters.Clear();
                    selectSQL.Length = 0;
                    // The store's own recommended blocks are matched on definition ID and store
                    // ID, in the same column layout as the base WX_NAVIGATIONDEF_SHOW table.
                    selectSQL.Append(" select SHOWID,INX,SHOWNAME,IMG,URL from WX_NAVTURN_SHOW");
                    selectSQL.Append(" where ID=").Append(id);
                    selectSQL.Append(" and MDID=").Append(storeId);
                    selectSQL.Append(" order by INX");
                    oraComm.CommandText = selectSQL.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oraComm.CommandText + "\r\n");
                    oraReader = oraComm.ExecuteReader();
                    while (oraReader.Read())
                    {
                        WeChatNavPublicitys publicitys = new WeChatNavPublicitys();
                        data.publicitys.Add(publicitys);
                        publicitys.showId = DbUtils.GetInt(oraReader, 0);
                        publicitys.name = DbUtils.GetString(oraReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                        publicitys.picUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(oraReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100));
                        publicitys.href = DbUtils.GetString(oraReader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                    }
                    oraReader.Close();
                    int count = 0;
                    if (data.publicitys != null)
                    {
                        // Images for each store block are filtered on ID, MDID and SHOWID. When
                        // the store has no blocks this loop runs zero times.
                        for (int inx = 0; inx < data.publicitys.Count; inx++)
                        {
                            if (data.publicitys[inx].publicitysDetail == null)
                                data.publicitys[inx].publicitysDetail = new List<WeChatNavPublicitysDetal>();

                            oraComm.Parameters.Clear();
                            selectSQL.Length = 0;
                            selectSQL.Append(" select SHOWID,INX,IMG,URL from WX_NAVTURN_SHOWITEM");
                            selectSQL.Append(" where ID=").Append(id);
                            selectSQL.Append(" and MDID=").Append(storeId);
                            selectSQL.Append(" and SHOWID=").Append(data.publicitys[inx].showId);
                            selectSQL.Append(" order by INX");
                            oraComm.CommandText = selectSQL.ToString();
                            CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oraComm.CommandText + "\r\n");
                            oraReader = oraComm.ExecuteReader();
                            while (oraReader.Read())
                            {
                                WeChatNavPublicitysDetal publicitysDetail = new WeChatNavPublicitysDetal();
                                data.publicitys[inx].publicitysDetail.Add(publicitysDetail);
                                publicitysDetail.showId = DbUtils.GetInt(oraReader, 0);
                                publicitysDetail.inx = DbUtils.GetInt(oraReader, 1);
                                publicitysDetail.picUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(oraReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                                publicitysDetail.href = DbUtils.GetString(oraReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                count++;
                            }

                            oraReader.Close();
                            // This block's image count is stored, and the counter is then reset to
                            // 0 for the next block.
                            data.publicitys[inx].count = count;
                            count = 0;
                        }
                    }
                    //如果门店没有定义图片则读取基础信息定义
                    if (data.publicitys.Count <= 0)
                    {
                        selectSQL.Length = 0;
                        selectSQL.Append(" select SHOWID,INX,SHOWNAME,IMG,URL from WX_NAVIGATIONDEF_SHOW where ID=").Append(id);
                        selectSQL.Append(" order by INX");
                        oraComm.CommandText = selectSQL.ToString();
                        CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oraComm.CommandText + "\r\n");
                        oraReader = oraComm.ExecuteReader();
                        while (oraReader.Read())
                        {
                            WeChatNavPublicitys publicitys = new WeChatNavPublicitys();
                            data.publicitys.Add(publicitys);
                            publicitys.showId = DbUtils.GetInt(oraReader, 0);
                            publicitys.name = DbUtils.GetString(oraReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100);
                            publicitys.picUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(oraReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 100));
                            publicitys.href = DbUtils.GetString(oraReader, 4, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        }
                        oraReader.Close();
                        // A separate counter for the fallback blocks, used the same way as count
                        // above: it is set per block and reset after each one.
                        int detailCount = 0;
                        if (data.publicitys != null)
                        {
                            for (int inx = 0; inx < data.publicitys.Count; inx++)
                            {
                                if (data.publicitys[inx].publicitysDetail == null)
                                    data.publicitys[inx].publicitysDetail = new List<WeChatNavPublicitysDetal>();

                                selectSQL.Length = 0;
                                selectSQL.Append(" select SHOWID,INX,IMG,URL from WX_NAVIGATIONDEF_SHOWITEM where ID=").Append(id);
                                selectSQL.Append(" and SHOWID=").Append(data.publicitys[inx].showId);
                                selectSQL.Append(" order by INX");
                                oraComm.CommandText = selectSQL.ToString();
                                CrmPubUtils.WriteDataSQLLog("time=" + System.DateTime.Now.ToLongTimeString() + "\r\n SQL=" + oraComm.CommandText + "\r\n");
                                oraReader = oraComm.ExecuteReader();
                                while (oraReader.Read())
                                {
                                    WeChatNavPublicitysDetal publicitysDetail = new WeChatNavPublicitysDetal();
                                    data.publicitys[inx].publicitysDetail.Add(publicitysDetail);
                                    publicitysDetail.showId = DbUtils.GetInt(oraReader, 0);
                                    publicitysDetail.inx = DbUtils.GetInt(oraReader, 1);
                                    publicitysDetail.picUrl = CrmPubUtils.ImageMakeBuildWildeUrl(DbUtils.GetString(oraReader, 2, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200));
                                    publicitysDetail.href = DbUtils.GetString(oraReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                                    detailCount++;
                                }

                                oraReader.Close();
                                data.publicitys[inx].count = detailCount;
                                detailCount = 0;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    ls_errorMessage = "微信服务处理出错";

                    if (e is MyDbException)
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ls_errorMessage;
                        exMessage = ls_errorMessage + " " + e.Message;
                    }
                    else
                    {
                        AppInterfaceData.apiStatus = 1;
                        AppInterfaceData.info = ls_errorMessage;
                        exMessage = ls_errorMessage + " " + e.Message + " " + oraComm.CommandText;
                    }
                    CrmPubUtils.WriteErrorLog("WeChatGetNavSwapImg:unionid=" + AppHtml5InterfaceData.unionid + ",time=" + System.DateTime.Now.ToLongTimeString() + "\r\n" + exMessage + "\r\n");
                }
            }
            finally
            {
                oraConn.Close();
            }

            if (ls_errorMessage.Length > 0)
            {
                AppInterfaceData.apiStatus = 1;
                AppInterfaceData.info = ls_errorMessage;
            }
            // The data object is attached even when the catch has set status 1, so the client may
            // get lists that were partly filled.
            AppInterfaceData.data = data;
        }
    
    }
}
