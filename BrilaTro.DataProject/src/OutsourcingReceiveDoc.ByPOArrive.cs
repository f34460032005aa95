/*
 * Turns outsourcing arrival notes into outsourcing receipt vouchers in the U8 tables RdRecord01
 * and rdrecords01, and returns the results as JSON with each header's rows nested under "details"
 * and linked by "IDs". Bills are grouped by WorkPoint. Each group gets its own connection and one
 * transaction that covers all of its bills. For each bill, the code checks the warehouse, inserts
 * a header and then one row per detail, writes the received quantities back to the order and
 * arrival tables, and can update stock. It reads the new rows back into one shared DataSet. If a
 * group fails, its transaction is rolled back and its rows in the DataSet are replaced by failure
 * rows, so later groups still run.
 */
using BrilaTro.Common;
using BrilaTro.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Data;


namespace BrilaTro.DataProject
{
    public partial class OutsourcingReceiveDoc
    {

        /// <summary>
        /// 委外到货单下推委外收料单
        /// </summary>
        /// <returns></returns>
        public string CreateOutsourcingReceiveDocByPOArrive(List<LANTAVIAOutsourcingReceiveDoc> Bills)
        {
            // Stays null until the first group runs its empty-schema query. It then collects
            // header rows (table 0) and detail rows (table 1) from every group, and that is what
            // gets serialized at the end.
            DataSet ds = null;

            //参数校验
            if (Bills.Count <= 0)
            {
                // Only an empty list is rejected here. Every later step assumes at least one bill.
                throw new Exception("传送数据为空！");
            }
            // The whole incoming list goes to LogInfo before any database work starts, so it is
            // recorded even if every group fails.
            LogInfo(Bills);
            // These two objects are replaced for each work point. The first instances exist so the
            // finally block and the catch block always have a non-null object to inspect.
            SqlConnection connction = new SqlConnection();
            SqlCommand command = new SqlCommand();
            string sqlrd = "";
            string strFatherId = "";
            int iDDCount = 0;
            // Reset for each bill, and filled only in the proxy-purchase branch below. It is then
            // passed to UpdateCurrentStockCCGC for every detail of that bill.
            string StroageCode2 = "";
            // One VouchKey is shared by all stock updates. Its three fields are assigned just
            // before each UpdateCurrentStockCCGC call.
            VouchKey aa = new VouchKey();
            // Each distinct work point becomes one unit of work with its own connection and
            // transaction. Distinct keeps the order in which the work points first appear.
            List<string> lstworkpoint = Bills.Select(t => t.WorkPoint).Distinct().ToList();
            // Source of the keys for failure rows. It counts down so each failed bill gets a
            // different key: the first gets 2147483647, the next 2147483646, and so on.
            int idMax = int.MaxValue;
            foreach (string WorkPoint in lstworkpoint)
            {
                // Row counts taken before this group touches the DataSet. If the group fails, the
                // catch block trims both tables back to these counts, which drops the rows merged
                // for this group's earlier bills.
                int headCount = ds == null ? 0 : ds.Tables[0].Rows.Count;
                int detailCount = ds == null ? 0 : ds.Tables[1].Rows.Count;
                List<LANTAVIAOutsourcingReceiveDoc> billgrp = Bills.Where(a => a.WorkPoint == WorkPoint).ToList();
                try
                {
                    // 打开账套
                    connction = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
                    connction.Open();
                    // All bills of this work point share this transaction. An exception in any
                    // bill also undoes the bills of the same group that had already finished.
                    SqlTransaction transaction = connction.BeginTransaction();
                    command = new SqlCommand();
                    command.Transaction = transaction;
                    command.Connection = connction;
                    // Runs only once per call, in the first group to get this far.
                    if (ds == null)
                    {
                        // TOP 0 together with ID = '0' returns no rows, but it yields two empty
                        // tables with the same columns as the read-back query below. This lets
                        // later Merge calls line up and lets the catch block create failure rows
                        // even before any voucher has been read back.
                        string strSqlmaster = @"select top 0 a.ID as ID,a.ID as IDs,a.cCode  as ORCVTCode ,a.cVenCode,d.cVenName,a.cOrderCode as OOCode, 
                       a.cMaker as CreateUser,dnmaketime as CreateDateTime,cHandler as Checker,dnverifytime as CheckDateTime ,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                           from rdrecord01 a
                       left join Department c on a.cDepCode=c.cDepCode
                       left join Vendor d on a.cVenCode=d.cVenCode
                          where a.cBusType='委外加工' AND A.ID = '0'

                          select top 0 a.ID as IDs,b.AutoID as DetailID,b.irowno as Sequence,b.cInvCode as InvCode,b.iQuantity as Quantity,iNum as Amount,iArrsId as ODNDetailID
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
                        ds = DBHelper.SQlReturnDataSet(strSqlmaster, command);
                    }
                    foreach (LANTAVIAOutsourcingReceiveDoc LANTAVIAData in billgrp)
                    {
                        // Per-bill state is cleared so nothing from the previous bill reaches this
                        // bill's read-back or stock update.
                        strFatherId = "";
                        StroageCode2 = "";
                        // The detail count is passed to GetAllCode, which supplies the header ID
                        // and the starting detail ID used below.
                        iDDCount = LANTAVIAData.details.Count();
                        if (WorkPoint == LANTAVIAData.WorkPoint)
                        {
                            //检查U8库存整理状态
                            if (isArrange == "是" && !DBHelper.IsInventoryConsolidation(command, LANTAVIAData.WorkPoint))
                            {
                                throw new Exception("U8正在整理现存量，请稍后再试");
                            }

                            // Takes the part after the first underscore: a work point "A_B" gives
                            // "B". A work point without an underscore makes index 1 out of range,
                            // and that exception fails the group.
                            string ERPDB = LANTAVIAData.WorkPoint.Split('_')[1];
                            //获取当前登录人的在U8的cUserID
                            LANTAVIAUserInfo cUserID = new LANTAVIAUserInfo();
                            cUserID = DBHelper.GetPersonInfo(LANTAVIAData.User, command);
                            // CRNALL must hold at least three '~'-separated parts. The first is
                            // the voucher type for GetRDCode, the second is the key for
                            // GetCardNumber, and the third is the table name for GetAllCode. Fewer
                            // parts make the indexing throw.
                            string[] CRN = CRNALL.Split('~');
                            string vouchtype = CRN[0];
                            string AKCode = CRN[1];
                            string cTableName = CRN[2];
                            string cardNum = DBHelper.GetCardNumber(AKCode, command);
                            // The returned dictionary must contain both "iFatherId" and
                            // "iChildId". The header is inserted with iFatherId. The details take
                            // iChildId and then count down one per row: with iChildId 500 and
                            // three details, the AutoIDs are 500, 499 and 498.
                            Dictionary<string, int> codeMax = DBHelper.GetAllCode(ERPDB ?? "", cTableName, iDDCount.ToString(), LANTAVIAData.WorkPoint, command);
                            int iFatherId = Convert.ToInt32((codeMax["iFatherId"]).ToString());
                            int iChildId = Convert.ToInt32((codeMax["iChildId"]).ToString());
                            // Used only to produce the voucher code. The dates stored on the
                            // header come from @GETDATE instead.
                            DateTime dDate = DateTime.Now;
                            string cRdCode = DBHelper.GetRDCode(vouchtype, command);
                            string cCode = DBHelper.GetAllRDCode(cardNum, dDate.ToString(), "admin", cRdCode, LANTAVIAData.WorkPoint, command);
                            string VT_ID = DBHelper.GetDefaultTemplate(cardNum, command);

                            // Enable controls only the two warehouse checks below. The header
                            // insert, detail inserts and write-backs after this block run whether
                            // it is true or false.
                            if (LANTAVIAData.Enable)
                            {
                                //根据委外到货单取cPOID再去判断是代管采购入库还是固资入库
                                sqlrd = @"SELECT a.POID,a.cVenCode  FROM PO_Pomain a
                                LEFT JOIN PU_ArrivalVouch b ON a.cPOID=b.cpocode WHERE a.cBusType='代管采购' and  b.cCode  =@ODNCode ";
                                command.Parameters.Clear();
                                command.Parameters.Add(new SqlParameter("@ODNCode", (object)LANTAVIAData.ODNCode ?? ""));
                                // The query has no row limit, so only the first row's second
                                // column (cVenCode) is used.
                                DataTable dt = DBHelper.SQlReturnData(sqlrd, command);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    // The vendor code of the proxy purchase order is later passed
                                    // to the stock update. It is assigned only when such an order
                                    // is found, so for other bills it stays empty.
                                    StroageCode2 = dt.Rows[0][1].ToString();
                                    //判断入库仓库是不是代管仓
                                    int pp = 0;
                                    // Loads every warehouse flagged bProxyWh = '1'. pp counts how
                                    // many of them have the requested WHCode, and zero matches
                                    // rejects the bill.
                                    sqlrd = "SELECT cWhCode  FROM Warehouse WHERE bProxyWh ='1'   ";
                                    dt = DBHelper.SQlReturnData(sqlrd, command);
                                    if (dt != null && dt.Rows.Count > 0)
                                    {
                                        foreach (DataRow dr_warehouse in dt.Rows)
                                        {
                                            if (LANTAVIAData.WHCode == dr_warehouse["cWhCode"].ToString())
                                            {
                                                pp = pp + 1;
                                            }
                                        }
                                    }
                                    if (pp == 0)
                                    {
                                        throw new Exception("该仓库：" + LANTAVIAData.WHCode + "不是代管仓，请重新输入！");
                                    }

                                }

                                // A second, independent check that runs even when the proxy check
                                // above matched. It reuses dt and does the same match against
                                // warehouses flagged bWhAsset = '1'.
                                sqlrd = @"SELECT POID  FROM PO_Pomain a
                                LEFT JOIN PU_ArrivalVouch b ON a.cPOID=b.cpocode WHERE a.cBusType='固定资产' and  b.cCode  =@ODNCode ";
                                command.Parameters.Clear();
                                command.Parameters.Add(new SqlParameter("@ODNCode", (object)LANTAVIAData.ODNCode ?? ""));
                                dt = DBHelper.SQlReturnData(sqlrd, command);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    int pp = 0;
                                    sqlrd = "SELECT cWhCode  FROM Warehouse WHERE bWhAsset ='1'   ";
                                    dt = DBHelper.SQlReturnData(sqlrd, command);
                                    if (dt != null && dt.Rows.Count > 0)
                                    {
                                        foreach (DataRow dr_warehouse in dt.Rows)
                                        {
                                            if (LANTAVIAData.WHCode == dr_warehouse["cWhCode"].ToString())
                                            {
                                                pp = pp + 1;
                                            }
                                        }
                                    }
                                    if (pp == 0)
                                    {
                                        throw new Exception("该仓库：" + LANTAVIAData.WHCode + "不是资产仓，请重新输入！");
                                    }

                                }
                            }


                            #region   取框架协议编号                       
                            string sqlyh = "";
                            // These three values go into the header insert as strings. They stay
                            // empty unless a matching agreement row is found below.
                            string iCreditPeriod = string.Empty; //债券期数
                            string dCreditStart = string.Empty; //债券开始日期
                            string dGatheringDate = string.Empty; //债券到期日期

                            // Joins the arrival note through its vendor's cVenPUOMProtocol to
                            // AA_Agreement. When ilzfs is 1, lz is the last day of the current
                            // month: from day 15, adding one month and then subtracting 15 days
                            // lands on the last day of this month. Otherwise lz is the arrival
                            // date plus iPLNum days. dz adds dblZQNum more days, so arrival on day
                            // 1 with iPLNum 10 and dblZQNum 30 gives lz on day 11 and dz 40 days
                            // after arrival.
                            sqlyh = @"select  a.cCode,a.iLZYJ,a.iLZFS,iPLNum,dblZQNum,c.dDate,
                        (case when ilzfs=1 then dateadd(day,-day(getdate()),dateadd(month,1,getdate())) else DATEADD(day,isnull(iPLNum,0),c.dDate) end)
                         lz,DATEADD(day,isnull(dblZQNum,0),DATEADD(day,isnull(iPLNum,0),c.dDate)) dz 
                        from 
                        (select b.cVenPUOMProtocol,a.cvencode,a.dDate,a.cCode from PU_ArrivalVouch a
                        left join Vendor b on a.cvencode=b.cvencode
                        where  a.cCode=@ODNCode
                        ) c 
                        left join AA_Agreement a on a.cCode=c.cVenPUOMProtocol

                        ";
                            command.Parameters.Clear();
                            command.Parameters.Add(new SqlParameter("@ODNCode", (object)LANTAVIAData.ODNCode ?? ""));
                            DataTable dt1 = DBHelper.SQlReturnData(sqlyh, command);
                            if (dt1 != null && dt1.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dt1.Rows)
                                {
                                    // Only rows with iLZYJ "10" and iLZFS "0" or "1" are used. If
                                    // several rows match, the last one wins. The non-short-circuit
                                    // & and | evaluate every comparison but give the same result
                                    // as && and ||.
                                    if (dr["iLZYJ"].ToString() == "10" & (dr["iLZFS"].ToString() == "0" | dr["iLZFS"].ToString() == "1"))
                                    {
                                        iCreditPeriod = dr["dblZQNum"].ToString();
                                        dCreditStart = dr["lz"].ToString();
                                        dGatheringDate = dr["dz"].ToString();
                                    }
                                }
                            }
                            #endregion
                            //转存主表
                            sqlrd = @"INSERT INTO dbo.RdRecord01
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
                		CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRdCode,a.cDepCode,a.cPersonCode,a.cPTCode,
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
                		0,0,0,a.cVenPUOMProtocol,@iCreditPeriod,@dCreditStart,@dGatheringDate
                 FROM dbo.PU_ArrivalVouch a LEFT JOIN dbo.OM_MOMain b ON a.cpocode=b.cCode WHERE a.cCode=@ODNCode";
                                // The earlier queries left their parameters on the shared command,
                                // so each statement clears them and adds exactly what its SQL
                                // needs.
                                command.Parameters.Clear();
                                command.Parameters.Add(new SqlParameter("@ID", iFatherId));
                                command.Parameters.Add(new SqlParameter("@cWhCode", LANTAVIAData.WHCode));
                                command.Parameters.Add(new SqlParameter("@cCode", cCode));
                                command.Parameters.Add(new SqlParameter("@cHandler", cUserID.UserName));
                                command.Parameters.Add(new SqlParameter("@cMaker", cUserID.UserName));
                                command.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                                command.Parameters.Add(new SqlParameter("@cRdCode", cRdCode));
                                command.Parameters.Add(new SqlParameter("@iCreditPeriod", iCreditPeriod));
                                command.Parameters.Add(new SqlParameter("@dCreditStart", dCreditStart));
                                command.Parameters.Add(new SqlParameter("@dGatheringDate", dGatheringDate));
                                command.Parameters.Add(new SqlParameter("@ODNCode", (object)LANTAVIAData.ODNCode ?? ""));

                                // @GETDATE is added in every branch, because the header insert
                                // needs it. When IsTimeREP is "1", TimeREP is parsed with
                                // Convert.ToDateTime, which throws if the text is not a date.
                                if (IsTimeREP == "1")
                                {
                                    //获取审核时间
                                    if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                    {
                                        // Both conditions here are needed: TimeREP falls in the
                                        // current year and month, and it has already passed.
                                        if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                        {
                                            // Moves to the first day of the month after TimeREP
                                            // and keeps TimeREP's time of day. For day 10:
                                            // AddDays(1 - 10) gives day 1, and AddMonths(1) gives
                                            // day 1 of the next month. Only this branch passes a
                                            // DateTime; the other branches pass a formatted
                                            // string.
                                            command.Parameters.Add(new SqlParameter("@GETDATE", (Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day)).AddMonths(1)));
                                        }
                                        else
                                        {
                                            command.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                        }
                                    }
                                    else if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                    {
                                        command.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }
                                else
                                {

                                    command.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                }

                                command.CommandText = sqlrd;
                                try
                                {
                                    // A return of zero or less is treated as failure. The
                                    // exception thrown here is caught by the handler below and
                                    // rethrown, so the message that propagates carries the SQL
                                    // text rather than the row-count text.
                                    if (command.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("委外采购入库单表头失败，受影响行数<=0；");
                                        throw new Exception("委外采购入库单表头失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Error("委外采购入库单表头失败！SQL：\r\n" + sqlrd, ex);
                                    throw new Exception("委外采购入库单表头失败！SQL：\r\n" + sqlrd, ex);
                                }

                                foreach (LANTAVIAOutsourcingReceiveDocs DT in LANTAVIAData.details)
                                {
                                    // ISCFREE runs for each detail with its ten free-item values,
                                    // before the row is written.
                                    DBHelper.ISCFREE(DT.cFree1, DT.cFree2, DT.cFree3, DT.cFree4, DT.cFree5, DT.cFree6, DT.cFree7, DT.cFree8, DT.cFree9, DT.cFree10, command);
                                    // Enforces the batch rule both ways. A batch-managed item must
                                    // carry a non-empty BatchCode, and any other item must carry
                                    // an empty one. A mismatch fails the whole group.
                                    if (DBHelper.bInvBatch(DT.InvCode, command))
                                    {
                                        if (DT.BatchCode == "")
                                        {
                                            log.Error("该物料：" + DT.InvCode + "已启用批次，请重新填写！");
                                            throw new Exception("该物料：" + DT.InvCode + "已启用批次，请重新填写！");
                                        }

                                    }
                                    else if (DT.BatchCode != "")
                                    {
                                        log.Error("该物料：" + DT.InvCode + "未启用批次，请重新填写！");
                                        throw new Exception("该物料：" + DT.InvCode + "未启用批次，请重新填写！");
                                    }


                                    // Builds the detail from the PU_ArrivalVouchs line whose
                                    // Autoid is ODNDetailID. The inner joins require that line to
                                    // reach an OM_MOMain through OM_MODetails; otherwise no row is
                                    // inserted and the count check throws. iProcessFee is iCost ×
                                    // quantity, so iCost 2.5 and quantity 4 give 10. In the same
                                    // batch, LANTAVIAProcedureUpdatePriceOMToRdRecord01 runs for
                                    // the header after every detail insert.
                                    sqlrd = @"INSERT INTO dbo.rdrecords01
          ( AutoID ,ID ,cInvCode ,iQuantity ,iUnitCost ,iPrice ,iAPrice ,iNum,iMainMoDetailsID,cMainInvCode,iProductType,
            iFlag ,iSQuantity ,iSNum ,iMoney ,cbMemo,
            cDefine22 ,cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,cDefine33,
            cItem_class ,cItemCode ,iOMoDID ,fACost ,cName  ,iNQuantity ,
            chVencode ,iArrsId ,iOriTaxCost ,iOriCost ,iOriMoney ,iOriTaxPrice ,
            ioriSum ,iTaxRate ,iTaxPrice ,iSum ,bTaxCost ,cPOID ,iMatSettleState ,
            iBillSettleCount ,bLPUseFree ,iOriTrackID ,bCosting ,cbarvcode ,
            dbarvdate ,iExpiratDateCalcu ,iordertype ,isotype ,irowno ,bgift,cBatch,iProcessFee, iProcessCost,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10 )
  SELECT @AutoID,@ID1,@cInvCode,@iQuantity,0,0,0,@iNum,a.iMainMoDetailsID,a.cMainInvCode,a.iProductType,
  		0,0,0,0,a.cbMemo,
  		a.cDefine22,a.cDefine23,a.cDefine24,a.cDefine25,a.cDefine26,a.cDefine27,@cDefine33,
  		a.cItem_class,@cItemCode,a.iPOsID,0,a.cItemName,a.iQuantity,
  		c.cVenCode,a.Autoid,0,0,0,0,
  		0,a.iTaxRate,0,0,1,d.cCode,0,
  		0,0,0,1,c.cCode,
  		c.dDate,0,0,0,@irowno,0,@cBatch,a.iCost*@iQuantity,a.iCost,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
  FROM dbo.PU_ArrivalVouchs a LEFT JOIN dbo.OM_MODetails b ON a.iPOsID=b.MODetailsID
  INNER JOIN dbo.OM_MOMain d ON b.MOID=d.MOID
  INNER JOIN dbo.PU_ArrivalVouch c ON a.ID=c.ID where a.Autoid=@ODNDetailID
                        
                        EXEC LANTAVIAProcedureUpdatePriceOMToRdRecord01 @ID= @ID1
                        ";

                                    command.Parameters.Clear();
                                    command.Parameters.Add(new SqlParameter("@AutoID", iChildId));
                                    command.Parameters.Add(new SqlParameter("@ID1", iFatherId));
                                    command.Parameters.Add(new SqlParameter("@cInvCode", DT.InvCode));
                                    command.Parameters.Add(new SqlParameter("@iQuantity", DT.Quantity));
                                    // A zero Amount is stored as NULL. Any other amount is sent as
                                    // text rounded to two decimals, so 3.456 is stored as "3.46".
                                    if (DT.Amount == 0)
                                    {
                                        command.Parameters.Add(new SqlParameter("@iNum", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(new SqlParameter("@iNum", DT.Amount.ToString("0.00")));
                                    }
                                    command.Parameters.Add(new SqlParameter("@irowno", DT.Sequence));
                                    command.Parameters.Add(new SqlParameter("@cBatch", DT.BatchCode));
                                    

                                    command.Parameters.Add(new SqlParameter("@cItemCode", DT.ProjectCode));
                                    command.Parameters.Add(new SqlParameter("@cDefine33", DT.LogIds));
                                    // A null ODNDetailID is sent as an empty string. That matches
                                    // no arrival line, so the insert adds nothing and throws.
                                    command.Parameters.Add(new SqlParameter("@ODNDetailID", (object)DT.ODNDetailID ?? ""));
                                    // The same pattern repeats for all ten free items: an empty
                                    // string is stored as NULL, and any other value is stored as
                                    // given.
                                    if (DT.cFree1 == "")
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree1", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree1", DT.cFree1));
                                    }
                                    if (DT.cFree2 == "")
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree2", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree2", DT.cFree2));
                                    }
                                    if (DT.cFree3 == "")
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree3", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree3", DT.cFree3));
                                    }
                                    if (DT.cFree4 == "")
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree4", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree4", DT.cFree4));
                                    }
                                    if (DT.cFree5 == "")
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree5", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree5", DT.cFree5));
                                    }
                                    if (DT.cFree6 == "")
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree6", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree6", DT.cFree6));
                                    }
                                    if (DT.cFree7 == "")
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree7", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree7", DT.cFree7));
                                    }
                                    if (DT.cFree8 == "")
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree8", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree8", DT.cFree8));
                                    }
                                    if (DT.cFree9 == "")
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree9", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree9", DT.cFree9));
                                    }
                                    if (DT.cFree10 == "")
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree10", System.DBNull.Value));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(new SqlParameter("@cFree10", DT.cFree10));
                                    }




                                    command.CommandText = sqlrd;

                                    try
                                    {
                                        if (command.ExecuteNonQuery() <= 0)
                                        {
                                            log.Error("委外采购入库单表体失败，受影响行数<=0；");
                                            throw new Exception("委外采购入库单表体失败，受影响行数<=0；");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        log.Error("委外采购入库单表体失败！SQL：\r\n" + sqlrd, ex);
                                        throw new Exception("委外采购入库单表体失败！SQL：\r\n" + sqlrd, ex);
                                    }

                                    // Adds this detail's quantity to two places: freceivedqty on
                                    // the linked OM_MODetails row, and iSendQTY on the
                                    // OM_MOMaterials row reached through iMainMoMaterialsID.
                                    // ISNULL makes a null counter start from zero, so null plus 5
                                    // gives 5. The quantity is written into the SQL text, not
                                    // passed as a parameter.
                                    sqlrd = @"UPDATE b SET freceivedqty=ISNULL(freceivedqty,0)+" + DT.Quantity.ToString() + @" 
                                FROM dbo.PU_ArrivalVouchs a LEFT JOIN dbo.OM_MODetails b ON a.iPOsID=b.MODetailsID
                                WHERE a.Autoid=@ODNDetailID
                                

                                UPDATE c SET iSendQTY=ISNULL(iSendQTY,0)+" + DT.Quantity.ToString() + @" 
                                FROM dbo.PU_ArrivalVouchs a LEFT JOIN dbo.OM_MODetails b ON a.iPOsID=b.MODetailsID
                                left join OM_MOMaterials c on b.iMainMoMaterialsID=c.MOMaterialsID
                               WHERE a.Autoid=@ODNDetailID

                           
                                ";

                                    command.Parameters.Clear();
                                    command.Parameters.Add(new SqlParameter("@ODNDetailID", (object)DT.ODNDetailID ?? ""));
                                    DBHelper.CmdExecuteNonQuery(sqlrd, command, "回写OM_MODetails失败！");

                                    // Adds the quantity and the amount to the arrival line's
                                    // received totals. A zero Amount adds 0 here, even though the
                                    // detail row itself stored NULL.
                                    sqlrd = @"UPDATE dbo.PU_ArrivalVouchs SET fValidInQuan=ISNULL(fValidInQuan,0)+" + DT.Quantity.ToString() + @",fValidInNum=ISNULL(fValidInNum,0)+" + DT.Amount.ToString() + @" WHERE Autoid=@ODNDetailID";
                                    command.Parameters.Clear();
                                    command.Parameters.Add(new SqlParameter("@ODNDetailID", (object)DT.ODNDetailID ?? ""));
                                    DBHelper.CmdExecuteNonQuery(sqlrd, command, "回写PU_ArrivalVouchs失败！");
                                    /* 辅计量余数处理 */
                                    sqlrd = "select isnull(fValidInQuan,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from PU_ArrivalVouchs a" +
                        @"
                        LEFT JOIN (select sum(iNum) NiNum,iArrsId from rdrecords01 GROUP BY iArrsId) b on a.Autoid=b.iArrsId
                        where  a.AutoID=@ODNDetailID";
                                    command.Parameters.Clear();
                                    command.Parameters.Add(new SqlParameter("@ODNDetailID", (object)DT.ODNDetailID ?? ""));
                                    DataTable dt2 = DBHelper.SQlReturnData(sqlrd, command);
                                    if (dt2 != null && dt2.Rows.Count > 0)
                                    {
                                        foreach (DataRow drd in dt2.Rows)
                                        {

                                            // When this receipt completes the arrival quantity and
                                            // a piece-count difference remains, the difference is
                                            // added to this detail's iNum. Example: arrival iNum
                                            // 3.33, receipts of 1.11, 1.11 and 1.10 sum to 3.32,
                                            // so the last row becomes 1.11.
                                            if (Convert.ToDecimal(drd["fOutQuantity"].ToString()) == Convert.ToDecimal(drd["iQuantity"].ToString())
                                                && Convert.ToDecimal(drd["iNum"].ToString()) != 0 && Convert.ToDecimal(drd["SiNum"].ToString()) != 0)
                                            {
                                                sqlrd = "Update rdrecords01 set iNum=isnull(iNum,0)+(" + drd["SiNum"].ToString() +
                                                        ") where autoid='" + iChildId + "' ";
                                                // Keeps DT.Amount in line with the adjusted row, so
                                                // the stock update below uses the corrected piece
                                                // count.
                                                DT.Amount = Convert.ToDecimal(DT.Amount.ToString("0.00")) + Convert.ToDecimal(drd["SiNum"].ToString());
                                                DBHelper.CmdExecuteNonQuery(sqlrd, command, "辅计量余数处理失败！");
                                            }
                                        }
                                    }
                                    //更新库存
                                    if (LANTAVIAData.UpdateStock)
                                    {
                                        aa.cBustypeUN = "委外加工";
                                        aa.cVouchTypeUN = "01";
                                        aa.TableName = "IA_ST_UnAccountVouch01";
                                        // The amount is passed only when iscurrinum is "1", and 0
                                        // otherwise. When UpdateTodoQuantity is set, the negated
                                        // quantity and amount go into the to-do positions. The
                                        // header ID and this detail's ID are passed before
                                        // iChildId is decremented.
                                        DBHelper.UpdateCurrentStockCCGC(command, DT.InvCode, LANTAVIAData.WHCode, DT.BatchCode, DT.Quantity, iscurrinum == "1" ? DT.Amount : 0, DT.cFree1, DT.cFree2, DT.cFree3, DT.cFree4, DT.cFree5, DT.cFree6, DT.cFree7, DT.cFree8, DT.cFree9, DT.cFree10, StroageCode2, aa
                                        , "", "", "", "", 0, 0, LANTAVIAData.UpdateTodoQuantity ? Convert.ToDecimal(-DT.Quantity) : 0, LANTAVIAData.UpdateTodoQuantity ? Convert.ToDecimal(-DT.Amount) : 0, 0, 0, 0, 0, iFatherId, iChildId);
                                    }



                                    // Assigned rather than appended, which is enough because every
                                    // detail of a bill shares one header ID. The trailing comma is
                                    // trimmed below, so "'123'," becomes "'123'".
                                    strFatherId = "'" + iFatherId.ToString() + "',";
                                    // The next detail gets the next lower AutoID, matching the
                                    // countdown described for GetAllCode.
                                    iChildId = iChildId - 1;

                                }

                                // Reads back the header and details just written for this bill,
                                // inside the still-open transaction, using the same column shape
                                // as the empty-schema query. That shape lets the result merge into
                                // the shared DataSet.
                                sqlrd = @"  select DISTINCT a.ID as ID,a.ID as IDs,a.cCode  as ORCVTCode ,a.cVenCode,d.cVenName,a.cOrderCode as OOCode, 
                       a.cMaker as CreateUser,dnmaketime as CreateDateTime,cHandler as Checker,dnverifytime as CheckDateTime ,CAST('1' AS BIT) AS IsSuccess,'' AS Message
                           from rdrecord01 a
                       left join Department c on a.cDepCode=c.cDepCode
                       left join Vendor d on a.cVenCode=d.cVenCode
                          where a.cBusType='委外加工' AND A.ID in ({0}) 

                          select DISTINCT a.ID as IDs,b.AutoID as DetailID,b.irowno as Sequence,b.cInvCode as InvCode,b.iQuantity as Quantity,iNum as Amount,iArrsId as ODNDetailID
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
                                sqlrd = string.Format(sqlrd, strFatherId.TrimEnd(','));
                                if (ds != null)
                                {
                                    // Merge appends these rows to the matching tables. The catch
                                    // block's row counts depend on rows being added only at the
                                    // end.
                                    ds.Merge(DBHelper.SQlReturnDataSet(sqlrd, command));
                                }
                                else
                                {
                                    ds = DBHelper.SQlReturnDataSet(sqlrd, command);
                                }
                                // Restores the command type and clears parameters so the next bill
                                // starts from a plain text command.
                                command.CommandType = System.Data.CommandType.Text;
                                command.Parameters.Clear();
                        }
                    }
                    // Reached only when every bill of this work point succeeded. Only then do its
                    // writes become permanent.
                    command.Transaction.Commit();

                }
                catch (Exception ee)
                {
                    if (command.Transaction != null)
                    {
                        // Undoes every write of this work point, including bills that finished
                        // before the failing one.
                        command.Transaction.Rollback();
                    }
                    log.Error(ee.Message);

                    // ds is null only if the failure came before the first group's schema query
                    // returned. With no table to hold failure rows, the error ends the whole call,
                    // and later work points are not processed.
                    if (ds == null)
                    {
                        throw new Exception(ee.Message);
                    }

                    while (ds.Tables[0].Rows.Count > headCount) ds.Tables[0].Rows.RemoveAt(headCount);
                    while (ds.Tables[1].Rows.Count > detailCount) ds.Tables[1].Rows.RemoveAt(detailCount);
                    // Every bill in the failed group, including bills that had succeeded, is
                    // reported with IsSuccess false and the same exception message. Each bill gets
                    // a header row and one detail row per incoming detail, so callers can match
                    // results by LogIds, ODNDetailID and Sequence.
                    billgrp.ForEach(a =>
                    {
                        // Post-decrement: the first failed bill gets int.MaxValue, and the counter
                        // then drops by one for the next bill.
                        int id = idMax--;
                        DataRow dr = ds.Tables[0].NewRow();
                        dr["IDs"] = id;
                        dr["IsSuccess"] = false;
                        dr["Message"] = ee.Message;
                        ds.Tables[0].Rows.Add(dr);
                        a.details.ForEach(d =>
                        {
                            DataRow d1 = ds.Tables[1].NewRow();
                            d1["IDs"] = id;
                            d1["LogIds"] = d.LogIds;
                            d1["ODNDetailID"] = d.ODNDetailID;
                            d1["Sequence"] = d.Sequence;
                            ds.Tables[1].Rows.Add(d1);
                        });
                    });

                }
                finally
                {
                    //关闭数据连接
                    if (connction.State == ConnectionState.Open)
                    {
                        // Runs whether the group committed or failed, so no connection stays open
                        // when the next work point starts.
                        connction.Close();
                    }
                    // The disposed connection is replaced at the start of the next group, so each
                    // work point gets its own connection.
                    connction.Dispose();
                }
            }
            //获取JSON字符，包含masterdata和detaildata
            return JSON.DataSetToJson(ds, "details", "IDs");
        }

    }
}
