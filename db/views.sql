-- Views, loaded by db/start after db/schema.sql (a view's SELECT * takes the columns its table has then).
USE zyhygiene;
