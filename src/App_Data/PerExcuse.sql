CREATE TABLE PerExcuse (
    Flag CHAR(1),
    BillNO VARCHAR(20) NOT NULL,
    RowNo INT NOT NULL,
    PersonID VARCHAR(20) NOT NULL,
    ExcuseClsID VARCHAR(10) NOT NULL,
    BeginDate INT NOT NULL,
    BeginTime CHAR(4),
    EndDate INT,
    EndTime CHAR(4),
    ExcuseCount INT,
    PRIMARY KEY (BillNO, RowNo)
);
