-- Views, loaded by db/start after db/schema.sql (a view's SELECT * takes the columns its table has then).
USE zyhygiene;

-- client archive services: the archive list (grid columns first, then the list's filter columns)
CREATE OR REPLACE VIEW zyhygiene.v_hygiene_sick_archive_list AS
SELECT a.ARCHIVE_CODE, a.SICK_NAME, a.IDENTITY_CARD_NO, a.ZONE_CODE, s.SICK_ADDRESS, a.ARCHIVE_TIME, a.CREATE_TIME,
  a.SICK_ID, a.ORG_ID, a.DISABILITY_NO, a.ARCHIVE_OPERATOR_NAME, a.ARCHIVE_STATUS,
  TIMESTAMPDIFF(YEAR, s.BIRTHDAY, SYSDATE) AGE,
  CASE WHEN a.DISABILITY_NO IS NULL THEN 0 ELSE 1 END IS_DISABILITY_FLAG,
  CASE WHEN a.ARCHIVE_CODE IS NULL OR a.ZONE_CODE IS NULL OR a.IDENTITY_CARD_NO IS NULL OR a.ARCHIVE_TIME IS NULL
    OR a.ARCHIVE_OPERATOR_NAME IS NULL THEN 0 ELSE 1 END INFO_FLAG,
  CASE WHEN EXISTS (SELECT 1 FROM zyhygiene.hygiene_sick_medical_record m WHERE m.SICK_ID = a.SICK_ID) THEN 1 ELSE 0 END MEDICAL_FLAG,
  (SELECT COUNT(*) FROM zyhygiene.hygiene_sick_followup_record f WHERE f.SICK_ID = a.SICK_ID) FOLLOW_COUNT,
  (SELECT COUNT(*) FROM zyhygiene.hygiene_mental_followup_record f WHERE f.SICK_ID = a.SICK_ID) MENTAL_COUNT
FROM zyhygiene.hygiene_sick_archive_record a LEFT JOIN zysick.sick_info_record s ON s.SICK_ID = a.SICK_ID;
-- the residents' health problems with their archive
CREATE OR REPLACE VIEW zysys.v_hygiene_sick_problem_record AS
SELECT p.PROBLEM_NO, p.SICK_ID, p.ORG_ID, p.PROBLEM_CLASS, p.PROBLEM_CODE, p.HAPPEN_TIME, a.ARCHIVE_CODE, a.SICK_NAME,
  a.IDENTITY_CARD_NO, a.ZONE_CODE
FROM zyhygiene.hygiene_problem_master p JOIN zyhygiene.hygiene_sick_archive_record a ON a.SICK_ID = p.SICK_ID;
-- uploads: the _c names in ArchiveUpload's SQL are the same rows.
CREATE OR REPLACE VIEW zyhygiene.hygiene_sick_archive_record_c AS SELECT * FROM zyhygiene.hygiene_sick_archive_record;
CREATE OR REPLACE VIEW zyhygiene.hygiene_problem_master_c AS SELECT * FROM zyhygiene.hygiene_problem_master;
CREATE OR REPLACE VIEW zyhygiene.hygiene_problem_flow_detail_c AS SELECT * FROM zyhygiene.hygiene_problem_flow_detail;
