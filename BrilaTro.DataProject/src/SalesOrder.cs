/*
 * Handles sales-order requests against per-site ERP databases. Each public method takes a list,
 * handles it one WorkPoint at a time through GetConnString, and reuses one SqlCommand for every
 * lookup and statement at that site. Get and both create methods gather rows into one DataTable
 * and return it as JSON. Approve and Delete return an empty string after every site commits. Both
 * create methods run in the same order: user lookup, template lookup, GetAllCode to reserve a
 * header ID and a block of detail IDs, a generated code, the header insert, one insert per line,
 * then a read-back of the saved order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrilaTro.Entity;
using BrilaTro.Common;

namespace BrilaTro.DataProject
{
    /// <summary>
    /// Creates, queries, approves and deletes sales orders. Every call groups its input by
    /// WorkPoint and gives each site its own connection and transaction. A site's work commits
    /// before the next site starts, so when a later site fails, the sites already handled stay
    /// committed.
    /// </summary>
    public class SalesOrder
    {
        /// <summary>
        /// 查询信息
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public string Get(List<LANTAVIASalesOrder> infos)
        {

            List<LANTAVIASalesOrder> relist = new List<LANTAVIASalesOrder>();
            DataTable dt = null;
            // Each processed item either adds rows to resultDT or throws. When the method returns
            // normally, resultDT is therefore a filled table and not null.
            DataTable resultDT = null;
            // A null list fails on this Count access with a NullReferenceException. No connection
            // has been opened and nothing has been logged at that point.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string sql = string.Empty;
            SqlConnection conn;
            conn = new SqlConnection();
            // These starting objects give the catch and finally blocks something to act on if the
            // first site fails before its own connection and command are assigned. The empty
            // connection is never opened, so finally only disposes it.
            SqlCommand theCommand = new SqlCommand();
            string stmt = string.Empty;
            // Distinct and the == test below both compare WorkPoint strings ordinally and
            // case-sensitively. For example, "A_X" and "a_X" count as two sites, each with its own
            // connection and transaction.
            foreach (var wkp in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    // GetConnString checks the site against the configured template before any
                    // connection opens. A rejected site throws inside the try, so it is logged and
                    // rethrown like any other failure.
                    conn = new SqlConnection(GetConnString(wkp));
                    conn.Open();
                    // A transaction is opened even for this read-only method, because every helper
                    // call below shares the command bound to it.
                    SqlTransaction thetransaction = conn.BeginTransaction();
                    theCommand = new SqlCommand();
                    // ADO.NET refuses to run a command on a connection with a pending local
                    // transaction unless the command's Transaction is set. This assignment is
                    // therefore needed before the first lookup.
                    theCommand.Transaction = thetransaction;
                    theCommand.Connection = conn;
                    // The whole input list is scanned once per site. Items of other sites are
                    // skipped here and handled in their own pass, and items within a site keep
                    // their input order.
                    foreach (var item in infos)
                    {
                        if (wkp == item.WorkPoint)
                        {
                            LANTAVIAUserInfo personinfo = new LANTAVIAUserInfo();
                            // The person lookup runs on the shared command before any filter
                            // parameter is added. Its UserName is the value the maker filter
                            // compares against later.
                            personinfo = DBHelper.GetPersonInfo(item.User, theCommand);
                            // Times before 2000-01-01, including DateTime's default value, are
                            // rejected as not set.
                            if(item.MTime< DateTime.Parse("2000-01-01"))
                            {
                                throw new Exception("请输入正确的操作时间：" + item.MTime.ToString());
                            }

                            // The inner join to SO_SODetails means a header with no lines returns
                            // no rows, so it reaches the no-information error below. The trailing
                            // 'where 1=1' lets each optional filter be appended as an ' and ...'
                            // clause.
                            stmt = @"select a.ID ,a.cSOCode ,a.cCusCode,c.cCusName,a.cDepCode ,
                            d.cDepName,a.cMaker ,a.dcreatesystime ,a.cVerifier ,a.dverifydate ,
                            b.AutoID,b.iRowNo ,b.cInvCode ,b.iQuantity ,b.iNum ,b.iFHQuantity ,
                            b.dPreDate  from SO_SOMain a 
                            inner join SO_SODetails b on a.ID =b.ID 
                            Left join Customer c on a.cCusCode=c.cCusCode
                            left join Department d on a.cDepCode=d.cDepCode where 1=1 ";

                            // A blank SOCode adds no code filter. The query then returns every
                            // order whose change time is at or after MTime, narrowed only by the
                            // maker when a user was sent.
                            if (!string.IsNullOrWhiteSpace(item.SOCode))
                            {
                                stmt += " and a.cSOCode=@cSOCode";
                                theCommand.Parameters.Add(new SqlParameter("@cSOCode", item.SOCode));
                            }
                            // MTime is a DateTime, so its string is never blank and this filter is
                            // always added. The change time falls back from the modify time to the
                            // verify time and then to the creation time.
                            if (!string.IsNullOrWhiteSpace(item.MTime.ToString()))
                            {
                                stmt += " and ISNULL(a.dnmodifytime ,ISNULL(a.dverifydate , ISNULL(a.dnmodifytime , a.dcreatesystime )))>=@MTime";
                                // A DateTime value makes SqlParameter infer a datetime parameter,
                                // so the comparison is made between dates and not between text.
                                theCommand.Parameters.Add(new SqlParameter("@MTime", item.MTime));
                            }
                            // When User is blank, no maker filter is added and orders from every
                            // maker match.
                            if (!string.IsNullOrWhiteSpace(item.User))
                            {
                                stmt += " and a.CMAKER=@cMaker";
                                // The maker filter uses the user name looked up from the database,
                                // not the code the caller sent.
                                theCommand.Parameters.Add(new SqlParameter("@cMaker", (object)personinfo.UserName ?? DBNull.Value));
                            }
                            // A filter set with no matching rows throws. This ends the whole site,
                            // even for a read-only query.
                            dt = DBHelper.SQlReturnData(stmt, theCommand);
                            if (dt.Rows.Count <= 0 || dt == null)
                            {
                                throw new Exception("销售出库单号：" + item.SOCode + "，无信息！");
                            }
                            // Results from every item and every site are merged into one table in
                            // input order.
                            if (resultDT == null)
                            {
                                resultDT = dt;
                            }
                            else
                            {
                                // Merge lines columns up by name. Every item runs the same select
                                // list, so each merged row fills the same columns.
                                resultDT.Merge(dt);
                            }
                            // The command type is reset to text before the shared command is
                            // reused for the next item.
                            theCommand.CommandType = CommandType.Text;
                            // The command is shared by all items of a site, so parameters must be
                            // cleared before the next item.
                            theCommand.Parameters.Clear();
                        }
                    }
                    // Commit ends the site's transaction before finally closes the connection.
                    // Nothing was written, so this only releases the transaction.
                    theCommand.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback covers only the current site. Sites that finished earlier stay
                    // committed.
                    if (theCommand.Transaction != null)
                    {
                        theCommand.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // Only the message is passed on, so the original stack trace appears only in
                    // the log.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // The connection is closed for each site whether the site succeeded or not. A
                    // new one is opened for the next site.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            // Json.NET writes a DataTable as a JSON array with one object per row, keyed by column
            // name.
            return JsonConvert.SerializeObject(resultDT);
        }



        /// <summary>
        /// Creates one sales order per bill by copying an existing purchase order. The header comes
        /// from the PO_Pomain row with the bill's POID, and each line comes from the PO_Podetails
        /// row with the detail's PODetailID. Bills of one site share one transaction, and the rows
        /// of each created order are read back and returned together as JSON.
        /// </summary>
        public string CerateSalesOrder(List<LANTAVIASalesOrder> Bills)
        {
            DataTable dt = null;
            DataTable resultDT = null;
            SqlConnection conn;
            conn = new SqlConnection();
            SqlCommand theCommand = new SqlCommand();
            VouchKey key = new VouchKey();
            // An empty list throws here, before LogInfo runs, so nothing is logged for it.
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }

            // Logs the incoming data before any database work, so a failed request still leaves a
            // record.
            LogInfo(Bills);
            // LogInfo has already run outside this loop's try block. A bill with null details
            // therefore fails there, and that exception is neither logged by the catch below nor
            // tied to any transaction.
            foreach (var wkp in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(GetConnString(wkp));
                    conn.Open();
                    SqlTransaction thetransaction = conn.BeginTransaction();
                    theCommand = new SqlCommand();
                    theCommand.Transaction = thetransaction;
                    theCommand.Connection = conn;
                    // Bills keep their input order within a site. Each finished bill's rows stay
                    // uncommitted until every bill of the site has been written.
                    foreach (LANTAVIASalesOrder bill in Bills)
                    {
                        string stmt = "";
                        if (wkp == bill.WorkPoint)
                        {
                            LANTAVIAUserInfo personinfo = new LANTAVIAUserInfo();
                            // personinfo.UserName becomes the header's cMaker. The lookup runs on
                            // the shared command inside the site's transaction.
                            personinfo = DBHelper.GetPersonInfo(bill.User, theCommand);

                            // The site must hold at least one '_' and the account name after the
                            // first one, e.g. "001_UFDATA" gives "UFDATA". Without an underscore
                            // this throws, and the site's transaction rolls back. This assignment
                            // changes the static ERPDB that every instance shares.
                            string ERPDB = bill.WorkPoint.Split('_')[1];
                            int count = 0;
                            // Count() on a null details list throws ArgumentNullException, which
                            // rolls back the site. The result is also the number of detail IDs
                            // that GetAllCode reserves.
                            count = bill.details.Count();
                            // The template and code lookups both use type "17". They run on the
                            // site's transaction, so a later failure rolls back what they wrote.
                            string templateid = DBHelper.GetDefaultTemplate("17", theCommand);
                            // time is the server's local clock. In this method it is used only as
                            // the text passed to GetAllRDCode.
                            DateTime time = DateTime.Now;
                            // The returned iFatherId becomes the new header ID. iChildId is the
                            // starting detail ID, and the detail loop counts down from it, one ID
                            // per line, e.g. 500, 499, 498 for three lines. The count passed in
                            // must therefore match the number of details inserted.
                            Dictionary<string, int> codedic = DBHelper.GetAllCode(ERPDB, "Somain", count.ToString(), bill.WorkPoint, theCommand);
                            // A missing iFatherId or iChildId key throws KeyNotFoundException,
                            // which ends the site's transaction.
                            int ifatherid = Convert.ToInt32(codedic["iFatherId"].ToString());
                            // iChildId is the highest of the reserved detail IDs in the countdown
                            // below. For a bill with no details the count is 0 and the loop never
                            // uses it. The header takes cSOCode from the purchase order's cPOID,
                            // not from GetAllRDCode.
                            int iSOsID = Convert.ToInt32(codedic["iChildId"].ToString());

                            // The time string follows the server's current culture format, and the
                            // receiving code must be able to read that format.
                            DBHelper.GetAllRDCode("17", time.ToString(), "admin", "", bill.WorkPoint, theCommand);//必须与日期格式匹配
                            #region 生成订单头表
                            // The header is copied from the purchase order given by POID. Only the
                            // customer, department, maker, ID, template and the caller's SOCode (in
                            // cDefine12) come from the request; {0} is the site's database.
                            // If the POID matches no row, nothing is inserted and the check below
                            // throws.
                            stmt = string.Format(@"INSERT INTO  dbo.SO_SOMain
                                ( cSTCode ,dDate ,cSOCode ,cCusCode ,cDepCode ,
                                  cCusOAddress ,cexch_name ,iExchRate ,iTaxRate ,
                                  cMemo ,iStatus ,cMaker ,cVerifier ,bDisFlag ,
                                  cDefine1 ,cDefine2 ,cDefine3 ,cDefine4 ,cDefine5 ,
                                  cDefine6 ,cDefine7 ,cDefine8 ,cDefine9 ,cDefine10 ,
                                  bReturnFlag ,cCusName ,bOrder ,ID ,iVTid ,cBusType ,
                                  cDefine11 ,cDefine12 ,cDefine13 ,cDefine14 ,
                                  cDefine15 ,cDefine16 ,dPreMoDateBT ,dPreDateBT ,
                                  cgatheringplan ,caddcode ,iverifystate ,
                                  iswfcontrolled ,dverifydate ,ccusperson ,
                                  dcreatesystime ,dverifysystime ,bcashsale ,
                                  bmustbook ,cinvoicecompany ,cbcode)
                        SELECT '10',CONVERT(NVARCHAR(50),GETDATE(),23),a.cPOID,@cCusCode,@cDepCode,
                        		(select cCusOAddress from {0}.dbo.Customer where cCusCode=@cCusCode),a.cexch_name,a.nflat,a.iTaxRate,
                        		a.cMemo,1,@cMaker,a.cVerifier,0,
                        		a.cDefine1,a.cDefine2,a.cDefine3,a.cDefine4,a.cDefine5,
                        		a.cDefine6,a.cDefine7,a.cDefine8,a.cDefine9,a.cDefine10,
                        		0,(select cCusName from {0}.dbo.Customer where cCusCode=@cCusCode),0,@ID,@iVTid,'普通销售',
                        		a.cDefine11,'{1}',a.cDefine13,a.cDefine14,
                        		a.cDefine15,a.cDefine16,CONVERT(NVARCHAR(50),GETDATE(),23),CONVERT(NVARCHAR(50),GETDATE(),23),
                        		NULL,NULL,0,
                        		0,a.cAuditDate,(select cCusPerson from {0}.dbo.Customer where cCusCode=@cCusCode),
                        		GETDATE(),a.cAuditTime,0,
                        		0,@cCusCode,'10'
                        FROM  dbo.PO_Pomain a        
                             
                        where a.POID=@POID", bill.WorkPoint, bill.SOCode);
                            #endregion
                            // Clearing first means only the six parameters added next reach the
                            // header insert, whatever the earlier lookups on this command left
                            // behind.
                            theCommand.Parameters.Clear();
                            // The same ifatherid later becomes each line's ID and the filter of
                            // the read-back query. This ties the header, its lines and the
                            // returned rows together.
                            theCommand.Parameters.Add(new SqlParameter("@ID", ifatherid));
                            // templateid is the string returned by the template lookup. SQL Server
                            // converts it to the iVTid column's type on insert.
                            theCommand.Parameters.Add(new SqlParameter("@iVTid", templateid));
                            theCommand.Parameters.Add(new SqlParameter("@cMaker", personinfo.UserName));
                            theCommand.Parameters.Add(new SqlParameter("@cCusCode", bill.CusCode));
                            theCommand.Parameters.Add(new SqlParameter("@cDepCode", bill.DepCode));
                            // A null POID is sent as DBNull. 'a.POID=NULL' matches no row, so the
                            // insert affects zero rows and the check below throws.
                            theCommand.Parameters.Add(new SqlParameter("@POID", (object)bill.POID ?? DBNull.Value));
                            theCommand.CommandText = stmt;
                            // This inner try also catches its own zero-row exception and wraps it
                            // once more. The final message holds the header-failure text, then the
                            // zero-row text as 异常, then the full SQL statement, and it is logged a
                            // second time here.
                            try
                            {
                                // Zero affected rows means the source row was not found. This is
                                // treated as an error so the site's transaction rolls back.
                                if (theCommand.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成销售订单表头失败，受影响行数<=0；");
                                    throw new Exception("生成销售订单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("生成销售订单表头失败！销售订单号：" + bill.SOCode + "；异常：" + ex.Message + "；SQL：\r\n" + stmt, ex);
                                // The caught exception is kept as InnerException, but the outer
                                // catch rethrows only its message.
                                throw new Exception("生成销售订单表头失败！销售订单号：" + bill.SOCode + "；异常：" + ex.Message + "；SQL：\r\n" + stmt, ex);
                            }
                            #region 生成销售订单表体

                            // Each detail inserts one line. A PODetailID that matches no
                            // purchase-order line gives zero affected rows and aborts the whole
                            // site.
                            foreach (LANTAVIASalesOrders head in bill.details)
                            {
                                // Each line is copied from one purchase-order detail, chosen by
                                // PODetailID. Amounts and prices are taken over unchanged.
                                stmt = string.Format(@"INSERT INTO {0}.dbo.SO_SODetails
                                    ( cSOCode ,cInvCode ,dPreDate ,iQuantity ,iNum,
                                      iQuotedPrice ,iUnitPrice ,
                            		  iTaxUnitPrice ,iMoney ,
                                      iTax ,iSum ,
                                      iDisCount ,iNatUnitPrice ,
                                      iNatMoney ,iNatTax ,
                                      iNatSum ,iNatDisCount ,
                                      iFHNum ,iFHQuantity ,iFHMoney ,
                                      iSOsID ,KL ,KL2 ,
                                      cInvName ,iTaxRate ,cDefine22 ,cDefine23 ,
                                      cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,
                                      ID ,cDefine28 ,cDefine29 ,cDefine30 ,cDefine31 ,
                                      cDefine32 ,cDefine33 ,cDefine34 ,cDefine35 ,
                                      cDefine36 ,cDefine37  ,fSalePrice ,
                                      dPreMoDate ,iRowNo ,fcusminprice ,foutquantity ,
                                      foutnum ,bOrderBOM ,bOrderBOMOver ,idemandtype ,
                                      busecusbom ,fVeriDispQty ,fVeriDispSum ,bsaleprice ,bgift )
                            SELECT c.cPOID,a.cInvCode,CONVERT(NVARCHAR(50),GETDATE(),23),a.iQuantity,a.iNum,
                            		a.iTaxPrice,a.iUnitPrice,
                            		a.iTaxPrice,a.iMoney,
                            		a.iTax,a.iSum,
                            		0,a.iNatUnitPrice,
                            		a.iNatMoney,a.iNatTax,
                            		a.iNatSum,0,
                            		0,0,a.iMoney,
                            		@iSOsID,100,100,
                            		b.cInvName,a.iPerTaxRate,a.cDefine22,a.cDefine23,
                            		a.cDefine24,a.cDefine25,a.cDefine26,a.cDefine27,
                            		@ID,a.ID,a.cDefine29,a.cDefine30,a.cDefine31,
                            		a.cDefine32,a.cDefine33,a.cDefine34,a.cDefine35,
                            		a.cDefine36,a.cDefine37,0,
                            		CONVERT(NVARCHAR(50),GETDATE(),23),@iRowNo,0,NULL,
                            		NULL,0,0,1,
                            		0,0,a.iSum,1,0
                            FROM dbo.PO_Podetails a 
                            LEFT JOIN dbo.Inventory b ON a.cInvCode=b.cInvCode
                            LEFT JOIN  dbo.PO_Pomain c ON a.POID=c.POID
                            WHERE a.ID=@PODetailID", bill.WorkPoint);
                                // Clearing leaves only this line's four parameters on the shared
                                // command for the insert.
                                theCommand.Parameters.Clear();
                                theCommand.Parameters.Add(new SqlParameter("@iSOsID", iSOsID));
                                theCommand.Parameters.Add(new SqlParameter("@ID", ifatherid));
                                // The row number comes from the caller's Sequence, not from the
                                // loop position.
                                theCommand.Parameters.Add(new SqlParameter("@iRowNo", head.Sequence));
                                // A null PODetailID is sent as DBNull and matches no row, so that
                                // line's insert affects zero rows and throws.
                                theCommand.Parameters.Add(new SqlParameter("@PODetailID", (object)head.PODetailID ?? DBNull.Value));
                                theCommand.CommandText = stmt;
                                try
                                {
                                    // ExecuteNonQuery returns the affected row count. INSERT ...
                                    // SELECT writes one row per matching PO_Podetails row, so zero
                                    // means the source line was not found.
                                    if (theCommand.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("生成销售订单表体失败，受影响行数<=0；");
                                        throw new Exception("生成销售订单表体失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Error("生成销售订单表体失败！销售订单号：" + bill.SOCode + "；异常：" + ex.Message + "；SQL：\r\n" + stmt, ex);
                                    throw new Exception("生成销售订单表体失败！销售订单号：" + bill.SOCode + "；异常：" + ex.Message + "；SQL：\r\n" + stmt, ex);
                                }
                                // The next detail takes the next lower ID reserved by GetAllCode.
                                // Moving this line means two lines share an iSOsID.
                                iSOsID--;
                            }
                            #endregion

                            #region 订单检索,将保存好的数据返回查询后返回
                            // The query reads back the rows just written inside the same
                            // transaction, before the commit. ifatherid is an int, so formatting
                            // it into the SQL text inserts digits only.
                            stmt = @"
                            select a.ID ,a.cSOCode ,a.cCusCode,c.cCusName,a.cDepCode ,
                            d.cDepName,a.cMaker ,a.dcreatesystime ,a.cVerifier ,a.dverifydate ,
                            b.AutoID,b.iRowNo ,b.cInvCode ,b.iQuantity ,b.iNum ,b.iFHQuantity ,
                            b.dPreDate  from SO_SOMain a 
                            inner join SO_SODetails b on a.ID =b.ID 
                            Left join Customer c on a.cCusCode=c.cCusCode
                            left join Department d on a.cDepCode=d.cDepCode WHERE a.ID = '{0}' ";

                            stmt = string.Format(stmt, ifatherid);
                            // The read-back runs on the site's open transaction, so it sees this
                            // bill's uncommitted header and lines.
                            dt = DBHelper.SQlReturnData(stmt, theCommand);
                            // The first result table sets the columns, and each later bill's rows
                            // are merged into it. The return value is the serialized "null" only
                            // when nothing was processed.
                            if (resultDT == null)
                            {
                                resultDT = dt;
                            }
                            else
                            {
                                resultDT.Merge(dt);
                            }
                            theCommand.CommandType = CommandType.Text;
                            // Clearing here leaves the command empty for the next bill's person
                            // lookup.
                            theCommand.Parameters.Clear();
                            #endregion
                        }
                    }
                    // All bills of this site commit together. If a later bill of the same site
                    // fails, the earlier bills of that site roll back with it.
                    theCommand.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (theCommand.Transaction != null)
                    {
                        // Rollback undoes every header and line written for this site, including
                        // rows from earlier bills of the same site.
                        theCommand.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // Only the message travels on. The inner exception and stack trace kept by the
                    // per-statement catches reach the log but not the caller.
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
            // The JSON holds the saved rows of every created order across all sites, in processing
            // order.
            return JsonConvert.SerializeObject(resultDT);
        }

        /// <summary>
        /// Creates sales orders from the caller's own header and line values instead of copying a
        /// purchase order. Line amounts are computed in SQL from the unit price, quantity, tax rate
        /// and exchange rate. Each header and each line also gets a row in its extradefine table.
        /// </summary>
        public string CerateSalesOrdernew(List<LANTAVIASalesOrdernew> Bills)
        {
            DataTable dt = null;
            DataTable resultDT = null;
            SqlConnection conn;
            conn = new SqlConnection();
            SqlCommand theCommand = new SqlCommand();
            VouchKey key = new VouchKey();
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // Unlike CerateSalesOrder, this method writes no log of the incoming data before work
            // starts.
            foreach (var wkp in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(GetConnString(wkp));
                    conn.Open();
                    SqlTransaction thetransaction = conn.BeginTransaction();
                    theCommand = new SqlCommand();
                    theCommand.Transaction = thetransaction;
                    theCommand.Connection = conn;
                    foreach (LANTAVIASalesOrdernew bill in Bills)
                    {
                        string stmt = "";
                        if (wkp == bill.WorkPoint)
                        {
                            LANTAVIAUserInfo personinfo = new LANTAVIAUserInfo();
                            // personinfo.UserName is used twice: as the header's maker and as its
                            // verifier.
                            personinfo = DBHelper.GetPersonInfo(bill.User, theCommand);

                            // This local ERPDB hides the static field of the same name for the
                            // rest of the method and is passed only to GetAllCode. A WorkPoint
                            // without '_' throws IndexOutOfRangeException here, and the site rolls
                            // back.
                            string ERPDB = bill.WorkPoint.Split('_')[1];
                            int count = 0;
                            count = bill.details.Count();
                            // The card number found under this fixed name feeds both the template
                            // lookup and the code generation, so both are keyed the same way.
                            string cardnumber = DBHelper.GetCardNumber("销售订单", theCommand);

                            string templateid = DBHelper.GetDefaultTemplate(cardnumber, theCommand);
                            DateTime time = DateTime.Now;
                            // The count reserves one child ID per detail line, including lines
                            // with a zero unit price, because both pricing branches insert a row.
                            Dictionary<string, int> codedic = DBHelper.GetAllCode(ERPDB, "Somain", count.ToString(), bill.WorkPoint, theCommand);
                            // ifatherid becomes the header ID. It is also the ID of the header's
                            // extradefine row, the ID of every line and the filter of the
                            // read-back.
                            int ifatherid = Convert.ToInt32(codedic["iFatherId"].ToString());
                            // Detail IDs are handed out from this value downward, one per line. A
                            // line's SO_SODetails row and its extradefine row use the same iSOsID.
                            int iSOsID = Convert.ToInt32(codedic["iChildId"].ToString());

                            // The returned code is used as cSOCode only when the caller gives no
                            // SOCode. The header and every line take the same choice, so they
                            // always carry the same order number.
                            string rdcode = DBHelper.GetAllRDCode(cardnumber, time.ToString(), "admin", "", bill.WorkPoint, theCommand);//必须与日期格式匹配
                            #region 生成订单头表
                            // The header and its extension row go in one batch that shares @ID.
                            // Both depend on the same ifatherid, so the extension row always
                            // points at this header.
                            stmt = @"INSERT INTO  dbo.SO_SOMain
                                ( cSTCode ,dDate ,cSOCode ,cCusCode ,cDepCode,iTaxRate,cPersonCode,cDefine1,
                                  cCusOAddress ,cexch_name ,iExchRate ,
                                  cMemo ,iStatus ,cMaker ,cVerifier ,bDisFlag ,
                                  bReturnFlag ,cCusName ,bOrder ,ID ,iVTid ,cBusType ,
                                  cDefine4 ,cDefine10 ,dPreMoDateBT ,dPreDateBT ,
                                  cgatheringplan ,caddcode ,iverifystate ,
                                  iswfcontrolled ,dverifydate ,ccusperson ,
                                  dcreatesystime ,dverifysystime ,bcashsale ,
                                  bmustbook ,cinvoicecompany ,cbcode)
                        SELECT @cSTCode,CONVERT(NVARCHAR(50),GETDATE(),23),@cSOCode,@cCusCode,@cDepCode,@iTaxRate,@cPersonCode,@cDefine1,
                        		(select cCusOAddress from dbo.Customer where cCusCode=@cCusCode),@cexch_name,@iExchRate,
                        		@cMemo,1,@cMaker,@cVerifier,0,
                        		0,(select cCusName from dbo.Customer where cCusCode=@cCusCode),0,@ID,@iVTid,'普通销售',
                        		@cDefine4,@cDefine10,CONVERT(NVARCHAR(50),GETDATE(),23),CONVERT(NVARCHAR(50),GETDATE(),23),
                        		1,NULL,0,
                        		0,CONVERT(NVARCHAR(50),GETDATE(),23),(select cCusPerson from dbo.Customer where cCusCode=@cCusCode),
                        		GETDATE(),GETDATE(),0,
                        		0,@cCusCode,'01'

INSERT INTO dbo.SO_SOMain_extradefine
    (ID,chdefine2)
     VALUES
    (@ID,@chdefine2)
";
                            #endregion
                            // The header's parameter set is built fresh on the shared command,
                            // because the lookups run so far used the same command.
                            theCommand.Parameters.Clear();
                            theCommand.Parameters.Add(new SqlParameter("@cSTCode", bill.cSTCode));
                            theCommand.Parameters.Add(new SqlParameter("@iTaxRate", bill.iTaxRate));
                            // cSTCode, iTaxRate and cPersonCode are passed as given. Unlike the
                            // optional fields below, a null here is not converted to DBNull.
                            theCommand.Parameters.Add(new SqlParameter("@cPersonCode", bill.cPersonCode));

                            LANTAVIAUserInfo userinfo = new LANTAVIAUserInfo();
                            // cDefine1 holds a user code supplied by the caller. The stored value
                            // is that user's name as looked up in the site database.
                            userinfo = DBHelper.GetPersonInfo(bill.cDefine1, theCommand);
                            theCommand.Parameters.Add(new SqlParameter("@cDefine1", userinfo.UserName));

                            // Example: SOCode "SO001" is used as is. A null or empty SOCode takes
                            // the generated rdcode instead.
                            if (!string.IsNullOrEmpty(bill.SOCode))
                            {
                                theCommand.Parameters.Add(new SqlParameter("@cSOCode", bill.SOCode));
                            }
                            else
                            {
                                theCommand.Parameters.Add(new SqlParameter("@cSOCode", rdcode));
                            }
                            // Empty optional text fields are sent as NULL rather than empty
                            // strings.
                            if (string.IsNullOrEmpty(bill.cDefine4))
                            {
                                theCommand.Parameters.Add(new SqlParameter("@cDefine4", DBNull.Value));
                            }
                            else
                            {
                                theCommand.Parameters.Add(new SqlParameter("@cDefine4", bill.cDefine4));
                            }
                            if (string.IsNullOrEmpty(bill.cDefine10))
                            {
                                theCommand.Parameters.Add(new SqlParameter("@cDefine10", DBNull.Value));
                            }
                            else
                            {
                                theCommand.Parameters.Add(new SqlParameter("@cDefine10", bill.cDefine10));
                            }
                            // An empty chdefine2 is stored as NULL. A non-empty value is an alias
                            // that must be looked up and replaced by its stored cValue.
                            if (string.IsNullOrEmpty(bill.chdefine2))
                            {
                                theCommand.Parameters.Add(new SqlParameter("@chdefine2", DBNull.Value));
                            }
                            else
                            {
                                // The lookup runs on the shared command, so the temporary @cAlias
                                // is removed right after it runs. This keeps it out of the header
                                // insert's parameters.
                                theCommand.Parameters.Add(new SqlParameter("@cAlias", bill.chdefine2));
                                // The alias is matched only against entries of the header's
                                // extension custom item 2. The cValue it returns, not the alias
                                // itself, is what goes into chdefine2.
                                DataTable smu = DBHelper.SQlReturnData(" select cValue from UserDef a left join Userdefine b on a.cID=b.cID where cClass='单据头' and citem='扩展自定义项2' and cAlias=@cAlias", theCommand);
                                // The Contains check keeps RemoveAt from being called with a name
                                // that is not in the collection.
                                if (theCommand.Parameters.Contains("@cAlias"))
                                {
                                    theCommand.Parameters.RemoveAt("@cAlias");
                                }
                                // Only the first matching cValue is used. If no matching entry
                                // exists, the whole site is rolled back.
                                if (smu != null && smu.Rows.Count > 0)
                                {
                                    // The cell is passed as an object, so a NULL cValue reaches
                                    // the insert as DBNull.
                                    theCommand.Parameters.Add(new SqlParameter("@chdefine2", smu.Rows[0]["cValue"]));
                                }
                                else
                                {
                                    throw new Exception("请确认，扩展自定义2内容：" + bill.chdefine2 + "，是否为u8设置的对应自定义档案！");
                                }
                            }

                            // The exchange rate is stored on the header and passed again with
                            // every line, where it converts amounts into local currency.
                            theCommand.Parameters.Add(new SqlParameter("@iExchRate", bill.iExchRate));
                            theCommand.Parameters.Add(new SqlParameter("@cexch_name", bill.cexch_name));
                            theCommand.Parameters.Add(new SqlParameter("@ID", ifatherid));
                            theCommand.Parameters.Add(new SqlParameter("@iVTid", templateid));
                            theCommand.Parameters.Add(new SqlParameter("@cMaker", personinfo.UserName));
                            // The creating user is also recorded as the verifier, so the header is
                            // written already approved.
                            theCommand.Parameters.Add(new SqlParameter("@cVerifier", personinfo.UserName));
                            theCommand.Parameters.Add(new SqlParameter("@cCusCode", bill.CusCode));
                            theCommand.Parameters.Add(new SqlParameter("@cDepCode", bill.DepCode));
                            // cMemo is passed as given, without the empty-to-NULL mapping used for
                            // cDefine4 and cDefine10.
                            theCommand.Parameters.Add(new SqlParameter("@cMemo", bill.cMemo));
                            theCommand.CommandText = stmt;
                            try
                            {
                                // For this two-statement batch, ExecuteNonQuery returns the rows
                                // affected by both inserts together, normally 2. The check rejects
                                // only zero or less.
                                if (theCommand.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成销售订单表头失败，受影响行数<=0；");
                                    throw new Exception("生成销售订单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                // As in CerateSalesOrder, the zero-row exception thrown just above
                                // is caught here and wrapped again with the statement text.
                                log.Error("生成销售订单表头失败！销售订单号：" + bill.SOCode + "；异常：" + ex.Message + "；SQL：\r\n" + stmt, ex);
                                throw new Exception("生成销售订单表头失败！销售订单号：" + bill.SOCode + "；异常：" + ex.Message + "；SQL：\r\n" + stmt, ex);
                            }
                            #region 生成销售订单表体
                            // n counts every detail line, whichever branch runs, so positions stay
                            // in step with the list order.
                            decimal n = 0;
                            // Each detail produces exactly one main line and one extradefine line,
                            // from one of the two branches below.
                            foreach (LANTAVIASalesOrdersnew head in bill.details)
                            {
                                // n is incremented before either branch runs, so the first detail
                                // is position 1.
                                n++;
                                // A non-zero unit price means the caller gave the net price and
                                // tax is added on top. Otherwise the tax-inclusive price in
                                // iTaxUnitPrice is used and tax is taken back out. A line that has
                                // both prices uses the net price only.
                                if (head.iUnitPrice != 0)
                                {
                                    // Worked example for net price 10, quantity 3, tax rate 13 and
                                    // exchange rate 7. iMoney = 30.00, iSum = ROUND(33.9,2) =
                                    // 33.90, iTax = 33.90 - 30.00 = 3.90, and iTaxUnitPrice =
                                    // ROUND(33.9/3,4) = 11.3000. In local currency, iNatMoney =
                                    // 210.00, iNatUnitPrice = 70.0000, iNatSum = ROUND(11.3*3*7,2)
                                    // = 237.30 and iNatTax = 27.30. Tax is taken as a difference
                                    // of rounded totals, so money plus tax always equals the sum.
                                    // A zero quantity makes the per-unit divisions fail in SQL.
                                    stmt = string.Format(@"INSERT INTO dbo.SO_SODetails
                                    ( ID,cSOCode ,cInvCode ,iQuantity ,iNum,dPreDate,dPreMoDate,
                                      iUnitPrice ,iTaxUnitPrice ,iMoney ,
                                      iTax ,iSum ,
                                      iDisCount ,iNatUnitPrice ,iNatMoney ,
                                      iNatTax ,iNatSum ,iNatDisCount ,
                                      iSOsID ,KL ,KL2 ,iTaxRate ,
                                      cDefine25 ,cDefine36 ,iRowNo  ,
                                      bOrderBOM ,bOrderBOMOver ,idemandtype ,busecusbom ,bsaleprice ,bgift,cUnitID  )
                            SELECT  @ID,@cSOCode,@cInvCode,@iQuantity,@iNum,@dPreDate,@dPreMoDate,
                            		@iUnitPrice,ROUND((@iUnitPrice*@iQuantity*(1+@iTaxRate/100))/@iQuantity,4),round((@iUnitPrice*@iQuantity),2),
                                    ROUND((@iUnitPrice*@iQuantity*(1+@iTaxRate/100)),2)-round((@iUnitPrice*@iQuantity),2),ROUND((@iUnitPrice*@iQuantity*(1+@iTaxRate/100)),2),
                            		0,round(round(round(@iUnitPrice*@iQuantity*@iExchRate,2),2)/@iQuantity,4),round(round(@iUnitPrice*@iQuantity*@iExchRate,2),2),
                                    round(ROUND((@iUnitPrice*@iQuantity*(1+@iTaxRate/100))/@iQuantity,4)*@iQuantity*@iExchRate,2)-round(round(@iUnitPrice*@iQuantity*@iExchRate,2),2),round(ROUND((@iUnitPrice*@iQuantity*(1+@iTaxRate/100))/@iQuantity,4)*@iQuantity*@iExchRate,2),0,
                            		@iSOsID,100,100,@iTaxRate,
                            		@cDefine25,@cDefine36,@iRowNo,
                            		0,0,1,0,1,@bgift,(select cSAComUnitCode from Inventory where cInvCode=@cInvCode)

                                    INSERT INTO dbo.SO_SODetails_extradefine
                                    (iSOsID,cbdefine9,cbdefine1,cbdefine2,cbdefine13,cbdefine12,cbdefine10,cbdefine11,cbdefine16,cbdefine14,cbdefine15,cbdefine17,
                                    cbdefine18,cbdefine19,cbdefine20,cbdefine21,cbdefine22,cbdefine23,cbdefine24,cbdefine25)
                                       SELECT
                                    @iSOsID,@cbdefine9,@cbdefine1,@cbdefine2,@cbdefine13,@cbdefine12,@cbdefine10,@cbdefine11,@cbdefine16,@cbdefine14,@cbdefine15,@cbdefine17,
                                    @cbdefine18,@cbdefine19,@cbdefine20,@cbdefine21,@cbdefine22,@cbdefine23,@cbdefine24,@cbdefine25
");
                                    // Parameters are cleared before each line because the same
                                    // command is reused. A name left over from the header or the
                                    // previous line would otherwise be added twice.
                                    theCommand.Parameters.Clear();
                                    // Parameters for each line are rebuilt from the bill and this
                                    // detail only. Nothing from the header's parameter set
                                    // remains.
                                    theCommand.Parameters.Add(new SqlParameter("@iExchRate", bill.iExchRate));
                                    // Only @iUnitPrice is supplied in this branch. The SQL derives
                                    // the tax-inclusive price from it, so @iTaxUnitPrice is
                                    // absent.
                                    theCommand.Parameters.Add(new SqlParameter("@iUnitPrice", head.iUnitPrice));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine9", head.cbdefine9));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine1", head.cbdefine1));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine2", head.cbdefine2));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine13", head.cbdefine13));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine12", head.cbdefine12));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine10", head.cbdefine10));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine11", head.cbdefine11));

                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine16", head.cbdefine16));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine14", head.cbdefine14));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine15", head.cbdefine15));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine17", head.cbdefine17));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine18", head.cbdefine18));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine19", head.cbdefine19));

                                    // Only cbdefine20 and cbdefine21 map empty text to NULL. The
                                    // other cbdefine values are passed as given.
                                    if (string.IsNullOrEmpty(head.cbdefine20))
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cbdefine20", DBNull.Value));
                                    }
                                    else
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cbdefine20", head.cbdefine20));
                                    }
                                    if (string.IsNullOrEmpty(head.cbdefine21))
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cbdefine21", DBNull.Value));
                                    }
                                    else
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cbdefine21", head.cbdefine21));
                                    }


                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine22", head.cbdefine22));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine23", head.cbdefine23));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine24", head.cbdefine24));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine25", head.cbdefine25));
                                    // The same @iSOsID goes into both statements of the batch,
                                    // linking the line to its extradefine row.
                                    theCommand.Parameters.Add(new SqlParameter("@iSOsID", iSOsID));
                                    theCommand.Parameters.Add(new SqlParameter("@ID", ifatherid));
                                    // The row number comes from the caller here. The tax-inclusive
                                    // branch uses the running position n instead.
                                    theCommand.Parameters.Add(new SqlParameter("@iRowNo", head.iRowNo));
                                    // Quantity feeds @iQuantity, which every per-unit figure
                                    // divides by. Amount is stored unchanged as iNum.
                                    theCommand.Parameters.Add(new SqlParameter("@iQuantity", head.Quantity));
                                    theCommand.Parameters.Add(new SqlParameter("@iNum", head.Amount));
                                    theCommand.Parameters.Add(new SqlParameter("@cInvCode", head.cInvCode));
                                    theCommand.Parameters.Add(new SqlParameter("@iTaxRate", head.iTaxRate));
                                    theCommand.Parameters.Add(new SqlParameter("@bgift", head.bgift));


                                    // The dates are passed as strings and SQL Server converts
                                    // them. An empty string becomes NULL.
                                    if (!string.IsNullOrEmpty(head.dPreDate))
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@dPreDate", head.dPreDate));
                                    }
                                    else
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@dPreDate", DBNull.Value));
                                    }
                                    if (!string.IsNullOrEmpty(head.dPreMoDate))
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@dPreMoDate", head.dPreMoDate));
                                    }
                                    else
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@dPreMoDate", DBNull.Value));
                                    }

                                    if (!string.IsNullOrEmpty(bill.SOCode))
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cSOCode", bill.SOCode));
                                    }
                                    else
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cSOCode", rdcode));
                                    }

                                    // cDefine25 and cDefine36 are written to the line row itself,
                                    // while the cbdefine fields go to its extradefine row.
                                    if (string.IsNullOrEmpty(head.cDefine25))
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cDefine25", DBNull.Value));
                                    }
                                    else
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cDefine25", head.cDefine25));
                                    }
                                    if (string.IsNullOrEmpty(head.cDefine36))
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cDefine36", DBNull.Value));
                                    }
                                    else
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cDefine36", head.cDefine36));
                                    }
                                }
                                else//含税
                                {
                                    // Worked example for tax-inclusive price 11.3, quantity 3, tax
                                    // rate 13 and exchange rate 7. iSum = 33.90, iMoney =
                                    // ROUND(33.90/1.13,2) = 30.00, iTax = 3.90, iUnitPrice =
                                    // 10.0000. In local currency, iNatSum = 237.30, iNatMoney =
                                    // 210.00, iNatTax = 27.30, iNatUnitPrice = 70.0000. The
                                    // rounded sum comes first and the net amount is derived from
                                    // it, so the tax-inclusive total stays exact.
                                    stmt = string.Format(@"INSERT INTO dbo.SO_SODetails
                                    ( ID,cSOCode ,cInvCode ,iQuantity ,iNum,dPreDate,dPreMoDate,
                                      iUnitPrice ,iTaxUnitPrice ,iMoney ,
                                        iTax ,iSum ,
                                      iDisCount ,iNatUnitPrice ,iNatMoney ,
                                        iNatTax ,
                                        iNatSum ,iNatDisCount ,
                                      iSOsID ,KL ,KL2 ,iTaxRate ,
                                      cDefine25 ,cDefine36  ,iRowNo  ,
                                      bOrderBOM ,bOrderBOMOver ,idemandtype ,busecusbom ,bsaleprice ,bgift,cUnitID  )
                            SELECT  @ID,@cSOCode,@cInvCode,@iQuantity,@iNum,@dPreDate,@dPreMoDate,
                            		ROUND(round(round(@iTaxUnitPrice*@iQuantity,2)/(1+@iTaxRate/100),2)/@iQuantity,4),@iTaxUnitPrice,round(round(@iTaxUnitPrice*@iQuantity,2)/(1+@iTaxRate/100),2),
                                    round(@iTaxUnitPrice*@iQuantity,2)-round(round(@iTaxUnitPrice*@iQuantity,2)/(1+@iTaxRate/100),2),round(@iTaxUnitPrice*@iQuantity,2),
                            		0,round(round(round(@iTaxUnitPrice*@iQuantity*@iExchRate,2)/(1+@iTaxRate/100),2)/@iQuantity,4),round(round(@iTaxUnitPrice*@iQuantity*@iExchRate,2)/(1+@iTaxRate/100),2),
                                    round(@iTaxUnitPrice*@iQuantity*@iExchRate,2)-round(round(@iTaxUnitPrice*@iQuantity*@iExchRate,2)/(1+@iTaxRate/100),2),
                                    round(@iTaxUnitPrice*@iQuantity*@iExchRate,2),0,
                            		@iSOsID,100,100,@iTaxRate,
                            		@cDefine25,@cDefine36,@iRowNo,
                            		0,0,1,0,1,@bgift,(select cSAComUnitCode from Inventory where cInvCode=@cInvCode)


                                     INSERT INTO dbo.SO_SODetails_extradefine
                                    (iSOsID,cbdefine9,cbdefine1,cbdefine2,cbdefine13,cbdefine12,cbdefine10,cbdefine11,cbdefine16,cbdefine14,cbdefine15,cbdefine17,
                                    cbdefine18,cbdefine19,cbdefine20,cbdefine21,cbdefine22,cbdefine23,cbdefine24,cbdefine25)
                                       SELECT
                                    @iSOsID,@cbdefine9,@cbdefine1,@cbdefine2,@cbdefine13,@cbdefine12,@cbdefine10,@cbdefine11,@cbdefine16,@cbdefine14,@cbdefine15,@cbdefine17,
                                    @cbdefine18,@cbdefine19,@cbdefine20,@cbdefine21,@cbdefine22,@cbdefine23,@cbdefine24,@cbdefine25
");
                                    // This branch clears and rebuilds the parameters the same way
                                    // as the net-price branch, with @iTaxUnitPrice in place of
                                    // @iUnitPrice.
                                    theCommand.Parameters.Clear();
                                    theCommand.Parameters.Add(new SqlParameter("@iExchRate", bill.iExchRate));
                                    // The caller's tax-inclusive unit price is stored unchanged as
                                    // iTaxUnitPrice. The net unit price is derived from the
                                    // rounded totals.
                                    theCommand.Parameters.Add(new SqlParameter("@iTaxUnitPrice", head.iTaxUnitPrice));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine9", head.cbdefine9));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine1", head.cbdefine1));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine2", head.cbdefine2));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine13", head.cbdefine13));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine12", head.cbdefine12));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine10", head.cbdefine10));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine11", head.cbdefine11));

                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine16", head.cbdefine16));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine14", head.cbdefine14));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine15", head.cbdefine15));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine17", head.cbdefine17));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine18", head.cbdefine18));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine19", head.cbdefine19));

                                    if (string.IsNullOrEmpty(head.cbdefine20))
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cbdefine20", DBNull.Value));
                                    }
                                    else
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cbdefine20", head.cbdefine20));
                                    }
                                    if (string.IsNullOrEmpty(head.cbdefine21))
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cbdefine21", DBNull.Value));
                                    }
                                    else
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cbdefine21", head.cbdefine21));
                                    }


                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine22", head.cbdefine22));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine23", head.cbdefine23));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine24", head.cbdefine24));
                                    theCommand.Parameters.Add(new SqlParameter("@cbdefine25", head.cbdefine25));
                                    theCommand.Parameters.Add(new SqlParameter("@iSOsID", iSOsID));
                                    theCommand.Parameters.Add(new SqlParameter("@ID", ifatherid));
                                    // This branch numbers rows by position in the details list (1,
                                    // 2, 3 and so on). The net-price branch takes iRowNo from the
                                    // caller instead.
                                    theCommand.Parameters.Add(new SqlParameter("@iRowNo", n));
                                    theCommand.Parameters.Add(new SqlParameter("@iQuantity", head.Quantity));
                                    theCommand.Parameters.Add(new SqlParameter("@iNum", head.Amount));
                                    theCommand.Parameters.Add(new SqlParameter("@cInvCode", head.cInvCode));
                                    theCommand.Parameters.Add(new SqlParameter("@iTaxRate", head.iTaxRate));
                                    theCommand.Parameters.Add(new SqlParameter("@bgift", head.bgift));


                                    if (!string.IsNullOrEmpty(head.dPreDate))
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@dPreDate", head.dPreDate));
                                    }
                                    else
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@dPreDate", DBNull.Value));
                                    }
                                    if (!string.IsNullOrEmpty(head.dPreMoDate))
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@dPreMoDate", head.dPreMoDate));
                                    }
                                    else
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@dPreMoDate", DBNull.Value));
                                    }

                                    if (!string.IsNullOrEmpty(bill.SOCode))
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cSOCode", bill.SOCode));
                                    }
                                    else
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cSOCode", rdcode));
                                    }

                                    if (string.IsNullOrEmpty(head.cDefine25))
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cDefine25", DBNull.Value));
                                    }
                                    else
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cDefine25", head.cDefine25));
                                    }
                                    if (string.IsNullOrEmpty(head.cDefine36))
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cDefine36", DBNull.Value));
                                    }
                                    else
                                    {
                                        theCommand.Parameters.Add(new SqlParameter("@cDefine36", head.cDefine36));
                                    }
                                }

                                // Whichever branch ran, its statement and its parameters are
                                // paired here for one batch execution.
                                theCommand.CommandText = stmt;
                                try
                                {
                                    // The batch of a line and its extradefine row normally affects
                                    // 2 rows. A result of zero means neither insert wrote a row.
                                    if (theCommand.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("生成销售订单表体失败，受影响行数<=0；");
                                        throw new Exception("生成销售订单表体失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Error("生成销售订单表体失败！销售订单号：" + bill.SOCode + "；异常：" + ex.Message + "；SQL：\r\n" + stmt, ex);
                                    // The failure message names the bill's SOCode as sent. It is
                                    // empty when the generated code was used.
                                    throw new Exception("生成销售订单表体失败！销售订单号：" + bill.SOCode + "；异常：" + ex.Message + "；SQL：\r\n" + stmt, ex);
                                }
                                // Moves to the next lower reserved detail ID. The extradefine
                                // insert reuses the same iSOsID, so the main row and its extension
                                // row stay linked.
                                iSOsID--;
                            }
                            #endregion

                            #region 订单检索,将保存好的数据返回查询后返回
                            // This read-back query is the same one used by CerateSalesOrder, and
                            // its columns match those of Get, so all three return the same shape.
                            stmt = @"
                            select a.ID ,a.cSOCode ,a.cCusCode,c.cCusName,a.cDepCode ,
                            d.cDepName,a.cMaker ,a.dcreatesystime ,a.cVerifier ,a.dverifydate ,
                            b.AutoID,b.iRowNo ,b.cInvCode ,b.iQuantity ,b.iNum ,b.iFHQuantity ,
                            b.dPreDate  from SO_SOMain a 
                            inner join SO_SODetails b on a.ID =b.ID 
                            Left join Customer c on a.cCusCode=c.cCusCode
                            left join Department d on a.cDepCode=d.cDepCode WHERE a.ID = '{0}' ";

                            stmt = string.Format(stmt, ifatherid);
                            // It runs on the open transaction, so it returns this order's lines
                            // before they are committed.
                            dt = DBHelper.SQlReturnData(stmt, theCommand);
                            if (resultDT == null)
                            {
                                resultDT = dt;
                            }
                            else
                            {
                                resultDT.Merge(dt);
                            }
                            theCommand.CommandType = CommandType.Text;
                            // Leaves the command empty for the next bill's lookups.
                            theCommand.Parameters.Clear();
                            #endregion
                        }
                    }
                    // Every bill of this site, with its header, lines and extension rows, commits
                    // here in one step.
                    theCommand.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (theCommand.Transaction != null)
                    {
                        // A failure in any bill of the site discards all headers, lines and
                        // extradefine rows written for that site so far.
                        theCommand.Transaction.Rollback();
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
            // Callers can read the generated order codes from the cSOCode column of the returned
            // rows.
            return JsonConvert.SerializeObject(resultDT);
        }

        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="infos"></param>
        public string Approve(List<LANTAVIASalesOrder> infos)
        {
            List<LANTAVIASalesOrder> relist = new List<LANTAVIASalesOrder>();
            // result is never changed, so a successful call returns an empty string. Failures
            // surface only as exceptions.
            string result = "";
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string sql = string.Empty;
            SqlConnection conn;
            conn = new SqlConnection();
            SqlCommand theCommand = new SqlCommand();
            string stmt = string.Empty;
            foreach (var wkp in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(GetConnString(wkp));
                    conn.Open();
                    SqlTransaction thetransaction = conn.BeginTransaction();
                    theCommand = new SqlCommand();
                    theCommand.Transaction = thetransaction;
                    theCommand.Connection = conn;
                    // Each item identifies its order by ID alone. SOCode is not consulted when
                    // approving.
                    foreach (var item in infos)
                    {
                        if (wkp == item.WorkPoint)
                        {
                            LANTAVIAUserInfo personinfo = new LANTAVIAUserInfo();
                            personinfo = DBHelper.GetPersonInfo(item.User, theCommand);
                            // MTime is only validated here. The update statement does not use it.
                            if (item.MTime < DateTime.Parse("2000-01-01"))
                            {
                                throw new Exception("请输入正确的操作时间：" + item.MTime.ToString());
                            }
                            // The approving user is written into cVerifier. dverifysystime is set as
                            // a yyyymmdd string, and dverifydate is set to the server's current
                            // time.
                            stmt = @"UPDATE  SO_SOMain SET cVerifier =@cMaker ,
                            dverifysystime =CONVERT(VARCHAR(50),GETDATE(),112),dverifydate =GETDATE() WHERE ID=@ID";
                            // A missing user name is stored as an empty string, not NULL.
                            theCommand.Parameters.Add(new SqlParameter("@cMaker", (object)personinfo.UserName ?? ""));
                            // A null ID is sent as DBNull. 'ID=NULL' matches no header, so nothing
                            // is updated.
                            theCommand.Parameters.Add(new SqlParameter("@ID", (object)item.ID ?? DBNull.Value));
                            // The update runs on the site's transaction. A failure on any later
                            // item of the same site therefore also undoes approvals already made
                            // at that site.
                            DBHelper.CmdExecuteNonQuery(stmt, theCommand, "未查询到对应数据！");

                            theCommand.CommandType = CommandType.Text;
                            theCommand.Parameters.Clear();
                        }

                    }
                    theCommand.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (theCommand.Transaction != null)
                    {
                        theCommand.Transaction.Rollback();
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
            return result;
        }

        public string Delete(List<LANTAVIASalesOrder> infos)
        {
            List<LANTAVIASalesOrder> relist = new List<LANTAVIASalesOrder>();
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // result stays empty, so a successful delete returns an empty string.
            string result = string.Empty;
            SqlConnection conn;
            conn = new SqlConnection();
            SqlCommand theCommand = new SqlCommand();
            string stmt = string.Empty;
            foreach (var wkp in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(GetConnString(wkp));
                    conn.Open();
                    SqlTransaction thetransaction = conn.BeginTransaction();
                    theCommand = new SqlCommand();
                    theCommand.Transaction = thetransaction;
                    theCommand.Connection = conn;
                    foreach (var item in infos)
                    {
                        if (wkp == item.WorkPoint)
                        {
                            // Delete does no person lookup. MTime is the only value checked, and
                            // the delete statement does not use it.
                            if (item.MTime < DateTime.Parse("2000-01-01"))
                            {
                                throw new Exception("请输入正确的操作时间：" + item.MTime.ToString());
                            }

                            // The header row with this ID, its lines and the extension rows of
                            // both are deleted here.
                            stmt = @" DELETE  SO_SOMain WHERE ID=@ID DELETE  SO_SOMain_extradefine WHERE ID=@ID
                                DELETE  SO_SODetails_extradefine WHERE iSOsID IN (SELECT iSOsID FROM SO_SODetails WHERE ID=@ID) DELETE  SO_SODetails WHERE ID=@ID";
                            // This one @ID drives all four deletes in the batch.
                            theCommand.Parameters.Add(new SqlParameter("@ID", (object)item.ID ?? DBNull.Value));
                            // The order of the four deletes matters. The detail-extension delete
                            // finds its rows through SO_SODetails, so it must run before the
                            // SO_SODetails rows with this ID are removed. Run later, it would no
                            // longer find them.
                            DBHelper.CmdExecuteNonQuery(stmt, theCommand, "未查询到对应数据！");

                            theCommand.CommandType = CommandType.Text;
                            theCommand.Parameters.Clear();
                        }

                    }
                    // All deletes of this site commit together.
                    theCommand.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (theCommand.Transaction != null)
                    {
                        theCommand.Transaction.Rollback();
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
            return result;
        }

        /// <summary>
        /// 记录传入数据日志
        /// </summary>
        /// <param name="Bills"></param>
        private void LogInfo(List<LANTAVIASalesOrder> Bills)
        {
            // Header and detail texts grow in two separate strings. The log therefore shows all
            // header lines first and then all detail lines, with nothing pairing a detail to its
            // header.
            string strHead = string.Empty; string strDetail = string.Empty;
            foreach (LANTAVIASalesOrder head in Bills)
            {
                // Example: a bill with ID 5, user u1 and site 001_A adds the line
                // '表头主键ID：5，用户：u1，站点：001_A'.
                strHead += "\r\n 表头主键ID：" + head.ID + "，用户：" + head.User + "，站点：" + head.WorkPoint;
                // A bill with null details throws NullReferenceException here.
                foreach (LANTAVIASalesOrders bill in head.details)
                {
                    // Each detail adds one line that records only its quantity.
                    strDetail += "\r\n 表体主键ID：数量：" + bill.Quantity.ToString();
                }
            }
            // Two separate Info entries are written, even when one of the strings is empty.
            log.Info(strHead);
            log.Info(strDetail);
        }

        #region 销售订单
        /// <summary>
        /// Holds nothing set by the code in this class.
        /// </summary>
        string bustype = string.Empty;
        /// <summary>
        /// The constructor does nothing. The logger, the connection template, ERPDB and Type are
        /// static and are read once from configuration when the class is first used.
        /// </summary>
        public SalesOrder()
        {
        }
        /// <summary>
        /// 定义日志对象
        /// </summary>
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        private static string connString = System.Configuration.ConfigurationManager.AppSettings["ERPConnStr"];

        /// <summary>
        /// 按站点生成数据库连接字符串，站点只能填入模板中的占位位置
        /// </summary>
        private static string GetConnString(string workPoint)
        {
            // A random marker can't appear in the configured template by chance. Formatting the
            // template with it shows which parts of each connection-string key come from the
            // placeholder.
            string marker = Guid.NewGuid().ToString("N");
            // The template is parsed after the marker fills its placeholder, so its keys list
            // every setting of the configured connection string.
            SqlConnectionStringBuilder template = new SqlConnectionStringBuilder(DBHelper.ConnectionStringFor(connString, marker));
            // The real string is built the same way from the site and parsed again, so each key
            // can be compared one by one.
            string result = DBHelper.ConnectionStringFor(connString, workPoint);
            SqlConnectionStringBuilder actual = new SqlConnectionStringBuilder(result);
            // Every key must equal the template value with only the marker replaced by the site.
            // If the site text changes any other key or value (for example by adding its own
            // "key=value" pairs), the strings differ and the site is rejected.
            foreach (string key in template.Keys)
            {
                // A null site is compared as an empty string. This keeps Replace from failing.
                string expected = Convert.ToString(template[key]).Replace(marker, workPoint ?? string.Empty);
                // Suppose a template value is 'X_' followed by the placeholder. The site 'A' must
                // then give 'X_A'. The site 'A;User ID=u' gives the expected text 'X_A;User ID=u',
                // but the parsed value is 'X_A', so the site is rejected. Keys found only in the
                // real string are not compared.
                if (expected != Convert.ToString(actual[key]))
                {
                    throw new Exception("站点无效：" + workPoint);
                }
            }
            // The unparsed string is returned, the same one whose keys were just checked.
            return result;
        }

        /// <summary>
        /// ERP账套名
        /// </summary>
        private static string ERPDB = System.Configuration.ConfigurationManager.AppSettings["ERPDB"];


        /// <summary>
        /// 走CR还是SA
        /// </summary>
        private static string Type = System.Configuration.ConfigurationManager.AppSettings["Type"];

        #endregion
    }
}
