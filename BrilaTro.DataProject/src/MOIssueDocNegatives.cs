/*
 * Reads negative-quantity material issue lines, joined to department, warehouse and production
 * order data, and returns them as one JSON table. Input items are grouped by WorkPoint. Each
 * distinct work point gets its own connection and transaction, and each of its items runs the same
 * base query with optional filters. The per-item results are merged into one table. Any failure
 * rolls back the current transaction, logs the message and rethrows, so the method returns JSON
 * only when every item succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BrilaTro.Common;
using BrilaTro.Entity;

using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using System.Data.SqlClient;
using System.Data;

namespace BrilaTro.DataProject
{
    /// <summary>
    /// 材料出库单负数
    /// </summary>
    public partial class MOIssueDocNegatives
    {
        /// <summary>
        /// Throws on an empty list before any connection is opened.
        /// </summary>
        public string Get(List<ICSMOIssueDocNegative> infos)
        {
            string json;
            DataTable dt = null;
            //临时数据表
            DataTable td = null;

            //返回信息为空，返回错误提示
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string sql = string.Empty;

            SqlConnection conn = new SqlConnection();
            SqlCommand comm = new SqlCommand();
            // The number of distinct work points sets how many connections are opened; for
            // example, items at points A, A and B give two passes.
            List<string> owrks = infos.Select(t => t.WorkPoint).Distinct().ToList<string>();
            foreach (var connw in owrks)
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, connw));
                    conn.Open();
                    SqlTransaction tr = conn.BeginTransaction();
                    comm = new SqlCommand();
                    comm.Transaction = tr;
                    comm.Connection = conn;
                    // Every item is scanned on each pass, and only those whose WorkPoint matches
                    // the current connection are processed.
                    foreach (ICSMOIssueDocNegative info1 in infos)
                    {
                        if (connw != info1.WorkPoint)
                        {
                            continue;
                        }

                        //获取登录人信息
                        LANTAVIAUserInfo sci = new LANTAVIAUserInfo();
                        sci = DBHelper.GetPersonInfo(info1.User, comm);

                        // Rejects times before 2000-01-01, which also catches an unset default
                        // DateTime.
                        if (info1.MTime < new DateTime(2000, 01, 01))
                        {
                            throw new Exception("请输入正确的操作时间：" + info1.MTime.ToString());
                        }

                        // The SQL text is rebuilt from the base query for each item, so filters
                        // from the previous item do not carry over.
                        sql = @"  select a.ID,iMPoIds,iordercode,cCode,a.cDepCode,c.cDepName,a.cWhCode,d.cWhName,cSource,cMaker,dnmaketime,cHandler,dnverifytime,cSourceCodeLs,b.AutoID ,irowno,b.cInvCode,iQuantity,f.MoDId,iNum,g.MoCode from rdrecord11 a
                            left join rdrecords11 b on a.ID=b.ID
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            left join mom_moallocate e on b.iMPoIds=e.AllocateId
                            INNER JOIN dbo.mom_orderdetail f ON e.MoDId=f.MoDId
                            INNER JOIN dbo.mom_order g ON f.MoId=g.MoId where b.iQuantity<0";
                        if (!string.IsNullOrWhiteSpace(info1.IssueNEGCode))
                        {
                            sql += " and a.cCode=@IssueNEGCode";
                            comm.Parameters.AddWithValue("@IssueNEGCode", info1.IssueNEGCode);
                        }
                        // A DateTime always formats to non-blank text, so this time filter is
                        // added for every item.
                        if (!string.IsNullOrWhiteSpace(info1.MTime.ToString()))
                        {
                            // Uses the modify time if present, otherwise the verify time,
                            // otherwise the make time.
                            sql += " and ISNULL(a.dnmodifytime,ISNULL(a.dnverifytime, ISNULL(a.dnmodifytime, a.dnmaketime)))>=@MTime";
                            comm.Parameters.AddWithValue("@MTime", info1.MTime);
                        }
                        if (!string.IsNullOrWhiteSpace(info1.User))
                        {
                            sql += " and a.CMAKER=@UserName";
                            // Filters by the UserName resolved through GetPersonInfo rather than
                            // the raw info1.User, sending DBNull when that name is null.
                            comm.Parameters.AddWithValue("@UserName", (object)sci.UserName ?? DBNull.Value);
                        }

                        dt = DBHelper.SQlReturnData(sql, comm);
                        // One item with no matching rows aborts the whole call and names its
                        // IssueNEGCode.
                        if (dt.Rows.Count <= 0 || dt == null)
                        {
                            throw new Exception("材料出库单：" + info1.IssueNEGCode + "，无信息！");
                        }
                        //加入临时表
                        if (td == null)
                        {
                            // The first result becomes the accumulator, and later results are
                            // merged into it.
                            td = dt;
                        }
                        else
                        {
                            td.Merge(dt);
                        }

                        comm.CommandType = System.Data.CommandType.Text;
                        // Clearing parameters stops the next item from adding the same parameter
                        // names a second time.
                        comm.Parameters.Clear();
                    }
                    // Commits once, after all items for this work point have been read.
                    comm.Transaction.Commit();
                    continue;
                }
                catch (Exception exc)
                {
                    if (comm.Transaction != null)
                    {
                        comm.Transaction.Rollback();
                    }
                    log.Error(exc.Message);
                    // Rethrows with only the message, so the caller does not get the original
                    // exception type or stack.
                    throw new Exception(exc.Message);
                }
                finally
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            #region 封装返回json
            // td is non-null here because the list is non-empty and every processed item must
            // return rows.
            json = Newtonsoft.Json.JsonConvert.SerializeObject(td);
            #endregion
            return json;
        }
    }
}
