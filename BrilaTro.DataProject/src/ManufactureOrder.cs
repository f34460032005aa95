/*
 * Reads, creates and deletes manufacturing orders in an ERP SQL Server database, grouping the
 * incoming orders by their WorkPoint. Each public method loops over the distinct work points. For
 * each point it opens one connection and one transaction, handles that point's orders on a single
 * shared SqlCommand, and commits once all of them succeed. A created order is a mom_order header
 * plus, per detail line, a mom_orderdetail row and a mom_morder row. CreateManufactureOrder also
 * writes mom_moallocate rows expanded from the bill of materials. Ids and bill numbers come from
 * DBHelper on the same transaction, and results go back as strings.
 */
namespace BrilaTro.DataProject
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Reflection;
    using BrilaTro.Common;
    using BrilaTro.Entity;
    using log4net;
    using Newtonsoft.Json;

    /// <summary>
    /// Holds no per-instance state. Every method works only from its argument and the static
    /// settings below, and each call opens its own connections.
    /// </summary>
    public class ManufactureOrder
    {
        /// <summary>
        /// Logger named after this class. Each method logs the failure message here before
        /// rethrowing.
        /// </summary>
        private static ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Base ERP connection string from appSettings. Each method pairs it with a work point
        /// through DBHelper.ConnectionStringFor, so one setting serves every work point.
        /// </summary>
        private static string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        /// <summary>
        /// Read once when the type loads. Both create methods declare a local ERPDB taken from the
        /// work point, which hides this field inside their loops.
        /// </summary>
        private static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];
        private static string Type = ConfigurationManager.AppSettings["Type"];

        /// <summary>
        /// 获取生产订单
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public string GET(List<LANTAVIAManufactureOrder> infos)
        {
            // Returns matching orders as one JSON table. PODT holds each order's query result, and
            // DTDT accumulates them across all orders and work points.
            DataTable PODT = null;
            DataTable DTDT = null;
            // An empty list is rejected before any connection is opened.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string strerrmsg = string.Empty;
            SqlConnection erpSqlConnection = new SqlConnection();
            SqlCommand cmdCmd = new SqlCommand();
            string SQlstr = string.Empty;
            // The distinct work points fix the grouping. For orders with points A, B, A the outer
            // loop runs twice, and the inner loop picks out both A orders on the first pass.
            foreach (var i in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    // Each work point gets a fresh connection, which the finally block disposes
                    // before the next point's connection is opened.
                    erpSqlConnection = new SqlConnection(DBHelper.ConnectionStringFor(connString, i));
                    erpSqlConnection.Open();
                    // Every read for this work point runs on this transaction through cmdCmd.
                    // cmdCmd is also handed to DBHelper so its lookups share the same connection.
                    SqlTransaction myTrans = erpSqlConnection.BeginTransaction();
                    cmdCmd = new SqlCommand();
                    cmdCmd.Transaction = myTrans;
                    cmdCmd.Connection = erpSqlConnection;
                    foreach (LANTAVIAManufactureOrder order in infos)
                    {
                        if (i != order.WorkPoint)
                        {
                            continue;
                        }

                        LANTAVIAUserInfo personinfo = new LANTAVIAUserInfo();
                        // Resolves the caller to a user record on the open transaction. Its
                        // UserName, not order.User, is the value the creator filter later compares
                        // against.
                        personinfo = DBHelper.GetPersonInfo(order.User, cmdCmd);
                        // An operation time before 1 January 2000 aborts the whole work point and
                        // rolls back its transaction.
                        if (order.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + order.MTime);
                        }

                        // Header, detail, schedule dates, department and warehouse are
                        // inner-joined. A detail line without a matching department, warehouse or
                        // mom_morder row therefore drops out of the result. The extra-define table
                        // is left-joined and does not filter rows.
                        SQlstr = @"  select a.MoId ,a.MoCode ,a.CreateUser ,a.CreateTime ,b.RelsUser ,b.RelsTime ,b.MoDId ,b.SortSeq,b.InvCode,b.Qty,b.AuxQty,b.QualifiedInQty,b.MDeptCode,
                              e.CDEPNAME, b.WhCode cWhCode,f.cWhName,c.StartDate,c.DueDate   FROM  dbo.mom_order a 
                                        INNER JOIN  dbo.mom_orderdetail b ON a.MoId = b.MoId
                                        INNER JOIN  dbo.mom_morder c ON b.MoDId = c.MoDId
                                        LEFT JOIN  dbo.mom_orderdetail_extradefine d ON b.MoDId = d.MoDId
										INNER JOIN DEPARTMENT e ON b.MDeptCode=e.CDEPCODE
                                        INNER JOIN Warehouse f ON b.WhCode=f.cWhCode WHERE 1=1";
                        // Placeholders {0}, {1} and {2} are appended only for the filters in use.
                        // string.Format later supplies all three arguments, and unused ones are
                        // ignored.
                        if (!string.IsNullOrWhiteSpace(order.MOCode))
                        {
                            SQlstr += @" and a.MoCode='{0}'";
                        }

                        // A DateTime always formats to a non-empty string, so this time filter is
                        // added for every order.
                        if (!string.IsNullOrWhiteSpace(order.MTime.ToString()))
                        {

                            // Uses the first non-null of close time, change-audit time, audit
                            // time, modify time and create time, in that order. For example, an
                            // order with no close or change-audit time is compared by its
                            // cAuditTime.
                            SQlstr += @" and ISNULL(b.cbCloseTime,ISNULL(a.cChangAuditTime,ISNULL(a.cAuditTime, ISNULL(a.cModifyTime, a.CreateTime))))>='{1}'";


                        }

                        // The check looks at order.User, but the value placed into the query is
                        // the UserName resolved by GetPersonInfo.
                        if (!string.IsNullOrWhiteSpace(order.User))
                        {
                            SQlstr += "and a.CreateUser='{2}'";
                        }

                        // Single quotes in the order code and user name are doubled so they stay
                        // inside their SQL literals; for example, O'K becomes O''K. MTime is
                        // inserted in its default string format.
                        SQlstr = string.Format(SQlstr, (order.MOCode ?? string.Empty).Replace("'", "''"), order.MTime, (personinfo.UserName ?? string.Empty).Replace("'", "''"));

                        // Runs on the same command and transaction as the user lookup above.
                        PODT = DBHelper.SQlReturnData(SQlstr, cmdCmd);
                        // Any order with no rows fails the whole call. The message names the order
                        // code, and the work point's transaction is rolled back.
                        if ((PODT.Rows.Count <= 0) || (PODT == null))
                        {
                            throw new Exception("生产订单：" + order.MOCode + "，无信息！");
                        }

                        // The first result table becomes the accumulator itself, and later tables
                        // are merged into it. Two orders returning 2 and 3 rows leave DTDT with 5
                        // rows, since the query yields the same columns every time.
                        if (DTDT == null)
                        {
                            DTDT = PODT;
                        }
                        else
                        {
                            DTDT.Merge(PODT);
                        }

                        // Resets the shared command so the next order starts in text mode with no
                        // leftover parameters.
                        cmdCmd.CommandType = CommandType.Text;
                        cmdCmd.Parameters.Clear();
                    }

                    // Commits once every order of this work point has been read. Tables merged
                    // from earlier work points remain in DTDT.
                    cmdCmd.Transaction.Commit();
                }
                catch (Exception exc)
                {
                    // A failure rolls back only the current work point. Work points handled in
                    // earlier passes of the outer loop have already committed.
                    if (cmdCmd.Transaction != null)
                    {
                        cmdCmd.Transaction.Rollback();
                    }

                    log.Error(exc.Message);
                    // The rethrown exception carries only the message text, not the original
                    // exception type or stack.
                    throw new Exception(exc.Message);
                }
                finally
                {
                    // Runs on success and failure alike, so the connection is closed before the
                    // next work point opens its own.
                    if (erpSqlConnection.State == ConnectionState.Open)
                    {
                        erpSqlConnection.Close();
                    }

                    erpSqlConnection.Dispose();
                }
            }

            // Newtonsoft serializes the DataTable as an array of row objects keyed by column name.
            return JsonConvert.SerializeObject(DTDT);
        }

        /// <summary>
        /// 创建生产顶订单
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string CreateManufactureOrder(List<LANTAVIAManufactureOrder> Bills)
        {
            // Returns an empty string on success; any failure surfaces as an exception. For each
            // order it writes the header, then for each detail line the detail, the schedule and
            // the BOM-expanded allocation rows.
            string strreturn = "";
            List<LANTAVIAManufactureOrder> Bills_data = new List<LANTAVIAManufactureOrder>();
            // One timestamp is taken for the whole call and passed to the bill-number generator
            // for every order.
            DateTime snow = DateTime.Now;
            int count = 0;
            VouchKey key = new VouchKey();
            List<ICSPOArrive> detailinfo = new List<ICSPOArrive>();
            // An empty list is rejected before any connection or id reservation happens.
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }

            string strerrmsg = string.Empty;
            SqlConnection erpSqlConnection = new SqlConnection();
            SqlCommand cmdCmd = new SqlCommand();

            // Each work point's orders are written in their own transaction. A failure in the
            // second group leaves the first group's orders committed.
            foreach (var i in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    erpSqlConnection = new SqlConnection(DBHelper.ConnectionStringFor(connString, i));
                    erpSqlConnection.Open();
                    // The header, details, allocations, and the id and number reservations below
                    // all run on this one transaction.
                    SqlTransaction myTrans = erpSqlConnection.BeginTransaction();
                    cmdCmd = new SqlCommand();
                    cmdCmd.Transaction = myTrans;
                    cmdCmd.Connection = erpSqlConnection;
                    foreach (LANTAVIAManufactureOrder order in Bills)
                    {
                        if (i != order.WorkPoint)
                        {
                            continue;
                        }

                        LANTAVIAUserInfo personinfo = new LANTAVIAUserInfo();
                        // User lookup runs on the open transaction. Its UserName becomes
                        // CreateUser on the header row.
                        personinfo = DBHelper.GetPersonInfo(order.User, cmdCmd);
                        
                        // The number of detail lines tells GetAllCode how many child ids to
                        // reserve for this order.
                        count = order.details.Count();
                        // The database name for the id request is the second underscore-separated
                        // segment of the work point; for example, A_B gives B. A work point
                        // without an underscore throws here.
                        string ERPDB = order.WorkPoint.Split('_')[1];
                        Dictionary<string, int> FvInterIDs = new Dictionary<string, int>();
                        // The result is keyed iFatherId and iChildId, and the next two lines read
                        // both keys. A missing key throws KeyNotFoundException.
                        FvInterIDs = DBHelper.GetAllCode(ERPDB ?? string.Empty, "mom_order", count.ToString() ?? string.Empty, order.WorkPoint, cmdCmd);
                        // FinterID becomes the header MoId and also the suffix of this order's
                        // temp-table names.
                        var FinterID = Convert.ToInt32(FvInterIDs["iFatherId"].ToString());
                        // SinterID starts at iChildId and counts down by one per detail line. With
                        // iChildId 500 and three lines, the MoDIds are 500, 499 and 498.
                        var SinterID = Convert.ToInt32(FvInterIDs["iChildId"].ToString());
                        DateTime FvTime = DateTime.Now;
                        //单据编码
                        string BillNo = DBHelper.GetAllRDCode("MO21", snow.ToString() ?? string.Empty, "admin", string.Empty, order.WorkPoint, cmdCmd);
                        // This check runs after the ids and bill number are drawn. Throwing here
                        // rolls those back together with the rest of the work point.
                        if (order.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + order.MTime);
                        }

                        string SQLhead = string.Empty;

                        // The header insert is fully parameterized. Its dates come from the server
                        // clock, and VTid receives the first child id.
                        SQLhead = @"INSERT INTO mom_order(MoId, MoCode,cSysBarCode, CreateDate, CreateTime,
                             CreateUser, ModifyDate, ModifyTime, ModifyUser, UpdCount ,
                             VTid,RelsVTid) 
                            values (@MoId,@MoCode,NULL, CONVERT(VARCHAR(10),GETDATE(),23), GETDATE(),
                             @CreateUser, NULL, NULL, NULL, 0 ,
                             @VTID,0)" + Environment.NewLine;

                        // Clears the parameters left by the previous order's statements before
                        // binding the header values.
                        cmdCmd.Parameters.Clear();
                        cmdCmd.Parameters.Add(new SqlParameter("@MoId", FinterID));
                        cmdCmd.Parameters.Add(new SqlParameter("@MoCode", BillNo));
                        cmdCmd.Parameters.Add(new SqlParameter("@CreateUser", personinfo.UserName));
                        cmdCmd.Parameters.Add(new SqlParameter("@VTID", SinterID));
                        cmdCmd.CommandText = SQLhead;

                        try
                        {
                            // Zero affected rows counts as failure. The catch re-wraps every error
                            // so the logged and thrown message includes the SQL text.
                            if (cmdCmd.ExecuteNonQuery() <= 0)
                            {
                                log.Error("生成生产顶订单表头失败，受影响行数<=0；");
                                throw new Exception("生成生产顶订单表头失败，受影响行数<=0；");
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error("生成生产顶订单表头失败！异常：" + ex.Message + "；SQL：\r\n" + SQLhead, ex);
                            throw new Exception("生成生产顶订单表头失败！异常：" + ex.Message + "；SQL：\r\n" + SQLhead, ex);
                        }

                        // Each detail line gets its mom_orderdetail row, its mom_morder row and
                        // its mom_moallocate rows before the next line starts.
                        foreach (LANTAVIAManufactureOrders orderdetail in order.details)
                        {
                            // The detail is inserted by a SELECT over the BOM tables, so BomId,
                            // BomType and PartId come from the BOM whose parent part has the
                            // line's InvCode. An item with no BOM inserts nothing and fails the
                            // affected-rows check below. Several matching BOMs insert one row
                            // each.
                            SQLhead = string.Format(@"INSERT INTO mom_orderdetail(MoDId, MoId, SortSeq, MoClass, MoTypeId,
                                     Qty, MrpQty, AuxUnitCode, AuxQty, ChangeRate,
                                     MoLotCode, WhCode, MDeptCode, OrderType, OrderDId,
                                     OrderCode, OrderSeq, CustCode, DeclaredQty, QualifiedInQty,
                                     Status, OrgStatus, BomId, RoutingId, CustBomId,
                                     DemandId, PlanCode, PartId, InvCode,cbSysBarCode ,
                                     Free1, Free2, Free3, Free4, Free5, Free6, Free7, Free8, Free9, Free10 ,
                                     SfcFlag, CrpFlag, QcFlag,LeadTime,WIPType,
                                     SupplyWhCode,OpScheduleType,ReasonCode,Remark ,SourceQCId,
                                     SourceQCDId,SourceMoId,SourceMoDId,SourceQCVouchType,SourceSvcVouchType,
                                     PAllocateId ,RelsTime,AuditStatus,Iswfcontrolled,iVerifyState,
                                     iReturnCount ,CollectiveFlag,SoType,ReformFlag, RelsUser, 
                                     RelsDate, FmFlag,BomType,RoutingType,OrdFlag,
                                     RunCardFlag,RequisitionFlag,AlloVTid,RelsAlloVTid)  
                                    SELECT @MoDId, @MoId, @SortSeq, '1', NULL, 
                                        @Qty, 0, NULL, @AuxQty, NULL,
                                        NULL, @WhCode, @MDeptCode, '0', '0', 
                                        NULL, NULL,NULL, '0', '0', 
                                        '3', '2', a.BomId, '0', '0',
                                        '0', NULL, c.PartId, @InvCode,'' , 
                                        '', '', '', '', '', '', '', '', '', '' , 
                                        '0', '0', '0', '0','',
                                        NULL,'3',NULL,'','0',
                                        '0','0','0','0','0',
                                        '0',GETDATE(),'1','0','0',
                                        '0' ,'0','0','0',@RelsUser,
                                        NULL, '0' ,a.BomType,'0','0',
                                        '0','0',NULL,NULL
                                        FROM dbo.bom_bom a
                                        INNER JOIN dbo.bom_parent b ON	a.BomId = b.BomId
                                        INNER JOIN dbo.bas_part c ON b.ParentId = c.PartId
                                        WHERE c.InvCode=@InvCode
                                    " + Environment.NewLine);

                            cmdCmd.Parameters.Clear();
                            // The detail id is the current SinterID, and the header id is bound
                            // last as @MoId.
                            cmdCmd.Parameters.Add(new SqlParameter("@MoDId", SinterID));
                            cmdCmd.Parameters.Add(new SqlParameter("@SortSeq", orderdetail.Sequence));
                            cmdCmd.Parameters.Add(new SqlParameter("@MDeptCode", orderdetail.DepCode));
                            cmdCmd.Parameters.Add(new SqlParameter("@WhCode", orderdetail.WHCode));
                            cmdCmd.Parameters.Add(new SqlParameter("@Qty", orderdetail.Quantity));
                            // AuxQty becomes NULL when Amount is zero. Otherwise it is sent as
                            // text rounded to two places; for example, 3.456 becomes 3.46.
                            if (orderdetail.Amount == 0)
                            {
                                cmdCmd.Parameters.Add(new SqlParameter("@AuxQty", DBNull.Value));
                            }
                            else
                            {
                                cmdCmd.Parameters.Add(new SqlParameter("@AuxQty", orderdetail.Amount.ToString("0.00")));
                            }

                            cmdCmd.Parameters.Add(new SqlParameter("@InvCode", orderdetail.InvCode));
                            // RelsUser takes order.User as sent, not the resolved UserName used on
                            // the header.
                            cmdCmd.Parameters.Add(new SqlParameter("@RelsUser", order.User));
                            cmdCmd.Parameters.Add(new SqlParameter("@MoId", FinterID));
                            cmdCmd.CommandText = SQLhead;

                            try
                            {
                                if (cmdCmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成生产顶订单表头失败，受影响行数<=0；");
                                    throw new Exception("生成生产顶订单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("生成生产顶订单表头失败！异常：" + ex.Message + "；SQL：\r\n" + SQLhead, ex);
                                throw new Exception("生成生产顶订单表头失败！异常：" + ex.Message + "；SQL：\r\n" + SQLhead, ex);
                            }

                            // The schedule row reuses the same MoDId and MoId, with start and due
                            // dates written into the SQL as literal text. The detail parameters
                            // stay attached to the command but are not referenced by this
                            // statement.
                            SQLhead = string.Format(@"INSERT INTO mom_morder(MoDId, MoId, StartDate, DueDate) 
                            values (" + SinterID.ToString() + ", " + FinterID.ToString() + ", '" + orderdetail.StartDate.ToString() + "', '" + orderdetail.DueDate.ToString() + "') " + Environment.NewLine);
                            cmdCmd.CommandText = SQLhead;

                            try
                            {
                                if (cmdCmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生产订单资料表失败，受影响行数<=0；");
                                    throw new Exception("生产订单资料表失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("生产订单资料表失败！异常：" + ex.Message + "；SQL：\r\n" + SQLhead, ex);
                                throw new Exception("生产订单资料表失败！异常：" + ex.Message + "；SQL：\r\n" + SQLhead, ex);
                            }

                            //更新子件生成用料表

                            SQLhead = string.Format(@"SELECT c.InvCode AS PInvCode,0 AS [Level],	CAST(1 AS nvarchar(MAX)) AS SEQ,CAST(1 AS nvarchar(MAX)) AS Sort,
	                                        d.MoDId,a.SortSeq,a.OpSeq,a.ComponentId,
	                                        a.FVFlag,a.BaseQtyN,a.BaseQtyD,'0' AS ParentScrap,a.CompScrap,
	                                        CAST(d.Qty AS DECIMAL(28,6)) AS Qty,'0' AS IssQty,'0' AS DeclaredQty, @StartDate AS StartDemDate, @DueDate AS EndDemDate,
	                                        NULL AS WhCode,NULL AS LotNo,e.WIPType,a.ByproductFlag,'0' AS QcFlag,
	                                        '0' AS Offset,a.Free1,a.Free2,a.Free3,
	                                        a.Free4,a.Free5,a.Free6,a.Free7,a.Free8,
	                                        a.Free9,a.Free10,a.OpComponentId,a.Define22,a.Define23,
	                                        a.Define24,a.Define25,a.Define26,a.Define27,a.Define28,
	                                        a.Define29,a.Define30,a.Define31,a.Define32,a.Define33,
	                                        a.Define34,a.Define35,a.Define36,a.Define37,'0' AS ReplenishQty,
	                                        a.Remark,'0' AS TransQty,a.ProductType,'0' AS SoType,NULL AS SoDId,
	                                        NULL AS SoCode,NULL AS SoSeq,NULL AS DemandCode,'0' AS QmFlag,'0' AS OrgQty,
	                                        '0' AS OrgAuxQty,NULL AS CostItemCode,NULL AS CostItemName,'0' AS RequisitionFlag,'0' AS RequisitionQty,
	                                        '0' AS RequisitionIssQty,'0' AS CostWIPRel,NULL AS MoallocateSubId,NULL AS cSubSysBarCode,'0' AS PickingQty,
	                                        '0' AS PickingAuxQty,'0' AS UpperMoQty,'0' AS InvAlloeFlag,NULL AS FactoryCode
                                        INTO #TempBOMP{0}
                                        FROM bas_part c 
                                        INNER JOIN mom_orderdetail d ON c.PartId=d.PartId
                                        LEFT JOIN bom_parent b ON 1<>1 --b.ParentId=c.PartId
                                        LEFT JOIN bom_opcomponent a ON a.BomId=b.BomId
                                        LEFT JOIN bom_opcomponentopt e ON a.OptionsId=e.OptionsId 
                                        WHERE d.MoDId={1}
                                        ORDER BY d.MoDId
                                        ;

                                        SELECT  row_number() OVER (partition by c.InvCode ORDER BY c.InvCode,d.SortSeq) AS SEQ,c.InvCode AS PInvCode,f.InvCode AS InvCode,
	                                        d.SortSeq,d.OpSeq,d.ComponentId,
	                                        d.FVFlag,d.BaseQtyN,d.BaseQtyD,'0' AS ParentScrap,d.CompScrap,
	                                        CAST(d.BaseQtyN/d.BaseQtyD AS DECIMAL(28,6)) AS Qty,'0' AS IssQty,'0' AS DeclaredQty, @StartDate AS StartDemDate, @DueDate AS EndDemDate,
	                                        NULL AS WhCode,NULL AS LotNo,e.WIPType,d.ByproductFlag,'0' AS QcFlag,
	                                        '0' AS Offset,d.Free1,d.Free2,d.Free3,
	                                        d.Free4,d.Free5,d.Free6,d.Free7,d.Free8,
	                                        d.Free9,d.Free10,d.OpComponentId,d.Define22,d.Define23,
	                                        d.Define24,d.Define25,d.Define26,d.Define27,d.Define28,
	                                        d.Define29,d.Define30,d.Define31,d.Define32,d.Define33,
	                                        d.Define34,d.Define35,d.Define36,d.Define37,'0' AS ReplenishQty,
	                                        d.Remark,'0' AS TransQty,d.ProductType,'0' AS SoType,NULL AS SoDId,
	                                        NULL AS SoCode,NULL AS SoSeq,NULL AS DemandCode,'0' AS QmFlag,'0' AS OrgQty,
	                                        '0' AS OrgAuxQty,NULL AS CostItemCode,NULL AS CostItemName,'0' AS RequisitionFlag,'0' AS RequisitionQty,
	                                        '0' AS RequisitionIssQty,'0' AS CostWIPRel,NULL AS MoallocateSubId,NULL AS cSubSysBarCode,'0' AS PickingQty,
	                                        '0' AS PickingAuxQty,'0' AS UpperMoQty,'0' AS InvAlloeFlag,NULL AS FactoryCode
                                        INTO #TempBOM{0}
                                        FROM dbo.bom_bom a
                                        INNER JOIN dbo.bom_parent b on	a.BomId = b.BomId
                                        INNER JOIN dbo.bas_part c on b.ParentId = c.PartId
                                        INNER JOIN dbo.bom_opcomponent d on a.BomId=d.BomId
                                        INNER JOIN dbo.bom_opcomponentopt e ON d.OptionsId=e.OptionsId
                                        INNER JOIN dbo.bas_part f on d.ComponentId = f.PartId
                                        WHERE a.VersionEndDate>=CONVERT(VARCHAR(10),GETDATE(),23)
                                        ORDER BY c.InvCode,d.SortSeq
                                        ;
                                        WITH LANTAVIABomALL AS
                                        (
	                                        SELECT
		                                        PInvCode AS TInvCode,
		                                        PInvCode AS PInvCode,
		                                        PInvCode AS InvCode,
		                                        --CAST('1' AS tinyint) AS WIPType,
		                                        [Level],
		                                        SEQ,
		                                        CAST(REPLICATE('0',5-len(Sort))+Sort  AS nvarchar(MAX)) AS Sort,
	                                        MoDId,SortSeq,OpSeq,ComponentId,
	                                        FVFlag,BaseQtyN,BaseQtyD,ParentScrap,CompScrap,
	                                        CAST(Qty AS DECIMAL(28,6)) AS Qty,IssQty,DeclaredQty, StartDemDate, EndDemDate,
	                                        WhCode,LotNo,WIPType,ByproductFlag,QcFlag,
	                                        Offset,Free1,Free2,Free3,
	                                        Free4,Free5,Free6,Free7,Free8,
	                                        Free9,Free10,OpComponentId,Define22,Define23,
	                                        Define24,Define25,Define26,Define27,Define28,
	                                        Define29,Define30,Define31,Define32,Define33,
	                                        Define34,Define35,Define36,Define37,ReplenishQty,
	                                        Remark,TransQty,ProductType,SoType,SoDId,
	                                        SoCode,SoSeq,DemandCode,QmFlag,OrgQty,
	                                        OrgAuxQty,CostItemCode,CostItemName,RequisitionFlag,RequisitionQty,
	                                        RequisitionIssQty,CostWIPRel,MoallocateSubId,cSubSysBarCode,PickingQty,
	                                        PickingAuxQty,UpperMoQty,InvAlloeFlag,FactoryCode
	                                        FROM
		                                        #TempBOMP{0}
                                        UNION ALL
	                                        SELECT
		                                        b.TInvCode,
		                                        a.PInvCode,
		                                        a.InvCode,
		                                        --a.WIPType,
		                                        b.[Level]+1 AS [Level],
		                                        CAST(b.SEQ AS nvarchar(MAX))+'.'+CAST(a.SEQ AS nvarchar(MAX)) AS SEQ,
		                                        CAST(b.Sort+'.'+REPLICATE('0',5-len(a.SEQ))+CAST(a.SEQ AS nvarchar(MAX)) AS nvarchar(MAX)) AS Sort,
	                                        b.MoDId,a.SortSeq,a.OpSeq,a.ComponentId,
	                                        a.FVFlag,a.BaseQtyN,a.BaseQtyD,a.ParentScrap,a.CompScrap,
	                                        CAST(a.Qty*b.Qty AS DECIMAL(28,6))  AS Qty,a.IssQty,a.DeclaredQty, a.StartDemDate, a.EndDemDate,
	                                        a.WhCode,a.LotNo,a.WIPType,a.ByproductFlag,a.QcFlag,
	                                        a.Offset,a.Free1,a.Free2,a.Free3,
	                                        a.Free4,a.Free5,a.Free6,a.Free7,a.Free8,
	                                        a.Free9,a.Free10,a.OpComponentId,a.Define22,a.Define23,
	                                        a.Define24,a.Define25,a.Define26,a.Define27,a.Define28,
	                                        a.Define29,a.Define30,a.Define31,a.Define32,a.Define33,
	                                        a.Define34,a.Define35,a.Define36,a.Define37,a.ReplenishQty,
	                                        a.Remark,a.TransQty,a.ProductType,a.SoType,a.SoDId,
	                                        a.SoCode,a.SoSeq,a.DemandCode,a.QmFlag,a.OrgQty,
	                                        a.OrgAuxQty,a.CostItemCode,a.CostItemName,a.RequisitionFlag,a.RequisitionQty,
	                                        a.RequisitionIssQty,a.CostWIPRel,a.MoallocateSubId,a.cSubSysBarCode,a.PickingQty,
	                                        a.PickingAuxQty,a.UpperMoQty,a.InvAlloeFlag,a.FactoryCode
	                                        FROM
		                                        #TempBOM{0} a
	                                        INNER JOIN LANTAVIABomALL b ON a.PInvCode=b.InvCode
                                        --过滤：只显示一级，如果是虚拟件，查询下一级别
                                        WHERE b.[Level]='0' OR b.WIPType='4'
                                        )
                                        SELECT row_number() OVER (ORDER BY Sort) AS RowIndex,* INTO #TempMOAll{0} FROM LANTAVIABomALL WHERE [Level]<>'0' AND WIPType<>'4' ORDER BY Sort", FinterID, SinterID);

                            // The batch built above expands this detail's BOM into #TempMOAll
                            // suffixed with FinterID. #TempBOMP holds one anchor row for MoDId
                            // SinterID with the ordered Qty; its join to bom_parent uses 1<>1, so
                            // the component columns there come back NULL. #TempBOM holds every
                            // component of BOMs still valid today, numbered per parent InvCode by
                            // SortSeq, with Qty = BaseQtyN/BaseQtyD. No Clear runs before these
                            // two lines, so the dates join the detail parameters still on the
                            // command.
                            cmdCmd.Parameters.Add(new SqlParameter("@StartDate", orderdetail.StartDate));
                            // The recursive CTE starts at the anchor and joins components whose
                            // parent InvCode equals the previous row's InvCode. Each step
                            // multiplies Qty by the parent's Qty. It descends only from level 0 or
                            // through WIPType '4' rows. The final SELECT drops level 0 and WIPType
                            // '4' rows, so such components are replaced by their own children.
                            cmdCmd.Parameters.Add(new SqlParameter("@DueDate", orderdetail.DueDate));
                            // With a detail Qty of 10 and a component at BaseQtyN 2, BaseQtyD 1,
                            // that component lands at level 1 with Qty 20. Sort pads each SEQ to
                            // five digits, so the anchor is 00001 and its third child is
                            // 00001.00003. The padding keeps string order numeric: 00010 sorts
                            // after 00009. RowIndex numbers the kept rows 1 to N in that order.
                            cmdCmd.CommandText = SQLhead;

                            try
                            {
                                // Zero affected rows from the expansion batch is reported as a
                                // failure of the whole work point.
                                if (cmdCmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成生产顶订单表头失败，受影响行数<=0；");
                                    throw new Exception("生成生产顶订单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("生成生产顶订单表头失败！异常：" + ex.Message + "；SQL：\r\n" + SQLhead, ex);
                                throw new Exception("生成生产顶订单表头失败！异常：" + ex.Message + "；SQL：\r\n" + SQLhead, ex);
                            }

                            //用料ID：按展开的子件行数取号
                            int AllocateCount = Convert.ToInt32(DBHelper.SQlReturnData(string.Format("SELECT COUNT(*) FROM #TempMOAll{0}", FinterID), cmdCmd).Rows[0][0]);
                            // GetAllCode reserves AllocateCount ids, and iChildId is taken as the
                            // last of them. Subtracting the count gives a base just below the
                            // block. With 3 rows and iChildId 1050 the base is 1047, so RowIndex 1
                            // to 3 become AllocateIds 1048 to 1050.
                            var AllocateId = Convert.ToInt32(DBHelper.GetAllCode(ERPDB ?? string.Empty, "mom_moallocate", AllocateCount.ToString(), order.WorkPoint, cmdCmd)["iChildId"].ToString()) - AllocateCount;

                            // Copies every expanded row into mom_moallocate with AllocateId =
                            // RowIndex + base, so the ids follow the Sort order of the BOM tree.
                            SQLhead = string.Format(@" INSERT INTO mom_moallocate (AllocateId,MoDId,SortSeq,OpSeq,ComponentId,
                                    FVFlag,BaseQtyN,BaseQtyD,ParentScrap,CompScrap,
                                    Qty,IssQty,DeclaredQty,StartDemDate,EndDemDate,
                                    WhCode,LotNo,WIPType,ByproductFlag,QcFlag,
                                    Offset,InvCode,Free1,Free2,Free3,
                                    Free4,Free5,Free6,Free7,Free8,
                                    Free9,Free10,OpComponentId,Define22,Define23,
                                    Define24,Define25,Define26,Define27,Define28,
                                    Define29,Define30,Define31,Define32,Define33,
                                    Define34,Define35,Define36,Define37,ReplenishQty,
                                    Remark,TransQty,ProductType,SoType,SoDId,
                                    SoCode,SoSeq,DemandCode,QmFlag,OrgQty,
                                    OrgAuxQty,CostItemCode,CostItemName,RequisitionFlag,RequisitionQty,
                                    RequisitionIssQty,CostWIPRel,cSubSysBarCode,PickingQty,
                                    PickingAuxQty,UpperMoQty,InvAlloeFlag,FactoryCode)
                                    SELECT RowIndex+{1},MoDId,SortSeq,OpSeq,ComponentId,
                                    FVFlag,BaseQtyN,BaseQtyD,ParentScrap,CompScrap,
                                    Qty,IssQty,DeclaredQty,StartDemDate,EndDemDate,
                                    WhCode,LotNo,WIPType,ByproductFlag,QcFlag,
                                    Offset,InvCode,Free1,Free2,Free3,
                                    Free4,Free5,Free6,Free7,Free8,
                                    Free9,Free10,OpComponentId,Define22,Define23,
                                    Define24,Define25,Define26,Define27,Define28,
                                    Define29,Define30,Define31,Define32,Define33,
                                    Define34,Define35,Define36,Define37,ReplenishQty,
                                    Remark,TransQty,ProductType,SoType,SoDId,
                                    SoCode,SoSeq,DemandCode,QmFlag,OrgQty,
                                    OrgAuxQty,CostItemCode,CostItemName,RequisitionFlag,RequisitionQty,
                                    RequisitionIssQty,CostWIPRel,cSubSysBarCode,PickingQty,
                                    PickingAuxQty,UpperMoQty,InvAlloeFlag,FactoryCode
                                    FROM #TempMOAll{0}" + Environment.NewLine, FinterID, AllocateId);

                            // The three temp tables are dropped in the same batch because the next
                            // detail line of this order reuses the same FinterID-suffixed names.
                            // SELECT INTO fails if the table already exists in the session.
                            SQLhead = SQLhead + string.Format(@" DROP TABLE  #TempMOAll{0}" + Environment.NewLine, FinterID);

                            SQLhead = SQLhead + string.Format(@" DROP TABLE  #TempBOMP{0}" + Environment.NewLine, FinterID);

                            SQLhead = SQLhead + string.Format(@" DROP TABLE  #TempBOM{0}" + Environment.NewLine, FinterID);

                            // The allocation insert and the three drops run as one batch on the
                            // open transaction.
                            DBHelper.ExecuteNonQuery(SQLhead, cmdCmd);

                            // Moves to the next reserved child id, counting down, for the
                            // following detail line.
                            SinterID = SinterID - 1;
                        }

                        // Resets the shared command so the next order binds its header parameters
                        // from an empty collection.
                        cmdCmd.CommandType = CommandType.Text;
                        cmdCmd.Parameters.Clear();
                    }

                    // Commits this work point's headers, details, schedules and allocations
                    // together.
                    cmdCmd.Transaction.Commit();
                }
                catch (Exception exc)
                {
                    // Rolls back only the current work point; earlier work points stay committed.
                    if (cmdCmd.Transaction != null)
                    {
                        cmdCmd.Transaction.Rollback();
                    }

                    log.Error(exc.Message);
                    // Only the message is carried into the new exception; the SQL text is still
                    // included when the inner catch added it.
                    throw new Exception(exc.Message);
                }
                finally
                {
                    // Closes and disposes the connection on both paths before the next work point.
                    if (erpSqlConnection.State == ConnectionState.Open)
                    {
                        erpSqlConnection.Close();
                    }

                    erpSqlConnection.Dispose();
                }
            }

            // Always an empty string here; success is signaled by returning without an exception.
            return strreturn;
        }

        /// <summary>
        /// 创建生产单订单
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string CreateMomOrder(List<LANTAVIAManufactureOrder> Bills)
        {
            // Does the same header, detail and schedule writes as CreateManufactureOrder, but with
            // no BOM lookup and no allocation rows. It returns the created orders: each order's
            // header and detail rows are read back on the open transaction and collected in DTDT.
            List<LANTAVIAManufactureOrder> Bills_data = new List<LANTAVIAManufactureOrder>();
            DateTime snow = DateTime.Now;
            DataSet DTDT = null;
            int count = 0;
            VouchKey key = new VouchKey();
            // An empty list is rejected before any work point is touched.
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }

            string strerrmsg = string.Empty;
            SqlConnection erpSqlConnection = new SqlConnection();
            SqlCommand cmdCmd = new SqlCommand();

            // One connection and transaction per distinct work point; a later group's failure does
            // not undo earlier groups.
            foreach (var i in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    erpSqlConnection = new SqlConnection(DBHelper.ConnectionStringFor(connString, i));
                    erpSqlConnection.Open();
                    SqlTransaction myTrans = erpSqlConnection.BeginTransaction();
                    cmdCmd = new SqlCommand();
                    cmdCmd.Transaction = myTrans;
                    cmdCmd.Connection = erpSqlConnection;

                    List<int> FinterID = new List<int>();
                    foreach (LANTAVIAManufactureOrder order in Bills)
                    {
                        if (i != order.WorkPoint)
                        {
                            continue;
                        }

                        LANTAVIAUserInfo personinfo = new LANTAVIAUserInfo();
                        personinfo = DBHelper.GetPersonInfo(order.User, cmdCmd);

                        count = order.details.Count();
                        // Takes the second underscore-separated segment of the work point for the
                        // id request; this local hides the static ERPDB.
                        string ERPDB = order.WorkPoint.Split('_')[1];
                        Dictionary<string, int> FvInterIDs = new Dictionary<string, int>();
                        FvInterIDs = DBHelper.GetAllCode(ERPDB ?? string.Empty, "mom_order", count.ToString() ?? string.Empty, order.WorkPoint, cmdCmd);
                        // FinterID1 is this order's MoId. SinterID again counts down from
                        // iChildId, one per detail line.
                        var FinterID1 = Convert.ToInt32(FvInterIDs["iFatherId"].ToString());
                        var SinterID = Convert.ToInt32(FvInterIDs["iChildId"].ToString());
                        DateTime FvTime = DateTime.Now;
                        //单据编码
                        string BillNo = DBHelper.GetAllRDCode("MO21", snow.ToString() ?? string.Empty, "admin", string.Empty, order.WorkPoint, cmdCmd);
                        // Validated after the ids and bill number are drawn, so a bad time rolls
                        // them back with the work point.
                        if (order.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + order.MTime);
                        }

                        string SQLhead = string.Empty;

                        // Same parameterized header insert as in CreateManufactureOrder, with VTid
                        // set to the first child id.
                        SQLhead = @"INSERT INTO mom_order(MoId, MoCode,cSysBarCode, CreateDate, CreateTime,
                             CreateUser, ModifyDate, ModifyTime, ModifyUser, UpdCount ,
                             VTid,RelsVTid) 
                            values (@MoId,@MoCode,NULL, CONVERT(VARCHAR(10),GETDATE(),23), GETDATE(),
                             @CreateUser, NULL, NULL, NULL, 0 ,
                             @VTID,0)" + Environment.NewLine;

                        cmdCmd.Parameters.Clear();
                        cmdCmd.Parameters.Add(new SqlParameter("@MoId", FinterID1));
                        cmdCmd.Parameters.Add(new SqlParameter("@MoCode", BillNo));
                        cmdCmd.Parameters.Add(new SqlParameter("@CreateUser", personinfo.UserName));
                        cmdCmd.Parameters.Add(new SqlParameter("@VTID", SinterID));
                        cmdCmd.CommandText = SQLhead;

                        try
                        {
                            if (cmdCmd.ExecuteNonQuery() <= 0)
                            {
                                log.Error("生成生产顶订单表头失败，受影响行数<=0；");
                                throw new Exception("生成生产顶订单表头失败，受影响行数<=0；");
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error("生成生产顶订单表头失败！异常：" + ex.Message + "；SQL：\r\n" + SQLhead, ex);
                            throw new Exception("生成生产顶订单表头失败！异常：" + ex.Message + "；SQL：\r\n" + SQLhead, ex);
                        }

                        FinterID.Add(FinterID1);
                        foreach (LANTAVIAManufactureOrders orderdetail in order.details)
                        {
                            // The detail row reads PartId straight from bas_part by InvCode,
                            // leaving BomId and BomType NULL and MoClass '0'. An unknown InvCode
                            // inserts no row and fails the affected-rows check below.
                            SQLhead = string.Format(@"INSERT INTO mom_orderdetail(MoDId, MoId, SortSeq, MoClass, MoTypeId,
                                     Qty, MrpQty, AuxUnitCode, AuxQty, ChangeRate,
                                     MoLotCode, WhCode, MDeptCode, OrderType, OrderDId,
                                     OrderCode, OrderSeq, CustCode, DeclaredQty, QualifiedInQty,
                                     Status, OrgStatus, BomId, RoutingId, CustBomId,
                                     DemandId, PlanCode, PartId, InvCode,
                                     SfcFlag, CrpFlag, QcFlag,LeadTime,WIPType,
                                     SupplyWhCode,OpScheduleType,ReasonCode,Remark ,SourceQCId,
                                     SourceQCDId,SourceMoId,SourceMoDId,SourceQCVouchType,SourceSvcVouchType,
                                     PAllocateId ,RelsTime,AuditStatus,Iswfcontrolled,iVerifyState,
                                     iReturnCount ,CollectiveFlag,SoType,ReformFlag, RelsUser, 
                                     RelsDate, FmFlag,BomType,RoutingType,OrdFlag,
                                     RunCardFlag,RequisitionFlag)  
                                    SELECT @MoDId, @MoId, @SortSeq, '0', NULL, 
                                        @Qty, 0, NULL, @AuxQty, NULL,
                                        NULL, @WhCode, @MDeptCode, '0', '0', 
                                        NULL, NULL,NULL, '0', '0', 
                                        '3', '2', null, '0', '0',
                                        '0', NULL, c.PartId, @InvCode,
                                        '0', '0', '0', '0','',
                                        NULL,'3',NULL,'','0',
                                        '0','0','0','0','0',
                                        '0',GETDATE(),'1','0','0',
                                        '0' ,'0','0','0',@RelsUser,
                                        NULL, '0' ,null,'0','0',
                                        '0','0'
                                        FROM  dbo.bas_part c 
                                        WHERE c.InvCode=@InvCode
                                    " + Environment.NewLine);

                            cmdCmd.Parameters.Clear();
                            cmdCmd.Parameters.Add(new SqlParameter("@MoDId", SinterID));
                            cmdCmd.Parameters.Add(new SqlParameter("@SortSeq", orderdetail.Sequence));
                            cmdCmd.Parameters.Add(new SqlParameter("@MDeptCode", orderdetail.DepCode));
                            cmdCmd.Parameters.Add(new SqlParameter("@WhCode", orderdetail.WHCode));
                            cmdCmd.Parameters.Add(new SqlParameter("@Qty", orderdetail.Quantity));
                            // AuxQty is NULL for a zero Amount, otherwise two-decimal text, as in
                            // CreateManufactureOrder.
                            if (orderdetail.Amount == 0)
                            {
                                cmdCmd.Parameters.Add(new SqlParameter("@AuxQty", DBNull.Value));
                            }
                            else
                            {
                                cmdCmd.Parameters.Add(new SqlParameter("@AuxQty", orderdetail.Amount.ToString("0.00")));
                            }

                            cmdCmd.Parameters.Add(new SqlParameter("@InvCode", orderdetail.InvCode));
                            cmdCmd.Parameters.Add(new SqlParameter("@RelsUser", order.User));
                            cmdCmd.Parameters.Add(new SqlParameter("@MoId", FinterID1));
                            cmdCmd.CommandText = SQLhead;

                            try
                            {
                                if (cmdCmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成生产顶订单表头失败，受影响行数<=0；");
                                    throw new Exception("生成生产顶订单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("生成生产顶订单表头失败！异常：" + ex.Message + "；SQL：\r\n" + SQLhead, ex);
                                throw new Exception("生成生产顶订单表头失败！异常：" + ex.Message + "；SQL：\r\n" + SQLhead, ex);
                            }

                            // The schedule row shares the detail's MoDId and MoId, and its dates
                            // are embedded as text.
                            SQLhead = string.Format(@"INSERT INTO mom_morder(MoDId, MoId, StartDate, DueDate) 
                            values (" + SinterID.ToString() + ", " + FinterID1.ToString() + ", '" + orderdetail.StartDate.ToString() + "', '" + orderdetail.DueDate.ToString() + "') " + Environment.NewLine);
                            cmdCmd.CommandText = SQLhead;

                            try
                            {
                                if (cmdCmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生产订单资料表失败，受影响行数<=0；");
                                    throw new Exception("生产订单资料表失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("生产订单资料表失败！异常：" + ex.Message + "；SQL：\r\n" + SQLhead, ex);
                                throw new Exception("生产订单资料表失败！异常：" + ex.Message + "；SQL：\r\n" + SQLhead, ex);
                            }

                            // Steps to the next reserved detail id for the following line.
                            SinterID = SinterID - 1;
                        }

                        // Two result sets are returned. The first is the header with MoId exposed
                        // as IDs. The second is its detail lines carrying the same IDs column. The
                        // left join keeps a header row even when it has no details.
                        SQLhead = @"  SELECT DISTINCT a.MoId AS IDs,a.MoId AS MoId,a.MoCode
                                FROM  mom_order a 
                                WHERE a.MOID in ({0})  

                       SELECT DISTINCT a.MoId as IDs, MoDId as DetailID,SortSeq as Sequence,
                            InvCode,Qty as Quantity,AuxQty as Amount,WhCode
                            FROM mom_order a 
                            LEFT JOIN mom_orderdetail b on a.MOID=b.MOID
                            WHERE a.MOID in ({0})   ";

                       // FinterID1 is a single int, so the join yields just that id, quoted. For
                       // MoId 1001 the filter becomes IN ('1001'), which SQL Server converts for
                       // the comparison.
                       SQLhead = string.Format(SQLhead, "'" + string.Join("','", FinterID1) + "'");

                        // The first order's DataSet becomes the accumulator, and later ones are
                        // merged in. DataSet.Merge matches tables by name, so rows from all orders
                        // and work points collect in the same two tables.
                        if (DTDT != null)
                        {
                            DTDT.Merge(DBHelper.SQlReturnDataSet(SQLhead, cmdCmd));
                        }
                        else
                        {
                            DTDT = DBHelper.SQlReturnDataSet(SQLhead, cmdCmd);
                        }

                        // Clears the command's parameters so the next order's header binding
                        // starts empty.
                        cmdCmd.CommandType = CommandType.Text;
                        cmdCmd.Parameters.Clear();
                    }

                    // Commits the headers and details of every order for this work point; their
                    // read-back rows are already in DTDT.
                    cmdCmd.Transaction.Commit();
                }
                catch (Exception exc)
                {
                    // Rolls back only the current work point, while rows read back from committed
                    // work points stay in DTDT until the exception leaves.
                    if (cmdCmd.Transaction != null)
                    {
                        cmdCmd.Transaction.Rollback();
                    }

                    log.Error(exc.Message);
                    throw new Exception(exc.Message);
                }
                finally
                {
                    if (erpSqlConnection.State == ConnectionState.Open)
                    {
                        erpSqlConnection.Close();
                    }

                    erpSqlConnection.Dispose();
                }
            }

            // Passes the collected DataSet to JSON.DataSetToJson with the names details and IDs;
            // IDs is the column both result sets share. DTDT is set by the time this runs, since
            // every order either adds to it or throws.
            return JSON.DataSetToJson(DTDT, "details", "IDs");
        }

        /// <summary>
        /// 删除生产顶订单
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public string Delete(List<LANTAVIAManufactureOrder> infos)
        {
            // Deletes whole orders by MoId, taken from order.ID, in the database named by the work
            // point itself, with one transaction per work point.
            List<LANTAVIAManufactureOrder> Bills_data = new List<LANTAVIAManufactureOrder>();
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }

            string strreturn = string.Empty;
            SqlConnection erpSqlConnection = new SqlConnection();
            SqlCommand cmdCmd = new SqlCommand();
            string strerrmsg = string.Empty;
            // Orders are grouped by work point so each database is opened once and all its
            // deletions commit together.
            foreach (var i in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    erpSqlConnection = new SqlConnection(DBHelper.ConnectionStringFor(connString, i));
                    erpSqlConnection.Open();
                    SqlTransaction myTrans = erpSqlConnection.BeginTransaction();
                    cmdCmd = new SqlCommand();
                    cmdCmd.Transaction = myTrans;
                    cmdCmd.Connection = erpSqlConnection;
                    foreach (LANTAVIAManufactureOrder order in infos)
                    {
                        if (i != order.WorkPoint)
                        {
                            continue;
                        }

                        // Only the time is validated here; this method performs no user lookup.
                        if (order.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + order.MTime);
                        }

                        // Parameters are cleared before binding, so @ID is the only parameter on
                        // the command.
                        cmdCmd.Parameters.Clear();
                        cmdCmd.Parameters.Add(new SqlParameter("@ID", order.ID));
                        // The work point is used as the database name inside brackets, with any ]
                        // doubled so it stays inside the quotes; for example, a]b becomes [a]]b].
                        // The allocation delete must run before the detail delete, because its
                        // subquery finds MoDIds through mom_orderdetail. A no-matching-data
                        // message is passed to DBHelper with the batch.
                        DBHelper.CmdExecuteNonQuery(string.Format(@" DELETE [{0}].dbo.mom_order WHERE MoId=@ID
                            DELETE [{0}].dbo.mom_moallocate WHERE MoDId IN (SELECT MoDId FROM [{0}].dbo.mom_orderdetail WHERE MoId=@ID)
                            DELETE [{0}].dbo.mom_morder WHERE MoId=@ID DELETE [{0}].dbo.mom_orderdetail WHERE MoId=@ID", (i ?? string.Empty).Replace("]", "]]")), cmdCmd, "未查询到对应数据！");

                        // Resets the command for the next order in this work point.
                        cmdCmd.CommandType = CommandType.Text;
                        cmdCmd.Parameters.Clear();
                    }

                    // Commits every deletion for this work point at once.
                    cmdCmd.Transaction.Commit();
                }
                catch (Exception exc)
                {
                    // A failure undoes this work point's deletions; earlier work points stay
                    // deleted.
                    if (cmdCmd.Transaction != null)
                    {
                        cmdCmd.Transaction.Rollback();
                    }

                    log.Error(exc.Message);
                    throw new Exception(exc.Message);
                }
                finally
                {
                    if (erpSqlConnection.State == ConnectionState.Open)
                    {
                        erpSqlConnection.Close();
                    }

                    erpSqlConnection.Dispose();
                }
            }

            // Always an empty string; failures come out as exceptions instead.
            return strreturn;
        }
    }
}
