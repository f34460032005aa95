/*
 * Posts finished-goods receipts into ERP tables and returns what was written as JSON. Bills are
 * grouped by WorkPoint, and each group gets its own connection and one transaction. A single
 * SqlCommand carries that transaction and every helper reuses it, so each statement resets the
 * command's text and parameters. Per bill it writes a rdrecord10 header and one rdrecord11 header
 * per distinct sub-line warehouse. Then, per detail line, it writes a rdrecords10 row, order
 * write-backs and backflush rdrecords11 rows, and runs an optional kit check and order-line close.
 * A committed group's rows are read back into the result; a failed group is rolled back and
 * reported as failure rows.
 */
using BrilaTro.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using BrilaTro.Common;
using Newtonsoft.Json;

namespace BrilaTro.DataProject
{
    public partial class ManufactureReceiveDoc
    {
        /// <summary>
        /// 生成成品入库单
        /// </summary>
        public string CreateManufactureReceiveDoc(List<LANTAVIAManufactureReceiveDoc> Bills)
        {
            // Row number for the next rdrecords11 row. It is taken from the matching warehouse
            // entry's running seq counter just before each backflush insert.
            int iBack = 0;
            // JSON built from dtResult at the very end; it is the only value the method returns.
            string strResult = "";
            // Stays null until the first work point runs the empty schema query below. From then
            // on it holds the tables of the three empty SELECTs (receipt headers, receipt lines,
            // backflush lines), and every later read-back and failure row is added to them.
            DataSet dtResult = null;
            // Collects the quoted rdrecord11 header ID of every inserted backflush row, each
            // followed by a comma, for example '7','7','8',. It later fills the {1} slot of the
            // read-back query, where repeated IDs inside IN do no harm.
            string strDetail = "";
            // Holds the current bill's quoted rdrecord10 ID with a trailing comma; ID 1001 gives
            // '1001',. It is cleared at the start of each bill, and the comma is trimmed before
            // the value fills the {0} slot of the read-back query.
            string strIDs = "";
            // MOcode and sort are copied from the order-detail lookup of the current line. They
            // are substituted into the allocation-count and kit-check queries through
            // string.Format, so those queries read the values left by the most recent line whose
            // order detail was found.
            string MOcode = "";
            string sort = "";
            // Set to 1 when the order line has allocations that are not WIPType 1, and to 0
            // otherwise. Only the value 1 lets the kit check run.
            int type = 0;
            // Holds the MoClass value of the current order-detail line, not a warehouse code. The
            // value "2" skips the kit check, and its integer value picks which close-check query
            // is used.
            string WHCODESTR = "";
            // ID of the rdrecord11 header whose warehouse matches the current sub-line. It becomes
            // that row's ID, the document ID given to the stock update, and an entry in strDetail.
            int startID = 0;
            // Reused as a count: first the number of detail lines of a bill, later the number of
            // sub-lines of one detail line. Each time it is passed to GetAllCode as the number of
            // IDs requested.
            int AUTOID = 0;
            // Total number of sub-lines across every bill of the whole call, not per work point or
            // per bill. Zero changes three things: no warehouse headers are built, the read-back
            // query fills {1} with an empty value, and the JSON gets two levels only. Example:
            // bill one with three sub-lines and bill two with none gives 3, so bill two still
            // enters the warehouse branch, with an empty list.
            int num2 = 0;
            string strSQL= string.Empty;
            // One VouchKey is shared by every stock update in the call. Its three fields are
            // overwritten right before each UpdateCurrentStockCCGC call, for receipts and issues
            // alike, so that order must be kept.
            VouchKey vouchKey = new VouchKey();

            // These are placeholders only. Both are replaced for every work point inside the loop,
            // and the finally block disposes whichever connection is current.
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            // An empty list is rejected before anything is logged or opened. A null list fails
            // even earlier, on the Count access, with a NullReferenceException.
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }

            // Called once with the whole input, before any connection is opened.
            LogInfo(Bills);

            // Counts the sub-lines (detailss) of every detail of every bill. A null details or
            // detailss collection throws here, before any work point starts.
            foreach (var bill in Bills)
            {
                foreach (var detail in bill.details)
                {
                    foreach (var detailss in detail.detailss)
                    {
                        num2++;
                    }
                }
            }

