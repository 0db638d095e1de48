-- The tables of the SQL Server data managers, in plain SQL that SQL Server and SQLite both run.

CREATE TABLE PR_UserAccount (
    Id INT NOT NULL PRIMARY KEY,
    DomainName VARCHAR(30) NOT NULL,
    UserName VARCHAR(40) NOT NULL,
    EmailAddress VARCHAR(60) NULL,
    IsEnabled BIT NULL,
    IsActive BIT NULL,
    DisabledUntil DATETIME NULL
);

CREATE TABLE PR_UserAccountHistory (
    Id INT NOT NULL PRIMARY KEY,
    UserAccountId INT NOT NULL,
    ActionId INT NOT NULL,
    ActionResultId INT NOT NULL,
    ActionDate DATETIME NOT NULL,
    Text VARCHAR(100) NULL
);

CREATE TABLE PR_ChallengeQuestion (
    Id INT NOT NULL PRIMARY KEY,
    Text VARCHAR(200) NOT NULL,
    DisplayOrder INT NULL,
    Active BIT NULL
);

CREATE TABLE PR_ChallengeAnswer (
    Id INT NOT NULL PRIMARY KEY,
    UserAccountId INT NOT NULL,
    ChallengeQuestionId INT NOT NULL,
    Text VARCHAR(100) NULL,
    DisplayOrder INT NULL
);

-- The next id of each table: rotates back to SeedValue once NextIdValue has passed MaxIdValue.
CREATE TABLE TI_IdGenerator (
    TableName VARCHAR(30) NOT NULL PRIMARY KEY,
    SeedValue INT NOT NULL,
    NextIdValue INT NOT NULL,
    MaxIdValue INT NOT NULL
);

INSERT INTO TI_IdGenerator (TableName, SeedValue, NextIdValue, MaxIdValue) VALUES ('PR_UserAccount', 1, 1, 2147483647);
INSERT INTO TI_IdGenerator (TableName, SeedValue, NextIdValue, MaxIdValue) VALUES ('PR_UserAccountHistory', 1, 1, 2147483647);
INSERT INTO TI_IdGenerator (TableName, SeedValue, NextIdValue, MaxIdValue) VALUES ('PR_ChallengeQuestion', 1, 1, 2147483647);
INSERT INTO TI_IdGenerator (TableName, SeedValue, NextIdValue, MaxIdValue) VALUES ('PR_ChallengeAnswer', 1, 1, 2147483647);
