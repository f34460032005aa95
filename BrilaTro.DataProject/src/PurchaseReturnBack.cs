/*
 * Looks up purchase-return arrival vouchers, meaning rows with negative quantity of the ordinary
 * purchase business type, in per-site ERP databases and returns them as JSON. Get groups the
 * requests by WorkPoint and opens a connection and transaction for each site. For each request it
 * resolves the user through DBHelper.GetPersonInfo, builds a filtered query, and runs it on the
 * shared command. It throws when a request finds no rows and merges every result into one table.
 * After all sites are processed, the combined table is serialized with Json.NET.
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
using System.Linq;
using System.Reflection;
using System.Security.Policy;

namespace BrilaTro.DataProject
{
    /// <summary>
    /// oa采购退货
    /// </summary>
    public class PurchaseReturnBack
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        static string connString = ConfigurationManager.AppSettings["ERPConnStr"];
        static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];
        static string Type = ConfigurationManager.AppSettings["Type"];

        /// <summary>
        /// 采购退货单查询
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public string Get(List<LANTAVIAPurchaseReturnBack> infos)
        {
            List<LANTAVIAPurchaseReturnBack> lantaViaSalesShipments = new List<LANTAVIAPurchaseReturnBack>();
            DataTable dt = null, newdt = null;
            if (infos.Count <= 0) { throw new Exception("传送数据为空！"); }
            string result = string.Empty;

            SqlConnection conn = new SqlConnection();
            SqlCommand cmd =new SqlCommand();
            string sql = string.Empty;
            // Each distinct site is handled in its own connection and transaction. The queries
            // only read data, and the transaction is committed after the last item for that site.
            foreach (string org in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, org));
                    conn.Open();
                    SqlTransaction sqlTransaction = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = sqlTransaction;cmd.Connection = conn;
                    foreach (var item in infos)
                    {
                        if ( org != item.WorkPoint)
                        {
                            continue;
                        }
                        LANTAVIAUserInfo uu = new LANTAVIAUserInfo();
                        // The user name placed into the maker filter comes from this lookup, not
                        // from item.User directly. item.User only decides whether that filter is
                        // added.
                        uu = DBHelper.GetPersonInfo(item.User, cmd);
                        if (item.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + item.MTime.ToString());
                        }
                        // Placeholders {0}, {1} and {2} are appended only when their filter
                        // applies. string.Format then fills whichever of them are present, and any
                        // unused arguments are ignored.
                        sql = @" 	SELECT iBillType,A.ID,A.cCode,A.cVenCode,D.cVenName,C.CDEPNAME,A.cDepCode,C.cDepName,A.cpocode,A.cMaker,A.cMakeTime,A.cverifier,A.caudittime,
                             B.Autoid,B.irowno ,B.cInvCode ,B.INUM,B.iQuantity,B.fValidInQuan,B.iPOsID
                             FROM  PU_ArrivalVouch A
                             INNER JOIN PU_ArrivalVouchs B ON A.ID=B.ID
                             INNER JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE
                             INNER JOIN VENDOR D ON A.CVENCODE=D.CVENCODE WHERE 1=1 and  iQuantity<0 and A.cBusType='普通采购'";
                        if (!string.IsNullOrWhiteSpace(item.DNRTCode))
                        {
                            sql += " and a.cCode='{0}'";
                        }
                        if (!string.IsNullOrWhiteSpace(item.MTime.ToString()))
                        {
                            // The comparison uses the first non-null of modify, audit or make
                            // time. For example, with no modify time but an audit time set, the
                            // audit time is compared against MTime.
                            sql += " and ISNULL(a.cModifyTime,ISNULL(a.cAuditTime, ISNULL(a.cModifyTime, a.cmaketime)))>='{1}'";
                        }
                        if (!string.IsNullOrWhiteSpace(item.User))
                        {
                            sql += "and a.CMAKER='{2}'";
                        }
                        // DNRTCode and the user name are escaped with SqlText. MTime is inserted
                        // in its default string form.
                        sql=string.Format(sql, SqlText(item.DNRTCode), item.MTime, SqlText(uu.UserName));
                        dt = DBHelper.SQlReturnData(sql, cmd);
                        // A request that matches nothing aborts the whole call, and this site's
                        // transaction is rolled back in the catch block.
                        if (dt.Rows.Count <= 0 ||dt == null)
                        {
                            throw new Exception("采购退货单：" + item.DNRTCode + "，无信息！");
                        }
                        // The first result table is adopted as is, and each later one is merged
                        // into it, so rows from every site and request end up in one table.
                        if (newdt == null)
                        {
                            newdt = dt;
                        }
                        else
                        {
                            newdt.Merge(dt);
                        }

                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();
                    }
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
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
            // The table is serialized to a JSON array of row objects keyed by column name.
            result = JsonConvert.SerializeObject(newdt);
            return result;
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
