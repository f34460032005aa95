/*
 * Writes red (negative) material issue documents for returned materials into rdrecord11 and
 * rdrecords11, then reads back what was written and returns it as JSON. CreateRd11blnew groups the
 * bills by WorkPoint and opens one connection and one transaction for each work point. Each bill
 * of that work point gets a header row, one line row per detail, a write-back that lowers issued
 * quantities on the work-order allocation or material request, and an optional stock update. All
 * SQL runs through the one SqlCommand myCmd, so each step clears and rebuilds its parameters
 * first, and ExecuteQuantityWriteBack reuses that command inside the same transaction.
 */
using Newtonsoft.Json;

using BrilaTro.Common;
using BrilaTro.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace BrilaTro.DataProject
{
    public partial class MOIssueDocNegatives
    {
        /// <summary>
        /// 材料出库单-生成U8红字单据 ，没有写入U8数据库状态的，在此生成
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string CreateRd11blnew(List<ICSMOIssueDocNegative> Bills)
        {
            // ReturnData starts null; the first bill's read-back fills it, and the result sets of
            // later bills are merged into it.
            DataSet ReturnData = null;
            string sql = string.Empty;
            string strIDs = string.Empty;
            // One VouchKey object is reused for every stock update; its three fields are set to
            // the same values before each call.
            VouchKey checkVouchKey = new VouchKey();
            // iBatch holds the line count of the current bill, and GetAllCode receives it as a
            // string when the header and line IDs are fetched.
            int iBatch = 0;
            // The connection and command are declared outside the work-point loop so that the
            // finally block can close the connection opened for the current work point.
            SqlConnection myCon = new SqlConnection();
            SqlCommand myCmd = new SqlCommand();
            // An empty list is rejected before anything is logged or any connection is opened.
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            LogInfo(Bills);
            // Each distinct WorkPoint gets its own connection and transaction. Bills for the same
            // work point commit or roll back together, and a failure in a later work point leaves
            // earlier committed work points in place. Example: bills for points A, B, A give two
            // passes, and the first pass handles both A bills.
            foreach (string CRWorkpoint in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    #region 初始化变量
                    // DBHelper.ConnectionStringFor picks the connection string by work point, so
                    // each pass can write to a different database.
                    myCon = new SqlConnection(DBHelper.ConnectionStringFor(connString, CRWorkpoint));
                    myCon.Open();
                    // The transaction must be set on myCmd before any command runs, because
                    // SqlClient refuses to execute a command on a connection with a pending local
                    // transaction unless the command's Transaction is assigned.
                    SqlTransaction myTrans = myCon.BeginTransaction();
                    myCmd = new SqlCommand();
                    myCmd.Transaction = myTrans;
                    myCmd.Connection = myCon;
                    #endregion
                    // Every bill is visited in each work-point pass, and the WorkPoint comparison
                    // below skips bills that belong to other work points.
                    foreach (ICSMOIssueDocNegative item in Bills)
                    {
                        // strIDs is reset for each bill, so the read-back at the end of a bill
                        // covers only that bill's header ID.
                        strIDs = "";
                        iBatch = item.details.Count();
                        if (CRWorkpoint == item.WorkPoint)
                        {
                            #region 获取DBName
                            // The 300-second timeout applies to every statement run through myCmd
                            // from here on, including the inserts, write-backs and read-back.
                            myCmd.CommandTimeout = 300;
                            // The inventory-consolidation check runs only when isArrange equals
                            // "是". A false result throws, and the outer catch then rolls back the
                            // whole work point.
                            if (isArrange == "是")
                            {
                                if (!DBHelper.IsInventoryConsolidation(myCmd, item.WorkPoint))
                                {
                                    throw new Exception("U8正在整理现存量，请稍后再试");                                   
                                }
                            }
                            #endregion
                            // The database name is the second '_'-separated part of WorkPoint, so
                            // WorkPoint needs at least one underscore; for "X_DB_Y" the name is
                            // "DB".
                            string ERPDB = item.WorkPoint.Split('_')[1];
                            #region 获取单号和单据种类
                            // CRNALL must have three '~'-separated parts. In order, they are the
                            // card number for the receive/send code lookup, the table passed to
                            // GetCardNumber, and the voucher type ID passed to GetAllCode.
                            string[] rd11 = CRNALL.Split('~');
                            string rd11cardnum = rd11[0];
                            string permissiontable = rd11[1];
                            string rd11VT_ID = rd11[2];
                            string cardnumber = DBHelper.GetCardNumber(permissiontable, myCmd);
                            // GetAllCode returns the header ID (iFatherId) and the starting line
                            // ID (iChildId) for this bill, based on the database name, voucher
                            // type ID and line count. Both keys must be present, or the indexer
                            // throws and the work point rolls back.
                            Dictionary<string, int> CodeLength = DBHelper.GetAllCode(ERPDB ?? "", rd11VT_ID, iBatch.ToString() ?? "", item.WorkPoint, myCmd);
                            int iFatherId = Convert.ToInt32(CodeLength["iFatherId"].ToString());
                            int iChildId = Convert.ToInt32(CodeLength["iChildId"].ToString());
                            DateTime iDateTime = DateTime.Now;
                            string cRdCode = DBHelper.GetRDCode(rd11cardnum, myCmd);
                            // The document number cCode is built from the card number, the current
                            // time as a string, the fixed user "admin", the receive/send code and
                            // the work point.
                            string cCode = DBHelper.GetAllRDCode(cardnumber, iDateTime.ToString() ?? "", "admin", cRdCode, item.WorkPoint, myCmd);
                            string vt_id = DBHelper.GetDefaultTemplate(cardnumber, myCmd);
                            LANTAVIAUserInfo PersonInfo = new LANTAVIAUserInfo();
                            // PersonInfo.UserName is written as both handler and maker of the
                            // header.
                            PersonInfo = DBHelper.GetPersonInfo(item.User, myCmd);
                            #endregion
                            #region 生成出库单表头
                            // Bills whose SourceType is "领料申请单" take their header from the
                            // material request MaterialAppVouch. Every other source type takes it
                            // from the work order.
                            if (item.SourceType != "领料申请单")
                            {
                                // Work-order returns take the header from the order lines of that
                                // department. Only the first matching line is taken, so one
                                // header is inserted for each document.
                                sql = @"INSERT INTO dbo.rdrecord11
                            ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cWhCode ,dDate ,cMemo,
                            cCode ,cRdCode ,cDepCode,cHandler ,bTransFlag ,cMaker ,
                            dVeriDate ,bpufirst ,biafirst ,VT_ID ,bIsSTQc 
                            ,cPsPcode ,cMPoCode ,iproorderid ,bFromPreYear ,
                            bIsLsQuery ,bIsComplement ,iDiscountTaxType ,ireturncount ,iverifystate ,
                            iswfcontrolled ,dnmaketime ,dnverifytime ,bredvouch ,iPrintCount,
                            iMQuantity)

                            SELECT TOP 1 @ID,0,'11','领料','生产订单',@cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),b.MoCode+'-'+a.Define29,
                            @cCode,@cRdCode,a.MDeptCode,@cHandler,0,@cMaker,
                            CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@VT_ID,0,
                            null,b.MoCode,a.MoId,0,
                            0,1,0,0,0,
                            0,@GETDATE,@GETDATE,1,1,
                            a.Qty
                            FROM dbo.mom_orderdetail a
                            left JOIN dbo.mom_order b ON a.MoId=b.MoId 
                            left join mom_morder c on a.modid=c.modid
                            WHERE b.MoCode=@SourceCode and a.MDeptCode=@DepCode";

                                // Parameters are cleared first because myCmd still holds those of
                                // the previous statement.
                                myCmd.Parameters.Clear();
                                myCmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                                myCmd.Parameters.Add(new SqlParameter("@cWhCode", item.WHCode));
                                myCmd.Parameters.Add(new SqlParameter("@cCode", cCode));
                                myCmd.Parameters.Add(new SqlParameter("@cHandler", PersonInfo.UserName));
                                myCmd.Parameters.Add(new SqlParameter("@cMaker", PersonInfo.UserName));
                                myCmd.Parameters.Add(new SqlParameter("@VT_ID", vt_id));
                                myCmd.Parameters.Add(new SqlParameter("@cRdCode", cRdCode));
                                // A null SourceCode or DepCode is sent as an empty string, so
                                // these parameters never carry null.
                                myCmd.Parameters.Add(new SqlParameter("@SourceCode", item.SourceCode ?? ""));
                                myCmd.Parameters.Add(new SqlParameter("@DepCode", item.DepCode ?? ""));
                                // @GETDATE fills dDate, dVeriDate, dnmaketime and dnverifytime.
                                // With IsTimeREP "1" and TimeREP in the current month, a TimeREP
                                // already past gives the first day of the next month and a future
                                // one gives now. With TimeREP in another month, a past TimeREP
                                // gives now and a future one is used unchanged. Without IsTimeREP,
                                // the value is always now.
                                if (IsTimeREP == "1")
                                {
                                    if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                    {
                                        if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                        {
                                            // AddDays(1 - Day) moves TimeREP back to day 1 of its
                                            // month, keeping its time of day, and AddMonths(1)
                                            // moves it on one month, so a TimeREP on day 15 gives
                                            // day 1 of the following month. This branch passes a
                                            // DateTime; the others pass a formatted string.
                                            myCmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                        }
                                        else
                                        {
                                            myCmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                        }
                                    }

                                    else
                                    {
                                        if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                        {
                                            myCmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                        }
                                        else
                                        {
                                            // A TimeREP in a future month is written as given,
                                            // formatted as yyyy-MM-dd HH:mm:ss.
                                            myCmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                        }
                                    }
                                }
                                else
                                {
                                    myCmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                                myCmd.CommandText = sql;
                            }
                            else
                            {
                                // The header is copied from the MaterialAppVouch row whose cCode
                                // equals @SourceCode. The CASE maps the request's receive/send
                                // code through Rd_Style: a code named '发出' becomes the code named
                                // '退回', one named '研发领用' becomes the code named '研发退料' with
                                // bRdFlag 0, and any other code is kept.
                                sql = @"INSERT INTO dbo.rdrecord11
                                    ( ID ,bRdFlag ,cVouchType ,cBusType ,cSource ,cBusCode ,cWhCode ,
                                      dDate ,cCode ,cRdCode ,cDepCode ,cPersonCode ,cHandler ,cMemo ,
                                      bTransFlag ,cMaker ,cDefine1 ,cDefine2 ,cDefine3 ,cDefine4 ,
                                      cDefine5 ,cDefine6 ,cDefine7 ,cDefine8 ,cDefine9 ,cDefine10 ,
                                      dVeriDate ,bpufirst ,biafirst ,VT_ID ,bIsSTQc ,cDefine11 ,
                                      cDefine12 ,cDefine13 ,cDefine14 ,cDefine15 ,cDefine16 ,
                                      bOMFirst ,bFromPreYear ,bIsComplement ,iDiscountTaxType ,
                                      ireturncount ,iverifystate ,iswfcontrolled ,cModifyPerson ,
                                      dnmaketime ,dnverifytime ,bredvouch ,bmotran ,bHYVouch ,iPrintCount,iMQuantity
                                    )
                            SELECT distinct @ID,0,'11','领料','领料申请单',a.cCode,@cWhCode,
                            		CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,(CASE WHEN (select cRdName from Rd_Style where  CRDCODE=A.CRDCODE)='发出' THEN (select CRDCODE from Rd_Style where  cRdName='退回')
                                    WHEN (select cRdName from Rd_Style where  CRDCODE=A.CRDCODE)='研发领用' THEN (select CRDCODE from Rd_Style where  cRdName='研发退料' and bRdFlag=0)
                                    ELSE A.CRDCODE END),a.cDepCode,a.cPersonCode,@cHandler,a.cMemo,
                            		0,@cMaker,a.cDefine1,cdefine2,a.cDefine3,a.cDefine4,
                            		a.cDefine5,a.cDefine6,a.cDefine7,a.cDefine8,a.cDefine9,a.cDefine10,
                            		CONVERT(NVARCHAR(10),@GETDATE,23),0,0,@VT_ID,0,a.cDefine11,
                            		a.cDefine12,a.cDefine13,a.cDefine14,a.cDefine15,a.cDefine16,
                            		0,0,0,0,
                            		0,0,0,'',
                            		@GETDATE,@GETDATE,1,0,0,0,a.iMQuantity
                            FROM dbo.MaterialAppVouch a WHERE a.cCode=@SourceCode";

                                myCmd.Parameters.Clear();
                                myCmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                                myCmd.Parameters.Add(new SqlParameter("@cWhCode", item.WHCode));
                                myCmd.Parameters.Add(new SqlParameter("@cCode", cCode));
                                myCmd.Parameters.Add(new SqlParameter("@cHandler", PersonInfo.UserName));
                                myCmd.Parameters.Add(new SqlParameter("@cMaker", PersonInfo.UserName));
                                myCmd.Parameters.Add(new SqlParameter("@VT_ID", vt_id));
                                myCmd.Parameters.Add(new SqlParameter("@SourceCode", item.SourceCode ?? ""));
                                // The date rules match the work-order branch above. @cRdCode and
                                // @DepCode are not bound here because this SQL takes them from the
                                // request row.
                                if (IsTimeREP == "1")
                                {
                                    if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)
                                    {
                                        if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                        {
                                            myCmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                        }
                                        else
                                        {
                                            myCmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                        }
                                    }

                                    else
                                    {
                                        if (Convert.ToDateTime(TimeREP) < DateTime.Now)
                                        {
                                            myCmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                        }
                                        else
                                        {
                                            myCmd.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss")));
                                        }
                                    }
                                }
                                else
                                {
                                    myCmd.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                }
                                myCmd.CommandText = sql;
                            }
                            try
                            {
                                // Zero affected rows means the SELECT found no source row, for
                                // example no work-order line for that department or no request
                                // with that code. It is turned into an exception so the work point
                                // rolls back.
                                if (myCmd.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成材料出库单表头失败，受影响行数<=0；");
                                    throw new Exception("生成材料出库单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                // This catch covers both the zero-row case and SQL errors. It adds
                                // the statement text to the log entry and the rethrown message.
                                log.Error("生成材料出库单表头失败" + sql, ex);
                                throw new Exception("生成材料出库单表头失败" + sql, ex);
                            }

                            #endregion
                            // num numbers the lines from 1 in detail order and is written to
                            // irowno.
                            int num = 0;
                            #region 生成出库单表体
                            // Each detail produces one line insert, one quantity write-back and,
                            // when requested, one stock update, all in the same transaction. A
                            // failure on any line rolls back every bill of the work point.
                            foreach (ICSMOIssueDocNegatives bilDetail in item.details)
                            {
                                DBHelper.ISCFREE(bilDetail.cFree1, bilDetail.cFree2, bilDetail.cFree3, bilDetail.cFree4, bilDetail.cFree5, bilDetail.cFree6, bilDetail.cFree7, bilDetail.cFree8, bilDetail.cFree9, bilDetail.cFree10, myCmd);
                                num++;
                                if (item.SourceType!="领料申请单")
                                {
                                    // For work-order sources, the line is built from the
                                    // mom_moallocate row whose AllocateId equals SourceDetailID.
                                    // That row is joined to its order line and order for the order
                                    // code, parent item and sequence, and to Inventory and
                                    // ComputationUnit for the auxiliary unit and its rate.
                                    // Quantity, lot and project come from the bill, not from the
                                    // allocation.
                                    sql = @"INSERT INTO dbo.rdrecords11
                                    ( AutoID ,ID ,cInvCode ,iQuantity ,cBatch ,iFlag ,iNum,
                                        cItemCode ,cName ,iNQuantity ,iMPoIds ,bLPUseFree ,
                                        iOriTrackID ,bCosting ,bVMIUsed ,cmocode ,invcode ,imoseq ,
                                        iopseq ,iExpiratDateCalcu ,iorderdid ,iordertype ,isotype ,
                                        ipesodid ,ipesotype ,cpesocode ,ipesoseq ,irowno ,iinvexchrate,cAssUnit,
                                        bcanreplace ,iposflag,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                            SELECT @AutoID,@ID,a.InvCode,@iQuantity,@cBatch,0,@iNum,
                                	@cItemCode,null,a.Qty,a.AllocateId,0,
                                	0,1,0,c.MoCode,b.InvCode,b.SortSeq,
                                	'0000',0,0,0,0,
                                	a.AllocateId,'7',c.MoCode,b.SortSeq,@irowno,g.iChangRate,f.cCAComUnitCode,
                                    0,null,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
                            FROM dbo.mom_moallocate a
                            INNER JOIN dbo.mom_orderdetail b ON a.MoDId=b.MoDId
                            INNER JOIN dbo.mom_order c ON b.MoId=c.MoId
 left join dbo.Inventory  f ON f.cInvCode = a.InvCode
                            LEFT JOIN dbo.ComputationUnit g ON f.cCAComUnitCode = g.cComunitCode
                            WHERE a.AllocateId=@SourceDetailID";

                                    myCmd.Parameters.Clear();
                                    myCmd.Parameters.Add(new SqlParameter("@AutoID", iChildId));
                                    myCmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                                    // The stored quantity is the negation of the returned
                                    // quantity, so a return of 5 is written as -5.
                                    myCmd.Parameters.Add(new SqlParameter("@iQuantity", -bilDetail.Quantity));
                                    // An Amount of 0 is stored as NULL in iNum. Any other Amount
                                    // is rounded to two decimals through its "0.00" string and
                                    // then negated, so 3.456 becomes -3.46.
                                    if (bilDetail.Amount == 0)
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@iNum", -Convert.ToDecimal(bilDetail.Amount.ToString("0.00"))));
                                    }
                                    myCmd.Parameters.Add(new SqlParameter("@cBatch", bilDetail.BatchCode));
                                    myCmd.Parameters.Add(new SqlParameter("@cItemCode", bilDetail.ProjectCode));
                                    myCmd.Parameters.Add(new SqlParameter("@irowno", num));
                                    myCmd.Parameters.Add(new SqlParameter("@SourceDetailID", bilDetail.SourceDetailID));
                                    // An empty free-item value is sent as NULL instead of an empty
                                    // string; a non-empty value is written as given. The same rule
                                    // repeats for cFree2 to cFree10.
                                    if (bilDetail.cFree1== "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree1", bilDetail.cFree1));
                                    }
                                    if (bilDetail.cFree2 == "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree2", bilDetail.cFree2));
                                    }
                                    if (bilDetail.cFree3 == "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree3", bilDetail.cFree3));
                                    }
                                    if (bilDetail.cFree4 == "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree4", bilDetail.cFree4));
                                    }
                                    if (bilDetail.cFree5 == "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree5", bilDetail.cFree5));
                                    }
                                    if (bilDetail.cFree6 == "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree6", bilDetail.cFree6));
                                    }
                                    if (bilDetail.cFree7 == "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree7", bilDetail.cFree7));
                                    }
                                    if (bilDetail.cFree8 == "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree8", bilDetail.cFree8));
                                    }
                                    if (bilDetail.cFree9 == "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree9", bilDetail.cFree9));
                                    }
                                    if (bilDetail.cFree10 == "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree10", bilDetail.cFree10));
                                    }
                                    myCmd.CommandText = sql;
                                }
                                else
                                {
                                    // For request sources, the request line's issued quantity
                                    // fOutQuantity (0 when NULL) is read first, so the return can
                                    // be checked against what was issued.
                                    sql = @"SELECT isnull(fOutQuantity,0) as fOutQuantity,iQuantity from MaterialAppVouchs a where a.AutoID=@SourceDetailID ";
                                    myCmd.Parameters.Clear();
                                    myCmd.Parameters.Add(new SqlParameter("@SourceDetailID", bilDetail.SourceDetailID));
                                    myCmd.CommandText = sql;
                                    DataTable returnData = new DataTable();
                                    // The reader is disposed before the next statement because, by
                                    // default, a connection cannot run another command while a
                                    // reader is open on it.
                                    using (SqlDataReader reader = myCmd.ExecuteReader())
                                    {
                                        returnData.Load(reader);
                                    }
                                    myCmd.Parameters.Clear();
                                    if (returnData != null && returnData.Rows.Count > 0)
                                    {
                                        // The check is issued minus returned below zero: with 10
                                        // issued, a return of 10 passes and a return of 12 throws.
                                        // If no request line matches, the check is skipped, and
                                        // the insert below finds no row and fails.
                                        if (Convert.ToDecimal(returnData.Rows[0][0].ToString()) - bilDetail.Quantity < 0)
                                        {
                                            throw new Exception("退料数量不能小于领料单的已出数量！");
                                        }
                                    }
                                    // The line copies the request line's defines, project and
                                    // order references. It sets iMaIDs to the request line's
                                    // AutoID so the read-back can trace the source, and writes the
                                    // negated quantity to both iQuantity and iNQuantity.
                                    sql = @"INSERT INTO dbo.rdrecords11
                                        ( AutoID ,ID ,cInvCode ,iQuantity ,iFlag ,cDefine22 ,iMPoIds,cmocode,iNum,cbMemo,invcode,
                                          cDefine23 ,cDefine24 ,cDefine25 ,cDefine26 ,cDefine27 ,
                                          cItem_class ,cItemCode ,cName ,cItemCName ,iNQuantity ,
                                          cDefine28 ,cDefine29 ,cDefine30 ,cDefine31 ,cDefine32 ,
                                          cDefine33 ,cDefine34 ,cDefine35 ,cDefine36 ,cDefine37 ,
                                          bLPUseFree ,iOriTrackID ,bCosting ,bVMIUsed ,iMaIDs ,
                                          iExpiratDateCalcu ,iordertype ,isotype ,ipesotype ,irowno,iinvexchrate,cAssUnit,
                                          cBatch,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                                SELECT @AutoID,@ID,a.cInvCode,@iQuantity,0,a.cDefine22,a.iMPoIds,a.cmocode,@iNum,a.cbMemo,a.invcode,
                                		a.cDefine23,a.cDefine24,a.cDefine25,a.cDefine26,a.cDefine27,
                                		a.cItem_class,a.cItemCode,a.cName,a.cItemCName,@iQuantity,
                                		a.cDefine28,a.cDefine29,a.cDefine30,a.cDefine31,a.cDefine32,
                                		a.cDefine33,a.cDefine34,a.cDefine35,a.cDefine36,a.cDefine37,
                                		0,0,1,0,a.AutoID,
                                		0,0,0,0,@irowno,g.iChangRate,f.cCAComUnitCode,
                                        @cBatch,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10
                                FROM dbo.MaterialAppVouchs a 
 left join dbo.Inventory  f ON f.cInvCode = a.cInvCode
                            LEFT JOIN dbo.ComputationUnit g ON f.cCAComUnitCode = g.cComunitCode

WHERE a.AutoID=@SourceDetailID";

                                    // This branch binds the same values as the work-order branch
                                    // except the project code, which the SQL copies from the
                                    // request line.
                                    myCmd.Parameters.Clear();
                                    myCmd.Parameters.Add(new SqlParameter("@ID", iFatherId));
                                    myCmd.Parameters.Add(new SqlParameter("@AutoID", iChildId));
                                    myCmd.Parameters.Add(new SqlParameter("@iQuantity", -bilDetail.Quantity));
                                    if (bilDetail.Amount == 0)
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@iNum", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@iNum", -Convert.ToDecimal(bilDetail.Amount.ToString("0.00"))));
                                    }
                                    myCmd.Parameters.Add(new SqlParameter("@irowno", num));
                                    myCmd.Parameters.Add(new SqlParameter("@cBatch", bilDetail.BatchCode));
                                    myCmd.Parameters.Add(new SqlParameter("@SourceDetailID", bilDetail.SourceDetailID));
                                    if (bilDetail.cFree1 == "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree1", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree1", bilDetail.cFree1));
                                    }
                                    if (bilDetail.cFree2 == "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree2", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree2", bilDetail.cFree2));
                                    }
                                    if (bilDetail.cFree3 == "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree3", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree3", bilDetail.cFree3));
                                    }
                                    if (bilDetail.cFree4 == "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree4", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree4", bilDetail.cFree4));
                                    }
                                    if (bilDetail.cFree5 == "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree5", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree5", bilDetail.cFree5));
                                    }
                                    if (bilDetail.cFree6 == "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree6", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree6", bilDetail.cFree6));
                                    }
                                    if (bilDetail.cFree7 == "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree7", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree7", bilDetail.cFree7));
                                    }
                                    if (bilDetail.cFree8 == "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree8", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree8", bilDetail.cFree8));
                                    }
                                    if (bilDetail.cFree9 == "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree9", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree9", bilDetail.cFree9));
                                    }
                                    if (bilDetail.cFree10 == "")
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree10", DBNull.Value));
                                    }
                                    else
                                    {
                                        myCmd.Parameters.Add(new SqlParameter("@cFree10", bilDetail.cFree10));
                                    }
                                    myCmd.CommandText = sql;
                                }
                                try
                                {
                                    // As with the header, zero rows means the source row was not
                                    // found, and the work point rolls back.
                                    if (myCmd.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("生成材料出库单表体失败，受影响行数<=0；");
                                        throw new Exception("生成材料出库单表体失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Error("生成材料出库单表体失败" + sql, ex);
                                    throw new Exception("生成材料出库单表体失败 " + sql, ex);
                                }
                                // The write-back subtracts the positive bill quantity. An
                                // allocation with IssQty 10 and a return of 4 is left at 6, and
                                // ReplenishQty drops by 4 in the same way. ISNULL counts a missing
                                // value as 0.
                                if (item.SourceType != "领料申请单")
                                {
                                    //回写工单子件已领数量
                                    sql = @"update mom_moallocate set IssQty=isnull(IssQty,0)-(@Quantity),ReplenishQty=isnull(ReplenishQty,0)-(@Quantity) where AllocateId=@SourceDetailID ";
                                    ExecuteQuantityWriteBack(myCmd, sql, bilDetail.Quantity, bilDetail.SourceDetailID);
                                }
                                else
                                {
                                    // For request sources, the allocation is found through the
                                    // request line's iMPoIds. The request line's fOutQuantity is
                                    // lowered by the same quantity as IssQty, ReplenishQty and
                                    // RequisitionIssQty, so the request and the work order move
                                    // together.
                                    sql = @"update mom_moallocate set IssQty=isnull(IssQty,0)-(@Quantity),ReplenishQty=isnull(ReplenishQty,0)-(@Quantity),RequisitionIssQty=isnull(RequisitionIssQty,0)-(@Quantity) where AllocateId=(select iMPoIds from  MaterialAppVouchs where AutoID=@SourceDetailID) 
                                    update MaterialAppVouchs set fOutQuantity=isnull(fOutQuantity,0)-(@Quantity) where AutoID=@SourceDetailID
";
                                    ExecuteQuantityWriteBack(myCmd, sql, bilDetail.Quantity, bilDetail.SourceDetailID);
                                }
                                //更新现存量
                                if (item.UpdateStock)
                                {
                                    // Stock is updated only when the bill's UpdateStock is set.
                                    // The amount passed is the line Amount only when iscurrinum is
                                    // "1", otherwise 0. The quantity is passed as the positive
                                    // bill value, not the negated stored one, together with this
                                    // line's header and line IDs.
                                    checkVouchKey.cBustypeUN = "领料";
                                    checkVouchKey.cVouchTypeUN = "11";
                                    checkVouchKey.TableName = "IA_ST_UnAccountVouch11";
                                    DBHelper.UpdateCurrentStockCCGC(myCmd, bilDetail.InvCode, item.WHCode, bilDetail.BatchCode, bilDetail.Quantity, (iscurrinum == "1" ? bilDetail.Amount : 0),bilDetail.cFree1, bilDetail.cFree2, bilDetail.cFree3, bilDetail.cFree4, bilDetail.cFree5, bilDetail.cFree6, bilDetail.cFree7, bilDetail.cFree8, bilDetail.cFree9, bilDetail.cFree10, "", checkVouchKey, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, iFatherId, iChildId);
                                }
                                // strIDs holds the quoted header ID with a trailing comma, for
                                // example "'1001',". It is reassigned on each line, and every line
                                // of a bill shares the same header ID, so the value is the same
                                // each time.
                                strIDs = "'" + iFatherId + "',";
                                // Lines of a bill get descending AutoIDs starting from the value
                                // GetAllCode returned, so three lines starting at 500 get 500, 499
                                // and 498.
                                iChildId--;
                            }
                            #endregion
                            #region 获取单号和信息
                            // The read-back batch returns two result sets. The first is the header
                            // with department and warehouse names. The second is the lines, whose
                            // SourceDetailID comes from the linked request line when iMaIDs
                            // matches one and otherwise from the work-order allocation. Both carry
                            // the header ID as IDs.
                            sql = @"  
                            select DISTINCT a.ID as ID,a.ID as IDs,cMPoCode as SourceCode ,
                           cCode as IssueNEGCode,a.cDepCode,c.cDepName,a.cWhCode WHCode,d.cWhName WHName,
                            cSource as SourceType,cMaker as CreateUser,dnmaketime as CreateDateTime,
                            cHandler as Checker,dnverifytime as CheckDateTime
                            from rdrecord11 a
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            WHERE a.ID in ({0})

                           select DISTINCT a.ID as IDs,b.AutoID as DetailID,b.irowno as Sequence,b.cInvCode as InvCode 
                           ,b.iQuantity as Quantity,(case when isnull(l.AutoID,'')='' then e.AllocateId else l.AutoID end) as SourceDetailID,b.iNum as Amount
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
                            from rdrecord11 a
                            left join rdrecords11 b on a.ID=b.ID
                            left join MaterialAppVouchs l on b.iMaIDs=l.autoid
                            left join Department c on a.cDepCode=c.cDepCode
                            left join Warehouse d on a.cWhCode=d.cWhCode
                            left join mom_moallocate e on b.iMPoIds=e.AllocateId
                            LEFT JOIN dbo.mom_orderdetail f ON e.MoDId=f.MoDId

                           LEFT JOIN dbo.mom_order g ON f.MoId=g.MoId WHERE a.ID in ({0})";
                            // Both {0} placeholders are filled with the quoted ID list without its
                            // trailing comma, so "'1001'," becomes "'1001'".
                            sql = string.Format(sql, strIDs.TrimEnd(','));
                            // The first bill's result sets become ReturnData. Later bills,
                            // including those of later work points, are merged into it.
                            if (ReturnData!=null)
                            {
                                ReturnData.Merge(DBHelper.SQlReturnDataSet(sql, myCmd));
                            }
                            else
                            {
                                ReturnData = DBHelper.SQlReturnDataSet(sql, myCmd);
                            }
                            // The command is reset to text with no parameters, so the next bill
                            // starts from an empty parameter list.
                            myCmd.CommandType = CommandType.Text;
                            myCmd.Parameters.Clear();
                            #endregion
                        }
                    }
                    // Commit happens once per work point, after all its bills, so either every
                    // bill of the point is written or none is.
                    myCmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Any exception in the pass, including the validation and zero-row checks,
                    // rolls back this work point and is logged and rethrown with its message. The
                    // rethrow ends the method, so remaining work points are not processed.
                    if (myCmd.Transaction!=null)
                    {
                        myCmd.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // The connection of this pass is closed and disposed whether it committed or
                    // failed.
                    if (myCon.State == ConnectionState.Open)
                        myCon.Close();
                    myCon.Dispose();
                }
                }
            // The merged DataSet is turned into the returned JSON by JSON.DataSetToJson, which is
            // given "details" and "IDs"; IDs is the column both result sets share.
            return JSON.DataSetToJson(ReturnData, "details", "IDs");
        }

        private static void ExecuteQuantityWriteBack(SqlCommand cmd, string sql, object quantity, object sourceDetailID)
        {
            cmd.Parameters.Clear();
            cmd.Parameters.Add(new SqlParameter("@Quantity", quantity));
            cmd.Parameters.Add(new SqlParameter("@SourceDetailID", sourceDetailID));
            cmd.CommandText = sql;
            int rows = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            if (rows <= 0)
            {
                throw new Exception("回写工单子件已领数量失败！");
            }
        }
    }


}
