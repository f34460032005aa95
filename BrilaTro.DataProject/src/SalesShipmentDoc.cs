/*
 * Creates, reads, deletes and approves sales outbound records, stored as a header in rdrecord32
 * and lines in rdrecords32, in one ERP database per work point. Each public method takes the
 * distinct WorkPoint values of its input and gives each one its own connection and transaction.
 * All bills of that work point run through one shared SqlCommand, and the work is committed or
 * rolled back per work point. Creation copies header and line data from the referenced dispatch
 * list, checks quantities, gets IDs and a document code from DBHelper, writes the shipped
 * quantities back to the dispatch and order lines, can update stock, and re-reads each new record
 * into a DataSet that becomes JSON. Static settings are read once from AppSettings and steer the
 * outbound category, the document date and the stock behaviour.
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
    /// Keeps no instance state; the only shared state is the static logger and the settings read
    /// when the type is first used, so instances can be created freely.
    /// </summary>
    public class SalesShipmentDoc
    {
        /// <summary>
        /// One logger for the declaring type, shared by all methods and instances.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Base ERP connection string; ConnectionStringFor combines it with a work point to reach
        /// that work point's database.
        /// </summary>
        private static string connString = ConfigurationManager.AppSettings["ERPConnStr"];

        /// <summary>
        /// When this is exactly "1", stock updates in creation also subtract the line Amount as
        /// well as the Quantity; any other value, including a missing key, passes 0 for the amount.
        /// </summary>
        private static string iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];
        /// <summary>
        /// A '~'-separated triple used by creation: part 0 is the default outbound category name,
        /// part 1 goes to GetCardNumber, part 2 goes to GetAllCode; a value with fewer than three
        /// parts throws inside the transaction.
        /// </summary>
        private static string CRNALL = ConfigurationManager.AppSettings["SaleSCRDNAME"];
        /// <summary>
        /// When this equals "是", creation runs the IsInventoryConsolidation check before every bill
        /// and aborts the work point if it returns false.
        /// </summary>
        private static string isArrange = ConfigurationManager.AppSettings["isArrange"];
        /// <summary>
        /// Optional list of "saletype-categoryname" pairs joined by '~'; creation uses it to pick
        /// the outbound category from the dispatch list's sale type instead of the default
        /// category.
        /// </summary>
        private static string soty = ConfigurationManager.AppSettings["so-type"];
        /// <summary>
        /// Only the value "1" turns on the TimeREP date rule in creation; any other value uses the
        /// current time as the document date.
        /// </summary>
        private static string IsTimeREP = ConfigurationManager.AppSettings["IsTimeREP"];
        /// <summary>
        /// Parsed with Convert.ToDateTime every time it is used, so a value that cannot be parsed
        /// fails the bill's work point as soon as the date rule is on.
        /// </summary>
        private static string TimeREP = ConfigurationManager.AppSettings["TimeREP"];

        /// <summary>
        /// Queries existing outbound records for each bill and returns all matching header-and-line
        /// rows as one JSON table. The per-bill filters are the optional SSDCode, the MTime lower
        /// bound and the optional maker; a bill that matches nothing makes the whole call fail.
        /// </summary>
        public string Get(List<LANTAVIASalesShipmentDoc> infos)
        {
            DataTable dt = null;
            DataTable dtTotal = null;

            // An empty list is rejected before any connection is opened; a null list throws a
            // NullReferenceException here.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }

            // These initial objects are replaced inside the loop; they are created up front
            // because the catch and finally blocks use the variables.
            SqlConnection sqlConnection = new SqlConnection();
            SqlCommand sqlCommand = new SqlCommand();

            string strSql = string.Empty;
            // Each distinct work point gets its own database and transaction; if a later work
            // point fails, earlier ones have already committed and the call still throws.
            foreach (string WorkPoint in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {

                try
                {
                    // The connection string is built per work point, so bills of different work
                    // points never share a connection.
                    sqlConnection = new SqlConnection(ConnectionStringFor(WorkPoint));
                    sqlConnection.Open();
                    // The transaction only wraps reads here, but it keeps the pattern shared with
                    // the writing methods.
                    SqlTransaction transaction = sqlConnection.BeginTransaction();

                    sqlCommand = new SqlCommand();
                    sqlCommand.Transaction = transaction;
                    sqlCommand.Connection = sqlConnection;

                    foreach (LANTAVIASalesShipmentDoc LANTAVIASalesShipmentDoc_Model in infos)
                    {
                        // The whole input list is scanned once per work point, and bills that
                        // belong to other work points are skipped.
                        if (WorkPoint != LANTAVIASalesShipmentDoc_Model.WorkPoint) { continue; }

                        LANTAVIAUserInfo User_Model = new LANTAVIAUserInfo();
                        // The resolved user is needed only for its UserName, which becomes the
                        // cMaker filter below when User is given.
                        User_Model = DBHelper.GetPersonInfo(LANTAVIASalesShipmentDoc_Model.User, sqlCommand);

                        // Any MTime before the year 2000 is rejected, including a default DateTime
                        // that was never filled in by the caller.
                        if (LANTAVIASalesShipmentDoc_Model.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + LANTAVIASalesShipmentDoc_Model.MTime);
                        }

                        sqlCommand.CommandType = System.Data.CommandType.Text;
                        // The command is reused for every bill, so parameters left over from the
                        // previous bill must be cleared first.
                        sqlCommand.Parameters.Clear();
                        // Header joined to its lines, keeping only lines with positive quantity.
                        // Dispatch line, customer and warehouse are left joins, so missing master
                        // data gives null names instead of dropping rows. "WHERE 1=1" lets the
                        // optional filters below be added with " and ...".
                        strSql = @"select a.ID,a.cCode,a.cCusCode,c.cCusName,a.cWhCode,d.cWhName,e.cordercode ,a.cMaker ,a.dnmaketime ,a.cHandler ,a.dnverifytime ,
                             b.AutoID,b.irowno ,b.cInvCode ,b.iQuantity ,b.iNum,b.iDLsID    
                             from rdrecord32 a 
                             inner join rdrecords32 b on a.ID=b.ID
							 left join DispatchLists e on b.iDLsID=e.iDLsID 
                             left join Customer  c on a.cCusCode=c.cCusCode
                             left join Warehouse d on a.cWhCode=d.cWhCode WHERE 1=1 and b.iquantity>0 ";
                        // When SSDCode is blank, the record code filter is left out and every
                        // record changed since MTime matches.
                        if (!string.IsNullOrWhiteSpace(LANTAVIASalesShipmentDoc_Model.SSDCode))
                        {
                            strSql += " and a.cCode=@cCode";
                            sqlCommand.Parameters.Add(new SqlParameter("@cCode", LANTAVIASalesShipmentDoc_Model.SSDCode));
                        }
                        // The change time used is the modify time, else the verify time, else the
                        // make time; only rows whose time is on or after MTime are returned.
                        strSql += " and ISNULL(a.dnmodifytime ,ISNULL(a.dnverifytime , a.dnmaketime ))>=@MTime";
                        sqlCommand.Parameters.Add(new SqlParameter("@MTime", LANTAVIASalesShipmentDoc_Model.MTime));
                        // Whether to filter by maker depends on the raw User value, but the filter
                        // uses the resolved UserName, and an empty string when that name is null.
                        if (!string.IsNullOrWhiteSpace(LANTAVIASalesShipmentDoc_Model.User))
                        {
                            strSql += " and a.cMaker=@cMaker";
                            sqlCommand.Parameters.Add(new SqlParameter("@cMaker", User_Model.UserName ?? ""));
                        }

                        dt = DBHelper.SQlReturnData(strSql, sqlCommand);

                        // A bill with no rows aborts the whole work point and the call; the
                        // message shows SSDCode, which may be empty when only time filters were
                        // used.
                        if (dt == null || dt.Rows.Count <= 0)
                        {
                            throw new Exception("销售出库单号：" + LANTAVIASalesShipmentDoc_Model.SSDCode + "，无信息！");
                        }

                        // The first result becomes the accumulator and later results are appended
                        // to it with Merge; the tables have no primary key, so a row matched by
                        // two bills appears twice.
                        if (dtTotal == null)
                        {
                            dtTotal = dt;
                        }
                        else
                        {
                            dtTotal.Merge(dt);
                        }

                        sqlCommand.CommandType = System.Data.CommandType.Text;
                        sqlCommand.Parameters.Clear();


                    }


                    // Commits the read-only transaction of this work point before moving on to the
                    // next one.
                    sqlCommand.Transaction.Commit();


                }
                catch (Exception ex)
                {
                    // Rolls back when a transaction is attached, then rethrows with the original
                    // message only, so the stack trace and inner exception are not passed on.
                    if (sqlCommand.Transaction != null)
                    {
                        sqlCommand.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Runs on success and on failure, so each work point's connection is released
                    // before the next one is opened.
                    if (sqlConnection.State == ConnectionState.Open)
                    {
                        sqlConnection.Close();
                    }
                    sqlConnection.Dispose();
                }

            }
            // The merged rows of all work points are serialized in the order the bills were
            // processed.
            return JsonConvert.SerializeObject(dtTotal);
        }

        /// <summary>
        /// 创建销售出库单信息（api/SalesShipmentDocMF/Create）
        /// </summary>
        public string CreateSalesShipmentDocNEW(List<LANTAVIASalesShipmentDoc> Bills)
        {
            // Delegates unchanged; input, checks and JSON output are exactly those of
            // CreateSalesShipmentDoc.
            return CreateSalesShipmentDoc(Bills);
        }

        /// <summary>
        /// 创建销售出库单信息（api/SalesShipDoc/Create）
        /// </summary>
        public string CreateSalesShipDoc(List<LANTAVIASalesShipmentDoc> Bills)
        {
            // Delegates unchanged, as the other wrapper does, so both routes behave the same way.
            return CreateSalesShipmentDoc(Bills);
        }

        /// <summary>
        /// 创建销售出库单信息
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string CreateSalesShipmentDoc(List<LANTAVIASalesShipmentDoc> Bills)
        {
            // Holds the SQL text of the current step; log.Debug below writes whatever text was run
            // last.
            string sql = "";
            // Result set shared across all work points: table 0 holds headers and table 1 holds
            // lines. It is created from an empty schema query on the first work point that opens.
            DataSet dts = null;
            // Value written to DispatchList.cSaleOut; it is re-read for every bill from the
            // BSAcreat option.
            string stype = "";
            // Business type of the bill's dispatch list; it is passed to the stock update through
            // vouchKey.cBustypeUN.
            string bustype = "";
            int idMax = 0;

            SqlConnection sqlConnection = new SqlConnection();
            SqlCommand sqlCommand = new SqlCommand();
            // One object is shared by all stock updates, and its three fields are set again before
            // each call.
            VouchKey vouchKey = new VouchKey();
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // Logs the request before any database work, so rejected bills are still recorded.
            LogInfo(Bills);
            var Bill_WP_List = Bills.Select(t => t.WorkPoint).Distinct().ToList();

            // Failed bills get IDs values counting down from int.MaxValue, so each failure header
            // has its own key that links it to its failure detail rows.
            idMax = int.MaxValue;
            foreach (var WorkPoint in Bill_WP_List)
            {
                // Row counts are recorded before this work point starts, so the catch block can
                // remove rows merged for bills whose inserts were then rolled back.
                int headCount = dts == null ? 0 : dts.Tables[0].Rows.Count;
                int detailCount = dts == null ? 0 : dts.Tables[1].Rows.Count;
                // The bills of this work point are collected up front; the catch block needs them
                // to report every one of them as failed.
                List<LANTAVIASalesShipmentDoc> billList = Bills.Where(a => a.WorkPoint == WorkPoint).ToList<LANTAVIASalesShipmentDoc>();
                try
                {
                    sqlConnection = new SqlConnection(ConnectionStringFor(WorkPoint));

                    sqlConnection.Open();
                    SqlTransaction transaction = sqlConnection.BeginTransaction();

                    sqlCommand = new SqlCommand();
                    sqlCommand.Transaction = transaction;
                    sqlCommand.Connection = sqlConnection;
                    // The empty schema query runs only once, on the first work point's connection;
                    // it returns column layouts with no rows, and later Merge calls add rows to
                    // them.
                    if (dts == null)
                    {
                        // Two SELECTs in one batch become Tables[0] and Tables[1]. The column
                        // aliases are the output field names and must match the re-read query at
                        // the end of the bill loop for Merge to line up. IsSuccess true and an
                        // empty Message mark created records; failure rows override both.
                        sql = @"select top 0 a.ID as ID, a.ID as IDs,a.cCode as SSDCode,a.cCusCode as CusCode,
                                c.cCusName as CusName,a.cWhCode as WHCode,d.cWhName as WHName,e.cordercode ,
                                a.cMaker as CreateUser ,a.dnmaketime as CreateDateTime ,a.cHandler as Checker ,
                                a.dnverifytime as CheckDateTime ,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                             from rdrecord32 a 
							 left join DispatchLists e on a.cDLCode=e.DLID 
                             left join Customer  c on a.cCusCode=c.cCusCode
                             left join Warehouse d on a.cWhCode=d.cWhCode 
                             WHERE a.ID = '0'

                               select top 0 a.ID as IDs,b.AutoID as DetailID,b.irowno as Sequence,b.cInvCode as InvCode ,b.iQuantity as Quantity ,
                               b.iNum as Amount,b.iDLsID  as  SDNDetailID 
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
                               isnull(b.cFree10,'') as cFree10,b.cDefine33 as LogIds
                             from rdrecord32 a 
                             inner join rdrecords32 b on a.ID=b.ID
                             left join Customer  c on a.cCusCode=c.cCusCode
                             left join Warehouse d on a.cWhCode=d.cWhCode 
                             WHERE a.ID = '0'";
                        dts = DBHelper.SQlReturnDataSet(sql, sqlCommand);
                    }


                    foreach (LANTAVIASalesShipmentDoc Bill in billList)
                    {
                        // The check runs before each bill, so a stock consolidation that starts
                        // partway through stops the remaining bills and rolls back the whole work
                        // point.
                        if (isArrange == "是")
                        {
                            if (!DBHelper.IsInventoryConsolidation(sqlCommand, Bill.WorkPoint))
                            {
                                throw new Exception("U8正在整理现存量，请稍后再试");
                            }
                        }

                        LANTAVIAUserInfo User_Model = new LANTAVIAUserInfo();
                        // UserName of the resolved user is written as both cHandler and cMaker of
                        // the new header.
                        User_Model = DBHelper.GetPersonInfo(Bill.User, sqlCommand);
                        // Takes the text after the first underscore: "A_B" gives "B", "A_B_C" also
                        // gives "B", and a WorkPoint with no underscore throws
                        // IndexOutOfRangeException.
                        string ERPDB = Bill.WorkPoint.Split('_')[1];
                        //发货单状态
                        sqlCommand.CommandType = System.Data.CommandType.Text;
                        sqlCommand.Parameters.Clear();
                        // Header joined to its lines, so a dispatch list with no lines counts as
                        // not existing; there is one row per line.
                        sql = @"SELECT a.DLID,a.cBusType,a.cCloser FROM dbo.DispatchList a INNER JOIN 
                            dbo.DispatchLists b ON a.DLID=b.DLID 
							WHERE a.cDLCode =@cDLCode";
                        sqlCommand.Parameters.Add(new SqlParameter("@cDLCode", Bill.SDNCode ?? ""));

                        DataTable dtRet = DBHelper.SQlReturnData(sql, sqlCommand);
                        if (dtRet != null && dtRet.Rows.Count > 0)
                        {
                            foreach (DataRow row in dtRet.Rows)
                            {
                                // If any row has a closer, the dispatch list counts as closed; its
                                // DLID is logged and the work point is aborted.
                                if (!string.IsNullOrEmpty(row["cCloser"].ToString()))
                                {
                                    log.Info("DLID：" + row["DLID"]);
                                    throw new Exception("ERP发货单已关闭，无法发货！发货单号：" + Bill.SDNCode);
                                }
                            }
                            // All rows share one header, so the business type is read from the
                            // first row.
                            bustype = dtRet.Rows[0]["cBusType"].ToString();

                        }
                        else
                        {
                            throw new Exception("销售发货单单号：" + Bill.SDNCode + "在ERP内不存在！");
                        }

                        sqlCommand.Parameters.Clear();
                        // Reads the BSAcreat option of the ST system: 'TRUE' gives "SA", any other
                        // value gives "ST", and a missing option gives an empty string.
                        sql = "select (case when cvalue='TRUE' THEN 'SA' ELSE 'ST' END) status FROM AccInformation WHERE cSysID='ST' AND cName='BSAcreat'";
                        dtRet = DBHelper.SQlReturnData(sql, sqlCommand);
                        if (dtRet != null && dtRet.Rows.Count > 0)
                        {
                            stype = dtRet.Rows[0]["status"].ToString();
                        }
                        else
                        {
                            stype = "";
                        }

                        // First pass, before anything is inserted: each line must not push the
                        // dispatch line past its shipped quantity. With 10 shipped and 7 already
                        // out, a request of 3 passes and a request of 4 throws.
                        foreach (LANTAVIASalesShipmentDocs Bills_details in Bill.details)
                        {
                            sqlCommand.Parameters.Clear();
                            sql = "SELECT isnull(fOutQuantity,0) as fOutQuantity,isnull(iQuantity,0) as iQuantity FROM dbo.DispatchLists WHERE AutoID=@AutoID";
                            // A null SDNDetailID becomes an empty string, which matches no AutoID,
                            // so the line is reported as missing.
                            sqlCommand.Parameters.Add(new SqlParameter("@AutoID", Bills_details.SDNDetailID ?? ""));
                            DataTable dt = DBHelper.SQlReturnData(sql, sqlCommand);
                            //已出库数量 + 现出库数量 <= 发货数量
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                decimal fOutQuantity = Convert.ToDecimal(dt.Rows[0]["fOutQuantity"]);
                                decimal iQuantity = Convert.ToDecimal(dt.Rows[0]["iQuantity"]);
                                if (fOutQuantity + Bills_details.Quantity > iQuantity)
                                {
                                    throw new Exception("出库数量超过发货单表体发货数量！");
                                }
                            }
                            else
                            {
                                throw new Exception("发货单表体不存在！");
                            }
                        }

                        sqlCommand.CommandType = System.Data.CommandType.Text;
                        sqlCommand.Parameters.Clear();

                        // The line count is passed as a string to GetAllCode, which returns the
                        // header ID and the line ID used below.
                        var iQuantity2 = Bill.details.Count();

                        DateTime currentDate = DateTime.Now;

                        string[] CRNALLname = CRNALL.Split('~');//出库类别、单据号、来源文档名
                        string defRDName = CRNALLname[0];
                        string defSYSName = CRNALLname[1];
                        string defb = CRNALLname[2];


                        // The value from GetCardNumber is used both to look up the default
                        // template and to generate the document code.
                        string vtId = DBHelper.GetCardNumber(defSYSName, sqlCommand);


                        // iFatherId becomes the header ID. iChildId is the first line's AutoID,
                        // and the line loop decrements it, so three lines with iChildId 5000 get
                        // AutoIDs 5000, 4999 and 4998.
                        Dictionary<string, int> pkid = DBHelper.GetAllCode(ERPDB ?? "", defb, iQuantity2 + "", Bill.WorkPoint, sqlCommand);
                        int sAutoID = pkid["iFatherId"];
                        int idAutoID = pkid["iChildId"];

                        //ERP默认模版VT_ID~销售出库单
                        string vt_ID = DBHelper.GetDefaultTemplate(vtId, sqlCommand);

                        // Default outbound category code; the so-type mapping below may replace
                        // it.
                        string rdCode = DBHelper.GetRDCode(defRDName, sqlCommand);

                        sqlCommand.CommandType = System.Data.CommandType.Text;
                        sqlCommand.Parameters.Clear();
                        //生成销售出库单号
                        string cCode = DBHelper.GetAllRDCode(vtId, currentDate.ToString(), "admin", rdCode, Bill.WorkPoint, sqlCommand);
                        string cSTCode = "";
                        sqlCommand.Parameters.Clear();
                        // The sale type of the dispatch header is what so-type entries are matched
                        // against; it stays empty when no header is found.
                        sql = "select cSTCode   FROM dbo.DispatchList a WHERE a.cDLCode =@cDLCode";
                        sqlCommand.Parameters.Add(new SqlParameter("@cDLCode", Bill.SDNCode ?? ""));
                        DataTable dt3 = DBHelper.SQlReturnData(sql, sqlCommand);
                        if (dt3 != null && dt3.Rows.Count > 0)
                        {
                            cSTCode = dt3.Rows[0]["cSTCode"].ToString();
                        }
                        //so-type：销售类型-出库类别名称~...，按发货单的销售类型取出库类别
                        if (!string.IsNullOrEmpty(soty))
                        {
                            // With soty "A-X~B-Y" and sale type "B", the category whose Rd_Style
                            // name is "Y" and which is linked to sale type "B" is used. Entries
                            // without '-' are ignored, a lookup with no result keeps the current
                            // code, and the last matching entry wins.
                            foreach (var sotyall in soty.Split('~').ToList())
                            {
                                string[] sotyalls = sotyall.Split('-');
                                if (sotyalls.Length > 1 && cSTCode == sotyalls[0])
                                {
                                    sqlCommand.Parameters.Clear();
                                    // The condition on b.crdname in WHERE removes rows where the
                                    // left join found no category, so only linked categories are
                                    // returned.
                                    sql = "select a.cstcode,a.cstname,a.crdcode,b.crdname from SaleType a\r\n" +
                                                "left join Rd_Style b on a.crdcode=b.crdcode\r\n" +
                                                "where a.cstcode=@cSTCode and b.crdname=@cRdName";
                                    sqlCommand.Parameters.Add(new SqlParameter("@cSTCode", sotyalls[0]));
                                    sqlCommand.Parameters.Add(new SqlParameter("@cRdName", sotyalls[1]));
                                    DataTable dtsotyall = DBHelper.SQlReturnData(sql, sqlCommand);
                                    if (dtsotyall != null && dtsotyall.Rows.Count > 0)
                                    {
                                        rdCode = dtsotyall.Rows[0]["crdcode"].ToString();
                                    }

                                }
                            }
                        }
                        //销售出库单表头
                        #region rdrecord32sql
                        sql = @"INSERT INTO dbo.rdrecord32
                                    ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cBusCode ,cWhCode ,
                                      dDate ,cCode ,cRdCode ,cDepCode ,cPersonCode ,cSTCode ,cCusCode ,
                                      cDLCode ,cHandler ,cMemo ,bTransFlag ,cMaker ,cDefine1 ,cDefine2 ,
                                      cDefine3 ,cDefine4 ,cDefine5 ,cDefine6 ,cDefine7 ,cDefine8 ,cDefine9 ,
                                      cDefine10 ,dVeriDate ,bpufirst ,biafirst ,VT_ID ,bIsSTQc ,cDefine11 ,
                                      cDefine12 ,cDefine13 ,cDefine14 ,cDefine15 ,cDefine16 ,cShipAddress ,
                                      caddcode ,bOMFirst ,bFromPreYear ,bIsComplement ,iDiscountTaxType ,
                                      ireturncount ,iverifystate ,iswfcontrolled ,dnmaketime ,dnverifytime ,
                                      iPrintCount ,cinvoicecompany)
                            SELECT @ID,0,32,a.cBusType,'发货单',a.cDLCode,@cWhCode,
                            		CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,a.cDepCode,a.cPersonCode,a.cSTCode,a.cCusCode,
                            		a.DLID,@cHandler,a.cMemo,0,@cMaker,a.cDefine1,a.cDefine2,
                            		a.cDefine3,a.cDefine4,a.cDefine5,a.cDefine6,a.cDefine7,a.cDefine8,a.cDefine9,
                            		a.cDefine10,CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@VT_ID,0,a.cDefine11,
                             		a.cDefine12,a.cDefine13,a.cDefine14,a.cDefine15,a.cDefine16,a.cShipAddress,
                            		a.caddcode,null,0,0,0,
                            		0,0,0,@GETDATE,@GETDATE,
                            		0,a.cinvoicecompany
                                  FROM dbo.DispatchList a WHERE a.cDLCode =@cDLCode";
                        #endregion
                        // The header INSERT above copies customer, department, person, sale type,
                        // memo and user-defined fields from the dispatch header matched by
                        // cDLCode. It marks the record as outbound, sets voucher type 32 and takes
                        // all its dates from @GETDATE, with dDate and dVeriDate cut to the date.
                        // Maker and handler are both set, so the record is created already
                        // verified.
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(new SqlParameter("@ID", sAutoID));
                        // The warehouse comes from the request, not from the dispatch list; a null
                        // code is written as an empty string.
                        sqlCommand.Parameters.Add(new SqlParameter("@cWhCode", Bill.WHCode ?? ""));//仓库
                        sqlCommand.Parameters.Add(new SqlParameter("@cCode", cCode));//单据号
                        sqlCommand.Parameters.Add(new SqlParameter("@cHandler", User_Model.UserName));//审核人
                        sqlCommand.Parameters.Add(new SqlParameter("@cMaker", User_Model.UserName));//制单人
                        sqlCommand.Parameters.Add(new SqlParameter("@VT_ID", vt_ID));
                        sqlCommand.Parameters.Add(new SqlParameter("@cRdCode", rdCode));//出库类别
                        sqlCommand.Parameters.Add(new SqlParameter("@cDLCode", Bill.SDNCode ?? ""));//发货单号
                        // Only with IsTimeREP "1" can the document date differ from the current
                        // time, depending on where TimeREP falls compared with now.
                        if (IsTimeREP == "1")
                        {
                            // TimeREP is in the current month. Once it has passed, the date
                            // becomes day 1 of the next month, keeping TimeREP's time of day: a
                            // cutoff on day 25, once reached, dates documents on day 1 of the next
                            // month. Before the cutoff, the current time is used.
                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    sqlCommand.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));//单据日期 a.dDate 
                                else
                                    sqlCommand.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            else
                            {
                                // TimeREP is in another month: a past value uses the current time,
                                // and a future value is used as the document date itself.
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                {
                                    sqlCommand.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));//单据日期 a.dDate 
                                }
                                else
                                {
                                    sqlCommand.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                            }
                        }
                        else
                        {
                            sqlCommand.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));//单据日期 a.dDate 
                        }
                        sqlCommand.CommandText = sql;

                        try
                        {
                            // Zero affected rows means the SELECT found no dispatch header with
                            // that code. That exception is also caught below and rethrown with the
                            // bill code and the SQL text, keeping the original as InnerException.
                            if (sqlCommand.ExecuteNonQuery() <= 0)
                            {
                                log.Error("生成销售出库单表头失败，受影响行数<=0；");
                                throw new Exception("生成销售出库单表头失败，受影响行数<=0；");
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error("生成销售出库单表头失败！发货单号：" + Bill.SDNCode + "；异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                            throw new Exception("生成销售出库单表头失败！发货单号：" + Bill.SDNCode + "；异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                        }
                        sqlCommand.CommandType = System.Data.CommandType.Text;
                        sqlCommand.Parameters.Clear();



                        // Second pass: for each line, insert it, write back the order and dispatch
                        // quantities, settle the piece-count remainder and update stock, all
                        // within the work point's transaction.
                        foreach (LANTAVIASalesShipmentDocs Bills_details in Bill.details)
                        {
                            string batch = "";
                            string cSoCode = "";
                            //订单信息
                            sql = @" SELECT d.cSOCode,a.cBatch
                                FROM dbo.DispatchLists a
                                INNER JOIN dbo.DispatchList b ON a.DLID=b.DLID
                                LEFT JOIN dbo.SO_SODetails c ON a.iSOsID=c.iSOsID
                                LEFT JOIN dbo.SO_SOMain d ON c.ID=d.ID WHERE a.AutoID=@DLAutoID";
                            // Reads the sales order code and the batch of the dispatch line. The
                            // code decides whether the order writeback runs, and the batch decides
                            // which stock update branch is taken.
                            sqlCommand.Parameters.Clear();
                            sqlCommand.Parameters.Add(new SqlParameter("@DLAutoID", Bills_details.SDNDetailID ?? ""));
                            DataTable dtCBatch = DBHelper.SQlReturnData(sql, sqlCommand);
                            if (dtCBatch != null && dtCBatch.Rows.Count > 0)
                            {
                                cSoCode = dtCBatch.Rows[0]["cSOCode"].ToString();
                                batch = dtCBatch.Rows[0]["cBatch"].ToString();
                            }
                            else
                            {
                                cSoCode = "";
                            }

                            sqlCommand.Parameters.Clear();
                            // Receives the line's ten free items on the shared command, so
                            // whatever it runs is bound to this work point's transaction.
                            DBHelper.ISCFREE(Bills_details.cFree1, Bills_details.cFree2, Bills_details.cFree3, Bills_details.cFree4, Bills_details.cFree5,
                                Bills_details.cFree6, Bills_details.cFree7, Bills_details.cFree8, Bills_details.cFree9, Bills_details.cFree10
                                , sqlCommand);

                            #region rdrecords32sql
                            // The line is copied from the dispatch line matched by @DLAutoID.
                            // Order tracking columns are filled from the linked sales order line,
                            // iNQuantity takes the dispatch line's quantity, and isaleoutid
                            // repeats the line's own AutoID. No matching dispatch line inserts
                            // nothing, and the check below then throws.
                            sql = @"INSERT INTO dbo.rdrecords32
                                        ( AutoID ,ID ,cInvCode ,iQuantity ,cBatch ,iFlag ,iNum,cbMemo,iinvexchrate ,
                                          cDefine22 ,cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,
                                          cDefine27 ,cItem_class ,cItemCode ,iDLsID ,iNQuantity ,
                                          cDefine28 ,cDefine29 ,cDefine30 ,cDefine31 ,cDefine32 ,
                                          cDefine33 ,cDefine34 ,cDefine35 ,cDefine36 ,cDefine37 ,
                                          bLPUseFree ,iRSRowNO ,iOriTrackID ,ccusinvcode,ccusinvname,bCosting ,bVMIUsed ,
                                          cbdlcode ,iExpiratDateCalcu ,iorderdid ,iordertype ,
                                          iordercode ,iorderseq ,ipesodid ,ipesotype ,cpesocode ,
                                          ipesoseq ,isodid ,isotype ,csocode ,isoseq ,irowno ,
                                          bIAcreatebill ,bsaleoutcreatebill ,isaleoutid ,bneedbill,iposflag,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10 )
                                SELECT @AutoID,@ID,@cInvCode,@iQuantity,@cBatch,0,@iNum,a.cMemo,a.iInvExchRate,
                                		a.cDefine22,a.cDefine23,a.cDefine24,a.cDefine25,a.cDefine26,
                                		a.cDefine27,a.cItem_class,@cItemCode,a.iDLsID,a.iQuantity,
                                		a.cDefine28,a.cDefine29,a.cDefine30,a.cDefine31,a.cDefine32,
                                		@cDefine33,a.cDefine34,a.cDefine35,a.cDefine36,a.cDefine37,
                                		0,0,0,a.cCusInvCode,a.cCusInvName,1,0,
                                		b.cDLCode,0,a.iSOsID,1,
                                		d.cSOCode,c.iRowNo,a.iSOsID,1,d.cSOCode,
                                		1,a.iSOsID,1,d.cSOCode,c.iRowNo,@irowno,
                                		1,1,@AutoID,1,null,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
                                FROM dbo.DispatchLists a
                                INNER JOIN dbo.DispatchList b ON a.DLID=b.DLID
                                LEFT JOIN dbo.SO_SODetails c ON a.iSOsID=c.iSOsID
                                LEFT JOIN dbo.SO_SOMain d ON c.ID=d.ID WHERE a.AutoID=@DLAutoID";
                            #endregion

                            sqlCommand.Parameters.Clear();

                            // AutoID for this line is the current idAutoID, and ID links it to the
                            // header inserted above.
                            sqlCommand.Parameters.Add(new SqlParameter("@AutoID", idAutoID));
                            sqlCommand.Parameters.Add(new SqlParameter("@ID", sAutoID));
                            sqlCommand.Parameters.Add(new SqlParameter("@cInvCode", Bills_details.InvCode ?? ""));
                            sqlCommand.Parameters.Add(new SqlParameter("@iQuantity", Bills_details.Quantity));
                            // LogIds is stored in cDefine33 and read back as LogIds in the result,
                            // which lets callers match returned lines to their requests.
                            sqlCommand.Parameters.Add(new SqlParameter("@cDefine33", (object)Bills_details.LogIds ?? DBNull.Value));
                            // A zero Amount is stored as NULL. Otherwise it is rounded to two
                            // decimals by formatting and parsing, so 3.14159 is stored as 3.14.
                            if (Bills_details.Amount == 0)
                            {
                                sqlCommand.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                            }
                            else
                            {
                                sqlCommand.Parameters.Add(new SqlParameter("@iNum", Convert.ToDecimal(Bills_details.Amount.ToString("0.00"))));
                            }
                            // Batch, project code and row number come from the request; null
                            // values are written as NULL.
                            sqlCommand.Parameters.Add(new SqlParameter("@cBatch", (object)Bills_details.BatchCode ?? DBNull.Value));
                            sqlCommand.Parameters.Add(new SqlParameter("@cItemCode", (object)Bills_details.ProjectCode ?? DBNull.Value));
                            sqlCommand.Parameters.Add(new SqlParameter("@irowno", (object)Bills_details.Sequence ?? DBNull.Value));
                            sqlCommand.Parameters.Add(new SqlParameter("@DLAutoID", Bills_details.SDNDetailID ?? ""));
                            // Blank free items are written as NULL; any other value is written as
                            // given.
                            sqlCommand.Parameters.Add(FreeParameter("@cFree1", Bills_details.cFree1));
                            sqlCommand.Parameters.Add(FreeParameter("@cFree2", Bills_details.cFree2));
                            sqlCommand.Parameters.Add(FreeParameter("@cFree3", Bills_details.cFree3));
                            sqlCommand.Parameters.Add(FreeParameter("@cFree4", Bills_details.cFree4));
                            sqlCommand.Parameters.Add(FreeParameter("@cFree5", Bills_details.cFree5));
                            sqlCommand.Parameters.Add(FreeParameter("@cFree6", Bills_details.cFree6));
                            sqlCommand.Parameters.Add(FreeParameter("@cFree7", Bills_details.cFree7));
                            sqlCommand.Parameters.Add(FreeParameter("@cFree8", Bills_details.cFree8));
                            sqlCommand.Parameters.Add(FreeParameter("@cFree9", Bills_details.cFree9));
                            sqlCommand.Parameters.Add(FreeParameter("@cFree10", Bills_details.cFree10));
                            sqlCommand.CommandText = sql;


                            try
                            {
                                if (sqlCommand.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成销售出库单表体失败，受影响行数<=0；");
                                    throw new Exception("生成销售出库单表体失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("生成销售出库单表体失败！发货单号：" + Bill.SDNCode + "；异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                                throw new Exception("生成销售出库单表体失败！发货单号：" + Bill.SDNCode + "；异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                            }



                            //回写销售订单累计发货数量
                            if (cSoCode != "")
                            {
                                sqlCommand.Parameters.Clear();
                                sql = "UPDATE a SET a.foutquantity=ISNULL(a.foutquantity,0)+@iQuantity" +
                                "\r\nFROM dbo.SO_SODetails a LEFT JOIN dbo.DispatchLists b ON a.iSOsID=b.iSOsID" +
                                "\r\nWHERE b.AutoID=@DLAutoID";
                                sqlCommand.Parameters.Add(new SqlParameter("@iQuantity", Bills_details.Quantity));
                                sqlCommand.Parameters.Add(new SqlParameter("@DLAutoID", Bills_details.SDNDetailID ?? ""));
                                DBHelper.CmdExecuteNonQuery(sql, sqlCommand, "回写销售订单累计发货数量失败！");
                            }

                            //回写累计发货出库数量
                            sqlCommand.Parameters.Clear();
                            // Two statements in one batch: set the dispatch header's cSaleOut to
                            // the BSAcreat result, and add the quantity to the dispatch line's
                            // fOutQuantity. The first-pass check of later bills in the same call
                            // reads this updated value.
                            sql = "Update DispatchList set cSaleOut=@cSaleOut where DLID=(select DLID from DispatchLists where AutoID=@DLAutoID)" +
                            "\r\nUpdate DispatchLists set fOutQuantity=isnull(fOutQuantity,0)+@iQuantity where AutoID=@DLAutoID ";
                            sqlCommand.Parameters.Add(new SqlParameter("@cSaleOut", stype));
                            sqlCommand.Parameters.Add(new SqlParameter("@iQuantity", Bills_details.Quantity));
                            sqlCommand.Parameters.Add(new SqlParameter("@DLAutoID", Bills_details.SDNDetailID ?? ""));
                            DBHelper.CmdExecuteNonQuery(sql, sqlCommand, "回写销售发货单累计出库数量失败！");

                            //辅计量单位换算余数处理
                            sqlCommand.Parameters.Clear();
                            // Returns the dispatch line's shipped and out quantities, its piece
                            // count iNum, the summed iNum of all outbound lines on it (this new
                            // line included), and SiNum, the piece count not yet covered by
                            // outbound lines.
                            sql = "select isnull(fOutQuantity,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from DispatchLists a\r\n" +
                            "LEFT JOIN (select sum(iNum) NiNum,iDLsID from rdrecords32 GROUP BY iDLsID) b on a.iDLsID=b.iDLsID\r\n" +
                            "where  a.AutoID=@DLAutoID";
                            sqlCommand.Parameters.Add(new SqlParameter("@DLAutoID", Bills_details.SDNDetailID ?? ""));
                            dtRet = DBHelper.SQlReturnData(sql, sqlCommand);
                            if (dtRet != null && dtRet.Rows.Count > 0)
                            {
                                // When the dispatch line is now fully shipped out and pieces are
                                // still unaccounted, the difference goes onto this line. With 10
                                // pieces and three outs of 3.33, SiNum is 0.01 and this line
                                // becomes 3.34. SUM ignores NULL iNum, so lines stored with zero
                                // Amount count as nothing.
                                foreach (DataRow dtrow in dtRet.Rows)
                                {
                                    if (Convert.ToDecimal(dtrow["fOutQuantity"].ToString()) == Convert.ToDecimal(dtrow["iQuantity"].ToString())
                                        && Convert.ToDecimal(dtrow["iNum"].ToString()) != 0 && Convert.ToDecimal(dtrow["SiNum"].ToString()) != 0)
                                    {
                                        sqlCommand.Parameters.Clear();
                                        sql = "Update rdrecords32 set iNum=isnull(iNum,0)+@SiNum where autoid=@AutoID ";
                                        sqlCommand.Parameters.Add(new SqlParameter("@SiNum", Convert.ToDecimal(dtrow["SiNum"].ToString())));
                                        sqlCommand.Parameters.Add(new SqlParameter("@AutoID", idAutoID));
                                        // The request Amount is adjusted as well, so the stock
                                        // update below subtracts the same piece count that was
                                        // stored.
                                        Bills_details.Amount = Convert.ToDecimal(Bills_details.Amount.ToString("0.00")) + Convert.ToDecimal(dtrow["SiNum"].ToString());
                                        DBHelper.CmdExecuteNonQuery(sql, sqlCommand, "辅计量余数处理失败！");
                                    }
                                }

                            }
                            sqlCommand.Parameters.Clear();
                            // Stock is changed only when the bill asks for it. The business type,
                            // voucher type 32 and table name go to the helper through the shared
                            // vouchKey.
                            if (Bill.UpdateStock)
                            {
                                vouchKey.cBustypeUN = bustype;
                                vouchKey.cVouchTypeUN = "32";
                                vouchKey.TableName = "IA_ST_UnAccountVouch32";
                                //更新现存量：出库减少现存量，更新待发货量时减少待发货量
                                if (batch != "")
                                {
                                    DBHelper.UpdateCurrentStockCCGC(sqlCommand, Bills_details.InvCode, Bill.WHCode, Bills_details.BatchCode, -Bills_details.Quantity,
                                        iscurrinum == "1" ? -Bills_details.Amount : 0, Bills_details.cFree1, Bills_details.cFree2, Bills_details.cFree3, Bills_details.cFree4,
                                        Bills_details.cFree5, Bills_details.cFree6, Bills_details.cFree7, Bills_details.cFree8, Bills_details.cFree9, Bills_details.cFree10, "",
                                        vouchKey, "", "", "", "", Bill.UpdateTodoQuantity ? -Bills_details.Quantity : 0,
                                        Bill.UpdateTodoQuantity ? -Bills_details.Amount : 0, 0, 0, 0, 0, 0, 0, sAutoID, idAutoID);
                                }
                                else
                                {

                                    // Without a dispatch batch, two calls are made: the first uses
                                    // an empty batch and zero stock change and only applies the
                                    // UpdateTodoQuantity deltas, and the second reduces stock for
                                    // the request batch with no pending deltas.
                                    DBHelper.UpdateCurrentStockCCGC(sqlCommand, Bills_details.InvCode, Bill.WHCode, "", 0, 0,
                                        Bills_details.cFree1, Bills_details.cFree2, Bills_details.cFree3, Bills_details.cFree4, Bills_details.cFree5,
                                         Bills_details.cFree6, Bills_details.cFree7, Bills_details.cFree8, Bills_details.cFree9, Bills_details.cFree10, "",
                                        vouchKey, "", "", "", "", Bill.UpdateTodoQuantity ? -Bills_details.Quantity : 0,
                                        Bill.UpdateTodoQuantity ? -Bills_details.Amount : 0, 0, 0, 0, 0, 0, 0, sAutoID, idAutoID);
                                    DBHelper.UpdateCurrentStockCCGC(sqlCommand, Bills_details.InvCode, Bill.WHCode, Bills_details.BatchCode, -Bills_details.Quantity,
                                        iscurrinum == "1" ? -Bills_details.Amount : 0, Bills_details.cFree1, Bills_details.cFree2, Bills_details.cFree3, Bills_details.cFree4,
                                        Bills_details.cFree5, Bills_details.cFree6, Bills_details.cFree7, Bills_details.cFree8, Bills_details.cFree9, Bills_details.cFree10,
                                        "", vouchKey, "", "", "", "", 0, 0,
                                        0, 0, 0, 0, 0, 0, sAutoID, idAutoID);
                                }
                            }

                            // The next line takes the next lower AutoID from the range reserved by
                            // GetAllCode.
                            idAutoID--;
                            sqlCommand.CommandType = System.Data.CommandType.Text;
                            sqlCommand.Parameters.Clear();
                            // Logs the text of the last statement built for this line, which is
                            // the dispatch writeback or the remainder update.
                            log.Debug(sql);
                        }
                        //生成的出库单传回
                        sql = @"  
                           select top 1 a.ID as ID, a.ID as IDs,a.cCode as SSDCode,a.cCusCode as CusCode,
                            c.cCusName as CusName,a.cWhCode as WHCode,d.cWhName as WHName,e.cordercode ,
                        a.cMaker as CreateUser ,a.dnmaketime as CreateDateTime ,a.cHandler as Checker ,
                    a.dnverifytime as CheckDateTime ,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                             from rdrecord32 a 
							 left join DispatchLists e on a.cDLCode=e.DLID 
                             left join Customer  c on a.cCusCode=c.cCusCode
                             left join Warehouse d on a.cWhCode=d.cWhCode WHERE 1=1 and a.ID=@ID

                           select distinct a.ID as IDs,b.AutoID as DetailID,b.irowno as Sequence,b.cInvCode as InvCode ,b.iQuantity as Quantity ,
                           b.iNum as Amount,b.iDLsID  as  SDNDetailID 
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
isnull(b.cFree10,'') as cFree10,b.cDefine33 as LogIds
                             from rdrecord32 a 
                             inner join rdrecords32 b on a.ID=b.ID
                             left join Customer  c on a.cCusCode=c.cCusCode

                        left join Warehouse d on a.cWhCode=d.cWhCode WHERE 1=1 and a.ID=@ID";
                        // The query above reads the new header and its lines back by the header
                        // ID. Merge appends them to the shared result, because neither table has a
                        // key and the columns match the schema query.
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(new SqlParameter("@ID", sAutoID));
                        dts.Merge(DBHelper.SQlReturnDataSet(sql, sqlCommand));
                        sqlCommand.CommandType = System.Data.CommandType.Text;
                        sqlCommand.Parameters.Clear();
                    }


                    // Only this work point's bills are committed; earlier work points have
                    // committed already, and later ones are still to run.
                    sqlCommand.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // A failure anywhere in this work point rolls back all of its bills, including
                    // those that had already succeeded.
                    if (sqlCommand.Transaction != null)
                    {
                        sqlCommand.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // dts is still null only when the first work point failed before the schema
                    // query ran, for example when opening the connection failed. Then the whole
                    // call throws; every later failure is recorded in the result instead.
                    if (dts == null)
                    {
                        throw new Exception(ex.Message);
                    }
                    else
                    {
                        while (dts.Tables[0].Rows.Count > headCount) dts.Tables[0].Rows.RemoveAt(headCount);
                        while (dts.Tables[1].Rows.Count > detailCount) dts.Tables[1].Rows.RemoveAt(detailCount);
                        // The loops above drop the rows merged for this work point. Then every
                        // bill of it gets a failure header with a countdown IDs, IsSuccess false
                        // and the shared error message, plus one detail row per request line
                        // echoing LogIds, SDNDetailID and Sequence. The first two failed bills get
                        // 2147483647 and 2147483646.
                        billList.ForEach(a =>
                        {
                            int id = idMax--;
                            DataRow dr = dts.Tables[0].NewRow();
                            dr["IDs"] = id;
                            dr["IsSuccess"] = false;
                            dr["Message"] = ex.Message;
                            dts.Tables[0].Rows.Add(dr);
                            a.details.ForEach(d =>
                            {
                                DataRow drd = dts.Tables[1].NewRow();
                                drd["IDs"] = id;
                                drd["LogIds"] = d.LogIds;
                                drd["SDNDetailID"] = d.SDNDetailID;
                                drd["Sequence"] = d.Sequence;
                                dts.Tables[1].Rows.Add(drd);
                            });
                        });
                    }
                }
                finally
                {
                    // Runs for each work point whether it committed or failed, before the next
                    // work point opens.
                    if (sqlConnection.State == ConnectionState.Open)
                    {
                        sqlConnection.Close();
                    }
                    sqlConnection.Dispose();
                }

            }
            // The result holds created records and failure rows. IDs is the column both tables
            // share to tie lines to their header: the real record ID for created records and the
            // countdown value for failures.
            return JSON.DataSetToJson(dts, "details", "IDs");
        }

        /// <summary>
        /// Deletes outbound records by ID, header and lines, per work point in one transaction; it
        /// returns an empty string. Only the two record tables are touched, and the quantities and
        /// stock changed by creation are left as they are.
        /// </summary>
        public string Delete(List<LANTAVIASalesShipmentDoc> infos)
        {
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // Never assigned, so a successful call returns an empty string.
            string strWhere = string.Empty;

            SqlConnection sqlConnection = new SqlConnection();
            SqlCommand sqlCommand = new SqlCommand();

            string strSql = string.Empty;
            foreach (string WorkPoint in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    sqlConnection = new SqlConnection(ConnectionStringFor(WorkPoint));
                    sqlConnection.Open();
                    SqlTransaction transaction = sqlConnection.BeginTransaction();

                    sqlCommand = new SqlCommand();
                    sqlCommand.Transaction = transaction;
                    sqlCommand.Connection = sqlConnection;

                    foreach (LANTAVIASalesShipmentDoc LANTAVIASalesShipmentDoc_Model in infos)
                    {
                        if (WorkPoint != LANTAVIASalesShipmentDoc_Model.WorkPoint) { continue; }

                        // MTime is validated even though the delete statement does not use it.
                        if (LANTAVIASalesShipmentDoc_Model.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + LANTAVIASalesShipmentDoc_Model.MTime);
                        }

                        sqlCommand.Parameters.Clear();
                        // Two DELETE statements in one batch with the same @ID remove the header
                        // and all its lines together.
                        strSql = @"delete  rdrecord32  where  rdrecord32.ID=@ID " +
                                  "delete  rdrecords32  where  rdrecords32.ID=@ID";
                        // A null ID becomes an empty string.
                        sqlCommand.Parameters.Add(new SqlParameter("@ID", LANTAVIASalesShipmentDoc_Model.ID ?? ""));
                        // Each bill's delete runs on the shared command and therefore inside the
                        // work point's transaction, so a failing bill rolls back deletions already
                        // made for that work point.
                        DBHelper.CmdExecuteNonQuery(strSql, sqlCommand, "删除销售出库单失败！");

                        sqlCommand.CommandType = System.Data.CommandType.Text;
                        sqlCommand.Parameters.Clear();

                    }

                    // Deletions of this work point become final here; a failure in a later work
                    // point does not undo them.
                    sqlCommand.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (sqlCommand.Transaction != null)
                    {
                        sqlCommand.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // As in the other methods, only the message of the original exception is
                    // passed to the caller.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (sqlConnection.State == ConnectionState.Open)
                    {
                        sqlConnection.Close();
                    }
                    sqlConnection.Dispose();
                }

            }
            return strWhere;
        }


        //审核
        public string Approve(List<LANTAVIASalesShipmentDoc> infos)
        {
            // Never assigned, so a successful call returns an empty string.
            string strWhere = "";
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string strSql = string.Empty;
            SqlConnection sqlConnection = new SqlConnection();
            SqlCommand sqlCommand = new SqlCommand();
            foreach (string WorkPoint in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    sqlConnection = new SqlConnection(ConnectionStringFor(WorkPoint));
                    sqlConnection.Open();
                    SqlTransaction transaction = sqlConnection.BeginTransaction();

                    sqlCommand = new SqlCommand();
                    sqlCommand.Transaction = transaction;
                    sqlCommand.Connection = sqlConnection;
                    foreach (LANTAVIASalesShipmentDoc LANTAVIASalesShipmentDoc_Model in infos)
                    {
                        if (WorkPoint != LANTAVIASalesShipmentDoc_Model.WorkPoint) { continue; }

                        LANTAVIAUserInfo User_Model = new LANTAVIAUserInfo();

                        // The request's User is resolved to the UserName that is stored as the
                        // handler.
                        User_Model = DBHelper.GetPersonInfo(LANTAVIASalesShipmentDoc_Model.User, sqlCommand);

                        if (LANTAVIASalesShipmentDoc_Model.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + LANTAVIASalesShipmentDoc_Model.MTime);
                        }
                        sqlCommand.Parameters.Clear();
                        // Both times come from the database server clock. Style 112 keeps only the
                        // date digits (yyyymmdd), so dnverifytime loses its time of day, while
                        // dVeriDate gets the full GETDATE().
                        strSql = @"UPDATE  rdrecord32 SET cHandler =@cHandler ,
                            dnverifytime=CONVERT(VARCHAR(50),GETDATE(),112),dVeriDate=GETDATE() WHERE ID=@ID";
                        sqlCommand.Parameters.Add(new SqlParameter("@cHandler", User_Model.UserName ?? ""));
                        // A null ID becomes an empty string.
                        sqlCommand.Parameters.Add(new SqlParameter("@ID", LANTAVIASalesShipmentDoc_Model.ID ?? ""));
                        DBHelper.CmdExecuteNonQuery(strSql, sqlCommand, "审核销售出库单失败！");

                        sqlCommand.CommandType = System.Data.CommandType.Text;
                        sqlCommand.Parameters.Clear();

                    }

                    // Approvals of this work point are committed together; an exception for any
                    // bill rolls all of them back.
                    sqlCommand.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (sqlCommand.Transaction != null)
                    {
                        sqlCommand.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (sqlConnection.State == ConnectionState.Open)
                    {
                        sqlConnection.Close();
                    }
                    sqlConnection.Dispose();
                }

            }
            return strWhere;
        }


        /// <summary>
        /// Builds one string for all headers and one for all lines and writes them as two Info
        /// entries. Lines are not grouped by bill, and a bill with null details throws here before
        /// any database work.
        /// </summary>
        void LogInfo(List<LANTAVIASalesShipmentDoc> Bills)
        {
            string strSum = string.Empty;
            string strd = string.Empty;
            foreach (LANTAVIASalesShipmentDoc LANTAVIASalesShipmentDoc_Model in Bills)
            {
                // Each header entry records ID, warehouse, user and work point, enough to trace a
                // request even if it is rejected later.
                strSum += "\r\n 表头主键ID：" + LANTAVIASalesShipmentDoc_Model.ID + "，仓库：" + LANTAVIASalesShipmentDoc_Model.WHCode + "，用户：" + LANTAVIASalesShipmentDoc_Model.User + "，站点：" + LANTAVIASalesShipmentDoc_Model.WorkPoint;

                foreach (LANTAVIASalesShipmentDocs LANTAVIASalesShipmentDoc_ModelDetail in LANTAVIASalesShipmentDoc_Model.details)
                {

                    // Each line entry records only the dispatch line ID and the quantity.
                    strd += "\r\n 表体主键ID： " + LANTAVIASalesShipmentDoc_ModelDetail.SDNDetailID + "，数量：" + LANTAVIASalesShipmentDoc_ModelDetail.Quantity;

                }
            }
            log.Info(strSum);
            log.Info(strd);
        }

        /// <summary>
        /// 自由项为空时写入NULL
        /// </summary>
        private static SqlParameter FreeParameter(string name, string value)
        {
            // Both null and empty strings become DBNull; a value made only of spaces is written as
            // it is.
            return new SqlParameter(name, string.IsNullOrEmpty(value) ? (object)DBNull.Value : value);
        }

        /// <summary>
        /// Every method builds its per-work-point connection through this helper, so the rule that
        /// maps a work point to a database is applied in one place.
        /// </summary>
        private static string ConnectionStringFor(string workPoint)
        {
            return DBHelper.ConnectionStringFor(connString, workPoint);
        }
    }
}
