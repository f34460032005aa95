using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using BrilaTro.Common;
using Xunit;

namespace BrilaTro.Tests
{
    /// <summary>DBHelper's rules on the stand-in, in one transaction as the jobs use it.</summary>
    [Collection("StandIn")]
    public class DBHelperTests
    {
        private const string Catalog = "UFDATA_901_2024";

        /// <summary>
        /// If the test body throws, Commit is skipped, and disposing the SqlTransaction rolls back
        /// the work done in the body.
        /// </summary>
        private static void InTransaction(Action<SqlCommand> test)
        {
            using (var conn = new SqlConnection(StandIn.ConnectionString(Catalog)))
            {
                conn.Open();
                using (var tx = conn.BeginTransaction())
                {
                    test(new SqlCommand { Connection = conn, Transaction = tx });
                    tx.Commit();
                }
            }
        }

        [Fact]
        public void IdsAndNumbersAdvanceWithoutRepeatingAndLeaveTheCallersCommandAlone()
        {
            InTransaction(cmd =>
            {
                cmd.CommandText = "SELECT @x";
                cmd.Parameters.AddWithValue("@x", 1);
                var first = DBHelper.GetAllCode("901", "rd", "3", Catalog, cmd);
                var second = DBHelper.GetAllCode("901", "rd", "2", Catalog, cmd);
                string a = DBHelper.GetAllRDCode("0412", "2024-05-20", "admin", "", Catalog, cmd);
                string b = DBHelper.GetAllRDCode("0412", "2024-05-21", "admin", "", Catalog, cmd);

                // The expected numbers show how the ids advance. The first request, for 3 ids,
                // gets father 1 and child 3. The next, for 2 ids, gets father 2, while its child
                // ids continue at 4 and 5, so child is 5.
                Assert.Equal(new[] { 1, 3, 2, 5 }, new[] { first["iFatherId"], first["iChildId"], second["iFatherId"], second["iChildId"] });
                // The two calls differ only in date, yet their numbers run on as 0001 and 0002.
                Assert.Equal(new[] { "2024050001", "2024050002" }, new[] { a, b });
                // DBHelper works through the caller's command, so these asserts check that its
                // text and single parameter are as set before the calls.
                Assert.Equal("SELECT @x", cmd.CommandText);
                Assert.Equal("@x", Assert.Single(cmd.Parameters.Cast<SqlParameter>()).ParameterName);
            });
        }

        [Fact]
        public void StockRowIsAddedThenUpdatedAndItsLinesListed()
        {
            InTransaction(cmd =>
            {
                var key = new VouchKey { cBustypeUN = "普通采购", cVouchTypeUN = "01", TableName = "IA_ST_UnAccountVouch01" };
                // A receipt of 5 that also lowers the to-be-received quantity, then (the
                // 33-argument form) an issue of 2 from the same row.
                DBHelper.UpdateCurrentStockCCGC(cmd, "INV1", "WH1", "B1", 5, 0, "红", "", "", "", "", "", "", "", "", "",
                    "", key, "", "", "", "", 0, 0, -5, 0, 0, 0, 0, 0, 100, 1001);
                DBHelper.UpdateCurrentStockCCGC(cmd, "INV1", "WH1", "B1", -2, 0, "红", "", "", "", "", "", "", "", "", "",
                    "", key, "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, 0, 101, 2001);

                DataTable stock = DBHelper.SQlReturnData("SELECT a.iQuantity, a.fInQuantity, b.cInvCode, b.cFree1 FROM CurrentStock a "
                    + "JOIN SCM_Item b ON b.Id = a.ItemId WHERE a.cWhCode = 'WH1'", cmd);
                DataRow row = (DataRow)Assert.Single(stock.Rows);
                // Both calls hit one row because inventory, warehouse, batch and free item match:
                // 5 + (-2) gives 3, and the -5 from the first call is the fInQuantity.
                Assert.Equal(new object[] { 3m, -5m, "INV1", "红" }, row.ItemArray);
                DataTable lines = DBHelper.SQlReturnData("SELECT IDUN, IDSUN, cVouTypeUN, cBustypeUN FROM IA_ST_UnAccountVouch01 ORDER BY IDSUN", cmd);
                Assert.Equal(new[] { "100|1001|01|普通采购", "101|2001|01|普通采购" },
                    lines.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
            });
        }

        [Fact]
        public void UnknownPersonUnusedFreeItemAndUnchangedRowThrow()
        {
            StandIn.Execute(Catalog, "INSERT INTO Person (cPersonCode, cPersonName, cDepCode) VALUES ('P01', N'张三', 'D1')");
            StandIn.Execute(Catalog, "INSERT INTO Inventory (cInvCode, bInvBatch, bFree1, bFree2) VALUES ('INV2', 1, 1, 0)");
            InTransaction(cmd =>
            {
                Assert.Equal("张三|D1", DBHelper.GetPersonInfo("P01", cmd).UserName + "|" + DBHelper.GetPersonInfo("P01", cmd).DepCode);
                Assert.Equal("人员编码不存在：P99", Assert.Throws<Exception>(() => DBHelper.GetPersonInfo("P99", cmd)).Message);

                DBHelper.ISCFREE("红", "", "", "", "", "", "", "", "", "", cmd);
                Assert.Equal("自由项2未启用，不能传入值：大",
                    Assert.Throws<Exception>(() => DBHelper.ISCFREE("红", "大", "", "", "", "", "", "", "", "", cmd)).Message);

                // No Person row has code P99, so the update changes nothing, and
                // CmdExecuteNonQuery is expected to throw with the message passed to it.
                Assert.Equal("审核失败！", Assert.Throws<Exception>(() =>
                    DBHelper.CmdExecuteNonQuery("UPDATE Person SET cDepCode = 'D2' WHERE cPersonCode = 'P99'", cmd, "审核失败！")).Message);
            });
        }
    }
}
