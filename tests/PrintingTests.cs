/*
 * Drives print preview, protocol display and PDF export against a database filled in the
 * constructor through the old data server. It holds five UStVA cases: unsent, failing the
 * plausibility check, accepted with a protocol, rejected with an error protocol, and accepted with
 * a stored PDF protocol. Shown hooks Application.Idle so that, while the call under test is
 * showing a ContentDialog, the dialog's header, field list and notes are read and the dialog is
 * closed, letting the call return. RowAction calls ElsterControl's private OnRowAction through
 * reflection to take the same path as an action on a list row.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lannetra.Components.Elster.Transmission.Dialog;
using Lannetra.Components.ElsterUiLibrary;
using PdfSharp.Pdf.IO;
using Tallatix.Elster.DataServer;
using Tallatix.Elster.DataServer.Provider;
using Valvavel.Components.ElsterControl20;
using Xunit;

/// <summary>Print preview, protocols and PDF on an Elster.sdb written through the old data server.</summary>
public sealed class PrintingTests : IDisposable
{
  private const string Ns = "http://www.elster.de/elsterxml/schema/v11";
  private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "printing-" + Guid.NewGuid().ToString("N"));
  /// <summary>
  /// One GUID per stored case; each fact picks the case whose state it needs.
  /// </summary>
  private readonly Guid _unsent = Guid.NewGuid(), _implausible = Guid.NewGuid(), _accepted = Guid.NewGuid(), _rejected = Guid.NewGuid(), _withPdf = Guid.NewGuid();
  /// <summary>
  /// A few ASCII bytes with a PDF header and end marker. They are stored as Base64 in the
  /// PdfProtocol field and later compared byte for byte with the file written for the viewer.
  /// </summary>
  private readonly byte[] _pdf = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4\n%stored protocol\n%%EOF\n");

  public PrintingTests()
  {
    // This server is disposed when the constructor ends. The tests either open their own server or
    // go through components that take the data path.
    using (var server = DataServerProvider.GetInitializedDataServer(_dataPath, "LG"))
    {
      string scope = "", message = "";
      var code = ErrorCode.NO_ERROR;
      // SendingTests.UStVA builds each RealData. steuernummer null produces the case that fails
      // the check, and each zeitraum value sets the period shown in that case's fields.
      server.SetData(DataProviderActionType.DataProviderSetDEI, "", ref scope, "", "<ElsterDaten>"
        + Case(_unsent, "PreviewOnly", "", SendingTests.UStVA())
        + Case(_implausible, "PreviewOnly", "", SendingTests.UStVA(steuernummer: null))
        + Case(_accepted, "Accepted", "20250310101500", SendingTests.UStVA(zeitraum: "02"))
        + Case(_rejected, "SendError", "20250311111500", SendingTests.UStVA(zeitraum: "13"))
        + Case(_withPdf, "Accepted", "20250312121500", SendingTests.UStVA(zeitraum: "03")) + "</ElsterDaten>", ref code, ref message);
      Assert.Equal(ErrorCode.NO_ERROR, code);
      // The accepted case gets code 0 with a transfer ticket; the rejected case gets a non-zero
      // code, for which Protocol adds an error text.
      server.SetData(DataProviderActionType.Protocol, _accepted.ToString(), ref scope, "", Protocol("0", "<TransferTicket>et0815</TransferTicket>"), ref code, ref message);
      server.SetData(DataProviderActionType.Protocol, _rejected.ToString(), ref scope, "", Protocol("610001002", ""), ref code, ref message);
      // The PDF goes in as a Base64 string because fields are set as text.
      server.SetSingleTaxDataField(_withPdf.ToString(), "PdfProtocol", Convert.ToBase64String(_pdf), out code, out message);
    }
  }

  public void Dispose()
  {
    // An IOException while deleting leaves the folder behind instead of failing the test.
    try { Directory.Delete(_dataPath, true); } catch (IOException) { }
  }

  /// <summary>
  /// A shorter Steuerdaten than TaxCase, with fixed UStVA type, year 2025 and firm Alp, plus a
  /// DateDelivered that the dialogs show in their header.
  /// </summary>
  private static string Case(Guid guid, string status, string delivered, string realData) =>
    $@"<Steuerdaten><GUID>{guid}</GUID><Verwaltung><Konfiguration><PgmID>LG</PgmID><Materialnummer>M1</Materialnummer></Konfiguration><Parameter><Preview>N</Preview></Parameter>
      <LX_Elsa><FirmaId>Alp</FirmaId><Firma1>Alpha GmbH</Firma1></LX_Elsa><KorbInfo><Status>{status}</Status><TaxType>UStVA</TaxType><Year>2025</Year><Code>1</Code>
      <DateSupplied>20250301080000</DateSupplied><DateDelivered>{delivered}</DateDelivered></KorbInfo></Verwaltung><RealData>{realData}</RealData></Steuerdaten>";

  /// <summary>
  /// The FehlerRegelpruefung text is appended only for a code other than "0", so an accepted
  /// protocol carries just its ticket.
  /// </summary>
  private static string Protocol(string code, string ticket) =>
    $"<Elster xmlns='{Ns}'><TransferHeader>{ticket}<RC><Rueckgabe><Code>{code}</Code></Rueckgabe></RC></TransferHeader>"
    + (code == "0" ? "" : "<FehlerRegelpruefung><Text>Der Zeitraum muss ein Monat sein</Text></FehlerRegelpruefung>") + "</Elster>";

  /// <summary>
  /// An owner window with a zero handle, for calls that require an IWin32Window but no real parent.
  /// </summary>
  private sealed class NoOwner : IWin32Window
  {
    public IntPtr Handle => IntPtr.Zero;
  }

  /// <summary>What the content dialog that show opens shows: header, fields, notes (errors and protocol); the dialog is closed.</summary>
  private static (string Header, string Fields, string Notes, ContentDialog Dialog) Shown(Action show)
  {
    (string, string, string, ContentDialog) seen = default;
    // Runs on every idle of the message loop and returns early until a visible ContentDialog
    // exists.
    EventHandler idle = (s, e) =>
    {
      var dialog = Application.OpenForms.OfType<ContentDialog>().FirstOrDefault(f => f.Visible);
      if (dialog == null) return;
      // The dialog must hold exactly one TextBox, one Label and one ListView, otherwise Single
      // throws. Fields become path=value lines taken from the first sub-item, and hidden notes
      // count as empty.
      var notes = dialog.Controls.OfType<TextBox>().Single();
      seen = (dialog.Controls.OfType<Label>().Single().Text,
              string.Join("\n", dialog.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text + "=" + i.SubItems[1].Text)),
              notes.Visible ? notes.Text : "", dialog);
      dialog.Close();
    };
    // The handler is removed in finally, so a failing call leaves no hook behind for the next
    // test.
    Application.Idle += idle;
    try { show(); }
    finally { Application.Idle -= idle; }
    // A null dialog means nothing was shown while the call ran.
    Assert.NotNull(seen.Item4);
    return seen;
  }

  /// <summary>Clicks the row action of a list row of the case, as the list of the ELSTER-Zentrale does.</summary>
  private void RowAction(Guid guid, StatusIDs status, string action)
  {
    // The control is pointed at the prepared database. The row needs only Guid and StatusID for
    // the action.
    var list = new ElsterControl(true) { DataPath = _dataPath, AppId = "LG" };
    var row = new ElsterDataSet().ElsterDaten.NewElsterDatenRow();
    row.Guid = guid;
    row.StatusID = (int)status;
    // OnRowAction is non-public and is therefore invoked through reflection. The tests pass
    // Vorschau, Details or Anzeigen as the action.
    typeof(ElsterControl).GetMethod("OnRowAction", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { row, action });
  }

  [Fact]
  public void PreviewOfAnUnsentCaseShowsItsFieldsWithoutErrors()
  {
    var shown = Shown(() => RowAction(_unsent, StatusIDs.PreviewOnly, "Vorschau"));
    // The header combines the tax type name, the year and the preview marker.
    Assert.Equal("Umsatzsteuervoranmeldung 2025  (Vorschau)", shown.Header);
    Assert.Contains("Umsatzsteuervoranmeldung/Steuernummer=9198012345678", shown.Fields);
    Assert.Equal("", shown.Notes);
  }

  [Fact]
  public void PreviewOfDataTheCheckRejectsShowsItsErrorLines()
  {
    var shown = Shown(() => new CPrintPreview { AppId = "LG", DataPath = _dataPath }.PrintPreview(_implausible.ToString(), IntPtr.Zero));
    Assert.Contains("Die Plausibilitätsprüfung des ELSTER-Moduls meldet folgende Fehler:", shown.Notes);
    Assert.Contains("• Umsatzsteuervoranmeldung/Steuernummer, Das Element 'Umsatzsteuervoranmeldung/Steuernummer' fehlt oder ist leer.", shown.Notes);
  }

  [Fact]
  public void SentCaseShowsItsDataWithItsProtocol()
  {
    var shown = Shown(() => RowAction(_accepted, StatusIDs.Accepted, "Details"));
    // The header ends with the case's DateDelivered stamp shown as dd.MM.yyyy HH:mm, without
    // seconds.
    Assert.EndsWith("vom 10.03.2025 10:15", shown.Header);
    Assert.Contains("Umsatzsteuervoranmeldung/Zeitraum=02", shown.Fields);
    Assert.Contains("TransferHeader/TransferTicket: et0815", shown.Notes);
  }

  [Fact]
  public void RejectedCaseShowsItsErrorProtocolDatedByItsDelivery()
  {
    var shown = Shown(() => RowAction(_rejected, StatusIDs.SendError, "Anzeigen"));
    Assert.Equal("Umsatzsteuervoranmeldung  (Original)  vom 11.03.2025 11:15", shown.Header);
    Assert.Contains("Umsatzsteuervoranmeldung/Zeitraum=13", shown.Fields);
    Assert.Contains("FehlerRegelpruefung/Text: Der Zeitraum muss ein Monat sein", shown.Notes);
  }

  [Fact]
  public void StoredPdfProtocolIsWrittenForTheViewerAndTheDialogSaysWhereWithoutOne()
  {
    var shown = Shown(() => ProtocolViewProvider.ShowTransmissionProtocol(new NoOwner(), _dataPath, "LG", _withPdf));
    // The notes line starting with "PDF-Protokoll: " gives the path of the file the stored PDF was
    // written to, and exactly one such line is expected.
    var pdfFile = shown.Notes.Split('\n').Single(line => line.StartsWith("PDF-Protokoll: ")).Substring("PDF-Protokoll: ".Length).Trim();
    Assert.Equal(_pdf, File.ReadAllBytes(pdfFile));
  }

  [Fact]
  public void LstbPrintPreviewOfTheHostShowsTheCertificate()
  {
    var xml = "<Elster xmlns='" + Ns + "'><TransferHeader><DatenArt>LStB</DatenArt></TransferHeader><DatenTeil><Nutzdatenblock><Nutzdaten>"
      + "<Lohnsteuerbescheinigung xmlns='http://finkonsens.de/rms/elo/lstb/v202402'><Arbeitnehmer><Name>Mustermann</Name></Arbeitnehmer></Lohnsteuerbescheinigung>"
      + "</Nutzdaten></Nutzdatenblock></DatenTeil></Elster>";
    var shown = Shown(() => new CPrintPreview { AppId = "LG", DataPath = _dataPath }.PrintPreviewLstB(xml, IntPtr.Zero));
    // This certificate has no Dauer, and the header shows the current year.
    Assert.StartsWith("Lohnsteuerbescheinigung " + DateTime.Now.Year + "  (Vorschau)", shown.Header);
    Assert.Equal("Lohnsteuerbescheinigung/Arbeitnehmer/Name=Mustermann", shown.Fields);
  }

  [Fact]
  public void LstbPrintPreviewIsHeadedWithTheYearOfTheCertificatesDauer()
  {
    var xml = "<Elster xmlns='" + Ns + "'><DatenTeil><Nutzdatenblock><Nutzdaten><Lohnsteuerbescheinigung xmlns='http://finkonsens.de/rms/elo/lstb/v202501'>"
      + "<Dauer>20250101-20251231</Dauer></Lohnsteuerbescheinigung></Nutzdaten></Nutzdatenblock></DatenTeil></Elster>";
    var shown = Shown(() => new CPrintPreview { AppId = "LG", DataPath = _dataPath }.PrintPreviewLstB(xml, IntPtr.Zero));
    // Here the header year comes from the certificate's Dauer element.
    Assert.StartsWith("Lohnsteuerbescheinigung 2025  (Vorschau)", shown.Header);
  }

  [Fact]
  public void EmployerOfAPayrollCertificateIsFoundUnderTheNamespaceOfItsYearAndType()
  {
    // The certificate namespace is built from the current year with suffix 02, so the employer is
    // looked up under the namespace of the current year.
    var xml = "<ElsterDaten><Steuerdaten><Verwaltung><LX_Elsa><FirmaId>7</FirmaId></LX_Elsa></Verwaltung><RealData><Elster xmlns='" + Ns + "'><DatenTeil><Nutzdatenblock><Nutzdaten>"
      + $"<Lohnsteuerbescheinigung xmlns='http://finkonsens.de/rms/elo/lstb/v{DateTime.Now.Year}02'><Besteuerungsgrundlagen><Arbeitgeber><ArbGName>Muster GmbH</ArbGName></Arbeitgeber></Besteuerungsgrundlagen></Lohnsteuerbescheinigung>"
      + "</Nutzdaten></Nutzdatenblock></DatenTeil></Elster></RealData></Steuerdaten></ElsterDaten>";

    // A PrintManager built with null reads the company id from LX_Elsa/FirmaId and the name from
    // the certificate's ArbGName.
    new PrintManager(null).GetCompanyIdName(xml, TaxType.BdW, out var companyId, out var companyName);

    Assert.Equal("7", companyId);
    Assert.Equal("Muster GmbH", companyName);
  }

  [Fact]
  public void PdfExportWritesAReadablePdfOfTheCase()
  {
    var file = Path.Combine(_dataPath, "export.pdf");
    // ExportPdf gets its own server because the constructor's server has been disposed. The PDF's
    // Title metadata must name the tax type.
    using (var server = DataServerProvider.GetInitializedDataServer(_dataPath, "LG"))
      Assert.True(new PrintManager(null).ExportPdf(_accepted.ToString(), file, TaxType.Ustva, PrintActionType.Original, server));
    using (var pdf = PdfReader.Open(file, PdfDocumentOpenMode.Import))
      Assert.Equal("Umsatzsteuervoranmeldung", pdf.Info.Title);
  }
}
