-- Business and log databases of the CNC shop-floor service, the service's user and the seed rows
-- the code reads. Run as the MariaDB root user; every statement can run again.
CREATE DATABASE IF NOT EXISTS cnc_business DEFAULT CHARACTER SET utf8mb4;
CREATE DATABASE IF NOT EXISTS cnc_log DEFAULT CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'cnc'@'localhost' IDENTIFIED BY 'cnc_pass';
CREATE USER IF NOT EXISTS 'cnc'@'127.0.0.1' IDENTIFIED BY 'cnc_pass';
GRANT ALL PRIVILEGES ON cnc_business.* TO 'cnc'@'localhost', 'cnc'@'127.0.0.1';
GRANT ALL PRIVILEGES ON cnc_log.* TO 'cnc'@'localhost', 'cnc'@'127.0.0.1';

USE cnc_business;
CREATE TABLE IF NOT EXISTS SysConfig (
  Id INT AUTO_INCREMENT PRIMARY KEY, ConfigKey VARCHAR(100) NOT NULL UNIQUE, ConfigValue VARCHAR(500),
  ValueType VARCHAR(20) NOT NULL DEFAULT 'string', Description VARCHAR(200), UpdatedAt DATETIME);
CREATE TABLE IF NOT EXISTS Workshop (
  Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(100) NOT NULL, Description VARCHAR(200),
  IsEnabled TINYINT NOT NULL DEFAULT 1, CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE IF NOT EXISTS Brand (
  Id INT AUTO_INCREMENT PRIMARY KEY, BrandName VARCHAR(100) NOT NULL, Protocol VARCHAR(50), Description VARCHAR(200),
  IsEnabled TINYINT NOT NULL DEFAULT 1, CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE IF NOT EXISTS BrandFieldMapping (
  Id INT AUTO_INCREMENT PRIMARY KEY, BrandId INT NOT NULL, StandardField VARCHAR(50) NOT NULL,
  SourceField VARCHAR(100) NOT NULL, INDEX (BrandId));
CREATE TABLE IF NOT EXISTS CollectAddress (
  Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(100) NOT NULL, Url VARCHAR(200) NOT NULL, BrandId INT, WorkshopId INT,
  CollectInterval INT NOT NULL DEFAULT 5, IsEnabled TINYINT NOT NULL DEFAULT 1, Description VARCHAR(200),
  CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE IF NOT EXISTS Machine (
  Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(100), DeviceCode VARCHAR(50) NOT NULL UNIQUE, Model VARCHAR(100),
  CollectAddressId INT, BrandId INT, WorkshopId INT, IsEnabled TINYINT NOT NULL DEFAULT 1,
  CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE IF NOT EXISTS Worker (
  Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(50) NOT NULL, Code VARCHAR(50) NOT NULL UNIQUE, Phone VARCHAR(30),
  WorkshopId INT, IsEnabled TINYINT NOT NULL DEFAULT 1, CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE IF NOT EXISTS WorkerMachine (
  Id INT AUTO_INCREMENT PRIMARY KEY, WorkerId INT NOT NULL, MachineId INT NOT NULL UNIQUE,
  CreatedAt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP);
-- Written by the collector: the current state of each machine.
CREATE TABLE IF NOT EXISTS MachineStatus (
  MachineId INT PRIMARY KEY, Status VARCHAR(20) NOT NULL, ProgramName VARCHAR(100), UpdatedAt DATETIME NOT NULL);
-- Written by the collector; resolved through the API.
CREATE TABLE IF NOT EXISTS Alert (
  Id BIGINT AUTO_INCREMENT PRIMARY KEY, MachineId INT NOT NULL, AlarmCode VARCHAR(50), Message VARCHAR(500),
  Level VARCHAR(20) NOT NULL DEFAULT 'warning', IsResolved TINYINT NOT NULL DEFAULT 0, AlertTime DATETIME NOT NULL,
  ResolvedTime DATETIME, INDEX (AlertTime));
-- Rebuilt by the replay, one row per machine and day.
CREATE TABLE IF NOT EXISTS DailyProduction (
  Id INT AUTO_INCREMENT PRIMARY KEY, ProductionDate DATE NOT NULL, MachineId INT NOT NULL, WorkshopId INT, WorkerId INT,
  Quantity INT NOT NULL DEFAULT 0, UpdatedAt DATETIME, UNIQUE (ProductionDate, MachineId));
CREATE TABLE IF NOT EXISTS ProductionSegment (
  Id INT AUTO_INCREMENT PRIMARY KEY, ProductionDate DATE NOT NULL, MachineId INT NOT NULL, WorkshopId INT, WorkerId INT,
  ProgramName VARCHAR(100) NOT NULL, StartTime DATETIME NOT NULL, EndTime DATETIME NOT NULL,
  Quantity INT NOT NULL DEFAULT 0, INDEX (ProductionDate));
CREATE TABLE IF NOT EXISTS ProductionAdjustment (
  Id INT AUTO_INCREMENT PRIMARY KEY, TargetTable VARCHAR(50) NOT NULL, TargetId INT NOT NULL, OldValue INT NOT NULL,
  NewValue INT NOT NULL, Reason VARCHAR(500), CreatedAt DATETIME NOT NULL, INDEX (TargetTable, TargetId));
CREATE TABLE IF NOT EXISTS ScreenConfig (
  Id INT AUTO_INCREMENT PRIMARY KEY, ScreenKey VARCHAR(50) NOT NULL UNIQUE, ScreenName VARCHAR(100) NOT NULL,
  ConfigJson TEXT, IsEnabled TINYINT NOT NULL DEFAULT 1, UpdatedAt DATETIME);
CREATE TABLE IF NOT EXISTS ScreenFilter (
  Id INT AUTO_INCREMENT PRIMARY KEY, ScreenKey VARCHAR(50) NOT NULL, FilterType VARCHAR(50) NOT NULL,
  FilterValue VARCHAR(100) NOT NULL, SortOrder INT NOT NULL DEFAULT 0);

-- The first password is admin123 (BCrypt); change it after the first login.
INSERT IGNORE INTO SysConfig (ConfigKey, ConfigValue, ValueType, Description) VALUES
  ('admin_username', 'admin', 'string', '管理员用户名'),
  ('admin_password_hash', '$2a$11$Vf3wSm59jVOlH22LaW/T4e1y70Q5hnjAzA6iuQue73Gc9alN/THcy', 'string', '管理员密码哈希'),
  ('collector_api_key', 'cnc-collector-local-key', 'string', '采集服务API密钥'),
  ('screen_refresh_interval', '30', 'int', '大屏刷新间隔(秒)');
INSERT IGNORE INTO ScreenConfig (ScreenKey, ScreenName, IsEnabled) VALUES ('main_screen', '生产监控大屏', 1);

USE cnc_log;
-- Everything in this database is written by the collector, but SystemLog, which log4net fills.
CREATE TABLE IF NOT EXISTS CollectRaw (
  Id BIGINT AUTO_INCREMENT PRIMARY KEY, CollectAddressId INT NOT NULL, CollectTime DATETIME NOT NULL, RawJson MEDIUMTEXT,
  IsSuccess TINYINT NOT NULL DEFAULT 1, ErrorMessage VARCHAR(500), INDEX (CollectAddressId, CollectTime));
CREATE TABLE IF NOT EXISTS CollectAnalysis (
  Id BIGINT AUTO_INCREMENT PRIMARY KEY, RawLogId BIGINT NOT NULL, CollectAddressId INT, MachineId INT,
  DeviceCode VARCHAR(50) NOT NULL, CollectTime DATETIME NOT NULL, Status VARCHAR(20), ProgramName VARCHAR(100),
  PartCount INT, AlarmCode VARCHAR(50), AlarmMessage VARCHAR(500), INDEX (CollectTime), INDEX (RawLogId));
CREATE TABLE IF NOT EXISTS CollectCycle (
  Id BIGINT AUTO_INCREMENT PRIMARY KEY, StartTime DATETIME NOT NULL, EndTime DATETIME, AddressCount INT NOT NULL DEFAULT 0,
  SuccessCount INT NOT NULL DEFAULT 0, FailCount INT NOT NULL DEFAULT 0, Message VARCHAR(500));
CREATE TABLE IF NOT EXISTS CollectorHeartbeat (
  Id BIGINT AUTO_INCREMENT PRIMARY KEY, HeartbeatTime DATETIME NOT NULL, Status VARCHAR(20) NOT NULL,
  HostName VARCHAR(100), Message VARCHAR(500));
CREATE TABLE IF NOT EXISTS MachineLatestTag (
  Id BIGINT AUTO_INCREMENT PRIMARY KEY, DeviceCode VARCHAR(50) NOT NULL, TagName VARCHAR(100) NOT NULL,
  TagValue VARCHAR(500), UpdatedAt DATETIME NOT NULL, UNIQUE (DeviceCode, TagName));
CREATE TABLE IF NOT EXISTS SystemLog (
  Id BIGINT AUTO_INCREMENT PRIMARY KEY, LogTime DATETIME NOT NULL, Level VARCHAR(20) NOT NULL, Logger VARCHAR(255),
  Message TEXT, Exception TEXT, INDEX (LogTime));
