/*
 * Turns a list of loan-out bills into other-outbound documents in each site's ERP database and
 * returns the stored records as JSON. Both public methods group the bills by WorkPoint and open
 * one connection per site through BuildConnString. On that connection each bill gets header and
 * line IDs from DBHelper.GetAllCode, then a header insert and one line insert per detail, an
 * optional stock deduction, and a read-back of the new rows. All read-backs are merged into one
 * DataSet that is shared across bills and sites. ConfirmRd09 also validates every bill against its
 * source loan document and writes quantities back to the source lines; ConfirmRd09W does neither.
 * LogInfo records the request before any database work, and the settings come from static fields
 * read once from AppSettings.
 */
using BrilaTro.Common;
using BrilaTro.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace BrilaTro.DataProject
{
    /// <summary>
    /// Posts confirmed loan-out documents as other-outbound records (RdRecord09 / rdrecords09).
    /// Each distinct WorkPoint gets its own connection and transaction, so a failure rolls back
    /// only that site's records. Sites processed before the failure stay committed.
    /// </summary>
    public class BrrowDoc
    {
        /// <summary>
        /// 其他出库单
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// A composite format string: {0} is replaced by the WorkPoint in BuildConnString, so each
        /// site reaches its own database.
        /// </summary>
        static string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        /// <summary>
        /// Inside both confirm methods, a local variable of the same name, taken from the
        /// WorkPoint, hides this field for the rest of the bill loop.
        /// </summary>
        static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];
        static string Type = ConfigurationManager.AppSettings["Type"];
        /// <summary>
        /// Expected to hold three parts separated by '~': receive/send category code, card number
        /// key and the key passed to GetAllCode. Fewer than three parts throws IndexOutOfRange on
        /// every bill.
        /// </summary>
        static string CRNALL = ConfigurationManager.AppSettings["BrrowCRDNAME"];
        /// <summary>
        /// When "1", the auxiliary amount is also deducted from on-hand stock; otherwise zero is
        /// passed for it.
        /// </summary>
        static string iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];
        /// <summary>
        /// Only the exact string "1" switches the header posting date to the TimeREP rule. Any
        /// other value, including a missing setting (null), uses the current time.
        /// </summary>
        static string IsTimeREP= ConfigurationManager.AppSettings["IsTimeREP"];
        /// <summary>
        /// Read only when IsTimeREP is "1". It is parsed with Convert.ToDateTime under the current
        /// culture each time it is used, so a value that cannot be parsed throws and rolls back the
        /// site being processed.
        /// </summary>
        static string TimeREP = ConfigurationManager.AppSettings["TimeREP"];
        /// <summary>
        /// When "是", every bill first checks that stock consolidation is not running and aborts the
        /// site if it is.
        /// </summary>
        static string isArrange = ConfigurationManager.AppSettings["isArrange"];
        /// <summary>
        /// 审核其他出库单
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string ConfirmRd09(List<LANTAVIABrrowDoc> Bills)
        {
            // sql is reused for every statement in turn, so at any point it holds the text last
            // built. The catch blocks log that text.
            string sql = string.Empty;
            // This starts as an unopened placeholder so the finally block can always test State.
            // Each site pass replaces it with a real connection.
            SqlConnection myConn = new SqlConnection();
            // Stays null until the first read-back. After that, it accumulates header and line
            // tables from every bill of every site.
            DataSet details = null;
            int inum = 0;
            SqlCommand cmd = new SqlCommand();
            // Holds the quoted header ID list for the read-back query's IN clause. It is reset at
            // the start of each bill.
            string WorkPoints = "";
            // An empty list is rejected before any connection is opened.
            if (Bills.Count <= 0)
            {
                // Thrown before LogInfo runs, so an empty request leaves no log entry.
                throw new Exception("传送数据为空！");
            }
            // Logging comes before any connection is opened, so requests that later fail are still
            // recorded with their source codes, users and sites.
            LogInfo(Bills);
            // One transaction per site, so ID allocation, inserts and stock changes for a site
            // commit or fail together.
            foreach (var WP in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    // BuildConnString rejects WorkPoints containing connection-string separators.
                    // That exception is thrown inside this try, so it is logged and rethrown like
                    // any other site failure.
                    myConn = new SqlConnection(BuildConnString(WP));
                    myConn.Open();
                    SqlTransaction MyTrans;
                    // Every statement for this site runs on cmd with this transaction. The
                    // DBHelper calls below are handed the same command.
                    MyTrans = myConn.BeginTransaction();
                    // A new command per site means the previous site's closed connection and
                    // finished transaction are not reused.
                    cmd = new SqlCommand();
                    cmd.Transaction = MyTrans;
                    cmd.Connection = myConn;
                    // Collects validation messages. An empty string after the loop means every
                    // bill passed.
                    string issavewxc = "";
                    // Validates every bill before anything is written, so one missing or
                    // unconfirmed source document stops the whole site. All problems are joined
                    // into one message.
                    foreach (var Bill in Bills)
                    {
                        // Quotes in SourceCode are doubled so the value stays inside the SQL
                        // string literal. Only the first matching row is examined below.
                        sql = @" select cHandler
                            from HY_DZ_BorrowOut where ccode='" + (Bill.SourceCode + "").Replace("'", "''") + "'";
                        // The lookup runs through cmd, so it reads inside this site's transaction
                        // on this site's database.
                        DataTable dts = DBHelper.SQlReturnData(sql, cmd);
                        if (dts.Rows.Count==0)
                        {
                            // Messages are appended without separators other than the trailing '！'
                            // of each one.
                            issavewxc = issavewxc + "单据不存在,单号："+Bill.SourceCode+"！";
                        }
                        else if (dts.Rows[0]["cHandler"].ToString() == "")
                        {
                            // A DBNull cHandler also turns into "" through ToString, so both empty
                            // and NULL handlers count as unconfirmed.
                            issavewxc = issavewxc + "单据未审核,单号：" + Bill.SourceCode + "！";
                        }
                    }
                    if (issavewxc != "")
                    {
                        // Nothing has been written yet at this point. The rollback in the catch
                        // therefore only ends the transaction, and the joined message reaches the
                        // caller.
                        throw new Exception(issavewxc);
                    }
                    // The write pass over the same list. Bills of other sites are skipped one by
                    // one rather than filtered in advance.
                    foreach (var Bill in Bills)
                    {
                        WorkPoints = "";
                        // Only bills of the current site are written on this connection; the
                        // others wait for their own site's pass.
                        if (WP != Bill.WorkPoint)
                            continue;
                        // The consolidation check is repeated for each bill, not once per site. A
                        // bill later in the list can therefore abort a site after earlier bills
                        // were written, and those bills are rolled back too.
                        if (isArrange == "是")
                        {
                            if(DBHelper.IsInventoryConsolidation(cmd, Bill.WorkPoint) == false)
                                throw new Exception("U8正在整理现存量，请稍后再试");
                        }
                        // Takes the part after the first underscore of the WorkPoint. A WorkPoint
                        // without '_' throws here and rolls back the site.
                        string ERPDB = Bill.WorkPoint.Split('_')[1];
                        // A missing BrrowCRDNAME setting makes CRNALL null, and Split then throws
                        // NullReferenceException for the first bill written.
                        var RDNAME=CRNALL.Split('~');
                        string cRdCode = RDNAME[0];
                        string HMCode = RDNAME[1];
                        string FMCode = RDNAME[2];
                        // The line count is passed to GetAllCode so it can hand out one child ID
                        // per line.
                        inum = Bill.details.Count();//子件数量
                        // The card number is used twice: as input for the document number, and to
                        // look up the default print template further down.
                        string cCardNumber = DBHelper.GetCardNumber(HMCode, cmd);
                        // GetAllCode receives the site's database part of the WorkPoint, the key
                        // from CRNALL and the line count. The returned dictionary must contain
                        // both iFatherId and iChildId, or the indexers below throw
                        // KeyNotFoundException.
                        Dictionary<string, int> cAImcode = DBHelper.GetAllCode(ERPDB ?? "", FMCode, inum.ToString() ?? "", Bill.WorkPoint, cmd);
                        // iFatherId becomes the header ID; iChildId is the first line AutoID and
                        // is decremented after each line.
                        int ID = Convert.ToInt32(cAImcode["iFatherId"].ToString());
                        int AutoID = Convert.ToInt32(cAImcode["iChildId"].ToString());                        
                        // dtime is passed as culture-formatted text to the numbering call only.
                        // The header dates come from @GETDATE, so when the TimeREP rule applies,
                        // the document number's date and the posting date can differ.
                        DateTime dtime = DateTime.Now;
                        // The code returned here is stored in the header's cRdCode column and is
                        // also passed into the document number generation.
                        var cCode = DBHelper.GetRDCode(cRdCode, cmd);
                        // The document number is built from the card number, the current time and
                        // the category code for this site.
                        var cRdCodes = DBHelper.GetAllRDCode(cCardNumber, dtime.ToString() ?? "", "admin", cCode, Bill.WorkPoint, cmd);
                        var plist= new LANTAVIAUserInfo();
                        // The same UserName fills both cHandler and cMaker, so the maker and the
                        // checker of the new document are one user.
                        plist = DBHelper.GetPersonInfo(Bill.User, cmd);
                        var VT_ID =DBHelper.GetDefaultTemplate(cCardNumber,cmd);
                        // A fresh key for each bill. All lines of the bill share it in
                        // UpdateCurrentStockCCGC, while lines of different bills do not share one.
                        VouchKey vouchKey = new VouchKey();
                        // The key is set to 1 and shared by all lines of this bill in the stock
                        // update.
                        vouchKey.ID = vouchKey.ID + 1;

                        // INSERT ... SELECT from the source document: if no source row matches
                        // SourceCode, no header is inserted and no error is raised here.
                        sql = @"INSERT INTO dbo.RdRecord09
                            ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cWhCode ,dDate ,cCode ,
                              cRdCode ,cDepCode ,cHandler ,bTransFlag ,cMaker ,dVeriDate ,bpufirst ,
                              biafirst ,VT_ID ,bIsSTQc ,bFromPreYear ,bIsComplement ,iDiscountTaxType ,
                              iBG_OverFlag ,cBG_Auditor ,cBG_AuditTime ,ControlResult ,ireturncount ,
                              iverifystate ,iswfcontrolled ,cModifyPerson ,dnmaketime ,dnverifytime ,
                              iPrintCount,cBusCode )
                    select @ID,0,'09','其他出库','借出借用单',@cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,
                    		@cRdCode,@cDepCode,@cHandler,0,@cMaker,CONVERT(NVARCHAR(10),@GETDATE,23),0,
                    		0,@VT_ID,0,0,0,0,
                    		0,'','',-1,0,
                    		0,0,'',@GETDATE,@GETDATE,0,@cBusCode 
                            from HY_DZ_BorrowOut where ccode=@SourceCode
    ";
                        // The command is shared with DBHelper calls and with earlier bills, so
                        // clearing it prevents parameter name clashes with previous statements.
                        cmd.Parameters.Clear();
                        // SqlClient accepts a parameter name without '@' and binds it to
                        // @SourceCode in the statement.
                        cmd.Parameters.Add(new SqlParameter("SourceCode", Bill.SourceCode));
                        cmd.Parameters.Add(new SqlParameter("@ID", ID));
                        cmd.Parameters.Add(new SqlParameter("@cWhCode", Bill.WHCode));
                        // Note the crossover: @cCode receives the generated document number and
                        // @cRdCode the category code. This is the reverse of the local names'
                        // pattern.
                        cmd.Parameters.Add(new SqlParameter("@cCode", cRdCodes));
                        cmd.Parameters.Add(new SqlParameter("@cRdCode", cCode));
                        cmd.Parameters.Add(new SqlParameter("@cDepCode", Bill.DepCode));
                        cmd.Parameters.Add(new SqlParameter("@cHandler", plist.UserName));
                        cmd.Parameters.Add(new SqlParameter("@cMaker", plist.UserName));
                        cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                        // Storing the source code in cBusCode is what lets the read-back query
                        // return it as SourceCode.
                        cmd.Parameters.Add(new SqlParameter("@cBusCode", Bill.SourceCode));

                        // Posting date override. If TimeREP is in the current month and already
                        // past, the date becomes the first of the next month at midnight. For
                        // example, TimeREP on the 20th, now the 25th: day 20 + (1 - 20) gives the
                        // 1st, then AddMonths(1) gives the 1st of next month. If it is still
                        // ahead, or TimeREP's month is earlier, now is used; otherwise TimeREP
                        // itself. The year and month are compared together.
                        if (IsTimeREP == "1")
                        {
                            // TimeREP is parsed again for every comparison. Only year and month
                            // are tested here, not the day, so any TimeREP in the current calendar
                            // month takes this branch.
                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                            {
                                if (Convert.ToDateTime(TimeREP)<DateTime.Now)
                                {
                                    // This branch passes a DateTime; the others pass a formatted
                                    // string. In the SQL, dDate and dVeriDate keep only the date
                                    // through CONVERT style 23, while dnmaketime and dnverifytime
                                    // get the full value, here midnight of the 1st.
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", 
                                        Convert.ToDateTime(TimeREP).AddDays(1- Convert.ToDateTime(TimeREP).Day).AddMonths(1)
                                        ));
                                }
                                else
                                {
                                    // TimeREP later this month, e.g. TimeREP on the 28th and now
                                    // the 10th: the header is dated now, not on the 28th.
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                                
                            }
                            else
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                {
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                                else
                                {
                                    // TimeREP in a later month than now: the header is dated at
                                    // TimeREP, e.g. TimeREP on the 5th of next month gives that
                                    // date even though it lies ahead.
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                            }
                        }
                        else
                        {
                            // The 'yyyy-MM-dd HH:mm:ss' text is converted by SQL Server when it is
                            // used in CONVERT and in the datetime columns.
                            cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                        }                        
                        cmd.CommandText = sql;
                        // The real SQL error is not passed on; only the SQL text is logged, and
                        // the caller gets a generic message.
                        try
                        {
                            // A header that matches no source row affects zero rows without
                            // raising an error. The lines are still inserted against this ID
                            // afterwards.
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                            log.Error("生成其他出库单失败！SQL：\r\n" + sql);
                            throw new Exception("程序异常，请联系开发人员！");
                        }
                        // Lines are written in list order. Each line's insert, remainder
                        // adjustment, source write-back and stock change all finish before the
                        // next line starts.
                        foreach (var details1 in Bill.details)
                        {
                            // Runs once per line, before the insert that uses the free items.
                            DBHelper.ISCFREE(details1.cFree1, details1.cFree2, details1.cFree3, details1.cFree4, details1.cFree5, details1.cFree6,
                                details1.cFree7, details1.cFree8, details1.cFree9, details1.cFree10, cmd);
                            // The SELECT draws from HY_DZ_BorrowOuts by the source line AutoID. If
                            // no source line has that ID, nothing is inserted, and the steps that
                            // follow still run for this detail.
                            sql = @"INSERT INTO dbo.rdrecords09
                                        ( AutoID ,ID ,cInvCode ,iQuantity ,iFlag ,bLPUseFree ,iRSRowNO ,iOriTrackID ,cBatch,iNum,cItemCode,
                                          bCosting ,bVMIUsed ,iExpiratDateCalcu ,iordertype ,isotype ,irowno ,iposflag,iDebitIDs ,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                                select @AutoID,@ID,@cInvCode,@iQuantity,0,0,0,0,@cBatch,@iNNum,@cItemCode,
                                		1,0,0,0,0,@irowno,1,@iDebitIDs,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10 
                                            from HY_DZ_BorrowOuts where  AutoID= @SourceDetailID
";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@SourceDetailID", details1.SourceDetailID));
                            // AutoID starts at iChildId for the first line and drops by one after
                            // each line. For example, iChildId 500 with three lines gives 500, 499
                            // and 498.
                            cmd.Parameters.Add(new SqlParameter("@AutoID", AutoID));
                            cmd.Parameters.Add(new SqlParameter("@ID", ID));
                            cmd.Parameters.Add(new SqlParameter("@cInvCode", details1.InvCode));
                            // The quantity is passed as a typed parameter here. The write-back
                            // below puts the same value into SQL text instead.
                            cmd.Parameters.Add(new SqlParameter("@iQuantity", details1.Quantity));
                            // Zero amount is stored as NULL in iNum rather than 0.
                            if (details1.Amount==0)
                            {
                                cmd.Parameters.Add(new SqlParameter("@iNNum", DBNull.Value));
                            }
                            else
                            {
                                // Amounts are stored as two-place text, for example 3.456 becomes
                                // "3.46". The stock update later uses details1.Amount itself, not
                                // this rounded text, unless the remainder step has rewritten
                                // Amount.
                                cmd.Parameters.Add(new SqlParameter("@iNNum", details1.Amount.ToString("0.00")));
                            }
                            // Sequence is stored as irowno and comes back as Sequence in the line
                            // result set.
                            cmd.Parameters.Add(new SqlParameter("@irowno", details1.Sequence));
                            // iDebitIDs links the new line to the source line. The remainder query
                            // below and the result query read it back.
                            cmd.Parameters.Add(new SqlParameter("@iDebitIDs", details1.SourceDetailID));
                            cmd.Parameters.Add(new SqlParameter("@cBatch", details1.BatchCode));
                            // ProjectCode is stored as cItemCode and returned as ProjectCode, with
                            // NULL read back as an empty string.
                            cmd.Parameters.Add(new SqlParameter("@cItemCode", details1.ProjectCode));
                            // Empty free item values are written as NULL; a null value is passed
                            // as is.
                            if (details1.cFree1 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree1", details1.cFree1));
                            }
                            // The same empty-to-NULL rule repeats for each of the ten free items,
                            // so they read back as empty strings through the isnull calls in the
                            // result query.
                            if (details1.cFree2 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree2", details1.cFree2));
                            }
                            if (details1.cFree3 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree3", details1.cFree3));
                            }
                            if (details1.cFree4 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree4", details1.cFree4));
                            }
                            if (details1.cFree5 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree5", details1.cFree5));
                            }
                            if (details1.cFree6 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree6", details1.cFree6));
                            }
                            if (details1.cFree7 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree7", details1.cFree7));
                            }
                            if (details1.cFree8 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree8", details1.cFree8));
                            }
                            if (details1.cFree9 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree9", details1.cFree9));
                            }
                            if (details1.cFree10 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree10", details1.cFree10));
                            }
                            cmd.CommandText = sql;
                            try
                            {
                                // Line insert errors are reported the same way as header errors:
                                // the SQL text is logged and the caller gets a generic message.
                                // Everything written for the site is rolled back.
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception)
                            {
                                log.Error("生成其他出库单表体失败！SQL：\r\n" + sql);
                                throw new Exception("程序异常，请联系开发人员！");
                            }
                            // Sums iNum already posted against this source line across all
                            // rdrecords09 rows, including the one just inserted. SiNum is what is
                            // left of the source iNum.
                            sql = @"select isnull(iQtyRK,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from HY_DZ_BorrowOutBacks a
                        LEFT JOIN (select sum(iNum) NiNum,iDebitIDs from rdrecords09 GROUP BY iDebitIDs) b on a.AutoID=b.iDebitIDs
                        where  a.AutoID='" + (details1.SourceDetailID + "").Replace("'", "''") + "'";
                            // The remainder data is read from HY_DZ_BorrowOutBacks, while the
                            // quantity write-back below updates HY_DZ_BorrowOuts. Both are keyed
                            // by the same SourceDetailID.
                            DataTable dtble = DBHelper.SQlReturnData(sql, cmd);
                            // When no row matches the source line, no remainder is applied and the
                            // line keeps its own amount.
                            if (dtble != null && dtble.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dtble.Rows)
                                {
                                    // Once the returned quantity equals the source quantity, any
                                    // rounding leftover of the auxiliary amount is added to this
                                    // line. For example, source iNum 10 and posted lines totalling
                                    // 9.99 give SiNum 0.01, which is added to this row and to
                                    // details1.Amount. The stock update below then deducts the
                                    // adjusted amount.
                                    if (Convert.ToDecimal(dr["fOutQuantity"].ToString()) == Convert.ToDecimal(dr["iQuantity"].ToString()) && Convert.ToDecimal(dr["iNum"].ToString()) != 0 && Convert.ToDecimal(dr["SiNum"].ToString()) != 0)
                                    {
                                        // The remainder comes from the database as a decimal and
                                        // is concatenated straight into the SQL.
                                        sql = "Update rdrecords09 set iNum=isnull(iNum,0)+(" + dr["SiNum"].ToString() + ") where autoid='" + AutoID.ToString() + "' ";
                                        // The amount is rounded to two places before the remainder
                                        // is added, so the in-memory amount equals the stored
                                        // iNum. For example, 2.004 stored as 2.00 plus SiNum 0.01
                                        // gives 2.01 in both places.
                                        details1.Amount = Convert.ToDecimal(details1.Amount.ToString("0.00")) + Convert.ToDecimal(dr["SiNum"].ToString());
                                        // A failure here is raised by DBHelper with the given
                                        // message and rolls back the whole site.
                                        DBHelper.CmdExecuteNonQuery(sql, cmd, "辅计量余数处理失败！");
                                    }
                                }
                            }
                            // Adds this line's quantity to the source line's out quantity;
                            // Quantity is concatenated with the current culture's number format.
                            sql = @"UPDATE a SET iQtyOut=ISNULL(iQtyOut,0)+" + details1.Quantity + @" 
                                FROM dbo.HY_DZ_BorrowOuts a
                                WHERE a.Autoid='" + (details1.SourceDetailID + "").Replace("'", "''") + "'";
                            // The write-back runs after the insert and the remainder step, and it
                            // runs for every detail, whether or not the line insert found its
                            // source row.
                            DBHelper.CmdExecuteNonQuery(sql, cmd, "回写借入单数量失败！");

                            // The stock change is negative because this is an outbound document.
                            // The auxiliary amount is deducted only when iscurrinum is "1".
                            if (Bill.UpdateStock)
                            {
                                // The three key fields are set again for each line with the same
                                // values. They describe the unaccounted-voucher table that the
                                // stock helper writes to.
                                vouchKey.cBustypeUN = "调拨出库";
                                vouchKey.cVouchTypeUN = "09";
                                vouchKey.TableName = "IA_ST_UnAccountVouch09";
                                // For example, Quantity 5 and Amount 2 with iscurrinum "1" pass -5
                                // and -2. The final two arguments are the header ID and this
                                // line's AutoID, so the stock entry points back to the exact line.
                                // Amount here already includes any remainder added above.
                                DBHelper.UpdateCurrentStockCCGC(cmd, details1.InvCode, Bill.WHCode, details1.BatchCode, 0 - details1.Quantity, iscurrinum=="1"? 0 - details1.Amount : 0, details1.cFree1, details1.cFree2,
                                     details1.cFree3, details1.cFree4, details1.cFree5, details1.cFree6, details1.cFree7, details1.cFree8,
                                     details1.cFree9, details1.cFree10, "", vouchKey, "", "", "", "",
                                     0, 0, 0, 0, 0, 0, 0, 0, ID, AutoID);
                            }
                            // The value is reassigned for every line, but all lines of a bill
                            // share one ID, so after the loop it holds this bill's ID once.
                            WorkPoints = "'" + ID.ToString() + "',";
                            // Each line gets the next lower AutoID, counting down from iChildId.
                            AutoID--;
                        }
                        // Two result sets: headers and lines. Merged into one DataSet across bills
                        // and sites, then converted to JSON grouped by IDs.
                        sql = @"  
                            select DISTINCT a.ID as ID,a.ID as IDs,cBusCode as SourceCode ,
                           cCode as OtherOutCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,d.cWhName WHName,
                            cSource as SourceType,cMaker as CreateUser,dnmaketime as CreateDateTime,
                            cHandler as Checker,dnverifytime as CheckDateTime
                            from rdrecord09 a
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            WHERE a.ID in ({0})

                           select DISTINCT a.ID as IDs,b.AutoID as DetailID,irowno as Sequence,b.cInvCode as InvCode 
                           ,iQuantity as Quantity,b.iDebitIDs as SourceDetailID,iNum as Amount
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
                            from rdrecord09 a
                            left join rdrecords09 b on a.ID=b.ID
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                             WHERE a.ID in ({0})";
                        // WorkPoints holds a single quoted ID with a trailing comma, so the
                        // trailing comma is trimmed to form a valid IN list.
                        sql =  string.Format(sql, WorkPoints.TrimEnd(','));
                        // The first result set initialises the DataSet; later ones are merged into
                        // it so all bills and sites appear in the returned JSON.
                        if (details != null)
                        {
                            // DataSet.Merge matches tables by name, so each bill's headers and
                            // lines are added to the same two tables already in the DataSet.
                            details.Merge(DBHelper.SQlReturnDataSet(sql, cmd));
                        }
                        else
                        {
                            // The read-back runs inside the open transaction, so it sees this
                            // bill's uncommitted rows.
                            details = DBHelper.SQlReturnDataSet(sql, cmd);
                        }
                        // Leaves the shared command as plain text with no parameters before the
                        // next bill's DBHelper calls.
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                    }
                    // Commits only after every bill of this site has been written and read back.
                    cmd.Transaction.Commit();
                }
                catch (Exception e)
                {
                    // Rollback covers everything written for this site; sites committed earlier
                    // are not undone.
                    if (cmd.Transaction != null)
                    {
                        // Rollback undoes this site's headers, lines, source write-backs and stock
                        // changes together.
                        cmd.Transaction.Rollback();
                    }
                    log.Error(e.Message);
                    // Only the message is carried into the new exception. The loop ends here, so
                    // sites that come after the failing one in the Distinct order are never
                    // processed.
                    throw new Exception(e.Message);
                }
                finally
                {
                    // Runs on success and failure alike, so each site's connection is released
                    // before the next site starts.
                    if (myConn.State == System.Data.ConnectionState.Open)
                    {
                        myConn.Close();

                    }
                    // Dispose is called even when Open failed, so each connection object is
                    // released before the next site creates its own.
                    myConn.Dispose();
                }
            }
            // If every bill's inserts matched nothing, details may still hold empty tables; it is
            // never null here because the list is non-empty.
            return JSON.DataSetToJson(details, "details", "IDs");
        }

        /// <summary>
        /// 审核其他出库单--外仓
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string ConfirmRd09W(List<LANTAVIABrrowDoc> Bills)
        {
            string sql = string.Empty;
            SqlConnection myConn = new SqlConnection();
            DataSet details = null;
            int inum = 0;
            SqlCommand cmd = new SqlCommand();
            string WorkPoints = "";
            // Same empty-list rule as ConfirmRd09, checked before anything is logged.
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            LogInfo(Bills);
            // Same per-site transaction scheme as ConfirmRd09.
            foreach (var WP in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    myConn = new SqlConnection(BuildConnString(WP));
                    myConn.Open();
                    SqlTransaction MyTrans;
                    MyTrans = myConn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = MyTrans;
                    cmd.Connection = myConn;
                    // There is no validation pass against HY_DZ_BorrowOut here, so bills are
                    // written without checking for a source document or a confirmed handler.
                    foreach (var Bill in Bills)
                    {
                        WorkPoints = "";
                        if (WP != Bill.WorkPoint)
                            continue;
                        if (isArrange == "是")
                        {
                            if (DBHelper.IsInventoryConsolidation(cmd, Bill.WorkPoint) == false)
                                throw new Exception("U8正在整理现存量，请稍后再试");
                        }
                        // As in ConfirmRd09, a WorkPoint without '_' throws here, and the site is
                        // rolled back.
                        string ERPDB = Bill.WorkPoint.Split('_')[1];
                        var RDNAME = CRNALL.Split('~');
                        string cRdCode = RDNAME[0];
                        string HMCode = RDNAME[1];
                        string FMCode = RDNAME[2];
                        inum = Bill.details.Count();//子件数量
                        string cCardNumber = DBHelper.GetCardNumber(HMCode, cmd);
                        // Allocation works as in ConfirmRd09. iFatherId becomes the header ID and
                        // iChildId the first line's AutoID, counting down.
                        Dictionary<string, int> cAImcode = DBHelper.GetAllCode(ERPDB ?? "", FMCode, inum.ToString() ?? "", Bill.WorkPoint, cmd);
                        int ID = Convert.ToInt32(cAImcode["iFatherId"].ToString());
                        int AutoID = Convert.ToInt32(cAImcode["iChildId"].ToString());
                        DateTime dtime = DateTime.Now;
                        var cCode = DBHelper.GetRDCode(cRdCode, cmd);
                        var cRdCodes = DBHelper.GetAllRDCode(cCardNumber, dtime.ToString() ?? "", "admin", cCode, Bill.WorkPoint, cmd);
                        var plist = new LANTAVIAUserInfo();
                        plist = DBHelper.GetPersonInfo(Bill.User, cmd);
                        var VT_ID = DBHelper.GetDefaultTemplate(cCardNumber, cmd);
                        VouchKey vouchKey = new VouchKey();
                        // One key per bill, set to 1 and shared by all of its lines in the stock
                        // updates.
                        vouchKey.ID = vouchKey.ID + 1;

                        // This INSERT ... SELECT has no FROM clause, so it always inserts exactly
                        // one header row. cSource is '库存' and cBusCode is NULL, so SourceCode
                        // reads back as null.
                        sql = @"INSERT INTO dbo.RdRecord09
                            ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cWhCode ,dDate ,cCode ,
                              cRdCode ,cDepCode ,cHandler ,bTransFlag ,cMaker ,dVeriDate ,bpufirst ,
                              biafirst ,VT_ID ,bIsSTQc ,bFromPreYear ,bIsComplement ,iDiscountTaxType ,
                              iBG_OverFlag ,cBG_Auditor ,cBG_AuditTime ,ControlResult ,ireturncount ,
                              iverifystate ,iswfcontrolled ,cModifyPerson ,dnmaketime ,dnverifytime ,
                              iPrintCount,cBusCode )
                    select @ID,0,'09','其他出库','库存',@cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,
                    		@cRdCode,@cDepCode,@cHandler,0,@cMaker,CONVERT(NVARCHAR(10),@GETDATE,23),0,
                    		0,@VT_ID,0,0,0,0,
                    		0,'','',-1,0,
                    		0,0,'',@GETDATE,@GETDATE,0,null
    ";
                        // No @SourceCode or @cBusCode is added because this header statement does
                        // not reference them.
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SqlParameter("@ID", ID));
                        cmd.Parameters.Add(new SqlParameter("@cWhCode", Bill.WHCode));
                        cmd.Parameters.Add(new SqlParameter("@cCode", cRdCodes));
                        cmd.Parameters.Add(new SqlParameter("@cRdCode", cCode));
                        cmd.Parameters.Add(new SqlParameter("@cDepCode", Bill.DepCode));
                        cmd.Parameters.Add(new SqlParameter("@cHandler", plist.UserName));
                        cmd.Parameters.Add(new SqlParameter("@cMaker", plist.UserName));
                        cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                        // Same posting-date rule as ConfirmRd09, driven by IsTimeREP and TimeREP.
                        if (IsTimeREP == "1")
                        {
                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                {
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE",
                                        Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)
                                        ));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                }

                            }
                            else
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                {
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                            }
                        }
                        else
                        {
                            cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                        }
                        cmd.CommandText = sql;
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                            log.Error("生成其他出库单失败！SQL：\r\n" + sql);
                            // Header errors here are also logged with the SQL text and replaced by
                            // the generic message, which rolls back the site.
                            throw new Exception("程序异常，请联系开发人员！");
                        }
                        foreach (var details1 in Bill.details)
                        {
                            DBHelper.ISCFREE(details1.cFree1, details1.cFree2, details1.cFree3, details1.cFree4, details1.cFree5, details1.cFree6,
                                details1.cFree7, details1.cFree8, details1.cFree9, details1.cFree10, cmd);
                            // Plain INSERT with values and no source row, so one line is always
                            // written per detail unless the insert fails.
                            sql = @"INSERT INTO dbo.rdrecords09
                                        ( AutoID ,ID ,cInvCode ,iQuantity ,iFlag ,bLPUseFree ,iRSRowNO ,iOriTrackID ,cBatch,iNum,cItemCode,
                                          bCosting ,bVMIUsed ,iExpiratDateCalcu ,iordertype ,isotype ,irowno ,iposflag ,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                                select @AutoID,@ID,@cInvCode,@iQuantity,0,0,0,0,@cBatch,@iNNum,@cItemCode,
                                		1,0,0,0,0,@irowno,1,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10 
";
                            // No @iDebitIDs or @SourceDetailID is bound, because this line insert
                            // neither reads a source line nor links to one.
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@AutoID", AutoID));
                            cmd.Parameters.Add(new SqlParameter("@ID", ID));
                            cmd.Parameters.Add(new SqlParameter("@cInvCode", details1.InvCode));
                            cmd.Parameters.Add(new SqlParameter("@iQuantity", details1.Quantity));
                            if (details1.Amount == 0)
                            {
                                cmd.Parameters.Add(new SqlParameter("@iNNum", DBNull.Value));
                            }
                            else
                            {
                                // As in ConfirmRd09, a zero amount becomes NULL and any other
                                // amount is stored as two-place text. There is no remainder
                                // adjustment in this method, so the stock update uses the original
                                // Amount.
                                cmd.Parameters.Add(new SqlParameter("@iNNum", details1.Amount.ToString("0.00")));
                            }
                            cmd.Parameters.Add(new SqlParameter("@irowno", details1.Sequence));
                            cmd.Parameters.Add(new SqlParameter("@cBatch", details1.BatchCode));
                            cmd.Parameters.Add(new SqlParameter("@cItemCode", details1.ProjectCode));
                            if (details1.cFree1 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree1", details1.cFree1));
                            }
                            if (details1.cFree2 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree2", details1.cFree2));
                            }
                            if (details1.cFree3 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree3", details1.cFree3));
                            }
                            if (details1.cFree4 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree4", details1.cFree4));
                            }
                            if (details1.cFree5 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree5", details1.cFree5));
                            }
                            if (details1.cFree6 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree6", details1.cFree6));
                            }
                            if (details1.cFree7 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree7", details1.cFree7));
                            }
                            if (details1.cFree8 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree8", details1.cFree8));
                            }
                            if (details1.cFree9 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree9", details1.cFree9));
                            }
                            if (details1.cFree10 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree10", details1.cFree10));
                            }
                            cmd.CommandText = sql;
                            try
                            {
                                // After this insert, the only further step for the line is the
                                // optional stock change. Nothing is written back to a loan
                                // document.
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception)
                            {
                                log.Error("生成其他出库单表体失败！SQL：\r\n" + sql);
                                throw new Exception("程序异常，请联系开发人员！");
                            }                           
                            // Same negative stock change as ConfirmRd09, booked under the business
                            // type '其他出库'.
                            if (Bill.UpdateStock)
                            {
                                // The business type here is '其他出库', while ConfirmRd09 uses '调拨出库'.
                                // Both use voucher type 09 and the same unaccounted-voucher table.
                                vouchKey.cBustypeUN = "其他出库";
                                vouchKey.cVouchTypeUN = "09";
                                vouchKey.TableName = "IA_ST_UnAccountVouch09";
                                DBHelper.UpdateCurrentStockCCGC(cmd, details1.InvCode, Bill.WHCode, details1.BatchCode, 0- details1.Quantity, iscurrinum == "1" ? 0-details1.Amount : 0, details1.cFree1, details1.cFree2,
                                     details1.cFree3, details1.cFree4, details1.cFree5, details1.cFree6, details1.cFree7, details1.cFree8,
                                     details1.cFree9, details1.cFree10, "", vouchKey, "", "", "", "",
                                     0, 0, 0, 0, 0, 0, 0, 0, ID, AutoID);
                            }
                            // All lines of the bill share ID, so this ends with the bill's single
                            // quoted ID.
                            WorkPoints = "'" + ID.ToString() + "',";
                            // Each line gets the next lower AutoID, counting down from iChildId.
                            AutoID--;
                        }
                        sql = @"  
                            select DISTINCT a.ID as ID,a.ID as IDs,cBusCode as SourceCode ,
                           cCode as OtherOutCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,d.cWhName WHName,
                            cSource as SourceType,cMaker as CreateUser,dnmaketime as CreateDateTime,
                            cHandler as Checker,dnverifytime as CheckDateTime
                            from rdrecord09 a
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            WHERE a.ID in ({0})

                           select DISTINCT a.ID as IDs,b.AutoID as DetailID,irowno as Sequence,b.cInvCode as InvCode 
                           ,iQuantity as Quantity,b.iDebitIDs as SourceDetailID,iNum as Amount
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
                            from rdrecord09 a
                            left join rdrecords09 b on a.ID=b.ID
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                             WHERE a.ID in ({0})";
                        // Same IN list construction as ConfirmRd09; iDebitIDs and therefore
                        // SourceDetailID come back NULL for these lines.
                        sql = string.Format(sql, WorkPoints.TrimEnd(','));
                        // The merge combines these results with those of earlier bills and sites,
                        // exactly as in ConfirmRd09.
                        if (details != null)
                        {
                            details.Merge(DBHelper.SQlReturnDataSet(sql, cmd));
                        }
                        else
                        {
                            details = DBHelper.SQlReturnDataSet(sql, cmd);
                        }
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                    }
                    // The site's writes become visible to other connections only at this commit. A
                    // failure at a later site does not undo them.
                    cmd.Transaction.Commit();
                }
                catch (Exception e)
                {
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    log.Error(e.Message);
                    // As in ConfirmRd09, only the message survives, and processing stops at the
                    // failing site.
                    throw new Exception(e.Message);
                }
                finally
                {
                    if (myConn.State == System.Data.ConnectionState.Open)
                    {
                        myConn.Close();

                    }
                    // Each site's connection is closed and disposed before the next WorkPoint is
                    // opened.
                    myConn.Dispose();
                }
            }
            // The JSON is keyed on the IDs column. Headers from different sites come back in the
            // order the sites and bills were processed.
            return JSON.DataSetToJson(details, "details", "IDs");
        }

        /// <summary>
        /// 按站点生成连接字符串
        /// </summary>
        /// <param name="workPoint"></param>
        /// <returns></returns>
        private static string BuildConnString(string workPoint)
        {
            // A null WorkPoint becomes an empty string, which passes the character check and is
            // handed to ConnectionStringFor.
            string value = workPoint ?? "";
            // Semicolons, equals signs, quotes and NUL are refused, so the WorkPoint cannot end
            // one connection-string keyword and start another when it is placed into the format.
            if (value.IndexOfAny(new[] { ';', '=', '\'', '"', '\0' }) >= 0)
            {
                // The rejected value is included in the message, which the confirm methods log and
                // pass on to the caller.
                throw new Exception("站点编号无效：" + value);
            }
            // The configured ERPConnStr and the checked WorkPoint are combined by DBHelper. This
            // is the only place the confirm methods get a connection string.
            return DBHelper.ConnectionStringFor(connString, value);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="Bills"></param>
        private void LogInfo(List<LANTAVIABrrowDoc> Bills)
        {
            string lineInfo = string.Empty;
            string singleInfo = string.Empty;
            foreach (LANTAVIABrrowDoc doc in Bills)
            {
                
                    // Each bill adds one line starting with a line break. The whole request
                    // therefore goes out as a single log entry, one line per bill, beginning with
                    // an empty line.
                    lineInfo += "\r\n 借用单号：" + doc.SourceCode + "，用户：" + doc.User + "，站点：" + doc.WorkPoint;
            }

            // Written at Info level through the class logger, before any site is opened, so it
            // appears even when the first connection fails.
            log.Info(lineInfo);
            // singleInfo is never filled, so this always logs an empty message.
            log.Info(singleInfo);
        }



    }
}
