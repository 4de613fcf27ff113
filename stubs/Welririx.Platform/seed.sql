-- Stand-in for the Welririx platform: metadata, business tables, users and access rights of the stand-in. Not the real product.
-- Row 1 of every table is its root/dummy row. Dates are ISO text 'yyyy-MM-dd HH:mm:ss'.

-- Metadata: product families ("Parent.Child" for nested ones), tables and their columns.
CREATE TABLE PRODUCTFAMILY (PRODUCTFAMILYKEY INTEGER PRIMARY KEY, NAME VARCHAR(64) NOT NULL, OWNER VARCHAR(64) NOT NULL,
    SYSTEMLICENSEVALUE VARCHAR(32) NOT NULL DEFAULT '', ISENHANCEMENTFAMILY CHAR(1) NOT NULL DEFAULT 'N');
INSERT INTO PRODUCTFAMILY VALUES
    (1, 'Core', 'Welririx', '', 'N'),
    (2, 'HR', 'Welririx', '', 'N'),
    (3, 'HR.Payroll', 'Welririx', '', 'N'),
    (4, 'Sales', 'Welririx', '', 'N'),
    (5, 'Finance', 'Welririx', 'FIN', 'N'),
    (6, 'Custom', 'Agency', '', 'Y');

CREATE TABLE MDTABLE (TABLEKEY INTEGER PRIMARY KEY, NAME VARCHAR(64) NOT NULL, COMMONID VARCHAR(64) NOT NULL,
    DBTABLE VARCHAR(64) NOT NULL, PRODUCTFAMILYKEY INTEGER NOT NULL DEFAULT 1);
INSERT INTO MDTABLE VALUES
    (1, 'dummy', 'dummy', '', 1),
    (2, 'Employee', 'Employee', 'EMPLOYEE', 2),
    (3, 'Department', 'Department', 'DEPARTMENT', 2),
    (4, 'Payslip', 'Payslip', 'PAYSLIP', 3),
    (5, 'Customer', 'Customer', 'CUSTOMER', 4),
    (6, 'Sales Order', 'SalesOrder', 'SALESORDER', 4),
    (7, 'Account', 'Account', 'ACCOUNT', 5),
    (8, 'Project', 'Project', 'PROJECT', 6);

CREATE TABLE MDCOLUMN (COLUMNKEY INTEGER PRIMARY KEY, TABLEKEY INTEGER NOT NULL, PROPERTY VARCHAR(64) NOT NULL,
    DBCOLUMN VARCHAR(64) NOT NULL, COLUMNTYPE VARCHAR(16) NOT NULL, ISKEY CHAR(1) NOT NULL DEFAULT 'N', ISID CHAR(1) NOT NULL DEFAULT 'N');
