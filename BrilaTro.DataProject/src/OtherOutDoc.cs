/*
 * Approves pending other-outbound documents in RdRecord09 and, when asked, deducts their lines
 * from current stock. ConfirmRd09 logs the request, groups bills by WorkPoint and runs each group
 * in one transaction. For each bill it checks the consolidation flag, confirms the document exists
 * with no handler, enforces the transfer-month window, stamps the handler and verify time, then
 * adjusts stock line by line through DBHelper. It does not throw per work point; it writes the
 * outcome into IsSuccess and Message of every detail and returns the whole input list as JSON.
 * QueryTable, ExecuteCommand and GetCurrentStock all drive the same SqlCommand, resetting its text
 * and parameters each time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BrilaTro.Common;
using BrilaTro.Entity;
using System.Configuration;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Reflection;
using log4net;

namespace BrilaTro.DataProject
{
    public class OtherOutDoc
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        private static string iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];
        private static string isArrange = ConfigurationManager.AppSettings["isArrange"];
        /// <summary>
        /// 其他出库单（杂发、两步调出）审核
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string ConfirmRd09(List<LANTAVIAOtherOutDoc> Bills)
        {
            // Placeholders so that catch and finally can refer to them. Each work point replaces
            // both.
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            // An empty list throws to the caller directly, unlike the per-work-point failures
            // below, which are recorded on the details.
            if (Bills.Count <= 0)
                throw new Exception("传送数据为空！");
            // Logs the request before any database work, so it is recorded even when a work point
            // later fails.
            LogInfo(Bills);
            List<string> WorkPointList = Bills.Select(t => t.WorkPoint).Distinct().ToList();//站点集合
            foreach (var WorkPoint in WorkPointList)
            {
                // These are the same bill objects as in Bills, so setting IsSuccess on them below
                // shows up in the returned JSON.
                var values = Bills.Where(a => a.WorkPoint == WorkPoint).ToList();// 站点下单据集合
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));

                    conn.Open();
                    SqlTransaction tx = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = tx;
                    cmd.Connection = conn;
                    foreach (var item in values)
                    {
                        //检查单据是否处于整理现存量状态
                        if (isArrange == "是" && !DBHelper.IsInventoryConsolidation(cmd, item.WorkPoint))
                            throw new Exception("U8正在整理现存量，请稍后再试");
                        // Resolves the user whose UserName is written as cHandler; it falls back
                        // to an empty string when that name is null.
                        LANTAVIAUserInfo person = new LANTAVIAUserInfo();
                        person = DBHelper.GetPersonInfo(item.User, cmd);
                        //U8审核前判断是否已审核
                        string dDate;
                        // A missing document is rejected. A document whose cHandler is non-empty
                        // is already approved and is also rejected. Its dDate is kept to choose
                        // the verify date below.
                        DataTable dt = QueryTable(cmd, "select * from RdRecord09 where ID=@ID", new SqlParameter("@ID", (object)item.ID ?? DBNull.Value));
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            string cHandler = dt.Rows[0]["cHandler"].ToString();
                            dDate = dt.Rows[0]["dDate"].ToString();
                            if (!string.IsNullOrEmpty(cHandler))
                                throw new Exception("单据ID：" + item.ID + "不是开立状态！");
                        }
                        else
                        {
                            throw new Exception("单据ID：" + item.ID + "在U8中不存在！");
                        }
                        //调拨单生成的其他出库单只能在调拨单当月审核
                        dt = QueryTable(cmd, @"select convert(varchar,dateadd(day,-day(dVerifyDate)+1,dVerifyDate),111)  STATETIME
,convert(varchar,dateadd(day,-day(dVerifyDate),dateadd(month,1,dVerifyDate)),111)  ENDTIME,* from TransVouch where ctvcode=(select cBusCode from dbo.RdRecord09 where ID=@ID)", new SqlParameter("@ID", item.ID));
                        // The query looks up the transfer whose code equals this document's
                        // cBusCode and returns the first and last day of that transfer's
                        // verification month. No row means the document has no such transfer, and
                        // the window check is skipped.
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            string STATETIME = dt.Rows[0]["STATETIME"].ToString();
                            // Adding one day to the last day of the month gives midnight of the
                            // next month's first day. For a transfer verified on day 15 of a
                            // 30-day month, approval is accepted from day 1 through the end of day
                            // 30.
                            string ENDTIME = Convert.ToDateTime(dt.Rows[0]["ENDTIME"].ToString()).AddDays(1).ToString();

                            if (DateTime.Now > Convert.ToDateTime(ENDTIME) | DateTime.Now < Convert.ToDateTime(STATETIME))
                            {
                                throw new Exception("单据ID：" + item.ID + "不是在调拨单当月，审核无效！");
                            }
                        }
                        // A document dated in the future takes its own date and make time as
                        // verify date and time. Otherwise the current date in style 112 (yyyymmdd)
                        // and the current time are used. ExecuteCommand throws if no row is
                        // updated.
                        if (Convert.ToDateTime(dDate) > System.DateTime.Now)
                        {
                            ExecuteCommand(cmd, @"UPDATE dbo.RdRecord09 SET cHandler=@UserName ,
                            dVeriDate=dDate,dnverifytime=dnmaketime WHERE ID=@ID", "审核其他出库单失败！",
                                new SqlParameter("@UserName", (object)person.UserName ?? string.Empty), new SqlParameter("@ID", item.ID));
                        }
                        else
                        {
                            ExecuteCommand(cmd, @"UPDATE dbo.RdRecord09 SET cHandler=@UserName ,
                            dVeriDate=CONVERT(VARCHAR(50),GETDATE(),112),dnverifytime=GETDATE() WHERE ID=@ID", "审核其他出库单失败！",
                                new SqlParameter("@UserName", (object)person.UserName ?? string.Empty), new SqlParameter("@ID", item.ID));
                        }
                        // Joins lines to the header so each row carries the header's cWhCode,
                        // which the stock lookup and update need.
                        DataTable dt1 = QueryTable(cmd, "select * from dbo.RdRecords09 a inner join RdRecord09 b on a.ID=b.ID  where a.ID=@ID", new SqlParameter("@ID", item.ID));
                        //更新库存
                        if (item.UpdateStock)
                        {
                            for (int i = 0; i < dt1.Rows.Count; i++)
                            {
                                // The matching stock row is serialized and logged before and after
                                // the update, giving a before/after trace for each line.
                                string CurrentStockold = JsonConvert.SerializeObject(GetCurrentStock(cmd, dt1.Rows[i]));
                                log.Info(CurrentStockold);
                                // Describes this voucher to DBHelper: business type "other
                                // outbound", voucher type 09 and its unaccounted table.
                                VouchKey vouchkey = new VouchKey();
                                vouchkey.cBustypeUN = "其他出库";
                                vouchkey.cVouchTypeUN = "09";
                                vouchkey.TableName = "IA_ST_UnAccountVouch09";
                                // The quantity is always passed negated. The piece count is
                                // negated only when iscurrinum is "1". The same pair is passed
                                // negated again in the to-do slots only when UpdateTodoQuantity is
                                // set, and the line's ID and AutoID close the list.
                                String cPickOrder = dt1.Rows[i]["iNum"].ToString();
                                if (cPickOrder == "")
                                {
                                    // An empty iNum, which is how NULL reads after ToString,
                                    // becomes 0 so the Convert calls do not fail.
                                    cPickOrder = "0";
                                }
                                // 出库：现存量减少，待出库数量（fOut）随之减少
                                DBHelper.UpdateCurrentStockCCGC(cmd, dt1.Rows[i]["cInvCode"].ToString(), dt1.Rows[i]["cWhCode"].ToString(), dt1.Rows[i]["cBatch"].ToString(),
                                      -Convert.ToDecimal(dt1.Rows[i]["iQuantity"].ToString()), iscurrinum == "1" ? -Convert.ToDecimal(cPickOrder) : 0, dt1.Rows[i]["cFree1"].ToString(), dt1.Rows[i]["cFree2"].ToString(), dt1.Rows[i]["cFree3"].ToString(),
                                      dt1.Rows[i]["cFree4"].ToString(), dt1.Rows[i]["cFree5"].ToString(), dt1.Rows[i]["cFree6"].ToString(), dt1.Rows[i]["cFree7"].ToString(),
                                      dt1.Rows[i]["cFree8"].ToString(), dt1.Rows[i]["cFree9"].ToString(), dt1.Rows[i]["cFree10"].ToString(), "", vouchkey,
                                      "", "", "", "", item.UpdateTodoQuantity ? decimal.MinusOne * Convert.ToDecimal(dt1.Rows[i]["iQuantity"].ToString()) : 0,
                                      item.UpdateTodoQuantity ? decimal.MinusOne * Convert.ToDecimal(cPickOrder) : 0, 0, 0,
                                      0, 0, 0, 0,
                                      Convert.ToInt32(dt1.Rows[i]["ID"].ToString()), Convert.ToInt32(dt1.Rows[i]["AutoID"].ToString()));

                                CurrentStockold = JsonConvert.SerializeObject(GetCurrentStock(cmd, dt1.Rows[i]));
                                log.Info(CurrentStockold);
                            }
                        }
                        // Resets the shared command after DBHelper calls so the next bill starts
                        // with a text command and no parameters.
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                    }

                    cmd.Transaction.Commit();
                    // Success is recorded only after the commit, on every detail of every bill in
                    // this work point.
                    values.ForEach(a =>
                    {
                        a.details.ForEach(d =>
                        {
                            d.IsSuccess = true;
                            d.Message = "";
                        });
                    });
                }
                catch (Exception ex)
                {
                    if (cmd.Transaction != null)
                    {
                        // Failures are not rethrown. After rollback, every detail of this work
                        // point's bills gets IsSuccess false with the exception message, and the
                        // loop continues with the next work point.
                        cmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    values.ForEach(a =>
                    {
                        a.details.ForEach(d =>
                        {
                            d.IsSuccess = false;
                            d.Message = ex.Message;
                        });
                    });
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
            // Returns the input list itself, now carrying the per-detail outcome of each work
            // point.
            return JsonConvert.SerializeObject(Bills);

        }
        /// <summary>
        /// Finds current stock rows that match a line's warehouse, material, batch and all ten free
        /// attributes, limited to rows with an empty VMI vendor code. Here the result is used only
        /// for logging.
        /// </summary>
        private static DataTable GetCurrentStock(SqlCommand cmd, DataRow row)
        {
            const string sql = @" select * from CurrentStock where cWhCode=@cWhCode and cInvCode=@cInvCode and cBatch=@cBatch 
and cVMIVenCode='' and cFree1=@cFree1 and cFree2=@cFree2 and cFree3=@cFree3 and cFree4=@cFree4 and cFree5=@cFree5
 and cFree6=@cFree6 and cFree7=@cFree7 and cFree8=@cFree8 and cFree9=@cFree9 and cFree10=@cFree10 ";
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@cWhCode", row["cWhCode"].ToString()));
            parameters.Add(new SqlParameter("@cInvCode", row["cInvCode"].ToString()));
            parameters.Add(new SqlParameter("@cBatch", row["cBatch"].ToString()));
            // The row must have columns cFree1 to cFree10, otherwise the DataRow indexer throws.
            for (int n = 1; n <= 10; n++)
            {
                parameters.Add(new SqlParameter("@cFree" + n, row["cFree" + n].ToString()));
            }
            return QueryTable(cmd, sql, parameters.ToArray());
        }
        /// <summary>
        /// Fills a table from the shared command within its transaction. Parameters are cleared
        /// after a successful fill so the next caller starts empty.
        /// </summary>
        private static DataTable QueryTable(SqlCommand cmd, string sql, params SqlParameter[] parameters)
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            DataTable table = new DataTable();
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            adapter.Fill(table);
            cmd.Parameters.Clear();
            return table;
        }
        /// <summary>
        /// Runs a non-query on the shared command and throws the given message when no row was
        /// affected, which lets callers use it as an existence check.
        /// </summary>
        private static void ExecuteCommand(SqlCommand cmd, string sql, string message, params SqlParameter[] parameters)
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            int rows = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            if (rows <= 0)
            {
                throw new Exception(message);
            }
        }
        /// <summary>
        /// Writes two info entries: one line per bill with ID, user and work point, and one line
        /// per detail ID across all bills.
        /// </summary>
        private void LogInfo(List<LANTAVIAOtherOutDoc> Bills)
        {
            string strSql = string.Empty;
            string detailsSql = string.Empty;
            foreach (var item in Bills)
            {
                strSql = strSql + "\r\n 表头单据ID：" + item.ID + "，用户：" + item.User + "，站点：" + item.WorkPoint;
                foreach (var det in item.details)
                {
                    detailsSql = detailsSql + "\r\n 表体主键ID： " + det.DetailID;
                }

            }
            log.Info(strSql);
            log.Info(detailsSql);
        }
    }
}
