/*
 * Creates negative (red) material-issue records in the ERP database from a list of incoming bills
 * and returns the created records as JSON. Bills are grouped by WorkPoint, and each work point
 * gets its own connection and transaction. For each bill of that work point the code inserts one
 * rdrecord11 header, then one rdrecords11 line per detail. It then subtracts the quantity from the
 * source allocation or requisition and, if asked, updates current stock. Header and lines are
 * copied from a production order or from a material requisition, as SourceType decides. Each
 * bill's rows are read back, merged into one DataSet and turned into JSON at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using BrilaTro.Entity;
using BrilaTro.Common;
namespace BrilaTro.DataProject
{
    public partial class MOIssueDocNegatives
    {
        /// <summary>
        /// Returns the JSON built from every header and line created across all work points. An
        /// empty list throws before anything is logged or opened. Any failure inside a work point
        /// rolls back only that work point's transaction and is rethrown. Work points already
        /// finished stay committed, because each is committed on its own before the next one
        /// starts.
        /// </summary>
        public string CreateRd11bl(List<ICSMOIssueDocNegative> Bills)
        {
            // Stays null until the first bill's rows are read back. Later bills merge into it, so
            // the final DataSet holds every bill processed.
            DataSet ds = null;
            // Reused for every statement. The catch blocks put the current value into their error
            // text, so it names the statement that failed.
            string strSQL = string.Empty;
            // Holds the quoted header ID of the current bill, which the read-back query uses in
            // its IN list.
            string strID = string.Empty;
            // Shared by every bill and line. Its three fields are set right before each stock
            // update and then handed to DBHelper.
            VouchKey vk = new VouchKey();
            // Number of detail lines of the current bill. It is passed to GetAllCode as a string
            // when the header and line IDs are fetched.
            int count = 0;
            // Only a placeholder. A new connection for each work point replaces it, and the
            // finally block closes and disposes that connection.
            SqlConnection myconn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            // Guards against an empty list. A null list is not caught here and fails at Count with
            // a NullReferenceException.
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }

            // Logs the whole incoming list before any database work, so even rejected calls leave
            // a trace.
            LogInfo(Bills);
            // One pass per distinct WorkPoint. Bills that share a work point are written in the
            // same transaction and rise or fall together.
            foreach (string workpoint in
                Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                // The try covers the whole work point. Any exception from connect, insert,
                // write-back or stock update lands in the catch below, which rolls back everything
                // done for this work point.
                try
                {
                    // The connection string is picked per work point from the shared connString,
                    // so work points can point at different databases.
                    myconn = new SqlConnection(DBHelper.ConnectionStringFor(connString, workpoint));
                    myconn.Open();
                    // A single transaction is shared by every statement of this work point,
                    // including the DBHelper calls that receive cmd. All of them must run through
                    // this command to be part of it.
                    SqlTransaction tran = myconn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = tran;
                    cmd.Connection = myconn;

                    // Walks the full list each time and skips bills of other work points, so input
                    // order inside a work point is kept.
                    foreach (var Bill in Bills)
                    {
                        // Reset per bill, so the read-back query only sees the current bill's
                        // header.
                        strID = "";
                        count = Bill.details.Count();

                        if (workpoint == Bill.WorkPoint)
                        {
                            // Allows up to 300 seconds per statement.
                            cmd.CommandTimeout = 300;
                            // When isArrange is "是", a false result from IsInventoryConsolidation
                            // aborts the bill with an exception. That rolls back the whole work
                            // point, including bills already inserted for it.
                            if (isArrange == "是")
                            {
                                if (!DBHelper.IsInventoryConsolidation(cmd, Bill.WorkPoint))
                                {
                                    throw new Exception("U8正在整理现存量，请稍后再试");
                                }
                            }
                            // Takes the second '_'-separated part of WorkPoint: "X_Y_Z" yields
                            // "Y". A WorkPoint without '_' throws IndexOutOfRangeException, which
                            // lands in the work-point catch.
                            string ERPDB = Bill.WorkPoint.Split('_')[1];
                            // CRNALL must hold at least three '~'-separated parts. In order they
                            // give the record-type value, the card number and the template ID used
                            // below.
                            string[] Rd11Flag = CRNALL.Split('~');
                            string Rd11 = Rd11Flag[0];
                            string cardNumber = Rd11Flag[1];
                            string VT_ID = Rd11Flag[2];
                            string cGSBH = DBHelper.GetCardNumber(cardNumber, cmd);
                            // The returned dictionary must contain the keys iFatherId and
                            // iChildId, or the two lookups below throw KeyNotFoundException.
                            Dictionary<string, int> Code = DBHelper.GetAllCode(ERPDB ?? "", VT_ID,
                                count.ToString() ?? "", Bill.WorkPoint, cmd);
                            // The header ID. The header row, every line and the stock update all
                            // use it.
                            int iFatherId = Convert.ToInt32(Code["iFatherId"].ToString());
                            // The first line's AutoID. It is decremented after each line, so three
                            // lines get iChildId, iChildId-1 and iChildId-2.
                            int iChildId = Convert.ToInt32(Code["iChildId"].ToString());
                            // This local time feeds only the voucher number generator. The date
                            // written to the record comes from the @GETDATE parameter chosen
                            // further down.
                            DateTime GETDATE = DateTime.Now;
                            string CvouchType = DBHelper.GetRDCode(Rd11, cmd);
                            // Generates the voucher number cCode for the header. It receives the
                            // card number, the current time as text, a fixed user name and the
                            // record-type code.
                            string cCode = DBHelper.GetAllRDCode(cGSBH, GETDATE.ToString() ?? "", "admin",
                                CvouchType, Bill.WorkPoint, cmd);
                            // Template ID written to the header's VT_ID. It is looked up by the
                            // card number, not taken from the CRNALL segment.
                            string VT_ID11 = DBHelper.GetDefaultTemplate(cGSBH, cmd);
                            LANTAVIAUserInfo user = new LANTAVIAUserInfo();
                            // The bill's user is resolved to a person record, and its UserName
                            // fills both cHandler and cMaker.
                            user = DBHelper.GetPersonInfo(Bill.User, cmd);

                            // Any SourceType other than "领料申请单" is treated as a production-order
                            // source, including null.
                            if (Bill.SourceType != "领料申请单")
                            {
                                // The header comes from the production order whose MoCode equals
                                // SourceCode and whose detail matches DepCode. TOP 1 keeps it to
                                // one row. cMemo becomes MoCode plus '-' plus Define29, and
                                // iMQuantity takes the order detail Qty. dDate is cut to a
                                // yyyy-mm-dd date by CONVERT style 23, while dnmaketime keeps the
                                // full time. bredvouch is 1. If nothing matches, no row is
                                // inserted, and the row-count check below throws.
                                strSQL = @"INSERT INTO dbo.rdrecord11
                            ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cWhCode ,dDate ,cMemo,
                            cCode ,cRdCode ,cDepCode,cHandler ,bTransFlag ,cMaker ,
                            dVeriDate ,bpufirst ,biafirst ,VT_ID ,bIsSTQc 
                            ,cPsPcode ,cMPoCode ,iproorderid ,bFromPreYear ,
                            bIsLsQuery ,bIsComplement ,iDiscountTaxType ,ireturncount ,iverifystate ,
                            iswfcontrolled ,dnmaketime ,dnverifytime ,bredvouch ,iPrintCount,
                            iMQuantity)

                            SELECT TOP 1 @ID,0,'11','领料','生产订单',@cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),b.MoCode+'-'+a.Define29,
                            @cCode,@cRdCode,a.MDeptCode,@cHandler,0,@cMaker,
                            CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@VT_ID,0,
                            null,b.MoCode,a.MoId,0,
                            0,1,0,0,0,
                            0,@GETDATE,@GETDATE,1,1,
                            a.Qty
                            FROM dbo.mom_orderdetail a
                            left JOIN dbo.mom_order b ON a.MoId=b.MoId 
                            left join mom_morder c on a.modid=c.modid
                            WHERE b.MoCode=@SourceCode and a.MDeptCode=@DepCode";

                                // Clearing first matters because the command is reused. Leftover
                                // parameters from the previous bill or line would otherwise
                                // collide with these names.
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                                cmd.Parameters.Add(new SqlParameter("@cWhCode", Bill.WHCode));
                                cmd.Parameters.Add(new SqlParameter("@cCode", cCode));
                                cmd.Parameters.Add(new SqlParameter("@cHandler", user.UserName));
                                cmd.Parameters.Add(new SqlParameter("@cMaker", user.UserName));
                                cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID11));
                                cmd.Parameters.Add(new SqlParameter("@cRdCode", CvouchType));
                                // A null SourceCode or DepCode is sent as an empty string, which
                                // matches no order, so the insert affects zero rows.
                                cmd.Parameters.Add(new SqlParameter("@SourceCode", Bill.SourceCode ?? ""));
                                cmd.Parameters.Add(new SqlParameter("@DepCode", Bill.DepCode ?? ""));
                                // When IsTimeREP is "1", the voucher date follows TimeREP. If
                                // TimeREP falls in the current month and is already past, the date
                                // moves to the first day of the next month. If TimeREP is still
                                // ahead, the current time is used. In another month, the current
                                // time is used when TimeREP's month is earlier, and TimeREP
                                // itself otherwise.
                                if (IsTimeREP == "1")
                                {
                                    if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                    {
                                        if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                        {
                                            // TimeREP is already past within the current month.
                                            // Say it is the 10th: AddDays(1 - 10) moves it to the
                                            // 1st, and AddMonths(1) gives the 1st of next month,
                                            // keeping TimeREP's time of day. This branch passes a
                                            // DateTime, while the others pass formatted text.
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
                                // Only sets the text here. The header insert runs once, after both
                                // source branches have prepared it.
                                cmd.CommandText = strSQL;

                            }
                            else
                            {
                                // The header is copied from the requisition whose cCode equals
                                // SourceCode. cRdCode, cDepCode, cPersonCode, cMemo, the define
                                // fields and iMQuantity all come from it. This is why the
                                // parameters below include neither @cRdCode nor @DepCode. cSource
                                // is fixed to "领料申请单", cBusCode keeps the requisition number, and
                                // bredvouch is 1.
                                strSQL = @"INSERT INTO dbo.rdrecord11
                                    ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cBusCode ,cWhCode ,
                                      dDate ,cCode ,cRdCode ,cDepCode ,cPersonCode ,cHandler ,cMemo ,
                                      bTransFlag ,cMaker ,cDefine1 ,cDefine2 ,cDefine3 ,cDefine4 ,
                                      cDefine5 ,cDefine6 ,cDefine7 ,cDefine8 ,cDefine9 ,cDefine10 ,
                                      dVeriDate ,bpufirst ,biafirst ,VT_ID ,bIsSTQc ,cDefine11 ,
                                      cDefine12 ,cDefine13 ,cDefine14 ,cDefine15 ,cDefine16 ,
                                      bOMFirst ,bFromPreYear ,bIsComplement ,iDiscountTaxType ,
                                      ireturncount ,iverifystate ,iswfcontrolled ,cModifyPerson ,
                                      dnmaketime ,dnverifytime ,bredvouch ,bmotran ,bHYVouch ,iPrintCount,iMQuantity
                                    )
                            SELECT distinct @ID,0,'11','领料','领料申请单',a.cCode,@cWhCode,
                            		CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,a.cRdCode,a.cDepCode,a.cPersonCode,@cHandler,a.cMemo,
                            		0,@cMaker,a.cDefine1,cdefine2,a.cDefine3,a.cDefine4,
                            		a.cDefine5,a.cDefine6,a.cDefine7,a.cDefine8,a.cDefine9,a.cDefine10,
                            		CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@VT_ID,0,a.cDefine11,
                            		a.cDefine12,a.cDefine13,a.cDefine14,a.cDefine15,a.cDefine16,
                            		0,0,0,0,
                            		0,0,0,'',
                            		@GETDATE,@GETDATE,1,0,0,0,a.iMQuantity
                            FROM dbo.MaterialAppVouch a WHERE a.cCode=@SourceCode";

                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                                cmd.Parameters.Add(new SqlParameter("@cWhCode", Bill.WHCode));
                                cmd.Parameters.Add(new SqlParameter("@cCode", cCode));
                                cmd.Parameters.Add(new SqlParameter("@cHandler", user.UserName));
                                cmd.Parameters.Add(new SqlParameter("@cMaker", user.UserName));
                                cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID11));
                                cmd.Parameters.Add(new SqlParameter("@SourceCode", Bill.SourceCode ?? ""));
                                // Same date choice as the production-order branch, explained in
                                // the comment above it.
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

                            }

                            try
                            {
                                // A header insert that touches no rows counts as a failure.
                                // Throwing here stops the bill before any lines are written.
                                if (cmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成材料出库单表头失败，受影响行数<=0；");
                                    throw new Exception("生成材料出库单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Wraps the error with the SQL text and the original as inner
                                // exception. The work-point catch later keeps only the message.
                                log.Error("生成材料出库单表头失败" + strSQL, ex);
                                throw new Exception("生成材料出库单表头失败" + strSQL, ex);
                            }
                            // Line number written to irowno. It starts at 1 for each bill's first
                            // detail.
                            int s = 0;
                            foreach (var detail in Bill.details)
                            {
                                // Receives the line's ten free-item values on the same command,
                                // inside the transaction, before the line is inserted.
                                DBHelper.ISCFREE(detail.cFree1, detail.cFree2, detail.cFree3, detail.cFree4, detail.cFree5, detail.cFree6, detail.cFree7, detail.cFree8, detail.cFree9, detail.cFree10, cmd);

                                // Counted for every detail, so irowno runs 1, 2, 3 in detail
                                // order.
                                s = s + 1;
                                if (Bill.SourceType != "领料申请单")
                                {
                                    // The line is copied from the production-order allocation
                                    // whose AllocateId equals SourceDetailID. It joins order
                                    // detail, order, inventory and unit to fill the order code,
                                    // parent item, sort sequence, exchange rate and auxiliary
                                    // unit. iNQuantity takes the allocation's Qty. cpesocode and
                                    // ipesodid point back at the order and allocation, with
                                    // ipesotype fixed to '7'. If no allocation matches, zero rows
                                    // are inserted and the check below throws.
                                    strSQL = @"INSERT INTO dbo.rdrecords11
                                    ( AutoID ,ID ,cInvCode ,iQuantity ,cBatch ,iFlag ,iNum,
                                        cItemCode ,cName ,iNQuantity ,iMPoIds ,bLPUseFree ,
                                        iOriTrackID ,bCosting ,bVMIUsed ,cmocode ,invcode ,imoseq ,
                                        iopseq ,iExpiratDateCalcu ,iorderdid ,iordertype ,isotype ,
                                        ipesodid ,ipesotype ,cpesocode ,ipesoseq ,irowno ,iinvexchrate,cAssUnit,
                                        bcanreplace ,iposflag,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                            SELECT @AutoID,@ID,a.InvCode,@iQuantity,@cBatch,0,@iNum,
                                	@cItemCode,null,a.Qty,a.AllocateId,0,
                                	0,1,0,c.MoCode,b.InvCode,b.SortSeq,
                                	'0000',0,0,0,0,
                                	a.AllocateId,'7',c.MoCode,b.SortSeq,@irowno,g.iChangRate,f.cCAComUnitCode,
                                    0,null,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
                            FROM dbo.mom_moallocate a
                            INNER JOIN dbo.mom_orderdetail b ON a.MoDId=b.MoDId
                            INNER JOIN dbo.mom_order c ON b.MoId=c.MoId
 left join dbo.Inventory  f ON f.cInvCode = a.InvCode
                            LEFT JOIN dbo.ComputationUnit g ON f.cCAComUnitCode = g.cComunitCode
                            WHERE a.AllocateId=@SourceDetailID";

                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@AutoID", iChildId));
                                    cmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                                    // Quantities are stored negated, which makes this a negative
                                    // issue line. A detail Quantity of 4 is written as -4.
                                    cmd.Parameters.Add(new SqlParameter("@iQuantity", -detail.Quantity));
                                    // An Amount of 0 is written as NULL. Any other Amount is
                                    // rounded to two places by formatting and then negated: 3.456
                                    // becomes "3.46", then -3.46.
                                    if (detail.Amount == 0)
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@iNum", -Convert.ToDecimal(detail.Amount.ToString("0.00"))));
                                    }
                                    cmd.Parameters.Add(new SqlParameter("@cBatch", detail.BatchCode));
                                    cmd.Parameters.Add(new SqlParameter("@cItemCode", detail.ProjectCode));
                                    cmd.Parameters.Add(new SqlParameter("@irowno", s));
                                    // A null SourceDetailID is sent as an empty string, which
                                    // matches no allocation.
                                    cmd.Parameters.Add(new SqlParameter("@SourceDetailID", (object)detail.SourceDetailID ?? ""));



                                    // Each free item maps an empty string to NULL and otherwise
                                    // passes the value as given. The ten blocks differ only in the
                                    // field they read.
                                    if (detail.cFree1 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", detail.cFree1));
                                    }
                                    if (detail.cFree2 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", detail.cFree2));
                                    }
                                    if (detail.cFree3 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", detail.cFree3));
                                    }
                                    if (detail.cFree4 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", detail.cFree4));
                                    }
                                    if (detail.cFree5 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", detail.cFree5));
                                    }
                                    if (detail.cFree6 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", detail.cFree6));
                                    }
                                    if (detail.cFree7 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", detail.cFree7));
                                    }
                                    if (detail.cFree8 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", detail.cFree8));
                                    }
                                    if (detail.cFree9 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", detail.cFree9));
                                    }
                                    if (detail.cFree10 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", detail.cFree10));
                                    }


                                    cmd.CommandText = strSQL;
                                }
                                else
                                {
                                    #region  判断
                                    // Reads the requisition line's already-issued quantity
                                    // (fOutQuantity, 0 when NULL) before anything is inserted for
                                    // this line.
                                    strSQL = @" SELECT isnull(fOutQuantity,0) as fOutQuantity,iQuantity from MaterialAppVouchs a where a.AutoID=@SourceDetailID ";
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@SourceDetailID", (object)detail.SourceDetailID ?? ""));
                                    DataTable qry = DBHelper.SQlReturnData(strSQL, cmd);
                                    if (qry != null && qry.Rows.Count > 0)
                                    {
                                        // The line may return at most what was issued. With
                                        // fOutQuantity 5, returning 5 gives 0 and passes, while
                                        // returning 7 gives -2 and throws. If the requisition line
                                        // is not found, the check is skipped, and the insert below
                                        // then affects zero rows and throws.
                                        if (Convert.ToDecimal(qry.Rows[0][0].ToString()) - detail.Quantity < 0)
                                        {
                                            throw new Exception("退料数量不能小于领料单的已出数量！");
                                        }
                                    }
                                    #endregion
                                    // The line is copied from the requisition line whose AutoID
                                    // equals SourceDetailID. It keeps the define fields, project
                                    // item, order code and iMPoIds, and stores that AutoID in
                                    // iMaIDs. The read-back query uses iMaIDs to report the source
                                    // line. Here iNQuantity takes the same negated @iQuantity as
                                    // iQuantity.
                                    strSQL = @"INSERT INTO dbo.rdrecords11
                                        ( AutoID ,ID ,cInvCode ,iQuantity ,iFlag ,cDefine22 ,iMPoIds,cmocode,iNum,cbMemo,invcode,
                                          cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,
                                          cItem_class ,cItemCode ,cName ,cItemCName ,iNQuantity ,
                                          cDefine28 ,cDefine29 ,cDefine30 ,cDefine31 ,cDefine32 ,
                                          cDefine33 ,cDefine34 ,cDefine35 ,cDefine36 ,cDefine37 ,
                                          bLPUseFree ,iOriTrackID ,bCosting ,bVMIUsed ,iMaIDs ,
                                          iExpiratDateCalcu ,iordertype ,isotype ,ipesotype ,irowno,iinvexchrate,cAssUnit,
                                          cBatch,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                                SELECT @AutoID,@ID,a.cInvCode,@iQuantity,0,a.cDefine22,a.iMPoIds,a.cmocode,@iNum,a.cbMemo,a.invcode,
                                		a.cDefine23,a.cDefine24,a.cDefine25,a.cDefine26,a.cDefine27,
                                		a.cItem_class,a.cItemCode,a.cName,a.cItemCName,@iQuantity,
                                		a.cDefine28,a.cDefine29,a.cDefine30,a.cDefine31,a.cDefine32,
                                		a.cDefine33,a.cDefine34,a.cDefine35,a.cDefine36,a.cDefine37,
                                		0,0,1,0,a.AutoID,
                                		0,0,0,0,@irowno,g.iChangRate,f.cCAComUnitCode,
                                        @cBatch,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
                                FROM dbo.MaterialAppVouchs a 
 left join dbo.Inventory  f ON f.cInvCode = a.cInvCode
                            LEFT JOIN dbo.ComputationUnit g ON f.cCAComUnitCode = g.cComunitCode

WHERE a.AutoID=@SourceDetailID";

                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                                    cmd.Parameters.Add(new SqlParameter("@AutoID", iChildId));
                                    // Negated as in the production-order branch: a detail Quantity
                                    // of 4 is written as -4.
                                    cmd.Parameters.Add(new SqlParameter("@iQuantity", -detail.Quantity));
                                    // Same Amount handling as the other branch: 0 becomes NULL,
                                    // otherwise it is rounded to two places and negated.
                                    if (detail.Amount == 0)
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@iNum", -Convert.ToDecimal(detail.Amount.ToString("0.00"))));
                                    }
                                    cmd.Parameters.Add(new SqlParameter("@irowno", s));

                                    cmd.Parameters.Add(new SqlParameter("@cBatch", detail.BatchCode));
                                    cmd.Parameters.Add(new SqlParameter("@SourceDetailID", (object)detail.SourceDetailID ?? ""));


                                    // Same empty-to-NULL rule for the ten free items as in the
                                    // production-order branch.
                                    if (detail.cFree1 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));

                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", detail.cFree1));
                                    }
                                    if (detail.cFree2 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", detail.cFree2));
                                    }
                                    if (detail.cFree3 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));

                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", detail.cFree3));
                                    }
                                    if (detail.cFree4 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));

                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", detail.cFree4));
                                    }
                                    if (detail.cFree5 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));

                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", detail.cFree5));
                                    }
                                    if (detail.cFree6 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));

                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", detail.cFree6));
                                    }
                                    if (detail.cFree7 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));

                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", detail.cFree7));
                                    }
                                    if (detail.cFree8 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));

                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", detail.cFree8));
                                    }
                                    if (detail.cFree9 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));

                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", detail.cFree9));
                                    }
                                    if (detail.cFree10 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));

                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", detail.cFree10));
                                    }

                                    cmd.CommandText = strSQL;
                                }
                                try
                                {
                                    // Every line must insert exactly into the header already
                                    // written. A zero row count aborts the whole work point,
                                    // including the header.
                                    if (cmd.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("生成材料出库单表体失败，受影响行数<=0；");
                                        throw new Exception("生成材料出库单表体失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Error("生成材料出库单表体失败" + strSQL, ex);
                                    throw new Exception("生成材料出库单表体失败 " + strSQL, ex);
                                }
                                #region 回写已领数量字段
                                // The write-back uses the positive detail Quantity and subtracts
                                // it, so the issued totals on the source drop by the returned
                                // amount.
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@Quantity", detail.Quantity));
                                cmd.Parameters.Add(new SqlParameter("@SourceDetailID", (object)detail.SourceDetailID ?? ""));
                                if (Bill.SourceType != "领料申请单")
                                {
                                    // For a production-order source, IssQty and ReplenishQty on
                                    // the allocation each drop by the quantity. A NULL counts as
                                    // 0, so a NULL IssQty with a return of 4 becomes -4.
                                    strSQL = @"update mom_moallocate set IssQty=isnull(IssQty,0)-(@Quantity),ReplenishQty=isnull(ReplenishQty,0)-(@Quantity) where AllocateId=@SourceDetailID ";
                                    DBHelper.CmdExecuteNonQuery(strSQL, cmd, "回写工单子件已领数量失败！");
                                }
                                else
                                {
                                    // For a requisition source, the allocation is found through
                                    // the requisition line's iMPoIds. IssQty, ReplenishQty and
                                    // RequisitionIssQty all drop on it, and the requisition line's
                                    // fOutQuantity drops too. Both updates go in one batch under a
                                    // single error message.
                                    strSQL = @"update mom_moallocate set IssQty=isnull(IssQty,0)-(@Quantity),ReplenishQty=isnull(ReplenishQty,0)-(@Quantity),RequisitionIssQty=isnull(RequisitionIssQty,0)-(@Quantity) where AllocateId=(select iMPoIds from  MaterialAppVouchs where AutoID=@SourceDetailID) 
                                    update MaterialAppVouchs set fOutQuantity=isnull(fOutQuantity,0)-(@Quantity) where AutoID=@SourceDetailID" + "\r\n";
                                    DBHelper.CmdExecuteNonQuery(strSQL, cmd, "回写工单子件已领数量失败！");
                                }
                                #endregion
                                #region 更新现存量  
                                // Stock is touched only when the bill asks for it. vk is set to
                                // the issue business type, record type 11 and the
                                // unaccounted-voucher table right before each call, because the
                                // same object is shared by all lines.
                                if (Bill.UpdateStock)
                                {
                                    vk.cBustypeUN = "领料";
                                    vk.cVouchTypeUN = "11";
                                    vk.TableName = "IA_ST_UnAccountVouch11";
                                    // Passes the positive Quantity plus the header and line IDs.
                                    // Amount is passed only when iscurrinum is "1"; otherwise 0 is
                                    // passed.
                                    DBHelper.UpdateCurrentStockCCGC(cmd, detail.InvCode, Bill.WHCode, detail.BatchCode, detail.Quantity, iscurrinum == "1" ? detail.Amount : 0, detail.cFree1, detail.cFree2, detail.cFree3, detail.cFree4, detail.cFree5, detail.cFree6, detail.cFree7, detail.cFree8, detail.cFree9, detail.cFree10, "", vk, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, iFatherId, iChildId);
                                }
                                #endregion
                                // Overwritten on every line with the same header ID, since all
                                // lines of a bill share iFatherId. With iFatherId 123 it holds
                                // "'123',".
                                strID = "'" + iFatherId.ToString() + "',";
                                // Moves to the next line's AutoID. It runs only after this line's
                                // insert, write-back and stock update have succeeded.
                                iChildId = iChildId - 1;
                            }
                            // Two result sets for the bill's header. The first gives header
                            // fields, with ID exposed twice as ID and IDs. The second gives the
                            // lines keyed by IDs. A line's SourceDetailID is the requisition
                            // line's AutoID when one is linked through iMaIDs, and the allocation
                            // ID otherwise. Free items come back as empty strings instead of NULL.
                            strSQL = @"  
                            select DISTINCT a.ID as ID,a.ID as IDs,cMPoCode as SourceCode ,
                           cCode as IssueNEGCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,d.cWhName WHName,
                            cSource as SourceType,cMaker as CreateUser,dnmaketime as CreateDateTime,
                            cHandler as Checker,dnverifytime as CheckDateTime
                            from rdrecord11 a
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            WHERE a.ID in ({0})

                           select DISTINCT a.ID as IDs,b.AutoID as DetailID,b.irowno as Sequence,b.cInvCode as InvCode 
                           ,b.iQuantity as Quantity,(case when isnull(l.AutoID,'')='' then e.AllocateId else l.AutoID end) as SourceDetailID,b.iNum as Amount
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
                            from rdrecord11 a
                            left join rdrecords11 b on a.ID=b.ID
                            left join MaterialAppVouchs l on b.iMaIDs=l.autoid
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            left join mom_moallocate e on b.iMPoIds=e.AllocateId
                            LEFT JOIN dbo.mom_orderdetail f ON e.MoDId=f.MoDId

                           LEFT JOIN dbo.mom_order g ON f.MoId=g.MoId WHERE a.ID in ({0})";
                            // Drops the trailing comma, so "'123'," becomes "'123'" inside the IN
                            // list.
                            strSQL = string.Format(strSQL, strID.TrimEnd(','));
                            if (ds != null)
                            {
                                // Rows from later bills are merged into the tables created by the
                                // first read-back.
                                ds.Merge(DBHelper.SQlReturnDataSet(strSQL, cmd));
                            }
                            else
                            {
                                ds = DBHelper.SQlReturnDataSet(strSQL, cmd);
                            }

                            // Leaves the command as plain text with no parameters before the next
                            // bill reuses it.
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();

                        }
                    }
                    // Commits only after every bill of this work point has finished. Nothing for
                    // this work point is kept if any bill fails.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The Transaction property is checked before rollback so that a missing
                    // transaction does not raise a second error here.
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    //日记记录
                    log.Error(ex.Message);
                    // The rethrown exception carries only the message. The SQL text and inner
                    // exception added earlier go only to the log call that logged them.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Runs on success and failure alike, so each work point's connection is
                    // released before the next one opens.
                    if (myconn.State == ConnectionState.Open)
                    {
                        myconn.Close();
                    }
                    myconn.Dispose();
                }
            }
            #region 返回json数据
            // Converts the merged DataSet, passing "details" and "IDs" so header and line tables
            // can be tied together by the IDs column shared by both result sets.
            return JSON.DataSetToJson(ds, "details", "IDs");
            #endregion
        }
    }
}
