/*
 * Exercises the StandIn fixture, shared through the "StandIn" collection, by calling it with
 * SqlClient on StandIn's connection strings. One test writes rows inside transactions and reads
 * them back through a join into the UFSystem catalog, checking column types and values. The other
 * checks that a RAISERROR reaches the caller as a SqlException with its %s filled in.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace BrilaTro.Tests
{
    /// <summary>The SQL Server stand-in as the data layer meets it: through Mono's SqlClient.</summary>
    [Collection("StandIn")]
    public class StandInTests
    {
        private const string Catalog = "UFDATA_900_2024";

        [Fact]
        public void KeepsCommittedRowsWithTheirTypesAndJoinsAnotherCatalog()
        {
            // CREATE TABLE has no existence check, and the expected ID of 1 depends on the
            // identity starting fresh, as it does on StandIn's new data folder.
            StandIn.Execute(Catalog, "CREATE TABLE StandInCheck (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, cCode nvarchar(20) NULL, iQuantity decimal(18,2) NULL, dDate datetime NULL, bClosed bit NULL, fRate float NULL)");
            // iFatherId 1 is the key the later join matches against StandInCheck.ID.
            StandIn.Execute("UFSystem", "INSERT INTO UA_Identity(cAcc_Id, cVouchType, iFatherId, iChildId) VALUES('900', N'检查', 1, 1)");
            using (var conn = new SqlConnection(StandIn.ConnectionString(Catalog)))
            {
                conn.Open();
                // The committed insert runs first, so it takes identity 1, the ID the join looks
                // for.
                foreach (bool commit in new[] { true, false })
                {
                    using (var tx = conn.BeginTransaction())
                    {
                        var cmd = new SqlCommand("INSERT INTO dbo.StandInCheck(cCode, iQuantity, dDate, bClosed, fRate) VALUES(@cCode, @iQuantity, @dDate, @bClosed, @fRate)", conn, tx);
                        cmd.Parameters.AddWithValue("@cCode", commit ? "甲-1" : "乙-2");
                        cmd.Parameters.AddWithValue("@iQuantity", 12.5m);
                        cmd.Parameters.AddWithValue("@dDate", new DateTime(2024, 1, 31, 10, 30, 0));
                        cmd.Parameters.AddWithValue("@bClosed", true);
                        cmd.Parameters.AddWithValue("@fRate", 0.13);
                        Assert.Equal(1, cmd.ExecuteNonQuery());
                        if (commit) tx.Commit(); else tx.Rollback();
                    }
                }

                var table = new DataTable();
                new SqlDataAdapter("SELECT a.ID, a.cCode, a.iQuantity, a.dDate, a.bClosed, a.fRate, b.cVouchType FROM StandInCheck a "
                    + "JOIN UFSystem..UA_Identity b ON b.cAcc_Id = '900' AND b.iFatherId = a.ID", conn).Fill(table);

                // The join keeps only the StandInCheck row whose ID equals iFatherId 1 for account
                // 900.
                var row = (DataRow)Assert.Single(table.Rows);
                Assert.Equal(new[] { typeof(int), typeof(string), typeof(decimal), typeof(DateTime), typeof(bool), typeof(double), typeof(string) },
                    new[] { 0, 1, 2, 3, 4, 5, 6 }.Select(i => table.Columns[i].DataType));
                // The decimal is compared as text so its scale is checked too: 12.5m stored in
                // decimal(18,2) must come back as "12.50", not "12.5".
                Assert.Equal(new object[] { 1, "甲-1", "12.50", new DateTime(2024, 1, 31, 10, 30, 0), true, 0.13, "检查" },
                    new object[] { row[0], row[1], row[2].ToString(), row[3], row[4], row[5], row[6] });
            }
        }

        [Fact]
        public void AnswersRaiserrorAsSqlException()
        {
            using (var conn = new SqlConnection(StandIn.ConnectionString(Catalog)))
            using (var cmd = new SqlCommand("IF @LOTNO <> '' RAISERROR('条码：%s，已到货不能重复到货！',16,1,@LOTNO)", conn))
            {
                conn.Open();
                cmd.Parameters.AddWithValue("@LOTNO", "L001");
                var e = Assert.Throws<SqlException>(() => cmd.ExecuteNonQuery());
                // Errors[0].Message must carry the formatted text with L001 substituted for %s, so
                // the argument has to be applied before the error is returned.
                Assert.Equal("条码：L001，已到货不能重复到货！", e.Errors[0].Message);
            }
        }
    }
}
