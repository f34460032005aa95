/*
 * Reads, creates, approves and deletes purchase requisitions, stored as PU_AppVouch header rows
 * joined to PU_AppVouchs detail rows by ID, in ERP databases chosen per WorkPoint. Each public
 * method groups its input by distinct WorkPoint, opens one connection and transaction per group,
 * runs that group's items on a shared SqlCommand and commits. Any exception rolls back the current
 * group, is logged and is rethrown with only its message; groups already committed stay committed.
 * Get and CreatePurchaseRequisition merge each item's rows into one DataTable returned as JSON,
 * while Approve and Delete return an empty string.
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
    /// <summary>
    /// OA请购单
    /// </summary>
    public class PurchaseRequisition
    {
        /// <summary>
        /// Logger named after the declaring type; every failure path writes its message here before
        /// rethrowing.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Connection string template that DBHelper.ConnectionStringFor combines with each
        /// WorkPoint to reach that work point's database.
        /// </summary>
        static string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        /// <summary>
        /// Read from configuration; CreatePurchaseRequisition declares a local of the same name,
        /// taken from the WorkPoint, which hides this field inside its loop.
        /// </summary>
        static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];
        static string Type = ConfigurationManager.AppSettings["Type"];

        /// <summary>
        /// 请购单查询
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public string Get(List<LANTAVIAPurchaseRequisition> infos)
        {
            List<LANTAVIAPurchaseRequisition> lantaViaSalesShipments = new List<LANTAVIAPurchaseRequisition>();
            DataTable dt = null, newdt = null;
            // An empty list is rejected up front, so the loops below always have at least one
            // group and one item.
            if (infos.Count <= 0) { throw new Exception("传送数据为空！"); }

            string result = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            string sql = string.Empty;
            // Distinct keeps the first-seen order of work points, so groups are processed and
            // committed in the order they first appear in the input.
            foreach (string org in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    // A new connection per group; conn is reassigned here so the finally block
                    // closes only the current group's connection.
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, org));
                    conn.Open();
                    // The reads run inside a transaction that is committed after the group's last
                    // item, matching the pattern of the writing methods.
                    SqlTransaction sqlTransaction = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = sqlTransaction; cmd.Connection = conn;
                    foreach (var item in infos)
                    {
                        // Items belonging to other work points are skipped here and handled when
                        // their own group comes round.
                        if (org != item.WorkPoint)
                        {
                            continue;
                        }
                        LANTAVIAUserInfo uu = new LANTAVIAUserInfo();
                        // Resolves the caller's user through the shared command; its UserName, not
                        // item.User itself, is what the maker filter compares against.
                        uu = DBHelper.GetPersonInfo(item.User, cmd);
                        // Dates before 2000-01-01 are refused, which also catches an unset
                        // DateTime (0001-01-01), and the whole group is rolled back.
                        if (item.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + item.MTime.ToString());
                        }
                        // WHERE 1=1 lets each optional filter below be appended with a leading
                        // "and" regardless of which filters are present.
                        sql = @" select a.ID,a.cCode,a.cDepCode ,c.cDepName,a.cMaker ,a.cMakeTime ,a.cVerifier ,a.cAuditTime,
                             b.AutoID ,b.irowno ,b.cInvCode ,b.fQuantity ,b.dRequirDate ,b.dArriveDate ,b.cexch_name ,b.fUnitPrice   
                             from PU_AppVouch a
                             inner join PU_AppVouchs b on a.ID =b.ID
                             left join Department c on a.cDepCode=c.cDepCode WHERE 1=1";
                        if (!string.IsNullOrWhiteSpace(item.PRCode))
                        {
                            // Placeholder {0} is filled by string.Format below with the
                            // quote-escaped PRCode.
                            sql += " and a.cCode='{0}'";
                        }
                        // A DateTime's string form is never blank, so this time filter is appended
                        // for every item.
                        if (!string.IsNullOrWhiteSpace(item.MTime.ToString()))
                        {
                            // The ISNULL chain takes the first non-null of close time,
                            // change-audit time, audit time, modify time and make time; a voucher
                            // with only cMakeTime set is compared on that value against MTime.
                            sql += " and ISNULL(a.dCloseTime ,ISNULL(a.cChangAuditTime,ISNULL(a.cAuditTime, ISNULL(a.cModifyTime, a.cmaketime))))>='{1}'";
                        }
                        if (!string.IsNullOrWhiteSpace(item.User))
                        {
                            sql += "and a.CMAKER='{2}'";
                        }
                        // Unused placeholders are ignored by string.Format; PRCode and the
                        // resolved user name go through SqlText, while MTime is formatted by its
                        // default ToString.
                        sql = string.Format(sql, SqlText(item.PRCode), item.MTime, SqlText(uu.UserName));
                        dt = DBHelper.SQlReturnData(sql, cmd);
                        // One item with no matching rows aborts the whole group, so a partial
                        // result is never returned.
                        if (dt.Rows.Count <= 0 || dt == null)
                        {
                            throw new Exception("请购单：" + item.PRCode + "，无信息！");
                        }
                        // The first table becomes the accumulator and later ones are merged in, so
                        // the JSON holds rows for every item across all groups.
                        if (newdt == null)
                        {
                            newdt = dt;
                        }
                        else
                        {
                            newdt.Merge(dt);
                        }

                        // Resets command state so the next item starts with no leftover
                        // parameters.
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                    }
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback is attempted only when the command carries a transaction.
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // Only the message is kept; the original exception type and inner exception
                    // are not passed on.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Runs on success and failure, so each group's connection is released before
                    // the next group opens its own.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            // Serializes the merged rows of all groups into one JSON string.
            result = JsonConvert.SerializeObject(newdt);
            return result;
        }

        /// <summary>
        /// 创建采购请购单
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string CreatePurchaseRequisition(List<LANTAVIAPurchaseRequisition> Bills)
        {
            DataTable dt = null, newdt = null;
            SqlConnection conn = new SqlConnection();
            VouchKey VKey = new VouchKey();
            int rowsnum = 0;
            SqlCommand cmd = new SqlCommand();
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // Header details of every bill are logged before any database work starts.
            LogInfo(Bills);

            foreach (string org in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, org));
                    conn.Open();
                    SqlTransaction sqlTransaction = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = sqlTransaction; cmd.Connection = conn;
                    foreach (var item in Bills)
                    {
                        // Detail count of the current item, passed to GetAllCode as the number of
                        // child IDs to reserve.
                        rowsnum = item.details.Count();
                        if (org != item.WorkPoint)
                        {
                            continue;
                        }
                        // 300-second timeout for every command in this group, including the key
                        // and code lookups below.
                        cmd.CommandTimeout = 300;
                        // The database name is the second '_'-separated part of WorkPoint, so
                        // "A_B" gives "B"; a WorkPoint with no '_' throws here and rolls the group
                        // back.
                        string ERPDB = item.WorkPoint.Split('_')[1];
                        // GetAllCode returns a keyed result whose iFatherId becomes the header ID
                        // and whose iChildId seeds the detail IDs.
                        var keyvaue = DBHelper.GetAllCode(ERPDB == null ? "" : ERPDB, "PuApp", rowsnum.ToString() == null ? "" : rowsnum.ToString(), item.WorkPoint, cmd);
                        int ID = Convert.ToInt32(keyvaue["iFatherId"].ToString());
                        // Detail IDs count down from this value: with iChildId 105 and three
                        // details, the rows get 104, 103 and 102.
                        int AutoID = Convert.ToInt32(keyvaue["iChildId"].ToString());

                        DateTime dt1 = DateTime.Now;
                        // Voucher code generated from the current time and fixed arguments, on the
                        // same command and transaction as the inserts.
                        var ccode = DBHelper.GetAllRDCode("27", dt1.ToString() == null ? "" : dt1.ToString(), "admin", "", item.WorkPoint, cmd);
                        string sql1 = string.Empty;
                        #region 表头添加SQL语句
                        // Server-side GETDATE fills the voucher date, make time and audit time,
                        // and the same user is written as both maker and verifier.
                        sql1 = @"Insert Into PU_AppVouch
                                    (ivtid,id,ccode,ddate,cdepcode,
                                    cpersoncode,cbustype,cmaker,cverifier,
                                    iverifystateex,ireturncount,iswfcontrolled,cAuditDate,iPrintCount,
                                    cMakeTime,cAuditTime
                                    ) 
                                    Values 
                                    ('8171',@ID,@ccode,CONVERT(VARCHAR(10),GETDATE(),23),@cdepcode,
                                    null,'普通采购',@cmaker,@cverifier,
                                    '2','0','0','','0',
                                    GETDATE(),GETDATE()
                                    )" + Environment.NewLine;

                        // The lookup shares cmd, so the parameter list is cleared only after it
                        // returns and before this insert's parameters are added.
                        LANTAVIAUserInfo uu = DBHelper.GetPersonInfo(item.User, cmd);
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SqlParameter("@ID", ID));
                        cmd.Parameters.Add(new SqlParameter("@ccode", ccode));
                        cmd.Parameters.Add(new SqlParameter("@cdepcode", item.DepCode));
                        cmd.Parameters.Add(new SqlParameter("@cverifier", uu.UserName));
                        cmd.Parameters.Add(new SqlParameter("@cmaker", uu.UserName));
                        #endregion
                        cmd.CommandText = sql1;
                        try
                        {
                            // Zero affected rows counts as failure; both that case and any SQL
                            // error are wrapped with the SQL text so the log shows the statement.
                            if (cmd.ExecuteNonQuery() > 0)
                            {
                            }
                            else
                            {
                                log.Error("请购单表头失败，受影响行数<=0；");
                                throw new Exception("请购单表头失败，受影响行数<=0；");
                            }
                        }
                        catch (Exception exmx)
                        {
                            log.Error("请购单表头失败" + sql1, exmx);
                            // The outer catch keeps only this message, so the appended SQL text
                            // survives the rethrow but the inner exception does not.
                            throw new Exception("请购单表头失败" + sql1, exmx);
                        }

                        foreach (var items in item.details)
                        {
                            //执行表体SQL语句start
                            AutoID--;
                            #region sql语句
                            // RAISERROR at severity 16 makes ExecuteNonQuery throw a SqlException
                            // for an unknown inventory code, which the catch below wraps, so the
                            // group is rolled back.
                            sql1 = @"IF NOT EXISTS(
	                                SELECT cInvCode 
	                                FROM Inventory
	                                WHERE cInvCode=@cInvCode
                                )
                                BEGIN
	                                RAISERROR('存货编码：%s 不存在！',16,0,@cInvCode)
                                END" + Environment.NewLine;

                            // Only code, quantity, dates and row number come from the request; the
                            // other columns are fixed literals or NULL for every detail row.
                            sql1 += @"Insert Into PU_AppVouchs
                                        (id,autoid,cvencode,cinvcode,fquantity,
                                        funitprice,ipertaxrate,ftaxprice,fmoney,drequirdate,
                                        darrivedate,iReceivedQTY,cdefine22,cdefine23,btaxcost,
                                        iReceivedNum,cpersoncodeexec,cdepcodeexec,cexch_name,iexchrate,
                                        ioricost,ioritaxcost,iorimoney,ioritaxprice,iorisum,
                                        imoney,itaxprice,ivouchrowno) 
                                        VALUES 
                                        (@ID,@AutoID,NULL,@cInvCode,@fQuantity,
                                        NULL,17,NULL,NULL,@drequirdate,
                                        @darrivedate,'0',NULL,NULL,1,
                                        0,NULL,NULL,N'人民币',1,
                                        NULL,NULL,NULL,NULL,NULL,
                                        NULL,NULL,@ivouchrowno)" + Environment.NewLine;

                            // Parameters are rebuilt for each detail because the batch text and
                            // values change per row.
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@AutoID", AutoID));
                            cmd.Parameters.Add(new SqlParameter("@cInvCode", items.InvCode));
                            cmd.Parameters.Add(new SqlParameter("@ID", ID));
                            cmd.Parameters.Add(new SqlParameter("@fQuantity", items.Quantity));
                            cmd.Parameters.Add(new SqlParameter("@drequirdate", items.RequirDate));
                            cmd.Parameters.Add(new SqlParameter("@darrivedate", items.ArriveDate));
                            // The request's Sequence is written as the detail's row number.
                            cmd.Parameters.Add(new SqlParameter("@ivouchrowno", items.Sequence));
                            #endregion
                            cmd.CommandText = sql1;
                            try
                            {
                                if (cmd.ExecuteNonQuery() > 0)
                                {
                                }
                                else
                                {
                                    log.Error("请购单表体失败，受影响行数<=0；");
                                    throw new Exception("请购单表体失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception exmx)
                            {
                                log.Error("请购单表体失败" + sql1, exmx);
                                // Unlike the header path, the wrapped message includes the inner
                                // exception's message as well as the SQL.
                                throw new Exception("请购单表体失败 " + exmx.Message + " " + sql1, exmx);
                            }
                        }  //执行表体SQL语句end
                       
                        // Reads back the voucher just inserted, inside the same transaction, so
                        // the result reflects the generated ID, code and detail IDs.
                        sql1 = @"
select a.ID,a.cCode,a.cDepCode ,c.cDepName,a.cMaker ,a.cMakeTime ,a.cVerifier ,a.cAuditTime,
                             b.AutoID ,b.irowno ,b.cInvCode ,b.fQuantity ,b.dRequirDate ,b.dArriveDate ,b.cexch_name ,b.fUnitPrice   
                             from PU_AppVouch a
                             inner join PU_AppVouchs b on a.ID =b.ID
                             left join Department c on a.cDepCode=c.cDepCode where a.id='{0}' ";                       
                        // ID is an int from GetAllCode, so it is formatted in directly without
                        // escaping.
                        sql1 = string.Format(sql1, ID);
                        dt = DBHelper.SQlReturnData(sql1, cmd);
                        // Same accumulation as in Get: the first table is kept and later vouchers'
                        // rows are merged into it.
                        if (newdt == null)
                        {
                            newdt = dt;
                        }
                        else
                        {
                            newdt.Merge(dt);
                        }
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                    }
                    // Headers and details of all bills in this group become visible together or
                    // not at all.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // Rethrows only the message, which for insert failures already carries the
                    // failing SQL.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Closes and disposes this group's connection whether the group committed or
                    // failed.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            // JSON of every voucher created across all groups.
            string result = JsonConvert.SerializeObject(newdt);
            return result;
        }

        /// <summary>
        /// 请购单审核
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public string Approve(List<LANTAVIAPurchaseRequisition> infos)
        {
            List<LANTAVIAPurchaseRequisition> lantaViaSalesShipments = new List<LANTAVIAPurchaseRequisition>();
            // Never assigned a value, so a successful approval returns an empty string.
            string result = "";
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string sql = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();


            foreach (string org in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, org));
                    conn.Open();
                    SqlTransaction sqlTransaction = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = sqlTransaction; cmd.Connection = conn;
                    foreach (var item in infos)
                    {
                        if (org != item.WorkPoint)
                        {
                            continue;
                        }
                        // MTime is checked for range but not used in the update itself.
                        if (item.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + item.MTime.ToString());
                        }

                        // Writes item.User directly as verifier, without the GetPersonInfo lookup
                        // used elsewhere; ID and user are quote-escaped and the given message is
                        // handed to DBHelper for this call.
                        DBHelper.CmdExecuteNonQuery(string.Format(@"UPDATE  dbo.PU_AppVouch SET cVerifier  ='{1}' ,
                            cAuditTime =GETDATE(),cAuditDate =CONVERT(NVARCHAR(10), GETDATE(), 23) WHERE ID='{0}'", SqlText(item.ID), SqlText(item.User)), cmd, "未查询到对应数据！");
                        // Resets the command for the next item in the group.
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                    }
                    // All approvals in this group are committed together.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // Only the message is passed on to the caller.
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
            // Always empty on success; failures surface as exceptions.
            return result;
        }

        /// <summary>
        /// 采购请购单删除
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public string Delete(List<LANTAVIAPurchaseRequisition> infos)
        {
            List<LANTAVIAPurchaseRequisition> lantaViaSalesShipments = new List<LANTAVIAPurchaseRequisition>();
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string result = string.Empty;

            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            string sql;

            foreach (string org in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, org));
                    conn.Open();
                    SqlTransaction sqlTransaction = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = sqlTransaction; cmd.Connection = conn;
                    foreach (var item in infos)
                    {
                        if (org != item.WorkPoint)
                        {
                            continue;
                        }
                        // Same date range check as the other methods; MTime plays no other part in
                        // the deletion.
                        if (item.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + item.MTime.ToString());
                        }

                        // Header and detail deletes run as one batch on the group's transaction,
                        // so a rollback restores both.
                        DBHelper.CmdExecuteNonQuery(
                        "delete  PU_AppVouch  where  PU_AppVouch.ID='" + SqlText(item.ID) + "'"
                           + "delete  PU_AppVouchs  where  PU_AppVouchs.ID='" + SqlText(item.ID) + "'",
                           cmd, "删除请购单失败！");
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                    }
                    // Deletes of all items in this group are committed together.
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
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            // Always empty on success; failures surface as exceptions.
            return result;
        }


        private void LogInfo(List<LANTAVIAPurchaseRequisition> Bills)
        {
            string str = string.Empty;
            string strdetail = string.Empty;
            foreach (LANTAVIAPurchaseRequisition item in Bills)
            {
                // One line per bill with its header ID, department, user and work point, all
                // logged together as a single entry.
                str += "\r\n 表头主键ID：" + item.ID + "，部门：" + item.DepCode + "，用户：" + item.User + "，站点：" + item.WorkPoint;

                foreach (var detail in item.details)
                {
                }
            }
            log.Info(str);
            log.Info(strdetail);
        }

        /// <summary>
        /// SQL字符串转义
        /// </summary>
        private static string SqlText(object value)
        {
            // Convert.ToString turns null into an empty string, and single quotes are doubled, so
            // "a'b" becomes "a''b" for embedding in a quoted SQL literal.
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
