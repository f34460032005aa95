using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using BrilaTro.Entity;

namespace BrilaTro.Common
{
    /// <summary>
    /// The data layer's access to the ERP database. The SQL of the callers runs on the caller's
    /// command and transaction with the parameters the caller set. The lookups of this class run
    /// on a second command over the same connection and transaction, so the caller's CommandText
    /// and parameters stay as they were.
    /// </summary>
    public static class DBHelper
    {
        #region The caller's SQL

        /// <summary>
        /// The connection string of a WorkPoint's database, as SalesShipmentDocNegative builds it:
        /// the WorkPoint fills {0} in each value of the template, so it stays one value and sets
        /// no other key.
        /// </summary>
        public static string ConnectionStringFor(string connString, string workPoint)
        {
            DbConnectionStringBuilder template = new DbConnectionStringBuilder { ConnectionString = connString };
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            foreach (string key in template.Keys)
            {
                builder[key] = string.Format(Convert.ToString(template[key]), workPoint);
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Runs the caller's query and returns its first result set.
        /// </summary>
        public static DataTable SQlReturnData(string sql, SqlCommand cmd)
        {
            DataTable dt = new DataTable();
            if (cmd == null)
            {
                // A query without a command names its catalog, so it runs on a connection of
                // its own outside any transaction.
                using (SqlConnection conn = new SqlConnection(string.Format(ConfigurationManager.AppSettings["ERPConnStr"], "UFSystem")))
                using (SqlCommand own = new SqlCommand(sql, conn))
                {
                    conn.Open();
                    new SqlDataAdapter(own).Fill(dt);
                }
                return dt;
            }
            cmd.CommandText = sql;
            new SqlDataAdapter(cmd).Fill(dt);
            return dt;
        }

        /// <summary>
        /// Runs the caller's statements and returns every result set. The tables keep the
        /// adapter's names (Table, Table1, ...), which the callers' DataSet.Merge relies on.
        /// </summary>
        public static DataSet SQlReturnDataSet(string sql, SqlCommand cmd)
        {
            DataSet ds = new DataSet();
            cmd.CommandText = sql;
            new SqlDataAdapter(cmd).Fill(ds);
            return ds;
        }

        /// <summary>
        /// Runs the caller's statement; when it changes no row, throws with the caller's message.
        /// </summary>
        public static void CmdExecuteNonQuery(string sql, SqlCommand cmd, string message)
        {
            cmd.CommandText = sql;
            if (cmd.ExecuteNonQuery() <= 0)
            {
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Runs the caller's statement and tells whether it changed any row.
        /// </summary>
        public static bool ExecuteNonQuery(string sql, SqlCommand cmd)
        {
            cmd.CommandText = sql;
            return cmd.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Runs one statement on a connection of its own and returns the first value.
        /// </summary>
        public static object ExecuteScalar(CommandType cmdType, string sql, string connStr)
        {
            using (SqlConnection conn = new SqlConnection(connStr))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandType = cmdType;
                conn.Open();
                return cmd.ExecuteScalar();
            }
        }

        #endregion

        #region IDs, numbers and lookups

        /// <summary>
        /// Reserves one header ID and count line IDs of the voucher type in UFSystem..UA_Identity.
        /// iFatherId is the header ID; iChildId is the highest line ID reserved, and the callers
        /// count down from it.
        /// </summary>
        public static Dictionary<string, int> GetAllCode(string cAcc_Id, string cVouchType, string count, string workPoint, SqlCommand cmd)
        {
            int lines = Convert.ToInt32(count);
            string where = " WHERE cAcc_Id=@cAcc_Id AND cVouchType=@cVouchType";
            int changed = Execute(cmd, "UPDATE UFSystem..UA_Identity SET iFatherId=iFatherId+1,iChildId=iChildId+@Count" + where,
                P("@cAcc_Id", cAcc_Id), P("@cVouchType", cVouchType), P("@Count", lines));
            if (changed == 0)
            {
                Execute(cmd, "INSERT INTO UFSystem..UA_Identity (cAcc_Id,cVouchType,iFatherId,iChildId) VALUES (@cAcc_Id,@cVouchType,1,@Count)",
                    P("@cAcc_Id", cAcc_Id), P("@cVouchType", cVouchType), P("@Count", lines));
            }
            DataTable dt = Query(cmd, "SELECT iFatherId,iChildId FROM UFSystem..UA_Identity" + where,
                P("@cAcc_Id", cAcc_Id), P("@cVouchType", cVouchType));
            Dictionary<string, int> ids = new Dictionary<string, int>();
            ids.Add("iFatherId", Convert.ToInt32(dt.Rows[0]["iFatherId"]));
            ids.Add("iChildId", Convert.ToInt32(dt.Rows[0]["iChildId"]));
            return ids;
        }

        /// <summary>
        /// Takes the next document number of the card number. Numbers run per card number and
        /// month in VoucherHistory (cSeed is the month, cNumber the last number given) and read
        /// yyyyMM followed by the running number in four digits, e.g. 2024050001. The maker and
        /// the receive/dispatch code do not enter the number.
        /// </summary>
        public static string GetAllRDCode(string cardNumber, string date, string maker, string rdCode, string workPoint, SqlCommand cmd)
        {
            DateTime day;
            if (!DateTime.TryParse(date, out day))
            {
                day = DateTime.Now;
            }
            string seed = day.ToString("yyyyMM");
            string where = " WHERE CardNumber=@CardNumber AND cSeed=@cSeed";
            int changed = Execute(cmd, "UPDATE VoucherHistory SET cNumber=CAST(CAST(cNumber AS int)+1 AS nvarchar(30))" + where,
                P("@CardNumber", cardNumber), P("@cSeed", seed));
            if (changed == 0)
            {
                Execute(cmd, "INSERT INTO VoucherHistory (CardNumber,cSeed,cNumber) VALUES (@CardNumber,@cSeed,'1')",
                    P("@CardNumber", cardNumber), P("@cSeed", seed));
            }
            DataTable dt = Query(cmd, "SELECT cNumber FROM VoucherHistory" + where, P("@CardNumber", cardNumber), P("@cSeed", seed));
            return seed + Convert.ToInt32(dt.Rows[0]["cNumber"]).ToString().PadLeft(4, '0');
        }

        /// <summary>
        /// The card number of a voucher, by the voucher's name (e.g. 材料出库单).
        /// </summary>
        public static string GetCardNumber(string cardName, SqlCommand cmd)
        {
            DataTable dt = Query(cmd, "SELECT CardNumber FROM Vouchers WHERE CardName=@CardName", P("@CardName", cardName));
            if (dt.Rows.Count == 0)
            {
                throw new Exception("单据类型不存在：" + cardName);
            }
            return dt.Rows[0]["CardNumber"].ToString();
        }

        /// <summary>
        /// The default template (VT_ID) of a card number; empty when the card has none.
        /// </summary>
        public static string GetDefaultTemplate(string cardNumber, SqlCommand cmd)
        {
            DataTable dt = Query(cmd, "SELECT DEF_ID FROM Vouchers WHERE CardNumber=@CardNumber", P("@CardNumber", cardNumber));
            return dt.Rows.Count == 0 ? "" : dt.Rows[0]["DEF_ID"].ToString();
        }

        /// <summary>
        /// The receive/dispatch category code of a category name; empty when there is none.
        /// </summary>
        public static string GetRDCode(string cRdName, SqlCommand cmd)
        {
            DataTable dt = Query(cmd, "SELECT cRdCode FROM Rd_Style WHERE cRdName=@cRdName", P("@cRdName", cRdName));
            return dt.Rows.Count == 0 ? "" : dt.Rows[0]["cRdCode"].ToString();
        }

        /// <summary>
        /// The receive/dispatch category of the source requisition (MaterialAppVouch, by code).
        /// </summary>
        public static string GetllRDCode(string sourceCode, SqlCommand cmd)
        {
            DataTable dt = Query(cmd, "SELECT cRdCode FROM MaterialAppVouch WHERE cCode=@cCode", P("@cCode", sourceCode));
            return dt.Rows.Count == 0 ? "" : dt.Rows[0]["cRdCode"].ToString();
        }

        /// <summary>
        /// The name and department of a person code; an unknown code throws.
        /// </summary>
        public static LANTAVIAUserInfo GetPersonInfo(string cPersonCode, SqlCommand cmd)
        {
            DataTable dt = Query(cmd, "SELECT cPersonName,cDepCode FROM Person WHERE cPersonCode=@cPersonCode", P("@cPersonCode", cPersonCode));
            if (dt.Rows.Count == 0)
            {
                throw new Exception("人员编码不存在：" + cPersonCode);
            }
            LANTAVIAUserInfo info = new LANTAVIAUserInfo();
            info.UserName = dt.Rows[0]["cPersonName"].ToString();
            info.DepCode = dt.Rows[0]["cDepCode"].ToString();
            return info;
        }

        /// <summary>
        /// True when stock may be posted: false while the stock consolidation (整理现存量) of the
        /// WorkPoint's account is running, which the ERP lists in UFSystem..UA_Task.
        /// </summary>
        public static bool IsInventoryConsolidation(SqlCommand cmd, string workPoint)
        {
            DataTable dt = Query(cmd, "SELECT COUNT(*) FROM UFSystem..UA_Task WHERE cAcc_Id=@cAcc_Id AND cFunction=@cFunction",
                P("@cAcc_Id", workPoint.Split('_')[1]), P("@cFunction", "整理现存量"));
            return Convert.ToInt32(dt.Rows[0][0]) == 0;
        }

        /// <summary>
        /// Whether the item is batch-managed (Inventory.bInvBatch).
        /// </summary>
        public static bool bInvBatch(string cInvCode, SqlCommand cmd)
        {
            DataTable dt = Query(cmd, "SELECT bInvBatch FROM Inventory WHERE cInvCode=@cInvCode", P("@cInvCode", cInvCode));
            return dt.Rows.Count > 0 && !dt.Rows[0].IsNull(0) && Convert.ToBoolean(dt.Rows[0][0]);
        }

        /// <summary>
        /// Checks the ten free-item values of a line: a value may be given only for a free item
        /// that is in use, that is one that some item has switched on (Inventory.bFree1..bFree10).
        /// </summary>
        public static void ISCFREE(string cFree1, string cFree2, string cFree3, string cFree4, string cFree5,
            string cFree6, string cFree7, string cFree8, string cFree9, string cFree10, SqlCommand cmd)
        {
            string[] values = { cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10 };
            for (int i = 0; i < values.Length; i++)
            {
                if (string.IsNullOrEmpty(values[i]))
                {
                    continue;
                }
                DataTable dt = Query(cmd, "SELECT COUNT(*) FROM Inventory WHERE bFree" + (i + 1) + "=1");
                if (Convert.ToInt32(dt.Rows[0][0]) == 0)
                {
                    throw new Exception("自由项" + (i + 1) + "未启用，不能传入值：" + values[i]);
                }
            }
        }

        #endregion

        #region Current stock

        /// <summary>
        /// Changes CurrentStock for item, warehouse, batch, VMI vendor and free items, adding the
        /// row when it is missing, and records the line (iFatherId, iChildId) in
        /// vouchKey.TableName when the on-hand quantity changes. iQuantity and iNum change the
        /// stock; the other amounts change the to-do quantities: fOut (to be issued), fIn (to be
        /// received), fTransIn and fTransOut (transfers). Every caller passes empty strings for
        /// the four strings after vouchKey.
        /// </summary>
        public static void UpdateCurrentStockCCGC(SqlCommand cmd, string cInvCode, string cWhCode, string cBatch,
            decimal iQuantity, decimal iNum,
            string cFree1, string cFree2, string cFree3, string cFree4, string cFree5,
            string cFree6, string cFree7, string cFree8, string cFree9, string cFree10,
            string cVMIVenCode, VouchKey vouchKey, string cReserve1, string cReserve2, string cReserve3, string cReserve4,
            decimal fOutQuantity, decimal fOutNum, decimal fInQuantity, decimal fInNum,
            decimal fTransInQuantity, decimal fTransInNum, decimal fTransOutQuantity, decimal fTransOutNum,
            int iFatherId, int iChildId)
        {
            string[] free = { cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10 };
            string where = " WHERE cWhCode=@cWhCode AND cInvCode=@cInvCode AND cBatch=@cBatch AND cVMIVenCode=@cVMIVenCode";
            for (int i = 1; i <= 10; i++)
            {
                where += " AND cFree" + i + "=@cFree" + i;
            }
            Func<List<SqlParameter>> keys = () =>
            {
                List<SqlParameter> list = new List<SqlParameter>();
                list.Add(P("@cWhCode", cWhCode ?? ""));
                list.Add(P("@cInvCode", cInvCode ?? ""));
                list.Add(P("@cBatch", cBatch ?? ""));
                list.Add(P("@cVMIVenCode", cVMIVenCode ?? ""));
                for (int i = 0; i < 10; i++)
                {
                    list.Add(P("@cFree" + (i + 1), free[i] ?? ""));
                }
                list.Add(P("@iQuantity", iQuantity));
                list.Add(P("@iNum", iNum));
                list.Add(P("@fOutQuantity", fOutQuantity));
                list.Add(P("@fOutNum", fOutNum));
                list.Add(P("@fInQuantity", fInQuantity));
                list.Add(P("@fInNum", fInNum));
                list.Add(P("@fTransInQuantity", fTransInQuantity));
                list.Add(P("@fTransInNum", fTransInNum));
                list.Add(P("@fTransOutQuantity", fTransOutQuantity));
                list.Add(P("@fTransOutNum", fTransOutNum));
                return list;
            };
            int changed = Execute(cmd, @"UPDATE CurrentStock SET iQuantity=ISNULL(iQuantity,0)+@iQuantity,iNum=ISNULL(iNum,0)+@iNum,
                fOutQuantity=ISNULL(fOutQuantity,0)+@fOutQuantity,fOutNum=ISNULL(fOutNum,0)+@fOutNum,
                fInQuantity=ISNULL(fInQuantity,0)+@fInQuantity,fInNum=ISNULL(fInNum,0)+@fInNum,
                fTransInQuantity=ISNULL(fTransInQuantity,0)+@fTransInQuantity,fTransInNum=ISNULL(fTransInNum,0)+@fTransInNum,
                fTransOutQuantity=ISNULL(fTransOutQuantity,0)+@fTransOutQuantity,fTransOutNum=ISNULL(fTransOutNum,0)+@fTransOutNum" + where,
                keys().ToArray());
            if (changed == 0)
            {
                List<SqlParameter> values = keys();
                values.Add(P("@ItemId", GetItemId(cmd, cInvCode ?? "", free)));
                Execute(cmd, @"INSERT INTO CurrentStock (cWhCode,cInvCode,ItemId,cBatch,cVMIVenCode,
                    cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10,iQuantity,iNum,
                    fOutQuantity,fOutNum,fInQuantity,fInNum,fTransInQuantity,fTransInNum,fTransOutQuantity,fTransOutNum)
                    VALUES (@cWhCode,@cInvCode,@ItemId,@cBatch,@cVMIVenCode,
                    @cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10,@iQuantity,@iNum,
                    @fOutQuantity,@fOutNum,@fInQuantity,@fInNum,@fTransInQuantity,@fTransInNum,@fTransOutQuantity,@fTransOutNum)",
                    values.ToArray());
            }
            // Only a change of the on-hand quantity is a stock line of the voucher; a line that
            // is already listed (a second call for the same line) is not listed again.
            if (iQuantity != 0 && vouchKey != null && !string.IsNullOrEmpty(vouchKey.TableName))
            {
                DataTable dt = Query(cmd, "SELECT COUNT(*) FROM " + vouchKey.TableName + " WHERE IDUN=@IDUN AND IDSUN=@IDSUN",
                    P("@IDUN", iFatherId), P("@IDSUN", iChildId));
                if (Convert.ToInt32(dt.Rows[0][0]) == 0)
                {
                    Execute(cmd, "INSERT INTO " + vouchKey.TableName + " (IDUN,IDSUN,cVouTypeUN,cBustypeUN) VALUES (@IDUN,@IDSUN,@cVouTypeUN,@cBustypeUN)",
                        P("@IDUN", iFatherId), P("@IDSUN", iChildId),
                        P("@cVouTypeUN", vouchKey.cVouchTypeUN), P("@cBustypeUN", vouchKey.cBustypeUN));
                }
            }
        }

        /// <summary>
        /// The call form of CreateOutsourcingReceiveDocByPU, with the batch cost before the to-do
        /// amounts. CurrentStock holds no cost, and the caller passes 0.
        /// </summary>
        public static void UpdateCurrentStockCCGC(SqlCommand cmd, string cInvCode, string cWhCode, string cBatch,
            decimal iQuantity, decimal iNum,
            string cFree1, string cFree2, string cFree3, string cFree4, string cFree5,
            string cFree6, string cFree7, string cFree8, string cFree9, string cFree10,
            string cVMIVenCode, VouchKey vouchKey, string cReserve1, string cReserve2, string cReserve3, string cReserve4,
            decimal batchCost,
            decimal fOutQuantity, decimal fOutNum, decimal fInQuantity, decimal fInNum,
            decimal fTransInQuantity, decimal fTransInNum, decimal fTransOutQuantity, decimal fTransOutNum,
            int iFatherId, int iChildId)
        {
            UpdateCurrentStockCCGC(cmd, cInvCode, cWhCode, cBatch, iQuantity, iNum,
                cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10,
                cVMIVenCode, vouchKey, cReserve1, cReserve2, cReserve3, cReserve4,
                fOutQuantity, fOutNum, fInQuantity, fInNum, fTransInQuantity, fTransInNum, fTransOutQuantity, fTransOutNum,
                iFatherId, iChildId);
        }

        /// <summary>
        /// The SCM_Item ID of an item with its free items, added when missing.
        /// </summary>
        private static int GetItemId(SqlCommand cmd, string cInvCode, string[] free)
        {
            string where = " WHERE cInvCode=@cInvCode";
            for (int i = 1; i <= 10; i++)
            {
                where += " AND cFree" + i + "=@cFree" + i;
            }
            Func<SqlParameter[]> keys = () =>
            {
                List<SqlParameter> list = new List<SqlParameter>();
                list.Add(P("@cInvCode", cInvCode));
                for (int i = 0; i < 10; i++)
                {
                    list.Add(P("@cFree" + (i + 1), free[i] ?? ""));
                }
                return list.ToArray();
            };
            DataTable dt = Query(cmd, "SELECT Id FROM SCM_Item" + where, keys());
            if (dt.Rows.Count == 0)
            {
                Execute(cmd, @"INSERT INTO SCM_Item (cInvCode,cFree1,cFree2,cFree3,cFree4,cFree5,cFree6,cFree7,cFree8,cFree9,cFree10)
                    VALUES (@cInvCode,@cFree1,@cFree2,@cFree3,@cFree4,@cFree5,@cFree6,@cFree7,@cFree8,@cFree9,@cFree10)", keys());
                dt = Query(cmd, "SELECT Id FROM SCM_Item" + where, keys());
            }
            return Convert.ToInt32(dt.Rows[0]["Id"]);
        }

        #endregion

        #region Lists and tables

        /// <summary>
        /// One row per object, one column per public field or property.
        /// </summary>
        public static DataTable ToDataTable<T>(List<T> list)
        {
            DataTable dt = new DataTable(typeof(T).Name);
            List<MemberInfo> members = Members(typeof(T));
            foreach (MemberInfo m in members)
            {
                Type type = MemberType(m);
                dt.Columns.Add(m.Name, Nullable.GetUnderlyingType(type) ?? type);
            }
            foreach (T item in list)
            {
                DataRow row = dt.NewRow();
                foreach (MemberInfo m in members)
                {
                    object value = m is FieldInfo ? ((FieldInfo)m).GetValue(item) : ((PropertyInfo)m).GetValue(item, null);
                    row[m.Name] = value ?? DBNull.Value;
                }
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// One object per row, each public field or property set from the column of its name.
        /// </summary>
        public static List<T> ConvertTo<T>(DataTable dt) where T : new()
        {
            List<MemberInfo> members = Members(typeof(T)).Where(m => dt.Columns.Contains(m.Name)).ToList();
            List<T> list = new List<T>();
            foreach (DataRow row in dt.Rows)
            {
                T item = new T();
                foreach (MemberInfo m in members)
                {
                    if (row.IsNull(m.Name))
                    {
                        continue;
                    }
                    Type type = MemberType(m);
                    object value = Convert.ChangeType(row[m.Name], Nullable.GetUnderlyingType(type) ?? type);
                    if (m is FieldInfo)
                    {
                        ((FieldInfo)m).SetValue(item, value);
                    }
                    else
                    {
                        ((PropertyInfo)m).SetValue(item, value, null);
                    }
                }
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Merges the rows that are equal in the ID, batch and item columns into one row, whose
        /// quantity column holds the sum of theirs. cmd is taken for the call form only.
        /// </summary>
        public static DataTable MergeDataTable(DataTable dt, string idColumn, string batchColumn, string quantityColumn, string invColumn, SqlCommand cmd)
        {
            DataTable merged = dt.Clone();
            Dictionary<string, DataRow> rows = new Dictionary<string, DataRow>();
            foreach (DataRow row in dt.Rows)
            {
                string key = row[idColumn] + "\u0001" + row[batchColumn] + "\u0001" + row[invColumn];
                DataRow first;
                if (rows.TryGetValue(key, out first))
                {
                    first[quantityColumn] = Convert.ToDecimal(first[quantityColumn]) + Convert.ToDecimal(row[quantityColumn]);
                }
                else
                {
                    first = merged.Rows.Add(row.ItemArray);
                    rows.Add(key, first);
                }
            }
            return merged;
        }

        private static List<MemberInfo> Members(Type type)
        {
            List<MemberInfo> members = new List<MemberInfo>();
            members.AddRange(type.GetFields(BindingFlags.Public | BindingFlags.Instance));
            members.AddRange(type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0));
            return members;
        }

        private static Type MemberType(MemberInfo m)
        {
            return m is FieldInfo ? ((FieldInfo)m).FieldType : ((PropertyInfo)m).PropertyType;
        }

        #endregion

        #region The helpers' own commands

        private static SqlParameter P(string name, object value)
        {
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// A second command on the caller's connection and transaction.
        /// </summary>
        private static SqlCommand Own(SqlCommand cmd, string sql, SqlParameter[] parameters)
        {
            SqlCommand own = new SqlCommand(sql, cmd.Connection, cmd.Transaction);
            own.Parameters.AddRange(parameters);
            return own;
        }

        private static DataTable Query(SqlCommand cmd, string sql, params SqlParameter[] parameters)
        {
            DataTable dt = new DataTable();
            using (SqlCommand own = Own(cmd, sql, parameters))
            {
                new SqlDataAdapter(own).Fill(dt);
            }
            return dt;
        }

        private static int Execute(SqlCommand cmd, string sql, params SqlParameter[] parameters)
        {
            using (SqlCommand own = Own(cmd, sql, parameters))
            {
                return own.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
