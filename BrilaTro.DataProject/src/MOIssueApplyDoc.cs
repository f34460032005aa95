/*
 * Looks up material requisition bills and their lines for a batch of requests and returns the
 * matching rows as one JSON array. Requests are grouped by work point, and each group gets its own
 * connection and transaction. Each request in a group builds a query filtered by requisition code,
 * a change-time threshold and maker, then runs it through DBHelper on the shared command. Rows
 * from every group accumulate in one DataTable that is serialized at the end. A request with a
 * too-early time or with no matching rows aborts the whole call with an exception.
 */
using BrilaTro.Common;
using BrilaTro.Entity;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace BrilaTro.DataProject
{
    public class MOIssueApplyDoc
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Connection string template from app settings; DBHelper.ConnectionStringFor combines it
        /// with each work point to reach that point's database.
        /// </summary>
        static string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];
        static string Type = ConfigurationManager.AppSettings["Type"];
        public string Get(List<LANTAVIAMaterialAppVouch> infos)
        {
            List<LANTAVIAMaterialAppVouch> List = new List<LANTAVIAMaterialAppVouch>();
            DataTable dtbill = null;
            DataTable dt_Main = null;//整体信息集合
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string msg = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            string sql = string.Empty;
            // Distinct work points in first-seen order; each is committed separately, so a failure
            // at a later point leaves earlier points already committed.
            List<string> WorkPointlist = infos.Select(t => t.WorkPoint).Distinct().ToList();
            foreach (var item in WorkPointlist)
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, item));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    // The command must carry the connection's open transaction, otherwise ADO.NET
                    // refuses to run it on that connection.
                    cmd.Transaction = trans;
                    cmd.Connection = conn;
                    foreach (var info in infos)
                    {
                        if (item == info.WorkPoint)
                        {
                            LANTAVIAUserInfo u_info = new LANTAVIAUserInfo();
                            u_info = DBHelper.GetPersonInfo(info.User, cmd);
                            // Rejects unset times, e.g. default(DateTime), which is 0001-01-01,
                            // falls before the 2000-01-01 floor.
                            if (info.MTime < new DateTime(2000, 1, 1))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }
                            sql = @" 	SELECT A.ID,A.cCode,A.cVenCode,C.CDEPNAME,A.cDepCode,C.cDepName,A.cMaker,
                             B.Autoid,B.irowno ,B.cInvCode ,B.INUM,B.iQuantity
                             FROM MaterialAppVouch A
                             INNER JOIN MaterialAppVouchs B ON A.ID=B.ID
                             INNER JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE WHERE 1=1";
                            if (!string.IsNullOrWhiteSpace(info.MOApplyCode))
                            {
                                sql += " and a.cCode='{0}'";
                            }
                            // DateTime.ToString never yields blank text, so the time filter is
                            // always appended; the compared time is the modify time, else the
                            // verify time, else the make time.
                            if (!string.IsNullOrWhiteSpace(info.MTime.ToString()))
                            {
                                sql += " and ISNULL(a.dnmodifytime,ISNULL(a.dnverifytime, ISNULL(a.dnmodifytime, a.dnmaketime)))>='{1}'";
                            }
                            if (!string.IsNullOrWhiteSpace(info.User))
                            {
                                sql += "and a.CMAKER='{2}'";
                            }
                            // string.Format ignores placeholders missing from the built SQL;
                            // SqlValue doubles quotes in the code and user name, and the time is
                            // rendered with the current culture's default format.
                            sql = string.Format(sql, SqlValue(info.MOApplyCode), info.MTime, SqlValue(u_info.UserName));
                            dtbill = DBHelper.SQlReturnData(sql, cmd);
                            if (dtbill.Rows.Count <= 0 || dtbill == null)
                            {
                                throw new Exception("领料申请单：" + info.MOApplyCode + "，无信息！");
                            }
                            else
                            {
                                // The first result table becomes the accumulator, and rows from
                                // later queries are merged into it.
                                if (dt_Main == null) { dt_Main = dtbill; }//为空结果集就等于查询结果集
                                else { dt_Main.Merge(dtbill); }//否则合并查询结果集
                            }
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }
                    }
                    cmd.Transaction.Commit();
                }
                catch (Exception e)
                {
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    log.Error(e.Message);

                    // Rethrows with only the original message after logging it.
                    throw new Exception(e.Message);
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
            return JsonConvert.SerializeObject(dt_Main);
        }

        private static string SqlValue(object value)
        {
            // Doubles single quotes so the text can sit inside a quoted T-SQL literal, e.g. a'b
            // becomes a''b; Convert.ToString turns a null object into an empty string.
            return Convert.ToString(value)?.Replace("'", "''");
        }
    }
}
