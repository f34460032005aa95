/*
 * Posts form-conversion vouchers into an ERP database and returns what was saved as JSON. Create
 * groups the incoming bills by WorkPoint and opens one connection and one transaction per group,
 * so all bills of a group commit or roll back together. For each bill it writes an AssemVouch
 * header, an outbound RdRecord09 header and an inbound RdRecord08 header. Each detail then gets an
 * AssemVouchs row plus a row in one of the two record tables, with an optional stock update. The
 * saved header and detail rows are read back, merged across bills and converted to JSON.
 * Numbering, templates, users and stock updates come from DBHelper and run on the one shared
 * command, so every statement joins the open transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Data.SqlClient;
using System.Data;
using BrilaTro.Common;
using BrilaTro.Entity;
using BrilaTro;
using log4net;
using System.Reflection;
namespace BrilaTro.DataProject
{
    /// <summary>
    /// Has no instance state: Create reads only the static configuration fields below, so one
    /// instance can post any number of batches.
    /// </summary>
    public class CreateAssemVouch
    {
        /// <summary>
        /// Class logger, written to when a batch rule fails and when any exception is caught in
        /// Create.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        static string connString = ConfigurationManager.AppSettings["ERPConnStr"];   //read the ERPConnStr information in the Web.config file

        static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];

        /// <summary>
        /// When this is "1", the stock updates below also pass each detail's Amount (negated for
        /// outbound rows); otherwise they pass 0.
        /// </summary>
        static string iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];

        /// <summary>
        /// A '~'-separated list that must have at least seven entries, read by index 0 to 6 in
        /// Create; fewer entries throw IndexOutOfRangeException inside the try, so the group is
        /// rolled back.
        /// </summary>
        static string CRNALL = ConfigurationManager.AppSettings["AssemCRDNAME"];

        static string IsTimeREP = ConfigurationManager.AppSettings["IsTimeREP"];                 //是否需要根据入库时间来修改期间

        /// <summary>
        /// Parsed with Convert.ToDateTime at each use, and only when IsTimeREP is "1"; a value that
        /// does not parse throws and rolls back the group being saved.
        /// </summary>
        static string TimeREP = ConfigurationManager.AppSettings["TimeREP"];
 
        /// <summary>
        /// Saves every bill in Bills and returns the JSON built from the saved rows. A failure in a
        /// later WorkPoint group rolls back only that group; groups already committed stay written,
        /// and the caller gets an exception carrying only the message.
        /// </summary>
        public string Create(List<LANTAVIAAssemVouch> Bills)
        {
            // These first objects are only placeholders; each WorkPoint group replaces SqlCon and
            // SqlCom before use, and DS collects the read-back rows of every bill.
            SqlConnection SqlCon = new SqlConnection();
            SqlCommand SqlCom = new SqlCommand();
            DataSet DS = null;
            string str = "";

            // An empty list is refused before any connection opens; a null list throws
            // NullReferenceException on Count instead.
            if (Bills.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string sql = "";
            int ccount = 0;
            LANTAVIAAssemVouch Element;
            // One pass per distinct WorkPoint, in first-seen order; bills sharing a WorkPoint
            // share the connection and transaction opened below.
            foreach (string cEntityKey in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    // The connection string is built from ERPConnStr and the WorkPoint key, so
                    // each group may target its own database.
                    SqlCon = new SqlConnection(DBHelper.ConnectionStringFor(connString, cEntityKey));
                    SqlCon.Open();
                    // Every statement for this group runs on SqlCom with this transaction
                    // attached; the commit comes only after all bills of the group are written.
                    SqlTransaction sqlTran = SqlCon.BeginTransaction();
                    SqlCom = new SqlCommand();
                    SqlCom.Transaction = sqlTran;
                    SqlCom.Connection = SqlCon;
                    // Scans the whole list on each group pass and handles only the bills whose
                    // WorkPoint matches the current key, keeping list order.
                    for (int i = 0; i < Bills.Count; i++)
                    {
                        Element = Bills[i];
                        str = "";
                        if (cEntityKey == Element.WorkPoint)
                        {
                            // The WorkPoint must contain '_', or indexing [1] throws. The part
                            // after the first '_' is kept in a local ERPDB for this slip only.
                            string ERPDB = Element.WorkPoint.Split('_')[1];
                            // Entries 0 and 1 feed GetRDCode, entries 2, 4 and 5 feed
                            // GetCardNumber, and entries 3 and 6 feed GetAllCode below.
                            string[] cr = CRNALL.Split('~');
                            string crd1 = cr[0];
                            string crd2 = cr[1];
                            string cr1 = cr[2];
                            string cr2 = cr[3];
                            string cr3 = cr[4];
                            string cr4 = cr[5];
                            string cr5 = cr[6];
                            // AVCode, ORDCode and IRDCode identify the conversion voucher, the
                            // inbound record and the outbound record; each is used both for
                            // numbering and for its default template.
                            string AVCode = DBHelper.GetCardNumber(cr1, SqlCom);        //取k3中转换单的单据号
                            string ORDCode = DBHelper.GetCardNumber(cr3, SqlCom);       //取K3中的其他入库
                            string IRDCode = DBHelper.GetCardNumber(cr4, SqlCom);       //取k3中的其他出库
                            // Note the pairing used below: RDCodeOut goes to cIRdCode on the
                            // header and to the inbound record's cRdCode, while RDCodeIn goes to
                            // cORdCode and to the outbound record's cRdCode.
                            string RDCodeOut = DBHelper.GetRDCode(crd1, SqlCom);
                            string RDCodeIn = DBHelper.GetRDCode(crd2, SqlCom);

                            LANTAVIAUserInfo UserInfo = new LANTAVIAUserInfo();
                            // The user record fetched for Element.User replaces the empty one; its
                            // UserName becomes maker, verifier and handler on every row written
                            // for this bill.
                            UserInfo = DBHelper.GetPersonInfo(Element.User, SqlCom);

                            string RDIVTID = DBHelper.GetDefaultTemplate(AVCode, SqlCom);

                            ccount = Element.details.Count();
                            // Asks for IDs sized to the number of details; iFatherId becomes the
                            // header ID and iChildId the first detail autoID, which the detail
                            // loop lowers by one per row.
                            Dictionary<string, int> dic = DBHelper.GetAllCode(ERPDB, cr2, ccount.ToString(), Element.WorkPoint, SqlCom);
                            // A missing key throws KeyNotFoundException, caught by the catch
                            // below, which rolls back the group.
                            int ID = Convert.ToInt32(dic["iFatherId"].ToString());
                            int autoID = Convert.ToInt32(dic["iChildId"].ToString());
                            // dateCreated only feeds code generation; the dates stored on the
                            // vouchers come from the @GETDATE rule further down.
                            DateTime dateCreated = DateTime.Now;
                            // The code comes from AVCode and the creation time under a fixed
                            // "admin" user argument.
                            string cAVCode = DBHelper.GetAllRDCode(AVCode, dateCreated.ToString(), "admin", "", Element.WorkPoint, SqlCom);     //自动生成转换单最大值
                            int Ccount = 0;
                            // Loops until no AssemVouch row already carries cAVCode; each hit asks
                            // GetAllRDCode again with the same inputs, so the loop ends only once
                            // a free code comes back.
                            while (Ccount == 0)     //保证编号不重复
                            {
                                sql = "SELECT *  FROM dbo.AssemVouch WHERE cAVCode='" + cAVCode + "'";
                                DataTable cAVCodeT = DBHelper.SQlReturnData(sql, SqlCom);
                                if (cAVCodeT != null && cAVCodeT.Rows.Count > 0)
                                {
                                    cAVCode = DBHelper.GetAllRDCode(AVCode, dateCreated.ToString(), "admin", "", Element.WorkPoint, SqlCom);     //自动生成转换单最大值
                                }
                                else
                                {
                                    Ccount++;
                                }
                            }

                            // Header is stored as already verified: cVerifyPerson reuses @cMaker,
                            // and the verify date and time come from the same @GETDATE. Date
                            // columns use CONVERT style 23, keeping only the yyyy-mm-dd part,
                            // while dnmaketime and dnverifytime take the full value.
                            sql = @"INSERT INTO AssemVouch 
                            (cAVCode,cVouchType,dAVDate,cDepCode,cIRdCode,cORdCode,cMaker,iNetLock,
                            ID,bTransFlag,VT_ID,cVerifyPerson,dVerifyDate,cAVMemo,
                            dnmaketime,dnverifytime,iPrintCount,ctransflag)
                            VALUES
                            (@cAVCode,'15',CONVERT(NVARCHAR(10),@GETDATE,23),@cDepCode,@cIRdCode,@cORdCode,@cMaker,0,
                            @ID,'0',@VT_ID,@cMaker,CONVERT(NVARCHAR(10),@GETDATE,23),@cAVMemo,
                            @GETDATE,@GETDATE,0,1)
                             ";
                            // The same command object carries every statement, so parameters left
                            // from the previous statement must be cleared before new ones are
                            // added.
                            SqlCom.Parameters.Clear();
                            SqlCom.Parameters.Add(new SqlParameter("@cAVCode", cAVCode.ToString()));
                            SqlCom.Parameters.Add(new SqlParameter("@cDepCode", Element.DepCode));
                            SqlCom.Parameters.Add(new SqlParameter("@cMaker", UserInfo.UserName));
                            // A null memo is stored as an empty string, and the two record headers
                            // later copy this memo from the saved header.
                            SqlCom.Parameters.Add(new SqlParameter("@cAVMemo", Element.cMemo == null ? "" : Element.cMemo));
                            SqlCom.Parameters.Add(new SqlParameter("@cIRdCode", RDCodeOut));
                            SqlCom.Parameters.Add(new SqlParameter("@cORdCode", RDCodeIn));
                            SqlCom.Parameters.Add(new SqlParameter("@ID", ID));
                            SqlCom.Parameters.Add(new SqlParameter("@VT_ID", RDIVTID));
                            // Picks the @GETDATE value shared by the date columns; the same
                            // three-way choice is repeated for both record headers below.
                            if (IsTimeREP == "1")      //如果启用根据不同前端单据日期来设置期间，则使用入库单单据日期时间，否则使用当前时间
                            {
                                // Both the year and the month are compared.
                                if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)     //如果入库单月份等于当前月份，则取小的时间判断就可以了
                                {
                                    // Only the current month reaches here: an earlier TimeREP
                                    // moves forward, a later one falls back to the current time.
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)   //如果入库单月份时间小于当前月份时间
                                    {
                                        // Moves to the first day of the next month and keeps
                                        // TimeREP's time of day: a TimeREP on day 17 gives
                                        // AddDays(1 - 17), so day 1, then AddMonths(1). Unlike the
                                        // other branches, this passes a DateTime value rather than
                                        // a formatted string.
                                        SqlCom.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                    }
                                    else   //大于的情况
                                    {
                                        // The string form is converted by SQL Server, and the
                                        // style-23 CONVERT in the insert keeps only its date part.
                                        SqlCom.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }
                                else
                                {
                                    // A TimeREP in an earlier period, including an earlier year,
                                    // uses the current time. A later one is used as it stands.
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)    //如果入库单月份竟然小于系统当前的月份，则直接取当前时间
                                    {
                                        SqlCom.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    else    //否则大于
                                    {
                                        SqlCom.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss"))); //以入库单月份为准
                                    }
                                }
                            }
                            else
                            {
                                SqlCom.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            SqlCom.CommandText = sql;
                            // Runs the header insert with the message used if it fails; it has to
                            // come first because both record headers copy cAVMemo and cDepCode
                            // from this row.
                            DBHelper.CmdExecuteNonQuery(sql, SqlCom, "形态转换单表头保存失败！");

                            //其他出库
                            string RDIVTIDout = DBHelper.GetDefaultTemplate(IRDCode, SqlCom);
                            // IDs for the outbound record come from their own GetAllCode call,
                            // also sized by the detail count.
                            Dictionary<string, int> dic1 = DBHelper.GetAllCode(ERPDB, cr5, ccount.ToString(), Element.WorkPoint, SqlCom);
                            int IFatherId = Convert.ToInt32(dic1["iFatherId"].ToString());
                            int IChildId = Convert.ToInt32(dic1["iChildId"].ToString());
                            // The outbound code is built from IRDCode with RDCodeIn, then
                            // left-padded with zeros to ten characters: "123" becomes
                            // "0000000123", and a code already ten or more characters long stays
                            // as it is.
                            string ccccod = DBHelper.GetAllRDCode(IRDCode, dateCreated.ToString(), "admin", RDCodeIn, Element.WorkPoint, SqlCom);
                            ccccod = ccccod.ToString().PadLeft(10, '0');
                            Ccount = 0;
                            // Same retry loop as for the voucher code, checked against RdRecord09
                            // and padded again after each retry.
                            while (Ccount == 0)     //保证编号不重复
                            {
                                sql = "SELECT *  FROM dbo.RdRecord09 WHERE cCode='" + ccccod + "'";
                                DataTable cAVCodeT = DBHelper.SQlReturnData(sql, SqlCom);
                                if (cAVCodeT != null && cAVCodeT.Rows.Count > 0)
                                {
                                    ccccod = DBHelper.GetAllRDCode(IRDCode, dateCreated.ToString(), "admin", RDCodeIn, Element.WorkPoint, SqlCom);
                                    ccccod = ccccod.ToString().PadLeft(10, '0');
                                }
                                else
                                {
                                    Ccount++;
                                }
                            }
                            // Reads from the AssemVouch row saved above by its code, so it inserts
                            // one row when that header exists; bRdFlag '0' with type '09' marks
                            // the outbound record, and VT_ID is the literal '85'.
                            sql = @"INSERT INTO dbo.RdRecord09
                            (ID,bRdFlag,cVouchType,cBusType,cSource,cBusCode,cWhCode,dDate,cCode,cRdCode,
                            cHandler,cMemo,bTransFlag,cMaker,dVeriDate,bpufirst,biafirst,
                            VT_ID,bIsSTQc,bOMFirst,
                            bFromPreYear,bIsComplement,iDiscountTaxType,ireturncount,
                            iverifystate,iswfcontrolled,dnmaketime,dnverifytime,bredvouch,cSourceLs,ctransflag,cDepCode)

                            SELECT @ID,'0','09','转换出库','形态转换',@cBusCode,@cWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRDcode,
                            @cHandler,cAVMemo,'0',@cMaker,CONVERT(NVARCHAR(10),@GETDATE,23),'0','0',
                            '85','0','0','0','0','0','0','0','0',@GETDATE,@GETDATE,'0',null,'1',cDepCode from dbo.AssemVouch WHERE cAVCode='" + cAVCode + @"' ";
                            SqlCom.Parameters.Clear();
                            SqlCom.Parameters.Add(new SqlParameter("@ID", IFatherId));
                            SqlCom.Parameters.Add(new SqlParameter("@cBusCode", cAVCode));
                            SqlCom.Parameters.Add(new SqlParameter("@cWhCode", Element.OutWhCode));
                            SqlCom.Parameters.Add(new SqlParameter("@cCode", ccccod));
                            SqlCom.Parameters.Add(new SqlParameter("@cHandler", UserInfo.UserName));
                            SqlCom.Parameters.Add(new SqlParameter("@cMaker", UserInfo.UserName));
                            SqlCom.Parameters.Add(new SqlParameter("@VT_ID", RDIVTIDout));
                            SqlCom.Parameters.Add(new SqlParameter("@cRDcode", RDCodeIn));
                            // The same date rule as the header is evaluated again; DateTime.Now is
                            // read anew, so a clock-based time can differ slightly from the
                            // header's.
                            if (IsTimeREP == "1")      //如果启用根据不同前端单据日期来设置期间，则使用入库单单据日期时间，否则使用当前时间
                            {
                                if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)     //如果入库单月份等于当前月份，则取小的时间判断就可以了
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)   //如果入库单月份时间小于当前月份时间
                                    {
                                        SqlCom.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                    }
                                    else   //大于的情况
                                    {
                                        SqlCom.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }
                                else
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)    //如果入库单月份竟然小于系统当前的月份，则直接取当前时间
                                    {
                                        SqlCom.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    else    //否则大于
                                    {
                                        SqlCom.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss"))); //以入库单月份为准
                                    }
                                }
                            }
                            else
                            {
                                SqlCom.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            SqlCom.CommandText = sql;
                            DBHelper.CmdExecuteNonQuery(sql, SqlCom, "其他出库单表头保存失败！");
                            //其他入库
                            string RDIVTIDin = DBHelper.GetDefaultTemplate(ORDCode, SqlCom);
                            // The inbound record gets its own GetAllCode call, passed the same
                            // configured entry as the outbound one, so its IDs come from a
                            // separate request.
                            Dictionary<string, int> dic2 = DBHelper.GetAllCode(ERPDB, cr5, ccount.ToString(), Element.WorkPoint, SqlCom);
                            int FatherId = Convert.ToInt32(dic2["iFatherId"].ToString());
                            int ChildId = Convert.ToInt32(dic2["iChildId"].ToString());
                            // The inbound code is built from ORDCode with RDCodeOut and is not
                            // zero-padded.
                            string cccccod = DBHelper.GetAllRDCode(ORDCode, dateCreated.ToString(), "admin", RDCodeOut, Element.WorkPoint, SqlCom);
                            Ccount = 0;
                            // Retries until no RdRecord08 row already carries the code.
                            while (Ccount == 0)     //保证编号不重复
                            {
                                sql = "SELECT *  FROM dbo.RdRecord08 WHERE cCode='" + cccccod + "'";
                                DataTable cAVCodeT = DBHelper.SQlReturnData(sql, SqlCom);
                                if (cAVCodeT != null && cAVCodeT.Rows.Count > 0)
                                {
                                    cccccod = DBHelper.GetAllRDCode(ORDCode, dateCreated.ToString(), "admin", RDCodeOut, Element.WorkPoint, SqlCom);
                                }
                                else
                                {
                                    Ccount++;
                                }
                            }
                            // Mirrors the outbound header with bRdFlag '1', type '08', the bill's
                            // inbound warehouse and the inbound template ID.
                            sql = @"INSERT INTO dbo.RdRecord08
                        (ID,bRdFlag,cVouchType,cBusType,cSource,cBusCode,cWhCode,dDate,cCode,cRdCode,
                        cHandler,cMemo,bTransFlag,cMaker,dVeriDate,bpufirst,biafirst,
                        VT_ID,bIsSTQc,bOMFirst,
                        bFromPreYear,bIsComplement,iDiscountTaxType,ireturncount,
                        iverifystate,iswfcontrolled,dnmaketime,dnverifytime,bredvouch,cSourceLs,ctransflag,cDepCode)

                         SELECT @ID,'1','08','转换入库','形态转换',@cBusCode,@cIWhCode,CONVERT(NVARCHAR(10),@GETDATE,23),@cCode,@cRDcode,
                        @cHandler,cAVMemo,'0',@cMaker,CONVERT(NVARCHAR(10),@GETDATE,23),'0','0',
                        @VT_ID,'0','0','0','0','0','0','0','0',@GETDATE,@GETDATE,'0',null,'1',cDepCode from dbo.AssemVouch WHERE cAVCode='" + cAVCode + "' ";
                            SqlCom.Parameters.Clear();
                            SqlCom.Parameters.Add(new SqlParameter("@ID", FatherId));
                            SqlCom.Parameters.Add(new SqlParameter("@cBusCode", cAVCode));
                            SqlCom.Parameters.Add(new SqlParameter("@cIWhCode", Element.InWhCode));
                            SqlCom.Parameters.Add(new SqlParameter("@cCode", cccccod));
                            SqlCom.Parameters.Add(new SqlParameter("@cHandler", UserInfo.UserName));
                            SqlCom.Parameters.Add(new SqlParameter("@cMaker", UserInfo.UserName));
                            SqlCom.Parameters.Add(new SqlParameter("@VT_ID", RDIVTIDin));
                            SqlCom.Parameters.Add(new SqlParameter("@cRDcode", RDCodeOut));
                            // Third evaluation of the same date rule, this time for the inbound
                            // header.
                            if (IsTimeREP == "1")      //如果启用根据不同前端单据日期来设置期间，则使用入库单单据日期时间，否则使用当前时间
                            {
                                if (Convert.ToDateTime(TimeREP).Year == DateTime.Now.Year && Convert.ToDateTime(TimeREP).Month == DateTime.Now.Month)     //如果入库单月份等于当前月份，则取小的时间判断就可以了
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)   //如果入库单月份时间小于当前月份时间
                                    {
                                        SqlCom.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).AddDays(1 - Convert.ToDateTime(TimeREP).Day).AddMonths(1)));
                                    }
                                    else   //大于的情况
                                    {
                                        SqlCom.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                }
                                else
                                {
                                    if (Convert.ToDateTime(TimeREP) < DateTime.Now)    //如果入库单月份竟然小于系统当前的月份，则直接取当前时间
                                    {
                                        SqlCom.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                                    }
                                    else    //否则大于
                                    {
                                        SqlCom.Parameters.Add(new SqlParameter("@GETDATE", Convert.ToDateTime(TimeREP).ToString("yyyy-MM-dd HH:mm:ss"))); //以入库单月份为准
                                    }
                                }
                            }
                            else
                            {
                                SqlCom.Parameters.Add(new SqlParameter("@GETDATE", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            SqlCom.CommandText = sql;
                            DBHelper.CmdExecuteNonQuery(sql, SqlCom, "其他入库单表头保存失败！");
                            // Row numbers for outbound and inbound detail rows are counted apart:
                            // details typed before, after, before get outbound rows 1 and 2 and
                            // inbound row 1.
                            int iprowno = 0;
                            int irowno = 0;
                            foreach (LANTAVIAAssemVouchs Detail in Element.details)
                            {
                                // All ten free-item values pass through DBHelper.ISCFREE before
                                // anything is written for this detail.
                                DBHelper.ISCFREE(Detail.cFree1, Detail.cFree2, Detail.cFree3,
                                Detail.cFree4, Detail.cFree5, Detail.cFree6,
                                Detail.cFree7, Detail.cFree8, Detail.cFree9,
                                Detail.cFree10, SqlCom);
                                // Batch rule: a batch-managed item needs a non-empty BatchCode and
                                // any other item needs exactly "". A null BatchCode passes the
                                // first check and fails the second, since null is neither equal
                                // nor unequal to "" in the way an empty string is.
                                if (DBHelper.bInvBatch(Detail.InvCode, SqlCom))
                                {
                                    if (Detail.BatchCode == "")
                                    {
                                        log.Error("该物料：" + Detail.InvCode + "已启用批次，请重新填写！");
                                        throw new Exception("该物料：" + Detail.InvCode + "已启用批次，请重新填写！");
                                    }
                                }
                                else
                                {
                                    if (Detail.BatchCode != "")
                                    {
                                        log.Error("该物料：" + Detail.InvCode + "未启用批次，请重新填写！");
                                        throw new Exception("该物料：" + Detail.InvCode + "未启用批次，请重新填写！");
                                    }
                                }
                                string unitCode = "";
                                // Looks up the item's auxiliary unit; no row or an empty unit code
                                // leaves unitCode as "", which later stores null for both the
                                // auxiliary unit and the auxiliary quantity.
                                sql = @"  SELECT     d.iChangRate,c.cCAComUnitCode
                        from  dbo.Inventory  c
LEFT JOIN dbo.ComputationUnit d ON c.cCAComUnitCode = d.cComunitCode
where c.cinvcode=@cInvCode";
                                SqlCom.Parameters.Clear();
                                SqlCom.Parameters.Add(new SqlParameter("@cInvCode", Detail.InvCode ?? ""));

                                DataTable InvUnitCodeT = DBHelper.SQlReturnData(sql, SqlCom);
                                if (InvUnitCodeT != null && InvUnitCodeT.Rows.Count > 0)
                                {
                                    unitCode = InvUnitCodeT.Rows[0]["cCAComUnitCode"].ToString();
                                }

                                // Each detail row carries the header ID and the current autoID;
                                // the record rows below read this row back by autoID, so it must
                                // be written first.
                                sql = @"INSERT INTO dbo.AssemVouchs
                                (ID,cAVCode,bAVType,cWhCode,cInvCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,
                                iAVQuantity,cAVBatch,autoID,bCosting,iExpiratDateCalcu,iAVNum,cItemCode,cAssUnit,
                                irowno,iGroupNO)
                                VALUES(@ID,@cAVCode,@bAVType,@cWhCode,@cInvCode,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10,
                                @iAVQuantity,@cAVBatch,@autoID,0,0,@iAVNum,@cItemCode,@cAssUnit,
                                @irowno,@iGroupNO)";
                                SqlCom.Parameters.Clear();
                                SqlCom.Parameters.Add(new SqlParameter("@ID", ID));
                                SqlCom.Parameters.Add(new SqlParameter("@cAVCode", cAVCode));
                                // The value of Type both goes into bAVType and picks below which
                                // record table gets the extra row.
                                SqlCom.Parameters.Add(new SqlParameter("@bAVType", Detail.Type));
                                SqlCom.Parameters.Add(new SqlParameter("@cWhCode", Detail.WHCode));
                                SqlCom.Parameters.Add(new SqlParameter("@cInvCode", Detail.InvCode));
                                SqlCom.Parameters.Add(new SqlParameter("@iAVQuantity", Detail.Quantity));
                                // The auxiliary quantity is stored only when Amount is non-zero
                                // and an auxiliary unit exists, as text rounded to two decimals:
                                // 3.456 is sent as "3.46".
                                if (Detail.Amount == 0)
                                {
                                    SqlCom.Parameters.Add(new SqlParameter("@iAVNum", DBNull.Value));
                                }
                                else
                                {
                                    if (unitCode != "")//辅计量存在
                                    {
                                        SqlCom.Parameters.Add(new SqlParameter("@iAVNum", Detail.Amount.ToString("0.00")));
                                    }
                                    else
                                    {
                                        SqlCom.Parameters.Add(new SqlParameter("@iAVNum", DBNull.Value));
                                    }
                                }
                                SqlCom.Parameters.Add(new SqlParameter("@cAVBatch", Detail.BatchCode));
                                SqlCom.Parameters.Add(new SqlParameter("@cItemCode", Detail.ProjectCode));
                                SqlCom.Parameters.Add(new SqlParameter("@autoID", autoID));
                                // The voucher row number is taken from Detail.Sequence, while the
                                // record rows use the local counters.
                                SqlCom.Parameters.Add(new SqlParameter("@irowno", Detail.Sequence));
                                if (unitCode != "")
                                {
                                    SqlCom.Parameters.Add(new SqlParameter("@cAssUnit", unitCode));
                                }
                                else
                                {
                                    SqlCom.Parameters.Add(new SqlParameter("@cAssUnit", DBNull.Value));
                                }
                                //自由项
                                SqlCom.Parameters.Add(new SqlParameter("@cFree1", Detail.cFree1));
                                SqlCom.Parameters.Add(new SqlParameter("@cFree2", Detail.cFree2));
                                SqlCom.Parameters.Add(new SqlParameter("@cFree3", Detail.cFree3));
                                SqlCom.Parameters.Add(new SqlParameter("@cFree4", Detail.cFree4));
                                SqlCom.Parameters.Add(new SqlParameter("@cFree5", Detail.cFree5));
                                SqlCom.Parameters.Add(new SqlParameter("@cFree6", Detail.cFree6));
                                SqlCom.Parameters.Add(new SqlParameter("@cFree7", Detail.cFree7));
                                SqlCom.Parameters.Add(new SqlParameter("@cFree8", Detail.cFree8));
                                SqlCom.Parameters.Add(new SqlParameter("@cFree9", Detail.cFree9));
                                SqlCom.Parameters.Add(new SqlParameter("@cFree10", Detail.cFree10));
                                // The free items above go in as given, null included, whereas the
                                // stock lookup below replaces null with "".
                                SqlCom.Parameters.Add(new SqlParameter("@iGroupNO", Detail.GroupNO));

                                SqlCom.CommandText = sql;
                                DBHelper.CmdExecuteNonQuery(sql, SqlCom, "形态转换单表体保存失败！");

                                //其他出库单表体 （转换前）
                                if (Detail.Type == "转换前")
                                {
                                    iprowno = iprowno + 1;
                                    // Stock must exist in the bill's outbound warehouse with the
                                    // same item, batch and all ten free items; a missing row
                                    // throws before anything is written to the record tables.
                                    sql = "SELECT cBatch,iQuantity from CurrentStock WHERE cInvCode=@cInvCode AND cBatch=@cBatch AND cFree1=@cFree1 AND cFree2=@cFree2 AND cFree3=@cFree3 AND cFree4=@cFree4 AND cFree5=@cFree5 AND cFree6=@cFree6 AND cFree7=@cFree7 AND cFree8=@cFree8 AND cFree9=@cFree9 AND cFree10=@cFree10 and cWhCode=@cWhCode";
                                    SqlCom.Parameters.Clear();
                                    SqlCom.Parameters.Add(new SqlParameter("@cInvCode", Detail.InvCode ?? ""));
                                    SqlCom.Parameters.Add(new SqlParameter("@cBatch", Detail.BatchCode ?? ""));
                                    SqlCom.Parameters.Add(new SqlParameter("@cFree1", Detail.cFree1 ?? ""));
                                    SqlCom.Parameters.Add(new SqlParameter("@cFree2", Detail.cFree2 ?? ""));
                                    SqlCom.Parameters.Add(new SqlParameter("@cFree3", Detail.cFree3 ?? ""));
                                    SqlCom.Parameters.Add(new SqlParameter("@cFree4", Detail.cFree4 ?? ""));
                                    SqlCom.Parameters.Add(new SqlParameter("@cFree5", Detail.cFree5 ?? ""));
                                    SqlCom.Parameters.Add(new SqlParameter("@cFree6", Detail.cFree6 ?? ""));
                                    SqlCom.Parameters.Add(new SqlParameter("@cFree7", Detail.cFree7 ?? ""));
                                    SqlCom.Parameters.Add(new SqlParameter("@cFree8", Detail.cFree8 ?? ""));
                                    SqlCom.Parameters.Add(new SqlParameter("@cFree9", Detail.cFree9 ?? ""));
                                    SqlCom.Parameters.Add(new SqlParameter("@cFree10", Detail.cFree10 ?? ""));
                                    SqlCom.Parameters.Add(new SqlParameter("@cWhCode", Element.OutWhCode ?? ""));
                                    DataTable skTableT = DBHelper.SQlReturnData(sql, SqlCom);
                                    if (skTableT != null && skTableT.Rows.Count > 0)
                                    {
                                        // Only the first matching row is checked. A null BatchCode
                                        // was searched as "", and "" never equals null, so such a
                                        // detail throws here.
                                        if (!skTableT.Rows[0]["cBatch"].ToString().Equals(Detail.BatchCode))
                                        {
                                            throw new Exception("物料条码的批号与U8现存量物料批号不一致,物料:" + Detail.InvCode);
                                        }

                                        // Requesting more than the first row holds fails: with 5
                                        // in stock, a Quantity of 6 throws and 5 passes.
                                        if (Convert.ToDecimal(skTableT.Rows[0]["iQuantity"].ToString()) < Detail.Quantity)
                                        {
                                            throw new Exception("物料条码的数量大于U8现存量物料数量,物料:" + Detail.InvCode);
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("物料:" + Detail.InvCode + "在现存量表中不存在!");
                                    }
                                    // Copies quantity, auxiliary quantity, free items, project,
                                    // batch and prices from the voucher row just saved, joins the
                                    // item's unit and exchange rate, and links back through iTrIds
                                    // to that row's autoID.
                                    sql = @"INSERT INTO dbo.rdrecords09
                        (AutoID,ID,cInvCode,iQuantity,iSOutQuantity,iSOutNum,iFlag,iTrIds,iNQuantity,iNum, cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10,cItemCode,
                        iinvexchrate,cAssUnit,cMassUnit,bLPUseFree,iRSRowNO,iOriTrackID,
                        bCosting,bVMIUsed,iExpiratDateCalcu,
                        iordertype,irowno,cbaccounter,cBatch,iPUnitCost,iGroupNO,iPPrice)
                        SELECT @AutoID,@ID,a.cInvCode,iAVQuantity,'0','0','0',@iTrIds,null,iAVNum ,cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10,cItemCode,
                        d.iChangRate,c.cCAComUnitCode,'0','0','0','0',
                        '1','0','0',
                        '0',@irowno,null,cAVBatch,iAVPCost,@iGroupNO,iAVPPrice 
from AssemVouchs  a
left join Inventory c on a.cinvcode=c.cinvcode
LEFT JOIN dbo.ComputationUnit d ON c.cCAComUnitCode = d.cComunitCode
 where a.autoID=" + autoID + @" ;";
                                    SqlCom.Parameters.Clear();
                                    SqlCom.Parameters.Add(new SqlParameter("@AutoID", IChildId));
                                    SqlCom.Parameters.Add(new SqlParameter("@ID", IFatherId));
                                    SqlCom.Parameters.Add(new SqlParameter("@iGroupNO", Detail.GroupNO));
                                    SqlCom.Parameters.Add(new SqlParameter("@iTrIds", autoID));
                                    SqlCom.Parameters.Add(new SqlParameter("@irowno", iprowno));
                                    SqlCom.CommandText = sql;
                                    DBHelper.CmdExecuteNonQuery(sql, SqlCom, "其他出库单表体保存失败！");
                                    // A companion row with the same AutoID and ID and zeroed
                                    // iBG_Ctrl and iBGSTSum goes with each outbound detail row.
                                    sql = @"INSERT INTO dbo.rdrecords09sub
                                ( AutoID , ID ,iBG_Ctrl , iBGSTSum )
                                values('" + IChildId + "','" + IFatherId + "',0,0)";
                                    SqlCom.CommandText = sql;
                                    // Runs through the command directly rather than
                                    // CmdExecuteNonQuery, so a failure here raises the provider's
                                    // own exception into the catch below.
                                    SqlCom.ExecuteNonQuery();

                                    // Stock changes only when the bill asks for it; the key names
                                    // the business type, voucher type and IA_ST_UnAccountVouch09
                                    // for DBHelper.
                                    if (Element.UpdateStock)
                                    {
                                        VouchKey key = new VouchKey()
                                        {
                                            cBustypeUN = "转换出库", cVouchTypeUN = "09", TableName = "IA_ST_UnAccountVouch09"
                                        };
                                        // Outbound stock is reduced: Quantity is passed negated,
                                        // and Amount negated only when iscurrinum is "1", along
                                        // with the outbound record's header and detail IDs.
                                        DBHelper.UpdateCurrentStockCCGC(SqlCom, Detail.InvCode, Element.OutWhCode, Detail.BatchCode, -Detail.Quantity, iscurrinum == "1" ? -Detail.Amount : 0, Detail.cFree1, Detail.cFree2, Detail.cFree3, Detail.cFree4, Detail.cFree5, Detail.cFree6, Detail.cFree7, Detail.cFree8, Detail.cFree9, Detail.cFree10, "", key, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, IFatherId, IChildId);
                                    }
                                }
                                else
                                {
                                    // The same batch rule is applied again before the inbound row
                                    // is written.
                                    if (DBHelper.bInvBatch(Detail.InvCode, SqlCom))
                                    {
                                        if (Detail.BatchCode == "")
                                        {
                                            log.Error("该物料：" + Detail.InvCode + "已启用批次，请重新填写！");
                                            throw new Exception("该物料：" + Detail.InvCode + "已启用批次，请重新填写！");
                                        }
                                    }
                                    else
                                    {
                                        if (Detail.BatchCode != "")
                                        {
                                            log.Error("该物料：" + Detail.InvCode + "未启用批次，请重新填写！");
                                            throw new Exception("该物料：" + Detail.InvCode + "未启用批次，请重新填写！");
                                        }
                                    }
                                    irowno = irowno + 1;
                                    // Same copy as the outbound row, except that iNQuantity
                                    // receives the quantity instead of null and the inbound IDs
                                    // and counter are used.
                                    sql = @"INSERT INTO dbo.rdrecords08
                        (AutoID,ID,a.cInvCode,iQuantity,iSOutQuantity,iSOutNum,iFlag,iTrIds,iNQuantity,cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10,iNum,cItemCode,
                        iinvexchrate,cAssUnit,cMassUnit,bLPUseFree,iRSRowNO,iOriTrackID,
                        bCosting,bVMIUsed,iExpiratDateCalcu,
                        iordertype,irowno,cbaccounter,cBatch,iPUnitCost,iPPrice,iGroupNO)
                        SELECT @AutoID,@ID,a.cInvCode,iAVQuantity,'0','0','0',@iTrIds,iAVQuantity,cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10,iAVNum,cItemCode,
                        d.iChangRate,c.cCAComUnitCode,'0','0','0','0',
                        '1','0','0',
                        '0',@irowno,null,cAVBatch,iAVPCost,iAVPPrice,@iGroupNO 
                        from AssemVouchs a
left join dbo.Inventory  c ON c.cInvCode = a.cInvCode
LEFT JOIN dbo.ComputationUnit d ON c.cCAComUnitCode = d.cComunitCode
where autoID=" + autoID + @" ;";
                                    SqlCom.Parameters.Clear();
                                    SqlCom.Parameters.Add(new SqlParameter("@AutoID", ChildId));
                                    SqlCom.Parameters.Add(new SqlParameter("@ID", FatherId));
                                    SqlCom.Parameters.Add(new SqlParameter("@iTrIds", autoID));
                                    SqlCom.Parameters.Add(new SqlParameter("@iGroupNO", Detail.GroupNO));
                                    SqlCom.Parameters.Add(new SqlParameter("@irowno", irowno));
                                    SqlCom.CommandText = sql;
                                    DBHelper.CmdExecuteNonQuery(sql, SqlCom, "其他入库单表体保存失败！");

                                    if (Element.UpdateStock)
                                    {
                                        VouchKey key = new VouchKey()
                                        {
                                            cBustypeUN = "转换入库", cVouchTypeUN = "08", TableName = "IA_ST_UnAccountVouch08"
                                        };
                                        // Inbound stock grows by Quantity in the bill's inbound
                                        // warehouse, with Amount added only when iscurrinum is
                                        // "1".
                                        DBHelper.UpdateCurrentStockCCGC(SqlCom, Detail.InvCode, Element.InWhCode, Detail.BatchCode, Detail.Quantity, iscurrinum == "1" ? Detail.Amount : 0, Detail.cFree1, Detail.cFree2, Detail.cFree3, Detail.cFree4, Detail.cFree5, Detail.cFree6, Detail.cFree7, Detail.cFree8, Detail.cFree9, Detail.cFree10, "", key, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, FatherId, ChildId);
                                    }
                                }
                                // Rebuilt on each detail with the same header ID, so after the
                                // loop it holds just this bill's ID: 1001 gives "'1001',", trimmed
                                // later to "'1001'".
                                str = "'" + ID.ToString() + "',";
                                // All three child counters drop by one for every detail, whatever
                                // its type, so with iChildId 500 and three details the voucher
                                // rows get 500, 499 and 498. Record rows skip values taken by the
                                // other type: types before, after, before give outbound rows
                                // IChildId and IChildId - 2 and the inbound row ChildId - 1.
                                autoID = autoID - 1;           //取其他出库单物料子表唯一关联键
                                ChildId = ChildId - 1;         //取其他入库单物料子表唯一关联键
                                IChildId = IChildId - 1;
                            }
                      
                            // Reads back the saved voucher through a temp table and returns two
                            // result sets, distinct headers and then details, both keyed by
                            // Costre, which holds the header ID. Amount is always 0 and version
                            // and brand empty in what is returned.
                            sql = @"SELECT DISTINCT a.ID AS Costre,a.ID,b.cAVCode AS MTCode,a.cDepCode AS DepCode,'' AS DepName,a.cMaker AS CreateUser,a.dnmaketime AS CreateDateTime,a.cVerifyPerson AS Checker,a.dnverifytime AS CheckDateTime,
                                b.autoID AS DetailID,b.irowno AS Sequence,b.iGroupNO AS GroupNO,b.bAVType AS Type,b.cInvCode AS InvCode,b.cWhCode AS WHCode,b.iAVQuantity AS Quantity,0 AS Amount,isnull(b.cAVBatch,'') AS BatchCode,isnull(b.cItemCode,'') AS ProjectCode
                                ,'' version ,'' brand,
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
                                INTO #TempERP
                                FROM AssemVouch a
                                INNER JOIN AssemVouchs b ON a.ID=b.ID
                                WHERE a.ID IN({0})
                                
                                SELECT DISTINCT Costre,ID,MTCode,DepCode,DepName,CreateUser,CreateDateTime,Checker,CheckDateTime FROM #TempERP
                                SELECT Costre,DetailID,Sequence,GroupNO,Type,InvCode,WHCode,BatchCode,ProjectCode,Quantity,Amount,BatchCode,ProjectCode,version,brand,
cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10
                                FROM #TempERP

                                DROP TABLE #TempERP";
                            // Fills the IN list with this bill's quoted header ID.
                            sql = string.Format(sql, str.TrimEnd(','));
                            // The first bill creates the DataSet; each later bill, in this group
                            // or a later one, is merged into it so the JSON covers every saved
                            // bill.
                            if (DS != null)
                            {
                                DS.Merge(DBHelper.SQlReturnDataSet(sql, SqlCom));
                            }
                            else
                            {
                                DS = DBHelper.SQlReturnDataSet(sql, SqlCom);
                            }
                            // Resets the shared command before the next bill so no old parameters
                            // carry over.
                            SqlCom.CommandType = CommandType.Text;
                            SqlCom.Parameters.Clear();
                        }

                    }
                    // Commits every bill of this WorkPoint at once; a failure in any of them rolls
                    // back all of them.
                    SqlCom.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back only when a transaction is attached to the command, then logs and
                    // rethrows a plain Exception carrying the original message.
                    if (SqlCom.Transaction != null)
                        SqlCom.Transaction.Rollback();
                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {

                    // Runs for every group, success or failure, closing the connection if still
                    // open and then disposing it.
                    if (SqlCon.State == ConnectionState.Open)
                    {
                        SqlCon.Close();
                    }
                    SqlCon.Dispose();
                }
            }
            // Turns the merged headers and details into JSON, passing "details" and the shared
            // Costre column used to link detail rows to their headers.
            return JSON.DataSetToJson(DS, "details", "Costre");
        }
    }
}
