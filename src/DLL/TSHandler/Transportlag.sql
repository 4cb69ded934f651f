-- Transportlag schema: the tables and columns TSHandler (Handler.cs) reads and writes,
-- for the company CRONUS. T-SQL for SQL Server and for the stand-in (stubs/SqlServer).
CREATE TABLE [NS TS Integration Setup] (
    [COMPANY EAN] nvarchar(13) NOT NULL PRIMARY KEY,
    [COMPANY NAME] nvarchar(30) NOT NULL,
    [LoggingDbName] nvarchar(128) NOT NULL,
    [LoggingDB SqlServer] nvarchar(128) NOT NULL
);

CREATE TABLE tblDocument (
    TrackingId nvarchar(100) NOT NULL,
    ReceivedDate datetime NOT NULL,
    StateId int NOT NULL,
    OriginalFrom nvarchar(50) NULL,
    OriginalTo nvarchar(50) NULL,
    [Document Type] nvarchar(100) NULL,
    RefTrackingId nvarchar(100) NULL,
    ErrorMessage ntext NULL,
    XmlDocument ntext NULL
);
-- a unique index: a repeated TrackingId gives error 2601, which SQLHandler_InsertDocument lets pass
CREATE UNIQUE INDEX IX_tblDocument_TrackingId ON tblDocument (TrackingId);

CREATE TABLE [CRONUS$NS TS Document Type] (
    [Namespace] nvarchar(250) NOT NULL,
    [Root] nvarchar(100) NOT NULL,
    [StylesheetFile] nvarchar(250) NOT NULL,
    [ImageElement] nvarchar(250) NOT NULL,
    PRIMARY KEY ([Namespace], [Root])
);

CREATE TABLE [CRONUS$NS TS Exchange] (
    [Entry No_] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Status] int NOT NULL,
    [Validation Error] tinyint NOT NULL,
    [Sender Party Identifier] nvarchar(50) NOT NULL,
    [Receiver Party Identifier] nvarchar(50) NOT NULL,
    [Date] datetime NOT NULL,
    [Time] datetime NOT NULL,
    [User ID] nvarchar(50) NOT NULL,
    [Tracking ID] nvarchar(100) NOT NULL,
    [SendDocument Response] nvarchar(250) NOT NULL,
    [Sender Certificate] nvarchar(250) NOT NULL,
    [Navision Error] nvarchar(250) NOT NULL,
    [Namespace] nvarchar(250) NOT NULL,
    [Root] nvarchar(100) NOT NULL,
    [TS_Status] nvarchar(30) NOT NULL,
    [TS_TableId] nvarchar(30) NOT NULL,
    [TS_DocumentId] nvarchar(30) NOT NULL,
    [Sender Party Identifier Type] nvarchar(10) NOT NULL,
    [Receiver Party Identifier Type] nvarchar(10) NOT NULL,
    [Error Message] nvarchar(250) NOT NULL,
    [XML Document] ntext NULL
);

CREATE TABLE [CRONUS$WFS Data Log] (
    [Table No_] int NOT NULL,
    [Table Name] nvarchar(30) NOT NULL,
    [Status] nvarchar(30) NOT NULL,
    [Date] datetime NOT NULL,
    [Time] datetime NOT NULL,
    [Tracking ID] nvarchar(100) NOT NULL,
    [No_ of Records] int NOT NULL,
    [Program Name] nvarchar(50) NOT NULL,
    [User Id] nvarchar(50) NOT NULL,
    [Error Message] nvarchar(250) NOT NULL
);

CREATE TABLE [CRONUS$WFS Transaction Log] (
    [Table No_] int NOT NULL,
    [Entry No_] int NOT NULL,
    [Vendor No_] nvarchar(20) NOT NULL,
    [Document Type] nvarchar(30) NOT NULL,
    [Document No_] nvarchar(20) NOT NULL,
    [External Document No_] nvarchar(35) NOT NULL,
    [Payment Status] nvarchar(30) NOT NULL,
    [Date Time] datetime NOT NULL
);
