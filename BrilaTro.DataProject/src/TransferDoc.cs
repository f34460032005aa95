/*
 * Posts warehouse transfers into each site's ERP database through four public entry points that
 * share one pattern. Each entry point groups its bills by WorkPoint, opens one connection and
 * transaction per site, and runs every statement through one SqlCommand whose parameters are
 * cleared and rebuilt between steps. For each bill the steps run in this order: an optional
 * consolidation check, creating or locating the transfer order, verifying it, reserving keys with
 * DBHelper.GetAllCode, and inserting stock record headers and lines, with optional stock updates
 * per line. ConfirmTrans for existing orders writes failures into each bill's details, while the
 * creating paths rethrow and return the created orders as nested JSON.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using BrilaTro.Common;
using BrilaTro.Entity;
using Newtonsoft.Json;
using log4net;


namespace BrilaTro.DataProject
{
    /// <summary>
    /// Posts warehouse transfer orders into the ERP database of each site: it verifies transfer
    /// orders and writes the matching stock-out (RdRecord09/rdrecords09) and stock-in
    /// (RdRecord08/rdrecords08) records. Each distinct WorkPoint gets its own connection and
    /// transaction.
    /// </summary>
    public class TransferDoc
    {
        /// <summary>
        /// A log4net logger named after this class. The inner catch blocks write the failing SQL
        /// here and then throw a generic message, so the SQL text appears only in this log and
        /// never in what the caller receives.
        /// </summary>
        static ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Holds a format string; {0} is replaced with the WorkPoint, so each site connects to its
        /// own database.
        /// </summary>
        static string connString = System.Configuration.ConfigurationManager.AppSettings["ERPConnStr"];
        /// <summary>
        /// Each document takes its database name from the WorkPoint into a local value, so this
        /// configured value is not used for posting.
        /// </summary>
        static string ERPDB = System.Configuration.ConfigurationManager.AppSettings["ERPDB"];
        /// <summary>
        /// Read once when the class loads. Each stock update compares it with the exact text "1",
        /// so a missing key (null) or any other text such as "true" sends a piece count of 0 while
        /// the quantity still moves.
        /// </summary>
        static string iscurrinum = System.Configuration.ConfigurationManager.AppSettings["iscurrinum"];
        static string Type = System.Configuration.ConfigurationManager.AppSettings["Type"];
        /// <summary>
        /// Compared with the exact text "是". A missing key gives null and, like any other text,
        /// skips the consolidation check in the three entry points that consult this setting.
        /// </summary>
        static string isArrange = System.Configuration.ConfigurationManager.AppSettings["isArrange"];
        /// <summary>
        /// A '~'-separated list that must have at least seven segments. Index 0 is the transfer
        /// type, 1 its key series, 2 the out business type, 3 the in type, 4 the out voucher type,
        /// 5 and 6 are further card and key series.
        /// </summary>
        static string CRNALL = System.Configuration.ConfigurationManager.AppSettings["TransDCRDNAME"];
        static string IsTimeREP = System.Configuration.ConfigurationManager.AppSettings["IsTimeREP"];
        /// <summary>
        /// Parsed with Convert.ToDateTime at each use, under the current culture, so it must be a
        /// date string that parses there. A missing key gives null, which converts to
        /// DateTime.MinValue. That year never matches the current one and the value lies in the
        /// past, so the current time is used.
        /// </summary>
        static string TimeREP = System.Configuration.ConfigurationManager.AppSettings["TimeREP"];

        /// <summary>
        /// Verifies existing transfer orders by ID and posts their stock-out and stock-in records.
        /// Failures are written into each bill's details instead of being thrown, so one failing
        /// site does not stop the others. The result is always the input list, serialized.
        /// </summary>
        public string ConfirmTrans(List<LANTAVIATransferDoc> Bills)
        {
            // The placeholders are created empty so that the catch and finally blocks can use conn
            // and cmd even when the first site fails before they are replaced. Each site then gets
            // a fresh connection and command.
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            // An empty list is rejected before any connection is opened.
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // The bill list is logged after the empty check and before any connection opens, so a
            // batch that then fails on every site is still on record.
            LogInfo(Bills);
            // One transaction per site: all bills of a site commit together or roll back together,
            // and sites are independent of each other.
            foreach (var workpoint in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    // The site's bills keep their input order and share the connection,
                    // transaction and command created below. A later bill therefore sees the
                    // uncommitted rows written by earlier bills of the same site.
                    List<LANTAVIATransferDoc> bills = Bills.Where(a => a.WorkPoint == workpoint).ToList();
                    // The connection string is built from the configured format and this
                    // WorkPoint. If building or opening it fails, the catch below marks this
                    // site's bills as failed and the loop moves on to the next site.
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, workpoint));
                    conn.Open();
                    // The transaction is started before the command exists, and the command is
                    // then bound to it. Every statement of this site, including the DBHelper calls
                    // that receive cmd, goes through that one command.
                    SqlTransaction st = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = st;
                    cmd.Connection = conn;
                    foreach (var transDoc in bills)
                    {
                        // When isArrange is "是", nothing is posted while the ERP is consolidating
                        // on-hand stock. The check runs inside the open transaction.
                        if (isArrange == "是")
                        {
                            if (!DBHelper.IsInventoryConsolidation(cmd, transDoc.WorkPoint))
                            {
                                throw new Exception("U8正在整理现存量，请稍后再试");
                            }

                        }

                        // The WorkPoint must contain '_'. The part after the first '_' names the
                        // ERP database passed to key allocation; without it, indexing [1] throws.
                        string ERPDB = transDoc.WorkPoint.Split('_')[1];
                        string mysql = "";
                        LANTAVIAUserInfo cUserInfo = new LANTAVIAUserInfo();
                        // The user record looked up for the bill's User supplies UserName. That
                        // name is written as the verifier of the order and as the maker and
                        // handler of both stock records this bill produces.
                        cUserInfo = DBHelper.GetPersonInfo(transDoc.User, cmd);
                        // Both codes are filled from the stored order below. The stock-out update
                        // later takes stock out of OutWDHCode, and the stock-in update puts it
                        // into InWHCode.
                        string InWHCode = string.Empty;
                        string OutWDHCode = string.Empty;
                        // The ID is passed through SqlText, so a single quote inside it is doubled
                        // instead of closing the literal.
                        mysql = "select * from dbo.TransVouch where ID='" + SqlText(transDoc.ID) + "';";
                        // Only the first row is read. Its verifier, its two warehouse codes and
                        // its existence decide whether this bill goes on to posting.
                        DataTable dt = DBHelper.SQlReturnData(mysql, cmd);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            // A non-empty cVerifyPerson means the order has already been verified.
                            // Posting it again would duplicate stock movements, so it is refused.
                            if (!string.IsNullOrEmpty(dt.Rows[0]["cVerifyPerson"].ToString()))
                            {
                                throw new Exception("调拨单ID：" + transDoc.ID + "不是开立状态！");
                            }
                            // The warehouse codes are read from the stored order, so the stock
                            // updates follow what the order itself records.
                            InWHCode = dt.Rows[0]["cIWhCode"].ToString();
                            OutWDHCode = dt.Rows[0]["cOWhCode"].ToString();
                            // Both codes go into one IN query. The check below counts the returned
                            // rows, so it cannot tell which of the two warehouses is missing, only
                            // that fewer than two were found.
                            mysql = string.Format("select * from Warehouse where cWhCode in ('{0}','{1}')", dt.Rows[0]["cOWhCode"].ToString(), dt.Rows[0]["cIWhCode"].ToString());
                            DataTable WHdt = DBHelper.SQlReturnData(mysql, cmd);
                            // Two warehouse rows are required. If the in and out codes are the
                            // same, the IN list matches only one row, and the order is rejected.
                            if (WHdt == null || WHdt.Rows.Count <= 1)
                            {
                                throw new Exception("调拨单中转入或者转出仓库不存在！");
                            }
                        }
                        else
                        {
                            throw new Exception("调拨单ID：" + transDoc.ID + "在U8中不存在！");
                        }
                        // This statement stamps the verify date from the database server clock.
                        // The @GETDATE parameter built below is not used here, and it is cleared
                        // before the next insert.
                        mysql = "UPDATE dbo.TransVouch SET cVerifyPerson='" + SqlText(cUserInfo.UserName) + "' ,dVerifyDate=CONVERT(VARCHAR(50),GETDATE(),112),dnverifytime=GETDATE() WHERE ID='" + SqlText(transDoc.ID) + "'";
                        // The posting date override: with IsTimeREP "1", a past TimeREP in the
                        // current month moves the posting date to day 1 of the next month, keeping
                        // TimeREP's time of day. For example, a TimeREP on day 25 at 18:00, seen
                        // after that moment, gives day 1 of the following month at 18:00. A
                        // TimeREP still ahead in this month uses now. A TimeREP month before the
                        // current month uses now, and otherwise TimeREP itself is used.
                        if (IsTimeREP == "1")
                        {
                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            else
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                        }
                        else
                        {

                            // Without the override, @GETDATE is the current local time as text in
                            // yyyy-MM-dd HH:mm:ss form, for example 14:05:09 on the current day.
                            cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                        }


                        cmd.CommandText = mysql;
                        try
                        {
                            // A failure is logged with its SQL and replaced by a generic message.
                            // The outer catch then rolls back the site and writes that message
                            // into every detail of this site's bills.
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            log.Error("审核调拨单失败！异常：" + e.Message + "；\r\n SQL:" + mysql);
                            throw new Exception("程序异常，请联系开发人员！");
                        }
                        // The lines are read after the verify update, in the same transaction.
                        // Each row's AutoID, quantity, piece count, batch and free items then
                        // drive the record lines and stock updates below.
                        mysql = "select * from dbo.TransVouchs where ID='" + SqlText(transDoc.ID) + "';";
                        DataTable dtv = DBHelper.SQlReturnData(mysql, cmd);
                        // The split result must have at least seven entries, or the indexing below
                        // throws inside the transaction, which is then rolled back.
                        string[] CRNs = CRNALL.Split('~');
                        string BusType = CRNs[2];
                        string InType = CRNs[3];
                        string OutType = CRNs[4];

                        string OutXh = CRNs[5];
                        string InXh = CRNs[6];

                        // The value that GetCardNumber returns for segment 4 is used for the
                        // stock-out code generation and for finding the stock-out default
                        // template.
                        string OutDJLX = DBHelper.GetCardNumber(OutType, cmd);
                        // The stock-in value is looked up from segment 5. It is used for the
                        // stock-in code generation and template lookup further down.
                        string InDJLX = DBHelper.GetCardNumber(OutXh, cmd);

                        // One VouchKey is reused for every stock-out stock update of this bill.
                        // Its three fields are set again before each call.
                        VouchKey vk = new VouchKey();
                        // One child key is reserved per transfer line. The count must match the
                        // number of rows inserted below, or the keys will overlap with those of
                        // other documents.
                        int num = dtv.Rows.Count;
                        // Keys are reserved in the database named by the WorkPoint, under segment
                        // 6, for num lines. An order with no lines asks for 0 and then writes a
                        // stock-out header without lines.
                        Dictionary<string, int> keys = DBHelper.GetAllCode(ERPDB, InXh, num.ToString(), transDoc.WorkPoint, cmd);
                        // iFatherId becomes the record header ID. iChildId is the highest reserved
                        // line ID, and the line loop counts down from it.
                        int FatherID = Convert.ToInt32(keys["iFatherId"].ToString());
                        int ChildID = Convert.ToInt32(keys["iChildId"].ToString());
                        // bt is taken once and passed as text to both the stock-out and the
                        // stock-in code generation, so both codes are generated for the same
                        // moment.
                        DateTime bt = DateTime.Now;
                        // RdCode comes from segment 2. It feeds the code generator and is also
                        // written into the stock-out header's cRdCode.
                        string RdCode = DBHelper.GetRDCode(BusType, cmd);
                        // The fixed user name "admin" is passed to the code generator here, not
                        // the caller's user. The caller's name goes only into the handler and
                        // maker columns.
                        string code = DBHelper.GetAllRDCode(OutDJLX, bt.ToString(), "admin", RdCode, transDoc.WorkPoint, cmd);
                        // Codes are regenerated until one is not already used in RdRecord09. The
                        // generator can return a code that is taken, and the insert must not reuse
                        // it.
                        int isRepetition = 0;
                        // isRepetition works as a flag. The first candidate with no RdRecord09
                        // match sets it to 1 and ends the loop, and each taken candidate triggers
                        // one more generator call.
                        while (isRepetition == 0)
                        {
                            mysql = "SELECT *  FROM dbo.RdRecord09 WHERE cCode='" + code + "'";
                            DataTable cheDt = DBHelper.SQlReturnData(mysql, cmd);
                            if (cheDt != null && cheDt.Rows.Count > 0)
                            {
                                code = DBHelper.GetAllRDCode(OutDJLX, bt.ToString(), "admin", RdCode, transDoc.WorkPoint, cmd);
                            }
                            else
                            {
                                isRepetition++;
                            }
                        }
                        // The default template of the stock-out kind is looked up here and added
                        // below as @VT_ID.
                        string OutTempCode = DBHelper.GetDefaultTemplate(OutDJLX, cmd);
                        // The header is built from the transfer order row itself, so the business
                        // code, out warehouse and out department always come from TransVouch, not
                        // from the request.
                        mysql = @"INSERT INTO dbo.RdRecord09
        (ID,bRdFlag,cVouchType,cBusType,cSource,cBusCode,cWhCode,dDate,cCode,cRdCode,
        cHandler,cMemo,bTransFlag,cMaker,dVeriDate,bpufirst,biafirst,VT_ID,bIsSTQc,bOMFirst,
        bFromPreYear,bIsComplement,iDiscountTaxType,ireturncount,
        iverifystate,iswfcontrolled,dnmaketime,dnverifytime,bredvouch,cSourceLs,cDepCode)

        SELECT @ID,'0','09','调拨出库','调拨',a.cTVCode,cOWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,
        @cHandler,@cMemo,'0',@cMaker,CONVERT(NVARCHAR(10),@GETDATE,23),'0','0',
        '85','0','0','0','0','0','0','0','0',@GETDATE,@GETDATE,'0','1',cODepCode from dbo.TransVouch a WHERE ID='" + SqlText(transDoc.ID) + "' ";
                        // Parameters are cleared because the @GETDATE added for the verify update
                        // would otherwise be added twice and fail.
                        cmd.Parameters.Clear();
                        // @ID is the reserved header key. Every line below uses the same value as
                        // its ID, which ties the lines to this header.
                        cmd.Parameters.Add(new SqlParameter("@ID", FatherID));
                        cmd.Parameters.Add(new SqlParameter("@cCode", code));
                        cmd.Parameters.Add(new SqlParameter("@cHandler", cUserInfo.UserName));
                        // @cMemo is always empty, and cHandler and cMaker both carry the same user
                        // name.
                        cmd.Parameters.Add(new SqlParameter("@cMemo", ""));
                        cmd.Parameters.Add(new SqlParameter("@cMaker", cUserInfo.UserName));
                        cmd.Parameters.Add(new SqlParameter("@VT_ID", OutTempCode));
                        cmd.Parameters.Add(new SqlParameter("@cRdCode", RdCode));
                        // The override is recomputed here instead of reusing an earlier value, so
                        // each header reads DateTime.Now on its own.
                        if (IsTimeREP == "1")
                        {
                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            else
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                        }
                        else
                        {

                            cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                        }

                        // The statement runs inside the site transaction, so a later failure
                        // anywhere in this bill or in a later bill of the same site removes this
                        // header as well.
                        cmd.CommandText = mysql;
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            log.Error("生成其他出库单失败！调拨单ID：" + transDoc.ID + "；异常：" + e.Message + "；SQL：\r\n" + mysql);
                            throw new Exception("程序异常，请联系开发人员！");
                        }

                        string mysql1 = "";
                        // Every line of the transfer order is copied one to one. iTrIds points
                        // each stock-out line back to its TransVouchs AutoID.
                        for (int i = 0; i < dtv.Rows.Count; i++)
                        {


                            // Each line copies inventory, quantity, count, unit, exchange rate,
                            // batch, costs, row number and all ten free items from one TransVouchs
                            // row, selected by its AutoID. If the row is not found, nothing is
                            // inserted for it.
                            mysql1 = @"INSERT INTO dbo.rdrecords09
                        (AutoID,ID,cInvCode,iQuantity,iSOutQuantity,iSOutNum,iFlag,iTrIds,iNQuantity,iNum,cAssUnit,iinvexchrate,
                        cMassUnit,bLPUseFree,iRSRowNO,iOriTrackID,bCosting,bVMIUsed,iExpiratDateCalcu,iordertype,irowno,cbaccounter,cBatch,iPUnitCost,iPPrice,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                        SELECT @AutoID,@ID,cInvCode,a.iTVQuantity,'0','0','0',a.AutoID,iTVQuantity,iTVNum,cAssUnit,iinvexchrate,
                         '0','0','0','0','1','0','0','0',a.irowno,null,cTVBatch,iTVPCost,iTVPPrice ,a.cFree1,a.cFree2,a.cFree3,a.cFree4,a.cFree5,a.cFree6,a.cFree7,a.cFree8,a.cFree9,a.cFree10
                         from TransVouchs a
                        inner join TransVouch b on a.ID=b.ID
                        where a.autoid='" + dtv.Rows[i]["AutoID"].ToString() + "' ;";
                            // Parameters are cleared for each line, so @AutoID and @ID are added
                            // fresh each time, with ChildID holding the current line key.
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@AutoID", ChildID));
                            cmd.Parameters.Add(new SqlParameter("@ID", FatherID));
                            cmd.CommandText = mysql1;
                            try
                            {
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                log.Error("生成其他出库单表体失败！调拨单ID：" + transDoc.ID + "；异常：" + e.Message + "；SQL：\r\n" + mysql1);
                                throw new Exception("程序异常，请联系开发人员！");
                            }


                            // Each rdrecords09 line needs a matching rdrecords09sub row with the
                            // same AutoID and ID. This insert has no separate error logging, so a
                            // failure here rolls back the whole site through the outer catch.
                            mysql = @"INSERT INTO dbo.rdrecords09sub
                                ( AutoID , ID ,iBG_Ctrl , iBGSTSum )
                                values('" + ChildID.ToString() + "','" + FatherID.ToString() + "',0,0)";
                            cmd.CommandText = mysql;
                            cmd.ExecuteNonQuery();
                            // Stock is updated only when the caller asks for it. The record lines
                            // are written either way.
                            if (transDoc.UpdateStock)
                            {
                                // These three fields tell UpdateCurrentStockCCGC the business
                                // type, voucher type and table for this stock-out. Here they carry
                                // the 09 values.
                                vk.cBustypeUN = "调拨出库";
                                vk.cVouchTypeUN = "09";
                                vk.TableName = "IA_ST_UnAccountVouch09";
                                // iTVNum is read as text, so a NULL piece count in the database
                                // arrives as an empty string.
                                string sTVNumiTVNum = dtv.Rows[i]["iTVNum"].ToString();
                                // An empty iTVNum (a NULL in the database) is treated as 0, so
                                // Convert.ToDecimal does not fail on an empty string.
                                if (sTVNumiTVNum == "")
                                    sTVNumiTVNum = "0";
                                // The stock-out is passed as a negative quantity on the out
                                // warehouse. The piece count is moved only when iscurrinum is "1".
                                DBHelper.UpdateCurrentStockCCGC(cmd, dtv.Rows[i]["cInvCode"].ToString(), OutWDHCode, dtv.Rows[i]["cTVBatch"].ToString(), -Convert.ToDecimal(dtv.Rows[i]["iTVQuantity"].ToString()),
                                    iscurrinum == "1" ? -Convert.ToDecimal(sTVNumiTVNum) : 0,
                                    dtv.Rows[i]["cFree1"].ToString(), dtv.Rows[i]["cFree2"].ToString(), dtv.Rows[i]["cFree3"].ToString(), dtv.Rows[i]["cFree4"].ToString(), dtv.Rows[i]["cFree5"].ToString(), dtv.Rows[i]["cFree6"].ToString(), dtv.Rows[i]["cFree7"].ToString(), dtv.Rows[i]["cFree8"].ToString(), dtv.Rows[i]["cFree9"].ToString(), dtv.Rows[i]["cFree10"].ToString(),
                                    "", vk, "", "", "", "", 0, 0, 0, 0, 0, 0,
                                    transDoc.UpdateTodoQuantity ? -1 * Convert.ToDecimal(dtv.Rows[i]["iTVQuantity"].ToString()) : 0, transDoc.UpdateTodoQuantity ? -1 * Convert.ToDecimal(sTVNumiTVNum) : 0,
                                    FatherID, ChildID);

                            }
                            // Line IDs are used from the top down. For example, iChildId 1005 with
                            // 3 lines gives 1005, 1004 and 1003, which is exactly the reserved
                            // block.
                            ChildID -= 1;
                        }
                        // A separate VouchKey is used for the stock-in, so the stock-out values
                        // set on vk do not carry over.
                        VouchKey vk1 = new VouchKey();
                        // The stock-in reserves as many child keys as there are transfer lines,
                        // the same count as the stock-out.
                        int num1 = dtv.Rows.Count;
                        // A separate key block is reserved for the stock-in record, so its header
                        // and line IDs never collide with the stock-out ones just used.
                        Dictionary<string, int> keys1 = DBHelper.GetAllCode(ERPDB, InXh, num1.ToString(), transDoc.WorkPoint, cmd);
                        // FatherID1 becomes the stock-in header ID, and ChildID1 the highest of
                        // its reserved line IDs. ChildID1 counts down per line, as on the
                        // stock-out side.
                        int FatherID1 = Convert.ToInt32(keys1["iFatherId"].ToString());
                        int ChildID1 = Convert.ToInt32(keys1["iChildId"].ToString());
                        // The stock-in receive/dispatch code comes from segment 3. It feeds both
                        // the code generator and the header's cRdCode.
                        string code1RdCode = DBHelper.GetRDCode(InType, cmd);
                        // The same bt as for the stock-out code is passed here, so both codes are
                        // generated for one moment.
                        string code1 = DBHelper.GetAllRDCode(InDJLX, bt.ToString(), "admin", code1RdCode, transDoc.WorkPoint, cmd);
                        int isRepetition1 = 0;
                        // The same uniqueness loop as for the stock-out code, checked against
                        // RdRecord08.
                        while (isRepetition1 == 0)
                        {
                            mysql = "SELECT *  FROM dbo.RdRecord08 WHERE cCode='" + code1 + "'";
                            DataTable cheDt = DBHelper.SQlReturnData(mysql, cmd);
                            if (cheDt != null && cheDt.Rows.Count > 0)
                            {
                                code1 = DBHelper.GetAllRDCode(InDJLX, bt.ToString(), "admin", code1RdCode, transDoc.WorkPoint, cmd);
                            }
                            else
                            {
                                isRepetition1++;
                            }
                        }
                        // The default template of the stock-in kind is looked up here and written
                        // as the header's VT_ID.
                        string InTempCode = DBHelper.GetDefaultTemplate(InDJLX, cmd);
                        // The stock-in header is written with bRdFlag '1' and voucher type '08'.
                        // It takes its warehouse and department from the in side of the order
                        // (cIWhCode, cIDepCode).
                        mysql = @"INSERT INTO dbo.RdRecord08
                        (ID,bRdFlag,cVouchType,cBusType,cSource,cBusCode,cWhCode,dDate,cCode,cRdCode,
                        cHandler,cMemo,bTransFlag,cMaker,dVeriDate,bpufirst,biafirst,VT_ID,bIsSTQc,bOMFirst,
                        bFromPreYear,bIsComplement,iDiscountTaxType,ireturncount,
                        iverifystate,iswfcontrolled,dnmaketime,dnverifytime,bredvouch,cSourceLs,cDepCode)

                         SELECT @ID,'1','08','调拨入库','调拨',a.cTVCode,cIWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,
                        @cHandler,@cMemo,'0',@cMaker,CONVERT(NVARCHAR(10),@GETDATE,23),'0','0',
                        @VT_ID,'0','0','0','0','0','0','0','0',@GETDATE,@GETDATE,'0','1',cIDepCode from dbo.TransVouch a WHERE ID='" + SqlText(transDoc.ID) + "' ";
                        // Parameters are cleared again so that none of the stock-out values
                        // remain. @GETDATE is then added exactly once for this header.
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SqlParameter("@ID", FatherID1));
                        cmd.Parameters.Add(new SqlParameter("@cCode", code1));
                        cmd.Parameters.Add(new SqlParameter("@cHandler", cUserInfo.UserName));
                        cmd.Parameters.Add(new SqlParameter("@cMemo", ""));
                        cmd.Parameters.Add(new SqlParameter("@cMaker", cUserInfo.UserName));
                        cmd.Parameters.Add(new SqlParameter("@VT_ID", InTempCode));
                        cmd.Parameters.Add(new SqlParameter("@cRdCode", code1RdCode));
                        if (IsTimeREP == "1")
                        {
                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            else
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                        }
                        else
                        {

                            cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                        }

                        cmd.CommandText = mysql;
                        try
                        {
                            // A failure logs the SQL, and the outer catch then rolls back
                            // everything already written for this site, including the stock-out
                            // record.
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            log.Error("生成其他入库单表头失败！调拨单ID：" + transDoc.ID + ";异常：" + e.Message + "；SQL：\r\n" + mysql);
                            throw new Exception("程序异常，请联系开发人员！");
                        }

                        // The stock-in lines are written in the same row order as dtv, so each
                        // stock-in line mirrors the stock-out line written from the same transfer
                        // line.
                        for (int i = 0; i < dtv.Rows.Count; i++)
                        {


                            // This is the same line copy as on the stock-out side, but it goes
                            // into rdrecords08 and gets no sub-table row.
                            mysql1 = @"INSERT INTO dbo.rdrecords08
                        (AutoID,ID,cInvCode,iQuantity,iSOutQuantity,iSOutNum,iFlag,iTrIds,iNQuantity,iNum,cAssUnit,iinvexchrate,
      cMassUnit,bLPUseFree,iRSRowNO,iOriTrackID,bCosting,bVMIUsed,iExpiratDateCalcu,iordertype,irowno,cbaccounter,cBatch,iPUnitCost,iPPrice,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                        SELECT @AutoID,@ID,cInvCode,a.iTVQuantity,'0','0','0',a.AutoID,iTVQuantity,iTVNum,cAssUnit,iinvexchrate,
      '0','0','0','0','1','0','0','0',@irowno,null,cTVBatch,iTVPCost,iTVPPrice ,a.cFree1,a.cFree2,a.cFree3,a.cFree4,a.cFree5,a.cFree6,a.cFree7,a.cFree8,a.cFree9,a.cFree10
                        from TransVouchs a
                        inner join  TransVouch b on a.ID=b.ID
                       where a.autoid='" + dtv.Rows[i]["AutoID"].ToString() + "';";
                            // Cleared for each line so that the three parameters below are added
                            // fresh.
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@AutoID", ChildID1));
                            cmd.Parameters.Add(new SqlParameter("@ID", FatherID1));
                            // Here the line number is passed in as a parameter taken from the
                            // transfer line, while the stock-out line reads irowno directly in
                            // SQL.
                            cmd.Parameters.Add(new SqlParameter("@irowno", dtv.Rows[i]["irowno"].ToString()));
                            cmd.CommandText = mysql1;
                            try
                            {
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                log.Error("生成其他出库单表体失败！调拨单ID：" + transDoc.ID + "；异常：" + e.Message + "；SQL：\r\n" + mysql1);
                                throw new Exception("程序异常，请联系开发人员！");
                            }
                            // This uses the same UpdateStock gate as the stock-out. With it off,
                            // both records exist and on-hand stock is left unchanged.
                            if (transDoc.UpdateStock)
                            {
                                vk1.cBustypeUN = "调拨入库";
                                vk1.cVouchTypeUN = "08";
                                vk1.TableName = "IA_ST_UnAccountVouch08";
                                // Only the stock-in VouchKey is given UpdateTodoQuantity. The
                                // stock-out VouchKey keeps that field as constructed.
                                vk1.UpdateTodoQuantity = transDoc.UpdateTodoQuantity;
                                // A NULL piece count arrives as an empty string and is replaced by
                                // "0" just below.
                                string sTVNumiTVNum = dtv.Rows[i]["iTVNum"].ToString();
                                if (sTVNumiTVNum == "")
                                    sTVNumiTVNum = "0";
                                // The stock-in is passed as a positive quantity on the in
                                // warehouse.
                                DBHelper.UpdateCurrentStockCCGC(cmd, dtv.Rows[i]["cInvCode"].ToString(), InWHCode, dtv.Rows[i]["cTVBatch"].ToString(), Convert.ToDecimal(dtv.Rows[i]["iTVQuantity"].ToString()),
                                    iscurrinum == "1" ? Convert.ToDecimal(sTVNumiTVNum) : 0,
                                     dtv.Rows[i]["cFree1"].ToString(), dtv.Rows[i]["cFree2"].ToString(), dtv.Rows[i]["cFree3"].ToString(), dtv.Rows[i]["cFree4"].ToString(), dtv.Rows[i]["cFree5"].ToString(), dtv.Rows[i]["cFree6"].ToString(), dtv.Rows[i]["cFree7"].ToString(), dtv.Rows[i]["cFree8"].ToString(), dtv.Rows[i]["cFree9"].ToString(), dtv.Rows[i]["cFree10"].ToString(),
                                    "", vk1, "", "", "", "", 0, 0, 0, 0,
                                    transDoc.UpdateTodoQuantity ? -1 * Convert.ToDecimal(dtv.Rows[i]["iTVQuantity"].ToString()) : 0,
                                    transDoc.UpdateTodoQuantity ? -1 * Convert.ToDecimal(sTVNumiTVNum) : 0,
                                    0, 0,
                                    FatherID1, ChildID1);

                            }
                            // The loop counts down through the stock-in block. For example, an
                            // iChildId of 2003 with 2 lines gives 2003 and 2002.
                            ChildID1 -= 1;
                        }

                        // The command is reset so the next bill starts with no leftover
                        // parameters.
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                    }
                    // Committed only after every bill of this site has succeeded. After that, all
                    // their details are marked successful.
                    cmd.Transaction.Commit();
                    // The success marks are set only after Commit returns, so a failed commit
                    // leaves the marking to the catch below.
                    Bills.Where(a => a.WorkPoint == workpoint).ToList().ForEach(a => { a.details.ForEach(d => { d.IsSuccess = true; d.Message = ""; }); });

                }
                catch (Exception ex)
                {
                    // Rollback undoes every bill of this site, including those that finished
                    // before the failure, and all of them get the same error message.
                    if (cmd.Transaction != null)
                        cmd.Transaction.Rollback();
                    // Only the message is logged here. Where an inner catch handled the error, the
                    // SQL was already logged there.
                    log.Error(ex.Message);
                    // When an inner catch replaced the error, ex.Message is that generic text, so
                    // the details carry it instead of the database message.
                    Bills.Where(a => a.WorkPoint == workpoint).ToList().ForEach(a => { a.details.ForEach(d => { d.IsSuccess = false; d.Message = ex.Message; }); });
                    // The loop goes on to the next site, so sites committed earlier stay
                    // committed.
                    continue;
                }
                finally
                {
                    // The connection is closed and disposed for every site, including on failure,
                    // because a new one is opened per site.
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            // Bills is returned with IsSuccess and Message filled in for each detail, and every
            // other field as it was received.
            return JsonConvert.SerializeObject(Bills);
        }
        /// <summary>
        /// Creates new transfer orders from direct input (warehouses and departments supplied by
        /// the caller), verifies them, and posts their stock-in records only. It returns the
        /// verified orders with their lines as JSON. Any error is rethrown and stops the remaining
        /// sites, but sites committed earlier stay committed.
        /// </summary>
        public string ConfirmTransIN(List<LANTAVIATransfer> Bills)
        {
            // OutDs collects the result tables of every created order across all sites. It is
            // converted to JSON only once, at the end.
            DataSet OutDs = null;
            // ids holds the quoted ID of the current order for the result query.
            string ids = "";
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // The bills are logged by TACode, user and site before any database work starts.
            LogInfo1(Bills);
            foreach (var workpoint in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    // One connection per site, built from the configured format and this
                    // WorkPoint.
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, workpoint));
                    conn.Open();
                    // The transaction spans every bill of this site. Any exception rolls it back
                    // and ends the whole method.
                    SqlTransaction st = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = st;
                    cmd.Connection = conn;
                    // All bills are scanned for each site. Those belonging to other sites are
                    // skipped, so each bill is processed exactly once.
                    foreach (var transDoc in Bills)
                    {
                        // ids is reset for each document, so the result query below covers only
                        // the document just created. Earlier results are kept through the Merge.
                        ids = "";
                        if (workpoint != transDoc.WorkPoint)
                        {
                            continue;
                        }
                        // This is the same consolidation gate as in the confirm-by-ID path,
                        // checked once per bill inside the site transaction.
                        if (isArrange == "是")
                        {
                            if (!DBHelper.IsInventoryConsolidation(cmd, transDoc.WorkPoint))
                            {
                                throw new Exception("U8正在整理现存量，请稍后再试");
                            }
                        }
                        // The part after the first '_' names the ERP database for key reservation.
                        // A WorkPoint without '_' throws here and rolls back the site.
                        string ERPDB = transDoc.WorkPoint.Split('_')[1];
                        // Segments 0 and 1 are also read here, because this path creates the
                        // transfer order itself before posting to it.
                        string[] CRNs = CRNALL.Split('~');
                        string BusType = CRNs[2];
                        string InType = CRNs[3];
                        string OutType = CRNs[4];

                        string OutXh = CRNs[5];
                        string InXh = CRNs[6];
                        string TransType = CRNs[0];
                        string TransXh = CRNs[1];

                        DBHelper.GetCardNumber(OutType, cmd);
                        // The stock-in value comes from segment 5 and drives both the stock-in
                        // code and its template.
                        string InDJLX = DBHelper.GetCardNumber(OutXh, cmd);
                        // RdDJLX comes from segment 0. It drives the code of the new transfer
                        // order and the lookup of its default template.
                        string RdDJLX = DBHelper.GetCardNumber(TransType, cmd);


                        // After this loop, CCnum is just the line count of the current document.
                        // The loop repeats the same assignment once per bill.
                        int CCnum = 0;
                        foreach (LANTAVIATransfer t in Bills)
                        {
                            CCnum = transDoc.details.Count();
                        }
                        string mysql = "";
                        LANTAVIAUserInfo cUserInfo = new LANTAVIAUserInfo();
                        // The UserName from this record is written as the maker of the order, as
                        // its verifier, and as the handler and maker of the stock-in.
                        cUserInfo = DBHelper.GetPersonInfo(transDoc.User, cmd);
                        string InWHCode = string.Empty;
                        string OutWDHCode = string.Empty;

                        // One child key is reserved per input line for the new TransVouchs rows.
                        Dictionary<string, int> keys = DBHelper.GetAllCode(ERPDB, TransXh, CCnum.ToString(), transDoc.WorkPoint, cmd);
                        // FatherID becomes the new order's ID. ChildID is the highest reserved
                        // line ID and counts down by one per line.
                        int FatherID = Convert.ToInt32(keys["iFatherId"].ToString());
                        int ChildID = Convert.ToInt32(keys["iChildId"].ToString());
                        // bt is the moment passed to the order code generator.
                        DateTime bt = DateTime.Now;
                        // The transfer order code is generated with an empty receive/dispatch code
                        // and is not checked for uniqueness, unlike the record codes.
                        string code = DBHelper.GetAllRDCode(RdDJLX, bt.ToString(), "admin", "", transDoc.WorkPoint, cmd);
                        // code1, from segment 2, becomes the order's cORdCode, and code2, from
                        // segment 3, becomes its cIRdCode.
                        string code1 = DBHelper.GetRDCode(BusType, cmd);
                        string code2 = DBHelper.GetRDCode(InType, cmd);
                        // The default template of the transfer order kind is written as the
                        // order's VT_ID.
                        string OutTempCode = DBHelper.GetDefaultTemplate(RdDJLX, cmd);
                        // This INSERT ... SELECT has no FROM, so it writes exactly one header row
                        // from the parameters, with the fixed itransflag text, zero print count
                        // and iswfcontrolled 0.
                        mysql = @"INSERT INTO dbo.TransVouch
                            (cTVCode,dTVDate,cOWhCode,cIWhCode,cODepCode,cIDepCode,cIRdCode,cORdCode,cMaker,ID
                            ,VT_ID,itransflag,dnmaketime
                            ,iswfcontrolled,iPrintCount)
                            SELECT  @cTVCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cOWhCode,@cIWhCode,@cODepCode,@cIDepCode,@cIRdCode,@cORdCode,@cMaker,@ID
                            ,@VT_ID,'正向',@GETDATE
                            ,0,0 

";

                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SqlParameter("@ID", FatherID));
                        cmd.Parameters.Add(new SqlParameter("@cTVCode", code));
                        cmd.Parameters.Add(new SqlParameter("@cMaker", cUserInfo.UserName));
                        cmd.Parameters.Add(new SqlParameter("@VT_ID", OutTempCode));
                        cmd.Parameters.Add(new SqlParameter("@cIRdCode", code2));
                        cmd.Parameters.Add(new SqlParameter("@cORdCode", code1));
                        // Warehouses and departments come straight from the caller. The warehouses
                        // are checked only later, after the lines have been written.
                        cmd.Parameters.Add(new SqlParameter("@cOWhCode", transDoc.FromWHCode));
                        cmd.Parameters.Add(new SqlParameter("@cIWhCode", transDoc.ToWHCode));
                        cmd.Parameters.Add(new SqlParameter("@cODepCode", transDoc.FromDepCode));
                        cmd.Parameters.Add(new SqlParameter("@cIDepCode", transDoc.ToDepCode));
                        if (IsTimeREP == "1")
                        {
                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            else
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                        }
                        else
                        {

                            cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                        }

                        cmd.CommandText = mysql;
                        try
                        {
                            // A failure here is logged with the generated order code and the SQL,
                            // then rethrown as a generic message that rolls back the site.
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            log.Error("生成调拨单表头失败！调拨单：" + code + ";异常：" + e.Message + "；SQL：\r\n" + mysql);
                            throw new Exception("程序异常，请联系开发人员！");
                        }
                        // For example, ID 1001 gives '1001', with a trailing comma that is trimmed
                        // before the IN list is built.
                        ids += "'" + FatherID.ToString() + "',";
                        foreach (LANTAVIATransfers a in transDoc.details)
                        {
                            // The free-item values are passed to ISCFREE before any line is
                            // written, so a rejected value stops the order before its lines exist.
                            DBHelper.ISCFREE(a.cFree1, a.cFree2, a.cFree3, a.cFree4, a.cFree5, a.cFree6, a.cFree7, a.cFree8, a.cFree9, a.cFree10, cmd);
                            // Batch rules: an item under batch control must carry a batch code,
                            // and any other item must not. Either mismatch rolls back the whole
                            // site.
                            if (DBHelper.bInvBatch(a.InvCode, cmd))
                            {
                                if (a.BatchCode == "")
                                {
                                    log.Error("该物料：" + a.InvCode + "已启用批次，请重新填写！");
                                    throw new Exception("该物料：" + a.InvCode + "已启用批次，请重新填写！");
                                }

                            }
                            else
                            {
                                if (a.BatchCode != "")
                                {
                                    log.Error("该物料：" + a.InvCode + "未启用批次，请重新填写！");
                                    throw new Exception("该物料：" + a.InvCode + "未启用批次，请重新填写！");
                                }
                            }

                            string ComunitCode = "";
                            string ChangRate = "";
                            // The item's assistant unit and its rate are looked up. When the item
                            // or the unit row is missing, both stay empty and are stored as NULL.
                            mysql = @"  SELECT     d.iChangRate,c.cCAComUnitCode
                        from  dbo.Inventory  c
LEFT JOIN dbo.ComputationUnit d ON c.cCAComUnitCode = d.cComunitCode
where c.cinvcode='" + SqlText(a.InvCode) + "'";
                            DataTable Unitdt = DBHelper.SQlReturnData(mysql, cmd);
                            if (Unitdt != null && Unitdt.Rows.Count > 0)
                            {
                                ComunitCode = Unitdt.Rows[0]["cCAComUnitCode"].ToString();
                                ChangRate = Unitdt.Rows[0]["iChangRate"].ToString();
                            }


                            // bCosting is fixed at 1 and iExpiratDateCalcu at 0 for every created
                            // line, and cTVCode repeats the order code on each line.
                            mysql = @"	INSERT INTO dbo.TransVouchs
                                    (cTVCode,cInvCode,iTVNum,iTVQuantity,cTVBatch,autoID,ID,bCosting,cItemCode,cAssUnit,iinvexchrate
                                    ,iExpiratDateCalcu,irowno,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                                    SELECT @cTVCode,@cInvCode,@iTVNum,@iTVQuantity,@cTVBatch,@autoID,@ID,1,@cItemCode,@cAssUnit,@iinvexchrate
                                    ,0,@irowno,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10  
";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@ID", FatherID));
                            cmd.Parameters.Add(new SqlParameter("@cTVCode", code));
                            cmd.Parameters.Add(new SqlParameter("@autoID", ChildID));
                            cmd.Parameters.Add(new SqlParameter("@cInvCode", a.InvCode));
                            // A piece count of 0 is stored as NULL, not 0. Other counts are sent
                            // as text with two decimals, for example 3.5 becomes "3.50".
                            if (a.Amount == 0)
                                cmd.Parameters.Add(new SqlParameter("@iTVNum", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@iTVNum", a.Amount.ToString("0.00")));
                            // The quantity is stored as given. @irowno takes the caller's
                            // Sequence, so the stored row numbers follow the input, including any
                            // gaps or repeats.
                            cmd.Parameters.Add(new SqlParameter("@iTVQuantity", a.Quantity));
                            cmd.Parameters.Add(new SqlParameter("@irowno", a.Sequence));
                            if (ComunitCode == "")
                                cmd.Parameters.Add(new SqlParameter("@cAssUnit", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cAssUnit", ComunitCode));
                            if (ChangRate == "")
                                cmd.Parameters.Add(new SqlParameter("@iinvexchrate", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@iinvexchrate", ChangRate));
                            // The batch code is passed as given. The batch check above makes sure
                            // it is empty for items without batch control.
                            cmd.Parameters.Add(new SqlParameter("@cTVBatch", a.BatchCode));
                            // ProjectCode is stored as cItemCode, exactly as given.
                            cmd.Parameters.Add(new SqlParameter("@cItemCode", a.ProjectCode));
                            // Empty free-item values are stored as NULL, so unused dimensions hold
                            // NULL in the table and not an empty string.
                            if (a.cFree1 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree1", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree1", a.cFree1));
                            if (a.cFree2 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree2", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree2", a.cFree2));
                            if (a.cFree3 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree3", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree3", a.cFree3));
                            if (a.cFree4 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree4", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree4", a.cFree4));
                            if (a.cFree5 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree5", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree5", a.cFree5));
                            if (a.cFree6 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree6", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree6", a.cFree6));
                            if (a.cFree7 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree7", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree7", a.cFree7));
                            if (a.cFree8 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree8", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree8", a.cFree8));
                            if (a.cFree9 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree9", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree9", a.cFree9));
                            if (a.cFree10 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree10", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree10", a.cFree10));
                            cmd.CommandText = mysql;
                            // The ID is decremented before the insert runs, but the parameter
                            // already holds the value from before the decrement. The rows
                            // therefore get iChildId, iChildId-1 and so on.
                            ChildID -= 1;
                            try
                            {
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                log.Error("生成调拨单子表失败！调拨单：" + code + "，行：" + a.Sequence + "；异常：" + e.Message + "；SQL：\r\n" + mysql);
                                throw new Exception("程序异常，请联系开发人员！");
                            }
                        }
                        // The order just inserted is read back in the same transaction. It must
                        // exist and still be unverified before it is verified below.
                        mysql = "select * from dbo.TransVouch where ID='" + FatherID.ToString() + "';";
                        // Reading the row back in the same transaction sees the uncommitted
                        // insert, so this finds the order whenever the header insert succeeded.
                        DataTable dt = DBHelper.SQlReturnData(mysql, cmd);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            if (!string.IsNullOrEmpty(dt.Rows[0]["cVerifyPerson"].ToString()))
                            {
                                throw new Exception("调拨单：" + code + "不是开立状态！");
                            }
                            // These are the caller's codes, read back from the stored order.
                            InWHCode = dt.Rows[0]["cIWhCode"].ToString();
                            OutWDHCode = dt.Rows[0]["cOWhCode"].ToString();
                            mysql = string.Format("select * from Warehouse where cWhCode in ('{0}','{1}')", dt.Rows[0]["cOWhCode"].ToString(), dt.Rows[0]["cIWhCode"].ToString());
                            DataTable WHdt = DBHelper.SQlReturnData(mysql, cmd);
                            // This is the same two-row rule as in the confirm-by-ID path.
                            // Identical or unknown codes give fewer than two rows and roll back
                            // the site, including the order just inserted.
                            if (WHdt == null || WHdt.Rows.Count <= 1)
                            {
                                throw new Exception("调拨单中转入或者转出仓库不存在！");
                            }
                        }
                        else
                        {
                            throw new Exception("调拨单：" + code + "在U8中不存在！");
                        }

                        // Unlike the confirm-by-ID path, the verify date here uses @GETDATE, so
                        // the posting date override applies to it.
                        mysql = "UPDATE dbo.TransVouch SET cVerifyPerson='" + SqlText(cUserInfo.UserName) + "' ,dVerifyDate=CONVERT(NVARCHAR(10),@GETDATE,23),dnverifytime=@GETDATE WHERE cTVCode='" + code + "'";
                        if (IsTimeREP == "1")
                        {
                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            else
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                        }
                        else
                        {

                            cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                        }

                        // The verify update is located by the generated code; the same code is
                        // also used to find the order for the stock-in header.
                        cmd.CommandText = mysql;
                        try
                        {
                            // A failed verify is logged with its SQL and rolls back the order
                            // together with its lines.
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            log.Error("审核调拨单失败！异常：" + e.Message + "；\r\n SQL:" + mysql);
                            throw new Exception("程序异常，请联系开发人员！");
                        }
                        // The stored lines are read back, so the records below use the values as
                        // they were written to TransVouchs.
                        mysql = "select * from dbo.TransVouchs where ID='" + FatherID.ToString() + "';";
                        DataTable ttable = DBHelper.SQlReturnData(mysql, cmd);
                        VouchKey vk = new VouchKey();
                        // The key count is taken from the lines actually stored, not from the
                        // input count.
                        CCnum = ttable.Rows.Count;
                        // The stock-in header and its lines get their own key block under segment
                        // 6.
                        Dictionary<string, int> keys2 = DBHelper.GetAllCode(ERPDB, InXh, CCnum.ToString(), transDoc.WorkPoint, cmd);
                        int FatherID1 = Convert.ToInt32(keys2["iFatherId"].ToString());
                        int ChildID1 = Convert.ToInt32(keys2["iChildId"].ToString());
                        // bt1 is taken after the order is created and is the moment passed to the
                        // stock-in code generator.
                        DateTime bt1 = DateTime.Now;
                        // The stock-in receive/dispatch code comes from segment 3. It feeds both
                        // the code generator and the header's cRdCode.
                        string RdCode = DBHelper.GetRDCode(InType, cmd);
                        // No uniqueness loop is run for this stock-in code, unlike in the
                        // confirm-by-ID path.
                        string InCode = DBHelper.GetAllRDCode(InDJLX, bt1.ToString(), "admin", RdCode, transDoc.WorkPoint, cmd);

                        string InTempCode = DBHelper.GetDefaultTemplate(InDJLX, cmd);
                        // The stock-in header is found by the order code. It takes the warehouse
                        // and department from the in side of the order.
                        mysql = @"INSERT INTO dbo.RdRecord08
                        (ID,bRdFlag,cVouchType,cBusType,cSource,cBusCode,cWhCode,dDate,cCode,cRdCode,
                        cHandler,cMemo,bTransFlag,cMaker,dVeriDate,bpufirst,biafirst,VT_ID,bIsSTQc,bOMFirst,
                        bFromPreYear,bIsComplement,iDiscountTaxType,ireturncount,
                        iverifystate,iswfcontrolled,dnmaketime,dnverifytime,bredvouch,cSourceLs,cDepCode)

                         SELECT @ID,'1','08','调拨入库','调拨',a.cTVCode,cIWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,
                        @cHandler,@cMemo,'0',@cMaker,CONVERT(NVARCHAR(10),@GETDATE,23),'0','0',
                        @VT_ID,'0','0','0','0','0','0','0','0',@GETDATE,@GETDATE,'0','1',cIDepCode 
                        from dbo.TransVouch a WHERE cTVCode='" + code + "' ";
                        // The parameters left by the verify update are cleared before the header
                        // parameters are added.
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SqlParameter("@ID", FatherID1));
                        cmd.Parameters.Add(new SqlParameter("@cCode", InCode));
                        cmd.Parameters.Add(new SqlParameter("@cHandler", cUserInfo.UserName));
                        cmd.Parameters.Add(new SqlParameter("@cMemo", ""));
                        cmd.Parameters.Add(new SqlParameter("@cMaker", cUserInfo.UserName));
                        cmd.Parameters.Add(new SqlParameter("@VT_ID", InTempCode));
                        cmd.Parameters.Add(new SqlParameter("@cRdCode", RdCode));

                        if (IsTimeREP == "1")
                        {
                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            else
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                        }
                        else
                        {

                            cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                        }
                        cmd.CommandText = mysql;
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            log.Error("生成其他入库单表头失败！调拨单：" + code + ";异常：" + e.Message + "；SQL：\r\n" + mysql);
                            throw new Exception("程序异常，请联系开发人员！");
                        }
                        // One stock-in line is written per stored transfer line, in the row order
                        // of ttable.
                        for (int i = 0; i < ttable.Rows.Count; i++)
                        {
                            // The assistant unit and rate are taken fresh from Inventory and
                            // ComputationUnit through left joins, so a missing unit gives NULL and
                            // the line is still kept.
                            mysql = @"INSERT INTO dbo.rdrecords08
                        (AutoID,ID,cInvCode,iQuantity,iSOutQuantity,iSOutNum,iFlag,iTrIds,iNQuantity,iNum,cItemCode,
                        iinvexchrate,cAssUnit,cMassUnit,bLPUseFree,iRSRowNO,iOriTrackID,bCosting,bVMIUsed,iExpiratDateCalcu,iordertype,irowno,cbaccounter,cBatch,iPUnitCost,iPPrice,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                        SELECT @AutoID,@ID,a.cInvCode,a.iTVQuantity,'0','0','0',a.AutoID,iTVQuantity,iTVNum,a.cItemCode,
                        d.iChangRate,c.cCAComUnitCode,'0','0','0','0','1','0','0','0',a.irowno,null,cTVBatch,iTVPCost,iTVPPrice ,a.cFree1,a.cFree2,a.cFree3,a.cFree4,a.cFree5,a.cFree6,a.cFree7,a.cFree8,a.cFree9,a.cFree10
                        from TransVouchs a
                        inner join  TransVouch b on a.ID=b.ID

left join dbo.Inventory  c ON c.cInvCode = a.cInvCode
LEFT JOIN dbo.ComputationUnit d ON c.cCAComUnitCode = d.cComunitCode
                       where a.autoid='" + ttable.Rows[i]["AutoID"].ToString() + "';";
                            cmd.Parameters.Clear();
                            // ChildID1 is the current line key, and it counts down after each
                            // line.
                            cmd.Parameters.Add(new SqlParameter("@AutoID", ChildID1));
                            cmd.Parameters.Add(new SqlParameter("@ID", FatherID1));
                            cmd.CommandText = mysql;
                            try
                            {
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                log.Error("生成其他出库单表体失败！调拨单：" + code + "；异常：" + e.Message + "；SQL：\r\n" + mysql);
                                throw new Exception("程序异常，请联系开发人员！");
                            }
                            // Only a stock-in is posted on this path. The out warehouse stock is
                            // not changed here.
                            if (transDoc.UpdateStock)
                            {
                                vk.cBustypeUN = "调拨入库";
                                vk.cVouchTypeUN = "08";
                                vk.TableName = "IA_ST_UnAccountVouch08";
                                vk.UpdateTodoQuantity = transDoc.UpdateTodoQuantity;
                                string sTVNumiTVNum = ttable.Rows[i]["iTVNum"].ToString();
                                if (sTVNumiTVNum == "")
                                    sTVNumiTVNum = "0";
                                DBHelper.UpdateCurrentStockCCGC(cmd, ttable.Rows[i]["cInvCode"].ToString(), InWHCode, ttable.Rows[i]["cTVBatch"].ToString(), Convert.ToDecimal(ttable.Rows[i]["iTVQuantity"].ToString()),
                                    iscurrinum == "1" ? Convert.ToDecimal(sTVNumiTVNum) : 0,
                                     ttable.Rows[i]["cFree1"].ToString(), ttable.Rows[i]["cFree2"].ToString(), ttable.Rows[i]["cFree3"].ToString(), ttable.Rows[i]["cFree4"].ToString(), ttable.Rows[i]["cFree5"].ToString(), ttable.Rows[i]["cFree6"].ToString(), ttable.Rows[i]["cFree7"].ToString(), ttable.Rows[i]["cFree8"].ToString(), ttable.Rows[i]["cFree9"].ToString(), ttable.Rows[i]["cFree10"].ToString(),
                                    "", vk, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0,
                                    FatherID1, ChildID1);

                            }
                            // The loop counts down through the reserved block. For example, an
                            // iChildId of 3010 with 3 lines gives 3010, 3009 and 3008.
                            ChildID1 -= 1;
                        }

                        // Two result sets: the order headers and their lines. They are linked by
                        // the IDs column, which DataSetToJson uses to nest the lines under
                        // "details". The filter on cVerifyPerson IS NOT NULL returns only orders
                        // verified above.
                        mysql = @" select DISTINCT a.ID as ID,a.ID as IDs,a.cTVCode as TransCode,a.cODepCode FromDepCode,c.cDepName FromDepName,a.cOWhCode FromWHCode,e.cWhName FromWHName
,a.cIDepCode ToDepCode,d.cDepName ToDepName,a.cIWhCode ToWHCode,f.cWhName ToWHName
                            ,a.cTranRequestCode as TACode ,a.cMaker as CreateUser ,a.dnmaketime as CreateDateTime
                            ,a.cVerifyPerson as Checker ,a.dnverifytime as CheckDateTime 
                              from TransVouch a 
                              left join Department c on a.cODepCode=c.cDepCode
															left join Department d on a.cIDepCode=d.cDepCode
                              left join Warehouse e on a.cOWhCode=e.cWhCode  
															left join Warehouse f on a.cIWhCode=f.cWhCode  
															WHERE A.cVerifyPerson IS NOT NULL AND A.ID in({0})

                          select DISTINCT a.ID as IDs, b.AutoID as DetailID,b.irowno as Sequence  ,b.cInvCode as InvCode ,
                            b.iTVQuantity  as Quantity ,b.iTVNum as Amount,b.iTRIds as TADetailID
,isnull(b.cItemCode,'') ProjectCode,isnull(b.cTVBatch,'') BatchCode,'' version ,'' brand,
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
                            from TransVouch a 
                            left join TransVouchs b on a.ID=b.ID
                            WHERE A.cVerifyPerson IS NOT NULL AND A.ID in({0}) ";
                        // ids has the form 'n', so its trailing comma is trimmed to give a valid
                        // IN list, for example 'n1'.
                        mysql = string.Format(mysql, ids.TrimEnd(','));


                        // Results from each document and each site are merged into one DataSet
                        // before the final JSON conversion.
                        if (OutDs != null)
                            OutDs.Merge(DBHelper.SQlReturnDataSet(mysql, cmd));
                        else
                            OutDs = DBHelper.SQlReturnDataSet(mysql, cmd);


                        // The command is reset between bills so that the next order header starts
                        // with no leftover parameters.
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                    }
                    // One commit is made per site, after all its bills succeed. If a site fails,
                    // the method throws, so results already merged into OutDs for that site are
                    // never returned.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The rollback undoes every bill of this site, including the orders created
                    // and verified before the failure.
                    if (cmd.Transaction != null)
                        cmd.Transaction.Rollback();
                    log.Error(ex.Message);
                    // The exception is rethrown with the message only, so the caller sees the
                    // error text without the original stack trace.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // This runs before the rethrown exception leaves the method, so the connection
                    // is released on both paths.
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            // OutDs stays null if no site got as far as the result query, and that null is passed
            // to the converter as it is.
            return JSON.DataSetToJson(OutDs, "details", "IDs");
        }
        /// <summary>
        /// Creates transfer orders from direct input without departments, verifies them, and posts
        /// both a stock-out and a stock-in for each. Unlike the other entry points, the
        /// consolidation check here always runs, whatever the isArrange setting.
        /// </summary>
        public string NOConfirmTransIN(List<LANTAVIATransfer> Bills)
        {
            // id holds the quoted ID of the current order for the result query.
            string id = "";
            DataSet OutDs = null;
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // The bills are logged by TACode, user and site before any site is processed.
            LogInfo1(Bills);

            foreach (var workpoint in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, workpoint));
                    conn.Open();
                    SqlTransaction st = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = st;
                    cmd.Connection = conn;
                    foreach (var transDoc in Bills)
                    {
                        // Bills of other sites are skipped by this condition, so each bill is
                        // handled only in the pass for its own site.
                        if (workpoint == transDoc.WorkPoint)
                        {
                            // The check runs once per bill, inside the site transaction. A false
                            // result rolls back every bill of this site that was already written.
                            if (!DBHelper.IsInventoryConsolidation(cmd, transDoc.WorkPoint))
                            {
                                throw new Exception("U8正在整理现存量，请稍后再试");
                            }
                            // The part after the first '_' names the ERP database used by
                            // GetAllCode for all three key reservations below.
                            string ERPDB = transDoc.WorkPoint.Split('_')[1];
                            // All seven segments are read: 0 and 1 for the order, 2 and 3 for its
                            // receive/dispatch codes, and 4 to 6 for the two stock records.
                            string[] CRNs = CRNALL.Split('~');
                            string BusType = CRNs[2];
                            string InType = CRNs[3];
                            string OutType = CRNs[4];

                            string OutXh = CRNs[5];
                            string InXh = CRNs[6];
                            string TransType = CRNs[0];
                            string TransXh = CRNs[1];

                            // Segment 4 gives the stock-out value used for its code and template.
                            string OutDJLX = DBHelper.GetCardNumber(OutType, cmd);
                            string InDJLX = DBHelper.GetCardNumber(OutXh, cmd);
                            string RdDJLX = DBHelper.GetCardNumber(TransType, cmd);


                            int CCnum = 0;
                            // The input line count sizes the key reservation for the new order
                            // lines.
                            CCnum = transDoc.details.Count();
                            string mysql = "";
                            LANTAVIAUserInfo cUserInfo = new LANTAVIAUserInfo();
                            cUserInfo = DBHelper.GetPersonInfo(transDoc.User, cmd);
                            string InWHCode = string.Empty;
                            string OutWDHCode = string.Empty;

                            // The keys for the order and its lines are reserved under segment 1.
                            Dictionary<string, int> keys = DBHelper.GetAllCode(ERPDB, TransXh, CCnum.ToString(), transDoc.WorkPoint, cmd);
                            int FatherID = Convert.ToInt32(keys["iFatherId"].ToString());
                            int ChildID = Convert.ToInt32(keys["iChildId"].ToString());
                            DateTime bt = DateTime.Now;
                            // bt is reused later for the stock-out code, so the order code and the
                            // stock-out code are generated for the same moment.
                            string code = DBHelper.GetAllRDCode(RdDJLX, bt.ToString(), "admin", "", transDoc.WorkPoint, cmd);
                            // code1, from segment 2, and code2, from segment 3, become the order's
                            // cORdCode and cIRdCode.
                            string code1 = DBHelper.GetRDCode(BusType, cmd);
                            string code2 = DBHelper.GetRDCode(InType, cmd);
                            string OutTempCode = DBHelper.GetDefaultTemplate(RdDJLX, cmd);
                            // The departments are written as NULL, so both stock records later
                            // copy NULL into cDepCode from this order.
                            mysql = @"INSERT INTO dbo.TransVouch
                            (cTVCode,dTVDate,cOWhCode,cIWhCode,cODepCode,cIDepCode,cIRdCode,cORdCode,cMaker,ID
                            ,VT_ID,itransflag,dnmaketime
                            ,iswfcontrolled,iPrintCount)
                            SELECT  @cTVCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cOWhCode,@cIWhCode,null,null,@cIRdCode,@cORdCode,@cMaker,@ID
                            ,@VT_ID,'正向',@GETDATE
                            ,0,0 ";

                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@ID", FatherID));
                            cmd.Parameters.Add(new SqlParameter("@cTVCode", code));
                            cmd.Parameters.Add(new SqlParameter("@cMaker", cUserInfo.UserName));
                            cmd.Parameters.Add(new SqlParameter("@VT_ID", OutTempCode));
                            cmd.Parameters.Add(new SqlParameter("@cIRdCode", code2));
                            cmd.Parameters.Add(new SqlParameter("@cORdCode", code1));
                            // The warehouses come from the caller and are checked only after the
                            // lines have been written.
                            cmd.Parameters.Add(new SqlParameter("@cOWhCode", transDoc.FromWHCode));
                            cmd.Parameters.Add(new SqlParameter("@cIWhCode", transDoc.ToWHCode));
                            if (IsTimeREP == "1")
                            {
                                if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                    else
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                                else
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    else
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                            }
                            else
                            {

                                cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }

                            cmd.CommandText = mysql;
                            try
                            {
                                // Header insert failures are logged with the generated code and
                                // rethrown as a generic message.
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                log.Error("生成调拨单表头失败！调拨单：" + code + ";异常：" + e.Message + "；SQL：\r\n" + mysql);
                                throw new Exception("程序异常，请联系开发人员！");
                            }

                            // Line numbers are assigned 1, 2, 3 and so on in input order. The
                            // input Sequence is used only in the error log.
                            int ChildOut = 0;
                            foreach (LANTAVIATransfers a in transDoc.details)
                            {
                                // Only the batch-controlled case is checked here: an item without
                                // batch control is accepted even when a batch code is given.
                                if (DBHelper.bInvBatch(a.InvCode, cmd))
                                {
                                    if (a.BatchCode == "")
                                    {
                                        log.Error("该物料：" + a.InvCode + "已启用批次，请重新填写！");
                                        throw new Exception("该物料：" + a.InvCode + "已启用批次，请重新填写！");
                                    }

                                }
                                // These hold the assistant unit and rate for the order line. Empty
                                // values become NULL below.
                                string ComunitCode = "";
                                string ChangRate = "";
                                mysql = @"  SELECT     d.iChangRate,c.cCAComUnitCode
                        from  dbo.Inventory  c
LEFT JOIN dbo.ComputationUnit d ON c.cCAComUnitCode = d.cComunitCode
where c.cinvcode='" + SqlText(a.InvCode) + "'";
                                DataTable Unitdt = DBHelper.SQlReturnData(mysql, cmd);
                                if (Unitdt != null && Unitdt.Rows.Count > 0)
                                {
                                    ComunitCode = Unitdt.Rows[0]["cCAComUnitCode"].ToString();
                                    ChangRate = Unitdt.Rows[0]["iChangRate"].ToString();
                                }

                                // The counter is incremented before the insert, so the first line
                                // is row 1 and the second row 2.
                                ChildOut++;
                                mysql = @"	INSERT INTO dbo.TransVouchs
                                    (cTVCode,cInvCode,iTVNum,iTVQuantity,cTVBatch,autoID,ID,bCosting,cItemCode,cAssUnit,iinvexchrate
                                    ,iExpiratDateCalcu,irowno,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                                    SELECT @cTVCode,@cInvCode,@iTVNum,@iTVQuantity,@cTVBatch,@autoID,@ID,1,@cItemCode,@cAssUnit,@iinvexchrate
                                    ,0,@irowno,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@ID", FatherID));
                                cmd.Parameters.Add(new SqlParameter("@cTVCode", code));
                                cmd.Parameters.Add(new SqlParameter("@autoID", ChildID));
                                cmd.Parameters.Add(new SqlParameter("@cInvCode", a.InvCode));
                                if (a.Amount == 0)
                                {
                                    cmd.Parameters.Add(new SqlParameter("@iTVNum", System.DBNull.Value));
                                }
                                else
                                    cmd.Parameters.Add(new SqlParameter("@iTVNum", a.Amount.ToString("0.00")));
                                if (ComunitCode != "")
                                    cmd.Parameters.Add(new SqlParameter("@cAssUnit", ComunitCode));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@cAssUnit", System.DBNull.Value));
                                if (ChangRate != "")
                                    cmd.Parameters.Add(new SqlParameter("@iinvexchrate", ChangRate));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@iinvexchrate", System.DBNull.Value));
                                // The quantity is stored exactly as given.
                                cmd.Parameters.Add(new SqlParameter("@iTVQuantity", a.Quantity));
                                cmd.Parameters.Add(new SqlParameter("@irowno", ChildOut));
                                cmd.Parameters.Add(new SqlParameter("@cTVBatch", a.BatchCode));
                                cmd.Parameters.Add(new SqlParameter("@cItemCode", a.ProjectCode));
                                // The free-item values are passed unchanged, so an empty string is
                                // stored as an empty string and not as NULL, unlike on the other
                                // creation paths.
                                cmd.Parameters.Add(new SqlParameter("@cFree1", a.cFree1));
                                cmd.Parameters.Add(new SqlParameter("@cFree2", a.cFree2));
                                cmd.Parameters.Add(new SqlParameter("@cFree3", a.cFree3));
                                cmd.Parameters.Add(new SqlParameter("@cFree4", a.cFree4));
                                cmd.Parameters.Add(new SqlParameter("@cFree5", a.cFree5));
                                cmd.Parameters.Add(new SqlParameter("@cFree6", a.cFree6));
                                cmd.Parameters.Add(new SqlParameter("@cFree7", a.cFree7));
                                cmd.Parameters.Add(new SqlParameter("@cFree8", a.cFree8));
                                cmd.Parameters.Add(new SqlParameter("@cFree9", a.cFree9));
                                cmd.Parameters.Add(new SqlParameter("@cFree10", a.cFree10));

                                cmd.CommandText = mysql;
                                ChildID -= 1;
                                try
                                {
                                    cmd.ExecuteNonQuery();
                                }
                                catch (Exception e)
                                {
                                    log.Error("生成调拨单子表失败！调拨单：" + code + "，行：" + a.Sequence + "；异常：" + e.Message + "；SQL：\r\n" + mysql);
                                    throw new Exception("程序异常，请联系开发人员！");
                                }

                            }
                            mysql = "select * from dbo.TransVouch where ID='" + FatherID.ToString() + "';";
                            // The order just inserted is read back in the same transaction. It
                            // must exist and be unverified before it is verified.
                            DataTable dt = DBHelper.SQlReturnData(mysql, cmd);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                if (!string.IsNullOrEmpty(dt.Rows[0]["cVerifyPerson"].ToString()))
                                {
                                    throw new Exception("调拨单：" + code + "不是开立状态！");
                                }
                                InWHCode = dt.Rows[0]["cIWhCode"].ToString();
                                OutWDHCode = dt.Rows[0]["cOWhCode"].ToString();
                                mysql = string.Format("select * from Warehouse where cWhCode in ('{0}','{1}')", dt.Rows[0]["cOWhCode"].ToString(), dt.Rows[0]["cIWhCode"].ToString());
                                DataTable WHdt = DBHelper.SQlReturnData(mysql, cmd);
                                // Fewer than two warehouse rows, for example when both codes are
                                // the same, rolls back this site.
                                if (WHdt == null || WHdt.Rows.Count <= 1)
                                {
                                    throw new Exception("调拨单中转入或者转出仓库不存在！");
                                }
                            }
                            else
                            {
                                throw new Exception("调拨单：" + code + "在U8中不存在！");
                            }

                            // The verify update stamps @GETDATE and finds the order by its
                            // generated code.
                            mysql = "UPDATE dbo.TransVouch SET cVerifyPerson='" + SqlText(cUserInfo.UserName) + "' ,dVerifyDate=CONVERT(NVARCHAR(10),@GETDATE,23),dnverifytime=@GETDATE WHERE cTVCode='" + code + "'";
                            if (IsTimeREP == "1")
                            {
                                if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                    else
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                                else
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    else
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }

                            cmd.CommandText = mysql;
                            try
                            {
                                // A failed verify is logged with its SQL and rolls back the site.
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                log.Error("审核调拨单失败！异常：" + e.Message + "；\r\n SQL:" + mysql);
                                throw new Exception("程序异常，请联系开发人员！");
                            }

                            mysql = "select * from dbo.TransVouchs where ID='" + FatherID.ToString() + "';";
                            // The stored lines drive both the stock-out and the stock-in loops
                            // below.
                            DataTable ttable = DBHelper.SQlReturnData(mysql, cmd);
                            cmd.CommandType = CommandType.Text;
                            // Parameters are cleared right after the verify update, before the
                            // keys for the records are reserved.
                            cmd.Parameters.Clear();

                            VouchKey vk = new VouchKey();
                            // The reservation asks for the stored lines plus the input count, so
                            // twice the line count is reserved. The stock-out uses only the top
                            // half of that block.
                            int num = ttable.Rows.Count + CCnum;
                            Dictionary<string, int> keys2 = DBHelper.GetAllCode(ERPDB, InXh, num.ToString(), transDoc.WorkPoint, cmd);
                            // FatherID1 is the stock-out header ID, and ChildID1 is the top of the
                            // reserved line block.
                            int FatherID1 = Convert.ToInt32(keys2["iFatherId"].ToString());
                            // For example, 3 lines reserve 6 keys. With an iChildId of 5006, the
                            // stock-out lines take 5006, 5005 and 5004.
                            int ChildID1 = Convert.ToInt32(keys2["iChildId"].ToString());
                            // RdCode, from segment 2, feeds the stock-out code generator and
                            // cRdCode.
                            string RdCode = DBHelper.GetRDCode(BusType, cmd);
                            // As with the other records of created orders, no uniqueness loop runs
                            // for this code.
                            string OutCode = DBHelper.GetAllRDCode(OutDJLX, bt.ToString(), "admin", RdCode, transDoc.WorkPoint, cmd);
                            string OutTempCode1 = DBHelper.GetDefaultTemplate(OutDJLX, cmd);
                            // The stock-out header is found by the order code. It takes the out
                            // warehouse and the out department, which is NULL here, from the
                            // order.
                            mysql = @"INSERT INTO dbo.RdRecord09
        (ID,bRdFlag,cVouchType,cBusType,cSource,cBusCode,cWhCode,dDate,cCode,cRdCode,
        cHandler,cMemo,bTransFlag,cMaker,dVeriDate,bpufirst,biafirst,VT_ID,bIsSTQc,bOMFirst,
        bFromPreYear,bIsComplement,iDiscountTaxType,ireturncount,
        iverifystate,iswfcontrolled,dnmaketime,dnverifytime,bredvouch,cSourceLs,cDepCode)

        SELECT @ID,'0','09','调拨出库','调拨',a.cTVCode,cOWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,
        @cHandler,@cMemo,'0',@cMaker,CONVERT(NVARCHAR(10),@GETDATE,23),'0','0',
        '85','0','0','0','0','0','0','0','0',@GETDATE,@GETDATE,'0','1',cODepCode from dbo.TransVouch a WHERE cTVCode='" + code + "' ";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@ID", FatherID1));
                            cmd.Parameters.Add(new SqlParameter("@cCode", OutCode));
                            cmd.Parameters.Add(new SqlParameter("@cHandler", cUserInfo.UserName));
                            cmd.Parameters.Add(new SqlParameter("@cMemo", ""));
                            cmd.Parameters.Add(new SqlParameter("@cMaker", cUserInfo.UserName));
                            cmd.Parameters.Add(new SqlParameter("@VT_ID", OutTempCode1));
                            cmd.Parameters.Add(new SqlParameter("@cRdCode", RdCode));
                            if (IsTimeREP == "1")
                            {
                                if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                    else
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                                else
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    else
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                            }
                            else
                            {

                                cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            cmd.CommandText = mysql;
                            try
                            {
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                log.Error("生成其他出库单失败！调拨单：" + code + "；异常：" + e.Message + "；SQL：\r\n" + mysql);
                                throw new Exception("程序异常，请联系开发人员！");
                            }
                            // One stock-out line is written per stored order line, in the row
                            // order of ttable.
                            for (int i = 0; i < ttable.Rows.Count; i++)
                            {
                                // The assistant unit and rate are taken from Inventory and
                                // ComputationUnit at posting time through left joins, not from the
                                // TransVouchs row.
                                mysql = @"INSERT INTO dbo.rdrecords09
                        (AutoID,ID,cInvCode,iQuantity,iSOutQuantity,iSOutNum,iFlag,iTrIds,iNQuantity,cItemCode,iinvexchrate,cAssUnit,iNum,
                        cMassUnit,bLPUseFree,iRSRowNO,iOriTrackID,bCosting,bVMIUsed,iExpiratDateCalcu,iordertype,irowno,cbaccounter,cBatch,iPUnitCost,iPPrice,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                        SELECT @AutoID,@ID,a.cInvCode,a.iTVQuantity,'0','0','0',a.AutoID,iTVQuantity,cItemCode,d.iChangRate,c.cCAComUnitCode,iTVNum,
                         '0','0','0','0','1','0','0','0',a.irowno,null,cTVBatch,iTVPCost,iTVPPrice ,a.cFree1,a.cFree2,a.cFree3,a.cFree4,a.cFree5,a.cFree6,a.cFree7,a.cFree8,a.cFree9,a.cFree10
                         from TransVouchs a
                        inner join TransVouch b on a.ID=b.ID
left join dbo.Inventory  c ON c.cInvCode = a.cInvCode
LEFT JOIN dbo.ComputationUnit d ON c.cCAComUnitCode = d.cComunitCode
                        where a.autoid='" + ttable.Rows[i]["AutoID"].ToString() + "' ;";
                                // Cleared for each line so that @AutoID and @ID are added fresh.
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@AutoID", ChildID1));
                                cmd.Parameters.Add(new SqlParameter("@ID", FatherID1));
                                cmd.CommandText = mysql;
                                try
                                {
                                    cmd.ExecuteNonQuery();
                                }
                                catch (Exception e)
                                {
                                    log.Error("生成其他出库单表体失败！调拨单：" + code + "；异常：" + e.Message + "；SQL：\r\n" + mysql);
                                    throw new Exception("程序异常，请联系开发人员！");
                                }

                                // This is the same sub-table row as in the confirm-by-ID path,
                                // keyed by the current ChildID1 and FatherID1.
                                mysql = @"INSERT INTO dbo.rdrecords09sub
                                ( AutoID , ID ,iBG_Ctrl , iBGSTSum )
                                values('" + ChildID1.ToString() + "','" + FatherID1.ToString() + "',0,0)";
                                cmd.CommandText = mysql;
                                cmd.ExecuteNonQuery();
                                // The stock-out is applied only when UpdateStock is set. The
                                // stock-in below follows the same rule.
                                if (transDoc.UpdateStock)
                                {
                                    // The 09 values identify the stock-out for
                                    // UpdateCurrentStockCCGC.
                                    vk.cBustypeUN = "调拨出库";
                                    vk.cVouchTypeUN = "09";
                                    vk.TableName = "IA_ST_UnAccountVouch09";
                                    string sTVNumiTVNum = ttable.Rows[i]["iTVNum"].ToString();
                                    if (sTVNumiTVNum == "")
                                        sTVNumiTVNum = "0";
                                    DBHelper.UpdateCurrentStockCCGC(cmd, ttable.Rows[i]["cInvCode"].ToString(), OutWDHCode, ttable.Rows[i]["cTVBatch"].ToString(), -Convert.ToDecimal(ttable.Rows[i]["iTVQuantity"].ToString()),
                                        iscurrinum == "1" ? -Convert.ToDecimal(sTVNumiTVNum) : 0,
                                        ttable.Rows[i]["cFree1"].ToString(), ttable.Rows[i]["cFree2"].ToString(), ttable.Rows[i]["cFree3"].ToString(), ttable.Rows[i]["cFree4"].ToString(), ttable.Rows[i]["cFree5"].ToString(), ttable.Rows[i]["cFree6"].ToString(), ttable.Rows[i]["cFree7"].ToString(), ttable.Rows[i]["cFree8"].ToString(), ttable.Rows[i]["cFree9"].ToString(), ttable.Rows[i]["cFree10"].ToString(),
                                        "", vk, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0,
                                        FatherID1, ChildID1);

                                }
                                // The loop counts down through the top half of the reserved block.
                                ChildID1 -= 1;
                            }

                            // A separate VouchKey is used for the stock-in, so none of the
                            // stock-out values carry over.
                            VouchKey vk1 = new VouchKey();
                            int num1 = ttable.Rows.Count;
                            // CommandType is reset and the parameters are cleared before the
                            // stock-in keys are reserved.
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                            // A fresh key block is reserved for the stock-in record, separate from
                            // the one used for the stock-out.
                            Dictionary<string, int> keys1 = DBHelper.GetAllCode(ERPDB, InXh, num1.ToString(), transDoc.WorkPoint, cmd);
                            int FatherID2 = Convert.ToInt32(keys1["iFatherId"].ToString());
                            int ChildID2 = Convert.ToInt32(keys1["iChildId"].ToString());
                            // bt2 is taken after the stock-out is written. The stock-in code is
                            // therefore generated for a later moment than the stock-out code,
                            // which reuses bt.
                            DateTime bt2 = DateTime.Now;
                            // The stock-in receive/dispatch code comes from segment 3.
                            string code2RdCode = DBHelper.GetRDCode(InType, cmd);
                            string InCode = DBHelper.GetAllRDCode(InDJLX, bt2.ToString(), "admin", code2RdCode, transDoc.WorkPoint, cmd);
                            // The default template of the stock-in kind is written as the header's
                            // VT_ID.
                            string InTempCode = DBHelper.GetDefaultTemplate(InDJLX, cmd);
                            // The stock-in header is found by the order code. It copies the in
                            // warehouse and the in department, which is NULL here.
                            mysql = @"INSERT INTO dbo.RdRecord08
                        (ID,bRdFlag,cVouchType,cBusType,cSource,cBusCode,cWhCode,dDate,cCode,cRdCode,
                        cHandler,cMemo,bTransFlag,cMaker,dVeriDate,bpufirst,biafirst,VT_ID,bIsSTQc,bOMFirst,
                        bFromPreYear,bIsComplement,iDiscountTaxType,ireturncount,
                        iverifystate,iswfcontrolled,dnmaketime,dnverifytime,bredvouch,cSourceLs,cDepCode)

                         SELECT @ID,'1','08','调拨入库','调拨',a.cTVCode,cIWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,
                        @cHandler,@cMemo,'0',@cMaker,CONVERT(NVARCHAR(10),@GETDATE,23),'0','0',
                        @VT_ID,'0','0','0','0','0','0','0','0',@GETDATE,@GETDATE,'0','1',cIDepCode from dbo.TransVouch a WHERE cTVCode='" + code + "' ";
                            // Parameters are cleared so that only the stock-in header values and
                            // one @GETDATE are present.
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@ID", FatherID2));
                            cmd.Parameters.Add(new SqlParameter("@cCode", InCode));
                            cmd.Parameters.Add(new SqlParameter("@cHandler", cUserInfo.UserName));
                            cmd.Parameters.Add(new SqlParameter("@cMemo", ""));
                            cmd.Parameters.Add(new SqlParameter("@cMaker", cUserInfo.UserName));
                            cmd.Parameters.Add(new SqlParameter("@VT_ID", InTempCode));
                            cmd.Parameters.Add(new SqlParameter("@cRdCode", code2RdCode));
                            if (IsTimeREP == "1")
                            {
                                if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                    else
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                                else
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    else
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                            }
                            else
                            {

                                cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            cmd.CommandText = mysql;
                            try
                            {
                                // A failure is logged with the order code and rolls back the site,
                                // including the stock-out already written.
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                log.Error("生成其他入库单表头失败！调拨单：" + code + ";异常：" + e.Message + "；SQL：\r\n" + mysql);
                                throw new Exception("程序异常，请联系开发人员！");
                            }

                            // One stock-in line is written per stored order line, in the same
                            // order as the stock-out lines.
                            for (int i = 0; i < ttable.Rows.Count; i++)
                            {
                                mysql = @"INSERT INTO dbo.rdrecords08
                        (AutoID,ID,cInvCode,iQuantity,iSOutQuantity,iSOutNum,iFlag,iTrIds,iNQuantity,cItemCode,iinvexchrate,cAssUnit,iNum,
                        cMassUnit,bLPUseFree,iRSRowNO,iOriTrackID,bCosting,bVMIUsed,iExpiratDateCalcu,iordertype,irowno,cbaccounter,cBatch,iPUnitCost,iPPrice,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                        SELECT @AutoID,@ID,a.cInvCode,a.iTVQuantity,'0','0','0',a.AutoID,iTVQuantity,cItemCode,d.iChangRate,c.cCAComUnitCode,iTVNum,
                         '0','0','0','0','1','0','0','0',a.irowno,null,cTVBatch,iTVPCost,iTVPPrice ,a.cFree1,a.cFree2,a.cFree3,a.cFree4,a.cFree5,a.cFree6,a.cFree7,a.cFree8,a.cFree9,a.cFree10
                        from TransVouchs a
                        inner join  TransVouch b on a.ID=b.ID
left join dbo.Inventory  c ON c.cInvCode = a.cInvCode
LEFT JOIN dbo.ComputationUnit d ON c.cCAComUnitCode = d.cComunitCode
                       where a.autoid='" + ttable.Rows[i]["AutoID"].ToString() + "';";
                                cmd.Parameters.Clear();
                                // ChildID2 counts down through the stock-in block.
                                cmd.Parameters.Add(new SqlParameter("@AutoID", ChildID2));
                                cmd.Parameters.Add(new SqlParameter("@ID", FatherID2));
                                cmd.CommandText = mysql;
                                try
                                {
                                    cmd.ExecuteNonQuery();
                                }
                                catch (Exception e)
                                {
                                    log.Error("生成其他出库单表体失败！调拨单：" + code + "；异常：" + e.Message + "；SQL：\r\n" + mysql);
                                    throw new Exception("程序异常，请联系开发人员！");
                                }

                                // This stock-in runs only when UpdateStock is set.
                                if (transDoc.UpdateStock)
                                {
                                    // The 08 values identify the stock-in. UpdateTodoQuantity is
                                    // carried only through vk1.
                                    vk1.cBustypeUN = "调拨入库";
                                    vk1.cVouchTypeUN = "08";
                                    vk1.TableName = "IA_ST_UnAccountVouch08";
                                    vk1.UpdateTodoQuantity = transDoc.UpdateTodoQuantity;
                                    string sTVNumiTVNum = ttable.Rows[i]["iTVNum"].ToString();
                                    if (sTVNumiTVNum == "")
                                        sTVNumiTVNum = "0";
                                    // Stock enters InWHCode as a positive quantity, and the
                                    // trailing numeric arguments are all 0.
                                    DBHelper.UpdateCurrentStockCCGC(cmd, ttable.Rows[i]["cInvCode"].ToString(), InWHCode, ttable.Rows[i]["cTVBatch"].ToString(), Convert.ToDecimal(ttable.Rows[i]["iTVQuantity"].ToString()),
                                        iscurrinum == "1" ? Convert.ToDecimal(sTVNumiTVNum) : 0,
                                        ttable.Rows[i]["cFree1"].ToString(), ttable.Rows[i]["cFree2"].ToString(), ttable.Rows[i]["cFree3"].ToString(), ttable.Rows[i]["cFree4"].ToString(), ttable.Rows[i]["cFree5"].ToString(), ttable.Rows[i]["cFree6"].ToString(), ttable.Rows[i]["cFree7"].ToString(), ttable.Rows[i]["cFree8"].ToString(), ttable.Rows[i]["cFree9"].ToString(), ttable.Rows[i]["cFree10"].ToString(),
                                        "", vk1, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0,
                                        FatherID2, ChildID2);
                                }

                                ChildID2 -= 1;
                            }





                            // id holds only the current document, and each result is merged
                            // into OutDs.
                            id = "'" + FatherID.ToString() + "',";
                            // Unlike the other result queries, the header set has neither DISTINCT
                            // nor TOP 1. An order without lines still yields one line row, with
                            // NULL numbers, through the left join.
                            mysql = @" select a.ID as ID,a.ID as IDs,a.cTVCode as TransCode,a.cODepCode FromDepCode,c.cDepName FromDepName,a.cOWhCode FromWHCode,e.cWhName FromWHName
,a.cIDepCode ToDepCode,d.cDepName ToDepName,a.cIWhCode ToWHCode,f.cWhName ToWHName
                            ,a.cTranRequestCode as TACode ,a.cMaker as CreateUser ,a.dnmaketime as CreateDateTime
                            ,a.cVerifyPerson as Checker ,a.dnverifytime as CheckDateTime 
                              from TransVouch a 
                              left join Department c on a.cODepCode=c.cDepCode
															left join Department d on a.cIDepCode=d.cDepCode
                              left join Warehouse e on a.cOWhCode=e.cWhCode  
															left join Warehouse f on a.cIWhCode=f.cWhCode  
															WHERE A.cVerifyPerson IS NOT NULL AND A.ID in({0})

                      select a.ID as IDs, b.AutoID as DetailID,b.irowno as Sequence  ,b.cInvCode as InvCode ,
                            b.iTVQuantity  as Quantity ,b.iTVNum as Amount,b.iTRIds as TADetailID
,isnull(b.cItemCode,'') ProjectCode,isnull(b.cTVBatch,'') BatchCode,'' version ,'' brand,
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
                            from TransVouch a 
                            left join TransVouchs b on a.ID=b.ID
                            WHERE A.cVerifyPerson IS NOT NULL AND A.ID in({0})";
                            // The trailing comma is trimmed, so the IN list holds just the one
                            // quoted ID, for example '1001'.
                            mysql = string.Format(mysql, id.TrimEnd(','));
                            // Each order's tables are merged into OutDs, which is converted to
                            // JSON once, after all sites.
                            if (OutDs != null)
                                OutDs.Merge(DBHelper.SQlReturnDataSet(mysql, cmd));
                            else
                                OutDs = DBHelper.SQlReturnDataSet(mysql, cmd);
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }
                    }
                    // One commit is made per site, after all its bills succeed.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (cmd.Transaction != null)
                        cmd.Transaction.Rollback();
                    log.Error(ex.Message);
                    // Only the message is rethrown. This site's work has already been rolled back,
                    // and later sites are not processed.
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

            // Returns the merged orders, with their lines nested under details and linked by the
            // IDs column.
            return JSON.DataSetToJson(OutDs, "details", "IDs");
        }
        /// <summary>
        /// Creates transfer orders from a transfer request (TACode), taking departments and
        /// receive/dispatch codes from the request header. It then verifies them, posts stock-out
        /// and stock-in, and updates the request and the production allocation totals.
        /// </summary>
        public string ConfirmTrans(List<LANTAVIATransfer> Bills)
        {
            // OutDs collects the result tables of every created order across all sites.
            DataSet OutDs = null;
            string ids = "";
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // The bills are logged by TACode, user and site before any database work starts.
            LogInfo1(Bills);
            foreach (var workpoint in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {

                    // One connection per site, built from the configured format and this
                    // WorkPoint.
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, workpoint));
                    conn.Open();
                    SqlTransaction st = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = st;
                    cmd.Connection = conn;
                    foreach (var transDoc in Bills)
                    {
                        // The same per-bill reset as in ConfirmTransIN, so the result query covers
                        // only the current order.
                        ids = "";
                        if (workpoint != transDoc.WorkPoint)
                        {
                            continue;
                        }
                        // The consolidation gate runs only when isArrange is "是", once per bill.
                        if (isArrange == "是")
                        {
                            if (!DBHelper.IsInventoryConsolidation(cmd, transDoc.WorkPoint))
                            {
                                throw new Exception("U8正在整理现存量，请稍后再试");
                            }

                        }
                        // The part after the first '_' names the ERP database for all key
                        // reservations of this bill.
                        string ERPDB = transDoc.WorkPoint.Split('_')[1];
                        // All seven segments are read here, because this path creates the order
                        // and writes both records.
                        string[] CRNs = CRNALL.Split('~');
                        string BusType = CRNs[2];
                        string InType = CRNs[3];
                        string OutType = CRNs[4];

                        string OutXh = CRNs[5];
                        string InXh = CRNs[6];
                        string TransType = CRNs[0];
                        string TransXh = CRNs[1];

                        // Segment 4 gives the stock-out value, and segment 5 the stock-in value,
                        // used for their codes and templates.
                        string OutDJLX = DBHelper.GetCardNumber(OutType, cmd);
                        string InDJLX = DBHelper.GetCardNumber(OutXh, cmd);
                        string RdDJLX = DBHelper.GetCardNumber(TransType, cmd);



                        int CCnum = 0;
                        foreach (LANTAVIATransfer aaa in Bills)
                        {
                            CCnum = transDoc.details.Count();
                        }
                        string mysql = "";
                        LANTAVIAUserInfo cUserInfo = new LANTAVIAUserInfo();
                        // The UserName is written as the maker and verifier of the order and as
                        // the handler and maker of both records.
                        cUserInfo = DBHelper.GetPersonInfo(transDoc.User, cmd);
                        string InWHCode = string.Empty;
                        string OutWDHCode = string.Empty;



                        // The request lines are read here, but the lines actually inserted below
                        // come from each detail's TADetailID, not from this result.
                        mysql = "select * from dbo.ST_AppTransVouchs where ID in (select ID from dbo.ST_AppTransVouch where cTVCode='" + SqlText(transDoc.TACode) + "')";
                        DataTable dtb = DBHelper.SQlReturnData(mysql, cmd);

                        // Keys for the new order and its lines are reserved under segment 1, sized
                        // by the input line count.
                        Dictionary<string, int> keys = DBHelper.GetAllCode(ERPDB, TransXh, CCnum.ToString(), transDoc.WorkPoint, cmd);
                        int FatherID = Convert.ToInt32(keys["iFatherId"].ToString());
                        int ChildID = Convert.ToInt32(keys["iChildId"].ToString());
                        DateTime bt = DateTime.Now;
                        // The order code is generated with an empty receive/dispatch code. bt is
                        // reused later for the stock-out code.
                        string code = DBHelper.GetAllRDCode(RdDJLX, bt.ToString(), "admin", "", transDoc.WorkPoint, cmd);
                        // These two codes are looked up without using the results. The header
                        // takes its receive/dispatch codes from the request row instead.
                        DBHelper.GetRDCode(BusType, cmd);
                        DBHelper.GetRDCode(InType, cmd);
                        // The default template of the transfer order kind is written as the
                        // order's VT_ID.
                        string OutTempCode = DBHelper.GetDefaultTemplate(RdDJLX, cmd);
                        // The INSERT ... SELECT reads from ST_AppTransVouch. If TACode matches no
                        // request, no header row is inserted and no error is raised here. The
                        // check after the lines then fails with "不存在".
                        mysql = @"INSERT INTO dbo.TransVouch
                            (cTVCode,dTVDate,cOWhCode,cIWhCode,cODepCode,cIDepCode,cIRdCode,cORdCode,cMaker,ID
                            ,VT_ID,itransflag,dnmaketime
                            ,iswfcontrolled,iPrintCount,cTranRequestCode)
                            SELECT  @cTVCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cOWhCode,@cIWhCode,cODepCode,cIDepCode,cIRdCode,cORdCode,@cMaker,@ID
                            ,@VT_ID,'正向',@GETDATE
                            ,0,0,@cTranRequestCode
FROM ST_AppTransVouch
WHERE cTVCode='" + SqlText(transDoc.TACode) + @"'
";

                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SqlParameter("@ID", FatherID));
                        cmd.Parameters.Add(new SqlParameter("@cTVCode", code));
                        cmd.Parameters.Add(new SqlParameter("@cMaker", cUserInfo.UserName));
                        // @cTranRequestCode stores TACode on the order, which links it back to the
                        // request. The result query returns it as TACode.
                        cmd.Parameters.Add(new SqlParameter("@cTranRequestCode", transDoc.TACode));
                        cmd.Parameters.Add(new SqlParameter("@VT_ID", OutTempCode));
                        // The warehouses come from the caller, even though the header itself is
                        // built from the request row.
                        cmd.Parameters.Add(new SqlParameter("@cOWhCode", transDoc.FromWHCode));
                        cmd.Parameters.Add(new SqlParameter("@cIWhCode", transDoc.ToWHCode));
                        if (IsTimeREP == "1")
                        {
                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            else
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                        }
                        else
                        {

                            cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                        }

                        cmd.CommandText = mysql;
                        try
                        {
                            // A failure is logged with the generated code and rolls back the site.
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            log.Error("生成调拨单表头失败！调拨单：" + code + ";异常：" + e.Message + "；SQL：\r\n" + mysql);
                            throw new Exception("程序异常，请联系开发人员！");
                        }
                        // For example, ID 1001 adds '1001', with a trailing comma that is trimmed
                        // later.
                        ids += "'" + FatherID.ToString() + "',";
                        foreach (LANTAVIATransfers a in transDoc.details)
                        {
                            // The free items are checked before the line is written, as in
                            // ConfirmTransIN.
                            DBHelper.ISCFREE(a.cFree1, a.cFree2, a.cFree3, a.cFree4, a.cFree5, a.cFree6, a.cFree7, a.cFree8, a.cFree9, a.cFree10, cmd);

                            if (DBHelper.bInvBatch(a.InvCode, cmd))
                            {
                                if (a.BatchCode == "")
                                {
                                    log.Error("该物料：" + a.InvCode + "已启用批次，请重新填写！");
                                    throw new Exception("该物料：" + a.InvCode + "已启用批次，请重新填写！");
                                }

                            }
                            else
                            {
                                if (a.BatchCode != "")
                                {
                                    log.Error("该物料：" + a.InvCode + "未启用批次，请重新填写！");
                                    throw new Exception("该物料：" + a.InvCode + "未启用批次，请重新填写！");
                                }
                            }
                            // These stay empty when the item is not found, and are then passed as
                            // NULL.
                            string ComunitCode = "";
                            string ChangRate = "";
                            mysql = @"  SELECT     d.iChangRate,c.cCAComUnitCode
                        from  dbo.Inventory  c
LEFT JOIN dbo.ComputationUnit d ON c.cCAComUnitCode = d.cComunitCode
where c.cinvcode='" + SqlText(a.InvCode) + "'";
                            DataTable Unitdt = DBHelper.SQlReturnData(mysql, cmd);
                            if (Unitdt != null && Unitdt.Rows.Count > 0)
                            {
                                ComunitCode = Unitdt.Rows[0]["cCAComUnitCode"].ToString();
                                ChangRate = Unitdt.Rows[0]["iChangRate"].ToString();
                            }

                            // One batch does two things: it copies the line from the request line
                            // (keeping iTRIds, production order links and memo), then adds the new
                            // quantity to the request's running totals. The update must come after
                            // the insert, because it joins on the row just written.
                            mysql = @"	INSERT INTO dbo.TransVouchs
                                    (cTVCode,cInvCode,iTVNum,iTVQuantity,cTVBatch,autoID,ID,bCosting,iTRIds,iMPoIds,cmocode,imoseq,cItemCode,cAssUnit,iinvexchrate
                                    ,iExpiratDateCalcu,irowno,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,cbMemo)
                                    SELECT @cTVCode,@cInvCode,@iTVNum,@iTVQuantity,@cTVBatch,@autoID,@ID,1,autoid,iMPoIds,cmocode,imoseq,@cItemCode,@cAssUnit,@iinvexchrate
                                    ,0,irowno,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10,cbMemo
FROM ST_AppTransVouchs WHERE autoID='" + SqlText(a.TADetailID) + @"'


update A set A.iTvSumQuantity=isnull(A.iTvSumQuantity,0)+B.iTVQuantity,A.iTVSumNum=isnull(A.iTVSumNum,0)+B.iTVNum
FROM ST_AppTransVouchs A
LEFT JOIN  TransVouchs B ON A.autoID=B.iTRIds AND B.autoID=@autoID
where A.autoID='" + SqlText(a.TADetailID) + @"'
";
                            // @autoID is used twice in the batch: once as the new line's key and
                            // once to find that line in the update's join.
                            cmd.Parameters.Clear();
                            // If TADetailID matches no request line, the SELECT inserts nothing
                            // and the update changes nothing, so that input line does not appear
                            // in the order or its records.
                            cmd.Parameters.Add(new SqlParameter("@ID", FatherID));
                            cmd.Parameters.Add(new SqlParameter("@cTVCode", code));
                            cmd.Parameters.Add(new SqlParameter("@autoID", ChildID));
                            cmd.Parameters.Add(new SqlParameter("@cInvCode", a.InvCode));
                            // The update adds the line's stored quantity to the request total. For
                            // example, a request line at 4 that receives 6 ends at 10, and a NULL
                            // total counts as 0.
                            cmd.Parameters.Add(new SqlParameter("@iTVQuantity", a.Quantity));
                            if (a.Amount == 0)
                                cmd.Parameters.Add(new SqlParameter("@iTVNum", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@iTVNum", a.Amount.ToString("0.00")));
                            if (ComunitCode != "")
                                cmd.Parameters.Add(new SqlParameter("@cAssUnit", ComunitCode));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cAssUnit", System.DBNull.Value));
                            if (ChangRate != "")
                                cmd.Parameters.Add(new SqlParameter("@iinvexchrate", ChangRate));
                            else
                                cmd.Parameters.Add(new SqlParameter("@iinvexchrate", System.DBNull.Value));
                            cmd.Parameters.Add(new SqlParameter("@cTVBatch", a.BatchCode));
                            cmd.Parameters.Add(new SqlParameter("@cItemCode", a.ProjectCode));
                            // Empty free items are stored as NULL, as in ConfirmTransIN.
                            if (a.cFree1 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree1", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree1", a.cFree1));
                            if (a.cFree2 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree2", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree2", a.cFree2));
                            if (a.cFree3 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree3", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree3", a.cFree3));
                            if (a.cFree4 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree4", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree4", a.cFree4));
                            if (a.cFree5 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree5", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree5", a.cFree5));
                            if (a.cFree6 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree6", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree6", a.cFree6));
                            if (a.cFree7 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree7", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree7", a.cFree7));
                            if (a.cFree8 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree8", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree8", a.cFree8));
                            if (a.cFree9 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree9", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree9", a.cFree9));
                            if (a.cFree10 == "")
                                cmd.Parameters.Add(new SqlParameter("@cFree10", System.DBNull.Value));
                            else
                                cmd.Parameters.Add(new SqlParameter("@cFree10", a.cFree10));
                            cmd.CommandText = mysql;
                            // The key is decremented before execution, but the parameter already
                            // holds the current key.
                            ChildID -= 1;
                            try
                            {
                                // A failure in either statement of the batch rolls back the site.
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                log.Error("生成调拨单子表失败！调拨单：" + code + "，行：" + a.Sequence + "；异常：" + e.Message + "；SQL：\r\n" + mysql);
                                throw new Exception("程序异常，请联系开发人员！");
                            }

                        }
                        mysql = "select * from dbo.TransVouch where ID='" + FatherID.ToString() + "';";
                        // The order is read back in the same transaction, so the uncommitted
                        // header is visible.
                        DataTable dt = DBHelper.SQlReturnData(mysql, cmd);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            if (!string.IsNullOrEmpty(dt.Rows[0]["cVerifyPerson"].ToString()))
                            {
                                throw new Exception("调拨单：" + code + "不是开立状态！");
                            }
                            InWHCode = dt.Rows[0]["cIWhCode"].ToString();
                            OutWDHCode = dt.Rows[0]["cOWhCode"].ToString();
                            mysql = string.Format("select * from Warehouse where cWhCode in ('{0}','{1}')", dt.Rows[0]["cOWhCode"].ToString(), dt.Rows[0]["cIWhCode"].ToString());
                            DataTable WHdt = DBHelper.SQlReturnData(mysql, cmd);
                            // Fewer than two warehouse rows rolls back the site, including the
                            // request totals already updated.
                            if (WHdt == null || WHdt.Rows.Count <= 1)
                            {
                                throw new Exception("调拨单中转入或者转出仓库不存在！");
                            }
                        }
                        else
                        {
                            throw new Exception("调拨单：" + code + "在U8中不存在！");
                        }

                        // The verify update stamps @GETDATE and finds the order by its generated
                        // code.
                        mysql = "UPDATE dbo.TransVouch SET cVerifyPerson='" + SqlText(cUserInfo.UserName) + "' ,dVerifyDate=CONVERT(NVARCHAR(10),@GETDATE,23),dnverifytime=@GETDATE WHERE cTVCode='" + code + "'";
                        if (IsTimeREP == "1")
                        {
                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            else
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                        }
                        else
                        {

                            cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                        }

                        cmd.CommandText = mysql;
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            log.Error("审核调拨单失败！异常：" + e.Message + "；\r\n SQL:" + mysql);
                            throw new Exception("程序异常，请联系开发人员！");
                        }

                        // The stored lines, including the iMPoIds copied from the request, drive
                        // both record loops.
                        mysql = "select * from dbo.TransVouchs where ID='" + FatherID.ToString() + "';";
                        DataTable ttable = DBHelper.SQlReturnData(mysql, cmd);


                        VouchKey vk = new VouchKey();
                        // As in the direct path, twice the line count is reserved, and only the
                        // top part is used by the stock-out lines.
                        int num = ttable.Rows.Count + CCnum;
                        Dictionary<string, int> keys2 = DBHelper.GetAllCode(ERPDB, InXh, num.ToString(), transDoc.WorkPoint, cmd);
                        // For example, 2 lines reserve 4 keys. With an iChildId of 7004, the
                        // stock-out lines take 7004 and 7003.
                        int FatherID1 = Convert.ToInt32(keys2["iFatherId"].ToString());
                        int ChildID1 = Convert.ToInt32(keys2["iChildId"].ToString());
                        // RdCode, from segment 2, feeds the stock-out code generator and cRdCode.
                        string RdCode = DBHelper.GetRDCode(BusType, cmd);
                        // bt is the moment taken before the order header, reused here for the
                        // stock-out code.
                        string code1 = DBHelper.GetAllRDCode(OutDJLX, bt.ToString(), "admin", RdCode, transDoc.WorkPoint, cmd);
                        string OutTempCode1 = DBHelper.GetDefaultTemplate(OutDJLX, cmd);
                        // The stock-out header is found by the order code. It copies the out
                        // warehouse and the department taken from the request.
                        mysql = @"INSERT INTO dbo.RdRecord09
        (ID,bRdFlag,cVouchType,cBusType,cSource,cBusCode,cWhCode,dDate,cCode,cRdCode,
        cHandler,cMemo,bTransFlag,cMaker,dVeriDate,bpufirst,biafirst,VT_ID,bIsSTQc,bOMFirst,
        bFromPreYear,bIsComplement,iDiscountTaxType,ireturncount,
        iverifystate,iswfcontrolled,dnmaketime,dnverifytime,bredvouch,cSourceLs,cDepCode)

        SELECT @ID,'0','09','调拨出库','调拨',a.cTVCode,cOWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,
        @cHandler,@cMemo,'0',@cMaker,CONVERT(NVARCHAR(10),@GETDATE,23),'0','0',
        '85','0','0','0','0','0','0','0','0',@GETDATE,@GETDATE,'0','1',cODepCode 
        from dbo.TransVouch a WHERE cTVCode='" + code + "' ";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SqlParameter("@ID", FatherID1));
                        cmd.Parameters.Add(new SqlParameter("@cCode", code1));
                        cmd.Parameters.Add(new SqlParameter("@cHandler", cUserInfo.UserName));
                        cmd.Parameters.Add(new SqlParameter("@cMemo", ""));
                        cmd.Parameters.Add(new SqlParameter("@cMaker", cUserInfo.UserName));
                        cmd.Parameters.Add(new SqlParameter("@VT_ID", OutTempCode1));
                        cmd.Parameters.Add(new SqlParameter("@cRdCode", RdCode));

                        if (IsTimeREP == "1")
                        {
                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            else
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                        }
                        else
                        {

                            cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                        }

                        cmd.CommandText = mysql;
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            log.Error("生成其他出库单失败！调拨单：" + code + "；异常：" + e.Message + "；SQL：\r\n" + mysql);
                            throw new Exception("程序异常，请联系开发人员！");
                        }
                        for (int i = 0; i < ttable.Rows.Count; i++)
                        {
                            // After each stock-out line is written, the transferred quantity is
                            // also added to the matching mom_moallocate row through iMPoIds. Lines
                            // without a production allocation update nothing.
                            mysql = @"INSERT INTO dbo.rdrecords09
                        (AutoID,ID,cInvCode,iQuantity,iSOutQuantity,iSOutNum,iFlag,iTrIds,iNQuantity,iNum,cItemCode,iinvexchrate,cAssUnit,cbMemo,
                        cMassUnit,bLPUseFree,iRSRowNO,iOriTrackID,bCosting,bVMIUsed,iExpiratDateCalcu,iordertype,irowno,cbaccounter,cBatch,iPUnitCost,iPPrice,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                        SELECT @AutoID,@ID,a.cInvCode,a.iTVQuantity,'0','0','0',a.AutoID,iTVQuantity,iTVNum,a.cItemCode,d.iChangRate,c.cCAComUnitCode,cbMemo,
                         '0','0','0','0','1','0','0','0',a.irowno,null,cTVBatch,iTVPCost,iTVPPrice ,a.cFree1,a.cFree2,a.cFree3,a.cFree4,a.cFree5,a.cFree6,a.cFree7,a.cFree8,a.cFree9,a.cFree10
                         from TransVouchs a
                        inner join TransVouch b on a.ID=b.ID
left join dbo.Inventory  c ON c.cInvCode = a.cInvCode
LEFT JOIN dbo.ComputationUnit d ON c.cCAComUnitCode = d.cComunitCode
                        where a.autoid='" + ttable.Rows[i]["AutoID"].ToString() + "'\r\n\r\nupdate a set a.TransQty=isnull(a.TransQty,0)+b.iTVQuantity from mom_moallocate a left join TransVouchs b on a.AllocateId=b.iMPoIds \r\nwhere b.autoid='" + ttable.Rows[i]["AutoID"].ToString() + @"'
;";
                            cmd.Parameters.Clear();
                            // ChildID1 is the current stock-out line key, and it counts down after
                            // each line.
                            cmd.Parameters.Add(new SqlParameter("@AutoID", ChildID1));
                            cmd.Parameters.Add(new SqlParameter("@ID", FatherID1));
                            cmd.CommandText = mysql;
                            try
                            {
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                log.Error("生成其他出库单表体失败！调拨单：" + code + "；异常：" + e.Message + "；SQL：\r\n" + mysql);
                                throw new Exception("程序异常，请联系开发人员！");
                            }

                            // Each stock-out line gets a sub-table row with the same keys.
                            mysql = @"INSERT INTO dbo.rdrecords09sub
                                ( AutoID , ID ,iBG_Ctrl , iBGSTSum )
                                values('" + ChildID1.ToString() + "','" + FatherID1.ToString() + "',0,0)";
                            cmd.CommandText = mysql;
                            cmd.ExecuteNonQuery();
                            if (transDoc.UpdateStock)
                            {
                                // The 09 values identify the stock-out for UpdateCurrentStockCCGC.
                                vk.cBustypeUN = "调拨出库";
                                vk.cVouchTypeUN = "09";
                                vk.TableName = "IA_ST_UnAccountVouch09";
                                string sTVNumiTVNum = ttable.Rows[i]["iTVNum"].ToString();
                                if (sTVNumiTVNum == "")
                                    sTVNumiTVNum = "0";
                                // Stock leaves the out warehouse as a negative quantity, and the
                                // trailing numeric arguments are all 0.
                                DBHelper.UpdateCurrentStockCCGC(cmd, ttable.Rows[i]["cInvCode"].ToString(), OutWDHCode, ttable.Rows[i]["cTVBatch"].ToString(), -Convert.ToDecimal(ttable.Rows[i]["iTVQuantity"].ToString()),
                                    iscurrinum == "1" ? -Convert.ToDecimal(sTVNumiTVNum) : 0,
                                    ttable.Rows[i]["cFree1"].ToString(), ttable.Rows[i]["cFree2"].ToString(), ttable.Rows[i]["cFree3"].ToString(), ttable.Rows[i]["cFree4"].ToString(), ttable.Rows[i]["cFree5"].ToString(), ttable.Rows[i]["cFree6"].ToString(), ttable.Rows[i]["cFree7"].ToString(), ttable.Rows[i]["cFree8"].ToString(), ttable.Rows[i]["cFree9"].ToString(), ttable.Rows[i]["cFree10"].ToString(),
                                    "", vk, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0,
                                    FatherID1, ChildID1);

                            }
                            // The loop counts down through the top part of the reserved block.
                            ChildID1 -= 1;
                        }




                        // A separate VouchKey is used for the stock-in.
                        VouchKey vk1 = new VouchKey();
                        int num1 = ttable.Rows.Count;
                        // A separate key block is reserved for the stock-in, under segment 6.
                        Dictionary<string, int> keys1 = DBHelper.GetAllCode(ERPDB, InXh, num1.ToString(), transDoc.WorkPoint, cmd);
                        int FatherID2 = Convert.ToInt32(keys1["iFatherId"].ToString());
                        int ChildID2 = Convert.ToInt32(keys1["iChildId"].ToString());
                        // bt2 is taken after the stock-out, so the stock-in code is generated for
                        // a later moment.
                        DateTime bt2 = DateTime.Now;
                        // code2RdCode, from segment 3, feeds only the code generator. The header
                        // below takes cIRdCode from the order row instead.
                        string code2RdCode = DBHelper.GetRDCode(InType, cmd);
                        string code2 = DBHelper.GetAllRDCode(InDJLX, bt2.ToString(), "admin", code2RdCode, transDoc.WorkPoint, cmd);
                        string InTempCode = DBHelper.GetDefaultTemplate(InDJLX, cmd);
                        // cRdCode is copied from the order's cIRdCode, which the header insert
                        // took from the request.
                        mysql = @"INSERT INTO dbo.RdRecord08
                        (ID,bRdFlag,cVouchType,cBusType,cSource,cBusCode,cWhCode,dDate,cCode,cRdCode,
                        cHandler,cMemo,bTransFlag,cMaker,dVeriDate,bpufirst,biafirst,VT_ID,bIsSTQc,bOMFirst,
                        bFromPreYear,bIsComplement,iDiscountTaxType,ireturncount,
                        iverifystate,iswfcontrolled,dnmaketime,dnverifytime,bredvouch,cSourceLs,cDepCode)

                         SELECT @ID,'1','08','调拨入库','调拨',a.cTVCode,cIWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,cIRdCode,
                        @cHandler,@cMemo,'0',@cMaker,CONVERT(NVARCHAR(10),@GETDATE,23),'0','0',
                        @VT_ID,'0','0','0','0','0','0','0','0',@GETDATE,@GETDATE,'0','1',cIDepCode 
                        from dbo.TransVouch a 
                        WHERE cTVCode='" + code + "' ";
                        // Only six parameters are added, since the receive/dispatch code comes
                        // from the order row.
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SqlParameter("@ID", FatherID2));
                        cmd.Parameters.Add(new SqlParameter("@cCode", code2));
                        cmd.Parameters.Add(new SqlParameter("@cHandler", cUserInfo.UserName));
                        cmd.Parameters.Add(new SqlParameter("@cMemo", ""));
                        cmd.Parameters.Add(new SqlParameter("@cMaker", cUserInfo.UserName));
                        cmd.Parameters.Add(new SqlParameter("@VT_ID", InTempCode));
                        if (IsTimeREP == "1")
                        {
                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            else
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                else
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                        }
                        else
                        {

                            cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                        }

                        cmd.CommandText = mysql;
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            log.Error("生成其他入库单表头失败！调拨单：" + code + ";异常：" + e.Message + "；SQL：\r\n" + mysql);
                            throw new Exception("程序异常，请联系开发人员！");
                        }

                        // One stock-in line is written per stored order line, in the same order as
                        // the stock-out lines.
                        for (int i = 0; i < ttable.Rows.Count; i++)
                        {
                            mysql = @"INSERT INTO dbo.rdrecords08
                        (AutoID,ID,cInvCode,iQuantity,iSOutQuantity,iSOutNum,iFlag,iTrIds,iNQuantity,iNum,cItemCode,iinvexchrate,cAssUnit,cbMemo,
                        cMassUnit,bLPUseFree,iRSRowNO,iOriTrackID,bCosting,bVMIUsed,iExpiratDateCalcu,iordertype,irowno,cbaccounter,cBatch,iPUnitCost,iPPrice,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                        SELECT @AutoID,@ID,a.cInvCode,a.iTVQuantity,'0','0','0',a.AutoID,iTVQuantity,iTVNum,a.cItemCode,d.iChangRate,c.cCAComUnitCode,cbMemo,
                         '0','0','0','0','1','0','0','0',a.irowno,null,cTVBatch,iTVPCost,iTVPPrice ,a.cFree1,a.cFree2,a.cFree3,a.cFree4,a.cFree5,a.cFree6,a.cFree7,a.cFree8,a.cFree9,a.cFree10
                        from TransVouchs a
                        inner join  TransVouch b on a.ID=b.ID
left join dbo.Inventory  c ON c.cInvCode = a.cInvCode
LEFT JOIN dbo.ComputationUnit d ON c.cCAComUnitCode = d.cComunitCode
                       where a.autoid='" + ttable.Rows[i]["AutoID"].ToString() + "';";
                            cmd.Parameters.Clear();
                            // ChildID2 counts down through the stock-in block.
                            cmd.Parameters.Add(new SqlParameter("@AutoID", ChildID2));
                            cmd.Parameters.Add(new SqlParameter("@ID", FatherID2));
                            cmd.CommandText = mysql;
                            try
                            {
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                log.Error("生成其他出库单表体失败！调拨单：" + code + "；异常：" + e.Message + "；SQL：\r\n" + mysql);
                                throw new Exception("程序异常，请联系开发人员！");
                            }
                            // The stock-in runs only when UpdateStock is set.
                            if (transDoc.UpdateStock)
                            {
                                // The 08 values identify the stock-in. UpdateTodoQuantity is
                                // carried only through vk1.
                                vk1.cBustypeUN = "调拨入库";
                                vk1.cVouchTypeUN = "08";
                                vk1.TableName = "IA_ST_UnAccountVouch08";
                                vk1.UpdateTodoQuantity = transDoc.UpdateTodoQuantity;
                                string sTVNumiTVNum = ttable.Rows[i]["iTVNum"].ToString();
                                if (sTVNumiTVNum == "")
                                    sTVNumiTVNum = "0";
                                // Stock enters InWHCode as a positive quantity, and the trailing
                                // numeric arguments are all 0.
                                DBHelper.UpdateCurrentStockCCGC(cmd, ttable.Rows[i]["cInvCode"].ToString(), InWHCode, ttable.Rows[i]["cTVBatch"].ToString(), Convert.ToDecimal(ttable.Rows[i]["iTVQuantity"].ToString()),
                                    iscurrinum == "1" ? Convert.ToDecimal(sTVNumiTVNum) : 0,
                                    ttable.Rows[i]["cFree1"].ToString(), ttable.Rows[i]["cFree2"].ToString(), ttable.Rows[i]["cFree3"].ToString(), ttable.Rows[i]["cFree4"].ToString(), ttable.Rows[i]["cFree5"].ToString(), ttable.Rows[i]["cFree6"].ToString(), ttable.Rows[i]["cFree7"].ToString(), ttable.Rows[i]["cFree8"].ToString(), ttable.Rows[i]["cFree9"].ToString(), ttable.Rows[i]["cFree10"].ToString(),
                                    "", vk1, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0,
                                    FatherID2, ChildID2);

                            }
                            // The loop counts down through the stock-in block.
                            ChildID2 -= 1;
                        }

                        // TOP 1 limits the header set to one row. Because ids is reset for each
                        // document, that row is the document just created.
                        mysql = @" select top 1 a.ID as ID,a.ID as IDs,a.cTVCode as TransCode,a.cODepCode FromDepCode,c.cDepName FromDepName,a.cOWhCode FromWHCode,e.cWhName FromWHName
,a.cIDepCode ToDepCode,d.cDepName ToDepName,a.cIWhCode ToWHCode,f.cWhName ToWHName
                            ,a.cTranRequestCode as TACode ,a.cMaker as CreateUser ,a.dnmaketime as CreateDateTime
                            ,a.cVerifyPerson as Checker ,a.dnverifytime as CheckDateTime 
                              from TransVouch a 
                              left join Department c on a.cODepCode=c.cDepCode
															left join Department d on a.cIDepCode=d.cDepCode
                              left join Warehouse e on a.cOWhCode=e.cWhCode  
															left join Warehouse f on a.cIWhCode=f.cWhCode  
															WHERE A.cVerifyPerson IS NOT NULL AND A.ID in({0})

                      select DISTINCT a.ID as IDs, b.AutoID as DetailID,b.irowno as Sequence  ,b.cInvCode as InvCode ,
                            b.iTVQuantity  as Quantity ,b.iTVNum as Amount,b.iTRIds as TADetailID
,isnull(b.cItemCode,'') ProjectCode,isnull(b.cTVBatch,'') BatchCode,'' version ,'' brand,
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
                            from TransVouch a 
                            left join TransVouchs b on a.ID=b.ID
                            WHERE A.cVerifyPerson IS NOT NULL AND A.ID in({0}) ";
                        // The trailing comma is trimmed to give a one-item IN list.
                        mysql = string.Format(mysql, ids.TrimEnd(','));
                        // Each order's tables are merged into OutDs, which is converted once at
                        // the end.
                        if (OutDs != null)
                            OutDs.Merge(DBHelper.SQlReturnDataSet(mysql, cmd));
                        else
                            OutDs = DBHelper.SQlReturnDataSet(mysql, cmd);
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                    }
                    // One commit is made per site, after all its bills succeed.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (cmd.Transaction != null)
                        cmd.Transaction.Rollback();
                    log.Error(ex.Message);
                    // Only the message is rethrown. Later sites are not processed.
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
            // Returns the merged orders, with their lines nested under details and linked by IDs.
            return JSON.DataSetToJson(OutDs, "details", "IDs");
        }


        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal. A null value
        /// becomes an empty string through Convert.ToString.
        /// </summary>
        private static string SqlText(object value)
        {
            // For example, a'b becomes a''b, which SQL Server reads back as one quote inside the
            // literal.
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Logs the ID, user and site of each bill. The inner loop runs over the whole list for
        /// every bill, so the second report has n² lines: 3 bills give 9.
        /// </summary>
        private void LogInfo(List<LANTAVIATransferDoc> Bills)
        {
            // report gets one line per bill, and report1 gets the repeated ID lines.
            string report = string.Empty;
            string report1 = string.Empty;
            foreach (LANTAVIATransferDoc cc in Bills)
            {
                // Each line holds the bill's ID, user and WorkPoint.
                report += "\r\n 表头调拨单号：" + cc.ID + "，用户：" + cc.User + "，站点：" + cc.WorkPoint;

                foreach (LANTAVIATransferDoc cc1 in Bills)
                {
                    // This line uses the inner bill's ID, so each outer bill adds every ID once
                    // more.
                    report1 += "\r\n 表体主键ID： " + cc1.ID;
                }


            }
            // The two reports are written as two separate Info entries.
            log.Info(report);
            log.Info(report1);
        }


        /// <summary>
        /// The same logging for request-based bills, keyed by TACode. The second report again has
        /// n² lines.
        /// </summary>
        private void LogInfo1(List<LANTAVIATransfer> Bills)
        {
            // report gets one line per bill, and report1 gets the repeated TACode lines.
            string report = string.Empty;
            string report1 = string.Empty;
            foreach (LANTAVIATransfer cc in Bills)
            {
                // Each line holds the bill's TACode, user and WorkPoint.
                report += "\r\n 表头调拨单号：" + cc.TACode + "，用户：" + cc.User + "，站点：" + cc.WorkPoint;

                foreach (LANTAVIATransfer cc1 in Bills)
                {
                    // This line uses the inner bill's TACode, so each outer bill adds every TACode
                    // once more.
                    report1 += "\r\n 表体主键ID： " + cc1.TACode;
                }


            }
            // The two reports are written as two separate Info entries.
            log.Info(report);
            log.Info(report1);
        }

    }
}
