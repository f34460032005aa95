/*
 * Creates RdRecord08 inbound vouchers (bRdFlag 1, type '08') from LANTAVIAReturnDoc bills and
 * returns the created vouchers as JSON. Bills are grouped by WorkPoint: each distinct work point
 * gets its own connection and transaction, and each bill in it gets one header row plus one
 * rdrecords08 row per detail, with IDs, codes and user data fetched through DBHelper on one shared
 * SqlCommand. ConfirmRd08 ties the voucher to a source loan, writes the returned quantity back and
 * settles the secondary-unit remainder, while ConfirmRd08W writes a standalone voucher without
 * those steps. Both read the new rows back and merge them into one DataSet that is turned into
 * JSON at the end.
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
    /// Holds no instance state; every setting is a static field read from appSettings once, when
    /// the class is first used, so configuration changes need a restart to take effect.
    /// </summary>
    public class ReturnDoc
    {
        /// <summary>
        /// Logger named after this class; used for the failing SQL text and the messages of refused
        /// bills.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Base ERP connection string; each work point gets its own string from
        /// DBHelper.ConnectionStringFor with this as input.
        /// </summary>
        private static readonly string connString = ConfigurationManager.AppSettings["ERPConnStr"];//ERP
        /// <summary>
        /// Both confirm methods declare a local ERPDB taken from the WorkPoint, which hides this
        /// field inside them.
        /// </summary>
        private static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];//ERP
        private static readonly string Type = ConfigurationManager.AppSettings["Type"];
        /// <summary>
        /// When "1", the line's Amount is passed to the stock update as well as the quantity; any
        /// other value passes 0.
        /// </summary>
        private static readonly string iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];
        /// <summary>
        /// Three parts separated by '~': the record type for GetRDCode, the name for GetCardNumber
        /// and the code for GetAllCode, in that order. Fewer than three parts throws
        /// IndexOutOfRangeException at the first bill, which rolls that work point back.
        /// </summary>
        private static readonly string CRNALL = ConfigurationManager.AppSettings["ReturnCRDNAME"];
        /// <summary>
        /// When set to "是", each bill first asks DBHelper.IsInventoryConsolidation and is refused
        /// if it returns false.
        /// </summary>
        private static readonly string isArrange = ConfigurationManager.AppSettings["isArrange"];
        /// <summary>
        /// "1" turns on the posting-date override driven by TimeREP.
        /// </summary>
        private static readonly string IsTimeREP = ConfigurationManager.AppSettings["IsTimeREP"];
        /// <summary>
        /// Parsed with Convert.ToDateTime on every bill; an unparsable value throws and rolls the
        /// work point back, while a missing value parses as DateTime.MinValue.
        /// </summary>
        private static readonly string TimeREP = ConfigurationManager.AppSettings["TimeREP"];

        /// <summary>
        /// 借出借用单--审核(RD08)
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string ConfirmRd08(List<LANTAVIAReturnDoc> Bills)
        {
            // Sql, DS and cmd outlive the loops: DS gathers the results of every bill of every
            // work point, and cmd is replaced for each work point.
            var Sql = string.Empty;
            DataSet DS = null;
            SqlConnection conn = new SqlConnection();
            int detailCount = 0;
            SqlCommand cmd = new SqlCommand();
            // One pass per distinct WorkPoint, so bills sharing a work point run in one
            // transaction. A failure rethrows at once: work points committed earlier stay
            // committed, later ones are never started, and no JSON is returned.
            foreach (var item in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    // The connection string is derived per work point, so each work point writes
                    // to its own database.
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, item));
                    conn.Open();
                    // Every command for this work point runs on this transaction through cmd,
                    // including the DBHelper calls that receive cmd.
                    SqlTransaction tran = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = tran;
                    cmd.Connection = conn;
                    // Walks the whole list for each work point and skips bills of other work
                    // points, so bills keep their input order within a work point.
                    foreach (var t in Bills)
                    {
                        // Reset per bill, so the read-back query below sees only this bill's
                        // header ID.
                        var IDs = "";
                        if (item == t.WorkPoint)
                        {
                            if (isArrange == "是")
                            {
                                // Checked per bill, before any row for the bill is written.
                                if (!DBHelper.IsInventoryConsolidation(cmd, t.WorkPoint))
                                {
                                    throw new Exception("U8正在整理现存量，请稍后再试");
                                }
                            }
                            // Second '_'-separated part of the WorkPoint, passed to GetAllCode; a
                            // WorkPoint without '_' throws IndexOutOfRangeException here.
                            string ERPDB = t.WorkPoint.Split('_')[1];
                            // Number of detail lines, passed to GetAllCode as a string, presumably
                            // to size the block of child IDs.
                            detailCount = t.details.Count();
                            var dsr = CRNALL.Split('~');
                            var RdsType = dsr[0];
                            var CreateName = dsr[1];
                            var ccode = dsr[2];
                            var cardNumber = DBHelper.GetCardNumber(CreateName, cmd);
                            // GetAllCode returns a dictionary keyed "iFatherId" and "iChildId"; a
                            // missing key throws KeyNotFoundException.
                            Dictionary<string, int> Codes = DBHelper.GetAllCode(ERPDB ?? "", ccode, detailCount.ToString() ?? "", t.WorkPoint, cmd);
                            // Header ID used for the header row, every detail row of this bill,
                            // the stock update and the read-back query.
                            int RdsAutoID = Convert.ToInt32(Codes["iFatherId"].ToString());
                            // First detail AutoID; it is decremented after each detail, so lines
                            // take descending IDs.
                            int RdsDetailAutoID = Convert.ToInt32(Codes["iChildId"].ToString());
                            DateTime time = DateTime.Now;
                            var RdsCode = DBHelper.GetRDCode(RdsType, cmd);
                            // Voucher number (cCode) built from the card number, the current time
                            // as text, "admin", the record code and the work point.
                            var Rds_cVouchCode = DBHelper.GetAllRDCode(cardNumber, time.ToString() ?? "", "admin", RdsCode, t.WorkPoint, cmd);
                            LANTAVIAUserInfo userinfo = new LANTAVIAUserInfo();
                            // Supplies UserName, written as both handler and maker of the header.
                            userinfo = DBHelper.GetPersonInfo(t.User, cmd); ;
                            var VT_ID = DBHelper.GetDefaultTemplate(cardNumber, cmd);
                            // One key object per bill; its three fields are set again for each
                            // detail right before the stock update.
                            VouchKey keyUnAccount = new VouchKey();
                            #region 生成“RdRecord08”表头数据
                            // Header fields come from the parameters. The SELECT over
                            // HY_DZ_BorrowOut only gates the insert on the source loan existing:
                            // an unknown SourceCode inserts no header and the bill is refused. dDate
                            // and dVeriDate keep only the date part (style 23) of @GETDATE, while
                            // the make and verify times keep the full value.
                            Sql = @"INSERT INTO dbo.RdRecord08
                        (ID,bRdFlag,cVouchType,cBusType,cSource,cBusCode,cWhCode,dDate,cCode,cRdCode,
                        cHandler,cMemo,bTransFlag,cMaker,dVeriDate,bpufirst,biafirst,VT_ID,bIsSTQc,bOMFirst,
                        bFromPreYear,bIsComplement,iDiscountTaxType,ireturncount,
                        iverifystate,iswfcontrolled,dnmaketime,dnverifytime,bredvouch,cSourceLs,cDepCode)
                    select @ID,1,'08','其他入库','借出借用单',@cBusCode,@cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,
                    		@cHandler,@cMemo,'0',@cMaker,CONVERT(NVARCHAR(10),@GETDATE,23),'0','0',
                    		@VT_ID,'0','0','0','0','0','0','0','0',@GETDATE,@GETDATE,'0','1',@cDepCode 
                    from HY_DZ_BorrowOut where ccode=@SourceCode";
                            // Clear first: the DBHelper calls above ran on the same command, and
                            // any parameters they left would clash with this statement's names.
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@SourceCode", t.SourceCode));
                            cmd.Parameters.Add(new SqlParameter("@ID", RdsAutoID));
                            cmd.Parameters.Add(new SqlParameter("@cWhCode", t.WHCode));
                            cmd.Parameters.Add(new SqlParameter("@cCode", Rds_cVouchCode));
                            cmd.Parameters.Add(new SqlParameter("@cRdCode", RdsCode));
                            cmd.Parameters.Add(new SqlParameter("@cDepCode", t.DepCode));
                            cmd.Parameters.Add(new SqlParameter("@cHandler", userinfo.UserName));
                            cmd.Parameters.Add(new SqlParameter("@cMemo", ""));
                            cmd.Parameters.Add(new SqlParameter("@cMaker", userinfo.UserName));
                            cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                            cmd.Parameters.Add(new SqlParameter("@cBusCode", t.SourceCode));
                            // Posting-date override. When IsTimeREP is "1", the document date
                            // comes from TimeREP relative to the current month. Same month and
                            // TimeREP already passed: the first day of the next month. For a
                            // TimeREP on the 20th, AddDays(1 - 20) gives the 1st and AddMonths(1)
                            // moves it one month on, keeping TimeREP's time of day. Same month and
                            // TimeREP still ahead: now. Earlier month: now. Later month:
                            // TimeREP itself. Year and month are compared together.
                            if (IsTimeREP == "1")
                            {
                                if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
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
                            cmd.CommandText = Sql;
                            int headerRows = 0;
                            try
                            {
                                // The affected-row count is kept because the insert selects from
                                // the source table and may insert nothing.
                                headerRows = cmd.ExecuteNonQuery();

                            }
                            catch (Exception)
                            {
                                // The SQL text, not the database error, is logged, and the caller
                                // gets a generic message; the outer catch rolls the work point
                                // back.
                                log.Error("生成其他出库单失败！SQL：\r\n" + Sql);
                                throw new Exception("程序异常，请联系开发人员！");
                            }
                            if (headerRows == 0)
                            {
                                log.Error("借出借用单不存在：" + t.SourceCode);
                                throw new Exception("借出借用单不存在：" + t.SourceCode);
                            }
                            #endregion

                            #region 生成“RdRecord08”表体数据
                            foreach (var detail in t.details)
                            {
                                // Batch rule: when DBHelper.bInvBatch reports the inventory as
                                // batch-managed, BatchCode must be non-empty; otherwise it must be
                                // empty. Either mismatch refuses the whole work point.
                                if (DBHelper.bInvBatch(detail.InvCode, cmd))
                                {
                                    if (detail.BatchCode == "")
                                    {
                                        log.Error("该物料：" + detail.InvCode + "已启用批次，请重新填写！");
                                        throw new Exception("该物料：" + detail.InvCode + "已启用批次，请重新填写！");
                                    }
                                }
                                else
                                {
                                    if (detail.BatchCode != "")
                                    {
                                        log.Error("该物料：" + detail.InvCode + "未启用批次，请重新填写！");
                                        throw new Exception("该物料：" + detail.InvCode + "未启用批次，请重新填写！");
                                    }
                                }
                                // Runs before the detail parameters are built; the Clear below
                                // removes anything it left on the command.
                                DBHelper.ISCFREE(detail.cFree1, detail.cFree2, detail.cFree3, detail.cFree4, detail.cFree5, detail.cFree6, detail.cFree7, detail.cFree8, detail.cFree9, detail.cFree10, cmd);
                                // Like the header, this insert selects from the source line table
                                // HY_DZ_BorrowOuts by AutoID, so a SourceDetailID with no match
                                // there inserts no row; the row count is not read.
                                Sql = $@"INSERT INTO dbo.rdrecords08
                        (AutoID,ID,cInvCode,iQuantity,iSOutQuantity,iSOutNum,iFlag,iDebitIDs,iNQuantity,cBatch,iNum,cItemCode,
                        cMassUnit,bLPUseFree,iRSRowNO,iOriTrackID,bCosting,bVMIUsed,iExpiratDateCalcu,iordertype,irowno,cbaccounter,iPUnitCost,iPPrice,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                                select @AutoID,@ID,@cInvCode,@iQuantity,'0','0','0',@iDebitIDs,'0',@cBatch,@iNum,@cItemCode,
                                		 '0','0','0','0','1','0','0','0',@irowno,null,null,null,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10 
                            from HY_DZ_BorrowOuts where  AutoID= @SourceDetailID";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@SourceDetailID", detail.SourceDetailID));
                                cmd.Parameters.Add(new SqlParameter("@AutoID", RdsDetailAutoID));
                                cmd.Parameters.Add(new SqlParameter("@ID", RdsAutoID));
                                cmd.Parameters.Add(new SqlParameter("@cInvCode", detail.InvCode));
                                cmd.Parameters.Add(new SqlParameter("@iQuantity", detail.Quantity));
                                // A zero Amount stores NULL in iNum; any other value is sent as
                                // text rounded to two decimals by the "0.00" format, e.g. 3.336
                                // becomes "3.34".
                                if (detail.Amount == 0)
                                {
                                    cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@iNum", detail.Amount.ToString("0.00")));
                                }
                                cmd.Parameters.Add(new SqlParameter("@irowno", detail.Sequence));
                                // iDebitIDs links the new line to the source line; the remainder
                                // query below groups rdrecords08 by this column.
                                cmd.Parameters.Add(new SqlParameter("@iDebitIDs", detail.SourceDetailID));
                                cmd.Parameters.Add(new SqlParameter("@cBatch", detail.BatchCode));
                                cmd.Parameters.Add(new SqlParameter("@cItemCode", detail.ProjectCode));
                                // An empty free-item value is stored as NULL rather than an empty
                                // string; the read-back query turns NULL back into "".
                                if (detail.cFree1 == "") { cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree1", detail.cFree1)); }
                                if (detail.cFree2 == "") { cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree2", detail.cFree2)); }
                                if (detail.cFree3 == "") { cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree3", detail.cFree3)); }
                                if (detail.cFree4 == "") { cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree4", detail.cFree4)); }
                                if (detail.cFree5 == "") { cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree5", detail.cFree5)); }
                                if (detail.cFree6 == "") { cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree6", detail.cFree6)); }
                                if (detail.cFree7 == "") { cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree7", detail.cFree7)); }
                                if (detail.cFree8 == "") { cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree8", detail.cFree8)); }
                                if (detail.cFree9 == "") { cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree9", detail.cFree9)); }
                                if (detail.cFree10 == "") { cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree10", detail.cFree10)); }
                                cmd.CommandText = Sql;
                                try
                                {
                                    cmd.ExecuteNonQuery();

                                }
                                catch (Exception)
                                {
                                    log.Error("生成其他出库单表体失败！SQL：\r\n" + Sql);
                                    throw new Exception("程序异常，请联系开发人员！");
                                }
                                // Adds this line's quantity to the returned total of the matching
                                // HY_DZ_BorrowOutBacks row, starting from 0 when the column is
                                // NULL. It runs after the detail insert, and the remainder check
                                // below depends on both.
                                Sql = @"UPDATE a SET iQtyRK =ISNULL(iQtyRK,0)+@iQtyRK 
                                FROM dbo.HY_DZ_BorrowOutBacks a
                                WHERE a.Autoid=@SourceDetailID";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@iQtyRK", detail.Quantity));
                                cmd.Parameters.Add(new SqlParameter("@SourceDetailID", detail.SourceDetailID));
                                cmd.CommandText = Sql;
                                try
                                {
                                    cmd.ExecuteNonQuery();
                                }
                                catch (Exception)
                                {
                                    log.Error("回写借入单数量失败！SQL：\r\n" + Sql);
                                    throw new Exception("回写借入单数量失败！");
                                }
                                #region 辅计量余数分配处理

                                // Per source line: total returned (fOutQuantity), total quantity,
                                // total secondary amount iNum, the iNum already booked on
                                // rdrecords08 lines pointing to it (NiNum) and what is still
                                // unbooked (SiNum). NiNum includes the row just inserted, since
                                // the query runs inside the same transaction.
                                Sql = @"select isnull(iQtyRK,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from HY_DZ_BorrowOutBacks a
                        LEFT JOIN (select sum(iNum) NiNum,iDebitIDs from rdrecords08 GROUP BY iDebitIDs) b on a.AutoID=b.iDebitIDs
                        where  a.AutoID=@SourceDetailID";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@SourceDetailID", detail.SourceDetailID));
                                cmd.CommandText = Sql;
                                DataTable dt = new DataTable();
                                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                                {
                                    da.Fill(dt);
                                }
                                // The adapter used cmd with @SourceDetailID; clearing keeps it
                                // away from the next statement.
                                cmd.Parameters.Clear();
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    foreach (DataRow row in dt.Rows)
                                    {
                                        // Remainder rule: only when the returned total has reached
                                        // the source quantity does the leftover secondary amount
                                        // go onto the last line. Example: source quantity 3 with
                                        // iNum 10; two earlier lines booked 3.33 each and this
                                        // line books 3.33, so NiNum is 9.99 and SiNum 0.01, and
                                        // this line becomes 3.34.
                                        if (Convert.ToDecimal(row["fOutQuantity"].ToString()) == Convert.ToDecimal(row["iQuantity"].ToString()))
                                        {
                                            // Skips sources without a secondary amount and sources
                                            // whose amount already adds up; SiNum may also be
                                            // negative, which lowers this line.
                                            if (Convert.ToDecimal(row["iNum"].ToString()) != 0 && Convert.ToDecimal(row["SiNum"].ToString()) != 0)
                                            {
                                                Sql = "Update rdrecords08 set iNum=isnull(iNum,0)+(" + row["SiNum"].ToString() + ") where autoid='" + RdsDetailAutoID.ToString() + "' ";
                                                // detail.Amount is updated too, because the stock
                                                // update below uses it when iscurrinum is "1",
                                                // keeping stock in step with the stored iNum.
                                                detail.Amount = Convert.ToDecimal(detail.Amount.ToString("0.00")) + Convert.ToDecimal(row["SiNum"].ToString());
                                                DBHelper.CmdExecuteNonQuery(Sql, cmd, "辅计量余数处理失败！");
                                            }
                                        }
                                    }
                                }
                                #endregion
                                // Stock and the unaccounted-voucher record are updated only for
                                // bills that set UpdateStock; the voucher rows are written either
                                // way.
                                if (t.UpdateStock)
                                {
                                    #region 未记账记录
                                    keyUnAccount.cBustypeUN = "调拨入库";
                                    keyUnAccount.cVouchTypeUN = "08";
                                    keyUnAccount.TableName = "IA_ST_UnAccountVouch08";
                                    // Receives the header ID and this line's AutoID, so it must
                                    // run before RdsDetailAutoID is decremented below.
                                    DBHelper.UpdateCurrentStockCCGC(cmd, detail.InvCode, t.WHCode, detail.BatchCode, detail.Quantity, iscurrinum == "1" ? detail.Amount : 0, detail.cFree1, detail.cFree2, detail.cFree3, detail.cFree4, detail.cFree5, detail.cFree6, detail.cFree7
                                        , detail.cFree8, detail.cFree9, detail.cFree10, "", keyUnAccount
                                        , "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, RdsAutoID, RdsDetailAutoID);
                                    #endregion
                                }
                                // Assigned, not appended: every line of the bill shares RdsAutoID,
                                // so the list holds the one header ID in quotes with a trailing
                                // comma, which TrimEnd removes.
                                IDs = "'" + RdsAutoID.ToString() + "',";
                                // Next line's AutoID; with iChildId 500 and three lines the rows
                                // get 500, 499 and 498.
                                RdsDetailAutoID = RdsDetailAutoID - 1;
                            }
                            #endregion
                            // Two result sets for this bill: the header with department and
                            // warehouse names, then its lines. Both expose the header ID as IDs,
                            // the column named together with "details" in the final JSON call.
                            Sql = $@"  
                            select DISTINCT a.ID as ID,a.ID as IDs,cBusCode as SourceCode ,
                           cCode as OtherInCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,d.cWhName WHName,
                            cSource as SourceType,cMaker as CreateUser,dnmaketime as CreateDateTime,
                            cHandler as Checker,dnverifytime as CheckDateTime
                            from rdrecord08 a
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            WHERE a.ID in ({IDs.TrimEnd(',')})

                           select DISTINCT a.ID as IDs,b.AutoID as DetailID,irowno as Sequence,b.cInvCode as InvCode 
                           ,iQuantity as Quantity,b.iDebitIDs as SourceDetailID,iNum as Amount
,isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,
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
                            from rdrecord08 a
                            left join rdrecords08 b on a.ID=b.ID
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                             WHERE a.ID in ({IDs.TrimEnd(',')})";
                            // The first bill's DataSet becomes DS; later bills, in this or any
                            // later work point, are merged into it.
                            if (DS != null)
                            {
                                DS.Merge(DBHelper.SQlReturnDataSet(Sql, cmd));
                            }
                            else
                            {
                                DS = DBHelper.SQlReturnDataSet(Sql, cmd);
                            }
                            // Sets the shared command back to text mode before the next bill uses
                            // it.
                            cmd.CommandType = CommandType.Text;

                            cmd.Parameters.Clear();
                        }
                    }
                    // Commits only after every bill of this work point is written, so one refused
                    // bill undoes all bills of that work point.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The exception message is logged and rethrown as a new Exception with the
                    // same message.
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Runs on success and on failure, so each work point's connection is closed
                    // and disposed before the next one opens.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }

            }
            // Converts everything gathered across all work points; with an empty Bills list DS is
            // still null here.
            return JSON.DataSetToJson(DS, "details", "IDs");
        }
        /// <summary>
        /// 借出借用单--审核作废(RD08)
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string ConfirmRd08W(List<LANTAVIAReturnDoc> Bills)
        {
            var Sql = string.Empty;
            DataSet DS = null;
            SqlConnection conn = new SqlConnection();
            int detailCount = 0;
            SqlCommand cmd = new SqlCommand();
            // One connection and transaction per distinct WorkPoint; a failure rethrows and leaves
            // work points that were already committed as they are.
            foreach (var item in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, item));
                    conn.Open();
                    SqlTransaction tran = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = tran;
                    cmd.Connection = conn;
                    foreach (var t in Bills)
                    {
                        var IDs = "";
                        if (item == t.WorkPoint)
                        {
                            if (isArrange == "是")
                            {
                                if (!DBHelper.IsInventoryConsolidation(cmd, t.WorkPoint))
                                {
                                    throw new Exception("U8正在整理现存量，请稍后再试");
                                }
                            }
                            // Second '_'-separated part of the WorkPoint; a WorkPoint without '_'
                            // throws here and the work point is rolled back.
                            string ERPDB = t.WorkPoint.Split('_')[1];
                            detailCount = t.details.Count();
                            var dsr = CRNALL.Split('~');
                            var RdsType = dsr[0];
                            var CreateName = dsr[1];
                            var ccode = dsr[2];
                            var cardNumber = DBHelper.GetCardNumber(CreateName, cmd);
                            Dictionary<string, int> Codes = DBHelper.GetAllCode(ERPDB ?? "", ccode, detailCount.ToString() ?? "", t.WorkPoint, cmd);
                            int RdsAutoID = Convert.ToInt32(Codes["iFatherId"].ToString());
                            // First detail AutoID; lines take descending values from it, one per
                            // detail.
                            int RdsDetailAutoID = Convert.ToInt32(Codes["iChildId"].ToString());
                            DateTime time = DateTime.Now;
                            var RdsCode = DBHelper.GetRDCode(RdsType, cmd);
                            var Rds_cVouchCode = DBHelper.GetAllRDCode(cardNumber, time.ToString() ?? "", "admin", RdsCode, t.WorkPoint, cmd);
                            LANTAVIAUserInfo userinfo = new LANTAVIAUserInfo();
                            userinfo = DBHelper.GetPersonInfo(t.User, cmd); ;
                            var VT_ID = DBHelper.GetDefaultTemplate(cardNumber, cmd);
                            // One key object per bill, refilled for each detail before the stock
                            // update.
                            VouchKey keyUnAccount = new VouchKey();
                            #region 生成“RdRecord08”表头数据
                            // No FROM clause, so exactly one header row is inserted, with cSource
                            // '库存' and a NULL cBusCode; the bill's SourceCode is not used.
                            Sql = @"INSERT INTO dbo.RdRecord08
                        (ID,bRdFlag,cVouchType,cBusType,cSource,cBusCode,cWhCode,dDate,cCode,cRdCode,
                        cHandler,cMemo,bTransFlag,cMaker,dVeriDate,bpufirst,biafirst,VT_ID,bIsSTQc,bOMFirst,
                        bFromPreYear,bIsComplement,iDiscountTaxType,ireturncount,
                        iverifystate,iswfcontrolled,dnmaketime,dnverifytime,bredvouch,cSourceLs,cDepCode)
                    select @ID,1,'08','其他入库','库存',null,@cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,
                    		@cHandler,@cMemo,'0',@cMaker,CONVERT(NVARCHAR(10),@GETDATE,23),'0','0',
                    		@VT_ID,'0','0','0','0','0','0','0','0',@GETDATE,@GETDATE,'0','1',@cDepCode 
                    ";
                            // Clear first so parameters left by the DBHelper calls above don't
                            // reach this insert.
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@ID", RdsAutoID));
                            cmd.Parameters.Add(new SqlParameter("@cWhCode", t.WHCode));
                            cmd.Parameters.Add(new SqlParameter("@cCode", Rds_cVouchCode));
                            cmd.Parameters.Add(new SqlParameter("@cRdCode", RdsCode));
                            cmd.Parameters.Add(new SqlParameter("@cDepCode", t.DepCode));
                            cmd.Parameters.Add(new SqlParameter("@cHandler", userinfo.UserName));
                            cmd.Parameters.Add(new SqlParameter("@cMemo", ""));
                            cmd.Parameters.Add(new SqlParameter("@cMaker", userinfo.UserName));
                            cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                            // Posting-date override, following the same rule as in ConfirmRd08.
                            if (IsTimeREP == "1")
                            {
                                if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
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
                            cmd.CommandText = Sql;
                            try
                            {
                                // The row count is not checked; without a source table the insert
                                // always yields one row unless it fails.
                                cmd.ExecuteNonQuery();

                            }
                            catch (Exception)
                            {
                                log.Error("生成其他出库单失败！SQL：\r\n" + Sql);
                                throw new Exception("程序异常，请联系开发人员！");
                            }
                            #endregion

                            #region 生成“RdRecord08”表体数据
                            foreach (var detail in t.details)
                            {
                                // Same batch rule as in ConfirmRd08: batch-managed inventory needs
                                // a BatchCode, other inventory must leave it empty.
                                if (DBHelper.bInvBatch(detail.InvCode, cmd))
                                {
                                    if (detail.BatchCode == "")
                                    {
                                        log.Error("该物料：" + detail.InvCode + "已启用批次，请重新填写！");
                                        throw new Exception("该物料：" + detail.InvCode + "已启用批次，请重新填写！");
                                    }
                                }
                                else
                                {
                                    if (detail.BatchCode != "")
                                    {
                                        log.Error("该物料：" + detail.InvCode + "未启用批次，请重新填写！");
                                        throw new Exception("该物料：" + detail.InvCode + "未启用批次，请重新填写！");
                                    }
                                }
                                DBHelper.ISCFREE(detail.cFree1, detail.cFree2, detail.cFree3, detail.cFree4, detail.cFree5, detail.cFree6, detail.cFree7, detail.cFree8, detail.cFree9, detail.cFree10, cmd);
                                // Unlike ConfirmRd08, iDebitIDs is not filled, so the lines carry
                                // no link to a source line and the read-back SourceDetailID comes
                                // back empty.
                                Sql = $@"INSERT INTO dbo.rdrecords08
                        (AutoID,ID,cInvCode,iQuantity,iSOutQuantity,iSOutNum,iFlag,iNQuantity,cBatch,iNum,cItemCode,
                        cMassUnit,bLPUseFree,iRSRowNO,iOriTrackID,bCosting,bVMIUsed,iExpiratDateCalcu,iordertype,irowno,cbaccounter,iPUnitCost,iPPrice,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                                select @AutoID,@ID,@cInvCode,@iQuantity,'0','0','0','0',@cBatch,@iNum,@cItemCode,
                                		 '0','0','0','0','1','0','0','0',@irowno,null,null,null,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10 
            ";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@AutoID", RdsDetailAutoID));
                                cmd.Parameters.Add(new SqlParameter("@ID", RdsAutoID));
                                cmd.Parameters.Add(new SqlParameter("@cInvCode", detail.InvCode));
                                cmd.Parameters.Add(new SqlParameter("@iQuantity", detail.Quantity));
                                // Zero stores NULL; other amounts are sent rounded to two
                                // decimals.
                                if (detail.Amount == 0)
                                {
                                    cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@iNum", detail.Amount.ToString("0.00")));
                                }
                                cmd.Parameters.Add(new SqlParameter("@irowno", detail.Sequence));
                                cmd.Parameters.Add(new SqlParameter("@cBatch", detail.BatchCode));
                                cmd.Parameters.Add(new SqlParameter("@cItemCode", detail.ProjectCode));
                                if (detail.cFree1 == "") { cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree1", detail.cFree1)); }
                                if (detail.cFree2 == "") { cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree2", detail.cFree2)); }
                                if (detail.cFree3 == "") { cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree3", detail.cFree3)); }
                                if (detail.cFree4 == "") { cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree4", detail.cFree4)); }
                                if (detail.cFree5 == "") { cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree5", detail.cFree5)); }
                                if (detail.cFree6 == "") { cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree6", detail.cFree6)); }
                                if (detail.cFree7 == "") { cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree7", detail.cFree7)); }
                                if (detail.cFree8 == "") { cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree8", detail.cFree8)); }
                                if (detail.cFree9 == "") { cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree9", detail.cFree9)); }
                                if (detail.cFree10 == "") { cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value)); }
                                else { cmd.Parameters.Add(new SqlParameter("@cFree10", detail.cFree10)); }
                                cmd.CommandText = Sql;
                                try
                                {
                                    cmd.ExecuteNonQuery();

                                }
                                catch (Exception)
                                {
                                    log.Error("生成其他出库单表体失败！SQL：\r\n" + Sql);
                                    throw new Exception("程序异常，请联系开发人员！");
                                }
                                // Same stock update as in ConfirmRd08, but with business type
                                // "其他入库" instead of "调拨入库".
                                if (t.UpdateStock)
                                {
                                    #region 未记账记录
                                    keyUnAccount.cBustypeUN = "其他入库";
                                    keyUnAccount.cVouchTypeUN = "08";
                                    keyUnAccount.TableName = "IA_ST_UnAccountVouch08";
                                    DBHelper.UpdateCurrentStockCCGC(cmd, detail.InvCode, t.WHCode, detail.BatchCode, detail.Quantity, iscurrinum == "1" ? detail.Amount : 0, detail.cFree1, detail.cFree2, detail.cFree3, detail.cFree4, detail.cFree5, detail.cFree6, detail.cFree7
                                        , detail.cFree8, detail.cFree9, detail.cFree10, "", keyUnAccount
                                        , "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, RdsAutoID, RdsDetailAutoID);
                                    #endregion
                                }
                                // Holds the single header ID of this bill, quoted with a trailing
                                // comma for the IN list.
                                IDs = "'" + RdsAutoID.ToString() + "',";
                                // Next line's AutoID, one lower than this line's.
                                RdsDetailAutoID = RdsDetailAutoID - 1;
                            }
                            #endregion
                            // Reads back the header and lines of this bill in the same two-result
                            // shape as ConfirmRd08, so both methods produce the same JSON layout.
                            Sql = $@"  
                            select DISTINCT a.ID as ID,a.ID as IDs,cBusCode as SourceCode ,
                           cCode as OtherInCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,d.cWhName WHName,
                            cSource as SourceType,cMaker as CreateUser,dnmaketime as CreateDateTime,
                            cHandler as Checker,dnverifytime as CheckDateTime
                            from rdrecord08 a
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            WHERE a.ID in ({IDs.TrimEnd(',')})

                           select DISTINCT a.ID as IDs,b.AutoID as DetailID,irowno as Sequence,b.cInvCode as InvCode 
                           ,iQuantity as Quantity,b.iDebitIDs as SourceDetailID,iNum as Amount
,isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,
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
                            from rdrecord08 a
                            left join rdrecords08 b on a.ID=b.ID
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                             WHERE a.ID in ({IDs.TrimEnd(',')})";
                            // Results of all bills and work points accumulate in one DataSet.
                            if (DS != null)
                            {
                                DS.Merge(DBHelper.SQlReturnDataSet(Sql, cmd));
                            }
                            else
                            {
                                DS = DBHelper.SQlReturnDataSet(Sql, cmd);
                            }
                            cmd.CommandType = CommandType.Text;

                            cmd.Parameters.Clear();
                        }
                    }
                    // All bills of this work point commit together.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back this work point's transaction, logs the message and rethrows it.
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Closes and disposes the connection for this work point whether the work
                    // point committed or failed.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }

            }
            // Builds the JSON from every bill gathered across all work points.
            return JSON.DataSetToJson(DS, "details", "IDs");
        }
        /// <summary>
        /// 记录InfoLog日志
        /// </summary>
        /// <param name="Bills"></param>
        private void LogInfo(List<LANTAVIAReturnDoc> Bills)
        {
            string json = string.Empty;
            string Details = string.Empty;
            foreach (var item in Bills)
            {
                json += "\r\n 借用单号：" + item.SourceCode + "，用户：" + item.User + "，站点：" + item.WorkPoint;
            }
            log.Info(json);
            // Details is never assigned, so this call always logs an empty string.
            log.Info(Details);
        }

    }

}
