-- Outsourcing receipts (OutsourcingReceiveDoc, OutsourcingReceiveDocNegative): the service's own
-- procedure that the receipts made from outsourcing arrivals run after each line is written.

-- The lines of receipt @ID take their prices from the outsourcing order lines they come from
-- (iOMoDID): the unit prices and tax rate as on the order, the amounts as quantity x price, so a
-- red receipt (negative quantity) gets negative amounts. Native amounts use the order's exchange
-- rate (nflat).
CREATE PROCEDURE LANTAVIAProcedureUpdatePriceOMToRdRecord01
    @ID int
AS
BEGIN
    UPDATE b SET
        iOriCost = d.iUnitPrice,
        iOriTaxCost = d.iTaxPrice,
        iTaxRate = d.iPerTaxRate,
        iOriMoney = ROUND(b.iQuantity * d.iUnitPrice, 2),
        ioriSum = ROUND(b.iQuantity * d.iTaxPrice, 2),
        iOriTaxPrice = ROUND(b.iQuantity * d.iTaxPrice, 2) - ROUND(b.iQuantity * d.iUnitPrice, 2),
        iUnitCost = d.iNatUnitPrice,
        fACost = d.iNatUnitPrice,
        iPrice = ROUND(b.iQuantity * d.iNatUnitPrice, 2),
        iAPrice = ROUND(b.iQuantity * d.iNatUnitPrice, 2),
        iSum = ROUND(b.iQuantity * d.iTaxPrice * ISNULL(m.nflat, 1), 2),
        iTaxPrice = ROUND(b.iQuantity * d.iTaxPrice * ISNULL(m.nflat, 1), 2) - ROUND(b.iQuantity * d.iNatUnitPrice, 2)
    FROM rdrecords01 b
    INNER JOIN OM_MODetails d ON d.MODetailsID = b.iOMoDID
    INNER JOIN OM_MOMain m ON m.MOID = d.MOID
    WHERE b.ID = @ID
END
GO
