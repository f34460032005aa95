using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrilaTro.Tests
{
    /// <summary>
    /// Outsourcing receipts (OutsourcingReceiveDoc) and their red notes
    /// (OutsourcingReceiveDocNegative) end to end: each route posted as a client posts it, its
    /// answer read and the rows it wrote found in the ERP database. Each test has its own
    /// outsourcing order n (order OO{n}, lines n1 and n2, materials n01 and n02, items P{n}A,
    /// P{n}B, M{n}A, M{n}B) and arrival ODN{n}, so the quantities and stock it checks are its own.
    /// </summary>
    [Collection("StandIn")]
    public class OutsourcingReceiptTests
    {
        /// <summary>
        /// The catalog that every StandIn.Execute and Api.Query call targets, and also the
        /// WorkPoint sent in each posted body, so the API writes to the same database the tests
        /// read.
        /// </summary>
        private const string Catalog = "UFDATA_012_2024";

        /// <summary>
        /// A static constructor runs once, before the class is first used, so these reference rows
        /// are inserted one time for all tests. Every test depends on them: the vendor V12 with
        /// agreement AG12, the person P12 in department D12, and the warehouses W12 and M12.
        /// </summary>
        static OutsourcingReceiptTests()
        {
            // The cards and receive/dispatch categories of the receipts and their
            // back-flush issues, the person, a vendor with 5 + 30 days' credit, and the
            // set check (齐套) over the materials.
            StandIn.Execute(Catalog, @"
                INSERT INTO Vouchers (CardNumber, CardName, DEF_ID) VALUES ('24', N'采购入库单', 27), ('11', N'材料出库单', 65);
                INSERT INTO Rd_Style (cRdCode, cRdName) VALUES ('12', N'委外入库'), ('22', N'委外发料');
                INSERT INTO Person (cPersonCode, cPersonName, cDepCode) VALUES ('P12', N'钱七', 'D12');
                INSERT INTO Department (cDepCode, cDepName) VALUES ('D12', N'委外部');
                INSERT INTO Warehouse (cWhCode, cWhName) VALUES ('W12', N'成品库'), ('M12', N'材料库');
                INSERT INTO Vendor (cVenCode, cVenName, cVenPUOMProtocol) VALUES ('V12', N'加工厂', 'AG12');
                INSERT INTO AA_Agreement (cCode, iLZYJ, iLZFS, iPLNum, dblZQNum) VALUES ('AG12', 10, 0, 5, 30);
                INSERT INTO AccInformation (cSysID, cName, cValue) VALUES ('ST', 'iMOProInCtrlBySet', '1');");
        }

        /// <summary>
        /// Outsourcing order n: line n1 of 10 P{n}A and line n2 of 20 P{n}B (unit price 2, 2.26 with
        /// 13% tax), each with received already and one material (M{n}A, M{n}B, 20 each, in M12).
        /// </summary>
        private static void Order(int n, int received)
        {
            // The format puts n in front of fixed digits to build IDs. For n = 1 the order lines
            // are 11 and 12 and the materials are 101 and 102. Each line therefore has 20 of
            // material for 10 or 20 pieces. The received argument fills freceivedqty on both
            // lines, which the red-note tests set to 10 so that returns have something to take
            // off.
            StandIn.Execute(Catalog, string.Format(@"
                INSERT INTO Inventory (cInvCode, bInvBatch) VALUES ('P{0}A', 0), ('P{0}B', 0), ('M{0}A', 0), ('M{0}B', 0);
                INSERT INTO OM_MOMain (MOID, cCode, dDate, cVenCode, cDepCode, cPersonCode, nflat, iTaxRate, cexch_name)
                    VALUES ({0}, 'OO{0}', '2024-05-02', 'V12', 'D12', 'P12', 1, 13, N'人民币');
                INSERT INTO OM_MODetails (MODetailsID, MOID, iVouchRowNo, cInvCode, iQuantity, freceivedqty, iUnitPrice, iTaxPrice, iNatUnitPrice, iPerTaxRate)
                    VALUES ({0}1, {0}, 1, 'P{0}A', 10, {1}, 2, 2.26, 2, 13), ({0}2, {0}, 2, 'P{0}B', 20, {1}, 2, 2.26, 2, 13);
                INSERT INTO OM_MOMaterials (MOMaterialsID, MoDetailsID, MoId, cInvCode, iQuantity, iWIPtype, cWhCode)
                    VALUES ({0}01, {0}1, {0}, 'M{0}A', 20, 3, 'M12'), ({0}02, {0}2, {0}, 'M{0}B', 20, 3, 'M12');", n, received));
        }

        /// <summary>Arrival ODN{n} of order n: line n1 of P{n}A and n2 of P{n}B, by the sign given (a return is negative).</summary>
        private static void Arrival(int n, int sign)
        {
            // With sign 1, line n1 has a quantity of 4 and 8 pieces (iNum), and line n2 has 6 with
            // no pieces. With sign -1 these become -4, -8 and -6. Both iPOsID and iMainMoDetailsID
            // point at the order line with the same ID, so Arrival needs Order(n) first.
            StandIn.Execute(Catalog, string.Format(@"
                INSERT INTO PU_ArrivalVouch (ID, cCode, dDate, cVenCode, cDepCode, cPersonCode, cpocode, iExchRate, cexch_name)
                    VALUES ({0}, 'ODN{0}', '2024-06-01', 'V12', 'D12', 'P12', 'OO{0}', 1, N'人民币');
                INSERT INTO PU_ArrivalVouchs (Autoid, ID, ivouchrowno, cInvCode, iQuantity, iNum, iCost, iTaxRate, iPOsID, iMainMoDetailsID)
                    VALUES ({0}1, {0}, 1, 'P{0}A', {1} * 4, {1} * 8, 2, 13, {0}1, {0}1), ({0}2, {0}, 2, 'P{0}B', {1} * 6, NULL, 2, 13, {0}2, {0}2);", n, sign));
        }

        /// <summary>
        /// Two documents 90n1 and 90n2 (codes R{n}1, R{n}2) of outsourcing (委外加工) made by 钱七 in
        /// June in the table given (rdrecord01 or rdrecord11), each with a line of 3 and 2 of the
        /// sign given.
        /// </summary>
        private static void Documents(int n, string table, int sign)
        {
            // The fourth format argument inserts "s" at index 8 of the table name, so "rdrecord01"
            // becomes the line table "rdrecords01". Header IDs are 90n1 and 90n2, and line AutoIDs
            // append another 1. For n = 8 the IDs are 9081 and 90811.
            StandIn.Execute(Catalog, string.Format(@"
                INSERT INTO {2} (ID, cCode, cBusType, cWhCode, cDepCode, cMaker, dnmaketime)
                    VALUES (90{0}1, 'R{0}1', N'委外加工', 'W12', 'D12', N'钱七', '2024-06-01'), (90{0}2, 'R{0}2', N'委外加工', 'W12', 'D12', N'钱七', '2024-06-01');
                INSERT INTO {3} (AutoID, ID, irowno, cInvCode, iQuantity)
                    VALUES (90{0}11, 90{0}1, 1, 'P{0}A', {1} * 3), (90{0}21, 90{0}2, 1, 'P{0}B', {1} * 2);", n, sign, table, table.Insert(8, "s")));
        }

        /// <summary>The two documents of Documents(n) as posted: by their codes' numbers n1, n2.</summary>
        private static object[] Two(int n, Func<int, object> document)
        {
            // For n = 8 the lambda gets 81 and 82. The callers prefix "90" to these to reach the
            // IDs 9081 and 9082 that Documents wrote, or prefix "R" to reach the codes R81 and
            // R82.
            return new[] { document(n * 10 + 1), document(n * 10 + 2) };
        }

        /// <summary>A line as the clients send it: empty text where there is no value.</summary>
        private static JObject Line(object fields)
        {
            // Fields from the anonymous object become JSON properties. The fixed properties
            // written below then overwrite any of the same name, so a caller cannot set
            // ProjectCode, BatchCode, Reason or cFree1 to cFree10 through fields.
            JObject line = JObject.FromObject(fields);
            line["ProjectCode"] = "";
            line["BatchCode"] = "";
            line["Reason"] = "";
            for (int i = 1; i <= 10; i++)
            {
                // Writes cFree1 through cFree10, all ten free-item fields, as empty text.
                line["cFree" + i] = "";
            }
            return line;
        }

        /// <summary>
        /// An empty odnCode makes an order-based receipt, while "ODN{n}" names the arrival the
        /// lines come from. MTime is the current time. Callers that need extra head fields, such as
        /// CompleteVerification, first turn this object into a JObject.
        /// </summary>
        private static object Receipt(int n, string odnCode, params JObject[] lines)
        {
            return new
            {
                User = "P12", MTime = DateTime.Now, WorkPoint = Catalog, WHCode = "W12", VenCode = "V12", UpdateStock = true,
                UpdateTodoQuantity = true, Enable = true, OOCode = "OO" + n, ODNCode = odnCode, details = lines
            };
        }

        /// <summary>The receipt's two lines of order n: 4 of P{n}A and 6 of P{n}B.</summary>
        private static JObject[] TwoLines(int n)
        {
            // OODetailID and ODNDetailID are both built as the text n + "1" or n + "2". For n = 2
            // that is "21" and "22", which is the ID of both the order line and the arrival line,
            // because Order and Arrival give them matching numbers.
            return new[]
            {
                Line(new { Sequence = "1", InvCode = "P" + n + "A", Quantity = 4, OODetailID = n + "1", ODNDetailID = n + "1", LogIds = "L1" }),
                Line(new { Sequence = "2", InvCode = "P" + n + "B", Quantity = 6, OODetailID = n + "2", ODNDetailID = n + "2", LogIds = "L2" })
            };
        }

        /// <summary>
        /// Decimals are formatted with "0.##", so a stored 9.0400 compares as "9.04" and 8.00 as
        /// "8". DBNull turns into empty text, which is why a NULL column shows up as nothing
        /// between two '|' separators.
        /// </summary>
        private static string Rows(string sql)
        {
            return string.Join(";", Api.Query(Catalog, sql).Rows.Cast<DataRow>()
                .Select(r => string.Join("|", r.ItemArray.Select(v => v is decimal ? ((decimal)v).ToString("0.##") : v.ToString()))));
        }

        private static JArray Data(JObject result)
        {
            // A failed call stops the test here and shows the API's Message. On success, Data
            // holds a JSON array that is itself encoded as a string, which is why it is parsed
            // again.
            Assert.True((bool)result["Success"], (string)result["Message"]);
            return JArray.Parse((string)result["Data"]);
        }

        /// <summary>The lines of an answered receipt, by their row number (the answer keeps no order).</summary>
        private static string Lines(JToken head, params string[] fields)
        {
            // Lines are sorted by Sequence read as an int so they can be compared with database
            // rows in irowno order. A field that is missing from a line is written as empty text.
            return string.Join(";", head["details"].OrderBy(d => (int)d["Sequence"]).Select(d => string.Join("|", fields.Select(f => d[f]))));
        }

        /// <summary>Each receipt line's back-flush issue rows nested under it, by their items.</summary>
        private static string NestedIssueRows(JToken head)
        {
            return string.Join(";", head["details"].OrderBy(d => (int)d["Sequence"])
                .Select(d => d["Sequence"] + "|" + string.Join(",", d["detailss"].Select(s => s["InvCode"]))));
        }

        /// <summary>
        /// The lines of the receipt of the code (row, item, quantity and the given columns), after
        /// checking that their AutoIDs are the DetailIDs of the answer.
        /// </summary>
        private static string ReceiptLines(JToken head, string code, string columns)
        {
            // The receipt code is joined straight into the SQL text, and rows are ordered by
            // irowno so they match the Sequence order used by Lines.
            string from = " FROM rdrecords01 b JOIN RdRecord01 a ON a.ID = b.ID WHERE a.cCode = '" + code + "' ORDER BY b.irowno";
            // Checks that each line's DetailID in the answer equals the AutoID of the database row
            // at the same position. This ties the answer to the rows it claims to have written
            // before their columns are compared.
            Assert.Equal(Lines(head, "DetailID"), Rows("SELECT b.AutoID" + from));
            return Rows("SELECT b.irowno, b.cInvCode, b.iQuantity, " + columns + from);
        }

        private static string Stock(int n)
        {
            // Rows come back ordered by item code, so materials M{n}A and M{n}B come before
            // products P{n}A and P{n}B. An item with no stock row simply does not appear.
            return Rows(string.Format("SELECT cInvCode, cWhCode, iQuantity, fInQuantity FROM CurrentStock WHERE cInvCode IN ('P{0}A', 'P{0}B', 'M{0}A', 'M{0}B') ORDER BY cInvCode", n));
        }

        [Fact]
        public void CreateFromTheOrderWritesTheReceiptItsBackflushIssueTheOrderQuantitiesAndStock()
        {
            // Line 1 issues 8 of its 20 pieces of material here (4 sets), line 2 has all of its 20.
            Order(1, 0);
            StandIn.Execute(Catalog, "UPDATE OM_MOMaterials SET iSendQTY = 20 WHERE MOMaterialsID = 102");
            JObject[] lines = TwoLines(1);
            lines[0]["detailss"] = new JArray(Line(new { Sequence = "1", InvCode = "M1A", Quantity = 8, PickID = "101", WHCode = "M12" }));
            JObject receipt = JObject.FromObject(Receipt(1, "", lines));
            receipt["CompleteVerification"] = true;

            // Assert.Single checks that one receipt was posted and one head came back.
            JObject head = (JObject)Assert.Single(Data(Api.Post("api/OutsourcingReceiveDoc/Create", new[] { receipt })));

            Assert.Equal(head["ORCVTCode"] + "|委外加工|委外订单|OO1|V12|W12|D12|钱七",
                Rows("SELECT cCode, cBusType, cSource, cOrderCode, cVenCode, cWhCode, cDepCode, cMaker FROM RdRecord01 WHERE cOrderCode = 'OO1'"));
            Assert.Equal("OO1|加工厂", head["OOCode"] + "|" + head["cVenName"]);
            Assert.Equal("1|P1A|4|11;2|P1B|6|12", Lines(head, "Sequence", "InvCode", "Quantity", "OODetailID"));
            // The process fee is the quantity times the order's unit price of 2: 4 × 2 = 8 and 6 ×
            // 2 = 12. The last column is the order line's unit price.
            Assert.Equal("1|P1A|4|11|8|2;2|P1B|6|12|12|2", ReceiptLines(head, (string)head["ORCVTCode"], "b.iOMoDID, b.iProcessFee, b.iProcessCost"));
            // Both order lines started with nothing received, so they now hold exactly the posted
            // 4 and 6.
            Assert.Equal("4;6", Rows("SELECT freceivedqty FROM OM_MODetails WHERE MOID = 1 ORDER BY MODetailsID"));

            // The back-flush issue is linked to the receipt by cBusCode and to its material row by
            // iOMoMID 101.
            Assert.Equal("委外倒冲|M12|" + head["ORCVTCode"] + "|M1A|8|101",
                Rows("SELECT a.cBusType, a.cWhCode, a.cBusCode, b.cInvCode, b.iQuantity, b.iOMoMID FROM rdrecord11 a JOIN rdrecords11 b ON b.ID = a.ID WHERE a.cMPoCode = 'OO1'"));
            Assert.Equal("1|M1A;2|", NestedIssueRows(head));
            // M1A's sent quantity and its sent-request quantity both become the 8 issued here. M1B
            // keeps its earlier 20 and has no request quantity.
            Assert.Equal("8|8;20|", Rows("SELECT iSendQTY, fsendapplyqty FROM OM_MOMaterials WHERE MoId = 1 ORDER BY MOMaterialsID"));
            // Materials go 8 below zero in M12 because no stock was seeded. The products enter W12
            // with 4 and 6, and no to-do-in quantity is left.
            Assert.Equal("M1A|M12|-8|0;P1A|W12|4|0;P1B|W12|6|0", Stock(1));
        }

        [Fact]
        public void CreateFromTheArrivalPricesTheLinesAndWritesBackTheArrivalTheOrderAndStock()
        {
            Order(2, 0);
            Arrival(2, 1);

            // The POArrive route receives a plain anonymous object, not a JObject, because no
            // extra head field is needed.
            JObject head = (JObject)Assert.Single(Data(Api.Post("api/OutsourcingReceiveDocPOArrive/Create", new[] { Receipt(2, "ODN2", TwoLines(2)) })));

            Assert.True((bool)head["IsSuccess"]);
            // LogIds L1 and L2 come back on their lines, so a client can match each answered line
            // to the one it sent.
            Assert.Equal("1|P2A|4|21|L1;2|P2B|6|22|L2", Lines(head, "Sequence", "InvCode", "Quantity", "ODNDetailID", "LogIds"));
            // The credit terms of the vendor's agreement: the arrival date plus 5 days, 30 days on.
            Assert.Equal(head["ORCVTCode"] + "|委外到货单|OO2|ODN2|2|30|2024-06-06|2024-07-06",
                Rows("SELECT cCode, cSource, cOrderCode, cARVCode, ipurarriveid, iCreditPeriod, CONVERT(nvarchar(10), dCreditStart, 23), CONVERT(nvarchar(10), dGatheringDate, 23) FROM RdRecord01 WHERE cARVCode = 'ODN2'"));
            // Prices from the order line (2.26 with 13% tax) by LANTAVIAProcedureUpdatePriceOMToRdRecord01.
            Assert.Equal("1|P2A|4|21|21|2|2.26|8|1.04|9.04|8|9.04;2|P2B|6|22|22|2|2.26|12|1.56|13.56|12|13.56", ReceiptLines(head, (string)head["ORCVTCode"],
                "b.iArrsId, b.iOMoDID, b.iOriCost, b.iOriTaxCost, b.iOriMoney, b.iOriTaxPrice, b.ioriSum, b.iPrice, b.iSum"));
            // The receipt adds to the order's received quantity and to the arrival's valid-in
            // quantity by the same 4 and 6.
            Assert.Equal("4|4;6|6", Rows("SELECT a.freceivedqty, b.fValidInQuan FROM OM_MODetails a JOIN PU_ArrivalVouchs b ON b.iPOsID = a.MODetailsID WHERE a.MOID = 2 ORDER BY a.MODetailsID"));
            // Stock rises by 4 and 6, and the to-do-in column drops by the same amounts, down to
            // -4 and -6 from nothing.
            Assert.Equal("P2A|W12|4|-4;P2B|W12|6|-6", Stock(2));
        }

        [Fact]
        public void CreateFromTheArrivalCountsTheArrivalReceiptsInTheSetCheck()
        {
            // Line 1 has 10 of its 20 pieces of material (5 sets) and 2 received from arrivals already.
            Order(15, 0);
            Arrival(15, 1);
            StandIn.Execute(Catalog, "UPDATE OM_MOMaterials SET iSendQTY = 10 WHERE MOMaterialsID = 1501; UPDATE OM_MOMaterials SET iSendQTY = 20 WHERE MOMaterialsID = 1502; UPDATE OM_MODetails SET iReceivedQTY = 2 WHERE MODetailsID = 151");
            JObject receipt = JObject.FromObject(Receipt(15, "ODN15", TwoLines(15)));
            receipt["CompleteVerification"] = true;

            JObject result = Api.Post("api/OutsourcingReceiveDoc/Create", new[] { receipt });

            Assert.Equal("False|该物料：P15A入库数量大于关键物料领料套数！", result["Success"] + "|" + result["Message"]);
            // A refused set check leaves no receipt header and leaves the received quantity at 2.
            Assert.Equal("0|2", Rows("SELECT (SELECT COUNT(*) FROM RdRecord01 WHERE cOrderCode = 'OO15'), (SELECT iReceivedQTY FROM OM_MODetails WHERE MODetailsID = 151)"));
        }

        [Fact]
        public void CreatePOTWritesARedReceiptAndTakesTheQuantityOffTheOrderAndStock()
        {
            // The order starts with 10 received on each line, so a red receipt of 4 and 6 can come
            // off it. Each line also carries a back-flush material to return.
            Order(3, 10);
            JObject[] lines = TwoLines(3);
            lines[0]["detailss"] = new JArray(Line(new { Sequence = "1", InvCode = "M3A", Quantity = 4, PickID = "301", WHCode = "M12" }));
            lines[1]["detailss"] = new JArray(Line(new { Sequence = "1", InvCode = "M3B", Quantity = 6, PickID = "302", WHCode = "M12" }));

            JObject head = (JObject)Assert.Single(Data(Api.Post("api/CreateOutsourcingReceiveDocPOT/Create", new[] { Receipt(3, "", lines) })));

            Assert.Equal(head["ORCVTCode"] + "|委外订单|OO3||1900-01-01",
                Rows("SELECT cCode, cSource, cOrderCode, cARVCode, CONVERT(nvarchar(10), dCreditStart, 23) FROM RdRecord01 WHERE cOrderCode = 'OO3'"));
            // Quantities are posted as positive 4 and 6 but come back as -4 and -6, so this route
            // writes red lines.
            Assert.Equal("1|P3A|-4|31;2|P3B|-6|32", Lines(head, "Sequence", "InvCode", "Quantity", "OODetailID"));
            // The unit cost is 0 on both red lines.
            Assert.Equal("1|P3A|-4|31|0;2|P3B|-6|32|0", ReceiptLines(head, (string)head["ORCVTCode"], "b.iOMoDID, b.iUnitCost"));
            // 10 - 4 = 6 and 10 - 6 = 4.
            Assert.Equal("6;4", Rows("SELECT freceivedqty FROM OM_MODetails WHERE MOID = 3 ORDER BY MODetailsID"));
            Assert.Equal("1|M3A;2|M3B", NestedIssueRows(head));
            // The issue header of the back-flush lines is in their warehouse, not the receipt's.
            Assert.Equal("M12", Rows("SELECT cWhCode FROM rdrecord11 WHERE cBusCode = '" + head["ORCVTCode"] + "'"));
            // The red issue rows and the materials' sent quantities move as the stock comes back.
            Assert.Equal("M3A|-4|-4;M3B|-6|-6", Rows("SELECT b.cInvCode, b.iQuantity, m.iSendQTY FROM rdrecords11 b JOIN OM_MOMaterials m ON m.MOMaterialsID = b.iOMoMID WHERE m.MoId = 3 ORDER BY b.cInvCode"));
            // Materials return 4 and 6 to M12, and products leave W12 by 4 and 6, from no stock to
            // -4 and -6.
            Assert.Equal("M3A|M12|4|0;M3B|M12|6|0;P3A|W12|-4|0;P3B|W12|-6|0", Stock(3));
        }

        [Fact]
        public void CreatePOTnewWritesARedReceiptWithARedIssueOfTheLinesMaterials()
        {
            // The route builds the red issue itself from the order line's materials, because
            // TwoLines sends no detailss.
            Order(4, 10);
            // Every material of order 4 starts fully issued, so the sent quantities can drop from
            // 20.
            StandIn.Execute(Catalog, "UPDATE OM_MOMaterials SET iSendQTY = 20 WHERE MoId = 4");

            JObject head = (JObject)Assert.Single(Data(Api.Post("api/CreateOutsourcingReceiveDocPOTnew/Create", new[] { Receipt(4, "", TwoLines(4)) })));

            Assert.Equal(head["ORCVTCode"] + "|委外订单|OO4|W12", Rows("SELECT cCode, cSource, cOrderCode, cWhCode FROM RdRecord01 WHERE cOrderCode = 'OO4'"));
            Assert.Equal("1|P4A|-4|41;2|P4B|-6|42", ReceiptLines(head, (string)head["ORCVTCode"], "b.iOMoDID"));
            Assert.Equal("1|M4A;2|M4B", NestedIssueRows(head));
            // bredvouch 1 marks the issue as red. Each material's quantity equals its receipt
            // line's returned quantity, one material per line here.
            Assert.Equal("委外倒冲|1|M12|M4A|-4|401;委外倒冲|1|M12|M4B|-6|402", Rows("SELECT a.cBusType, a.bredvouch, a.cWhCode, b.cInvCode, b.iQuantity, b.iOMoMID "
                + "FROM rdrecord11 a JOIN rdrecords11 b ON b.ID = a.ID WHERE a.cBusCode = '" + head["ORCVTCode"] + "' ORDER BY b.iOMoMID"));
            // The return takes the posted quantities (4 and 6) off the order lines and their materials.
            Assert.Equal("6|16;4|14", Rows("SELECT a.freceivedqty, b.iSendQTY FROM OM_MODetails a JOIN OM_MOMaterials b ON b.MoDetailsID = a.MODetailsID WHERE a.MOID = 4 ORDER BY a.MODetailsID"));
            // The same stock movement as the red receipt with posted issue lines: materials come
            // back into M12 and products leave W12.
            Assert.Equal("M4A|M12|4|0;M4B|M12|6|0;P4A|W12|-4|0;P4B|W12|-6|0", Stock(4));
        }

        [Fact]
        public void CreatePOTnewIssuesEachMaterialOfTheLineOnce()
        {
            // Line 161 has a second material M16C; M16A and M16C were issued before by one issue voucher.
            Order(16, 10);
            StandIn.Execute(Catalog, @"
                INSERT INTO Inventory (cInvCode, bInvBatch) VALUES ('M16C', 0);
                INSERT INTO OM_MOMaterials (MOMaterialsID, MoDetailsID, MoId, cInvCode, iQuantity, iWIPtype, cWhCode) VALUES (1603, 161, 16, 'M16C', 20, 3, 'M12');
                UPDATE OM_MOMaterials SET iSendQTY = 20 WHERE MoId = 16;
                INSERT INTO rdrecord11 (ID, cCode, cBusType, cWhCode, dnmaketime) VALUES (9161, 'I161', N'委外发料', 'M12', '2024-05-03');
                INSERT INTO rdrecords11 (AutoID, ID, irowno, cInvCode, iQuantity, iOMoDID, iOMoMID) VALUES (91611, 9161, 1, 'M16A', 20, 161, 1601), (91612, 9161, 2, 'M16C', 20, 161, 1603);");

            JObject head = (JObject)Assert.Single(Data(Api.Post("api/CreateOutsourcingReceiveDocPOTnew/Create", new[] { Receipt(16, "", TwoLines(16)) })));

            Assert.Equal("M16A|-4|1601;M16B|-6|1602;M16C|-4|1603", Rows("SELECT b.cInvCode, b.iQuantity, b.iOMoMID "
                + "FROM rdrecord11 a JOIN rdrecords11 b ON b.ID = a.ID WHERE a.cBusCode = '" + head["ORCVTCode"] + "' ORDER BY b.iOMoMID"));
            // Each material started at 20 sent: 20 - 4 = 16, 20 - 6 = 14 and 20 - 4 = 16.
            Assert.Equal("16;14;16", Rows("SELECT iSendQTY FROM OM_MOMaterials WHERE MoId = 16 ORDER BY MOMaterialsID"));
            Assert.Equal("M16A|M12|4|0;M16B|M12|6|0;M16C|M12|4|0;P16A|W12|-4|0;P16B|W12|-6|0",
                Rows("SELECT cInvCode, cWhCode, iQuantity, fInQuantity FROM CurrentStock WHERE cInvCode IN ('P16A', 'P16B', 'M16A', 'M16B', 'M16C') ORDER BY cInvCode"));
        }

        [Fact]
        public void CreateAmWritesTheReceiptFromTheOrderAndAddsToTheOrderAndStock()
        {
            // The "am" route receives against order 5 alone: there is no arrival and no issue
            // lines.
            Order(5, 0);

            JObject head = (JObject)Assert.Single(Data(Api.Post("api/OutsourcingReceiveDocam/Create", new[] { Receipt(5, "", TwoLines(5)) })));

            // An empty trailing column means no arrival code was written.
            Assert.Equal(head["ORCVTCode"] + "|委外订单|OO5|", Rows("SELECT cCode, cSource, cOrderCode, cARVCode FROM RdRecord01 WHERE cOrderCode = 'OO5'"));
            Assert.Equal("OO5", (string)head["OOCode"]);
            // The process fee is again the quantity times the price of 2: 8 and 12.
            Assert.Equal("1|P5A|4|51|8;2|P5B|6|52|12", ReceiptLines(head, (string)head["ORCVTCode"], "b.iOMoDID, b.iProcessFee"));
            Assert.Equal("4;6", Rows("SELECT freceivedqty FROM OM_MODetails WHERE MOID = 5 ORDER BY MODetailsID"));
            Assert.Equal("P5A|W12|4|0;P5B|W12|6|0", Stock(5));
        }

        [Fact]
        public void CreateLfamWritesByProductLinesFromTheArrivalAndWritesBackTheArrivalTheOrderAndStock()
        {
            // The "lfam" route is arrival-based like POArrive and additionally writes product-type
            // and main-item columns.
            Order(6, 0);
            Arrival(6, 1);

            JObject head = (JObject)Assert.Single(Data(Api.Post("api/OutsourcingReceiveDoclfam/Create", new[] { Receipt(6, "ODN6", TwoLines(6)) })));

            Assert.Equal(head["ORCVTCode"] + "|委外到货单|OO6|ODN6", Rows("SELECT cCode, cSource, cOrderCode, cARVCode FROM RdRecord01 WHERE cARVCode = 'ODN6'"));
            Assert.Equal("1|P6A|4|61;2|P6B|6|62", Lines(head, "Sequence", "InvCode", "Quantity", "ODNDetailID"));
            // iProductType 1, with cMainInvCode and iMainMoDetailsID equal to the line's own item
            // and order line. ioriSum is the tax-inclusive amount: 4 × 2.26 = 9.04 and 6 × 2.26 =
            // 13.56.
            Assert.Equal("1|P6A|4|61|61|1|P6A|61|9.04;2|P6B|6|62|62|1|P6B|62|13.56", ReceiptLines(head, (string)head["ORCVTCode"],
                "b.iArrsId, b.iOMoDID, b.iProductType, b.cMainInvCode, b.iMainMoDetailsID, b.ioriSum"));
            Assert.Equal("4|4;6|6", Rows("SELECT a.freceivedqty, b.fValidInQuan FROM OM_MODetails a JOIN PU_ArrivalVouchs b ON b.iPOsID = a.MODetailsID WHERE a.MOID = 6 ORDER BY a.MODetailsID"));
            Assert.Equal("P6A|W12|4|-4;P6B|W12|6|-6", Stock(6));
        }

        [Fact]
        public void GetAnswersTheReceiptAsked()
        {
            Order(7, 0);
            // A receipt is created first so that Get has a known code to ask for.
            string code = (string)Assert.Single(Data(Api.Post("api/OutsourcingReceiveDoc/Create", new[] { Receipt(7, "", TwoLines(7)) })))["ORCVTCode"];

            // The Get body identifies the receipt by ORCVTCode. Its MTime is a fixed value, not
            // the current time.
            JArray rows = Data(Api.Post("api/OutsourcingReceiveDoc/Get", new[] { new { ORCVTCode = code, User = "P12", MTime = new DateTime(2024, 5, 1), WorkPoint = Catalog } }));

            // Rows are sorted by irowno before comparing. cWhName is joined from the seeded
            // warehouse W12, and MoDetailsID links each row back to its order line.
            Assert.Equal(code + "|成品库|P7A|4|71;" + code + "|成品库|P7B|6|72", string.Join(";", rows.OrderBy(r => (int)r["irowno"]).Select(r => r["cCode"] + "|" + r["cWhName"] + "|" + r["cInvCode"] + "|" + r["iQuantity"] + "|" + r["MoDetailsID"])));
        }

        [Fact]
        public void ApproveSetsTheHandlerAndVerifyDates()
        {
            // Both documents are positive receipts of 3 and 2 in rdrecord01, with IDs 9081 and
            // 9082.
            Documents(8, "rdrecord01", 1);

            // Each approved document is named by its header ID as text: "90" + 81 = "9081".
            JObject result = Api.Post("api/OutsourcingReceiveDoc/Approve", Two(8, id => new { ID = "90" + id, User = "P12", MTime = DateTime.Now, WorkPoint = Catalog }));

            Assert.Equal("True|接口调用成功！", result["Success"] + "|" + result["Message"]);
            // Both the verify date and the check date must be today.
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            Assert.Equal("钱七|" + today + "|" + today + ";钱七|" + today + "|" + today,
                Rows("SELECT cHandler, CONVERT(nvarchar(10), dnverifytime, 23), CONVERT(nvarchar(10), dVeriDate, 23) FROM RdRecord01 WHERE ID IN (9081, 9082) ORDER BY ID"));
        }

        [Fact]
        public void NegativeGetAnswersTheRedReceiptsAsked()
        {
            // Red documents R91 and R92 with -3 and -2.
            Documents(9, "rdrecord01", -1);

            JArray rows = Data(Api.Post("api/OutsourcingReceiveDocNegative/Get", Two(9, id => new { ORCVNEGCode = "R" + id, User = "P12", MTime = new DateTime(2024, 5, 1), WorkPoint = Catalog })));

            // The department name comes from the seeded D12, and quantities keep their negative
            // sign.
            Assert.Equal("R91|委外部|P9A|-3;R92|委外部|P9B|-2", string.Join(";", rows.OrderBy(r => (string)r["cCode"]).Select(r => r["cCode"] + "|" + r["cDepName"] + "|" + r["cInvCode"] + "|" + r["iQuantity"])));
        }

        [Fact]
        public void NegativeCreateWritesARedReceiptFromTheReturnArrivalAndTakesItOffTheOrderAndStock()
        {
            Order(10, 10);
            Arrival(10, -1);

            // The red note names its source with ODNRTCode and ODNRTDetailID instead of OOCode and
            // ODNDetailID.
            JObject head = (JObject)Assert.Single(Data(Api.Post("api/OutsourcingReceiveDocNegative/Create", new[] { new
            {
                User = "P12", MTime = DateTime.Now, WorkPoint = Catalog, WHCode = "W12", UpdateStock = true, UpdateTodoQuantity = true, ODNRTCode = "ODN10",
                details = new[]
                {
                    Line(new { Sequence = "1", InvCode = "P10A", Quantity = 4, ODNRTDetailID = "101", LogIds = "L1" }),
                    Line(new { Sequence = "2", InvCode = "P10B", Quantity = 6, ODNRTDetailID = "102", LogIds = "L2" })
                }
            } })));

            Assert.True((bool)head["IsSuccess"], (string)head["Message"]);
            Assert.Equal(head["ORCVNEGCode"] + "|委外到货单|OO10|ODN10", Rows("SELECT cCode, cSource, cOrderCode, cARVCode FROM RdRecord01 WHERE cARVCode = 'ODN10'"));
            // Line 1 takes the whole arrival line, so also the rest of its 8 pieces (iNum).
            Assert.Equal("1|P10A|-4|-8|101|101|-8|-9.04|L1;2|P10B|-6||102|102|-12|-13.56|L2",
                ReceiptLines(head, (string)head["ORCVNEGCode"], "b.iNum, b.iArrsId, b.iOMoDID, b.iOriMoney, b.ioriSum, b.cDefine33"));
            // Order lines drop from 10 to 6 and 4, and the return arrival's valid-in quantities go
            // to -4 and -6.
            Assert.Equal("6|-4;4|-6", Rows("SELECT a.freceivedqty, b.fValidInQuan FROM OM_MODetails a JOIN PU_ArrivalVouchs b ON b.iPOsID = a.MODetailsID WHERE a.MOID = 10 ORDER BY a.MODetailsID"));
            // Stock leaves W12 by 4 and 6, and the to-do-in column rises by the same amounts.
            Assert.Equal("P10A|W12|-4|4;P10B|W12|-6|6", Stock(10));
            // The to-do pieces move with the line's 8 pieces, the way the to-do quantity moves.
            Assert.Equal("P10A|8;P10B|0", Rows("SELECT cInvCode, fInNum FROM CurrentStock WHERE cInvCode IN ('P10A', 'P10B') ORDER BY cInvCode"));
        }

        [Fact]
        public void NegativeApproveSetsTheHandlerAndTakesTheLinesOffStock()
        {
            // Without credit terms the red notes are written with '' as their credit period.
            Documents(11, "rdrecord01", -1);
            // iCreditPeriod is set to empty text on both headers before approval.
            StandIn.Execute(Catalog, "UPDATE RdRecord01 SET iCreditPeriod = '' WHERE ID IN (90111, 90112)");
            // Seeds 10 of each product in W12 with empty batch and free fields, so the approval
            // has stock rows to reduce.
            StandIn.Execute(Catalog, @"INSERT INTO CurrentStock (cWhCode, cInvCode, ItemId, cBatch, cVMIVenCode, cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10, iQuantity)
                VALUES ('W12', 'P11A', 0, '', '', '', '', '', '', '', '', '', '', '', '', 10), ('W12', 'P11B', 0, '', '', '', '', '', '', '', '', '', '', '', '', 10)");

            // UpdateStock true makes approval move stock. The body is again keyed by header ID
            // "90111" and "90112".
            JObject result = Api.Post("api/OutsourcingReceiveDocNegative/Approve", Two(11, id => new { ID = "90" + id, User = "P12", MTime = DateTime.Now, WorkPoint = Catalog, UpdateStock = true }));

            Assert.Equal("True|接口调用成功！", result["Success"] + "|" + result["Message"]);
            Assert.Equal("钱七;钱七", Rows("SELECT cHandler FROM RdRecord01 WHERE ID IN (90111, 90112) ORDER BY ID"));
            // 10 - 3 = 7 and 10 - 2 = 8. fInQuantity is read through ISNULL, so a missing value
            // compares as 0.
            Assert.Equal("P11A|W12|7|0;P11B|W12|8|0", Rows("SELECT cInvCode, cWhCode, iQuantity, ISNULL(fInQuantity, 0) FROM CurrentStock WHERE cInvCode IN ('P11A', 'P11B') ORDER BY cInvCode"));
            // Each approved document also adds a row to IA_ST_UnAccountVouch01, pairing its header
            // ID with its first line's AutoID.
            Assert.Equal("90111|901111;90112|901121", Rows("SELECT IDUN, IDSUN FROM IA_ST_UnAccountVouch01 WHERE IDUN IN (90111, 90112) ORDER BY IDUN"));
        }

        [Fact]
        public void NegativeDeleteRemovesTheRedReceipts()
        {
            Documents(12, "rdrecord01", -1);

            // Delete sends no User, only the ID, MTime and WorkPoint.
            JObject result = Api.Post("api/OutsourcingReceiveDocNegative/Delete", Two(12, id => new { ID = "90" + id, MTime = DateTime.Now, WorkPoint = Catalog }));

            Assert.Equal("True|接口调用成功！", result["Success"] + "|" + result["Message"]);
            // Both headers and their lines are gone.
            Assert.Equal("0|0", Rows("SELECT (SELECT COUNT(*) FROM RdRecord01 WHERE ID IN (90121, 90122)), (SELECT COUNT(*) FROM rdrecords01 WHERE ID IN (90121, 90122))"));
        }

        [Fact]
        public void CreateRefusesALineWhoseItemIsNotTheOrderLinesAndWritesNothing()
        {
            Order(13, 0);
            JObject[] lines = TwoLines(13);
            lines[1]["InvCode"] = "P13A";

            JObject result = Api.Post("api/OutsourcingReceiveDoc/Create", new[] { Receipt(13, "", lines) });

            Assert.Equal("False|该物料：P13A与源头委外订：OO13行2编码不一致！", result["Success"] + "|" + result["Message"]);
            // SUM gives 0 because both order lines still have nothing received, so no partial
            // write slipped through.
            Assert.Equal("0|0", Rows("SELECT (SELECT COUNT(*) FROM RdRecord01 WHERE cOrderCode = 'OO13'), (SELECT SUM(freceivedqty) FROM OM_MODetails WHERE MOID = 13)"));
        }

        [Fact]
        public void NegativeCreateAnswersAMissingArrivalLineAsAFailedDocument()
        {
            Order(14, 10);
            Arrival(14, -1);

            // The call still succeeds at the top level. The failure is reported inside the head,
            // with IsSuccess false.
            JObject head = (JObject)Assert.Single(Data(Api.Post("api/OutsourcingReceiveDocNegative/Create", new[] { new
            {
                User = "P12", MTime = DateTime.Now, WorkPoint = Catalog, WHCode = "W12", UpdateStock = true, ODNRTCode = "ODN14",
                details = new[] { Line(new { Sequence = "1", InvCode = "P14A", Quantity = 4, ODNRTDetailID = "149", LogIds = "L1" }) }
            } })));

            // The failed head keeps the line's LogIds and ODNRTDetailID, so the client can tell
            // which line failed.
            Assert.Equal("False|U8不存在该到货单行！|L1|149", head["IsSuccess"] + "|" + head["Message"] + "|" + head["details"][0]["LogIds"] + "|" + head["details"][0]["ODNRTDetailID"]);
            Assert.Equal("0", Rows("SELECT COUNT(*) FROM RdRecord01 WHERE cARVCode = 'ODN14'"));
        }

        [Fact]
        public void NegativeCreateAnswersEveryBillOfARolledBackSiteAsFailed()
        {
            // Two bills for the same arrival go in one post: bill 471 points at an existing line,
            // and bill 479 points at a missing one.
            Order(47, 10);
            Arrival(47, -1);
            Func<string, object> bill = detailId => new
            {
                User = "P12", MTime = DateTime.Now, WorkPoint = Catalog, WHCode = "W12", UpdateStock = true, ODNRTCode = "ODN47",
                details = new[] { Line(new { Sequence = "1", InvCode = "P47A", Quantity = 1, ODNRTDetailID = detailId, LogIds = "L" + detailId }) }
            };

            // Data still expects Success at the top level. The failure shows only per head.
            JArray heads = Data(Api.Post("api/OutsourcingReceiveDocNegative/Create", new[] { bill("471"), bill("479") }));

            // Both heads are marked failed, including the valid bill 471, because they were posted
            // together.
            Assert.Equal("False|L471;False|L479", string.Join(";", heads.OrderBy(h => (string)h["details"][0]["LogIds"]).Select(h => h["IsSuccess"] + "|" + h["details"][0]["LogIds"])));
            // Nothing is written for ODN47, so bill 471's receipt was not kept either.
            Assert.Equal("0", Rows("SELECT COUNT(*) FROM RdRecord01 WHERE cARVCode = 'ODN47'"));
        }
    }
}
