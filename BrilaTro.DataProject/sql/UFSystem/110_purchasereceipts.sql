-- The lots (barcodes) booked by the purchase receipts (PurchaseReceiveDoc), one row per lot and
-- receipt line, in the column order of the receipts' INSERT ... SELECT: a lot already listed
-- under its WMS id (WMSAUTOID) is not booked again; ISComplete's ERPLot/DELETE removes rows.
CREATE TABLE LANTAVIALotInfo (
    AutoID int NULL,
    LotNo nvarchar(100) NULL,
    Quantity decimal(28, 6) NULL,
    TableName nvarchar(50) NULL,
    UserCode nvarchar(50) NULL,
    UserName nvarchar(50) NULL,
    MTime datetime NULL,
    WorkPoint nvarchar(50) NULL,
    ID int NULL,
    WMSAUTOID nvarchar(100) NULL
)
GO
