/*
 * Creates component-allocation rows in mom_moallocate for production order lines and returns the
 * new rows as JSON. CreateManufactureOrderPick groups the incoming orders by WorkPoint and opens
 * one connection and one transaction per work point. For each order it checks the order line,
 * reserves a block of IDs and inserts one row per detail through a single shared SqlCommand. It
 * then reads the order line and the new rows back into a DataSet that is merged across orders.
 * QueryTable and the insert loop use that same command, so each step resets its text and
 * parameters first. A failure rolls back the current work point and is rethrown, but work points
 * already committed stay committed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using BrilaTro.Common;
using BrilaTro.Entity;
using System.Configuration;
using System.Data.SqlClient;
using log4net;

namespace BrilaTro.DataProject
{
    public class ManufactureOrderPick
    {
        private static ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Base ERP connection string. DBHelper.ConnectionStringFor turns it into the connection
        /// for each work point.
        /// </summary>
        private static string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        /// <summary>
        /// Class-level setting. Inside CreateManufactureOrderPick a local variable with the same
        /// name, taken from the work point, hides this field.
        /// </summary>
        private static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];

        /// <summary>
        /// 创建生产订单备料表（生产订单行的子件用料 mom_moallocate）
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string CreateManufactureOrderPick(List<LANTAVIAManufactureOrderPick> Bills)
        {
            // Collects the header and line result sets of every order. The first order assigns it
            // and later orders Merge into it, so it ends up holding rows from all work points.
            DataSet DTDT = null;
            // An empty list is rejected before any connection is opened. A null list throws
            // NullReferenceException here instead.
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }

            // Placeholders that let the catch and finally blocks refer to a connection and
            // command. Each work point replaces both.
            SqlConnection erpSqlConnection = new SqlConnection();
            SqlCommand cmdCmd = new SqlCommand();

            // One connection and one transaction per distinct WorkPoint, shared by all orders of
            // that work point so they commit or roll back together. A commit made for an earlier
            // work point is not undone if a later one fails.
            foreach (var i in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    erpSqlConnection = new SqlConnection(DBHelper.ConnectionStringFor(connString, i));
                    erpSqlConnection.Open();
                    SqlTransaction myTrans = erpSqlConnection.BeginTransaction();
                    cmdCmd = new SqlCommand();
                    // The command must carry the transaction. SqlClient rejects commands on a
                    // connection with a pending transaction unless they are enlisted in it.
                    cmdCmd.Transaction = myTrans;
                    cmdCmd.Connection = erpSqlConnection;

                    foreach (LANTAVIAManufactureOrderPick order in Bills)
                    {
                        // Orders are visited in input order and filtered to the current work
                        // point, so results keep the input order within each work point.
                        if (i != order.WorkPoint)
                        {
                            continue;
                        }

                        LANTAVIAUserInfo personinfo = new LANTAVIAUserInfo();
                        personinfo = DBHelper.GetPersonInfo(order.User, cmdCmd);
                        // A default DateTime also falls below this lower bound, so an unset
                        // operation time aborts the whole work point.
                        if (order.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + order.MTime);
                        }
                        if (order.details.Count <= 0)
                        {
                            throw new Exception("表体信息不存在！");
                        }

                        //检验工单行是否存在、是否关闭
                        DataTable orderdetail = QueryTable(cmdCmd, @"SELECT a.MoDId,isnull(a.CloseUser,'') as CloseUser,
                            (SELECT isnull(MAX(SortSeq),0) FROM mom_moallocate WHERE MoDId=a.MoDId) AS MaxSortSeq
                            FROM mom_orderdetail a WHERE a.MoDId=@MoDId", new SqlParameter("@MoDId", (object)order.DetailID ?? DBNull.Value));
                        // The lookup returns the line's MoDId, its close user (empty when the line
                        // is open) and the highest SortSeq already allocated to it, or 0 when
                        // there is none. No row means the DetailID is unknown, and a non-empty
                        // CloseUser blocks the insert.
                        if (orderdetail == null || orderdetail.Rows.Count <= 0)
                        {
                            throw new Exception("生产订单行不存在！DetailID：" + order.DetailID);
                        }
                        if (!string.IsNullOrEmpty(orderdetail.Rows[0]["CloseUser"].ToString()))
                        {
                            throw new Exception("该工单行已关闭，无法创建备料！DetailID：" + order.DetailID);
                        }
                        int MoDId = Convert.ToInt32(orderdetail.Rows[0]["MoDId"]);
                        // New rows continue numbering after the existing maximum. With MaxSortSeq
                        // 3 and two details, the inserts get SortSeq 4 and 5.
                        int SortSeq = Convert.ToInt32(orderdetail.Rows[0]["MaxSortSeq"]);

                        // Takes the second underscore-separated segment of WorkPoint as the key
                        // for ID reservation, so a WorkPoint without an underscore throws
                        // IndexOutOfRangeException here.
                        string ERPDB = order.WorkPoint.Split('_')[1];
                        // Requests as many IDs as the order has details. Only the iChildId entry
                        // of the returned dictionary is used.
                        Dictionary<string, int> AllocateIDs = DBHelper.GetAllCode(ERPDB ?? string.Empty, "mom_moallocate", order.details.Count.ToString(), order.WorkPoint, cmdCmd);
                        int AllocateId = Convert.ToInt32(AllocateIDs["iChildId"].ToString());

                        // Records the AllocateId of each inserted row so the read-back query can
                        // select exactly those rows.
                        List<int> AllocateIdList = new List<int>();
                        foreach (LANTAVIAManufactureOrderPicks pick in order.details)
                        {
                            SortSeq = SortSeq + 1;
                            string SQLhead = @"INSERT INTO mom_moallocate (AllocateId,MoDId,SortSeq,OpSeq,ComponentId,
                                    FVFlag,BaseQtyN,BaseQtyD,ParentScrap,CompScrap,
                                    Qty,IssQty,DeclaredQty,StartDemDate,EndDemDate,
                                    WhCode,WIPType,ByproductFlag,QcFlag,Offset,
                                    InvCode,AuxQty,ChangeRate,Define33,ReplenishQty,
                                    TransQty,SoType,QmFlag,OrgQty,OrgAuxQty,
                                    RequisitionFlag,RequisitionQty,RequisitionIssQty,CostWIPRel,PickingQty,
                                    PickingAuxQty,UpperMoQty,InvAlloeFlag)
                                    SELECT TOP 1 @AllocateId,b.MoDId,@SortSeq,'0000',c.PartId,
                                    '1',@BaseQtyN,@BaseQtyD,'0','0',
                                    @Qty,'0','0',m.StartDate,m.DueDate,
                                    @WhCode,@WIPType,'0','0','0',
                                    c.InvCode,@AuxQty,@ChangeRate,@Define33,'0',
                                    '0','0','0',@Qty,@AuxQty,
                                    '0','0','0','0','0',
                                    '0','0','0'
                                    FROM dbo.bas_part c
                                    INNER JOIN dbo.mom_orderdetail b ON b.MoDId=@MoDId
                                    LEFT JOIN dbo.mom_morder m ON m.MoDId=b.MoDId
                                    WHERE c.InvCode=@InvCode";

                            // The command still holds the parameters of the previous detail or of
                            // QueryTable, so they are cleared before this insert's set is added.
                            cmdCmd.Parameters.Clear();
                            cmdCmd.Parameters.Add(new SqlParameter("@AllocateId", AllocateId));
                            cmdCmd.Parameters.Add(new SqlParameter("@MoDId", MoDId));
                            cmdCmd.Parameters.Add(new SqlParameter("@SortSeq", SortSeq));
                            cmdCmd.Parameters.Add(new SqlParameter("@BaseQtyN", pick.BaseQtyN));
                            cmdCmd.Parameters.Add(new SqlParameter("@BaseQtyD", pick.BaseQtyD));
                            cmdCmd.Parameters.Add(new SqlParameter("@Qty", pick.Quantity));
                            // An empty warehouse or supply type is stored as NULL rather than as
                            // an empty string.
                            cmdCmd.Parameters.Add(new SqlParameter("@WhCode", string.IsNullOrEmpty(pick.WHCode) ? (object)DBNull.Value : pick.WHCode));
                            cmdCmd.Parameters.Add(new SqlParameter("@WIPType", string.IsNullOrEmpty(pick.SupplyType) ? (object)DBNull.Value : pick.SupplyType));
                            // A zero piece count or conversion rate is written as NULL, so a
                            // stored NULL covers both zero and missing.
                            if (pick.Amount == 0)
                            {
                                cmdCmd.Parameters.Add(new SqlParameter("@AuxQty", DBNull.Value));
                            }
                            else
                            {
                                cmdCmd.Parameters.Add(new SqlParameter("@AuxQty", pick.Amount));
                            }
                            if (pick.Factor == 0)
                            {
                                cmdCmd.Parameters.Add(new SqlParameter("@ChangeRate", DBNull.Value));
                            }
                            else
                            {
                                cmdCmd.Parameters.Add(new SqlParameter("@ChangeRate", pick.Factor));
                            }
                            cmdCmd.Parameters.Add(new SqlParameter("@Define33", string.IsNullOrEmpty(pick.Define33) ? (object)DBNull.Value : pick.Define33));
                            cmdCmd.Parameters.Add(new SqlParameter("@InvCode", (object)pick.InvCode ?? DBNull.Value));
                            cmdCmd.CommandText = SQLhead;

                            try
                            {
                                // The INSERT selects TOP 1 from bas_part by InvCode, so zero
                                // affected rows means the material code matched no part; the order
                                // line itself was confirmed above.
                                if (cmdCmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成生产订单备料表失败，物料不存在：" + pick.InvCode);
                                    throw new Exception("生成生产订单备料表失败，物料不存在：" + pick.InvCode);
                                }
                            }
                            catch (Exception ex)
                            {
                                // The zero-row exception thrown just above is also caught here and
                                // wrapped again, so its text appears nested inside the outer
                                // message together with the SQL.
                                log.Error("生成生产订单备料表失败！异常：" + ex.Message + "；SQL：\r\n" + SQLhead, ex);
                                throw new Exception("生成生产订单备料表失败！异常：" + ex.Message + "；SQL：\r\n" + SQLhead, ex);
                            }

                            AllocateIdList.Add(AllocateId);
                            // IDs are handed out downward from iChildId. With iChildId 500 and
                            // three details, the rows get 500, 499 and 498.
                            AllocateId = AllocateId - 1;
                        }

                        string SQL = @"SELECT DISTINCT a.MoDId AS IDs,a.MoDId AS DetailID,b.MoCode,a.SortSeq AS Sequence
                                FROM mom_orderdetail a 
                                INNER JOIN mom_order b ON a.MoId=b.MoId
                                WHERE a.MoDId={0}

                                SELECT a.MoDId AS IDs,a.AllocateId,a.SortSeq AS Sequence,a.InvCode,a.Qty AS Quantity,a.AuxQty AS Amount,
                                a.WhCode AS WHCode,a.WIPType AS SupplyType,a.BaseQtyN,a.BaseQtyD,a.ChangeRate AS Factor,a.Define33
                                FROM mom_moallocate a
                                WHERE a.AllocateId in ({1})";
                        // Fills {0} with the order line ID and {1} with the comma-separated
                        // AllocateId list, for example 500,499,498. The batch returns a header
                        // result set and then a line result set, both exposing IDs.
                        SQL = string.Format(SQL, MoDId, string.Join(",", AllocateIdList));

                        if (DTDT != null)
                        {
                            DTDT.Merge(DBHelper.SQlReturnDataSet(SQL, cmdCmd));
                        }
                        else
                        {
                            DTDT = DBHelper.SQlReturnDataSet(SQL, cmdCmd);
                        }

                        // Resets the shared command after DBHelper has used it, so the next order
                        // starts with a text command and no parameters.
                        cmdCmd.CommandType = CommandType.Text;
                        cmdCmd.Parameters.Clear();
                    }

                    cmdCmd.Transaction.Commit();
                }
                catch (Exception exc)
                {
                    if (cmdCmd.Transaction != null)
                    {
                        // Undoes this work point's inserts. The rethrown exception carries only
                        // the message, not the original exception.
                        cmdCmd.Transaction.Rollback();
                    }

                    log.Error(exc.Message);
                    throw new Exception(exc.Message);
                }
                finally
                {
                    // Runs whether or not the work point committed, so every connection opened in
                    // the loop is closed and disposed.
                    if (erpSqlConnection.State == ConnectionState.Open)
                    {
                        erpSqlConnection.Close();
                    }

                    erpSqlConnection.Dispose();
                }
            }

            // Serializes the merged DataSet, passing "details" and the IDs column that both result
            // sets share.
            return JSON.DataSetToJson(DTDT, "details", "IDs");
        }

        /// <summary>
        /// Runs a query on the shared command inside its transaction and returns the filled table.
        /// Parameters are cleared in the finally block, so even a failed query leaves none behind
        /// for the next use of the command.
        /// </summary>
        private static DataTable QueryTable(SqlCommand cmd, string sql, params SqlParameter[] parameters)
        {
            DataTable table = new DataTable();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            try
            {
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    adapter.Fill(table);
                }
            }
            finally
            {
                cmd.Parameters.Clear();
            }
            return table;
        }
    }
}
