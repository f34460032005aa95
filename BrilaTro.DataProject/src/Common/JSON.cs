using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;

namespace BrilaTro.DataProject
{
    /// <summary>
    /// Turns the result sets of a job into its JSON answer: the rows of the first table, each
    /// with the rows of the second table that have the same key value nested under detailName.
    /// The key columns only link the tables and are not written.
    /// </summary>
    public static class JSON
    {
        public static string DataSetToJson(DataSet ds, string detailName, string key)
        {
            List<Dictionary<string, object>> heads = new List<Dictionary<string, object>>();
            foreach (DataRow head in ds.Tables[0].Rows)
            {
                Dictionary<string, object> obj = RowObject(head, key);
                obj[detailName] = Children(ds.Tables[1], key, KeyOf(head, key))
                    .Select(d => RowObject(d, key)).ToList();
                heads.Add(obj);
            }
            return JsonConvert.SerializeObject(heads);
        }

        /// <summary>
        /// Three levels: the rows of the third table are nested under subDetailName in the rows
        /// of the second table that have the same subKey value.
        /// </summary>
        public static string DataSetToJson(DataSet ds, string detailName, string key, string subDetailName, string subKey)
        {
            List<Dictionary<string, object>> heads = new List<Dictionary<string, object>>();
            foreach (DataRow head in ds.Tables[0].Rows)
            {
                Dictionary<string, object> obj = RowObject(head, key);
                obj[detailName] = Children(ds.Tables[1], key, KeyOf(head, key)).Select(d =>
                {
                    Dictionary<string, object> detail = RowObject(d, key, subKey);
                    detail[subDetailName] = Children(ds.Tables[2], subKey, KeyOf(d, subKey))
                        .Select(s => RowObject(s, subKey)).ToList();
                    return detail;
                }).ToList();
                heads.Add(obj);
            }
            return JsonConvert.SerializeObject(heads);
        }

        private static IEnumerable<DataRow> Children(DataTable table, string key, string value)
        {
            return table.Rows.Cast<DataRow>().Where(r => KeyOf(r, key) == value);
        }

        // The keys are compared as text without padding: CAST(... as char) pads with spaces.
        private static string KeyOf(DataRow row, string key)
        {
            return row[key].ToString().Trim();
        }

        private static Dictionary<string, object> RowObject(DataRow row, params string[] hidden)
        {
            Dictionary<string, object> obj = new Dictionary<string, object>();
            foreach (DataColumn column in row.Table.Columns)
            {
                if (!hidden.Contains(column.ColumnName))
                {
                    obj[column.ColumnName] = row.IsNull(column) ? null : row[column];
                }
            }
            return obj;
        }
    }
}
