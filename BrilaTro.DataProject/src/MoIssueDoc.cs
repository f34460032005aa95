/*
 * Creates, queries, approves and deletes material issue documents, each stored as one head row in
 * rdrecord11 with its lines in rdrecords11. The create methods build these documents from
 * production order allocations, material requisition applications or replenishment applications.
 * Every public method groups its input by WorkPoint and opens one connection and one transaction
 * per distinct WorkPoint. All reads and writes for that group go through a single SqlCommand,
 * which is committed at the end or rolled back on the first exception. The private helpers
 * QueryTable and ExecuteNonQuery rebind that shared command for each statement and clear its
 * parameters afterwards, so statements can run one after another on it. Behaviour switches such as
 * quantity limits, auxiliary-amount stock deduction and the posting-time override come from
 * AppSettings values that are read once into static fields.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using BrilaTro.Common;
using BrilaTro.DataProject;
using BrilaTro.Entity;
using log4net;
using Newtonsoft.Json;

namespace BrilaTro.DataProject
{
    /// <summary>
    /// Holds no per-instance state: each public method creates, uses and disposes its own
    /// connections, and every setting lives in the static fields below, so one instance can serve
    /// repeated calls.
    /// </summary>
    public class MOIssueDoc
    {
        /// <summary>
        /// Logger named after the declaring type. LogInfo writes each call's incoming payload here
        /// at Info level, and errors are logged here before every rethrow.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static fields are filled from AppSettings once, when the type is first used, so a
        /// changed setting only takes effect after the type is loaded again. This base connection
        /// string is combined with each WorkPoint by DBHelper.ConnectionStringFor, which gives each
        /// distinct WorkPoint its own connection.
        /// </summary>
        private static string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        private static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];
        private static string Type = ConfigurationManager.AppSettings["Type"];
        /// <summary>
        /// Split on '~' by CreateRd11 and CreateRd11DX, which read parts 0, 1 and 2 as cRdName,
        /// cCardName and cVT_IDName. A value with fewer than three parts makes those methods throw
        /// IndexOutOfRangeException inside the transaction, which rolls back that WorkPoint.
        /// </summary>
        private static string CRNALL = ConfigurationManager.AppSettings["MoICRDNAME"];
        /// <summary>
        /// Split on '~' into four parts. MaterialAppVouchs reads them as cRdName, cRdName1,
        /// cCardName and cVT_IDName. MOReplenishment reads part 0 as its cRdName1, skips part 1,
        /// and uses parts 2 and 3 the same way. Fewer than four parts throws
        /// IndexOutOfRangeException in both methods.
        /// </summary>
        private static string CRNALL1 = ConfigurationManager.AppSettings["MoICRDNAMEMOOROM"];
        /// <summary>
        /// A '~'-separated list of 'key-value' entries that CreateRd11 and CreateRd11DX use to
        /// override cRdName for each bill. An entry whose key equals the bill's DepCode wins;
        /// otherwise an entry keyed 'all' is used. Example: with 'D01-A~all-B', DepCode D01 yields
        /// A, DepCode D02 yields B, and an empty setting keeps part 0 of CRNALL.
        /// </summary>
        private static string wty = ConfigurationManager.AppSettings["wh-type"];
        /// <summary>
        /// When exactly "1", every stock update passes the negated auxiliary amount alongside the
        /// negated quantity. Any other value passes 0 for the amount, so only quantities are
        /// deducted.
        /// </summary>
        private static string iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];
        /// <summary>
        /// When exactly "1", CreateRd11 and CreateRd11DX check every line of a bill against its
        /// allocation's allowed maximum before the head row is inserted.
        /// </summary>
        private static string isqty = ConfigurationManager.AppSettings["isqty"];
        /// <summary>
        /// When exactly "1", MaterialAppVouchs replaces the cRdCode it looked up by name with the
        /// value DBHelper.GetllRDCode returns for the bill's SourceCode.
        /// </summary>
        private static string moty = ConfigurationManager.AppSettings["mo-type"];
        /// <summary>
        /// When equal to "是", each create method calls DBHelper.IsInventoryConsolidation for every
        /// bill and throws when it returns false. Approve makes that call no matter what this
        /// setting holds.
        /// </summary>
        private static string isArrange = ConfigurationManager.AppSettings["isArrange"];
        private static string IsTimeREP = ConfigurationManager.AppSettings["IsTimeREP"];
        /// <summary>
        /// Date-time text that Convert.ToDateTime parses with the current culture each time it is
        /// read. It is only read when IsTimeREP is "1"; an unparsable value then throws
        /// FormatException and rolls back the WorkPoint.
        /// </summary>
        private static string TimeREP = ConfigurationManager.AppSettings["TimeREP"];

        /// <summary>
        /// 物料出库单
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public string Get(List<LANTAVIARdrecord11> infos)
        {
            var rditems = new List<LANTAVIARdrecord11>();
            // Collects results across all WorkPoints and bills. The first query's table becomes dt
            // and later tables are merged into it, so the JSON ends up as one flat array of
            // head-plus-line rows.
            DataTable dt = null;
            DataTable dts = null;
            // An empty list is rejected before any connection opens. With at least one bill, at
            // least one query runs, so dt is never null when it is serialized.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string sql = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            string WorkPoints = string.Empty;
            // Each distinct WorkPoint gets its own connection and transaction, processed in
            // first-seen order. An exception in one WorkPoint is rethrown out of the loop, so
            // later WorkPoints are never queried.
            foreach (var WorkPoint in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    // conn and cmd are replaced on every pass. The finally block closes and
                    // disposes the current connection before the next pass creates a new one.
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    conn.Open();
                    // cmd must carry this transaction, because SqlClient rejects a command on a
                    // connection with a pending local transaction unless the command is enlisted
                    // in it. QueryTable then runs through that same command.
                    SqlTransaction trans = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = trans;
                    cmd.Connection = conn;
                    // Every bill is scanned on every WorkPoint pass and bills of other WorkPoints
                    // are skipped. The number of iterations is therefore the number of WorkPoints
                    // times the number of bills.
                    foreach (var info in infos)
                    {
                        if (WorkPoint == info.WorkPoint)
                        {
                            LANTAVIAUserInfo UserInfo = new LANTAVIAUserInfo();
                            // Resolves the caller through the shared command. The UserName
                            // returned here, not the raw info.User, is the value compared with
                            // CMAKER below.
                            UserInfo = DBHelper.GetPersonInfo(info.User, cmd);
                            // Rejects an operation time before the fixed lower bound, which
                            // includes an unset DateTime (DateTime.MinValue). The throw rolls back
                            // and rethrows for the whole WorkPoint.
                            if (info.MTime < new DateTime(2000, 1, 1))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }
                            // Lists head fields joined with each line and its production order.
                            // Because the order detail and order joins are INNER, a line whose
                            // iMPoIds has no matching allocation is dropped, so only lines tied to
                            // a production order appear. WHERE 1=1 lets every optional filter
                            // below start with 'and'.
                            sql = @"  select a.ID,iMPoIds,iordercode,cCode,a.cDepCode,c.cDepName,a.cWhCode,d.cWhName,cSource,cMaker,dnmaketime,cHandler,dnverifytime,cSourceCodeLs,b.AutoID ,irowno,b.cInvCode,iQuantity,f.MoDId,iNum,g.MoCode from rdrecord11 a
                            left join rdrecords11 b on a.ID=b.ID
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            left join mom_moallocate e on b.iMPoIds=e.AllocateId
                            INNER JOIN dbo.mom_orderdetail f ON e.MoDId=f.MoDId
                            INNER JOIN dbo.mom_order g ON f.MoId=g.MoId WHERE 1=1";
                            List<SqlParameter> queryParams = new List<SqlParameter>();
                            // Each filter is added only for a non-blank input and is bound as a
                            // parameter. A blank IssueCode returns every document that passes the
                            // remaining filters.
                            if (!string.IsNullOrWhiteSpace(info.IssueCode))
                            {
                                sql += " and a.cCode=@IssueCode";
                                queryParams.Add(Param("@IssueCode", info.IssueCode));
                            }
                            // A DateTime's text is never blank, so this filter is added on every
                            // pass. The ISNULL chain picks the modify time, otherwise the verify
                            // time, otherwise the make time, and keeps documents whose chosen time
                            // is at or after MTime.
                            if (!string.IsNullOrWhiteSpace(info.MTime.ToString()))
                            {
                                sql += " and ISNULL(a.dnmodifytime ,ISNULL(a.dnverifytime , ISNULL(a.dnmodifytime , a.dnmaketime)))>=@MTime";
                                queryParams.Add(Param("@MTime", info.MTime));
                            }
                            // Filters by maker using the resolved user name. A blank User returns
                            // documents from every maker.
                            if (!string.IsNullOrWhiteSpace(info.User))
                            {
                                sql += " and a.CMAKER=@CMaker";
                                queryParams.Add(Param("@CMaker", UserInfo.UserName));
                            }
                            // QueryTable binds the list built above and clears the command's
                            // parameters after filling, so the next bill starts with an empty
                            // parameter list.
                            dts = QueryTable(cmd, sql, queryParams.ToArray());
                            // Both tables come from the same SELECT, so their columns match.
                            // DataTable.Merge therefore adds the new rows to dt rather than adding
                            // columns.
                            if (dt == null)
                            {
                                dt = dts;
                            }
                            else
                            {
                                dt.Merge(dts);
                            }
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }
                    }
                    // Commits this WorkPoint's read-only transaction before the finally block
                    // closes its connection.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back whatever transaction cmd holds, logs the message, and rethrows a
                    // new Exception that carries only the message text, without the original
                    // exception as an inner exception.
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Runs on success and on failure alike, so no WorkPoint's connection outlives
                    // its own loop pass.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            // Serializes the merged table with Json.NET, producing one JSON object per
            // head-plus-line row.
            return JsonConvert.SerializeObject(dt);
        }

        /// <summary>
        /// 创建材料出库单 
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string CreateRd11(List<LANTAVIARdrecord11> Bills)
        {
            string WorkPoints = string.Empty;
            DataSet ds = null;
            // One VouchKey is shared by every stock update in this call. Its three fields are set
            // again before each UpdateCurrentStockCCGC call.
            VouchKey T1 = new VouchKey();
            int iDetailsCount = 0;
            int AutoID = 0;
            int FatherId = 0;
            string sql = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // Logs the incoming heads and lines before any validation or database work, so a call
            // that is later rejected can still be traced.
            LogInfo(Bills);
            // vv holds each WorkPoint once, in first-seen order. Each WorkPoint is then handled in
            // its own transaction, so one WorkPoint's failure does not undo another's committed
            // documents.
            List<string> vv = Bills.Select(t => t.WorkPoint).Distinct().ToList();
            // Source of IDs for failure rows. Each failed bill takes the current value and idMax
            // then drops by one, so failure rows get int.MaxValue, int.MaxValue-1 and so on,
            // unique within the returned result.
            int idMax = int.MaxValue;
            foreach (string WorkPoint in vv)
            {
                // Only this WorkPoint's bills. The catch block uses the same list to report each
                // of them as failed.
                List<LANTAVIARdrecord11> Bill = Bills.Where(a => a.WorkPoint == WorkPoint).ToList();
                // Row counts of the result tables before this WorkPoint starts. On failure the
                // rows added by this WorkPoint's earlier bills are trimmed back to these counts,
                // because their inserts have just been rolled back.
                int headCount = ds == null ? 0 : ds.Tables[0].Rows.Count;
                int detailCount = ds == null ? 0 : ds.Tables[1].Rows.Count;
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = trans;
                    cmd.Connection = conn;
                    // The empty-schema DataSet is fetched only while ds is still null, that is on
                    // the first WorkPoint. Later WorkPoints merge into the same DataSet.
                    if (ds == null)
                    {
                        //创建一个和要存储数据表结构一样的表，一定要保证存储的数据和表结构一致
                        sql = @" select top 0 a.ID as ID,a.ID as IDs,cMPoCode as SourceCode ,
                            cCode as IssueCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,d.cWhName WHCode,
                            cSource as SourceType,cMaker as CreateUser,dnmaketime as CreateDateTime,
                            cHandler as Checker,dnverifytime as CheckDateTime ,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                            from rdrecord11 a
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            WHERE a.ID = '0' 

                           select top 0 a.ID as IDs,b.AutoID as DetailID,irowno as Sequence,b.cInvCode as InvCode 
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
                            isnull(b.cFree10,'') as cFree10,cDefine33 as LogIds
                            from rdrecord11 a
                            left join rdrecords11 b on a.ID=b.ID
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            left join mom_moallocate e on b.iMPoIds=e.AllocateId
                            INNER JOIN dbo.mom_orderdetail f ON e.MoDId=f.MoDId
                            INNER JOIN dbo.mom_order g ON f.MoId=g.MoId 
                            WHERE a.ID = '0' ";
                        // Both TOP 0 queries return no rows. They give ds a head table and a
                        // detail table whose columns, including IsSuccess, Message and LogIds,
                        // match the result query below. This lets merges line up, and lets the
                        // catch block write failure rows even when no bill has succeeded yet.
                        ds = DBHelper.SQlReturnDataSet(sql, cmd);
                    }
                    foreach (LANTAVIARdrecord11 info in Bill)
                    {
                        WorkPoints = "";
                        LANTAVIAUserInfo UserInfo = new LANTAVIAUserInfo();
                        UserInfo = DBHelper.GetPersonInfo(info.User, cmd);
                        // The line count sizes the block of IDs requested from GetAllCode below.
                        iDetailsCount = info.details.Count();
                        // Takes the second underscore-separated segment of WorkPoint, so "A_B_C"
                        // gives "B". A WorkPoint without an underscore throws
                        // IndexOutOfRangeException. This local hides the static ERPDB field.
                        string ERPDB = info.WorkPoint.Split('_')[1];
                        // Exact string comparison: only "是" turns the consolidation check on.
                        if (isArrange == "是")
                        {
                            if (!DBHelper.IsInventoryConsolidation(cmd, info.WorkPoint))
                            {
                                throw new Exception("U8正在整理现存量，请稍后再试");
                            }
                        }
                        // cRdName starts from part 0 of CRNALL and may be replaced by the wty
                        // entries below. cCardName and cVT_IDName are always taken from CRNALL.
                        string[] CRN = CRNALL.Split('~');
                        string cRdName = CRN[0];
                        string cCardName = CRN[1];
                        string cVT_IDName = CRN[2];
                        int wh = 0;
                        // Every entry whose key matches DepCode overwrites cRdName, so the last
                        // match wins. Entries keyed 'all' are consulted only when wh is still 0
                        // after the first scan, and again the last one wins.
                        if (wty != "")
                        {
                            string[] whname = wty.Split('~');
                            foreach (var whtype in whname.ToList())
                            {
                                string[] sarr = whtype.Split('-');
                                if (sarr[0] == info.DepCode)
                                {
                                    wh = wh + 1;
                                    cRdName = sarr[1];
                                }
                            }
                            if (wh == 0)
                            {
                                foreach (var whtype in whname.ToList())
                                {
                                    string[] sarr = whtype.Split('-');
                                    if (sarr[0] == "all")
                                    {
                                        cRdName = sarr[1];
                                    }
                                }
                            }
                        }

                        // cCard is looked up from the card name. It then feeds both the
                        // document-number generator and the default-template lookup below.
                        string cCard = DBHelper.GetCardNumber(cCardName, cmd);
                        var cRDCode = DBHelper.GetRDCode(cRdName, cmd);
                        // Requests IDs for one head and iDetailsCount lines. The head ID comes
                        // from iFatherId. iChildId becomes the first line's AutoID and is
                        // decremented after each line, so with three lines and iChildId 500 the
                        // lines get 500, 499 and 498.
                        Dictionary<string, int> iIDs = DBHelper.GetAllCode(ERPDB, cVT_IDName, iDetailsCount.ToString(), info.WorkPoint, cmd);
                        // The dictionary already holds ints, so this text round-trip always
                        // parses. A missing key throws KeyNotFoundException.
                        int.TryParse(iIDs["iFatherId"].ToString(), out FatherId);
                        int.TryParse(iIDs["iChildId"].ToString(), out AutoID);
                        DateTime aa = System.DateTime.Now;
                        // Generates the document number cCode from cCard, the current time as
                        // text, the fixed maker "admin", cRDCode and the WorkPoint.
                        string RDCode = DBHelper.GetAllRDCode(cCard, aa.ToString(), "admin", cRDCode, info.WorkPoint, cmd);
                        // VT_ID is the template ID for cCard and is written into the head row.
                        string VT_ID = DBHelper.GetDefaultTemplate(cCard, cmd);
                        //领用数量校验
                        if (isqty == "1")
                        {
                            // Every line is checked before anything is written, so one line over
                            // its limit stops the whole bill without inserting a head row.
                            foreach (var rdds in info.details)
                            {
                                sql = @"SELECT isnull(b.fOutExcess,0) as fOutExcess,isnull(a.IssQty,0) as IssQty,a.Qty,a.ReplenishQty  FROM dbo.mom_moallocate a 
                                                      LEFT JOIN dbo.Inventory b ON a.InvCode=b.cInvCode
                                                      WHERE a.AllocateId=@AllocateId";
                                DataTable sqldt = QueryTable(cmd, sql, Param("@AllocateId", rdds.SourceDetailID));
                                if (sqldt != null && sqldt.Rows.Count > 0)
                                {
                                    decimal fOutExcess = Convert.ToDecimal(sqldt.Rows[0]["fOutExcess"]);
                                    decimal IssQty = Convert.ToDecimal(sqldt.Rows[0]["IssQty"]);
                                    decimal Qty = Convert.ToDecimal(sqldt.Rows[0]["Qty"]);
                                    // The allowed total is the planned quantity plus its excess
                                    // rate. For example, Qty 100 with fOutExcess 0.1 gives MaxQty
                                    // 110.
                                    decimal MaxQty = Qty + fOutExcess * Qty;
                                    decimal ReplenishQty = Convert.ToDecimal(sqldt.Rows[0]["ReplenishQty"]);
                                    // A line whose item has both bKCCutMantissa and bCutMantissa
                                    // set to 1 skips the limit comparison entirely.
                                    DataTable invshdt = QueryTable(cmd, "SELECT * from Inventory where cInvCode=@cInvCode AND bKCCutMantissa =1 AND bCutMantissa=1", Param("@cInvCode", rdds.InvCode));
                                    if (invshdt == null || invshdt.Rows.Count <=0)
                                    {
                                        // ReplenishQty is subtracted because MOReplenishment adds
                                        // each replenishment to both IssQty and ReplenishQty.
                                        // Example: IssQty 105, ReplenishQty 5 and a request of 12
                                        // give 105 - 5 + 12 = 112, which exceeds 110, so the
                                        // method throws before any insert.
                                        if (IssQty - ReplenishQty + rdds.Quantity > MaxQty)
                                        {
                                            throw new Exception("物料领取超过当前可领用最大数，AllocateId：" + rdds.SourceDetailID);
                                        }
                                    }
                                }
                                else
                                {
                                    // A SourceDetailID with no mom_moallocate row aborts the whole
                                    // WorkPoint.
                                    throw new Exception("工单行子件不存在！AllocateId：" + rdds.SourceDetailID);
                                }
                            }
                        }
                        // TOP 1 is needed because the SELECT joins the order to its detail lines.
                        // It yields one head row per order however many lines the order has, and
                        // none when no order has MoCode equal to SourceCode.
                        sql = @"INSERT INTO dbo.rdrecord11
                            ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cWhCode ,dDate ,
                            cCode ,cRdCode ,cDepCode,cHandler ,bTransFlag ,cMaker ,
                            dVeriDate ,bpufirst ,biafirst ,VT_ID ,bIsSTQc 
                            ,cPsPcode ,cMPoCode ,iproorderid ,bFromPreYear ,
                            bIsLsQuery ,bIsComplement ,iDiscountTaxType ,ireturncount ,iverifystate ,
                            iswfcontrolled ,dnmaketime ,dnverifytime ,bredvouch ,iPrintCount,
                            iMQuantity)

                            SELECT top 1 @ID,0,'11','领料','生产订单',@cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),
                            @cCode,@cRDcode,@cDepCode,@cHandler,0,@cMaker,
                            CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@VT_ID,0,
                            NULL,b.MoCode,a.MoId,0,
                            0,0,0,0,0,
                            0,@GETDATE,@GETDATE,0,0,
                            NULL
                            FROM dbo.mom_orderdetail a
                            left JOIN dbo.mom_order b ON a.MoId=b.MoId 
                            left join mom_morder c on a.modid=c.modid
                            WHERE b.MoCode =@SourceCode";
                        // Clears parameters left by earlier statements before binding the head
                        // insert's own set.
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SqlParameter("@SourceCode", info.SourceCode));
                        cmd.Parameters.Add(new SqlParameter("@ID", FatherId));
                        cmd.Parameters.Add(new SqlParameter("@cWhCode", info.WHCode));
                        cmd.Parameters.Add(new SqlParameter("@cCode", RDCode));
                        cmd.Parameters.Add(new SqlParameter("@cDepCode", info.DepCode));
                        cmd.Parameters.Add(new SqlParameter("@cHandler", UserInfo.UserName));
                        cmd.Parameters.Add(new SqlParameter("@cMaker", UserInfo.UserName));
                        cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                        cmd.Parameters.Add(new SqlParameter("@cRDcode", cRDCode));
                        // Chooses the posting time that fills dDate, dVeriDate, dnmaketime and
                        // dnverifytime. The choice depends on where TimeREP lies relative to the
                        // current month and the current time.
                        if (IsTimeREP == "1")
                        {
                            // Same-month case. If TimeREP has already passed, posting moves to day
                            // 1 of next month at TimeREP's time of day, via AddDays(1 - Day) and
                            // then AddMonths(1). Example: TimeREP on day 25 at 18:00 and now on
                            // day 26 gives day 1 of next month at 18:00. If TimeREP is still
                            // ahead, the current time is used.
                            if (System.Convert.ToDateTime(TimeREP).Year == System.DateTime.Now.Year && System.Convert.ToDateTime(TimeREP).Year == System.DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == System.DateTime.Now.Month)
                            {
                                if (System.Convert.ToDateTime(TimeREP) < System.DateTime.Now)
                                {
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", System.Convert.ToDateTime(TimeREP).AddDays(1 - System.Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                            }
                            else
                            {
                                // TimeREP in any other month: a past TimeREP gives way to the
                                // current time, and a future TimeREP becomes the posting time
                                // itself.
                                if (System.Convert.ToDateTime(TimeREP) < System.DateTime.Now)
                                {
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", System.Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                            }
                        }
                        else
                        {
                            // String values use yyyy-MM-dd HH:mm:ss, whose first ten characters
                            // are the date. So CONVERT(NVARCHAR(10),@GETDATE,23) in the SQL yields
                            // the same date text whether @GETDATE arrives as such a string or as
                            // the DateTime from the month-rollover branch.
                            cmd.Parameters.Add(new SqlParameter("@GETDATE", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                        }

                        cmd.CommandText = sql;
                        try
                        {
                            // Zero rows means no order matched SourceCode. The exception thrown
                            // here is caught by the catch just below and rewrapped with the SQL
                            // text, and the outer catch then rolls back the WorkPoint.
                            if (cmd.ExecuteNonQuery() <= 0)
                            {
                                log.Error("生成材料出库单表头失败，受影响行数<=0；");
                                throw new Exception("生成材料出库单表头失败，受影响行数<=0；");
                            }
                        }
                        catch (Exception E)
                        {
                            log.Error("生成材料出库单表头失败" + sql, E);
                            throw new Exception("生成材料出库单表头失败" + sql, E);
                        }

                        int irowno = 0;
                        foreach (var rd in info.details)
                        {
                            irowno = irowno + 1;
                            //检验工单行是否关闭
                            sql = @"SELECT DISTINCT a.modid,isnull(CloseUser,'') as CloseUser from mom_orderdetail a 
                            inner join mom_order b on a.MoId=b.MoId 
                            INNER JOIN dbo.mom_moallocate c ON a.MoDId=c.MoDId
                            where c.AllocateId=@AllocateId ";
                            // Checks whether the production order line behind this allocation is
                            // closed before the issue line is inserted.
                            DataTable moallocate = QueryTable(cmd, sql, Param("@AllocateId", rd.SourceDetailID));
                            if (moallocate != null && moallocate.Rows.Count > 0)
                            {
                                // Column 1 is CloseUser, which ISNULL turns into '' when it is
                                // NULL, so any non-empty value means the line is closed. If no row
                                // comes back, the check passes and the insert below decides the
                                // outcome.
                                if (!string.IsNullOrEmpty(moallocate.Rows[0][1].ToString()))
                                {
                                    throw new Exception("该工单行已关闭，无法领料！");
                                }
                            }
                            // Passes the line's ten free values to DBHelper.ISCFREE on the same
                            // transaction, before the batch rule and the insert.
                            DBHelper.ISCFREE(rd.cFree1, rd.cFree2, rd.cFree3, rd.cFree4, rd.cFree5, rd.cFree6, rd.cFree7, rd.cFree8, rd.cFree9, rd.cFree10, cmd);
                            // Batch rule: an item that DBHelper.bInvBatch reports as batch-managed
                            // must have a non-empty BatchCode, and any other item must have an
                            // empty one. Either violation aborts the WorkPoint.
                            if (DBHelper.bInvBatch(rd.InvCode, cmd))
                            {
                                if (rd.BatchCode == "")
                                {
                                    log.Error("该物料：" + rd.InvCode + "已启用批次，请重新填写！");
                                    throw new Exception("该物料：" + rd.InvCode + "已启用批次，请重新填写！");
                                }
                            }
                            else
                            {
                                if (rd.BatchCode != "")
                                {
                                    log.Error("该物料：" + rd.InvCode + "未启用批次，请重新填写！");
                                    throw new Exception("该物料：" + rd.InvCode + "未启用批次，请重新填写！");
                                }
                            }
                            // Builds the line from the allocation, its order detail and its order.
                            // iNQuantity takes the allocation's Qty, ipesodid and iMPoIds take
                            // AllocateId, imoseq and ipesoseq take SortSeq, and iinvexchrate comes
                            // from the item's unit. Zero rows means the allocation or its joined
                            // order rows were not found.
                            sql = @"INSERT INTO dbo.rdrecords11
                                    ( AutoID ,ID ,cInvCode ,iQuantity ,cBatch ,iFlag ,iNum,
                                        cItemCode ,cName ,iNQuantity ,iMPoIds ,bLPUseFree ,
                                        iOriTrackID ,bCosting ,bVMIUsed ,cmocode ,invcode ,imoseq ,cbMemo,
                                        iopseq ,iExpiratDateCalcu ,iorderdid ,iordertype ,isotype ,iinvexchrate,cAssUnit,
                                        ipesodid ,ipesotype ,cpesocode ,ipesoseq ,irowno ,
                                        bcanreplace ,iposflag,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,cDefine33)
                            SELECT @AutoID,@ID,a.InvCode,@iQuantity,@cBatch,0,@iNum,
                                	@cItemCode,null,a.Qty,a.AllocateId,0,
                                	0,1,0,c.MoCode,b.InvCode,b.SortSeq,a.Remark,
                                	'0000',0,0,0,0,d.iChangRate,e.cCAComUnitCode,
                                 	a.AllocateId,'7',c.MoCode,b.SortSeq,@irowno,
                                    0,null,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10,@cDefine33
                            FROM dbo.mom_moallocate a
                            INNER JOIN dbo.mom_orderdetail b ON a.MoDId=b.MoDId
                            INNER JOIN dbo.mom_order c ON b.MoId=c.MoId
                             left join dbo.Inventory  e ON e.cInvCode = a.InvCode
                             LEFT JOIN dbo.ComputationUnit d ON e.cCAComUnitCode = d.cComunitCode
                            WHERE a.AllocateId=@SourceDetailID";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@SourceDetailID", rd.SourceDetailID));
                            cmd.Parameters.Add(new SqlParameter("@AutoID", AutoID));
                            cmd.Parameters.Add(new SqlParameter("@iQuantity", rd.Quantity));
                            // An Amount of exactly 0 is stored as NULL. Any other Amount is sent
                            // as text rounded to two decimals, so 3.456 becomes "3.46".
                            if (rd.Amount == 0)
                            {
                                cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@iNum", rd.Amount.ToString("0.00")));
                            }
                            cmd.Parameters.Add(new SqlParameter("@ID", FatherId));
                            cmd.Parameters.Add(new SqlParameter("@cCode", RDCode));
                            cmd.Parameters.Add(new SqlParameter("@cBatch", rd.BatchCode));
                            cmd.Parameters.Add(new SqlParameter("@cItemCode", rd.ProjectCode));
                            cmd.Parameters.Add(new SqlParameter("@irowno", irowno));
                            // LogIds goes into cDefine33. It is read back as LogIds by the result
                            // query, and the failure rows in the catch block copy it from the
                            // input.
                            cmd.Parameters.Add(new SqlParameter("@cDefine33", rd.LogIds));
                            // Each of the ten free values is stored as NULL when it is "" and as
                            // given otherwise.
                            if (rd.cFree1 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree1", rd.cFree1));
                            }
                            if (rd.cFree2 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree2", rd.cFree2));
                            }
                            if (rd.cFree3 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree3", rd.cFree3));
                            }
                            if (rd.cFree4 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree4", rd.cFree4));
                            }
                            if (rd.cFree5 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree5", rd.cFree5));
                            }
                            if (rd.cFree6 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree6", rd.cFree6));
                            }
                            if (rd.cFree7 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree7", rd.cFree7));
                            }
                            if (rd.cFree8 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree8", rd.cFree8));
                            }
                            if (rd.cFree9 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree9", rd.cFree9));
                            }
                            if (rd.cFree10 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree10", rd.cFree10));
                            }
                            // Runs the line insert through the same count check and rewrap as the
                            // head insert.
                            cmd.CommandText = sql;
                            try
                            {
                                if (cmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成材料出库单表体失败，受影响行数<=0；");
                                    throw new Exception("生成材料出库单表体失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception E)
                            {
                                log.Error("生成材料出库单表体失败" + sql, E);
                                throw new Exception("生成材料出库单表体失败 " + sql, E);
                            }

                            // Raises IssQty and RequisitionIssQty by the issued quantity. This
                            // must run before the remainder query below, which compares the
                            // updated IssQty with Qty.
                            sql = "update mom_moallocate set IssQty=isnull(IssQty,0)+" + rd.Quantity.ToString() + ",RequisitionIssQty=isnull(RequisitionIssQty,0)+(" + rd.Quantity.ToString() + @") 
                                    where AllocateId=@AllocateId ";
                            ExecuteNonQuery(cmd, sql, "回写工单子件已领数量失败！", Param("@AllocateId", rd.SourceDetailID));
                            //辅计量
                            sql = @"select isnull(Issqty,0)fOutQuantity,isnull(qty,0)iQuantity,ISNULL(AuxQty, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(AuxQty, 0)-ISNULL(NiNum, 0) SiNum from mom_moallocate a
                        LEFT JOIN (select sum(iNum) NiNum,ipesodid from rdrecords11 GROUP BY ipesodid) b on a.AllocateId=b.ipesodid
                        where  a.AllocateId=@AllocateId";
                            // Sums iNum over every rdrecords11 line tied to this allocation
                            // through ipesodid, including the line inserted in this transaction.
                            // SiNum is the allocation's AuxQty minus that sum.
                            DataTable NumDataTable = QueryTable(cmd, sql, Param("@AllocateId", rd.SourceDetailID));
                            if (NumDataTable != null && NumDataTable.Rows.Count > 0)
                            {
                                foreach (DataRow row in NumDataTable.Rows)
                                {
                                    // The gap is pushed onto this line only when the allocation is
                                    // now fully issued (IssQty equals Qty) and both AuxQty and
                                    // SiNum are non-zero. Example: AuxQty 10 and line sums of 6 +
                                    // 3.7 give SiNum 0.3, so this line's iNum goes from 3.7 to
                                    // 4.0.
                                    if (Convert.ToDecimal(row["fOutQuantity"].ToString()) == Convert.ToDecimal(row["iQuantity"].ToString())
                                        && Convert.ToDecimal(row["iNum"].ToString()) != 0
                                        && Convert.ToDecimal(row["SiNum"].ToString()) != 0)
                                    {
                                        log.Error("该工单子行：" + rd.SourceDetailID + "应领辅计量：" + row["iNum"].ToString() + ",材料出库总辅计量：" + row["NiNum"].ToString() + "，需处理辅计量：" + row["SiNum"].ToString() + "！");
                                        // Targets the current line by AutoID, which has not yet
                                        // been decremented for the next line.
                                        sql = @"Update rdrecords11 set iNum=isnull(iNum,0)+(" + row["SiNum"].ToString() + ") where autoid='" + AutoID.ToString() + @"' ";
                                        // Keeps the in-memory Amount equal to the stored iNum, so
                                        // the stock deduction below uses the adjusted auxiliary
                                        // amount.
                                        rd.Amount = Convert.ToDecimal(rd.Amount.ToString("0.00")) + Convert.ToDecimal(row["SiNum"].ToString());
                                        DBHelper.CmdExecuteNonQuery(sql, cmd, "辅计量余数处理失败！");
                                    }
                                }
                            }
                            if (info.UpdateStock)
                            {
                                T1.cBustypeUN = "领料";
                                T1.cVouchTypeUN = "11";
                                T1.TableName = "IA_ST_UnAccountVouch11";
                                // Deducts stock with the negated quantity and, only when
                                // iscurrinum is "1", the negated Amount. The head ID and line
                                // AutoID are passed as the last two arguments.
                                DBHelper.UpdateCurrentStockCCGC(cmd, rd.InvCode, info.WHCode, rd.BatchCode, -rd.Quantity, iscurrinum == "1" ? -rd.Amount : 0, rd.cFree1, rd.cFree2, rd.cFree3, rd.cFree4, rd.cFree5, rd.cFree6, rd.cFree7, rd.cFree8, rd.cFree9, rd.cFree10, "", T1, "", "", "", "", 0,
                                        0, 0, 0, 0, 0, 0, 0, FatherId, AutoID);
                            }
                            // Appends the head ID once per line, so a three-line bill with head ID
                            // 7 yields "'7','7','7',". The trailing comma is trimmed before the
                            // list fills the IN clauses.
                            WorkPoints = WorkPoints + "'" + FatherId.ToString() + "',";
                            // Moves to the next ID in the block from GetAllCode. It must come
                            // after every use of AutoID for the current line.
                            AutoID = AutoID - 1;
                        }
                        // Re-reads the bill just written using the same column set as the schema
                        // query, so the rows merge into ds. IsSuccess is 1 and Message is empty
                        // for these rows.
                        sql = @"  
                            select DISTINCT a.ID as ID,a.ID as IDs,cMPoCode as SourceCode ,
                           cCode as IssueCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,d.cWhName WHCode,
                            cSource as SourceType,cMaker as CreateUser,dnmaketime as CreateDateTime,
                            cHandler as Checker,dnverifytime as CheckDateTime ,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                            from rdrecord11 a
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            WHERE a.ID in ({0})

                           select DISTINCT a.ID as IDs,b.AutoID as DetailID,irowno as Sequence,b.cInvCode as InvCode 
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
                            isnull(b.cFree10,'') as cFree10,cDefine33 as LogIds
                            from rdrecord11 a
                            left join rdrecords11 b on a.ID=b.ID
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            left join mom_moallocate e on b.iMPoIds=e.AllocateId
                            INNER JOIN dbo.mom_orderdetail f ON e.MoDId=f.MoDId

                          INNER JOIN dbo.mom_order g ON f.MoId=g.MoId WHERE a.ID in ({0})";
                        // Puts the quoted ID list into both IN clauses. A bill with no lines
                        // leaves the list empty, producing IN (), which SQL Server rejects as a
                        // syntax error, rolling back the WorkPoint.
                        sql = string.Format(sql, WorkPoints.TrimEnd(','));
                        // ds is always non-null at this point in this method, because the schema
                        // query ran on the first WorkPoint.
                        if (ds != null)
                        {
                            ds.Merge(DBHelper.SQlReturnDataSet(sql, cmd));
                        }
                        else
                        {
                            ds = DBHelper.SQlReturnDataSet(sql, cmd);
                        }
                    }
                    // Commits this WorkPoint's documents. Rows already merged into ds for these
                    // bills stay in the result.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // ds is null only when the failure came before the schema query returned, and
                    // the error is then rethrown. Otherwise the error is recorded in the result
                    // and the loop moves on to the next WorkPoint, so this method can return a mix
                    // of successes and failures. The two while loops drop the rows this WorkPoint
                    // had added.
                    if (ds == null)
                    {
                        throw new Exception(ex.Message);
                    }
                    while (ds.Tables[0].Rows.Count > headCount) ds.Tables[0].Rows.RemoveAt(headCount);
                    while (ds.Tables[1].Rows.Count > detailCount) ds.Tables[1].Rows.RemoveAt(detailCount);
                    // Adds one failure head per bill of this WorkPoint, with IsSuccess false and
                    // the exception message. Each input line gets one detail row echoing its
                    // LogIds, SourceDetailID and Sequence.
                    Bill.ForEach(a =>
                    {
                        var r = ds.Tables[0].NewRow();
                        // id takes the current value before idMax is decremented. The same id goes
                        // into the head row and every detail row of that bill, which links them in
                        // the JSON.
                        int id = idMax--;
                        r["IDs"] = id;
                        r["IsSuccess"] = false;
                        r["Message"] = ex.Message;
                        ds.Tables[0].Rows.Add(r);
                        a.details.ForEach(d =>
                        {
                            var rd = ds.Tables[1].NewRow();
                            rd["IDs"] = id;
                            rd["LogIds"] = d.LogIds;
                            rd["SourceDetailID"] = d.SourceDetailID;
                            rd["Sequence"] = d.Sequence;
                            ds.Tables[1].Rows.Add(rd);
                        });
                    });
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
            // Converts both tables to JSON, passing "details" and the shared IDs column that links
            // each head to its lines.
            return JSON.DataSetToJson(ds, "details", "IDs");
        }

        /// <summary>
        /// 创建领料单（订单） 供应链
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string CreateRd11DX(List<LANTAVIARdrecord11> Bills)
        {
            // Follows CreateRd11's flow for production order issues with four differences. The
            // head also stores cMemo (MoCode and the detail's Define29 joined by '-') and
            // iMQuantity from the detail's Qty. The document number is regenerated until unused.
            // Lines carry no cDefine33. Any failure is rethrown instead of being turned into
            // failure rows.
            string WorkPoints = string.Empty;
            DataSet ds = null;
            VouchKey T1 = new VouchKey();
            int iDetailsCount = 0;
            int AutoID = 0;
            int FatherId = 0;
            string sql = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            LogInfo(Bills);
            // WorkPoints run in first-seen order, each in its own transaction. An exception stops
            // the whole call, but WorkPoints already committed stay committed.
            foreach (string WorkPoint in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = trans;
                    cmd.Connection = conn;
                    foreach (LANTAVIARdrecord11 info in Bills)
                    {
                        // WorkPoints is reset for every bill, including bills of other WorkPoints
                        // that are then skipped, so the IN list only ever holds the current bill's
                        // head ID.
                        WorkPoints = "";
                        if(WorkPoint==info.WorkPoint)
                        {
                            LANTAVIAUserInfo UserInfo = new LANTAVIAUserInfo();
                            UserInfo = DBHelper.GetPersonInfo(info.User, cmd);
                            iDetailsCount = info.details.Count();
                            string ERPDB = info.WorkPoint.Split('_')[1];
                            if (isArrange == "是")
                            {
                                if (!DBHelper.IsInventoryConsolidation(cmd, info.WorkPoint))
                                {
                                    throw new Exception("U8正在整理现存量，请稍后再试");
                                }
                            }
                            string[] CRN = CRNALL.Split('~');
                            string cRdName = CRN[0];
                            string cCardName = CRN[1];
                            string cVT_IDName = CRN[2];
                            int wh = 0;
                            if (wty != "")
                            {
                                string[] whname = wty.Split('~');
                                foreach (var whtype in whname.ToList())
                                {
                                    string[] sarr = whtype.Split('-');
                                    if (sarr[0] == info.DepCode)
                                    {
                                        wh = wh + 1;
                                        cRdName = sarr[1];
                                    }
                                }
                                if (wh == 0)
                                {
                                    foreach (var whtype in whname.ToList())
                                    {
                                        string[] sarr = whtype.Split('-');
                                        if (sarr[0] == "all")
                                        {
                                            cRdName = sarr[1];
                                        }
                                    }
                                }
                            }
                            string cCard = DBHelper.GetCardNumber(cCardName, cmd);
                            var cRDCode = DBHelper.GetRDCode(cRdName, cmd);
                            Dictionary<string, int> iIDs = DBHelper.GetAllCode(ERPDB, cVT_IDName, iDetailsCount.ToString(), info.WorkPoint, cmd);
                            int.TryParse(iIDs["iFatherId"].ToString(), out FatherId);
                            int.TryParse(iIDs["iChildId"].ToString(), out AutoID);
                            DateTime aa = System.DateTime.Now;
                            string RDCode = DBHelper.GetAllRDCode(cCard, aa.ToString(), "admin", cRDCode, info.WorkPoint, cmd);
                            // Asks GetAllRDCode for a new number as long as an rdrecord11 row
                            // already uses the current cCode. The loop exits only after a query
                            // finds no such row.
                            int a = 0;
                            while (a == 0)
                            {
                                string GetCode = "SELECT *  FROM dbo.rdrecord11 WHERE cCode='" + RDCode + "'";
                                DataTable rd11 = DBHelper.SQlReturnData(GetCode, cmd);

                                if (rd11 != null && rd11.Rows.Count > 0)
                                {
                                    RDCode = DBHelper.GetAllRDCode(cCard, aa.ToString(), "admin", cRDCode, info.WorkPoint, cmd);
                                }
                                else
                                {
                                    a++;
                                }
                            }
                            string VT_ID = DBHelper.GetDefaultTemplate(cCard, cmd);
                            //领用数量校验
                            if (isqty == "1")
                            {
                                foreach (var rdds in info.details)
                                {
                                    sql = @"SELECT isnull(b.fOutExcess,0) as fOutExcess,isnull(a.IssQty,0) as IssQty,a.Qty,a.ReplenishQty  FROM dbo.mom_moallocate a 
                                                      LEFT JOIN dbo.Inventory b ON a.InvCode=b.cInvCode
                                                      WHERE a.AllocateId=@AllocateId";
                                    DataTable sqldt = QueryTable(cmd, sql, Param("@AllocateId", rdds.SourceDetailID));
                                    if (sqldt != null && sqldt.Rows.Count > 0)
                                    {
                                        decimal fOutExcess = Convert.ToDecimal(sqldt.Rows[0]["fOutExcess"]);
                                        decimal IssQty = Convert.ToDecimal(sqldt.Rows[0]["IssQty"]);
                                        decimal Qty = Convert.ToDecimal(sqldt.Rows[0]["Qty"]);
                                        // Same limit rule as CreateRd11. For example, Qty 40 with
                                        // fOutExcess 0.05 gives MaxQty 42, and a line with both
                                        // mantissa flags set skips the check.
                                        decimal MaxQty = Qty + fOutExcess * Qty;
                                        decimal ReplenishQty = Convert.ToDecimal(sqldt.Rows[0]["ReplenishQty"]);
                                        DataTable invshdt = QueryTable(cmd, "SELECT * from Inventory where cInvCode=@cInvCode AND bKCCutMantissa =1 AND bCutMantissa=1", Param("@cInvCode", rdds.InvCode));
                                        if (invshdt == null || invshdt.Rows.Count <=0)
                                        {
                                            if (IssQty - ReplenishQty + rdds.Quantity > MaxQty)
                                            {
                                                throw new Exception("物料领取超过当前可领用最大数，AllocateId：" + rdds.SourceDetailID);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("工单行子件不存在！AllocateId：" + rdds.SourceDetailID);
                                    }
                                }
                            }
                            // cMemo joins MoCode and the first matched detail's Define29 with '-'.
                            // With SQL Server's default null handling, a NULL Define29 makes the
                            // whole cMemo NULL. iMQuantity takes that detail's Qty, where
                            // CreateRd11 writes NULL.
                            sql = @"INSERT INTO dbo.rdrecord11
                            ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cWhCode ,dDate ,cMemo,
                            cCode ,cRdCode ,cDepCode,cHandler ,bTransFlag ,cMaker ,
                            dVeriDate ,bpufirst ,biafirst ,VT_ID ,bIsSTQc 
                            ,cPsPcode ,cMPoCode ,iproorderid ,bFromPreYear ,
                            bIsLsQuery ,bIsComplement ,iDiscountTaxType ,ireturncount ,iverifystate ,
                            iswfcontrolled ,dnmaketime ,dnverifytime ,bredvouch ,iPrintCount,
                            iMQuantity)

                            SELECT top 1 @ID,0,'11','领料','生产订单',@cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),b.MoCode+'-'+a.Define29,
                            @cCode,@cRDcode,@cDepCode,@cHandler,0,@cMaker,
                            CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@VT_ID,0,
                            NULL,b.MoCode,a.MoId,0,
                            0,0,0,0,0,
                            0,@GETDATE,@GETDATE,0,0,
                            a.Qty 
                            FROM dbo.mom_orderdetail a
                            left JOIN dbo.mom_order b ON a.MoId=b.MoId 
                            left join mom_morder c on a.modid=c.modid
                            WHERE b.MoCode =@SourceCode";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@SourceCode", info.SourceCode));
                            cmd.Parameters.Add(new SqlParameter("@ID", FatherId));
                            cmd.Parameters.Add(new SqlParameter("@cWhCode", info.WHCode));
                            cmd.Parameters.Add(new SqlParameter("@cCode", RDCode));
                            cmd.Parameters.Add(new SqlParameter("@cDepCode", info.DepCode));
                            cmd.Parameters.Add(new SqlParameter("@cHandler", UserInfo.UserName));
                            cmd.Parameters.Add(new SqlParameter("@cMaker", UserInfo.UserName));
                            cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                            cmd.Parameters.Add(new SqlParameter("@cRDcode", cRDCode));
                            // Posting time is chosen exactly as in CreateRd11, including the
                            // next-month rollover when a same-month TimeREP has passed.
                            if (IsTimeREP == "1")
                            {
                                if (System.Convert.ToDateTime(TimeREP).Year == System.DateTime.Now.Year && System.Convert.ToDateTime(TimeREP).Month == System.DateTime.Now.Month)
                                {
                                    if (System.Convert.ToDateTime(TimeREP) < System.DateTime.Now)
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", System.Convert.ToDateTime(TimeREP).AddDays(1 - System.Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }
                                else
                                {
                                    if (System.Convert.ToDateTime(TimeREP) < System.DateTime.Now)
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", System.Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@GETDATE", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            cmd.CommandText = sql;
                            try
                            {
                                if (cmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成材料出库单表头失败，受影响行数<=0；");
                                    throw new Exception("生成材料出库单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception E)
                            {
                                log.Error("生成材料出库单表头失败" + sql, E);
                                throw new Exception("生成材料出库单表头失败" + sql, E);
                            }
                            int irowno = 0;
                            foreach (var rd in info.details)
                            {
                                irowno = irowno + 1;
                                //检验工单行是否关闭
                                sql = @"SELECT DISTINCT a.modid,isnull(CloseUser,'') as CloseUser from mom_orderdetail a 
                            inner join mom_order b on a.MoId=b.MoId 
                            INNER JOIN dbo.mom_moallocate c ON a.MoDId=c.MoDId
                            where c.AllocateId=@AllocateId ";
                                DataTable moallocate = QueryTable(cmd, sql, Param("@AllocateId", rd.SourceDetailID));
                                if (moallocate != null && moallocate.Rows.Count > 0)
                                {
                                    if (!string.IsNullOrEmpty(moallocate.Rows[0][1].ToString()))
                                    {
                                        throw new Exception("该工单行已关闭，无法领料！");
                                    }
                                }
                                DBHelper.ISCFREE(rd.cFree1, rd.cFree2, rd.cFree3, rd.cFree4, rd.cFree5, rd.cFree6, rd.cFree7, rd.cFree8, rd.cFree9, rd.cFree10, cmd);
                                if (DBHelper.bInvBatch(rd.InvCode, cmd))
                                {
                                    if (rd.BatchCode == "")
                                    {
                                        log.Error("该物料：" + rd.InvCode + "已启用批次，请重新填写！");
                                        throw new Exception("该物料：" + rd.InvCode + "已启用批次，请重新填写！");
                                    }
                                }
                                else
                                {
                                    if (rd.BatchCode != "")
                                    {
                                        log.Error("该物料：" + rd.InvCode + "未启用批次，请重新填写！");
                                        throw new Exception("该物料：" + rd.InvCode + "未启用批次，请重新填写！");
                                    }
                                }
                                // Same line insert as CreateRd11 except that cDefine33 is absent,
                                // so LogIds from the input are not stored.
                                sql = @"INSERT INTO dbo.rdrecords11
                                    ( AutoID ,ID ,cInvCode ,iQuantity ,cBatch ,iFlag ,iNum,
                                        cItemCode ,cName ,iNQuantity ,iMPoIds ,bLPUseFree ,
                                        iOriTrackID ,bCosting ,bVMIUsed ,cmocode ,invcode ,imoseq ,cbMemo,
                                        iopseq ,iExpiratDateCalcu ,iorderdid ,iordertype ,isotype ,iinvexchrate,cAssUnit,
                                        ipesodid ,ipesotype ,cpesocode ,ipesoseq ,irowno ,
                                        bcanreplace ,iposflag,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                            SELECT @AutoID,@ID,a.InvCode,@iQuantity,@cBatch,0,@iNum,
                                	@cItemCode,null,a.Qty,a.AllocateId,0,
                                	0,1,0,c.MoCode,b.InvCode,b.SortSeq,a.Remark,
                                	'0000',0,0,0,0,d.iChangRate,e.cCAComUnitCode,
                                 	a.AllocateId,'7',c.MoCode,b.SortSeq,@irowno,
                                    0,null,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
                            FROM dbo.mom_moallocate a
                            INNER JOIN dbo.mom_orderdetail b ON a.MoDId=b.MoDId
                            INNER JOIN dbo.mom_order c ON b.MoId=c.MoId
                             left join dbo.Inventory  e ON e.cInvCode = a.InvCode
                             LEFT JOIN dbo.ComputationUnit d ON e.cCAComUnitCode = d.cComunitCode
                            WHERE a.AllocateId=@SourceDetailID";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@SourceDetailID", rd.SourceDetailID));
                                cmd.Parameters.Add(new SqlParameter("@AutoID", AutoID));
                                cmd.Parameters.Add(new SqlParameter("@iQuantity", rd.Quantity));
                                if (rd.Amount == 0)
                                {
                                    cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@iNum", rd.Amount.ToString("0.00")));
                                }
                                cmd.Parameters.Add(new SqlParameter("@ID", FatherId));
                                cmd.Parameters.Add(new SqlParameter("@cCode", RDCode));
                                cmd.Parameters.Add(new SqlParameter("@cBatch", rd.BatchCode));
                                cmd.Parameters.Add(new SqlParameter("@cItemCode", rd.ProjectCode));
                                cmd.Parameters.Add(new SqlParameter("@irowno", irowno));
                                if (rd.cFree1 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree1", rd.cFree1));
                                }
                                if (rd.cFree2 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree2", rd.cFree2));
                                }
                                if (rd.cFree3 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree3", rd.cFree3));
                                }
                                if (rd.cFree4 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree4", rd.cFree4));
                                }
                                if (rd.cFree5 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree5", rd.cFree5));
                                }
                                if (rd.cFree6 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree6", rd.cFree6));
                                }
                                if (rd.cFree7 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree7", rd.cFree7));
                                }
                                if (rd.cFree8 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree8", rd.cFree8));
                                }
                                if (rd.cFree9 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree9", rd.cFree9));
                                }
                                if (rd.cFree10 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree10", rd.cFree10));
                                }
                                cmd.CommandText = sql;
                                try
                                {
                                    if (cmd.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("生成材料出库单表体失败，受影响行数<=0；");
                                        throw new Exception("生成材料出库单表体失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception E)
                                {
                                    log.Error("生成材料出库单表体失败" + sql, E);
                                    throw new Exception("生成材料出库单表体失败 " + sql, E);
                                }

                                sql = "update mom_moallocate set IssQty=isnull(IssQty,0)+" + rd.Quantity.ToString() + ",RequisitionIssQty=isnull(RequisitionIssQty,0)+(" + rd.Quantity.ToString() + @") 
                                    where AllocateId=@AllocateId ";
                                ExecuteNonQuery(cmd, sql, "回写工单子件已领数量失败！", Param("@AllocateId", rd.SourceDetailID));
                                //辅计量
                                sql = @"select isnull(Issqty,0)fOutQuantity,isnull(qty,0)iQuantity,ISNULL(AuxQty, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(AuxQty, 0)-ISNULL(NiNum, 0) SiNum from mom_moallocate a
                        LEFT JOIN (select sum(iNum) NiNum,ipesodid from rdrecords11 GROUP BY ipesodid) b on a.AllocateId=b.ipesodid
                        where  a.AllocateId=@AllocateId";
                                DataTable NumDataTable = QueryTable(cmd, sql, Param("@AllocateId", rd.SourceDetailID));
                                if (NumDataTable != null && NumDataTable.Rows.Count > 0)
                                {
                                    foreach (DataRow row in NumDataTable.Rows)
                                    {
                                        if (Convert.ToDecimal(row["fOutQuantity"].ToString()) == Convert.ToDecimal(row["iQuantity"].ToString())
                                            && Convert.ToDecimal(row["iNum"].ToString()) != 0
                                            && Convert.ToDecimal(row["SiNum"].ToString()) != 0)
                                        {
                                            // Same remainder top-up as CreateRd11, without the log
                                            // entry. It updates the current line by its
                                            // not-yet-decremented AutoID.
                                            sql = @"Update rdrecords11 set iNum=isnull(iNum,0)+(" + row["SiNum"].ToString() + ") where autoid='" + AutoID.ToString() + @"' ";
                                            rd.Amount = Convert.ToDecimal(rd.Amount.ToString("0.00")) + Convert.ToDecimal(row["SiNum"].ToString());
                                            DBHelper.CmdExecuteNonQuery(sql, cmd, "辅计量余数处理失败！");
                                        }
                                    }
                                }
                                // Stock is deducted per line only when the bill asks for it, with
                                // the same negated arguments as CreateRd11.
                                if (info.UpdateStock)
                                {
                                    T1.cBustypeUN = "领料";
                                    T1.cVouchTypeUN = "11";
                                    T1.TableName = "IA_ST_UnAccountVouch11";
                                    DBHelper.UpdateCurrentStockCCGC(cmd, rd.InvCode, info.WHCode, rd.BatchCode, -rd.Quantity, iscurrinum == "1" ? -rd.Amount : 0, rd.cFree1, rd.cFree2, rd.cFree3, rd.cFree4, rd.cFree5, rd.cFree6, rd.cFree7, rd.cFree8, rd.cFree9, rd.cFree10, "", T1, "", "", "", "", 0,
                                            0, 0, 0, 0, 0, 0, 0, FatherId, AutoID);
                                }
                                WorkPoints = WorkPoints + "'" + FatherId.ToString() + "',";
                                AutoID = AutoID - 1;
                            }
                            // This result query has no IsSuccess or Message columns, because this
                            // method reports failures only by exception.
                            sql = @"  
                            select DISTINCT a.ID as ID,a.ID as IDs,cMPoCode as SourceCode ,
                           cCode as IssueCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,d.cWhName WHCode,
                            cSource as SourceType,cMaker as CreateUser,dnmaketime as CreateDateTime,
                            cHandler as Checker,dnverifytime as CheckDateTime
                            from rdrecord11 a
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            WHERE a.ID in ({0})

                           select DISTINCT a.ID as IDs,b.AutoID as DetailID,irowno as Sequence,b.cInvCode as InvCode 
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

                          INNER JOIN dbo.mom_order g ON f.MoId=g.MoId WHERE a.ID in ({0})";
                            sql = string.Format(sql, WorkPoints.TrimEnd(','));
                            if (ds != null)
                            {
                                ds.Merge(DBHelper.SQlReturnDataSet(sql, cmd));
                            }
                            else
                            {
                                ds = DBHelper.SQlReturnDataSet(sql, cmd);
                            }
                        }
                    }
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // After rollback the message is rethrown without its stack trace, and the loop
                    // ends. WorkPoints processed earlier remain committed.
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
            return JSON.DataSetToJson(ds, "details", "IDs");
        }

        /// <summary>
        /// 创建材料出库单委外、领料申请单
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string MaterialAppVouchs(List<LANTAVIARdrecord11> Bills)
        {
            // Builds issue documents from material requisition applications (MaterialAppVouch
            // heads with MaterialAppVouchs lines). A SourceType of "委外领料申请单" produces an
            // outsourcing issue with write-back to OM_MOMaterials. Any other SourceType produces a
            // plain issue, with production allocation write-back only when IssueCode is non-empty.
            // Every line must also be covered by a CurrentStock row in the bill's warehouse.
            string sql = "";
            DataSet ds = null;
            string WorkPoints = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            int iDetailsCount = 0;
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            LogInfo(Bills);
            foreach (string WorkPoint in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = trans;
                    cmd.Connection = conn;

                    foreach (LANTAVIARdrecord11 info in Bills)
                    {
                        WorkPoints = "";
                        // Counted before the WorkPoint filter, so it is recomputed for every bill
                        // but only used for bills of the current WorkPoint.
                        iDetailsCount = info.details.Count();
                        if (WorkPoint == info.WorkPoint)
                        {
                            string ERPDB = info.WorkPoint.Split('_')[1];
                            if (isArrange == "是")
                            {
                                if (!DBHelper.IsInventoryConsolidation(cmd, info.WorkPoint))
                                {
                                    throw new Exception("U8正在整理现存量，请稍后再试");
                                }
                            }
                            // The application head must exist and have a non-empty cHandler,
                            // otherwise the method throws. If several heads share the cCode, only
                            // the first row returned is checked.
                            sql = "SELECT cHandler FROM dbo.MaterialAppVouch a WHERE a.cCode=@SourceCode";
                            DataTable checkers = QueryTable(cmd, sql, Param("@SourceCode", info.SourceCode));
                            if (checkers != null && checkers.Rows.Count > 0)
                            {
                                if (checkers.Rows[0]["cHandler"].ToString() == "")
                                {
                                    throw new Exception("领料申请单未审核，订单号：" + info.SourceCode);
                                }
                            }
                            else
                            {
                                // A missing application head aborts the WorkPoint before any line
                                // is looked at.
                                throw new Exception("领料申请单不存在！订单号：" + info.SourceCode);
                            }
                            // Every line is checked against its application line before the head
                            // row is inserted, so one failing line stops the bill without writing
                            // anything.
                            foreach (var rdds in info.details)
                            {
                                sql = @"SELECT isnull(fOutQuantity,0) as fOutQuantity,iQuantity FROM dbo.MaterialAppVouchs WHERE AutoID=@SourceDetailID";
                                DataTable sqldt = QueryTable(cmd, sql, Param("@SourceDetailID", rdds.SourceDetailID));
                                if (sqldt != null && sqldt.Rows.Count > 0)
                                {
                                    decimal fOutQuantity = Convert.ToDecimal(sqldt.Rows[0]["fOutQuantity"]);
                                    decimal iQuantity = Convert.ToDecimal(sqldt.Rows[0]["iQuantity"]);
                                    // Example: an applied iQuantity of 50 with 45 already issued
                                    // and a request of 6 gives 51, which exceeds 50 and throws. A
                                    // request of exactly 5 passes.
                                    if (fOutQuantity + rdds.Quantity > iQuantity)
                                    {
                                        throw new Exception("物料领取超过当前可领用最大数，订单号：" + info.SourceCode + ",行号：" + rdds.Sequence + " ");
                                    }
                                }
                                else
                                {
                                    throw new Exception("领料申请单不存在！订单号：" + info.SourceCode);
                                }
                            }
                            LANTAVIAUserInfo UserInfo = new LANTAVIAUserInfo();
                            UserInfo = DBHelper.GetPersonInfo(info.User, cmd);
                            // Split of CRNALL1: part 0 feeds the plain-issue cRdCode, part 1 the
                            // outsourcing cRdCode, part 2 the card and part 3 the ID request.
                            string[] CRN = CRNALL1.Split('~');
                            string cRdName = CRN[0];
                            string cRdName1 = CRN[1];
                            string cCardName = CRN[2];
                            string cVT_IDName = CRN[3];
                            string cCard = DBHelper.GetCardNumber(cCardName, cmd);
                            // Reserves one head ID and a block of line IDs. AutoID then counts
                            // down per line, as in CreateRd11.
                            Dictionary<string, int> iIDs = DBHelper.GetAllCode(ERPDB, cVT_IDName, iDetailsCount.ToString(), info.WorkPoint, cmd);
                            int FatherId, AutoID;
                            int.TryParse(iIDs["iFatherId"].ToString(), out FatherId);
                            int.TryParse(iIDs["iChildId"].ToString(), out AutoID);
                            DateTime aa = System.DateTime.Now;
                            var cRDCode = DBHelper.GetRDCode(cRdName, cmd);
                            string RDCode = DBHelper.GetAllRDCode(cCard, aa.ToString(), "admin", cRDCode, info.WorkPoint, cmd);
                            // Regenerates the document number until no rdrecord11 row uses it, as
                            // in CreateRd11DX.
                            int a = 0;
                            while (a == 0)
                            {
                                string GetCode = "SELECT *  FROM dbo.rdrecord11 WHERE cCode='" + RDCode + "'";
                                DataTable rd11 = DBHelper.SQlReturnData(GetCode, cmd);

                                if (rd11 != null && rd11.Rows.Count > 0)
                                {
                                    RDCode = DBHelper.GetAllRDCode(cCard, aa.ToString(), "admin", cRDCode, info.WorkPoint, cmd);
                                }
                                else
                                {
                                    a++;
                                }
                            }
                            string VT_ID = DBHelper.GetDefaultTemplate(cCard, cmd);
                            VouchKey T1 = new VouchKey();
                            string YWType = "";
                            // Exact text comparison on SourceType chooses the outsourcing path.
                            // Any other value, including an empty one, takes the plain-issue path.
                            if (info.SourceType == "委外领料申请单")
                            {
                                YWType = "委外发料";
                                // Outsourcing uses cRdName1 for its cRdCode, or GetllRDCode's
                                // result when moty is "1". This value is bound as @cRdCode in the
                                // head insert.
                                var cRdCode = DBHelper.GetRDCode(cRdName1, cmd);
                                if (moty == "1")
                                {
                                    cRdCode = DBHelper.GetllRDCode(info.SourceCode, cmd);
                                }
                                //cSource固定为领料申请单 业务类型为委外领料
                                sql = @"INSERT INTO dbo.rdrecord11
                                    ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cBusCode ,cWhCode ,
                                      dDate ,cCode ,cRdCode ,cDepCode ,cPersonCode ,cHandler ,cMemo ,
                                      bTransFlag ,cMaker ,cDefine1 ,cDefine2 ,cDefine3 ,cDefine4 ,
                                      cDefine5 ,cDefine6 ,cDefine7 ,cDefine8 ,cDefine9 ,cDefine10 ,
                                      dVeriDate ,bpufirst ,biafirst ,VT_ID ,bIsSTQc ,cDefine11 ,
                                      cDefine12 ,cDefine13 ,cDefine14 ,cDefine15 ,cDefine16 ,
                                      bOMFirst ,bFromPreYear ,bIsComplement ,iDiscountTaxType ,
                                      ireturncount ,iverifystate ,iswfcontrolled ,cModifyPerson ,
                                      dnmaketime ,dnverifytime ,bredvouch ,bmotran ,bHYVouch ,iPrintCount ,cvencode
                                    )
                            SELECT @ID,0,'11','" + YWType + @"','领料申请单',a.cCode,@cWhCode,
                            		CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,a.cDepCode,a.cPersonCode,@cHandler,a.cMemo,
                            		0,@cMaker,a.cDefine1,cdefine2,a.cDefine3,a.cDefine4,
                            		a.cDefine5,a.cDefine6,a.cDefine7,a.cDefine8,a.cDefine9,a.cDefine10,
                            		CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@VT_ID,0,a.cDefine11,
                            		a.cDefine12,a.cDefine13,a.cDefine14,a.cDefine15,a.cDefine16,
                            		0,0,0,0,
                            		0,0,0,'',
                            		@GETDATE,@GETDATE,0,0,0,0,cvencode
                            FROM dbo.MaterialAppVouch a WHERE a.cCode=@SourceCode";
                                // The head copies department, person, memo, cDefine1 to cDefine16
                                // and cvencode from the application head, and stores the
                                // application's cCode as cBusCode. The posted warehouse and the
                                // resolved user are written on top. Zero rows inserted means no
                                // application with that code.
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@SourceCode", info.SourceCode));
                                cmd.Parameters.Add(new SqlParameter("@ID", FatherId));
                                cmd.Parameters.Add(new SqlParameter("@cWhCode", info.WHCode));
                                cmd.Parameters.Add(new SqlParameter("@cDepCode", info.DepCode));
                                cmd.Parameters.Add(new SqlParameter("@cCode", RDCode));
                                cmd.Parameters.Add(new SqlParameter("@cHandler", UserInfo.UserName));
                                cmd.Parameters.Add(new SqlParameter("@cMaker", UserInfo.UserName));
                                cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                                cmd.Parameters.Add(new SqlParameter("@cRdCode", cRdCode));
                                // Same posting-time rule as CreateRd11, chosen before the single
                                // head insert that follows the branch.
                                if (IsTimeREP == "1")
                                {
                                    if (System.Convert.ToDateTime(TimeREP).Year == System.DateTime.Now.Year && System.Convert.ToDateTime(TimeREP).Month == System.DateTime.Now.Month)
                                    {
                                        if (System.Convert.ToDateTime(TimeREP) < System.DateTime.Now)
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@GETDATE", System.Convert.ToDateTime(TimeREP).AddDays(1 - System.Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@GETDATE", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                        }
                                    }
                                    else
                                    {
                                        if (System.Convert.ToDateTime(TimeREP) < System.DateTime.Now)
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@GETDATE", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@GETDATE", System.Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                        }
                                    }
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                                cmd.CommandText = sql;
                            }
                            else
                            {
                                // Plain path: cBusType is "领料" rather than the outsourcing text.
                                // Write-back to production allocations happens only when IssueCode
                                // is non-empty.
                                YWType = "领料";
                                var cRdCode = DBHelper.GetRDCode(cRdName, cmd);
                                if (moty == "1")
                                {
                                    cRdCode = DBHelper.GetllRDCode(info.SourceCode, cmd);
                                }
                                //工单转领料
                                if (info.IssueCode != "")
                                {
                                    sql = @"select distinct a.MDeptCode,b.MoCode,a.SortSeq from dbo.mom_orderdetail a left join mom_order b on a.MOID=b.MOID 
                            where  MoCode=@MoCode and a.MDeptCode=@MDeptCode";
                                    // Throws when order IssueCode has no detail line whose
                                    // MDeptCode equals the bill's DepCode.
                                    DataTable orderdetail = QueryTable(cmd, sql, Param("@MoCode", info.IssueCode), Param("@MDeptCode", info.DepCode));
                                    if (orderdetail == null || orderdetail.Rows.Count <= 0)
                                    {
                                        throw new Exception("传入部门与源头部门不一致！订单号：" + info.IssueCode + "，部门：" + info.DepCode);
                                    }
                                }
                                // Unlike the outsourcing head, this head takes cRdCode from the
                                // application row itself. The rest of the copied columns are the
                                // same.
                                sql = @"INSERT INTO dbo.rdrecord11
                                    ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cBusCode ,cWhCode ,
                                      dDate ,cCode ,cRdCode ,cDepCode ,cPersonCode ,cHandler ,cMemo ,
                                      bTransFlag ,cMaker ,cDefine1 ,cDefine2 ,cDefine3 ,cDefine4 ,
                                      cDefine5 ,cDefine6 ,cDefine7 ,cDefine8 ,cDefine9 ,cDefine10 ,
                                      dVeriDate ,bpufirst ,biafirst ,VT_ID ,bIsSTQc ,cDefine11 ,
                                      cDefine12 ,cDefine13 ,cDefine14 ,cDefine15 ,cDefine16 ,
                                      bOMFirst ,bFromPreYear ,bIsComplement ,iDiscountTaxType ,
                                      ireturncount ,iverifystate ,iswfcontrolled ,cModifyPerson ,
                                      dnmaketime ,dnverifytime ,bredvouch ,bmotran ,bHYVouch ,iPrintCount ,cvencode
                                    )
                            SELECT @ID,0,'11','" + YWType + @"','领料申请单',a.cCode,@cWhCode,
                            		CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,a.cRdCode,a.cDepCode,a.cPersonCode,@cHandler,a.cMemo,
                            		0,@cMaker,a.cDefine1,cdefine2,a.cDefine3,a.cDefine4,
                            		a.cDefine5,a.cDefine6,a.cDefine7,a.cDefine8,a.cDefine9,a.cDefine10,
                            		CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@VT_ID,0,a.cDefine11,
                            		a.cDefine12,a.cDefine13,a.cDefine14,a.cDefine15,a.cDefine16,
                            		0,0,0,0,
                            		0,0,0,'',
                            		@GETDATE,@GETDATE,0,0,0,0,cvencode
                            FROM dbo.MaterialAppVouch a WHERE a.cCode=@SourceCode";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@SourceCode", info.SourceCode));
                                cmd.Parameters.Add(new SqlParameter("@ID", FatherId));
                                cmd.Parameters.Add(new SqlParameter("@cWhCode", info.WHCode));
                                cmd.Parameters.Add(new SqlParameter("@cDepCode", info.DepCode));
                                cmd.Parameters.Add(new SqlParameter("@cCode", RDCode));
                                cmd.Parameters.Add(new SqlParameter("@cHandler", UserInfo.UserName));
                                cmd.Parameters.Add(new SqlParameter("@cMaker", UserInfo.UserName));
                                cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                                if (IsTimeREP == "1")
                                {
                                    if (System.Convert.ToDateTime(TimeREP).Year == System.DateTime.Now.Year && System.Convert.ToDateTime(TimeREP).Month == System.DateTime.Now.Month)
                                    {
                                        if (System.Convert.ToDateTime(TimeREP) < System.DateTime.Now)
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@GETDATE", System.Convert.ToDateTime(TimeREP).AddDays(1 - System.Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@GETDATE", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                        }
                                    }
                                    else
                                    {
                                        if (System.Convert.ToDateTime(TimeREP) < System.DateTime.Now)
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@GETDATE", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@GETDATE", System.Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                        }
                                    }
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                                cmd.CommandText = sql;
                            }
                            try
                            {
                                if (cmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成材料出库单表头失败，受影响行数<=0；");
                                    throw new Exception("生成材料出库单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception E)
                            {
                                log.Error("生成材料出库单表头失败！SQL：\r\n" + sql, E);
                                throw new Exception("生成材料出库单表头失败！SQL：\r\n" + sql, E);
                            }
                            int irowno = 0;
                            foreach (var rds in info.details)
                            {
                                // Checks the application line's closer before anything is written
                                // for this line.
                                sql = @"SELECT isnull(cBCloser,'') as CloseUser from  dbo.MaterialAppVouchs 
                            where AutoID=@SourceDetailID ";
                                DataTable moallocate = QueryTable(cmd, sql, Param("@SourceDetailID", rds.SourceDetailID));
                                if (moallocate != null && moallocate.Rows.Count > 0)
                                {
                                    // Column 0 is cBCloser, which ISNULL turns into '' when it is
                                    // NULL. Any name there means the application line is closed.
                                    // When no row is found, the check passes and the stock lookup
                                    // and insert decide the outcome.
                                    if (!string.IsNullOrEmpty(moallocate.Rows[0][0].ToString()))
                                    {
                                        throw new Exception("该领料行已关闭，无法领料！");
                                    }
                                }
                                DBHelper.ISCFREE(rds.cFree1, rds.cFree2, rds.cFree3, rds.cFree4, rds.cFree5, rds.cFree6, rds.cFree7, rds.cFree8, rds.cFree9, rds.cFree10, cmd);
                                irowno++;
                                // Looks for a CurrentStock row matching the item, batch, all ten
                                // free values and the bill's warehouse. Param turns null inputs
                                // into '', so a null free value only matches stock rows holding an
                                // empty string, not NULL.
                                sql = @"SELECT cBatch,iQuantity from CurrentStock WHERE cInvCode=@cInvCode AND cBatch=@cBatch AND cFree1=@cFree1 AND cFree2=@cFree2 AND cFree3=@cFree3 AND cFree4=@cFree4 AND cFree5=@cFree5 AND cFree6=@cFree6 AND cFree7=@cFree7 AND cFree8=@cFree8 AND cFree9=@cFree9 AND cFree10=@cFree10 and cWhCode=@cWhCode";
                                DataTable Kc = QueryTable(cmd, sql, Param("@cInvCode", rds.InvCode), Param("@cBatch", rds.BatchCode),
                                    Param("@cFree1", rds.cFree1), Param("@cFree2", rds.cFree2), Param("@cFree3", rds.cFree3), Param("@cFree4", rds.cFree4), Param("@cFree5", rds.cFree5),
                                    Param("@cFree6", rds.cFree6), Param("@cFree7", rds.cFree7), Param("@cFree8", rds.cFree8), Param("@cFree9", rds.cFree9), Param("@cFree10", rds.cFree10),
                                    Param("@cWhCode", info.WHCode));
                                if (Kc != null && Kc.Rows.Count > 0)
                                {
                                    // Only the first matching stock row is compared. Stock of 8
                                    // with a request of 10 throws, while stock of exactly 10
                                    // passes.
                                    if (Convert.ToDecimal(Kc.Rows[0]["iQuantity"].ToString()) < rds.Quantity)
                                    {
                                        throw new Exception("物料条码的数量大于U8现存量物料数量,物料:" + rds.InvCode);
                                    }
                                    // Copies the application line's defines, project fields, order
                                    // links (iMPoIds, cmocode, comcode, imoseq, iOMoDID, iOMoMID)
                                    // and memo. iMaIDs is set to the application line's AutoID,
                                    // which links this line to its source for the remainder sum
                                    // and the result query.
                                    sql = @"INSERT INTO dbo.rdrecords11
                                        ( AutoID ,ID ,cInvCode ,iQuantity ,iFlag ,cDefine22 ,iNum,iMPoIds,cmocode,comcode,imoseq,iOMoDID,iOMoMID,
                                          cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,
                                          cItem_class ,cItemCode ,cName ,cItemCName ,iNQuantity ,
                                          cDefine28 ,cDefine29 ,cDefine30 ,cDefine31 ,cDefine32 ,
                                          cDefine33 ,cDefine34 ,cDefine35 ,cDefine36 ,cDefine37 ,
                                          bLPUseFree ,iOriTrackID ,bCosting ,bVMIUsed ,iMaIDs ,
                                          iExpiratDateCalcu ,iordertype ,isotype ,ipesotype ,irowno,cbMemo,invcode,
                                          cBatch,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                                SELECT @AutoID,@ID,@cInvCode,@iQuantity,0,a.cDefine22,@iNum,iMPoIds,cmocode,comcode,imoseq,iOMoDID,iOMoMID,
                                		a.cDefine23,a.cDefine24,a.cDefine25,a.cDefine26,a.cDefine27,
                                		a.cItem_class,@cItemCode,a.cName,a.cItemCName,a.iQuantity,
                                		a.cDefine28,a.cDefine29,a.cDefine30,a.cDefine31,a.cDefine32,
                                		a.cDefine33,a.cDefine34,a.cDefine35,a.cDefine36,a.cDefine37,
                                		0,0,1,0,a.AutoID,
                                		0,0,0,0,@irowno,a.cbMemo,a.invcode,
                                        @cBatch,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
                                FROM dbo.MaterialAppVouchs a WHERE a.AutoID=@SourceDetailID";
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@SourceDetailID", rds.SourceDetailID));
                                    cmd.Parameters.Add(new SqlParameter("@ID", FatherId));
                                    cmd.Parameters.Add(new SqlParameter("@AutoID", AutoID));
                                    cmd.Parameters.Add(new SqlParameter("@cInvCode", rds.InvCode));
                                    cmd.Parameters.Add(new SqlParameter("@iQuantity", rds.Quantity));
                                    if (rds.Amount == 0)
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@iNum", rds.Amount.ToString("0.00")));
                                    }
                                    cmd.Parameters.Add(new SqlParameter("@irowno", irowno));
                                    cmd.Parameters.Add(new SqlParameter("@cBatch", rds.BatchCode));
                                    cmd.Parameters.Add(new SqlParameter("@cItemCode", rds.ProjectCode));
                                    if (rds.cFree1 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", rds.cFree1));
                                    }
                                    if (rds.cFree2 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", rds.cFree2));
                                    }
                                    if (rds.cFree3 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", rds.cFree3));
                                    }
                                    if (rds.cFree4 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", rds.cFree4));
                                    }
                                    if (rds.cFree5 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", rds.cFree5));
                                    }
                                    if (rds.cFree6 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", rds.cFree6));
                                    }
                                    if (rds.cFree7 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", rds.cFree7));
                                    }
                                    if (rds.cFree8 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", rds.cFree8));
                                    }
                                    if (rds.cFree9 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", rds.cFree9));
                                    }
                                    if (rds.cFree10 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", rds.cFree10));
                                    }
                                    cmd.CommandText = sql;
                                    try
                                    {
                                        if (cmd.ExecuteNonQuery() <= 0)
                                        {
                                            log.Error("生成材料出库单表体失败，受影响行数<=0；");
                                            throw new Exception("生成材料出库单表体失败，受影响行数<=0；");
                                        }
                                    }
                                    catch (Exception E)
                                    {
                                        log.Error("生成材料出库单表体失败！SQL：\r\n" + sql, E);
                                        throw new Exception("生成材料出库单表体失败！SQL：\r\n" + sql, E);
                                    }

                                    //委外领料
                                    if (info.SourceType == "委外领料申请单")
                                    {
                                        // Outsourcing write-back in one batch. It raises iSendQTY
                                        // and fsendapplyqty on the OM_MOMaterials row that the
                                        // application line names through iOMoMID, then raises the
                                        // application line's fOutQuantity.
                                        sql = @"
update OM_MOMaterials set iSendQTY=isnull(iSendQTY,0)+(" + rds.Quantity.ToString() + "),fsendapplyqty=isnull(fsendapplyqty,0)+(" + rds.Quantity.ToString() + @") where MOMaterialsID=(select iOMoMID from  MaterialAppVouchs where AutoID=@SourceDetailID) 
    UPDATE dbo.MaterialAppVouchs SET fOutQuantity=ISNULL(fOutQuantity,0)+(" + rds.Quantity.ToString() + ") WHERE AutoID=@SourceDetailID";
                                        ExecuteNonQuery(cmd, sql, "回写领料申请单已领数量失败！", Param("@SourceDetailID", rds.SourceDetailID));
                                    }
                                    //工单转领料
                                    else if (info.IssueCode != "")
                                    {
                                        // Order write-back in one batch. It raises IssQty and
                                        // RequisitionIssQty on the allocation the application line
                                        // names through iMPoIds, then raises fOutQuantity.
                                        sql = @"
update mom_moallocate set IssQty=isnull(IssQty,0)+(" + rds.Quantity.ToString() + "),RequisitionIssQty=isnull(RequisitionIssQty,0)+(" + rds.Quantity.ToString() + @") where AllocateId=(select iMPoIds from  MaterialAppVouchs where AutoID=@SourceDetailID) 
    UPDATE dbo.MaterialAppVouchs SET fOutQuantity=ISNULL(fOutQuantity,0)+(" + rds.Quantity.ToString() + ") WHERE AutoID=@SourceDetailID";
                                        ExecuteNonQuery(cmd, sql, "回写领料申请单已领数量失败！", Param("@SourceDetailID", rds.SourceDetailID));
                                    }
                                    else
                                    {
                                        // When there is neither an outsourcing source nor an order
                                        // code, only the application line's fOutQuantity is
                                        // raised.
                                        sql = @"
   UPDATE dbo.MaterialAppVouchs SET fOutQuantity=ISNULL(fOutQuantity,0)+(" + rds.Quantity.ToString() + ") WHERE AutoID=@SourceDetailID";
                                        ExecuteNonQuery(cmd, sql, "回写领料申请单已领数量失败！", Param("@SourceDetailID", rds.SourceDetailID));
                                    }
                                    //辅计量
                                    sql = @"select isnull(fOutQuantity,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from MaterialAppVouchs a
                        LEFT JOIN (select sum(iNum) NiNum,iMaIDs from rdrecords11 GROUP BY iMaIDs) b on a.AutoID=b.iMaIDs
                        where  a.AutoID=@SourceDetailID";
                                    // Sums iNum over every issue line linked to this application
                                    // line through iMaIDs, including the line just inserted. SiNum
                                    // is the application line's iNum minus that sum.
                                    DataTable NumDataTable = QueryTable(cmd, sql, Param("@SourceDetailID", rds.SourceDetailID));
                                    if (NumDataTable != null && NumDataTable.Rows.Count > 0)
                                    {
                                        foreach (DataRow row in NumDataTable.Rows)
                                        {
                                            // Same remainder rule as CreateRd11, judged on the
                                            // application line. Once fOutQuantity equals
                                            // iQuantity, a non-zero gap is added to the current
                                            // line's iNum and to the in-memory Amount.
                                            if (Convert.ToDecimal(row["fOutQuantity"].ToString()) == Convert.ToDecimal(row["iQuantity"].ToString())
                                                && Convert.ToDecimal(row["iNum"].ToString()) != 0
                                                && Convert.ToDecimal(row["SiNum"].ToString()) != 0)
                                            {
                                                sql = @"Update rdrecords11 set iNum=isnull(iNum,0)+(" + row["SiNum"].ToString() + ") where autoid='" + AutoID.ToString() + @"' ";
                                                rds.Amount = Convert.ToDecimal(rds.Amount.ToString("0.00")) + Convert.ToDecimal(row["SiNum"].ToString());
                                                DBHelper.CmdExecuteNonQuery(sql, cmd, "辅计量余数处理失败！");
                                            }
                                        }
                                    }
                                    // Stock is deducted per line only when requested, after the
                                    // Amount has been adjusted above.
                                    if (info.UpdateStock)
                                    {
                                        T1.cBustypeUN = "领料";
                                        T1.cVouchTypeUN = "11";
                                        T1.TableName = "IA_ST_UnAccountVouch11";
                                        DBHelper.UpdateCurrentStockCCGC(cmd, rds.InvCode, info.WHCode, rds.BatchCode, -rds.Quantity, iscurrinum == "1" ? -rds.Amount : 0, rds.cFree1, rds.cFree2, rds.cFree3, rds.cFree4, rds.cFree5, rds.cFree6, rds.cFree7, rds.cFree8, rds.cFree9, rds.cFree10, "", T1, "", "", "", "", 0,
                                            0, 0, 0, 0, 0, 0, 0, FatherId, AutoID);
                                    }
                                }
                                else
                                {
                                    // A line with no matching stock row aborts the WorkPoint.
                                    throw new Exception("物料:" + rds.InvCode + "在现存量表中不存在!");
                                }
                                // Assigned rather than appended. Every line of a bill has the same
                                // FatherId, so the list still holds that single head ID.
                                WorkPoints = "'" + FatherId.ToString() + "',";
                                AutoID = AutoID - 1;
                            }
                            // Reports the application line via iMaIDs as SourceDetailID and has no
                            // order joins, so every line of the new document is returned. The
                            // warehouse name is aliased WHName here.
                            sql = @"  
                            select DISTINCT a.ID as ID,a.ID as IDs,cMPoCode as SourceCode ,
                           cCode as IssueCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,d.cWhName WHName,
                            cSource as SourceType,cMaker as CreateUser,dnmaketime as CreateDateTime,
                            cHandler as Checker,dnverifytime as CheckDateTime
                            from rdrecord11 a
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            WHERE a.ID in ({0})

                           select DISTINCT a.ID as IDs,b.AutoID as DetailID,irowno as Sequence,b.cInvCode as InvCode 
                           ,iQuantity as Quantity,b.iMaIDs as SourceDetailID,iNum as Amount,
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
                             WHERE a.ID in ({0})";
                            sql = string.Format(sql, WorkPoints.TrimEnd(','));
                            if (ds != null)
                            {
                                ds.Merge(DBHelper.SQlReturnDataSet(sql, cmd));
                            }
                            else
                            {
                                ds = DBHelper.SQlReturnDataSet(sql, cmd);
                            }
                        }
                    }
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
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
            // Returns the merged head and line tables as JSON linked by IDs. Any failure has
            // already been rethrown.
            return JSON.DataSetToJson(ds, "details", "IDs");
        }

        /// <summary>
        /// 创建子件补料出库
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string MOReplenishment(List<LANTAVIARdrecord11> Bills)
        {
            // Builds issue documents from replenishment applications (mom_replenishapply heads
            // with mom_replenishapplydtl lines). Each line raises both IssQty and ReplenishQty on
            // the allocation it replenishes and raises CmplQty on its application line. Like
            // MaterialAppVouchs, every line must be covered by a CurrentStock row.
            string sql = "";
            DataSet ds = null;
            string WorkPoints = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            int iDetailsCount = 0;
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            LogInfo(Bills);
            foreach (string WorkPoint in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = trans;
                    cmd.Connection = conn;

                    foreach (LANTAVIARdrecord11 info in Bills)
                    {
                        WorkPoints = "";
                        iDetailsCount = info.details.Count();
                        if (WorkPoint == info.WorkPoint)
                        {
                            string ERPDB = info.WorkPoint.Split('_')[1];
                            if (isArrange == "是")
                            {
                                if (!DBHelper.IsInventoryConsolidation(cmd, info.WorkPoint))
                                {
                                    throw new Exception("U8正在整理现存量，请稍后再试");
                                }
                            }
                            // All lines are checked against their application lines before the
                            // head row is inserted.
                            foreach (var rdds in info.details)
                            {
                                sql = @"SELECT isnull(CmplQty,0) as fOutQuantity,ApplyQty iQuantity FROM dbo.mom_replenishapplydtl WHERE ApplydId=@ApplydId";
                                DataTable sqldt = QueryTable(cmd, sql, Param("@ApplydId", rdds.SourceDetailID));
                                if (sqldt != null && sqldt.Rows.Count > 0)
                                {
                                    decimal fOutQuantity = Convert.ToDecimal(sqldt.Rows[0]["fOutQuantity"]);
                                    decimal iQuantity = Convert.ToDecimal(sqldt.Rows[0]["iQuantity"]);
                                    // Example: ApplyQty 10, CmplQty 8 and a request of 3 give 11,
                                    // which exceeds 10, so the method throws before any write.
                                    if (fOutQuantity + rdds.Quantity > iQuantity)
                                    {
                                        throw new Exception("物料领取超过当前可补料最大数，订单号：" + info.SourceCode + ",行号：" + rdds.Sequence + " ");
                                    }
                                }
                                else
                                {
                                    throw new Exception("补料申请单不存在！订单号：" + info.SourceCode);
                                }
                            }
                            LANTAVIAUserInfo UserInfo = new LANTAVIAUserInfo();
                            UserInfo = DBHelper.GetPersonInfo(info.User, cmd);
                            // Reads the same CRNALL1 setting as MaterialAppVouchs, but takes part
                            // 0 as cRdName1, ignores part 1, and uses parts 2 and 3 for the card
                            // and the ID request.
                            string[] CRN = CRNALL1.Split('~');
                            string cRdName1 = CRN[0];
                            string cCardName = CRN[2];
                            string cVT_IDName = CRN[3];
                            string cCard = DBHelper.GetCardNumber(cCardName, cmd);
                            Dictionary<string, int> iIDs = DBHelper.GetAllCode(ERPDB, cVT_IDName, iDetailsCount.ToString(), info.WorkPoint, cmd);
                            int FatherId, AutoID;
                            int.TryParse(iIDs["iFatherId"].ToString(), out FatherId);
                            int.TryParse(iIDs["iChildId"].ToString(), out AutoID);
                            DateTime aa = System.DateTime.Now;

                            //子件补料类型默认为领料
                            string cRdCode = DBHelper.GetRDCode(cRdName1, cmd);
                            string RDCode = DBHelper.GetAllRDCode(cCard, aa.ToString(), "admin", cRdCode, info.WorkPoint, cmd);
                            string VT_ID = DBHelper.GetDefaultTemplate(cCard, cmd);
                            VouchKey T1 = new VouchKey();
                            string YWType = "";
                            YWType = "领料";
                            cRdCode = DBHelper.GetRDCode(cRdName1, cmd);
                            sql = "select distinct a.MDeptCode,b.MoCode,a.SortSeq from dbo.mom_orderdetail a left join mom_order b on a.MOID=b.MOID " +
                                "where  MoCode=@MoCode and a.MDeptCode=@MDeptCode";
                            // This department check always runs. A blank IssueCode matches no
                            // order and throws, so every replenishment bill must name its order
                            // and the order's department.
                            DataTable orderdetail = QueryTable(cmd, sql, Param("@MoCode", info.IssueCode), Param("@MDeptCode", info.DepCode));
                            if (orderdetail == null || orderdetail.Rows.Count <= 0)
                            {
                                throw new Exception("传入部门与源头部门不一致！订单号：" + info.SourceCode + "，部门：" + info.DepCode);
                            }
                            // The head comes from mom_replenishapply: cBusCode is its DocCode and
                            // Define1 to Define16 are copied. The flags 0,0,1,0 set bIsComplement
                            // to 1, which the other create methods leave at 0. cPersonCode, cMemo
                            // and cvencode are NULL.
                            sql = @"INSERT INTO dbo.rdrecord11
                                    ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cBusCode ,cWhCode ,
                                      dDate ,cCode ,cRdCode ,cDepCode ,cPersonCode ,cHandler ,cMemo ,
                                      bTransFlag ,cMaker ,cDefine1 ,cDefine2 ,cDefine3 ,cDefine4 ,
                                      cDefine5 ,cDefine6 ,cDefine7 ,cDefine8 ,cDefine9 ,cDefine10 ,
                                      dVeriDate ,bpufirst ,biafirst ,VT_ID ,bIsSTQc ,cDefine11 ,
                                      cDefine12 ,cDefine13 ,cDefine14 ,cDefine15 ,cDefine16 ,
                                      bOMFirst ,bFromPreYear ,bIsComplement ,iDiscountTaxType ,
                                      ireturncount ,iverifystate ,iswfcontrolled ,cModifyPerson ,
                                      dnmaketime ,dnverifytime ,bredvouch ,bmotran ,bHYVouch ,iPrintCount ,cvencode
                                    )
                            SELECT @ID,0,'11','" + YWType + @"','子件补料申请单',a.DocCode,@cWhCode,
                            		CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,@cDepCode,null,@cHandler,null,
                            		0,@cMaker,a.Define1,a.define2,a.Define3,a.Define4,
                            		a.Define5,a.Define6,a.Define7,a.Define8,a.Define9,a.Define10,
                            		CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@VT_ID,0,a.Define11,
                            		a.Define12,a.Define13,a.Define14,a.Define15,a.Define16,
                            		0,0,1,0,
                            		0,0,0,'',
                            		@GETDATE,@GETDATE,0,0,0,0,null
                            FROM dbo.mom_replenishapply a WHERE a.DocCode=@SourceCode";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@SourceCode", info.SourceCode));
                            cmd.Parameters.Add(new SqlParameter("@ID", FatherId));
                            cmd.Parameters.Add(new SqlParameter("@cWhCode", info.WHCode));
                            cmd.Parameters.Add(new SqlParameter("@cDepCode", info.DepCode));
                            cmd.Parameters.Add(new SqlParameter("@cCode", RDCode));
                            cmd.Parameters.Add(new SqlParameter("@cHandler", UserInfo.UserName));
                            cmd.Parameters.Add(new SqlParameter("@cMaker", UserInfo.UserName));
                            cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                            cmd.Parameters.Add(new SqlParameter("@cRdCode", cRdCode));
                            if (IsTimeREP == "1")
                            {
                                if (System.Convert.ToDateTime(TimeREP).Year == System.DateTime.Now.Year && System.Convert.ToDateTime(TimeREP).Month == System.DateTime.Now.Month)
                                {
                                    if (System.Convert.ToDateTime(TimeREP) < System.DateTime.Now)
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", System.Convert.ToDateTime(TimeREP).AddDays(1 - System.Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }
                                else
                                {
                                    if (System.Convert.ToDateTime(TimeREP) < System.DateTime.Now)
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", System.Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@GETDATE", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            cmd.CommandText = sql;
                            try
                            {
                                if (cmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成材料出库单表头失败，受影响行数<=0；");
                                    throw new Exception("生成材料出库单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception E)
                            {
                                log.Error("生成材料出库单表头失败！SQL：\r\n" + sql, E);
                                throw new Exception("生成材料出库单表头失败！SQL：\r\n" + sql, E);
                            }
                            int irowno = 0;
                            foreach (var rds in info.details)
                            {
                                DBHelper.ISCFREE(rds.cFree1, rds.cFree2, rds.cFree3, rds.cFree4, rds.cFree5, rds.cFree6, rds.cFree7, rds.cFree8, rds.cFree9, rds.cFree10, cmd);
                                // Batch rule as in CreateRd11: batch-managed items need a
                                // BatchCode and other items must leave it empty.
                                if (DBHelper.bInvBatch(rds.InvCode, cmd))
                                {
                                    if (rds.BatchCode == "")
                                    {
                                        log.Error("该物料：" + rds.InvCode + "已启用批次，请重新填写！");
                                        throw new Exception("该物料：" + rds.InvCode + "已启用批次，请重新填写！");
                                    }
                                }
                                else
                                {
                                    if (rds.BatchCode != "")
                                    {
                                        log.Error("该物料：" + rds.InvCode + "未启用批次，请重新填写！");
                                        throw new Exception("该物料：" + rds.InvCode + "未启用批次，请重新填写！");
                                    }
                                }
                                irowno++;
                                // Same CurrentStock match as MaterialAppVouchs. A missing row or
                                // too little stock aborts the WorkPoint.
                                sql = @"SELECT cBatch,iQuantity from CurrentStock WHERE cInvCode=@cInvCode AND cBatch=@cBatch AND cFree1=@cFree1 AND cFree2=@cFree2 AND cFree3=@cFree3 AND cFree4=@cFree4 AND cFree5=@cFree5 AND cFree6=@cFree6 AND cFree7=@cFree7 AND cFree8=@cFree8 AND cFree9=@cFree9 AND cFree10=@cFree10 and cWhCode=@cWhCode";
                                DataTable Kc = QueryTable(cmd, sql, Param("@cInvCode", rds.InvCode), Param("@cBatch", rds.BatchCode),
                                    Param("@cFree1", rds.cFree1), Param("@cFree2", rds.cFree2), Param("@cFree3", rds.cFree3), Param("@cFree4", rds.cFree4), Param("@cFree5", rds.cFree5),
                                    Param("@cFree6", rds.cFree6), Param("@cFree7", rds.cFree7), Param("@cFree8", rds.cFree8), Param("@cFree9", rds.cFree9), Param("@cFree10", rds.cFree10),
                                    Param("@cWhCode", info.WHCode));
                                if (Kc != null && Kc.Rows.Count > 0)
                                {
                                    if (Convert.ToDecimal(Kc.Rows[0]["iQuantity"].ToString()) < rds.Quantity)
                                    {
                                        throw new Exception("物料条码的数量大于U8现存量物料数量,物料:" + rds.InvCode);
                                    }
                                    // Links the line to the replenishment through applycode and
                                    // applydid, and to the production allocation through iMPoIds
                                    // (MoAllocateId). iNQuantity takes the issued quantity, and
                                    // imoseq takes the order detail's SortSeq.
                                    sql = @"INSERT INTO dbo.rdrecords11
                                        ( AutoID ,ID ,cInvCode ,iQuantity ,iFlag ,cDefine22 ,iNum,iMPoIds,cmocode,comcode,imoseq,iOMoDID,iOMoMID,
                                          cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,applycode,applydid,
                                          cItem_class ,cItemCode ,cName ,cItemCName ,iNQuantity ,
                                          cDefine28 ,cDefine29 ,cDefine30 ,cDefine31 ,cDefine32 ,
                                          cDefine33 ,cDefine34 ,cDefine35 ,cDefine36 ,cDefine37 ,
                                          bLPUseFree ,iOriTrackID ,bCosting ,bVMIUsed ,iMaIDs ,
                                          iExpiratDateCalcu ,iordertype ,isotype ,ipesotype ,irowno,cbMemo,invcode,
                                          cBatch,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                                SELECT @AutoID,@ID,@cInvCode,@iQuantity,0,a.Define22,@iNum,MoAllocateId,d.mocode,null,c.SortSeq,null,null,
                                		a.Define23,a.Define24,a.Define25,a.Define26,a.Define27,e.DocCode,a.applydid,
                                		null,null,null,null,@iQuantity,
                                		a.Define28,a.Define29,a.Define30,a.Define31,a.Define32,
                                		a.Define33,a.Define34,a.Define35,a.Define36,a.Define37,
                                		0,0,1,0,null,
                                		0,0,0,0,@irowno,a.Remark,c.invcode,
                                        @cBatch,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
                                FROM dbo.mom_replenishapplydtl a 
 left join dbo.mom_replenishapply e on a.ApplyId=e.ApplyId
                                left join dbo.mom_moallocate b on a.MoAllocateId=b.AllocateId
                                left join dbo.mom_orderdetail c on  b.MoDId=c.MoDId
                                left join dbo.mom_order d on c.MoId=d.MoId
                                WHERE a.ApplyDId=@SourceDetailID";
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@SourceDetailID", rds.SourceDetailID));
                                    cmd.Parameters.Add(new SqlParameter("@ID", FatherId));
                                    cmd.Parameters.Add(new SqlParameter("@AutoID", AutoID));
                                    cmd.Parameters.Add(new SqlParameter("@cInvCode", rds.InvCode));
                                    cmd.Parameters.Add(new SqlParameter("@iQuantity", rds.Quantity));
                                    if (rds.Amount == 0)
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@iNum", rds.Amount.ToString("0.00")));
                                    }
                                    cmd.Parameters.Add(new SqlParameter("@irowno", irowno));
                                    cmd.Parameters.Add(new SqlParameter("@cBatch", rds.BatchCode));
                                    cmd.Parameters.Add(new SqlParameter("@cItemCode", rds.ProjectCode));
                                    if (rds.cFree1 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", rds.cFree1));
                                    }
                                    if (rds.cFree2 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", rds.cFree2));
                                    }
                                    if (rds.cFree3 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", rds.cFree3));
                                    }
                                    if (rds.cFree4 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", rds.cFree4));
                                    }
                                    if (rds.cFree5 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", rds.cFree5));
                                    }
                                    if (rds.cFree6 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", rds.cFree6));
                                    }
                                    if (rds.cFree7 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", rds.cFree7));
                                    }
                                    if (rds.cFree8 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", rds.cFree8));
                                    }
                                    if (rds.cFree9 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", rds.cFree9));
                                    }
                                    if (rds.cFree10 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", rds.cFree10));
                                    }
                                    cmd.CommandText = sql;
                                    try
                                    {
                                        if (cmd.ExecuteNonQuery() <= 0)
                                        {
                                            log.Error("生成材料出库单表体失败，受影响行数<=0；");
                                            throw new Exception("生成材料出库单表体失败，受影响行数<=0；");
                                        }
                                    }
                                    catch (Exception E)
                                    {
                                        log.Error("生成材料出库单表体失败！SQL：\r\n" + sql, E);
                                        throw new Exception("生成材料出库单表体失败！SQL：\r\n" + sql, E);
                                    }
                                    // Raises IssQty and ReplenishQty together on the replenished
                                    // allocation. CreateRd11's limit subtracts ReplenishQty from
                                    // IssQty, so replenished amounts do not use up the normal
                                    // issue allowance.
                                    sql = @"
update mom_moallocate set IssQty=isnull(IssQty,0)+(" + rds.Quantity.ToString() + @"),
ReplenishQty=isnull(ReplenishQty,0)+(" + rds.Quantity.ToString() + @") where AllocateId=(select MoAllocateId 
                                from  mom_replenishapplydtl where ApplydId=@ApplydId)   ";
                                    ExecuteNonQuery(cmd, sql, "回写生产订单已领数量失败！", Param("@ApplydId", rds.SourceDetailID));

                                    // The WHERE clause repeats the limit check. Example: ApplyQty
                                    // 10, CmplQty 8 and a request of 3 update no row, so the
                                    // helper throws and the WorkPoint rolls back.
                                    sql = @"
    UPDATE dbo.mom_replenishapplydtl SET CmplQty=ISNULL(CmplQty,0)+(" + rds.Quantity.ToString() + ") WHERE ApplydId=@ApplydId and  ISNULL(CmplQty,0)+(" + rds.Quantity.ToString() + ")<=ApplyQty   ";
                                    ExecuteNonQuery(cmd, sql, "回写补料申请单已领数量失败！", Param("@ApplydId", rds.SourceDetailID));
                                    //辅计量
                                    sql = @"select isnull(CmplQty,0)fOutQuantity,isnull(ApplyQty,0)iQuantity,ISNULL(AuxApplyQty, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(AuxApplyQty, 0)-ISNULL(NiNum, 0) SiNum 
						from mom_replenishapplydtl a
                        LEFT JOIN (select sum(iNum) NiNum,applydid from rdrecords11 GROUP BY applydid) b on a.applydid=b.applydid
                        where  a.ApplyDId=@ApplydId";
                                    // Sums iNum over every issue line linked through applydid,
                                    // including the new line. SiNum is the application line's
                                    // AuxApplyQty minus that sum.
                                    DataTable NumDataTable = QueryTable(cmd, sql, Param("@ApplydId", rds.SourceDetailID));
                                    if (NumDataTable != null && NumDataTable.Rows.Count > 0)
                                    {
                                        foreach (DataRow row in NumDataTable.Rows)
                                        {
                                            // Same remainder rule, judged on the application line.
                                            // Once CmplQty equals ApplyQty, a non-zero gap is
                                            // added to the current line's iNum and to the
                                            // in-memory Amount.
                                            if (Convert.ToDecimal(row["fOutQuantity"].ToString()) == Convert.ToDecimal(row["iQuantity"].ToString())
                                                && Convert.ToDecimal(row["iNum"].ToString()) != 0
                                                && Convert.ToDecimal(row["SiNum"].ToString()) != 0)
                                            {
                                                sql = @"Update rdrecords11 set iNum=isnull(iNum,0)+(" + row["SiNum"].ToString() + ") where autoid='" + AutoID.ToString() + @"' ";
                                                rds.Amount = Convert.ToDecimal(rds.Amount.ToString("0.00")) + Convert.ToDecimal(row["SiNum"].ToString());
                                                DBHelper.CmdExecuteNonQuery(sql, cmd, "辅计量余数处理失败！");
                                            }
                                        }
                                    }
                                    if (info.UpdateStock)
                                    {
                                        T1.cBustypeUN = "领料";
                                        T1.cVouchTypeUN = "11";
                                        T1.TableName = "IA_ST_UnAccountVouch11";
                                        DBHelper.UpdateCurrentStockCCGC(cmd, rds.InvCode, info.WHCode, rds.BatchCode, -rds.Quantity, iscurrinum == "1" ? -rds.Amount : 0, rds.cFree1, rds.cFree2, rds.cFree3, rds.cFree4, rds.cFree5, rds.cFree6, rds.cFree7, rds.cFree8, rds.cFree9, rds.cFree10, "", T1, "", "", "", "", 0,
                                            0, 0, 0, 0, 0, 0, 0, FatherId, AutoID);
                                    }
                                }
                                else
                                {
                                    throw new Exception("物料:" + rds.InvCode + "在现存量表中不存在!");
                                }
                                // Assigned rather than appended, as in MaterialAppVouchs. The
                                // bill's one head ID fills the IN lists.
                                WorkPoints = "'" + FatherId.ToString() + "',";
                                AutoID = AutoID - 1;
                            }
                            // Reports cBusCode (the replenishment DocCode) as SourceCode and
                            // applydid as SourceDetailID.
                            sql = @"  
                            select DISTINCT a.ID as ID,a.ID as IDs,cBusCode as SourceCode ,
                           cCode as IssueCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,d.cWhName WHName,
                            cSource as SourceType,cMaker as CreateUser,dnmaketime as CreateDateTime,
                            cHandler as Checker,dnverifytime as CheckDateTime
                            from rdrecord11 a
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            WHERE a.ID in ({0})

                           select DISTINCT a.ID as IDs,b.AutoID as DetailID,irowno as Sequence,b.cInvCode as InvCode 
                           ,iQuantity as Quantity,b.applydid as SourceDetailID,iNum as Amount,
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
                             WHERE a.ID in ({0})";
                            sql = string.Format(sql, WorkPoints.TrimEnd(','));
                            if (ds != null)
                            {
                                ds.Merge(DBHelper.SQlReturnDataSet(sql, cmd));
                            }
                            else
                            {
                                ds = DBHelper.SQlReturnDataSet(sql, cmd);
                            }
                        }
                    }
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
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
            // Returns the merged head and line tables as JSON linked by IDs.
            return JSON.DataSetToJson(ds, "details", "IDs");
        }

        /// <summary>
        /// Approves existing issue documents by ID, setting cHandler and the verification date and
        /// time. When UpdateStock is set, stock is deducted once for each stored line. The returned
        /// Desc stays an empty string, so failures are reported only by exception.
        /// </summary>
        public string Approve(List<LANTAVIARdrecord11> infos)
        {
            var rditems = new List<LANTAVIARdrecord11>();
            string Desc = "";
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string WorkPoints = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            string sql = string.Empty;
            foreach (var WorkPoint in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = trans;
                    cmd.Connection = conn;
                    foreach (var info in infos)
                    {
                        if (WorkPoint == info.WorkPoint)
                        {
                            // Runs the consolidation check for every bill regardless of the
                            // isArrange setting.
                            if (!DBHelper.IsInventoryConsolidation(cmd, info.WorkPoint))
                            {
                                throw new Exception("U8正在整理现存量，请稍后再试");
                            }
                            LANTAVIAUserInfo UserInfo = new LANTAVIAUserInfo();
                            UserInfo = DBHelper.GetPersonInfo(info.User, cmd);
                            if (info.MTime < new DateTime(2000, 1, 1))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }
                            // dVeriDate gets the server's current date as yyyymmdd text (style
                            // 112) and dnverifytime the server's current time. An ID that matches
                            // no head makes the helper throw.
                            sql = @"UPDATE dbo.rdrecord11  SET cHandler=@cHandler ,
                            dVeriDate=CONVERT(VARCHAR(50),GETDATE(),112),dnverifytime=GETDATE() 
                            WHERE  ID=@ID";
                            ExecuteNonQuery(cmd, sql, "审核材料出库单失败！", Param("@cHandler", UserInfo.UserName), Param("@ID", info.ID));
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();

                            // Reads every line together with its head, which supplies the item,
                            // warehouse, batch, free values, quantities and IDs that the stock
                            // call needs.
                            sql = @"select * from dbo.rdrecords11 a inner join rdrecord11 b on a.ID=b.ID where b.ID=@ID;";
                            DataTable dt = QueryTable(cmd, sql, Param("@ID", info.ID));
                            // Without UpdateStock, approval only changes the head fields above.
                            if (info.UpdateStock)
                            {
                                for (int i = 0; i < dt.Rows.Count; i++)
                                {
                                    VouchKey T1 = new VouchKey();
                                    T1.cBustypeUN = "领料";
                                    T1.cVouchTypeUN = "11";
                                    T1.TableName = "IA_ST_UnAccountVouch11";
                                    // A NULL iNum comes back as an empty string and is treated as
                                    // 0.
                                    string Num = dt.Rows[i]["iNum"].ToString();
                                    if (Num == "")
                                    {
                                        Num = "0";
                                    }
                                    // Passes the negated quantity and, when iscurrinum is "1", the
                                    // negated iNum. When UpdateTodoQuantity is set, the negated
                                    // quantity and negated iNum also go into the two arguments
                                    // after the four empty strings; otherwise those arguments are
                                    // 0.
                                    DBHelper.UpdateCurrentStockCCGC(cmd, dt.Rows[i]["cInvCode"].ToString(), dt.Rows[i]["cWhCode"].ToString(), dt.Rows[i]["cBatch"].ToString(), -Convert.ToDecimal(dt.Rows[i]["iQuantity"].ToString()), iscurrinum == "1" ? -Convert.ToDecimal(Num) : 0, dt.Rows[i]["cFree1"].ToString(), dt.Rows[i]["cFree2"].ToString(), dt.Rows[i]["cFree3"].ToString(), dt.Rows[i]["cFree4"].ToString(), dt.Rows[i]["cFree5"].ToString(), dt.Rows[i]["cFree6"].ToString(), dt.Rows[i]["cFree7"].ToString(), dt.Rows[i]["cFree8"].ToString(), dt.Rows[i]["cFree9"].ToString(), dt.Rows[i]["cFree10"].ToString(), "", T1, "", "", "", "",
                                        info.UpdateTodoQuantity ? -1 * Convert.ToDecimal(dt.Rows[i]["iQuantity"].ToString()) : 0, info.UpdateTodoQuantity ? -1 * Convert.ToDecimal(Num) : 0, 0, 0, 0, 0, 0, 0, Convert.ToInt32(dt.Rows[i]["ID"].ToString()), Convert.ToInt32(dt.Rows[i]["AutoID"].ToString()));
                                    cmd.CommandText = sql;
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(Param("@ID", info.ID));
                                    cmd.ExecuteNonQuery();
                                }

                            }
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }
                    }
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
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
            // Desc is never assigned after initialisation, so a successful call returns an empty
            // string.
            return Desc;
        }

        /// <summary>
        /// Removes documents by ID, deleting the head and its lines in one batch per bill inside
        /// the WorkPoint transaction. It touches only rdrecord11 and rdrecords11 and returns an
        /// empty string.
        /// </summary>
        public string Delete(List<LANTAVIARdrecord11> infos)
        {
            var rditems = new List<LANTAVIARdrecord11>();
            string Desc = "";
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string WorkPoints = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            string sql = string.Empty;
            foreach (var WorkPoint in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = trans;
                    cmd.Connection = conn;
                    foreach (var info in infos)
                    {
                        if (WorkPoint == info.WorkPoint)
                        {
                            // Operation times before the fixed lower bound are rejected, and the
                            // whole WorkPoint rolls back.
                            if (info.MTime < new DateTime(2000, 1, 1))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }
                            // The two DELETE statements form one batch that shares @ID. T-SQL
                            // accepts them without a separator because the second statement starts
                            // with its own DELETE keyword.
                            string cmdbuilder = @"delete  rdrecord11  where  rdrecord11.ID=@ID " + "delete  rdrecords11  where  rdrecords11.ID=@ID";
                            ExecuteNonQuery(cmd, cmdbuilder, "删除材料出库单失败！", Param("@ID", info.ID));
                        }
                    }
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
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
            return Desc;
        }

        /// <summary>
        /// Builds one string of head summaries (ID, warehouse, user, WorkPoint) and one string of
        /// line summaries (SourceDetailID, quantity), each entry starting on a new line. Every line
        /// of every bill is logged after all heads, so lines are not grouped under their heads.
        /// </summary>
        private void LogInfo(List<LANTAVIARdrecord11> Bills)
        {
            string s1 = string.Empty;
            string s2 = string.Empty;
            foreach (LANTAVIARdrecord11 b in Bills)
            {
                s1 += "\r\n 表头主键ID：" + b.ID + "，仓库：" + b.WHCode + "，用户：" + b.User + "，站点：" + b.WorkPoint;
                foreach (var d in b.details)
                {
                    s2 += "\r\n 表体主键ID： " + d.SourceDetailID + "，数量：" + d.Quantity.ToString();
                }
            }
            // Two separate Info entries, one for the heads and one for the lines, are written
            // before any database work.
            log.Info(s1);
            log.Info(s2);
        }

        /// <summary>
        /// Wraps a value in a SqlParameter and replaces null with an empty string, so the parameter
        /// is always supplied. A null input therefore compares as '' in SQL, not as NULL.
        /// </summary>
        private static SqlParameter Param(string name, object value)
        {
            return new SqlParameter(name, value ?? string.Empty);
        }

        /// <summary>
        /// Runs a SELECT through the shared command, so it executes inside the WorkPoint's
        /// transaction. It always returns a DataTable, never null; no matching rows gives a table
        /// with zero rows.
        /// </summary>
        private static DataTable QueryTable(SqlCommand cmd, string sql, params SqlParameter[] parameters)
        {
            DataTable table = new DataTable();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            try
            {
                // The connection is already open, and SqlDataAdapter.Fill leaves an open
                // connection open, so the transaction stays usable afterwards.
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    adapter.Fill(table);
                }
            }
            finally
            {
                // Parameters are cleared even when Fill throws, so the next statement on this
                // shared command starts with no leftover parameters.
                cmd.Parameters.Clear();
            }
            return table;
        }

        /// <summary>
        /// Runs an INSERT, UPDATE or DELETE through the shared command and treats zero affected
        /// rows as failure. It logs the given message and throws it, and the caller's catch turns
        /// that into a rollback.
        /// </summary>
        private static void ExecuteNonQuery(SqlCommand cmd, string sql, string message, params SqlParameter[] parameters)
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            try
            {
                // A row count of zero or less counts as failure, so an UPDATE whose WHERE clause
                // matches nothing stops the WorkPoint.
                if (cmd.ExecuteNonQuery() <= 0)
                {
                    log.Error(message);
                    throw new Exception(message);
                }
            }
            finally
            {
                // The finally block clears the parameters on both success and failure, so the
                // shared command is ready for the next statement.
                cmd.Parameters.Clear();
            }
        }
    }
}
