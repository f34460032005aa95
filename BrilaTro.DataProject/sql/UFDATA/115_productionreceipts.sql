-- The service's own tables of the production receipts (ManufactureReceiveDoc).

-- Apportioned (分摊) by-product receipts: per item and department, the time of the last
-- apportionment. The next one shares out the receipts verified since then and moves it on.
CREATE TABLE ICSFT (
    InvCode nvarchar(60) NOT NULL,
    MDeptCode nvarchar(12) NOT NULL,
    DateTime datetime NULL
)
GO
