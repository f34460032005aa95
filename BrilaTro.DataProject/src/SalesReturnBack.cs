/*
 * Takes a batch of sales-return requests and returns, as JSON, the sales dispatch rows with
 * negative quantity that match each request. Requests are grouped by WorkPoint. Each distinct work
 * point gets its own connection and transaction, and every request for that point runs one
 * filtered query through the same command. All result tables are merged into one DataTable, which
 * is serialized at the end. A request that returns no rows, or any other error, rolls back that
 * work point's transaction and aborts the whole call, so no partial JSON is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq.Expressions;
using System.Reflection;
using BrilaTro.Common;
using BrilaTro.Entity;
using Newtonsoft.Json;
using log4net;

namespace BrilaTro.DataProject
{
    /// <summary>
    /// 销售退货单下载
    /// </summary>
    public class SalesReturnBack
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 账套连接字符串
        /// </summary>
        private static string connString = System.Configuration.ConfigurationManager.AppSettings["ERPConnStr"];

        private static string ERPDB = System.Configuration.ConfigurationManager.AppSettings["ERPDB"];

        private static string Type = System.Configuration.ConfigurationManager.AppSettings["Type"];
        public string Get(List<LANTAVIASalesReturnBack> infos)
        {
            List<LANTAVIASalesReturnBack> returnData = new List<LANTAVIASalesReturnBack>();

            DataTable dtResut = null;
            DataTable dt = null;
            // An empty list is rejected here, so at least one query runs and the result table
            // cannot stay null.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string sErp = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();

            string sqlpie = string.Empty;
            //1.循环账套
            foreach (string sWorkPoint in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                // Each distinct work point is handled inside its own try, so the connection opened
                // for it is closed in the finally before the next work point starts.
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, sWorkPoint));
                    conn.Open();
                    // The transaction covers only the select queries. It is committed once after
                    // all of this work point's requests have been read.
                    SqlTransaction transaction = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = transaction;
                    cmd.Connection = conn;

                    // The full list is rescanned for every work point, and only entries whose
                    // WorkPoint matches are processed.
                    foreach (LANTAVIASalesReturnBack Entity in infos)
                    {
                        if (sWorkPoint == Entity.WorkPoint)
                        {
                            LANTAVIAUserInfo lantaviaUserInfo = new LANTAVIAUserInfo();
                            // The person found for Entity.User supplies the UserName bound to
                            // @UserName below, not the raw User value.
                            lantaviaUserInfo = DBHelper.GetPersonInfo(Entity.User, cmd);


                            // A DateTime left at its default value (year 1) falls below this
                            // cutoff and is rejected.
                            if (Entity.MTime < new DateTime(2000, 1, 1))
                            {
                                throw new Exception("请输入正确的操作时间：" + Entity.MTime.ToString());
                            }
                            sqlpie = @" select a.DLID  ,a.cDLCode ,a.cCusCode,c.cCusName,a.cDepCode ,
                             d.cDepName,b.cordercode ,a.cMaker ,a.dcreatesystime ,
                             b.AutoID ,b.irowno,b.cInvCode ,b.iQuantity ,b.iNum ,b.iSOsID 
                             FROM dbo.DispatchList a 
                             INNER JOIN dbo.DispatchLists b ON a.DLID = b.DLID
                             LEFT JOIN dbo.Customer c ON a.cCusCode = c.cCusCode
							 left join Department d on a.cDepCode=d.cDepCode  where b.iQuantity<0";
                            if (!string.IsNullOrWhiteSpace(Entity.SDNRTCode))
                            {
                                sqlpie = sqlpie + " and a.cDLCode=@SDNRTCode";
                            }
                            // DateTime.ToString never returns blank text, so the time filter is
                            // appended for every request.
                            if (!string.IsNullOrWhiteSpace(Entity.MTime.ToString()))
                            {
                                // The row time is the first non-null of the modify time, the
                                // verify date and the creation time.
                                sqlpie = sqlpie + " and ISNULL(a.dnmodifytime ,ISNULL(a.dverifydate , ISNULL(a.dnmodifytime , a.dcreatesystime )))>=@MTime";
                            }
                            if (!string.IsNullOrWhiteSpace(Entity.User))
                            {
                                sqlpie = sqlpie + " and a.CMAKER=@UserName";
                            }
                            cmd.Parameters.Clear();
                            // All three parameters are bound even when their clause was not
                            // appended. Null values become DBNull.
                            cmd.Parameters.AddWithValue("@SDNRTCode", (object)Entity.SDNRTCode ?? DBNull.Value);
                            cmd.Parameters.AddWithValue("@MTime", Entity.MTime);
                            cmd.Parameters.AddWithValue("@UserName", (object)(lantaviaUserInfo == null ? null : lantaviaUserInfo.UserName) ?? DBNull.Value);
                             dt = DBHelper.SQlReturnData(sqlpie, cmd);
                            if (dt == null || dt.Rows.Count <= 0)
                            {
                                // No matching rows ends the whole batch, including rows already
                                // gathered for earlier work points.
                                throw new Exception("销售发货单号：" + Entity.SDNRTCode + "，无信息！");
                            }
                            // The first table becomes the result, and later tables are merged into
                            // it. They share the same column list because every request uses the
                            // same select.
                            if (dtResut == null)
                            {
                                dtResut = dt;
                            }
                            else
                            {
                                dtResut.Merge(dt);
                            }
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }
                    }
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    //回滚事务
                    if (cmd.Transaction != null)
                    {
                        // The rollback undoes only this work point's transaction. Work points
                        // committed earlier stay committed.
                        cmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // Only the message text is carried into the new exception.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    //关闭数据库连接
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }

                    conn.Dispose();
                }


            }
            // The result is never null here, because every request either adds rows or throws. The
            // table is serialized as an array of row objects.
            return JsonConvert.SerializeObject(dtResut);
        }
    }
}
