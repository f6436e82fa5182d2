-- EventLogCop database (MariaDB): the tables, their seed rows and the stored procedures that the
-- service and the admin site call. 0, -1 and empty filters from the admin pages are stored as NULL.

CREATE TABLE Source (
	ID INT AUTO_INCREMENT PRIMARY KEY,
	NetworkName VARCHAR(255) NOT NULL,
	Log VARCHAR(255) NOT NULL,
	`Interval` INT NOT NULL,
	Description VARCHAR(500) NOT NULL DEFAULT '',
	UserName VARCHAR(255) NOT NULL DEFAULT '',
	Password VARCHAR(255) NOT NULL DEFAULT '',
	MailTo VARCHAR(255) NOT NULL DEFAULT '',
	Subject VARCHAR(255) NOT NULL DEFAULT '',
	Enabled BOOLEAN NOT NULL,
	`Accessible` BOOLEAN NOT NULL DEFAULT TRUE,
	LastError TEXT NOT NULL DEFAULT ''
);

CREATE TABLE SourceGroup (
	ID INT AUTO_INCREMENT PRIMARY KEY,
	SourceGroup VARCHAR(255) NOT NULL
);
INSERT INTO SourceGroup (ID, SourceGroup) VALUES (1, 'All Computers');

CREATE TABLE SourceGroupMember (
	rSourceGroup INT NOT NULL,
	rSource INT NOT NULL,
	PRIMARY KEY (rSourceGroup, rSource)
);

CREATE TABLE EventLogEntryType (
	ID INT PRIMARY KEY,
	EventLogEntryType VARCHAR(50) NOT NULL
);
INSERT INTO EventLogEntryType VALUES (1, 'Error'), (2, 'Warning'), (4, 'Information'),
	(8, 'SuccessAudit'), (16, 'FailureAudit');

CREATE TABLE Alerter (
	ID INT AUTO_INCREMENT PRIMARY KEY,
	Name VARCHAR(255) NOT NULL,
	Enabled BOOLEAN NOT NULL,
	rSource INT NULL,
	rSourceGroup INT NULL,
	rEventLogEntryType INT NULL,
	Message VARCHAR(50) NULL,
	Source VARCHAR(255) NULL,
	EventID INT NULL,
	UserName VARCHAR(255) NULL,
	MailTo VARCHAR(255) NOT NULL,
	Subject VARCHAR(255) NOT NULL,
	MaxCount SMALLINT NOT NULL
);

CREATE TABLE EventLogEntry (
	ID INT AUTO_INCREMENT PRIMARY KEY,
	TimeGenerated DATETIME NOT NULL,
	rSource INT NOT NULL,
	Category VARCHAR(255) NOT NULL,
	CategoryNumber INT NOT NULL,
	rEventLogEntryType INT NOT NULL,
	EventId INT NOT NULL,
	MachineName VARCHAR(255) NOT NULL,
	Message LONGTEXT NOT NULL,
	Source VARCHAR(255) NOT NULL,
	UserName VARCHAR(255) NOT NULL
);

CREATE TABLE Setting (
	Name VARCHAR(50) PRIMARY KEY,
	Value TEXT NULL
);
INSERT INTO Setting VALUES ('smtp', '127.0.0.1'), ('mailfrom', 'eventlogcop@localhost'),
	('pendingreq', '0'), ('history', '30');

DELIMITER //

CREATE PROCEDURE sp00_listAlerterMail()
	SELECT a.ID FROM Alerter a WHERE a.Enabled//

CREATE PROCEDURE sp00_getAlerterMail(IN ID INT)
BEGIN
	SELECT a.Name, a.rEventLogEntryType, a.Message, a.Source, a.EventID, a.UserName AS userName,
		a.MailTo, a.Subject, a.MaxCount
	FROM Alerter a WHERE a.ID = ID;
	SELECT s.ID AS rSource FROM Source s JOIN Alerter a ON a.ID = ID
	WHERE s.ID = a.rSource OR a.rSourceGroup = 1 OR s.ID IN
		(SELECT m.rSource FROM SourceGroupMember m WHERE m.rSourceGroup = a.rSourceGroup);
END//

CREATE PROCEDURE sp00_listSource()
	SELECT s.ID FROM Source s WHERE s.Enabled//

