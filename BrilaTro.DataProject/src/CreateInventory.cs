/*
 * Creates or updates inventory items in one ERP database per site, taking a list of bills and
 * returning the written items as JSON. CreateInv groups the bills by site key and opens a
 * connection and a transaction for each site. It rejects a site if any of its item codes already
 * exists there. Otherwise it builds one T-SQL batch per bill that writes Inventory, Inventory_Sub
 * and bas_part, and runs every batch on a single shared command. GetIDSql supplies the part of
 * that batch that advances the UFSystem ua_identity counter and reads the next part id into a
 * variable, which the bas_part insert then uses. Each written item is read back and merged into
 * one DataSet, which is serialized once every site has committed; the command's parameter list is
 * cleared between statements because each statement adds names such as @cInvCode again.
 */
using BrilaTro.Entity;
using BrilaTro.Common;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Configuration;
using log4net;
using Newtonsoft.Json;

namespace BrilaTro.DataProject
{
    /// <summary>
    /// Keeps no instance state; the logger and the connection template are static, so every
    /// instance behaves the same.
    /// </summary>
    public class CreateInventory
    {
        /// <summary>
        /// The logger is named after the declaring class, which is found by reflection on the
        /// current method rather than through a type literal.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Read once, when the class is first used, from the ERPConnStr app setting; a missing key
        /// gives null. CreateInv never connects with this value directly but passes it, with each
        /// site key, to DBHelper.ConnectionStringFor.
        /// </summary>
        private static string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        /// <summary>
        /// Per site, the whole batch is one transaction: any failing item rolls back every item
        /// already written for that site, but sites committed earlier in the loop stay committed.
        /// </summary>
        public string CreateInv(List<LANTAVIAInventory> Bills)
        {

            // Holds the text of whichever statement is about to run; it is reused in turn for the
            // existence check, the item batch and the read-back query.
            string sql = string.Empty;
            // Starts as an empty connection so the finally block has an object to inspect if
            // building the first site's connection string throws; each site then replaces it with
            // its own.
            SqlConnection sqlConn = new SqlConnection();
            // Stays null until the first read-back succeeds; after that it collects the read-back
            // rows of every bill and every site.
            DataSet ds = null;

            // Like sqlConn, this first command exists so the catch block can test its Transaction,
            // which is still null, when the first site fails before its own command is created.
            SqlCommand comm = new SqlCommand();
            // Holds the quoted IN list for the read-back query; it is rebuilt for each bill and
            // carries only the current bill's code.
            string s = "";
            // Count cannot be negative, so this is only an empty-list check; a null list throws
            // NullReferenceException here instead of raising this message.
            if (Bills.Count <= 0)
            {
                // The message tells the caller that the incoming JSON does not match the expected
                // definition and should be checked.
                throw new Exception("传入json存在数据内容不符合定义，请检测当前json信息！");
            }
            // Site keys are compared with ordinary case-sensitive string equality, so "A_01" and
            // "a_01" count as two sites with two connections. ToList fixes the set of sites before
            // any database work starts.
            foreach (string item in Bills.Select(t => t.WorkPoint).Distinct().ToList())
            {
                // All work for one site sits inside this try, so a failure at any step, from
                // opening the connection to the last read-back, reaches the same rollback and the
                // same cleanup.
                try
                {
                    // The configured template and the site key together pick the database, and
                    // each site gets a new connection of its own.
                    sqlConn = new SqlConnection(DBHelper.ConnectionStringFor(connString, item));
                    sqlConn.Open();
                    // The transaction begins before any statement runs, so the existence checks,
                    // the item batches and the read-backs of this site all share it and commit or
                    // roll back together.
                    SqlTransaction tran = sqlConn.BeginTransaction();
                    comm = new SqlCommand();
                    // SqlClient requires a command on a connection with a pending local
                    // transaction to carry that transaction; without this assignment,
                    // ExecuteNonQuery on this connection throws InvalidOperationException.
                    comm.Transaction = tran;
                    comm.Connection = sqlConn;

                    #region 验证数据
                    // Collects the messages of the whole existence check so that one exception
                    // reports every clashing code for this site.
                    string ferr = "";
                    // The existence check runs each bill only against the database of the site it
                    // belongs to.
                    foreach (LANTAVIAInventory keV in Bills)
                    {
                        // Uses the same case-sensitive comparison as the Distinct above, so each
                        // bill is checked in exactly one site's pass.
                        if (keV.WorkPoint != item)
                        {
                            continue;
                        }
                        // Only the row count is used, not the selected columns. Two bills with the
                        // same code for the same site both pass, because neither row exists yet.
                        // The first then inserts; the second takes the ELSE branches of the item
                        // SQL, updating Inventory and Inventory_Sub, and skips bas_part because
                        // that row now exists.
                        sql = @" select * from Inventory where cInvCode=@cInvCode";
                        // Clearing before each check keeps exactly one @cInvCode parameter on the
                        // command.
                        comm.Parameters.Clear();
                        // A null code is sent as NULL, and cInvCode=NULL matches no row, so such a
                        // bill passes this check. It is stopped later, at the latest where its
                        // code is quoted for the read-back query inside the try around
                        // ExecuteNonQuery.
                        comm.Parameters.Add(new SqlParameter("@cInvCode", (object)keV.cInvCode ?? DBNull.Value));
                        // The helper is given the site command, which already carries this site's
                        // transaction and the @cInvCode parameter set just above.
                        DataTable dt = DBHelper.SQlReturnData(sql, comm);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            foreach (DataRow rw in dt.Rows)
                            {

                                // Error messages are appended, one per matching row, so the final
                                // exception lists every already-existing item code at once rather
                                // than stopping at the first.
                                ferr += "料品已存在,料号：" + keV.cInvCode + "！";

                            }
                        }
                    }
                    // Nothing is written for this site until every bill has passed the existence
                    // check, so the rejection leaves the database unchanged apart from the
                    // rollback.
                    if (ferr != "")
                    {
                        // The throw is caught by the site-level catch, which rolls back, logs and
                        // rethrows, so no later site in the list is attempted.
                        throw new Exception(ferr);
                    }
                    #endregion
                    // Reset for every site; the value is used only to name the T-SQL variables @ID
                    // and @DID in the batch text and is never stored, because the stored part id
                    // comes from the ua_identity counter.
                    int id = 0;
                    foreach (LANTAVIAInventory bill in Bills)
                    {


                        // The counter advances for every bill, including bills for other sites, so
                        // @ID and @DID variable names stay unique within a batch even though they
                        // skip numbers; for example, bills for sites A, B, A get keys 1 and 3 in
                        // site A.
                        id += 1;

                        // The site key must contain an underscore, and the text after the first
                        // one becomes the account id passed to ua_identity; a key with no
                        // underscore throws IndexOutOfRangeException here.
                        string vendor = bill.WorkPoint.Split('_', '_')[1];
                        // Cleared for every bill, so the read-back never includes codes of earlier
                        // bills.
                        s = "";
                        // The skip comes after the counter increment and split on purpose, so each
                        // bill keeps the same key across sites and a malformed key in any bill
                        // fails every site.
                        if (item != bill.WorkPoint)
                        {
                            // Bills of other sites are left for those sites' own pass of the outer
                            // loop.
                            continue;
                        }
                        // Removes the @cInvCode left over from the last existence check; without
                        // this, the @cInvCode added below would be a second parameter with the
                        // same name on the command.
                        comm.Parameters.Clear();
                        #region 料品主数据word
                        // Group "001" takes the unit and group from the main unit of the given
                        // @cComUnitCode; any other group code takes the main unit of that group
                        // plus a non-main unit for the auxiliary, purchase, sale, stock and cost
                        // units.
                        if (bill.cGroupCode == "001")
                        {
                            // When the main unit is not found, the INSERT ... SELECT produces no
                            // row and an error is raised, so nothing is written for the item.
                            sql = @"IF NOT EXISTS(
	                                        SELECT cInvCode 
	                                        FROM dbo.Inventory
	                                        WHERE cInvCode=@cInvCode
                                        )
                                        BEGIN
	                                        INSERT INTO  dbo.Inventory
	                                        (cInvCode,cInvAddCode,cInvName,cInvStd,cInvCCode,cDefWareHouse,cInvDepCode,
	                                        iGroupType,cGroupCode,cComUnitCode,cShopUnit,bPurchase,iSupplyType,iSafeNum,iTopSum,iLowSum,bInvBatch,
	                                        bSelf,bComsume,iTaxRate,bInvType,bTrackSaleBill,cValueType,fSupplyMulti,fMaxSupply,fMinSupply,
	                                        cPlanMethod,cSRPolicy,bInTotalCost,fConvertRate,bBomMain,bService,
	                                        bBomSub,bProductBill,iPlanDefault,iAllocatePrintDgt,dSDate,dEDate,
	                                        iInvAdvance,fGrossW,cInvDefine1,cInvDefine2,cInvDefine3,cInvDefine4,cInvDefine5,cInvDefine6,bFree1,
	                                        cCreatePerson,dModifyDate,bProxyForeign,bSale,fOrderUpLimit,iImpTaxRate,fInExcess,fOutExcess)
                                            SELECT top 1 @cInvCode,null,@cInvName,@cInvStd,@cInvCCode,@cDefWareHouse,@cInvDepCode,
	                                        b.iGroupType,a.cGroupCode,a.cComUnitCode,null,@bPurchase,'0',@iSafeNum,@iTopSum,@iLowSum,@bInvBatch,
	                                        @bSelf,@bComsume,'13',0,'1','全月平均法',@fSupplyMulti,@fMaxSupply,@fMinSupply,
	                                        'R','PE','1','1','1',0,
	                                        '1','1',@iPlanDefault,'4','2020-01-01',null,
	                                        @iInvAdvance,null,@cInvDefine1,@cidefine15,@cidefine16,@cidefine17,@cidefine18,@cidefine19,@bFree1,
	                                        'demo',dateadd(minute,10,GETDATE()),@bProxyForeign,@bSale,10000,13,10,10
	                                        FROM  dbo.ComputationUnit a
	                                        INNER JOIN  dbo.ComputationGroup b ON a.cGroupCode=b.cGroupCode
	                                        WHERE a.cComunitCode=@cComUnitCode and a.bMainUnit=1
                                        IF(@@ROWCOUNT<=0)
                                        BEGIN
	                                        RAISERROR('Inventory写入失败！',16,0)
                                        END


                                        END
                                        ELSE
                                        BEGIN
	                                        UPDATE inv SET cInvName=@cInvName,cInvStd=@cInvStd,cInvCCode=@cInvCCode,cDefWareHouse=@cDefWareHouse,
	                                        iGroupType=b.iGroupType,cGroupCode=a.cGroupCode,cComUnitCode=a.cComUnitCode,bPurchase=@bPurchase,
	                                        dEDate=null,iInvAdvance=@iInvAdvance,bSelf= @bSelf,
                                            bComsume=@bComsume,dModifyDate=dateadd(minute,10,GETDATE()),cModifyPerson='demo',bBomSub='1',
                                            iPlanDefault=@iPlanDefault,dSDate='2020-01-01',cCreatePerson='demo',bProxyForeign=@bProxyForeign,
                                            cPlanMethod='R'
	                                        FROM   dbo.Inventory inv
	                                        LEFT JOIN  dbo.ComputationUnit a ON  a.cComunitCode=@cComUnitCode
	                                        LEFT JOIN  dbo.ComputationGroup b ON a.cGroupCode=b.cGroupCode
	                                        WHERE inv.cInvCode=@cInvCode
                                        END


                                    IF NOT EXISTS(
	                                    SELECT cInvSubCode 
	                                    FROM  dbo.Inventory_Sub
	                                    WHERE cInvSubCode=@cInvCode
                                    )
                                    BEGIN
	                                    INSERT INTO  dbo.Inventory_Sub
	                                    (cInvSubCode,iSurenessType,bInByProCheck,iRequireTrackStyle,iBOMExpandUnitType,iAcceptDelayDays,
	                                    bInvKeyPart,iAcceptEarlyDays,iDrawType,bSCkeyProjections,iSupplyPeriodType,
	                                    iAvailabilityDate,bImport,bCheckSubitemCost,fRoundFactor,bConsiderFreeStock,
	                                    bSuitRetail,dInvCreateDatetime,fInvCIQExch,iMaterialsCycle,fBuyExcess,fInvOutUpLimit
	                                    )
	                                    VALUES
	                                    (@cInvCode,'1','1','2','1','0',
	                                    '1','999','0','0','1',
	                                    '1','0','1','0','0',
	                                    '0',dateadd(minute,10,GETDATE()),1,500,10,10
                                        )
                                        IF(@@ROWCOUNT<=0)
                                        BEGIN
	                                        RAISERROR('Inventory_Sub写入失败！',16,0)
                                        END
                                    END
                                    else
                                    BEGIN
	                                    update dbo.Inventory_Sub set
	                                    iRequireTrackStyle='2',iDrawType='0',dInvCreateDatetime=dateadd(minute,10,GETDATE()) where cInvSubCode=@cInvCode
	                                   
                                        IF(@@ROWCOUNT<=0)
                                        BEGIN
	                                        RAISERROR('Inventory_Sub更新失败！',16,0)
                                        END
                                    END    

                                        IF NOT EXISTS(
	                                        SELECT InvCode 
	                                        FROM dbo.bas_part
	                                        WHERE InvCode=@cInvCode
                                        )
                                        BEGIN

                                        IF EXISTS(
	                                        SELECT a.PartId 
	                                        FROM (select MAX(PartId) as PartId from .dbo.bas_part) a
	                                        , UFSystem.dbo.ua_identity b
	                                        WHERE b.cAcc_id = @cAcc_id AND b.cVouchType = 'bas_part'
	                                        AND a.PartId>b.iFatherId
                                        )
                                        BEGIN
                                          update UFSystem.dbo.ua_identity set iFatherId=a.PartId,iChildId=a.PartId
                                          from (select MAX(PartId) as PartId from dbo.bas_part) a
                                          where cAcc_id = @cAcc_id AND cVouchType = 'bas_part'
                                        END
                                        " + GetIDSql(vendor, "bas_part", id.ToString(), GetID.ALL) + Environment.NewLine + @"
	                                        INSERT INTO dbo.bas_part
	                                        (PartId,InvCode,bVirtual,LLC,iSurenessType,
	                                        RoundingFactor,FreeStockFlag,bFreeStop,Free1,Free2,
	                                        Free3,Free4,Free5,Free6,Free7,
	                                        Free8,Free9,Free10
	                                        )
	                                        VALUES
	                                        (@ID" + id.ToString() + @",@cInvCode,'1','0','1',
	                                        '0','0','0','','',
	                                        '','','','','',
	                                        '','','')
                                        IF(@@ROWCOUNT<=0)
                                        BEGIN
	                                        RAISERROR('bas_part更新失败！',16,0)
                                        END
                                        END

";
                            // Each branch adds only the parameter its own SQL text uses; the
                            // parameters common to both are added below.
                            comm.Parameters.Add(new SqlParameter("@cComUnitCode", bill.cComUnitCode));

                        }
                        #endregion
                        #region  服通过
                        else
                        {
                            // TOP 1 is needed because the join with non-main units gives one
                            // row per auxiliary unit; the lowest auxiliary unit code is taken, and
                            // a group with no auxiliary unit yields no row and raises an error.
                            sql = @"IF NOT EXISTS(
	                                        SELECT cInvCode 
	                                        FROM dbo.Inventory
	                                        WHERE cInvCode=@cInvCode
                                        )
                                        BEGIN
	                                        INSERT INTO  dbo.Inventory
	                                        (cInvCode,cInvAddCode,cInvName,cInvStd,cInvCCode,cDefWareHouse,cAssComUnitCode,cPUComUnitCode,cSAComUnitCode,cSTComUnitCode,cCAComUnitCode,
	                                        iGroupType,cGroupCode,cComUnitCode,cShopUnit,bPurchase,iSupplyType,cInvDepCode,iSafeNum,iTopSum,iLowSum,bInvBatch,
	                                        bSelf,bComsume,iTaxRate,bInvType,bTrackSaleBill,cValueType,fSupplyMulti,fMaxSupply,fMinSupply,
	                                        cPlanMethod,cSRPolicy,bInTotalCost,fConvertRate,bBomMain,bService,
	                                        bBomSub,bProductBill,iPlanDefault,iAllocatePrintDgt,dSDate,dEDate,
	                                        iInvAdvance,fGrossW,cInvDefine1,cInvDefine2,cInvDefine3,cInvDefine4,cInvDefine5,cInvDefine6,bFree1,
	                                        cCreatePerson,dModifyDate,bProxyForeign,bSale,fOrderUpLimit,iImpTaxRate,fInExcess,fOutExcess)
                                            SELECT top 1 @cInvCode,null,@cInvName,@cInvStd,@cInvCCode,@cDefWareHouse,c.cComUnitCode,c.cComUnitCode,c.cComUnitCode,c.cComUnitCode,c.cComUnitCode,
	                                        b.iGroupType,a.cGroupCode,a.cComUnitCode,null,@bPurchase,'0',@cInvDepCode,@iSafeNum,@iTopSum,@iLowSum,@bInvBatch,
	                                        @bSelf,@bComsume,'13',0,'1','全月平均法',@fSupplyMulti,@fMaxSupply,@fMinSupply,
	                                        'R','PE','1','1','1',0,
	                                        '1','1',@iPlanDefault,'4','2020-01-01',null,
	                                        @iInvAdvance,null,@cInvDefine1,@cidefine15,@cidefine16,@cidefine17,@cidefine18,@cidefine19,@bFree1,
	                                        'demo',dateadd(minute,10,GETDATE()),@bProxyForeign,@bSale,10000,13,10,10
	                                        from ComputationGroup b 
											INNER JOIN  dbo.ComputationUnit a ON b.cGroupCode=a.cGroupCode and a.bMainUnit=1
											INNER JOIN  dbo.ComputationUnit c ON b.cGroupCode=c.cGroupCode and c.bMainUnit=0
											where b.cGroupCode=@cGroupCode
											order by c.cComUnitCode
                                        IF(@@ROWCOUNT<=0)
                                        BEGIN
	                                        RAISERROR('Inventory写入失败！',16,0)
                                        END

                                   

                                        END
                                        ELSE
                                        BEGIN
	                                        UPDATE inv SET cInvName=@cInvName,cInvStd=@cInvStd,cInvCCode=@cInvCCode,cDefWareHouse=@cDefWareHouse,
	                                        bPurchase=@bPurchase,
	                                        dEDate=null,iInvAdvance=@iInvAdvance,bSelf= @bSelf,
                                            bComsume=@bComsume,dModifyDate=dateadd(minute,10,GETDATE()),cModifyPerson='demo',bBomSub='1',
                                            iPlanDefault=@iPlanDefault,dSDate='2020-01-01',cCreatePerson='demo',bProxyForeign=@bProxyForeign,
                                            cPlanMethod='R'
	                                        FROM   dbo.Inventory inv
	                                        WHERE inv.cInvCode=@cInvCode
                                        END


                                    IF NOT EXISTS(
	                                    SELECT cInvSubCode 
	                                    FROM  dbo.Inventory_Sub
	                                    WHERE cInvSubCode=@cInvCode
                                    )
                                    BEGIN
	                                    INSERT INTO  dbo.Inventory_Sub
	                                    (cInvSubCode,iSurenessType,bInByProCheck,iRequireTrackStyle,iBOMExpandUnitType,iAcceptDelayDays,
	                                    bInvKeyPart,iAcceptEarlyDays,iDrawType,bSCkeyProjections,iSupplyPeriodType,
	                                    iAvailabilityDate,bImport,bCheckSubitemCost,fRoundFactor,bConsiderFreeStock,
	                                    bSuitRetail,dInvCreateDatetime,fInvCIQExch,iMaterialsCycle,fBuyExcess,fInvOutUpLimit
	                                    )
	                                    VALUES
	                                    (@cInvCode,'1','1','2','1','0',
	                                    '1','999','0','0','1',
	                                    '1','0','1','0','0',
	                                    '0',dateadd(minute,10,GETDATE()),1,500,10,10
                                        )
                                        IF(@@ROWCOUNT<=0)
                                        BEGIN
	                                        RAISERROR('Inventory_Sub写入失败！',16,0)
                                        END
                                    END
                                    else
                                    BEGIN
	                                    update dbo.Inventory_Sub set
	                                    iRequireTrackStyle='2',iDrawType='0',dInvCreateDatetime=dateadd(minute,10,GETDATE()) where cInvSubCode=@cInvCode
	                                   
                                        IF(@@ROWCOUNT<=0)
                                        BEGIN
	                                        RAISERROR('Inventory_Sub更新失败！',16,0)
                                        END
                                    END


                             IF NOT EXISTS(
	                                        SELECT InvCode 
	                                        FROM dbo.bas_part
	                                        WHERE InvCode=@cInvCode
                                        )
                                        BEGIN

                                        IF EXISTS(
	                                        SELECT a.PartId 
	                                        FROM (select MAX(PartId) as PartId from .dbo.bas_part) a
	                                        , UFSystem.dbo.ua_identity b
	                                        WHERE b.cAcc_id = @cAcc_id AND b.cVouchType = 'bas_part'
	                                        AND a.PartId>b.iFatherId
                                        )
                                        BEGIN
                                          update UFSystem.dbo.ua_identity set iFatherId=a.PartId,iChildId=a.PartId
                                          from (select MAX(PartId) as PartId from dbo.bas_part) a
                                          where cAcc_id = @cAcc_id AND cVouchType = 'bas_part'
                                        END
                                        " + GetIDSql(vendor, "bas_part", id.ToString(), GetID.ALL) + Environment.NewLine + @"
	                                        INSERT INTO dbo.bas_part
	                                        (PartId,InvCode,bVirtual,LLC,iSurenessType,
	                                        RoundingFactor,FreeStockFlag,bFreeStop,Free1,Free2,
	                                        Free3,Free4,Free5,Free6,Free7,
	                                        Free8,Free9,Free10
	                                        )
	                                        VALUES
	                                        (@ID" + id.ToString() + @",@cInvCode,'1','0','1',
	                                        '0','0','0','','',
	                                        '','','','','',
	                                        '','','')
                                        IF(@@ROWCOUNT<=0)
                                        BEGIN
	                                        RAISERROR('bas_part更新失败！',16,0)
                                        END
                                        END

    ";
                            // In this branch, only the group code selects the units. The UPDATE
                            // here leaves the group and unit columns alone, so an existing item
                            // keeps its units. In group 001, by contrast, the update also rewrites
                            // iGroupType, cGroupCode and cComUnitCode from the given unit.
                            comm.Parameters.Add(new SqlParameter("@cGroupCode", bill.cGroupCode));
                        }
                        #endregion
                        // Writes a fixed marker to the log before the parameters are bound; it
                        // carries no item data.
                        log.Error("1\r\n");
                        // @cAcc_id is used by the SQL that moves ua_identity up to MAX(PartId)
                        // before a new part id is taken, so a counter left behind existing rows
                        // cannot hand out an id already in bas_part.
                        comm.Parameters.Add(new SqlParameter("@cAcc_id", vendor));
                        // Every statement in the item batch keys on this parameter, including the
                        // existence tests, the updates and the bas_part row.
                        comm.Parameters.Add(new SqlParameter("@cInvCode", bill.cInvCode));
                        // IsNullOrWhiteSpace maps null, empty and blank-only names alike to NULL,
                        // so a name of "  " is stored as NULL rather than as spaces.
                        if (string.IsNullOrWhiteSpace(bill.cInvName))
                        {
                            comm.Parameters.Add(new SqlParameter("@cInvName", DBNull.Value));
                        }
                        else
                        {
                            comm.Parameters.Add(new SqlParameter("@cInvName", bill.cInvName));
                        }
                        // The specification gets the same mapping to NULL and, like the name, is
                        // written on both insert and update.
                        if (string.IsNullOrWhiteSpace(bill.cInvStd))
                        {
                            comm.Parameters.Add(new SqlParameter("@cInvStd", DBNull.Value));
                        }
                        else
                        {
                            comm.Parameters.Add(new SqlParameter("@cInvStd", bill.cInvStd));
                        }
                        // The class code is bound as given, without the mapping from blank to NULL
                        // used for the fields around it.
                        comm.Parameters.Add(new SqlParameter("@cInvCCode", bill.cInvCCode));
						// A blank warehouse becomes NULL in both the insert and the update, so an
						// update with a blank warehouse clears a warehouse set earlier.
						if (string.IsNullOrWhiteSpace(bill.cDefWareHouse))
						{
							comm.Parameters.Add(new SqlParameter("@cDefWareHouse", DBNull.Value));
						}
						else
						{
							comm.Parameters.Add(new SqlParameter("@cDefWareHouse", bill.cDefWareHouse));
						}
						// These flags go in as given; SqlParameter infers each SQL type from the
						// runtime type of the property value.
						comm.Parameters.Add(new SqlParameter("@bPurchase", bill.bPurchase));
                        // bSelf, bComsume, iPlanDefault, iInvAdvance and bProxyForeign are set by
                        // both the insert and the update, so a repeated code overwrites them.
                        comm.Parameters.Add(new SqlParameter("@bSelf", bill.bSelf));
                        comm.Parameters.Add(new SqlParameter("@bComsume", bill.bComsume));
                        comm.Parameters.Add(new SqlParameter("@iPlanDefault", bill.iPlanDefault));
                        comm.Parameters.Add(new SqlParameter("@iInvAdvance", bill.iInvAdvance));
                        comm.Parameters.Add(new SqlParameter("@bProxyForeign", bill.bProxyForeign));
                        // bSale is written only when the item is inserted; neither UPDATE branch
                        // sets it.
                        comm.Parameters.Add(new SqlParameter("@bSale", bill.bSale));
						// A blank department becomes NULL. The department is written only on
						// insert, because neither UPDATE branch sets cInvDepCode.
						if (string.IsNullOrWhiteSpace(bill.cInvDepCode))
						{
							comm.Parameters.Add(new SqlParameter("@cInvDepCode", DBNull.Value));
						}
						else
						{
							comm.Parameters.Add(new SqlParameter("@cInvDepCode", bill.cInvDepCode));
						}
						// The values from here through fMinSupply are used only when the item is
						// inserted. The UPDATE branches do not set them, so for a code that
						// already exists they have no effect.
						comm.Parameters.Add(new SqlParameter("@iSafeNum", bill.iSafeNum));
                        comm.Parameters.Add(new SqlParameter("@iTopSum", bill.iTopSum));
                        comm.Parameters.Add(new SqlParameter("@iLowSum", bill.iLowSum));
                        comm.Parameters.Add(new SqlParameter("@bInvBatch", bill.bInvBatch));
                        comm.Parameters.Add(new SqlParameter("@fSupplyMulti", bill.fSupplyMulti));
                        comm.Parameters.Add(new SqlParameter("@fMaxSupply", bill.fMaxSupply));
                        comm.Parameters.Add(new SqlParameter("@fMinSupply", bill.fMinSupply));
                        // A blank custom field 1 becomes NULL without any lookup. Otherwise the
                        // bill's text is treated as an alias and replaced by the value stored for
                        // it: alias "X" with a matching definition row whose cValue is "V" writes
                        // "V" to cInvDefine1, and only on insert.
                        if (string.IsNullOrWhiteSpace(bill.cInvDefine1))
                        {
                            comm.Parameters.Add(new SqlParameter("@cInvDefine1", DBNull.Value));
                        }
                        else
                        {


                            // The alias parameter stays on the command and is cleared with the
                            // rest at the end of this bill; its name must not clash with any name
                            // in the item SQL.
                            comm.Parameters.Add(new SqlParameter("@cAlias", bill.cInvDefine1));
                            // This lookup runs on the same command and transaction as the inserts,
                            // and it must come before CommandText is set below because the helper
                            // is given the command it will run.
                            DataTable dt = DBHelper.SQlReturnData(@" select cValue from UserDef a left join Userdefine b on a.cID=b.cID where cClass='存货' and citem='自定义项1' and cAlias=@cAlias", comm);
                            // When several definition rows share the alias, the value from the
                            // first returned row is used.
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                comm.Parameters.Add(new SqlParameter("@cInvDefine1", dt.Rows[0]["cValue"]));
                            }
                            else
                            {
                                // A custom field 1 value with no matching alias in the
                                // user-defined archive stops the batch and rolls back this site.
                                throw new Exception("请确认，自定义1内容："+ bill.cInvDefine1 + "，是否为u8设置的对应自定义档案！");
                            }
                        }

