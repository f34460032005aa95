/*
 * Turns a list of outsourced-processing receipt bills, each tied to a purchase arrival voucher,
 * into inbound receipt records (RdRecord01 header, rdrecords01 rows) in the ERP database selected
 * by each bill's WorkPoint. Bills are grouped by distinct WorkPoint, and each group runs on its
 * own connection and transaction: validation, header insert, one row insert per detail,
 * write-backs to the arrival and outsourcing order quantities, and an optional stock update. After
 * each bill, the new header and detail rows are read back and merged into one DataSet, which is
 * returned as JSON. Any exception rolls back the current work point's transaction and is rethrown.
 */
using Newtonsoft.Json;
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
    public partial class OutsourcingReceiveDoc
    {
        /// <summary>
        /// Returns JSON built from the merged header and detail tables of every receipt created.
        /// Throws if Bills is empty or if any check or insert fails. A failure rolls back only the
        /// work point being processed, because work points already handled have committed their own
        /// transactions by then.
        /// </summary>
        public string CreateOutsourcingReceiveDocByPOArriveam(List<LANTAVIAOutsourcingReceiveDoc> Bills)
        {
            // Collects the read-back tables from every bill across all work points. It stays null
            // until the first bill finishes.
            DataSet data = null;
            string sql = "";
            // Holds the quoted header ID used in the IN (...) filter of the read-back query. It is
            // reset for each bill.
            string IDS = "";
            int rows = 0;
            // Counts how many agency-managed warehouses match the bill's warehouse. Zero means the
            // warehouse is rejected.
            int isAgent = 0;
            // Vendor code passed to the stock update. It is set only when the arrival comes from a
            // '代管采购' purchase order, so for other bills it stays "".
            string vencode = "";
            // One VouchKey is shared by every detail of every bill. Its fields are set again
            // before each stock update.
            VouchKey vk = new VouchKey();
            // Placeholder objects, replaced for each work point, so that the finally block always
            // has a connection to check and dispose.
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // Logs the whole incoming payload before any database work, so a failing request can
            // still be traced.
            LogInfo(Bills);
            // Processes each distinct WorkPoint once. All bills of that work point share one
            // connection and one transaction, which commits only after all of them succeed.
            foreach (string entry in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, entry));
                    conn.Open();
                    // The transaction is attached to cmd, and every helper call below receives
                    // cmd, so all reads and writes for this work point run inside it.
                    SqlTransaction sqltrans = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = sqltrans;
                    cmd.Connection = conn;
                    // Iterates over all bills, but only those whose WorkPoint equals the current
                    // entry are handled in this pass. The others wait for their own work point's
                    // pass.
                    foreach (LANTAVIAOutsourcingReceiveDoc Bill in Bills)
                    {
                        IDS = "";
                        vencode = "";
                        // The detail count is passed to GetAllCode below as a string, so the ID
                        // allocation knows how many child rows this bill has.
                        rows = Bill.details.Count();
                        if (entry == Bill.WorkPoint)
                        {
                            // When isArrange is "是", the helper is asked whether the inventory can
                            // be used. A false result aborts the work point with a retry-later
                            // message.
                            if (isArrange == "是")
                            {
                                if (!DBHelper.IsInventoryConsolidation(cmd, Bill.WorkPoint))
                                {
                                    throw new Exception("U8正在整理现存量，请稍后再试");
                                }
                            }
                            //****1 根据传入工厂名 判断是连哪个帐套
                            string ERPDB = Bill.WorkPoint.Split(Convert.ToChar("_"))[1];
                            //****2 获取是哪个人传入的
                            LANTAVIAUserInfo info = new LANTAVIAUserInfo();
                            // The returned UserName is written as both handler and maker of the
                            // header.
                            info = DBHelper.GetPersonInfo(Bill.User, cmd);
                            //****3 根据传入工厂名  账套号  仓库、表的类型判断 生成单据号 
                            string[] str = CRNALL.Split('~');
                            // CRNALL must hold at least three '~'-separated parts: receipt type,
                            // card code and type code. Fewer parts throw an index error.
                            string RDType = str[0];
                            string cCode = str[1];
                            string typeCode = str[2];
                            // The card number drives both the voucher template lookup and the
                            // document number generation below.
                            string CardNumber = DBHelper.GetCardNumber(cCode, cmd);
                            //获取ID ,AutoID
                            Dictionary<string, int> dir = DBHelper.GetAllCode(ERPDB ?? "", typeCode, rows + "", Bill.WorkPoint, cmd);

                            // The header ID. The same value is used for the header insert, every
                            // detail row, the stock update and the read-back filter.
                            Int32 iFatherId = Convert.ToInt32((dir["iFatherId"]).ToString());
                            // The first detail AutoID. It is lowered by one after each detail row,
                            // so a bill with three details uses iChildId, iChildId-1 and
                            // iChildId-2.
                            Int32 iChildId = Convert.ToInt32((dir["iChildId"]).ToString());
                            DateTime dateTime = DateTime.Now;
                            string RdCode = DBHelper.GetRDCode(RDType, cmd);
                            // Generates the receipt document number, which becomes the header
                            // cCode. It uses the current time and the fixed maker "admin".
                            string wpscode = DBHelper.GetAllRDCode(CardNumber, dateTime + "", "admin", RdCode, Bill.WorkPoint, cmd);
                            string VT_ID = DBHelper.GetDefaultTemplate(CardNumber, cmd);
                            // Warehouse checks run only for bills with Enable set. Bills without
                            // it skip straight to the credit terms and inserts.
                            if (Bill.Enable)
                            {
                                // Finds the purchase order behind the arrival voucher when its
                                // business type is '代管采购'. If one exists, the vendor is kept and
                                // the warehouse must be an agency-managed one.
                                sql = @"SELECT a.POID,a.cVenCode  FROM PO_Pomain a
                                LEFT JOIN PU_ArrivalVouch b ON a.cPOID=b.cpocode WHERE a.cBusType='代管采购' and  b.cCode  =@ODNCode ";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@ODNCode", Bill.ODNCode));
                                DataTable dtpu = DBHelper.SQlReturnData(sql, cmd);
                                if (dtpu != null && dtpu.Rows.Count > 0)
                                {
                                    vencode = dtpu.Rows[0][1].ToString();
                                    isAgent = 0;
                                    //判断仓库
                                    sql = @"SELECT cWhCode  FROM Warehouse WHERE bProxyWh ='1'   ";
                                    DataTable dt4 = DBHelper.SQlReturnData(sql, cmd);
                                    // Counts the matches between the bill's warehouse and the
                                    // warehouses flagged bProxyWh. If there are no flagged
                                    // warehouses, the count stays 0 and the bill is rejected.
                                    if (dt4 != null && dt4.Rows.Count > 0)
                                    {
                                        foreach (DataRow drow in dt4.Rows)
                                        {
                                            if (Bill.WHCode == drow["cWhCode"].ToString())
                                            {
                                                isAgent += 1;
                                            }
                                        }
                                    }
                                    if (isAgent == 0)
                                    {
                                        throw new Exception("该仓库：" + Bill.WHCode + "不是代管仓，请重新输入！");
                                    }
                                }

                                // Same check for '固定资产' purchase orders: the bill's warehouse must
                                // be one of the warehouses flagged bWhAsset.
                                sql = @"SELECT POID  FROM PO_Pomain a
                                LEFT JOIN PU_ArrivalVouch b ON a.cPOID=b.cpocode WHERE a.cBusType='固定资产' and  b.cCode  =@ODNCode ";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@ODNCode", Bill.ODNCode));
                                DataTable dt5 = DBHelper.SQlReturnData(sql, cmd);
                                if (dt5 != null && dt5.Rows.Count > 0)
                                {
                                    Int32 isFixAsset = 0;
                                    //判断仓库
                                    sql = @"SELECT cWhCode  FROM Warehouse WHERE bWhAsset ='1'   ";
                                    DataTable dt4 = DBHelper.SQlReturnData(sql, cmd);
                                    if (dt4 != null && dt4.Rows.Count > 0)
                                    {
                                        foreach (DataRow drow in dt4.Rows)
                                        {
                                            if (Bill.WHCode == drow["cWhCode"].ToString())
                                            {
                                                isFixAsset += 1;
                                            }
                                        }
                                    }
                                    if (isFixAsset == 0)
                                    {
                                        throw new Exception("该仓库：" + Bill.WHCode + "不是资产仓，请重新输入！");
                                    }
                                }
                            }
                            // Credit period fields. They stay empty unless the vendor's agreement
                            // matches the rule at the row check below, and they are then bound as
                            // header parameters either way.
                            string dCreditStart = string.Empty;
                            string dGatheringDate = string.Empty;
                            string iCreditPeriod = string.Empty;
                            // lz is the credit start. When iLZFS = 1 it is the last day of the
                            // current month; otherwise it is the arrival date plus iPLNum days. dz
                            // adds dblZQNum more days: iPLNum 5 and dblZQNum 30 give arrival date
                            // plus 35. A vendor with no agreement yields NULL columns.
                            sql = @"select  a.cCode,a.iLZYJ,a.iLZFS,iPLNum,dblZQNum,c.dDate,
                        (case when ilzfs=1 then dateadd(day,-day(getdate()),dateadd(month,1,getdate())) else DATEADD(day,isnull(iPLNum,0),c.dDate) end)
                         lz,DATEADD(day,isnull(dblZQNum,0),DATEADD(day,isnull(iPLNum,0),c.dDate)) dz 
                        from 
                        (select b.cVenPUOMProtocol,a.cvencode,a.dDate,a.cCode from PU_ArrivalVouch a
                        left join Vendor b on a.cvencode=b.cvencode
                        where  a.cCode=@ODNCode
                        ) c 
                        left join AA_Agreement a on a.cCode=c.cVenPUOMProtocol

                        ";
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@ODNCode", Bill.ODNCode));
                            DataTable dtrates = DBHelper.SQlReturnData(sql, cmd);
                            if (dtrates != null && dtrates.Rows.Count > 0)
                            {
                                foreach (DataRow drow in dtrates.Rows)
                                {
                                    // Uses the agreement terms only when iLZYJ is "10" and iLZFS
                                    // is "0" or "1". If several rows match, the last one wins.
                                    if (drow["iLZYJ"].ToString() == "10" & (drow["iLZFS"].ToString() == "0" | drow["iLZFS"].ToString() == "1"))
                                    {
                                        iCreditPeriod = drow["dblZQNum"].ToString();
                                        dCreditStart = drow["lz"].ToString();
                                        dGatheringDate = drow["dz"].ToString();
                                    }
                                }
                            }
                            // Copies the header from the arrival voucher found by @ODNCode, joined
                            // to the outsourcing order by cpocode. If no arrival voucher has that
                            // code, zero rows are inserted and the count check below throws. dDate
                            // and dVeriDate keep only the yyyy-mm-dd part of @GETDATE.
                            sql = @"INSERT INTO dbo.RdRecord01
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
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                            cmd.Parameters.Add(new SqlParameter("@cWhCode", Bill.WHCode));
                            cmd.Parameters.Add(new SqlParameter("@cCode", wpscode));
                            cmd.Parameters.Add(new SqlParameter("@cHandler", info.UserName));
                            cmd.Parameters.Add(new SqlParameter("@cMaker", info.UserName));
                            cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                            cmd.Parameters.Add(new SqlParameter("@cRdCode", RdCode));
                            cmd.Parameters.Add(new SqlParameter("@iCreditPeriod", iCreditPeriod));
                            cmd.Parameters.Add(new SqlParameter("@dCreditStart", dCreditStart));
                            cmd.Parameters.Add(new SqlParameter("@dGatheringDate", dGatheringDate));
                            cmd.Parameters.Add(new SqlParameter("@ODNCode", Bill.ODNCode));
                            //业务日期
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
                            cmd.CommandText = sql;
                            try
                            {
                                // A zero-row insert throws inside the try. The catch below then
                                // wraps that exception together with the SQL text, so the caller
                                // sees the SQL message with the count message as its inner
                                // exception.
                                if (cmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("委外采购入库单表头失败，受影响行数<=0；");
                                    throw new Exception("委外采购入库单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("委外采购入库单表头失败！SQL：\r\n" + sql, ex);
                                throw new Exception("委外采购入库单表头失败！SQL：\r\n" + sql, ex);
                            }

                            foreach (LANTAVIAOutsourcingReceiveDocs detail in Bill.details)
                            {
                                // Validates the ten free-item values against the database before
                                // the row is written.
                                DBHelper.ISCFREE(detail.cFree1, detail.cFree2, detail.cFree3, detail.cFree4, detail.cFree5, detail.cFree6, detail.cFree7, detail.cFree8, detail.cFree9, detail.cFree10, cmd);
                                // Batch rule: items with batch management need a non-empty
                                // BatchCode, and items without it must send "". Either mismatch
                                // aborts the whole work point.
                                if (DBHelper.bInvBatch(detail.InvCode, cmd))
                                {
                                    if (detail.BatchCode == "")
                                    {
                                        log.Error("该物料：" + detail.InvCode + "已启用批次，请重新填写！");
                                        throw new Exception("该物料：" + detail.InvCode + "已启用批次，请重新填写！");
                                    }
                                }
                                else
                                {
                                    if (detail.BatchCode != "")
                                    {
                                        log.Error("该物料：" + detail.InvCode + "未启用批次，请重新填写！");
                                        throw new Exception("该物料：" + detail.InvCode + "未启用批次，请重新填写！");
                                    }
                                }
                                // Builds the receipt row from the arrival detail @ODNDetailID. The
                                // inner joins require the arrival line to reach an outsourcing
                                // order detail and its order header. The same batch then runs the
                                // stored procedure for the whole header @ID1, so it executes once
                                // per detail row.
                                sql = @"INSERT INTO dbo.rdrecords01
          ( AutoID ,ID ,cInvCode ,iQuantity ,iUnitCost ,iPrice ,iAPrice ,iNum,
            iFlag ,iSQuantity ,iSNum ,iMoney ,cbMemo,iProductType,cMainInvCode,iMainMoDetailsID,
            cDefine22 ,cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,
            cItem_class ,cItemCode ,iOMoDID ,fACost ,cName  ,iNQuantity ,
            chVencode ,iArrsId ,iOriTaxCost ,iOriCost ,iOriMoney ,iOriTaxPrice ,
            ioriSum ,iTaxRate ,iTaxPrice ,iSum ,bTaxCost ,cPOID ,iMatSettleState ,
            iBillSettleCount ,bLPUseFree ,iOriTrackID ,bCosting ,cbarvcode ,
            dbarvdate ,iExpiratDateCalcu ,iordertype ,isotype ,irowno ,bgift,cBatch,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10 )
  SELECT @AutoID,@ID1,@cInvCode,@iQuantity,0,0,0,@iNum,
  		0,0,0,0,a.cbMemo,1,b.cinvcode,b.modetailsid,
  		a.cDefine22,a.cDefine23,a.cDefine24,a.cDefine25,a.cDefine26,a.cDefine27,
  		a.cItem_class,@cItemCode,a.iPOsID,0,a.cItemName,a.iQuantity,
  		c.cVenCode,a.Autoid,0,0,0,0,
  		0,a.iTaxRate,0,0,1,d.cCode,0,
  		0,0,0,1,c.cCode,
  		c.dDate,0,0,0,@irowno,0,@cBatch,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
  FROM dbo.PU_ArrivalVouchs a LEFT JOIN dbo.OM_MODetails b ON a.iMainMoDetailsID=b.MODetailsID
  INNER JOIN dbo.OM_MOMain d ON b.MOID=d.MOID
  INNER JOIN dbo.PU_ArrivalVouch c ON a.ID=c.ID where a.Autoid=@ODNDetailID
                        
                        EXEC LANTAVIAProcedureUpdatePriceOMToRdRecord01 @ID= @ID1
                        ";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@AutoID", iChildId));
                                cmd.Parameters.Add(new SqlParameter("@ID1", iFatherId));
                                cmd.Parameters.Add(new SqlParameter("@cInvCode", detail.InvCode));
                                cmd.Parameters.Add(new SqlParameter("@iQuantity", detail.Quantity));
                                cmd.Parameters.Add(new SqlParameter("@ODNDetailID", detail.ODNDetailID));
                                // An Amount of 0 stores a NULL secondary quantity. Any other value
                                // is sent as a two-decimal string, so 2.456 becomes "2.46".
                                if (detail.Amount == 0m)
                                {
                                    cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@iNum", detail.Amount.ToString("0.00")));
                                }
                                cmd.Parameters.Add(new SqlParameter("@irowno", detail.Sequence));
                                cmd.Parameters.Add(new SqlParameter("@cBatch", detail.BatchCode));
                                cmd.Parameters.Add(new SqlParameter("@cItemCode", detail.ProjectCode));
                                // Each empty free item is stored as NULL rather than "". The same
                                // rule repeats for cFree2 to cFree10.
                                if (detail.cFree1 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree1", detail.cFree1));
                                }
                                if (detail.cFree2 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree2", detail.cFree2));
                                }
                                if (detail.cFree3 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree3", detail.cFree3));
                                }
                                if (detail.cFree4 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree4", detail.cFree4));
                                }
                                if (detail.cFree5 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree5", detail.cFree5));
                                }
                                if (detail.cFree6 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree6", detail.cFree6));
                                }
                                if (detail.cFree7 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree7", detail.cFree7));
                                }
                                if (detail.cFree8 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree8", detail.cFree8));
                                }
                                if (detail.cFree9 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree9", detail.cFree9));
                                }
                                if (detail.cFree10 == "")
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(new SqlParameter("@cFree10", detail.cFree10));
                                }
                                cmd.CommandText = sql;
                                try
                                {
                                    // As for the header, a zero affected-row count is thrown and
                                    // then rewrapped with the SQL text by the catch below.
                                    if (cmd.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("委外采购入库单表体失败，受影响行数<=0；");
                                        throw new Exception("委外采购入库单表体失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Error("委外采购入库单表体失败！SQL：\r\n" + sql, ex);
                                    throw new Exception("委外采购入库单表体失败！SQL：\r\n" + sql, ex);
                                }
                                //回写采购到货单
                                sql = @"UPDATE b SET freceivedqty=ISNULL(freceivedqty,0)+" + detail.Quantity + @" 
                                FROM dbo.PU_ArrivalVouchs a LEFT JOIN dbo.OM_MODetails b ON a.iPOsID=b.MODetailsID
                                WHERE a.Autoid=@ODNDetailID";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@ODNDetailID", detail.ODNDetailID));
                                DBHelper.CmdExecuteNonQuery(sql, cmd, "回写OM_MODetails失败！");

                                // Adds quantity and amount to the arrival line's valid-in totals.
                                // The amount here is the value before the remainder adjustment
                                // below.
                                sql = @"UPDATE dbo.PU_ArrivalVouchs SET fValidInQuan=ISNULL(fValidInQuan,0)+" + detail.Quantity + @",fValidInNum=ISNULL(fValidInNum,0)+" + detail.Amount + @" WHERE Autoid=@ODNDetailID";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@ODNDetailID", detail.ODNDetailID));
                                DBHelper.CmdExecuteNonQuery(sql, cmd, "回写PU_ArrivalVouchs失败！");
                                // Reads the arrival line's total received quantity, its ordered
                                // quantity and iNum. SiNum is the arrival iNum minus the sum of
                                // iNum over all receipt rows for that line, including the row just
                                // inserted.
                                sql = @"select isnull(fValidInQuan,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from PU_ArrivalVouchs a
                        LEFT JOIN (select sum(iNum) NiNum,iArrsId from rdrecords01 GROUP BY iArrsId) b on a.Autoid=b.iArrsId
                        where  a.AutoID=@ODNDetailID";
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(new SqlParameter("@ODNDetailID", detail.ODNDetailID));
                                DataTable dt = DBHelper.SQlReturnData(sql, cmd);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    foreach (DataRow drow in dt.Rows)
                                    {
                                        // Once the line is fully received and its secondary
                                        // quantity is still not fully accounted for, the
                                        // difference goes onto this row. Example: arrival iNum
                                        // 10.00, earlier rows 6.66 and this row 3.33 give SiNum
                                        // 0.01, so this row becomes 3.34.
                                        if ((Convert.ToDecimal(drow["fOutQuantity"].ToString()) == Convert.ToDecimal(drow["iQuantity"].ToString())) && (Convert.ToDecimal(drow["iNum"].ToString()) != 0) && (Convert.ToDecimal(drow["SiNum"].ToString()) != 0))
                                        {
                                            sql = @"Update rdrecords01 set iNum=isnull(iNum,0)+(" + drow["SiNum"].ToString() + ") where autoid='" + iChildId.ToString() + "' ";
                                            // Keeps detail.Amount in step with the adjusted row,
                                            // so the stock update below uses 3.34 rather than
                                            // 3.33.
                                            detail.Amount = Convert.ToDecimal(detail.Amount.ToString("0.00")) + Convert.ToDecimal(drow["SiNum"].ToString());
                                            DBHelper.CmdExecuteNonQuery(sql, cmd, "辅计量余数处理失败！");
                                        }
                                    }
                                }

                                // The stock update runs only when UpdateStock is set. Amount is
                                // passed only when iscurrinum is "1". When UpdateTodoQuantity is
                                // set, quantity and amount are also passed negated.
                                if (Bill.UpdateStock)
                                {
                                    vk.cBustypeUN = "委外加工";
                                    vk.cVouchTypeUN = "01";
                                    vk.TableName = "IA_ST_UnAccountVouch01";
                                    DBHelper.UpdateCurrentStockCCGC(cmd, detail.InvCode, Bill.WHCode, detail.BatchCode, detail.Quantity, iscurrinum == "1" ? detail.Amount : 0, detail.cFree1, detail.cFree2, detail.cFree3, detail.cFree4, detail.cFree5, detail.cFree6, detail.cFree7, detail.cFree8, detail.cFree9, detail.cFree10, vencode, vk, "", "", "", "", 0, 0, Bill.UpdateTodoQuantity ? Convert.ToDecimal(-detail.Quantity) : 0, Bill.UpdateTodoQuantity ? Convert.ToDecimal(-detail.Amount) : 0, 0, 0, 0, 0, iFatherId, iChildId);
                                }
                                // Every detail writes the same quoted header ID, so after the loop
                                // IDS is "'<id>'," for this bill only.
                                IDS = "'" + iFatherId.ToString() + "',";//用  用于后面返回
                                iChildId -= 1;//从表AUtoid
                            }
                            // Two result sets: the header, and its detail rows with empty strings
                            // instead of NULLs. Both carry an IDs column, which the JSON
                            // conversion at the end is given as its key. Both are filtered to this
                            // bill's header ID.
                            sql = @"  select DISTINCT a.ID as ID,a.ID as IDs,a.cCode  as ORCVTCode ,a.cVenCode,d.cVenName,a.cOrderCode as OOCode, 
                       a.cMaker as CreateUser,dnmaketime as CreateDateTime,cHandler as Checker,dnverifytime as CheckDateTime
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
isnull(b.cFree10,'') as cFree10
                           from rdrecord01 a
                           left join rdrecords01 b on a.ID=b.ID
                           left join Department c on a.cDepCode=c.cDepCode
                           left join Vendor d on a.cVenCode=d.cVenCode
                          where a.cBusType='委外加工' AND A.ID in ({0}) ";
                            // Removes the trailing comma so that the IN list is valid SQL. A bill
                            // with no details would leave IDS empty and produce an empty IN list.
                            sql = string.Format(sql, IDS.TrimEnd(','));

                            // The first bill creates the DataSet, and later bills, from any work
                            // point, are merged into it.
                            if (data != null)
                            {
                                data.Merge(DBHelper.SQlReturnDataSet(sql, cmd));
                            }
                            else
                            {
                                data = DBHelper.SQlReturnDataSet(sql, cmd);
                            }
                            // Resets the command before the next bill, because cmd is shared by
                            // all bills of this work point.
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Clear();
                        }
                    }
                    // Commits only after every bill of this work point has succeeded. Work points
                    // processed earlier remain committed even if a later one fails.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back the current work point. The exception is rethrown with only its
                    // message, so the original stack and inner exceptions are not passed on.
                    if (cmd.Transaction != null)
                    {
                        cmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // The connection is closed and disposed for each work point, whether it
                    // committed or failed.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();

                }
            }
            // Converts the merged tables to JSON, passing "details" and the shared IDs column. If
            // every work point failed, no result is returned because the exception has already
            // been thrown.
            return JSON.DataSetToJson(data, "details", "IDs");


        }
    }
}
