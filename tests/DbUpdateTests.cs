/*
 * Tests the update from the older Tallatix data server's database to the Magpie database, both
 * through the update assistant and as a silent update. For each test the constructor creates a new
 * temporary folder and fills it through the old data server with two tax cases and central data;
 * Dispose deletes the folder. The assistant test reads the values back through the new data
 * provider. The silent test watches the static Options.SilentDbUpdate flag and the update log.
 */
using System;
using System.IO;
using System.Xml;
using Lannetra.Components.Elster.DbUpdate;
using Lannetra.Components.Elster.DbUpdate.Assistant;
using Lannetra.Components.ElsterUtilities;
using Tallatix.Elster.DataServer;
using Xunit;
using MagpieAction = Lannetra.Components.Elster.DbDeclarations.ElsterDbDeclarations.DataProviderActionType;

public sealed class DbUpdateTests : IDisposable
{
  private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "dbupdate-" + Guid.NewGuid().ToString("N"));
  /// <summary>
  /// The two case GUIDs let the assertions pick each case out of the migrated tax data; the company
  /// GUID belongs only to the LStB case.
  /// </summary>
  private readonly Guid _lstb = Guid.NewGuid();
  private readonly Guid _ustva = Guid.NewGuid();
  private readonly string _companyGuid = Guid.NewGuid().ToString();

  public DbUpdateTests()
  {
    Directory.CreateDirectory(_dataPath);
    using (var old = Tallatix.Elster.DataServer.Provider.DataServerProvider.GetInitializedDataServer(_dataPath, "LG"))
    {
      string scope = null, error = null;
      var errorCode = ErrorCode.NO_BEBUH;
      // Writes two tax cases: an LStB marked Sent with the company GUID, and a UStVA marked
      // SendError with no company and the year 2023.
      old.SetData(DataProviderActionType.DataProviderSetDEI, "", ref scope, "",
        "<ElsterDaten>" + MagpieDataServerTests.TaxCase(_lstb, "LStB", "Sent", "7", _companyGuid) + MagpieDataServerTests.TaxCase(_ustva, "UStVA", "SendError", "8", "", 2023) + "</ElsterDaten>",
        ref errorCode, ref error);
      // Central data: scale option, certificate characteristics, the supplier's address with a
      // saved PIN and a two-entry certificate history, and proxy settings. The assistant test
      // expects each of these values in the new database.
      old.SetData(DataProviderActionType.CentralData, "", ref scope, "", @"<ElsterDaten><Zentrale>
          <Konfiguration><ScaleOption>2</ScaleOption><CertificateCharacteristics>cn=Muster</CertificateCharacteristics></Konfiguration>
          <SendungsLieferant><Name>Muster GmbH</Name><Strasse>Weg 1</Strasse><Plz>12345</Plz><Ort>Berlin</Ort><Tel>030 1</Tel><Email>a@b.de</Email>
            <Signatur>1</Signatur><SignaturType>0</SignaturType><SignaturPin>geheim</SignaturPin><SignaturSavePin>1</SignaturSavePin>
            <HistoryItemList><HistoryItem info='cn=a'>/certs/a.pfx</HistoryItem><HistoryItem0>/certs/b.pfx</HistoryItem0></HistoryItemList></SendungsLieferant>
          <ProxyHttps><UseProxy>1</UseProxy><UseURL>0</UseURL><AuthentifyProxy>0</AuthentifyProxy><IP>10.1.2.3</IP><Port>8080</Port></ProxyHttps>
        </Zentrale></ElsterDaten>", ref errorCode, ref error);
    }
  }

  public void Dispose()
  {
    // The flag is static, so it is set back to 0 for whatever test runs next.
    Options.SilentDbUpdate = 0;
    Directory.Delete(_dataPath, true);
  }

  private static XmlDocument Load(string xml)
  {
    var document = new XmlDocument();
    document.LoadXml(xml);
    return document;
  }

  [Fact]
  public void AssistantUpdatesTheOldDatabaseAndTheNewOneHoldsItsValues()
  {
    // A certificate row without a name is taken over too.
    using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(_dataPath, "Elster.sdb")))
    {
      connection.Open();
      using (var command = new System.Data.SQLite.SQLiteCommand("INSERT INTO Certificates (Key, CertificateName) VALUES (2, '')", connection))
        command.ExecuteNonQuery();
    }

    Assert.True(new ElsterDbUpdateAssistant { DataPath = _dataPath }.StartElsterDbUpdate(IntPtr.Zero));
    // The update writes a new Magpie.sdb beside Elster.sdb.
    Assert.True(File.Exists(Path.Combine(_dataPath, "Magpie.sdb")));

    using (var magpie = Lannetra.Components.Elster.DataProvider.DataServerProvider.GetInitializedDataServer(_dataPath, "LG"))
    {
      magpie.GetData(MagpieAction.GetConfig, "", out _, "", out var config);
      var zentrale = Load(config).SelectSingleNode("/ElsterDaten/Zentrale");
      Assert.Equal("2", zentrale.SelectSingleNode("Konfiguration/ScaleOption").InnerText);
      Assert.Equal("cn=Muster", zentrale.SelectSingleNode("Konfiguration/CertificateCharacteristics").InnerText);
      Assert.Equal("Muster GmbH", zentrale.SelectSingleNode("SendungsLieferant/Name").InnerText);
      Assert.Equal("030 1", zentrale.SelectSingleNode("SendungsLieferant/Tel").InnerText);
      Assert.Equal("a@b.de", zentrale.SelectSingleNode("SendungsLieferant/Email").InnerText);
      Assert.Equal("geheim", zentrale.SelectSingleNode("SendungsLieferant/SignaturPin").InnerText);
      Assert.Equal("1", zentrale.SelectSingleNode("SendungsLieferant/SignaturSavePin").InnerText);
      Assert.Equal("/certs/a.pfx", zentrale.SelectSingleNode("SendungsLieferant/HistoryItemList/HistoryItem").InnerText);
      Assert.Equal("/certs/b.pfx", zentrale.SelectSingleNode("SendungsLieferant/HistoryItemList/HistoryItem0").InnerText);
      Assert.Equal("10.1.2.3", zentrale.SelectSingleNode("ProxyHttps/IP").InnerText);
      // Version 2.0 is not in the old data; it comes from the update.
      Assert.Equal("2.0", zentrale.SelectSingleNode("Konfiguration/Version").InnerText);

      magpie.GetData(MagpieAction.TaxData, "*", out _, "", out var cases);
      var document = Load(cases);
      // With "*", both migrated cases come back, each as a Steuerdaten element.
      Assert.Equal(2, document.SelectNodes("//Steuerdaten").Count);
      var lstb = document.SelectSingleNode($"//Steuerdaten[GUID='{_lstb}']");
      Assert.Equal("LStB", lstb.SelectSingleNode("Verwaltung/KorbInfo/TaxType").InnerText);
      Assert.Equal(_companyGuid, lstb.SelectSingleNode("Verwaltung/LX_Elsa/FirmaGuid").InnerText);
      Assert.Contains("9198012345678", lstb.SelectSingleNode("RealData").InnerXml);
      Assert.Equal("2023", document.SelectSingleNode($"//Steuerdaten[GUID='{_ustva}']/Verwaltung/KorbInfo/Year").InnerText);
    }

    // Once updated, a second start has nothing to do.
    Assert.True(new ElsterDbUpdateAssistant { DataPath = _dataPath }.StartElsterDbUpdate(IntPtr.Zero));
  }

  [Fact]
  public void SilentUpdateRunsWhenAskedWritesItsLogAndSetsTheFlag()
  {
    var log = Path.Combine(Helper.GetElsterLogPath(), "MagpieDBUpdate.log");
    // The log's length before the run, so that growth proves this run wrote to it; a missing log
    // counts as 0.
    var logLength = File.Exists(log) ? new FileInfo(log).Length : 0;
    Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Lannetra.Components.ElsterService.DataServiceClient.SettingsKey).SetValue("ElsterServiceInfo_DatabaseVolumeInMb", "100");

    // With the flag at 0 the flag is still 0 after the call; with -1 the update runs and sets it
    // to 1.
    Options.SilentDbUpdate = 0;
    new ElsterDbUpdate().StartSilentDbUpdate(_dataPath);
    Assert.Equal(0, Options.SilentDbUpdate);

    Options.SilentDbUpdate = -1;
    new ElsterDbUpdate().StartSilentDbUpdate(_dataPath);
    Assert.Equal(1, Options.SilentDbUpdate);
    // The log must both have grown and contain the success text.
    Assert.True(new FileInfo(log).Length > logLength);
    Assert.Contains("Datenbankupdate erfolgreich", File.ReadAllText(log));
  }
}
