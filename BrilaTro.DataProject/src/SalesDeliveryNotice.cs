/*
 * Reads, creates, approves and deletes sales dispatch documents, each a header row in DispatchList
 * and its detail rows in DispatchLists, in a database chosen per work point. Every public method
 * groups its input by distinct WorkPoint and opens one connection and one transaction per work
 * point. All matching items then run through a single SqlCommand bound to that transaction, and
 * the transaction is committed before the next work point starts. On any exception the current
 * transaction is rolled back, the message is logged and a new Exception carrying only that message
 * is thrown, so work points already committed stay committed. The two create methods reserve ids
 * and document codes through DBHelper, copy most column values from source rows with INSERT ...
 * SELECT, write quantities back to the source rows, and return the new rows as JSON.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Transactions;
using BrilaTro.Common;
using BrilaTro.Entity;
using log4net;
using Newtonsoft.Json;
using System.Configuration;

namespace BrilaTro.DataProject
{
    /// <summary>
    /// 销售发货单导入--08 销售出库单
    /// </summary>
    public class SalesDeliveryNotice
    {
        /// <summary>
        /// 日志实例
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// 连接字符串
        /// </summary>
        static string connString = ConfigurationManager.AppSettings["ERPConnStr"];

        /// <summary>
        /// 账套
        /// </summary>
        static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];

        static string Type = ConfigurationManager.AppSettings["Type"];


        /// <summary>
        /// 配置单据类型
        /// </summary>
        static string CRNALL = ConfigurationManager.AppSettings["SaleDNCRDNAME"];

        /// <summary>
        /// Read by CerateSalesDeliveryNoticeout and split on '~'. The second part is resolved to a
        /// card number through DBHelper.GetCardNumber, and the third part is the code kind passed
        /// to DBHelper.GetAllCode. A value with fewer than three parts throws
        /// IndexOutOfRangeException before any row is written.
        /// </summary>
        static string CRNALLout = ConfigurationManager.AppSettings["SaleoutDNCRDNAME"];

        private string bustype = string.Empty;
        /// <summary>
        /// 获取单据信息 
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public string Get(List<LANTAVIASalesDeliveryNotice> infos)
        {
            List<LANTAVIASalesDeliveryNotice> users = new List<LANTAVIASalesDeliveryNotice>();
            System.Data.DataTable Deta;
            // Collects the result rows of every info across all work points. Each matching info
            // must return at least one row or the call throws, so for a non-empty list this is
            // never null when it is serialized.
            System.Data.DataTable Metl = null;
            // An empty list is rejected before any connection is opened.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string userGUIDs = string.Empty;
            SqlConnection sqlcon = new SqlConnection();
            SqlCommand Comm = new SqlCommand();
            string sql = string.Empty;

            // One pass runs per distinct work point. Within a pass, infos are handled in their
            // input order, and infos for other work points are skipped by the equality check
            // below.
            var workpoints = infos.Select(t => t.WorkPoint).Distinct().ToList();

            foreach (var item in workpoints)
            {
                try
                {
                    // The connection string for this work point is built from the configured base
                    // string by DBHelper.ConnectionStringFor.
                    sqlcon = new SqlConnection(DBHelper.ConnectionStringFor(connString, item));
                    sqlcon.Open();
                    // The transaction only wraps read queries here, but the shared helpers take
                    // the command and so need it bound to this connection's transaction.
                    SqlTransaction trans = sqlcon.BeginTransaction();
                    // A fresh command per work point ties it to the current connection and
                    // transaction. If Open throws for the first work point, Comm is still the
                    // initial command without a transaction, and the null check in the catch skips
                    // the rollback.
                    Comm = new SqlCommand();
                    Comm.Transaction = trans;
                    Comm.Connection = sqlcon;
                    foreach (LANTAVIASalesDeliveryNotice info in infos)
                    {
                        if (item == info.WorkPoint)
                        {
                            // The operator is resolved through the transaction-bound command. Its
                            // UserName, not the raw User string, is what the maker filter below
                            // compares against.
                            LANTAVIAUserInfo userinfo = new LANTAVIAUserInfo();
                            //获取操作人
                            userinfo = DBHelper.GetPersonInfo(info.User, Comm);
                            // Any time earlier than 2000-01-01 is rejected. This includes an unset
                            // DateTime (0001-01-01), so a caller that omits the time fails here
                            // with that time shown in the message.
                            if (info.MTime < new DateTime(2000, 1, 1))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }
                            // The trailing "where 1=1" lets every optional filter below be
                            // appended with a leading " and" no matter which filters are present.
                            sql = @" select a.DLID  ,a.cDLCode ,a.cCusCode,c.cCusName,a.cDepCode ,
                             d.cDepName,b.cordercode ,a.cMaker ,a.dcreatesystime ,
                             b.AutoID ,b.irowno,b.cInvCode ,b.iQuantity ,b.iNum ,b.iSOsID 
                             FROM dbo.DispatchList a 
                             INNER JOIN dbo.DispatchLists b ON a.DLID = b.DLID
                             LEFT JOIN dbo.Customer c ON a.cCusCode = c.cCusCode
							 left join Department d on a.cDepCode=d.cDepCode where 1=1 ";

                            // The command is reused for every info, so parameters left from the
                            // previous info must be removed before new ones are added.
                            Comm.Parameters.Clear();
                            // A blank document code means no code filter, and every document that
                            // passes the other filters is returned.
                            if (!string.IsNullOrWhiteSpace(info.SDNCode))
                            {
                                sql += " and a.cDLCode=@cDLCode";
                                Comm.Parameters.Add(new SqlParameter("@cDLCode", (object)info.SDNCode ?? DBNull.Value));
                            }
                            // The date filter uses the first non-null of dnmodifytime, dverifydate
                            // and dcreatesystime. A document therefore matches when it was last
                            // changed, verified or created at or after MTime.
                            if (!string.IsNullOrWhiteSpace(info.MTime.ToString()))
                            {
                                sql += " and ISNULL(a.dnmodifytime ,ISNULL(a.dverifydate , ISNULL(a.dnmodifytime , a.dcreatesystime )))>=@MTime";
                                Comm.Parameters.Add(new SqlParameter("@MTime", info.MTime));
                            }
                            // A null UserName is sent as DBNull. "CMAKER = NULL" matches no row in
                            // SQL, so that case ends in the no-data exception below.
                            if (!string.IsNullOrWhiteSpace(info.User))
                            {
                                sql += " and a.CMAKER=@CMAKER";
                                Comm.Parameters.Add(new SqlParameter("@CMAKER", (object)userinfo.UserName ?? DBNull.Value));
                            }

                            // Runs the assembled text with the parameters already on Comm, inside
                            // the open transaction.
                            Deta = DBHelper.SQlReturnData(sql, Comm);
                            // One info without rows aborts the whole call. Earlier work points
                            // have already been committed.
                            if (Deta == null || Deta.Rows.Count <= 0)
                            {
                                throw new Exception("销售发货单号：" + info.SOCode + "，无信息！");
                            }
                            // The first table becomes the accumulator and later tables are merged
                            // into it. With no primary key set, Merge appends rows, so two infos
                            // that match the same document add its rows twice.
                            if (Metl == null)
                            {
                                Metl = Deta;
                            }
                            else
                            {
                                Metl.Merge(Deta);
                            }
                            Comm.CommandType = CommandType.Text;
                            Comm.Parameters.Clear();

                        }
                    }


                    // Commits only this work point's transaction. The next loop pass opens a new
                    // connection.
                    Comm.Transaction.Commit();
                    continue;
                }
                catch (Exception ex)
                {
                    // Rolls back the current work point and rethrows only the message text, so the
                    // original exception type and stack trace are not passed to the caller.
                    if (Comm.Transaction != null)
                    {
                        Comm.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    // Runs on success and failure alike, so each work point's connection is closed
                    // and disposed before the next one is opened.
                    if (sqlcon.State == ConnectionState.Open)
                    {
                        sqlcon.Close();
                    }
                    sqlcon.Dispose();
                }
            }
            // Produces a JSON array of row objects whose property names are the columns selected
            // above.
            return JsonConvert.SerializeObject(Metl);

        }


        /// <summary>
        /// 生成销售出库单--导入发货通知单
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string CerateSalesDeliveryNotice(List<LANTAVIASalesDeliveryNotice> Bills)
        {
            // Holds the rows of the header just created. It is re-read from the database after
            // each header and its details are inserted.
            System.Data.DataTable dataTable;
            System.Data.DataTable metl = null;
            SqlConnection sqlcon = new SqlConnection();
            SqlCommand Comm = new SqlCommand();
            VouchKey key = new VouchKey();
            // An empty list is rejected before any logging or database work.
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // The incoming bills are logged before any database work, so they are recorded even if
            // creation fails.
            LogInfo(Bills);

            // Same per-work-point grouping as in Get. Every header and detail for one work point
            // commits or rolls back together.
            var workpoints = Bills.Select(t => t.WorkPoint).Distinct().ToList();
            foreach (var item in workpoints)
            {
                try
                {
                    // Connection and transaction handling mirror Get. Here the transaction also
                    // protects the inserts and write-backs.
                    sqlcon = new SqlConnection(DBHelper.ConnectionStringFor(connString, item));
                    sqlcon.Open();
                    SqlTransaction trans = sqlcon.BeginTransaction();
                    Comm = new SqlCommand();
                    Comm.Transaction = trans;
                    Comm.Connection = sqlcon;
                    foreach (LANTAVIASalesDeliveryNotice info in Bills)
                    {
                        string sql = "";
                        // Only infos of the current work point are processed in this pass.
                        if (item == info.WorkPoint)
                        {
                            LANTAVIAUserInfo userinfo = new LANTAVIAUserInfo();
                            // The resolved UserName becomes cMaker of the new header.
                            userinfo = DBHelper.GetPersonInfo(info.User, Comm);
                            // This local hides the static field. It takes the second '_'-separated
                            // part of WorkPoint, so "A_B" yields "B", and a WorkPoint without '_'
                            // throws IndexOutOfRangeException.
                            string ERPDB = info.WorkPoint.Split('_')[1];
                            int ODetailsnum = 0;
                            // The number of detail rows is passed as text to GetAllCode, which
                            // returns the ids for this header and its details.
                            ODetailsnum = info.details.Count();
                            // CRNALL must split into at least three parts, or this indexing throws
                            // before anything is inserted.
                            var CRN = CRNALL.Split('~');
                            var CRN08 = CRN[0];
                            var CRN05 = CRN[1];
                            var CRN05OUT = CRN[2];
                            // The value returned for "05" is bound to @iVTid in the header insert.
                            string b = DBHelper.GetDefaultTemplate("05", Comm);
                            DateTime time = System.DateTime.Now;
                            // The dictionary must contain the keys "iFatherId" and "iChildId"; a
                            // missing key throws KeyNotFoundException.
                            Dictionary<string, int> chcode = DBHelper.GetAllCode(ERPDB ?? "", "DelNote", ODetailsnum.ToString() ?? "", info.WorkPoint, Comm);
                            // iFatherId becomes the new DLID. iChildId is the AutoID of the first
                            // detail, and each later detail takes one less, so 500 with three
                            // details gives 500, 499 and 498.
                            int iFatherId = Convert.ToInt32(chcode["iFatherId"].ToString());
                            int iChildId = Convert.ToInt32(chcode["iChildId"].ToString());
                            DateTime dateTime = System.DateTime.Now;
                            // The new document code comes from GetAllRDCode with the current time
                            // and becomes cDLCode of the header.
                            string ASN = DBHelper.GetAllRDCode("05", time.ToString() ?? "", "admin", "", info.WorkPoint, Comm);

                            #region 插入表头
                            // Builds the header from the SO_SOMain row whose cSOCode matches.
                            // dDate and dCreditStart get today's date as text in style 23
                            // (yyyy-mm-dd), cCusName is looked up from Customer by the passed
                            // customer code, and most flags are zeroed or nulled. If no order row
                            // matches, nothing is inserted.
                            sql = string.Format(@"INSERT INTO  dbo.DispatchList
                                (DLID , cDLCode , cVouchType  , cSTCode ,dDate
                                 , cDepCode  ,SBVID  , cSOCode , cCusCode , cPayCode 
                                 , cSCCode, cCusOAddress , cexch_name , iExchRate , iTaxRate , bFirst , bReturnFlag 
                                 , cMemo  , cVerifier , cMaker  , iSale, cCusName
                                 , iVTid , ufts , cBusType , cCloser , cAccounter , cCreChpName 
                                  , bIAFirst , ioutgolden , cgatheringplan , dCreditStart , dGatheringDate , icreditdays , bCredit 
                                  , caddcode , iverifystate , ireturncount  , iswfcontrolled , icreditstate , bARFirst 
                                  , cmodifier  , dmoddate  , dverifydate  , ccusperson  , dcreatesystime  , dverifysystime  , dmodifysystime 
                                  , csvouchtype  , iflowid , bsigncreate , bcashsale , cgathingcode , cChanger , cChangeMemo 
                                  , outid  , bmustbook , cBookDepcode , cBookType , bSaUsed , bneedbill , baccswitchflag 
                                  , iPrintCount , ccuspersoncode , cSourceCode , bsaleoutcreatebill , cSysBarCode , cCurrentAuditor 
                                  , csscode , cinvoicecompany , fEBweight , cEBweightUnit , cEBExpressCode  , iEBExpressCoID 
                                  , SeparateID , bNotToGoldTax , cEBTrnumber , cEBBuyer , cEBBuyerNote , ccontactname , cEBprovince 
                                  , cEBcity , cEBdistrict , cmobilephone , cInvoiceCusName , cweighter , dweighttime , cPickVouchCode 
                                  , cGCRouteCode)
                                    SELECT 
                                    @DLID , @cDLCode , @cVouchType  , cSTCode ,CONVERT(NVARCHAR(50),GETDATE(),23) 
                                    , @cDepCode  , 0  , @cSOCode , @cCusCode , cPayCode 
                                    , cSCCode, cCusOAddress , cexch_name , iExchRate , iTaxRate , 0 , 0 
                                    , cMemo  , cVerifier , @cMaker  , 0 , (select cCusName from dbo.Customer where cCusCode=@cCusCode) 
                                    , @iVTid , ufts , cBusType , cCloser , NULL , NULL 
                                  , 0 , null , cgatheringplan , CONVERT(NVARCHAR(50),GETDATE(),23) ,NULL , NULL , 0 
                                  , caddcode , iverifystate , ireturncount  , iswfcontrolled , icreditstate , 0 
                                  , NULL  , NULL  , NULL  , ccusperson  ,GETDATE() , GETDATE()  , dmodifysystime 
                                  , csvouchtype  , iflowid , 0 , 0 , cgathingcode , NULL , NULL 
                                  , outid  , bmustbook , NULL , NULL , NULL , 0 , 0 
                                  , 0 , ccuspersoncode , NULL , 0 , cSysBarCode , cCurrentAuditor 
                                  , csscode , cinvoicecompany , NULL , NULL , NULL  , NULL 
                                  , NULL , 0 , NULL , NULL , NULL , NULL , NULL 
                                  , NULL , NULL , NULL , NULL , NULL , NULL , NULL 
                                  , NULL  FROM SO_SOMain a
                                    where a.cSOCode =@cSOCode");
                            // Parameters from the write-backs of the previous info are cleared
                            // first.
                            Comm.Parameters.Clear();
                            Comm.Parameters.Add(new SqlParameter("@DLID", iFatherId));
                            Comm.Parameters.Add(new SqlParameter("@cDLCode", ASN));
                            // The voucher type is written as the text "05".
                            Comm.Parameters.Add(new SqlParameter("@cVouchType", "05"));
                            Comm.Parameters.Add(new SqlParameter("@cDepCode", info.DepCode));
                            Comm.Parameters.Add(new SqlParameter("@cMaker", userinfo.UserName));
                            Comm.Parameters.Add(new SqlParameter("@cSOCode", info.SOCode));
                            Comm.Parameters.Add(new SqlParameter("@cCusCode", info.CusCode));
                            Comm.Parameters.Add(new SqlParameter("@iVTid", b));
                            Comm.CommandText = sql;
                            try
                            {
                                // Zero affected rows means no order matched cSOCode. The exception
                                // thrown here is caught just below and wrapped with the document
                                // code and the SQL text.
                                if (Comm.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成销售出库单表头失败，受影响行数<=0；");
                                    throw new Exception("生成销售出库单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Both the log entry and the rethrown message include the full
                                // SQL. The outer catch then rolls back the whole work point.
                                log.Error("生成销售出库单表头失败！销售订单号：" + info.SDNCode + "；异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                                throw new Exception("生成销售出库单表头失败！销售订单号：" + info.SDNCode + "；异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                            }
                            #endregion

                            #region 插入表体

                            // Details are inserted in list order. Each one is followed by its
                            // write-back and remainder step before the next detail is inserted.
                            foreach (LANTAVIASalesDeliveryNotices detail in info.details)
                            {
                                // Copies prices, amounts, tax, item and contract columns from the
                                // SO_SODetails row whose AutoID is @SODetailID. iDLsID is set to
                                // the same value as AutoID, while quantity, secondary quantity,
                                // row number and order code come from the input. A SODetailID that
                                // matches no order row inserts nothing.
                                sql = string.Format(@"INSERT INTO  dbo.DispatchLists
                                (AutoID , DLID , iCorID , cWhCode , cInvCode , iQuantity , iNum 
      , iQuotedPrice , iUnitPrice , iTaxUnitPrice , iMoney , iTax , iSum , iDisCount  , iNatUnitPrice 
      , iNatMoney , iNatTax  , iNatSum , iNatDisCount , iSettleNum , iSettleQuantity , iBatch , cBatch 
      , bSettleAll , cMemo  , iTB , dvDate , TBQuantity , TBNum , iSOsID , iDLsID 
      , KL , KL2 , cInvName , iTaxRate
      , fOutQuantity , fOutNum , cItemCode , cItem_class , fSaleCost , fSalePrice , cVenAbbName 
      , cItemName , cItem_CName
      , bIsSTQc  , iInvExchRate  , cUnitID   , cCode   , iRetQuantity     , fEnSettleQuan    , fEnSettleSum   , iSettlePrice   , dMDate  , bGsp 
      , cGspState , cSoCode  , cCorCode , iPPartSeqID , iPPartID  , iPPartQty  , cContractID  , cContractTagCode  , cContractRowGuid 
      , iMassDate , cMassUnit , bQANeedCheck  , bQAUrgency , bQAChecking  , bQAChecked , iQAQuantity , iQANum 
      , cCusInvCode , cCusInvName  , fsumsignquantity , fsumsignnum  , cbaccounter , bcosting , cordercode 
      , iorderrowno , fcusminprice , icostquantity , icostsum , ispecialtype , cvmivencode , iexchsum 
      , imoneysum , irowno , frettbquantity  , fretsum , iExpiratDateCalcu , dblPreExchMomey , dblPreMomey , idemandtype 
      , cdemandcode , cdemandmemo , cdemandid , idemandseq , cvencode , cReasonCode , cInvSN , iInvSNCount , bneedsign 
      , bsignover , bneedloss , flossrate , frlossqty , fulossqty , isettletype , crelacuscode , cLossMaker 
      , dLossDate , dLossTime , icoridlsid , fretoutqty  , body_outid , fVeriBillQty 
      , fVeriBillSum  , fVeriRetQty  , fVeriRetSum , fLastSettleQty 
      , fLastSettleSum , cBookWhcode    , cInVouchType     , cPosition   , fretqtywkp  , fretqtyykp , frettbqtyykp 
      , fretsumykp    , dkeepdate     , cSCloser    , isaleoutid  , bsaleprice  , bgift  , bmpforderclosed 
      , cbSysBarCode  , fxjquantity , fxjnum 
      , bIAcreatebill   , cParentCode  , cChildCode   , fchildqty  , fchildrate  , iCalcType , fappretwkpqty  , fappretwkpsum 
      , fappretykpqty  , fappretykpsum  , fappretwkptbqty  , fappretykptbqty  , irtnappid  , crtnappcode , fretailrealamount 
      , fretailsettleamount  , cFactoryCode , GCSourceId , GCSourceIds , cConfirmer  , dConfirmDate )
       SELECT 
       @AutoID , @DLID  ,null, NULL , @cInvCode , @iQuantity , @iNum 
      , iQuotedPrice , iUnitPrice , iTaxUnitPrice , iMoney , iTax , iSum , iDisCount  , iNatUnitPrice 
      , iNatMoney , iNatTax  , iNatSum , iNatDisCount   , NULL , NULL , NULL , NULL 
      , 0 , cMemo   , 0 , NULL , 0 , NULL , iSOsID , @AutoID 
      , KL , KL2 , cInvName , iTaxRate
      , 0 , 0 , cItemCode , cItem_class , fSaleCost , fSalePrice ,NUll 
      , cItemName , cItem_CName
      , 0  , iInvExchRate  , cUnitID   , NULL   , 0     , 0    , 0   , 0   , NULL  , 0 
      , NULL , @cSoCode  , NULL , iPPartSeqID , iPPartID  , iPPartQty  , cContractID  , cContractTagCode  , cContractRowGuid 
      , NULL , NULL , 0  , 0 , 0  , 0 , 0 , 0 
      , cCusInvCode , cCusInvName  , 0 , 0  , NULL , 0 , @cordercode 
      , NULL , fcusminprice , icostquantity , icostsum , NULL , NULL , iexchsum 
      , imoneysum , @irowno , 0  , 0 , NULL , 0 , 0 , NULL 
      , NULL , NULL , NULL , NULL , NULL , NULL , NULL , NULL , NULL 
      , NULL , NULL , NULL , 0 , 0 , NULL , NULL , NULL 
      , NULL , NULL , NULL , NULL  , NULL , NULL 
      , NULL  , NULL  , NULL , NULL 
      , NULL , NULL    , NULL     , NULL   , NULL  , NULL , NULL 
      , NULL    , NULL     , NULL    , isaleoutid  , 1  , 0  , 0 
      , cbSysBarCode  , NULL , NULL 
      , 1   , NULL  , NULL   , NULL  , NULL  , NULL , NULL  , NULL 
      , NULL  , NULL  , NULL  , NULL  , NULL  , NULL , NULL 
      , NULL  , NULL , NULL , NULL , NULL  , NULL  FROM SO_SODetails a
                                    where a.AutoID =@SODetailID");
                                // Parameters are rebuilt for every detail because the command is
                                // reused.
                                Comm.Parameters.Clear();
                                Comm.Parameters.Add(new SqlParameter("@AutoID", iChildId));
                                Comm.Parameters.Add(new SqlParameter("@DLID", iFatherId));
                                Comm.Parameters.Add(new SqlParameter("@cInvCode", detail.InvCode));
                                Comm.Parameters.Add(new SqlParameter("@iQuantity", detail.Quantity));
                                // A zero amount stores NULL in iNum rather than 0.
                                if (detail.Amount == 0.00M)
                                {
                                    Comm.Parameters.Add(new SqlParameter("@iNum", System.DBNull.Value));
                                }
                                else
                                {
                                    // A non-zero amount is sent as text with two decimals, so 12.5
                                    // becomes "12.50".
                                    Comm.Parameters.Add(new SqlParameter("@iNum", detail.Amount.ToString("0.00")));
                                }
                                // The same order code fills both cSoCode and cordercode.
                                Comm.Parameters.Add(new SqlParameter("@cSoCode", info.SOCode));
                                Comm.Parameters.Add(new SqlParameter("@cordercode", info.SOCode));
                                Comm.Parameters.Add(new SqlParameter("@irowno", detail.Sequence));
                                // Selects the source order row that the insert copies from.
                                Comm.Parameters.Add(new SqlParameter("@SODetailID", detail.SODetailID));
                                Comm.CommandText = sql;
                                try
                                {
                                    // Zero affected rows means the SODetailID matched no order
                                    // detail. The whole work point is then rolled back.
                                    if (Comm.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("生成销售出库单表体失败，受影响行数<=0；");
                                        throw new Exception("生成销售出库单表体失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The message names the sales order code, unlike the header
                                    // message, which names SDNCode.
                                    log.Error("生成销售出库单表体失败！销售订单号：" + info.SOCode + "；异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                                    throw new Exception("生成销售出库单表体失败！销售订单号：" + info.SOCode + "；异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                                }
                                // After the row is inserted, the order row's delivered quantity
                                // iFHQuantity is increased.
                                Comm.Parameters.Clear();
                                Comm.Parameters.Add(new SqlParameter("@SODetailID", (object)detail.SODetailID ?? DBNull.Value));
                                // The quantity is written into the SQL as text, and a NULL total
                                // counts as 0. For example, 10 already delivered plus 4 gives 14.
                                sql = @"UPDATE a SET a.iFHQuantity=ISNULL(a.iFHQuantity,0)+" + detail.Quantity.ToString() + @"
                                FROM dbo.SO_SODetails a LEFT JOIN dbo.DispatchLists b ON a.iSOsID=b.iSOsID
                                WHERE a.AutoID=@SODetailID";
                                // The third argument is the message text used by DBHelper when the
                                // update fails.
                                DBHelper.CmdExecuteNonQuery(sql, Comm, "回写销售订单累计发货数量失败！");

                                //辅计量余数处理
                                sql = @"select isnull(iFHQuantity,0)fOutQuantity,isnull(iQuantity,0)iQuantity,ISNULL(iNum, 0)iNum,ISNULL(NiNum, 0)NiNum,ISNULL(iNum, 0)-ISNULL(NiNum, 0) SiNum from SO_SODetails a
                        LEFT JOIN (select sum(iNum) NiNum,iSOsID from DispatchLists GROUP BY iSOsID) b on a.iSOsID=b.iSOsID
                        where  a.AutoID=@SODetailID";
                                // The query above returns, for the order row, the delivered
                                // quantity after the write-back, the ordered quantity, the ordered
                                // secondary quantity (iNum), and NiNum, the sum of iNum over all
                                // DispatchLists rows with the same iSOsID, including the one just
                                // inserted. SiNum is iNum minus NiNum.
                                DataTable metlQC = DBHelper.SQlReturnData(sql, Comm);
                                if (metlQC != null && metlQC.Rows.Count > 0)
                                {
                                    foreach (DataRow drQc in metlQC.Rows)
                                    {
                                        // Only when the order line is now fully delivered, has a
                                        // non-zero secondary quantity and still shows a difference
                                        // is that difference added to this new row. Earlier
                                        // partial rows keep their values.
                                        if (Convert.ToDecimal(drQc["fOutQuantity"].ToString()) == Convert.ToDecimal(drQc["iQuantity"].ToString()) && Convert.ToDecimal(drQc["iNum"].ToString()) != 0.00M && Convert.ToDecimal(drQc["SiNum"].ToString()) != 0.00M)
                                        {
                                            // Folds the remainder into the row just inserted. With
                                            // an order iNum of 3.00 and rows of 1.33, 1.33 and
                                            // 0.33, SiNum is 0.01 and the last row becomes 0.34. A
                                            // NULL iNum is treated as 0 first.
                                            sql = @"Update DispatchLists set iNum=isnull(iNum,0)+(" + drQc["SiNum"].ToString() + @") where autoid='" + iChildId.ToString() + @"' ";
                                            DBHelper.CmdExecuteNonQuery(sql, Comm, "辅计量余数处理失败！");
                                        }
                                    }
                                }
                                // Moves to the next reserved child id, so details receive
                                // descending AutoIDs.
                                iChildId--;
                            }
                            #endregion

                            #region 返回总表
                            // Re-reads the header just created, joined to its details, customer
                            // name and department name, using the new DLID.
                            sql = @"
                           select a.DLID  ,a.cDLCode ,a.cCusCode,c.cCusName,a.cDepCode ,
                             d.cDepName,b.cordercode ,a.cMaker ,a.dcreatesystime ,
                             b.AutoID ,b.irowno,b.cInvCode ,b.iQuantity ,b.iNum ,b.iSOsID 
                             FROM dbo.DispatchList a 
                             INNER JOIN dbo.DispatchLists b ON a.DLID = b.DLID
                             LEFT JOIN dbo.Customer c ON a.cCusCode = c.cCusCode
							 left join Department d on a.cDepCode=d.cDepCode  WHERE a.DLID = '{0}' ";
                            // iFatherId is an int formatted into the quoted literal.
                            sql = string.Format(sql, iFatherId);
                            // Runs inside the still-open transaction, so the uncommitted inserts
                            // are visible.
                            dataTable = DBHelper.SQlReturnData(sql, Comm);
                            // Rows for each created header are merged into one table, so the JSON
                            // holds every header's rows in creation order.
                            if (metl == null)
                            {
                                metl = dataTable;
                            }
                            else
                            {
                                metl.Merge(dataTable);
                            }
                            Comm.CommandType = CommandType.Text;
                            Comm.Parameters.Clear();
                            #endregion
                        }
                    }
                    // Commits all headers, details and write-backs for this work point at once.
                    Comm.Transaction.Commit();
                    continue;
                }
                catch (Exception ex)
                {
                    if (Comm.Transaction != null)
                    {
                        Comm.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (sqlcon.State == ConnectionState.Open)
                    {
                        sqlcon.Close();
                    }
                    sqlcon.Dispose();
                }

            }
            // Returns one JSON array covering the documents created for every work point.
            var resultstr = JsonConvert.SerializeObject(metl);
            return resultstr;
        }

        /// <summary>
        /// 生成销售出库单--导入发货通知单
        /// </summary>
        /// <param name="Bills"></param>
        /// <returns></returns>
        public string CerateSalesDeliveryNoticeout(List<LANTAVIASalesDeliveryNoticeout> Bills)
        {
            // Holds the rows of each return header as it is re-read after insertion.
            System.Data.DataTable dataTable;
            System.Data.DataTable metl = null;
            SqlConnection sqlcon = new SqlConnection();
            SqlCommand Comm = new SqlCommand();
            VouchKey key = new VouchKey();
            // An empty list is rejected before any connection is opened. Unlike the other create
            // method, the bills are not logged here.
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            // Same per-work-point grouping and transaction handling as the other create method.
            var workpoints = Bills.Select(t => t.WorkPoint).Distinct().ToList();

            foreach (var item in workpoints)
            {
                try
                {
                    sqlcon = new SqlConnection(DBHelper.ConnectionStringFor(connString, item));
                    sqlcon.Open();
                    SqlTransaction trans = sqlcon.BeginTransaction();
                    Comm = new SqlCommand();
                    Comm.Transaction = trans;
                    Comm.Connection = sqlcon;
                    // Each info describes a return against an existing dispatch document,
                    // identified by SDNCode.
                    foreach (LANTAVIASalesDeliveryNoticeout info in Bills)
                    {
                        string sql = "";
                        // Only infos of the current work point are processed in this pass.
                        if (item == info.WorkPoint)
                        {
                            LANTAVIAUserInfo userinfo = new LANTAVIAUserInfo();
                            userinfo = DBHelper.GetPersonInfo(info.User, Comm);
                            // Same as in the other method: the second '_'-separated part of
                            // WorkPoint, and an IndexOutOfRangeException if there is no '_'.
                            string ERPDB = info.WorkPoint.Split('_')[1];

                            int ODetailsnum = 0;
                            // The detail count is passed to GetAllCode so that ids can be returned
                            // for the header and its details.
                            ODetailsnum = info.details.Count();
                            // Uses the separate configuration value, which must split into at
                            // least three parts.
                            var CRN = CRNALLout.Split('~');
                            var CRN08 = CRN[0];
                            var CRN05 = CRN[1];
                            var CRN05OUT = CRN[2];
                            // The card number from the second part drives both the template lookup
                            // and the document-code lookup below.
                            string CardID = DBHelper.GetCardNumber(CRN05, Comm);
                            // The result is bound to @iVTid of the new header.
                            string b = DBHelper.GetDefaultTemplate(CardID, Comm);
                            DateTime time = System.DateTime.Now;
                            // The third configured part, not a fixed name, selects the id sequence
                            // here.
                            Dictionary<string, int> chcode = DBHelper.GetAllCode(ERPDB ?? "", CRN05OUT, ODetailsnum.ToString() ?? "", info.WorkPoint, Comm);
                            // Ids follow the same pattern as the other method: the header gets
                            // iFatherId, and details count down from iChildId.
                            int iFatherId = Convert.ToInt32(chcode["iFatherId"].ToString());
                            int iChildId = Convert.ToInt32(chcode["iChildId"].ToString());
                            DateTime dateTime = System.DateTime.Now;
                            // The new document code is generated for the looked-up card number.
                            string ASN = DBHelper.GetAllRDCode(CardID, time.ToString() ?? "", "admin", "", info.WorkPoint, Comm);

                            #region 插入表头
                            // Copies the header of the existing dispatch document whose cDLCode
                            // equals SDNCode. bReturnFlag is set to 1, cVerifier and cMaker are
                            // both set to the operator, dverifydate and dDate get today's date as
                            // yyyy-mm-dd text, and bneedbill is set to 0. Most other columns are
                            // copied unchanged.
                            sql = string.Format(@"INSERT INTO  dbo.DispatchList
                                (DLID,cDLCode,cVouchType,cSTCode,dDate,cRdCode,cDepCode,cPersonCode,SBVID,cSBVCode,cSOCode,cCusCode,cPayCode,cSCCode,cShipAddress,
cexch_name,iExchRate,iTaxRate,bFirst,bReturnFlag,bSettleAll,cMemo,cDefine1,cDefine2,cDefine3,cDefine4,cDefine5,cDefine6,cDefine7,cDefine8,
cDefine9,cDefine10,cVerifier,cMaker,iNetLock,iSale,cCusName,iVTid,cBusType,cAccounter,cCreChpName,cDefine11,cDefine12,cDefine13,cDefine14,
cDefine15,cDefine16,bIAFirst,ioutgolden,cgatheringplan,dCreditStart,dGatheringDate,icreditdays,bCredit,caddcode,iverifystate,ireturncount,iswfcontrolled,icreditstate,
bARFirst,cmodifier,dmoddate,dverifydate,ccusperson,dcreatesystime,dverifysystime,csvouchtype,iflowid,bsigncreate,bcashsale,cgathingcode,cChanger,cChangeMemo,outid,
bmustbook,cBookDepcode,cBookType,bSaUsed,bneedbill,baccswitchflag,iPrintCount,ccuspersoncode,cSourceCode,bsaleoutcreatebill,cCurrentAuditor,csscode,cinvoicecompany,fEBweight,
cEBweightUnit,cEBExpressCode,iEBExpressCoID,SeparateID,bNotToGoldTax,cEBTrnumber,cEBBuyer,cEBBuyerNote,ccontactname,cEBprovince,cEBcity,cEBdistrict,cmobilephone,
cInvoiceCusName,cweighter,dweighttime,cPickVouchCode,cGCRouteCode,cbcode,dhclosedate,dhclosesystime
)
                                    SELECT 
                                   @DLID,@cDLCode,@cVouchType,cSTCode,CONVERT(NVARCHAR(10),GETDATE(),23),cRdCode,cDepCode,cPersonCode,SBVID,cSBVCode,cSOCode,cCusCode,cPayCode,cSCCode,cShipAddress,
cexch_name,iExchRate,iTaxRate,bFirst,1,bSettleAll,cMemo,cDefine1,cDefine2,cDefine3,cDefine4,cDefine5,cDefine6,cDefine7,cDefine8,
cDefine9,cDefine10,@cMaker,@cMaker,iNetLock,iSale,cCusName,@iVTid,cBusType,cAccounter,cCreChpName,cDefine11,cDefine12,cDefine13,cDefine14,
cDefine15,cDefine16,bIAFirst,ioutgolden,cgatheringplan,dCreditStart,dGatheringDate,icreditdays,bCredit,caddcode,iverifystate,ireturncount,iswfcontrolled,icreditstate,
bARFirst,cmodifier,dmoddate,CONVERT(NVARCHAR(10),GETDATE(),23),ccusperson,GETDATE(),GETDATE(),csvouchtype,iflowid,bsigncreate,bcashsale,cgathingcode,cChanger,cChangeMemo,outid,
bmustbook,cBookDepcode,cBookType,bSaUsed,0,baccswitchflag,iPrintCount,ccuspersoncode,cSourceCode,bsaleoutcreatebill,cCurrentAuditor,csscode,cinvoicecompany,fEBweight,
cEBweightUnit,cEBExpressCode,iEBExpressCoID,SeparateID,bNotToGoldTax,cEBTrnumber,cEBBuyer,cEBBuyerNote,ccontactname,cEBprovince,cEBcity,cEBdistrict,cmobilephone,
cInvoiceCusName,cweighter,dweighttime,cPickVouchCode,cGCRouteCode,cbcode,dhclosedate,dhclosesystime
                                  FROM DispatchList a
                                    where a.cDLCode =@cSDNCode");
                            // Parameters left from the previous info are cleared before binding
                            // this header.
                            Comm.Parameters.Clear();
                            Comm.Parameters.Add(new SqlParameter("@DLID", iFatherId));
                            Comm.Parameters.Add(new SqlParameter("@cDLCode", ASN));
                            // The voucher type is written as the text "5".
                            Comm.Parameters.Add(new SqlParameter("@cVouchType", "5"));
                            Comm.Parameters.Add(new SqlParameter("@cMaker", userinfo.UserName));
                            Comm.Parameters.Add(new SqlParameter("@iVTid", b));
                            // Selects the source document by its code. An unknown code inserts
                            // nothing and fails the check below.
                            Comm.Parameters.Add(new SqlParameter("@cSDNCode", info.SDNCode));
                            Comm.CommandText = sql;
                            try
                            {
                                // Zero affected rows aborts this work point through the wrapped
                                // exception below.
                                if (Comm.ExecuteNonQuery() <= 0)
                                {
                                    log.Error("生成销售出库单表头失败，受影响行数<=0；");
                                    throw new Exception("生成销售出库单表头失败，受影响行数<=0；");
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Error("生成销售出库单表头失败！销售订单号：" + info.SDNCode + "；异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                                throw new Exception("生成销售出库单表头失败！销售订单号：" + info.SDNCode + "；异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                            }
                            #endregion

                            #region 插入表体

                            foreach (LANTAVIASalesDeliveryNoticeouts detail in info.details)
                            {
                                // Copies the DispatchLists row reached through the rdrecords32 row
                                // whose AutoID is @iCorID, joined on iDLsID. That rdrecords32
                                // AutoID is stored in isaleoutid, the same id goes into iCorID,
                                // and fOutQuantity, fOutNum and iRetQuantity start at 0.
                                sql = string.Format(@"INSERT INTO  dbo.DispatchLists
                                (AutoID,DLID,iCorID,cWhCode,cInvCode,iQuantity,iNum,iBatch,cBatch,bSettleAll,cMemo,cFree1,cFree2,iTB,dvDate,TBQuantity,TBNum,
iSOsID,iDLsID,KL,KL2,cInvName,iTaxRate,cDefine22,cDefine23,cDefine24,cDefine25,cDefine26,cDefine27,fOutQuantity,fOutNum,cItemCode,cItem_class,fSaleCost,
fSalePrice,cVenAbbName,cItemName,cItem_CName,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,bIsSTQc,iInvExchRate,cUnitID,cCode,iRetQuantity,fEnSettleQuan,
fEnSettleSum,iSettlePrice,cDefine28,cDefine29,cDefine30,cDefine31,cDefine32,cDefine33,cDefine34,cDefine35,cDefine36,cDefine37,dMDate,bGsp,cGspState,
cSoCode,iPPartSeqID,iPPartID,iPPartQty,cContractID,cContractTagCode,cContractRowGuid,iMassDate,cMassUnit,bQANeedCheck,bQAUrgency,bQAChecking,bQAChecked,
iQAQuantity,iQANum,cCusInvCode,cCusInvName,fsumsignquantity,fsumsignnum,cbaccounter,bcosting,cordercode,iorderrowno,fcusminprice,icostquantity,icostsum,ispecialtype,
cvmivencode,iexchsum,imoneysum,irowno,iExpiratDateCalcu,dExpirationdate,cExpirationdate,cbatchproperty1,cbatchproperty2,cbatchproperty3,cbatchproperty4,
cbatchproperty5,cbatchproperty6,cbatchproperty7,cbatchproperty8,cbatchproperty9,cbatchproperty10,dblPreExchMomey,dblPreMomey,idemandtype,cdemandcode,cdemandmemo,cdemandid,idemandseq,
cvencode,cReasonCode,cInvSN,iInvSNCount,bsignover,bneedloss,isaleoutid
)
       SELECT 
       @AutoID,@DLID,@iCorID,cWhCode,@cInvCode,@iQuantity,@iNum,iBatch,cBatch,bSettleAll,cMemo,cFree1,cFree2,iTB,dvDate,TBQuantity,TBNum,
iSOsID,@AutoID,KL,KL2,cInvName,iTaxRate,cDefine22,cDefine23,cDefine24,cDefine25,cDefine26,cDefine27,0,0,cItemCode,cItem_class,fSaleCost,
fSalePrice,cVenAbbName,cItemName,cItem_CName,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,bIsSTQc,iInvExchRate,cUnitID,cCode,0,fEnSettleQuan,
fEnSettleSum,iSettlePrice,cDefine28,cDefine29,cDefine30,cDefine31,cDefine32,cDefine33,cDefine34,cDefine35,cDefine36,cDefine37,dMDate,bGsp,cGspState,
cSoCode,iPPartSeqID,iPPartID,iPPartQty,cContractID,cContractTagCode,cContractRowGuid,iMassDate,cMassUnit,bQANeedCheck,bQAUrgency,bQAChecking,bQAChecked,
iQAQuantity,iQANum,cCusInvCode,cCusInvName,fsumsignquantity,fsumsignnum,cbaccounter,bcosting,cordercode,iorderrowno,fcusminprice,icostquantity,icostsum,ispecialtype,
cvmivencode,iexchsum,imoneysum,irowno,iExpiratDateCalcu,dExpirationdate,cExpirationdate,cbatchproperty1,cbatchproperty2,cbatchproperty3,cbatchproperty4,
cbatchproperty5,cbatchproperty6,cbatchproperty7,cbatchproperty8,cbatchproperty9,cbatchproperty10,dblPreExchMomey,dblPreMomey,idemandtype,cdemandcode,cdemandmemo,cdemandid,idemandseq,
cvencode,cReasonCode,cInvSN,iInvSNCount,bsignover,bneedloss,b.AutoID
                                    FROM DispatchLists a
left join (select AutoID,iDLsID from rdrecords32) b on a.iDLsID=b.iDLsID
                                    where b.AutoID =@iCorID");
                                // Parameters are rebuilt for every detail because the command is
                                // reused.
                                Comm.Parameters.Clear();
                                Comm.Parameters.Add(new SqlParameter("@AutoID", iChildId));
                                Comm.Parameters.Add(new SqlParameter("@DLID", iFatherId));
                                // SDNDetailID is the rdrecords32 AutoID used to locate the source
                                // dispatch row.
                                Comm.Parameters.Add(new SqlParameter("@iCorID", detail.SDNDetailID));
                                Comm.Parameters.Add(new SqlParameter("@cInvCode", detail.InvCode));
                                // Quantities are stored negated, so a return of 5 is written as
                                // -5.
                                Comm.Parameters.Add(new SqlParameter("@iQuantity", -detail.Quantity));
                                // A zero amount stores NULL in iNum.
                                if (detail.Amount == 0.00M)
                                {
                                    Comm.Parameters.Add(new SqlParameter("@iNum", System.DBNull.Value));
                                }
                                else
                                {
                                    // The amount is first rounded to two places as text and then
                                    // negated, so 2.5 is written as -2.50.
                                    Comm.Parameters.Add(new SqlParameter("@iNum", -Convert.ToDecimal(detail.Amount.ToString("0.00"))));
                                }
                                // The row number comes straight from the input sequence.
                                Comm.Parameters.Add(new SqlParameter("@irowno", detail.Sequence));
                                Comm.CommandText = sql;
                                try
                                {
                                    // Zero affected rows means no dispatch row is linked to that
                                    // rdrecords32 id.
                                    if (Comm.ExecuteNonQuery() <= 0)
                                    {
                                        log.Error("生成销售出库单表体失败，受影响行数<=0；");
                                        throw new Exception("生成销售出库单表体失败，受影响行数<=0；");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Error("生成销售出库单表体失败！销售订单号：" + info.SOCode + "；异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                                    throw new Exception("生成销售出库单表体失败！销售订单号：" + info.SOCode + "；异常：" + ex.Message + "；SQL：\r\n" + sql, ex);
                                }

                                // After the return row is inserted, the returned quantity is added
                                // to the source dispatch row's iRetQuantity.
                                Comm.Parameters.Clear();
                                Comm.Parameters.Add(new SqlParameter("@SDNDetailID", (object)detail.SDNDetailID ?? DBNull.Value));
                                // The quantity is positive here, unlike the negated quantity in
                                // the inserted row. A NULL iRetQuantity counts as 0.
                                sql = @"UPDATE a SET a.iRetQuantity=ISNULL(a.iRetQuantity,0)+" + detail.Quantity.ToString() + @"
                                 FROM DispatchLists a
                                left join rdrecords32 b on a.iDLsID=b.iDLsID
                                WHERE b.AutoID=@SDNDetailID";
                                // The third argument is the message text used by DBHelper when the
                                // update fails.
                                DBHelper.CmdExecuteNonQuery(sql, Comm, "回写发货单退货数量失败！");

                                // Lowers the order row's delivered secondary quantity, delivered
                                // quantity and fVeriDispQty by the returned values. The order row
                                // is reached from the rdrecords32 row through the dispatch row;
                                // for example, 10 delivered minus 3 returned leaves 7.
                                sql = @"UPDATE a SET a.iFHNum=ISNULL(a.iFHNum,0)-" + detail.Amount.ToString() + ",a.iFHQuantity=ISNULL(a.iFHQuantity,0)-"
                                    + detail.Quantity.ToString() + ",a.fVeriDispQty=ISNULL(a.fVeriDispQty,0)-" + detail.Quantity.ToString() + @"
                                FROM dbo.SO_SODetails a LEFT JOIN dbo.DispatchLists b ON a.iSOsID=b.iSOsID
                                left join rdrecords32 c on c.iDLsID=b.iDLsID
                                WHERE c.AutoID=@SDNDetailID";
                                // This runs after the return write-back, and both run inside the
                                // same transaction as the insert.
                                DBHelper.CmdExecuteNonQuery(sql, Comm, "回写销售订单累计发货数量失败！");
                                // Moves to the next reserved child id for the next return detail.
                                iChildId--;
                            }
                            #endregion

                            #region 返回总表
                            // Re-reads the new return header with its details, customer name and
                            // department name.
                            sql = @"
                           select a.DLID  ,a.cDLCode ,a.cCusCode,c.cCusName,a.cDepCode ,
                             d.cDepName,b.cordercode ,a.cMaker ,a.dcreatesystime ,
                             b.AutoID ,b.irowno,b.cInvCode ,b.iQuantity ,b.iNum ,b.iSOsID 
                             FROM dbo.DispatchList a 
                             INNER JOIN dbo.DispatchLists b ON a.DLID = b.DLID
                             LEFT JOIN dbo.Customer c ON a.cCusCode = c.cCusCode
							 left join Department d on a.cDepCode=d.cDepCode  WHERE a.DLID = '{0}' ";
                            // iFatherId is an int formatted into the quoted literal.
                            sql = string.Format(sql, iFatherId);
                            dataTable = DBHelper.SQlReturnData(sql, Comm);
                            if (metl == null)
                            {
                                metl = dataTable;
                            }
                            else
                            {
                                metl.Merge(dataTable);
                            }
                            Comm.CommandType = CommandType.Text;
                            Comm.Parameters.Clear();
                            #endregion
                        }
                    }
                    // Commits every return created for this work point.
                    Comm.Transaction.Commit();
                    continue;
                }
                catch (Exception ex)
                {
                    if (Comm.Transaction != null)
                    {
                        Comm.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (sqlcon.State == ConnectionState.Open)
                    {
                        sqlcon.Close();
                    }
                    sqlcon.Dispose();
                }
            }
            // Returns one JSON array of all rows created across work points.
            var resultstr = JsonConvert.SerializeObject(metl);
            return resultstr;
        }


        /// <summary>
        /// 审核销售发货单
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public string Approve(List<LANTAVIASalesDeliveryNotice> infos)
        {
            List<LANTAVIASalesDeliveryNotice> users = new List<LANTAVIASalesDeliveryNotice>();
            string ID = "";
            // An empty list is rejected before any connection is opened.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string userGUIDs = string.Empty;
            SqlConnection sqlcon = new SqlConnection();
            SqlCommand Comm = new SqlCommand();
            string sql = string.Empty;

            // Each work point's approvals commit together and are rolled back together on failure.
            var workpoints = infos.Select(t => t.WorkPoint).Distinct().ToList();
            foreach (var item in workpoints)
            {
                try
                {
                    sqlcon = new SqlConnection(DBHelper.ConnectionStringFor(connString, item));
                    sqlcon.Open();
                    SqlTransaction trans = sqlcon.BeginTransaction();
                    Comm = new SqlCommand();
                    Comm.Transaction = trans;
                    Comm.Connection = sqlcon;
                    foreach (LANTAVIASalesDeliveryNotice info in infos)
                    {
                        if (item == info.WorkPoint)
                        {
                            LANTAVIAUserInfo userinfo = new LANTAVIAUserInfo();
                            //获取操作人
                            userinfo = DBHelper.GetPersonInfo(info.User, Comm);
                            // The same lower bound on MTime as in Get is enforced, though MTime is
                            // not written by this method.
                            if (info.MTime < new DateTime(2000, 1, 1))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }
                            // Parameters left from the previous info are cleared first.
                            Comm.Parameters.Clear();
                            // The operator's resolved UserName is recorded as verifier. A null
                            // name is written as DBNull.
                            Comm.Parameters.Add(new SqlParameter("@cMaker", (object)userinfo.UserName ?? DBNull.Value));
                            // The header is matched by the ID carried on the info.
                            Comm.Parameters.Add(new SqlParameter("@DLID", (object)info.ID ?? DBNull.Value));
                            // dverifysystime gets GETDATE() converted with style 112 (yyyymmdd
                            // text), while dverifydate gets the full GETDATE() value.
                            DBHelper.CmdExecuteNonQuery(@"UPDATE  DispatchList SET cVerifier =@cMaker ,
                            dverifysystime =CONVERT(VARCHAR(50),GETDATE(),112),dverifydate =GETDATE() WHERE DLID=@DLID", Comm, "未查询到对应数据！");
                            Comm.CommandType = CommandType.Text;
                            Comm.Parameters.Clear();
                        }
                    }
                    // Commits all approvals for this work point.
                    Comm.Transaction.Commit();
                    continue;
                }
                catch (Exception ex)
                {
                    if (Comm.Transaction != null)
                    {
                        Comm.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (sqlcon.State == ConnectionState.Open)
                    {
                        sqlcon.Close();
                    }
                    sqlcon.Dispose();
                }
            }
            return ID;
        }

        /// <summary>
        /// 删除销售发货单
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public string Delete(List<LANTAVIASalesDeliveryNotice> infos)
        {
            List<LANTAVIASalesDeliveryNotice> users = new List<LANTAVIASalesDeliveryNotice>();
            // An empty list is rejected before any connection is opened.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string userGUIDs = string.Empty;
            SqlConnection sqlcon = new SqlConnection();
            SqlCommand Comm = new SqlCommand();
            string sql = string.Empty;

            var workpoints = infos.Select(t => t.WorkPoint).Distinct().ToList();
            // Deletes for one work point commit together and are rolled back together on failure.
            foreach (var item in workpoints)
            {
                try
                {
                    sqlcon = new SqlConnection(DBHelper.ConnectionStringFor(connString, item));
                    sqlcon.Open();
                    SqlTransaction trans = sqlcon.BeginTransaction();
                    Comm = new SqlCommand();
                    Comm.Transaction = trans;
                    Comm.Connection = sqlcon;
                    foreach (LANTAVIASalesDeliveryNotice info in infos)
                    {
                        if (item == info.WorkPoint)
                        {
                            // MTime is validated as in Get, though it is not used by the delete.
                            if (info.MTime < new DateTime(2000, 1, 1))
                            {
                                throw new Exception("请输入正确的操作时间：" + info.MTime.ToString());
                            }
                            Comm.Parameters.Clear();
                            // The single @DLID parameter serves both statements in the batch
                            // below.
                            Comm.Parameters.Add(new SqlParameter("@DLID", (object)info.ID ?? DBNull.Value));
                            // Deletes the header and then its detail rows in one batch. Both run
                            // inside the work point's transaction, so a rollback restores both.
                            DBHelper.CmdExecuteNonQuery(@" DELETE  DispatchList WHERE DLID=@DLID DELETE  DispatchLists WHERE DLID=@DLID", Comm, "未查询到对应数据！");
                            Comm.CommandType = CommandType.Text;
                            Comm.Parameters.Clear();
                        }
                    }
                    // Commits all deletes for this work point.
                    Comm.Transaction.Commit();
                    continue;
                }
                catch (Exception ex)
                {
                    if (Comm.Transaction != null)
                    {
                        Comm.Transaction.Rollback();
                    }
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (sqlcon.State == ConnectionState.Open)
                    {
                        sqlcon.Close();
                    }
                    sqlcon.Dispose();
                }
            }
            return userGUIDs;
        }


        /// <summary>
        /// Builds two strings: one line per bill with its ID, user and work point, and one line per
        /// detail with its quantity. They are logged as two separate Info entries, so detail
        /// quantities from different bills follow each other and can be matched to bills only by
        /// counting. A bill with null details throws NullReferenceException.
        /// </summary>
        private void LogInfo(List<LANTAVIASalesDeliveryNotice> Bills)
        {
            string Belog = string.Empty;
            string blog = string.Empty;
            foreach (LANTAVIASalesDeliveryNotice items in Bills)
            {
                // One header line per bill, each prefixed with a line break.
                Belog += "\r\n 表头主键ID：" + items.ID + "，用户：" + items.User + "，站点：" + items.WorkPoint;
                foreach (LANTAVIASalesDeliveryNotices detail in items.details)
                {
                    // Only the quantity is logged for each detail row.
                    blog += "\r\n 表体主键ID：数量：" + detail.Quantity;
                }
            }

            // Both entries are written even when the list produced empty strings.
            log.Info(Belog);
            log.Info(blog);
        }

    }
}
