/*
 * Turns each incoming return bill into a negative material issue record in the ERP database. Each
 * bill gets one header row in rdrecord11 and one negative row per detail in rdrecords11, then
 * write-backs lower the issued quantities on the source lines, with an optional stock update per
 * detail. Bills are grouped by WorkPoint, and each group runs on its own connection and
 * transaction, committed only after every bill in that group succeeds. For each bill, the codes,
 * IDs, voucher number, template and user come from DBHelper calls on the same command, so all of
 * them run inside the open transaction. SourceType picks one of two paths: 领料申请单 reads
 * MaterialAppVouch and MaterialAppVouchs, and any other value reads the production order tables;
 * after each bill its rows are read back into one DataSet that is returned as JSON.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BrilaTro.Common;
using BrilaTro.Entity;
using Newtonsoft.Json;
using SqlParameter = System.Data.SqlClient.SqlParameter;
using System.Data.SqlClient;

namespace BrilaTro.DataProject
{
    public partial class MOIssueDocNegatives
    {
        /// <summary>
        /// Returns JSON built from the read-back rows of every record it created. It throws on an
        /// empty list. Any failure inside a work point rolls back that work point's transaction and
        /// rethrows with only the message, while work points committed earlier in the loop stay
        /// committed.
        /// </summary>
        public string CreateRd11dxNEW(List<ICSMOIssueDocNegative> Bills)
        {
            // Stays null until the first bill is read back; each later bill, in any work point, is
            // merged into it.
            DataSet myDs = null;
            string sql = string.Empty;
            // Holds the quoted header ID of the bill being processed, which fills the IN lists of
            // the read-back query; it is reset at the start of each bill.
            string str = string.Empty;
            // One VouchKey instance is shared by every stock update call across all bills; its
            // three fields are set to the same constants each time.
            VouchKey key = new VouchKey();
            // Detail count of the current bill, passed to GetAllCode as a string.
            int sum = 0;

            // Created up front so the catch and finally blocks have objects to work on even before
            // the try assigns the per-work-point ones.
            SqlConnection conn_ERP = new SqlConnection();
            SqlCommand cmd_ERP = new SqlCommand();

            // Checked before logging, so an empty list is never logged.
            if (Bills.Count <= 0) { throw new Exception("传送数据为空！"); }
            LogInfo(Bills);

            // Distinct work points in first-seen order; each gets its own connection, and the full
            // bill list is scanned once per work point by the WorkPoint check below.
            var wpList = Bills.Select(t => t.WorkPoint).Distinct().ToList();
            foreach (var wp in wpList)
            {
                try
                {
                    // The connection string is built from connString and the current work point.
                    conn_ERP = new SqlConnection(DBHelper.ConnectionStringFor(connString, wp));
                    conn_ERP.Open();
                    // Every command below, including those handed to DBHelper, runs inside this
                    // transaction, so a failure anywhere in this work point undoes all of its
                    // inserts and updates.
                    SqlTransaction tran = conn_ERP.BeginTransaction();
                    cmd_ERP = new SqlCommand();
                    cmd_ERP.Transaction = tran;
                    cmd_ERP.Connection = conn_ERP;

                    foreach (var data in Bills)
                    {
                        str = "";
                        sum = data.details.Count();
                        if (wp == data.WorkPoint)
                        {
                            // 300 seconds, set again for each bill on the shared command.
                            cmd_ERP.CommandTimeout = 300;
                            // When isArrange equals 是, a false result from
                            // IsInventoryConsolidation stops the whole work point before anything
                            // for this bill is written.
                            if (isArrange == "是" && !DBHelper.IsInventoryConsolidation(cmd_ERP, data.WorkPoint))
                            { throw new Exception("U8正在整理现存量，请稍后再试"); }

                            // Takes the second underscore-separated part, e.g. WorkPoint "A_B"
                            // gives ERPDB "B"; a WorkPoint without an underscore throws
                            // IndexOutOfRangeException and rolls back the work point.
                            ERPDB =data.WorkPoint.ToString().Split('_')[1];
                            // CRNALL must hold at least three ~-separated parts: the default
                            // culture, the code for GetCardNumber and the prefix for GetAllCode,
                            // e.g. "X~Y~Z" gives culture X, code Y and Prefix Z.
                            string[] arr_pare = CRNALL.Split('~');
                            string culture = arr_pare[0];
                            string code = arr_pare[1];
                            string Prefix = arr_pare[2];

                            // Counts the wty entries that match the bill's DepCode; a count of
                            // zero lets the "all" entry apply.
                            int ss = 0;
                            // wty is a ~-separated list of pairs split on '-'. For "D01-X~all-Y",
                            // a bill with DepCode D01 gets culture X and any other bill gets Y.
                            // With no match and no "all" entry, the culture from CRNALL stays, and
                            // when several entries match, the last one wins.
                            if (wty != "")
                            {
                                string[] dep = wty.Split('~');
                                foreach (string idep in dep.ToList())
                                {
                                    string[] depList = idep.Split('-');
                                    if (depList[0] == data.DepCode)
                                    {
                                        ss++;
                                        culture = depList[1];
                                    }
                                }
                                if (ss == 0)
                                {
                                    foreach (string idep in dep.ToList())
                                    {
                                        string[] depList = idep.Split('-');
                                        if (depList[0] == "all")
                                        {
                                            culture = depList[1];
                                        }
                                    }
                                }
                            }
                            // The order matters: csCode_Souce feeds the voucher number and
                            // template lookups below, and crdCode depends on the culture settled
                            // above.
                            string csCode_Souce = DBHelper.GetCardNumber(code, cmd_ERP);
                            // Ts must contain the keys iFatherId and iChildId, or the indexer
                            // throws KeyNotFoundException; iFatherId becomes the header ID and
                            // iChildId the first detail AutoID.
                            Dictionary<string, int> Ts = DBHelper.GetAllCode(ERPDB, Prefix, sum.ToString(), data.WorkPoint, cmd_ERP);
                            int iFatherID = Convert.ToInt32(Ts["iFatherId"]);
                            int iChildID = Convert.ToInt32(Ts["iChildId"]);
                            // Date is fixed once per bill and passed as a string to every voucher
                            // number request, including the retries below.
                            DateTime Date = DateTime.Now;
                            string crdCode = DBHelper.GetRDCode(culture, cmd_ERP);
                            string RD_CODE = DBHelper.GetAllRDCode(csCode_Souce, Date.ToString(), "admin", crdCode, data.WorkPoint, cmd_ERP);
                            int icountrd = 0;
                            // Regenerates the voucher number until no rdrecord11 row already uses
                            // it; the check runs in the same transaction, so numbers inserted
                            // earlier in this call are also seen.
                            while (icountrd == 0)
                            {
                                sql = $"SELECT *  FROM dbo.rdrecord11 WHERE cCode='{RD_CODE}'";
                                DataTable dt_rd = DBHelper.SQlReturnData(sql, cmd_ERP);
                                if (dt_rd != null && dt_rd.Rows.Count > 0)
                                {
                                    RD_CODE = DBHelper.GetAllRDCode(csCode_Souce, Date.ToString(), "admin", crdCode, data.WorkPoint, cmd_ERP);
                                }
                                else { icountrd++; }
                            }
                            string Vt_code = DBHelper.GetDefaultTemplate(csCode_Souce, cmd_ERP);
                            LANTAVIAUserInfo UserInfo = new LANTAVIAUserInfo();
                            // UserName from this lookup fills both the handler and the maker on
                            // the header.
                            UserInfo = DBHelper.GetPersonInfo(data.User, cmd_ERP);
                            // SourceType 领料申请单 takes the requisition path; every other value takes
                            // the production order path.
                            if (data.SourceType != "领料申请单")
                            {

                                // Takes at most one row (TOP 1) from the order details that match
                                // the order code and department; if none match, nothing is
                                // inserted and the zero-row check below throws. dDate and
                                // dVeriDate get only the date part of @GETDATE (style 23,
                                // yyyy-mm-dd), while dnmaketime and dnverifytime get the full
                                // value. cMemo is the order code joined to Define29 with a hyphen.
                                sql = @"INSERT INTO dbo.rdrecord11
                            ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cWhCode ,dDate ,cMemo,
                            cCode ,cRdCode ,cDepCode,cHandler ,bTransFlag ,cMaker ,
                            dVeriDate ,bpufirst ,biafirst ,VT_ID ,bIsSTQc 
                            ,cPsPcode ,cMPoCode ,iproorderid ,bFromPreYear ,
                            bIsLsQuery ,bIsComplement ,iDiscountTaxType ,ireturncount ,iverifystate ,
                            iswfcontrolled ,dnmaketime ,dnverifytime ,bredvouch ,iPrintCount,
                            iMQuantity)

                            SELECT distinct TOP 1 @ID,0,'11','领料','生产订单',@cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),b.MoCode+'-'+a.Define29,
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
                                // Parameters are cleared before each statement because the same
                                // command object carries every statement in the transaction.
                                cmd_ERP.Parameters.Clear();
                                cmd_ERP.Parameters.Add(new SqlParameter("@ID", iFatherID));
                                cmd_ERP.Parameters.Add(new SqlParameter("@cWhCode", data.WHCode));
                                cmd_ERP.Parameters.Add(new SqlParameter("@cCode", RD_CODE.ToString()));
                                cmd_ERP.Parameters.Add(new SqlParameter("@cHandler", UserInfo.UserName));
                                cmd_ERP.Parameters.Add(new SqlParameter("@cMaker", UserInfo.UserName));
                                cmd_ERP.Parameters.Add(new SqlParameter("@VT_ID", Vt_code));
                                cmd_ERP.Parameters.Add(new SqlParameter("@cRdCode", crdCode));
                                cmd_ERP.Parameters.Add(new SqlParameter("@SourceCode", Convert.ToString(data.SourceCode)));
                                cmd_ERP.Parameters.Add(new SqlParameter("@DepCode", Convert.ToString(data.DepCode)));

                                // When IsTimeREP is "1", the receipt date follows TimeREP. A
                                // TimeREP in the current month that is already past moves the date
                                // to the first day of the next month, for example the 10th becomes
                                // the 1st of the following month. A TimeREP in an earlier month
                                // uses now. A TimeREP in a later month is used as given. The year
                                // and month are compared together.
                                if (IsTimeREP == "1")//制单日期与审核日期同月
                                {
                                    if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)//用户传的时间月份等于当前月份
                                    {
                                        // A TimeREP later in the current month that has not yet
                                        // been reached uses now, not TimeREP. In the past case, a
                                        // TimeREP on day 10 at 08:00 goes through AddDays(-9) to
                                        // day 1 at 08:00, then AddMonths(1) to day 1 of the next
                                        // month, keeping the time of day. This branch passes a
                                        // DateTime, while the others pass a formatted string.
                                        if (Convert.ToDateTime(TimeREP) < DateTime.Now)//判断传入时间如果小于当前时间,取下月第一天
                                        { cmd_ERP.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1))); }
                                        else { cmd_ERP.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))); }
                                    }
                                    else//用户传的时间月份不等于当前月份
                                    {
                                        // The year and month already differ here, so a past
                                        // TimeREP lies in an earlier month and a not-yet-reached
                                        // one lies in a later month.
                                        if (Convert.ToDateTime(TimeREP) < DateTime.Now)//传入的月份小于当前月份
                                        { cmd_ERP.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))); }
                                        else { cmd_ERP.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss"))); }
                                    }
                                }
                                else//取当前时间
                                { cmd_ERP.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))); }

                                cmd_ERP.CommandText = sql;
                            }
                            else
                            {
                                // The receive/dispatch code is taken from the requisition, with
                                // two name-based swaps through Rd_Style: a source named 发出 becomes
                                // the code named 退回, and one named 研发领用 becomes the code named
                                // 研发退料 with bRdFlag 0. crdCode is not used in this branch.
                                // cBusCode keeps the requisition code, and department, person,
                                // memo and custom fields are copied from the requisition.
                                sql = @"INSERT INTO dbo.rdrecord11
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
                            		CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,(CASE WHEN (select cRdName from Rd_Style where  CRDCODE=A.CRDCODE)='发出' THEN (select CRDCODE from Rd_Style where  cRdName='退回')
WHEN (select cRdName from Rd_Style where  CRDCODE=A.CRDCODE)='研发领用' THEN (select CRDCODE from Rd_Style where  cRdName='研发退料' and bRdFlag=0)
ELSE A.CRDCODE END),a.cDepCode,a.cPersonCode,@cHandler,a.cMemo,
                            		0,@cMaker,a.cDefine1,cdefine2,a.cDefine3,a.cDefine4,
                            		a.cDefine5,a.cDefine6,a.cDefine7,a.cDefine8,a.cDefine9,a.cDefine10,
                            		CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@VT_ID,0,a.cDefine11,
                            		a.cDefine12,a.cDefine13,a.cDefine14,a.cDefine15,a.cDefine16,
                            		0,0,0,0,
                            		0,0,0,'',
                            		@GETDATE,@GETDATE,1,0,0,0
                            FROM dbo.MaterialAppVouch a WHERE a.cCode=@SourceCode";
                                // This branch adds no @cRdCode or @DepCode, because its SQL reads
                                // both from the requisition row.
                                cmd_ERP.Parameters.Clear();
                                cmd_ERP.Parameters.Add(new SqlParameter("@ID", iFatherID));
                                cmd_ERP.Parameters.Add(new SqlParameter("@cWhCode", data.WHCode));
                                cmd_ERP.Parameters.Add(new SqlParameter("@cCode", RD_CODE.ToString()));
                                cmd_ERP.Parameters.Add(new SqlParameter("@cHandler", UserInfo.UserName));
                                cmd_ERP.Parameters.Add(new SqlParameter("@cMaker", UserInfo.UserName));
                                cmd_ERP.Parameters.Add(new SqlParameter("@VT_ID", Vt_code));
                                cmd_ERP.Parameters.Add(new SqlParameter("@SourceCode", Convert.ToString(data.SourceCode)));


                                // Same date rule as the production order branch, so @GETDATE gets
                                // the same value for either source type.
                                if (IsTimeREP == "1")//制单日期与审核日期同月
                                {
                                    if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)//用户传的时间月份等于当前月份
                                    {
                                        if (Convert.ToDateTime(TimeREP) < DateTime.Now)//判断传入时间如果小于当前时间,取下月第一天
                                        { cmd_ERP.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1))); }
                                        else { cmd_ERP.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))); }
                                    }
                                    else//用户传的时间月份不等于当前月份
                                    {
                                        if (Convert.ToDateTime(TimeREP) < DateTime.Now)//传入的月份小于当前月份
                                        { cmd_ERP.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))); }
                                        else { cmd_ERP.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss"))); }
                                    }
                                }
                                else//取当前时间
                                { cmd_ERP.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))); }

                                cmd_ERP.CommandText = sql;
                            }
                            //生成单据头
                            try { if (cmd_ERP.ExecuteNonQuery() <= 0) { log.Error("生成材料出库单表头失败，受影响行数<=0；"); throw new Exception("生成材料出库单表头失败，受影响行数<=0；"); } }
                            catch (Exception ex) { log.Error("生成材料出库单表头失败" + sql, ex); throw new Exception("生成材料出库单表头失败" + sql, ex); }

                            // Row number for the detail rows; it is incremented before use, so the
                            // first detail gets 1.
                            int i = 0;
                            foreach (var item in data.details)
                            {
                                // Runs for each detail before its row is inserted, on the same
                                // command and transaction.
                                DBHelper.ISCFREE(item.cFree1, item.cFree2, item.cFree3, item.cFree4, item.cFree5, item.cFree6, item.cFree7, item.cFree8, item.cFree9, item.cFree10, cmd_ERP);
                                i++;

                                if (data.SourceType != "领料申请单")
                                {
                                    // Copies the allocation row whose AllocateId equals
                                    // SourceDetailID, taking order code and sequence from the
                                    // order tables. The unit conversion rate and assist unit come
                                    // from left joins on Inventory and ComputationUnit, so a
                                    // missing unit gives nulls rather than dropping the row. A
                                    // missing allocation row inserts nothing and fails the
                                    // zero-row check.
                                    sql = @"INSERT INTO dbo.rdrecords11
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

                                    cmd_ERP.Parameters.Clear();
                                    cmd_ERP.Parameters.Add(new SqlParameter("@AutoID", iChildID));
                                    cmd_ERP.Parameters.Add(new SqlParameter("@ID", iFatherID));
                                    // Quantities are stored negated, e.g. Quantity 5 becomes
                                    // iQuantity -5.
                                    cmd_ERP.Parameters.Add(new SqlParameter("@iQuantity", -item.Quantity));
                                    // An Amount of 0 stores a null iNum. Any other value is
                                    // rounded to two decimals through its string form and then
                                    // negated, e.g. 3.456 becomes -3.46.
                                    if (item.Amount == 0)
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@iNum", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@iNum", -Convert.ToDecimal(item.Amount.ToString("0.00")))); }
                                    cmd_ERP.Parameters.Add(new SqlParameter("@cBatch", item.BatchCode));
                                    cmd_ERP.Parameters.Add(new SqlParameter("@cItemCode", item.ProjectCode));

                                    cmd_ERP.Parameters.Add(new SqlParameter("@irowno", i));
                                    cmd_ERP.Parameters.Add(new SqlParameter("@SourceDetailID", Convert.ToString(item.SourceDetailID)));
                                    // Only an empty string maps to a database null; any other
                                    // value, including whitespace, is stored as given. The same
                                    // rule holds for cFree2 to cFree10.
                                    if (item.cFree1 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree1", item.cFree1)); }
                                    if (item.cFree2 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree2", item.cFree2)); }
                                    if (item.cFree3 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree3", item.cFree3)); }
                                    if (item.cFree4 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree4", item.cFree4)); }
                                    if (item.cFree5 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree5", item.cFree5)); }
                                    if (item.cFree6 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree6", item.cFree6)); }
                                    if (item.cFree7 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree7", item.cFree7)); }
                                    if (item.cFree8 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree8", item.cFree8)); }
                                    if (item.cFree9 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree9", item.cFree9)); }
                                    if (item.cFree10 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree10", item.cFree10)); }

                                    cmd_ERP.CommandText = sql;
                                }
                                else
                                {
                                    // Reads how much has already been issued against the
                                    // requisition line, treating a null as 0.
                                    sql = @"SELECT isnull(fOutQuantity,0) as fOutQuantity,iQuantity from MaterialAppVouchs a where a.AutoID=@SourceDetailID ";
                                    cmd_ERP.Parameters.Clear();
                                    cmd_ERP.Parameters.Add(new SqlParameter("@SourceDetailID", Convert.ToString(item.SourceDetailID)));
                                    cmd_ERP.CommandText = sql;
                                    DataTable dt_info = new DataTable();
                                    using (SqlDataAdapter da_info = new SqlDataAdapter(cmd_ERP)) { da_info.Fill(dt_info); }
                                    // Rejects a return larger than the issued quantity:
                                    // fOutQuantity 8 with Quantity 10 gives -2 and throws, while
                                    // Quantity 8 gives 0 and passes. If no requisition line is
                                    // found, the check is skipped and the insert below affects no
                                    // rows.
                                    if (dt_info != null && dt_info.Rows.Count > 0 && (Convert.ToDecimal(dt_info.Rows[0][0].ToString()) - (item.Quantity)) < 0)
                                    { throw new Exception("退料数量不能小于领料单的已出数量！"); }
                                    // Copies the requisition line's custom fields, project and
                                    // order references. iMaIDs keeps the requisition line AutoID,
                                    // which the read-back query uses to report SourceDetailID.
                                    // iNQuantity gets the same negated quantity as iQuantity,
                                    // unlike the production order path, which takes it from the
                                    // allocation.
                                    sql = @"INSERT INTO dbo.rdrecords11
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

                                    cmd_ERP.Parameters.Clear();
                                    // No @cItemCode is added here, because the project code comes
                                    // from the requisition row.
                                    cmd_ERP.Parameters.Add(new SqlParameter("@ID", iFatherID));
                                    cmd_ERP.Parameters.Add(new SqlParameter("@AutoID", iChildID));
                                    cmd_ERP.Parameters.Add(new SqlParameter("@iQuantity", -item.Quantity));
                                    if (item.Amount == 0)
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@iNum", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@iNum", -Convert.ToDecimal(item.Amount.ToString("0.00")))); }
                                    cmd_ERP.Parameters.Add(new SqlParameter("@irowno", i));
                                    cmd_ERP.Parameters.Add(new SqlParameter("@cBatch", item.BatchCode));
                                    cmd_ERP.Parameters.Add(new SqlParameter("@SourceDetailID", Convert.ToString(item.SourceDetailID)));
                                    if (item.cFree1 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree1", item.cFree1)); }
                                    if (item.cFree2 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree2", item.cFree2)); }
                                    if (item.cFree3 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree3", item.cFree3)); }
                                    if (item.cFree4 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree4", item.cFree4)); }
                                    if (item.cFree5 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree5", item.cFree5)); }
                                    if (item.cFree6 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree6", item.cFree6)); }
                                    if (item.cFree7 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree7", item.cFree7)); }
                                    if (item.cFree8 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree8", item.cFree8)); }
                                    if (item.cFree9 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree9", item.cFree9)); }
                                    if (item.cFree10 == "")
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value)); }
                                    else
                                    { cmd_ERP.Parameters.Add(new SqlParameter("@cFree10", item.cFree10)); }

                                    cmd_ERP.CommandText = sql;
                                }
                                // Runs whichever detail insert was prepared above; failures are
                                // wrapped with the SQL text in the same way as for the header.
                                try { if (cmd_ERP.ExecuteNonQuery() <= 0) { log.Error("生成材料出库单表体失败，受影响行数<=0；"); throw new Exception("生成材料出库单表体失败，受影响行数<=0；"); } }
                                catch (Exception ex) { log.Error("生成材料出库单表体失败" + sql, ex); throw new Exception("生成材料出库单表体失败 " + sql, ex); }

                                //回写发料累计数量
                                if (data.SourceType != "领料申请单")
                                {
                                    // Lowers the issued quantity on the allocation line by the
                                    // positive Quantity, e.g. IssQty 10 and Quantity 4 leave 6; a
                                    // null IssQty counts as 0 and gives -4.
                                    sql = "update mom_moallocate set IssQty=isnull(IssQty,0)-(@Quantity) where AllocateId=@SourceDetailID ";
                                    cmd_ERP.Parameters.Clear();
                                    cmd_ERP.Parameters.Add(new SqlParameter("@Quantity", item.Quantity));
                                    cmd_ERP.Parameters.Add(new SqlParameter("@SourceDetailID", Convert.ToString(item.SourceDetailID)));
                                    cmd_ERP.CommandText = sql;
                                    try { if (cmd_ERP.ExecuteNonQuery() <= 0) { log.Error("回写工单子件已领数量失败！"); throw new Exception("回写工单子件已领数量失败！"); } }
                                    catch (Exception ex) { log.Error("回写工单子件已领数量失败！" + sql, ex); throw new Exception("回写工单子件已领数量失败！" + ex.Message, ex); }
                                }
                                else
                                {
                                    // Two statements run in one batch. The allocation line found
                                    // through the requisition line's iMPoIds loses Quantity from
                                    // IssQty and RequisitionIssQty, and the requisition line loses
                                    // it from fOutQuantity. ExecuteNonQuery sums rows across the
                                    // batch, so the check below fails only when neither statement
                                    // updates a row.
                                    sql = "update mom_moallocate set IssQty=isnull(IssQty,0)-(@Quantity),RequisitionIssQty=isnull(RequisitionIssQty,0)-(@Quantity) where AllocateId=(select iMPoIds from  MaterialAppVouchs where AutoID=@SourceDetailID) \r\n                                    update MaterialAppVouchs set fOutQuantity=isnull(fOutQuantity,0)-(@Quantity) where AutoID=@SourceDetailID\r\n";
                                    cmd_ERP.Parameters.Clear();
                                    cmd_ERP.Parameters.Add(new SqlParameter("@Quantity", item.Quantity));
                                    cmd_ERP.Parameters.Add(new SqlParameter("@SourceDetailID", Convert.ToString(item.SourceDetailID)));
                                    cmd_ERP.CommandText = sql;
                                    try { if (cmd_ERP.ExecuteNonQuery() <= 0) { log.Error("回写工单子件已领数量失败！"); throw new Exception("回写工单子件已领数量失败！"); } }
                                    catch (Exception ex) { log.Error("回写工单子件已领数量失败！" + sql, ex); throw new Exception("回写工单子件已领数量失败！" + ex.Message, ex); }
                                }

                                //修改即时库存
                                if (data.UpdateStock)
                                {
                                    key.cBustypeUN = "领料";
                                    key.cVouchTypeUN = "11";
                                    key.TableName = "IA_ST_UnAccountVouch11";
                                    DBHelper.UpdateCurrentStockCCGC(cmd_ERP,
                                                            item.InvCode, data.WHCode, item.BatchCode, item.Quantity,
                                                            iscurrinum == "1" ? item.Amount : 0, item.cFree1, item.cFree2, item.cFree3, item.cFree4,
                                                            item.cFree5, item.cFree6, item.cFree7, item.cFree8, item.cFree9, item.cFree10, "",
                                                            key, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, iFatherID, iChildID);
                                }

                                // Assigned, not appended, so every detail writes the same quoted
                                // header ID, e.g. "'1001',", and the read-back covers only this
                                // bill.
                                str = "'" + iFatherID + "',";
                                // Each later detail takes the next lower AutoID, e.g. iChildId 500
                                // with three details gives 500, 499 and 498.
                                iChildID--;
                            }
                            // Returns two result sets: the header with department and warehouse
                            // names, then its detail rows. SourceDetailID is the requisition line
                            // AutoID when the row links through iMaIDs, and the allocation ID
                            // otherwise. Null free fields, project and batch come back as empty
                            // strings, and both sets carry an IDs column.
                            sql = @"  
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
                            // Trims the trailing comma, e.g. "'1001'," becomes "'1001'", before
                            // the value fills both IN lists.
                            sql = string.Format(sql, str.TrimEnd(','));
                            // The query runs inside the open transaction, so it sees the
                            // uncommitted rows just written.
                            if (myDs != null) { myDs.Merge(DBHelper.SQlReturnDataSet(sql, cmd_ERP)); } else { myDs = DBHelper.SQlReturnDataSet(sql, cmd_ERP); }
                            // Resets the shared command for the next bill in this work point.
                            cmd_ERP.CommandType = CommandType.Text;
                            cmd_ERP.Parameters.Clear();
                        }
                    }
                    // Commits only after every bill of this work point has been written. Work
                    // points are committed one at a time, so an error in a later one leaves
                    // earlier ones committed.
                    cmd_ERP.Transaction.Commit();
                }
                catch (Exception e)
                {
                    // Undoes everything written for this work point; the new exception carries
                    // only the original message.
                    if (cmd_ERP.Transaction != null) { cmd_ERP.Transaction.Rollback(); }
                    log.Error(e.Message);
                    throw new Exception(e.Message);
                }
                finally { if (conn_ERP.State == ConnectionState.Open) { conn_ERP.Close(); } conn_ERP.Dispose(); }
            }
            // The merged DataSet from all work points is converted with "details" and "IDs" as
            // arguments.
            return BrilaTro.DataProject.JSON.DataSetToJson(myDs, "details", "IDs");
        }


    }

}
