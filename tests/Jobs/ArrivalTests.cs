/*
 * Drives the arrival, rejection-slip and outsourcing-arrival endpoints through Api.Post against
 * Catalog, then reads the ERP tables back with Api.Query to check what the service wrote or left
 * alone. The static constructor seeds the shared master data once. Each test then seeds its own
 * orders or vouchers in its own ID range (91xx, 92xx, 93xx), so the seeded rows of different tests
 * in the one catalog don't collide. PurchaseOrder, OutsourcingOrder and Arrivals build the source
 * documents, Data unwraps a successful Result, and LastLineIds reads the UFSystem identity counter
 * to predict the line IDs of the voucher just made.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrilaTro.Tests
{
    /// <summary>
    /// Arrivals (CreatePOArrive), their rejection slips (CreatePuArrivalVouch) and outsourcing
    /// arrivals (DeliveryNotice), posted as a client posts them.
    /// </summary>
    [Collection("StandIn")]
    public class ArrivalTests
    {
        /// <summary>
        /// The catalog is also posted as WorkPoint in every request, so the service writes to the
        /// same database the assertions read.
        /// </summary>
        private const string Catalog = "UFDATA_009_2024";

        /// <summary>
        /// Runs once, before the first test of the class. P09 is the User of every request, and the
        /// assertions expect its person name as maker and verifier. Card 26 carries DEF_ID 8169,
        /// which the create tests expect as iVTid. Only INV91 has iMassDate 6, which the purchase
        /// create test sees as an expiry six months past MTime; INV92 has none.
        /// </summary>
        static ArrivalTests()
        {
            Seed("INSERT INTO Person (cPersonCode, cPersonName, cDepCode) VALUES ('P09', N'张三', 'D09')"
                + " INSERT INTO Department (cDepCode, cDepName) VALUES ('D09', N'采购部')"
                + " INSERT INTO Vendor (cVenCode, cVenName) VALUES ('V09', N'供应商九')"
                + " INSERT INTO Vouchers (CardNumber, CardName, DEF_ID) VALUES ('26', N'到货单', 8169)"
                + " INSERT INTO Inventory (cInvCode, iMassDate, cMassUnit) VALUES ('INV91', 6, 2)"
                + " INSERT INTO Inventory (cInvCode) VALUES ('INV92')"
                + " INSERT INTO AccInformation (cSysID, cName, cValue) VALUES ('PU', 'iMOProInCtrlBySet', '1')");
        }

        /// <summary>
        /// Runs a whole batch in this catalog; the statements are joined with spaces only, which a
        /// T-SQL batch accepts.
        /// </summary>
        private static void Seed(string sql)
        {
            StandIn.Execute(Catalog, sql);
        }

        /// <summary>
        /// Reads through the same catalog the requests name as WorkPoint.
        /// </summary>
        private static DataTable Rows(string sql)
        {
            return Api.Query(Catalog, sql);
        }

        /// <summary>
        /// Joins the column's values in row order with "|", turning DBNull into "" through
        /// Convert.ToString. For two lines with Autoid 12 and 11 it gives "12|11", the same shape
        /// LastLineIds returns.
        /// </summary>
        private static string Col(DataTable t, string column)
        {
            return string.Join("|", t.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column])));
        }

        /// <summary>The numbers of the columns, column after column.</summary>
        private static decimal[] Nums(DataTable t, params string[] columns)
        {
            // Column-major: for two rows with iQuantity 4 and 6 and iOriSum 45.2 and 33.9, Nums(t,
            // "iQuantity", "iOriSum") gives {4, 6, 45.2, 33.9}. Convert.ToDecimal throws on a
            // DBNull cell, so only filled columns can be asked for.
            return columns.SelectMany(c => t.Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r[c]))).ToArray();
        }

        /// <summary>A purchase order of vendor V09 with lines id (INV91, 10 at 11.3 with tax) and id + 1 (INV92, 20 at 5.65).</summary>
        private static void PurchaseOrder(int id, decimal arrived = 0)
        {
            Seed(string.Format("INSERT INTO PO_Pomain (POID, cPOID, cVenCode, cDepCode, cexch_name, nflat, iTaxRate) VALUES ({0}, 'PO{0}', 'V09', 'D09', N'人民币', 1, 13)"
                + " INSERT INTO PO_Podetails (ID, POID, cInvCode, iQuantity, iUnitPrice, iTaxPrice, iPerTaxRate, iArrQTY) VALUES ({0}, {0}, 'INV91', 10, 10, 11.3, 13, {1})"
                + " INSERT INTO PO_Podetails (ID, POID, cInvCode, iQuantity, iUnitPrice, iTaxPrice, iPerTaxRate, iArrQTY) VALUES ({0} + 1, {0}, 'INV92', 20, 5, 5.65, 13, {1})", id, arrived));
        }

        /// <summary>An outsourcing order OM{id} of vendor V09 with lines id (INV91, 10) and id + 1 (INV92, 20).</summary>
        private static void OutsourcingOrder(int id)
        {
            // No iArrQTY is written, so it starts NULL. The refused delivery-notice test expects
            // it to stay NULL, and the create test expects it to reach 4 and 6.
            Seed(string.Format("INSERT INTO OM_MOMain (MOID, cCode, cVenCode, cDepCode, cexch_name, nflat, iTaxRate) VALUES ({0}, 'OM{0}', 'V09', 'D09', N'人民币', 1, 13)"
                + " INSERT INTO OM_MODetails (MODetailsID, MOID, cInvCode, iVouchRowNo, iQuantity, iUnitPrice, iTaxPrice, iPerTaxRate) VALUES ({0}, {0}, 'INV91', 1, 10, 10, 11.3, 13)"
                + " INSERT INTO OM_MODetails (MODetailsID, MOID, cInvCode, iVouchRowNo, iQuantity, iUnitPrice, iTaxPrice, iPerTaxRate) VALUES ({0} + 1, {0}, 'INV92', 2, 20, 5, 5.65, 13)", id));
        }

        /// <summary>
        /// Arrival vouchers made by 张三: each id gets code {prefix}{id} and one line (Autoid id,
        /// INV91, quantity on order line id).
        /// </summary>
        private static void Arrivals(string prefix, int billType, string busType, decimal quantity, params int[] ids)
        {
            foreach (int id in ids)
            {
                Seed(string.Format("INSERT INTO PU_ArrivalVouch (ID, cCode, cVenCode, cDepCode, cexch_name, iExchRate, iTaxRate, cBusType, cMaker, iBillType, cMakeTime)"
                    + " VALUES ({0}, '{1}{0}', 'V09', 'D09', N'人民币', 1, 13, N'{2}', N'张三', {3}, '2024-03-01 08:00:00')"
                    + " INSERT INTO PU_ArrivalVouchs (Autoid, ID, cInvCode, iQuantity, iPOsID) VALUES ({0}, {0}, 'INV91', {4}, {0})", id, prefix, busType, billType, quantity));
            }
        }

        /// <summary>The line IDs of the last voucher made: the top two that GetAllCode reserved, highest first.</summary>
        private static string LastLineIds()
        {
            // iChildId holds the highest line ID reserved under account 009 and type PuArrival;
            // with 500 there, this returns "500|499". It is only right for the last voucher made,
            // and only when that voucher has exactly two lines, since the assertions expect the
            // first line by ivouchrowno to take the top ID.
            int top = (int)Api.Query("UFSystem", "SELECT iChildId FROM UA_Identity WHERE cAcc_Id = '009' AND cVouchType = 'PuArrival'").Rows[0][0];
            return top + "|" + (top - 1);
        }

        /// <summary>
        /// Asserts the call-level Success, showing the service's Message if it fails, then parses
        /// Data, which the Result carries as a JSON string rather than as a nested array.
        /// </summary>
        private static JArray Data(JObject result)
        {
            Assert.True((bool)result["Success"], (string)result["Message"]);
            return JArray.Parse((string)result["Data"]);
        }

        /// <summary>
        /// The body that Approve and Delete take: the head ID as text, with user, time and
        /// WorkPoint.
        /// </summary>
        private static object Doc(int id)
        {
            return new { ID = id.ToString(), User = "P09", MTime = "2024-03-15T10:00:00", WorkPoint = Catalog };
        }

        // ---- arrivals (CreatePOArrive) ----

        [Fact]
        public void PoArriveCreateWritesTheVoucherFromTheOrderAndAddsTheArrivedQuantities()
        {
            // Order 9101, with 2 already arrived on each of its two lines.
            PurchaseOrder(9101, 2);
            // One head names the order by POCode. Its details point at order lines by PODetailID
            // and carry LogIds to be written onto the lines.
            var heads = Data(Api.Post("api/CreatePOArrive/Create", new[] { new { WorkPoint = Catalog, User = "P09", MTime = "2024-03-15T10:00:00", POCode = "PO9101",
                details = new[] {
                    new { Sequence = "1", InvCode = "INV91", Quantity = 4m, PODetailID = "9101", LogIds = "L1" },
                    new { Sequence = "2", InvCode = "INV92", Quantity = 6m, PODetailID = "9102", LogIds = "L2" } } } }));

            // One answered head per posted document.
            var head = (JObject)Assert.Single(heads);
            Assert.Equal(new object[] { true, "PO9101", "V09", "供应商九", "张三" },
                new object[] { (bool)head["IsSuccess"], (string)head["POCode"], (string)head["cVenCode"], (string)head["cVenName"], (string)head["CreateUser"] });
            var h = Rows("SELECT cCode, iVTid, cpocode, cVenCode, cMaker, cverifier, iBillType FROM PU_ArrivalVouch WHERE ID = " + (int)head["ID"]).Rows[0];
            // The verifier is set at creation and equals the maker. iBillType 0 marks an arrival,
            // against 2 on the rejection slips below.
            Assert.Equal(new object[] { (string)head["DNCode"], 8169, "PO9101", "V09", "张三", "张三", (byte)0 }, h.ItemArray);
            // The new voucher code is ten digits: six, then four.
            Assert.Matches(@"^\d{6}\d{4}$", (string)head["DNCode"]);

            var lines = Rows("SELECT Autoid, iPOsID, iQuantity, iOriSum, iOriCost, cordercode, cDefine33, dVDate FROM PU_ArrivalVouchs WHERE ID = " + (int)head["ID"] + " ORDER BY ivouchrowno");
            // The two lines take the last two reserved IDs, with row 1 getting the higher one.
            Assert.Equal(LastLineIds(), Col(lines, "Autoid"));
            // The DetailIDs answered to the client are those same Autoids.
            Assert.Equal(Col(lines, "Autoid"), string.Join("|", head["details"].Select(d => (int)d["DetailID"]).OrderByDescending(x => x)));
            Assert.Equal("9101|9102", Col(lines, "iPOsID"));
            // iOriSum is quantity times the order line's tax price: 4 × 11.3 = 45.2 and 6 × 5.65 =
            // 33.9. iOriCost is the untaxed unit price, 10 and 5.
            Assert.Equal(new[] { 4m, 6m, 45.2m, 33.9m, 10m, 5m }, Nums(lines, "iQuantity", "iOriSum", "iOriCost"));
            // cordercode repeats the POCode on each line, and cDefine33 keeps each detail's
            // LogIds.
            Assert.Equal("PO9101|PO9101 L1|L2", Col(lines, "cordercode") + " " + Col(lines, "cDefine33"));
            // Only the first line, INV91, has a shelf life; its expiry lands six months after the
            // posted MTime.
            Assert.Equal(new DateTime(2024, 9, 15), lines.Rows[0]["dVDate"]);

            // iArrQTY adds this arrival to the 2 seeded: 2 + 4 = 6 and 2 + 6 = 8. iArrMoney ends
            // at the line sums, 45.2 and 33.9.
            Assert.Equal(new[] { 6m, 8m, 45.2m, 33.9m }, Nums(Rows("SELECT iArrQTY, iArrMoney FROM PO_Podetails WHERE POID = 9101 ORDER BY ID"), "iArrQTY", "iArrMoney"));
        }

        [Fact]
        public void PoArriveGetAnswersTheVouchersAsked()
        {
            // Three vouchers exist and only two are asked for, so the third must not come back.
            Arrivals("DN", 0, "普通采购", 5, 9121, 9122, 9123);
            var rows = Data(Api.Post("api/CreatePOArrive/Get", new[] {
                new { DNCode = "DN9121", User = "P09", MTime = "2024-01-01T00:00:00", WorkPoint = Catalog },
                new { DNCode = "DN9122", User = "P09", MTime = "2024-01-01T00:00:00", WorkPoint = Catalog } }));

            // One row per voucher line, in this order.
            Assert.Equal(new[] { "DN9121|9121|INV91|5", "DN9122|9122|INV91|5" },
                rows.Select(r => (string)r["cCode"] + "|" + (int)r["Autoid"] + "|" + (string)r["cInvCode"] + "|" + (decimal)r["iQuantity"]));
        }

        [Fact]
        public void PoArriveApproveSetsTheVerifier()
        {
            // Each voucher has a head and one line, with no verifier yet.
            Arrivals("DN", 0, "普通采购", 5, 9131, 9132);
            // Both vouchers are approved in one call.
            var result = Api.Post("api/CreatePOArrive/Approve", new[] { Doc(9131), Doc(9132) });

            Assert.True((bool)result["Success"], (string)result["Message"]);
            var heads = Rows("SELECT cverifier, caudittime, cAuditDate FROM PU_ArrivalVouch WHERE ID IN (9131, 9132)");
            // The verifier is the person name of the posting user P09.
            Assert.Equal("张三|张三", Col(heads, "cverifier"));
            // As at creation: the audit time with the time of day, the audit date without it.
            Assert.All(heads.Rows.Cast<DataRow>(), r => Assert.InRange((DateTime)r["caudittime"], DateTime.Now.AddMinutes(-1), DateTime.Now));
            Assert.All(heads.Rows.Cast<DataRow>(), r => Assert.Equal(DateTime.Today, r["cAuditDate"]));
        }

        [Fact]
        public void PoArriveDeleteRemovesTheVouchers()
        {
            // Each voucher has a head and one line.
            Arrivals("DN", 0, "普通采购", 5, 9141, 9142);
            var result = Api.Post("api/CreatePOArrive/Delete", new[] { Doc(9141), Doc(9142) });

            Assert.True((bool)result["Success"], (string)result["Message"]);
            Assert.Equal(0, Rows("SELECT ID FROM PU_ArrivalVouch WHERE ID IN (9141, 9142)").Rows.Count);
            // The lines are removed along with their heads.
            Assert.Equal(0, Rows("SELECT ID FROM PU_ArrivalVouchs WHERE ID IN (9141, 9142)").Rows.Count);
        }

        [Fact]
        public void PoArriveOverTheOrderedQuantityIsAnsweredAsAFailedVoucher()
        {
            PurchaseOrder(9151, 8);
            var head = Data(Api.Post("api/CreatePOArrive/Create", new[] { new { WorkPoint = Catalog, User = "P09", MTime = "2024-03-15T10:00:00", POCode = "PO9151",
                details = new[] { new { Sequence = "1", InvCode = "INV91", Quantity = 3m, PODetailID = "9151", LogIds = "L1" } } } }))[0];

            Assert.Equal("False|本次数量超出当前订单行：9151数量！", (string)head["IsSuccess"] + "|" + (string)head["Message"]);
            // The detail's LogIds come back on the failed head, so the client can match the
            // failure to its detail.
            Assert.Equal("L1", (string)head["details"][0]["LogIds"]);
            // Nothing is written: there is no voucher for the order, and the arrived quantity
            // stays 8.
            Assert.Equal(0, Rows("SELECT ID FROM PU_ArrivalVouch WHERE cpocode = 'PO9151'").Rows.Count);
            Assert.Equal(8m, Rows("SELECT iArrQTY FROM PO_Podetails WHERE ID = 9151").Rows[0][0]);
        }

        // ---- rejection slips (CreatePuArrivalVouch) ----

        [Fact]
        public void RejectionCreateWritesTheNegativeSlipAndTheRefusedQuantities()
        {
            // Order 9201, with 10 arrived on each line.
            PurchaseOrder(9201, 10);
            Arrivals("DN", 0, "普通采购", 10, 9201, 9202);
            // One source arrival DN9201 with both lines.
            Seed("UPDATE PU_ArrivalVouchs SET ID = 9201 WHERE Autoid = 9202 DELETE FROM PU_ArrivalVouch WHERE ID = 9202");
            // Posts the source arrival by DNCode and ID; each slip line names its source arrival
            // line by DNDetailID.
            var heads = Data(Api.Post("api/CreatePuArrivalVouch/Create", new[] { new { DNCode = "DN9201", ID = "9201", User = "P09", MTime = "2024-03-15T10:00:00", WorkPoint = Catalog,
                Vouchs = new[] {
                    new { Sequence = "1", InvCode = "INV91", Quantity = 2m, DNDetailID = "9201", LogIds = "R1" },
                    new { Sequence = "2", InvCode = "INV92", Quantity = 1m, DNDetailID = "9202", LogIds = "R2" } } } }));

            var head = (JObject)Assert.Single(heads);
            // The answered head names the source arrival and the checker.
            Assert.Equal("True|DN9201|张三", (string)head["IsSuccess"] + "|" + (string)head["DNCode"] + "|" + (string)head["Checker"]);
            var h = Rows("SELECT cCode, iBillType, bNegative, cBusType, cVenCode FROM PU_ArrivalVouch WHERE ID = " + (int)head["ID"]).Rows[0];
            // The slip keeps the source's business type and vendor. iBillType 2 with bNegative 1
            // marks it as a negative slip.
            Assert.Equal(new object[] { (string)head["RJTCode"], (byte)2, (byte)1, "普通采购", "V09" }, h.ItemArray);
            var lines = Rows("SELECT Autoid, iCorId, carrivalcode, iQuantity, iSum, iOriCost FROM PU_ArrivalVouchs WHERE ID = " + (int)head["ID"] + " ORDER BY ivouchrowno");
            Assert.Equal(LastLineIds(), Col(lines, "Autoid"));
            Assert.Equal(Col(lines, "Autoid"), string.Join("|", head["details"].Select(d => (int)d["DetailID"]).OrderByDescending(x => x)));
            // iCorId points each slip line at its source arrival line, and carrivalcode holds the
            // source arrival's code.
            Assert.Equal("9201|9202 DN9201|DN9201", Col(lines, "iCorId") + " " + Col(lines, "carrivalcode"));
            // Quantities turn negative. The sums follow the order lines' tax prices, since the
            // source arrival lines were seeded without prices: -2 × 11.3 = -22.6 and -1 × 5.65 =
            // -5.65. iOriCost stays the positive untaxed price.
            Assert.Equal(new[] { -2m, -1m, -22.6m, -5.65m, 10m, 5m }, Nums(lines, "iQuantity", "iSum", "iOriCost"));

            // The order lines record the refused 2 and 1 and take them off the arrived 10: 10 - 2
            // = 8 and 10 - 1 = 9.
            Assert.Equal(new[] { 2m, 1m, 8m, 9m }, Nums(Rows("SELECT fPoRefuseQuantity, iArrQTY FROM PO_Podetails WHERE POID = 9201 ORDER BY ID"), "fPoRefuseQuantity", "iArrQTY"));
            // The source arrival lines record the same refused quantities.
            Assert.Equal(new[] { 2m, 1m }, Nums(Rows("SELECT fRefuseQuantity FROM PU_ArrivalVouchs WHERE Autoid IN (9201, 9202) ORDER BY Autoid"), "fRefuseQuantity"));
        }

        [Fact]
        public void RejectionGetAnswersTheSlipsAsked()
        {
            // Slips of -3 with iBillType 2; three are made and two asked for.
            Arrivals("RJ", 2, "普通采购", -3, 9221, 9222, 9223);
            var rows = Data(Api.Post("api/CreatePuArrivalVouch/Get", new[] {
                new { RJTCode = "RJ9221", User = "P09", MTime = "2024-01-01T00:00:00", WorkPoint = Catalog },
                new { RJTCode = "RJ9222", User = "P09", MTime = "2024-01-01T00:00:00", WorkPoint = Catalog } }));

            // The query names B.IQUANTITY; SQL Server answers the name as written, the stand-in as declared.
            Assert.Equal(new[] { "RJ9221|9221|-3", "RJ9222|9222|-3" },
                rows.Select(r => (string)r["cCode"] + "|" + (int)r["Autoid"] + "|" + (decimal)((JObject)r).GetValue("IQUANTITY", StringComparison.OrdinalIgnoreCase)));
        }

        [Fact]
        public void RejectionApproveSetsTheVerifier()
        {
            Arrivals("RJ", 2, "普通采购", -3, 9231, 9232);
            // Doc carries each slip's ID.
            var result = Api.Post("api/CreatePuArrivalVouch/Approve", new[] { Doc(9231), Doc(9232) });

            Assert.True((bool)result["Success"], (string)result["Message"]);
            Assert.Equal("张三|张三", Col(Rows("SELECT cverifier FROM PU_ArrivalVouch WHERE ID IN (9231, 9232)"), "cverifier"));
            // The audit time with the time of day, the audit date without it, as at creation.
            Assert.All(Api.Query(Catalog, "SELECT cAuditTime, cAuditDate FROM PU_ArrivalVouch WHERE ID IN (9231, 9232)").Rows.Cast<DataRow>(), r =>
            {
                Assert.InRange((DateTime)r["cAuditTime"], DateTime.Now.AddMinutes(-1), DateTime.Now);
                Assert.Equal(DateTime.Today, r["cAuditDate"]);
            });
        }

        [Fact]
        public void RejectionDeleteRemovesTheSlips()
        {
            Arrivals("RJ", 2, "普通采购", -3, 9241, 9242);
            var result = Api.Post("api/CreatePuArrivalVouch/Delete", new[] { Doc(9241), Doc(9242) });

            Assert.True((bool)result["Success"], (string)result["Message"]);
            // Data answers the deleted IDs joined by a comma, in the order posted.
            Assert.Equal("9241,9242", (string)result["Data"]);
            Assert.Equal(0, Rows("SELECT ID FROM PU_ArrivalVouch WHERE ID IN (9241, 9242)").Rows.Count);
            Assert.Equal(0, Rows("SELECT ID FROM PU_ArrivalVouchs WHERE ID IN (9241, 9242)").Rows.Count);
        }

        [Fact]
        public void OutsourcingRejectionCreateWritesTheNegativeSlip()
        {
            OutsourcingOrder(9251);
            // Two outsourcing arrivals of 10. The seed below folds them into ODN9251 and sets 10
            // arrived on the order lines.
            Arrivals("ODN", 0, "委外加工", 10, 9251, 9252);
            // One source arrival ODN9251 with both lines.
            Seed("UPDATE PU_ArrivalVouchs SET ID = 9251 WHERE Autoid = 9252 DELETE FROM PU_ArrivalVouch WHERE ID = 9252 UPDATE OM_MODetails SET iArrQTY = 10 WHERE MOID = 9251");
            // This route names the source arrival by ODNCode alone, with no ID, and names its
            // lines by ODNDetailID.
            var heads = Data(Api.Post("api/CreateWPuArrivalVouch/CreateNew", new[] { new { ODNCode = "ODN9251", User = "P09", MTime = "2024-03-15T10:00:00", WorkPoint = Catalog,
                Vouchs = new[] {
                    new { Sequence = "1", InvCode = "INV91", Quantity = 2m, ODNDetailID = "9251" },
                    new { Sequence = "2", InvCode = "INV92", Quantity = 1m, ODNDetailID = "9252" } } } }));

            var head = (JObject)Assert.Single(heads);
            var h = Rows("SELECT cCode, iBillType, cBusType, cverifier, iVTid FROM PU_ArrivalVouch WHERE ID = " + (int)head["ID"]).Rows[0];
            // The slip takes card 8169 like the arrivals and is verified at creation by the
            // posting user.
            Assert.Equal(new object[] { (string)head["RJTCode"], (byte)2, "委外加工", "张三", 8169 }, h.ItemArray);
            var lines = Rows("SELECT Autoid, iCorId, cordercode, iQuantity, iOriSum, iOriCost FROM PU_ArrivalVouchs WHERE ID = " + (int)head["ID"] + " ORDER BY ivouchrowno");
            Assert.Equal(LastLineIds(), Col(lines, "Autoid"));
            Assert.Equal(Col(lines, "Autoid"), string.Join("|", head["details"].Select(d => (int)d["DetailID"]).OrderByDescending(x => x)));
            // cordercode holds the outsourcing order's code, OM9251.
            Assert.Equal("9251|9252 OM9251|OM9251", Col(lines, "iCorId") + " " + Col(lines, "cordercode"));
            // The same amounts as the purchase slip, since the outsourcing lines have the same
            // prices.
            Assert.Equal(new[] { -2m, -1m, -22.6m, -5.65m, 10m, 5m }, Nums(lines, "iQuantity", "iOriSum", "iOriCost"));

            // The outsourcing lines' arrived 10 drops by the refused 2 and 1.
            Assert.Equal(new[] { 8m, 9m }, Nums(Rows("SELECT iArrQTY FROM OM_MODetails WHERE MOID = 9251 ORDER BY MODetailsID"), "iArrQTY"));
            Assert.Equal(new[] { 2m, 1m }, Nums(Rows("SELECT fRefuseQuantity FROM PU_ArrivalVouchs WHERE Autoid IN (9251, 9252) ORDER BY Autoid"), "fRefuseQuantity"));
        }

        [Fact]
        public void RejectionOverTheArrivedQuantityIsAnsweredAsAFailedSlip()
        {
            // Order 9261 has 5 arrived. The one-line arrival DN9261 of 5 gets 4 refused below, so
            // refusing 2 more would make 6, over 5.
            PurchaseOrder(9261, 5);
            Arrivals("DN", 0, "普通采购", 5, 9261);
            Seed("UPDATE PU_ArrivalVouchs SET fRefuseQuantity = 4 WHERE Autoid = 9261");
            var head = Data(Api.Post("api/CreatePuArrivalVouch/Create", new[] { new { DNCode = "DN9261", ID = "9261", User = "P09", MTime = "2024-03-15T10:00:00", WorkPoint = Catalog,
                Vouchs = new[] { new { Sequence = "1", InvCode = "INV91", Quantity = 2m, DNDetailID = "9261", LogIds = "R1" } } } }))[0];

            // Answered on the head, like an arrival over the order quantity; the call itself
            // succeeds.
            Assert.Equal("False|本次数量拒收数量超过当前到货行：9261数量！", (string)head["IsSuccess"] + "|" + (string)head["Message"]);
            // The refused quantity stays 4, and no slip line points at DN9261.
            Assert.Equal(4m, Rows("SELECT fRefuseQuantity FROM PU_ArrivalVouchs WHERE Autoid = 9261").Rows[0][0]);
            Assert.Equal(0, Rows("SELECT Autoid FROM PU_ArrivalVouchs WHERE carrivalcode = 'DN9261'").Rows.Count);
        }

        // ---- outsourcing arrivals (DeliveryNotice) ----

        [Fact]
        public void DeliveryNoticeCreateWritesTheVoucherFromTheOutsourcingOrder()
        {
            // Outsourcing order 9301 has no materials seeded, and the request sends
            // CompleteVerification false.
            OutsourcingOrder(9301);
            var heads = Data(Api.Post("api/DeliveryNotice/Create", new[] { new { OOCode = "OM9301", User = "P09", MTime = "2024-03-15T10:00:00", WorkPoint = Catalog, CompleteVerification = false,
                details = new[] {
                    new { Sequence = "1", InvCode = "INV91", Quantity = 4m, OODetailID = "9301" },
                    new { Sequence = "2", InvCode = "INV92", Quantity = 6m, OODetailID = "9302" } } } }));

            var head = (JObject)Assert.Single(heads);
            // The answered head names the order, the vendor and the verifier.
            Assert.Equal("OM9301|V09|张三", (string)head["OOCode"] + "|" + (string)head["cVenCode"] + "|" + (string)head["cverifier"]);
            var h = Rows("SELECT cCode, cBusType, iBillType, cMaker FROM PU_ArrivalVouch WHERE ID = " + (int)head["ID"]).Rows[0];
            // An outsourcing arrival is iBillType 0 with the outsourcing business type, as seeded
            // by Arrivals in the tests below.
            Assert.Equal(new object[] { (string)head["ODNCode"], "委外加工", (byte)0, "张三" }, h.ItemArray);
            var lines = Rows("SELECT Autoid, iPOsID, iQuantity, iOriSum, iOriCost, cDefine37 FROM PU_ArrivalVouchs WHERE ID = " + (int)head["ID"] + " ORDER BY ivouchrowno");
            Assert.Equal(LastLineIds(), Col(lines, "Autoid"));
            Assert.Equal(Col(lines, "Autoid"), string.Join("|", head["details"].Select(d => (int)d["DetailID"]).OrderByDescending(x => x)));
            // iPOsID points at the outsourcing order lines.
            Assert.Equal("9301|9302", Col(lines, "iPOsID"));
            // cDefine37 is the last second of the month of the posted MTime.
            Assert.Equal(new DateTime(2024, 3, 31, 23, 59, 59), lines.Rows[0]["cDefine37"]);
            Assert.Equal(new[] { 4m, 6m, 45.2m, 33.9m, 10m, 5m }, Nums(lines, "iQuantity", "iOriSum", "iOriCost"));
            // The order lines' arrived quantity goes from NULL to 4 and 6.
            Assert.Equal(new[] { 4m, 6m }, Nums(Rows("SELECT iArrQTY FROM OM_MODetails WHERE MOID = 9301 ORDER BY MODetailsID"), "iArrQTY"));
        }

        [Fact]
        public void DeliveryNoticeGetAnswersTheVouchersAskedThatChangedSinceTheTime()
        {
            // Three outsourcing arrivals; the third is asked for with a later MTime.
            Arrivals("ODN", 0, "委外加工", 5, 9321, 9322, 9323);
            var rows = Data(Api.Post("api/DeliveryNotice/Get", new[] {
                new { ODNCode = "ODN9321", User = "P09", MTime = "2024-01-01T00:00:00", WorkPoint = Catalog },
                new { ODNCode = "ODN9322", User = "P09", MTime = "2024-01-01T00:00:00", WorkPoint = Catalog },
                new { ODNCode = "ODN9323", User = "P09", MTime = "2024-06-01T00:00:00", WorkPoint = Catalog } }));

            // The third is left out: its voucher was made before the MTime asked for.
            Assert.Equal(new[] { "ODN9321|9321|5", "ODN9322|9322|5" }, rows.Select(r => (string)r["cCode"] + "|" + (int)r["Autoid"] + "|" + (decimal)r["iQuantity"]));
        }

        [Fact]
        public void DeliveryNoticeApproveSetsTheVerifier()
        {
            // Each voucher has a head and one line.
            Arrivals("ODN", 0, "委外加工", 5, 9331, 9332);
            var result = Api.Post("api/DeliveryNotice/Approve", new[] { Doc(9331), Doc(9332) });

            Assert.True((bool)result["Success"], (string)result["Message"]);
            var heads = Rows("SELECT cverifier, caudittime, cAuditDate FROM PU_ArrivalVouch WHERE ID IN (9331, 9332)");
            Assert.Equal("张三|张三", Col(heads, "cverifier"));
            Assert.All(heads.Rows.Cast<DataRow>(), r => Assert.InRange((DateTime)r["caudittime"], DateTime.Now.AddMinutes(-1), DateTime.Now));
            Assert.All(heads.Rows.Cast<DataRow>(), r => Assert.Equal(DateTime.Today, r["cAuditDate"]));
        }

        [Fact]
        public void DeliveryNoticeDeleteRemovesTheVouchers()
        {
            // Each voucher has a head and one line.
            Arrivals("ODN", 0, "委外加工", 5, 9341, 9342);
            var result = Api.Post("api/DeliveryNotice/Delete", new[] { Doc(9341), Doc(9342) });

            Assert.True((bool)result["Success"], (string)result["Message"]);
            Assert.Equal(0, Rows("SELECT ID FROM PU_ArrivalVouch WHERE ID IN (9341, 9342)").Rows.Count);
            Assert.Equal(0, Rows("SELECT ID FROM PU_ArrivalVouchs WHERE ID IN (9341, 9342)").Rows.Count);
        }

        [Fact]
        public void DeliveryNoticeOverTheIssuedMaterialSetsIsRefused()
        {
            // Line 9351: 10 to make; its material needs 20 and 10 were issued, enough for 5.
            OutsourcingOrder(9351);
            Seed("INSERT INTO OM_MOMaterials (MOMaterialsID, MoDetailsID, MoId, cInvCode, iQuantity, iSendQTY, iWIPtype) VALUES (9351, 9351, 9351, 'INV92', 20, 10, 3)");
            // CompleteVerification is true, and the 6 asked for exceed the 5 sets the sent
            // material allows.
            var result = Api.Post("api/DeliveryNotice/Create", new[] { new { OOCode = "OM9351", User = "P09", MTime = "2024-03-15T10:00:00", WorkPoint = Catalog, CompleteVerification = true,
                details = new[] { new { Sequence = "1", InvCode = "INV91", Quantity = 6m, OODetailID = "9351" } } } });

            // Unlike the per-head failures above, this one fails the whole call: Success is false,
            // and the message names item INV91.
            Assert.Equal("False|该物料：INV91入库数量大于关键物料领料套数！", (string)result["Success"] + "|" + (string)result["Message"]);
            // Nothing is written, and the line's arrived quantity stays NULL.
            Assert.Equal(0, Rows("SELECT ID FROM PU_ArrivalVouch WHERE cpocode = 'OM9351'").Rows.Count);
            Assert.Equal(DBNull.Value, Rows("SELECT iArrQTY FROM OM_MODetails WHERE MODetailsID = 9351").Rows[0][0]);
        }
    }
}
