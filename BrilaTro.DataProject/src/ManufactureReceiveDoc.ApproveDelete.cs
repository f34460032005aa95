/*
 * Approves and deletes finished-goods receipt bills stored as rdrecord10 headers and rdrecords10
 * lines, in batches grouped by work point. Each work point gets its own connection and
 * transaction, and every bill for that point runs on one shared command. The transaction commits
 * only after all of that point's bills succeed. Approval checks that the bill exists and has no
 * handler yet, optionally updates current stock line by line through DBHelper, then stamps the
 * handler and verify dates. Deletion removes header and lines in one batch, and errors are logged,
 * rolled back for the current work point and rethrown.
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
    public partial class ManufactureReceiveDoc
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        static string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];
        /// <summary>
        /// When set to "是", approval first calls DBHelper.IsInventoryConsolidation for the bill's
        /// work point and stops while it reports false.
        /// </summary>
        static string isArrange = ConfigurationManager.AppSettings["isArrange"];
        static string Type = ConfigurationManager.AppSettings["Type"];
        /// <summary>
        /// When "1", each line's piece count iNum is passed to the stock update; any other value
        /// passes zero pieces.
        /// </summary>
        static string iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];
        static string CRNALL = ConfigurationManager.AppSettings["ManuFaCRDNAME"];
        static string CRNA = ConfigurationManager.AppSettings["MoICRDNAME"];
        static string QTNUM = ConfigurationManager.AppSettings["QTNUM"];
        static string amgd = ConfigurationManager.AppSettings["amgd"];
        static string fjl = ConfigurationManager.AppSettings["fjl"];
        static string isclose = ConfigurationManager.AppSettings["iscloseall"];
        static string TCRNALL = ConfigurationManager.AppSettings["TManuFaCRDNAME"];
        static string TCRNA = ConfigurationManager.AppSettings["TMoICRDNAME"];
        static string IsTimeREP = ConfigurationManager.AppSettings["IsTimeREP"];
        static string TimeREP = ConfigurationManager.AppSettings["TimeREP"];
        static string MUSER = ConfigurationManager.AppSettings["MUSER"];

        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public bool Approve(List<LANTAVIAManufactureReceiveDoc> infos)
        {
            // Set to true after each work point commits; every failure throws instead, and the
            // list is never empty here, so a call that returns always returns true.
            bool result = false;
            List<LANTAVIAManufactureReceiveDoc> List = new List<LANTAVIAManufactureReceiveDoc>();
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // Logged before any database work, so the request is recorded even when approval later
            // fails.
            LogInfo(infos);
            string msg = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            string sql = string.Empty;
            List<string> WorkPointlist = infos.Select(t => t.WorkPoint).Distinct().ToList();
            foreach (var item in WorkPointlist)
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, item));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = trans;
                    cmd.Connection = conn;
                    foreach (var info in infos)
                    {
                        if (item == info.WorkPoint)
                        {
                            if (isArrange == "是")
                            {
                                if (DBHelper.IsInventoryConsolidation(cmd, info.WorkPoint) == false)
                                {
                                    throw new Exception("U8正在整理现存量，请稍后再试");
                                }
                            }
                            LANTAVIAUserInfo u_info = new LANTAVIAUserInfo();
                            u_info = DBHelper.GetPersonInfo(info.User, cmd);
                            // The header must exist, and its cHandler must be empty; a filled
                            // handler means the bill is not in the open state, so approval stops.
                            DataTable dt_10 = DBHelper.SQlReturnData("select * from rdrecord10 where ID='" + SqlValue(info.ID) + "'", cmd);
                            if (dt_10 != null && dt_10.Rows.Count > 0)
                            {
                                if (!string.IsNullOrEmpty(dt_10.Rows[0]["cHandler"].ToString()))
                                {
                                    throw new Exception("单据ID：" + info.ID + "不是开立状态！");
                                }
                            }
                            else
                            {
                                throw new Exception("单据ID：" + info.ID + "在U8中不存在！");
                            }
                            // Reads every line together with its header columns; these rows drive
                            // the stock update below.
                            DataTable dt_10s = DBHelper.SQlReturnData("select * from dbo.rdrecords10 a inner join rdrecord10 b on a.ID=b.ID where b.ID='" + SqlValue(info.ID) + "';", cmd);
                            // Stock is touched only when the caller asks for it; otherwise only
                            // the header stamp below is applied.
                            if (info.UpdateStock == true)
                            {
                                for (int i = 0; i < dt_10s.Rows.Count; i++)
                                {
                                    // Each line gets a key with business type "成品入库", voucher type
                                    // "10" and table IA_ST_UnAccountVouch10, and this key is
                                    // passed into the stock update.
                                    VouchKey key = new VouchKey();
                                    key.cBustypeUN = "成品入库";
                                    key.cVouchTypeUN = "10";
                                    key.TableName = "IA_ST_UnAccountVouch10";
                                    string cinum = dt_10s.Rows[i]["iNum"].ToString();
                                    // A blank piece count, e.g. from a DBNull iNum, becomes "0" so
                                    // Convert.ToDecimal does not fail.
                                    if (cinum == "") { cinum = "0"; }
                                    // Example: iQuantity 5, iNum 2, iscurrinum "1" and
                                    // UpdateTodoQuantity true pass 5 and 2, then -5 and -2 in the
                                    // later slots, with ID and AutoID naming the line; with
                                    // UpdateTodoQuantity false those later slots get 0.
                                    DBHelper.UpdateCurrentStockCCGC(cmd, dt_10s.Rows[i]["cInvCode"].ToString(), dt_10s.Rows[i]["cWhCode"].ToString(), dt_10s.Rows[i]["cBatch"].ToString(), Convert.ToDecimal(dt_10s.Rows[i]["iQuantity"].ToString()), iscurrinum == "1" ? Convert.ToDecimal(cinum) : 0, dt_10s.Rows[i]["cFree1"].ToString(), dt_10s.Rows[i]["cFree2"].ToString(), dt_10s.Rows[i]["cFree3"].ToString(), dt_10s.Rows[i]["cFree4"].ToString(), dt_10s.Rows[i]["cFree5"].ToString(), dt_10s.Rows[i]["cFree6"].ToString(), dt_10s.Rows[i]["cFree7"].ToString(), dt_10s.Rows[i]["cFree8"].ToString(), dt_10s.Rows[i]["cFree9"].ToString(), dt_10s.Rows[i]["cFree10"].ToString(), "", key, "", "", "", "", 0, 0, info.UpdateTodoQuantity == true ? (decimal)-1 * Convert.ToDecimal(dt_10s.Rows[i]["iQuantity"].ToString()) : 0, info.UpdateTodoQuantity == true ? (decimal)-1 * Convert.ToDecimal(cinum) : 0, 0, 0, 0, 0, Convert.ToInt32(dt_10s.Rows[i]["ID"].ToString()), Convert.ToInt32(dt_10s.Rows[i]["AutoID"].ToString()));
                                }
                            }
                            // Marks the bill approved by writing the user's name into cHandler,
                            // dVeriDate as GETDATE in style 112 (yyyymmdd) and dnverifytime as the
                            // full timestamp.
                            DBHelper.CmdExecuteNonQuery(@"UPDATE dbo.rdrecord10 SET cHandler='" + SqlValue(u_info.UserName) + @"' ,
                            dVeriDate=CONVERT(VARCHAR(50),GETDATE(),112),dnverifytime=GETDATE() WHERE ID='" + SqlValue(info.ID) + "'", cmd, "审核产成品入库单失败！");
                            // Resets the shared command so the next bill of this work point starts
                            // clean.
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }

                    }
                    // Commits only after every bill of this work point passed its checks and
                    // updates.
                    cmd.Transaction.Commit();
                    result = true;
                }
                catch (Exception e)
                {
                    // Undoes this work point's stock and header changes, then logs and rethrows
                    // the message.
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    log.Error(e.Message);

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
            return result;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public string Delete(List<LANTAVIAManufactureReceiveDoc> infos)
        {
            List<LANTAVIAManufactureReceiveDoc> List = new List<LANTAVIAManufactureReceiveDoc>();
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string msg = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            string sql = string.Empty;
            List<string> WorkPointlist = infos.Select(t => t.WorkPoint).Distinct().ToList();
            foreach (var item in WorkPointlist)
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, item));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = trans;
                    cmd.Connection = conn;
                    foreach (var info in infos)
                    {
                        if (item == info.WorkPoint)
                        {
                            // Rejects unset times, such as the DateTime default, before anything
                            // is deleted.
                            if (info.MTime < new DateTime(2000, 1, 1))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }

                            // Clears the parameters first, because adding a second @ID for the
                            // next bill on the same command would fail.
                            cmd.Parameters.Clear();
                            // A null ID is sent as DBNull, so ID=@ID matches no rows.
                            cmd.Parameters.Add(new SqlParameter("@ID", (object)info.ID ?? DBNull.Value));
                            // Both deletes run as one batch, the header using the quoted literal
                            // and the lines using @ID, inside the work point's transaction.
                            DBHelper.CmdExecuteNonQuery(string.Format(@" DELETE  rdrecord10 WHERE ID='{0}' DELETE  rdrecords10 WHERE ID=@ID",
                                SqlValue(info.ID)), cmd, "未查询到对应数据！");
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
            // msg keeps its initial empty value, so a successful delete returns an empty string.
            return msg;
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="Bills"></param>
        private void LogInfo(List<LANTAVIAManufactureReceiveDoc> Bills)
        {
            // Builds one text block of bill headers and one of their lines, each entry on its own
            // line, and writes both at info level.
            string strBill = string.Empty, strBodys = string.Empty;
            foreach (LANTAVIAManufactureReceiveDoc bill in Bills)
            {
                strBill += "\r\n 表头主键ID：" + bill.ID + "，仓库：" + bill.WHCode
                    + "，用户：" + bill.User + "，站点：" + bill.WorkPoint;
                foreach (LANTAVIAManufactureReceiveDocs body in bill.details)
                {
                    strBodys += "\r\n 表体主键ID： " + body.MODetailID + "，数量：" + body.Quantity.ToString();
                }
            }
            log.Info(strBill);
            log.Info(strBodys);
        }

        /// <summary>
        /// Doubles single quotes so the value can be embedded in a quoted T-SQL literal; a null
        /// object becomes an empty string.
        /// </summary>
        private static string SqlValue(object value)
        {
            return Convert.ToString(value)?.Replace("'", "''");
        }
    }
}