CREATE PROCEDURE sp00_getSource(IN ID INT, OUT NetworkName VARCHAR(255), OUT Log VARCHAR(255),
	OUT `Interval` INT, OUT UserName VARCHAR(255), OUT Password VARCHAR(255),
	OUT MailTo VARCHAR(255), OUT Subject VARCHAR(255), OUT Records INT)
	SELECT COUNT(*), IFNULL(MAX(s.NetworkName), ''), IFNULL(MAX(s.Log), ''), MAX(s.`Interval`),
		IFNULL(MAX(s.UserName), ''), IFNULL(MAX(s.Password), ''), IFNULL(MAX(s.MailTo), ''),
		IFNULL(MAX(s.Subject), '')
	INTO Records, NetworkName, Log, `Interval`, UserName, Password, MailTo, Subject
	FROM Source s WHERE s.ID = ID//

CREATE PROCEDURE sp00_setSourceAccessible(IN ID INT, IN `Accessible` BOOLEAN, IN LastError TEXT)
	UPDATE Source s SET s.`Accessible` = `Accessible`, s.LastError = LastError WHERE s.ID = ID//

CREATE PROCEDURE sp00_setEventLogEntry(IN TimeGenerated DATETIME, IN rSource INT,
	IN Category VARCHAR(255), IN CategoryNumber INT, IN rEventLogEntryType INT, IN EventId INT,
	IN MachineName VARCHAR(255), IN Message LONGTEXT, IN Source VARCHAR(255), IN UserName VARCHAR(255))
	INSERT INTO EventLogEntry (TimeGenerated, rSource, Category, CategoryNumber, rEventLogEntryType,
		EventId, MachineName, Message, Source, UserName)
	VALUES (TimeGenerated, rSource, Category, CategoryNumber, rEventLogEntryType, EventId,
		MachineName, Message, Source, UserName)//

CREATE PROCEDURE sp90_getSetting(IN Name VARCHAR(50), OUT Value TEXT)
	SELECT s.Value INTO Value FROM Setting s WHERE s.Name = Name//

CREATE PROCEDURE sp90_setSetting(IN Name VARCHAR(50), IN Value TEXT)
	UPDATE Setting s SET s.Value = Value WHERE s.Name = Name//

CREATE PROCEDURE sp90_delHistory()
	DELETE FROM EventLogEntry WHERE TimeGenerated <
		NOW() - INTERVAL (SELECT s.Value FROM Setting s WHERE s.Name = 'history') DAY//

CREATE PROCEDURE sp10_listAlerter()
	SELECT a.ID, a.Name, a.Enabled, a.MailTo, a.Subject, a.MaxCount FROM Alerter a ORDER BY a.Name//

CREATE PROCEDURE sp10_getAlerter(IN ID INT)
BEGIN
	SELECT s.ID, CONCAT(s.NetworkName, '\\', s.Log) AS LogName FROM Source s ORDER BY LogName;
	SELECT g.ID, g.SourceGroup FROM SourceGroup g WHERE g.ID <> 1 ORDER BY g.SourceGroup;
	SELECT t.ID, t.EventLogEntryType FROM EventLogEntryType t ORDER BY t.ID;
	SELECT a.ID, a.Name, a.Enabled, a.MaxCount, a.MailTo, a.Subject, a.rSource, a.rSourceGroup,
		a.rEventLogEntryType, a.Source, a.EventID, a.Message, a.UserName
	FROM Alerter a WHERE a.ID = ID;
END//

CREATE PROCEDURE sp10_setAlerterMail(INOUT ID INT, INOUT Name VARCHAR(255), IN Enabled BOOLEAN,
	IN rSource INT, IN rSourceGroup INT, IN rEventLogEntryType INT, IN Message VARCHAR(50),
	IN Source VARCHAR(255), IN EventID INT, IN UserName VARCHAR(255), IN MailTo VARCHAR(255),
	IN Subject VARCHAR(255), IN MaxCount SMALLINT)
