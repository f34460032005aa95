/*
 * Reads, creates, approves and deletes outsourcing material-issue documents held in rdrecord11 and
 * rdrecords11. Each public method groups its input by WorkPoint and runs each group on its own
 * connection and transaction. All statements and helpers share one SqlCommand, so every step
 * resets command text and parameters before use. CreateOutsourcingIssueDoc checks quantities
 * against the source rows (OM_MOMaterials or MaterialAppVouchs), reserves IDs, inserts header and
 * lines, writes issued quantities back, settles auxiliary-unit remainders, optionally deducts
 * stock and returns the new documents as JSON. Approve stamps the handler and deducts stock after
 * checking availability, and Delete removes header and lines. Any failure rolls back the current
 * work point and rethrows the message.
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
    /// 委外发料单（材料出库单 rdrecord11，来源委外订单子件 OM_MOMaterials 或委外领料申请单）
    /// </summary>
    public class OutsourcingIssueDoc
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
        /// 是否更新现存件数
        /// </summary>
        private static readonly string iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];

        /// <summary>
        /// 领退料单号规则
        /// </summary>
        private static readonly string CRNALL = ConfigurationManager.AppSettings["OutIssCRDNAME"];

        /// <summary>
        /// 是否启用自动下传整理现存量
        /// </summary>
        private static readonly string isArrange = ConfigurationManager.AppSettings["isArrange"];

        /// <summary>
        /// 日期判断
        /// </summary>
        private static readonly string IsTimeREP = ConfigurationManager.AppSettings["IsTimeREP"];
        /// <summary>
        /// 时间
        /// </summary>
        private static readonly string TimeREP = ConfigurationManager.AppSettings["TimeREP"];

        /// <summary>
        /// 查询委外发料单
        /// </summary>
        /// <returns></returns>
        public string Get(List<LANTAVIAOutsourcingIssueDoc> infos)
        {
            // dt holds one bill's query result, and dataTables accumulates all of them through
            // Merge.
            DataTable dt = null;
            DataTable dataTables = null;

            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }

            // Placeholders for catch and finally. Each work point opens its own connection.
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();

            string sqlStr = string.Empty;

            // Each work point runs its read-only queries inside a transaction that is committed
            // when every bill of that work point has returned rows.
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

                            // A default or very early operation time is rejected, because MTime is
                            // the lower bound of the query below.
                            if (t.MTime < new DateTime(2000, 01, 01))
                            {
                                throw new Exception("请输入正确的操作时间：" + t.MTime);
                            }

                            // Lists issue lines with a positive quantity whose last-modified time,
                            // or else verify time, or else make time, is at or after MTime. The
                            // code and maker filters are appended below only when supplied.
                            sqlStr = @" select a.ID,iMPoIds,iordercode,a.cCode,a.cDepCode,c.cDepName,a.cWhCode,
                            d.cWhName,a.cSource,a.cMaker,dnmaketime,cHandler,dnverifytime,cSourceCodeLs,
                            b.AutoID ,b.irowno,b.cInvCode,b.iQuantity,e.MoDetailsID,b.iNum,e.csocode
                            from rdrecord11 a
                            left join rdrecords11 b on a.ID=b.ID
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            left join OM_MODetails e on b.iOMoDID=e.MoDetailsID
                            where a.cBusType='委外发料' and b.iQuantity>0
                            and ISNULL(a.dnmodifytime,ISNULL(a.dnverifytime, a.dnmaketime))>=@MTime";
                            List<SqlParameter> parameters = new List<SqlParameter>();
                            parameters.Add(new SqlParameter("@MTime", t.MTime));
                            if (!string.IsNullOrWhiteSpace(t.IssueCode))
                            {
                                sqlStr += " and a.cCode=@IssueCode";
                                parameters.Add(new SqlParameter("@IssueCode", t.IssueCode));
                            }
                            // The maker filter compares against the user name returned by
                            // GetPersonInfo, not the raw User value of the request.
                            if (!string.IsNullOrWhiteSpace(t.User))
                            {
                                sqlStr += " and a.cMaker=@UserName";
                                parameters.Add(new SqlParameter("@UserName", (object)user.UserName ?? string.Empty));
                            }

                            dt = QueryTable(cmd, sqlStr, parameters.ToArray());

                            // A bill that matches nothing fails the whole request instead of
                            // contributing an empty set.
                            if (dt == null || dt.Rows.Count <= 0)
                            {
                                throw new Exception("委外发料单：" + t.IssueCode + "，无信息！");
                            }

                            if (dataTables == null)
                            {
                                dataTables = dt;
                            }
                            else
                            {
                                dataTables.Merge(dt);
                            }
                        }
                    }

                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (cmd.Transaction != null)
                    {
                        // Rolls back the read transaction and rethrows only the message, so the
                        // caller gets no partial result.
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
            // Serializes the merged table, so rows from all work points and bills arrive as one
            // flat array.
            return JsonConvert.SerializeObject(dataTables);
        }

        /// <summary>
        /// 创建委外发料单
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string CreateOutsourcingIssueDoc(List<LANTAVIAOutsourcingIssueDoc> Bills)
        {
            // Sql is reused for every statement. ds0 collects the read-back result sets of all
            // bills, and cVouch is one VouchKey reused by every stock update.
            string Sql = string.Empty;
            DataSet ds0 = null;
            VouchKey cVouch = new VouchKey();

            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();

            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // Logs the request before any database work, so it is recorded even when validation
            // fails.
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
                        // Receives the quoted header ID used by the read-back query at the end of
                        // this bill.
                        string IDs = "";
                        if (wpt != t.WorkPoint)
                        {
                            continue;
                        }
                        // The second underscore-separated segment of WorkPoint keys ID
                        // reservation, so a WorkPoint without an underscore throws here. This
                        // local hides the static field of the same name.
                        string ERPDB = t.WorkPoint.Split('_')[1];
                        // When isArrange is "是", the bill is refused while
                        // DBHelper.IsInventoryConsolidation returns false.
                        if (isArrange == "是")
                        {
                            if (!DBHelper.IsInventoryConsolidation(cmd, t.WorkPoint))
                            {
                                throw new Exception("U8正在整理现存量，请稍后再试");
                            }
                        }
                        LANTAVIAUserInfo user = new LANTAVIAUserInfo();
                        user = DBHelper.GetPersonInfo(t.User, cmd);

                        // A bill without lines is rejected before any quantity check or insert.
                        if (t.details.Count <= 0)
                        {
                            throw new Exception("表体信息不存在！");
                        }

                        //领用数量校验
                        if (t.SourceType == "委外领料申请单")
                        {
                            // For bills sourced from an application, each line's already issued
                            // quantity plus the new quantity must not exceed the applied quantity.
                            // For example, 50 applied, 40 issued and 15 requested gives 55, which
                            // throws. A missing application row also throws.
                            foreach (var d in t.details)
                            {
                                Sql = "SELECT isnull(fOutQuantity,0) as fOutQuantity,iQuantity FROM dbo.MaterialAppVouchs WHERE AutoID=@SourceDetailID";
                                DataTable dt2 = QueryTable(cmd, Sql, new SqlParameter("@SourceDetailID", d.SourceDetailID));
                                if (dt2 != null && dt2.Rows.Count > 0)
                                {
                                    decimal fOutQuantity = Convert.ToDecimal(dt2.Rows[0]["fOutQuantity"]);
                                    decimal irequire = Convert.ToDecimal(dt2.Rows[0]["iQuantity"]);
                                    if (fOutQuantity + d.Quantity > irequire)
                                    {
                                        throw new Exception("物料领取超过当前可领用最大数，单据号：" + t.SourceCode + "，行号：" + d.Sequence);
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
                            Sql = @"SELECT distinct isnull(b.cbCloser,'') as CloseUser 
                            from dbo.OM_MOMaterials a
                            INNER JOIN OM_MODetails b ON a.MoDetailsID = b.MoDetailsID 
                            where a.MOMaterialsID=@SourceDetailID";
                            // For order-sourced bills, closure is checked once using only the
                            // first detail's component row, and the whole bill is rejected when
                            // that order line has a closer.
                            DataTable dt2 = QueryTable(cmd, Sql, new SqlParameter("@SourceDetailID", t.details[0].SourceDetailID));
                            if (dt2 != null && dt2.Rows.Count > 0 && !string.IsNullOrEmpty(dt2.Rows[0][0].ToString()))
                            {
                                throw new Exception("该委外订单行已关闭，无法领料！");
                            }

                            foreach (var d in t.details)
                            {
                                Sql = @"SELECT isnull(b.fOutExcess,0) as fOutExcess,isnull(a.iSendQTY,0) as IssQty,a.iQuantity 
                                FROM dbo.OM_MOMaterials a 
                                LEFT JOIN dbo.Inventory b ON a.cInvCode=b.cInvCode 
                                WHERE a.MOMaterialsID=@SourceDetailID";
                                DataTable dt1 = QueryTable(cmd, Sql, new SqlParameter("@SourceDetailID", d.SourceDetailID));
                                if (dt1 != null && dt1.Rows.Count > 0)
                                {
                                    decimal excess = Convert.ToDecimal(dt1.Rows[0]["fOutExcess"]);
                                    decimal IssQty = Convert.ToDecimal(dt1.Rows[0]["IssQty"]);
                                    decimal irequire = Convert.ToDecimal(dt1.Rows[0]["iQuantity"]);
                                    // The ceiling adds the excess ratio to the required quantity.
                                    // Required 100 with fOutExcess 0.1 allows 110, so 95 issued
                                    // plus 20 requested gives 115 and throws. The ratio comes from
                                    // Inventory through a LEFT JOIN and is 0 when the material has
                                    // no entry.
                                    decimal maxqty = irequire + (excess * irequire);
                                    if (IssQty + d.Quantity > maxqty)
                                    {
                                        throw new Exception("物料领取超过当前可领用最大数，AllocateId：" + d.SourceDetailID);
                                    }
                                }
                                else
                                {
                                    throw new Exception("委外订单行子件不存在！AllocateId：" + d.SourceDetailID);
                                }
                            }
                        }

                        // Number of line IDs to reserve, one per detail.
                        int n = t.details.Count();
                        // OutIssCRDNAME must hold at least three "~"-separated parts: voucher
                        // type, business key and ID-reservation table. Fewer parts throw
                        // IndexOutOfRangeException.
                        string[] CRNALLS = CRNALL.Split('~');
                        string VouchType = CRNALLS[0];
                        string BusKey = CRNALLS[1];
                        string RDCode = CRNALLS[2];
                        string Bustype = DBHelper.GetCardNumber(BusKey, cmd);
                        // Reserves one header ID (iFatherId) and a block of line IDs starting at
                        // iChildId, which the line loop counts downward.
                        Dictionary<string, int> dicauto = DBHelper.GetAllCode(ERPDB, RDCode, n.ToString(), t.WorkPoint, cmd);
                        //获取 ID,AutoID
                        int ID = Convert.ToInt32(dicauto["iFatherId"].ToString());
                        // The document code and template are derived next from the business type
                        // and the current time, all within this transaction.
                        int AutoID = Convert.ToInt32(dicauto["iChildId"].ToString());
                        //出库时间 dDate
                        DateTime dDate = System.DateTime.Now;
                        //出库类别
                        string ccode = DBHelper.GetRDCode(VouchType, cmd);
                        //出库单号
                        string ccode1 = DBHelper.GetAllRDCode(Bustype, dDate.ToString(), "admin", ccode, t.WorkPoint, cmd);
                        //产生模版
                        string VT_ID = DBHelper.GetDefaultTemplate(Bustype, cmd);

                        //单据日期
                        object GETDATE;
                        // With IsTimeREP "1", TimeREP acts as a cutoff. If it falls in the current
                        // month and has passed, documents are dated the first day of the next
                        // month. If it lies in another month and has passed, or IsTimeREP is not
                        // "1", the current time is used. A cutoff still ahead in another month
                        // becomes the date itself.
                        if (IsTimeREP == "1")
                        {
                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                            {
                                if (Convert.ToDateTime(TimeREP) < System.DateTime.Now)
                                {
                                    // AddDays(1 - Day) moves to day 1 of TimeREP's month and
                                    // AddMonths(1) to day 1 of the next month. A cutoff on day 20
                                    // gives day 1 of the following month, keeping the cutoff's
                                    // time of day. This branch stores a DateTime, the others store
                                    // formatted strings, and all go into @GETDATE.
                                    GETDATE = Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1);
                                }
                                else
                                {
                                    GETDATE = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                }
                            }
                            else
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                {
                                    GETDATE = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                }
                                else
                                {
                                    GETDATE = Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss");
                                }
                            }
                        }
                        else
                        {
                            GETDATE = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        }

                        // The order-sourced header copies department, person, vendor and order
                        // code from the outsourcing order whose code is SourceCode. DISTINCT
                        // reduces the one row per component to a single header, and dDate and
                        // dVeriDate use style 23 (yyyy-mm-dd) of @GETDATE.
                        if (t.SourceType != "委外领料申请单")
                        {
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
                            @GETDATE,0,0,c.cVenCode,null
                            from dbo.OM_MOMaterials a
                            INNER JOIN dbo.OM_MODetails b ON a.MoDetailsID = b.MoDetailsID 
                            LEFT JOIN dbo.OM_MOMain c ON b.MOID = c.MOID               
                            WHERE c.cCode=@SourceCode";
                        }
                        else
                        {
                            // The application-sourced header copies department, person, memo and
                            // define fields from the application. cMPoCode takes comcode only when
                            // the application has exactly one line, otherwise it is NULL.
                            Sql = @"INSERT INTO dbo.rdrecord11
                            ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cBusCode ,cWhCode ,cMPoCode,
                            dDate ,cCode ,cRdCode ,cDepCode ,cPersonCode ,cHandler ,cMemo ,
                            bTransFlag ,cMaker ,cDefine1 ,cDefine2 ,cDefine3 ,cDefine4 ,
                            cDefine5 ,cDefine6 ,cDefine7 ,cDefine8 ,cDefine9 ,cDefine10 ,
                            dVeriDate ,bpufirst ,biafirst ,VT_ID ,bIsSTQc ,cDefine11 ,
                            cDefine12 ,cDefine13 ,cDefine14 ,cDefine15 ,cDefine16 ,
                            bOMFirst ,bFromPreYear ,bIsComplement ,iDiscountTaxType ,
                            ireturncount ,iverifystate ,iswfcontrolled ,cModifyPerson ,
                            dnmaketime ,dnverifytime ,bredvouch ,bmotran ,bHYVouch ,iPrintCount )
                            SELECT distinct @ID,0,'11','委外发料',
                            '领料申请单',a.cCode,@cWhCode,case when c.number<>1 then null else comcode end,
                            CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,a.cRdCode,a.cDepCode,a.cPersonCode,@cHandler,a.cMemo,
                            0,@cMaker,a.cDefine1,a.cDefine2,a.cDefine3,a.cDefine4,
                            a.cDefine5,a.cDefine6,a.cDefine7,a.cDefine8,a.cDefine9,a.cDefine10,
                            CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@VT_ID,0,a.cDefine11,
                            a.cDefine12,a.cDefine13,a.cDefine14,a.cDefine15,a.cDefine16,
                            0,0,0,0,
                            0,0,0,'',
                            @GETDATE,@GETDATE,0,0,0,0
                            FROM dbo.MaterialAppVouch a
                            LEFT JOIN dbo.MaterialAppVouchs b ON a.ID=b.ID
                            left join (select COUNT(id) number,id from MaterialAppVouchs group by id) c on a.id=c.ID
                            WHERE a.cCode=@SourceCode";
                        }
                        // Both header variants get the same parameter set. A parameter that a
                        // variant does not reference is simply unused by it.
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SqlParameter("@SourceCode", t.SourceCode));
                        cmd.Parameters.Add(new SqlParameter("@ID", ID));
                        cmd.Parameters.Add(new SqlParameter("@cWhCode", t.WHCode));
                        cmd.Parameters.Add(new SqlParameter("@cCode", ccode1));
                        cmd.Parameters.Add(new SqlParameter("@cRdCode", ccode));
                        cmd.Parameters.Add(new SqlParameter("@cHandler", user.UserName));
                        cmd.Parameters.Add(new SqlParameter("@cMaker", user.UserName));
                        cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                        cmd.Parameters.Add(new SqlParameter("@GETDATE", GETDATE));
                        cmd.CommandText = Sql;

                        //插入表头
                        try
                        {
                            // Zero inserted rows means SourceCode matched no source document. This
                            // throw is caught just below and wrapped again with the SQL text.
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

                        int iro = 0;
                        foreach (var d in t.details)
                        {
                            //增加值到达库中
                            DBHelper.ISCFREE(d.cFree1, d.cFree2, d.cFree3, d.cFree4, d.cFree5, d.cFree6, d.cFree7, d.cFree8, d.cFree9, d.cFree10, cmd);
                            iro = iro + 1;

                            if (t.SourceType != "委外领料申请单")
                            {
                                // The order-sourced line takes material, unit and conversion rate
                                // from the component and its inventory entry. iOMoDID and iOMoMID
                                // link back to order line and component, and the remainder query
                                // and the read-back join on them.
                                Sql = @"INSERT INTO dbo.rdrecords11
                                ( AutoID,ID ,cInvCode,iQuantity ,cBatch ,iNum,cAssUnit,iinvexchrate,
                                iFlag ,cItemCode ,cName ,iNQuantity ,iMPoIds ,
                                bLPUseFree ,iOriTrackID ,bCosting ,bVMIUsed ,cmocode ,
                                invcode ,imoseq ,iopseq ,iExpiratDateCalcu ,iorderdid ,
                                iordertype ,isotype ,ipesodid ,ipesotype ,cpesocode ,
                                ipesoseq ,irowno ,bcanreplace ,iposflag,iOMoDID,
                                iOMoMID,comcode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                                SELECT distinct
                                @AutoID,@ID,a.cInvCode,@iQuantity,@cBatch,@iNum,d.cComunitCode,d.iChangRate,
                                0,null,null,@iQuantity,NULL,
                                0,0,1,0,NULL,
                                b.cInvCode,NULL,NULL,0,0,
                                0,0,a.MOMaterialsID,'6',c.cCode,
                                NULL, @irowno,0,NULL,b.MODetailsID,
                                a.MOMaterialsID,c.cCode,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
                                FROM dbo.OM_MOMaterials a
                                INNER JOIN dbo.OM_MODetails b ON a.MoDetailsID=b.MODetailsID
                                INNER JOIN dbo.OM_MOMain c ON b.MOID=c.MOID
                                left join dbo.Inventory f ON f.cInvCode = a.cInvCode 
                                LEFT JOIN dbo.ComputationUnit d ON f.cCAComUnitCode = d.cComunitCode
                                WHERE a.MOMaterialsID=@SourceDetailID";
                            }
                            else
                            {
                                // The application-sourced line copies define fields and order
                                // links from the application row and stores that row's AutoID in
                                // iMaIDs, which the remainder query and the read-back join on.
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
                            }
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@SourceDetailID", d.SourceDetailID));
                            cmd.Parameters.Add(new SqlParameter("@AutoID", AutoID));
                            cmd.Parameters.Add(new SqlParameter("@ID", ID));
                            cmd.Parameters.Add(new SqlParameter("@iQuantity", d.Quantity));
                            // A zero Amount stores NULL in iNum. Otherwise the amount is sent as a
                            // two-decimal string, so 3.456 becomes "3.46".
                            if (d.Amount == 0)
                            {
                                cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@iNum", d.Amount.ToString("0.00")));
                            }
                            // A missing batch is stored as an empty string, while missing free
                            // attributes below are stored as NULL.
                            cmd.Parameters.Add(new SqlParameter("@cBatch", (object)d.BatchCode ?? string.Empty));
                            cmd.Parameters.Add(new SqlParameter("@cItemCode", (object)d.ProjectCode ?? DBNull.Value));
                            cmd.Parameters.Add(new SqlParameter("@irowno", iro));
                            string[] frees = { d.cFree1, d.cFree2, d.cFree3, d.cFree4, d.cFree5, d.cFree6, d.cFree7, d.cFree8, d.cFree9, d.cFree10 };
                            for (int f = 0; f < frees.Length; f++)
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree" + (f + 1), string.IsNullOrEmpty(frees[f]) ? (object)DBNull.Value : frees[f]));
                            }
                            cmd.CommandText = Sql;

                            //插入表体
                            try
                            {
                                // Zero rows means the source row for SourceDetailID was not found.
                                // As with the header, the throw is caught and wrapped with the
                                // SQL.
                                if (cmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成材料出库单表体失败，受影响行数<=0；");
                                    throw new Exception("生成材料出库单表体失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("生成材料出库单表体失败" + Sql, ex);
                                throw new Exception("生成材料出库单表体失败 " + Sql, ex);
                            }

                            //回写订单已领数量
                            if (t.SourceType != "委外领料申请单")
                            {
                                // Adds the issued quantity to both iSendQTY and fsendapplyqty of
                                // the component, so the ceiling check of a later bill in the same
                                // transaction sees it.
                                Sql = @"update OM_MOMaterials set iSendQTY=isnull(iSendQTY,0)+@Quantity,
                                fsendapplyqty=isnull(fsendapplyqty,0)+@Quantity
                                where MOMaterialsID=@SourceDetailID ";
                            }
                            else
                            {
                                // For application-sourced lines, the component is found through
                                // the application row's iOMoMID, and the application's own
                                // fOutQuantity is raised too. ExecuteCommand checks the
                                // two-statement batch as one result.
                                Sql = @"update OM_MOMaterials set iSendQTY=isnull(iSendQTY,0)+@Quantity,
                                fsendapplyqty=isnull(fsendapplyqty,0)+@Quantity
                                where MOMaterialsID=(select iOMoMID from MaterialAppVouchs where AutoID=@SourceDetailID) 
                                update MaterialAppVouchs set fOutQuantity=isnull(fOutQuantity,0)+@Quantity
                                where AutoID=@SourceDetailID";
                            }
                            ExecuteCommand(cmd, Sql, "回写委外订单子件已领数量失败！",
                                new SqlParameter("@Quantity", d.Quantity), new SqlParameter("@SourceDetailID", d.SourceDetailID));

                            //辅计量
                            if (t.SourceType != "委外领料申请单")
                            {
                                // SiNum is the source's planned piece count minus the pieces on
                                // all rdrecords11 lines that point at it, including the line just
                                // inserted in this transaction.
                                Sql = @"select isnull(iSendQTY,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,
                                ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from OM_MOMaterials a
                                LEFT JOIN (select sum(iNum) NiNum,iOMoMID from rdrecords11 GROUP BY iOMoMID) b on a.MOMaterialsID=b.iOMoMID
                                where a.MOMaterialsID=@SourceDetailID";
                            }
                            else
                            {
                                Sql = @"select isnull(fOutQuantity,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,
                                ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from MaterialAppVouchs a
                                LEFT JOIN (select sum(iNum) NiNum,iMaIDs from rdrecords11 GROUP BY iMaIDs) b on a.AutoID=b.iMaIDs
                                where a.AutoID=@SourceDetailID";
                            }
                            DataTable SJDT = QueryTable(cmd, Sql, new SqlParameter("@SourceDetailID", d.SourceDetailID));
                            if (SJDT != null && SJDT.Rows.Count > 0)
                            {
                                foreach (DataRow item in SJDT.Rows)
                                {
                                    //出库数确认后，需要判断最新数量是否与详单数量一致。
                                    //如果一致则将SiNum（订单子件应领件数-已出库总件数）修改到本次出库单中，确认更新辅助计量
                                    if (Convert.ToDecimal(item["fOutQuantity"].ToString()) == Convert.ToDecimal(item["iQuantity"].ToString())
                                        && Convert.ToDecimal(item["iNum"].ToString()) != 0 && Convert.ToDecimal(item["SiNum"].ToString()) != 0)
                                    {
                                        // The leftover pieces are pushed onto this line only once
                                        // the source is fully issued by quantity and both iNum and
                                        // SiNum are non-zero. With 10 pieces planned and 9.99 on
                                        // lines, SiNum 0.01 is added to this line's iNum. A
                                        // negative SiNum lowers it.
                                        ExecuteCommand(cmd, "Update rdrecords11 set iNum=isnull(iNum,0)+@SiNum where AutoID=@AutoID", "辅计量余数处理失败！",
                                            new SqlParameter("@SiNum", Convert.ToDecimal(item["SiNum"].ToString())), new SqlParameter("@AutoID", AutoID));
                                        // d.Amount is adjusted too, so the stock deduction below
                                        // uses the corrected piece count. This step therefore has
                                        // to stay before the stock update.
                                        d.Amount = Convert.ToDecimal(d.Amount.ToString("0.00")) + Convert.ToDecimal(item["SiNum"].ToString());
                                    }
                                }
                            }

                            //库存更新
                            if (t.UpdateStock)
                            {
                                // The shared VouchKey is filled with the same outsourcing-issue
                                // values for every line.
                                cVouch.cBustypeUN = "委外发料";
                                cVouch.cVouchTypeUN = "11";
                                cVouch.TableName = "IA_ST_UnAccountVouch11";

                                // Deducts the quantity, and the piece count when iscurrinum is
                                // "1", using the bill's warehouse and the detail's material, batch
                                // and free attributes. The to-do slots are passed as 0.
                                DBHelper.UpdateCurrentStockCCGC(cmd, d.InvCode, t.WHCode, d.BatchCode, -d.Quantity,
                                    iscurrinum == "1" ? -d.Amount : 0, d.cFree1, d.cFree2, d.cFree3, d.cFree4, d.cFree5, d.cFree6, d.cFree7, d.cFree8, d.cFree9, d.cFree10, "", cVouch, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, ID, AutoID);
                            }

                            // The value is overwritten, not appended, per detail. All details
                            // share one header ID, so the result is a single quoted ID with a
                            // trailing comma.
                            IDs = "'" + ID.ToString() + "',";
                            // Moves to the next reserved line ID, counting down from iChildId.
                            AutoID--;
                        }

                        //获取最新表头物流数据及表体
                        Sql = @"select DISTINCT a.ID as ID,a.ID as IDs,a.cCode as IssueCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,
                            d.cWhName WHName,a.cSource,cMPoCode,a.cMaker,dnmaketime,cHandler,dnverifytime 
                            from rdrecord11 a
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            where a.cBusType='委外发料' and a.ID in ({0})

                            select DISTINCT a.ID as IDs,(case when isnull(f.AutoID,'')='' then h.MOMaterialsID else f.AutoID end) as SourceDetailID,b.irowno as Sequence,
                            b.iordercode,b.cInvCode,b.iQuantity,b.iNum,b.AutoID as DetailID,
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
                            left join OM_MOMaterials h on b.iOMoMID=h.MOMaterialsID
                            left join MaterialAppVouchs f on b.iMaIDs=f.AutoID
                            where a.cBusType='委外发料' and a.ID in ({0})";
                        // Strips the trailing comma, leaving for example '1001' inside IN (...).
                        // The read-back returns a header set and a line set keyed by IDs, and
                        // SourceDetailID shows the application AutoID when present, otherwise the
                        // component ID.
                        Sql = string.Format(Sql, IDs.TrimEnd(','));

                        // Merges each bill's read-back into one DataSet across bills and work
                        // points.
                        if (ds0 != null)
                        {
                            ds0.Merge(DBHelper.SQlReturnDataSet(Sql, cmd));
                        }
                        else
                        {
                            ds0 = DBHelper.SQlReturnDataSet(Sql, cmd);
                        }

                        cmd.CommandType = CommandType.Text;
                        // Resets the shared command after DBHelper and helper calls before the
                        // next bill.
                        cmd.Parameters.Clear();
                    }

                    // Commits all bills of this work point together. An earlier work point's
                    // commit is not undone if a later one fails.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (cmd.Transaction != null)
                    {
                        // Undoes headers, lines, write-backs and stock changes of this work point,
                        // then rethrows only the message.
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

            // Serializes the merged DataSet, passing "details" and the IDs column shared by header
            // and line sets.
            return JSON.DataSetToJson(ds0, "details", "IDs");
        }

        /// <summary>
        /// 审核委外发料单
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public string Approve(List<LANTAVIAOutsourcingIssueDoc> infos)
        {
            // Approve always returns an empty string. Success is signalled only by returning
            // without an exception.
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
                            // When isArrange is "是", approval is refused while
                            // DBHelper.IsInventoryConsolidation returns false.
                            if (isArrange == "是")
                            {
                                if (!DBHelper.IsInventoryConsolidation(cmd, t.WorkPoint))
                                {
                                    throw new Exception("U8正在整理现存量，请稍后再试");
                                }
                            }
                            LANTAVIAUserInfo user = new LANTAVIAUserInfo();
                            user = DBHelper.GetPersonInfo(t.User, cmd);

                            if (t.MTime < new DateTime(2000, 01, 01))
                            {
                                throw new Exception("请输入正确的操作时间：" + t.MTime);
                            }

                            // Sets handler, verify date in style 112 and verify time to now,
                            // whatever the current handler is. No updated row means the ID is
                            // unknown, and ExecuteCommand throws.
                            sqlStr = @"UPDATE dbo.rdrecord11 SET cHandler=@cHandler,
                            dVeriDate=CONVERT(VARCHAR(50),GETDATE(),112),dnverifytime=GETDATE() WHERE ID=@ID";
                            ExecuteCommand(cmd, sqlStr, "未查询到对应数据！",
                                new SqlParameter("@cHandler", (object)user.UserName ?? string.Empty), new SqlParameter("@ID", t.ID));

                            //查询单据表体
                            sqlStr = "select * from dbo.rdrecords11 a left join dbo.rdrecord11 b on a.ID=b.ID WHERE b.ID=@ID";
                            // Lines come joined to their header, which supplies cWhCode for the
                            // stock lookup and update.
                            DataTable dt1 = QueryTable(cmd, sqlStr, new SqlParameter("@ID", t.ID));

                            if (t.UpdateStock)
                            {
                                for (int i = 0; i < dt1.Rows.Count; i++)
                                {
                                    // Stock must cover each line before it is deducted. The first
                                    // matching CurrentStock row must hold at least the line
                                    // quantity, and a missing row fails the bill. Each check sees
                                    // deductions already made for earlier lines in this
                                    // transaction.
                                    DataTable dt0 = GetCurrentStock(cmd, dt1.Rows[i]);
                                    if (dt0 != null && dt0.Rows.Count > 0)
                                    {
                                        if (Convert.ToDecimal(dt0.Rows[0]["iQuantity"].ToString()) < Convert.ToDecimal(dt1.Rows[i]["iQuantity"].ToString()))
                                        {
                                            throw new Exception("物料条码的数量大于U8现存量物料数量,物料:" + dt1.Rows[i]["cInvCode"].ToString());
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("物料:" + dt1.Rows[i]["cInvCode"].ToString() + "在现存量表中不存在!");
                                    }

                                    VouchKey cVouch = new VouchKey();
                                    cVouch.cBustypeUN = "委外发料";
                                    cVouch.cVouchTypeUN = "11";
                                    cVouch.TableName = "IA_ST_UnAccountVouch11";

                                    // An empty iNum, which is how NULL reads after ToString, is
                                    // treated as zero pieces.
                                    string iNum = dt1.Rows[i]["iNum"].ToString();
                                    if (iNum == "")
                                    {
                                        iNum = "0";
                                    }
                                    DBHelper.UpdateCurrentStockCCGC(cmd, dt1.Rows[i]["cInvCode"].ToString(),
                                        dt1.Rows[i]["cWhCode"].ToString(), dt1.Rows[i]["cBatch"].ToString(),
                                        -Convert.ToDecimal(dt1.Rows[i]["iQuantity"].ToString()),
                                        iscurrinum == "1" ? -Convert.ToDecimal(iNum) : 0,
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
                                }
                            }
                            // Resets the shared command before the next bill.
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
            // Nothing is ever assigned to json, so the result is always empty.
            return json;
        }

        /// <summary>
        /// 删除委外发料单
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public string Delete(List<LANTAVIAOutsourcingIssueDoc> infos)
        {
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string json = string.Empty;

            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();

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
                            // The operation time is the only check before deleting. There is no
                            // status or handler test.
                            if (t.MTime < new DateTime(2000, 01, 01))
                            {
                                throw new Exception("请输入正确的操作时间：" + t.MTime);
                            }
                            // Deletes the header, then its lines, in one batch that ExecuteCommand
                            // checks as a whole; zero affected rows throws. Only these two
                            // document tables are changed.
                            ExecuteCommand(cmd, " DELETE dbo.rdrecord11 WHERE ID=@ID DELETE dbo.rdrecords11 WHERE ID=@ID", "未查询到对应数据！", new SqlParameter("@ID", t.ID));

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
            return json;
        }

        /// <summary>
        /// Writes two info entries: one line per bill with ID, warehouse, user and work point, and
        /// one line per detail with SourceDetailID and quantity.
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
        /// Returns cBatch and iQuantity of CurrentStock rows that match the line's material, batch,
        /// warehouse and all ten free attributes. Approve reads only the first row.
        /// </summary>
        private static DataTable GetCurrentStock(SqlCommand cmd, DataRow row)
        {
            const string sql = @"SELECT cBatch,iQuantity from CurrentStock WHERE cInvCode=@cInvCode AND cBatch=@cBatch 
            AND cFree1=@cFree1 AND cFree2=@cFree2 AND cFree3=@cFree3 AND cFree4=@cFree4 AND cFree5=@cFree5
            AND cFree6=@cFree6 AND cFree7=@cFree7 AND cFree8=@cFree8 AND cFree9=@cFree9 AND cFree10=@cFree10 and cWhCode=@cWhCode";
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@cInvCode", row["cInvCode"].ToString()));
            parameters.Add(new SqlParameter("@cBatch", row["cBatch"].ToString()));
            parameters.Add(new SqlParameter("@cWhCode", row["cWhCode"].ToString()));
            for (int n = 1; n <= 10; n++)
            {
                parameters.Add(new SqlParameter("@cFree" + n, row["cFree" + n].ToString()));
            }
            return QueryTable(cmd, sql, parameters.ToArray());
        }

        /// <summary>
        /// Fills a table from the shared command within its transaction, then clears the parameters
        /// so the next statement starts empty.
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
        /// Runs a non-query on the shared command and throws the given message when no row was
        /// affected, which callers use as an existence check.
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
