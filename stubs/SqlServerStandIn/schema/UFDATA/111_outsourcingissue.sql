-- Outsourcing orders and material issues (OutsourcingOrderPick, OutsourcingReturnBack,
-- OutsourcingIssueDoNegative): the tables their SQL reads that no other file creates, only the
-- columns it uses. The outsourcing order, material issue and requisition tables are in
-- 050_missing_classes.sql.

-- Purchase requisitions (请购单), the source of an outsourcing order (OM_MOMain.csrccode)
-- Arrivals and returns (到货单/退货单); outsourcing returns have cBusType 委外加工
-- Substitute items, joined by the kit check of an outsourcing return (CompleteVerification)