						// A blank bFree1 is stored as "0" rather than NULL.
						if (string.IsNullOrWhiteSpace(bill.bFree1))
						{
							comm.Parameters.Add(new SqlParameter("@bFree1", "0"));
						}
						else
						{
							comm.Parameters.Add(new SqlParameter("@bFree1", bill.bFree1));
						}
						// The fields cidefine15 to cidefine19 fill columns cInvDefine2 to
						// cInvDefine6 of the insert, in that order, so cidefine15 lands in
						// cInvDefine2. Neither UPDATE branch sets any of them.
						if (string.IsNullOrWhiteSpace(bill.cidefine15))
                        {
                            comm.Parameters.Add(new SqlParameter("@cidefine15", DBNull.Value));
                        }
                        else
                        {
                            comm.Parameters.Add(new SqlParameter("@cidefine15", bill.cidefine15));
                        }
                        if (string.IsNullOrWhiteSpace(bill.cidefine16))
                        {
                            comm.Parameters.Add(new SqlParameter("@cidefine16", DBNull.Value));
                        }
                        else
                        {
                            comm.Parameters.Add(new SqlParameter("@cidefine16", bill.cidefine16));
                        }
                        if (string.IsNullOrWhiteSpace(bill.cidefine17))
                        {
                            comm.Parameters.Add(new SqlParameter("@cidefine17", DBNull.Value));
                        }
                        else
                        {
                            comm.Parameters.Add(new SqlParameter("@cidefine17", bill.cidefine17));
                        }
                        if (string.IsNullOrWhiteSpace(bill.cidefine18))
                        {
                            comm.Parameters.Add(new SqlParameter("@cidefine18", DBNull.Value));
                        }
                        else
                        {
                            comm.Parameters.Add(new SqlParameter("@cidefine18", bill.cidefine18));
                        }
                        if (string.IsNullOrWhiteSpace(bill.cidefine19))
                        {
                            comm.Parameters.Add(new SqlParameter("@cidefine19", DBNull.Value));
                        }
                        else
                        {
                            comm.Parameters.Add(new SqlParameter("@cidefine19", bill.cidefine19));
                        }
                        // This logs the full SQL at error level on every item, even on success.
                        log.Error("生成" + bill.cInvCode + "料品失败！SQL：\r\n" + sql);
                        // The batch built above, with the GetIDSql text already spliced in,
                        // becomes the command text only now, after every parameter has been bound
                        // and the alias lookup on this command has run.
                        comm.CommandText = sql;//添加的料品
                        try
                        {
                            // Only the current code is kept in s, quoted with single quotes
                            // doubled, because it is spliced straight into the IN list of the
                            // read-back query below.
                            s = "'" + bill.cInvCode.Replace("'", "''") + "',";
                            // A RAISERROR of severity 16 in the batch, as used after each failed
                            // write, comes back as a SqlException. Whatever the batch had already
                            // written is then undone by the site rollback.
                            comm.ExecuteNonQuery();
                        }
                        catch (Exception es)
                        {
                            // Only the message is logged here; the wrapped exception then reaches
                            // the site-level catch, which logs it again and rolls back.
                            log.Error("生成" + bill.cInvCode + "料品失败！SQL：\r\n" + es.Message);
                            // The new message states that a program error occurred and asks the
                            // caller to contact the developers, followed by the original message.
                            throw new Exception("程序异常，请联系开发人员！错误内容：" + es.Message);
                        }

