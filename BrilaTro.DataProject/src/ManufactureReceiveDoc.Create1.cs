/*
 * Creates finished-goods receipt documents from a list of bills and returns the new rows as JSON.
 * Bills are grouped by WorkPoint, and each group gets its own connection and transaction. For each
 * bill, one header row is inserted into rdrecord10 and one rdrecords10 row per detail. Each detail
 * is first checked against its production order allocation, then the allocation's IssQty is
 * increased. Depending on settings, auxiliary-quantity remainders, current stock and order-line
 * closing are then handled. All statements for a work point share one SqlCommand bound to that
 * transaction, so an exception rolls back that work point, while work points committed earlier
 * stay committed.
 */
using BrilaTro.Common;
using BrilaTro.Entity;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace BrilaTro.DataProject
{
    public partial class ManufactureReceiveDoc
    {
        /// <summary>
        /// Returns the JSON built from one DataSet that gathers the header and detail rows read
        /// back for every bill. An empty list throws before any connection is opened. Any failure
        /// rolls back the current work point and is rethrown as a new Exception that carries only
        /// the message.
        /// </summary>
        public string CreateManufactureReceiveDoc1(List<LANTAVIAManufactureReceiveDoc> Bills)
        {
            // Set for each detail by comparing allocation counts on its order line, and it gates
            // the material issue set checks. When the order-line lookups return no rows, it keeps
            // the value from the previous detail.
            int Qualified = 0;
            // Stays null until the first bill is read back; later bills are merged into it.
            DataSet ds1 = null;
            // The detail count of the current bill, passed to GetAllCode as text.
            int rdsCount = 0;
            string sql = string.Empty;
            // modcode and seq hold the order code and line sequence found for the current detail.
            // They feed the allocation count query and the issue set queries.
            string modcode = "";
            string seq = "";
            // Holds the quoted header ID for the IN (...) filter of the read-back query. It is
            // reset for every bill.
            string strID = "";
            // One VouchKey shared by all details; its fields are reassigned before each stock
            // update.
            VouchKey vk = new VouchKey();
            // Created here so the finally and catch blocks always have objects to inspect; both
            // are replaced for each work point.
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            // A null list would throw a NullReferenceException on Count here rather than this
            // message.
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            LogInfo(Bills);
            // Each distinct WorkPoint is processed once. The inner loop matches bills back to it
            // by equality, so bills keep their input order within a work point.
            var WorkpointItems = Bills.Select(t => t.WorkPoint).Distinct().ToList();
            foreach (string wp in WorkpointItems)
            {
                try
                {
                    // The connection string is derived from connString and the work point, so each
                    // work point can reach a different database.
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, wp));
                    conn.Open();
                    // The transaction is bound to the shared command. Every DBHelper call below
                    // receives cmd, so all reads and writes for this work point join the same
                    // transaction.
                    SqlTransaction sqlTransaction = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = sqlTransaction;
                    cmd.Connection = conn;
                    foreach (var MManufacturing in Bills)
                    {
                        // Reset for every bill in the list, including bills of other work points
                        // that are skipped.
                        strID = "";
                        if (wp == MManufacturing.WorkPoint)
                        {
                            // The consolidation check only runs when isArrange holds the value
                            // compared here. A false result aborts the whole work point through
                            // the catch below.
                            if (isArrange == "是" && !DBHelper.IsInventoryConsolidation(cmd, MManufacturing.WorkPoint))
                            {
                                throw new Exception("U8正在整理现存量，请稍后再试");
                            }
                            // WorkPoint must contain an underscore; the second '_'-separated part
                            // becomes the database name. For example "A_B_C" gives "B". A value
                            // without '_' throws IndexOutOfRangeException.
                            string ERPDB = MManufacturing.WorkPoint.Split('_')[1];
                            // CRNALL must hold at least three '~'-separated parts, used in order
                            // as the type code, the record voucher code and the code passed to
                            // GetAllCode. For example "x~y~z" gives typecode "x".
                            string[] vouchconstr = CRNALL.Split('~'); ;
                            string typecode = vouchconstr[0];
                            string rd_vouchcode = vouchconstr[1];
                            string cc_vouchcode = vouchconstr[2];
                            // The card number derived from the record voucher code selects both
                            // the default template and the document code below.
                            string ccVouchType = DBHelper.GetCardNumber(rd_vouchcode, cmd);
                            LANTAVIAUserInfo Person = new LANTAVIAUserInfo();
                            // Person.UserName becomes both the handler and the maker of the
                            // header.
                            Person = DBHelper.GetPersonInfo(MManufacturing.User, cmd);
                            rdsCount = MManufacturing.details.Count();

                            // GetAllCode must return both "iFatherId" and "iChildId" keys. A
                            // missing key throws KeyNotFoundException, which rolls back the work
                            // point.
                            Dictionary<string, int> dis = DBHelper.GetAllCode(ERPDB ?? "", cc_vouchcode, rdsCount.ToString() ?? "", MManufacturing.WorkPoint, cmd);
                            var iFatherId = Convert.ToInt32(dis["iFatherId"].ToString());
                            // iChildId is the AutoID of the first detail row and is decremented
                            // after each detail.
                            var iChildId = Convert.ToInt32(dis["iChildId"].ToString());
                            // This timestamp is only passed to GetAllRDCode as text. The header
                            // dates come from @GETDATE below.
                            DateTime dateTime = DateTime.Now;

                            string VTcode = DBHelper.GetDefaultTemplate(ccVouchType, cmd);
                            string RDCode = DBHelper.GetRDCode(typecode, cmd);
                            // The code is requested with the literal maker "admin", independent of
                            // Person.
                            string cCode = DBHelper.GetAllRDCode(ccVouchType, dateTime.ToString() ?? "", "admin", RDCode, MManufacturing.WorkPoint, cmd);
                            // INSERT ... SELECT copies Define1–Define16, MoCode and MoId from the
                            // mom_order row whose MoCode matches. When no order matches, nothing
                            // is inserted and the row-count check below throws. dDate and
                            // dVeriDate keep only the yyyy-MM-dd part of @GETDATE.
                            sql = $@"INSERT INTO dbo.rdrecord10
                                    ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cWhCode ,dDate ,
                                      cCode ,cRdCode ,cDepCode ,cHandler ,bTransFlag ,cMaker ,
                                      cDefine1 ,cDefine2 ,cDefine3 ,cDefine4 ,cDefine5 ,cDefine6 ,
                                      cDefine7 ,cDefine8 ,cDefine9 ,cDefine10 ,dVeriDate ,bpufirst ,
                                      biafirst ,VT_ID ,bIsSTQc ,cDefine11 ,cDefine12 ,cDefine13 ,
                                      cDefine14 ,cDefine15 ,cDefine16 ,cMPoCode ,iproorderid ,
                                      bFromPreYear ,bIsComplement ,iDiscountTaxType ,ireturncount ,
                                      iverifystate ,iswfcontrolled ,cModifyPerson ,dnmaketime ,
                                      dnverifytime ,bredvouch ,iPrintCount )
                               SELECT @ID,1,'10','成品入库','生产订单',@cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),
                            		@cCode,@RdCode,@DepCode,@cHandler,0,@cMaker,
                            		a.Define1,a.Define2,a.Define3,a.Define4,a.Define5,a.Define6,
                            		a.Define7,a.Define8,a.Define9,a.Define10,CONVERT(NVARCHAR(10),@GETDATE,23),0,
                            		0,@VT_ID,0,a.Define11,a.Define12,a.Define13,
                            		a.Define14,a.Define15,a.Define16,a.MoCode,a.MoId,
                            		0,0,0,0,
                            		0,0,'',@GETDATE,
                            		@GETDATE,0,0
                                FROM dbo.mom_order a 
                                WHERE a.MoCode=@MoCode";
                            // The command is reused for every statement, so the previous
                            // statement's parameters are cleared first.
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                            cmd.Parameters.Add(new SqlParameter("@cWhCode", MManufacturing.WHCode));
                            cmd.Parameters.Add(new SqlParameter("@cCode", cCode));
                            cmd.Parameters.Add(new SqlParameter("@cDepCode", MManufacturing.DepCode));
                            cmd.Parameters.Add(new SqlParameter("@cHandler", Person.UserName));
                            cmd.Parameters.Add(new SqlParameter("@cMaker", Person.UserName));
                            cmd.Parameters.Add(new SqlParameter("@VT_ID", VTcode));
                            cmd.Parameters.Add(new SqlParameter("@DepCode", MManufacturing.DepCode));
                            cmd.Parameters.Add(new SqlParameter("@RdCode", RDCode));
                            // A null MOCode is sent as an empty string instead of a null parameter
                            // value.
                            cmd.Parameters.Add(new SqlParameter("@MoCode", (object)MManufacturing.MOCode ?? ""));
                            // With IsTimeREP == "1", the document date follows TimeREP. If TimeREP
                            // falls in the current month and is already past, the date moves to
                            // the 1st of the next month. For example, TimeREP on the 17th gives
                            // the 1st of the following month. If TimeREP is in an earlier month,
                            // the current time is used. Otherwise TimeREP itself is used. The
                            // comparison takes the year and month together.
                            if (IsTimeREP == "1")
                            {
                                if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    {
                                        // AddDays(1 - Day) keeps TimeREP's time of day. For
                                        // example 08:30 on the 17th becomes 08:30 on the 1st of
                                        // the next month.
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                    }
                                    else
                                    {
                                        // A TimeREP still ahead in the current month is not used
                                        // here; the current time is sent instead.
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }
                                else
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    {
                                        // TimeREP in a different month that has already passed
                                        // falls back to the current time.
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    else
                                    {
                                        // TimeREP in a later month is sent as is, formatted to the
                                        // second.
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            cmd.CommandText = sql;
                            try
                            {
                                // Zero affected rows means no mom_order row matched MoCode.
                                if (cmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成成品入库单表头失败，受影响行数<=0；");
                                    throw new Exception("生成成品入库单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                //日志
                                log.Error("生成成品入库单表头失败！SQL：\r\n" + sql, ex);
                                // This catch also receives the zero-rows exception thrown just
                                // above. Both failures therefore surface with the SQL text
                                // attached and the original as the inner exception.
                                throw new Exception("生成成品入库单表头失败！SQL：\r\n" + sql, ex);
                            }
                            // Incremented before each insert, so detail rows are numbered 1, 2, 3…
                            // within the bill.
                            int irows = 0;
                            foreach (LANTAVIAManufactureReceiveDocs MDetail in MManufacturing.details)
                            {
                                // All ten free items of the detail are passed to ISCFREE before
                                // any check or insert for the row.
                                DBHelper.ISCFREE(MDetail.cFree1, MDetail.cFree2, MDetail.cFree3, MDetail.cFree4, MDetail.cFree5, MDetail.cFree6, MDetail.cFree7, MDetail.cFree8, MDetail.cFree9, MDetail.cFree10, cmd);
                                // A batch-managed inventory requires a non-empty BatchCode, and
                                // any other inventory requires an empty one. Because these are
                                // equality tests against "", a null BatchCode passes for
                                // batch-managed items but throws for the others.
                                if (DBHelper.bInvBatch(MDetail.InvCode, cmd) == true)
                                {
                                    if (MDetail.BatchCode == "")
                                    {
                                        log.Error("该物料：" + MDetail.InvCode + "已启用批次，请重新填写！");
                                        throw new Exception("该物料：" + MDetail.InvCode + "已启用批次，请重新填写！");
                                    }
                                }
                                else
                                {
                                    if (MDetail.BatchCode != "")
                                    {
                                        log.Error("该物料：" + MDetail.InvCode + "未启用批次，请重新填写！");
                                        throw new Exception("该物料：" + MDetail.InvCode + "未启用批次，请重新填写！");
                                    }
                                }
                                irows++;
                                // The allocation ID leads to its order line and order. The line's
                                // MoCode and SortSeq are kept for the count query and the set
                                // checks.
                                sql = $@"SELECT ISNULL(a.CloseUser,'') as CloseUser,b.MoCode,a.SortSeq  FROM dbo.mom_orderdetail a INNER JOIN
                                dbo.mom_order b ON b.MoId = a.MoId WHERE a.MoDId =(select MoDId from dbo.mom_moallocate where AllocateId=@AllocateId)";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@AllocateId", (object)MDetail.MODetailID ?? ""));
                                DataTable dt = DBHelper.SQlReturnData(sql, cmd);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    modcode = dt.Rows[0]["MoCode"].ToString();
                                    seq = dt.Rows[0]["SortSeq"].ToString();
                                    // A line with a non-empty CloseUser is treated as closed and
                                    // stops the whole work point.
                                    if (!string.IsNullOrEmpty(dt.Rows[0]["CloseUser"].ToString()))
                                    {
                                        throw new Exception("工单号：" + dt.Rows[0]["MoCode"].ToString() + "，行号：" + dt.Rows[0]["SortSeq"].ToString() + "，已关闭，无法入库！");
                                    }
                                    // Counts all allocations on the order line as num and only the
                                    // WIPType = 1 allocations as number. When the line has no
                                    // WIPType = 1 allocation, number is NULL and its text is "".
                                    sql = @"  select
                            count(c.AllocateID) num,d.number
                            from DBO.mom_order a 
                            left join DBO.mom_orderdetail b on a.moid = b.moid
                            left join DBO.mom_moallocate c on b.modid = c.modid
                            left join(select modid,COUNT(AllocateID) number from  DBO.mom_moallocate where WIPType=1 GROUP BY modid
                            ) d on b.modid = d.modid
                            where a.MoCode=@MoCode and b.SortSeq=@SortSeq
                            GROUP BY d.number ";
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@MoCode", modcode));
                                    cmd.Parameters.Add(new SqlParameter("@SortSeq", seq));
                                    dt = DBHelper.SQlReturnData(sql, cmd);
                                    if (dt != null && dt.Rows.Count > 0)
                                    {
                                        // Compared as text. For example, 3 allocations with 1 of
                                        // WIPType = 1 give "3" vs "1", so Qualified = 1. With no
                                        // WIPType = 1 allocation, "3" vs "" also gives 1. Only
                                        // when every allocation is WIPType = 1 does Qualified
                                        // become 0.
                                        if (dt.Rows[0]["num"].ToString() != dt.Rows[0]["number"].ToString())
                                        {
                                            Qualified = 1;
                                        }
                                        else
                                        {
                                            Qualified = 0;
                                        }
                                    }
                                }
                                // The allocation's product type and inventory code are checked
                                // before the detail is written. When no allocation row exists,
                                // these checks are skipped and the insert below affects no rows.
                                sql = "select ProductType,InvCode from dbo.mom_moallocate where AllocateId=@AllocateId";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@AllocateId", (object)MDetail.MODetailID ?? ""));
                                dt = DBHelper.SQlReturnData(sql, cmd);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    // ProductType 1 is rejected outright.
                                    if (Convert.ToInt32(dt.Rows[0]["ProductType"].ToString()) == 1)
                                    {
                                        throw new Exception("该返工工单存在非联、副产品子件，无法入库！");
                                    }
                                    string invcode = dt.Rows[0]["InvCode"].ToString();
                                    // The incoming InvCode must equal the allocation's InvCode
                                    // exactly; the comparison is case- and space-sensitive.
                                    if (invcode != MDetail.InvCode)
                                    {
                                        throw new Exception("该返工工单联、副产品子件物料" + invcode + "与传入物料" + MDetail.InvCode + "，无法入库！");
                                    }
                                }
                                // The detail row is built from the allocation (remark,
                                // Define22–27, AllocateId as iMPoIds), its order line (quantity,
                                // Define28–37, order and sales references) and the inventory's
                                // unit rate. The filter also requires the allocation's SortSeq to
                                // equal the detail's Sequence, so a mismatch inserts nothing.
                                sql = @"INSERT INTO dbo.rdrecords10
                                    ( AutoID ,ID ,cInvCode ,iQuantity ,cBatch ,iFlag ,iNum,cbMemo,
                                      cDefine22 ,cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,
                                      cItemCode ,cName ,iNQuantity ,cDefine28 ,
                                      cDefine29 ,cDefine30 ,cDefine31 ,cDefine32 ,cDefine33 ,cDefine34 ,
                                      cDefine35 ,cDefine36 ,cDefine37 ,iMPoIds ,bRelated ,bLPUseFree ,iorderdetailid,
                                      iRSRowNO ,iOriTrackID ,bCosting ,cmocode ,imoseq ,iExpiratDateCalcu ,iinvexchrate,cAssUnit,
                                      iorderdid ,iordertype,iordercode,iorderseq,isodid,isotype,csocode,isoseq,irowno ,iposflag ,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                            SELECT @AutoID,@ID,@cInvCode,@iQuantity,@cBatch,0,@iNum,a.Remark,
                            		a.Define22,a.Define23,a.Define24,a.Define25,a.Define26,a.Define27,
                            		@cItemCode,null,c.Qty,c.Define28,
                            		c.Define29,c.Define30,c.Define31,c.Define32,c.Define33,c.Define34,
                            		c.Define35,c.Define36,c.Define37,a.AllocateId,1,0,c.MoDId,
                            		0,0,1,b.MoCode,c.SortSeq,0,e.iChangRate,d.cCAComUnitCode,
                            		0,c.OrderType,c.OrderCode,c.OrderSeq,c.SoDId,c.SoType,c.SoCode,c.SoSeq,@irowno,0,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
                              FROM dbo.mom_moallocate a

  left join dbo.Inventory  d ON d.cInvCode = a.InvCode
                            LEFT JOIN dbo.ComputationUnit e ON d.cCAComUnitCode = e.cComunitCode

							INNER join dbo.mom_orderdetail c on a.MoDId=c.MoDId
							 INNER JOIN dbo.mom_order b ON c.MoId=b.MoId
							WHERE a.AllocateId=@AllocateId and a.SortSeq=@SortSeq   ";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@AllocateId", (object)MDetail.MODetailID ?? ""));
                                cmd.Parameters.Add(new SqlParameter("@SortSeq", (object)MDetail.Sequence ?? ""));
                                // Each detail gets its own AutoID: iChildId counts down by one per
                                // detail. A starting value of 500 with three details gives 500,
                                // 499 and 498.
                                cmd.Parameters.Add(new SqlParameter("@AutoID", iChildId));
                                cmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                                cmd.Parameters.Add(new SqlParameter("@cInvCode", MDetail.InvCode));
                                cmd.Parameters.Add(new SqlParameter("@iQuantity", MDetail.Quantity));
                                // A zero Amount stores NULL in iNum. Any other value is sent as
                                // text rounded to two decimals, so 3.456 becomes "3.46".
                                if (MDetail.Amount == 0m)
                                {
                                    cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@iNum", MDetail.Amount.ToString("0.00")));
                                }
                                cmd.Parameters.Add(new SqlParameter("@cBatch", MDetail.BatchCode));
                                cmd.Parameters.Add(new SqlParameter("@cItemCode", MDetail.ProjectCode));
                                cmd.Parameters.Add(new SqlParameter("@irowno", irows));
                                // Each free item follows the same rule: an empty string is stored
                                // as NULL and any other value is stored as given.
                                if (MDetail.cFree1 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree1", MDetail.cFree1));
                                }
                                if (MDetail.cFree2 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree2", MDetail.cFree2));
                                }
                                if (MDetail.cFree3 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree3", MDetail.cFree3));
                                }
                                if (MDetail.cFree4 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree4", MDetail.cFree4));
                                }
                                if (MDetail.cFree5 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree5", MDetail.cFree5));
                                }
                                if (MDetail.cFree6 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree6", MDetail.cFree6));
                                }
                                if (MDetail.cFree7 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree7", MDetail.cFree7));
                                }
                                if (MDetail.cFree8 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree8", MDetail.cFree8));
                                }
                                if (MDetail.cFree9 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree9", MDetail.cFree9));
                                }
                                if (MDetail.cFree10 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree10", MDetail.cFree10));
                                }
                                cmd.CommandText = sql;
                                try
                                {
                                    // Zero affected rows means the AllocateId and SortSeq pair
                                    // matched no allocation joined to an order line and order.
                                    if (cmd.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("生成材料出库单表头失败，受影响行数<=0；");
                                        throw new Exception("生成材料出库单表头失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    //日志
                                    log.Error("生成材料出库单表头失败！SQL：\r\n" + sql, ex);
                                    // The exception wraps the SQL text and the original error; the
                                    // outer catch later keeps only its message.
                                    throw new Exception("生成材料出库单表头失败！SQL：\r\n" + sql, ex);
                                }
                                // The set checks run after the detail insert, so a failure here
                                // also rolls back that insert. They see the allocation's IssQty
                                // before this detail's quantity is added below.
                                if (Qualified == 1 && MManufacturing.CompleteVerification)
                                {
                                    // The iMOProInCtrlBySet setting selects the check. "1" only
                                    // requires a positive issued set count. "2" also compares the
                                    // set count with the detail quantity. Any other value, or a
                                    // missing setting, skips all set checks.
                                    sql = $@" select cValue from AccInformation where cName=N'iMOProInCtrlBySet' ";
                                    dt = DBHelper.SQlReturnData(sql, cmd);
                                    if (dt != null && dt.Rows.Count > 0)
                                    {
                                        if (dt.Rows[0]["cValue"].ToString() == "1")
                                        {
                                            // For each non-WIPType-1, non-byproduct, non-zero
                                            // allocation on the line, lotqty scales the line
                                            // quantity by the issued fraction IssQty/Qty. A fully
                                            // issued allocation gives the full line quantity.
                                            // min_lotqty is the smallest lotqty, rounded up to
                                            // QTNUM decimals. STUFF('10',2,2,REPLICATE('0',QTNUM))
                                            // builds 10^QTNUM, for example '100' for QTNUM 2. So
                                            // line Qty 100 with allocation 50 of which 12.3456
                                            // issued gives 24.6912 and rounds up to 24.70.
                                            sql = @"select MoCode,SortSeq,ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + @")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + @")) as int) min_lotqty from 
(select a.MoCode,b.SortSeq,
(case when c.AllocateId is null then b.Qty else(case when c.qty=c.IssQty then b.qty else b.Qty/c.qty*c.IssQty end)end) lotqty 
                                    from DBO.mom_order a 
                                    left join DBO.mom_orderdetail b on a.moid = b.moid
                                    left join DBO.mom_moallocate c on b.modid = c.modid
                                    left join 
                                    (select d.AllocateId,e.InvCode,d.MoallocateSubId from 
                                    DBO.mom_moallocatesub d 
                                    left join DBO.bas_part e ON d.partid = e.PartId ) aa on   c.MoallocateSubId=aa.MoallocateSubId
                                    left join DBO.Inventory_Sub f on c.InvCode=f.cInvSubCode
                                    where a.MoCode=@MoCode and b.SortSeq=@SortSeq
                                    and c.WIPType<>1 and c.Qty<>0 and c.ByproductFlag<>1
                                    ) tt
                                    group by MoCode,SortSeq";
                                            cmd.Parameters.Clear();
                                            cmd.Parameters.Add(new SqlParameter("@MoCode", modcode));
                                            cmd.Parameters.Add(new SqlParameter("@SortSeq", seq));
                                            dt = DBHelper.SQlReturnData(sql, cmd);
                                            // No row means the line has no allocation that passes
                                            // the filters.
                                            if (dt == null || dt.Rows.Count == 0)
                                            {
                                                throw new Exception("该物料：" + MDetail.InvCode + "在订单内未领料！");
                                            }
                                            // Under setting "1" only a zero or negative set count
                                            // is rejected; the detail quantity is not compared.
                                            if (Convert.ToDecimal(dt.Rows[0]["min_lotqty"]) <= 0m)
                                            {
                                                throw new Exception("该物料：" + MDetail.InvCode + "在订单内未领料<=0！");
                                            }
                                        }
                                        else if (dt.Rows[0]["cValue"].ToString() == "2")
                                        {
                                            // bControlKeyMaterial equal to the text "true" limits
                                            // the set count to key-part materials. Any other value
                                            // counts all qualifying materials.
                                            sql = "select cValue from AccInformation where cName=N'bControlKeyMaterial'";
                                            dt = DBHelper.SQlReturnData(sql, cmd);
                                            if (dt != null && dt.Rows.Count > 0)
                                            {
                                                if (dt.Rows[0]["cValue"].ToString() == "true")
                                                {
                                                    // Same set computation as above, plus f.bInvKeyPart
                                                    // = 1, so only materials flagged as key parts in
                                                    // Inventory_Sub are counted.
                                                    sql = @"select MoCode,SortSeq,ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + @")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + @")) as int) min_lotqty from 
(select a.MoCode,b.SortSeq,
(case when c.AllocateId is null then b.Qty else(case when c.qty=c.IssQty then b.qty else b.Qty/c.qty*c.IssQty end)end) lotqty 
                                    from DBO.mom_order a 
                                    left join DBO.mom_orderdetail b on a.moid = b.moid
                                    left join DBO.mom_moallocate c on b.modid = c.modid
                                    left join 
                                    (select d.AllocateId,e.InvCode,d.MoallocateSubId from 
                                    DBO.mom_moallocatesub d 
                                    left join DBO.bas_part e ON d.partid = e.PartId ) aa on   c.MoallocateSubId=aa.MoallocateSubId
                                    left join DBO.Inventory_Sub f on c.InvCode=f.cInvSubCode
                                    where a.MoCode=@MoCode and b.SortSeq=@SortSeq
                                    and c.WIPType<>1 and c.Qty<>0 and c.ByproductFlag<>1 and f.bInvKeyPart=1
                                    ) tt
                                    group by MoCode,SortSeq";
                                                    cmd.Parameters.Clear();
                                                    cmd.Parameters.Add(new SqlParameter("@MoCode", modcode));
                                                    cmd.Parameters.Add(new SqlParameter("@SortSeq", seq));
                                                    dt = DBHelper.SQlReturnData(sql, cmd);
                                                    if (dt == null || dt.Rows.Count == 0)
                                                    {
                                                        throw new Exception("该物料：" + MDetail.InvCode + "在订单内未有可用领料！");
                                                    }
                                                    if (Convert.ToDecimal(dt.Rows[0]["min_lotqty"]) <= 0m)
                                                    {
                                                        throw new Exception("该物料：" + MDetail.InvCode + "在订单内未领料！");
                                                    }
                                                    // The received quantity may equal the set count but
                                                    // not exceed it. For example, min_lotqty 24.70
                                                    // allows 24.70 and rejects 25.
                                                    if (Convert.ToDecimal(dt.Rows[0]["min_lotqty"]) - MDetail.Quantity < 0m)
                                                    {
                                                        throw new Exception("该物料：" + MDetail.InvCode + "入库数量大于关键物料领料套数！");
                                                    }
                                                }
                                                else
                                                {
                                                    // Same query as the setting "1" branch; here the
                                                    // result is also compared with the detail quantity.
                                                    sql = @"select MoCode,SortSeq,ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + @")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + @")) as int) min_lotqty from 
(select a.MoCode,b.SortSeq,
(case when c.AllocateId is null then b.Qty else(case when c.qty=c.IssQty then b.qty else b.Qty/c.qty*c.IssQty end)end) lotqty 
                                    from DBO.mom_order a 
                                    left join DBO.mom_orderdetail b on a.moid = b.moid
                                    left join DBO.mom_moallocate c on b.modid = c.modid
                                    left join 
                                    (select d.AllocateId,e.InvCode,d.MoallocateSubId from 
                                    DBO.mom_moallocatesub d 
                                    left join DBO.bas_part e ON d.partid = e.PartId ) aa on   c.MoallocateSubId=aa.MoallocateSubId
                                    left join DBO.Inventory_Sub f on c.InvCode=f.cInvSubCode
                                    where a.MoCode=@MoCode and b.SortSeq=@SortSeq
                                    and c.WIPType<>1 and c.Qty<>0 and c.ByproductFlag<>1
                                    ) tt
                                    group by MoCode,SortSeq";
                                                    cmd.Parameters.Clear();
                                                    cmd.Parameters.Add(new SqlParameter("@MoCode", modcode));
                                                    cmd.Parameters.Add(new SqlParameter("@SortSeq", seq));
                                                    dt = DBHelper.SQlReturnData(sql, cmd);
                                                    if (dt == null || dt.Rows.Count == 0)
                                                    {
                                                        throw new Exception("该物料：" + MDetail.InvCode + "在订单内未有可用领料！");
                                                    }
                                                    if (Convert.ToDecimal(dt.Rows[0]["min_lotqty"]) <= 0m)
                                                    {
                                                        throw new Exception("该物料：" + MDetail.InvCode + "在订单内未领料！");
                                                    }
                                                    // Same quantity rule as the key-part branch, applied
                                                    // to all qualifying materials.
                                                    if (Convert.ToDecimal(dt.Rows[0]["min_lotqty"]) - MDetail.Quantity < 0m)
                                                    {
                                                        throw new Exception("该物料：" + MDetail.InvCode + "入库数量大于领料套数！");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // The detail quantity is written into the SQL text and added to
                                // the allocation's IssQty, with NULL treated as 0. For example,
                                // NULL plus 5 gives 5. Running after the set checks means each
                                // later detail of the same line sees this increase.
                                sql = $@"
                        UPDATE a SET a.IssQty=ISNULL(a.IssQty,0)+{MDetail.Quantity.ToString()} from dbo.mom_moallocate a 
                        inner join dbo.mom_orderdetail b on  a.MoDId=b.MoDId
                        where a.AllocateId=@AllocateId and a.SortSeq=@SortSeq
                        ";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@AllocateId", (object)MDetail.MODetailID ?? ""));
                                cmd.Parameters.Add(new SqlParameter("@SortSeq", (object)MDetail.Sequence ?? ""));
                                DBHelper.CmdExecuteNonQuery(sql, cmd, "回写生产订单入库数量失败！");
                                // With fjl equal to "1", a rounding remainder of the auxiliary
                                // quantity is added to the new row once the allocation is fully
                                // issued.
                                if (fjl == "1")
                                {
                                    //新增辅计量余数回写代码（如果已全部入库，但是辅计量存在余数则回写到当前行的辅计量数量上）
                                    sql = $@"select isnull(IssQty,0)fOutQuantity,isnull(Qty,0)iQuantity,ISNULL(AuxQty, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(AuxQty, 0)-ISNULL(NiNum, 0) SiNum from mom_moallocate a
                        LEFT JOIN (select sum(iNum) NiNum,iorderdid from rdrecords10 GROUP BY iorderdid) b on a.AllocateId=b.iorderdid
                        where  a.AllocateId=@AllocateId";
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@AllocateId", (object)MDetail.MODetailID ?? ""));
                                    DataTable dt2 = DBHelper.SQlReturnData(sql, cmd);
                                    if (dt2 != null && dt2.Rows.Count > 0)
                                    {
                                        foreach (DataRow dr in dt2.Rows)
                                        {
                                            // Three conditions must hold: IssQty equals Qty,
                                            // AuxQty is non-zero, and the remainder is non-zero.
                                            // For example, AuxQty 10 with 9.7 already recorded
                                            // gives SiNum 0.3.
                                            if (Convert.ToDecimal(dr["fOutQuantity"].ToString()) == Convert.ToDecimal(dr["iQuantity"].ToString()) && Convert.ToDecimal(dr["iNum"].ToString()) != decimal.Zero && Convert.ToDecimal(dr["SiNum"].ToString()) != decimal.Zero)
                                            {
                                                // Only the row just inserted is adjusted, identified
                                                // by the current iChildId before it is decremented.
                                                sql = "Update rdrecords10 set iNum=isnull(iNum,0)+(" + dr["SiNum"].ToString() + ") where autoid='" + iChildId.ToString() + "' ";
                                                // Amount is kept in step with the row, so the stock
                                                // update below uses the adjusted value. Continuing
                                                // the example, 2.00 becomes 2.30.
                                                MDetail.Amount = Convert.ToDecimal(MDetail.Amount.ToString("0.00")) + Convert.ToDecimal(dr["SiNum"].ToString());
                                                DBHelper.CmdExecuteNonQuery(sql, cmd, "辅计量余数处理失败！");
                                            }
                                        }
                                    }
                                }
                                // Stock is only touched when the bill asks for it. The VouchKey is
                                // reset to this receipt type every time because the same instance
                                // is shared.
                                if (MManufacturing.UpdateStock)
                                {
                                    vk.cBustypeUN = "成品入库";
                                    vk.cVouchTypeUN = "10";
                                    vk.TableName = "IA_ST_UnAccountVouch10";
                                    // The amount is passed only when iscurrinum equals "1",
                                    // otherwise 0. The header and row IDs link the stock entry to
                                    // the rows just written.
                                    DBHelper.UpdateCurrentStockCCGC(cmd, MDetail.InvCode, MManufacturing.WHCode, MDetail.BatchCode, MDetail.Quantity, (iscurrinum == "1") ? MDetail.Amount : 0m, MDetail.cFree1, MDetail.cFree2, MDetail.cFree3, MDetail.cFree4, MDetail.cFree5, MDetail.cFree6, MDetail.cFree7, MDetail.cFree8, MDetail.cFree9, MDetail.cFree10, "", vk, "", "", "", "", 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, iFatherId, iChildId);
                                }
                                // With isclose equal to "1", the order line is closed once nothing
                                // on it is outstanding.
                                if (isclose == "1")
                                {
                                    // Returns a row for each allocation of the same line whose
                                    // IssQty is below Qty, and one for the line if QualifiedInQty
                                    // is below Qty. A NULL quantity makes the difference NULL, so
                                    // such rows do not block closing.
                                    sql = "select Qty from mom_moallocate WHERE MoDId=(select MoDId from dbo.mom_moallocate where AllocateId=@AllocateId) and IssQty-qty<0 \r\n                                union all\r\n                                select Qty from mom_orderdetail where MoDId=(select MoDId from dbo.mom_moallocate where AllocateId=@AllocateId) and QualifiedInQty-Qty<0\r\n                        ";
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@AllocateId", (object)MDetail.MODetailID ?? ""));
                                    // The bill's User, not Person.UserName, is recorded as
                                    // CloseUser.
                                    cmd.Parameters.Add(new SqlParameter("@CloseUser", (object)MManufacturing.User ?? ""));
                                    cmd.Parameters.Add(new SqlParameter("@MODId", (object)MDetail.MODetailID ?? ""));
                                    if (DBHelper.SQlReturnData(sql, cmd).Rows.Count == 0)
                                    {
                                        // The close date follows the same TimeREP rules as the
                                        // header date. The date-only fields take the first part of
                                        // the datetime text through CONVERT style 23.
                                        if (IsTimeREP == "1")
                                        {
                                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                            {
                                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                                {
                                                    // Past TimeREP in the current month closes the line
                                                    // on the 1st of the next month, keeping TimeREP's
                                                    // time of day. The value is written as
                                                    // DateTime.ToString() text in the current culture.
                                                    sql = " update mom_orderdetail set CloseTime = '" + Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1).ToString() + "',CloseDate= CONVERT(NVARCHAR(15),'" + Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1).ToString() + "',23), CloseUser =@CloseUser,Status=4,OrgClsDate=CONVERT(NVARCHAR(15),'" + Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1).ToString() + "',23),OrgClsTime='" + Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1).ToString() + "' where MODId=@MODId";
                                                    DBHelper.CmdExecuteNonQuery(sql, cmd, "生产订单行关闭失败！");
                                                }
                                                else
                                                {
                                                    // TimeREP still ahead in the current month closes
                                                    // with the database server's GETDATE().
                                                    sql = " update mom_orderdetail set CloseTime = GETDATE(),CloseDate= CONVERT(NVARCHAR(15),GETDATE(),23), CloseUser =@CloseUser,Status=4,OrgClsDate=CONVERT(NVARCHAR(15),GETDATE(),23),OrgClsTime=GETDATE() where MODId=@MODId";
                                                    DBHelper.CmdExecuteNonQuery(sql, cmd, "生产订单行关闭失败！");
                                                }
                                            }
                                            else
                                            {
                                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                                {
                                                    // TimeREP already past in another month also closes
                                                    // with the server time.
                                                    sql = " update mom_orderdetail set CloseTime = GETDATE(),CloseDate= CONVERT(NVARCHAR(15),GETDATE(),23), CloseUser =@CloseUser,Status=4,OrgClsDate=CONVERT(NVARCHAR(15),GETDATE(),23),OrgClsTime=GETDATE() where MODId=@MODId";
                                                    DBHelper.CmdExecuteNonQuery(sql, cmd, "生产订单行关闭失败！");
                                                }
                                                else
                                                {
                                                    // TimeREP in a later month is written as yyyy-MM-dd
                                                    // HH:mm:ss text.
                                                    sql = " update mom_orderdetail set CloseTime ='" + Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss") + "',CloseDate= CONVERT(NVARCHAR(15),'" + Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss") + "',23), CloseUser =@CloseUser,Status=4,OrgClsDate=CONVERT(NVARCHAR(15),'" + Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss") + "',23),OrgClsTime='" + Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss") + "' where MODId=@MODId";
                                                    DBHelper.CmdExecuteNonQuery(sql, cmd, "生产订单行关闭失败！");
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Without IsTimeREP, the line closes with the database
                                            // server time.
                                            sql = " update mom_orderdetail set CloseTime = GETDATE(),CloseDate= CONVERT(NVARCHAR(15),GETDATE(),23), CloseUser =@CloseUser,Status=4,OrgClsDate=CONVERT(NVARCHAR(15),GETDATE(),23),OrgClsTime=GETDATE() where MODId=@MODId";
                                            DBHelper.CmdExecuteNonQuery(sql, cmd, "生产订单行关闭失败！");
                                        }
                                    }
                                }
                                // Every detail of a bill shares iFatherId, so this always holds
                                // the single current header ID. A bill without details leaves it
                                // empty.
                                strID = "'" + iFatherId.ToString() + "',";
                                iChildId--;
                            }
                            // Two result sets: headers with department and warehouse names, and
                            // details with every free item defaulted to ''. Both are limited to
                            // rows with a non-NULL cHandler. They run inside the open transaction,
                            // so the uncommitted rows written above are visible. IDs links each
                            // detail to its header.
                            sql = @" select DISTINCT a.ID as ID,a.ID as IDs,a.cCode as MRCVCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,d.cWhName WHName
                            ,a.cMPoCode as MOCode ,a.cMaker as CreateUser ,a.dnmaketime as CreateDateTime
                            ,a.cHandler as Checker ,a.dnverifytime as CheckDateTime 
                              FROM rdrecord10 a 
                             LEFT JOIN Department c ON a.cDepCode=c.cDepCode
                             LEFT JOIN Warehouse d ON a.cWhCode=d.cWhCode  WHERE A.cHandler IS NOT NULL AND A.ID in({0})

                          SELECT DISTINCT a.ID AS IDs, b.AutoID AS DetailID,b.irowno AS Sequence  ,b.cInvCode AS InvCode ,
                            b.iQuantity AS Quantity ,b.iNum AS Amount,b.iMPoIds AS MODetailID ,
ISNULL(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,
ISNULL(b.cFree1,'') AS cFree1,
ISNULL(b.cFree2,'') AS cFree2,
ISNULL(b.cFree3,'') AS cFree3,
ISNULL(b.cFree4,'') AS cFree4,
ISNULL(b.cFree5,'') AS cFree5,
ISNULL(b.cFree6,'') AS cFree6,
ISNULL(b.cFree7,'') AS cFree7,
ISNULL(b.cFree8,'') AS cFree8,
ISNULL(b.cFree9,'') AS cFree9,
ISNULL(b.cFree10,'') AS cFree10
                            FROM rdrecord10 a 
                             LEFT JOIN rdrecords10 b ON a.ID=b.ID
                             LEFT JOIN Department c ON a.cDepCode=c.cDepCode

                             LEFT JOIN Warehouse d ON a.cWhCode=d.cWhCode  WHERE A.cHandler IS NOT NULL AND A.ID in({0}) ";
                            // The trailing comma is removed, so "'123'," becomes "'123'" inside IN
                            // (...).
                            sql = string.Format(sql, strID.TrimEnd(','));
                            if (ds1 != null)
                            {
                                // Results of later bills, including bills from later work points,
                                // are merged into the first DataSet.
                                ds1.Merge(DBHelper.SQlReturnDataSet(sql, cmd));
                            }
                            else
                            {
                                ds1 = DBHelper.SQlReturnDataSet(sql, cmd);
                            }
                            // Leaves the shared command as plain text with no parameters before
                            // the next bill.
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();

                        }
                    }
                    // Committed once per work point, only after all of its bills succeed.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back every header, detail, IssQty, stock and closing change for this
                    // work point. Earlier work points are already committed and are not affected.
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    // Only the message is rethrown, so the caller gets neither the inner exception
                    // nor the original type; the remaining work points are not processed.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Runs for every work point, whether it succeeded or failed, before the next
                    // connection is created.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }
            //给出成品入库单表头和明细
            return JSON.DataSetToJson(ds1, "details", "IDs");
        }
    }
}
