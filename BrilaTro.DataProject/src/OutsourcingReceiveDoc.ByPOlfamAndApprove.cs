/*
 * Writes outsourced-processing receipt documents into the ERP tables and later stamps them as
 * verified. CreateOutsourcingReceiveDocByPOlfam groups the incoming documents by WorkPoint and
 * opens one connection and transaction per group. For each document it inserts a RdRecord01 header
 * copied from the OM_MOMain order, then one rdrecords01 row per detail built from OM_MODetails and
 * OM_MOMaterials. Each detail also adds its quantity onto OM_MOMaterials and can close the order
 * row or update stock; the inserted rows are read back and returned as JSON. Approve uses the same
 * per-WorkPoint transaction pattern to set the handler and verification times on existing
 * RdRecord01 rows, and both rely on class fields such as connString, log and the configuration
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

using BrilaTro.Entity;
using BrilaTro.Common;

namespace BrilaTro.DataProject
{
    public partial class OutsourcingReceiveDoc
    {
        #region 委外加工入库单生成U8凭证
        /// <summary>
        /// Returns JSON built from every header and detail row read back so far. A failure inside
        /// one work point rolls back only that work point's transaction and rethrows; work points
        /// handled before it have already committed.
        /// </summary>
        public string CreateOutsourcingReceiveDocByPOlfam(List<LANTAVIAOutsourcingReceiveDoc> Bills)
        {

            // Replaced after each document, so the final value comes from the accumulated DataSet
            // rather than the last document alone.
            string result = "";
            // POCode, UpdateField and inventoryCode live outside the loops, so they keep the
            // previous detail row's values when a later lookup finds no row.
            string POCode = "";
            string inventoryCode = "";
            int DetailNum;
            int ChildID;
            int FatherID;
            DateTime dateTime;
            // Stays null until the first document is read back; later read-backs are merged into
            // it.
            DataSet ds = null;
            // One VouchKey is shared by every stock update; its three fields are set again before
            // each call.
            VouchKey vouchKey = new VouchKey();
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            string UpdateField = "";
            string RDCode;
            string ORCVTCode;
            string POCode2;

            // An empty list throws at once; a null list throws NullReferenceException from Count.
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
           
            LogInfo(Bills);
            // Each distinct WorkPoint gets its own connection string, connection and transaction,
            // and a full pass over Bills picks out that work point's documents.
            foreach (var WorkPoints in Bills.Select(t=>t.WorkPoint).Distinct().ToList()) { 
            try
            {
                conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoints));
                conn.Open();
                // The transaction is attached to cmd, and every DBHelper call receives cmd, so all
                // lookups and writes for this work point share it and roll back together.
                SqlTransaction tran = conn.BeginTransaction();
               
                cmd = new SqlCommand();
                cmd.Transaction = tran;
                cmd.Connection = conn;
                foreach (var ReceiveDoc in Bills) { 
                // Reset per document, so the read-back query at the end covers only this
                // document's header ID.
                var POIDs = "";
                if (WorkPoints != ReceiveDoc.WorkPoint)
                {

                    continue;
                }
               
                    // The consolidation check runs only when isArrange equals "是". It runs once
                    // per document inside the transaction, and a false result aborts the whole
                    // work point.
                    if (isArrange == "是" && !DBHelper.IsInventoryConsolidation(cmd, ReceiveDoc.WorkPoint))
                    {
                        
                        throw new Exception("U8正在整理现存量，请稍后再试");
                      
                    }
                // Takes the second '_'-separated segment: "A_B_C" gives "B". A WorkPoint with no
                // '_' throws IndexOutOfRangeException and rolls the work point back.
                string ERPDB = ReceiveDoc.WorkPoint.Split('_')[1];
              
                LANTAVIAUserInfo HandlerUser = new LANTAVIAUserInfo();
                HandlerUser = DBHelper.GetPersonInfo(ReceiveDoc.User, cmd);
                // CRNALL must split into at least three '~' parts. Part 0 goes to GetRDCode, part
                // 1 to GetCardNumber, and part 2 to GetAllCode as its second argument.
                string[] RDdateils = CRNALL.Split('~');
                string RDcodeAll = RDdateils[0];
                string RDcode = RDdateils[1];
                string RDcodeday = RDdateils[2];
              
                // CRNA must also split into at least three '~' parts; only part 1 is passed on, to
                // GetCardNumber.
                string[] detailsvendor = CRNA.Split('~');
                string VendorCode= detailsvendor[0];
                string Vendordate = detailsvendor[1];
                string VendorcodeDate = detailsvendor[2];
                string CardNumber = DBHelper.GetCardNumber(RDcode, cmd);
                string CardNumberVendor = DBHelper.GetCardNumber(Vendordate, cmd);
                DetailNum = ReceiveDoc.details.Count;

                // The detail count is passed as text. The returned dictionary must hold both
                // iFatherId and iChildId, or the indexers below throw KeyNotFoundException.
                Dictionary<string, int> IDdictionary = DBHelper.GetAllCode(ERPDB??""  , RDcodeday, DetailNum.ToString()??"",ReceiveDoc.WorkPoint ,cmd);
                FatherID = Convert.ToInt32(IDdictionary["iFatherId"].ToString());

                // ChildID becomes the AutoID of the first detail row and is decremented after each
                // row, so rows get descending AutoIDs.
                ChildID = Convert.ToInt32(IDdictionary["iChildId"].ToString());
               
                        POCode2 = "";
                        
                        dateTime = DateTime.Now;
                        RDCode = DBHelper.GetRDCode(RDcodeAll, cmd);
                        // The document number comes from the card number, the current time as
                        // text, the literal "admin", the RDCode and the WorkPoint. It is used as
                        // both cCode and cOrderCode in the header.
                        ORCVTCode = DBHelper.GetAllRDCode(CardNumber,dateTime.ToString(), "admin", RDCode ,ReceiveDoc.WorkPoint,cmd);
                              string CVTmplID = DBHelper.GetDefaultTemplate(CardNumber,cmd);
                             
                    string  VT_ID = CVTmplID;
                        string iCreditPeriod = string.Empty;
                        string dCreditStart = string.Empty;
                        string dGatheringDate = string.Empty;
                        // lz is the credit start. When iLZFS is 1 it is the last day of the
                        // current month: on day 10, one month ahead minus 10 days lands on this
                        // month's last day. Otherwise it is the arrival date plus iPLNum days. dz
                        // adds dblZQNum more days: an arrival date plus 5 and then 30 gives 35
                        // days after arrival.
                        string sql = @"select  a.cCode,a.iLZYJ,a.iLZFS,iPLNum,dblZQNum,c.dDate,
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
                        cmd.Parameters.Add(new SqlParameter("@ODNCode", ReceiveDoc.ODNCode));
                        DataTable dt = DBHelper.SQlReturnData(sql, cmd);
                        // When no arrival row matches ODNCode, the three credit strings stay empty
                        // and are inserted as empty values.
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                // A row counts only when iLZYJ is "10" and iLZFS is "0" or "1".
                                // When several rows match, the last one wins.
                                if ((dr["iLZYJ"].ToString() == "10") && ((dr["iLZFS"].ToString() == "0") | (dr["iLZFS"].ToString() == "1")))
                                {
                                   POCode2 = dr["cCode"].ToString();
                                    iCreditPeriod = dr["dblZQNum"].ToString();
                                    dCreditStart = dr["lz"].ToString();
                                    dGatheringDate = dr["dz"].ToString();
                                }
                                else if (dr["cCode"].ToString() == "")
                                {
                                   POCode2 = dr["cCode"].ToString();
                                }
                            }
                        }
                         // The header is selected from OM_MOMain by OOCode, so an unknown order
                         // code inserts zero rows and fails below. dDate and dVeriDate take only
                         // the date part of @GETDATE through CONVERT style 23 (yyyy-mm-dd), while
                         // dnmaketime and dnverifytime keep the full value.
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
                SELECT @ID,1,'01','委外加工','委外订单',@cWhCode,
                		CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@RdCode,a.cDepCode,a.cPersonCode,a.cPTCode,
                		a.cVenCode,@cOrderCode,a.cCode,@cHandler,a.cMemo,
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
                


                         cmd.Parameters.Clear();
                         cmd.Parameters.Add(new SqlParameter("@ID", FatherID));
                         cmd.Parameters.Add(new SqlParameter("@cWhCode", ReceiveDoc.WHCode));
                         // cCode and cOrderCode both receive ORCVTCode, while cARVCode is copied
                         // from the order's own cCode.
                         cmd.Parameters.Add(new SqlParameter("@cCode", ORCVTCode));
                         cmd.Parameters.Add(new SqlParameter("@cOrderCode", ORCVTCode));
                         cmd.Parameters.Add(new SqlParameter("@cHandler", HandlerUser.UserName));
                         cmd.Parameters.Add(new SqlParameter("@cMaker", HandlerUser.UserName));                        
                         cmd.Parameters.Add(new SqlParameter("@VT_ID", VT_ID));
                         cmd.Parameters.Add(new SqlParameter("@RdCode", RDCode));
                         cmd.Parameters.Add(new SqlParameter("@iCreditPeriod", iCreditPeriod));
                         cmd.Parameters.Add(new SqlParameter("@dCreditStart", dCreditStart));
                         cmd.Parameters.Add(new SqlParameter("@dGatheringDate", dGatheringDate));
                         cmd.Parameters.Add(new SqlParameter("@OOCode", ReceiveDoc.OOCode));
                         // When IsTimeREP is "1", the configured TimeREP date can change the
                         // voucher date. Suppose TimeREP falls in the current month and has
                         // already passed, for example the 15th: the voucher is dated the 1st of
                         // next month. If it is later today, the current time is used. If
                         // TimeREP's month is earlier than the current month, the current
                         // time is used; otherwise TimeREP itself is used.
                         if (IsTimeREP == "1")
                         {
                             // TimeREP is reparsed by Convert.ToDateTime on every comparison. Text
                             // that cannot be parsed throws FormatException and rolls back the
                             // work point.
                             if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                             {
                                 if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                 {
                                     // Subtracting (day − 1) days and adding one month moves to
                                     // the first of the next month. For day 15 that is
                                     // AddDays(-14), which gives the 1st, and then AddMonths(1).
                                     // The time of day from TimeREP is kept, and this branch
                                     // passes a DateTime rather than a string.
                                     cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                    
                                 }
                                 else
                                 {
                                     cmd.Parameters.Add(new SqlParameter("@GETDATE",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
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
                         // The zero-row throw sits inside this try, so the catch wraps it again
                         // with the SQL text. Either way, the error reaches the outer catch and
                         // the work point rolls back.
                         try
                         {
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
                     
                         foreach (var item in ReceiveDoc.details)
                         {
                             // Every row's ten free items go to DBHelper.ISCFREE before anything
                             // is read or written for that row.
                             DBHelper.ISCFREE(item.cFree1, item.cFree2, item.cFree3, item.cFree4, item.cFree5, item.cFree6, item.cFree7, item.cFree8, item.cFree9, item.cFree10, cmd);
                        
                             // OODetailID is matched against MOMaterialsID, and only the first
                             // returned row is used for the order code, row number and material
                             // code.
                             sql = @"SELECT b.cCode,a.iVouchRowNo,c.cInvCode  FROM dbo.OM_MODetails a INNER JOIN
                                dbo.OM_MOMain b ON b.MoId = a.MoId
INNER JOIN dbo.OM_MOMaterials c ON c.MODetailsID = a.MODetailsID
WHERE c.MOMaterialsID = @MOMaterialsID";
                             cmd.Parameters.Clear();
                             cmd.Parameters.Add(new SqlParameter("@MOMaterialsID", item.OODetailID));
                             DataTable dt1 = DBHelper.SQlReturnData(sql, cmd);
                             // With no matching row, the three values carry over from the previous
                             // detail, or stay empty on the first. The material check below then
                             // compares against those values.
                             if (dt1 != null && dt1.Rows.Count > 0)
                             {
                                 POCode = dt1.Rows[0]["cCode"].ToString();//委外单号
                                 UpdateField = dt1.Rows[0]["iVouchRowNo"].ToString();//行号
                                 inventoryCode = dt1.Rows[0]["cInvCode"].ToString();//物料编码
                             }

                             // A batch-managed material needs a non-empty BatchCode, and a
                             // material without batch management needs an empty one; either
                             // mismatch aborts the work point.
                             if (DBHelper.bInvBatch(item.InvCode, cmd))
                             {
                                 if (item.BatchCode == "")
                                 {
                                     log.Error("该物料：" + item.InvCode + "已启用批次，请重新填写！");
                                     throw new Exception("该物料：" + item.InvCode + "已启用批次，请重新填写！");
                                 }
                             }
                             else
                             {
                                 if (item.BatchCode != "")
                                 {
                                     log.Error("该物料：" + item.InvCode + "未启用批次，请重新填写！");
                                     throw new Exception("该物料：" + item.InvCode + "未启用批次，请重新填写！");
                                 }
                             }
                             // The received InvCode must equal the material code on the referenced
                             // OM_MOMaterials row.
                             if (inventoryCode != item.InvCode)
                             {
                                 throw new Exception("该物料：" + item.InvCode + "与源头委外订：" + POCode + "行" + UpdateField + "内联副编码不一致！");

                             }
                             // Most values are copied from the order detail and main rows found
                             // through OODetailID, and no match inserts zero rows. iProcessFee is
                             // the unit price times the quantity (2.5 × 4 = 10), iProcessCost is
                             // the unit price itself, and cPOID takes the order's cCode.
                             sql = @"INSERT INTO dbo.rdrecords01
          ( AutoID ,ID ,cInvCode ,iQuantity ,iUnitCost ,iPrice ,iAPrice ,iNum,  
            iFlag ,iSQuantity ,iSNum ,iMoney ,iOMoMID,
            cDefine22 ,cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,
            cItem_class ,cItemCode ,iOMoDID ,fACost ,cName  ,iNQuantity , 
            chVencode ,iArrsId ,iOriTaxCost ,iOriCost ,iOriMoney ,iOriTaxPrice ,
            ioriSum ,iTaxRate ,iTaxPrice ,iSum ,bTaxCost ,cPOID ,iMatSettleState ,
            iBillSettleCount ,bLPUseFree ,iOriTrackID ,bCosting ,cbarvcode ,bRelated,
            iExpiratDateCalcu ,iordertype ,isotype ,irowno ,bgift,cBatch,iProcessFee, iProcessCost,
            cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10 )
  SELECT @AutoID,@ID1,@cInvCode,@iQuantity,0,0,0,@iNum,		       		
  		0,0,0,0,c.MOMaterialsID,
  		a.cDefine22,a.cDefine23,a.cDefine24,a.cDefine25,a.cDefine26,a.cDefine27,
  		a.cItem_class,@cItemCode,a.MODetailsID,0,a.cItemName,a.iQuantity,
  		@VenCode,'',0,0,0,0,
  		0,d.nflat,0,0,1,d.ccode,0,
  		0,0,0,1,'',1,
  		0,0,0,@irowno,0,@cBatch,a.iNatUnitPrice * @iQuantity,a.iNatUnitPrice ,
        @cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
  FROM dbo.OM_MODetails a
  INNER JOIN dbo.OM_MOMain d ON a.MOID=d.MOID
INNER JOIN dbo.OM_MOMaterials c ON c.MODetailsID = a.MODetailsID
   where c.MOMaterialsID=@OODetailID
";

                             cmd.Parameters.Clear();
                             // With iChildId 500 and three details, the rows get AutoIDs 500, 499
                             // and 498, all under the same header ID FatherID.
                             cmd.Parameters.Add(new SqlParameter("@AutoID", ChildID));
                             cmd.Parameters.Add(new SqlParameter("@ID1", FatherID));
                             cmd.Parameters.Add(new SqlParameter("@cInvCode", item.InvCode));
                             cmd.Parameters.Add(new SqlParameter("@iQuantity", item.Quantity));
                             cmd.Parameters.Add(new SqlParameter("@OODetailID", item.OODetailID));
                             
                             // An Amount of zero is stored as NULL. Any other value is sent as
                             // text with two decimals, so 3.456 becomes "3.46".
                             if (item.Amount == 0)
                             {
                                 cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                             }
                             else
                             {
                                 cmd.Parameters.Add(new SqlParameter("@iNum", item.Amount.ToString("0.00")));

                             }
                             cmd.Parameters.Add(new SqlParameter("@irowno", item.Sequence));
                             cmd.Parameters.Add(new SqlParameter("@cBatch", item.BatchCode));
                             cmd.Parameters.Add(new SqlParameter("@cItemCode", item.ProjectCode));
                             cmd.Parameters.Add(new SqlParameter("@VenCode", ReceiveDoc.VenCode));
                             // An empty free item is stored as NULL rather than an empty string,
                             // and the same pattern repeats for all ten.
                             if (item.cFree1 == "")
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                             }
                             else
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree1", item.cFree1));
                             }
                             if (item.cFree2 == "")
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                             }
                             else
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree2", item.cFree2));
                             }
                             if (item.cFree3 == "")
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                             }
                             else
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree3", item.cFree3));
                             }
                             if (item.cFree4 == "")
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                             }
                             else
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree4", item.cFree4));
                             }
                             if (item.cFree5 == "")
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                             }
                             else
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree5", item.cFree5));
                             }
                             if (item.cFree6 == "")
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                             }
                             else
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree6", item.cFree6));
                             }
                             if (item.cFree7 == "")
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                             }
                             else
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree7", item.cFree7));
                             }
                             if (item.cFree8 == "")
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                             }
                             else
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree8", item.cFree8));
                             }
                             if (item.cFree9 == "")
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                             }
                             else
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree9", item.cFree9));
                             }
                             if (item.cFree10 == "")
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                             }
                             else
                             {
                                 cmd.Parameters.Add(new SqlParameter("@cFree10", item.cFree10));
                             }
                            
                             cmd.CommandText = sql;
                             try
                             {
                                 // A zero-row result means the OODetailID found no order row; like
                                 // any error here, it is rewrapped with the SQL text and rolls
                                 // back the work point.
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

                             // Adds onto the running totals, and ISNULL treats a missing total as
                             // 0: an existing 10 plus a received 4 gives 14.
                             sql = @"UPDATE a SET iSendQTY=ISNULL(iSendQTY,0)+@iSendQTY ,iSendNum= ISNULL(iSendNum,0)+ @iSendNum
                                FROM  dbo.OM_MOMaterials a 
                                WHERE a.MOMaterialsID=@MOMaterialsID ";
                             cmd.Parameters.Clear();
                             cmd.Parameters.Add(new SqlParameter("@iSendQTY", item.Quantity));
                             cmd.Parameters.Add(new SqlParameter("@iSendNum", item.Amount));
                             cmd.Parameters.Add(new SqlParameter("@MOMaterialsID", item.OODetailID));
                             // DBHelper.CmdExecuteNonQuery is given a message saying the received
                             // quantity exceeded the order row.
                             DBHelper.CmdExecuteNonQuery(sql, cmd, "联副入库数量已超过订单行数量！！");

                             // The parameters from the previous update are not cleared, but this
                             // statement references only @cbCloser and @MODetailsID. @MODetailsID
                             // actually holds a MOMaterialsID, and the subquery maps it to its
                             // detail row.
                             if(ReceiveDoc.IsFillClose){
                                // The row closes only when iReceivedQTY plus freceivedqty equals
                                // iQuantity. Zero affected rows is not checked, so an unmet
                                // condition leaves the row open without error.
                                sql = @"update OM_MODetails set cbCloser=@cbCloser,dbCloseTime =GETDATE(),dbCloseDate=CONVERT(NVARCHAR(15),GETDATE(),23) where   
                                MODetailsID =(SELECT m.MODetailsID FROM dbo.OM_MOMaterials m WHERE m.MOMaterialsID=@MODetailsID) and isnull(iReceivedQTY,0)+isnull(freceivedqty,0)=iQuantity
";
                                 cmd.Parameters.Add(new SqlParameter("@cbCloser", HandlerUser.UserName));
                                 cmd.Parameters.Add(new SqlParameter("@MODetailsID", item.OODetailID));
                                 cmd.CommandText = sql;                               
                                cmd.ExecuteNonQuery();
                            }
                             if (ReceiveDoc.UpdateStock)
                             {
                                 vouchKey.cBustypeUN = "委外加工";
                                 vouchKey.cVouchTypeUN = "01";
                                 vouchKey.TableName = "IA_ST_UnAccountVouch01";
                                 // The amount is passed only when iscurrinum is "1"; otherwise it
                                 // is 0. FatherID and ChildID are passed before the decrement, so
                                 // they identify the row just inserted.
                                 DBHelper.UpdateCurrentStockCCGC(cmd, item.InvCode, ReceiveDoc.WHCode, item.BatchCode, item.Quantity, iscurrinum == "1" ? item.Amount : (decimal)0, item.cFree1, item.cFree2, item.cFree3, item.cFree4, item.cFree5, item.cFree6, item.cFree7, item.cFree8, item.cFree9, item.cFree10, "", vouchKey, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, FatherID, ChildID);
                             }
                             // Reassigned rather than appended, so after the loop it holds only
                             // this document's header ID, quoted and followed by a comma.
                             POIDs = "'" + FatherID + "',";
                             ChildID = ChildID - 1;
                         }
                         // Returns two result sets, the header and its detail rows. Both expose an
                         // IDs column, whose name is passed to JSON.DataSetToJson together with
                         // "details".
                         sql = @"  select DISTINCT a.ID as ID,a.ID as IDs,a.cCode  as ORCVTCode ,a.cVenCode,d.cVenName,a.cOrderCode as OOCode, 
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
                          where  A.ID in ({0}) ";
                         // Removes the trailing comma: "'1001'," becomes "'1001'", which fills
                         // both IN lists.
                         sql = string.Format(sql, POIDs.TrimEnd(new char[] { ',' }));

                         if (ds != null)
                         {
                             // Merging keeps the rows of earlier documents and earlier work points
                             // in the same DataSet, so the JSON covers all of them.
                             ds.Merge(DBHelper.SQlReturnDataSet(sql, cmd));
                         }
                         else
                         {
                             ds = DBHelper.SQlReturnDataSet(sql, cmd);
                         }
                         result = JSON.DataSetToJson(ds, "details", "IDs");
                        
                         // Clears parameters so the next document's queries start with none
                         // attached.
                         cmd.CommandType = CommandType.Text;
                         cmd.Parameters.Clear();


                    }
                // Commits only after every document of this work point has succeeded, so each work
                // point's documents are saved together or not at all.
                tran.Commit();

            }
            catch (Exception ex)
            {
                // Rolls back the current work point and rethrows a new exception that carries only
                // the message, not the original inner exception or stack.
                if (cmd.Transaction != null)
                {
                    cmd.Transaction.Rollback();
                }                
                log.Error(ex.Message);
                throw new Exception(ex.Message);
            }
            finally
            {
                // Runs on success and on failure, so each work point's connection is closed and
                // disposed before the next one opens.
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
                conn.Dispose();
            }
            }
            // Each work point has at least one document, so on success this is the JSON of every
            // document processed.
            return result;
        }
        #endregion

        #region 委外加工入库单审核
        /// <summary>
        /// For each document, sets cHandler to the resolved user name and stamps verification times
        /// on the RdRecord01 row with the same ID, in one transaction per work point. It always
        /// returns an empty string.
        /// </summary>
        public string Approve(List<LANTAVIAOutsourcingReceiveDoc> infos)
        {
            List<LANTAVIASalesShipmentDoc> donotAudit = new List<LANTAVIASalesShipmentDoc>();

            string result = "";
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string errMsg = string.Empty;

            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            string cWorkPoint = string.Empty;

            // Same grouping as creation: one connection and transaction per distinct WorkPoint,
            // and a failure rolls back only that group.
            foreach (var WorkPoints in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoints));
                    conn.Open();
                    SqlTransaction tran = conn.BeginTransaction();

                    cmd = new SqlCommand();
                    cmd.Transaction = tran;
                    cmd.Connection = conn;
                    foreach (var item in infos)
                    {
                        if (WorkPoints != item.WorkPoint)
                        {
                            continue;
                        }
                        LANTAVIAUserInfo HandlerUser = new LANTAVIAUserInfo();
                        HandlerUser = DBHelper.GetPersonInfo(item.User, cmd);
                        // MTime is checked after the user lookup and must not be earlier than the
                        // year-2000 threshold. It is only validated and never written, because the
                        // stored times come from GETDATE().
                        if (item.MTime < new DateTime(2000, 1, 1)) { throw new Exception("请输入正确的操作时间：" + item.MTime); }
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new SqlParameter("@cHandler", HandlerUser.UserName));
                        cmd.Parameters.Add(new SqlParameter("@ID", item.ID));
                        // dnverifytime stores the server date as yyyymmdd text (CONVERT style
                        // 112), and dVeriDate stores the full server time. A failure message is
                        // passed to DBHelper.CmdExecuteNonQuery.
                        DBHelper.CmdExecuteNonQuery(@"UPDATE  RdRecord01 SET cHandler =@cHandler ,
                            dnverifytime=CONVERT(VARCHAR(50),GETDATE(),112),dVeriDate=GETDATE() WHERE ID=@ID", cmd, "审核委外采购入库单失败！");

                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();

                    }
                    // Commits after every document of this work point has been updated.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back the current work point and rethrows with the message only; work
                    // points committed earlier stay committed.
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

            // result is never assigned, so a successful call returns an empty string.
            return result;
        }
        #endregion
    }
}
