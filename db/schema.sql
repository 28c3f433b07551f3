-- Schema of the database stand-in (MariaDB in Oracle mode, started by db/start).
-- Each Oracle schema the code names is a database here. The connection's default database is
-- zyhygiene: it holds the sequences and the to_date function that the code names unqualified.
-- Only the columns the code reads or writes; UPPER-CASE column names, as Oracle returns them.
DROP DATABASE IF EXISTS zyhygiene;
DROP DATABASE IF EXISTS zysick;
DROP DATABASE IF EXISTS zyuserdict;
DROP DATABASE IF EXISTS zysysdict;
DROP DATABASE IF EXISTS zysys;
DROP DATABASE IF EXISTS zydisp;
CREATE DATABASE zyhygiene CHARACTER SET utf8mb4;
CREATE DATABASE zysick CHARACTER SET utf8mb4;
CREATE DATABASE zyuserdict CHARACTER SET utf8mb4;
CREATE DATABASE zysysdict CHARACTER SET utf8mb4;
CREATE DATABASE zysys CHARACTER SET utf8mb4;
CREATE DATABASE zydisp CHARACTER SET utf8mb4;
USE zyhygiene;

-- Oracle's TO_DATE(text, format), for the format elements the code uses.
SET sql_mode = '';
DELIMITER //
CREATE FUNCTION to_date(s VARCHAR(64), fmt VARCHAR(64)) RETURNS DATETIME DETERMINISTIC
BEGIN
  RETURN STR_TO_DATE(s, REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(LOWER(fmt),
    'hh24', '%H'), 'yyyy', '%Y'), 'mm', '%m'), 'dd', '%d'), 'mi', '%i'), 'ss', '%s'), 'hh', '%h'));
END //
DELIMITER ;
SET sql_mode = 'ORACLE';

-- Parameters by organisation; ORG_ID 0 holds the system-wide value.
CREATE TABLE zysys.sys_parameter (
  ORG_ID NUMBER(10) NOT NULL,
  PARAMETER_NAME VARCHAR2(64) NOT NULL,
  PARAMETER_VALUE VARCHAR2(4000),
  PRIMARY KEY (ORG_ID, PARAMETER_NAME)
);
INSERT INTO zysys.sys_parameter VALUES (0, 'hygiene_archive_manage_mode', '1');
INSERT INTO zysys.sys_parameter VALUES (0, 'hygiene_health_archive_no', '0');

-- Dictionaries (DictCache): DICT_SQL gives CODE, NAME and any other columns and ends in a WHERE
-- clause; ORG_FLAG 1 means entries belong to an organisation by ORG_ID (0 for all).
CREATE TABLE zysys.sys_dict_config (
  DICT_NAME VARCHAR2(64) PRIMARY KEY,
  DICT_SQL VARCHAR2(2000) NOT NULL,
  ORG_FLAG NUMBER(1) DEFAULT 0
);
CREATE TABLE zysysdict.zone_dict (
  ZONE_CODE VARCHAR2(20) PRIMARY KEY,
  ZONE_NAME VARCHAR2(100),
  SORT_NO NUMBER(10)
);
CREATE TABLE zysysdict.nation_dict (
  NATION_CODE NUMBER(10) PRIMARY KEY,
  NATION_NAME VARCHAR2(50)
);
CREATE TABLE zyuserdict.org_dict (
  ORG_ID NUMBER(10) PRIMARY KEY,
  ORG_NAME VARCHAR2(100),
  ZONE_CODE VARCHAR2(20),
  ORG_TYPE NUMBER(4)
);
CREATE TABLE zyuserdict.staff_dict (
  STAFF_CODE NUMBER(10) PRIMARY KEY,
  STAFF_NAME VARCHAR2(50),
  ORG_ID NUMBER(10),
  WORK_TYPE NUMBER(4)
);
INSERT INTO zysys.sys_dict_config VALUES ('ZONE_DICT', 'SELECT A.ZONE_CODE CODE, A.ZONE_NAME NAME, A.SORT_NO FROM zysysdict.zone_dict A WHERE 1 = 1', 0);
INSERT INTO zysys.sys_dict_config VALUES ('NATION_DICT', 'SELECT A.NATION_CODE CODE, A.NATION_NAME NAME FROM zysysdict.nation_dict A WHERE 1 = 1', 0);
INSERT INTO zysys.sys_dict_config VALUES ('ORG_DICT', 'SELECT A.ORG_ID CODE, A.ORG_NAME NAME, A.ORG_ID, A.ZONE_CODE, A.ORG_TYPE FROM zyuserdict.org_dict A WHERE 1 = 1', 0);
INSERT INTO zysys.sys_dict_config VALUES ('STAFF_DICT', 'SELECT A.STAFF_CODE CODE, A.STAFF_NAME NAME, A.ORG_ID, A.WORK_TYPE FROM zyuserdict.staff_dict A WHERE 1 = 1', 0);

