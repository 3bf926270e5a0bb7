-- The example's sample table, two thousand rows made from MariaDB's sequence table,
-- and a procedure that lists the same rows for a procedure dialog.
CREATE TABLE sample_items (id INT PRIMARY KEY, name VARCHAR(40), category VARCHAR(20), created DATETIME, amount DECIMAL(12,2));
INSERT INTO sample_items
SELECT seq, CONCAT('Item ', LPAD(seq, 4, '0')), ELT(1 + seq % 4, 'Parts', 'Service', 'Supplies', 'Rental'),
       '2024-01-01' + INTERVAL seq HOUR, ROUND(seq * 7.35 % 1000, 2)
FROM seq_1_to_2000;

DELIMITER //
CREATE PROCEDURE list_sample_items(p0 INT, psort VARCHAR(400), pwhere VARCHAR(400))
BEGIN
  SET @q = CONCAT('SELECT id, name, category, created, amount FROM sample_items',
                  IFNULL(CONCAT(' WHERE ', pwhere), ''), ' ORDER BY ', IFNULL(psort, '1'));
  PREPARE s FROM @q;
  EXECUTE s;
  DEALLOCATE PREPARE s;
END //
DELIMITER ;