                        // The read-back runs inside the still-open site transaction, so it sees
                        // the row this bill has just written before it is committed.
                        sql = @"  
                            select DISTINCT cInvCode,cInvName,cInvStd,cInvCCode,
                            dSDate,dEDate
                            from Inventory 
                            WHERE cInvCode in ({0})
                        ";
                        // For code O'Neil, s becomes 'O''Neil', and after the trailing comma is
                        // trimmed the query reads IN ('O''Neil').
                        sql = string.Format(sql, s.TrimEnd(','));
                        // Merge adds the new result to the existing DataSet, so the returned JSON
                        // holds the rows of every bill written for every site.
                        if (ds != null)
                        {
                            // Results from every item and every site are merged into one DataSet,
                            // and that is what the method returns.
                            ds.Merge(DBHelper.SQlReturnDataSet(sql, comm));
                        }
                        else
                        {
                            // The first successful read-back creates the DataSet that later
                            // results are merged into.
                            ds = DBHelper.SQlReturnDataSet(sql, comm);
                        }
                        // Resets the command type before the next bill reuses this command.
                        comm.CommandType = CommandType.Text;
                        // Clears every parameter, including @cAlias from the lookup, so the next
                        // bill starts with an empty list and no name appears twice.
                        comm.Parameters.Clear();
                    }
                    // Commit runs only after every bill for this site has been written and read
                    // back.
                    comm.Transaction.Commit();

                }
                catch (Exception es)
                {
                    // Rollback only touches the current site's transaction; earlier sites have
                    // already committed.
                    if (comm.Transaction != null)
                    {
                        // The rollback happens here, before the finally block closes the
                        // connection.
                        comm.Transaction.Rollback();
                    }
                    // Only the message is logged; the stack trace of the original exception is not
                    // recorded.
                    log.Error(es.Message);
                    // Rethrowing with only the message discards the original exception type and
                    // stack trace.
                    throw new Exception(es.Message);
                }
                finally
                {
                    // Runs after a commit or a rollback alike, so each site's connection is
                    // released before the next site opens its own.
                    if (sqlConn.State == ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }
                    // Dispose after Close is permitted and also covers a connection that never
                    // opened.
                    sqlConn.Dispose();
                }
            }

            // When every bill is skipped, ds stays null and the result is the JSON text "null".
            return JsonConvert.SerializeObject(ds);
        }


        /// <summary>
        /// Chooses which of the two ua_identity counters, iFatherId and iChildId, GetIDSql advances
        /// and which variables it declares.
        /// </summary>
        public enum GetID
        {
            ALL,
            FATHER,
            CHILD
        }


        public static string GetIDSql(string caccId, string cVouchType, string key, GetID type)
        {
            try
            {

                // If type is none of the three named values, for example (GetID)5, sql stays empty
                // and the method returns an empty string.
                string sql = "";
                if (type.Equals(GetID.ALL))
                {
                    // When no counter row exists for this account and voucher type, the fragment
                    // inserts one with both counters at 1 and reads 1. Otherwise it adds 1 to both
                    // counters and reads them back, so iFatherId 120 and iChildId 340 give @ID3 =
                    // 121 and @DID3 = 341. In CreateInv, the statement before this one first
                    // raises the counters to MAX(PartId) of bas_part: a largest PartId of 130 with
                    // a counter at 120 yields a new part id of 131.
                    sql = @"DECLARE @ID" + key + @" int
                                    DECLARE @DID" + key + @" int
                                    SET @ID" + key + @" = 0
                                    SET @DID" + key + @" = 0
                                    IF NOT EXISTS (SELECT * FROM UFSystem..ua_identity   WHERE cacc_id = '{0}'  AND cVouchType = '{1}')
                                    BEGIN
	                                    INSERT INTO UFSystem..ua_identity(cAcc_Id,cVouchType,iFatherId,iChildId) VALUES('{0}','{1}',1,1)
                                    END
                                    ELSE
                                    BEGIN
	                                    UPDATE UFSystem..ua_identity  
	                                    SET ifatherID = ifatherID + 1,ichildID = ichildID + 1
	                                    WHERE cAcc_id = '{0}' AND cVouchType = '{1}'
                                    END

                                    SELECT @ID" + key + @" = ifatherID,@DID" + key + @" = ichildID
                                    FROM  UFSystem..ua_identity  
                                    WHERE cAcc_id = '{0}' AND cVouchType = '{1}'";
                }
                else if (type.Equals(GetID.FATHER))
                {
                    // Only iFatherId moves here; a newly inserted counter row still starts both
                    // counters at 1.
                    sql = @"DECLARE @ID" + key + @" int
                                    SET @ID" + key + @" = 0
                                    IF NOT EXISTS (SELECT * FROM UFSystem..ua_identity   WHERE cacc_id = '{0}'  AND cVouchType = '{1}')
                                    BEGIN
	                                    INSERT INTO UFSystem..ua_identity(cAcc_Id,cVouchType,iFatherId,iChildId) VALUES('{0}','{1}',1,1)
                                    END
                                    ELSE
                                    BEGIN
	                                    UPDATE UFSystem..ua_identity  
	                                    SET ifatherID = ifatherID + 1
	                                    WHERE cAcc_id = '{0}' AND cVouchType = '{1}'
                                    END

                                    SELECT @ID" + key + @" = ifatherID
                                    FROM  UFSystem..ua_identity  
                                    WHERE cAcc_id = '{0}' AND cVouchType = '{1}'";
                }
                else if (type.Equals(GetID.CHILD))
                {
                    // Mirrors FATHER: only iChildId advances and only @DID{key} is declared.
                    sql = @"  DECLARE @DID" + key + @" int
                                    SET @DID" + key + @" = 0
                                    IF NOT EXISTS (SELECT * FROM UFSystem..ua_identity   WHERE cacc_id = '{0}'  AND cVouchType = '{1}')
                                    BEGIN
	                                    INSERT INTO UFSystem..ua_identity(cAcc_Id,cVouchType,iFatherId,iChildId) VALUES('{0}','{1}',1,1)
                                    END
                                    ELSE
                                    BEGIN
	                                    UPDATE UFSystem..ua_identity  
	                                    SET ichildID = ichildID + 1
	                                    WHERE cAcc_id = '{0}' AND cVouchType = '{1}'
                                    END

                                    SELECT @DID" + key + @" = ichildID
                                    FROM  UFSystem..ua_identity  
                                    WHERE cAcc_id = '{0}' AND cVouchType = '{1}'";
                }

                // The values are quoted as literals, so a single quote is doubled first; a null
                // caccId is formatted as an empty string.
                sql = string.Format(sql, EscapeLiteral(caccId), EscapeLiteral(cVouchType));
                // {0} and {1} are the only braces in each template, which string.Format requires;
                // a brace in the key would break the format call.
                return sql;
            }
            catch (Exception)
            {
                // A throw with no operand rethrows the same exception and keeps its stack trace.
                throw;
            }
        }

        /// <summary>
        /// Doubles single quotes so the value stays one T-SQL literal: a'b is written as 'a''b'
        /// between the template's quotes.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            // A null value passes through as null rather than being turned into text.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
