-- The two tables that LogRecord uses: WebParams is read once when LogRecord first loads
-- (ParamName 'NoLogError' with ParamValue '1' stops error logging); CreateLogger(string) adds a
-- row to WebLog. As written this runs on MySQL/MariaDB, KingbaseES/PostgreSQL and SQLite; on
-- SQL Server and DM write datetime in place of timestamp.
CREATE TABLE WebParams (ParamName varchar(100) NOT NULL PRIMARY KEY, ParamValue varchar(500));
CREATE TABLE WebLog (Memo varchar(4000), AddTime timestamp NULL);
