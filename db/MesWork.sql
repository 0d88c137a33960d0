-- MesWork 数据库（MariaDB）：文件存储与 OP431 工位所用的表和存储过程。加载：mysql -uroot < db/MesWork.sql
CREATE DATABASE IF NOT EXISTS MesWork CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS 'meswork'@'localhost' IDENTIFIED BY 'meswork';
CREATE USER IF NOT EXISTS 'meswork'@'127.0.0.1' IDENTIFIED BY 'meswork';
GRANT ALL PRIVILEGES ON MesWork.* TO 'meswork'@'localhost';
GRANT ALL PRIVILEGES ON MesWork.* TO 'meswork'@'127.0.0.1';
USE MesWork;

-- 文件存储
CREATE TABLE IF NOT EXISTS 文件存储 (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  文件代码 VARCHAR(100) NOT NULL,
  文件名称 VARCHAR(255),
  文件后缀 VARCHAR(20),
  下载名称 VARCHAR(255),
  文件内容 LONGBLOB
);

DELIMITER //
CREATE OR REPLACE PROCEDURE _文件存储_查询_根据文件代码(IN 文件代码 VARCHAR(100))
BEGIN
  SELECT * FROM 文件存储 WHERE 文件存储.文件代码 = 文件代码 ORDER BY 文件存储.ID;
END //
CREATE OR REPLACE PROCEDURE _文件存储_增加(IN 文件代码 VARCHAR(100), IN 文件名称 VARCHAR(255), IN 文件后缀 VARCHAR(20), IN 下载名称 VARCHAR(255), IN 文件内容 LONGBLOB)
BEGIN
  INSERT INTO 文件存储 (文件代码, 文件名称, 文件后缀, 下载名称, 文件内容) VALUES (文件代码, 文件名称, 文件后缀, 下载名称, 文件内容);
END //
CREATE OR REPLACE PROCEDURE _文件存储_查询(IN ID INT)
BEGIN
  SELECT * FROM 文件存储 WHERE ID IS NULL OR 文件存储.ID = ID ORDER BY 文件存储.ID;
END //
CREATE OR REPLACE PROCEDURE _文件存储_删除(IN ID INT)
BEGIN
  DELETE FROM 文件存储 WHERE 文件存储.ID = ID;
END //
CREATE OR REPLACE PROCEDURE _文件存储_修改(IN ID INT, IN 文件代码 VARCHAR(100), IN 下载名称 VARCHAR(255))
BEGIN
  UPDATE 文件存储 SET 文件存储.文件代码 = 文件代码, 文件存储.下载名称 = 下载名称 WHERE 文件存储.ID = ID;
END //
DELIMITER ;

-- 产品执行计划：产品码对应的订单、机型
CREATE TABLE IF NOT EXISTS 产品执行计划 (
  EngineID VARCHAR(50) PRIMARY KEY,
  OrderForm VARCHAR(50),
  EngineType VARCHAR(50),
  EngineTypeID INT
);

-- 工位当前产品
CREATE TABLE IF NOT EXISTS MIS_MOBY (
  OpName VARCHAR(20) PRIMARY KEY,
  EngineTypeID INT,
  EngineType VARCHAR(50),
  EngineID VARCHAR(50),
  OrderFlag INT,
  OrderForm VARCHAR(50),
  QualityMask INT,
  RepairFlag INT,
  Remark VARCHAR(255),
  托盘到位时间 DATETIME NULL,
  更新时间 DATETIME
);

-- 工位过站记录（OP400/OP410/OP420 的离开时间即 OP431 的开始静置时间）
CREATE TABLE IF NOT EXISTS 工位过站记录 (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  EngineID VARCHAR(50),
  工位号 VARCHAR(20),
  合格标志 INT,
  离开时间 DATETIME
);

-- 工位日志
CREATE TABLE IF NOT EXISTS 工位日志 (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  工位号 VARCHAR(20),
  级别 VARCHAR(20),
  来源 VARCHAR(50),
  内容 VARCHAR(1000),
  记录时间 DATETIME
);

CREATE TABLE IF NOT EXISTS 测量数据合格索引 (
  Id_tagCF INT AUTO_INCREMENT PRIMARY KEY,
  EngineID VARCHAR(50),
  工位号 VARCHAR(20),
  操作者工号 VARCHAR(50),
  扫码时间 DATETIME,
  合格标志 INT
);

CREATE TABLE IF NOT EXISTS 测量数据合格 (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Id_tagCF INT,
  EngineID VARCHAR(50),
  TagID VARCHAR(50),
  TagValue VARCHAR(100),
  IsGoodBad INT,
  工位号 VARCHAR(20),
  理论值 VARCHAR(50),
  上限值 VARCHAR(50),
  下限值 VARCHAR(50),
  测量项目 VARCHAR(100),
  测量单位 VARCHAR(50)
);

DELIMITER //
CREATE OR REPLACE PROCEDURE OP431手动静置出库_前序离开时间_查询(IN 发动机号 VARCHAR(50))
BEGIN
  SELECT 工位过站记录.工位号 AS 工位号, 工位过站记录.离开时间 AS 开始静置时间 FROM 工位过站记录
  WHERE 工位过站记录.EngineID = 发动机号 AND 工位过站记录.工位号 IN ('OP400', 'OP410', 'OP420')
  ORDER BY 工位过站记录.离开时间 DESC LIMIT 1;
END //
CREATE OR REPLACE PROCEDURE 测量数据合格索引_增加_测试设备(IN EngineID VARCHAR(50), IN 工位号 VARCHAR(20), IN 操作者工号 VARCHAR(50), IN 扫码时间 DATETIME, IN 合格标志 INT, OUT Id_tagCF INT)
BEGIN
  INSERT INTO 测量数据合格索引 (EngineID, 工位号, 操作者工号, 扫码时间, 合格标志) VALUES (EngineID, 工位号, 操作者工号, 扫码时间, 合格标志);
  SET Id_tagCF = LAST_INSERT_ID();
END //
CREATE OR REPLACE PROCEDURE 测量数据合格_增加_测试设备(IN Id_tagCF INT, IN EngineID VARCHAR(50), IN TagID VARCHAR(50), IN TagValue VARCHAR(100), IN IsGoodBad INT, IN 工位号 VARCHAR(20), IN 理论值 VARCHAR(50), IN 上限值 VARCHAR(50), IN 下限值 VARCHAR(50), IN 测量项目 VARCHAR(100), IN 测量单位 VARCHAR(50))
BEGIN
  INSERT INTO 测量数据合格 (Id_tagCF, EngineID, TagID, TagValue, IsGoodBad, 工位号, 理论值, 上限值, 下限值, 测量项目, 测量单位)
  VALUES (Id_tagCF, EngineID, TagID, TagValue, IsGoodBad, 工位号, 理论值, 上限值, 下限值, 测量项目, 测量单位);
END //
DELIMITER ;
