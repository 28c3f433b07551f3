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

-- Part 002's services, 2: follow-ups, health checks, assessments, problems, prescriptions
-- (ServiceHygieneFollowUp.cs). The resident (name, identity number, zone, organisation) is read
-- from the archive; B and C of the screens' SQL fragments are both that archive.
CREATE TABLE IF NOT EXISTS zyhygiene.hygiene_sick_archive_record (
  ARCHIVE_ID NUMBER(12) PRIMARY KEY,
  SICK_ID NUMBER(12)
);
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS SICK_ID NUMBER(12);
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS ORG_ID NUMBER(10);
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS ARCHIVE_CODE VARCHAR2(20);
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS SICK_NAME VARCHAR2(50);
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS IDENTITY_CARD_NO VARCHAR2(20);
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS ZONE_CODE VARCHAR2(20);
ALTER TABLE zyhygiene.hygiene_sick_archive_record ADD COLUMN IF NOT EXISTS BIRTHDAY DATE;
CREATE TABLE IF NOT EXISTS zyhygiene.hygiene_sick_followup_record (
  FOLLOWUP_NO NUMBER(12) PRIMARY KEY
);
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS ORG_ID NUMBER(10);
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS SICK_ID NUMBER(12);
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_CLASS NUMBER(4);
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_WAY NUMBER(4);
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_TIME DATE;
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_NEXTTIME DATE;
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_DOCTOR NUMBER(10);
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_STATUS NUMBER(4);
ALTER TABLE zyhygiene.hygiene_sick_followup_record ADD COLUMN IF NOT EXISTS MODIFY_TIME DATE;
CREATE TABLE IF NOT EXISTS zyhygiene.hygiene_mental_followup_record (
  FOLLOWUP_NO NUMBER(12) PRIMARY KEY
);
ALTER TABLE zyhygiene.hygiene_mental_followup_record ADD COLUMN IF NOT EXISTS ORG_ID NUMBER(10);
ALTER TABLE zyhygiene.hygiene_mental_followup_record ADD COLUMN IF NOT EXISTS SICK_ID NUMBER(12);
ALTER TABLE zyhygiene.hygiene_mental_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_TIME DATE;
ALTER TABLE zyhygiene.hygiene_mental_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_NEXTTIME DATE;
ALTER TABLE zyhygiene.hygiene_mental_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_DOCTOR NUMBER(10);
ALTER TABLE zyhygiene.hygiene_mental_followup_record ADD COLUMN IF NOT EXISTS FOLLOWUP_STATUS NUMBER(4);
CREATE TABLE IF NOT EXISTS zyhygiene.hygiene_sick_medical_record (
  MEDICAL_NO NUMBER(12) PRIMARY KEY
);
ALTER TABLE zyhygiene.hygiene_sick_medical_record ADD COLUMN IF NOT EXISTS ORG_ID NUMBER(10);
ALTER TABLE zyhygiene.hygiene_sick_medical_record ADD COLUMN IF NOT EXISTS SICK_ID NUMBER(12);
ALTER TABLE zyhygiene.hygiene_sick_medical_record ADD COLUMN IF NOT EXISTS MEDICAL_TIME DATE;
ALTER TABLE zyhygiene.hygiene_sick_medical_record ADD COLUMN IF NOT EXISTS MEDICAL_OPERATOR VARCHAR2(50);
ALTER TABLE zyhygiene.hygiene_sick_medical_record ADD COLUMN IF NOT EXISTS MEDICAL_CONTENT CLOB;
ALTER TABLE zyhygiene.hygiene_sick_medical_record ADD COLUMN IF NOT EXISTS CREATE_OPERATOR NUMBER(10);
ALTER TABLE zyhygiene.hygiene_sick_medical_record ADD COLUMN IF NOT EXISTS CREATE_TIME DATE;
ALTER TABLE zyhygiene.hygiene_sick_medical_record ADD COLUMN IF NOT EXISTS MODIFY_OPERATOR NUMBER(10);
ALTER TABLE zyhygiene.hygiene_sick_medical_record ADD COLUMN IF NOT EXISTS MODIFY_TIME DATE;
CREATE SEQUENCE IF NOT EXISTS zyhygiene.HYGIENE_SICK_MEDICAL_SEQ;
CREATE TABLE IF NOT EXISTS zyhygiene.hygiene_problem_master (
  PROBLEM_NO NUMBER(12) PRIMARY KEY
);
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS SICK_ID NUMBER(12);
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS ORG_ID NUMBER(10);
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS PROBLEM_CODE VARCHAR2(20);
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS DIAGNOSE_CODE VARCHAR2(20);
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS DIAGNOSE_NAME VARCHAR2(100);
ALTER TABLE zyhygiene.hygiene_problem_master ADD COLUMN IF NOT EXISTS ARCHIVE_TIME DATE;
CREATE TABLE IF NOT EXISTS zyhygiene.hygiene_problem_flow_detail (
  PROBLEM_NO NUMBER(12) NOT NULL,
  FLOW_SUB_NO NUMBER(6) NOT NULL,
  PRIMARY KEY (PROBLEM_NO, FLOW_SUB_NO)
);
ALTER TABLE zyhygiene.hygiene_problem_flow_detail ADD COLUMN IF NOT EXISTS ARCHIVE_TIME DATE;
ALTER TABLE zyhygiene.hygiene_problem_flow_detail ADD COLUMN IF NOT EXISTS FLOW_CONTENT CLOB;
CREATE TABLE IF NOT EXISTS zysysdict.hygiene_problem_dict (
  PROBLEM_CODE VARCHAR2(20) PRIMARY KEY,
  PROBLEM_NAME VARCHAR2(100)
);
ALTER TABLE zysysdict.hygiene_problem_dict ADD COLUMN IF NOT EXISTS PROBLEM_NAME VARCHAR2(100);
-- Prescriptions: one row per prescription (all_recipe_view, db/views.sql) and its items;
-- PHYSIC_FLAG 1 marks a drug, 0 another charged item.
CREATE TABLE IF NOT EXISTS zydisp.recipe_master_record (
  RECIPE_NO NUMBER(12) PRIMARY KEY,
  ORG_ID NUMBER(10),
  SICK_ID NUMBER(12),
  VISIT_NO NUMBER(12),
  APPLY_TIME DATE,
  APPLY_OPERATOR NUMBER(10),
  DIAGNOSE_NAME VARCHAR2(100),
  REMARK VARCHAR2(200)
);
CREATE TABLE IF NOT EXISTS zydisp.recipe_detail_record (
  RECIPE_NO NUMBER(12) NOT NULL,
  ROW_ID NUMBER(6) NOT NULL,
  PHYSIC_FLAG NUMBER(1) DEFAULT 1,
  CLASS_NAME VARCHAR2(50),
  ITEM_CODE NUMBER(12),
  ITEM_NAME VARCHAR2(100),
  ITEM_SPEC VARCHAR2(50),
  ITEM_PRICE NUMBER(12,4),
  ITEM_QUANTITY NUMBER(12,2),
  ITEM_UNIT VARCHAR2(20),
  COST NUMBER(12,2),
  CHARGE NUMBER(12,2),
  SUBJECT_CLASS VARCHAR2(50),
  PHYSIC_DOSE NUMBER(12,3),
  PHYSIC_DOSE_UNIT VARCHAR2(20),
  FREQUENCY VARCHAR2(20),
  DAY_COUNT NUMBER(4),
  "USAGE" VARCHAR2(50),
  PHYSIC_AMOUNT NUMBER(12,3),
  PHYSIC_AMOUNT_UNIT VARCHAR2(20),
  APPLY_QUANTITY NUMBER(12,2),
  HERB_USE_METHOD VARCHAR2(50),
  HERB_FRY_TYPE VARCHAR2(50),
  HERB_FRY_METHOD VARCHAR2(50),
  REMARK VARCHAR2(200),
  PRIMARY KEY (RECIPE_NO, ROW_ID)
);
-- Problem editors' layouts: loose XAML per problem code (GetProblemContextXAML, GetFlowContentXAML);
-- each input control's Tag carries <createXML>Y</createXML>, so that HygieneCommon writes its value
-- to the content XML under the control's name and reads it back. Seeded for the chronic codes the
-- upload maps to ICD-10 codes; ~ stands for that Tag.
CREATE TABLE IF NOT EXISTS zysysdict.hygiene_problem_xaml_dict (
  PROBLEM_CODE VARCHAR2(20) PRIMARY KEY,
  CONTEXT_XAML CLOB,
  FLOW_XAML CLOB
);
SET @tag = 'Tag="&lt;root&gt;&lt;createXML&gt;Y&lt;/createXML&gt;&lt;/root&gt;"';
SET @head = '<UserControl xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation" xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml" xmlns:toolkit="clr-namespace:Beltezo.Client.Toolkit;assembly=Beltezo.Client.Toolkit"><Grid><Grid.ColumnDefinitions><ColumnDefinition Width="120"/><ColumnDefinition/></Grid.ColumnDefinitions><Grid.RowDefinitions>'
  || REPEAT('<RowDefinition Height="30"/>', 16) || '</Grid.RowDefinitions>';
