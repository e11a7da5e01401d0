-- The database that the library reads, for MariaDB: the metadata of objects and their attributes,
-- files, formats, and the stored procedures and function the library calls.
-- String literals are taken as in T-SQL: a backslash is no escape.
SET sql_mode = CONCAT(@@sql_mode, ',NO_BACKSLASH_ESCAPES');

-- One row an attribute. Identifier_Type 1 marks the object's key; Attribute_Type 7 marks a file,
-- whose column holds a Spartan_File id.
CREATE TABLE Spartan_Metadata (
  Attribute_Id INT PRIMARY KEY,
  Object_Id INT NOT NULL,
  Class_Name VARCHAR(128) NOT NULL,
  Physical_Name VARCHAR(128) NOT NULL,
  Identifier_Type INT NOT NULL DEFAULT 0,
  Attribute_Type INT NOT NULL DEFAULT 0
);

CREATE TABLE Spartan_File (
  File_Id INT PRIMARY KEY,
  Description VARCHAR(255) NOT NULL
);

-- Object is the Object_Id of the records the format prints.
CREATE TABLE Spartan_Format (
  Format_Id INT PRIMARY KEY,
  Header LONGTEXT NOT NULL,
  Body LONGTEXT NOT NULL,
  Footer LONGTEXT NOT NULL,
  Object INT NOT NULL
);

DELIMITER //

CREATE PROCEDURE Sp_GetFormatById(IN Format INT)
BEGIN
  SELECT f.Header, f.Body, f.Footer, f.Object FROM Spartan_Format f WHERE f.Format_Id = Format;
END//

-- fields is a comma list of paths. O.A is attribute A of the record of object O whose key is Clave;
-- O.R.A is attribute A of a detail object whose attribute R holds that key, one row a detail record.
-- One column a path, named as the path.
CREATE PROCEDURE Sp_GetValuesForFormatByFields(IN Clave VARCHAR(255), IN FormatId INT, IN fields LONGTEXT, IN principalClassId VARCHAR(32))
BEGIN
  DECLARE rest LONGTEXT DEFAULT IFNULL(fields, '');
  DECLARE path, detail VARCHAR(255);
  DECLARE keyTable, keyColumn VARCHAR(128);
  DECLARE selects, joins LONGTEXT DEFAULT '';
  IF rest <> '' THEN
    SELECT m.Class_Name, m.Physical_Name INTO keyTable, keyColumn FROM Spartan_Metadata m
      WHERE m.Object_Id = principalClassId AND m.Identifier_Type = 1 LIMIT 1;
    WHILE rest <> '' DO
      SET path = SUBSTRING_INDEX(rest, ',', 1);
      SET rest = IF(LOCATE(',', rest) > 0, SUBSTRING(rest, LOCATE(',', rest) + 1), '');
      IF path <> '' AND LOCATE(CONCAT('`', path, '`'), selects) = 0 THEN
        IF path LIKE '%.%.%' THEN
          SET detail = SUBSTRING_INDEX(SUBSTRING_INDEX(path, '.', 2), '.', -1);
          IF LOCATE(CONCAT(' d', detail, ' '), joins) = 0 THEN
            SET joins = CONCAT(joins, ' JOIN `', (SELECT m.Class_Name FROM Spartan_Metadata m WHERE m.Attribute_Id = detail),
              '` d', detail, ' ON d', detail, '.`', (SELECT m.Physical_Name FROM Spartan_Metadata m WHERE m.Attribute_Id = detail),
              '` = m.`', keyColumn, '`');
          END IF;
        ELSE
          SET detail = '';
        END IF;
        SET selects = CONCAT(selects, ', ', IF(detail = '', 'm', CONCAT('d', detail)), '.`',
          (SELECT m.Physical_Name FROM Spartan_Metadata m WHERE m.Attribute_Id = SUBSTRING_INDEX(path, '.', -1)), '` AS `', path, '`');
      END IF;
    END WHILE;
    SET @values_sql = CONCAT('SELECT ', SUBSTRING(selects, 3), ' FROM `', keyTable, '` m', joins, ' WHERE m.`', keyColumn, '` = ?');
    SET @values_key = Clave;
    PREPARE values_statement FROM @values_sql;
    EXECUTE values_statement USING @values_key;
    DEALLOCATE PREPARE values_statement;
  END IF;
END//

CREATE PROCEDURE sp_GetSpartan_Metadata(IN AttributeId INT)
BEGIN
  SELECT m.* FROM Spartan_Metadata m WHERE m.Attribute_Id = AttributeId;
