/*
 * Integration tests that post stock-document requests through Api.Post and then read the catalog
 * back with SQL to check what the endpoints wrote. The static constructor seeds shared master rows
 * once. Private helpers either insert ERP rows directly through StandIn (loans, open receipts and
 * issues, transfers, disassembly slips, on-hand stock) or build the JSON bodies the endpoints
 * expect. Assertion helpers flatten query results into pipe-joined strings so whole rows compare
 * in one Assert. A test seeds its rows, posts once, then queries, and most tests use their own ids
 * and item codes so their rows stay apart in the shared catalog.
 */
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
        /// <summary>
        /// Passed to StandIn.Execute, to Api.Query and as WorkPoint in every request body, so the
        /// endpoints write to the same database that the seeding and the assertions use.
        /// </summary>
        private const string Catalog = "UFDATA_018_2024";

        /// <summary>
        /// Runs once, before the class is first used. The requests send only the code P18, but the
        /// assertions expect 仓管员, the name seeded here, as maker, handler and verifier. They also
        /// expect the Vouchers DEF_ID and Rd_Style codes inserted here on the documents the
        /// endpoints write.
        /// </summary>
        static StockDocTests()
        {
            StandIn.Execute(Catalog, @"
INSERT INTO Person (cPersonCode, cPersonName, cDepCode) VALUES ('P18', N'仓管员', 'D18');
INSERT INTO Department (cDepCode, cDepName) VALUES ('D18', N'仓储部');
INSERT INTO Warehouse (cWhCode, cWhName) VALUES ('W18', N'成品仓'), ('W18B', N'半成品仓');
INSERT INTO Vouchers (CardNumber, CardName, DEF_ID) VALUES ('0301', N'其他入库单', 38), ('0302', N'其他出库单', 39), ('0304', N'调拨单', 40), ('0305', N'形态转换单', 41);
INSERT INTO Rd_Style (cRdCode, cRdName, bRdFlag) VALUES ('41', N'其他入库', 1), ('42', N'其他出库', 0), ('43', N'调拨出库', 0), ('44', N'调拨入库', 1),
('45', N'形态转换入库', 1), ('46', N'形态转换出库', 0);");
        }

        // ---- made-up rows ----

        /// <summary>An approved loan-out document BO{id} (借出借用单): lines (AutoID, item, quantity), also as return lines.</summary>
        private static void Loan(int id, params (int autoId, string inv, decimal qty)[] lines)
        {
            StandIn.Execute(Catalog, string.Format("INSERT INTO HY_DZ_BorrowOut (ID, ccode, cHandler) VALUES ({0}, 'BO{0}', N'仓管员')", id)
                + string.Concat(lines.Select(l => string.Format(
                    " INSERT INTO HY_DZ_BorrowOuts (AutoID, ID, cInvCode, iQuantity, iQtyOut) VALUES ({0}, {1}, '{2}', {3}, 0)"
                    + " INSERT INTO HY_DZ_BorrowOutBacks (AutoID, ID, cInvCode, iQuantity, iQtyRK) VALUES ({0}, {1}, '{2}', {3}, 0)", l.autoId, id, l.inv, l.qty))));
        }

        /// <summary>An open receipt or issue (RdRecord08, 09, 10, 11) in W18 dated today: lines (AutoID, item, quantity).</summary>
        private static void Record(string type, int id, string busCode, params (int autoId, string inv, decimal qty)[] lines)
        {
            // The type picks the table pair and also fills cVouchType; "08" gives RdRecord08 and
            // rdrecords08 with code R{id}. cHandler is left empty so the record counts as open.
            // The cBusCode update is added only when busCode is not null, and irowno counts up
            // from 1 in the order the lines are given. Batch and the ten free items are blank so
            // they match what Line posts.
            StandIn.Execute(Catalog, string.Format("INSERT INTO RdRecord{0} (ID, cVouchType, cCode, cWhCode, dDate, cMaker, dnmaketime) "
                + "VALUES ({1}, '{0}', 'R{1}', 'W18', CONVERT(NVARCHAR(10), GETDATE(), 23), N'仓管员', GETDATE())", type, id)
                + (busCode == null ? "" : string.Format(" UPDATE RdRecord{0} SET cBusCode = '{1}' WHERE ID = {2}", type, busCode, id))
                + string.Concat(lines.Select((l, i) => string.Format(" INSERT INTO rdrecords{0} (AutoID, ID, irowno, cInvCode, iQuantity, cBatch, "
                    + "cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10) VALUES ({1}, {2}, {3}, '{4}', {5}, '', '', '', '', '', '', '', '', '', '', '')",
                    type, l.autoId, id, i + 1, l.inv, l.qty))));
        }

        /// <summary>
        /// Inserts a new row rather than updating one. OnHand reads only the first matching row, so
        /// tests call this at most once per warehouse and item.
        /// </summary>
        private static void Stock(string wh, string inv, decimal qty)
        {
            StandIn.Execute(Catalog, "INSERT INTO CurrentStock (cWhCode, cInvCode, ItemId, cBatch, cVMIVenCode, cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10, iQuantity) "
                + "VALUES ('" + wh + "', '" + inv + "', 0, '', '', '', '', '', '', '', '', '', '', '', '', " + qty + ")");
        }

        /// <summary>A document line as a client posts it: no batch, no free items, no project.</summary>
        private static JObject Line(int sequence, string inv, decimal qty, int source = 0)
        {
            // Sequence goes in as a string. Amount is 0 unless a test overwrites it.
            var line = new JObject
            {
                ["Sequence"] = sequence.ToString(), ["InvCode"] = inv, ["Quantity"] = qty, ["Amount"] = 0, ["ProjectCode"] = "", ["BatchCode"] = ""
            };
            // SourceDetailID is added only for lines taken from a loan. AssertCreated later
            // expects the same number in iDebitIDs, and 0 when the key is absent.
            if (source != 0) line["SourceDetailID"] = source.ToString();
            // Fills cFree1 through cFree10, matching the blank free items on the rows the helpers
            // insert.
            for (int i = 1; i <= 10; i++) line["cFree" + i] = "";
            return line;
        }

        /// <summary>
        /// UpdateStock is true, so creating a document also changes CurrentStock. SourceCode is
        /// null for hand-made documents and the BO code for documents taken from a loan.
        /// AssertCreated expects the W18 and D18 set here on the head it reads back.
        /// </summary>
        private static JObject Bill(string sourceCode, params JObject[] lines)
        {
            return new JObject
            {
                ["WorkPoint"] = Catalog, ["User"] = "P18", ["MTime"] = DateTime.Now, ["WHCode"] = "W18", ["DepCode"] = "D18",
                ["UpdateStock"] = true, ["SourceCode"] = sourceCode, ["details"] = new JArray(lines)
            };
        }

        /// <summary>
        /// Returns one string per row, in the order the SQL gives. Within a row, values are joined
        /// with "|". Decimals are formatted "0.##", so a stored 4.000000 becomes "4" and 2.5 stays
        /// "2.5". Other values use ToString, so a DBNull becomes an empty string and a bit becomes
        /// "True" or "False".
        /// </summary>
        private static string[] Column(string sql)
        {
            return Api.Query(Catalog, sql).Rows.Cast<DataRow>()
                .Select(r => string.Join("|", r.ItemArray.Select(v => v is decimal d ? d.ToString("0.##") : v.ToString()))).ToArray();
        }

        /// <summary>
        /// Takes the first row only, and fails with an index error when the warehouse has no row
        /// for the item.
        /// </summary>
        private static decimal OnHand(string wh, string inv)
        {
            return Convert.ToDecimal(Api.Query(Catalog, "SELECT iQuantity FROM CurrentStock WHERE cWhCode = '" + wh + "' AND cInvCode = '" + inv + "'").Rows[0][0]);
        }

        /// <summary>The documents the answer's Data lists, after checking that the call succeeded.</summary>
        private static JArray Data(JObject result)
        {
            // The server's Message becomes the failure text, so a failed post shows the endpoint's
            // own reason.
            Assert.True((bool)result["Success"], (string)result["Message"]);
            // Data arrives as a JSON string holding an array of documents, not as a nested token.
            return JArray.Parse((string)result["Data"]);
        }

        /// <summary>
        /// A new other receipt or issue: its code a number of this month, its lines the answer's
        /// ids counting down, each line in the ERP table with the quantity posted.
        /// </summary>
        private static int AssertCreated(JToken doc, string type, string codeName, string busType, string source, params string[] lines)
        {
            // The head id from the answer, used to find the head and line rows.
            int id = (int)doc["ID"];
            // The code must be the current year and month followed by exactly four digits.
            Assert.Matches("^" + DateTime.Now.ToString("yyyyMM") + @"\d{4}$", (string)doc[codeName]);
            // DetailIDs are taken in Sequence order, whatever order the answer lists them in.
            var ids = doc["details"].OrderBy(d => (int)d["Sequence"]).Select(d => (int)d["DetailID"]).ToArray();
            // This form fits two lines only, and every caller passes two. The second line's id
            // must be one less than the first, e.g. {5001, 5000}.
            Assert.Equal(new[] { ids[0], ids[0] - 1 }, ids);
            // One head row is expected. Maker and handler are both 仓管员, so a created document
            // comes out already approved. cRdCode is 41 for a receipt and 42 for an issue, and
            // VT_ID is 38 or 39, matching the rows seeded in the static constructor.
            Assert.Equal(new[] { doc[codeName] + "|" + type + "|" + busType + "|" + source + "|W18|D18|仓管员|仓管员|" + (type == "08" ? "41" : "42") + "|" + (type == "08" ? "38" : "39") },
                Column("SELECT cCode, cVouchType, cBusType, cSource, cWhCode, cDepCode, cMaker, cHandler, cRdCode, VT_ID FROM RdRecord" + type + " WHERE ID = " + id));
            // Each expected line reads "row|item|quantity|debit id". ISNULL turns a missing
            // iDebitIDs into 0 for hand-made documents.
            Assert.Equal(lines, Column("SELECT irowno, cInvCode, iQuantity, ISNULL(iDebitIDs, 0) FROM rdrecords" + type + " WHERE ID = " + id + " ORDER BY irowno"));
            // Expects exactly one IA_ST_UnAccountVouch row per detail, pairing the head id with
            // each line id in ascending order.
            Assert.Equal(ids.OrderBy(i => i).Select(i => id + "|" + i), Column("SELECT IDUN, IDSUN FROM IA_ST_UnAccountVouch" + type + " WHERE IDUN = " + id + " ORDER BY IDSUN"));
            return id;
        }

        // ---- other receipts and issues made by hand (ReturnDoc.ConfirmRd08W, BrrowDoc.ConfirmRd09W) ----

        [Fact]
        public void OtherInCreateWritesAReceiptAndAddsTheStock()
        {
            // The body is an array holding one bill. Assert.Single also checks that the answer
            // lists exactly one document.
            var doc = Assert.Single(Data(Api.Post("api/OtherInDoc/Create", new[] { Bill(null, Line(1, "I1", 4), Line(2, "I2", 6)) })));

            AssertCreated(doc, "08", "OtherInCode", "其他入库", "库存", "1|I1|4|0", "2|I2|6|0");
            // No stock row existed before the post, so the receipt must create CurrentStock rows
            // holding 4 and 6.
            Assert.Equal(new[] { 4m, 6m }, new[] { OnHand("W18", "I1"), OnHand("W18", "I2") });
        }

        [Fact]
        public void OtherOutCreateWritesAnIssueAndTakesTheStock()
        {
            // 10 on hand less the issued 3 and 5 should leave 7 and 5.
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
            // B2's 8 issues the whole loan line, while B1's 4 issues part of its 10.
            Loan(1801, (18011, "B1", 10), (18012, "B2", 8));
            Stock("W18", "B1", 10);
            Stock("W18", "B2", 10);
            var doc = Assert.Single(Data(Api.Post("api/BrrowDoc/Create", new[] { Bill("BO1801", Line(1, "B1", 4, 18011), Line(2, "B2", 8, 18012)) })));

            Assert.Equal("BO1801", (string)doc["SourceCode"]);
            AssertCreated(doc, "09", "OtherOutCode", "其他出库", "借出借用单", "1|B1|4|18011", "2|B2|8|18012");
            // The loan lines' iQtyOut rises from 0 to the issued 4 and 8.
            Assert.Equal(new[] { "4", "8" }, Column("SELECT iQtyOut FROM HY_DZ_BorrowOuts WHERE ID = 1801 ORDER BY AutoID"));
            // 10 - 4 = 6 and 10 - 8 = 2 left in W18.
            Assert.Equal(new[] { 6m, 2m }, new[] { OnHand("W18", "B1"), OnHand("W18", "B2") });
        }

        [Fact]
        public void OtherOutAndBrrowCreateKeepTheLineAmount()
        {
            // Neither B6 nor O6 is given any stock, so both issues are accepted without on-hand
            // quantity.
            Loan(1806, (18061, "B6", 10));
            var line = Line(1, "B6", 4, 18061);
            line["Amount"] = 2.5m;
            var brrow = Assert.Single(Data(Api.Post("api/BrrowDoc/Create", new[] { Bill("BO1806", line) })));
            line = Line(1, "O6", 3);
            line["Amount"] = 1.5m;
            var otherOut = Assert.Single(Data(Api.Post("api/OtherOutDoc/Create", new[] { Bill(null, line) })));

            Assert.Equal(new[] { 2.5m, 1.5m }, new[] { (decimal)brrow["details"][0]["Amount"], (decimal)otherOut["details"][0]["Amount"] });
            // iNum holds the line Amount. Ordering by item code puts B6 (2.5) before O6 (1.5).
            Assert.Equal(new[] { "2.5", "1.5" }, Column("SELECT iNum FROM rdrecords09 WHERE ID IN (" + brrow["ID"] + ", " + otherOut["ID"] + ") ORDER BY cInvCode"));
        }

        [Fact]
        public void BrrowCreateForAMissingLoanAnswersItsMessage()
        {
            var result = Api.Post("api/BrrowDoc/Create", new[] { Bill("BO-NONE", Line(1, "B1", 1, 1)) });

            Assert.False((bool)result["Success"]);
            Assert.Equal("单据不存在,单号：BO-NONE！", (string)result["Message"]);
        }

        [Fact]
        public void BrrowCreateForAnUnapprovedLoanAnswersItsMessage()
        {
            Loan(1804, (18041, "B1", 10));
            // With cHandler cleared, the loan no longer reads as approved.
            StandIn.Execute(Catalog, "UPDATE HY_DZ_BorrowOut SET cHandler = NULL WHERE ID = 1804");
            var result = Api.Post("api/BrrowDoc/Create", new[] { Bill("BO1804", Line(1, "B1", 1, 18041)) });

            Assert.False((bool)result["Success"]);
            Assert.Equal("单据未审核,单号：BO1804！", (string)result["Message"]);
        }

        [Fact]
        public void ReturnCreateWritesAReceiptFromTheLoanAndItsReturnedQuantities()
        {
            Loan(1802, (18021, "T1", 10), (18022, "T2", 8));
            var doc = Assert.Single(Data(Api.Post("api/ReturnDoc/Create", new[] { Bill("BO1802", Line(1, "T1", 4, 18021), Line(2, "T2", 8, 18022)) })));

            Assert.Equal("BO1802", (string)doc["SourceCode"]);
            AssertCreated(doc, "08", "OtherInCode", "其他入库", "借出借用单", "1|T1|4|18021", "2|T2|8|18022");
            // iQtyRK on the return lines rises from 0 to the received 4 and 8.
            Assert.Equal(new[] { "4", "8" }, Column("SELECT iQtyRK FROM HY_DZ_BorrowOutBacks WHERE ID = 1802 ORDER BY AutoID"));
            // No stock was seeded, so the receipt creates W18 rows of 4 and 8.
            Assert.Equal(new[] { 4m, 8m }, new[] { OnHand("W18", "T1"), OnHand("W18", "T2") });
        }

        [Fact]
        public void ReturnCreateForAnUnknownLoanWritesNothing()
        {
            Loan(1805, (18051, "T5", 10));
            var result = Api.Post("api/ReturnDoc/Create", new[] { Bill("BO1899", Line(1, "T5", 4, 18051)) });

            Assert.False((bool)result["Success"]);
            Assert.Equal("借出借用单不存在：BO1899", (string)result["Message"]);
            // UNION ALL makes the result empty only if there is neither a stock row nor a receipt
            // line for T5, so nothing was left half-written.
            Assert.Empty(Column("SELECT iQuantity FROM CurrentStock WHERE cInvCode = 'T5' UNION ALL SELECT AutoID FROM rdrecords08 WHERE cInvCode = 'T5'"));
        }

        [Fact]
        public void ReturnCreateWithABatchForAnItemWithoutBatchesAnswersItsMessage()
        {
            Loan(1803, (18031, "T3", 10));
            var line = Line(1, "T3", 1, 18031);
            // A batch on T3, whose item has no batches, is what triggers the rejection.
            line["BatchCode"] = "L1";
            var result = Api.Post("api/ReturnDoc/Create", new[] { Bill("BO1803", line) });

            Assert.False((bool)result["Success"]);
            Assert.Equal("该物料：T3未启用批次，请重新填写！", (string)result["Message"]);
            // No receipt head with the loan code was written.
            Assert.Empty(Column("SELECT ID FROM RdRecord08 WHERE cBusCode = 'BO1803'"));
        }

        // ---- approval (OtherInDoc.ConfirmRd08, OtherOutDoc.ConfirmRd09) ----

        private static JObject Approval(int id, bool todo = false)
        {
            // The body carries a single detail with DetailID 1 and Sequence 1, whatever lines the
            // document has, so Outcome gives one entry per approved document. UpdateTodoQuantity
            // is true only for the transfer approvals.
            return new JObject
            {
                ["WorkPoint"] = Catalog, ["User"] = "P18", ["MTime"] = DateTime.Now, ["ID"] = id.ToString(), ["UpdateStock"] = true,
                ["UpdateTodoQuantity"] = todo, ["details"] = new JArray(new JObject { ["DetailID"] = "1", ["Sequence"] = "1" })
            };
        }

        /// <summary>The approval's answer: the documents posted, each line marked with success or the message.</summary>
        private static string[] Outcome(JObject result)
        {
            // Flattens every document's detail results into "id|IsSuccess|Message". A success with
            // no message reads like "18101|True|". Because Data asserts Success first, a failure
            // reported here sits inside a call that succeeded overall.
            return Data(result).SelectMany(d => d["details"].Select(l => d["ID"] + "|" + l["IsSuccess"] + "|" + l["Message"])).ToArray();
        }

        [Fact]
        public void OtherInApproveSetsTheHandlerAndAddsTheStock()
        {
            // A1 appears on both receipts, so its stock should add up across them.
            Record("08", 18101, null, (181011, "A1", 2), (181012, "A2", 3));
            Record("08", 18102, null, (181021, "A1", 5));
            var result = Api.Post("api/OtherInDoc/Approve", new[] { Approval(18101), Approval(18102) });

            Assert.Equal(new[] { "18101|True|", "18102|True|" }, Outcome(result));
            // Approval must set both the handler and dnverifytime; the filter drops rows where the
            // verify time is still null.
            Assert.Equal(new[] { "18101|仓管员", "18102|仓管员" }, Column("SELECT ID, cHandler FROM RdRecord08 WHERE ID IN (18101, 18102) AND dnverifytime IS NOT NULL ORDER BY ID"));
            // A1 is 2 + 5 = 7 and A2 is 3, each created from no earlier stock row.
            Assert.Equal(new[] { 7m, 3m }, new[] { OnHand("W18", "A1"), OnHand("W18", "A2") });
        }

        [Fact]
        public void OtherInApproveOfAnApprovedReceiptAnswersItsMessage()
        {
            Record("08", 18103, null, (181031, "A3", 2));
            // Setting cHandler by hand makes the record look already approved.
            StandIn.Execute(Catalog, "UPDATE RdRecord08 SET cHandler = N'仓管员' WHERE ID = 18103");
            var result = Api.Post("api/OtherInDoc/Approve", new[] { Approval(18103) });

            // The refusal comes back on the document's line while the call itself succeeds.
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
            // 10 - 2 = 8 and 10 - 3 = 7.
            Assert.Equal(new[] { 8m, 7m }, new[] { OnHand("W18", "C1"), OnHand("W18", "C2") });
        }

        /// <summary>The other receipt or issue of a transfer order TV{id} approved today, and stock of its items expected in (08) or out (09).</summary>
        private static void FromTransfer(string type, int id, params (int autoId, string inv, decimal qty)[] lines)
        {
            // The transfer order carries only its code and today's verify date. The record is then
            // tied to it through cBusCode TV{id}.
            StandIn.Execute(Catalog, string.Format("INSERT INTO TransVouch (ID, cTVCode, dVerifyDate) VALUES ({0}, 'TV{0}', CONVERT(NVARCHAR(10), GETDATE(), 23))", id));
            Record(type, id, "TV" + id, lines);
            foreach (var l in lines)
            {
                // Each item gets 10 on hand plus the line quantity as expected stock: fInQuantity
                // for a receipt, fOutQuantity for an issue.
                Stock("W18", l.inv, 10);
                StandIn.Execute(Catalog, string.Format("UPDATE CurrentStock SET {0} = {1} WHERE cWhCode = 'W18' AND cInvCode = '{2}'", type == "08" ? "fInQuantity" : "fOutQuantity", l.qty, l.inv));
            }
        }

        [Fact]
        public void TwoStepTransferInApproveSetsTheHandlerAndTurnsTheExpectedStockIntoStock()
        {
            FromTransfer("08", 18301, (183011, "D1", 2), (183012, "D2", 3));
            // UpdateTodoQuantity is true, so approval also settles the expected quantity set up by
            // FromTransfer.
            var result = Api.Post("api/TwoStepTransferDocIn/Approve", new[] { Approval(18301, true) });

            Assert.Equal(new[] { "18301|True|" }, Outcome(result));
            Assert.Equal(new[] { "仓管员" }, Column("SELECT cHandler FROM RdRecord08 WHERE ID = 18301 AND dnverifytime IS NOT NULL"));
            // D1 becomes 10 + 2 = 12 with fInQuantity back to 0; D2 becomes 10 + 3 = 13.
            Assert.Equal(new[] { "D1|12|0", "D2|13|0" }, Column("SELECT cInvCode, iQuantity, fInQuantity FROM CurrentStock WHERE cWhCode = 'W18' AND cInvCode IN ('D1', 'D2') ORDER BY cInvCode"));
        }

        [Fact]
        public void TwoStepTransferOutApproveSetsTheHandlerAndTakesTheStockToBeIssued()
        {
            FromTransfer("09", 18401, (184011, "E1", 2), (184012, "E2", 3));
            var result = Api.Post("api/TwoStepTransferDocOut/Approve", new[] { Approval(18401, true) });

            Assert.Equal(new[] { "18401|True|" }, Outcome(result));
            Assert.Equal(new[] { "仓管员" }, Column("SELECT cHandler FROM RdRecord09 WHERE ID = 18401 AND dnverifytime IS NOT NULL"));
            // E1 becomes 10 - 2 = 8 and E2 becomes 10 - 3 = 7, with fOutQuantity cleared to 0.
            Assert.Equal(new[] { "E1|8|0", "E2|7|0" }, Column("SELECT cInvCode, iQuantity, fOutQuantity FROM CurrentStock WHERE cWhCode = 'W18' AND cInvCode IN ('E1', 'E2') ORDER BY cInvCode"));
        }

        [Fact]
        public void OtherOutApproveOfAMissingIssueAnswersItsMessage()
        {
            var result = Api.Post("api/OtherOutDoc/Approve", new[] { Approval(18299) });

            // An id with no record is reported on its line, and the call as a whole still
            // succeeds.
            Assert.Equal(new[] { "18299|False|单据ID：18299在U8中不存在！" }, Outcome(result));
        }

        // ---- transfers (TransferDoc) ----

        /// <summary>An open transfer order TV{id} from W18 to W18B: lines (autoID, item, quantity).</summary>
        private static void Transfer(int id, params (int autoId, string inv, decimal qty)[] lines)
        {
            // No verifier is set, which is what keeps the order open. Lines get irowno 1, 2, … in
            // the order given and a blank batch.
            StandIn.Execute(Catalog, string.Format("INSERT INTO TransVouch (ID, cTVCode, dTVDate, cOWhCode, cIWhCode, cODepCode, cIDepCode, cMaker) "
                + "VALUES ({0}, 'TV{0}', CONVERT(NVARCHAR(10), GETDATE(), 23), 'W18', 'W18B', 'D18', 'D18', N'仓管员')", id)
                + string.Concat(lines.Select((l, i) => string.Format(" INSERT INTO TransVouchs (autoID, ID, cTVCode, irowno, cInvCode, iTVQuantity, cTVBatch) "
                    + "VALUES ({0}, {1}, 'TV{1}', {2}, '{3}', {4}, '')", l.autoId, id, i + 1, l.inv, l.qty))));
        }

        /// <summary>
        /// ToDepCode copies FromDepCode. TACode stays null unless the transfer comes from a
        /// request.
        /// </summary>
        private static JObject TransferBill(string taCode, string fromDep, params JObject[] lines)
        {
            return new JObject
            {
                ["WorkPoint"] = Catalog, ["User"] = "P18", ["TACode"] = taCode, ["FromWHCode"] = "W18", ["ToWHCode"] = "W18B",
                ["FromDepCode"] = fromDep, ["ToDepCode"] = fromDep, ["UpdateStock"] = true, ["details"] = new JArray(lines)
            };
        }

        /// <summary>The other issue (09, from W18) or receipt (08, into W18B) of a transfer: its lines (row, item, quantity, transfer line).</summary>
        private static string[] Posted(string type, string tvCode)
        {
            // Exactly one record must carry the transfer code in cBusCode with source 调拨.
            var head = Column("SELECT ID, cWhCode, cBusType, cSource, cHandler FROM RdRecord" + type + " WHERE cBusCode = '" + tvCode + "' AND cSource = N'调拨'");
            var fields = Assert.Single(head).Split('|');
            // The issue must come from W18 as 调拨出库 and the receipt go into W18B as 调拨入库, both with
            // handler 仓管员.
            Assert.Equal((type == "09" ? "W18|调拨出库" : "W18B|调拨入库") + "|调拨|仓管员", string.Join("|", fields.Skip(1)));
            // iTrIds on each line holds the transfer line it came from.
            return Column("SELECT irowno, cInvCode, iQuantity, iTrIds FROM rdrecords" + type + " WHERE ID = " + fields[0] + " ORDER BY irowno");
        }

        /// <summary>The transfer order the answer lists: verified by 仓管员, its lines (row, item, quantity, request line) as stored.</summary>
        private static string AssertTransfer(JToken doc, params string[] lines)
        {
            string code = (string)doc["TransCode"];
            // Same four-digit-in-month code format that AssertCreated checks.
            Assert.Matches("^" + DateTime.Now.ToString("yyyyMM") + @"\d{4}$", code);
            Assert.Equal("仓管员", (string)doc["Checker"]);
            Assert.Equal(new[] { "W18|W18B|仓管员|仓管员" }, Column("SELECT cOWhCode, cIWhCode, cMaker, cVerifyPerson FROM TransVouch WHERE cTVCode = '" + code + "'"));
            // Answer lines are compared as "row|item|quantity|request line". A missing TADetailID
            // leaves the line ending in "|".
            Assert.Equal(lines, doc["details"].OrderBy(d => (int)d["Sequence"]).Select(d => d["Sequence"] + "|" + d["InvCode"] + "|" + (decimal)d["Quantity"] + "|" + d["TADetailID"]));
            // The stored lines must match the same strings; a NULL iTRIds also reads as empty.
            Assert.Equal(lines, Column("SELECT irowno, cInvCode, iTVQuantity, iTRIds FROM TransVouchs WHERE cTVCode = '" + code + "' ORDER BY irowno"));
            return code;
        }

        [Fact]
        public void OneStepTransferApproveVerifiesTheTransferAndMovesTheStock()
        {
            Transfer(18501, (185011, "F1", 2), (185012, "F2", 3));
            Stock("W18", "F1", 10);
            Stock("W18", "F2", 10);
            var result = Api.Post("api/OneStepTransferDocIn/Approve", new[] { Approval(18501) });

            Assert.Equal(new[] { "18501|True|" }, Outcome(result));
            Assert.Equal(new[] { "仓管员" }, Column("SELECT cVerifyPerson FROM TransVouch WHERE ID = 18501 AND dVerifyDate IS NOT NULL"));
            // The issue and the receipt both carry the transfer's own line ids 185011 and 185012.
            Assert.Equal(new[] { "1|F1|2|185011", "2|F2|3|185012" }, Posted("09", "TV18501"));
            Assert.Equal(new[] { "1|F1|2|185011", "2|F2|3|185012" }, Posted("08", "TV18501"));
            // W18 drops to 8 and 7 while W18B gains 2 and 3 from nothing.
            Assert.Equal(new[] { 8m, 7m, 2m, 3m }, new[] { OnHand("W18", "F1"), OnHand("W18", "F2"), OnHand("W18B", "F1"), OnHand("W18B", "F2") });
        }

        [Fact]
        public void OneStepTransferApproveOfAVerifiedTransferAnswersItsMessage()
        {
            Transfer(18502, (185021, "F3", 2));
            // With a verifier set, the order no longer counts as open.
            StandIn.Execute(Catalog, "UPDATE TransVouch SET cVerifyPerson = N'仓管员' WHERE ID = 18502");
            var result = Api.Post("api/OneStepTransferDocIn/Approve", new[] { Approval(18502) });

            Assert.Equal(new[] { "18502|False|调拨单ID：18502不是开立状态！" }, Outcome(result));
        }

        [Fact]
        public void OneStepTransferInCreateWritesAVerifiedTransferAndItsReceipt()
        {
            // No W18 stock is seeded; this endpoint only writes the receipt side.
            var doc = Assert.Single(Data(Api.Post("api/OneStepTransferDocIn/Create", new[] { TransferBill(null, "D18", Line(1, "G1", 2), Line(2, "G2", 3)) })));

            string code = AssertTransfer(doc, "1|G1|2|", "2|G2|3|");
            Assert.Equal(new[] { "D18|D18" }, Column("SELECT cODepCode, cIDepCode FROM TransVouch WHERE cTVCode = '" + code + "'"));
            Assert.Equal(2, Posted("08", code).Length);
            // No issue exists for the new transfer code.
            Assert.Empty(Column("SELECT ID FROM RdRecord09 WHERE cBusCode = '" + code + "' AND cSource = N'调拨'"));
            Assert.Equal(new[] { 2m, 3m }, new[] { OnHand("W18B", "G1"), OnHand("W18B", "G2") });
        }

        [Fact]
        public void OneStepNoTransferInCreateWritesAVerifiedTransferItsIssueAndReceipt()
        {
            Stock("W18", "H1", 10);
            Stock("W18", "H2", 10);
            // Both departments are null in this bill.
            var doc = Assert.Single(Data(Api.Post("api/OneStepNoTransferDocIn/Create", new[] { TransferBill(null, null, Line(1, "H1", 2), Line(2, "H2", 3)) })));

            string code = AssertTransfer(doc, "1|H1|2|", "2|H2|3|");
            Assert.Equal(2, Posted("09", code).Length);
            Assert.Equal(2, Posted("08", code).Length);
            Assert.Equal(new[] { 8m, 7m, 2m, 3m }, new[] { OnHand("W18", "H1"), OnHand("W18", "H2"), OnHand("W18B", "H1"), OnHand("W18B", "H2") });
        }

        [Fact]
        public void OneStepNoTransferInCreateWithoutUpdateStockLeavesBothWarehousesAlone()
        {
            Stock("W18", "H3", 10);
            var bill = TransferBill(null, null, Line(1, "H3", 2));
            // Turning off UpdateStock should still write the transfer but touch no stock.
            bill["UpdateStock"] = false;
            AssertTransfer(Assert.Single(Data(Api.Post("api/OneStepNoTransferDocIn/Create", new[] { bill }))), "1|H3|2|");

            // Only the seeded W18 row of 10 remains, and no W18B row was created.
            Assert.Equal(new[] { "W18|10" }, Column("SELECT cWhCode, iQuantity FROM CurrentStock WHERE cInvCode = 'H3'"));
        }

        [Fact]
        public void OneStepTransferCreateFromARequestWritesTheTransferAndTheTransferredQuantities()
        {
            StandIn.Execute(Catalog, @"INSERT INTO ST_AppTransVouch (ID, cTVCode, cODepCode, cIDepCode, cORdCode, cIRdCode) VALUES (18701, 'TA18701', 'D18', 'D18', '43', '44');
INSERT INTO ST_AppTransVouchs (autoID, ID, irowno, cInvCode, iTVQuantity, iTvSumQuantity, iMPoIds) VALUES (187011, 18701, 1, 'K1', 5, 1, 187011), (187012, 18701, 2, 'K2', 5, 0, NULL);
INSERT INTO mom_moallocate (AllocateId, MoDId, InvCode, Qty, TransQty) VALUES (187011, 18701, 'K1', 5, 0);");
            Stock("W18", "K1", 10);
            Stock("W18", "K2", 10);
            var line1 = Line(1, "K1", 2);
            // TADetailID ties each posted line to its request line.
            line1["TADetailID"] = "187011";
            var line2 = Line(2, "K2", 3);
            line2["TADetailID"] = "187012";
            var doc = Assert.Single(Data(Api.Post("api/OneStepTransferDoc/Create", new[] { TransferBill("TA18701", null, line1, line2) })));

            string code = AssertTransfer(doc, "1|K1|2|187011", "2|K2|3|187012");
            Assert.Equal("TA18701", (string)doc["TACode"]);
            // Departments and receive/send codes 43 and 44 are taken from the request, and the
            // request code is recorded on the transfer.
            Assert.Equal(new[] { "D18|D18|43|44|TA18701" }, Column("SELECT cODepCode, cIDepCode, cORdCode, cIRdCode, cTranRequestCode FROM TransVouch WHERE cTVCode = '" + code + "'"));
            // Transferred totals become 1 + 2 = 3 and 0 + 3 = 3.
            Assert.Equal(new[] { "3", "3" }, Column("SELECT iTvSumQuantity FROM ST_AppTransVouchs WHERE ID = 18701 ORDER BY autoID"));
            // Only the linked allocate row moves, from 0 to K1's 2.
            Assert.Equal(new[] { "2" }, Column("SELECT TransQty FROM mom_moallocate WHERE AllocateId = 187011"));
            Assert.Equal(2, Posted("09", code).Length);
            Assert.Equal(2, Posted("08", code).Length);
            Assert.Equal(new[] { 8m, 7m, 2m, 3m }, new[] { OnHand("W18", "K1"), OnHand("W18", "K2"), OnHand("W18B", "K1"), OnHand("W18B", "K2") });
        }

        // ---- form conversion (CreateAssemVouch) and disassembly (DisassemblyDoc) ----

        private static JObject SlipLine(int sequence, string type, string inv, string wh, decimal qty)
        {
            // Builds on Line. GroupNO "1" puts the before and after lines in one group, Type marks
            // the side, and each line names its own warehouse.
            var line = Line(sequence, inv, qty);
            line["GroupNO"] = "1";
            line["Type"] = type;
            line["WHCode"] = wh;
            return line;
        }

        private static JObject Conversion(params JObject[] lines)
        {
            // Stock leaves OutWhCode and goes into InWhCode. cMemo comes back as cAVMemo on the
            // slip.
            return new JObject
            {
                ["WorkPoint"] = Catalog, ["User"] = "P18", ["MTime"] = DateTime.Now, ["DepCode"] = "D18", ["cMemo"] = "改制",
                ["OutWhCode"] = "W18", ["InWhCode"] = "W18B", ["UpdateStock"] = true, ["details"] = new JArray(lines)
            };
        }

        [Fact]
        public void ConversionCreateWritesTheSlipItsIssueAndReceiptAndMovesTheStock()
        {
            Stock("W18", "M1", 10);
            var doc = Assert.Single(Data(Api.Post("api/MorphologicalTransformationDoc/Create", new[] { Conversion(
                SlipLine(1, "转换前", "M1", "W18", 4), SlipLine(2, "转换后", "M2", "W18B", 4)) })));

            string code = (string)doc["MTCode"];
            Assert.Matches("^" + DateTime.Now.ToString("yyyyMM") + @"\d{4}$", code);
            // The slip head carries in code 45 and out code 46, matching the seeded styles, with
            // maker and verifier both 仓管员.
            Assert.Equal(new[] { "D18|45|46|仓管员|仓管员|改制" }, Column("SELECT cDepCode, cIRdCode, cORdCode, cMaker, cVerifyPerson, cAVMemo FROM AssemVouch WHERE cAVCode = '" + code + "'"));
            // Slip line ids in Sequence order, which the issue and receipt lines must point back
            // to.
            var lines = doc["details"].OrderBy(d => (int)d["Sequence"]).Select(d => (int)d["DetailID"]).ToArray();
            Assert.Equal(new[] { "1|转换前|M1|W18|4", "2|转换后|M2|W18B|4" },
                Column("SELECT irowno, bAVType, cInvCode, cWhCode, iAVQuantity FROM AssemVouchs WHERE cAVCode = '" + code + "' ORDER BY irowno"));
            // The issue takes M1 out of W18 against the first slip line.
            Assert.Equal(new[] { "W18|转换出库|形态转换|46|M1|4|" + lines[0] },
                Column("SELECT a.cWhCode, a.cBusType, a.cSource, a.cRdCode, b.cInvCode, b.iQuantity, b.iTrIds FROM RdRecord09 a JOIN rdrecords09 b ON a.ID = b.ID WHERE a.cBusCode = '" + code + "' AND a.cSource = N'形态转换'"));
            // The receipt puts M2 into W18B against the second slip line.
            Assert.Equal(new[] { "W18B|转换入库|形态转换|45|M2|4|" + lines[1] },
                Column("SELECT a.cWhCode, a.cBusType, a.cSource, a.cRdCode, b.cInvCode, b.iQuantity, b.iTrIds FROM RdRecord08 a JOIN rdrecords08 b ON a.ID = b.ID WHERE a.cBusCode = '" + code + "' AND a.cSource = N'形态转换'"));
            // M1 is 10 - 4 = 6, and M2 is 4 from no earlier row.
            Assert.Equal(new[] { 6m, 4m }, new[] { OnHand("W18", "M1"), OnHand("W18B", "M2") });
        }

        [Fact]
        public void ConversionCreateOfAnItemWithoutStockAnswersItsMessage()
        {
            // M3 has no CurrentStock row at all, which produces the message.
            var result = Api.Post("api/MorphologicalTransformationDoc/Create", new[] { Conversion(
                SlipLine(1, "转换前", "M3", "W18", 1), SlipLine(2, "转换后", "M2", "W18B", 1)) });

            Assert.False((bool)result["Success"]);
            Assert.Equal("物料:M3在现存量表中不存在!", (string)result["Message"]);
        }

        /// <summary>
        /// An open disassembly slip AV{id}: line {id}1 taken out of W18 on an open other issue,
        /// lines {id}2 and {id}3 put into W18B on an open other receipt.
        /// </summary>
        private static void Disassembly(int id, string outInv, decimal outQty, string inInv1, decimal inQty1, string inInv2, decimal inQty2)
        {
            // Line ids are the id followed by a digit, so 18901 gives 189011, 189012 and 189013.
            // The issue and the receipt use the slip's own id and have no handler, so both are
            // open. Each record line points back to its slip line through iTrIds.
            StandIn.Execute(Catalog, string.Format(@"
INSERT INTO AssemVouch (ID, cAVCode, cVouchType, dAVDate, cMaker, dnmaketime) VALUES ({0}, 'AV{0}', '14', CONVERT(NVARCHAR(10), GETDATE(), 23), N'仓管员', GETDATE());
INSERT INTO AssemVouchs (autoID, ID, cAVCode, cInvCode, iAVQuantity) VALUES ({0}1, {0}, 'AV{0}', '{1}', {2}), ({0}2, {0}, 'AV{0}', '{3}', {4}), ({0}3, {0}, 'AV{0}', '{5}', {6});
INSERT INTO RdRecord09 (ID, cBusCode, cBusType, cWhCode, dDate) VALUES ({0}, 'AV{0}', N'拆卸出库', 'W18', GETDATE());
INSERT INTO rdrecords09 (AutoID, ID, cInvCode, iQuantity, iTrIds, cBatch, cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10)
    VALUES ({0}1, {0}, '{1}', {2}, {0}1, '', '', '', '', '', '', '', '', '', '', '');
INSERT INTO RdRecord08 (ID, cBusCode, cBusType, cWhCode, dDate) VALUES ({0}, 'AV{0}', N'拆卸入库', 'W18B', GETDATE());
INSERT INTO rdrecords08 (AutoID, ID, cInvCode, iQuantity, iTrIds, cBatch, cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10)
    VALUES ({0}2, {0}, '{3}', {4}, {0}2, '', '', '', '', '', '', '', '', '', '', ''), ({0}3, {0}, '{5}', {6}, {0}3, '', '', '', '', '', '', '', '', '', '', '');",
                id, outInv, outQty, inInv1, inQty1, inInv2, inQty2));
        }

        [Fact]
        public void DisassemblyApproveVerifiesTheSlipItsIssueAndReceiptAndMovesTheStock()
        {
            Disassembly(18901, "N1", 1, "N2", 2, "N3", 3);
            Stock("W18", "N1", 5);
            // This body has no details; the ID alone names the slip.
            var result = Api.Post("api/DisassemblyDoc/Approve", new[] { new { WorkPoint = Catalog, User = "P18", MTime = DateTime.Now, ID = "18901", UpdateStock = true } });

            Assert.True((bool)result["Success"], (string)result["Message"]);
            Assert.Equal(new[] { "仓管员" }, Column("SELECT cVerifyPerson FROM AssemVouch WHERE ID = 18901 AND dVerifyDate IS NOT NULL"));
            // The issue and the receipt are both approved together with the slip.
            Assert.Equal(new[] { "仓管员|仓管员" }, Column("SELECT a.cHandler, b.cHandler FROM RdRecord09 a, RdRecord08 b WHERE a.ID = 18901 AND b.ID = 18901"));
            // N1 is 5 - 1 = 4, while N2 and N3 are created in W18B at 2 and 3.
            Assert.Equal(new[] { 4m, 2m, 3m }, new[] { OnHand("W18", "N1"), OnHand("W18B", "N2"), OnHand("W18B", "N3") });
            // Only the two receipt lines appear in IA_ST_UnAccountVouch08, tagged 拆卸入库.
            Assert.Equal(new[] { "189012|拆卸入库", "189013|拆卸入库" }, Column("SELECT IDSUN, cBustypeUN FROM IA_ST_UnAccountVouch08 WHERE IDUN = 18901 ORDER BY IDSUN"));
        }

        [Fact]
        public void DisassemblyApproveOfAMissingSlipAnswersItsMessage()
        {
            var result = Api.Post("api/DisassemblyDoc/Approve", new[] { new { WorkPoint = Catalog, User = "P18", MTime = DateTime.Now, ID = "18999", UpdateStock = true } });

            Assert.False((bool)result["Success"]);
            // Unlike the line-level approvals above, a missing slip fails the whole call.
            Assert.Equal("单据ID：18999在U8中不存在！", (string)result["Message"]);
        }

        // ---- approval of receipts, backflush issues and other receipts (RD1011) ----

        [Fact]
        public void Rd1011ApproveSetsTheHandlerOfEachKindAndChangesTheStock()
        {
            // Ids 19001, 19002 and 19003 are matched below by position with the types 入库, 倒冲 and
            // 其他入.
            Record("10", 19001, null, (190011, "Q1", 2));
            Record("11", 19002, null, (190021, "Q2", 3));
            Record("08", 19003, null, (190031, "Q3", 4));
            Stock("W18", "Q1", 0);
            // Q1 has nothing on hand but 2 expected in, which 入库 approval is meant to turn into
            // stock.
            StandIn.Execute(Catalog, "UPDATE CurrentStock SET fInQuantity = 2 WHERE cWhCode = 'W18' AND cInvCode = 'Q1'");
            Stock("W18", "Q2", 10);
            var result = Api.Post("api/Rd1011/Approve", new[] { "入库", "倒冲", "其他入" }.Select((type, i) => new {
                WorkPoint = Catalog, User = "P18", MTime = DateTime.Now, ID = (19001 + i).ToString(), Type = type, UpdateStock = true, UpdateTodoQuantity = type == "入库" }));

            Assert.True((bool)result["Success"], (string)result["Message"]);
            Assert.Equal(new[] { "仓管员|仓管员|仓管员" }, Column("SELECT a.cHandler, b.cHandler, c.cHandler FROM rdrecord10 a, rdrecord11 b, RdRecord08 c "
                + "WHERE a.ID = 19001 AND b.ID = 19002 AND c.ID = 19003 AND a.dnverifytime IS NOT NULL AND b.dnverifytime IS NOT NULL AND c.dnverifytime IS NOT NULL"));
            // Q1 becomes 2 with its expected 2 cleared, Q2 becomes 10 - 3 = 7, and Q3 becomes 4
            // from no earlier row. The last column adds the expected in and out quantities and
            // must be 0 for all three.
            Assert.Equal(new[] { "Q1|2|0", "Q2|7|0", "Q3|4|0" }, Column("SELECT cInvCode, iQuantity, ISNULL(fInQuantity, 0) + ISNULL(fOutQuantity, 0) FROM CurrentStock WHERE cWhCode = 'W18' AND cInvCode IN ('Q1', 'Q2', 'Q3') ORDER BY cInvCode"));
        }

        [Fact]
        public void Rd1011ApproveOfAnApprovedReceiptAnswersItsMessage()
        {
            Record("10", 19004, null, (190041, "Q4", 1));
            // With cHandler set, the receipt reads as already approved.
            StandIn.Execute(Catalog, "UPDATE rdrecord10 SET cHandler = N'仓管员' WHERE ID = 19004");
            var result = Api.Post("api/Rd1011/Approve", new[] { new { WorkPoint = Catalog, User = "P18", MTime = DateTime.Now, ID = "19004", Type = "入库", UpdateStock = true } });

            Assert.False((bool)result["Success"]);
            // Here the refusal fails the whole call rather than a single line.
            Assert.Equal("单据ID：19004不是开立状态！", (string)result["Message"]);
        }

        // ---- items (CreateInventory) ----

        private static JObject Item(string code, string group, string unit)
        {
            // Fixed attributes for every item. A null unit is passed through as it is.
            return new JObject
            {
                ["WorkPoint"] = Catalog, ["cInvCode"] = code, ["cInvName"] = "物料" + code, ["cInvCCode"] = "01", ["cInvStd"] = "规格", ["cGroupCode"] = group,
                ["cInvDepCode"] = "D18", ["cComUnitCode"] = unit, ["cDefWareHouse"] = "W18", ["iPlanDefault"] = 1, ["iInvAdvance"] = 3, ["bSale"] = true,
                ["bPurchase"] = true, ["bSelf"] = false, ["bComsume"] = true, ["fSupplyMulti"] = 1, ["fMinSupply"] = 1, ["iSafeNum"] = 5, ["bProxyForeign"] = false,
                ["iTopSum"] = 100, ["iLowSum"] = 1, ["bInvBatch"] = false, ["fMaxSupply"] = 50, ["bFree1"] = ""
            };
        }

        [Fact]
        public void CreateInventoryWritesTheItemsTheirSubRowsAndParts()
        {
            // Group 001 is type 0 with the single unit PCS18. Group G18 is type 1 with main unit
            // BOX18 and PCK18 at rate 12.
            StandIn.Execute(Catalog, @"INSERT INTO ComputationGroup (cGroupCode, iGroupType) VALUES ('001', 0), ('G18', 1);
INSERT INTO ComputationUnit (cComunitCode, cGroupCode, bMainUnit, iChangRate) VALUES ('PCS18', '001', 1, 1), ('BOX18', 'G18', 1, 1), ('PCK18', 'G18', 0, 12);");
            // INV1802 is sent without a unit.
            var result = Api.Post("api/CreateInventory/Create", new[] { Item("INV1801", "001", "PCS18"), Item("INV1802", "G18", null) });

            Assert.True((bool)result["Success"], (string)result["Message"]);
            Assert.Equal(new[] { "INV1801|物料INV1801", "INV1802|物料INV1802" },
                JObject.Parse((string)result["Data"])["Table"].Select(r => r["cInvCode"] + "|" + r["cInvName"]).OrderBy(x => x));
            // INV1801 keeps PCS18 and has no auxiliary unit. INV1802 gets G18's main unit BOX18
            // and PCK18 as auxiliary.
            Assert.Equal(new[] { "INV1801|0|001|PCS18||True|01|W18", "INV1802|1|G18|BOX18|PCK18|True|01|W18" },
                Column("SELECT cInvCode, iGroupType, cGroupCode, cComUnitCode, ISNULL(cCAComUnitCode, ''), bPurchase, cInvCCode, cDefWareHouse FROM Inventory WHERE cInvCode IN ('INV1801', 'INV1802') ORDER BY cInvCode"));
            // Each new item also gets one Inventory_Sub row under its own code.
            Assert.Equal(new[] { "INV1801", "INV1802" }, Column("SELECT cInvSubCode FROM Inventory_Sub WHERE cInvSubCode IN ('INV1801', 'INV1802') ORDER BY cInvSubCode"));
            var parts = Column("SELECT InvCode, PartId FROM bas_part WHERE InvCode IN ('INV1801', 'INV1802') ORDER BY InvCode");
            Assert.Equal(new[] { "INV1801", "INV1802" }, parts.Select(p => p.Split('|')[0]));
            // The PartIds are consecutive, with INV1801's one below INV1802's.
            Assert.Equal(parts[0].Split('|')[1], (int.Parse(parts[1].Split('|')[1]) - 1).ToString());
        }

        [Fact]
        public void CreateInventoryOfAnExistingItemAnswersItsMessage()
        {
            // A bare Inventory row is enough for the code to count as existing.
            StandIn.Execute(Catalog, "INSERT INTO Inventory (cInvCode) VALUES ('INV1803')");
            var result = Api.Post("api/CreateInventory/Create", new[] { Item("INV1803", "001", "PCS18") });

            Assert.False((bool)result["Success"]);
            Assert.Equal("料品已存在,料号：INV1803！", (string)result["Message"]);
        }
    }
}
