/*
 * Queries, creates, approves and deletes outsourcing material-return records in the rdrecord11
 * header table and the rdrecords11 line table of an ERP SQL Server database. These are records
 * with the 委外发料 business type whose line quantities are negative. Every public method groups its
 * input documents by WorkPoint and opens one connection and one transaction per distinct
 * WorkPoint. It runs every document of that group through a single shared SqlCommand and commits;
 * on any exception it rolls that group back, logs the message and rethrows it. Because that one
 * command carries every statement, QueryTable and ExecuteCommand reset its text and parameters
 * around each call. Creation checks the source quantities, reserves IDs and a voucher number,
 * inserts the header and lines, writes the returned quantities back to the source order or
 * requisition, can adjust stock, and returns the new records as JSON.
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
    /// Keeps no instance state: each public method builds its own connection and command, so calls
    /// do not depend on one another. The static settings are read from appSettings once, when the
    /// type is first used, so later changes to the configuration file are not seen by a running
    /// process.
    /// </summary>
    public class OutsourcingIssueDoNegative
    {
        /// <summary>
        /// 记录日志
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 连接字符串
        /// </summary>
        private static readonly string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        /// <summary>
        /// 指定账号
        /// </summary>
        private static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];
        /// <summary>
        /// 是否U8存在负库存判断
        /// </summary>
        private static readonly string iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];


        private static readonly string Type = ConfigurationManager.AppSettings["Type"];

        /// <summary>
        /// 领退料单号规则
        /// </summary>
        private static readonly string CRNALL = ConfigurationManager.AppSettings["OutIssCRDNAME"];


        /// <summary>
        /// 是否启用自动下传整理现存量
        /// </summary>
        private static readonly string isArrange = ConfigurationManager.AppSettings["isArrange"];

        /// <summary>
        /// 数量精度
        /// </summary>
        private static readonly string QTNUM = ConfigurationManager.AppSettings["QTNUM"];


        /// <summary>
        /// 日期判断
        /// </summary>
        private static readonly string IsTimeREP = ConfigurationManager.AppSettings["IsTimeREP"];
        /// <summary>
        /// 时间
        /// </summary>
        private static readonly string TimeREP = ConfigurationManager.AppSettings["TimeREP"];

        /// <summary>
        /// 查询配置表
        /// </summary>
        /// <returns></returns>
        public string Get(List<LANTAVIAOutsourcingIssueDoc> infos)
        {
            // Looks up existing negative outsourcing-issue records for each requested document and
            // returns every match as one JSON array of rows. The document's IssueCode, MTime and
            // User narrow the search. A transaction is opened per work point even though this
            // method only reads.
            List<LANTAVIAOutsourcingIssueDoc> lists = new List<LANTAVIAOutsourcingIssueDoc>();

            // dt holds one document's query result. dataTables collects the results across every
            // document and work point: the first result becomes the accumulator, and later results
            // are merged into it.
            DataTable dt = null;
            DataTable dataTables = null;

            // An empty list is rejected before any connection is opened, so no transaction is
            // started for it.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string json = string.Empty;


            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();

            string sqlStr = string.Empty;


            // Each distinct WorkPoint selects its own database through
            // DBHelper.ConnectionStringFor and gets its own transaction. For example, three
            // documents with work points A, B, A give two groups: A (first and third document, in
            // input order), then B.
            foreach (var wpt in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    // The connection is replaced on every work point iteration; the finally block
                    // below closes and disposes the one opened for the current group.
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, wpt));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();

                    // A fresh command is bound to the group's transaction. SqlClient refuses to
                    // run a command on a connection with a pending local transaction unless the
                    // command's Transaction is set, so every query and update in the group goes
                    // through this object.
                    cmd = new SqlCommand();
                    cmd.Transaction = trans;
                    cmd.Connection = conn;

                    foreach (var t in infos)
                    {
                        if (wpt == t.WorkPoint)
                        {
                            LANTAVIAUserInfo user = new LANTAVIAUserInfo();
                            // Resolves the requesting user through DBHelper; the resolved
                            // UserName, not the raw t.User text, is what the maker filter below
                            // compares against.
                            user = DBHelper.GetPersonInfo(t.User, cmd);

                            // Documents whose MTime is earlier than the fixed lower bound in the
                            // code are rejected. This includes an unset DateTime, whose value is
                            // the minimum date.
                            if (t.MTime < new DateTime(2000, 01, 01))
                            {
                                throw new Exception("请输入正确的操作时间：" + t.MTime);
                            }

                            // Selects header and line columns from rdrecord11, joined to lines,
                            // department, warehouse and outsourcing order detail. Only rows with
                            // the 委外发料 business type and a line quantity below zero are selected,
                            // which is the shape CreateOutsourcingIssueDoNegative writes. Optional
                            // filters are appended below as parameters.
                            sqlStr = " select a.ID,iMPoIds,iordercode,a.cCode,a.cDepCode,c.cDepName,a.cWhCode," +
                                        "d.cWhName,a.cSource,a.cMaker,dnmaketime,cHandler,dnverifytime" +
                                        ",cSourceCodeLs," +
                                        "b.AutoID ,b.irowno,b.cInvCode,b.iQuantity,e.MoDetailsID,b.iNum,e.csocode" +
                                        "\r\n                            from rdrecord11 a" +
                                        "\r\n                            left join rdrecords11 b on a.ID=b.ID" +
                                        "\r\n                            left join Department c on a.cDepCode=c.cDepCode" +
                                        "\r\n                            left join Warehouse d on a.cWhCode=d.cWhCode" +
                                        "\r\n                            left join OM_MODetails e on b.iOMoDID=e.MoDetailsID" +
                                        "\r\n                           where a.cBusType='委外发料'" +
                                        "and b.iQuantity<0";
                            List<SqlParameter> parameters = new List<SqlParameter>();
                            // The issue code filter is added only when IssueCode has text; without
                            // it, every matching return record newer than MTime is returned.
                            if (!string.IsNullOrWhiteSpace(t.IssueCode))
                            {
                                sqlStr += " and a.cCode=@IssueCode";
                                parameters.Add(new SqlParameter("@IssueCode", t.IssueCode));
                            }
                            // MTime is a DateTime, so its text is never blank and this filter is
                            // always added. It compares MTime with the first non-null of modify
                            // time, verify time and make time. For example, a record with no
                            // modify time but with a verify time is compared by its verify time.
                            if (!string.IsNullOrWhiteSpace(t.MTime.ToString()))
                            {
                                sqlStr += " and ISNULL(a.dnmodifytime,ISNULL(a.dnverifytime, ISNULL(a.dnmodifytime, a.dnmaketime)))>=@MTime";
                                parameters.Add(new SqlParameter("@MTime", t.MTime));
                            }
                            if (!string.IsNullOrWhiteSpace(t.User))
                            {
                                sqlStr += " and a.CMAKER=@UserName";
                                // Filters on cMaker using the name resolved for t.User. A null
                                // resolved name is sent as an empty string, so only records with
                                // an empty maker would match.
                                parameters.Add(new SqlParameter("@UserName", (object)user.UserName ?? string.Empty));
                            }

                            // QueryTable always returns a table instance, which is empty when
                            // nothing matches, and it clears the parameters afterwards. That lets
                            // this list be rebuilt for the next document.
                            dt = QueryTable(cmd, sqlStr, parameters.ToArray());

                            // A document with no matching rows aborts the whole call. The throw
                            // reaches the catch, which rolls back and rethrows, so the rows
                            // already gathered for earlier documents are not returned.
                            if (dt.Rows.Count <= 0 || dt == null)
                            {
                                throw new Exception("委外发料单：" + t.IssueCode + "，无信息！");
                            }

                            // Every result comes from the same SELECT, so the column sets agree.
                            // Merge appends the later rows into the first table, and that table is
                            // the one serialized.
                            if (dataTables == null)
                            {
                                dataTables = dt;
                            }
                            else
                            {
                                dataTables.Merge(dt);
                            }
                            // Leaves the shared command in plain-text mode with no parameters
                            // before the next document is processed.
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }

                    }

                    // Commits the group's transaction. This method issues only SELECT statements,
                    // so the commit just ends the transaction.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    //回滚物流出库单的事务
                    if (cmd.Transaction != null)
                    {
                        // Rolls back only the current work point's transaction. Groups handled
                        // before it have already committed.
                        cmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // Only the message is carried into the new exception; the original stack trace
                    // and inner exception are not attached.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Runs for every group on both success and failure, so each group's connection
                    // is released before the next group opens its own.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            // Serializes the merged table with Json.NET. dataTables is non-null here because every
            // document must have produced at least one row.
            return JsonConvert.SerializeObject(dataTables);
        }

        /// <summary>
        /// Builds one negative outsourcing-issue record (a return) for each bill and returns header
        /// and line data as JSON. Per bill it checks the source quantities, reserves IDs and a
        /// voucher number, and inserts the header and one line per detail. For each line it also
        /// checks kit completeness, writes the negative quantity back to the source, settles an
        /// auxiliary-quantity remainder and optionally updates stock. All of this runs in one
        /// transaction per work point, so any failure undoes that work point's bills.
        /// </summary>
        public string CreateOutsourcingIssueDoNegative(List<LANTAVIAOutsourcingIssueDoc> Bills)
        {
            // SourceCode is set per bill: to the order code for order-sourced bills, or to the
            // requisition's source order code. The over-issue check reads it later. It is declared
            // outside the loops, so it keeps the previous bill's value when a requisition yields
            // no source order code.
            string SourceCode = "";
            string Sql = string.Empty;
            // ds0 collects the header and line result sets of every bill across all work points;
            // the first result becomes the accumulator.
            DataSet ds0 = null;

            // num is set per detail row by the kit check. It is 1 when the order line has
            // materials whose iWIPtype is not 1, and 0 when all of them are. It keeps its previous
            // value when the order line lookup returns no row.
            int num = 0;
            int n = 0;

            VouchKey cVouch = new VouchKey();



            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();

            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // Logs the incoming headers and detail quantities before any database work, so
            // requests that later fail are still recorded.
            LogInfo(Bills);
            foreach (var wpt in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, wpt));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();

                    cmd = new SqlCommand();
                    cmd.Transaction = trans;
                    cmd.Connection = conn;

                    foreach (var t in Bills)
                    {
                        string sql1 = "";
                        string rdcode1 = "";
                        string IDs = "";
                        if (wpt == t.WorkPoint)
                        {
                            // The work point is expected to contain an underscore; the second
                            // segment is the account passed to DBHelper.GetAllCode. For example,
                            // "X_001" gives "001". A work point without an underscore throws
                            // IndexOutOfRangeException, and the group rolls back.
                            string erpDb = t.WorkPoint.Split('_')[1];
                            // When the isArrange setting is "是", the bill is refused while
                            // DBHelper reports that stock consolidation is running.
                            if (isArrange == "是")
                            {
                                if (!DBHelper.IsInventoryConsolidation(cmd, t.WorkPoint))
                                {
                                    throw new Exception("U8正在整理现存量，请稍后再试");
                                }
                            }
                            LANTAVIAUserInfo user = new LANTAVIAUserInfo();
                            user = DBHelper.GetPersonInfo(t.User, cmd);

                            // A bill with no lines is rejected before any ID or voucher number is
                            // reserved.
                            if (t.details.Count <= 0)
                            {
                                throw new Exception("表体信息不存在！");
                            }

                            // Bills sourced from an outsourcing material requisition are checked
                            // against the requisition line's issued quantity; every other bill is
                            // checked against the outsourcing order material line.
                            if (t.SourceType == "委外领料申请单")
                            {
                                foreach (var d in t.details)
                                {
                                    Sql = "SELECT isnull(fOutQuantity,0) as fOutQuantity,iQuantity " +
                                            "FROM dbo.MaterialAppVouchs" +
                                            " WHERE AutoID=@SourceDetailID";
                                    DataTable dt2 = QueryTable(cmd, Sql, new SqlParameter("@SourceDetailID", d.SourceDetailID));
                                    decimal dl_Qty_QuaryIssue;

                                    decimal irequire;

                                    if (dt2 != null && dt2.Rows.Count > 0)
                                    {
                                        dl_Qty_QuaryIssue = Convert.ToDecimal(dt2.Rows[0]["fOutQuantity"]);
                                        irequire = Convert.ToDecimal(dt2.Rows[0]["iQuantity"]);
                                        // The quantity already issued on the requisition line must
                                        // cover the returned quantity. For example, fOutQuantity
                                        // 10 with Quantity 4 passes, while Quantity 12 gives -2
                                        // and throws.
                                        if ((dl_Qty_QuaryIssue - d.Quantity) < 0)
                                        {
                                            throw new Exception("物料领取小于当前可领用最大数，单据号：" + t.SourceCode +
                                                            "，行号：" + d.Sequence);
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("领料申请单不存在！单据号：" + t.SourceCode);
                                    }
                                }

                            }
                            else
                            {
                                //检查订单行是否关闭
                                Sql = "SELECT distinct isnull(b.cbCloser,'') as CloseUser \r\n                            from dbo.OM_MOMaterials a\r\n                            INNER JOIN OM_MODetails b ON a.MoDetailsID = b.MoDetailsID \r\n                            where a.MOMaterialsID=@SourceDetailID";
                                // Closure is checked only through the first detail's material
                                // line. A non-empty cbCloser on its order line marks the line as
                                // closed and stops the bill.
                                DataTable dt2 = QueryTable(cmd, Sql, new SqlParameter("@SourceDetailID", t.details[0].SourceDetailID));

                                if (dt2 != null && dt2.Rows.Count > 0 && !string.IsNullOrEmpty(dt2.Rows[0][0].ToString()))
                                {
                                    throw new Exception("该委外订单行已关闭，无法领料！");
                                }

                                foreach (var d in t.details)
                                {
                                    Sql = "SELECT isnull(b.fOutExcess,0) as fOutExcess,isnull(a.iSendQTY,0) as IssQty,a.iQuantity " +
                                        " FROM dbo.OM_MOMaterials a " +
                                        " LEFT JOIN dbo.Inventory b " +
                                        " ON a.cInvCode=b.cInvCode " +
                                        " WHERE a.MOMaterialsID=@SourceDetailID";
                                    DataTable dt1 = QueryTable(cmd, Sql, new SqlParameter("@SourceDetailID", d.SourceDetailID));
                                    decimal excess;
                                    decimal dl_Qty_QuaryIssue;
                                    decimal irequire;
                                    decimal maxqty;
                                    if (dt1 != null && dt1.Rows.Count > 0)
                                    {
                                        excess = Convert.ToDecimal(dt1.Rows[0]["fOutExcess"]);
                                        dl_Qty_QuaryIssue = Convert.ToDecimal(dt1.Rows[0]["IssQty"]);
                                        irequire = Convert.ToDecimal(dt1.Rows[0]["iQuantity"]);
                                        maxqty = irequire + (excess * irequire);
                                        // The quantity already sent on the order material line
                                        // (iSendQTY) must cover the return. For example, sent 8
                                        // and returning 3 passes; returning 9 throws.
                                        if (dl_Qty_QuaryIssue - d.Quantity < 0)
                                        {
                                            throw new Exception("物料退料数量超过当前已领用数量，AllocateId：" + d.SourceDetailID);
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("委外订单行子件不存在！AllocateId：" + d.SourceDetailID);
                                    }
                                }

                            }


                            // The number of lines tells DBHelper.GetAllCode how many child IDs to
                            // reserve for this bill.
                            n = t.details.Count();
                            // The OutIssCRDNAME setting must hold at least three parts separated
                            // by '~': voucher type, business key and record code, in that order.
                            // Fewer parts throw IndexOutOfRangeException.
                            string[] CRNALLS = CRNALL.Split('~');
                            string VouchType = CRNALLS[0];
                            string BusKey = CRNALLS[1];
                            string RDCode = CRNALLS[2];
                            string Bustype = DBHelper.GetCardNumber(BusKey, cmd);
                            // The returned dictionary must contain iFatherId and iChildId. The
                            // header uses iFatherId, and the lines count downward from iChildId:
                            // with three lines and iChildId 500, the lines get 500, 499 and 498.
                            Dictionary<string, int> dicauto = DBHelper.GetAllCode(erpDb, RDCode, n.ToString(), t.WorkPoint, cmd);
                            //获取 ID,AutoID
                            int ID = Convert.ToInt32(dicauto["iFatherId"].ToString());
                            int AutoID = Convert.ToInt32(dicauto["iChildId"].ToString());
                            //出库时间 dDate
                            DateTime dDate = System.DateTime.Now;
                            //出库单号
                            string ccode = DBHelper.GetRDCode(VouchType, cmd);
                            //出库单号
                            string ccode1 = DBHelper.GetAllRDCode(Bustype, dDate.ToString(), "admin", ccode, t.WorkPoint, cmd);
                            //产生模版
                            string VT_ID = DBHelper.GetDefaultTemplate(Bustype, cmd);

                            // For order-sourced bills the header copies department, person, vendor
                            // and order code from OM_MOMain. The SELECT spans every material line
                            // of the order; DISTINCT collapses these to one inserted header row as
                            // long as all the selected values agree.
                            if (t.SourceType != "委外领料申请单")
                            {


                                SourceCode = t.SourceCode;
                                //增加一个抬头
                                Sql = @"
                            INSERT INTO dbo.rdrecord11
                            ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,
                            cWhCode ,dDate ,cCode ,cRdCode ,cDepCode,
                            cPersonCode,cHandler ,bTransFlag ,cMaker ,dVeriDate ,
                            bpufirst ,biafirst ,VT_ID ,bIsSTQc ,cPsPcode ,
                            cMPoCode ,iproorderid ,bFromPreYear ,bIsLsQuery ,bIsComplement ,
                            iDiscountTaxType ,ireturncount ,iverifystate ,iswfcontrolled ,dnmaketime ,
                            dnverifytime ,bredvouch ,iPrintCount,cVenCode,iMQuantity)

                            SELECT distinct @ID,0,'11','委外发料','委外订单',
                            @cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,c.cDepCode,
                            c.cPersonCode,@cHandler,0,@cMaker,CONVERT(NVARCHAR(10),@GETDATE,23),
                            0,0,@VT_ID,0,null,
                            c.cCode,a.MoId,0,0,0,
                            0,0,0,0,@GETDATE,
                            @GETDATE,@bredvouch,0,c.cVenCode,null
                            from dbo.OM_MOMaterials a
                            INNER JOIN dbo.OM_MODetails b ON a.MoDetailsID = b.MoDetailsID 
                            LEFT JOIN dbo.OM_MOMain c ON b.MOID = c.MOID               
                            WHERE c.cCode=@SourceCode";

                                // The parameters are added by hand instead of through QueryTable
                                // because the INSERT runs later through ExecuteNonQuery inside its
                                // own try block.
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@SourceCode", t.SourceCode));
                                cmd.Parameters.Add(new SqlParameter("@ID", ID));
                                cmd.Parameters.Add(new SqlParameter("@cWhCode", t.WHCode));
                                cmd.Parameters.Add(new SqlParameter("@cCode", ccode1));
                                cmd.Parameters.Add(new SqlParameter("@cHandler", user.UserName));
                                cmd.Parameters.Add(new SqlParameter("@cMaker", user.UserName));
                                cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                                cmd.Parameters.Add(new SqlParameter("@bredvouch", "0"));
                                cmd.Parameters.Add(new SqlParameter("@cRdCode", ccode));
                                // With IsTimeREP "1", @GETDATE depends on TimeREP and the current
                                // time. If TimeREP falls in the current month and has passed,
                                // @GETDATE is the first day of the next month. If it falls in the
                                // current month and is still ahead, @GETDATE is now. If it falls
                                // in another month, @GETDATE is now when TimeREP has passed and
                                // TimeREP itself otherwise.
                                if (IsTimeREP == "1")
                                {
                                    if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                    {
                                        if (Convert.ToDateTime(TimeREP) < System.DateTime.Now)
                                        {
                                            // Moves to the first day of TimeREP's month and then
                                            // adds a month. For example, a TimeREP on the 20th
                                            // gives the 1st of the following month, at TimeREP's
                                            // time of day. dDate keeps only the yyyy-mm-dd part
                                            // through CONVERT style 23.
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
                            }
                            else
                            {
                                //取领料申请单的来源订单号
                                Sql = "select DISTINCT comcode from MaterialAppVouch a\r\n                                left join MaterialAppVouchs b on a.ID=b.ID where csource is not null" +
                                      "\r\n                                and ccode=@SourceCode";
                                DataTable dt = QueryTable(cmd, Sql, new SqlParameter("@SourceCode", t.SourceCode));
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    foreach (var item in dt.Rows)
                                    {
                                        SourceCode = (((DataRow)item)["comcode"]).ToString();
                                    }
                                }
                                // The header copies the requisition's record code, department,
                                // person, memo and cDefine fields. cMPoCode gets the order code
                                // only when the requisition has exactly one line (c.number = 1).
                                // For example, a requisition with two lines stores NULL there.
                                Sql = "INSERT INTO dbo.rdrecord11\r\n                                    ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cBusCode ,cWhCode ,cMPoCode," +
                                      "\r\n                                      dDate ,cCode ,cRdCode ,cDepCode ,cPersonCode ,cHandler ,cMemo ,\r\n                                      bTransFlag ,cMaker ,cDefine1 ,cDefine2 ,cDefine3 ,cDefine4 ,\r\n                                      cDefine5 ,cDefine6 ,cDefine7 ,cDefine8 ,cDefine9 ,cDefine10 ,\r\n                                      dVeriDate ,bpufirst ,biafirst ,VT_ID ,bIsSTQc ,cDefine11 ,\r\n                                      cDefine12 ,cDefine13 ,cDefine14 ,cDefine15 ,cDefine16 ,\r\n                                      bOMFirst ,bFromPreYear ,bIsComplement ,iDiscountTaxType ,\r\n                                      ireturncount ,iverifystate ,iswfcontrolled ,cModifyPerson ,\r\n                                      dnmaketime ,dnverifytime ,bredvouch ,bmotran ,bHYVouch ,iPrintCount )" +
                                      "\r\n                            SELECT distinct @ID,0,'11','委外发料'," +
                                      "'领料申请单',a.cCode,@cWhCode,case when c.number<>1 then null else comcode end," +
                                      "\r\n                            \t\tCONVERT(NVARCHAR(10),@GETDATE,23),@cCode,a.cRdCode,a.cDepCode,a.cPersonCode,@cHandler,a.cMemo,\r\n                            \t\t0,@cMaker,a.cDefine1,cdefine2,a.cDefine3,a.cDefine4,\r\n                            \t\ta.cDefine5,a.cDefine6,a.cDefine7,a.cDefine8,a.cDefine9,a.cDefine10,\r\n                            \t\tCONVERT(NVARCHAR(10),@GETDATE,23),0,0,@VT_ID,0,a.cDefine11,\r\n                            \t\ta.cDefine12,a.cDefine13,a.cDefine14,a.cDefine15,a.cDefine16,\r\n                            \t\t0,0,0,0,\r\n                            \t\t0,0,0,''," +
                                      "\r\n                            \t\t@GETDATE,@GETDATE,0,0,0,0\r\n                            FROM dbo.MaterialAppVouch a\r\n                            LEFT JOIN dbo.MaterialAppVouchs B ON A.ID=B.ID\r\n                            left join (select COUNT(id) number,id from MaterialAppVouchs group by id) c on a.id=c.ID\r\n                            WHERE a.cCode=@SourceCode";

                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@SourceCode", t.SourceCode));
                                cmd.Parameters.Add(new SqlParameter("@ID", ID));
                                cmd.Parameters.Add(new SqlParameter("@cWhCode", t.WHCode));
                                cmd.Parameters.Add(new SqlParameter("@cCode", ccode1));
                                cmd.Parameters.Add(new SqlParameter("@cHandler", user.UserName));
                                cmd.Parameters.Add(new SqlParameter("@cMaker", user.UserName));
                                cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                                if (IsTimeREP == "1")
                                {
                                    if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                    {
                                        if (Convert.ToDateTime(TimeREP) < System.DateTime.Now)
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
                            }

                            //插入表头
                            try
                            {
                                // A header insert that affects no rows is thrown from inside the
                                // try. The catch then wraps it again with the SQL text, so the log
                                // contains both messages.
                                if (cmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成材料出库单表头失败，受影响行数<=0；");
                                    throw new Exception("生成材料出库单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("生成材料出库单表头失败！SQL：\r\n" + Sql, ex);
                                throw new Exception("生成材料出库单表头失败！SQL：\r\n" + Sql, ex);
                            }

                            string iQty = "";
                            int iro = 0;
                            foreach (var d in t.details)
                            {
                                //增加值到达库中
                                DBHelper.ISCFREE(d.cFree1, d.cFree2, d.cFree3, d.cFree4, d.cFree5, d.cFree6, d.cFree7, d.cFree8, d.cFree9, d.cFree10, cmd);

                                // Finds the order code and order row number of the order line that
                                // owns this material. The kit check and the over-issue check reuse
                                // these two values (sql1 and rdcode1).
                                Sql = "SELECT b.cCode,a.iVouchRowNo  FROM dbo.OM_MODetails a INNER JOIN" +
                                      "\r\n                                dbo.OM_MOMain b ON b.MoId = a.MoId WHERE a.MODetailsID =(select a.MODetailsID from OM_MODetails a left join" +
                                      "\r\nOM_MOMaterials b on a.MoDetailsID=b.MODetailsID where b.MOMaterialsID=@SourceDetailID\r\n)";
                                DataTable dt1 = QueryTable(cmd, Sql, new SqlParameter("@SourceDetailID", d.SourceDetailID));
                                if (dt1 != null && dt1.Rows.Count > 0)
                                {
                                    sql1 = dt1.Rows[0]["cCode"].ToString();
                                    rdcode1 = dt1.Rows[0]["iVouchRowNo"].ToString();

                                    //判断订单行子件是否齐套
                                    Sql = "   select\r\ncount(c.MOMaterialsID) num,d.number\r\nfrom DBO.OM_MOMain a \r\nleft join DBO.OM_MODetails b on a.moid = b.moid" +
                                          "\r\nleft join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID" +
                                          "\r\nleft join(select MODetailsID,COUNT(MOMaterialsID) number from  DBO.OM_MOMaterials where iWIPtype=1 GROUP BY MODetailsID" +
                                          "\r\n) d on b.MODetailsID = d.MODetailsID\r\nwhere a.cCode=@cCode and b.iVouchRowNo=@iVouchRowNo\r\nGROUP BY d.number ";
                                    dt1 = QueryTable(cmd, Sql, new SqlParameter("@cCode", sql1), new SqlParameter("@iVouchRowNo", rdcode1));
                                    if (dt1 != null && dt1.Rows.Count > 0)
                                    {
                                        if (dt1.Rows[0]["num"].ToString() != dt1.Rows[0]["number"].ToString())
                                        {
                                            num = 1;
                                        }
                                        else
                                        {
                                            num = 0;
                                        }
                                    }
                                }
                                iro = iro + 1;

                                // Turns the return into a negative line quantity by changing the
                                // caller's detail object: an input Quantity of 5 becomes -5. Every
                                // later use in this iteration, including the write-back and the
                                // stock call, sees the negative value.
                                d.Quantity = -d.Quantity;
                                iQty = "-a.iQuantity";


                                if (t.SourceType != "委外领料申请单")
                                {
                                    // The order-sourced line takes the inventory code and order
                                    // links from OM_MOMaterials. The auxiliary unit and rate come
                                    // from the inventory's stock-unit record, and iOMoDID and
                                    // iOMoMID tie the line back to the order detail and material
                                    // line.
                                    Sql = "INSERT INTO dbo.rdrecords11\r\n                                ( AutoID,ID ,cInvCode,iQuantity ,cBatch ,iNum,cAssUnit,iinvexchrate,\r\n                                iFlag ,cItemCode ,cName ,iNQuantity ,iMPoIds ,\r\n                                bLPUseFree ,iOriTrackID ,bCosting ,bVMIUsed ,cmocode ,\r\n                                invcode ,imoseq ,iopseq ,iExpiratDateCalcu ,iorderdid ,\r\n                                iordertype ,isotype ,ipesodid ,ipesotype ,cpesocode ,\r\n                                ipesoseq ,irowno ,bcanreplace ,iposflag,iOMoDID,\r\n                                iOMoMID,comcode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)\r\n\r\n                                SELECT distinct\r\n                                @AutoID,@ID,a.cInvCode,@iQuantity,@cBatch,@iNum,d.cComunitCode,d.iChangRate," +
                                        "\r\n                                0,null,null,@iQuantity,NULL,\r\n                                0,0,1,0,NULL,\r\n                                b.cInvCode,NULL,NULL,0,0,\r\n                                0,0,a.MOMaterialsID,'6',c.cCode,\r\n                                NULL, @irowno,0,NULL,b.MODetailsID,\r\n                                a.MOMaterialsID,c.cCode,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10\r\n" +
                                        "                                FROM dbo.OM_MOMaterials a\r\n                                INNER JOIN dbo.OM_MODetails b ON a.MoDetailsID=b.MODetailsID\r\n                                INNER JOIN dbo.OM_MOMain c ON b.MOID=c.MOID\r\n left join dbo.Inventory  f ON f.cInvCode = a.cInvCode \r\n                            LEFT JOIN dbo.ComputationUnit d ON f.cCAComUnitCode = d.cComunitCode" +
                                        "\r\n                                WHERE a.MOMaterialsID=@SourceDetailID";

                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@SourceDetailID", d.SourceDetailID));
                                    cmd.Parameters.Add(new SqlParameter("@AutoID", AutoID));
                                    cmd.Parameters.Add(new SqlParameter("@ID", ID));
                                    cmd.Parameters.Add(new SqlParameter("@iQuantity", d.Quantity));
                                    // An Amount of 0 stores a NULL auxiliary quantity; any other
                                    // Amount is stored negated at two decimals. For example, 2.5
                                    // becomes "-2.50".
                                    if (d.Amount == 0)
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));

                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@iNum", (-d.Amount).ToString("0.00")));
                                    }
                                    cmd.Parameters.Add(new SqlParameter("@cBatch", d.BatchCode));
                                    cmd.Parameters.Add(new SqlParameter("@irowno", iro));
                                    cmd.Parameters.Add(new SqlParameter("@iNQuantity", iQty));
                                    // An empty free-item string is stored as NULL, so only
                                    // non-empty values reach the line's cFree columns.
                                    if (d.cFree1 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", d.cFree1));
                                    }
                                    if (d.cFree2 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", d.cFree2));
                                    }
                                    if (d.cFree3 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", d.cFree3));
                                    }
                                    if (d.cFree4 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", d.cFree4));
                                    }
                                    if (d.cFree5 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", d.cFree5));
                                    }
                                    if (d.cFree6 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", d.cFree6));
                                    }
                                    if (d.cFree7 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", d.cFree7));
                                    }
                                    if (d.cFree8 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", d.cFree8));
                                    }
                                    if (d.cFree9 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", d.cFree9));
                                    }
                                    if (d.cFree10 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", d.cFree10));
                                    }

                                    cmd.CommandText = Sql;
                                }
                                else
                                {
                                    // Runs after the negation, so fOutQuantity plus a negative
                                    // Quantity must not exceed the line's requested quantity. For
                                    // example, issued 10, returning 4 and requested 10 gives 6,
                                    // which passes.
                                    Sql = "SELECT isnull(fOutQuantity,0) as fOutQuantity,iQuantity from MaterialAppVouchs a where a.AutoID=@SourceDetailID ";
                                    DataTable dt2 = QueryTable(cmd, Sql, new SqlParameter("@SourceDetailID", d.SourceDetailID));
                                    if (dt2 != null && dt2.Rows.Count > 0 && Convert.ToDecimal(dt2.Rows[0][0].ToString()) + d.Quantity > Convert.ToDecimal(dt2.Rows[0][1].ToString()))
                                    {
                                        throw new Exception("退料数量不能大于领料单的已出数量！");
                                    }
                                    // The requisition-sourced line copies defines, order links and
                                    // item class from the requisition line. iMaIDs records the
                                    // requisition line's AutoID, and the result query later maps
                                    // it back through that column. These free items are passed
                                    // exactly as received, with no mapping of empty strings to
                                    // NULL.
                                    Sql = @"INSERT INTO dbo.rdrecords11
                                        ( AutoID ,ID ,cInvCode ,iQuantity ,iFlag ,cDefine22 ,iOMoDID,iOMoMID,iNum,cbMemo,
                                          cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,
                                          cItem_class ,cItemCode ,cName ,cItemCName ,iNQuantity ,
                                          cDefine28 ,cDefine29 ,cDefine30 ,cDefine31 ,cDefine32 ,
                                          cDefine33 ,cDefine34 ,cDefine35 ,cDefine36 ,cDefine37 ,
                                          bLPUseFree ,iOriTrackID ,bCosting ,bVMIUsed ,iMaIDs ,
                                          iExpiratDateCalcu ,iordertype ,isotype ,ipesotype ,irowno,
                                          cBatch,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                                SELECT @AutoID,@ID,a.cInvCode,@iQuantity,0,a.cDefine22,a.iOMoDID,a.iOMoMID,@iNum,a.cbMemo,
                                		a.cDefine23,a.cDefine24,a.cDefine25,a.cDefine26,a.cDefine27,
                                		a.cItem_class,@cItemCode,a.cName,a.cItemCName,@iQuantity,
                                		a.cDefine28,a.cDefine29,a.cDefine30,a.cDefine31,a.cDefine32,
                                		a.cDefine33,a.cDefine34,a.cDefine35,a.cDefine36,a.cDefine37,
                                		0,0,1,0,a.AutoID,
                                		0,0,0,0,@irowno,
                                        @cBatch,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
                                FROM dbo.MaterialAppVouchs a WHERE a.AutoID=@SourceDetailID";

                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@SourceDetailID", d.SourceDetailID));
                                    cmd.Parameters.Add(new SqlParameter("@ID", ID));
                                    cmd.Parameters.Add(new SqlParameter("@AutoID", AutoID));
                                    cmd.Parameters.Add(new SqlParameter("@iQuantity", d.Quantity));
                                    if (d.Amount == 0)
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));

                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@iNum", (-d.Amount).ToString("0.00")));
                                    }
                                    cmd.Parameters.Add(new SqlParameter("@irowno", iro));
                                    cmd.Parameters.Add(new SqlParameter("@cBatch", d.BatchCode));
                                    cmd.Parameters.Add(new SqlParameter("@cItemCode", d.ProjectCode));
                                    cmd.Parameters.Add(new SqlParameter("@cFree1", d.cFree1));
                                    cmd.Parameters.Add(new SqlParameter("@cFree2", d.cFree2));
                                    cmd.Parameters.Add(new SqlParameter("@cFree3", d.cFree3));
                                    cmd.Parameters.Add(new SqlParameter("@cFree4", d.cFree4));
                                    cmd.Parameters.Add(new SqlParameter("@cFree5", d.cFree5));
                                    cmd.Parameters.Add(new SqlParameter("@cFree6", d.cFree6));
                                    cmd.Parameters.Add(new SqlParameter("@cFree7", d.cFree7));
                                    cmd.Parameters.Add(new SqlParameter("@cFree8", d.cFree8));
                                    cmd.Parameters.Add(new SqlParameter("@cFree9", d.cFree9));
                                    cmd.Parameters.Add(new SqlParameter("@cFree10", d.cFree10));
                                    cmd.CommandText = Sql;
                                }
                                //插入表体
                                try
                                {
                                    // A line insert that affects no rows is rethrown inside the
                                    // try and wrapped with the SQL text by the catch. Any failure
                                    // aborts the whole work point group.
                                    if (cmd.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("生产退料单表体失败，受影响行数<=0；");
                                        throw new Exception("生产退料单表体失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Error("生产退料单表体失败" + Sql, ex);
                                    throw new Exception("生产退料单表体失败 " + Sql, ex);
                                }

                                //检验超发---
                                if (num == 1 && t.CompleteVerification)
                                {
                                    #region 开关设置
                                    // The iMOProInCtrlBySet account setting selects the check: "1"
                                    // checks the order as a whole, and "2" checks key materials.
                                    // Any other value skips the check.
                                    Sql = " select cValue from AccInformation where cName=N'iMOProInCtrlBySet' ";
                                    DataTable Detailsdt = DBHelper.SQlReturnData(Sql, cmd);
                                    if (Detailsdt != null && Detailsdt.Rows.Count > 0)
                                    {
                                        if (Detailsdt.Rows[0]["cValue"].ToString() == "1")//订单品控
                                        {
                                            // lotqty is the number of kits one material supports:
                                            // the line quantity when the material is fully sent,
                                            // otherwise line quantity ÷ required × sent. For
                                            // example, 100 ÷ 200 × 50 gives 25. MIN over the
                                            // materials gives the kits supported. QTNUM sets the
                                            // rounding-up scale: QTNUM 2 gives '100', so 3.141
                                            // becomes 3.15.
                                            Sql = "select cCode,iVouchRowNo, ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int) min_lotqty from \r\n(select a.cCode,b.iVouchRowNo,\r\n(case when c.MOMaterialsID is null then b.iQuantity else(case when c.iQuantity=c.iSendQTY then b.iQuantity else b.iQuantity/c.iQuantity*c.iSendQTY end)end) lotqty \r\n                                    from DBO.OM_MOMain a \r\n                                    left join DBO.OM_MODetails b on a.moid = b.moid\r\n                                    left join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID\r\n                             \r\n                                    left join DBO.Inventory_Sub f on c.cInvCode=f.cInvSubCode\r\n                                    where a.cCode=@SourceCode and b.iVouchRowNo=@iVouchRowNo\r\n                                    and  c.iQuantity<>0  and c.iWIPtype<>1\r\n                                    ) tt\r\n                                    group by cCode,iVouchRowNo";
                                            // Uses the bill-level SourceCode and the row number
                                            // found for this material, so the check covers the
                                            // whole order line and not just this material.
                                            Detailsdt = QueryTable(cmd, Sql, new SqlParameter("@SourceCode", SourceCode), new SqlParameter("@iVouchRowNo", rdcode1));
                                            if (Detailsdt == null || Detailsdt.Rows.Count == 0)
                                            {
                                                throw new Exception("该物料：" + d.InvCode + "在订单内未领料！");
                                            }
                                            // A result of zero or less means no kit of the order
                                            // line has been supplied, and the bill is refused.
                                            if (Convert.ToDecimal(Detailsdt.Rows[0]["min_lotqty"]) <= 0)
                                            {
                                                throw new Exception("该物料：" + d.InvCode + "在订单内未领料<=0！");
                                            }
                                        }
                                        else if (Detailsdt.Rows[0]["cValue"].ToString() == "2")//关键件
                                        {
                                            // The bControlKeyMaterial setting picks between two
                                            // branches. Both run the same kit query and the same
                                            // three comparisons; they differ only in the text of
                                            // the final message.
                                            Sql = "select cValue from AccInformation where cName=N'bControlKeyMaterial'";
                                            Detailsdt = DBHelper.SQlReturnData(Sql, cmd);
                                            if (Detailsdt != null && Detailsdt.Rows.Count > 0)
                                            {
                                                if (Detailsdt.Rows[0]["cValue"].ToString() == "true")
                                                {
                                                    Sql = "select cCode,iVouchRowNo, ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int) min_lotqty from \r\n(select a.cCode,b.iVouchRowNo,\r\n(case when c.MOMaterialsID is null then b.iQuantity else(case when c.iQuantity=c.iSendQTY then b.iQuantity else b.iQuantity/c.iQuantity*c.iSendQTY end)end) lotqty \r\n                                    from DBO.OM_MOMain a \r\n                                    left join DBO.OM_MODetails b on a.moid = b.moid\r\n                                    left join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID\r\n                             \r\n                                    left join DBO.Inventory_Sub f on c.cInvCode=f.cInvSubCode\r\n                                    where a.cCode=@SourceCode and b.iVouchRowNo=@iVouchRowNo\r\n                                    and  c.iQuantity<>0  and c.iWIPtype<>1\r\n                                    ) tt\r\n                                    group by cCode,iVouchRowNo";
                                                    Detailsdt = QueryTable(cmd, Sql, new SqlParameter("@SourceCode", SourceCode), new SqlParameter("@iVouchRowNo", rdcode1));
                                                    if (Detailsdt == null || Detailsdt.Rows.Count == 0)
                                                    {
                                                        throw new Exception("该物料：" + d.InvCode + "在订单内未有可用领料！");
                                                    }
                                                    if (Convert.ToDecimal(Detailsdt.Rows[0]["min_lotqty"]) <= 0)
                                                    {
                                                        throw new Exception("该物料：" + d.InvCode + "在订单内未领料！");
                                                    }
                                                    if ((Convert.ToDecimal(Detailsdt.Rows[0]["min_lotqty"]) - d.Quantity) < 0)
                                                    {
                                                        throw new Exception("该物料：" + d.InvCode + "入库数量大于关键物料领料套数！");
                                                    }
                                                }
                                                else
                                                {
                                                    Sql = "select cCode,iVouchRowNo, ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int) min_lotqty from \r\n(select a.cCode,b.iVouchRowNo,\r\n(case when c.MOMaterialsID is null then b.iQuantity else(case when c.iQuantity=c.iSendQTY then b.iQuantity else b.iQuantity/c.iQuantity*c.iSendQTY end)end) lotqty \r\n                                    from DBO.OM_MOMain a \r\n                                    left join DBO.OM_MODetails b on a.moid = b.moid\r\n                                    left join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID\r\n                             \r\n                                    left join DBO.Inventory_Sub f on c.cInvCode=f.cInvSubCode\r\n                                    where a.cCode=@SourceCode and b.iVouchRowNo=@iVouchRowNo\r\n                                    and  c.iQuantity<>0  and c.iWIPtype<>1\r\n                                    ) tt\r\n                                    group by cCode,iVouchRowNo";
                                                    Detailsdt = QueryTable(cmd, Sql, new SqlParameter("@SourceCode", SourceCode), new SqlParameter("@iVouchRowNo", rdcode1));
                                                    if (Detailsdt == null || Detailsdt.Rows.Count == 0)
                                                    {
                                                        throw new Exception("该物料：" + d.InvCode + "在订单内未有可用领料！");
                                                    }
                                                    if (Convert.ToDecimal(Detailsdt.Rows[0]["min_lotqty"]) <= 0)
                                                    {
                                                        throw new Exception("该物料：" + d.InvCode + "在订单内未领料！");
                                                    }
                                                    if ((Convert.ToDecimal(Detailsdt.Rows[0]["min_lotqty"]) - d.Quantity) < 0)
                                                    {
                                                        throw new Exception("该物料：" + d.InvCode + "入库数量大于领料套数！");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    #endregion
                                }

                                //检验超发--end

                                //回写订单已领数量

                                if (t.SourceType != "委外领料申请单")
                                {
                                    // Adds the negative quantity to both sent counters, so a
                                    // return lowers them. For example, iSendQTY 10 and Quantity -4
                                    // gives 6. ExecuteCommand throws when no material line
                                    // matches.
                                    Sql = "update OM_MOMaterials set iSendQTY=isnull(iSendQTY,0)+@Quantity" +
                                                         ",fsendapplyqty=isnull(fsendapplyqty,0)+@Quantity" +
                                                          " where MOMaterialsID=@SourceDetailID ";
                                    ExecuteCommand(cmd, Sql, "回写委外订单子件已领数量失败！",
                                        new SqlParameter("@Quantity", d.Quantity), new SqlParameter("@SourceDetailID", d.SourceDetailID));
                                }
                                else
                                {
                                    // Runs two updates in one batch. It lowers the order material
                                    // counters of the line that the requisition points to through
                                    // iOMoMID, and then lowers the requisition line's issued
                                    // quantity by the same amount.
                                    Sql =
                                        "update OM_MOMaterials set iSendQTY=isnull(iSendQTY,0)+@Quantity" +
                                        ",fsendapplyqty=isnull(fsendapplyqty,0)+@Quantity" +
                                        " where MOMaterialsID=(select iOMoMID from  MaterialAppVouchs where AutoID=@SourceDetailID) \r\n                            update MaterialAppVouchs set fOutQuantity=isnull(fOutQuantity,0)+@Quantity" +
                                        " where AutoID=@SourceDetailID\r\n                            ";
                                    ExecuteCommand(cmd, Sql, "回写委外订单子件已领数量失败！",
                                        new SqlParameter("@Quantity", d.Quantity), new SqlParameter("@SourceDetailID", d.SourceDetailID));
                                }


                                if (t.SourceType != "委外领料申请单")
                                {
                                    // When the order material is fully issued and has an auxiliary
                                    // quantity, SiNum is its iNum minus the iNum sum already on
                                    // record lines, and this sum includes the line just inserted.
                                    // For example, iNum 10 against a recorded sum of 9.70 leaves
                                    // 0.30, which is added to the current line.
                                    Sql =
                                            "select isnull(iSendQTY,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum" +
                                            ",ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from OM_MOMaterials a\r\n                        LEFT JOIN (select sum(iNum) NiNum,iOMoMID from rdrecords11 GROUP BY iOMoMID) b on a.MOMaterialsID=b.iOMoMID\r\n                        where  a.MOMaterialsID=@SourceDetailID";
                                    DataTable SJDT = QueryTable(cmd, Sql, new SqlParameter("@SourceDetailID", d.SourceDetailID));
                                    if (SJDT != null && SJDT.Rows.Count > 0)
                                    {
                                        foreach (DataRow item in SJDT.Rows)
                                        {
                                            //入库数确认后，需要判断最新数量是否与详单数量一致。
                                            //如果一致则将SiNum（订单子件出库数-本单据中已出库总数）修改到本次出库单中，确认更新辅助计量
                                            if (Convert.ToDecimal(item["fOutQuantity"].ToString()) == Convert.ToDecimal(item["iQuantity"].ToString())
                                                && Convert.ToDecimal(item["iNum"].ToString()) != 0 && Convert.ToDecimal(item["SiNum"].ToString()) != 0)
                                            {
                                                // AutoID still identifies the current line here,
                                                // because it is decremented only at the end of the
                                                // iteration. SiNum is placed into the SQL text as a
                                                // literal number.
                                                Sql = "Update rdrecords11 set iNum=isnull(iNum,0)+(" + item["SiNum"].ToString() +
                                                                        ") where autoid='" + AutoID.ToString() + "' ";
                                                // Keeps the in-memory Amount in step with the
                                                // adjusted line: it is rounded to two decimals and
                                                // SiNum is added, so the stock call below uses the
                                                // settled auxiliary quantity.
                                                d.Amount = Convert.ToDecimal(d.Amount.ToString("0.00")) + Convert.ToDecimal(item["SiNum"].ToString());
                                                DBHelper.CmdExecuteNonQuery(Sql, cmd, "辅计量余数处理失败！");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // This is the same remainder rule as the order branch, applied
                                    // to the requisition line. It sums the record lines linked
                                    // through iMaIDs instead of iOMoMID.
                                    Sql = "select isnull(fOutQuantity,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum" +
                                          ",ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from MaterialAppVouchs a\r\n                        LEFT JOIN (select sum(iNum) NiNum,iMaIDs from rdrecords11 GROUP BY iMaIDs) b on a.AutoID=b.iMaIDs\r\n                        where  a.AutoID=@SourceDetailID";
                                    DataTable SJDT = QueryTable(cmd, Sql, new SqlParameter("@SourceDetailID", d.SourceDetailID));
                                    if (SJDT != null && SJDT.Rows.Count > 0)
                                    {
                                        foreach (DataRow item in SJDT.Rows)
                                        {
                                            //入库数确认后，需要判断最新数量是否与详单数量一致。
                                            //如果一致则将SiNum（订单子件出库数-本单据中已出库总数）修改到本次出库单中，确认更新辅助计量
                                            if (Convert.ToDecimal(item["fOutQuantity"].ToString()) == Convert.ToDecimal(item["iQuantity"].ToString())
                                                && Convert.ToDecimal(item["iNum"].ToString()) != 0 && Convert.ToDecimal(item["SiNum"].ToString()) != 0)
                                            {
                                                Sql = "Update rdrecords11 set iNum=isnull(iNum,0)+(" + item["SiNum"].ToString() +
                                                      ") where autoid='" + AutoID.ToString() + "' ";
                                                d.Amount = Convert.ToDecimal(d.Amount.ToString("0.00")) + Convert.ToDecimal(item["SiNum"].ToString());
                                                DBHelper.CmdExecuteNonQuery(Sql, cmd, "辅计量余数处理失败！");
                                            }
                                        }
                                    }

                                }

                                //库存更新
                                if (t.UpdateStock)
                                {
                                    // The voucher key fields are assigned the same fixed values on
                                    // every line; the one instance is shared across all bills.
                                    cVouch.cBustypeUN = "委外发料";
                                    cVouch.cVouchTypeUN = "11";
                                    cVouch.TableName = "IA_ST_UnAccountVouch11";

                                    // The quantity argument is -(d.Quantity), which after the
                                    // earlier negation equals the original input quantity. The
                                    // auxiliary argument is -(d.Amount) only when iscurrinum is
                                    // "1", otherwise 0. The header and line IDs tie the stock
                                    // change to this record.
                                    DBHelper.UpdateCurrentStockCCGC(cmd, d.InvCode, t.WHCode, d.BatchCode, -(d.Quantity),
                                        iscurrinum == "1" ? -(d.Amount) : 0, d.cFree1, d.cFree2, d.cFree3, d.cFree4, d.cFree5, d.cFree6, d.cFree7, d.cFree8, d.cFree9, d.cFree10, "", cVouch, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, ID, AutoID);
                                }

                                // IDs holds the header ID quoted and followed by a comma. It is
                                // assigned, not appended, and every line of a bill shares the same
                                // header ID.
                                IDs = "'" + ID.ToString() + "',";
                                // Moves to the next reserved child ID, counting down from
                                // iChildId.
                                AutoID--;
                            }


                            //获取最新表头物流数据及表体
                            Sql = "select DISTINCT a.ID  as ID,a.ID as IDs,a.cCode as IssueNEGCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,\r\n                            d.cWhName WHName,a.cSource,cMPoCode,a.cMaker,dnmaketime,cHandler,dnverifytime " +
                                  "\r\n                            from rdrecord11 a\r\n                            left join Department c on a.cDepCode=c.cDepCode\r\n                            left join Warehouse d on a.cWhCode=d.cWhCode\r\n                           where a.cBusType='委外发料' and a.ID in ({0})" +
                                  "\r\n\r\n               select DISTINCT a.ID as IDs,(case when isnull(f.AutoID,'')='' then h.MOMaterialsID else f.AutoID end) as SourceDetailID,b.irowno as Sequence " +
                                  ",b.iordercode,b.cInvCode,b.iQuantity,b.iNum,b.AutoID as DetailID" +
                                  "\r\n,isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand," +
                                  "\r\nisnull(b.cFree1,'') as cFree1," +
                                  "\r\nisnull(b.cFree2,'') as cFree2," +
                                  "\r\nisnull(b.cFree3,'') as cFree3," +
                                  "\r\nisnull(b.cFree4,'') as cFree4," +
                                  "\r\nisnull(b.cFree5,'') as cFree5," +
                                  "\r\nisnull(b.cFree6,'') as cFree6," +
                                  "\r\nisnull(b.cFree7,'') as cFree7," +
                                  "\r\nisnull(b.cFree8,'') as cFree8," +
                                  "\r\nisnull(b.cFree9,'') as cFree9," +
                                  "\r\nisnull(b.cFree10,'') as cFree10" +
                                  "\r\n                           from rdrecord11 a" +
                                  "\r\n                            left join rdrecords11 b on a.ID=b.ID" +
                                  "\r\n                            left join Department c on a.cDepCode=c.cDepCode" +
                                  "\r\n                            left join Warehouse d on a.cWhCode=d.cWhCode                          " +
                                  "\r\n                            left join OM_MOMaterials h on b.iOMoMID=h.MOMaterialsID" +
                                  "\r\n                            left join MaterialAppVouchs f on b.iMaIDs=f.autoid" +
                                  "\r\n                           where a.cBusType='委外发料' and a.ID in ({0})";
                            // Drops the trailing comma so the IN list is valid. For example,
                            // "'1024'," becomes "'1024'".
                            Sql = string.Format(Sql, IDs.TrimEnd(','));

                            // Each bill's two tables are merged into ds0, so the final result
                            // holds every created record across bills and work points.
                            if (ds0 != null)
                            {
                                ds0.Merge(DBHelper.SQlReturnDataSet(Sql, cmd));
                            }
                            else
                            {
                                ds0 = DBHelper.SQlReturnDataSet(Sql, cmd);
                            }




                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }

                    }


                    // Commits all bills of this work point together. A failure in a later work
                    // point does not undo this commit.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    //回滚物流出库单的事务
                    if (cmd.Transaction != null)
                    {
                        // Undoes every insert, write-back and stock change made for this work
                        // point's bills.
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

            // Converts the collected data set to JSON through the JSON helper, passing "details"
            // and the IDs column that both result sets share.
            return JSON.DataSetToJson(ds0, "details", "IDs");
        }


        /// <summary>
        /// Marks each record as handled and, when requested, deducts its lines from stock. Per
        /// document it sets cHandler and the modify dates on the header. With UpdateStock set, it
        /// checks that stock covers each line and then calls DBHelper.UpdateCurrentStockCCGC with
        /// the negated quantities. The returned string is always empty.
        /// </summary>
        public string Approve(List<LANTAVIAOutsourcingIssueDoc> infos)
        {
            List<LANTAVIAOutsourcingIssueDoc> lists = new List<LANTAVIAOutsourcingIssueDoc>();
            string json = string.Empty;
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }


            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();

            string sqlStr = string.Empty;


            foreach (var wpt in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, wpt));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();

                    cmd = new SqlCommand();
                    cmd.Transaction = trans;
                    cmd.Connection = conn;

                    foreach (var t in infos)
                    {
                        if (wpt == t.WorkPoint)
                        {
                            LANTAVIAUserInfo user = new LANTAVIAUserInfo();
                            user = DBHelper.GetPersonInfo(t.User, cmd);

                            if (t.MTime < new DateTime(2000, 01, 01))
                            {
                                throw new Exception("请输入正确的操作时间：" + t.MTime);
                            }

                            // Sets the handler and the modify timestamps. dnmodifytime is taken
                            // from GETDATE() with CONVERT style 112, which keeps only yyyymmdd.
                            // ExecuteCommand throws its message when no header has this ID.
                            sqlStr = "UPDATE  dbo.rdrecord11 SET cHandler =@cHandler ,\r\n                            dnmodifytime  =CONVERT(VARCHAR(50),GETDATE(),112),dModifyDate  =GETDATE() WHERE ID=@ID";
                            ExecuteCommand(cmd, sqlStr, "未查询到对应数据！",
                                new SqlParameter("@cHandler", (object)user.UserName ?? string.Empty), new SqlParameter("@ID", t.ID));

                            //查询单据表体
                            sqlStr = "select * from  dbo.rdrecords11 a\r\n                                 left join  dbo.rdrecord11 b on a.ID=b.ID  WHERE b.ID=@ID";

                            // Loads every line together with its header columns. The stock check
                            // reads cWhCode from the header part of this result.
                            DataTable dt1 = QueryTable(cmd, sqlStr, new SqlParameter("@ID", t.ID));

                            if (t.UpdateStock)
                            {
                                // For each line, the stock row must match inventory, batch, all
                                // ten free items and the warehouse exactly. It must hold at least
                                // the line's quantity: stock 5 against a line of 3 passes, while
                                // no matching row throws "not in stock table".
                                for (int i = 0; i < dt1.Rows.Count; i++)
                                {
                                    sqlStr = "SELECT cBatch,iQuantity from CurrentStock WHERE cInvCode=@cInvCode" +
                                                            " AND cBatch=@cBatch AND cFree1=@cFree1 AND cFree2=@cFree2" +
                                                            " AND cFree3=@cFree3 AND cFree4=@cFree4 AND cFree5=@cFree5" +
                                                            " AND cFree6=@cFree6 AND cFree7=@cFree7 AND cFree8=@cFree8" +
                                                            " AND cFree9=@cFree9 AND cFree10=@cFree10 and cWhCode=@cWhCode";
                                    SqlParameter[] stockParams = new SqlParameter[] {
                                        new SqlParameter("@cInvCode", dt1.Rows[i]["cInvCode"].ToString()),
                                        new SqlParameter("@cBatch", dt1.Rows[i]["cBatch"].ToString()),
                                        new SqlParameter("@cFree1", dt1.Rows[i]["cFree1"].ToString()),
                                        new SqlParameter("@cFree2", dt1.Rows[i]["cFree2"].ToString()),
                                        new SqlParameter("@cFree3", dt1.Rows[i]["cFree3"].ToString()),
                                        new SqlParameter("@cFree4", dt1.Rows[i]["cFree4"].ToString()),
                                        new SqlParameter("@cFree5", dt1.Rows[i]["cFree5"].ToString()),
                                        new SqlParameter("@cFree6", dt1.Rows[i]["cFree6"].ToString()),
                                        new SqlParameter("@cFree7", dt1.Rows[i]["cFree7"].ToString()),
                                        new SqlParameter("@cFree8", dt1.Rows[i]["cFree8"].ToString()),
                                        new SqlParameter("@cFree9", dt1.Rows[i]["cFree9"].ToString()),
                                        new SqlParameter("@cFree10", dt1.Rows[i]["cFree10"].ToString()),
                                        new SqlParameter("@cWhCode", dt1.Rows[i]["cWhCode"].ToString()) };
                                    DataTable dt0 = QueryTable(cmd, sqlStr, stockParams);

                                    if (dt0 != null && dt0.Rows.Count > 0)
                                    {
                                        if (Convert.ToDecimal(dt0.Rows[0]["iQuantity"].ToString()
                                        ) < Convert.ToDecimal(dt1.Rows[i]["iQuantity"].ToString()))
                                        {
                                            throw new Exception("物料条码的数量大于U8现存量物料数量,物料:" +
                                                dt1.Rows[i]["cInvCode"].ToString());
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("物料:" +
                                                         dt1.Rows[i]["cInvCode"].ToString() +
                                                         "在现存量表中不存在!");
                                    }


                                    // Each line gets a fresh voucher key with the 领料 business
                                    // type; the values are the same on every line.
                                    VouchKey cVouch = new VouchKey();
                                    cVouch.cBustypeUN = "领料";
                                    cVouch.cVouchTypeUN = "11";
                                    cVouch.TableName = "IA_ST_UnAccountVouch11";


                                    // The line quantity is negated before it is passed. The
                                    // auxiliary quantity is negated only when iscurrinum is "1"
                                    // and the line has a value; an empty iNum passes 0.
                                    DBHelper.UpdateCurrentStockCCGC(cmd, dt1.Rows[i]["cInvCode"].ToString(),
                                     dt1.Rows[i]["cWhCode"].ToString(), dt1.Rows[i]["cBatch"].ToString(),
                                     -(Convert.ToDecimal(dt1.Rows[i]["iQuantity"].ToString()))
                                     , iscurrinum == "1" ? (dt1.Rows[i]["iNum"].ToString() == "" ? 0 : -Convert.ToDecimal(dt1.Rows[i]["iNum"].ToString())) : 0,
                                     dt1.Rows[i]["cFree1"].ToString(),
                                     dt1.Rows[i]["cFree2"].ToString(),
                                     dt1.Rows[i]["cFree3"].ToString(),
                                     dt1.Rows[i]["cFree4"].ToString(),
                                     dt1.Rows[i]["cFree5"].ToString(),
                                     dt1.Rows[i]["cFree6"].ToString(),
                                     dt1.Rows[i]["cFree7"].ToString(),
                                     dt1.Rows[i]["cFree8"].ToString(),
                                     dt1.Rows[i]["cFree9"].ToString(),
                                     dt1.Rows[i]["cFree10"].ToString(), "", cVouch,
                                     "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0,
                                    Convert.ToInt32(dt1.Rows[i]["ID"].ToString()),
                                    Convert.ToInt32(dt1.Rows[i]["AutoID"].ToString()));
                                    // The stock parameter array can be added to the command again
                                    // because QueryTable cleared the collection that held it. The
                                    // statement run here is the stock SELECT.
                                    cmd.CommandText = sqlStr;
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.AddRange(stockParams);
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
                    //回滚物流出库单的事务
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
            // No data is collected here, so callers always receive an empty string.
            return json;
        }


        /// <summary>
        /// Removes each record's header and lines by ID, one transaction per work point, and always
        /// returns an empty string.
        /// </summary>
        public string Delete(List<LANTAVIAOutsourcingIssueDoc> infos)
        {
            List<LANTAVIAOutsourcingIssueDoc> lists = new List<LANTAVIAOutsourcingIssueDoc>();
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string json = string.Empty;


            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();

            string sqlStr = string.Empty;


            foreach (var wpt in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, wpt));
                    conn.Open();
                    SqlTransaction trans = conn.BeginTransaction();

                    cmd = new SqlCommand();
                    cmd.Transaction = trans;
                    cmd.Connection = conn;

                    foreach (var t in infos)
                    {
                        if (wpt == t.WorkPoint)
                        {

                            if (t.MTime < new DateTime(2000, 01, 01))
                            {
                                throw new Exception("请输入正确的操作时间：" + t.MTime);
                            }
                            // Deletes the header and then the lines in one batch. ExecuteCommand
                            // throws "no matching data" only when the batch affects no rows at
                            // all; a header with no lines still passes.
                            ExecuteCommand(cmd, " DELETE dbo.rdrecord11 WHERE ID=@ID DELETE dbo.rdrecords11 WHERE ID=@ID", "未查询到对应数据！", new SqlParameter("@ID", t.ID));

                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }

                    }

                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    //回滚物流出库单的事务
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
            return json;
        }


        /// <summary>
        /// Writes two Info entries: one listing each bill's header ID, warehouse, user and work
        /// point, and one listing every detail's source line ID and quantity. It reads t.details
        /// directly, so it runs before the empty-detail check in the caller.
        /// </summary>
        private void LogInfo(List<LANTAVIAOutsourcingIssueDoc> Bills)
        {
            string logInfoMaster = string.Empty;
            string logInfoDetail = string.Empty;

            foreach (var t in Bills)
            {
                logInfoMaster += "\r\n 表头主键ID：" + t.ID + "，仓库：" + t.WHCode + "，用户：" + t.User + "，站点：" + t.WorkPoint;

                foreach (var d in t.details)
                {
                    logInfoDetail += "\r\n 表体主键ID： " + d.SourceDetailID + "，数量：" + d.Quantity;
                }
            }

            log.Info(logInfoMaster);
            log.Info(logInfoDetail);
        }

        /// <summary>
        /// Runs a parameterized SELECT on the shared command, and so within the caller's
        /// transaction, and fills a new table that is empty when nothing matches. The parameters
        /// are cleared afterwards, which detaches them for reuse and leaves the command clean for
        /// the next statement.
        /// </summary>
        private static DataTable QueryTable(SqlCommand cmd, string sql, params SqlParameter[] parameters)
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            DataTable table = new DataTable();
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            adapter.Fill(table);
            cmd.Parameters.Clear();
            return table;
        }

        /// <summary>
        /// Runs a parameterized statement on the shared command and throws the given message when
        /// it reports zero or fewer affected rows. The parameters are cleared first so a failed
        /// statement does not leave them attached.
        /// </summary>
        private static void ExecuteCommand(SqlCommand cmd, string sql, string message, params SqlParameter[] parameters)
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            int rows = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            if (rows <= 0)
            {
                throw new Exception(message);
            }
        }


    }
}
