/*
 * Audits U8 stock documents and, on request, posts their lines to current stock inside one SQL
 * transaction per work point. ConfirmRD1011 logs the batch and groups bills by WorkPoint. For each
 * bill it checks the consolidation flag, resolves the user and branches on Type: 入库 uses
 * RdRecord10, 倒冲 uses RdRecord11 and 其他入 uses RdRecord08. Each branch checks that the header
 * exists with an empty cHandler, stamps the auditor and audit time, and re-reads the joined header
 * and lines. When UpdateStock is set, it then calls DBHelper.UpdateCurrentStockCCGC for each line.
 * SetParameters rebinds @ID and @UserName on the shared command before each statement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using BrilaTro.Entity;
using BrilaTro.Common;
using System.Data;
using System.Configuration;
using System.Data.SqlClient;
using System.Net.Mail;

namespace BrilaTro.DataProject
{
    /// <summary>
    /// Holds no instance state; every setting is a static appSettings read taken once, when the
    /// type is first used.
    /// </summary>
    public class RD1011
    { 
        #region 属性
        //日志
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        //ERP数据库连接
        private static string connString = ConfigurationManager.AppSettings["ERPConnStr"];

        private static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];   // U8数据库
        /// <summary>
        /// Only the exact string "1" lets the piece count (iNum) flow into the stock update. Any
        /// other value, including a missing key, passes 0 pieces.
        /// </summary>
        private static string iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];   // 是否更新现存件数
        private static string Type = ConfigurationManager.AppSettings["Type"];   // 插件类型
        /// <summary>
        /// Only the exact value 是 turns on the per-bill consolidation check in ConfirmRD1011; any
        /// other value skips it.
        /// </summary>
        private static string isArrange = ConfigurationManager.AppSettings["isArrange"];   // 是否校验现存量整理
        #endregion
        #region 其他入库审核
        /// <summary>
        /// 其他入库审核
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public bool ConfirmRD1011(List<BrilaTro.Entity.ICSRD1011> Bills)
        {
            // These objects are replaced on each work point iteration. The initial ones let the
            // finally block check State and Dispose, and let the catch read a null Transaction, if
            // opening the first connection throws.
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // The whole batch is logged before any database work, so the log shows the input even
            // when a later step throws.
            LogInfo(Bills);

            // Each distinct WorkPoint gets its own connection and transaction. A failure rolls
            // back only the current work point; work points committed earlier stay committed.
            foreach (var model in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, model));
                    conn.Open();
                    SqlTransaction myTrans = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = myTrans;
                    cmd.Connection = conn;
                    // The full list is scanned for each work point and bills of other work points
                    // are skipped, so statements within a work point run in input order.
                    foreach (ICSRD1011 list in Bills)
                    {
                        #region 条件判断
                        //根据站点验证

                        if (model != list.WorkPoint)
                            continue;
                        #region 现存量整理判断
                        // Runs once per bill rather than once per work point. A failing check
                        // throws, rolling back every bill already audited for this work point.
                        if (isArrange == "是" && !DBHelper.IsInventoryConsolidation(cmd, list.WorkPoint))
                            throw new Exception("U8正在整理现存量，请稍后再试");
                        #endregion


                        LANTAVIAUserInfo LANTAVIAUser = new LANTAVIAUserInfo();
                        // Resolves the auditor from the bill's User using the transaction's
                        // command. Its UserName is what SetParameters binds as @UserName for the
                        // cHandler update.
                        LANTAVIAUser = DBHelper.GetPersonInfo(list.User, cmd);
                        #endregion

                        #region 其他入库
                        // Type selects the document table and voucher key. The three checks are
                        // independent ifs, so a Type matching none of them leaves the bill
                        // untouched apart from the checks above.
                        if (list.Type == "入库")
                        {
                            //判断是否存在单据
                            SetParameters(cmd, list, LANTAVIAUser);
                            DataTable dt = DBHelper.SQlReturnData("select * from RdRecord10 where ID=@ID", cmd);
                            string date;
                            // A header can be audited only when it exists and its cHandler is
                            // empty; a non-empty cHandler is treated as not open. Both failures
                            // throw and abort the work point.
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                string str = dt.Rows[0]["cHandler"].ToString();
                                // dDate is kept as text and parsed again below to decide how the
                                // audit date is stamped.
                                date = dt.Rows[0]["dDate"].ToString();
                                if (!string.IsNullOrEmpty(str))
                                {
                                    throw new Exception("单据ID：" + list.ID + "不是开立状态！");
                                }
                            }
                            else
                            {
                                throw new Exception("单据ID：" + list.ID + "在U8中不存在！");
                            }
                            // Parameters are rebound before each statement on the shared command,
                            // so @ID and @UserName are present whatever the previous helper call
                            // left on it.
                            SetParameters(cmd, list, LANTAVIAUser);
                            // A document dated in the future keeps its own dates: the audit date
                            // copies dDate and the audit time copies the make time. Otherwise the
                            // audit date is today as a yyyymmdd string (style 112) and the audit
                            // time is now. For example, a dDate of tomorrow is copied, while a
                            // dDate of yesterday gets today's date.
                            if (Convert.ToDateTime(date) > DateTime.Now)
                            { 
                                DBHelper.CmdExecuteNonQuery(@"UPDATE dbo.RdRecord10 SET cHandler=@UserName ,
                            dVeriDate=dDate,dnverifytime=dnmaketime WHERE ID=@ID", cmd, "审核其他入库单失败！");
                            }
                            else
                            {
                                DBHelper.CmdExecuteNonQuery(@"UPDATE dbo.RdRecord10 SET cHandler=@UserName ,
                            dVeriDate=CONVERT(VARCHAR(50),GETDATE(),112),dnverifytime=GETDATE() WHERE ID=@ID", cmd, "审核其他入库单失败！");
                            }
                            //插入U8库存表
                            SetParameters(cmd, list, LANTAVIAUser);
                            // Re-reads every line joined with its header after the update, so each
                            // row carries both the line's and the header's columns.
                            DataTable datatable = DBHelper.SQlReturnData(@"select * from dbo.RdRecords10 a inner join RdRecord10 b on a.ID=b.ID  where a.ID=@ID;", cmd);
                            // Cleared so the stock helper starts with an empty parameter list on
                            // the shared command.
                            cmd.Parameters.Clear();

                            // With UpdateStock false, the audit stays recorded but no stock
                            // posting is made.
                            if (list.UpdateStock)
                            {
                                for (int i = 0; i < datatable.Rows.Count; i++)
                                {
                                    // A fresh key for each line tells the stock helper which
                                    // business type, voucher type code and unaccounted-voucher
                                    // table the posting belongs to. Here those are 成品入库, 10 and
                                    // IA_ST_UnAccountVouch10.
                                    VouchKey cVouchKey = new VouchKey();
                                    cVouchKey.cBustypeUN = "成品入库";
                                    cVouchKey.cVouchTypeUN = "10";
                                    cVouchKey.TableName = "IA_ST_UnAccountVouch10";
                                    // An empty iNum, such as a database null whose ToString is
                                    // empty, is treated as 0 so Convert.ToDecimal never receives
                                    // an empty string.
                                    string iNetUM = datatable.Rows[i]["iNum"].ToString();
                                    if (iNetUM == "")
                                        iNetUM = "0";
                                    // For this inbound document the quantity is posted as is, and
                                    // with UpdateTodoQuantity the to-do quantity and pieces are
                                    // passed negated. For example, iQuantity 5 and iNum 2 post +5
                                    // to stock, plus 2 pieces when iscurrinum is "1", with -5 and
                                    // -2 as the to-do values.
                                    DBHelper.UpdateCurrentStockCCGC(cmd
                                                , datatable.Rows[i]["cInvCode"].ToString()//存货编码
                                                , datatable.Rows[i]["cWhCode"].ToString()//仓库编码
                                                , datatable.Rows[i]["cBatch"].ToString()//批次
                                                , Convert.ToDecimal(datatable.Rows[i]["iQuantity"].ToString())//数量
                                                      , iscurrinum == "1" ? Convert.ToDecimal(iNetUM) : 0//件数
                                                      , datatable.Rows[i]["cFree1"].ToString()
                                                      , datatable.Rows[i]["cFree2"].ToString()
                                                      , datatable.Rows[i]["cFree3"].ToString()
                                                      , datatable.Rows[i]["cFree4"].ToString()
                                                      , datatable.Rows[i]["cFree5"].ToString()
                                                      , datatable.Rows[i]["cFree6"].ToString()
                                                      , datatable.Rows[i]["cFree7"].ToString()
                                                      , datatable.Rows[i]["cFree8"].ToString()
                                                      , datatable.Rows[i]["cFree9"].ToString()
                                                      , datatable.Rows[i]["cFree10"].ToString()
                                                      , ""
                                                      , cVouchKey
                                                      , ""
                                                      , ""
                                                      , ""
                                                      , ""
                                                      ,0//--累计结算数量
                                                      ,0//--累计结算件数
                                                      ,list.UpdateTodoQuantity ? (-1) * Convert.ToDecimal(datatable.Rows[i]["iQuantity"].ToString()):0//当updateTodoQuantity节点为true时, -1* i订购数量
                                                      ,list.UpdateTodoQuantity ? (-1) * Convert.ToDecimal(iNetUM):0//待检件数
                                                      ,0//iRefuseNum --拒收件数
                                                      ,0//--拒收数量
                                                      ,0,0,
                                                      Convert.ToInt32(datatable.Rows[i]["ID"].ToString()),//表头内码
                                                      Convert.ToInt32(datatable.Rows[i]["AutoID"].ToString()));//表体内码  
                                }
                            }
                            // Resets the command before the next bill, so a later branch or bill
                            // starts as plain text with no leftover parameters.
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }
                        #endregion
                        #region 倒冲材料出库审核
                        // Backflush material issue runs the same audit steps against RdRecord11
                        // but posts stock with the opposite signs.
                        if (list.Type == "倒冲")
                        {
                            //判断是否存在单据
                            SetParameters(cmd, list, LANTAVIAUser);
                            DataTable dt = DBHelper.SQlReturnData("select * from RdRecord11 where ID=@ID", cmd);
                            string date;
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                string str = dt.Rows[0]["cHandler"].ToString();
                                date = dt.Rows[0]["dDate"].ToString();
                                if (!string.IsNullOrEmpty(str))
                                {
                                    throw new Exception("单据ID：" + list.ID + "不是开立状态！");
                                }
                            }
                            else
                            {
                                throw new Exception("单据ID：" + list.ID + "在U8中不存在！");
                            }
                            SetParameters(cmd, list, LANTAVIAUser);
                            if (Convert.ToDateTime(date) > DateTime.Now)
                            {
                                DBHelper.CmdExecuteNonQuery(@"UPDATE dbo.RdRecord11 SET cHandler=@UserName ,
                            dVeriDate=dDate,dnverifytime=dnmaketime WHERE ID=@ID", cmd, "审核材料出库单失败！");
                            }
                            else
                            {
                                DBHelper.CmdExecuteNonQuery(@"UPDATE dbo.RdRecord11 SET cHandler=@UserName ,
                            dVeriDate=CONVERT(VARCHAR(50),GETDATE(),112),dnverifytime=GETDATE() WHERE ID=@ID", cmd, "审核材料出库单失败！");
                            }
                            //插入U8库存表
                            SetParameters(cmd, list, LANTAVIAUser);
                            DataTable datatable = DBHelper.SQlReturnData(@"select * from dbo.RdRecords11 a inner join RdRecord11 b on a.ID=b.ID  where a.ID=@ID;", cmd);
                            cmd.Parameters.Clear();

                            if (list.UpdateStock)
                            {
                                for (int i = 0; i < datatable.Rows.Count; i++)
                                {
                                    // Backflush postings use business type 领料, voucher code 11 and
                                    // IA_ST_UnAccountVouch11.
                                    VouchKey cVouchKey = new VouchKey();
                                    cVouchKey.cBustypeUN = "领料";
                                    cVouchKey.cVouchTypeUN = "11";
                                    cVouchKey.TableName = "IA_ST_UnAccountVouch11";
                                    string iNetUM = datatable.Rows[i]["iNum"].ToString();
                                    if (iNetUM == "")
                                        iNetUM = "0";
                                    // Signs are the reverse of the inbound branch. For example,
                                    // iQuantity 5 and iNum 2 post -5 to stock, plus -2 pieces when
                                    // iscurrinum is "1", with +5 and +2 as the to-do values when
                                    // UpdateTodoQuantity is set.
                                    DBHelper.UpdateCurrentStockCCGC(cmd
                                                , datatable.Rows[i]["cInvCode"].ToString()//存货编码
                                                , datatable.Rows[i]["cWhCode"].ToString()//仓库编码
                                                , datatable.Rows[i]["cBatch"].ToString()//批次
                                                , (-1) * Convert.ToDecimal(datatable.Rows[i]["iQuantity"].ToString())//数量
                                                      , iscurrinum == "1" ? (-1) * Convert.ToDecimal(iNetUM) : 0//件数
                                                      , datatable.Rows[i]["cFree1"].ToString()
                                                      , datatable.Rows[i]["cFree2"].ToString()
                                                      , datatable.Rows[i]["cFree3"].ToString()
                                                      , datatable.Rows[i]["cFree4"].ToString()
                                                      , datatable.Rows[i]["cFree5"].ToString()
                                                      , datatable.Rows[i]["cFree6"].ToString()
                                                      , datatable.Rows[i]["cFree7"].ToString()
                                                      , datatable.Rows[i]["cFree8"].ToString()
                                                      , datatable.Rows[i]["cFree9"].ToString()
                                                      , datatable.Rows[i]["cFree10"].ToString()
                                                      , ""
                                                      , cVouchKey
                                                      , ""
                                                      , ""
                                                      , ""
                                                      , ""
                                                      ,0//--累计结算数量
                                                      ,0//--累计结算件数
                                                      ,list.UpdateTodoQuantity ? Convert.ToDecimal(datatable.Rows[i]["iQuantity"].ToString()):0//当updateTodoQuantity节点为true时, 订购数量
                                                      ,list.UpdateTodoQuantity ? Convert.ToDecimal(iNetUM):0//待检件数
                                                      ,0//iRefuseNum --拒收件数
                                                      ,0//--拒收数量
                                                      ,0,0,
                                                      Convert.ToInt32(datatable.Rows[i]["ID"].ToString()),//表头内码
                                                      Convert.ToInt32(datatable.Rows[i]["AutoID"].ToString()));//表体内码
                                }
                            }
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }
                        #endregion
                        #region 其他入审核
                        // Other inbound runs the same audit against RdRecord08 and posts positive
                        // quantities. It passes no to-do quantities, so UpdateTodoQuantity has no
                        // effect here.
                        if (list.Type == "其他入")
                        {
                            //判断是否存在单据
                            SetParameters(cmd, list, LANTAVIAUser);
                            DataTable dt = DBHelper.SQlReturnData("select * from RdRecord08 where ID=@ID", cmd);
                            string date;
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                string str = dt.Rows[0]["cHandler"].ToString();
                                date = dt.Rows[0]["dDate"].ToString();
                                if (!string.IsNullOrEmpty(str))
                                {
                                    throw new Exception("单据ID：" + list.ID + "不是开立状态！");
                                }
                            }
                            else
                            {
                                throw new Exception("单据ID：" + list.ID + "在U8中不存在！");
                            }
                            SetParameters(cmd, list, LANTAVIAUser);
                            if (Convert.ToDateTime(date) > DateTime.Now)
                            {
                                DBHelper.CmdExecuteNonQuery(@"UPDATE dbo.RdRecord08 SET cHandler=@UserName ,
                            dVeriDate=dDate,dnverifytime=dnmaketime WHERE ID=@ID", cmd, "审核材料出库单失败！");
                            }
                            else
                            {
                                DBHelper.CmdExecuteNonQuery(@"UPDATE dbo.RdRecord08 SET cHandler=@UserName ,
                            dVeriDate=CONVERT(VARCHAR(50),GETDATE(),112),dnverifytime=GETDATE() WHERE ID=@ID", cmd, "审核材料出库单失败！");
                            }
                            //插入U8库存表
                            SetParameters(cmd, list, LANTAVIAUser);
                            DataTable datatable = DBHelper.SQlReturnData(@"select * from dbo.RdRecords08 a inner join RdRecord08 b on a.ID=b.ID  where a.ID=@ID;", cmd);
                            cmd.Parameters.Clear();

                            if (list.UpdateStock)
                            {
                                for (int i = 0; i < datatable.Rows.Count; i++)
                                {
                                    // Other inbound postings use business type 其他入库, voucher code
                                    // 08 and IA_ST_UnAccountVouch08.
                                    VouchKey cVouchKey = new VouchKey();
                                    cVouchKey.cBustypeUN = "其他入库";
                                    cVouchKey.cVouchTypeUN = "08";
                                    cVouchKey.TableName = "IA_ST_UnAccountVouch08";
                                    string iNetUM = datatable.Rows[i]["iNum"].ToString();
                                    if (iNetUM == "")
                                        iNetUM = "0";
                                    // Quantity and pieces are posted with a positive sign, and all
                                    // to-do and refusal arguments are 0. The last two arguments
                                    // pass the header ID and the line AutoID.
                                    DBHelper.UpdateCurrentStockCCGC(cmd
                                                , datatable.Rows[i]["cInvCode"].ToString()//存货编码
                                                , datatable.Rows[i]["cWhCode"].ToString()//仓库编码
                                                , datatable.Rows[i]["cBatch"].ToString()//批次
                                                , Convert.ToDecimal(datatable.Rows[i]["iQuantity"].ToString())//数量
                                                      , iscurrinum == "1" ? Convert.ToDecimal(iNetUM) : 0//件数
                                                      , datatable.Rows[i]["cFree1"].ToString()
                                                      , datatable.Rows[i]["cFree2"].ToString()
                                                      , datatable.Rows[i]["cFree3"].ToString()
                                                      , datatable.Rows[i]["cFree4"].ToString()
                                                      , datatable.Rows[i]["cFree5"].ToString()
                                                      , datatable.Rows[i]["cFree6"].ToString()
                                                      , datatable.Rows[i]["cFree7"].ToString()
                                                      , datatable.Rows[i]["cFree8"].ToString()
                                                      , datatable.Rows[i]["cFree9"].ToString()
                                                      , datatable.Rows[i]["cFree10"].ToString()
                                                      , ""
                                                      , cVouchKey
                                                      , ""
                                                      , ""
                                                      , ""
                                                      , ""
                                                      ,0//--累计结算数量
                                                      ,0//--累计结算件数
                                                      ,0//订购数量
                                                      ,0//待检件数
                                                      ,0//iRefuseNum --拒收件数
                                                      ,0//--拒收数量
                                                      ,0,0,
                                                      Convert.ToInt32(datatable.Rows[i]["ID"].ToString()),//表头内码
                                                      Convert.ToInt32(datatable.Rows[i]["AutoID"].ToString()));//表体内码
                                }
                            }
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }
                        #endregion
                    }
                    // Commits every audit and stock posting of this work point together, as one
                    // unit.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back only the current work point. The rethrown exception carries only
                    // the original message, and the loop stops, so later work points are not
                    // processed.
                    if (cmd.Transaction != null)
                        cmd.Transaction.Rollback();//事务回滚
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // The connection is closed and disposed after each work point, whether it
                    // committed or failed.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
                
            }
            // Reaching here means every work point committed; failures surface only as exceptions,
            // never as a false return.
            return true;


        }

        /// <summary>
        /// 设置单据ID及审核人参数
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="list"></param>
        /// <param name="user"></param>
        private static void SetParameters(SqlCommand cmd, ICSRD1011 list, LANTAVIAUserInfo user)
        {
            // Clearing first leaves exactly @ID and @UserName bound, so repeated calls on the
            // shared command never add duplicate names.
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@ID", (object)list.ID ?? DBNull.Value);
            // A null UserName binds as an empty string, so in that case cHandler receives an empty
            // value.
            cmd.Parameters.AddWithValue("@UserName", (object)user.UserName ?? string.Empty);
        }

        /// <summary>
        /// 日志记录
        /// </summary>
        /// <param name="Bills"></param>
        private void LogInfo(List<BrilaTro.Entity.ICSRD1011> Bills)
        {
            string str = string.Empty;
            string str1 = string.Empty;
            foreach (ICSRD1011 bill in Bills)
            {
                // Each bill contributes one line with its ID, user and work point. The two strings
                // are written as separate Info entries.
                str += "\r\n 表头调拨单号：" + bill.ID + "，用户：" + bill.User + "，站点：" + bill.WorkPoint;
                foreach (ICSRD1011 list in Bills)
                {
                    str1 += "\r\n 表体主键ID： " + list.ID;
                }
            }
            //日志
            log.Info(str);
            log.Info(str1);
        }
        #endregion
    }
}
