/*
 * Fetches outsourcing order headers and lines, with the department name and matching purchase
 * request line ids, for a batch of requests, and returns the combined rows as JSON. Requests are
 * grouped by WorkPoint, and each group runs inside one connection and transaction. For every
 * request in a group, the user is resolved, the operation time is checked, and a query filtered by
 * order code, change time and maker is built and run through DBHelper on the group's command.
 * Results accumulate in one DataTable, which is serialized after every group has committed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrilaTro.Entity;
using System.Data.SqlClient;
using System.Data;
using System.Configuration;
using log4net;
using BrilaTro.Common;
using Newtonsoft.Json;

namespace BrilaTro.DataProject
{
    public class OutsourcingOrderPick
    {
        static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// This base setting is combined per work point through DBHelper.ConnectionStringFor, so
        /// each group of requests reaches its own database connection.
        /// </summary>
        static string connString = ConfigurationManager.AppSettings["ConnStr"];
        static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];

        public string Get(List<LANTAVIAOutsourcingOrderPick> infos)
        {
            List<LANTAVIAOutsourcingOrderPick> vloatiles = new List<LANTAVIAOutsourcingOrderPick>();


            DataTable table = null;
            DataTable table1 = null;
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }

            string Str = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand sqlcomm = new SqlCommand();
            string strSql = string.Empty;
            var WorkPoints = infos.Select(t => t.WorkPoint).Distinct().ToList();

            foreach (var item in WorkPoints)
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, item));
                    conn.Open();
                    SqlTransaction myTran = conn.BeginTransaction();
                    sqlcomm = new SqlCommand();
                    sqlcomm.Transaction = myTran;
                    sqlcomm.Connection = conn;
                    // Requests are scanned in input order once per work point, and only those
                    // whose WorkPoint matches the current one are queried in this pass.
                    foreach (LANTAVIAOutsourcingOrderPick info in infos)
                    {
                        if (item == info.WorkPoint)
                        {
                            LANTAVIAUserInfo Cuser = new LANTAVIAUserInfo();
                            Cuser = DBHelper.GetPersonInfo(info.User, sqlcomm);

                            // Operation times earlier than 1 January 2000 are rejected before any
                            // query is built, which aborts the whole batch.
                            if (info.MTime < new DateTime(2000, 01, 01))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }

                            // The purchase request joins match on the order's source code and then
                            // on the request header id, so each order line repeats once per
                            // request line: 2 order lines against a request with 3 lines yield 6
                            // rows.
                            strSql = @"  SELECT a.MOID,a.cCode,a.cDepCode,e.cDepName, a.csrccode ,a.cMaker ,a.dCreateTime,a.cVerifier ,a.dVerifyTime 
                              ,b.MODetailsID  ODetailsID ,b.iVouchRowNo ,b.cInvCode ,b.iQuantity ,b.iArrQTY ,b.dArriveDate ,b.iTaxPrice ,d.AutoID
                              FROM  dbo.OM_MOMain   a 
                              INNER JOIN dbo.OM_MODetails b ON a.MOID=b.MOID 
		                      left join PU_AppVouch c on a.csrccode=c.cCode
		                      left join PU_AppVouchs d on c.ID =d.ID 
		                      left join Department  e on a.cDepCode =e.cDepCode ";
                            strSql += " where 1=1";

                            if (!String.IsNullOrWhiteSpace(info.OOCode)) { strSql += " and a.cCode=@OOCode"; sqlcomm.Parameters.AddWithValue("@OOCode", info.OOCode); }
                            if (!String.IsNullOrWhiteSpace(info.MTime.ToString())) { strSql += " and ISNULL(a.cModifyTime,ISNULL(a.cAuditTime, ISNULL(a.cModifyTime, a.cmaketime)))>=@MTime"; sqlcomm.Parameters.AddWithValue("@MTime", info.MTime); }
                            // The maker filter uses the resolved user's UserName, or an empty
                            // string when that is null, rather than the User value that was sent
                            // in.
                            if (!String.IsNullOrWhiteSpace(info.User)) { strSql += " and a.CMAKER=@Maker"; sqlcomm.Parameters.AddWithValue("@Maker", Cuser.UserName ?? string.Empty); }
                            table = DBHelper.SQlReturnData(strSql, sqlcomm);
                            // An order code with no match stops the batch, and the message names
                            // that code.
                            if (table == null || table.Rows.Count <= 0) { throw new Exception("委外订单号：" + info.OOCode + "，无信息！"); }
                            if (table1 == null) { table1 = table; }
                            else { table1.Merge(table); }
                            sqlcomm.CommandType = CommandType.Text;
                            // Clearing the parameters lets the next request in this pass add the
                            // same parameter names to the shared command again.
                            sqlcomm.Parameters.Clear();
                        }
                    }
                    // The commit happens only after every request of this work point has returned
                    // rows.
                    sqlcomm.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (sqlcomm.Transaction != null)
                    {
                        sqlcomm.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);

                }
                finally
                {
                    // The connection is closed and disposed whether or not the pass succeeded,
                    // before the next work point opens its own.
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            // Json.NET writes the DataTable as an array of row objects keyed by column name.
            string pa = JsonConvert.SerializeObject(table1);
            return pa;


        }
    }

}