BEGIN
	IF ID = 0 THEN
		INSERT INTO Alerter (Name, Enabled, rSource, rSourceGroup, rEventLogEntryType, Message,
			Source, EventID, UserName, MailTo, Subject, MaxCount)
		VALUES (Name, Enabled, NULLIF(rSource, 0), NULLIF(rSourceGroup, 0),
			NULLIF(rEventLogEntryType, 0), NULLIF(Message, ''), NULLIF(Source, ''),
			NULLIF(EventID, -1), NULLIF(UserName, ''), MailTo, Subject, MaxCount);
		SET ID = LAST_INSERT_ID();
	ELSE
		UPDATE Alerter a SET a.Name = Name, a.Enabled = Enabled, a.rSource = NULLIF(rSource, 0),
			a.rSourceGroup = NULLIF(rSourceGroup, 0),
			a.rEventLogEntryType = NULLIF(rEventLogEntryType, 0), a.Message = NULLIF(Message, ''),
			a.Source = NULLIF(Source, ''), a.EventID = NULLIF(EventID, -1),
			a.UserName = NULLIF(UserName, ''), a.MailTo = MailTo, a.Subject = Subject,
			a.MaxCount = MaxCount
		WHERE a.ID = ID;
	END IF;
	SELECT a.Name INTO Name FROM Alerter a WHERE a.ID = ID;
	UPDATE Setting s SET s.Value = s.Value + 1 WHERE s.Name = 'pendingreq';
END//

CREATE PROCEDURE sp10_delAlerter(IN ID INT)
BEGIN
	DELETE FROM Alerter WHERE Alerter.ID = ID;
	UPDATE Setting s SET s.Value = s.Value + 1 WHERE s.Name = 'pendingreq';
END//

CREATE PROCEDURE sp20_listCollector()
	SELECT s.ID, s.NetworkName, s.Log, s.`Interval`, s.Description, s.Enabled, s.`Accessible`,
		s.LastError
	FROM Source s ORDER BY s.NetworkName, s.Log//

CREATE PROCEDURE sp20_getCollector(IN ID INT, OUT NetworkName VARCHAR(255), OUT Log VARCHAR(255),
	OUT `Interval` INT, OUT Description VARCHAR(500), OUT UserName VARCHAR(255),
	OUT Password VARCHAR(255), OUT MailTo VARCHAR(255), OUT Subject VARCHAR(255),
	OUT Enabled BOOLEAN, OUT Records INT)
	SELECT COUNT(*), MAX(s.NetworkName), MAX(s.Log), MAX(s.`Interval`), MAX(s.Description),
		MAX(s.UserName), MAX(s.Password), MAX(s.MailTo), MAX(s.Subject), MAX(s.Enabled)
	INTO Records, NetworkName, Log, `Interval`, Description, UserName, Password, MailTo, Subject,
		Enabled
	FROM Source s WHERE s.ID = ID//

CREATE PROCEDURE sp20_setCollector(INOUT ID INT, IN NetworkName VARCHAR(255), IN Log VARCHAR(255),
	IN `Interval` INT, IN Description VARCHAR(500), IN UserName VARCHAR(255),
	IN Password VARCHAR(255), IN MailTo VARCHAR(255), IN Subject VARCHAR(255), IN Enabled BOOLEAN)
BEGIN
	IF ID = 0 THEN
		INSERT INTO Source (NetworkName, Log, `Interval`, Description, UserName, Password, MailTo,
			Subject, Enabled)
		VALUES (NetworkName, Log, `Interval`, Description, UserName, Password, MailTo, Subject,
			Enabled);
		SET ID = LAST_INSERT_ID();
	ELSE
		UPDATE Source s SET s.NetworkName = NetworkName, s.Log = Log, s.`Interval` = `Interval`,
			s.Description = Description, s.UserName = UserName, s.Password = Password,
			s.MailTo = MailTo, s.Subject = Subject, s.Enabled = Enabled
		WHERE s.ID = ID;
	END IF;
	UPDATE Setting s SET s.Value = s.Value + 1 WHERE s.Name = 'pendingreq';
END//

CREATE PROCEDURE sp20_delCollector(IN ID INT)
BEGIN
	DELETE FROM EventLogEntry WHERE EventLogEntry.rSource = ID;
	DELETE FROM SourceGroupMember WHERE SourceGroupMember.rSource = ID;
	DELETE FROM Source WHERE Source.ID = ID;
	UPDATE Setting s SET s.Value = s.Value + 1 WHERE s.Name = 'pendingreq';
END//

DELIMITER ;