SET @master = '<TextBlock Text="病史"/><TextBox x:Name="MEDICAL_RECORD" Grid.Column="1" ~/>'
  || '<TextBlock Grid.Row="1" Text="合并症"/><TextBox x:Name="SYMPTOM_UNION" Grid.Row="1" Grid.Column="1" ~/>'
  || '<TextBlock Grid.Row="2" Text="来源"/><TextBox x:Name="SOURCE" Grid.Row="2" Grid.Column="1" ~/>'
  || '<TextBlock Grid.Row="3" Text="进展"/><TextBox x:Name="EVOLVE" Grid.Row="3" Grid.Column="1" ~/>'
  || '<TextBlock Grid.Row="4" Text="症状"/><TextBox x:Name="SYMPTOM" Grid.Row="4" Grid.Column="1" ~/>'
  || '<TextBlock Grid.Row="5" Text="治疗指导"/><TextBox x:Name="CURE_COACH" Grid.Row="5" Grid.Column="1" ~/>'
  || '<TextBlock Grid.Row="6" Text="ICPC"/><TextBox x:Name="ICPC" Grid.Row="6" Grid.Column="1" ~/>'
  || '<CheckBox x:Name="SOLVE" Grid.Row="7" Content="已解决" ~/><toolkit:MyDatePicker x:Name="SOLVE_DATE" Grid.Row="7" Grid.Column="1" ~/>'
  || '<CheckBox x:Name="DEATH" Grid.Row="8" Content="死亡" ~/><toolkit:MyDatePicker x:Name="DEATH_DATE" Grid.Row="8" Grid.Column="1" ~/>';
