/*
 * Approves disassembly slips (AssemVouch) together with their open stock-out and stock-in
 * receipts, grouped by WorkPoint. Each WorkPoint gets one connection and one transaction, and
 * every bill of that site runs on the same command. For each bill the code checks the slip first,
 * reads the receipt lines, then approves the slip and the receipts, and finally changes current
 * stock through DBHelper.UpdateCurrentStockCCGC when UpdateStock is set. A failure rolls back only
 * the current WorkPoint's transaction and is rethrown, so sites handled earlier stay committed.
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

namespace BrilaTro.DataProject
{
    /// <summary>
    /// Approves disassembly slips (AssemVouch) by ID per site. The slip's stock-out and stock-in
    /// receipts (RdRecord09/RdRecord08 whose lines point at the slip lines through iTrIds) that
    /// are still open are approved with it, and with UpdateStock their lines change current stock.
    /// </summary>
    public class DisassemblyDoc
    {
        #region 属性
        //日志
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        //ERP数据库连接
        private static string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        /// <summary>
        /// Only the value "1" makes UpdateStock pass the piece count (iNum) to current stock; any
        /// other value passes 0.
        /// </summary>
        private static string iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];   // 是否更新现存件数
        /// <summary>
        /// Only the value "是" turns on the consolidation check, which takes the account ID from the
        /// part of WorkPoint after its first underscore.
        /// </summary>
        private static string isArrange = ConfigurationManager.AppSettings["isArrange"];   // 是否校验现存量整理
        #endregion
        #region 拆卸单审核
        /// <summary>
        /// 拆卸单审核
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public bool Dismrecord01(List<LANTAVIADisassemblyDoc> Bills)
        {
            SqlConnection conn = new SqlConnection();
            // These two objects are placeholders; each WorkPoint replaces both before use.
            SqlCommand cmd = new SqlCommand();
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // The bills are logged before any database work, so a failed run still leaves its
            // input in the log.
            LogInfo(Bills);

            // Bills are grouped by WorkPoint because each site has its own database, built by
            // filling the WorkPoint into the ERPConnStr template.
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
                    // The inner loop walks the whole list and skips the bills of other sites, so
                    // the bills of each site keep their order.
                    foreach (LANTAVIADisassemblyDoc list in Bills)
                    {
                        if (model != list.WorkPoint)
                            continue;
                        #region 现存量整理判断
                        if (isArrange == "是" && !DBHelper.IsInventoryConsolidation(cmd, list.WorkPoint))
                            throw new Exception("U8正在整理现存量，请稍后再试");
                        #endregion

                        LANTAVIAUserInfo LANTAVIAUser = new LANTAVIAUserInfo();
                        // GetPersonInfo throws for an unknown person code, which aborts and rolls
                        // back the whole site.
                        LANTAVIAUser = DBHelper.GetPersonInfo(list.User, cmd);

                        //判断是否存在单据
                        SetParameters(cmd, list, LANTAVIAUser);
                        // A slip must exist and still have no cVerifyPerson; otherwise the site's
                        // transaction is rolled back.
                        DataTable dt = DBHelper.SQlReturnData("select * from AssemVouch where ID=@ID", cmd);
                        string date;
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            string str = dt.Rows[0]["cVerifyPerson"].ToString();
                            date = dt.Rows[0]["dAVDate"].ToString();
                            if (!string.IsNullOrEmpty(str))
                            {
                                throw new Exception("单据ID：" + list.ID + "不是开立状态！");
                            }
                        }
                        else
                        {
                            throw new Exception("单据ID：" + list.ID + "在U8中不存在！");
                        }

                        //未审核的拆卸出库、拆卸入库单表体
                        SetParameters(cmd, list, LANTAVIAUser);
                        // The lines are read before any approval because the query keeps only
                        // receipts whose cHandler is empty; once the receipts are approved below,
                        // these queries would return no rows. Receipts are tied to the slip
                        // through iTrIds matching the slip line's autoID and cBusCode matching the
                        // slip code.
                        DataTable outRows = DBHelper.SQlReturnData(@"select a.*,b.cWhCode,b.cBusType from dbo.RdRecords09 a 
                            inner join RdRecord09 b on a.ID=b.ID
                            inner join AssemVouchs c on a.iTrIds=c.autoID and b.cBusCode=c.cAVCode
                            where c.ID=@ID and isnull(b.cHandler,'')=''", cmd);
                        SetParameters(cmd, list, LANTAVIAUser);
                        DataTable inRows = DBHelper.SQlReturnData(@"select a.*,b.cWhCode,b.cBusType from dbo.RdRecords08 a 
                            inner join RdRecord08 b on a.ID=b.ID
                            inner join AssemVouchs c on a.iTrIds=c.autoID and b.cBusCode=c.cAVCode
                            where c.ID=@ID and isnull(b.cHandler,'')=''", cmd);

                        SetParameters(cmd, list, LANTAVIAUser);
                        // For a slip dated after now, the verify date copies the slip date and the
                        // verify time copies the make time; otherwise both take the current date
                        // and time.
                        if (Convert.ToDateTime(date) > DateTime.Now)
                        {
                            DBHelper.CmdExecuteNonQuery(@"UPDATE dbo.AssemVouch SET cVerifyPerson=@UserName ,
                            dVerifyDate=dAVDate,dnverifytime=dnmaketime WHERE ID=@ID", cmd, "审核拆卸单失败！");
                        }
                        else
                        {
                            DBHelper.CmdExecuteNonQuery(@"UPDATE dbo.AssemVouch SET cVerifyPerson=@UserName ,
                            dVerifyDate=CONVERT(VARCHAR(50),GETDATE(),112),dnverifytime=GETDATE() WHERE ID=@ID", cmd, "审核拆卸单失败！");
                        }

                        //审核拆卸单生成的出入库单
                        foreach (string table in new[] { "RdRecord09", "RdRecord08" })
                        {
                            DataTable rows = table == "RdRecord09" ? outRows : inRows;
                            // Several lines share one receipt header, so the header IDs are
                            // collected and each one is approved once.
                            List<int> rdIDs = new List<int>();
                            foreach (DataRow r in rows.Rows)
                            {
                                rdIDs.Add(Convert.ToInt32(r["ID"]));
                            }
                            foreach (int rdID in rdIDs.Distinct())
                            {
                                cmd.CommandType = CommandType.Text;
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddWithValue("@RdID", rdID);
                                cmd.Parameters.AddWithValue("@UserName", (object)LANTAVIAUser.UserName ?? string.Empty);
                                // CmdExecuteNonQuery throws when no row changes, so a receipt that
                                // has vanished aborts the site.
                                DBHelper.CmdExecuteNonQuery(@"UPDATE dbo." + table + @" SET cHandler=@UserName ,
                            dVeriDate=CONVERT(VARCHAR(50),GETDATE(),112),dnverifytime=GETDATE() WHERE ID=@RdID", cmd, "审核拆卸单出入库单失败！");
                            }
                        }
                        // UpdateStock works through DBHelper's own commands, so the command's
                        // parameters are not needed from here on.
                        cmd.Parameters.Clear();

                        if (list.UpdateStock)
                        {
                            //拆卸出库：现存量减少
                            UpdateStock(cmd, outRows, -1, "09");
                            //拆卸入库：现存量增加
                            UpdateStock(cmd, inRows, 1, "08");
                        }
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                    }
                    // The commit happens only after every bill of the site has passed, so one bad
                    // bill undoes all bills of that site.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The check covers the case where no transaction has been set on the command.
                    if (cmd.Transaction != null)
                        cmd.Transaction.Rollback();//事务回滚
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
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
            // True is returned only when every site has committed; any failure ends in an
            // exception instead.
            return true;
        }

        /// <summary>
        /// 按出入库单表体更新现存量
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="datatable">表体（含表头仓库、业务类型）</param>
        /// <param name="sign">出库 -1，入库 1</param>
        /// <param name="vouchType">09 或 08</param>
        private static void UpdateStock(SqlCommand cmd, DataTable datatable, int sign, string vouchType)
        {
            // One stock change per receipt line: with sign −1 a stock-out line of quantity 5
            // lowers on-hand by 5, and with sign 1 a stock-in line raises it by 5.
            for (int i = 0; i < datatable.Rows.Count; i++)
            {
                VouchKey cVouchKey = new VouchKey();
                cVouchKey.cBustypeUN = datatable.Rows[i]["cBusType"].ToString();
                cVouchKey.cVouchTypeUN = vouchType;
                // The voucher type picks the unaccounted-voucher table, e.g. "09" gives
                // IA_ST_UnAccountVouch09, where each line is recorded under the receipt's business
                // type.
                cVouchKey.TableName = "IA_ST_UnAccountVouch" + vouchType;
                // An empty piece count is read as 0 so that the conversion below does not fail.
                string iNetUM = datatable.Rows[i]["iNum"].ToString();
                if (iNetUM == "")
                    iNetUM = "0";
                // The VMI vendor and the four reserve strings are empty and the eight to-do
                // amounts are 0, so only on-hand quantity and pieces change; the receipt's ID and
                // AutoID identify the line in the unaccounted-voucher table.
                DBHelper.UpdateCurrentStockCCGC(cmd
                            , datatable.Rows[i]["cInvCode"].ToString()//存货编码
                            , datatable.Rows[i]["cWhCode"].ToString()//仓库编码
                            , datatable.Rows[i]["cBatch"].ToString()//批次
                            , sign * Convert.ToDecimal(datatable.Rows[i]["iQuantity"].ToString())//数量
                                  , iscurrinum == "1" ? sign * Convert.ToDecimal(iNetUM) : 0//件数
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
                                  , 0, 0, 0, 0, 0, 0, 0, 0,
                                  Convert.ToInt32(datatable.Rows[i]["ID"].ToString()),//表头内码
                                  Convert.ToInt32(datatable.Rows[i]["AutoID"].ToString()));//表体内码
            }
        }

        /// <summary>
        /// 设置单据ID及审核人参数
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="list"></param>
        /// <param name="user"></param>
        private static void SetParameters(SqlCommand cmd, LANTAVIADisassemblyDoc list, LANTAVIAUserInfo user)
        {
            cmd.CommandType = CommandType.Text;
            // Clearing first keeps parameters of earlier statements from reaching the next one.
            cmd.Parameters.Clear();
            cmd.Parameters.AddWithValue("@ID", (object)list.ID ?? DBNull.Value);
            // A missing user name is sent as an empty string, so the @UserName parameter always
            // carries a value.
            cmd.Parameters.AddWithValue("@UserName", (object)user.UserName ?? string.Empty);
        }

        /// <summary>
        /// 日志记录
        /// </summary>
        /// <param name="Bills"></param>
        private void LogInfo(List<LANTAVIADisassemblyDoc> Bills)
        {
            string str = string.Empty;
            foreach (LANTAVIADisassemblyDoc bill in Bills)
            {
                str += "\r\n 表头拆卸单ID：" + bill.ID + "，用户：" + bill.User + "，站点：" + bill.WorkPoint;
            }
            //日志
            log.Info(str);
        }
        #endregion
    }
}
