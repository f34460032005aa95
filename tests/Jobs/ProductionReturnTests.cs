/*
 * Checks the production material-return API routes against a seeded database, using only what each
 * route writes back. A static constructor seeds the shared master data once. `Order` creates a
 * fresh production order and its requisition under a new number from the shared counter. The
 * Create tests then post a bill through `CreateAndCheck` and compare allocation, requisition and
 * stock figures. The Get, Approve and Delete tests instead insert red documents directly with
 * `Document` before calling their route. `Rows` flattens every query result into one string so
 * that expectations can be written as literals.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrilaTro.Tests
{
    /// <summary>Production material returns (生产退料单, red rdrecord11) through MOIssueDocNegatives.</summary>
    [Collection("StandIn")]
    public class ProductionReturnTests
    {
        /// <summary>
        /// The work point sent in every request body and the catalog passed to every
        /// `StandIn.Execute` and `Api.Query` call.
        /// </summary>
        private const string Catalog = "UFDATA_014_2024";
        /// <summary>
        /// A per-class counter advanced by `Order`; every test takes its own number, so the ids,
        /// codes and warehouse names built from it never collide between tests.
        /// </summary>
        private static int next;

        /// <summary>
        /// Seeds the reference rows once. Expected values elsewhere come from here: record category
        /// 22 for order-based returns, 23 for requisition-based returns, and `VT_ID` 30 from the
        /// 0412 voucher row.
        /// </summary>
        static ProductionReturnTests()
        {
            StandIn.Execute(Catalog, @"
INSERT INTO Person (cPersonCode, cPersonName, cDepCode) VALUES ('P14', N'李四', 'D14');
INSERT INTO Department (cDepCode, cDepName) VALUES ('D14', N'一车间');
INSERT INTO Vouchers (CardNumber, CardName, DEF_ID) VALUES ('0412', N'材料出库单', 30);
INSERT INTO Rd_Style (cRdCode, cRdName, bRdFlag) VALUES ('22', N'生产退料', 0), ('21', N'发出', 0), ('23', N'退回', 0);
INSERT INTO ComputationUnit (cComunitCode, iChangRate) VALUES ('U14', 2);
INSERT INTO Inventory (cInvCode, cCAComUnitCode) VALUES ('M1', 'U14'), ('M2', 'U14');");
        }

        /// <summary>
        /// A production order MO{n} of department D14 with two allocation lines n*10+1 (M1) and
        /// n*10+2 (M2), 10 issued of each (4 of them replenishment), and a requisition MA{n}
        /// (receive/dispatch 发出) whose lines n*10+1 and n*10+2 point at them, 10 out each.
        /// </summary>
        private static int Order(string closeUser = null)
        {
            // Pre-increment, so the first order is 1 and `n` is never 0.
            int n = ++next;
            // `{0}1` is string concatenation, so each allocation or requisition line id equals
            // n*10+1 or n*10+2. For example, n=12 gives 121 and 122. Each allocation starts with
            // `IssQty` 10, `ReplenishQty` 4 and `RequisitionIssQty` 10, and each requisition line
            // has `fOutQuantity` 10. A non-null `closeUser` is quoted into `CloseUser`, which
            // marks the order line closed.
            StandIn.Execute(Catalog, string.Format(@"
INSERT INTO mom_order (MoId, MoCode) VALUES ({0}, 'MO{0}');
INSERT INTO mom_orderdetail (MoDId, MoId, SortSeq, InvCode, Qty, CloseUser, MDeptCode, Define29) VALUES ({0}, {0}, 1, 'FG', 100, {1}, 'D14', 'L{0}');
INSERT INTO mom_moallocate (AllocateId, MoDId, InvCode, Qty, IssQty, ReplenishQty, RequisitionIssQty) VALUES
    ({0}1, {0}, 'M1', 20, 10, 4, 10), ({0}2, {0}, 'M2', 20, 10, 4, 10);
INSERT INTO MaterialAppVouch (cCode, ID, cRdCode, cDepCode, cPersonCode, cMemo, iMQuantity) VALUES ('MA{0}', {0}, '21', 'D14', 'P14', N'领料', 50);
INSERT INTO MaterialAppVouchs (AutoID, ID, cInvCode, iQuantity, fOutQuantity, iMPoIds, cmocode, invcode) VALUES
    ({0}1, {0}, 'M1', 20, 10, {0}1, 'MO{0}', 'FG'), ({0}2, {0}, 'M2', 20, 10, {0}2, 'MO{0}', 'FG');", n, closeUser == null ? "NULL" : "'" + closeUser + "'"));
            return n;
        }

        /// <summary>A return document in warehouse WH{n} made up in the database: lines (AutoID, item, negative quantity, allocation).</summary>
        private static void Document(int n, int id, string code, params object[][] lines)
        {
            // Writes a red header (`bredvouch` 1) in warehouse WH{n}, plus one detail per `lines`
            // entry in the order AutoID, item, quantity, allocation id. Every detail gets `irowno`
            // 1 and an empty batch.
            StandIn.Execute(Catalog, string.Format(@"
INSERT INTO rdrecord11 (ID, cVouchType, cSource, cWhCode, cCode, cDepCode, cMaker, dnmaketime, bredvouch)
VALUES ({0}, '11', N'生产订单', 'WH{2}', '{1}', 'D14', N'李四', GETDATE(), 1);", id, code, n)
                + string.Concat(lines.Select(l => string.Format(@"
INSERT INTO rdrecords11 (AutoID, ID, cInvCode, iQuantity, iMPoIds, cBatch, irowno) VALUES ({0}, {1}, '{2}', {3}, {4}, '', 1);", l[0], id, l[1], l[2], l[3]))));
        }

        /// <summary>
        /// Builds one create request for warehouse WH{n} with `UpdateStock` set, carrying the given
        /// detail lines.
        /// </summary>
        private static JObject Bill(int n, string sourceType, string sourceCode, params JObject[] lines)
        {
            return new JObject
            {
                ["User"] = "P14", ["MTime"] = DateTime.Now, ["WorkPoint"] = Catalog, ["WHCode"] = "WH" + n, ["DepCode"] = "D14",
                ["SourceType"] = sourceType, ["SourceCode"] = sourceCode, ["UpdateStock"] = true, ["details"] = new JArray(lines)
            };
        }

        /// <summary>
        /// `Sequence` is `source % 10`, so allocation ids n*10+1 and n*10+2 become sequences 1 and
        /// 2, matching the expectations in `CreateAndCheck`.
        /// </summary>
        private static JObject Line(string inv, decimal quantity, int source)
        {
            var line = new JObject
            {
                ["Sequence"] = (source % 10).ToString(), ["InvCode"] = inv, ["Quantity"] = quantity, ["Amount"] = 0, ["SourceDetailID"] = source.ToString(),
                ["ProjectCode"] = "", ["BatchCode"] = "", ["LogIds"] = "log" + source
            };
            // Sends all ten free-item fields as empty strings.
            for (int i = 1; i <= 10; i++) line["cFree" + i] = "";
            return line;
        }

        /// <summary>
        /// Joins columns with "|" and rows with ";". Decimals are formatted as "0.##", so a stored
        /// -3.0000 reads "-3" and 2.5 reads "2.5"; a NULL cell turns into an empty string.
        /// </summary>
        private static string Rows(string sql)
        {
            return string.Join(";", Api.Query(Catalog, sql).Rows.Cast<DataRow>()
                .Select(r => string.Join("|", r.ItemArray.Select(v => v is decimal d ? d.ToString("0.##") : v.ToString()))));
        }

        /// <summary>
        /// Posts a return of 3 M1 and 2 M2 against order n (or its requisition) and checks the
        /// answer against what was written: one red header with its number, two lines with their
        /// ids and negative quantities, and the stock that came back. Returns the header's ID.
        /// </summary>
        private static int CreateAndCheck(string route, string sourceType, int n)
        {
            // These are the allocation ids that `Order` created for order n.
            int source1 = n * 10 + 1, source2 = n * 10 + 2;
            // Requisition-based routes quote the requisition code MA{n}; all other routes quote
            // the order code MO{n}.
            JObject res = Api.Post(route, new[] { Bill(n, sourceType, (sourceType == "领料申请单" ? "MA" : "MO") + n,
                Line("M1", 3, source1), Line("M2", 2, source2)) });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            JObject head = (JObject)Assert.Single(JArray.Parse((string)res["Data"]));
            int id = (int)head["ID"];
            // The returned document number must be the one stored on the header row.
            Assert.Equal((string)head["IssueNEGCode"], Rows("SELECT cCode FROM rdrecord11 WHERE ID = " + id));
            // The number is the current year and month followed by four digits. For example, a
            // return made in March 2024 matches 202403 plus four digits.
            Assert.Matches("^" + DateTime.Now.ToString("yyyyMM") + @"\d{4}$", (string)head["IssueNEGCode"]);
            Assert.Equal(new[] { "1|-3|" + source1, "2|-2|" + source2 },
                head["details"].OrderBy(d => (int)d["Sequence"]).Select(d => d["Sequence"] + "|" + (decimal)d["Quantity"] + "|" + d["SourceDetailID"]));
            // The second line's `DetailID` is expected to be exactly one below the first's, so
            // line ids count down as lines are written.
            var ids = head["details"].OrderBy(d => (int)d["Sequence"]).Select(d => (int)d["DetailID"]).ToList();
            Assert.Equal(ids[0] - 1, ids[1]);
            Assert.Equal(ids[0] + "|M1|-3|1;" + ids[1] + "|M2|-2|2",
                Rows("SELECT AutoID, cInvCode, iQuantity, irowno FROM rdrecords11 WHERE ID = " + id + " ORDER BY irowno"));
            // The warehouse is empty before the call, so stock equals the returned amounts: 3 of
            // M1 and 2 of M2.
            Assert.Equal("M1|3;M2|2", Rows("SELECT cInvCode, iQuantity FROM CurrentStock WHERE cWhCode = 'WH" + n + "' ORDER BY cInvCode"));
            // Sorting by `IDSUN` puts the lower id first, which is the second line's id, hence the
            // reversed order.
            Assert.Equal(ids[1] + ";" + ids[0], Rows("SELECT IDSUN FROM IA_ST_UnAccountVouch11 WHERE IDUN = " + id + " ORDER BY IDSUN"));
            return id;
        }

        [Fact]
        public void CreateWritesRedIssueFromOrderAndLowersIssued()
        {
            int n = Order();
            int id = CreateAndCheck("api/MOIssueDocNegative/Create", "生产订单", n);
            Assert.Equal("生产订单|MO" + n + "|D14|WH" + n + "|李四|1|22|30",
                Rows("SELECT cSource, cMPoCode, cDepCode, cWhCode, cMaker, bredvouch, cRdCode, VT_ID FROM rdrecord11 WHERE ID = " + id));
            // Issued quantity drops by the returned amount (10-3=7, 10-2=8), while `ReplenishQty`
            // stays at 4.
            Assert.Equal("7|4;8|4", Rows("SELECT IssQty, ReplenishQty FROM mom_moallocate WHERE MoDId = " + n + " ORDER BY AllocateId"));
        }

        [Fact]
        public void CreateDXMemoesOrderAndLine()
        {
            int n = Order();
            int id = CreateAndCheck("api/MOIssueDocNegativeDX/Create", "生产订单", n);
            // `cMemo` joins the order code with the order line's `Define29` value L{n}.
            Assert.Equal("MO" + n + "-L" + n + "|MO" + n, Rows("SELECT cMemo, cMPoCode FROM rdrecord11 WHERE ID = " + id));
            Assert.Equal("7;8", Rows("SELECT IssQty FROM mom_moallocate WHERE MoDId = " + n + " ORDER BY AllocateId"));
        }

        [Fact]
        public void CreateDXNEWFromRequisitionTakesReturnCategory()
        {
            int n = Order();
            int id = CreateAndCheck("api/MOIssueDocNegativeDXNEW/Create", "领料申请单", n);
            Assert.Equal("领料申请单|MA" + n + "|23|P14", Rows("SELECT cSource, cBusCode, cRdCode, cPersonCode FROM rdrecord11 WHERE ID = " + id));
            // Both issued quantities fall by the returned amounts (10-3, 10-2), and `ReplenishQty`
            // is left out of the check.
            Assert.Equal("7|7;8|8", Rows("SELECT IssQty, RequisitionIssQty FROM mom_moallocate WHERE MoDId = " + n + " ORDER BY AllocateId"));
            // The requisition lines' out quantity also falls from 10 to 7 and 8.
            Assert.Equal("7;8", Rows("SELECT fOutQuantity FROM MaterialAppVouchs WHERE ID = " + n + " ORDER BY AutoID"));
        }

        [Fact]
        public void CreateBlMarksComplementAndLowersReplenished()
        {
            int n = Order();
            int id = CreateAndCheck("api/MOIssueDocNegativebl/Create", "生产订单", n);
            Assert.Equal("1|MO" + n + "-L" + n, Rows("SELECT bIsComplement, cMemo FROM rdrecord11 WHERE ID = " + id));
            // Replenished quantity falls with the issue: 4-3=1 and 4-2=2.
            Assert.Equal("7|1;8|2", Rows("SELECT IssQty, ReplenishQty FROM mom_moallocate WHERE MoDId = " + n + " ORDER BY AllocateId"));
        }

        [Fact]
        public void CreateBlnewFromRequisitionLowersReplenishedAndOut()
        {
            int n = Order();
            int id = CreateAndCheck("api/MOIssueDocNegativeblnew/Create", "领料申请单", n);
            Assert.Equal("MA" + n + "|23|50", Rows("SELECT cBusCode, cRdCode, iMQuantity FROM rdrecord11 WHERE ID = " + id));
            // `iMQuantity` 50 is copied from the requisition header.
            Assert.Equal("7|1|7;8|2|8", Rows("SELECT IssQty, ReplenishQty, RequisitionIssQty FROM mom_moallocate WHERE MoDId = " + n + " ORDER BY AllocateId"));
            Assert.Equal("7;8", Rows("SELECT fOutQuantity FROM MaterialAppVouchs WHERE ID = " + n + " ORDER BY AutoID"));
        }

        [Fact]
        public void GetReturnsTheAskedDocumentsWithOrder()
        {
            int n = Order();
            // Header ids 1400000+n and 1400000+n*10 differ for any positive n. Each document holds
            // one line tied to one of the order's allocations.
            Document(n, 1400000 + n, "GET" + n + "A", new object[] { 1400000 + n * 10 + 1, "M1", -3, n * 10 + 1 });
            Document(n, 1400000 + n * 10, "GET" + n + "B", new object[] { 1400000 + n * 10 + 2, "M2", -2, n * 10 + 2 });
            // `MTime` is a day earlier than now. The expected results list rows in the same order
            // as the two queries.
            JObject Query(string code) => new JObject { ["IssueNEGCode"] = code, ["User"] = "P14", ["MTime"] = DateTime.Now.AddDays(-1), ["WorkPoint"] = Catalog };

            JObject res = Api.Post("api/MOIssueDocNegative/Get", new[] { Query("GET" + n + "A"), Query("GET" + n + "B") });

            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal(new[] { "GET" + n + "A|M1|-3|MO" + n, "GET" + n + "B|M2|-2|MO" + n },
                JArray.Parse((string)res["Data"]).Select(r => r["cCode"] + "|" + r["cInvCode"] + "|" + (decimal)r["iQuantity"] + "|" + r["MoCode"]));
        }

        [Fact]
        public void ApproveSetsHandlerAndPutsReturnedStockBack()
        {
            int n = Order();
            // The two header ids differ because n*10 differs from n whenever n is positive. Line
            // ids are the header id times ten plus one or two.
            int a = 1500000 + n, b = 1500000 + n * 10;
            Document(n, a, "APP" + n + "A", new object[] { a * 10 + 1, "M1", -3, n * 10 + 1 }, new object[] { a * 10 + 2, "M2", -2, n * 10 + 2 });
            Document(n, b, "APP" + n + "B", new object[] { b * 10 + 1, "M1", -1, n * 10 + 1 });
            // Starts each item at 5 in WH{n}, so the check after approval can show how much stock
            // was added.
            StandIn.Execute(Catalog, "INSERT INTO CurrentStock (cWhCode, cInvCode, ItemId, cBatch, cVMIVenCode, cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10, iQuantity) "
                + "VALUES ('WH" + n + "', 'M1', 1, '', '', '', '', '', '', '', '', '', '', '', '', 5), ('WH" + n + "', 'M2', 2, '', '', '', '', '', '', '', '', '', '', '', '', 5)");
            JObject Doc(int id) => new JObject { ["ID"] = id.ToString(), ["User"] = "P14", ["MTime"] = DateTime.Now, ["WorkPoint"] = Catalog, ["UpdateStock"] = true };

            JObject res = Api.Post("api/MOIssueDocNegative/Approve", new[] { Doc(a), Doc(b) });

            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal("李四|1;李四|1", Rows("SELECT cHandler, CASE WHEN dnmodifytime IS NULL THEN 0 ELSE 1 END FROM rdrecord11 WHERE ID IN (" + a + "," + b + ") ORDER BY ID"));
            // Document A returns 3 M1 and 2 M2, and document B returns 1 more M1: M1 5+3+1=9, M2
            // 5+2=7.
            Assert.Equal("M1|9;M2|7", Rows("SELECT cInvCode, iQuantity FROM CurrentStock WHERE cWhCode = 'WH" + n + "' ORDER BY cInvCode"));
            // Every line of both documents, three in all, gets one row linking header and line.
            Assert.Equal(a + "|" + (a * 10 + 1) + ";" + a + "|" + (a * 10 + 2) + ";" + b + "|" + (b * 10 + 1),
                Rows("SELECT IDUN, IDSUN FROM IA_ST_UnAccountVouch11 WHERE IDUN IN (" + a + "," + b + ") ORDER BY IDSUN"));
        }

        [Fact]
        public void DeleteRemovesHeadersAndLines()
        {
            int n = Order();
            int a = 1600000 + n, b = 1600000 + n * 10;
            Document(n, a, "DEL" + n + "A", new object[] { a * 10 + 1, "M1", -3, n * 10 + 1 }, new object[] { a * 10 + 2, "M2", -2, n * 10 + 2 });
            Document(n, b, "DEL" + n + "B", new object[] { b * 10 + 1, "M1", -1, n * 10 + 1 });
            // These request objects carry no `User`, unlike the other routes' requests.
            JObject Doc(int id) => new JObject { ["ID"] = id.ToString(), ["MTime"] = DateTime.Now, ["WorkPoint"] = Catalog };

            JObject res = Api.Post("api/MOIssueDocNegative/Delete", new[] { Doc(a), Doc(b) });

            Assert.True((bool)res["Success"], (string)res["Message"]);
            // Both counts, taken over both headers, must be zero.
            Assert.Equal("0|0", Rows("SELECT (SELECT COUNT(*) FROM rdrecord11 WHERE ID IN (" + a + "," + b + ")), (SELECT COUNT(*) FROM rdrecords11 WHERE ID IN (" + a + "," + b + "))"));
        }

        [Fact]
        public void CreateOnClosedOrderIsRefusedAndWritesNothing()
        {
            int n = Order("closer");

            JObject res = Api.Post("api/MOIssueDocNegative/Create", new[] { Bill(n, "生产订单", "MO" + n, Line("M1", 3, n * 10 + 1)) });

            // The route reports the refusal per document in `Data`, and the test does not check
            // the top-level `Success` flag.
            JObject head = (JObject)Assert.Single(JArray.Parse((string)res["Data"]));
            Assert.False((bool)head["IsSuccess"]);
            Assert.Equal("该工单:MO" + n + "行:1已关闭，无法退料！", (string)head["Message"]);
            // No header quotes the order, and the allocation's issued quantity is still its seeded
            // 10.
            Assert.Equal("0|10", Rows("SELECT (SELECT COUNT(*) FROM rdrecord11 WHERE cMPoCode = 'MO" + n + "'), IssQty FROM mom_moallocate WHERE AllocateId = " + (n * 10 + 1)));
        }
    }
}
