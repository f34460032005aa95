/*
 * Approves and deletes documents stored as an rdrecord11 header with rdrecords11 detail rows.
 * Incoming records are grouped by work point, and each group runs in its own connection and
 * transaction. Approve stamps the header's handler and modify times. When a record asks for it,
 * Approve also checks each detail row against CurrentStock on the inventory, batch, free-item and
 * warehouse key, then passes the negated quantity to DBHelper's stock update. Delete removes the
 * header and detail rows. Each group reuses one SqlCommand for every statement, so parameters are
 * cleared between steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using BrilaTro.Common;
using BrilaTro.Entity;
using log4net;
using System.Data.Common;
using Newtonsoft.Json;

namespace BrilaTro.DataProject
{
    public partial class MOIssueDocNegatives
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Base connection string; DBHelper.ConnectionStringFor combines it with each work point to
        /// reach that site's database.
        /// </summary>
        private static string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        private static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];

        private static string Type = ConfigurationManager.AppSettings["Type"];  //数据库类型
        private static string wty = ConfigurationManager.AppSettings["wht-type"]; //仓库条码类型
        /// <summary>
        /// When "1", Approve also passes the negated iNum of each detail row to the stock update;
        /// any other value passes 0.
        /// </summary>
        private static string iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];  //现存量表订单号默认为0

        private static string CRNALL = ConfigurationManager.AppSettings["MoTICRDNAME"]; //订单上传单据名字

        private static string isArrange = ConfigurationManager.AppSettings["isArrange"]; //判断工单是否上传无U8顺序表工单
        private static string IsTimeREP = ConfigurationManager.AppSettings["IsTimeREP"]; //判断时间prid查重
        private static string TimeREP = ConfigurationManager.AppSettings["TimeREP"]; //判断时间prid查重方式

        private static readonly string[] stockColumns = { "cInvCode", "cBatch", "cFree1", "cFree2", "cFree3", "cFree4", "cFree5",
            "cFree6", "cFree7", "cFree8", "cFree9", "cFree10", "cWhCode" };

        /// <summary>
        /// Returns an empty string; failures surface only as exceptions. Each work point commits on
        /// its own, so an error in a later group leaves earlier groups committed.
        /// </summary>
        public string Approve(List<ICSMOIssueDocNegative> infos)
        {

            List<ICSMOIssueDocNegative> success = new List<ICSMOIssueDocNegative>();
            string result = "";
            // An empty list is rejected before any connection is opened.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string sql = string.Empty;
            SqlConnection _Conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            string ERP = string.Empty;
            // Distinct work points decide how many connections and transactions are opened, e.g.
            // records for sites A, B, A give two groups.
            List<string> workPoint = infos.Select(t => t.WorkPoint).Distinct().ToList();
            foreach (string t in workPoint)
            {
                try
                {
                    _Conn = new System.Data.SqlClient.SqlConnection(DBHelper.ConnectionStringFor(connString, t));
                    _Conn.Open();
                    System.Data.SqlClient.SqlTransaction myTrans = _Conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = myTrans;
                    cmd.Connection = _Conn;
              
                    foreach (ICSMOIssueDocNegative info in infos)
                    {
                        if (t == info.WorkPoint)
                        {

                            LANTAVIAUserInfo RIC_userinfo = new LANTAVIAUserInfo();
                            // The user is looked up on the group's command, so the lookup runs
                            // inside the open transaction.
                            RIC_userinfo = DBHelper.GetPersonInfo(info.User, cmd);
                            //判断时间
                            if (info.MTime < new DateTime(2000, 01, 01))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }

                            // CONVERT style 112 writes the date as yyyymmdd into dnmodifytime,
                            // while dModifyDate gets the full timestamp.
                            sql = @"UPDATE  dbo.rdrecord11 SET cHandler =@cHandler ,
                            dnmodifytime  =CONVERT(VARCHAR(50),GETDATE(),112),dModifyDate  =GETDATE() WHERE ID=@ID";
                            // The command is shared across statements, so stale parameters must be
                            // cleared before each one.
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@cHandler", RIC_userinfo.UserName ?? "");
                            cmd.Parameters.AddWithValue("@ID", info.ID + "");
                            DBHelper.CmdExecuteNonQuery(sql, cmd, "审核生产退料单失败！");

                   

                            // Loads every detail row of the document. Each row must carry the
                            // stockColumns fields plus iQuantity, iNum, ID and AutoID for the
                            // stock steps below.
                            sql = @"select * from  dbo.rdrecords11 a
                                 left join  dbo.rdrecord11 b on a.ID=b.ID  WHERE b.ID=@ID";
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@ID", info.ID + "");

                            DataTable dttemp = DBHelper.SQlReturnData(sql, cmd);
                            cmd.Parameters.Clear();
                            #region 调用存储过程
                            // Stock is checked and changed only for records flagged UpdateStock;
                            // other records are just stamped.
                            if (info.UpdateStock == true)
                            {
                                for (int i = 0; i < dttemp.Rows.Count; i++)
                                {
                                    //更新现存量弄负库存

                                    sql = "SELECT cBatch,iQuantity from CurrentStock WHERE cInvCode=@cInvCode AND cBatch=@cBatch AND cFree1=@cFree1 AND cFree2=@cFree2" +
                                        " AND cFree3=@cFree3 AND cFree4=@cFree4 AND cFree5=@cFree5 AND cFree6=@cFree6 AND cFree7=@cFree7 AND cFree8=@cFree8" +
                                        " AND cFree9=@cFree9 AND cFree10=@cFree10 and cWhCode=@cWhCode";
                                    // Null key fields become empty strings, because
                                    // DBNull.ToString() returns "", so they match empty values in
                                    // CurrentStock.
                                    SetStockParameters(cmd, dttemp.Rows[i]);

                                    DataTable st = DBHelper.SQlReturnData(sql, cmd);
                                    cmd.Parameters.Clear();
                                    if (st != null && st.Rows.Count > 0)
                                    {
                                        // The check uses a strict less-than, so stock equal to the
                                        // row quantity passes. For example, stock 5 against row 8
                                        // throws, while 8 against 8 passes. An empty quantity
                                        // string makes Convert.ToDecimal throw, which also rolls
                                        // back the group.
                                        if (Convert.ToDecimal(st.Rows[0]["iQuantity"].ToString()) < Convert.ToDecimal(dttemp.Rows[i]["iQuantity"].ToString()))
                                        {
                                            throw new Exception("物料条码的数量大于U8现存量物料数量,物料:" + dttemp.Rows[i]["cInvCode"].ToString());
                                        }
                                    }
                                    else
                                    {
                                        // A missing stock row is treated as an error rather than
                                        // created, so the group rolls back.
                                        throw new Exception("物料:" + dttemp.Rows[i]["cInvCode"].ToString() + "在现存量表中不存在!");
                                    }

                                    if (info.UpdateStock == true)
                                    {


                                        VouchKey LRVK = new VouchKey();
                                        LRVK.cBustypeUN = "领料";
                                        LRVK.cVouchTypeUN = "11";
                                        LRVK.TableName = "IA_ST_UnAccountVouch11";
                                        // The quantity is negated, e.g. a row iQuantity of 3 is
                                        // passed as -3. iNum "2" is passed as -2 only when
                                        // iscurrinum is "1"; an empty iNum or any other setting
                                        // gives 0. The detail's ID and AutoID are passed last as
                                        // integers.
                                        DBHelper.UpdateCurrentStockCCGC(cmd, dttemp.Rows[i]["cInvCode"].ToString(), dttemp.Rows[i]["cWhCode"].ToString(),
                                    dttemp.Rows[i]["cBatch"].ToString(), -Convert.ToDecimal(dttemp.Rows[i]["iQuantity"].ToString()), iscurrinum == "1" ? (dttemp.Rows[i]["iNum"].ToString() == ""
                                    ? 0 : -Convert.ToDecimal(dttemp.Rows[i]["iNum"].ToString())) : 0, dttemp.Rows[i]["cFree1"].ToString(), dttemp.Rows[i]["cFree2"].ToString(),
                                    dttemp.Rows[i]["cFree3"].ToString(), dttemp.Rows[i]["cFree4"].ToString(), dttemp.Rows[i]["cFree5"].ToString(), dttemp.Rows[i]["cFree6"].ToString(),
                                        dttemp.Rows[i]["cFree7"].ToString(), dttemp.Rows[i]["cFree8"].ToString(), dttemp.Rows[i]["cFree9"].ToString(), dttemp.Rows[i]["cFree10"].ToString(),
                                    "", LRVK, "", "", "", "", 0, 0, 0, 0, 0, 0,
                                    0, 0, Convert.ToInt32(dttemp.Rows[i]["ID"].ToString()), Convert.ToInt32(dttemp.Rows[i]["AutoID"].ToString()));
                                    }
                                    cmd.CommandText = sql;
                                    SetStockParameters(cmd, dttemp.Rows[i]);
                                    cmd.ExecuteNonQuery();
                                    cmd.Parameters.Clear();




                                }
                            }
                            // Restores text mode and empty parameters so the next record starts
                            // from a clean command.
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                            #endregion
                        }
                    }
                    // Commits only after every record of this work point succeeded.
                    cmd.Transaction.Commit();
                                
                }
                catch (Exception ex)
                {
                    // If opening the first connection fails, the initial command has no
                    // transaction, so rollback is skipped.
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // Only the message is kept in the rethrown exception; the log receives the
                    // same text.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Closes only an open connection, but always disposes it, so a failed Open is
                    // also cleaned up.
                    if (_Conn.State == ConnectionState.Open) { _Conn.Close(); }
                    _Conn.Dispose();

                }
            }
            return result;
        }




        /// <summary>
        /// Mirrors Approve's grouping, validation and per-work-point transaction. It returns an
        /// empty string, and errors surface as exceptions.
        /// </summary>
        public string Delete(List<ICSMOIssueDocNegative> infos)
        {
            List<ICSMOIssueDocNegative> success = new List<ICSMOIssueDocNegative>();
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string result = string.Empty;
            string sql = string.Empty;
            SqlConnection _Conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            List<string> workPoint = infos.Select(t => t.WorkPoint).Distinct().ToList();
            string ERP = string.Empty;
            foreach (string t in workPoint)
            {
                try
                {
                    _Conn = new System.Data.SqlClient.SqlConnection(DBHelper.ConnectionStringFor(connString, t));
                    _Conn.Open();
                    System.Data.SqlClient.SqlTransaction myTrans = _Conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = myTrans;
                    cmd.Connection = _Conn;

                    foreach (ICSMOIssueDocNegative info in infos)
                    {
                        if (t == info.WorkPoint)
                        {
                          
                            //判断时间
                            if (info.MTime < new DateTime(2000, 01, 01))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }

                            // Both deletes run as one batch sharing the single @ID parameter, so
                            // the header and its detail rows go together within the transaction.
                            sql = @"delete  rdrecord11  where  rdrecord11.ID=@ID"
                                + @" delete  rdrecords11  where  rdrecords11.ID=@ID";
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@ID", info.ID + "");
                            DBHelper.CmdExecuteNonQuery(sql, cmd, "删除材料出库单失败！");
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }
                    }
                    cmd.Transaction.Commit();

                }
                catch (Exception ex)
                {
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (_Conn.State == ConnectionState.Open) { _Conn.Close(); }
                    _Conn.Dispose();
                }
            }
            return result;
        }
        #region 公用方法

        /// <summary>
        /// 设置现存量查询参数
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="row"></param>
        private static void SetStockParameters(SqlCommand cmd, DataRow row)
        {
            cmd.Parameters.Clear();
            foreach (string column in stockColumns)
            {
                cmd.Parameters.AddWithValue("@" + column, row[column].ToString());
            }
        }

        /// <summary>
        /// 合并单据行并返回成一个对象通过表各字段合并相等的
        /// </summary>
        /// <param name="Bills"></param>
        /// <param name="cmd"></param>
        private void MergeObject(List<ICSMOIssueDocNegative> Bills, SqlCommand cmd)
        {

            foreach (ICSMOIssueDocNegative p in Bills)
            {
                DataTable dt = DBHelper.ToDataTable(p.details.ToList<ICSMOIssueDocNegatives>());
                DataTable dtClone = dt.Clone();
                List<ICSMOIssueDocNegatives> data = DBHelper.ConvertTo<ICSMOIssueDocNegatives>(DBHelper.MergeDataTable(dt,
                    "AllocateId", "cBatch", "iQuantity", "InvCode", cmd)).ToList();
                p.details = data;
            }
        }
        /// <summary>
        /// 日志记录参数
        /// </summary>
        /// <param name="Bills"></param>
        private void LogInfo(List<ICSMOIssueDocNegative> Bills)
        {
            string hdinfo = string.Empty;
            string bdinfo = string.Empty;
            foreach (ICSMOIssueDocNegative p in Bills)
            {
                hdinfo = hdinfo + "\r\n 表头主键ID：" + p.ID + "，仓库：" + p.WHCode + "，用户：" + p.User+ "，站点：" + p.WorkPoint;
                foreach (ICSMOIssueDocNegatives d in p.details)
                {
                    bdinfo = bdinfo + "\r\n 表体主键ID： " + d.SourceDetailID + "，数量：" + d.Quantity.ToString();
                }
            }
            log.Info(hdinfo);
            log.Info(bdinfo);
        }
        #endregion
    }
}
