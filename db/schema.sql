-- The tables, sequences and views the jobs use, for MariaDB in its Oracle mode (sql_mode=ORACLE).
-- A table whose inserts take an id through SqlInsert has a sequence SEQ_<TABLE> and a column
-- default NEXT VALUE FOR SEQ_<TABLE>.

-- Hierarchy: the enterprise root is the structure row with no parent whose HIERARCHY row has
-- HierType 1.
CREATE TABLE HIERARCHY (
    HierID NUMBER(19) PRIMARY KEY,
    HierType NUMBER(5) NOT NULL,
    Name VARCHAR2(64)
);
CREATE TABLE HIERARCHY_STRUCTURE (
    HierStrucID NUMBER(19) PRIMARY KEY,
    ParentHierStrucID NUMBER(19),
    HierID NUMBER(19) NOT NULL
);
INSERT INTO HIERARCHY (HierID, HierType, Name) VALUES (1, 1, 'Enterprise');
INSERT INTO HIERARCHY_STRUCTURE (HierStrucID, ParentHierStrucID, HierID) VALUES (1, NULL, 1);

-- Translatable strings: a STRING_NUMBERS row numbers a string, STRING_TABLE holds its text per
-- language.
CREATE SEQUENCE SEQ_STRING_NUMBERS;
CREATE TABLE STRING_NUMBERS (
    StringNumberID NUMBER(19) DEFAULT NEXT VALUE FOR SEQ_STRING_NUMBERS PRIMARY KEY,
    HierStrucID NUMBER(19)
);
CREATE TABLE STRING_TABLE (
    StringNumberID NUMBER(19) NOT NULL,
    LangID NUMBER(10) NOT NULL,
    StringText VARCHAR2(256)
);

-- The Oracle catalog view of columns that DatabaseConnection.ColumnExistsInTable reads, with
-- table names upper-cased as Oracle keeps them.
CREATE VIEW ALL_TAB_COLS AS
    SELECT table_schema AS owner, UPPER(table_name) AS table_name, UPPER(column_name) AS column_name,
           data_type, ordinal_position AS column_id
    FROM information_schema.columns
    WHERE table_schema = DATABASE();

-- The language of each hierarchy node: LangIndex 1 is its base language.
CREATE TABLE LANGUAGE_PROPERTY (
    HierStrucID NUMBER(19) NOT NULL,
    LangIndex NUMBER(5) NOT NULL,
    LangID NUMBER(10) NOT NULL
);
INSERT INTO LANGUAGE_PROPERTY (HierStrucID, LangIndex, LangID) VALUES (1, 1, 1);

-- Employees, as the DbProcs employee picker lists them.
CREATE SEQUENCE SEQ_EMPLOYEE;
CREATE TABLE EMPLOYEE (
    EmployeeID NUMBER(19) DEFAULT NEXT VALUE FOR SEQ_EMPLOYEE PRIMARY KEY,
    HierStrucID NUMBER(19) NOT NULL,
    ObjectNumber NUMBER(10),
    LastName VARCHAR2(64),
    FirstName VARCHAR2(64)
);
INSERT INTO EMPLOYEE (HierStrucID, ObjectNumber, LastName, FirstName) VALUES (1, 101, 'Manager', 'Anna');
INSERT INTO EMPLOYEE (HierStrucID, ObjectNumber, LastName, FirstName) VALUES (1, 102, 'Cashier', NULL);

-- Roles, their privileges, where they are visible and which employees hold them.
CREATE SEQUENCE SEQ_ROLE;
CREATE TABLE ROLE (
    RoleID NUMBER(19) DEFAULT NEXT VALUE FOR SEQ_ROLE PRIMARY KEY,
    HierStrucID NUMBER(19) NOT NULL,
    ObjectNumber NUMBER(10),
    NameID NUMBER(19),
    RoleType NUMBER(5)
);
CREATE SEQUENCE SEQ_ROLE_PRIVILEGE;
CREATE TABLE ROLE_PRIVILEGE (
    RolePrivilegeID NUMBER(19) DEFAULT NEXT VALUE FOR SEQ_ROLE_PRIVILEGE PRIMARY KEY,
    RoleID NUMBER(19) NOT NULL,
    PrivilegeType NUMBER(5),
    PrivilegeNumber NUMBER(10),
    PrivilegeAccess NUMBER(5)
);
CREATE TABLE ROLE_VISIBILITY (
    RoleID NUMBER(19) NOT NULL,
    HierStrucID NUMBER(19) NOT NULL
);
CREATE TABLE ROLE_EMPLOYEE (
    RoleID NUMBER(19) NOT NULL,
    EmployeeID NUMBER(19) NOT NULL,
    HierStrucID NUMBER(19) NOT NULL
);

