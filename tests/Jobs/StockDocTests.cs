using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrilaTro.Tests
{
    /// <summary>
    /// Stock documents: other receipts and issues (RdRecord08/09) made by hand, from loans and
    /// from transfers, and their approval; transfers, form conversion, disassembly, items.
    /// </summary>
    [Collection("StandIn")]
    public class StockDocTests
    {
        private const string Catalog = "UFDATA_018_2024";
        private static readonly object seedLock = new object();
        private static bool seeded;

        public StockDocTests()
        {
            lock (seedLock)
            {
                if (seeded) return;
                StandIn.Execute(Catalog, @"
INSERT INTO Person (cPersonCode, cPersonName, cDepCode) VALUES ('P18', N'仓管员', 'D18');
INSERT INTO Department (cDepCode, cDepName) VALUES ('D18', N'仓储部');
INSERT INTO Warehouse (cWhCode, cWhName) VALUES ('W18', N'成品仓'), ('W18B', N'半成品仓');
INSERT INTO Vouchers (CardNumber, CardName, DEF_ID) VALUES ('0301', N'其他入库单', 38), ('0302', N'其他出库单', 39);
INSERT INTO Rd_Style (cRdCode, cRdName, bRdFlag) VALUES ('41', N'其他入库', 1), ('42', N'其他出库', 0);");
                seeded = true;
            }
        }

        // ---- made-up rows ----

        /// <summary>A loan-out document BO{id} (借出借用单): lines (AutoID, item, quantity), also as return lines.</summary>
        private static void Loan(int id, params (int autoId, string inv, decimal qty)[] lines)
        {
            StandIn.Execute(Catalog, string.Format("INSERT INTO HY_DZ_BorrowOut (ID, ccode) VALUES ({0}, 'BO{0}')", id)
                + string.Concat(lines.Select(l => string.Format(
                    " INSERT INTO HY_DZ_BorrowOuts (AutoID, ID, cInvCode, iQuantity, iQtyOut) VALUES ({0}, {1}, '{2}', {3}, 0)"
                    + " INSERT INTO HY_DZ_BorrowOutBacks (AutoID, ID, cInvCode, iQuantity, iQtyRK) VALUES ({0}, {1}, '{2}', {3}, 0)", l.autoId, id, l.inv, l.qty))));
        }

        /// <summary>An open other receipt (08) or issue (09) in W18 dated today: lines (AutoID, item, quantity).</summary>
        private static void Record(string type, int id, string busCode, params (int autoId, string inv, decimal qty)[] lines)
        {
            StandIn.Execute(Catalog, string.Format("INSERT INTO RdRecord{0} (ID, cVouchType, cCode, cWhCode, cBusCode, dDate, cMaker, dnmaketime) "
                + "VALUES ({1}, '{0}', 'R{1}', 'W18', {2}, CONVERT(NVARCHAR(10), GETDATE(), 23), N'仓管员', GETDATE())", type, id, busCode == null ? "NULL" : "'" + busCode + "'")
                + string.Concat(lines.Select((l, i) => string.Format(" INSERT INTO rdrecords{0} (AutoID, ID, irowno, cInvCode, iQuantity, cBatch, "
                    + "cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10) VALUES ({1}, {2}, {3}, '{4}', {5}, '', '', '', '', '', '', '', '', '', '', '')",
                    type, l.autoId, id, i + 1, l.inv, l.qty))));
        }

        private static void Stock(string wh, string inv, decimal qty)
        {
            StandIn.Execute(Catalog, "INSERT INTO CurrentStock (cWhCode, cInvCode, ItemId, cBatch, cVMIVenCode, cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10, iQuantity) "
                + "VALUES ('" + wh + "', '" + inv + "', 0, '', '', '', '', '', '', '', '', '', '', '', '', " + qty + ")");
        }

        /// <summary>A document line as a client posts it: no batch, no free items, no project.</summary>
        private static JObject Line(int sequence, string inv, decimal qty, int source = 0)
        {
            var line = new JObject
            {
                ["Sequence"] = sequence.ToString(), ["InvCode"] = inv, ["Quantity"] = qty, ["Amount"] = 0, ["ProjectCode"] = "", ["BatchCode"] = ""
            };
            if (source != 0) line["SourceDetailID"] = source.ToString();
            for (int i = 1; i <= 10; i++) line["cFree" + i] = "";
            return line;
        }

        private static JObject Bill(string sourceCode, params JObject[] lines)
        {
            return new JObject
            {
                ["WorkPoint"] = Catalog, ["User"] = "P18", ["MTime"] = DateTime.Now, ["WHCode"] = "W18", ["DepCode"] = "D18",
                ["UpdateStock"] = true, ["SourceCode"] = sourceCode, ["details"] = new JArray(lines)
            };
        }

        private static string[] Column(string sql)
        {
            return Api.Query(Catalog, sql).Rows.Cast<DataRow>()
                .Select(r => string.Join("|", r.ItemArray.Select(v => v is decimal d ? d.ToString("0.##") : v.ToString()))).ToArray();
        }

        private static decimal OnHand(string wh, string inv)
        {
            return Convert.ToDecimal(Api.Query(Catalog, "SELECT iQuantity FROM CurrentStock WHERE cWhCode = '" + wh + "' AND cInvCode = '" + inv + "'").Rows[0][0]);
        }

        /// <summary>The documents the answer's Data lists, after checking that the call succeeded.</summary>
        private static JArray Data(JObject result)
        {
            Assert.True((bool)result["Success"], (string)result["Message"]);
            return JArray.Parse((string)result["Data"]);
        }

        /// <summary>
        /// A new other receipt or issue: its code a number of this month, its lines the answer's
        /// ids counting down, each line in the ERP table with the quantity posted.
        /// </summary>
        private static int AssertCreated(JToken doc, string type, string codeName, string busType, string source, params string[] lines)
        {
            int id = (int)doc["ID"];
            Assert.Matches("^" + DateTime.Now.ToString("yyyyMM") + @"\d{4}$", (string)doc[codeName]);
            var ids = doc["details"].OrderBy(d => (int)d["Sequence"]).Select(d => (int)d["DetailID"]).ToArray();
            Assert.Equal(new[] { ids[0], ids[0] - 1 }, ids);
            Assert.Equal(new[] { doc[codeName] + "|" + type + "|" + busType + "|" + source + "|W18|D18|仓管员|仓管员|" + (type == "08" ? "41" : "42") + "|" + (type == "08" ? "38" : "39") },
                Column("SELECT cCode, cVouchType, cBusType, cSource, cWhCode, cDepCode, cMaker, cHandler, cRdCode, VT_ID FROM RdRecord" + type + " WHERE ID = " + id));
            Assert.Equal(lines, Column("SELECT irowno, cInvCode, iQuantity, ISNULL(iDebitIDs, 0) FROM rdrecords" + type + " WHERE ID = " + id + " ORDER BY irowno"));
            Assert.Equal(ids.OrderBy(i => i).Select(i => id + "|" + i), Column("SELECT IDUN, IDSUN FROM IA_ST_UnAccountVouch" + type + " WHERE IDUN = " + id + " ORDER BY IDSUN"));
            return id;
        }

        // ---- other receipts and issues made by hand (ReturnDoc.ConfirmRd08W, BrrowDoc.ConfirmRd09W) ----

        [Fact]
        public void OtherInCreateWritesAReceiptAndAddsTheStock()
        {
            var doc = Assert.Single(Data(Api.Post("api/OtherInDoc/Create", new[] { Bill(null, Line(1, "I1", 4), Line(2, "I2", 6)) })));

            AssertCreated(doc, "08", "OtherInCode", "其他入库", "库存", "1|I1|4|0", "2|I2|6|0");
            Assert.Equal(new[] { 4m, 6m }, new[] { OnHand("W18", "I1"), OnHand("W18", "I2") });
        }

        [Fact]
        public void OtherOutCreateWritesAnIssueAndTakesTheStock()
        {
            Stock("W18", "O1", 10);
            Stock("W18", "O2", 10);
            var doc = Assert.Single(Data(Api.Post("api/OtherOutDoc/Create", new[] { Bill(null, Line(1, "O1", 3), Line(2, "O2", 5)) })));

            AssertCreated(doc, "09", "OtherOutCode", "其他出库", "库存", "1|O1|3|0", "2|O2|5|0");
            Assert.Equal(new[] { 7m, 5m }, new[] { OnHand("W18", "O1"), OnHand("W18", "O2") });
        }

        // ---- from loans (BrrowDoc.ConfirmRd09, ReturnDoc.ConfirmRd08) ----

        [Fact]
        public void BrrowCreateWritesAnIssueFromTheLoanAndItsOutQuantities()
        {
            Loan(1801, (18011, "B1", 10), (18012, "B2", 8));
            Stock("W18", "B1", 10);
            Stock("W18", "B2", 10);
            var doc = Assert.Single(Data(Api.Post("api/BrrowDoc/Create", new[] { Bill("BO1801", Line(1, "B1", 4, 18011), Line(2, "B2", 8, 18012)) })));

            Assert.Equal("BO1801", (string)doc["SourceCode"]);
            AssertCreated(doc, "09", "OtherOutCode", "其他出库", "借出借用单", "1|B1|4|18011", "2|B2|8|18012");
            Assert.Equal(new[] { "4", "8" }, Column("SELECT iQtyOut FROM HY_DZ_BorrowOuts WHERE ID = 1801 ORDER BY AutoID"));
            Assert.Equal(new[] { 6m, 2m }, new[] { OnHand("W18", "B1"), OnHand("W18", "B2") });
        }

        [Fact]
        public void BrrowCreateForAMissingLoanAnswersItsMessage()
        {
            var result = Api.Post("api/BrrowDoc/Create", new[] { Bill("BO-NONE", Line(1, "B1", 1, 1)) });

            Assert.False((bool)result["Success"]);
            Assert.Equal("单据不存在,单号：BO-NONE！", (string)result["Message"]);
        }

        [Fact]
        public void ReturnCreateWritesAReceiptFromTheLoanAndItsReturnedQuantities()
        {
            Loan(1802, (18021, "T1", 10), (18022, "T2", 8));
            var doc = Assert.Single(Data(Api.Post("api/ReturnDoc/Create", new[] { Bill("BO1802", Line(1, "T1", 4, 18021), Line(2, "T2", 8, 18022)) })));

            Assert.Equal("BO1802", (string)doc["SourceCode"]);
            AssertCreated(doc, "08", "OtherInCode", "其他入库", "借出借用单", "1|T1|4|18021", "2|T2|8|18022");
            Assert.Equal(new[] { "4", "8" }, Column("SELECT iQtyRK FROM HY_DZ_BorrowOutBacks WHERE ID = 1802 ORDER BY AutoID"));
            Assert.Equal(new[] { 4m, 8m }, new[] { OnHand("W18", "T1"), OnHand("W18", "T2") });
        }

        [Fact]
        public void ReturnCreateWithABatchForAnItemWithoutBatchesAnswersItsMessage()
        {
            Loan(1803, (18031, "T3", 10));
            var line = Line(1, "T3", 1, 18031);
            line["BatchCode"] = "L1";
            var result = Api.Post("api/ReturnDoc/Create", new[] { Bill("BO1803", line) });

            Assert.False((bool)result["Success"]);
            Assert.Equal("该物料：T3未启用批次，请重新填写！", (string)result["Message"]);
            Assert.Empty(Column("SELECT ID FROM RdRecord08 WHERE cBusCode = 'BO1803'"));
        }

        // ---- approval (OtherInDoc.ConfirmRd08, OtherOutDoc.ConfirmRd09) ----

        private static JObject Approval(int id, bool todo = false)
        {
            return new JObject
            {
                ["WorkPoint"] = Catalog, ["User"] = "P18", ["MTime"] = DateTime.Now, ["ID"] = id.ToString(), ["UpdateStock"] = true,
                ["UpdateTodoQuantity"] = todo, ["details"] = new JArray(new JObject { ["DetailID"] = "1", ["Sequence"] = "1" })
            };
        }

        /// <summary>The approval's answer: the documents posted, each line marked with success or the message.</summary>
        private static string[] Outcome(JObject result)
        {
            return Data(result).SelectMany(d => d["details"].Select(l => d["ID"] + "|" + l["IsSuccess"] + "|" + l["Message"])).ToArray();
        }

        [Fact]
        public void OtherInApproveSetsTheHandlerAndAddsTheStock()
        {
            Record("08", 18101, null, (181011, "A1", 2), (181012, "A2", 3));
            Record("08", 18102, null, (181021, "A1", 5));
            var result = Api.Post("api/OtherInDoc/Approve", new[] { Approval(18101), Approval(18102) });

            Assert.Equal(new[] { "18101|True|", "18102|True|" }, Outcome(result));
            Assert.Equal(new[] { "18101|仓管员", "18102|仓管员" }, Column("SELECT ID, cHandler FROM RdRecord08 WHERE ID IN (18101, 18102) AND dnverifytime IS NOT NULL ORDER BY ID"));
            Assert.Equal(new[] { 7m, 3m }, new[] { OnHand("W18", "A1"), OnHand("W18", "A2") });
        }

        [Fact]
        public void OtherInApproveOfAnApprovedReceiptAnswersItsMessage()
        {
            Record("08", 18103, null, (181031, "A3", 2));
            StandIn.Execute(Catalog, "UPDATE RdRecord08 SET cHandler = N'仓管员' WHERE ID = 18103");
            var result = Api.Post("api/OtherInDoc/Approve", new[] { Approval(18103) });

            Assert.Equal(new[] { "18103|False|单据ID：18103不是开立状态！" }, Outcome(result));
        }

        [Fact]
        public void OtherOutApproveSetsTheHandlerAndTakesTheStock()
        {
            Record("09", 18201, null, (182011, "C1", 2), (182012, "C2", 3));
            Stock("W18", "C1", 10);
            Stock("W18", "C2", 10);
            var result = Api.Post("api/OtherOutDoc/Approve", new[] { Approval(18201) });

            Assert.Equal(new[] { "18201|True|" }, Outcome(result));
            Assert.Equal(new[] { "仓管员" }, Column("SELECT cHandler FROM RdRecord09 WHERE ID = 18201 AND dnverifytime IS NOT NULL"));
            Assert.Equal(new[] { 8m, 7m }, new[] { OnHand("W18", "C1"), OnHand("W18", "C2") });
        }

        /// <summary>The other receipt or issue of a transfer order TV{id} approved today, and stock of its items expected in (08) or out (09).</summary>
        private static void FromTransfer(string type, int id, params (int autoId, string inv, decimal qty)[] lines)
        {
            StandIn.Execute(Catalog, string.Format("INSERT INTO TransVouch (ID, cTVCode, dVerifyDate) VALUES ({0}, 'TV{0}', CONVERT(NVARCHAR(10), GETDATE(), 23))", id));
            Record(type, id, "TV" + id, lines);
            foreach (var l in lines)
            {
                Stock("W18", l.inv, 10);
                StandIn.Execute(Catalog, string.Format("UPDATE CurrentStock SET {0} = {1} WHERE cWhCode = 'W18' AND cInvCode = '{2}'", type == "08" ? "fInQuantity" : "fOutQuantity", l.qty, l.inv));
            }
        }

        [Fact]
        public void TwoStepTransferInApproveSetsTheHandlerAndTurnsTheExpectedStockIntoStock()
        {
            FromTransfer("08", 18301, (183011, "D1", 2), (183012, "D2", 3));
            var result = Api.Post("api/TwoStepTransferDocIn/Approve", new[] { Approval(18301, true) });

            Assert.Equal(new[] { "18301|True|" }, Outcome(result));
            Assert.Equal(new[] { "仓管员" }, Column("SELECT cHandler FROM RdRecord08 WHERE ID = 18301 AND dnverifytime IS NOT NULL"));
            Assert.Equal(new[] { "D1|12|0", "D2|13|0" }, Column("SELECT cInvCode, iQuantity, fInQuantity FROM CurrentStock WHERE cWhCode = 'W18' AND cInvCode IN ('D1', 'D2') ORDER BY cInvCode"));
        }

        [Fact]
        public void TwoStepTransferOutApproveSetsTheHandlerAndTakesTheStockToBeIssued()
        {
            FromTransfer("09", 18401, (184011, "E1", 2), (184012, "E2", 3));
            var result = Api.Post("api/TwoStepTransferDocOut/Approve", new[] { Approval(18401, true) });

            Assert.Equal(new[] { "18401|True|" }, Outcome(result));
            Assert.Equal(new[] { "仓管员" }, Column("SELECT cHandler FROM RdRecord09 WHERE ID = 18401 AND dnverifytime IS NOT NULL"));
            Assert.Equal(new[] { "E1|8|0", "E2|7|0" }, Column("SELECT cInvCode, iQuantity, fOutQuantity FROM CurrentStock WHERE cWhCode = 'W18' AND cInvCode IN ('E1', 'E2') ORDER BY cInvCode"));
        }

        [Fact]
        public void OtherOutApproveOfAMissingIssueAnswersItsMessage()
        {
            var result = Api.Post("api/OtherOutDoc/Approve", new[] { Approval(18299) });

            Assert.Equal(new[] { "18299|False|单据ID：18299在U8中不存在！" }, Outcome(result));
        }
    }
}
