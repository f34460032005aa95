/*
 * Looks up finished-goods receipt records and returns them as JSON. Get splits the requested items
 * by WorkPoint and opens one connection and transaction per distinct work point through DBHelper.
 * For each item it resolves the user, builds a filtered query over receipt headers, lines,
 * departments and warehouses, and runs it. Every result table is merged into a single table, which
 * is then serialized. The first failure rolls back that work point's transaction, is logged, and
 * is rethrown to the caller as a plain Exception carrying only the message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using BrilaTro.Common;
using BrilaTro.Entity;
using log4net;
using Newtonsoft.Json;

namespace BrilaTro.DataProject
{
    /// <summary>
    /// 产品入库单
    /// </summary>
    public partial class ManufactureReceiveDoc
    {
        /// <summary>
        /// 查询成品入库单
        /// </summary>
        /// <param name="infos"></param>
        /// <returns></returns>
        public string Get(List<LANTAVIAManufactureReceiveDoc> infos)
        {
            DataTable dt = null;
            DataTable dt2 = null;
            // An empty request list is rejected before any connection is opened.
            if (infos.Count <= 0)
            {
                throw new Exception("传送数据为空！");
            }
            SqlConnection sqlConn = new SqlConnection();
            SqlCommand sqlCmd = new SqlCommand();
            string strsql = string.Empty;
            // Each distinct work point gets its own connection string, so items are queried
            // against the database chosen for their work point.
            foreach (string cnItem in infos.Select(t => t.WorkPoint).Distinct().ToList())
            {
                try
                {
                    sqlConn = new SqlConnection(DBHelper.ConnectionStringFor(connString, cnItem));
                    sqlConn.Open();
                    SqlTransaction sqlTran = sqlConn.BeginTransaction();
                    sqlCmd = new SqlCommand();
                    sqlCmd.Transaction = sqlTran;
                    sqlCmd.Connection = sqlConn;
                    foreach (LANTAVIAManufactureReceiveDoc model in infos.Where(m => cnItem == m.WorkPoint))
                    {
                        LANTAVIAUserInfo modelPerson = new LANTAVIAUserInfo();
                        // The person lookup runs on the same command and transaction before the
                        // query for this item is built.
                        modelPerson = DBHelper.GetPersonInfo(model.User, sqlCmd);

                        // Any operation time earlier than 2000-01-01 rejects the whole call.
                        if (model.MTime < new DateTime(2000, 1, 1))
                        {
                            throw new Exception("请输入正确的操作时间：" + model.MTime);
                        }

                        strsql = $@" select a.ID,a.cCode,a.cDepCode,c.cDepName,a.cWhCode,d.cWhName,a.cMPoCode ,a.cMaker ,a.dnmaketime ,a.cHandler ,a.dnverifytime ,
                             b.AutoID,b.iRSRowNO ,b.cInvCode ,b.iQuantity ,b.iNum ,b.iMPoIds  from rdrecord10 a 
                             left join rdrecords10 b on a.ID=b.ID
                             left join Department c on a.cDepCode=c.cDepCode
                             left join Warehouse d on a.cWhCode=d.cWhCode WHERE 1=1";

                        // The command is reused for every item, so parameters left over from the
                        // user lookup or from earlier items must be cleared first.
                        sqlCmd.Parameters.Clear();

                        if (!string.IsNullOrWhiteSpace(model.MRCVCode))
                        {
                            strsql += " and a.cCode=@MRCVCode";
                            sqlCmd.Parameters.AddWithValue("@MRCVCode", model.MRCVCode);
                        }

                        // The time filter is always added, because a DateTime's string form is
                        // never blank. The record's time is its modify time, or else its verify
                        // time, or else its make time.
                        if (!string.IsNullOrWhiteSpace(model.MTime.ToString()))
                        {
                            strsql += " and ISNULL(a.dnmodifytime,ISNULL(a.dnverifytime, ISNULL(a.dnmodifytime, a.dnmaketime)))>=@MTime";
                            sqlCmd.Parameters.AddWithValue("@MTime", model.MTime);
                        }

                        if (!string.IsNullOrWhiteSpace(model.User))
                        {
                            strsql += " and a.CMAKER=@UserName";
                            // The filter uses the user name resolved by the lookup rather than the
                            // raw User value, and sends DBNull when the lookup has no name.
                            sqlCmd.Parameters.AddWithValue("@UserName", (object)modelPerson.UserName ?? DBNull.Value);
                        }

                        dt = DBHelper.SQlReturnData(strsql, sqlCmd);
                        if (dt.Rows.Count <= 0 || dt == null)
                        {
                            throw new Exception("成品入库单：" + model.MRCVCode + "，无信息！");
                        }

                        // The first result table becomes the accumulator, and every later table is
                        // merged into it, so one table holds rows from all items and work points.
                        if (dt2 == null)
                        {
                            dt2 = dt;
                        }
                        else
                        {
                            dt2.Merge(dt);
                        }

                        sqlCmd.CommandType = CommandType.Text;
                        sqlCmd.Parameters.Clear();
                    }

                    // The commit runs only after every item for this work point has returned rows.
                    sqlCmd.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    if (sqlCmd.Transaction != null)
                    {
                        sqlCmd.Transaction.Rollback();
                    }

                    log.Error(ex.Message);
                    throw new Exception(ex.Message);
                }
                finally
                {
                    if (sqlConn.State == ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }

                    sqlConn.Dispose();
                }
            }

            return JsonConvert.SerializeObject(dt2);
        }
    }
}
