-- PostgreSQL stand-in for the SQL Server tables that GetXmlData.aspx and the document platform
-- stand-in read: only the columns they use. Names are unquoted, so they fold to lower case and
-- the page's SQL runs as given.
CREATE SCHEMA dbo;

CREATE TABLE dbo.Consumer (
    ConsumerID int PRIMARY KEY,
    Name text NOT NULL,
    Username text NOT NULL,
    AvailableCultures text,
    Kommunenr text,
    OperationModel int NOT NULL
);

CREATE TABLE dbo.eDocumentTemplateVersion (
    eDocumentTemplateVersionID uuid PRIMARY KEY,
    CreatedOn timestamp NOT NULL,
    VersionBinary bytea
);

CREATE TABLE dbo.eDocumentTemplate (
    eDocumentTemplateID uuid PRIMARY KEY,
    Name text NOT NULL,
    ShortName text NOT NULL,
    FormID text NOT NULL,
    AvailableCultures text,
    IsPublished int NOT NULL,
    CurrentEDocumentTemplateVersionID uuid REFERENCES dbo.eDocumentTemplateVersion
);

CREATE TABLE dbo.Subscription (
    eDocumentTemplateID uuid NOT NULL REFERENCES dbo.eDocumentTemplate,
    SubscribedByConsumerID int REFERENCES dbo.Consumer,
    AvailableCultures text,
    FromDate timestamp,
    ToDate timestamp
);
