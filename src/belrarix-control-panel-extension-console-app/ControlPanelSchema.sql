-- The control panel database tables and columns that the ledger look-ups read.
CREATE TABLE Infrastructures (
  Id INT PRIMARY KEY,
  Name NVARCHAR(100) NOT NULL
);

CREATE TABLE InfrastructureConfigs (
  InfrastructureId INT NOT NULL REFERENCES Infrastructures (Id),
  Name NVARCHAR(100) NOT NULL,
  Value NVARCHAR(4000),
  PRIMARY KEY (InfrastructureId, Name)
);

CREATE TABLE Accounts (
  Id INT PRIMARY KEY,
  InfrastructureId INT NOT NULL REFERENCES Infrastructures (Id)
);

CREATE TABLE Ledgers (
  Id INT PRIMARY KEY,
  AccountId INT NOT NULL REFERENCES Accounts (Id),
  Name NVARCHAR(100) NOT NULL,
  DisplayName NVARCHAR(200)
);

CREATE TABLE LedgerConfigs (
  LedgerId INT NOT NULL REFERENCES Ledgers (Id),
  Name NVARCHAR(100) NOT NULL,
  Value NVARCHAR(4000),
  PRIMARY KEY (LedgerId, Name)
);
