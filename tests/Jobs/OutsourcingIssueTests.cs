/*
 * Drives the outsourcing routes end to end: order and pick reads, issue and return
 * create/get/approve/delete, purchase-return reads, and issue from a requisition. Each test seeds
 * its rows through StandIn.Execute on one catalog, posts JSON through Api.Post, then reads tables
 * back through Api.Query. A per-test number n keys every seeded row, so rows and stock of one test
 * don't mix with another's. The static constructor seeds the shared person, department, warehouse,
 * vendor, unit, voucher card and receive/dispatch styles once. The xUnit collection attribute
 * keeps these tests from running in parallel with others in the same collection.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrilaTro.Tests
{
    /// <summary>
    /// Outsourcing orders and their material issues and returns, run as a client runs them on
    /// catalog UFDATA_011_2024. Each test makes its own order (MOID n), items (An, Bn) and
    /// documents; the person, department, warehouse, vendor and voucher rows are seeded once.
    /// </summary>
    [Collection("StandIn")]
    public class OutsourcingIssueTests
    {
        /// <summary>
        /// Every seed, query and posted WorkPoint uses this catalog, so the rows written by the
        /// service are the ones the queries read.
        /// </summary>
        private const string Cat = "UFDATA_011_2024";
        /// <summary>
        /// Passed as MTime in reads and approvals. It predates every seeded date, so no seeded
        /// document is filtered out as unchanged.
        /// </summary>
        private const string Since = "2024-01-01T00:00:00";

        /// <summary>
        /// A static constructor runs once, before the class is first used, so these shared rows are
        /// inserted a single time rather than once per test.
        /// </summary>
        static OutsourcingIssueTests()
        {
            StandIn.Execute(Cat, @"
                INSERT INTO Person (cPersonCode, cPersonName, cDepCode) VALUES ('P11', N'王委外', 'D11')
                INSERT INTO Department (cDepCode, cDepName) VALUES ('D11', N'委外部')
                INSERT INTO Warehouse (cWhCode, cWhName) VALUES ('W11', N'原料库')
                INSERT INTO Vendor (cVenCode, cVenName) VALUES ('V11', N'加工商')
                INSERT INTO ComputationUnit (cComunitCode, iChangRate) VALUES ('U11', 2)
                INSERT INTO Vouchers (CardNumber, CardName, DEF_ID) VALUES ('0412', N'材料出库单', 30)
                INSERT INTO Rd_Style (cRdCode, cRdName) VALUES ('21', N'生产领料'), ('22', N'委外发料')");
        }

        /// <summary>
        /// Order OOn (MOID n, maker 王委外) with line n*10+1 making Fn and materials n*100+1 (An, 10)
        /// and n*100+2 (Bn, 20), issued so far as given; 100 of An and Bn in stock in W11.
        /// </summary>
        private static void SeedOrder(int n, decimal issued)
        {
            // One CurrentStock row per item with 100 on hand and empty batch, vendor and free
            // columns. The placeholder is the item code, filled in twice below.
            string stock = "INSERT INTO CurrentStock (cWhCode, cInvCode, ItemId, cBatch, cVMIVenCode, cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10, "
                + "iQuantity, iNum, fOutQuantity, fOutNum, fInQuantity, fInNum, fTransInQuantity, fTransInNum, fTransOutQuantity, fTransOutNum) "
                + "VALUES ('W11', '{0}', 0, '', '', '', '', '', '', '', '', '', '', '', '', 100, 0, 0, 0, 0, 0, 0, 0, 0, 0)\r\n";
            // The numeric ids come from string concatenation. For n = 5, the line id {0}1 is 51
            // and the material ids {0}01/{0}02 are 501/502. For n = 10 they are 101 and 1001/1002.
            // So a test can name the material lines n*100+1 and n*100+2 as SourceDetailID.
            StandIn.Execute(Cat, string.Format(stock, "A" + n) + string.Format(stock, "B" + n) + string.Format(@"
                INSERT INTO Inventory (cInvCode, fOutExcess, cCAComUnitCode) VALUES ('A{0}', 0, 'U11'), ('B{0}', 0, 'U11')
                INSERT INTO OM_MOMain (MOID, cCode, cDepCode, cPersonCode, cVenCode, cMaker, cmaketime) VALUES ({0}, 'OO{0}', 'D11', 'P11', 'V11', N'王委外', '2024-05-01')
                INSERT INTO OM_MODetails (MODetailsID, MOID, iVouchRowNo, cInvCode, iQuantity) VALUES ({0}1, {0}, 1, 'F{0}', 5)
                INSERT INTO OM_MOMaterials (MOMaterialsID, MoDetailsID, MoId, cInvCode, iQuantity, iSendQTY, iWIPtype)
                VALUES ({0}01, {0}1, {0}, 'A{0}', 10, {1}, 3), ({0}02, {0}1, {0}, 'B{0}', 20, {1}, 3)", n, issued));
        }

        /// <summary>
        /// Issue document id (code IDid, 委外发料, W11, made by 王委外) of order n's materials: lines
        /// id*10+1 (An, q1) and id*10+2 (Bn, q2); negative quantities make a return.
        /// </summary>
        private static void SeedIssueDoc(int id, int n, decimal q1, decimal q2, string handler = null)
        {
            StandIn.Execute(Cat, string.Format(@"
                INSERT INTO rdrecord11 (ID, cVouchType, cBusType, cSource, cWhCode, cCode, cDepCode, cMPoCode, cMaker, cHandler, dnmaketime)
                VALUES ({0}, '11', N'委外发料', N'委外订单', 'W11', 'ID{0}', 'D11', 'OO{1}', N'王委外', {4}, '2024-05-02')
                INSERT INTO rdrecords11 (AutoID, ID, cInvCode, iQuantity, cBatch, irowno, iOMoDID, iOMoMID)
                VALUES ({0}1, {0}, 'A{1}', {2}, '', 1, {1}1, {1}01), ({0}2, {0}, 'B{1}', {3}, '', 2, {1}1, {1}02)",
                id, n, q1, q2, handler == null ? "NULL" : "N'" + handler + "'"));
        }

        /// <summary>
        /// The body of an approve or delete request. ID is sent as a string, and the two flags are
        /// passed through as UpdateStock and UpdateTodoQuantity.
        /// </summary>
        private static object Doc(int id, bool updateStock = true, bool todo = false)
        {
            return new { ID = id.ToString(), User = "P11", MTime = Since, WorkPoint = Cat, UpdateStock = updateStock, UpdateTodoQuantity = todo };
        }

        /// <summary>
        /// One request line. SourceDetailID is the order material id (or requisition line id) sent
        /// as a string. Batch, project and free fields are empty, like the seeded stock rows.
        /// </summary>
        private static object Line(string inv, decimal quantity, int sourceDetailId)
        {
            return new
            {
                InvCode = inv, Quantity = quantity, SourceDetailID = sourceDetailId.ToString(), BatchCode = "", ProjectCode = "",
                cFree1 = "", cFree2 = "", cFree3 = "", cFree4 = "", cFree5 = "", cFree6 = "", cFree7 = "", cFree8 = "", cFree9 = "", cFree10 = ""
            };
        }

        /// <summary>
        /// Requisition MAn (ID n*10, handled by 王委外) of order n's materials: lines n*100+1 (An, 10)
        /// and n*100+2 (Bn, 20), issued so far as given.
        /// </summary>
        private static void SeedRequisition(int n, decimal issued)
        {
            StandIn.Execute(Cat, string.Format(@"
                INSERT INTO MaterialAppVouch (ID, cCode, cRdCode, cDepCode, cPersonCode, cHandler, cvencode) VALUES ({0}0, 'MA{0}', '22', 'D11', 'P11', N'王委外', 'V11')
                INSERT INTO MaterialAppVouchs (AutoID, ID, cInvCode, iQuantity, fOutQuantity, iOMoDID, iOMoMID, comcode)
                VALUES ({0}01, {0}0, 'A{0}', 10, {1}, {0}1, {0}01, 'OO{0}'), ({0}02, {0}0, 'B{0}', 20, {1}, {0}1, {0}02, 'OO{0}')", n, issued));
        }

        /// <summary>The rows of a query, each as its values joined by |, decimals without trailing zeros.</summary>
        private static string[] Rows(string sql)
        {
            // DBNull prints as an empty string, so missing joined values show as empty fields.
            // Decimals drop trailing zeros, so a stored 4.000000 compares as "4" and 2.5 as "2.5".
            return Api.Query(Cat, sql).Rows.Cast<DataRow>()
                .Select(r => string.Join("|", r.ItemArray.Select(v => v is decimal ? ((decimal)v).ToString("0.######") : v.ToString())))
                .ToArray();
        }

        /// <summary>
        /// On failure the assertion message carries the route and the whole response, so a refused
        /// post shows the service's reason.
        /// </summary>
        private static JObject Ok(string route, object documents)
        {
            JObject result = Api.Post(route, documents);
            Assert.True((bool)result["Success"], route + ": " + result);
            return result;
        }

        /// <summary>
        /// The message is compared exactly, so any change in the service's wording breaks these
        /// tests.
        /// </summary>
        private static void Fails(string route, object documents, string message)
        {
            JObject result = Api.Post(route, documents);
            Assert.False((bool)result["Success"]);
            Assert.Equal(message, (string)result["Message"]);
        }

        private static string Stock(int n)
        {
            // Ordered by item code, so the result reads "An,Bn". For example, "96,94" means A5 and
            // B5 after an issue of 4 and 6 from 100.
            return string.Join(",", Rows("SELECT iQuantity FROM CurrentStock WHERE cWhCode = 'W11' AND cInvCode IN ('A" + n + "', 'B" + n + "') ORDER BY cInvCode"));
        }

        // ---- outsourcing orders ----

        [Fact]
        public void OrderGetReturnsTheLinesAndRequisitionsOfEachOrder()
        {
            SeedOrder(1, 0);
            SeedOrder(2, 0);
            StandIn.Execute(Cat, "INSERT INTO MaterialAppVouchs (AutoID, ID, cInvCode, iQuantity, iOMoDID, iopseq, cWhCode) VALUES (901, 90, 'A1', 10, 11, '0010', 'W11')");

            // Each order code is a separate document in one request, so the answer holds rows for
            // both orders.
            JObject result = Ok("api/OutsourcingOrder/Get", new[] { "OO1", "OO2" }.Select(c => new { OOCode = c, User = "P11", WorkPoint = Cat, MTime = Since }));

            var rows = JArray.Parse((string)result["Data"]);
            // Order 2 has no requisition line, so its row is expected with the requisition and
            // warehouse columns empty rather than being dropped.
            Assert.Equal(new[] { "1|1|F1|90|A1|W11|原料库", "2|1|F2||||" },
                rows.Select(r => string.Join("|", r["MOID"], r["iVouchRowNo"], r["cInvCode"], r["ID"], r["cInvCode1"], r["cWhCode"], r["cWhName"])));
        }

        [Fact]
        public void OrderPickGetReturnsTheOrderLinesWithTheirRequisitionLines()
        {
            SeedOrder(3, 0);
            SeedOrder(4, 0);
            StandIn.Execute(Cat, @"UPDATE OM_MOMain SET csrccode = 'PR3' WHERE MOID = 3
                INSERT INTO PU_AppVouch (ID, cCode) VALUES (30, 'PR3')
                INSERT INTO PU_AppVouchs (AutoID, ID) VALUES (301, 30), (302, 30)");

            JObject result = Ok("api/OutsourcingOrderPick/Get", new[] { "OO3", "OO4" }.Select(c => new { OOCode = c, User = "P11", WorkPoint = Cat, MTime = Since }));

            var rows = JArray.Parse((string)result["Data"]);
            // Order 3 yields one row per requisition line (301, 302), and order 4 one row with an
            // empty AutoID. The rows are sorted first because the answer's order is not asserted.
            Assert.Equal(new[] { "OO3|委外部|31|F3|301", "OO3|委外部|31|F3|302", "OO4|委外部|41|F4|" },
                rows.Select(r => string.Join("|", r["cCode"], r["cDepName"], r["ODetailsID"], r["cInvCode"], r["AutoID"])).OrderBy(s => s));
        }

        [Fact]
        public void OrderGetOfAnUnknownOrderSaysItHasNoInformation()
        {
            // The message names the requested order code, so the client can tell which document
            // had nothing.
            Fails("api/OutsourcingOrder/Get", new[] { new { OOCode = "OO999", User = "P11", WorkPoint = Cat, MTime = Since } }, "委外订单号：OO999，无信息！");
        }

        [Fact]
        public void OrderPickGetOfAnUnknownOrderSaysItHasNoInformation()
        {
            Fails("api/OutsourcingOrderPick/Get", new[] { new { OOCode = "OO998", User = "P11", WorkPoint = Cat, MTime = Since } }, "委外订单号：OO998，无信息！");
        }

        // ---- issue documents ----

        [Fact]
        public void IssueDocCreateWritesTheIssueTakesTheStockAndCountsTheIssuedQuantities()
        {
            // Order 5 starts with 1 already issued on each material line, so the written-back
            // issued totals can be told apart from the new quantities.
            SeedOrder(5, 1);

            // SourceDetailID 501/502 are order 5's material lines, and the source type is the
            // outsourcing-order text that the header's cSource is expected to carry.
            JObject result = Ok("api/OutsourcingIssueDoc/Create", new[]
            {
                new { SourceType = "委外订单", SourceCode = "OO5", WHCode = "W11", User = "P11", WorkPoint = Cat, UpdateStock = true,
                    details = new[] { Line("A5", 4, 501), Line("B5", 6, 502) } }
            });

            var doc = (JObject)JArray.Parse((string)result["Data"]).Single();
            // After the create, the identity row's father id is the new header ID and its child id
            // is the last line id used. The lines are then checked against these.
            string[] ids = Rows("SELECT iFatherId, iChildId FROM UFSystem..UA_Identity WHERE cAcc_Id = '011' AND cVouchType = 'rd'")[0].Split('|');
            int id = int.Parse(ids[0]), last = int.Parse(ids[1]);
            // The generated issue code is expected to start with the current year and month.
            Assert.Equal(DateTime.Now.ToString("yyyyMM"), ((string)doc["IssueCode"]).Substring(0, 6));
            Assert.Equal(new[] { id + "|" + doc["IssueCode"] + "|委外发料|委外订单|W11|22|D11|OO5|5|V11|王委外" },
                Rows("SELECT ID, cCode, cBusType, cSource, cWhCode, cRdCode, cDepCode, cMPoCode, iproorderid, cVenCode, cMaker FROM rdrecord11 WHERE cMPoCode = 'OO5'"));
            Assert.Equal(new[] { last + "|1|A5|4|51|501|OO5", (last - 1) + "|2|B5|6|51|502|OO5" },
                Rows("SELECT AutoID, irowno, cInvCode, iQuantity, iOMoDID, iOMoMID, comcode FROM rdrecords11 WHERE ID = " + id + " ORDER BY irowno"));
            Assert.Equal(new[] { "A5|4", "B5|6" }, doc["details"].Select(d => d["cInvCode"] + "|" + (decimal)d["iQuantity"]).OrderBy(x => x));
            // The issued total is the seeded 1 plus the new quantity (1+4 = 5, 1+6 = 7). The
            // second column is expected to hold just this issue's 4 and 6.
            Assert.Equal(new[] { "5|4", "7|6" }, Rows("SELECT iSendQTY, fsendapplyqty FROM OM_MOMaterials WHERE MoId = 5 ORDER BY MOMaterialsID"));
            // Stock is taken at create because UpdateStock is true: 100-4 = 96 and 100-6 = 94.
            Assert.Equal("96,94", Stock(5));
        }

        [Fact]
        public void IssueDocCreateOnAClosedOrderLineIsRefused()
        {
            SeedOrder(6, 0);
            StandIn.Execute(Cat, "UPDATE OM_MODetails SET cbCloser = N'王委外' WHERE MODetailsID = 61");

            Fails("api/OutsourcingIssueDoc/Create", new[]
            {
                new { SourceType = "委外订单", SourceCode = "OO6", WHCode = "W11", User = "P11", WorkPoint = Cat, details = new[] { Line("A6", 1, 601) } }
            }, "该委外订单行已关闭，无法领料！");
            // A refused create must leave no issue header behind for the order.
            Assert.Empty(Rows("SELECT ID FROM rdrecord11 WHERE cMPoCode = 'OO6'"));
        }

        [Fact]
        public void IssueDocGetReturnsTheLinesOfTheDocumentsAsked()
        {
            SeedOrder(7, 0);
            // Two documents of the same order, so the read must return the lines of both and keep
            // them apart by code.
            SeedIssueDoc(100071, 7, 2, 3);
            SeedIssueDoc(100072, 7, 4, 5);

            JObject result = Ok("api/OutsourcingIssueDoc/Get", new[] { "ID100071", "ID100072" }.Select(c => new { IssueCode = c, User = "P11", WorkPoint = Cat, MTime = Since }));

            // The expected list is in document and line order, so the read is also expected to
            // answer in that order.
            Assert.Equal(new[] { "ID100071|1000711|2|委外部|原料库", "ID100071|1000712|3|委外部|原料库", "ID100072|1000721|4|委外部|原料库", "ID100072|1000722|5|委外部|原料库" },
                JArray.Parse((string)result["Data"]).Select(r => string.Join("|", r["cCode"], r["AutoID"], (decimal)r["iQuantity"], r["cDepName"], r["cWhName"])));
        }

        [Fact]
        public void IssueDocApproveSetsTheApproverAndTakesTheStock()
        {
            SeedOrder(8, 0);
            SeedIssueDoc(100081, 8, 2, 3);

            // Approving document 100081 (2 of A8, 3 of B8) should set a handler, stamp the verify
            // time and take the stock.
            Ok("api/OutsourcingIssueDoc/Approve", new[] { Doc(100081) });

            // cHandler is seeded NULL, so a handler equal to P11's name shows that approval filled
            // it in. The CASE turns the verify time into True or False.
            Assert.Equal(new[] { "王委外|True" }, Rows("SELECT cHandler, CASE WHEN dnverifytime IS NULL THEN 'False' ELSE 'True' END FROM rdrecord11 WHERE ID = 100081"));
            // Stock is taken at approval: 100-2 = 98 and 100-3 = 97.
            Assert.Equal("98,97", Stock(8));
            // Approval is expected to add one row per line to this table, keyed by the line ids
            // 1000811/1000812 with the issue business type.
            Assert.Equal(new[] { "1000811|委外发料", "1000812|委外发料" }, Rows("SELECT IDSUN, cBustypeUN FROM IA_ST_UnAccountVouch11 WHERE IDUN = 100081 ORDER BY IDSUN"));
        }

        [Fact]
        public void IssueDocDeleteRemovesTheDocumentsAndTheirLines()
        {
            SeedOrder(9, 0);
            SeedIssueDoc(100091, 9, 2, 3);
            SeedIssueDoc(100092, 9, 4, 5);

            // Both documents in one request, so a single post deletes several documents.
            Ok("api/OutsourcingIssueDoc/Delete", new[] { Doc(100091), Doc(100092) });

            Assert.Empty(Rows("SELECT ID FROM rdrecord11 WHERE ID IN (100091, 100092)"));
            // Lines are checked separately, so deleting only headers would fail this test.
            Assert.Empty(Rows("SELECT AutoID FROM rdrecords11 WHERE ID IN (100091, 100092)"));
        }

        // ---- return documents ----

        [Fact]
        public void ReturnCreateWritesTheReturnPutsBackTheStockAndLowersTheIssuedQuantities()
        {
            // Order 10 starts with 8 issued per material line, enough to return 3 of A10 and 5 of
            // B10.
            SeedOrder(10, 8);

            JObject result = Ok("api/OutsourcingIssueDoNegative/Create", new[]
            {
                new { SourceType = "委外订单", SourceCode = "OO10", WHCode = "W11", User = "P11", WorkPoint = Cat, UpdateStock = true,
                    details = new[] { Line("A10", 3, 1001), Line("B10", 5, 1002) } }
            });

            var doc = (JObject)JArray.Parse((string)result["Data"]).Single();
            string[] ids = Rows("SELECT iFatherId, iChildId FROM UFSystem..UA_Identity WHERE cAcc_Id = '011' AND cVouchType = 'rd'")[0].Split('|');
            int id = int.Parse(ids[0]), last = int.Parse(ids[1]);
            // The answered code field for a return is IssueNEGCode, not IssueCode.
            Assert.Equal(new[] { id + "|" + doc["IssueNEGCode"] + "|委外发料|委外订单|W11|OO10|10" },
                Rows("SELECT ID, cCode, cBusType, cSource, cWhCode, cMPoCode, iproorderid FROM rdrecord11 WHERE cMPoCode = 'OO10'"));
            // Return lines are stored with negated quantities (3 becomes -3) and keep the
            // count-down line ids of an issue.
            Assert.Equal(new[] { last + "|1|A10|-3|1001", (last - 1) + "|2|B10|-5|1002" },
                Rows("SELECT AutoID, irowno, cInvCode, iQuantity, iOMoMID FROM rdrecords11 WHERE ID = " + id + " ORDER BY irowno"));
            // The issued total drops by the returned quantity (8-3 = 5, 8-5 = 3), and the second
            // column holds the negative quantity.
            Assert.Equal(new[] { "5|-3", "3|-5" }, Rows("SELECT iSendQTY, fsendapplyqty FROM OM_MOMaterials WHERE MoId = 10 ORDER BY MOMaterialsID"));
            // Returned stock goes back in: 100+3 = 103 and 100+5 = 105.
            Assert.Equal("103,105", Stock(10));
        }

        [Fact]
        public void ReturnCreateOfMoreThanWasIssuedIsRefused()
        {
            SeedOrder(11, 2);

            Fails("api/OutsourcingIssueDoNegative/Create", new[]
            {
                new { SourceType = "委外订单", SourceCode = "OO11", WHCode = "W11", User = "P11", WorkPoint = Cat, details = new[] { Line("A11", 3, 1101) } }
            }, "物料退料数量超过当前已领用数量，AllocateId：1101");
        }

        [Fact]
        public void ReturnGetReturnsTheLinesOfTheReturnsAsked()
        {
            SeedOrder(12, 0);
            // Negative seeded quantities make these documents returns.
            SeedIssueDoc(100121, 12, -2, -3);
            SeedIssueDoc(100122, 12, -4, -5);

            JObject result = Ok("api/OutsourcingIssueDoNegative/Get", new[] { "ID100121", "ID100122" }.Select(c => new { IssueCode = c, User = "P11", WorkPoint = Cat, MTime = Since }));

            // The read answers stored quantities as they are, so return lines come back negative.
            Assert.Equal(new[] { "ID100121|1001211|-2", "ID100121|1001212|-3", "ID100122|1001221|-4", "ID100122|1001222|-5" },
                JArray.Parse((string)result["Data"]).Select(r => string.Join("|", r["cCode"], r["AutoID"], (decimal)r["iQuantity"])));
        }

        [Fact]
        public void ReturnCreateFromARequisitionIsFoundByGet()
        {
            // The order and the requisition both start with 4 issued per line, so returns of 3 and
            // 2 stay within what was issued.
            SeedOrder(20, 4);
            SeedRequisition(20, 4);

            JObject result = Ok("api/OutsourcingIssueDoNegative/Create", new[]
            {
                new { SourceType = "委外领料申请单", SourceCode = "MA20", WHCode = "W11", User = "P11", WorkPoint = Cat, UpdateStock = true,
                    details = new[] { Line("A20", 3, 2001), Line("B20", 2, 2002) } }
            });
            // The generated code is read from the create answer and then used to read the same
            // return back.
            string code = (string)JArray.Parse((string)result["Data"]).Single()["IssueNEGCode"];

            result = Ok("api/OutsourcingIssueDoNegative/Get", new[] { new { IssueCode = code, User = "P11", WorkPoint = Cat, MTime = Since } });

            // Both the maker and the handler are expected to be P11's name. Sorting by item keeps
            // the check independent of the answer's order.
            Assert.Equal(new[] { code + "|王委外|王委外|A20|-3", code + "|王委外|王委外|B20|-2" },
                JArray.Parse((string)result["Data"]).Select(r => string.Join("|", r["cCode"], r["cMaker"], r["cHandler"], r["cInvCode"], (decimal)r["iQuantity"])).OrderBy(r => r));
        }

        [Fact]
        public void ReturnApproveSetsTheApproverAndPutsBackTheStock()
        {
            SeedOrder(13, 0);
            SeedIssueDoc(100131, 13, -2, -3);

            // Approving return 100131 (-2 of A13, -3 of B13) should fill the handler and put the
            // stock back.
            Ok("api/OutsourcingIssueDoNegative/Approve", new[] { Doc(100131) });

            // For a return, approval is checked through dModifyDate rather than the verify time
            // that issue approval sets.
            Assert.Equal(new[] { "王委外|True" }, Rows("SELECT cHandler, CASE WHEN dModifyDate IS NULL THEN 'False' ELSE 'True' END FROM rdrecord11 WHERE ID = 100131"));
            // A negative issue adds to stock: 100+2 = 102 and 100+3 = 103.
            Assert.Equal("102,103", Stock(13));
        }

        [Fact]
        public void ReturnDeleteRemovesTheDocumentsAndTheirLines()
        {
            SeedOrder(14, 0);
            SeedIssueDoc(100141, 14, -2, -3);
            SeedIssueDoc(100142, 14, -4, -5);

            // Both returns are deleted in one post, with the same request shape as the issue
            // delete.
            Ok("api/OutsourcingIssueDoNegative/Delete", new[] { Doc(100141), Doc(100142) });

            Assert.Empty(Rows("SELECT ID FROM rdrecord11 WHERE ID IN (100141, 100142)"));
            Assert.Empty(Rows("SELECT AutoID FROM rdrecords11 WHERE ID IN (100141, 100142)"));
        }

        // ---- outsourcing purchase returns ----

        [Fact]
        public void ReturnBackGetReturnsTheReturnLinesAsked()
        {
            // Two purchase-return headers for vendor V11: RT151 with one line and RT152 with two,
            // all negative quantities. No order is seeded for these.
            StandIn.Execute(Cat, @"
                INSERT INTO PU_ArrivalVouch (ID, iBillType, cCode, cBusType, cVenCode, cDepCode, cMaker, cMakeTime)
                VALUES (151, 1, 'RT151', N'委外加工', 'V11', 'D11', N'王委外', '2024-05-03'), (152, 1, 'RT152', N'委外加工', 'V11', 'D11', N'王委外', '2024-05-03')
                INSERT INTO PU_ArrivalVouchs (Autoid, ID, irowno, cInvCode, iQuantity) VALUES (1511, 151, 1, 'F15', -2), (1521, 152, 1, 'F15', -3), (1522, 152, 2, 'G15', -4)");

            JObject result = Ok("api/OutsourcingReturnBack/Get", new[] { "RT151", "RT152" }.Select(c => new { ODNRTCode = c, User = "P11", WorkPoint = Cat, MTime = Since }));

            // One row per return line, each with the vendor's name resolved from V11, in document
            // and line order.
            Assert.Equal(new[] { "RT151|加工商|1511|-2", "RT152|加工商|1521|-3", "RT152|加工商|1522|-4" },
                JArray.Parse((string)result["Data"]).Select(r => string.Join("|", r["cCode"], r["cVenName"], r["Autoid"], (decimal)r["iQuantity"])));
        }

        [Fact]
        public void ReturnBackGetOfAnUnknownReturnSaysItHasNoInformation()
        {
            // The message names the requested return code, as the order reads do.
            Fails("api/OutsourcingReturnBack/Get", new[] { new { ODNRTCode = "RT999", User = "P11", WorkPoint = Cat, MTime = Since } }, "委外采购退货单：RT999，无信息！");
        }

        // ---- material issue approval and issue from a requisition ----

        [Fact]
        public void OOIssueDocApproveSetsTheApproverTakesTheStockAndTheToDoQuantity()
        {
            SeedOrder(16, 0);
            SeedIssueDoc(100161, 16, 2, 3);

            // Both flags are on, so approval takes the on-hand quantity and also updates the
            // to-be-issued quantity.
            Ok("api/OOIssueDoc/Approve", new[] { Doc(100161, true, true) });

            Assert.Equal(new[] { "王委外|True" }, Rows("SELECT cHandler, CASE WHEN dnverifytime IS NULL THEN 'False' ELSE 'True' END FROM rdrecord11 WHERE ID = 100161"));
            // From the seeded 100 and 0, approving 2 and 3 leaves on-hand 98 and 97. The
            // to-be-issued column goes to -2 and -3.
            Assert.Equal(new[] { "98|-2", "97|-3" }, Rows("SELECT iQuantity, fOutQuantity FROM CurrentStock WHERE cInvCode IN ('A16', 'B16') ORDER BY cInvCode"));
        }

        [Fact]
        public void OOIssueDocApproveOfAnApprovedDocumentIsRefused()
        {
            SeedOrder(17, 0);
            // The handler is seeded, so the document is already approved for this route.
            SeedIssueDoc(100171, 17, 2, 3, "王委外");

            // The refusal names the document id, and the stock check after it shows nothing was
            // taken.
            Fails("api/OOIssueDoc/Approve", new[] { Doc(100171) }, "单据ID：100171不是开立状态！");
            Assert.Equal("100,100", Stock(17));
        }

        [Fact]
        public void OOIssueDocNewApproveSetsTheApproverAndTakesTheStock()
        {
            SeedOrder(18, 0);
            SeedIssueDoc(100181, 18, 2, 3);

            // The other approval route is checked only for the handler and the stock, not the
            // verify time.
            Ok("api/OOIssueDocnew/Approve", new[] { Doc(100181) });

            Assert.Equal(new[] { "王委外" }, Rows("SELECT cHandler FROM rdrecord11 WHERE ID = 100181"));
            // Stock is taken at approval: 100-2 = 98 and 100-3 = 97.
            Assert.Equal("98,97", Stock(18));
        }

        [Fact]
        public void OOIssueDocByPUCreateIssuesTheRequisitionAndCountsItOnTheOrder()
        {
            SeedOrder(19, 0);
            // Nothing is issued yet on the order or the requisition, so both written-back totals
            // equal this issue's quantities.
            SeedRequisition(19, 0);

            // IssueCode is sent empty, and the test reads the generated code from the answer.
            JObject result = Ok("api/OOIssueDocByPU/Create", new[]
            {
                new { SourceType = "委外领料申请单", SourceCode = "MA19", IssueCode = "", WHCode = "W11", User = "P11", WorkPoint = Cat, UpdateStock = true,
                    details = new[] { Line("A19", 4, 1901), Line("B19", 5, 1902) } }
            });

            var doc = (JObject)JArray.Parse((string)result["Data"]).Single();
            string[] ids = Rows("SELECT iFatherId, iChildId FROM UFSystem..UA_Identity WHERE cAcc_Id = '011' AND cVouchType = 'rd'")[0].Split('|');
            int id = int.Parse(ids[0]), last = int.Parse(ids[1]);
            // The header is found by its business code MA19, and its source is expected to be the
            // requisition text rather than the order text.
            Assert.Equal(new[] { id + "|" + doc["IssueCode"] + "|委外发料|领料申请单|MA19|W11|22|V11" },
                Rows("SELECT ID, cCode, cBusType, cSource, cBusCode, cWhCode, cRdCode, cvencode FROM rdrecord11 WHERE cBusCode = 'MA19'"));
            Assert.Equal(new[] { last + "|1|A19|4|1901|1901|OO19", (last - 1) + "|2|B19|5|1902|1902|OO19" },
                Rows("SELECT AutoID, irowno, cInvCode, iQuantity, iMaIDs, iOMoMID, comcode FROM rdrecords11 WHERE ID = " + id + " ORDER BY irowno"));
            Assert.Equal(new[] { "4", "5" }, Rows("SELECT fOutQuantity FROM MaterialAppVouchs WHERE ID = 190 ORDER BY AutoID"));
            Assert.Equal(new[] { "4", "5" }, Rows("SELECT iSendQTY FROM OM_MOMaterials WHERE MoId = 19 ORDER BY MOMaterialsID"));
            // Stock is taken at create: 100-4 = 96 and 100-5 = 95.
            Assert.Equal("96,95", Stock(19));
        }
    }
}
