/*
 * Tests the older data server interface, which reports results through ErrorCode values and ref
 * parameters. Each test runs on its own temporary folder. Cases come from the shared TaxCase
 * layout through Case and are stored by Write with the DataProviderSetDEI action. They are then
 * read back through GetData, the outbox, history and count queries, the single-field accessors,
 * and the DataServerProvider and DataServerTools helpers. Unlike in the newer server's tests, the
 * folder is not created beforehand: the initializing call has to produce it, since Dispose deletes
 * it and the first test finds the database file in it.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Lannetra.Components.ElsterDataServerUtilities;
using Microsoft.Win32;
using Tallatix.Elster.DataServer;
using Tallatix.Elster.DataServer.Provider;
using Xunit;

public sealed class OldDataServerTests : IDisposable
{
  private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "elster-" + Guid.NewGuid().ToString("N"));
  private readonly IElsterDataServer _server;

  public OldDataServerTests()
  {
    // No Directory.CreateDirectory here; the data folder comes from this call.
    _server = DataServerProvider.GetInitializedDataServer(_dataPath, "LG");
  }

  public void Dispose()
  {
    _server.Dispose();
    Directory.Delete(_dataPath, true);
  }

  /// <summary>
  /// Adapts the shared case builder with firm "7" and an empty company GUID as defaults. Year and
  /// supply stamp come right after status, so callers can pass them by position.
  /// </summary>
  private static string Case(Guid guid, string taxType, string status, int year = 2024, string supplied = "20240105101112", string firmaId = "7") =>
    MagpieDataServerTests.TaxCase(guid, taxType, status, firmaId, "", year, supplied);

  private string Write(params string[] cases)
  {
    string guids = null, error = null;
    // The error code starts at a value other than NO_ERROR, so the assertion shows that SetData
    // actually set it.
    var errorCode = ErrorCode.NO_BEBUH;
    _server.SetData(DataProviderActionType.DataProviderSetDEI, "", ref guids, "", "<ElsterDaten>" + string.Concat(cases) + "</ElsterDaten>", ref errorCode, ref error);
    Assert.Equal(ErrorCode.NO_ERROR, errorCode);
    return guids;
  }

  private static XmlDocument Load(string xml)
  {
    var document = new XmlDocument();
    document.LoadXml(xml);
    return document;
  }

  [Fact]
  public void TaxCaseWrittenIsReadBackInBothFormsOfGetData()
  {
    var guid = Guid.NewGuid();
    Assert.Equal(guid.ToString(), Write(Case(guid, "LStB", "Sent")));
    // The old server keeps its cases in Elster.sdb inside the data folder.
    Assert.True(File.Exists(Path.Combine(_dataPath, "Elster.sdb")));

    // The case is read with its GUID in upper case although it was stored in lower case, so the
    // lookup must ignore case. The third argument returns the case's DateSupplied stamp.
    _server.GetData(DataProviderActionType.DataProviderGetDEI, guid.ToString().ToUpperInvariant(), out var supplied, "", out var xml);
    // Asking explicitly for namespace version 10 must give exactly the same XML as the default
    // call.
    _server.GetData(DataProviderActionType.DataProviderGetDEI, guid.ToString(), out _, "", out var xml10, ElsterNamespaceVersion.Version10);
    Assert.Equal(xml, xml10);
    Assert.Equal("20240105101112", supplied);
    var document = Load(xml);
    Assert.Equal(guid.ToString(), document.SelectSingleNode("/ElsterDaten/Steuerdaten/GUID").InnerText);
    Assert.Equal("LStB", document.SelectSingleNode("//KorbInfo/TaxType").InnerText);
    Assert.Equal("Muster GmbH", document.SelectSingleNode("//LX_Elsa/Firma1").InnerText);
    // local-name() matches Steuernummer whatever namespace the Elster element inside RealData
    // declares.
    Assert.Equal("9198012345678", document.SelectSingleNode("//RealData/*/*[local-name()='Steuernummer']").InnerText);
    Assert.Equal("Erika", document.SelectSingleNode("//Employees").InnerText);
  }

  [Fact]
  public void OutboxAndHistoryListTheCasesOfTheirStates()
  {
    Guid sent = Guid.NewGuid(), error = Guid.NewGuid(), preview = Guid.NewGuid(), lstb = Guid.NewGuid(), old = Guid.NewGuid();
    // Five cases: three UStVA cases in different states, one Accepted LStB case, and one Accepted
    // UStVA case for year 2020.
    Write(Case(sent, "UStVA", "Sent"), Case(error, "UStVA", "SendError"), Case(preview, "LStA", "PreviewOnly"),
      Case(lstb, "LStB", "Accepted"), Case(old, "UStVA", "Accepted", 2020));
    // Gives the sent case a delivery time, which its history entry must carry as DateDelivered.
    DataServerProvider.SetStateAndDateDelivered(_server, sent, StatusIDs.Sent, new DateTime(2024, 3, 1, 10, 0, 0));

    var outbox = _server.GetProminentTaxDataOutboxFieldList().Select(e => new Guid(e.Guid)).ToList();
    // The expected outbox holds the SendError, PreviewOnly and 2024 Accepted LStB cases in write
    // order. The Sent case and the 2020 Accepted UStVA case are not in it.
    Assert.Equal(new[] { error, preview, lstb }, outbox);
    var history = _server.GetProminentTaxDataHistoryFieldList().ToList();
    // The history holds every case except the PreviewOnly one, in write order.
    Assert.Equal(new[] { sent, error, lstb, old }, history.Select(e => new Guid(e.Guid)));
    var first = history[0];
    // History entries keep tax type and status as strings, which the DataTools helpers map back to
    // enums.
    Assert.Equal(TaxType.Ustva, DataTools.GetTaxTypeFromTaxTypeString(first.TaxType));
    Assert.Equal(StatusIDs.Sent, DataTools.GetStatusEnum(first.Status));
    Assert.Equal(2024, first.Year);
    Assert.Equal(new DateTime(2024, 3, 1, 10, 0, 0), first.DateDelivered);
    Assert.False(first.HiddenFlag);
    // The 2019 to 2021 year span picks out only the 2020 case.
    Assert.Equal(new[] { old }, _server.GetProminentTaxDataHistoryFieldListForYearSpan(2019, 2021).Select(e => new Guid(e.Guid)));
    // Of the history entries, only one lies in the 2024 time span; the sent case is the only one
    // that was given a delivery time.
    Assert.Single(_server.GetProminentTaxDataHistoryFieldListForTimeSpan(new DateTime(2024, 1, 1), new DateTime(2024, 12, 31)));
    _server.GetTaxDataCount(out var count);
    // All five cases count, and the one-year-ago count gives the same 5 here.
    Assert.Equal(5, count);
    Assert.Equal(5, _server.GetTaxDataCountOneYearAgo());
  }

  [Fact]
  public void CentralDataIsChangedAsTheSendButtonDoesIt()
  {
    var empty = "<Zentrale><Konfiguration><ScaleOption>CONFIG;SINGLE;X</ScaleOption><CertificateCharacteristics>cc</CertificateCharacteristics></Konfiguration>"
      + "<SendungsLieferant><Name>Muster</Name><Tel>089</Tel><Email>a@b.de</Email><HistoryItemList><HistoryItem info='Zert'>/c/a.pfx</HistoryItem></HistoryItemList></SendungsLieferant>"
      + "<DatenBereitsteller><Name>Berater</Name></DatenBereitsteller><SendCase /><ProxyHttps><UseProxy>1</UseProxy></ProxyHttps></Zentrale>";
    string scope = "", error = "";
    var errorCode = ErrorCode.NO_ERROR;
    // The CentralData action stores the Zentrale. scope is passed by ref and is reused as the
    // output of the reads that follow.
    _server.SetData(DataProviderActionType.CentralData, "", ref scope, "", empty, ref errorCode, ref error);
    Assert.Equal(ErrorCode.NO_ERROR, errorCode);

    _server.GetData(DataProviderActionType.CentralData, "", out scope, "", out var xml);
    var node = Load(xml).SelectSingleNode("ElsterDaten/Zentrale");
    Assert.Equal("CONFIG;SINGLE;X", node.SelectSingleNode("Konfiguration/ScaleOption").InnerText);
    Assert.Equal("cc", node.SelectSingleNode("Konfiguration/CertificateCharacteristics").InnerText);
    Assert.Equal("089", node.SelectSingleNode("SendungsLieferant/Tel").InnerText);
    Assert.Equal("Berater", node.SelectSingleNode("DatenBereitsteller/Name").InnerText);
    Assert.Equal("1", node.SelectSingleNode("ProxyHttps/UseProxy").InnerText);
    Assert.Equal("Zert", node.SelectSingleNode("SendungsLieferant/HistoryItemList/HistoryItem/@info").Value);
    // The general list entry joins the telephone number and the certificate characteristics in
    // SlTel as Tel|CertificateCharacteristics, which gives 089|cc for this Zentrale.
    Assert.Equal("089|cc", _server.GetGeneralList().Single().SlTel);

    var guid = Guid.NewGuid();
    // The Zentrale that was read back is edited in place and then stored again as a whole, the way
    // a second save from the same data would be.
    node.SelectSingleNode("Konfiguration/ScaleOption").InnerText = ";X";
    // ImportNode is needed because the new SendCase belongs to another XmlDocument, and
    // ReplaceChild rejects a node owned by a different document.
    node.ReplaceChild(node.OwnerDocument.ImportNode(Load($"<SendCase><GUID>{guid}</GUID></SendCase>").DocumentElement, true), node.SelectSingleNode("SendCase"));
    _server.SetData(DataProviderActionType.CentralData, "", ref scope, "", "<Zentrale>" + node.InnerXml + "</Zentrale>", ref errorCode, ref error);

    _server.GetData(DataProviderActionType.CentralData, "", out scope, "", out xml);
    var changed = Load(xml);
    Assert.Equal(";X", changed.SelectSingleNode("//Konfiguration/ScaleOption").InnerText);
    Assert.Equal(guid.ToString(), changed.SelectSingleNode("//SendCase/GUID").InnerText);
    Assert.Equal("Muster", changed.SelectSingleNode("//SendungsLieferant/Name").InnerText);
    // The second save must not add a second general entry.
    Assert.Single(_server.GetGeneralList());
    Assert.Equal(guid.ToString(), _server.GetSendCasesList().Single().Guid);
    // The certificate list joins the history item's path and its info attribute with '|'.
    Assert.Equal("/c/a.pfx|Zert", _server.GetCertificateList().Single().CertificateName);
  }

  [Fact]
  public void ProtocolIsStoredAndReadWithItsPrintForm()
  {
    var guid = Guid.NewGuid();
    Write(Case(guid, "UStVA", "Sent"));
    string scope = "", error = "";
    var errorCode = ErrorCode.NO_ERROR;
    // The protocol is stored against the case's GUID.
    _server.SetData(DataProviderActionType.Protocol, guid.ToString(), ref scope, "", "<Protokoll>ok</Protokoll>", ref errorCode, ref error);

    // With this namespace version, the third argument returns the stored protocol, and the XML
    // output returns the case's Materialnummer M1, which the test treats as the print form.
    _server.GetData(DataProviderActionType.Protocol, guid.ToString(), out var protocol, "", out var printForm, ElsterNamespaceVersion.ElsterInternetErklaerungValidierungV11);
    Assert.Equal("<Protokoll>ok</Protokoll>", protocol);
    Assert.Equal("M1", printForm);
    Assert.Equal(protocol, DataServerProvider.GetProtocol(_server, guid));
  }

  [Fact]
  public void SingleFieldsAreReadAndWrittenByColumnName()
  {
    var guid = Guid.NewGuid();
    Write(Case(guid, "UStVA", "Sent"));
    // Fields are addressed by their database column name; ReserveText3 takes an arbitrary string.
    _server.SetSingleTaxDataField(guid.ToString(), "ReserveText3", "handle-1", out var errorCode, out _);
    Assert.Equal(ErrorCode.NO_ERROR, errorCode);
    _server.GetField(guid.ToString(), "ReserveText3", out var value);
    Assert.Equal("handle-1", value);
    // DateSupplied comes back as the unchanged 14-digit stamp.
    _server.GetField(guid.ToString(), "DateSupplied", out value);
    Assert.Equal("20240105101112", value);

    var taxType = TaxType.Default;
    string code = null;
    // GetTaxType maps the stored UStVA string to TaxAdvanceReturn and returns the case's Code
    // element through code.
    _server.GetTaxType(guid.ToString(), ref taxType, ref code);
    Assert.Equal(TaxType.TaxAdvanceReturn, taxType);
    Assert.Equal("1", code);

    // An unknown column name is reported as INVALID_PARAMETER with a non-empty message; the call
    // does not throw.
    _server.SetSingleTaxDataField(guid.ToString(), "NoSuchColumn", "x", out errorCode, out var message);
    Assert.Equal(ErrorCode.INVALID_PARAMETER, errorCode);
    Assert.NotEmpty(message);
  }

  [Fact]
  public void OldAndCompletedElstamCasesAreCleanedUp()
  {
    Guid recent = Guid.NewGuid(), ancient = Guid.NewGuid(), elstam = Guid.NewGuid(), elstamOpen = Guid.NewGuid();
    // Holds a stamp two years in the past, in the same yyyyMMddHHmmss layout as the supply stamps.
    var lastYear = DateTime.Now.AddYears(-2).ToString("yyyyMMddHHmmss");
    Write(Case(recent, "UStVA", "Sent"), Case(ancient, "UStVA", "Sent", 2010, "20100105101112"),
      Case(elstam, "ElstamAn", "Accepted", 2024, lastYear), Case(elstamOpen, "ElstamAn", "SendError", 2024, lastYear));

    // With an empty argument, CleanOldTaxCases removes the 2010 case. CleanupElstamRecords exists
    // on the concrete DataServer, hence the cast. It removes the Accepted Elstam case and keeps
    // the SendError one.
    _server.CleanOldTaxCases("");
    ((DataServer)_server).CleanupElstamRecords();

    // The remaining cases, in write order.
    Assert.Equal(new[] { recent, elstamOpen }, _server.GetTaxDataList().Select(t => new Guid(t.Guid)));
  }

  [Fact]
  public void DeletingACaseRemovesItsLohnGehaltExportAndHidingKeepsIt()
  {
    // An LStB export with the case's Steuernummer and year is placed in a per-firm folder under a
    // database folder. Deleting the matching case is expected to remove this file.
    var database = Path.Combine(_dataPath, "pro");
    var folder = Path.Combine(database, "F7", "LG", "Elster");
    Directory.CreateDirectory(folder);
    var export = "<Elster xmlns='http://www.elster.de/elsterxml/schema/v11'><Empfaenger id='L'>BY</Empfaenger><Steuernummer>9198012345678</Steuernummer><Jahr>2024</Jahr><Zeitraum>1</Zeitraum></Elster>";
    File.WriteAllText(Path.Combine(folder, "LSTB_20240105101000.xml"), export);
    // The database folder is looked up through a registry value under HKLM, so the test writes it
    // there and removes the key tree in finally. Writing to HKLM usually needs administrator
    // rights.
    using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Tallatix\Tallatix professional\Verzeichnisse"))
    {
      key.SetValue("Datenbank", database);
    }

    try
    {
      Guid deleted = Guid.NewGuid(), hidden = Guid.NewGuid();
      Write(Case(deleted, "LStB", "Accepted"), Case(hidden, "LStB", "Accepted"));
      DataServerProvider.DeleteTaxCase(_server, deleted);
      DataServerProvider.SetHideTaxCase(_server, hidden);

      Assert.False(File.Exists(Path.Combine(folder, "LSTB_20240105101000.xml")));
      // Hiding keeps a case in the list; only the deleted case is gone.
      Assert.Equal(new[] { hidden }, _server.GetTaxDataList().Select(t => new Guid(t.Guid)));
      Assert.True(DataServerProvider.GetHiddenFlag(_server, hidden));
      // The hidden Accepted LStB case stays in the outbox and carries HiddenFlag there.
      Assert.True(_server.GetProminentTaxDataOutboxFieldList().Single().HiddenFlag);
    }
    finally
    {
      Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Tallatix\Tallatix professional");
    }
  }

  [Fact]
  public void KnownCompaniesComeFromTheInfoFilesOnlyWithTheirFlagFiles()
  {
    Guid lg = Guid.NewGuid(), bh = Guid.NewGuid();
    // Company GUIDs come from ElsterInfo.xml and ElsterInfoBh.xml, each read only once its flag
    // file exists. With neither flag present the result is null, not an empty array. The GUID
    // written in upper case is still found, while the non-GUID entry does not appear.
    File.WriteAllText(Path.Combine(_dataPath, "ElsterInfo.xml"), $"<ElsterInfo><Firma><FirmaGuid>{lg.ToString().ToUpperInvariant()}</FirmaGuid></Firma><Firma><FirmaGuid>kaputt</FirmaGuid></Firma></ElsterInfo>");
    File.WriteAllText(Path.Combine(_dataPath, "ElsterInfoBh.xml"), $"<ElsterInfo><Firma><FirmaGuid>{bh}</FirmaGuid></Firma></ElsterInfo>");
    Assert.Null(DataServerTools.GetKnownCompanyGuids(_server));

    File.WriteAllText(Path.Combine(_dataPath, "ElsterInfoFlag.txt"), "1");
    Assert.Equal(new[] { lg }, DataServerTools.GetKnownCompanyGuids(_server));
    File.WriteAllText(Path.Combine(_dataPath, "ElsterInfoBhFlag.txt"), "1");
    Assert.Equal(new[] { lg, bh }, DataServerTools.GetKnownCompanyGuids(_server));
  }

  [Fact]
  public void DataServerToolsReadTheTaxDataAndOneFieldOfACase()
  {
    var guid = Guid.NewGuid();
    Write(Case(guid, "UStVA", "Sent"));
    // The returned tax data contains RealData's Steuernummer element written without a namespace
    // prefix.
    Assert.Contains("<Steuernummer>9198012345678</Steuernummer>", DataServerTools.GetElsterTaxDataXmlString(_server, guid));

    // These helpers take the data path and application id rather than a server instance.
    DataServerTools.SetSingleFieldToElsterDatabase(guid, "UserIdSender", "Max", _dataPath, "LG");
    Assert.Equal("Max", DataServerTools.GetSingleFieldFromElsterDatabase(guid, "UserIdSender", _dataPath, "LG"));

    // A data path that is a file gives no data server and nothing to read.
    var file = Path.Combine(_dataPath, "keinOrdner");
    File.WriteAllText(file, "");
    // In that case the result is an empty string, not null.
    Assert.Equal("", DataServerTools.GetSingleFieldFromElsterDatabase(guid, "UserIdSender", file, "LG"));
  }

  [Fact]
  public void CertificateTypeIsValidForASetSoftwareCertificateOrAStick()
  {
    // With no central data stored, no certificate counts as in use and the certificate type is not
    // valid.
    Assert.False(DataServerTools.CertificateTypeIsValid(ConfigDataProvider.Create(_server)));
    Assert.False(ConfigDataProvider.Create(_server).IsCertificateUsed);
    // SignaturType 0 with a HistoryItem path and 1 without one are valid, while 2 is not. With
    // Signatur 1, every variant counts as certificate used.
    foreach (var (type, history, valid) in new[] { ("0", "<HistoryItem>/c/a.pfx</HistoryItem>", true), ("1", "", true), ("2", "", false) })
    {
      string scope = "", error = "";
      var errorCode = ErrorCode.NO_ERROR;
      var zentrale = $"<Zentrale><SendungsLieferant><Signatur>1</Signatur><SignaturType>{type}</SignaturType><HistoryItemList>{history}</HistoryItemList></SendungsLieferant></Zentrale>";
      _server.SetData(DataProviderActionType.CentralData, "", ref scope, "", zentrale, ref errorCode, ref error);
      // A new ConfigDataProvider is created after each store so that it reads the central data
      // just written.
      var config = ConfigDataProvider.Create(_server);
      Assert.Equal(valid, DataServerTools.CertificateTypeIsValid(config));
      Assert.True(config.IsCertificateUsed);
    }
  }
}
