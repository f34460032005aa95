/*
 * Exercises the purchase receipt, red-note and purchase-return endpoints end to end. Each test
 * seeds rows in catalog UFDATA_010_2024 through the SQL helpers, posts a request shaped like a
 * client's through Api.Post, and reads the tables back with Api.Query to check headers, lines,
 * written-back quantities and stock. The static constructor seeds the person, department, vendor,
 * warehouse and voucher rows that every seeded row refers to, so it runs before any seeding. Each
 * test uses its own IDs and item codes, and no test removes what it seeds, so the shared catalog
 * accumulates rows across tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrilaTro.Tests
{
    /// <summary>
    /// Purchase receipts (PurchaseReceiveDoc), their red notes (PurchaseReceiveDoctNegative) and
    /// the purchase returns (PurchaseReturnBack), posted as a client posts them.
    /// </summary>
    [Collection("StandIn")]
    public class PurchaseReceiptTests
    {
        /// <summary>
        /// Every seed, query and request WorkPoint in this class names this catalog; only the lot
        /// records are read from UFSystem.
        /// </summary>
        private const string Catalog = "UFDATA_010_2024";
        /// <summary>
        /// A day before today, sent as MTime in every request; arrivals and receipts seeded here
        /// take their make times from GETDATE(), so they fall after it.
        /// </summary>
        private static readonly DateTime Since = DateTime.Today.AddDays(-1);

        /// <summary>
        /// Runs once before the class is first used: person P10 in department D10, whose person
        /// name the receipts expect as maker, handler and verifier; vendor V10; warehouse W10; a
        /// voucher row whose DEF_ID 27 the new receipt's VT_ID must equal; and receipt style 11.
        /// </summary>
        static PurchaseReceiptTests()
        {
            StandIn.Execute(Catalog, @"INSERT INTO Person (cPersonCode, cPersonName, cDepCode) VALUES ('P10', N'采购员甲', 'D10')
                INSERT INTO Department (cDepCode, cDepName) VALUES ('D10', N'采购部')
                INSERT INTO Vendor (cVenCode, cVenName) VALUES ('V10', N'供应商甲')
                INSERT INTO Warehouse (cWhCode, cWhName) VALUES ('W10', N'原料仓')
                INSERT INTO Vouchers (CardNumber, CardName, DEF_ID) VALUES ('24', N'采购入库单', 27)
                INSERT INTO Rd_Style (cRdCode, cRdName) VALUES ('11', N'采购入库')");
        }

        // ---- made-up rows ----

        /// <summary>A purchase order of vendor V10: lines (ID, item, quantity, already received as iReceivedQTY / freceivedqty), price 10, 11.3 with tax.</summary>
        private static void Order(int poid, params (int id, string inv, decimal qty, decimal received, decimal fReceived)[] lines)
        {
            // The header has tax rate 13 and each line unit price 10, tax price 11.3 and per-line
            // tax 13, so a line of quantity q prices at 10q before tax and 11.3q with it. received
            // and fReceived seed iReceivedQTY and freceivedqty, which the create tests then see
            // raised or lowered. Header and lines go in one Execute call.
            StandIn.Execute(Catalog, string.Format("INSERT INTO PO_Pomain (POID, cPOID, cBusType, cVenCode, cDepCode, nflat, iTaxRate) VALUES ({0}, 'PO{0}', N'普通采购', 'V10', 'D10', 1, 13)", poid)
                + string.Concat(lines.Select(l => string.Format(" INSERT INTO PO_Podetails (ID, POID, cInvCode, iQuantity, iUnitPrice, iTaxPrice, iNatUnitPrice, iPerTaxRate, iReceivedQTY, freceivedqty)"
                    + " VALUES ({0}, {1}, '{2}', {3}, 10, 11.3, 10, 13, {4}, {5})", l.id, poid, l.inv, l.qty, l.received, l.fReceived))));
        }

        /// <summary>An arrival voucher of order PO{po} (a return when the quantities are negative): lines (Autoid, item, quantity, order line).</summary>
        private static void Arrival(int id, string code, int po, params (int autoId, string inv, decimal qty, int poLine)[] lines)
        {
            // Every line gets irowno 1 and links to its order line through iPOsID; cpocode is PO
            // plus the order number, so po 0 yields PO0 for returns tied to no seeded order.
            StandIn.Execute(Catalog, string.Format("INSERT INTO PU_ArrivalVouch (ID, cCode, cBusType, cpocode, cVenCode, cDepCode, dDate, cMaker, cMakeTime) "
                + "VALUES ({0}, '{1}', N'普通采购', 'PO{2}', 'V10', 'D10', '2024-05-06', N'采购员甲', GETDATE())", id, code, po)
                + string.Concat(lines.Select(l => string.Format(" INSERT INTO PU_ArrivalVouchs (Autoid, ID, irowno, cInvCode, iQuantity, iPOsID) VALUES ({0}, {1}, 1, '{2}', {3}, {4})",
                    l.autoId, id, l.inv, l.qty, l.poLine))));
        }

        /// <summary>A receipt in W10 made by 采购员甲 (a red one when the quantities are negative), open when handler is null.</summary>
        private static void Receipt(int id, string handler, params (int autoId, string inv, decimal qty)[] lines)
        {
            // handler null becomes SQL NULL, anything else an N-prefixed literal. bredvouch is 1
            // only when the first line's quantity is negative, so a red receipt needs its first
            // line negative. The code is RD plus the ID, which the Get tests ask for, and irowno
            // counts 1, 2, … in the order the lines are given.
            StandIn.Execute(Catalog, string.Format("INSERT INTO RdRecord01 (ID, cCode, cVenCode, cWhCode, cDepCode, cMaker, cHandler, dnmaketime, bredvouch) "
                + "VALUES ({0}, 'RD{0}', 'V10', 'W10', 'D10', N'采购员甲', {1}, GETDATE(), {2})", id, handler == null ? "NULL" : "N'" + handler + "'", lines[0].qty < 0 ? 1 : 0)
                + string.Concat(lines.Select((l, i) => string.Format(" INSERT INTO rdrecords01 (AutoID, ID, irowno, cInvCode, iQuantity) VALUES ({0}, {1}, {2}, '{3}', {4})",
                    l.autoId, id, i + 1, l.inv, l.qty))));
        }

        private static void Stock(string inv, decimal qty)
        {
            // One on-hand row in W10 with ItemId 0 and empty batch, vendor and free-item columns;
            // OnHand reads back this row's iQuantity.
            StandIn.Execute(Catalog, "INSERT INTO CurrentStock (cWhCode, cInvCode, ItemId, cBatch, cVMIVenCode, cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10, iQuantity) "
                + "VALUES ('W10', '" + inv + "', 0, '', '', '', '', '', '', '', '', '', '', '', '', " + qty + ")");
        }

        /// <summary>The receipt line a client posts: the source line under key, no batch, no free items.</summary>
        private static Dictionary<string, object> Line(int sequence, string inv, decimal qty, string key, int source)
        {
            // Quantity is posted positive even for red notes, whose stored lines come out
            // negative. key picks the source-line field the endpoint reads (PODetailID, DNDetailID
            // or DNRTDetailID), and LogIds is log plus the source ID, which the order test expects
            // back in cDefine33.
            var line = new Dictionary<string, object>
            {
                { "Sequence", sequence.ToString() }, { "InvCode", inv }, { "Quantity", qty }, { "BatchCode", "" }, { "ProjectCode", "" },
                { "LogIds", "log" + source }, { key, source.ToString() }
            };
            // Adds cFree1 through cFree10, ten empty keys in all.
            for (int i = 1; i <= 10; i++) line.Add("cFree" + i, "");
            return line;
        }

        private static DataTable Rows(string sql)
        {
            return Api.Query(Catalog, sql);
        }

        private static string[] Column(string sql)
        {
            // Each row becomes its values joined by |; decimals use 0.## so a stored 45.200 reads
            // 45.2 and 4.000 reads 4, and other values use ToString, so a DBNull reads as an empty
            // string.
            return Rows(sql).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray.Select(v => v is decimal d ? d.ToString("0.##") : v.ToString()))).ToArray();
        }

        private static decimal OnHand(string inv)
        {
            // Reads the W10 row of the item; Rows[0] throws when there is none, so the item must
            // have been stocked by Stock or by a posting.
            return Convert.ToDecimal(Rows("SELECT iQuantity FROM CurrentStock WHERE cWhCode = 'W10' AND cInvCode = '" + inv + "'").Rows[0][0]);
        }

        /// <summary>The document the answer's Data lists (one), after checking that the call succeeded.</summary>
        private static JToken Document(JObject result)
        {
            // The call-level Success must hold first; its Message is shown when it fails.
            Assert.True((bool)result["Success"], (string)result["Message"]);
            // Data is a JSON string, parsed again into an array that must hold exactly one
            // document.
            var doc = Assert.Single(JArray.Parse((string)result["Data"]));
            // A document can fail while the call succeeds, as the missing-order test shows, so
            // IsSuccess is checked on its own.
            Assert.True((bool)doc["IsSuccess"], (string)doc["Message"]);
            return doc;
        }

        /// <summary>The new header: its code a number of this month, its lines the answer's ids counting down.</summary>
        private static void AssertNumbered(JToken doc, string codeName)
        {
            // The code must be the current year and month as six digits followed by exactly four
            // more digits.
            Assert.Matches("^" + DateTime.Now.ToString("yyyyMM") + @"\d{4}$", (string)doc[codeName]);
            // Details are ordered by Sequence before their DetailIDs are taken, so the order of
            // the answer does not matter.
            var ids = doc["details"].OrderBy(d => (int)d["Sequence"]).Select(d => (int)d["DetailID"]).ToArray();
            // Holds only for exactly two lines: sequence 2's ID must be sequence 1's minus one, so
            // sequence 1 has the higher ID.
            Assert.Equal(new[] { ids[0], ids[0] - 1 }, ids);
            // The answered ID and code must match the header actually stored in RdRecord01.
            Assert.Equal(new[] { (string)doc["ID"] + "|" + (string)doc[codeName] },
                Column("SELECT ID, cCode FROM RdRecord01 WHERE ID = " + (int)doc["ID"]));
        }

        // ---- PurchaseReceiveDoc ----

        [Fact]
        public void CreateFromOrderWritesReceiptAndReceivedQuantitiesStockAndLot()
        {
            Order(1101, (11011, "A1", 10, 0, 0), (11012, "A2", 20, 5, 0));
            var first = Line(1, "A1", 4, "PODetailID", 11011);
            // Only the first line carries a lot: lot L1101 of quantity 4 tagged W1101, later
            // looked up in UFSystem by that tag.
            first["LOTNO"] = new[] { new { LotNo = "L1101", Quantity = 4m, Identification = "W1101" } };
            // The body is an array of one header; POCode names the seeded order and each line
            // points at its order line through PODetailID.
            var doc = Document(Api.Post("api/PurchaseReceiveDoc/Create", new[] { new {
                WorkPoint = Catalog, User = "P10", MTime = Since, WHCode = "W10", POCode = "PO1101",
                details = new[] { first, Line(2, "A2", 6, "PODetailID", 11012) } } }));

            AssertNumbered(doc, "RCVTCode");
            int id = (int)doc["ID"];
            // Fields the create fills in itself: voucher type 01, the order as source, the order
            // code, vendor, warehouse and department, P10's person name as maker, not red, and
            // VT_ID 27 from the seeded voucher row.
            Assert.Equal(new[] { "01|采购订单|PO1101|V10|W10|D10|采购员甲|0|27" },
                Column("SELECT cVouchType, cSource, cOrderCode, cVenCode, cWhCode, cDepCode, cMaker, bredvouch, VT_ID FROM RdRecord01 WHERE ID = " + id));
            // Quantities as posted, prices from the order lines (LANTAVIAProcedureUpdatePricePOToRdRecord01).
            Assert.Equal(new[] { "1|A1|4|11011|10|40|45.2|13|log11011", "2|A2|6|11012|10|60|67.8|13|log11012" },
                Column("SELECT irowno, cInvCode, iQuantity, iPOsID, iOriCost, iOriMoney, ioriSum, iTaxRate, cDefine33 FROM rdrecords01 WHERE ID = " + id + " ORDER BY irowno"));
            // iReceivedQTY rises by the posted quantities: 0 + 4 = 4 and 5 + 6 = 11.
            Assert.Equal(new[] { "4", "11" }, Column("SELECT iReceivedQTY FROM PO_Podetails WHERE POID = 1101 ORDER BY ID"));
            // No stock was seeded for A1 or A2, so the on-hand rows hold exactly the received 4
            // and 6.
            Assert.Equal(new[] { 4m, 6m }, new[] { OnHand("A1"), OnHand("A2") });
            // The lot row's AutoID is the DetailID answered for sequence 1 and its ID the new
            // receipt header; the quantity is formatted as Column does.
            Assert.Equal(new[] { doc["details"].First(d => (int)d["Sequence"] == 1)["DetailID"] + "|L1101|4|" + id },
                Api.Query("UFSystem", "SELECT AutoID, LotNo, Quantity, ID FROM LANTAVIALotInfo WHERE WMSAUTOID = 'W1101'").Rows.Cast<DataRow>()
                    .Select(r => string.Join("|", r[0], r[1], ((decimal)r[2]).ToString("0.##"), r[3])));
        }

        [Fact]
        public void CreateFromArrivalWritesReceiptArrivalAndOrderQuantitiesAndStock()
        {
            Order(1201, (12011, "B1", 10, 0, 0), (12012, "B2", 10, 0, 0));
            Arrival(1201, "ARV1201", 1201, (12021, "B1", 8, 12011), (12022, "B2", 5, 12012));
            var doc = Document(Api.Post("api/PurchaseReceiveDocPOArrive/Create", new[] { new {
                // UpdateStock true makes the endpoint change on-hand stock; DNCode names the
                // arrival and lines point at its lines through DNDetailID.
                WorkPoint = Catalog, User = "P10", MTime = Since, WHCode = "W10", DNCode = "ARV1201", UpdateStock = true,
                details = new[] { Line(1, "B1", 3, "DNDetailID", 12021), Line(2, "B2", 5, "DNDetailID", 12022) } } }));

            AssertNumbered(doc, "RCVTCode");
            int id = (int)doc["ID"];
            Assert.Equal("ARV1201", (string)doc["DNCode"]);
            // The header records both sources: the arrival's code and ID and, through the arrival,
            // the order's code and ID.
            Assert.Equal(new[] { "采购到货单|ARV1201|1201|PO1201|1201" },
                Column("SELECT cSource, cARVCode, ipurarriveid, cOrderCode, ipurorderid FROM RdRecord01 WHERE ID = " + id));
            // Each line keeps its arrival line (iArrsId) and the order line behind it (iPOsID);
            // iOriMoney is quantity times the order price 10, so 3 gives 30 and 5 gives 50.
            Assert.Equal(new[] { "B1|3|12021|12011|ARV1201|30", "B2|5|12022|12012|ARV1201|50" },
                Column("SELECT cInvCode, iQuantity, iArrsId, iPOsID, cbarvcode, iOriMoney FROM rdrecords01 WHERE ID = " + id + " ORDER BY irowno"));
            // The arrival lines' fValidInQuan and the order lines' freceivedqty both rise by the
            // received 3 and 5.
            Assert.Equal(new[] { "3", "5" }, Column("SELECT fValidInQuan FROM PU_ArrivalVouchs WHERE ID = 1201 ORDER BY Autoid"));
            Assert.Equal(new[] { "3", "5" }, Column("SELECT freceivedqty FROM PO_Podetails WHERE POID = 1201 ORDER BY ID"));
            Assert.Equal(new[] { 3m, 5m }, new[] { OnHand("B1"), OnHand("B2") });
        }

        [Fact]
        public void GetListsTheReceiptsAskedFor()
        {
            // Two receipts with three lines in all; the answer flattens the lines of both into one
            // array.
            Receipt(900701, "采购员甲", (900711, "G1", 2), (900712, "G2", 3));
            Receipt(900702, "采购员甲", (900721, "G3", 4));
            // One request item per receipt, each naming it by its RD code.
            var result = Api.Post("api/PurchaseReceiveDoc/Get", new[] { 900701, 900702 }.Select(id => new {
                WorkPoint = Catalog, User = "P10", MTime = Since, RCVTCode = "RD" + id }));

            Assert.True((bool)result["Success"], (string)result["Message"]);
            // Sorted before comparing, so the endpoint may answer in any order.
            Assert.Equal(new[] { "RD900701|G1|2", "RD900701|G2|3", "RD900702|G3|4" },
                JArray.Parse((string)result["Data"]).Select(r => r["cCode"] + "|" + r["cInvCode"] + "|" + (decimal)r["iQuantity"]).OrderBy(s => s));
        }

        [Fact]
        public void ApproveSetsTheVerifierOfEachReceipt()
        {
            Receipt(900801, "采购员甲", (900811, "H1", 2));
            Receipt(900802, "采购员甲", (900821, "H2", 3));
            // Each item names a receipt by ID and one detail, sequence 1; every answered detail
            // must report IsSuccess.
            var result = Api.Post("api/PurchaseReceiveDoc/Approve", new[] { 900801, 900802 }.Select(id => new {
                WorkPoint = Catalog, User = "P10", MTime = Since, ID = id.ToString(), details = new[] { new { Sequence = "1" } } }));

            Assert.True((bool)result["Success"], (string)result["Message"]);
            Assert.All(JArray.Parse((string)result["Data"]).SelectMany(d => d["details"]), d => Assert.True((bool)d["IsSuccess"], (string)d["Message"]));
            // Only rows with cAuditDate set are listed, so both IDs present means both were
            // approved with P10's person name as verifier.
            Assert.Equal(new[] { "900801|采购员甲", "900802|采购员甲" },
                Column("SELECT ID, cVerifier FROM RdRecord01 WHERE ID IN (900801, 900802) AND cAuditDate IS NOT NULL ORDER BY ID"));
            // The audit time with the time of day, the audit date without it, as at creation.
            Assert.All(Api.Query(Catalog, "SELECT cAuditTime, cAuditDate FROM RdRecord01 WHERE ID IN (900801, 900802)").Rows.Cast<DataRow>(), r =>
            {
                // cAuditTime must fall within the last minute, time of day included, while
                // cAuditDate equals today at midnight.
                Assert.InRange((DateTime)r["cAuditTime"], DateTime.Now.AddMinutes(-1), DateTime.Now);
                Assert.Equal(DateTime.Today, r["cAuditDate"]);
            });
        }

        [Fact]
        public void DeleteRemovesTheReceiptsAndTheirLines()
        {
            // The first receipt has two lines, so every line of each ID must go, not just one.
            Receipt(900901, "采购员甲", (900911, "K1", 2), (900912, "K2", 1));
            Receipt(900902, "采购员甲", (900921, "K2", 3));
            var result = Api.Post("api/PurchaseReceiveDoc/Delete", new[] { 900901, 900902 }.Select(id => new {
                WorkPoint = Catalog, User = "P10", MTime = Since, ID = id.ToString() }));

            Assert.True((bool)result["Success"], (string)result["Message"]);
            Assert.Empty(Column("SELECT ID FROM RdRecord01 WHERE ID IN (900901, 900902)"));
            Assert.Empty(Column("SELECT ID FROM rdrecords01 WHERE ID IN (900901, 900902)"));
        }

        [Fact]
        public void CreateForAMissingOrderAnswersItsMessage()
        {
            var result = Api.Post("api/PurchaseReceiveDoc/Create", new[] { new {
                WorkPoint = Catalog, User = "P10", MTime = Since, WHCode = "W10", POCode = "PO-NONE",
                details = new[] { Line(1, "A1", 1, "PODetailID", 1) } } });

            // The call itself succeeds; the failure is reported on the single document, whose
            // message names the order code.
            Assert.True((bool)result["Success"], (string)result["Message"]);
            var doc = Assert.Single(JArray.Parse((string)result["Data"]));
            Assert.False((bool)doc["IsSuccess"]);
            Assert.Equal("对应采购订单不存在！采购订单号：PO-NONE", (string)doc["Message"]);
        }

        // ---- PurchaseReceiveDoctNegative ----

        [Fact]
        public void NegativeCreateFromReturnWritesRedReceiptArrivalAndOrderQuantitiesAndStock()
        {
            // Both order lines start fully received in freceivedqty (10 of 10 and 5 of 5), and the
            // return arrival takes back 4 and 2 against them.
            Order(1301, (13011, "C1", 10, 0, 10), (13012, "C2", 5, 0, 5));
            Arrival(1302, "ARVR1302", 1301, (13021, "C1", -4, 13011), (13022, "C2", -2, 13012));
            // Stock must exist before the red note lowers it: 10 − 4 = 6 and 5 − 2 = 3.
            Stock("C1", 10);
            Stock("C2", 5);
            var doc = Document(Api.Post("api/PurchaseReceiveDoctNegative/Create", new[] { new {
                // DNRTCode names the return arrival; lines point at its lines through DNRTDetailID
                // with positive quantities.
                WorkPoint = Catalog, User = "P10", MTime = Since, WHCode = "W10", VenCode = "V10", DNRTCode = "ARVR1302", UpdateStock = true,
                details = new[] { Line(1, "C1", 4, "DNRTDetailID", 13021), Line(2, "C2", 2, "DNRTDetailID", 13022) } } }));

            // The red note answers its code under RCVNEGCode, numbered like a receipt.
            AssertNumbered(doc, "RCVNEGCode");
            int id = (int)doc["ID"];
            // Marked red, sourced from the arrival, and the handler is already set at creation to
            // P10's person name.
            Assert.Equal(new[] { "1|采购到货单|ARVR1302|1302|采购员甲" },
                Column("SELECT bredvouch, cSource, cARVCode, ipurarriveid, cHandler FROM RdRecord01 WHERE ID = " + id));
            // The posted 4 and 2 are stored negated, so money is −4 × 10 = −40 and −2 × 10 = −20.
            Assert.Equal(new[] { "C1|-4|13021|13011|-40", "C2|-2|13022|13012|-20" },
                Column("SELECT cInvCode, iQuantity, iArrsId, iPOsID, iOriMoney FROM rdrecords01 WHERE ID = " + id + " ORDER BY irowno"));
            // fValidInQuan takes the negative quantities, and freceivedqty falls from 10 to 6 and
            // from 5 to 3.
            Assert.Equal(new[] { "-4", "-2" }, Column("SELECT fValidInQuan FROM PU_ArrivalVouchs WHERE ID = 1302 ORDER BY Autoid"));
            Assert.Equal(new[] { "6", "3" }, Column("SELECT freceivedqty FROM PO_Podetails WHERE POID = 1301 ORDER BY ID"));
            Assert.Equal(new[] { 6m, 3m }, new[] { OnHand("C1"), OnHand("C2") });
        }

        [Fact]
        public void NegativeCreateFromOrderWritesRedReceiptOrderQuantitiesAndStock()
        {
            // Here iReceivedQTY starts at 10 and 6, and the red note is posted straight against
            // the order through CreatePurchaseReceivePO.
            Order(1401, (14011, "D1", 10, 10, 0), (14012, "D2", 10, 6, 0));
            Stock("D1", 10);
            Stock("D2", 6);
            var result = Api.Post("api/CreatePurchaseReceivePO/Create", new[] { new {
                WorkPoint = Catalog, User = "P10", MTime = Since, WHCode = "W10", VenCode = "V10", POCode = "PO1401", UpdateStock = true,
                details = new[] { Line(1, "D1", 3, "PODetailID", 14011), Line(2, "D2", 1, "PODetailID", 14012) } } });

            // Only the call-level Success is asserted; the single document is then checked through
            // AssertNumbered under RCVNEGCode.
            Assert.True((bool)result["Success"], (string)result["Message"]);
            var doc = Assert.Single(JArray.Parse((string)result["Data"]));
            AssertNumbered(doc, "RCVNEGCode");
            int id = (int)doc["ID"];
            Assert.Equal(new[] { "1|采购订单|PO1401|1401" }, Column("SELECT bredvouch, cSource, cOrderCode, ipurorderid FROM RdRecord01 WHERE ID = " + id));
            Assert.Equal(new[] { "D1|-3|14011|-30", "D2|-1|14012|-10" },
                Column("SELECT cInvCode, iQuantity, iPOsID, iOriMoney FROM rdrecords01 WHERE ID = " + id + " ORDER BY irowno"));
            // iReceivedQTY falls 10 − 3 = 7 and 6 − 1 = 5, and the seeded stock falls the same
            // way.
            Assert.Equal(new[] { "7", "5" }, Column("SELECT iReceivedQTY FROM PO_Podetails WHERE POID = 1401 ORDER BY ID"));
            Assert.Equal(new[] { 7m, 5m }, new[] { OnHand("D1"), OnHand("D2") });
        }

        [Fact]
        public void NegativeGetListsTheRedReceiptsAskedFor()
        {
            // A null handler makes these open red receipts; Get answers them like blue ones, with
            // their negative quantities.
            Receipt(900601, null, (900611, "F1", -2), (900612, "F2", -3));
            Receipt(900602, null, (900621, "F3", -4));
            var result = Api.Post("api/PurchaseReceiveDoctNegative/Get", new[] { 900601, 900602 }.Select(id => new {
                WorkPoint = Catalog, User = "P10", MTime = Since, RCVTCode = "RD" + id }));

            Assert.True((bool)result["Success"], (string)result["Message"]);
            Assert.Equal(new[] { "RD900601|F1|-2", "RD900601|F2|-3", "RD900602|F3|-4" },
                JArray.Parse((string)result["Data"]).Select(r => r["cCode"] + "|" + r["cInvCode"] + "|" + (decimal)r["iQuantity"]).OrderBy(s => s));
        }

        [Fact]
        public void NegativeApproveSetsTheHandlerAndTakesTheStock()
        {
            // An open red receipt with two lines; approving it takes 2 and 3 from the 5 in stock
            // each, leaving 3 and 2.
            Receipt(900401, null, (900411, "E1", -2), (900412, "E2", -3));
            Stock("E1", 5);
            Stock("E2", 5);
            var result = Api.Post("api/PurchaseReceiveDoctNegative/Approve", new[] { new {
                WorkPoint = Catalog, User = "P10", MTime = Since, ID = "900401", UpdateStock = true } });

            Assert.True((bool)result["Success"], (string)result["Message"]);
            // dnverifytime set marks the approval, and the handler is filled with P10's person
            // name.
            Assert.Equal(new[] { "采购员甲" }, Column("SELECT cHandler FROM RdRecord01 WHERE ID = 900401 AND dnverifytime IS NOT NULL"));
            Assert.Equal(new[] { 3m, 2m }, new[] { OnHand("E1"), OnHand("E2") });
        }

        [Fact]
        public void NegativeDeleteRemovesTheRedReceiptAndItsLines()
        {
            // Delete takes only the header ID; the header and both lines must go.
            Receipt(900501, null, (900511, "J1", -2), (900512, "J2", -3));
            var result = Api.Post("api/PurchaseReceiveDoctNegative/Delete", new[] { new {
                WorkPoint = Catalog, User = "P10", MTime = Since, ID = "900501" } });

            Assert.True((bool)result["Success"], (string)result["Message"]);
            Assert.Empty(Column("SELECT ID FROM RdRecord01 WHERE ID = 900501"));
            Assert.Empty(Column("SELECT AutoID FROM rdrecords01 WHERE ID = 900501"));
        }

        [Fact]
        public void NegativeApproveOfAnApprovedReceiptAnswersItsMessage()
        {
            // A handler already set means the receipt is not open, so approval is refused for the
            // whole call, with Success false and a message naming the ID, unlike the missing-order
            // case where only the document fails.
            Receipt(900451, "采购员甲", (900461, "E3", -1));
            var result = Api.Post("api/PurchaseReceiveDoctNegative/Approve", new[] { new {
                WorkPoint = Catalog, User = "P10", MTime = Since, ID = "900451", UpdateStock = true } });

            Assert.False((bool)result["Success"]);
            Assert.Equal("单据ID：900451不是开立状态！", (string)result["Message"]);
        }

        // ---- PurchaseReturnBack ----

        [Fact]
        public void ReturnBackGetListsTheReturnsAskedFor()
        {
            Arrival(901001, "ARVR901001", 0, (901011, "M1", -2, 0), (901012, "M2", -3, 0));
            Arrival(901002, "ARVR901002", 0, (901021, "M3", -4, 0));
            var result = Api.Post("api/PurchaseReturnBack/Get", new[] { "ARVR901001", "ARVR901002" }.Select(code => new {
                WorkPoint = Catalog, User = "P10", MTime = Since, DNRTCode = code }));

            Assert.True((bool)result["Success"], (string)result["Message"]);
            Assert.Equal(new[] { "ARVR901001|M1|-2", "ARVR901001|M2|-3", "ARVR901002|M3|-4" },
                JArray.Parse((string)result["Data"]).Select(r => r["cCode"] + "|" + r["cInvCode"] + "|" + (decimal)r["iQuantity"]).OrderBy(s => s));
        }

        [Fact]
        public void ReturnBackGetOfAnUnknownReturnAnswersItsMessage()
        {
            // No arrival ARVR-NONE exists, so the call fails with a message naming the code.
            var result = Api.Post("api/PurchaseReturnBack/Get", new[] { new { WorkPoint = Catalog, User = "P10", MTime = Since, DNRTCode = "ARVR-NONE" } });

            Assert.False((bool)result["Success"]);
            Assert.Equal("采购退货单：ARVR-NONE，无信息！", (string)result["Message"]);
        }
    }
}