END//

CREATE PROCEDURE sp_GetSpartan_File(IN File_Id INT)
BEGIN
  SELECT f.* FROM Spartan_File f WHERE f.File_Id = File_Id;
END//

CREATE PROCEDURE sp_ExecuteQuery(IN query LONGTEXT)
BEGIN
  SET @query_sql = query;
  PREPARE query_statement FROM @query_sql;
  EXECUTE query_statement;
  DEALLOCATE PREPARE query_statement;
END//

-- A dd/MM/yyyy date written out in Spanish, e.g. 14 de diciembre de 2026.
CREATE PROCEDURE spGeneraFechaFormatoLargo(IN fecha VARCHAR(10))
BEGIN
  SELECT DATE_FORMAT(STR_TO_DATE(fecha, '%d/%m/%Y'), '%e de %M de %Y', 'es_ES') AS Fecha;
END//

-- An HH:mm time in long form, hh:mm:ss AM/PM.
CREATE PROCEDURE spGeneraHoraFormatoLargo(IN hora VARCHAR(8))
BEGIN
  SELECT TIME_FORMAT(CAST(hora AS TIME), '%r') AS Hora;
END//

-- The amount in Spanish words, the whole part in words and the cents as NN/100.
CREATE FUNCTION FncCantidadConLetra(amount DECIMAL(18,2)) RETURNS VARCHAR(500)
DETERMINISTIC
BEGIN
  DECLARE whole BIGINT DEFAULT FLOOR(amount);
  DECLARE result, words VARCHAR(500) DEFAULT '';
  DECLARE grp, tens, scale INT DEFAULT 0;
  IF whole = 0 THEN SET result = 'CERO'; END IF;
  WHILE whole > 0 DO
    SET grp = whole MOD 1000, whole = whole DIV 1000, tens = grp MOD 100;
    IF grp > 0 THEN
      SET words = TRIM(CONCAT(
        IF(grp = 100, 'CIEN', ELT(grp DIV 100 + 1, '', 'CIENTO', 'DOSCIENTOS', 'TRESCIENTOS', 'CUATROCIENTOS', 'QUINIENTOS',
          'SEISCIENTOS', 'SETECIENTOS', 'OCHOCIENTOS', 'NOVECIENTOS')), ' ',
        IF(tens < 30, ELT(tens + 1, '', 'UNO', 'DOS', 'TRES', 'CUATRO', 'CINCO', 'SEIS', 'SIETE', 'OCHO', 'NUEVE', 'DIEZ',
            'ONCE', 'DOCE', 'TRECE', 'CATORCE', 'QUINCE', 'DIECISÉIS', 'DIECISIETE', 'DIECIOCHO', 'DIECINUEVE', 'VEINTE',
            'VEINTIUNO', 'VEINTIDÓS', 'VEINTITRÉS', 'VEINTICUATRO', 'VEINTICINCO', 'VEINTISÉIS', 'VEINTISIETE', 'VEINTIOCHO', 'VEINTINUEVE'),
          CONCAT(ELT(tens DIV 10 - 2, 'TREINTA', 'CUARENTA', 'CINCUENTA', 'SESENTA', 'SETENTA', 'OCHENTA', 'NOVENTA'),
            IF(tens MOD 10 > 0, CONCAT(' Y ', ELT(tens MOD 10, 'UNO', 'DOS', 'TRES', 'CUATRO', 'CINCO', 'SEIS', 'SIETE', 'OCHO', 'NUEVE')), '')))));
      IF scale > 0 AND words LIKE '%UNO' THEN
        SET words = CONCAT(LEFT(words, CHAR_LENGTH(words) - 3), IF(words LIKE '%VEINTIUNO', 'ÚN', 'UN'));
      END IF;
      SET words = CASE
        WHEN scale = 0 THEN words
        WHEN scale = 1 THEN IF(grp = 1, 'MIL', CONCAT(words, ' MIL'))
        WHEN scale = 2 THEN IF(grp = 1, 'UN MILLÓN', CONCAT(words, ' MILLONES'))
        ELSE CONCAT(words, ' MIL MILLONES') END;
      SET result = TRIM(CONCAT(words, ' ', result));
    END IF;
    SET scale = scale + 1;
  END WHILE;
  RETURN CONCAT(result, ' ', LPAD(ROUND((amount - FLOOR(amount)) * 100), 2, '0'), '/100');
END//

DELIMITER ;
