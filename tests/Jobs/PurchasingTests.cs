/*
 * Exercises the requisition, purchase order and purchase invoice endpoints against catalog
 * UFDATA_008_2024: each test seeds rows, posts request items shaped like a client's through
 * Api.Post, and compares the tables, read back through Rows, as pipe-joined strings. Seeded
 * requisitions and orders carry make times later than the fixed MTime, so Get finds them; one test
 * sends a later MTime to see the not-found message. Create tests first seed a UA_Identity row in
 * UFSystem whose counters decide the new header and line IDs. The static constructor's master rows
 * must exist before any request.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrilaTro.Tests
{
    /// <summary>Purchase requisitions, purchase orders and purchase invoices, posted as a client posts them.</summary>
    [Collection("StandIn")]
    public class PurchasingTests
    {
        /// <summary>
        /// Every seed, query and WorkPoint here names this catalog; the identity counters alone
        /// live in UFSystem, under account 008.
        /// </summary>
        private const string Catalog = "UFDATA_008_2024";
        /// <summary>
        /// A fixed MTime earlier than every seeded make time, so Get finds the seeded rows.
        /// </summary>
        private static readonly DateTime MTime = new DateTime(2024, 1, 1);

        /// <summary>
        /// Seeds once the rows the requests resolve: person P08 and its hr_hi_person row in D08,
        /// vendor V08 whose cVenPerson matches contact C08's name, which the invoice expects as
        /// contact code and vendor person, and items I08A and I08B. The seeded requisition and
        /// order lines use other item codes (I081, I082, …).
        /// </summary>
        static PurchasingTests()
        {
            StandIn.Execute(Catalog, "INSERT INTO Person (cPersonCode, cPersonName, cDepCode) VALUES ('P08', N'采购员甲', 'D08');"
                + "INSERT INTO Department (cDepCode, cDepName) VALUES ('D08', N'采购部');"
                + "INSERT INTO Vendor (cVenCode, cVenName, cVenPerson) VALUES ('V08', N'甲供应商', N'李四');"
                + "INSERT INTO Ven_Contact (cContactCode, cContactName) VALUES ('C08', N'李四');"
                + "INSERT INTO hr_hi_person (cPsn_Num, cDept_num) VALUES ('P08', 'D08');"
                + "INSERT INTO Inventory (cInvCode) VALUES ('I08A'), ('I08B')");
        }

        // A requisition made by 采购员甲 on 2024-05-01, its lines AutoID id*10+n of quantity n.
        private static void SeedRequisition(int id, int lines)
        {
            // Header of requisition PR plus the ID in D08; its memo is what orders made from it
            // copy into cMemo.
            string sql = string.Format("INSERT INTO PU_AppVouch (ID, cCode, cDepCode, cMaker, cMakeTime, cMemo) VALUES ({0}, 'PR{0}', 'D08', N'采购员甲', '2024-05-01 08:00:00', N'急');", id);
            // Line n's AutoID appends n to id (801 and 2 give 8012), with item I08 plus n,
            // quantity n, money 100, fixed tax figures and nothing received.
            for (int n = 1; n <= lines; n++)
                sql += string.Format("INSERT INTO PU_AppVouchs (AutoID, ID, ivouchrowno, cInvCode, fQuantity, iMoney, iOriTaxPrice, iOriSum, iTaxPrice, iOriTaxCost, iPerTaxRate, iReceivedQTY) "
                    + "VALUES ({0}{1}, {0}, {1}, 'I08{1}', {1}, 100, 13, 113, 13, 11.3, 13, 0);", id, n);
            StandIn.Execute(Catalog, sql);
        }

        // An order of V08 made by 采购员甲 on 2024-05-02, its lines ID poid*10+n of quantity 10*n.
        private static void SeedOrder(int poid, int lines)
        {
            // Order PO plus the POID, of V08 in D08; the approve and delete tests address it by
            // the bare POID.
            string sql = string.Format("INSERT INTO PO_Pomain (POID, cPOID, cVenCode, cDepCode, cMaker, cmaketime) VALUES ({0}, 'PO{0}', 'V08', 'D08', N'采购员甲', '2024-05-02 08:00:00');", poid);
            for (int n = 1; n <= lines; n++)
                sql += string.Format("INSERT INTO PO_Podetails (ID, POID, ivouchrowno, cInvCode, iQuantity) VALUES ({0}{1}, {0}, {1}, 'I08{1}', {1}0);", poid, n);
            StandIn.Execute(Catalog, sql);
        }

        // The rows of a query, each as its values joined by |.
        private static string[] Rows(string sql)
        {
            // Decimals use G29 so trailing zeros drop (2.500 reads 2.5), DateTime shows only its
            // date so audit times compare by day, and other values go through Convert.ToString,
            // which makes DBNull empty.
            return Api.Query(Catalog, sql).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray.Select(v =>
                v is decimal ? ((decimal)v).ToString("G29") : v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd") : Convert.ToString(v)))).ToArray();
        }

        private static void AssertSuccess(JObject result)
        {
            Assert.True((bool)result["Success"], (string)result["Message"]);
        }

        [Fact]
        public void PurchaseRequisitionCreateWritesHeaderAndNumberedLines()
        {
            // PuApp counters father 100 and child 1000: the header becomes ID 101 and the two
            // lines take 1000 and 1001.
            StandIn.Execute("UFSystem", "INSERT INTO UA_Identity (cAcc_Id, cVouchType, iFatherId, iChildId) VALUES ('008', 'PuApp', 100, 1000)");
            var result = Api.Post("api/PurchaseRequisition/Create", new[] { new { WorkPoint = Catalog, User = "P08", DepCode = "D08", details = new[] {
                new { Sequence = "1", InvCode = "I08A", Quantity = 5m, RequirDate = new DateTime(2024, 6, 1), ArriveDate = new DateTime(2024, 6, 5) },
                new { Sequence = "2", InvCode = "I08B", Quantity = 2.5m, RequirDate = new DateTime(2024, 6, 2), ArriveDate = new DateTime(2024, 6, 6) } } } });

            AssertSuccess(result);
            // The first code of the current month, counter 0001, since no requisition code is
            // posted.
            string code = DateTime.Now.ToString("yyyyMM") + "0001";
            // The answer lists sequence 1 first and gives it the higher AutoID 1001, while
            // sequence 2 gets 1000.
            Assert.Equal(new[] { code + "|1001|采购部", code + "|1000|采购部" },
                JArray.Parse((string)result["Data"]).Select(r => r["cCode"] + "|" + r["AutoID"] + "|" + r["cDepName"]));
            // Created already approved: verifier and maker are both P08's person name, with
            // iverifystateex 2.
            Assert.Equal(new[] { "101|" + code + "|D08|采购员甲|采购员甲|2" }, Rows("SELECT ID, cCode, cDepCode, cMaker, cVerifier, iverifystateex FROM PU_AppVouch WHERE ID = 101"));
            // Lines store ArriveDate as dArriveDate and a currency name the endpoint fills in; 2.5
            // reads as given thanks to G29.
            Assert.Equal(new[] { "1000|2|I08B|2.5|2024-06-06|人民币", "1001|1|I08A|5|2024-06-05|人民币" },
                Rows("SELECT AutoID, ivouchrowno, cInvCode, fQuantity, dArriveDate, cExch_Name FROM PU_AppVouchs WHERE ID = 101 ORDER BY AutoID"));
            // Reading the new requisition back by its code shows Get finds it with the shared
            // MTime.
            var found = Api.Post("api/PurchaseRequisition/Get", new[] { new { WorkPoint = Catalog, User = "P08", PRCode = code, MTime } });
            AssertSuccess(found);
            Assert.Equal(new[] { "1000|I08B", "1001|I08A" }, JArray.Parse((string)found["Data"]).Select(r => r["AutoID"] + "|" + r["cInvCode"]).OrderBy(r => r));
        }

        [Fact]
        public void PurchaseRequisitionCreateRefusesAnUnknownItem()
        {
            // I08X is not among the seeded items.
            var result = Api.Post("api/PurchaseRequisition/Create", new[] { new { WorkPoint = Catalog, User = "P08", DepCode = "D08", details = new[] {
                new { Sequence = "1", InvCode = "I08X", Quantity = 1m, RequirDate = new DateTime(2024, 6, 1), ArriveDate = new DateTime(2024, 6, 5) } } } });

            Assert.False((bool)result["Success"]);
            // The refusal names the item, and no line for it is written.
            Assert.Contains("存货编码：I08X 不存在！", (string)result["Message"]);
            Assert.Equal(new[] { "0" }, Rows("SELECT COUNT(*) FROM PU_AppVouchs WHERE cInvCode = 'I08X'"));
        }

        [Fact]
        public void PurchaseRequisitionGetReturnsTheAskedRequisitions()
        {
            SeedRequisition(801, 2);
            SeedRequisition(802, 1);
            var result = Api.Post("api/PurchaseRequisition/Get", new[] {
                new { WorkPoint = Catalog, User = "P08", PRCode = "PR801", MTime },
                new { WorkPoint = Catalog, User = "P08", PRCode = "PR802", MTime } });

            AssertSuccess(result);
            Assert.Equal(new[] { "PR801|8011|I081|采购部", "PR801|8012|I082|采购部", "PR802|8021|I081|采购部" },
                JArray.Parse((string)result["Data"]).Select(r => r["cCode"] + "|" + r["AutoID"] + "|" + r["cInvCode"] + "|" + r["cDepName"]).OrderBy(r => r));
        }

        [Fact]
        public void PurchaseRequisitionApproveSetsTheApprover()
        {
            SeedRequisition(804, 1);
            SeedRequisition(805, 1);
            var result = Api.Post("api/PurchaseRequisition/Approve", new[] {
                new { WorkPoint = Catalog, User = "P08", ID = "804", MTime },
                new { WorkPoint = Catalog, User = "P08", ID = "805", MTime } });

            AssertSuccess(result);
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // Rows cuts times to dates, so both audit columns compare to today here; the check
            // below looks at the time of day.
            Assert.Equal(new[] { "804|P08|" + today + "|" + today, "805|P08|" + today + "|" + today },
                Rows("SELECT ID, cVerifier, cAuditTime, cAuditDate FROM PU_AppVouch WHERE ID IN (804, 805) ORDER BY ID"));
            // The audit time with the time of day, the audit date without it, as at creation.
            Assert.All(Api.Query(Catalog, "SELECT cAuditTime, cAuditDate FROM PU_AppVouch WHERE ID IN (804, 805)").Rows.Cast<DataRow>(), r =>
            {
                // cAuditTime within the last minute, cAuditDate at midnight today.
                Assert.InRange((DateTime)r["cAuditTime"], DateTime.Now.AddMinutes(-1), DateTime.Now);
                Assert.Equal(DateTime.Today, r["cAuditDate"]);
            });
        }

        [Fact]
        public void PurchaseRequisitionDeleteRemovesHeadersAndLines()
        {
            SeedRequisition(806, 2);
            SeedRequisition(807, 1);
            var result = Api.Post("api/PurchaseRequisition/Delete", new[] {
                new { WorkPoint = Catalog, User = "P08", ID = "806", MTime },
                new { WorkPoint = Catalog, User = "P08", ID = "807", MTime } });

            AssertSuccess(result);
            // Both counts in one query: no headers and no lines left for either ID.
            Assert.Equal(new[] { "0|0" }, Rows("SELECT (SELECT COUNT(*) FROM PU_AppVouch WHERE ID IN (806, 807)), (SELECT COUNT(*) FROM PU_AppVouchs WHERE ID IN (806, 807))"));
        }

        [Fact]
        public void PurchaseRequisitionUnchangedSinceTheTimeAskedIsNotFound()
        {
            SeedRequisition(803, 1);
            // The requisition was made before this MTime, so Get answers the not-found message
            // naming the code.
            var result = Api.Post("api/PurchaseRequisition/Get", new[] { new { WorkPoint = Catalog, User = "P08", PRCode = "PR803", MTime = new DateTime(2024, 6, 1) } });

            Assert.False((bool)result["Success"]);
            Assert.Equal("请购单：PR803，无信息！", (string)result["Message"]);
        }

        [Fact]
        public void PurchaseOrderGetReturnsTheAskedOrders()
        {
            // Order 901 has lines of 10 and 20, 902 one of 10; the answer's upper-case keys carry
            // vendor and department names.
            SeedOrder(901, 2);
            SeedOrder(902, 1);
            var result = Api.Post("api/PurchaseOrder/Get", new[] {
                new { WorkPoint = Catalog, User = "P08", POCode = "PO901", MTime },
                new { WorkPoint = Catalog, User = "P08", POCode = "PO902", MTime } });

            AssertSuccess(result);
            Assert.Equal(new[] { "PO901|I081|10|甲供应商|采购部", "PO901|I082|20|甲供应商|采购部", "PO902|I081|10|甲供应商|采购部" },
                JArray.Parse((string)result["Data"]).Select(r => r["CPOID"] + "|" + r["CINVCODE"] + "|" + (decimal)r["IQUANTITY"] + "|" + r["CVENNAME"] + "|" + r["CDEPNAME"]).OrderBy(r => r));
        }

        [Fact]
        public void PurchaseOrderGetOfAnUnknownOrderNamesIt()
        {
            // No order PO999 exists, so the call fails with a message naming it.
            var result = Api.Post("api/PurchaseOrder/Get", new[] { new { WorkPoint = Catalog, User = "P08", POCode = "PO999", MTime } });

            Assert.False((bool)result["Success"]);
            Assert.Equal("采购订单：PO999，无信息！", (string)result["Message"]);
        }

        [Fact]
        public void PurchaseOrderCreateCopiesTheRequisitionLines()
        {
            SeedRequisition(808, 2);
            // PoMain counters 500 and 5000: the three orders become POID 501 to 503 with line IDs
            // 5000 to 5002 and codes 0001 to 0003 of this month.
            StandIn.Execute("UFSystem", "INSERT INTO UA_Identity (cAcc_Id, cVouchType, iFatherId, iChildId) VALUES ('008', 'PoMain', 500, 5000)");
            // The third order names no requisition: its line is taken as given.
            var result = Api.Post("api/PurchaseOrder/Create", new[] { 1, 2, 3 }.Select(n => new { WorkPoint = Catalog, User = "P08", VenCode = "V08", DepCode = "D08", PRCode = n < 3 ? "PR808" : "",
                details = new[] { new { Sequence = "1", InvCode = "I08" + n, Quantity = 3m * n, Amount = 0m, UnitPrice = 10m, ArriveDate = new DateTime(2024, 7, n), PRDetailID = n < 3 ? "808" + n : "" } } }).ToArray());

            AssertSuccess(result);
            string month = DateTime.Now.ToString("yyyyMM");
            Assert.Equal(new[] { "501|" + month + "0001|5000", "502|" + month + "0002|5001", "503|" + month + "0003|5002" },
                JArray.Parse((string)result["Data"]).Select(r => r["POID"] + "|" + r["cPOID"] + "|" + r["ID"]));
            // Orders made from the requisition record its ID 808 in cDefine14 and copy its memo.
            Assert.Equal(new[] { "501|" + month + "0001|V08|D08|采购员甲|808|急", "502|" + month + "0002|V08|D08|采购员甲|808|急" },
                Rows("SELECT POID, cPOID, cVenCode, cDepCode, cMaker, cDefine14, cMemo FROM PO_Pomain WHERE POID IN (501, 502) ORDER BY POID"));
            // iMoney 100 and iTaxPrice 11.3 match the seeded requisition line's iMoney and
            // iOriTaxCost, not the posted Amount 0; cupsocode holds the requisition code.
            Assert.Equal(new[] { "5000|501|I081|3|10|100|11.3|PR808|1|2024-07-01", "5001|502|I082|6|10|100|11.3|PR808|1|2024-07-02" },
                Rows("SELECT ID, POID, cInvCode, iQuantity, iUnitPrice, iMoney, iTaxPrice, cupsocode, ivouchrowno, dArriveDate FROM PO_Podetails WHERE POID IN (501, 502) ORDER BY ID"));
            // Header joined to line for the order with no requisition: quantity 9 and price 10 as
            // posted.
            Assert.Equal(new[] { "503|V08|D08|5002|I083|9|10|1|2024-07-03" },
                Rows("SELECT a.POID, a.cVenCode, a.cDepCode, b.ID, b.cInvCode, b.iQuantity, b.iUnitPrice, b.ivouchrowno, b.dArriveDate FROM PO_Pomain a JOIN PO_Podetails b ON b.POID = a.POID WHERE a.POID = 503"));
            // Get by the generated code ending 0003 reads the third order back.
            var found = Api.Post("api/PurchaseOrder/Get", new[] { new { WorkPoint = Catalog, User = "P08", POCode = month + "0003", MTime } });
            AssertSuccess(found);
            Assert.Equal(new[] { month + "0003|I083|采购部" }, JArray.Parse((string)found["Data"]).Select(r => r["CPOID"] + "|" + r["CINVCODE"] + "|" + r["CDEPNAME"]));
        }

        [Fact]
        public void PurchaseOrderApproveSetsTheApprover()
        {
            SeedOrder(903, 1);
            SeedOrder(904, 1);
            // Approve addresses orders by POID; the verifier becomes P08's person name.
            var result = Api.Post("api/PurchaseOrder/Approve", new[] {
                new { WorkPoint = Catalog, User = "P08", ID = "903", MTime },
                new { WorkPoint = Catalog, User = "P08", ID = "904", MTime } });

            AssertSuccess(result);
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            Assert.Equal(new[] { "903|采购员甲|" + today + "|" + today, "904|采购员甲|" + today + "|" + today },
                Rows("SELECT POID, cVerifier, cAuditTime, cAuditDate FROM PO_Pomain WHERE POID IN (903, 904) ORDER BY POID"));
            // The audit time with the time of day, the audit date without it, as at creation.
            Assert.All(Api.Query(Catalog, "SELECT cAuditTime, cAuditDate FROM PO_Pomain WHERE POID IN (903, 904)").Rows.Cast<DataRow>(), r =>
            {
                Assert.InRange((DateTime)r["cAuditTime"], DateTime.Now.AddMinutes(-1), DateTime.Now);
                Assert.Equal(DateTime.Today, r["cAuditDate"]);
            });
        }

        [Fact]
        public void PurchaseOrderDeleteRemovesHeadersAndLines()
        {
            SeedOrder(905, 2);
            SeedOrder(906, 1);
            var result = Api.Post("api/PurchaseOrder/Delete", new[] {
                new { WorkPoint = Catalog, User = "P08", ID = "905", MTime },
                new { WorkPoint = Catalog, User = "P08", ID = "906", MTime } });

            AssertSuccess(result);
            // No headers and no lines left for either POID.
            Assert.Equal(new[] { "0|0" }, Rows("SELECT (SELECT COUNT(*) FROM PO_Pomain WHERE POID IN (905, 906)), (SELECT COUNT(*) FROM PO_Podetails WHERE POID IN (905, 906))"));
        }

        [Fact]
        public void PurchaseOrderApproveOfAnUnknownOrderFails()
        {
            // Approving a POID with no order fails the whole call with a no-data message.
            var result = Api.Post("api/PurchaseOrder/Approve", new[] { new { WorkPoint = Catalog, User = "P08", ID = "999", MTime } });

            Assert.False((bool)result["Success"]);
            Assert.Equal("未查询到对应数据！", (string)result["Message"]);
        }

        [Fact]
        public void PurBillVouchCreateInvoicesReceiptLinesAndWritesBack()
        {
            SeedOrder(907, 2);
            StandIn.Execute(Catalog, "INSERT INTO RdRecord01 (ID, cCode, cPTCode, cExch_Name) VALUES (701, 'RK701', '01', N'人民币');"
                + "INSERT INTO RdRecords01 (AutoID, ID, iOriCost, iOriTaxCost, iOriTaxPrice, iOriMoney, iOriSum, iUnitCost, iPrice, iTaxPrice, iSum, iTaxRate, iPOsID) "
                + "VALUES (7011, 701, 10, 11.3, 13, 100, 113, 10, 100, 13, 113, 13, 9071), (7012, 701, 10, 11.3, 26, 200, 226, 10, 200, 26, 226, 13, 9072)");
            StandIn.Execute("UFSystem", "INSERT INTO UA_Identity (cAcc_Id, cVouchType, iFatherId, iChildId) VALUES ('008', 'PURBILL', 300, 3000)");
            // Numbers are posted as strings; each line names the receipt code and the receipt line
            // it invoices.
            var result = Api.Post("api/PurBillVouch/Create", new[] { new { WorkPoint = Catalog, cPBVBillType = "01", cPBVCode = "FP801", dPBVDate = "2024-05-20",
                cVenCode = "V08", iPBVTaxRate = "13", cPBVMaker = "采购员甲", MUSER = "P08", VenPayCond = "", details = new[] {
                    new { cInvCode = "I081", iPBVQuantity = "10", ReturnDocID = "RK701", ReturnDocLineID = "7011", Year = "2024", Month = "5" },
                    new { cInvCode = "I082", iPBVQuantity = "20", ReturnDocID = "RK701", ReturnDocLineID = "7012", Year = "2024", Month = "5" } } } });

            AssertSuccess(result);
            // Payment term 01 comes from the receipt, department and person from P08, and contact
            // C08 and vendor person from the vendor.
            Assert.Equal(new[] { "301|01|01|V08|D08|P08|C08|李四|2024-05-20" },
                Rows("SELECT PBVID, cPBVBillType, cPTCode, cVenCode, cDepCode, cPersonCode, cContactCode, cVenPerson, dVouDate FROM PurBillVouch WHERE cPBVCode = 'FP801'"));
            // The second posted line gets 3001 and the first 3002; each takes its receipt line's
            // sum (226, 113), RdsId and order line, with row numbers 2 and 1.
            Assert.Equal(new[] { "3001|301|I082|20|226|226|7012|9072|2", "3002|301|I081|10|113|113|7011|9071|1" },
                Rows("SELECT ID, PBVID, cInvCode, iPBVQuantity, iOriSum, iSum, RdsId, iPOsID, ivouchrowno FROM PurBillVouchs WHERE PBVID = 301 ORDER BY ID"));
            // The receipt lines record the invoiced quantities 10 and 20.
            Assert.Equal(new[] { "7011|10", "7012|20" }, Rows("SELECT AutoID, iSumBillQuantity FROM RdRecords01 WHERE ID = 701 ORDER BY AutoID"));
            // The order lines record the invoiced quantity and money: 10 and 113, 20 and 226.
            Assert.Equal(new[] { "9071|10|113|113", "9072|20|226|226" }, Rows("SELECT ID, iInvQTY, iInvMoney, iNatInvMoney FROM PO_Podetails WHERE POID = 907 ORDER BY ID"));
        }

        [Fact]
        public void PurBillVouchCreateRefusesAnInvoiceNumberGivenBefore()
        {
            // Invoice number FP809 already exists, so create is refused with a message naming it.
            StandIn.Execute(Catalog, "INSERT INTO PurBillVouch (PBVID, cPBVCode) VALUES (309, 'FP809')");
            var result = Api.Post("api/PurBillVouch/Create", new[] { new { WorkPoint = Catalog, cPBVBillType = "01", cPBVCode = "FP809", cVenCode = "V08", cPBVMaker = "采购员甲",
                MUSER = "P08", details = new[] { new { cInvCode = "I081", iPBVQuantity = "1", ReturnDocID = "RK709", ReturnDocLineID = "7091" } } } });

            Assert.False((bool)result["Success"]);
            Assert.Equal("发票号FP809已存在!", (string)result["Message"]);
        }
    }
}
