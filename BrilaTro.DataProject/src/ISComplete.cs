/*
 * Checks and updates ERP data for manufacturing and other orders, current stock, purchase order
 * row fields and purchase invoices, keyed by work point. Most public methods split their input by
 * WorkPoint and open one connection and transaction per work point through
 * DBHelper.ConnectionStringFor. Every statement runs through a single SqlCommand bound to that
 * transaction, with its parameters cleared or renumbered between statements. Query methods merge
 * each work point's result sets into one DataSet and return JSON, the quantity checks return a
 * retez, and writing methods commit per work point. On any exception the current transaction is
 * rolled back, the message is logged and a new Exception is thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using BrilaTro.Common;
using BrilaTro.Entity;
using log4net;
using Newtonsoft.Json;
using System.Configuration;

namespace BrilaTro.DataProject
{
    /// <summary>
    /// Holds no per-call state in fields: every method builds its own connection and command, so
    /// one instance can serve calls one after another. The static fields are shared by all methods:
    /// the logger, the base connection setting and the QTNUM decimal count used by ConfirmRd08.
    /// </summary>
    public class ISComplete
    {
        #region 变量定义
        /// <summary>
        /// Each catch block writes only the exception message here before throwing a new exception
        /// with the same text.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); //定义日志格式，用于记录日志
        /// <summary>
        /// Never opened on its own. It is always passed together with a work point to
        /// DBHelper.ConnectionStringFor, so each work point's rows are read and written through a
        /// connection built for that work point.
        /// </summary>
        private static readonly String connString = ConfigurationManager.AppSettings["ERPConnStr"];//链接参数文件----正式环境 
                                                                                                    /// <summary>
                                                                                                    /// 制造件小数点 2024/6/6
                                                                                                    /// </summary>
        private static readonly string QTNUM = ConfigurationManager.AppSettings["QTNUM"];
        /// <summary>
        /// 模糊查询生产订单或订单物料信息确认
        /// 生产订单：MoDId
        /// 订单：MODetailsID
        /// </summary>
        /// <param name="Bills">确认参数列表</param>
        /// <returns>查询消息 消息包括是否有主要物料未确认 ，计算出kcl（最小确认套数）</returns>
        public string ConfirmRd08(List<Complete> Bills)
        {

            // 0 when an item's detail has as many WIPType=1 allocation lines as allocation lines
            // in total, 1 otherwise. It is declared outside both loops, so an item whose check
            // query returns no row keeps the value left by the previous item.
            int Flag = 0;
            // Collects the result sets of every item and every work point. It stays null when
            // Bills is empty, and that null is what is passed to the JSON conversion.
            DataSet ds = null;
            // Reused for every statement. The per-line minimum query built into it by the
            // control-mode branches is spliced into the main query as derived table d, so nothing
            // may overwrite it between those two steps.
            string sqlstr = "";
            DataTable dt = null;
            // WHERE clause on the detail ID, chosen by order type and later substituted for the
            // 1=1 placeholder in the main query.
            string conditions = "";
            //根据工作站分组
            VouchKey key = new VouchKey();
            // One pass per distinct work point, so each work point's database is opened once even
            // when many bills share it.
            foreach (string comScope in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                // Blank objects so that the finally block and the catch have something to inspect
                // if building or opening the real connection fails.
                SqlConnection objCon = new SqlConnection();
                SqlCommand objCom = new SqlCommand();
                try
                {
                    // DBHelper.ConnectionStringFor combines the configured base string with this
                    // work point. If Open fails, the catch finds no transaction on objCom and only
                    // logs and rethrows.
                    objCon = new SqlConnection(DBHelper.ConnectionStringFor(connString, comScope));//登录账套
                    objCon.Open();//打开链接
                    // The transaction here only carries the reads and the #info temp table work.
                    // The method never commits it, and closing the connection in finally ends it.
                    SqlTransaction lc = objCon.BeginTransaction();//开启事务
                    objCom = new SqlCommand();//共享事务
                    // SqlClient refuses to run a command on a connection with a pending local
                    // transaction unless the command carries that transaction. Every DBHelper call
                    // below receives this command, so it must have both Transaction and Connection
                    // set.
                    objCom.Transaction = lc;
                    objCom.Connection = objCon;

                    // Walks the whole list and skips other work points, so items keep their input
                    // order within each work point.
                    foreach (var item in Bills)
                    {
                        if (comScope == item.WorkPoint)
                        {
                            // The only parameter the item's queries use. A null DetailID is sent
                            // as an empty string.
                            objCom.Parameters.Add(new SqlParameter("@DetailID", item.DetailID ?? ""));
                            // Only the exact Type string 生产订单 takes the mom_ tables. Any other
                            // Type, including null, takes the OM_ branch below.
                            if (item.Type == "生产订单")//辅料确认查询 MO.
                            {
                                //设置sql
                                sqlstr = "  select\r\n                            count(c.AllocateID) num,d.number\r\n                            from DBO.mom_order a \r\n                            left join DBO.mom_orderdetail b on a.moid = b.moid\r\n                            left join DBO.mom_moallocate c on b.modid = c.modid\r\n                            left join(select modid,COUNT(AllocateID) number from  DBO.mom_moallocate where WIPType=1 GROUP BY modid\r\n                            ) d on b.modid = d.modid\r\n                            where b.MoDId=@DetailID\r\n                            GROUP BY d.number ";

                                //查询
                                dt = DBHelper.SQlReturnData(sqlstr, objCom);
                                // The query groups by d.number and returns one row. num counts
                                // every allocation line of the detail, and number counts only
                                // WIPType=1 lines, or is null when there are none. Example: 4
                                // lines, all WIPType=1, give 4 and 4 and Flag 0; 4 lines with 3
                                // such lines give 4 and 3 and Flag 1.
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    // Compared as strings. A null number turns into an empty
                                    // string, so a detail with no WIPType=1 line always gets Flag
                                    // 1, even when it has no allocation at all (num "0").
                                    if (dt.Rows[0]["num"].ToString() != dt.Rows[0]["number"].ToString())
                                    {
                                        Flag = 1;//辅料未确认完成
                                    }
                                    else
                                    {
                                        Flag = 0;//辅料已确认完成
                                    }
                                }
                                // Refers to the b alias of mom_orderdetail in the main query built
                                // later. It includes the where keyword because it replaces a bare
                                // 1=1 that stands where the WHERE clause belongs.
                                conditions = "where  b.MoDId=@DetailID";
                                //判断控制方式
                                sqlstr = " select cValue from AccInformation where cName=N'iMOProInCtrlBySet' ";
                                // The iMOProInCtrlBySet option chooses which allocation lines may
                                // limit the quantity: value 1, value 2 (with a further
                                // key-material option), or any other value. Its cValue is compared
                                // as text.
                                DataTable da2 = DBHelper.SQlReturnData(sqlstr, objCom);
                                if (da2 != null && da2.Rows.Count > 0)
                                {
                                    // Value 1 uses every allocation line that is not WIPType=1,
                                    // has a nonzero quantity and is not a byproduct, plus order
                                    // lines that have no allocation at all.
                                    if (da2.Rows[0]["cValue"].ToString() == "1")//按工序控制
                                    {
                                        // lotqty is the order quantity that one material line's
                                        // issues cover. It is b.Qty when nothing is allocated or
                                        // everything is issued, and b.Qty/c.qty*c.IssQty
                                        // otherwise. MIN per MoCode and SortSeq keeps the scarcest
                                        // material. STUFF('10',2,2,REPLICATE('0',QTNUM)) builds 1
                                        // followed by QTNUM zeros, so the ceiling step rounds up
                                        // at that decimal. QTNUM is pasted into the text and must
                                        // be a whole number. Example: Qty 100, allocated 200,
                                        // issued 50 gives 25; with QTNUM 2, 25.004 becomes 25.01.
                                        sqlstr = "select MoCode,SortSeq,ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int) min_lotqty from \r\n                                    (\r\n                                    select\r\n                                    a.MoCode,b.SortSeq,\r\n                                 \r\n(case when c.AllocateId is null then b.Qty else(case when c.qty=c.IssQty then b.qty else b.Qty/c.qty*c.IssQty end)end) lotqty \r\n                                    from DBO.mom_order a \r\n                                    left join DBO.mom_orderdetail b on a.moid = b.moid\r\n                                    left join DBO.mom_moallocate c on b.modid = c.modid\r\n                                    left join \r\n                                    (select d.AllocateId,e.InvCode,d.MoallocateSubId from \r\n                                    DBO.mom_moallocatesub d \r\n                                    left join DBO.bas_part e ON d.partid = e.PartId ) aa on   c.MoallocateSubId=aa.MoallocateSubId\r\n                                    left join DBO.Inventory_Sub f on c.InvCode=f.cInvSubCode\r\n                                    where (b.MoDId=@DetailID and c.WIPType<>1 and c.Qty<>0 and c.ByproductFlag<>1) or (b.MoDId=@DetailID and c.AllocateId is null)\r\n                                    --group by a.MoCode,b.SortSeq,case when aa.AllocateId IS null then c.AllocateId else aa.AllocateId end ,b.Qty \r\n                                    ) tt\r\n                                    group by MoCode,SortSeq";
                                    }
                                    else
                                    {
                                        // Value 2 defers to the bControlKeyMaterial option. The C#
                                        // comparison is exact, so only the lowercase text true
                                        // turns on the key-part filter.
                                        if (da2.Rows[0]["cValue"].ToString() == "2")//按工序控制
                                        {
                                            sqlstr = "select cValue from AccInformation where cName=N'bControlKeyMaterial'";
                                            // Replaces the control-mode row in da2 with the
                                            // key-material option row.
                                            da2 = DBHelper.SQlReturnData(sqlstr, objCom);
                                            if (da2 != null && da2.Rows.Count > 0)
                                            {
                                                if (da2.Rows[0]["cValue"].ToString() == "true")
                                                {
                                                    // Same as the value 1 query with f.bInvKeyPart=1
                                                    // added, so only allocations whose Inventory_Sub
                                                    // record marks a key part set the limit. Order lines
                                                    // without any allocation still count through the
                                                    // second OR branch.
                                                    sqlstr = "select MoCode,SortSeq,ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int) min_lotqty from \r\n                                    (\r\n                                    select\r\n                                    a.MoCode,b.SortSeq,\r\n                                 \r\n(case when c.AllocateId is null then b.Qty else(case when c.qty=c.IssQty then b.qty else b.Qty/c.qty*c.IssQty end)end) lotqty \r\n                                    from DBO.mom_order a \r\n                                    left join DBO.mom_orderdetail b on a.moid = b.moid\r\n                                    left join DBO.mom_moallocate c on b.modid = c.modid\r\n                                    left join \r\n                                    (select d.AllocateId,e.InvCode,d.MoallocateSubId from \r\n                                    DBO.mom_moallocatesub d \r\n                                    left join DBO.bas_part e ON d.partid = e.PartId ) aa on   c.MoallocateSubId=aa.MoallocateSubId\r\n                                    left join DBO.Inventory_Sub f on c.InvCode=f.cInvSubCode\r\n\r\n                                    where (b.MoDId=@DetailID and c.WIPType<>1 and c.Qty<>0 and c.ByproductFlag<>1 and f.bInvKeyPart=1) or (b.MoDId=@DetailID and c.AllocateId is null)\r\n\r\n                                    --group by a.MoCode,b.SortSeq,case when aa.AllocateId IS null then c.AllocateId else aa.AllocateId end ,b.Qty \r\n                                    ) tt\r\n                                    group by MoCode,SortSeq";
                                                }
                                                else
                                                {
                                                    // Key-material option not true: the filters are the
                                                    // same as for value 1.
                                                    sqlstr = "select MoCode,SortSeq,ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int) min_lotqty from \r\n                                    (\r\n                                    select\r\n                                    a.MoCode,b.SortSeq,\r\n                                 \r\n(case when c.AllocateId is null then b.Qty else(case when c.qty=c.IssQty then b.qty else b.Qty/c.qty*c.IssQty end)end) lotqty \r\n                                    from DBO.mom_order a \r\n                                    left join DBO.mom_orderdetail b on a.moid = b.moid\r\n                                    left join DBO.mom_moallocate c on b.modid = c.modid\r\n                                    left join \r\n                                    (select d.AllocateId,e.InvCode,d.MoallocateSubId from \r\n                                    DBO.mom_moallocatesub d \r\n                                    left join DBO.bas_part e ON d.partid = e.PartId ) aa on   c.MoallocateSubId=aa.MoallocateSubId\r\n                                    left join DBO.Inventory_Sub f on c.InvCode=f.cInvSubCode\r\n\r\n                                    where (b.MoDId=@DetailID and c.WIPType<>1 and c.Qty<>0 and c.ByproductFlag<>1 ) or (b.MoDId=@DetailID and c.AllocateId is null)\r\n\r\n                                    --group by a.MoCode,b.SortSeq,case when aa.AllocateId IS null then c.AllocateId else aa.AllocateId end ,b.Qty \r\n                                    ) tt\r\n                                    group by MoCode,SortSeq";
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // Any control value other than 1 or 2 also uses the
                                            // value 1 filters. Only value 2 with the key-material
                                            // option set narrows the set of lines.
                                            sqlstr = "select MoCode,SortSeq,ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int) min_lotqty from \r\n                                    (\r\n                                    select\r\n                                    a.MoCode,b.SortSeq,\r\n                                 \r\n(case when c.AllocateId is null then b.Qty else(case when c.qty=c.IssQty then b.qty else b.Qty/c.qty*c.IssQty end)end) lotqty \r\n                                    from DBO.mom_order a \r\n                                    left join DBO.mom_orderdetail b on a.moid = b.moid\r\n                                    left join DBO.mom_moallocate c on b.modid = c.modid\r\n                                    left join \r\n                                    (select d.AllocateId,e.InvCode,d.MoallocateSubId from \r\n                                    DBO.mom_moallocatesub d \r\n                                    left join DBO.bas_part e ON d.partid = e.PartId ) aa on   c.MoallocateSubId=aa.MoallocateSubId\r\n                                    left join DBO.Inventory_Sub f on c.InvCode=f.cInvSubCode\r\n\r\n                                    where (b.MoDId=@DetailID and c.WIPType<>1 and c.Qty<>0 and c.ByproductFlag<>1 ) or (b.MoDId=@DetailID and c.AllocateId is null)\r\n\r\n                                    --group by a.MoCode,b.SortSeq,case when aa.AllocateId IS null then c.AllocateId else aa.AllocateId end ,b.Qty \r\n                                    ) tt\r\n                                    group by MoCode,SortSeq";
                                        }
                                    }
                                }
                            }

                            else//订单备料
                            {
                                //设置sql
                                sqlstr = "   select\r\n                            count(c.MOMaterialsID) num,d.number\r\n                            from DBO.OM_MOMain a \r\n                            left join DBO.OM_MODetails b on a.moid = b.moid\r\n                            left join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID\r\n                            left join(select MODetailsID,COUNT(MOMaterialsID) number from  DBO.OM_MOMaterials where iWIPtype=1 GROUP BY MODetailsID\r\n                            ) d on b.MODetailsID = d.MODetailsID\r\n                            where b.MODetailsID=@DetailID\r\n                            GROUP BY d.number ";
                                //查询
                                dt = DBHelper.SQlReturnData(sqlstr, objCom);
                                // The same count check on OM_MOMaterials: num counts all material
                                // lines of the order row, and number counts its iWIPtype=1 lines.
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    if (dt.Rows[0]["num"].ToString() != dt.Rows[0]["number"].ToString())
                                    {
                                        Flag = 1;//辅料未确认完成
                                    }
                                    else
                                    {
                                        Flag = 0;//辅料已确认完成
                                    }
                                }
                                // Refers to the b alias of OM_MODetails in the order main query.
                                // The spaces around it keep it apart from the join text it is
                                // placed after.
                                conditions = " where b.MODetailsID=@DetailID ";
                                //判断控制方式
                                sqlstr = " select cValue from AccInformation where cName=N'iMOProInCtrlBySet' ";
                                DataTable da2 = DBHelper.SQlReturnData(sqlstr, objCom);
                                if (da2 != null && da2.Rows.Count > 0)
                                {
                                    // Value 1 for these orders uses material lines with nonzero
                                    // iQuantity that are not iWIPtype=1. lotqty takes iQuantity
                                    // and iSendQTY the same way as in the mom_ version and is
                                    // grouped by cCode and iVouchRowNo. Example: row quantity 10,
                                    // material 30, sent 12 gives 10/30*12 = 4.
                                    if (da2.Rows[0]["cValue"].ToString() == "1")//按工序控制
                                    {
                                        sqlstr = "select cCode,iVouchRowNo, ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int) min_lotqty from \r\n                                    (\r\n                                    select\r\n                                    a.cCode,b.iVouchRowNo,\r\n                                 \r\n(case when c.MOMaterialsID is null then b.iQuantity else(case when c.iQuantity=c.iSendQTY then b.iQuantity else b.iQuantity/c.iQuantity*c.iSendQTY end)end) lotqty \r\n\r\n                                    from DBO.OM_MOMain a \r\n                                    left join DBO.OM_MODetails b on a.moid = b.moid\r\n                                    left join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID\r\n                             \r\n                                    left join DBO.Inventory_Sub f on c.cInvCode=f.cInvSubCode\r\n                                    where (b.MODetailsID=@DetailID and  c.iQuantity<>0 and c.iWIPtype<>1) or (b.MODetailsID=@DetailID and  c.MOMaterialsID is null)\r\n                                    --group by a.cCode,b.iVouchRowNo,c.MOMaterialsID,b.iQuantity \r\n                                    ) tt\r\n                                    group by cCode,iVouchRowNo";
                                    }
                                    else
                                    {
                                        if (da2.Rows[0]["cValue"].ToString() == "2")//按工序控制
                                        {
                                            sqlstr = "select cValue from AccInformation where cName=N'bControlKeyMaterial'";
                                            da2 = DBHelper.SQlReturnData(sqlstr, objCom);
                                            if (da2 != null && da2.Rows.Count > 0)
                                            {
                                                if (da2.Rows[0]["cValue"].ToString() == "true")
                                                {
                                                    // Adds f.bInvKeyPart=1, so only key-part materials
                                                    // set the order row's limit. The result is also
                                                    // stored in da2 before the text is spliced into the
                                                    // main query.
                                                    sqlstr = "select cCode,iVouchRowNo, ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int) min_lotqty from \r\n                                    (\r\n                                    select\r\n                                    a.cCode,b.iVouchRowNo,\r\n                                 \r\n(case when c.MOMaterialsID is null then b.iQuantity else(case when c.iQuantity=c.iSendQTY then b.iQuantity else b.iQuantity/c.iQuantity*c.iSendQTY end)end) lotqty \r\n                                    from DBO.OM_MOMain a \r\n                                    left join DBO.OM_MODetails b on a.moid = b.moid\r\n                                    left join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID\r\n                             \r\n                                    left join DBO.Inventory_Sub f on c.cInvCode=f.cInvSubCode\r\n\r\n                                    where (b.MODetailsID=@DetailID and  c.iQuantity<>0 and c.iWIPtype<>1 and f.bInvKeyPart=1) or (b.MODetailsID=@DetailID and  c.MOMaterialsID is null)\r\n\r\n                                   \r\n                                    --group by a.cCode,b.iVouchRowNo,c.MOMaterialsID,b.iQuantity \r\n                                    ) tt\r\n                                    group by cCode,iVouchRowNo";
                                                    da2 = DBHelper.SQlReturnData(sqlstr, objCom);
                                                }
                                                else
                                                {
                                                    // Key-material option not true: the same filters as
                                                    // value 1 for these orders.
                                                    sqlstr = "select cCode,iVouchRowNo, ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int) min_lotqty from \r\n                                    (\r\n                                    select\r\n                                    a.cCode,b.iVouchRowNo,\r\n                                 \r\n(case when c.MOMaterialsID is null then b.iQuantity else(case when c.iQuantity=c.iSendQTY then b.iQuantity else b.iQuantity/c.iQuantity*c.iSendQTY end)end) lotqty \r\nfrom DBO.OM_MOMain a \r\n                                    left join DBO.OM_MODetails b on a.moid = b.moid\r\n                                    left join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID\r\n                             \r\n                                    left join DBO.Inventory_Sub f on c.cInvCode=f.cInvSubCode\r\n\r\n                                    where (b.MODetailsID=@DetailID and  c.iQuantity<>0 and c.iWIPtype<>1 ) or (b.MODetailsID=@DetailID and  c.MOMaterialsID is null)\r\n\r\n                                    --group by a.cCode,b.iVouchRowNo,c.MOMaterialsID,b.iQuantity \r\n                                    ) tt\r\n                                    group by cCode,iVouchRowNo";
                                                    da2 = DBHelper.SQlReturnData(sqlstr, objCom);
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // Unlike the order branches above, this filter keeps
                                            // iWIPtype=1 lines, so they can also set the minimum
                                            // when the control value is neither 1 nor 2.
                                            sqlstr = "select cCode,iVouchRowNo, ceiling(MIN(lotqty)*cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int))/cast(STUFF('10', 2, 2, REPLICATE('0'," + QTNUM + ")) as int) min_lotqty from \r\n                                    (\r\n                                    select\r\n                                    a.cCode,b.iVouchRowNo,\r\n                                 \r\n(case when c.MOMaterialsID is null then b.iQuantity else(case when c.iQuantity=c.iSendQTY then b.iQuantity else b.iQuantity/c.iQuantity*c.iSendQTY end)end) lotqty \r\nfrom DBO.OM_MOMain a \r\n                                    left join DBO.OM_MODetails b on a.moid = b.moid\r\n                                    left join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID\r\n                             \r\n                                    left join DBO.Inventory_Sub f on c.cInvCode=f.cInvSubCode\r\n\r\n                                    where (b.MODetailsID=@DetailID and  c.iQuantity<>0 ) or (b.MODetailsID=@DetailID and  c.MOMaterialsID is null)\r\n\r\n\r\n                             \r\n                                    --group by a.cCode,b.iVouchRowNo,c.MOMaterialsID,b.iQuantity \r\n                                    ) tt\r\n                                    group by cCode,iVouchRowNo";

                                        }
                                    }
                                }
                            }
                            //主要物料数据
                            if (item.Type == "生产订单")
                            {
                                // Flag 0 lets a missing or zero minimum fall back to the full line
                                // quantity, while Flag 1 leaves it at 0. Example: a detail with
                                // Qty 50 and no row in d reports min_lotqty 50 when Flag is 0 and
                                // 0 when Flag is 1.
                                if (Flag == 0)
                                {
                                    //设置sql
                                    sqlstr = "select DISTINCT a.MoCode,b.SortSeq,C.SortSeq SubSortSeq,(case isnull(d.min_lotqty,0) when 0 then b.Qty else d.min_lotqty end) min_lotqty,\r\n                                    b.Qty,b.QualifiedInQty,b.InvCode,c.InvCode subInvCode,c.Qty AxuQTY,c.IssQty \r\n                        into #info\r\n                        from mom_order a \r\n                        LEFT JOIN mom_orderdetail b on a.moid = b.moid\r\n                        LEFT JOIN mom_moallocate c on b.modid = c.modid\r\n                        left join (" + sqlstr + ") d on a.MoCode=d.MoCode and b.SortSeq=d.SortSeq   \r\n                        1=1\r\n                        " +
                                        "select DISTINCT MoCode,SortSeq,MoCode+'|'+CONVERT(nvarchar(20),SortSeq) GL,min_lotqty,Qty,QualifiedInQty,InvCode from #info\r\n                        select DISTINCT MoCode,SortSeq,MoCode+'|'+CONVERT(nvarchar(20),SortSeq) GL,SubSortSeq,subInvCode,AxuQTY,IssQty from #info\r\ndrop table " +
                                        " #info\r\n                        ";
                                }
                                else
                                {
                                    //设置sql
                                    sqlstr = "select DISTINCT a.MoCode,b.SortSeq,C.SortSeq SubSortSeq,isnull(d.min_lotqty,0) min_lotqty,b.Qty,b.QualifiedInQty,b.InvCode,c.InvCode subInvCode,c.Qty AxuQTY,c.IssQty \r\n                        into #info\r\n                        from mom_order a \r\n                        LEFT JOIN mom_orderdetail b on a.moid = b.moid\r\n                        LEFT JOIN mom_moallocate c on b.modid = c.modid\r\n                        left join (" + sqlstr + ") d on a.MoCode=d.MoCode and b.SortSeq=d.SortSeq   \r\n                        1=1\r\n                        " +
                                        "select DISTINCT MoCode,SortSeq,MoCode+'|'+CONVERT(nvarchar(20),SortSeq) GL,min_lotqty,Qty,QualifiedInQty,InvCode from #info\r\n                        select DISTINCT MoCode,SortSeq,MoCode+'|'+CONVERT(nvarchar(20),SortSeq) GL,SubSortSeq,subInvCode,AxuQTY,IssQty from #info\r\ndrop table " +
                                        " #info\r\n                        ";
                                }
                                // The main query holds a literal 1=1 where its WHERE clause
                                // belongs, and Replace swaps in conditions. Replace hits every 1=1
                                // in the text, so the spliced minimum subquery must not contain
                                // one.
                                sqlstr = sqlstr.Replace("1=1", conditions);
                            }
                            else
                            {
                                // Order columns are renamed to the mom_ names (cCode to MoCode,
                                // iVouchRowNo to SortSeq, irowno to SubSortSeq, iQuantity to Qty,
                                // iReceivedQTY to QualifiedInQty, iSendQTY to IssQty). This gives
                                // both order types the same result set layout, so their rows can
                                // be merged into the same DataSet tables.
                                if (Flag == 0)
                                {
                                    //设置sql
                                    sqlstr = "select DISTINCT a.cCode MoCode,b.iVouchRowNo SortSeq,C.irowno SubSortSeq,(case isnull(d.min_lotqty,0) when 0 then b.iQuantity else d.min_lotqty end) min_lotqty,\r\n                            b.iQuantity Qty,b.iReceivedQTY QualifiedInQty,b.cInvCode InvCode,c.cInvCode subInvCode,c.iQuantity AxuQTY,c.iSendQTY IssQty \r\n                        into #info\r\n                        from OM_MOMain a \r\n                        left join DBO.OM_MODetails b on a.moid = b.moid\r\n                        left join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID\r\n                        left join (" + sqlstr + ") d on a.cCode=d.cCode and b.iVouchRowNo=d.iVouchRowNo\r\n                        1=1\r\n                        " +
                                        "select DISTINCT MoCode,SortSeq,MoCode+'|'+CONVERT(nvarchar(20),SortSeq) GL,min_lotqty,Qty,QualifiedInQty,InvCode from #info\r\n                        select DISTINCT MoCode,SortSeq,MoCode+'|'+CONVERT(nvarchar(20),SortSeq) GL,SubSortSeq,subInvCode,AxuQTY,IssQty from #info\r\ndrop table " +
                                        " #info\r\n                        ";
                                }
                                else
                                {
                                    //设置sql
                                    sqlstr = "select DISTINCT a.cCode MoCode,b.iVouchRowNo SortSeq,C.irowno SubSortSeq,isnull(d.min_lotqty,0) min_lotqty,b.iQuantity Qty,b.iReceivedQTY QualifiedInQty,b.cInvCode InvCode,c.cInvCode subInvCode,c.iQuantity AxuQTY,c.iSendQTY IssQty \r\n                        into #info\r\n                        from OM_MOMain a \r\n                        left join DBO.OM_MODetails b on a.moid = b.moid\r\n                        left join DBO.OM_MOMaterials c on b.MODetailsID = c.MODetailsID\r\n                        left join (" + sqlstr + ") d on a.cCode=d.cCode and b.iVouchRowNo=d.iVouchRowNo\r\n                        1=1\r\n                        " +
                                        "select DISTINCT MoCode,SortSeq,MoCode+'|'+CONVERT(nvarchar(20),SortSeq) GL,min_lotqty,Qty,QualifiedInQty,InvCode from #info\r\n                        select DISTINCT MoCode,SortSeq,MoCode+'|'+CONVERT(nvarchar(20),SortSeq) GL,SubSortSeq,subInvCode,AxuQTY,IssQty from #info\r\ndrop table " +
                                        " #info\r\n                        ";
                                }
                                // The same placeholder substitution, here with the OM_MODetails
                                // condition.
                                sqlstr = sqlstr.Replace("1=1", conditions);
                            }


                            // Each batch fills #info and returns two result sets. The first has
                            // one row per order line with GL = MoCode|SortSeq (for example MO1|2),
                            // and the second has one row per material line carrying the same GL.
                            // The batch then drops #info, so the next item on this connection can
                            // create it again. Merge folds the tables into ds by table name.
                            if (ds != null)
                            {
                                ds.Merge(DBHelper.SQlReturnDataSet(sqlstr, objCom));
                            }
                            else
                            {
                                ds = DBHelper.SQlReturnDataSet(sqlstr, objCom);
                            }
                            //清除参数
                            objCom.CommandType = CommandType.Text;
                            // Removes @DetailID so the next item can add its own parameter under
                            // the same name.
                            objCom.Parameters.Clear();
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Transaction is still null only when the failure came before
                    // BeginTransaction, for example when the connection could not be opened.
                    if (objCom.Transaction != null)
                    {
                        objCom.Transaction.Rollback();
                    }

                    log.Error(ex.Message);
                    // Callers receive a plain Exception with the original message. The original
                    // exception is logged by message only and is not attached as an inner
                    // exception.
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Runs once per work point, so each work point's connection is closed and
                    // disposed before the next one is opened.
                    if (objCon.State == ConnectionState.Open)
                    {
                        objCon.Close();//关闭数据库
                    }
                    objCon.Dispose();
                }

            }
            //返回符合查询条件数据
            return JSON.DataSetToJson(ds, "details", "GL");
        }

        /// <summary>
        /// 模糊查询生产订单或订单物料信息确认（累计）
        /// 生产订单：MoDId
        /// 订单：MODetailsID
        /// </summary>
        /// <param name="Bills">确认参数列表</param>
        /// <returns>查询消息 消息包括是否有主要物料未确认 ，计算出kcl（最小确认套数）</returns>
        public retez Confirmam(List<Completeam> Bills)
        {
            //返回值
            retez retez = new retez();
            DataSet ds = null;
            string sqlstr = "";
            DataTable dt = null;
            //根据工作站分组
            VouchKey key = new VouchKey();
            // Groups by work point like ConfirmRd08. A single retez serves every item, so each
            // passing item overwrites AvailQty and AllQty, and the first failing item ends the
            // whole call.
            foreach (string comScope in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                SqlConnection objCon = new SqlConnection();
                SqlCommand objCom = new SqlCommand();
                try
                {
                    objCon = new SqlConnection(DBHelper.ConnectionStringFor(connString, comScope));//登录账套
                    objCon.Open();//打开链接
                    // As in ConfirmRd08, the transaction only accompanies reads and is never
                    // committed here.
                    SqlTransaction lc = objCon.BeginTransaction();//开启事务
                    objCom = new SqlCommand();//共享事务
                    objCom.Transaction = lc;
                    objCom.Connection = objCon;

                    foreach (var item in Bills)
                    {
                        if (comScope == item.WorkPoint)
                        {
                            objCom.Parameters.Add(new SqlParameter("@DetailID", item.DetailID ?? ""));
                            // Prorate is required. It is read as a percentage with any % sign
                            // removed, so "80%" and "80" both mean 0.8, parsed with the current
                            // culture's decimal separator.
                            if (item.Prorate == "")
                            {
                                // Thrown inside the try, so the caller gets it through the catch,
                                // which rolls back, logs and rethrows the same text.
                                throw new Exception("请传入对应比例！");
                            }
                            // The mom_ branch adds up IssQty over non-byproduct allocations whose
                            // InvCode begins with 01, 04 or 05. isnull makes a detail with none of
                            // these report iss 0, which leaves nothing to produce.
                            if (item.Type == "生产订单")//辅料确认查询 MO.
                            {
                                //设置sql
                                sqlstr = "  select a.MoDId,isnull(mmlt.iss,0) iss from  mom_orderdetail a\r\n                            left join (select sum(IssQty) iss,a.MoDId from mom_orderdetail a left join mom_moallocate b on a.MoDId=b.MoDId where b.ByproductFlag<>1 and \r\n(LEFT(b.InvCode,2)='01' or LEFT(b.InvCode,2)='04' or LEFT(b.InvCode,2)='05')\r\n                            GROUP BY a.MoDId) mmlt on a.MoDId=mmlt.MoDId\r\n                            where a.MoDId=@DetailID ";

                                //查询
                                dt = DBHelper.SQlReturnData(sqlstr, objCom);
                                // No row means the detail ID matched no mom_orderdetail row. retez
                                // then keeps whatever earlier items set, and the loop continues.
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    // Allowed total = iss × Prorate/100. There are three outcomes:
                                    // nothing is left (total − InQty ≤ 0), this Qty fits (total −
                                    // InQty − Qty ≥ 0), or it does not fit. Example: iss 200 at
                                    // 80% gives 160. InQty 100 with Qty 50 leaves 10 and passes.
                                    // Qty 70 leaves −10 and fails. InQty 170 fails before Qty is
                                    // considered.
                                    if (Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty > 0)
                                    {
                                        if (Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty >= 0)
                                        {
                                            // A pass leaves Mess null, which lets the loop move to
                                            // the next item. AvailQty is what would remain after
                                            // this Qty.
                                            retez.IsSuccess = true;
                                            retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty;
                                            retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                        }
                                        else
                                        {
                                            // Over the allowance: AvailQty is negative by the
                                            // excess, for example −10.0000. The message prints it
                                            // and the total with four decimals.
                                            retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty;
                                            retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                            retez.IsSuccess = false;
                                            retez.Mess = "已生成数量:" + item.InQty + ",本次可生成数量:" + retez.AvailQty.ToString("0.0000") + ",总数量:" + retez.AllQty.ToString("0.0000") + "!请重新确认！";
                                        }
                                    }
                                    else
                                    {
                                        // Nothing left: Qty is not subtracted here, so AvailQty is
                                        // total − InQty, which is 0 or negative.
                                        retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty;
                                        retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                        retez.IsSuccess = false;
                                        retez.Mess = "已生成数量:" + item.InQty + ",本次可生成数量:" + retez.AvailQty.ToString("0.0000") + ",总数量:" + retez.AllQty.ToString("0.0000") + "!请重新确认！";
                                    }
                                }
                            }

                            else
                            {
                                //设置sql
                                sqlstr = " select a.MODetailsID,isnull(mmlt.iss,0) iss from  OM_MODetails a\r\n                            left join (select sum(iSendQTY) iss,a.MODetailsID from OM_MODetails a left join OM_MOMaterials b on a.MODetailsID=b.MODetailsID where ISNULL(b.iProductType, 0)=0\r\nand (LEFT(b.cInvCode,2)='01' or LEFT(b.cInvCode,2)='04' or LEFT(b.cInvCode,2)='05')\r\n                            GROUP BY a.MODetailsID) mmlt on a.MODetailsID=mmlt.MODetailsID\r\n                            where a.MODetailsID=@DetailID ";
                                //查询
                                dt = DBHelper.SQlReturnData(sqlstr, objCom);
                                // The order branch adds up iSendQTY of OM_MOMaterials lines whose
                                // iProductType is null or 0 and whose cInvCode begins with 01, 04
                                // or 05. The same three-way test on iss, Prorate, InQty and Qty
                                // follows.
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    if (Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty > 0)
                                    {
                                        if (Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty >= 0)
                                        {
                                            retez.IsSuccess = true;
                                            retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty;
                                            retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                        }
                                        else
                                        {
                                            retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty;
                                            retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                            retez.IsSuccess = false;
                                            retez.Mess = "已生成数量:" + item.InQty + ",本次可生成数量:" + retez.AvailQty.ToString("0.0000") + ",总数量:" + retez.AllQty.ToString("0.0000") + "!请重新确认！";
                                        }
                                    }
                                    else
                                    {
                                        // As in the mom_ branch, a row with nothing left reports
                                        // total − InQty without subtracting Qty.
                                        retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty;
                                        retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                        retez.IsSuccess = false;
                                        retez.Mess = "已生成数量:" + item.InQty + ",本次可生成数量:" + retez.AvailQty.ToString("0.0000") + ",总数量:" + retez.AllQty.ToString("0.0000") + "!请重新确认！";
                                    }
                                }
                            }
                            // A line over its share answers the whole check.
                            if (retez.Mess != null)
                            {
                                // Returning from inside the try still runs finally, so this work
                                // point's connection is closed. Items and work points not yet
                                // visited are not checked.
                                return retez;
                            }
                            if (ds != null)
                            {
                                // Runs the item's quantity query again as a DataSet and merges it
                                // into ds.
                                ds.Merge(DBHelper.SQlReturnDataSet(sqlstr, objCom));
                            }
                            else
                            {
                                ds = DBHelper.SQlReturnDataSet(sqlstr, objCom);
                            }
                            //清除参数
                            objCom.CommandType = CommandType.Text;
                            // Drops @DetailID before the next item adds its own.
                            objCom.Parameters.Clear();
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (objCom.Transaction != null)
                    {
                        // Undoes nothing written, since this method only reads. The rollback just
                        // ends the transaction before the connection closes.
                        objCom.Transaction.Rollback();
                    }

                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (objCon.State == ConnectionState.Open)
                    {
                        objCon.Close();//关闭数据库
                    }
                    objCon.Dispose();
                }
            }
            //返回符合查询条件数据
            return retez;
        }

        /// <summary>
        /// 模糊查询生产订单或订单物料信息确认（累计）
        /// 生产订单：MoDId
        /// 订单：MODetailsID
        /// </summary>
        /// <param name="Bills">确认参数列表</param>
        /// <returns>查询消息 消息包括是否有主要物料未确认 ，计算出kcl（最小确认套数）</returns>
        public retez Confirmamnew(List<Completeam> Bills)
        {
            //返回值
            retez retez = new retez();
            DataSet ds = null;
            string sqlstr = "";
            DataTable dt = null;
            //根据工作站分组
            VouchKey key = new VouchKey();
            // The same work-point loop, shared retez and early return as Confirmam. Only the way
            // iss is derived differs.
            foreach (string comScope in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                SqlConnection objCon = new SqlConnection();
                SqlCommand objCom = new SqlCommand();
                try
                {
                    objCon = new SqlConnection(DBHelper.ConnectionStringFor(connString, comScope));//登录账套
                    objCon.Open();//打开链接
                    SqlTransaction lc = objCon.BeginTransaction();//开启事务
                    objCom = new SqlCommand();//共享事务
                    objCom.Transaction = lc;
                    objCom.Connection = objCon;

                    foreach (var item in Bills)
                    {
                        if (comScope == item.WorkPoint)
                        {
                            objCom.Parameters.Add(new SqlParameter("@DetailID", item.DetailID ?? ""));
                            if (item.Prorate == "")
                            {
                                throw new Exception("请传入对应比例！");
                            }
                            if (item.Type == "生产订单")//辅料确认查询 MO.
                            {
                                //设置sql
                                sqlstr = " \r\nselect (CASE WHEN MoClass=1 then '1' else '0' end) MoClass\r\nfrom  mom_orderdetail \r\nwhere MoDId=@DetailID ";
                                //查询
                                dt = DBHelper.SQlReturnData(sqlstr, objCom);
                                // MoClass is mapped to '1' or '0' in SQL, so a null MoClass takes
                                // the '0' branch. A detail ID with no row skips the check entirely
                                // for this item.
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    if (dt.Rows[0]["MoClass"].ToString() == "1")
                                    {
                                        // bl is issued over allocated quantity, summed over
                                        // non-byproduct allocations. mmlt covers Inventory class
                                        // codes (cInvCCode) starting with 01, 04 or 05, and mml
                                        // covers class 03. When mml exists, the smaller ratio
                                        // wins. iss = ceiling(qty × ratio × 10000)/10000, rounded
                                        // up at four decimals. Example: qty 100 with mmlt 0.6 and
                                        // mml 0.45 gives 45; with no class-03 lines it gives 60.
                                        sqlstr = " \r\nselect a.MoDId,\r\nisnull(ceiling((a.qty*(case when mml.MoDId is null then mmlt.bl else (case when mmlt.bl>mml.bl then mml.bl ELSE mmlt.bl end) end))*cast(STUFF('10', 2, 2, REPLICATE('0',4)) as int))/cast(STUFF('10', 2, 2, REPLICATE('0',4)) as int),0) iss\r\n from  mom_orderdetail a\r\n\r\nleft join (select sum(IssQty)/sum(b.qty) bl,a.MoDId from mom_orderdetail a left join mom_moallocate b on a.MoDId=b.MoDId \r\nleft join Inventory c on b.InvCode=c.cInvCode\r\nwhere b.ByproductFlag<>1 and \r\n(LEFT(c.cInvCCode,2)='01' or LEFT(c.cInvCCode,2)='04' or LEFT(c.cInvCCode,2)='05')\r\nGROUP BY a.MoDId) mmlt on a.MoDId=mmlt.MoDId\r\n\r\nleft join (select sum(IssQty)/sum(b.qty) bl,a.MoDId from mom_orderdetail a left join mom_moallocate b on a.MoDId=b.MoDId \r\nleft join Inventory c on b.InvCode=c.cInvCode\r\nwhere b.ByproductFlag<>1 and \r\nLEFT(c.cInvCCode,2)='03'\r\nGROUP BY a.MoDId) mml on a.MoDId=mml.MoDId\r\n\r\n                            where a.MoDId=@DetailID ";
                                        //查询
                                        dt = DBHelper.SQlReturnData(sqlstr, objCom);
                                        // When mml exists but mmlt is null, the comparison is
                                        // unknown, the ELSE branch returns mmlt.bl, and isnull
                                        // turns iss into 0.
                                        if (dt != null && dt.Rows.Count > 0)
                                        {
                                            // From here on the test matches Confirmam: total = iss
                                            // × Prorate/100, then InQty and Qty are taken off.
                                            if (Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty > 0)
                                            {
                                                if (Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty >= 0)
                                                {
                                                    retez.IsSuccess = true;
                                                    retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty;
                                                    retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                                }
                                                else
                                                {
                                                    retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty;
                                                    retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                                    retez.IsSuccess = false;
                                                    // This branch labels AvailQty as the remaining
                                                    // quantity. The numbers are computed exactly as in
                                                    // the order branch, which uses the other label.
                                                    retez.Mess = "已生成数量:" + item.InQty + ",剩余可生成数量:" + retez.AvailQty.ToString("0.0000") + ",总数量:" + retez.AllQty.ToString("0.0000") + "!请重新确认！";
                                                }
                                            }
                                            else
                                            {
                                                retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty;
                                                retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                                retez.IsSuccess = false;
                                                retez.Mess = "已生成数量:" + item.InQty + ",剩余可生成数量:" + retez.AvailQty.ToString("0.0000") + ",总数量:" + retez.AllQty.ToString("0.0000") + "!请重新确认！";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Other MoClass values use one ratio over every
                                        // non-byproduct allocation, with no class filter. Example:
                                        // allocated 40 and 60, issued 20 and 30, gives 50/100 =
                                        // 0.5, so qty 80 yields iss 40.
                                        sqlstr = " \r\nselect a.MoDId,\r\nisnull(ceiling((a.qty*mmlt.bl)*cast(STUFF('10', 2, 2, REPLICATE('0',4)) as int))/cast(STUFF('10', 2, 2, REPLICATE('0',4)) as int),0) iss\r\n from  mom_orderdetail a\r\n\r\nleft join (select sum(IssQty)/sum(b.qty) bl,a.MoDId from mom_orderdetail a left join mom_moallocate b on a.MoDId=b.MoDId \r\nleft join Inventory c on b.InvCode=c.cInvCode\r\nwhere b.ByproductFlag<>1 \r\nGROUP BY a.MoDId) mmlt on a.MoDId=mmlt.MoDId\r\n\r\n                            where a.MoDId=@DetailID ";
                                        //查询
                                        dt = DBHelper.SQlReturnData(sqlstr, objCom);
                                        if (dt != null && dt.Rows.Count > 0)
                                        {
                                            // Example: iss 40 at 50% gives total 20. InQty 15 and
                                            // Qty 5 leave exactly 0, which passes because the test
                                            // is ≥ 0.
                                            if (Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty > 0)
                                            {
                                                if (Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty >= 0)
                                                {
                                                    retez.IsSuccess = true;
                                                    retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty;
                                                    retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                                }
                                                else
                                                {
                                                    retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty;
                                                    retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                                    retez.IsSuccess = false;
                                                    retez.Mess = "已生成数量:" + item.InQty + ",剩余可生成数量:" + retez.AvailQty.ToString("0.0000") + ",总数量:" + retez.AllQty.ToString("0.0000") + "!请重新确认！";
                                                }
                                            }
                                            else
                                            {
                                                retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty;
                                                retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                                retez.IsSuccess = false;
                                                retez.Mess = "已生成数量:" + item.InQty + ",剩余可生成数量:" + retez.AvailQty.ToString("0.0000") + ",总数量:" + retez.AllQty.ToString("0.0000") + "!请重新确认！";
                                            }
                                        }
                                    }
                                }
                            }

                            else
                            {
                                //设置sql
                                sqlstr = "  select a.MODetailsID,\r\nisnull(ceiling((a.iQuantity*(case when mml.MODetailsID is null then mmlt.bl else (case when mmlt.bl>mml.bl then mml.bl ELSE mmlt.bl end) end))*cast(STUFF('10', 2, 2, REPLICATE('0',4)) as int))/cast(STUFF('10', 2, 2, REPLICATE('0',4)) as int),0) iss\r\n from  OM_MODetails a\r\n\r\nleft join (select sum(iSendQTY)/sum(b.iQuantity) bl,a.MODetailsID from OM_MODetails a left join OM_MOMaterials b on a.MODetailsID=b.MODetailsID where ISNULL(b.iProductType, 0)=0 and \r\n(LEFT(b.cInvCode,2)='01' or LEFT(b.cInvCode,2)='04' or LEFT(b.cInvCode,2)='05')\r\nGROUP BY a.MODetailsID) mmlt on a.MODetailsID=mmlt.MODetailsID\r\n\r\nleft join (select sum(iSendQTY)/sum(b.iQuantity) bl,a.MODetailsID from OM_MODetails a left join OM_MOMaterials b on a.MODetailsID=b.MODetailsID where ISNULL(b.iProductType, 0)=0 and \r\nLEFT(b.cInvCode,2)='03'\r\nGROUP BY a.MODetailsID) mml on a.MODetailsID=mml.MODetailsID\r\n                            where a.MODetailsID=@DetailID ";
                                //查询
                                dt = DBHelper.SQlReturnData(sqlstr, objCom);
                                // Orders do not look up MoClass. They always use the minimum of
                                // the two ratios and filter on the material's own cInvCode prefix
                                // rather than the Inventory class code.
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    if (Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty > 0)
                                    {
                                        if (Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty >= 0)
                                        {
                                            retez.IsSuccess = true;
                                            retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty;
                                            retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                        }
                                        else
                                        {
                                            retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty;
                                            retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                            retez.IsSuccess = false;
                                            retez.Mess = "已生成数量:" + item.InQty + ",本次可生成数量:" + retez.AvailQty.ToString("0.0000") + ",总数量:" + retez.AllQty.ToString("0.0000") + "!请重新确认！";
                                        }
                                    }
                                    else
                                    {
                                        retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty;
                                        retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                        retez.IsSuccess = false;
                                        retez.Mess = "已生成数量:" + item.InQty + ",本次可生成数量:" + retez.AvailQty.ToString("0.0000") + ",总数量:" + retez.AllQty.ToString("0.0000") + "!请重新确认！";
                                    }
                                }
                            }
                            // A line over its share answers the whole check.
                            if (retez.Mess != null)
                            {
                                // The first failing item ends the call here, and finally still
                                // closes this work point's connection.
                                return retez;
                            }
                            if (ds != null)
                            {
                                ds.Merge(DBHelper.SQlReturnDataSet(sqlstr, objCom));
                            }
                            else
                            {
                                ds = DBHelper.SQlReturnDataSet(sqlstr, objCom);
                            }
                            //清除参数
                            objCom.CommandType = CommandType.Text;
                            // Clears the item's @DetailID so the next item can reuse the name.
                            objCom.Parameters.Clear();
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (objCom.Transaction != null)
                    {
                        objCom.Transaction.Rollback();
                    }

                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (objCon.State == ConnectionState.Open)
                    {
                        objCon.Close();//关闭数据库
                    }
                    objCon.Dispose();
                }
            }
            //返回符合查询条件数据
            return retez;
        }
        /// <summary>
        /// 模糊查询生产订单或订单物料信息确认（累计）
        /// 生产订单：MoDId
        /// 订单：MODetailsID
        /// </summary>
        /// <param name="Bills">确认参数列表</param>
        /// <returns>查询消息 消息包括是否有主要物料未确认 ，计算出kcl（最小确认套数）</returns>
        public retez Confirmamnew05(List<Completeam> Bills)
        {
            //返回值
            retez retez = new retez();
            DataSet ds = null;
            string sqlstr = "";
            DataTable dt = null;
            //根据工作站分组
            VouchKey key = new VouchKey();
            // Runs the same queries, tests and messages as Confirmamnew, statement for statement,
            // so a change to one has to be made in the other as well.
            foreach (string comScope in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                SqlConnection objCon = new SqlConnection();
                SqlCommand objCom = new SqlCommand();
                try
                {
                    objCon = new SqlConnection(DBHelper.ConnectionStringFor(connString, comScope));//登录账套
                    objCon.Open();//打开链接
                    SqlTransaction lc = objCon.BeginTransaction();//开启事务
                    objCom = new SqlCommand();//共享事务
                    objCom.Transaction = lc;
                    objCom.Connection = objCon;

                    foreach (var item in Bills)
                    {
                        if (comScope == item.WorkPoint)
                        {
                            objCom.Parameters.Add(new SqlParameter("@DetailID", item.DetailID ?? ""));
                            if (item.Prorate == "")
                            {
                                throw new Exception("请传入对应比例！");
                            }
                            // mom_ branch: the MoClass lookup picks between the two-ratio query
                            // and the single-ratio query.
                            if (item.Type == "生产订单")//辅料确认查询 MO.
                            {
                                //设置sql
                                sqlstr = " \r\nselect (CASE WHEN MoClass=1 then '1' else '0' end) MoClass\r\nfrom  mom_orderdetail \r\nwhere MoDId=@DetailID ";
                                //查询
                                dt = DBHelper.SQlReturnData(sqlstr, objCom);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    // MoClass 1 takes the smaller of the 01/04/05 and 03 class
                                    // ratios. Any other value takes one ratio over all
                                    // non-byproduct allocations.
                                    if (dt.Rows[0]["MoClass"].ToString() == "1")
                                    {
                                        sqlstr = " \r\nselect a.MoDId,\r\nisnull(ceiling((a.qty*(case when mml.MoDId is null then mmlt.bl else (case when mmlt.bl>mml.bl then mml.bl ELSE mmlt.bl end) end))*cast(STUFF('10', 2, 2, REPLICATE('0',4)) as int))/cast(STUFF('10', 2, 2, REPLICATE('0',4)) as int),0) iss\r\n from  mom_orderdetail a\r\n\r\nleft join (select sum(IssQty)/sum(b.qty) bl,a.MoDId from mom_orderdetail a left join mom_moallocate b on a.MoDId=b.MoDId \r\nleft join Inventory c on b.InvCode=c.cInvCode\r\nwhere b.ByproductFlag<>1 and \r\n(LEFT(c.cInvCCode,2)='01' or LEFT(c.cInvCCode,2)='04' or LEFT(c.cInvCCode,2)='05')\r\nGROUP BY a.MoDId) mmlt on a.MoDId=mmlt.MoDId\r\n\r\nleft join (select sum(IssQty)/sum(b.qty) bl,a.MoDId from mom_orderdetail a left join mom_moallocate b on a.MoDId=b.MoDId \r\nleft join Inventory c on b.InvCode=c.cInvCode\r\nwhere b.ByproductFlag<>1 and \r\nLEFT(c.cInvCCode,2)='03'\r\nGROUP BY a.MoDId) mml on a.MoDId=mml.MoDId\r\n\r\n                            where a.MoDId=@DetailID ";
                                        //查询
                                        dt = DBHelper.SQlReturnData(sqlstr, objCom);
                                        if (dt != null && dt.Rows.Count > 0)
                                        {
                                            // Example: iss 45 at 100% gives 45. InQty 40 and Qty 5
                                            // leave 0 and pass; Qty 6 leaves −1 and fails with
                                            // AvailQty −1.0000.
                                            if (Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty > 0)
                                            {
                                                if (Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty >= 0)
                                                {
                                                    retez.IsSuccess = true;
                                                    retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty;
                                                    retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                                }
                                                else
                                                {
                                                    retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty;
                                                    retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                                    retez.IsSuccess = false;
                                                    retez.Mess = "已生成数量:" + item.InQty + ",剩余可生成数量:" + retez.AvailQty.ToString("0.0000") + ",总数量:" + retez.AllQty.ToString("0.0000") + "!请重新确认！";
                                                }
                                            }
                                            else
                                            {
                                                // Total already reached by InQty: AvailQty shows
                                                // only how far InQty is past the total.
                                                retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty;
                                                retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                                retez.IsSuccess = false;
                                                retez.Mess = "已生成数量:" + item.InQty + ",剩余可生成数量:" + retez.AvailQty.ToString("0.0000") + ",总数量:" + retez.AllQty.ToString("0.0000") + "!请重新确认！";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        sqlstr = " \r\nselect a.MoDId,\r\nisnull(ceiling((a.qty*mmlt.bl)*cast(STUFF('10', 2, 2, REPLICATE('0',4)) as int))/cast(STUFF('10', 2, 2, REPLICATE('0',4)) as int),0) iss\r\n from  mom_orderdetail a\r\n\r\nleft join (select sum(IssQty)/sum(b.qty) bl,a.MoDId from mom_orderdetail a left join mom_moallocate b on a.MoDId=b.MoDId \r\nleft join Inventory c on b.InvCode=c.cInvCode\r\nwhere b.ByproductFlag<>1 \r\nGROUP BY a.MoDId) mmlt on a.MoDId=mmlt.MoDId\r\n\r\n                            where a.MoDId=@DetailID ";
                                        //查询
                                        dt = DBHelper.SQlReturnData(sqlstr, objCom);
                                        if (dt != null && dt.Rows.Count > 0)
                                        {
                                            if (Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty > 0)
                                            {
                                                if (Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty >= 0)
                                                {
                                                    retez.IsSuccess = true;
                                                    retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty;
                                                    retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                                }
                                                else
                                                {
                                                    retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty;
                                                    retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                                    retez.IsSuccess = false;
                                                    retez.Mess = "已生成数量:" + item.InQty + ",剩余可生成数量:" + retez.AvailQty.ToString("0.0000") + ",总数量:" + retez.AllQty.ToString("0.0000") + "!请重新确认！";
                                                }
                                            }
                                            else
                                            {
                                                retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty;
                                                retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                                retez.IsSuccess = false;
                                                retez.Mess = "已生成数量:" + item.InQty + ",剩余可生成数量:" + retez.AvailQty.ToString("0.0000") + ",总数量:" + retez.AllQty.ToString("0.0000") + "!请重新确认！";
                                            }
                                        }
                                    }
                                }
                            }

                            else
                            {
                                //设置sql
                                sqlstr = "  select a.MODetailsID,\r\nisnull(ceiling((a.iQuantity*(case when mml.MODetailsID is null then mmlt.bl else (case when mmlt.bl>mml.bl then mml.bl ELSE mmlt.bl end) end))*cast(STUFF('10', 2, 2, REPLICATE('0',4)) as int))/cast(STUFF('10', 2, 2, REPLICATE('0',4)) as int),0) iss\r\n from  OM_MODetails a\r\n\r\nleft join (select sum(iSendQTY)/sum(b.iQuantity) bl,a.MODetailsID from OM_MODetails a left join OM_MOMaterials b on a.MODetailsID=b.MODetailsID where ISNULL(b.iProductType, 0)=0 and \r\n(LEFT(b.cInvCode,2)='01' or LEFT(b.cInvCode,2)='04' or LEFT(b.cInvCode,2)='05')\r\nGROUP BY a.MODetailsID) mmlt on a.MODetailsID=mmlt.MODetailsID\r\n\r\nleft join (select sum(iSendQTY)/sum(b.iQuantity) bl,a.MODetailsID from OM_MODetails a left join OM_MOMaterials b on a.MODetailsID=b.MODetailsID where ISNULL(b.iProductType, 0)=0 and \r\nLEFT(b.cInvCode,2)='03'\r\nGROUP BY a.MODetailsID) mml on a.MODetailsID=mml.MODetailsID\r\n                            where a.MODetailsID=@DetailID ";
                                //查询
                                dt = DBHelper.SQlReturnData(sqlstr, objCom);
                                // The order branch, with the same ratio rule and four-decimal
                                // rounding as in Confirmamnew.
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    if (Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty > 0)
                                    {
                                        if (Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty >= 0)
                                        {
                                            retez.IsSuccess = true;
                                            retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty;
                                            retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                        }
                                        else
                                        {
                                            retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty - item.Qty;
                                            retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                            retez.IsSuccess = false;
                                            retez.Mess = "已生成数量:" + item.InQty + ",本次可生成数量:" + retez.AvailQty.ToString("0.0000") + ",总数量:" + retez.AllQty.ToString("0.0000") + "!请重新确认！";
                                        }
                                    }
                                    else
                                    {
                                        retez.AvailQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100) - item.InQty;
                                        retez.AllQty = Convert.ToDecimal(dt.Rows[0]["iss"].ToString()) * (Convert.ToDecimal(item.Prorate.Replace("%", "")) / 100);
                                        retez.IsSuccess = false;
                                        retez.Mess = "已生成数量:" + item.InQty + ",本次可生成数量:" + retez.AvailQty.ToString("0.0000") + ",总数量:" + retez.AllQty.ToString("0.0000") + "!请重新确认！";
                                    }
                                }
                            }
                            // A line over its share answers the whole check.
                            if (retez.Mess != null)
                            {
                                // First failing item: return with its numbers and message,
                                // skipping every later item.
                                return retez;
                            }
                            if (ds != null)
                            {
                                ds.Merge(DBHelper.SQlReturnDataSet(sqlstr, objCom));
                            }
                            else
                            {
                                ds = DBHelper.SQlReturnDataSet(sqlstr, objCom);
                            }
                            //清除参数
                            objCom.CommandType = CommandType.Text;
                            objCom.Parameters.Clear();
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (objCom.Transaction != null)
                    {
                        objCom.Transaction.Rollback();
                    }

                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (objCon.State == ConnectionState.Open)
                    {
                        objCon.Close();//关闭数据库
                    }
                    objCon.Dispose();
                }
            }
            //返回符合查询条件数据
            return retez;
        }
        /// <summary>
        /// 删除条码操作日志
        /// </summary>
        /// <param name="Bills">删除条码操作日志参数列表</param>
        /// <returns>执行结果</returns>
        public retez CONFLOTDELETE(List<LOTNO> Bills)

        {
            retez retez = new retez();
            string sqlupdatestr = "";
            // Collects every missing lot before throwing, so one call reports all of them in a
            // single message.
            string errorstr = "";
            DataTable dt = null;
            //根据工作站分组
            VouchKey key = new VouchKey();
            SqlConnection objCon = new SqlConnection();
            SqlCommand objCom = new SqlCommand();
            try
            {
                // Each distinct work point is handled and committed on its own connection.
                List<string> listwo = Bills.Select(t => t.WorkPoint).Distinct().ToList();
                foreach (string comScope in listwo)
                {
                    objCon = new SqlConnection(DBHelper.ConnectionStringFor(connString, comScope));//登录账套
                    objCon.Open();//打开链接
                    // Unlike the confirmation methods, this transaction is committed. Each work
                    // point's deletes commit separately, so a failure in a later work point leaves
                    // earlier ones committed.
                    SqlTransaction lc = objCon.BeginTransaction();//开启事务
                    objCom = new SqlCommand();//共享事务
                    objCom.Transaction = lc;
                    objCom.Connection = objCon;
                    // Reset per work point so only this work point's deletes are sent in the
                    // batch.
                    sqlupdatestr = "";
                    int n = 0;
                    // n numbers the parameters, because all DELETEs go into one batch on one
                    // command and their names must differ. Example: two lots give
                    // @Identification1/@LotNo1 and @Identification2/@LotNo2. n restarts per work
                    // point because each work point gets a new command.
                    foreach (var item in Bills.Where(t => t.WorkPoint == comScope))
                    {
                        n++;
                        objCom.Parameters.Add(new SqlParameter("@Identification" + n, item.Identification ?? ""));
                        objCom.Parameters.Add(new SqlParameter("@LotNo" + n, item.LotNo ?? ""));
                        // UFSystem..LANTAVIALotInfo names a table in the UFSystem database on the
                        // same server rather than in the work point's own database. A row must
                        // match both WMSAUTOID and LotNo.
                        dt = DBHelper.SQlReturnData("select * from UFSystem..LANTAVIALotInfo where WMSAUTOID=@Identification" + n + " and  LotNo=@LotNo" + n + "  ", objCom);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            // Reuses the numbered parameters already added, which stay on objCom
                            // until the batch runs.
                            sqlupdatestr += "   DELETE UFSystem..LANTAVIALotInfo where WMSAUTOID=@Identification" + n + "  and  LotNo=@LotNo" + n + "  ";//查询条件
                        }
                        else
                        {
                            // A missing row is recorded, not thrown, so every item is checked
                            // before anything is deleted.
                            errorstr = errorstr + "未获取到对应：" + item.LotNo + "," + item.Identification + "条码日志!";
                        }
                    }
                    // Any missing lot aborts the whole work point: none of its deletes run and the
                    // catch rolls back.
                    if (errorstr != "")
                    {
                        throw new Exception(errorstr);
                    }
                    if (sqlupdatestr != "")
                    {
                        // All deletes of this work point run in one call inside its transaction.
                        DBHelper.ExecuteNonQuery(sqlupdatestr, objCom);
                    }
                    objCom.Transaction.Commit();//提交事务
                    // Set after each commit. With an empty Bills list no work point runs and retez
                    // keeps its default values.
                    retez.IsSuccess = true;
                }
            }
            catch (Exception ex)
            {
                if (objCom.Transaction != null)
                {
                    // Rolls back only the transaction of the work point that failed.
                    objCom.Transaction.Rollback();
                }

                log.Error(ex.Message);
                throw new Exception(ex.Message);
            }
            finally
            {
                if (objCon.State == ConnectionState.Open)
                {
                    objCon.Close();//关闭数据库
                }
                objCon.Dispose();
            }
            return retez;
        }


        /// <summary>
        /// 查询条码的当前库存
        /// </summary>
        /// <returns></returns>
        public String CurrentStock(List<Curr> Bills)
        {
            DataSet ds = null;
            string sqlstr = "";
            //根据工作站分组
            VouchKey key = new VouchKey();
            SqlConnection objCon = new SqlConnection();
            SqlCommand objCom = new SqlCommand();
            try
            {
                // One pass per distinct work point, each on its own connection.
                foreach (string comScope in Bills.Select(t => t.WorkPoint).Distinct().ToList())
                {
                    objCon = new SqlConnection(DBHelper.ConnectionStringFor(connString, comScope));//登录账套
                    objCon.Open();//打开链接
                    // This transaction only carries the read and is ended by the Close below.
                    SqlTransaction lc = objCon.BeginTransaction();//开启事务
                    objCom = new SqlCommand();//共享事务
                    objCom.Transaction = lc;
                    objCom.Connection = objCon;
                    // Numbers the @WHCode parameters and marks the first one, which is added
                    // without a leading or.
                    int count = 0;
                    // Columns the table does not hold are returned as empty strings under fixed
                    // aliases, so callers always get the same column layout. where 1=1 lets the
                    // optional filter start with and.
                    sqlstr = @"select '' 条码,cInvCode 物料编码,cWhCode 仓库,'' 库位,iQuantity 库位数量,'' 最小包装数量,'' 生产日期,'' 失效日期,'' 供应商,'' 入库日期,
iNum 辅计量数量,'' 项目号,
cBatch 批次,'' 版本,'' 厂牌,cFree1 自由项1,cFree2 自由项2,cFree3 自由项3,cFree4 自由项4,cFree5 自由项5,
cFree6 自由项6,cFree7 自由项7,cFree8 自由项8,cFree9 自由项9,cFree10 自由项10
                        from CurrentStock  where 1=1  ";
                    // Only the first bill decides whether the warehouse filter is used, and the
                    // decision applies to every work point. Each comScope comes from at least one
                    // bill, so the OR list is never empty. Example: warehouses 01 and 02 give and
                    // (cWhCode =@WHCode1 or cWhCode =@WHCode2).
                    if (Bills[0].WHCode != "")
                    {
                        sqlstr += "and (";
                        foreach (var item in Bills)
                        {
                            if (comScope == item.WorkPoint)
                            {
                                count++;
                                // A null WHCode is sent as an empty string and matches only rows
                                // with an empty warehouse code.
                                objCom.Parameters.Add(new SqlParameter("@WHCode" + count, item.WHCode ?? ""));
                                if (count == 1)
                                {
                                    sqlstr += "cWhCode =@WHCode" + count;
                                }
                                else
                                {
                                    sqlstr += " or cWhCode =@WHCode" + count;
                                }


                            }
                        }
                        sqlstr += ") ";
                    }
                    // The first work point's tables become ds, and later ones are merged into it
                    // by table name.
                    if (ds != null)
                    {
                        ds.Merge(DBHelper.SQlReturnDataSet(sqlstr, objCom));
                    }
                    else
                    {
                        ds = DBHelper.SQlReturnDataSet(sqlstr, objCom);
                    }
                    // Closing here ends this work point's uncommitted transaction, so finally only
                    // has to close a connection left open by an exception.
                    objCon.Close();//关闭数据库

                }


            }
            catch (Exception ex)
            {
                if (objCom.Transaction != null)
                {
                    objCom.Transaction.Rollback();
                }

                log.Error(ex.Message);
                throw new Exception(ex.Message);
            }
            finally
            {
                if (objCon.State == ConnectionState.Open)
                {
                    objCon.Close();//关闭数据库
                }
                objCon.Dispose();
            }

            //清除参数
            objCom.CommandType = CommandType.Text;
            // Runs after the connection is disposed and touches only the last command's parameter
            // list.
            objCom.Parameters.Clear();

            //返回符合查询条件数据
            return JsonConvert.SerializeObject(ds);
        }

        /// <summary>
        /// 查询条码的当前库存
        /// </summary>
        /// <returns></returns>
        public String CurrentStockNEW(List<Curr> Bills)
        {
            DataSet ds = null;
            string sqlstr = "";
            //根据工作站分组
            VouchKey key = new VouchKey();
            SqlConnection objCon = new SqlConnection();
            SqlCommand objCom = new SqlCommand();
            try
            {
                // The same flow as CurrentStock, with fewer columns, warehouse last, and no
                // quantity read from the table.
                foreach (string comScope in Bills.Select(t => t.WorkPoint).Distinct().ToList())
                {
                    objCon = new SqlConnection(DBHelper.ConnectionStringFor(connString, comScope));//登录账套
                    objCon.Open();//打开链接
                    SqlTransaction lc = objCon.BeginTransaction();//开启事务
                    objCom = new SqlCommand();//共享事务
                    objCom.Transaction = lc;
                    objCom.Connection = objCon;
                    int count = 0;
                    sqlstr = @"select '' 条码,cInvCode 物料编码,'' 库位,'' 数量,'' 生产日期,'' 供应商,'' 入库日期,
'' 项目号,
cBatch 批次,'' 版本,'' 厂牌,cFree1 自由项1,cFree2 自由项2,cFree3 自由项3,cFree4 自由项4,cFree5 自由项5,
cFree6 自由项6,cFree7 自由项7,cFree8 自由项8,cFree9 自由项9,cFree10 自由项10,cWhCode 仓库
                        from CurrentStock  where 1=1  ";
                    // Filter presence is again decided by the first bill only.
                    if (Bills[0].WHCode != "")
                    {
                        sqlstr += "and (";
                        foreach (var item in Bills)
                        {
                            if (comScope == item.WorkPoint)
                            {
                                count++;
                                objCom.Parameters.Add(new SqlParameter("@WHCode" + count, item.WHCode ?? ""));
                                if (count == 1)
                                {
                                    sqlstr += "cWhCode =@WHCode" + count;
                                }
                                else
                                {
                                    sqlstr += " or cWhCode =@WHCode" + count;
                                }


                            }
                        }
                        sqlstr += ") ";
                    }
                    // union all appends one row of empty strings after the filtered rows, so each
                    // work point returns at least one blank row even when no stock matches. The
                    // column count and order must match the first select exactly.
                    sqlstr += " union all select '' 条码,'' 物料编码,'' 库位,'' 数量,'' 生产日期,'' 供应商,'' 入库日期,\r\n'' 项目号,'' 批次,'' 版本,'' 厂牌,'' 自由项1,'' 自由项2,'' 自由项3,'' 自由项4,'' 自由项5,\r\n'' 自由项6,'' 自由项7,'' 自由项8,'' 自由项9,'' 自由项10,'' 仓库";
                    // A blank row from each work point is merged too, so several work points
                    // produce several blank rows.
                    if (ds != null)
                    {
                        ds.Merge(DBHelper.SQlReturnDataSet(sqlstr, objCom));
                    }
                    else
                    {
                        ds = DBHelper.SQlReturnDataSet(sqlstr, objCom);
                    }
                    objCon.Close();//关闭数据库


                }


            }
            catch (Exception ex)
            {
                if (objCom.Transaction != null)
                {
                    objCom.Transaction.Rollback();
                }

                log.Error(ex.Message);
                throw new Exception(ex.Message);
            }
            finally
            {
                if (objCon.State == ConnectionState.Open)
                {
                    objCon.Close();//关闭数据库
                }
                objCon.Dispose();
            }

            //清除参数
            objCom.CommandType = CommandType.Text;
            objCom.Parameters.Clear();

            //返回符合查询条件数据
            return JsonConvert.SerializeObject(ds);
        }


        /// <summary>
        /// 查询库存
        /// </summary>
        /// <returns></returns>
        public String CurrentStockam(List<Curram> Bills)
        {
            DataSet ds = null;
            string sqlstr = "";
            //根据工作站分组
            VouchKey key = new VouchKey();
            SqlConnection objCon = new SqlConnection();
            SqlCommand objCom = new SqlCommand();
            try
            {
                // One pass per distinct work point. Filters are decided by the first bill and
                // filled from each bill of the current work point.
                foreach (string comScope in Bills.Select(t => t.WorkPoint).Distinct().ToList())
                {
                    objCon = new SqlConnection(DBHelper.ConnectionStringFor(connString, comScope));//登录账套
                    objCon.Open();//打开链接
                    SqlTransaction lc = objCon.BeginTransaction();//开启事务
                    objCom = new SqlCommand();//共享事务
                    objCom.Transaction = lc;
                    objCom.Connection = objCon;
                    int count = 0;
                    // Every column is cast to varchar without a length, which SQL Server treats as
                    // 30 characters, so longer values come back cut at 30. iNum is quantity
                    // divided by the unit's change rate (120 with rate 12 gives 10), or 0 when
                    // there is no rate. AmountEnable is '0' only for iGroupType 0. Only rows with
                    // positive quantity or iNum are returned.
                    sqlstr = @"select CAST(a.cInvCode AS varchar) cInvCode,CAST(b.cInvName AS varchar) cInvName,CAST(b.cInvStd AS varchar) cInvStd,CAST(a.cWhCode AS varchar) cWhCode,
CAST(a.iQuantity AS varchar) iQuantity,CAST((case when c.iChangRate is null then 0 else a.iQuantity/c.iChangRate end) AS varchar) iNum,CAST(a.cBatch AS varchar) cBatch,CAST(a.cFree1 AS varchar) cFree1,CAST(a.cFree2 AS varchar) cFree2,
CAST(a.cFree3 AS varchar) cFree3,CAST(a.cFree4 AS varchar) cFree4,CAST(a.cFree5 AS varchar) cFree5,CAST(a.cFree6 AS varchar) cFree6,CAST(a.cFree7 AS varchar) cFree7,
CAST(a.cFree8 AS varchar) cFree8,CAST(a.cFree9 AS varchar) cFree9,CAST(a.cFree10 AS varchar) cFree10,CAST(isnull(c.iChangRate,0) AS varchar) iChangRate,CAST(a.autoid AS varchar) ID,
CAST(c.cComUnitName AS varchar) cComUnitName,CAST((case when b.iGroupType=0 then '0' else '1' end) AS varchar)  AmountEnable,CAST(b.cInvCCode AS varchar) cInvCCode 
from CurrentStock a
left join Inventory b on a.cInvCode=b.cInvCode
left join ComputationUnit c on b.cCAComUnitCode=c.cComUnitCode
 where 1=1 and (a.iQuantity>0 or a.iNum>0)";
                    // Name filter: each bill's name becomes a LIKE pattern %name% and the patterns
                    // are ORed. A % or _ inside the name also acts as a wildcard.
                    if (Bills[0].INVNAME != "")
                    {
                        sqlstr += "and (";
                        foreach (var item in Bills)
                        {
                            if (comScope == item.WorkPoint)
                            {
                                count++;
                                // A null INVNAME concatenates as empty, giving %%, which matches
                                // every non-null name.
                                objCom.Parameters.Add(new SqlParameter("@INVNAME" + count, "%" + item.INVNAME + "%"));
                                if (count == 1)
                                {
                                    sqlstr += "b.cInvName like @INVNAME" + count;

                                }
                                else
                                {
                                    sqlstr += " or b.cInvName like @INVNAME" + count;
                                }


                            }
                        }
                        sqlstr += ") ";
                    }
                    // The spec filter ORs two groups built from the same parameters, spec LIKE and
                    // code LIKE. Example with two values: and ((b.cInvStd like @INVSTD1 or
                    // b.cInvStd like @INVSTD2) or (b.cInvCode like @INVSTD1 or b.cInvCode like
                    // @INVSTD2)).
                    if (Bills[0].INVSTD != "")
                    {
                        string invsqlstr = "(";
                        sqlstr += "and ((";
                        // Restarts at 0 so the @INVSTD names start at 1. They cannot clash with
                        // @INVNAME because the prefixes differ.
                        count = 0;
                        foreach (var item in Bills)
                        {
                            if (comScope == item.WorkPoint)
                            {
                                count++;
                                objCom.Parameters.Add(new SqlParameter("@INVSTD" + count, "%" + item.INVSTD + "%"));
                                if (count == 1)
                                {
                                    sqlstr += "b.cInvStd like @INVSTD" + count;
                                    invsqlstr += "b.cInvCode like @INVSTD" + count;

                                }
                                else
                                {
                                    sqlstr += " or b.cInvStd like @INVSTD" + count;
                                    invsqlstr += " or b.cInvCode like @INVSTD" + count;
                                }


                            }
                        }
                        // Closes the code group, which is then joined to the spec group with or
                        // and wrapped in the outer parentheses.
                        invsqlstr += ")";
                        sqlstr += ") or ";
                        sqlstr += invsqlstr;
                        sqlstr += ") ";
                    }
                    if (ds != null)
                    {
                        ds.Merge(DBHelper.SQlReturnDataSet(sqlstr, objCom));
                    }
                    else
                    {
                        ds = DBHelper.SQlReturnDataSet(sqlstr, objCom);
                    }
                    objCon.Close();//关闭数据库


                }


            }
            catch (Exception ex)
            {
                if (objCom.Transaction != null)
                {
                    objCom.Transaction.Rollback();
                }

                log.Error(ex.Message);
                throw new Exception(ex.Message);
            }
            finally
            {
                if (objCon.State == ConnectionState.Open)
                {
                    objCon.Close();//关闭数据库
                }
                objCon.Dispose();
            }

            //清除参数
            objCom.CommandType = CommandType.Text;
            objCom.Parameters.Clear();

            //返回符合查询条件数据
            return JsonConvert.SerializeObject(ds);
        }

        /// <summary>
        /// 获取分摊前金额列表
        /// </summary>
        /// <returns></returns>
        public String FTNUMBER(FT Bills)
        {
            DataSet ds = null;
            //根据工作站分组
            VouchKey key = new VouchKey();
            SqlConnection objCon = new SqlConnection();
            SqlCommand objCom = new SqlCommand();

            try
            {
                // Works on one work point only, so there is no grouping loop.
                objCon = new SqlConnection(DBHelper.ConnectionStringFor(connString, Bills.WorkPoint));//登录账套
                objCon.Open();//打开链接
                SqlTransaction lc = objCon.BeginTransaction();//开启事务
                objCom = new SqlCommand();//共享事务
                objCom.Transaction = lc;
                objCom.Connection = objCon;
                // The dates are sent as strings and SQL Server converts them when comparing with
                // dnmaketime. An empty string converts to the base date, so a missing StartDate
                // sets no lower bound and a missing DueDate matches nothing.
                objCom.Parameters.Add(new SqlParameter("@StartDate", Bills.StartDate ?? ""));
                objCom.Parameters.Add(new SqlParameter("@DueDate", Bills.DueDate ?? ""));
                // Adds up quantities of records whose memo is 分摊, per department. Both ends are
                // inclusive, and a DueDate without a time compares as midnight, so rows made later
                // that day are left out.
                ds = DBHelper.SQlReturnDataSet(@"SELECT cDepCode,sum(iQuantity)QTY  FROM RdRecord10 A LEFT JOIN RdRecordS10 B ON A.ID=B.ID
                    WHERE cMemo='分摊'  and dnmaketime>=@StartDate and dnmaketime<=@DueDate
                    group by cDepCode", objCom);
                
            }
            catch (Exception ex)
            {
                if (objCom.Transaction != null)
                {
                    // This method only reads, so the rollback just ends the transaction.
                    objCom.Transaction.Rollback();
                }

                log.Error(ex.Message);
                throw new Exception(ex.Message);
            }
            finally
            {
                if (objCon.State == ConnectionState.Open)
                {
                    objCon.Close();//关闭数据库
                }
                objCon.Dispose();
            }

            //清除参数
            objCom.CommandType = CommandType.Text;
            objCom.Parameters.Clear();

            //返回符合查询条件数据
            return JsonConvert.SerializeObject(ds);

        }

        /// <summary>
        /// 生产订单修改
        /// </summary>
        /// <param name="Bills">生产订单修改参数列表</param>
        /// <returns>执行结果</returns>
        public String mohkw(List<moh> Bills)

        {
            String a = "";
            string sqls = "";
            // Holds the result of the last work point's update batch and decides the returned
            // message.
            bool B = true;
            VouchKey key = new VouchKey();
            SqlConnection objCon = new SqlConnection();
            SqlCommand objCom = new SqlCommand();
            try
            {
                List<string> listwo = Bills.Select(t => t.WorkPoint).Distinct().ToList();
                // Each work point is checked, updated and committed before the next one starts.
                foreach (string comScope in listwo)
                {
                    objCon = new SqlConnection(DBHelper.ConnectionStringFor(connString, comScope));//登录账套
                    objCon.Open();//打开链接
                    SqlTransaction lc = objCon.BeginTransaction();//开启事务
                    objCom = new SqlCommand();//共享事务
                    objCom.Transaction = lc;
                    objCom.Connection = objCon;

                    // Per work point: a problem in one work point aborts only that work point,
                    // after earlier ones have committed.
                    string errorstr = "";
                    sqls = "";
                    int n = 0;
                    foreach (var item in Bills.Where(t => t.WorkPoint == comScope))
                    {
                        // The dates are compared only when both are non-empty. A single date is
                        // written without being checked against the other.
                        if (item.StartDate != "" & item.DueDate != "")
                        {
                            try
                            {
                                // Convert.ToDateTime follows the current culture. A start after
                                // the due date is recorded, not thrown, so every row is checked
                                // first.
                                if (Convert.ToDateTime(item.StartDate) > Convert.ToDateTime(item.DueDate))
                                {
                                    errorstr = errorstr + "明细id：" + item.MoDid + "对应开始时间大于结束时间请处理！";

                                }
                            }
                            catch (Exception)
                            {
                                // Any unparsable date stops the work point at once with a fixed
                                // message, and the outer catch rolls back.
                                throw new Exception("日期格式不正确请确认！");
                            }

                        }
                        // Parameters added in this first pass are kept for the update pass. That
                        // pass must number the items the same way so that @MoDid, @cDept and the
                        // date names line up.
                        n++;
                        objCom.Parameters.Add(new SqlParameter("@MoDid" + n, item.MoDid ?? ""));
                        objCom.Parameters.Add(new SqlParameter("@cDept" + n, item.cDept ?? ""));
                        objCom.Parameters.Add(new SqlParameter("@StartDate" + n, item.StartDate ?? ""));
                        objCom.Parameters.Add(new SqlParameter("@DueDate" + n, item.DueDate ?? ""));
                        // Existence check: a MoDid without an order detail row is collected as an
                        // error.
                        DataTable da = DBHelper.SQlReturnData("select a.mocode\r\nfrom mom_order a left join mom_orderdetail b on a.moid =b.moid\r\nleft join mom_morder c on b.MoDId=c.modid\r\nwhere b.modid=@MoDid" + n + "   ", objCom);
                        if (da == null || da.Rows.Count <= 0)
                        {
                            errorstr = errorstr + "明细id：" + item.MoDid + "对应订单不存在！";
                        }
                    }
                    if (errorstr != "")
                    {
                        // All collected problems are reported together, and nothing is updated for
                        // this work point.
                        throw new Exception(errorstr);
                    }

                    // Reset so the second pass gives each item the same n as the first pass. The
                    // Where filter yields the same order both times.
                    n = 0;
                    foreach (var item in Bills.Where(t => t.WorkPoint == comScope))
                    {
                        n++;
                        //SQL
                        if (item.cDept != "")
                        {
                            // The department is written to the order detail (b.MDeptCode), and the
                            // dates go to mom_morder (c) below. An empty value leaves that field
                            // unchanged.
                            sqls = sqls + "    update b set b.MDeptCode=@cDept" + n + "\r\nfrom mom_order a left join mom_orderdetail b on a.moid =b.moid\r\nleft join mom_morder c on b.MoDId=c.modid\r\nwhere b.modid=@MoDid" + n + " ";
                        }
                        if (item.StartDate != "")
                        {
                            sqls = sqls + " \r\nupdate c set c.StartDate=@StartDate" + n + "\r\nfrom mom_order a left join mom_orderdetail b on a.moid =b.moid\r\nleft join mom_morder c on b.MoDId=c.modid\r\nwhere b.modid=@MoDid" + n + "  ";
                        }
                        if (item.DueDate != "")
                        {
                            sqls = sqls + " \r\nupdate c set c.DueDate=@DueDate" + n + "\r\nfrom mom_order a left join mom_orderdetail b on a.moid =b.moid\r\nleft join mom_morder c on b.MoDId=c.modid\r\nwhere b.modid=@MoDid" + n + "  ";
                        }
                    }
                    // B comes from DBHelper.ExecuteNonQuery for this batch, and the commit follows
                    // whatever its value.
                    B = DBHelper.ExecuteNonQuery(sqls, objCom);
                    objCom.Transaction.Commit();
                }
            }

            catch (Exception ex)
            {
                if (objCom.Transaction != null)
                {
                    objCom.Transaction.Rollback();
                }
                log.Error(ex.Message);
                throw new Exception(ex.Message);
            }
            finally
            {
                if (objCon.State == ConnectionState.Open)
                {
                    objCon.Close();
                }
                objCon.Dispose();
            }
            objCom.CommandType = CommandType.Text;
            objCom.Parameters.Clear();
            // The message reflects only the last work point's batch. A failure in any work point
            // arrives as an exception instead.
            if (B == true)
            {
                a = "修改成功！";
            }
            else
            {
                a = "修改失败，请确认是否订单正确！";
            }
            return a;
        }

        /// <summary>
        /// 采购订单修改自定义项
        /// </summary>
        /// <param name="Bills">自定义项修改参数列表</param>
        /// <returns>执行结果</returns>
        public retez CDEFINE(List<UPDATECDEFIND> Bills)
        {
            //返回状态
            retez retez = new retez();
            // Rebuilt for each work point and sent as one batch.
            string sqlupdatestr = "";
            string errorstr = "";
            DataTable dt = null;
            //根据工作站分组
            VouchKey key = new VouchKey();
            SqlConnection objCon = new SqlConnection();
            SqlCommand objCom = new SqlCommand();
            try
            {
                List<string> listwo = Bills.Select(t => t.WorkPoint).Distinct().ToList();
                // Each work point is validated, updated and committed on its own connection.
                foreach (string comScope in listwo)
                {
                    objCon = new SqlConnection(DBHelper.ConnectionStringFor(connString, comScope));//登录账套
                    objCon.Open();//打开链接
                    SqlTransaction lc = objCon.BeginTransaction();//开启事务
                    objCom = new SqlCommand();//共享事务
                    objCom.Transaction = lc;
                    objCom.Connection = objCon;
                    // The column names come from the first bill and are checked once per work
                    // point against INFORMATION_SCHEMA for po_podetails. The batch selects '1'
                    // when the column exists and '2' when it does not.
                    if (Bills[0].Delivery1Name != "")
                    {
                        objCom.Parameters.Clear();
                        // Here the name is only compared as data, so it can travel as a parameter.
                        objCom.Parameters.AddWithValue("@ColumnName", (object)Bills[0].Delivery1Name ?? DBNull.Value);
                        objCom.CommandText = "IF EXISTS (\r\n    SELECT 1 \r\n    FROM INFORMATION_SCHEMA.COLUMNS \r\n    WHERE TABLE_NAME = 'po_podetails' AND COLUMN_NAME = @ColumnName\r\n)\r\nBEGIN\r\n    select '1'\r\nEND\r\nELSE\r\nBEGIN\r\n    select '2'\r\nEND\r\n\r\n ";
                        // ExecuteScalar returns the first column of the first row, the '1' or '2'
                        // literal.
                        object columnFlag = objCom.ExecuteScalar();
                        if (columnFlag != null && columnFlag.ToString() == "2")
                        {
                            // A missing column aborts before any update, and the catch rolls back
                            // this work point.
                            throw new Exception("请维护erp中所对应的交期字段:" + Bills[0].Delivery1Name + "！");
                        }

                    }
                    if (Bills[0].Delivery2Name != "")
                    {
                        objCom.Parameters.Clear();
                        objCom.Parameters.AddWithValue("@ColumnName", (object)Bills[0].Delivery2Name ?? DBNull.Value);
                        objCom.CommandText = "IF EXISTS (\r\n    SELECT 1 \r\n    FROM INFORMATION_SCHEMA.COLUMNS \r\n    WHERE TABLE_NAME = 'po_podetails' AND COLUMN_NAME = @ColumnName\r\n)\r\nBEGIN\r\n    select '1'\r\nEND\r\nELSE\r\nBEGIN\r\n    select '2'\r\nEND\r\n\r\n ";
                        object columnFlag = objCom.ExecuteScalar();

                        if (columnFlag != null && columnFlag.ToString() == "2")
                        {
                            throw new Exception("请维护erp中所对应的交期字段:" + Bills[0].Delivery2Name + "！");
                        }

                    }
                    // Drops the column-check parameter before the per-row parameters are added.
                    objCom.Parameters.Clear();
                    sqlupdatestr = "";
                    // Indexes over the whole list rather than just this work point, so the
                    // suffixes stay unique. Example: items 0 and 3 in this work point get
                    // @Value1_0 and @Value1_3.
                    for (int i = 0; i < Bills.Count; i++)
                    {
                        var item = Bills[i];
                        if (item.WorkPoint != comScope)
                        {
                            continue;
                        }
                        string idx = i.ToString();
                        // Null values become DBNull, so the column is set to SQL NULL.
                        objCom.Parameters.AddWithValue("@Value1_" + idx, (object)item.Delivery1Value ?? DBNull.Value);
                        objCom.Parameters.AddWithValue("@Value2_" + idx, (object)item.Delivery2Value ?? DBNull.Value);
                        objCom.Parameters.AddWithValue("@Code_" + idx, (object)item.Code ?? DBNull.Value);
                        objCom.Parameters.AddWithValue("@Seq_" + idx, (object)item.Sequence ?? DBNull.Value);
                        // A column name cannot be a parameter in SET, so it is bracket-quoted into
                        // the text, while the values stay parameters. Both names set gives one
                        // UPDATE of both columns.
                        if (item.Delivery1Name != "" & item.Delivery2Name != "")
                        {
                            // Updates the po_podetails row whose order has cPOID @Code and whose
                            // row number is @Seq. The b filter in WHERE means only existing detail
                            // rows match.
                            sqlupdatestr += " \r\nupdate b  set " + QuoteColumnName(item.Delivery1Name) + "=@Value1_" + idx + "   , " + QuoteColumnName(item.Delivery2Name) + "=@Value2_" + idx + "  \r\nfrom dbo.PO_Pomain a left join dbo.po_podetails b on a.POID=b.POID where a.cPOID=@Code_" + idx + " and b.ivouchrowno=@Seq_" + idx + " ";
                        }
                        else if (item.Delivery1Name != "" & item.Delivery2Name == "")
                        {
                            sqlupdatestr += " \r\nupdate b  set " + QuoteColumnName(item.Delivery1Name) + "=@Value1_" + idx + " from dbo.PO_Pomain a left join dbo.po_podetails b on a.POID=b.POID where a.cPOID=@Code_" + idx + " and b.ivouchrowno=@Seq_" + idx + " ";
                        }
                        else
                        {
                            // Reached whenever Delivery1Name is empty, and sets only
                            // Delivery2Name's column.
                            sqlupdatestr += " \r\nupdate b  set " + QuoteColumnName(item.Delivery2Name) + "=@Value2_" + idx + " from dbo.PO_Pomain a left join dbo.po_podetails b on a.POID=b.POID where a.cPOID=@Code_" + idx + " and b.ivouchrowno=@Seq_" + idx + " ";
                        }
                    }
                    if (errorstr != "")
                    {
                        throw new Exception(errorstr);
                    }
                    if (sqlupdatestr != "")
                    {
                        // All updates of this work point run as one batch inside its transaction.
                        objCom.CommandText = sqlupdatestr;
                        objCom.ExecuteNonQuery();
                    }
                    objCom.Transaction.Commit();//提交事务
                    retez.IsSuccess = true;
                }
            }
            catch (Exception ex)
            {
                if (objCom.Transaction != null)
                {
                    objCom.Transaction.Rollback();
                }

                log.Error(ex.Message);
                throw new Exception(ex.Message);
            }
            finally
            {
                if (objCon.State == ConnectionState.Open)
                {
                    objCon.Close();//关闭数据库
                }
                objCon.Dispose();
            }
            return retez;
        }

        /// <summary>
        /// Wraps a name in square brackets and doubles any ] inside, so it stays one identifier.
        /// Example: a]b becomes [a]]b], and null becomes [].
        /// </summary>
        private static string QuoteColumnName(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// 采购发票（客户端收料转费用发票）
        /// </summary>
        /// <param name="Bills">采购发票（客户端收料转费用发票）参数列表</param>
        /// <returns>执行结果</returns>
        public retez PurBillVouchCEREA(List<PurBillVouch> Bills)
        {
            //返回值
            retez retez = new retez();
            string sqlstrinst = "";
            string sqlupdatestr = "";
            string error = "";
            VouchKey key = new VouchKey();
            SqlConnection objCon = new SqlConnection();
            SqlCommand objCom = new SqlCommand();
            try
            {
                // All invoices of a work point share one transaction and are committed together.
                List<string> listwo = Bills.Select(t => t.WorkPoint).Distinct().ToList();
                foreach (string comScope in listwo)
                {
                    objCon = new SqlConnection(DBHelper.ConnectionStringFor(connString, comScope));//登录账套
                    objCon.Open();//打开链接
                    // A failure rolls back every invoice of this work point. Work points committed
                    // earlier stay committed.
                    SqlTransaction lc = objCon.BeginTransaction();//开启事务
                    objCom = new SqlCommand();//共享事务
                    objCom.Transaction = lc;
                    objCom.Connection = objCon;
                    //循环发送表体
                    foreach (var item in Bills.Where(t => t.WorkPoint == comScope))
                    {
                        // Taken from the receipts the detail lines point at. When they differ, the
                        // last non-blank cPTCode wins.
                        string strcPTCode = string.Empty;

                        foreach (var items in item.details)
                        {
                            objCom.Parameters.Clear();
                            objCom.Parameters.Add(new SqlParameter("@ReturnDocID", items.ReturnDocID ?? ""));
                            objCom.Parameters.Add(new SqlParameter("@ReturnDocLineID", items.ReturnDocLineID ?? ""));
                            DataTable dt = DBHelper.SQlReturnData(@" 
                           select cPTCode  
                       from  RdRecord01 a
                           Left join  RdRecords01 b on a.ID = b.ID
                           
                            Where a.ccode = @ReturnDocID and b.autoid = @ReturnDocLineID", objCom);
                            // Only a non-blank first column counts. With no match strcPTCode stays
                            // empty, and the header later gets NULL.
                            if (dt != null && dt.Rows.Count > 0 && !string.IsNullOrWhiteSpace(dt.Rows[0][0].ToString()))
                            {
                                strcPTCode = dt.Rows[0]["cPTCode"].ToString();
                            }
                        }


                        //业务员编码
                        string strPersonCode = string.Empty;
                        //业务员名称
                        string cVenPerson = string.Empty;

                        // Added on top of the receipt lookup parameters still on the command. They
                        // are all cleared before the header insert.
                        objCom.Parameters.Add(new SqlParameter("@cPBVCode", item.cPBVCode.Trim()));
                        objCom.Parameters.Add(new SqlParameter("@cVenCode", item.cVenCode ?? ""));
                        DataTable dts = DBHelper.SQlReturnData("SELECT * FROM PurBillVouch WHERE cPBVCode = @cPBVCode", objCom);
                        // The invoice number must be new: any existing PurBillVouch row with the
                        // trimmed cPBVCode stops the work point.
                        if (dts != null && dts.Rows.Count > 0 && !string.IsNullOrWhiteSpace(dts.Rows[0][0].ToString()))
                        {
                            throw new Exception("发票号" + item.cPBVCode.Trim() + "已存在!");
                        }
                        //获取供应商数据
                        DataTable dt1 = DBHelper.SQlReturnData(@"SELECT a.cVenCode,b.cContactCode,b.cContactName 
                                         FROM Vendor a 
                                         LEFT JOIN Ven_Contact b ON a.cVenPerson = b.cContactName
                                         WHERE a.cVenCode=@cVenCode", objCom);
                        // The contact comes from a Ven_Contact row whose name equals the vendor's
                        // cVenPerson. With no vendor row, both contact values stay empty and no
                        // error is raised.
                        if (dt1 != null && dt1.Rows.Count > 0)
                        {
                            if (string.IsNullOrWhiteSpace(dt1.Rows[0]["cVenCode"].ToString()))
                            {
                                throw new Exception("发票号" + item.cPBVCode.Trim() + "U8供应商不存在!");
                            }
                            //获取供应商联系人编码
                            strPersonCode = dt1.Rows[0]["cContactCode"].ToString();
                            cVenPerson = dt1.Rows[0]["cContactName"].ToString();
                        }
                        //设置sql
                        sqlstrinst = "";
                        sqlupdatestr = "";
                        // WorkPoint must contain an underscore. The segment after the first one,
                        // the kind PURBILL and the line count go to DBHelper.GetAllCode, whose
                        // dictionary gives the header id (iFatherId) and a child id (iChildId).
                        Dictionary<string, int> cList = DBHelper.GetAllCode(item.WorkPoint.Split('_')[1] ?? "", "PURBILL", item.details.Count.ToString(), item.WorkPoint, objCom);
                        int PBVID = Convert.ToInt32(cList["iFatherId"].ToString());//id
                        // Line ids count down from this value, one per detail. Example: iChildId
                        // 500 with three lines gives 500, 499 and 498.
                        int AutoId = Convert.ToInt32(cList["iChildId"].ToString());//autoid

                        //表头数据
                        string cPBVBillType = item.cPBVBillType; //单据类型
                        string subjectCode = item.SubjectCode;
                        string cVenCode = item.cVenCode;//供应商编码
                        string iPBVTaxRate = item.iPBVTaxRate;//税率
                        string cPBVMaker = item.cPBVMaker; //制单人
                        // The maker is required. A blank value aborts before anything is inserted.
                        if (string.IsNullOrWhiteSpace(cPBVMaker))
                        {
                            throw new Exception("发票号" + item.cPBVCode.Trim() + "制单人不存在!");
                        }
                        string sDepCode = item.DepCode;//部门编码
                        string cVenPayCond = item.VenPayCond; //付款条件
                        string cVenBank = item.cVenBank; //开户银行
                        string cVenAccount = item.cVenAccount; //银行账户
                        string dPBVDate = item.dPBVDate; //单据日期
                        int IsWfControlled = 0;//设置单据审核
                        // IsWfControlled is 1 only for bill type 02.
                        if (cPBVBillType == "02")
                        {
                            IsWfControlled = 1;
                        }
                        //去除付款条件
                        string sqlstrddyzt = "";
                        // The two INSERT texts differ only in cPayCode: the payment condition when
                        // one is given, NULL when VenPayCond is empty. A null VenPayCond is not
                        // equal to "" and takes the first form with an empty string.
                        if (cVenPayCond != "")
                        {
                            // dPBVDate gets today's date through CONVERT style 23 (yyyy-mm-dd),
                            // while dVouDate takes the caller's date. cDepCode is looked up from
                            // hr_hi_person by @MUSER, which is also written as cPersonCode.
                            sqlstrddyzt = @" INSERT INTO PurBillVouch (PBVID,cPBVBillType,cPBVCode,cPTCode,dPBVDate,
                        cVenCode,cUnitCode,cexch_name,cExchRate,iPBVTaxRate,cPBVMemo,cInCode,cBusType,
                        cPBVMaker,bNegative,bOriginal,bFirst,iVTid,cSource,iDiscountTaxType,
                        cContactCode,cVenPerson,IsWfControlled,cDepCode,cPayCode ,cVenAccount
                        ,cVenBank,dVouDate,cPersonCode )
                        VALUES({0},@cPBVBillType,@cPBVCode,@cPTCode,CONVERT(varchar(12),GETDATE(),23),
                        @cVenCode,@cVenCode,'人民币',1,{4},'','cInCode','普通采购',
                        @cPBVMaker,0,0,0,131468,'采购',0
                        ,@cContactCode,@cVenPerson,{16},(select cDept_num from hr_hi_person where cPsn_Num=@MUSER),@cPayCode,@cVenAccount,@cVenBank,@dPBVDate,@MUSER)";
                        }
                        else
                        {
                            sqlstrddyzt = @" INSERT INTO PurBillVouch (PBVID,cPBVBillType,cPBVCode,cPTCode,dPBVDate,
                        cVenCode,cUnitCode,cexch_name,cExchRate,iPBVTaxRate,cPBVMemo,cInCode,cBusType,
                        cPBVMaker,bNegative,bOriginal,bFirst,iVTid,cSource,iDiscountTaxType,
                        cContactCode,cVenPerson,IsWfControlled,cDepCode,cPayCode ,cVenAccount,
                        cVenBank,dVouDate,cPersonCode )
                        VALUES({0},@cPBVBillType,@cPBVCode,@cPTCode,CONVERT(varchar(12),GETDATE(),23),
                        @cVenCode,@cVenCode,'人民币',1,{4},'','cInCode','普通采购',
                        @cPBVMaker,0,0,0,131468,'采购',0
                        ,@cContactCode,@cVenPerson,{16},(select cDept_num from hr_hi_person where cPsn_Num=@MUSER),NUll,@cVenAccount,@cVenBank,@dPBVDate,@MUSER)";
                        }

                        // string.Format fills only {0} (PBVID), {4} (tax rate as a decimal) and
                        // {16} (IsWfControlled). The other arguments have no placeholder, and
                        // every other value goes in as a parameter.
                        sqlstrddyzt = string.Format(sqlstrddyzt, PBVID, cPBVBillType, item.cPBVCode.Trim(), cVenCode, Convert.ToDecimal(iPBVTaxRate), cPBVMaker,
                            cPBVBillType, strPersonCode, cVenPerson, sDepCode, cVenPayCond, cVenAccount,
                            cVenBank, dPBVDate, strcPTCode, item.MUSER, IsWfControlled);
                        //配送方式
                        objCom.Parameters.Clear();
                        if (strcPTCode == "")
                        {

                            // No delivery code found: cPTCode is written as NULL rather than as an
                            // empty string.
                            objCom.Parameters.Add(new SqlParameter("@cPTCode", DBNull.Value));
                        }
                        else
                        {

                            objCom.Parameters.Add(new SqlParameter("@cPTCode", strcPTCode));
                        }
                        objCom.Parameters.Add(new SqlParameter("@cPBVBillType", cPBVBillType ?? ""));
                        objCom.Parameters.Add(new SqlParameter("@cPBVCode", item.cPBVCode.Trim()));
                        objCom.Parameters.Add(new SqlParameter("@cVenCode", cVenCode ?? ""));
                        objCom.Parameters.Add(new SqlParameter("@cPBVMaker", cPBVMaker));
                        objCom.Parameters.Add(new SqlParameter("@cContactCode", strPersonCode));
                        objCom.Parameters.Add(new SqlParameter("@cVenPerson", cVenPerson));
                        objCom.Parameters.Add(new SqlParameter("@cPayCode", cVenPayCond ?? ""));
                        objCom.Parameters.Add(new SqlParameter("@cVenAccount", cVenAccount ?? ""));
                        objCom.Parameters.Add(new SqlParameter("@cVenBank", cVenBank ?? ""));
                        objCom.Parameters.Add(new SqlParameter("@dPBVDate", dPBVDate ?? ""));
                        objCom.Parameters.Add(new SqlParameter("@MUSER", item.MUSER ?? ""));
                        objCom.CommandText = sqlstrddyzt;
                        try
                        {
                            // The header insert must affect at least one row. Otherwise, or on a
                            // SQL error, it throws and the outer catch rolls back.
                            if (objCom.ExecuteNonQuery() <= 0)
                            {
                                throw new Exception("发票号" + item.cPBVCode.Trim() + "生成发票单表头失败，受影响行数<=0；");
                            }
                        }
                        catch (Exception excExc)
                        {
                            throw new Exception("发票号" + item.cPBVCode.Trim() + "生成发票单表头失败！异常：" + excExc.Message + "；SQL：\r\n" + sqlstrinst, excExc);
                        }

                        //行号
                        int idetailindex = 0;
                        foreach (var items in item.details)
                        {
                            // 1-based line number, written to ivouchrowno through {4}.
                            idetailindex++;

                            string sqlupdatestroders = string.Empty;

                            //表体数据
                            string sInvCode = items.cInvCode; //存货编码
                            // Parsed with the current culture and pasted into the text through
                            // {3}. A non-numeric quantity throws and aborts the work point.
                            decimal iPBVQuantity = Convert.ToDecimal(items.iPBVQuantity);//单据数量
                            string ReturnDocID = items.ReturnDocID;
                            string ReturnDocLineID = items.ReturnDocLineID;
                            //拼接sql语句
                            string sqlstrodsde = @" 
                            INSERT INTO PurBillVouchs 
                            (ID,PBVID,cInvCode,bExBill,iPBVQuantity,
                            iNum,iOriCost,iOriTaxCost,iOriTaxPrice,iOriMoney,
                            iOriSum,iCost,iMoney,iTaxPrice,iSum,
                            iTaxRate,RdsId,UpSoType,bCosting,bTaxCost,
                            iinvexchrate,brettax,ivouchrowno,iPOsID)
                            select {0},{1},@cInvCode, 0,{3},
                            0,b.iOriCost,
                            ROUND(iOriTaxCost,4) AS iOriTaxCost,--原币含税单价 
                            ROUND(iOriTaxPrice,2) AS iOriTaxPrice ,--原币税额
                            ROUND(iOriMoney,2)AS iOriMoney,--原币金额
                            ROUND(b.iOriSum,2) AS iOriSum,--原币价税合计 
                            ROUND(iUnitCost,4) AS iCost,--本币无税单价 
                            ROUND(b.iPrice,2) AS iMoney,--本币金额 
                            ROUND(iTaxPrice,2)  AS iTaxPrice, --本币税额
                            --round(round(round(iOriCost*a.iExchRate,4)*{3} ,2)*(1+b.iTaxRate /100),2) AS iSum,
                            round(b.iSum,2) AS iSum,--本币价税合计 
                            b.iTaxRate,
                            b.AutoID ,'rd',0,1,0,
                            0,{4},b.iPOsID     
                             from  RdRecord01 a
                           Left join  RdRecords01 b on a.ID =b.ID 
                            LEFT JOIN dbo.exch z ON a.cExch_Name =z.cexch_name AND z.itype='2'  AND z.iYear=@Year AND z.iperiod=@Month
                            Where a.ccode =@ReturnDocID and b.autoid=@ReturnDocLineID ";
                            // After the insert, the receipt line's iSumBillQuantity is set to the
                            // total iPBVQuantity of all invoice lines whose RdsId points at it,
                            // including the one just inserted. Example: 30 already invoiced plus
                            // 20 now gives 50.
                            sqlstrodsde += "update b set iSumBillQuantity=isnull(c.iPBVQuantity,0)\r\n                             from RdRecord01 a inner join RdRecords01 b  on a.id=b.ID\r\n                            Left join RdRecord01 d on a.ID =d.ID \r\n                             left join (\r\n                             select RdsId,sum(isnull(iPBVQuantity ,0)) iPBVQuantity from PurBillVouchs group by RdsId) c on b.autoid=c.RdsId\r\n                            Where d.ccode =@ReturnDocID and b.autoid=@ReturnDocLineID";
                            // Only {0} (line id), {1} (header id), {3} (quantity) and {4} (row
                            // number) appear in the text. The SELECT copies prices from the
                            // receipt line, with unit prices rounded to 4 places and amounts to 2,
                            // and carries its iPOsID over.
                            sqlstrodsde = string.Format(sqlstrodsde, AutoId, PBVID, sInvCode, iPBVQuantity, idetailindex, ReturnDocID, ReturnDocLineID, items.Year, items.Month);
                            objCom.Parameters.Clear();
                            objCom.Parameters.Add(new SqlParameter("@cInvCode", sInvCode ?? ""));
                            objCom.Parameters.Add(new SqlParameter("@ReturnDocID", ReturnDocID ?? ""));
                            objCom.Parameters.Add(new SqlParameter("@ReturnDocLineID", ReturnDocLineID ?? ""));
                            objCom.Parameters.Add(new SqlParameter("@Year", items.Year ?? ""));
                            objCom.Parameters.Add(new SqlParameter("@Month", items.Month ?? ""));
                            objCom.CommandText = sqlstrodsde;
                            try
                            {
                                // ExecuteNonQuery reports the rows affected by both statements
                                // together. This fails only when neither the insert nor the update
                                // touched a row, for example when the receipt line does not exist.
                                if (objCom.ExecuteNonQuery() <= 0)
                                {
                                    throw new Exception("发票号" + item.cPBVCode.Trim() + "生成发票单表体失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception excExc)
                            {
                                throw new Exception("发票号" + item.cPBVCode.Trim() + "生成发票单表体失败！异常：" + excExc.Message + "；SQL：\r\n" + sqlstrinst, excExc);
                            }
                            // Write-back to the purchase order line linked through the iPOsID of
                            // the invoice line with id AutoId: first the invoiced quantity, then
                            // the original and local invoiced amounts.
                            sqlupdatestroders = @"update x set iInvQTY=isnull(iInvQTY,0)+y.iPBVQuantity   --,fPoValidQuantity=isnull(fPoValidQuantity,0)+y.iPBVQuantity
                                        from PO_Podetails x inner join PurBillVouchs y on x.ID=y.iPOsID
                                        where  y.id ='" + AutoId.ToString() + @"'
                                        ";
                            sqlupdatestroders += @"update x set iInvMoney=isnull(iInvMoney,0)+y.iOriSum,iNatInvMoney=isnull(iNatInvMoney,0)+y.iSum 
                                         from PO_Podetails x inner join PurBillVouchs y on x.ID=y.iPOsID
                                        where  y.id ='" + AutoId.ToString() + @"'

                                        ";
                            objCom.CommandText = sqlupdatestroders;
                            try
                            {
                                // An invoice line with no matching purchase order line updates no
                                // row and aborts the work point, so every receipt line invoiced
                                // here must lead to a purchase order line.
                                if (objCom.ExecuteNonQuery() <= 0)
                                {
                                    throw new Exception("发票号" + item.cPBVCode.Trim() + "回写采购订单失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception excExc)
                            {
                                throw new Exception("发票号" + item.cPBVCode.Trim() + "回写采购订单失败！异常：" + excExc.Message + "；SQL：\r\n" + sqlstrinst, excExc);
                            }
                            // The next detail line gets the next lower id.
                            AutoId--;
                        }
                    }
                    if (error != "")
                    {
                        throw new Exception((error));
                    }
                    //提交更新数据库
                    if (sqlstrinst != "")
                    {
                        DBHelper.ExecuteNonQuery(sqlstrinst, objCom);
                    }
                    // Commits every invoice of this work point at once. IsSuccess is set only
                    // after the commit.
                    objCom.Transaction.Commit();//提交事务
                    retez.IsSuccess = true;
                }
            }
            catch (Exception ex)
            {
                if (objCom.Transaction != null)
                {
                    // Rolls back every header, line and write-back of the failing work point.
                    objCom.Transaction.Rollback();
                }

                log.Error(ex.Message);
                throw new Exception(ex.Message);
            }
            finally
            {
                if (objCon.State == ConnectionState.Open)
                {
                    objCon.Close();//关闭数据库
                }
                objCon.Dispose();
            }
            return retez;
        }


        #endregion
    }
}