INSERT INTO MDCOLUMN (COLUMNKEY, TABLEKEY, PROPERTY, DBCOLUMN, COLUMNTYPE, ISKEY, ISID) VALUES
    (1, 1, 'dummy', '', 'INTEGER', 'N', 'N'),
    (2, 2, 'EmployeeKey', 'EMPKEY', 'INTEGER', 'Y', 'N'),
    (3, 2, 'EmployeeID', 'EMPID', 'VARCHAR', 'N', 'Y'),
    (4, 2, 'FirstName', 'FIRSTNAME', 'VARCHAR', 'N', 'N'),
    (5, 2, 'LastName', 'LASTNAME', 'VARCHAR', 'N', 'N'),
    (6, 2, 'DepartmentKey', 'DEPTKEY', 'INTEGER', 'N', 'N'),
    (7, 2, 'Salary', 'SALARY', 'DECIMAL', 'N', 'N'),
    (8, 2, 'HireDate', 'HIREDATE', 'TIMESTAMP', 'N', 'N'),
    (9, 2, 'VacationDays', 'VACATIONDAYS', 'INTEGER', 'N', 'N'),
    (10, 3, 'DepartmentKey', 'DEPTKEY', 'INTEGER', 'Y', 'N'),
    (11, 3, 'DepartmentCode', 'DEPTCODE', 'VARCHAR', 'N', 'Y'),
    (12, 3, 'DepartmentName', 'DEPTNAME', 'VARCHAR', 'N', 'N'),
    (13, 3, 'Budget', 'BUDGET', 'DECIMAL', 'N', 'N'),
    (14, 3, 'Opened', 'OPENED', 'TIMESTAMP', 'N', 'N'),
    (15, 3, 'Headcount', 'HEADCOUNT', 'INTEGER', 'N', 'N'),
    (16, 4, 'PayslipKey', 'PAYKEY', 'INTEGER', 'Y', 'N'),
    (17, 4, 'PayslipNumber', 'PAYNO', 'VARCHAR', 'N', 'Y'),
    (18, 4, 'EmployeeKey', 'EMPKEY', 'INTEGER', 'N', 'N'),
    (19, 4, 'PayDate', 'PAYDATE', 'TIMESTAMP', 'N', 'N'),
    (20, 4, 'GrossPay', 'GROSSPAY', 'DECIMAL', 'N', 'N'),
    (21, 4, 'Hours', 'HOURS', 'INTEGER', 'N', 'N'),
    (22, 5, 'CustomerKey', 'CUSTKEY', 'INTEGER', 'Y', 'N'),
    (23, 5, 'CustomerCode', 'CUSTCODE', 'VARCHAR', 'N', 'Y'),
    (24, 5, 'CustomerName', 'CUSTNAME', 'VARCHAR', 'N', 'N'),
    (25, 5, 'City', 'CITY', 'VARCHAR', 'N', 'N'),
    (26, 5, 'CreditLimit', 'CREDITLIMIT', 'DECIMAL', 'N', 'N'),
    (27, 5, 'CustomerSince', 'SINCE', 'TIMESTAMP', 'N', 'N'),
    (28, 6, 'SalesOrderKey', 'ORDKEY', 'INTEGER', 'Y', 'N'),
    (29, 6, 'OrderNumber', 'ORDNO', 'VARCHAR', 'N', 'Y'),
    (30, 6, 'CustomerKey', 'CUSTKEY', 'INTEGER', 'N', 'N'),
    (31, 6, 'OrderDate', 'ORDDATE', 'TIMESTAMP', 'N', 'N'),
    (32, 6, 'Amount', 'AMOUNT', 'DECIMAL', 'N', 'N'),
    (33, 6, 'Quantity', 'QUANTITY', 'INTEGER', 'N', 'N'),
    (34, 7, 'AccountKey', 'ACCTKEY', 'INTEGER', 'Y', 'N'),
    (35, 7, 'AccountNumber', 'ACCTNO', 'VARCHAR', 'N', 'Y'),
    (36, 7, 'AccountName', 'ACCTNAME', 'VARCHAR', 'N', 'N'),
    (37, 7, 'Balance', 'BALANCE', 'DECIMAL', 'N', 'N'),
    (38, 8, 'ProjectKey', 'PROJKEY', 'INTEGER', 'Y', 'N'),
    (39, 8, 'ProjectCode', 'PROJCODE', 'VARCHAR', 'N', 'Y'),
    (40, 8, 'ProjectName', 'PROJNAME', 'VARCHAR', 'N', 'N'),
    (41, 8, 'StartDate', 'STARTDATE', 'TIMESTAMP', 'N', 'N'),
    (42, 8, 'Budget', 'BUDGET', 'DECIMAL', 'N', 'N');

