-- Schema of Magpie.sdb (ELSTER data server 2.x), then the named SQL of its query entities and actions.
CREATE TABLE [General] (
  [Key] INTEGER,
  [Version] TEXT,
  [Status] TEXT,
  [ScaleOption] TEXT,
  [SendCase] TEXT,
  [SlName] TEXT,
  [SlStrasse] TEXT,
  [SlPlz] TEXT,
  [SlOrt] TEXT,
  [SlTel] TEXT,
  [SlEmail] TEXT,
  [SlWeb] TEXT,
  [SlSignatur] BOOLEAN,
  [SlSignaturType] INTEGER,
  [SlStickName] TEXT,
  [SlCardName] TEXT,
  [SlSignaturePin] TEXT,
  [SlSignatureSavePin] BOOLEAN,
  [SlDecryptCertificate] TEXT,
  [DatBerName] TEXT,
  [DatBerStrasse] TEXT,
  [DatBerPlz] TEXT,
  [DatBerOrt] TEXT,
  [DatBerTel] TEXT,
  [DatBerEmail] TEXT,
  [DatBerWeb] TEXT,
  [DatBerProviderIsCompany] BOOLEAN,
  [CertificateNumber] TEXT,
  [HttpsUseProxy] BOOLEAN,
  [HttpsUseUrl] BOOLEAN,
  [HttpsAuthentifyProxy] BOOLEAN,
  [HttpsIp] TEXT,
  [HttpsIpPort] TEXT,
  [HttpsUrl] TEXT,
  [HttpsUrlPort] TEXT,
  [ActiveCertificateCharacteristics] TEXT
);
CREATE TABLE [Certificates] (
  [Key] TEXT,
  [PathToCertificate] TEXT,
  [Password] TEXT,
  [Filename] TEXT,
  [CertificateName] TEXT,
  [ReserveText1] TEXT,
  [ReserveText2] TEXT,
  [ReserveText3] TEXT,
  [ReserveInt1] INTEGER,
  [ReserveInt2] INTEGER,
  [ReserveInt3] INTEGER,
  [ReserveBool1] BOOLEAN,
  [ReserveBool2] BOOLEAN,
  [ReserveBool3] BOOLEAN
);
CREATE TABLE [SendCases] (
  [Key] INTEGER,
  [Guid] TEXT
);
CREATE TABLE [TaxData] (
  [Guid] TEXT,
  [Version] TEXT,
  [Creator] TEXT,
  [NameSpace1] TEXT,
  [PgmName] TEXT,
  [PgmId] TEXT,
  [AppTitle] TEXT,
  [RegPath] TEXT,
  [Testmerker] TEXT,
  [Preview] BOOLEAN,
  [TransferTicket] TEXT,
  [NutzdatenTicket] TEXT,
  [EStTeleNummer] TEXT,
  [FirmaId] TEXT,
  [CompanyGuid] TEXT,
  [Firma1] TEXT,
  [Firma2] TEXT,
  [Strasse] TEXT,
  [Plz] TEXT,
  [Ort] TEXT,
  [Tel] TEXT,
  [Email] TEXT,
  [Web] TEXT,
  [FaName] TEXT,
  [FaStrasse] TEXT,
  [FaPlz] TEXT,
  [FaOrt] TEXT,
  [FaTel] TEXT,
  [FaEmail] TEXT,
  [FaWeb] TEXT,
  [SteuerNr] TEXT,
  [SteuerId] TEXT,
  [BundesLand] INTEGER,
  [DatWVonJahr] DATETIME,
  [DatWBisJahr] DATETIME,
  [DatEndElsSend] DATETIME,
  [VonMonat] INTEGER,
  [BisMonat] INTEGER,
  [DateAbrech] DATETIME,
  [IsKorrektur] BOOLEAN,
  [IsKennz39ToSend] BOOLEAN,
  [DatLiefTransfHead] TEXT,
  [DatLiefNuDaHead] TEXT,
  [DatLiefName] TEXT,
  [DatLiefStrasse] TEXT,
  [DatLiefPlz] TEXT,
  [DatLiefOrt] TEXT,
  [DatLiefTel] TEXT,
  [DatLiefEmail] TEXT,
  [DatLiefWeb] TEXT,
  [DatSendName] TEXT,
  [DatSendStrasse] TEXT,
  [DatSendPlz] TEXT,
  [DatSendOrt] TEXT,
  [DatSendTel] TEXT,
  [DatSendEmail] TEXT,
  [DatSendWeb] TEXT,
  [Zeitraum] INTEGER,
  [Ident] TEXT,
  [Status] TEXT,
  [SendAfterGuid] TEXT,
  [DateSupplied] DATETIME,
  [DateDelivered] DATETIME,
  [UserIdAuthor] TEXT,
  [UserIdSender] TEXT,
  [Materialnummer] TEXT,
  [IsProducerTest] BOOLEAN,
  [IsTest] BOOLEAN,
  [IsRepetition] BOOLEAN,
  [IsCorrection] BOOLEAN,
  [IsToAssignAsSended] BOOLEAN,
  [IsTransferRefund] BOOLEAN,
  [IsRecallDebtOrder] BOOLEAN,
  [TaxType] TEXT,
  [Year] INTEGER,
  [Code] INTEGER,
  [FedTaxNr] TEXT,
  [TaxIdentNr] TEXT,
  [EricTransferHandle] TEXT,
  [HideTaxCase] BOOLEAN,
  [EricReturnCode] INTEGER,
  [ReserveText1] TEXT
);
CREATE TABLE [BlobData] (
  [TaxDataGuid] TEXT,
  [Data] BLOB,
  [Result] BLOB,
  [Protocol] BLOB,
  [Employees] BLOB,
  [PdfProtocol] BLOB,
  [ElstamListenabhBest] BLOB,
  [PdfInfoProtocol] BLOB,
  [SendCaseCertificateCharacteristics] BLOB
);
CREATE UNIQUE INDEX [IX_TaxData_Guid] ON [TaxData] ([Guid]);
CREATE INDEX [IX_BlobData_TaxDataGuid] ON [BlobData] ([TaxDataGuid]);
-- name: CertificatesQueryEntity.Default
SELECT [Key], [PathToCertificate], [Password], [Filename], [CertificateName] FROM [Certificates] WHERE [Key] = @KEY
-- name: ProminentTaxDataFieldsQueryEntity.SelectProminentTaxDataFields
SELECT [Guid] FROM [TaxData] ORDER BY rowid
-- name: GuidQueryEntity.SelectGuidWithStatus
SELECT [Guid] FROM [TaxData] WHERE [Status] = @STATUS ORDER BY rowid
-- name: GuidQueryEntity.SelectGuidWithTaxType
SELECT [Guid] FROM [TaxData] WHERE [TaxType] = @TAXTYPE ORDER BY rowid
-- name: GuidQueryEntity.SelectGuidWithTaxTypeAndCompany
SELECT [Guid] FROM [TaxData] WHERE [TaxType] = @TAXTYPE AND [FirmaId] = @FIRMAID ORDER BY rowid
-- name: GuidQueryEntity.SelectGuidWithTaxTypeAndCompanyGuid
SELECT [Guid] FROM [TaxData] WHERE [TaxType] = @TAXTYPE AND lower([CompanyGuid]) = lower(@COMPANYGUID) ORDER BY rowid
-- name: GuidQueryEntity.SelectGuidWithStatusAndCompanyGuid
SELECT [Guid] FROM [TaxData] WHERE [Status] = @STATUS AND lower([CompanyGuid]) = lower(@COMPANYGUID) ORDER BY rowid
-- name: GuidQueryEntity.SelectGuidWithStatusAndTaxType
SELECT [Guid] FROM [TaxData] WHERE [Status] = @STATUS AND [TaxType] = @TAXTYPE ORDER BY rowid
-- name: GuidQueryEntity.SelectGuidWithWithTaxTypeOrderedByDateDelivered
SELECT [Guid] FROM [TaxData] WHERE [TaxType] = @TAXTYPE AND [DateDelivered] IS NOT NULL ORDER BY [DateDelivered] DESC
-- name: GuidQueryEntity.SelectGuidWithWithTaxTypeAndCompanyGuidOrderedByDateDelivered
SELECT [Guid] FROM [TaxData] WHERE [TaxType] = @TAXTYPE AND lower([CompanyGuid]) = lower(@COMPANYGUID) AND [DateDelivered] IS NOT NULL ORDER BY [DateDelivered] DESC
-- name: GuidQueryEntity.SelectGuidWithStatusAndTaxTypeAndCompany
SELECT [Guid] FROM [TaxData] WHERE [Status] = @STATUS AND [TaxType] = @TAXTYPE AND [FirmaId] = @FIRMAID ORDER BY rowid
-- name: GuidQueryEntity.SelectGuidWithCompanyGuidAndTaxTypeAndYearAndCode
SELECT [Guid] FROM [TaxData] WHERE lower([CompanyGuid]) = lower(@COMPANYGUID) AND [TaxType] = @TAXTYPE AND [Year] = @YEAR AND [Code] = @CODE ORDER BY rowid
-- name: GuidQueryEntity.SelectGuidWithTaxTypeAndFedTaxNrAndNoCompanyGuid
SELECT [Guid] FROM [TaxData] WHERE [TaxType] = @TAXTYPE AND [FedTaxNr] = @FEDTAXNR AND ifnull([CompanyGuid], '') = '' ORDER BY rowid
-- name: GuidQueryEntity.SelectGuidWithTaxTypeAndCompanyNameAndCompanyAndNoCompanyGuid
SELECT [Guid] FROM [TaxData] WHERE [TaxType] = @TAXTYPE AND [Firma1] = @COMPANYNAME AND [FirmaId] = @FIRMAID AND ifnull([CompanyGuid], '') = '' ORDER BY rowid
-- name: GuidQueryEntity.SelectGuidWithTaxTypeAndCompanyNameAndNoCompanyGuid
SELECT [Guid] FROM [TaxData] WHERE [TaxType] = @TAXTYPE AND [Firma1] = @COMPANYNAME AND ifnull([CompanyGuid], '') = '' ORDER BY rowid
-- name: GuidQueryEntity.SelectGuidWithTaxTypeAndNoCompanyGuid
SELECT [Guid] FROM [TaxData] WHERE [TaxType] = @TAXTYPE AND ifnull([CompanyGuid], '') = '' ORDER BY rowid
-- name: GuidQueryEntity.SelectGuidWithNoCompanyGuid
SELECT [Guid] FROM [TaxData] WHERE ifnull([CompanyGuid], '') = '' ORDER BY rowid
-- name: CleanupElstam.CleanupElstamCommand
DELETE FROM [BlobData] WHERE [TaxDataGuid] IN (SELECT [Guid] FROM [TaxData] WHERE [TaxType] LIKE 'Elstam%');
DELETE FROM [TaxData] WHERE [TaxType] LIKE 'Elstam%'
