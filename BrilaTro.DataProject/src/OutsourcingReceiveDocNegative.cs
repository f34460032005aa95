/*
 * Reads, creates, approves and deletes negative outsourced-processing receipt vouchers in the ERP
 * tables RdRecord01 (headers) and RdRecords01 (lines). Every public method groups its input by
 * WorkPoint and opens one connection and one transaction for each distinct value. Each work point
 * commits or rolls back on its own, so work points finished earlier in a call stay committed when
 * a later one fails. CreateOutsourcingReceiveDocNegative checks each line against its arrival
 * line, inserts the header and then the lines, writes the quantities back to the source documents,
 * can adjust stock, and re-reads the new rows into a DataSet returned as JSON. Settings are read
 * once into static fields, and every method depends on them.
 */
#pragma warning disable 1591
using BrilaTro.Common;
using BrilaTro.Entity;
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
    /// Has no instance state: every field is static and set from configuration, so any instance
    /// behaves the same and the methods share the same settings.
    /// </summary>
    public class OutsourcingReceiveDocNegative
    {
        //日志方法
        static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //获取ERP数据库连接
        static string connString = ConfigurationManager.AppSettings["ERPConnStr"];//连接前置

        /// <summary>
        /// Compared with "1" when stock is updated: only then is the negated auxiliary amount
        /// passed to the stock update, otherwise zero is passed.
        /// </summary>
        static string iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];
        /// <summary>
        /// CreateOutsourcingReceiveDocNegative declares a local with this name, taken from the part
        /// of WorkPoint after the first underscore, so that method does not read this static value.
        /// </summary>
        static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];
        static string Type = ConfigurationManager.AppSettings["Type"];//U8版本

        /// <summary>
        /// When this equals "是", CreateOutsourcingReceiveDocNegative calls
        /// DBHelper.IsInventoryConsolidation before each bill and stops the work point when it
        /// returns false.
        /// </summary>
        static string isArrange = ConfigurationManager.AppSettings["isArrange"];
        /// <summary>
        /// Holds three '~'-separated parts: the receive/dispatch code, the card-number name and the
        /// template name, in that order. CreateOutsourcingReceiveDocNegative indexes parts 0 to 2,
        /// so fewer parts raise IndexOutOfRangeException inside its try block.
        /// </summary>
        static string CRNALL = ConfigurationManager.AppSettings["OutIssRCRDNAME"];
        /// <summary>
        /// Only the value "1" turns on the voucher-date override built from TimeREP.
        /// </summary>
        static string IsTimeREP= ConfigurationManager.AppSettings["IsTimeREP"];//是否采用时间插入财务
        /// <summary>
        /// Must parse with Convert.ToDateTime whenever IsTimeREP is "1", or every bill of the work
        /// point fails with a FormatException.
        /// </summary>
        static string TimeREP = ConfigurationManager.AppSettings["TimeREP"];//指定时间
        /// <summary>
        /// Looks up existing negative outsourced receipts for each input record and returns all
        /// matching rows as one JSON array. Each record adds filters for its code, the time since
        /// it changed and the maker's name, and its rows are merged into one table. A record with
        /// no match throws, and that exception ends the whole call.
        /// </summary>
        public string Get(List<LANTAVIAOutsourcingReceiveDocNegative> infos)
        {
            // Collects results across all work points: the first table returned becomes the
            // collector and later tables are merged into it.
            DataTable tbObjNew = null;
            // An empty list is rejected before any connection is opened. A null list fails on
            // Count with a NullReferenceException.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }

            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            string sqlH = string.Empty;
            DataTable tbObj = new DataTable();
            // Each distinct WorkPoint has its own database, so one connection and one transaction
            // serve all records that carry that WorkPoint.
            foreach (var WorkPoint in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    // The connection string is built from the shared ERPConnStr setting and the
                    // current work point.
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    conn.Open();
                    SqlTransaction tran = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = tran;
                    cmd.Connection = conn;

                    // Walks the full input list each time and keeps only the records of the
                    // current work point.
                    foreach (var cob in infos)
                    {
                        if (WorkPoint == cob.WorkPoint)
                        {

                            LANTAVIAUserInfo LANTAVIAUserInfo = new LANTAVIAUserInfo();
                            //获取制单人姓名
                            LANTAVIAUserInfo = DBHelper.GetPersonInfo(cob.User, cmd);
                            // Rejects times before the year-2000 cutoff, which includes an unset
                            // MTime, because default(DateTime) is the first day of year 1.
                            if (cob.MTime < new DateTime(2000, 1, 1))
                            {
                                throw new Exception("请输入正确的操作时间：" + cob.MTime.ToString());
                            }
                            // Selects headers of the outsourced-processing business type whose
                            // lines have negative quantity. Department, warehouse and outsourced
                            // order details are joined in for names and order references.
                            sqlH = @" select a.ID,iMPoIds,iordercode,a.cCode,a.cDepCode,c.cDepName,a.cWhCode,
                            d.cWhName,a.cSource,a.cMaker,dnmaketime,cHandler,dnverifytime,cSourceCodeLs,
                            b.AutoID ,b.irowno,b.cInvCode,b.iQuantity,e.MoDetailsID,b.iNum,e.csocode
                            from rdrecord01 a
                            left join rdrecords01 b on a.ID=b.ID
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            left join OM_MODetails e on b.iOMoDID=e.MoDetailsID
                           where a.cBusType='委外加工'and b.iQuantity<0";
                            // The same command serves every record, so parameters left over from
                            // the previous record must be removed before new ones are added.
                            cmd.Parameters.Clear();
                            if (!string.IsNullOrWhiteSpace(cob.ORCVNEGCode))
                            {
                                sqlH += @" and a.cCode=@ORCVNEGCode";
                                cmd.Parameters.Add(new SqlParameter("@ORCVNEGCode", cob.ORCVNEGCode));
                            }
                            // A DateTime always formats to a non-empty string, so this branch runs
                            // for every record and the time filter is always applied.
                            if (!string.IsNullOrWhiteSpace(cob.MTime.ToString()))
                            {
                                // Compares the latest known change time: the modify time if set,
                                // otherwise the verify time, otherwise the make time. For example,
                                // a voucher never modified but verified after MTime matches.
                                sqlH += @" and ISNULL(a.dnmodifytime,ISNULL(a.dnverifytime, ISNULL(a.dnmodifytime, a.dnmaketime)))>=@MTime";
                                cmd.Parameters.Add(new SqlParameter("@MTime", cob.MTime));
                            }
                            // Filters on the maker's display name returned by GetPersonInfo, not
                            // on the login in cob.User. A null name becomes an empty string.
                            if (!string.IsNullOrWhiteSpace(cob.User))
                            {
                                sqlH += @" and a.CMAKER=@CMAKER";
                                cmd.Parameters.Add(new SqlParameter("@CMAKER", (object)LANTAVIAUserInfo.UserName ?? string.Empty));
                            }

                            // Runs the assembled SQL with the parameters currently on cmd and
                            // inside the work point's transaction.
                            tbObj = DBHelper.SQlReturnData(sqlH, cmd);

                            // A record with no rows aborts the whole call. The catch below rolls
                            // back and rethrows, so rows already gathered for other records are
                            // not returned.
                            if (tbObj.Rows.Count <= 0||tbObj==null)
                            {
                                throw new Exception("委外采购红字入库单：" + cob.ORCVNEGCode + "，无信息！");
                            }
                            // Merge appends rows by matching column names. Every record runs the
                            // same SELECT list, so the schemas match.
                            if (tbObjNew == null)
                            {
                                tbObjNew = tbObj;
                            }
                            else
                            {
                                tbObjNew.Merge(tbObj);
                            }


                            // Resets the command so the next record starts from plain text with no
                            // parameters.
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }


                    }


                    // This path only reads, so the commit just ends the transaction opened for the
                    // work point.
                    cmd.Transaction.Commit();

                }
                catch (Exception ex)
                {
                    // Rolls back if a transaction was attached. If the connection failed to open,
                    // cmd still holds the previous work point's command.
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    // Only the message is logged and rethrown, so callers see the text without the
                    // original exception type or stack.
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Closes and disposes the connection of this work point before the next one is
                    // created in the same variable.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            // tbObjNew cannot be null here: the list is non-empty, so at least one record ran, and
            // a record with no rows would have thrown. Json.NET writes a DataTable as an array of
            // row objects.
            return JsonConvert.SerializeObject(tbObjNew);

        }

        /// <summary>
        /// 生成委外采购红字入库单
        /// </summary>
        /// <param name="Bills">单据集合</param>
        /// <returns>返回json字符串</returns>
        public string CreateOutsourcingReceiveDocNegative(List<LANTAVIAOutsourcingReceiveDocNegative> Bills)
        {
            // Number of detail lines in the current bill. It is passed to DBHelper.GetAllCode so
            // enough line IDs are reserved.
            int n = 0;
            string s = "";
            // Result set with two tables: [0] holds headers and [1] holds lines, linked by the IDs
            // column. It keeps growing across work points and bills.
            DataSet tbObj=null;
            // Header ID from GetAllCode["iFatherId"]. All lines of the bill are inserted under it.
            int FatherIDs = 0;
            // Line AutoID, starting at GetAllCode["iChildId"] and decremented after each line. For
            // example, a start of 500 with three lines gives 500, 499 and 498.
            int IDs = 0;
            // Text of the ID list for the read-back IN clause. It is cleared at the start of each
            // bill.
            string text = "";
            // One VouchKey is reused for every stock update call. Its three fields are set again
            // just before each use.
            VouchKey p = new VouchKey();

            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // Logs the header and line keys of every bill before any database work, so the request
            // is recorded even if the first connection fails.
            LogInfo(Bills);
            //定义子站点数据集合
            var Man = Bills.Select(t => t.WorkPoint).Distinct().ToList();
            // Counts down from int.MaxValue and is shared across work points, so each failed bill
            // in the result gets its own IDs value, different from every other failure row.
            int idMax = int.MaxValue;
            foreach (var WorkPoint in Man)
            {
                // Row counts at the start of this work point. The catch trims back to these
                // counts, so rows from a rolled-back work point do not reach the result. For
                // example, with 2 headers already present, a failure after adding a third removes
                // row index 2.
                int headCount = tbObj == null ? 0 : tbObj.Tables[0].Rows.Count;
                int detailCount = tbObj == null ? 0 : tbObj.Tables[1].Rows.Count;
                // Bills belonging to the current work point. The catch also uses this list to
                // write one failure row per bill.
                var Bill = Bills.Where(a => a.WorkPoint == WorkPoint).ToList();
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    conn.Open();
                    SqlTransaction tran = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = tran;
                    cmd.Connection = conn;
                    // Runs only on the first work point. The two "top 0" SELECTs return empty
                    // tables that carry the column schema, including IsSuccess and Message, which
                    // later failure rows fill.
                    if (tbObj == null)
                    {
                        s = @"select top 0 a.ID as ID,a.ID as IDs,a.cCode  as ORCVNEGCode ,a.cVenCode,d.cVenName,a.cOrderCode as OOCode, 
                       a.cMaker as CreateUser,dnmaketime as CreateDateTime,cHandler as Checker,dnverifytime as CheckDateTime ,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                           from rdrecord01 a
                       left join Department c on a.cDepCode=c.cDepCode
                       left join Vendor d on a.cVenCode=d.cVenCode
                          where a.cBusType='委外加工' AND A.ID = '0'

                          select top 0 a.ID as IDs,b.AutoID as DetailID,b.iArrsId as ODNRTDetailID, b.irowno as Sequence,b.cInvCode as InvCode,b.iQuantity as Quantity,iNum as Amount,b.iOMoDID as OODetailID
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
                           from rdrecord01 a
                           left join rdrecords01 b on a.ID=b.ID
                           left join Department c on a.cDepCode=c.cDepCode
                           left join Vendor d on a.cVenCode=d.cVenCode
                          where a.cBusType='委外加工' AND A.ID = '0'  ";
                        // The two SELECTs in the batch become Tables[0] and Tables[1] of the
                        // DataSet, in order.
                        tbObj = DBHelper.SQlReturnDataSet(s, cmd);//获取单据头表结构
                    }

                    foreach (var Single in Bill)
                    {
                        text = "";
                        // Counted before the WorkPoint check below. Count() enumerates the detail
                        // list, so a null details list throws here.
                        n = Single.details.Count();
                        // Bill was filtered on this same WorkPoint, so this test is true for every
                        // bill in the loop.
                        if (WorkPoint == Single.WorkPoint)
                        {
                            // WorkPoint must contain an underscore followed by text. Without one,
                            // index 1 is out of range and every bill of the work point becomes a
                            // failure row.
                            string ERPDB = Single.WorkPoint.Split('_')[1];
                            // Only checked when isArrange is "是". A false result stops all bills
                            // of this work point with a retry-later message.
                            if (isArrange == "是" && !DBHelper.IsInventoryConsolidation(cmd, Single.WorkPoint))
                            {

                                throw new Exception("U8正在整理现存量，请稍后再试");
                            }

                            LANTAVIAUserInfo LANTAVIAUserInfo = new LANTAVIAUserInfo();
                            LANTAVIAUserInfo = DBHelper.GetPersonInfo(Single.User, cmd);
                            //遍历模板字符串
                            string[] str = CRNALL.Split('~');
                            string cCode = str[0];
                            string XMLNAME = str[1];
                            string XMLTEMPLET = str[2];
                            //获取起始单号
                            string TypeN = DBHelper.GetCardNumber(XMLNAME, cmd);
                            // Reserves the header ID and n line IDs for this bill. The dictionary
                            // must contain the keys iFatherId and iChildId, or the lookups below
                            // throw KeyNotFoundException.
                            Dictionary<string, int> FidRowNo = DBHelper.GetAllCode(ERPDB ?? "", XMLTEMPLET, n.ToString() ?? "", Single.WorkPoint, cmd);
                            FatherIDs = Convert.ToInt32(FidRowNo["iFatherId"].ToString());
                            IDs = Convert.ToInt32(FidRowNo["iChildId"].ToString());
                            DateTime dIsWhsPriceTime = DateTime.Now;
                            // Gets the receive/dispatch code first, because GetAllRDCode needs it
                            // together with the card number and the current time to build the new
                            // voucher number.
                            string cRequiscodeNew = DBHelper.GetRDCode(cCode, cmd);
                            string cCodeNew=DBHelper.GetAllRDCode(TypeN, dIsWhsPriceTime.ToString() ?? "", "admin",cRequiscodeNew, Single.WorkPoint, cmd);

                            //获取模板号
                            string VT_ID = DBHelper.GetDefaultTemplate(TypeN, cmd);
                            // Checks every line before anything is inserted for this bill, so a
                            // line over its limit leaves no partial voucher, apart from the
                            // rollback of earlier bills in the same work point.
                            foreach(var l in Single.details)
                            {
                                s= "SELECT isnull(-iQuantity,0) FROM dbo.PU_ArrivalVouchs WHERE Autoid=@ODNRTDetailID";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@ODNRTDetailID", (object)l.ODNRTDetailID ?? DBNull.Value));
                                DataTable DT1 = DBHelper.SQlReturnData(s, cmd);
                                if (DT1 != null && DT1.Rows.Count > 0)
                                {
                                    // Arrival lines for these receipts store negative quantities,
                                    // so the query negates them. For example, an arrival quantity
                                    // of -10 gives a limit of 10.
                                    decimal iQuantity=Convert.ToDecimal(DT1.Rows[0][0]);
                                    // Reuses the @ODNRTDetailID parameter still on cmd from the
                                    // query above. It sums the negated quantities of receipt lines
                                    // already linked to this arrival line.
                                    s = "SELECT ISNULL(SUM(-iQuantity),0) FROM dbo.RdRecords01 WHERE iArrsId=@ODNRTDetailID";
                                    decimal iQuantity1=Convert.ToDecimal(DBHelper.SQlReturnData(s, cmd).Rows[0][0]);
                                    // Rejects a request that would push the total received past
                                    // the arrival quantity. For example, with a limit of 10 and 4
                                    // already received, a request of 7 (total 11) throws and a
                                    // request of 6 (total 10) passes.
                                    if(iQuantity1+l.Quantity> iQuantity)
                                    {
                                        throw new Exception("入库数量大于当前到货单行可入库数量！");
                                    }
                                }
                                else
                                {
                                    // An arrival line ID with no matching row ends the bill, and
                                    // with it the whole work point.
                                    throw new Exception("U8不存在该到货单行！");
                                }
                            }
                            //新增委外采购入库单:
                            //获取付款条件
                            string cVenPUOMProtocol = string.Empty;
                            string iCreditPeriod= string.Empty;
                            string dCreditStart = string.Empty;
                            string dGatheringDate = string.Empty;

                            // Reads the payment agreement for the arrival voucher through the
                            // vendor's protocol code. lz is the credit start: when iLZFS is 1 it
                            // is built from today's date (today on the 15th gives the 31st of a
                            // 31-day month); otherwise it is the arrival date plus iPLNum days. dz
                            // is the arrival date plus iPLNum plus dblZQNum days. For example, 5
                            // and 30 put dz 35 days after arrival.
                            s = @"select  a.cCode,a.iLZYJ,a.iLZFS,iPLNum,dblZQNum,c.dDate,
                        (case when ilzfs=1 then dateadd(day,-day(getdate()),dateadd(month,1,getdate())) else DATEADD(day,isnull(iPLNum,0),c.dDate) end)
                         lz,DATEADD(day,isnull(dblZQNum,0),DATEADD(day,isnull(iPLNum,0),c.dDate)) dz 
                        from 
                        (select b.cVenPUOMProtocol,a.cvencode,a.dDate,a.cCode from PU_ArrivalVouch a
                        left join Vendor b on a.cvencode=b.cvencode
                        where  a.cCode=@ODNRTCode
                        ) c 
                        left join AA_Agreement a on a.cCode=c.cVenPUOMProtocol
                        ";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@ODNRTCode", (object)Single.ODNRTCode ?? DBNull.Value));
                            DataTable dta = new DataTable();
                            dta = DBHelper.SQlReturnData(s, cmd);
                            cmd.Parameters.Clear();
                            // The left join on AA_Agreement still returns the arrival row when
                            // there is no agreement, with cCode null. Its ToString() is empty, so
                            // the second branch below applies.
                            if (dta != null && dta.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dta.Rows)
                                {
                                    // Only agreements with basis 10 and method 0 or 1 supply
                                    // credit terms. When several rows come back, a later
                                    // qualifying row overwrites an earlier one.
                                    if (dr["iLZYJ"].ToString() == "10" & (dr["iLZFS"].ToString() == "0" | dr["iLZFS"].ToString() == "1"))
                                    {
                                        cVenPUOMProtocol = dr["cCode"].ToString();
                                        iCreditPeriod = dr["dblZQNum"].ToString();
                                        dCreditStart = dr["lz"].ToString();
                                        dGatheringDate = dr["dz"].ToString();

                                    }
                                    else if (dr["cCode"].ToString() == "")
                                    {
                                        // Reached when there is no agreement code, which leaves
                                        // the protocol as an empty string.
                                        cVenPUOMProtocol = dr["cCode"].ToString();
                                    }

                                }
                            }
                             // Creates the header by copying fields from the arrival voucher
                             // selected by its code, with the order code taken from the outsourced
                             // main order. If the code matches no arrival voucher the SELECT
                             // inserts nothing, and the zero-row check below throws. CONVERT style
                             // 23 reduces @GETDATE to yyyy-mm-dd for dDate and dVeriDate.
                             s = @"INSERT INTO dbo.RdRecord01
                        ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cWhCode ,
                          dDate ,cCode ,cRdCode ,cDepCode ,cPersonCode ,cPTCode ,
                          cVenCode ,cOrderCode ,cARVCode ,cHandler ,cMemo ,
                          bTransFlag ,cMaker ,cDefine1 ,cDefine2 ,cDefine3 ,
                          cDefine4 ,cDefine5 ,cDefine6 ,cDefine7 ,cDefine8 ,
                          cDefine9 ,cDefine10 ,dVeriDate ,bpufirst ,biafirst ,
                		  dARVDate ,VT_ID ,bIsSTQc ,cDefine11 ,cDefine12 ,
                          cDefine13 ,cDefine14 ,cDefine15 ,cDefine16 ,
                          ipurarriveid ,iTaxRate ,iExchRate ,cExch_Name ,bOMFirst,
                          bFromPreYear ,bIsComplement ,iDiscountTaxType ,
                          ireturncount ,iverifystate ,iswfcontrolled ,
                          cModifyPerson ,dnmaketime ,dnverifytime ,
                          bredvouch  ,bCredit ,iPrintCount,cVenPUOMProtocol,iCreditPeriod,dCreditStart,dGatheringDate)
                SELECT @ID,1,'01','委外加工','委外到货单',@cWhCode,
                		CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,@cDepCode,a.cPersonCode,a.cPTCode,
                		a.cVenCode,b.cCode,a.cCode,@cHandler,a.cMemo,
                		0,@cMaker,a.cDefine1,a.cDefine2,a.cDefine3,
                		a.cDefine4,a.cDefine5,a.cDefine6,a.cDefine7,a.cDefine8,
                		a.cDefine9,a.cDefine10,CONVERT(NVARCHAR(10),@GETDATE,23),0,0,
                		a.dDate,@VT_ID,0,a.cDefine11,a.cDefine12,
                		a.cDefine13,a.cDefine14,a.cDefine15,a.cDefine16,
                		a.ID,a.iTaxRate,a.iExchRate,a.cexch_name,0,
                		0,0,0,
                		0,0,0,
                		'',@GETDATE,@GETDATE,
                		0,0,0,@cVenPUOMProtocol,@iCreditPeriod,@dCreditStart,@dGatheringDate
                 FROM dbo.PU_ArrivalVouch a LEFT JOIN dbo.OM_MOMain b ON a.cpocode=b.cCode WHERE a.cCode=@ODNRTCode";
                            cmd.Parameters.Clear();
                            // Header ID reserved by GetAllCode. Each line insert points to it
                            // through @ID1.
                            cmd.Parameters.Add(new SqlParameter("@ID", FatherIDs));//表头ID
                            cmd.Parameters.Add(new SqlParameter("@cWhCode", Single.WHCode));//仓库
                            cmd.Parameters.Add(new SqlParameter("@cCode", cCodeNew));//单据号
                            // Department is always inserted empty.
                            cmd.Parameters.Add(new SqlParameter("@cDepCode", ""));//部门
                            // Handler and maker both receive the resolved user name, so the header
                            // is created already carrying a verifier, and dnverifytime is set from
                            // @GETDATE.
                            cmd.Parameters.Add(new SqlParameter("@cHandler", LANTAVIAUserInfo.UserName));//审核人
                            cmd.Parameters.Add(new SqlParameter("@cMaker", LANTAVIAUserInfo.UserName));//制单人
                            cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));//模板号
                            cmd.Parameters.Add(new SqlParameter("@cRdCode", cRequiscodeNew));//订单类型编号
                            cmd.Parameters.Add(new SqlParameter("@cVenPUOMProtocol", cVenPUOMProtocol));
                            // The credit values are passed as strings, either empty or formatted
                            // from the agreement query, and SQL Server converts them to the column
                            // types.
                            cmd.Parameters.Add(new SqlParameter("@iCreditPeriod", iCreditPeriod));
                            cmd.Parameters.Add(new SqlParameter("@dCreditStart", dCreditStart));
                            cmd.Parameters.Add(new SqlParameter("@dGatheringDate", dGatheringDate));
                            cmd.Parameters.Add(new SqlParameter("@ODNRTCode", (object)Single.ODNRTCode ?? DBNull.Value));//到货单号
                            // Voucher date: without the override it is now. With the override:
                            // TimeREP in the current month and already past gives the first day of
                            // the next month. TimeREP in the current month but later than now
                            // gives now. TimeREP in another month gives now if it is past, and
                            // TimeREP itself if it is future.
                            if (IsTimeREP == "1")
                            {

                                // Compares year and month separately, so the same month in a
                                // different year counts as another month.
                                if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                {
                                    if (System.Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    {
                                        // AddDays(1 - Day) moves to the first of TimeREP's month,
                                        // and AddMonths(1) moves to the first of the next month.
                                        // For example, the 10th at 14:00 gives the 1st of next
                                        // month at 14:00.
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));//单据日期
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));//单据日期
                                    }
                                }
                                else
                                {
                                    // Reached when TimeREP is in a month other than the current
                                    // one.
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));//单据日期
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));//单据日期
                                    }
                                }
                                }
                           
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));//单据日期
                            }
                            // The command type was last set to Text, either when the command was
                            // created or at the end of the previous bill.
                            cmd.CommandText = s;
                            try
                            {
                                // Zero rows means no arrival voucher matched @ODNRTCode.
                                if (cmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("委外采购入库单表头失败，受影响行数<=0；");

                                    throw new Exception("委外采购入库单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Also catches the zero-row exception thrown just above, so the
                                // error that reaches the outer catch always carries the SQL text.
                                log.Error("委外采购入库单表头失败！SQL：\r\n" + s, ex);
                                throw new Exception("委外采购入库单表头失败！SQL：\r\n" + s, ex);
                            }
                            // Each line: checks its free items and batch, inserts the receipt
                            // line, writes the quantities back to the order and arrival lines,
                            // fixes any auxiliary remainder, and then optionally moves stock.
                            foreach (var ODetail in Single.details)
                            {
                                //检验批次商品
                                DBHelper.ISCFREE(ODetail.cFree1, ODetail.cFree2, ODetail.cFree3, ODetail.cFree4, ODetail.cFree5, ODetail.cFree6, ODetail.cFree7, ODetail.cFree8, ODetail.cFree9, ODetail.cFree10, cmd);
                                // A batch-managed item needs a batch code and any other item must
                                // have none. Only an exact "" counts as empty, so a null BatchCode
                                // fails both tests differently: it throws for batch items as well
                                // as for non-batch items.
                                if (DBHelper.bInvBatch(ODetail.InvCode, cmd))
                                {
                                    // Throws for batch-managed items when the batch code is empty.
                                    if (ODetail.BatchCode == "")
                                    {
                                        log.Error("该物料：" + ODetail.InvCode + "已启用批次，请重新填写！");
                                        throw new Exception("该物料：" + ODetail.InvCode + "已启用批次，请重新填写！");
                                    }
                                }
                                else
                                {
                                    // Throws for non-batch items when any batch code is given.
                                    if (ODetail.BatchCode != "")
                                    {
                                        log.Error("该物料：" + ODetail.InvCode + "未启用批次，请重新填写！");
                                        throw new Exception("该物料：" + ODetail.InvCode + "未启用批次，请重新填写！");
                                    }
                                }

                                // Copies the line from the arrival line and joins the outsourced
                                // order detail and main. The inner join on OM_MOMain means an
                                // arrival line without an order header inserts nothing and is
                                // rejected below. iProcessFee is the arrival unit cost times the
                                // negative quantity. The same batch then runs
                                // LANTAVIAProcedureUpdatePriceOMToRdRecord01 with the header ID.
                                s = @"INSERT INTO dbo.rdrecords01
          ( AutoID ,ID ,cInvCode ,iQuantity ,iUnitCost ,iPrice ,iAPrice ,iNum,
            iFlag ,iSQuantity ,iSNum ,iMoney ,cbMemo,
            cDefine22 ,cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,cDefine33,
            cItem_class ,cItemCode ,iOMoDID ,fACost ,cName  ,iNQuantity ,
            chVencode ,iArrsId ,iOriTaxCost ,iOriCost ,iOriMoney ,iOriTaxPrice ,
            ioriSum ,iTaxRate ,iTaxPrice ,iSum ,bTaxCost ,cPOID ,iMatSettleState ,
            iBillSettleCount ,bLPUseFree ,iOriTrackID ,bCosting ,cbarvcode ,
            dbarvdate ,iExpiratDateCalcu ,iordertype ,isotype ,irowno ,bgift,cBatch,iProcessFee, iProcessCost ,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
  SELECT @AutoID,@ID1,@cInvCode,@iQuantity,0,0,0,@iNum,
  		0,0,0,0,a.cbMemo,
  		a.cDefine22,a.cDefine23,a.cDefine24,a.cDefine25,a.cDefine26,a.cDefine27,@cDefine33,
  		a.cItem_class,@cItemCode,a.iPOsID,0,a.cItemName,a.iQuantity,
  		c.cVenCode,a.Autoid,0,0,0,0,
  		0,a.iTaxRate,0,0,1,d.cCode,0,
  		0,0,0,1,c.cCode,
  		c.dDate,0,0,0,@irowno,0,@cBatch,a.iCost*@iQuantity,a.iCost,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
  FROM dbo.PU_ArrivalVouchs a LEFT JOIN dbo.OM_MODetails b ON a.iPOsID=b.MODetailsID
  INNER JOIN dbo.OM_MOMain d ON b.MOID=d.MOID
  INNER JOIN dbo.PU_ArrivalVouch c ON a.ID=c.ID where a.Autoid=@ODNRTDetailID
EXEC LANTAVIAProcedureUpdatePriceOMToRdRecord01 @ID= @ID1

";

                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@AutoID", IDs));//子表ID
                                cmd.Parameters.Add(new SqlParameter("@ID1", FatherIDs));//父表ID
                                cmd.Parameters.Add(new SqlParameter("@cInvCode", ODetail.InvCode));//存货编码
                                // Input quantities are positive and stored negative. For example,
                                // a Quantity of 5 becomes -5.
                                cmd.Parameters.Add(new SqlParameter("@iQuantity", -ODetail.Quantity));//数量
                                // A zero amount is stored as NULL. Any other amount is rounded to
                                // two places and negated, so 3.456 becomes -3.46.
                                if (ODetail.Amount == 0)
                                {
                                    cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));//辅数量
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@iNum", -Convert.ToDecimal(ODetail.Amount.ToString("0.00"))));//辅数量
                                }

                                // Row number is taken as given, and the code does not check it for
                                // uniqueness.
                                cmd.Parameters.Add(new SqlParameter("@irowno", ODetail.Sequence));//行号2
                                cmd.Parameters.Add(new SqlParameter("@cBatch", ODetail.BatchCode));//批号
                                cmd.Parameters.Add(new SqlParameter("@cItemCode", ODetail.ProjectCode));//项目编码
                                cmd.Parameters.Add(new SqlParameter("@cDefine33", ODetail.LogIds));//操作日志
                                cmd.Parameters.Add(new SqlParameter("@ODNRTDetailID", (object)ODetail.ODNRTDetailID ?? DBNull.Value));//到货单行ID

                                // Each empty free item is stored as NULL rather than as an empty
                                // string. The same rule applies to items 1 to 10.
                                if (ODetail.cFree1 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));//自由项1
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree1", ODetail.cFree1));//自由项1
                                }
                                if (ODetail.cFree2 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));//自由项2
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree2", ODetail.cFree2));//自由项2
                                }
                                if (ODetail.cFree3 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));//自由项3
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree3", ODetail.cFree3));//自由项3
                                }
                                if (ODetail.cFree4 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));//自由项4
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree4", ODetail.cFree4));//自由项4
                                }
                                if (ODetail.cFree5 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));//自由项5
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree5", ODetail.cFree5));//自由项5
                                }
                                if (ODetail.cFree6 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));//自由项6
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree6", ODetail.cFree6));//自由项6
                                }
                                if (ODetail.cFree7 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));//自由项7
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree7", ODetail.cFree7));//自由项7
                                }
                                if (ODetail.cFree8 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));//自由项8
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree8", ODetail.cFree8));//自由项8
                                }
                                if (ODetail.cFree9 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));//自由项9
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree9", ODetail.cFree9));//自由项9
                                }
                                if (ODetail.cFree10 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));//自由项10
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree10", ODetail.cFree10));//自由项10
                                }

                                // Set again because DBHelper calls between lines share this
                                // command.
                                cmd.CommandType = CommandType.Text;
                                cmd.CommandText = s;

                                int NUM;
                                #region

                                try
                                {
                                    // Counts the rows affected by the whole batch, including the
                                    // stored procedure call, so a positive count does not prove
                                    // that the INSERT itself added a row.
                                    NUM = cmd.ExecuteNonQuery();
                                    if (NUM <= 0)
                                    {
                                        log.Error("委外采购入库单表头失败，受影响行数<=0；");
                                        throw new Exception("委外采购入库单表头失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Error("委外采购入库单表头失败！SQL：\r\n" + s, ex);
                                    throw new Exception("委外采购入库单表头失败！SQL：\r\n" + s, ex);
                                }
                                // Reassigned by the remainder query below, which also replaces the
                                // empty table created here.
                                DataTable DT = new DataTable();
                                // The negated quantity is written into the SQL text. For example,
                                // a Quantity of 5 lowers freceivedqty on the linked order detail
                                // by 5.
                                s = @"UPDATE b SET freceivedqty=ISNULL(freceivedqty,0)+" + (-ODetail.Quantity).ToString() + @" 
                                FROM dbo.PU_ArrivalVouchs a LEFT JOIN dbo.OM_MODetails b ON a.iPOsID=b.MODetailsID
                                WHERE a.Autoid=@ODNRTDetailID";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@ODNRTDetailID", (object)ODetail.ODNRTDetailID ?? DBNull.Value));
                                DBHelper.CmdExecuteNonQuery(s, cmd, "回写OM_MODetails失败！");
                                // Uses the @ODNRTDetailID parameter still on cmd from the previous
                                // statement. It lowers the arrival line's valid-in quantity and
                                // number by the unrounded Quantity and Amount.
                                s = @"UPDATE dbo.PU_ArrivalVouchs SET fValidInQuan=ISNULL(fValidInQuan,0)+" + (-ODetail.Quantity).ToString() + ",fValidInNum=ISNULL(fValidInNum,0)+" + (-ODetail.Amount).ToString() + " WHERE Autoid=@ODNRTDetailID";
                                DBHelper.CmdExecuteNonQuery(s, cmd, "回写PU_ArrivalVouchs失败！");
                                //回写数量处理

                                s = @"select isnull(fValidInQuan,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from PU_ArrivalVouchs a
                        LEFT JOIN (select sum(iNum) NiNum,iArrsId from rdrecords01 GROUP BY iArrsId) b on a.Autoid=b.iArrsId
                        where  a.AutoID=@ODNRTDetailID";
                                // Reads whether the arrival line is now fully matched
                                // (fValidInQuan equals iQuantity) and the auxiliary remainder
                                // SiNum. SiNum is the arrival iNum minus the sum of iNum over all
                                // receipt lines linked to it, including the line just inserted.
                                DT = new DataTable();
                                DT = DBHelper.SQlReturnData(s, cmd);
                                cmd.Parameters.Clear();
                                if (DT != null && DT.Rows.Count > 0)
                                {
                                    foreach (DataRow dr in DT.Rows)
                                    {
                                        // When the arrival line is fully matched but the auxiliary
                                        // totals still differ, the rounding remainder is given to
                                        // the current line. For example, an iNum of 10 against
                                        // receipts summing 9.99 leaves an SiNum of 0.01 to add.
                                        if (Convert.ToDecimal(dr["fOutQuantity"].ToString()) == Convert.ToDecimal(dr["iQuantity"].ToString())
                                            && Convert.ToDecimal(dr["iNum"].ToString()) != 0
                                            && Convert.ToDecimal(dr["SiNum"].ToString()) != 0
                                            )
                                        {
                                            // IDs has not been decremented yet, so this targets
                                            // the line just inserted.
                                            s = @"Update rdrecords01 set iNum=isnull(iNum,0)+(" + dr["SiNum"].ToString() + @") where autoid='" + IDs.ToString() + @"' ";
                                            // Keeps ODetail.Amount equal to the stored value, so
                                            // the stock update below moves the corrected auxiliary
                                            // amount.
                                            ODetail.Amount = Convert.ToDecimal(ODetail.Amount.ToString("0.00")) - Convert.ToDecimal(dr["SiNum"].ToString());
                                            DBHelper.CmdExecuteNonQuery(s, cmd, "辅计量余数处理失败！");
                                        }
                                    }

                                }
                                // Stock is only touched when the bill requests it. p identifies
                                // the outsourced-processing '01' voucher and its unaccounted table
                                // for DBHelper.UpdateCurrentStockCCGC.
                                if (Single.UpdateStock)
                                {
                                    p.cBustypeUN = "委外加工";
                                    p.cVouchTypeUN = "01";
                                    p.TableName = "IA_ST_UnAccountVouch01";

                                    // Only when iscurrinum is "1" does the negated auxiliary
                                    // amount reach stock; otherwise zero is passed. Both calls
                                    // pass positive to-do quantities only when UpdateTodoQuantity
                                    // is set.
                                    if (iscurrinum == "1")
                                    {
                                       
                                            DBHelper.UpdateCurrentStockCCGC(cmd, ODetail.InvCode, Single.WHCode, ODetail.BatchCode, -ODetail.Quantity, -ODetail.Amount, ODetail.cFree1, ODetail.cFree2, ODetail.cFree3, ODetail.cFree4, ODetail.cFree5, ODetail.cFree6, ODetail.cFree7, ODetail.cFree8, ODetail.cFree9, ODetail.cFree10, "", p, "", "", "", "", 0, 0, Single.UpdateTodoQuantity ? Convert.ToDecimal(ODetail.Quantity) : 0, Single.UpdateTodoQuantity ? Convert.ToDecimal(ODetail.Amount) : 0, 0, 0, 0, 0, FatherIDs,IDs);
                                    }
                                    else
                                    {
                                        DBHelper.UpdateCurrentStockCCGC(cmd, ODetail.InvCode, Single.WHCode, ODetail.BatchCode, -ODetail.Quantity, 0, ODetail.cFree1, ODetail.cFree2, ODetail.cFree3, ODetail.cFree4, ODetail.cFree5, ODetail.cFree6, ODetail.cFree7, ODetail.cFree8, ODetail.cFree9, ODetail.cFree10, "", p, "", "", "", "", 0, 0, Single.UpdateTodoQuantity ? Convert.ToDecimal(ODetail.Quantity) : 0, Single.UpdateTodoQuantity ? Convert.ToDecimal(ODetail.Amount) : 0, 0, 0, 0, 0, FatherIDs, IDs);
                                    }
                                    
                                }
                                // Every line of a bill shares FatherIDs, so this ends as the
                                // single quoted header ID, for example '123',.
                                text = "'" + FatherIDs.ToString() + "',";
                                // Moves to the next reserved line ID, counting down.
                                IDs--;

                                #endregion


                            }


                            //查询刚刚插入的信息
                            s = @"  select DISTINCT a.ID as ID,a.ID as IDs,a.cCode  as ORCVNEGCode ,a.cVenCode,d.cVenName,a.cOrderCode as OOCode, 
                       a.cMaker as CreateUser,dnmaketime as CreateDateTime,cHandler as Checker,dnverifytime as CheckDateTime ,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                           from rdrecord01 a
                       left join Department c on a.cDepCode=c.cDepCode
                       left join Vendor d on a.cVenCode=d.cVenCode
                          where a.cBusType='委外加工' AND A.ID in ({0}) 

                          select DISTINCT a.ID as IDs,b.AutoID as DetailID,b.iArrsId as ODNRTDetailID, b.irowno as Sequence,b.cInvCode as InvCode,b.iQuantity as Quantity,iNum as Amount,b.iOMoDID as OODetailID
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
                           from rdrecord01 a
                           left join rdrecords01 b on a.ID=b.ID
                           left join Department c on a.cDepCode=c.cDepCode
                           left join Vendor d on a.cVenCode=d.cVenCode
                          where a.cBusType='委外加工' AND A.ID in ({0}) ";
                            // Drops the trailing comma so the IN list is valid, for example '123'.
                            s = string.Format(s, text.TrimEnd(','));
                            // tbObj already holds at least the schema tables, so the new header
                            // and line rows are merged into them.
                            if (tbObj != null)
                            {

                                tbObj.Merge(DBHelper.SQlReturnDataSet(s, cmd));

                            }
                            else
                            {
                                tbObj = DBHelper.SQlReturnDataSet(s, cmd);
                            }

                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }


                    }

                    // Commits all bills of this work point together. Any exception before this
                    // point undoes all of them.
                    cmd.Transaction.Commit();

                }
                catch (Exception ex)
                {
                    // Undoes every bill of this work point, including those that succeeded before
                    // the error. All of them are then reported as failed below.
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // With no result set yet, for example when the schema query failed, nothing
                    // can carry failure rows, so the error is rethrown and ends the call.
                    if (tbObj == null)
                    {
                        throw new Exception(ex.Message);
                    }
                    while (tbObj.Tables[0].Rows.Count > headCount) tbObj.Tables[0].Rows.RemoveAt(headCount);
                    while (tbObj.Tables[1].Rows.Count > detailCount) tbObj.Tables[1].Rows.RemoveAt(detailCount);
                    // Adds one failure header per bill with a fresh IDs value from idMax,
                    // IsSuccess false and the exception message. Its line rows carry the same IDs
                    // together with LogIds, the arrival line ID and Sequence, so callers can match
                    // them to their input. The loop then continues with the next work point.
                    Bill.ForEach(a =>
                   {
                       DataRow dr;
                       // Post-decrement: the first failure row gets int.MaxValue and the next one
                       // gets int.MaxValue - 1.
                       int id = idMax--;

                       dr = tbObj.Tables[0].NewRow();
                       dr["IDs"] = id;
                       dr["IsSuccess"] = false;
                       dr["Message"] = ex.Message;

                       tbObj.Tables[0].Rows.Add(dr);

                       a.details.ForEach(d =>
                       {
                           DataRow r = tbObj.Tables[1].NewRow();

                           r["IDs"] = id;
                           r["LogIds"] = d.LogIds;
                           r["ODNRTDetailID"] = d.ODNRTDetailID;
                           r["Sequence"] = d.Sequence;
                           tbObj.Tables[1].Rows.Add(r);
                       });
                   });
                }
                finally
                {
                    // The finally block runs on success and after failure rows are written, so
                    // each work point's connection is released before the next one opens.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }

            }
            // Hands both tables to JSON.DataSetToJson, with "details" as the child name and IDs as
            // the column that links each line to its header.
            return JSON.DataSetToJson(tbObj, "details", "IDs");
        }

        /// <summary>
        /// Marks each record's header as approved by setting the handler name, dnverifytime and
        /// dVeriDate. Any failure rolls back that work point and rethrows. On success it returns an
        /// empty string.
        /// </summary>
        public string Approve(List<LANTAVIAOutsourcingReceiveDocNegative> infos)
        {
            string ret = "";
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            foreach (var WorkPoint in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    conn.Open();
                    SqlTransaction tran = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = tran;
                    cmd.Connection = conn;

                    foreach (var info in infos)
                    {
                        if (WorkPoint == info.WorkPoint)
                        {

                            LANTAVIAUserInfo LANTAVIAUserInfo = new LANTAVIAUserInfo();
                            //获取制单人姓名
                            LANTAVIAUserInfo = DBHelper.GetPersonInfo(info.User, cmd);
                            // Same year-2000 cutoff on MTime as in Get, although MTime is not
                            // otherwise used in this method.
                            if (info.MTime < new DateTime(2000, 1, 1))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }
                            cmd.Parameters.Clear();
                            // The approver is the user name resolved from info.User. A null name
                            // is sent as an empty string.
                            cmd.Parameters.Add(new SqlParameter("@cHandler", (object)LANTAVIAUserInfo.UserName ?? string.Empty));
                            // A null ID is sent as DBNull, and in SQL ID = NULL matches no row.
                            cmd.Parameters.Add(new SqlParameter("@ID", (object)info.ID ?? DBNull.Value));
                            // Style 112 gives a yyyymmdd string, so dnverifytime keeps only the
                            // date at midnight, while dVeriDate gets the full current time.
                            DBHelper.CmdExecuteNonQuery(@"UPDATE  RdRecord01 SET cHandler =@cHandler ,
                            dnverifytime=CONVERT(VARCHAR(50),GETDATE(),112),dVeriDate=GETDATE() WHERE ID=@ID", cmd, "审核委外采购入库单失败！");
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }
                    }
                    // Commits the approvals of this work point only. Approvals of earlier work
                    // points are already committed.
                    cmd.Transaction.Commit();


                }
                catch (Exception ex)
                {
                    // Rolls back this work point and rethrows the message. Later work points are
                    // not attempted.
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
            return ret;
        }

        /// <summary>
        /// Removes each record's header and lines by ID in a single batch, one transaction per work
        /// point. It returns an empty string on success and throws on any failure.
        /// </summary>
        public string Delete(List<LANTAVIAOutsourcingReceiveDocNegative> infos)
        {
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string idString = string.Empty;
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();

            foreach (var WorkPoint in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    conn.Open();
                    SqlTransaction tran = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = tran;
                    cmd.Connection = conn;

                    foreach (var info in infos)
                    {
                        if (WorkPoint == info.WorkPoint)
                        {
                            // Only validates MTime. The value itself is not used when deleting.
                            if (info.MTime < new DateTime(2000, 1, 1))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@ID", (object)info.ID ?? DBNull.Value));
                            // Both DELETE statements run in one batch and share the @ID parameter.
                            // No separator is needed between them.
                            DBHelper.CmdExecuteNonQuery(@"delete  RdRecord01  where  RdRecord01.ID=@ID "+
                            "delete  RdRecords01  where  RdRecords01.ID=@ID"
                            , cmd, "删除委外采购入库单失败！");
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }
                    }
                    // Both tables are deleted together in this commit, or rolled back together on
                    // error.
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

            return idString;
        }

        //操作日志

        private void LogInfo(List<LANTAVIAOutsourcingReceiveDocNegative> Bills)
        {
            // Builds one text block for all headers and one for all lines, and logs each as a
            // single entry.
            string headInfo = string.Empty;
            string dtlInfo = string.Empty;
            foreach (var Bill in Bills)
            {
                // Each header contributes its ID, warehouse, user and work point on a new line.
                headInfo += "\r\n 表头主键ID：" + Bill.ID + "，仓库：" + Bill.WHCode + "，用户：" + Bill.User + "，站点：" + Bill.WorkPoint;
                foreach (var Detail in Bill.details)
                {
                    // Each line contributes its arrival line ID and the requested quantity, before
                    // the sign is reversed.
                    dtlInfo += "\r\n 表体主键ID： " + Detail.ODNRTDetailID + "，数量：" + Detail.Quantity;
                }
            }
            // Written at Info level, so it appears only when log4net is configured to record Info
            // for this logger.
            log.Info(headInfo);
            log.Info(dtlInfo);
        }

        /// <summary>
        /// 获取序列号
        /// </summary>
        /// <param name="ID">物料编码</param>
        /// <param name="connS">数据库连接字符串</param>
        /// <returns></returns>
        public string GetSerialCode(string ID, string connS)
        {
            // Calls the stored procedure Addins_GetSerialCode with the given ID on a separate
            // connection. This connection has no link to the work-point transactions above.
            string SQL = "EXEC Addins_GetSerialCode @ID";
            using (SqlConnection connection = new SqlConnection(connS))
            using (SqlCommand command = new SqlCommand(SQL, connection))
            {
                command.CommandType = CommandType.Text;
                // A null ID is sent as an empty string rather than as NULL.
                command.Parameters.Add(new SqlParameter("@ID", (object)ID ?? string.Empty));
                connection.Open();
                // Returns the first column of the first row as text. If the procedure returns no
                // row, ExecuteScalar gives null and the ToString call throws.
                return command.ExecuteScalar().ToString();
            }
        }
    }
}
#pragma warning restore 1591
