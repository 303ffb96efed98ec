-- The two databases of the service, its user and every table and column that its methods read.
-- Loaded by run.sh with "mysql -u root < schema.sql"; it can be loaded again without error.

CREATE DATABASE IF NOT EXISTS usewebaynet;
CREATE DATABASE IF NOT EXISTS tib;

CREATE USER IF NOT EXISTS 'ccservice'@'localhost' IDENTIFIED BY 'CcService.2026';
GRANT ALL PRIVILEGES ON usewebaynet.* TO 'ccservice'@'localhost';
GRANT ALL PRIVILEGES ON tib.* TO 'ccservice'@'localhost';

USE usewebaynet;

CREATE TABLE IF NOT EXISTS wversions (
    udVirtualName VARCHAR(255),
    udFileName VARCHAR(255),
    udFileVersion VARCHAR(50),
    udFilePath VARCHAR(255),
    udFileSize INT,
    udRelease TINYINT UNSIGNED,
    udFileType TINYINT UNSIGNED,
    udTestFileName VARCHAR(255),
    udTestFileVersion VARCHAR(50),
    udTestFileSize INT
);

CREATE TABLE IF NOT EXISTS wstoppage (
    pagePgm VARCHAR(255),
    pagedatetime DATETIME,
    pagehttpcode TEXT
);

CREATE TABLE IF NOT EXISTS wmainurl (
    uSurum INT,
    uwebAdres VARCHAR(255),
    uCategory SMALLINT,
    utur CHAR(1)
);

CREATE TABLE IF NOT EXISTS ClientRegUsers (
    dbGuid VARCHAR(64),
    dbServerGuid VARCHAR(64),
    dbMacId VARCHAR(64),
    dbLocalIp VARCHAR(64),
    dbInstallType TINYINT UNSIGNED,
    dbDiskSerial2 VARCHAR(64)
);
CREATE TABLE IF NOT EXISTS ccclientusers LIKE ClientRegUsers;

CREATE TABLE IF NOT EXISTS DadiRegUsers (
    dbGuid VARCHAR(64),
    dbUserName VARCHAR(255),
    dbUserPass VARCHAR(255),
    dbBirthDate DATETIME,
    dbemail VARCHAR(255),
    dbPhone VARCHAR(50),
    dbCity VARCHAR(100),
    dbCounrty VARCHAR(100),
    dbAddress VARCHAR(255),
    dbZipCode VARCHAR(20),
    dbDateTimeStamp DATETIME,
    dbUpdateDateTime DATETIME,
    dbMacId VARCHAR(64),
    dbLocalIp VARCHAR(64),
    dbInstallType TINYINT UNSIGNED,
    dbLicenceCount INT,
    dbDiskSerial2 VARCHAR(64),
    dbKKStatus TINYINT UNSIGNED,
    dbinstallDate DATETIME,
    dbRemoteIp VARCHAR(64),
    dbUserId4Tib INT,
    dbLicenceDays INT
);
CREATE TABLE IF NOT EXISTS ServerRegUsers LIKE DadiRegUsers;
CREATE TABLE IF NOT EXISTS DadiFreeUsers LIKE DadiRegUsers;
CREATE TABLE IF NOT EXISTS ccserverusers LIKE DadiRegUsers;

USE tib;

CREATE TABLE IF NOT EXISTS uyarisayfasi (
    zaman DATETIME,
    sayfa TEXT
);

CREATE TABLE IF NOT EXISTS guncellemeler (
    guncellemeSurumNo INT,
    webAdres VARCHAR(255),
    tur CHAR(1)
);