SET @flow = '<TextBlock Text="身高(cm)"/><TextBox x:Name="HEIGHT" Grid.Column="1" ~/>'
  || '<TextBlock Grid.Row="1" Text="体重(kg)"/><TextBox x:Name="WEIGHT" Grid.Row="1" Grid.Column="1" ~/>'
  || '<TextBlock Grid.Row="2" Text="体重指数"/><TextBox x:Name="WEIGHT_EXPONENT" Grid.Row="2" Grid.Column="1" ~/>'
  || '<TextBlock Grid.Row="3" Text="血压(mmHg)"/><TextBox x:Name="BLOOD_PRESSURE_FIRST" Grid.Row="3" Grid.Column="1" ~/>'
  || '<TextBlock Grid.Row="4" Text="/"/><TextBox x:Name="BLOOD_PRESSURE_SECOND" Grid.Row="4" Grid.Column="1" ~/>'
  || '<TextBlock Grid.Row="5" Text="心率"/><TextBox x:Name="HEART_RATE" Grid.Row="5" Grid.Column="1" ~/>'
  || '<TextBlock Grid.Row="6" Text="心律"/><TextBox x:Name="HEART_RHYTHM" Grid.Row="6" Grid.Column="1" ~/>'
  || '<TextBlock Grid.Row="7" Text="症状"/><TextBox x:Name="SYMPTON" Grid.Row="7" Grid.Column="1" ~/>'
  || '<TextBlock Grid.Row="8" Text="治疗措施"/><TextBox x:Name="CURE_MEANS" Grid.Row="8" Grid.Column="1" ~/>'
  || '<TextBlock Grid.Row="9" Text="健康指导"/><TextBox x:Name="HEALTH_COACH" Grid.Row="9" Grid.Column="1" ~/>'
  || '<TextBlock Grid.Row="10" Text="转诊"/><TextBox x:Name="TURN" Grid.Row="10" Grid.Column="1" ~/>';
