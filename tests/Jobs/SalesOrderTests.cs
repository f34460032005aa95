/*
 * Drives the sales order, delivery notice, return notice and return lookup routes against catalog
 * UFDATA_016_2024, and checks the rows that come back and the rows left in the database. Seed
 * helpers write orders, notices and purchase orders directly. Request builders shape the JSON for
 * copying a purchase order, for a new priced order, and for each document key. Rows flattens
 * results to "|"-separated columns and ";"-separated rows. Identity reads the account's ID
 * counters in UFSystem, so tests can predict header and line IDs. A static counter gives each test
 * its own order number, and the chain test runs an order through notices, an issue and a return in
 * sequence.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrilaTro.Tests
{
    /// <summary>
    /// Sales orders (SO_SOMain) through SalesOrder, delivery notices and their returns
    /// (DispatchList) through SalesDeliveryNotice, and the returns' lookup through SalesReturnBack.
    /// </summary>
    [Collection("StandIn")]
    public class SalesOrderTests
    {
        /// <summary>
        /// Every seed, query and request WorkPoint uses this catalog. Only the ID counters live in
        /// UFSystem.
        /// </summary>
        private const string Catalog = "UFDATA_016_2024";
        /// <summary>
        /// Each test does ++next to get its own number. That number serves as an order ID and as
        /// part of codes and line keys, so no two tests share rows. Sharing the "StandIn"
        /// collection keeps the increments from running at the same time.
        /// </summary>
        private static int next;

        /// <summary>
        /// P16 (王五) is the default requester and appears as maker. Q16 (赵六) is used as approver.
        /// DEF_IDs 95 and 71 are expected as iVTid. The Userdefine row maps alias ZX to 渠道直销.
        /// </summary>
        static SalesOrderTests()
        {
            StandIn.Execute(Catalog, @"
INSERT INTO Person (cPersonCode, cPersonName, cDepCode) VALUES ('P16', N'王五', 'D16'), ('Q16', N'赵六', 'D16');
INSERT INTO Department (cDepCode, cDepName) VALUES ('D16', N'销售部');
INSERT INTO Customer (cCusCode, cCusName, cCusOAddress, cCusPerson) VALUES ('C16', N'华东客户', N'上海', N'钱七');
INSERT INTO Inventory (cInvCode, cInvName, cSAComUnitCode) VALUES ('G1', N'甲', 'U1'), ('G2', N'乙', 'U2');
INSERT INTO Vouchers (CardNumber, CardName, DEF_ID) VALUES ('17', N'销售订单', 95), ('05', N'发货单', 71), ('0303', N'销售出库单', 39);
INSERT INTO UserDef (cID, cClass, cItem) VALUES ('H2', N'单据头', N'扩展自定义项2');
INSERT INTO Userdefine (cID, cValue, cAlias) VALUES ('H2', N'渠道直销', N'ZX');");
            // The account's ID counters, above the IDs of the documents made up below.
            StandIn.Execute("UFSystem", "INSERT INTO UA_Identity (cAcc_Id, cVouchType, iFatherId, iChildId) VALUES "
                + "('016', 'Somain', 2000, 20000), ('016', 'DelNote', 3000, 30000)");
        }

        /// <summary>Order SO{n} (ID n, maker 王五) with lines n*10+1 (G1, 10 at 5) and n*10+2 (G2, 20 at 6); returns the lines' AutoIDs.</summary>
        private static int[] Order(int n)
        {
            // Line keys are joined as text: n = 3 gives 31 and 32, with iRowNo 1 and 2.
            StandIn.Execute(Catalog, string.Format(@"
INSERT INTO SO_SOMain (ID, cSOCode, cSTCode, cCusCode, cDepCode, cexch_name, iExchRate, iTaxRate, cBusType, cMemo, cMaker, dcreatesystime)
VALUES ({0}, 'SO{0}', '01', 'C16', 'D16', N'人民币', 1, 13, N'普通销售', N'订单{0}', N'王五', GETDATE());
INSERT INTO SO_SODetails (iSOsID, ID, iRowNo, cSOCode, cInvCode, cInvName, iQuantity, iUnitPrice, iTaxRate) VALUES
    ({0}1, {0}, 1, 'SO{0}', 'G1', N'甲', 10, 5, 13), ({0}2, {0}, 2, 'SO{0}', 'G2', N'乙', 20, 6, 13);", n));
            // The insert sets no AutoID, so it is read back in row order. Rows joins rows with
            // ";", and splitting on ";" gives one ID per line.
            return Rows("SELECT AutoID FROM SO_SODetails WHERE ID = " + n + " ORDER BY iRowNo").Split(';').Select(int.Parse).ToArray();
        }

        /// <summary>
        /// Notice {code} (DLID id, maker 王五) of order n with lines id*10+1 (G1) and id*10+2 (G2)
        /// in warehouse W16, batches B1 and B2, on order lines n*10+1 and n*10+2.
        /// </summary>
        private static void Notice(int n, int id, string code, decimal q1, decimal q2)
        {
            // id can differ from n (tests use n and n*100), so one order can carry two notices.
            // Lines id1 and id2 point at order lines n1 and n2, and the ship address 上海浦东 is what
            // a return notice copies.
            StandIn.Execute(Catalog, string.Format(@"
INSERT INTO DispatchList (DLID, cDLCode, cVouchType, cSOCode, cCusCode, cDepCode, cSTCode, cexch_name, iExchRate, iTaxRate, cShipAddress, cMaker, dcreatesystime)
VALUES ({1}, '{2}', '05', 'SO{0}', 'C16', 'D16', '01', N'人民币', 1, 13, N'上海浦东', N'王五', GETDATE());
INSERT INTO DispatchLists (AutoID, DLID, iDLsID, iSOsID, cWhCode, cInvCode, iQuantity, cBatch, cordercode, irowno) VALUES
    ({1}1, {1}, {1}1, {0}1, 'W16', 'G1', {3}, 'B1', 'SO{0}', 1), ({1}2, {1}, {1}2, {0}2, 'W16', 'G2', {4}, 'B2', 'SO{0}', 2);", n, id, code, q1, q2));
        }

        private static string Rows(string sql, string catalog = Catalog)
        {
            // Decimals print with up to two places (56.50 gives 56.5), bools print as 1 or 0, and
            // dates print as the day only, to match Today. DBNull prints as empty, so "4|" means
            // the second column is null.
            return string.Join(";", Api.Query(catalog, sql).Rows.Cast<DataRow>()
                .Select(r => string.Join("|", r.ItemArray.Select(v => v is decimal d ? d.ToString("0.##") : v is bool f ? (f ? "1" : "0") : v is DateTime t ? t.ToString("yyyy-MM-dd") : v.ToString()))));
        }

        private static string Identity(string type)
        {
            // Reads from UFSystem and returns "father|child", for example "2000|20000" before any
            // create.
            return Rows("SELECT iFatherId, iChildId FROM UA_Identity WHERE cAcc_Id = '016' AND cVouchType = '" + type + "'", "UFSystem");
        }

        private static JObject Doc(string key, object value, string user = "P16")
        {
            // MTime is one day before now. The user defaults to P16, and the approval tests pass
            // Q16.
            return new JObject { [key] = JToken.FromObject(value), ["User"] = user, ["MTime"] = DateTime.Now.AddDays(-1), ["WorkPoint"] = Catalog };
        }

        private static string Today => DateTime.Now.ToString("yyyy-MM-dd");

        /// <summary>Purchase order n (lines n*10+1: G1, 10 at 5 and n*10+2: G2, 20 at 6) and the SalesOrder/Create request S{n} copying it.</summary>
        private static JObject CopyOrder(int n)
        {
            // Purchase order n has lines n1 and n2. Their tax prices, 5.65 and 6.78, are 13% above
            // the net prices 5 and 6.
            StandIn.Execute(Catalog, string.Format(@"
INSERT INTO PO_Pomain (POID, cPOID, cexch_name, nflat, iTaxRate, cMemo) VALUES ({0}, 'PO{0}', N'人民币', 1, 13, N'采购{0}');
INSERT INTO PO_Podetails (ID, POID, cInvCode, iQuantity, iUnitPrice, iTaxPrice, iMoney, iTax, iSum, iPerTaxRate) VALUES
    ({0}1, {0}, 'G1', 10, 5, 5.65, 50, 6.5, 56.5, 13), ({0}2, {0}, 'G2', 20, 6, 6.78, 120, 15.6, 135.6, 13);", n));
            // The test expects S{n} to be kept in cDefine12, while the order itself takes the
            // purchase code PO{n}.
            JObject order = Doc("SOCode", "S" + n);
            // POID and each line's PODetailID name the purchase order and lines to copy.
            order["CusCode"] = "C16"; order["DepCode"] = "D16"; order["POID"] = n.ToString();
            order["details"] = new JArray(new JObject { ["Sequence"] = "1", ["Quantity"] = 10, ["PODetailID"] = n + "1" },
                new JObject { ["Sequence"] = "2", ["Quantity"] = 20, ["PODetailID"] = n + "2" });
            return order;
        }

        /// <summary>A SalesOrderNew/Create request of C16 in 美元 at 7 whose lines each have 3 of inv at the net or the tax-inclusive price.</summary>
        private static JObject NewOrder(params (int row, string inv, decimal net, decimal gross)[] lines)
        {
            // SOCode is left empty, and the test expects a code generated from the current month.
            JObject order = Doc("SOCode", "");
            // Each field is given as "name=value" and split on "=": "cDefine4=" yields an empty
            // string. cDefine1=Q16 is expected back as 赵六, and chdefine2=ZX as 渠道直销.
            foreach (var f in new[] { "CusCode=C16", "DepCode=D16", "cSTCode=01", "cPersonCode=P16", "cexch_name=美元", "cMemo=新单", "cDefine1=Q16", "cDefine4=", "cDefine10=", "chdefine2=ZX" })
                order[f.Split('=')[0]] = f.Split('=')[1];
            order["iExchRate"] = 7; order["iTaxRate"] = 13;
            order["details"] = new JArray(lines.Select(x =>
            {
                // Each line is for 3 pieces. A line may give only the net price or only the gross
                // price, with the other as 0.
                var l = new JObject { ["iRowNo"] = x.row, ["cInvCode"] = x.inv, ["Quantity"] = 3, ["Amount"] = 0, ["iUnitPrice"] = x.net, ["iTaxUnitPrice"] = x.gross,
                    ["iTaxRate"] = 13, ["bgift"] = false, ["dPreDate"] = "2024-06-30", ["dPreMoDate"] = "", ["cDefine25"] = "", ["cDefine36"] = "" };
                // Every cbdefine listed is sent blank. cbdefine1 is then set to "L" plus the item
                // code, which the test reads back from the line's extension row.
                foreach (int k in new[] { 1, 2, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25 }) l["cbdefine" + k] = "";
                l["cbdefine1"] = "L" + x.inv;
                return l;
            }));
            return order;
        }

        [Fact]
        public void CreateCopiesPurchaseOrderIntoSalesOrder()
        {
            int n = ++next;

            JObject res = Api.Post("api/SalesOrder/Create", new[] { CopyOrder(n) });

            Assert.True((bool)res["Success"], (string)res["Message"]);
            JArray rows = JArray.Parse((string)res["Data"]);
            // The copied order takes the purchase code PO{n}, and the customer name comes from the
            // Customer seed.
            Assert.Equal(new[] { "PO" + n + "|华东客户|1|G1|10", "PO" + n + "|华东客户|2|G2|20" },
                rows.Select(r => r["cSOCode"] + "|" + r["cCusName"] + "|" + r["iRowNo"] + "|" + r["cInvCode"] + "|" + (decimal)r["iQuantity"]));
            int id = (int)rows[0]["ID"];
            // The child counter after the create is the ID of the first line. The header ID must
            // equal the father counter.
            int line = int.Parse(Identity("Somain").Split('|')[1]);
            Assert.Equal(id + "|" + line, Identity("Somain"));
            // cinvoicecompany is the customer itself, cMaker is the name of P16, and iVTid 95
            // comes from Vouchers. Currency, rate, tax and memo come from the purchase order
            // header.
            Assert.Equal("PO" + n + "|C16|华东客户|上海|钱七|C16|王五|95|S" + n + "|人民币|1|13|采购" + n,
                Rows("SELECT cSOCode, cCusCode, cCusName, cCusOAddress, ccusperson, cinvoicecompany, cMaker, iVTid, cDefine12, cexch_name, iExchRate, iTaxRate, cMemo FROM SO_SOMain WHERE ID = " + id));
            // iSum is quantity times tax price: 10 × 5.65 = 56.5 and 20 × 6.78 = 135.6. cDefine28
            // keeps the purchase line ID, and the second line's iSOsID is one below the first.
            Assert.Equal(line + "|1|G1|甲|10|5|56.5|" + n + "1;" + (line - 1) + "|2|G2|乙|20|6|135.6|" + n + "2",
                Rows("SELECT iSOsID, iRowNo, cInvCode, cInvName, iQuantity, iUnitPrice, iSum, cDefine28 FROM SO_SODetails WHERE ID = " + id + " ORDER BY iRowNo"));
        }

        [Fact]
        public void CreateNewPricesNetAndTaxInclusiveLines()
        {
            // G1 gives only a net price of 10. G2 gives only a gross price of 11.3, and its row
            // number is 0.
            JObject res = Api.Post("api/SalesOrderNew/Create", new[] { NewOrder((1, "G1", 10, 0), (0, "G2", 0, 11.3m)) });

            Assert.True((bool)res["Success"], (string)res["Message"]);
            JArray rows = JArray.Parse((string)res["Data"]);
            int id = (int)rows[0]["ID"];
            string code = (string)rows[0]["cSOCode"];
            // The code is the current year and month followed by four digits.
            Assert.Matches("^" + DateTime.Now.ToString("yyyyMM") + @"\d{4}$", code);
            int line = int.Parse(Identity("Somain").Split('|')[1]);
            Assert.Equal(id + "|" + line, Identity("Somain"));
            // The verifier is 王五, the same as the maker. cDefine1 holds 赵六, and the extension row
            // holds 渠道直销 for ZX.
            Assert.Equal(code + "|01|P16|赵六|王五|王五|美元|7|13|华东客户|C16|新单|渠道直销",
                Rows("SELECT a.cSOCode, cSTCode, cPersonCode, cDefine1, cMaker, cVerifier, cexch_name, iExchRate, iTaxRate, cCusName, cinvoicecompany, cMemo, e.chdefine2 "
                    + "FROM SO_SOMain a JOIN SO_SOMain_extradefine e ON a.ID = e.ID WHERE a.ID = " + id));
            // 10 net or 11.3 with 13% tax, 3 of each, at 7 to the local currency.
            Assert.Equal(line + "|1|G1|U1|10|11.3|30|3.9|33.9|70|210|27.3|237.3|LG1;" + (line - 1) + "|2|G2|U2|10|11.3|30|3.9|33.9|70|210|27.3|237.3|LG2",
                Rows("SELECT a.iSOsID, iRowNo, cInvCode, cUnitID, iUnitPrice, iTaxUnitPrice, iMoney, iTax, iSum, iNatUnitPrice, iNatMoney, iNatTax, iNatSum, e.cbdefine1 "
                    + "FROM SO_SODetails a JOIN SO_SODetails_extradefine e ON a.iSOsID = e.iSOsID WHERE a.ID = " + id + " ORDER BY iRowNo"));
        }

        [Fact]
        public void GetReturnsTheAskedOrders()
        {
            int a = ++next, b = ++next;
            Order(a);
            Order(b);

            JObject res = Api.Post("api/SalesOrder/Get", new[] { Doc("SOCode", "SO" + a), Doc("SOCode", "SO" + b) });

            Assert.True((bool)res["Success"], (string)res["Message"]);
            // cDepName comes from the Department seed, and rows come back order by order, line by
            // line.
            Assert.Equal(new[] { "SO" + a + "|华东客户|销售部|1|G1|10", "SO" + a + "|华东客户|销售部|2|G2|20", "SO" + b + "|华东客户|销售部|1|G1|10", "SO" + b + "|华东客户|销售部|2|G2|20" },
                JArray.Parse((string)res["Data"]).Select(r => r["cSOCode"] + "|" + r["cCusName"] + "|" + r["cDepName"] + "|" + r["iRowNo"] + "|" + r["cInvCode"] + "|" + (decimal)r["iQuantity"]));
        }

        [Fact]
        public void ApproveRecordsApproverAndDate()
        {
            int a = ++next, b = ++next;
            Order(a);
            Order(b);

            JObject res = Api.Post("api/SalesOrder/Approve", new[] { Doc("ID", a.ToString(), "Q16"), Doc("ID", b.ToString(), "Q16") });

            Assert.True((bool)res["Success"], (string)res["Message"]);
            // The verifier is the name of Q16, the maker is unchanged, and both approval dates are
            // today.
            Assert.Equal(a + "|王五|赵六|" + Today + "|" + Today + ";" + b + "|王五|赵六|" + Today + "|" + Today,
                Rows("SELECT ID, cMaker, cVerifier, dverifydate, dverifysystime FROM SO_SOMain WHERE ID IN (" + a + "," + b + ") ORDER BY ID"));
        }

        [Fact]
        public void DeleteRemovesOrdersWithTheirLinesAndExtensionRows()
        {
            int a = ++next, b = ++next;
            Order(a);
            Order(b);
            // Extension rows are added only for order a, so b is deleted with none.
            StandIn.Execute(Catalog, string.Format("INSERT INTO SO_SOMain_extradefine (ID) VALUES ({0}); INSERT INTO SO_SODetails_extradefine (iSOsID) VALUES ({0}1), ({0}2)", a));

            JObject res = Api.Post("api/SalesOrder/Delete", new[] { Doc("ID", a.ToString()), Doc("ID", b.ToString()) });

            Assert.True((bool)res["Success"], (string)res["Message"]);
            // All four counts are 0, including the extension rows of a.
            Assert.Equal("0|0|0|0", Rows(string.Format("SELECT (SELECT COUNT(*) FROM SO_SOMain WHERE ID IN ({0},{1})), (SELECT COUNT(*) FROM SO_SODetails WHERE ID IN ({0},{1})),"
                + " (SELECT COUNT(*) FROM SO_SOMain_extradefine WHERE ID = {0}), (SELECT COUNT(*) FROM SO_SODetails_extradefine WHERE iSOsID IN ({0}1,{0}2))", a, b)));
        }

        [Fact]
        public void ApproveByUnknownUserIsRefused()
        {
            int n = ++next;
            Order(n);

            // NOBODY has no Person row.
            JObject res = Api.Post("api/SalesOrder/Approve", new[] { Doc("ID", n.ToString(), "NOBODY") });

            Assert.False((bool)res["Success"]);
            Assert.Equal("人员编码不存在：NOBODY", (string)res["Message"]);
            // The order still carries its seeded maker.
            Assert.Equal("王五", Rows("SELECT cMaker FROM SO_SOMain WHERE ID = " + n));
        }

        [Fact]
        public void CreateNoticeFromOrderAddsToShipped()
        {
            int n = ++next;
            int[] lines = Order(n);
            JObject notice = Doc("SOCode", "SO" + n);
            notice["CusCode"] = "C16"; notice["DepCode"] = "D16";
            // SODetailID names an order line by its AutoID. Amount is the piece count: 0 on the
            // first line, 2 on the second.
            notice["details"] = new JArray(new JObject { ["Sequence"] = "1", ["InvCode"] = "G1", ["Quantity"] = 4, ["Amount"] = 0, ["SODetailID"] = lines[0].ToString() },
                new JObject { ["Sequence"] = "2", ["InvCode"] = "G2", ["Quantity"] = 5, ["Amount"] = 2, ["SODetailID"] = lines[1].ToString() });

            JObject res = Api.Post("api/SalesDeliveryNotice/Create", new[] { notice });

            Assert.True((bool)res["Success"], (string)res["Message"]);
            JArray rows = JArray.Parse((string)res["Data"]);
            int id = (int)rows[0]["DLID"];
            string code = (string)rows[0]["cDLCode"];
            Assert.Matches("^" + DateTime.Now.ToString("yyyyMM") + @"\d{4}$", code);
            int first = (int)rows.OrderBy(r => (int)r["irowno"]).First()["AutoID"];
            Assert.Equal(new[] { first + "|1|G1|4|SO" + n, (first - 1) + "|2|G2|5|SO" + n },
                rows.OrderBy(r => (int)r["irowno"]).Select(r => r["AutoID"] + "|" + r["irowno"] + "|" + r["cInvCode"] + "|" + (decimal)r["iQuantity"] + "|" + r["cordercode"]));
            // bReturnFlag 0 marks an ordinary notice, and iVTid 71 comes from Vouchers card 05.
            Assert.Equal(code + "|05|0|SO" + n + "|C16|华东客户|王五|71|01|人民币|13",
                Rows("SELECT cDLCode, cVouchType, bReturnFlag, cSOCode, cCusCode, cCusName, cMaker, iVTid, cSTCode, cexch_name, iTaxRate FROM DispatchList WHERE DLID = " + id));
            // iDLsID equals AutoID. iNum is null for an Amount of 0 and 2 for an Amount of 2.
            // iSOsID comes back as n1 and n2, and name and price come from the order lines.
            Assert.Equal(first + "|" + first + "|G1|4||0|" + n + "1|甲|5;" + (first - 1) + "|" + (first - 1) + "|G2|5|2|0|" + n + "2|乙|6",
                Rows("SELECT AutoID, iDLsID, cInvCode, iQuantity, iNum, fOutQuantity, iSOsID, cInvName, iUnitPrice FROM DispatchLists WHERE DLID = " + id + " ORDER BY irowno"));
            // The order lines show 4 and 5 as shipped (iFHQuantity), while foutquantity stays
            // null.
            Assert.Equal("4|;5|", Rows("SELECT iFHQuantity, foutquantity FROM SO_SODetails WHERE ID = " + n + " ORDER BY iRowNo"));
        }

        [Fact]
        public void CreateNoticeOnMissingOrderLineIsRefusedAndWritesNothing()
        {
            int n = ++next;
            Order(n);
            JObject notice = Doc("SOCode", "SO" + n);
            notice["CusCode"] = "C16"; notice["DepCode"] = "D16";
            notice["details"] = new JArray(new JObject { ["Sequence"] = "1", ["InvCode"] = "G1", ["Quantity"] = 4, ["Amount"] = 0, ["SODetailID"] = "999999" });

            JObject res = Api.Post("api/SalesDeliveryNotice/Create", new[] { notice });

            Assert.False((bool)res["Success"]);
            // StartsWith is used because the message goes on after this text.
            Assert.StartsWith("生成销售出库单表体失败！销售订单号：SO" + n + "；异常：生成销售出库单表体失败，受影响行数<=0；", (string)res["Message"]);
            // No notice row remains for the order.
            Assert.Equal("0", Rows("SELECT COUNT(*) FROM DispatchList WHERE cSOCode = 'SO" + n + "'"));
        }

        [Fact]
        public void GetNoticeReturnsTheAskedNotices()
        {
            int n = ++next;
            Order(n);
            // DLIDs n and n*100 keep the keys of two notices on one order apart.
            Notice(n, n, "DA" + n, 4, 5);
            Notice(n, n * 100, "DB" + n, 1, 2);

            JObject res = Api.Post("api/SalesDeliveryNotice/Get", new[] { Doc("SDNCode", "DA" + n), Doc("SDNCode", "DB" + n) });

            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal(new[] { "DA" + n + "|华东客户|销售部|G1|4", "DA" + n + "|华东客户|销售部|G2|5", "DB" + n + "|华东客户|销售部|G1|1", "DB" + n + "|华东客户|销售部|G2|2" },
                JArray.Parse((string)res["Data"]).Select(r => r["cDLCode"] + "|" + r["cCusName"] + "|" + r["cDepName"] + "|" + r["cInvCode"] + "|" + (decimal)r["iQuantity"]));
        }

        [Fact]
        public void ApproveNoticeRecordsApproverAndDate()
        {
            int n = ++next;
            Order(n);
            Notice(n, n, "DA" + n, 4, 5);
            Notice(n, n * 100, "DB" + n, 1, 2);

            // The documents are named by DLID.
            JObject res = Api.Post("api/SalesDeliveryNotice/Approve", new[] { Doc("ID", n.ToString(), "Q16"), Doc("ID", (n * 100).ToString(), "Q16") });

            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal(n + "|王五|赵六|" + Today + "|" + Today + ";" + n * 100 + "|王五|赵六|" + Today + "|" + Today,
                Rows("SELECT DLID, cMaker, cVerifier, dverifydate, dverifysystime FROM DispatchList WHERE DLID IN (" + n + "," + n * 100 + ") ORDER BY DLID"));
        }

        [Fact]
        public void DeleteNoticeRemovesNoticesAndTheirLines()
        {
            int n = ++next;
            Order(n);
            Notice(n, n, "DA" + n, 4, 5);
            Notice(n, n * 100, "DB" + n, 1, 2);

            JObject res = Api.Post("api/SalesDeliveryNotice/Delete", new[] { Doc("ID", n.ToString()), Doc("ID", (n * 100).ToString()) });

            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal("0|0", Rows("SELECT (SELECT COUNT(*) FROM DispatchList WHERE DLID IN (" + n + "," + n * 100 + ")), (SELECT COUNT(*) FROM DispatchLists WHERE DLID IN (" + n + "," + n * 100 + "))"));
        }

        [Fact]
        public void CreateReturnNoticeFromShippedLinesLowersShipped()
        {
            int n = ++next;
            Order(n);
            Notice(n, n, "DL" + n, 4, 5);
            // Marks the order lines fully shipped (10 and 20). Adds issue lines n01 and n02 (n = 5
            // gives 501) on notice lines n1 and n2, with batches X1 and X2.
            StandIn.Execute(Catalog, string.Format(@"
UPDATE SO_SODetails SET iFHQuantity = iQuantity, fVeriDispQty = iQuantity WHERE ID = {0};
INSERT INTO rdrecords32 (AutoID, ID, cInvCode, iQuantity, cBatch, iDLsID) VALUES ({0}01, {0}, 'G1', 4, 'X1', {0}1), ({0}02, {0}, 'G2', 5, 'X2', {0}2);", n));
            JObject back = Doc("SDNCode", "DL" + n);
            back["SOCode"] = "SO" + n;
            // SDNDetailID names the issue line, and the quantities 2 and 3 are sent positive.
            back["details"] = new JArray(new JObject { ["Sequence"] = "1", ["InvCode"] = "G1", ["Quantity"] = 2, ["Amount"] = 0, ["SDNDetailID"] = n + "01" },
                new JObject { ["Sequence"] = "2", ["InvCode"] = "G2", ["Quantity"] = 3, ["Amount"] = 0, ["SDNDetailID"] = n + "02" });

            JObject res = Api.Post("api/CreateSalesDeliveryNoticeout/Create", new[] { back });

            Assert.True((bool)res["Success"], (string)res["Message"]);
            JArray rows = JArray.Parse((string)res["Data"]);
            int id = (int)rows[0]["DLID"];
            string code = (string)rows[0]["cDLCode"];
            Assert.Matches("^" + DateTime.Now.ToString("yyyyMM") + @"\d{4}$", code);
            // bReturnFlag 1 marks a return. The ship address is copied from the notice, and maker
            // and verifier are both 王五.
            Assert.Equal(code + "|1|SO" + n + "|C16|上海浦东|人民币|王五|王五|71",
                Rows("SELECT cDLCode, bReturnFlag, cSOCode, cCusCode, cShipAddress, cexch_name, cMaker, cVerifier, iVTid FROM DispatchList WHERE DLID = " + id));
            int first = (int)rows.OrderBy(r => (int)r["irowno"]).First()["AutoID"];
            // iCorID and isaleoutid keep the issue line ID. Warehouse, batch (B1, not the issue's
            // X1) and order line come from the notice line, and quantities are stored negative.
            Assert.Equal(first + "|" + first + "|" + n + "01|" + n + "01|W16|G1|-2|B1|" + n + "1;" + (first - 1) + "|" + (first - 1) + "|" + n + "02|" + n + "02|W16|G2|-3|B2|" + n + "2",
                Rows("SELECT AutoID, iDLsID, iCorID, isaleoutid, cWhCode, cInvCode, iQuantity, cBatch, iSOsID FROM DispatchLists WHERE DLID = " + id + " ORDER BY irowno"));
            // Shipped and verified quantities both fall: 10 − 2 = 8 and 20 − 3 = 17.
            Assert.Equal("8|8;17|17", Rows("SELECT iFHQuantity, fVeriDispQty FROM SO_SODetails WHERE ID = " + n + " ORDER BY iRowNo"));
            // The original notice lines record 2 and 3 as returned.
            Assert.Equal("2;3", Rows("SELECT iRetQuantity FROM DispatchLists WHERE DLID = " + n + " ORDER BY irowno"));
        }

        [Fact]
        public void OrdersNoticesIssueAndReturnRunAsAChain()
        {
            int n = ++next;
            // The new order is created first, so the copied order's ID can be checked against it.
            JObject res = Api.Post("api/SalesOrderNew/Create", new[] { NewOrder((1, "G1", 10, 0)) });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            int newId = (int)JArray.Parse((string)res["Data"])[0]["ID"];

            res = Api.Post("api/SalesOrder/Create", new[] { CopyOrder(n) });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            JArray order = JArray.Parse((string)res["Data"]);
            int id = (int)order[0]["ID"];
            // The copied order takes the very next header ID.
            Assert.Equal(newId + 1, id);
            res = Api.Post("api/SalesOrder/Approve", new[] { Doc("ID", id.ToString(), "Q16") });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            Assert.Equal("王五|赵六", Rows("SELECT cMaker, cVerifier FROM SO_SOMain WHERE ID = " + id));

            // Two notices of 6 (3 pieces) and 4 (1 piece) on the order's line of 10 G1 in 5 pieces:
            // the notice that completes the line takes the piece left over.
            StandIn.Execute(Catalog, "UPDATE SO_SODetails SET iNum = 5 WHERE ID = " + id + " AND iRowNo = 1");
            // The notices are posted one after the other, in the order listed.
            var notices = new[] { (quantity: 6, pieces: 3), (quantity: 4, pieces: 1) }.Select(q =>
            {
                // PO{n} is the code the copied order took.
                JObject notice = Doc("SOCode", "PO" + n);
                notice["CusCode"] = "C16"; notice["DepCode"] = "D16";
                // The first row of the create response is the G1 line.
                notice["details"] = new JArray(new JObject { ["Sequence"] = "1", ["InvCode"] = "G1", ["Quantity"] = q.quantity, ["Amount"] = q.pieces, ["SODetailID"] = order[0]["AutoID"].ToString() });
                JObject r = Api.Post("api/SalesDeliveryNotice/Create", new[] { notice });
                Assert.True((bool)r["Success"], (string)r["Message"]);
                return JArray.Parse((string)r["Data"])[0];
            }).ToArray();
            // Shipped on the line: 6 + 4 = 10.
            Assert.Equal("10|", Rows("SELECT iFHQuantity, foutquantity FROM SO_SODetails WHERE ID = " + id + " AND iRowNo = 1"));

            // The second notice issued whole, then 1 of it returned.
            var issue = new JObject { ["SDNCode"] = notices[1]["cDLCode"], ["WHCode"] = "W16", ["User"] = "P16", ["MTime"] = DateTime.Now.AddDays(-1), ["WorkPoint"] = Catalog,
                ["UpdateStock"] = false, ["UpdateTodoQuantity"] = false, ["details"] = new JArray(new JObject { ["Sequence"] = "1", ["InvCode"] = "G1", ["Quantity"] = 4, ["Amount"] = 0,
                    ["SDNDetailID"] = notices[1]["AutoID"].ToString(), ["ProjectCode"] = "", ["BatchCode"] = "", ["LogIds"] = "" }) };
            // Issues all 4 of the second notice with UpdateStock and UpdateTodoQuantity off.
            res = Api.Post("api/SalesShipmentDoc/Create", new[] { issue });
            Assert.True((bool)res["Success"], (string)res["Message"]);
            JToken doc = JArray.Parse((string)res["Data"])[0];
            Assert.True((bool)doc["IsSuccess"], (string)doc["Message"]);
            JObject back = Doc("SDNCode", (string)notices[1]["cDLCode"]);
            back["SOCode"] = "PO" + n;
            // The return names the issue line by the DetailID in the issue response.
            back["details"] = new JArray(new JObject { ["Sequence"] = "1", ["InvCode"] = "G1", ["Quantity"] = 1, ["Amount"] = 0, ["SDNDetailID"] = doc["details"][0]["DetailID"].ToString() });
            res = Api.Post("api/CreateSalesDeliveryNoticeout/Create", new[] { back });
            Assert.True((bool)res["Success"], (string)res["Message"]);

            // Sorted by quantity, largest first. The second notice has 2 pieces (5 − 3) rather
            // than the 1 asked for, 4 out and 1 returned.
            Assert.Equal(notices[0]["AutoID"] + "|6|3|0|0;" + notices[1]["AutoID"] + "|4|2|4|1",
                Rows("SELECT iDLsID, iQuantity, iNum, fOutQuantity, iRetQuantity FROM DispatchLists WHERE AutoID IN (" + notices[0]["AutoID"] + "," + notices[1]["AutoID"] + ") ORDER BY iQuantity DESC"));
            // Shipped falls to 10 − 1 = 9, and 4 is counted out on the order line.
            Assert.Equal("9|4", Rows("SELECT iFHQuantity, foutquantity FROM SO_SODetails WHERE ID = " + id + " AND iRowNo = 1"));
        }

        [Fact]
        public void GetReturnsTheAskedReturnNotices()
        {
            int n = ++next;
            Order(n);
            // Both notices have negative quantities.
            Notice(n, n, "RA" + n, -1, -2);
            Notice(n, n * 100, "RB" + n, -3, -4);

            JObject res = Api.Post("api/SalesReturnBack/Get", new[] { Doc("SDNRTCode", "RA" + n), Doc("SDNRTCode", "RB" + n) });

            Assert.True((bool)res["Success"], (string)res["Message"]);
            // Both notices come back line by line, with the customer name.
            Assert.Equal(new[] { "RA" + n + "|华东客户|G1|-1", "RA" + n + "|华东客户|G2|-2", "RB" + n + "|华东客户|G1|-3", "RB" + n + "|华东客户|G2|-4" },
                JArray.Parse((string)res["Data"]).Select(r => r["cDLCode"] + "|" + r["cCusName"] + "|" + r["cInvCode"] + "|" + (decimal)r["iQuantity"]));
        }

        [Fact]
        public void GetReturnOfAnOrdinaryNoticeFindsNothing()
        {
            int n = ++next;
            Order(n);
            Notice(n, n, "DA" + n, 4, 5);

            // An ordinary notice with positive quantities is looked up as a return.
            JObject res = Api.Post("api/SalesReturnBack/Get", new[] { Doc("SDNRTCode", "DA" + n) });

            Assert.False((bool)res["Success"]);
            // The lookup answers that it has no information for the notice code.
            Assert.Equal("销售发货单号：DA" + n + "，无信息！", (string)res["Message"]);
        }
    }
}
