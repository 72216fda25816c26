-- Schema of the BancaDati database: the tables the update client reads and writes.
CREATE TABLE aggiornamenti (
    agg_cod INT NOT NULL PRIMARY KEY,
    agg_nome NVARCHAR(100) NULL,
    agg_descr NVARCHAR(255) NULL,
    agg_size INT NULL,
    agg_data DATETIME NULL,
    agg_tipo TINYINT NULL,
    agg_size_full INT NULL
);
CREATE TABLE parti (
    par_cod INT NOT NULL PRIMARY KEY,
    par_cod_costr NVARCHAR(50) NULL,
    par_prezzo DECIMAL(18, 2) NULL,
    par_descr NVARCHAR(255) NULL
);
CREATE TABLE [version] (
    [version] INT NOT NULL
);
