-- The service's own procedures of the outsourcing receipts (OutsourcingReceiveDoc,
-- OutsourcingReceiveDocNegative).

-- The prices of a receipt's lines (rdrecords01 of receipt @ID) from the outsourcing order lines
-- they come from (iOMoDID): the order line's unit prices and tax rate, the amounts for the
-- receipt line's quantity (negative on a red receipt), and the local-currency figures at the
-- order's exchange rate. The receipts insert their lines with zero prices and run this after
-- each line.
CREATE PROCEDURE LANTAVIAProcedureUpdatePriceOMToRdRecord01
    @ID int
AS
BEGIN
    UPDATE a SET
        iOriCost = b.iUnitPrice,
        iOriTaxCost = b.iTaxPrice,
        iOriMoney = ROUND(b.iTaxPrice * a.iQuantity / (1 + ISNULL(b.iPerTaxRate, 0) / 100), 2),
        iOriTaxPrice = ROUND(b.iTaxPrice * a.iQuantity, 2) - ROUND(b.iTaxPrice * a.iQuantity / (1 + ISNULL(b.iPerTaxRate, 0) / 100), 2),
        ioriSum = ROUND(b.iTaxPrice * a.iQuantity, 2),
        iTaxRate = b.iPerTaxRate,
        iUnitCost = ROUND(b.iTaxPrice / (1 + ISNULL(b.iPerTaxRate, 0) / 100) * ISNULL(c.nflat, 1), 2),
        iPrice = ROUND(ROUND(b.iTaxPrice * a.iQuantity / (1 + ISNULL(b.iPerTaxRate, 0) / 100), 2) * ISNULL(c.nflat, 1), 2),
        iAPrice = ROUND(ROUND(b.iTaxPrice * a.iQuantity / (1 + ISNULL(b.iPerTaxRate, 0) / 100), 2) * ISNULL(c.nflat, 1), 2),
        iTaxPrice = ROUND((ROUND(b.iTaxPrice * a.iQuantity, 2) - ROUND(b.iTaxPrice * a.iQuantity / (1 + ISNULL(b.iPerTaxRate, 0) / 100), 2)) * ISNULL(c.nflat, 1), 2),
        iSum = ROUND(ROUND(b.iTaxPrice * a.iQuantity, 2) * ISNULL(c.nflat, 1), 2)
    FROM rdrecords01 a
    INNER JOIN OM_MODetails b ON a.iOMoDID = b.MODetailsID
    INNER JOIN OM_MOMain c ON b.MOID = c.MOID
    WHERE a.ID = @ID
END
GO
