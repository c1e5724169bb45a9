-- Stand-in for the pubs test database on SQL Server (Ambiente 0), served by stubs/SqlServer.
DROP TABLE IF EXISTS titles, titleauthor, authors, publishers;
CREATE TABLE titles (
  title_id varchar(6) NOT NULL PRIMARY KEY,
  title varchar(80) NOT NULL,
  type varchar(12) NOT NULL,
  pub_id varchar(4) NULL,
  price decimal(19,4) NULL,
  advance decimal(19,4) NULL,
  pubdate datetime NOT NULL
);
CREATE TABLE titleauthor (au_id varchar(11) NOT NULL, title_id varchar(6) NOT NULL, au_ord int NULL);
CREATE TABLE authors (au_id varchar(11) NOT NULL PRIMARY KEY, au_fname varchar(20) NOT NULL);
CREATE TABLE publishers (pub_id varchar(4) NOT NULL PRIMARY KEY, pub_name varchar(40) NULL);
INSERT INTO titles VALUES
  ('TT1001', 'Cooking with Numbers', 'cooking', '0001', 21.5, 4000, '2021-05-01'),
  ('TT1002', 'The River''s Song', 'poetry', '0002', NULL, NULL, '2022-08-15');
INSERT INTO titleauthor VALUES ('A-01', 'TT1001', 1), ('A-02', 'TT1002', 1), ('A-01', 'TT1002', 2);
INSERT INTO authors VALUES ('A-01', 'Marta'), ('A-02', 'Pablo');
INSERT INTO publishers VALUES ('0001', 'Casa Uno'), ('0002', 'Casa Dos');
