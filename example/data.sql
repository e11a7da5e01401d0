-- Example data: a customer object (1) with a detail object of phones (2), one format that prints
-- it, and one customer with two phones.
CREATE TABLE Cliente (Folio INT PRIMARY KEY, Nombre VARCHAR(100), FechaAlta DATE, Saldo DECIMAL(18,2), Activo BOOLEAN);
CREATE TABLE Cliente_Telefono (Id INT PRIMARY KEY, Cliente INT NOT NULL, Numero VARCHAR(20), Tipo VARCHAR(20));

INSERT INTO Spartan_Metadata (Attribute_Id, Object_Id, Class_Name, Physical_Name, Identifier_Type, Attribute_Type) VALUES
  (1, 1, 'Cliente', 'Folio', 1, 0), (2, 1, 'Cliente', 'Nombre', 0, 0), (3, 1, 'Cliente', 'FechaAlta', 0, 0),
  (4, 1, 'Cliente', 'Saldo', 0, 0), (5, 1, 'Cliente', 'Activo', 0, 0),
  (10, 2, 'Cliente_Telefono', 'Id', 1, 0), (11, 2, 'Cliente_Telefono', 'Cliente', 0, 0),
  (12, 2, 'Cliente_Telefono', 'Numero', 0, 0), (13, 2, 'Cliente_Telefono', 'Tipo', 0, 0);

INSERT INTO Spartan_Format (Format_Id, Header, Body, Footer, Object) VALUES (1,
  '<p>Ficha del cliente <span class="h-card" data-fieldpath="1.1">Folio</span> - Página @@@@Numero_Pagina@@@@</p>',
  '<p>Nombre: <span class="h-card" data-fieldpath="1.2">Nombre</span></p>
<p>Alta: [INI-FORMATOFECHALARGA]<span class="h-card" data-fieldpath="1.3">Fecha</span>[FIN-FORMATOFECHALARGA]</p>
<p>Saldo: [INI-NUMEROLETRA]<span class="h-card" data-fieldpath="1.4">Saldo</span>[FIN-NUMEROLETRA]</p>
<p>Activo: <span class="h-card" data-fieldpath="1.5">Activo</span></p>
<p>Teléfonos:</p>
<p>[I-BLOQUEMR]</p><p>- <span class="h-card" data-fieldpath="1.11.12">Número</span> (<span class="h-card" data-fieldpath="1.11.13">Tipo</span>)</p><p>[F-BLOQUEMR]</p>',
  '<p>Saldo: [INI-FORMATOCURRENCY-ES-ES]<span class="h-card" data-fieldpath="1.4">Saldo</span>[FIN-FORMATOCURRENCY-ES-ES]</p>',
  1);

INSERT INTO Cliente VALUES (1, 'María López', '2026-12-14', 1234.50, 1);
INSERT INTO Cliente_Telefono VALUES (1, 1, '55 1234 5678', 'Casa'), (2, 1, '55 8765 4321', 'Oficina');
