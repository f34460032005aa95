-- Purchase receipts (PurchaseReceiveDoc) and their red notes (PurchaseReceiveDoctNegative), the
-- purchase returns they list (PurchaseReturnBack): the receipts, the purchase orders and arrival
-- vouchers they are made from, and the lookups their queries join. Warehouse is in
-- 060_salesshipment.sql, Department and ComputationUnit in 050_missing_classes.sql, Inventory
-- and CurrentStock in 010_common.sql.

-- Purchase receipt (采购入库单), also the red one (bredvouch = 1)
-- Purchase order (采购订单): header, lines
-- Arrival voucher (到货单), also the return (退货单, negative quantities): header, lines
-- Payment terms agreements (账期协议) the receipts' credit dates come from
CREATE TABLE AA_Agreement (
    cCode nvarchar(30) NOT NULL PRIMARY KEY,
    iLZYJ int NULL,
    iLZFS int NULL,
    iPLNum int NULL,
    dblZQNum float NULL
)
GO
