/*
 * Books ERP purchase receipts, with an RdRecord01 header and rdrecords01 lines, from purchase
 * orders or from arrival notes; it also lists, audits and deletes them. The writing methods group
 * their input by work point. ConnString checks each work point, and each group runs on its own
 * connection and transaction, so a group commits or rolls back as a whole. The two booking methods
 * first check lots against LANTAVIALotInfo. Then, for each bill, they reserve ids and a code,
 * insert the header and lines, raise the order and arrival counters, check the limits in SQL, and
 * update stock. Results merge into one DataSet, which is returned as nested JSON.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using BrilaTro.Common;
using log4net;
using Newtonsoft.Json;
using System.Reflection;
using BrilaTro.Entity;
using System.Configuration;
namespace BrilaTro.DataProject
{
    /// <summary>
    /// The class keeps no per-instance state. Every field is static and is read from appSettings
    /// when the type is first used, so later edits to the configuration file do not reach these
    /// fields while the process runs. Each public method takes a list of bills, opens its
    /// connections itself through ConnString and closes them in finally blocks, so callers never
    /// pass a connection or a transaction. A missing flag key reads as null, and each == comparison
    /// below then treats that feature as off.
    /// </summary>
    public class PurchaseReceiveDoc
    {
        // 创建一个logger实例
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// This value is used only through ConnString, where it is the template that the work point
        /// is formatted into. One setting therefore serves the database of every work point, and
        /// the work point alone decides which database a group of bills reaches.
        /// </summary>
        private static string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        /// <summary>
        /// Both booking methods declare a local variable that is also named ERPDB and is taken from
        /// the work point, and they pass that local to GetAllCode. Inside those methods the local
        /// hides this field, so the value GetAllCode receives there is the work point part, not
        /// this setting.
        /// </summary>
        private static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];
        private static string Type = ConfigurationManager.AppSettings["Type"];
        /// <summary>
        /// Both booking methods read this when they update stock. With "1", the row's auxiliary
        /// amount is passed along with the quantity. Any other value, including a missing key,
        /// passes 0 as the amount, so only the quantity on hand changes.
        /// </summary>
        private static string iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];
        /// <summary>
        /// The value is split on '~' for every bill being booked, not at start-up. A malformed
        /// PurRDCRDNAME value therefore shows up only as an exception inside a work point's
        /// transaction, and that work point is rolled back and reported as failed.
        /// </summary>
        private static string CRNALL = ConfigurationManager.AppSettings["PurRDCRDNAME"];
        /// <summary>
        /// With "是", every bill asks DBHelper.IsInventoryConsolidation before anything is written
        /// for it. A false answer throws and rolls back the whole work point, including bills of
        /// that work point that were already inserted in the same transaction.
        /// </summary>
        private static string isArrange = ConfigurationManager.AppSettings["isArrange"];
        /// <summary>
        /// This setting decides what a lot already present in LANTAVIALotInfo means. With "是", the
        /// call returns the receipts that already hold the lot. With any other value, the work
        /// point fails with a message that names the lot and its quantity.
        /// </summary>
        private static string islotnoIN = ConfigurationManager.AppSettings["islotnoIN"];
        /// <summary>
        /// Only the exact text "1" turns on the document-date override driven by TimeREP. The value
        /// is compared as text and is never parsed, so "true" or " 1" leave the override off.
        /// </summary>
        private static string IsTimeREP = ConfigurationManager.AppSettings["IsTimeREP"];
        /// <summary>
        /// This value is parsed with Convert.ToDateTime each time a header is inserted while
        /// IsTimeREP is "1". Text that does not parse raises FormatException inside the work
        /// point's try block, so that work point is rolled back and reported. A missing key gives
        /// null, and Convert.ToDateTime turns null into DateTime.MinValue, which is earlier than
        /// now, so the receipt is then dated now.
        /// </summary>
        private static string TimeREP = ConfigurationManager.AppSettings["TimeREP"];
        private static string IsMrp = ConfigurationManager.AppSettings["IsMrp"];
        /// <summary>
        /// Only "1" selects the longer line inserts, which also fill cBVencode and cBatchProperty6
        /// from the order's vendor. Any other value, including a missing key, uses the shorter
        /// inserts with otherwise identical columns and joins.
        /// </summary>
        private static string IsADC = ConfigurationManager.AppSettings["IsADC"];

        /// <summary>
        /// Lists receipts, optionally filtered by code and time. Each item opens its own connection
        /// and read-only transaction, and the rows of all items are merged. An empty input, or an
        /// item with no matching rows, throws.
        /// </summary>
        public string Get(List<LANTAVIAPurchaseReceiveDoc> infos)
        {
            List<LANTAVIAPurchaseReceiveDoc> lst = new List<LANTAVIAPurchaseReceiveDoc>();
            DataTable dt = null;
            // The table starts empty, with no columns. The first Merge gives it the columns of the
            // first result, and each later Merge appends that item's rows. The JSON is therefore
            // one flat array of header-and-line rows for all items together.
            DataTable dtH = new DataTable();
            // Only an empty list is refused with this message. A null list throws
            // NullReferenceException on Count before any connection opens.
            if (infos.Count <=0)
            {
                throw new System.Exception("传送数据为空！");
            }
            string hCode = string.Empty;

            // Both are created before the loop so that the catch and finally blocks always have
            // objects to test. Each item then replaces both with its own connection and command.
            SqlConnection oCon = new SqlConnection();
            SqlCommand oCmd = new SqlCommand();
            string sql = string.Empty;
            foreach (var item in infos)
            {
                try
                {
                    // Items may name different work points, so each item gets a fresh connection.
                    // ConnString rejects a work point that contains separators before it reaches
                    // the connection string, and that exception is handled by the catch below like
                    // any query failure.
                    oCon = new SqlConnection(ConnString(item.WorkPoint));
                    oCon.Open();
                    SqlTransaction oTran = oCon.BeginTransaction();
                    oCmd = new SqlCommand();
                    oCmd.Transaction = oTran;
                    oCmd.Connection = oCon;
                    
                    LANTAVIAUserInfo personInfo = new LANTAVIAUserInfo();
                    // The maker filter below uses the UserName looked up here. item.User only
                    // decides whether that filter is added at all, so a user code that maps to
                    // another name filters on that name.
                    personInfo = DBHelper.GetPersonInfo(item.User, oCmd);
                    // Rejects times before the year 2000, which also catches an unset DateTime.
                    if (item.MTime < new DateTime(2000, 1, 1))
                    {
                        throw new System.Exception("请输入正确的操作时间：" + item.MTime.ToString());
                    }
                    // The INNER JOINs on department and vendor drop receipts whose department or
                    // vendor is missing.
                    sql = @"select  a.ID,a.cCode,a.cVenCode,''as cVenName,cWhCode,''as cWhName,cARVCode,cMaker,dnmaketime,cHandler,dVeriDate,
                            AutoID,irowno,cInvCode,iQuantity,iNum,iUnitCost,iArrsId
                            FROM  RdRecord01 a 
                            LEFT JOIN rdrecords01 b on a.ID=b.ID
                            INNER JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE
                            INNER JOIN VENDOR D ON A.CVENCODE=D.CVENCODE WHERE 1=1";
                    // With an empty receipt code, no code filter is added. The query can then
                    // return every receipt whose latest time is after MTime, limited by maker only
                    // when a user was given.
                    if (!string.IsNullOrWhiteSpace(item.RCVTCode))
                    {
                        sql += " and a.cCode='{0}'";
                    }
                    // A DateTime always renders to non-empty text, so the time filter is always
                    // applied.
                    if (!string.IsNullOrWhiteSpace(item.MTime.ToString()))
                    {
                        // The newest known event decides whether a receipt matches: the verify
                        // time if set, otherwise the modify time, otherwise the make time. A
                        // receipt made before the requested time but verified after it is
                        // therefore returned.
                        sql += " and ISNULL(a.dnverifytime , ISNULL(a.dnmodifytime , a.dnmaketime ))>='{1}'";
                    }
                    if (!string.IsNullOrWhiteSpace(item.User))
                    {
                        // No space precedes "and" here. The clause before it always ends with a
                        // closing quote, which already separates the tokens for SQL Server.
                        sql += "and a.CMAKER='{2}'";
                    }
                    // The placeholders are filled even when their clause was not added;
                    // String.Format ignores unused arguments.
                    sql = string.Format(sql, SqlText(item.RCVTCode), SqlText(item.MTime), SqlText(personInfo.UserName));
                    dt = DBHelper.SQlReturnData(sql, oCmd);
                    // If any one item returns no rows, the whole call stops. The exception leaves
                    // the loop, and the rows already merged for earlier items are not returned to
                    // the caller.
                    if (dt == null || dt.Rows.Count <= 0)
                    {
                        throw new Exception("采购入库单：" + item.RCVTCode + "，无信息！");
                    }

                    // Rows from every item are accumulated; if items overlap, the same row appears
                    // more than once.
                    dtH.Merge(dt);
                    oCmd.CommandType = CommandType.Text;
                    oCmd.Parameters.Clear();
                    // The query changes nothing, so the commit only ends the transaction before
                    // finally closes the connection.
                    oCmd.Transaction.Commit();

                    
                }
                catch (Exception ex)
                {
                    // The transaction is reached through the command because oTran is declared
                    // inside the try block and is out of scope here.
                    if (oCmd.Transaction != null)
                    {
                        oCmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // The new exception carries only the message text. The original exception type
                    // and stack trace do not go past this point; only the message is logged.
                    throw new System.Exception(ex.Message);
                }
                finally
                {
                    // This runs on success and on failure. Dispose is called even when the
                    // connection never opened.
                    if (oCon.State == ConnectionState.Open)
                    {
                        oCon.Close();
                    }
                    oCon.Dispose();
                }
            }
            // Json.NET writes a DataTable as an array of objects, one per row, keyed by column
            // name. This differs from the nested shape that the booking methods return.
            var json = JsonConvert.SerializeObject(dtH);
            return json;
        }

        /// <summary>
        /// Books purchase receipts from purchase orders. Bills are grouped by work point, and each
        /// work point gets its own connection and transaction. A failing work point is reported in
        /// the JSON instead of thrown, once the result schema exists. An empty list throws.
        /// </summary>
        public string CreateRdRecord01sByPO(List<LANTAVIAPurchaseReceiveDoc> Bills)
        {
            // cPOID is overwritten for each bill with the order code read from PO_Pomain. That
            // value is then written to every line of the bill and used to look up the credit
            // terms.
            string cPOID = "";
            string venCode = "";
            int CShoNum = 0;
            string returnJson = "";
            string LstId = "";
            // dsH is the result for the whole call. It takes its empty two-table schema from the
            // first work point, then gathers header and line rows from every work point, including
            // the failure rows added in the catch block.
            DataSet dsH = null;
            decimal iTaxPrice;
            iTaxPrice = new decimal();
            // dNow is taken once. Every record code requested in this call uses the same time
            // text, however many bills and work points the call spans.
            DateTime dNow = DateTime.Now;
            int iRowCount = 0;
            string cDefine33 = "";
            // UN is a single object reused for every stock update. Its three fields are set again
            // right before each UpdateCurrentStockCCGC call, so values from an earlier call do not
            // carry over.
            VouchKey UN = new VouchKey();

            List<ICSPOArrive> POArriveMainInfo = new List<ICSPOArrive>();
            if (Bills.Count <= 0)
            {
                throw new System.Exception("传送数据为空！");
            }

            string hCode = string.Empty;
            SqlConnection oCon = new SqlConnection();
            SqlCommand oCmd = new SqlCommand();
            // Each distinct work point is handled once, in order of first appearance.
            List<string> worklsit = Bills.Select(t => t.WorkPoint).Distinct().ToList();
            // Counts down across work points so failure-row IDs stay unique for the whole call.
            int idMax = int.MaxValue;
            // Each pass is independent. A failing work point adds failure rows and the loop moves
            // on, and a successful one commits before the next pass starts. Later failures
            // therefore never undo earlier work points.
            foreach (var WorkPoint in worklsit)
            {
                // These counts record how many result rows existed before this work point, so the
                // catch can remove exactly the rows this work point merged before it failed. For
                // example, with 2 headers and 5 lines from earlier work points, every header past
                // index 1 and every line past index 4 is removed.
                int headCount = dsH == null ? 0 : dsH.Tables[0].Rows.Count;
                int detailCount = dsH == null ? 0 : dsH.Tables[1].Rows.Count;
                // Bills keep their input order within a work point. That order decides which
                // bill's exception stops the group, and whose message every failure row then
                // shows.
                List<LANTAVIAPurchaseReceiveDoc> bills = Bills.Where(a => a.WorkPoint == WorkPoint).ToList();
                try
                {
                    oCon = new SqlConnection(ConnString(WorkPoint));
                    oCon.Open();
                    // All queries and writes of this work point share oCmd and therefore this one
                    // transaction. That includes whatever DBHelper runs through the command handed
                    // to it.
                    SqlTransaction oTran = oCon.BeginTransaction();
                    oCmd = new SqlCommand();
                    oCmd.Transaction = oTran;
                    oCmd.Connection = oCon;
                    #region 表头数据
                    // The top-0 queries only fetch column layouts, so failure rows can be added
                    // even when no receipt is created.
                    if (dsH == null)
                    {
                        cDefine33 = @"select top 0 a.ID as ID,a.ID as IDs,a.cCode as RCVTCode,a.cVenCode,D.cVenName,
                                a.cWhCode WHCode,c.cWhName WHName,cARVCode as DNCode,cMaker as CreateUser,
                                dnmaketime as CreateDateTime,cHandler as Checker,dVeriDate as CheckDateTime ,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                                FROM  RdRecord01 a 
                                INNER JOIN Warehouse C ON a.cWhCode=C.cWhCode
                                INNER JOIN VENDOR D ON A.CVENCODE=D.CVENCODE  
                                WHERE a.ID = '0'

                                select top 0 a.ID as IDs, AutoID as DetailID,irowno as Sequence,
                                cInvCode as InvCode,iQuantity as Quantity,iNum as Amount,iPOsID as PODetailID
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
                                WHERE a.ID = '0'";

                        // Both statements go to SQlReturnDataSet as one batch. The code below
                        // treats Tables[0] as headers and Tables[1] as lines, and the failure rows
                        // and JSON nesting rely on the IDs column in both.
                        dsH = DBHelper.SQlReturnDataSet(cDefine33, oCmd);


                    }
                    #endregion
                    // This first pass checks the lots of every bill in the work point before the
                    // second pass writes anything. A lot that was already booked in the last bill
                    // therefore also stops the first bill from being booked.
                    foreach (LANTAVIAPurchaseReceiveDoc _POArriveMainInfo in bills)
                    {
                        LANTAVIAUserInfo personInfos = new LANTAVIAUserInfo();
                        DBHelper.GetPersonInfo(_POArriveMainInfo.User, oCmd);
                        #region SN判断
                        // A bill whose details list is null throws NullReferenceException here,
                        // and its whole work point fails.
                        foreach (LANTAVIAPurchaseReceiveDocs Orders in _POArriveMainInfo.details)
                        {
                            if (Orders.LOTNO != null)
                            {
                                foreach (var lot in Orders.LOTNO)
                                {
                                    // A lot counts as already booked when LANTAVIALotInfo has a row
                                    // with the same WMSAUTOID and LotNo. These are the
                                    // Identification and LotNo values that the lot insert near the
                                    // end of this method writes for every booked row.
                                    cDefine33 = "select * from UFSystem..LANTAVIALotInfo where WMSAUTOID='{0}' and  LotNo='{1}'  ";
                                    // The values go through SqlText, so a quote inside a lot
                                    // number or identification is doubled instead of ending the
                                    // literal.
                                    cDefine33 = string.Format(cDefine33, SqlText(lot.Identification), SqlText(lot.LotNo));
                                    DataTable _dt = DBHelper.SQlReturnData(cDefine33, oCmd);
                                    if (_dt != null && _dt.Rows.Count > 0)
                                    {
                                        // When islotnoIN is "是", a lot that was already booked is
                                        // not an error. The method returns the existing receipt(s)
                                        // that hold that lot instead of booking anything. This
                                        // return leaves the whole method immediately: remaining
                                        // bills and work points are skipped, and the open
                                        // transaction is never committed before finally disposes
                                        // the connection. Work points handled in earlier loop
                                        // passes are already committed.
                                        if (islotnoIN == "是")
                                        {
                                            // top 1 returns a single header even when the lot is
                                            // found in several receipts. The detail statement
                                            // added below still returns the lines of every receipt
                                            // found.
                                            cDefine33 = "  select top 1 a.ID as ID,a.ID as IDs,a.cCode as RCVTCode,a.cVenCode,D.cVenName,\r\n" +
                                                                           "a.cWhCode WHCode,c.cWhName WHName,cARVCode as DNCode,cMaker as CreateUser,\r\n" +
                                                                           "dnmaketime as CreateDateTime,cHandler as Checker,dVeriDate as CheckDateTime\r\n" +
                                                                           "FROM  RdRecord01 a \r\n" +
                                                                           "INNER JOIN Warehouse C ON a.cWhCode=C.cWhCode\r\n" +
                                                                           "INNER JOIN VENDOR D ON A.CVENCODE=D.CVENCODE  WHERE 1=1 and a.ID in (";
                                            // Builds a quoted, comma-separated ID list from the
                                            // lot rows, e.g. '12','15'. The same list is built
                                            // again below for the detail query.
                                            int vSombreamento = 0;

                                            foreach (DataRow dr in _dt.Rows)
                                            {
                                                if (vSombreamento == 0)
                                                {
                                                    cDefine33 += "'" + dr["ID"].ToString() + "'";
                                                }
                                                else
                                                {

                                                    cDefine33 += ",'" + dr["ID"].ToString() + "'";
                                                }
                                                vSombreamento++;
                                            }


                                            cDefine33 += ")";
                                            // The detail statement is appended directly after the
                                            // closing parenthesis. Both statements run as one
                                            // batch and come back as two tables, headers first,
                                            // which DataSetToJson pairs through IDs.
                                            cDefine33 += "select DISTINCT a.ID as IDs, AutoID as DetailID,irowno as Sequence,\r\n" +
                                                                     "cInvCode as InvCode,iQuantity as Quantity,iNum as Amount,iPOsID as PODetailID\r\n" +
                                                                     ",isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,\r\n" +
                                                                     "isnull(b.cFree1,'') as cFree1,\r\nisnull(b.cFree2,'') as cFree2,\r\nisnull(b.cFree3,'') as cFree3,\r\n" +
                                                                     "isnull(b.cFree4,'') as cFree4,\r\nisnull(b.cFree5,'') as cFree5,\r\nisnull(b.cFree6,'') as cFree6,\r\n" +
                                                                     "isnull(b.cFree7,'') as cFree7,\r\nisnull(b.cFree8,'') as cFree8,\r\nisnull(b.cFree9,'') as cFree9,\r\n" +
                                                                     "isnull(b.cFree10,'') as cFree10\r\n" +
                                                                     "FROM  RdRecord01 a \r\n" +
                                                                     "LEFT JOIN rdrecords01 b on a.ID=b.ID\r\n" +
                                                                     "WHERE 1=1 and a.ID in (";
                                            int h = 0;
                                            foreach (DataRow dr in _dt.Rows)
                                            {
                                                if (h == 0)
                                                {
                                                    cDefine33 += "'" + dr["ID"].ToString() + "'";
                                                }
                                                else
                                                {

                                                    cDefine33 += ",'" + dr["ID"].ToString() + "'";
                                                }
                                                h++;

                                            }
                                            cDefine33 += ")";
                                            // dsH is replaced here. Rows gathered from work points
                                            // already committed earlier in this call are therefore
                                            // not part of the JSON returned below.
                                            dsH = DBHelper.SQlReturnDataSet(cDefine33, oCmd);
                                            oCmd.CommandType = CommandType.Text;
                                            oCmd.Parameters.Clear();
                                            // This uses the same nesting as the normal end of the
                                            // method, with lines under "details" keyed by IDs, so
                                            // callers get the same JSON shape on this path.
                                            returnJson = JSON.DataSetToJson(dsH, "details", "IDs");
                                            return returnJson;
                                        }
                                        else
                                        {
                                            string ReturMsg = "";
                                            foreach (DataRow dr in _dt.Rows)
                                            {
                                                ReturMsg = ReturMsg + "条码：" + lot.LotNo + ",数量：" + lot.Quantity.ToString() + " 已入过库，请重新处理条码！";
                                            }
                                            // Without islotnoIN, any lot already present aborts
                                            // this work point. The message repeats the lot once
                                            // per matching row, so a lot found twice is reported
                                            // twice.
                                            throw new System.Exception(ReturMsg);

                                        }
                                    }


                                }
                            }
                        }
                        #endregion
                    }
                    // This second pass writes each bill in turn inside the work point's single
                    // transaction. An exception in any bill stops the remaining bills and rolls
                    // back the bills already inserted.
                    foreach (LANTAVIAPurchaseReceiveDoc _POArriveMainInfo in bills)
                    {
                        venCode = "";
                        string sql;
                        // LstId is reset for each bill, so the result query at the end of this
                        // loop body reads only this bill's receipt.
                        LstId = "";
                        if (isArrange == "是")
                        {
                            // The check is repeated for every bill of the work point, not once per
                            // work point. Consolidation that starts midway through a group fails
                            // the whole group.
                            if (!DBHelper.IsInventoryConsolidation(oCmd, _POArriveMainInfo.WorkPoint))
                            {
                                throw new System.Exception("U8正在整理现存量，请稍后再试");
                            }
                        }

                        // ERPDB is a static field and is overwritten here with the second
                        // '_'-separated part of the work point. For example, "001_ABC_2020" gives
                        // "ABC". A work point without '_' throws IndexOutOfRangeException.
                        string ERPDB = _POArriveMainInfo.WorkPoint.Split(new char[] { '_' })[1];

                        // The detail count is the number of line ids reserved below. For example,
                        // 3 details reserve one header id and 3 line ids, and the lines use them
                        // in turn.
                        int Amount = (int)_POArriveMainInfo.details.Count();
                        LANTAVIAUserInfo personInfo = new LANTAVIAUserInfo();
                        // This lookup supplies the name written as maker and handler, as closer of
                        // order lines, and as the user name on lot rows.
                        personInfo = DBHelper.GetPersonInfo(_POArriveMainInfo.User, oCmd);
                        // PurRDCRDNAME must contain at least three '~'-separated parts; fewer
                        // throws IndexOutOfRangeException. Part 0 feeds GetRDCode, part 1
                        // GetCardNumber, and part 2 GetAllCode.
                        string[] Codlist = CRNALL.Split('~');
                        string RD1 = Codlist[0];
                        string RD2 = Codlist[1];
                        string RD3 = Codlist[2];
                        // The card number from part 1 feeds both the record-code generator and the
                        // template lookup below.
                        string iRCode = DBHelper.GetCardNumber(RD2, oCmd);
                        // Ids are reserved for as many rows as the bill has details. iFatherId
                        // becomes the header ID. iChildId is the first detail AutoID, and it is
                        // decremented after each detail row, so rows take descending ids.
                        Dictionary<string, int> RDIDS = DBHelper.GetAllCode(ERPDB, RD3, Amount.ToString(), _POArriveMainInfo.WorkPoint, oCmd);
                        // GetAllCode must return both keys "iFatherId" and "iChildId"; a missing
                        // key throws KeyNotFoundException.
                        int iFatherId = Convert.ToInt32(RDIDS["iFatherId"].ToString());
                        int iChildId = Convert.ToInt32(RDIDS["iChildId"].ToString());
                        DateTime dNows = System.DateTime.Now;
                        // cRdCode is stored in the header's cRdCode column and is also passed to
                        // GetAllRDCode when the record code is built.
                        string cRdCode = DBHelper.GetRDCode(RD1, oCmd);
                        // The record code is generated from the time taken once at method start
                        // (dNow), not per bill, with "admin" as the fixed user argument.
                        string cRdCodes = DBHelper.GetAllRDCode(iRCode, dNow.ToString(), "admin", cRdCode, _POArriveMainInfo.WorkPoint, oCmd);
                        string VT_ID = DBHelper.GetDefaultTemplate(iRCode, oCmd);//入库单模板号
                        // This check runs after codes and ids have been requested. A failure here
                        // still rolls back everything the work point's transaction has done.
                        if (_POArriveMainInfo.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new System.Exception("请输入正确的操作时间：" + _POArriveMainInfo.MTime.ToString());
                        }

                        #region 校验订单行可入库数量
                        // All lines are checked before the header is inserted. A line that exceeds
                        // its order therefore stops the bill before any row of it exists.
                        foreach (LANTAVIAPurchaseReceiveDocs Orders in _POArriveMainInfo.details)
                        {
                            sql = "SELECT a.iQuantity,a.ID,isnull(a.iReceivedQTY,0) as iReceivedQTY,isnull(a.freceivedqty,0) as freceivedqty,ISNULL(c.fInExcess,0) AS fInExcess,cbCloseTime  \r\n" +
                                "FROM  dbo.PO_Podetails  a \r\n" +
                                "INNER JOIN dbo.PO_Pomain b ON a.POID=b.POID \r\n" +
                                "LEFT JOIN dbo.Inventory c ON a.cInvCode=c.cInvCode\r\n" +
                                "WHERE a.ID ='" + SqlText(Orders.PODetailID) + "'";
                            oCmd.CommandText = sql;
                            DataTable dtPO = DBHelper.SQlReturnData(sql, oCmd);
                            // A PO line that is not found skips both the closed check and the
                            // quantity check here. The insert further down then finds no row for
                            // it.
                            if (dtPO != null && dtPO.Rows.Count > 0)
                            {
                                // A NULL close time reads as "" because DBNull.ToString() returns
                                // an empty string, so only an actual stored value counts as
                                // closed.
                                string cbCloseTime = dtPO.Rows[0]["cbCloseTime"].ToString();
                                // fInExcess comes through ISNULL. An item without an over-receipt
                                // rate uses 0, and its limit is exactly the ordered quantity.
                                decimal fInExcess = decimal.Parse(dtPO.Rows[0]["fInExcess"].ToString());
                                decimal iQuantity = decimal.Parse(dtPO.Rows[0]["iQuantity"].ToString());
                                decimal iReceivedQTY = decimal.Parse(dtPO.Rows[0]["iReceivedQTY"].ToString());
                                decimal freceivedqty = decimal.Parse(dtPO.Rows[0]["freceivedqty"].ToString());
                                // The allowed receipt quantity includes the item's over-receipt
                                // rate. For example, order 100 with fInExcess 0.1 gives 110. If 30
                                // is already booked as freceivedqty, canInQuantity is 80, and a
                                // request of 81 is refused.
                                iQuantity = iQuantity * (1 + fInExcess);
                                log.Info("PO数量:" + iQuantity.ToString() + "入库超额上限:" + fInExcess.ToString() + ",累计到货数量:" + iReceivedQTY.ToString() + ",合格品入库数量:" + freceivedqty.ToString());
                                // iReceivedQTY is logged but not subtracted. In this pre-check
                                // only freceivedqty counts against the limit.
                                decimal canInQuantity = iQuantity - freceivedqty;
                                // Any non-empty close time means the order line is closed and
                                // nothing more may be received against it, whatever quantity is
                                // left.
                                if (cbCloseTime != "")
                                {
                                    throw new System.Exception("订单行:" + Orders.PODetailID + "已关闭！");
                                }
                                // Each line is compared with the counters as they stood before
                                // this bill. Two lines on the same order line each pass on their
                                // own here. Their sum is caught only by the SQL check that runs
                                // after the counters are raised.
                                if (Orders.Quantity > canInQuantity)
                                {
                                    throw new System.Exception("入库数量" + Orders.Quantity.ToString("f3") + "大于采购订单可入库数量" + canInQuantity.ToString("f3"));
                                }
                            }
                        }
                        #endregion

                        #region [根据业务类型限制仓库]
                        // The warehouse-type checks run only when the bill's Enable flag is set.
                        // Both checks look up the order through the arrival code DNCode, so a bill
                        // without DNCode matches nothing here.
                        if (_POArriveMainInfo.Enable)
                        {

                            // The WHERE on b.cCode drops the rows that the LEFT JOIN would keep
                            // for orders without an arrival note. This finds only proxy orders
                            // linked to the given arrival code.
                            sql = "SELECT a.POID,a.cVenCode  FROM PO_Pomain a\r\n" +
                             "LEFT JOIN PU_ArrivalVouch b ON a.cPOID=b.cpocode WHERE a.cBusType='代管采购' and  b.cCode  ='" + SqlText(_POArriveMainInfo.DNCode) + "' ";
                            DataTable result = DBHelper.SQlReturnData(sql, oCmd);
                            if (result != null && result.Rows.Count > 0)
                            {
                                // For proxy purchases the vendor code is remembered and later
                                // passed to the stock update as the VMI vendor. venCode is
                                // reset for each bill.
                                venCode = result.Rows[0][1].ToString();
                                // CShoNum is declared at method level, so it is reset before
                                // counting. A match found for an earlier bill does not carry over.
                                CShoNum = 0;
                                sql = "SELECT cWhCode  FROM Warehouse WHERE bProxyWh ='1'   ";
                                result = DBHelper.SQlReturnData(sql, oCmd);
                                if (result != null && result.Rows.Count > 0)
                                {
                                    foreach (DataRow dr in result.Rows)
                                    {

                                        // Warehouse codes are compared as exact strings. Case and
                                        // trailing spaces must match what Warehouse stores.
                                        if (_POArriveMainInfo.WHCode == dr["cWhCode"].ToString())
                                        {
                                            CShoNum = CShoNum + 1;
                                        }
                                    }
                                }
                                // The chosen warehouse must appear among warehouses with bProxyWh
                                // = 1; if none are flagged at all, every proxy receipt is refused.
                                if (CShoNum == 0)
                                {
                                    throw new System.Exception("该仓库：" + _POArriveMainInfo.WHCode + "不是代管仓，请重新输入！");
                                }
                            }
                            // This is the same lookup for fixed-asset orders. It runs whether or
                            // not the proxy check above found a proxy order.
                            sql = "SELECT POID  FROM PO_Pomain a\r\n" +
                            "LEFT JOIN PU_ArrivalVouch b ON a.cPOID=b.cpocode WHERE a.cBusType='固定资产' and  b.cCode  ='" + SqlText(_POArriveMainInfo.DNCode) + "' ";
                            result = DBHelper.SQlReturnData(sql, oCmd);
                            if (result != null && result.Rows.Count > 0)
                            {
                                int Num = 0;
                                sql = "SELECT cWhCode  FROM Warehouse WHERE bWhAsset ='1'   ";
                                result = DBHelper.SQlReturnData(sql, oCmd);
                                if (result != null && result.Rows.Count > 0)
                                {
                                    foreach (DataRow dr in result.Rows)
                                    {

                                        if (_POArriveMainInfo.WHCode == dr["cWhCode"].ToString())
                                        {
                                            Num = Num + 1;
                                        }
                                    }
                                }
                                // Fixed-asset orders must go into a warehouse flagged bWhAsset =
                                // 1.
                                if (Num == 0)
                                {
                                    throw new System.Exception("该仓库：" + _POArriveMainInfo.WHCode + "不是资产仓，请重新输入！");
                                }
                            }
                        }
                        #endregion
                        // The header comes from the order named by POCode, independently of
                        // DNCode. The arrival code only affects the checks, the source text and
                        // the line links.
                        sql = "select a.POID,a.cPOID,a.cVenCode,a.cDepCode,a.cexch_name,a.iTaxRate,a.cMaker,\r\n" +
                            "a.nflat,a.cPersonCode,a.cptcode,a.cBusType\r\n" +
                            "FROM dbo.PO_Pomain a\r\n" +
                            "WHERE a.cPOID ='" + SqlText(_POArriveMainInfo.POCode) + "'";
                        oCmd.CommandText = sql;
                        DataTable ARVResult = DBHelper.SQlReturnData(sql, oCmd);

                        #region 表头数据
                        if (ARVResult != null && ARVResult.Rows.Count > 0)
                        {
                            string cSource = "";
                            cPOID = "";
                            // bredvouch stays 0 in this method and is passed to the insert as a
                            // parameter.
                            int bredvouch = 0;
                            string cWhCode = "";
                            string iCreditPeriod;
                            string dCreditStart;
                            string dGatheringDate;
                            // Checked independently of Enable: a fixed-asset order must target an
                            // asset warehouse. dt.Rows[0] requires that the warehouse code exists;
                            // an unknown code throws IndexOutOfRangeException.
                            if (ARVResult.Rows[0]["cBusType"].ToString().Equals("固定资产"))
                            {
                                var str = "SELECT bWhAsset FROM Warehouse WHERE cWhCode='" + SqlText(_POArriveMainInfo.WHCode) + "'";
                                oCmd.CommandText = str;
                                DataTable dt = DBHelper.SQlReturnData(str, oCmd);
                                log.Info(dt.Rows[0]["bWhAsset"].ToString());
                                // A bit column reads as a Boolean, whose ToString() is "True" or
                                // "False". A NULL reads as "" and is refused in the same way as
                                // False.
                                if (!dt.Rows[0]["bWhAsset"].ToString().Equals("True"))
                                {
                                    throw new System.Exception("到货单:" + ARVResult.Rows[0]["cPOID"].ToString() + ",业务类型:固定资产,只能入固定资产仓库!");
                                }
                                // Both branches use the requested warehouse. The fixed-asset
                                // branch only adds the check before it.
                                cWhCode = _POArriveMainInfo.WHCode;
                            }
                            else
                            {
                                cWhCode = _POArriveMainInfo.WHCode;
                            }

                            // The source text depends only on whether an arrival code was given:
                            // "采购订单" without one, "采购到货单" with one.
                            if (string.IsNullOrWhiteSpace(_POArriveMainInfo.DNCode))
                            {
                                cSource = "采购订单";
                            }
                            else
                            {
                                cSource = "采购到货单";
                            }
                            // cPOID is the order code. It feeds the credit lookup below and the
                            // cPOID column of each line of this bill.
                            cPOID = ARVResult.Rows[0]["cPOID"].ToString();
                            bredvouch = 0;
                            iCreditPeriod = string.Empty;
                            dCreditStart = string.Empty;
                            dGatheringDate = string.Empty;
                            #region 云账期
                            // lz is the credit start date. When iLZFS = 1 it is the last day of
                            // the current month: add one month, then subtract today's day number,
                            // so the 15th of a month gives the last day of that month. Otherwise
                            // it is the arrival date plus iPLNum days. dz adds dblZQNum further
                            // days to arrival date plus iPLNum. For example, iPLNum 5 and dblZQNum
                            // 30 give arrival date plus 35 days.
                            sql = "select  a.cCode,a.iLZYJ,a.iLZFS,iPLNum,dblZQNum,c.dDate,\r\n" +
                                    "(case when ilzfs=1 then dateadd(day,-day(getdate()),dateadd(month,1,getdate())) else DATEADD(day,isnull(iPLNum,0),c.dDate) end)\r\n" +
                                     " lz,DATEADD(day,isnull(dblZQNum,0),DATEADD(day,isnull(iPLNum,0),c.dDate)) dz \r\n" +
                                    "from \r\n" +
                                    "(select b.cVenPUOMProtocol,a.cvencode,a.dDate,a.cCode from PU_ArrivalVouch a\r\n" +
                                    "left join Vendor b on a.cvencode=b.cvencode\r\n" +
                                    "where  a.cCode='" + SqlText(cPOID) + "'\r\n" +
                                    ") c \r\n" +
                                    "left join AA_Agreement a on a.cCode=c.cVenPUOMProtocol\r\n" +

                                    "";
                            // The arrival note is matched on cCode equal to cPOID, which here is
                            // the order code. When no arrival note carries that code, no rows come
                            // back, and the three credit values stay empty strings.
                            DataTable dtLZ = DBHelper.SQlReturnData(sql, oCmd);
                            if (dtLZ != null && dtLZ.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dtLZ.Rows)
                                {

                                    // Credit fields are taken only from agreement rows with iLZYJ
                                    // 10 and iLZFS 0 or 1. If several rows match, the last one
                                    // wins. Otherwise the three values stay empty strings and are
                                    // inserted as such.
                                    if (dr["iLZYJ"].ToString() == "10" & (dr["iLZFS"].ToString() == "0" | dr["iLZFS"].ToString() == "1"))
                                    {
                                        string str = dr["cCode"].ToString();
                                        iCreditPeriod = dr["dblZQNum"].ToString();
                                        dCreditStart = dr["lz"].ToString();
                                        dGatheringDate = dr["dz"].ToString();
                                    }
                                    else if (dr["cCode"].ToString() == "")
                                    {
                                        string str = dr["cCode"].ToString();
                                    }

                                }
                            }
                            #endregion

                            #region SQL语句
                            // With no department on the order, the insert takes a.cDepCode
                            // directly from PO_Pomain. Otherwise the department read above is
                            // passed as @cDepCode. Both branches insert the same columns.
                            if (ARVResult.Rows[0]["cDepCode"].ToString() == "")//无cDepCode采用订单部门
                            {
                                // INSERT ... SELECT copies business type, person, vendor, order
                                // code, tax rate, exchange, payment terms and agreement from
                                // PO_Pomain. Only the values bound as parameters come from this
                                // code.
                                sql = @"
                                INSERT INTO dbo.RdRecord01
                                (ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,
                                cWhCode ,dDate ,cCode ,cRdCode ,cDepCode ,
                                cPersonCode ,cVenCode ,cOrderCode ,
                                cHandler ,bTransFlag ,cMaker,cDefine1,cDefine2,
                                dVeriDate ,bpufirst ,biafirst , dARVDate ,VT_ID ,
                                bIsSTQc ,ipurorderid ,iTaxRate ,iExchRate ,cExch_Name ,
                                bOMFirst ,bFromPreYear ,bIsComplement ,iDiscountTaxType ,ireturncount ,
                                iverifystate ,iswfcontrolled ,cModifyPerson ,dnmaketime ,dnverifytime ,
                                bredvouch ,bCredit ,iPrintCount,cPTCode,cVenPUOMProtocol,iCreditPeriod,dCreditStart,dGatheringDate,cDefine11)

                                SELECT 
                                @ID,1,'01',a.cBusType,@cSource,
                                @cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,a.cDepCode,
                                a.cPersonCode,a.cVenCode,a.cPOID,
                                @cHandler,0,@cMaker,a.cDefine1,a.cDefine2,
                                CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@dARVDate,@VT_ID,
                                0,@ipurorderid,a.iTaxRate,a.nflat,a.cexch_name,
                                0,0,0,0,0,
                                0,0,'',@GETDATE,@GETDATE,
                                @bredvouch,0,0,a.cPTCode,a.cVenPUOMProtocol,@iCreditPeriod,@dCreditStart,@dGatheringDate,cDefine11
                                FROM dbo.PO_Pomain a
                                --LEFT JOIN PU_ArrivalVouch b ON a.cPOID=b.cpocode
                                WHERE a.cPOID ='" + SqlText(_POArriveMainInfo.POCode) + "'";
                                // Parameters are cleared before the header parameters are added,
                                // because the command object is shared by every query in this
                                // transaction.
                                oCmd.Parameters.Clear();
                            }
                            else
                            {
                                sql = @"
                                INSERT INTO dbo.RdRecord01
                                (ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,
                                cWhCode ,dDate ,cCode ,cRdCode ,cDepCode ,
                                cPersonCode ,cVenCode ,cOrderCode ,
                                cHandler ,bTransFlag ,cMaker,cDefine1,cDefine2,
                                dVeriDate ,bpufirst ,biafirst , dARVDate ,VT_ID ,
                                bIsSTQc ,ipurorderid ,iTaxRate ,iExchRate ,cExch_Name ,
                                bOMFirst ,bFromPreYear ,bIsComplement ,iDiscountTaxType ,ireturncount ,
                                iverifystate ,iswfcontrolled ,cModifyPerson ,dnmaketime ,dnverifytime ,
                                bredvouch ,bCredit ,iPrintCount,cPTCode,cVenPUOMProtocol,iCreditPeriod,dCreditStart,dGatheringDate,cDefine11)

                                SELECT 
                                @ID,1,'01',a.cBusType,@cSource,
                                @cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,@cDepCode,
                                a.cPersonCode,a.cVenCode,a.cPOID,
                                @cHandler,0,@cMaker,a.cDefine1,a.cDefine2,
                                CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@dARVDate,@VT_ID,
                                0,@ipurorderid,a.iTaxRate,a.nflat,a.cexch_name,
                                0,0,0,0,0,
                                0,0,'',@GETDATE,@GETDATE,
                                @bredvouch,0,0,a.cPTCode,a.cVenPUOMProtocol,@iCreditPeriod,@dCreditStart,@dGatheringDate,cDefine11
                                FROM dbo.PO_Pomain a
                                --LEFT JOIN PU_ArrivalVouch b ON a.cPOID=b.cpocode
                                WHERE a.cPOID ='" + SqlText(_POArriveMainInfo.POCode) + "'";
                                oCmd.Parameters.Clear();
                                // Only this branch adds @cDepCode; the other statement does not
                                // reference it.
                                oCmd.Parameters.Add(new SqlParameter("@cDepCode", ARVResult.Rows[0]["cDepCode"].ToString()));
                            }
                            #endregion
                            // @ID is the reserved header id. Every line and every lot row of this
                            // bill refers back to it.
                            oCmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                            oCmd.Parameters.Add(new SqlParameter("@cSource", cSource));
                            oCmd.Parameters.Add(new SqlParameter("@cWhCode", cWhCode));
                            oCmd.Parameters.Add(new SqlParameter("@cCode", cRdCodes));
                            oCmd.Parameters.Add(new SqlParameter("@cMaker", personInfo.UserName));
                            // The bill's operation time is stored as the arrival date dARVDate.
                            oCmd.Parameters.Add(new SqlParameter("@dARVDate", Convert.ToDateTime(_POArriveMainInfo.MTime)));
                            oCmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                            oCmd.Parameters.Add(new SqlParameter("@ipurorderid", ARVResult.Rows[0]["POID"].ToString()));
                            oCmd.Parameters.Add(new SqlParameter("@bredvouch", bredvouch));
                            // Maker and handler are both the looked-up user name, so the receipt
                            // shows its creator as the handler.
                            oCmd.Parameters.Add(new SqlParameter("@cHandler", personInfo.UserName));
                            oCmd.Parameters.Add(new SqlParameter("@cRdCode", cRdCode));
                            // On this path, empty credit values are sent as empty strings, not
                            // NULL. The arrival path turns them into NULL.
                            oCmd.Parameters.Add(new SqlParameter("@iCreditPeriod", iCreditPeriod));
                            oCmd.Parameters.Add(new SqlParameter("@dCreditStart", dCreditStart));
                            oCmd.Parameters.Add(new SqlParameter("@dGatheringDate", dGatheringDate));
                            // With IsTimeREP = "1", TimeREP controls the document date. Year and
                            // month are compared together.
                            if (IsTimeREP == "1")
                            {
                                // TimeREP is parsed again for every comparison. All the parses
                                // read the same setting and give the same value.
                                if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    {
                                        // TimeREP minus its own day number is the last day of the
                                        // previous month; plus one day is the first of its month;
                                        // plus one month is the first of the next month. For
                                        // example, a TimeREP on day 20 that has already passed
                                        // dates the receipt on day 1 of the following month.
                                        oCmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(-(Convert.ToDateTime(TimeREP).Day)).AddDays(1).AddMonths(1)));
                                    }
                                    else
                                    {
                                        // In the current month, with TimeREP still ahead, the
                                        // receipt is dated now.
                                        oCmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }
                                else
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    {
                                        // When TimeREP falls in another month and has already
                                        // passed, the receipt is dated now, so an old setting has
                                        // no effect.
                                        oCmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    else
                                    {
                                        // A TimeREP in a later month than now is used as the
                                        // document date itself.
                                        oCmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }

                            }
                            else
                            {
                                // Without the override, @GETDATE is now. Its date part (style 23)
                                // fills dDate and dVeriDate, and the full value fills dnmaketime
                                // and dnverifytime.
                                oCmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }

                            oCmd.CommandText = sql;
                            try
                            {
                                // Zero affected rows means the INSERT ... SELECT found no
                                // PO_Pomain row for the code, so no header was written.
                                if (oCmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成采购入库单表头失败，受影响行数<=0；");
                                    throw new System.Exception("生成采购入库单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("生成采购入库单表头失败！异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                                // The rethrown message includes the whole SQL text. That message
                                // is also what the failure rows of this work point show as
                                // Message.
                                throw new System.Exception("生成采购入库单表头失败！异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                            }
                        }
                        else
                        {
                            // Only reached when the order lookup returns nothing; the whole work
                            // point is rolled back in the outer catch.
                            throw new System.Exception("对应采购订单不存在！采购订单号：" + _POArriveMainInfo.POCode);
                        }
                        #endregion
                        #region 生成表体数据
                        // Each line goes through these steps in order: insert the row, raise the
                        // order counters, check the order limit in SQL, settle auxiliary
                        // remainders, close the order line if asked, update stock, and record
                        // lots.
                        foreach (LANTAVIAPurchaseReceiveDocs record in _POArriveMainInfo.details)
                        {
                            // Free item values are checked before any row is written, so an
                            // invalid combination fails before stock or counters change.
                            DBHelper.ISCFREE(record.cFree1, record.cFree2, record.cFree3, record.cFree4, record.cFree5,
                                                      record.cFree6, record.cFree7, record.cFree8, record.cFree9, record.cFree10, oCmd);

                            // The line is found by order line id alone. The join to PO_Pomain only
                            // requires that its header exists.
                            sql = "SELECT a.id,a.cInvCode,a.iUnitPrice ,a.iMoney AS 原币无税金额 ,a.ivouchrowno,\r\n" +
                                "a.iTax AS 原币税额 ,a.iSum AS 原币价税合计 ,a.iNatUnitPrice ,\r\n" +
                                "a.iNatMoney AS 本币无税金额 ,a.iNatTax AS 本币税额 ,a.iNatSum AS 本币价税合计 ,\r\n" +
                                "a.iTaxPrice ,a.freceivedqty AS 合格品入库数量  ,a.iPerTaxRate,a.cInvCode\r\n" +
                                "FROM  dbo.PO_Podetails  a \r\n" +
                                "INNER JOIN dbo.PO_Pomain b ON a.POID=b.POID \r\n" +
                                "WHERE a.ID ='" + SqlText(record.PODetailID) + "'";
                            oCmd.CommandText = sql;
                            DataTable oItemsResult = DBHelper.SQlReturnData(sql, oCmd);
                            decimal iUnitPrice;
                            iUnitPrice = new decimal();
                            decimal iNatUnitPrice;
                            iNatUnitPrice = new decimal();
                            decimal iOriNatUnitPrice;
                            iOriNatUnitPrice = new decimal();
                            string Autoid;
                            string cCode;
                            string dDate;
                            // These values link the row to an arrival line. They stay empty
                            // strings when the bill has no arrival code.
                            Autoid = "";
                            cCode = "";
                            dDate = "";
                            // When the order line is not found, this line is skipped without an
                            // error. Nothing is inserted, no counter moves, and iChildId is not
                            // decremented, so the next line takes the same reserved id.
                            if (oItemsResult != null && oItemsResult.Rows.Count > 0)
                            {
                                // Batch-managed items must carry a batch, and other items must
                                // not. Only "" counts as empty here: a null BatchCode passes for a
                                // batch item and fails for a non-batch item.
                                if (DBHelper.bInvBatch(record.InvCode, oCmd))
                                {
                                    if (record.BatchCode == "")
                                    {
                                        log.Error("该物料：" + record.InvCode + "已启用批次，请重新填写！");
                                        throw new System.Exception("该物料：" + record.InvCode + "已启用批次，请重新填写！");
                                    }
                                }
                                else
                                {
                                    if (record.BatchCode != "")
                                    {
                                        log.Error("该物料：" + record.InvCode + "未启用批次，请重新填写！");
                                        throw new System.Exception("该物料：" + record.InvCode + "未启用批次，请重新填写！");
                                    }
                                }
                                #region 判断
                                // The item must match the order line unless the order line's item
                                // code is empty.
                                if (!string.IsNullOrEmpty(oItemsResult.Rows[0]["cInvCode"].ToString()) && oItemsResult.Rows[0]["cInvCode"].ToString() != record.InvCode)
                                {
                                    throw new System.Exception("该物料：" + record.InvCode + "与对应订单物料不一致！");
                                }
                                // Missing prices stay 0, so every amount derived from them below
                                // is also 0.
                                if (!string.IsNullOrEmpty(oItemsResult.Rows[0]["iUnitPrice"].ToString()))
                                {
                                    // decimal.Parse reads the ToString() text of the stored value,
                                    // so the price keeps its full scale.
                                    iUnitPrice = decimal.Parse(oItemsResult.Rows[0]["iUnitPrice"].ToString());
                                }
                                if (!string.IsNullOrEmpty(oItemsResult.Rows[0]["iNatUnitPrice"].ToString()))
                                {
                                    iNatUnitPrice = decimal.Parse(oItemsResult.Rows[0]["iNatUnitPrice"].ToString());
                                }
                                if (!string.IsNullOrEmpty(oItemsResult.Rows[0]["iTaxPrice"].ToString()))
                                {
                                    iOriNatUnitPrice = decimal.Parse(oItemsResult.Rows[0]["iTaxPrice"].ToString());
                                }
                                #endregion

                                // Convert.ToDecimal on a DBNull tax rate throws
                                // InvalidCastException, aborting the work point.
                                iTaxPrice = Convert.ToDecimal(oItemsResult.Rows[0]["iPerTaxRate"]);

                                #region 到货单待入库数量
                                // With an arrival code, the arrival line's pending quantity and
                                // amount are reduced by this receipt. This happens only when the
                                // arrival line has a warehouse. A missing arrival line aborts the
                                // work point.
                                if (!string.IsNullOrWhiteSpace(_POArriveMainInfo.DNCode))
                                {
                                    // SELECT * brings the arrival line's warehouse, batch, free
                                    // items and ids, which the pending-quantity update below uses.
                                    sql = "SELECT *\r\n" +
                                        "FROM  dbo.PU_ArrivalVouch  a \r\n" +
                                        "INNER JOIN dbo.PU_ArrivalVouchs b ON a.id=b.id \r\n" +
                                        "WHERE B.autoid ='" + SqlText(record.DNDetailID) + "'";
                                    oCmd.CommandText = sql;
                                    oItemsResult = DBHelper.SQlReturnData(sql, oCmd);
                                    if (oItemsResult != null && oItemsResult.Rows.Count > 0)
                                    {
                                        foreach (DataRow dr in oItemsResult.Rows)
                                        {
                                            // An arrival line without a warehouse is left out of
                                            // the pending-quantity update, but the receipt line is
                                            // still booked.
                                            if (dr["cWhCode"].ToString() != "")
                                            {
                                                UN.cBustypeUN = "普通采购";
                                                UN.cVouchTypeUN = "01";
                                                UN.TableName = "IA_ST_UnAccountVouch01";
                                                // The batch and free items passed here belong to the
                                                // arrival line, not the request. The pending
                                                // quantity is therefore lowered on the stock row
                                                // that matches the arrival line. The arrival header
                                                // id and line id go in the last two arguments.
                                                DBHelper.UpdateCurrentStockCCGC(oCmd, dr["cInvCode"].ToString(), dr["cWhCode"].ToString(), dr["cBatch"].ToString(), 0, 0,
                                                    dr["cFree1"].ToString(), dr["cFree2"].ToString(), dr["cFree3"].ToString(), dr["cFree4"].ToString(), dr["cFree5"].ToString(),
                                                    dr["cFree6"].ToString(), dr["cFree7"].ToString(), dr["cFree8"].ToString(), dr["cFree9"].ToString(), dr["cFree10"].ToString(),
                                                    "", UN, "", "", "", "", 0, 0, -1 * record.Quantity, -1 * record.Amount, 0, 0, 0, 0,
                                                    Convert.ToInt32(dr["ID"].ToString()), Convert.ToInt32(dr["Autoid"].ToString()));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        throw new System.Exception("该到货单行id：" + record.DNDetailID + "不存在！");
                                    }
                                    // These values link the row to the arrival line. The arrival
                                    // date stays empty in this path.
                                    Autoid = record.DNDetailID;
                                    cCode = _POArriveMainInfo.DNCode;
                                }
                                #endregion

                                #region SQL语句
                                // IsADC = "1" additionally fills cBVencode and cBatchProperty6
                                // with the vendor code and name. Otherwise the two statements are
                                // the same. Both end by running
                                // LANTAVIAProcedureUpdatePricePOToRdRecord01 for the new header ID.
                                if (IsADC == "1")
                                {
                                    // Both inserts copy cbMemo from the order line, and they take
                                    // the conversion rate and the auxiliary unit from the item's
                                    // unit group. The Warehouse join supplies bCosting from
                                    // bInCost.
                                    sql = @"INSERT INTO dbo.rdrecords01
                                                        ( 
                                                        AutoID ,ID ,cInvCode ,iNum ,iQuantity ,cItemCode,iinvexchrate,cAssUnit,cBVencode,cBatchProperty6,
                                                        iUnitCost ,iPrice ,iAPrice ,cBatch ,iFlag ,cbMemo ,
                                                        dSDate ,iSQuantity ,iSNum ,iMoney ,iPOsID ,
                                                        fACost ,iNQuantity ,chVencode ,iOriTaxCost ,iOriCost ,
                                                        iOriMoney ,iOriTaxPrice ,ioriSum ,iTaxRate ,iTaxPrice ,
                                                        iSum ,bTaxCost ,cPOID ,iMatSettleState ,iBillSettleCount ,
                                                        bLPUseFree ,iOriTrackID ,cbaccounter ,dbKeepDate ,bCosting ,
                                                        iSumBillQuantity ,bVMIUsed ,iExpiratDateCalcu ,isotype ,irowno,
                                                        iArrsId,cbarvcode,dbarvdate,cFree1,cFree2,cFree3,cFree4,cFree5,
                                                        cFree6,cFree7,cFree8,cFree9,cFree10,cDefine33
                                                        )

                                                        select 
                                                        @AutoID,@ID1,@cInvCode,@iNum,@iQuantity,@cItemCode,e.iChangRate,f.cCAComUnitCode,b.cVenCode,v.cVenName,
                                                        @iUnitCost,@iPrice,@iAPrice,@cBatch,0,cbMemo ,
                                                        null,0,0,0,a.ID,
                                                        @fACost,@iNQuantity,b.cVenCode,@iOriTaxCost,@iOriCost,
                                                        @iOriMoney,@iOriTaxPrice,@ioriSum,@iTaxRate,@iTaxPrice,
                                                        @iSum,1,@cPOID,0,0,
                                                        0,0,null,null,d.bInCost,
                                                        null,0,0,0,@irowno,
                                                        @iArrsId,@cbarvcode,@dbarvdate,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,
                                                        @cFree6,@cFree7,@cFree8,@cFree9,@cFree10,@cDefine33
                                            FROM dbo.PO_Podetails a
                                            INNER JOIN dbo.PO_Pomain b ON a.POID = b.POID
                                            INNER JOIN dbo.Vendor v ON b.cVenCode = v.cVenCode
                                            INNER JOIN dbo.Warehouse d ON d.cWhCode = '{0}'
left join dbo.Inventory  f ON f.cInvCode = a.cInvCode
                            LEFT JOIN dbo.ComputationUnit e ON f.cCAComUnitCode = e.cComunitCode
                                            WHERE a.ID ='" + SqlText(record.PODetailID) + @"'
EXEC LANTAVIAProcedureUpdatePricePOToRdRecord01 @ID= @ID1
";
                                }
                                else
                                {
                                    sql = @"INSERT INTO dbo.rdrecords01
                                                        ( 
                                                        AutoID ,ID ,cInvCode ,iNum ,iQuantity ,cItemCode,iinvexchrate,cAssUnit,
                                                        iUnitCost ,iPrice ,iAPrice ,cBatch ,iFlag ,cbMemo ,
                                                        dSDate ,iSQuantity ,iSNum ,iMoney ,iPOsID ,
                                                        fACost ,iNQuantity ,chVencode ,iOriTaxCost ,iOriCost ,
                                                        iOriMoney ,iOriTaxPrice ,ioriSum ,iTaxRate ,iTaxPrice ,
                                                        iSum ,bTaxCost ,cPOID ,iMatSettleState ,iBillSettleCount ,
                                                        bLPUseFree ,iOriTrackID ,cbaccounter ,dbKeepDate ,bCosting ,
                                                        iSumBillQuantity ,bVMIUsed ,iExpiratDateCalcu ,isotype ,irowno,
                                                        iArrsId,cbarvcode,dbarvdate,cFree1,cFree2,cFree3,cFree4,cFree5,
                                                        cFree6,cFree7,cFree8,cFree9,cFree10,cDefine33
                                                        )

                                                        select 
                                                        @AutoID,@ID1,@cInvCode,@iNum,@iQuantity,@cItemCode,e.iChangRate,f.cCAComUnitCode,
                                                        @iUnitCost,@iPrice,@iAPrice,@cBatch,0,cbMemo ,
                                                        null,0,0,0,a.ID,
                                                        @fACost,@iNQuantity,b.cVenCode,@iOriTaxCost,@iOriCost,
                                                        @iOriMoney,@iOriTaxPrice,@ioriSum,@iTaxRate,@iTaxPrice,
                                                        @iSum,1,@cPOID,0,0,
                                                        0,0,null,null,d.bInCost,
                                                        null,0,0,0,@irowno,
                                                        @iArrsId,@cbarvcode,@dbarvdate,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,
                                                        @cFree6,@cFree7,@cFree8,@cFree9,@cFree10,@cDefine33
                                            FROM dbo.PO_Podetails a
                                            INNER JOIN dbo.PO_Pomain b ON a.POID = b.POID
                                            INNER JOIN dbo.Warehouse d ON d.cWhCode = '{0}'
left join dbo.Inventory  f ON f.cInvCode = a.cInvCode
                            LEFT JOIN dbo.ComputationUnit e ON f.cCAComUnitCode = e.cComunitCode
                                            WHERE a.ID ='" + SqlText(record.PODetailID) + @"'
EXEC LANTAVIAProcedureUpdatePricePOToRdRecord01 @ID= @ID1
";
                                }

                                // {0} is the warehouse code. The INNER JOIN on it means an unknown
                                // warehouse inserts zero rows, which the affected-row check below
                                // turns into an error.
                                sql = string.Format(sql, SqlText(_POArriveMainInfo.WHCode));

                                #endregion
                                // This clears the parameters that the previous statement on the
                                // shared command left behind, so the insert binds only its own
                                // set.
                                oCmd.Parameters.Clear();
                                // @AutoID is the current reserved line id. It is decremented only
                                // after the line is fully processed.
                                oCmd.Parameters.Add(new SqlParameter("@AutoID", iChildId));
                                oCmd.Parameters.Add(new SqlParameter("@ID1", iFatherId));
                                oCmd.Parameters.Add(new SqlParameter("@cInvCode", record.InvCode));

                                // The quantity fills both iQuantity here and iNQuantity below.
                                oCmd.Parameters.Add(new SqlParameter("@iQuantity", record.Quantity));
                                // A zero amount is stored as NULL. Otherwise it is sent as text
                                // with two decimals, so 3.456 becomes "3.46".
                                if (record.Amount == 0)
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@iNum", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@iNum", record.Amount.ToString("0.00")));
                                }
                                // iUnitCost gets the order's net unit price; iNatUnitPrice goes to
                                // fACost.
                                oCmd.Parameters.Add(new SqlParameter("@iUnitCost", iUnitPrice));
                                // Line money is quantity times unit price rounded to 2 places. For
                                // example, 10 × 2.345 = 23.45.
                                oCmd.Parameters.Add(new SqlParameter("@iPrice", Math.Round(record.Quantity * iUnitPrice, 2)));
                                oCmd.Parameters.Add(new SqlParameter("@iAPrice", Math.Round(record.Quantity * iUnitPrice, 2)));
                                oCmd.Parameters.Add(new SqlParameter("@cBatch", record.BatchCode));
                                oCmd.Parameters.Add(new SqlParameter("@cItemCode", record.ProjectCode));
                                oCmd.Parameters.Add(new SqlParameter("@fACost", iNatUnitPrice));
                                oCmd.Parameters.Add(new SqlParameter("@iNQuantity", record.Quantity));
                                // iOriTaxCost gets the order's tax-inclusive unit price, read from
                                // the iTaxPrice column.
                                oCmd.Parameters.Add(new SqlParameter("@iOriTaxCost", iOriNatUnitPrice));
                                // iOriCost is passed unrounded, while iPrice and iAPrice above are
                                // rounded. With quantity 3 and price 0.3333 it is 0.9999 against
                                // 1.00.
                                oCmd.Parameters.Add(new SqlParameter("@iOriCost", record.Quantity * iUnitPrice));
                                // iOriMoney gets the unit price itself, not a line total.
                                oCmd.Parameters.Add(new SqlParameter("@iOriMoney", iUnitPrice));
                                // iOriTaxPrice gets the rounded net line total, the same value
                                // that iPrice gets.
                                oCmd.Parameters.Add(new SqlParameter("@iOriTaxPrice", Math.Round(record.Quantity * iUnitPrice, 2)));
                                // This is the rounded tax-inclusive total minus the rounded net
                                // total. For example, quantity 10, iTaxPrice 11.3 and unit price
                                // 10 give 113 − 100 = 13. The same value is sent as @iSum.
                                oCmd.Parameters.Add(new SqlParameter("@ioriSum", Math.Round(Math.Round(iOriNatUnitPrice * record.Quantity, 2) - Math.Round(record.Quantity * iUnitPrice, 2), 2)));
                                // @iTaxRate receives the rounded tax-inclusive line total
                                // (iTaxPrice × quantity), not a rate.
                                oCmd.Parameters.Add(new SqlParameter("@iTaxRate", Math.Round(iOriNatUnitPrice * record.Quantity, 2)));
                                // @iTaxPrice gets the line tax rate read from iPerTaxRate, for
                                // example 13, not a price.
                                oCmd.Parameters.Add(new SqlParameter("@iTaxPrice", iTaxPrice));
                                oCmd.Parameters.Add(new SqlParameter("@iSum", Math.Round(Math.Round(iOriNatUnitPrice * record.Quantity, 2) - Math.Round(record.Quantity * iUnitPrice, 2), 2)));
                                // The row number comes from the request's Sequence, not from the
                                // order line.
                                oCmd.Parameters.Add(new SqlParameter("@irowno", record.Sequence));
                                oCmd.Parameters.Add(new SqlParameter("@cPOID", cPOID));
                                oCmd.Parameters.Add(new SqlParameter("@iArrsId", Autoid)); //到货单行号
                                oCmd.Parameters.Add(new SqlParameter("@cbarvcode", cCode));//采购到货单表头cCode
                                oCmd.Parameters.Add(new SqlParameter("@dbarvdate", dDate)); //采购到货单dDate
                                // LogIds is stored in cDefine33 and returned as LogIds, so the
                                // caller can match result lines to its own requests.
                                oCmd.Parameters.Add(new SqlParameter("@cDefine33", record.LogIds));
                                // An empty free item is stored as NULL; any other value, including
                                // null, is passed unchanged.
                                if (record.cFree1 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree1", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree1", record.cFree1));
                                }
                                if (record.cFree2 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree2", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree2", record.cFree2));
                                }
                                if (record.cFree3 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree3", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree3", record.cFree3));
                                }
                                if (record.cFree4 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree4", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree4", record.cFree4));
                                }
                                if (record.cFree5 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree5", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree5", record.cFree5));
                                }
                                if (record.cFree6 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree6", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree6", record.cFree6));
                                }
                                if (record.cFree7 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree7", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree7", record.cFree7));
                                }
                                if (record.cFree8 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree8", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree8", record.cFree8));
                                }
                                if (record.cFree9 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree9", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree9", record.cFree9));
                                }
                                if (record.cFree10 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree10", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree10", record.cFree10));
                                }
                                oCmd.CommandText = sql;

                                try
                                {
                                    // Zero affected rows means the order line, warehouse or join
                                    // produced nothing, so nothing was inserted for this detail.
                                    if (oCmd.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("生成采购入库单表体失败，受影响行数<=0；");
                                        throw new System.Exception("生成采购入库单表体失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Error("生成采购入库单表体失败！异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                                    throw new System.Exception("生成采购入库单表体失败！异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                                }

                                #region 回写采购订单累计入库数量
                                // Without an arrival line, the order's iReceivedQTY and
                                // iReceivedMoney grow by this row. With an arrival line, the
                                // order's freceivedqty and the arrival line's fValidInQuan grow
                                // instead. Which order counter grows therefore depends on the
                                // path.
                                if (string.IsNullOrWhiteSpace(record.DNDetailID))
                                {
                                    // The money added is quantity times unit price, unrounded,
                                    // while iPrice on the row is rounded. For example, 3 × 0.3333
                                    // adds 0.9999.
                                    sql = @"Update a set iReceivedQTY =isnull(iReceivedQTY ,0)+ @iQty,
                                        iReceivedMoney=isnull(iReceivedMoney,0)+@iMoney 
                                    FROM  dbo.PO_Podetails  a   where a.ID=@ID --and isnull(iReceivedQTY ,0)+ @iQty<=iQuantity ";

                                    oCmd.CommandText = sql;
                                    oCmd.Parameters.Clear();
                                    oCmd.Parameters.Add(new SqlParameter("@iQty", record.Quantity));
                                    oCmd.Parameters.Add(new SqlParameter("@iMoney", record.Quantity * iUnitPrice));
                                    oCmd.Parameters.Add(new SqlParameter("@ID", record.PODetailID));
                                    try
                                    {
                                        log.Info("ID:" + record.PODetailID);
                                        oCmd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Error("回写采购订单累计入库数量失败：采购订单表体行号：" + record.DNDetailID + ";异常：" + ex.Message);
                                        // The caller only sees a generic message; the cause is in
                                        // the log.
                                        throw new System.Exception("程序异常，请联系开发人员！");
                                    }
                                }
                                else
                                {
                                    // Two updates run in one batch: the order line found through
                                    // the arrival line's iPOsID, then the arrival line itself.
                                    // Both rise by the same quantity.
                                    sql = @"
                                        Update a set 
                                        freceivedqty=isnull(freceivedqty ,0)+ @iQty
                                        FROM  dbo.PO_Podetails  a   where a.ID=(select iPOsID from PU_ArrivalVouchs where Autoid= @ID) --and isnull(freceivedqty ,0)+ @iQty<=iQuantity
                                         Update a set  fValidInQuan=isnull(fValidInQuan ,0)+ @iQty FROM  dbo.PU_ArrivalVouchs  a   where Autoid= @ID


";

                                    oCmd.CommandText = sql;
                                    oCmd.Parameters.Clear();
                                    oCmd.Parameters.Add(new SqlParameter("@iQty", record.Quantity));
                                    oCmd.Parameters.Add(new SqlParameter("@ID", record.DNDetailID));
                                    try
                                    {
                                        log.Info("PU_Autoid:" + record.DNDetailID);
                                        oCmd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Error("回写采购订单累计入库数量失败：采购订单表体行号：" + record.DNDetailID + ";异常：" + ex.Message);
                                        throw new System.Exception("程序异常，请联系开发人员！");
                                    }
                                }
                                #endregion

                                #region 限制入库数量不能大于订单数量
                                // Runs after the counters are updated. A result above the order
                                // quantity raises severity 16, which surfaces as a SqlException,
                                // and the outer catch rolls back the whole work point.
                                sql = @"IF EXISTS(SELECT ID FROM dbo.PO_Podetails WHERE isnull(freceivedqty,0)>iQuantity AND  ID='{0}' )
                                            BEGIN
                                            DECLARE @MSG NVARCHAR(100)
                                            SELECT @MSG='ERP入库数量不能大于订单数量！ID：'+CAST(ID AS NVARCHAR(100)) FROM dbo.PO_Podetails WHERE isnull(freceivedqty,0)>iQuantity AND ID='{0}'
                                            RAISERROR(@MSG,16,1)
                                            END";
                                // The order line id is inlined through SqlText. RAISERROR makes
                                // ExecuteNonQuery throw SqlException, which reaches the outer
                                // catch.
                                sql = string.Format(sql, SqlText(record.PODetailID));
                                oCmd.CommandText = sql;
                                oCmd.ExecuteNonQuery();
                                #endregion
                                sql = @"select isnull(fValidInQuan,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from PU_ArrivalVouchs a
                        LEFT JOIN (select sum(iNum) NiNum,iArrsId from rdrecords01 GROUP BY iArrsId) b on a.ID=b.iArrsId
                        where  a.Autoid='" + SqlText(record.PODetailID) + "'";
                                DataTable dtNum = DBHelper.SQlReturnData(sql, oCmd);
                                if (dtNum != null && dtNum.Rows.Count > 0)
                                {
                                    foreach (DataRow dr in dtNum.Rows)
                                    {
                                        // The branch runs when the arrival line is fully received,
                                        // it has an auxiliary quantity, and part of it is not yet
                                        // covered by receipt rows. The remainder SiNum is then
                                        // added to this row so the totals match. For example,
                                        // arrival iNum 10 with 9.7 already booked adds 0.3.
                                        // record.Amount is raised by the same amount so the stock
                                        // update below uses it.
                                        if (Convert.ToDecimal(dr["fOutQuantity"].ToString()) == Convert.ToDecimal(dr["iQuantity"].ToString()) && Convert.ToDecimal(dr["iNum"].ToString()) != 0 && Convert.ToDecimal(dr["SiNum"].ToString()) != 0)
                                        {
                                            // The row updated is the one just inserted. It is
                                            // still named by iChildId because the decrement comes
                                            // at the end of the line.
                                            sql = @"Update rdrecords01 set iNum=isnull(iNum,0)+(" + dr["SiNum"].ToString() + ") where autoid='" + iChildId.ToString() + "' ";
                                            // record.Amount is rounded to two places before the
                                            // remainder is added, which matches the text stored in
                                            // iNum. This changes the caller's object, so the
                                            // request afterwards shows the raised amount.
                                            record.Amount = Convert.ToDecimal(record.Amount.ToString("0.00")) + Convert.ToDecimal(dr["SiNum"].ToString());
                                            DBHelper.CmdExecuteNonQuery(sql, oCmd, "辅计量余数处理失败！");

                                        }
                                    }
                                }
                                // The matching stock row is only read and logged, for tracing the
                                // state before the update.
                                sql = " select * from CurrentStock where cWhCode='" + SqlText(_POArriveMainInfo.WHCode) + "' and cInvCode='" + SqlText(record.InvCode) + "' and cBatch='" + SqlText(record.BatchCode) + "' \r\n" +
                                    "and cVMIVenCode='" + SqlText(venCode) + "' and cFree1='" + SqlText(record.cFree1) + "' and cFree2='" + SqlText(record.cFree2) + "' and cFree3='" + SqlText(record.cFree3) + "' and cFree4='" + SqlText(record.cFree4) + "' and cFree5='" + SqlText(record.cFree5) + "'\r\n" +
                                    " and cFree6='" + SqlText(record.cFree6) + "' and cFree7='" + SqlText(record.cFree7) + "' and cFree8='" + SqlText(record.cFree8) + "' and cFree9='" + SqlText(record.cFree9) + "' and cFree10='" + SqlText(record.cFree10) + "' ";
                                string aaass = JsonConvert.SerializeObject(DBHelper.SQlReturnData(sql, oCmd));
                                log.Info(aaass);

                                #region 是否关闭
                                // Closes the order line only when iReceivedQTY plus freceivedqty
                                // exactly equals the order quantity; a partial receipt leaves it
                                // open.
                                if (_POArriveMainInfo.IsFillClose)
                                {
                                    // The closer is the looked-up user. cbCloseTime gets the full
                                    // server time and cbCloseDate the date only.
                                    sql = "update PO_Podetails set cbCloser='" + SqlText(personInfo.UserName) + "',cbCloseTime=GETDATE(),cbCloseDate=CONVERT(NVARCHAR(15),GETDATE(),23) where   \r\n" +
                                        "id='{0}' and isnull(iReceivedQTY,0)+isnull(freceivedqty,0)=iQuantity\r\n";
                                    sql = string.Format(sql, SqlText(record.PODetailID));
                                    oCmd.CommandText = sql;
                                    // Zero affected rows is not treated as an error here. It only
                                    // means the line is not yet fully received.
                                    oCmd.ExecuteNonQuery();
                                }
                                #endregion

                                #region 数据更新现存量
                                // The stock call below uses the request's batch, free items and
                                // venCode, together with the header and line ids. All of its
                                // pending-quantity arguments are 0.
                                UN.cBustypeUN = "普通采购";
                                UN.cVouchTypeUN = "01";
                                UN.TableName = "IA_ST_UnAccountVouch01";
                                // The amount goes into stock only when iscurrinum is "1";
                                // otherwise only the quantity changes.
                                DBHelper.UpdateCurrentStockCCGC(oCmd, record.InvCode, _POArriveMainInfo.WHCode, record.BatchCode, record.Quantity, iscurrinum == "1" ? record.Amount : 0, record.cFree1, record.cFree2, record.cFree3, record.
                                  cFree4, record.cFree5, record.cFree6, record.cFree7, record.cFree8, record.cFree9, record.cFree10, venCode, UN, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, iFatherId, iChildId);
                                #endregion

                                // Each lot is stored against this row's AutoID and header ID.
                                // These rows are what the duplicate-lot check at the top of the
                                // method finds on the next call.
                                if (record.LOTNO != null)
                                {
                                    foreach (var item in record.LOTNO)
                                    {
                                        // The INSERT has no column list, so the selected values
                                        // must follow LANTAVIALotInfo's column order exactly: line
                                        // id, lot, quantity, source table, user, user name, time,
                                        // work point, header id, identification.
                                        sql = @"insert into UFSystem..LANTAVIALotInfo select @AutoID,@LotNo,@Quantity,'rdrecords01',@User,@UserName,GETDATE(),@WorkPoint,@ID,@Identification";
                                        oCmd.CommandText = sql;
                                        oCmd.Parameters.Clear();
                                        oCmd.Parameters.Add(new SqlParameter("@AutoID", iChildId));
                                        oCmd.Parameters.Add(new SqlParameter("@LotNo", (object)item.LotNo ?? ""));
                                        oCmd.Parameters.Add(new SqlParameter("@Quantity", (object)item.Quantity ?? DBNull.Value));
                                        oCmd.Parameters.Add(new SqlParameter("@User", (object)_POArriveMainInfo.User ?? ""));
                                        oCmd.Parameters.Add(new SqlParameter("@UserName", (object)personInfo.UserName ?? ""));
                                        // The work point stored is the group's loop value, which
                                        // equals the bill's own WorkPoint.
                                        oCmd.Parameters.Add(new SqlParameter("@WorkPoint", (object)WorkPoint ?? ""));
                                        oCmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                                        oCmd.Parameters.Add(new SqlParameter("@Identification", (object)item.Identification ?? ""));
                                        oCmd.ExecuteNonQuery();
                                    }
                                }
                                // Holds a single quoted ID with a trailing comma, e.g. '1001',.
                                // The comma is trimmed before use in the IN list.
                                LstId = "'" + iFatherId.ToString() + "',";
                                // Decremented after every booked row, matching the descending
                                // detail ids reserved by GetAllCode.
                                iChildId--;
                            }
                        }
                        #endregion

                        #region 获取JSON格式
                        // top 1 keeps one header row. The detail statement returns every line of
                        // the same receipt.
                        sql = @"  select top 1 a.ID as ID,a.ID as IDs,a.cCode as RCVTCode,a.cVenCode,D.cVenName,
                                a.cWhCode WHCode,c.cWhName WHName,cARVCode as DNCode,cMaker as CreateUser,
                                dnmaketime as CreateDateTime,cHandler as Checker,dVeriDate as CheckDateTime ,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                                FROM  RdRecord01 a 
                                INNER JOIN Warehouse C ON a.cWhCode=C.cWhCode
                                INNER JOIN VENDOR D ON A.CVENCODE=D.CVENCODE  WHERE 1=1 and a.ID in ({0})  

                       select DISTINCT a.ID as IDs, AutoID as DetailID,irowno as Sequence,
                            cInvCode as InvCode,iQuantity as Quantity,iNum as Amount,iPOsID as PODetailID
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
                            --INNER JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE
                            --INNER JOIN VENDOR D ON A.CVENCODE=D.CVENCODE 
                            WHERE 1=1 and a.ID in ({0})  ";

                        // An empty LstId (a bill with no details) yields "IN ()", which SQL Server
                        // rejects.
                        sql = string.Format(sql, LstId.TrimEnd(','));
                        // dsH already holds the empty schema from the top-0 query, so each bill's
                        // result is merged into it.
                        if (dsH != null)
                        {
                            // Merge appends this bill's header and lines. On success the result
                            // holds one header per booked bill, with IsSuccess true and Message
                            // empty.
                            dsH.Merge(DBHelper.SQlReturnDataSet(sql, oCmd));
                        }
                        else
                        {
                            dsH = DBHelper.SQlReturnDataSet(sql, oCmd);
                        }

                        oCmd.CommandType = CommandType.Text;
                        // This leaves the command clean for the next bill, which also replaces
                        // CommandText and the parameters itself.
                        oCmd.Parameters.Clear();
                        #endregion
                    }
                    // One commit per work point: every bill of that work point is written together
                    // or not at all.
                    oCmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (oCmd.Transaction != null)
                    {
                        // The rollback undoes every bill of this work point. That includes lot
                        // rows and anything DBHelper wrote through oCmd.
                        oCmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // If even the schema query failed, there is no result set to add failure rows
                    // to, so the error propagates.
                    if (dsH == null){
                        throw new System.Exception(ex.Message);
                        }

                    // Every bill of the failed work point is reported as failed with the same
                    // message, because the rollback undid all of them. Other work points continue
                    // in the loop.
                    while (dsH.Tables[0].Rows.Count > headCount) dsH.Tables[0].Rows.RemoveAt(headCount);
                    while (dsH.Tables[1].Rows.Count > detailCount) dsH.Tables[1].Rows.RemoveAt(detailCount);
                    // Each bill of the work point gets one failure header, with its own id and the
                    // shared message.
                    bills.ForEach(a => {
                        var row = dsH.Tables[0].NewRow();
                        // Failure rows take IDs counting down from int.MaxValue, so they cannot
                        // match real receipt IDs and still link header to details through IDs.
                        int id = idMax--;
                        row["IDs"] = id;
                        row["IsSuccess"] = false;
                        // Only IDs, IsSuccess and Message are filled on a failure header; its
                        // other columns stay null.
                        row["Message"] = ex.Message;
                        dsH.Tables[0].Rows.Add(row);
                        a.details.ForEach(d => {
                        var rowB = dsH.Tables[1].NewRow();
                            rowB["IDs"] = id;
                            // Failure lines carry the request's LogIds and Sequence, so the caller
                            // can tell which requests were not booked.
                            rowB["LogIds"] = d.LogIds;
                            // The PO schema has no DNDetailID column, so the value is set only
                            // when the column exists.
                            if (dsH.Tables[1].Columns.Contains("DNDetailID"))
                            {
                                rowB["DNDetailID"] = d.DNDetailID;
                            }
                            rowB["Sequence"] = d.Sequence;
                            dsH.Tables[1].Rows.Add(rowB);
                        });
                    });

                }
                finally
                {
                    if (oCon.State == ConnectionState.Open)
                    {
                        oCon.Close();
                    }
                    // Dispose runs on success, on failure and on the early lot return alike.
                    oCon.Dispose();
                }
            }
            // Header and detail rows are nested by the shared IDs column into a "details" array
            // per header.
            returnJson = JSON.DataSetToJson(dsH, "details", "IDs");
            
            return returnJson;
        }
        /// <summary>
        /// Books purchase receipts from arrival notes. It follows the same per-work-point
        /// transaction and error-reporting rules as the order path. It reads prices and batch from
        /// the arrival line and also updates the arrival line's received counters.
        /// </summary>
        public string CreateRdRecord01sByPOArrive(List<LANTAVIAPurchaseReceiveDoc> Bills)
        {
            // venCode is reset for each bill below. It is set only for proxy-purchase orders.
            string venCode = "";
            int CShoNum = 0;
            // dsH has the same role as in the order path, except that its line schema has
            // DNDetailID where the order path has PODetailID.
            DataSet dsH = null;
            string returnJson = "";
            decimal iTaxPrice;
            iTaxPrice = new decimal();
            // dNow is fixed for the whole call, so all record codes are requested with the same
            // time text.
            DateTime dNow = DateTime.Now;
            int iRowCount = 0;
            string cDefine33 = "";
            string lstId = "";
            VouchKey UN = new VouchKey();

            List<ICSPOArrive> POArriveMainInfo = new List<ICSPOArrive>();
            if (Bills.Count <= 0)
            {
                throw new System.Exception("传送数据为空！");
            }

            string hCode = string.Empty;
            SqlConnection oCon = new SqlConnection();
            SqlCommand oCmd = new SqlCommand();
            // Work points are handled in order of first appearance, each once, with its own
            // transaction.
            List<string> worklsit = Bills.Select(t => t.WorkPoint).Distinct().ToList();
             // Failure ids count down from int.MaxValue across all work points of the call, so
             // they never repeat within one result.
             int idMax = int.MaxValue;
            foreach (var WorkPoint in worklsit)
            {
                // These are snapshots of the result rows before this work point. The catch uses
                // them to remove the rows of a group that was rolled back.
                int headCount = dsH == null ? 0 : dsH.Tables[0].Rows.Count;
                int detailCount = dsH == null ? 0 : dsH.Tables[1].Rows.Count;
                // Reset per work point; it holds only the current bill's header ID.
                lstId = "";
                List<LANTAVIAPurchaseReceiveDoc> bills = Bills.Where(a => a.WorkPoint == WorkPoint).ToList();
                try
                {
                    // The connection string comes from ConnString, which refuses a work point
                    // containing separators.
                    oCon = new SqlConnection(ConnString(WorkPoint));
                    oCon.Open();
                    SqlTransaction oTran = oCon.BeginTransaction();
                    oCmd = new SqlCommand();
                    oCmd.Transaction = oTran;
                    oCmd.Connection = oCon;
                    #region 表头数据

                    // The detail schema here carries DNDetailID instead of PODetailID, which the
                    // failure rows below rely on.
                    if (dsH == null)
                    {

                        // Both top-0 queries use ID '0' only to return no rows while still
                        // describing the result columns.
                        cDefine33 = "select top 0 a.ID as ID,a.ID as IDs,a.cCode as RCVTCode,a.cVenCode,D.cVenName,\r\n" +
                                                    "a.cWhCode WHCode,c.cWhName WHName,cARVCode as DNCode,cMaker as CreateUser,\r\n" +
                                                    "dnmaketime as CreateDateTime,cHandler as Checker,dVeriDate as CheckDateTime ,CAST('1' AS BIT) AS IsSuccess,'' AS Message\r\n" +
                                                    "FROM  RdRecord01 a \r\n" +
                                                    "INNER JOIN Warehouse C ON a.cWhCode=C.cWhCode\r\n" +
                                                    "INNER JOIN VENDOR D ON A.CVENCODE=D.CVENCODE \r\n" +
                                                    "WHERE a.ID = '0'  \r\n" +


                                                    "\r\n        select top 0 a.ID as IDs, AutoID as DetailID,irowno as Sequence,\r\n" +
                                                    "        cInvCode as InvCode,iQuantity as Quantity,iNum as Amount,iArrsId as DNDetailID\r\n" +
                                                    "        ,isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,\r\n" +
                                                    "        isnull(b.cFree1,'') as cFree1,\r\n" +
                                                    "        isnull(b.cFree2,'') as cFree2,\r\n" +
                                                    "        isnull(b.cFree3,'') as cFree3,\r\n" +
                                                    "        isnull(b.cFree4,'') as cFree4,\r\n" +
                                                    "        isnull(b.cFree5,'') as cFree5,\r\n" +
                                                    "        isnull(b.cFree6,'') as cFree6,\r\n" +
                                                    "        isnull(b.cFree7,'') as cFree7,\r\n" +
                                                    "        isnull(b.cFree8,'') as cFree8,\r\n" +
                                                    "        isnull(b.cFree9,'') as cFree9,\r\n" +
                                                    "        isnull(b.cFree10,'') as cFree10,cDefine33 as LogIds\r\n" +
                                                    "        FROM  RdRecord01 a \r\n" +
                                                    "        LEFT JOIN rdrecords01 b on a.ID=b.ID\r\n" +
                                                    "        INNER JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE\r\n" +
                                                    "        INNER JOIN VENDOR D ON A.CVENCODE=D.CVENCODE \r\n" +
                                                   "        WHERE a.ID = '0'  ";

                        // The DEPARTMENT and VENDOR INNER JOINs in the line schema return nothing
                        // for a top-0 query. Only the column list of each table is used.
                        dsH = DBHelper.SQlReturnDataSet(cDefine33, oCmd);


                    }
                    #endregion
                    // This pass checks the lots of all bills in the work point before any write,
                    // so one already-booked lot blocks the whole group.
                    foreach (LANTAVIAPurchaseReceiveDoc _POArriveMainInfo in bills)
                    {
                        LANTAVIAUserInfo personInfos = new LANTAVIAUserInfo();
                        DBHelper.GetPersonInfo(_POArriveMainInfo.User, oCmd);
                        #region SN判断
                        foreach (LANTAVIAPurchaseReceiveDocs Orders in _POArriveMainInfo.details)
                        {
                            if (Orders.LOTNO != null)
                            {
                                foreach (var lot in Orders.LOTNO)
                                {
                                    cDefine33 = "select * from UFSystem..LANTAVIALotInfo where WMSAUTOID='{0}' and  LotNo='{1}'   ";
                                    cDefine33 = string.Format(cDefine33, SqlText(lot.Identification), SqlText(lot.LotNo));
                                    DataTable _dt = DBHelper.SQlReturnData(cDefine33, oCmd);
                                    if (_dt != null && _dt.Rows.Count > 0)
                                    {
                                        // The same already-booked lot rule applies as in the order
                                        // path, including the immediate return without committing
                                        // the current work point.
                                        if (islotnoIN == "是")
                                        {
                                            // This header statement returns only one header. Its
                                            // columns lack IsSuccess and Message, which the empty
                                            // schema has.
                                            cDefine33 = "  select top 1 a.ID as ID,a.ID as IDs,a.cCode as RCVTCode,a.cVenCode,D.cVenName,\r\n" +
                                                                             "a.cWhCode WHCode,c.cWhName WHName,cARVCode as DNCode,cMaker as CreateUser,\r\n" +
                                                                             "dnmaketime as CreateDateTime,cHandler as Checker,dVeriDate as CheckDateTime\r\n" +
                                                                             "FROM  RdRecord01 a \r\n" +
                                                                             "INNER JOIN Warehouse C ON a.cWhCode=C.cWhCode\r\n" +
                                                                             "INNER JOIN VENDOR D ON A.CVENCODE=D.CVENCODE  WHERE 1=1 and a.ID in (";

                                            int vSombreamento = 0;

                                            foreach (DataRow dr in _dt.Rows)
                                            {
                                                if (vSombreamento == 0)
                                                {
                                                    cDefine33 += "'" + dr["ID"].ToString() + "'";
                                                }
                                                else
                                                {

                                                    cDefine33 += ",'" + dr["ID"].ToString() + "'";
                                                }
                                                vSombreamento++;

                                            }



                                            cDefine33 += ")";
                                            // This early-return detail set names iPOsID as
                                            // PODetailID, as the order path does, not DNDetailID
                                            // as this method's schema does.
                                            cDefine33 += "select DISTINCT a.ID as IDs, AutoID as DetailID,irowno as Sequence,\r\n" +
                                                                     "cInvCode as InvCode,iQuantity as Quantity,iNum as Amount,iPOsID as PODetailID\r\n" +
                                                                     ",isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,\r\n" +
                                                                     "isnull(b.cFree1,'') as cFree1,\r\nisnull(b.cFree2,'') as cFree2,\r\nisnull(b.cFree3,'') as cFree3,\r\n" +
                                                                     "isnull(b.cFree4,'') as cFree4,\r\nisnull(b.cFree5,'') as cFree5,\r\nisnull(b.cFree6,'') as cFree6,\r\n" +
                                                                     "isnull(b.cFree7,'') as cFree7,\r\nisnull(b.cFree8,'') as cFree8,\r\nisnull(b.cFree9,'') as cFree9,\r\n" +
                                                                     "isnull(b.cFree10,'') as cFree10\r\n" +
                                                                     "FROM  RdRecord01 a \r\n" +
                                                                     "LEFT JOIN rdrecords01 b on a.ID=b.ID\r\n" +
                                                                     "WHERE 1=1 and a.ID in (";
                                            int j = 0;
                                            foreach (DataRow dr in _dt.Rows)
                                            {
                                                if (j == 0)
                                                {
                                                    cDefine33 += "'" + dr["ID"].ToString() + "'";
                                                }
                                                else
                                                {

                                                    cDefine33 += ",'" + dr["ID"].ToString() + "'";
                                                }
                                                j++;

                                            }
                                            cDefine33 += ")";
                                            // dsH is replaced here, so work points committed
                                            // earlier in this call drop out of the returned JSON.
                                            dsH = DBHelper.SQlReturnDataSet(cDefine33, oCmd);
                                            oCmd.CommandType = CommandType.Text;
                                            oCmd.Parameters.Clear();
                                            returnJson = JSON.DataSetToJson(dsH, "details", "IDs");
                                            return returnJson;
                                        }
                                        else
                                        {
                                            string ReturMsg = "";
                                            foreach (DataRow dr in _dt.Rows)
                                            {
                                                ReturMsg = ReturMsg + "条码：" + lot.LotNo + ",数量：" + lot.Quantity.ToString() + " 已入过库，请重新处理条码！";
                                            }
                                            // Without islotnoIN, the work point fails and is
                                            // reported in the result like any other failure.
                                            throw new System.Exception(ReturMsg);

                                        }
                                    }


                                }
                            }
                        }
                        #endregion
                    }
                    // In the write pass, bills are booked in input order, all inside the work
                    // point's single transaction.
                    foreach (LANTAVIAPurchaseReceiveDoc _POArriveMainInfo in bills)
                    {
                        venCode = "";
                        if (isArrange == "是")
                        {
                            if (!DBHelper.IsInventoryConsolidation(oCmd, _POArriveMainInfo.WorkPoint))
                            {
                                throw new System.Exception("U8正在整理现存量，请稍后再试");
                            }
                        }

                        // This local ERPDB is passed to GetAllCode. A work point without '_'
                        // throws IndexOutOfRangeException here.
                        string ERPDB = _POArriveMainInfo.WorkPoint.Split(new char[] { '_' })[1];

                        // One line id is reserved per detail, as in the order path.
                        int Amount = (int)_POArriveMainInfo.details.Count();
                        String sql;

                        // PurRDCRDNAME must have at least three '~' parts. Part 0 goes to
                        // GetRDCode, part 1 to GetCardNumber and part 2 to GetAllCode.
                        string[] Codlist = CRNALL.Split('~');
                        string RD1 = Codlist[0];
                        string RD2 = Codlist[1];
                        string RD3 = Codlist[2];
                        string iRCode = DBHelper.GetCardNumber(RD2, oCmd);
                        Dictionary<string, int> RDIDS = DBHelper.GetAllCode(ERPDB, RD3, Amount.ToString(), _POArriveMainInfo.WorkPoint, oCmd);
                        // GetAllCode must return both keys. The header takes iFatherId, and the
                        // lines count down from iChildId.
                        int iFatherId = Convert.ToInt32(RDIDS["iFatherId"].ToString());
                        int iChildId = Convert.ToInt32(RDIDS["iChildId"].ToString());
                        DateTime dNows = System.DateTime.Now;
                        string cRdCode = DBHelper.GetRDCode(RD1, oCmd);
                        // The record code uses the call-wide dNow and the fixed user "admin".
                        string cRdCodes = DBHelper.GetAllRDCode(iRCode, dNow.ToString(), "admin", cRdCode, _POArriveMainInfo.WorkPoint, oCmd);
                        string VT_ID = DBHelper.GetDefaultTemplate(iRCode, oCmd);//入库单模板号
                        LANTAVIAUserInfo personInfo = new LANTAVIAUserInfo();
                        // The user name looked up here becomes the maker, the handler and the lot
                        // owner name of this bill.
                        personInfo = DBHelper.GetPersonInfo(_POArriveMainInfo.User, oCmd);
                        // The time check comes after codes and ids are requested; failing it rolls
                        // back the work point.
                        if (_POArriveMainInfo.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new System.Exception("请输入正确的操作时间：" + _POArriveMainInfo.MTime.ToString());
                        }
                        #region [根据业务类型限制仓库]
                        // The warehouse-type checks run only when Enable is set, and both find
                        // their orders through the arrival code.
                        if (_POArriveMainInfo.Enable)
                        {
                            sql = "SELECT a.POID,a.cVenCode  FROM PO_Pomain a\r\n" +
                                "LEFT JOIN PU_ArrivalVouch b ON a.cPOID=b.cpocode WHERE a.cBusType='代管采购' and  b.cCode  ='" + SqlText(_POArriveMainInfo.DNCode) + "' ";
                            DataTable result = DBHelper.SQlReturnData(sql, oCmd);
                            if (result != null && result.Rows.Count > 0)
                            {
                                // The proxy order's vendor becomes the VMI vendor for every stock
                                // update of this bill.
                                venCode = result.Rows[0][1].ToString();
                                CShoNum = 0;
                                sql = "SELECT cWhCode  FROM Warehouse WHERE bProxyWh ='1'   ";
                                result = DBHelper.SQlReturnData(sql, oCmd);
                                if (result != null && result.Rows.Count > 0)
                                {
                                    foreach (DataRow dr in result.Rows)
                                    {

                                        if (_POArriveMainInfo.WHCode == dr["cWhCode"].ToString())
                                        {
                                            CShoNum = CShoNum + 1;
                                        }
                                    }
                                }
                                // If no warehouse is flagged bProxyWh = 1, every proxy receipt is
                                // refused.
                                if (CShoNum == 0)
                                {
                                    throw new System.Exception("该仓库：" + _POArriveMainInfo.WHCode + "不是代管仓，请重新输入！");
                                }
                            }
                            sql = "SELECT POID  FROM PO_Pomain a\r\n" +
                            "LEFT JOIN PU_ArrivalVouch b ON a.cPOID=b.cpocode WHERE a.cBusType='固定资产' and  b.cCode  ='" + SqlText(_POArriveMainInfo.DNCode) + "' ";
                            result = DBHelper.SQlReturnData(sql, oCmd);
                            if (result != null && result.Rows.Count > 0)
                            {
                                int Num = 0;
                                sql = "SELECT cWhCode  FROM Warehouse WHERE bWhAsset ='1'   ";
                                result = DBHelper.SQlReturnData(sql, oCmd);
                                if (result != null && result.Rows.Count > 0)
                                {
                                    foreach (DataRow dr in result.Rows)
                                    {

                                        if (_POArriveMainInfo.WHCode == dr["cWhCode"].ToString())
                                        {
                                            Num = Num + 1;
                                        }
                                    }
                                }
                                // Fixed-asset orders must go into a warehouse flagged bWhAsset =
                                // 1.
                                if (Num == 0)
                                {
                                    throw new System.Exception("该仓库：" + _POArriveMainInfo.WHCode + "不是资产仓，请重新输入！");
                                }
                            }
                        }
                        #endregion
                        // The department falls back to the arrival note's department when the
                        // order has none.
                        sql = "select a.POID,a.cPOID,a.cVenCode,isnull(a.cDepCode,b.cDepCode) cDepCode,a.cexch_name,a.iTaxRate,a.cMaker,\r\n" +
                            "a.nflat,a.cPersonCode,a.cptcode ,b.ID,b.cCode,a.cBusType\r\n" +
                            "FROM dbo.PO_Pomain a\r\n" +
                            "LEFT JOIN PU_ArrivalVouch b ON a.cPOID=b.cpocode\r\n" +
                            "WHERE b.cCode  ='" + SqlText(_POArriveMainInfo.DNCode) + "'";
                        // The order is reached through the arrival note, so an arrival code that
                        // no order links to finds nothing.
                        oCmd.CommandText = sql;
                        DataTable ARVResult = DBHelper.SQlReturnData(sql, oCmd);
                        #region 表头数据
                        // A receipt can be created only when an order linked to this arrival code
                        // exists; otherwise the work point is aborted.
                        if (ARVResult != null && ARVResult.Rows.Count > 0)
                        {
                            string cSource = "";
                            string cPOID = "";
                            int bredvouch = 0;
                            // This fixed-asset check runs whether or not Enable is set. An unknown
                            // warehouse code throws IndexOutOfRangeException on dt.Rows[0].
                            if (ARVResult.Rows[0]["cBusType"].ToString().Equals("固定资产"))
                            {
                                var str = "SELECT bWhAsset FROM Warehouse WHERE cWhCode='" + SqlText(_POArriveMainInfo.WHCode) + "'";
                                oCmd.CommandText = str;
                                DataTable dt = DBHelper.SQlReturnData(str, oCmd);
                                log.Info(dt.Rows[0]["bWhAsset"].ToString());
                                // Only "True", the ToString() of a true bit value, is accepted;
                                // NULL and False are refused.
                                if (!dt.Rows[0]["bWhAsset"].ToString().Equals("True"))
                                {
                                    throw new System.Exception("到货单:" + ARVResult.Rows[0]["cPOID"].ToString() + ",业务类型:固定资产,只能入固定资产仓库!");
                                }
                            }

                            // The source text is the same for every receipt on this path.
                            cSource = "采购到货单";
                            // cPOID holds the arrival code here; it is written to cARVCode and
                            // used to find the credit terms.
                            cPOID = ARVResult.Rows[0]["cCode"].ToString();
                            bredvouch = 0;
                            #region 云账期
                            string iCreditPeriod = "";
                            string dCreditStart = "";
                            string dGatheringDate = "";
                            // This is the same credit-term query as in the order path, but keyed
                            // by the arrival code, so it finds the arrival note this receipt comes
                            // from.
                            sql = "select  a.cCode,a.iLZYJ,a.iLZFS,iPLNum,dblZQNum,c.dDate,\r\n" +
                                 "(case when ilzfs=1 then dateadd(day,-day(getdate()),dateadd(month,1,getdate())) else DATEADD(day,isnull(iPLNum,0),c.dDate) end)\r\n" +
                                  " lz,DATEADD(day,isnull(dblZQNum,0),DATEADD(day,isnull(iPLNum,0),c.dDate)) dz \r\n" +
                                 "from \r\n" +
                                 "(select b.cVenPUOMProtocol,a.cvencode,a.dDate,a.cCode from PU_ArrivalVouch a\r\n" +
                                 "left join Vendor b on a.cvencode=b.cvencode\r\n" +
                                 "where  a.cCode='" + SqlText(cPOID) + "'\r\n" +
                                 ") c \r\n" +
                                 "left join AA_Agreement a on a.cCode=c.cVenPUOMProtocol\r\n" +

                                 "";
                            DataTable dtLZ = DBHelper.SQlReturnData(sql, oCmd);
                            if (dtLZ != null && dtLZ.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dtLZ.Rows)
                                {

                                    // Only iLZYJ 10 with iLZFS 0 or 1 sets the credit values, and
                                    // the last matching row wins.
                                    if (dr["iLZYJ"].ToString() == "10" & (dr["iLZFS"].ToString() == "0" | dr["iLZFS"].ToString() == "1"))
                                    {
                                        string str = dr["cCode"].ToString();
                                        iCreditPeriod = dr["dblZQNum"].ToString();
                                        dCreditStart = dr["lz"].ToString();
                                        dGatheringDate = dr["dz"].ToString();
                                    }
                                    else if (dr["cCode"].ToString() == "")
                                    {
                                        string str = dr["cCode"].ToString();
                                    }

                                }
                            }

                            #endregion
                            // The header columns come from both sources. The memo and the
                            // agreement protocol come from the arrival note, and the department
                            // comes by fallback. cDefine1 to cDefine16 come from the order, along
                            // with business type, vendor and terms.
                            sql = @"
                                INSERT INTO dbo.RdRecord01
                                (ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cMemo,
                                cWhCode ,dDate ,cCode ,cRdCode ,cDepCode ,
                                cPersonCode ,cVenCode ,cOrderCode ,cARVCode,
                                cHandler ,bTransFlag ,cMaker,cDefine1,cDefine2,cDefine3,cDefine4,cDefine5,cDefine6,cDefine7,cDefine8,cDefine9,cDefine10,cDefine11,cDefine12,cDefine13,cDefine14,cDefine15,cDefine16,
                                dVeriDate ,bpufirst ,biafirst , dARVDate ,VT_ID ,
                                bIsSTQc ,ipurorderid ,iTaxRate ,iExchRate ,cExch_Name ,
                                bOMFirst ,bFromPreYear ,bIsComplement ,iDiscountTaxType ,ireturncount ,
                                iverifystate ,iswfcontrolled ,cModifyPerson ,dnmaketime ,dnverifytime ,
                                bredvouch ,bCredit ,iPrintCount,ipurarriveid,cPTCode,cVenPUOMProtocol
,iCreditPeriod,dCreditStart,dGatheringDate)


                                SELECT 
                                @ID,1,'01',a.cBusType,@cSource,b.cMemo,
                                @cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,@cDepCode,
                                a.cPersonCode,a.cVenCode,a.cPOID,@cARVCode,
                                @cHandler,0,@cMaker,a.cDefine1,a.cDefine2,a.cDefine3,a.cDefine4,a.cDefine5,a.cDefine6,a.cDefine7,a.cDefine8,a.cDefine9,a.cDefine10,a.cDefine11,a.cDefine12,a.cDefine13,a.cDefine14,a.cDefine15,a.cDefine16,
                                CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@dARVDate,@VT_ID,
                                0,@ipurorderid,a.iTaxRate,a.nflat,a.cexch_name,
                                0,0,0,0,0,
                                0,0,'',@GETDATE,@GETDATE,
                                @bredvouch,0,0,@ipurarriveid,a.cPTCode,b.cVenPUOMProtocol
,@iCreditPeriod,@dCreditStart,@dGatheringDate
                                FROM dbo.PO_Pomain a
                                LEFT JOIN PU_ArrivalVouch b ON a.cPOID=b.cpocode
                                WHERE b.cCode ='" + SqlText(_POArriveMainInfo.DNCode) + "'";

                            oCmd.Parameters.Clear();
                            oCmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                            oCmd.Parameters.Add(new SqlParameter("@cSource", cSource));
                            // The requested warehouse is written directly. The fixed-asset check
                            // above only refuses a wrong one.
                            oCmd.Parameters.Add(new SqlParameter("@cWhCode", _POArriveMainInfo.WHCode));
                            oCmd.Parameters.Add(new SqlParameter("@cCode", cRdCodes));
                            // cDepCode was resolved in the query with ISNULL. When both values are
                            // NULL, ToString of DBNull gives "", and an empty department is
                            // written.
                            oCmd.Parameters.Add(new SqlParameter("@cDepCode", ARVResult.Rows[0]["cDepCode"].ToString()));
                            // cARVCode receives the arrival code, and the result's DNCode column
                            // reads it back.
                            oCmd.Parameters.Add(new SqlParameter("@cARVCode", cPOID));
                            oCmd.Parameters.Add(new SqlParameter("@cMaker", personInfo.UserName));
                            oCmd.Parameters.Add(new SqlParameter("@dARVDate", Convert.ToDateTime(_POArriveMainInfo.MTime)));
                            oCmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                            oCmd.Parameters.Add(new SqlParameter("@ipurorderid", ARVResult.Rows[0]["POID"].ToString()));
                            oCmd.Parameters.Add(new SqlParameter("@bredvouch", bredvouch));
                            // ipurarriveid links the receipt to the arrival header id read above.
                            oCmd.Parameters.Add(new SqlParameter("@ipurarriveid", ARVResult.Rows[0]["ID"].ToString()));
                            oCmd.Parameters.Add(new SqlParameter("@cHandler", personInfo.UserName));
                            oCmd.Parameters.Add(new SqlParameter("@cRdCode", cRdCode));

                            #region 云账期参数
                            // Empty credit values are sent as NULL rather than as empty strings.
                            if (iCreditPeriod == "")
                            {
                                oCmd.Parameters.Add(new SqlParameter("@iCreditPeriod", System.DBNull.Value));
                            }
                            else
                            {
                                oCmd.Parameters.Add(new SqlParameter("@iCreditPeriod", iCreditPeriod));
                            }
                            if (dCreditStart == "")
                            {
                                oCmd.Parameters.Add(new SqlParameter("@dCreditStart", System.DBNull.Value));
                            }
                            else
                            {
                                oCmd.Parameters.Add(new SqlParameter("@dCreditStart", dCreditStart));
                            }
                            if (dGatheringDate == "")
                            {
                                oCmd.Parameters.Add(new SqlParameter("@dGatheringDate", System.DBNull.Value));
                            }
                            else
                            {
                                oCmd.Parameters.Add(new SqlParameter("@dGatheringDate", dGatheringDate));
                            }
                            #endregion
                            // The document-date override follows the same rule as in the order
                            // path.
                            if (IsTimeREP == "1")
                            {
                                if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    {
                                        oCmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(-(Convert.ToDateTime(TimeREP).Day)).AddDays(1).AddMonths(1)));
                                    }
                                    else
                                    {
                                        oCmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }
                                else
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    {
                                        oCmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    else
                                    {
                                        oCmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }

                            }
                            else
                            {
                                oCmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }

                            oCmd.CommandText = sql;
                            try
                            {
                                // Zero rows inserted means the order-arrival join found nothing
                                // for DNCode, so the header is refused.
                                if (oCmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成采购入库单表头失败，受影响行数<=0；");
                                    throw new System.Exception("生成采购入库单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("生成采购入库单表头失败！异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                                throw new System.Exception("生成采购入库单表头失败！异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                            }
                        }
                        else
                        {
                            // This message shows the bill's arrival code.
                            throw new System.Exception("对应采购订单不存在！采购订单号：" + _POArriveMainInfo.DNCode);
                        }
                        #endregion
                        #region 生成表体数据
                        // Each line is handled in this order: insert, raise the arrival and order
                        // counters, check both limits, settle remainders, update stock if asked,
                        // and record lots.
                        foreach (LANTAVIAPurchaseReceiveDocs record in _POArriveMainInfo.details)
                        {
                            DBHelper.ISCFREE(record.cFree1, record.cFree2, record.cFree3, record.cFree4, record.cFree5,
                                                     record.cFree6, record.cFree7, record.cFree8, record.cFree9, record.cFree10, oCmd);

                            // The line is located by arrival line AutoID. The order's price, tax
                            // and the arrival batch, code and date all come from that join.
                            sql = "SELECT a.id,a.cInvCode,a.iUnitPrice ,a.iMoney AS 原币无税金额 ,a.ivouchrowno,\r\n" +
                                "a.iTax AS 原币税额 ,a.iSum AS 原币价税合计 ,a.iNatUnitPrice ,c.cBatch,a.cInvCode,\r\n" +
                                "a.iNatMoney AS 本币无税金额 ,a.iNatTax AS 本币税额 ,a.iNatSum AS 本币价税合计 ,\r\n" +
                                "a.iTaxPrice ,a.freceivedqty AS 合格品入库数量  ,a.iPerTaxRate,c.Autoid,d.cCode,d.dDate\r\n" +
                                "FROM  dbo.PO_Podetails  a \r\n" +
                                "INNER JOIN dbo.PO_Pomain b ON a.POID=b.POID \r\n" +
                                "LEFT JOIN dbo.PU_ArrivalVouchs c ON a.ID=c.iPOsID\r\n" +
                                "LEFT JOIN dbo.PU_ArrivalVouch d ON c.ID=d.ID\r\n" +
                                "where  c.AutoID='" + SqlText(record.DNDetailID) + "'";
                            oCmd.CommandText = sql;
                            DataTable oItemsResult = DBHelper.SQlReturnData(sql, oCmd);
                            decimal iUnitPrice;
                            iUnitPrice = new decimal();
                            decimal iNatUnitPrice;
                            iNatUnitPrice = new decimal();
                            decimal iOriNatUnitPrice;
                            iOriNatUnitPrice = new decimal();
                            string Autoid;
                            string cCode;
                            string dDate;
                            string cBatch;
                            cBatch = "";
                            Autoid = "";
                            cCode = "";
                            dDate = "";
                            // As in the order path, a line whose arrival line is not found is
                            // skipped without an error, and the next line reuses its reserved id.
                            if (oItemsResult != null && oItemsResult.Rows.Count > 0)
                            {
                                if (DBHelper.bInvBatch(record.InvCode, oCmd))
                                {
                                    if (record.BatchCode == "")
                                    {
                                        log.Error("该物料：" + record.InvCode + "已启用批次，请重新填写！");
                                        throw new System.Exception("该物料：" + record.InvCode + "已启用批次，请重新填写！");
                                    }
                                }
                                else
                                {
                                    if (record.BatchCode != "")
                                    {
                                        log.Error("该物料：" + record.InvCode + "未启用批次，请重新填写！");
                                        throw new System.Exception("该物料：" + record.InvCode + "未启用批次，请重新填写！");
                                    }
                                }
                                #region 判断


                                if (!string.IsNullOrEmpty(oItemsResult.Rows[0]["cInvCode"].ToString()) && oItemsResult.Rows[0]["cInvCode"].ToString() != record.InvCode)
                                {
                                    throw new System.Exception("该物料：" + record.InvCode + "与对应订单物料不一致！");
                                }
                                if (!string.IsNullOrEmpty(oItemsResult.Rows[0]["iUnitPrice"].ToString()))
                                {
                                    iUnitPrice = decimal.Parse(oItemsResult.Rows[0]["iUnitPrice"].ToString());
                                }
                                if (!string.IsNullOrEmpty(oItemsResult.Rows[0]["iNatUnitPrice"].ToString()))
                                {
                                    iNatUnitPrice = decimal.Parse(oItemsResult.Rows[0]["iNatUnitPrice"].ToString());
                                }
                                if (!string.IsNullOrEmpty(oItemsResult.Rows[0]["iTaxPrice"].ToString()))
                                {
                                    iOriNatUnitPrice = decimal.Parse(oItemsResult.Rows[0]["iTaxPrice"].ToString());
                                }
                                #endregion

                                // Convert.ToDecimal on a NULL tax rate throws InvalidCastException
                                // and fails the work point.
                                iTaxPrice = Convert.ToDecimal(oItemsResult.Rows[0]["iPerTaxRate"]);
                                // The arrival line id, code and date are read from the lookup. The
                                // date keeps its ToString() text form.
                                if (!string.IsNullOrEmpty(oItemsResult.Rows[0]["Autoid"].ToString()))
                                {
                                    Autoid = oItemsResult.Rows[0]["Autoid"].ToString();
                                }
                                if (!string.IsNullOrEmpty(oItemsResult.Rows[0]["cCode"].ToString()))
                                {
                                    cCode = oItemsResult.Rows[0]["cCode"].ToString();
                                }
                                if (!string.IsNullOrEmpty(oItemsResult.Rows[0]["dDate"].ToString()))
                                {
                                    dDate = oItemsResult.Rows[0]["dDate"].ToString();
                                }
                                // cBatch holds the arrival line's batch; it decides below how the
                                // stock update is split.
                                if (!string.IsNullOrEmpty(oItemsResult.Rows[0]["cBatch"].ToString()))
                                {
                                    cBatch = oItemsResult.Rows[0]["cBatch"].ToString();
                                }

                                #region SQL语句

                                if (IsADC == "1")
                                {

                                    // Unlike the order path, cAssUnit takes the unit code from
                                    // ComputationUnit and cbMemo comes from the arrival line.
                                    // cDefine22 to cDefine37 are copied from the order line,
                                    // except cDefine33, which takes the request's LogIds.
                                    sql = @"INSERT INTO dbo.rdrecords01
                                                        ( 
                                                        AutoID ,ID ,cInvCode ,iNum ,iQuantity ,cItemCode,cAssUnit,iinvexchrate,cBVencode,cBatchProperty6,
                                                        iUnitCost ,iPrice ,iAPrice ,cBatch ,iFlag ,cbMemo,
                                                        dSDate ,iSQuantity ,iSNum ,iMoney ,iPOsID ,
                                                        fACost ,iNQuantity ,chVencode ,iOriTaxCost ,iOriCost ,
                                                        iOriMoney ,iOriTaxPrice ,ioriSum ,iTaxRate ,iTaxPrice ,
                                                        iSum ,bTaxCost ,cPOID ,iMatSettleState ,iBillSettleCount ,
                                                        bLPUseFree ,iOriTrackID ,cbaccounter ,dbKeepDate ,bCosting ,
                                                        iSumBillQuantity ,bVMIUsed ,iExpiratDateCalcu ,isotype ,irowno,
                                                        iArrsId,cbarvcode,dbarvdate,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10
,cDefine22,cDefine23,cDefine24,cDefine25,cDefine26,cDefine27,cDefine28,cDefine29,cDefine30,cDefine31,cDefine32,cDefine33
,cDefine34,cDefine35,cDefine36,cDefine37
                                                        )

                                                        select 
                                                        @AutoID,@ID1,@cInvCode,@iNum,@iQuantity,@cItemCode,e.cComunitCode,e.iChangRate,b.cVenCode,v.cVenName,
                                                        @iUnitCost,@iPrice,@iAPrice,@cBatch,0,c.cbMemo,
                                                        null,0,0,0,a.ID,
                                                        @fACost,@iNQuantity,b.cVenCode,@iOriTaxCost,@iOriCost,
                                                        @iOriMoney,@iOriTaxPrice,@ioriSum,@iTaxRate,@iTaxPrice,
                                                        @iSum,1,@cPOID,0,0,
                                                        0,0,null,null,d.bInCost,
                                                        null,0,0,0,@irowno,
                                                        @iArrsId,@cbarvcode,@dbarvdate,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
,a.cDefine22,a.cDefine23,a.cDefine24,a.cDefine25,a.cDefine26,a.cDefine27,a.cDefine28,a.cDefine29,a.cDefine30,a.cDefine31,a.cDefine32,@cDefine33
,a.cDefine34,a.cDefine35,a.cDefine36,a.cDefine37
                                            FROM dbo.PO_Podetails a
                                            INNER JOIN dbo.PO_Pomain b ON a.POID = b.POID
                                            INNER JOIN dbo.Vendor v ON b.cVenCode = v.cVenCode
                                            INNER JOIN dbo.PU_ArrivalVouchs c ON a.ID = c.iPOsID
                                            INNER JOIN dbo.Warehouse d ON d.cWhCode = '{0}'
 left join dbo.Inventory  f ON f.cInvCode = a.cInvCode 
                            LEFT JOIN dbo.ComputationUnit e ON f.cCAComUnitCode = e.cComunitCode
                                            WHERE c.Autoid = '{1}'

EXEC LANTAVIAProcedureUpdatePricePOToRdRecord01 @ID= @ID1

                                    ";
                                }
                                else
                                {
                                    // Without IsADC the statement still joins Vendor. An order
                                    // whose vendor code is not in Vendor inserts nothing, and the
                                    // line fails.
                                    sql = @"INSERT INTO dbo.rdrecords01
                                                        ( 
                                                        AutoID ,ID ,cInvCode ,iNum ,iQuantity ,cItemCode,cAssUnit,iinvexchrate,
                                                        iUnitCost ,iPrice ,iAPrice ,cBatch ,iFlag ,cbMemo,
                                                        dSDate ,iSQuantity ,iSNum ,iMoney ,iPOsID ,
                                                        fACost ,iNQuantity ,chVencode ,iOriTaxCost ,iOriCost ,
                                                        iOriMoney ,iOriTaxPrice ,ioriSum ,iTaxRate ,iTaxPrice ,
                                                        iSum ,bTaxCost ,cPOID ,iMatSettleState ,iBillSettleCount ,
                                                        bLPUseFree ,iOriTrackID ,cbaccounter ,dbKeepDate ,bCosting ,
                                                        iSumBillQuantity ,bVMIUsed ,iExpiratDateCalcu ,isotype ,irowno,
                                                        iArrsId,cbarvcode,dbarvdate,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10
,cDefine22,cDefine23,cDefine24,cDefine25,cDefine26,cDefine27,cDefine28,cDefine29,cDefine30,cDefine31,cDefine32,cDefine33
,cDefine34,cDefine35,cDefine36,cDefine37
                                                        )

                                                        select 
                                                        @AutoID,@ID1,@cInvCode,@iNum,@iQuantity,@cItemCode,e.cComunitCode,e.iChangRate,
                                                        @iUnitCost,@iPrice,@iAPrice,@cBatch,0,c.cbMemo,
                                                        null,0,0,0,a.ID,
                                                        @fACost,@iNQuantity,b.cVenCode,@iOriTaxCost,@iOriCost,
                                                        @iOriMoney,@iOriTaxPrice,@ioriSum,@iTaxRate,@iTaxPrice,
                                                        @iSum,1,@cPOID,0,0,
                                                        0,0,null,null,d.bInCost,
                                                        null,0,0,0,@irowno,
                                                        @iArrsId,@cbarvcode,@dbarvdate,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
,a.cDefine22,a.cDefine23,a.cDefine24,a.cDefine25,a.cDefine26,a.cDefine27,a.cDefine28,a.cDefine29,a.cDefine30,a.cDefine31,a.cDefine32,@cDefine33
,a.cDefine34,a.cDefine35,a.cDefine36,a.cDefine37
                                            FROM dbo.PO_Podetails a
                                            INNER JOIN dbo.PO_Pomain b ON a.POID = b.POID
                                            INNER JOIN dbo.Vendor v ON b.cVenCode = v.cVenCode
                                            INNER JOIN dbo.PU_ArrivalVouchs c ON a.ID = c.iPOsID
                                            INNER JOIN dbo.Warehouse d ON d.cWhCode = '{0}'
 left join dbo.Inventory  f ON f.cInvCode = a.cInvCode 
                            LEFT JOIN dbo.ComputationUnit e ON f.cCAComUnitCode = e.cComunitCode
                                            WHERE c.Autoid = '{1}'

EXEC LANTAVIAProcedureUpdatePricePOToRdRecord01 @ID= @ID1

                                    ";
                                }
                                // {0} is the warehouse code and {1} the arrival line AutoID. The
                                // INNER JOINs mean an unknown warehouse or arrival line inserts
                                // nothing.
                                sql = string.Format(sql,
                                                                                      SqlText(_POArriveMainInfo.WHCode), SqlText(record.DNDetailID));
                                #endregion
                                // The shared command carries the previous statement's parameters,
                                // so they are cleared before this insert binds its own.
                                oCmd.Parameters.Clear();
                                oCmd.Parameters.Add(new SqlParameter("@AutoID", iChildId));
                                oCmd.Parameters.Add(new SqlParameter("@ID1", iFatherId));
                                oCmd.Parameters.Add(new SqlParameter("@cInvCode", record.InvCode));

                                oCmd.Parameters.Add(new SqlParameter("@iQuantity", record.Quantity));
                                if (record.Amount == 0)
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@iNum", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@iNum", record.Amount.ToString("0.00")));
                                }
                                oCmd.Parameters.Add(new SqlParameter("@iUnitCost", iUnitPrice));
                                // Prices, totals and tax fields follow the same arithmetic as in
                                // the order path. Only the way the order line is reached differs:
                                // here it is found through the arrival line.
                                oCmd.Parameters.Add(new SqlParameter("@iPrice", Math.Round(record.Quantity * iUnitPrice, 2)));
                                oCmd.Parameters.Add(new SqlParameter("@iAPrice", Math.Round(record.Quantity * iUnitPrice, 2)));
                                // The row's batch is the request's BatchCode. cBatch from the
                                // arrival line only decides how the stock update is split.
                                oCmd.Parameters.Add(new SqlParameter("@cBatch", record.BatchCode));
                                oCmd.Parameters.Add(new SqlParameter("@cItemCode", record.ProjectCode));
                                oCmd.Parameters.Add(new SqlParameter("@fACost", iNatUnitPrice));
                                oCmd.Parameters.Add(new SqlParameter("@iNQuantity", record.Quantity));
                                oCmd.Parameters.Add(new SqlParameter("@iOriTaxCost", iOriNatUnitPrice));
                                oCmd.Parameters.Add(new SqlParameter("@iOriCost", record.Quantity * iUnitPrice));
                                oCmd.Parameters.Add(new SqlParameter("@iOriMoney", iUnitPrice));
                                oCmd.Parameters.Add(new SqlParameter("@iOriTaxPrice", Math.Round(record.Quantity * iUnitPrice, 2)));
                                oCmd.Parameters.Add(new SqlParameter("@ioriSum", Math.Round(Math.Round(iOriNatUnitPrice * record.Quantity, 2) - Math.Round(record.Quantity * iUnitPrice, 2), 2)));
                                oCmd.Parameters.Add(new SqlParameter("@iTaxRate", Math.Round(iOriNatUnitPrice * record.Quantity, 2)));
                                oCmd.Parameters.Add(new SqlParameter("@iTaxPrice", iTaxPrice));
                                oCmd.Parameters.Add(new SqlParameter("@iSum", Math.Round(Math.Round(iOriNatUnitPrice * record.Quantity, 2) - Math.Round(record.Quantity * iUnitPrice, 2), 2)));
                                oCmd.Parameters.Add(new SqlParameter("@irowno", record.Sequence));
                                // The order field of the row gets the arrival code from the lookup
                                // above.
                                oCmd.Parameters.Add(new SqlParameter("@cPOID", oItemsResult.Rows[0]["cCode"].ToString()));
                                oCmd.Parameters.Add(new SqlParameter("@iArrsId", Autoid)); //行号
                                oCmd.Parameters.Add(new SqlParameter("@cbarvcode", cCode));//采购到货单表头cCode
                                oCmd.Parameters.Add(new SqlParameter("@dbarvdate", dDate));//采购到货单dDate
                                oCmd.Parameters.Add(new SqlParameter("@cDefine33", record.LogIds));
                                if (record.cFree1 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree1", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree1", record.cFree1));
                                }
                                if (record.cFree2 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree2", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree2", record.cFree2));
                                }
                                if (record.cFree3 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree3", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree3", record.cFree3));
                                }
                                if (record.cFree4 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree4", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree4", record.cFree4));
                                }
                                if (record.cFree5 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree5", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree5", record.cFree5));
                                }
                                if (record.cFree6 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree6", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree6", record.cFree6));
                                }
                                if (record.cFree7 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree7", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree7", record.cFree7));
                                }
                                if (record.cFree8 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree8", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree8", record.cFree8));
                                }
                                if (record.cFree9 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree9", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree9", record.cFree9));
                                }
                                if (record.cFree10 == "")
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree10", System.DBNull.Value));
                                }
                                else
                                {
                                    oCmd.Parameters.Add(new SqlParameter("@cFree10", record.cFree10));
                                }
                                oCmd.CommandText = sql;

                                try
                                {
                                    if (oCmd.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("生成采购入库单表体失败，受影响行数<=0；");
                                        throw new System.Exception("生成采购入库单表体失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Error("生成采购入库单表体失败！异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                                    throw new System.Exception("生成采购入库单表体失败！异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                                }
                                #region 回写到货单子表合格品入库数量
                                {
                                    // Both the arrival line's received quantity and its received
                                    // auxiliary amount grow. An Amount of 0 adds 0, not NULL.
                                    sql = @"UPDATE PU_ArrivalVouchs SET fValidInQuan=ISNULL(fValidInQuan,0)+@iQty,fValidInNum=ISNULL(fValidInNum,0)+@iNum WHERE Autoid=@Autoid ";
                                    oCmd.CommandText = sql;
                                    oCmd.Parameters.Clear();
                                    // @iNum here is the unrounded Amount, while the row stored it
                                    // as two-decimal text. For example, 2.346 adds 2.346 here but
                                    // is stored as 2.35.
                                    oCmd.Parameters.Add(new SqlParameter("@iNum", record.Amount));
                                    oCmd.Parameters.Add(new SqlParameter("@iQty", record.Quantity));
                                    oCmd.Parameters.Add(new SqlParameter("@Autoid", record.DNDetailID));
                                    try
                                    {
                                        log.Info("PU_Autoid:" + record.DNDetailID);
                                        oCmd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Error("回写采购到货单子表合格品入库数量失败：单据号：" + _POArriveMainInfo.DNCode +
                                                  ",行号：" + record.Sequence + ";异常：" + ex.Message);
                                        throw new System.Exception("程序异常，请联系开发人员！");
                                    }

                                    // The order line's freceivedqty is found through the arrival
                                    // line's iPOsID.
                                    sql = @"
                                        Update a set 
                                        freceivedqty=isnull(freceivedqty ,0)+ @iQty
                                        FROM  dbo.PO_Podetails  a   where a.ID=(select iPOsID from PU_ArrivalVouchs where Autoid= @ID)";

                                    oCmd.CommandText = sql;
                                    oCmd.Parameters.Clear();
                                    oCmd.Parameters.Add(new SqlParameter("@iQty", record.Quantity));
                                    oCmd.Parameters.Add(new SqlParameter("@ID", record.DNDetailID));
                                    try
                                    {
                                        log.Info("PU_Autoid:" + record.DNDetailID);
                                        oCmd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Error("回写采购订单累计到货数量和累计到货金额失败：采购订单表体行号：" + record.DNDetailID + ";异常：" + ex.Message);
                                        throw new System.Exception("程序异常，请联系开发人员！");
                                    }
                                }
                                #endregion

                                #region 限制入库数量不能大于订单数量
                                {
                                    // Here the order limit counts iReceivedQTY plus freceivedqty.
                                    // For example, order 100, with 40 received directly and 61
                                    // through arrivals, fails.
                                    sql = @"IF EXISTS(SELECT ID FROM dbo.PO_Podetails WHERE isnull(ireceivedqty,0)+isnull(freceivedqty,0)>iQuantity AND ID='{0}')
                            BEGIN
	                            DECLARE @MSG NVARCHAR(100)
	                            SELECT @MSG='ERP入库数量不能大于订单数量！ID：'+CAST(ID AS NVARCHAR(100)) FROM dbo.PO_Podetails WHERE isnull(ireceivedqty,0)+isnull(freceivedqty,0)>iQuantity AND ID='{0}'
 	                            RAISERROR(@MSG,16,1)
                            END";
                                    // The order line id is inlined through SqlText, and RAISERROR
                                    // makes ExecuteNonQuery throw.
                                    sql = string.Format(sql, SqlText(record.PODetailID));
                                    oCmd.CommandText = sql;
                                    oCmd.ExecuteNonQuery();

                                    // Also refuses booking more than the arrival line's own
                                    // quantity; the raised error rolls back the work point.
                                    sql = @"IF EXISTS(SELECT ID FROM dbo.PU_ArrivalVouchs WHERE isnull(fValidInQuan,0)>iQuantity AND Autoid='{0}')
                            BEGIN
	                            DECLARE @MSG NVARCHAR(100)
	                            SELECT @MSG='ERP入库数量不能大于到货单数量！ID：'+CAST(Autoid AS NVARCHAR(100)) FROM dbo.PU_ArrivalVouchs WHERE isnull(fValidInQuan,0)>iQuantity AND Autoid='{0}'
 	                            RAISERROR(@MSG,16,1)
                            END";
                                    // The arrival line id is inlined through SqlText in the same
                                    // way.
                                    sql = string.Format(sql, SqlText(record.DNDetailID));
                                    oCmd.CommandText = sql;
                                    oCmd.ExecuteNonQuery();
                                }
                                #endregion
                                sql = @"select isnull(fValidInQuan,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from PU_ArrivalVouchs a
                        LEFT JOIN (select sum(iNum) NiNum,iArrsId from rdrecords01 GROUP BY iArrsId) b on a.ID=b.iArrsId
                        where  a.Autoid='" + SqlText(record.PODetailID) + "'";
                                DataTable dtNum = DBHelper.SQlReturnData(sql, oCmd);
                                if (dtNum != null && dtNum.Rows.Count > 0)
                                {
                                    foreach (DataRow dr in dtNum.Rows)
                                    {
                                        if (Convert.ToDecimal(dr["fOutQuantity"].ToString()) == Convert.ToDecimal(dr["iQuantity"].ToString()) && Convert.ToDecimal(dr["iNum"].ToString()) != 0 && Convert.ToDecimal(dr["SiNum"].ToString()) != 0)
                                        {
                                            sql = @"Update rdrecords01 set iNum=isnull(iNum,0)+(" + dr["SiNum"].ToString() + ") where autoid='" + iChildId.ToString() + "' ";
                                            // record.Amount is raised before the stock update, so
                                            // both the stock amount and the pending-amount
                                            // reduction below use the raised value.
                                            record.Amount = Convert.ToDecimal(record.Amount.ToString("0.00")) + Convert.ToDecimal(dr["SiNum"].ToString());
                                            DBHelper.CmdExecuteNonQuery(sql, oCmd, "辅计量余数处理失败！");

                                        }
                                    }
                                }
                                // Stock changes only when the bill asks for it. Counters and
                                // over-receipt checks above run either way.
                                if (_POArriveMainInfo.UpdateStock == true)
                                {
                                    #region 数据更新现存量
                                    // UN is set again before the stock calls because the same
                                    // object is shared by every update in the call.
                                    UN.cBustypeUN = "普通采购";
                                    UN.cVouchTypeUN = "01";
                                    UN.TableName = "IA_ST_UnAccountVouch01";
                                    // When the arrival line has a batch, one call adds stock and,
                                    // if UpdateTodoQuantity is set, also lowers the pending
                                    // quantity.
                                    if (cBatch != "")
                                    {
                                        // The request's batch takes the stock, and the pending
                                        // reduction applies to that same row. Both reductions are
                                        // 0 when UpdateTodoQuantity is false.
                                        DBHelper.UpdateCurrentStockCCGC(oCmd, record.InvCode, _POArriveMainInfo.WHCode,
                                                                  record.BatchCode, record.Quantity, iscurrinum == "1" ? record.Amount : 0, record.cFree1, record.cFree2, record.cFree3, record.
                                                                    cFree4, record.cFree5, record.cFree6, record.cFree7, record.cFree8, record.cFree9, record.cFree10, venCode, UN,
                                                                    "", "", "", "", 0, 0, _POArriveMainInfo.UpdateTodoQuantity ? -1 * Convert.ToDecimal(record.Quantity) : 0,
                                                                     _POArriveMainInfo.UpdateTodoQuantity ? -1 * Convert.ToDecimal(record.Amount) : 0, 0, 0, 0, 0,
                                                                     iFatherId, iChildId);
                                    }
                                    else
                                    {
                                        // When the arrival line has no batch, two calls are made.
                                        // The first lowers the pending quantity on the no-batch
                                        // stock row, without adding stock. The second adds stock
                                        // under the batch given in the request.
                                        DBHelper.UpdateCurrentStockCCGC(oCmd, record.InvCode, _POArriveMainInfo.WHCode,
                              "", 0, 0, record.cFree1, record.cFree2, record.cFree3, record.
                                cFree4, record.cFree5, record.cFree6, record.cFree7, record.cFree8, record.cFree9, record.cFree10, venCode, UN,
                                "", "", "", "", 0, 0, _POArriveMainInfo.UpdateTodoQuantity ? -1 * Convert.ToDecimal(record.Quantity) : 0,
                                 _POArriveMainInfo.UpdateTodoQuantity ? -1 * Convert.ToDecimal(record.Amount) : 0, 0, 0, 0, 0,
                                 iFatherId, iChildId);
                                        // This call adds stock under the request's batch, with no
                                        // pending change.
                                        DBHelper.UpdateCurrentStockCCGC(oCmd, record.InvCode, _POArriveMainInfo.WHCode,
                      record.BatchCode, record.Quantity, iscurrinum == "1" ? record.Amount : 0, record.cFree1, record.cFree2, record.cFree3, record.
                        cFree4, record.cFree5, record.cFree6, record.cFree7, record.cFree8, record.cFree9, record.cFree10, venCode, UN,
                        "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0,
                         iFatherId, iChildId);
                                    }
                                    #endregion
                                }

                                #region SN
                                // Lots are recorded even when UpdateStock is false.
                                if (record.LOTNO != null)
                                {
                                    foreach (var item in record.LOTNO)
                                    {
                                        // This is the same positional lot insert as in the order
                                        // path. Its values must follow LANTAVIALotInfo's column
                                        // order.
                                        sql = @"insert into UFSystem..LANTAVIALotInfo select @AutoID,@LotNo,@Quantity,'rdrecords01',@User,@UserName,GETDATE(),@WorkPoint,@ID,@Identification";
                                        oCmd.CommandText = sql;
                                        oCmd.Parameters.Clear();
                                        oCmd.Parameters.Add(new SqlParameter("@AutoID", iChildId));
                                        oCmd.Parameters.Add(new SqlParameter("@LotNo", (object)item.LotNo ?? ""));
                                        oCmd.Parameters.Add(new SqlParameter("@Quantity", (object)item.Quantity ?? DBNull.Value));
                                        oCmd.Parameters.Add(new SqlParameter("@User", (object)_POArriveMainInfo.User ?? ""));
                                        oCmd.Parameters.Add(new SqlParameter("@UserName", (object)personInfo.UserName ?? ""));
                                        oCmd.Parameters.Add(new SqlParameter("@WorkPoint", (object)WorkPoint ?? ""));
                                        oCmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                                        oCmd.Parameters.Add(new SqlParameter("@Identification", (object)item.Identification ?? ""));
                                        oCmd.ExecuteNonQuery();
                                    }
                                }
                                #endregion
                                // lstId is overwritten, not appended, so it names only the current
                                // bill's header. If a bill inserts no lines, it still holds the
                                // previous bill's id from the same work point, or stays empty for
                                // the first bill.
                                lstId = "'" + iFatherId.ToString() + "',";
                                iChildId--;
                            }
                        }
                        #endregion
                        #region 返回数据
                        // The line query INNER JOINs DEPARTMENT and VENDOR. A receipt whose
                        // department code matches no department returns its header but no lines.
                        sql = @"  select DISTINCT a.ID as ID,a.ID as IDs,a.cCode as RCVTCode,a.cVenCode,D.cVenName,
                                a.cWhCode WHCode,c.cWhName WHName,cARVCode as DNCode,cMaker as CreateUser,
                                dnmaketime as CreateDateTime,cHandler as Checker,dVeriDate as CheckDateTime ,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                                FROM  RdRecord01 a 
                                INNER JOIN Warehouse C ON a.cWhCode=C.cWhCode
                                INNER JOIN VENDOR D ON A.CVENCODE=D.CVENCODE WHERE 1=1 and a.ID in ({0})  
                              
                       select DISTINCT a.ID as IDs, AutoID as DetailID,irowno as Sequence,
                            cInvCode as InvCode,iQuantity as Quantity,iNum as Amount,iArrsId as DNDetailID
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
                            INNER JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE
                            INNER JOIN VENDOR D ON A.CVENCODE=D.CVENCODE WHERE 1=1 and a.ID in ({0})  ";
                        sql = string.Format(sql, lstId.TrimEnd(','));
                        if (dsH != null)
                        {
                            // The merged rows join those of earlier bills and work points.
                            dsH.Merge(DBHelper.SQlReturnDataSet(sql, oCmd));
                        }
                        else
                        {
                            dsH = DBHelper.SQlReturnDataSet(sql, oCmd);
                        }

                        oCmd.CommandType = CommandType.Text;
                        oCmd.Parameters.Clear();
                        #endregion
                    }
                    // One commit covers all bills of the work point.
                    oCmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (oCmd.Transaction != null)
                    {
                        // The rollback undoes every bill of the work point.
                        oCmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    if (dsH == null)
                    {
                        throw new System.Exception(ex.Message);
                    }

                    while (dsH.Tables[0].Rows.Count > headCount) dsH.Tables[0].Rows.RemoveAt(headCount);
                    while (dsH.Tables[1].Rows.Count > detailCount) dsH.Tables[1].Rows.RemoveAt(detailCount);
                    // Each bill of the failed work point gets a failure header and failure lines,
                    // which carry DNDetailID.
                    bills.ForEach(a =>
                    {
                        var row = dsH.Tables[0].NewRow();
                        int id = idMax--;
                        row["IDs"] = id;
                        row["IsSuccess"] = false;
                        row["Message"] = ex.Message;
                        dsH.Tables[0].Rows.Add(row);
                        a.details.ForEach(d =>
                        {
                            var rowB = dsH.Tables[1].NewRow();
                            rowB["IDs"] = id;
                            rowB["LogIds"] = d.LogIds;
                            // This schema always has DNDetailID, so it is set without a column
                            // check.
                            rowB["DNDetailID"] = d.DNDetailID;
                            rowB["Sequence"] = d.Sequence;
                            dsH.Tables[1].Rows.Add(rowB);
                        });
                    });


                }
                finally
                {
                    if (oCon.State == ConnectionState.Open)
                    {
                        oCon.Close();
                    }
                    oCon.Dispose();
                }
            }
            // Header and detail rows are nested by IDs, as in the order path.
            returnJson = JSON.DataSetToJson(dsH, "details", "IDs");
            return returnJson;
        }
        /// <summary>
        /// Marks receipts as audited with the user and current time. Each work point gets one
        /// transaction. Failures are not thrown; they are written onto every detail of that work
        /// point. The input list itself is returned as JSON.
        /// </summary>
        public string Approve(List<LANTAVIAPurchaseReceiveDoc> infos)
        {
            List<LANTAVIAPurchaseReceiveDoc> lst = new List<LANTAVIAPurchaseReceiveDoc>();
            if (infos.Count <=0)
            {
                throw new System.Exception("传送数据为空！");
            }
            string hCode = string.Empty;

            SqlConnection oCon = new SqlConnection();
            SqlCommand oCmd = new SqlCommand();
            string sql = string.Empty;

            // Work points are handled in order of first appearance, each in a separate
            // transaction.
            List<string> worklsit = infos.Select(t => t.WorkPoint).Distinct().ToList();
            foreach (var WorkPoint in worklsit)
            {
                List<LANTAVIAPurchaseReceiveDoc> bills = infos.Where(a => a.WorkPoint == WorkPoint).ToList();
                try
                {
                    oCon = new SqlConnection(ConnString(WorkPoint));
                    oCon.Open();
                    SqlTransaction oTran = oCon.BeginTransaction();
                    oCmd = new SqlCommand();
                    oCmd.Transaction = oTran;
                    oCmd.Connection = oCon;
                    // Bills are audited one by one. Any exception stops the rest of the work point
                    // and rolls back the bills already audited.
                    foreach (LANTAVIAPurchaseReceiveDoc item in bills)
                    {
                        LANTAVIAUserInfo personInfo = new LANTAVIAUserInfo();
                        // The looked-up user name becomes cVerifier. It is inlined through
                        // SqlText.
                        personInfo = DBHelper.GetPersonInfo(item.User, oCmd);
                        // An operation time before the year 2000 fails the whole work point, not
                        // only this bill.
                        if (item.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new System.Exception("请输入正确的操作时间：" + item.MTime.ToString());
                        }
                        // The database name is the item's work point. cAuditTime gets the full
                        // current time and cAuditDate the date only.
                        DBHelper.CmdExecuteNonQuery(String.Format(@"UPDATE [{0}].dbo.RdRecord01 SET cVerifier ='" + SqlText(personInfo.UserName) + @"' ,
                            cAuditTime=GETDATE(),cAuditDate=CONVERT(NVARCHAR(10), GETDATE(), 23) WHERE ID='" + SqlText(item.ID) + "'", SqlName(item.WorkPoint)), oCmd, "未查询到对应数据！");
                        oCmd.CommandType = CommandType.Text;
                        oCmd.Parameters.Clear();
                    }
                    // Only the header's verifier and audit time change; the lines stay untouched.
                    oCmd.Transaction.Commit();
                    // Success flags are set only after the commit, so a commit failure still
                    // reports failure.
                    infos.Where(a => a.WorkPoint == WorkPoint).ToList().ForEach(a => {
                        a.details.ForEach(d => {
                            d.IsSuccess = true;
                            d.Message = "";
                        });
                    });
                }
                catch (Exception ex)
                {
                    if (oCmd.Transaction != null)
                    {
                        oCmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // The catch marks every line of the work point as failed with the message, and
                    // the loop continues with the next work point. No exception leaves the method.
                    infos.Where(a=>a.WorkPoint==WorkPoint).ToList().ForEach(a=> { 
                    a.details.ForEach(d=> {
                        d.IsSuccess = false;
                        d.Message =ex.Message;
                    });
                    });
                   
                }
                finally
                {
                    if (oCon.State == ConnectionState.Open)
                    {
                        oCon.Close();
                    }
                    oCon.Dispose();
                }
            }
            // The caller's own objects are serialised. Results therefore come back as IsSuccess
            // and Message on each detail, and the same objects are changed in place.
            var json = JsonConvert.SerializeObject(infos);
            return json;
        }

       
      
        /// <summary>
        /// Deletes receipt headers by ID. Each work point gets one transaction. The first failing
        /// work point throws, leaving earlier work points committed. On success it returns an empty
        /// string.
        /// </summary>
        public string Delete(List<LANTAVIAPurchaseReceiveDoc> infos)
        {
            List<LANTAVIAPurchaseReceiveDoc> lst = new List<LANTAVIAPurchaseReceiveDoc>();

            if (infos.Count <=0)
            {
                throw new System.Exception("传送数据为空！");
            }

            string hCode = string.Empty;

            SqlConnection oCon = new SqlConnection();
            SqlCommand oCmd = new SqlCommand();
            string sql = string.Empty;
            // Distinct work points are handled in first-appearance order. A failing one throws and
            // ends the call.
            foreach (string WorkPoint in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    // Each work point opens its own connection through ConnString.
                    oCon = new SqlConnection(ConnString(WorkPoint));
                    oCon.Open();
                    SqlTransaction oTran = oCon.BeginTransaction();
                    oCmd = new SqlCommand();
                    oCmd.Transaction = oTran;
                    oCmd.Connection = oCon;
                    // Iterates the full list and skips items from other work points, which keeps
                    // the input order within a work point.
                    foreach (LANTAVIAPurchaseReceiveDoc item in infos)
                    {
                        if (WorkPoint != item.WorkPoint)
                        {
                            continue;
                        }
                        // A bad time aborts the work point and, through the rethrow, the whole
                        // call.
                        if (item.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new System.Exception("请输入正确的操作时间：" + item.MTime.ToString());
                        }
                        // RdRecord01 and its rdrecords01 lines are deleted here, in the item's work
                        // point; the statement touches no stock or order counters.
                        oCmd.Parameters.Add(new SqlParameter("@ID", (object)item.ID ?? DBNull.Value));
                        // @ID is bound for the line delete, while the header delete inlines the
                        // same ID through SqlText. Both deletes target the database named by the
                        // item's work point, bracket-escaped by SqlName.
                        DBHelper.CmdExecuteNonQuery(String.Format(" DELETE [{1}].dbo.RdRecord01 WHERE ID='{0}' DELETE [{1}].dbo.rdrecords01 WHERE ID=@ID", SqlText(item.ID), SqlName(item.WorkPoint)), oCmd, "未查询到对应数据！");
                        oCmd.CommandType = CommandType.Text;
                        // Clearing after each item leaves the next item with a single @ID
                        // parameter.
                        oCmd.Parameters.Clear();
                    }
                    // One commit covers all deletes of the work point.
                    oCmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (oCmd.Transaction != null)
                    {
                        oCmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // Earlier work points stay committed, and later ones are never attempted.
                    throw new System.Exception(ex.Message);

                }
                finally
                {
                    if (oCon.State == ConnectionState.Open)
                    {
                        oCon.Close();
                    }
                    oCon.Dispose();
                }
            }
            // hCode is never assigned after it is set to empty, so success returns "".
            return hCode;
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' literal in concatenated
        /// SQL. For example, O'Neil becomes O''Neil. A null value gives an empty string, so a
        /// missing filter value turns into a match on ''.
        /// </summary>
        private static string SqlText(object value)
        {
            // Non-string values use their own ToString(), so a DateTime or decimal takes the
            // current culture's format.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Doubles every closing bracket so the value can sit inside [...] as a database name. For
        /// example, a]b becomes a]]b. A null value gives an empty string, which produces [] in the
        /// statement.
        /// </summary>
        private static string SqlName(string value)
        {
            // The result is meant to sit between [ and ], as the database name in the Approve and
            // Delete statements.
            return value == null ? "" : value.Replace("]", "]]");
        }

        /// <summary>
        /// The work point is formatted straight into the connection string template, so ';', '=',
        /// quote characters and control characters are rejected. Otherwise they could add or change
        /// connection keywords. A null work point passes this check and String.Format inserts an
        /// empty string in its place.
        /// </summary>
        private static string ConnString(string workPoint)
        {
            // For example, "WP;Pooling=false" is refused for its ';' and '=', while "001_ABC"
            // passes. Any character for which char.IsControl is true, such as a tab or a newline,
            // is also refused.
            if (workPoint != null && (workPoint.IndexOfAny(new char[] { ';', '=', '\'', '"' }) >= 0 || workPoint.Any(char.IsControl)))
            {
                throw new System.Exception("站点参数不正确：" + workPoint);
            }
            // connString comes from the ERPConnStr setting and is used as a format template; {0}
            // receives the work point.
            return DBHelper.ConnectionStringFor(connString, workPoint);
        }

    }
}
