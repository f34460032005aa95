/*
 * Queries, creates, approves and deletes rejection bills in the PU_ArrivalVouch and
 * PU_ArrivalVouchs tables, for both purchase and outsourcing arrivals. Every public method opens a
 * connection from ERPConnStr combined with a bill's WorkPoint and runs its SQL on one SqlCommand
 * bound to one transaction. Approve, Delete and the two creation methods take one transaction per
 * distinct work point, while Get takes one per bill. Creation copies the header of the source
 * arrival bill, inserts negative-quantity detail rows priced from the order line, raises the
 * refused totals and reads the new bills back into a two-table DataSet returned as JSON. The
 * settings are read into static fields when the class is first used, and calls share no other
 * state.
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
    /// Holds no instance state. Each call creates and disposes its own connections, so separate
    /// calls share only the static settings below.
    /// </summary>
    public class CreatePuArrivalVouch
    {
        /// <summary>
        /// One logger for the class. The LogInfo overloads trace the input with it, and every catch
        /// block logs the failure message with it before rethrowing.
        /// </summary>
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Base connection string. DBHelper.ConnectionStringFor turns it, together with a work
        /// point, into the connection string used for each open, so the work point chooses the
        /// database.
        /// </summary>
        static string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        /// <summary>
        /// The creation methods declare their own local ERPDB, taken from the work point, and pass
        /// that local value to DBHelper.GetAllCode.
        /// </summary>
        static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];

        static string Type = ConfigurationManager.AppSettings["Type"];

        /// <summary>
        /// A '~'-separated setting. The creation methods split it and index parts 0, 1 and 2, so a
        /// value such as "A~B~C" gives vt "A", vtt "B" and vttt "C". A value with fewer than three
        /// parts throws IndexOutOfRangeException inside the site's try block.
        /// </summary>
        static string CRNALL = ConfigurationManager.AppSettings["PUARRIVALRCRDNAME"];
        /// <summary>
        /// Only the exact string "1" sends CreatePUArrive down the branch that looks up a default
        /// warehouse, writes cWhCode and updates current stock. A missing setting (null) or any
        /// other text takes the plain insert.
        /// </summary>
        static string IsMrp = ConfigurationManager.AppSettings["IsMrp"];

        /// <summary>
        /// Only "1" passes the negated Amount of a row to the stock update. Any other value passes
        /// 0 for that argument.
        /// </summary>
        static string iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];


        //采购拒收单查询
        public string Get(List<ICSPUArrivalVouch> infos)
        {
            List<ICSPUArrivalVouch> Vouchs = new List<ICSPUArrivalVouch>();
            // dt holds the rows for the bill being processed. dtall collects the rows of all bills
            // and is the only thing serialized.
            DataTable dt = null;
            DataTable dtall = null;
            string sql = string.Empty;
            string datetime = string.Empty;
            // The check runs before any connection is opened. A null list is not covered here and
            // fails on Count with NullReferenceException.
            if (infos.Count <= 0)
            { throw new Exception("传送数据为空！"); }
            // These are placeholders. Each bill replaces both, and the finally block disposes
            // whichever connection is current.
            SqlConnection conn = new SqlConnection();
            SqlCommand sqlcmd = new SqlCommand();
            sql = String.Empty;
            // Unlike the other methods, Get opens one connection and one transaction per bill, not
            // per work point. One failing bill rethrows, and the rows gathered for earlier bills
            // are discarded with it.
            foreach (ICSPUArrivalVouch bill in infos)
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, bill.WorkPoint));
                    conn.Open();
                    // The transaction wraps only reads and is committed at the end of the bill.
                    SqlTransaction trans = conn.BeginTransaction();
                    sqlcmd = new SqlCommand();
                    sqlcmd.Transaction = trans;
                    sqlcmd.Connection = conn;
                    LANTAVIAUserInfo user = new LANTAVIAUserInfo();
                    // GetPersonInfo resolves bill.User over the same command. Its UserName, not
                    // bill.User, is what gets bound to @User below.
                    user = DBHelper.GetPersonInfo(bill.User, sqlcmd);
                    // Any operation time before 2000-01-01 is refused. This includes a default
                    // DateTime.MinValue left when the caller supplied no time.
                    if (bill.MTime < Convert.ToDateTime("2000-01-01"))
                    {
                        throw new Exception("请输入正确的操作时间：" + bill.MTime.ToString());
                    }
                    // The base query keeps only bills with iBillType 2 and detail rows with a
                    // negative IQUANTITY, which is how CreatePUArrive writes rejections (iBillType
                    // 2, @iQuantity = -Quantity). The joins are inner joins, so a bill whose
                    // department or vendor code has no match is not returned.
                    sql = @"SELECT A.ID,A.cCode,A. cVenCode ,D.CVENNAME,A.cDepCode,C.CDEPNAME, A.CMAKER,A.CMAKETIME,A.CVERIFIER,A.CAUDITTIME,
                             B.Autoid ,B.irowno  ,B.IQUANTITY ,B.INUM,B.cInvCode ,B.iCost ,B.irejectautoid 
                             FROM PU_ArrivalVouch A
                             INNER JOIN PU_ArrivalVouchs B ON A.ID=B.ID
                             INNER JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE
                             INNER JOIN VENDOR D ON A.CVENCODE=D.CVENCODE WHERE 1=1 and a.iBillType=2 and b.IQUANTITY<0 ";
                    // Each filter is appended only when its input has a value. RJTCode is matched
                    // against the bill number column cCode.
                    if (!string.IsNullOrWhiteSpace(bill.RJTCode))
                    {
                        sql += " and a.cCode=@RJTCode";
                    }
                    // A DateTime always formats to non-empty text, so the time filter is appended
                    // on every call.
                    if (!string.IsNullOrWhiteSpace(bill.MTime.ToString()))
                    {
                        // The ISNULL chain takes the first non-null value among close date, audit
                        // time, modify time and make time. The bill qualifies when that value is
                        // at or after MTime. For example, with no close date and an audit time of
                        // 10:00, 10:00 is compared with MTime.
                        sql += " and ISNULL(A.dclosedate,ISNULL(A.caudittime ,ISNULL(A.cAuditTime, ISNULL(A.cModifyTime, A.cMakeTime))))>=@MTime";
                    }
                    // The condition tests bill.User, but the value bound to @User is the resolved
                    // user.UserName.
                    if (!string.IsNullOrWhiteSpace(bill.User))
                    {
                        sql += " and a.CMAKER=@User";
                    }
                    // All three parameters are added even when the matching filter was not
                    // appended. SqlClient accepts parameters that the text never references, and
                    // null values are sent as DBNull.
                    sqlcmd.Parameters.Clear();
                    sqlcmd.Parameters.Add(new SqlParameter("@RJTCode", (object)bill.RJTCode ?? DBNull.Value));
                    sqlcmd.Parameters.Add(new SqlParameter("@MTime", bill.MTime));
                    sqlcmd.Parameters.Add(new SqlParameter("@User", (object)user.UserName ?? DBNull.Value));
                    // SQlReturnData receives the command, so the query runs with its parameters on
                    // the open transaction.
                    dt = DBHelper.SQlReturnData(sql, sqlcmd);
                    sqlcmd.Parameters.Clear();

                    // If any single bill finds no rows, the whole call fails with an error that
                    // names that bill's RJTCode.
                    if (dt.Rows.Count <= 0 || dt == null)
                    {
                        throw new Exception("拒收单单：" + bill.RJTCode + "，无信息！");
                    }
                    // The first bill's table becomes the accumulator and later tables are merged
                    // into it. The JSON is therefore one flat row set covering every bill.
                    if (dtall == null)
                    { dtall = dt; }
                    else
                    {
                        dtall.Merge(dt);
                    }

                    sqlcmd.CommandType = CommandType.Text;
                    sqlcmd.Parameters.Clear();
                    // Commits the read-only transaction before the finally block closes the
                    // connection.
                    sqlcmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back if a transaction is attached. It then rethrows only the message
                    // text, so the stack trace and the inner exception are not carried to the
                    // caller.
                    if (sqlcmd.Transaction != null)
                    {
                        sqlcmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Runs on success and on failure, so each bill's connection is closed and
                    // disposed before the next one opens.
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }

            }
           // Json.NET serializes the DataTable as an array of row objects keyed by the column
           // names of the SELECT.
           return JsonConvert.SerializeObject(dtall);
        }
        //采购拒收单录入

        public string CreatePUArrive(List<ICSPUArrivalVouch> Bills)
        {
            // Table 0 collects the new heads and Table 1 their details across all work points.
            // Failure rows for sites that failed are added to the same two tables.
            DataSet ds = null;
            // Holds the new head ID as a quoted list for the read-back IN (...) clause, for
            // example "'1001',". It is reset for each bill, so it holds one ID at a time.
            string sql = "";
            // The number of detail rows in the bill. GetAllCode receives it as text, and one child
            // ID is used per row.
            int iOld = 0;
            SqlConnection conn = new SqlConnection();
            SqlCommand sqlcmd = new SqlCommand();

            if (Bills.Count <= 0)
            { throw new Exception("传送数据为空！"); }
            // The flag becomes true when any detail of any bill has a positive Quantity. If every
            // quantity is zero or negative, nothing is inserted at any site and ds stays null when
            // it reaches JSON.DataSetToJson.
            bool isref = false;

            // The input is logged before any database work, so it is recorded even when the call
            // fails.
            LogInfo(Bills);
            foreach (ICSPUArrivalVouch bill in Bills)
            {
                foreach (var item in bill.Vouchs)
                {
                    if (item.Quantity > 0)
                    {
                        isref = true;
                    }
                }
            }

            // Bills are grouped by their distinct work points. Each group gets its own connection
            // and transaction, and a failure at one site does not undo sites that already
            // committed.
            List<string> workspace = Bills.Select(t => t.WorkPoint).Distinct().ToList();
            // Synthetic IDs for failure rows count down from int.MaxValue. The first failed bill
            // gets int.MaxValue and the next gets int.MaxValue - 1, so every failed bill keeps a
            // distinct IDs key.
            int idMax = int.MaxValue;

            foreach (string WorkPoint in workspace)
            {
                // Records the row counts of both tables before this site adds anything. The catch
                // block trims back to these counts, which removes any partial results of a site
                // that failed. While ds is null, both counts are 0.
                int headCount = ds == null ? 0 : ds.Tables[0].Rows.Count;
                int detailCount = ds == null ? 0 : ds.Tables[1].Rows.Count;
                // Only this site's bills are inserted on this connection.
                var bb = Bills.Where(a => a.WorkPoint == WorkPoint).ToList(); // 拆分站点的单据集合
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();
                    sqlcmd = new SqlCommand();
                    sqlcmd.Transaction = trans;
                    sqlcmd.Connection = conn;

                    // The flag was computed across every bill, so a site runs its inserts whenever
                    // any bill anywhere has a positive quantity.
                    if (isref)
                    {

                        string ref_sql = "";

                        // Runs only for the first site. The top 0 queries return no rows, but they
                        // create both tables with the same column names as the read-back query,
                        // including IsSuccess and Message. Failure rows can therefore be added
                        // even if the very first bill fails.
                        if (ds == null)
                        {
                            ref_sql = @"select top 0 a.ID as ID,a.ID as IDs,a.cCode as RJTCode,a.cVenCode VenCode,d.cVenName VenName,a.cDepCode DepCode,c.cDepName DepName
                            ,b.carrivalcode as DNCode ,a.cMaker as CreateUser ,a.cMakeTime as CreateDateTime
                            ,a.cverifier as Checker ,a.caudittime as CheckDateTime ,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                            from PU_ArrivalVouch a 
                            left join PU_ArrivalVouchs b on a.ID=b.ID
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Vendor d on a.cVenCode=d.cVenCode
                            WHERE A.ID = '0'

                            select top 0 a.ID as IDs, b.AutoID as DetailID,b.ivouchrowno as Sequence  ,b.cInvCode as InvCode ,
                            b.iQuantity as Quantity ,b.iNum as Amount,a.cexch_name Currency,iOriCost UnitPrice,b.iCorId as DNDetailID 
                            ,isnull(b.cItemCode,'') ProjectCode,
                            isnull(b.cbatch,'') cBatch,
                            '' version ,'' brand,
                            isnull(b.cFree1,'') as cFree1,
                            isnull(b.cFree2,'') as cFree2,
                            isnull(b.cFree3,'') as cFree3,
                            isnull(b.cFree4,'') as cFree4,
                            isnull(b.cFree5,'') as cFree5,
                            isnull(b.cFree6,'') as cFree6,
                            isnull(b.cFree7,'') as cFree7,
                            isnull(b.cFree8,'') as cFree8,
                            isnull(b.cFree9,'') as cFree9,
                            isnull(b.cFree10,'') as cFree10,cDefine33 as LogIds
                            from PU_ArrivalVouch a 
                             left join PU_ArrivalVouchs b on a.ID=b.ID
                             WHERE A.ID = '0'";

                            ds = DBHelper.SQlReturnDataSet(ref_sql, sqlcmd);
                        }

                        foreach (ICSPUArrivalVouch imp in bb)
                        {
                            sql = "";
                            // Gives the number of child IDs GetAllCode is asked for. It must match
                            // the number of detail rows, because iChildId is decremented once per
                            // row.
                            iOld = imp.Vouchs.Count();
                            // Takes the second '_'-separated part of the work point, so "X_DB01"
                            // gives "DB01". A work point without '_' throws
                            // IndexOutOfRangeException, which fails this whole site.
                            string ERPDB = imp.WorkPoint.Split('_')[1];
                            VouchKey key = new VouchKey();
                            string[] arrstr = CRNALL.Split('~');
                            string vt = arrstr[0];
                            string vtt = arrstr[1];
                            string vttt = arrstr[2];
                            // The voucher type code from the second setting part. It feeds both
                            // GetAllRDCode and GetDefaultTemplate.
                            string vouch = DBHelper.GetCardNumber(vtt, sqlcmd); // 单据类型编码
                            // The dictionary must contain "iFatherId" and "iChildId" or the
                            // indexer throws. iFatherId becomes the new head ID. Detail rows take
                            // iChildId, then iChildId - 1 and so on, so three rows starting at 500
                            // get Autoid 500, 499 and 498.
                            Dictionary<string, int> dictionary = DBHelper.GetAllCode(ERPDB, vttt, iOld.ToString(), imp.WorkPoint, sqlcmd);
                            int iFatherId = Convert.ToInt32(dictionary["iFatherId"].ToString());
                            int iChildId = Convert.ToInt32(dictionary["iChildId"].ToString());

                            // The current time is passed to GetAllRDCode as text, formatted with
                            // the thread's culture.
                            DateTime datetime = DateTime.Now;
                            // The returned string is bound to @cCode, the number of the new head.
                            string Department = DBHelper.GetAllRDCode(vouch, datetime.ToString(), "admin", "", imp.WorkPoint, sqlcmd);
                            // Bound to @iVTid as the template of the new head.
                            string vtid = DBHelper.GetDefaultTemplate(vouch, sqlcmd);
                            LANTAVIAUserInfo user = new LANTAVIAUserInfo();
                            user = DBHelper.GetPersonInfo(imp.User, sqlcmd);

                            //表头
                            ref_sql = @"INSERT INTO PU_ArrivalVouch
(iVTid, ID, cCode, cPTCode, dDate, cVenCode, cDepCode, cPersonCode, cPayCode, cexch_name, iExchRate, iTaxRate,  cMemo, cBusType, cMaker, bNegative,
iDiscountTaxType, iBillType, cMakeTime, cAuditDate, caudittime, cverifier, iverifystateex, IsWfControlled, iflowid, iPrintCount, cpocode)
SELECT @iVTid, @ID, @cCode, cPTCode, CONVERT(NVARCHAR(10), GETDATE(), 23), cVenCode, cDepCode, cPersonCode, cPayCode, cexch_name, iExchRate, iTaxRate, cMemo, '普通采购', @User, 1,
iDiscountTaxType, 2, GETDATE(), CONVERT(NVARCHAR(10), GETDATE(), 23), GETDATE(), @User, 2, 0, 0, iPrintCount, null
FROM PU_ArrivalVouch WHERE 1=1 AND cCode = @headID ";

                            // The header INSERT ... SELECT copies vendor, department, person,
                            // payment terms, currency, rate and memo from the arrival bill whose
                            // cCode equals imp.DNCode. The new head is stored as negative
                            // (bNegative 1), iBillType 2, and already audited by the same user
                            // with iverifystateex 2. If no bill carries that code, zero rows are
                            // inserted and the check below throws.
                            sqlcmd.Parameters.Clear();
                            sqlcmd.Parameters.Add(new SqlParameter("@iVTid", vtid));
                            sqlcmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                            sqlcmd.Parameters.Add(new SqlParameter("@cCode", Department));
                            sqlcmd.Parameters.Add(new SqlParameter("@User", user.UserName));
                            sqlcmd.Parameters.Add(new SqlParameter("@headID", imp.DNCode));

                            sqlcmd.CommandText = ref_sql;
                            try
                            {
                                // A zero row count throws. The inner catch wraps the error with
                                // the bill ID and the full SQL text and rethrows, and the outer
                                // catch then rolls back the site.
                                if (sqlcmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成采购拒收单表头失败，受影响行数<=0；");
                                    throw new Exception("生成采购拒收单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("生成采购拒收单表头失败！到货单ID：" + imp.ID + "；异常：" + ex.Message + "；SQL：\r\n" + ref_sql, ex);
                                throw new Exception("生成采购拒收单表头失败！到货单ID：" + imp.ID + "；异常：" + ex.Message + "；SQL：\r\n" + ref_sql, ex);
                            }

                            // Seeds the ID list for the read-back query. Only this bill's head is
                            // listed, because sql was cleared at the top of the loop.
                            sql = "'" + iFatherId.ToString() + "',";
                            foreach (ICSPUArrivalVouchs item in imp.Vouchs)
                            {
                                // Over-rejection check: the stored refused quantity plus this
                                // request must not exceed the arrived quantity of the row. With
                                // iQuantity 10 and fRefuseQuantity 4, a request of 7 gives 11 > 10
                                // and throws, while a request of 6 passes. When the row is not
                                // found, the check is skipped.
                                ref_sql = @"SELECT iQuantity,isnull(fRefuseQuantity,0) fRefuseQuantity from PU_ArrivalVouchs a where a.Autoid=@DNDetailID  ";
                                sqlcmd.Parameters.Clear();
                                sqlcmd.Parameters.Add(new SqlParameter("@DNDetailID", (object)item.DNDetailID ?? DBNull.Value));
                                DataTable dtrDt = DBHelper.SQlReturnData(ref_sql, sqlcmd);
                                sqlcmd.Parameters.Clear();
                                if (dtrDt != null && dtrDt.Rows.Count > 0)
                                    if ((Convert.ToDecimal(dtrDt.Rows[0][1].ToString()) + item.Quantity) > Convert.ToDecimal(dtrDt.Rows[0][0].ToString()))
                                    {
                                        throw new Exception("本次数量拒收数量超过当前到货行：" + item.DNDetailID + "数量！");
                                    }
                                // The warehouse code is bound to @cWhCode. It stays empty unless
                                // the IsMrp branch finds a default warehouse.
                                string unit = "";

                                // Runs on the same transaction before the row is inserted, so any
                                // exception it throws rolls back the whole site.
                                DBHelper.ISCFREE(
                                        item.cFree1,
                                        item.cFree2,
                                        item.cFree3,
                                        item.cFree4,
                                        item.cFree5,
                                        item.cFree6,
                                        item.cFree7,
                                        item.cFree8,
                                        item.cFree9,
                                        item.cFree10,
                                        sqlcmd);
                                // MRP mode needs a warehouse for the detail row and for the
                                // current-stock update, so both are handled only inside this
                                // branch.
                                if (IsMrp == "1")
                                {
                                    unit = "";
                                    string defstring = "SELECT cDefWareHouse FROM Inventory WHERE cInvCode = @cInvCode ";
                                    sqlcmd.Parameters.Clear();
                                    sqlcmd.Parameters.Add(new SqlParameter("@cInvCode", (object)item.InvCode ?? DBNull.Value));
                                    DataTable defdt = DBHelper.SQlReturnData(defstring, sqlcmd);
                                    sqlcmd.Parameters.Clear();
                                    // An item missing from Inventory throws and fails the site.
                                    if (defdt != null && defdt.Rows.Count > 0)
                                    {
                                        unit = defdt.Rows[0]["cDefWareHouse"].ToString();
                                    }
                                    else
                                    {
                                        log.Error("存货档案未维护默认仓库不存在");
                                        throw new Exception("存货档案未维护默认仓库不存在");
                                    }
                                    if (unit != "")
                                    {
                                        // Prices come from the order line reached through iPOsID.
                                        // iOriSum = round(taxprice × qty, 2), iOriMoney =
                                        // round(taxprice × qty / (1 + rate/100), 2), and
                                        // iOriTaxPrice is their difference. The local-currency
                                        // columns multiply by nflat. For taxprice 11.3, rate 13
                                        // and qty -2: sum -22.60, money -20.00, tax -2.60.
                                        // PO_Pomain is inner-joined, so a source row without an
                                        // order line inserts nothing. The procedure then runs for
                                        // the new head.
                                        ref_sql = @"INSERT INTO PU_ArrivalVouchs
(cWhCode,Autoid, ID, cInvCode, iQuantity, iOriCost, iOriTaxCost, iOriMoney, iOriTaxPrice, iOriSum, iCost, iMoney, iTaxPrice, iSum, iTaxRate,
iPOsID, fValidInQuan, fRealQuantity, fValidQuantity, fRetQuantity, fInValidInQuan, bGsp, fValidNum, fValidInNum, fRealNum, bTaxCost,
SoType, fInvalidInNum, iinvexchrate, cordercode, RejectSource, iExpiratDateCalcu, iordertype, ivouchrowno, bgift,
cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10,cItemCode,
cBatch,cDefine33, cDefine37, fKPQuantity, finValidQuantity, fRefuseQuantity, iProductType,bexigency,inum,iCorId,carrivalcode )
SELECT @cWhCode,@Autoid, @ID1, @cInvCode, @iQuantity,pd.iUnitPrice,pd.iTaxPrice,round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2),
round(pd.iTaxPrice*@iQuantity,2)-round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2),round(pd.iTaxPrice*@iQuantity,2),round((pd.iTaxPrice/(1+pd.iPerTaxRate/100)*b.nflat),2),
round(round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2)*b.nflat,2),
round((round(pd.iTaxPrice*@iQuantity,2)-round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2))*b.nflat,2),round(round(pd.iTaxPrice*@iQuantity,2)*b.nflat,2),pd.iPerTaxRate,
pd.ID, 0, @iQuantity, @iQuantity, 0, 0, 0, null, null, null, 1,
0, null, 0, b.cPOID, 0, 0, 0, @ivouchrowno, 0,
@cFree1, @cFree2, @cFree3, @cFree4, @cFree5, @cFree6, @cFree7, @cFree8, @cFree9, @cFree10,@cItemCode,
@Batch,@cDefine33, @cDefine37, null, null, null, null, null,0,a.Autoid,c.cCode
FROM dbo.PU_ArrivalVouchs a LEFT JOIN dbo.PO_Podetails pd ON a.iPOsID= pd.ID
  INNER JOIN dbo.PO_Pomain b ON pd.POID=b.POID
  INNER JOIN dbo.PU_ArrivalVouch c ON a.ID=c.ID where a.Autoid=@DNDetailID  
EXEC LANTAVIAProcedureUpdatePricePOToPUArrivalVouchs @ID= @ID1
                                    ";
                                        //开启当前库存   是否开启当前库存 这个存储过程，或者关闭
                                        key.cBustypeUN = "普通采购";
                                        // The VouchKey tells UpdateCurrentStockCCGC the business
                                        // type, the voucher type "01" and the table name it is
                                        // given.
                                        key.cVouchTypeUN = "01";
                                        key.TableName = "IA_ST_UnAccountVouch01";
                                        // The stock update runs before the detail insert, inside
                                        // the same transaction. It gets the negated quantity, the
                                        // negated Amount only when iscurrinum is "1", and the head
                                        // and child IDs of this row, so a failure in either step
                                        // rolls both back.
                                        DBHelper.UpdateCurrentStockCCGC(
                                              sqlcmd,
                                              item.InvCode, unit, item.BatchCode
                                             , 0, 0,
                                              item.cFree1, item.cFree2,
                                              item.cFree3, item.cFree4,
                                              item.cFree5, item.cFree6,
                                              item.cFree7, item.cFree8,
                                              item.cFree9, item.cFree10,
                                              "", key, "", "", "", "", 0, 0, -item.Quantity, iscurrinum == "1" ? -item.Amount : 0, 0, 0, 0, 0, iFatherId, iChildId);
                                    }
                                }
                                else
                                {
                                    // The non-MRP insert matches the MRP one except that it does
                                    // not write cWhCode.
                                    ref_sql = @"INSERT INTO PU_ArrivalVouchs
(Autoid, ID, cInvCode, iQuantity, iOriCost, iOriTaxCost, iOriMoney, iOriTaxPrice, iOriSum, iCost, iMoney, iTaxPrice, iSum, iTaxRate,
iPOsID, fValidInQuan, fRealQuantity, fValidQuantity, fRetQuantity, fInValidInQuan, bGsp, fValidNum, fValidInNum, fRealNum, bTaxCost,
SoType, fInvalidInNum, iinvexchrate, cordercode, RejectSource, iExpiratDateCalcu, iordertype, ivouchrowno, bgift,
cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10,cItemCode,
cBatch,cDefine33, cDefine37, fKPQuantity, finValidQuantity, fRefuseQuantity, iProductType,bexigency,inum,iCorId,carrivalcode )
SELECT @Autoid, @ID1, @cInvCode, @iQuantity,pd.iUnitPrice,pd.iTaxPrice,round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2),
round(pd.iTaxPrice*@iQuantity,2)-round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2),round(pd.iTaxPrice*@iQuantity,2),round((pd.iTaxPrice/(1+pd.iPerTaxRate/100)*b.nflat),2),
round(round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2)*b.nflat,2),
round((round(pd.iTaxPrice*@iQuantity,2)-round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2))*b.nflat,2),round(round(pd.iTaxPrice*@iQuantity,2)*b.nflat,2),pd.iPerTaxRate,
pd.ID, 0, @iQuantity, @iQuantity, 0, 0, 0, null, null, null, 1,
0, null, 0, b.cPOID, 0, 0, 0, @ivouchrowno, 0,
@cFree1, @cFree2, @cFree3, @cFree4, @cFree5, @cFree6, @cFree7, @cFree8, @cFree9, @cFree10,@cItemCode,
@Batch,@cDefine33, @cDefine37, null, null, null, null, null,0,a.Autoid,c.cCode
FROM dbo.PU_ArrivalVouchs a LEFT JOIN dbo.PO_Podetails pd ON a.iPOsID= pd.ID
  INNER JOIN dbo.PO_Pomain b ON pd.POID=b.POID
  INNER JOIN dbo.PU_ArrivalVouch c ON a.ID=c.ID where a.Autoid=@DNDetailID  
EXEC LANTAVIAProcedureUpdatePricePOToPUArrivalVouchs @ID= @ID1";
                                }
                                // The same parameter set serves both insert variants. The plain
                                // insert ignores @cWhCode, and SqlClient accepts the extra
                                // parameter.
                                sqlcmd.Parameters.Clear();
                                sqlcmd.Parameters.Add(new SqlParameter("@Autoid", iChildId));
                                sqlcmd.Parameters.Add(new SqlParameter("@ID1", iFatherId));
                                sqlcmd.Parameters.Add(new SqlParameter("@cInvCode", item.InvCode));
                                // The quantity is stored negated, so a rejection of 5 is written
                                // as -5. This is the sign Get filters for with IQUANTITY < 0.
                                sqlcmd.Parameters.Add(new SqlParameter("@iQuantity", -item.Quantity));
                                sqlcmd.Parameters.Add(new SqlParameter("@ivouchrowno", item.Sequence));
                                sqlcmd.Parameters.Add(new SqlParameter("@Batch", item.BatchCode));
                                sqlcmd.Parameters.Add(new SqlParameter("@cItemCode", item.ProjectCode));
                                // LogIds is stored in cDefine33 and returned as LogIds by the
                                // read-back query.
                                sqlcmd.Parameters.Add(new SqlParameter("@cDefine33", item.LogIds));
                                // Gives the last second of the current month. On 15 March at
                                // 14:20, Date gives 15 March 00:00, AddDays(1 - 15) gives 1 March,
                                // AddMonths(1) gives 1 April, and AddSeconds(-1) gives 31 March
                                // 23:59:59.
                                sqlcmd.Parameters.Add(new SqlParameter("@cDefine37", DateTime.Now.Date.AddDays(1 - (int)DateTime.Now.Day).AddMonths(1).AddSeconds(-1)));
                                sqlcmd.Parameters.Add(new SqlParameter("@cWhCode", unit));
                                sqlcmd.Parameters.Add(new SqlParameter("@DNDetailID", (object)item.DNDetailID ?? DBNull.Value));

                                // An empty string is stored as NULL instead of ''. The same rule
                                // repeats for cFree2 through cFree10.
                                if (item.cFree1 == "")
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree1", System.DBNull.Value));
                                }
                                else
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree1", item.cFree1));
                                }
                                if (item.cFree2 == "")
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree2", System.DBNull.Value));
                                }
                                else
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree2", item.cFree2));
                                }
                                if (item.cFree3 == "")
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree3", System.DBNull.Value));
                                }
                                else
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree3", item.cFree3));
                                }
                                if (item.cFree4 == "")
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree4", System.DBNull.Value));
                                }
                                else
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree4", item.cFree4));
                                }
                                if (item.cFree5 == "")
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree5", System.DBNull.Value));
                                }
                                else
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree5", item.cFree5));
                                }
                                if (item.cFree6 == "")
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree6", System.DBNull.Value));
                                }
                                else
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree6", item.cFree6));
                                }
                                if (item.cFree7 == "")
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree7", System.DBNull.Value));
                                }
                                else
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree7", item.cFree7));
                                }
                                if (item.cFree8 == "")
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree8", System.DBNull.Value));
                                }
                                else
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree8", item.cFree8));
                                }
                                if (item.cFree9 == "")
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree9", System.DBNull.Value));
                                }
                                else
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree9", item.cFree9));
                                }
                                if (item.cFree10 == "")
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree10", System.DBNull.Value));
                                }
                                else
                                {
                                    sqlcmd.Parameters.Add(new SqlParameter("@cFree10", item.cFree10));
                                }
                                sqlcmd.CommandText = ref_sql;
                                try
                                {
                                    // A zero row count, for example when the source arrival row is
                                    // not found, throws. It is wrapped with the bill ID and SQL
                                    // text the same way as the header failure.
                                    if (sqlcmd.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("生成采购拒收单表体失败，受影响行数<=0；");
                                        throw new Exception("生成采购拒收单表体失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Error("生成采购拒收单表体失败！采购到货单ID：" + imp.ID + "；异常：" + ex.Message + "；SQL：\r\n" + ref_sql, ex);
                                    throw new Exception("生成采购拒收单表体失败！采购到货单ID：" + imp.ID + "；异常：" + ex.Message + "；SQL：\r\n" + ref_sql, ex);
                                }
                                // Adds the rejected quantity to the order line's fPoRefuseQuantity
                                // and to the arrival row's fRefuseQuantity, and subtracts it from
                                // iArrQTY. Rejecting 3 on a line with iArrQTY 10 leaves 7. The
                                // quantity is formatted into the text, while @DNDetailID still
                                // comes from the insert's parameters, which are not cleared before
                                // this statement.
                                ref_sql = string.Format(@"update pd set pd.fPoRefuseQuantity = isnull(pd.fPoRefuseQuantity,0)+{0},pd.iArrQTY=isnull(pd.iArrQTY,0)-{0}
  from dbo.PU_ArrivalVouchs a LEFT JOIN dbo.PO_Podetails pd ON a.iPOsID= pd.ID
  INNER JOIN dbo.PO_Pomain b ON pd.POID=b.POID
  INNER JOIN dbo.PU_ArrivalVouch c ON a.ID=c.ID where a.Autoid=@DNDetailID update a set a.fRefuseQuantity = isnull(a.fRefuseQuantity,0)+{0} from PU_ArrivalVouchs a INNER JOIN dbo.PU_ArrivalVouch c ON a.ID=c.ID where a.Autoid=@DNDetailID", item.Quantity);


                                sqlcmd.CommandText = ref_sql;
                                // The affected row count of these updates is not checked.
                                sqlcmd.ExecuteNonQuery();
                                // Moves to the next reserved child ID so the next detail row gets
                                // a distinct Autoid.
                                iChildId = iChildId - 1;
                            }



                            // Reads back only audited heads among the listed IDs. DISTINCT is
                            // needed because the left join to the details repeats a head once per
                            // detail row. Each head row reports IsSuccess true and an empty
                            // Message, which fills the same columns the failure rows use.
                            ref_sql = @"select DISTINCT a.ID as ID,a.ID as IDs,a.cCode as RJTCode,a.cVenCode VenCode,d.cVenName VenName,a.cDepCode DepCode,c.cDepName DepName
                            ,b.carrivalcode as DNCode ,a.cMaker as CreateUser ,a.cMakeTime as CreateDateTime
                            ,a.cverifier as Checker ,a.caudittime as CheckDateTime ,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                              from PU_ArrivalVouch a 
                            left join PU_ArrivalVouchs b on a.ID=b.ID
                              left join Department c on a.cDepCode=c.cDepCode
                            left join Vendor d on a.cVenCode=d.cVenCode
                            WHERE A.cverifier IS NOT NULL AND A.ID in({0})

                          select DISTINCT a.ID as IDs, b.AutoID as DetailID,b.ivouchrowno as Sequence  ,b.cInvCode as InvCode ,
                            b.iQuantity as Quantity ,b.iNum as Amount,a.cexch_name Currency,iOriCost UnitPrice,b.iCorId as DNDetailID 
,isnull(b.cItemCode,'') ProjectCode,
isnull(b.cbatch,'') cBatch,
'' version ,'' brand,
isnull(b.cFree1,'') as cFree1,
isnull(b.cFree2,'') as cFree2,
isnull(b.cFree3,'') as cFree3,
isnull(b.cFree4,'') as cFree4,
isnull(b.cFree5,'') as cFree5,
isnull(b.cFree6,'') as cFree6,
isnull(b.cFree7,'') as cFree7,
isnull(b.cFree8,'') as cFree8,
isnull(b.cFree9,'') as cFree9,
isnull(b.cFree10,'') as cFree10,cDefine33 as LogIds
                            from PU_ArrivalVouch a 
                             left join PU_ArrivalVouchs b on a.ID=b.ID
                             WHERE A.cverifier IS NOT NULL AND A.ID in({0}) ";

                            // Replaces {0} with the list minus its trailing comma, so "'1001',"
                            // becomes IN('1001').
                            ref_sql = string.Format(ref_sql, sql.TrimEnd(','));
                            if (ds != null)
                            {
                                // Every site after the first merges into the same tables, so the
                                // final result covers the bills of all sites.
                                ds.Merge(DBHelper.SQlReturnDataSet(ref_sql, sqlcmd));
                            }
                            else
                            {
                                ds = DBHelper.SQlReturnDataSet(ref_sql, sqlcmd);
                            }

                            // Clears the parameters so the next bill starts with an empty set.
                            sqlcmd.CommandType = CommandType.Text;
                            sqlcmd.Parameters.Clear();

                        }
                    }
                    // Commits every bill of this site together. Their rows are already in ds, so a
                    // later failing site does not remove them.
                    sqlcmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back the failed site. This also undoes bills of the site that had been
                    // inserted before the failing one.
                    if (sqlcmd.Transaction != null)
                    {
                        sqlcmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // With no DataSet yet, there is nowhere to record failure rows, so the call
                    // fails outright. Sites committed before this one stay committed.
                    if (ds == null)
                        throw new Exception(ex.Message);
                    // 批量失败信息
                    while (ds.Tables[0].Rows.Count > headCount) ds.Tables[0].Rows.RemoveAt(headCount);
                    while (ds.Tables[1].Rows.Count > detailCount) ds.Tables[1].Rows.RemoveAt(detailCount);
                    // Every bill of the failed site gets a head row with a synthetic ID, IsSuccess
                    // false and the exception message. Each of its details gets a row with the
                    // same IDs plus LogIds, DNDetailID and Sequence, which lets the result be
                    // matched back to the request.
                    bb.ForEach(a =>
                    {
                        int id = idMax--;
                        DataRow dr0 = ds.Tables[0].NewRow(); dr0["IDs"] = id; dr0["IsSuccess"] = false; dr0["Message"] = ex.Message; ds.Tables[0].Rows.Add(dr0);
                        a.Vouchs.ForEach(d => { DataRow dr1 = ds.Tables[1].NewRow(); dr1["IDs"] = id; dr1["LogIds"] = d.LogIds; dr1["DNDetailID"] = d.DNDetailID; dr1["Sequence"] = d.Sequence; ds.Tables[1].Rows.Add(dr1); });
                    });
                    // Moves on to the next site after the finally block has closed this site's
                    // connection.
                    continue;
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
            // Both tables are handed over with "details" and "IDs", the key column both tables
            // carry, including the synthetic IDs of failure rows.
            return JSON.DataSetToJson(ds, "details", "IDs");
        }
        public string CreateWPUArrive(List<ICSOPUArrivalVouch> Bills)
        {
            // Collects the read-back heads and details as in CreatePUArrive. This method adds no
            // failure rows, because any failure ends the call.
            DataSet ds = null;
            string sql = "";
            int iOld = 0;
            SqlConnection conn = new SqlConnection();
            SqlCommand sqlcmd = new SqlCommand();

            if (Bills.Count <= 0)
            { throw new Exception("传送数据为空！"); }
            // The flag is set inside the site loop while scanning every bill. Once any positive
            // quantity is seen, it stays true for the remaining sites.
            bool isref = false;
            LogInfo(Bills);
            // One connection and transaction per distinct work point. A failing site rethrows,
            // while sites committed before it stay committed.
            List<string> workspace = Bills.Select(t => t.WorkPoint).Distinct().ToList();
            foreach (string WorkPoint in workspace)
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();
                    sqlcmd = new SqlCommand();
                    sqlcmd.Transaction = trans;
                    sqlcmd.Connection = conn;
                    foreach (ICSOPUArrivalVouch bill in Bills)
                    {

                        foreach (var item in bill.Vouchs)
                        {
                            if (item.Quantity > 0)
                            {
                                isref = true;
                            }
                        }
                    }
                    if (isref)
                    {
                        // Processes only the bills of this site, in list order.
                        foreach (ICSOPUArrivalVouch imp in Bills.Where(t => t.WorkPoint == WorkPoint))
                        {
                            sql = "";
                            if (WorkPoint == imp.WorkPoint)
                            {
                                LANTAVIAUserInfo user = new LANTAVIAUserInfo();
                                user = DBHelper.GetPersonInfo(imp.User, sqlcmd);

                                // As in the purchase path, the second '_' part of the work point
                                // goes to GetAllCode, and a work point without '_' fails the site.
                                string ERPDB = imp.WorkPoint.Split('_')[1];
                                string str = "";
                                VouchKey key = new VouchKey();
                                string[] arrstr = CRNALL.Split('~');
                                string vt = arrstr[0];
                                string vtt = arrstr[1];
                                string vttt = arrstr[2];
                                iOld = imp.Vouchs.Count();
                                string vouch = DBHelper.GetCardNumber(vtt, sqlcmd); // 单据类型编码
                                // Head and child IDs are reserved as in the purchase path. Detail
                                // rows count Autoid down from iChildId.
                                Dictionary<string, int> dictionary = DBHelper.GetAllCode(ERPDB, vttt, iOld.ToString(), imp.WorkPoint, sqlcmd);
                                int iFatherId = Convert.ToInt32(dictionary["iFatherId"].ToString());
                                int iChildId = Convert.ToInt32(dictionary["iChildId"].ToString());
                                DateTime datetime = DateTime.Now;
                                string Department = DBHelper.GetAllRDCode(vouch, datetime.ToString(), "admin", "", imp.WorkPoint, sqlcmd);
                                string vtid = DBHelper.GetDefaultTemplate(vouch, sqlcmd);
                                //表头
                                str = @"INSERT INTO PU_ArrivalVouch
(iVTid, ID, cCode, cPTCode, dDate, cVenCode, cDepCode, cPersonCode, cPayCode, cexch_name, iExchRate, iTaxRate,  cMemo, cBusType, cMaker, bNegative,
iDiscountTaxType, iBillType, cMakeTime, cAuditDate, caudittime, cverifier, iverifystateex, IsWfControlled, iflowid, iPrintCount, cpocode)
SELECT @iVTid, @ID, @cCode, cPTCode, CONVERT(NVARCHAR(10), GETDATE(), 23), cVenCode, cDepCode, cPersonCode, cPayCode, cexch_name, iExchRate, iTaxRate, cMemo, '委外加工', @User, 1,
iDiscountTaxType, 2, GETDATE(), CONVERT(NVARCHAR(10), GETDATE(), 23), GETDATE(), @User, 2, 0, 0, iPrintCount, null
FROM PU_ArrivalVouch WHERE 1=1 AND cCode = @headID ";
                                // The header is copied from the arrival bill whose cCode equals
                                // imp.ODNCode, with the outsourcing business type literal.
                                // Otherwise the columns match the purchase header.
                                sqlcmd.Parameters.Clear();
                                sqlcmd.Parameters.Add(new SqlParameter("@iVTid", vtid));
                                sqlcmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                                sqlcmd.Parameters.Add(new SqlParameter("@cCode", Department));
                                sqlcmd.Parameters.Add(new SqlParameter("@User", user.UserName));
                                sqlcmd.Parameters.Add(new SqlParameter("@headID", imp.ODNCode));

                                sqlcmd.CommandText = str;
                                try
                                {
                                    // A zero row count, for example an unknown ODNCode, throws. It
                                    // is wrapped with the arrival code and SQL text and rolls back
                                    // the site.
                                    if (sqlcmd.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("生成委外拒收单表头失败，受影响行数<=0；");
                                        throw new Exception("生成委外拒收单表头失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Error("生成委外拒收单表头失败！到货单：" + imp.ODNCode + "；异常：" + ex.Message + "；SQL：\r\n" + str, ex);
                                    throw new Exception("生成委外拒收单表头失败！到货单：" + imp.ODNCode + "；异常：" + ex.Message + "；SQL：\r\n" + str, ex);
                                }
                                sql = "'" + iFatherId.ToString() + "',";
                                foreach (ICSOPUArrivalVouchs item in imp.Vouchs)
                                {

                                    // Runs on the site transaction before the insert, so anything
                                    // it throws rolls back the site. Unlike the purchase path, no
                                    // check compares the refused quantity with the arrived
                                    // quantity first.
                                    DBHelper.ISCFREE(
                                       item.cFree1,
                                       item.cFree2,
                                       item.cFree3,
                                       item.cFree4,
                                       item.cFree5,
                                       item.cFree6,
                                       item.cFree7,
                                       item.cFree8,
                                       item.cFree9,
                                       item.cFree10,
                                       sqlcmd);


                                    // Prices are computed with the same rounding formulas as the
                                    // purchase insert, but from the outsourcing order line reached
                                    // through iPOsID = MODetailsID. All joins are left joins, so a
                                    // row without an order line is still inserted with null
                                    // prices. TOP 1 caps the insert at one row, and cDefine33 is
                                    // not written. The outsourcing price procedure then runs for
                                    // the new head.
                                    str = @"INSERT INTO PU_ArrivalVouchs
(Autoid, ID, cInvCode, iQuantity, iOriCost, iOriTaxCost, iOriMoney, iOriTaxPrice, iOriSum, iCost, iMoney, iTaxPrice, iSum, iTaxRate,
iPOsID, fValidInQuan, fRealQuantity, fValidQuantity, fRetQuantity, fInValidInQuan, bGsp, fValidNum, fValidInNum, fRealNum, bTaxCost,
SoType, fInvalidInNum, iinvexchrate, cordercode, RejectSource, iExpiratDateCalcu, iordertype, ivouchrowno, bgift,
cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10,cItemCode,
cBatch, cDefine37, fKPQuantity, finValidQuantity, fRefuseQuantity, iProductType,bexigency,inum,iCorId,carrivalcode )
SELECT top 1 @Autoid, @ID1, @cInvCode, @iQuantity,pd.iUnitPrice,pd.iTaxPrice,round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2),
round(pd.iTaxPrice*@iQuantity,2)-round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2),round(pd.iTaxPrice*@iQuantity,2),round((pd.iTaxPrice/(1+pd.iPerTaxRate/100)*b.nflat),2),
round(round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2)*b.nflat,2),
round((round(pd.iTaxPrice*@iQuantity,2)-round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2))*b.nflat,2),round(round(pd.iTaxPrice*@iQuantity,2)*b.nflat,2),pd.iPerTaxRate,
pd.MODetailsID, 0, @iQuantity, @iQuantity, 0, 0, 0, null, null, null, 1,
0, null, 0, b.ccode, 0, 0, 0, @ivouchrowno, 0,
@cFree1, @cFree2, @cFree3, @cFree4, @cFree5, @cFree6, @cFree7, @cFree8, @cFree9, @cFree10,@cItemCode,
@Batch, @cDefine37, null, null, null, null, null,0,a.Autoid,c.cCode
from dbo.PU_ArrivalVouchs a 
LEFT JOIN dbo.OM_MODetails pd ON a.iPOsID = pd.MODetailsID
left JOIN dbo.OM_MOMain b ON pd.MOID = b.MOID
 left  JOIN dbo.PU_ArrivalVouch c ON a.ID=c.ID where a.Autoid=@ODNDetailID
EXEC LANTAVIAProcedureUpdatePriceOMToPUArrivalVouchs @ID= @ID1
";
                                    sqlcmd.Parameters.Clear();
                                    sqlcmd.Parameters.Add(new SqlParameter("@Autoid", iChildId));
                                    sqlcmd.Parameters.Add(new SqlParameter("@ID1", iFatherId));
                                    sqlcmd.Parameters.Add(new SqlParameter("@cInvCode", item.InvCode));
                                    // Stored negated, so the new row carries the same sign as the
                                    // purchase rejections.
                                    sqlcmd.Parameters.Add(new SqlParameter("@iQuantity", -item.Quantity));
                                    sqlcmd.Parameters.Add(new SqlParameter("@ivouchrowno", item.Sequence));
                                    sqlcmd.Parameters.Add(new SqlParameter("@Batch", item.BatchCode));
                                    sqlcmd.Parameters.Add(new SqlParameter("@cItemCode", item.ProjectCode));
                                    // The last second of the current month, computed the same way
                                    // as in CreatePUArrive.
                                    sqlcmd.Parameters.Add(new SqlParameter("@cDefine37", DateTime.Now.Date.AddDays(1 - (int)DateTime.Now.Day).AddMonths(1).AddSeconds(-1)));
                                    // The source arrival row ID. It selects the row copied by the
                                    // insert and the rows changed by the update below.
                                    sqlcmd.Parameters.Add(new SqlParameter("@ODNDetailID", (object)item.ODNDetailID ?? DBNull.Value));
                                    // Empty free items are stored as NULL. This repeats for cFree2
                                    // through cFree10.
                                    if (item.cFree1 == "")
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree1", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree1", item.cFree1));
                                    }
                                    if (item.cFree2 == "")
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree2", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree2", item.cFree2));
                                    }
                                    if (item.cFree3 == "")
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree3", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree3", item.cFree3));
                                    }
                                    if (item.cFree4 == "")
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree4", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree4", item.cFree4));
                                    }
                                    if (item.cFree5 == "")
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree5", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree5", item.cFree5));
                                    }
                                    if (item.cFree6 == "")
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree6", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree6", item.cFree6));
                                    }
                                    if (item.cFree7 == "")
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree7", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree7", item.cFree7));
                                    }
                                    if (item.cFree8 == "")
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree8", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree8", item.cFree8));
                                    }
                                    if (item.cFree9 == "")
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree9", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree9", item.cFree9));
                                    }
                                    if (item.cFree10 == "")
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree10", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        sqlcmd.Parameters.Add(new SqlParameter("@cFree10", item.cFree10));
                                    }
                                    sqlcmd.CommandText = str;
                                    try
                                    {
                                        // A zero row count, for example when the source row is not
                                        // found, throws with the arrival code and the SQL text.
                                        if (sqlcmd.ExecuteNonQuery() <= 0)
                                        {
                                            log.Error("生成委外拒收单表体失败，受影响行数<=0；");
                                            throw new Exception("生成委外拒收单表体失败，受影响行数<=0；");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Error("生成委外拒收单表体失败！委外到货单：" + imp.ODNCode + "；异常：" + ex.Message + "；SQL：\r\n" + str, ex);
                                        throw new Exception("生成委外拒收单表体失败！委外到货单：" + imp.ODNCode + "；异常：" + ex.Message + "；SQL：\r\n" + str, ex);
                                    }

                                    // The rejected quantity is removed from the arrived quantity of
                                    // the outsourcing order line reached through iPOsID and added
                                    // to the arrival row's refused total.
                                    sqlcmd.Parameters.Add(new SqlParameter("@Quantity", item.Quantity));
                                    // The insert's parameters are still attached, so @ODNDetailID
                                    // is available to both updates. Unlike the purchase path, the
                                    // quantity is bound as a parameter, and no order-level refused
                                    // total is raised.
                                    str = @"update pd set pd.iArrQTY=isnull(pd.iArrQTY,0)-@Quantity
  from dbo.PU_ArrivalVouchs a LEFT JOIN dbo.OM_MODetails pd ON a.iPOsID= pd.MODetailsID
  where a.Autoid=@ODNDetailID update a set a.fRefuseQuantity = isnull(a.fRefuseQuantity,0)+@Quantity from PU_ArrivalVouchs a where a.Autoid=@ODNDetailID ";


                                    sqlcmd.CommandText = str;
                                    // The row count is not checked, so updates that find no row
                                    // pass silently.
                                    sqlcmd.ExecuteNonQuery();
                                    // Next reserved child ID for the next detail row.
                                    iChildId = iChildId - 1;
                                }
                                // Reads back the audited new heads and their details. Unlike the
                                // purchase query, it has no IsSuccess, Message or LogIds columns.
                                str = @"select DISTINCT a.ID as ID,a.ID as IDs,a.cCode as RJTCode,a.cVenCode VenCode,d.cVenName VenName,a.cDepCode DepCode,c.cDepName DepName
                            ,b.carrivalcode as DNCode ,a.cMaker as CreateUser ,a.cMakeTime as CreateDateTime
                            ,a.cverifier as Checker ,a.caudittime as CheckDateTime 
                              from PU_ArrivalVouch a 
														left join PU_ArrivalVouchs b on a.ID=b.ID
                              left join Department c on a.cDepCode=c.cDepCode
														left join Vendor d on a.cVenCode=d.cVenCode
                             
														WHERE A.cverifier IS NOT NULL AND A.ID in({0})

                          select DISTINCT a.ID as IDs, b.AutoID as DetailID,b.ivouchrowno as Sequence  ,b.cInvCode as InvCode ,
                            b.iQuantity as Quantity ,b.iNum as Amount,a.cexch_name Currency,iOriCost UnitPrice,b.iCorId as DNDetailID 
,isnull(b.cItemCode,'') ProjectCode,
isnull(b.cbatch,'') cBatch,
'' version ,'' brand,
isnull(b.cFree1,'') as cFree1,
isnull(b.cFree2,'') as cFree2,
isnull(b.cFree3,'') as cFree3,
isnull(b.cFree4,'') as cFree4,
isnull(b.cFree5,'') as cFree5,
isnull(b.cFree6,'') as cFree6,
isnull(b.cFree7,'') as cFree7,
isnull(b.cFree8,'') as cFree8,
isnull(b.cFree9,'') as cFree9,
isnull(b.cFree10,'') as cFree10
                            from PU_ArrivalVouch a 
                             left join PU_ArrivalVouchs b on a.ID=b.ID
                             WHERE A.cverifier IS NOT NULL AND A.ID in({0}) ";

                                // Fills the IN list with this bill's head ID.
                                str = string.Format(str, sql.TrimEnd(','));
                                // With no pre-created empty tables here, the first bill's result
                                // creates ds and later results merge into it.
                                if (ds != null)
                                {
                                    ds.Merge(DBHelper.SQlReturnDataSet(str, sqlcmd));
                                }
                                else
                                {
                                    ds = DBHelper.SQlReturnDataSet(str, sqlcmd);
                                }
                                sqlcmd.CommandType = CommandType.Text;
                                sqlcmd.Parameters.Clear();
                            }
                        }
                    }
                    // Commits all bills of this site together after every insert and update has
                    // succeeded.
                    sqlcmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back this site and fails the whole call. Rows read back from sites
                    // committed earlier are not returned.
                    if (sqlcmd.Transaction != null)
                    {
                        sqlcmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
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
            // Serializes both tables, keyed by the IDs column, in the same way as CreatePUArrive.
            return JSON.DataSetToJson(ds, "details", "IDs"); ;
        }

        public string Approve(List<ICSPUArrivalVouch> infos)
        {
            List<ICSPUArrivalVouch> Vouchs = new List<ICSPUArrivalVouch>();
            // Not assigned again, so a successful run returns an empty string.
            string Returnstr = "";
            if (infos.Count <= 0)
            { throw new Exception("传送数据为空！"); }
            string str = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand sqlcmd = new SqlCommand();
            str = String.Empty;
            // Approvals are grouped per work point. Each site commits on its own, so a later
            // failing site leaves earlier approvals in place.
            List<string> workspace = infos.Select(t => t.WorkPoint).Distinct().ToList();
            foreach (string WorkPoint in workspace)
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();
                    sqlcmd = new SqlCommand();
                    sqlcmd.Transaction = trans;
                    sqlcmd.Connection = conn;
                    // Reassigned for each bill of the site. Each bill's approval is recorded under
                    // that bill's own resolved user name.
                    LANTAVIAUserInfo user = new LANTAVIAUserInfo();
                    foreach (ICSPUArrivalVouch bill in infos)
                    {
                        if (WorkPoint == bill.WorkPoint)
                        {
                            user = DBHelper.GetPersonInfo(bill.User, sqlcmd);
                            // Approval before 2000-01-01, including an unset MTime, fails the
                            // whole site.
                            if (bill.MTime < Convert.ToDateTime("2000-01-01"))
                            {
                                throw new Exception("请输入正确的操作时间：" + bill.MTime.ToString());
                            }
                            // As at creation, cAuditTime gets the full current time and cAuditDate
                            // the date only.
                            str = @"UPDATE PU_ArrivalVouch SET cVerifier =@User ,
                            cAuditTime=GETDATE(),cAuditDate=CONVERT(NVARCHAR(10), GETDATE(), 23) WHERE ID=@ID";
                            sqlcmd.Parameters.Clear();
                            sqlcmd.Parameters.Add(new SqlParameter("@User", (object)user.UserName ?? DBNull.Value));
                            sqlcmd.Parameters.Add(new SqlParameter("@ID", (object)bill.ID ?? DBNull.Value));
                            // Runs on the site transaction, so any exception it raises rolls back
                            // every approval made at this site.
                            DBHelper.CmdExecuteNonQuery(str, sqlcmd, "未查询到对应数据！");
                            sqlcmd.CommandType = CommandType.Text;
                            sqlcmd.Parameters.Clear();
                        }

                    }
                    // Commits all approvals of this site together.
                    sqlcmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back the site, then rethrows the message alone without the original
                    // exception.
                    if (sqlcmd.Transaction != null)
                    {
                        sqlcmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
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
            return Returnstr;
        }
        //采购拒收单作废
        public string Delete(List<ICSPUArrivalVouch> infos)
        {
            // Delete removes rows by ID, one transaction per site. A bill that matches nothing
            // fails its site, and sites already processed stay committed. It answers the deleted
            // IDs, which the route reads as success.
            List<ICSPUArrivalVouch> Vouchs = new List<ICSPUArrivalVouch>();
            // An empty list is rejected before any connection opens.
            if (infos.Count <= 0)
            { throw new Exception("传送数据为空！"); }
            string Returnstr = string.Empty;
            string str = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand sqlcmd = new SqlCommand();
            List<string> workspace = infos.Select(t => t.WorkPoint).Distinct().ToList();
            foreach (string WorkPoint in workspace)
            {
                try
                {
                    // The work point picks the database that the deletes run against.
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();
                    sqlcmd = new SqlCommand();
                    sqlcmd.Transaction = trans;
                    sqlcmd.Connection = conn;
                    foreach (ICSPUArrivalVouch bill in infos)
                    {
                        if (WorkPoint == bill.WorkPoint)
                        {
                            // The operation time is validated even though no column stores it, so
                            // an unset MTime still fails the site.
                            if (bill.MTime < Convert.ToDateTime("2000-01-01"))
                            {
                                throw new Exception("请输入正确的操作时间：" + bill.MTime.ToString());
                            }
                            // One batch removes the head and its details on the same transaction,
                            // so neither can remain without the other after a commit.
                            str = @" DELETE PU_ArrivalVouch WHERE ID=@ID DELETE PU_ArrivalVouchs WHERE ID=@ID";
                            sqlcmd.Parameters.Clear();
                            sqlcmd.Parameters.Add(new SqlParameter("@ID", (object)bill.ID ?? DBNull.Value));
                            DBHelper.CmdExecuteNonQuery(str, sqlcmd, "未查询到对应数据！");
                            // The ID is appended as text once the delete call returns. These IDs
                            // come back as a comma-separated list, for example "12,13,".
                            Returnstr += bill.ID + ",";
                            sqlcmd.CommandType = CommandType.Text;
                            sqlcmd.Parameters.Clear();
                        }

                    }
                    // Commits every delete of this site together.
                    sqlcmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (sqlcmd.Transaction != null)
                    {
                        sqlcmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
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
            // Removes the trailing comma, so "12,13," becomes "12,13". It is empty when nothing
            // matched a site.
            return Returnstr.TrimEnd(',');
        }
        /// <summary>
        /// Builds one text block for all heads and one for all details, then writes each as a
        /// single info entry. A bill with no details adds nothing to the detail block. A null
        /// Vouchs throws, which stops the creation call before any database work.
        /// </summary>
        private void LogInfo(List<ICSPUArrivalVouch> Bills)
        {
            string header = string.Empty;
            string detail = string.Empty;
            foreach (var bill in Bills)
            {
                header += "\r\n 表头主键ID：" + bill.ID + "，用户：" + bill.User + "，站点：" + bill.WorkPoint;
                foreach (ICSPUArrivalVouchs detailele in bill.Vouchs)
                {
                    // Details are identified by the source arrival row ID, which is what
                    // CreatePUArrive uses for its checks and updates.
                    detail += "\r\n 表体主键ID： " + detailele.DNDetailID + "，数量：" + detailele.Quantity;
                }
            }
            log.Info(header);
            log.Info(detail);
        }
        /// <summary>
        /// The outsourcing variant of the log. It is the same except that details are identified by
        /// ODNDetailID.
        /// </summary>
        private void LogInfo(List<ICSOPUArrivalVouch> Bills)
        {
            string header = string.Empty;
            string detail = string.Empty;
            foreach (var bill in Bills)
            {
                header += "\r\n 表头主键ID：" + bill.ID + "，用户：" + bill.User + "，站点：" + bill.WorkPoint;
                foreach (ICSOPUArrivalVouchs detailele in bill.Vouchs)
                {
                    // ODNDetailID is the source arrival row that CreateWPUArrive copies and
                    // updates.
                    detail += "\r\n 表体主键ID： " + detailele.ODNDetailID + "，数量：" + detailele.Quantity;
                }
            }
            log.Info(header);
            log.Info(detail);
        }
    }
}
