/*
 * Reads, creates, signs and deletes outsourced arrival vouchers, which are PU_ArrivalVouch headers
 * with PU_ArrivalVouchs lines, in per-site SQL Server databases. Each public method groups its
 * input by WorkPoint and gets a connection string for each site from SiteConnString. It opens one
 * connection and one transaction per distinct site, runs that site's items on a single shared
 * SqlCommand, and commits before moving to the next site. A failure rolls back only the site in
 * progress, so sites handled earlier stay committed. Creation copies header data from the
 * outsourcing order, prices lines from its details, can check issued material sets, updates the
 * order's arrived totals and returns the new vouchers as JSON.
 */
using System;
using BrilaTro.Entity;
using BrilaTro.Common;
using System.Data.SqlClient;
using System.Data;
using log4net;
using System.Reflection;
using System.Configuration;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

namespace BrilaTro.DataProject {

    /// <summary>
    /// Holds no instance fields, so nothing carries over between calls on one object; every method
    /// builds its own connection and command for each site.
    /// </summary>
    public class DeliveryNotice
    {
        /// <summary>
        /// Logger shared by all instances; every catch block writes the exception message here
        /// before throwing again.
        /// </summary>
        private static ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Connection string template read from app settings; SiteConnString derives a per-site
        /// string from it, and the methods here never open it as it stands.
        /// </summary>
        private static string connString = System.Configuration.ConfigurationManager.AppSettings["ERPConnStr"];
        private static string ERPDB = System.Configuration.ConfigurationManager.AppSettings["ERPDB"];
        /// <summary>
        /// Template type that CreatePUArrive passes to DBHelper.GetDefaultTemplate to get the iVTid
        /// written on each new header.
        /// </summary>
        private static string Type = System.Configuration.ConfigurationManager.AppSettings["Type"];
        /// <summary>
        /// Compared with a fixed literal in CreatePUArrive; on a match, a bill is only processed
        /// after DBHelper.IsInventoryConsolidation returns true for its site.
        /// </summary>
        private static string isArrange = System.Configuration.ConfigurationManager.AppSettings["isArrange"]; //是否重排存货档案
        /// <summary>
        /// Number of decimals used when rounding min_lotqty up in the set checks. It is pasted into
        /// the SQL text, so it must be a plain non-negative integer or those statements fail; for
        /// example, 2 builds the factor 100 in SQL.
        /// </summary>
        private static string QTNUM = System.Configuration.ConfigurationManager.AppSettings["QTNUM"];

