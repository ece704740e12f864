-- The tests' databases and logins, loaded by tests/run from the project's root: MELRADEX with one
-- schema login row, one project and the licence row; MELRADEX_EMPTY with no schema login row.
DROP DATABASE IF EXISTS MELRADEX;
DROP DATABASE IF EXISTS MELRADEX_EMPTY;
CREATE DATABASE MELRADEX;
CREATE DATABASE MELRADEX_EMPTY;

USE MELRADEX_EMPTY;
SOURCE src/Shared/DataConnection/AdminSchema.sql;

USE MELRADEX;
SOURCE src/Shared/DataConnection/AdminSchema.sql;
-- The table that the tests' update statements write.
CREATE TABLE upd_test (n INT);
INSERT INTO intools_login VALUES ('MELRADEX_ADMIN', 'ADMINPASS1');
INSERT INTO project VALUES (1, 'PROJ_LOGIN', 'ProjPass1', 0, '1.0.0.0', 1, 0, 0, 0);
INSERT INTO LICENSE VALUES (1, 0, '1.0.0.0', 1, 0, 0, 0);

DROP USER IF EXISTS 'MELRADEX_ADMIN'@'localhost', 'intools_login'@'localhost', 'PROJ_LOGIN'@'localhost';
CREATE USER 'MELRADEX_ADMIN'@'localhost' IDENTIFIED BY 'ADMINPASS1';
CREATE USER 'intools_login'@'localhost' IDENTIFIED BY 'MixedCase1';
CREATE USER 'PROJ_LOGIN'@'localhost' IDENTIFIED BY 'ProjPass1';
GRANT ALL ON MELRADEX.* TO 'MELRADEX_ADMIN'@'localhost';
GRANT SELECT ON MELRADEX.intools_login TO 'intools_login'@'localhost';
GRANT SELECT ON MELRADEX_EMPTY.intools_login TO 'intools_login'@'localhost';
GRANT SELECT, INSERT ON MELRADEX.upd_test TO 'PROJ_LOGIN'@'localhost';
