/*
 * Creates red-reversal material issue records, a rdrecord11 header plus negative-quantity
 * rdrecords11 lines, from either production order allocations or material requisition lines, and
 * returns the new records as JSON. Bills are grouped by distinct WorkPoint, and each group shares
 * one connection, one transaction and one SqlCommand, with bills handled in list order. For each
 * bill the code picks a department code from configuration, reserves header and line ids and an
 * unused voucher code, and inserts the header. For each detail it then inserts a line, lowers the
 * issued quantities on the source rows through ExecuteWriteBack, and can update stock. The new
 * records are read back inside the same transaction and merged into one DataSet. The commit
 * happens once per WorkPoint, so a failure rolls back only the current WorkPoint, while groups
 * committed earlier stay committed.
 */
using BrilaTro.Common;
using BrilaTro.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace BrilaTro.DataProject
{
    public partial class MOIssueDocNegatives
    {
        /// <summary>
        ///     领料单-红冲
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string CreateRd11dx(List<ICSMOIssueDocNegative> Bills)
        {
            // Gathers the read-back rows of every bill across all WorkPoints. It stays null until
            // the first bill has been written.
            DataSet dsresult = null;
            // Holds the quoted header id that is placed into the IN clause of the read-back query.
            // It is reset for every bill.
            string ids = string.Empty;

            string sqls = string.Empty;
            // A single instance is shared by every stock update in the call, and its fields are
            // set again just before each use.
            VouchKey cvouchkey = new VouchKey();
            int details = 0;
            // Placeholders only: both are replaced for each WorkPoint inside the loop, and the
            // finally block closes the connection of the current group.
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();

            // An empty list fails here, before any logging or database work.
            if (Bills.Count <= 0) throw new Exception("传送数据为空！");
                // Logs the whole input once, before any connection is opened.
                LogInfo(Bills);
            // Each distinct WorkPoint gets its own connection and transaction. The full bill list
            // is scanned again for every WorkPoint and filtered below, so bills keep their
            // original order within a group.
            foreach (var WorkPoint in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    // The connection string is derived from the shared connString and the
                    // WorkPoint, so different WorkPoints can reach different databases.
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    conn.Open();
                    // Every command for this WorkPoint runs in this transaction, including the id
                    // and code lookups done by DBHelper and the final read-back. The read-back
                    // therefore sees rows that are not yet committed.
                    var Tran = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = Tran;    //event  trans
                    cmd.Connection = conn;     //event  trans
                    foreach (var item in Bills)
                    {
                        // Cleared per bill so the read-back query selects only the header written
                        // for this bill.
                        ids = "";
                        // Counted before the WorkPoint filter and later passed to GetAllCode as
                        // text together with the business type.
                        details = item.details.Count();
                        if (WorkPoint == item.WorkPoint)
                        {
                            // Applies to every command issued through cmd, including the helper
                            // calls that receive it.
                            cmd.CommandTimeout = 300;
                            // The consolidation check runs only when isArrange equals "是". A false
                            // result throws, which rolls back this WorkPoint.
                            if (isArrange == "是")
                            {
                                if (DBHelper.IsInventoryConsolidation(cmd, item.WorkPoint) == false)
                                {
                                    throw new Exception("U8正在整理现存量，请稍后再试");
                                }
                            }
                            // Takes the second '_' segment of the WorkPoint, for example "A_B_C"
                            // gives "B". A WorkPoint without '_' throws IndexOutOfRangeException
                            // here, which is then caught and rolled back.
                            string ERPDB = item.WorkPoint.Split('_')[1];
                            // CRNALL must have at least three '~' parts: the default department
                            // code, the code passed to GetCardNumber, and the business type passed
                            // to GetAllCode.
                            string[] CRNs = CRNALL.Split('~');
                            string CentreCode = CRNs[0];//部门编码
                            string subsidiary = CRNs[1];//单据号编码
                            string BUType = CRNs[2];//来源单据
                            // Counts how many wty entries matched the bill's DepCode, so the "all"
                            // fallback is used only when there were none.
                            int iCentreCode = 0;
                            // wty holds "department-code" pairs joined by '~'. For example, with
                            // "D01-01~all-09", DepCode D01 gives CentreCode "01" and DepCode D02
                            // gives "09". When wty is empty, the CRNALL default is kept.
                            if (wty != "")
                            {

                                string[] wtys = wty.Split('~');
                                foreach (string wt in wtys.ToList())
                                {
                                    string[] wtys2 = wt.Split('-');
                                    if (wtys2[0] == item.DepCode)
                                    {
                                        // If several pairs match, the last one read wins.
                                        iCentreCode = iCentreCode + 1;
                                        CentreCode = wtys2[1];
                                    }
                                }
                                // This runs only when no pair matched. The last "all" entry wins,
                                // and if there is none, CentreCode keeps the CRNALL default.
                                if (iCentreCode == 0)
                                {
                                    foreach (string wt in wtys.ToList())
                                    {
                                        string[] wtys3 = wt.Split('-');
                                        if (wtys3[0] == "all")
                                        {
                                            CentreCode = wtys3[1];

                                        }
                                    }
                                }
                            }





                            // cCode is later reused as the key for both GetAllRDCode and
                            // GetDefaultTemplate.
                            string cCode = DBHelper.GetCardNumber(subsidiary, cmd);
                            //明细编号 分组编号


                            var AllCode = DBHelper.GetAllCode(ERPDB, BUType, details + "", item.WorkPoint, cmd);
                            // The header id is written to rdrecord11.ID and every rdrecords11.ID,
                            // and it is the key the read-back query selects by.
                            int iFatherId = Convert.ToInt32(AllCode["iFatherId"].ToString());//主表Id
                            // AutoID for the first line of this bill. It is decremented after each
                            // line, so line ids run downward from this value.
                            int iChildId = Convert.ToInt32(AllCode["iChildId"].ToString());//子表Id
                            // Captured once per bill and passed to GetAllRDCode as text using the
                            // default DateTime string conversion.
                            DateTime dDate = DateTime.Now;

                            // RdCode is derived from the chosen CentreCode and is stored in the
                            // header's cRdCode only in the production-order branch.
                            string RdCode = DBHelper.GetRDCode(CentreCode, cmd);
                            string cRdCode = DBHelper.GetAllRDCode(cCode, dDate + "", "admin", RdCode, item.WorkPoint, cmd);
                            int iPrintCount = 0;
                            // Keeps asking GetAllRDCode for a new code until none exists in
                            // rdrecord11 within this transaction. Here iPrintCount serves only as
                            // the loop exit flag, and the header's iPrintCount column is a literal
                            // in the SQL.
                            while (iPrintCount == 0)
                            {
                                sqls = "SELECT *  FROM dbo.rdrecord11 WHERE cCode='" + cRdCode + "'";
                                // Any returned row means the code is taken, so a new one is
                                // requested and checked on the next pass.
                                DataTable dtcode = DBHelper.SQlReturnData(sqls, cmd);
                                if (dtcode != null && dtcode.Rows.Count > 0)
                                {
                                    cRdCode = DBHelper.GetAllRDCode(cCode, dDate + "", "admin", RdCode, item.WorkPoint, cmd);
                                }
                                else
                                {
                                    iPrintCount = iPrintCount + 1;
                                }
                            }

                            // The template id is looked up by cCode and stored as the header's
                            // VT_ID.
                            string VT_ID = DBHelper.GetDefaultTemplate(cCode, cmd);

                            LANTAVIAUserInfo userinfo = new LANTAVIAUserInfo();
                            // The user's UserName is written as both the handler and the maker of
                            // the header.
                            userinfo = DBHelper.GetPersonInfo(item.User, cmd);
                            // Only the exact text "领料申请单" selects the requisition branch. Every
                            // other SourceType is treated as a production order.
                            if (item.SourceType != "领料申请单")
                            {
                                //新增表头


                                sqls = @"INSERT INTO dbo.rdrecord11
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
                            0,0,0,0,0,
                            0,@GETDATE,@GETDATE,1,1,
                            a.Qty
                            FROM dbo.mom_orderdetail a
                            left JOIN dbo.mom_order b ON a.MoId=b.MoId 
                            left join mom_morder c on a.modid=c.modid
                            WHERE b.MoCode=@SourceCode and a.MDeptCode=@DepCode";


                                // The production-order header draws order data from
                                // mom_orderdetail joined to mom_order on order code and
                                // department, and bredvouch is 1. TOP 1 yields a single header
                                // even when several detail rows match. If none match, nothing is
                                // inserted and the row-count check below throws.
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                                cmd.Parameters.Add(new SqlParameter("@cWhCode", item.WHCode));

                                // Note the crossing: @cCode receives the generated voucher code
                                // cRdCode, while @cRdCode receives RdCode.
                                cmd.Parameters.Add(new SqlParameter("@cCode", cRdCode));
                                cmd.Parameters.Add(new SqlParameter("@cHandler", userinfo.UserName));
                                cmd.Parameters.Add(new SqlParameter("@cMaker", userinfo.UserName));
                                cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                                cmd.Parameters.Add(new SqlParameter("@cRdCode", RdCode));
                                // Appending "" turns a null SourceCode into an empty string so
                                // that the parameter always carries a value.
                                cmd.Parameters.Add(new SqlParameter("@SourceCode", item.SourceCode + ""));
                                cmd.Parameters.Add(new SqlParameter("@DepCode", item.DepCode + ""));

                                // Works out the voucher date. If TimeREP is in the current month
                                // and has already passed, the date moves to the first day of the
                                // next month. AddDays(1 - Day) goes back to day 1, then
                                // AddMonths(1) moves forward a month. For example, TimeREP on the
                                // 10th with today the 20th of the same month gives day 1 of the
                                // following month. If TimeREP is in the current month but still
                                // ahead, now is used. The year and month are compared together.
                                if (IsTimeREP == "1")
                                {
                                    // TimeREP is parsed again on every use. Text that cannot be
                                    // parsed throws FormatException, which rolls back this
                                    // WorkPoint.
                                    if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                    {
                                        if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                        }
                                        else
                                        {
                                            // Style 23 in the SQL gives yyyy-mm-dd for a DateTime
                                            // value. For these string values, CONVERT to
                                            // NVARCHAR(10) keeps the first ten characters, and the
                                            // yyyy-MM-dd HH:mm:ss format makes those characters
                                            // the date part.
                                            cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                        }
                                    }
                                    else
                                    {
                                        // TimeREP in an earlier month gives now. A later
                                        // month uses TimeREP itself.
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
                                // Only the text is set here. The header insert runs in the shared
                                // try block after both branches.
                                cmd.CommandText = sqls;
                            }
                            else
                            {
                                // In the requisition branch the header copies cBusCode, cRdCode,
                                // cDepCode, cPersonCode, cMemo and the define fields from
                                // MaterialAppVouch, so the RdCode computed earlier is not stored.
                                // DISTINCT folds identical source rows into one header.
                                sqls = @"INSERT INTO dbo.rdrecord11
                                    ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cBusCode ,cWhCode ,
                                      dDate ,cCode ,cRdCode ,cDepCode ,cPersonCode ,cHandler ,cMemo ,
                                      bTransFlag ,cMaker ,cDefine1 ,cDefine2 ,cDefine3 ,cDefine4 ,
                                      cDefine5 ,cDefine6 ,cDefine7 ,cDefine8 ,cDefine9 ,cDefine10 ,
                                      dVeriDate ,bpufirst ,biafirst ,VT_ID ,bIsSTQc ,cDefine11 ,
                                      cDefine12 ,cDefine13 ,cDefine14 ,cDefine15 ,cDefine16 ,
                                      bOMFirst ,bFromPreYear ,bIsComplement ,iDiscountTaxType ,
                                      ireturncount ,iverifystate ,iswfcontrolled ,cModifyPerson ,
                                      dnmaketime ,dnverifytime ,bredvouch ,bmotran ,bHYVouch ,iPrintCount
                                    )
                            SELECT distinct @ID,0,'11','领料','领料申请单',a.cCode,@cWhCode,
                            		CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,a.cRdCode,a.cDepCode,a.cPersonCode,@cHandler,a.cMemo,
                            		0,@cMaker,a.cDefine1,cdefine2,a.cDefine3,a.cDefine4,
                            		a.cDefine5,a.cDefine6,a.cDefine7,a.cDefine8,a.cDefine9,a.cDefine10,
                            		CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@VT_ID,0,a.cDefine11,
                            		a.cDefine12,a.cDefine13,a.cDefine14,a.cDefine15,a.cDefine16,
                            		0,0,0,0,
                            		0,0,0,'',
                            		@GETDATE,@GETDATE,1,0,0,0
                            FROM dbo.MaterialAppVouch a WHERE a.cCode=@SourceCode";
                                // This branch binds neither @cRdCode nor @DepCode, because both
                                // values come from the requisition row.
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                                cmd.Parameters.Add(new SqlParameter("@cWhCode", item.WHCode));
                                cmd.Parameters.Add(new SqlParameter("@cCode", cRdCode));
                                cmd.Parameters.Add(new SqlParameter("@cHandler", userinfo.UserName));
                                cmd.Parameters.Add(new SqlParameter("@cMaker", userinfo.UserName));
                                cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                                cmd.Parameters.Add(new SqlParameter("@SourceCode", item.SourceCode + ""));
                                // Uses the same voucher-date choice as the production-order branch
                                // above.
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
                                cmd.CommandText = sqls;
                            }
                            try
                            {
                                // Zero affected rows means the SELECT found no source header for
                                // the given SourceCode.
                                if (cmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成材料出库单表头失败，受影响行数<=0；");
                                    // This exception is caught by the catch just below and wrapped
                                    // again with the SQL text, so the failure is logged twice.
                                    throw new Exception("生成材料出库单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("生成材料出库单表头失败" + sqls, ex);
                                throw new Exception("生成材料出库单表头失败" + sqls, ex);
                            }
                            // Line numbers start at 1 for each bill and follow the order of the
                            // details.
                            int irowno = 0;
                            foreach (ICSMOIssueDocNegatives details01 in item.details)
                            {
                                // The ten free-item values of the detail go to DBHelper.ISCFREE on
                                // the shared command before any line is written, and an exception
                                // there rolls back the WorkPoint.
                                DBHelper.ISCFREE(details01.cFree1, details01.cFree2, details01.cFree3, details01.cFree4, details01.cFree5, details01.cFree6, details01.cFree7, details01.cFree8, details01.cFree9, details01.cFree10, cmd);

                                irowno = irowno + 1;

                                if (item.SourceType != "领料申请单")
                                {
                                    // The production-order line is read from mom_moallocate by
                                    // AllocateId. iQuantity is the negated detail quantity, while
                                    // iNQuantity copies the allocation's Qty. iMPoIds and ipesodid
                                    // both hold the AllocateId, and the read-back joins on
                                    // iMPoIds. The exchange rate and assist unit come from left
                                    // joins and are NULL when the inventory or unit row is
                                    // missing.
                                    sqls = @"INSERT INTO dbo.rdrecords11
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
                                    // The sign is flipped for the reversal, so a detail Quantity
                                    // of 8 is stored as -8.
                                    cmd.Parameters.Add(new SqlParameter("@iQuantity", -details01.Quantity));
                                    // The id is sent as text, and a null SourceDetailID becomes an
                                    // empty string.
                                    cmd.Parameters.Add(new SqlParameter("@SourceDetailID", details01.SourceDetailID + ""));

                                    // A zero Amount stores NULL in iNum. Otherwise the amount is
                                    // rounded to two decimals through its "0.00" string and then
                                    // negated, so 3.456 becomes "3.46" and is stored as -3.46.
                                    if (details01.Amount == 0)
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@iNum", -Convert.ToDecimal(details01.Amount.ToString("0.00"))));
                                    }
                                    cmd.Parameters.Add(new SqlParameter("@cBatch", details01.BatchCode));

                                    cmd.Parameters.Add(new SqlParameter("@cItemCode", details01.ProjectCode));
                                    cmd.Parameters.Add(new SqlParameter("@irowno", irowno));
                                    // An empty free-item string is stored as NULL, and the same
                                    // rule is repeated for cFree2 to cFree10.
                                    if (details01.cFree1 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", details01.cFree1));
                                    }
                                    if (details01.cFree2 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", details01.cFree2));
                                    }
                                    if (details01.cFree3 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", details01.cFree3));
                                    }
                                    if (details01.cFree4 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", details01.cFree4));
                                    }
                                    if (details01.cFree5 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", details01.cFree5));
                                    }
                                    if (details01.cFree6 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", details01.cFree6));
                                    }
                                    if (details01.cFree7 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", details01.cFree7));
                                    }
                                    if (details01.cFree8 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", details01.cFree8));
                                    }
                                    if (details01.cFree9 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", details01.cFree9));
                                    }
                                    if (details01.cFree10 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", details01.cFree10));
                                    }
                                    cmd.CommandText = sqls;
                                }
                                else
                                {
                                    // Reads how much has already been issued against the
                                    // requisition line, with NULL counted as 0, before any
                                    // reversal is allowed.
                                    sqls = "SELECT isnull(fOutQuantity,0) as fOutQuantity,iQuantity from MaterialAppVouchs a where a.AutoID=@SourceDetailID ";
                                    cmd.CommandText = sqls;
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@SourceDetailID", details01.SourceDetailID + ""));
                                    DataTable dt = new DataTable();
                                    // The adapter runs cmd as its select command, so the read
                                    // happens inside the open transaction.
                                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                                    {
                                        da.Fill(dt);
                                    }
                                    cmd.Parameters.Clear();
                                    // The reversal may not exceed the quantity already issued. For
                                    // example, fOutQuantity 5 with Quantity 8 gives -3 and throws,
                                    // while Quantity 5 gives 0 and passes. If no row is found the
                                    // check is skipped, and the insert below then affects no rows
                                    // and fails.
                                    if (dt != null && dt.Rows.Count > 0 && Convert.ToDecimal(dt.Rows[0][0].ToString()) - details01.Quantity < 0)
                                    {
                                        throw new Exception("退料数量不能小于领料单的已出数量！");
                                    }
                                    // The requisition line copies its inventory, project, define,
                                    // order and memo fields from MaterialAppVouchs. Both iQuantity
                                    // and iNQuantity take the negated quantity. iMaIDs stores the
                                    // requisition AutoID, which the read-back uses to report
                                    // SourceDetailID.
                                    sqls = @"INSERT INTO dbo.rdrecords11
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
                                    // Binds the same parameters as the production-order line
                                    // except @cItemCode, because the project code is copied from
                                    // the requisition line.
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                                    cmd.Parameters.Add(new SqlParameter("@AutoID", iChildId));
                                    cmd.Parameters.Add(new SqlParameter("@iQuantity", -details01.Quantity));
                                    cmd.Parameters.Add(new SqlParameter("@SourceDetailID", details01.SourceDetailID + ""));
                                    if (details01.Amount == 0)
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                    }
                                    else
                                    {
                                        // Uses the same rounding and negation as the
                                        // production-order line, so 3.456 becomes -3.46.
                                        cmd.Parameters.Add(new SqlParameter("@iNum", -Convert.ToDecimal(details01.Amount.ToString("0.00"))));
                                    }
                                    cmd.Parameters.Add(new SqlParameter("@irowno", irowno));
                                    cmd.Parameters.Add(new SqlParameter("@cBatch", details01.BatchCode));
                                    // Empty free-item strings become NULL here too, through
                                    // cFree10.
                                    if (details01.cFree1 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", details01.cFree1));
                                    }
                                    if (details01.cFree2 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", details01.cFree2));
                                    }
                                    if (details01.cFree3 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", details01.cFree3));
                                    }
                                    if (details01.cFree4 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", details01.cFree4));
                                    }
                                    if (details01.cFree5 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", details01.cFree5));
                                    }
                                    if (details01.cFree6 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", details01.cFree6));
                                    }
                                    if (details01.cFree7 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", details01.cFree7));
                                    }
                                    if (details01.cFree8 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", details01.cFree8));
                                    }
                                    if (details01.cFree9 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", details01.cFree9));
                                    }
                                    if (details01.cFree10 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", details01.cFree10));
                                    }
                                    cmd.CommandText = sqls;
                                }

                                try
                                {
                                    // Zero affected rows means the SourceDetailID matched no
                                    // allocation or requisition line.
                                    if (cmd.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("生成材料出库单表体失败，受影响行数<=0；");
                                        throw new Exception("生成材料出库单表体失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Error("生成材料出库单表体失败" + sqls, ex);
                                    // Like the header, a zero-row failure is caught here and
                                    // wrapped again with the SQL text.
                                    throw new Exception("生成材料出库单表体失败 " + sqls, ex);
                                }
                                if (item.SourceType != "领料申请单")
                                {
                                    // Lowers the allocation's issued quantity by the positive
                                    // detail Quantity, with NULL treated as 0. For example, IssQty
                                    // 10 and Quantity 3 leave 7.
                                    sqls = "update mom_moallocate set IssQty=isnull(IssQty,0)-(@Quantity) where AllocateId=@SourceDetailID ";
                                    ExecuteWriteBack(cmd, sqls, details01.Quantity, details01.SourceDetailID + "");
                                }
                                else

                                {
                                    // Two updates run as one batch. The allocation is found
                                    // through the requisition line's iMPoIds, and both IssQty and
                                    // RequisitionIssQty drop, then the requisition's fOutQuantity
                                    // drops by the same amount. ExecuteWriteBack checks one row
                                    // count for the whole batch.
                                    sqls = "update mom_moallocate set IssQty=isnull(IssQty,0)-(@Quantity),RequisitionIssQty=isnull(RequisitionIssQty,0)-(@Quantity) where AllocateId=(select iMPoIds from  MaterialAppVouchs where AutoID=@SourceDetailID) " +
                                   @"update MaterialAppVouchs set fOutQuantity=isnull(fOutQuantity,0)-(@Quantity) where AutoID=@SourceDetailID" + "\r\n";
                                    ExecuteWriteBack(cmd, sqls, details01.Quantity, details01.SourceDetailID + "");
                                }

                                // Stock is touched only for bills that ask for it. Lines of other
                                // bills are written without a stock update.
                                if (item.UpdateStock == true)
                                {
                                    // These fields are set again for each line because the same
                                    // VouchKey instance is reused across bills.
                                    cvouchkey.cBustypeUN = "领料";
                                    cvouchkey.cVouchTypeUN = "11";
                                    cvouchkey.TableName = "IA_ST_UnAccountVouch11";
                                    // Passes the positive Quantity. Amount is passed only when
                                    // iscurrinum is "1", otherwise 0. iFatherId and the current
                                    // iChildId tie the stock entry to the header and line just
                                    // written.
                                    DBHelper.UpdateCurrentStockCCGC(cmd, details01.InvCode, item.WHCode, details01.BatchCode, details01.Quantity,
                                        iscurrinum == "1" ? details01.Amount : 0, details01.cFree1, details01.cFree2, details01.cFree3, details01.cFree4,
                                        details01.cFree5, details01.cFree6, details01.cFree7, details01.cFree8, details01.cFree9, details01.cFree10, "", cvouchkey,
                                        "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, iFatherId, iChildId
                                   );
                                }
                                // This is an assignment, not an append. Every line of the bill
                                // shares iFatherId, so the value is one quoted id, for example
                                // 1001 gives "'1001',".
                                ids = @"'" + iFatherId + "',";
                                // Moves to the next AutoID downward. For example, a start of 5000
                                // with three lines uses 5000, 4999 and 4998.
                                iChildId = iChildId - 1;
                            }
                            #region    //回传领料单明细
                            // Two SELECTs in one batch: the header rows, then the line rows, both
                            // carrying the header id as IDs. SourceDetailID is the requisition
                            // AutoID when the line links to one, and the allocation id otherwise.
                            sqls = @"  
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
                            // Removes the trailing comma, so "'1001'," becomes "'1001'" inside the
                            // IN clause.
                            sqls = string.Format(sqls, ids.TrimEnd(','));
                            // Each bill's result is merged into the running DataSet, so the
                            // returned JSON covers every bill of every WorkPoint.
                            if (dsresult != null)
                            {
                                dsresult.Merge(DBHelper.SQlReturnDataSet(sqls, cmd));
                            }
                            else
                            {
                                dsresult = DBHelper.SQlReturnDataSet(sqls, cmd);
                            }
                            // Resets the command type and parameters before the next bill reuses
                            // the same command.
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                            #endregion
                        }
                    }
                    // Commits once, after all bills of this WorkPoint have been written and read
                    // back.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback discards all work for this WorkPoint. WorkPoints committed earlier
                    // stay committed. The rethrow keeps only the message and stops any remaining
                    // WorkPoints.
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }

                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Runs on both success and failure, so each WorkPoint's connection is released
                    // before the next one opens.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            // IDs is the column shared by the header and line result tables, and "details" is the
            // other name passed to the converter.
            return JSON.DataSetToJson(dsresult, "details", "IDs");
        }

        /// <summary>
        /// Runs a source write-back statement on the shared command, so it belongs to the caller's
        /// open transaction. It replaces CommandText and all parameters, and it throws when no row
        /// is affected, which rolls back the caller's WorkPoint.
        /// </summary>
        private void ExecuteWriteBack(SqlCommand cmd, string sql, object quantity, string sourceDetailID)
        {
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.Add(new SqlParameter("@Quantity", quantity));
            cmd.Parameters.Add(new SqlParameter("@SourceDetailID", sourceDetailID));
            try
            {
                // Zero affected rows means the source allocation or requisition line was not
                // found.
                if (cmd.ExecuteNonQuery() <= 0)
                {
                    throw new Exception("回写工单子件已领数量失败！");
                }
            }
            finally
            {
                // The parameters are cleared whether the statement succeeded or threw, so the next
                // statement built on cmd starts with none.
                cmd.Parameters.Clear();
            }
        }
    }
}
