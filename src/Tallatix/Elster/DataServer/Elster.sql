-- Elster.sdb, the database of the old (1.x) data server. The schema comes first; ElsTemplate.sdb
-- is made from it. Dates are stored as text "yyyy-MM-dd HH:mm:ss.fff", flags as 0/1, the XML blobs
-- as UTF-8. TaxData.Status holds the state names of StatusIDs (PreviewOnly, Sent, DataTransferError,
-- SendError, Accepted, AcceptedWithError, LstbSentNoProtocol).
CREATE TABLE [TaxData] (
  [Guid] TEXT NOT NULL UNIQUE,
  [Version] TEXT,
  [Creator] TEXT,
  [NameSpace1] TEXT,
  [PgmName] TEXT,
  [PgmId] TEXT,
  [AppTitle] TEXT,
  [RegPath] TEXT,
  [Testmerker] TEXT,
  [Preview] INTEGER,
  [TransferTicket] TEXT,
  [NutzdatenTicket] TEXT,
  [EStTeleNummer] TEXT,
  [FirmaId] TEXT,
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
  [DatWVonJahr] TEXT,
  [DatWBisJahr] TEXT,
  [DatEndElsSend] TEXT,
  [VonMonat] INTEGER,
  [BisMonat] INTEGER,
  [IsKorrektur] INTEGER,
  [IsKennz39ToSend] INTEGER,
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
  [DateSupplied] TEXT,
  [DateDelivered] TEXT,
  [UserIdAuthor] TEXT,
  [UserIdSender] TEXT,
  [Printform] TEXT,
  [IsProducerTest] INTEGER,
  [IsTest] INTEGER,
  [IsRepetition] INTEGER,
  [IsCorrection] INTEGER,
  [IsToAssignAsSended] INTEGER,
  [IsTransferRefund] INTEGER,
  [IsRecallDebtOrder] INTEGER,
  [TaxType] TEXT,
  [Year] INTEGER,
  [Code] INTEGER,
  [FedTaxNr] TEXT,
  [TaxIdentNr] TEXT,
  [ReserveText1] TEXT,
  [ReserveText2] TEXT,
  [ReserveText3] TEXT,
  [ReserveFlag1] INTEGER,
  [ReserveInt1] INTEGER,
  [Data] BLOB,
  [Result] BLOB,
  [Protocol] BLOB,
  [Employees] BLOB,
  [PdfProtocol] BLOB,
  [ReserveBlob1] BLOB,
  [ReserveBlob2] BLOB,
  [ReserveBlob3] BLOB
);
CREATE TABLE [General] (
  [Key] INTEGER,
  [ScaleOption] TEXT,
  [SendCase] TEXT,
  [SlName] TEXT,
  [SlStrasse] TEXT,
  [SlPlz] TEXT,
  [SlOrt] TEXT,
  [SlTel] TEXT,
  [SlEmail] TEXT,
  [SlSignatur] INTEGER,
  [SlSignaturType] INTEGER,
  [SlStickName] TEXT,
  [SlCardName] TEXT,
  [CertificateNumber] TEXT,
  [HttpsUseProxy] INTEGER,
  [HttpsUseUrl] INTEGER,
  [HttpsAuthentifyProxy] INTEGER,
  [HttpsIp] TEXT,
  [HttpsIpPort] TEXT,
  [HttpsUrl] TEXT,
  [HttpsUrlPort] TEXT
);
CREATE TABLE [Certificates] (
  [Key] INTEGER,
  [CertificateName] TEXT
);
CREATE TABLE [SendCases] (
  [Key] INTEGER,
  [Guid] TEXT
);
CREATE INDEX [IX_TaxData_Status] ON [TaxData] ([Status]);
CREATE INDEX [IX_TaxData_Year] ON [TaxData] ([Year]);

-- name: ProminentTaxDataFieldsQueryEntity.SelectProminentTaxDataOutboxFields
SELECT Guid, ReserveText1, TaxType, Status, FirmaId, UserIdAuthor, Year, Code, Preview, Data, ReserveFlag1 AS HiddenFlag, Firma1, DateDelivered, DateSupplied FROM [TaxData]
WHERE IFNULL([Status], '') NOT IN ('Sent', 'Accepted') OR [TaxType] = 'LStB'
ORDER BY rowid

-- name: ProminentTaxDataFieldsQueryEntity.SelectProminentTaxDataHistoryFields
SELECT Guid, ReserveText1, TaxType, Status, FirmaId, UserIdAuthor, Year, Code, Preview, Data, ReserveFlag1 AS HiddenFlag, Firma1, DateDelivered, DateSupplied FROM [TaxData]
WHERE IFNULL([Status], '') NOT IN ('', 'PreviewOnly')
ORDER BY rowid

-- name: ProminentTaxDataFieldsQueryEntity.SelectProminentTaxDataHistoryFieldsForYearSpan
SELECT Guid, ReserveText1, TaxType, Status, FirmaId, UserIdAuthor, Year, Code, Preview, Data, ReserveFlag1 AS HiddenFlag, Firma1, DateDelivered, DateSupplied FROM [TaxData]
WHERE IFNULL([Status], '') NOT IN ('', 'PreviewOnly') AND [Year] BETWEEN @FROMYEAR AND @TOYEAR
ORDER BY rowid

-- name: ProminentTaxDataFieldsQueryEntity.SelectProminentTaxDataHistoryFieldsForTimeSpan
SELECT Guid, ReserveText1, TaxType, Status, FirmaId, UserIdAuthor, Year, Code, Preview, Data, ReserveFlag1 AS HiddenFlag, Firma1, DateDelivered, DateSupplied FROM [TaxData]
WHERE IFNULL([Status], '') NOT IN ('', 'PreviewOnly') AND [DateDelivered] BETWEEN @FROMDATE AND @TODATE
ORDER BY rowid

-- name: TaxDataCountQueryEntity.SelectTaxDataCount
SELECT COUNT(*) AS Count FROM [TaxData]

-- name: TaxDataCountQueryEntity.SelectTaxDataCountSuppliedBefore
SELECT COUNT(*) AS Count FROM [TaxData] WHERE [DateSupplied] > '0001-01-01 00:00:00.000' AND [DateSupplied] < @BEFORE

-- name: ElsterDbActions.CleanOldTaxCases
DELETE FROM [TaxData]
WHERE [DateSupplied] > '0001-01-01 00:00:00.000' AND [DateSupplied] < @BEFORE AND (@APPID = '' OR [PgmId] = @APPID)

-- name: ElsterDbActions.CleanupElstamRecords
DELETE FROM [TaxData]
WHERE [TaxType] LIKE 'Elstam%' AND [Status] IN ('Sent', 'Accepted') AND [DateSupplied] < @BEFORE

-- name: ElsterDbActions.CleanupSendCasesGuidList
DELETE FROM [SendCases] WHERE IFNULL([Guid], '') = ''

-- name: ElsterDbActions.CleanupGeneralList
DELETE FROM [General] WHERE rowid <> (SELECT MIN(rowid) FROM [General])
