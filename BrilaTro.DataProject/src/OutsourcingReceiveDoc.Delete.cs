/*
 * Deletes outsourcing receipt documents, including their header and detail rows, from per-site ERP
 * databases, with one transaction per site. Delete groups the input by WorkPoint, opens a
 * connection for each distinct site, and deletes the rows of every item for that site before
 * committing. A failure rolls back only the site in progress; sites committed earlier stay
 * deleted. Settings are read from appSettings once, when the type is initialized. The shared
 * SqlText helper escapes the values that are concatenated into SQL text.
 */
using BrilaTro.Common;
using BrilaTro.Entity;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Security.Policy;

namespace BrilaTro.DataProject
{
    public partial class OutsourcingReceiveDoc
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Each AppSettings lookup yields null when its key is absent, and the value is read only
        /// once for the process.
        /// </summary>
        static string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];
        static string iscurrinum = ConfigurationManager.AppSettings["iscurrinum"];
        static string Type = ConfigurationManager.AppSettings["Type"];
        static string CRNALL = ConfigurationManager.AppSettings["OutIssRCRDNAME"];
        static string CRNA = ConfigurationManager.AppSettings["OMoICRDNAME"];
        static string isArrange = ConfigurationManager.AppSettings["isArrange"];
        static string QTNUM = ConfigurationManager.AppSettings["QTNUM"];
        static string TCRNALL = ConfigurationManager.AppSettings["TOutIssRCRDNAME"];
        static string TCRNA = ConfigurationManager.AppSettings["TOMoICRDNAME"];


        static string IsTimeREP = ConfigurationManager.AppSettings["IsTimeREP"];
        static string TimeREP = ConfigurationManager.AppSettings["TimeREP"];

        /// <summary>
        /// 委外采购入库-删除
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public string Delete(List<LANTAVIAOutsourcingReceiveDoc> infos)
        {
            List<LANTAVIASalesShipmentDoc> lantaViaSalesShipments = new List<LANTAVIASalesShipmentDoc>();
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            string result = string.Empty;

            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            string sql;

            // Each distinct site gets its own connection and transaction. For example, items at
            // sites A, B, A give two passes, and items 1 and 3 are deleted together in A's
            // transaction.
            foreach (string org in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, org));
                    conn.Open();
                    // The transaction is attached to cmd, so the catch block can find it through
                    // cmd.Transaction and roll it back.
                    SqlTransaction sqlTransaction = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = sqlTransaction; cmd.Connection = conn;
                    foreach (var item in infos)
                    {
                        // Every pass walks the full list and skips items from other sites, so the
                        // list is scanned once per distinct site.
                        if (org != item.WorkPoint)
                        {
                            continue;
                        }
                        // An operation time before 2000-01-01 throws inside the transaction. This
                        // also undoes deletions already made for earlier items of the same site.
                        if (item.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + item.MTime.ToString());
                        }

                        // Header and detail deletes for the same ID go to the server as one batch
                        // of two statements, joined with no separator.
                        DBHelper.CmdExecuteNonQuery(
                            "delete  RdRecord01  where  RdRecord01.ID='" + SqlText(item.ID) + "'"
                               + "delete  RdRecords01  where  RdRecords01.ID='" + SqlText(item.ID) + "'"
                            , cmd, "删除委外采购入库单失败！");

                        // Parameters are cleared and the command type is reset so the shared
                        // command starts clean for the next item.
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                    }
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The command's transaction is rolled back before the error is logged. Only
                    // the exception message is carried into the new exception.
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
            // Nothing ever assigns result, so a successful call returns an empty string.
            return result;
        }

        /// <summary>
        /// Builds one text block of header lines and one of detail lines across all bills, then
        /// writes them as two separate info log entries.
        /// </summary>
        private void LogInfo(List<LANTAVIAOutsourcingReceiveDoc> Bills)
        {
            string str = string.Empty;
            string strdetail = string.Empty;
            foreach (LANTAVIAOutsourcingReceiveDoc item in Bills)
            {
                str += "\r\n 表头主键ID：" + item.ID + "，仓库：" + item.WHCode + "，用户：" + item.User + "，站点：" + item.WorkPoint;

                foreach (var detail in item.details)
                {
                    strdetail += "\r\n 表体主键ID： " + detail.ODNDetailID + "，数量：" + detail.Quantity;
                }
            }
            log.Info(str);
            log.Info(strdetail);
        }

        public string GetSerialCode(string ID, string connS)
        {//ID--采购入库单ID
            // The ID is escaped by SqlText before it is formatted into the EXEC text. The
            // procedure's scalar result is returned as a string.
            string sql = "EXEC Addins_GetSerialCode '{0}'";
            sql = string.Format(sql, SqlText(ID));
            string dt = DBHelper.ExecuteScalar(CommandType.Text, sql, connS).ToString();
            return dt;
        }

        /// <summary>
        /// SQL字符串转义
        /// </summary>
        private static string SqlText(object value)
        {
            // A null value becomes an empty string, and each single quote is doubled, so a'b
            // becomes a''b.
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
