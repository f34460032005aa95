/*
 * Turns a batch of material-return bills into red material-issue vouchers, one rdrecord11 header
 * with negative-quantity rdrecords11 lines per bill, in the ERP database chosen by each bill's
 * WorkPoint, and returns the created or failed vouchers as JSON. CreateRd11 groups bills by
 * WorkPoint and runs each group on one connection and one transaction: per bill it inserts the
 * header, inserts the lines, lowers the issued quantities on the source rows, optionally updates
 * stock, and reads the new voucher back into a shared DataSet. That DataSet gets its two-table
 * layout from a zero-row query run once. A failure rolls back the whole group and replaces its
 * rows with failure rows, and the next group still runs. QueryWithParameters and
 * ExecuteWithParameters run parameterised statements on the shared command and clear its
 * parameters afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using BrilaTro.Common;
using BrilaTro.Entity;

namespace BrilaTro.DataProject
{
    public partial class MOIssueDocNegatives
    {
        /// <summary>
        /// Bills must hold at least one bill, or it throws before any connection opens. Each bill
        /// supplies WorkPoint, DepCode, WHCode, SourceType, SourceCode, User, UpdateStock and its
        /// details. Each detail supplies quantity, amount, batch, project, ten free items, log ids,
        /// sequence and the id of the source row it returns against. The returned string is the
        /// JSON of the accumulated DataSet, holding successful vouchers and failure entries side by
        /// side.
        /// </summary>
        public string CreateRd11(List<ICSMOIssueDocNegative> Bills)
        {
            // dataset stays null until the zero-row template query fills it on the first
            // WorkPoint. From then on, every bill's read-back rows or failure rows are added to
            // it.
            DataSet dataset = null;
            string SQLstr = string.Empty;

            // IDs holds the current bill's quoted header ID for the IN list of the read-back query
            // and is reset at the start of each bill.
            string IDs = string.Empty;
            // One VouchKey object is reused for every stock update in the call, and its three
            // fields are set to the same values before each UpdateCurrentStockCCGC call.
            VouchKey VouchKey = new VouchKey();
            // index is the current bill's detail count, handed to GetAllCode as text.
            int index = 0;
            // db and dbCmd are replaced for each WorkPoint. If creating a group's connection
            // throws, the finally block works on the instance that was there before.
            SqlConnection db = new SqlConnection();
            SqlCommand dbCmd = new SqlCommand();
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // LogInfo receives the whole batch once, before any grouping or database work.
            LogInfo(Bills);
            // WorkPoints are processed in first-seen order. For example, bills with WorkPoints A,
            // B, A form two groups: A, holding the first and third bill, then B.
            var str = Bills.Select(t => t.WorkPoint).Distinct().ToList();
            // idMax is shared by all groups, so failed bills get header IDs counting down from
            // int.MaxValue without repeating within one call.
            var idMax = int.MaxValue;
            foreach (string WorkPoint in str)
            {
                // These counts mark where this group's rows begin in the two tables, so the catch
                // block can remove exactly the rows this group added. When there is no dataset
                // yet, both are 0.
                int headCount = dataset == null ? 0 : dataset.Tables[0].Rows.Count;
                int detailCount = dataset == null ? 0 : dataset.Tables[1].Rows.Count;
                // Bills keep their original relative order inside the group.
                var iCSMOIssueDocNegatives = Bills.Where(a => a.WorkPoint == WorkPoint).ToList();
                try
                {
                    // The connection string is built from connString and the WorkPoint. The single
                    // transaction spans every bill of the group, so one bill's failure undoes the
                    // bills before it in the same group.
                    db = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    db.Open();
                    SqlTransaction mytran = db.BeginTransaction();
                    // A new command per group is bound to this transaction and connection. The
                    // commit after the bill loop and the rollback in the catch both reach the
                    // transaction through dbCmd.Transaction.
                    dbCmd = new SqlCommand();
                    dbCmd.Transaction = mytran;
                    dbCmd.Connection = db;
                    // The template query runs only once per call, on the first group's connection
                    // and transaction.
                    if (dataset == null)
                    {
                        // TOP 0 with ID = '0' returns no rows but fixes the column names and
                        // types: Tables[0] for headers and Tables[1] for details. They match the
                        // read-back query further down, so Merge can add real rows and the catch
                        // block can fill IsSuccess, Message, IDs, LogIds, SourceDetailID and
                        // Sequence in failure rows.
                        SQLstr = "select top 0 a.ID as ID,a.ID as IDs,cMPoCode as SourceCode ,\r\n" +
                                                      "                            cCode as IssueNEGCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,d.cWhName WHName,\r\n" +
                                                      "                            cSource as SourceType,cMaker as CreateUser,dnmaketime as CreateDateTime,\r\n" +
                                                      "                            cHandler as Checker,dnverifytime as CheckDateTime ,CAST('1' AS BIT) AS IsSuccess,'' AS Message\r\n" +
                                                      "                            from rdrecord11 a\r\n" +
                                                      "                            left join Department c on a.cDepCode=c.cDepCode\r\n" +
                                                      "                            left join Warehouse d on a.cWhCode=d.cWhCode\r\n" +
                                                      "                             WHERE a.ID = '0'  " +

                                                      "\r\n" +
                                                      "\r\n" +
                                                      "                           select top 0 a.ID as IDs,b.AutoID as DetailID,b.irowno as Sequence,b.cInvCode as InvCode \r\n" +
                                                      "                           ,b.iQuantity as Quantity,(case when isnull(l.AutoID,'')='' then e.AllocateId else l.AutoID end) as SourceDetailID,b.iNum as Amount\r\n" +
                                                      "                            ,isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,\r\n" +
                                                      "                            isnull(b.cFree1,'') as cFree1,\r\n" +
                                                      "                            isnull(b.cFree2,'') as cFree2,\r\n" +
                                                      "                            isnull(b.cFree3,'') as cFree3,\r\n" +
                                                      "                            isnull(b.cFree4,'') as cFree4,\r\n" +
                                                      "                            isnull(b.cFree5,'') as cFree5,\r\n" +
                                                      "                            isnull(b.cFree6,'') as cFree6,\r\n" +
                                                      "                            isnull(b.cFree7,'') as cFree7,\r\n" +
                                                      "                            isnull(b.cFree8,'') as cFree8,\r\n" +
                                                      "                            isnull(b.cFree9,'') as cFree9,\r\n" +
                                                      "                            isnull(b.cFree10,'') as cFree10,b.cDefine33 as LogIds\r\n" +
                                                      "                            from rdrecord11 a\r\n" +
                                                      "                            left join rdrecords11 b on a.ID=b.ID\r\n" +
                                                      "                            left join MaterialAppVouchs l on b.iMaIDs=l.autoid\r\n" +
                                                      "                            left join Department c on a.cDepCode=c.cDepCode\r\n" +
                                                      "                            left join Warehouse d on a.cWhCode=d.cWhCode\r\n" +
                                                      "                            left join mom_moallocate e on b.iMPoIds=e.AllocateId\r\n" +
                                                      "                            INNER JOIN dbo.mom_orderdetail f ON e.MoDId=f.MoDId\r\n" +
                                                      "                            INNER JOIN dbo.mom_order g ON f.MoId=g.MoId\r\n" +
                                                      "                             WHERE a.ID = '0'  ";
                        // The two SELECTs arrive as two result sets, which become Tables[0] and
                        // Tables[1] in that order.
                        dataset = DBHelper.SQlReturnDataSet(SQLstr, dbCmd);
                    }


                    // Bills of the group run one after another on the same command. The first
                    // exception leaves this loop, skips the group's remaining bills and goes to
                    // the catch block below.
                    foreach (var ICSMOIssueDocNegative in iCSMOIssueDocNegatives)
                    {
                        IDs = "";
                        // The detail count is taken before any line is inserted, so GetAllCode
                        // knows how many line IDs this bill will use.
                        index = ICSMOIssueDocNegative.details.Count();
                        // The 300-second timeout is set on the shared command, so it applies to
                        // every statement run for the bill, including those run by the helper
                        // methods.
                        dbCmd.CommandTimeout = 300;
                        // Only when isArrange holds the literal "是" is IsInventoryConsolidation
                        // consulted for this WorkPoint. A false answer throws and rolls back the
                        // whole group, and any other isArrange value skips the check.
                        if (isArrange == "是" && !DBHelper.IsInventoryConsolidation(dbCmd, ICSMOIssueDocNegative.WorkPoint))
                        {
                            throw new Exception("U8正在整理现存量，请稍后再试");
                        }
                        // WorkPoint must contain an underscore, and the text between the first and
                        // second one goes to GetAllCode. For "A_B_C" this gives "B"; a WorkPoint
                        // without '_' throws IndexOutOfRangeException.
                        string ERPDB = ICSMOIssueDocNegative.WorkPoint.Split('_')[1];
                        // CRNALL must split on '~' into at least three parts, used in order as
                        // RdCodeName for GetRDCode, CodeName for GetCardNumber and RdName for
                        // GetAllCode.
                        var strArray1 = CRNALL.Split('~');
                        var RdCodeName = strArray1[0];
                        var CodeName = strArray1[1];
                        var RdName = strArray1[2];
                        var countwty = 0;
                        //根据部门更换CRN 单号生成配置
                        if (wty != "")
                        {
                            // wty is a '~'-separated list of "department-code" pairs. Every entry
                            // whose department equals the bill's DepCode overwrites RdCodeName, so
                            // the last match wins. For wty "D1-X~all-Y", DepCode D1 gives X and
                            // DepCode D2 gives Y.
                            var wtys = wty.Split('~');
                            foreach (var itemWty in wtys.ToList())
                            {
                                var strArrayX = itemWty.Split('-');
                                if (strArrayX[0] == ICSMOIssueDocNegative.DepCode)
                                {
                                    countwty++;
                                    RdCodeName = strArrayX[1];
                                }
                            }

                            // countwty counts department matches only. When it is zero, an "all"
                            // entry applies, again with the last such entry winning. With no "all"
                            // entry, the value from CRNALL stays.
                            if (countwty == 0)
                            {
                                foreach (var itemWty in wtys.ToList())
                                {
                                    var strArrayX = itemWty.Split('-');
                                    if (strArrayX[0] == "all")
                                    {
                                        RdCodeName = strArrayX[1];
                                    }
                                }
                            }


                        }
                        // The lookups run in this order because RDCode feeds GetAllRDCode. cCode,
                        // written to the header's cCode, is built from the card number, the
                        // current time as text, the literal maker "admin", RDCode and the
                        // WorkPoint.
                        var CN = DBHelper.GetCardNumber(CodeName, dbCmd);
                        var Ids = DBHelper.GetAllCode(ERPDB ?? "", RdName, index.ToString() ?? "", ICSMOIssueDocNegative.WorkPoint, dbCmd);
                        // GetAllCode's result supplies iFatherId, used as the header ID and as
                        // every line's ID, and iChildId, used for the first line's AutoID. Later
                        // lines take lower values from it.
                        var iFatherId = Convert.ToInt32(Ids["iFatherId"].ToString());
                        var iChildId = Convert.ToInt32(Ids["iChildId"].ToString());
                        var date = DateTime.Now;
                        var RDCode = DBHelper.GetRDCode(RdCodeName, dbCmd);
                        var cCode = DBHelper.GetAllRDCode(CN, date.ToString(), "admin", RDCode, ICSMOIssueDocNegative.WorkPoint, dbCmd);
                        var VT_ID = DBHelper.GetDefaultTemplate(CN, dbCmd);
                        var person = new LANTAVIAUserInfo();
                        // person.UserName is written as both cHandler and cMaker on the header.
                        person = DBHelper.GetPersonInfo(ICSMOIssueDocNegative.User, dbCmd);
                        // Only the exact literal "领料申请单" selects the requisition branch. Any other
                        // SourceType, null included, takes this production-order branch.
                        if (ICSMOIssueDocNegative.SourceType != "领料申请单")
                        {
                            SQLstr = "SELECT isnull(CloseUser,'') as CloseUser,a.SortSeq,b.MoCode from mom_orderdetail a \r\n" +
                                     "                            inner join mom_order b on a.MoId=b.MoId where b.MoCode=@SourceCode and a.MDeptCode=@DepCode ";
                            var dt3 = QueryWithParameters(dbCmd, SQLstr,
                                new SqlParameter("@SourceCode", (object)ICSMOIssueDocNegative.SourceCode ?? DBNull.Value),
                                new SqlParameter("@DepCode", (object)ICSMOIssueDocNegative.DepCode ?? DBNull.Value));
                            // Only the first order line returned is examined. A non-empty
                            // CloseUser there throws with its order code and line number, which
                            // ends the group. When no line matches, the check is skipped.
                            if (dt3 != null && dt3.Rows.Count > 0 && !string.IsNullOrEmpty(dt3.Rows[0][0].ToString()))
                            {
                                throw new Exception("该工单:" + dt3.Rows[0][2].ToString() + "行:" + dt3.Rows[0][1].ToString() +
                                                    "已关闭，无法退料！");
                            }
                            // The header comes from the production order lines that match
                            // SourceCode and the department. TOP 1 keeps one of them, and
                            // bredvouch = 1 marks the voucher as a red (return) voucher. If no
                            // line matches, nothing is inserted and the check below fails.
                            SQLstr = "INSERT INTO dbo.rdrecord11\r\n                            ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cWhCode ,dDate ,\r\n" +
                                     "                            cCode ,cRdCode ,cDepCode,cHandler ,bTransFlag ,cMaker ,\r\n" +
                                     "                            dVeriDate ,bpufirst ,biafirst ,VT_ID ,bIsSTQc \r\n" +
                                     "                            ,cPsPcode ,cMPoCode ,iproorderid ,bFromPreYear ,\r\n" +
                                     "                            bIsLsQuery ,bIsComplement ,iDiscountTaxType ,ireturncount ,iverifystate ,\r\n" +
                                     "                            iswfcontrolled ,dnmaketime ,dnverifytime ,bredvouch ,iPrintCount,\r\n" +
                                     "                            iMQuantity)\r\n" +

                                     "\r\n" +
                                     "                            SELECT top 1 @ID,0,'11','领料','生产订单',@cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),\r\n" +
                                     "                            @cCode,@cRdCode,a.MDeptCode,@cHandler,0,@cMaker,\r\n" +
                                     "                            CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@VT_ID,0,\r\n" +
                                     "                            null,b.MoCode,a.MoId,0,\r\n" +
                                     "                            0,0,0,0,0,\r\n" +
                                     "                            0,@GETDATE,@GETDATE,1,1,\r\n" +
                                     "                            a.Qty\r\n" +
                                     "                            FROM dbo.mom_orderdetail a\r\n" +
                                     "                            left JOIN dbo.mom_order b ON a.MoId=b.MoId \r\n" +
                                     "                            left join mom_morder c on a.modid=c.modid\r\n" +
                                     "                            WHERE b.MoCode=@SourceCode and a.MDeptCode=@DepCode";
                            // The header INSERT binds @ID to iFatherId. The detail lines inserted
                            // later bind the same value, which links them to this header.
                            dbCmd.Parameters.Clear();
                            dbCmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                            dbCmd.Parameters.Add(new SqlParameter("@cWhCode", ICSMOIssueDocNegative.WHCode));
                            dbCmd.Parameters.Add(new SqlParameter("@cCode", cCode));
                            dbCmd.Parameters.Add(new SqlParameter("@cHandler", person.UserName));
                            dbCmd.Parameters.Add(new SqlParameter("@cMaker", person.UserName));
                            dbCmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                            dbCmd.Parameters.Add(new SqlParameter("@cRdCode", RDCode));
                            dbCmd.Parameters.Add(new SqlParameter("@SourceCode", (object)ICSMOIssueDocNegative.SourceCode ?? DBNull.Value));
                            dbCmd.Parameters.Add(new SqlParameter("@DepCode", (object)ICSMOIssueDocNegative.DepCode ?? DBNull.Value));
                            // When IsTimeREP is "1", TimeREP must parse with Convert.ToDateTime.
                            // In the branches that fall back to now, @GETDATE is bound as a
                            // "yyyy-MM-dd HH:mm:ss" string. CONVERT(NVARCHAR(10),…,23) in the
                            // INSERT keeps only the first ten characters, the date, for dDate and
                            // dVeriDate, while dnmaketime and dnverifytime keep the full time.
                            if (IsTimeREP == "1")
                            {
                                // The year and month are compared. If TimeREP falls in
                                // the current month and is already past, the voucher date moves to
                                // the first day of the next month. For example, a TimeREP on day
                                // 20 becomes day 20 + (1 - 20) = day 1, and then one month is
                                // added.
                                if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    {
                                        dbCmd.Parameters.Add(new SqlParameter("@GETDATE",
                                            (Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day))
                                            .AddMonths(1)));
                                    }
                                    else
                                    {
                                        dbCmd.Parameters.Add(new SqlParameter("@GETDATE",
                                            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }
                                else
                                {
                                    // TimeREP outside the current month: a past value falls back
                                    // to now, and a future value is used as it is. For example,
                                    // with now in March, a January TimeREP gives now and a May
                                    // TimeREP gives that May date and time.
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    {
                                        dbCmd.Parameters.Add(new SqlParameter("@GETDATE",
                                            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    else
                                    {
                                        dbCmd.Parameters.Add(new SqlParameter("@GETDATE",
                                            Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }
                            }
                            else
                            {
                                dbCmd.Parameters.Add(new SqlParameter("@GETDATE",
                                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            // The statement only runs later, in the shared try block after both
                            // branches, so both header shapes go through the same zero-row check.
                            dbCmd.CommandText = SQLstr;
                        }
                        else
                        {
                            // Each detail's SourceDetailID names a requisition line, and its
                            // cmocode leads to the production order. The first order line returned
                            // decides whether the return is refused as closed. All details are
                            // checked before the header is written.
                            foreach (var detail in ICSMOIssueDocNegative.details)
                            {
                                SQLstr = "SELECT isnull(CloseUser,'') as CloseUser,a.SortSeq,b.MoCode from mom_orderdetail a \r\n" +
                                         "                            inner join mom_order b on a.MoId=b.MoId where b.MoCode=( SELECT top 1 a.cmocode FROM dbo.MaterialAppVouchs a WHERE a.AutoID=@SourceDetailID) ";
                                var dt3 = QueryWithParameters(dbCmd, SQLstr,
                                    new SqlParameter("@SourceDetailID", (object)detail.SourceDetailID ?? DBNull.Value));
                                if (dt3 != null && dt3.Rows.Count > 0 && !string.IsNullOrEmpty(dt3.Rows[0][0].ToString()))
                                {
                                    throw new Exception("该工单:" + dt3.Rows[0][2].ToString() + "行:" +
                                                        dt3.Rows[0][1].ToString() + "已关闭，无法退料！");
                                }
                            }
                            // The requisition header whose cCode equals SourceCode supplies
                            // department, person, memo, cRdCode and the cDefine fields, and its
                            // code goes into cBusCode. Here cRdCode comes from the requisition
                            // instead of RDCode, so no @cRdCode is bound. If no requisition
                            // matches, nothing is inserted and the row check below throws.
                            SQLstr = "INSERT INTO dbo.rdrecord11\r\n                                    ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cBusCode ,cWhCode ,\r\n" +
                                     "                                      dDate ,cCode ,cRdCode ,cDepCode ,cPersonCode ,cHandler ,cMemo ,\r\n" +
                                     "                                      bTransFlag ,cMaker ,cDefine1 ,cDefine2 ,cDefine3 ,cDefine4 ,\r\n" +
                                     "                                      cDefine5 ,cDefine6 ,cDefine7 ,cDefine8 ,cDefine9 ,cDefine10 ,\r\n" +
                                     "                                      dVeriDate ,bpufirst ,biafirst ,VT_ID ,bIsSTQc ,cDefine11 ,\r\n" +
                                     "                                      cDefine12 ,cDefine13 ,cDefine14 ,cDefine15 ,cDefine16 ,\r\n" +
                                     "                                      bOMFirst ,bFromPreYear ,bIsComplement ,iDiscountTaxType ,\r\n" +
                                     "                                      ireturncount ,iverifystate ,iswfcontrolled ,cModifyPerson ,\r\n" +
                                     "                                      dnmaketime ,dnverifytime ,bredvouch ,bmotran ,bHYVouch ,iPrintCount\r\n" +
                                     "                                    )\r\n" +
                                     "                            SELECT distinct @ID,0,'11','领料','领料申请单',a.cCode,@cWhCode,\r\n" +
                                     "                            \t\tCONVERT(NVARCHAR(10),@GETDATE,23),@cCode,a.cRdCode,a.cDepCode,a.cPersonCode,@cHandler,a.cMemo,\r\n" +
                                     "                            \t\t0,@cMaker,a.cDefine1,cdefine2,a.cDefine3,a.cDefine4,\r\n" +
                                     "                            \t\ta.cDefine5,a.cDefine6,a.cDefine7,a.cDefine8,a.cDefine9,a.cDefine10,\r\n" +
                                     "                            \t\tCONVERT(NVARCHAR(10),@GETDATE,23),0,0,@VT_ID,0,a.cDefine11,\r\n" +
                                     "                            \t\ta.cDefine12,a.cDefine13,a.cDefine14,a.cDefine15,a.cDefine16,\r\n" +
                                     "                            \t\t0,0,0,0,\r\n" +
                                     "                            \t\t0,0,0,'',\r\n" +
                                     "                            \t\t@GETDATE,@GETDATE,1,0,0,0\r\n" +
                                     "                            FROM dbo.MaterialAppVouch a WHERE a.cCode=@SourceCode";
                            dbCmd.Parameters.Clear();
                            dbCmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                            dbCmd.Parameters.Add(new SqlParameter("@cWhCode", ICSMOIssueDocNegative.WHCode));
                            dbCmd.Parameters.Add(new SqlParameter("@cCode", cCode));
                            dbCmd.Parameters.Add(new SqlParameter("@cHandler", person.UserName));
                            dbCmd.Parameters.Add(new SqlParameter("@cMaker", person.UserName));
                            dbCmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                            dbCmd.Parameters.Add(new SqlParameter("@SourceCode", (object)ICSMOIssueDocNegative.SourceCode ?? DBNull.Value));
                            // The same voucher-date rules as in the production-order branch decide
                            // @GETDATE here.
                            if (IsTimeREP == "1")
                            {
                                if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    {
                                        dbCmd.Parameters.Add(new SqlParameter("@GETDATE",
                                            (Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day))
                                            .AddMonths(1)));
                                    }
                                    else
                                    {
                                        dbCmd.Parameters.Add(new SqlParameter("@GETDATE",
                                            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }
                                else
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    {
                                        dbCmd.Parameters.Add(new SqlParameter("@GETDATE",
                                            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    else
                                    {
                                        dbCmd.Parameters.Add(new SqlParameter("@GETDATE",
                                            Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }
                            }
                            else
                            {
                                dbCmd.Parameters.Add(new SqlParameter("@GETDATE",
                                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            dbCmd.CommandText = SQLstr;
                        }

                        // An INSERT … SELECT whose lookup matched nothing affects zero rows. That
                        // throws inside the try, is caught by the catch below, and is logged again
                        // and rethrown with the SQL text attached. Any exception here ends the
                        // bill and rolls back the group.
                        try
                        {
                            if (dbCmd.ExecuteNonQuery() <= 0)
                            {
                                log.Error("生成材料出库单表头失败，受影响行数<=0；");
                                throw new Exception("生成材料出库单表头失败，受影响行数<=0；");
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error("生成材料出库单表头失败" + SQLstr, ex);
                            throw new Exception("生成材料出库单表头失败" + SQLstr, ex);
                        }

                        var irowno = 0;
                        foreach (var detail in ICSMOIssueDocNegative.details)
                        {
                            // ISCFREE gets the detail's ten free-item values on the shared
                            // command, inside the transaction, before the line is inserted.
                            DBHelper.ISCFREE(detail.cFree1, detail.cFree2, detail.cFree3, detail.cFree4, detail.cFree5, detail.cFree6, detail.cFree7, detail.cFree8, detail.cFree9, detail.cFree10, dbCmd);

                            
                            irowno++;

                            if (ICSMOIssueDocNegative.SourceType != "领料申请单")
                            {
                                 // The production-order line is built from the allocation row
                                 // whose AllocateId equals SourceDetailID, joined to its order
                                 // line and order for cmocode, imoseq and the peso fields.
                                 // Inventory and ComputationUnit supply the assist unit and its
                                 // rate. iNQuantity takes the allocation's Qty, and iMPoIds keeps
                                 // AllocateId, from which the read-back reports SourceDetailID.
                                 SQLstr = "INSERT INTO dbo.rdrecords11\r\n                                    ( AutoID ,ID ,cInvCode ,iQuantity ,cBatch ,iFlag ,iNum,\r\n" +
                                          "                                        cItemCode ,cName ,iNQuantity ,iMPoIds ,bLPUseFree ,\r\n" +
                                          "                                        iOriTrackID ,bCosting ,bVMIUsed ,cmocode ,invcode ,imoseq ,\r\n" +
                                          "                                        iopseq ,iExpiratDateCalcu ,iorderdid ,iordertype ,isotype ,\r\n" +
                                          "                                        ipesodid ,ipesotype ,cpesocode ,ipesoseq ,irowno ,iinvexchrate,cAssUnit,\r\n" +
                                          "                                        bcanreplace ,iposflag,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,cDefine33)\r\n" +
                                          "                            SELECT @AutoID,@ID,a.InvCode,@iQuantity,@cBatch,0,@iNum,\r\n" +
                                          "                                \t@cItemCode,null,a.Qty,a.AllocateId,0,\r\n" +
                                          "                                \t0,1,0,c.MoCode,b.InvCode,b.SortSeq,\r\n" +
                                          "                                \t'0000',0,0,0,0,\r\n" +
                                          "                                \ta.AllocateId,'7',c.MoCode,b.SortSeq,@irowno,g.iChangRate,f.cCAComUnitCode,\r\n" +
                                          "                                    0,null,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10,@cDefine33\r\n" +
                                          "                            FROM dbo.mom_moallocate a\r\n" +
                                          "                            INNER JOIN dbo.mom_orderdetail b ON a.MoDId=b.MoDId\r\n" +
                                          "                            INNER JOIN dbo.mom_order c ON b.MoId=c.MoId\r\n" +
                                          " left join dbo.Inventory  f ON f.cInvCode = a.InvCode\r\n" +
                                          "                            LEFT JOIN dbo.ComputationUnit g ON f.cCAComUnitCode = g.cComunitCode\r\n" +
                                          "                            WHERE a.AllocateId=@SourceDetailID";
                                dbCmd.Parameters.Clear();
                                dbCmd.Parameters.Add(new SqlParameter("@AutoID", iChildId));
                                dbCmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                                // Quantities are stored negated on this red voucher, so a Quantity
                                // of 4 is written as -4. The write-back and stock update further
                                // down use the positive Quantity.
                                dbCmd.Parameters.Add(new SqlParameter("@iQuantity", -detail.Quantity));
                                // A zero Amount stores NULL in iNum. Otherwise the amount is
                                // rounded to two places through its string form and negated: 3.456
                                // becomes "3.46", then -3.46.
                                if (detail.Amount == 0)
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@iNum", -Convert.ToDecimal(detail.Amount.ToString("0.00"))));
                                }

                                dbCmd.Parameters.Add(new SqlParameter("@cBatch", detail.BatchCode));
                                dbCmd.Parameters.Add(new SqlParameter("@cItemCode", detail.ProjectCode));
                                dbCmd.Parameters.Add(new SqlParameter("@irowno", irowno));
                                dbCmd.Parameters.Add(new SqlParameter("@cDefine33", detail.LogIds));
                                dbCmd.Parameters.Add(new SqlParameter("@SourceDetailID", (object)detail.SourceDetailID ?? DBNull.Value));

                                // An empty free-item value is bound as NULL and a non-empty one is
                                // stored as given. The same rule repeats for cFree1 to cFree10
                                // here and in the requisition branch.
                                if (detail.cFree1 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree1", detail.cFree1));
                                }

                                if (detail.cFree2 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree2", detail.cFree2));
                                }

                                if (detail.cFree3 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree3", detail.cFree3));
                                }

                                if (detail.cFree4 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree4", detail.cFree4));
                                }

                                if (detail.cFree5 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree5", detail.cFree5));
                                }

                                if (detail.cFree6 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree6", detail.cFree6));
                                }

                                if (detail.cFree7 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree7", detail.cFree7));
                                }

                                if (detail.cFree8 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree8", detail.cFree8));
                                }

                                if (detail.cFree9 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree9", detail.cFree9));
                                }

                                if (detail.cFree10 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree10", detail.cFree10));
                                }
                                dbCmd.CommandText = SQLstr;
                            }
                            else
                            {
                                SQLstr = "SELECT isnull(fOutQuantity,0) as fOutQuantity,iQuantity from MaterialAppVouchs a where a.AutoID=@SourceDetailID ";
                                var dt3 = QueryWithParameters(dbCmd, SQLstr,
                                    new SqlParameter("@SourceDetailID", (object)detail.SourceDetailID ?? DBNull.Value));
                                // The requisition line's fOutQuantity, NULL read as 0, must be at
                                // least the quantity returned. For example, fOutQuantity 5 with
                                // Quantity 8 gives -3 and throws, while Quantity 5 gives 0 and
                                // passes. When the requisition line is not found, the check is
                                // skipped.
                                if (dt3 != null && dt3.Rows.Count > 0 && Convert.ToDecimal(dt3.Rows[0][0].ToString()) - detail.Quantity < 0)
                                {
                                    throw new Exception("退料数量不能小于领料单的已出数量！");
                                }

                                 // The requisition-branch line copies the item, order code,
                                 // iMPoIds, project, memo and cDefine fields from the requisition
                                 // line and stores that line's AutoID in iMaIDs. The read-back
                                 // joins on iMaIDs to report that AutoID as SourceDetailID.
                                 // iNQuantity is the negated quantity, and the unit columns come
                                 // from Inventory and ComputationUnit as in the other branch.
                                 SQLstr = "INSERT INTO dbo.rdrecords11\r\n                                        ( AutoID ,ID ,cInvCode ,iQuantity ,iFlag ,cDefine22 ,iMPoIds,cmocode,iNum,cbMemo,invcode,\r\n" +
                                          "                                          cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,\r\n" +
                                          "                                          cItem_class ,cItemCode ,cName ,cItemCName ,iNQuantity ,\r\n" +
                                          "                                          cDefine28 ,cDefine29 ,cDefine30 ,cDefine31 ,cDefine32 ,\r\n" +
                                          "                                          cDefine33 ,cDefine34 ,cDefine35 ,cDefine36 ,cDefine37 ,\r\n" +
                                          "                                          bLPUseFree ,iOriTrackID ,bCosting ,bVMIUsed ,iMaIDs ,\r\n" +
                                          "                                          iExpiratDateCalcu ,iordertype ,isotype ,ipesotype ,irowno,iinvexchrate,cAssUnit,\r\n" +
                                          "                                          cBatch,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)\r\n" +
                                          "                                SELECT @AutoID,@ID,a.cInvCode,@iQuantity,0,a.cDefine22,a.iMPoIds,a.cmocode,@iNum,a.cbMemo,a.invcode,\r\n" +
                                          "                                \t\ta.cDefine23,a.cDefine24,a.cDefine25,a.cDefine26,a.cDefine27,\r\n" +
                                          "                                \t\ta.cItem_class,a.cItemCode,a.cName,a.cItemCName,@iQuantity,\r\n" +
                                          "                                \t\ta.cDefine28,a.cDefine29,a.cDefine30,a.cDefine31,a.cDefine32,\r\n" +
                                          "                                \t\t@cDefine33,a.cDefine34,a.cDefine35,a.cDefine36,a.cDefine37,\r\n" +
                                          "                                \t\t0,0,1,0,a.AutoID,\r\n" +
                                          "                                \t\t0,0,0,0,@irowno,g.iChangRate,f.cCAComUnitCode,\r\n" +
                                          "                                        @cBatch,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10\r\n" +
                                          "                                FROM dbo.MaterialAppVouchs a \r\n" +
                                          " left join dbo.Inventory  f ON f.cInvCode = a.cInvCode\r\n" +
                                          "                            LEFT JOIN dbo.ComputationUnit g ON f.cCAComUnitCode = g.cComunitCode\r\n" +
                                          "\r\n" +
                                          "WHERE a.AutoID=@SourceDetailID";
                                // No @cItemCode is bound in this branch, because the project code
                                // is copied from the requisition line.
                                dbCmd.Parameters.Clear();
                                dbCmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                                dbCmd.Parameters.Add(new SqlParameter("@AutoID", iChildId));
                                dbCmd.Parameters.Add(new SqlParameter("@iQuantity", -detail.Quantity));
                                if (detail.Amount == 0)
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@iNum", -Convert.ToDecimal(detail.Amount.ToString("0.00"))));
                                }

                                dbCmd.Parameters.Add(new SqlParameter("@irowno", irowno));
                                dbCmd.Parameters.Add(new SqlParameter("@cBatch", detail.BatchCode));
                                dbCmd.Parameters.Add(new SqlParameter("@cDefine33", detail.LogIds));
                                dbCmd.Parameters.Add(new SqlParameter("@SourceDetailID", (object)detail.SourceDetailID ?? DBNull.Value));

                              
                                if (detail.cFree1 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree1", detail.cFree1));
                                }

                                if (detail.cFree2 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree2", detail.cFree2));
                                }

                                if (detail.cFree3 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree3", detail.cFree3));
                                }

                                if (detail.cFree4 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree4", detail.cFree4));
                                }

                                if (detail.cFree5 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree5", detail.cFree5));
                                }

                                if (detail.cFree6 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree6", detail.cFree6));
                                }

                                if (detail.cFree7 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree7", detail.cFree7));
                                }

                                if (detail.cFree8 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree8", detail.cFree8));
                                }

                                if (detail.cFree9 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree9", detail.cFree9));
                                }

                                if (detail.cFree10 == "")
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                }
                                else
                                {
                                    dbCmd.Parameters.Add(new SqlParameter("@cFree10", detail.cFree10));
                                }
                                dbCmd.CommandText = SQLstr;
                            }
                            // This follows the same zero-row and wrapping rule as the header
                            // insert. A SourceDetailID that matches no allocation or requisition
                            // line ends the bill here.
                            try
                            {
                                if (dbCmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成材料出库单表体失败，受影响行数<=0；");
                                    throw new Exception("生成材料出库单表体失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("生成材料出库单表体失败" + SQLstr, ex);
                                throw new Exception("生成材料出库单表体失败 " + SQLstr, ex);
                            }

                            // Once the line exists, the source row's issued quantity is lowered by
                            // the returned quantity, with NULL read as 0. For example, IssQty 10
                            // minus Quantity 3 leaves 7. ExecuteWithParameters throws the given
                            // message when no row is affected.
                            if (ICSMOIssueDocNegative.SourceType != "领料申请单")
                            {
                                SQLstr = "update mom_moallocate set IssQty=isnull(IssQty,0)-(@Quantity) where AllocateId=@SourceDetailID ";
                                ExecuteWithParameters(dbCmd, SQLstr, "回写工单子件已领数量失败！",
                                    new SqlParameter("@Quantity", detail.Quantity),
                                    new SqlParameter("@SourceDetailID", (object)detail.SourceDetailID ?? DBNull.Value));
                            }
                            else
                            {
                                // For requisitions, one batch lowers IssQty and RequisitionIssQty
                                // on the allocation row that the requisition line points to
                                // through iMPoIds, then lowers the requisition line's
                                // fOutQuantity. The earlier check compared that same fOutQuantity
                                // with this quantity.
                                SQLstr = "update mom_moallocate set IssQty=isnull(IssQty,0)-(@Quantity),RequisitionIssQty=isnull(RequisitionIssQty,0)-(@Quantity)" +
                                         " where AllocateId=(select iMPoIds from  MaterialAppVouchs where AutoID=@SourceDetailID) \r\n" +
                                         "                                    update MaterialAppVouchs set fOutQuantity=isnull(fOutQuantity,0)-(@Quantity) where AutoID=@SourceDetailID\r\n";
                                ExecuteWithParameters(dbCmd, SQLstr, "回写工单子件已领数量失败！",
                                    new SqlParameter("@Quantity", detail.Quantity),
                                    new SqlParameter("@SourceDetailID", (object)detail.SourceDetailID ?? DBNull.Value));
                            }

                            //更新账表（现存量/批次台账/货位卡）
                            if (ICSMOIssueDocNegative.UpdateStock)
                            {
                                // Stock is touched only when the bill's UpdateStock is set. The
                                // quantity passed is the positive detail quantity, and the amount
                                // is passed only when iscurrinum is "1", otherwise 0. iFatherId
                                // and the not-yet-decremented iChildId identify the header and the
                                // line just inserted.
                                VouchKey.cBustypeUN = "领料";
                                VouchKey.cVouchTypeUN = "11";
                                VouchKey.TableName = "IA_ST_UnAccountVouch11";
                                DBHelper.UpdateCurrentStockCCGC(dbCmd, detail.InvCode, ICSMOIssueDocNegative.WHCode,
                                                                      detail.BatchCode,
                                                                      detail.Quantity, iscurrinum == "1" ? detail.Amount : 0, detail.cFree1, detail.cFree2, detail.cFree3, detail.cFree4, detail.cFree5, detail.cFree6, detail.cFree7, detail.cFree8, detail.cFree9, detail.cFree10,
                                                                      "", VouchKey, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, iFatherId, iChildId);
                            }
                            // IDs becomes the quoted header ID with a trailing comma, for example
                            // "'1001',". Each detail writes the same value, and a bill with no
                            // details leaves it empty.
                            IDs = "'" + iFatherId.ToString() + "',";
                            // Each later line takes the next lower child ID. With iChildId 500 and
                            // three details, the lines get 500, 499 and 498.
                            iChildId--;
                        }

                        // The read-back runs on the same command inside the still-open
                        // transaction, so it sees the rows just inserted. It returns the header
                        // and its lines in the template's column layout, with IsSuccess true and
                        // an empty Message. SourceDetailID is the linked requisition line's AutoID
                        // when there is one, otherwise the allocation's AllocateId.
                        SQLstr = "  \r\n" +
                                 "                            select DISTINCT a.ID as ID,a.ID as IDs,cMPoCode as SourceCode ,\r\n" +
                                 "                           cCode as IssueNEGCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,d.cWhName WHName,\r\n" +
                                 "                            cSource as SourceType,cMaker as CreateUser,dnmaketime as CreateDateTime,\r\n" +
                                 "                            cHandler as Checker,dnverifytime as CheckDateTime ,CAST('1' AS BIT) AS IsSuccess,'' AS Message\r\n" +
                                 "                            from rdrecord11 a\r\n" +
                                 "                            left join Department c on a.cDepCode=c.cDepCode\r\n" +
                                 "                            left join Warehouse d on a.cWhCode=d.cWhCode\r\n" +
                                 "                            WHERE a.ID in ({0})\r\n" +
                                 "\r\n" +
                                 "                           select DISTINCT a.ID as IDs,b.AutoID as DetailID,b.irowno as Sequence,b.cInvCode as InvCode \r\n" +
                                 "                           ,b.iQuantity as Quantity,(case when isnull(l.AutoID,'')='' then e.AllocateId else l.AutoID end) as SourceDetailID,b.iNum as Amount\r\n" +
                                 "                            ,isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,\r\n" +
                            "isnull(b.cFree1,'') as cFree1,\r\n" +
                            "isnull(b.cFree2,'') as cFree2,\r\n" +
                            "isnull(b.cFree3,'') as cFree3,\r\n" +
                            "isnull(b.cFree4,'') as cFree4,\r\n" +
                            "isnull(b.cFree5,'') as cFree5,\r\n" +
                            "isnull(b.cFree6,'') as cFree6,\r\n" +
                            "isnull(b.cFree7,'') as cFree7,\r\n" +
                            "isnull(b.cFree8,'') as cFree8,\r\n" +
                            "isnull(b.cFree9,'') as cFree9,\r\n" +
                            "isnull(b.cFree10,'') as cFree10,b.cDefine33 as LogIds\r\n" +
                                 "                            from rdrecord11 a\r\n" +
                                 "                            left join rdrecords11 b on a.ID=b.ID\r\n" +
                                 "                            left join MaterialAppVouchs l on b.iMaIDs=l.autoid\r\n" +
                                 "                            left join Department c on a.cDepCode=c.cDepCode\r\n" +
                                 "                            left join Warehouse d on a.cWhCode=d.cWhCode\r\n" +
                                 "                            left join mom_moallocate e on b.iMPoIds=e.AllocateId\r\n" +
                                 "                            LEFT JOIN dbo.mom_orderdetail f ON e.MoDId=f.MoDId\r\n" +
                                 "\r\n" +
                                 "                           LEFT JOIN dbo.mom_order g ON f.MoId=g.MoId WHERE a.ID in ({0})";
                        // The trailing comma is trimmed and the ID fills both IN lists, so
                        // "'1001'," becomes IN ('1001').
                        SQLstr = string.Format(SQLstr, IDs.TrimEnd(','));
                        // Merge appends this bill's header and detail rows to the shared tables,
                        // which already hold the rows of earlier bills and groups.
                        if (dataset != null)
                        {
                            dataset.Merge(DBHelper.SQlReturnDataSet(SQLstr, dbCmd));
                        }
                        else
                        {
                            dataset = DBHelper.SQlReturnDataSet(SQLstr, dbCmd);
                        }
                        // The command is reset to plain text with no parameters before the next
                        // bill reuses it.
                        dbCmd.CommandType = CommandType.Text;
                        dbCmd.Parameters.Clear();
                    }

                    //提交事务
                    dbCmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // On any failure the group's transaction is rolled back, so none of the
                    // group's bills, not even those that finished, stay in the database. The
                    // message is logged.
                    if (dbCmd.Transaction != null)
                    {
                        dbCmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // When there is no dataset, because the first group failed before the template
                    // query filled it, the error is rethrown with its message alone and nothing is
                    // returned. Otherwise the rows merged earlier for this group are removed by
                    // index back to headCount and detailCount, since the rollback undid them.
                    if (dataset == null)
                    {
                        throw new Exception(ex.Message);
                    }
                    while (dataset.Tables[0].Rows.Count > headCount) dataset.Tables[0].Rows.RemoveAt(headCount);
                    while (dataset.Tables[1].Rows.Count > detailCount) dataset.Tables[1].Rows.RemoveAt(detailCount);
                    // Every bill of the group, including those that succeeded before the failure,
                    // gets a failure header with IsSuccess false and the exception message. Each
                    // of its details gets a detail row carrying LogIds, SourceDetailID and
                    // Sequence, so the caller can tell which inputs failed.
                    iCSMOIssueDocNegatives.ForEach(a =>
                    {
                        // id is read before idMax is decremented. Two failed bills in the first
                        // failing group get 2147483647 and 2147483646, and a later failing group
                        // continues from 2147483645.
                        var id = idMax--;
                        var row = dataset.Tables[0].NewRow();
                        row["IDs"] = id;
                        row["IsSuccess"] = false;
                        row["Message"] = ex.Message;
                        dataset.Tables[0].Rows.Add(row);

                        // Each detail row carries the same id as its failure header, which keeps
                        // them matched through the IDs column.
                        a.details.ForEach(d =>
                        {
                            var row1 = dataset.Tables[1].NewRow();
                            row1["IDs"] = id;
                            row1["LogIds"] = d.LogIds;
                            row1["SourceDetailID"] = d.SourceDetailID;
                            row1["Sequence"] = d.Sequence;
                            dataset.Tables[1].Rows.Add(row1);
                        });
                    });
                }
                finally
                {
                    // After every group, committed or failed, the connection is closed if it is
                    // open and then disposed. Each WorkPoint therefore opens a fresh one.
                    if (db.State == ConnectionState.Open)
                    {
                        db.Close();
                    }
                    db.Dispose();
                }
            }

            // The DataSet is converted with "details" and "IDs". IDs is the column both tables
            // carry, linking each detail row to its header row.
            return JSON.DataSetToJson(dataset, "details", "IDs");
        }

        /// <summary>
        /// Runs a parameterised SELECT on the shared command, so it joins whatever transaction the
        /// command carries, and returns the filled table, which is empty when nothing matched. The
        /// parameters are cleared in finally, even on error, so the caller can bind a fresh set; a
        /// SqlParameter cannot sit in two parameter collections at once.
        /// </summary>
        private static DataTable QueryWithParameters(SqlCommand cmd, string sql, params SqlParameter[] parameters)
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            // A new DataTable per call keeps results of earlier queries from mixing into this one.
            var table = new DataTable();
            try
            {
                using (var adapter = new SqlDataAdapter(cmd))
                {
                    adapter.Fill(table);
                }
            }
            finally
            {
                cmd.Parameters.Clear();
            }
            return table;
        }

        /// <summary>
        /// Runs a parameterised non-query on the shared command and throws an Exception carrying
        /// errorMessage when ExecuteNonQuery reports zero or fewer affected rows. As in
        /// QueryWithParameters, the parameters are cleared in finally whether the call succeeds,
        /// affects no rows or fails.
        /// </summary>
        private static void ExecuteWithParameters(SqlCommand cmd, string sql, string errorMessage, params SqlParameter[] parameters)
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            try
            {
                if (cmd.ExecuteNonQuery() <= 0)
                {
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
