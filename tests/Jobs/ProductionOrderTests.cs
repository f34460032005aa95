/*
 * Drives the production-order and material-issue routes end to end: order read/create/delete,
 * component picks, requisition and issue reads, and issue create, approve and delete. Helpers seed
 * orders, allocation lines, issues and stock with SQL through StandIn.Execute. Tests then post
 * JSON with Api.Post and read tables back with Api.Query through Rows. Issue creates are checked
 * three ways: the answered document, the stored header and lines, and the quantities written back
 * to allocations, requisitions or replenishments and to stock. Each test uses its own ids and item
 * codes, so the rows of different tests stay apart in the shared catalog.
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
    /// Production orders and material issues as a client runs them: ManufactureOrder,
    /// ManufactureOrderPick, MOIssueApplyDoc and MOIssueDoc through the service, against the
    /// stand-in's catalog of this group.
    /// </summary>
    [Collection("StandIn")]
    public class ProductionOrderTests
    {
        /// <summary>
        /// The catalog that every seed, query and posted WorkPoint uses.
        /// </summary>
        private const string Catalog = "UFDATA_013_2024";

        // The person, department, warehouse, issue card and category, parts and bills of
        // material that every test uses, made once.
        static ProductionOrderTests()
        {
            // Part ids map item codes. Bill 1301 belongs to FG13A with components RM13A1 at 2/1
            // and RM13A2 at 1/4. Bill 1302 belongs to FG13B and has no components. Order creation
            // reads these bills, and the component pick resolves its ComponentId from bas_part.
            StandIn.Execute(Catalog, @"
                INSERT INTO Person (cPersonCode, cPersonName, cDepCode) VALUES ('P13', N'王领料', 'D13');
                INSERT INTO Department (cDepCode, cDepName) VALUES ('D13', N'装配车间');
                INSERT INTO Warehouse (cWhCode, cWhName) VALUES ('W13', N'原料库');
                INSERT INTO Vouchers (CardNumber, CardName, DEF_ID) VALUES ('0412', N'材料出库单', 65);
                INSERT INTO Rd_Style (cRdCode, cRdName) VALUES ('21', N'生产领料');
                INSERT INTO bas_part (PartId, InvCode) VALUES (1301, 'FG13A'), (1302, 'FG13B'), (1303, 'FG13C'), (1304, 'FG13D'), (1305, 'RM13P1'), (1306, 'RM13P2'), (1307, 'RM13A1'), (1308, 'RM13A2');
                INSERT INTO bom_bom (BomId, BomType, VersionEndDate) VALUES (1301, 1, '2099-12-31'), (1302, 1, '2099-12-31');
                INSERT INTO bom_parent (BomId, ParentId) VALUES (1301, 1301), (1302, 1302);
                INSERT INTO bom_opcomponent (OpComponentId, BomId, SortSeq, OpSeq, ComponentId, BaseQtyN, BaseQtyD, OptionsId) VALUES (1301, 1301, 10, '0000', 1307, 2, 1, 1301), (1302, 1301, 20, '0000', 1308, 1, 4, 1302);
                INSERT INTO bom_opcomponentopt (OptionsId, WIPType) VALUES (1301, 3), (1302, 3)");
        }

        /// <summary>A production order of one line (made by 王领料 on 2024-05-01, dates 2024-06-03..10) with its allocation lines (AllocateId, item, quantity).</summary>
        private static void Order(int moId, string moCode, string invCode, string closeUser = null, params object[] allocations)
        {
            // The header, the one line and its schedule all use moId as their key, so MoDId equals
            // MoId. Line quantity 100 and Define29 'B7' feed the CreateDX memo and quantity
            // checks. A null closeUser becomes SQL NULL, and any other value marks the line
            // closed.
            string sql = string.Format(@"
                INSERT INTO mom_order (MoId, MoCode, CreateUser, CreateTime) VALUES ({0}, '{1}', N'王领料', '2024-05-01');
                INSERT INTO mom_orderdetail (MoDId, MoId, SortSeq, InvCode, Qty, MDeptCode, WhCode, CloseUser, Define29) VALUES ({0}, {0}, 1, '{2}', 100, 'D13', 'W13', {3}, 'B7');
                INSERT INTO mom_morder (MoDId, MoId, StartDate, DueDate) VALUES ({0}, {0}, '2024-06-03', '2024-06-10');",
                moId, moCode, invCode, closeUser == null ? "NULL" : "'" + closeUser + "'");
            // Allocations come flat in threes (AllocateId, item, quantity). For two allocations, i
            // = 0 and 3 give SortSeq 1 and 2, and a trailing partial group would index past the
            // array.
            for (int i = 0; i < allocations.Length; i += 3)
            {
                sql += string.Format("INSERT INTO mom_moallocate (AllocateId, MoDId, SortSeq, InvCode, Qty, IssQty, WhCode) VALUES ({0}, {1}, {2}, '{3}', {4}, 0, 'W13');",
                    allocations[i], moId, i / 3 + 1, allocations[i + 1], allocations[i + 2]);
            }
            StandIn.Execute(Catalog, sql);
        }

        /// <summary>A material issue made by 王领料 on 2024-05-01 in W13, with its lines (AutoID, item, quantity, AllocateId).</summary>
        private static void Issue(int id, string code, params object[] lines)
        {
            // The header has no order link. Each line's fourth value goes to iMPoIds, the
            // allocation id that the issue read uses to find its order.
            string sql = string.Format("INSERT INTO rdrecord11 (ID, cCode, cDepCode, cWhCode, cMaker, dnmaketime) VALUES ({0}, '{1}', 'D13', 'W13', N'王领料', '2024-05-01');", id, code);
            // Lines come flat in fours (AutoID, item, quantity, AllocateId), and i/4+1 numbers the
            // rows 1, 2 and so on.
            for (int i = 0; i < lines.Length; i += 4)
            {
                sql += string.Format("INSERT INTO rdrecords11 (AutoID, ID, cInvCode, iQuantity, iMPoIds, cBatch, irowno) VALUES ({0}, {1}, '{2}', {3}, {4}, '', {5});",
                    lines[i], id, lines[i + 1], lines[i + 2], lines[i + 3], i / 4 + 1);
            }
            StandIn.Execute(Catalog, sql);
        }

        /// <summary>On-hand stock of an item in W13 (no batch, free items or VMI vendor), with a to-be-issued quantity.</summary>
        private static void Stock(string invCode, decimal quantity, decimal toIssue = 0)
        {
            // toIssue lands in fOutQuantity, the to-be-issued quantity that approval is expected
            // to lower. fOutNum is not set here.
            StandIn.Execute(Catalog, string.Format(@"INSERT INTO CurrentStock (cWhCode, cInvCode, ItemId, cBatch, cVMIVenCode,
                cFree1, cFree2, cFree3, cFree4, cFree5, cFree6, cFree7, cFree8, cFree9, cFree10, iQuantity, iNum, fOutQuantity)
                VALUES ('W13', '{0}', 0, '', '', '', '', '', '', '', '', '', '', '', '', {1}, 0, {2})", invCode, quantity, toIssue));
        }

        /// <summary>The rows of a query, each as its values joined by |.</summary>
        private static string[] Rows(string sql)
        {
            // DBNull prints as empty, decimals drop trailing zeros, and dates keep only the day.
            // So stored allocation quantities compare as "2.5" or "0.75", and schedule dates as
            // "2024-06-03".
            return Api.Query(Catalog, sql).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray.Select(v =>
                v is decimal ? ((decimal)v).ToString("0.######") : v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd") : v.ToString()))).ToArray();
        }

        private static JArray Data(JObject result)
        {
            // A failed call stops here with the service's message instead of failing later on a
            // null or unparsable Data.
            Assert.True((bool)result["Success"], (string)result["Message"]);
            return JArray.Parse((string)result["Data"]);
        }

        /// <summary>The lines of an answered document in their order (the job's query does not order them).</summary>
        private static List<JToken> Details(JToken document)
        {
            // Sequence is parsed as int, so a line numbered "10" sorts after "2".
            return document["details"].OrderBy(d => (int)d["Sequence"]).ToList();
        }

        /// <summary>A column of an answered row, by its name in any case.</summary>
        private static JToken Field(JToken row, string name)
        {
            // Answered column names can differ in case from the names asked (cDepName, AutoID), so
            // those columns are looked up case-insensitively.
            return ((JObject)row).GetValue(name, StringComparison.OrdinalIgnoreCase);
        }

        private static object Line(string sequence, string invCode, decimal quantity, string sourceDetailId)
        {
            // LogIds is "L" plus the sequence, so the test can check that each answered line
            // echoes the LogIds it was sent with.
            return new
            {
                Sequence = sequence, InvCode = invCode, Quantity = quantity, SourceDetailID = sourceDetailId, LogIds = "L" + sequence,
                ProjectCode = "", BatchCode = "", cFree1 = "", cFree2 = "", cFree3 = "", cFree4 = "", cFree5 = "",
                cFree6 = "", cFree7 = "", cFree8 = "", cFree9 = "", cFree10 = ""
            };
        }

        private static object IssueDoc(string sourceType, string sourceCode, string issueCode, params object[] lines)
        {
            // SourceType and IssueCode may be null. With an order as source, SourceCode is the
            // order code and IssueCode stays null. With a requisition or replenishment, IssueCode
            // carries the order code.
            return new
            {
                User = "P13", MTime = "2024-01-01", WorkPoint = Catalog, DepCode = "D13", WHCode = "W13", UpdateStock = true,
                SourceType = sourceType, SourceCode = sourceCode, IssueCode = issueCode, details = lines
            };
        }

        [Fact]
        public void ManufactureOrderGetReadsTheOrdersAsked()
        {
            // Two orders, each with one line and no allocations, created on 2024-05-01 with start
            // date 2024-06-03.
            Order(7001, "MO13-G1", "FG13G1");
            Order(7002, "MO13-G2", "FG13G2");
            var result = Api.Post("api/ManufactureOrder/Get", new[] { "MO13-G1", "MO13-G2" }
                .Select(code => new { MOCode = code, User = "P13", MTime = "2024-04-01", WorkPoint = Catalog }));

            // One row per order with the department and warehouse names resolved from D13 and W13.
            // The start date is compared by day.
            Assert.Equal(new[] { "MO13-G1|FG13G1|100|装配车间|原料库|2024-06-03", "MO13-G2|FG13G2|100|装配车间|原料库|2024-06-03" },
                Data(result).Select(r => string.Join("|", r["MoCode"], r["InvCode"], r["Qty"], Field(r, "cDepName"), r["cWhName"], ((DateTime)r["StartDate"]).ToString("yyyy-MM-dd"))));
        }

        [Fact]
        public void ManufactureOrderGetOfAnOrderUnchangedSinceMTimeAnswersNoInformation()
        {
            Order(7003, "MO13-G3", "FG13G3");
            // The order was made on 2024-05-01, before this MTime of 2024-06-01. The test expects
            // it to be treated as unchanged and answered with no information.
            var result = Api.Post("api/ManufactureOrder/Get", new[] { new { MOCode = "MO13-G3", User = "P13", MTime = "2024-06-01", WorkPoint = Catalog } });

            Assert.False((bool)result["Success"]);
            Assert.Equal("生产订单：MO13-G3，无信息！", (string)result["Message"]);
        }

        [Fact]
        public void ManufactureOrderCreateWritesOrdersWithTheirLinesFromTheBillOfMaterial()
        {
            // Two documents: the first has FG13A ×10 and FG13B ×5, the second FG13A ×3. Each
            // document should become one order, with its details as the order's lines.
            var result = Api.Post("api/ManufactureOrder/Create", new object[]
            {
                new { User = "P13", MTime = "2024-01-01", WorkPoint = Catalog, details = new[]
                {
                    new { Sequence = "1", InvCode = "FG13A", Quantity = 10m, DepCode = "D13", WHCode = "W13", StartDate = "2024-06-03", DueDate = "2024-06-10" },
                    new { Sequence = "2", InvCode = "FG13B", Quantity = 5m, DepCode = "D13", WHCode = "W13", StartDate = "2024-06-03", DueDate = "2024-06-10" }
                } },
                new { User = "P13", MTime = "2024-01-01", WorkPoint = Catalog, details = new[]
                {
                    new { Sequence = "1", InvCode = "FG13A", Quantity = 3m, DepCode = "D13", WHCode = "W13", StartDate = "2024-06-04", DueDate = "2024-06-11" }
                } }
            });

            Assert.True((bool)result["Success"], (string)result["Message"]);
            // Columns 0 and 1 (order code and line id) are generated, so later assertions compare
            // them separately from the fixed columns after them.
            var rows = Rows(@"SELECT a.MoCode, b.MoDId, a.CreateUser, b.SortSeq, b.InvCode, b.Qty, b.MDeptCode, b.WhCode, b.BomId, b.PartId, c.StartDate, c.DueDate
                FROM mom_order a JOIN mom_orderdetail b ON b.MoId = a.MoId JOIN mom_morder c ON c.MoDId = b.MoDId
                WHERE b.InvCode IN ('FG13A', 'FG13B') ORDER BY a.MoId, b.SortSeq").Select(r => r.Split('|')).ToList();
            // BomId and PartId are filled from the seeded bills and parts: FG13A gives 1301/1301
            // and FG13B gives 1302/1302. The schedule dates are copied from each detail.
            Assert.Equal(new[] { "王领料|1|FG13A|10|D13|W13|1301|1301|2024-06-03|2024-06-10", "王领料|2|FG13B|5|D13|W13|1302|1302|2024-06-03|2024-06-10", "王领料|1|FG13A|3|D13|W13|1301|1301|2024-06-04|2024-06-11" },
                rows.Select(r => string.Join("|", r.Skip(2))));
            // The first two lines share an order code, and the second document's code is the
            // first's plus one, so codes are numeric and consecutive.
            Assert.Equal(new[] { rows[0][0], rows[0][0], (long.Parse(rows[0][0]) + 1).ToString() }, rows.Select(r => r[0]));
            Assert.Equal(3, rows.Select(r => r[1]).Distinct().Count());

            // ManufactureOrder/Get finds the orders made, with their warehouse
            var found = Api.Post("api/ManufactureOrder/Get", new[] { rows[0][0], rows[2][0] }.Select(code => new { MOCode = code, User = "P13", MTime = "2024-01-01", WorkPoint = Catalog }));
            // The expected side already comes in order-code and item order from the query's ORDER
            // BY, so only the answer is sorted.
            Assert.Equal(rows.Select(r => r[0] + "|" + r[4] + "|原料库"), Data(found).Select(r => r["MoCode"] + "|" + r["InvCode"] + "|" + r["cWhName"]).OrderBy(r => r));

            // FG13A's bill of material (RM13A1 2/1, RM13A2 1/4) gives each of its lines two allocation lines
            var allocations = Rows(@"SELECT a.AllocateId, a.MoDId, a.SortSeq, a.InvCode, a.ComponentId, a.BaseQtyN, a.BaseQtyD, a.Qty, a.WIPType, a.StartDemDate, a.EndDemDate
                FROM mom_moallocate a JOIN mom_orderdetail b ON b.MoDId = a.MoDId WHERE b.InvCode IN ('FG13A', 'FG13B') ORDER BY b.MoId, a.SortSeq").Select(r => r.Split('|')).ToList();
            // Each allocation's quantity is the line quantity times BaseQtyN/BaseQtyD. For FG13A
            // ×10 that gives 10×2/1 = 20 and 10×1/4 = 2.5, and for ×3 it gives 6 and 0.75. SortSeq
            // and WIPType come from the bill, and dates come from the line. FG13B's bill has no
            // components, so it gets no allocations.
            Assert.Equal(new[]
            {
                rows[0][1] + "|10|RM13A1|1307|2|1|20|3|2024-06-03|2024-06-10", rows[0][1] + "|20|RM13A2|1308|1|4|2.5|3|2024-06-03|2024-06-10",
                rows[2][1] + "|10|RM13A1|1307|2|1|6|3|2024-06-04|2024-06-11", rows[2][1] + "|20|RM13A2|1308|1|4|0.75|3|2024-06-04|2024-06-11"
            }, allocations.Select(r => string.Join("|", r.Skip(1))));
            // Four distinct allocation ids show that each generated allocation got its own key.
            Assert.Equal(4, allocations.Select(r => r[0]).Distinct().Count());
        }

        [Fact]
        public void MomOrderCreateWritesOrdersAndAnswersThemWithTheirLines()
        {
            // FG13C ×8 has Amount 0, FG13D ×4 has Amount 2, and the second document has FG13C ×6.
            // The answer is expected to contain the created orders together with their lines.
            var result = Api.Post("api/MomOrder/Create", new object[]
            {
                new { User = "P13", MTime = "2024-01-01", WorkPoint = Catalog, details = new[]
                {
                    new { Sequence = "1", InvCode = "FG13C", Quantity = 8m, Amount = 0m, DepCode = "D13", WHCode = "W13", StartDate = "2024-06-03", DueDate = "2024-06-10" },
                    new { Sequence = "2", InvCode = "FG13D", Quantity = 4m, Amount = 2m, DepCode = "D13", WHCode = "W13", StartDate = "2024-06-03", DueDate = "2024-06-10" }
                } },
                new { User = "P13", MTime = "2024-01-01", WorkPoint = Catalog, details = new[]
                {
                    new { Sequence = "1", InvCode = "FG13C", Quantity = 6m, Amount = 0m, DepCode = "D13", WHCode = "W13", StartDate = "2024-06-04", DueDate = "2024-06-11" }
                } }
            });

            var orders = Data(result);
            Assert.Equal(2, orders.Count);
            var lines = orders.SelectMany(o => Details(o).Select(d => new { Order = o, Line = d })).ToList();
            // An Amount of 0 is expected back as null (empty here), while 2 comes back as 2. The
            // warehouse comes back as WhCode.
            Assert.Equal(new[] { "1|FG13C|8||W13", "2|FG13D|4|2|W13", "1|FG13C|6||W13" }, lines.Select(x => string.Join("|", x.Line["Sequence"], x.Line["InvCode"],
                ((decimal)x.Line["Quantity"]).ToString("0.##"), x.Line["Amount"].Type == JTokenType.Null ? "" : ((decimal)x.Line["Amount"]).ToString("0.##"), x.Line["WhCode"])));
            // The answered MoId, MoCode and line DetailID must match the stored rows. PartId comes
            // from bas_part (FG13C 1303, FG13D 1304), and the creator is P13's name.
            Assert.Equal(lines.Select(x => x.Order["MoId"] + "|" + x.Order["MoCode"] + "|" + x.Line["DetailID"] + "|" + ((string)x.Line["InvCode"] == "FG13C" ? "1303" : "1304") + "|D13|王领料"),
                Rows("SELECT a.MoId, a.MoCode, b.MoDId, b.PartId, b.MDeptCode, a.CreateUser FROM mom_order a JOIN mom_orderdetail b ON b.MoId = a.MoId WHERE b.InvCode IN ('FG13C', 'FG13D') ORDER BY a.MoId, b.SortSeq"));
            // The two order codes are consecutive numbers.
            Assert.Equal(1, (long)orders[1]["MoCode"] - (long)orders[0]["MoCode"]);

            // ManufactureOrder/Get finds the orders made, with their warehouse
            var found = Api.Post("api/ManufactureOrder/Get", orders.Select(o => new { MOCode = (string)o["MoCode"], User = "P13", MTime = "2024-01-01", WorkPoint = Catalog }));
            Assert.Equal(lines.Select(x => x.Order["MoCode"] + "|" + x.Line["InvCode"] + "|原料库").OrderBy(r => r), Data(found).Select(r => r["MoCode"] + "|" + r["InvCode"] + "|" + r["cWhName"]).OrderBy(r => r));
        }

        [Fact]
        public void ManufactureOrderDeleteRemovesTheOrdersAndTheirLines()
        {
            // Order 7011 has two allocation lines and order 7012 has none, so the delete covers
            // orders both with and without allocations.
            Order(7011, "MO13-X1", "FG13X1", null, 5301, "RM13X1", 10m, 5302, "RM13X2", 10m);
            Order(7012, "MO13-X2", "FG13X2");
            // The delete is keyed by order id, sent as a string.
            var result = Api.Post("api/ManufactureOrder/Delete", new[] { "7011", "7012" }
                .Select(id => new { ID = id, User = "P13", MTime = "2024-01-01", WorkPoint = Catalog }));

            Assert.True((bool)result["Success"], (string)result["Message"]);
            Assert.Empty(Rows("SELECT MoId FROM mom_order WHERE MoId IN (7011, 7012)"));
            // Allocations are checked by MoDId, which equals the order id as Order seeds it. The
            // UNION ALL must be empty across all three child tables.
            Assert.Empty(Rows("SELECT MoDId FROM mom_orderdetail WHERE MoId IN (7011, 7012) UNION ALL SELECT MoDId FROM mom_morder WHERE MoId IN (7011, 7012) UNION ALL SELECT MoDId FROM mom_moallocate WHERE MoDId IN (7011, 7012)"));
        }

        [Fact]
        public void ManufactureOrderPickCreateAddsAllocationLinesToTheOrderLine()
        {
            // The order line already has allocation 5101 at SortSeq 1, so new picks must continue
            // after it.
            Order(7021, "MO13-P1", "FG13P", null, 5101, "RM13P0", 1m);
            var result = Api.Post("api/ManufactureOrderPick/Create", new[]
            {
                new { DetailID = "7021", User = "P13", MTime = "2024-01-01", WorkPoint = Catalog, details = new[]
                {
                    new { InvCode = "RM13P1", Quantity = 20m, WHCode = "W13", SupplyType = "1", BaseQtyN = 2m, BaseQtyD = 1m, Define33 = "A" },
                    new { InvCode = "RM13P2", Quantity = 10m, WHCode = "W13", SupplyType = "3", BaseQtyN = 1m, BaseQtyD = 1m, Define33 = "B" }
                } }
            });

            var order = Assert.Single(Data(result));
            Assert.Equal("MO13-P1", (string)order["MoCode"]);
            var lines = Details(order);
            // The new lines are numbered after the existing one (2 and 3), and each echoes its
            // quantity, warehouse and supply type.
            Assert.Equal(new[] { "2|RM13P1|20|W13|1", "3|RM13P2|10|W13|3" },
                lines.Select(d => string.Join("|", d["Sequence"], d["InvCode"], ((decimal)d["Quantity"]).ToString("0.##"), d["WHCode"], d["SupplyType"])));
            // ComponentId comes from bas_part (RM13P1 1305, RM13P2 1306). StartDemDate is expected
            // to be the order's start date 2024-06-03. The SortSeq > 1 filter leaves out the
            // pre-seeded allocation.
            Assert.Equal(new[] { lines[0]["AllocateId"] + "|2|1305|20|2|1|W13|1|2024-06-03|A", lines[1]["AllocateId"] + "|3|1306|10|1|1|W13|3|2024-06-03|B" },
                Rows("SELECT AllocateId, SortSeq, ComponentId, Qty, BaseQtyN, BaseQtyD, WhCode, WIPType, StartDemDate, Define33 FROM mom_moallocate WHERE MoDId = 7021 AND SortSeq > 1 ORDER BY SortSeq"));
        }

        [Fact]
        public void ManufactureOrderPickOfAMissingOrderLineIsRefused()
        {
            var result = Api.Post("api/ManufactureOrderPick/Create", new[]
            {
                new { DetailID = "79999", User = "P13", MTime = "2024-01-01", WorkPoint = Catalog, details = new[] { new { InvCode = "RM13P1", Quantity = 1m } } }
            });

            Assert.False((bool)result["Success"]);
            // The refusal names the missing DetailID.
            Assert.Equal("生产订单行不存在！DetailID：79999", (string)result["Message"]);
        }

        [Fact]
        public void MOIssueApplyDocGetReadsTheRequisitionsAsked()
        {
            // An arrival shares the code of the first requisition: it is not answered.
            StandIn.Execute(Catalog, @"
                INSERT INTO MaterialAppVouch (ID, cCode, cDepCode, cMaker, dnmaketime) VALUES (9101, 'MA13-G1', 'D13', N'王领料', '2024-05-01'), (9102, 'MA13-G2', 'D13', N'王领料', '2024-05-02');
                INSERT INTO MaterialAppVouchs (AutoID, ID, irowno, cInvCode, iQuantity) VALUES (9101, 9101, 1, 'RM13V1', 12), (9102, 9102, 1, 'RM13V2', 7);
                INSERT INTO Vendor (cVenCode, cVenName) VALUES ('V13', N'华东供应');
                INSERT INTO PU_ArrivalVouch (ID, iBillType, cCode, cVenCode, cDepCode, cMaker, cMakeTime) VALUES (9103, 0, 'MA13-G1', 'V13', 'D13', N'王领料', '2024-05-01');
                INSERT INTO PU_ArrivalVouchs (Autoid, ID, irowno, cInvCode, iQuantity) VALUES (9103, 9103, 1, 'RM13V3', 5)");
            // The dates are after MTime 2024-04-01, so both requisitions count as changed.
            var result = Api.Post("api/MOIssueApplyDoc/Get", new[] { "MA13-G1", "MA13-G2" }
                .Select(code => new { MOApplyCode = code, User = "P13", MTime = "2024-04-01", WorkPoint = Catalog }));

            // One row per requisition line, with the department name resolved and the quantity
            // printed without trailing zeros.
            Assert.Equal(new[] { "MA13-G1|9101|装配车间|王领料|RM13V1|12", "MA13-G2|9102|装配车间|王领料|RM13V2|7" },
                Data(result).Select(r => string.Join("|", r["cCode"], Field(r, "AutoID"), Field(r, "cDepName"), r["cMaker"], r["cInvCode"], ((decimal)r["iQuantity"]).ToString("0.##"))));
        }

        [Fact]
        public void MOIssueApplyDocGetOfAnUnknownRequisitionAnswersNoInformation()
        {
            // The message names the requested requisition code.
            var result = Api.Post("api/MOIssueApplyDoc/Get", new[] { new { MOApplyCode = "MA13-X", User = "P13", MTime = "2024-04-01", WorkPoint = Catalog } });

            Assert.False((bool)result["Success"]);
            Assert.Equal("领料申请单：MA13-X，无信息！", (string)result["Message"]);
        }

        [Fact]
        public void MOIssueDocGetReadsTheIssuesAskedWithTheirOrders()
        {
            // Order 7031 has allocations 5201/5202, and each issue line points at one of them
            // through iMPoIds.
            Order(7031, "MO13-I1", "FG13I1", null, 5201, "RM13I1", 10m, 5202, "RM13I2", 10m);
            Issue(9201, "MI13-G1", 9201, "RM13I1", 4m, 5201);
            Issue(9202, "MI13-G2", 9202, "RM13I2", 3m, 5202);
            var result = Api.Post("api/MOIssueDoc/Get", new[] { "MI13-G1", "MI13-G2" }
                .Select(code => new { IssueCode = code, User = "P13", MTime = "2024-04-01", WorkPoint = Catalog }));

            // The order's line id and code reach each issue row only through that allocation link.
            Assert.Equal(new[] { "MI13-G1|装配车间|原料库|RM13I1|4|7031|MO13-I1", "MI13-G2|装配车间|原料库|RM13I2|3|7031|MO13-I1" },
                Data(result).Select(r => string.Join("|", r["cCode"], r["cDepName"], r["cWhName"], r["cInvCode"], ((decimal)r["iQuantity"]).ToString("0.##"), r["MoDId"], r["MoCode"])));
        }

        [Fact]
        public void MOIssueDocCreateIssuesTheOrdersComponentsAndWritesBackIssuedQuantities()
        {
            // Allocations 5401 (10 of RM13C1) and 5402 (8 of RM13C2) with 50 of each in stock. The
            // issue takes 4 and 3.
            Order(7041, "MO13-C1", "FG13C1", null, 5401, "RM13C1", 10m, 5402, "RM13C2", 8m);
            Stock("RM13C1", 50);
            Stock("RM13C2", 50);
            var result = Api.Post("api/MOIssueDoc/Create", new[]
            {
                IssueDoc(null, "MO13-C1", null, Line("1", "RM13C1", 4, "5401"), Line("2", "RM13C2", 3, "5402"))
            });

            var issue = Assert.Single(Data(result));
            // IsSuccess and SourceCode are answered per document, so a client can match results to
            // what it sent.
            Assert.Equal(new object[] { "MO13-C1", true }, new object[] { (string)issue["SourceCode"], (bool)issue["IsSuccess"] });
            var lines = Details(issue);
            Assert.Equal(new[] { "1|RM13C1|4|5401|L1", "2|RM13C2|3|5402|L2" },
                lines.Select(d => string.Join("|", d["Sequence"], d["InvCode"], ((decimal)d["Quantity"]).ToString("0.##"), d["SourceDetailID"], d["LogIds"])));
            // The header is expected to carry the issue-card id 65 seeded as the voucher card's
            // DEF_ID, and the order id 7041.
            Assert.Equal(new[] { issue["IssueCode"] + "|领料|生产订单|21|65|7041|王领料|D13|W13" },
                Rows("SELECT cCode, cBusType, cSource, cRdCode, VT_ID, iproorderid, cMaker, cDepCode, cWhCode FROM rdrecord11 WHERE cMPoCode = 'MO13-C1'"));
            // Each stored line's AutoID must equal the answered DetailID, with the row number,
            // allocation id, order code and quantity carried over.
            Assert.Equal(lines.Select(d => d["DetailID"] + "|" + d["Sequence"] + "|" + d["SourceDetailID"] + "|MO13-C1|" + d["Quantity"]),
                Rows("SELECT b.AutoID, b.irowno, b.iMPoIds, b.cmocode, b.iQuantity FROM rdrecord11 a JOIN rdrecords11 b ON b.ID = a.ID WHERE a.cMPoCode = 'MO13-C1' ORDER BY b.irowno"));
            // Both the issued and the requisition-issued quantity on each allocation rise by the
            // line quantity.
            Assert.Equal(new[] { "5401|4|4", "5402|3|3" }, Rows("SELECT AllocateId, IssQty, RequisitionIssQty FROM mom_moallocate WHERE MoDId = 7041 ORDER BY AllocateId"));
            // Stock is taken at create: 50-4 = 46 and 50-3 = 47.
            Assert.Equal(new[] { "RM13C1|46", "RM13C2|47" }, Rows("SELECT cInvCode, iQuantity FROM CurrentStock WHERE cInvCode IN ('RM13C1', 'RM13C2') ORDER BY cInvCode"));
        }

        [Fact]
        public void MOIssueDocCreateOnAClosedOrderLineAnswersEveryDocumentOfTheSiteAsFailed()
        {
            Order(7043, "MO13-C3", "FG13C3", null, 5404, "RM13C4", 10m);
            Stock("RM13C4", 50);
            // Close user "X" marks order MO13-C2's line as closed. MO13-C3 stays open and has
            // stock.
            Order(7042, "MO13-C2", "FG13C2", "X", 5403, "RM13C3", 10m);
            var result = Api.Post("api/MOIssueDoc/Create", new[]
            {
                IssueDoc(null, "MO13-C3", null, Line("1", "RM13C4", 1, "5404")),
                IssueDoc(null, "MO13-C2", null, Line("1", "RM13C3", 1, "5403"))
            });

            // The site rolls back, so the document issued before the closed line is answered as failed too.
            Assert.Equal(new[] { "False|该工单行已关闭，无法领料！", "False|该工单行已关闭，无法领料！" },
                Data(result).Select(r => string.Join("|", r["IsSuccess"], r["Message"])));
            // Neither order has a stored issue afterwards, not even the open one.
            Assert.Empty(Rows("SELECT ID FROM rdrecord11 WHERE cMPoCode IN ('MO13-C2', 'MO13-C3')"));
        }

        [Fact]
        public void MOIssueDocCreateDXIssuesTheOrdersComponentsWithTheOrderInTheMemo()
        {
            // 6 of RM13D2 is the full allocated quantity, and 5 of RM13D1 is part of its 10.
            Order(7051, "MO13-D1", "FG13D1", null, 5501, "RM13D1", 10m, 5502, "RM13D2", 6m);
            Stock("RM13D1", 30);
            Stock("RM13D2", 30);
            var result = Api.Post("api/MOIssueDoc/CreateDX", new[]
            {
                IssueDoc(null, "MO13-D1", null, Line("1", "RM13D1", 5, "5501"), Line("2", "RM13D2", 6, "5502"))
            });

            var issue = Assert.Single(Data(result));
            var lines = Details(issue);
            // The memo is the order code plus the line's Define29 ('B7'). iMQuantity is the order
            // line's quantity of 100.
            Assert.Equal(new[] { issue["IssueCode"] + "|MO13-D1-B7|100|领料|21" }, Rows("SELECT cCode, cMemo, iMQuantity, cBusType, cRdCode FROM rdrecord11 WHERE cMPoCode = 'MO13-D1'"));
            Assert.Equal(lines.Select(d => d["DetailID"] + "|" + d["Sequence"] + "|" + d["SourceDetailID"] + "|" + d["Quantity"]),
                Rows("SELECT b.AutoID, b.irowno, b.iMPoIds, b.iQuantity FROM rdrecord11 a JOIN rdrecords11 b ON b.ID = a.ID WHERE a.cMPoCode = 'MO13-D1' ORDER BY b.irowno"));
            // Each allocation's issued quantity equals the line quantity. This route is not
            // checked for the requisition-issued column.
            Assert.Equal(new[] { "5501|5", "5502|6" }, Rows("SELECT AllocateId, IssQty FROM mom_moallocate WHERE MoDId = 7051 ORDER BY AllocateId"));
            // Stock is taken at create: 30-5 = 25 and 30-6 = 24.
            Assert.Equal(new[] { "RM13D1|25", "RM13D2|24" }, Rows("SELECT cInvCode, iQuantity FROM CurrentStock WHERE cInvCode IN ('RM13D1', 'RM13D2') ORDER BY cInvCode"));
        }

        [Fact]
        public void MOIssueDocByPUCreateIssuesARequisitionAndWritesBackRequisitionAndOrder()
        {
            Order(7061, "MO13-B1", "FG13B1", null, 5601, "RM13B1", 10m, 5602, "RM13B2", 10m);
            StandIn.Execute(Catalog, @"
                INSERT INTO MaterialAppVouch (cCode, ID, cRdCode, cDepCode, cHandler) VALUES ('MA13-1', 9301, '21', 'D13', N'李审核');
                INSERT INTO MaterialAppVouchs (AutoID, ID, cInvCode, iQuantity, iMPoIds, cmocode, imoseq, invcode) VALUES
                    (9301, 9301, 'RM13B1', 10, 5601, 'MO13-B1', 1, 'FG13B1'), (9302, 9301, 'RM13B2', 10, 5602, 'MO13-B1', 1, 'FG13B1')");
            Stock("RM13B1", 20);
            Stock("RM13B2", 20);
            // SourceDetailID names requisition lines, not allocations, and IssueCode carries the
            // order code.
            var result = Api.Post("api/MOIssueDocByPU/Create", new[]
            {
                IssueDoc("领料申请单", "MA13-1", "MO13-B1", Line("1", "RM13B1", 6, "9301"), Line("2", "RM13B2", 4, "9302"))
            });

            var issue = Assert.Single(Data(result));
            var lines = Details(issue);
            // The maker is expected to be P13's name, from the posting user rather than the
            // requisition's handler.
            Assert.Equal(new[] { issue["IssueCode"] + "|领料|领料申请单|MA13-1|21|D13|王领料" }, Rows("SELECT cCode, cBusType, cSource, cBusCode, cRdCode, cDepCode, cMaker FROM rdrecord11 WHERE cBusCode = 'MA13-1'"));
            // Lines link back through iMaIDs, the requisition line id, instead of iMPoIds.
            Assert.Equal(lines.Select(d => d["DetailID"] + "|" + d["Sequence"] + "|" + d["SourceDetailID"] + "|" + d["Quantity"]),
                Rows("SELECT b.AutoID, b.irowno, b.iMaIDs, b.iQuantity FROM rdrecord11 a JOIN rdrecords11 b ON b.ID = a.ID WHERE a.cBusCode = 'MA13-1' ORDER BY b.irowno"));
            // The requisition lines record what was issued: 6 and 4.
            Assert.Equal(new[] { "9301|6", "9302|4" }, Rows("SELECT AutoID, fOutQuantity FROM MaterialAppVouchs WHERE ID = 9301 ORDER BY AutoID"));
            // The same quantities reach the order's allocations through the requisition lines'
            // iMPoIds.
            Assert.Equal(new[] { "5601|6|6", "5602|4|4" }, Rows("SELECT AllocateId, IssQty, RequisitionIssQty FROM mom_moallocate WHERE MoDId = 7061 ORDER BY AllocateId"));
            // Stock is taken at create: 20-6 = 14 and 20-4 = 16.
            Assert.Equal(new[] { "RM13B1|14", "RM13B2|16" }, Rows("SELECT cInvCode, iQuantity FROM CurrentStock WHERE cInvCode IN ('RM13B1', 'RM13B2') ORDER BY cInvCode"));
        }

        [Fact]
        public void MOReplenishmentCreateIssuesAReplenishmentAndWritesBackApplicationAndOrder()
        {
            Order(7071, "MO13-R1", "FG13R1", null, 5701, "RM13R1", 10m, 5702, "RM13R2", 10m);
            // Replenishment RA13-1: detail 9401 asks 3 for allocation 5701, and detail 9402 asks 2
            // for 5702.
            StandIn.Execute(Catalog, @"
                INSERT INTO mom_replenishapply (ApplyId, DocCode) VALUES (9401, 'RA13-1');
                INSERT INTO mom_replenishapplydtl (ApplyDId, ApplyId, MoAllocateId, ApplyQty) VALUES (9401, 9401, 5701, 3), (9402, 9401, 5702, 2)");
            Stock("RM13R1", 10);
            Stock("RM13R2", 10);
            // SourceDetailID names replenishment details, and IssueCode carries the order code.
            var result = Api.Post("api/MOReplenishment/Create", new[]
            {
                IssueDoc(null, "RA13-1", "MO13-R1", Line("1", "RM13R1", 3, "9401"), Line("2", "RM13R2", 2, "9402"))
            });

            var issue = Assert.Single(Data(result));
            var lines = Details(issue);
            // The header is flagged as a complement (bIsComplement 1) and sourced from the
            // replenishment.
            Assert.Equal(new[] { issue["IssueCode"] + "|领料|子件补料申请单|RA13-1|21|1" }, Rows("SELECT cCode, cBusType, cSource, cBusCode, cRdCode, bIsComplement FROM rdrecord11 WHERE cBusCode = 'RA13-1'"));
            // Each line keeps its replenishment detail and code, and its iMPoIds is the allocation
            // that detail points to (9401 to 5701, 9402 to 5702).
            Assert.Equal(lines.Select(d => d["DetailID"] + "|" + d["Sequence"] + "|" + d["SourceDetailID"] + "|RA13-1|" + (d["SourceDetailID"].ToString() == "9401" ? "5701" : "5702") + "|" + d["Quantity"]),
                Rows("SELECT b.AutoID, b.irowno, b.applydid, b.applycode, b.iMPoIds, b.iQuantity FROM rdrecord11 a JOIN rdrecords11 b ON b.ID = a.ID WHERE a.cBusCode = 'RA13-1' ORDER BY b.irowno"));
            // The completed quantity on each replenishment detail equals what was issued.
            Assert.Equal(new[] { "9401|3", "9402|2" }, Rows("SELECT ApplyDId, CmplQty FROM mom_replenishapplydtl WHERE ApplyId = 9401 ORDER BY ApplyDId"));
            // The issue is counted twice on each allocation, as issued and as replenished.
            Assert.Equal(new[] { "5701|3|3", "5702|2|2" }, Rows("SELECT AllocateId, IssQty, ReplenishQty FROM mom_moallocate WHERE MoDId = 7071 ORDER BY AllocateId"));
            // Stock is taken at create: 10-3 = 7 and 10-2 = 8.
            Assert.Equal(new[] { "RM13R1|7", "RM13R2|8" }, Rows("SELECT cInvCode, iQuantity FROM CurrentStock WHERE cInvCode IN ('RM13R1', 'RM13R2') ORDER BY cInvCode"));
        }

        [Fact]
        public void MOIssueDocApproveSetsTheApproverAndTakesTheStockAndItsToBeIssued()
        {
            // Allocation id 0 means the lines point at no order. Stock holds 20 on hand with
            // exactly the lines' quantities pending issue.
            Issue(9501, "MI13-A1", 9501, "RM13A1", 4m, 0, 9502, "RM13A2", 3m, 0);
            Stock("RM13A1", 20, 4);
            Stock("RM13A2", 20, 3);
            // Both flags are on, so approval should lower on-hand and pending quantities together.
            var result = Api.Post("api/MOIssueDoc/Approve", new[]
            {
                new { ID = "9501", User = "P13", MTime = "2024-01-01", WorkPoint = Catalog, UpdateStock = true, UpdateTodoQuantity = true }
            });

            Assert.True((bool)result["Success"], (string)result["Message"]);
            // The handler and verify date are expected to be P13's name and today's date.
            Assert.Equal(new[] { "王领料|" + DateTime.Now.ToString("yyyy-MM-dd") + "|True" }, Rows("SELECT cHandler, dVeriDate, CAST(CASE WHEN dnverifytime IS NULL THEN 0 ELSE 1 END AS bit) FROM rdrecord11 WHERE ID = 9501"));
            // On-hand drops by the line quantity (20-4 = 16, 20-3 = 17), and pending drops to 0.
            // Stock leaves fOutNum unset, so ISNULL reads a NULL as 0.
            Assert.Equal(new[] { "RM13A1|16|0|0", "RM13A2|17|0|0" },
                Rows("SELECT cInvCode, iQuantity, fOutQuantity, ISNULL(fOutNum, 0) FROM CurrentStock WHERE cInvCode IN ('RM13A1', 'RM13A2') ORDER BY cInvCode"));
        }

        [Fact]
        public void MOIssueDocDeleteRemovesTheIssuesAndTheirLines()
        {
            // Allocation id 0 means these issues point at no order.
            Issue(9601, "MI13-X1", 9601, "RM13X1", 1m, 0);
            Issue(9602, "MI13-X2", 9602, "RM13X2", 2m, 0);
            // The issues are deleted by header id, sent as a string.
            var result = Api.Post("api/MOIssueDoc/Delete", new[] { "9601", "9602" }
                .Select(id => new { ID = id, User = "P13", MTime = "2024-01-01", WorkPoint = Catalog }));

            Assert.True((bool)result["Success"], (string)result["Message"]);
            // A single UNION ALL covers headers and lines, so a leftover row in either table fails
            // the test.
            Assert.Empty(Rows("SELECT ID FROM rdrecord11 WHERE ID IN (9601, 9602) UNION ALL SELECT ID FROM rdrecords11 WHERE ID IN (9601, 9602)"));
        }
    }
}
