-- Esquema de calnenor_helpdesk: las tablas y columnas que usan las páginas.
CREATE TABLE tb_usuarios (
  dni VARCHAR(8) NOT NULL PRIMARY KEY,
  nombre VARCHAR(150) NOT NULL,
  celular VARCHAR(20),
  ipress VARCHAR(200),
  condicion VARCHAR(100),
  nivel VARCHAR(100),
  password VARCHAR(50) NOT NULL,
  correo VARCHAR(150),
  dite INT NOT NULL DEFAULT 0
);

CREATE TABLE tb_registros (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  fecha DATE,
  hora TIME,
  tipopregunta VARCHAR(200),
  observacion TEXT,
  archivo VARCHAR(255),
  dni VARCHAR(8),
  estado INT NOT NULL DEFAULT 0
);

CREATE TABLE tb_respuestas (
  id INT NOT NULL,
  dni VARCHAR(8),
  fecha DATE,
  hora TIME,
  respuestas TEXT,
  archivo VARCHAR(255)
);

CREATE TABLE tb_tipopregunta (pregunta VARCHAR(200) NOT NULL);
CREATE TABLE tb_condicion (condicion VARCHAR(100) NOT NULL);
CREATE TABLE tb_nivel (nivel VARCHAR(100) NOT NULL);

CREATE TABLE maestro_his_establecimiento (
  Nombre_Establecimiento VARCHAR(200) NOT NULL,
  codigo_disa VARCHAR(4),
  codigo_red VARCHAR(4),
  codigo_sector VARCHAR(4)
);

INSERT INTO tb_tipopregunta (pregunta) VALUES ('Acceso al sistema'), ('Registro HIS'), ('Reportes'), ('Otros');
INSERT INTO tb_condicion (condicion) VALUES ('Nombrado'), ('Contratado CAS'), ('Tercero');
INSERT INTO tb_nivel (nivel) VALUES ('I-1'), ('I-2'), ('I-3'), ('I-4');
INSERT INTO maestro_his_establecimiento (Nombre_Establecimiento, codigo_disa, codigo_red, codigo_sector) VALUES
  ('CENTRO DE SALUD SAN JOSE', '24', '01', '7'),
  ('PUESTO DE SALUD LAS PALMERAS', '24', '02', '7'),
  ('HOSPITAL REGIONAL', '24', '01', '7');
