-- The tables that the DMS logic and the stand-ins of the maker's assemblies read and write (MariaDB),
-- and the plainest settings for profile 1.

CREATE TABLE IF NOT EXISTS dmskonfiguration (
  ProfilID INT NOT NULL PRIMARY KEY,
  eDmsSystem INT NOT NULL DEFAULT 0,
  bAktiviert TINYINT(1) NOT NULL DEFAULT 0,
  aServer VARCHAR(255) NULL,
  nPort INT NULL,
  aUsername VARCHAR(255) NULL,
  aPasswort VARCHAR(255) NULL,
  aProfilUsername VARCHAR(255) NULL,
  aProfilPasswort VARCHAR(255) NULL
);

CREATE TABLE IF NOT EXISTS dokumentenpfade (
  ProfilID INT NOT NULL,
  DokPfadID INT NOT NULL,
  aPfad VARCHAR(1024) NOT NULL,
  PRIMARY KEY (ProfilID, DokPfadID)
);

CREATE TABLE IF NOT EXISTS ecodmsordner (
  EcoDmsOrdnerID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  eTabellenname INT NOT NULL,
  DatensatzID INT NOT NULL DEFAULT 0,
  ParentID INT NOT NULL DEFAULT 0,
  aName VARCHAR(255) NOT NULL,
  aEcoOrdnerID VARCHAR(64) NOT NULL DEFAULT '',
  aPfad VARCHAR(1024) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS ecodmsdokumente (
  DmsID INT NOT NULL,
  clDocID INT NOT NULL,
  eTabellenname INT NOT NULL,
  DatensatzID INT NOT NULL,
  aDateiname VARCHAR(255) NOT NULL,
  nDateigroesse BIGINT NOT NULL,
  aDateiendung VARCHAR(32) NULL,
  dCTimestamp DATETIME NULL,
  dCDate DATETIME NULL,
  aComputer VARCHAR(255) NULL,
  dGueltigAb DATETIME NULL,
  dGueltigBis DATETIME NULL,
  aHauptbelegNr VARCHAR(255) NULL,
  aBemerkung TEXT NULL,
  nDokArt INT NOT NULL DEFAULT 0,
  dBelegdatum DATETIME NULL,
  bAktiv TINYINT(1) NOT NULL DEFAULT 1,
  nStatusID INT NOT NULL DEFAULT 0,
  aBelegnummer VARCHAR(255) NULL,
  aFirma VARCHAR(255) NULL,
  aKundennummer VARCHAR(255) NULL,
  aAnsprechpartner VARCHAR(255) NULL,
  aRechnungsnummer VARCHAR(255) NULL,
  aRevision VARCHAR(32) NULL,
  aToolsName VARCHAR(255) NULL,
  aDokArtName VARCHAR(255) NULL,
  aStatusName VARCHAR(255) NULL,
  UnterordnerID INT NOT NULL DEFAULT 0,
  aDatensatzNummer VARCHAR(255) NULL,
  nFolgeDmsID INT NOT NULL DEFAULT 0,
  bERechnung TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (DmsID, clDocID)
);

CREATE TABLE IF NOT EXISTS kunden (
  kundenID INT NOT NULL PRIMARY KEY,
  eTyp INT NOT NULL
);

CREATE TABLE IF NOT EXISTS ressourcenheader (
  RessourcenHeaderID INT NOT NULL PRIMARY KEY,
  TypID INT NOT NULL
);

CREATE TABLE IF NOT EXISTS kundendokumente (
  DokumentenID INT NOT NULL,
  aDateiname VARCHAR(255) NOT NULL,
  aZielVerzeichnis VARCHAR(1024) NULL,
  aBeschreibung TEXT NULL,
  DATERUNAT DATE NULL,
  DATERUNTO DATE NULL
);
CREATE TABLE IF NOT EXISTS lieferantendokumente LIKE kundendokumente;
CREATE TABLE IF NOT EXISTS vertragdokumente LIKE kundendokumente;
CREATE TABLE IF NOT EXISTS vertragverkaufdokumente LIKE kundendokumente;
CREATE TABLE IF NOT EXISTS ppsressourcendokumente LIKE kundendokumente;

-- Profile 1: ecoDMS on the stand-in (stubs/EcoDmsServer) and its document folders.
INSERT IGNORE INTO dmskonfiguration (ProfilID, eDmsSystem, bAktiviert, aServer, nPort, aUsername, aPasswort)
  VALUES (1, 1, 1, '127.0.0.1', 8180, 'ecodms', 'ecodms');
INSERT IGNORE INTO dokumentenpfade (ProfilID, DokPfadID, aPfad) VALUES
  (1, 0, '/tmp/dms/allgemein'),
  (1, 1, '/tmp/dms/kunden'),
  (1, 2, '/tmp/dms/lieferanten'),
  (1, 3, '/tmp/dms/vertraege'),
  (1, 4, '/tmp/dms/pps_ressourcen');