        /// <summary>
        /// Lets a value sit inside a single-quoted SQL literal by doubling each quote, so a'b
        /// becomes a''b; a null value gives an empty string, which then only matches empty columns.
        /// </summary>
        private static string SqlQuote(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Builds one site's connection string. DBHelper.ConnectionStringFor receives a fresh GUID
        /// marker instead of the site. Every key whose value contains that marker has it replaced
        /// by workPoint, and other keys stay as they are. A random 32-digit marker is unlikely to
        /// appear in any real text of the template.
        /// </summary>
        private static string SiteConnString(string workPoint)
        {
            string marker = Guid.NewGuid().ToString("N");
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(DBHelper.ConnectionStringFor(connString, marker));
            // Keys are copied into a list first because the loop writes into the same builder it
            // would otherwise be enumerating.
            foreach (string key in builder.Keys.Cast<string>().ToList())
            {
                string value = Convert.ToString(builder[key]);
                if (value.Contains(marker))
                {
                    builder[key] = value.Replace(marker, workPoint);
                }
            }
            // Read back from the builder, so the string comes out in SqlConnectionStringBuilder's
            // own form rather than as the helper's text verbatim.
            return builder.ConnectionString;
        }

        /// <summary>
        /// Queries outsourced arrival voucher headers and lines for each request item, and returns
        /// the rows of every item and site as one JSON array of row objects. Each item always
        /// filters by a minimum change time; the voucher-code and maker filters are added only when
        /// ODNCode or User is not blank.
        /// </summary>
        public string Get(List<LANTAVIADeliveryNotice> infos)
        {
            List<LANTAVIADeliveryNotice> ray1 = new List<LANTAVIADeliveryNotice>();
            DataTable result = null;
            DataTable logTtable = null;
            // An empty list is refused before any connection is opened.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }

            string errmsg = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand currentComm = new SqlCommand();
            string WorkPoint;
            WorkPoint = string.Empty;
            string sqlstr = string.Empty;

            // Each distinct WorkPoint gets its own connection and transaction, and that site's
            // items are then picked out of the full list. For example, items for sites A, B, A run
            // as the first and third item under A, then the second under B.
            foreach (string k in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    // conn and currentComm are replaced for each site, so the catch and finally
                    // blocks below act on the current site's objects.
                    conn = new SqlConnection(SiteConnString(k));
                    conn.Open();
                    // The statements this method shows only read, but they still run inside the
                    // transaction, because a command on a connection with an open transaction must
                    // be bound to it.
                    SqlTransaction ST = conn.BeginTransaction();
                    currentComm = new SqlCommand();
                    currentComm.Transaction = ST;
                    currentComm.Connection = conn;

                    foreach (LANTAVIADeliveryNotice info in infos)
                    {
                        if (k != info.WorkPoint) continue;
                        else
                        {
                            LANTAVIAUserInfo uinfo = new LANTAVIAUserInfo();
                            // The maker filter uses the UserName returned by
                            // DBHelper.GetPersonInfo, while info.User only decides whether that
                            // filter is added.
                            uinfo = DBHelper.GetPersonInfo(info.User, currentComm);
                                                        

                            // Times before the first day of 2000 are refused; this also rejects an
                            // unset DateTime, and the throw rolls back the current site.
                            if (info.MTime < new DateTime(2000, 1, 1))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }

                            // The inner joins to department and vendor mean that a voucher without
                            // a matching department or vendor row is not returned. Placeholders
                            // {0} to {2} are appended below and filled in by string.Format.
                            sqlstr = @"  SELECT A.ID,A.cCode,A.cVenCode,D.cVenName,C.CDEPNAME,A.cDepCode,C.cDepName,A.cpocode,A.cMaker,A.cMakeTime,A.cverifier,A.caudittime,
                             B.Autoid,B.irowno ,B.cInvCode ,B.INUM,B.iQuantity,B.fValidInQuan,B.iPOsID
                             FROM PU_ArrivalVouch A
                             INNER JOIN PU_ArrivalVouchs B ON A.ID=B.ID
                             INNER JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE
                             INNER JOIN VENDOR D ON A.CVENCODE=D.CVENCODE WHERE 1=1 and A.cBusType='委外加工'";
                            if (!string.IsNullOrWhiteSpace(info.ODNCode))
                            {
                                sqlstr = sqlstr + " and a.cCode='{0}'";
                            }
                            if (!string.IsNullOrWhiteSpace(info.MTime.ToString()))
                            {
                                // The change time is the first non-null of cModifyTime, cAuditTime
                                // and cmaketime, so a voucher that was never modified or audited
                                // is compared by its make time. MTime is written as text in the
                                // current culture's default DateTime format.
                                sqlstr = sqlstr + " and ISNULL(a.cModifyTime,ISNULL(a.cAuditTime, ISNULL(a.cModifyTime, a.cmaketime)))>='{1}'";
                            }
                            if (!string.IsNullOrWhiteSpace(info.User))
                            {
                                sqlstr = sqlstr + "and a.CMAKER='{2}'";
                            }

                            // The query text is rebuilt from the base string for every item.
                            // Arguments whose placeholder was not appended are ignored by
                            // string.Format; for example, with a blank ODNCode the code argument
                            // goes unused.
                            sqlstr = string.Format(sqlstr, SqlQuote(info.ODNCode), info.MTime, SqlQuote(uinfo.UserName));
                            // The first result becomes the collected table, and later ones are
                            // merged into it. If the returned tables carry no primary key, Merge
                            // appends rows, so a voucher matched by two items appears twice.
                            logTtable = DBHelper.SQlReturnData(sqlstr, currentComm);
                            if (result == null)
                            {
                                result = logTtable;
                            }
                            else
                            {
                                result.Merge(logTtable);
                            }
                            
                            // Parameters are cleared so nothing bound for this item reaches the
                            // next statement on the shared command.
                            currentComm.CommandType = CommandType.Text;
                            currentComm.Parameters.Clear();
                        }
                    }
                    // The commit ends this site's transaction before the next site's connection is
                    // opened; a later failing site does not undo it.
                    currentComm.Transaction.Commit();
                }
                catch (Exception e)
                {
                    // The null check covers a failure before any transaction was attached to the
                    // command, such as a failed Open on the first site.
                    if (currentComm.Transaction != null)
                    {
                        currentComm.Transaction.Rollback();
                    }
                    log.Error(e.Message);
                    // Only the message is carried into the new exception, so callers get the text
                    // but not the original exception type or inner exception.
                    throw new Exception(e.Message);
                }
                finally
                {
                    // Runs whether the site committed or failed, so each site's connection is
                    // closed and disposed before the next site starts or the exception leaves the
                    // method.
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            // For a non-empty list, result holds the rows of every item's query, serialised as one
            // array.
            return JsonConvert.SerializeObject(result);
        }
        /// <summary>
        /// Creates one outsourced arrival voucher per bill from its outsourcing order and returns
        /// the new headers and lines as JSON. For each bill, the steps run in this order: the
        /// optional inventory consolidation check, ID and code allocation, and a header insert
        /// copied from OM_MOMain. Each detail line then gets a priced insert from OM_MODetails, an
        /// optional issued-set check, an update of the order line's arrived totals, and handling of
        /// the auxiliary quantity remainder. All steps for one site share a transaction, so a
        /// failure in any bill undoes every bill of that site.
        /// </summary>
        public string CreatePUArrive(List<LANTAVIADeliveryNotice> Bills)
        {
            string Key = string.Empty;
            DataSet ds = null;
            int cardNumber = 0;
            SqlConnection conn = new SqlConnection();
            SqlCommand currentComm = new SqlCommand();
            string IDs = "";
            List<LANTAVIADeliveryNotice> ray1 = new List<LANTAVIADeliveryNotice>();
            string sqlStr = "";
            // Sites are processed in the order their WorkPoint first appears; an empty Bills list
            // skips the loop, and a null DataSet goes to the JSON conversion.
            foreach (string k in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(SiteConnString(k));
                    conn.Open();
                    SqlTransaction ST = conn.BeginTransaction();
                    currentComm = new SqlCommand();
                    currentComm.Transaction = ST;
                    currentComm.Connection = conn;

                    foreach (LANTAVIADeliveryNotice bill in Bills)
                    {
                        // Reset for each bill, so the final select only looks up this bill's
                        // voucher.
                        IDs = "";
                        if (k != bill.WorkPoint) continue;
                        LANTAVIAUserInfo uinfo = new LANTAVIAUserInfo();
                        uinfo = DBHelper.GetPersonInfo(bill.User, currentComm);
                        // The line count goes to DBHelper.GetAllCode together with the voucher
                        // kind, and the header and line IDs it returns are used below.
                        cardNumber = bill.details.Count();
                        // Takes the part of WorkPoint after the first underscore: "A_B" gives "B"
                        // and "A_B_C" also gives "B". A WorkPoint without an underscore throws
                        // IndexOutOfRangeException here and rolls back the site.
                        string ERPDB = bill.WorkPoint.Split('_')[1];
                        #region 取值
                        // This check runs before any ID or code is taken, so a refused bill stops
                        // the site before its voucher is written.
                        if (isArrange == "是")
                        {
                            if (DBHelper.IsInventoryConsolidation(currentComm, bill.WorkPoint) == false)
                            {
                                throw new Exception("U8正在整理现存量，请稍后再试");
                            }
                        }
                        #region 计算单据号
                        DateTime Nowtime = DateTime.Now;

                        // iFatherId becomes the header ID and iChildId the first line's Autoid,
                        // and each following line takes the next lower number. For example,
                        // iChildId 500 with three lines gives Autoids 500, 499 and 498. A missing
                        // key or a non-numeric value throws during the conversion.
                        var AllCode = DBHelper.GetAllCode(ERPDB ?? "", "PuArrival", cardNumber.ToString() ?? "", bill.WorkPoint, currentComm);
                        var iFatherId = Convert.ToInt32(AllCode["iFatherId"].ToString());
                        var iChildId = Convert.ToInt32(AllCode["iChildId"].ToString());
                        // The voucher code comes from DBHelper.GetAllRDCode, with the current time
                        // passed to it as text.
                        string cCode = DBHelper.GetAllRDCode("26", Nowtime.ToString() ?? "", "admin", "", bill.WorkPoint, currentComm);
                        #endregion
                        // Template id picked by the configured Type; it is written as iVTid on the
                        // header.
                        string iVTid = DBHelper.GetDefaultTemplate(Type, currentComm);
                        #endregion

                        // The header copies vendor, department, person, pay terms, currency,
                        // exchange rate, tax rate, memo and print count from the OM_MOMain row
                        // whose cCode is the bill's OOCode. That code is also stored in cpocode,
                        // and nflat goes into iExchRate. The voucher is created already audited:
                        // the maker and verifier are the same user, the make and audit times are
                        // now, and iverifystateex is 2.
                        sqlStr = @"INSERT INTO PU_ArrivalVouch
                          (iVTid, ID, cCode, cPTCode, dDate, 
                          cVenCode, cDepCode, cPersonCode, cPayCode,
                          cexch_name, iExchRate, iTaxRate,  cMemo,
                          cBusType, cMaker, bNegative, iBillType,
                          cMakeTime, cAuditDate, caudittime, cverifier,
                          iverifystateex, IsWfControlled, iflowid, iPrintCount,
                          cpocode)
                          SELECT 
                          @iVTid, @ID, @cCode, cPTCode, CONVERT(NVARCHAR(10), GETDATE(), 23), 
                          cVenCode, cDepCode, cPersonCode, cPayCode,
                          cexch_name, nflat, iTaxRate, cMemo,
                          '委外加工', @User, 0, 0,
                          GETDATE(), CONVERT(NVARCHAR(10), GETDATE(), 23), GETDATE(), @User,
                          2, 0, 0, iPrintCount,
                          cCode
                          FROM OM_MOMain WHERE 1=1 AND cCode = @POID ";

                        // The shared command still holds parameters from earlier steps, so they
                        // are cleared before this statement's parameters are bound.
                        currentComm.Parameters.Clear();
                        currentComm.Parameters.Add(new SqlParameter("@iVTid", iVTid));
                        currentComm.Parameters.Add(new SqlParameter("@ID", iFatherId));
                        currentComm.Parameters.Add(new SqlParameter("@cCode", cCode));
                        currentComm.Parameters.Add(new SqlParameter("@User", uinfo.UserName));
                        // The order is looked up by bill.OOCode, while the error texts below quote
                        // bill.ODNCode.
                        currentComm.Parameters.Add(new SqlParameter("@POID", bill.OOCode));

                        currentComm.CommandText = sqlStr;
                        try
                        {
                            // If no OM_MOMain row has the code, the insert affects no rows and
                            // this throws.
                            if (currentComm.ExecuteNonQuery() <= 0)
                            {
                                log.Error("生成委外到货单表头失败，受影响行数<=0；");
                                throw new Exception("生成委外到货单表头失败，受影响行数<=0；");
                            }
                        }
                        catch (Exception e)
                        {
                            // This catch also receives the zero-row exception thrown just above,
                            // so that case is logged twice and its message is wrapped again
                            // together with the statement text.
                            log.Error("生成委外到货单表头失败！委外订单号：" + bill.ODNCode + "；异常：" + e.Message + "；SQL：\r\n" + sqlStr, e);
                            throw new Exception("生成委外到货单表头失败！委外订单号：" + bill.ODNCode + "；异常：" + e.Message + "；SQL：\r\n" + sqlStr, e);
                        }

                        // Each line is handled fully, from insert through checks to the order
                        // update, before the next line starts. Later lines of the same bill
                        // therefore read arrived totals that already include the earlier lines.
                        foreach (var d in bill.details)
                        {
                            DBHelper.ISCFREE(d.cFree1,d.cFree2,d.cFree3,d.cFree4,d.cFree5,d.cFree6,d.cFree7,d.cFree8,d.cFree9,d.cFree10, currentComm); //检查辅助属性
                            int iMassDate = 0;//保质期
                            int cMassUnit = 0;
                            // Reads the shelf-life length and unit for the line's item. Nulls
                            // become 0, and unit 0 later leaves the expiry date empty; both values
                            // are parsed as 16-bit integers from their text.
                            sqlStr = @"SELECT cInvCode, ISNULL(iMassDate, 0) iMassDate, ISNULL(cMassUnit, 0) cMassUnit FROM Inventory WHERE cInvCode = '{0}' ";
                            sqlStr = string.Format(sqlStr, SqlQuote(d.InvCode));
                            DataTable dtConfig = DBHelper.SQlReturnData(sqlStr, currentComm);
                            // An unknown item code throws and rolls back the whole site.
                            if (dtConfig.Rows.Count == 0)
                            {
                                log.Error("存货档案不存在");
                                throw new Exception("存货档案不存在");
                            }
                            iMassDate = Convert.ToInt16(dtConfig.Rows[0]["iMassDate"].ToString());
                            cMassUnit = Convert.ToInt16(dtConfig.Rows[0]["cMassUnit"].ToString());

                            // Line amounts are priced from the order detail and rounded to 2
                            // places. iOriSum is round(tax price × qty), iOriMoney is round(tax
                            // price × qty ÷ (1 + rate/100)), and iOriTaxPrice is the difference;
                            // the natural-currency fields multiply these by the header's nflat.
                            // Example: tax price 11.3, rate 13, quantity 10 and nflat 1 give a sum
                            // of 113.00, money of 100.00 and tax of 13.00. iPOsID keeps the link
                            // to the order line, and the procedure then runs with the header ID in
                            // the same batch.
                            sqlStr = @"
INSERT INTO PU_ArrivalVouchs
(Autoid, ID, cInvCode, iQuantity, iOriCost, iOriTaxCost, iOriMoney, iOriTaxPrice, iOriSum, iCost, iMoney, iTaxPrice, iSum, iTaxRate,
iPOsID, fValidInQuan, fRealQuantity, fValidQuantity, fRetQuantity, fInValidInQuan, bGsp, fValidNum, fValidInNum, fRealNum, bTaxCost,
SoType, fInvalidInNum, iinvexchrate, cordercode, RejectSource, iExpiratDateCalcu, iordertype, ivouchrowno, bgift,
dPDate, dVDate, imassdate, cmassunit, cExpirationdate, cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10,cItemCode,
cBatch, cDefine37, fKPQuantity, finValidQuantity, fRefuseQuantity, iProductType,bexigency,iNum)

SELECT @Autoid, @ID1, @cInvCode, @iQuantity,pd.iUnitPrice,pd.iTaxPrice,round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2),
round(pd.iTaxPrice*@iQuantity,2)-round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2),round(pd.iTaxPrice*@iQuantity,2),round((pd.iTaxPrice/(1+pd.iPerTaxRate/100)*b.nflat),2),
round(round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2)*b.nflat,2),
round((round(pd.iTaxPrice*@iQuantity,2)-round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2))*b.nflat,2),round(round(pd.iTaxPrice*@iQuantity,2)*b.nflat,2),pd.iPerTaxRate,
pd.MODetailsID , 0, @iQuantity, @iQuantity, 0, 0, 0, null, null, null, 1,
0, null, 0, @cordercode, 0, 0, 0, @ivouchrowno, 0,
@dPDate, @dVDate, @imassdate, @cmassunit, null, @cFree1, @cFree2, @cFree3, @cFree4, @cFree5, @cFree6, @cFree7, @cFree8,@cFree9, @cFree10,@cItemCode,
@Batch, @cDefine37, null, null, null, null, null,@iNum FROM OM_MODetails pd 
left join OM_MOMain b on pd.MOID  =b.MOID  
WHERE pd.MODetailsID = @MODetailsID  

EXEC LANTAVIAProcedureUpdatePriceOMToPUArrivalVouchs @ID= @ID1";

                            // @ID1 carries the header ID to both the line insert and the procedure
                            // call in the batch.
                            currentComm.Parameters.Clear();
                            currentComm.Parameters.Add(new SqlParameter("@MODetailsID", d.OODetailID));
                            currentComm.Parameters.Add(new SqlParameter("@Autoid", iChildId));
                            currentComm.Parameters.Add(new SqlParameter("@ID1", iFatherId));
                            currentComm.Parameters.Add(new SqlParameter("@cInvCode", d.InvCode));
                            currentComm.Parameters.Add(new SqlParameter("@iQuantity", d.Quantity));
                            // A zero Amount stores a null iNum. Any other amount is sent as text
                            // with two decimals, so 2.5 becomes "2.50", and SQL Server converts it
                            // to the column type.
                            if (d.Amount == 0)
                            {
                                currentComm.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                            }
                            else
                            {
                                currentComm.Parameters.Add(new SqlParameter("@iNum", d.Amount.ToString("0.00")));
                            }
                            currentComm.Parameters.Add(new SqlParameter("@cordercode", bill.OOCode));
                            currentComm.Parameters.Add(new SqlParameter("@ivouchrowno", d.Sequence));
                            currentComm.Parameters.Add(new SqlParameter("@dPDate", bill.MTime));
                            // The expiry date follows the shelf-life unit: 1 adds years, 2 adds
                            // months and 3 adds days to MTime, keeping only the date. Any other
                            // unit, including 0 when unset, stores null. Example: iMassDate 6 with
                            // unit 2 gives MTime six months later at midnight.
                            if (cMassUnit == 1)
                            {
                                currentComm.Parameters.Add(new SqlParameter("@dVDate", bill.MTime.AddYears(iMassDate).Date));
                            }
                            else if (cMassUnit == 2)
                            {
                                currentComm.Parameters.Add(new SqlParameter("@dVDate", bill.MTime.AddMonths(iMassDate).Date));
                            }
                            else if (cMassUnit == 3)
                            {
                                currentComm.Parameters.Add(new SqlParameter("@dVDate", bill.MTime.AddDays(iMassDate).Date));
                            }
                            else
                            {
                                currentComm.Parameters.Add(new SqlParameter("@dVDate", DBNull.Value));
                            }
                            currentComm.Parameters.Add(new SqlParameter("@imassdate", iMassDate));
                            currentComm.Parameters.Add(new SqlParameter("@cmassunit", cMassUnit));
                            currentComm.Parameters.Add(new SqlParameter("@Batch", d.BatchCode));
                            currentComm.Parameters.Add(new SqlParameter("@cItemCode", d.ProjectCode));
                            // The last second of MTime's month: back to its 1st, one month on, one
                            // second back. Example: MTime on the 20th of March gives March 31 at
                            // 23:59:59.
                            currentComm.Parameters.Add(new SqlParameter("@cDefine37", bill.MTime.Date.AddDays(1 - bill.MTime.Day).AddMonths(1).AddSeconds(-1)));
                            // Each free attribute maps only the empty string to SQL null; any
                            // other value, whitespace included, is stored as given.
                            if (d.cFree1 == ""){
                                currentComm.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                            }else{
                                currentComm.Parameters.Add(new SqlParameter("@cFree1", d.cFree1));
                            }
                            if (d.cFree2 == "")
                            {
                                currentComm.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                            }
                            else
                            {
                                currentComm.Parameters.Add(new SqlParameter("@cFree2", d.cFree2));
                            }
                            if (d.cFree3 == "")
                            {
                                currentComm.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                            }
                            else
                            {
                                currentComm.Parameters.Add(new SqlParameter("@cFree3", d.cFree3));
                            }
                            if (d.cFree4 == "")
                            {
                                currentComm.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                            }
                            else
                            {
                                currentComm.Parameters.Add(new SqlParameter("@cFree4", d.cFree4));
                            }
                            if (d.cFree5 == "")
                            {
                                currentComm.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                            }
                            else
                            {
                                currentComm.Parameters.Add(new SqlParameter("@cFree5", d.cFree5));
                            }
                            if (d.cFree6 == "")
                            {
                                currentComm.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                            }
                            else
                            {
                                currentComm.Parameters.Add(new SqlParameter("@cFree6", d.cFree6));
                            }
                            if (d.cFree7 == "")
                            {
                                currentComm.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                            }
                            else
                            {
                                currentComm.Parameters.Add(new SqlParameter("@cFree7", d.cFree7));
                            }
                            if (d.cFree8 == "")
                            {
                                currentComm.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                            }
                            else
                            {
                                currentComm.Parameters.Add(new SqlParameter("@cFree8", d.cFree8));
                            }
                            if (d.cFree9 == "")
                            {
                                currentComm.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                            }
                            else
                            {
                                currentComm.Parameters.Add(new SqlParameter("@cFree9", d.cFree9));
                            }
                            if (d.cFree10 == "")
                            {
                                currentComm.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                            }
                            else
                            {
                                currentComm.Parameters.Add(new SqlParameter("@cFree10", d.cFree10));
                            }
                            currentComm.CommandText = sqlStr;
                            try
                            {
                                // The affected count covers the whole batch, so rows changed by
                                // the procedure add to the insert's count. A MODetailsID with no
                                // order line makes the insert add nothing.
                                if (currentComm.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成委外到货单表体失败，受影响行数<=0；");
                                    throw new Exception("生成委外到货单表体失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception e)
                            {
                                // As with the header, the zero-row exception from just above is
                                // caught here, logged a second time and wrapped again.
                                log.Error("生成委外到货单表体失败！委外订单号：" + bill.ODNCode + "；异常：" + e.Message + "；SQL：\r\n" + sqlStr, e);
                                throw new Exception("生成委外到货单表体失败！委外订单号：" + bill.ODNCode + "；异常：" + e.Message + "；SQL：\r\n" + sqlStr, e);
                            }
                            // have is read from the order line before the update further down adds
                            // this line, so it counts only quantities that arrived earlier.
                            if (bill.CompleteVerification)
                            {
                                // Stays 0 when no order line row is found.
                                decimal have = 0;

                                sqlStr = @" select    isnull(iArrQTY,0) freceivedqty from OM_MODetails  WHERE MODetailsID='" + SqlQuote(d.OODetailID) + "'";

                                DataTable dthave = DBHelper.SQlReturnData(sqlStr, currentComm);
                                if (dthave != null && dthave.Rows.Count > 0)
                                {
                                    have = Convert.ToDecimal(dthave.Rows[0]["freceivedqty"].ToString());

                                }
                                #region 关键物料到货心数检查
                                // The account option iMOProInCtrlBySet picks the check. A value of
                                // 1 limits by issued sets over materials whose iWIPtype is not 1,
                                // and 2 defers to bControlKeyMaterial. Any other value checks
                                // every material with a non-zero quantity. If there is no option
                                // row, no check is made.
                                sqlStr = @" select cValue from AccInformation where cName=N'iMOProInCtrlBySet' ";

                                DataTable dt = DBHelper.SQlReturnData(sqlStr, currentComm);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    if (dt.Rows[0]["cValue"].ToString() == "1")
                                    {
                                        // Each material gives the number of sets its issue covers.
                                        // That is the order line quantity when the line has no
                                        // material rows or the material is fully issued, and
                                        // otherwise order quantity ÷ required quantity × issued
                                        // quantity. The smallest value is rounded up to QTNUM
                                        // decimals using a factor of 10^QTNUM built with STUFF and
                                        // REPLICATE. Example: an order of 100 with a need of 200
                                        // and 150 issued gives 75 sets; with QTNUM 2, 74.321
                                        // rounds up to 74.33.
                                        sqlStr = @" select cCode,iVouchRowNo, ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0',"+ QTNUM + ")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int) min_lotqty from \r\n(select a.cCode,b.iVouchRowNo,\r\n(case when c.MOMaterialsID is null then b.iQuantity else(case when c.iQuantity=c.iSendQTY then b.iQuantity else b.iQuantity/c.iQuantity*c.iSendQTY end)end) lotqty \r\nfrom DBO.OM_MOMain a \r\n                                    left join DBO.OM_MODetails b on a.moid = b.moid\r\n                                    left join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID\r\n                             \r\n                                    left join DBO.Inventory_Sub f on c.cInvCode=f.cInvSubCode\r\n\r\n                                    where (b.MODetailsID='{0}' and  c.iQuantity<>0 and c.iWIPtype<>1 ) or (b.MODetailsID='{0}' and  c.MOMaterialsID is null)\r\n\r\n                                    ) tt\r\n                                    group by cCode,iVouchRowNo";
                                        sqlStr = string.Format(sqlStr, SqlQuote(d.OODetailID));
                                        dt = DBHelper.SQlReturnData(sqlStr, currentComm);
                                        // No rows, for example when every material row is filtered
                                        // out, fails the bill and rolls back the site.
                                        if (dt == null || dt.Rows.Count == 0)
                                        { throw new Exception("该物料：" + d.InvCode + "在订单内未领料！"); }
                                        if (Convert.ToDecimal(dt.Rows[0]["min_lotqty"]) <= 0) { throw new Exception("该物料：" + d.InvCode + "在订单内未领料<=0！"); }
                                        // The line fits only while min_lotqty is at least this
                                        // quantity plus have. Example: 75 sets with 50 already
                                        // arrived and 30 now gives 75 − 30 − 50 = −5, so the line
                                        // is refused.
                                        if (Convert.ToDecimal(dt.Rows[0]["min_lotqty"]) - d.Quantity-have < 0) { throw new Exception("该物料：" + d.InvCode + "入库数量大于关键物料领料套数！"); }
                                    }
                                    else if (dt.Rows[0]["cValue"].ToString() == "2")
                                    {
                                        sqlStr = "select cValue from AccInformation where cName=N'bControlKeyMaterial'";
                                        dt = DBHelper.SQlReturnData(sqlStr, currentComm);
                                        if (dt != null && dt.Rows.Count > 0)
                                        {
                                            if (dt.Rows[0]["cValue"].ToString() == "true")
                                            {
                                                // This is the option 1 query plus bInvKeyPart = 1.
                                                // Because that filter sits in WHERE after a left
                                                // join, materials without a matching Inventory_Sub
                                                // row drop out of the count.
                                                sqlStr = "select cCode,iVouchRowNo, ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int) min_lotqty from \r\n(select a.cCode,b.iVouchRowNo,\r\n(case when c.MOMaterialsID is null then b.iQuantity else(case when c.iQuantity=c.iSendQTY then b.iQuantity else b.iQuantity/c.iQuantity*c.iSendQTY end)end) lotqty \r\n                                    from DBO.OM_MOMain a \r\n                                    left join DBO.OM_MODetails b on a.moid = b.moid\r\n                                    left join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID\r\n                             \r\n                                    left join DBO.Inventory_Sub f on c.cInvCode=f.cInvSubCode\r\n\r\n                                    where (b.MODetailsID='{0}' and  c.iQuantity<>0 and c.iWIPtype<>1 and f.bInvKeyPart=1) or (b.MODetailsID='{0}' and  c.MOMaterialsID is null)\r\n\r\n                                   \r\n                                    ) tt\r\n                                    group by cCode,iVouchRowNo";
                                                sqlStr = string.Format(sqlStr, SqlQuote(d.OODetailID));
                                                dt = DBHelper.SQlReturnData(sqlStr, currentComm);
                                                if (dt == null || dt.Rows.Count == 0)
                                                { throw new Exception("该物料：" + d.InvCode + "在订单内未有可用领料！"); }
                                                if (Convert.ToDecimal(dt.Rows[0]["min_lotqty"]) <= 0) { throw new Exception("该物料：" + d.InvCode + "在订单内未领料！"); }
                                                if (Convert.ToDecimal(dt.Rows[0]["min_lotqty"]) - d.Quantity-have < 0) { throw new Exception("该物料：" + d.InvCode + "入库数量大于关键物料领料套数！"); }

                                            }
                                            else
                                            {
                                                // Without the key-part setting, the same query and
                                                // limits as option 1 apply.
                                                sqlStr = "select cCode,iVouchRowNo, ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int) min_lotqty from \r\n(select a.cCode,b.iVouchRowNo,\r\n(case when c.MOMaterialsID is null then b.iQuantity else(case when c.iQuantity=c.iSendQTY then b.iQuantity else b.iQuantity/c.iQuantity*c.iSendQTY end)end) lotqty \r\n                                    from DBO.OM_MOMain a \r\n                                    left join DBO.OM_MODetails b on a.moid = b.moid\r\n                                    left join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID\r\n                             \r\n                                    left join DBO.Inventory_Sub f on c.cInvCode=f.cInvSubCode\r\n\r\n                                    where (b.MODetailsID='{0}' and  c.iQuantity<>0 and c.iWIPtype<>1 ) or (b.MODetailsID='{0}' and  c.MOMaterialsID is null)\r\n\r\n                                   \r\n                                    ) tt\r\n                                    group by cCode,iVouchRowNo";
                                                sqlStr = string.Format(sqlStr, SqlQuote(d.OODetailID));
                                                dt = DBHelper.SQlReturnData(sqlStr, currentComm);
                                                if (dt == null || dt.Rows.Count == 0)
                                                { throw new Exception("该物料：" + d.InvCode + "在订单内未有可用领料！"); }
                                                if (Convert.ToDecimal(dt.Rows[0]["min_lotqty"]) <= 0) { throw new Exception("该物料：" + d.InvCode + "在订单内未领料！"); }
                                                if (Convert.ToDecimal(dt.Rows[0]["min_lotqty"]) - d.Quantity - have < 0) { throw new Exception("该物料：" + d.InvCode + "入库数量大于领料套数！"); }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Unlike options 1 and 2, materials with iWIPtype 1 are
                                        // counted here.
                                        sqlStr = "select cCode,iVouchRowNo, ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int) min_lotqty from \r\n(select a.cCode,b.iVouchRowNo,\r\n(case when c.MOMaterialsID is null then b.iQuantity else(case when c.iQuantity=c.iSendQTY then b.iQuantity else b.iQuantity/c.iQuantity*c.iSendQTY end)end) lotqty \r\n                                    from DBO.OM_MOMain a \r\n                                    left join DBO.OM_MODetails b on a.moid = b.moid\r\n                                    left join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID\r\n                             \r\n                                    left join DBO.Inventory_Sub f on c.cInvCode=f.cInvSubCode\r\n\r\n                                    where (b.MODetailsID='{0}' and  c.iQuantity<>0 ) or (b.MODetailsID='{0}' and  c.MOMaterialsID is null)\r\n\r\n                                   \r\n                                    ) tt\r\n                                    group by cCode,iVouchRowNo";
                                        sqlStr = string.Format(sqlStr, SqlQuote(d.OODetailID));
                                        dt = DBHelper.SQlReturnData(sqlStr, currentComm);
                                        if (dt == null || dt.Rows.Count == 0)
                                        { throw new Exception("该物料：" + d.InvCode + "在订单内未有可用领料！"); }
                                        if (Convert.ToDecimal(dt.Rows[0]["min_lotqty"]) <= 0) { throw new Exception("该物料：" + d.InvCode + "在订单内未领料！"); }
                                        if (Convert.ToDecimal(dt.Rows[0]["min_lotqty"]) - d.Quantity-have < 0) { throw new Exception("该物料：" + d.InvCode + "入库数量大于领料套数！"); }


                                    }
                                }

                                #endregion
                            }
                            // Adds the new line's original sum, natural sum and quantity onto its
                            // order line, found through iPOsID; the affected count is not checked.
                            // It runs after the batch with the procedure, so the values are added
                            // as they stand after that call.
                            sqlStr = string.Format(@"UPDATE B SET B.iArrMoney = ISNULL(B.iArrMoney, 0) + A.iOriSum, B.iNatArrMoney = ISNULL(B.iNatArrMoney, 0) + A.iSum,
B.iArrQTY=isnull(B.iArrQTY,0)+A.iQuantity
FROM dbo.PU_ArrivalVouchs A LEFT JOIN dbo.OM_MODetails B ON A.iPOsID = B.MODetailsID
WHERE A.Autoid = '{0}'", iChildId);
                            currentComm.CommandText = sqlStr;
                            currentComm.ExecuteNonQuery();
                            #region 辅计量数处理
                            // SiNum is the order line's iNum minus the total iNum of all arrival
                            // lines for that order line, this new line included.
                            sqlStr = @"select isnull(iArrQTY,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from OM_MODetails a
                        LEFT JOIN (select sum(iNum) NiNum,iPOsID from PU_ArrivalVouchs GROUP BY iPOsID) b on a.MODetailsID=b.iPOsID
                        where  a.MODetailsID='" + SqlQuote(d.OODetailID) + @"'";
                            DataTable dt11 = DBHelper.SQlReturnData(sqlStr, currentComm);
                            if (dt11 != null && dt11.Rows.Count > 0)
                            {
                                foreach (DataRow drr in dt11.Rows)
                                {
                                    // The remainder goes onto this line only when the order line
                                    // is now fully arrived and both its iNum and the remainder are
                                    // non-zero. Example: an order iNum of 10 with earlier lines of
                                    // 3 and 3 and this line of 3 gives SiNum 1, so this line
                                    // becomes 4. A negative remainder lowers the line instead.
                                    if (Convert.ToDecimal(drr["fOutQuantity"].ToString()) == Convert.ToDecimal(drr["iQuantity"].ToString())
                                        && Convert.ToDecimal(drr["iNum"].ToString()) != 0 && Convert.ToDecimal(drr["SiNum"].ToString()) != 0)
                                    {
                                        sqlStr = @"Update PU_ArrivalVouchs set iNum=isnull(iNum,0)+(" + drr["SiNum"].ToString() + ") where autoid='" + iChildId.ToString() + "' ";
                                        DBHelper.CmdExecuteNonQuery(sqlStr, currentComm, "辅计量余数处理失败！");
                                    }
                                }
                            }
                            #endregion
                            // A bill needs at least one detail line: with none, IDs stays empty
                            // and the IN list below is empty, which SQL Server rejects. Otherwise
                            // it becomes one quoted ID such as '123' once the trailing comma is
                            // trimmed.
                            IDs = "'" + iFatherId.ToString() + "',";
                            // The next line of this bill takes the next lower Autoid.
                            iChildId = iChildId - 1;
                        }
                        // Returns two result sets for the new voucher. The first is the header
                        // with vendor and department names, and the second is its lines with nulls
                        // turned into empty strings. Both expose the header ID as IDs, the column
                        // named in the final JSON conversion.
                        sqlStr = @"    SELECT DISTINCT A.ID as ID, A.ID as IDs,A.cCode as ODNCode,A.cVenCode,D.cVenName,
                                A.cDepCode,C.cDepName,A.cpocode as OOCode,A.cMaker,A.cMakeTime,A.cverifier,A.caudittime
                             FROM PU_ArrivalVouch A
                             INNER JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE
                            INNER JOIN VENDOR D ON A.CVENCODE=D.CVENCODE 
                            WHERE 1=1 and A.cBusType='委外加工' AND A.ID in ({0}) 

                        SELECT DISTINCT A.ID as IDs, B.Autoid as DetailID ,B.ivouchrowno as Sequence,B.cInvCode,B.INUM,B.iQuantity,
                         B.fValidInQuan,B.iPOsID as OODetailID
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
                             FROM PU_ArrivalVouch A
                             INNER JOIN PU_ArrivalVouchs B ON A.ID=B.ID
                             INNER JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE
                             INNER JOIN VENDOR D ON A.CVENCODE=D.CVENCODE WHERE 1=1 and A.cBusType='委外加工' AND A.ID in ({0}) ";
                        // The inner joins mean a new header whose department or vendor row is
                        // missing comes back without rows, even though it was written.
                        sqlStr = string.Format(sqlStr,IDs.TrimEnd(','));
                        // Results from every bill and site gather in one DataSet; DataSet.Merge
                        // matches tables by name, so header rows join header rows and line rows
                        // join line rows.
                        if (ds != null)
                        {
                            ds.Merge(DBHelper.SQlReturnDataSet(sqlStr, currentComm));
                        }
                        else
                        {
                            ds = DBHelper.SQlReturnDataSet(sqlStr, currentComm);
                        }
                        currentComm.CommandType = CommandType.Text;
                        currentComm.Parameters.Clear();
                    }
                    // The site's vouchers and order updates become permanent only here; any throw
                    // before this undoes all of them.
                    currentComm.Transaction.Commit();
                }
                catch (Exception e)
                {
                    if (currentComm.Transaction != null)
                    {
                        currentComm.Transaction.Rollback();
                    }
                    log.Error(e.Message);
                    throw new Exception(e.Message);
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
            // The combined DataSet goes to JSON.DataSetToJson with the name "details" and the
            // shared IDs column.
            return JSON.DataSetToJson(ds, "details", "IDs"); ;
        }
        /// <summary>
        /// 委外到货单同步签字
        /// </summary>
        public string Approve(List<LANTAVIADeliveryNotice> infos)
        {
            List<LANTAVIADeliveryNotice> ray1 = new List<LANTAVIADeliveryNotice>();
            string res = "";
            // Signs vouchers by ID, grouping sites in the same way as Get; an empty list is
            // refused before any connection is opened.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }

            string errmsg = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand currentComm = new SqlCommand();
            string WorkPoint;
            WorkPoint = string.Empty;
            foreach (string k in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(SiteConnString(k));
                    conn.Open();
                    SqlTransaction ST = conn.BeginTransaction();
                    currentComm = new SqlCommand();
                    currentComm.Transaction = ST;
                    currentComm.Connection = conn;

                    foreach (LANTAVIADeliveryNotice info in infos)
                    {
                        if (k != info.WorkPoint) continue;
                        else
                        {
                            var uinfo = new LANTAVIAUserInfo();
                            uinfo = DBHelper.GetPersonInfo(info.User, currentComm);
                            // MTime is only checked here and is not written; the audit time always
                            // comes from the server clock.
                            if (info.MTime < new DateTime(2000, 1, 1))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }

                            // The user name is concatenated into the format string itself, so its
                            // braces are doubled to survive string.Format. As at creation,
                            // cAuditTime gets the full current time and cAuditDate the date only.
                            DBHelper.CmdExecuteNonQuery(string.Format(@"UPDATE  dbo.PU_ArrivalVouch SET cVerifier ='"+ SqlQuote(uinfo.UserName).Replace("{", "{{").Replace("}", "}}") + @"' ,
                            cAuditTime=GETDATE(),cAuditDate=CONVERT(NVARCHAR(10), GETDATE(), 23) WHERE ID='{0}'", SqlQuote(info.ID)), currentComm, "未查询到对应数据！");

                            currentComm.CommandType = CommandType.Text;
                            currentComm.Parameters.Clear();
                        }
                    }
                    // All signatures for this site take effect together; a failure on any item
                    // leaves every voucher of the site unsigned.
                    currentComm.Transaction.Commit();
                }
                catch (Exception e)
                {
                    if (currentComm.Transaction != null)
                    {
                        currentComm.Transaction.Rollback();
                    }
                    log.Error(e.Message);
                    throw new Exception(e.Message);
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
            // res is never assigned after its initialisation, so success always returns an empty
            // string and failures surface only as exceptions.
            return res;
        }
        /// <summary>
        /// 委外到货单同步删除
        /// </summary>
        public string Delete(List<LANTAVIADeliveryNotice> infos)
        {
            List<LANTAVIADeliveryNotice> ray1 = new List<LANTAVIADeliveryNotice>();
            // An empty list is refused before any connection is opened; each site otherwise gets
            // its own transaction, as in the other methods.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }

            string res = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand currentComm = new SqlCommand();
            string WorkPoint;
            WorkPoint = string.Empty;
            foreach (string k in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(SiteConnString(k));
                    conn.Open();
                    SqlTransaction ST = conn.BeginTransaction();
                    currentComm = new SqlCommand();
                    currentComm.Transaction = ST;
                    currentComm.Connection = conn;

                    foreach (LANTAVIADeliveryNotice info in infos)
                    {
                        if (k != info.WorkPoint) continue;
                        else
                        {
                            // MTime is only checked here; it does not limit which vouchers are
                            // deleted.
                            if (info.MTime < new DateTime(2000, 1, 1))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }

                            // The delete targets the header row and its lines by ID, within the site
                            // transaction. A failure on any item rolls back every delete already
                            // made for that site.
                            currentComm.Parameters.Add(new SqlParameter("@ID", (object)info.ID ?? DBNull.Value));
                            // The header is matched through a quoted literal and the lines through
                            // the @ID parameter, both carrying the same ID.
                            DBHelper.CmdExecuteNonQuery(string.Format(@" DELETE dbo.PU_ArrivalVouch WHERE ID='{0}' DELETE dbo.PU_ArrivalVouchs WHERE ID=@ID", SqlQuote(info.ID)), currentComm, "未查询到对应数据！");

                            // Clearing is needed because @ID is added for each item on the shared
                            // command; without it, the next item would bind a second @ID.
                            currentComm.CommandType = CommandType.Text;
                            currentComm.Parameters.Clear();
                        }
                    }
                    currentComm.Transaction.Commit();
                }
                catch (Exception e)
                {
                    if (currentComm.Transaction != null)
                    {
                        currentComm.Transaction.Rollback();
                    }
                    log.Error(e.Message);
                    throw new Exception(e.Message);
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
            // res is never assigned after its initialisation, so success always returns an empty
            // string.
            return res;
        }
    }
}
