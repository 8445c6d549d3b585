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
