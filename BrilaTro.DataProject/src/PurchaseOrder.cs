/*
 * Runs four batch operations on purchase orders in an ERP SQL Server database: query, create,
 * audit and delete, each taking a list of LANTAVIAPurchaseOrder requests. Every operation groups
 * the requests by WorkPoint and opens one connection and one transaction per distinct work point,
 * built from the ERPConnStr base string. Inside that transaction it handles only that work point's
 * requests, passing one shared SqlCommand to DBHelper for user lookup, id and number reservation,
 * queries and statements. A failure on any request rolls back the current work point and ends the
 * whole call, but work points already committed stay committed. Query and create return the
 * gathered rows as a JSON-serialized DataTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using Newtonsoft.Json;
using System.Configuration;
using log4net;
using System.Reflection;
using System.Transactions;

using BrilaTro.Common;
using BrilaTro.Entity;

namespace BrilaTro.DataProject
{
    /// <summary>
    /// 数据抓取 订单第一步 0908
    /// </summary>
    public class PurchaseOrder
    {
        /// <summary>
        /// 日志
        /// </summary>
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// sql连接字符串
        /// </summary>
        private static String connString = ConfigurationManager.AppSettings["ERPConnStr"];
        /// <summary>
        /// 数据库厂
        /// </summary>
        private static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];
        /// <summary>
        /// 账套
        /// </summary>
        private static string Type = ConfigurationManager.AppSettings["Type"];


        /// <summary>
        /// 查询     订单
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public string GET(List<LANTAVIAPurchaseOrder> infos)
        {
            //定义存放数据
            DataTable dt = null;
            // Collects rows from every request and every work point, and stays null until the
            // first result table arrives.
            DataTable dtConcat = null;
            string SQL = "";
            #region 必填判断为空
            // An empty list is rejected before any connection is opened.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");

            }
            #endregion
            #region SQLconn

            // These empty objects keep conn and cmd definitely assigned for the catch and finally
            // blocks; each work point replaces both.
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            string erpdb = string.Empty;
            #endregion
            // One pass per distinct work point, so requests that share a WorkPoint share one
            // connection and one transaction.
            foreach (var t in (infos.Select(t => t.WorkPoint)).Distinct().ToList())
            {
                try
                {
                    // DBHelper combines the configured base string with the work point, so each
                    // work point can reach its own database.
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, t));
                    conn.Open();
                    // The transaction is attached to cmd, and every DBHelper call below receives
                    // this same cmd, so all reads for the work point run on this one connection
                    // inside this one transaction.
                    SqlTransaction tran = conn.BeginTransaction();
                    cmd = new SqlCommand(); //启动SQL语句集合事务
                    cmd.Transaction = tran; //启动SQL语句集合事务 方式一
                    cmd.Connection = conn;  //启动SQL语句集合事务 方式二
                    #region 单据操作

                    foreach (var info in infos)
                    {
                        // The inner loop scans the whole list and skips other work points'
                        // requests, so each request is handled once, under its own work point's
                        // transaction.
                        if (t != info.WorkPoint) continue;

                        var user = new LANTAVIAUserInfo();
                        // The resolved user's UserName, not the raw info.User text, is what the
                        // maker filter below compares against.
                        user = DBHelper.GetPersonInfo(info.User, cmd);

                        // Any operation time before the year 2000 aborts the whole call before SQL
                        // runs for this request.
                        if (info.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + info.MTime);
                        }
                        //SQL语句拼接 请求数据
                        SQL = @" SELECT A.CPOID,A.CVENCODE,A.CDEPCODE,A.CAPPCODE,C.CDEPNAME,D.CVENNAME,A.CMAKER,A.CMAKETIME,A.CVERIFIER,A.CAUDITTIME,
                             B.IROWNO,B.CINVCODE ,B.IQUANTITY ,B.INUM,B.IRECEIVEDQTY,B.DARRIVEDATE,A.CEXCH_NAME,B.ITAXPRICE,B.INATUNITPRICE,B.IUNITPRICE
                             FROM PO_POMAIN A
                             INNER JOIN PO_PODETAILS B ON A.POID=B.POID
                             INNER JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE
                             INNER JOIN VENDOR D ON A.CVENCODE=D.CVENCODE WHERE 1=1";
                        // The filters are added only when their value is present, but the
                        // placeholders keep the fixed positions {0}, {1} and {2}. The
                        // string.Format below therefore always gets all three arguments, and an
                        // argument whose filter was skipped is ignored.
                        if (!string.IsNullOrWhiteSpace(info.POCode))
                        {
                            SQL = SQL + " and a.CPOID='{0}'";
                        }
                        if (!string.IsNullOrWhiteSpace(info.MTime.ToString()))
                        {
                            // The row's effective time is the first non-null of line close time,
                            // change audit time, audit time, modify time and make time. A row is
                            // kept when that time is at or after MTime, which selects orders
                            // closed, changed, audited, modified or made since then.
                            SQL = SQL + " and ISNULL(b.cbCloseTime,ISNULL(a.cChangAuditTime,ISNULL(a.cAuditTime, ISNULL(a.cModifyTime, a.cmaketime))))>='{1}'";
                        }
                        if (!string.IsNullOrWhiteSpace(info.User))
                        {
                            SQL = SQL + "and a.CMAKER='{2}'";
                        }
                        // Text values pass through EscapeSql before they are placed between
                        // quotes; MTime is written in its default string form.
                        SQL = string.Format(SQL, EscapeSql(info.POCode), info.MTime, EscapeSql(user.UserName));
                        dt = DBHelper.SQlReturnData(SQL, cmd);
                        // A request with no matching rows is an error for the whole call. It names
                        // the PO code and rolls back this work point.
                        if (dt.Rows.Count <= 0 || dt == null)
                        {
                            throw new Exception("采购订单：" + info.POCode + "，无信息！");

                        }
                        else
                        {
                            // The first result becomes the accumulator and later ones are merged
                            // into it. All come from the same SELECT and share its columns, so
                            // Merge appends their rows.
                            if (dtConcat == null)
                            {
                                dtConcat = dt;
                            }
                            else
                            {
                                dtConcat.Merge(dt);
                            }
                        }
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                    }

                    #endregion
                    // Only SELECTs ran, so the commit just ends the transaction.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // After the rollback, the message is logged and rethrown in a new Exception
                    // that carries only the text, not the original type or stack trace.
                    if (cmd.Transaction != null) { cmd.Transaction.Rollback(); }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Close and dispose run for every work point, whether it committed or failed.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            // One JSON array holds the rows from all requests across all work points.
            return JsonConvert.SerializeObject(dtConcat);
        }

        /// <summary>
        ///生成订单
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public string CreateLANTAVIAPurchaseOrder(List<LANTAVIAPurchaseOrder> infos)
        {
            // Holds the current request's detail count. It is set before the work point check, so
            // a skipped request's value is simply overwritten by the next one.
            int b = 0;
            //定义存放数据
            DataTable dt = null;
            DataTable dtConcat = null;
            string SQL = "";
            #region 必填判断为空
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");

            }
            #endregion
            #region SQLconn

            // Placeholders so catch and finally always have a connection and a command; each work
            // point replaces them.
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            #endregion
            foreach (var t in (infos.Select(t => t.WorkPoint)).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, t));
                    conn.Open();
                    SqlTransaction tran = conn.BeginTransaction();
                    cmd = new SqlCommand(); //启动SQL语句集合事务
                    cmd.Transaction = tran; //启动SQL语句集合事务 方式一
                    cmd.Connection = conn;  //启动SQL语句集合事务 方式二
                    #region 单据操作
                    foreach (var info in infos)
                    {
                        b = info.details.Count();
                        if (t != info.WorkPoint) continue;
                        var user = new LANTAVIAUserInfo();
                        user = DBHelper.GetPersonInfo(info.User, cmd);
                        // The database name is the second '_'-separated part of WorkPoint, for
                        // example "X_Y" gives "Y". A WorkPoint without '_' throws
                        // IndexOutOfRangeException. This local hides the static ERPDB field.
                        string ERPDB = info.WorkPoint.Split('_')[1];
                        #region SQL语句拼接
                        //获取第表体编码

                        var code = DBHelper.GetAllCode(ERPDB == null ? "" : ERPDB, "PoMain", b == null ? "" : b.ToString(), info.WorkPoint, cmd);
                        // GetAllCode is given the detail count. Its iFatherId becomes the header's
                        // numeric POID and every detail's link to it, and its iChildId is the
                        // starting point for detail ids.
                        int cFatherCode = Convert.ToInt32(code["iFatherId"].ToString());
                        int cChildCode = Convert.ToInt32(code["iChildId"].ToString());


                        DateTime time = System.DateTime.Now;
                        // The document number cPOID comes from DBHelper for the current time and
                        // this work point. It is separate from the numeric POID taken from
                        // iFatherId.
                        string POID = DBHelper.GetAllRDCode("88", time == null ? "" : time.ToString(), "admin", "", info.WorkPoint, cmd);

                        // Without a requisition code, the header is filled from the request and
                        // fixed defaults. With one, it is copied from the requisition PU_AppVouch.
                        if (string.IsNullOrWhiteSpace(info.PRCode))
                        {
                            SQL = @"Insert Into dbo.PO_Pomain
                                     (cPOID ,dPODate ,cVenCode ,cexch_name ,
                              nflat ,iTaxRate ,iCost ,iBargain ,
                              cMemo ,cState ,cMaker ,cVerifier ,
                              POID ,iVTid ,cBusType ,iDiscountTaxType ,
                              iverifystateex ,ireturncount ,IsWfControlled ,cmaketime ,
                              cAuditTime ,cAuditDate ,iPrintCount,cDefine14,
                              cPersonCode,cDepCode)
                              Values 
                              ( @cPOID,CONVERT(NVARCHAR(15),GETDATE(),23),@cVenCode,'人民币',
                                 '','',0,0,
                                 '',1,@cMaker,'',
                                @POID,'','普通采购',0,
                                2,0,0,GETDATE(),
                                GETDATE()  ,CONVERT(NVARCHAR(15),GETDATE(),23)  ,0 ,'',
                                null,@cDepCode)" + Environment.NewLine;

                            // Clearing first keeps parameters left from the previous request or
                            // detail from clashing with these names.
                            cmd.Parameters.Clear();
                            //参数Add
                            cmd.Parameters.Add("@cPOID", POID);
                            cmd.Parameters.Add("@cVenCode", info.VenCode);
                            cmd.Parameters.Add("@POID", cFatherCode);
                            cmd.Parameters.Add("@cMaker", user.UserName);
                            cmd.Parameters.Add("@cDepCode", info.DepCode);
                        }
                        else
                        {
                            // Copies memo, maker, verifier and person code from the requisition
                            // whose ccode equals PRCode, and stores that requisition's ID in
                            // cDefine14. The maker therefore comes from the requisition, not the
                            // resolved user. If no requisition matches, no row is inserted and the
                            // check below throws.
                            SQL = SQL + @"INSERT INTO  dbo.PO_Pomain
                             (cPOID ,dPODate ,cVenCode ,cexch_name ,
                              nflat ,iTaxRate ,iCost ,iBargain ,
                              cMemo ,cState ,cMaker ,cVerifier ,
                              POID ,iVTid ,cBusType ,iDiscountTaxType ,
                              iverifystateex ,ireturncount ,IsWfControlled ,cmaketime ,
                              cAuditTime ,cAuditDate ,iPrintCount,cDefine14,
                              cPersonCode,cDepCode)
                              SELECT 
                              @cPOID,CONVERT(NVARCHAR(15),GETDATE(),23),@cVenCode ,'人民币' ,
                              '' AS nflat ,'' ,0 AS iCost ,0 AS iBargain,
                              cMemo , '1' AS cState ,cMaker ,cVerifier ,
                              @POID ,'' AS iVTid ,'普通采购' AS cBusType ,0 AS iDiscountTaxType ,
                              2 AS iverifystateex ,0 AS ireturncount ,0 AS IsWfControlled ,GETDATE() AS cmaketime ,
                             GETDATE() AS cAuditTime ,CONVERT(NVARCHAR(15),GETDATE(),23) AS cAuditDate ,0 AS iPrintCount ,ID,
                            cPersonCode,@cDepCode FROM dbo.PU_AppVouch where  ccode=@PRCode";
                            cmd.Parameters.Clear();
                            //参数Add
                            cmd.Parameters.Add("@cPOID", POID);
                            cmd.Parameters.Add("@cVenCode", info.VenCode);
                            cmd.Parameters.Add("@POID", cFatherCode);
                            cmd.Parameters.Add("@cDepCode", info.DepCode);
                            cmd.Parameters.Add("@PRCode", info.PRCode);

                        }
                        cmd.CommandText = SQL;
                        try
                        {
                            // Zero affected rows counts as failure, which is how a missing
                            // requisition surfaces.
                            if (cmd.ExecuteNonQuery() <= 0)
                            {
                                log.Error("采购订单表头<=0；");
                                throw new Exception("采购订单表头败，受影响行数<=0；");
                            }
                        }
                        catch (Exception ex)
                        {
                            // The wrapped message includes the SQL text. The outer catch keeps
                            // only messages, so this text reaches the caller.
                            log.Error("采购订单表头失败" + SQL, ex);
                            throw new Exception("采购订单表头失败" + SQL, ex);
                        }
                        // Each detail is inserted with its own statement, on the same transaction
                        // as the header.
                        foreach (var de in info.details)
                        {
                            // Decremented before use, so with iChildId 500 and three details the
                            // rows get ids 499, 498 and 497.
                            cChildCode--;
                            if (string.IsNullOrWhiteSpace(info.PRCode))
                            {
                                // A standalone detail takes inventory code, quantities, unit
                                // price, arrival date and row number from the request, with other
                                // money and receipt columns left at defaults.
                                SQL = @"
                                 Insert Into PO_Podetails
                                 (ID,cInvCode ,iQuantity ,iNum ,iUnitPrice ,iMoney ,iTax ,iSum ,
                                 iNatUnitPrice ,iNatMoney ,iNatTax ,iNatSum ,dArriveDate ,
                                 iReceivedQTY ,iReceivedNum ,iReceivedMoney ,iPerTaxRate ,
                                 bGsp ,POID ,iTaxPrice ,bTaxCost ,cSource ,SoType ,cupsocode ,
                                 iordertype ,ivouchrowno ,bgift)
                                 VALUES 
                                 (@AutoID,@cInvCode,@iQuantity,@iNum,@iUnitPrice,'','','',
                                 0,0,'','',@dArriveDate,
                                 '','',0,'',
                                 0,@ID,'',0,'','','',NULL,@ivouchrowno,'')" + Environment.NewLine;
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add("@ID", cFatherCode);
                                cmd.Parameters.Add("@AutoID", cChildCode);
                                cmd.Parameters.Add("@cInvCode", de.InvCode);
                                cmd.Parameters.Add("@Code", info.PRCode);
                                cmd.Parameters.Add("@ivouchrowno", de.Sequence);
                                cmd.Parameters.Add("@iQuantity", de.Quantity);
                                cmd.Parameters.Add("@iNum", de.Amount);
                                cmd.Parameters.Add("@iUnitPrice", de.UnitPrice);
                                cmd.Parameters.Add("@dArriveDate", de.ArriveDate);
                            }
                            else
                            {
                            // Copies money, tax and source fields from the requisition line whose
                            // AutoID equals PRDetailID, and sets cupsocode to the requisition
                            // code. Inventory, quantities, price, date and row number still come
                            // from the request. A missing requisition line makes the insert affect
                            // zero rows.
                            SQL = @"INSERT INTO PO_Podetails
                                 (ID,cInvCode ,iQuantity ,iNum ,iUnitPrice ,iMoney ,iTax ,iSum ,
                                 iNatUnitPrice ,iNatMoney ,iNatTax ,iNatSum ,dArriveDate ,
                                 iReceivedQTY ,iReceivedNum ,iReceivedMoney ,iPerTaxRate ,
                                 bGsp ,POID ,iTaxPrice ,bTaxCost ,cSource ,SoType ,cupsocode ,
                                 iordertype ,ivouchrowno ,bgift)

                                 SELECT @AutoID ,@cInvCode ,@iQuantity ,@iNum ,@iUnitPrice ,iMoney ,iOriTaxPrice,iOriSum ,
                                 0  ,0 ,iTaxPrice  ,'' ,@dArriveDate ,
                                 iReceivedQTY ,iReceivedNum ,0 ,iPerTaxRate ,
                                 0 ,@ID ,iOriTaxCost ,0 ,cSource ,SoType ,@Code ,
                                 iordertype ,@ivouchrowno ,''
		                         FROM PU_AppVouchs  WHERE AutoID=@PRDetailID";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add("@ID", cFatherCode);
                            cmd.Parameters.Add("@AutoID", cChildCode);
                            cmd.Parameters.Add("@cInvCode", de.InvCode);
                            cmd.Parameters.Add("@Code", info.PRCode);
                            cmd.Parameters.Add("@ivouchrowno", de.Sequence);
                            cmd.Parameters.Add("@iQuantity", de.Quantity);
                            cmd.Parameters.Add("@iNum", de.Amount);
                            cmd.Parameters.Add("@iUnitPrice", de.UnitPrice);
                            cmd.Parameters.Add("@dArriveDate", de.ArriveDate);
                            cmd.Parameters.Add("@PRDetailID", de.PRDetailID);
                            }
                            cmd.CommandText = SQL;
                            try
                            {
                                // Zero inserted rows is a failure, and the whole work point rolls
                                // back.
                                if (cmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("采购订单表体<=0；");
                                    throw new Exception("采购订单表体败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("采购订单表体失败" + SQL, ex);
                                throw new Exception("采购订单表体失败" + SQL, ex);
                            }
                        }

                        // Reads the new order back by its numeric POID. The left joins return the
                        // header even when vendor, department or detail rows find no match, with
                        // those columns null.
                        SQL = @"select a.POID,a.cPOID,a.cVenCode,c.cVenName,
                            a.cDepCode,d.cDepName,a.cappcode,a.cMaker, 
                            a.cmaketime ,a.cVerifier,a.cAuditDate,b.ID,
                            b.ivouchrowno ,b.cInvCode , b.iQuantity, b.iNum, 
                            b.fPoArrQuantity, b.dArriveDate ,'人民币' ,b.iTaxPrice ,
                            b.iAppIds   from po_pomain a
							left join  PO_Podetails b on a.POID=b.POID
							left join Vendor c on a.cVenCode=c.cVenCode
							left join  Department d on a.cDepCode=d.cDepCode where a.poid='{0}' ";
                        // The placeholder is filled with the integer id reserved above.
                        SQL = string.Format(SQL, cFatherCode);
                        dt = DBHelper.SQlReturnData(SQL, cmd);
                        if (dtConcat == null)
                        {
                            dtConcat = dt;
                        }
                        else
                        {
                            dtConcat.Merge(dt);
                        }
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                        #endregion
                    }
                    // Commits after every request of this work point. A later work point's failure
                    // does not undo this commit.
                    if (cmd.Transaction != null) { cmd.Transaction.Commit(); }
                    #endregion
                }
                catch (Exception ex)
                {
                    if (cmd.Transaction != null) { cmd.Transaction.Rollback(); }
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

            // One JSON array with the read-back rows of every created order.
            return JsonConvert.SerializeObject(dtConcat);
        }

        /// <summary>
        /// 修改订单
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public string Approve(List<LANTAVIAPurchaseOrder> infos)
        {

            //定义存放数据
            List<LANTAVIAPurchaseOrder> entriess = new List<LANTAVIAPurchaseOrder>();
            string SQL = "";
            #region 必填判断为空

            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");

            }
            #endregion
            #region SQLconn
            string xml = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            string erpdb = string.Empty;
            #endregion
            // Each work point gets its own connection and transaction for the audit updates.
            foreach (var t in (infos.Select(t => t.WorkPoint)).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, t));
                    conn.Open();
                    SqlTransaction tran = conn.BeginTransaction();
                    cmd = new SqlCommand(); //启动SQL语句集合事务
                    cmd.Transaction = tran; //启动SQL语句集合事务 方式一
                    cmd.Connection = conn;  //启动SQL语句集合事务 方式二
                    #region 单据操作
                    foreach (var info in infos)
                    {
                        if (t != info.WorkPoint) continue;

                        var user = new LANTAVIAUserInfo();
                        // The resolved user becomes the verifier recorded on the order header.
                        user = DBHelper.GetPersonInfo(info.User, cmd);

                        // Any operation time before the year 2000 aborts the call and rolls back
                        // this work point.
                        if (info.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + info.MTime);
                        }
                        //sql更新语句
                        DBHelper.CmdExecuteNonQuery(string.Format(@"UPDATE  PO_POMAIN SET cVerifier ='" + EscapeSql(user.UserName) + @"' ,
                            cAuditTime=GETDATE(),cAuditDate=CONVERT(NVARCHAR(10), GETDATE(), 23) WHERE POID='" + EscapeSql(info.ID) + "'", ERPDB), cmd, "未查询到对应数据！");
                        // The update above sets cVerifier to the resolved user's name and stamps
                        // audit time and date from the server clock, for the header whose POID
                        // equals info.ID. The not-found text is passed to DBHelper with it. The
                        // command is then reset for the next request.
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                        #endregion
                    }
                    // All audits for this work point become visible together.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (cmd.Transaction != null) { cmd.Transaction.Rollback(); }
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

            // SQL is never assigned in this method, so a successful call returns an empty string.
            return SQL;
        }

        /// <summary>
        /// 删除订单
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public string Delete(List<LANTAVIAPurchaseOrder> infos)
        {
            //定义存放数据
            List<LANTAVIAPurchaseOrder> entriess = new List<LANTAVIAPurchaseOrder>();
            string SQL = "";
            #region 必填判断为空

            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");

            }
            #endregion
            #region SQLconn
            string xml = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            string erpdb = string.Empty;
            #endregion
            // Deletions are grouped per work point so each group commits or rolls back as one.
            foreach (var t in (infos.Select(t => t.WorkPoint)).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, t));
                    conn.Open();
                    SqlTransaction tran = conn.BeginTransaction();
                    cmd = new SqlCommand(); //启动SQL语句集合事务
                    cmd.Transaction = tran; //启动SQL语句集合事务 方式一
                    cmd.Connection = conn;  //启动SQL语句集合事务 方式二
                    #region 单据操作
                    foreach (var info in infos)
                    {
                        if (t != info.WorkPoint) continue;

                        // Delete does not resolve a user, but it still validates the operation
                        // time.
                        if (info.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + info.MTime);
                        }
                        //sql删除语句
                        cmd.Parameters.Add(new SqlParameter("@POID", (object)info.ID ?? DBNull.Value));
                        // One batch removes the header by the escaped ID in the text, and the
                        // details by the @POID parameter. Both statements run on the same
                        // transaction.
                        DBHelper.CmdExecuteNonQuery(string.Format(@" DELETE  PO_POMAIN WHERE POID='{0}' DELETE  PO_Podetails WHERE POID=@POID", EscapeSql(info.ID)), cmd, "未查询到对应数据！");
                        cmd.CommandType = CommandType.Text;
                        // Clearing is needed because @POID is added for every request; without it
                        // the next request would add a second parameter with the same name.
                        cmd.Parameters.Clear();
                        #endregion
                    }
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (cmd.Transaction != null) { cmd.Transaction.Rollback(); }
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

            // As in Approve, the result is always an empty string on success.
            return SQL;
        }

        /// <summary>
        /// SQL字符串转义
        /// </summary>
        private static string EscapeSql(object value)
        {
            // Convert.ToString turns null into an empty string. Each single quote is doubled, so
            // "a'b" becomes "a''b" and the value stays inside a single-quoted SQL literal.
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
