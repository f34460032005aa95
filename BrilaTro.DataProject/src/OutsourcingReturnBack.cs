/*
 * Looks up outsourced-processing arrival vouchers with negative quantities in the U8 database and
 * returns them as JSON. Get groups the requested items by WorkPoint and opens one connection and
 * transaction per distinct work point. For each item of that work point it resolves the user,
 * builds a query filtered by the item's code, time and maker, and merges the rows into one table.
 * Any item whose query finds nothing aborts the whole call, so the merged table is serialized only
 * after every work point succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using BrilaTro.Entity;
using BrilaTro.Common;
using System.Data;
using System.Configuration;
using System.Net.Mail;
using Newtonsoft.Json;
using System.Data.SqlClient;

namespace BrilaTro.DataProject
{
    /// <summary>
    /// 委外采购退货单，字段：订单号，时间范围，制单人
    /// </summary>
    public class OutsourcingReturnBack
    {
        #region 属性
        //日志
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        //ERP数据库连接
        private static string connString = ConfigurationManager.AppSettings["ERPConnStr"];

        private static string ERPDB = ConfigurationManager.AppSettings["ERPDB"];   // U8数据库
        private static string Type = ConfigurationManager.AppSettings["Type"];   // 插件类型
        #endregion
        /// <summary>
        /// Returns a JSON array of the merged header and line rows. The list must hold at least one
        /// item, and an item that matches no rows throws, so no partial result is returned.
        /// </summary>
        public string Get(List<LANTAVIAOutsourcingReturnBack> infos)
        {
            DataTable batchBom = null;//存储合并后的查询结果
            DataTable datatable = null;//存储单次查询结果
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand();
            string str = string.Empty;
            foreach(var model in  infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    // Each distinct WorkPoint selects its own database through
                    // DBHelper.ConnectionStringFor, so items are queried against the connection of
                    // their work point.
                    conn = new SqlConnection(DBHelper.ConnectionStringFor(connString, model));
                    conn.Open();
                    SqlTransaction myTrans = conn.BeginTransaction();
                    cmd = new SqlCommand();
                    cmd.Transaction = myTrans;
                    cmd.Connection = conn;
                    foreach (LANTAVIAOutsourcingReturnBack list in infos)
                    {
                        #region 条件判断
                        //根据站点验证

                        if (model != list.WorkPoint)
                            continue;

                        LANTAVIAUserInfo LANTAVIAUser = new LANTAVIAUserInfo();
                        // The person lookup runs even when User is blank. The maker filter below
                        // compares against the resolved UserName, not the raw User value.
                        LANTAVIAUser = DBHelper.GetPersonInfo(list.User, cmd);
                      
                        //判断默认日期是否准确

                        if (list.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + list.MTime);
                        }
                        #endregion
                        #region  数据获取
                        // 1:单据编号。可以查到指定的委外采购退货单是否存在。
                        // 2:修改时间。可查询该时间之后修改过的委外采购退货单。
                        // 3:制单人。可查询该制单人录入的委外采购退货单。
                        str = $@" 	 SELECT iBillType,A.ID,A.cCode,A.cVenCode,D.cVenName,C.CDEPNAME,A.cDepCode,C.cDepName,A.cpocode,A.cMaker,A.cMakeTime,A.cverifier,A.caudittime,
                             B.Autoid,B.irowno ,B.cInvCode ,B.INUM,B.iQuantity,B.fValidInQuan,B.iPOsID
                             FROM  PU_ArrivalVouch A
                             INNER JOIN PU_ArrivalVouchs B ON A.ID=B.ID
                             INNER JOIN DEPARTMENT C ON A.CDEPCODE=C.CDEPCODE
                             INNER JOIN VENDOR D ON A.CVENCODE=D.CVENCODE WHERE 1=1 and  iQuantity<0 and A.cBusType='委外加工'";

                        // The SQL text is rebuilt for each item, and parameters are cleared first
                        // so the previous item's values are not bound twice. Each optional filter
                        // appends its clause and its parameter together.
                        cmd.Parameters.Clear();
                        if (!string.IsNullOrWhiteSpace(list.ODNRTCode))
                        {
                            str += " and a.cCode=@ODNRTCode";
                            cmd.Parameters.AddWithValue("@ODNRTCode", list.ODNRTCode);
                        }
                        if (!string.IsNullOrWhiteSpace(list.MTime.ToString()))
                        {
                            // The cutoff is compared with the first non-null of modify time, audit
                            // time and make time, so a voucher that was never modified or audited
                            // is filtered by when it was made.
                            str += " and ISNULL(a.cModifyTime,ISNULL(a.cAuditTime, ISNULL(a.cModifyTime, a.cmaketime)))>=@MTime";
                            cmd.Parameters.AddWithValue("@MTime", (object)list.MTime ?? DBNull.Value);
                        }
                        if (!string.IsNullOrWhiteSpace(list.User))
                        {
                            str += " and a.CMAKER=@UserName";
                            cmd.Parameters.AddWithValue("@UserName", (object)LANTAVIAUser.UserName ?? string.Empty);
                        }
                        datatable = DBHelper.SQlReturnData(str, cmd);

                        if (datatable == null || datatable.Rows.Count <= 0)
                        {
                            throw new Exception("委外采购退货单：" + list.ODNRTCode + "，无信息！");
                        }
                        // The first result becomes the accumulator and later results are merged
                        // into it, so the JSON covers every item across all work points.
                        if (batchBom == null)
                            batchBom = datatable;
                        else
                        {
                            batchBom.Merge(datatable);
                        }
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Clear();

                        #endregion
                    }
                    // Only reads run inside the transaction; committing here ends it before the
                    // connection is closed.
                    cmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rows gathered for earlier work points are discarded because the rethrow
                    // means nothing is returned. Callers get a new exception that carries only the
                    // original message.
                    if (cmd.Transaction != null)
                        cmd.Transaction.Rollback();//事务回滚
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

            return JsonConvert.SerializeObject(batchBom);
        }

    }
}
