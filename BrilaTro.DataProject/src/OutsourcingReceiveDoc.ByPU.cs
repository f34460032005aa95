/*
 * Turns a batch of outsourced arrival-receipt bills into outsourced purchase receipt documents in
 * the ERP database, using one connection and one transaction per distinct WorkPoint. Each document
 * is an RdRecord01 header with rdrecords01 rows. For each bill it checks each line's receivable
 * quantity, reads the vendor's payment agreement, checks the warehouse type for managed and
 * fixed-asset purchases, then inserts the header copied from the arrival note. Each detail row is
 * inserted, written back to the outsourcing order and arrival lines, adjusted for
 * auxiliary-quantity remainders and deducted from pending-inbound stock, optionally followed by a
 * general stock update. Any exception rolls back the current WorkPoint and is rethrown with only
 * its message, while WorkPoints already committed stay committed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

using BrilaTro.Common;


using BrilaTro.Entity;

using log4net;
namespace BrilaTro.DataProject
{
	public partial class OutsourcingReceiveDoc
	{
		#region 委外到货单生成

		/// <summary>
		/// ISC：生成委外采购入库
		/// </summary>
		/// <param name="Bills"></param>
		/// <returns></returns>
		public string CreateOutsourcingReceiveDocByPU(List<LANTAVIAOutsourcingReceiveDoc> Bills)
		{
			// SvenCode is filled only for managed purchases; Scount and Rcount count warehouse
			// matches; RvenCode is the value returned at the end.
			string SvenCode = string.Empty, RvenCode = "";
			int Scount = 0, Rcount = 0, amout = 0;
			// vouchkey is shared by all bills and rows; its three fields are assigned again before
			// every stock update call.
			VouchKey vouchkey = new VouchKey();

			// An empty list is rejected before anything is logged or any connection is opened.
			if (Bills.Count <= 0)
				throw (new Exception("传送数据为空！"));
			LogInfo(Bills);

			// Each distinct WorkPoint gets its own connection and transaction, and the inner loop
			// skips bills of other WorkPoints, so each bill is processed once.
			foreach (string WorkPoint in Bills.Select(t => t.WorkPoint).Distinct().ToList())
			{
				// Both objects exist before the try so that the finally block can test conn.State
				// and the catch block can test cmd.Transaction even if opening the real connection
				// fails.
				SqlConnection conn = new SqlConnection();
				SqlCommand cmd = new SqlCommand();
				try
				{
					conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, WorkPoint));
					conn.Open();
					// Every statement for this WorkPoint, including those DBHelper runs through
					// cmd, belongs to this one transaction, so a failure in any bill undoes every
					// bill of the same WorkPoint.
					SqlTransaction tx = conn.BeginTransaction();
					cmd = new SqlCommand();
					cmd.Transaction = tx;
					cmd.Connection = conn;

					foreach (LANTAVIAOutsourcingReceiveDoc receiptCommon in Bills)
					{
						SvenCode = "";
						// amout is the number of detail rows and is passed to GetAllCode so that
						// there is one child ID per row.
						amout = receiptCommon.details.Count();
						// Only bills of the current WorkPoint are handled; the account database
						// name is the second '_'-separated segment of WorkPoint, so a WorkPoint
						// without '_' throws and rolls back.
						if (WorkPoint == receiptCommon.WorkPoint)
						{
							//公司账套确定
							string ERPDB = receiptCommon.WorkPoint.Split('_')[1];//账套信息
							#region 获取本次生成需要的流水号CRNALL
							// CRNALL needs at least three '~'-separated parts: the first feeds
							// GetRDCode, the second GetCardNumber and the third names the
							// procedure given to GetAllCode; fewer parts throw
							// IndexOutOfRangeException.
							string[] cota = CRNALL.Split('~');

							string GetRDID = cota[0];
							string GenerateRN = cota[1];
							string SpName = cota[2];

							//单据信息
							string StrMethod = DBHelper.GetCardNumber(GenerateRN, cmd);//采购入库表头内表ID

							Dictionary<string, int> codeIDs = DBHelper.GetAllCode(ERPDB ?? "", SpName, amout.ToString() ?? "", receiptCommon.WorkPoint, cmd);

							// iFatherId becomes the header ID and iChildId the AutoID of the first
							// detail row, with later rows taking descending IDs. Example: 3 rows
							// with iChildId 500 get AutoIDs 500, 499 and 498.
							int RdsFatherID = Convert.ToInt32(codeIDs["iFatherId"]);
							int RdsChildID = Convert.ToInt32(codeIDs["iChildId"]);

							// strDate only feeds document-code generation; the header's dates come
							// from @GETDATE instead.
							DateTime strDate = System.DateTime.Now;

							//委外采购入库单 PU-01ID
							string RDCode = DBHelper.GetRDCode(GetRDID, cmd);

							// strCode becomes the header's cCode and RDCode its cRdCode.
							string strCode = DBHelper.GetAllRDCode(StrMethod, strDate.ToString() ?? "", "admin", RDCode, receiptCommon.WorkPoint, cmd);

							//委外采购入库单单据模板号VT_ID			新增采购入库表头bustype=委外		
							string strVTID = DBHelper.GetDefaultTemplate(StrMethod, cmd);

							string st = "";

							LANTAVIAUserInfo ICUserInfo = new LANTAVIAUserInfo();
							// The looked-up user name is written as both cHandler and cMaker.
							ICUserInfo = DBHelper.GetPersonInfo(receiptCommon.User, cmd);
							#endregion
							//校验可入库数量
							foreach (LANTAVIAOutsourcingReceiveDocs barre1 in receiptCommon.details)
							{
								// The receivable limit is the negated arrival-line quantity, with
								// a null quantity treated as 0; a missing arrival line throws.
								st = "SELECT isnull(-iQuantity,0) FROM dbo.PU_ArrivalVouchs WHERE Autoid='" + SqlLiteral(barre1.ODNDetailID) + "'";
								DataTable data = DBHelper.SQlReturnData(st, cmd);
								if (data != null && data.Rows.Count > 0)
								{
									decimal qqq = Convert.ToDecimal(data.Rows[0][0]);
									st = @"SELECT ISNULL(SUM(-iQuantity),0) FROM dbo.RdRecords01 WHERE iArrsId='" + SqlLiteral(barre1.ODNDetailID) + @"'";
									DataTable data2 = DBHelper.SQlReturnData(st, cmd);
									// Quantity already received is the negated sum over existing
									// receipt rows for the line. Example: iQuantity -10 gives a
									// limit of 10; existing rows summing to -6 give 6; a new
									// Quantity of 5 makes 11 > 10 and throws, while 4 passes.
									if ((Convert.ToDecimal(data2.Rows[0][0]) + barre1.Quantity) > qqq)
									{
										throw (new Exception("入库数量大于当前到货单行可入库数量！"));
									}
								}
								else
								{
									throw (new Exception("U8不存在该到货单行！"));
								}
							}
							//获得付款计划
							string fkmc = string.Empty;
							string datestart = string.Empty;
							string Coming = string.Empty;

							// lz is the credit start: the last day of the current month when iLZFS
							// is 1, otherwise the arrival date plus iPLNum days; dz adds dblZQNum
							// more days. Example: arrival on day 3, iPLNum 5, iLZFS 0 gives lz on
							// day 8, and dblZQNum 30 puts dz 30 days after that.
							st = "select  a.cCode,a.iLZYJ,a.iLZFS,iPLNum,dblZQNum,c.dDate,"
							+ "(case when ilzfs=1 then dateadd(day,-day(getdate()),dateadd(month,1,getdate())) else DATEADD(day,isnull(iPLNum,0),c.dDate) end)"
							+ " lz,DATEADD(day,isnull(dblZQNum,0),DATEADD(day,isnull(iPLNum,0),c.dDate)) dz "
							+ " from "
							+ " (select b.cVenPUOMProtocol,a.cvencode,a.dDate,a.cCode from PU_ArrivalVouch a"
							+ " left join Vendor b on a.cvencode=b.cvencode"
							+ " where  a.cCode='" + SqlLiteral(receiptCommon.ODNCode) + @"'
							) c 
							left join AA_Agreement a on a.cCode=c.cVenPUOMProtocol

							";
							DataTable dt = DBHelper.SQlReturnData(st, cmd);
							if (dt != null && dt.Rows.Count > 0)
							{
								foreach (DataRow da in dt.Rows)
								{
									// Only rows with iLZYJ "10" and iLZFS 0 or 1 count. With
									// several matches the last one wins, and with none the three
									// values stay empty strings and are still sent as header
									// parameters.
									if (da["iLZYJ"].ToString() == "10" && (da["iLZFS"].ToString() == "0" || da["iLZFS"].ToString() == "1"))
									{
										fkmc = da["dblZQNum"].ToString();
										datestart = da["lz"].ToString();
										Coming = da["dz"].ToString();
									}
								}
							}

							//代管
							if (receiptCommon.Enable == true)
							{
								//代管采购物资
								st = @"SELECT a.POID,a.cVenCode  FROM PO_Pomain a
                                LEFT JOIN PU_ArrivalVouch b ON a.cPOID=b.cpocode WHERE a.cBusType='代管采购' and  b.cCode  ='" + SqlLiteral(receiptCommon.ODNCode) + "' ";
								DataTable dte = DBHelper.SQlReturnData(st, cmd);
								// A managed purchase ('代管采购' on the linked purchase order) takes
								// its vendor code from the first matching order. WHCode must then
								// be a warehouse with bProxyWh = 1, otherwise the bill fails.
								if (dte != null && dte.Rows.Count > 0)
								{
									// SvenCode is reset for each bill and passed to the stock
									// update.
									SvenCode = dte.Rows[0][1].ToString();
									Scount = 0;
									st = @"SELECT cWhCode  FROM Warehouse WHERE bProxyWh ='1'   ";
									dte = DBHelper.SQlReturnData(st, cmd);
									if (dte != null && dte.Rows.Count > 0)
									{
										foreach (DataRow dr in dte.Rows)
										{
											if (receiptCommon.WHCode == dr["cWhCode"].ToString())
											{
												Scount = Scount + 1;
											}
										}
									}

									if (Scount == 0)
									{
										throw (new Exception("该仓库：" + receiptCommon.WHCode + "不是代管仓，请重新输入！"));
									}
								}
								//资产采购物资
								st = @"SELECT POID  FROM PO_Pomain a
                                LEFT JOIN PU_ArrivalVouch b ON a.cPOID=b.cpocode WHERE a.cBusType='固定资产' and  b.cCode  ='" + SqlLiteral(receiptCommon.ODNCode) + "' ";
								DataTable dt1 = DBHelper.SQlReturnData(st, cmd);
								// Fixed-asset orders ('固定资产') likewise require WHCode to be a
								// warehouse with bWhAsset = 1; both checks can apply to the same
								// bill.
								if (dt1 != null && dt1.Rows.Count > 0)
								{

									Rcount = 0;
									st = @"SELECT cWhCode  FROM Warehouse WHERE bWhAsset ='1'   ";
									dt1 = DBHelper.SQlReturnData(st, cmd);
									if (dt1 != null && dt1.Rows.Count > 0)
									{
										foreach (DataRow dr in dt1.Rows)
										{
											if (receiptCommon.WHCode == dr["cWhCode"].ToString())
											{
												Rcount = Rcount + 1;
											}
										}
									}

									if (Rcount == 0)
									{
										throw (new Exception("该仓库：" + receiptCommon.WHCode + "不是资产仓，请重新输入！"));
									}
								}
							}

							// The header is built by INSERT...SELECT from the arrival note
							// matching ODNCode, with the outsourcing order joined on its code.
							// Fixed values mark it as an inbound '01' outsourced-processing
							// document sourced from an arrival note. dDate and dVeriDate keep only
							// the yyyy-mm-dd part of @GETDATE (style 23).
							st = @"INSERT INTO dbo.RdRecord01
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
                 FROM dbo.PU_ArrivalVouch a LEFT JOIN dbo.OM_MOMain b ON a.cpocode=b.cCode WHERE a.cCode =@ODNCode";
							// cmd is reused for every statement, so names left from an earlier
							// bill or row would collide with these parameters.
							cmd.Parameters.Clear();

							cmd.Parameters.Add(new SqlParameter("@ID", RdsFatherID));
							cmd.Parameters.Add(new SqlParameter("@cWhCode", receiptCommon.WHCode));
							cmd.Parameters.Add(new SqlParameter("@cCode", strCode));
							cmd.Parameters.Add(new SqlParameter("@cHandler", ICUserInfo.UserName));
							cmd.Parameters.Add(new SqlParameter("@cMaker", ICUserInfo.UserName));
							cmd.Parameters.Add(new SqlParameter("@VT_ID", strVTID));
							cmd.Parameters.Add(new SqlParameter("@cRdCode", RDCode));

							cmd.Parameters.Add(new SqlParameter("@iCreditPeriod", fkmc));
							cmd.Parameters.Add(new SqlParameter("@dCreditStart", datestart));
							cmd.Parameters.Add(new SqlParameter("@dGatheringDate", Coming));
							cmd.Parameters.Add(new SqlParameter("@ODNCode", (object)receiptCommon.ODNCode ?? DBNull.Value));
							//2023-06-05判断
							if (IsTimeREP == "1")
							{
								// Within the current month, a past TimeREP moves to day 1 of the
								// following month and keeps its time of day (day 17 becomes day 1
								// of next month); a later TimeREP in this month uses now.
								if (Convert.ToDateTime(TimeREP).Year == System.DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == System.DateTime.Now.Month)
								{
									//判断日期是否早于当前时间
									if(Convert.ToDateTime(TimeREP) < System.DateTime.Now)
                                    {
										cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1-Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
									}
                                    else
                                    {
										cmd.Parameters.Add(new SqlParameter("@GETDATE", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
									}
								}
								else if (Convert.ToDateTime(TimeREP) < System.DateTime.Now)
								{
									cmd.Parameters.Add(new SqlParameter("@GETDATE", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
								}
								else
								{
									cmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
								}
							}
							else
							{
								cmd.Parameters.Add(new SqlParameter("@GETDATE", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
							}

							#region 表体处理
							cmd.CommandText = st;
							try
							{
								// Zero affected rows means no arrival note matched ODNCode. That
								// case and any SQL error are logged with the statement text and
								// rethrown, which rolls back the WorkPoint.
								if (cmd.ExecuteNonQuery() <= 0)
								{
									log.Error("委外采购入库单表头失败，受影响行数<=0；");
									throw (new Exception("委外采购入库单表头失败，受影响行数<=0；"));
								}
							}
							catch (Exception exc)
							{
								log.Error("委外采购入库单表头失败！SQL：\r\n" + st, exc);
								throw (new Exception("委外采购入库单表头失败！SQL：\r\n" + st, exc));
							}
							int count = 0;
							foreach (LANTAVIAOutsourcingReceiveDocs barre2 in receiptCommon.details)
							{
								// ISCFREE receives the row's ten free items before insertion, on
								// the same command and transaction.
								DBHelper.ISCFREE(barre2.cFree1, barre2.cFree2, barre2.cFree3, barre2.cFree4, barre2.cFree5, barre2.cFree6, barre2.cFree7, barre2.cFree8, barre2.cFree9, barre2.cFree10, cmd);


								// A batch-managed item needs a non-empty BatchCode and a non-batch
								// item must have an empty one; either violation aborts the
								// WorkPoint.
								if (DBHelper.bInvBatch(barre2.InvCode, cmd))
								{
									if (barre2.BatchCode == "")
									{
										log.Error("该物料：" + barre2.InvCode + "已启用批次，请重新填写！");
										throw (new Exception("该物料：" + barre2.InvCode + "已启用批次，请重新填写！"));
									}
								}
								else
								{
									if (barre2.BatchCode != "")
									{
										log.Error("该物料：" + barre2.InvCode + "未启用批次，请重新填写！");
										throw (new Exception("该物料：" + barre2.InvCode + "未启用批次，请重新填写！"));
									}
								}

								// Each row is copied from its arrival line, with order detail,
								// order header and arrival header joined; iProcessFee is the
								// line's iCost times @iQuantity. A stored procedure then runs for
								// header @ID1 in the same batch. The INNER JOIN on the order
								// header means an arrival line without a matching order inserts
								// nothing and throws below.
								st = @"INSERT INTO dbo.rdrecords01
          ( AutoID ,ID ,cInvCode ,iQuantity ,iUnitCost ,iPrice ,iAPrice ,iNum,
            iFlag ,iSQuantity ,iSNum ,iMoney ,cbMemo,
            cDefine22 ,cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,
            cItem_class ,cItemCode ,iOMoDID ,fACost ,cName  ,iNQuantity ,
            chVencode ,iArrsId ,iOriTaxCost ,iOriCost ,iOriMoney ,iOriTaxPrice ,
            ioriSum ,iTaxRate ,iTaxPrice ,iSum ,bTaxCost ,cPOID ,iMatSettleState ,
            iBillSettleCount ,bLPUseFree ,iOriTrackID ,bCosting ,cbarvcode ,
            dbarvdate ,iExpiratDateCalcu ,iordertype ,isotype ,irowno ,bgift,cBatch,iProcessFee, iProcessCost,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10 )
  SELECT @AutoID,@ID1,@cInvCode,@iQuantity,0,0,0,@iNum,
  		0,0,0,0,a.cbMemo,
  		a.cDefine22,a.cDefine23,a.cDefine24,a.cDefine25,a.cDefine26,a.cDefine27,
  		a.cItem_class,a.cItemCode,a.iPOsID,0,a.cItemName,a.iQuantity,
  		c.cVenCode,a.Autoid,0,0,0,0,
  		0,a.iTaxRate,0,0,1,d.cCode,0,
  		0,0,0,1,c.cCode,
  		c.dDate,0,0,0,@irowno,0,@cBatch,a.iCost*@iQuantity,a.iCost,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
  FROM dbo.PU_ArrivalVouchs a LEFT JOIN dbo.OM_MODetails b ON a.iPOsID=b.MODetailsID
  INNER JOIN dbo.OM_MOMain d ON b.MOID=d.MOID
  INNER JOIN dbo.PU_ArrivalVouch c ON a.ID=c.ID where a.Autoid=@ODNDetailID
                        EXEC LANTAVIAProcedureUpdatePriceOMToRdRecord01 @ID= @ID1
                        
                        ";

								cmd.Parameters.Clear();
								cmd.Parameters.Add(new SqlParameter("@AutoID", RdsChildID));
								cmd.Parameters.Add(new SqlParameter("@ID1", RdsFatherID));
								cmd.Parameters.Add(new SqlParameter("@cInvCode", barre2.InvCode));
								cmd.Parameters.Add(new SqlParameter("@iQuantity", barre2.Quantity));
								cmd.Parameters.Add(new SqlParameter("@ODNDetailID", (object)barre2.ODNDetailID ?? DBNull.Value));

								// A zero Amount stores NULL in iNum; otherwise the amount is sent
								// as text with two decimals, e.g. 3.333 becomes "3.33".
								if (barre2.Amount == 0)
								{
									cmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
								}
								else
								{
									cmd.Parameters.Add(new SqlParameter("@iNum", barre2.Amount.ToString("0.00")));
								}
								cmd.Parameters.Add(new SqlParameter("@irowno", count));
								cmd.Parameters.Add(new SqlParameter("@cBatch", barre2.BatchCode));
								// Empty free items are stored as NULL rather than empty strings.
								if (barre2.cFree1 == "")
								{
									cmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
								}
								else
								{
									cmd.Parameters.Add(new SqlParameter("@cFree1", barre2.cFree1));
								}

								if (barre2.cFree2 == "")
								{
									cmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
								}
								else
								{
									cmd.Parameters.Add(new SqlParameter("@cFree2", barre2.cFree2));
								}

								if (barre2.cFree3 == "")
								{
									cmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
								}
								else
								{
									cmd.Parameters.Add(new SqlParameter("@cFree3", barre2.cFree3));
								}

								if (barre2.cFree4 == "")
								{
									cmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
								}
								else
								{
									cmd.Parameters.Add(new SqlParameter("@cFree4", barre2.cFree4));
								}

								if (barre2.cFree5 == "")
								{
									cmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
								}
								else
								{
									cmd.Parameters.Add(new SqlParameter("@cFree5", barre2.cFree5));
								}

								if (barre2.cFree6 == "")
								{
									cmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
								}
								else
								{
									cmd.Parameters.Add(new SqlParameter("@cFree6", barre2.cFree6));
								}

								if (barre2.cFree7 == "")
								{
									cmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
								}
								else
								{
									cmd.Parameters.Add(new SqlParameter("@cFree7", barre2.cFree7));
								}

								if (barre2.cFree8 == "")
								{
									cmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
								}
								else
								{
									cmd.Parameters.Add(new SqlParameter("@cFree8", barre2.cFree8));
								}

								if (barre2.cFree9 == "")
								{
									cmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
								}
								else
								{
									cmd.Parameters.Add(new SqlParameter("@cFree9", barre2.cFree9));
								}

								if (barre2.cFree10 == "")
								{
									cmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
								}
								else
								{
									cmd.Parameters.Add(new SqlParameter("@cFree10", barre2.cFree10));
								}

								cmd.CommandText = st;
								try
								{
									if (cmd.ExecuteNonQuery() <= 0)
									{
										log.Error("委外采购入库单表头失败，受影响行数<=0；");
										throw (new Exception("委外采购入库单表头失败，受影响行数<=0；"));
									}
								}
								catch (Exception exc)
								{
									log.Error("委外采购入库单表头失败！SQL：\r\n" + st, exc);
									throw (new Exception("委外采购入库单表头失败！SQL：\r\n" + st, exc));
								}
								//回写 委外订单可委外数、采购到货单入库数量
								st = "UPDATE b SET freceivedqty=ISNULL(freceivedqty,0)+" + barre2.Quantity.ToString() + @" 
                                FROM dbo.PU_ArrivalVouchs a LEFT JOIN dbo.OM_MODetails b ON a.iPOsID=b.MODetailsID
                                WHERE a.Autoid='" + SqlLiteral(barre2.ODNDetailID) + "'";
								DBHelper.CmdExecuteNonQuery(st, cmd, "回写OM_MODetails失败！");

								// The arrival line's accumulated inbound quantity and auxiliary
								// number grow by this row's Quantity and Amount.
								st = "UPDATE dbo.PU_ArrivalVouchs SET fValidInQuan=ISNULL(fValidInQuan,0)+" + barre2.Quantity.ToString() + ",fValidInNum=ISNULL(fValidInNum,0)+" + barre2.Amount.ToString() + " WHERE Autoid='" + SqlLiteral(barre2.ODNDetailID) + "'";
								DBHelper.CmdExecuteNonQuery(st, cmd, "回写PU_ArrivalVouchs失败！");
								//检查  采购到货数量 == 采购入库累计入库数量
								st = @"select isnull(fValidInQuan,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from PU_ArrivalVouchs a
                        LEFT JOIN (select sum(iNum) NiNum,iArrsId from rdrecords01 GROUP BY iArrsId) b on a.Autoid=b.iArrsId
                        where  a.AutoID='" + SqlLiteral(barre2.ODNDetailID) + "'";
								DataTable dtable = DBHelper.SQlReturnData(st, cmd);
								if (dtable != null && dtable.Rows.Count > 0)
								{
									foreach (DataRow row in dtable.Rows)
									{
										// 1、 采购到货数量 == 采购入库累计入库数量
										// 2、 采购入库累计入库数量 > 0
										// 3、 本次入库 Nnum <> 0,Nnum<=Snum 
										if (Convert.ToDecimal(row["fOutQuantity"].ToString()) == Convert.ToDecimal(row["iQuantity"].ToString())
											   && Convert.ToDecimal(row["iNum"].ToString()) != 0
											   && Convert.ToDecimal(row["SiNum"].ToString()) != 0)
										{
											st = "Update rdrecords01 set iNum=isnull(iNum,0)+(" + row["SiNum"].ToString() + ") where autoid='" + RdsChildID.ToString() + "' ";
											barre2.Amount = Convert.ToDecimal(barre2.Amount.ToString("0.00")) + Convert.ToDecimal(row["SiNum"].ToString());
											DBHelper.CmdExecuteNonQuery(st, cmd, "辅计量余数处理失败！");
										}
									}
								}


								#region 更新即时库存   IA_ST_UnAccountVouch(待入库数量)
								// Pending-inbound quantity drops by Quantity for this item and
								// warehouse. Batch items filter on their batch, non-batch items on
								// cBatch = '', and a whitespace-only batch on a batch item adds no
								// batch filter.
								st = "UPDATE dbo.CurrentStock SET fInQuantity=ISNULL(fInQuantity,0)-" + barre2.Quantity.ToString() + " WHERE cInvCode='" + SqlLiteral(barre2.InvCode) + "' AND cWhCode ='" + SqlLiteral(receiptCommon.WHCode) + "'";
								//理论上必定批次存货
								if (DBHelper.bInvBatch(barre2.InvCode, cmd))
								{
									if (!string.IsNullOrWhiteSpace(barre2.BatchCode))
										st += " and cBatch='" + SqlLiteral(barre2.BatchCode) + "'";
								}
								else
								{
									st += " and cBatch=''";
								}
								DBHelper.CmdExecuteNonQuery(st, cmd, "更新待入库数量失败！");


								// The general stock update runs only when UpdateStock is true. The
								// auxiliary amount is passed only if iscurrinum is "1", and the
								// header and row IDs link the update to this receipt.
								if (receiptCommon.UpdateStock == true)
								{
									//检查库存量更新
									vouchkey.cBustypeUN = "委外加工";
									vouchkey.cVouchTypeUN = "01";
									vouchkey.TableName = "IA_ST_UnAccountVouch01";

									//调用通用存储过程( CurrentStock for main)
									DBHelper.UpdateCurrentStockCCGC(
											  cmd, //SQL条
											  barre2.InvCode, //存货编码
											  receiptCommon.WHCode, //仓库编码
											  barre2.BatchCode, //批次号
											  barre2.Quantity, //数量
											  (iscurrinum == "1" ? barre2.Amount : 0), //数量
											  barre2.cFree1, //自由项
											  barre2.cFree2,
											  barre2.cFree3,
											  barre2.cFree4,
											  barre2.cFree5,
											  barre2.cFree6,
											  barre2.cFree7,
											  barre2.cFree8,
											  barre2.cFree9,
											  barre2.cFree10,
											  SvenCode,
											  vouchkey,//单据类型
											  "",
											  "",
											  "",
											  "",
											  0,//批次成本;
											  0,
											  0,
											  0,
											  0,
											  0,
											  0,
											  0,
											  0,
											  RdsFatherID,
											  RdsChildID);
								}
								#endregion

								// The next row takes the next lower child ID, continuing the
								// descending numbering started from iChildId.
								RdsChildID--;
							}
							#endregion



							// Resets the command state before the next bill of this WorkPoint.
							cmd.CommandType = CommandType.Text;
							cmd.Parameters.Clear();
						}
					}


					// Commit happens only after every bill of this WorkPoint has succeeded.
					cmd.Transaction.Commit(); 
				}
				catch (Exception ex)
				{ 
					// cmd.Transaction is null when the failure came before BeginTransaction, such
					// as while opening the connection. The rethrown exception keeps only the
					// message, not the inner exception or stack trace.
					if (cmd.Transaction != null)
						cmd.Transaction.Rollback(); 
					log.Error(ex.Message);
					throw (new Exception(ex.Message));

				}
				finally
				{
					// Runs whether the WorkPoint committed or failed, so each WorkPoint's
					// connection is released before the next one opens.
					if (conn.State == ConnectionState.Open)
						conn.Close();
					conn.Dispose();
				}
			}
			return RvenCode;
		}
		#endregion

		/// <summary>
		/// Prepares a value for single-quoted SQL text by doubling quotes. Null becomes an empty
		/// string, so a null detail ID produces the condition Autoid=''.
		/// </summary>
		private static string SqlLiteral(object value)
		{
			return value == null ? string.Empty : value.ToString().Replace("'", "''");
		}

	}
}
