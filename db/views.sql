-- Views, loaded by db/start after db/schema.sql (a view's SELECT * takes the columns its table has then).
USE zyhygiene;

-- uploads: the _c names of the given SQL are the same rows.
CREATE OR REPLACE VIEW zyhygiene.hygiene_sick_archive_record_c AS SELECT * FROM zyhygiene.hygiene_sick_archive_record;
CREATE OR REPLACE VIEW zyhygiene.hygiene_problem_master_c AS SELECT * FROM zyhygiene.hygiene_problem_master;
CREATE OR REPLACE VIEW zyhygiene.hygiene_problem_flow_detail_c AS SELECT * FROM zyhygiene.hygiene_problem_flow_detail;
