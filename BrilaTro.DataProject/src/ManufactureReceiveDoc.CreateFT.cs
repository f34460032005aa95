/*
 * Generates finished-goods receipt records that spread a posted quantity of an 05-class item over
 * the production-order allocations that used it. Bills are handled one plant (WorkPoint) at a
 * time, each on its own connection and transaction. Within a plant, bills are merged by plant,
 * department and item. Each merged line reads a cut-off time from ICSFT, resets it to now,
 * collects the allocations from receipts verified since that time, and shares its quantity and
 * amount out by each order line's qualified received quantity. Every share becomes its own
 * rdrecord10 header and rdrecords10 row, raises the allocation's IssQty, can update current stock
 * and may close the order line. The created records are read back, merged across lines and plants,
 * and returned as JSON.
 */
using BrilaTro.Common;
using BrilaTro.Entity;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace BrilaTro.DataProject
{
    public partial class ManufactureReceiveDoc
    {
        #region --------------------------生成入库单的代码----------------------------

        /// <summary>
        /// 生成产成品入库单
        /// </summary>
        public string CreateManufactureReceiveDocFT(List<LANTAVIAManufactureReceiveDocam> Bills)
        {
            // Rebuilt for each merged line, with one entry per allocation found for it. Each entry
            // carries its order code, allocation id, quantity share (bl), amount share (bla) and
            // the count of entries with the same order code (NUMBER).
            List<FTMO> FTMOs = new List<FTMO>();

            // Despite its name, holds the ICSFT DateTime value read for the current line. It is
            // the lower bound on verify time when searching receipts, and an empty value means no
            // cut-off was stored.
            string MDeptCode = "";

            // Collects the read-back headers and rows of every line at every plant; it stays null
            // until the first line finishes.
            DataSet dataset = null;
            int ID = 0;
            string sql = string.Empty;
            // Comma-separated, quoted header IDs created for the current line. It is reset at the
            // start of each line and used in the final read-back IN clause.
            string autoids = "";

            // Shared by every stock update in this call; its three fields are set again before
            // each UpdateCurrentStockCCGC call.
            VouchKey vouchKey = new VouchKey();

            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            // An empty list is rejected before any connection is opened.
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // One pass per distinct WorkPoint, each with its own connection and transaction. A
            // plant commits at the end of its own pass, so if a later plant fails, the earlier
            // plants' inserts and updates stay committed while the exception propagates.
            foreach (var item in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    // DBHelper.ConnectionStringFor picks the database from connString and the
                    // plant, so every statement in this pass runs against that plant's database.
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, item));
                    conn.Open();
                    SqlTransaction transaction = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = transaction;
                    cmd.Connection = conn;

                    // Every bill's DepCode is overwritten from the user lookup on this plant's
                    // connection, not only this plant's bills. Only this plant's merged lines are
                    // used afterwards, and the other plants' values are set again on their own
                    // pass.
                    foreach (var Info in Bills)
                    {
                        LANTAVIAUserInfo LANTAVIAUserInfo = new LANTAVIAUserInfo();
                        LANTAVIAUserInfo = DBHelper.GetPersonInfo(Info.User, cmd);
                        Info.DepCode = LANTAVIAUserInfo.DepCode;

                    }
                    // Bills with the same WorkPoint, DepCode and InvCode are merged into one line
                    // whose Quantity is the sum. For example, bills of 3 and 4 for the same item
                    // and department become one line of 7. The merge is rebuilt from the original
                    // bills on every plant pass.
                    List<LANTAVIAManufactureReceiveDocam> LANTAVIAManufactureReceiveDocams = new List<LANTAVIAManufactureReceiveDocam>();
                    foreach (LANTAVIAManufactureReceiveDocam item1 in Bills)
                    {
                        if (LANTAVIAManufactureReceiveDocams.Exists(x => x.WorkPoint == item1.WorkPoint && x.DepCode == item1.DepCode && x.InvCode == item1.InvCode))
                        {
                            LANTAVIAManufactureReceiveDocams.Find(x => x.WorkPoint == item1.WorkPoint && x.DepCode == item1.DepCode && x.InvCode == item1.InvCode).Quantity += item1.Quantity;
                        }
                        else
                        {
                            // The first bill of a group is deep-copied through a JSON round trip,
                            // so adding later quantities to the copy leaves the caller's bills
                            // unchanged. All other fields of the merged line come from that first
                            // bill only, including User, Amount, BatchCode and the free items.
                            LANTAVIAManufactureReceiveDocams.Add(JsonConvert.DeserializeObject<LANTAVIAManufactureReceiveDocam>(JsonConvert.SerializeObject(item1)));
                        }
                    }
                    foreach (var head in LANTAVIAManufactureReceiveDocams)
                    {
                        autoids = "";
                        // Lines of other plants are skipped here and handled on their own pass.
                        if (item == (head.WorkPoint))
                        {
                            // When isArrange is 是, the line is refused while
                            // DBHelper.IsInventoryConsolidation reports false for this plant.
                            if (isArrange == "是")
                            {
                                if (!DBHelper.IsInventoryConsolidation(cmd, head.WorkPoint))
                                {
                                    throw new Exception("U8正在整理现存量，请稍后再试");
                                }
                            }

                            // Only item codes that start with 05 are accepted. A code shorter than
                            // two characters makes Substring throw before this message is reached.
                            if (head.InvCode.Substring(0, 2) !="05")
                            {
                                throw new Exception("请确认料：" + head.InvCode + ",是否为05分类！");
                            }
                            LANTAVIAUserInfo LANTAVIAUserInfo = new LANTAVIAUserInfo();
                            // The department used for ICSFT, for the receipt search and for the
                            // header comes from the merged line's User, which is the first bill of
                            // the group.
                            LANTAVIAUserInfo = DBHelper.GetPersonInfo(head.User, cmd);
                            // ICSFT holds a cut-off time per item and department; the DateTime
                            // value of the first matching row is used.
                            sql = "select * from ICSFT  where InvCode='" + head.InvCode.Replace("'", "''") + "' and MDeptCode='" + LANTAVIAUserInfo.DepCode + "'";

                            DataTable dt = DBHelper.SQlReturnData(sql, cmd);
                            MDeptCode = "";
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                MDeptCode = dt.Rows[0]["DateTime"].ToString();
                            }
                            
                            // Without a stored cut-off time the line cannot be shared out, and the
                            // whole plant's transaction is rolled back.
                            if (MDeptCode=="")
                            {
                                throw new Exception("请确认料：" + head.InvCode + ",部门：" + LANTAVIAUserInfo.DepCode + ",是否维护日期！");
                            }


                            // The cut-off is moved to the current time inside the transaction, so
                            // the next run only looks at receipts verified after this one. If a
                            // later step fails, the rollback restores the old value. DateTime.Now
                            // is concatenated in its default string form, so the stored text
                            // follows the current culture.
                            sql = "update  ICSFT" +
                                          " set DateTime='"+DateTime.Now+ "'" +
                                          "  where  InvCode='" + head.InvCode.Replace("'", "''") + "' and MDeptCode='" + LANTAVIAUserInfo.DepCode + "'";
                            DBHelper.CmdExecuteNonQuery(sql, cmd, "时间卡控失效！");

                            string allid = "";
                            FTMOs = new List<FTMO>();
                            // Finds production orders in the user's department that received
                            // non-05 items with a verify time at or after the cut-off. Each order
                            // must also have an allocation of this line's item with ProductType
                            // other than 1. Rows are grouped by order, sequence, allocation, item
                            // and department.
                            sql =
                                @"
select mo.MoCode,modl.SortSeq,modl.MDeptCode,mc.AllocateId ,mc.InvCode,sum(a.iQuantity) as qty
from rdrecords10 a join rdrecord10 b on b.ID = a.ID
left join mom_order mo on mo.MoCode = a.cmocode 
left join mom_orderdetail modl on modl.MoId = mo.MoId and modl.CloseUser is null and modl.InvCode = a.cInvCode
left join mom_moallocate mc on mc.MoDId = modl.MoDId and mc.InvCode = '" + head.InvCode.Replace("'", "''") + @"' and mc.ProductType <> 1

where b.dnverifytime  >= '"+ MDeptCode + "' and a.cInvCode not like '05%' and mc.AllocateId is not null and modl.MDeptCode = '" + LANTAVIAUserInfo.DepCode + @"'

group by mo.MoCode,modl.SortSeq,mc.AllocateId ,mc.InvCode,modl.MDeptCode


";
                            dt = DBHelper.SQlReturnData(sql, cmd);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dt.Rows)
                                {
                                    FTMO FTMO = new FTMO();
                                    FTMO.MOCODE = dr["mocode"].ToString();
                                    // allid builds the quoted, comma-separated allocation list
                                    // used by both IN clauses of the ratio query; its values come
                                    // from the database, not from the bills.
                                    allid += "'" + dr["AllocateId"].ToString() + "',";
                                    FTMO.ALLID = dr["AllocateId"].ToString();
                                    FTMO.NUMBER = 0;
                                    FTMOs.Add(FTMO);
                                }
                            }
                            else
                            {
                                // No matching receipt since the cut-off leaves nothing to share
                                // the quantity over, so the line fails.
                                throw new Exception("时间内不存在当前料：" + head.InvCode + "，未有相关订单！");
                            }

                            // Running sum of the shares actually assigned. It is compared with the
                            // line's Quantity afterwards to correct rounding.
                            decimal bl = 0;
                            // For each allocation, b.qty is its order line's QualifiedInQty and
                            // sumqty is the total over all listed allocations. bl is that ratio
                            // times the line's Quantity, rounded to two places, and bla is the
                            // same ratio times Amount as DECIMAL(18,2). For example, qualified
                            // quantities of 2 and 6 with Quantity 10 give shares of 2.5 and 7.5.
                            sql = @"select b.mocode,b.SortSeq,b.qty,sumqty,AllocateId,ROUND((b.qty/sumqty)*" + head.Quantity.ToString() + @", 2) bl,CONVERT(DECIMAL(18,2),(b.qty/sumqty)*" + head.Amount.ToString() + @") bla   from 
 (
select DISTINCT a.mocode,b.SortSeq,c.AllocateId,c.invcode,b.QualifiedInQty qty from mom_order a left join mom_orderdetail b on a.moid =b.moid
left join mom_moallocate c on b.modid=c.modid
where AllocateId in (" +allid.TrimEnd(',')+@"))b 
left join(
select DISTINCT sum(b.QualifiedInQty) sumqty from mom_order a left join mom_orderdetail b on a.moid =b.moid
left join mom_moallocate c on b.modid=c.modid
where AllocateId in (" + allid.TrimEnd(',') + @"))a on a.sumqty>0";
                            dt = DBHelper.SQlReturnData(sql, cmd);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dt.Rows)
                                {
                                    foreach (FTMO fTMO in FTMOs)
                                    {
                                        if (fTMO.ALLID == dr["AllocateId"].ToString())
                                        {
                                            // A share that rounds to zero is raised to 0.01, so
                                            // every allocation gets a detail row with a positive
                                            // quantity. This can push the sum above Quantity,
                                            // which the correction below handles.
                                            if (Convert.ToDecimal(dr["bl"].ToString())== 0)
                                            {
                                                fTMO.bl = Convert.ToDecimal(0.01);
                                            }
                                            else
                                            {
                                                fTMO.bl = Convert.ToDecimal(dr["bl"].ToString());
                                            }
                                            fTMO.bla = Convert.ToDecimal(dr["bla"].ToString());
                                            // bl adds up the adjusted share of every entry matched
                                            // by AllocateId.
                                            bl += Convert.ToDecimal(fTMO.bl);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                throw new Exception("时间内不存在当前料：" + head.InvCode + "，未有相关订单！");
                            }
                            int f = 0;
                            // Rounding or the 0.01 floor can leave the sum of shares off the
                            // line's Quantity. For example, three equal order lines with Quantity
                            // 10 give 3.33 each, summing to 9.99, and the missing 0.01 goes to the
                            // first entry, making it 3.34.
                            if (bl != head.Quantity)
                            {
                                if (head.Quantity- bl > 0)
                                {
                                    FTMOs[0].bl += head.Quantity - bl;
                                }
                                else
                                {
                                    // When the shares exceed Quantity, the excess is taken from
                                    // the first entry that stays above zero after the subtraction,
                                    // and from that entry only; f stops the loop. For example,
                                    // Quantity 5 with raw shares 5.00 and 0 becomes 5.00 and 0.01
                                    // after the floor, and the excess of 0.01 brings the first
                                    // entry down to 4.99. If no entry can absorb the excess, the
                                    // shares stay as they are.
                                    foreach (FTMO fTMO in FTMOs)
                                    {
                                        if (f == 1)
                                        {
                                            break;
                                        }
                                        if (fTMO.bl+ (head.Quantity - bl) > 0)
                                        {
                                            f++;
                                            fTMO.bl += (head.Quantity - bl);
                                        }
                                        
                                    }
                                }
                            }
                            

                            // The ERP database name is the part of WorkPoint after the first
                            // underscore. A WorkPoint without an underscore makes the index throw.
                            string ERPDB = head.WorkPoint.Split('_')[1];
                            // CRNALL holds three ~-separated values, taken in order as rvcode,
                            // rvtspromCode and voutId. Fewer than three parts makes the indexing
                            // throw.
                            var crnall = CRNALL.Split('~');
                            var rvcode = crnall[0];
                            var rvtspromCode = crnall[1];
                            var voutId = crnall[2];
                            // The card number feeds both the default template (VT_ID on the
                            // header) and the document code generation below.
                            var cardNumber = DBHelper.GetCardNumber(rvtspromCode, cmd);
                            var vt_id = DBHelper.GetDefaultTemplate(cardNumber, cmd);
                            var RdCode = DBHelper.GetRDCode(rvcode, cmd);
                            // Sets each entry's NUMBER to the count of entries that share its
                            // order code. For example, entries for orders A, A and B get 2, 2 and
                            // 1. With n entries the nested loop runs n×n times.
                            foreach (var head1 in FTMOs)
                            {
                                foreach (var item1 in FTMOs)
                                {
                                    if (head1.MOCODE == item1.MOCODE)
                                    {
                                        item1.NUMBER++;
                                    }
                                }
                            }
                            string json = JsonConvert.SerializeObject(FTMOs);
                            log.Info("集合：" + json);
                            int ruw = 0;
                            int dc = 0;
                            int ird = 0;
                            // Entries are processed grouped by order code, in the order the codes
                            // first appear; within a group they keep their list order.
                            foreach (string item1 in FTMOs.Select(t => t.MOCODE).Distinct().ToList())
                            {
                                ruw = 0;
                                foreach (var FTMO in FTMOs)
                                {
                                    // ruw restarts for each order code but counts every entry
                                    // scanned, whether it matches or not. The irowno written is
                                    // therefore the entry's one-based position in the whole list:
                                    // with entries A, B, A, the second A gets 3.
                                    ruw++;
                                    if (FTMO.MOCODE == item1)
                                    {
                                        ID = 0;
                                        // NUMBER+1 is passed as the third argument of
                                        // DBHelper.GetAllCode. The returned iFatherId becomes the
                                        // header ID (dc) and iChildId becomes the detail AutoID
                                        // (ird). A new pair is requested for each entry, so every
                                        // allocation gets its own header.
                                        ID = FTMO.NUMBER + 1;
                                        Dictionary<string, int> diccode = DBHelper.GetAllCode(ERPDB ?? "", voutId, ID.ToString() ?? "", head.WorkPoint, cmd);
                                        dc = Convert.ToInt32(diccode["iFatherId"].ToString());
                                        ird = Convert.ToInt32(diccode["iChildId"].ToString());

                                        DateTime dtime = DateTime.Now;
                                        // Each header gets its own code from GetAllRDCode, built
                                        // from the card number, the current time, the literal
                                        // admin, RdCode and the plant.
                                        string Code = DBHelper.GetAllRDCode(cardNumber, dtime.ToString() ?? "", "admin", RdCode, head.WorkPoint, cmd);
                                        // The header copies the Define fields, order code and MoId
                                        // from the mom_order row with this entry's order code.
                                        // MOCODE is concatenated into the SQL, while the other
                                        // values are parameters. dDate and dVeriDate keep only the
                                        // date part of @GETDATE (style 23), and dnmaketime and
                                        // dnverifytime get the full value.
                                        sql = @"INSERT INTO dbo.rdrecord10
                                    ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cWhCode ,dDate ,
                                      cCode ,cRdCode ,cDepCode ,cHandler ,bTransFlag ,cMaker ,cMemo,
                                      cDefine1 ,cDefine2 ,cDefine3 ,cDefine4 ,cDefine5 ,cDefine6 ,
                                      cDefine7 ,cDefine8 ,cDefine9 ,cDefine10 ,dVeriDate ,bpufirst ,
                                      biafirst ,VT_ID ,bIsSTQc ,cDefine11 ,cDefine12 ,cDefine13 ,
                                      cDefine14 ,cDefine15 ,cDefine16 ,cMPoCode ,iproorderid ,
                                      bFromPreYear ,bIsComplement ,iDiscountTaxType ,ireturncount ,
                                      iverifystate ,iswfcontrolled ,cModifyPerson ,dnmaketime ,
                                      dnverifytime ,bredvouch ,iPrintCount )
                               SELECT @ID,1,'10','成品入库','生产订单',@cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),
                            		@cCode,@RdCode,@DepCode,@cHandler,0,@cMaker,'分摊',
                            		a.Define1,a.Define2,a.Define3,a.Define4,a.Define5,a.Define6,
                            		a.Define7,a.Define8,a.Define9,a.Define10,CONVERT(NVARCHAR(10),@GETDATE,23),0,
                            		0,@VT_ID,0,a.Define11,a.Define12,a.Define13,
                            		a.Define14,a.Define15,a.Define16,a.MoCode,a.MoId,
                            		0,0,0,0,
                            		0,0,null,@GETDATE,
                            		@GETDATE,0,0
                                FROM dbo.mom_order a 
                                WHERE a.MoCode='" + FTMO.MOCODE + "'";
                                        // Clears whatever earlier statements on the shared command
                                        // left behind before this header's parameters are added.
                                        cmd.Parameters.Clear();
                                        cmd.Parameters.Add(new SqlParameter("@ID", dc));
                                        cmd.Parameters.Add(new SqlParameter("@cWhCode", head.WHCode));
                                        cmd.Parameters.Add(new SqlParameter("@cCode", Code));
                                        cmd.Parameters.Add(new SqlParameter("@cHandler", head.UserName));
                                        cmd.Parameters.Add(new SqlParameter("@DepCode", LANTAVIAUserInfo.DepCode));
                                        cmd.Parameters.Add(new SqlParameter("@cMaker", head.UserName));
                                        cmd.Parameters.Add(new SqlParameter("@VT_ID", vt_id));
                                        cmd.Parameters.Add(new SqlParameter("@RdCode", RdCode));
                                        // @GETDATE defaults to the current time; when IsTimeREP is
                                        // 1, the configured TimeREP can change it.
                                        if (IsTimeREP == "1")
                                        {
                                            // TimeREP falls in the current month. If it has
                                            // already passed, the document is dated the first day
                                            // of the next month, keeping TimeREP's time of day:
                                            // AddDays(1-Day) goes back to day 1 and AddMonths(1)
                                            // moves on a month. For example, a TimeREP of the 10th
                                            // at 08:00 this month, now past, gives the 1st of next
                                            // month at 08:00. If TimeREP is still ahead, the
                                            // current time is used.
                                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                            {
                                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                                {
                                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1- Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                                }
                                                else
                                                {
                                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                                }
                                            }
                                            else
                                            {
                                                // TimeREP falls in another month: a past value gives
                                                // the current time, and a future value becomes the
                                                // document time itself.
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

                                        cmd.CommandText = sql;
                                        // Zero affected rows means no mom_order row matched this
                                        // order code. That exception is caught by the catch below,
                                        // logged a second time and rethrown with the SQL text.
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
                                            log.Error("生成成品入库单表头失败！SQL：\r\n" + sql, ex);
                                            throw new Exception("生成成品入库单表头失败！SQL：\r\n" + sql, ex);
                                        }
                                        // A header's ID is added to the read-back list only after
                                        // its insert succeeds.
                                        autoids += "'" + dc.ToString() + "',";
                                        DBHelper.ISCFREE(head.cFree1, head.cFree2, head.cFree3, head.cFree4, head.cFree5, head.cFree6, head.cFree7, head.cFree8, head.cFree9, head.cFree10, cmd);
                                        // An item under batch management must carry a BatchCode,
                                        // and an item without it must not. A null BatchCode does
                                        // not equal the empty string, so it passes the first check
                                        // and fails the second.
                                        if (DBHelper.bInvBatch(head.InvCode, cmd))
                                        {
                                            if (head.BatchCode == "")
                                            {
                                                log.Error("该物料：" + head.InvCode + "已启用批次，请重新填写！");
                                                throw new Exception("该物料：" + head.InvCode + "已启用批次，请重新填写！");
                                            }
                                        }
                                        else
                                        {
                                            if (head.BatchCode != "")
                                            {
                                                log.Error("该物料：" + head.InvCode + "未启用批次，请重新填写！");
                                                throw new Exception("该物料：" + head.InvCode + "未启用批次，请重新填写！");
                                            }
                                        }
                                        //工单是否关闭
                                        sql = @"SELECT ISNULL(a.CloseUser,'') as CloseUser,b.MoCode,a.SortSeq  FROM dbo.mom_orderdetail a INNER JOIN
                                dbo.mom_order b ON b.MoId = a.MoId WHERE a.MoDId =(select MoDId from dbo.mom_moallocate where AllocateId='" + FTMO.ALLID + "')";
                                        // The order line behind this allocation is checked for a
                                        // close user after the header insert. A closed line
                                        // throws, and the rollback removes the header.
                                        DataTable dtMocode = DBHelper.SQlReturnData(sql, cmd);
                                        if (dtMocode != null && dtMocode.Rows.Count > 0)
                                        {
                                            string mocode = dtMocode.Rows[0]["MoCode"].ToString();
                                            string sortseq = dtMocode.Rows[0]["SortSeq"].ToString();
                                            if (!string.IsNullOrEmpty(dtMocode.Rows[0]["CloseUser"].ToString()))
                                            {
                                                throw new Exception("工单号：" + mocode + "，行号：" + sortseq + "，已关闭，无法入库！");
                                            }
                                        }
                                        // The detail row takes its item, quantity (the share bl),
                                        // amount, batch, project and row number from parameters.
                                        // The rest comes from the allocation, its order line and
                                        // order, and the item's unit. The allocation id is
                                        // concatenated into the SQL.
                                        sql = @"INSERT INTO dbo.rdrecords10
                                    ( AutoID ,ID ,cInvCode ,iQuantity ,cBatch ,iFlag ,iNum,cbMemo,
                                      cDefine22 ,cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,
                                      cItemCode ,cName ,iNQuantity ,cDefine28 ,iinvexchrate,cAssUnit,
                                      cDefine29 ,cDefine30 ,cDefine31 ,cDefine32 ,cDefine33 ,cDefine34 ,
                                      cDefine35 ,cDefine36 ,cDefine37 ,iMPoIds ,bRelated ,bLPUseFree ,iorderdetailid,
                                      iRSRowNO ,iOriTrackID ,bCosting ,cmocode ,imoseq ,iExpiratDateCalcu ,
                                      iorderdid ,iordertype,iordercode,iorderseq,isodid,isotype,csocode,isoseq,irowno ,
                                      iposflag ,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                            SELECT @AutoID,@ID,@cInvCode,@iQuantity,@cBatch,0,@iNum,a.Remark,
                            		a.Define22,a.Define23,a.Define24,a.Define25,a.Define26,a.Define27,
                            		@cItemCode,null,c.Qty,c.Define28,e.iChangRate,d.cCAComUnitCode,
                            		c.Define29,c.Define30,c.Define31,c.Define32,c.Define33,c.Define34,
                            		c.Define35,c.Define36,c.Define37,a.AllocateId,1,0,c.MoDId,
                            		0,0,1,b.MoCode,C.SortSeq,0,
                            		0,c.OrderType,c.OrderCode,c.OrderSeq,c.SoDId,c.SoType,c.SoCode,c.SoSeq,@irowno,
                                    0,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
                              FROM dbo.mom_moallocate a
left join dbo.Inventory  d ON d.cInvCode = a.InvCode
                            LEFT JOIN dbo.ComputationUnit e ON d.cCAComUnitCode = e.cComunitCode
							INNER join dbo.mom_orderdetail c on a.MoDId=c.MoDId
							 INNER JOIN dbo.mom_order b ON c.MoId=b.MoId
							WHERE a.AllocateId='" + FTMO.ALLID + "'  ";
                                        log.Info("id集合：" + dc.ToString() + "|" + ird.ToString());
                                        cmd.Parameters.Clear();
                                        cmd.Parameters.Add(new SqlParameter("@AutoID", ird));
                                        cmd.Parameters.Add(new SqlParameter("@ID", dc));
                                        cmd.Parameters.Add(new SqlParameter("@cInvCode", head.InvCode));
                                        cmd.Parameters.Add(new SqlParameter("@iQuantity", FTMO.bl));
                                        // An amount share of zero is stored as NULL in iNum rather
                                        // than as 0.
                                        if (FTMO.bla == 0)
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@iNum", FTMO.bla));
                                        }
                                        
                                        cmd.Parameters.Add(new SqlParameter("@cBatch", head.BatchCode));
                                        cmd.Parameters.Add(new SqlParameter("@cItemCode", head.ProjectCode));
                                        cmd.Parameters.Add(new SqlParameter("@irowno", ruw));

                                        // Each empty free item is stored as NULL; any other value
                                        // is stored as given.
                                        if (head.cFree1 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree1", head.cFree1));
                                        }
                                        if (head.cFree2 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree2", head.cFree2));
                                        }
                                        if (head.cFree3 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree3", head.cFree3));
                                        }
                                        if (head.cFree4 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree4", head.cFree4));
                                        }
                                        if (head.cFree5 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree5", head.cFree5));
                                        }
                                        if (head.cFree6 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree6", head.cFree6));
                                        }
                                        if (head.cFree7 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree7", head.cFree7));
                                        }
                                        if (head.cFree8 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree8", head.cFree8));
                                        }
                                        if (head.cFree9 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree9", head.cFree9));
                                        }
                                        if (head.cFree10 == "")
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new SqlParameter("@cFree10", head.cFree10));
                                        }

                                        cmd.CommandText = sql;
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
                                            log.Error("生成材料出库单表头失败！SQL：\r\n" + sql, ex);
                                            throw new Exception("生成材料出库单表头失败！SQL：\r\n" + sql, ex);
                                        }

                                        //回写生产订单入库数量
                                        sql = @"UPDATE a SET a.IssQty=ISNULL(a.IssQty,0)+" + FTMO.bl.ToString() + @" from dbo.mom_moallocate a 
                        inner join dbo.mom_orderdetail b on  a.MoDId=b.MoDId
                        where a.AllocateId='" + FTMO.ALLID + "'";
                                        // Raises the allocation's IssQty by this entry's share, so
                                        // the closure check below sees the new total.
                                        DBHelper.CmdExecuteNonQuery(sql, cmd, "回写生产订单入库数量失败！");
                                        // Current stock is updated only when the merged line's
                                        // UpdateStock is set. The amount share is passed as the
                                        // parent-unit quantity only when iscurrinum is 1;
                                        // otherwise 0 is passed.
                                        if (head.UpdateStock)//入库单更新现存量
                                        {
                                            vouchKey.cBustypeUN = "成品入库";
                                            vouchKey.cVouchTypeUN = "10";
                                            vouchKey.TableName = "IA_ST_UnAccountVouch10";
                                            #region 更新现存量
                                            DBHelper.UpdateCurrentStockCCGC(
                                                cmd, //传入该数据库编辑对象
                                                head.InvCode, //传入物料编号
                                                head.WHCode, //传入仓库编号
                                                head.BatchCode, //传入物料批号
                                                FTMO.bl, // 传入入库数量
                                                iscurrinum == "1" ? FTMO.bla : 0,//父单位数量
                                                head.cFree1, //传入自由项1-10
                                                head.cFree2, 
                                                head.cFree3, 
                                                head.cFree4, 
                                                head.cFree5, 
                                                head.cFree6, 
                                                head.cFree7, 
                                                head.cFree8, 
                                                head.cFree9,
                                                head.cFree10,
                                                "", //供应商
                                                vouchKey,
                                                "",
                                                "",
                                                "",
                                                "",
                                                0,//X
                                                0,//Y
                                                0,//M低
                                                0,//M高
                                                0,//dcost
                                                0,//计划价
                                                0, //出库数量
                                                0, //出库件数
                                                dc, //表头autoid
                                                ird //表体autoid
                                            );
                                            #endregion
                                        }

                                        // Lists the allocations of the same order line whose
                                        // IssQty is still below Qty, and the order line itself if
                                        // its QualifiedInQty is below Qty. A NULL IssQty or
                                        // QualifiedInQty makes the comparison unknown, so that row
                                        // is not listed.
                                        sql = "select Qty from mom_moallocate WHERE MoDId=(select MoDId from dbo.mom_moallocate where AllocateId='" + FTMO.ALLID + @"') and IssQty-qty<0 
                                union all
                                select Qty from mom_orderdetail where MoDId=(select MoDId from dbo.mom_moallocate where AllocateId='" + FTMO.ALLID + @"') and QualifiedInQty-Qty<0
                        ";
                                        DataTable dts = DBHelper.SQlReturnData(sql, cmd);
                                        // When nothing is listed, the order line is closed with
                                        // the merged line's User, status 4 and the current date
                                        // and time.
                                        if (dts.Rows.Count==0)
                                        {
                                        sql = " update mom_orderdetail set CloseTime = GETDATE(),CloseDate= CONVERT(NVARCHAR(15),GETDATE(),23), CloseUser ='" + (head.User ?? "").Replace("'", "''") + @"',Status=4,
OrgClsDate=CONVERT(NVARCHAR(15),GETDATE(),23),OrgClsTime=GETDATE() where MODId=(select MoDId from dbo.mom_moallocate where AllocateId='" + FTMO.ALLID + "')";
                                            DBHelper.CmdExecuteNonQuery(sql, cmd, "生产订单行关闭失败！");
                                        }
                                        ird--;
                                       
                                    }
                                }
                            }

                            // Reads back the created headers and their detail rows as two result
                            // sets for the IDs in autoids. Only headers with a non-null cHandler
                            // are returned.
                            sql = @" select DISTINCT a.ID as ID,a.ID as IDs,a.cCode as MRCVCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,d.cWhName WHName
                            ,a.cMPoCode as MOCode ,a.cMaker as CreateUser ,a.dnmaketime as CreateDateTime
                            ,a.cHandler as Checker ,a.dnverifytime as CheckDateTime 
                              from rdrecord10 a 
                             left join Department c on a.cDepCode=c.cDepCode
                             left join Warehouse d on a.cWhCode=d.cWhCode  WHERE A.cHandler IS NOT NULL AND A.ID in({0})

                          select DISTINCT a.ID as IDs, b.AutoID as DetailID,b.irowno as Sequence  ,b.cInvCode as InvCode ,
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

                             left join Warehouse d on a.cWhCode=d.cWhCode  WHERE A.cHandler IS NOT NULL AND A.ID in({0}) ";
                            // autoids is not empty here. The line fails earlier unless at least
                            // one entry exists, and each entry either inserts a header or throws.
                            sql = string.Format(sql, autoids.TrimEnd(','));
                            // Result sets from later lines and plants are merged into the first
                            // DataSet, so the result covers every document created in this call.
                            if (dataset != null)
                            {
                                dataset.Merge(DBHelper.SQlReturnDataSet(sql, cmd));

                            }
                            else
                            {
                                dataset = DBHelper.SQlReturnDataSet(sql, cmd);
                            }


                            // Parameters are cleared before the next merged line.
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }

                    }
                    // Commits this plant's work only after all of its lines succeed.
                    cmd.Transaction.Commit();

                }
                catch (Exception ex)
                {
                    // A failure rolls back the current plant only and rethrows with just the
                    // message. The stack and any inner exception carrying SQL text are not passed
                    // on, though they were logged where they were thrown.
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
            // The merged DataSet is converted by JSON.DataSetToJson with details and IDs, where
            // IDs is the column both result sets share.
            return JSON.DataSetToJson(dataset, "details", "IDs");
        }


        #endregion

    }
}
