/*
 * Each test gets its own data directory under the temp path and a data server initialized on it.
 * Outbox writes cases into the outbox and their GUIDs into the send list. Send runs the
 * transmission window on that list and reads its result rows. The tests then check each case's
 * status, transfer ticket and protocol, and whether it ended in the history or stayed in the
 * outbox. UStVA builds the payload, and its variants drop the tax number or change the period.
 * Dispose closes the server and then deletes the directory recursively.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Lannetra.Components.Elster.Transmission.Dialog;
using Lannetra.Components.ElsterUtilities;
using Lannetra.Components.EricWrapper;
using Tallatix.Elster.DataServer;
using Tallatix.Elster.DataServer.Provider;
using Xunit;

public sealed class SendingTests : IDisposable
{
  /// <summary>
  /// xUnit creates a new instance for each test, so the "N"-format GUID gives every test a
  /// directory of its own.
  /// </summary>
  private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "elster-" + Guid.NewGuid().ToString("N"));
  private readonly IElsterDataServer _server;

  public SendingTests()
  {
    _server = DataServerProvider.GetInitializedDataServer(_dataPath, "LG");
  }

  public void Dispose()
  {
    // The server is disposed before the directory is deleted because its data lives in that
    // directory.
    _server.Dispose();
    Directory.Delete(_dataPath, true);
  }

  /// <summary>An ELSTER UStVA as the tax office needs it; the tax number can be left out.</summary>
  internal static string UStVA(string steuernummer = "9198012345678", string zeitraum = "01") =>
    "<Elster xmlns='http://www.elster.de/elsterxml/schema/v11'><TransferHeader version='11'><Verfahren>ElsterAnmeldung</Verfahren><DatenArt>UStVA</DatenArt>" +
    "<Vorgang>send-Auth</Vorgang><Testmerker>700000004</Testmerker><DatenLieferant>Muster GmbH</DatenLieferant></TransferHeader>" +
    "<DatenTeil><Nutzdatenblock><NutzdatenHeader version='11'><NutzdatenTicket>1</NutzdatenTicket><Empfaenger id='F'>9198</Empfaenger></NutzdatenHeader>" +
    "<Nutzdaten><Anmeldungssteuern art='UStVA' version='202401'><DatenLieferant><Name>Muster GmbH</Name><Strasse>Hauptstr. 1</Strasse><PLZ>90402</PLZ><Ort>Nürnberg</Ort></DatenLieferant>" +
    $"<Erstellungsdatum>20240205</Erstellungsdatum><Steuerfall><Umsatzsteuervoranmeldung><Jahr>2024</Jahr><Zeitraum>{zeitraum}</Zeitraum>" +
    (steuernummer == null ? "" : $"<Steuernummer>{steuernummer}</Steuernummer>") +
    "<Kz81>1000</Kz81></Umsatzsteuervoranmeldung></Steuerfall></Anmeldungssteuern></Nutzdaten></Nutzdatenblock></DatenTeil></Elster>";

  /// <summary>Writes the cases, as the payroll program puts them into the outbox, and the send list, as "Erneut senden" does.</summary>
  private Guid[] Outbox(params (string TaxType, string Data)[] cases)
  {
    // One GUID per case, in the order of the cases; the same array is returned so tests can look
    // each case up.
    var guids = cases.Select(c => Guid.NewGuid()).ToArray();
    var xml = string.Concat(cases.Select((c, i) =>
    {
      // The template comes from MagpieDataServerTests.TaxCase with "<Code>1</Code>" replaced.
      // Splitting on both RealData tags gives parts[0] before the opening tag, parts[1] the
      // template payload and parts[2] after the closing tag. The payload is swapped for c.Data.
      // The template must hold exactly one RealData element; with none, parts[2] would be out of
      // range.
      var parts = MagpieDataServerTests.TaxCase(guids[i], c.TaxType, "PreviewOnly", "7")
        .Replace("<Code>1</Code>", "<Code>41</Code>").Split(new[] { "<RealData>", "</RealData>" }, StringSplitOptions.None);
      return parts[0] + "<RealData>" + c.Data + "</RealData>" + parts[2];
    }));
    string scope = null, error = null;
    // errorCode starts at a value other than NO_ERROR, so the assertion below passes only if the
    // server wrote NO_ERROR into it.
    var errorCode = ErrorCode.NO_BEBUH;
    _server.SetData(DataProviderActionType.DataProviderSetDEI, "", ref scope, "", "<ElsterDaten>" + xml + "</ElsterDaten>", ref errorCode, ref error);
    // The send list is written as one GUID element per case inside SendCase, in the same order as
    // the cases.
    _server.SetData(DataProviderActionType.CentralData, "", ref scope, "",
      "<Zentrale><SendCase>" + string.Concat(guids.Select(g => "<GUID>" + g + "</GUID>")) + "</SendCase></Zentrale>", ref errorCode, ref error);
    Assert.Equal(ErrorCode.NO_ERROR, errorCode);
    return guids;
  }

  /// <summary>Runs the program's window on the send list, as LxElster does, and returns its rows (case | result).</summary>
  private List<string> Send(Certificate certificate = null)
  {
    // The list is read back from the server, so the window sees exactly what Outbox stored; a null
    // certificate is passed on unchanged.
    var form = new TransmissionForm(_server, "LG", SendCaseTransmission.ReadSendCaseList(_server), certificate);
    var rows = new List<string>();
    // BeginInvoke queues the work on the dialog's message loop, so it runs once the shown window
    // is processing messages. ShowDialog returns only after the clicked button closes the form.
    form.Shown += (s, e) => form.BeginInvoke((Action)(() =>
    {
      // Each row becomes "first column | second column". Single fails the test unless the form
      // holds exactly one ListView.
      rows.AddRange(form.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text + " | " + i.SubItems[1].Text));
      // Single fails unless exactly one button in the form's panels is enabled, so the test cannot
      // click an unintended one.
      form.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>()).Single(b => b.Enabled).PerformClick();
    }));
    form.ShowDialog();
    return rows;
  }

  [Fact]
  public void TwoGoodCasesAreAcceptedWithTicketAndProtocolMoveFromOutboxToHistoryAndLeaveTheSendList()
  {
    // The two cases differ only in Zeitraum ("01" and "02"). The assertions below expect two rows
    // with the same text: Distinct gives one entry and Count gives two.
    var guids = Outbox(("UStVA", UStVA()), ("UStVA", UStVA(zeitraum: "02")));

    var rows = Send();

    Assert.Equal(new[] { "Umsatzsteuervoranmeldung 1. Quartal 2024 | Gesendet: die Daten wurden angenommen." }, rows.Distinct());
    Assert.Equal(2, rows.Count);
    foreach (var guid in guids)
    {
      Assert.Equal(StatusIDs.Accepted, DataServerProvider.GetStatus(_server, guid));
      // The delivery time must lie within one minute of now.
      Assert.True((DateTime.Now - DataServerProvider.GetDateDelivered(_server, guid).Value).TotalMinutes < 1);
      _server.GetField(guid.ToString(), "TransferTicket", out var ticket);
      Assert.StartsWith("et", ticket);
      Assert.Contains(ticket, DataServerProvider.GetProtocol(_server, guid));
      Assert.Contains("erfolgreich angenommen", DataServerProvider.GetProtocol(_server, guid));
    }

    // After a successful send, the outbox is empty, the history lists both GUIDs in Outbox order,
    // and the send list is empty.
    Assert.Empty(_server.GetProminentTaxDataOutboxFieldList());
    Assert.Equal(guids, _server.GetProminentTaxDataHistoryFieldList().Select(e => new Guid(e.Guid)));
    Assert.Empty(SendCaseTransmission.ReadSendCaseList(_server));
  }

  [Fact]
  public void ACaseTheTaxOfficeRejectsEndsErroneousInTheOutboxWithItsErrorProtocol()
  {
    // A null tax number omits the Steuernummer element entirely, and the stored protocol must name
    // that missing element.
    var guid = Outbox(("UStVA", UStVA(steuernummer: null))).Single();

    var rows = Send();

    Assert.Equal(new[] { "Umsatzsteuervoranmeldung 1. Quartal 2024 | Fehlerhaft (610001002): Die Plausibilitätsprüfung hat 1 Fehler gefunden." }, rows);
    Assert.Equal(StatusIDs.SendError, DataServerProvider.GetStatus(_server, guid));
    _server.GetData(DataProviderActionType.Protocol, guid.ToString(), out var protocol, "", out _, ElsterNamespaceVersion.ElsterInternetErklaerungValidierungV11);
    Assert.Contains("Das Element 'Umsatzsteuervoranmeldung/Steuernummer' fehlt", protocol);
    _server.GetField(guid.ToString(), "TransferTicket", out var ticket);
    // A rejected case has an empty transfer ticket and stays in the outbox.
    Assert.Equal("", ticket);
    Assert.Equal(new[] { guid }, _server.GetProminentTaxDataOutboxFieldList().Select(e => new Guid(e.Guid)));
  }

  [Fact]
  public void WhereTheConfigurationSignsACertificateThatCannotSignLeavesTheCaseErroneousAndUnaccepted()
  {
    var guid = Outbox(("UStVA", UStVA())).Single();
    // Nothing ever writes this file, so the configured certificate path does not exist.
    var pfx = Path.Combine(_dataPath, "fehlt.pfx");
    // A second server from the other component library is opened on the same directory to store
    // the signing configuration. It is closed by the using block before _server reads that
    // configuration.
    using (var magpie = Lannetra.Components.Elster.DataProvider.DataServerProvider.GetInitializedDataServer(_dataPath, "LG"))
    {
      magpie.SetData(Lannetra.Components.Elster.DbDeclarations.ElsterDbDeclarations.DataProviderActionType.SetConfig, "", out _, "",
        $"<Zentrale><SendungsLieferant><SignaturPin>{ElsterEncryption.EncryptString("123456")}</SignaturPin><SignaturSavePin>1</SignaturSavePin><Signatur>1</Signatur>" +
        $"<SignaturType>0</SignaturType><HistoryItemList><HistoryItem>{pfx}</HistoryItem></HistoryItemList></SendungsLieferant></Zentrale>", out _, out _);
    }

    // The configuration is read through _server, and IsCertificateUsed is checked before sending
    // so a failure points at the stored settings.
    var config = ConfigDataProvider.Create(_server);
    Assert.True(config.IsCertificateUsed);
    var rows = Send(SendCaseTransmission.GetCertificate(config));

    // The expected message contains the configured path. The status is DataTransferError, not the
    // SendError of a rejected case.
    Assert.Equal(new[] { "Umsatzsteuervoranmeldung 1. Quartal 2024 | Fehlerhaft (610201200): Zertifikatsdatei nicht gefunden: " + pfx + " Bitte senden Sie erneut." }, rows);
    Assert.Equal(StatusIDs.DataTransferError, DataServerProvider.GetStatus(_server, guid));
    _server.GetField(guid.ToString(), "TransferTicket", out var ticket);
    Assert.Equal("", ticket);
  }
}
