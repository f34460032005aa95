/*
 * Reads, creates, audits and deletes purchase arrival vouchers (PU_ArrivalVouch headers with
 * PU_ArrivalVouchs rows) in per-plant SQL Server databases, taking ICSPOArrive batches keyed by
 * WorkPoint. Each public method splits its input by distinct WorkPoint, opens a connection from
 * GetConnectionString for each plant, and runs that plant's items on one SqlCommand inside one
 * transaction, which it commits or rolls back as a unit. Create first marks ASN barcode lines as
 * received, then calls CreatePUArrive for each bill and turns a failure row from it into an
 * exception so the barcode updates roll back. CreatePUArrive builds the voucher from the purchase
 * order, checks line quantities, updates order totals and stock, and returns header and detail
 * rows as JSON, with failure rows in place of any plant whose work was rolled back. Settings are
 * read once from appSettings into static fields and shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;
using BrilaTro.Entity;
using BrilaTro.Common;
using log4net;
using System.Configuration;
using System.Reflection;

namespace BrilaTro.DataProject
{
    /// <summary>
    /// Has no instance fields; the only shared state is the static configuration below, read when
    /// the type is first used.
    /// </summary>
    public class CreatePOArrive
    {

        /// <summary>
        /// Catch blocks below log only the exception message before rethrowing, so the logged text
        /// matches what callers receive.
        /// </summary>
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Base ERP connection string; GetConnectionString passes it to
        /// DBHelper.ConnectionStringFor together with a work point to get each plant's connection.
        /// </summary>
        private static string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        private static string ConnStr = ConfigurationManager.AppSettings["ConnStr"];
        /// <summary>
        /// CreatePUArrive declares a local variable with this same name, taken from the work point,
        /// so that method never reads this field.
        /// </summary>
        private static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];
        /// <summary>
        /// Passed to DBHelper.GetDefaultTemplate; the result is stored as iVTid on every header
        /// CreatePUArrive inserts.
        /// </summary>
        private static string Type = ConfigurationManager.AppSettings["Type"];
        /// <summary>
        /// Compared with the literal "是"; when equal, CreatePUArrive stops a bill while
        /// DBHelper.IsInventoryConsolidation returns false.
        /// </summary>
        private static string isArrange = ConfigurationManager.AppSettings["isArrange"];
        /// <summary>
        /// When "1", body rows are written with the inventory's default warehouse and the stock
        /// update runs; any other value inserts rows with no warehouse and no stock update.
        /// </summary>
        private static string IsMrp = ConfigurationManager.AppSettings["IsMrp"];
        /// <summary>
        /// When "1", the stock update also receives the detail's Amount; any other value passes
        /// zero in that argument.
        /// </summary>
        private static String iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];

        /// <summary>
        /// Builds the plant's connection string and rejects a work point that changes anything
        /// other than the values it is substituted into. Both builds use the same base string; any
        /// key of the marker build must survive, with the same value after the marker is swapped
        /// for the work point.
        /// </summary>
        private static string GetConnectionString(string workPoint)
        {
            // A random marker cannot occur by chance in the base string, so wherever it shows up
            // in the template build is exactly where the work point is placed.
            string marker = Guid.NewGuid().ToString("N");
            SqlConnectionStringBuilder template = new SqlConnectionStringBuilder(DBHelper.ConnectionStringFor(connString, marker));
            string formatted = DBHelper.ConnectionStringFor(connString, workPoint);
            SqlConnectionStringBuilder actual = new SqlConnectionStringBuilder(formatted);
            foreach (string key in template.Keys)
            {
                // Example: if the template holds Database=X_<marker>, the expected value for work
                // point "A" is X_A. A work point such as "A;Pooling=false" parses into
                // Database=X_A plus another key, so the value no longer equals X_A;Pooling=false
                // and the check fails.
                string expected = Convert.ToString(template[key]).Replace(marker, workPoint ?? "");
                // A null work point is compared as an empty string; any missing key or changed
                // value raises the invalid-site exception before a connection is opened.
                if (!actual.ContainsKey(key) || Convert.ToString(actual[key]) != expected)
                {
                    throw new Exception("站点无效：" + workPoint);
                }
            }
            // Returns the string built with the real work point, which is the one just checked key
            // by key.
            return formatted;
        }

        /// <summary>
        /// Queries arrival headers joined with their rows, department and vendor for each item,
        /// filtered by the item's bill code, time and user, and returns the rows of all plants as
        /// one JSON array. The transaction only wraps reads; a failure still stops at that plant
        /// and rethrows.
        /// </summary>
        public string Get(List<ICSPOArrive> infos)
        {
            List<ICSPOArrive> bills = new List<ICSPOArrive>();
            DataTable PoArriveHead = null;
            DataTable PoArriveDetail = null;
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }

            string sql = string.Empty;

            SqlConnection conn = new SqlConnection();
            SqlCommand com = new SqlCommand();
            // Distinct work points in order of first appearance; each pass of the outer loop
            // handles one plant and skips items of other plants at the inner continue.
            var WorkPointList = infos.Select(t => t.WorkPoint).Distinct().ToList();
            foreach (var WorkPoint in WorkPointList)
            {
                try
                {
                    // A new connection and command per plant; the transaction started next is
                    // attached to the command so every helper call that takes com runs inside it.
                    conn = new SqlConnection(GetConnectionString(WorkPoint));
                    conn.Open();
                    SqlTransaction Transaction = conn.BeginTransaction();
                    com = new SqlCommand();
                    com.Transaction = Transaction;
                    com.Connection = conn;
                    foreach (ICSPOArrive item in infos)
                    {
                        if (WorkPoint != item.WorkPoint) continue;
                        LANTAVIAUserInfo userInfo = new LANTAVIAUserInfo();
                        // The user lookup goes through com, so it runs on this plant's connection
                        // and transaction.
                        userInfo = DBHelper.GetPersonInfo(item.User, com);
                        // Any MTime before the start of 2000, including DateTime.MinValue from an
                        // unset field, aborts the whole plant.
                        if (item.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + item.MTime.ToString());

                        }
                        else
                        {
                            // Only iBillType 0 vouchers are read, and the inner joins drop any
                            // voucher whose department or vendor code has no match.
                            sql = @"  SELECT A.ID,A.cCode,A.cVenCode,D.cVenName,C.CDEPNAME,A.cDepCode,C.cDepName,A.cpocode,A.cMaker,A.cMakeTime,A.cverifier,A.caudittime,
                             B.Autoid,B.irowno ,B.cInvCode ,B.INUM,B.iQuantity,B.fValidInQuan,B.iPOsID
                             FROM PU_ArrivalVouch A
                             INNER JOIN PU_ArrivalVouchs B ON A.ID=B.ID
                             INNER JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE
                             INNER JOIN VENDOR D ON A.CVENCODE=D.CVENCODE WHERE 1=1 and A.iBillType=0";
                            // The bill-code filter is appended only when DNCode has text;
                            // otherwise all bills passing the other filters are returned.
                            if (!string.IsNullOrWhiteSpace(item.DNCode))
                            {

                                sql += " and a.cCode=@DNCode";

                            }
                            if (!string.IsNullOrWhiteSpace(item.MTime.ToString()))
                            {

                                // The ISNULL chain compares the first non-null of modify time,
                                // audit time and make time; e.g. an audited bill never modified is
                                // compared by its audit time.
                                sql += " and ISNULL(a.cModifyTime,ISNULL(a.cAuditTime, ISNULL(a.cModifyTime, a.cmaketime)))>=@MTime";

                            }
                            // The filter is appended when item.User has text, while the value
                            // bound to @User below is the user name returned by
                            // DBHelper.GetPersonInfo.
                            if (!string.IsNullOrWhiteSpace(item.User))
                            {

                                sql += " and a.CMAKER=@User";

                            }
                            // All three parameters are bound whatever filters were appended; one
                            // the text never mentions is simply not referenced by the query.
                            com.Parameters.Clear();
                            com.Parameters.Add(new SqlParameter("@DNCode", item.DNCode ?? ""));
                            com.Parameters.Add(new SqlParameter("@MTime", item.MTime));
                            com.Parameters.Add(new SqlParameter("@User", userInfo.UserName ?? ""));
                            PoArriveHead = DBHelper.SQlReturnData(sql, com);

                            // The first result table becomes the accumulator and later tables are
                            // merged into it; with no primary key, DataTable.Merge appends their
                            // rows.
                            if (PoArriveDetail == null)
                            {
                                PoArriveDetail = PoArriveHead;
                            }
                            else
                            {
                                PoArriveDetail.Merge(PoArriveHead);
                            }
                            com.CommandType = CommandType.Text;
                            com.Parameters.Clear();
                        }
                    }
                    // Each plant commits separately, so plants handled before a failing one have
                    // already finished when the exception is raised.
                    com.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back this plant and rethrows with the message only; the original
                    // exception type and stack are not passed on.
                    if (com.Transaction != null)
                    {
                        com.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Runs on success and failure so each plant's connection is closed and
                    // disposed before the next plant opens its own.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            // Every distinct work point has at least one item, so on reaching here the accumulator
            // holds at least one query result and serializes as a JSON array of rows.
            return JsonConvert.SerializeObject(PoArriveDetail);
        }

        /// <summary>
        /// Receives barcodes against an ASN and then creates the arrival voucher per bill; per
        /// plant, the barcode updates commit only if every bill's voucher was created.
        /// </summary>
        public string Create(List<ICSPOArrive> infos)
        {

            string sql = string.Empty;
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string msg = string.Empty;
            VouchKey pulist = new VouchKey();
            SqlConnection conn = new SqlConnection();
            SqlCommand com = new SqlCommand();
            // Grouping matches the other methods: one connection and transaction per distinct work
            // point, items of other plants skipped.
            var WorkPointList = infos.Select(t => t.WorkPoint).Distinct().ToList();
            foreach (var WorkPoint in WorkPointList)
            {
                try
                {
                    conn = new SqlConnection(GetConnectionString(WorkPoint));
                    conn.Open();
                    SqlTransaction Transaction = conn.BeginTransaction();
                    com = new SqlCommand();
                    com.Transaction = Transaction;
                    com.Connection = conn;
                    foreach (ICSPOArrive item in infos)
                    {
                        if (WorkPoint != item.WorkPoint) continue;
                        // The time check runs before any barcode is touched, so a bad MTime leaves
                        // this plant's earlier items to roll back with it.
                        if (item.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + item.MTime.ToString());

                        }
                        else
                        {
                            string LogIds = "";
                            foreach (var detail in item.details)
                            {
                                // If the lot already has a received quantity above zero on this
                                // ASN and plant, RAISERROR with severity 16 surfaces as a
                                // SqlException and aborts the plant; otherwise the detail's
                                // quantity is added to RECEIVEQTY.
                                sql = @"IF EXISTS(SELECT LOTNO  FROM ICSASNDETAIL WHERE LOTNO=@LOTNO AND STNO=@ASNNO AND ISNULL(RECEIVEQTY,0)>0 and WorkPoint=@WorkPoint)
	                                         RAISERROR('条码：%s，已到货不能重复到货！',16,1,@LOTNO)
                                    UPDATE ICSASNDETAIL SET RECEIVEQTY=ISNULL(RECEIVEQTY,0)+@Quantity WHERE LOTNO=@LOTNO AND STNO=@ASNNO and WorkPoint=@WorkPoint";
                                com.Parameters.Clear();
                                com.Parameters.Add(new SqlParameter("@LOTNO", detail.LOTNO));
                                com.Parameters.Add(new SqlParameter("@ASNNO", item.ASNNO));
                                com.Parameters.Add(new SqlParameter("@WorkPoint", item.WorkPoint));
                                com.Parameters.Add(new SqlParameter("@Quantity", detail.Quantity));
                                
                                // DBHelper.CmdExecuteNonQuery receives a message naming the ASN
                                // number and lot, for the case where the update finds no matching
                                // barcode line.
                                DBHelper.CmdExecuteNonQuery(sql, com, "送货单号：" + item.ASNNO + "，条码：" + detail.LOTNO + "未查询到对应数据！");
                                // Quoted lot numbers are collected only so the check below can
                                // tell whether the bill had any detail.
                                LogIds += "'" + detail.LOTNO + "',";
                            }
                            com.Parameters.Clear();
                            // A bill with no details fails here, before CreatePUArrive is called
                            // for it.
                            if (string.IsNullOrWhiteSpace(LogIds))
                                throw new Exception("送货单号：" + item.ASNNO + "，无条码信息！");                          

                            // CreatePUArrive opens its own connection and transaction. Its receipt
                            // inserts commit on their own and do not wait for the barcode updates
                            // in this transaction. It answers a failed receipt as a row with
                            // IsSuccess false, which fails the plant here so the barcodes roll back.
                            var failed = Newtonsoft.Json.Linq.JArray.Parse(CreatePUArrive(new List<ICSPOArrive> { item })).FirstOrDefault(r => !(bool)r["IsSuccess"]);
                            if (failed != null) throw new Exception((string)failed["Message"]);
                        }
                    }
                    // One commit covers the barcode updates of every bill of this plant.
                    com.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (com.Transaction != null)
                    {
                        com.Transaction.Rollback();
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

            // msg is never assigned, so a successful run returns an empty string.
            return msg;
        }

        /// <summary>
        /// Creates one arrival header per bill and one row per detail from the linked purchase
        /// order, and returns the created headers and rows as JSON. A plant that fails is rolled
        /// back and reported with IsSuccess false rows instead of an exception, and later plants
        /// still run.
        /// </summary>
        public string CreatePUArrive(List<ICSPOArrive> Bills)
        {

            string sql = string.Empty;
            // Holds the quoted header ID of the current bill for the IN clause of the read-back
            // query.
            String logID = "";
            DataSet ds = null;
            SqlConnection Conn = new SqlConnection();
            SqlCommand com = new SqlCommand();
            // Detail count of the current bill, used to reserve that many child IDs.
            int Dlen = 0;

            List<ICSPOArrive> infos = new List<ICSPOArrive>();
            var WorkPointList = Bills.Select(t => t.WorkPoint).Distinct().ToList();
            // Counts down from int.MaxValue to give each failed bill its own IDs key in the result
            // tables.
            int idMax = int.MaxValue;
            foreach (var WorkPoint in WorkPointList)
            {
                // Row counts taken before this plant starts, so a failure can cut the result back
                // to what earlier plants produced.
                int headCount = ds == null ? 0 : ds.Tables[0].Rows.Count;
                int detailCount = ds == null ? 0 : ds.Tables[1].Rows.Count;
                // Unlike the other methods, the plant's bills are selected up front so the failure
                // path can emit a row for each of them.
                var infos1 = Bills.Where(a => a.WorkPoint == WorkPoint).ToList();
                try
                {
                    Conn = new SqlConnection(GetConnectionString(WorkPoint));
                    Conn.Open();
                    SqlTransaction Transaction = Conn.BeginTransaction();
                    com = new SqlCommand();

                    com.Transaction = Transaction;
                    com.Connection = Conn;
                    // The TOP 0 queries return two empty tables with the result schema, so later
                    // reads can be merged and failure rows can be added even when no voucher was
                    // created.
                    if (ds == null)
                    {
                        sql = @"SELECT top 0 A.ID as ID,A.ID as IDs,A.cCode as DNCode ,A.cVenCode,D.cVenName,A.cDepCode,C.cDepName,
                             A.cpocode as POCode,A.cMaker as CreateUser,A.cMakeTime as CreateDateTime,
                             A.cverifier as Checker,A.caudittime as CheckDateTime,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                             FROM PU_ArrivalVouch A
                             left JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE
                             left JOIN VENDOR D ON A.CVENCODE=D.CVENCODE 
                             WHERE A.ID = '0'

                            SELECT top 0 A.ID as IDs,B.Autoid as DetailID,B.ivouchrowno as Sequence,B.cInvCode as InvCode,
                             B.INUM as Amount,B.iQuantity as Quantity,B.fValidInQuan as RCVQuantity,B.iPOsID as PODetailID
                            ,isnull(b.cItemCode,'') ProjectCode,
                            isnull(b.cbatch,'') cBatch,
                            '' version ,'' brand,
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
                             FROM PU_ArrivalVouch A
                             INNER JOIN PU_ArrivalVouchs B ON A.ID=B.ID
                             WHERE A.ID = '0'";
                        ds = DBHelper.SQlReturnDataSet(sql, com);
                    }
                    foreach (var item in infos1)
                    {
                        logID = "";
                        LANTAVIAUserInfo userInfo = new LANTAVIAUserInfo();
                        // The lookup runs through com inside the plant transaction; its UserName
                        // becomes maker and verifier of the new header.
                        userInfo = DBHelper.GetPersonInfo(item.User, com);
                        // With the "是" setting, a pending inventory consolidation stops this bill,
                        // which fails the whole plant.
                        if (isArrange == "是" && !DBHelper.IsInventoryConsolidation(com, item.WorkPoint))
                        {
                            throw new Exception("U8正在整理现存量，请稍后再试");
                        }
                        // Details are counted first because the number of child IDs reserved below
                        // depends on it.
                        Dlen = item.details.Count();
                        // Takes the part after the first underscore of the work point, e.g.
                        // "P_DB1" gives "DB1"; a work point without an underscore throws and fails
                        // the plant.
                        string ERPDB = item.WorkPoint.Split('_')[1];
                        DateTime time = DateTime.Now;
                        // Reserves IDs for one header and Dlen rows; iFatherId becomes the header
                        // ID and iChildId the first row Autoid, which the loop below counts down
                        // from.
                        Dictionary<string, Int32> codes = DBHelper.GetAllCode(ERPDB ?? "", "PuArrival", Dlen.ToString() ?? "", item.WorkPoint, com);
                        int ID = Convert.ToInt32(codes["iFatherId"].ToString());
                        int IDs = Convert.ToInt32(codes["iChildId"].ToString());
                        DateTime time2 = DateTime.Now;
                        // The bill code is generated for the current time and stored as cCode of
                        // the new header.
                        string RDCode = DBHelper.GetAllRDCode("26", time.ToString() ?? "", "admin", "", item.WorkPoint, com);
                        string RdTemplatecode = DBHelper.GetDefaultTemplate(Type, com);

                        // Copies vendor, department, payment, currency and rate (nflat as
                        // iExchRate) from the order header matched by cPOID, stamps the user as
                        // both maker and verifier, and fills make and audit times with the
                        // server's current time.
                        sql = @"INSERT INTO dbo.PU_ArrivalVouch
(iVTid, ID, cCode, cPTCode, dDate, cVenCode, cDepCode, cPersonCode, cPayCode, cexch_name, iExchRate, iTaxRate,  cMemo, cBusType, cMaker, bNegative,
iDiscountTaxType, iBillType, cMakeTime, cAuditDate, caudittime, cverifier, iverifystateex, IsWfControlled, iflowid, iPrintCount, cpocode,cDefine11)
SELECT top 1 @iVTid, @ID, @cCode, cPTCode, CONVERT(NVARCHAR(10), GETDATE(), 23), cVenCode, cDepCode, cPersonCode, cPayCode, cexch_name, nflat, iTaxRate, cMemo, '普通采购', @User, 0,
iDiscountTaxType, 0, GETDATE(), CONVERT(NVARCHAR(10), GETDATE(), 23), GETDATE(), @User, 2, 0, 0, iPrintCount, cPOID,cDefine11
FROM PO_Pomain WHERE 1=1 AND cPOID = @POID ";

                        com.Parameters.Clear();
                        com.Parameters.Add(new SqlParameter("@iVTid", RdTemplatecode));
                        com.Parameters.Add(new SqlParameter("@ID", ID));
                        com.Parameters.Add(new SqlParameter("@cCode", RDCode));
                        com.Parameters.Add(new SqlParameter("@User", userInfo.UserName));
                        com.Parameters.Add(new SqlParameter("@POID", item.POCode));
                        com.CommandText = sql;
                        try
                        {
                            // Zero affected rows means no PO_Pomain row has that cPOID, so no
                            // header was written.
                            if (com.ExecuteNonQuery() <= 0)
                            {
                                log.Error("生成采购到货单表头失败，受影响行数<=0；");
                                throw new Exception("生成采购到货单表头失败，受影响行数<=0；");
                            }
                        }
                        catch (Exception ex)
                        {
                            // The rethrown message carries the order code and the SQL text; the
                            // plant's catch turns it into failure rows.
                            log.Error("生成采购到货单表头失败！采购订单号：" + item.POCode + "；异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                            throw new Exception("生成采购到货单表头失败！采购订单号：" + item.POCode + "；异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                        }


                        // Each detail becomes one body row with Autoid IDs, then IDs is lowered by
                        // one for the next detail.
                        foreach (var item1 in item.details)
                        {
                            // Guards against over-receiving: already arrived minus refused plus
                            // this quantity must not exceed the ordered quantity. Example: ordered
                            // 100, arrived 80, refused 5; a new 25 gives 100 and passes, a new 30
                            // gives 105 and is rejected.
                            sql = @"SELECT iQuantity,isnull(iArrQTY,0) iArrQTY,isnull(fPoRefuseQuantity,0) fPoRefuseQuantity from PO_Podetails a where a.id=@PODetailID ";
                            // Parameters are added without clearing, so the header parameters are
                            // still on the command; they are cleared at the body insert.
                            com.Parameters.Add(new SqlParameter("@PODetailID", item1.PODetailID));
                            DataTable dt0 = DBHelper.SQlReturnData(sql, com);
                            if (dt0 != null && dt0.Rows.Count > 0 && Convert.ToDecimal(dt0.Rows[0][1].ToString()) - Convert.ToDecimal(dt0.Rows[0][2].ToString()) + item1.Quantity > Convert.ToDecimal(dt0.Rows[0][0].ToString()))
                            {
                                throw new Exception("本次数量超出当前订单行：" + item1.PODetailID + "数量！");
                            }
                            // DBHelper.ISCFREE receives all ten free-item values and the command
                            // before the row is written, so it runs on this plant's transaction.
                            DBHelper.ISCFREE(item1.cFree1, item1.cFree2, item1.cFree3, item1.cFree4, item1.cFree5, item1.cFree6, item1.cFree7, item1.cFree8, item1.cFree9, item1.cFree10, com);
                            int iMassDate = 0;
                            int cMassUnit = 0;

                            sql = @"SELECT cInvCode, ISNULL(iMassDate, 0) iMassDate, ISNULL(cMassUnit, 0) cMassUnit FROM Inventory WHERE cInvCode = @InvCode ";

                            // @InvCode stays on the command and is reused by the default-warehouse
                            // lookup below.
                            com.Parameters.Add(new SqlParameter("@InvCode", item1.InvCode));
                            DataTable dtInv = DBHelper.SQlReturnData(sql, com);
                            // A detail whose inventory code has no Inventory row fails the plant
                            // before anything is inserted for it.
                            if (dtInv.Rows.Count == 0)
                            {
                                log.Error("存货档案不存在");
                                throw new Exception("存货档案不存在");
                            }
                            // Convert.ToInt16 throws for values outside the Int16 range, which
                            // fails the plant.
                            iMassDate = Convert.ToInt16(dtInv.Rows[0]["iMassDate"].ToString());
                            cMassUnit = Convert.ToInt16(dtInv.Rows[0]["cMassUnit"].ToString());
                            // With IsMrp set to "1", the inventory must have a default warehouse
                            // row, and the row is inserted with that warehouse plus a stock
                            // update.
                            if (IsMrp == "1")
                            {
                                String cWhCode = "";
                                sql = @"SELECT cDefWareHouse FROM Inventory WHERE cInvCode = @InvCode ";
                                // No parameters were added since the previous query, so @InvCode
                                // still selects the same inventory.
                                dtInv = DBHelper.SQlReturnData(sql, com);
                                if (dtInv != null && dtInv.Rows.Count > 0)
                                {
                                    cWhCode = dtInv.Rows[0]["cDefWareHouse"].ToString();
                                }
                                else
                                {
                                    log.Error("存货档案未维护默认仓库不存在");
                                    throw new Exception("存货档案未维护默认仓库不存在");
                                }
                                if (cWhCode != "")
                                {
                                    // The warehouse is embedded as a literal with quotes doubled.
                                    // Amounts come from the order line: sum is
                                    // round(taxPrice*qty,2), net money is
                                    // round(taxPrice*qty/(1+rate/100),2), tax is sum minus money,
                                    // and natural-currency values multiply by nflat. Example: tax
                                    // price 11.3, quantity 10, rate 13 gives sum 113.00, money
                                    // 100.00, tax 13.00.
                                    sql = @"
                                    INSERT INTO dbo.PU_ArrivalVouchs
                                    (cWhCode,Autoid, ID, cInvCode, iQuantity, iOriCost, iOriTaxCost, iOriMoney, iOriTaxPrice, iOriSum, iCost, iMoney, iTaxPrice, iSum, iTaxRate,cbMemo ,cDefine32,
                                    iPOsID, fValidInQuan, fRealQuantity, fValidQuantity, fRetQuantity, fInValidInQuan, bGsp, fValidNum, fValidInNum, fRealNum, bTaxCost,
                                    SoType, fInvalidInNum, iinvexchrate, cordercode, RejectSource, iExpiratDateCalcu, iordertype, ivouchrowno, bgift,
                                    dPDate, dVDate, imassdate, cmassunit, cExpirationdate, cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8,cItemCode,
                                    cBatch, cDefine33, cDefine37, fKPQuantity, finValidQuantity, fRefuseQuantity, iProductType,bexigency,cFree9,cFree10,iNum)
                                    SELECT  '"+ cWhCode.Replace("'", "''") + @"',@Autoid, @ID1, @cInvCode, @iQuantity,pd.iUnitPrice,pd.iTaxPrice,round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2),
                                    round(pd.iTaxPrice*@iQuantity,2)-round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2),round(pd.iTaxPrice*@iQuantity,2),round((pd.iTaxPrice/(1+pd.iPerTaxRate/100)*b.nflat),2),
                                    round(round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2)*b.nflat,2),
                                    round((round(pd.iTaxPrice*@iQuantity,2)-round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2))*b.nflat,2),round(round(pd.iTaxPrice*@iQuantity,2)*b.nflat,2),pd.iPerTaxRate,cbMemo ,b.cDefine11,
                                    pd.ID, 0, @iQuantity, @iQuantity, 0, 0, 0, null, null, null, 1,
                                    0, null, 0, @cordercode, 0, 0, 0, @ivouchrowno, 0,
                                    @dPDate, @dVDate, @imassdate, @cmassunit, null, @cFree1, @cFree2, @cFree3, @cFree4, @cFree5, @cFree6, @cFree7, @cFree8,@cItemCode,
                                    @Batch, @cDefine33, @cDefine37, null, null, null, null, null,@cFree9,@cFree10,@iNum FROM PO_Podetails pd 
                                    left join po_pomain b on pd.poid=b.poid
                                    WHERE pd.ID = @iPOsID 
                                    EXEC LANTAVIAProcedureUpdatePricePOToPUArrivalVouchs @ID= @ID1
                                    ";
                                    // Bill type values passed to the stock update as part of the
                                    // voucher key.
                                    VouchKey PurArr = new VouchKey();
                                    PurArr.cBustypeUN = "普通采购";
                                    PurArr.cVouchTypeUN = "01";
                                    PurArr.TableName = "IA_ST_UnAccountVouch01";
                                    // Updates current stock for this inventory, warehouse, batch
                                    // and free items with the detail's quantity, the amount when
                                    // iscurrinum is "1", and the new header ID and row Autoid.
                                    DBHelper.UpdateCurrentStockCCGC(com, item1.InvCode, cWhCode, item1.BatchCode, decimal.Zero, decimal.Zero, item1.cFree1, item1.cFree2, item1.cFree3, item1.cFree4, item1.cFree5, item1.cFree6, item1.cFree7, item1.cFree8, 
                                        item1.cFree9,item1.cFree10, "", PurArr, "", "", "", "", decimal.Zero, decimal.Zero, item1.Quantity, iscurrinum=="1"? item1.Amount:decimal.Zero, decimal.Zero, decimal.Zero, decimal.Zero, decimal.Zero, ID, IDs);
                                }
                            }
                            else {
                                // Same insert and amount formulas as the warehouse branch, without
                                // cWhCode and without a stock update.
                                sql = @"
INSERT INTO dbo.PU_ArrivalVouchs
(Autoid, ID, cInvCode, iQuantity, iOriCost, iOriTaxCost, iOriMoney, iOriTaxPrice, iOriSum, iCost, iMoney, iTaxPrice, iSum, iTaxRate,cbMemo ,cDefine32,
iPOsID, fValidInQuan, fRealQuantity, fValidQuantity, fRetQuantity, fInValidInQuan, bGsp, fValidNum, fValidInNum, fRealNum, bTaxCost,
SoType, fInvalidInNum, iinvexchrate, cordercode, RejectSource, iExpiratDateCalcu, iordertype, ivouchrowno, bgift,
dPDate, dVDate, imassdate, cmassunit, cExpirationdate, cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8,cItemCode,
cBatch, cDefine33,cDefine37, fKPQuantity, finValidQuantity, fRefuseQuantity, iProductType,bexigency,cFree9,cFree10,iNum)
SELECT @Autoid, @ID1, @cInvCode, @iQuantity,pd.iUnitPrice,pd.iTaxPrice,round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2),
round(pd.iTaxPrice*@iQuantity,2)-round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2),round(pd.iTaxPrice*@iQuantity,2),round((pd.iTaxPrice/(1+pd.iPerTaxRate/100)*b.nflat),2),
round(round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2)*b.nflat,2),
round((round(pd.iTaxPrice*@iQuantity,2)-round((pd.iTaxPrice*@iQuantity)/(1+pd.iPerTaxRate/100),2))*b.nflat,2),round(round(pd.iTaxPrice*@iQuantity,2)*b.nflat,2),pd.iPerTaxRate,cbMemo ,b.cDefine11,
pd.ID, 0, @iQuantity, @iQuantity, 0, 0, 0, null, null, null, 1,
0, null, 0, @cordercode, 0, 0, 0, @ivouchrowno, 0,
@dPDate, @dVDate, @imassdate, @cmassunit, null, @cFree1, @cFree2, @cFree3, @cFree4, @cFree5, @cFree6, @cFree7, @cFree8,@cItemCode,
@Batch, @cDefine33,@cDefine37, null, null, null, null, null,@cFree9,@cFree10,@iNum FROM PO_Podetails pd 
left join po_pomain b on pd.poid=b.poid
WHERE pd.ID = @iPOsID 
EXEC LANTAVIAProcedureUpdatePricePOToPUArrivalVouchs @ID= @ID1
";
                            }
                            // Clearing here drops the header and lookup parameters, so the insert
                            // sees only the values bound below.
                            com.Parameters.Clear();
                            com.Parameters.Add(new SqlParameter("@iPOsID", item1.PODetailID));
                            // Autoid is the current child ID; the PO update below and the
                            // remainder fix refer to the row by it.
                            com.Parameters.Add(new SqlParameter("@Autoid", IDs));
                            com.Parameters.Add(new SqlParameter("@ID1", ID));
                            com.Parameters.Add(new SqlParameter("@cInvCode", item1.InvCode));
                            com.Parameters.Add(new SqlParameter("@iQuantity", item1.Quantity));
                            // A zero Amount leaves iNum NULL; otherwise it is sent as a string
                            // with two decimals, e.g. 3.5 becomes "3.50".
                            if (item1.Amount==0)
                            {
                                com.Parameters.Add(new SqlParameter("@iNum", (object)DBNull.Value));
                            }
                            else
                            {
                                com.Parameters.Add(new SqlParameter("@iNum", item1.Amount.ToString("0.00")));
                            }

                            com.Parameters.Add(new SqlParameter("@cordercode", item.POCode));
                            com.Parameters.Add(new SqlParameter("@ivouchrowno", item1.Sequence));
                            com.Parameters.Add(new SqlParameter("@dPDate", item.MTime));
                            // Expiry date is MTime moved by iMassDate in the unit chosen by
                            // cMassUnit (1 years, 2 months, 3 days), time cut to midnight; e.g.
                            // unit 2 with iMassDate 6 gives six months after MTime. Any other unit
                            // leaves it NULL.
                            if (cMassUnit == 1)
                            {
                                com.Parameters.Add(new SqlParameter("@dVDate", item.MTime.AddYears(iMassDate).Date));
                            }
                            else if (cMassUnit == 2)
                            {
                                com.Parameters.Add(new SqlParameter("@dVDate", item.MTime.AddMonths(iMassDate).Date));
                            }
                            else if (cMassUnit == 3)
                            {
                                com.Parameters.Add(new SqlParameter("@dVDate", item.MTime.AddDays(iMassDate).Date));
                            }
                            else
                            {
                                com.Parameters.Add(new SqlParameter("@dVDate", DBNull.Value));
                            }
                            com.Parameters.Add(new SqlParameter("@imassdate", iMassDate));
                            com.Parameters.Add(new SqlParameter("@cmassunit", cMassUnit));
                            com.Parameters.Add(new SqlParameter("@Batch", item1.BatchCode));
                            com.Parameters.Add(new SqlParameter("@cItemCode", item1.ProjectCode));
                            // cDefine33 stores the detail's LogIds; the read-back query returns it
                            // as LogIds.
                            com.Parameters.Add(new SqlParameter("@cDefine33", item1.LogIds));
                            //截止日期=生成月的最后一天
                            com.Parameters.Add(new SqlParameter("@cDefine37", item.MTime.Date.AddDays(1 - item.MTime.Day).AddMonths(1).AddSeconds(-1)));
                            // Each free-item value that is an empty string is stored as NULL; any
                            // other value is stored as given.
                            if (item1.cFree1 == "")
                            {
                                com.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                            }
                            else
                            {
                                com.Parameters.Add(new SqlParameter("@cFree1", item1.cFree1));
                            }
                            if (item1.cFree2 == "")
                            {
                                com.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                            }
                            else
                            {
                                com.Parameters.Add(new SqlParameter("@cFree2", item1.cFree2));
                            }
                            if (item1.cFree3 == "")
                            {
                                com.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                            }
                            else
                            {
                                com.Parameters.Add(new SqlParameter("@cFree3", item1.cFree3));
                            }
                            if (item1.cFree4 == "")
                            {
                                com.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                            }
                            else
                            {
                                com.Parameters.Add(new SqlParameter("@cFree4", item1.cFree4));
                            }
                            if (item1.cFree5 == "")
                            {
                                com.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                            }
                            else
                            {
                                com.Parameters.Add(new SqlParameter("@cFree5", item1.cFree5));
                            }
                            if (item1.cFree6 == "")
                            {
                                com.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                            }
                            else
                            {
                                com.Parameters.Add(new SqlParameter("@cFree6", item1.cFree6));
                            }
                            if (item1.cFree7 == "")
                            {
                                com.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                            }
                            else
                            {
                                com.Parameters.Add(new SqlParameter("@cFree7", item1.cFree7));
                            }
                            if (item1.cFree8 == "")
                            {
                                com.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                            }
                            else
                            {
                                com.Parameters.Add(new SqlParameter("@cFree8", item1.cFree8));
                            }
                            if (item1.cFree9 == "")
                            {
                                com.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                            }
                            else
                            {
                                com.Parameters.Add(new SqlParameter("@cFree9", item1.cFree9));
                            }
                            if (item1.cFree10 == "")
                            {
                                com.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                            }
                            else
                            {
                                com.Parameters.Add(new SqlParameter("@cFree10", item1.cFree10));
                            }
                            com.CommandText = sql;
                            try
                            {
                                // Zero affected rows means the order line @iPOsID was not found;
                                // the plant fails with the order code and SQL text.
                                if (com.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成采购到货单表体失败，受影响行数<=0；");
                                    throw new Exception("生成采购到货单表体失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("生成采购到货单表体失败！采购订单号：" + item.POCode + "；异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                                throw new Exception("生成采购到货单表体失败！采购订单号：" + item.POCode + "；异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                            }

                            // Adds the new row's original sum, natural sum and quantity to the
                            // order line's arrived totals; the row is found by its Autoid.
                            sql = @"UPDATE B SET B.iArrMoney = ISNULL(B.iArrMoney, 0) + A.iOriSum, B.iNatArrMoney = ISNULL(B.iNatArrMoney, 0) + A.iSum,
B.iArrQTY=ISNULL(iArrQTY,0)+A.iQuantity
FROM dbo.PU_ArrivalVouchs A LEFT JOIN dbo.PO_Podetails B ON A.iPOsID = B.ID
WHERE A.Autoid = '{0}'";

                            // IDs is an integer, so formatting it into the text yields only
                            // digits.
                            sql = string.Format(sql, IDs);
                            com.CommandText = sql;
                            com.ExecuteNonQuery();

                            // @iPOsID is still bound from the insert. SiNum is the order line's
                            // iNum minus the summed iNum of all arrival rows for that line,
                            // including the row just inserted in this transaction.
                            sql = @"select isnull(iArrQTY,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from PO_Podetails a
                        LEFT JOIN (select sum(iNum) NiNum,iPOsID from PU_ArrivalVouchs GROUP BY iPOsID) b on a.ID=b.iPOsID
                        where  a.ID=@iPOsID";
                            DataTable dtKP = DBHelper.SQlReturnData(sql, com);
                            if (dtKP != null && dtKP.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dtKP.Rows)
                                {
                                    // When this arrival completes the ordered quantity and a
                                    // nonzero iNum remainder is left, the remainder is added to
                                    // this row. Example: order iNum 10, arrivals sum 9.99, so 0.01
                                    // is added and the totals then match.
                                    if (Convert.ToDecimal(dr["fOutQuantity"].ToString()) == Convert.ToDecimal(dr["iQuantity"].ToString()) && Convert.ToDecimal(dr["iNum"].ToString()) != 0 && Convert.ToDecimal(dr["SiNum"].ToString()) != 0)
                                    {
                                        sql = @"Update PU_ArrivalVouchs set iNum=isnull(iNum,0)+(" + dr["SiNum"].ToString() + ") where autoid='" + IDs.ToString() + "' ";
                                        DBHelper.CmdExecuteNonQuery(sql, com, "辅计量余数处理失败！");
                                    }
                                }
                            }
                            // Every detail of a bill shares the same header ID, so after the loop
                            // logID names this bill's header.
                            logID = "'" + ID.ToString() + "',";
                            // Moves to the next reserved child ID for the following detail.
                            IDs -= 1;
                        }
                        // Reads back the just-created header and its rows, shaped like the
                        // template tables, so they can be merged into the result.
                        sql = @"SELECT top 1 A.ID as ID,A.ID as IDs,A.cCode as DNCode ,A.cVenCode,D.cVenName,A.cDepCode,C.cDepName,
                             A.cpocode as POCode,A.cMaker as CreateUser,A.cMakeTime as CreateDateTime,
                             A.cverifier as Checker,A.caudittime as CheckDateTime,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                             FROM PU_ArrivalVouch A
                             left JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE
                             left JOIN VENDOR D ON A.CVENCODE=D.CVENCODE WHERE 1=1 and A.iBillType=0 and A.ID in({0})

                        SELECT DISTINCT A.ID as IDs,B.Autoid as DetailID,B.ivouchrowno as Sequence,B.cInvCode as InvCode,
                         B.INUM as Amount,B.iQuantity as Quantity,B.fValidInQuan as RCVQuantity,B.iPOsID as PODetailID
,isnull(b.cItemCode,'') ProjectCode,
isnull(b.cbatch,'') cBatch,
'' version ,'' brand,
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
                             FROM PU_ArrivalVouch A
                             INNER JOIN PU_ArrivalVouchs B ON A.ID=B.ID
                             left JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE
                             left JOIN VENDOR D ON A.CVENCODE=D.CVENCODE WHERE 1=1 and A.iBillType=0 and A.ID in({0})";
                        // Fills both IN clauses with this bill's quoted header ID, trailing comma
                        // removed.
                        sql = string.Format(sql, logID.TrimEnd(','));
                        // After the template query ds is always set here, so the merge branch
                        // runs; merging appends the read-back rows to both tables.
                        if (ds != null)
                        {
                            ds.Merge(DBHelper.SQlReturnDataSet(sql, com));
                        }
                        else
                        {
                            ds = DBHelper.SQlReturnDataSet(sql, com);
                        }
                        com.CommandType = CommandType.Text;
                        com.Parameters.Clear();
                    }
                    // Commits the plant's headers, rows, order totals and stock changes together.
                    com.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // On any failure in the plant, its inserts and updates are rolled back before
                    // the result is adjusted.
                    if (com.Transaction != null)
                    {
                        com.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // ds is still null only when the first plant fails before the template query,
                    // e.g. on an invalid work point; that case rethrows instead of returning
                    // failure rows.
                    if (ds == null)
                    {
                        throw new Exception(ex.Message);
                    }
                    else
                    {
                        while (ds.Tables[0].Rows.Count > headCount) ds.Tables[0].Rows.RemoveAt(headCount);
                        while (ds.Tables[1].Rows.Count > detailCount) ds.Tables[1].Rows.RemoveAt(detailCount);
                        // After cutting both tables back to the counts taken before this plant,
                        // each of its bills gets a header row with IsSuccess false and the error
                        // message, and each detail a row with its LogIds, order line and sequence
                        // under the same IDs key.
                        infos1.ForEach(a =>
                        {
                            int id = idMax--;
                            var dr = ds.Tables[0].NewRow();
                            dr["IDs"] = id;
                            dr["IsSuccess"] = false;
                            dr["Message"] = ex.Message;
                            ds.Tables[0].Rows.Add(dr);
                            a.details.ForEach(d =>
                            {
                                var dr1 = ds.Tables[1].NewRow();
                                dr1["IDs"] = id;
                                dr1["LogIds"] = d.LogIds;
                                dr1["PODetailID"] = d.PODetailID;
                                dr1["Sequence"] = d.Sequence;
                                ds.Tables[1].Rows.Add(dr1);
                            });
                        });
                    }
                }
                finally
                {
                    if (Conn.State == ConnectionState.Open)
                    {
                        Conn.Close();
                    }
                    Conn.Dispose();
                }
            }
            // Both tables share the IDs column, which is passed here together with "details" to
            // DataSetToJson.
            return JSON.DataSetToJson(ds, "details", "IDs");
        }
        /// <summary>
        /// 采购到货单批量审核
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public string Approve(List<ICSPOArrive> infos)
        {
            // Sets the verifier and audit time on each listed voucher header, one transaction per
            // plant; always returns an empty string on success.
            string result = "";
            List<ICSPOArrive> Bills = new List<ICSPOArrive>();
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string sql = string.Empty;
            string filepath = string.Empty;
            SqlConnection Conn = new SqlConnection();
            SqlCommand com = new SqlCommand();
            var WorkPointList = infos.Select(t => t.WorkPoint).Distinct().ToList();
            foreach (var WorkPoint in WorkPointList)
            {
                try
                {
                    Conn = new SqlConnection(GetConnectionString(WorkPoint));
                    Conn.Open();
                    SqlTransaction Transaction = Conn.BeginTransaction();
                    com = new SqlCommand();

                    com.Transaction = Transaction;
                    com.Connection = Conn;
                    foreach (ICSPOArrive item in infos)
                    {
                        if (WorkPoint != item.WorkPoint) continue;
                        LANTAVIAUserInfo userInfo = new LANTAVIAUserInfo();
                        // The auditor recorded is the user name looked up for item.User, or an
                        // empty string when none is returned.
                        userInfo = DBHelper.GetPersonInfo(item.User, com);
                        if (item.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + item.MTime.ToString());
                        }
                        else
                        {
                            // Style 23 of CONVERT gives a yyyy-mm-dd text date for cAuditDate,
                            // while cAuditTime keeps the full server time.
                            sql = @"UPDATE  dbo.PU_ArrivalVouch SET cVerifier =@User ,
                            cAuditTime=GETDATE(),cAuditDate=CONVERT(NVARCHAR(10), GETDATE(), 23) WHERE ID=@ID";
                            com.Parameters.Clear();
                            com.Parameters.Add(new SqlParameter("@User", userInfo.UserName ?? ""));
                            com.Parameters.Add(new SqlParameter("@ID", item.ID));
                           
                            // The message is passed for the case where no header has the given ID.
                            DBHelper.CmdExecuteNonQuery(sql, com, "未查询到对应数据！");
                            com.CommandType = System.Data.CommandType.Text;
                            com.Parameters.Clear();

                        }
                    }
                    // All headers of this plant are audited together; any failure leaves every one
                    // of them unchanged.
                    com.Transaction.Commit();
                    
                }
                catch (Exception ex)
                {
                    if (com.Transaction != null)
                    {
                        com.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (Conn.State == ConnectionState.Open)
                    {
                        Conn.Close();
                    }
                    Conn.Dispose();
                }
            }
            return result;
        }
        public string Delete(List<ICSPOArrive> infos)
        {
            // Deletes each listed voucher's header and rows by ID, one transaction per plant.
            List<ICSPOArrive> Bills = new List<ICSPOArrive>();
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string sql = string.Empty;
            SqlConnection Conn = new SqlConnection();
            SqlCommand com = new SqlCommand();
            string filepath = string.Empty;
            var WorkPointList = infos.Select(t => t.WorkPoint).Distinct().ToList();
            foreach (var WorkPoint in WorkPointList)
            {
                try
                {
                    Conn = new SqlConnection(GetConnectionString(WorkPoint));
                    Conn.Open();
                    SqlTransaction Transaction = Conn.BeginTransaction();
                    com = new SqlCommand();

                    com.Transaction = Transaction;
                    com.Connection = Conn;
                    foreach (ICSPOArrive item in infos)
                    {
                        if (WorkPoint != item.WorkPoint) continue;
                        if (item.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + item.MTime.ToString());
                        }
                        else
                        {
                            // One batch deletes the header and then its rows for the same ID; in
                            // the plant transaction both deletions are kept or undone together.
                            sql = @" DELETE dbo.PU_ArrivalVouch WHERE ID=@ID DELETE dbo.PU_ArrivalVouchs WHERE ID=@ID";
                            com.Parameters.Clear();
                            com.Parameters.Add(new SqlParameter("@ID", item.ID));


                            // The not-found message is passed for a voucher ID that matches
                            // nothing.
                            DBHelper.CmdExecuteNonQuery(sql, com, "未查询到对应数据！");
                            com.CommandType = System.Data.CommandType.Text;
                            com.Parameters.Clear();
                        }
                    }
                    // Every listed voucher of this plant is removed together, or none is when any
                    // item fails.
                    com.Transaction.Commit();
                    
                }
                catch (Exception ex)
                {
                    if (com.Transaction != null)
                    {
                        com.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (Conn.State == ConnectionState.Open)
                    {
                        Conn.Close();
                    }
                    Conn.Dispose();
                }
            }

            // filepath is never assigned, so a successful run returns an empty string.
            return filepath;
        }
    }
}
