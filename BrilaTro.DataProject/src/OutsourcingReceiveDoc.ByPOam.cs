/*
 * Posts outsourced-processing receipt documents into the ERP database and returns the saved
 * documents as JSON. The bills are grouped by WorkPoint. Each group gets its own connection and a
 * single transaction that is committed only after every bill in that group is written. For each
 * bill, the code reserves header and detail IDs and a document code, then reads credit terms from
 * the arrival voucher. It inserts a header copied from the outsourcing order, then one detail row
 * per item. Each detail row updates the order line's received quantity and can optionally close
 * the line and update stock. After each bill, the saved rows are read back into a DataSet that
 * accumulates across all bills and work points, and the JSON is rebuilt from it.
 */
using BrilaTro.Common;
using BrilaTro.Entity;
using log4net;
using Newtonsoft.Json.Linq;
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
        /// 写入委外入库单
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string CreateOutsourcingReceiveDocByPOam(List<LANTAVIAOutsourcingReceiveDoc> Bills)
        {
            // Rebuilt after each bill from the accumulated DataSet, so the returned value covers
            // every bill written by the time the method returns.
            string json = "";
            // Order-line values found by the lookup inside the detail loop; they are checked
            // against each item and used in the mismatch message.
            string invcode = "";//存货编码
            string ordercodes = "";//来源单号
            string ordercodeidss = "";//委外订单来源单行号

            // AutoID holds the header ID shared by every detail row of one bill; AutoIDs holds the
            // next detail ID and counts down as rows are written.
            int AutoID = 0;
            int AutoIDs = 0;
            int currentNo = 0;//当前行数
            string ids = "";
            string VT_ID = string.Empty;//模板号
            string RdCode = string.Empty;//入库类别代码RdCode   
            string cCode = string.Empty;//单据号               
            string payPeriod = string.Empty; //信用期间
            string payBenginDate = string.Empty; //信用日期
            string payDate = string.Empty; //付款日期
            string sqlString = "";
            string sql = "";
            DataTable DataTable3;
            DataSet dsDtls = null;
            // One VouchKey object is reused for every stock update; its three fields are set again
            // before each call.
            VouchKey vouchKey = new VouchKey();
            // These are only placeholders: both objects are replaced for each work point before
            // use.
            SqlConnection con = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            // An empty list is rejected before anything is logged or any connection is opened.
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            LogInfo(Bills);
            // One pass per distinct WorkPoint, each with its own connection string. A failure
            // rolls back only the current work point, so groups committed earlier stay written.
            foreach (string workpoint in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    con = new SqlConnection(DBHelper.ConnectionStringFor(connString, workpoint));
                    con.Open();
                    // Every statement for this work point goes through cmd, which is bound to this
                    // transaction, so the header, detail, quantity and stock changes commit or
                    // roll back together.
                    SqlTransaction trans = con.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = trans;
                    cmd.Connection = con;

                    // The full list is scanned on every pass, and bills from other work points are
                    // skipped.
                    foreach (var Bill in Bills)
                    {
                        ids = "";
                        if (workpoint != Bill.WorkPoint) continue;
                        // When the isArrange setting is "是", posting is refused while the
                        // inventory consolidation check returns false.
                        if (isArrange == "是")
                        {
                            if (!DBHelper.IsInventoryConsolidation(cmd, Bill.WorkPoint))
                            {
                                throw new Exception("U8正在整理现存量，请稍后再试");
                            }
                        }
                        //这样做的目的是防止调用方错误上传不同工厂的数据导致编号重复
                        string ERPDB = Bill.WorkPoint.Split('_')[1];

                        LANTAVIAUserInfo currentUser = new LANTAVIAUserInfo();
                        currentUser = DBHelper.GetPersonInfo(Bill.User, cmd);

                        // CRNALL and CRNA are each split on '~' into key, value and description,
                        // so each setting needs at least three parts. The key feeds GetRDCode, the
                        // value feeds GetCardNumber, and the description feeds GetAllCode.
                        string[] configCRNALL = CRNALL.Split('~');
                        string crnALLKey = configCRNALL[0];
                        string crnALLValue = configCRNALL[1];
                        string crnALLDescription = configCRNALL[2];
                        string[] configCRNA = CRNA.Split('~');
                        string crnAKey = configCRNA[0];
                        string crnAValue = configCRNA[1];
                        string crnADescription = configCRNA[2];
                        string userCRNValue = DBHelper.GetCardNumber(crnALLValue, cmd);
                        // The card number for CRNA is requested, but its result is not kept.
                        DBHelper.GetCardNumber(crnAValue, cmd);

                        //获取总行数
                        currentNo = Bill.details.Count;
                        //1.获取所用的ID
                        Dictionary<string, int> mIDs = DBHelper.GetAllCode(ERPDB ?? "", crnALLDescription, currentNo.ToString() ?? "", Bill.WorkPoint, cmd);
                        // GetAllCode is told how many detail rows will be written. It returns the
                        // header ID under iFatherId and the first detail ID under iChildId; a
                        // missing key throws.
                        AutoID = Convert.ToInt32(mIDs["iFatherId"].ToString());
                        AutoIDs = Convert.ToInt32(mIDs["iChildId"].ToString());
                        var date = DateTime.Now;

                        RdCode = DBHelper.GetRDCode(crnALLKey, cmd);
                        // The document code is generated from the card number, the current time,
                        // the fixed maker "admin" and the receive/dispatch code.
                        cCode = DBHelper.GetAllRDCode(userCRNValue, date.ToString() ?? "", "admin", RdCode, Bill.WorkPoint, cmd);
                        VT_ID = DBHelper.GetDefaultTemplate(userCRNValue, cmd);
                        // These values are cleared for each bill, so one bill's credit terms never
                        // carry over to the next.
                        payPeriod = string.Empty;
                        payBenginDate = string.Empty;
                        payDate = string.Empty;

                        // lz is the credit start date. When iLZFS is 1, it is one month past today
                        // minus today's day number; for example, on the 15th, one month later is
                        // the 15th, and minus 15 days is the last day of this month. Otherwise, lz
                        // is the arrival date plus iPLNum days. dz adds dblZQNum more days to the
                        // arrival date plus iPLNum days.
                        sqlString = "select  a.cCode,a.iLZYJ,a.iLZFS,iPLNum,dblZQNum,c.dDate,\r\n                        (case when ilzfs=1 then dateadd(day,-day(getdate()),dateadd(month,1,getdate())) else DATEADD(day,isnull(iPLNum,0),c.dDate) end)\r\n                         lz,DATEADD(day,isnull(dblZQNum,0),DATEADD(day,isnull(iPLNum,0),c.dDate)) dz \r\n                        from \r\n                        (select b.cVenPUOMProtocol,a.cvencode,a.dDate,a.cCode from PU_ArrivalVouch a\r\n                        left join Vendor b on a.cvencode=b.cvencode\r\n                        where  a.cCode=@ODNCode\r\n                        ) c \r\n                        left join AA_Agreement a on a.cCode=c.cVenPUOMProtocol\r\n\r\n                        ";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SqlParameter("@ODNCode", Bill.ODNCode ?? ""));
                        DataTable dt = FillDataTable(sqlString, cmd);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                // Only rows with iLZYJ of 10 and iLZFS of 0 or 1 set the credit
                                // fields. If several rows match, the last one wins; if none match,
                                // empty strings are passed to the header insert.
                                if (row["iLZYJ"].ToString() == "10" && (row["iLZFS"].ToString() == "0" || row["iLZFS"].ToString() == "1"))
                                {
                                    payPeriod = row["dblZQNum"].ToString();
                                    payBenginDate = row["lz"].ToString();
                                    payDate = row["dz"].ToString();
                                }
                            }
                        }

                        //1.插入ERP委外入库单表头
                        sqlString = "INSERT INTO dbo.RdRecord01\r\n                        ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cWhCode ,\r\n                          dDate ,cCode ,cRdCode ,cDepCode ,cPersonCode ,cPTCode ,\r\n                          cVenCode ,cOrderCode ,cARVCode ,cHandler ,cMemo ,\r\n                          bTransFlag ,cMaker ,cDefine1 ,cDefine2 ,cDefine3 ,\r\n                          cDefine4 ,cDefine5 ,cDefine6 ,cDefine7 ,cDefine8 ,\r\n                          cDefine9 ,cDefine10 ,dVeriDate ,bpufirst ,biafirst ,\r\n                \t\t  dARVDate ,VT_ID ,bIsSTQc ,cDefine11 ,cDefine12 ,\r\n                          cDefine13 ,cDefine14 ,cDefine15 ,cDefine16 ,\r\n                          ipurarriveid ,iTaxRate ,iExchRate ,cExch_Name ,bOMFirst,\r\n                          bFromPreYear ,bIsComplement ,iDiscountTaxType ,\r\n                          ireturncount ,iverifystate ,iswfcontrolled ,\r\n                          cModifyPerson ,dnmaketime ,dnverifytime ,\r\n                          bredvouch  ,bCredit ,iPrintCount,cVenPUOMProtocol,iCreditPeriod,dCreditStart,dGatheringDate)\r\n                SELECT @ID,1,'01','委外加工','委外订单',@cWhCode,\r\n                \t\tCONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@RdCode,a.cDepCode,a.cPersonCode,a.cPTCode,\r\n                \t\ta.cVenCode,a.cCode,null,@cHandler,a.cMemo,\r\n                \t\t0,@cMaker,a.cDefine1,a.cDefine2,a.cDefine3,\r\n                \t\ta.cDefine4,a.cDefine5,a.cDefine6,a.cDefine7,a.cDefine8,\r\n                \t\ta.cDefine9,a.cDefine10,CONVERT(NVARCHAR(10),@GETDATE,23),0,0,\r\n                \t\ta.dDate,@VT_ID,0,a.cDefine11,a.cDefine12,\r\n                \t\ta.cDefine13,a.cDefine14,a.cDefine15,a.cDefine16,\r\n                \t\t'',a.iTaxRate,a.nflat,a.cexch_name,0,\r\n                \t\t0,0,0,\r\n                \t\t0,0,0,\r\n                \t\t'',@GETDATE,@GETDATE,\r\n                \t\t0,0,0,a.cVenPUOMProtocol,@iCreditPeriod,@dCreditStart,@dGatheringDate\r\n                 FROM dbo.OM_MOMain a   WHERE a.cCode=@OOCode";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SqlParameter("@ID", AutoID));
                        cmd.Parameters.Add(new SqlParameter("@cWhCode", Bill.WHCode));
                        cmd.Parameters.Add(new SqlParameter("@cCode", cCode));
                        cmd.Parameters.Add(new SqlParameter("@cHandler", currentUser.UserName));
                        cmd.Parameters.Add(new SqlParameter("@cMaker", currentUser.UserName));
                        cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                        cmd.Parameters.Add(new SqlParameter("@RdCode", RdCode));
                        cmd.Parameters.Add(new SqlParameter("@iCreditPeriod", payPeriod));
                        cmd.Parameters.Add(new SqlParameter("@dCreditStart", payBenginDate));
                        cmd.Parameters.Add(new SqlParameter("@dGatheringDate", payDate));
                        cmd.Parameters.Add(new SqlParameter("@OOCode", Bill.OOCode ?? ""));
                        // With IsTimeREP set to "1", the document date comes from TimeREP instead
                        // of the current time.
                        if (IsTimeREP == "1")
                        {
                            if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                            {
                                if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                {
                                    // TimeREP falls in the current month and is already past, so
                                    // the date is moved to the first day of the next month with
                                    // the same time of day. For example, TimeREP on the 10th at
                                    // 08:00, checked on the 20th, gives the 1st of next month at
                                    // 08:00.
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays((1 - Convert.ToDateTime(TimeREP).Day)).AddMonths(1)));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                }

                            }
                            else
                            {

                                // TimeREP is in another month: a past value falls back to now, and
                                // a future value is used as given.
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
                        cmd.CommandText = sqlString;
                        try
                        {
                            // The zero-row exception is caught by the catch just below and thrown
                            // again with the SQL text added, so it is logged twice.
                            if (cmd.ExecuteNonQuery() <= 0)
                            {
                                log.Error("委外采购入库单表头失败，受影响行数<=0；");
                                throw new System.Exception("委外采购入库单表头失败，受影响行数<=0；");
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error("委外采购入库单表头失败！SQL：\r\n" + sqlString,ex);
                            throw new System.Exception("委外采购入库单表头失败！SQL：\r\n" + sqlString,ex);
                        }

                        foreach (LANTAVIAOutsourcingReceiveDocs Item in Bill.details)
                        {
                            // ISCFREE is run for the item's ten free fields before the row is
                            // written.
                            DBHelper.ISCFREE(Item.cFree1, Item.cFree2, Item.cFree3, Item.cFree4, Item.cFree5, Item.cFree6, Item.cFree7, Item.cFree8, Item.cFree9, Item.cFree10, cmd);
                            // Reads the order code, row number and inventory code of the source
                            // order line. These values feed the inventory match check and its
                            // error message.
                            sqlString = "SELECT b.cCode,a.iVouchRowNo,a.cInvCode  FROM dbo.OM_MODetails a INNER JOIN\r\n                                dbo.OM_MOMain b ON b.MoId = a.MoId WHERE a.MODetailsID = @OODetailID";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@OODetailID", Item.OODetailID));
                            DataTable dtOrder = FillDataTable(sqlString, cmd);
                            if (dtOrder != null && dtOrder.Rows.Count > 0)
                            {
                                ordercodes = dtOrder.Rows[0]["cCode"].ToString();
                                ordercodeidss = dtOrder.Rows[0]["iVouchRowNo"].ToString();
                                invcode = dtOrder.Rows[0]["cInvCode"].ToString();
                            }

                            // Batch codes must match the item's batch setting: batch-managed items
                            // need a non-empty BatchCode, and the rest must send an empty string.
                            if (DBHelper.bInvBatch(Item.InvCode, cmd))
                            {
                                if (Item.BatchCode == "")
                                {
                                    log.Error("该物料：" + Item.InvCode + "已启用批次，请重新填写！");
                                    throw new System.Exception("该物料：" + Item.InvCode + "已启用批次，请重新填写！");
                                }
                            }
                            else
                            {
                                if (Item.BatchCode != "")
                                {
                                    log.Error("该物料：" + Item.InvCode + "未启用批次，请重新填写！");
                                    throw new System.Exception("该物料：" + Item.InvCode + "未启用批次，请重新填写！");
                                }
                            }
                            if (invcode != Item.InvCode)
                            {
                                throw new System.Exception("该物料：" + Item.InvCode + "与源头委外订：" + ordercodes + "行" + ordercodeidss + "编码不一致！");
                            }
                            //2.插入ERP委外入库单表体
                            sqlString = @"INSERT INTO dbo.rdrecords01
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
  		0,d.nflat,0,0,1,d.ccode,0,
  		0,0,0,1,'',
  		0,0,0,@irowno,0,@cBatch,a.iNatUnitPrice * @iQuantity,a.iNatUnitPrice ,
        @cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
  FROM dbo.OM_MODetails a
  INNER JOIN dbo.OM_MOMain d ON a.MOID=d.MOID
   where a.MODetailsID=@OODetailID
";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@cbMemo", Item.Reason));
                            // Each item gets the current AutoIDs value as its detail key, and all
                            // items share the header's AutoID.
                            cmd.Parameters.Add(new SqlParameter("@AutoID", AutoIDs));
                            cmd.Parameters.Add(new SqlParameter("@ID1", AutoID));
                            cmd.Parameters.Add(new SqlParameter("@cInvCode", Item.InvCode));
                            cmd.Parameters.Add(new SqlParameter("@iQuantity", Item.Quantity));
                            // A zero Amount is stored as NULL. Any other value is sent as a
                            // two-decimal string, so 3.456 becomes "3.46".
                            if (Item.Amount == 0)
                            {
                                cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@iNum", Item.Amount.ToString("0.00")));
                            }
                            cmd.Parameters.Add(new SqlParameter("@OODetailID", Item.OODetailID));
                            cmd.Parameters.Add(new SqlParameter("@irowno", Item.Sequence));
                            cmd.Parameters.Add(new SqlParameter("@cBatch", Item.BatchCode));
                            cmd.Parameters.Add(new SqlParameter("@cItemCode", Item.ProjectCode));
                            cmd.Parameters.Add(new SqlParameter("@VenCode", Bill.VenCode));


                            // Each empty free field is stored as NULL rather than an empty string.
                            if (Item.cFree1 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree1", Item.cFree1));
                            }
                            if (Item.cFree2 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree2", Item.cFree2));
                            }
                            if (Item.cFree3 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree3", Item.cFree3));
                            }
                            if (Item.cFree4 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree4", Item.cFree4));
                            }
                            if (Item.cFree5 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree5", Item.cFree5));
                            }
                            if (Item.cFree6 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree6", Item.cFree6));
                            }
                            if (Item.cFree7 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree7", Item.cFree7));
                            }
                            if (Item.cFree8 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree8", Item.cFree8));
                            }
                            if (Item.cFree9 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree9", Item.cFree9));
                            }
                            if (Item.cFree10 == "")
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                            }
                            else
                            {
                                cmd.Parameters.Add(new SqlParameter("@cFree10", Item.cFree10));
                            }
                            cmd.CommandText = sqlString;
                            try
                            {
                                if (cmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("委外采购入库单表体失败，受影响行数<=0；");
                                    throw new System.Exception("委外采购入库单表体失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("委外采购入库单表体失败！SQL：\r\n" + sqlString,ex);
                                throw new System.Exception("委外采购入库单表体失败！SQL：\r\n" + sqlString,ex);
                            }
                            //4.更新委外订单入库数量和相关关闭情况
                            sqlString = "UPDATE a SET freceivedqty=ISNULL(freceivedqty,0)+@Quantity \r\n                                FROM  dbo.OM_MODetails a \r\n                                WHERE a.MODetailsID=@OODetailID --and ISNULL(freceivedqty,0)+@Quantity<=iQuantity  ";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@Quantity", Item.Quantity));
                            cmd.Parameters.Add(new SqlParameter("@OODetailID", Item.OODetailID));
                            cmd.CommandText = sqlString;
                            if (cmd.ExecuteNonQuery() <= 0)
                            {
                                log.Error("入库数量已超过订单行数量！！");
                                throw new System.Exception("入库数量已超过订单行数量！！");
                            }

                            // SiNum is the order line's iNum minus the sum of iNum over every
                            // receipt row for that line, including the row just inserted.
                            sqlString = @"select isnull(freceivedqty,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from OM_MODetails a
                        LEFT JOIN (select sum(iNum) NiNum,iOMoDID from rdrecords01 GROUP BY iOMoDID) b on a.MODetailsID=b.iOMoDID
                        where  a.MODetailsID=@OODetailID";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@OODetailID", Item.OODetailID));
                            DataTable3 = FillDataTable(sqlString, cmd);
                            if (DataTable3 != null && DataTable3.Rows.Count > 0)
                            {
                                foreach (DataRow row1 in DataTable3.Rows)
                                {
                                    // Once the line is fully received, any leftover auxiliary
                                    // quantity is added to this last row. For example, an order
                                    // iNum of 10 with receipts of 3.33, 3.33 and 3.33 leaves 0.01,
                                    // so this row becomes 3.34. Item.Amount is updated as well, so
                                    // the stock update below uses the adjusted value.
                                    if (Convert.ToDecimal(row1["fOutQuantity"].ToString()) == Convert.ToDecimal(row1["iQuantity"].ToString()) && Convert.ToDecimal(row1["iNum"].ToString()) != 0 && Convert.ToDecimal(row1["SiNum"].ToString()) != 0)
                                    {
                                        sqlString = "Update rdrecords01 set iNum=isnull(iNum,0)+(" + row1["SiNum"].ToString() + ") where autoid='" + AutoIDs.ToString() + "' ";
                                        Item.Amount = Convert.ToDecimal(Item.Amount.ToString("0.00"))+Convert.ToDecimal(row1["SiNum"].ToString());
                                        DBHelper.CmdExecuteNonQuery(sqlString, cmd, "辅计量余数处理失败！");
                                    }
                                }
                            }


                            // With IsFillClose set, the order line is stamped as closed only when
                            // its two received quantities add up to the ordered quantity.
                            // Otherwise the update changes nothing and nothing is thrown.
                            if (Bill.IsFillClose)
                            {
                                sqlString = @"update OM_MODetails set cbCloser=@cbCloser,dbCloseTime =GETDATE(),dbCloseDate=CONVERT(NVARCHAR(15),GETDATE(),23) where   
                                MODetailsID =@MODetailsID and isnull(iReceivedQTY,0)+isnull(freceivedqty,0)=iQuantity
";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@cbCloser", currentUser.UserName ?? ""));
                                cmd.Parameters.Add(new SqlParameter("@MODetailsID", Item.OODetailID));
                                cmd.CommandText = sqlString;
                                cmd.ExecuteNonQuery();
                            }
                            if (Bill.UpdateStock)
                            {
                                vouchKey.cBustypeUN = "委外加工";
                                vouchKey.cVouchTypeUN = "01";
                                vouchKey.TableName = "IA_ST_UnAccountVouch01";
                                // The stock update gets the item's Amount only when iscurrinum is
                                // "1", and 0 otherwise. It also receives the header and detail IDs
                                // just written.
                                DBHelper.UpdateCurrentStockCCGC(cmd, Item.InvCode, Bill.WHCode, Item?.BatchCode, Item.Quantity, iscurrinum == "1" ? Item.Amount : 0, Item?.cFree1, Item?.cFree2, Item?.cFree3, Item?.cFree4, Item?.cFree5, Item?.cFree6, Item?.cFree7, Item?.cFree8, Item?.cFree9, Item?.cFree10, "", vouchKey, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, AutoID, AutoIDs);
                            }

                            // The value is the same for every item because all rows share AutoID;
                            // it supplies the ID filter for the read-back query below.
                            ids = "'" + AutoID.ToString() + "',";
                            // Detail IDs count down from iChildId. For example, starting at 500,
                            // three items get 500, 499 and 498.
                            AutoIDs--;
                        }
                        // One batch with two SELECTs: the first returns the header row, and the
                        // second returns its detail rows with null free fields and batch turned
                        // into empty strings.
                        sql = $@"  select DISTINCT a.ID as ID,a.ID as IDs,a.cCode  as ORCVTCode ,a.cVenCode,d.cVenName,a.cOrderCode as OOCode, 
                       a.cMaker as CreateUser,dnmaketime as CreateDateTime,cHandler as Checker,dnverifytime as CheckDateTime
                           from rdrecord01 a
                       left join Department c on a.cDepCode=c.cDepCode
                       left join Vendor d on a.cVenCode=d.cVenCode
                          where  A.ID in ({ids.TrimEnd(',')}) 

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
                          where  A.ID in ({ids.TrimEnd(',')}) ";
                        // The first bill creates the DataSet, and later bills, including those
                        // from other work points, are merged into it.
                        if (dsDtls != null)
                        {
                            dsDtls.Merge(DBHelper.SQlReturnDataSet(sql, cmd));
                        }
                        else
                        {
                            dsDtls = DBHelper.SQlReturnDataSet(sql, cmd);
                        }
                        json = JSON.DataSetToJson(dsDtls, "details", "IDs");
                        // Resets the command type and parameters so the next bill starts with no
                        // leftover parameters.
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();

                    }
                    // Commits once per work point, after all its bills are written.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back this work point's changes, then throws a new exception that
                    // carries only the original message.
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();

                    }
                    log.Error(ex.Message);
                    throw new System.Exception(ex.Message);
                }
                finally
                {
                    // The connection is closed and disposed whether the work point succeeded or
                    // failed.
                    if (con.State == ConnectionState.Open)
                    {
                        con.Close();
                    }
                    con.Dispose();
                }
            }
            return json;
        }

        /// <summary>
        /// Runs a query through the caller's command, so its current parameters and transaction
        /// apply. The helper always returns a new table, which is empty when no rows match.
        /// </summary>
        private static DataTable FillDataTable(string sql, SqlCommand cmd)
        {
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = sql;
            DataTable table = new DataTable();
            // Only the adapter is disposed here; the command stays open for the caller to reuse.
            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
            {
                adapter.Fill(table);
            }
            return table;
        }

    }
}
