/*
 * Looks up outsourcing order lines and their material requisition rows for a batch of requests,
 * and returns them as one JSON table. Requests are grouped by WorkPoint, and each group gets its
 * own connection and transaction. Every request in a group runs one filtered query through
 * DBHelper on that group's shared command. Each query's rows are merged into a single DataTable,
 * which is serialized once all groups succeed. A request that returns no rows, or that has an
 * operation time before 2000, aborts the whole call with an exception.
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
    public class OutsourcingOrder
    {
        static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// This base setting is passed, together with each work point, to
        /// DBHelper.ConnectionStringFor to build the connection used for that work point.
        /// </summary>
        static string connString = ConfigurationManager.AppSettings["ConnStr"];
        static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];

        public string Get(List<LANTAVIAOutsourcingOrder> infos)
        {
            List<LANTAVIAOutsourcingOrder> vloatiles = new List<LANTAVIAOutsourcingOrder>();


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
            // The number of distinct work points decides how many connections are opened: requests
            // at points A, A and B give two passes, and the first pass runs two queries.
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
                    foreach (LANTAVIAOutsourcingOrder info in infos)
                    {
                        if (item == info.WorkPoint)
                        {
                            LANTAVIAUserInfo Cuser = new LANTAVIAUserInfo();
                            // The user's record is fetched with the shared command, and the maker
                            // filter below compares its UserName, not the raw User value.
                            Cuser = DBHelper.GetPersonInfo(info.User, sqlcomm);

                            if (info.MTime < new DateTime(2000, 01, 01))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }

                            // The left joins keep order lines that have no requisition rows or no
                            // warehouse, and return them with nulls in those columns.
                            strSql = @"  select a.MOID,b.iVouchRowNo ,b.cInvCode,b.iQuantity,c.ID,
                              c.iopseq ,c.cInvCode,c.iQuantity,c.cWhCode,d.cWhName 
                              FROM  dbo.OM_MOMain   a 
                              INNER JOIN dbo.OM_MODetails b ON a.MOID=b.MOID 
							  left join MaterialAppVouchs c on b.MODetailsID  =c.iOMoDID
							  left join  Warehouse  d on c.cWhCode=d.cWhCode ";
                            strSql += " where 1=1";

                            if (!String.IsNullOrWhiteSpace(info.OOCode)) { strSql += " and a.cCode=@OOCode"; sqlcomm.Parameters.AddWithValue("@OOCode", info.OOCode); }
                            // The time filter compares against the first non-null value of modify,
                            // audit and make time.
                            if (!String.IsNullOrWhiteSpace(info.MTime.ToString())) { strSql += " and ISNULL(a.cModifyTime,ISNULL(a.cAuditTime, ISNULL(a.cModifyTime, a.cmaketime)))>=@MTime"; sqlcomm.Parameters.AddWithValue("@MTime", info.MTime); }
                            if (!String.IsNullOrWhiteSpace(info.User)) { strSql += " and a.CMAKER=@Maker"; sqlcomm.Parameters.AddWithValue("@Maker", Cuser.UserName ?? string.Empty); }
                            table = DBHelper.SQlReturnData(strSql, sqlcomm);
                            if (table == null || table.Rows.Count <= 0) { throw new Exception("委外订单号：" + info.OOCode + "，无信息！"); }
                            // The first result becomes the accumulator, and later results,
                            // including those from other work points, are merged into it.
                            if (table1 == null) { table1 = table; }
                            else { table1.Merge(table); }
                            sqlcomm.CommandType = CommandType.Text;
                            // Parameters are cleared after each request so the next request can
                            // add @OOCode, @MTime and @Maker again on the same command.
                            sqlcomm.Parameters.Clear();
                        }
                    }
                    sqlcomm.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (sqlcomm.Transaction != null)
                    {
                        sqlcomm.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // Only the message text reaches the caller, and a work point whose transaction
                    // has already committed is not undone.
                    throw new Exception(ex.Message);

                }
                finally
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            // The input is non-empty and every request must return rows, so the table serialized
            // here always holds at least one request's result.
            string pa = JsonConvert.SerializeObject(table1);
            return pa;


        }
    }

}
