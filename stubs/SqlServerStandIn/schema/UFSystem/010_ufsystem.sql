-- ERP system tables that BrilaTro.Common.DBHelper reads and writes (only the columns it uses).

-- ID counters per account and voucher type.
CREATE TABLE UA_Identity (
    cAcc_Id nvarchar(20) NOT NULL,
    cVouchType nvarchar(50) NOT NULL,
    iFatherId int NOT NULL,
    iChildId int NOT NULL
)
GO

-- Functions running in an account (a 整理现存量 row stops stock posting).
CREATE TABLE UA_Task (
    cAcc_Id nvarchar(20) NOT NULL,
    cFunction nvarchar(100) NULL
)
GO
