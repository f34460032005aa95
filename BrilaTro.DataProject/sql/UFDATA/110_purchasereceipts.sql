-- Purchase receipts (PurchaseReceiveDoc, PurchaseReceiveDoctNegative): the service's own
-- procedure that the receipts run after each line is written.

-- The lines of receipt @ID take their prices from the purchase order lines they come from
-- (iPOsID): the unit prices and tax rate as on the order, the amounts as quantity x price, so a
-- red receipt (negative quantity) gets negative amounts. Native amounts use the order's exchange
-- rate (nflat).
CREATE PROCEDURE LANTAVIAProcedureUpdatePricePOToRdRecord01
    @ID int
AS
BEGIN
    UPDATE b SET
        iOriCost = p.iUnitPrice,
        iOriTaxCost = p.iTaxPrice,
        iTaxRate = p.iPerTaxRate,
        iOriMoney = ROUND(b.iQuantity * p.iUnitPrice, 2),
        ioriSum = ROUND(b.iQuantity * p.iTaxPrice, 2),
        iOriTaxPrice = ROUND(b.iQuantity * p.iTaxPrice, 2) - ROUND(b.iQuantity * p.iUnitPrice, 2),
        iUnitCost = p.iNatUnitPrice,
        fACost = p.iNatUnitPrice,
        iPrice = ROUND(b.iQuantity * p.iNatUnitPrice, 2),
        iAPrice = ROUND(b.iQuantity * p.iNatUnitPrice, 2),
        iSum = ROUND(b.iQuantity * p.iTaxPrice * ISNULL(m.nflat, 1), 2),
        iTaxPrice = ROUND(b.iQuantity * p.iTaxPrice * ISNULL(m.nflat, 1), 2) - ROUND(b.iQuantity * p.iNatUnitPrice, 2)
    FROM rdrecords01 b
    INNER JOIN PO_Podetails p ON p.ID = b.iPOsID
    INNER JOIN PO_Pomain m ON m.POID = p.POID
    WHERE b.ID = @ID
END
GO
