-- The message log, the user settings and the active-session table, with the stored procedures the
-- library and the data layer's bridges call (MariaDB). Loading it again starts anew.
DROP DATABASE IF EXISTS WMMessaging;
CREATE DATABASE WMMessaging;
USE WMMessaging;

-- The account of DataSources.config.
CREATE USER IF NOT EXISTS 'wmapp'@'localhost' IDENTIFIED BY 'wmapp-pass';
CREATE USER IF NOT EXISTS 'wmapp'@'127.0.0.1' IDENTIFIED BY 'wmapp-pass';
GRANT ALL ON WMMessaging.* TO 'wmapp'@'localhost', 'wmapp'@'127.0.0.1';

CREATE TABLE MessageLogDetail (
  MessLogDetailID INT AUTO_INCREMENT PRIMARY KEY,
  MessageText TEXT
);

CREATE TABLE MessageLog (
  LogID INT AUTO_INCREMENT PRIMARY KEY,
  MessLogDetailID INT REFERENCES MessageLogDetail (MessLogDetailID),
  GrouID INT,
  MembID INT,
  Subject VARCHAR(100),
  SendTo VARCHAR(200),
  SendToIOS VARCHAR(200),
  SendFrom VARCHAR(100),
  Type CHAR(1),
  StatusFlag CHAR(1),
  StatusResp VARCHAR(200),
  MessSource VARCHAR(20),
  KeyID INT,
  DebitSOTS BIT,
  EmailServerType TINYINT,
  CC VARCHAR(100),
  Bcc VARCHAR(100),
  EmailSenderName VARCHAR(100),
  CreatedOn DATETIME DEFAULT CURRENT_TIMESTAMP,
  UpdatedOn DATETIME
);

CREATE TABLE UserSettings (
  UserID INT NOT NULL,
  AppModeID INT NOT NULL,
  IFAID INT NOT NULL DEFAULT 0,
  SettMastID INT NOT NULL,
  SettValue VARCHAR(500),
  PRIMARY KEY (UserID, AppModeID, IFAID, SettMastID)
);

CREATE TABLE ActiveUserSQLSession (
  LoginUserSessionID INT PRIMARY KEY,
  SQLSessionID BIGINT,
  UpdatedOn DATETIME
);

-- Settings of user 1 in the web application mode (4). 89 is the SMTP password encrypted with the
-- key Mail decrypts it with; 94 is SSL off for the local SMTP server.
INSERT INTO UserSettings (UserID, AppModeID, SettMastID, SettValue) VALUES
  (1, 4, 6, 'advisor@bralerio.test'),
  (1, 4, 7, 'Bralerio Advisors'),
  (1, 4, 8, 'Regards, the Bralerio advisory team'),
  (1, 4, 9, '1 Market Street'),
  (1, 4, 10, 'Springfield'),
  (1, 4, 11, '+1 555 0100'),
  (1, 4, 12, 'www.bralerio.test'),
  (1, 4, 41, 'BRLRIO'),
  (1, 4, 43, 'Bralerio Advisors'),
  (1, 4, 44, 'bralerio'),
  (1, 4, 45, '0'),
  (1, 4, 84, '1'),
  (1, 4, 86, '127.0.0.1'),
  (1, 4, 87, '2525'),
  (1, 4, 88, 'advisor'),
  (1, 4, 89, 'x32q9dTALDbQbGTZAB9s1A=='),
  (1, 4, 94, '0'),
  (1, 4, 116, 'Bralerio');

DELIMITER //

CREATE PROCEDURE spSaveMessageLogDetail (IN MessageText TEXT, INOUT MessLogDetailID INT)
BEGIN
  INSERT INTO MessageLogDetail (MessageText) VALUES (MessageText);
  SET MessLogDetailID = LAST_INSERT_ID();
END //

-- LogID 0 inserts a new entry and returns its LogID; another LogID updates that entry with what
-- UpdateLog passes.
CREATE PROCEDURE spSaveMessageLog (
  IN MessLogDetailID INT, IN GrouID INT, IN MembID INT, IN Subject VARCHAR(100),
  IN SendTo VARCHAR(200), IN SendFrom VARCHAR(100), IN Type CHAR(1), IN StatusFlag CHAR(1),
  IN StatusResp VARCHAR(200), INOUT LogID INT, IN MessSource VARCHAR(20), IN KeyID INT,
  IN DebitSOTS BIT, IN SendToIOS VARCHAR(200), IN EmailServerType TINYINT, IN CC VARCHAR(100),
  IN Bcc VARCHAR(100), INOUT IsSOTSAvailable BIT, IN EmailSenderName VARCHAR(100))
BEGIN
  IF LogID = 0 THEN
    INSERT INTO MessageLog (MessLogDetailID, GrouID, MembID, Subject, SendTo, SendFrom, Type, StatusFlag,
      StatusResp, MessSource, KeyID, DebitSOTS, SendToIOS, EmailServerType, CC, Bcc)
    VALUES (MessLogDetailID, GrouID, MembID, Subject, SendTo, SendFrom, Type, StatusFlag,
      StatusResp, MessSource, KeyID, DebitSOTS, SendToIOS, EmailServerType, CC, Bcc);
    SET LogID = LAST_INSERT_ID();
  ELSE
    UPDATE MessageLog m
    SET m.GrouID = GrouID, m.MembID = MembID, m.Subject = Subject, m.SendTo = SendTo,
        m.SendFrom = SendFrom, m.Type = Type, m.StatusFlag = StatusFlag, m.StatusResp = StatusResp,
        m.SendToIOS = SendToIOS, m.CC = CC, m.Bcc = Bcc, m.EmailSenderName = EmailSenderName,
        m.UpdatedOn = NOW()
    WHERE m.LogID = LogID;
  END IF;
END //

-- The pending entries of one type, oldest first.
CREATE PROCEDURE spGetMessageLog (IN MsgType VARCHAR(2))
BEGIN
  SELECT m.LogID, m.GrouID, m.MembID, m.Subject, d.MessageText, m.SendTo, m.SendToIOS, m.SendFrom, m.Type
  FROM MessageLog m LEFT JOIN MessageLogDetail d ON d.MessLogDetailID = m.MessLogDetailID
  WHERE m.Type = MsgType AND m.StatusFlag = 'P'
  ORDER BY m.LogID;
END //

CREATE PROCEDURE spGetSettings (IN UserID INT, IN AppModeID INT)
BEGIN
  SELECT s.SettMastID, s.SettValue FROM UserSettings s
  WHERE s.UserID = UserID AND s.AppModeID = AppModeID AND s.IFAID = 0
  ORDER BY s.SettMastID;
END //

CREATE PROCEDURE spGetDefaultSettings (IN UserID INT, IN AppModeID INT, IN IFAID INT)
BEGIN
  SELECT s.SettMastID, s.SettValue FROM UserSettings s
  WHERE s.UserID = UserID AND s.AppModeID = AppModeID AND s.IFAID = IFAID
  ORDER BY s.SettMastID;
END //

CREATE PROCEDURE spUpdateActiveUserSQLSessionID (IN LoginUserSessionID INT)
BEGIN
  INSERT INTO ActiveUserSQLSession (LoginUserSessionID, SQLSessionID, UpdatedOn)
  VALUES (LoginUserSessionID, CONNECTION_ID(), NOW())
  ON DUPLICATE KEY UPDATE SQLSessionID = CONNECTION_ID(), UpdatedOn = NOW();
END //

DELIMITER ;
