/*
 * Records inspection results for lot barcodes in one database transaction. Create checks the list
 * and each item's time, then runs one SQL batch per item that rejects an already inspected lot or
 * inserts an inspection row built from that lot's ASN, arrival and user rows. Any failure rolls
 * back every insert of the call, is logged, and is rethrown with only its message.
 */
using BrilaTro.Common;
using BrilaTro.Entity;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace BrilaTro.DataProject
{
    public class CreatePOTest
    {
        /// <summary>
        /// Logger named after this class, shared by all instances.
        /// </summary>
        static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //数据库连接字符串
        static string connString = ConfigurationManager.AppSettings["ConnStr"];

        static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];

        public string Create(List<ICSPOTest> infos)
        {
            // An empty list is rejected before any connection opens; a null list fails here with a
            // NullReferenceException.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string message = string.Empty;

            SqlConnection conn = new SqlConnection(connString);
            conn.Open();

            // One transaction and one command serve every item, so the inserts of a call commit or
            // roll back together.
            SqlTransaction trans = conn.BeginTransaction();

            SqlCommand cmd = new SqlCommand();
            cmd.Transaction = trans;
            cmd.Connection = conn;
            try
            {
                foreach (var item in infos)
                {
                    // A time before 1 Jan 2000, such as an unset DateTime.MinValue, aborts the
                    // whole batch.
                    if (item.MTime < new DateTime(2000, 1, 1))
                    {
                        throw new Exception("请输入正确的操作时间：" + item.MTime.ToString());
                    }
                    // Clearing first keeps the previous item's parameters from being added a
                    // second time under the same names.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@LotNO", ToText(item.LotNO));
                    cmd.Parameters.AddWithValue("@YLOTQTY", ToText(item.YLOTQTY));
                    cmd.Parameters.AddWithValue("@NLOTQTY", ToText(item.NLOTQTY));
                    cmd.Parameters.AddWithValue("@BadCause", ToText(item.BadCause));
                    cmd.Parameters.AddWithValue("@User", ToText(item.User));
                    cmd.Parameters.AddWithValue("@MTime", item.MTime);
                    // RAISERROR at severity 16 makes SqlClient throw, which reaches the catch and
                    // rolls back. The insert writes one row per matching detail and arrival row,
                    // and none if @User has no Sys_User row.
                    DBHelper.CmdExecuteNonQuery(" IF EXISTS(SELECT LotNO  FROM ICSINSPECTION WHERE LotNO=@LotNO )\r\n\t                                         " +
                                                                @"RAISERROR('条码：%s，已检验过的条码不能再次检验！',16,1,@LotNO)
                            else
                            insert into ICSINSPECTION(ID,TransNO,TransLine,LotNO,INVCODE,VENDORITEMCODE,VENDORCODE,VenderLotNO,PRODUCTDATE,
							LOTQTY,YLOTQTY,NLOTQTY,BadCause,MUSER,MUSERName,MTIME,WorkPoint
							)
							select  newid(),c.cCode,c.irowno,@LotNO,c.cInvCode,b.ITEMCODE,a.VENDORCODE,c.Batch,getdate(),c.iQuantity ,@YLOTQTY,@NLOTQTY,@BadCause,@User,UserName ,@MTime,b.WorkPoint from ICSASN a
							left join dbo.ICSASNDETAIL b on a.STNO=b.STNO 
							left join ICSPOArrive c on b.STNO=c.STNO and b.ITEMCODE=c.cInvCode
							left join ICSINVENTORY d on b.itemcode=d.INVCODE 
                            inner join dbo. Sys_User on USERCODE=@User
                            where b.lotno=@LotNO", cmd, "条码：" + item.LotNO + "未查询到对应数据！");
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Clear();
                }
                
                // Commits only after every item has run without an exception.
                cmd.Transaction.Commit();

                return message;
            }
            catch (Exception ex)
            {
                if (cmd.Transaction != null)
                {
                    cmd.Transaction.Rollback();
                }
                log.Error(ex.Message);//记录异常信息
                // Only the message survives; the original exception type and stack trace are not
                // passed on.
                throw new Exception(ex.Message);
            }
            finally
            {
                // Runs after both commit and rollback, so the connection is closed and disposed
                // either way.
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }

                conn.Dispose();
            }
        }

        private static string ToText(object value)
        {
            // Null becomes an empty string and other values their ToString text, e.g. a quantity
            // of 5 is sent as "5".
            return value == null ? string.Empty : value.ToString();
        }

        private static string EscapeSql(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return value.ToString().Replace("'", "''");
        }
    }
}
