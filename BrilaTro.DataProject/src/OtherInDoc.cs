/*
 * Approves other-inbound documents in RdRecord08 that are linked to a transfer voucher, and can
 * add their lines to stock. Bills are grouped by WorkPoint, and each group runs on its own
 * connection and transaction. For each bill, the header must exist with an empty cHandler, and a
 * linked TransVouch, when found, must be verified in the current month. The approver and verify
 * date are then written, and each line goes to DBHelper.UpdateCurrentStockCCGC, with CurrentStock
 * logged before and after through GetCurrentStock. Failures are written into each bill's details
 * rather than thrown, and the whole list comes back as JSON.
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
    public class OtherInDoc
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        private static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];
        /// <summary>
        /// When "1", iNum is added to stock as the second quantity; any other value passes 0.
        /// </summary>
        private static string iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];
        private static string Type = ConfigurationManager.AppSettings["Type"];
        /// <summary>
        /// When this equals "是", each bill calls DBHelper.IsInventoryConsolidation first and fails
        /// its work point if the call returns false.
        /// </summary>
        private static string isArrange = ConfigurationManager.AppSettings["isArrange"];
        /// <summary>
        /// 调入单转其他入库审核
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string ConfirmRd08(List<LANTAVIAOtherInDoc> Bills)
        {
            // Returns the input list as JSON, with IsSuccess and Message set on every detail of
            // every bill. Only an empty or null list throws. Each work point commits or rolls back
            // on its own, so one call can return both outcomes.
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            if (Bills.Count <= 0)
                throw new Exception("传送数据为空！");
            LogInfo(Bills);
            List<string> WorkPointList = Bills.Select(t => t.WorkPoint).Distinct().ToList();//站点集合
            foreach (var WorkPoint in WorkPointList)
            {
                // Kept so the same bills can be marked as succeeded or failed once the transaction
                // ends.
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
                        string billID = ("" + item.ID).Replace("'", "''");
                        LANTAVIAUserInfo person = new LANTAVIAUserInfo();
                        person = DBHelper.GetPersonInfo(item.User, cmd);
                        // Quotes are doubled so the approver's name can be embedded in the UPDATE
                        // statements below.
                        string userName = (person.UserName + "").Replace("'", "''");
                        //U8审核前判断是否已审核

                        string dDate;
                        // dDate is only assigned when the header exists, and the else branch
                        // throws, so it is always set by the time it is parsed below.
                        DataTable dt = DBHelper.SQlReturnData(@"select * from RdRecord08 where ID='" + billID + "'", cmd);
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
                        // Finds the transfer voucher whose ctvcode equals the header's cBusCode.
                        // STATETIME is the first day of dVerifyDate's month and ENDTIME its last
                        // day. For a verify date on day 15, subtracting 14 days reaches day 1,
                        // while adding a month and subtracting 15 days reaches the last day of the
                        // original month. Style 111 gives yyyy/mm/dd text.
                        dt = DBHelper.SQlReturnData(@"select convert(varchar,dateadd(day,-day(dVerifyDate)+1,dVerifyDate),111)  STATETIME
,convert(varchar,dateadd(day,-day(dVerifyDate),dateadd(month,1,dVerifyDate)),111)  ENDTIME,* from TransVouch where ctvcode=(select cBusCode from dbo.RdRecord08 where id='" + billID + "')", cmd);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            string STATETIME = dt.Rows[0]["STATETIME"].ToString();
                            // One day is added so the whole last day counts: the upper bound
                            // becomes midnight at the start of the next month.
                            string ENDTIME = Convert.ToDateTime(dt.Rows[0]["ENDTIME"].ToString()).AddDays(1).ToString();

                            // Rejects approval before the month starts or after it ends. When no
                            // transfer voucher is found, this check is skipped.
                            if (DateTime.Now > Convert.ToDateTime(ENDTIME) | DateTime.Now < Convert.ToDateTime(STATETIME))
                            {
                                throw new Exception("单据ID：" + item.ID + "不是在调拨单当月，审核无效！");
                            }
                        }
                        // If the document date is later than now, dVeriDate takes dDate and
                        // dnverifytime takes dnmaketime. Otherwise today's date in style 112
                        // (yyyymmdd) and the current timestamp are used. Convert.ToDateTime parses
                        // dDate with the current culture.
                        if (Convert.ToDateTime(dDate) > System.DateTime.Now)
                        {
                            DBHelper.CmdExecuteNonQuery(@"UPDATE dbo.RdRecord08 SET cHandler='" + userName + @"' ,
                            dVeriDate=dDate,dnverifytime=dnmaketime WHERE ID='" + billID + "'", cmd, "审核其他入库单失败！");
                        }
                        else
                        {
                            DBHelper.CmdExecuteNonQuery(@"UPDATE dbo.RdRecord08 SET cHandler='" + userName + @"' ,
                            dVeriDate=CONVERT(VARCHAR(50),GETDATE(),112),dnverifytime=GETDATE() WHERE ID='" + billID + "'", cmd, "审核其他入库单失败！");
                        }
                        // Read after the approval UPDATE within the same transaction, so the
                        // joined header columns already show the new cHandler.
                        DataTable dt1 = DBHelper.SQlReturnData("select * from dbo.RdRecords08 a inner join RdRecord08 b on a.ID=b.ID  where a.ID='" + billID + "';", cmd);
                        //更新库存
                        if (item.UpdateStock)
                        {
                            for (int i = 0; i < dt1.Rows.Count; i++)
                            {
                                // Matching CurrentStock rows are serialized and logged so each
                                // line's stock before and after the change can be compared.
                                string CurrentStockold = JsonConvert.SerializeObject(GetCurrentStock(cmd, dt1.Rows[i]));
                                log.Info(CurrentStockold);
                                VouchKey vouchkey = new VouchKey();
                                vouchkey.cBustypeUN = "其他入库";
                                vouchkey.cVouchTypeUN = "08";
                                vouchkey.TableName = "IA_ST_UnAccountVouch08";
                                // An empty iNum becomes "0" so Convert.ToDecimal does not throw on
                                // an empty string.
                                String cPickOrder = dt1.Rows[i]["iNum"].ToString();
                                if (cPickOrder == "")
                                {
                                    cPickOrder = "0";
                                }
                                // Stock quantities are positive here because goods come in:
                                // iQuantity 5 and iNum 2 pass 5 and, when iscurrinum is "1", 2.
                                // When UpdateTodoQuantity is set, the third and fourth slots after
                                // the four empty strings get the negated values, -5 and -2.
                                DBHelper.UpdateCurrentStockCCGC(cmd, dt1.Rows[i]["cInvCode"].ToString(), dt1.Rows[i]["cWhCode"].ToString(), dt1.Rows[i]["cBatch"].ToString(),
                                      Convert.ToDecimal(dt1.Rows[i]["iQuantity"].ToString()),iscurrinum == "1" ? Convert.ToDecimal(cPickOrder) : 0, dt1.Rows[i]["cFree1"].ToString(), dt1.Rows[i]["cFree2"].ToString(), dt1.Rows[i]["cFree3"].ToString(),
                                      dt1.Rows[i]["cFree4"].ToString(), dt1.Rows[i]["cFree5"].ToString(), dt1.Rows[i]["cFree6"].ToString(), dt1.Rows[i]["cFree7"].ToString(),
                                      dt1.Rows[i]["cFree8"].ToString(), dt1.Rows[i]["cFree9"].ToString(), dt1.Rows[i]["cFree10"].ToString(), "", vouchkey,
                                      "", "", "", "", 0, 0, item.UpdateTodoQuantity ? decimal.MinusOne * Convert.ToDecimal(dt1.Rows[i]["iQuantity"].ToString()) : 0, 
                                      item.UpdateTodoQuantity ? decimal.MinusOne * Convert.ToDecimal(cPickOrder) : 0,
                                      0, 0, 0, 0,
                                      Convert.ToInt32(dt1.Rows[i]["ID"].ToString()), Convert.ToInt32(dt1.Rows[i]["AutoID"].ToString()));

                                CurrentStockold = JsonConvert.SerializeObject(GetCurrentStock(cmd, dt1.Rows[i]));
                                log.Info(CurrentStockold);
                            }
                        }
                        // Resets the shared command to plain text with no parameters before the
                        // next bill reuses it.
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();

                    }

                    // Details are marked successful only after the commit succeeds; a failing
                    // commit lands in the catch, which marks them failed instead.
                    cmd.Transaction.Commit();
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
                    // Rolls back this work point. The error is logged and stored on every detail
                    // of its bills instead of being rethrown, so the loop goes on with the next
                    // work point.
                    if (cmd.Transaction != null)
                    {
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
            return JsonConvert.SerializeObject(Bills);

        }
        /// <summary>
        /// Reads the CurrentStock rows that match the line's warehouse, inventory, batch and all
        /// ten free fields, with cVMIVenCode empty. The query runs on the caller's connection and
        /// transaction: SqlClient rejects a command on a connection with a pending transaction
        /// unless that transaction is attached, and sharing it also lets the query see the
        /// uncommitted stock change.
        /// </summary>
        private static DataTable GetCurrentStock(SqlCommand cmd, DataRow row)
        {
            const string sql = @" select * from CurrentStock where cWhCode=@cWhCode and cInvCode=@cInvCode and cBatch=@cBatch 
and cVMIVenCode='' and cFree1=@cFree1 and cFree2=@cFree2 and cFree3=@cFree3 and cFree4=@cFree4 and cFree5=@cFree5
 and cFree6=@cFree6 and cFree7=@cFree7 and cFree8=@cFree8 and cFree9=@cFree9 and cFree10=@cFree10 ";
            using (SqlCommand query = new SqlCommand(sql, cmd.Connection, cmd.Transaction))
            {
                // Values pass through ToString, so a DBNull becomes an empty string and matches
                // only columns holding '' rather than NULL.
                query.Parameters.AddWithValue("@cWhCode", row["cWhCode"].ToString());
                query.Parameters.AddWithValue("@cInvCode", row["cInvCode"].ToString());
                query.Parameters.AddWithValue("@cBatch", row["cBatch"].ToString());
                // Adds @cFree1 through @cFree10 from the row's cFree1 through cFree10 columns.
                for (int n = 1; n <= 10; n++)
                {
                    query.Parameters.AddWithValue("@cFree" + n, row["cFree" + n].ToString());
                }
                DataTable table = new DataTable();
                using (SqlDataAdapter adapter = new SqlDataAdapter(query))
                {
                    adapter.Fill(table);
                }
                return table;
            }
        }
        /// <summary>
        /// Logs the batch before any database work starts, so the request is recorded even if every
        /// work point fails.
        /// </summary>
        private void LogInfo(List<LANTAVIAOtherInDoc> Bills)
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
