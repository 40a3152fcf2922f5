/*
 * Hands out numbers from named counters kept in CRM_SEQ. GetSeq opens its own connection through
 * DbConnManager, so each number is committed in a transaction independent of the caller's. NextSeq
 * adds count to the row, creating the row on first use, then reads the new value back in the same
 * transaction. The connection is closed on every path.
 */
using System;
using System.Data.Common;
using System.Text;
using BravaLia.Crm.AppServer;
using EVVONEX.Pub;

namespace BravaLia.Pub
{
    /// <summary>
    /// 序号发生器：序号存放在表 CRM_SEQ(SEQNAME, SEQVAL) 中，每个序号名一行。
    /// 用独立的连接和事务取号（不随调用方的事务回滚），取 count 个号时返回其中最大的一个，
    /// 调用方用 返回值 - i（i = 0..count-1）。
    /// </summary>
    public static class SeqGenerator
    {
        public static int GetSeq(string connName, string seqName, int count)
        {
            DbConnection conn = DbConnManager.GetDbConnection(connName);
            // An open failure becomes a MyDbException with true as its second argument; errors
            // from NextSeq already arrive as MyDbException.
            try { conn.Open(); }
            catch (Exception e) { throw new MyDbException(e.Message, true); }
            try
            {
                // 首次使用某序号名时，并发的两个插入只有一个成功，失败的一方重试一次（此时行已存在）。
                for (int attempt = 0; ; attempt++)
                {
                    // The first failure of any kind is swallowed and the call is tried once more.
                    // On the second attempt the exception filter is false, so that failure
                    // propagates.
                    try { return NextSeq(conn, seqName, count); }
                    catch (Exception) when (attempt == 0) { }
                }
            }
            finally
            {
                conn.Close();
            }
        }

        private static int NextSeq(DbConnection conn, string seqName, int count)
        {
            DbCommand cmd = conn.CreateCommand();
            DbTransaction trans = conn.BeginTransaction();
            cmd.Transaction = trans;
            StringBuilder sql = new StringBuilder();
            try
            {
                DbUtils.AddStrInputParameterAndValue(cmd, 64, "SEQNAME", seqName);
                DbUtils.AddIntInputParameterAndValue(cmd, "SEQCOUNT", count);
                // Example: SEQVAL 100 with count 5 becomes 105, and 105 is returned, so the caller
                // uses 105 down to 101. A new name is inserted with SEQVAL 5 and returns 5.
                sql.Append("update CRM_SEQ set SEQVAL = SEQVAL + ").Append(DbUtils.SpellSqlParameter(conn, "SEQCOUNT"));
                sql.Append(" where SEQNAME = ").Append(DbUtils.SpellSqlParameter(conn, "SEQNAME"));
                cmd.CommandText = sql.ToString();
                if (cmd.ExecuteNonQuery() == 0)
                {
                    sql.Length = 0;
                    sql.Append("insert into CRM_SEQ (SEQNAME, SEQVAL) values (").Append(DbUtils.SpellSqlParameter(conn, "SEQNAME"));
                    sql.Append(",").Append(DbUtils.SpellSqlParameter(conn, "SEQCOUNT")).Append(")");
                    cmd.CommandText = sql.ToString();
                    cmd.ExecuteNonQuery();
                }
                // After clearing, only SEQNAME is added back, matching the select's single
                // placeholder.
                cmd.Parameters.Clear();
                DbUtils.AddStrInputParameterAndValue(cmd, 64, "SEQNAME", seqName);
                cmd.CommandText = "select SEQVAL from CRM_SEQ where SEQNAME = " + DbUtils.SpellSqlParameter(conn, "SEQNAME");
                int seq = Convert.ToInt32(cmd.ExecuteScalar());
                trans.Commit();
                return seq;
            }
            catch (Exception e)
            {
                // The exception carries the text of the statement that failed, because CommandText
                // is replaced only as each statement starts.
                trans.Rollback();
                throw new MyDbException(e.Message, cmd.CommandText);
            }
        }

        /// <summary>
        /// 编码券（YHQCODE）序号。
        /// </summary>
        public static int GetSeqYHQCODE(string connName, int count)
        {
            return GetSeq(connName, "YHQCODE", count);
        }

        public static int GetSeq_CD(string connName, string seqName, int count)
        {
            return GetSeq(connName, seqName, count);
        }
    }
}
