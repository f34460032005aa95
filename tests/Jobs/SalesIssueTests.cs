/*
 * Drives the sales issue and red-note routes over HTTP against catalog UFDATA_017_2024 and checks
 * the rows they leave behind. Seed helpers write deliveries, sales orders, stock and finished
 * issue documents straight into the database. Request builders shape the JSON that the routes
 * read. Rows flattens query results to text so that a test can compare whole rows at once. Each
 * test takes its own delivery number, so its rows never meet another test's. The class shares the
 * xUnit collection "StandIn" with the order tests, so xUnit runs those tests one at a time.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrilaTro.Tests
{
    /// <summary>
    /// Sales issues (销售出库单, rdrecord32) made from delivery notes and their red notes made from
    /// return deliveries, run as a client runs them on catalog UFDATA_017_2024. Each test makes its
    /// own delivery (DLID n), sales order, items (An, Bn) and documents; the person, warehouse,
    /// customer, voucher and category rows are seeded once.
    /// </summary>
    [Collection("StandIn")]
    public class SalesIssueTests
    {
        /// <summary>
        /// Every StandIn and Api call uses this catalog, and every request sends it as WorkPoint,
        /// so the seeds and the service work on one database.
        /// </summary>
        private const string Cat = "UFDATA_017_2024";
        /// <summary>
        /// The MTime sent with requests. It lies before the 2024-05-02 make time of seeded
        /// documents, so Get finds them. The unchanged-red-note test sends a later time instead.
        /// </summary>
        private const string Since = "2024-01-01T00:00:00";

        /// <summary>
        /// A static constructor runs once, before the class is first used, so these shared rows go
        /// in once. Tests expect the name of P17 (王销售) as maker and approver, and DEF_ID 39 as the
        /// issue's VT_ID.
        /// </summary>
        static SalesIssueTests()
        {
            StandIn.Execute(Cat, @"
                INSERT INTO Person (cPersonCode, cPersonName, cDepCode) VALUES ('P17', N'王销售', 'D17')
                INSERT INTO Warehouse (cWhCode, cWhName) VALUES ('W17', N'成品库')
                INSERT INTO Customer (cCusCode, cCusName) VALUES ('C17', N'客户甲')
                INSERT INTO Vouchers (CardNumber, CardName, DEF_ID) VALUES ('0303', N'销售出库单', 39)
                INSERT INTO Rd_Style (cRdCode, cRdName, bRdFlag) VALUES ('21', N'销售出库', 0)
                INSERT INTO AccInformation (cSysID, cName, cValue) VALUES ('ST', 'BSAcreat', 'TRUE')");
        }

        /// <summary>
        /// Delivery DLn (DLID n, 普通销售, customer C17) of sales order SOn: lines n*10+1 (An, q1) and
        /// n*10+2 (Bn, q2) with batch as given, on order lines n*10+1 and n*10+2; 100 of An and Bn
        /// in stock in W17 (in that batch). Negative quantities make a return delivery.
        /// </summary>
        private static void SeedDelivery(int n, decimal q1, decimal q2, string batch = "")
        {
            // Template for one stock row: {0} is the item and {1} the batch. On-hand is 100 and
            // every in and out counter is 0; Stock reads back the batch, on-hand, out and in
            // values.
            string stock = "INSERT INTO CurrentStock (cWhCode, cInvCode, ItemId, cBatch, cVMIVenCode, cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10, "
                + "iQuantity, iNum, fOutQuantity, fOutNum, fInQuantity, fInNum, fTransInQuantity, fTransInNum, fTransOutQuantity, fTransOutNum) "
                + "VALUES ('W17', '{0}', 0, '{1}', '', '', '', '', '', '', '', '', '', '', '', 100, 0, 0, 0, 0, 0, 0, 0, 0, 0)\r\n";
            StandIn.Execute(Cat, string.Format(stock, "A" + n, batch) + string.Format(stock, "B" + n, batch) + string.Format(@"
                INSERT INTO DispatchList (DLID, cDLCode, cBusType, cSTCode, cDepCode, cPersonCode, cCusCode, cMemo) VALUES ({0}, 'DL{0}', N'普通销售', '01', 'D17', 'P17', 'C17', N'发货')
                INSERT INTO DispatchLists (AutoID, DLID, iDLsID, iSOsID, cInvCode, iQuantity, fOutQuantity, cBatch, cordercode)
                VALUES ({0}1, {0}, {0}1, {0}1, 'A{0}', {1}, 0, '{3}', 'SO{0}'), ({0}2, {0}, {0}2, {0}2, 'B{0}', {2}, 0, '{3}', 'SO{0}')
                INSERT INTO SO_SOMain (ID, cSOCode) VALUES ({0}, 'SO{0}')
                INSERT INTO SO_SODetails (iSOsID, ID, iRowNo, foutquantity) VALUES ({0}1, {0}, 1, 0), ({0}2, {0}, 2, 0)", n, q1, q2, batch));
        }

        /// <summary>
        /// Issue document id (code SSid, made by 王销售, W17) of delivery n: lines id*10+1 (An, q1)
        /// and id*10+2 (Bn, q2) on the delivery's lines; negative quantities make a red note.
        /// </summary>
        private static void SeedIssueDoc(int id, int n, decimal q1, decimal q2)
        {
            // cBusCode holds the delivery code DLn, while cDLCode holds n itself, the DLID. Each
            // line's iDLsID ties it to delivery line n1 or n2.
            StandIn.Execute(Cat, string.Format(@"
                INSERT INTO rdrecord32 (ID, bRdFlag, cVouchType, cBusType, cSource, cBusCode, cWhCode, cCode, cRdCode, cCusCode, cDLCode, cMaker, dnmaketime)
                VALUES ({0}, 0, '32', N'普通销售', N'发货单', 'DL{1}', 'W17', 'SS{0}', '21', 'C17', {1}, N'王销售', '2024-05-02')
                INSERT INTO rdrecords32 (AutoID, ID, cInvCode, iQuantity, iDLsID, irowno, iRSRowNO)
                VALUES ({0}1, {0}, 'A{1}', {2}, {1}1, 1, 1), ({0}2, {0}, 'B{1}', {3}, {1}2, 2, 2)", id, n, q1, q2));
        }

        /// <summary>A document on delivery n; lines name their delivery line under lineKey.</summary>
        private static JObject Bill(int n, string codeKey, params JObject[] lines)
        {
            // codeKey is SDNCode for issues and SDNRTCode for red notes. Both flags are true, so
            // the service moves stock and the quantities out, which the tests then read.
            return new JObject
            {
                [codeKey] = "DL" + n, ["WHCode"] = "W17", ["User"] = "P17", ["MTime"] = Since, ["WorkPoint"] = Cat,
                ["UpdateStock"] = true, ["UpdateTodoQuantity"] = true, ["details"] = new JArray(lines)
            };
        }

        /// <summary>
        /// Sequence is the last digit of the delivery line: 12 gives "2". LogIds becomes "log12",
        /// which the Create tests find in cDefine33.
        /// </summary>
        private static JObject Line(string lineKey, string inv, decimal quantity, int deliveryLine, string batch = "")
        {
            var line = new JObject
            {
                ["Sequence"] = (deliveryLine % 10).ToString(), ["InvCode"] = inv, ["Quantity"] = quantity, ["Amount"] = 0,
                [lineKey] = deliveryLine.ToString(), ["ProjectCode"] = "", ["BatchCode"] = batch, ["LogIds"] = "log" + deliveryLine
            };
            // All ten free items are sent blank, matching the blank free items of the seeded stock
            // rows.
            for (int i = 1; i <= 10; i++) line["cFree" + i] = "";
            return line;
        }

        /// <summary>
        /// The request shape for Approve and Delete, with the document ID sent as text.
        /// </summary>
        private static object Doc(int id)
        {
            return new { ID = id.ToString(), User = "P17", MTime = Since, WorkPoint = Cat };
        }

        /// <summary>The rows of a query, each as its values joined by |, decimals without trailing zeros.</summary>
        private static string[] Rows(string sql)
        {
            // Decimals print without trailing zeros, so 4.000000 gives "4" and -3 gives "-3".
            // DBNull prints as empty, so a blank batch leaves Stock rows starting with "|".
            return Api.Query(Cat, sql).Rows.Cast<DataRow>()
                .Select(r => string.Join("|", r.ItemArray.Select(v => v is decimal ? ((decimal)v).ToString("0.######") : v.ToString())))
                .ToArray();
        }

        private static JObject Ok(string route, object documents)
        {
            // Ok checks only the response's top-level Success. Callers check each document's
            // IsSuccess themselves, because one document can fail inside a successful response.
            JObject result = Api.Post(route, documents);
            // The failure message carries the route and the whole response.
            Assert.True((bool)result["Success"], route + ": " + result);
            return result;
        }

        /// <summary>The header ID and the highest line ID given last (UA_Identity of account 017, rd).</summary>
        private static int[] LastIds()
        {
            return Rows("SELECT iFatherId, iChildId FROM UFSystem..UA_Identity WHERE cAcc_Id = '017' AND cVouchType = 'rd'")[0].Split('|').Select(int.Parse).ToArray();
        }

        private static string[] Stock(int n)
        {
            // Ordered by item and then batch, so the A row comes before the B row.
            return Rows("SELECT cBatch, iQuantity, fOutQuantity, fInQuantity FROM CurrentStock WHERE cWhCode = 'W17' AND cInvCode IN ('A" + n + "', 'B" + n + "') ORDER BY cInvCode, cBatch");
        }

        // ---- sales issues ----

        [Fact]
        public void CreateWritesTheIssueTakesTheStockAndCountsTheQuantitiesOut()
        {
            SeedDelivery(1, 10, 20);

            JObject result = Ok("api/SalesShipmentDoc/Create", new[] { Bill(1, "SDNCode", Line("SDNDetailID", "A1", 4, 11), Line("SDNDetailID", "B1", 6, 12)) });

            // Data is JSON text holding one result per bill sent.
            var doc = (JObject)JArray.Parse((string)result["Data"]).Single();
            int[] ids = LastIds();
            Assert.True((bool)doc["IsSuccess"], doc.ToString());
            Assert.Equal(DateTime.Now.ToString("yyyyMM"), ((string)doc["SSDCode"]).Substring(0, 6));
            // Department, person and sale type come from the delivery, VT_ID 39 comes from the
            // Vouchers seed, and cDLCode 1 is the DLID.
            Assert.Equal(new[] { ids[0] + "|" + doc["SSDCode"] + "|32|普通销售|发货单|DL1|W17|21|D17|P17|01|C17|1|王销售|39" },
                Rows("SELECT ID, cCode, cVouchType, cBusType, cSource, cBusCode, cWhCode, cRdCode, cDepCode, cPersonCode, cSTCode, cCusCode, cDLCode, cMaker, VT_ID FROM rdrecord32 WHERE cBusCode = 'DL1'"));
            Assert.Equal(new[] { ids[1] + "|1|A1|4|11|DL1|SO1|1|log11", (ids[1] - 1) + "|2|B1|6|12|DL1|SO1|2|log12" },
                Rows("SELECT AutoID, irowno, cInvCode, iQuantity, iDLsID, cbdlcode, csocode, isoseq, cDefine33 FROM rdrecords32 WHERE ID = " + ids[0] + " ORDER BY irowno"));
            Assert.Equal(new[] { "A1|4|11", "B1|6|12" }, doc["details"].Select(d => d["InvCode"] + "|" + (decimal)d["Quantity"] + "|" + d["SDNDetailID"]).OrderBy(x => x));
            // Both the delivery lines and the order lines go from 0 to 4 and 6.
            Assert.Equal(new[] { "4|4", "6|6" }, Rows("SELECT a.fOutQuantity, b.foutquantity FROM DispatchLists a JOIN SO_SODetails b ON a.iSOsID = b.iSOsID WHERE a.DLID = 1 ORDER BY a.AutoID"));
            Assert.Equal(new[] { "SA" }, Rows("SELECT cSaleOut FROM DispatchList WHERE DLID = 1"));
            // On-hand falls from 100 to 96 and 94. fOutQuantity is expected as the negative of the
            // quantity taken, and fInQuantity stays 0.
            Assert.Equal(new[] { "|96|-4|0", "|94|-6|0" }, Stock(1));
        }

        [Fact]
        public void CreateOfMoreThanTheDeliveryLeftIsAnsweredAsFailedAndWritesNothing()
        {
            SeedDelivery(2, 10, 20);
            StandIn.Execute(Cat, "UPDATE DispatchLists SET fOutQuantity = 8 WHERE AutoID = 21");

            // Ok still passes, because the refusal comes back inside the single document result.
            JObject result = Ok("api/SalesShipmentDoc/Create", new[] { Bill(2, "SDNCode", Line("SDNDetailID", "A2", 3, 21)) });

            var doc = (JObject)JArray.Parse((string)result["Data"]).Single();
            Assert.Equal("False|出库数量超过发货单表体发货数量！", doc["IsSuccess"] + "|" + doc["Message"]);
            Assert.Empty(Rows("SELECT ID FROM rdrecord32 WHERE cBusCode = 'DL2'"));
        }

        [Fact]
        public void MFCreateWritesOneIssuePerDelivery()
        {
            SeedDelivery(3, 10, 20);
            SeedDelivery(4, 10, 20);

            // The MF route takes both bills in one post and answers with one code for each.
            JObject result = Ok("api/SalesShipmentDocMF/Create", new[]
            {
                Bill(3, "SDNCode", Line("SDNDetailID", "A3", 1, 31), Line("SDNDetailID", "B3", 2, 32)),
                Bill(4, "SDNCode", Line("SDNDetailID", "A4", 3, 41), Line("SDNDetailID", "B4", 4, 42))
            });

            var docs = JArray.Parse((string)result["Data"]);
            Assert.Equal(new[] { "DL3|A3|1", "DL3|B3|2", "DL4|A4|3", "DL4|B4|4" }, docs.SelectMany(d =>
                Rows("SELECT a.cBusCode, b.cInvCode, b.iQuantity FROM rdrecord32 a JOIN rdrecords32 b ON a.ID = b.ID WHERE a.cCode = '" + d["SSDCode"] + "' ORDER BY b.irowno")));
            Assert.Equal(new[] { "1", "2", "3", "4" }, Rows("SELECT fOutQuantity FROM DispatchLists WHERE DLID IN (3, 4) ORDER BY AutoID"));
        }

        [Fact]
        public void ShipDocCreateOfABatchDeliveryTakesTheStockOfTheBatch()
        {
            SeedDelivery(5, 10, 20, "B05");

            JObject result = Ok("api/SalesShipDoc/Create", new[] { Bill(5, "SDNCode", Line("SDNDetailID", "A5", 2, 51, "B05"), Line("SDNDetailID", "B5", 3, 52, "B05")) });

            string code = (string)JArray.Parse((string)result["Data"]).Single()["SSDCode"];
            Assert.Equal(new[] { "A5|2|B05", "B5|3|B05" },
                Rows("SELECT b.cInvCode, b.iQuantity, b.cBatch FROM rdrecord32 a JOIN rdrecords32 b ON a.ID = b.ID WHERE a.cCode = '" + code + "' ORDER BY b.irowno"));
            // Stock is taken from the B05 rows: 100 − 2 = 98 and 100 − 3 = 97.
            Assert.Equal(new[] { "B05|98|-2|0", "B05|97|-3|0" }, Stock(5));
        }

        [Fact]
        public void GetReturnsTheLinesOfTheIssuesAsked()
        {
            SeedDelivery(6, 10, 20);
            SeedIssueDoc(1061, 6, 2, 3);
            SeedIssueDoc(1062, 6, 4, 5);

            JObject result = Ok("api/SalesShipmentDoc/Get", new[] { "SS1061", "SS1062" }.Select(c => new { SSDCode = c, User = "P17", MTime = Since, WorkPoint = Cat }));

            // AutoID 10611 comes from joining 1061 and 1. cordercode comes from the delivery line,
            // and the names come from the seeded customer and warehouse.
            Assert.Equal(new[] { "SS1061|10611|2|61|SO6|客户甲|成品库", "SS1061|10612|3|62|SO6|客户甲|成品库", "SS1062|10621|4|61|SO6|客户甲|成品库", "SS1062|10622|5|62|SO6|客户甲|成品库" },
                JArray.Parse((string)result["Data"]).Select(r => string.Join("|", r["cCode"], r["AutoID"], (decimal)r["iQuantity"], r["iDLsID"], r["cordercode"], r["cCusName"], r["cWhName"])));
        }

        [Fact]
        public void ApproveSetsTheApprover()
        {
            SeedDelivery(7, 10, 20);
            SeedIssueDoc(1071, 7, 2, 3);

            Ok("api/SalesShipmentDoc/Approve", new[] { Doc(1071) });

            // The approver is the name of the requesting person P17, and both approval times are
            // set.
            Assert.Equal(new[] { "王销售|True|True" }, Rows("SELECT cHandler, CASE WHEN dnverifytime IS NULL THEN 'False' ELSE 'True' END, CASE WHEN dVeriDate IS NULL THEN 'False' ELSE 'True' END FROM rdrecord32 WHERE ID = 1071"));
            // Approval leaves stock at 100.
            Assert.Equal(new[] { "|100|0|0", "|100|0|0" }, Stock(7));
        }

        [Fact]
        public void DeleteRemovesTheIssuesAndTheirLines()
        {
            SeedDelivery(8, 10, 20);
            SeedIssueDoc(1081, 8, 2, 3);
            SeedIssueDoc(1082, 8, 4, 5);

            Ok("api/SalesShipmentDoc/Delete", new[] { Doc(1081), Doc(1082) });

            Assert.Empty(Rows("SELECT ID FROM rdrecord32 WHERE ID IN (1081, 1082)"));
            Assert.Empty(Rows("SELECT AutoID FROM rdrecords32 WHERE ID IN (1081, 1082)"));
        }

        // ---- red notes ----

        [Fact]
        public void NegativeCreateWritesTheRedNotePutsBackTheStockAndLowersTheQuantitiesOut()
        {
            // A return delivery: lines of −5 and −8.
            SeedDelivery(9, -5, -8);

            // The request sends positive quantities (3 and 4) on a red note.
            JObject result = Ok("api/SalesShipmentDocNegative/Create", new[] { Bill(9, "SDNRTCode", Line("SDNRTDetailID", "A9", 3, 91), Line("SDNRTDetailID", "B9", 4, 92)) });

            var doc = (JObject)JArray.Parse((string)result["Data"]).Single();
            int[] ids = LastIds();
            Assert.True((bool)doc["IsSuccess"], doc.ToString());
            Assert.Equal(new[] { ids[0] + "|" + doc["SDNNEGCode"] + "|普通销售|发货单|DL9|W17|21|C17|9|王销售" },
                Rows("SELECT ID, cCode, cBusType, cSource, cBusCode, cWhCode, cRdCode, cCusCode, cDLCode, cMaker FROM rdrecord32 WHERE cBusCode = 'DL9'"));
            // The red note's lines are stored negative.
            Assert.Equal(new[] { ids[1] + "|1|A9|-3|91|SO9|log91", (ids[1] - 1) + "|2|B9|-4|92|SO9|log92" },
                Rows("SELECT AutoID, irowno, cInvCode, iQuantity, iDLsID, csocode, cDefine33 FROM rdrecords32 WHERE ID = " + ids[0] + " ORDER BY irowno"));
            Assert.Equal(new[] { "A9|-3|91", "B9|-4|92" }, doc["details"].Select(d => d["InvCode"] + "|" + (decimal)d["Quantity"] + "|" + d["SDNRTDetailID"]).OrderBy(x => x));
            // Delivery and order lines go from 0 to −3 and −4.
            Assert.Equal(new[] { "-3|-3", "-4|-4" }, Rows("SELECT a.fOutQuantity, b.foutquantity FROM DispatchLists a JOIN SO_SODetails b ON a.iSOsID = b.iSOsID WHERE a.DLID = 9 ORDER BY a.AutoID"));
            // 100 + 3 = 103 and 100 + 4 = 104. The put-back shows as fInQuantity −3 and −4, and
            // fOutQuantity stays 0.
            Assert.Equal(new[] { "|103|0|-3", "|104|0|-4" }, Stock(9));
        }

        [Fact]
        public void NegativeGetOfARedNoteUnchangedSinceMTimeSaysItHasNoInformation()
        {
            SeedDelivery(10, -5, -8);
            SeedIssueDoc(1101, 10, -2, -3);

            // The MTime of 2024-05-03 is after the seeded make time of 2024-05-02. The test calls
            // Api.Post directly because a failure is expected.
            JObject result = Api.Post("api/SalesShipmentDocNegative/Get", new[] { new { SDNNEGCode = "SS1101", User = "P17", MTime = "2024-05-03T00:00:00", WorkPoint = Cat } });

            Assert.Equal("False|红字销售出库单号：SS1101，无信息！", result["Success"] + "|" + result["Message"]);
        }

        [Fact]
        public void NegativeGetReturnsTheLinesOfTheRedNotesAsked()
        {
            SeedDelivery(11, -5, -8);
            SeedIssueDoc(1111, 11, -2, -3);
            SeedIssueDoc(1112, 11, -4, -5);

            // Since lies before both make times, so both red notes are returned, line by line.
            JObject result = Ok("api/SalesShipmentDocNegative/Get", new[] { "SS1111", "SS1112" }.Select(c => new { SDNNEGCode = c, User = "P17", MTime = Since, WorkPoint = Cat }));

            Assert.Equal(new[] { "SS1111|11111|-2|客户甲|成品库", "SS1111|11112|-3|客户甲|成品库", "SS1112|11121|-4|客户甲|成品库", "SS1112|11122|-5|客户甲|成品库" },
                JArray.Parse((string)result["Data"]).Select(r => string.Join("|", r["cCode"], r["AutoID"], (decimal)r["iQuantity"], r["cCusName"], r["cWhName"])));
        }

        [Fact]
        public void NegativeApproveSetsTheApprover()
        {
            SeedDelivery(12, -5, -8);
            SeedIssueDoc(1121, 12, -2, -3);

            Ok("api/SalesShipmentDocNegative/Approve", new[] { Doc(1121) });

            Assert.Equal(new[] { "王销售|True|True" }, Rows("SELECT cHandler, CASE WHEN dnverifytime IS NULL THEN 'False' ELSE 'True' END, CASE WHEN dVeriDate IS NULL THEN 'False' ELSE 'True' END FROM rdrecord32 WHERE ID = 1121"));
            // Approving a red note leaves stock at 100.
            Assert.Equal(new[] { "|100|0|0", "|100|0|0" }, Stock(12));
        }

        [Fact]
        public void NegativeDeleteRemovesTheRedNotesAndTheirLines()
        {
            SeedDelivery(13, -5, -8);
            SeedIssueDoc(1131, 13, -2, -3);
            SeedIssueDoc(1132, 13, -4, -5);

            Ok("api/SalesShipmentDocNegative/Delete", new[] { Doc(1131), Doc(1132) });

            Assert.Empty(Rows("SELECT ID FROM rdrecord32 WHERE ID IN (1131, 1132)"));
            Assert.Empty(Rows("SELECT AutoID FROM rdrecords32 WHERE ID IN (1131, 1132)"));
        }
    }
}
