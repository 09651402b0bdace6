-- Schema of the driver's SQLite database: <CaminhoInstalacao>/DB/DriverFaceBrimeno.db.
-- Booleans are kept as their text ('True'/'False'), as the driver writes them.
-- WAL is kept in the file: the driver writes while a reader of the same table is still open.
PRAGMA journal_mode = WAL;

CREATE TABLE IF NOT EXISTS LeitorFacial (
    IdLeitorFacial INTEGER PRIMARY KEY,
    NumeroSerial   TEXT NOT NULL DEFAULT '',
    Descricao      TEXT NOT NULL DEFAULT '',
    Ip             TEXT NOT NULL DEFAULT '',
    Status         BOOLEAN NOT NULL DEFAULT 'False',
    Sincronizado   BOOLEAN NOT NULL DEFAULT 'False',
    Gmt            INTEGER NOT NULL DEFAULT 0,
    UsuarioAdmin   TEXT NOT NULL DEFAULT '',
    SenhaAdmin     TEXT NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS PessoaLeitorFacial (
    IdLeitorFacial  INTEGER NOT NULL,
    IdUsuario       INTEGER NOT NULL,
    Cartao          INTEGER,
    Nome            TEXT,
    BiometriaFacial TEXT,
    PRIMARY KEY (IdLeitorFacial, IdUsuario)
);

CREATE TABLE IF NOT EXISTS Comandos (
    Id             INTEGER PRIMARY KEY AUTOINCREMENT,
    IdLeitorFacial INTEGER NOT NULL,
    IdTipoFacial   INTEGER NOT NULL,
    IdUsuario      INTEGER,
    Cartao         TEXT,
    Nome           TEXT,
    Admin          BOOLEAN,
    UrlPhoto       BLOB
);

CREATE TABLE IF NOT EXISTS CartaoLeitorFacial (
    IdLeitorFacial INTEGER NOT NULL,
    PersonId       INTEGER NOT NULL,
    Cartao         TEXT NOT NULL,
    Nome           TEXT
);

CREATE TABLE IF NOT EXISTS FacesEquipamento (
    IdLeitorFacial INTEGER NOT NULL,
    Selecionado    TEXT
);

CREATE TABLE IF NOT EXISTS FacesBase (
    IdLeitorFacial INTEGER NOT NULL,
    Selecionado    BOOLEAN
);
