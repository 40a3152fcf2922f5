/*
 * Loads the payment settings for one payment id from the CRMDB table WX_FKFSITEM, where each row
 * holds one setting as a NAME and VALUE pair. GetPayBaseInfo reads the matching rows and, for each
 * row, writes the converted VALUE into the public instance property of PayBaseInfo whose name
 * equals NAME, ignoring case. ChangeType turns the stored text into that property's type. Rows
 * flagged APPBJ = 1 are also gathered into a name-sorted dictionary, which becomes AppPram once
 * the reader has finished.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Text;
using BravaLia.Crm.AppServer;
using BravaLia.Pub;
using PaymentLib;
using EVVONEX.Pub;

namespace BravaLia.Crm.WeChatPay
{
    public class PaymentManager
    {

        /// <summary>
        /// Returns null for an empty BankId, and when the read fails (the failure is logged). It
        /// returns a PayBaseInfo even when no rows match.
        /// </summary>
        public PayBaseInfo GetPayBaseInfo(string BankId, string m_authId)
        {
            if (string.IsNullOrEmpty(BankId))
                return null;

            PayBaseInfo payParm = null;
            var dbConn = DbConnManager.GetDbConnection("CRMDB");
            DbCommand dbCmd = dbConn.CreateCommand();
            DbDataReader dbReader = null;
            StringBuilder _sql = new StringBuilder();
            try
            {
                try
                {
                    dbConn.Open();
                }
                catch (Exception ex)
                {
                    // A connection failure propagates as MyDbException, unlike query and
                    // conversion errors below, which are logged and give null.
                    throw new MyDbException(ex.Message, true);
                }
                try
                {
                    // The result object exists before any row is read, so each row can set its
                    // property as it arrives; rows whose NAME matches no property change nothing
                    // here.
                    payParm = new PayBaseInfo();
                    // SortedDictionary.Add throws on a repeated key, so two APPBJ = 1 rows with
                    // the same NAME end in the catch below, and the method returns null.
                    var appParm_tmp = new SortedDictionary<string, string>();
                    string prop_nm = string.Empty;  //属性名
                    string prop_v = string.Empty;  //属性值
                    int appbj = 0;  //APP参数标记
                    System.Reflection.PropertyInfo[] pis = typeof(PayBaseInfo).GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                    dbCmd.Parameters.Clear();
                    _sql.Length = 0;
                    // long.Parse lets only a number into the SQL text. A non-numeric BankId throws
                    // FormatException, which is logged below and gives null.
                    _sql.Append(" SELECT ID,NAME,TITLE,VALUE,APPBJ,JMBJ FROM WX_FKFSITEM WHERE ID=").Append(long.Parse(BankId));
                    dbCmd.CommandText = _sql.ToString();
                    CrmPubUtils.WriteDataSQLLog("time=" + DateTime.Now.ToLongTimeString() + "\r\n SQL=" + dbCmd.CommandText + "\r\n");
                    dbReader = dbCmd.ExecuteReader();
                    while (dbReader.Read())
                    {
                        prop_nm = DbUtils.GetString(dbReader, 1);
                        prop_v = DbUtils.GetString(dbReader, 3, CrmAppServerPlatform.Config.DbCharSetIsNotChinese, 200);
                        appbj = DbUtils.GetInt(dbReader, 4);
                        if (appbj == 1)
                        {
                            appParm_tmp.Add(prop_nm, prop_v);
                        }

                        // Several rows with the same NAME each set the property again, so the last
                        // row read decides its value.
                        foreach (PropertyInfo pi in pis)
                        {
                            if (pi.Name.ToUpper() == prop_nm.ToString().ToUpper())
                            {
                                // A VALUE that cannot be converted throws here; the catch logs it,
                                // and null is returned instead of a partly filled object.
                                object value = ChangeType(prop_v, pi.PropertyType);
                                pi.SetValue(payParm, value, null);
                            }
                        }
                    }
                    dbReader.Close();
                    // Reached only when every row was read; after an error null is returned.
                    payParm.AppPram = appParm_tmp;
                }
                catch (Exception ex)
                {
                    BravaLia.Crm.AppServer.Log_Error.Error("获取支付参数", "GetPayBaseInfo", new object[] { BankId, ex.ToString() });
                    payParm = null;
                }
            }
            finally
            {
                // Runs on every path, including after Open has thrown, so the connection is closed
                // whether the method returns or throws.
                dbConn.Close();
            }
            return payParm;
        }

        #region 类型转换通用方法
        /// <summary>
        /// 类型转换通用方法
        /// </summary>
        /// <param name="value">需要转换的值</param>
        /// <param name="t">转换的类型，type</param>
        /// <returns></returns>
        private object ChangeType(object value, Type t)
        {
            // Empty text gives the type's default for DateTime (MinValue), int (0) and bool
            // (false). Any other type falls through to the branches below with the empty text,
            // e.g. a string property gets "".
            if (string.IsNullOrEmpty(value.ToString()))
            {
                if (t == typeof(System.DateTime))
                {
                    return System.DateTime.MinValue;
                }
                if (t == typeof(int))
                {
                    return 0;
                }
                if (t == typeof(bool))
                {
                    return false;
                }
            }
            // Enum properties are parsed with Enum.Parse, which accepts a member name or numeric
            // text and is case-sensitive. Encoding properties are looked up by name, e.g. "utf-8"
            // gives Encoding.UTF8.
            if (t.BaseType == typeof(Enum))
            {
                return Enum.Parse(t, value.ToString());
            }
            else if (t == typeof(Encoding))
            {
                return Encoding.GetEncoding(value.ToString());
            }
            else
            {
                // All other types use Convert.ChangeType with the current culture, e.g. "12" to
                // int gives 12, while "abc" to int throws FormatException.
                object t1 = Convert.ChangeType(value, t);
                return t1;
            }
        }
        #endregion

    }
}
