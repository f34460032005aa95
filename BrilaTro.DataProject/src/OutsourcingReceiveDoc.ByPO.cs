/*
 * Posts outsourced-processing receipts into the ERP tables through one shared SqlCommand. For each
 * distinct WorkPoint it opens a connection and a single transaction, then handles every bill of
 * that work point in turn. Per bill it writes a receipt header into RdRecord01 and one
 * material-out header into rdrecord11 for each distinct material warehouse; then, for each detail,
 * it writes a rdrecords01 line, the order write-backs, optional stock changes and rdrecords11
 * lines for the detail's materials. After each bill it reads the new records back into a DataSet
 * that grows across bills and work points, and converts that DataSet into the returned JSON. A
 * failure rolls back only the current work point, and work points already committed stay
 * committed.
 */
using BrilaTro.Common;
using BrilaTro.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace BrilaTro.DataProject
{
    public partial class OutsourcingReceiveDoc
    {

        /// <summary>
        /// Takes bills with nested details (receipt lines) and detailss (material lines) and
        /// returns JSON built from the inserted rows. An empty list throws before anything is
        /// logged or written, and a null list fails on the Count access. Bills are grouped by
        /// WorkPoint, and each group commits or rolls back as a unit. The first exception stops the
        /// whole call, so later work points are never processed.
        /// </summary>
        public string CreateOutsourcingReceiveDocByPO(List<LANTAVIAOutsourcingReceiveDoc> Bills)
        {
            // Receipt header ID of the current bill. It is reloaded from GetAllCode for every bill
            // and written as ID on both the header and its lines.
            int iFatherId = 0;
            // AutoID of the next receipt line. It starts at the value GetAllCode returns and drops
            // by one after each detail, so three details starting at 500 get 500, 499 and 498.
            int iChildId = 0;
            // Rebuilt after each bill from the accumulated DataSet; the value left after the last
            // bill is what the method returns.
            string json = "";
            // Order code, order row number and order inventory code of the current detail's order
            // line. They are not cleared between details, so when the lookup finds no row they
            // keep the previous detail's values, or stay empty for the first detail.
            string strCOMUnitCode = "";
            string strOOInvCode = "";
            string strInvCode = "";
            // Set to 1 when the order line has any material whose iWIPtype is not 1, which gates
            // the kit-quantity check. It keeps its last value when the count query returns no row.
            int count1 = 0;
            // AutoID of the next material-out line of the current detail, decremented after each
            // inserted material row.
            int iWHChildId = 0;
            // Material-out header ID. It is set per warehouse while the headers are created, then
            // looked up by warehouse code for each material row.
            int iWHFatherId = 0;
            // Counts material lines across all bills of the call, not per bill. Any nonzero value
            // switches every bill to the material-out path and to the three-table result query.
            int WHiF = 0;
            // Row number given to the next material line within its warehouse header.
            int WHiC = 0;
            // Quoted, comma-terminated list holding the current bill's receipt header ID, spliced
            // into the IN (...) clauses of the result queries.
            string strPCIDs = "";
            // Gets the material-out header ID appended once per inserted material line, so an ID
            // can repeat, e.g. "'7','7','9',". Duplicates are harmless inside IN.
            string strPCiF = "";
            string sql = "";
            // Result DataSet shared by all bills and work points. The first query creates it and
            // later ones are merged into it.
            DataSet ds = null;
            // One VouchKey is reused for every stock update. Its business type, voucher type and
            // table name are overwritten before each call.
            VouchKey vouchkey = new VouchKey();
            // Placeholders only: the connection and the command are both replaced for each work
            // point before use.
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            // Checked before logging or any database work.
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // LogInfo receives the whole batch once, before any work point is processed.
            LogInfo(Bills);
            // Counts every material line in every bill to set WHiF. Example: bill A with two
            // material lines and bill B with none gives WHiF = 2, so B also enters the
            // warehouse-header step (with an empty list) and uses the three-table result query.
            foreach (LANTAVIAOutsourcingReceiveDoc one in Bills)
            {
                foreach (LANTAVIAOutsourcingReceiveDocs oned in one.details)
                {
                    foreach (LANTAVIAOutsourcingReceiveDocss onedd in oned.detailss)
                    {
                        WHiF += 1;
                    }
                }
            }
            // Each distinct WorkPoint gets its own connection string, connection and transaction.
            // Bills are matched to it below by comparing WorkPoint again.
            foreach (var WorkPoints in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    // Connection for this work point. The finally block closes and disposes it
                    // whether the work point commits or fails.
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoints));
                    conn.Open();
                    // The transaction is attached to cmd, so every statement this method issues
                    // through cmd, including both helpers below, runs inside it.
                    SqlTransaction trans = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = trans;
                    cmd.Connection = conn;
                    // Every bill is scanned for each work point and only those with a matching
                    // WorkPoint are processed, so bills within a work point keep the input order.
                    foreach (LANTAVIAOutsourcingReceiveDoc one1 in Bills)
                    {
                        // The ID lists are reset per bill, so each result query reads only the
                        // current bill's records before they are merged into ds.
                        strPCIDs = "";
                        strPCiF = "";
                        if (WorkPoints == one1.WorkPoint)
                        {
                            //账套内数据创建
                            if (isArrange == "是" && !DBHelper.IsInventoryConsolidation(cmd, one1.WorkPoint))
                            {
                                // Reached when isArrange is "是" and IsInventoryConsolidation
                                // returns false for this work point. The throw rolls back the
                                // whole work point, including bills of it already written in this
                                // call.
                                throw new Exception("U8正在整理现存量，请稍后再试");
                            }
                            // ERPDB is the second '_'-separated part of WorkPoint, e.g. "A_B"
                            // gives "B". A WorkPoint without '_' throws IndexOutOfRangeException
                            // and rolls back the work point.
                            string ERPDB = one1.WorkPoint.Split('_')[1];
                            // Replaced by the lookup on the bill's User. Its UserName becomes the
                            // handler and maker on both header kinds and the closer on closed
                            // order lines.
                            LANTAVIAUserInfo userInfo = new LANTAVIAUserInfo();
                            //根据单子上的制单人代码查找人员
                            userInfo = DBHelper.GetPersonInfo(one1.User, cmd);
                            //根据NA查找单据类型
                            string[] det = CRNALL.Split('~');
                            // CRNALL and CRNA each hold three '~'-separated parts: the first goes
                            // to GetRDCode, the second to GetCardNumber and the third to
                            // GetAllCode. CRNALL drives the receipt and CRNA the material-out
                            // records; fewer than three parts throws IndexOutOfRangeException.
                            string vouchtype = det[0];
                            string cardnumber = det[1];
                            string busstype = det[2];
                            string[] det2 = CRNA.Split('~');
                            string vouchtype2 = det2[0];
                            string cardnumber2 = det2[1];
                            string busstype2 = det2[2];

                            // These results feed GetAllRDCode and GetDefaultTemplate, the first
                            // for the receipt and the second for the material-out documents.
                            string VoucherType = DBHelper.GetCardNumber(cardnumber, cmd);
                            string VoucherType2 = DBHelper.GetCardNumber(cardnumber2, cmd);
                            // Asks GetAllCode for as many IDs as the bill has details. iFatherId
                            // becomes the receipt header ID, and iChildId the first line AutoID,
                            // counted down per detail.
                            var itemscount = one1.details.Count;
                            Dictionary<string, int> AutoID = DBHelper.GetAllCode(ERPDB, busstype, itemscount.ToString(), one1.WorkPoint, cmd);
                            iFatherId = Convert.ToInt32(AutoID["iFatherId"]);
                            iChildId = Convert.ToInt32(AutoID["iChildId"]);
                            // time.ToString() and the fixed "admin" are passed to GetAllRDCode
                            // together with the rd code, producing the receipt number CreateCode.
                            DateTime time = DateTime.Now;
                            string RCode1 = DBHelper.GetRDCode(vouchtype, cmd);
                            string CreateCode = DBHelper.GetAllRDCode(VoucherType, time.ToString(), "admin", RCode1, one1.WorkPoint, cmd);
                            // VT_ID is stored on the receipt header as its voucher template.
                            string VT_ID = DBHelper.GetDefaultTemplate(VoucherType, cmd);
                            // The credit fields stay empty, and are written as NULL, unless the
                            // agreement query below finds a qualifying row.
                            string strCreditPeriod = string.Empty;
                            string strCreditStart = string.Empty;
                            string dGatheringDate = string.Empty;
                            // Reads the vendor's purchase agreement through the arrival voucher
                            // ODNCode. Column lz is the credit start: when iLZFS is 1 it is the
                            // last day of the current month (today plus one month minus today's
                            // day number, e.g. the 15th plus a month, back 15 days); otherwise it
                            // is dDate plus iPLNum days. Column dz is always dDate plus iPLNum
                            // plus dblZQNum days, regardless of iLZFS; e.g. 10 and 30 give 40 days
                            // after the arrival date.
                            sql = $@"select  a.cCode,a.iLZYJ,a.iLZFS,iPLNum,dblZQNum,c.dDate,
                        (case when ilzfs=1 then dateadd(day,-day(getdate()),dateadd(month,1,getdate())) else DATEADD(day,isnull(iPLNum,0),c.dDate) end)
                         lz,DATEADD(day,isnull(dblZQNum,0),DATEADD(day,isnull(iPLNum,0),c.dDate)) dz 
                        from 
                        (select b.cVenPUOMProtocol,a.cvencode,a.dDate,a.cCode from PU_ArrivalVouch a
                        left join Vendor b on a.cvencode=b.cvencode
                        where  a.cCode=@ODNCode
                        ) c 
                        left join AA_Agreement a on a.cCode=c.cVenPUOMProtocol

                        ";
                            // A null ODNCode is sent as NULL and matches no row, which leaves the
                            // credit fields empty.
                            DataTable dtpoper = QueryWithParameters(cmd, sql, new SqlParameter("@ODNCode", (object)one1.ODNCode ?? DBNull.Value));
                            if (dtpoper != null && dtpoper.Rows.Count > 0)
                            {
                                // When several rows qualify, the last one overwrites the earlier
                                // values.
                                foreach (DataRow dr in dtpoper.Rows)
                                {
                                    // A row qualifies only when iLZYJ is "10" and iLZFS is "0" or
                                    // "1". The & and | here evaluate every comparison but give the
                                    // same result as && and ||.
                                    if (dr["iLZYJ"].ToString() == "10" & (dr["iLZFS"].ToString() == "0" | dr["iLZFS"].ToString() == "1"))
                                    {
                                        strCreditPeriod = dr["dblZQNum"].ToString();
                                        strCreditStart = dr["lz"].ToString();
                                        dGatheringDate = dr["dz"].ToString();
                                    }
                                }
                            }
                            // Builds the receipt header by copying department, person, vendor,
                            // order code, memo, defines, tax rate and exchange data from OM_MOMain
                            // for OOCode, with constants for the flags. If no OM_MOMain row has
                            // that code, nothing is inserted and the zero-row check below throws.
                            sql = $@"INSERT INTO dbo.RdRecord01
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
                SELECT @ID,1,'01','委外加工','委外订单',@cWhCode,
                		CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@RdCode,a.cDepCode,a.cPersonCode,a.cPTCode,
                		a.cVenCode,a.cCode,null,@cHandler,a.cMemo,
                		0,@cMaker,a.cDefine1,a.cDefine2,a.cDefine3,
                		a.cDefine4,a.cDefine5,a.cDefine6,a.cDefine7,a.cDefine8,
                		a.cDefine9,a.cDefine10,CONVERT(NVARCHAR(10),@GETDATE,23),0,0,
                		a.dDate,@VT_ID,0,a.cDefine11,a.cDefine12,
                		a.cDefine13,a.cDefine14,a.cDefine15,a.cDefine16,
                		'',a.iTaxRate,a.nflat,a.cexch_name,0,
                		0,0,0,
                		0,0,0,
                		'',@GETDATE,@GETDATE,
                		0,0,0,a.cVenPUOMProtocol,@iCreditPeriod,@dCreditStart,@dGatheringDate
                 FROM dbo.OM_MOMain a   WHERE a.cCode=@OOCode";

                            // cmd is shared, so parameters from the previous statement are cleared
                            // before this header's set is built.
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                            cmd.Parameters.Add(new SqlParameter("@cWhCode", one1.WHCode));
                            cmd.Parameters.Add(new SqlParameter("@cCode", CreateCode));
                            cmd.Parameters.Add(new SqlParameter("@cHandler", userInfo.UserName));
                            cmd.Parameters.Add(new SqlParameter("@cMaker", userInfo.UserName));
                            cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                            cmd.Parameters.Add(new SqlParameter("@RdCode", RCode1));
                            cmd.Parameters.Add(new SqlParameter("@OOCode", (object)one1.OOCode ?? DBNull.Value));
                            // An empty credit value becomes DBNull. A non-empty one is sent in its
                            // string form and converted by SQL Server to the column type, and the
                            // two dates below follow the same rule.
                            if (strCreditPeriod == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@iCreditPeriod", DBNull.Value));

                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@iCreditPeriod", strCreditPeriod));
                            }
                            if (strCreditStart == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@dCreditStart", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@dCreditStart", strCreditStart));
                            }
                            if (dGatheringDate == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@dGatheringDate", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@dGatheringDate", dGatheringDate));
                            }
                            // With IsTimeREP "1", the voucher date comes from TimeREP. Year and
                            // month are compared together. If TimeREP is in the current month and
                            // already passed, the date moves to day 1 of the next month: AddDays(1
                            // - Day) goes back to day 1, then AddMonths(1). So day 20 becomes day
                            // 1 of the following month. If TimeREP is in an earlier month, the
                            // current time is used. Otherwise TimeREP itself is used.
                            if (IsTimeREP=="1")
                            {
                                // TimeREP is parsed with Convert.ToDateTime on every use. An
                                // unparseable value throws FormatException and rolls back the work
                                // point.
                                if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    {
                                        // The time of day in TimeREP is kept, so 08:00 on the 20th
                                        // becomes 08:00 on the 1st of the next month. This branch
                                        // passes a DateTime, while the other branches pass a
                                        // formatted string.
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                    }
                                    else
                                    {
                                        // A TimeREP still ahead in the current month does not take
                                        // effect here; the current time is used instead.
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
                                        // Only a TimeREP in another month that has not yet passed
                                        // is used as given.
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }
                            }
                            else
                            cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            //生成委外入库单表头
                            cmd.CommandText = sql;
                            try
                            {
                                // The zero-row throw here is caught by the catch just below and
                                // rewrapped with the SQL text, so the caller's message always
                                // carries the statement.
                                if (cmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("委外采购入库单表头失败，受影响行数<=0；");
                                    throw new Exception("委外采购入库单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception se)
                            {
                                log.Error("委外采购入库单表头失败！SQL：\r\n" + sql, se);
                                throw new Exception("委外采购入库单表头失败！SQL：\r\n" + sql, se);
                            }
                            //生成材料出库单表头

                            List<WH> listwh = new List<WH>();
                            // listwh collects the distinct material warehouses of this bill in
                            // first-seen order. Each entry's seq starts at 0 and later numbers its
                            // lines, and its ID is set once its header exists. A bill with no
                            // material lines gets an empty list and no headers, even when WHiF is
                            // nonzero because of other bills.
                            if (WHiF != 0)
                            {
                                foreach (var detailsand in one1.details)
                                {
                                    foreach (var detailssand in detailsand.detailss)
                                    {
                                        WH list = new WH();
                                        list.WHCODE = detailssand.WHCode;
                                        list.seq = 0;
                                        // A linear search adds a warehouse code only if no entry
                                        // has it yet. An empty code is treated like any other
                                        // code.
                                        if (listwh.Count != 0)
                                        {
                                            int wh = 0;
                                            foreach (WH whnum in listwh)
                                            {
                                                if (whnum.WHCODE == list.WHCODE)
                                                {
                                                    wh += 1;
                                                }
                                            }
                                            if (wh == 0)
                                            {
                                                listwh.Add(list);
                                            }
                                        }
                                        else
                                        {
                                            listwh.Add(list);
                                        }
                                    }
                                }
                                // Creates one material-out header per distinct warehouse, each
                                // with its own number from GetAllRDCode. GetAllCode is asked for a
                                // single ID here, and its iFatherId becomes the header ID.
                                foreach (WH wh in listwh)
                                {

                                    Dictionary<string, int> wAutoID = DBHelper.GetAllCode(ERPDB, busstype2, "1", one1.WorkPoint, cmd);
                                    iWHFatherId = Convert.ToInt32(wAutoID["iFatherId"]);
                                    DateTime time2 = DateTime.Now;
                                    string RCode2 = DBHelper.GetRDCode(vouchtype2, cmd);
                                    string CreateCode2 = DBHelper.GetAllRDCode(VoucherType2, time2.ToString(), "admin", RCode2, one1.WorkPoint, cmd);
                                    string VT_ID2 = DBHelper.GetDefaultTemplate(VoucherType2, cmd);
                                    // Copies department, person and vendor from OM_MOMain and the
                                    // order ID from the materials join. DISTINCT folds the
                                    // one-row-per-material join into a single header row when
                                    // those values agree. An order with no material rows inserts
                                    // nothing and throws below.
                                    sql = $@"
                            INSERT INTO dbo.rdrecord11
                            ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cBusCode,
                            cWhCode ,dDate ,cCode ,cRdCode ,cDepCode,
                            cPersonCode,cHandler ,bTransFlag ,cMaker ,dVeriDate ,
                            bpufirst ,biafirst ,VT_ID ,bIsSTQc ,cPsPcode ,
                            cMPoCode ,iproorderid ,bFromPreYear ,bIsLsQuery ,bIsComplement ,
                            iDiscountTaxType ,ireturncount ,iverifystate ,iswfcontrolled ,dnmaketime ,
                            dnverifytime ,bredvouch ,iPrintCount,cVenCode,iMQuantity)

                            SELECT distinct @ID,0,'11','委外倒冲','采购入库单',@cBusCode,
                            @cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,c.cDepCode,
                            c.cPersonCode,@cHandler,0,@cMaker,CONVERT(NVARCHAR(10),@GETDATE,23),
                            0,0,@VT_ID,0,null,
                            c.cCode,a.MoId,0,0,0,
                            0,0,0,0,@GETDATE,
                            @GETDATE,@bredvouch,0,c.cVenCode,null
                            from dbo.OM_MOMaterials a
                            INNER JOIN dbo.OM_MODetails b ON a.MoDetailsID = b.MoDetailsID 
                            LEFT JOIN dbo.OM_MOMain c ON b.MOID = c.MOID               
                            WHERE c.cCode=@OOCode";
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@ID", iWHFatherId));
                                    // cBusCode links the material-out header to the receipt number
                                    // created above.
                                    cmd.Parameters.Add(new SqlParameter("@cBusCode", CreateCode));
                                    cmd.Parameters.Add(new SqlParameter("@cWhCode", wh.WHCODE));
                                    cmd.Parameters.Add(new SqlParameter("@cCode", CreateCode2));
                                    cmd.Parameters.Add(new SqlParameter("@cHandler", userInfo.UserName));
                                    cmd.Parameters.Add(new SqlParameter("@cMaker", userInfo.UserName));
                                    cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID2));
                                    cmd.Parameters.Add(new SqlParameter("@bredvouch", "0"));
                                    cmd.Parameters.Add(new SqlParameter("@cRdCode", RCode2));
                                    cmd.Parameters.Add(new SqlParameter("@OOCode", (object)one1.OOCode ?? DBNull.Value));
                                    // The date is chosen by the same TimeREP rules as for the
                                    // receipt header.
                                    if (IsTimeREP == "1")
                                    {
                                        if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                        {
                                            if (Convert.ToDateTime(TimeREP) < DateTime.Now)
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
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    //生成材料出库单表头
                                    cmd.CommandText = sql;
                                    try
                                    {
                                        // As with the receipt header, a zero-row result throws,
                                        // and the throw is caught and rewrapped with the SQL text.
                                        if (cmd.ExecuteNonQuery() <= 0)
                                        {
                                            log.Error("生成成品入库单表体失败，受影响行数<=0；");
                                            throw new Exception("生成成品入库单表体失败，受影响行数<=0；");
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        log.Error("生成成品入库单表体失败！SQL：\r\n" + sql, e);
                                        throw new Exception("生成成品入库单表体失败！SQL：\r\n" + sql, e);
                                    }
                                    // Stores the header ID on the warehouse entry, so material
                                    // lines can find their header by matching WHCODE.
                                    wh.ID = iWHFatherId;
                                }
                            }
                            // Each detail becomes one receipt line and then drives, in this order,
                            // its write-backs, stock change, remainder handling, material lines
                            // and kit check.
                            foreach (LANTAVIAOutsourcingReceiveDocs oneds in one1.details)
                            {
                                // ISCFREE is called with the detail's ten free-item values before
                                // anything else is done for this detail.
                                DBHelper.ISCFREE(oneds.cFree1, oneds.cFree2, oneds.cFree3, oneds.cFree4, oneds.cFree5, oneds.cFree6, oneds.cFree7, oneds.cFree8, oneds.cFree9, oneds.cFree10, cmd);
                                // Looks up the order line by OODetailID. The order code, row
                                // number and inventory code it returns are used by the material
                                // count, the inventory check and the kit check.
                                sql = "SELECT b.cCode,a.iVouchRowNo,a.cInvCode  FROM dbo.OM_MODetails a INNER JOIN\r\n                                dbo.OM_MOMain b ON b.MoId = a.MoId WHERE a.MODetailsID = @OODetailID";
                                DataTable dtww = QueryWithParameters(cmd, sql, new SqlParameter("@OODetailID", (object)oneds.OODetailID ?? DBNull.Value));
                                if (dtww != null && dtww.Rows.Count > 0)
                                {
                                    strCOMUnitCode = dtww.Rows[0]["cCode"].ToString();
                                    strInvCode = dtww.Rows[0]["iVouchRowNo"].ToString();
                                    strOOInvCode = dtww.Rows[0]["cInvCode"].ToString();
                                    // Counts all materials of the order line (num) and those with
                                    // iWIPtype 1 (number). With no type-1 material, number is NULL
                                    // and its string is empty, so it never equals num. Example: 3
                                    // materials with 1 of type 1 gives "3" vs "1" and count1 = 1;
                                    // all 3 of type 1 gives count1 = 0.
                                    sql = $@"   select
                            count(c.MOMaterialsID) num,d.number
                            from DBO.OM_MOMain a 
                            left join DBO.OM_MODetails b on a.moid = b.moid
                            left join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID
                            left join(select MODetailsID,COUNT(MOMaterialsID) number from  DBO.OM_MOMaterials where iWIPtype=1 GROUP BY MODetailsID
                            ) d on b.MODetailsID = d.MODetailsID
                            where a.cCode=@cCode and b.iVouchRowNo=@iVouchRowNo
                            GROUP BY d.number ";

                                    dtww = QueryWithParameters(cmd, sql,
                                        new SqlParameter("@cCode", strCOMUnitCode),
                                        new SqlParameter("@iVouchRowNo", strInvCode));
                                    if (dtww != null && dtww.Rows.Count > 0)
                                    {
                                        if (dtww.Rows[0]["num"].ToString() != dtww.Rows[0]["number"].ToString())
                                        {
                                            count1 = 1;
                                        }
                                        else
                                        {
                                            count1 = 0;
                                        }
                                    }

                                }
                                // Batch rule: a batch-managed inventory needs a non-empty
                                // BatchCode, and any other inventory needs an empty one. A null
                                // BatchCode is not equal to "", so it passes the first test and
                                // fails the second.
                                if (DBHelper.bInvBatch(oneds.InvCode, cmd))
                                {
                                    if (oneds.BatchCode == "")
                                    {
                                        log.Error("该物料：" + oneds.InvCode + "已启用批次，请重新填写！");
                                        throw new Exception("该物料：" + oneds.InvCode + "已启用批次，请重新填写！");
                                    }
                                }
                                else
                                {
                                    if (oneds.BatchCode != "")
                                    {
                                        log.Error("该物料：" + oneds.InvCode + "未启用批次，请重新填写！");
                                        throw new Exception("该物料：" + oneds.InvCode + "未启用批次，请重新填写！");
                                    }
                                }
                                // The detail must carry the same inventory code as its order line.
                                // This check throws without logging, unlike the batch checks.
                                if (strOOInvCode != oneds.InvCode)
                                {
                                    throw new Exception("该物料：" + oneds.InvCode + "与源头委外订：" + strCOMUnitCode + "行" + strInvCode + "编码不一致！");
                                }
                                // A non-empty ODNCode (null also counts as non-empty here) selects
                                // the arrival variant, where iArrsId comes from the arrival line
                                // at ODNSequence and iNum, iUnitCost, iPrice and iAPrice are not
                                // written. Without an arrival note, iNum comes from @iNum, the
                                // cost fields are zero, iArrsId is '' and cItemCode comes from the
                                // detail's ProjectCode instead of the order line.
                                if (one1.ODNCode != "")
                                {
                                    // iProcessFee is the order line's iNatUnitPrice times the
                                    // received quantity, e.g. 2.5 × 4 = 10, and iProcessCost is
                                    // the unit price itself. The row links back to the order line
                                    // through iOMoDID.
                                    sql = @"INSERT INTO dbo.rdrecords01
          ( AutoID ,ID ,cInvCode ,iQuantity,cbMemo,
            iFlag ,iSQuantity ,iSNum ,iMoney ,
            cDefine22 ,cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,
            cItem_class ,cItemCode ,iOMoDID ,fACost ,cName  ,iNQuantity ,
            chVencode ,iArrsId ,iOriTaxCost ,iOriCost ,iOriMoney ,iOriTaxPrice ,
            ioriSum ,iTaxRate ,iTaxPrice ,iSum ,bTaxCost ,cPOID ,iMatSettleState ,
            iBillSettleCount ,bLPUseFree ,iOriTrackID ,bCosting ,cbarvcode ,
            iExpiratDateCalcu ,iordertype ,isotype ,irowno ,bgift,cBatch,iProcessFee, iProcessCost,
            cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10 )
  SELECT @AutoID,@ID1,@cInvCode,@iQuantity,@cbMemo,
  		0,0,0,null,
  		a.cDefine22,a.cDefine23,a.cDefine24,a.cDefine25,a.cDefine26,a.cDefine27,
  		a.cItem_class,a.cItemCode,a.MODetailsID,0,a.cItemName,a.iQuantity,
  		@VenCode,(select autoid from PU_ArrivalVouchs a left join PU_ArrivalVouch b on a.ID=b.ID where b.cCode=@ODNCode and a.ivouchrowno=@ODNSequence),null,null,null,null,
  		null,a.iPerTaxRate,null,null,1,d.ccode,0,
  		0,0,0,1,'',
  		0,0,0,@irowno,0,@cBatch,a.iNatUnitPrice * @iQuantity,a.iNatUnitPrice ,
        @cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
  FROM dbo.OM_MODetails a
  INNER JOIN dbo.OM_MOMain d ON a.MOID=d.MOID
   where a.MODetailsID=@OODetailID
";
                                }
                                else
                                {
                                    sql = @"INSERT INTO dbo.rdrecords01
          ( AutoID ,ID ,cInvCode ,iQuantity ,iUnitCost ,iPrice ,iAPrice ,iNum,cbMemo,
            iFlag ,iSQuantity ,iSNum ,iMoney ,
            cDefine22 ,cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,
            cItem_class ,cItemCode ,iOMoDID ,fACost ,cName  ,iNQuantity ,
            chVencode ,iArrsId ,iOriTaxCost ,iOriCost ,iOriMoney ,iOriTaxPrice ,
            ioriSum ,iTaxRate ,iTaxPrice ,iSum ,bTaxCost ,cPOID ,iMatSettleState ,
            iBillSettleCount ,bLPUseFree ,iOriTrackID ,bCosting ,cbarvcode ,
            iExpiratDateCalcu ,iordertype ,isotype ,irowno ,bgift,cBatch,iProcessFee, iProcessCost,
            cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10 )
  SELECT @AutoID,@ID1,@cInvCode,@iQuantity,0,0,0,@iNum,@cbMemo,
  		0,0,0,0,
  		a.cDefine22,a.cDefine23,a.cDefine24,a.cDefine25,a.cDefine26,a.cDefine27,
  		a.cItem_class,@cItemCode,a.MODetailsID,0,a.cItemName,a.iQuantity,
  		@VenCode,'',0,0,0,0,
  		0,a.iPerTaxRate,0,0,1,d.ccode,0,
  		0,0,0,1,'',
  		0,0,0,@irowno,0,@cBatch,a.iNatUnitPrice * @iQuantity,a.iNatUnitPrice ,
        @cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
  FROM dbo.OM_MODetails a
  INNER JOIN dbo.OM_MOMain d ON a.MOID=d.MOID
   where a.MODetailsID=@OODetailID
";
                                }
                                // @AutoID takes the current iChildId and @ID1 the receipt header
                                // ID, tying the line to the header inserted above.
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@cbMemo", oneds.Reason));
                                cmd.Parameters.Add(new SqlParameter("@AutoID", iChildId));
                                cmd.Parameters.Add(new SqlParameter("@ID1", iFatherId));
                                cmd.Parameters.Add(new SqlParameter("@cInvCode", oneds.InvCode));
                                cmd.Parameters.Add(new SqlParameter("@iQuantity", oneds.Quantity));
                                // A zero Amount is stored as NULL. Any other amount is rounded to
                                // two decimals as text, e.g. 3.456 becomes "3.46".
                                if (oneds.Amount == decimal.Zero)
                                {
                                    cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                }
                                else cmd.Parameters.Add(new SqlParameter("@iNum", oneds.Amount.ToString("0.00")));
                                // irowno is the detail's own Sequence, not a counter kept by this
                                // method.
                                cmd.Parameters.Add(new SqlParameter("@irowno", oneds.Sequence));
                                cmd.Parameters.Add(new SqlParameter("@cBatch", oneds.BatchCode));
                                cmd.Parameters.Add(new SqlParameter("@cItemCode", oneds.ProjectCode));
                                cmd.Parameters.Add(new SqlParameter("@VenCode", one1.VenCode));
                                cmd.Parameters.Add(new SqlParameter("@ODNCode", (object)one1.ODNCode ?? DBNull.Value));
                                cmd.Parameters.Add(new SqlParameter("@ODNSequence", (object)oneds.ODNSequence ?? DBNull.Value));
                                cmd.Parameters.Add(new SqlParameter("@OODetailID", (object)oneds.OODetailID ?? DBNull.Value));
                                // Each blank free item becomes NULL, so the receipt line stores
                                // NULL rather than an empty string. Material lines below use the
                                // same rule.
                                if (oneds.cFree1 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                }
                                else cmd.Parameters.Add(new SqlParameter("@cFree1", oneds.cFree1));
                                if (oneds.cFree2 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                }
                                else cmd.Parameters.Add(new SqlParameter("@cFree2", oneds.cFree2));
                                if (oneds.cFree3 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                }
                                else cmd.Parameters.Add(new SqlParameter("@cFree3", oneds.cFree3));
                                if (oneds.cFree4 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                }
                                else cmd.Parameters.Add(new SqlParameter("@cFree4", oneds.cFree4));
                                if (oneds.cFree5 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                }
                                else cmd.Parameters.Add(new SqlParameter("@cFree5", oneds.cFree5));
                                if (oneds.cFree6 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                }
                                else cmd.Parameters.Add(new SqlParameter("@cFree6", oneds.cFree6));
                                if (oneds.cFree7 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                }
                                else cmd.Parameters.Add(new SqlParameter("@cFree7", oneds.cFree7));
                                if (oneds.cFree8 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                }
                                else cmd.Parameters.Add(new SqlParameter("@cFree8", oneds.cFree8));
                                if (oneds.cFree9 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                }
                                else cmd.Parameters.Add(new SqlParameter("@cFree9", oneds.cFree9));
                                if (oneds.cFree10 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                }
                                else cmd.Parameters.Add(new SqlParameter("@cFree10", oneds.cFree10));
                                cmd.CommandText = sql;
                                //生成委外入库单表体
                                try
                                {
                                    // Zero rows, for example when OODetailID matches no order
                                    // line, throws, and the catch rewraps the error with the SQL
                                    // text.
                                    if (cmd.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("委外采购入库单表体失败，受影响行数<=0；");
                                        throw new Exception("委外采购入库单表体失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception e)
                                {
                                    log.Error("委外采购入库单表体失败！SQL：\r\n" + sql, e);
                                    throw new Exception("委外采购入库单表体失败！SQL：\r\n" + sql, e);
                                }

                                // With an arrival note the quantity is added to iReceivedQTY,
                                // otherwise to freceivedqty. The WHERE clause lets the update
                                // through only while the new total stays within iQuantity × (1 +
                                // fInExcess), with a missing fInExcess counting as 0. Example:
                                // iQuantity 100, fInExcess 0.05 and 100 already received;
                                // receiving 6 gives 106 > 105, so no row changes and
                                // ExecuteWithParameters throws the over-quantity message.
                                if (one1.ODNCode != "")
                                {
                                    sql = $@"UPDATE a SET iReceivedQTY=ISNULL(iReceivedQTY,0)+{oneds.Quantity.ToString()} 
                                FROM  dbo.OM_MODetails a 
left join Inventory b on a.cInvCode=b.cInvCode
                                WHERE a.MODetailsID=@OODetailID and ISNULL(iReceivedQTY,0)+{oneds.Quantity.ToString()}<=iQuantity*(1+isnull(fInExcess,0))  ";
                                    ExecuteWithParameters(cmd, sql, "入库数量已超过订单行数量！！", new SqlParameter("@OODetailID", (object)oneds.OODetailID ?? DBNull.Value));
                                }
                                else
                                {
                                    sql = $@"UPDATE a SET freceivedqty=ISNULL(freceivedqty,0)+{oneds.Quantity.ToString()} 
                                FROM  dbo.OM_MODetails a 
left join Inventory b on a.cInvCode=b.cInvCode
                                WHERE a.MODetailsID=@OODetailID and ISNULL(freceivedqty,0)+{oneds.Quantity.ToString()}<=iQuantity*(1+isnull(fInExcess,0))  ";
                                    ExecuteWithParameters(cmd, sql, "入库数量已超过订单行数量！！", new SqlParameter("@OODetailID", (object)oneds.OODetailID ?? DBNull.Value));
                                }
                                // 更新现存量
                                if (one1.UpdateStock)
                                {
                                    // Raises stock in the bill's warehouse by the received
                                    // quantity. The amount is passed only when iscurrinum is "1",
                                    // otherwise zero. The receipt header ID and line AutoID are
                                    // passed along.
                                    vouchkey.cBustypeUN = "委外加工";
                                    vouchkey.cVouchTypeUN = "01";
                                    vouchkey.TableName = "IA_ST_UnAccountVouch01";
                                    DBHelper.UpdateCurrentStockCCGC(cmd, oneds.InvCode, one1.WHCode,
                                        oneds.BatchCode, oneds.Quantity,
                                        iscurrinum == "1" ? oneds.Amount : decimal.Zero,
                                        oneds.cFree1,
                                        oneds.cFree2,
                                        oneds.cFree3,
                                        oneds.cFree4,
                                        oneds.cFree5,
                                        oneds.cFree6,
                                        oneds.cFree7,
                                        oneds.cFree8,
                                        oneds.cFree9,
                                        oneds.cFree10, "", vouchkey,
                                        "", "", "", "",
                                        decimal.Zero, decimal.Zero, decimal.Zero, decimal.Zero,
                                        decimal.Zero, decimal.Zero, decimal.Zero, decimal.Zero,
                                        iFatherId, iChildId);

                                }

                                // Secondary-unit remainder: reads the order line's freceivedqty,
                                // iQuantity and iNum, plus the sum of iNum over all its receipt
                                // lines, including the one just inserted. Once freceivedqty
                                // reaches iQuantity and a nonzero remainder SiNum is left, the
                                // remainder goes onto the new line. Example: order iNum 3 with
                                // lines of 1.00, 1.00 and 0.99 gives SiNum 0.01, so the last line
                                // becomes 1.00.
                                sql = "select isnull(freceivedqty,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from OM_MODetails a\r\n                        LEFT JOIN (select sum(iNum) NiNum,iOMoDID from rdrecords01 GROUP BY iOMoDID) b on a.MODetailsID=b.iOMoDID\r\n                        where  a.MODetailsID=@OODetailID";
                                DataTable whDT = QueryWithParameters(cmd, sql, new SqlParameter("@OODetailID", (object)oneds.OODetailID ?? DBNull.Value));
                                if (whDT != null && whDT.Rows.Count > 0)
                                {
                                    foreach (DataRow dr in whDT.Rows)
                                    {
                                        // The test uses freceivedqty alone, which is the counter
                                        // the path without an arrival note increments.
                                        if (Convert.ToDecimal(dr["fOutQuantity"].ToString()) == Convert.ToDecimal(dr["iQuantity"].ToString())
                                            && Convert.ToDecimal(dr["iNum"].ToString()) != 0 && Convert.ToDecimal(dr["SiNum"].ToString()) != 0)
                                        {
                                            // Adds the remainder to the row whose AutoID is
                                            // iChildId, which is the line just inserted, and
                                            // raises oneds.Amount to match in memory. The receipt
                                            // stock update has already run by this point.
                                            sql = "Update rdrecords01 set iNum=isnull(iNum,0)+(" + dr["SiNum"].ToString() + ") where autoid='" + iChildId.ToString() + "' ";
                                            oneds.Amount = Convert.ToDecimal(oneds.Amount.ToString("0.00")) + Convert.ToDecimal(dr["SiNum"].ToString());
                                            DBHelper.CmdExecuteNonQuery(sql, cmd, "辅计量余数处理失败！");
                                        }
                                    }
                                }

                                //更新委外企业订单待入数量
                                if (one1.ODNCode != "")
                                {
                                    // For each arrival line at ODNSequence that has a warehouse
                                    // set, CurrentStock.fInQuantity is reduced by the received
                                    // quantity. The reduction applies to the inventory in the
                                    // bill's warehouse (one1.WHCode), not the arrival line's
                                    // warehouse.
                                    sql = "select autoid,cWhCode from PU_ArrivalVouchs a left join PU_ArrivalVouch b on a.ID=b.ID where b.cCode=@ODNCode and a.ivouchrowno=@ODNSequence";

                                    whDT = QueryWithParameters(cmd, sql,
                                        new SqlParameter("@ODNCode", (object)one1.ODNCode ?? DBNull.Value),
                                        new SqlParameter("@ODNSequence", (object)oneds.ODNSequence ?? DBNull.Value));
                                    if (whDT != null && whDT.Rows.Count > 0)
                                    {
                                        foreach (DataRow dr in whDT.Rows)
                                        {
                                            if (dr["cWhCode"].ToString() != "")
                                            {
                                                sql = $@"UPDATE dbo.CurrentStock SET fInQuantity=ISNULL(fInQuantity,0)-{oneds.Quantity.ToString()} WHERE cInvCode=@cInvCode AND cWhCode =@cWhCode";
                                                List<SqlParameter> stockParameters = new List<SqlParameter>();
                                                stockParameters.Add(new SqlParameter("@cInvCode", (object)oneds.InvCode ?? DBNull.Value));
                                                stockParameters.Add(new SqlParameter("@cWhCode", (object)one1.WHCode ?? DBNull.Value));
                                                // Batch filter: a batch-managed inventory with a
                                                // batch code narrows the update to that batch. One
                                                // without a code leaves cBatch unfiltered, so every
                                                // batch row of that inventory and warehouse is
                                                // reduced. A non-batch inventory matches cBatch ''.
                                                // No matching stock row throws the update-failed
                                                // message.
                                                if (DBHelper.bInvBatch(oneds.InvCode, cmd))
                                                {
                                                    if (!string.IsNullOrWhiteSpace(oneds.BatchCode))
                                                    {
                                                        sql += " and cBatch=@cBatch";
                                                        stockParameters.Add(new SqlParameter("@cBatch", oneds.BatchCode));
                                                    }
                                                }
                                                else
                                                {
                                                    sql += $" and cBatch=''";
                                                }
                                                ExecuteWithParameters(cmd, sql, "更新待入库数量失败！", stockParameters.ToArray());
                                            }
                                        }
                                    }
                                }
                                if (one1.IsFillClose)
                                {
                                    // Closes the order line only when iReceivedQTY plus
                                    // freceivedqty equals iQuantity exactly. A receipt above
                                    // iQuantity within the excess allowance leaves the line open,
                                    // and zero affected rows is accepted silently.
                                    sql = "update OM_MODetails set cbCloser=@cbCloser,dbCloseTime =GETDATE(),dbCloseDate=CONVERT(NVARCHAR(15),GETDATE(),23) where   \r\n                                MODetailsID =@MODetailsID and isnull(iReceivedQTY,0)+isnull(freceivedqty,0)=iQuantity\r\n";
                                    cmd.Parameters.Add(new SqlParameter("@cbCloser", userInfo.UserName ?? ""));
                                    cmd.Parameters.Add(new SqlParameter("@MODetailsID", (object)oneds.OODetailID ?? DBNull.Value));
                                    cmd.CommandText = sql;
                                    cmd.ExecuteNonQuery();
                                }
                                // Asks GetAllCode for as many IDs as this detail has material
                                // lines. The lines count down from iChildId here, while their
                                // header IDs come from listwh.
                                itemscount = oneds.detailss.Count();
                                Dictionary<string, int> wAutoID = DBHelper.GetAllCode(ERPDB, busstype2, itemscount.ToString(), one1.WorkPoint, cmd);
                                int iWH = Convert.ToInt32(wAutoID["iFatherId"]);
                                iWHChildId = Convert.ToInt32(wAutoID["iChildId"]);
                                int intseq = 0;
                                foreach (LANTAVIAOutsourcingReceiveDocss twoncl in oneds.detailss)
                                {

                                    // A material line without a PickID is skipped entirely: no
                                    // row, no write-back, no stock change, and no AutoID consumed.
                                    if (twoncl.PickID != null && twoncl.PickID != "")
                                    {
                                        // Finds the header created for this line's warehouse;
                                        // every material warehouse of the bill is in listwh, so a
                                        // match exists. WHiC numbers lines within that header
                                        // across all details of the bill, so two details each
                                        // sending one line to the same warehouse give rows 1 and
                                        // 2.
                                        foreach (WH wh in listwh)
                                        {
                                            if (wh.WHCODE == twoncl.WHCode)
                                            {
                                                iWHFatherId = wh.ID;
                                                WHiC = wh.seq + 1;
                                                wh.seq += 1;
                                            }
                                        }
                                        intseq++;
                                        // Builds the material-out line from the material at
                                        // PickID. Quantity and iNQuantity both take the line's
                                        // quantity; ipesodid and iOMoMID point to the material,
                                        // iOMoDID to the order line and cpesocode to the order. An
                                        // unknown PickID inserts nothing and throws below.
                                        sql = @"INSERT INTO dbo.rdrecords11
                                ( AutoID,ID ,cInvCode,iQuantity ,cBatch ,iNum,
                                iFlag ,cItemCode ,cName ,iNQuantity ,iMPoIds ,
                                bLPUseFree ,iOriTrackID ,bCosting ,bVMIUsed ,cmocode ,
                                invcode ,imoseq ,iopseq ,iExpiratDateCalcu ,iorderdid ,
                                iordertype ,isotype ,ipesodid ,ipesotype ,cpesocode ,
                                ipesoseq ,irowno ,bcanreplace ,iposflag,iOMoDID,
                                iOMoMID,comcode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)

                                SELECT distinct
                                @AutoID,@ID,a.cInvCode,@iQuantity,@cBatch,@iNum,
                                0,@cItemCode,null,@iQuantity,NULL,
                                0,0,1,0,NULL,
                                b.cInvCode,NULL,NULL,0,0,
                                0,0,a.MOMaterialsID,'6',c.cCode,
                                NULL, @irowno,0,NULL,b.MODetailsID,
                                a.MOMaterialsID,c.cCode,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
                                FROM dbo.OM_MOMaterials a
                                INNER JOIN dbo.OM_MODetails b ON a.MoDetailsID=b.MODetailsID
                                INNER JOIN dbo.OM_MOMain c ON b.MOID=c.MOID
                                WHERE a.MOMaterialsID=@PickID";
                                        cmd.Parameters.Clear();
                                        cmd.Parameters.Add(new SqlParameter("@AutoID", iWHChildId));
                                        cmd.Parameters.Add(new SqlParameter("@ID", iWHFatherId));
                                        cmd.Parameters.Add(new SqlParameter("@iQuantity", twoncl.Quantity));
                                        cmd.Parameters.Add(new SqlParameter("@iNum", twoncl.Amount));
                                        cmd.Parameters.Add(new SqlParameter("@cBatch", twoncl.BatchCode));
                                        cmd.Parameters.Add(new SqlParameter("@cItemCode", twoncl.ProjectCode));
                                        cmd.Parameters.Add(new SqlParameter("@irowno", WHiC));
                                        cmd.Parameters.Add(new SqlParameter("@PickID", twoncl.PickID));
                                        if (twoncl.cFree1 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                        }
                                        else cmd.Parameters.Add(new SqlParameter("@cFree1", twoncl.cFree1));
                                        if (twoncl.cFree2 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                        }
                                        else cmd.Parameters.Add(new SqlParameter("@cFree2", twoncl.cFree2));
                                        if (twoncl.cFree3 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                        }
                                        else cmd.Parameters.Add(new SqlParameter("@cFree3", twoncl.cFree3));
                                        if (twoncl.cFree4 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                        }
                                        else cmd.Parameters.Add(new SqlParameter("@cFree4", twoncl.cFree4));
                                        if (twoncl.cFree5 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                        }
                                        else cmd.Parameters.Add(new SqlParameter("@cFree5", twoncl.cFree5));
                                        if (twoncl.cFree6 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                        }
                                        else cmd.Parameters.Add(new SqlParameter("@cFree6", twoncl.cFree6));
                                        if (twoncl.cFree7 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                        }
                                        else cmd.Parameters.Add(new SqlParameter("@cFree7", twoncl.cFree7));
                                        if (twoncl.cFree8 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                        }
                                        else cmd.Parameters.Add(new SqlParameter("@cFree8", twoncl.cFree8));
                                        if (twoncl.cFree9 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                        }
                                        else cmd.Parameters.Add(new SqlParameter("@cFree9", twoncl.cFree9));
                                        if (twoncl.cFree10 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                        }
                                        else cmd.Parameters.Add(new SqlParameter("@cFree10", twoncl.cFree10));
                                        cmd.CommandText = sql;
                                        //生成材料出库单表体
                                        try
                                        {
                                            if (cmd.ExecuteNonQuery() <= 0)
                                            {
                                                log.Error("生成材料出库单表体失败，受影响行数<=0；");
                                                throw new Exception("生成材料出库单表体失败，受影响行数<=0；");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            log.Error("生成材料出库单表体失败" + sql, e);
                                            throw new Exception("生成材料出库单表体失败 " + sql, e);
                                        }
                                        // Adds the quantity to both iSendQTY and fsendapplyqty of
                                        // the material, with no upper limit. Zero affected rows
                                        // throws.
                                        sql = $@"update OM_MOMaterials set iSendQTY=isnull(iSendQTY,0)+{twoncl.Quantity.ToString()},fsendapplyqty=isnull(fsendapplyqty,0)+({twoncl.Quantity.ToString()}) where MOMaterialsID=@PickID ";
                                        ExecuteWithParameters(cmd, sql, "回写委外子件已领数量失败！", new SqlParameter("@PickID", (object)twoncl.PickID ?? DBNull.Value));

                                        // Applies the same remainder rule as for receipt lines,
                                        // this time to the material. When iSendQTY equals
                                        // iQuantity and the material's iNum minus the iNum summed
                                        // over its material-out lines is nonzero, the remainder
                                        // goes onto the line just inserted (iWHChildId) and onto
                                        // twoncl.Amount.
                                        sql = "select isnull(iSendQTY,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from OM_MOMaterials a\r\n                        LEFT JOIN (select sum(iNum) NiNum,ipesodid from rdrecords11 GROUP BY ipesodid) b on a.MOMaterialsID=b.ipesodid\r\n                        where  a.MOMaterialsID=@PickID";
                                        whDT = QueryWithParameters(cmd, sql, new SqlParameter("@PickID", (object)twoncl.PickID ?? DBNull.Value));
                                        if (whDT != null && whDT.Rows.Count > 0)
                                        {
                                            foreach (DataRow dr in whDT.Rows)
                                            {
                                                if (Convert.ToDecimal(dr["fOutQuantity"].ToString()) == Convert.ToDecimal(dr["iQuantity"].ToString())
                                                        && Convert.ToDecimal(dr["iNum"].ToString()) != 0 && Convert.ToDecimal(dr["SiNum"].ToString()) != 0)
                                                {
                                                    sql = "Update rdrecords11 set iNum=isnull(iNum,0)+(" + dr["SiNum"].ToString() + ") where autoid='" + iWHChildId.ToString() + "' ";
                                                    twoncl.Amount = Convert.ToDecimal(twoncl.Amount.ToString("0.00")) + Convert.ToDecimal(dr["SiNum"].ToString());
                                                    DBHelper.CmdExecuteNonQuery(sql, cmd, "辅计量余数处理失败！");
                                                }
                                            }
                                        }

                                        if (one1.UpdateStock)
                                        {
                                            // Lowers stock in the material's own warehouse: the
                                            // quantity and, when iscurrinum is "1", the amount are
                                            // negated. Because this runs after the remainder step,
                                            // a raised twoncl.Amount is what reaches the update.
                                            vouchkey.cBustypeUN = "领料";
                                            vouchkey.cVouchTypeUN = "11";
                                            vouchkey.TableName = "IA_ST_UnAccountVouch11";
                                            DBHelper.UpdateCurrentStockCCGC(cmd, twoncl.InvCode, twoncl.WHCode,
                                                 twoncl.BatchCode, -twoncl.Quantity,
                                                 iscurrinum == "1" ? -twoncl.Amount : decimal.Zero,
                                                 twoncl.cFree1,
                                                 twoncl.cFree2,
                                                 twoncl.cFree3,
                                                 twoncl.cFree4,
                                                 twoncl.cFree5,
                                                 twoncl.cFree6,
                                                 twoncl.cFree7,
                                                 twoncl.cFree8,
                                                 twoncl.cFree9,
                                                 twoncl.cFree10, "", vouchkey,
                                                 "", "", "", "",
                                                 decimal.Zero, decimal.Zero, decimal.Zero, decimal.Zero,
                                                 decimal.Zero, decimal.Zero, decimal.Zero, decimal.Zero,
                                                 iWHFatherId, iWHChildId);
                                        }
                                        // Recorded only after the row exists, so the result query
                                        // reads this header back.
                                        strPCiF = strPCiF + "'" + iWHFatherId.ToString() + "',";
                                        iWHChildId--;
                                    }
                                }
                                // The kit check runs only when the order line has materials other
                                // than iWIPtype 1 and the bill asks for CompleteVerification. The
                                // AccInformation setting iMOProInCtrlBySet picks the path: "1"
                                // runs the kit query, "2" runs it with messages chosen by
                                // bControlKeyMaterial, and any other value skips the check.
                                if (count1 == 1 && one1.CompleteVerification)
                                {
                                    decimal OutQuantity;
                                    OutQuantity = 0;
                                    // Sums both received counters for the line; if no row comes
                                    // back, OutQuantity stays 0.
                                    sql = $" select    isnull(freceivedqty,0)+isnull(iReceivedQTY,0) freceivedqty from OM_MODetails  WHERE MODetailsID=@OODetailID";
                                    DataTable OutDT = QueryWithParameters(cmd, sql, new SqlParameter("@OODetailID", (object)oneds.OODetailID ?? DBNull.Value));
                                    if (OutDT != null && OutDT.Rows.Count > 0)
                                    {
                                        OutQuantity = Convert.ToDecimal(OutDT.Rows[0]["freceivedqty"].ToString());
                                    }
                                    sql = $" select cValue from AccInformation where cName=N'iMOProInCtrlBySet' ";
                                    DataTable otEntuserDT = DBHelper.SQlReturnData(sql, cmd);
                                    if (otEntuserDT != null && otEntuserDT.Rows.Count > 0)
                                    {
                                        if (otEntuserDT.Rows[0]["cValue"].ToString() == "1")
                                        {
                                            // lotqty is the finished quantity that the issued
                                            // material covers: the line quantity when the material
                                            // is fully issued, otherwise line quantity / material
                                            // quantity × issued, e.g. 100 / 200 × 50 = 25. The
                                            // minimum over materials, excluding those with zero
                                            // quantity or iWIPtype 1, is rounded up to QTNUM
                                            // decimals. STUFF turns '10' into '1' followed by
                                            // QTNUM zeros, so with QTNUM 2 the value 24.301
                                            // becomes ceiling(2430.1) / 100 = 24.31.
                                            sql = @"select cCode,iVouchRowNo, ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0',{2})) as int))/cast(STUFF('10', 2, 2, REPLICATE('0',{2})) as int) min_lotqty from 
(select a.cCode,b.iVouchRowNo,
(case when c.MOMaterialsID is null then b.iQuantity else(case when c.iQuantity=c.iSendQTY then b.iQuantity else b.iQuantity/c.iQuantity*c.iSendQTY end)end) lotqty 
                                    from DBO.OM_MOMain a 
                                    left join DBO.OM_MODetails b on a.moid = b.moid
                                    left join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID
                             
                                    left join DBO.Inventory_Sub f on c.cInvCode=f.cInvSubCode
                                    where a.cCode=@cCode and b.iVouchRowNo=@iVouchRowNo
                                    and  c.iQuantity<>0  and c.iWIPtype<>1
                                    ) tt
                                    group by cCode,iVouchRowNo";
                                            // Only {2} occurs in the text, so QTNUM is the only
                                            // value placed into it. The order code and row number
                                            // go in as parameters.
                                            sql = string.Format(sql, strCOMUnitCode, strInvCode, QTNUM);
                                            otEntuserDT = QueryWithParameters(cmd, sql,
                                                new SqlParameter("@cCode", strCOMUnitCode),
                                                new SqlParameter("@iVouchRowNo", strInvCode));
                                            // No row means no qualifying issued material, and a
                                            // minimum of zero or less also throws. In the last
                                            // test, e.g., min_lotqty 25 with 30 received throws.
                                            if (otEntuserDT == null || otEntuserDT.Rows.Count == 0)
                                            {
                                                throw new Exception("该物料：" + oneds.InvCode + "在订单内未领料！");
                                            }
                                            if (Convert.ToDecimal(otEntuserDT.Rows[0]["min_lotqty"]) <= decimal.Zero)
                                            {
                                                throw new Exception("该物料：" + oneds.InvCode + "在订单内未领料<=0！");
                                            }
                                            // OutQuantity is the cumulative freceivedqty plus
                                            // iReceivedQTY read after this receipt was added, so
                                            // the current quantity is included in the comparison.
                                            if (Convert.ToDecimal(otEntuserDT.Rows[0]["min_lotqty"]) - OutQuantity < decimal.Zero)
                                            {
                                                throw new Exception("该物料：" + oneds.InvCode + "入库数量大于关键物料领料套数！");
                                            }
                                        }
                                        else if (otEntuserDT.Rows[0]["cValue"].ToString() == "2")
                                        {
                                            // Setting "2" consults bControlKeyMaterial. Both of
                                            // its branches run the same kit query and differ only
                                            // in the wording of the last error message.
                                            sql = $@"select cValue from AccInformation where cName=N'bControlKeyMaterial'";
                                            otEntuserDT = DBHelper.SQlReturnData(sql, cmd);
                                            if (otEntuserDT != null && otEntuserDT.Rows.Count > 0)
                                            {
                                                if (otEntuserDT.Rows[0]["cValue"].ToString() == "true")
                                                {
                                                    sql = @"select cCode,iVouchRowNo, ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0',{2})) as int))/cast(STUFF('10', 2, 2, REPLICATE('0',{2})) as int) min_lotqty from 
(select a.cCode,b.iVouchRowNo,
(case when c.MOMaterialsID is null then b.iQuantity else(case when c.iQuantity=c.iSendQTY then b.iQuantity else b.iQuantity/c.iQuantity*c.iSendQTY end)end) lotqty 
                                    from DBO.OM_MOMain a 
                                    left join DBO.OM_MODetails b on a.moid = b.moid
                                    left join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID
                             
                                    left join DBO.Inventory_Sub f on c.cInvCode=f.cInvSubCode
                                    where a.cCode=@cCode and b.iVouchRowNo=@iVouchRowNo
                                    and  c.iQuantity<>0 and c.iWIPtype<>1
                                    ) tt
                                    group by cCode,iVouchRowNo";
                                                    sql = string.Format(sql, strCOMUnitCode, strInvCode, QTNUM);
                                                    otEntuserDT = QueryWithParameters(cmd, sql,
                                                        new SqlParameter("@cCode", strCOMUnitCode),
                                                        new SqlParameter("@iVouchRowNo", strInvCode));
                                                    if (otEntuserDT == null || otEntuserDT.Rows.Count == 0)
                                                    {
                                                        throw new Exception("该物料：" + oneds.InvCode + "在订单内未有可用领料！");
                                                    }
                                                    if (Convert.ToDecimal(otEntuserDT.Rows[0]["min_lotqty"]) <= decimal.Zero)
                                                    {
                                                        throw new Exception("该物料：" + oneds.InvCode + "在订单内未领料！");
                                                    }
                                                    if (Convert.ToDecimal(otEntuserDT.Rows[0]["min_lotqty"]) - OutQuantity < decimal.Zero)
                                                    {
                                                        throw new Exception("该物料：" + oneds.InvCode + "入库数量大于关键物料领料套数！");
                                                    }
                                                }
                                                else
                                                {
                                                    // Same query and limits as above, used when
                                                    // bControlKeyMaterial is not "true".
                                                    sql = @"select cCode,iVouchRowNo, ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0',{2})) as int))/cast(STUFF('10', 2, 2, REPLICATE('0',{2})) as int) min_lotqty from 
(select a.cCode,b.iVouchRowNo,
(case when c.MOMaterialsID is null then b.iQuantity else(case when c.iQuantity=c.iSendQTY then b.iQuantity else b.iQuantity/c.iQuantity*c.iSendQTY end)end) lotqty 
                                    from DBO.OM_MOMain a 
                                    left join DBO.OM_MODetails b on a.moid = b.moid
                                    left join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID
                             
                                    left join DBO.Inventory_Sub f on c.cInvCode=f.cInvSubCode
                                    where a.cCode=@cCode and b.iVouchRowNo=@iVouchRowNo
                                    and  c.iQuantity<>0 and c.iWIPtype<>1
                                    ) tt
                                    group by cCode,iVouchRowNo";
                                                    sql = string.Format(sql, strCOMUnitCode, strInvCode, QTNUM);
                                                    otEntuserDT = QueryWithParameters(cmd, sql,
                                                        new SqlParameter("@cCode", strCOMUnitCode),
                                                        new SqlParameter("@iVouchRowNo", strInvCode));
                                                    if (otEntuserDT == null || otEntuserDT.Rows.Count == 0)
                                                    {
                                                        throw new Exception("该物料：" + oneds.InvCode + "在订单内未有可用领料！");
                                                    }
                                                    if (Convert.ToDecimal(otEntuserDT.Rows[0]["min_lotqty"]) <= decimal.Zero)
                                                    {
                                                        throw new Exception("该物料：" + oneds.InvCode + "在订单内未领料！");
                                                    }
                                                    if (Convert.ToDecimal(otEntuserDT.Rows[0]["min_lotqty"]) - OutQuantity < decimal.Zero)
                                                    {
                                                        throw new Exception("该物料：" + oneds.InvCode + "入库数量大于领料套数！");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // The list is set, not appended: every detail of a bill shares one
                                // header ID, so it holds that single ID.
                                strPCIDs = "'" + iFatherId.ToString() + "',";
                                // The next detail uses the next lower AutoID.
                                iChildId--;
                            }

                            // When the call has no material lines at all, the material result set
                            // is queried with the placeholder list ''.
                            if (WHiF == 0)
                            {
                                // Returns three result sets: receipt headers, receipt lines and
                                // material-out lines, all selected by the ID lists. IDs ties lines
                                // to their header. On material lines, IDSS is the highest
                                // receipt-line AutoID of the same order line within these
                                // receipts; it matches the receipt line's own IDSS because both
                                // use the same CAST to char.
                                sql = @"  select DISTINCT a.ID as ID,a.ID as IDs,a.cCode  as ORCVTCode ,a.cVenCode,d.cVenName,a.cOrderCode as OOCode, 
                       a.cMaker as CreateUser,dnmaketime as CreateDateTime,cHandler as Checker,dnverifytime as CheckDateTime
                           from rdrecord01 a
                       left join Department c on a.cDepCode=c.cDepCode
                       left join Vendor d on a.cVenCode=d.cVenCode
                          where  A.ID in ({0}) 

                          select DISTINCT a.ID as IDs,b.AutoID as DetailID,b.irowno as Sequence,b.cInvCode as InvCode,b.iQuantity as Quantity,iNum as Amount,b.iOMoDID as OODetailID,CAST(b.AutoID as char) IDSS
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
                           from rdrecord01 a
                           left join rdrecords01 b on a.ID=b.ID
                           left join Department c on a.cDepCode=c.cDepCode
                           left join Vendor d on a.cVenCode=d.cVenCode 
                          where  A.ID in ({0}) 

 select DISTINCT a.ID as IDs,b.AutoID as DetailID, h.MOMaterialsID  as SourceDetailID,b.irowno as Sequence ,a.cCode as MRCVCode,b.cInvCode as InvCode ,
CAST((select max(e.AutoID) from rdrecords01 e where e.iOMoDID=b.iOMoDID and e.ID in ({0})) as char) IDSS,b.iQuantity Quantity,b.iNum Amount,isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,
isnull(b.cFree1,'') as cFree1,isnull(b.cFree2,'') as cFree2,isnull(b.cFree3,'') as cFree3,isnull(b.cFree4,'') as cFree4,isnull(b.cFree5,'') as cFree5,
isnull(b.cFree6,'') as cFree6,isnull(b.cFree7,'') as cFree7,isnull(b.cFree8,'') as cFree8,isnull(b.cFree9,'') as cFree9,isnull(b.cFree10,'') as cFree10
                           from rdrecord11 a
                            left join rdrecords11 b on a.ID=b.ID
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode                          
                            left join OM_MOMaterials h on b.iOMoMID=h.MOMaterialsID
                           where a.ID in ({1})


";
                                // {0} takes this bill's receipt header ID after its trailing comma
                                // is trimmed.
                                sql = string.Format(sql, strPCIDs.TrimEnd(','), "''");
                                // Results of every bill and work point are merged into the same
                                // DataSet.
                                if (ds != null)
                                {
                                    ds.Merge(DBHelper.SQlReturnDataSet(sql, cmd));
                                }
                                else ds = DBHelper.SQlReturnDataSet(sql, cmd);
                            }
                            else
                            {
                                sql = @"  select DISTINCT a.ID as ID,a.ID as IDs,a.cCode  as ORCVTCode ,a.cVenCode,d.cVenName,a.cOrderCode as OOCode, 
                       a.cMaker as CreateUser,dnmaketime as CreateDateTime,cHandler as Checker,dnverifytime as CheckDateTime
                           from rdrecord01 a
                       left join Department c on a.cDepCode=c.cDepCode
                       left join Vendor d on a.cVenCode=d.cVenCode
                          where  A.ID in ({0}) 

                          select DISTINCT a.ID as IDs,b.AutoID as DetailID,b.irowno as Sequence,b.cInvCode as InvCode,CAST(b.AutoID as char) IDSS,b.iQuantity as Quantity,
iNum as Amount,b.iOMoDID as OODetailID,isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,
isnull(b.cFree1,'') as cFree1,isnull(b.cFree2,'') as cFree2,isnull(b.cFree3,'') as cFree3,
isnull(b.cFree4,'') as cFree4,isnull(b.cFree5,'') as cFree5,isnull(b.cFree6,'') as cFree6,
isnull(b.cFree7,'') as cFree7,isnull(b.cFree8,'') as cFree8,isnull(b.cFree9,'') as cFree9,
isnull(b.cFree10,'') as cFree10
                           from rdrecord01 a
                           left join rdrecords01 b on a.ID=b.ID
                           left join Department c on a.cDepCode=c.cDepCode
                           left join Vendor d on a.cVenCode=d.cVenCode 
                          where  A.ID in ({0}) 



  select DISTINCT a.ID as IDs,b.AutoID as DetailID, h.MOMaterialsID  as SourceDetailID,b.irowno as Sequence ,a.cCode as MRCVCode,b.cInvCode as InvCode ,--b.iordercode,
CAST((select max(e.AutoID) from rdrecords01 e where e.iOMoDID=b.iOMoDID and e.ID in ({0})) as char) IDSS,b.iQuantity Quantity,b.iNum Amount,isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,
isnull(b.cFree1,'') as cFree1,isnull(b.cFree2,'') as cFree2,isnull(b.cFree3,'') as cFree3,isnull(b.cFree4,'') as cFree4,isnull(b.cFree5,'') as cFree5,
isnull(b.cFree6,'') as cFree6,isnull(b.cFree7,'') as cFree7,isnull(b.cFree8,'') as cFree8,isnull(b.cFree9,'') as cFree9,isnull(b.cFree10,'') as cFree10
                           from rdrecord11 a
                            left join rdrecords11 b on a.ID=b.ID
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode                          
                            left join OM_MOMaterials h on b.iOMoMID=h.MOMaterialsID
                           where  a.ID in ({1})
";
                                // A bill with no inserted material lines, for example when all of
                                // them lack a PickID, falls back to the placeholder ''.
                                if (strPCiF.TrimEnd(',') == "" )
                                {
                                    sql = string.Format(sql, strPCIDs.TrimEnd(','), "''");
                                }
                                else
                                {
                                    sql = string.Format(sql, strPCIDs.TrimEnd(','), strPCiF.TrimEnd(','));
                                }
                              
                                if (ds != null)
                                {
                                    ds.Merge(DBHelper.SQlReturnDataSet(sql, cmd));
                                }
                                else ds = DBHelper.SQlReturnDataSet(sql, cmd);
                            }
                            if (WHiF != 0)
                            {
                                // When the call has material lines, the JSON nests three levels:
                                // headers, lines by IDs, and material lines by IDSS. Otherwise it
                                // nests two levels by IDs.
                                json = JSON.DataSetToJson(ds, "details", "IDs", "detailss", "IDSS");
                            }
                            else json = JSON.DataSetToJson(ds, "details", "IDs");
                            // Resets cmd for the next bill of this work point.
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }
                    }
                    // Commits everything for this work point, so a failure in a later work point
                    // cannot undo it.
                    trans.Commit();
                }
                catch (Exception rollbackEx)
                {
                    // Rolls back whatever this work point wrote. The rethrown exception carries
                    // only the message, without the inner exception, and stops the remaining work
                    // points.
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    log.Error(rollbackEx.Message);
                    throw new Exception(rollbackEx.Message);
                }
                finally
                {
                    // Runs after commit or rollback; the next work point gets a new connection.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            // Returns the JSON built after the last processed bill, which covers the merged
            // results of every bill.
            return json;
        }

        /// <summary>
        /// Runs a query on the shared command inside its transaction. It clears the parameters,
        /// attaches the given ones, fills a new DataTable and clears again before returning. It
        /// returns an empty table, never null, when nothing matches.
        /// </summary>
        private static DataTable QueryWithParameters(SqlCommand cmd, string sql, params SqlParameter[] parameters)
        {
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            cmd.CommandText = sql;
            DataTable dt = new DataTable();
            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
            {
                adapter.Fill(dt);
            }
            cmd.Parameters.Clear();
            return dt;
        }

        /// <summary>
        /// Executes a statement on the shared command and treats zero affected rows as failure,
        /// throwing the given message. It serves guarded UPDATEs whose WHERE clause encodes a
        /// limit. Parameters are cleared before the throw, so the command is left without
        /// parameters either way.
        /// </summary>
        private static void ExecuteWithParameters(SqlCommand cmd, string sql, string message, params SqlParameter[] parameters)
        {
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            cmd.CommandText = sql;
            int rows = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            if (rows <= 0)
            {
                throw new Exception(message);
            }
        }

    }
}
