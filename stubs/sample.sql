-- Sample rows for the SQL Server stand-in: type-A leave of T001 on each of the last 12 days, one of T002, one type B.
INSERT INTO PerExcuse
WITH RECURSIVE n(i) AS (SELECT 0 UNION ALL SELECT i + 1 FROM n WHERE i < 11)
SELECT 'Y', 'A' || (100 + i), 1, 'T001', 'A', strftime('%Y%m%d', 'now', -i || ' days'), '0800',
       strftime('%Y%m%d', 'now', -i || ' days'), '1700', 8 FROM n;
INSERT INTO PerExcuse VALUES ('Y', 'A200', 1, 'T002', 'A', strftime('%Y%m%d', 'now'), '1300', strftime('%Y%m%d', 'now'), '1700', 4);
INSERT INTO PerExcuse VALUES ('Y', 'B100', 1, 'T001', 'B', strftime('%Y%m%d', 'now'), '0800', strftime('%Y%m%d', 'now'), '1200', 4);
