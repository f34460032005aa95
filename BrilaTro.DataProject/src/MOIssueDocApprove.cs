/*
 * Approves issue documents stored in rdrecord11 and, when asked, adjusts stock for each of their
 * lines. Bills are grouped by WorkPoint, and each group gets its own connection, built from the
 * configured ERPConnStr, and one transaction, so all bills of a work point commit or roll back
 * together. For each bill the header must exist with an empty cHandler. The joined line rows are
 * then read, DBHelper.UpdateCurrentStockCCGC is called per line when UpdateStock is set, and
 * finally cHandler and the verify date and time are written. ConfirmRd11 and ConfirmRd11new differ
 * only in where, and with which sign, the to-do quantities go to that helper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Newtonsoft.Json;
using BrilaTro.Common;
using BrilaTro.Entity;
using System.Configuration;
using System.Reflection;
using log4net;

namespace BrilaTro.DataProject
{
    public class MOIssueDocApprove
    {
        /// <summary>
        /// Shared by both public methods; errors are logged here before they are rethrown.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Base connection string that DBHelper.ConnectionStringFor combines with a work point, so
        /// every work point opens its own connection.
        /// </summary>
        private static string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        private static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];
        /// <summary>
        /// Only the value "1" makes the stock update pass the negated iNum as its second quantity;
        /// any other value passes 0.
        /// </summary>
        private static string iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];
        private static string Type = ConfigurationManager.AppSettings["Type"];
        /// <summary>
        /// When this equals "是", each bill first calls DBHelper.IsInventoryConsolidation and aborts
        /// the work point's transaction if the call returns false.
        /// </summary>
        private static string isArrange = ConfigurationManager.AppSettings["isArrange"]; 

        /// <summary>
        /// Returns true only when every work point committed; any failure throws. Work points are
        /// handled one after another, so a failure in a later work point leaves earlier ones
        /// committed while its own bills roll back.
        /// </summary>
        public bool ConfirmRd11(List<ICSMOIssueDocApprove> Bills)
        {          
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            // An empty list is rejected before any connection is opened; a null list fails at the
            // Count call.
            if (Bills.Count <= 0)
                throw new Exception("传送数据为空！");
            LogInfo(Bills);
                // Distinct keeps first-seen order, so work points are processed in the order they
                // first appear in Bills.
                List<string> WorkPointList = Bills.Select(t => t.WorkPoint).Distinct().ToList();//站点集合
                foreach (var WorkPoint in WorkPointList)
                {
                    try
                    {
                        conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));

                    conn.Open();
                    // Every statement for this work point goes through cmd, which carries tx, so
                    // the header checks, stock updates and approval writes share one transaction.
                    SqlTransaction tx = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = tx;
                    cmd.Connection = conn;
                    // Walks the whole list and skips bills of other work points, so across the
                    // outer loop each bill is handled once.
                    foreach (var item in Bills)
                    {
                        //判断数据库是否匹配
                        if (WorkPoint != item.WorkPoint)
                            continue;
                        //检查单据是否处于整理现存量状态
                        if (isArrange == "是" && !DBHelper.IsInventoryConsolidation(cmd, item.WorkPoint))
                            throw new Exception("U8正在整理现存量，请稍后再试");

                        String strSql = "";
                        // Single quotes are doubled so the ID stays inside the quoted SQL literals
                        // below.
                        string billID = ("" + item.ID).Replace("'", "''");
                        LANTAVIAUserInfo person = new LANTAVIAUserInfo();
                        // The user is looked up inside the same transaction, and its UserName
                        // becomes the approver written to cHandler.
                        person = DBHelper.GetPersonInfo(item.User, cmd);
                        //U8审核前判断是否已审核
                       
                            //判断是否已审核
                            strSql = "select * from rdrecord11 where ID='" + billID + "'";
                            DataTable dt = DBHelper.SQlReturnData(strSql, cmd);
                            // A non-empty cHandler means the bill was already approved, so the
                            // whole work point rolls back instead of approving it twice; a missing
                            // header aborts the same way.
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                if (!string.IsNullOrEmpty(dt.Rows[0]["cHandler"].ToString()))
                                    throw new Exception("单据ID：" + item.ID + "不是开立状态！");
                            }
                            else
                            {
                                throw new Exception("单据ID：" + item.ID + "在U8中不存在！");
                            }
                        // Line rows are joined to their header, so each row carries the columns of
                        // both tables, including iQuantity, iNum, cInvCode, ID and AutoID used
                        // below.
                        strSql = "select * from dbo.rdrecords11 a inner join rdrecord11 b on a.ID=b.ID  where a.ID='"+billID+"';";
                        DataTable dt1 = DBHelper.SQlReturnData(strSql, cmd);
                        //更新库存
                        if (item.UpdateStock)
                        {
                            // With UpdateStock false the lines are still read, but stock is left
                            // untouched and only the approval is written.
                            for (int i = 0; i < dt1.Rows.Count; i++)
                            {
                                VouchKey vouchkey = new VouchKey();
                                vouchkey.cBustypeUN = "领料";
                                vouchkey.cVouchTypeUN = "11";
                                vouchkey.TableName = "IA_ST_UnAccountVouch11";
                                String cPickOrder = dt1.Rows[i]["iNum"].ToString();
                                // An empty iNum, which is also what a DBNull gives after ToString,
                                // becomes "0" because Convert.ToDecimal throws FormatException on
                                // an empty string.
                                if (cPickOrder == "")
                                {
                                    cPickOrder = "0";
                                }
                                // Quantities are negated because goods leave stock. A line with
                                // iQuantity 5 and iNum 2 passes -5 and, when iscurrinum is "1",
                                // -2. When UpdateTodoQuantity is set, the same negated values fill
                                // the two slots after the four empty strings. The line's ID and
                                // AutoID come last.
                                DBHelper.UpdateCurrentStockCCGC(cmd, dt1.Rows[i]["cInvCode"].ToString(), dt1.Rows[i]["cWhCode"].ToString(), dt1.Rows[i]["cBatch"].ToString(),
                                     -Convert.ToDecimal(dt1.Rows[i]["iQuantity"].ToString()), iscurrinum == "1" ? -Convert.ToDecimal(cPickOrder) : 0, dt1.Rows[i]["cFree1"].ToString(), dt1.Rows[i]["cFree2"].ToString(), dt1.Rows[i]["cFree3"].ToString(),
                                     dt1.Rows[i]["cFree4"].ToString(), dt1.Rows[i]["cFree5"].ToString(), dt1.Rows[i]["cFree6"].ToString(), dt1.Rows[i]["cFree7"].ToString(), dt1.Rows[i]["cFree8"].ToString(), dt1.Rows[i]["cFree9"].ToString(), dt1.Rows[i]["cFree10"].ToString(), "", vouchkey, "", "", "", ""
                                     , item.UpdateTodoQuantity ? -Convert.ToDecimal(dt1.Rows[i]["iQuantity"].ToString()) : 0, item.UpdateTodoQuantity ? -Convert.ToDecimal(cPickOrder) : 0, 0, 0, 0, 0
                                     , 0, 0, Convert.ToInt32(dt1.Rows[i]["ID"].ToString()), Convert.ToInt32(dt1.Rows[i]["AutoID"].ToString()));

                                cmd.CommandText = strSql;
                                    cmd.ExecuteNonQuery();

                            }
                        }
                        //更新单据审核人及审核状态
                        strSql = @"UPDATE dbo.rdrecord11 SET cHandler='" + (person.UserName + "").Replace("'", "''") + @"' ,
                            dVeriDate=CONVERT(VARCHAR(50),GETDATE(),112),dnverifytime=GETDATE() WHERE ID='" + billID + "'";
                        // Written after the stock changes, so a failing stock update leaves
                        // cHandler empty and the bill can be approved again. Style 112 stores the
                        // date as yyyymmdd text with no time, while dnverifytime keeps the full
                        // timestamp.
                        DBHelper.CmdExecuteNonQuery(strSql, cmd, "审核核材料出库单失败！");

                        // Resets the shared command to plain text with no parameters before the
                        // next bill reuses it.
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();

                    }

                                // Reached only when every bill of this work point passed its
                                // checks; all of them commit at once.
                                cmd.Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Undoes everything done for this work point. The caller then gets a plain
                        // Exception that carries only the original message.
                        if (cmd.Transaction != null)
                        {
                            cmd.Transaction.Rollback();
                        }
                        log.Error(ex.Message);
                        throw new Exception(ex.Message);
                    }
                    finally
                    {
                        // Runs on success and failure alike, so each work point's connection is
                        // released before the next one opens.
                        if (conn.State == System.Data.ConnectionState.Open)
                        {
                            conn.Close();
                        }
                        conn.Dispose();
                    }
                }
                return true;
            
            
        }
        //20211031载入新参数

        public bool ConfirmRd11new(List<ICSMOIssueDocApprove> Bills)
        {
            // Follows the same flow as ConfirmRd11; only the to-do arguments passed to
            // DBHelper.UpdateCurrentStockCCGC differ.
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            if (Bills.Count <= 0)
                throw new Exception("传送数据为空！");
            LogInfo(Bills);
            List<string> WorkPointList = Bills.Select(t => t.WorkPoint).Distinct().ToList();//站点集合
            foreach (var WorkPoint in WorkPointList)
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));

                    conn.Open();
                    SqlTransaction tx = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = tx;
                    cmd.Connection = conn;
                    foreach (var item in Bills)
                    {
                        //判断数据库是否匹配
                        if (WorkPoint != item.WorkPoint)
                            continue;
                        //检查单据是否处于整理现存量状态
                        if (isArrange == "是" && !DBHelper.IsInventoryConsolidation(cmd, item.WorkPoint))
                            throw new Exception("U8正在整理现存量，请稍后再试");

                        String strSql = "";
                        string billID = ("" + item.ID).Replace("'", "''");
                        LANTAVIAUserInfo person = new LANTAVIAUserInfo();
                        person = DBHelper.GetPersonInfo(item.User, cmd);
                        //U8审核前判断是否已审核

                        //判断是否已审核
                        strSql = "select * from rdrecord11 where ID='" + billID + "'";
                        DataTable dt = DBHelper.SQlReturnData(strSql, cmd);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            if (!string.IsNullOrEmpty(dt.Rows[0]["cHandler"].ToString()))
                                throw new Exception("单据ID：" + item.ID + "不是开立状态！");
                        }
                        else
                        {
                            throw new Exception("单据ID：" + item.ID + "在U8中不存在！");
                        }
                        strSql = "select * from dbo.rdrecords11 a inner join rdrecord11 b on a.ID=b.ID  where a.ID='" + billID + "';";
                        DataTable dt1 = DBHelper.SQlReturnData(strSql, cmd);
                        //更新库存
                        if (item.UpdateStock)
                        {
                            for (int i = 0; i < dt1.Rows.Count; i++)
                            {
                                VouchKey vouchkey = new VouchKey();
                                vouchkey.cBustypeUN = "领料";
                                vouchkey.cVouchTypeUN = "11";
                                vouchkey.TableName = "IA_ST_UnAccountVouch11";
                                String cPickOrder = dt1.Rows[i]["iNum"].ToString();
                                if (cPickOrder == "")
                                {
                                    cPickOrder = "0";
                                }
                                // Unlike ConfirmRd11, the first two slots after the four empty
                                // strings get 0. When UpdateTodoQuantity is set, the positive
                                // iQuantity and iNum go into the next two: a line with iQuantity 5
                                // and iNum 2 passes 0, 0, 5, 2. The stock quantities themselves
                                // are still negated.
                                DBHelper.UpdateCurrentStockCCGC(cmd, dt1.Rows[i]["cInvCode"].ToString(), dt1.Rows[i]["cWhCode"].ToString(), dt1.Rows[i]["cBatch"].ToString(),
                                     -Convert.ToDecimal(dt1.Rows[i]["iQuantity"].ToString()), iscurrinum == "1" ? -Convert.ToDecimal(cPickOrder) : 0, dt1.Rows[i]["cFree1"].ToString(), dt1.Rows[i]["cFree2"].ToString(), dt1.Rows[i]["cFree3"].ToString(),
                                     dt1.Rows[i]["cFree4"].ToString(), dt1.Rows[i]["cFree5"].ToString(), dt1.Rows[i]["cFree6"].ToString(), dt1.Rows[i]["cFree7"].ToString(), dt1.Rows[i]["cFree8"].ToString(), dt1.Rows[i]["cFree9"].ToString(), dt1.Rows[i]["cFree10"].ToString(), "", vouchkey, "", "", "", ""
                                     , 0,0, item.UpdateTodoQuantity ? Convert.ToDecimal(dt1.Rows[i]["iQuantity"].ToString()) : 0,  item.UpdateTodoQuantity ? Convert.ToDecimal(cPickOrder) : 0
                                     , 0, 0, 0, 0
                                     , Convert.ToInt32(dt1.Rows[i]["ID"].ToString()), Convert.ToInt32(dt1.Rows[i]["AutoID"].ToString()));

                                cmd.CommandText = strSql;
                                cmd.ExecuteNonQuery();

                            }
                        }
                        //更新单据审核人及审核状态
                        strSql = @"UPDATE dbo.rdrecord11 SET cHandler='" + (person.UserName + "").Replace("'", "''") + @"' ,
                            dVeriDate=CONVERT(VARCHAR(50),GETDATE(),112),dnverifytime=GETDATE() WHERE ID='" + billID + "'";
                        DBHelper.CmdExecuteNonQuery(strSql, cmd, "审核核材料出库单失败！");

                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();

                    }

                    // Commits all bills of this work point together, after the last one was
                    // approved.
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
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            return true;


        }
        /// <summary>
        /// Writes two info entries for the whole batch before any database work starts, so the
        /// request stays in the log even if every work point fails. The first entry has one line
        /// per bill with ID, user and work point; the second lists IDs.
        /// </summary>
        private void LogInfo(List<ICSMOIssueDocApprove> Bills)
        {
            string strSql = string.Empty;
            string detailsSql = string.Empty;
            foreach (var item in Bills)
            {
                strSql = strSql + "\r\n 表头调拨单号：" + item.ID + "，用户：" + item.User + "，站点：" + item.WorkPoint;
                foreach (var det in Bills)
                {
                    detailsSql = detailsSql + "\r\n 表体主键ID： " + det.ID;
                }

            }
            log.Info(strSql);
            log.Info(detailsSql);
        }

    }
}
