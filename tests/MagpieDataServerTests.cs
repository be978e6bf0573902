/*
 * Exercises the data server from DataServerProvider.GetInitializedDataServer against a fresh
 * temporary folder. Each test gets its own folder and server from the constructor, and Dispose
 * tears both down again, so stored cases never pass from one test to another. Tax cases are built
 * as XML by TaxCase, stored through Write with the TaxData action, and read back through GetData
 * or the GUID-list queries. Those return XML, which Load and Guids turn into values the asserts
 * can check. TaxCase is internal static so that the tests of the older server can build cases with
 * the same layout.
 */
using System;
using System.IO;
using System.Xml;
using Lannetra.Components.Elster.DataProvider;
using Lannetra.Components.Elster.DataServer;
using Lannetra.Components.Elster.DbDeclarations;
using Valvavel.Core.Persistence;
using Xunit;
using Action = Lannetra.Components.Elster.DbDeclarations.ElsterDbDeclarations.DataProviderActionType;

public sealed class MagpieDataServerTests : IDisposable
{
  /// <summary>
  /// A new folder name for every test instance: xUnit creates one instance per fact, so the GUID
  /// suffix keeps repeated or parallel runs apart.
  /// </summary>
  private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "magpie-" + Guid.NewGuid().ToString("N"));
  private readonly IDataServer _server;

  public MagpieDataServerTests()
  {
    Directory.CreateDirectory(_dataPath);
    // The folder is created first and then handed to the server. "LG" is the same id that TaxCase
    // writes into PgmID and the creator attribute.
    _server = DataServerProvider.GetInitializedDataServer(_dataPath, "LG");
  }

  public void Dispose()
  {
    // The server is disposed before its data folder is deleted. That folder also holds the
    // database file that DataTools opens directly, and Delete(…, true) removes it with all its
    // contents.
    _server.Dispose();
    Directory.Delete(_dataPath, true);
  }

  /// <summary>
  /// Builds one Steuerdaten element whose GUID, company id and company GUID, status, tax type, year
  /// and supply stamp vary per call. The tax type goes into both KorbInfo/TaxType and RealData's
  /// DatenArt, so a test can blank one of them. An empty companyGuid still writes an empty
  /// FirmaGuid element rather than leaving it out. The supply stamp uses the yyyyMMddHHmmss layout.
  /// </summary>
  internal static string TaxCase(Guid guid, string taxType, string status, string firmaId, string companyGuid = "", int year = 2024, string supplied = "20240105101112") =>
    $@"<Steuerdaten><GUID>{guid}</GUID><Verwaltung creator='LG'>
        <Konfiguration><PgmName>Lohn</PgmName><PgmID>LG</PgmID><Materialnummer>M1</Materialnummer></Konfiguration>
        <Parameter><Testmerker>700000004</Testmerker><Preview>N</Preview></Parameter>
        <LX_Elsa><FirmaId>{firmaId}</FirmaId><FirmaGuid>{companyGuid}</FirmaGuid><Firma1>Muster GmbH</Firma1><BundesLand>9</BundesLand><VonMonat>1</VonMonat><BisMonat>12</BisMonat></LX_Elsa>
        <IF_Vars><IFZeitraumArt>1</IFZeitraumArt><IFZeitraumWahl>2</IFZeitraumWahl></IF_Vars>
        <KorbInfo><Status>{status}</Status><TaxType>{taxType}</TaxType><Year>{year}</Year><Code>1</Code><DateSupplied>{supplied}</DateSupplied><FedTaxNr /></KorbInfo>
      </Verwaltung>
      <RealData><Elster xmlns='http://www.elster.de/elsterxml/schema/v11'><TransferHeader><DatenArt>{taxType}</DatenArt></TransferHeader><Steuernummer>9198012345678</Steuernummer></Elster></RealData>
      <Employees><MA Nr='1'>Erika</MA></Employees><Result><Quittung>ok</Quittung></Result></Steuerdaten>";

  /// <summary>
  /// Wraps all given cases in one ElsterDaten root, so a single SetData call stores them all. It
  /// asserts error code 0 and returns the guids output, which for a single case is that case's GUID
  /// string.
  /// </summary>
  private string Write(params string[] cases)
  {
    _server.SetData(Action.TaxData, "", out var guids, "", "<ElsterDaten>" + string.Concat(cases) + "</ElsterDaten>", out var errorCode, out var error);
    Assert.Equal(0, errorCode);
    return guids;
  }

  private static XmlDocument Load(string xml)
  {
    var document = new XmlDocument();
    document.LoadXml(xml);
    return document;
  }

  [Fact]
  public void TaxCaseWrittenFromXmlIsReadBackWithItsBlobs()
  {
    var guid = Guid.NewGuid();
    var companyGuid = Guid.NewGuid().ToString();
    // Write returning the case's own GUID shows the case was stored under the id it carried.
    Assert.Equal(guid.ToString(), Write(TaxCase(guid, "LStB", "Delayed", "7", companyGuid)));

    // A single GUID as selector reads only that case. The result comes back wrapped in an
    // ElsterDaten root, just like the input.
    _server.GetData(Action.TaxData, guid.ToString(), out _, "", out var xml);
    var steuerdaten = Load(xml).SelectSingleNode("/ElsterDaten/Steuerdaten");
    Assert.Equal(guid.ToString(), steuerdaten.SelectSingleNode("GUID").InnerText);
    Assert.Equal("Muster GmbH", steuerdaten.SelectSingleNode("Verwaltung/LX_Elsa/Firma1").InnerText);
    Assert.Equal(companyGuid, steuerdaten.SelectSingleNode("Verwaltung/LX_Elsa/FirmaGuid").InnerText);
    Assert.Equal("LStB", steuerdaten.SelectSingleNode("Verwaltung/KorbInfo/TaxType").InnerText);
    Assert.Contains("9198012345678", steuerdaten.SelectSingleNode("RealData").InnerXml);
    Assert.Contains("Quittung", steuerdaten.SelectSingleNode("Result").InnerXml);

    // Writing the same GUID again replaces the case instead of adding one.
    Write(TaxCase(guid, "LStB", "Protocol", "7"));
    // "*" selects every stored case, so a second row for the same GUID would show up here as a
    // second Steuerdaten.
    _server.GetData(Action.TaxData, "*", out _, "", out xml);
    Assert.Single(Load(xml).SelectNodes("//Steuerdaten"));
    Assert.Equal("Protocol", Load(xml).SelectSingleNode("//KorbInfo/Status").InnerText);
  }

  [Fact]
  public void IdentifiersMissingInKorbInfoAreTakenFromTheTaxData()
  {
    var guid = Guid.NewGuid();
    // The empty TaxType element is removed and DatenArt is filled, so RealData becomes the only
    // place that names the tax type. The KorbInfo read back must then carry the value taken from
    // it.
    Write(TaxCase(guid, "", "Delayed", "7").Replace("<TaxType></TaxType>", "").Replace("<DatenArt></DatenArt>", "<DatenArt>LStB</DatenArt>"));
    _server.GetData(Action.TaxData, guid.ToString(), out _, "", out var xml);
    Assert.Equal("LStB", Load(xml).SelectSingleNode("//KorbInfo/TaxType").InnerText);
  }

  [Fact]
  public void ConfigurationIsStoredAndReadBackUnderTheNamesOfTheConfigurationProgram()
  {
    // Even before any configuration is stored, GetConfig returns a Zentrale that contains a
    // SendungsLieferant element.
    _server.GetData(Action.GetConfig, "", out _, "", out var empty);
    Assert.NotNull(Load(empty).SelectSingleNode("/ElsterDaten/Zentrale/SendungsLieferant"));

    var sendCase = Guid.NewGuid().ToString();
    var config = $@"<ElsterDaten><Zentrale>
        <Konfiguration><ScaleOption>2</ScaleOption><CertificateCharacteristics>cn=Muster</CertificateCharacteristics></Konfiguration>
        <SendungsLieferant><Name>Muster GmbH</Name><Strasse>Weg 1</Strasse><Plz>12345</Plz><Ort>Berlin</Ort><Tel>030 1</Tel><Email>a@b.de</Email>
          <SignaturSavePin>0</SignaturSavePin><Signatur>1</Signatur><SignaturType>0</SignaturType>
          <HistoryItemList><HistoryItem info='cn=a'>/certs/a.pfx</HistoryItem><HistoryItem0>/certs/b.pfx</HistoryItem0></HistoryItemList></SendungsLieferant>
        <SendCase><GUID>{sendCase}</GUID></SendCase>
        <ProxyHttps><UseProxy>1</UseProxy><UseURL>0</UseURL><AuthentifyProxy>0</AuthentifyProxy><IP>10.1.2.3</IP><Port>8080</Port><Url /><UrlPort /></ProxyHttps>
      </Zentrale></ElsterDaten>";
    // The GUID parameter carries an empty GuidList. The values checked below are all ones sent in
    // the config payload.
    _server.SetData(Action.SetConfig, "<GUID><GuidList></GuidList></GUID>", out _, "", config, out var errorCode, out _);
    Assert.Equal(0, errorCode);

    _server.GetData(Action.GetConfig, "", out _, "", out var xml);
    var zentrale = Load(xml).SelectSingleNode("/ElsterDaten/Zentrale");
    Assert.Equal("2", zentrale.SelectSingleNode("Konfiguration/ScaleOption").InnerText);
    Assert.Equal("cn=Muster", zentrale.SelectSingleNode("Konfiguration/CertificateCharacteristics").InnerText);
    Assert.Equal("Muster GmbH", zentrale.SelectSingleNode("SendungsLieferant/Name").InnerText);
    Assert.Equal("030 1", zentrale.SelectSingleNode("SendungsLieferant/Tel").InnerText);
    Assert.Equal("1", zentrale.SelectSingleNode("SendungsLieferant/Signatur").InnerText);
    // HistoryItem and HistoryItem0 are distinct element names, and the info attribute must survive
    // the round trip together with the path.
    Assert.Equal("/certs/a.pfx", zentrale.SelectSingleNode("SendungsLieferant/HistoryItemList/HistoryItem").InnerText);
    Assert.Equal("cn=a", zentrale.SelectSingleNode("SendungsLieferant/HistoryItemList/HistoryItem/@info").Value);
    Assert.Equal("/certs/b.pfx", zentrale.SelectSingleNode("SendungsLieferant/HistoryItemList/HistoryItem0").InnerText);
    Assert.Equal(sendCase, zentrale.SelectSingleNode("SendCase/GUID").InnerText);
    Assert.Equal("1", zentrale.SelectSingleNode("ProxyHttps/UseProxy").InnerText);
    Assert.Equal("10.1.2.3", zentrale.SelectSingleNode("ProxyHttps/IP").InnerText);
    // After this one configuration write, GetGeneralList holds exactly one entry.
    Assert.Single(_server.GetGeneralList());
  }

  [Fact]
  public void GuidListsSelectByStatusTaxTypeAndCompany()
  {
    var delayed = Guid.NewGuid();
    var protocol = Guid.NewGuid();
    var otherCompany = Guid.NewGuid();
    var elstam = Guid.NewGuid();
    // Four cases, each differing from the first in one property: protocol by status, otherCompany
    // by company id, and elstam by tax type.
    Write(TaxCase(delayed, "LStB", "Delayed", "7"), TaxCase(protocol, "LStB", "Protocol", "7"), TaxCase(otherCompany, "LStB", "Delayed", "8"), TaxCase(elstam, "ElstamAn", "Delayed", "7"));

    // Delayed LStB cases across all companies. The empty company filter matches both firm 7 and
    // firm 8, giving delayed and otherCompany in the order they were written. The elstam case is
    // excluded by tax type and the protocol case by status.
    _server.GetGuidListWithStatusAndTaxType(ElsterDbDeclarations.StatusIDs.Delayed, ElsterDbDeclarations.TaxType.ElsterLohnsteuer, "", out var list, out var count);
    Assert.Equal(2, count);
    Assert.Equal(new[] { delayed.ToString(), otherCompany.ToString() }, Guids(list));

    // Company id "8" narrows the same query down to the one case of that firm.
    _server.GetGuidListWithStatusAndTaxType(ElsterDbDeclarations.StatusIDs.Delayed, ElsterDbDeclarations.TaxType.ElsterLohnsteuer, "8", out list, out count);
    Assert.Equal(new[] { otherCompany.ToString() }, Guids(list));

    // The ElstamAn case is selected with the enum value ElsterKappKSt1, and "*" as company filter
    // matches every firm.
    _server.GetGuidListWithTaxType(ElsterDbDeclarations.TaxType.ElsterKappKSt1, "*", out list, out count);
    Assert.Equal(new[] { elstam.ToString() }, Guids(list));

    // DataTools opens the database file in the data folder directly, without going through the
    // server. Its list results come back through ref parameters as '|'-separated strings.
    using (var dataTools = new DataTools(Path.Combine(_dataPath, "Magpie.sdb")))
    {
      var all = string.Empty;
      dataTools.ExecGetGuidList(ref all);
      Assert.Equal(4, all.Split('|').Length);
      var withStatus = string.Empty;
      var number = 0;
      dataTools.ExecGetGuidListWithStatus(ElsterDbDeclarations.StatusIDs.Protocol, ref withStatus, ref number);
      Assert.Equal(protocol.ToString(), withStatus);
      // None of the four cases was given a FirmaGuid, so all four count as having no company GUID.
      // The call reuses withStatus and number as its outputs.
      dataTools.ExecGetGuidListWithNoCmpnyGuid(ref withStatus, ref number);
      Assert.Equal(4, number);
    }
  }

  /// <summary>
  /// Collects the text of each GUID child of the GuidList root in document order; a list without
  /// GUID children gives an empty array.
  /// </summary>
  private static string[] Guids(string xml)
  {
    var nodes = Load(xml).SelectNodes("/GuidList/GUID");
    var guids = new string[nodes.Count];
    for (var i = 0; i < guids.Length; i++)
    {
      guids[i] = nodes[i].InnerText;
    }

    return guids;
  }

  [Fact]
  public void CertificatesAreFoundByKeyAndElstamCasesAreCleanedUp()
  {
    // One ElstamAb case and one LStB case; the LStB case is the one expected to survive the
    // cleanup.
    Write(TaxCase(Guid.NewGuid(), "ElstamAb", "Delayed", "7"), TaxCase(Guid.NewGuid(), "LStB", "Delayed", "7"));
    // Stores a configuration with one HistoryItem path so the certificate query has something to
    // find. Its error outputs are discarded.
    _server.SetData(Action.SetConfig, "", out _, "", "<Zentrale><SendungsLieferant><HistoryItemList><HistoryItem>/c/a.pfx</HistoryItem></HistoryItemList></SendungsLieferant></Zentrale>", out _, out _);

    // The static entity calls below run inside a scope built from the server's entity context.
    using (new EntityContextScope(_server.GetEntityContextScope()))
    {
      // Key "0" finds the path of the single stored history item, and key "1" finds nothing.
      Assert.Equal("/c/a.pfx", CertificatesQueryEntity.LoadEntityDefault("0").CertificateName);
      Assert.Null(CertificatesQueryEntity.LoadEntityDefault("1"));
      Assert.Equal(2, CleanupElstam.CleanupElstamCommand());
    }

    // After the cleanup, reading all cases through the server returns only one Steuerdaten.
    _server.GetData(Action.TaxData, "*", out _, "", out var xml);
    Assert.Single(Load(xml).SelectNodes("//Steuerdaten"));
  }

  [Fact]
  public void ChangesWithoutCompleteAreRolledBack()
  {
    // A new SendCasesEntity is created inside a transaction scope that is disposed without being
    // completed. The row must therefore not be persisted, and the later load finds no entities.
    using (new EntityContextScope(_server.GetEntityContextScope()))
    {
      var accessor = new EntityAccessor<SendCasesEntity>();
      using (new EntityTransactionScope())
      {
        accessor.New().Guid = "x";
      }

      Assert.Empty(accessor.LoadEntities());
    }
  }
}
