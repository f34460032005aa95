/*
 * Records received purchase lots into warehouse bins and writes one matching inbound log row per
 * lot, all within one database transaction. Create opens one connection, starts a transaction and
 * reuses a single command for every item, so the whole batch commits together or rolls back
 * together. Each item's lot and bin data is resolved by joining arrival, delivery, lot, inventory,
 * storage and stack tables.
 */
using BrilaTro.Entity;
using BrilaTro.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;
using System.Reflection;

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace BrilaTro.DataProject
{
    public class CreateWareHouseLotInfo
    {
        static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Connection string read once from the "ConnStr" app setting and shared by every call.
        /// </summary>
        static string connString = ConfigurationManager.AppSettings["ConnStr"];
        static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];
        /// <summary>
        /// Returns the msg string, which is never reassigned, so a successful call returns an empty
        /// string; any failure surfaces as an exception instead.
        /// </summary>
        public string Create(List<LANTAVIAWareHouseLotInfo> infos)
        {
            // An empty list is rejected before any connection is opened.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string msg = string.Empty;
            SqlConnection sqlConn = new SqlConnection(connString);
            sqlConn.Open();
            // The command is bound to this transaction, so every insert for every item belongs to
            // it.
            SqlTransaction tran = sqlConn.BeginTransaction();
            SqlCommand cmd = new SqlCommand();
            cmd.Transaction = tran;
            cmd.Connection = sqlConn;
            try
            {
                foreach (var item in infos)
                {
                    // An operation time earlier than 1 January 2000 aborts the whole batch, for
                    // example a default DateTime of year 1; the catch block then rolls back rows
                    // already inserted for earlier items.
                    if(item.MTime < new DateTime(2000,1,1))
                    {
                        throw new Exception("请输入正确的操作时间：" + item.MTime.ToString());
                    }

                    // Null string fields are sent as empty strings so that every named parameter
                    // always carries a value.
                    cmd.Parameters.AddWithValue("@LotNO", (object)item.LotNO ?? string.Empty);
                    cmd.Parameters.AddWithValue("@BinCode", (object)item.BinCode ?? string.Empty);
                    cmd.Parameters.AddWithValue("@LotQty", (object)item.LotQty ?? string.Empty);
                    cmd.Parameters.AddWithValue("@User", (object)item.User ?? string.Empty);
                    cmd.Parameters.AddWithValue("@MTime", item.MTime);
                    cmd.Parameters.AddWithValue("@ReturnDoc", (object)item.ReturnDoc ?? string.Empty);
                    cmd.Parameters.AddWithValue("@ReturnDocLine", (object)item.ReturnDocLine ?? string.Empty);
                    // Both statements select top 1 from the same joins. The inner join on the user
                    // code means an unknown @User produces no rows. Filtering on c.LotNO and
                    // e.StackCode also drops rows where those left joins found nothing. The log
                    // row gets fixed transaction-type and business-code literals. The last
                    // argument is an item-specific message mentioning the lot number.
                    DBHelper.CmdExecuteNonQuery(
                        @"	insert into LANTAVIAWareHouseLotInfo(ID,LotNO,WHGUID,WHCode,BinGUID,BinCode,INVGUID,INVCode,LotQty,ReceiveDate,MUSER,MTIME,WorkPoint,MUSERName)
	                            select top 1 newid(),@LotNO,d.Serial,d.StorageCode,e.Serial,@BinCode,f.ID,c.ItemCode,@LotQty,getdate(),@User,@MTime,a.WorkPoint,USERName 
	                            from ICSPOArrive a --到货单
	                            left join ICSASNDetail b on a.STNO=b.STNO and a.WorkPoint=b.WorkPoint --送货单
	                            left join ICSITEMLot c on b.LOTNO=c.LotNO and b.WorkPoint=c.WorkPoint --条码
								left join ICSINVENTORY f on c.ItemCode=f.INVCODE and c.WorkPoint= f.WorkPoint  --物料
	                            left join LANTAVIAStorage d on a.cWhCode=d.StorageCode and a.WorkPoint=d.WorkPoint --仓库
	                            left join LANTAVIAStack e on d.Serial=e.Storage_Serial and d.WorkPoint=e.WorkPoint --库位
                                inner join dbo. Sys_User on USERCODE=@User  
                                where c.LotNO=@LotNO and e.StackCode=@BinCode 
                            --插入出入库记录
	                            insert into LANTAVIAWareHouseLotInfoLog(ID,TransNO,TransLine,ITEMCODE,LotNO,TOStorageCODE,TOStackCODE,TransQTY,MUSER,MTIME,WorkPoint,MUSERName,TransType,BusinessCode,ReturnDoc,ReturnDocLine)
	                            select top 1 newid(),c.TransNO,c.TransLine,c.ItemCODE,@LotNO,d.StorageCode,@BinCode,@LotQty,@User,@MTime,a.WorkPoint ,USERName,'收','采购入库',@ReturnDoc,@ReturnDocLine
	                            from ICSPOArrive a --到货单
                                left join ICSASNDetail b on a.STNO=b.STNO and a.WorkPoint=b.WorkPoint --送货单
	                            left join ICSITEMLot c on b.LOTNO=c.LotNO and b.WorkPoint=c.WorkPoint --条码
								left join ICSINVENTORY f on c.ItemCode=f.INVCODE and c.WorkPoint= f.WorkPoint  --物料
	                            left join LANTAVIAStorage d on a.cWhCode=d.StorageCode and a.WorkPoint=d.WorkPoint --仓库
	                            left join LANTAVIAStack e on d.Serial=e.Storage_Serial and d.WorkPoint=e.WorkPoint --库位
                                inner join dbo. Sys_User on USERCODE=@User  
                                where c.LotNO=@LotNO  and e.StackCode=@BinCode ",
                        cmd,
                        "条码：" + item.LotNO + "未查询到对应数据！");
                    cmd.CommandType = CommandType.Text;
                    // The command is reused for the next item, so its parameters are cleared;
                    // adding the same names again without this would duplicate them.
                    cmd.Parameters.Clear();
                }
                // Commits only after every item has been inserted.
                cmd.Transaction.Commit();
                return msg;
            }
            catch (Exception ex)
            {
                // Rolls back the whole batch, then rethrows a plain Exception that carries only
                // the original message.
                if (cmd.Transaction != null)
                    cmd.Transaction.Rollback();
                log.Error(ex.Message);
                throw new Exception(ex.Message);
            }
            finally
            {
                // Runs on both the success and failure paths, so the connection is closed and
                // disposed either way.
                if (sqlConn.State == ConnectionState.Open)
                    sqlConn.Close();
                sqlConn.Dispose();
            }
        }
    }
}
