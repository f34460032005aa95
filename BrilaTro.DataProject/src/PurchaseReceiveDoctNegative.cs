/*
 * Writes negative purchase receipt records into the ERP tables RdRecord01 (header) and rdrecords01
 * (lines), and also reads, approves and deletes them, grouping the incoming bills by WorkPoint.
 * Each public method opens one connection and one transaction per distinct WorkPoint and runs
 * every bill of that point on one shared SqlCommand. It commits at the end of the point and rolls
 * the whole point back on any exception. QueryTable and ExecuteCommand reset the command text and
 * parameters on each call, so the steps can reuse the command one after another. The two create
 * methods insert a header, then one line per detail, write quantities back to the source arrival
 * or purchase order lines, and return the created rows as JSON.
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
    /// 采购红字入库单 同步到U8
    /// </summary>
    public class PurchaseReceiveDoctNegative
    {
        /// <summary>
        /// Shared log4net logger for the class. Every catch block below writes the error text here
        /// before it rethrows, and the create methods also log the full SQL text of a failed
        /// insert.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Base ERP connection string, read once when the type is first used. The per-point methods
        /// pass it with a WorkPoint to DBHelper.ConnectionStringFor, while GetSerialCode opens it
        /// as it stands. A missing key leaves null.
        /// </summary>
        private static string connString = ConfigurationManager.AppSettings["ERPConnStr"];//U8连接字符串
        /// <summary>
        /// The create methods declare a local ERPDB taken from the WorkPoint text, and inside those
        /// methods that local hides this configured value.
        /// </summary>
        private static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];
        private static string Type = ConfigurationManager.AppSettings["Type"];
        /// <summary>
        /// When this setting is exactly "1", stock updates pass the auxiliary quantity (the detail
        /// Amount or the line iNum) along with the main quantity. Any other value, including a
        /// missing key, passes zero in that position.
        /// </summary>
        private static string iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];
        /// <summary>
        /// Split on '~' in both create methods. The first three parts become the receive/dispatch
        /// code key, the card lookup key and the warehouse argument for GetAllCode. A value with
        /// fewer than three parts makes the indexing throw inside the transaction, which rolls back
        /// the point.
        /// </summary>
        private static string CRNALL = ConfigurationManager.AppSettings["PurRDCRDNAME"];
        /// <summary>
        /// Compared with the Chinese word for "yes". Only on that exact text does each bill first
        /// call DBHelper.IsInventoryConsolidation, and the point stops with an error when that call
        /// returns false.
        /// </summary>
        private static string isArrange = ConfigurationManager.AppSettings["isArrange"];//是否进行整理现存量判断
        private static string IsTimeREP = ConfigurationManager.AppSettings["IsTimeREP"];
        /// <summary>
        /// 业务时间替换 系统当前时间
        /// </summary>
        private static string TimeREP = ConfigurationManager.AppSettings["TimeREP"];
        /// <summary>
        /// The text "1" selects the line insert that also fills cBVencode and cBatchProperty6 from
        /// Vendor through an inner join. With that variant, a purchase order whose vendor has no
        /// Vendor row inserts no line, and the bill fails.
        /// </summary>
        private static string IsADC = ConfigurationManager.AppSettings["IsADC"];

        /// <summary>
        /// 查询采购入库单
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
       public string Get(List<LANTAVIAPurchaseReceiveDoc> infos)
        {
            // Get collects negative receipt lines that match each bill's filters. dt holds one
            // bill's result and dt2 accumulates all of them across every WorkPoint. The combined
            // table is returned as JSON.
            DataTable dt = null;
            DataTable dt2 = null;
            // An empty list is rejected before any connection opens. A null list would fail here
            // on Count instead.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string strmin = string.Empty;
            // Declared outside the loop so that the catch and finally blocks reach the connection
            // and command of the point being processed. Each WorkPoint replaces both with fresh
            // objects.
            SqlConnection con = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            // Distinct keeps the order in which points first appear, so points are queried in
            // input order. Each point uses its own database, chosen through ConnectionStringFor.
            foreach (var WorkPoint in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    con = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    con.Open();
                    // A transaction is opened even though this method only reads. The command must
                    // carry it, because a command on a connection with a pending transaction has
                    // to be enlisted in that transaction.
                    SqlTransaction tran = con.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = tran;
                    cmd.Connection = con;

                    // The whole list is walked once per point, and bills of other points are
                    // skipped, so each bill is queried exactly once, on its own point's
                    // connection.
                    foreach (var info in infos)
                    {
                        if (WorkPoint != info.WorkPoint)
                            continue;

                        LANTAVIAUserInfo userinfo = new LANTAVIAUserInfo();
                        // The resolved user's UserName, not the raw info.User text, is what the
                        // maker filter later compares against.
                        userinfo = DBHelper.GetPersonInfo(info.User, cmd);
                        // Times before the year 2000 are rejected. That includes an unset
                        // DateTime, which defaults to the minimum value and so lands here.
                        if (info.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                        }
                            // Base query: each row is one line with its header fields repeated.
                            // The inner joins to DEPARTMENT and VENDOR drop headers lacking
                            // either. iQuantity<0 keeps only negative lines. cVenName and cWhName
                            // are returned as empty text.
                            strmin = @"select  a.ID,a.cCode,a.cVenCode,''as cVenName,cWhCode,''as cWhName,cARVCode,cMaker,dnmaketime,cHandler,dVeriDate,
                            AutoID,irowno,cInvCode,iQuantity,iNum,iUnitCost,iArrsId
                            FROM  RdRecord01 a 
                            LEFT JOIN rdrecords01 b on a.ID=b.ID
                            INNER JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE
                            INNER JOIN VENDOR D ON A.CVENCODE=D.CVENCODE WHERE 1=1 and iQuantity<0";
                            // The receipt code filter is added only for a non-blank RCVTCode.
                            // Otherwise every negative receipt of the point can match.
                            if (!String.IsNullOrWhiteSpace(info.RCVTCode))
                            {
                                strmin = strmin + " and a.cCode=@RCVTCode";
                            }
                            // A DateTime always formats to non-blank text, so this condition holds
                            // on every call and the time filter is always applied. ISNULL picks
                            // the verify time if set, else the modify time, else the make time,
                            // and that value must be at or after MTime.
                            if (!String.IsNullOrWhiteSpace(info.MTime.ToString()))
                            {
                                strmin = strmin + " and ISNULL(a.dnverifytime,ISNULL(a.dnmodifytime, a.dnmaketime))>=@MTime";
                            }
                            // The clause is added when info.User is non-blank, but it compares
                            // against the resolved userinfo.UserName bound as @UserName.
                            if (!String.IsNullOrWhiteSpace(info.User))
                            {
                                strmin = strmin + " and a.CMAKER=@UserName";
                            }
                        // All three parameters are bound whether or not their clause was appended.
                        // SQL Server ignores the ones the text does not use, and CreateParameter
                        // turns a null RCVTCode into DBNull.
                        dt = QueryTable(cmd, strmin, CreateParameter("@RCVTCode", info.RCVTCode), CreateParameter("@MTime", info.MTime), CreateParameter("@UserName", userinfo.UserName));
                        // The first bill's table becomes dt2 itself, and later tables are merged
                        // into it. With no primary key, Merge appends rows, so a line matched by
                        // two bills appears twice in the output.
                        if (dt2 == null)
                        {
                            dt2 = dt;
                        }
                        else
                        {
                            dt2.Merge(dt);
                        }


                        // Resets the shared command for the next bill. QueryTable has already
                        // cleared the parameters, so this only restores the command type.
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                    }

                    // Nothing was written on this point, so the commit only ends the transaction
                    // before the connection is released.
                    cmd.Transaction.Commit();


                }
                catch (Exception ex)
                {
                    // A failure on any point rolls that point back and rethrows only the message
                    // text. The remaining points are not queried, and rows gathered so far are not
                    // returned.
                    cmd.Transaction.Rollback();
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Runs on success and on failure. The connection is closed if still open and
                    // then disposed, so each point releases its pooled connection before the next
                    // point opens one.
                    if (con.State == ConnectionState.Open)
                    {
                        con.Close();
                    }

                    con.Dispose();
                }
            }


            // Newtonsoft writes a DataTable as an array of objects keyed by column name. dt2 is
            // the merged result of every bill on every point.
            return Newtonsoft.Json.JsonConvert.SerializeObject(dt2);

        }

        /// <summary>
        /// Creates negative receipts from purchase arrival vouchers, one header per bill and one
        /// line per detail, with write-backs to the arrival and purchase order lines. Once the
        /// result schema has loaded, a failure on a point does not throw. It rolls back that point,
        /// removes that point's result rows and adds failure rows, so the caller gets one JSON
        /// result covering every point.
        /// </summary>
        public string CreatePurchaseReceiveDoctNegative(List<LANTAVIAPurchaseReceiveDoc> Bills)
        {
            string strmin = "";
            // UnionId is the header ID and AutoId the first line ID, both taken from GetAllCode
            // for each bill. AutoId is lowered by one after every inserted line, so lines get
            // consecutive descending IDs.
            int UnionId = 0;
            int AutoId = 0;
            // Filled with the vendor code of a matching proxy-warehouse purchase order and passed
            // as the stock update's vendor argument. It is reset to empty for every bill.
            string by = "";//招商仓
            // Taken once per call, so every bill in every point passes the same time text to
            // GetAllRDCode.
            DateTime Gettime = DateTime.Now;
            int rowcount = 0;
            int CNT = 0;
            //新建单据
            DataSet ds = null;
            // Declared at method level, so a line whose purchase order detail has a blank tax rate
            // keeps the rate read for the previous line, even across bills.
            decimal iPerTaxRate = 0;

            // One VouchKey is shared by all stock updates in this call. Its three fields are set
            // again right before each UpdateCurrentStockCCGC call.
            VouchKey rVouchKey = new VouchKey();

            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            SqlConnection con = new SqlConnection();
            SqlCommand cmd = new SqlCommand();

            List<string> strWp = Bills.Select(t => t.WorkPoint).Distinct().ToList();
            // Failure rows get IDs counting down from int.MaxValue. The first failed bill gets
            // MaxValue, the next MaxValue-1, and so on, so failure headers stay distinct from each
            // other and their detail rows can point back to them.
            int icount = int.MaxValue;

            foreach (var WorkPoint in strWp)
            {
                // Row counts of the result tables before this point starts. The catch block
                // removes every row past these counts, so a failed point leaves no success rows
                // behind.
                int headCount = ds == null ? 0 : ds.Tables[0].Rows.Count;
                int detailCount = ds == null ? 0 : ds.Tables[1].Rows.Count;
                // The bills of this point, in input order. The catch block uses this same list to
                // build one failure row per bill.
                List<LANTAVIAPurchaseReceiveDoc> Bills2 = Bills.Where(a => a.WorkPoint == WorkPoint).ToList();
                try
                {
                    con = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    con.Open();
                    SqlTransaction tran = con.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = tran;
                    cmd.Connection = con;
                    // Only for the first point: TOP 0 with a.ID = '0' returns two empty tables
                    // that carry the result column layout, including IsSuccess and Message.
                    // Failure rows can then be added even if no bill ever succeeds, and later
                    // results merge into matching columns.
                    if (ds == null)
                    {
                        strmin = @"select top 0 a.ID as ID,a.ID as IDs,a.cCode as RCVNEGCode,a.cVenCode,D.cVenName,
                                a.cWhCode WHCode,c.cWhName WHName,cARVCode as DNRTCode,cMaker as CreateUser,
                                dnmaketime as CreateDateTime,cHandler as Checker,dVeriDate as CheckDateTime,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                                FROM  RdRecord01 a 
                                LEFT JOIN Warehouse  C ON A.cWhCode=C.cWhCode
                                LEFT JOIN VENDOR D ON A.CVENCODE=D.CVENCODE 
                                WHERE a.ID = '0'  

                                select  top 0 a.ID as IDs, AutoID as DetailID,irowno as Sequence,
                                    cInvCode as InvCode,iQuantity as Quantity,iNum as Amount,iArrsId as DNRTDetailID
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
                                    isnull(b.cFree10,'') as cFree10,cDefine33 as LogIds
                                    FROM  RdRecord01 a 
                                    LEFT JOIN rdrecords01 b on a.ID=b.ID
                                    LEFT JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE
                                    LEFT JOIN VENDOR D ON A.CVENCODE=D.CVENCODE 
                                WHERE a.ID = '0'";
                        // Tables[0] receives the header columns and Tables[1] the detail columns,
                        // following the order of the two SELECT statements. The catch block and
                        // the failure rows depend on that order.
                        ds = DBHelper.SQlReturnDataSet(strmin, cmd);
                    }
                    foreach (var Bill in Bills2)
                    {
                        by = "";
                        string ids = "";
                        // When the isArrange setting is on, the check runs before any write for
                        // each bill, and a false answer aborts the whole point.
                        if (isArrange == "是")
                        {
                            if (!DBHelper.IsInventoryConsolidation(cmd, Bill.WorkPoint)) //是否正在做整理现存量
                            {
                                throw new Exception("U8正在整理现存量，请稍后再试");
                            }
                        }
                        // The database name is the part of WorkPoint after the first underscore,
                        // so "A_B_C" gives "B". A WorkPoint with no underscore throws
                        // IndexOutOfRangeException and rolls back the point.
                        string ERPDB = Bill.WorkPoint.Split('_')[1];

                        // The number of details is passed as text to GetAllCode, together with the
                        // third CRNALL part.
                        rowcount = (Bill.details).Count();
                        LANTAVIAUserInfo userinfo = new LANTAVIAUserInfo();
                        userinfo = DBHelper.GetPersonInfo(Bill.User, cmd);
                        // The '~' parts feed three lookups below. Part 0 gives Voucher, the
                        // receive/dispatch category. Part 1 gives VTID, used for the document
                        // number and the template. Part 2 is the warehouse argument of GetAllCode.
                        string[] accrdstyle = CRNALL.Split('~');
                        string cCode = accrdstyle[0];
                        string cRdCode = accrdstyle[1];
                        string WAREHOUSECODE = accrdstyle[2];

                        // VTID is passed both to GetAllRDCode, for the document number, and to
                        // GetDefaultTemplate, for VT_ID.
                        string VTID = DBHelper.GetCardNumber(cRdCode, cmd);
                        Dictionary<string, int> keyValuePairs = DBHelper.GetAllCode(ERPDB, WAREHOUSECODE, rowcount.ToString(), Bill.WorkPoint, cmd);
                        // GetAllCode must return both the "iFatherId" and "iChildId" keys. A
                        // missing key throws KeyNotFoundException inside the transaction.
                        UnionId = Convert.ToInt32(keyValuePairs["iFatherId"].ToString());
                        AutoId = Convert.ToInt32(keyValuePairs["iChildId"].ToString());

                        // Two variables differ only by case. Voucher goes into the header column
                        // cRdCode, and cRDCode, the number from GetAllRDCode built with the
                        // literal user "admin", goes into cCode.
                        string Voucher = DBHelper.GetRDCode(cCode, cmd);
                        string cRDCode = DBHelper.GetAllRDCode(VTID, Gettime.ToString(), "admin", Voucher, Bill.WorkPoint, cmd);
                        string VT_ID = DBHelper.GetDefaultTemplate(VTID, cmd);
                        // The time check runs after the code and ID lookups above. A bad MTime
                        // therefore still fails the point, but only after those calls have already
                        // run on the transaction.
                        if (Bill.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + Bill.MTime.ToString());
                        }

                        //验证代管仓
                        if (Bill.Enable)
                        {
                            // Finds a purchase order with the proxy-purchase business type linked
                            // to the arrival voucher whose code equals Bill.DNCode. Column 1 of
                            // the first row, the vendor code, becomes by.
                            strmin = @"SELECT a.POID,a.cVenCode  FROM PO_Pomain a
                                LEFT JOIN PU_ArrivalVouch b ON a.cPOID=b.cpocode WHERE a.cBusType='代管采购' and  b.cCode  =@DNCode ";
                            DataTable dt11 = QueryTable(cmd, strmin, CreateParameter("@DNCode", Bill.DNCode));
                            if (dt11 != null && dt11.Rows.Count > 0)
                            {
                                by = dt11.Rows[0][1].ToString();//招商仓
                                // The warehouse must appear in the proxy-warehouse list (bProxyWh
                                // = '1'). The C# comparison is exact and case-sensitive, and a
                                // count of zero rejects the bill.
                                CNT = 0;
                                strmin = @"SELECT cWhCode  FROM Warehouse WHERE bProxyWh ='1'   ";
                                dt11 = DBHelper.SQlReturnData(strmin, cmd);
                                if (dt11 != null && dt11.Rows.Count > 0)
                                {
                                    foreach (DataRow iteam in dt11.Rows)
                                    {
                                        if (Bill.WHCode == iteam["cWhCode"].ToString())
                                        {
                                            CNT = CNT + 1;

                                        }
                                    }
                                }
                                if (CNT == 0)
                                {
                                    throw new Exception("该仓库：" + Bill.WHCode + "不是代管仓，请重新输入！");
                                }
                            }
                            //验证资产仓
                            strmin = @"SELECT POID  FROM PO_Pomain a
                                LEFT JOIN PU_ArrivalVouch b ON a.cPOID=b.cpocode WHERE a.cBusType='固定资产' and  b.cCode  =@DNCode ";
                            // Same pattern for the fixed-asset business type: if such an order is
                            // linked through DNCode, the bill's warehouse must be one of those
                            // with bWhAsset = '1', or the bill is rejected.
                            dt11 = QueryTable(cmd, strmin, CreateParameter("@DNCode", Bill.DNCode));
                            if (dt11 != null && dt11.Rows.Count > 0)
                            {
                                int assetCount = 0;
                                strmin = @"SELECT cWhCode  FROM Warehouse WHERE bWhAsset ='1'   ";
                                dt11 = DBHelper.SQlReturnData(strmin, cmd);
                                if (dt11 != null && dt11.Rows.Count > 0)
                                {
                                    foreach (DataRow iteam in dt11.Rows)
                                    {
                                        if (Bill.WHCode == iteam["cWhCode"].ToString())
                                        {
                                            assetCount = assetCount + 1;
                                        }
                                    }
                                }
                                if (assetCount == 0)
                                {
                                    throw new Exception("该仓库：" + Bill.WHCode + "不是资产仓，请重新输入！");
                                }
                            }
                        }
                        // Receives the business type of the linked purchase order. It is written
                        // into the header's cBusType and decides the fixed-asset warehouse rule
                        // below.
                        string BUSTYPE = "";

                        #region 表头插入 
                        // Header source: the arrival voucher with code DNRTCode, left-joined to
                        // its purchase order. Only row 0 is read, for department, order ID,
                        // arrival ID and business type.
                        strmin = @"select b.POID,b.cPOID,a.cVenCode,a.cDepCode,a.cexch_name,a.iTaxRate,a.cMaker,a.cpocode,
                                b.nflat,a.cPersonCode,a.cptcode ,a.ID,a.cCode,a.cBusType
                                FROM  PU_ArrivalVouch a
                                LEFT JOIN PO_Pomain b ON b.cPOID=a.cpocode
                                WHERE a.cCode =@DNRTCode";//入库

                        // Overwritten at once by QueryTable, which sets its own command text and
                        // parameters.
                        cmd.CommandText = strmin;
                        DataTable dt1 = QueryTable(cmd, strmin, CreateParameter("@DNRTCode", Bill.DNRTCode));
                        // When no arrival voucher matches, the else branch throws. Its message
                        // names Bill.POCode, even though the lookup used DNRTCode.
                        if (dt1 != null && dt1.Rows.Count > 0)
                        {
                            string cType = "";
                            string cSource = "";
                            int bredvouch = 0;

                            // A fixed-asset order needs a warehouse whose bWhAsset bit reads
                            // "True", the text form of a true bit column. A warehouse code missing
                            // from Warehouse leaves dt2 empty, so Rows[0] throws and the point
                            // rolls back.
                            BUSTYPE = dt1.Rows[0]["cBusType"].ToString();
                            if (BUSTYPE.Equals("固定资产"))
                            {
                                string strsqlwh = "SELECT bWhAsset FROM Warehouse WHERE cWhCode=@WHCode";

                                cmd.CommandText = strsqlwh;
                                DataTable dt2 = QueryTable(cmd, strsqlwh, CreateParameter("@WHCode", Bill.WHCode));
                                log.Info(dt2.Rows[0]["bWhAsset"].ToString());
                                if (!dt2.Rows[0]["bWhAsset"].ToString().Equals("True"))
                                {
                                    throw new Exception("采购订单:" + dt1.Rows[0]["cPOID"].ToString() + ",业务类型:固定资产,只能入固定资产仓库!");
                                }
                                else
                                {
                                    WAREHOUSECODE = Bill.WHCode;
                                }

                            }
                            else
                            {
                                WAREHOUSECODE = Bill.WHCode;
                            }


                            // The source text, meaning purchase arrival voucher, and the arrival
                            // code cType are written into the header. cType also keys the
                            // account-age query below.
                            cSource = "采购到货单";
                            cType = dt1.Rows[0]["cCode"].ToString();
                            bredvouch = 1;

                            // The four account-age values default to empty strings and are
                            // inserted that way when no agreement row qualifies.
                            string cVenPUOMProtocol = string.Empty,iCreditPeriod = string.Empty,dCreditStart = string.Empty,dGatheringDate = string.Empty;
                            //选择账龄
                            strmin = @"
                        select  a.cCode,a.iLZYJ,a.iLZFS,iPLNum,dblZQNum,c.dDate,
                        (case when ilzfs=1 then dateadd(day,-day(getdate()),dateadd(month,1,getdate())) else DATEADD(day,isnull(iPLNum,0),c.dDate) end)
                         lz,DATEADD(day,isnull(dblZQNum,0),DATEADD(day,isnull(iPLNum,0),c.dDate)) dz 
                        from 
                        (select b.cVenPUOMProtocol,a.cvencode,a.dDate,a.cCode from PU_ArrivalVouch a
                        left join Vendor b on a.cvencode=b.cvencode
                        where  a.cCode=@cType
                        ) c 
                        left join AA_Agreement a on a.cCode=c.cVenPUOMProtocol

                        ";
                            // Per arrival, joins the vendor's protocol code to AA_Agreement. When
                            // ilzfs is 1, lz adds a month to today and subtracts today's day
                            // number: on the 10th this gives the last day of the current month.
                            // Otherwise lz is the arrival date plus iPLNum days. dz adds iPLNum
                            // and dblZQNum, so 5 and 30 give 35 days after the arrival date.
                            DataTable dtzl = QueryTable(cmd, strmin, CreateParameter("@cType", cType));
                            if (dtzl != null && dtzl.Rows.Count > 0)
                            {
                                // When several rows qualify, the last one wins. A row whose iLZYJ
                                // is "10" and iLZFS is "0" or "1" sets all four values. Otherwise
                                // a blank agreement code sets the protocol to blank. The single &
                                // and | evaluate both sides but give the same result as && and ||.
                                foreach (DataRow xx in dtzl.Rows)
                                {
                                    if (xx["iLZYJ"].ToString() == "10" & (xx["iLZFS"].ToString() == "0" | xx["iLZFS"].ToString() == "1"))
                                    {
                                        cVenPUOMProtocol = xx["cCode"].ToString();
                                        iCreditPeriod = xx["dblZQNum"].ToString();
                                        dCreditStart = xx["lz"].ToString();
                                        dGatheringDate = xx["dz"].ToString();
                                    }
                                    else if (xx["cCode"].ToString() == "")
                                    {
                                        cVenPUOMProtocol = xx["cCode"].ToString();
                                    }
                                }
                            }

                            // INSERT...SELECT copies memo, person, order code, custom fields, tax
                            // rate, exchange rate and currency from the arrival and its order.
                            // Style 23 keeps only the yyyy-mm-dd part of @GETDATE for dDate and
                            // dVeriDate. cHandler is filled with the user's name here, and Approve
                            // refuses a header whose cHandler is already set.
                            strmin = @"
                                INSERT INTO dbo.RdRecord01
                                (ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cMemo,
                                cWhCode ,dDate ,cCode ,cRdCode ,cDepCode ,
                                cPersonCode ,cVenCode ,cOrderCode ,cARVCode,
                                cHandler ,bTransFlag ,cMaker,cDefine1,cDefine2,
                                dVeriDate ,bpufirst ,biafirst , dARVDate ,VT_ID ,
                                bIsSTQc ,ipurorderid ,iTaxRate ,iExchRate ,cExch_Name ,
                                bOMFirst ,bFromPreYear ,bIsComplement ,iDiscountTaxType ,ireturncount ,
                                iverifystate ,iswfcontrolled ,cModifyPerson ,dnmaketime ,dnverifytime ,
                                bredvouch ,bCredit ,iPrintCount,ipurarriveid,cPTCode,cVenPUOMProtocol,iCreditPeriod,dCreditStart,dGatheringDate)

                                SELECT 
                                @ID,1,'01',@cBusType,@cSource,a.cMemo,
                                @cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,@cDepCode,
                                a.cPersonCode,@cVenCode,b.cPOID,@cARVCode,
                                @cHandler,0,@cMaker,b.cDefine1,b.cDefine2,
                                CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@dARVDate,@VT_ID,
                                0,@ipurorderid,a.iTaxRate,b.nflat,a.cexch_name,
                                0,0,0,0,0,
                                0,0,'',@GETDATE,@GETDATE,
                                @bredvouch,0,0,@ipurarriveid,b.cPTCode,@cVenPUOMProtocol,@iCreditPeriod,@dCreditStart,@dGatheringDate
                                FROM  PU_ArrivalVouch a
                                LEFT JOIN PO_Pomain b ON b.cPOID=a.cpocode
                                WHERE a.cCode =@DNRTCode";//入库


                            // Clears whatever the last query left, then binds every header
                            // parameter. @GETDATE is bound separately below, depending on the time
                            // settings.
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@ID", UnionId));
                            cmd.Parameters.Add(new SqlParameter("@cSource", cSource)); //来源
                            cmd.Parameters.Add(new SqlParameter("@cWhCode", Bill.WHCode)); //仓库
                            cmd.Parameters.Add(new SqlParameter("@cCode", cRDCode)); //单据号
                            cmd.Parameters.Add(new SqlParameter("@cVenCode", Bill.VenCode)); //供应商
                            cmd.Parameters.Add(new SqlParameter("@cDepCode", dt1.Rows[0]["cDepCode"].ToString()));//部门
                            cmd.Parameters.Add(new SqlParameter("@cARVCode", cType)); //到货单号
                            cmd.Parameters.Add(new SqlParameter("@cMaker", userinfo.UserName));//制单人
                            // Convert.ToDateTime on a DateTime returns the same value, so the
                            // bill's MTime becomes the arrival date as is.
                            cmd.Parameters.Add(new SqlParameter("@dARVDate", Convert.ToDateTime(Bill.MTime))); //到货日期
                            cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));//模板号   
                            cmd.Parameters.Add(new SqlParameter("@ipurorderid", dt1.Rows[0]["POID"].ToString()));//订单主键
                            cmd.Parameters.Add(new SqlParameter("@bredvouch", bredvouch));//是否记账    
                            cmd.Parameters.Add(new SqlParameter("@ipurarriveid", dt1.Rows[0]["ID"].ToString()));//到货单主键
                            cmd.Parameters.Add(new SqlParameter("@cHandler", userinfo.UserName));//审核人
                            cmd.Parameters.Add(new SqlParameter("@cRdCode", Voucher));//收发类别
                            cmd.Parameters.Add(new SqlParameter("@cVenPUOMProtocol", cVenPUOMProtocol));//账龄协议编码
                            cmd.Parameters.Add(new SqlParameter("@iCreditPeriod", iCreditPeriod));//账龄协议账期
                            cmd.Parameters.Add(new SqlParameter("@dCreditStart", dCreditStart));//账龄协议起始日期
                            cmd.Parameters.Add(new SqlParameter("@dGatheringDate", dGatheringDate));//账龄协议到账日
                            cmd.Parameters.Add(new SqlParameter("@cBusType", BUSTYPE));//业务类型
                            cmd.Parameters.Add(new SqlParameter("@DNRTCode", Bill.DNRTCode));//到货单号

                            // With IsTimeREP "1", TimeREP is parsed on each use. Text that cannot
                            // be parsed throws FormatException and rolls back the point.
                            if (IsTimeREP == "1")
                            {
                                // TimeREP in the current month and already past: AddDays(1 - Day)
                                // moves back to the 1st (the 10th minus 9 days), and AddMonths(1)
                                // then gives the 1st of next month. That value is bound as a
                                // DateTime. If TimeREP is still ahead in this month, the current
                                // time is used.
                                if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", (Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1))));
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

                            // Sets the insert text again, because the QueryTable calls above
                            // replaced it. A result of zero affected rows is turned into an error.
                            cmd.CommandText = strmin;
                            try
                            {
                                if (cmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成红字采购入库单表头失败，受影响行数<=0；");
                                    throw new Exception("生成红字采购入库单表头失败，受影响行数<=0；");
                                }

                            }
                            catch (Exception ex)
                            {
                                // The wrapped message carries the SQL text. The outer catch then
                                // rolls back the point, and that message becomes the Message of
                                // this point's failure rows.
                                log.Error("生成红字采购入库单表头失败！异常：" + ex.Message + "；SQL：\r\n" + strmin, ex);
                                throw new Exception("生成红字采购入库单表头失败！异常：" + ex.Message + "；SQL：\r\n" + strmin, ex);
                            }
                            #endregion

                            #region 表体插入
                            // Lines are inserted in detail order. Each one uses the current
                            // AutoId, which is lowered only after a line has been written.
                            foreach (var item in (Bill.details))
                            {
                                // The ten free-item values go to DBHelper.ISCFREE before anything
                                // else for the line. An exception from that call stops the point
                                // before this line is inserted.
                                DBHelper.ISCFREE(item.cFree1, item.cFree2, item.cFree3, item.cFree4, item.cFree5,
                                    item.cFree6, item.cFree7, item.cFree8, item.cFree9, item.cFree10, cmd);

                                // Line source: the arrival line whose Autoid equals DNRTDetailID,
                                // joined to its purchase order detail through iPOsID. Prices come
                                // from the order detail, and warehouse, batch and free items from
                                // the arrival line.
                                strmin = @"SELECT c.id,c.cInvCode,c.iUnitPrice ,c.iMoney AS 原币无税金额 ,c.ivouchrowno,b.cWhCode,b.iQuantity,b.iNum,b.cFree1,b.cFree2,b.cFree3,b.cFree4,
                                    b.cFree5,b.cFree6,b.cFree7,b.cFree8,b.cFree9,b.cFree10,
                                    c.iTax AS 原币税额 ,c.iSum AS 原币价税合计 ,c.iNatUnitPrice ,b.cBatch,
                                    c.iNatMoney AS 本币无税金额 ,c.iNatTax AS 本币税额 ,c.iNatSum AS 本币价税合计 ,
                                    c.iTaxPrice ,c.freceivedqty AS 合格品入库数量  ,c.iPerTaxRate,b.Autoid,a.cCode,a.dDate
									 FROM  dbo.PU_ArrivalVouch a 
									LEFT JOIN dbo.PU_ArrivalVouchs b ON a.ID=b.ID
                                    LEFT JOIN  dbo.PO_Podetails  c ON  b.iPOsID=c.ID 
                                    left JOIN dbo.PO_Pomain d ON c.POID=d.POID 
                                    where  b.AutoID=@DNRTDetailID  ";

                                cmd.CommandText = strmin;
                                // When no arrival line matches, the whole block is skipped without
                                // error. Nothing is inserted, AutoId is not lowered and ids keeps
                                // its previous value.
                                DataTable dt2 = QueryTable(cmd, strmin, CreateParameter("@DNRTDetailID", item.DNRTDetailID));
                                decimal iUnitCost = 0;
                                decimal fACost = 0;
                                decimal iOriCost = 0;

                                string cPOID = "";
                                string cbarvcode = "";
                                string dbarvdate = "";
                                if (dt2 != null && dt2.Rows.Count > 0)
                                {
                                    // Batch rule: a batch-managed item must come with a non-empty
                                    // BatchCode, and an item without batch management must come
                                    // with an empty one. Either mismatch rejects the point.
                                    if (DBHelper.bInvBatch(item.InvCode, cmd) == true)
                                    {
                                        if (item.BatchCode == "")
                                        {
                                            log.Error("该物料：" + item.InvCode + "已启用批次，请重新填写！");
                                            throw new Exception("该物料：" + item.InvCode + "已启用批次，请重新填写！");
                                        }
                                    }
                                    else
                                    {
                                        if (item.BatchCode != "")
                                        {
                                            log.Error("该物料：" + item.InvCode + "未启用批次，请重新填写！");
                                            throw new Exception("该物料：" + item.InvCode + "未启用批次，请重新填写！");
                                        }
                                    }



                                    // Each price is parsed only when its column is non-blank, so a
                                    // NULL price stays 0. decimal.Parse uses the current culture.
                                    if (!string.IsNullOrEmpty(dt2.Rows[0]["iUnitPrice"].ToString()))
                                    {
                                        iUnitCost = decimal.Parse(dt2.Rows[0]["iUnitPrice"].ToString());
                                    }
                                    if (!string.IsNullOrEmpty(dt2.Rows[0]["iNatUnitPrice"].ToString()))
                                    {
                                        fACost = decimal.Parse(dt2.Rows[0]["iNatUnitPrice"].ToString());
                                    }
                                    if (!string.IsNullOrEmpty(dt2.Rows[0]["iTaxPrice"].ToString()))
                                    {
                                        iOriCost = decimal.Parse(dt2.Rows[0]["iTaxPrice"].ToString());
                                    }
                                    if (!string.IsNullOrEmpty(dt2.Rows[0]["iPerTaxRate"].ToString()))
                                    {
                                        iPerTaxRate = Convert.ToDecimal(dt2.Rows[0]["iPerTaxRate"]);
                                    }
                                    // cPOID receives the arrival line Autoid, not an order ID. It
                                    // is bound as @iArrsId, linking the new line back to its
                                    // arrival line.
                                    if (!string.IsNullOrEmpty(dt2.Rows[0]["Autoid"].ToString()))
                                    {
                                        cPOID = dt2.Rows[0]["Autoid"].ToString();
                                    }
                                    if (!string.IsNullOrEmpty(dt2.Rows[0]["cCode"].ToString()))
                                    {
                                        cbarvcode = dt2.Rows[0]["cCode"].ToString();
                                    }
                                    // The arrival date is kept as text and converted back for
                                    // @dbarvdate. A blank date makes Convert.ToDateTime("") throw
                                    // FormatException there.
                                    if (!string.IsNullOrEmpty(dt2.Rows[0]["dDate"].ToString()))
                                    {
                                        dbarvdate = dt2.Rows[0]["dDate"].ToString();
                                    }


                                    // When the arrival line has a warehouse, a first stock call
                                    // runs with the arrival line's item, warehouse, batch and free
                                    // items. It passes zero for the first two quantities and the
                                    // detail Quantity and Amount further along, with the order
                                    // detail ID and arrival Autoid last. A blank ID makes
                                    // Convert.ToInt32 throw.
                                    if (dt2.Rows[0]["cWhCode"].ToString() != "")
                                    {
                                        rVouchKey.cBustypeUN = "普通采购";
                                        rVouchKey.cVouchTypeUN = "01";
                                        rVouchKey.TableName = "IA_ST_UnAccountVouch01";
                                        DBHelper.UpdateCurrentStockCCGC(cmd, dt2.Rows[0]["cInvCode"].ToString(), dt2.Rows[0]["cWhCode"].ToString(), dt2.Rows[0]["cBatch"].ToString(),
                                                                                Decimal.Zero, Decimal.Zero, dt2.Rows[0]["cFree1"].ToString(), dt2.Rows[0]["cFree2"].ToString(), dt2.Rows[0]["cFree3"].ToString(), dt2.Rows[0]["cFree4"].ToString(),
                                                                                dt2.Rows[0]["cFree5"].ToString(), dt2.Rows[0]["cFree6"].ToString(), dt2.Rows[0]["cFree7"].ToString(), dt2.Rows[0]["cFree8"].ToString(), dt2.Rows[0]["cFree9"].ToString(), dt2.Rows[0]["cFree10"].ToString(),
                                                                                "", rVouchKey, "", "", "", "", Decimal.Zero, Decimal.Zero, 1 * item.Quantity, 1 * item.Amount,
                                                                                Decimal.Zero, Decimal.Zero, Decimal.Zero, Decimal.Zero, Convert.ToInt32(dt2.Rows[0]["id"].ToString()), Convert.ToInt32(dt2.Rows[0]["Autoid"].ToString()));
                                    }
                                    //入口物理框架
                                    if (IsADC == "1")
                                    {
                                        // This variant adds the vendor code and name through an
                                        // inner join on Vendor. The warehouse join on @WHCode
                                        // supplies bInCost as bCosting. The same batch then runs
                                        // LANTAVIAProcedureUpdatePricePOToRdRecord01 with the
                                        // header ID, once for every line inserted.
                                        strmin = @"INSERT INTO dbo.rdrecords01
                                                        ( 
                                                        AutoID ,ID ,cInvCode ,iNum ,iQuantity ,cItemCode,cBVencode,cBatchProperty6,
                                                        iUnitCost ,iPrice ,iAPrice ,cBatch ,iFlag ,cbMemo,
                                                        dSDate ,iSQuantity ,iSNum ,iMoney ,iPOsID ,
                                                        fACost ,iNQuantity ,chVencode ,iOriTaxCost ,iOriCost ,
                                                        iOriMoney ,iOriTaxPrice ,ioriSum ,iTaxRate ,iTaxPrice ,
                                                        iSum ,bTaxCost ,cPOID ,iMatSettleState ,iBillSettleCount ,
                                                        bLPUseFree ,iOriTrackID ,cbaccounter ,dbKeepDate ,bCosting ,
                                                        iSumBillQuantity ,bVMIUsed ,iExpiratDateCalcu ,isotype ,irowno,
                                                        iArrsId,cbarvcode,dbarvdate,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,cDefine33
                                                        )
                                                        select 
                                                        @AutoID,@ID1,@cInvCode,@iNum,@iQuantity,@cItemCode,C.cVenCode,v.cVenName,
                                                        @iUnitCost,@iPrice,@iAPrice,@cBatch,0,a.cbMemo,
                                                        null,0,0,0,b.ID,
                                                        @fACost,@iNQuantity,c.cVenCode,@iOriTaxCost,@iOriCost,
                                                        @iOriMoney,@iOriTaxPrice,@ioriSum,@iTaxRate,@iTaxPrice,
                                                        @iSum,1,c.cPOID,0,0,
                                                        0,0,null,null,d.bInCost,
                                                        null,0,0,0,@irowno,
                                                        @iArrsId,@cbarvcode,@dbarvdate,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10,@cDefine33
                                             FROM dbo.PU_ArrivalVouchs a
											left JOIN dbo.PO_Podetails b ON a.iPOsID = b.ID
                                            left JOIN dbo.PO_Pomain c ON b.POID = c.POID
INNER JOIN dbo.Vendor v ON C.cVenCode = v.cVenCode
                                            left JOIN dbo.Warehouse d ON d.cWhCode =@WHCode
                                            WHERE a.Autoid = @DetailID    
EXEC LANTAVIAProcedureUpdatePricePOToRdRecord01 @ID= @ID1 ";//入库
                                    }
                                    else
                                    {
                                        // This variant has the same columns without the two vendor
                                        // fields. Its joins are all left joins, so a line is
                                        // inserted even when the order or warehouse rows are
                                        // missing, with NULLs in their columns.
                                        strmin = @"INSERT INTO dbo.rdrecords01
                                                        ( 
                                                        AutoID ,ID ,cInvCode ,iNum ,iQuantity ,cItemCode,
                                                        iUnitCost ,iPrice ,iAPrice ,cBatch ,iFlag ,cbMemo,
                                                        dSDate ,iSQuantity ,iSNum ,iMoney ,iPOsID ,
                                                        fACost ,iNQuantity ,chVencode ,iOriTaxCost ,iOriCost ,
                                                        iOriMoney ,iOriTaxPrice ,ioriSum ,iTaxRate ,iTaxPrice ,
                                                        iSum ,bTaxCost ,cPOID ,iMatSettleState ,iBillSettleCount ,
                                                        bLPUseFree ,iOriTrackID ,cbaccounter ,dbKeepDate ,bCosting ,
                                                        iSumBillQuantity ,bVMIUsed ,iExpiratDateCalcu ,isotype ,irowno,
                                                        iArrsId,cbarvcode,dbarvdate,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,cDefine33
                                                        )
                                                        select 
                                                        @AutoID,@ID1,@cInvCode,@iNum,@iQuantity,@cItemCode,
                                                        @iUnitCost,@iPrice,@iAPrice,@cBatch,0,a.cbMemo,
                                                        null,0,0,0,b.ID,
                                                        @fACost,@iNQuantity,c.cVenCode,@iOriTaxCost,@iOriCost,
                                                        @iOriMoney,@iOriTaxPrice,@ioriSum,@iTaxRate,@iTaxPrice,
                                                        @iSum,1,c.cPOID,0,0,
                                                        0,0,null,null,d.bInCost,
                                                        null,0,0,0,@irowno,
                                                        @iArrsId,@cbarvcode,@dbarvdate,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10,@cDefine33
                                             FROM dbo.PU_ArrivalVouchs a
											left JOIN dbo.PO_Podetails b ON a.iPOsID = b.ID
                                            left JOIN dbo.PO_Pomain c ON b.POID = c.POID
                                            left JOIN dbo.Warehouse d ON d.cWhCode =@WHCode
                                            WHERE a.Autoid = @DetailID    
EXEC LANTAVIAProcedureUpdatePricePOToRdRecord01 @ID= @ID1 ";//入库
                                    }
                                    // Quantities are negated here, so a positive input quantity of
                                    // 3 is stored as iQuantity -3 and iNQuantity -3. The money
                                    // columns below stay positive.
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@WHCode", Bill.WHCode));
                                    cmd.Parameters.Add(new SqlParameter("@DetailID", item.DNRTDetailID));
                                    cmd.Parameters.Add(new SqlParameter("@AutoID", AutoId));
                                    cmd.Parameters.Add(new SqlParameter("@ID1", UnionId));
                                    cmd.Parameters.Add(new SqlParameter("@cInvCode", item.InvCode));
                                    cmd.Parameters.Add(new SqlParameter("@iQuantity", -item.Quantity));
                                    // A zero Amount stores NULL. Otherwise the amount is rounded
                                    // to two places by the "0.00" format and negated, so 2.456
                                    // becomes -2.46.
                                    if (item.Amount == Decimal.Zero)
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value)); //辅计量
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@iNum", -Convert.ToDecimal(item.Amount.ToString("0.00")))); //辅计量
                                    }
                                    cmd.Parameters.Add(new SqlParameter("@iUnitCost", iUnitCost)); //无税单价
                                    // Net total is Quantity × iUnitCost rounded to 2 places, with
                                    // banker's rounding by default. For quantity 2 at unit cost 10
                                    // the net total is 20. The same net total is also bound for
                                    // @iAPrice and @iOriMoney.
                                    cmd.Parameters.Add(new SqlParameter("@iPrice", Math.Round(item.Quantity * iUnitCost, 2))); //无税合计
                                    cmd.Parameters.Add(new SqlParameter("@iAPrice", Math.Round(item.Quantity * iUnitCost, 2))); //含税合计
                                    cmd.Parameters.Add(new SqlParameter("@cBatch", item.BatchCode));
                                    cmd.Parameters.Add(new SqlParameter("@cItemCode", item.ProjectCode)); //项目编码
                                    cmd.Parameters.Add(new SqlParameter("@fACost", fACost)); //含税单价
                                    cmd.Parameters.Add(new SqlParameter("@iNQuantity", -item.Quantity)); //数量
                                    cmd.Parameters.Add(new SqlParameter("@iOriTaxCost", iUnitCost)); //无税单价 
                                    cmd.Parameters.Add(new SqlParameter("@iOriCost", iOriCost)); //含税单价
                                    cmd.Parameters.Add(new SqlParameter("@iOriMoney", Math.Round(item.Quantity * iUnitCost, 2))); //无税合计 
                                    // Tax is the rounded gross minus the rounded net. For quantity
                                    // 2 with iOriCost 11.3 and iUnitCost 10, gross is 22.6, net is
                                    // 20 and tax is 2.6. @iTaxPrice gets the same value, and
                                    // @ioriSum and @iSum get the gross.
                                    cmd.Parameters.Add(new SqlParameter("@iOriTaxPrice", Math.Round(Math.Round(iOriCost * item.Quantity, 2) - Math.Round(item.Quantity * iUnitCost, 2), 2))); //税额
                                    cmd.Parameters.Add(new SqlParameter("@ioriSum", Math.Round(iOriCost * item.Quantity, 2))); //含税合计
                                    cmd.Parameters.Add(new SqlParameter("@iTaxRate", iPerTaxRate));//税率
                                    cmd.Parameters.Add(new SqlParameter("@iTaxPrice", Math.Round(Math.Round(iOriCost * item.Quantity, 2) - Math.Round(item.Quantity * iUnitCost, 2), 2)));
                                    cmd.Parameters.Add(new SqlParameter("@iSum", Math.Round(iOriCost * item.Quantity, 2)));
                                    cmd.Parameters.Add(new SqlParameter("@irowno", item.Sequence));
                                    // Links the new line to its arrival line through the arrival
                                    // Autoid read above.
                                    cmd.Parameters.Add(new SqlParameter("@iArrsId", cPOID));//入库单子表ID
                                    // Stores the detail's LogIds in cDefine33, which the result
                                    // query returns as LogIds.
                                    cmd.Parameters.Add(new SqlParameter("@cDefine33", item.LogIds));//U8物理框架 ADC请根据合同对应字段类型添加，此处是nvchar，其他类型看实际字段
                                    cmd.Parameters.Add(new SqlParameter("@cbarvcode", cbarvcode));//到货单号
                                    cmd.Parameters.Add(new SqlParameter("@dbarvdate", Convert.ToDateTime(dbarvdate)));//到货日期
                                    // An empty free item is stored as NULL, and any other value is
                                    // stored as given. Convert.DBNull is the same value as
                                    // DBNull.Value.
                                    if (item.cFree1 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", Convert.DBNull)); //自定义项1
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", item.cFree1)); //自定义项1
                                    }
                                    if (item.cFree2 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", Convert.DBNull)); //自定义项2
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", item.cFree2)); //自定义项2
                                    }
                                    if (item.cFree3 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", Convert.DBNull)); //自定义项3
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", item.cFree3)); //自定义项3
                                    }
                                    if (item.cFree4 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", Convert.DBNull)); //自定义项4
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", item.cFree4)); //自定义项4
                                    }
                                    if (item.cFree5 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", Convert.DBNull)); //自定义项5
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", item.cFree5)); //自定义项5
                                    }
                                    if (item.cFree6 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", Convert.DBNull)); //自定义项6
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", item.cFree6)); //自定义项6
                                    }
                                    if (item.cFree7 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", Convert.DBNull)); //自定义项7
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", item.cFree7)); //自定义项7
                                    }
                                    if (item.cFree8 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", Convert.DBNull)); //自定义项8
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", item.cFree8)); //自定义项8
                                    }
                                    if (item.cFree9 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", Convert.DBNull)); //自定义项9
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", item.cFree9)); //自定义项9
                                    }
                                    if (item.cFree10 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", Convert.DBNull)); //自定义项10
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", item.cFree10)); //自定义项10
                                    }
                                    cmd.CommandText = strmin;

                                    try
                                    {
                                        // Zero affected rows, for example when the inner join on
                                        // Vendor finds nothing, is raised as an error. The outer
                                        // catch then rolls back the point.
                                        if (cmd.ExecuteNonQuery() <= 0)
                                        {
                                            log.Error("生成采购入库单表体失败，受影响行数<=0；");
                                            throw new Exception("生成采购入库单表体失败，受影响行数<=0；");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Error("生成采购入库单表体失败！异常：" + ex.Message + "；SQL：\r\n" + strmin, ex);
                                        throw new Exception("生成采购入库单表体失败！异常：" + ex.Message + "；SQL：\r\n" + strmin, ex);
                                    }



                                    //回写采购到货单 
                                    strmin = @"UPDATE PU_ArrivalVouchs SET fValidInQuan=ISNULL(fValidInQuan,0)+@iQty,fValidInNum=ISNULL(fValidInNum,0)+@iQty WHERE Autoid=@Autoid";
                                    //入库数量  入库辅计量 RdRecords
                                    cmd.CommandText = strmin;
                                    // Writes the return back onto the arrival line: fValidInQuan
                                    // and fValidInNum both change by -Quantity, so a return of 3
                                    // lowers each by 3. ISNULL treats an empty value as 0.
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@iQty", -item.Quantity));
                                    cmd.Parameters.Add(new SqlParameter("@Autoid", item.DNRTDetailID));

                                    //累计到货数量和累计到货金额在审核前后都会执行  上面红字仓库登账是添加的  进行回写。
                                    try
                                    {
                                        log.Info("PU_Autoid:" + item.DNRTDetailID);
                                        // The original error goes only to the log. The caller, and
                                        // the failure rows, receive the generic message thrown
                                        // below.
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Error("回写采购到货单子表合格品入库数量失败：采购订单:" + dt1.Rows[0]["cPOID"].ToString() + ",行号:" + item.Sequence + ";异常：" + ex.Message);
                                        throw new Exception("程序异常，请联系开发人员！");
                                    }

                                    //累计到货数量和累计到货金额在审核前后都会执行
                                    strmin = @"
                                    Update a set 
	                                    iReceivedMoney=isnull(iReceivedMoney,0)+@iMoney 
	                                    ,freceivedqty=isnull(freceivedqty ,0)+ @iQty
                                    FROM  dbo.PO_Podetails  a   where a.ID=(select iPOsID from PU_ArrivalVouchs where Autoid= @ID)";
                                    // The order detail is found through the arrival line's iPOsID.
                                    // freceivedqty drops by Quantity, and iReceivedMoney drops by
                                    // Quantity × iUnitCost without rounding, so 3 × 10.005
                                    // subtracts 30.015.
                                    cmd.CommandText = strmin;
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@iQty", -item.Quantity));
                                    cmd.Parameters.Add(new SqlParameter("@iMoney", -(item.Quantity * iUnitCost)));
                                    cmd.Parameters.Add(new SqlParameter("@ID", item.DNRTDetailID));

                                    //累计到货数量和累计到货金额在审核前后都会执行  上面红字仓库登账是添加的  进行回写。
                                    try
                                    {
                                        log.Info("iPOsID:" + item.DNRTDetailID);
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Error("回写采购订单累计到货数量和累计到货金额失败：采购订单表体行号：" + item.Sequence + ";异常：" + ex.Message);
                                        throw new Exception("程序异常，请联系开发人员！");
                                    }



                                    //辅计量处理
                                    strmin = @"select isnull(freceivedqty,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from PO_Podetails a
                        LEFT JOIN (select sum(iNum) NiNum,iPOsID from rdrecords01 GROUP BY iPOsID) b on a.ID=b.iPOsID
                        where  a.ID=@DNRTDetailID";
                                    // For the order detail whose ID equals the passed
                                    // DNRTDetailID, reads received and ordered quantity. SiNum is
                                    // the order's iNum minus the iNum summed over every
                                    // rdrecords01 line pointing at that detail, including the line
                                    // just inserted.
                                    DataTable dt8 = QueryTable(cmd, strmin, CreateParameter("@DNRTDetailID", item.DNRTDetailID));

                                    if (dt8 != null && dt8.Rows.Count > 0)
                                    {
                                        foreach (DataRow item2 in dt8.Rows)
                                        {
                                            // Only when received quantity equals the ordered
                                            // quantity, and both the order's iNum and the
                                            // remainder are non-zero, is the remainder added. For
                                            // example, an order iNum of 10 against a summed 9.99
                                            // adds 0.01.
                                            if (Convert.ToDecimal(item2["fOutQuantity"].ToString()) == Convert.ToDecimal(item2["iQuantity"].ToString()))
                                            {
                                                if (Convert.ToDecimal(item2["iNum"].ToString()) != Decimal.Zero && Convert.ToDecimal(item2["SiNum"].ToString()) != Decimal.Zero)
                                                {
                                                    {
                                                        // AutoId still identifies the line just inserted,
                                                        // because it is lowered only at the end of the
                                                        // block. The remainder text is placed straight into
                                                        // the SQL.
                                                        strmin = "Update rdrecords01 set iNum=isnull(iNum,0)+(" + item2["SiNum"].ToString() + ") where autoid='" + AutoId.ToString() + "' ";

                                                        // The caller's detail object is changed: Amount
                                                        // gains the remainder, and the stock update below
                                                        // passes the adjusted value when iscurrinum is "1".
                                                        item.Amount = Convert.ToDecimal(item.Amount.ToString("0.00")) + Convert.ToDecimal(item2["SiNum"].ToString());


                                                        DBHelper.CmdExecuteNonQuery(strmin, cmd, "辅计量余数处理失败！");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Raises an error when the order detail's received quantity
                                    // now exceeds its ordered quantity. Severity 16 surfaces as a
                                    // SqlException from ExecuteNonQuery, so the outer catch rolls
                                    // back the point.
                                    strmin = @"IF EXISTS(SELECT ID FROM dbo.PO_Podetails WHERE isnull(freceivedqty,0)>iQuantity AND ID=@DetailID)
                            BEGIN
	                            DECLARE @MSG NVARCHAR(100)
	                            SELECT @MSG='ERP入库数量不能大于订单数量！ID：'+CAST(ID AS NVARCHAR(100)) FROM dbo.PO_Podetails WHERE isnull(freceivedqty,0)>iQuantity AND ID=@DetailID
 	                            RAISERROR(@MSG,16,1)
                            END";
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@DetailID", item.DNRTDetailID));
                                    cmd.CommandText = strmin;
                                    cmd.ExecuteNonQuery();

                                    // Raises an error when the arrival line's fValidInQuan, after
                                    // the subtraction above, is below the line's iQuantity. As
                                    // with the check above, this rolls back the whole point.
                                    strmin = @"IF EXISTS(SELECT ID FROM dbo.PU_ArrivalVouchs WHERE isnull(fValidInQuan,0)<iQuantity AND Autoid=@DetailID)
                            BEGIN
	                            DECLARE @MSG NVARCHAR(100)
	                            SELECT @MSG='ERP退库数量不能小于到货单剩余入库数量！ID：'+CAST(Autoid AS NVARCHAR(100)) FROM dbo.PU_ArrivalVouchs WHERE isnull(fValidInQuan,0)<iQuantity AND Autoid=@DetailID
 	                            RAISERROR(@MSG,16,1)
                            END";
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@DetailID", item.DNRTDetailID));
                                    cmd.CommandText = strmin;
                                    cmd.ExecuteNonQuery();

                                    // When UpdateStock is set, stock for the bill's warehouse,
                                    // batch and free items changes by -Quantity. The auxiliary
                                    // amount is -Amount only when iscurrinum is "1". by, the
                                    // header ID and the current line ID are passed along.
                                    if (Bill.UpdateStock)
                                    {
                                        rVouchKey.cBustypeUN = "普通采购";
                                        rVouchKey.cVouchTypeUN = "01";
                                        rVouchKey.TableName = "IA_ST_UnAccountVouch01";
                                        DBHelper.UpdateCurrentStockCCGC(cmd, item.InvCode, Bill.WHCode, item.BatchCode,-item.Quantity,
                                        (iscurrinum == "1") ? -item.Amount : Decimal.Zero,
                                           item.cFree1, item.cFree2, item.cFree3,
                                        item.cFree4, item.cFree5, item.cFree6,
                                        item.cFree7, item.cFree8, item.cFree9,
                                        item.cFree10, by, rVouchKey, "", "", "",
                                        "", Decimal.Zero, Decimal.Zero, Decimal.Zero,
                                        Decimal.Zero, Decimal.Zero, Decimal.Zero, Decimal.Zero,
                                        Decimal.Zero, UnionId, AutoId);
                                    }




                                    // Assigned rather than appended: every line of the bill shares
                                    // UnionId, so one quoted ID is enough. It is reset per bill,
                                    // so a bill with no inserted line leaves ids empty.
                                    ids = "'" + UnionId.ToString() + "',";
                                    // Lines get descending IDs. If iChildId is 500, the first line
                                    // is 500, the next 499, then 498.
                                    AutoId = AutoId - 1;


                                }
                            }
                            //生成返回值
                            //表头
                            strmin = @"    select top 1 a.ID as ID,a.ID as IDs,a.cCode as RCVNEGCode,a.cVenCode,D.cVenName,
                                a.cWhCode WHCode,c.cWhName WHName,cARVCode as DNRTCode,cMaker as CreateUser,
                                dnmaketime as CreateDateTime,cHandler as Checker,dVeriDate as CheckDateTime,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                            FROM  RdRecord01 a 
                            LEFT JOIN Warehouse  C ON A.cWhCode=C.cWhCode
                            LEFT JOIN VENDOR D ON A.CVENCODE=D.CVENCODE WHERE 1=1  and a.ID in ({0})  

                      select  DISTINCT a.ID as IDs, AutoID as DetailID,irowno as Sequence,
                            cInvCode as InvCode,iQuantity as Quantity,iNum as Amount,iArrsId as DNRTDetailID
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
isnull(b.cFree10,'') as cFree10,cDefine33 as LogIds
                            FROM  RdRecord01 a 
                            LEFT JOIN rdrecords01 b on a.ID=b.ID
                            LEFT JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE
                            LEFT JOIN VENDOR D ON A.CVENCODE=D.CVENCODE WHERE 1=1 and a.ID in ({0}) ";
                            // The same ID fills {0} in both SELECT statements, and TrimEnd drops
                            // the trailing comma, turning "'123'," into "'123'". The header query
                            // takes TOP 1, and the detail query uses DISTINCT because of its
                            // joins.
                            strmin = string.Format(strmin, ids.TrimEnd(','));
                            // Merge appends the bill's header and detail rows to the result tables
                            // that were prepared for the first point.
                            if (ds != null)
                            {
                                ds.Merge(DBHelper.SQlReturnDataSet(strmin, cmd));
                            }
                            else
                            {
                                ds = DBHelper.SQlReturnDataSet(strmin, cmd);
                            }


                            // Leaves the shared command as plain text with no parameters before
                            // the next bill.
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }
                        else
                        {
                            // Reached when no arrival voucher matches DNRTCode. The message names
                            // the POCode field.
                            throw new Exception("对应采购订单不存在！采购订单号：" + Bill.POCode);
                        }
                        #endregion
                    }
                    // Commits only after every bill of the point has succeeded, so a point is
                    // written entirely or not at all.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back the point. If the schema load itself failed, ds is still null and
                    // the error is rethrown. Otherwise the point's partial result rows are removed
                    // and replaced with failure rows, and processing moves on to the next point.
                    cmd.Transaction.Rollback();
                    log.Error(ex.Message);
                    if (ds == null)
                    {
                        throw new Exception(ex.Message);
                    }
                    else
                    {
                        while (ds.Tables[0].Rows.Count > headCount) ds.Tables[0].Rows.RemoveAt(headCount);
                        while (ds.Tables[1].Rows.Count > detailCount) ds.Tables[1].Rows.RemoveAt(detailCount);
                        // One failure header per bill of the point, including bills that had
                        // succeeded before the error, since their inserts were rolled back too.
                        // Each header has IsSuccess false and the error message. Each detail gets
                        // a row with LogIds, DNRTDetailID and Sequence, linked by the same fake
                        // IDs value.
                        Bills2.ForEach(a =>
                        {
                            // Post-decrement: the bill gets the current value and the counter
                            // drops by one for the next failed bill.
                            int id = icount--;
                            var dr = ds.Tables[0].NewRow();
                            dr["IDs"] = id;
                            dr["IsSuccess"] = false;
                            dr["Message"] = ex.Message;
                            ds.Tables[0].Rows.Add(dr);
                            a.details.ForEach(d =>
                            {
                                DataRow drd = ds.Tables[1].NewRow();
                                drd["IDs"] = id;
                                drd["LogIds"] = d.LogIds;
                                drd["DNRTDetailID"] = d.DNRTDetailID;
                                drd["Sequence"] = d.Sequence;
                                ds.Tables[1].Rows.Add(drd);
                            });
                        });
                    }
                }
                finally
                {
                    // Closes and disposes the point's connection whether it committed or rolled
                    // back.
                    if (con.State == ConnectionState.Open)
                    {
                        con.Close();
                    }

                    con.Dispose();
                }
            }
            // Both tables carry the IDs column, including the failure rows, and it is what links a
            // header to its detail rows. It is passed to JSON.DataSetToJson together with the name
            // "details".
            return JSON.DataSetToJson(ds, "details", "IDs");
        }

        /// <summary>
        /// Creates negative receipts straight from purchase orders. It uses the same header, line
        /// and stock steps as the arrival-based method, but with write-backs to the order line
        /// only. Any failure rolls back the current point and throws. Earlier points stay
        /// committed, and their results are not returned.
        /// </summary>
        public string CreatePurchaseReceiveDoctPO(List<LANTAVIAPurchaseReceiveDoc> Bills)
        {
            string strmin = "";
            int UnionId = 0;
            int AutoId = 0;
            string by = "";//招商仓
            DateTime Gettime = DateTime.Now;
            int rowcount = 0;
            int CNT = 0;
            //新建单据
            DataSet ds = null;
            // As in the arrival-based method, the tax rate carries over to a line whose order
            // detail has a blank rate.
            decimal iPerTaxRate = 0;

            VouchKey rVouchKey = new VouchKey();

            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            SqlConnection con = new SqlConnection();
            SqlCommand cmd = new SqlCommand();

            // One connection and transaction per distinct WorkPoint, in order of first appearance.
            foreach (var WorkPoint in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    con = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    con.Open();
                    SqlTransaction tran = con.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = tran;
                    cmd.Connection = con;
                    // Walks the full list for each point and handles only the bills of that point.
                    foreach (var Bill in Bills)
                    {
                        by = "";
                        string ids = "";
                        if (WorkPoint == Bill.WorkPoint)
                        {
                            if (isArrange == "是")
                            {
                                if (!DBHelper.IsInventoryConsolidation(cmd, Bill.WorkPoint)) //是否正在做整理现存量
                                {
                                    throw new Exception("U8正在整理现存量，请稍后再试");
                                }
                            }
                            // The part after the first underscore of WorkPoint. Without an
                            // underscore this throws and rolls back the point.
                            string ERPDB = Bill.WorkPoint.Split('_')[1];

                            rowcount = (Bill.details).Count();
                            LANTAVIAUserInfo userinfo = new LANTAVIAUserInfo();
                            userinfo = DBHelper.GetPersonInfo(Bill.User, cmd);
                            string[] accrdstyle = CRNALL.Split('~');
                            string cCode = accrdstyle[0];
                            string cRdCode = accrdstyle[1];
                            string WAREHOUSECODE = accrdstyle[2];

                            string VTID = DBHelper.GetCardNumber(cRdCode, cmd);
                            // GetAllCode must return "iFatherId" and "iChildId". They become the
                            // header ID and the first, highest line ID.
                            Dictionary<string, int> keyValuePairs = DBHelper.GetAllCode(ERPDB, WAREHOUSECODE, rowcount.ToString(), Bill.WorkPoint, cmd);
                            UnionId = Convert.ToInt32(keyValuePairs["iFatherId"].ToString());
                            AutoId = Convert.ToInt32(keyValuePairs["iChildId"].ToString());

                            string Voucher = DBHelper.GetRDCode(cCode, cmd);
                            string cRDCode = DBHelper.GetAllRDCode(VTID, Gettime.ToString(), "admin", Voucher, Bill.WorkPoint, cmd);
                            string VT_ID = DBHelper.GetDefaultTemplate(VTID, cmd);
                            if (Bill.MTime < new DateTime(2000, 1, 1))
                            {
                                throw new Exception("请输入正确的操作时间：" + Bill.MTime.ToString());
                            }
                            //验证可退库数量
                            foreach (var item in Bill.details)
                            {
                                // The order detail is looked up by Bill.ID for every detail, so
                                // all details of a bill are checked against the same order row.
                                strmin = @"SELECT a.iQuantity,a.ID,isnull(a.iReceivedQTY,0) as iReceivedQTY,isnull(a.freceivedqty,0) as freceivedqty,ISNULL(c.fInExcess,0) AS fInExcess  
                                                                FROM dbo.PO_Podetails   a 
                                                                INNER JOIN dbo.PO_Pomain b ON a.POID=b.POID
                                                                LEFT JOIN dbo.Inventory c ON a.cInvCode=c.cInvCode
                                                                where a.ID=@ID";

                                cmd.CommandText = strmin;
                                DataTable PODT = QueryTable(cmd, strmin, CreateParameter("@ID", Bill.ID));
                                if (PODT != null && PODT.Rows.Count > 0)
                                {
                                    decimal fInExcess = decimal.Parse(PODT.Rows[0]["fInExcess"].ToString());
                                    decimal iQuantity = decimal.Parse(PODT.Rows[0]["iQuantity"].ToString());
                                    decimal iReceivedQTY = decimal.Parse(PODT.Rows[0]["iReceivedQTY"].ToString());
                                    decimal freceivedqty = decimal.Parse(PODT.Rows[0]["freceivedqty"].ToString());

                                    // The ordered quantity is raised by the item's over-receipt
                                    // ratio. An order of 10 with fInExcess 0.1 becomes 11, and
                                    // with freceivedqty 4 the message reports 7.000 as returnable.
                                    iQuantity = iQuantity * (1 + fInExcess);
                                    log.Info("PO数量:" + iQuantity.ToString() + "入库超额上限:" + fInExcess.ToString() + ",累计到货数量:" + iReceivedQTY.ToString() + ",合格品入库数量:" + freceivedqty.ToString());
                                    decimal cantk = iQuantity - freceivedqty;
                                    // The return is refused when it exceeds iReceivedQTY: 5
                                    // received and 6 returned gives -1. The message prints both
                                    // numbers with three decimals.
                                    if (iReceivedQTY - item.Quantity < 0)
                                    {
                                        throw new Exception("入库数量" + item.Quantity.ToString("f3") + "大于采购订单可退库数量" + cantk.ToString("f3"));
                                    }
                                }
                            }

                            //验证代管仓
                            if (Bill.Enable)
                            {
                                // Proxy check keyed on the order code itself rather than an
                                // arrival code. This method has no fixed-asset order check at this
                                // stage.
                                strmin = @"SELECT a.POID,a.cVenCode  FROM PO_Pomain a
                                LEFT JOIN PU_ArrivalVouch b ON a.cPOID=b.cpocode WHERE a.cBusType='代管采购' and  a.cpoid  =@POCode ";
                                DataTable dt11 = QueryTable(cmd, strmin, CreateParameter("@POCode", Bill.POCode));
                                if (dt11 != null && dt11.Rows.Count > 0)
                                {
                                    by = dt11.Rows[0][1].ToString();//招商仓
                                    CNT = 0;
                                    strmin = @"SELECT cWhCode  FROM Warehouse WHERE bProxyWh ='1'   ";
                                    dt11 = DBHelper.SQlReturnData(strmin, cmd);
                                    if (dt11 != null && dt11.Rows.Count > 0)
                                    {
                                        foreach (DataRow iteam in dt11.Rows)
                                        {
                                            if (Bill.WHCode == iteam["cWhCode"].ToString())
                                            {
                                                CNT = CNT + 1;

                                            }
                                        }
                                    }
                                    if (CNT == 0)
                                    {
                                        throw new Exception("该仓库：" + Bill.WHCode + "不是代管仓，请重新输入！");
                                    }
                                }
                            }
                            string BUSTYPE = "";

                            #region 表头插入 

                            // Header source is the purchase order alone. Row 0 supplies
                            // department, order ID and business type.
                            strmin = @"select b.POID,b.cPOID,b.cVenCode,b.cDepCode,b.cexch_name,b.iTaxRate,b.cMaker,
                                b.nflat,b.cPersonCode,b.cBusType
                                FROM   PO_Pomain b 
                                WHERE b.cpoid =@POCode";//入库

                            cmd.CommandText = strmin;
                            DataTable dt1 = QueryTable(cmd, strmin, CreateParameter("@POCode", Bill.POCode));
                            if (dt1 != null && dt1.Rows.Count > 0)
                            {
                                string cType = "";
                                int bredvouch = 0;

                                BUSTYPE = dt1.Rows[0]["cBusType"].ToString();
                                // For a fixed-asset order, a warehouse whose bWhAsset is not
                                // "True" is refused. Unlike the arrival-based method, a warehouse
                                // code with no Warehouse row falls to the else branch and is
                                // accepted.
                                if (BUSTYPE.Equals("固定资产"))
                                {
                                    string strsqlwh = "SELECT bWhAsset FROM Warehouse WHERE cWhCode=@WHCode";

                                    cmd.CommandText = strsqlwh;
                                    DataTable dt2 = QueryTable(cmd, strsqlwh, CreateParameter("@WHCode", Bill.WHCode));
                                    if (dt2 != null && dt2.Rows.Count > 0)
                                    {
                                        if (!dt2.Rows[0]["bWhAsset"].ToString().Equals("True"))
                                        {
                                            throw new Exception("采购订单:" + dt1.Rows[0]["cPOID"].ToString() + ",业务类型:固定资产,只能入固定资产仓库!");
                                        }
                                        else
                                        {
                                            WAREHOUSECODE = Bill.WHCode;
                                        }
                                    }
                                    else
                                    {
                                        WAREHOUSECODE = Bill.WHCode;
                                    }

                                }
                                else
                                {
                                    WAREHOUSECODE = Bill.WHCode;
                                }


                                // The source text, meaning purchase order, is written to cSource.
                                // bredvouch is 1, as in the arrival-based method.
                                cType = "采购订单";
                                bredvouch = 1;
                                // Copies memo, person, order code, custom fields, tax rate,
                                // exchange rate, currency, payment terms and cVenPUOMProtocol from
                                // the order. There is no arrival code, ipurarriveid is NULL and no
                                // account-age dates are written. dDate and dVeriDate are the date
                                // part of @GETDATE.
                                strmin = @"
                                INSERT INTO dbo.RdRecord01
                                (ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cMemo,
                                cWhCode ,dDate ,cCode ,cRdCode ,cDepCode ,
                                cPersonCode ,cVenCode ,cOrderCode ,
                                cHandler ,bTransFlag ,cMaker,cDefine1,cDefine2,
                                dVeriDate ,bpufirst ,biafirst , dARVDate ,VT_ID ,
                                bIsSTQc ,ipurorderid ,iTaxRate ,iExchRate ,cExch_Name ,
                                bOMFirst ,bFromPreYear ,bIsComplement ,iDiscountTaxType ,ireturncount ,
                                iverifystate ,iswfcontrolled ,cModifyPerson ,dnmaketime ,dnverifytime ,
                                bredvouch ,bCredit ,iPrintCount,ipurarriveid,cPTCode,cVenPUOMProtocol)

                                SELECT 
                                @ID,1,'01',@cBusType,@cSource,b.cMemo,
                                @cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,@cDepCode,
                                b.cPersonCode,@cVenCode,b.cPOID,
                                @cHandler,0,@cMaker,b.cDefine1,b.cDefine2,
                                CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@dARVDate,@VT_ID,
                                0,@ipurorderid,b.iTaxRate,b.nflat,b.cexch_name,
                                0,0,0,0,0,
                                0,0,'',@GETDATE,@GETDATE,
                                @bredvouch,0,0,null,b.cPTCode,cVenPUOMProtocol
                                FROM  PO_Pomain b 
                                WHERE b.cpoid =@POCode";//入库


                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@ID", UnionId));
                                cmd.Parameters.Add(new SqlParameter("@cSource", cType)); //来源
                                cmd.Parameters.Add(new SqlParameter("@cWhCode", Bill.WHCode)); //仓库
                                cmd.Parameters.Add(new SqlParameter("@cCode", cRDCode)); //单据号
                                cmd.Parameters.Add(new SqlParameter("@cVenCode", Bill.VenCode)); //供应商
                                cmd.Parameters.Add(new SqlParameter("@cDepCode", dt1.Rows[0]["cDepCode"].ToString()));//部门
                                cmd.Parameters.Add(new SqlParameter("@cMaker", userinfo.UserName));//制单人
                                cmd.Parameters.Add(new SqlParameter("@dARVDate", Convert.ToDateTime(Bill.MTime))); //到货日期
                                cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));//模板号   
                                cmd.Parameters.Add(new SqlParameter("@ipurorderid", dt1.Rows[0]["POID"].ToString()));//订单主键
                                cmd.Parameters.Add(new SqlParameter("@bredvouch", bredvouch));//是否记账    
                                cmd.Parameters.Add(new SqlParameter("@cHandler", userinfo.UserName));//审核人
                                cmd.Parameters.Add(new SqlParameter("@cRdCode", Voucher));//收发类别
                                cmd.Parameters.Add(new SqlParameter("@cBusType", BUSTYPE));//业务类型
                                cmd.Parameters.Add(new SqlParameter("@POCode", Bill.POCode));//采购订单号

                                // Same @GETDATE rules as the arrival-based method. A past TimeREP
                                // in the current month becomes the 1st of next month, an
                                // unparseable TimeREP throws, and otherwise the current time or
                                // the future TimeREP is used.
                                if (IsTimeREP == "1")
                                {
                                    if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                    {
                                        if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@GETDATE", (Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1))));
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


                                cmd.CommandText = strmin;
                                try
                                {
                                    // A header insert that affects no rows is raised as an error,
                                    // and the wrapped message includes the SQL text.
                                    if (cmd.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("生成红字采购入库单表头失败，受影响行数<=0；");
                                        throw new Exception("生成红字采购入库单表头失败，受影响行数<=0；");
                                    }

                                }
                                catch (Exception ex)
                                {
                                    log.Error("生成红字采购入库单表头失败！异常：" + ex.Message + "；SQL：\r\n" + strmin, ex);
                                    throw new Exception("生成红字采购入库单表头失败！异常：" + ex.Message + "；SQL：\r\n" + strmin, ex);
                                }
                                #endregion

                                #region 表体插入
                                // Each detail's free items go to DBHelper.ISCFREE before its order
                                // detail is read.
                                foreach (var item in (Bill.details))
                                {
                                    DBHelper.ISCFREE(item.cFree1, item.cFree2, item.cFree3, item.cFree4, item.cFree5,
                                        item.cFree6, item.cFree7, item.cFree8, item.cFree9, item.cFree10, cmd);
                                    // Prices come from the order detail whose id equals
                                    // PODetailID. If there is no such row, the line is skipped
                                    // without error and AutoId is not lowered.
                                    strmin = @"SELECT c.id,c.cInvCode,c.iUnitPrice ,c.iMoney AS 原币无税金额 ,c.ivouchrowno,
                                    c.iTax AS 原币税额 ,c.iSum AS 原币价税合计 ,c.iNatUnitPrice ,
                                    c.iNatMoney AS 本币无税金额 ,c.iNatTax AS 本币税额 ,c.iNatSum AS 本币价税合计 ,
                                    c.iTaxPrice ,c.freceivedqty AS 合格品入库数量  ,c.iPerTaxRate
									 FROM   dbo.PO_Podetails  c 
                                    left JOIN dbo.PO_Pomain d ON c.POID=d.POID 
                                    where  c.id=@PODetailID  ";

                                    cmd.CommandText = strmin;
                                    DataTable dt2 = QueryTable(cmd, strmin, CreateParameter("@PODetailID", item.PODetailID));
                                    decimal iUnitCost = 0;
                                    decimal fACost = 0;
                                    decimal iOriCost = 0;

                                    if (dt2 != null && dt2.Rows.Count > 0)
                                    {
                                        // Same batch rule as the arrival-based method:
                                        // batch-managed items need a batch code, and other items
                                        // must leave it empty.
                                        if (DBHelper.bInvBatch(item.InvCode, cmd) == true)
                                        {
                                            if (item.BatchCode == "")
                                            {
                                                log.Error("该物料：" + item.InvCode + "已启用批次，请重新填写！");
                                                throw new Exception("该物料：" + item.InvCode + "已启用批次，请重新填写！");
                                            }
                                        }
                                        else
                                        {
                                            if (item.BatchCode != "")
                                            {
                                                log.Error("该物料：" + item.InvCode + "未启用批次，请重新填写！");
                                                throw new Exception("该物料：" + item.InvCode + "未启用批次，请重新填写！");
                                            }
                                        }



                                        if (!string.IsNullOrEmpty(dt2.Rows[0]["iUnitPrice"].ToString()))
                                        {
                                            iUnitCost = decimal.Parse(dt2.Rows[0]["iUnitPrice"].ToString());
                                        }
                                        if (!string.IsNullOrEmpty(dt2.Rows[0]["iNatUnitPrice"].ToString()))
                                        {
                                            fACost = decimal.Parse(dt2.Rows[0]["iNatUnitPrice"].ToString());
                                        }
                                        if (!string.IsNullOrEmpty(dt2.Rows[0]["iTaxPrice"].ToString()))
                                        {
                                            iOriCost = decimal.Parse(dt2.Rows[0]["iTaxPrice"].ToString());
                                        }
                                        if (!string.IsNullOrEmpty(dt2.Rows[0]["iPerTaxRate"].ToString()))
                                        {
                                            iPerTaxRate = Convert.ToDecimal(dt2.Rows[0]["iPerTaxRate"]);
                                        }
                                        //入口物理框架
                                        if (IsADC == "1")
                                        {
                                            // The order-based insert leaves iArrsId, cbarvcode and
                                            // dbarvdate NULL and writes no cDefine33, so LogIds is
                                            // not stored. In this variant the inner join on Vendor
                                            // must find the order's vendor.
                                            strmin = @"INSERT INTO dbo.rdrecords01
                                                        ( 
                                                        AutoID ,ID ,cInvCode ,iNum ,iQuantity ,cItemCode,cBVencode,cBatchProperty6,
                                                        iUnitCost ,iPrice ,iAPrice ,cBatch ,iFlag ,cbMemo,
                                                        dSDate ,iSQuantity ,iSNum ,iMoney ,iPOsID ,
                                                        fACost ,iNQuantity ,chVencode ,iOriTaxCost ,iOriCost ,
                                                        iOriMoney ,iOriTaxPrice ,ioriSum ,iTaxRate ,iTaxPrice ,
                                                        iSum ,bTaxCost ,cPOID ,iMatSettleState ,iBillSettleCount ,
                                                        bLPUseFree ,iOriTrackID ,cbaccounter ,dbKeepDate ,bCosting ,
                                                        iSumBillQuantity ,bVMIUsed ,iExpiratDateCalcu ,isotype ,irowno,
                                                        iArrsId,cbarvcode,dbarvdate,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10
                                                        )
                                                        select 
                                                        @AutoID,@ID1,@cInvCode,@iNum,@iQuantity,@cItemCode,C.cVenCode,v.cVenName,
                                                        @iUnitCost,@iPrice,@iAPrice,@cBatch,0,b.cbMemo,
                                                        null,0,0,0,b.ID,
                                                        @fACost,@iNQuantity,c.cVenCode,@iOriTaxCost,@iOriCost,
                                                        @iOriMoney,@iOriTaxPrice,@ioriSum,@iTaxRate,@iTaxPrice,
                                                        @iSum,1,c.cPOID,0,0,
                                                        0,0,null,null,d.bInCost,
                                                        null,0,0,0,@irowno,
                                                        null,null,null,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
                                             FROM  dbo.PO_Podetails b 
                                            left JOIN dbo.PO_Pomain c ON b.POID = c.POID
                                            INNER JOIN dbo.Vendor v ON C.cVenCode = v.cVenCode
                                            left JOIN dbo.Warehouse d ON d.cWhCode =@WHCode
                                            WHERE b.id = @DetailID    
EXEC LANTAVIAProcedureUpdatePricePOToRdRecord01 @ID= @ID1 ";//入库
                                        }
                                        else
                                        {
                                            // Same insert without the vendor columns. Only left
                                            // joins are used, so the line is written whenever the
                                            // order detail exists.
                                            strmin = @"INSERT INTO dbo.rdrecords01
                                                        ( 
                                                        AutoID ,ID ,cInvCode ,iNum ,iQuantity ,cItemCode,
                                                        iUnitCost ,iPrice ,iAPrice ,cBatch ,iFlag ,cbMemo,
                                                        dSDate ,iSQuantity ,iSNum ,iMoney ,iPOsID ,
                                                        fACost ,iNQuantity ,chVencode ,iOriTaxCost ,iOriCost ,
                                                        iOriMoney ,iOriTaxPrice ,ioriSum ,iTaxRate ,iTaxPrice ,
                                                        iSum ,bTaxCost ,cPOID ,iMatSettleState ,iBillSettleCount ,
                                                        bLPUseFree ,iOriTrackID ,cbaccounter ,dbKeepDate ,bCosting ,
                                                        iSumBillQuantity ,bVMIUsed ,iExpiratDateCalcu ,isotype ,irowno,
                                                        iArrsId,cbarvcode,dbarvdate,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10
                                                        )
                                                        select 
                                                        @AutoID,@ID1,@cInvCode,@iNum,@iQuantity,@cItemCode,
                                                        @iUnitCost,@iPrice,@iAPrice,@cBatch,0,b.cbMemo,
                                                        null,0,0,0,b.ID,
                                                        @fACost,@iNQuantity,c.cVenCode,@iOriTaxCost,@iOriCost,
                                                        @iOriMoney,@iOriTaxPrice,@ioriSum,@iTaxRate,@iTaxPrice,
                                                        @iSum,1,c.cPOID,0,0,
                                                        0,0,null,null,d.bInCost,
                                                        null,0,0,0,@irowno,
                                                        null,null,null,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
                                             FROM  dbo.PO_Podetails b 
                                            left JOIN dbo.PO_Pomain c ON b.POID = c.POID
                                            left JOIN dbo.Warehouse d ON d.cWhCode =@WHCode
                                            WHERE b.id = @DetailID    
EXEC LANTAVIAProcedureUpdatePricePOToRdRecord01 @ID= @ID1 ";//入库
                                        }
                                        // @DetailID here is PODetailID. Quantities are negated and
                                        // money values computed exactly as in the arrival-based
                                        // method.
                                        cmd.Parameters.Clear();
                                        cmd.Parameters.Add(new SqlParameter("@WHCode", Bill.WHCode));
                                        cmd.Parameters.Add(new SqlParameter("@DetailID", item.PODetailID));
                                        cmd.Parameters.Add(new SqlParameter("@AutoID", AutoId));
                                        cmd.Parameters.Add(new SqlParameter("@ID1", UnionId));
                                        cmd.Parameters.Add(new SqlParameter("@cInvCode", item.InvCode));
                                        cmd.Parameters.Add(new SqlParameter("@iQuantity", -item.Quantity));
                                        if (item.Amount == Decimal.Zero)
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value)); //辅计量
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@iNum", -Convert.ToDecimal(item.Amount.ToString("0.00")))); //辅计量
                                        }
                                        cmd.Parameters.Add(new SqlParameter("@iUnitCost", iUnitCost)); //无税单价
                                        cmd.Parameters.Add(new SqlParameter("@iPrice", Math.Round(item.Quantity * iUnitCost, 2))); //无税合计
                                        cmd.Parameters.Add(new SqlParameter("@iAPrice", Math.Round(item.Quantity * iUnitCost, 2))); //含税合计
                                        cmd.Parameters.Add(new SqlParameter("@cBatch", item.BatchCode));
                                        cmd.Parameters.Add(new SqlParameter("@cItemCode", item.ProjectCode)); //项目编码
                                        cmd.Parameters.Add(new SqlParameter("@fACost", fACost)); //含税单价
                                        cmd.Parameters.Add(new SqlParameter("@iNQuantity", -item.Quantity)); //数量
                                        cmd.Parameters.Add(new SqlParameter("@iOriTaxCost", iUnitCost)); //无税单价 
                                        cmd.Parameters.Add(new SqlParameter("@iOriCost", iOriCost)); //含税单价
                                        cmd.Parameters.Add(new SqlParameter("@iOriMoney", Math.Round(item.Quantity * iUnitCost, 2))); //无税合计 
                                        cmd.Parameters.Add(new SqlParameter("@iOriTaxPrice", Math.Round(Math.Round(iOriCost * item.Quantity, 2) - Math.Round(item.Quantity * iUnitCost, 2), 2))); //税额
                                        cmd.Parameters.Add(new SqlParameter("@ioriSum", Math.Round(iOriCost * item.Quantity, 2))); //含税合计
                                        cmd.Parameters.Add(new SqlParameter("@iTaxRate", iPerTaxRate));//税率
                                        cmd.Parameters.Add(new SqlParameter("@iTaxPrice", Math.Round(Math.Round(iOriCost * item.Quantity, 2) - Math.Round(item.Quantity * iUnitCost, 2), 2)));
                                        cmd.Parameters.Add(new SqlParameter("@iSum", Math.Round(iOriCost * item.Quantity, 2)));
                                        cmd.Parameters.Add(new SqlParameter("@irowno", item.Sequence));
                                        if (item.cFree1 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree1", Convert.DBNull)); //自定义项1
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree1", item.cFree1)); //自定义项1
                                        }
                                        if (item.cFree2 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree2", Convert.DBNull)); //自定义项2
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree2", item.cFree2)); //自定义项2
                                        }
                                        if (item.cFree3 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree3", Convert.DBNull)); //自定义项3
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree3", item.cFree3)); //自定义项3
                                        }
                                        if (item.cFree4 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree4", Convert.DBNull)); //自定义项4
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree4", item.cFree4)); //自定义项4
                                        }
                                        if (item.cFree5 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree5", Convert.DBNull)); //自定义项5
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree5", item.cFree5)); //自定义项5
                                        }
                                        if (item.cFree6 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree6", Convert.DBNull)); //自定义项6
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree6", item.cFree6)); //自定义项6
                                        }
                                        if (item.cFree7 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree7", Convert.DBNull)); //自定义项7
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree7", item.cFree7)); //自定义项7
                                        }
                                        if (item.cFree8 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree8", Convert.DBNull)); //自定义项8
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree8", item.cFree8)); //自定义项8
                                        }
                                        if (item.cFree9 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree9", Convert.DBNull)); //自定义项9
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree9", item.cFree9)); //自定义项9
                                        }
                                        if (item.cFree10 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree10", Convert.DBNull)); //自定义项10
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree10", item.cFree10)); //自定义项10
                                        }
                                        cmd.CommandText = strmin;

                                        try
                                        {
                                            // Zero affected rows is raised as an error, which
                                            // rolls back the point and ends the call.
                                            if (cmd.ExecuteNonQuery() <= 0)
                                            {
                                                log.Error("生成采购入库单表体失败，受影响行数<=0；");
                                                throw new Exception("生成采购入库单表体失败，受影响行数<=0；");
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            log.Error("生成采购入库单表体失败！异常：" + ex.Message + "；SQL：\r\n" + strmin, ex);
                                            throw new Exception("生成采购入库单表体失败！异常：" + ex.Message + "；SQL：\r\n" + strmin, ex);
                                        }

                                        // The return is written straight to the order line:
                                        // iReceivedQTY drops by Quantity, so 5 received minus 3
                                        // returned leaves 2.
                                        strmin = @"
                                    Update a set iReceivedQTY=isnull(iReceivedQTY ,0)+ @iQty
                                    FROM  dbo.PO_Podetails  a   where a.ID=@ID";
                                        cmd.CommandText = strmin;
                                        cmd.Parameters.Clear();
                                        cmd.Parameters.Add(new SqlParameter("@iQty", -item.Quantity));
                                        cmd.Parameters.Add(new SqlParameter("@ID", item.PODetailID));

                                        //累计到货数量和累计到货金额在审核前后都会执行  上面红字仓库登账是添加的  进行回写。
                                        try
                                        {
                                            log.Info("iPOsID:" + item.PODetailID);
                                            cmd.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            log.Error("回写采购订单累计到货数量和累计到货金额失败：采购订单表体行号：" + item.Sequence + ";异常：" + ex.Message);
                                            throw new Exception("程序异常，请联系开发人员！");
                                        }

                                        // Same remainder logic, but comparing iReceivedQTY with
                                        // the ordered quantity. The query is keyed on the detail's
                                        // DNRTDetailID, not on PODetailID.
                                        strmin = @"select isnull(iReceivedQTY,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from PO_Podetails a
                        LEFT JOIN (select sum(iNum) NiNum,iPOsID from rdrecords01 GROUP BY iPOsID) b on a.ID=b.iPOsID
                        where  a.ID=@DNRTDetailID";
                                        DataTable dt8 = QueryTable(cmd, strmin, CreateParameter("@DNRTDetailID", item.DNRTDetailID));

                                        if (dt8 != null && dt8.Rows.Count > 0)
                                        {
                                            foreach (DataRow item2 in dt8.Rows)
                                            {
                                                if (Convert.ToDecimal(item2["fOutQuantity"].ToString()) == Convert.ToDecimal(item2["iQuantity"].ToString()))
                                                {
                                                    if (Convert.ToDecimal(item2["iNum"].ToString()) != Decimal.Zero && Convert.ToDecimal(item2["SiNum"].ToString()) != Decimal.Zero)
                                                    {
                                                        {
                                                            // AutoId still identifies the line inserted above.
                                                            // The remainder is also added to the caller's detail
                                                            // Amount before the stock update.
                                                            strmin = "Update rdrecords01 set iNum=isnull(iNum,0)+(" + item2["SiNum"].ToString() + ") where autoid='" + AutoId.ToString() + "' ";

                                                            item.Amount = Convert.ToDecimal(item.Amount.ToString("0.00")) + Convert.ToDecimal(item2["SiNum"].ToString());


                                                            DBHelper.CmdExecuteNonQuery(strmin, cmd, "辅计量余数处理失败！");
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // Raises an error when iReceivedQTY has gone below zero,
                                        // which rolls back the point. Receiving 5 and returning 6
                                        // leaves -1 and triggers it.
                                        strmin = @"IF EXISTS(SELECT ID FROM dbo.PO_Podetails WHERE isnull(iReceivedQTY,0)<0 AND ID=@DetailID)
                            BEGIN
	                            DECLARE @MSG NVARCHAR(100)
	                            SELECT @MSG='ERP退库数量不能大于订单入库数量！ID：'+CAST(ID AS NVARCHAR(100)) FROM dbo.PO_Podetails WHERE isnull(iReceivedQTY,0)<0 AND ID=@DetailID
 	                            RAISERROR(@MSG,16,1)
                            END";
                                        cmd.Parameters.Clear();
                                        cmd.Parameters.Add(new SqlParameter("@DetailID", item.PODetailID));
                                        cmd.CommandText = strmin;
                                        cmd.ExecuteNonQuery();





                                        // Same stock update as the arrival-based method:
                                        // -Quantity, plus -Amount when iscurrinum is "1", with by,
                                        // the header ID and the current line ID.
                                        if (Bill.UpdateStock)
                                        {
                                            rVouchKey.cBustypeUN = "普通采购";
                                            rVouchKey.cVouchTypeUN = "01";
                                            rVouchKey.TableName = "IA_ST_UnAccountVouch01";
                                            DBHelper.UpdateCurrentStockCCGC(cmd, item.InvCode, Bill.WHCode, item.BatchCode,-item.Quantity,
                                            (iscurrinum == "1") ? -item.Amount : Decimal.Zero,
                                               item.cFree1, item.cFree2, item.cFree3,
                                            item.cFree4, item.cFree5, item.cFree6,
                                            item.cFree7, item.cFree8, item.cFree9,
                                            item.cFree10, by, rVouchKey, "", "", "",
                                            "", Decimal.Zero, Decimal.Zero, Decimal.Zero,
                                            Decimal.Zero, Decimal.Zero, Decimal.Zero, Decimal.Zero,
                                            Decimal.Zero, UnionId, AutoId);
                                        }

                                        // One quoted header ID per bill. The line counter moves
                                        // down for the next detail.
                                        ids = "'" + UnionId.ToString() + "',";
                                        AutoId = AutoId - 1;


                                    }
                                }
                                //生成返回值
                                //表头
                                strmin = @"    select top 1 a.ID as ID,a.ID as IDs,a.cCode as RCVNEGCode,a.cVenCode,D.cVenName,
                                a.cWhCode WHCode,c.cWhName WHName,cARVCode as DNRTCode,cMaker as CreateUser,
                                dnmaketime as CreateDateTime,cHandler as Checker,dVeriDate as CheckDateTime
                            FROM  RdRecord01 a 
                            LEFT JOIN Warehouse  C ON A.cWhCode=C.cWhCode
                            LEFT JOIN VENDOR D ON A.CVENCODE=D.CVENCODE WHERE 1=1  and a.ID in ({0})  

                      select  DISTINCT a.ID as IDs, AutoID as DetailID,irowno as Sequence,
                            cInvCode as InvCode,iQuantity as Quantity,iNum as Amount,iArrsId as DNRTDetailID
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
                            FROM  RdRecord01 a 
                            LEFT JOIN rdrecords01 b on a.ID=b.ID
                            LEFT JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE
                            LEFT JOIN VENDOR D ON A.CVENCODE=D.CVENCODE WHERE 1=1 and a.ID in ({0}) ";
                                // This result query has no IsSuccess or Message columns, since
                                // failures in this method throw instead of producing rows.
                                strmin = string.Format(strmin, ids.TrimEnd(','));
                                // The first successful bill creates ds and later ones merge into
                                // it. If no bill produced a result, ds stays null and that null is
                                // passed to DataSetToJson.
                                if (ds != null)
                                {
                                    ds.Merge(DBHelper.SQlReturnDataSet(strmin, cmd));
                                }
                                else
                                {
                                    ds = DBHelper.SQlReturnDataSet(strmin, cmd);
                                }


                                cmd.CommandType = CommandType.Text;
                                cmd.Parameters.Clear();


                            }
                            else
                            {
                                throw new Exception("对应采购订单不存在！采购订单号：" + Bill.POCode);
                            }
                            #endregion
                        }
                    }
                    // Commits the point once all its bills succeed.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back the current point and rethrows only the message. Points already
                    // committed are not undone.
                    cmd.Transaction.Rollback();
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (con.State == ConnectionState.Open)
                    {
                        con.Close();
                    }

                    con.Dispose();
                }
            }

            // Both tables carry IDs, which is passed with "details" to JSON.DataSetToJson.
            return JSON.DataSetToJson(ds, "details", "IDs");
        }


        /// <summary>
        /// 审核U8生成的 采购红字入库单 
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public bool Approve(List<LANTAVIAPurchaseReceiveDoc> infos)
        {          
            // Approves existing receipt headers by ID, setting the handler and verify times, and
            // optionally updates stock for every line. It returns true only if every point
            // commits. Any failure rolls back the current point and throws.
            SqlConnection con = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // Logs every bill's ID, user and WorkPoint before any database work, so rejected calls
            // are still recorded.
            LogInfo(infos);
            foreach (var WorkPoint in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    con = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    con.Open();
                    SqlTransaction tran = con.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Connection = con;
                    cmd.Transaction = tran;
                    foreach (var info in infos)
                    {
                        if (WorkPoint != info.WorkPoint)
                            continue;
                        if (isArrange == "是")
                        {
                            if (!DBHelper.IsInventoryConsolidation(cmd, info.WorkPoint)) //是否正在做整理现存量
                            {
                                throw new Exception("U8正在整理现存量，请稍后再试");
                            }
                        }

                        LANTAVIAUserInfo userinfo = new LANTAVIAUserInfo();
                        userinfo = DBHelper.GetPersonInfo(info.User, cmd);
                        // The header must exist on the bill's point. A header whose cHandler is
                        // already set is treated as already approved and refused, and that
                        // includes headers the create methods wrote with a handler.
                        DataTable dt = QueryTable(cmd, "select * from RdRecord01 where ID=@ID", CreateParameter("@ID", info.ID));
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            if (!string.IsNullOrEmpty(dt.Rows[0]["cHandler"].ToString()))
                            {
                                throw new Exception("单据ID：" + info.ID + "不是开立状态！");
                            }
                        }
                        else
                        {
                            throw new Exception("单据ID：" + info.ID + "在U8中不存在！");
                        }
                        // cHandler becomes the resolved user's name. Style 112 turns the server
                        // date into yyyymmdd text for dVeriDate, and dnverifytime takes the server
                        // time; TimeREP is not used here.
                        ExecuteCommand(cmd, @"UPDATE dbo.RdRecord01 SET cHandler=@cHandler ,
                            dVeriDate=CONVERT(VARCHAR(50),GETDATE(),112),dnverifytime=GETDATE() WHERE ID=@ID", "审核其他出库单失败！",
                            CreateParameter("@cHandler", userinfo.UserName), CreateParameter("@ID", info.ID));

                        //添加现存量
                        string sql = "select * from dbo.RdRecords01 a inner join RdRecord01 b on a.ID=b.ID where b.ID=@ID;";

                        // Reads every line of the header joined with its header row, which
                        // supplies cWhCode for the stock lookup and update.
                        DataTable dtrdrecords = QueryTable(cmd, sql, CreateParameter("@ID", info.ID));
                        // Without UpdateStock the approval only changes the header fields.
                        if (info.UpdateStock)
                        {
                            for (int i = 0; i < dtrdrecords.Rows.Count; i++)
                            {
                                // Stock is matched on item, batch, all ten free items and
                                // warehouse with plain equality. DBNull values read as "", and a
                                // NULL column in CurrentStock never equals a parameter.
                                DataTable dtcurrentstock = QueryTable(cmd, "SELECT cBatch,iQuantity from CurrentStock WHERE cInvCode=@cInvCode " +
                                    "AND cBatch=@cBatch AND cFree1=@cFree1 AND cFree2=@cFree2" +
                                    " AND cFree3=@cFree3 AND cFree4=@cFree4 AND cFree5=@cFree5" +
                                    " AND cFree6=@cFree6 AND cFree7=@cFree7 AND cFree8=@cFree8" +
                                    " AND cFree9=@cFree9 AND cFree10=@cFree10 and cWhCode=@cWhCode",
                                    CreateParameter("@cInvCode", dtrdrecords.Rows[i]["cInvCode"].ToString()),
                                    CreateParameter("@cBatch", dtrdrecords.Rows[i]["cBatch"].ToString()),
                                    CreateParameter("@cFree1", dtrdrecords.Rows[i]["cFree1"].ToString()),
                                    CreateParameter("@cFree2", dtrdrecords.Rows[i]["cFree2"].ToString()),
                                    CreateParameter("@cFree3", dtrdrecords.Rows[i]["cFree3"].ToString()),
                                    CreateParameter("@cFree4", dtrdrecords.Rows[i]["cFree4"].ToString()),
                                    CreateParameter("@cFree5", dtrdrecords.Rows[i]["cFree5"].ToString()),
                                    CreateParameter("@cFree6", dtrdrecords.Rows[i]["cFree6"].ToString()),
                                    CreateParameter("@cFree7", dtrdrecords.Rows[i]["cFree7"].ToString()),
                                    CreateParameter("@cFree8", dtrdrecords.Rows[i]["cFree8"].ToString()),
                                    CreateParameter("@cFree9", dtrdrecords.Rows[i]["cFree9"].ToString()),
                                    CreateParameter("@cFree10", dtrdrecords.Rows[i]["cFree10"].ToString()),
                                    CreateParameter("@cWhCode", dtrdrecords.Rows[i]["cWhCode"].ToString()));
                                if (dtcurrentstock != null && dtcurrentstock.Rows.Count > 0)
                                {
                                    // Negative lines carry negative quantities. Stock of 5 against
                                    // a line of -3 passes, since 5 is not below -3. A line with no
                                    // matching stock row is rejected.
                                    if (Convert.ToDecimal(dtcurrentstock.Rows[0]["iQuantity"].ToString()) < Convert.ToDecimal(dtrdrecords.Rows[i]["iQuantity"].ToString()))

                                    {
                                        throw new Exception("物料条码的数量大于U8现存量物料数量,物料:" + dtrdrecords.Rows[i]["cInvCode"].ToString());
                                    }
                                }
                                else
                                {
                                    throw new Exception("物料:" + dtrdrecords.Rows[i]["cInvCode"].ToString() + "在现存量表中不存在!");
                                }
                                // Unlike the create methods, a new VouchKey is built for each
                                // line.
                                VouchKey rVouchKey = new VouchKey();
                                rVouchKey.cBustypeUN = "普通采购";
                                rVouchKey.cVouchTypeUN = "01";
                                rVouchKey.TableName = "IA_ST_UnAccountVouch01";
                                // Passes the line's own quantity, already negative, and its iNum
                                // (blank as 0) when iscurrinum is "1". With UpdateTodoQuantity,
                                // the two later arguments get -1 times the line quantity and iNum,
                                // so -3 becomes 3. Header and line IDs come last.
                                DBHelper.UpdateCurrentStockCCGC(cmd, dtrdrecords.Rows[i]["cInvCode"].ToString(), dtrdrecords.Rows[i]["cWhCode"].ToString(), dtrdrecords.Rows[i]["cBatch"].ToString(),
                                   Convert.ToDecimal(dtrdrecords.Rows[i]["iQuantity"].ToString()),
                                 (iscurrinum == "1") ? dtrdrecords.Rows[i]["iNum"].ToString() ==""? Decimal.Zero: Convert.ToDecimal(dtrdrecords.Rows[i]["iNum"].ToString()) : Decimal.Zero,
                                    dtrdrecords.Rows[i]["cFree1"].ToString(), dtrdrecords.Rows[i]["cFree2"].ToString(), dtrdrecords.Rows[i]["cFree3"].ToString(),
                                 dtrdrecords.Rows[i]["cFree4"].ToString(), dtrdrecords.Rows[i]["cFree5"].ToString(), dtrdrecords.Rows[i]["cFree6"].ToString(),
                                 dtrdrecords.Rows[i]["cFree7"].ToString(), dtrdrecords.Rows[i]["cFree8"].ToString(), dtrdrecords.Rows[i]["cFree9"].ToString(),
                                 dtrdrecords.Rows[i]["cFree10"].ToString(), "", rVouchKey, "", "", "",
                                 "",
                                  Decimal.Zero, Decimal.Zero,
                                 info.UpdateTodoQuantity? Decimal.MinusOne* Convert.ToDecimal(dtrdrecords.Rows[i]["iQuantity"].ToString()) : Decimal.Zero,
                                 info.UpdateTodoQuantity ? Decimal.MinusOne* Convert.ToDecimal(dtrdrecords.Rows[i]["iNum"].ToString()=="" ? "0": dtrdrecords.Rows[i]["iNum"].ToString() ):Decimal.Zero,
                                 Decimal.Zero, Decimal.Zero, Decimal.Zero,
                                 Decimal.Zero, Convert.ToInt32(dtrdrecords.Rows[i]["ID"].ToString()), Convert.ToInt32(dtrdrecords.Rows[i]["AutoID"].ToString()));
                            }
                        }

                        // Restores plain text mode and clears parameters before the next bill.
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                    }
                    // Commits the point after every bill of it has been approved.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Any failure undoes the whole point's approvals and stock changes, and the
                    // rest of the points are not processed.
                    cmd.Transaction.Rollback();
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (con.State == ConnectionState.Open)
                    {
                        con.Close();
                    }

                    con.Dispose();
                }
            }

            // Reached only when every point has committed.
            return true;
        }

        /// <summary>
        /// 删除U8生成的 采购红字入库单 
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns> 
        public string Delete(List<LANTAVIAPurchaseReceiveDoc> infos)
        {
            // Deletes receipt headers and their lines by ID, one transaction per point. A failure
            // rolls back the point and throws.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string retmsg = string.Empty;

            SqlConnection con = new SqlConnection();
            SqlCommand cmd = new SqlCommand();

            foreach (var WorkPoint in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    con = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    con.Open();
                    SqlTransaction tran = con.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = tran;
                    cmd.Connection = con;
                    foreach (var info in infos)
                    {
                        if (WorkPoint != info.WorkPoint)
                            continue;
                        // MTime is validated even though the delete does not otherwise use it.
                        if (info.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                        }
                        // Header and lines are removed in one batch. The row count is not checked,
                        // so an unknown ID passes without error. Only these two tables are
                        // touched, and arrival, order and stock write-backs are left as they are.
                        ExecuteCommand(cmd, "delete  rdrecord01  where " +
                            " rdrecord01.ID=@ID " + "delete  rdrecords01  where " +
                            " rdrecords01.ID=@ID", "删除采购红字入库单失败！", CreateParameter("@ID", info.ID));


                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                    }

                    // Commits the point once every delete for it has run.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    cmd.Transaction.Rollback();
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (con.State == ConnectionState.Open)
                    {
                        con.Close();
                    }

                    con.Dispose();
                }
            }

            // Always the empty string set at the start. Failures are reported by exception.
            return retmsg;
        }

        /// <summary>
        /// 获取批次号
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public string GetSerialCode(string ID)
        {
            // Runs the stored procedure Addins_GetSerialCode with the given ID on the base
            // connection string, outside any WorkPoint or transaction. The using blocks dispose
            // the command and connection.
            string strmin = "EXEC Addins_GetSerialCode @ID";
            using (SqlConnection conn = new SqlConnection(connString))
            using (SqlCommand command = new SqlCommand(strmin, conn))
            {
                command.CommandType = CommandType.Text;
                command.Parameters.Add(CreateParameter("@ID", ID));
                conn.Open();
                // ExecuteScalar returns the first column of the first row. When the procedure
                // returns no row, the result is null and ToString throws.
                return command.ExecuteScalar().ToString();
            }
        }

        private static SqlParameter CreateParameter(string name, object value)
        {
            // Maps a null value to DBNull so a SqlParameter is always bound with a value.
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// Runs a query on the caller's command, so it shares that command's connection and
        /// transaction. It replaces the command text and parameters and returns the filled table.
        /// </summary>
        private static DataTable QueryTable(SqlCommand cmd, string sql, params SqlParameter[] parameters)
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            DataTable table = new DataTable();
            // The adapter uses the given command as its select command. The connection is already
            // open, so Fill leaves it open for the steps that follow.
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            adapter.Fill(table);
            // Cleared again after the fill so the SqlParameter objects are released from this
            // collection, and the next caller's Add calls start from an empty list.
            cmd.Parameters.Clear();
            return table;
        }

        /// <summary>
        /// Runs a statement on the caller's command and transaction. A failure is logged and
        /// rethrown with the given prefix added to the message.
        /// </summary>
        private static void ExecuteCommand(SqlCommand cmd, string sql, string message, params SqlParameter[] parameters)
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                log.Error(message + ex.Message);
                // The original exception is kept as the inner exception, and its message is added
                // after the prefix.
                throw new Exception(message + ex.Message, ex);
            }
            finally
            {
                // Clears parameters on success and on failure, so the shared command never carries
                // stale ones.
                cmd.Parameters.Clear();
            }
        }

        /// <summary>
        /// Writes one log entry listing each bill as header ID, user and WorkPoint.
        /// </summary>
        private void LogInfo(List<LANTAVIAPurchaseReceiveDoc> Bills)
        {
            string ids = string.Empty;
            string WorkPoints = string.Empty;
            foreach (var Bill in Bills)
            {
                // Each bill adds one line starting with a line break, so three bills give three
                // lines in a single log entry.
                ids = ids + "\r\n 表头主键ID：" + Bill.ID + "，用户：" + Bill.User + "，站点：" + Bill.WorkPoint;
            }
            log.Info(ids);
            log.Info(WorkPoints);

        }

    }



}
