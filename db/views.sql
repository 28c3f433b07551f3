-- Views, loaded by db/start after db/schema.sql (a view's SELECT * takes the columns its table has then).
USE zyhygiene;

-- Part 002's services, 2: one row per prescription, as the archive tree and the prescription view read it.
CREATE OR REPLACE VIEW zydisp.all_recipe_view AS
SELECT RECIPE_NO, ORG_ID, SICK_ID, VISIT_NO, APPLY_TIME, APPLY_OPERATOR, DIAGNOSE_NAME, REMARK FROM zydisp.recipe_master_record;