            // Each distinct WorkPoint is handled separately, with its own connection string and
            // transaction. A failure in one work point rolls back only that work point's bills.
            // Unless the failure comes before the schema query, the loop then goes on with the
            // next work point.
            List<string> listWorkPoint = Bills.Select(t => t.WorkPoint).Distinct().ToList();
            // Seed for synthetic IDs of failed bills, counting down so they stay apart: the first
            // failed bill gets 2147483647, the next 2147483646.
            int idMax = int.MaxValue;
            foreach (var WorkPoint in listWorkPoint)
            {
                // The bills of this work point, in input order. The catch block uses this list to
                // report every one of them as failed when any of them throws.
                List<LANTAVIAManufactureReceiveDoc> listBills = Bills.Where(a => a.WorkPoint == WorkPoint).ToList();
                // Holds the read-back results of this work point's bills until the commit
                // succeeds, so rows from a rolled-back transaction never reach dtResult.
                DataSet dtPending = new DataSet();
                try
                {
                    // DBHelper.ConnectionStringFor combines the class member connString with the
                    // WorkPoint to pick the target database.
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    conn.Open();
                    // Every statement for this work point uses this one transaction, including
                    // statements run inside DBHelper calls that receive cmd. The commit after the
                    // last bill makes all of them permanent together.
                    SqlTransaction tran = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = tran;
                    cmd.Connection = conn;

                    // Runs on the first pass only. Each SELECT uses TOP 0 and ID = '0', so it
                    // returns no rows. It does give the returned DataSet the column schemas,
                    // including IDs, IsSuccess, Message, LogIds, MODetailID and Sequence, which
                    // the catch block writes failure rows into.
                    if (dtResult == null)
                    {
                        strSQL = @"select top 0 a.ID as ID,a.ID as IDs,a.cCode as MRCVCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,d.cWhName WHName
                            ,a.cMPoCode as MOCode ,a.cMaker as CreateUser ,a.dnmaketime as CreateDateTime
                            ,a.cHandler as Checker ,a.dnverifytime as CheckDateTime ,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                              from rdrecord10 a 
                             left join Department c on a.cDepCode=c.cDepCode
                             left join Warehouse d on a.cWhCode=d.cWhCode
                             WHERE a.ID = '0'  

                            select top 0 a.ID as IDs, b.AutoID as DetailID,CAST(b.AutoID as char) as IDSS ,b.irowno as Sequence  ,b.cInvCode as InvCode ,
                                b.iQuantity as Quantity ,b.iNum as Amount,b.iMPoIds as MODetailID ,
                                isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,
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

                            from rdrecord10 a 
                             left join rdrecords10 b on a.ID=b.ID
                             left join Department c on a.cDepCode=c.cDepCode

                             left join Warehouse d on a.cWhCode=d.cWhCode 
                             WHERE a.ID = '0'  

                            select top 0 a.ID as IDs,b.AutoID as DetailID,CAST('{2}' as char) as IDSS,a.cCode as MRCVCode,irowno as Sequence,b.cInvCode as InvCode 
                           ,iQuantity as Quantity,e.AllocateId as SourceDetailID,iNum as Amount,a.ID ERPID,b.AutoID as ERPDetailID,
                            isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,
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

                            from rdrecord11 a
                            left join rdrecords11 b on a.ID=b.ID
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            left join mom_moallocate e on b.iMPoIds=e.AllocateId
                            INNER JOIN dbo.mom_orderdetail f ON e.MoDId=f.MoDId
                            INNER JOIN dbo.mom_order g ON f.MoId=g.MoId
                            WHERE a.ID = '0' ";
                        // Runs inside the transaction. If it throws, dtResult stays null and the
                        // catch block rethrows instead of building failure rows.
                        dtResult = DBHelper.SQlReturnDataSet(strSQL, cmd);
                    }


                    // Bills are processed one after another on the same command and transaction.
                    // An exception in any bill abandons the rest of this work point.
                    foreach (LANTAVIAManufactureReceiveDoc d in listBills)
                    {
                        // Both strings are cleared per bill, so each bill's read-back query
                        // selects only the headers that bill wrote.
                        strIDs = "";
                        strDetail = "";
                        // When the class member isArrange equals 是,
                        // DBHelper.IsInventoryConsolidation is asked before each bill. A false
                        // result throws with a message that current stock is being reorganized,
                        // and the whole work point rolls back.
                        if (isArrange == "是")
                        {
                            if (!DBHelper.IsInventoryConsolidation(cmd, d.WorkPoint))
                            {
                                throw new Exception("U8正在整理现存量，请稍后再试");
                            }
                        }

                        LANTAVIAUserInfo userInfo = new LANTAVIAUserInfo();
                        // A non-empty MUSER overrides the bill's own user. The resolved UserName
                        // is written as both handler and maker of every header this bill creates,
                        // while the order-line close below still uses d.User.
                        if (MUSER != "")
                        {
                            userInfo = DBHelper.GetPersonInfo(MUSER, cmd);
                        }
                        else
                        {
                            userInfo = DBHelper.GetPersonInfo(d.User, cmd);
                        }


                        // WorkPoint must contain an underscore; the segment after the first one is
                        // used, so A_B gives B. Without an underscore this indexing throws
                        // IndexOutOfRangeException.
                        string ERPDB = d.WorkPoint.Split('_')[1];
                        // CRNALL and CRNA are each split on ~ and must have at least three parts.
                        // The CRNALL parts drive the receipt: rd gives the RD code, rd_u8_main the
                        // card number and rd_u8_detail the ID allocation. The CRNA parts do the
                        // same for the backflush documents.
                        var CRN = CRNALL.Split('~');
                        var rd = CRN[0];
                        var rd_u8_main = CRN[1];
                        var rd_u8_detail = CRN[2];

                        var CRNDETAIL = CRNA.Split('~');
                        var rd_rsm = CRNDETAIL[0];
                        var rd_u8_main_1 = CRNDETAIL[1];
                        var rd_u8_detail_2 = CRNDETAIL[2];

                        // The card numbers from the second parts feed the template and
                        // document-number lookups below.
                        var rd_rsm_num = DBHelper.GetCardNumber(rd_u8_main, cmd);
                        var dev_rsm_num = DBHelper.GetCardNumber(rd_u8_main_1, cmd);

                        // Asks GetAllCode for as many child IDs as the bill has detail lines.
                        // iFatherId becomes the receipt header ID and iChildId the AutoID of the
                        // first line. AUTOID1 is decremented after each line, so with iChildId 500
                        // and three lines the rows get 500, 499 and 498.
                        AUTOID = d.details.Count();
                        Dictionary<string, int> dicMainCode = DBHelper.GetAllCode(ERPDB + "", rd_u8_detail, AUTOID.ToString() + "", d.WorkPoint, cmd);
                        // A missing iFatherId or iChildId key throws KeyNotFoundException, and a
                        // non-numeric value throws FormatException.
                        int ID = Convert.ToInt32(dicMainCode["iFatherId"].ToString());
                        int AUTOID1 = Convert.ToInt32(dicMainCode["iChildId"].ToString());
                        DateTime fromdate = DateTime.Now;
                        // rd1 is the header's VT_ID template, rd2 its cRdCode and rd3 the document
                        // number written as cCode. rd3 is also reused as cBusCode of each
                        // backflush header, which ties those headers to this receipt.
                        string rd1 = DBHelper.GetDefaultTemplate(rd_rsm_num, cmd);
                        string rd2 = DBHelper.GetRDCode(rd, cmd);
                        // GetAllRDCode receives the card number, the current time as text, the
                        // fixed maker admin and the RD code, and returns the document number for
                        // this work point.
                        string rd3 = DBHelper.GetAllRDCode(rd_rsm_num, fromdate.ToString() + "", "admin", rd2, d.WorkPoint, cmd);
                        // Backflush headers get their own RD code and template from the CRNA-based
                        // lookups.
                        string dev_cd1 = DBHelper.GetRDCode(rd_rsm, cmd);
                        string dev_rd1 = DBHelper.GetDefaultTemplate(dev_rsm_num, cmd);



                        #region 主表信息
                        // The INSERT ... SELECT copies the Define fields, MoCode and MoId from
                        // mom_order matched by MoCode. A MOCode with no matching order writes
                        // nothing, and the zero-row check below then throws. dDate and dVeriDate
                        // keep only the date part of @GETDATE through CONVERT.
                        strSQL = @"INSERT INTO dbo.rdrecord10
                                    ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cWhCode ,dDate ,
                                      cCode ,cRdCode ,cDepCode ,cHandler ,bTransFlag ,cMaker ,
                                      cDefine1 ,cDefine2 ,cDefine3 ,cDefine4 ,cDefine5 ,cDefine6 ,
                                      cDefine7 ,cDefine8 ,cDefine9 ,cDefine10 ,dVeriDate ,bpufirst ,
                                      biafirst ,VT_ID ,bIsSTQc ,cDefine11 ,cDefine12 ,cDefine13 ,
                                      cDefine14 ,cDefine15 ,cDefine16 ,cMPoCode ,iproorderid ,
                                      bFromPreYear ,bIsComplement ,iDiscountTaxType ,ireturncount ,
                                      iverifystate ,iswfcontrolled ,cModifyPerson ,dnmaketime ,
                                      dnverifytime ,bredvouch ,iPrintCount )
                               SELECT @ID,1,'10','成品入库','生产订单',@cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),
                            		@cCode,@RdCode,@DepCode,@cHandler,0,@cMaker,
                            		a.Define1,a.Define2,a.Define3,a.Define4,a.Define5,a.Define6,
                            		a.Define7,a.Define8,a.Define9,a.Define10,CONVERT(NVARCHAR(10),@GETDATE,23),0,
                            		0,@VT_ID,0,a.Define11,a.Define12,a.Define13,
                            		a.Define14,a.Define15,a.Define16,a.MoCode,a.MoId,
                            		0,0,0,0,
                            		0,0,'',@GETDATE,
                            		@GETDATE,0,0
                                FROM dbo.mom_order a 
                                WHERE a.MoCode=@MoCode";
                        // The command is shared, so the parameters of the previous statement are
                        // cleared before this header's are added.
                        cmd.Parameters.Clear();
                        // A null MOCode becomes an empty string, so the parameter always has a
                        // value. An empty code matches no order and ends in the zero-row error.
                        cmd.Parameters.Add(new SqlParameter("@MoCode", d.MOCode ?? ""));
                        cmd.Parameters.Add(new SqlParameter("@ID", ID));
                        cmd.Parameters.Add(new SqlParameter("@cWhCode", d.WHCode));
                        cmd.Parameters.Add(new SqlParameter("@cCode", rd3));
                        cmd.Parameters.Add(new SqlParameter("@cDepCode", d.DepCode));
                        cmd.Parameters.Add(new SqlParameter("@cHandler", userInfo.UserName));
                        cmd.Parameters.Add(new SqlParameter("@cMaker", userInfo.UserName));
                        cmd.Parameters.Add(new SqlParameter("@VT_ID", rd1));
                        cmd.Parameters.Add(new SqlParameter("@DepCode", d.DepCode));
                        cmd.Parameters.Add(new SqlParameter("@RdCode", rd2));

                        // @GETDATE is the document date, and TimeREP can override it. The year
                        // and month are compared together. Example: if TimeREP is the 10th of
                        // the current month and already past, the date becomes the 1st of next
                        // month at TimeREP's time of day. If TimeREP falls in an earlier month,
                        // the current time is used. Otherwise TimeREP is used as given.
                        if (IsTimeREP == "1")
                        {
                            // Within the same month, a TimeREP that has not yet passed is not
                            // used; the current time goes in instead. TimeREP must parse with
                            // Convert.ToDateTime, otherwise a FormatException aborts the work
                            // point.
                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                {
                                    // This branch passes a DateTime, while the others pass text
                                    // formatted yyyy-MM-dd HH:mm:ss. CONVERT to NVARCHAR(10)
                                    // reduces both to a yyyy-mm-dd date; for the text form, that
                                    // is done by keeping its first ten characters.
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
                        cmd.CommandText = strSQL;

                        try
                        {
                            // A zero-row insert is thrown inside the try. The catch below
                            // therefore logs it again and wraps it in a second exception that
                            // carries the SQL text.
                            if (cmd.ExecuteNonQuery() <= 0)
                            {
                                log.Error("生成成品入库单表头失败，受影响行数<=0；");
                                throw new Exception("生成成品入库单表头失败，受影响行数<=0；");
                            }
                        }
                        catch (Exception e)
                        {
                            // Any failure here, including the zero-row case, leaves with the full
                            // statement in the message and the original exception as its inner
                            // exception. The outer catch then rolls back.
                            log.Error("生成成品入库单表头失败！SQL：\r\n" + strSQL, e);
                            throw new Exception("生成成品入库单表头失败！SQL：\r\n" + strSQL, e);
                        }
                        #endregion
                        #region 寻找仓库

                        // WHlist holds each distinct sub-line warehouse of this bill once, in
                        // first-seen order. seq starts at 0 and serves as that warehouse's row
                        // counter, and ID is filled in after its rdrecord11 header is inserted.
                        List<WH> WHlist = new List<WH>();
                        // Guarded by the call-wide num2, not by this bill's own sub-lines. A bill
                        // without sub-lines just yields an empty list and no headers.
                        if (num2 != 0)
                        {
                            foreach (var a in d.details)
                            {
                                foreach (var b in a.detailss)
                                {
                                    WH wh = new WH();
                                    wh.WHCODE = b.WHCode;
                                    wh.seq = 0;
                                    // A linear scan: q counts entries with the same code, compared
                                    // as exact strings, and the new entry is added only when none
                                    // matched. Example: codes A, B, A give the list A, B.
                                    if (WHlist.Count != 0)
                                    {
                                        int q = 0;
                                        foreach (var e in WHlist)
                                        {
                                            if (e.WHCODE == wh.WHCODE)
                                            {
                                                q++;
                                            }
                                        }
                                        if (q == 0)
                                        {
                                            WHlist.Add(wh);
                                        }
                                    }
                                    else
                                    {
                                        WHlist.Add(wh);
                                    }
                                }
                            }
                            // One rdrecord11 header is written per warehouse. GetAllCode is asked
                            // for a single ID, and its iFatherId becomes the header ID.
                            foreach (var wh in WHlist)
                            {
                                //子表新增
                                Dictionary<string, int> dicMainCode2 = DBHelper.GetAllCode(ERPDB + "", rd_u8_detail_2, "1", d.WorkPoint, cmd);
                                int whID = Convert.ToInt32(dicMainCode2["iFatherId"].ToString());
                                int id = Convert.ToInt32(dicMainCode2["iChildId"].ToString());
                                DateTime fromdate2 = DateTime.Now;
                                // Each warehouse header gets its own document number from the
                                // backflush card number and RD code.
                                string rd32 = DBHelper.GetAllRDCode(dev_rsm_num, fromdate2.ToString() + "", "admin", dev_cd1, d.WorkPoint, cmd);

                                #region 子表信息
                                // The INSERT ... SELECT TOP 1 runs over the order's detail lines,
                                // so exactly one header is written however many lines the order
                                // has, and none when MoCode matches nothing. bRdFlag 0 and
                                // cVouchType 11 are set here, and cBusCode carries the receipt's
                                // number rd3.
                                strSQL = @"INSERT INTO dbo.rdrecord11
                            ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cWhCode ,dDate ,cBusCode,
                            cCode ,cRdCode ,cDepCode,cHandler ,bTransFlag ,cMaker ,
                            dVeriDate ,bpufirst ,biafirst ,VT_ID ,bIsSTQc 
                            ,cPsPcode ,cMPoCode ,iproorderid ,bFromPreYear ,
                            bIsLsQuery ,bIsComplement ,iDiscountTaxType ,ireturncount ,iverifystate ,
                            iswfcontrolled ,dnmaketime ,dnverifytime ,bredvouch ,iPrintCount,
                            iMQuantity)

                            SELECT TOP 1 @ID,0,'11','生产倒冲','产成品入库单',@cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cBusCode,
                            @cCode,@cRdCode,@cDepCode,@cHandler,0,@cMaker,
                            CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@VT_ID,0,
                            null,b.MoCode,a.MoId,0,
                            0,0,0,0,0,
                            0,@GETDATE,@GETDATE,1,1,
                            null
                            FROM dbo.mom_orderdetail a
                            left JOIN dbo.mom_order b ON a.MoId=b.MoId 
                            left join mom_morder c on a.modid=c.modid
                            WHERE b.MoCode=@MoCode";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@MoCode", d.MOCode ?? ""));
                                cmd.Parameters.Add(new SqlParameter("@ID", whID));
                                cmd.Parameters.Add(new SqlParameter("@cDepCode", d.DepCode));
                                cmd.Parameters.Add(new SqlParameter("@cBusCode", rd3));
                                cmd.Parameters.Add(new SqlParameter("@cWhCode", wh.WHCODE));
                                cmd.Parameters.Add(new SqlParameter("@cCode", rd32));
                                cmd.Parameters.Add(new SqlParameter("@cHandler", userInfo.UserName));
                                cmd.Parameters.Add(new SqlParameter("@cMaker", userInfo.UserName));
                                cmd.Parameters.Add(new SqlParameter("@VT_ID", dev_rd1));
                                cmd.Parameters.Add(new SqlParameter("@cRdCode", dev_cd1));

                                // The same date rule as for the receipt header is repeated here,
                                // so both documents get the same dDate. A change to one copy must
                                // also be made to the other and to the order-close branches.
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
                                cmd.CommandText = strSQL;
                                try
                                {
                                    if (cmd.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("生成成品入库单表头失败，受影响行数<=0；");
                                        throw new Exception("生成成品入库单表头失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception e)
                                {
                                    log.Error("生成成品入库单表头失败！SQL：\r\n" + strSQL, e);
                                    throw new Exception("生成成品入库单表头失败！SQL：\r\n" + strSQL, e);
                                }
                                #endregion
                                // Storing the header ID on the list entry lets each sub-line find
                                // its header by warehouse code later.
                                wh.ID = whID;
                            }
                        }
                        #endregion



                        // The 1-based irowno of the receipt lines; three detail lines get 1, 2 and
                        // 3.
                        int rowNo = 0;
                        foreach (LANTAVIAManufactureReceiveDocs dd in d.details)
                        {
                            // The line's free-item values are checked through DBHelper.ISCFREE
                            // before any row for the line is written.
                            DBHelper.ISCFREE(dd.cFree1, dd.cFree2, dd.cFree3, dd.cFree4, dd.cFree5, dd.cFree6, dd.cFree7, dd.cFree8, dd.cFree9, dd.cFree10, cmd);
                            //检验料品是否按批号管理
                            if (DBHelper.bInvBatch(dd.InvCode, cmd))
                            {
                                if (dd.BatchCode == "")
                                {
                                    log.Error("该物料：" + dd.InvCode + "已启用批次，请重新填写！");
                                    throw new Exception("该物料：" + dd.InvCode + "已启用批次，请重新填写！");
                                }
                            }
                            else
                            {
                                if (dd.BatchCode != "")
                                {
                                    log.Error("该物料：" + dd.InvCode + "未启用批次，请重新填写！");
                                    throw new Exception("该物料：" + dd.InvCode + "未启用批次，请重新填写！");
                                }
                            }

                            rowNo++;//顺序号
                            #region 判断工单是否为齐套 and 是否存在倒冲材料未出库的入库
                            // The line's order detail must not be closed (CloseUser empty) and
                            // must be for the same item code as the line; either failure throws.
                            // If no order detail matches MODetailID, these checks are skipped and
                            // MOcode, sort and type keep their earlier values.
                            strSQL = @"SELECT ISNULL(a.CloseUser,'') as CloseUser,b.MoCode,a.SortSeq,InvCode  FROM dbo.mom_orderdetail a INNER JOIN
                                dbo.mom_order b ON b.MoId = a.MoId WHERE a.MoDId = @MoDId";
                            DataTable dta = QueryWithParameters(strSQL, cmd, new SqlParameter("@MoDId", dd.MODetailID ?? ""));
                            if (dta != null && dta.Rows.Count > 0)
                            {
                                MOcode = dta.Rows[0]["MoCode"].ToString();
                                sort = dta.Rows[0]["SortSeq"].ToString();
                                if (!string.IsNullOrEmpty(dta.Rows[0]["CloseUser"].ToString()))
                                {
                                    throw new Exception("工单号：" + dta.Rows[0]["MoCode"].ToString() + "，行号：" + dta.Rows[0]["SortSeq"].ToString() + "，已关闭，无法入库！");
                                }
                                if (dta.Rows[0]["InvCode"].ToString() != dd.InvCode)
                                {
                                    throw new Exception("工单号：" + dta.Rows[0]["MoCode"].ToString() + "，行号：" + dta.Rows[0]["SortSeq"].ToString() + "，传入料品与源头料品不符合，无法入库！");
                                }

                                // Compares the count of all allocations of the order line with the
                                // count of its WIPType 1 allocations. Example: 5 allocations, 2 of
                                // them WIPType 1, compare 5 with 2, so type becomes 1. With no
                                // WIPType 1 allocations, number is NULL, reads as an empty string
                                // and also differs.
                                strSQL = @"  select
                            count(c.AllocateID) num,d.number
                            from DBO.mom_order a 
                            left join DBO.mom_orderdetail b on a.moid = b.moid
                            left join DBO.mom_moallocate c on b.modid = c.modid
                            left join(select modid,COUNT(AllocateID) number from  DBO.mom_moallocate where WIPType=1 GROUP BY modid
                            ) d on b.modid = d.modid
                            where a.MoCode='{0}' and b.SortSeq='{1}'
                            GROUP BY d.number ";
                                strSQL = string.Format(strSQL, MOcode, sort);
                                dta = DBHelper.SQlReturnData(strSQL, cmd);
                                if (dta != null && dta.Rows.Count > 0)
                                {
                                    if (dta.Rows[0]["num"].ToString() != dta.Rows[0]["number"].ToString())
                                    {
                                        type = 1;
                                    }
                                    else
                                    {
                                        type = 0;

                                    }
                                }
                            }
                            #endregion
                            #region 判断是否为委外订单
                            // The MoClass of the order detail is kept in WHCODESTR. If no row is
                            // found, it keeps the previous line's value.
                            strSQL = "select MoClass from dbo.mom_orderdetail where MoDId=@MoDId";
                            dta = QueryWithParameters(strSQL, cmd, new SqlParameter("@MoDId", dd.MODetailID ?? ""));
                            if (dta != null && dta.Rows.Count > 0)
                            {
                                WHCODESTR = dta.Rows[0]["MoClass"].ToString();
                            }
                            #endregion

                            #region 主表信息

                            // The two insert variants differ only in cbMemo: a non-blank Reason is
                            // written there, otherwise the order detail's Remark is copied.
                            // Everything else comes from mom_orderdetail by MoDId, so an unmatched
                            // MoDId inserts nothing and throws below.
                            if (!string.IsNullOrWhiteSpace(dd.Reason))
                            {
                                #region 录入备注
                                strSQL = @"INSERT INTO dbo.rdrecords10
                                    ( AutoID ,ID ,cInvCode ,iQuantity ,cBatch ,iFlag ,iNum,cbMemo,
                                      cDefine22 ,cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,
                                      cItemCode ,cName ,iNQuantity ,cDefine28 ,
                                      cDefine29 ,cDefine30 ,cDefine31 ,cDefine32 ,cDefine33 ,cDefine34 ,
                                      cDefine35 ,cDefine36 ,cDefine37 ,iMPoIds ,bRelated ,bLPUseFree ,
                                      iRSRowNO ,iOriTrackID ,bCosting ,cmocode ,imoseq ,iExpiratDateCalcu ,iinvexchrate,cAssUnit,
                                      iorderdid ,iordertype,iordercode,iorderseq,isodid,isotype,csocode,isoseq,irowno ,iposflag ,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                            SELECT @AutoID,@ID,@cInvCode,@iQuantity,@cBatch,0,@iNum,@cbMemo,
                            		a.Define22,a.Define23,a.Define24,a.Define25,a.Define26,a.Define27,
                            		@cItemCode,null,a.Qty,a.Define28,
                            		a.Define29,a.Define30,a.Define31,a.Define32,@cDefine33,a.Define34,
                            		a.Define35,a.Define36,a.Define37,a.MoDId,0,0,
                            		0,0,1,b.MoCode,a.SortSeq,0,d.iChangRate,c.cCAComUnitCode,
                            		a.OrderDid,a.OrderType,a.OrderCode,a.OrderSeq,a.SoDId,a.SoType,a.SoCode,a.SoSeq,@irowno,0,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
                            FROM dbo.mom_orderdetail a
                            left join dbo.Inventory  c ON c.cInvCode = a.InvCode
                            LEFT JOIN dbo.ComputationUnit d ON c.cCAComUnitCode = d.cComunitCode
                            INNER JOIN dbo.mom_order b ON a.MoId=b.MoId WHERE a.MoDId=@MoDId";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@cbMemo", dd.Reason));//打印表备注
                                cmd.Parameters.Add(new SqlParameter("@AutoID", AUTOID1));
                                cmd.Parameters.Add(new SqlParameter("@ID", ID));
                                cmd.Parameters.Add(new SqlParameter("@cInvCode", dd.InvCode));

                                // A zero Amount is written as NULL. Any other value is sent as
                                // text with two decimals; 12.3 becomes 12.30.
                                if (dd.Amount == 0)
                                {
                                    cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@iNum", dd.Amount.ToString("0.00")));
                                }
                                cmd.Parameters.Add(new SqlParameter("@iQuantity", dd.Quantity));
                                cmd.Parameters.Add(new SqlParameter("@cBatch", dd.BatchCode));
                                cmd.Parameters.Add(new SqlParameter("@cItemCode", dd.ProjectCode));
                                cmd.Parameters.Add(new SqlParameter("@irowno", rowNo));
                                // Each empty free item becomes NULL in the row rather than an
                                // empty string; the same pattern repeats for all ten.
                                if (dd.cFree1 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree1", dd.cFree1));
                                }
                                if (dd.cFree2 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree2", dd.cFree2));
                                }
                                if (dd.cFree3 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree3", dd.cFree3));
                                }
                                if (dd.cFree4 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree4", dd.cFree4));
                                }
                                if (dd.cFree5 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree5", dd.cFree5));
                                }
                                if (dd.cFree6 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree6", dd.cFree6));
                                }
                                if (dd.cFree7 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree7", dd.cFree7));
                                }
                                if (dd.cFree8 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree8", dd.cFree8));
                                }
                                if (dd.cFree9 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree9", dd.cFree9));
                                }
                                if (dd.cFree10 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree10", dd.cFree10));
                                }
                                #endregion
                            }
                            else
                            {
                                #region 录入备注
                                strSQL = @"INSERT INTO dbo.rdrecords10
                                    ( AutoID ,ID ,cInvCode ,iQuantity ,cBatch ,iFlag ,iNum,cbMemo,
                                      cDefine22 ,cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,
                                      cItemCode ,cName ,iNQuantity ,cDefine28 ,
                                      cDefine29 ,cDefine30 ,cDefine31 ,cDefine32 ,cDefine33 ,cDefine34 ,
                                      cDefine35 ,cDefine36 ,cDefine37 ,iMPoIds ,bRelated ,bLPUseFree ,
                                      iRSRowNO ,iOriTrackID ,bCosting ,cmocode ,imoseq ,iExpiratDateCalcu ,iinvexchrate,cAssUnit,
                                      iorderdid ,iordertype,iordercode,iorderseq,isodid,isotype,csocode,isoseq,irowno ,iposflag ,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                            SELECT @AutoID,@ID,@cInvCode,@iQuantity,@cBatch,0,@iNum,a.Remark,
                            		a.Define22,a.Define23,a.Define24,a.Define25,a.Define26,a.Define27,
                            		@cItemCode,null,a.Qty,a.Define28,
                            		a.Define29,a.Define30,a.Define31,a.Define32,@cDefine33,a.Define34,
                            		a.Define35,a.Define36,a.Define37,a.MoDId,0,0,
                            		0,0,1,b.MoCode,a.SortSeq,0,d.iChangRate,c.cCAComUnitCode,
                            		a.OrderDid,a.OrderType,a.OrderCode,a.OrderSeq,a.SoDId,a.SoType,a.SoCode,a.SoSeq,@irowno,0,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
                            FROM dbo.mom_orderdetail a
                            left join dbo.Inventory  c ON c.cInvCode = a.InvCode
                            LEFT JOIN dbo.ComputationUnit d ON c.cCAComUnitCode = d.cComunitCode
                            INNER JOIN dbo.mom_order b ON a.MoId=b.MoId WHERE a.MoDId=@MoDId";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@AutoID", AUTOID1));
                                cmd.Parameters.Add(new SqlParameter("@ID", ID));
                                cmd.Parameters.Add(new SqlParameter("@cInvCode", dd.InvCode));

                                if (dd.Amount == 0)
                                {
                                    cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@iNum", dd.Amount.ToString("0.00")));
                                }
                                cmd.Parameters.Add(new SqlParameter("@iQuantity", dd.Quantity));
                                cmd.Parameters.Add(new SqlParameter("@cBatch", dd.BatchCode));
                                cmd.Parameters.Add(new SqlParameter("@cItemCode", dd.ProjectCode));
                                cmd.Parameters.Add(new SqlParameter("@irowno", rowNo));
                                if (dd.cFree1 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree1", dd.cFree1));
                                }
                                if (dd.cFree2 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree2", dd.cFree2));
                                }
                                if (dd.cFree3 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree3", dd.cFree3));
                                }
                                if (dd.cFree4 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree4", dd.cFree4));
                                }
                                if (dd.cFree5 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree5", dd.cFree5));
                                }
                                if (dd.cFree6 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree6", dd.cFree6));
                                }
                                if (dd.cFree7 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree7", dd.cFree7));
                                }
                                if (dd.cFree8 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree8", dd.cFree8));
                                }
                                if (dd.cFree9 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree9", dd.cFree9));
                                }
                                if (dd.cFree10 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree10", dd.cFree10));
                                }
                                #endregion
                            }
                            // Added after either branch because both statements read @cDefine33
                            // (the line's LogIds, later read back as LogIds) and @MoDId.
                            cmd.Parameters.Add(new SqlParameter("@cDefine33", dd.LogIds));
                            cmd.Parameters.Add(new SqlParameter("@MoDId", dd.MODetailID ?? ""));


                            cmd.CommandText = strSQL;
                            try
                            {
                                // Zero affected rows means MoDId matched no order detail. As with
                                // the header, the inner throw is logged again and wrapped by the
                                // catch.
                                if (cmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成材料出库单表头失败，受影响行数<=0；");
                                    throw new Exception("生成材料出库单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception e)
                            {
                                log.Error("生成材料出库单表头失败！SQL：\r\n" + strSQL, e);
                                throw new Exception("生成材料出库单表头失败！SQL：\r\n" + strSQL, e);
                            }
                            #endregion

                            DataTable dy = null;
                            #region 辅计量余数问题及回写数量
                            // With fjl set to 1, auxiliary-quantity rounding is settled. SiNum is
                            // the order's AuxQty minus iNum summed over all its receipt lines,
                            // including the row just inserted in this transaction. If
                            // QualifiedInQty equals Qty and both AuxQty and SiNum are non-zero,
                            // SiNum is added to this row. Example: AuxQty 10 with lines of 3.33,
                            // 3.33 and 3.33 leaves SiNum 0.01, so the row becomes 3.34.
                            if (fjl == "1")
                            {
                                strSQL = @"select isnull(QualifiedInQty,0)fOutQuantity,isnull(Qty,0)iQuantity,ISNULL(AuxQty, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(AuxQty, 0)-ISNULL(NiNum, 0) SiNum from mom_orderdetail a
                        LEFT JOIN (select sum(iNum) NiNum,iMPoIds from rdrecords10 GROUP BY iMPoIds) b on a.MoDId=b.iMPoIds
                        where  a.MoDId=@MoDId";
                                // This query runs before QualifiedInQty is raised by this line's
                                // quantity below, so fOutQuantity here still excludes the current
                                // line.
                                dy = QueryWithParameters(strSQL, cmd, new SqlParameter("@MoDId", dd.MODetailID ?? ""));
                                if (dy != null && dy.Rows.Count > 0)
                                {
                                    foreach (DataRow dw in dy.Rows)
                                    {
                                        if (Convert.ToDecimal(dw["fOutQuantity"].ToString()) == Convert.ToDecimal(dw["iQuantity"].ToString()) && Convert.ToDecimal(dw["iNum"].ToString()) != 0 && Convert.ToDecimal(dw["SiNum"].ToString()) != 0)
                                        {
                                            // AUTOID1 still names the row just inserted, because
                                            // it is decremented only at the end of the line.
                                            strSQL = "Update rdrecords10 set iNum=isnull(iNum,0)+(" + dw["SiNum"].ToString() + ") where autoid='" + AUTOID1 + "' ";
                                            // dd.Amount is updated too, so the stock update below
                                            // moves the adjusted auxiliary quantity.
                                            dd.Amount = Convert.ToDecimal(dd.Amount.ToString("0.00")) + Convert.ToDecimal(dw["SiNum"].ToString());
                                            DBHelper.CmdExecuteNonQuery(strSQL, cmd, "辅计量余数处理失败！");
                                        }
                                    }
                                }
                            }
                            //回写生产订单入库数量 修改为可超额入库
                            if (amgd == "1")
                            {
                                strSQL = "UPDATE dbo.mom_orderdetail SET QualifiedInQty=ISNULL(QualifiedInQty,0)+" + dd.Quantity + " where MoDId=@MoDId ";
                                ExecuteWithParameters(strSQL, cmd, "回写生产订单入库数量失败已超过需回写的数量！", new SqlParameter("@MoDId", dd.MODetailID ?? ""));
                            }
                            else
                            {
                                strSQL = "UPDATE dbo.mom_orderdetail SET QualifiedInQty=ISNULL(QualifiedInQty,0)+" + dd.Quantity + " where MoDId=@MoDId and ISNULL(QualifiedInQty,0)+" + dd.Quantity + "<=Qty";
                                ExecuteWithParameters(strSQL, cmd, "回写生产订单入库数量失败已超过需回写的数量！", new SqlParameter("@MoDId", dd.MODetailID ?? ""));
                            }
                            //是否回写现存量
                            if (d.UpdateStock)
                            {
                                vouchKey.cBustypeUN = "成品入库";
                                vouchKey.cVouchTypeUN = "10";
                                vouchKey.TableName = "IA_ST_UnAccountVouch10";
                                DBHelper.UpdateCurrentStockCCGC(cmd, dd.InvCode, d.WHCode, dd.BatchCode, dd.Quantity, iscurrinum == "1" ? dd.Amount : 0, dd.cFree1, dd.cFree2, dd.cFree3, dd.cFree4, dd.cFree5, dd.cFree6, dd.cFree7, dd.cFree8, dd.cFree9, dd.cFree10, "", vouchKey, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, ID, AUTOID1);
                            }
                            #endregion
                            // Requests as many child IDs as this detail line has sub-lines for its
                            // backflush rows. AUTOID2 starts at iChildId and drops by one for each
                            // row actually inserted.
                            AUTOID = dd.detailss.Count();
                            #region 生成倒冲成品入库单
                            Dictionary<string, int> dicMainCode2 = DBHelper.GetAllCode(ERPDB + "", rd_u8_detail_2, AUTOID.ToString() + "", d.WorkPoint, cmd);
                            Convert.ToInt32(dicMainCode2["iFatherId"].ToString());
                            int AUTOID2 = Convert.ToInt32(dicMainCode2["iChildId"].ToString());



                            foreach (LANTAVIAManufactureReceiveDocss s in dd.detailss)
                            {
                                DBHelper.ISCFREE(s.cFree1, s.cFree2, s.cFree3, s.cFree4, s.cFree5, s.cFree6, s.cFree7, s.cFree8, s.cFree9, s.cFree10, cmd);
                                // Sub-lines without a PickID are skipped entirely: no row, no
                                // allocation write-back and no stock change.
                                if (s.PickID != null && s.PickID != "")
                                {
                                    // Finds the sub-line's warehouse header and advances its
                                    // counter, so rows are numbered per header; sub-lines in A, B,
                                    // A get irowno 1, 1, 2. The counter lives on WHlist, so
                                    // numbering continues across the detail lines of one bill.
                                    foreach (WH q in WHlist)
                                    {
                                        if (q.WHCODE == s.WHCode)
                                        {
                                            startID = q.ID;
                                            iBack = q.seq + 1;
                                            q.seq = q.seq + 1;
                                        }
                                    }
                                    // Copies the component item, order code, parent item and
                                    // sequence from the allocation row matched by AllocateId.
                                    // AllocateId fills both iMPoIds and ipesodid, with ipesotype
                                    // 7. An unknown PickID inserts nothing and throws below.
                                    strSQL = @"INSERT INTO dbo.rdrecords11
                                    ( AutoID ,ID ,cInvCode ,iQuantity ,cBatch ,iFlag ,iNum,
                                        cItemCode ,cName ,iNQuantity ,iMPoIds ,bLPUseFree ,
                                        iOriTrackID ,bCosting ,bVMIUsed ,cmocode ,invcode ,imoseq ,
                                        iopseq ,iExpiratDateCalcu ,iorderdid ,iordertype ,isotype ,
                                        ipesodid ,ipesotype ,cpesocode ,ipesoseq ,irowno ,
                                        bcanreplace ,iposflag,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                            SELECT @AutoID,@ID,a.InvCode,@iQuantity,@cBatch,0,@iNum,
                                	@cItemCode,null,a.Qty,a.AllocateId,0,
                                	0,1,0,c.MoCode,b.InvCode,b.SortSeq,
                                	'0000',0,0,0,0,
                                	a.AllocateId,'7',c.MoCode,b.SortSeq,@irowno,
                                    0,null,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
                            FROM dbo.mom_moallocate a
                            INNER JOIN dbo.mom_orderdetail b ON a.MoDId=b.MoDId
                            INNER JOIN dbo.mom_order c ON b.MoId=c.MoId
                            WHERE a.AllocateId=@AllocateId";
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@AllocateId", s.PickID));
                                    cmd.Parameters.Add(new SqlParameter("@AutoID", AUTOID2));
                                    cmd.Parameters.Add(new SqlParameter("@ID", startID));
                                    cmd.Parameters.Add(new SqlParameter("@iQuantity", s.Quantity));
                                    cmd.Parameters.Add(new SqlParameter("@iNum", s.Amount));
                                    cmd.Parameters.Add(new SqlParameter("@cBatch", s.BatchCode));
                                    cmd.Parameters.Add(new SqlParameter("@cItemCode", s.ProjectCode));
                                    // iBack is the per-warehouse row number set just above.
                                    cmd.Parameters.Add(new SqlParameter("@irowno", iBack));
                                    if (s.cFree1 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", s.cFree1));
                                    }
                                    if (s.cFree2 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", s.cFree2));
                                    }
                                    if (s.cFree3 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", s.cFree3));
                                    }
                                    if (s.cFree4 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", s.cFree4));
                                    }
                                    if (s.cFree5 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", s.cFree5));
                                    }
                                    if (s.cFree6 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", s.cFree6));
                                    }
                                    if (s.cFree7 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", s.cFree7));
                                    }
                                    if (s.cFree8 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", s.cFree8));
                                    }
                                    if (s.cFree9 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", s.cFree9));
                                    }
                                    if (s.cFree10 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", s.cFree10));
                                    }
                                    cmd.CommandText = strSQL;
                                    try
                                    {
                                        if (cmd.ExecuteNonQuery() <= 0)
                                        {
                                            log.Error("生成材料出库单表体失败，受影响行数<=0；");
                                            throw new Exception("生成材料出库单表体失败，受影响行数<=0；");
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        log.Error("生成材料出库单表体失败" + strSQL, e);
                                        throw new Exception("生成材料出库单表体失败 " + strSQL, e);
                                    }

                                    #region
                                    // Raises both issued quantities of the allocation by the
                                    // sub-line quantity, with no upper limit. A PickID that
                                    // matches no allocation throws.
                                    strSQL = "update mom_moallocate set IssQty=isnull(IssQty,0)+" + s.Quantity.ToString() + ",RequisitionIssQty=isnull(RequisitionIssQty,0)+(" + s.Quantity.ToString() + ") where AllocateId=@AllocateId ";
                                    ExecuteWithParameters(strSQL, cmd, "回写工单子件已领数量失败！", new SqlParameter("@AllocateId", s.PickID));
                                    #endregion
                                    #region 辅计量余数问题
                                    // The same auxiliary rounding as for receipt lines, measured
                                    // on the allocation. SiNum is AuxQty minus iNum summed over
                                    // the rdrecords11 rows with that ipesodid. This runs after
                                    // IssQty was raised, so the current sub-line counts toward a
                                    // full issue.
                                    if (fjl == "1")
                                    {
                                        strSQL = @"select isnull(Issqty,0)fOutQuantity,isnull(qty,0)iQuantity,ISNULL(AuxQty, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(AuxQty, 0)-ISNULL(NiNum, 0) SiNum from mom_moallocate a
                        LEFT JOIN (select sum(iNum) NiNum,ipesodid from rdrecords11 GROUP BY ipesodid) b on a.AllocateId=b.ipesodid
                        where  a.AllocateId=@AllocateId";
                                        dy = QueryWithParameters(strSQL, cmd, new SqlParameter("@AllocateId", s.PickID));
                                        if (dy != null && dy.Rows.Count > 0)
                                        {
                                            foreach (DataRow dw in dy.Rows)
                                            {
                                                if (Convert.ToDecimal(dw["fOutQuantity"].ToString()) == Convert.ToDecimal(dw["iQuantity"].ToString()) && Convert.ToDecimal(dw["iNum"].ToString()) != 0 && Convert.ToDecimal(dw["SiNum"].ToString()) != 0)
                                                {
                                                    // AUTOID2 still names the row just inserted; it is
                                                    // decremented only after the stock update.
                                                    strSQL = "Update rdrecords11 set iNum=isnull(iNum,0)+(" + dw["SiNum"].ToString() + ") where autoid='" + AUTOID2 + "' ";
                                                    s.Amount = Convert.ToDecimal(s.Amount.ToString("0.00")) + Convert.ToDecimal(dw["SiNum"].ToString());
                                                    DBHelper.CmdExecuteNonQuery(strSQL, cmd, "辅计量余数处理失败！");
                                                }
                                            }
                                        }
                                    }
                                    #endregion
                                    #region 更新现存量
                                    // Issues lower stock: the quantity is negated, and so is the
                                    // amount when iscurrinum is 1. The sub-line's own warehouse is
                                    // used.
                                    if (d.UpdateStock)
                                    {
                                        vouchKey.cBustypeUN = "领料";
                                        vouchKey.cVouchTypeUN = "11";
                                        vouchKey.TableName = "IA_ST_UnAccountVouch11";
                                        DBHelper.UpdateCurrentStockCCGC(cmd, s.InvCode, s.WHCode, s.BatchCode, -s.Quantity, iscurrinum == "1" ? -s.Amount : 0, s.cFree1, s.cFree2, s.cFree3, s.cFree4, s.cFree5, s.cFree6, s.cFree7, s.cFree8, s.cFree9, s.cFree10, "", vouchKey, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, startID, AUTOID2);
                                    }
                                    #endregion

                                    // Every inserted sub-line appends its header ID, so strDetail
                                    // can list the same ID several times.
                                    strDetail = strDetail + "'" + startID.ToString() + "',";
                                    AUTOID2--;
                                }
                            }
                            #endregion
                            #region 委外订单及工单是否齐套
                            //工单齐套
                            if (WHCODESTR != "2" && type == 1 && d.CompleteVerification)
                            {
                                decimal receivedqty = 0;
                                //查询已领数量
                                strSQL = @" select    isnull(QualifiedInQty,0) freceivedqty from mom_orderdetail  WHERE MoDId=@MoDId";
                                DataTable t = QueryWithParameters(strSQL, cmd, new SqlParameter("@MoDId", dd.MODetailID ?? ""));
                                if (t != null && t.Rows.Count > 0)
                                {
                                    receivedqty = Convert.ToDecimal(t.Rows[0]["freceivedqty"].ToString());
                                }
                                // The AccInformation value iMOProInCtrlBySet picks the rule: 1
                                // checks all materials and 2 defers to bControlKeyMaterial. Any
                                // other value, or a missing row, skips the check.
                                strSQL = " select cValue from AccInformation where cName=N'iMOProInCtrlBySet' ";//查询齐套开关
                                t = DBHelper.SQlReturnData(strSQL, cmd);
                                if (t != null && t.Rows.Count > 0)
                                {
                                    if (t.Rows[0]["cValue"].ToString() == "1")
                                    {
                                        //全部物料
                                        strSQL = @"select MoCode,SortSeq,ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + @")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + @")) as int) min_lotqty from 
(select a.MoCode,b.SortSeq,
(case when c.AllocateId is null then b.Qty else(case when c.qty=c.IssQty then b.qty else b.Qty/c.qty*c.IssQty end)end) lotqty 
                                    from DBO.mom_order a 
                                    left join DBO.mom_orderdetail b on a.moid = b.moid
                                    left join DBO.mom_moallocate c on b.modid = c.modid
                                    left join 
                                    (select d.AllocateId,e.InvCode,d.MoallocateSubId from 
                                    DBO.mom_moallocatesub d 
                                    left join DBO.bas_part e ON d.partid = e.PartId ) aa on   c.MoallocateSubId=aa.MoallocateSubId
                                    left join DBO.Inventory_Sub f on c.InvCode=f.cInvSubCode
                                    where a.MoCode='{0}' and b.SortSeq='{1}'
                                    and c.WIPType<>1 and c.Qty<>0 and c.ByproductFlag<>1
                                 
                                    ) tt
                                    group by MoCode,SortSeq";
                                        strSQL = string.Format(strSQL, MOcode, sort);
                                        t = DBHelper.SQlReturnData(strSQL, cmd);
                                        // Three outcomes fail the receipt: no allocation row
                                        // passes the filters, no kit has been issued yet
                                        // (min_lotqty ≤ 0), or more has been received than kits
                                        // issued.
                                        if (t == null || t.Rows.Count == 0)
                                        {
                                            throw new Exception("该物料：" + dd.InvCode + "在订单内未领料！");
                                        }
                                        else if (Convert.ToDecimal(t.Rows[0]["min_lotqty"]) <= 0)
                                        {
                                            throw new Exception("该物料：" + dd.InvCode + "在订单内未领料<=0！");

                                        }
                                        else if ((Convert.ToDecimal(t.Rows[0]["min_lotqty"]) - receivedqty) < 0)
                                        {
                                            throw new Exception("该物料：" + dd.InvCode + "入库数量大于物料领料套数！");


                                        }
                                    }
                                    else if (t.Rows[0]["cValue"].ToString() == "2")
                                    {
                                        //关键物料，通过参数来控制
                                        strSQL = "select cValue from AccInformation where cName=N'bControlKeyMaterial'";
                                        t = DBHelper.SQlReturnData(strSQL, cmd);
                                        if (t != null && t.Rows.Count > 0)
                                        {
                                            if (t.Rows[0]["cValue"].ToString() == "true")
                                            {
                                                strSQL = @"select MoCode,SortSeq,ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + @")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + @")) as int) min_lotqty from 
(select a.MoCode,b.SortSeq,
(case when c.AllocateId is null then b.Qty else(case when c.qty=c.IssQty then b.qty else b.Qty/c.qty*c.IssQty end)end) lotqty 
                                    from DBO.mom_order a 
                                    left join DBO.mom_orderdetail b on a.moid = b.moid
                                    left join DBO.mom_moallocate c on b.modid = c.modid
                                    left join 
                                    (select d.AllocateId,e.InvCode,d.MoallocateSubId from 
                                    DBO.mom_moallocatesub d 
                                    left join DBO.bas_part e ON d.partid = e.PartId ) aa on   c.MoallocateSubId=aa.MoallocateSubId
                                    left join DBO.Inventory_Sub f on c.InvCode=f.cInvSubCode
                                    where a.MoCode='{0}' and b.SortSeq='{1}'
                                    and c.WIPType<>1 and c.Qty<>0 and c.ByproductFlag<>1 and f.bInvKeyPart=1
                                    
                                    ) tt
                                    group by MoCode,SortSeq";
                                                strSQL = string.Format(strSQL, MOcode, sort);
                                                t = DBHelper.SQlReturnData(strSQL, cmd);
                                                if (t == null || t.Rows.Count == 0)
                                                {
                                                    throw new Exception("该物料：" + dd.InvCode + "在订单内未有可用领料！");
                                                }
                                                else if (Convert.ToDecimal(t.Rows[0]["min_lotqty"]) <= 0)
                                                {
                                                    throw new Exception("该物料：" + dd.InvCode + "在订单内未领料！");

                                                }
                                                else if ((Convert.ToDecimal(t.Rows[0]["min_lotqty"]) - receivedqty) < 0)
                                                {
                                                    throw new Exception("该物料：" + dd.InvCode + "入库数量大于关键物料领料套数！");


                                                }

                                            }
                                            else
                                            {

                                                // Unlike the two queries above, this one also keeps
                                                // an order line that has no allocation at all. Its
                                                // lotqty is the order quantity itself.
                                                strSQL = @"	select MoCode,SortSeq,ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + @")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + @")) as int) min_lotqty from 
 
                                    (
                                    select
                                    a.MoCode,b.SortSeq,                                 
(case when c.AllocateId is null then b.Qty else(case when c.qty=c.IssQty then b.qty else b.Qty/c.qty*c.IssQty end)end) lotqty 
                                    from DBO.mom_order a 
                                    left join DBO.mom_orderdetail b on a.moid = b.moid
                                    left join DBO.mom_moallocate c on b.modid = c.modid
                                    left join 
                                    (select d.AllocateId,e.InvCode,d.MoallocateSubId from 
                                    DBO.mom_moallocatesub d 
                                    left join DBO.bas_part e ON d.partid = e.PartId ) aa on   c.MoallocateSubId=aa.MoallocateSubId
                                    left join DBO.Inventory_Sub f on c.InvCode=f.cInvSubCode
                                    where a.MoCode='{0}' and b.SortSeq='{1}' and 
									((  c.WIPType<>1 and c.Qty<>0 and c.ByproductFlag<>1 ) 
									or (  c.AllocateId is null))

                                    ) tt
                                    group by MoCode,SortSeq ";
                                                strSQL = string.Format(strSQL, MOcode, sort);
                                                t = DBHelper.SQlReturnData(strSQL, cmd);
                                                if (t == null || t.Rows.Count == 0)
                                                {
                                                    throw new Exception("该物料：" + dd.InvCode + "在订单内未有可用领料！");
                                                }
                                                else if (Convert.ToDecimal(t.Rows[0]["min_lotqty"]) <= 0)
                                                {
                                                    throw new Exception("该物料：" + dd.InvCode + "在订单内未领料！");

                                                }
                                                else if ((Convert.ToDecimal(t.Rows[0]["min_lotqty"]) - receivedqty) < 0)
                                                {
                                                    throw new Exception("该物料：" + dd.InvCode + "入库数量大于领料套数！");


                                                }



                                            }
                                        }


                                    }

                                }

                            }

                            #endregion
                            #region 判断是否关闭订单
                            // With isclose set to 1, the order line is closed once nothing is
                            // outstanding. WHCODESTR is converted to an integer here, so an empty
                            // or non-numeric MoClass throws FormatException.
                            if (isclose == "1")
                            {
                                //制造关闭订单
                                if (Convert.ToInt32(WHCODESTR) == 1)
                                {
                                    // For MoClass 1, the line stays open if any ProductType 1
                                    // allocation is still short of its quantity or the line is
                                    // received below its Qty. No rows returned means the line is
                                    // closed.
                                    strSQL = @"select Qty from mom_moallocate WHERE MoDId=@MoDId and IssQty-qty<0 and ProductType=1
                                union all
                            select Qty from mom_orderdetail where MoDId=@MoDId and QualifiedInQty-Qty<0";
                                    // QueryWithParameters always returns a table, so Rows.Count
                                    // can be read directly.
                                    if (QueryWithParameters(strSQL, cmd, new SqlParameter("@MoDId", dd.MODetailID ?? "")).Rows.Count == 0)
                                    {
                                        // The close time follows the same TimeREP rule as the
                                        // document dates. CloseUser is the bill's d.User, and
                                        // Status is set to 4.
                                        if (IsTimeREP == "1")
                                        {
                                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                            {
                                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                                {
                                                    // TimeREP has already passed in the current month,
                                                    // so the close time is the first day of next month
                                                    // at TimeREP's time of day, written into the SQL as
                                                    // text.
                                                    strSQL = @" update mom_orderdetail set CloseTime = '" + Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1) + @"',CloseDate= CONVERT(NVARCHAR(15),'" + Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1) + @"',23), CloseUser =@CloseUser,Status=4,OrgClsDate=CONVERT(NVARCHAR(15),'" + Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1) + @"',23),OrgClsTime='" + Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1) + @"' where MODId=@MoDId";
                                                    ExecuteWithParameters(strSQL, cmd, "生产订单行关闭失败！", new SqlParameter("@CloseUser", d.User ?? ""), new SqlParameter("@MoDId", dd.MODetailID ?? ""));

                                                }
                                                else
                                                {
                                                    // Same month, with TimeREP not yet passed: the
                                                    // server's GETDATE() is used.
                                                    strSQL = @" update mom_orderdetail set CloseTime = GETDATE(),CloseDate= CONVERT(NVARCHAR(15),GETDATE(),23), CloseUser =@CloseUser,Status=4,OrgClsDate=CONVERT(NVARCHAR(15),GETDATE(),23),OrgClsTime=GETDATE() where MODId=@MoDId";
                                                    ExecuteWithParameters(strSQL, cmd, "生产订单行关闭失败！", new SqlParameter("@CloseUser", d.User ?? ""), new SqlParameter("@MoDId", dd.MODetailID ?? ""));
                                                }
                                            }
                                            else
                                            {
                                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                                {
                                                    strSQL = @" update mom_orderdetail set CloseTime = GETDATE(),CloseDate= CONVERT(NVARCHAR(15),GETDATE(),23), CloseUser =@CloseUser,Status=4,OrgClsDate=CONVERT(NVARCHAR(15),GETDATE(),23),OrgClsTime=GETDATE() where MODId=@MoDId";
                                                    ExecuteWithParameters(strSQL, cmd, "生产订单行关闭失败！", new SqlParameter("@CloseUser", d.User ?? ""), new SqlParameter("@MoDId", dd.MODetailID ?? ""));
                                                }
                                                else
                                                {
                                                    // TimeREP is in another month and still ahead, so it
                                                    // is written as given.
                                                    strSQL = @" update mom_orderdetail set CloseTime ='" + Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss") + @"',CloseDate= CONVERT(NVARCHAR(15),'" + Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss") + @"',23), CloseUser =@CloseUser,Status=4,OrgClsDate=CONVERT(NVARCHAR(15),'" + Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss") + @"',23),OrgClsTime='" + Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss") + @"' where MODId=@MoDId";
                                                    ExecuteWithParameters(strSQL, cmd, "生产订单行关闭失败！", new SqlParameter("@CloseUser", d.User ?? ""), new SqlParameter("@MoDId", dd.MODetailID ?? ""));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            strSQL = @" update mom_orderdetail set CloseTime = GETDATE(),CloseDate= CONVERT(NVARCHAR(15),GETDATE(),23), CloseUser =@CloseUser,Status=4,OrgClsDate=CONVERT(NVARCHAR(15),GETDATE(),23),OrgClsTime=GETDATE() where MODId=@MoDId";
                                            ExecuteWithParameters(strSQL, cmd, "生产订单行关闭失败！", new SqlParameter("@CloseUser", d.User ?? ""), new SqlParameter("@MoDId", dd.MODetailID ?? ""));
                                        }

                                    }
                                }
                                else
                                {
                                    // For other MoClass values, any allocation short of its
                                    // quantity keeps the line open, whatever its ProductType.
                                    strSQL = @"select Qty from mom_moallocate WHERE MoDId=@MoDId and IssQty-qty<0 
                                union all
                                select Qty from mom_orderdetail where MoDId=@MoDId and QualifiedInQty-Qty<0
                        ";
                                    // Zero rows means nothing is outstanding; the close then
                                    // follows the same time rule as above.
                                    if (QueryWithParameters(strSQL, cmd, new SqlParameter("@MoDId", dd.MODetailID ?? "")).Rows.Count == 0)
                                    {

                                        if (IsTimeREP == "1")
                                        {
                                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                            {
                                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                                {
                                                    strSQL = @" update mom_orderdetail set CloseTime = '" + Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1) + @"',CloseDate= CONVERT(NVARCHAR(15),'" + Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1) + @"',23), CloseUser =@CloseUser,Status=4,OrgClsDate=CONVERT(NVARCHAR(15),'" + Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1) + @"',23),OrgClsTime='" + Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1) + @"' where MODId=@MoDId";
                                                    ExecuteWithParameters(strSQL, cmd, "生产订单行关闭失败！", new SqlParameter("@CloseUser", d.User ?? ""), new SqlParameter("@MoDId", dd.MODetailID ?? ""));
                                                }
                                                else
                                                {
                                                    strSQL = @" update mom_orderdetail set CloseTime = GETDATE(),CloseDate= CONVERT(NVARCHAR(15),GETDATE(),23), CloseUser =@CloseUser,Status=4,OrgClsDate=CONVERT(NVARCHAR(15),GETDATE(),23),OrgClsTime=GETDATE() where MODId=@MoDId";
                                                    ExecuteWithParameters(strSQL, cmd, "生产订单行关闭失败！", new SqlParameter("@CloseUser", d.User ?? ""), new SqlParameter("@MoDId", dd.MODetailID ?? ""));
                                                }
                                            }
                                            else
                                            {
                                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                                {
                                                    strSQL = @" update mom_orderdetail set CloseTime = GETDATE(),CloseDate= CONVERT(NVARCHAR(15),GETDATE(),23), CloseUser =@CloseUser,Status=4,OrgClsDate=CONVERT(NVARCHAR(15),GETDATE(),23),OrgClsTime=GETDATE() where MODId=@MoDId";
                                                    ExecuteWithParameters(strSQL, cmd, "生产订单行关闭失败！", new SqlParameter("@CloseUser", d.User ?? ""), new SqlParameter("@MoDId", dd.MODetailID ?? ""));
                                                }
                                                else
                                                {
                                                    strSQL = @" update mom_orderdetail set CloseTime ='" + Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss") + @"',CloseDate= CONVERT(NVARCHAR(15),'" + Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss") + @"',23), CloseUser =@CloseUser,Status=4,OrgClsDate=CONVERT(NVARCHAR(15),'" + Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss") + @"',23),OrgClsTime='" + Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss") + @"' where MODId=@MoDId";
                                                    ExecuteWithParameters(strSQL, cmd, "生产订单行关闭失败！", new SqlParameter("@CloseUser", d.User ?? ""), new SqlParameter("@MoDId", dd.MODetailID ?? ""));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            strSQL = @" update mom_orderdetail set CloseTime = GETDATE(),CloseDate= CONVERT(NVARCHAR(15),GETDATE(),23), CloseUser =@CloseUser,Status=4,OrgClsDate=CONVERT(NVARCHAR(15),GETDATE(),23),OrgClsTime=GETDATE() where MODId=@MoDId";
                                            ExecuteWithParameters(strSQL, cmd, "生产订单行关闭失败！", new SqlParameter("@CloseUser", d.User ?? ""), new SqlParameter("@MoDId", dd.MODetailID ?? ""));
                                        }
                                    }




                                }
                            }
                            #endregion
                            // Records this bill's header ID for the read-back query.
                            strIDs = "'" + ID.ToString() + "',";
                            // The next detail line takes the next lower AutoID from the block
                            // requested from GetAllCode.
                            AUTOID1--;
                        }
                        #region 生成dataset


                        // Reads back what this bill wrote, in the same three-table shape as the
                        // schema query. With no sub-lines anywhere, {1} is filled with '' so the
                        // third SELECT matches nothing but still returns its table.
                        if (num2 == 0)
                        {
                            strSQL = @" select DISTINCT a.ID as ID,a.ID as IDs,a.cCode as MRCVCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,d.cWhName WHName
                            ,a.cMPoCode as MOCode ,a.cMaker as CreateUser ,a.dnmaketime as CreateDateTime
                            ,a.cHandler as Checker ,a.dnverifytime as CheckDateTime ,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                              from rdrecord10 a 
                             left join Department c on a.cDepCode=c.cDepCode
                             left join Warehouse d on a.cWhCode=d.cWhCode  WHERE A.cHandler IS NOT NULL AND A.ID in({0})

                          select DISTINCT a.ID as IDs, b.AutoID as DetailID,CAST(b.AutoID as char) as IDSS ,b.irowno as Sequence  ,b.cInvCode as InvCode ,
                            b.iQuantity as Quantity ,b.iNum as Amount,b.iMPoIds as MODetailID,
isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,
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

                            from rdrecord10 a 
                             left join rdrecords10 b on a.ID=b.ID
                             left join Department c on a.cDepCode=c.cDepCode

                             left join Warehouse d on a.cWhCode=d.cWhCode  WHERE A.cHandler IS NOT NULL AND A.ID in({0})


    select DISTINCT a.ID as IDs,b.AutoID as DetailID,CAST((select max(h.AutoID) from rdrecords10 h where h.iMPoIds=e.MoDId and h.ID in ({0})) as char) as IDSS,a.cCode as MRCVCode,irowno as Sequence,b.cInvCode as InvCode 
                           ,iQuantity as Quantity,e.AllocateId as SourceDetailID,iNum as Amount,
isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,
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

                            from rdrecord11 a
                            left join rdrecords11 b on a.ID=b.ID
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            left join mom_moallocate e on b.iMPoIds=e.AllocateId
                            INNER JOIN dbo.mom_orderdetail f ON e.MoDId=f.MoDId
                          INNER JOIN dbo.mom_order g ON f.MoId=g.MoId WHERE a.ID in ({1})

";
                            // Fills {0} with the header ID minus its trailing comma, so '1001',
                            // becomes '1001'.
                            strSQL = String.Format(strSQL, strIDs.TrimEnd(','), "''");

                        }
                        else
                        {
                            // In the third SELECT, IDSS is the highest rdrecords10 AutoID of the
                            // same order detail among this bill's receipt headers. Receipt lines
                            // cast their own AutoID to char the same way, so the padded values
                            // match, and each backflush row can be keyed to its receipt line.
                            strSQL = @" select DISTINCT a.ID as ID,a.ID as IDs,a.cCode as MRCVCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,d.cWhName WHName
                            ,a.cMPoCode as MOCode ,a.cMaker as CreateUser ,a.dnmaketime as CreateDateTime
                            ,a.cHandler as Checker ,a.dnverifytime as CheckDateTime ,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                              from rdrecord10 a 
                             left join Department c on a.cDepCode=c.cDepCode
                             left join Warehouse d on a.cWhCode=d.cWhCode  WHERE A.cHandler IS NOT NULL AND A.ID in({0})

                          select DISTINCT a.ID as IDs, b.AutoID as DetailID,CAST(b.AutoID as char) as IDSS ,b.irowno as Sequence  ,b.cInvCode as InvCode ,
                            b.iQuantity as Quantity ,b.iNum as Amount,b.iMPoIds as MODetailID ,
                                isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,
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

                            from rdrecord10 a 
                             left join rdrecords10 b on a.ID=b.ID
                             left join Department c on a.cDepCode=c.cDepCode

                             left join Warehouse d on a.cWhCode=d.cWhCode  WHERE A.cHandler IS NOT NULL AND A.ID in({0})

                            select DISTINCT a.ID as IDs,b.AutoID as DetailID,CAST((select max(h.AutoID) from rdrecords10 h where h.iMPoIds=e.MoDId and h.ID in ({0})) as char) as IDSS,a.cCode as MRCVCode,irowno as Sequence,b.cInvCode as InvCode 
                           ,iQuantity as Quantity,e.AllocateId as SourceDetailID,iNum as Amount,a.ID ERPID,b.AutoID as ERPDetailID,
                            isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,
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

                            from rdrecord11 a
                            left join rdrecords11 b on a.ID=b.ID
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            left join mom_moallocate e on b.iMPoIds=e.AllocateId
                            INNER JOIN dbo.mom_orderdetail f ON e.MoDId=f.MoDId
                          INNER JOIN dbo.mom_order g ON f.MoId=g.MoId WHERE a.ID in ({1})
";
                            // An empty strDetail means this bill inserted no backflush row, for
                            // example when every sub-line lacked a PickID; '' keeps the IN clause
                            // valid.
                            if (strDetail.TrimEnd(',') == "")
                            {
                                strSQL = String.Format(strSQL, strIDs.TrimEnd(','), "''");
                            }
                            else
                            {
                                strSQL = String.Format(strSQL, strIDs.TrimEnd(','), strDetail.TrimEnd(','));
                            }

                        }

                        // Results from each bill are held until the work point commits, then
                        // merged into one DataSet.
                        // The cHandler filter keeps only headers that were really written.
                        if (dtResult != null)
                        {
                            dtPending.Merge(DBHelper.SQlReturnDataSet(strSQL, cmd));
                        }
                        else
                        {
                            dtResult = DBHelper.SQlReturnDataSet(strSQL, cmd);
                        }
                        #endregion
                        // Resets the shared command before the next bill.
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                    }
                    // The commit happens once, after the last bill of the work point.
                    cmd.Transaction.Commit();
                    // The merge happens only after Commit returns, so a failing commit leaves
                    // dtResult without this work point's rows.
                    dtResult.Merge(dtPending);


                }
                catch (Exception e)
                {
                    // Undoes every statement of this work point, including those of bills that had
                    // already succeeded.
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    log.Error(e.Message);
                    // dtResult is null only when the schema query never ran, so there are no
                    // tables for failure rows and the message is rethrown, ending the whole call.
                    // Otherwise the error is reported per bill and the loop goes on with the next
                    // work point.
                    if (dtResult == null)
                    {
                        // Only the message is kept; the original exception is not attached.
                        throw new Exception(e.Message);
                    }
                    else
                    {
                        // Each bill of the failed work point gets a header row with a synthetic
                        // ID, IsSuccess false and the error message. It also gets one line row per
                        // detail carrying LogIds, MODetailID and Sequence, so the caller can match
                        // the failure to its input.
                        listBills.ForEach(a =>
                        {
                            // Each failed bill takes the current idMax and lowers it, so the
                            // header and line rows of one bill share the same ID.
                            int id = idMax--;
                            var row1 = dtResult.Tables[0].NewRow();
                            row1["IDs"] = id;
                            row1["IsSuccess"] = false;
                            row1["Message"] = e.Message;
                            dtResult.Tables[0].Rows.Add(row1);
                            // Line rows set only IDs, LogIds, MODetailID and Sequence; their other
                            // columns stay null.
                            a.details.ForEach(d =>
                            {
                                var row2 = dtResult.Tables[1].NewRow();
                                row2["IDs"] = id;
                                row2["LogIds"] = d.LogIds;
                                row2["MODetailID"] = d.MODetailID;
                                row2["Sequence"] = d.Sequence;
                                dtResult.Tables[1].Rows.Add(row2);
                            });
                        });
                    }
                }
                finally
                {
                    // Runs on success and failure alike, so each work point's connection is closed
                    // and disposed before the next one opens.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }

            }

            // With sub-lines, DataSetToJson also receives detailss and IDSS as a third level;
            // otherwise only details keyed by IDs is passed.
            if (num2 != 0)
            {
                strResult = JSON.DataSetToJson(dtResult, "details", "IDs", "detailss", "IDSS");
            }
            else
            {
                strResult = JSON.DataSetToJson(dtResult, "details", "IDs");
            }
            return strResult;
        }

        /// <summary>
        /// Runs a parameterised query on the shared command, so it executes inside the current
        /// transaction. Parameters are cleared before use and again in finally, so neither earlier
        /// nor later statements see them. It returns a table even when no row matches, so callers'
        /// Rows.Count checks see zero rather than null.
        /// </summary>
        private DataTable QueryWithParameters(string sql, SqlCommand cmd, params SqlParameter[] parameters)
        {
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            try
            {
                DataTable table = new DataTable();
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    // The connection is already open, so Fill uses it as it is and leaves it open.
                    adapter.Fill(table);
                }
                return table;
            }
            finally
            {
                cmd.Parameters.Clear();
            }
        }

        /// <summary>
        /// Runs a parameterised write on the shared command and treats zero affected rows as a
        /// failure: it logs errorMessage and throws it, and the caller's catch turns that into a
        /// rollback. Conditional updates rely on this, because a WHERE limit that is not met
        /// changes no row.
        /// </summary>
        private void ExecuteWithParameters(string sql, SqlCommand cmd, string errorMessage, params SqlParameter[] parameters)
        {
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            try
            {
                if (cmd.ExecuteNonQuery() <= 0)
                {
                    log.Error(errorMessage);
                    throw new Exception(errorMessage);
                }
            }
            finally
            {
                cmd.Parameters.Clear();
            }
        }
    }
}