INSERT INTO zysysdict.zone_dict VALUES ('320000', '江苏省', 1);
INSERT INTO zysysdict.zone_dict VALUES ('320100', '南京市', 2);
INSERT INTO zysysdict.zone_dict VALUES ('320105', '建邺区', 3);
INSERT INTO zysysdict.zone_dict VALUES ('32010501', '南苑街道', 4);
INSERT INTO zysysdict.zone_dict VALUES ('3201050101', '吉庆社区', 5);
INSERT INTO zysysdict.nation_dict VALUES (1, '汉族');
INSERT INTO zysysdict.nation_dict VALUES (2, '蒙古族');
INSERT INTO zyuserdict.org_dict VALUES (1, '南苑街道社区卫生服务中心', '3201050101', 1);
INSERT INTO zyuserdict.org_dict VALUES (2, '吉庆社区卫生服务站', '3201050101', 2);
INSERT INTO zyuserdict.staff_dict VALUES (1001, '张医生', 1, 3);
INSERT INTO zyuserdict.staff_dict VALUES (1002, '李护士', 1, 4);
CREATE SEQUENCE IF NOT EXISTS zyhygiene.HYGIENE_SICK_ARCHIVE_NO_SEQ;

-- client archive services (part 002: archive list, archive manager, base archive editor)
CREATE TABLE IF NOT EXISTS zysick.sick_info_record (
  SICK_ID NUMBER(12) PRIMARY KEY,
  SICK_NAME VARCHAR2(50),
  IDENTITY_CARD_NO VARCHAR2(30)
);
ALTER TABLE zysick.sick_info_record ADD COLUMN IF NOT EXISTS SICK_NAME VARCHAR2(50);
ALTER TABLE zysick.sick_info_record ADD COLUMN IF NOT EXISTS IDENTITY_CARD_NO VARCHAR2(30);
ALTER TABLE zysick.sick_info_record ADD COLUMN IF NOT EXISTS SICK_SEX NUMBER(2);
ALTER TABLE zysick.sick_info_record ADD COLUMN IF NOT EXISTS BIRTHDAY DATE;
ALTER TABLE zysick.sick_info_record ADD COLUMN IF NOT EXISTS INSUR_CARD_NO VARCHAR2(30);
ALTER TABLE zysick.sick_info_record ADD COLUMN IF NOT EXISTS SICK_WORK_COMPANY VARCHAR2(100);
ALTER TABLE zysick.sick_info_record ADD COLUMN IF NOT EXISTS SICK_PHONE VARCHAR2(30);
ALTER TABLE zysick.sick_info_record ADD COLUMN IF NOT EXISTS SICK_ADDRESS VARCHAR2(200);
ALTER TABLE zysick.sick_info_record ADD COLUMN IF NOT EXISTS NATION NUMBER(4);
ALTER TABLE zysick.sick_info_record ADD COLUMN IF NOT EXISTS SICK_HOUSEHOLD_VILLAGE VARCHAR2(20);
ALTER TABLE zysick.sick_info_record ADD COLUMN IF NOT EXISTS MARITAL_STATE NUMBER(4);
ALTER TABLE zysick.sick_info_record ADD COLUMN IF NOT EXISTS HYGIENE_PROFESSION NUMBER(4);
ALTER TABLE zysick.sick_info_record ADD COLUMN IF NOT EXISTS SICK_STATUS NUMBER(2);
ALTER TABLE zysick.sick_info_record ADD COLUMN IF NOT EXISTS RATE_TYPE NUMBER(2);
CREATE TABLE IF NOT EXISTS zyhygiene.hygiene_sick_archive_record (
  ARCHIVE_ID NUMBER(12) PRIMARY KEY,
  ORG_ID NUMBER(10),
  SICK_ID NUMBER(12)
);
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS ORG_ID NUMBER(10);
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS SICK_ID NUMBER(12);
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS ARCHIVE_CODE VARCHAR2(30);
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS CUSTOM_CODE VARCHAR2(30);
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS ZONE_CODE VARCHAR2(20);
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS ARCHIVE_OPERATOR_NAME VARCHAR2(50);
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS ARCHIVE_TIME DATE;
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS ARCHIVE_CONTENT CLOB;
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS ARCHIVE_STATUS NUMBER(2);
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS SICK_NAME VARCHAR2(50);
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS IDENTITY_CARD_NO VARCHAR2(30);
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS DISABILITY_NO VARCHAR2(30);
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS CREATE_TIME DATE;
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS CREATE_OPERATOR NUMBER(10);
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS MODIFY_TIME DATE;
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS MODIFY_OPERATOR NUMBER(10);
CREATE TABLE IF NOT EXISTS zyhygiene.hygiene_sick_medical_record (
  MEDICAL_NO NUMBER(12) PRIMARY KEY,
  ORG_ID NUMBER(10),
  SICK_ID NUMBER(12)
);
ALTER TABLE zyhygiene.hygiene_sick_medical_record ADD COLUMN IF NOT EXISTS ORG_ID NUMBER(10);
ALTER TABLE zyhygiene.hygiene_sick_medical_record ADD COLUMN IF NOT EXISTS SICK_ID NUMBER(12);
CREATE TABLE IF NOT EXISTS zyhygiene.hygiene_problem_master (
  PROBLEM_NO NUMBER(12) PRIMARY KEY,
  ORG_ID NUMBER(10),
  SICK_ID NUMBER(12)
);
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS ORG_ID NUMBER(10);
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS SICK_ID NUMBER(12);
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS HAPPEN_TIME DATE;
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS PROBLEM_CLASS VARCHAR2(20);
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS PROBLEM_CODE VARCHAR2(20);
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS PROBLEM_TYPE VARCHAR2(20);
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS PROBLEM_LEVEL VARCHAR2(20);
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS PROBLEM_CONTENT CLOB;
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS ARCHIVE_TIME DATE;
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS ARCHIVE_OPERATOR_NAME VARCHAR2(50);
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS CREATE_TIME DATE;
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS CREATE_OPERATOR NUMBER(10);
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS MODIFY_TIME DATE;
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS MODIFY_OPERATOR NUMBER(10);
CREATE TABLE IF NOT EXISTS zyhygiene.hygiene_problem_soap_detail (
  PROBLEM_NO NUMBER(12) NOT NULL,
  SOAP_SUB_NO NUMBER(6) NOT NULL,
  PRIMARY KEY (PROBLEM_NO, SOAP_SUB_NO)
);
ALTER TABLE zyhygiene.hygiene_problem_soap_detail ADD COLUMN IF NOT EXISTS ORG_ID NUMBER(10);
ALTER TABLE zyhygiene.hygiene_problem_soap_detail ADD COLUMN IF NOT EXISTS ARCHIVE_TIME DATE;
ALTER TABLE zyhygiene.hygiene_problem_soap_detail ADD COLUMN IF NOT EXISTS ARCHIVE_OPERATOR_NAME VARCHAR2(50);
ALTER TABLE zyhygiene.hygiene_problem_soap_detail ADD COLUMN IF NOT EXISTS DESCRIBE_S VARCHAR2(4000);
ALTER TABLE zyhygiene.hygiene_problem_soap_detail ADD COLUMN IF NOT EXISTS DESCRIBE_O VARCHAR2(4000);
ALTER TABLE zyhygiene.hygiene_problem_soap_detail ADD COLUMN IF NOT EXISTS DESCRIBE_A VARCHAR2(4000);
ALTER TABLE zyhygiene.hygiene_problem_soap_detail ADD COLUMN IF NOT EXISTS DESCRIBE_P VARCHAR2(4000);
ALTER TABLE zyhygiene.hygiene_problem_soap_detail ADD COLUMN IF NOT EXISTS CREATE_TIME DATE;
ALTER TABLE zyhygiene.hygiene_problem_soap_detail ADD COLUMN IF NOT EXISTS CREATE_OPERATOR NUMBER(10);
ALTER TABLE zyhygiene.hygiene_problem_soap_detail ADD COLUMN IF NOT EXISTS MODIFY_TIME DATE;
ALTER TABLE zyhygiene.hygiene_problem_soap_detail ADD COLUMN IF NOT EXISTS MODIFY_OPERATOR NUMBER(10);
CREATE TABLE IF NOT EXISTS zyhygiene.hygiene_problem_flow_detail (
  PROBLEM_NO NUMBER(12) NOT NULL,
  FLOW_SUB_NO NUMBER(6) NOT NULL,
  PRIMARY KEY (PROBLEM_NO, FLOW_SUB_NO)
);
ALTER TABLE zyhygiene.hygiene_problem_flow_detail ADD COLUMN IF NOT EXISTS ORG_ID NUMBER(10);
ALTER TABLE zyhygiene.hygiene_problem_flow_detail ADD COLUMN IF NOT EXISTS ARCHIVE_TIME DATE;
ALTER TABLE zyhygiene.hygiene_problem_flow_detail ADD COLUMN IF NOT EXISTS ARCHIVE_OPERATOR_NAME VARCHAR2(50);
ALTER TABLE zyhygiene.hygiene_problem_flow_detail ADD COLUMN IF NOT EXISTS FLOW_CONTENT CLOB;
ALTER TABLE zyhygiene.hygiene_problem_flow_detail ADD COLUMN IF NOT EXISTS CREATE_TIME DATE;
ALTER TABLE zyhygiene.hygiene_problem_flow_detail ADD COLUMN IF NOT EXISTS CREATE_OPERATOR NUMBER(10);
ALTER TABLE zyhygiene.hygiene_problem_flow_detail ADD COLUMN IF NOT EXISTS MODIFY_TIME DATE;
ALTER TABLE zyhygiene.hygiene_problem_flow_detail ADD COLUMN IF NOT EXISTS MODIFY_OPERATOR NUMBER(10);
CREATE TABLE IF NOT EXISTS zyhygiene.hygiene_sick_followup_record (
  FOLLOWUP_NO NUMBER(12) PRIMARY KEY,
  ORG_ID NUMBER(10),
  SICK_ID NUMBER(12)
);
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS ORG_ID NUMBER(10);
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS SICK_ID NUMBER(12);
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_CLASS NUMBER(4);
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_STATUS NUMBER(2);
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_CONTENT CLOB;
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_DOCTOR NUMBER(10);
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_TIME DATE;
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_WAY NUMBER(4);
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS COMPLIANCE_STATE NUMBER(4);
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS DRUG_STATE NUMBER(4);
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_NEXTTIME DATE;
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS CREATE_TIME DATE;
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS CREATE_OPERATOR NUMBER(10);
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS MODIFY_TIME DATE;
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS MODIFY_OPERATOR NUMBER(10);
CREATE TABLE IF NOT EXISTS zyhygiene.hygiene_sick_mental_record (
  ORG_ID NUMBER(10),
  SICK_ID NUMBER(12) PRIMARY KEY,
  MENTAL_CONTENT CLOB,
  ARCHIVE_TIME DATE,
  CREATE_TIME DATE,
  CREATE_OPERATOR NUMBER(10),
  MODIFY_TIME DATE,
  MODIFY_OPERATOR NUMBER(10)
);
CREATE TABLE IF NOT EXISTS zyhygiene.hygiene_mental_followup_record (
  FOLLOWUP_NO NUMBER(12) PRIMARY KEY,
  ORG_ID NUMBER(10),
  SICK_ID NUMBER(12)
);
ALTER TABLE zyhygiene.hygiene_mental_followup_record ADD COLUMN IF NOT EXISTS ORG_ID NUMBER(10);
ALTER TABLE zyhygiene.hygiene_mental_followup_record ADD COLUMN IF NOT EXISTS SICK_ID NUMBER(12);
ALTER TABLE zyhygiene.hygiene_mental_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_STATUS NUMBER(2);
ALTER TABLE zyhygiene.hygiene_mental_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_CONTENT CLOB;
ALTER TABLE zyhygiene.hygiene_mental_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_TIME DATE;
ALTER TABLE zyhygiene.hygiene_mental_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_DOCTOR NUMBER(10);
ALTER TABLE zyhygiene.hygiene_mental_followup_record ADD COLUMN IF NOT EXISTS CREATE_TIME DATE;
ALTER TABLE zyhygiene.hygiene_mental_followup_record ADD COLUMN IF NOT EXISTS CREATE_OPERATOR NUMBER(10);
ALTER TABLE zyhygiene.hygiene_mental_followup_record ADD COLUMN IF NOT EXISTS MODIFY_TIME DATE;
ALTER TABLE zyhygiene.hygiene_mental_followup_record ADD COLUMN IF NOT EXISTS MODIFY_OPERATOR NUMBER(10);
CREATE TABLE IF NOT EXISTS zyhygiene.hygiene_sick_assess_record (
  ASSESS_NO NUMBER(12) PRIMARY KEY,
  ORG_ID NUMBER(10),
  SICK_ID NUMBER(12)
);
ALTER TABLE zyhygiene.hygiene_sick_assess_record ADD COLUMN IF NOT EXISTS ORG_ID NUMBER(10);
ALTER TABLE zyhygiene.hygiene_sick_assess_record ADD COLUMN IF NOT EXISTS SICK_ID NUMBER(12);
CREATE SEQUENCE IF NOT EXISTS zyhygiene.SICK_DOCUMENT_NO_SEQ;
CREATE SEQUENCE IF NOT EXISTS zyhygiene.HYGIENE_FOLLOWUP_NO_SEQ;
CREATE SEQUENCE IF NOT EXISTS zyhygiene.HYGIENE_MENTAL_FOLLOWUP_NO_SEQ;
CREATE SEQUENCE IF NOT EXISTS zyhygiene.HYGIENE_PROBLEM_NO_SEQ;
