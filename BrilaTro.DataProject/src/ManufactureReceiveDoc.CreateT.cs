/*
 * Turns a list of finished-goods return bills into ERP documents. For each work point it opens one
 * connection and transaction, then for each bill inserts a negative finished-goods receipt header
 * (rdrecord10) with its rows (rdrecords10), and one backflush issue header (rdrecord11) for each
 * distinct warehouse among the backflush rows, with negative issue rows (rdrecords11). Along the
 * way it writes back QualifiedInQty on work-order lines and IssQty on allocations, can adjust
 * stock on hand, and can top up secondary quantities. One SqlCommand carries the transaction
 * through every statement and through QueryDetailTable and ExecuteDetailUpdate, so parameters are
 * cleared before each use. The documents created for each bill are queried back, merged into one
 * DataSet and serialized to JSON once at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrilaTro.Entity;
using System.Data.SqlClient;
using System.Data;
using BrilaTro.Common;
using Newtonsoft.Json;
using System.Security.Permissions;

namespace BrilaTro.DataProject
{
    public partial class ManufactureReceiveDoc
    {
        /// <summary>
        /// 保存产成品（退库）入库单时，建立U8：产成品入库单、材料出库单
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string CreateManufactureReceiveDocT(List<LANTAVIAManufactureReceiveDoc> Bills)
        {
            // Assigned only after every work point has committed. An exception in any work point
            // leaves the method before it is set.
            string returnValue = "";
            // Stays null until the first bill's result query runs. Later results are merged into
            // it, so every bill of every work point ends up in one DataSet.
            DataSet UFDataset = null;
            // Comma-terminated lists of quoted header IDs, for example "'1001',". They are reset
            // for each bill and later fill the IN lists of the result query: details for the
            // receipt header, detailss for the issue headers.
            string details = "";
            string detailss = "";
            // count is reused as the size of each ID reservation. countt is the total number of
            // backflush rows over all bills and is fixed before any database work.
            int count = 0;
            int countt = 0;
            // Declared outside every loop, so the header ID and row number of the last matching
            // warehouse carry over to later rows and later bills.
            int wharehouc = 0;
            int autocode = 0;
            string itemcode = string.Empty;
            // Work-order code and line sequence of the current receipt row. They are read from the
            // line lookup and feed the allocation count query.
            string scode = "";
            string scodeitem = "";
            // One instance is shared by every stock update. Its three fields are overwritten
            // before each call, because receipt rows and issue rows need different values.
            VouchKey vouchKey = new VouchKey();
            // These are placeholders. Each work point replaces conn and cmd, and Transactioin
            // stays unassigned until BeginTransaction runs.
            SqlConnection conn = new SqlConnection();
            SqlTransaction Transactioin;
            SqlCommand cmd = new SqlCommand();
            // An empty list is rejected before any connection is opened.
            if (Bills.Count <= 0)
            {
                // Thrown before LogInfo and before any connection is made. A null list would fail
                // earlier, on Bills.Count.
                throw new Exception("传送数据为空！");
            }
            // The whole input goes to LogInfo before any database work, so a later failure still
            // leaves the request behind it.
            LogInfo(Bills);
            // Counts backflush rows over every bill and every receipt row. Example: two bills
            // whose receipt rows carry 2 and 3 backflush rows give countt 5, and that value
            // decides the query and JSON shape for all bills.
            foreach (LANTAVIAManufactureReceiveDoc model in Bills)
            {
                foreach (var bodymodel in model.details)
                {
                    foreach (var bodymodels in bodymodel.detailss)
                    {
                        // Each backflush row adds one, including rows without a PickID that are
                        // later skipped.
                        countt += 1;
                    }
                }
            }
            // One connection and one transaction per work point. A failure rolls back only that
            // work point. Work points already committed in earlier iterations stay committed.
            var workPointList = Bills.Select(t => t.WorkPoint).Distinct().ToList();
            // Distinct keeps first-seen order, so work points are handled, committed or failed in
            // the order they first appear in Bills.
            foreach (string workPoint in workPointList)
            {
                try
                {
                    // Each work point gets its own connection, built from connString and the work
                    // point. A connection that fails to open is caught by the handler below like
                    // any other failure.
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, workPoint));
                    conn.Open();
                    // The transaction is attached to cmd right away. Every helper that receives
                    // cmd therefore runs inside it, and SqlClient rejects commands on this
                    // connection that lack the transaction.
                    Transactioin = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = Transactioin;
                    cmd.Connection = conn;
                    // Bills is scanned in full for each work point and filtered by WorkPoint, so
                    // bills of one work point keep their input order even when interleaved with
                    // others.
                    foreach (LANTAVIAManufactureReceiveDoc model in Bills)
                    {
                        // Reset per bill, so each bill's result query covers only its own
                        // documents.
                        details = "";
                        detailss = "";
                        if (workPoint == model.WorkPoint)
                        {
                            // Only when isArrange is "是": the whole save is refused while U8 is
                            // recomputing stock on hand.
                            if (isArrange == "是" && !DBHelper.IsInventoryConsolidation(cmd, model.WorkPoint))
                            {
                                throw new Exception("U8正在整理现存量，请稍后再试");
                            }
                            LANTAVIAUserInfo userInfo = new LANTAVIAUserInfo();
                            // The looked-up UserName goes into both cHandler and cMaker of every
                            // header. The result queries keep only headers whose cHandler is not
                            // NULL.
                            userInfo = DBHelper.GetPersonInfo(model.User, cmd);//获取制件人和审核人
                            // WorkPoint must contain an underscore. The part after the first
                            // underscore names the ERP account database, and a value without one
                            // throws IndexOutOfRange.
                            string ERPDB = model.WorkPoint.Split('_')[1];
                            //生产入库单

                            //单据代码
                            var TCRN = TCRNALL.Split('~');
                            // TCRNALL must hold at least three '~'-separated parts, or indexing
                            // throws. Part 0 gives RdCode, part 1 the receipt card number, and
                            // part 2 the key for reserving receipt IDs.
                            var TCRNACC = TCRN[0];//生产入库单
                            var TCRNaccii = TCRN[1];//材料出库单
                            var TCRNaccio = TCRN[2];//产成品入库单

                            //单据类型
                            var TCRNType = TCRNA.Split('~');
                            // TCRNA has the same three-part shape. Part 0 gives RdCodeOther, part
                            // 1 the issue card number, and part 2 the key for reserving issue IDs.
                            var TCRNAllDocP = TCRNType[0];//生产入库单
                            var TCRNAllDocI = TCRNType[1];//材料出库单
                            var TCRNAllDocO = TCRNType[2];//产成品入库单

                            // cardnumberi drives the receipt template (cDefault) and receipt code
                            // (working). cardnumberO drives the issue template (VT_IDOther) and
                            // each issue code (workings).
                            var cardnumberi = DBHelper.GetCardNumber(TCRNaccii, cmd);
                            var cardnumberO = DBHelper.GetCardNumber(TCRNAllDocI, cmd);
                            count = model.details.Count();
                            // The reserved block size is the number of receipt rows (count), so
                            // every row of model.details gets its own AutoID from this block.
                            Dictionary<string, int> autoincOther = DBHelper.GetAllCode(ERPDB, TCRNaccio, count.ToString(), model.WorkPoint, cmd);
                            // iFatherIdOther is the single receipt header ID shared by every row
                            // of this bill. iChildIdOther is the first row AutoID and is
                            // decremented after each receipt row.
                            int iFatherIdOther = Convert.ToInt32(autoincOther["iFatherId"].ToString());//子表
                            int iChildIdOther = Convert.ToInt32(autoincOther["iChildId"].ToString());//子表
                            // Only code generation receives this current time. The dates written
                            // to the documents come from the @GETDATE parameter built below from
                            // TimeREP.
                            DateTime date = DateTime.Now;
                            string cDefault = DBHelper.GetDefaultTemplate(cardnumberi, cmd);
                            string RdCode = DBHelper.GetRDCode(TCRNACC, cmd);//获取生产入库单对应的收发类别编码
                            // working becomes the receipt's cCode and is reused as cBusCode on
                            // every issue header of this bill, tying them together.
                            string working = DBHelper.GetAllRDCode(cardnumberi, date.ToString(), "admin", RdCode, model.WorkPoint, cmd);
                            string RdCodeOther = DBHelper.GetRDCode(TCRNAllDocP, cmd);
                            //U8产成品入库单系统模板
                            string VT_IDOther = DBHelper.GetDefaultTemplate(cardnumberO, cmd);
                            DateTime datetime4 = DateTime.Now;
                            // INSERT ... SELECT copies Define1-16, MoCode and MoId from mom_order.
                            // If no order has MOCode, zero rows are inserted and the check below
                            // throws. dDate and dVeriDate keep only the date part of @GETDATE
                            // through CONVERT style 23, while dnmaketime and dnverifytime keep the
                            // full value.
                            itemcode = "INSERT INTO dbo.rdrecord10\r\n                                    ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cWhCode ,dDate ,\r\n                                      cCode ,cRdCode ,cDepCode ,cHandler ,bTransFlag ,cMaker ,\r\n                                      cDefine1 ,cDefine2 ,cDefine3 ,cDefine4 ,cDefine5 ,cDefine6 ,\r\n                                      cDefine7 ,cDefine8 ,cDefine9 ,cDefine10 ,dVeriDate ,bpufirst ,\r\n                                      biafirst ,VT_ID ,bIsSTQc ,cDefine11 ,cDefine12 ,cDefine13 ,\r\n                                      cDefine14 ,cDefine15 ,cDefine16 ,cMPoCode ,iproorderid ,\r\n                                      bFromPreYear ,bIsComplement ,iDiscountTaxType ,ireturncount ,\r\n                                      iverifystate ,iswfcontrolled ,cModifyPerson ,dnmaketime ,\r\n                                      dnverifytime ,bredvouch ,iPrintCount )\r\n                               SELECT @ID,1,'10','成品入库','生产订单',@cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),\r\n                            \t\t@cCode,@RdCode,@DepCode,@cHandler,0,@cMaker,\r\n                            \t\ta.Define1,a.Define2,a.Define3,a.Define4,a.Define5,a.Define6,\r\n                            \t\ta.Define7,a.Define8,a.Define9,a.Define10,CONVERT(NVARCHAR(10),@GETDATE,23),0,\r\n                            \t\t0,@VT_ID,0,a.Define11,a.Define12,a.Define13,\r\n                            \t\ta.Define14,a.Define15,a.Define16,a.MoCode,a.MoId,\r\n                            \t\t0,0,0,0,\r\n                            \t\t0,0,'',@GETDATE,\r\n                            \t\t@GETDATE,0,0\r\n                                FROM dbo.mom_order a \r\n                                WHERE a.MoCode=@MoCode";
                            // Earlier helper calls on the shared command may leave parameters
                            // behind, so the list is emptied before this statement's parameters
                            // are added.
                            cmd.Parameters.Clear();
                            // A null MOCode becomes "", which matches no order, so the header
                            // insert affects no row and fails.
                            cmd.Parameters.Add(new SqlParameter("@MoCode", model.MOCode ?? ""));
                            cmd.Parameters.Add(new SqlParameter("@ID", iFatherIdOther));
                            // The header warehouse. The receipt stock update below uses the same
                            // model.WHCode, so every row of a bill leaves one warehouse.
                            cmd.Parameters.Add(new SqlParameter("@cWhCode", model.WHCode));
                            cmd.Parameters.Add(new SqlParameter("@cCode", working));
                            cmd.Parameters.Add(new SqlParameter("@cDepCode", model.DepCode));
                            cmd.Parameters.Add(new SqlParameter("@cHandler", userInfo.UserName));
                            cmd.Parameters.Add(new SqlParameter("@cMaker", userInfo.UserName));
                            // The template resolved from cardnumberi becomes VT_ID of the receipt
                            // header.
                            cmd.Parameters.Add(new SqlParameter("@VT_ID", cDefault));
                            cmd.Parameters.Add(new SqlParameter("@DepCode", model.DepCode));
                            cmd.Parameters.Add(new SqlParameter("@RdCode", RdCode));
                            // The business date either follows TimeREP or uses the current time. A
                            // TimeREP earlier in the current month moves the date to the 1st of
                            // the next month, for example 2024-03-10 becomes 2024-04-01. A later
                            // or future date is used as is. An earlier month falls back to
                            // now.
                            if (IsTimeREP == "1")
                            {
                                //当月不填即为当月，否则为所选年月的下月1号
                                if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    {
                                        // This branch passes a DateTime, while the others pass a
                                        // "yyyy-MM-dd HH:mm:ss" string. Both reach CONVERT in the
                                        // SQL as date values.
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
                                        // A TimeREP in a later month is used unchanged, time of
                                        // day included. Example: with now in March, TimeREP
                                        // 2024-05-20 08:00 gives dDate 2024-05-20.
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            cmd.CommandText = itemcode;
                            // The zero-row throw inside the try is caught by the catch below, so
                            // both a zero-row result and a SQL error surface with the SQL text in
                            // the message.
                            try
                            {
                                if (cmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成成品入库单表头失败，受影响行数<=0；");
                                    throw new Exception("生成成品入库单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("生成成品入库单表头失败！SQL：\r\n" + itemcode, ex);
                                throw new Exception("生成成品入库单表头失败！SQL：\r\n" + itemcode, ex);
                            }
                            // Holds one entry per distinct backflush warehouse of this bill. seq
                            // counts rows already placed under that warehouse's header, and ID is
                            // filled in once the header is inserted.
                            List<WH> result = new List<WH>();
                            // countt counts the backflush rows across all bills, not just this
                            // one. When it is zero, no issue headers are made for any work point.
                            if (countt != 0)
                            {
                                // The warehouse list is built from every backflush row, with or
                                // without a PickID. A warehouse whose rows all lack a PickID still
                                // gets a header that receives no rows.
                                foreach (LANTAVIAManufactureReceiveDocs modeldetail in model.details)
                                {
                                    foreach (var modeldetails in modeldetail.detailss)
                                    {
                                        WH wHcode = new WH();
                                        wHcode.WHCODE = modeldetails.WHCode;
                                        wHcode.seq = 0;
                                        // Builds the distinct list of warehouse codes from this
                                        // bill's backflush rows, in first-seen order. Each one
                                        // becomes a separate issue note.
                                        if (result.Count != 0)
                                        {
                                            // Counts existing entries with the same code. Example:
                                            // rows in warehouses A, B, A give result [A, B] with
                                            // seq 0 for both.
                                            int wharehou = 0;
                                            foreach (var library in result)
                                            {
                                                if (library.WHCODE == wHcode.WHCODE)
                                                {
                                                    wharehou += 1;
                                                }
                                            }
                                            if (wharehou == 0)
                                            {
                                                result.Add(wHcode);
                                            }
                                        }
                                        else
                                        {
                                            result.Add(wHcode);
                                        }


                                    }
                                }
                                // Headers are created in result order, so the first-seen warehouse
                                // receives the first reserved ID and code.
                                foreach (var a in result)
                                {
                                    // One issue-note header per distinct warehouse. Each call
                                    // reserves a single ID, and the IDs are stored back into
                                    // result[a].ID for the rows inserted later.
                                    Dictionary<string, int> autoinc = DBHelper.GetAllCode(ERPDB, TCRNAllDocO, "1", model.WorkPoint, cmd);
                                    int iFatherId = Convert.ToInt32(autoinc["iFatherId"].ToString());//子表
                                    int iChildIdOthers = Convert.ToInt32(autoinc["iChildId"].ToString());//子表
                                    DateTime date1 = DateTime.Now;
                                    // Each warehouse header gets its own code, so a bill with
                                    // backflush rows in two warehouses produces two issue notes
                                    // with different cCode values.
                                    string workings = DBHelper.GetAllRDCode(cardnumberO, date1.ToString(), "admin", RdCodeOther, model.WorkPoint, cmd);
                                    // TOP 1 yields exactly one header row even when the order has
                                    // many lines. The department comes from that first line's
                                    // MDeptCode. If MOCode matches no order, the WHERE removes
                                    // every row and the insert fails.
                                    itemcode = "INSERT INTO dbo.rdrecord11\r\n                            ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cWhCode ,dDate ,cBusCode,\r\n                            cCode ,cRdCode ,cDepCode,cHandler ,bTransFlag ,cMaker ,\r\n                            dVeriDate ,bpufirst ,biafirst ,VT_ID ,bIsSTQc \r\n                            ,cPsPcode ,cMPoCode ,iproorderid ,bFromPreYear ,\r\n                            bIsLsQuery ,bIsComplement ,iDiscountTaxType ,ireturncount ,iverifystate ,\r\n                            iswfcontrolled ,dnmaketime ,dnverifytime ,bredvouch ,iPrintCount,\r\n                            iMQuantity)\r\n\r\n                            SELECT TOP 1 @ID,0,'11','生产倒冲','产成品入库单',@cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cBusCode,\r\n                            @cCode,@cRdCode,a.MDeptCode,@cHandler,0,@cMaker,\r\n                            CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@VT_ID,0,\r\n                            null,b.MoCode,a.MoId,0,\r\n                            0,0,0,0,0,\r\n                            0,@GETDATE,@GETDATE,1,1,\r\n                            null\r\n                            FROM dbo.mom_orderdetail a\r\n                            left JOIN dbo.mom_order b ON a.MoId=b.MoId \r\n                            left join mom_morder c on a.modid=c.modid\r\n                            WHERE b.MoCode=@MoCode";
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(new SqlParameter("@MoCode", model.MOCode ?? ""));
                                    cmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                                    // cBusCode links the issue note to the receipt code generated
                                    // above in working.
                                    cmd.Parameters.Add(new SqlParameter("@cBusCode", working));
                                    // The header takes the warehouse of this result entry. Issue
                                    // rows are matched to it by WHCode equality further down.
                                    cmd.Parameters.Add(new SqlParameter("@cWhCode", a.WHCODE));
                                    cmd.Parameters.Add(new SqlParameter("@cCode", workings));
                                    cmd.Parameters.Add(new SqlParameter("@cHandler", userInfo.UserName));
                                    cmd.Parameters.Add(new SqlParameter("@cMaker", userInfo.UserName));
                                    cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_IDOther));
                                    cmd.Parameters.Add(new SqlParameter("@cRdCode", RdCodeOther));
                                    if (IsTimeREP == "1")
                                    {
                                        //当月不填即为当月，否则为所选年月的下月1号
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
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    cmd.CommandText = itemcode;
                                    try
                                    {
                                        if (cmd.ExecuteNonQuery() <= 0)
                                        {
                                            log.Error("生成成品入库单表头失败，受影响行数<=0；");
                                            throw new Exception("生成成品入库单表头失败，受影响行数<=0；");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Error("生成成品入库单表头失败！SQL：\r\n" + itemcode, ex);
                                        throw new Exception("生成成品入库单表头失败！SQL：\r\n" + itemcode, ex);
                                    }
                                    // The header ID is stored only after a successful insert. The
                                    // issue row loop reads it from here as the @ID of each row
                                    // under this warehouse.
                                    a.ID = iFatherId;
                                }
                            }

                            // n numbers the receipt rows 1, 2, 3 ... within this bill and is
                            // written to irowno.
                            int n = 0;
                            foreach (LANTAVIAManufactureReceiveDocs bodys in model.details)//提取详细信息-主表
                            {
                                //账套操作流水
                                DBHelper.ISCFREE(bodys.cFree1, bodys.cFree2, bodys.cFree3, bodys.cFree4, bodys.cFree5, bodys.cFree6, bodys.cFree7, bodys.cFree8, bodys.cFree9, bodys.cFree10, cmd);
                                // The batch code must match the inventory's batch setting. A
                                // batch-managed item needs a non-empty BatchCode, and an item
                                // without batch control must have an empty one. A null BatchCode
                                // passes both checks.
                                if (DBHelper.bInvBatch(bodys.InvCode, cmd))
                                {
                                    // Only an exact empty string fails here. A null BatchCode
                                    // passes and is later sent as the @cBatch value.
                                    if (bodys.BatchCode == "")
                                    {
                                        log.Error("该物料：" + bodys.InvCode + "已启用批次，请重新填写！");
                                        throw new Exception("该物料：" + bodys.InvCode + "已启用批次，请重新填写！");
                                    }
                                }
                                else
                                {
                                    if (bodys.BatchCode != "")
                                    {
                                        log.Error("该物料：" + bodys.InvCode + "未启用批次，请重新填写！");
                                        throw new Exception("该物料：" + bodys.InvCode + "未启用批次，请重新填写！");
                                    }
                                }
                                n += 1;
                                // Reads the work-order line this receipt row returns against.
                                // MoCode and SortSeq are only used to build messages and the
                                // allocation count query.
                                itemcode = @"SELECT ISNULL(a.CloseUser,'') as CloseUser,b.MoCode,a.SortSeq,InvCode  FROM dbo.mom_orderdetail a INNER JOIN
                                dbo.mom_order b ON b.MoId = a.MoId WHERE a.MoDId = @MODetailID";
                                // A null MODetailID is sent as "", which matches no line, so the
                                // checks below are skipped and the row insert then fails for lack
                                // of a source line.
                                DataTable data = QueryDetailTable(cmd, itemcode, new SqlParameter("@MODetailID", bodys.MODetailID ?? ""));
                                if (data != null && data.Rows.Count > 0)
                                {
                                    scode = data.Rows[0]["MoCode"].ToString();
                                    scodeitem = data.Rows[0]["SortSeq"].ToString();
                                    // A closed work-order line (non-empty CloseUser) cannot take a
                                    // return, and the incoming item must equal the line's item. If
                                    // the line is not found, both checks are skipped.
                                    if (!string.IsNullOrEmpty(data.Rows[0]["CloseUser"].ToString()))
                                    {
                                        throw new Exception("工单号：" + data.Rows[0]["MoCode"].ToString() + "，行号：" + data.Rows[0]["SortSeq"].ToString() + "，已关闭，无法退库！");
                                    }
                                    if (data.Rows[0]["InvCode"].ToString() != bodys.InvCode)
                                    {
                                        throw new Exception("工单号：" + data.Rows[0]["MoCode"].ToString() + "，行号：" + data.Rows[0]["SortSeq"].ToString() + "，传入料品与源头料品不符合，无法入库！");
                                    }
                                    // 工单投料无需完成数量的验证
                                    itemcode = @"  select
                            count(c.AllocateID) num,d.number
                            from DBO.mom_order a 
                            left join DBO.mom_orderdetail b on a.moid = b.moid
                            left join DBO.mom_moallocate c on b.modid = c.modid
                            left join(select modid,COUNT(AllocateID) number from  DBO.mom_moallocate where WIPType=1 GROUP BY modid
                            ) d on b.modid = d.modid
                            where a.MoCode=@MoCode and b.SortSeq=@SortSeq
                            GROUP BY d.number ";
                                    // The query is keyed by the MoCode and SortSeq just read, not
                                    // by MODetailID.
                                    data = QueryDetailTable(cmd, itemcode, new SqlParameter("@MoCode", scode), new SqlParameter("@SortSeq", scodeitem));
                                }
                                itemcode = "select MoClass from dbo.mom_orderdetail where MoDId=@MODetailID";
                                data = QueryDetailTable(cmd, itemcode, new SqlParameter("@MODetailID", bodys.MODetailID ?? ""));
                                // INSERT ... SELECT copies remarks, Define22-37 and order links
                                // from the work-order line. The INNER JOIN to mom_order means an
                                // unmatched MODetailID inserts nothing and throws. iMPoIds stores
                                // MoDId, and both the remainder query and the result query use it
                                // to find rows of this line.
                                itemcode = "INSERT INTO dbo.rdrecords10\r\n                                    ( AutoID ,ID ,cInvCode ,iQuantity ,cBatch ,iFlag ,iNum,cbMemo,\r\n                                      cDefine22 ,cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,\r\n                                      cItemCode ,cName ,iNQuantity ,cDefine28 ,\r\n                                      cDefine29 ,cDefine30 ,cDefine31 ,cDefine32 ,cDefine33 ,cDefine34 ,\r\n                                      cDefine35 ,cDefine36 ,cDefine37 ,iMPoIds ,bRelated ,bLPUseFree ,\r\n                                      iRSRowNO ,iOriTrackID ,bCosting ,cmocode ,imoseq ,iExpiratDateCalcu ,iinvexchrate,cAssUnit,\r\n                                      iorderdid ,iordertype,iordercode,iorderseq,isodid,isotype,csocode,isoseq,irowno ,iposflag ,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)\r\n                            SELECT @AutoID,@ID,@cInvCode,@iQuantity,@cBatch,0,@iNum,a.Remark,\r\n                            \t\ta.Define22,a.Define23,a.Define24,a.Define25,a.Define26,a.Define27,\r\n                            \t\t@cItemCode,null,a.Qty,a.Define28,\r\n                            \t\ta.Define29,a.Define30,a.Define31,a.Define32,a.Define33,a.Define34,\r\n                            \t\ta.Define35,a.Define36,a.Define37,a.MoDId,0,0,\r\n                            \t\t0,0,1,b.MoCode,a.SortSeq,0,d.iChangRate,c.cCAComUnitCode,\r\n                            \t\ta.OrderDid,a.OrderType,a.OrderCode,a.OrderSeq,a.SoDId,a.SoType,a.SoCode,a.SoSeq,@irowno,0,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10\r\n                            FROM dbo.mom_orderdetail a\r\n                            left join dbo.Inventory  c ON c.cInvCode = a.InvCode\r\n                            LEFT JOIN dbo.ComputationUnit d ON c.cCAComUnitCode = d.cComunitCode\r\n                            INNER JOIN dbo.mom_order b ON a.MoId=b.MoId WHERE a.MoDId=@MODetailID";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@MODetailID", bodys.MODetailID ?? ""));
                                // Uses the current iChildIdOther. The value is decremented at the
                                // end of this receipt row, so rows take descending AutoIDs.
                                cmd.Parameters.Add(new SqlParameter("@AutoID", iChildIdOther));
                                cmd.Parameters.Add(new SqlParameter("@ID", iFatherIdOther));
                                cmd.Parameters.Add(new SqlParameter("@cInvCode", bodys.InvCode));
                                // Quantities are stored negated because this is a return. Amount 0
                                // stores NULL for iNum instead of 0.
                                if (bodys.Amount == 0)
                                {
                                    cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                }
                                else
                                {
                                    // The text is formatted to two decimals. Example: Amount 3.456
                                    // becomes "-3.46".
                                    cmd.Parameters.Add(new SqlParameter("@iNum", (-bodys.Amount).ToString("0.00")));
                                }
                                // Example: a return of Quantity 5 is stored as iQuantity -5.
                                cmd.Parameters.Add(new SqlParameter("@iQuantity", -bodys.Quantity));
                                cmd.Parameters.Add(new SqlParameter("@cBatch", bodys.BatchCode));
                                cmd.Parameters.Add(new SqlParameter("@cItemCode", bodys.ProjectCode));
                                cmd.Parameters.Add(new SqlParameter("@irowno", n));
                                // An empty string in any free column is written as NULL, so blank
                                // values never reach the table as ''.
                                if (bodys.cFree1 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree1", bodys.cFree1));
                                }
                                if (bodys.cFree2 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree2", bodys.cFree2));
                                }
                                if (bodys.cFree3 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree3", bodys.cFree3));
                                }
                                if (bodys.cFree4 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree4", bodys.cFree4));
                                }
                                if (bodys.cFree5 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree5", bodys.cFree5));
                                }
                                if (bodys.cFree6 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree6", bodys.cFree6));
                                }
                                if (bodys.cFree7 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree7", bodys.cFree7));
                                }
                                if (bodys.cFree8 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree8", bodys.cFree8));
                                }
                                if (bodys.cFree9 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree9", bodys.cFree9));
                                }
                                if (bodys.cFree10 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree10", bodys.cFree10));
                                }
                                cmd.CommandText = itemcode;
                                // As with the headers, a zero-row result is rethrown by the catch
                                // with the SQL text added.
                                try
                                {
                                    if (cmd.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("生成材料出库单表头失败，受影响行数<=0；");
                                        throw new Exception("生成材料出库单表头失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Error("生成材料出库单表头失败！SQL：\r\n" + itemcode, ex);
                                    throw new Exception("生成材料出库单表头失败！SQL：\r\n" + itemcode, ex);
                                }
                                DataTable fiqu = null;
                                if (fjl == "1")
                                {
                                    // NiNum sums iNum over every receipt row of this line,
                                    // including the row just inserted in this transaction.
                                    // QualifiedInQty is read before the write-back further down,
                                    // which is why the condition subtracts Quantity itself.
                                    itemcode = @"select isnull(QualifiedInQty,0)fOutQuantity,isnull(Qty,0)iQuantity,ISNULL(AuxQty, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(AuxQty, 0)-ISNULL(NiNum, 0) SiNum from mom_orderdetail a
                        LEFT JOIN (select sum(iNum) NiNum,iMPoIds from rdrecords10 GROUP BY iMPoIds) b on a.MoDId=b.iMPoIds
                        where  a.MoDId=@MODetailID";
                                    fiqu = QueryDetailTable(cmd, itemcode, new SqlParameter("@MODetailID", bodys.MODetailID ?? ""));
                                    //计算辅计量换算率
                                    if (fiqu != null && fiqu.Rows.Count > 0)
                                    {
                                        // 工单投料无需完成数量的验证
                                        foreach (DataRow s in fiqu.Rows)
                                        {
                                            // The remainder is added only when the return leaves the
                                            // work-order line fully received (QualifiedInQty, not yet
                                            // written back, less the return equals Qty), it has a
                                            // secondary quantity, and a difference is left.
                                            // Example: AuxQty 10 against a summed iNum of 9.97
                                            // gives SiNum 0.03.
                                            if (Convert.ToDecimal(s["fOutQuantity"].ToString()) - bodys.Quantity == Convert.ToDecimal(s["iQuantity"].ToString()) && Convert.ToDecimal(s["iNum"].ToString()) != 0 && Convert.ToDecimal(s["SiNum"].ToString()) != 0)
                                            {
                                                // The remainder goes onto the receipt row just
                                                // written, by iChildIdOther. The row holds -Amount, so
                                                // bodys.Amount is lowered by the remainder, and the stock
                                                // update below moves the same secondary quantity as the
                                                // document.
                                                itemcode = @"Update rdrecords10 set iNum=isnull(iNum,0)+(" + s["SiNum"].ToString() + ") where autoid='" + iChildIdOther.ToString() + "' ";
                                                // Worked example: AuxQty 10, rows summing to 9.97
                                                // give SiNum 0.03. The row's iNum -3.33 becomes
                                                // -3.30, and Amount 3.33 becomes 3.30, so -Amount
                                                // still equals the stored iNum.
                                                bodys.Amount = Convert.ToDecimal(bodys.Amount.ToString("0.00")) - Convert.ToDecimal(s["SiNum"].ToString());
                                                // Uses the transaction's command, so a failure here
                                                // surfaces through the work point's catch and rolls
                                                // everything back.
                                                DBHelper.CmdExecuteNonQuery(itemcode, cmd, "辅计量余数处理失败！");

                                            }
                                        }

                                    }
                                }



                                // When amgd is "1", the completed quantity is reduced without any
                                // bound. Otherwise the update matches only if the result stays
                                // at 0 or above, and a return that would bring it below 0 throws.
                                if (amgd == "1")
                                {
                                    // Quantity is written into the SQL text, not passed as a
                                    // parameter. Example: QualifiedInQty 8 and Quantity 3 give 5.
                                    itemcode = @"UPDATE dbo.mom_orderdetail SET QualifiedInQty=ISNULL(QualifiedInQty,0)+" + (-bodys.Quantity).ToString() + " where MoDId=@MODetailID ";
                                    ExecuteDetailUpdate(cmd, itemcode, "回写生产订单退库数量失败已超过需回写的数量！", new SqlParameter("@MODetailID", bodys.MODetailID ?? ""));
                                }
                                else
                                {
                                    // Example: QualifiedInQty 2 and Quantity 3 would give -1, so
                                    // the WHERE matches no row and ExecuteDetailUpdate throws,
                                    // rolling back the work point.
                                    itemcode = @"UPDATE dbo.mom_orderdetail SET QualifiedInQty=ISNULL(QualifiedInQty,0)+" + (-bodys.Quantity).ToString() + " where MoDId=@MODetailID and ISNULL(QualifiedInQty,0)+" + (-bodys.Quantity).ToString() + ">=0";
                                    ExecuteDetailUpdate(cmd, itemcode, "回写生产订单退库数量失败已超过需回写的数量！", new SqlParameter("@MODetailID", bodys.MODetailID ?? ""));
                                }

                                //现存量操作
                                if (model.UpdateStock)
                                {
                                    // Set again for every receipt row, because the issue loop
                                    // below overwrites these fields with issue values.
                                    vouchKey.cBustypeUN = "成品入库";
                                    vouchKey.cVouchTypeUN = "10";
                                    vouchKey.TableName = "IA_ST_UnAccountVouch10";
                                    // Stock for the finished goods goes down by the returned
                                    // quantity (-Quantity). The secondary quantity moves only when
                                    // iscurrinum is "1".
                                    DBHelper.UpdateCurrentStockCCGC(cmd, bodys.InvCode, model.WHCode, bodys.BatchCode, -bodys.Quantity, iscurrinum == "1" ? -bodys.Amount : 0, bodys.cFree1, bodys.cFree2, bodys.cFree3, bodys.cFree4, bodys.cFree5, bodys.cFree6, bodys.cFree7, bodys.cFree8, bodys.cFree9, bodys.cFree10, "", vouchKey, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, iFatherIdOther, iChildIdOther);
                                }

                                //现存量完
                                //材料出库单
                                #region 材料出库单表体录入
                                count = bodys.detailss.Count();
                                // The ID block reserved here supplies only the row AutoIDs
                                // (iChildId2). iFatherIdO is not used, because each row's header
                                // comes from the result list.
                                Dictionary<string, int> autoincO = DBHelper.GetAllCode(ERPDB, TCRNAllDocO, count.ToString(), model.WorkPoint, cmd);
                                int iFatherIdO = Convert.ToInt32(autoincO["iFatherId"].ToString());//子表
                                int iChildId2 = Convert.ToInt32(autoincO["iChildId"].ToString());//子表
                                foreach (LANTAVIAManufactureReceiveDocss bodyss in bodys.detailss)
                                {
                                    //账套操作流水
                                    DBHelper.ISCFREE(bodyss.cFree1, bodyss.cFree2, bodyss.cFree3, bodyss.cFree4, bodyss.cFree5, bodyss.cFree6, bodyss.cFree7, bodyss.cFree8, bodyss.cFree9, bodyss.cFree10, cmd);

                                    // Backflush rows without a PickID are skipped entirely: they
                                    // get no row, no write-back and no stock change.
                                    if (bodyss.PickID != null && bodyss.PickID != "")
                                    {
                                        // Every entry is scanned. Each backflush warehouse code
                                        // appears at most once in result, so only one entry
                                        // matches.
                                        foreach (var item in result)
                                        {
                                            if (item.WHCODE == bodyss.WHCode)
                                            {
                                                // The issue row goes under the header created for
                                                // its own warehouse. seq counts rows per header, so
                                                // row numbers start at 1 under each header. If no
                                                // header matches, wharehouc and autocode keep the
                                                // values from the previous match.
                                                wharehouc = item.ID;
                                                autocode = item.seq + 1;
                                                item.seq += 1;
                                            }
                                        }
                                        // INSERT ... SELECT from the allocation, which supplies
                                        // the component item, planned qty, parent item and line
                                        // sequence. AllocateId goes into both iMPoIds and
                                        // ipesodid. An unknown PickID matches no row, and the
                                        // check below throws.
                                        itemcode = "INSERT INTO dbo.rdrecords11\r\n                                    ( AutoID ,ID ,cInvCode ,iQuantity ,cBatch ,iFlag ,iNum,\r\n                                        cItemCode ,cName ,iNQuantity ,iMPoIds ,bLPUseFree ,\r\n                                        iOriTrackID ,bCosting ,bVMIUsed ,cmocode ,invcode ,imoseq ,\r\n                                        iopseq ,iExpiratDateCalcu ,iorderdid ,iordertype ,isotype ,\r\n                                        ipesodid ,ipesotype ,cpesocode ,ipesoseq ,irowno ,\r\n                                        bcanreplace ,iposflag,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)\r\n                            SELECT @AutoID,@ID,a.InvCode,@iQuantity,@cBatch,0,@iNum,\r\n                                \t@cItemCode,null,a.Qty,a.AllocateId,0,\r\n                                \t0,1,0,c.MoCode,b.InvCode,b.SortSeq,\r\n                                \t'0000',0,0,0,0,\r\n                                \ta.AllocateId,'7',c.MoCode,b.SortSeq,@irowno,\r\n                                    0,null,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10\r\n                            FROM dbo.mom_moallocate a\r\n                            INNER JOIN dbo.mom_orderdetail b ON a.MoDId=b.MoDId\r\n                            INNER JOIN dbo.mom_order c ON b.MoId=c.MoId\r\n                            WHERE a.AllocateId=@PickID";
                                        cmd.Parameters.Clear();
                                        cmd.Parameters.Add(new SqlParameter("@PickID", bodyss.PickID));
                                        // The current iChildId2. It is decremented at the end of
                                        // each inserted row, even when the rows fall under
                                        // different warehouse headers.
                                        cmd.Parameters.Add(new SqlParameter("@AutoID", iChildId2));
                                        cmd.Parameters.Add(new SqlParameter("@ID", wharehouc));
                                        cmd.Parameters.Add(new SqlParameter("@iQuantity", -bodyss.Quantity));
                                        // Unlike the receipt row, a zero Amount is written as 0
                                        // here, not NULL.
                                        cmd.Parameters.Add(new SqlParameter("@iNum", -bodyss.Amount));
                                        cmd.Parameters.Add(new SqlParameter("@cBatch", bodyss.BatchCode));
                                        cmd.Parameters.Add(new SqlParameter("@cItemCode", bodyss.ProjectCode));
                                        // The per-header row number. Example: two rows in
                                        // warehouse A and one in B give A rows 1 and 2 and B row
                                        // 1.
                                        cmd.Parameters.Add(new SqlParameter("@irowno", autocode));
                                        if (bodyss.cFree1 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree1", bodyss.cFree1));
                                        }

                                        if (bodyss.cFree2 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree2", bodyss.cFree2));
                                        }

                                        if (bodyss.cFree3 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree3", bodyss.cFree3));
                                        }

                                        if (bodyss.cFree4 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree4", bodyss.cFree4));
                                        }

                                        if (bodyss.cFree5 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree5", bodyss.cFree5));
                                        }

                                        if (bodyss.cFree6 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree6", bodyss.cFree6));
                                        }

                                        if (bodyss.cFree7 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree7", bodyss.cFree7));
                                        }

                                        if (bodyss.cFree8 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree8", bodyss.cFree8));
                                        }

                                        if (bodyss.cFree9 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree9", bodyss.cFree9));
                                        }

                                        if (bodyss.cFree10 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree10", bodyss.cFree10));
                                        }
                                        cmd.CommandText = itemcode;
                                        try
                                        {
                                            if (cmd.ExecuteNonQuery() <= 0)
                                            {
                                                log.Error("生成材料出库单表体失败，受影响行数<=0；");
                                                throw new Exception("生成材料出库单表体失败，受影响行数<=0；");
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Logs and rethrows with the SQL text, including the
                                            // zero-row case thrown just above.
                                            log.Error("生成材料出库单表体失败" + itemcode, ex);
                                            throw new Exception("生成材料出库单表体失败 " + itemcode, ex);
                                        }

                                        // The issued quantity on the allocation is reduced by the
                                        // returned amount. The update must hit exactly the PickID
                                        // row, otherwise it throws.
                                        itemcode = "update mom_moallocate set IssQty=isnull(IssQty,0)+" + (-bodyss.Quantity) + ",RequisitionIssQty=isnull(RequisitionIssQty,0)+(" + (-bodyss.Quantity) + ") where AllocateId=@PickID ";
                                        // Example: IssQty 10 and Quantity 4 give 6. No lower bound
                                        // is enforced, so the value can go negative.
                                        ExecuteDetailUpdate(cmd, itemcode, "回写工单子件已领数量失败！", new SqlParameter("@PickID", bodyss.PickID));


                                        //计算辅计量换算率
                                        if (fjl == "1")
                                        {
                                            // The same remainder check for the allocation. IssQty
                                            // is read after the write-back just above, and NiNum
                                            // sums iNum over issue rows whose ipesodid is this
                                            // allocation.
                                            itemcode = @"select isnull(Issqty,0)fOutQuantity,isnull(qty,0)iQuantity,ISNULL(AuxQty, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(AuxQty, 0)-ISNULL(NiNum, 0) SiNum from mom_moallocate a
                        LEFT JOIN (select sum(iNum) NiNum,ipesodid from rdrecords11 GROUP BY ipesodid) b on a.AllocateId=b.ipesodid
                        where  a.AllocateId=@PickID";
                                            fiqu = QueryDetailTable(cmd, itemcode, new SqlParameter("@PickID", bodyss.PickID));
                                            if (fiqu != null && fiqu.Rows.Count > 0)
                                            {
                                                // 工单投料无需完成数量的验证
                                                foreach (DataRow s in fiqu.Rows)
                                                {
                                                    // The same remainder rule for the allocation: IssQty
                                                    // must equal its planned qty, and AuxQty must be
                                                    // non-zero with an unissued remainder left.
                                                    if (Convert.ToDecimal(s["fOutQuantity"].ToString()) == Convert.ToDecimal(s["iQuantity"].ToString()) && Convert.ToDecimal(s["iNum"].ToString()) != 0 && Convert.ToDecimal(s["SiNum"].ToString()) != 0)
                                                    {
                                                        // iChildId2 at this point is still the AutoID of the
                                                        // issue row just inserted, because it is only
                                                        // decremented at the end of the loop body.
                                                        itemcode = @"Update rdrecords11 set iNum=isnull(iNum,0)+(" + s["SiNum"].ToString() + ") where autoid='" + iChildId2.ToString() + "' ";
                                                        // Lowering Amount keeps the stock update below in
                                                        // line with the adjusted iNum of the row.
                                                        bodyss.Amount = Convert.ToDecimal(bodyss.Amount.ToString("0.00")) - Convert.ToDecimal(s["SiNum"].ToString());
                                                        DBHelper.CmdExecuteNonQuery(itemcode, cmd, "辅计量余数处理失败！");
                                                    }
                                                }
                                            }
                                        }

                                        //现存量操作
                                        if (model.UpdateStock)
                                        {
                                            // Replaces the receipt values, which the next receipt
                                            // row sets again before its own stock update.
                                            vouchKey.cBustypeUN = "领料";
                                            vouchKey.cVouchTypeUN = "11";
                                            vouchKey.TableName = "IA_ST_UnAccountVouch11";
                                            // Returned backflushed material goes back into stock
                                            // with a positive Quantity, in the row's own
                                            // warehouse.
                                            DBHelper.UpdateCurrentStockCCGC(cmd, bodyss.InvCode, bodyss.WHCode, bodyss.BatchCode, bodyss.Quantity, iscurrinum == "1" ? bodyss.Amount : 0, bodyss.cFree1, bodyss.cFree2, bodyss.cFree3, bodyss.cFree4, bodyss.cFree5, bodyss.cFree6, bodyss.cFree7, bodyss.cFree8, bodyss.cFree9, bodyss.cFree10, "", vouchKey, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, wharehouc, iChildId2);
                                        }

                                        //现存量完



                                        detailss += "'" + wharehouc.ToString() + "',";
                                        // AutoIDs are used downward from the value GetAllCode
                                        // returned for count rows, so successive rows take 100,
                                        // 99, 98 and so on.
                                        iChildId2--;
                                    }
                                }
                                #endregion

                                #region 产成品入库单表体录入
                                // Overwritten for every receipt row with the same value, so
                                // details always ends up holding exactly this bill's header ID.
                                details = "'" + iFatherIdOther.ToString() + "',";
                                // Receipt rows also take AutoIDs counting down from iChildIdOther.
                                // details holds only the single header ID, because every row of a
                                // bill shares iFatherIdOther.
                                iChildIdOther--;
                                #endregion
                            }
                            if (countt == 0)
                            {
                                // Three result sets: the receipt header, its rows, and issue rows.
                                // With {1} set to '' below, the third set always comes back empty.
                                itemcode = @" select DISTINCT a.ID as ID,a.ID as IDs,a.cCode as MRCVCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,d.cWhName WHName
                            ,a.cMPoCode as MOCode ,a.cMaker as CreateUser ,a.dnmaketime as CreateDateTime
                            ,a.cHandler as Checker ,a.dnverifytime as CheckDateTime 
                              from rdrecord10 a 
                             left join Department c on a.cDepCode=c.cDepCode
                             left join Warehouse d on a.cWhCode=d.cWhCode  WHERE A.cHandler IS NOT NULL AND A.ID in({0})

                          select DISTINCT a.ID as IDs, b.AutoID as DetailID,CAST(b.AutoID as char) as IDSS ,b.irowno as Sequence  ,b.cInvCode as InvCode ,
                            b.iQuantity as Quantity ,b.iNum as Amount,b.iMPoIds as MODetailID,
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

                            from rdrecord10 a 
                             left join rdrecords10 b on a.ID=b.ID
                             left join Department c on a.cDepCode=c.cDepCode

                             left join Warehouse d on a.cWhCode=d.cWhCode  WHERE A.cHandler IS NOT NULL AND A.ID in({0})


    select DISTINCT a.ID as IDs,b.AutoID as DetailID,CAST((select max(h.AutoID) from rdrecords10 h where h.iMPoIds=e.MoDId and h.ID in ({0})) as char) as IDSS,a.cCode as MRCVCode,irowno as Sequence,b.cInvCode as InvCode 
                           ,iQuantity as Quantity,e.AllocateId as SourceDetailID,iNum as Amount,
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
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            left join mom_moallocate e on b.iMPoIds=e.AllocateId
                            INNER JOIN dbo.mom_orderdetail f ON e.MoDId=f.MoDId
                          INNER JOIN dbo.mom_order g ON f.MoId=g.MoId WHERE a.ID in ({1})

";

                                // Example: details "'1001'," fills {0} with '1001' and {1} with
                                // ''.
                                itemcode = string.Format(itemcode, details.TrimEnd(','), "''");
                            }
                            else
                            {
                                // Differs from the countt == 0 query in its column names (cWhCode,
                                // cWhName instead of WHCode, WHName), and its third set adds ERPID
                                // and ERPDetailID. IDSS in both the second and third sets is CAST
                                // to char, which SQL Server pads to 30 characters, so the values
                                // compare equal as JSON keys.
                                itemcode = @" select DISTINCT a.ID as ID,a.ID as IDs,a.cCode as MRCVCode,a.cDepCode,c.cDepName,a.cWhCode,d.cWhName
                            ,a.cMPoCode as MOCode ,a.cMaker as CreateUser ,a.dnmaketime as CreateDateTime
                            ,a.cHandler as Checker ,a.dnverifytime as CheckDateTime 
                              from rdrecord10 a 
                             left join Department c on a.cDepCode=c.cDepCode
                             left join Warehouse d on a.cWhCode=d.cWhCode  WHERE A.cHandler IS NOT NULL AND A.ID in({0})

                          select DISTINCT a.ID as IDs, b.AutoID as DetailID,CAST(b.AutoID as char) as IDSS ,b.irowno as Sequence  ,b.cInvCode as InvCode ,
                            b.iQuantity as Quantity ,b.iNum as Amount,b.iMPoIds as MODetailID ,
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

                            from rdrecord10 a 
                             left join rdrecords10 b on a.ID=b.ID
                             left join Department c on a.cDepCode=c.cDepCode

                             left join Warehouse d on a.cWhCode=d.cWhCode  WHERE A.cHandler IS NOT NULL AND A.ID in({0})

                            select DISTINCT a.ID as IDs,b.AutoID as DetailID,CAST((select max(h.AutoID) from rdrecords10 h where h.iMPoIds=e.MoDId and h.ID in ({0})) as char) as IDSS,a.cCode as MRCVCode,irowno as Sequence,b.cInvCode as InvCode 
                           ,iQuantity as Quantity,e.AllocateId as SourceDetailID,iNum as Amount,a.ID ERPID,b.AutoID as ERPDetailID,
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
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            left join mom_moallocate e on b.iMPoIds=e.AllocateId
                            INNER JOIN dbo.mom_orderdetail f ON e.MoDId=f.MoDId
                          INNER JOIN dbo.mom_order g ON f.MoId=g.MoId WHERE a.ID in ({1})
";
                                // If no issue rows were written, '' fills the ID list so that IN
                                // ('') stays valid SQL and returns nothing.
                                if (detailss.TrimEnd(',') == "")
                                {
                                    itemcode = string.Format(itemcode, details.TrimEnd(','), "''");
                                }
                                else
                                {
                                    // Example: detailss "'2001','2001','2002'," yields an IN list
                                    // with the repeated 2001 and 2002.
                                    itemcode = string.Format(itemcode, details.TrimEnd(','), detailss.TrimEnd(','));
                                }

                            }


                            // Result sets from each bill and each work point are merged into a
                            // single DataSet, which is serialized once after the loop.
                            if (UFDataset != null)
                            {
                                // DataSet.Merge appends this bill's tables to those already
                                // collected, so the final JSON covers every bill.
                                UFDataset.Merge(DBHelper.SQlReturnDataSet(itemcode, cmd));
                            }
                            else
                            {
                                UFDataset = DBHelper.SQlReturnDataSet(itemcode, cmd);
                            }


                            // Resets the shared command after the bill so the next bill starts
                            // with a plain text command and no parameters.
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }
                    }
                    // Reached only after every bill of this work point has succeeded. One commit
                    // covers all its headers, rows, write-backs and stock updates.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback discards every document and write-back for this work point. The
                    // exception is rethrown with only its message, so the inner exception is lost.
                    if (cmd.Transaction != null)
                        cmd.Transaction.Rollback();
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Runs on success and on failure, so each work point's connection is closed
                    // before the next one is opened.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                }

            }
            // The countt of all bills, not of each work point, chooses one JSON shape for the
            // whole response.
            if (countt != 0)
            {
                // With backflushed lines present, the JSON nests three levels: receipt headers
                // keyed by IDs, their rows, then the issue rows keyed by IDSS, the AutoID of the
                // receipt row of their order line.
                returnValue = JSON.DataSetToJson(UFDataset, "details", "IDs", "detailss", "IDSS");
            }
            else
            {
                // Without backflushed lines only two levels are built, keyed by IDs. The
                // issue-note result set selects against the literal '' ID list, so it yields no
                // rows.
                returnValue = JSON.DataSetToJson(UFDataset, "details", "IDs");
            }
            // The JSON string built from the merged result sets of every work point.
            return returnValue;
        }

        /// <summary>
        /// Runs a query on the shared command, so it joins the open transaction. Parameters are
        /// cleared afterwards so the next SQL on cmd starts empty.
        /// </summary>
        private static DataTable QueryDetailTable(SqlCommand cmd, string sql, params SqlParameter[] parameters)
        {
            // Setting CommandText on the shared command replaces whatever statement the caller ran
            // last. Callers always set their own text again afterwards.
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            // The caller's parameters replace any left on the command, so a query never sees
            // values from an earlier statement.
            cmd.Parameters.AddRange(parameters);
            DataTable table = new DataTable();
            // The adapter runs the command as its select command, inside the open transaction, and
            // sees rows inserted earlier in the same transaction. Only the adapter is disposed,
            // and cmd stays usable.
            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
            {
                // Fill opens nothing new because the connection is already open. An empty match
                // returns an empty table, not null.
                adapter.Fill(table);
            }
            // Cleared again so parameters from this query cannot leak into a caller that skips its
            // own Clear.
            cmd.Parameters.Clear();
            return table;
        }

        /// <summary>
        /// Runs an update on the transaction's command and throws with the given message when no
        /// row matches. Callers rely on this to roll everything back.
        /// </summary>
        private void ExecuteDetailUpdate(SqlCommand cmd, string sql, string message, params SqlParameter[] parameters)
        {
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            // The row count decides success. An UPDATE whose WHERE matches nothing returns 0,
            // which is how the bound checks on QualifiedInQty signal failure.
            int rows = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            // Zero or fewer rows is treated as failure. The exception travels up to the work
            // point's catch, which rolls back the transaction.
            if (rows <= 0)
            {
                log.Error(message);
                throw new Exception(message);
            }
        }
    }
}