-- The changes DbProcs makes: application, file number (Constants.DatabaseFiles), operation
-- (AuditTrailOperation), field, old and new values, hierarchy node and time.
CREATE TABLE AUDIT_TRAIL (
    Application VARCHAR2(64),
    FileNumber NUMBER(10),
    Operation NUMBER(5),
    FieldName VARCHAR2(128),
    OldValue VARCHAR2(256),
    NewValue VARCHAR2(256),
    HierStrucID NUMBER(19),
    AuditTime DATE
);

-- The Oracle catalog view of the user's tables that the key manager reads.
CREATE VIEW USER_TABLES AS
    SELECT UPPER(table_name) AS table_name
    FROM information_schema.tables
    WHERE table_schema = DATABASE() AND table_type = 'BASE TABLE';

-- Key rotation: which old key database (SDATA1 or SDATA2) holds the keys, the rotation status
-- (1 NotRunning, 2 InProgress), and the data encrypted with the keys. EKEY and PPHRASE are
-- created by KeyManager.CreateSchema.
CREATE TABLE KEY_DB_INFO (
    KeyDBInfoID NUMBER(10) PRIMARY KEY,
    KeyDBIdx NUMBER(10),
    KeyDBVer NUMBER(10)
);
INSERT INTO KEY_DB_INFO (KeyDBInfoID, KeyDBIdx, KeyDBVer) VALUES (1, 1, 1);
CREATE SEQUENCE SEQ_KEY_ROTATION_STATUS;
CREATE TABLE KEY_ROTATION_STATUS (
    KeyRotationStatusID NUMBER(10) DEFAULT NEXT VALUE FOR SEQ_KEY_ROTATION_STATUS PRIMARY KEY,
    RotationStatus NUMBER(5) NOT NULL
);
INSERT INTO KEY_ROTATION_STATUS (RotationStatus) VALUES (1);
CREATE SEQUENCE SEQ_SECURE_DETAIL;
CREATE TABLE SECURE_DETAIL (
    SecureDetailID NUMBER(19) DEFAULT NEXT VALUE FOR SEQ_SECURE_DETAIL PRIMARY KEY,
    EncryptionKeyID NUMBER(10),
    SecureData BLOB
);

-- The old key database's tables (alias SDATA1).
CREATE TABLE ENCRYPTION_KEY (
    EncryptionKeyID NUMBER(10) PRIMARY KEY,
    KeyData BLOB NOT NULL
);
CREATE TABLE PASSPHRASE (
    Data BLOB NOT NULL
);

-- Values shared by the application servers through the Cache database, stored mangled.
CREATE TABLE CACHE_DATA (
    CacheEntryKey VARCHAR2(256) PRIMARY KEY,
    CacheEntryData BLOB,
    ReadLockCount NUMBER(10),
    WriteLockCount NUMBER(10),
    WriteLockCookie NUMBER(19)
);

-- Performance library: applications and servers, their collection settings (frequencies in
-- seconds, 0 is off), counter types, and the collected counters and SQL statistics.
CREATE SEQUENCE SEQ_PERF_APPLICATIONS;
CREATE TABLE PERF_APPLICATIONS (
    ID NUMBER(10) DEFAULT NEXT VALUE FOR SEQ_PERF_APPLICATIONS PRIMARY KEY,
    AppCode VARCHAR2(64) NOT NULL,
    AppDesc VARCHAR2(256)
);
CREATE SEQUENCE SEQ_PERF_SERVERS;
CREATE TABLE PERF_SERVERS (
    ID NUMBER(10) DEFAULT NEXT VALUE FOR SEQ_PERF_SERVERS PRIMARY KEY,
    ServerName VARCHAR2(128) NOT NULL
);
CREATE TABLE PERF_SRV_APP_CFG (
    ServerID NUMBER(10) NOT NULL,
    AppID NUMBER(10) NOT NULL,
    CollectSqlFrq NUMBER(10) DEFAULT 0,
    CollectPerfCntFrq NUMBER(10) DEFAULT 0,
    EnableSaveSql NUMBER(1) DEFAULT 0,
    EnablePrintSql NUMBER(1) DEFAULT 0,
    EnableSavePerfCnt NUMBER(1) DEFAULT 0,
    EnablePrintPerfCnt NUMBER(1) DEFAULT 0,
    FilterSqlDuration NUMBER(10) DEFAULT 0,
    FilterSqlCount NUMBER(10) DEFAULT 0
);
CREATE SEQUENCE SEQ_PERF_COUNTER_TYPES;
CREATE TABLE PERF_COUNTER_TYPES (
    ID NUMBER(10) DEFAULT NEXT VALUE FOR SEQ_PERF_COUNTER_TYPES PRIMARY KEY,
    AppID NUMBER(10) NOT NULL,
    CntType NUMBER(5),
    CntCode VARCHAR2(10) NOT NULL,
    CntDesc VARCHAR2(128),
    Subsystem VARCHAR2(64),
    CntEnabled NUMBER(1) DEFAULT 0
);
CREATE TABLE PERF_COUNTER_LOG (
    CounterID NUMBER(10) NOT NULL,
    CntValue NUMBER(19),
    CntInterval NUMBER(10),
    CntBase NUMBER(19),
    ServerID NUMBER(10),
    CollectStartTime DATE
);
CREATE TABLE PERF_SQL_LOG (
    ServerID NUMBER(10),
    AppID NUMBER(10),
    CollectStartTime DATE,
    LongOrExpensive NUMBER(1),
    SqlCount NUMBER(10),
    SqlDuration NUMBER(19),
    SqlText VARCHAR2(500)
);

