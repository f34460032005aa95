/*
 * Turns a list of outsourcing receipt requests into voucher rows. Each bill gets one receipt
 * header in RdRecord01, plus one negative-quantity row per detail. The backflush lines nested
 * under each detail get one issue header in rdrecord11 per distinct warehouse, with their rows
 * under it. Bills are grouped by WorkPoint, and each group runs on its own connection and
 * transaction through one shared SqlCommand. The DBHelper calls that take cmd and the two private
 * helpers share that command, so parameters are cleared before each statement. Along the way the
 * code checks batch and inventory codes, writes received and issued quantities back to the order
 * tables, can close order lines and update stock, and reads the written vouchers back into an
 * accumulating DataSet that becomes the returned JSON.
 */
using BrilaTro.Common;
using BrilaTro.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace BrilaTro.DataProject
{
    /// <summary>
    /// 委外入库单
    /// </summary>
    public partial class OutsourcingReceiveDoc
    {
        /// <summary>
        /// 委外入库接口
        /// </summary>
        public string CreateOutsourcingReceiveDocByPOT(List<LANTAVIAOutsourcingReceiveDoc> Bills)
        {
            // Reused across items: it holds the AutoID of the receipt row just written.
            int i = 0;
            // Rebuilt from the whole of FinalBills after every bill, so the value returned at the
            // end covers every bill of every work point processed.
            string strjson = "";
            // Filled by the order-line lookup in the detail loop; invcode is compared with the
            // requested InvCode, and the other two appear in the mismatch message.
            string ODCode = "", ODSequence = "", invcode = "";
            string sqlstr = "";

            // Receipt header ID taken from iFatherId for the current bill.
            int tempOutID = 0;
            // Next receipt row AutoID; it starts at iChildId and is decremented after each detail,
            // so rows are numbered downward.
            int tempOutsID = 0;
            // Issue header ID: set while headers are written, then taken from the matching WH
            // entry for each backflush row.
            int tempOutSsID = 0;
            // Next issue row AutoID, starting at iChildId of a per-detail reservation and
            // decremented after each inserted row.
            int tempOutssID = 0;

            // Reused as the count handed to GetAllCode, first the bill's detail count and later
            // each detail's backflush line count.
            int num = 0;
            int num1 = 0;
            // Row number of the current issue row within its warehouse header.
            int tempSeq = 0;
            // Total backflush lines over all bills; it decides whether issue headers are written
            // and which JSON nesting is used.
            int detailNum = 0;
            // IDs1 collects quoted issue header IDs ('5','5','7',) and IDss1 holds the quoted
            // receipt header ID; both feed the read-back SQL IN lists.
            string IDs1 = "";
            string IDss1 = "";
            // Stays null until the first read-back, then every later read-back is merged into it.
            DataSet FinalBills = null;
            // One instance shared by both stock updates; its three fields are overwritten right
            // before each call.
            VouchKey vouchKey = new VouchKey();
            // Replaced for each work point inside the loop; the finally block disposes the current
            // one.
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            //入库数量数量判断
            if (Bills.Count <= 0)
            {
                // An empty list is rejected before any logging or database work.
                throw new Exception("传送数据为空！");
            }
            LogInfo(Bills);

            // Counts third-level lines across all bills, not per bill: one bill with backflush
            // lines makes detailNum non-zero for every bill.
            foreach (var t in Bills)
            {
                foreach (var v in t.details)
                {

                    foreach (var v1 in v.detailss)
                    {
                        detailNum++;
                    }
                }
            }
            string connectionString = "";
            
            // One connection and one transaction per distinct WorkPoint; a bill is handled only in
            // the pass for its own WorkPoint.
            foreach (string itemWorkPoint in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                // The connection string is derived from the base string and the work point.
                connectionString = DBHelper.ConnectionStringFor(connString, itemWorkPoint);
                try
                {
                    conn = new SqlConnection(connectionString);
                    conn.Open();
                    // Every later statement runs through cmd, which carries this transaction, so
                    // number allocations, inserts, write-backs and read-backs commit or roll back
                    // together for the work point.
                    SqlTransaction myTrans = conn.BeginTransaction();
                    cmd = new SqlCommand(); //实例化command对象
                    cmd.Transaction = myTrans;
                    cmd.Connection = conn;
                    #region 账套处理
                    foreach (var item in Bills)
                    {
                        // Cleared for each bill so its read-back only selects its own receipt and
                        // issue headers.
                        i = 0;
                        IDss1 = "";
                        IDs1 = "";
                        if (itemWorkPoint != item.WorkPoint)
                        {
                            continue;
                        }

                        // With isArrange set to "是", the whole work point is refused while the
                        // stock check reports false.
                        if (isArrange == "是" && !DBHelper.IsInventoryConsolidation(cmd, item.WorkPoint))//判断U8是否正在整理现存量,默认否
                        {
                            throw new Exception("U8正在整理现存量，请稍后再试");
                        }
                        #region 基础数据获取
                        // Second segment of WorkPoint split on '_': "A_B_C" gives "B"; a WorkPoint
                        // without '_' raises IndexOutOfRangeException and rolls the work point
                        // back.
                        string ERPDB = item.WorkPoint.Split('_')[1];

                        //出库人员信息
                        LANTAVIAUserInfo user = new LANTAVIAUserInfo();
                        // The returned user name is written as handler, maker and closer on every
                        // voucher of this bill.
                        user = DBHelper.GetPersonInfo(item.User, cmd);
                        #endregion 基础数据获取

                        #region 参数
                        // TCRNALL must hold at least three '~'-separated fields: number prefix,
                        // business type and bill type for the receipt.
                        string[] tempTCRNA = TCRNALL.Split('~');//记录入库单参数
                        string Sn = tempTCRNA[0];

                        string lsh = "";
                        string BType = tempTCRNA[1];//业务类型
                        string Bill = tempTCRNA[2];//单据类型


                        //06委外倒冲
                        string[] tempTCRNA1 = TCRNA.Split('~');//记事领料单参数
                        // Same three-field layout from TCRNA, used for the backflush issue
                        // vouchers.
                        string Sn1 = tempTCRNA1[0];
                        string BType1 = tempTCRNA1[1];//业务类型
                        string Bill1 = tempTCRNA1[2];//单据类型
                        string lsh1 = "";
                        // Both card numbers feed code generation and default template lookup for
                        // their voucher type.
                        lsh = DBHelper.GetCardNumber(BType, cmd);
                        lsh1 = DBHelper.GetCardNumber(BType1, cmd);

                        #endregion 参数

                        #region 入库单

                        // Reserves as many row IDs as the bill has details; GetAllCode returns
                        // iFatherId for the header and iChildId for rows.
                        num = item.details.Count;
                        //获取id
                        var DocID = DBHelper.GetAllCode(ERPDB, Bill, num.ToString(), item.WorkPoint, cmd);
                        // The header uses iFatherId; rows count down from iChildId, so with
                        // iChildId 1000 and three details the rows get AutoIDs 1000, 999 and 998.
                        tempOutID = Convert.ToInt32(DocID["iFatherId"].ToString());
                        tempOutsID = Convert.ToInt32(DocID["iChildId"].ToString());
                        DateTime dtt = DateTime.Now;
                        // DocCode from the prefix feeds GetAllRDCode, which yields the visible
                        // voucher code written to cCode; VT_IDs is the default print template.
                        string DocCode = DBHelper.GetRDCode(Sn, cmd);
                        string OutCode = DBHelper.GetAllRDCode(lsh, dtt.ToString(), "admin", DocCode, item.WorkPoint, cmd);
                        string VT_IDs = DBHelper.GetDefaultTemplate(lsh, cmd);

                        string cCreditPeriod = string.Empty;
                        string cCreditStart = string.Empty;
                        string cGatheringDate = string.Empty;
                        // lz is the last day of the current month when iLZFS is 1, otherwise the
                        // arrival date plus iPLNum days; dz adds dblZQNum more: arrival 1 March,
                        // iPLNum 5, dblZQNum 30 gives lz 6 March and dz 5 April.
                        sqlstr = @"select  a.cCode,a.iLZYJ,a.iLZFS,iPLNum,dblZQNum,c.dDate,
                        (case when ilzfs=1 then dateadd(day,-day(getdate()),dateadd(month,1,getdate())) else DATEADD(day,isnull(iPLNum,0),c.dDate) end)
                         lz,DATEADD(day,isnull(dblZQNum,0),DATEADD(day,isnull(iPLNum,0),c.dDate)) dz 
                        from 
                        (select b.cVenPUOMProtocol,a.cvencode,a.dDate,a.cCode from PU_ArrivalVouch a
                        left join Vendor b on a.cvencode=b.cvencode
                        where  a.cCode=@ODNCode
                        ) c 
                        left join AA_Agreement a on a.cCode=c.cVenPUOMProtocol

                        ";
                        // QueryWithParameters always returns a new table, so an unknown or missing
                        // ODNCode yields zero rows and leaves the three credit values empty.
                        DataTable dtLz = QueryWithParameters(sqlstr, cmd, new SqlParameter("@ODNCode", item.ODNCode ?? ""));
                        if (dtLz != null && dtLz.Rows.Count > 0)
                        {
                            foreach (DataRow dr in dtLz.Rows)
                            {
                                // Only an agreement row with iLZYJ "10" and iLZFS "0" or "1" sets
                                // the values; with several matches, the last row read wins.
                                if ((dr["iLZYJ"].ToString() == "10") && (dr["iLZFS"].ToString() == "0" || dr["iLZFS"].ToString() == "1"))
                                {
                                    cCreditPeriod = dr["dblZQNum"].ToString();
                                    cCreditStart = dr["lz"].ToString();
                                    cGatheringDate = dr["dz"].ToString();
                                }
                            }
                        }
                        // The header is copied from the OM_MOMain row with code OOCode; if no such
                        // row exists, nothing is inserted and the affected-row check below throws.
                        sqlstr = @"INSERT INTO dbo.RdRecord01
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

                        //入库日期
                        cmd.Parameters.Clear(); //清除参数
                        // cmd.Parameters was cleared just above, so only the parameters for this
                        // statement are bound.
                        cmd.Parameters.Add(new SqlParameter("@ID", tempOutID));
                        cmd.Parameters.Add(new SqlParameter("@cWhCode", item.WHCode));
                        cmd.Parameters.Add(new SqlParameter("@cCode", OutCode));
                        cmd.Parameters.Add(new SqlParameter("@cHandler", user.UserName));
                        cmd.Parameters.Add(new SqlParameter("@cMaker", user.UserName));
                        cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_IDs));
                        cmd.Parameters.Add(new SqlParameter("@RdCode", DocCode));
                        // Empty strings are passed when no agreement matched.
                        cmd.Parameters.Add(new SqlParameter("@iCreditPeriod", cCreditPeriod));
                        cmd.Parameters.Add(new SqlParameter("@dCreditStart", cCreditStart));
                        cmd.Parameters.Add(new SqlParameter("@dGatheringDate", cGatheringDate));
                        cmd.Parameters.Add(new SqlParameter("@OOCode", item.OOCode ?? ""));
                        // Voucher date rule when IsTimeREP is "1". If TimeREP falls in the current
                        // month and has already passed, the date becomes the first day of the next
                        // month: TimeREP 15 March 10:00 gives 1 April 10:00 (time of day kept). A
                        // TimeREP later this month uses now. A TimeREP in an earlier month
                        // uses now. A TimeREP in a later month is used as given.
                        if (IsTimeREP == "1")
                        {
                            // TimeREP is parsed with Convert.ToDateTime on each test; a value it
                            // cannot parse throws and rolls back the work point.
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

                        // Any failure, including the zero-row exception thrown inside, is caught
                        // and rethrown with the SQL text attached.
                        cmd.CommandText = sqlstr;
                        try
                        {
                            int r = cmd.ExecuteNonQuery();
                            if (r <= 0)
                            {
                                log.Error("委外采购入库单表头失败，受影响行数<=0；");
                                throw new Exception("委外采购入库单表头失败，受影响行数<=0；");
                            }
                        }
                        catch (Exception e1)
                        {
                            log.Error("委外采购入库单表头失败！SQL：\r\n" + sqlstr, e1);
                            throw new Exception("委外采购入库单表头失败！SQL：\r\n" + sqlstr, e1);
                        }
                        // Distinct warehouse codes of this bill's backflush lines, each later
                        // holding its issue header ID and a running row number.
                        List<WH> whs = new List<WH>();

                        // detailNum is the global count, so a bill without backflush lines can
                        // still run this block; its whs list then stays empty.
                        if (detailNum != 0)
                        {
                            foreach (var s in item.details)
                            {
                                foreach (var s1 in s.detailss)
                                {
                                    // Each backflush line adds its warehouse only if no entry with
                                    // the same code exists, so whs keeps first-seen order without
                                    // duplicates.
                                    WH w12 = new WH();
                                    w12.WHCODE = s1.WHCode;
                                    w12.seq = 0;
                                    if (whs.Count != 0)
                                    {
                                        int whnum = 0;
                                        foreach (var w45 in whs)
                                        {
                                            if (w45.WHCODE == w12.WHCODE)
                                            {
                                                whnum++;
                                            }
                                        }
                                        if (whnum == 0)
                                        {
                                            whs.Add(w12);//List存放无重复的
                                        }
                                    }
                                    else
                                    {
                                        whs.Add(w12);
                                    }

                                }
                            }

                            // One issue header per warehouse; GetAllCode is asked for one row and
                            // only iFatherId is used here, since rows reserve IDs per detail
                            // later.
                            foreach (var s01 in whs)
                            {
                                var DocIDs = DBHelper.GetAllCode(ERPDB, Bill1, "1", item.WorkPoint, cmd);
                                tempOutSsID = Convert.ToInt32(DocIDs["iFatherId"].ToString());
                                DateTime dtts1 = DateTime.Now;
                                string DocCodes = DBHelper.GetRDCode(Sn1, cmd);
                                string OutCodes = DBHelper.GetAllRDCode(lsh1, dtts1.ToString(), "admin", DocCodes, item.WorkPoint, cmd);
                                string VT_IDss = DBHelper.GetDefaultTemplate(lsh1, cmd);

                                // SELECT distinct over the order's materials collapses to one
                                // header row when all joined values agree; an order with no
                                // materials inserts nothing and triggers the zero-row exception.
                                sqlstr = @"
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
                                cmd.Parameters.Clear(); //清除参数
                                cmd.Parameters.Add(new SqlParameter("@ID", tempOutSsID));
                                // cBusCode carries the receipt's voucher code, linking the issue
                                // header to the receipt written above.
                                cmd.Parameters.Add(new SqlParameter("@cBusCode", OutCode));
                                // The material-issue header takes the warehouse of its
                                // backflush lines, the code used for grouping.
                                cmd.Parameters.Add(new SqlParameter("@cWhCode", s01.WHCODE));
                                cmd.Parameters.Add(new SqlParameter("@cCode", OutCodes));
                                cmd.Parameters.Add(new SqlParameter("@cHandler", user.UserName));
                                cmd.Parameters.Add(new SqlParameter("@cMaker", user.UserName));
                                cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_IDss));
                                // Passed as "0" for the bredvouch column.
                                cmd.Parameters.Add(new SqlParameter("@bredvouch", "0"));
                                cmd.Parameters.Add(new SqlParameter("@cRdCode", DocCodes));
                                cmd.Parameters.Add(new SqlParameter("@OOCode", item.OOCode ?? ""));
                                // Same voucher-date rule as the receipt header, evaluated again
                                // with the current clock.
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
                                {
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                }

                                cmd.CommandText = sqlstr;
                                try
                                {
                                    int r = cmd.ExecuteNonQuery();
                                    if (r <= 0)
                                    {
                                        log.Error("生成成品入库单表体失败，受影响行数<=0；");
                                        throw new Exception("生成成品入库单表体失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception e1)
                                {
                                    log.Error("生成成品入库单表体失败！SQL：\r\n" + sqlstr, e1);
                                    throw new Exception("生成成品入库单表体失败！SQL：\r\n" + sqlstr, e1);
                                }
                                // Stored so each backflush row can find its header by warehouse
                                // code.
                                s01.ID = tempOutSsID;//存放领料单ID
                            }
                        }
                        #endregion 入库单

                        #region 入库单表体
                        // Each detail becomes one receipt row, and its PickID-bearing backflush
                        // lines become issue rows.
                        foreach (var s in item.details)
                        {
                            // Free-item values are checked through DBHelper before anything is
                            // written for the detail.
                            DBHelper.ISCFREE(s.cFree1, s.cFree2, s.cFree3, s.cFree4, s.cFree5, s.cFree6, s.cFree7, s.cFree8, s.cFree9, s.cFree10, cmd);
                            #region 校验订单子表能否入库
                            // Finds the order code, row number and inventory code of the order
                            // line named by OODetailID.
                            sqlstr = @"SELECT b.cCode,a.iVouchRowNo,a.cInvCode  FROM dbo.OM_MODetails a INNER JOIN
                                dbo.OM_MOMain b ON b.MoId = a.MoId WHERE a.MODetailsID = @OODetailID";
                            DataTable dtrdr = QueryWithParameters(sqlstr, cmd, new SqlParameter("@OODetailID", (object)s.OODetailID ?? ""));
                            if (dtrdr != null && dtrdr.Rows.Count > 0)
                            {
                                // These three variables are only set when the lookup finds the
                                // line.
                                ODCode = dtrdr.Rows[0]["cCode"].ToString();
                                ODSequence = dtrdr.Rows[0]["iVouchRowNo"].ToString();
                                invcode = dtrdr.Rows[0]["cInvCode"].ToString();
                                sqlstr = @"   select
                            count(c.MOMaterialsID) num,d.number
                            from DBO.OM_MOMain a 
                            left join DBO.OM_MODetails b on a.moid = b.moid
                            left join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID
                            left join(select MODetailsID,COUNT(MOMaterialsID) number from  DBO.OM_MOMaterials where iWIPtype=1 GROUP BY MODetailsID
                            ) d on b.MODetailsID = d.MODetailsID
                            where a.cCode=@ODCode and b.iVouchRowNo=@ODSequence
                            GROUP BY d.number ";
                                dtrdr = QueryWithParameters(sqlstr, cmd, new SqlParameter("@ODCode", ODCode), new SqlParameter("@ODSequence", ODSequence));
                            }
                            // Batch rule: a batch-managed item needs a BatchCode other than "",
                            // and any other item must have BatchCode "".
                            if (DBHelper.bInvBatch(s.InvCode, cmd))
                            {
                                if (s.BatchCode == "")
                                {
                                    log.Error("该物料：" + s.InvCode + "已启用批次，请重新填写！");
                                    throw new Exception("该物料：" + s.InvCode + "已启用批次，请重新填写！");
                                }
                            }
                            else
                            {
                                if (s.BatchCode != "")
                                {
                                    log.Error("该物料：" + s.InvCode + "未启用批次，请重新填写！");
                                    throw new Exception("该物料：" + s.InvCode + "未启用批次，请重新填写！");
                                }
                            }

                            // The requested item must equal the order line's item, otherwise the
                            // work point rolls back.
                            if (invcode != s.InvCode)
                            {
                                throw new Exception("该物料：" + s.InvCode + "与源头委外订：" + ODCode + "行" + ODSequence + "编码不一致！");
                            }
                            #endregion 校验订单子表能否入库

                            #region 入库单表体  获取ID  PO_MODetails.PO_ID
                            // i holds this row's AutoID; later statements use it to adjust iNum
                            // and to tag the stock update.
                            i = tempOutsID;
                            // Two insert forms. With an ODNCode, iArrsId is looked up from the
                            // arrival row at ODNSequence and cItemCode comes from the order line.
                            // Without one, iArrsId is '' and cItemCode is the requested
                            // ProjectCode.
                            if (item.ODNCode != "")
                            {
                                sqlstr = @"INSERT INTO dbo.rdrecords01
          ( AutoID ,ID ,cInvCode ,iQuantity ,iUnitCost ,iPrice ,iAPrice ,iNum,
            iFlag ,iSQuantity ,iSNum ,iMoney ,
            cDefine22 ,cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,
            cItem_class ,cItemCode ,iOMoDID ,fACost ,cName  ,iNQuantity ,
            chVencode ,iArrsId ,iOriTaxCost ,iOriCost ,iOriMoney ,iOriTaxPrice ,
            ioriSum ,iTaxRate ,iTaxPrice ,iSum ,bTaxCost ,cPOID ,iMatSettleState ,
            iBillSettleCount ,bLPUseFree ,iOriTrackID ,bCosting ,cbarvcode ,
            iExpiratDateCalcu ,iordertype ,isotype ,irowno ,bgift,cBatch,iProcessFee, iProcessCost,
            cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10 )
  SELECT @AutoID,@ID1,@cInvCode,@iQuantity,0,0,0,@iNum,
  		0,0,0,0,
  		a.cDefine22,a.cDefine23,a.cDefine24,a.cDefine25,a.cDefine26,a.cDefine27,
  		a.cItem_class,a.cItemCode,a.MODetailsID,0,a.cItemName,a.iQuantity,
  		@VenCode,(select autoid from PU_ArrivalVouchs a left join PU_ArrivalVouch b on a.ID=b.ID where b.cCode=@ODNCode and a.ivouchrowno=@ODNSequence),0,0,0,0,
  		0,d.nflat,0,0,1,d.ccode,0,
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
                                sqlstr = @"INSERT INTO dbo.rdrecords01
          ( AutoID ,ID ,cInvCode ,iQuantity ,iUnitCost ,iPrice ,iAPrice ,iNum,
            iFlag ,iSQuantity ,iSNum ,iMoney ,
            cDefine22 ,cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,
            cItem_class ,cItemCode ,iOMoDID ,fACost ,cName  ,iNQuantity ,
            chVencode ,iArrsId ,iOriTaxCost ,iOriCost ,iOriMoney ,iOriTaxPrice ,
            ioriSum ,iTaxRate ,iTaxPrice ,iSum ,bTaxCost ,cPOID ,iMatSettleState ,
            iBillSettleCount ,bLPUseFree ,iOriTrackID ,bCosting ,cbarvcode ,
            iExpiratDateCalcu ,iordertype ,isotype ,irowno ,bgift,cBatch,iProcessFee, iProcessCost,
            cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10 )
  SELECT @AutoID,@ID1,@cInvCode,@iQuantity,0,0,0,@iNum,
  		0,0,0,0,
  		a.cDefine22,a.cDefine23,a.cDefine24,a.cDefine25,a.cDefine26,a.cDefine27,
  		a.cItem_class,@cItemCode,a.MODetailsID,0,a.cItemName,a.iQuantity,
  		@VenCode,'',0,0,0,0,
  		0,d.nflat,0,0,1,d.ccode,0,
  		0,0,0,1,'',
  		0,0,0,@irowno,0,@cBatch,a.iNatUnitPrice * @iQuantity,a.iNatUnitPrice ,
        @cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
  FROM dbo.OM_MODetails a
  INNER JOIN dbo.OM_MOMain d ON a.MOID=d.MOID
   where a.MODetailsID=@OODetailID
";
                            }


                            cmd.Parameters.Clear(); //清除参数
                            cmd.Parameters.Add(new SqlParameter("@AutoID", i));
                            cmd.Parameters.Add(new SqlParameter("@ID1", tempOutID));
                            cmd.Parameters.Add(new SqlParameter("@cInvCode", s.InvCode));
                            // Quantity is negated, so each receipt row has the opposite sign of
                            // the request; iProcessFee in the SQL multiplies this negative value
                            // by the unit price.
                            cmd.Parameters.Add(new SqlParameter("@iQuantity", -s.Quantity));
                            // A zero amount is stored as NULL; otherwise it is negated and
                            // formatted to two decimals, so 3.456 becomes "-3.46".
                            if (s.Amount == 0)
                            {
                                cmd.Parameters.Add(new SqlParameter("@iNum", System.DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@iNum", (-s.Amount).ToString("0.00")));
                            }
                            // Sequence from the request becomes the receipt row number.
                            cmd.Parameters.Add(new SqlParameter("@irowno", s.Sequence));
                            cmd.Parameters.Add(new SqlParameter("@cBatch", s.BatchCode));

                            cmd.Parameters.Add(new SqlParameter("@cItemCode", s.ProjectCode));
                            cmd.Parameters.Add(new SqlParameter("@VenCode", item.VenCode));
                            cmd.Parameters.Add(new SqlParameter("@ODNCode", item.ODNCode ?? ""));
                            cmd.Parameters.Add(new SqlParameter("@ODNSequence", (object)s.ODNSequence ?? ""));
                            cmd.Parameters.Add(new SqlParameter("@OODetailID", (object)s.OODetailID ?? ""));
                            // Each empty free-item value is stored as NULL rather than an empty
                            // string.
                            if (s.cFree1 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree1", System.DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree1", s.cFree1));
                            }

                            if (s.cFree2 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree2", System.DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree2", s.cFree2));
                            }
                            if (s.cFree3 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree3", System.DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree3", s.cFree3));
                            }
                             if (s.cFree4 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree4", System.DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree4", s.cFree4));
                            }

                            if (s.cFree5 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree5", System.DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree5", s.cFree5));
                            }
                            if (s.cFree6 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree6", System.DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree6", s.cFree6));
                            }
                            if (s.cFree7 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree7", System.DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree7", s.cFree7));
                            }

                            if (s.cFree8 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree8", System.DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree8", s.cFree8));
                            }
                            if (s.cFree9 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree9", System.DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree9", s.cFree9));
                            }
                            if (s.cFree10 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree10", System.DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree10", s.cFree10));
                            }

                            // Same pattern as the header: a zero-row insert, such as an unknown
                            // OODetailID, is turned into an exception carrying the SQL text.
                            cmd.CommandText = sqlstr;
                            try
                            {
                                int r = cmd.ExecuteNonQuery();
                                if (r <= 0)
                                {
                                    log.Error("委外采购入库单表体失败，受影响行数<=0；");
                                    throw new Exception("委外采购入库单表体失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception e1)
                            {
                                log.Error("委外采购入库单表体失败！SQL：\r\n" + sqlstr, e1);
                                throw new Exception("委外采购入库单表体失败！SQL：\r\n" + sqlstr, e1);
                            }
                            #endregion 入库单表体信息

                            #region 更新订单表体
                            //原委外订单：自制品物料
                            sqlstr = @"UPDATE a SET freceivedqty=ISNULL(freceivedqty,0)-" + s.Quantity + @" 
                                FROM  dbo.OM_MODetails a 
left join Inventory b on a.cInvCode=b.cInvCode
                                WHERE a.MODetailsID=@OODetailID and ISNULL(freceivedqty,0)-" + s.Quantity + ">0  ";
                            // No updated row raises the quantity-exceeded message and rolls back
                            // the work point.
                            ExecuteWithParameters(sqlstr, cmd, "入库数量已超过订单行数量！！", new SqlParameter("@OODetailID", (object)s.OODetailID ?? ""));
                            // SiNum is the order line's iNum minus the sum of iNum over all its
                            // rdrecords01 rows, including the row just inserted.
                            sqlstr = @"select isnull(freceivedqty,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from OM_MODetails a
                        LEFT JOIN (select sum(iNum) NiNum,iOMoDID from rdrecords01 GROUP BY iOMoDID) b on a.MODetailsID=b.iOMoDID
                        where  a.MODetailsID=@OODetailID";
                            dtrdr = QueryWithParameters(sqlstr, cmd, new SqlParameter("@OODetailID", (object)s.OODetailID ?? ""));
                            if (dtrdr != null && dtrdr.Rows.Count > 0)
                            {
                                foreach (DataRow dtrowss in dtrdr.Rows)
                                {
                                    // Once freceivedqty equals the ordered quantity and both iNum
                                    // and SiNum are non-zero, the leftover is added: order iNum 10
                                    // with rows summing 9.97 puts 0.03 onto this row.
                                    if (Convert.ToDecimal(dtrowss["fOutQuantity"].ToString()) == Convert.ToDecimal(dtrowss["iQuantity"].ToString())
                                        && Convert.ToDecimal(dtrowss["iNum"].ToString()) != 0
                                        && Convert.ToDecimal(dtrowss["SiNum"].ToString()) != 0)
                                    {
                                        // The leftover goes onto the row just written (AutoID i),
                                        // and s.Amount grows by the same value before the stock
                                        // update reads it.
                                        sqlstr = @"Update rdrecords01 set iNum=isnull(iNum,0)+(" + dtrowss["SiNum"].ToString() + ") where autoid='" + i.ToString() + "' ";
                                        s.Amount = Convert.ToDecimal(s.Amount.ToString("0.00")) + Convert.ToDecimal(dtrowss["SiNum"].ToString());
                                        DBHelper.CmdExecuteNonQuery(sqlstr, cmd, "辅计量余数处理失败！");
                                    }
                                }
                            }
                            // Closing marks the order line closed only when iReceivedQTY plus
                            // freceivedqty equals iQuantity.
                            if (item.IsFillClose)
                            {
                                sqlstr = @"update OM_MODetails set cbCloser=@cbCloser,dbCloseTime =GETDATE(),dbCloseDate=CONVERT(NVARCHAR(15),GETDATE(),23) where   
                                MODetailsID =@MODetailsID and isnull(iReceivedQTY,0)+isnull(freceivedqty,0)=iQuantity
";
                                cmd.Parameters.Clear(); //清除参数
                                cmd.Parameters.Add(new SqlParameter("@cbCloser", user.UserName ?? ""));
                                cmd.Parameters.Add(new SqlParameter("@MODetailsID", (object)s.OODetailID ?? ""));

                                cmd.CommandText = sqlstr;
                                // The affected-row count is not checked, so a line that does not
                                // meet the condition is simply left open.
                                cmd.ExecuteNonQuery();
                            }
                            #endregion 更新订单表体

                            #region 审核表头、表体   更新U8 现存量表
                            // Runs after the leftover step, so the amount passed reflects any
                            // SiNum added to s.Amount.
                            if (item.UpdateStock)
                            {
                                // vouchKey must be reset here because the issue-row stock update
                                // below overwrites the same three fields.
                                vouchKey.cBustypeUN = "委外加工";
                                vouchKey.cVouchTypeUN = "01";
                                vouchKey.TableName = "IA_ST_UnAccountVouch01";
                                // Quantity and, when iscurrinum is "1", amount are passed negated,
                                // tagged with the receipt header ID and row AutoID.
                                DBHelper.UpdateCurrentStockCCGC(cmd, s.InvCode, item.WHCode, s.BatchCode, -s.Quantity, iscurrinum == "1" ? -s.Amount : 0, s.cFree1, s.cFree2, s.cFree3, s.cFree4, s.cFree5, s.cFree6, s.cFree7, s.cFree8, s.cFree9, s.cFree10, "", vouchKey, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, tempOutID, i);
                            }
                            #endregion 审核表头、表体

                            #region 06委外倒冲
                            //委外倒冲
                            #region 领料单参数
                            num = s.detailss.Count();
                            // Reserves row IDs for this detail's backflush lines, counting all of
                            // them, although tempOutssID only moves for lines that are inserted.
                            var DocIDss = DBHelper.GetAllCode(ERPDB, Bill1, num.ToString(), item.WorkPoint, cmd);
                            tempOutssID = Convert.ToInt32(DocIDss["iChildId"].ToString());
                            #endregion 领料单参数
                            // Counts the inserted backflush rows of this detail.
                            num1 = 0;
                            //遍历存在领料信息
                            foreach (var s1 in s.detailss)//委外倒冲表体
                            {
                                // Lines with a null or empty PickID are skipped completely: no
                                // issue row, no iSendQTY write-back and no stock update.
                                if (s1.PickID != null && s1.PickID != "")
                                {
                                    // whs holds every warehouse of this bill's backflush lines, so
                                    // a match always exists. The matching entry gives the header
                                    // ID and the next row number, so rows in one warehouse are
                                    // numbered 1, 2, 3 across all details of the bill.
                                    foreach (WH w in whs)
                                    {
                                        if (w.WHCODE == s1.WHCode)
                                        {
                                            tempOutSsID = w.ID;
                                            tempSeq = w.seq + 1;
                                            w.seq = w.seq + 1;
                                        }
                                    }

                                    num1++;

                                    #region 生成领料单表体

                                    // The issue row is copied from the material named by PickID
                                    // and links back to it through ipesodid, iOMoDID and iOMoMID;
                                    // an unknown PickID inserts nothing and throws.
                                    sqlstr = @"INSERT INTO dbo.rdrecords11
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
                                    cmd.Parameters.Clear(); //清除参数
                                    cmd.Parameters.Add(new SqlParameter("@AutoID", tempOutssID));
                                    cmd.Parameters.Add(new SqlParameter("@ID", tempOutSsID));
                                    // Quantity and amount are both negated; unlike the receipt
                                    // row, a zero amount is written as 0 rather than NULL.
                                    cmd.Parameters.Add(new SqlParameter("@iQuantity", -s1.Quantity));
                                    cmd.Parameters.Add(new SqlParameter("@iNum", -s1.Amount));
                                    cmd.Parameters.Add(new SqlParameter("@cBatch", s1.BatchCode));
                                    cmd.Parameters.Add(new SqlParameter("@cItemCode", s1.ProjectCode));
                                    // Row number within the warehouse header, from the running
                                    // counter above.
                                    cmd.Parameters.Add(new SqlParameter("@irowno", tempSeq));
                                    cmd.Parameters.Add(new SqlParameter("@PickID", s1.PickID));
                                    if (s1.cFree1 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree1", s1.cFree1));
                                    }
                                    if (s1.cFree2 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree2", s1.cFree2));
                                    }
                                    if (s1.cFree3 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree3", s1.cFree3));
                                    }
                                    if (s1.cFree4 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree4", s1.cFree4));
                                    }

                                    if (s1.cFree5 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree5", s1.cFree5));
                                    }
                                    if (s1.cFree6 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree6", s1.cFree6));
                                    }
                                    if (s1.cFree7 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree7", s1.cFree7));
                                    }

                                    if (s1.cFree8 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree8", s1.cFree8));
                                    }
                                    if (s1.cFree9 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree9", s1.cFree9));
                                    }
                                    if (s1.cFree10 == "")
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        cmd.Parameters.Add(new SqlParameter("@cFree10", s1.cFree10));
                                    }

                                    cmd.CommandText = sqlstr;
                                    try
                                    {

                                        int r = cmd.ExecuteNonQuery();
                                        if (r <= 0)
                                        {
                                            log.Error("生成材料出库单表体失败，受影响行数<=0；");
                                            throw new Exception("生成材料出库单表体失败，受影响行数<=0；");
                                        }
                                    }
                                    catch (Exception e1)
                                    {
                                        log.Error("生成材料出库单表体失败" + sqlstr, e1);
                                        throw new Exception("生成材料出库单表体失败 " + sqlstr, e1);
                                    }
                                    #endregion 生成领料单表体
                                    #region 委外子件已领数量 
                                    // The material's issued quantity moves by the negated request
                                    // quantity, as the red issue row and the receipt row do.
                                    sqlstr = @"update OM_MOMaterials set iSendQTY=isnull(iSendQTY,0)+" + (-s1.Quantity) + " where MOMaterialsID=@PickID ";
                                    // Zero updated rows, meaning an unknown PickID, raises the
                                    // write-back error.
                                    ExecuteWithParameters(sqlstr, cmd, "回写委外子件已领数量失败！", new SqlParameter("@PickID", s1.PickID));
                                    //处理控制数量误差可能存在的辅计量余数
                                    sqlstr = @"select isnull(iSendQTY,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from OM_MOMaterials a
                        LEFT JOIN (select sum(iNum) NiNum,ipesodid from rdrecords11 GROUP BY ipesodid) b on a.MOMaterialsID=b.ipesodid
                        where  a.MOMaterialsID=@PickID";
                                    dtrdr = QueryWithParameters(sqlstr, cmd, new SqlParameter("@PickID", s1.PickID));
                                    if (dtrdr != null && dtrdr.Rows.Count > 0)
                                    {
                                        foreach (DataRow dtrowss in dtrdr.Rows)
                                        {
                                            if (Convert.ToDecimal(dtrowss["fOutQuantity"].ToString()) == Convert.ToDecimal(dtrowss["iQuantity"].ToString())
                                                && Convert.ToDecimal(dtrowss["iNum"].ToString()) != 0
                                                && Convert.ToDecimal(dtrowss["SiNum"].ToString()) != 0)
                                            {
                                                // The leftover is added to the issue row just
                                                // written, whose AutoID is still tempOutssID at this
                                                // point.
                                                sqlstr = @"Update rdrecords11 set iNum=isnull(iNum,0)+(" + dtrowss["SiNum"].ToString() + ") where autoid='" + tempOutssID.ToString() + "' ";
                                                s.Amount = Convert.ToDecimal(s.Amount.ToString("0.00")) + Convert.ToDecimal(dtrowss["SiNum"].ToString());
                                                DBHelper.CmdExecuteNonQuery(sqlstr, cmd, "辅计量余数处理失败！");
                                            }
                                        }
                                    }
                                    #endregion 委外子件已领数量
                                    #region 更新现存量
                                    // Uses the issue header and row IDs; quantity and amount go in
                                    // with the request's own sign.
                                    if (item.UpdateStock)
                                    {
                                        vouchKey.cBustypeUN = "领料";
                                        vouchKey.cVouchTypeUN = "11";
                                        vouchKey.TableName = "IA_ST_UnAccountVouch11";
                                        //总数量
                                        DBHelper.UpdateCurrentStockCCGC(cmd, s1.InvCode, s1.WHCode, s1.BatchCode, s1.Quantity, iscurrinum == "1" ? s1.Amount : 0, s1.cFree1, s1.cFree2, s1.cFree3, s1.cFree4, s1.cFree5, s1.cFree6, s1.cFree7, s1.cFree8, s1.cFree9, s1.cFree10, "", vouchKey, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, tempOutSsID, tempOutssID);
                                    }
                                    #endregion 更新现存量
                                    #region 接口返回内容生成
                                    // Each inserted row appends its header ID, so an ID can
                                    // repeat; duplicates are harmless inside the SQL IN list.
                                    IDs1 = IDs1 + "\'" + tempOutSsID.ToString() + "\',";
                                    #endregion 接口返回内容生成
                                    // The next backflush row of this detail takes the next lower
                                    // AutoID.
                                    tempOutssID--;
                                }
                            }
                            #endregion 委外倒冲
                            #region 接口返回内容生成
                            // Assigned, not appended: every detail of a bill writes the same
                            // receipt header ID.
                            IDss1 = "\'" + tempOutID.ToString() + "\',";
                            #endregion 接口返回内容生成
                            // The next detail takes the next lower receipt row AutoID.
                            tempOutsID--;
                        }
                        #endregion 入库单表体
                        #region 构建返回json
                        // Without any backflush lines, {1} is '' so the third result set (issue
                        // rows) comes back empty but keeps its columns.
                        if (detailNum == 0)
                        {

                            sqlstr = @"  select DISTINCT a.ID as ID,a.ID as IDs,a.cCode  as ORCVTCode ,a.cVenCode,d.cVenName,a.cOrderCode as OOCode, 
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
                            // {0} is the receipt header ID, {1} the issue header IDs (or '' when
                            // there are none); each issue row's IDSS is the receipt row of its
                            // order line.
                            sqlstr = string.Format(sqlstr, IDss1.TrimEnd(','), "''");
                            // Merge adds this bill's result sets to those from earlier bills and
                            // work points.
                            if (FinalBills != null)
                            {
                                FinalBills.Merge(DBHelper.SQlReturnDataSet(sqlstr, cmd));
                            }
                            else
                            {
                                FinalBills = DBHelper.SQlReturnDataSet(sqlstr, cmd);
                            }
                        }
                        else
                        {
                            sqlstr = @"  select DISTINCT a.ID as ID,a.ID as IDs,a.cCode  as ORCVTCode ,a.cVenCode,d.cVenName,a.cOrderCode as OOCode, 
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
                            // IDs1 is empty when no row of this bill had a PickID; '' then keeps
                            // the IN list valid.
                            if (IDs1.TrimEnd(',') == "")
                            {
                                sqlstr = string.Format(sqlstr, IDss1.TrimEnd(','), "''");
                            }
                            else
                            {
                                sqlstr = string.Format(sqlstr, IDss1.TrimEnd(','), IDs1.TrimEnd(','));
                            }
                            if (FinalBills != null)
                            {
                                FinalBills.Merge(DBHelper.SQlReturnDataSet(sqlstr, cmd));
                            }
                            else
                            {
                                FinalBills = DBHelper.SQlReturnDataSet(sqlstr, cmd);
                            }
                        }
                        // With backflush lines, receipt rows nest under headers by IDs and issue
                        // rows nest under receipt rows by IDSS. An issue row's IDSS is the highest
                        // receipt AutoID of its order line, so with rows 1000 and 999 on one line,
                        // both lines' issue rows fall under 1000.
                        if (detailNum != 0)
                        {
                            strjson = JSON.DataSetToJson(FinalBills, "details", "IDs", "detailss", "IDSS");
                        }
                        else
                        {
                            strjson = JSON.DataSetToJson(FinalBills, "details", "IDs");//ID用于子表父表
                        }

                        // Leaves the shared command in plain-text mode with no parameters for the
                        // next bill.
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                        #endregion 构建结果
                    }
                    #endregion
                    //提交事务
                    cmd.Transaction.Commit();
                }
                catch (Exception ee)
                {

                    //事务回滚
                    if (cmd.Transaction != null)
                        cmd.Transaction.Rollback();
                    // The rollback only covers this work point; work points committed earlier stay
                    // written. Only the message is passed on, without the inner exception.
                    log.Error(ee.Message);
                    throw new Exception(ee.Message);

                }
                finally
                {
                    // Each work point's connection is closed and disposed whether it committed or
                    // failed.
                    if (conn.State == ConnectionState.Open) conn.Close(); //关闭数据库连接
                    conn.Dispose();
                }
            }
            // Holds the JSON from the last bill processed, which covers all accumulated result
            // sets.
            return strjson;
          

        }

        /// <summary>
        /// Runs a parameterised query on the shared command, so it reads inside the open
        /// transaction and sees rows already inserted by it.
        /// </summary>
        private static DataTable QueryWithParameters(string sql, SqlCommand cmd, params SqlParameter[] parameters)
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            // Clears whatever the previous statement left before binding this query's parameters.
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            DataTable dt = new DataTable();
            // The adapter opens nothing itself; it uses the command's already open connection and
            // transaction.
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                da.Fill(dt);
            }
            // Clearing afterwards detaches the passed parameters, so the next statement starts
            // empty.
            cmd.Parameters.Clear();
            // Never null: a query with no matches returns an empty table.
            return dt;
        }

        /// <summary>
        /// Runs a write on the shared command and turns zero affected rows into an exception
        /// carrying errorMessage, which rolls back the work point.
        /// </summary>
        private void ExecuteWithParameters(string sql, SqlCommand cmd, string errorMessage, params SqlParameter[] parameters)
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            int r = cmd.ExecuteNonQuery();
            // Parameters are cleared before the count check, so the command is left empty even
            // when the method throws.
            cmd.Parameters.Clear();
            if (r <= 0)
            {
                log.Error(errorMessage);
                throw new Exception(errorMessage);
            }
        }
    }
}
