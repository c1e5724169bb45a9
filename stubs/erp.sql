-- Stand-in for the ERP's tables on SQL Server (database CatalogoS, Ambiente 1), served by stubs/SqlServer.
DROP TABLE IF EXISTS Art, artinfoadicional;
CREATE TABLE Art (
  Articulo varchar(20) NOT NULL PRIMARY KEY,
  Descripcion1 varchar(100) NOT NULL,
  Descripcion2 varchar(100) NULL,
  Presentacion varchar(50) NOT NULL,
  Alta datetime NOT NULL,
  UltimoCambio datetime NOT NULL,
  Fabricante varchar(100) NOT NULL,
  Linea varchar(50) NULL,
  ClaveFabricante varchar(50) NOT NULL,
  Peso decimal(10,3) NOT NULL,
  PrecioLista decimal(19,4) NULL,
  wMostrar int NOT NULL
);
CREATE TABLE artinfoadicional (
  articulo varchar(20) NOT NULL PRIMARY KEY,
  datos varchar(100) NOT NULL
);
INSERT INTO Art VALUES
  ('LIB001', 'Cien poemas', 'Ana Ruiz', 'Rustica', '2023-01-10', '2024-09-15 12:30:00', 'Editorial Sur', 'L1', '21x14x2.5', 0.350, 249.5, 1),
  ('LIB002', 'Mapas antiguos', NULL, 'Pasta dura', '2023-02-10', '2024-03-01 09:00:00', 'Editorial Norte', NULL, '30x22x3', 1.200, 899, 1),
  ('LIB003', 'Libro oculto', 'Luis Gil', 'Rustica', '2023-03-10', '2024-10-01 09:00:00', 'Editorial Sur', 'L2', '20x13x1', 0.200, 120, 0);
INSERT INTO artinfoadicional VALUES ('LIB001', '184'), ('LIB003', '96');