-- Properties and their time zone (a Windows time-zone index), and each hierarchy node's property:
-- PropertyID is set on a property's own node, PropHierStrucID on the node and its children.
CREATE TABLE PROPERTY (
    PropertyID NUMBER(19) PRIMARY KEY,
    HierStrucID NUMBER(19) NOT NULL,
    TZIndex NUMBER(10)
);
CREATE VIEW V_HIERARCHY AS
    SELECT hs.HierStrucID, hs.ParentHierStrucID, hs.HierID, p.PropertyID,
           COALESCE(p.HierStrucID, pp.HierStrucID) AS PropHierStrucID
    FROM HIERARCHY_STRUCTURE hs
    LEFT JOIN PROPERTY p ON p.HierStrucID = hs.HierStrucID
    LEFT JOIN PROPERTY pp ON pp.HierStrucID = hs.ParentHierStrucID;
CREATE TABLE NETVUPOINT_CONFIG (
    OrganizationID NUMBER(19) NOT NULL,
    LocationID NUMBER(19) NOT NULL,
    HierStrucID NUMBER(19) NOT NULL
);

-- Business days: per node, the start of the day (EntryValue, minutes past midnight) for a
-- weekday (EntryType, 1 Monday to 7 Sunday) in the period ending at EndDate.
CREATE TABLE FINANCIAL_CALENDAR_HIST (
    HierStrucID NUMBER(19) NOT NULL,
    EndDate DATE NOT NULL,
    EntryType NUMBER(5) NOT NULL,
    EntryValue NUMBER(10) NOT NULL
);

-- Workstations, KDS controllers, their playback configuration and state.
CREATE TABLE WORKSTATION (
    WorkstationID NUMBER(10) PRIMARY KEY,
    HierStrucID NUMBER(19) NOT NULL
);
CREATE TABLE KDS_CONTROLLER (
    ServiceID NUMBER(10),
    HierStrucID NUMBER(19) NOT NULL
);
CREATE TABLE PLAYBACK_CONFIG (
    HierStrucID NUMBER(19) PRIMARY KEY,
    MaxWsPlaybackCount NUMBER(10),
    ForceOffline NUMBER(1) DEFAULT 0,
    PreventOfflineReplay NUMBER(1) DEFAULT 0,
    ScheduledStartTime DATE
);
CREATE TABLE PLAYBACK_WS (
    WorkstationID NUMBER(10) NOT NULL,
    LastPlaybackTime DATE
);
CREATE TABLE WORKSTATION_STATE (
    WorkstationID NUMBER(10) PRIMARY KEY,
    LastContactTime DATE,
    Version VARCHAR2(64),
    OtherState VARCHAR2(256),
    MessageQueueCount NUMBER(10),
    PlaybackRejectedTime DATE
);

-- Password policy at the enterprise root, each employee's password history (entry 1 is the
-- current one; SHA-1 entries are 28 bytes, legacy ones 96), and the reporting users.
CREATE TABLE PASSWORD_PARAMETER (
    HierStrucID NUMBER(19) NOT NULL,
    ValidDays NUMBER(5),
    MinimumLength NUMBER(5),
    ReuseCount NUMBER(5),
    ReqLetterAndNum NUMBER(1),
    MaxFailedLogins NUMBER(10)
);
INSERT INTO PASSWORD_PARAMETER (HierStrucID, ValidDays, MinimumLength, ReuseCount, ReqLetterAndNum, MaxFailedLogins) VALUES (1, 90, 8, 3, 1, 5);
CREATE SEQUENCE SEQ_PASSWORD;
CREATE TABLE PASSWORD (
    PasswordID NUMBER(19) DEFAULT NEXT VALUE FOR SEQ_PASSWORD PRIMARY KEY,
    EmployeeID NUMBER(19) NOT NULL,
    PasswordIndex NUMBER(5) NOT NULL,
    Password RAW(96),
    IsVisible NUMBER(1),
    IsDeleted NUMBER(1)
);
CREATE TABLE CORE_USER (
    userID NUMBER(10) PRIMARY KEY,
    organizationID NUMBER(19),
    logonName VARCHAR2(64),
    active NUMBER(1),
    encryptedPassword VARCHAR2(64),
    encryptedPassword1 VARCHAR2(64),
    encryptedPassword2 VARCHAR2(64),
    encryptedPassword3 VARCHAR2(64),
    encryptedPassword4 VARCHAR2(64),
    passwordResetCode NUMBER(10)
);
