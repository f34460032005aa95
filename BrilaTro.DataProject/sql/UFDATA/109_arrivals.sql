-- The service's own procedures for arrival vouchers (CreatePOArrive, CreatePuArrivalVouch,
-- DeliveryNotice): run on the ERP database after an arrival voucher's lines are inserted.

-- The lines of arrival voucher @ID take the unit prices of their purchase order lines
-- (iPOsID = PO_Podetails.ID): without and with tax, the tax rate, and the local price at the
-- voucher's exchange rate.
CREATE PROCEDURE LANTAVIAProcedureUpdatePricePOToPUArrivalVouchs
    @ID int
AS
BEGIN
    UPDATE a SET iOriCost = pd.iUnitPrice, iOriTaxCost = pd.iTaxPrice, iTaxRate = pd.iPerTaxRate,
        iCost = pd.iUnitPrice * ISNULL(h.iExchRate, 1)
    FROM PU_ArrivalVouchs a
    INNER JOIN PU_ArrivalVouch h ON h.ID = a.ID
    INNER JOIN PO_Podetails pd ON pd.ID = a.iPOsID
    WHERE a.ID = @ID
END
GO

-- The same for outsourcing arrivals: the prices of their outsourcing order lines
-- (iPOsID = OM_MODetails.MODetailsID).
CREATE PROCEDURE LANTAVIAProcedureUpdatePriceOMToPUArrivalVouchs
    @ID int
AS
BEGIN
    UPDATE a SET iOriCost = pd.iUnitPrice, iOriTaxCost = pd.iTaxPrice, iTaxRate = pd.iPerTaxRate,
        iCost = pd.iUnitPrice * ISNULL(h.iExchRate, 1)
    FROM PU_ArrivalVouchs a
    INNER JOIN PU_ArrivalVouch h ON h.ID = a.ID
    INNER JOIN OM_MODetails pd ON pd.MODetailsID = a.iPOsID
    WHERE a.ID = @ID
END
GO
