/*
 * Writes receipt vouchers with negated quantities for outsourcing orders, and one material issue
 * voucher per material warehouse, into the ERP database of each work point, then returns the
 * created vouchers as JSON. Bills are grouped by WorkPoint; each group runs on its own connection
 * and transaction, and every statement goes through one shared SqlCommand whose parameter list is
 * cleared and refilled per step. For each bill the method reserves IDs and inserts the rdrecord01
 * header from the OM_MOMain order and the rdrecord11 headers. Then, per detail, it writes the
 * rdrecords01 row, the order write-backs, optional stock changes and one rdrecords11 row per
 * material of the order line. Result queries over the new header IDs are merged into one DataSet,
 * which is serialized after each bill. QueryTable and ExecuteChecked wrap the shared command for
 * reads and for updates that must touch a row.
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
    /// <summary>
    /// 委外入库单
    /// 按委外订单生成采购入库单（委外加工），并按仓库生成倒冲材料出库单
    /// </summary>
    public partial class OutsourcingReceiveDoc
    {
        public string CreateOutsourcingReceiveDocByPOTnew(List<LANTAVIAOutsourcingReceiveDoc> Bills)
        {
            // z carries the rdrecord11 header ID in use. It is set when each warehouse header is
            // created, and again for each material row, to the header whose warehouse matches that
            // material.
            int z = 0;
            // poststr is overwritten after every processed bill, so the value returned is the
            // serialization made over the DataSet as it stood after the last bill of the last work
            // point.
            string poststr = "";
            string command = string.Empty;
            // odcode, oodetailid and wid are declared outside every loop. They keep the values of
            // the last order-line lookup that returned a row and feed the inventory mismatch check
            // and its message.
            string odcode = "";
            string oodetailid = "";
            // wids and caiguiids collect quoted, comma-terminated ID lists that are spliced into
            // the IN clauses of the result query; both are emptied at the start of each bill.
            string wids = "";
            string wid = "";
            // j holds the rdrecords01 AutoID of the detail being written. row is reused as a
            // count: first of the bill's details for the ID reservation, later of the material
            // rows of an order line.
            int j = 0, row = 0, n = 0;
            // IRowNo is the irowno given to the current rdrecords11 row, taken from the seq
            // counter of the warehouse entry that row belongs to.
            int IRowNo = 0;
            string caiguiids = "";
            // ds stays null until the first result query. Every later result is merged into it,
            // across bills and across work points.
            DataSet ds = null;
            // One VouchKey instance is shared by every stock update. Its three fields are
            // rewritten before each call because the receipt row and the material rows need
            // different values.
            VouchKey vouchkey = new VouchKey();

            // Starting with real instances keeps conn and cmd non-null when the catch and finally
            // blocks read them, even if building or opening the first connection fails.
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            // An empty list throws before any connection is opened.
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // The whole list is passed to LogInfo once, before any connection is opened or any
            // bill is checked.
            LogInfo(Bills);
            // Bills are grouped by WorkPoint. Each group gets its own connection, formatted from
            // connString, and a single transaction.
            foreach (var Worlplindex in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    // The connection string is built from the shared connString value and the work
                    // point, so each work point group reaches the database chosen for it.
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, Worlplindex));
                    conn.Open(); //连接数据库 添加事务 打开事务                 
                    // Every insert, update and query below runs in this transaction through cmd.
                    // This includes the ID and code reservations made by the DBHelper calls that
                    // receive cmd, so they are undone together with the vouchers on rollback.
                    SqlTransaction transaction = conn.BeginTransaction();
                    // A fresh command per work point lets its Transaction point at the transaction
                    // of the connection just opened instead of the one of an earlier group.
                    cmd = new SqlCommand();
                    cmd.Transaction = transaction;
                    cmd.Connection = conn;
                    // The full list is scanned for each work point. A bill is visited once per
                    // distinct WorkPoint but processed only in the group that matches its own
                    // value.
                    foreach (LANTAVIAOutsourcingReceiveDoc r in Bills)
                    {
                        // These accumulators are reset per bill.
                        j = 0;
                        caiguiids = "";
                        wids = "";
                        if (r.WorkPoint != Worlplindex)
                        {
                            continue;
                        }
                        //如果账套的自动生成单据开关（公共设置—参数设置）是是，先检查U8的账套选项
                        if (isArrange == "是" && !DBHelper.IsInventoryConsolidation(cmd, r.WorkPoint))
                        {
                            // The throw happens inside the try. It rolls back the whole work
                            // point, including bills of the same group that were already written
                            // before this one.
                            throw new Exception("U8正在整理现存量，请稍后再试");
                        }
                        // WorkPoint must contain '_'. The second segment is used as the ERP
                        // database name, and a value without '_' throws IndexOutOfRangeException.
                        string[] str = r.WorkPoint.Split(new char[] { '_' });
                        string ERPDB = str[1];
                        LANTAVIAUserInfo UserInfo = new LANTAVIAUserInfo();
                        // The user record is looked up per bill from r.User. Its UserName becomes
                        // handler and maker on both voucher kinds and the closer when order lines
                        // are closed.
                        UserInfo = DBHelper.GetPersonInfo(r.User, cmd);
                        // TCRNALL and TCRNA must each hold three '~'-separated parts: the
                        // receive/dispatch type, the document number rule, and the template.
                        string[] Tcstr = TCRNALL.Split(new char[] { '~' });
                        // TCRN is passed to GetRDCode to obtain the receive/dispatch category code
                        // written as cRdCode on the receipt header.
                        string TCRN = Tcstr[0];
                        string TCRNCODE = Tcstr[1];//单据号规则
                        // RDtempld is the template passed to GetAllCode when the receipt header
                        // and detail IDs are reserved.
                        string RDtempld = Tcstr[2];
                        string[] Tcstrs = TCRNA.Split(new char[] { '~' });
                        // The second configuration string serves the same three roles for the
                        // material issue vouchers. TCRNs gives their category, TCRNCODEs their
                        // number rule, and RD11templd their ID reservations.
                        string TCRNs = Tcstrs[0];
                        string TCRNCODEs = Tcstrs[1];
                        string RD11templd = Tcstrs[2];
                        // RDcode and RDcode1 are the card numbers from the two number rules. Each
                        // is used to build voucher codes through GetAllRDCode and to look up the
                        // default template of its voucher kind.
                        string RDcode = DBHelper.GetCardNumber(TCRNCODE, cmd);
                        string RDcode1 = DBHelper.GetCardNumber(TCRNCODEs, cmd);
                        // row counts the bill's details, so the single reservation below covers
                        // every rdrecords01 row that the second detail loop writes for this bill.
                        row = r.details.Count;
                        // This reserves one header ID and `row` detail IDs for
                        // rdrecord01/rdrecords01. Detail AutoIDs are used from iChildId downward,
                        // because iChildId1 is decremented per detail. For example, iChildId 500
                        // with three details gives AutoIDs 500, 499 and 498.
                        Dictionary<string, int> DicGetID = DBHelper.GetAllCode(ERPDB, RDtempld, row.ToString(), r.WorkPoint, cmd);//可以同时生成 RDRecords01表开始自动编号、rdrecords11的开始自动编号

                        //声明两个变量，用来装RDRecords01表本次开始自动编号、rdrecord11的开始自动编号
                        int iFatherId = DicGetID["iFatherId"], iFatherId1 = Convert.ToInt32(iFatherId.ToString()),
                            iChildId = DicGetID["iChildId"], iChildId1 = Convert.ToInt32(iChildId.ToString());

                        // date is only passed, as a string, into GetAllRDCode. The dates stored on
                        // the vouchers come from the @GETDATE parameter chosen further down.
                        DateTime date;
                        //得到单据号 日期、仓库、货位、二级审核人都可以为空
                        date = DateTime.Now;
                        // Header numbers are produced inside the open transaction, so a rollback
                        // also discards these reservations as far as they are stored in this
                        // database.
                        string rdrdcode = DBHelper.GetRDCode(TCRN, cmd);//收发类别=采购入库单 rdcode
                        // RDCode becomes cCode of the receipt header. It is also reused as
                        // cBusCode on every material issue header of this bill, which ties both
                        // voucher kinds together. The user argument is the fixed "admin" rather
                        // than the bill's user.
                        string RDCode = DBHelper.GetAllRDCode(RDcode, date.ToString(), "admin", rdrdcode, r.WorkPoint, cmd);//收发单代码

                        // VT_ids holds the default template of the receipt card. It is overwritten
                        // with the issue template inside the warehouse loop, after the receipt
                        // header has already used it.
                        string VT_ids = DBHelper.GetDefaultTemplate(RDcode, cmd);


                        // These three strings stay empty unless an agreement row qualifies in the
                        // loop below, and an empty value is later sent as NULL.
                        string iCreditPeriod = string.Empty;
                        string dCreditStart = string.Empty;
                        string dGatheringDate = string.Empty;
                        // This derives credit terms from the vendor's agreement, found through the
                        // arrival voucher. lz is the end of the current month when ilzfs=1;
                        // otherwise it is the arrival date plus iPLNum days. dz adds dblZQNum days
                        // to that. For example, an arrival date of day 1 with iPLNum 5 and
                        // dblZQNum 30 gives lz on day 6 and dz 30 days after that.
                        command = @"select  a.cCode,a.iLZYJ,a.iLZFS,iPLNum,dblZQNum,c.dDate,
                        (case when ilzfs=1 then dateadd(day,-day(getdate()),dateadd(month,1,getdate())) else DATEADD(day,isnull(iPLNum,0),c.dDate) end)
                         lz,DATEADD(day,isnull(dblZQNum,0),DATEADD(day,isnull(iPLNum,0),c.dDate)) dz 
                        from 
                        (select b.cVenPUOMProtocol,a.cvencode,a.dDate,a.cCode from PU_ArrivalVouch a
                        left join Vendor b on a.cvencode=b.cvencode
                        where  a.cCode=@ODNCode
                        ) c 
                        left join AA_Agreement a on a.cCode=c.cVenPUOMProtocol

                        ";
                        // A null ODNCode is sent as an empty string. This normally finds no
                        // arrival voucher, so the credit fields stay empty.
                        DataTable dtArrivalVouch = QueryTable(cmd, command, new SqlParameter("@ODNCode", (object)r.ODNCode ?? ""));
                        if (dtArrivalVouch != null && dtArrivalVouch.Rows.Count > 0)
                        {
                            foreach (DataRow row1 in dtArrivalVouch.Rows)
                            {
                                // Terms are kept only for iLZYJ 10 with iLZFS 0 or 1. If several
                                // rows match, the last one wins. If none match, the three strings
                                // stay empty and are written as NULL.
                                if (row1["iLZYJ"].ToString() == "10" & (row1["iLZFS"].ToString() == "0" | row1["iLZFS"].ToString() == "1"))
                                {
                                    string cCode = row1["cCode"].ToString();
                                    // The query columns are taken as strings. dblZQNum becomes the
                                    // credit period, lz the credit start and dz the gathering
                                    // date, and SQL Server converts them when the header is
                                    // inserted.
                                    iCreditPeriod = row1["dblZQNum"].ToString();
                                    dCreditStart = row1["lz"].ToString();
                                    dGatheringDate = row1["dz"].ToString();
                                }
                                else if (row1["cCode"].ToString() == "")
                                {
                                    string cCode = row1["cCode"].ToString();
                                }
                            }
                        }

                        // 委外ERP为采购入库单
                        command = @"INSERT INTO dbo.RdRecord01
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
                        // The command is shared by every statement, so its parameter list is
                        // emptied before this statement's own parameters are added.
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SqlParameter("@ID", iFatherId1));
                        // The receipt header takes its warehouse from the bill. The material issue
                        // headers use the warehouses of the order's materials instead.
                        cmd.Parameters.Add(new SqlParameter("@cWhCode", r.WHCode));
                        cmd.Parameters.Add(new SqlParameter("@cCode", RDCode));
                        cmd.Parameters.Add(new SqlParameter("@cHandler", UserInfo.UserName));
                        cmd.Parameters.Add(new SqlParameter("@cMaker", UserInfo.UserName));

                        cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ids));
                        cmd.Parameters.Add(new SqlParameter("@RdCode", rdrdcode));
                        // A null order code is sent as an empty string. That matches no OM_MOMain
                        // row and so ends in the zero-row exception below.
                        cmd.Parameters.Add(new SqlParameter("@OOCode", (object)r.OOCode ?? ""));


                        // An empty string means no credit term was found, so NULL is written
                        // instead of an empty value.
                        if (iCreditPeriod == string.Empty)
                        {
                            cmd.Parameters.Add(new SqlParameter("@iCreditPeriod", DBNull.Value));
                        }
                        else
                        {
                            cmd.Parameters.Add(new SqlParameter("@iCreditPeriod", iCreditPeriod));
                        }
                        if (dCreditStart == string.Empty)
                        {
                            cmd.Parameters.Add(new SqlParameter("@dCreditStart", DBNull.Value));
                        }
                        else
                        {
                            cmd.Parameters.Add(new SqlParameter("@dCreditStart", dCreditStart));
                        }
                        if (dGatheringDate == string.Empty)
                        {
                            cmd.Parameters.Add(new SqlParameter("@dGatheringDate", DBNull.Value));
                        }
                        else
                        {
                            cmd.Parameters.Add(new SqlParameter("@dGatheringDate", dGatheringDate));
                        }

                        // The @GETDATE value chosen here feeds dDate, dVeriDate, dnmaketime and
                        // dnverifytime of the header. The rdrecord11 header repeats the same rule.
                        if (IsTimeREP == "1")
                        {
                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                {
                                    // If the replacement date is in the current month and already
                                    // past, the voucher is dated the first day of the next month.
                                    // For example, a replacement date on day 10 becomes day 1 of
                                    // the following month: AddDays(1-10) lands on day 1, then
                                    // AddMonths(1).
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                }
                                else
                                {
                                    // A replacement date later in the current month is not used.
                                    // For example, on day 5 with a replacement date of day 20, the
                                    // voucher gets the current time.
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                }

                            }
                            else
                            {
                                // An earlier month uses
                                // the current time; otherwise the replacement date itself is used.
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
                            // With replacement switched off, the current local time is used,
                            // formatted to the second, for all four date columns of the header.
                            cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                        }
                        cmd.CommandText = command;

                        // The zero-row exception thrown inside this try is caught by the catch
                        // below and rethrown with the SQL text. The caller therefore sees the
                        // SQL-bearing message, not the row-count one.
                        try
                        {
                            // Zero rows means no OM_MOMain row matched OOCode. This is turned into
                            // an exception, so the work point's transaction rolls back.
                            if (cmd.ExecuteNonQuery() <= 0)
                            {
                                log.Error("委外采购入库单表头失败，受影响行数<=0；");
                                throw new Exception("委外采购入库单表头失败，受影响行数<=0；");
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error("委外采购入库单表头失败！SQL：\r\n" + command, ex);
                            throw new Exception("委外采购入库单表头失败！SQL：\r\n" + command, ex);
                        }
                        // This lists the distinct warehouses of the order's materials. Each
                        // warehouse receives one material issue header.
                        List<Entity.WH> wh = new List<Entity.WH>();
                        //按仓库生成材料出库单表头
                        foreach (LANTAVIAOutsourcingReceiveDocs r1 in r.details)
                        {
                            // The lookup is keyed by the order line ID from the request, so only
                            // materials of that line contribute warehouses.
                            command = @" SELECT a.ccode,c.cInvCode,b.MODetailsID,c.cWhCode
                            FROM dbo.OM_MOMain a   
                            left join OM_MODetails b on a.MOID=b.moid
                            left join OM_MOMaterials c on b.MODetailsID=c.MoDetailsID
                             WHERE b.MODetailsID=@MODetailsID";
                            // The lookup returns one row per material of the order line, and each
                            // material's warehouse is added to the list.
                            DataTable dtom = QueryTable(cmd, command, new SqlParameter("@MODetailsID", (object)r1.OODetailID ?? ""));
                            if (dtom != null && dtom.Rows.Count > 0)
                            {
                                row = dtom.Rows.Count;
                                foreach (DataRow dr in dtom.Rows)
                                {
                                    Entity.WH newId = new Entity.WH();

                                    // A NULL warehouse column turns into an empty string through
                                    // ToString, which is then treated like any other warehouse
                                    // code.
                                    newId.WHCODE = dr["cWhCode"].ToString();
                                    newId.seq = 0;
                                    // A warehouse code is added only once. seq starts at 0 for row
                                    // numbering.
                                    if (wh.Count != 0)
                                    {
                                        // noupdata counts the entries whose code equals the new
                                        // one. The comparison is ordinal and case-sensitive, so
                                        // codes that differ only in case count as different
                                        // warehouses.
                                        int noupdata = 0;

                                        foreach (var item in wh)
                                        {

                                            if (item.WHCODE == newId.WHCODE)
                                            {
                                                noupdata++;
                                            }
                                        }
                                        // The entry is added only when no existing entry had the
                                        // same code.
                                        if (noupdata == 0)
                                        {
                                            wh.Add(newId);
                                        }
                                    }
                                    else
                                    {
                                        // The first warehouse of the bill is added without
                                        // comparison because the list is still empty.
                                        wh.Add(newId);
                                    }
                                }
                            }

                            if (wh != null)
                            {
                                foreach (Entity.WH w in wh)
                                {
                                    // Each warehouse gets one freshly reserved rdrecord11 header
                                    // ID. It is kept in w.ID so that backflush rows can later find
                                    // their header by warehouse code.
                                    DicGetID = DBHelper.GetAllCode(ERPDB, RD11templd, "1", r.WorkPoint, cmd);
                                    // iChildId briefly carries the reserved header ID. The value
                                    // is copied into iChildId2 and z before iChildId is
                                    // overwritten with the child ID.
                                    iChildId = DicGetID["iFatherId"];
                                    int iChildId2 = Convert.ToInt32(iChildId.ToString());
                                    z = iChildId2;
                                    iChildId = DicGetID["iChildId"];
                                    //得到单据号 日期、仓库、货位、二级审核人都可以为空
                                    date = DateTime.Now;
                                    // rdrdcode is reused for the issue category. The receipt
                                    // header has already been inserted with the receipt value, so
                                    // that value is no longer needed.
                                    rdrdcode = DBHelper.GetRDCode(TCRNs, cmd);//收发类别=材料出库单 rdcode
                                    // Each issue header gets its own voucher code built from the
                                    // issue card number.
                                    string RDCode11 = DBHelper.GetAllRDCode(RDcode1, date.ToString(), "admin", rdrdcode, r.WorkPoint, cmd);//收发单代码
                                    VT_ids = DBHelper.GetDefaultTemplate(RDcode1, cmd);
                                    //生成 材料出库单表头
                                    command = @"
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
                                    cmd.Parameters.Add(new SqlParameter("@ID", z));
                                    // cBusCode stores the receipt code RDCode, linking this issue
                                    // header to the receipt header of the same bill.
                                    cmd.Parameters.Add(new SqlParameter("@cBusCode", RDCode));
                                    cmd.Parameters.Add(new SqlParameter("@cWhCode", w.WHCODE));
                                    cmd.Parameters.Add(new SqlParameter("@cCode", RDCode11));
                                    cmd.Parameters.Add(new SqlParameter("@cHandler", UserInfo.UserName));
                                    cmd.Parameters.Add(new SqlParameter("@cMaker", UserInfo.UserName));

                                    cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ids));
                                    // bredvouch is 1 on the issue header, while the receipt header
                                    // writes 0 in the same column.
                                    cmd.Parameters.Add(new SqlParameter("@bredvouch", "1"));
                                    cmd.Parameters.Add(new SqlParameter("@cRdCode", rdrdcode));
                                    cmd.Parameters.Add(new SqlParameter("@OOCode", (object)r.OOCode ?? ""));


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
                                    cmd.CommandText = command;
                                    // As with the receipt header, a zero-row result is caught and
                                    // rethrown with the SQL text appended, which rolls back the
                                    // work point.
                                    try
                                    {
                                        if (cmd.ExecuteNonQuery() <= 0)
                                        {
                                            log.Error("生成成品入库单表体失败，受影响行数<=0；");
                                            throw new Exception("生成成品入库单表体失败，受影响行数<=0；");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Error("生成成品入库单表体失败！SQL：\r\n" + command, ex);
                                        throw new Exception("生成成品入库单表体失败！SQL：\r\n" + command, ex);
                                    }
                                    // Store the header ID on the warehouse entry. The backflush
                                    // loop matches on WHCODE to read it back as z.
                                    w.ID = iChildId2;
                                }
                            }

                        }
                        // This second pass over the details writes the receipt rows. Every
                        // warehouse header of this bill now exists, so each material row can find
                        // its header ID in wh.
                        foreach (LANTAVIAOutsourcingReceiveDocs s in r.details)
                        {
                            // Validates the ten free items of the detail before anything is
                            // inserted for it.
                            DBHelper.ISCFREE(s.cFree1,
     s.cFree2,
     s.cFree3,
     s.cFree4,
     s.cFree5,
     s.cFree6,
     s.cFree7,
     s.cFree8,
     s.cFree9,
     s.cFree10, cmd);
                            // The order code, row number and inventory code read here are used in
                            // the mismatch message and check below.
                            command = "SELECT b.cCode,a.iVouchRowNo,a.cInvCode  FROM dbo.OM_MODetails a INNER JOIN\r\n                                dbo.OM_MOMain b ON b.MoId = a.MoId WHERE a.MODetailsID = @MODetailsID";
                            DataTable dt = QueryTable(cmd, command, new SqlParameter("@MODetailsID", (object)s.OODetailID ?? ""));
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                // Only the first row is read. Its code and row number are used
                                // only for the mismatch message and the inventory code check
                                // below.
                                odcode = dt.Rows[0]["cCode"].ToString();
                                oodetailid = dt.Rows[0]["iVouchRowNo"].ToString();
                                wid = dt.Rows[0]["cInvCode"].ToString();
                            }
                            // A batch-managed item must carry a batch code, and an item without
                            // batch management must carry none. Either mismatch aborts the whole
                            // work point.
                            if (DBHelper.bInvBatch(s.InvCode, cmd))
                            {
                                if (s.BatchCode == "")
                                {
                                    log.Error("该物料：" + s.InvCode + "已启用批次，请重新填写！");
                                    throw new Exception("该物料：" + s.InvCode + "已启用批次，请重新填写！");
                                }
                            }
                            else  //未启用批次应该不能填批号
                            {
                                if (s.BatchCode != "")
                                {
                                    log.Error("该物料：" + s.InvCode + "未启用批次，请重新填写！");
                                    throw new Exception("该物料：" + s.InvCode + "未启用批次，请重新填写！");
                                }
                            }
                            // The item must equal the inventory code on the source order line. wid
                            // keeps the previous detail's value if the lookup returns no row.
                            if (wid != s.InvCode)
                            {
                                // The message names the order code and that order's row number
                                // rather than the request's Sequence.
                                throw new Exception("该物料：" + s.InvCode + "与源头委外订：" + odcode + "行" + oodetailid + "编码不一致！");
                            }
                            // j takes the reserved AutoID for this detail. The same value later
                            // keys the remainder update and the stock call for this row.
                            j = iChildId1;

                            // With an arrival voucher code, the row links to the arrival detail
                            // through ODNCode and ODNSequence and takes cItemCode from the order
                            // line. Without one, iArrsId is empty, prices are 0, and the project
                            // code comes from the request.
                            if (r.ODNCode != "")
                            {
                                // The scalar subquery finds the arrival detail by voucher code and
                                // row number; if it returned more than one row, SQL Server would
                                // raise an error that the catch rethrows. iProcessFee is the
                                // order's unit price times the negated quantity, so price 2 and
                                // quantity 5 give -10, and iProcessCost is the unit price itself.
                                // iUnitCost, iPrice and iAPrice are not listed and take the
                                // table's defaults.
                                command = @"INSERT INTO dbo.rdrecords01
          ( AutoID ,ID ,cInvCode ,iQuantity ,iNum,
            iFlag ,iSQuantity ,iSNum ,iMoney ,
            cDefine22 ,cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,
            cItem_class ,cItemCode ,iOMoDID ,fACost ,cName  ,iNQuantity ,
            chVencode ,iArrsId ,iOriTaxCost ,iOriCost ,iOriMoney ,iOriTaxPrice ,
            ioriSum ,iTaxRate ,iTaxPrice ,iSum ,bTaxCost ,cPOID ,iMatSettleState ,
            iBillSettleCount ,bLPUseFree ,iOriTrackID ,bCosting ,cbarvcode ,
            iExpiratDateCalcu ,iordertype ,isotype ,irowno ,bgift,cBatch,iProcessFee, iProcessCost,
            cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10 )
  SELECT @AutoID,@ID1,@cInvCode,@iQuantity,@iNum,
        0,0,0,0,
        a.cDefine22,a.cDefine23,a.cDefine24,a.cDefine25,a.cDefine26,a.cDefine27,
        a.cItem_class,a.cItemCode,a.MODetailsID,null,a.cItemName,a.iQuantity,
        @VenCode,(select autoid from PU_ArrivalVouchs a left join PU_ArrivalVouch b on a.ID=b.ID where b.cCode=@ODNCode and a.ivouchrowno=@ODNSequence),null,null,null,null,
        null,a.iPerTaxRate,null,null,1,d.ccode,0,
        0,0,0,1,'',
        0,0,0,@irowno,0,@cBatch,a.iNatUnitPrice * @iQuantity,a.iNatUnitPrice ,
        @cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
  FROM dbo.OM_MODetails a
  INNER JOIN dbo.OM_MOMain d ON a.MOID=d.MOID
   where a.MODetailsID=@MODetailsID
";
                            }
                            else
                            {
                                // Without an arrival voucher, iUnitCost, iPrice and iAPrice are
                                // set to 0, iArrsId is an empty string and cItemCode comes from
                                // the request. The remaining columns, including the negated
                                // iProcessFee, follow the arrival branch.
                                command = @"INSERT INTO dbo.rdrecords01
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
        a.cItem_class,@cItemCode,a.MODetailsID,null,a.cItemName,a.iQuantity,
        @VenCode,'',null,null,null,null,
        null,a.iPerTaxRate,null,null,1,d.ccode,0,
        0,0,0,1,'',
        0,0,0,@irowno,0,@cBatch,a.iNatUnitPrice * @iQuantity,a.iNatUnitPrice ,
        @cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
  FROM dbo.OM_MODetails a
  INNER JOIN dbo.OM_MOMain d ON a.MOID=d.MOID
   where a.MODetailsID=@MODetailsID
";
                            }

                            //表体
                            cmd.Parameters.Clear();
                            // AutoID is the reserved child ID for this detail. Details of one bill
                            // get consecutive descending values because iChildId1 is decremented
                            // at the end of each pass.
                            cmd.Parameters.Add(new SqlParameter("@AutoID", j));
                            // Every receipt row of the bill points at the single header ID
                            // iFatherId1 reserved earlier.
                            cmd.Parameters.Add(new SqlParameter("@ID1", iFatherId1));
                            cmd.Parameters.Add(new SqlParameter("@cInvCode", s.InvCode));
                            // The receipt row stores the negated quantity. For example, Quantity 5
                            // is stored as -5. The stock update below passes the same sign.
                            cmd.Parameters.Add(new SqlParameter("@iQuantity", -s.Quantity));
                            // An Amount of zero is stored as NULL. Any other value is negated and
                            // rounded to two decimals, so 3.456 becomes "-3.46".
                            if (s.Amount == 0M)
                            {
                                cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@iNum", (-s.Amount).ToString("0.00")));
                            }

                            // irowno is copied from the request's Sequence rather than computed,
                            // so the row numbers on the voucher are whatever the caller sent.
                            cmd.Parameters.Add(new SqlParameter("@irowno", s.Sequence));
                            cmd.Parameters.Add(new SqlParameter("@cBatch", s.BatchCode));
                            // Both insert texts receive every parameter. Only the no-arrival
                            // insert reads @cItemCode, and only the arrival insert reads @ODNCode
                            // and @ODNSequence; SQL Server accepts parameters that the statement
                            // text never references.
                            cmd.Parameters.Add(new SqlParameter("@cItemCode", s.ProjectCode));
                            cmd.Parameters.Add(new SqlParameter("@VenCode", r.VenCode));
                            cmd.Parameters.Add(new SqlParameter("@ODNCode", (object)r.ODNCode ?? ""));
                            cmd.Parameters.Add(new SqlParameter("@ODNSequence", (object)s.ODNSequence ?? ""));
                            cmd.Parameters.Add(new SqlParameter("@MODetailsID", (object)s.OODetailID ?? ""));
                            // An empty free item is written as NULL rather than as an empty
                            // string. The same rule applies to cFree1 through cFree10 and to the
                            // material rows.
                            if (s.cFree1 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree1", s.cFree1));
                            }
                            if (s.cFree2 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree2", s.cFree2));
                            }
                            if (s.cFree3 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree3", s.cFree3));
                            }
                            if (s.cFree4 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree4", s.cFree4));
                            }
                            if (s.cFree5 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree5", s.cFree5));
                            }
                            if (s.cFree6 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree6", s.cFree6));
                            }
                            if (s.cFree7 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree7", s.cFree7));
                            }
                            if (s.cFree8 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree8", s.cFree8));
                            }
                            if (s.cFree9 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree9", s.cFree9));
                            }
                            if (s.cFree10 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree10", s.cFree10));
                            }
                            cmd.CommandText = command;
                            try
                            {
                                // Zero rows here means the MODetailsID matched no order line. The
                                // catch rethrows with the SQL text, and the work point rolls back.
                                if (cmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("委外采购入库单表体失败，受影响行数<=0；");
                                    throw new Exception("委外采购入库单表体失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("委外采购入库单表体失败！SQL：\r\n" + command, ex);
                                throw new Exception("委外采购入库单表体失败！SQL：\r\n" + command, ex);
                            }
                            //入库数量强控
                            command = @"UPDATE a SET freceivedqty=ISNULL(freceivedqty,0)-" + s.Quantity.ToString() + @" 
                                FROM  dbo.OM_MODetails a 
left join Inventory b on a.cInvCode=b.cInvCode
                                WHERE a.MODetailsID=@MODetailsID and ISNULL(freceivedqty,0)-" + s.Quantity.ToString() + @">0  ";
                            // The quantity is concatenated into the SQL text, and the return
                            // is taken off the received quantity only while what stays received
                            // is above zero. If no row is updated, ExecuteChecked throws and the
                            // transaction rolls back. For example, with freceivedqty 60, a
                            // return of 30 updates the row to 30, while a return of 60 reaches 0
                            // and throws.
                            ExecuteChecked(cmd, command,
                                "入库数量已超过订单行数量！！", new SqlParameter("@MODetailsID", (object)s.OODetailID ?? ""));

                            //辅助计量单位余数转换成基本计量单位余数
                            command = "select isnull(freceivedqty,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from OM_MODetails a\r\n                        LEFT JOIN (select sum(iNum) NiNum,iOMoDID from rdrecords01 GROUP BY iOMoDID) b on a.MODetailsID=b.iOMoDID\r\n                        where  a.MODetailsID=@MODetailsID";
                            // The order quantity is compared against freceivedqty after this
                            // receipt's update, so the remainder step only runs on the receipt
                            // that completes the line.
                            DataTable dtco = QueryTable(cmd, command, new SqlParameter("@MODetailsID", (object)s.OODetailID ?? ""));
                            if (dtco != null && dtco.Rows.Count > 0)
                            {
                                foreach (DataRow row1 in dtco.Rows)
                                {
                                    if (Convert.ToDecimal(row1["fOutQuantity"].ToString()) == Convert.ToDecimal(row1["iQuantity"].ToString()))
                                    {
                                        // Both the order line's auxiliary quantity and the
                                        // remainder must be nonzero, so lines kept without
                                        // auxiliary quantities skip the update.
                                        if (Convert.ToDecimal(row1["iNum"].ToString()) != 0 && Convert.ToDecimal(row1["SiNum"].ToString()) != 0)
                                        {
                                            // This runs once the line is fully received. It adds
                                            // the auxiliary-unit remainder, order iNum minus the
                                            // sum of iNum already posted in rdrecords01, to the
                                            // row just inserted (AutoID j), so the auxiliary
                                            // totals match the order. For example, order iNum
                                            // 10.00 with 9.99 posted gives SiNum 0.01, added to
                                            // this row. The same remainder is added to s.Amount,
                                            // and the later backflush reads s.Amount.
                                            command = "Update rdrecords01 set iNum=isnull(iNum,0)+(" + row1["SiNum"].ToString() + ") where autoid='" + j.ToString() + "' ";
                                            // s.Amount is first rounded to two places, then the
                                            // remainder is added; Amount 3.456 with a remainder of
                                            // 0.01 becomes 3.47.
                                            s.Amount = Convert.ToDecimal(s.Amount.ToString("0.00")) + Convert.ToDecimal(row1["SiNum"].ToString());
                                            DBHelper.CmdExecuteNonQuery(command, cmd, "辅计量余数处理失败！");
                                        }
                                    }
                                }
                            }
                            // Closing needs iReceivedQTY plus freceivedqty to equal the order
                            // quantity. The affected-row count is not checked, so a line that does
                            // not qualify stays open without an error.
                            if (r.IsFillClose)
                            {
                                command =
                                    @"update OM_MODetails set cbCloser=@cbCloser,dbCloseTime =GETDATE(),dbCloseDate=CONVERT(NVARCHAR(15),GETDATE(),23) where   
                                MODetailsID =@MODetailsID and isnull(iReceivedQTY,0)+isnull(freceivedqty,0)=iQuantity
";
                                cmd.Parameters.Clear();
                                // A null user name is sent as an empty string in cbCloser.
                                cmd.Parameters.Add(new SqlParameter("@cbCloser", (object)UserInfo.UserName ?? ""));
                                cmd.Parameters.Add(new SqlParameter("@MODetailsID", (object)s.OODetailID ?? ""));
                                cmd.CommandText = command;
                                cmd.ExecuteNonQuery();
                            }
                            // Stock is touched only when the bill asks for it. The voucher rows
                            // and order write-backs are written either way.
                            if (r.UpdateStock)
                            {

                                // These fields are reset for every detail because the material
                                // stock updates of the previous detail left issue values in the
                                // shared VouchKey.
                                vouchkey.cBustypeUN = "委外加工";
                                vouchkey.cVouchTypeUN = "01";
                                vouchkey.TableName = "IA_ST_UnAccountVouch01";

                                // Stock is changed by the negated quantity. Auxiliary quantity is
                                // passed only when iscurrinum is "1"; otherwise 0. iFatherId1 and
                                // j tie the change to this header and row.
                                DBHelper.UpdateCurrentStockCCGC(cmd,
                                    s.InvCode, r.WHCode,
                                    s.BatchCode, -(Decimal)s.Quantity, iscurrinum == "1" ? -s.Amount : 0, s.cFree1, s.cFree2,
                                    s.cFree3,
                                    s.cFree4, s.cFree5, s.cFree6, s.cFree7, s.cFree8, s.cFree9, s.cFree10,
                                    "", vouchkey, "", "", "", "",
                                    0, 0, 0, 0, 0, 0, 0, 0, iFatherId1, j);
                            }
                            #region
                            if (wh != null)
                            {
                                n = 0;
                                //倒冲领料单
                                command = @" 
                                 SELECT c.MOMaterialsID,c.cInvCode,e.dnmaketime, d.iQuantity Quantity, d.iNum
Amount, d.cBatch BatchCode, c.cFree1,c.cFree2,c.cFree3,c.cFree4,c.cFree5,c.cFree6,c.cFree7,c.cFree8,c.cFree9,c.cFree10,c.cWhCode
FROM dbo.OM_MOMain a
 left join OM_MODetails b on a.MOID = b.moid
 left join OM_MOMaterials c on b.MODetailsID = c.MoDetailsID
 left join rdrecords11 d on d.AutoID = (select top 1 d1.AutoID from rdrecords11 d1 left join rdrecord11 e1 on d1.id = e1.id where d1.iOMoMID = c.MOMaterialsID order by e1.dnmaketime desc)
 left join rdrecord11 e on d.id = e.id
 WHERE b.MODetailsID = @MODetailsID order by e.dnmaketime desc";
                                DataTable dtom1 = QueryTable(cmd, command, new SqlParameter("@MODetailsID", (object)s.OODetailID ?? ""));
                                if (dtom1 != null && dtom1.Rows.Count > 0)
                                {
                                    // row now counts the material rows, so one reserved ID is
                                    // available for each row written below.
                                    row = dtom1.Rows.Count;
                                    // This reserves detail IDs for the material rows. They are
                                    // used from iChildId downward, and iChildId2 is decremented
                                    // after each row.
                                    DicGetID = DBHelper.GetAllCode(ERPDB, RD11templd, row.ToString(), r.WorkPoint, cmd);

                                    // This iChildId2 is local to the block. It starts at the
                                    // reserved child ID and counts down as material rows are
                                    // written; with three materials and a start of 800, the rows
                                    // get 800, 799 and 798.
                                    iChildId = DicGetID["iChildId"];
                                    int iChildId2 = Convert.ToInt32(iChildId.ToString());
                                    n++;
                                    // The backflush quantities are the negated receipt values,
                                    // carried into every material row below. For example, Quantity
                                    // 5 and Amount 2 give quam -5 and num -2.
                                    decimal cumquan = -s.Quantity;
                                    decimal cumnum = -s.Amount;

                                    decimal quam, num;
                                    // quam and num are reset from the fixed values on each pass,
                                    // so every material row of this detail gets the same quantity
                                    // and amount.
                                    foreach (DataRow dr in dtom1.Rows)
                                    {
                                        quam = cumquan;
                                        num = cumnum;

                                        // wh was filled from the same order line's materials, so
                                        // each material's warehouse is normally present. If none
                                        // matched, z and IRowNo would keep their previous values.
                                        foreach (Entity.WH newId in wh)
                                        {
                                            if (newId.WHCODE == dr["cWhCode"].ToString())
                                            {
                                                z = newId.ID;
                                                // seq counts rows per warehouse header, so irowno
                                                // runs 1, 2, 3 and so on within each material issue
                                                // voucher.
                                                IRowNo = newId.seq + 1;
                                                // seq is not reset between details. If two materials
                                                // sit in warehouse A and one in B, the first detail
                                                // gives A rows 1 and 2 and B row 1, and the next
                                                // detail continues with A rows 3 and 4.
                                                newId.seq = newId.seq + 1;
                                            }
                                        }

                                        // The row takes its links from the material. invcode is
                                        // the finished item of the line, ipesodid and iOMoMID are
                                        // the material ID, and iOMoDID is the line ID. ipesotype
                                        // is '6' and cpesocode holds the order code, and
                                        // iNQuantity repeats the negated quantity.
                                        command = @"INSERT INTO dbo.rdrecords11
                                ( AutoID,ID ,cInvCode,iQuantity ,cBatch ,iNum,
                                iFlag ,cItemCode ,cName ,iNQuantity ,iMPoIds ,
                                bLPUseFree ,iOriTrackID ,bCosting ,bVMIUsed ,cmocode ,
                                invcode ,imoseq ,iopseq ,iExpiratDateCalcu ,iorderdid ,
                                iordertype ,isotype ,ipesodid ,ipesotype ,cpesocode ,
                                ipesoseq ,irowno ,bcanreplace ,iposflag,iOMoDID,
                                iOMoMID,comcode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)

                                SELECT distinct
                                @AutoID,@ID,a.cInvCode,@iQuantity,@cBatch,@iNum,
                                0,null,null,@iQuantity,NULL,
                                0,0,1,0,NULL,
                                b.cInvCode,NULL,NULL,0,0,
                                0,0,a.MOMaterialsID,'6',c.cCode,
                                NULL, @irowno,0,NULL,b.MODetailsID,
                                a.MOMaterialsID,c.cCode,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
                                FROM dbo.OM_MOMaterials a
                                INNER JOIN dbo.OM_MODetails b ON a.MoDetailsID=b.MODetailsID
                                INNER JOIN dbo.OM_MOMain c ON b.MOID=c.MOID
                                WHERE a.MOMaterialsID=@MOMaterialsID";
                                        cmd.Parameters.Clear();
                                        // AutoID comes from the range reserved for this detail's
                                        // material rows and is decremented after each row.
                                        cmd.Parameters.Add(new SqlParameter("@AutoID", iChildId2));
                                        // z is the header of the material's own warehouse, found
                                        // in the wh loop above, so rows of different warehouses
                                        // land on different issue vouchers.
                                        cmd.Parameters.Add(new SqlParameter("@ID", z));
                                        cmd.Parameters.Add(new SqlParameter("@iQuantity", quam));
                                        cmd.Parameters.Add(new SqlParameter("@iNum", num));
                                        // The batch comes from the most recent earlier issue of
                                        // this material, not from the receipt detail's BatchCode.
                                        cmd.Parameters.Add(new SqlParameter("@cBatch", dr["BatchCode"].ToString()));
                                        cmd.Parameters.Add(new SqlParameter("@irowno", IRowNo));
                                        // The material row is keyed by MOMaterialsID. The DISTINCT
                                        // select inserts at most one row per call.
                                        cmd.Parameters.Add(new SqlParameter("@MOMaterialsID", dr["MOMaterialsID"].ToString()));
                                        // Empty free items of the material row are written as
                                        // NULL, matching the rule used for the receipt row.
                                        if (dr["cFree1"].ToString() == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree1", dr["cFree1"].ToString()));
                                        }
                                        if (dr["cFree2"].ToString() == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree2", dr["cFree2"].ToString()));
                                        }
                                        if (dr["cFree3"].ToString() == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree3", dr["cFree3"].ToString()));
                                        }
                                        if (dr["cFree4"].ToString() == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree4", dr["cFree4"].ToString()));
                                        }
                                        if (dr["cFree5"].ToString() == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree5", dr["cFree5"].ToString()));
                                        }
                                        if (dr["cFree6"].ToString() == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree6", dr["cFree6"].ToString()));
                                        }
                                        if (dr["cFree7"].ToString() == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree7", dr["cFree7"].ToString()));
                                        }
                                        if (dr["cFree8"].ToString() == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree8", dr["cFree8"].ToString()));
                                        }
                                        if (dr["cFree9"].ToString() == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree9", dr["cFree9"].ToString()));
                                        }
                                        if (dr["cFree10"].ToString() == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree10", dr["cFree10"].ToString()));
                                        }
                                        cmd.CommandText = command;
                                        try
                                        {
                                            // Zero rows means the MOMaterialsID was not found,
                                            // which aborts the transaction.
                                            if (cmd.ExecuteNonQuery() <= 0)
                                            {
                                                log.Error("生成材料出库单表体失败，受影响行数<=0；");
                                                throw new Exception("生成材料出库单表体失败，受影响行数<=0；");
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            log.Error("生成材料出库单表体失败" + command, ex);
                                            throw new Exception("生成材料出库单表体失败 " + command, ex);
                                        }
                                        // The backflush quantity is negated back to positive, then
                                        // concatenated into the SQL to lower the issued quantity.
                                        // For example, quam -5 takes 5 off iSendQTY.
                                        command = @"update OM_MOMaterials set iSendQTY=isnull(iSendQTY,0)-" + (-quam).ToString() + " where MOMaterialsID='" + dr["MOMaterialsID"].ToString() + "' ";
                                        DBHelper.CmdExecuteNonQuery(command, cmd, "回写委外子件已领数量失败！");


                                        //辅助计量单位余数转换成基本计量单位余数
                                        command = "select isnull(iSendQTY,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from OM_MOMaterials a\r\n                        LEFT JOIN (select sum(iNum) NiNum,ipesodid from rdrecords11 GROUP BY ipesodid) b on a.MOMaterialsID=b.ipesodid\r\n                        where  a.MOMaterialsID='" + dr["MOMaterialsID"].ToString() + "'";
                                        DataTable dtco1 = DBHelper.SQlReturnData(command, cmd);
                                        if (dtco1 != null && dtco1.Rows.Count > 0)
                                        {
                                            foreach (DataRow row1 in dtco1.Rows)
                                            {
                                                // The remainder step runs only when the material's
                                                // iSendQTY, after the write-back above, equals its
                                                // required quantity.
                                                if (Convert.ToDecimal(row1["fOutQuantity"].ToString()) == Convert.ToDecimal(row1["iQuantity"].ToString()))
                                                {
                                                    if (Convert.ToDecimal(row1["iNum"].ToString()) != 0 && Convert.ToDecimal(row1["SiNum"].ToString()) != 0)
                                                    {
                                                        // This does the same remainder step for the material
                                                        // line: order iNum minus the sum of rdrecords11.iNum
                                                        // grouped by ipesodid. It is applied to the material
                                                        // row just written (AutoID iChildId2) and also added
                                                        // to s.Amount.
                                                        command = "Update rdrecords11 set iNum=isnull(iNum,0)+(" + row1["SiNum"].ToString() + ") where autoid='" + iChildId2.ToString() + "' ";
                                                        // cumnum was fixed before the loop, so adding the
                                                        // remainder to s.Amount here does not change the
                                                        // amount written on the remaining material rows of
                                                        // this detail.
                                                        s.Amount = Convert.ToDecimal(s.Amount.ToString("0.00")) + Convert.ToDecimal(row1["SiNum"].ToString());
                                                        DBHelper.CmdExecuteNonQuery(command, cmd, "辅计量余数处理失败！");
                                                    }
                                                }
                                            }
                                        }

                                        // Material stock changes follow the same UpdateStock
                                        // switch as the receipt row.
                                        if (r.UpdateStock)
                                        {
                                            // The shared VouchKey is switched to issue values
                                            // here. The next detail resets it to receipt values
                                            // before its own stock call.
                                            vouchkey.cBustypeUN = "领料";
                                            vouchkey.cVouchTypeUN = "11";
                                            vouchkey.TableName = "IA_ST_UnAccountVouch11";
                                            // Stock for the material is reduced in the warehouse
                                            // of that material line, with the header ID z and the
                                            // row AutoID iChildId2.
                                            DBHelper.UpdateCurrentStockCCGC(cmd,
                                                dr["cInvCode"].ToString(), dr["cWhCode"].ToString(),
                                              dr["BatchCode"].ToString(), -quam, iscurrinum == "1" ? -num : 0, dr["cFree1"].ToString(), dr["cFree2"].ToString()
                                                                    , dr["cFree3"].ToString(), dr["cFree4"].ToString(), dr["cFree5"].ToString(), dr["cFree6"].ToString(), dr["cFree7"].ToString(), dr["cFree8"].ToString(), dr["cFree9"].ToString(), dr["cFree10"].ToString(),
                                                                    "", vouchkey, "", "", "", "",
                                                                    0, 0, 0, 0, 0, 0, 0, 0, z, iChildId2);


                                        }


                                        // Collect the quoted rdrecord11 IDs for the result query.
                                        // Trailing commas are trimmed before use.
                                        wids += "'" + z.ToString() + "',";
                                        // Stepping down keeps each material row of this
                                        // reservation on its own AutoID.
                                        iChildId2--;
                                    }

                                }

                            }

                            #endregion
                            // Holds the quoted rdrecord01 header ID that the result query filters
                            // on.
                            caiguiids = "'" + iFatherId1.ToString() + "',";
                            // Step to the next reserved detail AutoID, counting down.
                            iChildId1--;

                        }
                        #region
                        if (wh == null)
                        {
                            command = @"  select DISTINCT a.ID as ID,a.ID as IDs,a.cCode  as ORCVTCode ,a.cVenCode,d.cVenName,a.cOrderCode as OOCode, 
                       a.cMaker as CreateUser,dnmaketime as CreateDateTime,cHandler as Checker,dnverifytime as CheckDateTime,a.cWhCode WhCode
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
                            // IDSS, the receipt row of the issue row's order line, links the
                            // detail sets in the JSON.
                            command = string.Format(command, caiguiids.TrimEnd(','), "''");
                            if (ds != null)
                            {
                                ds.Merge(DBHelper.SQlReturnDataSet(command, cmd));
                            }
                            else
                            {
                                ds = DBHelper.SQlReturnDataSet(command, cmd);
                            }
                        }
                        else
                        {
                            // Three result sets are returned: the receipt headers listed in
                            // caiguiids, their rows, and the issue rows listed in wids. In the
                            // third set, IDSS is the highest AutoID among this bill's receipt rows
                            // for the same order line, which matches the AutoID that the second
                            // set gives for that receipt row.
                            command = @"  select DISTINCT a.ID as ID,a.ID as IDs,a.cCode  as ORCVTCode ,a.cVenCode,d.cVenName,a.cOrderCode as OOCode, 
                       a.cMaker as CreateUser,dnmaketime as CreateDateTime,cHandler as Checker,dnverifytime as CheckDateTime,a.cWhCode WhCode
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



  select DISTINCT a.ID as IDs,b.AutoID as DetailID, j.MODetailsID as SourceDetailID,b.irowno as Sequence ,a.cCode as MRCVCode,b.cInvCode as InvCode ,--b.iordercode,
CAST((select max(e.AutoID) from rdrecords01 e where e.iOMoDID=b.iOMoDID and e.ID in ({0})) as char) IDSS,b.iQuantity Quantity,b.iNum Amount,isnull(b.cItemCode,'') ProjectCode,isnull(b.cbatch,'') cBatch,'' version ,'' brand,
isnull(b.cFree1,'') as cFree1,isnull(b.cFree2,'') as cFree2,isnull(b.cFree3,'') as cFree3,isnull(b.cFree4,'') as cFree4,isnull(b.cFree5,'') as cFree5,
isnull(b.cFree6,'') as cFree6,isnull(b.cFree7,'') as cFree7,isnull(b.cFree8,'') as cFree8,isnull(b.cFree9,'') as cFree9,isnull(b.cFree10,'') as cFree10,
a.cWhCode WhCode,b.irowno  TransSequence,a.cCode TransCode, a.ID as ID,h.MOMaterialsID PickID,k.cCode SourceCode,j.iVouchRowNo SourceSequence
                           from rdrecord11 a
                            left join rdrecords11 b on a.ID=b.ID
left join rdrecords01 bh on bh.autoid='{2}'
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode                          
                            left join OM_MOMaterials h on b.iOMoMID=h.MOMaterialsID
left join OM_MODetails j on j.MODetailsID=h.MODetailsID
left join OM_MOMain k on k.MOID =h.MOID 
                           where  a.ID in ({1})
";
                            // With no backflush rows, an empty quoted string is passed so that IN
                            // ('') stays valid SQL and returns nothing.
                            if (wids.TrimEnd(',') == "")
                            {

                                command = string.Format(command, caiguiids.TrimEnd(','), "''", j);
                            }
                            else
                            {
                                // wids may list the same header ID several times when several
                                // materials share a warehouse, and the IN clause returns each
                                // header's rows once per ID all the same.
                                command = string.Format(command, caiguiids.TrimEnd(','), wids.TrimEnd(','), j);
                            }
                            // The result tables have no primary keys, so DataSet.Merge appends
                            // rows. ds ends up holding the rows of every bill processed so far,
                            // across work points, in the same three tables.
                            if (ds != null)
                            {
                                ds.Merge(DBHelper.SQlReturnDataSet(command, cmd));
                            }
                            else
                            {
                                ds = DBHelper.SQlReturnDataSet(command, cmd);
                            }
                        }
                        #endregion

                        // ds collects result sets from every bill and work point through Merge.
                        // The string returned at the end is the serialization made after the last
                        // bill.
                        poststr = JSON.DataSetToJson(ds, "details", "IDs", "detailss", "IDSS");
                        // Resetting the command type and clearing the parameters lets the next
                        // bill start from a plain text command with an empty parameter list.
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                    }

                    // Each work point commits on its own. A failure in a later work point does not
                    // undo work points that are already committed.
                    cmd.Transaction.Commit();
                    //提交事务

                }
                catch (Exception ex)
                {
                    //发生异常,回调事务,进行事务的回滚!
                    if (cmd.Transaction != null) cmd.Transaction.Rollback();
                    // Only the message text is logged and passed on to the caller.
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // The connection is closed and disposed whether the commit succeeded or not.
                    if (conn.State == ConnectionState.Open)
                    {
                        // Close is skipped if the connection never opened, while Dispose runs in
                        // every case.
                        conn.Close();
                    }
                    conn.Dispose();
                }
            }

            // The empty-list check at the start guarantees at least one bill was processed before
            // this point is reached, so poststr holds the last serialization.
            return poststr; 
        }

        /// <summary>
        /// This runs a parameterized query on the shared command inside the current transaction.
        /// Parameters are cleared before and after, so a leftover parameter never leaks into the
        /// next statement.
        /// </summary>
        private DataTable QueryTable(SqlCommand cmd, string sql, params SqlParameter[] parameters)
        {
            // Clearing first drops parameters left by the previous statement, so only the ones
            // passed here are sent with this query.
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            cmd.CommandText = sql;
            DataTable dt = new DataTable();
            // The adapter runs cmd itself, so the query keeps cmd's transaction. SqlClient rejects
            // commands on a connection with a pending local transaction if their Transaction
            // property is unset.
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                da.Fill(dt);
            }
            // Clearing afterwards keeps these parameters out of the next statement that reuses
            // cmd.
            cmd.Parameters.Clear();
            return dt;
        }

        /// <summary>
        /// This executes a statement on the shared command and throws with the given message when
        /// no row is affected. It is used as a guard for conditional UPDATEs.
        /// </summary>
        private void ExecuteChecked(SqlCommand cmd, string sql, string message, params SqlParameter[] parameters)
        {
            // The shared command is cleared and loaded with only this statement's parameters, as
            // in QueryTable.
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(parameters);
            cmd.CommandText = sql;
            // count is the number of affected rows. For the conditional update of received
            // quantity it is 0 when the WHERE condition filters the order line out.
            int count = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            // The parameters are cleared before the check, so a throw here leaves the shared
            // command empty for the caller's rollback path.
            if (count <= 0)
            {
                log.Error(message);
                throw new Exception(message);
            }
        }
    }
}
