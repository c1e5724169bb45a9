-- Staging table of the batch job: Main truncates it, fills it from the ERP and reads it back.
DROP TABLE IF EXISTS actualiza_datos;
CREATE TABLE actualiza_datos (
  sku varchar(100) NOT NULL,
  autor varchar(255) NOT NULL,
  formato varchar(100) NOT NULL,
  altaf datetime NULL,
  ultimocambiof datetime NULL,
  editorial varchar(255) NOT NULL,
  licencias varchar(100) NOT NULL,
  paginas varchar(100) NOT NULL,
  largo decimal(12,4) NOT NULL,
  alto decimal(12,4) NOT NULL,
  ancho decimal(12,4) NOT NULL,
  peso decimal(12,4) NOT NULL,
  preciolista decimal(19,4) NOT NULL,
  descripcion varchar(500) NOT NULL
);