SET @heart = '<TextBlock Grid.Row="11" Text="心脏"/><TextBox x:Name="HEART" Grid.Row="11" Grid.Column="1" ~/>'
  || '<TextBlock Grid.Row="12" Text="肺部"/><TextBox x:Name="LUNG" Grid.Row="12" Grid.Column="1" ~/>';
INSERT IGNORE INTO zysysdict.hygiene_problem_xaml_dict
SELECT CODE, REPLACE(@head || @master || MX || '</Grid></UserControl>', '~', @tag),
       REPLACE(@head || @flow || FX || '</Grid></UserControl>', '~', @tag)
FROM (
  SELECT 'MBGXY' CODE,
    '<TextBlock Grid.Row="9" Text="相关疾病"/><TextBox x:Name="RELATION_DISEASE" Grid.Row="9" Grid.Column="1" ~/>'
    || '<TextBlock Grid.Row="10" Text="常用药物"/><TextBox x:Name="REGULAR_DRUG" Grid.Row="10" Grid.Column="1" ~/>' MX,
    '<TextBlock Grid.Row="11" Text="心音"/><TextBox x:Name="HEART_HEARD" Grid.Row="11" Grid.Column="1" ~/>'
    || '<TextBlock Grid.Row="12" Text="眼底"/><TextBox x:Name="EYEGROUND" Grid.Row="12" Grid.Column="1" ~/>' FX FROM DUAL
  UNION ALL SELECT 'MBTNB', '',
    '<TextBlock Grid.Row="11" Text="空腹血糖(mmol/L)"/><TextBox x:Name="BS_FPG" Grid.Row="11" Grid.Column="1" ~/>'
    || '<TextBlock Grid.Row="12" Text="餐后2小时血糖"/><TextBox x:Name="BLOOD_SUGAR_EMPTY_TOWHOUSER" Grid.Row="12" Grid.Column="1" ~/>'
    || '<TextBlock Grid.Row="13" Text="眼底"/><TextBox x:Name="EYEGROUND" Grid.Row="13" Grid.Column="1" ~/>' FROM DUAL
  UNION ALL SELECT 'MBNXG', '',
    '<TextBlock Grid.Row="11" Text="精神状态"/><TextBox x:Name="MIND_STATUS" Grid.Row="11" Grid.Column="1" ~/>'
    || '<TextBlock Grid.Row="12" Text="自理能力"/><TextBox x:Name="SELF_DEPENDENCE" Grid.Row="12" Grid.Column="1" ~/>'
    || '<TextBlock Grid.Row="13" Text="神经系统"/><TextBox x:Name="NERVE" Grid.Row="13" Grid.Column="1" ~/>'
    || '<TextBlock Grid.Row="14" Text="肌力"/><TextBox x:Name="MUSCLE" Grid.Row="14" Grid.Column="1" ~/>' FROM DUAL
  UNION ALL SELECT 'MBMZF', '', @heart FROM DUAL
  UNION ALL SELECT 'MBGXB', '', @heart FROM DUAL
  UNION ALL SELECT 'MBEZL',
    '<TextBlock Grid.Row="9" Text="治疗方法"/><TextBox x:Name="CURE_MEANS" Grid.Row="9" Grid.Column="1" ~/>',
    @heart || '<TextBlock Grid.Row="13" Text="肝脏"/><TextBox x:Name="LIVER" Grid.Row="13" Grid.Column="1" ~/>'
    || '<TextBlock Grid.Row="14" Text="脾脏"/><TextBox x:Name="SPLEEN" Grid.Row="14" Grid.Column="1" ~/>'
    || '<TextBlock Grid.Row="15" Text="淋巴结"/><TextBox x:Name="LYMPH" Grid.Row="15" Grid.Column="1" ~/>' FROM DUAL
) S;
INSERT IGNORE INTO zysysdict.hygiene_problem_dict (PROBLEM_CODE, PROBLEM_NAME) VALUES ('MBGXY', '高血压'), ('MBTNB', '糖尿病'),
  ('MBNXG', '脑血管病'), ('MBMZF', '慢性阻塞性肺病'), ('MBGXB', '冠心病'), ('MBEZL', '恶性肿瘤');
