-- The ten tables of CSPEntities (see Models/CSP.ssdl), for MariaDB standing in for SQL Server.

CREATE TABLE INCIDENTS (
  Id INT NOT NULL AUTO_INCREMENT,
  BaseEmail VARCHAR(255),
  Status VARCHAR(255),
  Type VARCHAR(255),
  Category VARCHAR(255),
  Remarks LONGTEXT,
  HasAttachments TINYINT(1),
  CreatedStaff VARCHAR(255),
  CreatedDate DATETIME,
  BaseEmailSender VARCHAR(255),
  BaseEmailSubject LONGTEXT,
  PRIMARY KEY (Id)
);

CREATE TABLE INCIDENT_LOGS (
  ID INT NOT NULL AUTO_INCREMENT,
  IncidentId INT,
  EmailSender VARCHAR(255),
  EmailTo LONGTEXT,
  EmailCC LONGTEXT,
  EmailBCC LONGTEXT,
  CreatedDate DATETIME,
  CreatedStaffId VARCHAR(255),
  MSGFilePath LONGTEXT,
  BaseEmailSubject LONGTEXT,
  EmailSenderName VARCHAR(255),
  EmailDirection VARCHAR(255),
  ActiveStatus TINYINT(1),
  PRIMARY KEY (ID)
);

CREATE TABLE COMMENT_LOG (
  ID INT NOT NULL AUTO_INCREMENT,
  IncidentId INT,
  StaffId VARCHAR(255),
  CreatedDate DATETIME,
  ActiveStatus TINYINT(1),
  Comment LONGTEXT,
  OtherInfo LONGTEXT,
  PRIMARY KEY (ID)
);

CREATE TABLE ATTACHMENTS (
  Id INT NOT NULL AUTO_INCREMENT,
  IncidentId INT,
  FileName LONGTEXT,
  SizeInBytes VARCHAR(255),
  Type VARCHAR(255),
  CreatedStaff VARCHAR(255),
  CreatedDate DATETIME,
  ActiveStatus TINYINT(1),
  PRIMARY KEY (Id)
);

CREATE TABLE ATTACHMENTS_TEMP (
  Id INT NOT NULL AUTO_INCREMENT,
  IncidentId INT,
  RefCode VARCHAR(255),
  FileName LONGTEXT,
  SizeInBytes VARCHAR(255),
  CreatedStaff VARCHAR(255),
  CreatedDate DATETIME,
  ActiveStatus TINYINT(1),
  PRIMARY KEY (Id)
);

CREATE TABLE TODO_NOTES (
  Id INT NOT NULL AUTO_INCREMENT,
  ToDoNote LONGTEXT,
  IsDone TINYINT(1) NOT NULL,
  CreatedStaff VARCHAR(255),
  CreatedDate DATETIME NOT NULL,
  ActiveStatus TINYINT(1) NOT NULL,
  PRIMARY KEY (Id)
);

CREATE TABLE MAIL_TEMPLATES (
  Id INT NOT NULL AUTO_INCREMENT,
  Name VARCHAR(255),
  MessageBody LONGTEXT,
  ActiveStatus TINYINT(1),
  PRIMARY KEY (Id)
);

CREATE TABLE PNR_INFO (
  Pnr VARCHAR(50) NOT NULL,
  OfficeId VARCHAR(255),
  Status VARCHAR(255),
  TicketNumbers LONGTEXT,
  PaymentStatus VARCHAR(255),
  PaymentAmount DECIMAL(18,2),
  PaymentCurrency VARCHAR(255),
  TicketedDateInfo VARCHAR(255),
  TravelDateInfo VARCHAR(255),
  EMailOnPnr VARCHAR(255),
  RecordCreatedDateTime DATETIME,
  AmadeusSvcCount INT,
  ContactInfo LONGTEXT,
  ServicesFare DECIMAL(18,2),
  PRIMARY KEY (Pnr)
);

CREATE TABLE LOG_ERROR (
  Id INT NOT NULL AUTO_INCREMENT,
  ErrorInfo LONGTEXT,
  CreatedDateTime DATETIME NOT NULL,
  PRIMARY KEY (Id)
);

CREATE TABLE LOG_INFO (
  Id INT NOT NULL AUTO_INCREMENT,
  Message LONGTEXT,
  CreatedDateTime DATETIME NOT NULL,
  PRIMARY KEY (Id)
);
