/*
 * Reads, inserts, audits and deletes purchase requisitions in PU_AppVouch (headers) and
 * PU_AppVouchs (lines) in per-site ERP databases. Each public method groups its input by distinct
 * WorkPoint and connects through WorkPointConnString. It opens one transaction per site and runs
 * every item of that site on one shared SqlCommand before committing. An exception rolls back the
 * current site's transaction, is logged, and is rethrown carrying only its message. Sites
 * committed earlier in the loop stay committed, because each site has its own connection and
 * transaction.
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
using static BrilaTro.Entity.AppVouch;

namespace BrilaTro.DataProject
{
    public class CreateAppVouch
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Template connection string that DBHelper.ConnectionStringFor fills with a work point.
        /// </summary>
        static string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        /// <summary>
        /// Passed as an extra format argument in GET, Approve and Delete. Create declares its own
        /// local of the same name.
        /// </summary>
        static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string SqlText(object value)
        {
            // Convert.ToString turns null into an empty string, so a null value gives an empty
            // literal rather than an exception. Doubling quotes lets the value sit inside a '...'
            // SQL literal, e.g. a'b becomes a''b.
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// 按工作地生成连接字符串，工作地只能落在模板中占位符所在的值内
        /// </summary>
        private static string WorkPointConnString(string workPoint)
        {
            string connStr = DBHelper.ConnectionStringFor(connString, workPoint);
            SqlConnectionStringBuilder actual = new SqlConnectionStringBuilder(connStr);
            SqlConnectionStringBuilder template = new SqlConnectionStringBuilder(DBHelper.ConnectionStringFor(connString, "\u0001"));
            foreach (string key in template.Keys)
            {
                string expected = Convert.ToString(template[key]).Replace("\u0001", workPoint);
                if (expected != Convert.ToString(actual[key]))
                {
                    throw new Exception("工作地无效：" + workPoint);
                }
            }
            return connStr;
        }

        #region 获取请购单数据
        /// <summary>
        /// 传表头和表体应为多条表体属于一条表头
        /// </summary>
        /// <param name="infos">表头集合</param>
        /// <exception cref="Exception"></exception>
        public string GET(List<AppVouch> infos)
        {
            List<AppVouch> result = new List<AppVouch>();
            DataTable dt = null;
            DataTable dt0 = null;
            // Only this method rejects null; an empty list skips the loop and the method returns
            // the JSON text null.
            if (infos == null)
            {
                throw new Exception("传送数据为空！");
            }
            string guid = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand comm = new SqlCommand();
            // The connection, transaction and command are created anew per site. Every item whose
            // WorkPoint equals the current site runs on them.
            foreach (string WorkPoint in infos.Select(t => t.WorkPoint).Distinct().ToList())//循环工作地
            {
                try
                {
                    conn = new SqlConnection(WorkPointConnString(WorkPoint));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();
                    comm = new SqlCommand();
                    comm.Transaction = trans;
                    comm.Connection = conn;
                    foreach (AppVouch info in infos)
                    {
                        if (WorkPoint == info.WorkPoint)
                        {
                            LANTAVIAUserInfo userinfo = new LANTAVIAUserInfo();
                            // The user is resolved on the site's transaction; its UserName, not
                            // info.User, is what the maker filter compares.
                            userinfo = DBHelper.GetPersonInfo(info.User, comm);
                            // Catches an unset DateTime (MinValue) and any time before the year
                            // 2000 before querying.
                            if (info.MTime < new DateTime(2000, 1, 1))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }
                            // The left join yields one row per line, with the header columns
                            // repeated, or a single row with null line columns for a header
                            // without lines.
                            string sql = @"select a.cCode,a.cDepCode,a.cMaker,a.cMakeTime,a.cVerifier,cAuditTime,b.irowno,b.cUnitID,b.fQuantity,b.cInvCode,b.dRequirDate,b.dArriveDate,b.cexch_name,b.iOriCost 
                            from dbo.PU_AppVouch a left join  dbo.PU_AppVouchs b on a.ID=b.ID  where 1=1";
                            // Each filter appends a positional placeholder filled by the
                            // string.Format below: {0} code, {2} time, {3} maker.
                            if (!string.IsNullOrWhiteSpace(info.PRCode))
                            {
                                sql = sql + " and a.cCode='{0}'";
                            }
                            // A DateTime always formats to a non-blank string, so the time filter
                            // is always added. It compares the first non-null of line close time,
                            // change audit, audit, modify and make time.
                            if (!string.IsNullOrWhiteSpace(info.MTime.ToString()))
                            {
                                sql = sql + " and ISNULL(b.cbCloseTime,ISNULL(a.cChangAuditTime,ISNULL(a.cAuditTime, ISNULL(a.cModifyTime, a.cmaketime))))>='{2}'";
                            }
                            if (!string.IsNullOrWhiteSpace(info.User))
                            {
                                sql = sql + "and a.CMAKER='{3}'";
                            }
                            // The time is written as yyyy-MM-dd HH:mm:ss, so the comparison
                            // against the database's datetime value does not depend on the
                            // server's culture. The code and user name are quote-escaped.
                            sql = string.Format(sql, SqlText(info.PRCode), ERPDB, info.MTime.ToString("yyyy-MM-dd HH:mm:ss"), SqlText(userinfo.UserName));

                            dt = DBHelper.SQlReturnData(sql, comm);
                            // The first result table becomes the accumulator and later results are
                            // merged into it. Rows from every item and every site therefore end up
                            // in one table.
                            if (dt0 == null)
                            {
                                dt0 = dt;
                            }
                            else
                            {
                                dt0.Merge(dt);
                            }
                            comm.CommandType = CommandType.Text;
                            comm.Parameters.Clear();
                        }
                    }
                    // The transaction wraps only reads here, so committing just releases it before
                    // the next site.
                    comm.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (comm.Transaction != null)
                    {
                        comm.Transaction.Rollback();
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
            // Returns the merged table as JSON, with one object per row.
            return JsonConvert.SerializeObject(dt0);
        }
        #endregion
        #region 生成请购单
        /// <summary>
        /// 传表头和表体应为多条表体属于一条表头
        /// </summary>
        /// <param name="infos">表头集合</param>
        /// <exception cref="Exception"></exception>
        public List<AppVouch> Create(List<AppVouch> infos)
        {
            List<AppVouch> result = new List<AppVouch>();
            string sql = "";
            // An empty list throws here; a null list fails on Count with a NullReferenceException
            // instead.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string guid = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand comm = new SqlCommand();
            foreach (string WorkPoint in infos.Select(t=>t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(WorkPointConnString(WorkPoint));
                    conn.Open();
                    SqlTransaction trans= conn.BeginTransaction();
                    comm = new SqlCommand();
                    comm.Transaction= trans;
                    comm.Connection = conn;
                    foreach (AppVouch info in infos)
                    {
                        if (WorkPoint == info.WorkPoint)
                        {
                            LANTAVIAUserInfo userinfo = new LANTAVIAUserInfo();
                            userinfo = DBHelper.GetPersonInfo(info.User, comm);
                            //得到主表ID
                            string ERPDB = info.WorkPoint.Split('_')[1];//账套
                            // One header ID and one line ID per line of this voucher type are
                            // reserved for the account on the site's transaction.
                            Dictionary<string, int> dtID = DBHelper.GetAllCode(ERPDB, "PU_AppVouch", info.details.Count.ToString(), WorkPoint, comm);
                            string ID = dtID["iFatherId"].ToString();           //主表ID
                            // Line IDs count down from iChildId, decremented once per inserted
                            // line. With iChildId 500 and three lines, the lines get 500, 499 and
                            // 498.
                            int AutoID = dtID["iChildId"];        //表体ID
                            // The code's running number of this month comes from the requisitions'
                            // code history, after its yyyyMM.
                            string cCode = DBHelper.GetAllRDCode("27", DateTime.Now.ToString(), "admin", "", WorkPoint, comm);

                            //主表
                            sql = @"Insert Into PU_AppVouch
                                    (ivtid,id,ccode,ddate,cdepcode,
                                    cpersoncode,cptcode,cbustype,cmaker,cverifier,
                                    iverifystateex,ireturncount,iswfcontrolled,cAuditDate,iPrintCount,
                                    cMakeTime,cAuditTime,cDefine10,cDefine1,cDefine2
                                    ) 
                                    Values 
                                    ('8171',@ID,Substring(Convert( varchar(100),GetDate(),112),1,6)+REPLICATE('0',4-len(@Num"+ ID + @"))+CAST(@Num"+ ID + @" AS nvarchar(10)),CONVERT(VARCHAR(10),GETDATE(),23),@cdepcode,
                                    null,'99','普通采购',@cmaker,@cverifier,
                                    '2','0','0',@cAuditDate,'0',
                                    GETDATE(),GETDATE(),'job',@cDefine1,@cDefine2
                                    )" + Environment.NewLine;
                            // The command is shared across headers and lines, so parameters from
                            // the previous statement must be cleared before adding new ones.
                            comm.Parameters.Clear();
                            comm.Parameters.Add("@ID", ID);
                            comm.Parameters.Add("@cdepcode", info.DepCode);
                            comm.Parameters.Add("@cmaker", userinfo.UserName);
                            comm.Parameters.Add("@cverifier", userinfo.UserName);
                            // The audit date is sent as MTime's culture-dependent ToString text,
                            // not as a DateTime.
                            comm.Parameters.Add("@cAuditDate", info.MTime.ToString());
                            comm.Parameters.Add("@cDefine1", info.PRCode);
                            comm.Parameters.Add("@cDefine2", DBNull.Value);
                            // The running number is the part of cCode after its first six
                            // characters; a code ending in 0012 gives 12. A non-numeric remainder
                            // throws FormatException. A number longer than four digits makes
                            // REPLICATE's count negative, so SQL Server yields a null ccode.
                            comm.Parameters.Add("@Num" + ID, Convert.ToInt32(cCode.Substring(6)));
                            comm.CommandText= sql;
                            try
                            {
                                // A failed insert is logged with a fixed message and replaced by a
                                // generic one, so the SQL error text is lost. The outer catch then
                                // rolls back and rethrows that generic message.
                                comm.ExecuteNonQuery();
                            }
                            catch (Exception)
                            {
                                log.Error("表头失败！");
                                throw new Exception("程序异常，请联系开发人员！");
                            }
                            // One row per detail is inserted. The required date comes from the
                            // header's MTime, the arrival date and row number from the line, and
                            // the tax rate 17 and exchange rate 1 are fixed literals.
                            foreach (AppVouch.AppVouchs b in info.details)
                            {
                                sql = @"Insert Into PU_AppVouchs
                                                            (id,autoid,cvencode,cinvcode,fquantity,
                                                            funitprice,ipertaxrate,ftaxprice,fmoney,drequirdate,
                                                            darrivedate,iReceivedQTY,cdefine22,cdefine23,btaxcost,
                                                            iReceivedNum,cpersoncodeexec,cdepcodeexec,cexch_name,iexchrate,
                                                            ioricost,ioritaxcost,iorimoney,ioritaxprice,iorisum,
                                                            imoney,itaxprice,ivouchrowno) 
                                                            VALUES 
                                                            (@ID, @DID,NULL,@cInvCode,@fQuantity,
                                                            NULL,17,NULL,NULL,@drequirdate,
                                                            @darrivedate,'0',NULL,NULL,1,
                                                            0,NULL,NULL,N'人民币',1,
                                                            NULL,NULL,NULL,NULL,NULL,
                                                            NULL,NULL,@ivouchrowno)" + Environment.NewLine;
                                comm.Parameters.Clear();
                                comm.Parameters.Add("@ID", ID);
                                comm.Parameters.Add("@DID", AutoID);
                                comm.Parameters.Add("@cInvCode", b.InvCode);
                                comm.Parameters.Add("@fQuantity", b.Quantity);
                                comm.Parameters.Add("@darrivedate", b.ArriveDate);
                                comm.Parameters.Add("@drequirdate", info.MTime);
                                comm.Parameters.Add("@ivouchrowno", b.Sequence);
                                comm.CommandText = sql;
                                try
                                {
                                    comm.ExecuteNonQuery();
                                }
                                catch (Exception)
                                {
                                    log.Error("表体失败！");
                                    throw new Exception("程序异常，请联系开发人员！");
                                }
                                AutoID--;
                            }
                            comm.CommandType = CommandType.Text;
                            comm.Parameters.Clear();
                        }
                    }
                    comm.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (comm.Transaction != null)
                    {
                        comm.Transaction.Rollback();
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
            // Nothing is ever added to result, so callers always get an empty list even after
            // successful inserts.
            return result;
        }
        #endregion
        #region 审核采购请购单  dbo.PU_AppVouch
        /// <summary>
        /// 审核单子
        /// </summary>
        /// <param name="infos">表头集合</param>
        /// <exception cref="Exception"></exception>
        public string Approve(List<AppVouch> infos)
        {
            List<AppVouch> list = new List<AppVouch>();
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string guid = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand comm = new SqlCommand();
            foreach (string WorkPoint in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(WorkPointConnString(WorkPoint));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();
                    comm = new SqlCommand();
                    comm.Transaction = trans;
                    comm.Connection = conn;
                    foreach (AppVouch info in infos)
                    {
                        if (WorkPoint == info.WorkPoint)
                        {
                            LANTAVIAUserInfo userinfo = new LANTAVIAUserInfo();
                            // Resolving the user first means an unknown user fails the whole site
                            // before any update runs.
                            userinfo = DBHelper.GetPersonInfo(info.User, comm);
                            if (info.MTime < new DateTime(2000, 1, 1))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }
                            // Sets the verifier to the resolved user name and stamps audit time
                            // and date from the database clock. The row is matched by the
                            // quote-escaped info.ID, with the not-found message passed to
                            // CmdExecuteNonQuery.
                            DBHelper.CmdExecuteNonQuery(string.Format(@"UPDATE dbo.PU_AppVouch SET cVerifier ='" + SqlText(userinfo.UserName) + @"' ,
                            cAuditTime=GETDATE(),cAuditDate=CONVERT(NVARCHAR(10), GETDATE(), 23) WHERE ID='" + SqlText(info.ID) + @"'", ERPDB), comm, "未查询到对应数据！");
                            comm.CommandType = CommandType.Text;
                            comm.Parameters.Clear();
                        }
                    }
                    comm.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (comm.Transaction != null)
                    {
                        comm.Transaction.Rollback();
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
            // guid is never assigned, so success always returns an empty string.
            return guid;
        }
        #endregion
        #region 作废采购请购单  dbo.PU_AppVouch
        /// <summary>
        /// 删除单子
        /// </summary>
        /// <param name="infos">表头集合</param>
        /// <exception cref="Exception"></exception>
        public string Delete(List<AppVouch> infos)
        {
            List<AppVouch> list = new List<AppVouch>();
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string guid = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand comm = new SqlCommand();
            foreach (string WorkPoint in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(WorkPointConnString(WorkPoint));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();
                    comm = new SqlCommand();
                    comm.Transaction = trans;
                    comm.Connection = conn;
                    foreach (AppVouch info in infos)
                    {
                        if (WorkPoint == info.WorkPoint)
                        {
                            // Delete checks MTime but never resolves or uses the user.
                            if (info.MTime < new DateTime(2000, 1, 1))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }
                            // Only the header row matching ID is deleted by this statement;
                            // PU_AppVouchs rows are not touched here.
                            DBHelper.CmdExecuteNonQuery(string.Format(@" DELETE dbo.PU_AppVouch WHERE ID='{0}'", SqlText(info.ID), ERPDB), comm, "未查询到对应数据！");
                            comm.CommandType = CommandType.Text;
                            comm.Parameters.Clear();
                        }
                    }
                    comm.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (comm.Transaction != null)
                    {
                        comm.Transaction.Rollback();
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
            // Like Approve, success returns an empty string.
            return guid;
        }
        #endregion
    }
}