-- Business tables (row 1 of each is its dummy row, as the platform's tables have).
CREATE TABLE DEPARTMENT (DEPTKEY INTEGER PRIMARY KEY, DEPTCODE VARCHAR(16) NOT NULL DEFAULT '', DEPTNAME VARCHAR(64) NOT NULL DEFAULT '',
    BUDGET DECIMAL NOT NULL DEFAULT 0, OPENED TIMESTAMP, HEADCOUNT INTEGER NOT NULL DEFAULT 0);
INSERT INTO DEPARTMENT VALUES
    (1, '', '', 0, NULL, 0),
    (2, 'ADM', 'Administration', 120000.00, '2001-03-01 00:00:00', 2),
    (3, 'ENG', 'Engineering', 450000.50, '2003-07-15 00:00:00', 3),
    (4, 'SAL', 'Sales', 300000.00, '2005-01-10 00:00:00', 2),
    (5, 'FIN', 'Finance', 150000.25, '2008-09-01 00:00:00', 1),
    (6, 'HRS', 'Human Resources', 90000.00, '2010-04-20 00:00:00', 1),
    (7, 'LOG', 'Logistics', 75000.75, '2015-11-30 00:00:00', 0);

CREATE TABLE EMPLOYEE (EMPKEY INTEGER PRIMARY KEY, EMPID VARCHAR(16) NOT NULL DEFAULT '', FIRSTNAME VARCHAR(64) NOT NULL DEFAULT '',
    LASTNAME VARCHAR(64) NOT NULL DEFAULT '', DEPTKEY INTEGER NOT NULL DEFAULT 1, SALARY DECIMAL NOT NULL DEFAULT 0,
    HIREDATE TIMESTAMP, VACATIONDAYS INTEGER NOT NULL DEFAULT 0);
INSERT INTO EMPLOYEE VALUES
    (1, '', '', '', 1, 0, NULL, 0),
    (2, 'E001', 'Anna', 'Berg', 2, 52000.00, '2012-02-01 00:00:00', 25),
    (3, 'E002', 'Carl', 'Dahl', 3, 61500.50, '2014-06-15 00:00:00', 20),
    (4, 'E003', 'Eva', 'Fors', 3, 70250.00, '2009-09-01 00:00:00', 30),
    (5, 'E004', 'Gustav', 'Holm', 4, 48000.00, '2018-01-08 00:00:00', 22),
    (6, 'E005', 'Ida', 'Lund', 5, 55999.99, '2016-03-21 00:00:00', 25),
    (7, 'E006', 'Johan', 'Berg', 3, 66000.00, '2020-10-05 00:00:00', 18),
    (8, 'E007', 'Karin', 'Nord', 6, 47500.00, '2011-05-30 00:00:00', 28),
    (9, 'E008', 'Lars', 'Ek', 4, 51200.00, '2021-08-16 00:00:00', 20),
    (10, 'E009', 'Maria', 'Sund', 2, 58300.00, '2013-12-02 00:00:00', 26);

CREATE TABLE PAYSLIP (PAYKEY INTEGER PRIMARY KEY, PAYNO VARCHAR(16) NOT NULL DEFAULT '', EMPKEY INTEGER NOT NULL DEFAULT 1,
    PAYDATE TIMESTAMP, GROSSPAY DECIMAL NOT NULL DEFAULT 0, HOURS INTEGER NOT NULL DEFAULT 0);
INSERT INTO PAYSLIP VALUES
    (1, '', 1, NULL, 0, 0),
    (2, 'P1001', 2, '2023-01-31 00:00:00', 4333.33, 160),
    (3, 'P1002', 3, '2023-01-31 00:00:00', 5125.04, 168),
    (4, 'P1003', 4, '2023-01-31 00:00:00', 5854.17, 160),
    (5, 'P1004', 2, '2023-02-28 00:00:00', 4333.33, 152),
    (6, 'P1005', 3, '2023-02-28 00:00:00', 5125.04, 160),
    (7, 'P1006', 5, '2023-02-28 00:00:00', 4000.00, 144),
    (8, 'P1007', 6, '2023-03-31 00:00:00', 4666.67, 176);

CREATE TABLE CUSTOMER (CUSTKEY INTEGER PRIMARY KEY, CUSTCODE VARCHAR(16) NOT NULL DEFAULT '', CUSTNAME VARCHAR(64) NOT NULL DEFAULT '',
    CITY VARCHAR(64) NOT NULL DEFAULT '', CREDITLIMIT DECIMAL NOT NULL DEFAULT 0, SINCE TIMESTAMP);
INSERT INTO CUSTOMER VALUES
    (1, '', '', '', 0, NULL),
    (2, 'C100', 'Acme Tools', 'Oslo', 10000.00, '2015-04-01 00:00:00'),
    (3, 'C200', 'Birch Foods', 'Bergen', 25000.00, '2018-09-12 00:00:00'),
    (4, 'C300', 'Cobalt Labs', 'Oslo', 5000.50, '2022-01-03 00:00:00');

CREATE TABLE SALESORDER (ORDKEY INTEGER PRIMARY KEY, ORDNO VARCHAR(16) NOT NULL DEFAULT '', CUSTKEY INTEGER NOT NULL DEFAULT 1,
    ORDDATE TIMESTAMP, AMOUNT DECIMAL NOT NULL DEFAULT 0, QUANTITY INTEGER NOT NULL DEFAULT 0);
INSERT INTO SALESORDER VALUES
    (1, '', 1, NULL, 0, 0),
    (2, 'SO-1', 2, '2023-05-02 10:30:00', 1250.00, 5),
    (3, 'SO-2', 3, '2023-05-09 14:00:00', 980.40, 12),
    (4, 'SO-3', 2, '2023-06-01 09:15:00', 310.00, 1);

CREATE TABLE ACCOUNT (ACCTKEY INTEGER PRIMARY KEY, ACCTNO VARCHAR(16) NOT NULL DEFAULT '', ACCTNAME VARCHAR(64) NOT NULL DEFAULT '',
    BALANCE DECIMAL NOT NULL DEFAULT 0);
INSERT INTO ACCOUNT VALUES (1, '', '', 0), (2, '1000', 'Cash', 15000.00), (3, '2000', 'Payables', -4200.10);

CREATE TABLE PROJECT (PROJKEY INTEGER PRIMARY KEY, PROJCODE VARCHAR(16) NOT NULL DEFAULT '', PROJNAME VARCHAR(64) NOT NULL DEFAULT '',
    STARTDATE TIMESTAMP, BUDGET DECIMAL NOT NULL DEFAULT 0);
INSERT INTO PROJECT VALUES (1, '', '', NULL, 0), (2, 'PR-A', 'Warehouse move', '2023-02-01 00:00:00', 80000.00),
    (3, 'PR-B', 'New intranet', '2023-04-15 00:00:00', 35000.00);

-- Users, access items and grants. Unregistered access paths are unrestricted.
CREATE TABLE USERS (USERKEY INTEGER PRIMARY KEY, USERNAME VARCHAR(64) NOT NULL);
INSERT INTO USERS VALUES (1, ''), (2, 'admin'), (3, 'clerk');

CREATE TABLE ACCESSITEM (ACCESSID INTEGER PRIMARY KEY, PATH VARCHAR(255) NOT NULL);
INSERT INTO ACCESSITEM VALUES
    (1, ''),
    (35701, 'Resource\Ad Hoc Reporting\Add Categories'),
    (35702, 'Resource\Ad Hoc Reporting\Public Reports'),
    (35713, 'Resource\Ad Hoc Reporting\Private Reports'),
    (35801, 'Resource\Ad Hoc Reporting\Payroll Reports\View Report'),
    (35802, 'Resource\Ad Hoc Reporting\Payroll Reports\View Category'),
    (35803, 'Resource\Ad Hoc Reporting\Payroll Reports\Add Report'),
    (35804, 'Resource\Ad Hoc Reporting\Payroll Reports\Update Report'),
    (35805, 'Resource\Ad Hoc Reporting\Payroll Reports\Delete Report'),
    (35806, 'Resource\Ad Hoc Reporting\Payroll Reports\Add Category'),
    (35807, 'Resource\Ad Hoc Reporting\Payroll Reports\Update Category'),
    (35808, 'Resource\Ad Hoc Reporting\Payroll Reports\Delete Category');

CREATE TABLE ACCESSGRANT (GRANTKEY INTEGER PRIMARY KEY, USERKEY INTEGER NOT NULL, ACCESSID INTEGER NOT NULL);
INSERT INTO ACCESSGRANT (GRANTKEY, USERKEY, ACCESSID) VALUES (1, 1, 1);
INSERT INTO ACCESSGRANT (USERKEY, ACCESSID) SELECT 2, ACCESSID FROM ACCESSITEM WHERE ACCESSID > 1 ORDER BY ACCESSID;
INSERT INTO ACCESSGRANT (USERKEY, ACCESSID) VALUES (3, 35713);

CREATE TABLE PREFERENCE (PREFERENCEKEY INTEGER PRIMARY KEY, USERKEY INTEGER NOT NULL, PREFKEY VARCHAR(255) NOT NULL, PREFVALUE TEXT);
INSERT INTO PREFERENCE VALUES (1, 1, '', '');

CREATE TABLE APPLOG (LOGKEY INTEGER PRIMARY KEY, LOGTIME TIMESTAMP, SOURCE VARCHAR(255), SEVERITY VARCHAR(16), CODE INTEGER, MESSAGE TEXT);
INSERT INTO APPLOG VALUES (1, NULL, '', '', 0, '');

-- Two public report categories (the module's table): "Payroll Reports" is restricted by the access items above.
INSERT INTO ADHOCREPORTCATEGORY (CATKEY, CATNAME, CATPARENTKEY) VALUES (2, 'General', 1), (3, 'Payroll Reports', 1);
