-- The administration tables of the MELRADEX database that the library reads and writes, with the
-- columns it uses: the schema login's table (AdminConnectionInfoService), the projects and the
-- licence row (DbAccess).
CREATE TABLE intools_login (
    login_name VARCHAR(128) NOT NULL,
    login_pass VARCHAR(128) NOT NULL
);

CREATE TABLE project (
    proj_id INT NOT NULL PRIMARY KEY,
    proj_log_name VARCHAR(128) NOT NULL,
    proj_log_pass VARCHAR(128) NOT NULL,
    SQL_UPD_NUM INT,
    REV_SOFTWARE VARCHAR(64),
    RTM INT,
    SP INT,
    HF INT,
    BUILD INT
);

CREATE TABLE LICENSE (
    SOFTWARE_ID INT NOT NULL PRIMARY KEY,
    SQL_UPD_NUM INT,
    REV_SOFTWARE VARCHAR(64),
    RTM INT,
    SP INT,
    HF INT,
    BUILD INT
);
