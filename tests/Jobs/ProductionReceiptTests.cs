/*
 * End-to-end xUnit tests for the production receipt routes: each test seeds its own orders,
 * allocations or receipts, posts a request as a client would, and checks both the JSON answer and
 * the rows left in the ERP tables. Line and Receipt build the request bodies, and Data checks the
 * call-level Success flag before parsing the Data string into a JArray. Query and Rows read the
 * catalog back, and Rows flattens each result into one string so a single Assert.Equal can compare
 * it. The static constructor seeds shared reference data once for the class. Tests in the
 * "StandIn" collection run one after another, not in parallel.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrilaTro.Tests
{
    /// <summary>
    /// Production receipts (ManufactureReceiveDoc) end to end: each route posted as a client posts
    /// it, its answer read and the rows it wrote found in the ERP database. Each test has its own
    /// production orders, documents and items, so the stock it checks is its own.
    /// </summary>
    [Collection("StandIn")]
    public class ProductionReceiptTests
    {
        /// <summary>
        /// The catalog that every helper queries and every request names as WorkPoint; only the
        /// two-workpoint test uses a second one.
        /// </summary>
        private const string Catalog = "UFDATA_015_2024";

        /// <summary>
        /// Runs once, before the first test of the class touches the type, so every test can rely
        /// on person P15, department D15 and warehouses W15 and W16 existing in Catalog. Any other
        /// catalog gets none of this and must be seeded by its own test.
        /// </summary>
        static ProductionReceiptTests()
        {
            // The cards, receive/dispatch categories and the person of the receipts, and
            // the set check (齐套) over all materials.
            StandIn.Execute(Catalog, @"
                INSERT INTO Vouchers (CardNumber, CardName, DEF_ID) VALUES ('0411', N'产成品入库单', 63), ('0412', N'材料出库单', 65);
                INSERT INTO Rd_Style (cRdCode, cRdName) VALUES ('102', N'生产入库'), ('202', N'生产领料');
                INSERT INTO Person (cPersonCode, cPersonName, cDepCode) VALUES ('P15', N'赵六', 'D15');
                INSERT INTO Department (cDepCode, cDepName) VALUES ('D15', N'装配车间');
                INSERT INTO Warehouse (cWhCode, cWhName) VALUES ('W15', N'成品库'), ('W16', N'原料库');
                INSERT INTO AccInformation (cSysID, cName, cValue) VALUES ('ST', 'iMOProInCtrlBySet', '1');");
        }

        /// <summary>A receipt line as the clients send it: empty text where there is no value.</summary>
        private static JObject Line(object fields)
        {
            // The caller's anonymous object supplies the real fields; FromObject turns its
            // property names into the JSON keys the routes read.
            JObject line = JObject.FromObject(fields);
            // These blanks are set after FromObject, so a ProjectCode, BatchCode or cFreeN passed
            // in would be overwritten with empty text. Nested backflush lines and LFFT share heads
            // get the same blank keys.
            line["ProjectCode"] = "";
            line["BatchCode"] = "";
            // Adds the ten free-item fields cFree1 through cFree10, all as empty strings.
            for (int i = 1; i <= 10; i++)
            {
                line["cFree" + i] = "";
            }
            return line;
        }

        /// <summary>
        /// Builds one receipt head for person P15 in department D15, receiving into W15 with
        /// UpdateStock on. completeVerification is sent as CompleteVerification, which the DX and
        /// LF tests switch on together with the seeded iMOProInCtrlBySet setting.
        /// </summary>
        private static object Receipt(string moCode, bool completeVerification, params JObject[] lines)
        {
            // An anonymous type, so its property names are the exact JSON keys the route expects;
            // renaming one changes the request.
            return new
            {
                User = "P15", MTime = DateTime.Now, WorkPoint = Catalog, DepCode = "D15", WHCode = "W15", UpdateStock = true,
                MOCode = moCode, CompleteVerification = completeVerification, details = lines
            };
        }

        /// <summary>
        /// All reads go to Catalog; the two-workpoint test calls Api.Query directly for its other
        /// catalog.
        /// </summary>
        private static DataTable Query(string sql)
        {
            return Api.Query(Catalog, sql);
        }

        private static string Rows(string sql)
        {
            // Rows are joined with ";" and columns with "|". Decimals use "0.##", so 4.000000
            // becomes "4" and -3.320000 becomes "-3.32", and anything past two places is rounded
            // away. Row order is whatever the SQL returns, which is why most queries carry an
            // ORDER BY.
            return string.Join(";", Query(sql).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray.Select(v => v is decimal ? ((decimal)v).ToString("0.##") : v.ToString()))));
        }

        /// <summary>The lines of an answered receipt, by their row number (the answer keeps no order).</summary>
        private static JToken[] Lines(JToken head)
        {
            return head["details"].OrderBy(d => (int)d["Sequence"]).ToArray();
        }

        private static JArray Data(JObject result)
        {
            // Fails with the server's Message when the whole call fails; a single receipt can
            // still fail inside a successful call (see the closed-order test).
            Assert.True((bool)result["Success"], (string)result["Message"]);
            // Data arrives as a JSON string holding the array of answered heads, so it is parsed a
            // second time.
            return JArray.Parse((string)result["Data"]);
        }

        [Fact]
        public void CreateWritesTheReceiptItsBackflushIssueAndTheOrderQuantitiesAndStock()
        {
            StandIn.Execute(Catalog, @"
                INSERT INTO mom_order (MoId, MoCode, Define1) VALUES (101, 'MO15-101', 'A');
                INSERT INTO mom_orderdetail (MoDId, MoId, SortSeq, InvCode, Qty, QualifiedInQty, MoClass) VALUES (1011, 101, 1, 'FG-C', 10, 0, 1), (1012, 101, 2, 'FG-C2', 10, 2, 1);
                INSERT INTO mom_moallocate (AllocateId, MoDId, SortSeq, InvCode, Qty, IssQty, WIPType, ByproductFlag) VALUES (10111, 1011, 1, 'RM-C', 20, 0, 1, 0);");

            JArray heads = Data(Api.Post("api/ManufactureReceiveDoc/Create", new[] { Receipt("MO15-101", false,
                Line(new { Sequence = "1", InvCode = "FG-C", Quantity = 4, MODetailID = "1011", LogIds = "L1", detailss = new[] {
                    Line(new { Sequence = "1", InvCode = "RM-C", Quantity = 8, PickID = "10111", WHCode = "W16" }) } }),
                Line(new { Sequence = "2", InvCode = "FG-C2", Quantity = 3, MODetailID = "1012", LogIds = "L2" })) }));

            JObject head = (JObject)Assert.Single(heads);
            Assert.True((bool)head["IsSuccess"]);
            Assert.Matches(@"^\d{10}$", (string)head["MRCVCode"]);
            // The head row takes the code from the answer, the order code, warehouse and
            // department from the request, the handler's name looked up from P15, and cDefine1
            // from the order's Define1 'A'.
            Assert.Equal(head["MRCVCode"] + "|MO15-101|W15|D15|赵六|A",
                Rows("SELECT cCode, cMPoCode, cWhCode, cDepCode, cHandler, cDefine1 FROM rdrecord10 WHERE cMPoCode = 'MO15-101'"));
            // Each answered line's DetailID must equal the AutoID written for it, and its LogIds
            // must be stored in cDefine33.
            Assert.Equal(string.Join(";", Lines(head).Select(d => d["DetailID"] + "|" + d["Sequence"] + "|" + d["MODetailID"] + "|" + d["Quantity"] + "|" + d["LogIds"])),
                Rows("SELECT b.AutoID, b.irowno, b.iMPoIds, b.iQuantity, b.cDefine33 FROM rdrecords10 b JOIN rdrecord10 a ON a.ID = b.ID WHERE a.cMPoCode = 'MO15-101' ORDER BY b.irowno"));
            Assert.Equal("1|1011|4;2|1012|3", string.Join(";", Lines(head).Select(d => d["Sequence"] + "|" + d["MODetailID"] + "|" + d["Quantity"])));
            Assert.Equal("1|10111|8;2|", string.Join(";", Lines(head).Select(d => d["Sequence"] + "|" + string.Join(",", d["detailss"].Select(s => s["SourceDetailID"] + "|" + s["Quantity"])))));

            // The backflush goes out as a material issue whose cBusCode is the receipt code, which
            // ties the issue to its receipt.
            Assert.Equal("生产倒冲|W16|" + head["MRCVCode"] + "|RM-C|8|10111",
                Rows("SELECT a.cBusType, a.cWhCode, a.cBusCode, b.cInvCode, b.iQuantity, b.iMPoIds FROM rdrecord11 a JOIN rdrecords11 b ON b.ID = a.ID WHERE a.cMPoCode = 'MO15-101'"));
            // Received quantities add to what was there: 0 + 4 = 4 and 2 + 3 = 5.
            Assert.Equal("4;5", Rows("SELECT QualifiedInQty FROM mom_orderdetail WHERE MoId = 101 ORDER BY MoDId"));
            // Both issued counters rise by the 8 backflushed, from 0 to 8.
            Assert.Equal("8|8", Rows("SELECT IssQty, RequisitionIssQty FROM mom_moallocate WHERE AllocateId = 10111"));
            // No stock was seeded, so the issued RM-C drives W16 to -8 while the products enter
            // W15.
            Assert.Equal("FG-C|W15|4;FG-C2|W15|3;RM-C|W16|-8",
                Rows("SELECT cInvCode, cWhCode, iQuantity FROM CurrentStock WHERE cInvCode IN ('FG-C', 'FG-C2', 'RM-C') ORDER BY cInvCode"));
        }

        /// <summary>
        /// Set check for WIPType 3 material: 20 RM-D for 10 pieces is 2 a piece, so 10 issued
        /// covers 5 sets and 20 covers 10. Each line receives exactly its limit.
        /// </summary>
        [Fact]
        public void CreateDXChecksTheIssuedSetsAndAnswersTwoLevels()
        {
            // Line 1 has issued half its material (5 sets of 10), line 2 all of it.
            StandIn.Execute(Catalog, @"
                INSERT INTO mom_order (MoId, MoCode) VALUES (201, 'MO15-201');
                INSERT INTO mom_orderdetail (MoDId, MoId, SortSeq, InvCode, Qty, QualifiedInQty, MoClass) VALUES (2011, 201, 1, 'FG-D', 10, 0, 1), (2012, 201, 2, 'FG-D', 10, 0, 1);
                INSERT INTO mom_moallocate (AllocateId, MoDId, SortSeq, InvCode, Qty, IssQty, WIPType, ByproductFlag) VALUES (20111, 2011, 1, 'RM-D', 20, 10, 3, 0), (20121, 2012, 1, 'RM-D', 20, 20, 3, 0);");

            JArray heads = Data(Api.Post("api/ManufactureReceiveDocDX/Create", new[] { Receipt("MO15-201", true,
                Line(new { Sequence = "1", InvCode = "FG-D", Quantity = 5, MODetailID = "2011" }),
                Line(new { Sequence = "2", InvCode = "FG-D", Quantity = 10, MODetailID = "2012" })) }));

            JObject head = (JObject)Assert.Single(heads);
            Assert.True((bool)head["IsSuccess"], (string)head["Message"]);
            // Both lines carry the same item FG-D but keep their own order detail.
            Assert.Equal("2011|5;2012|10", string.Join(";", Lines(head).Select(d => d["MODetailID"] + "|" + d["Quantity"])));
            // The DX answer has two levels only, head and lines, with no detailss under a line.
            Assert.Null(head["details"][0]["detailss"]);
            Assert.Equal("5;10", Rows("SELECT QualifiedInQty FROM mom_orderdetail WHERE MoId = 201 ORDER BY MoDId"));
            // Both lines are FG-D into W15, so stock shows one row of 5 + 10 = 15.
            Assert.Equal("FG-D|W15|15", Rows("SELECT cInvCode, cWhCode, iQuantity FROM CurrentStock WHERE cInvCode = 'FG-D'"));
        }

        [Fact]
        public void CreateTReturnsTheReceiptAndItsBackflushedMaterial()
        {
            StandIn.Execute(Catalog, @"
                INSERT INTO mom_order (MoId, MoCode) VALUES (301, 'MO15-301');
                INSERT INTO mom_orderdetail (MoDId, MoId, SortSeq, InvCode, Qty, QualifiedInQty, MoClass, MDeptCode) VALUES (3011, 301, 1, 'FG-T', 10, 8, 1, 'D15'), (3012, 301, 2, 'FG-T2', 10, 6, 1, 'D15');
                INSERT INTO mom_moallocate (AllocateId, MoDId, SortSeq, InvCode, Qty, IssQty, RequisitionIssQty, WIPType) VALUES (30111, 3011, 1, 'RM-T', 20, 16, 16, 1);");

            // The T route returns goods. Quantities are sent as positive numbers (3, 2 and 6 of
            // material), and the route records them as negative.
            JArray heads = Data(Api.Post("api/CreateManufactureReceiveDocT/Create", new[] { Receipt("MO15-301", false,
                Line(new { Sequence = "1", InvCode = "FG-T", Quantity = 3, MODetailID = "3011", detailss = new[] {
                    Line(new { Sequence = "1", InvCode = "RM-T", Quantity = 6, PickID = "30111", WHCode = "W16" }) } }),
                Line(new { Sequence = "2", InvCode = "FG-T2", Quantity = 2, MODetailID = "3012" })) }));

            JObject head = (JObject)Assert.Single(heads);
            Assert.Equal(head["MRCVCode"] + "|赵六", Rows("SELECT cCode, cHandler FROM rdrecord10 WHERE cMPoCode = 'MO15-301'"));
            Assert.Equal(string.Join(";", Lines(head).Select(d => d["DetailID"] + "|" + d["Sequence"] + "|" + d["Quantity"])),
                Rows("SELECT b.AutoID, b.irowno, b.iQuantity FROM rdrecords10 b JOIN rdrecord10 a ON a.ID = b.ID WHERE a.cMPoCode = 'MO15-301' ORDER BY b.irowno"));
            Assert.Equal("1|-3|30111|-6;2|-2|", string.Join(";", Lines(head).Select(d => d["Sequence"] + "|" + d["Quantity"] + "|" + string.Join(",", d["detailss"].Select(s => s["SourceDetailID"] + "|" + s["Quantity"])))));
            Assert.Equal("W16|D15|" + head["MRCVCode"] + "|-6",
                Rows("SELECT a.cWhCode, a.cDepCode, a.cBusCode, b.iQuantity FROM rdrecord11 a JOIN rdrecords11 b ON b.ID = a.ID WHERE a.cMPoCode = 'MO15-301'"));
            // Received quantities fall by the returns: 8 - 3 = 5 and 6 - 2 = 4.
            Assert.Equal("5;4", Rows("SELECT QualifiedInQty FROM mom_orderdetail WHERE MoId = 301 ORDER BY MoDId"));
            // The 6 units of material come back off both counters: 16 - 6 = 10.
            Assert.Equal("10|10", Rows("SELECT IssQty, RequisitionIssQty FROM mom_moallocate WHERE AllocateId = 30111"));
            // The products leave W15 (-3 and -2) and the material goes back into W16 (+6).
            Assert.Equal("FG-T|W15|-3;FG-T2|W15|-2;RM-T|W16|6",
                Rows("SELECT cInvCode, cWhCode, iQuantity FROM CurrentStock WHERE cInvCode IN ('FG-T', 'FG-T2', 'RM-T') ORDER BY cInvCode"));
        }

        [Fact]
        public void CreateTReturnsTheWholeReceivedQuantityOfALine()
        {
            StandIn.Execute(Catalog, @"
                INSERT INTO mom_order (MoId, MoCode) VALUES (311, 'MO15-311');
                INSERT INTO mom_orderdetail (MoDId, MoId, SortSeq, InvCode, Qty, QualifiedInQty, MoClass, MDeptCode) VALUES (3111, 311, 1, 'FG-T3', 10, 4, 1, 'D15');");

            // Returns all 4 pieces ever received, with no backflush material on the line.
            JArray heads = Data(Api.Post("api/CreateManufactureReceiveDocT/Create", new[] { Receipt("MO15-311", false,
                Line(new { Sequence = "1", InvCode = "FG-T3", Quantity = 4, MODetailID = "3111" })) }));

            JObject head = (JObject)Assert.Single(heads);
            Assert.Equal(head["MRCVCode"] + "|-4", Rows("SELECT a.cCode, b.iQuantity FROM rdrecord10 a JOIN rdrecords10 b ON b.ID = a.ID WHERE a.cMPoCode = 'MO15-311'"));
            // A full return brings the received quantity down to exactly 0.
            Assert.Equal("0", Rows("SELECT QualifiedInQty FROM mom_orderdetail WHERE MoDId = 3111"));
            Assert.Equal("FG-T3|W15|-4", Rows("SELECT cInvCode, cWhCode, iQuantity FROM CurrentStock WHERE cInvCode = 'FG-T3'"));
        }

        [Fact]
        public void CreateTPutsTheSecondaryRemainderOnlyOnAReturnThatLeavesTheLineFullAndMovesStockAsTheRow()
        {
            // The site keeps secondary quantities (fjl) and moves them in stock (iscurrinum): the
            // two settings are switched on in this process, so the case runs in-process only.
            if (Api.Url != null) return;
            // Both lines hold 10 secondary units for 3 pieces: line 1 has received its 3 pieces
            // (9.99 units), line 2 one piece more (13.32 units), and its material one piece more
            // too. Each returns 1 piece of 3.33 units.
            StandIn.Execute(Catalog, @"
                INSERT INTO mom_order (MoId, MoCode) VALUES (321, 'MO15-321');
                INSERT INTO mom_orderdetail (MoDId, MoId, SortSeq, InvCode, Qty, AuxQty, QualifiedInQty, MoClass, MDeptCode) VALUES (3211, 321, 1, 'FG-R1', 3, 10, 3, 1, 'D15'), (3212, 321, 2, 'FG-R2', 3, 10, 4, 1, 'D15');
                INSERT INTO mom_moallocate (AllocateId, MoDId, SortSeq, InvCode, Qty, AuxQty, IssQty, RequisitionIssQty, WIPType) VALUES (32121, 3212, 1, 'RM-R', 3, 10, 4, 4, 1);
                INSERT INTO rdrecords11 (AutoID, ID, cInvCode, iQuantity, iNum, ipesodid) VALUES (93213, 9322, 'RM-R', 4, 13.32, 32121);
                INSERT INTO rdrecords10 (AutoID, ID, cInvCode, iQuantity, iNum, iMPoIds) VALUES (93211, 9321, 'FG-R1', 3, 9.99, 3211), (93212, 9321, 'FG-R2', 4, 13.32, 3212);");

            // Reads the non-public static fields fjl and iscurrinum by reflection. They are
            // process-wide, which is why this case only runs when the route runs in the test
            // process (Api.Url is null) and returns early otherwise.
            FieldInfo[] settings = new[] { "fjl", "iscurrinum" }.Select(n => typeof(BrilaTro.DataProject.ManufactureReceiveDoc).GetField(n, BindingFlags.NonPublic | BindingFlags.Static)).ToArray();
            // The fields take the text "1", not a bool.
            Array.ForEach(settings, f => f.SetValue(null, "1"));
            try
            {
                Data(Api.Post("api/CreateManufactureReceiveDocT/Create", new[] { Receipt("MO15-321", false,
                    Line(new { Sequence = "1", InvCode = "FG-R1", Quantity = 1, Amount = 3.33m, MODetailID = "3211" }),
                    Line(new { Sequence = "2", InvCode = "FG-R2", Quantity = 1, Amount = 3.33m, MODetailID = "3212", detailss = new[] {
                        Line(new { Sequence = "1", InvCode = "RM-R", Quantity = 1, Amount = 3.33m, PickID = "32121", WHCode = "W16" }) } })) }));
            }
            finally
            {
                // Set back to "0" whether the post succeeds or throws, so other tests see the
                // settings off.
                Array.ForEach(settings, f => f.SetValue(null, "0"));
            }

            // Line 1 is left short, so its row keeps -3.33; line 2 is left full, so its row takes
            // the remainder of 0.01, and so does its material. Stock moves as the rows do.
            Assert.Equal("FG-R1|-1|-3.33;FG-R2|-1|-3.32",
                Rows("SELECT b.cInvCode, b.iQuantity, b.iNum FROM rdrecords10 b JOIN rdrecord10 a ON a.ID = b.ID WHERE a.cMPoCode = 'MO15-321' ORDER BY b.irowno"));
            // Allocation 32121 needs 10 units for 3 pieces and has issued 4 pieces (13.32 units,
            // from the seeded issue row linked by ipesodid). Returning 1 piece leaves 3, which is
            // full, so the row takes 13.32 - 10 = 3.32 instead of 3.33.
            Assert.Equal("RM-R|-1|-3.32", Rows("SELECT b.cInvCode, b.iQuantity, b.iNum FROM rdrecords11 b JOIN rdrecord11 a ON a.ID = b.ID WHERE a.cMPoCode = 'MO15-321'"));
            // The material comes back into stock as +1 piece and +3.32 units, mirroring its issue
            // row.
            Assert.Equal("FG-R1|-1|-3.33;FG-R2|-1|-3.32;RM-R|1|3.32", Rows("SELECT cInvCode, iQuantity, iNum FROM CurrentStock WHERE cInvCode IN ('FG-R1', 'FG-R2', 'RM-R') ORDER BY cInvCode"));
        }

        [Fact]
        public void CreateLFReceivesByProductsAgainstTheirAllocationLines()
        {
            StandIn.Execute(Catalog, @"
                INSERT INTO mom_order (MoId, MoCode) VALUES (401, 'MO15-401');
                INSERT INTO mom_orderdetail (MoDId, MoId, SortSeq, InvCode, Qty, QualifiedInQty) VALUES (4011, 401, 1, 'FG-L', 10, 0);
                INSERT INTO mom_moallocate (AllocateId, MoDId, SortSeq, InvCode, Qty, IssQty, ProductType, WIPType, ByproductFlag) VALUES (40111, 4011, 1, 'BP-L', 5, 0, 2, 3, 1), (40112, 4011, 2, 'BP-L2', 3, 1, 3, 3, 1), (40113, 4011, 3, 'RM-L', 20, 10, 1, 3, 0);");

            // The set check passes: the material RM-L has issued 5 sets of 10.
            JArray heads = Data(Api.Post("api/ManufactureLFReceiveDoc/Create", new[] { Receipt("MO15-401", true,
                Line(new { Sequence = "1", InvCode = "BP-L", Quantity = 2, MODetailID = "40111" }),
                Line(new { Sequence = "2", InvCode = "BP-L2", Quantity = 1, MODetailID = "40112" })) }));

            JObject head = (JObject)Assert.Single(heads);
            Assert.Equal(head["MRCVCode"] + "|MO15-401|赵六", Rows("SELECT cCode, cMPoCode, cHandler FROM rdrecord10 WHERE cMPoCode = 'MO15-401'"));
            Assert.Equal("1|40111|BP-L|2;2|40112|BP-L2|1", string.Join(";", Lines(head).Select(d => d["Sequence"] + "|" + d["MODetailID"] + "|" + d["InvCode"] + "|" + d["Quantity"])));
            // Stored rows keep the allocation in iMPoIds and the parent order detail 4011 in
            // iorderdetailid.
            Assert.Equal("1|40111|4011|2;2|40112|4011|1",
                Rows("SELECT b.irowno, b.iMPoIds, b.iorderdetailid, b.iQuantity FROM rdrecords10 b JOIN rdrecord10 a ON a.ID = b.ID WHERE a.cMPoCode = 'MO15-401' ORDER BY b.irowno"));
            Assert.Equal(string.Join(";", Lines(head).Select(d => d["DetailID"] + "|" + d["Sequence"])),
                Rows("SELECT b.AutoID, b.irowno FROM rdrecords10 b JOIN rdrecord10 a ON a.ID = b.ID WHERE a.cMPoCode = 'MO15-401' ORDER BY b.irowno"));
            // Receiving a by-product adds to its allocation's IssQty (0 + 2 = 2, 1 + 1 = 2); the
            // material RM-L stays at 10.
            Assert.Equal("2;2;10", Rows("SELECT IssQty FROM mom_moallocate WHERE MoDId = 4011 ORDER BY AllocateId"));
            Assert.Equal("BP-L|W15|2;BP-L2|W15|1", Rows("SELECT cInvCode, cWhCode, iQuantity FROM CurrentStock WHERE cInvCode IN ('BP-L', 'BP-L2') ORDER BY cInvCode"));
        }

        /// <summary>
        /// The last share time is 08:00 on the first day. Receipt 9502, verified at 09:00 that same
        /// day, counts, so the cutoff compares time of day and not just the date.
        /// </summary>
        [Fact]
        public void CreateLFFTSharesTheByProductOverTheOrdersReceivedSinceTheLastShare()
        {
            // Orders 501 and 502 received 30 and 10 since the last share; 503 only before it.
            StandIn.Execute(Catalog, @"
                INSERT INTO ICSFT (InvCode, MDeptCode, DateTime) VALUES ('05BP-F', 'D15', '2024-02-01 08:00:00');
                INSERT INTO mom_order (MoId, MoCode) VALUES (501, 'MO15-501'), (502, 'MO15-502'), (503, 'MO15-503');
                INSERT INTO mom_orderdetail (MoDId, MoId, SortSeq, InvCode, Qty, QualifiedInQty, MDeptCode) VALUES (5011, 501, 1, 'FG-F', 40, 30, 'D15'), (5021, 502, 1, 'FG-F', 40, 10, 'D15'), (5031, 503, 1, 'FG-F', 40, 20, 'D15');
                INSERT INTO mom_moallocate (AllocateId, MoDId, SortSeq, InvCode, Qty, IssQty, ProductType) VALUES (50111, 5011, 2, '05BP-F', 10, 0, 2), (50211, 5021, 2, '05BP-F', 10, 0, 2), (50311, 5031, 2, '05BP-F', 10, 0, 2);
                INSERT INTO rdrecord10 (ID, cCode, cHandler, dnverifytime) VALUES (9501, 'R15-501', N'赵六', '2024-03-01'), (9502, 'R15-502', N'赵六', '2024-02-01 09:00:00'), (9503, 'R15-503', N'赵六', '2024-01-31');
                INSERT INTO rdrecords10 (AutoID, ID, cInvCode, iQuantity, cmocode) VALUES (95011, 9501, 'FG-F', 30, 'MO15-501'), (95021, 9502, 'FG-F', 10, 'MO15-502'), (95031, 9503, 'FG-F', 20, 'MO15-503');");

            // A share head carries no order code; the route finds the orders from the item and the
            // receipts.
            Func<int, JObject> share = quantity => Line(new { User = "P15", UserName = "赵六", MTime = DateTime.Now, WorkPoint = Catalog, WHCode = "W15", UpdateStock = true, InvCode = "05BP-F", Quantity = quantity });
            // Two share heads of 6 and 2 for the same by-product, 8 in all. The expected 6 and 2
            // per order also equal 8 split 30:10 by the quantities received.
            JArray heads = Data(Api.Post("api/ManufactureLFFTReceiveDoc/Create", new[] { share(6), share(2) }));

            // Heads are sorted by order code because the answer has no set order. Each head has
            // exactly one line, against that order's by-product allocation.
            Assert.Equal("MO15-501|05BP-F|6|50111;MO15-502|05BP-F|2|50211", string.Join(";", heads.OrderBy(h => (string)h["MOCode"])
                .Select(h => h["MOCode"] + "|" + string.Join(",", h["details"].Select(d => d["InvCode"] + "|" + d["Quantity"] + "|" + d["MODetailID"])))));
            // The share receipts are found by their cMemo value; the department is D15 and the
            // maker is the UserName sent.
            Assert.Equal(string.Join(";", heads.OrderBy(h => (string)h["MOCode"]).Select(h => h["MRCVCode"] + "|" + h["MOCode"] + "|D15|赵六|" + h["details"].Single()["DetailID"])),
                Rows("SELECT a.cCode, a.cMPoCode, a.cDepCode, a.cMaker, b.AutoID FROM rdrecord10 a JOIN rdrecords10 b ON b.ID = a.ID WHERE a.cMemo = N'分摊' ORDER BY a.cMPoCode"));
            // Order 503 received only before the last share, so its allocation stays at 0.
            Assert.Equal("6;2;0", Rows("SELECT IssQty FROM mom_moallocate WHERE AllocateId IN (50111, 50211, 50311) ORDER BY AllocateId"));
            Assert.Equal("05BP-F|W15|8", Rows("SELECT cInvCode, cWhCode, iQuantity FROM CurrentStock WHERE cInvCode = '05BP-F'"));
            // After sharing, the last-share time moves to the present, within the last five
            // minutes; this bounds which receipts the next share counts.
            Assert.True(Convert.ToDateTime(Query("SELECT DateTime FROM ICSFT WHERE InvCode = '05BP-F'").Rows[0][0]) > DateTime.Now.AddMinutes(-5));
        }

        [Fact]
        public void CreateLFFTSharesEachWorkPointsByProductInItsOwnWorkPoint()
        {
            // Each account has order 701, which received 10 since the last share of 05BP-G.
            const string other = "UFDATA_115_2024";
            // The static constructor seeded only Catalog, so the second catalog gets its own
            // cards, receive type and person here.
            StandIn.Execute(other, @"
                INSERT INTO Vouchers (CardNumber, CardName, DEF_ID) VALUES ('0411', N'产成品入库单', 63);
                INSERT INTO Rd_Style (cRdCode, cRdName) VALUES ('102', N'生产入库');
                INSERT INTO Person (cPersonCode, cPersonName, cDepCode) VALUES ('P15', N'赵六', 'D15');");
            // Identical ids in both catalogs, so the only thing that can tell the shares apart is
            // the WorkPoint each head names.
            foreach (string catalog in new[] { Catalog, other })
                StandIn.Execute(catalog, @"
                    INSERT INTO ICSFT (InvCode, MDeptCode, DateTime) VALUES ('05BP-G', 'D15', '2024-02-01');
                    INSERT INTO mom_order (MoId, MoCode) VALUES (701, 'MO15-701');
                    INSERT INTO mom_orderdetail (MoDId, MoId, SortSeq, InvCode, Qty, QualifiedInQty, MDeptCode) VALUES (7011, 701, 1, 'FG-G', 40, 10, 'D15');
                    INSERT INTO mom_moallocate (AllocateId, MoDId, SortSeq, InvCode, Qty, IssQty, ProductType) VALUES (70111, 7011, 2, '05BP-G', 10, 0, 2);
                    INSERT INTO rdrecord10 (ID, cCode, cHandler, dnverifytime) VALUES (9701, 'R15-701', N'赵六', '2024-03-01');
                    INSERT INTO rdrecords10 (AutoID, ID, cInvCode, iQuantity, cmocode) VALUES (97011, 9701, 'FG-G', 10, 'MO15-701');");

            Func<string, int, JObject> share = (catalog, quantity) => Line(new { User = "P15", UserName = "赵六", MTime = DateTime.Now, WorkPoint = catalog, WHCode = "W15", UpdateStock = true, InvCode = "05BP-G", Quantity = quantity });
            // 3 goes to Catalog and 5 to the other catalog; each should land only in its own
            // catalog.
            Data(Api.Post("api/ManufactureLFFTReceiveDoc/Create", new[] { share(Catalog, 3), share(other, 5) }));

            Assert.Equal("3", Rows("SELECT IssQty FROM mom_moallocate WHERE AllocateId = 70111"));
            // Compared with the raw cell, not through Rows, so this relies on IssQty reading back
            // as a decimal.
            Assert.Equal(5m, Api.Query(other, "SELECT IssQty FROM mom_moallocate WHERE AllocateId = 70111").Rows[0][0]);
        }

        [Fact]
        public void ApproveSetsTheApproverAndReceivesTheStock()
        {
            StandIn.Execute(Catalog, @"
                INSERT INTO rdrecord10 (ID, cCode, cWhCode, cMaker, dnmaketime) VALUES (9601, 'R15-601', 'W15', N'赵六', '2024-05-01');
                INSERT INTO rdrecords10 (AutoID, ID, cInvCode, iQuantity, cBatch) VALUES (96011, 9601, 'FG-A', 4, ''), (96012, 9601, 'FG-A2', 3, '');");

            // Approves existing receipt 9601; the request carries no line data, so the route reads
            // the lines from the database.
            JObject result = Api.Post("api/ManufactureReceiveDoc/Approve", new[] { new { ID = "9601", User = "P15", WorkPoint = Catalog, UpdateStock = true, UpdateTodoQuantity = true } });

            Assert.True((bool)result["Success"], (string)result["Message"]);
            DataRow head = Query("SELECT cHandler, dVeriDate, dnverifytime FROM rdrecord10 WHERE ID = 9601").Rows[0];
            Assert.Equal("赵六", head["cHandler"]);
            Assert.Equal(DateTime.Today, Convert.ToDateTime(head["dVeriDate"]));
            Assert.False(head.IsNull("dnverifytime"));
            // Approval puts 4 and 3 into W15, and fInQuantity moves by the same amounts in the
            // opposite direction.
            Assert.Equal("FG-A|W15|4|-4;FG-A2|W15|3|-3", Rows("SELECT cInvCode, cWhCode, iQuantity, fInQuantity FROM CurrentStock WHERE cInvCode IN ('FG-A', 'FG-A2') ORDER BY cInvCode"));
            // Approval writes one row per receipt line, keyed by the head ID (IDUN) and the line
            // AutoID (IDSUN).
            Assert.Equal("96011;96012", Rows("SELECT IDSUN FROM IA_ST_UnAccountVouch10 WHERE IDUN = 9601 ORDER BY IDSUN"));
        }

        [Fact]
        public void DeleteRemovesTheReceiptsAndTheirLines()
        {
            StandIn.Execute(Catalog, @"INSERT INTO rdrecord10 (ID, cCode) VALUES (9701, 'R15-701'), (9702, 'R15-702'), (9703, 'R15-703');
                INSERT INTO rdrecords10 (AutoID, ID, cInvCode, iQuantity) VALUES (97011, 9701, 'FG-H', 1), (97012, 9701, 'FG-H2', 2), (97021, 9702, 'FG-H', 3), (97031, 9703, 'FG-H', 4);");

            // Deletes by head ID; receipt 9703 is seeded only to show it is left untouched.
            JObject result = Api.Post("api/ManufactureReceiveDoc/Delete", new[] { "9701", "9702" }.Select(id => new { ID = id, User = "P15", MTime = DateTime.Now, WorkPoint = Catalog }));

            Assert.True((bool)result["Success"], (string)result["Message"]);
            Assert.Equal("9703", Rows("SELECT ID FROM rdrecord10 WHERE ID IN (9701, 9702, 9703)"));
            Assert.Equal("97031", Rows("SELECT AutoID FROM rdrecords10 WHERE ID IN (9701, 9702, 9703)"));
        }

        [Fact]
        public void GetReturnsTheLinesOfTheReceiptsAskedFor()
        {
            StandIn.Execute(Catalog, @"
                INSERT INTO rdrecord10 (ID, cCode, cDepCode, cWhCode, cMaker, dnmaketime) VALUES (9801, 'R15-801', 'D15', 'W15', N'赵六', '2024-06-01'), (9802, 'R15-802', 'D15', 'W15', N'赵六', '2024-06-02'), (9803, 'R15-803', 'D15', 'W15', N'赵六', '2024-06-03');
                INSERT INTO rdrecords10 (AutoID, ID, cInvCode, iQuantity) VALUES (98011, 9801, 'FG-G', 1), (98012, 9801, 'FG-G2', 2), (98021, 9802, 'FG-G', 3), (98031, 9803, 'FG-G', 4);");

            // Asks by receipt code; the MTime sent is earlier than all three make times.
            JArray rows = Data(Api.Post("api/ManufactureReceiveDoc/Get", new[] { "R15-801", "R15-802" }.Select(code =>
                new { MRCVCode = code, User = "P15", MTime = new DateTime(2024, 5, 1), WorkPoint = Catalog })));

            // The lines come back in this order without sorting, with department and warehouse
            // names joined in from the rows seeded by the static constructor.
            Assert.Equal("R15-801|98011|FG-G|1|装配车间|成品库;R15-801|98012|FG-G2|2|装配车间|成品库;R15-802|98021|FG-G|3|装配车间|成品库",
                string.Join(";", rows.Select(r => r["cCode"] + "|" + r["AutoID"] + "|" + r["cInvCode"] + "|" + (decimal)r["iQuantity"] + "|" + r["cDepName"] + "|" + r["cWhName"])));
        }

        [Fact]
        public void CreateOnAClosedOrderLineAnswersAFailedReceiptAndWritesNothing()
        {
            StandIn.Execute(Catalog, @"
                INSERT INTO mom_order (MoId, MoCode) VALUES (901, 'MO15-901');
                INSERT INTO mom_orderdetail (MoDId, MoId, SortSeq, InvCode, Qty, QualifiedInQty, CloseUser) VALUES (9011, 901, 1, 'FG-E', 10, 0, N'赵六');");

            JArray heads = Data(Api.Post("api/ManufactureReceiveDoc/Create", new[] { Receipt("MO15-901", false,
                Line(new { Sequence = "1", InvCode = "FG-E", Quantity = 1, MODetailID = "9011", LogIds = "L9" })) }));

            JObject head = (JObject)Assert.Single(heads);
            // The call itself succeeds (Data checked Success); the failure is reported on the
            // receipt head.
            Assert.False((bool)head["IsSuccess"]);
            Assert.Equal("工单号：MO15-901，行号：1，已关闭，无法入库！", (string)head["Message"]);
            // LogIds is echoed back on the failed line, so the client can match the answer to its
            // own log entry.
            Assert.Equal("L9", (string)head["details"][0]["LogIds"]);
            // Nothing is written for a failed receipt: no head row exists for the order.
            Assert.Equal(0, Query("SELECT ID FROM rdrecord10 WHERE cMPoCode = 'MO15-901'").Rows.Count);
        }
    }
}
