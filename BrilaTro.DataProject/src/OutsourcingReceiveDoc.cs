/*
 * Reads outsourced-processing receipt documents from each site's ERP database and returns them as
 * one JSON table. Get groups the requested items by WorkPoint and opens one connection and
 * transaction for each distinct work point. For each item it runs a filtered query on a single
 * shared command and merges the rows into one result table. A failure on any item rolls back that
 * work point's transaction, logs the message and ends the whole call.
 */
using BrilaTro.Common;
using BrilaTro.Entity;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace BrilaTro.DataProject {
    /// <summary>
    /// 从ERP获取委外入库单信息
    /// </summary>
    public partial class OutsourcingReceiveDoc {
        /// <summary>
        /// Rejects an empty list. For example, WorkPoints A, B, A give two passes: the first and
        /// third items are queried under A, and the second under B.
        /// </summary>
        public string Get(List<LANTAVIAOutsourcingReceiveDoc> infos) {
            DataTable table = null;
            DataTable resultData = null;
            if (infos.Count <= 0) {
                throw new Exception("传送数据为空！");
            }
            SqlConnection Conn = new SqlConnection();
            SqlCommand Cmd = new SqlCommand();
            string Sql = string.Empty;
            // Distinct keeps the order in which work points are first seen, so results for earlier
            // work points come first.
            List<string> workPoints = infos.Select(t => t.WorkPoint).Distinct().ToList();
                
            foreach (var workpoint in workPoints)
            {

                try
                {
                    Conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, workpoint));
                    Conn.Open();
                    // The transaction only wraps reads and is committed after all items for this
                    // work point have been queried.
                    SqlTransaction trans = Conn.BeginTransaction();
                    Cmd = new SqlCommand();
                    Cmd.Transaction = trans;
                    Cmd.Connection = Conn;
                    foreach (LANTAVIAOutsourcingReceiveDoc item in infos)
                    {
                        if (workpoint != item.WorkPoint)
                        {
                            continue;
                        }
                        LANTAVIAUserInfo resultInfo = new LANTAVIAUserInfo();
                        // The user lookup gets the shared command, which already carries this work
                        // point's connection and transaction.
                        resultInfo = DBHelper.GetPersonInfo(item.User, Cmd);
                        // Rejects any time before 1 January 2000, such as an unset default value.
                        if (item.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + item.MTime.ToString());
                        }
                        // Joins receipt headers to their lines, department, warehouse and
                        // outsourcing order details, limited to the outsourced-processing business
                        // type.
                        Sql = @" select a.ID,iMPoIds,iordercode,a.cCode,a.cDepCode,c.cDepName,a.cWhCode,
                            d.cWhName,a.cSource,a.cMaker,dnmaketime,cHandler,dnverifytime,cSourceCodeLs,
                            b.AutoID ,b.irowno,b.cInvCode,b.iQuantity,e.MoDetailsID,b.iNum,e.csocode
                            from rdrecord01 a
                            left join rdrecords01 b on a.ID=b.ID
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            left join OM_MODetails e on b.iOMoDID=e.MoDetailsID
                           where a.cBusType='委外加工'";

                        string userName = resultInfo.UserName;
                        if (!string.IsNullOrWhiteSpace(item.ORCVTCode))
                        {
                            Sql += " and a.cCode=@ORCVTCode";
                            Cmd.Parameters.AddWithValue("@ORCVTCode", item.ORCVTCode);
                        }
                        if (!string.IsNullOrWhiteSpace(item.MTime.ToString()))
                        {
                            // Filters on the first non-null of modify, verify or make time.
                            Sql += " and ISNULL(a.dnmodifytime,ISNULL(a.dnverifytime, ISNULL(a.dnmodifytime, a.dnmaketime)))>=@MTime";
                            Cmd.Parameters.AddWithValue("@MTime", item.MTime);
                        }
                        if (!string.IsNullOrWhiteSpace(item.User))
                        {
                            // Filters by the user name resolved from the lookup, not by the raw
                            // User value.
                            Sql += " and a.CMAKER=@UserName";
                            Cmd.Parameters.AddWithValue("@UserName", userName ?? string.Empty);
                        }
                        table = DBHelper.SQlReturnData(Sql, Cmd);
                        // Any item with no rows fails the whole request, including rows already
                        // gathered.
                        if (table.Rows.Count <= 0 || table == null)
                        {
                            throw new Exception("委外入库单：" + item.ORCVTCode + "，无信息！");
                        }
                        if (resultData == null)
                        {
                            resultData = table;
                        }
                        else
                        {
                            resultData.Merge(table);
                        }
                        Cmd.CommandType = CommandType.Text;
                        // Clearing is needed because the command is reused, and the next item's
                        // query would otherwise carry this item's parameters.
                        Cmd.Parameters.Clear();
                    }
                    Cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (Cmd.Transaction != null)
                    {
                        Cmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // Rethrows with only the original message.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Runs for every work point, on success and failure, so each connection is
                    // closed before the next one opens.
                    if (Conn.State == ConnectionState.Open)
                    {
                        Conn.Close();
                    }
                    Conn.Dispose();
                }
            }
            // Serializes the merged table as a JSON array of row objects.
            return JsonConvert.SerializeObject(resultData);
        }
    }
}
