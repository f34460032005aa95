/*
 * Posts to the completion-check, stock, planning, lot and purchase-field endpoints through
 * Api.Post, then checks both the Result and the rows left in the database. Most tests work in
 * Catalog. Other, a second account, shows that each request line reaches its own WorkPoint, and
 * the lot table lives in UFSystem. SeedMO and SeedOM build orders whose line and material IDs
 * derive from the order ID, so each test's orders stay apart. Check and AssertCheck build and
 * judge the cumulative share checks. Several tests post values containing an apostrophe to show
 * they reach the database as written.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrilaTro.Tests
{
    /// <summary>
    /// The completion checks and stock queries (ISComplete), posted as a client posts them: the
    /// set checks of production and outsourcing order lines, the stock on hand, the planned dates
    /// of production order lines, the lots of the WMS and the delivery fields of purchase orders.
    /// Each test has its own orders, items and warehouses.
    /// </summary>
    [Collection("StandIn")]
    public class CompletionTests
    {
        /// <summary>
        /// Posted as WorkPoint, so the service reads and writes the database the assertions query.
        /// </summary>
        private const string Catalog = "UFDATA_019_2024";

        // A second account, for the stock queries over two WorkPoints.
        private const string Other = "UFDATA_119_2024";

        /// <summary>
        /// Runs once, before the first test of the class, so the setting is in place for every set
        /// check.
        /// </summary>
        static CompletionTests()
        {
            // The set check counts by operation (按工序控制).
            StandIn.Execute(Catalog, "INSERT INTO AccInformation (cSysID, cName, cValue) VALUES ('MO', 'iMOProInCtrlBySet', '1')");
        }

        // The rows of a query, each as its values joined by |.
        private static string[] Rows(string sql)
        {
            // Decimals drop trailing zeros through G29 (7.5000 gives 7.5), and dates keep only the
            // day. DBNull becomes "" through Convert.ToString, so a NULL column shows as an empty
            // field between bars.
            return Api.Query(Catalog, sql).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray.Select(v =>
                v is decimal ? ((decimal)v).ToString("G29") : v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd") : Convert.ToString(v)))).ToArray();
        }

        // A production order line MoId*10+1 of quantity qty and class moClass, with its materials
        // (item code, quantity, issued quantity, WIP type) numbered MoDId*10+n.
        private static void SeedMO(int moId, decimal qty, int moClass, params object[][] materials)
        {
            // IDs are built as text: MoId 1901 gives line MoDId 19011 through "{0}1". Every line
            // has QualifiedInQty 2, department D0 and the same planned start and due dates. The
            // planning tests expect those values to survive when a request leaves them empty.
            string sql = string.Format("INSERT INTO mom_order (MoId, MoCode) VALUES ({0}, 'MO{0}');"
                + "INSERT INTO mom_orderdetail (MoDId, MoId, SortSeq, InvCode, Qty, QualifiedInQty, MoClass, MDeptCode) VALUES ({0}1, {0}, 1, 'FG{0}', {1}, 2, {2}, 'D0');"
                + "INSERT INTO mom_morder (MoDId, MoId, StartDate, DueDate) VALUES ({0}1, {0}, '2024-01-01', '2024-01-31');", moId, qty, moClass);
            // Material n of order 1901 gets AllocateId 19011n (190111, 190112) and SortSeq n. Each
            // material array holds code, quantity, issued quantity and WIP type, and ByproductFlag
            // is always 0.
            for (int n = 1; n <= materials.Length; n++)
                sql += string.Format("INSERT INTO mom_moallocate (AllocateId, MoDId, SortSeq, InvCode, Qty, IssQty, WIPType, ByproductFlag) VALUES ({0}1{1}, {0}1, {1}, '{2}', {3}, {4}, {5}, 0);",
                    moId, n, materials[n - 1][0], materials[n - 1][1], materials[n - 1][2], materials[n - 1][3]);
            // All the inserts go in one batch. With no materials, it writes only the order, its
            // line and its plan.
            StandIn.Execute(Catalog, sql);
        }

        // An outsourcing order line MOID*10+1 of quantity qty, with its materials (item code,
        // quantity, sent quantity, WIP type) numbered MODetailsID*10+n.
        private static void SeedOM(int moId, decimal qty, params object[][] materials)
        {
            string sql = string.Format("INSERT INTO OM_MOMain (MOID, cCode) VALUES ({0}, 'OM{0}');"
                + "INSERT INTO OM_MODetails (MODetailsID, MOID, iVouchRowNo, cInvCode, iQuantity, iReceivedQTY) VALUES ({0}1, {0}, 1, 'FG{0}', {1}, 1);", moId, qty);
            // Same numbering as SeedMO, with irowno n and iProductType 0.
            for (int n = 1; n <= materials.Length; n++)
                sql += string.Format("INSERT INTO OM_MOMaterials (MOMaterialsID, MoDetailsID, MoId, irowno, cInvCode, iQuantity, iSendQTY, iWIPtype, iProductType) VALUES ({0}1{1}, {0}1, {0}, {1}, '{2}', {3}, {4}, {5}, 0);",
                    moId, n, materials[n - 1][0], materials[n - 1][1], materials[n - 1][2], materials[n - 1][3]);
            StandIn.Execute(Catalog, sql);
        }

        /// <summary>
        /// One line of a share check: the order type, its line ID, the share as a percent string,
        /// InQty already made and Qty asked for now.
        /// </summary>
        private static object Check(string type, int detailId, string prorate, int inQty, int qty)
        {
            return new { WorkPoint = Catalog, Type = type, DetailID = detailId.ToString(), Prorate = prorate, InQty = inQty, Qty = qty };
        }

        private static void AssertSuccess(JObject result)
        {
            // A success must also carry the fixed success message, not just Success true.
            Assert.True((bool)result["Success"], (string)result["Message"]);
            Assert.Equal("接口调用成功！", (string)result["Message"]);
        }

        // The one answer of a cumulative check: the first line that exceeds its share fails the
        // call with its message and quantities, though a later line passes.
        private static void AssertCheck(JObject result, string mess, decimal avail, decimal all)
        {
            // The failure shows at both levels: the call's Success and Message, and the Data
            // object's IsSuccess and Mess. AvailQty is what this line may still make, and AllQty
            // is its whole share.
            Assert.False((bool)result["Success"]);
            Assert.Equal(mess, (string)result["Message"]);
            Assert.False((bool)result["Data"]["IsSuccess"]);
            Assert.Equal(mess, (string)result["Data"]["Mess"]);
            Assert.Equal(avail, (decimal)result["Data"]["AvailQty"]);
            Assert.Equal(all, (decimal)result["Data"]["AllQty"]);
        }

        [Fact]
        public void CompleteAnswersTheSetsOfAProductionAndAnOutsourcingOrderLine()
        {
            // MO: 10 of the 30 of the main material issued, 10 * 10/30 = 3.333.. sets, rounded up
            // to QTNUM (2) decimals; its backflushed material does not count. OM: only a
            // backflushed material, so the whole line (6) is complete.
            SeedMO(1901, 10, 1, new object[] { "RM1901A", 30, 10, 3 }, new object[] { "RM1901B", 10, 0, 1 });
            SeedOM(1902, 6, new object[] { "RM1902A", 12, 0, 1 });

            // One production line and one outsourcing line go in the same call.
            JObject result = Api.Post("api/Complete/Approve", new[] {
                new { WorkPoint = Catalog, Type = "生产订单", DetailID = "19011" },
                new { WorkPoint = Catalog, Type = "委外订单", DetailID = "19021" } });

            AssertSuccess(result);
            JArray heads = JArray.Parse((string)result["Data"]);
            // Each head gives code, row, sets (min_lotqty), quantity, qualified quantity and item.
            // The OM line's qualified 1 comes from iReceivedQTY.
            Assert.Equal(new[] { "MO1901|1|3.34|10|2|FG1901", "OM1902|1|6|6|1|FG1902" },
                heads.Select(h => string.Join("|", h["MoCode"], h["SortSeq"], (decimal)h["min_lotqty"], (decimal)h["Qty"], (decimal)h["QualifiedInQty"], h["InvCode"])).ToArray());
            // The details list every material, the backflushed one too, with AxuQTY the required
            // quantity and IssQty the issued quantity.
            Assert.Equal(new[] { "1|RM1901A|30|10;2|RM1901B|10|0", "1|RM1902A|12|0" },
                heads.Select(h => string.Join(";", h["details"].OrderBy(d => (int)d["SubSortSeq"])
                    .Select(d => string.Join("|", d["SubSortSeq"], d["subInvCode"], (decimal)d["AxuQTY"], (decimal)d["IssQty"])))).ToArray());
        }

        [Fact]
        public void CompleteamChecksTheShareOfTheIssuedMaterials()
        {
            // MO: issued 40 + 60 of the items 01*/04*, 80% = 80; 30 made, 60 asked: 10 too many.
            // OM: sent 50 of the items 05*, 90% = 45; 5 made, 10 asked: 30 left.
            SeedMO(1903, 10, 1, new object[] { "01-1903", 40, 40, 3 }, new object[] { "04-1903", 60, 60, 3 }, new object[] { "03-1903", 100, 100, 3 });
            SeedOM(1904, 10, new object[] { "05-1904", 50, 50, 3 }, new object[] { "02-1904", 99, 99, 3 });

            // The production line is posted first and is the one answered. The outsourcing line,
            // at 45 - 5 - 10 = 30, would pass.
            JObject result = Api.Post("api/Completeam/Approve", new[] {
                Check("生产订单", 19031, "80%", 30, 60), Check("委外订单", 19041, "90%", 5, 10) });

            // The available -10 is 80 - 30 - 60; the 03* and 02* items add nothing to the 80.
            AssertCheck(result, "已生成数量:30,本次可生成数量:-10.0000,总数量:80.0000!请重新确认！", -10, 80);
        }

        [Fact]
        public void CompleteamnewChecksTheShareOfAStandardOrderByTheScarcestMaterialClass()
        {
            // Item classes 01* issued 50 of 100 (0.5), 03* 10 of 30 (0.333..): the scarcer
            // gives 10 * 0.333.. = 3.3334 sets (rounded up to 4 decimals); 1 made, 2 asked.
            // OM: sent 30 of 40 of the items 01* (0.75) and 03* 10 of 20 (0.5): 4 * 0.5 = 2 sets,
            // 50% = 1; 0 made, 3 asked: 2 too many.
            StandIn.Execute(Catalog, "INSERT INTO Inventory (cInvCode, cInvCCode) VALUES ('RM1905A', '0101'), ('RM1905B', '0301')");
            // The production materials get classes 0101 and 0301 from the Inventory rows just
            // seeded; the outsourcing materials have no Inventory rows.
            SeedMO(1905, 10, 1, new object[] { "RM1905A", 100, 50, 3 }, new object[] { "RM1905B", 30, 10, 3 });
            SeedOM(1906, 4, new object[] { "01-1906", 40, 30, 3 }, new object[] { "03-1906", 20, 10, 3 });

            // Here the outsourcing line goes first and fails at 1 - 0 - 3 = -2, though the
            // production line, at 3.3334 - 1 - 2 = 0.3334, would pass.
            JObject result = Api.Post("api/Completeamnew/Approve", new[] {
                Check("委外订单", 19061, "50%", 0, 3), Check("生产订单", 19051, "100%", 1, 2) });

            AssertCheck(result, "已生成数量:0,本次可生成数量:-2.0000,总数量:1.0000!请重新确认！", -2, 1);
        }

        [Fact]
        public void Completeamnew05ChecksTheShareOfAReworkOrderByAllItsMaterials()
        {
            // Class 2 (rework): all materials count, 25 + 5 of 40 issued (0.75). Line 1: 8 * 0.75
            // = 6; 2 made, 5 asked: 1 too many. Line 2: 4 * 0.75 = 3; 1 made, 1 asked: 1 left.
            SeedMO(1907, 8, 2, new object[] { "RM1907A", 30, 25, 3 }, new object[] { "RM1907B", 10, 5, 3 });
            // A second rework order with the same materials and half the quantity.
            SeedMO(1908, 4, 2, new object[] { "RM1908A", 30, 25, 3 }, new object[] { "RM1908B", 10, 5, 3 });

            // The first line fails at 6 - 2 - 5 = -1, so the second line's result is not answered.
            JObject result = Api.Post("api/Completeamnew05/Approve", new[] {
                Check("生产订单", 19071, "100%", 2, 5), Check("生产订单", 19081, "100%", 1, 1) });

            // This route labels the available quantity in its message differently from the other
            // two checks.
            AssertCheck(result, "已生成数量:2,剩余可生成数量:-1.0000,总数量:6.0000!请重新确认！", -1, 6);
        }

        // Stock of the items I<wh>A and I<wh>B in each warehouse of a catalog.
        private static void SeedStock(string catalog, params string[] warehouses)
        {
            // Each warehouse holds item A with batch B1, free item red, quantity 5 and 1 in the
            // auxiliary unit. It also holds item B with no batch or free item, quantity 7.5 and
            // nothing in the auxiliary unit.
            foreach (string wh in warehouses)
                StandIn.Execute(catalog, string.Format("INSERT INTO CurrentStock (cWhCode, cInvCode, ItemId, cBatch, cFree1, iQuantity, iNum) "
                    + "VALUES ('{0}', 'I{0}A', 1, 'B1', 'red', 5, 1), ('{0}', 'I{0}B', 2, '', '', 7.5, 0)", wh));
        }

        // A write on each catalog at once: a query that left its transaction open on one (its
        // connection not closed) would hold it up.
        private static void AssertNoCatalogHeld()
        {
            // WHERE 1 = 0 leaves every row as it is, so the check changes no data in either
            // catalog.
            StandIn.Execute(Catalog, "UPDATE CurrentStock SET iQuantity = iQuantity WHERE 1 = 0");
            StandIn.Execute(Other, "UPDATE CurrentStock SET iQuantity = iQuantity WHERE 1 = 0");
        }

        [Fact]
        public void CurrentStockAnswersTheStockOfTheWarehousesAskedForInEachWorkPoint()
        {
            // W191 exists only here, W192 only in Other, and W193 in both but is never asked for.
            SeedStock(Catalog, "W191", "W193");
            SeedStock(Other, "W192", "W193");

            // Each request line asks for one warehouse in its own WorkPoint.
            JObject result = Api.Post("api/CurrentStock/Get", new[] { new { WorkPoint = Catalog, WHCode = "W191" }, new { WorkPoint = Other, WHCode = "W192" } });

            AssertSuccess(result);
            // Runs after the query, so anything the query left holding a catalog shows up here.
            AssertNoCatalogHeld();
            // Sorted ordinally, so the order in which the WorkPoints are answered doesn't matter.
            // The W193 stock is absent, and the barcode is empty.
            Assert.Equal(new[] { "W191|IW191A|5|1|B1|red|", "W191|IW191B|7.5|0|||", "W192|IW192A|5|1|B1|red|", "W192|IW192B|7.5|0|||" },
                JObject.Parse((string)result["Data"])["Table"].Select(r => string.Join("|", r["仓库"], r["物料编码"], (decimal)r["库位数量"], (decimal)r["辅计量数量"], r["批次"], r["自由项1"], r["条码"]))
                    .OrderBy(r => r, StringComparer.Ordinal).ToArray());
        }

        [Fact]
        public void CurrentStockNEWAnswersTheStockLinesOfTheWarehousesAskedForAndAnEmptyLineInEachWorkPoint()
        {
            // W194 exists only here, W195 only in Other, and W196 in both but is never asked for.
            SeedStock(Catalog, "W194", "W196");
            SeedStock(Other, "W195", "W196");

            JObject result = Api.Post("api/CurrentStockNEW/Get", new[] { new { WorkPoint = Catalog, WHCode = "W194" }, new { WorkPoint = Other, WHCode = "W195" } });

            AssertSuccess(result);
            AssertNoCatalogHeld();
            // Besides the stock lines, each WorkPoint asked for adds one line with every field
            // empty, hence the two "||||". The quantity field is empty on every line.
            Assert.Equal(new[] { "W194|IW194A|B1|red|", "W194|IW194B|||", "W195|IW195A|B1|red|", "W195|IW195B|||", "||||", "||||" },
                JObject.Parse((string)result["Data"])["Table"].Select(r => string.Join("|", r["仓库"], r["物料编码"], r["批次"], r["自由项1"], r["数量"]))
                    .OrderBy(r => r, StringComparer.Ordinal).ToArray());
        }

        // A quantity answered as text (CAST(... AS varchar)), as a number without trailing zeros.
        private static string Number(JToken text)
        {
            // "12.000000" gives "12" and "4.0" gives "4".
            return decimal.Parse((string)text).ToString("G29");
        }

        [Fact]
        public void CurrentStockamAnswersTheStockOfTheItemsNamedWithTheirUnitsInEachWorkPoint()
        {
            // Asked: in the first account names with 螺栓 whose specification or code holds M8,
            // in the other names with 螺母 whose specification or code holds X19. Not answered:
            // 垫片 (name), 螺栓 M6 (specification), stock of nothing and the other account's 螺栓 M8.
            StandIn.Execute(Catalog, @"
                INSERT INTO ComputationUnit (cComunitCode, iChangRate, cComUnitName) VALUES ('BOX19', 4, N'盒');
                INSERT INTO Inventory (cInvCode, cInvName, cInvStd, cInvCCode, iGroupType, cCAComUnitCode) VALUES
                    ('S1901', N'六角螺栓', 'M8x20', '0101', 1, 'BOX19'),
                    ('S1903', N'垫片', 'M8', '0103', 0, NULL), ('S1904', N'螺栓', 'M6', '0101', 0, NULL), ('S1905', N'螺栓', 'M8', '0101', 0, NULL);
                INSERT INTO CurrentStock (cWhCode, cInvCode, ItemId, cBatch, iQuantity, iNum) VALUES
                    ('W197', 'S1901', 1, 'B1', 12, 3), ('W197', 'S1903', 3, '', 9, 0),
                    ('W197', 'S1904', 4, '', 9, 0), ('W197', 'S1905', 5, '', 0, 0);");
            // In Other, X1902's code holds X19 though its specification M10 does not. S1906 is a
            // 螺栓 M8, which this account doesn't ask for.
            StandIn.Execute(Other, @"
                INSERT INTO Inventory (cInvCode, cInvName, cInvStd, cInvCCode, iGroupType, cCAComUnitCode) VALUES
                    ('X1902', N'螺母', 'M10', '0102', 0, NULL), ('S1906', N'螺栓', 'M8', '0101', 0, NULL);
                INSERT INTO CurrentStock (cWhCode, cInvCode, ItemId, cBatch, iQuantity, iNum) VALUES ('W197', 'X1902', 2, '', 6, 0), ('W197', 'S1906', 6, '', 4, 0);");

            // INVNAME is matched within the name (六角螺栓 holds 螺栓), and INVSTD within the
            // specification or the code.
            JObject result = Api.Post("api/CurrentStockam/Get", new[] {
                new { WorkPoint = Catalog, INVNAME = "螺栓", INVSTD = "M8" }, new { WorkPoint = Other, INVNAME = "螺母", INVSTD = "X19" } });

            AssertSuccess(result);
            AssertNoCatalogHeld();
            // S1901 answers its unit BOX19, with rate 4 and name 盒; X1902 has no unit, so its rate
            // is 0 and its name empty. AmountEnable is 1 for S1901, the one seeded with iGroupType
            // 1, and 0 for X1902.
            Assert.Equal(new[] { "S1901|六角螺栓|M8x20|W197|12|3|4|盒|1|0101", "X1902|螺母|M10|W197|6|0|0||0|0102" },
                JObject.Parse((string)result["Data"])["Table"].Select(r => string.Join("|", r["cInvCode"], r["cInvName"], r["cInvStd"], r["cWhCode"],
                    Number(r["iQuantity"]), Number(r["iNum"]), Number(r["iChangRate"]), r["cComUnitName"], r["AmountEnable"], r["cInvCCode"]))
                    .OrderBy(r => r, StringComparer.Ordinal).ToArray());
        }

        [Fact]
        public void StockQueriesFindAWarehouseAndAnItemNamedWithAnApostrophe()
        {
            // SQL doubles the apostrophe, so the stored warehouse code is W'198 and the item name
            // O'Ring.
            StandIn.Execute(Catalog, @"
                INSERT INTO Inventory (cInvCode, cInvName, cInvStd, cInvCCode, iGroupType) VALUES ('S1981', N'O''Ring', '20x2', '0101', 0);
                INSERT INTO CurrentStock (cWhCode, cInvCode, ItemId, cBatch, iQuantity, iNum) VALUES ('W''198', 'S1981', 1, '', 8, 0);");

            // The same values, posted with a single apostrophe to all three stock routes.
            JObject stock = Api.Post("api/CurrentStock/Get", new[] { new { WorkPoint = Catalog, WHCode = "W'198" } });
            JObject lines = Api.Post("api/CurrentStockNEW/Get", new[] { new { WorkPoint = Catalog, WHCode = "W'198" } });
            // INVSTD is empty, so the name alone selects the item.
            JObject items = Api.Post("api/CurrentStockam/Get", new[] { new { WorkPoint = Catalog, INVNAME = "O'Ring", INVSTD = "" } });

            AssertSuccess(stock);
            AssertSuccess(lines);
            AssertSuccess(items);
            Assert.Equal(new[] { "W'198|S1981|8" },
                JObject.Parse((string)stock["Data"])["Table"].Select(r => string.Join("|", r["仓库"], r["物料编码"], (decimal)r["库位数量"])).ToArray());
            // CurrentStockNEW still adds its empty line, shown as "|".
            Assert.Equal(new[] { "W'198|S1981", "|" },
                JObject.Parse((string)lines["Data"])["Table"].Select(r => string.Join("|", r["仓库"], r["物料编码"])).ToArray());
            Assert.Equal(new[] { "S1981|O'Ring|W'198|8" },
                JObject.Parse((string)items["Data"])["Table"].Select(r => string.Join("|", r["cInvCode"], r["cInvName"], r["cWhCode"], Number(r["iQuantity"]))).ToArray());
        }

        [Fact]
        public void MOHKWamWritesTheDepartmentAndPlannedDatesOfTheLinesGiven()
        {
            SeedMO(1909, 5, 1);
            SeedMO(1910, 5, 1);

            // The second line sends an empty department and an empty due date.
            JObject result = Api.Post("api/MOHKWam/Update", new[] {
                new { WorkPoint = Catalog, MoDid = "19091", cDept = "D19", StartDate = "2024-05-01", DueDate = "2024-05-10" },
                new { WorkPoint = Catalog, MoDid = "19101", cDept = "", StartDate = "2024-06-01", DueDate = "" } });

            AssertSuccess(result);
            Assert.Equal("修改成功！", (string)result["Data"]);
            // The empty values leave the seeded department D0 and the due date as they were, while
            // the start date is written.
            Assert.Equal(new[] { "19091|D19|2024-05-01|2024-05-10", "19101|D0|2024-06-01|2024-01-31" },
                Rows("SELECT b.MoDId, b.MDeptCode, c.StartDate, c.DueDate FROM mom_orderdetail b JOIN mom_morder c ON c.MoDId = b.MoDId WHERE b.MoId IN (1909, 1910) ORDER BY b.MoDId"));
        }

        [Fact]
        public void MOHKWamWritesADepartmentCodedWithAnApostrophe()
        {
            SeedMO(1913, 5, 1);

            // Only the department is given.
            JObject result = Api.Post("api/MOHKWam/Update", new[] { new { WorkPoint = Catalog, MoDid = "19131", cDept = "D'19", StartDate = "", DueDate = "" } });

            AssertSuccess(result);
            Assert.Equal(new[] { "D'19" }, Rows("SELECT MDeptCode FROM mom_orderdetail WHERE MoDId = 19131"));
        }

        [Fact]
        public void ERPLotDeletesTheLotsOfTheWMSLinesGiven()
        {
            // The lots sit in UFSystem, though the request names the account catalog. LOT192 and
            // LOT193 share WMS192.
            StandIn.Execute("UFSystem", "INSERT INTO LANTAVIALotInfo (AutoID, LotNo, Quantity, WMSAUTOID) VALUES (1, 'LOT191', 1, 'WMS191'), (2, 'LOT192', 2, 'WMS192'), (3, 'LOT193', 3, 'WMS192')");

            // Identification is matched against WMSAUTOID.
            JObject result = Api.Post("api/ERPLot/DELETE", new[] {
                new { WorkPoint = Catalog, LotNo = "LOT191", Identification = "WMS191" }, new { WorkPoint = Catalog, LotNo = "LOT192", Identification = "WMS192" } });

            AssertSuccess(result);
            // LOT193 stays though its WMS line WMS192 was given: a lot is removed only when both
            // its number and its WMS line match. The LIKE pattern's _ matches exactly one more
            // character.
            Assert.Equal("LOT193|WMS192", string.Join(";", Api.Query("UFSystem", "SELECT LotNo, WMSAUTOID FROM LANTAVIALotInfo WHERE LotNo LIKE 'LOT19_'").Rows
                .Cast<DataRow>().Select(r => r[0] + "|" + r[1])));
        }

        [Fact]
        public void ERPLotDeletesALotNumberedWithAnApostrophe()
        {
            // Both lots share WMS194; only the one whose number matches the posted LOT'194 is
            // removed.
            StandIn.Execute("UFSystem", "INSERT INTO LANTAVIALotInfo (AutoID, LotNo, Quantity, WMSAUTOID) VALUES (4, 'LOT''194', 1, 'WMS194'), (5, 'LOT195', 1, 'WMS194')");

            JObject result = Api.Post("api/ERPLot/DELETE", new[] { new { WorkPoint = Catalog, LotNo = "LOT'194", Identification = "WMS194" } });

            AssertSuccess(result);
            Assert.Equal("LOT195", string.Join(";", Api.Query("UFSystem", "SELECT LotNo FROM LANTAVIALotInfo WHERE WMSAUTOID = 'WMS194'").Rows.Cast<DataRow>().Select(r => r[0])));
        }

        [Fact]
        public void MOHKWamAndERPLotTakeEachLineInItsOwnWorkPoint()
        {
            SeedMO(1915, 5, 1);
            StandIn.Execute(Other, "INSERT INTO mom_order (MoId, MoCode) VALUES (1916, 'MO1916');"
                + "INSERT INTO mom_orderdetail (MoDId, MoId, SortSeq, InvCode, Qty, MDeptCode) VALUES (19161, 1916, 1, 'FG1916', 5, 'D0');"
                + "INSERT INTO mom_morder (MoDId, MoId, StartDate, DueDate) VALUES (19161, 1916, '2024-01-01', '2024-01-31')");
            // The lots for both lines go in UFSystem.
            StandIn.Execute("UFSystem", "INSERT INTO LANTAVIALotInfo (AutoID, LotNo, Quantity, WMSAUTOID) VALUES (6, 'LOT196', 1, 'WMS196'), (7, 'LOT197', 1, 'WMS197')");

            JObject dept = Api.Post("api/MOHKWam/Update", new[] {
                new { WorkPoint = Catalog, MoDid = "19151", cDept = "D15", StartDate = "", DueDate = "" }, new { WorkPoint = Other, MoDid = "19161", cDept = "D16", StartDate = "", DueDate = "" } });
            JObject lots = Api.Post("api/ERPLot/DELETE", new[] {
                new { WorkPoint = Catalog, LotNo = "LOT196", Identification = "WMS196" }, new { WorkPoint = Other, LotNo = "LOT197", Identification = "WMS197" } });

            AssertSuccess(dept);
            AssertSuccess(lots);
            Assert.Equal(new[] { "D15" }, Rows("SELECT MDeptCode FROM mom_orderdetail WHERE MoDId = 19151"));
            Assert.Equal("D16", Api.Query(Other, "SELECT MDeptCode FROM mom_orderdetail WHERE MoDId = 19161").Rows[0][0]);
            // Both lots are removed, whichever WorkPoint named them.
            Assert.Equal(0, Api.Query("UFSystem", "SELECT LotNo FROM LANTAVIALotInfo WHERE WMSAUTOID IN ('WMS196', 'WMS197')").Rows.Count);
        }

        /// <summary>
        /// Each pair names a purchase order line column and the value to write there.
        /// </summary>
        private static object Delivery(string code, string seq, string name1, string value1, string name2, string value2)
        {
            return new { WorkPoint = Catalog, Code = code, Sequence = seq, Delivery1Name = name1, Delivery1Value = value1, Delivery2Name = name2, Delivery2Value = value2 };
        }

        [Fact]
        public void CDEFINDWritesTheDeliveryFieldsOfThePurchaseOrderLines()
        {
            // An order with three lines, rows 1 to 3.
            StandIn.Execute(Catalog, "INSERT INTO PO_Pomain (POID, cPOID) VALUES (1911, 'PO1911');"
                + "INSERT INTO PO_Podetails (ID, POID, ivouchrowno, cInvCode) VALUES (19111, 1911, 1, 'I1'), (19112, 1911, 2, 'I2'), (19113, 1911, 3, 'I3')");

            // Rows 1 and 3 are written; row 2 is not named.
            JObject result = Api.Post("api/CDEFIND/UPDATE", new[] {
                Delivery("PO1911", "1", "dArriveDate", "2024-07-01", "cDefine28", "A"), Delivery("PO1911", "3", "dArriveDate", "2024-07-03", "cDefine28", "C") });

            AssertSuccess(result);
            // Row 2 keeps NULL in both fields, shown as empty.
            Assert.Equal(new[] { "1|2024-07-01|A", "2||", "3|2024-07-03|C" },
                Rows("SELECT ivouchrowno, dArriveDate, cDefine28 FROM PO_Podetails WHERE POID = 1911 ORDER BY ivouchrowno"));
        }

        [Fact]
        public void CDEFINDWritesEachLineInItsOwnWorkPoint()
        {
            // The same order, line and ID in both catalogs.
            foreach (string catalog in new[] { Catalog, Other })
                StandIn.Execute(catalog, "INSERT INTO PO_Pomain (POID, cPOID) VALUES (1917, 'PO1917');"
                    + "INSERT INTO PO_Podetails (ID, POID, ivouchrowno, cInvCode) VALUES (19171, 1917, 1, 'I1')");

            // The second pair is empty, so only cDefine28 is written.
            JObject result = Api.Post("api/CDEFIND/UPDATE", new[] { Delivery("PO1917", "1", "cDefine28", "A", "", ""),
                new { WorkPoint = Other, Code = "PO1917", Sequence = "1", Delivery1Name = "cDefine28", Delivery1Value = "B", Delivery2Name = "", Delivery2Value = "" } });

            AssertSuccess(result);
            // Each catalog holds its own line's value.
            Assert.Equal(new[] { "A" }, Rows("SELECT cDefine28 FROM PO_Podetails WHERE ID = 19171"));
            Assert.Equal("B", Api.Query(Other, "SELECT cDefine28 FROM PO_Podetails WHERE ID = 19171").Rows[0][0]);
        }

        [Fact]
        public void PurBillVouchWritesAMakerAndABankNamedWithAnApostrophe()
        {
            StandIn.Execute(Catalog, "INSERT INTO PO_Podetails (ID, POID, ivouchrowno, cInvCode, iQuantity) VALUES (19141, 1914, 1, 'I1', 10);"
                + "INSERT INTO RdRecord01 (ID, cCode, cExch_Name) VALUES (1914, 'RK1914', N'人民币');"
                + "INSERT INTO RdRecords01 (AutoID, ID, iOriCost, iOriTaxCost, iOriTaxPrice, iOriMoney, iOriSum, iUnitCost, iPrice, iTaxPrice, iSum, iTaxRate, iPOsID) "
                + "VALUES (19141, 1914, 10, 11.3, 13, 100, 113, 10, 100, 13, 113, 13, 19141)");

            // Bill type 02 is workflow controlled.
            JObject result = Api.Post("api/PurBillVouch/Create", new[] { new { WorkPoint = Catalog, cPBVBillType = "02", cPBVCode = "FP1914", dPBVDate = "2024-05-20",
                cVenCode = "V19", iPBVTaxRate = "13", cPBVMaker = "O'Neil", cVenBank = "Lloyd's", MUSER = "P19", VenPayCond = "", details = new[] {
                    new { cInvCode = "I1", iPBVQuantity = "10", ReturnDocID = "RK1914", ReturnDocLineID = "19141", Year = "2024", Month = "5" } } } });

            AssertSuccess(result);
            // The apostrophes survive in both maker and bank. IsWfControlled is 1 for bill type
            // 02, and iDiscountTaxType is 0.
            Assert.Equal(new[] { "O'Neil|Lloyd's|1|0|I1|10" }, Rows("SELECT a.cPBVMaker, a.cVenBank, a.IsWfControlled, a.iDiscountTaxType, b.cInvCode, b.iPBVQuantity FROM PurBillVouch a JOIN PurBillVouchs b ON b.PBVID = a.PBVID WHERE a.cPBVCode = 'FP1914'"));
        }

        [Fact]
        public void CDEFINDNamesADeliveryFieldThatThePurchaseOrderLinesLack()
        {
            // Order PO1912 is never seeded, and the second field names a column that PO_Podetails
            // lacks.
            JObject result = Api.Post("api/CDEFIND/UPDATE", new[] { Delivery("PO1912", "1", "cDefine28", "A", "dDelivery", "2024-07-01") });

            Assert.False((bool)result["Success"]);
            // The failure names the missing field, dDelivery.
            Assert.Equal("请维护erp中所对应的交期字段:dDelivery！", (string)result["Message"]);
        }
    }
}
