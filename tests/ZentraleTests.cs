/*
 * These xUnit tests seed a temporary data directory with a company list and six tax cases written
 * through the data server, then host the outbox and history containers on a form and check their
 * rows, filters, buttons and effects on Elster.sdb. Each test body runs on its own STA thread
 * through Ui, which disposes every open form afterwards. Host shows a container and Pump lets it
 * finish loading. Field and Click reach private fields and handlers by reflection, and Column
 * queries the database file directly. The constructor seeds the data and clears the checker's
 * registry values, and Dispose deletes the directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Lannetra.Components.ElsterInternals.TaxDataAccess.Lstb;
using Lannetra.Components.ElsterUtilities;
using Tallatix.Elster.DataServer;
using Tallatix.Elster.DataServer.LstbStateError;
using Tallatix.Elster.DataServer.Provider;
using Valvavel.Components.ElsterControl20;
using Xunit;

/// <summary>The jobs of the ELSTER-Zentrale on an Elster.sdb written as the programs write it.</summary>
public sealed class ZentraleTests : IDisposable
{
  /// <summary>
  /// Alpha and Beta are listed in ElsterInfo.xml but Gamma is not, so the Gamma case belongs to an
  /// unknown company and the outbox test expects it to be left out.
  /// </summary>
  private const string Alpha = "11111111-1111-1111-1111-111111111111", Beta = "22222222-2222-2222-2222-222222222222", Gamma = "33333333-3333-3333-3333-333333333333";
  private const string Ns = "http://www.elster.de/elsterxml/schema/v11";
  /// <summary>
  /// The transfer header and the first data block return code 0 and the second block returns
  /// another code. The theory maps this to AcceptedWithError, and the constructor stores it as the
  /// protocol of the accepted LStB case.
  /// </summary>
  private const string ProtocolMixed = "<Elster xmlns='" + Ns + "'><TransferHeader><RC><Rueckgabe><Code>0</Code></Rueckgabe></RC></TransferHeader>"
    + "<Nutzdatenblock><NutzdatenHeader><RC><Rueckgabe><Code>0</Code></Rueckgabe></RC></NutzdatenHeader></Nutzdatenblock>"
    + "<Nutzdatenblock><NutzdatenHeader><RC><Rueckgabe><Code>610301202</Code></Rueckgabe></RC></NutzdatenHeader></Nutzdatenblock></Elster>";

  /// <summary>
  /// xUnit creates a new instance for each test, so each test gets its own fresh directory under
  /// the temp path.
  /// </summary>
  private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "zentrale-" + Guid.NewGuid().ToString("N"));
  /// <summary>
  /// One GUID for each seeded case; the tests find rows and database records by these values.
  /// </summary>
  private readonly Guid _error = Guid.NewGuid(), _transferError = Guid.NewGuid(), _unknownCompany = Guid.NewGuid(), _sent = Guid.NewGuid(),
    _lstbErroneous = Guid.NewGuid(), _elstamMay = Guid.NewGuid();
  /// <summary>
  /// Holds the form last created by Host or a test, so a test can dispose it to close its
  /// container.
  /// </summary>
  private Form _form;

  public ZentraleTests()
  {
    // Both checker values are deleted so the LStB state warning starts unnotified and active; the
    // warning test expects a first message box on the first load.
    RegUtil.DeleteValue(Microsoft.Win32.Registry.CurrentUser, @"SOFTWARE\Tallatix\Elektronische Steueranmeldung\Optionen\LstbStateChecker", "Notified");
    RegUtil.DeleteValue(Microsoft.Win32.Registry.CurrentUser, @"SOFTWARE\Tallatix\Elektronische Steueranmeldung\Optionen\LstbStateChecker", "Deactivated");
    Directory.CreateDirectory(_dataPath);
    File.WriteAllText(Path.Combine(_dataPath, "ElsterInfo.xml"), $"<ElsterInfo><Firma><FirmaGuid>{Alpha}</FirmaGuid></Firma><Firma><FirmaGuid>{Beta}</FirmaGuid></Firma></ElsterInfo>");
    File.WriteAllText(Path.Combine(_dataPath, "ElsterInfoFlag.txt"), "1");
    // The date is two days back, in the form yyyyMMddHHmmss, and the outbox test compares the
    // deliver date with DateTime.Now.AddDays(-2).Date.
    var now = DateTime.Now.AddDays(-2).ToString("yyyyMMddHHmmss");
    using (var server = DataServerProvider.GetInitializedDataServer(_dataPath, "LG"))
    {
      // _error and _unknownCompany have SendError, _transferError has DataTransferError, _sent is
      // accepted, and _lstbErroneous is accepted but gets a mixed protocol. The ElstamAn case has
      // year 2024 and code 0 and carries its date only in refDatumAG.
      Write(server, "<ElsterDaten>"
        + Case(_error, "UStVA", "SendError", Alpha, "Alpha GmbH", "Meier", 2025, 2, now)
        + Case(_transferError, "LStA", "DataTransferError", Beta, "Beta KG", "Schulz", 2025, 41, now)
        + Case(_unknownCompany, "UStVA", "SendError", Gamma, "Gamma AG", "Meier", 2025, 1, now)
        + Case(_sent, "UStVA", "Accepted", Alpha, "Alpha GmbH", "Schulz", 2024, 12, "20250110101010")
        + Case(_lstbErroneous, "LStB", "Accepted", Alpha, "Alpha GmbH", "Meier", 2024, 1013112, "20250210101010")
        + Case(_elstamMay, "ElstamAn", "Sent", Beta, "Beta KG", "Schulz", 2024, 0, now,
               "<an:A xmlns:an='http://www.elster.de/elo2/datenuebermittler/ArbeitnehmerAnmeldenRequest'><an:Arbeitnehmer refDatumAG='20240505'/></an:A>")
        + "</ElsterDaten>");
      string scope = "", message = "";
      var code = ErrorCode.NO_ERROR;
      // Attaches ProtocolMixed to the LStB case, which puts that accepted case in the outbox and
      // gives the state checker its one erroneous case.
      server.SetData(DataProviderActionType.Protocol, _lstbErroneous.ToString(), ref scope, "", ProtocolMixed, ref code, ref message);
      // The resend test later reads ScaleOption back from the General table as ";X".
      server.SetData(DataProviderActionType.CentralData, "", ref scope, "", "<Zentrale><Konfiguration><ScaleOption>CONFIG;SINGLE;X</ScaleOption></Konfiguration>"
        + "<SendungsLieferant><Name>Muster</Name><SignaturType>1</SignaturType><Signatur>1</Signatur></SendungsLieferant><SendCase /></Zentrale>", ref code, ref message);
    }
  }

  public void Dispose()
  {
    // An IOException while deleting is swallowed so that cleanup does not fail a test; other
    // exception types still propagate.
    try { Directory.Delete(_dataPath, true); } catch (IOException) { }
  }

  /// <summary>
  /// Builds one Steuerdaten element and uses the delivered value for both DateSupplied and
  /// DateDelivered. FirmaId is the first three characters of firma, so a shorter name makes
  /// Substring throw. Without realData, the case gets an Elster element holding only a
  /// Steuernummer.
  /// </summary>
  private static string Case(Guid guid, string type, string status, string company, string firma, string user, int year, int code, string delivered, string realData = null) =>
    $@"<Steuerdaten><GUID>{guid}</GUID><Verwaltung><Konfiguration><PgmID>LG</PgmID></Konfiguration><Parameter><Preview>N</Preview></Parameter>
      <LX_Elsa><FirmaId>{firma.Substring(0, 3)}</FirmaId><FirmaGuid>{company}</FirmaGuid><Firma1>{firma}</Firma1></LX_Elsa>
      <KorbInfo><Status>{status}</Status><TaxType>{type}</TaxType><Year>{year}</Year><Code>{code}</Code><DateSupplied>{delivered}</DateSupplied><DateDelivered>{delivered}</DateDelivered><UserIDAuthor>{user}</UserIDAuthor></KorbInfo>
      </Verwaltung><RealData>{realData ?? "<Elster xmlns='" + Ns + "'><Steuernummer>9198012345678</Steuernummer></Elster>"}</RealData></Steuerdaten>";

  private static void Write(IElsterDataServer server, string xml)
  {
    string guids = null, message = null;
    var code = ErrorCode.NO_ERROR;
    // Writes the whole ElsterDaten document in one call, and the assertion fails the constructor
    // if the server reports any error code.
    server.SetData(DataProviderActionType.DataProviderSetDEI, "", ref guids, "", xml, ref code, ref message);
    Assert.Equal(ErrorCode.NO_ERROR, code);
  }

  /// <summary>
  /// The form is shown before the data path and app id are set. Then history or outbox is
  /// requested, and Pump gives the asynchronous load time before the container is returned.
  /// </summary>
  private T Host<T>(T container, bool history = false) where T : UserControl, IElsterContainer20
  {
    _form = new Form { ClientSize = new System.Drawing.Size(1000, 600) };
    container.Dock = DockStyle.Fill;
    _form.Controls.Add(container);
    _form.Show();
    container.SetDataPath(_dataPath);
    container.SetAppId("LG");
    if (history) container.ShowHistory(); else container.ShowOutbox();
    Pump();
    return container;
  }

  private static void Pump()
  {
    // 150 rounds of DoEvents with a 20 ms sleep pump messages for about three seconds.
    for (var i = 0; i < 150; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
  }

  /// <summary>Runs the body on a thread of its own, so the controls pump only their own messages.</summary>
  private static void Ui(Action body)
  {
    Exception failure = null;
    var thread = new System.Threading.Thread(() =>
    {
      try { body(); }
      catch (Exception e) { failure = e; }
      finally { foreach (var form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose(); }
    });
    // WinForms controls need a single-threaded apartment.
    thread.SetApartmentState(System.Threading.ApartmentState.STA);
    thread.Start();
    thread.Join();
    // ExceptionDispatchInfo rethrows the body's exception with its original stack trace, so the
    // failing assertion is reported as if thrown here.
    if (failure != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
  }

  /// <summary>
  /// GetField returns null for an unknown name, which then ends in a NullReferenceException instead
  /// of a clear message.
  /// </summary>
  private static T Field<T>(object owner, string name) =>
    (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

  /// <summary>
  /// Calls the private event handler directly with a null sender, the way a button click would.
  /// </summary>
  private static void Click(object control, string handler) =>
    control.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { null, EventArgs.Empty });

  private AusgangskorbControl Outbox() => Field<AusgangskorbControl>(Host(new ElsterContainer()), "ausgangskorbControl");

  /// <summary>
  /// Returns the first column of every row, joined by commas, or an empty string when there are no
  /// rows. Because ExecuteReader also runs DDL, one test uses Column to create a trigger.
  /// </summary>
  private string Column(string sql)
  {
    using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(_dataPath, "Elster.sdb")))
    {
      connection.Open();
      using (var command = new System.Data.SQLite.SQLiteCommand(sql, connection))
        return string.Join(",", ReadAll(command.ExecuteReader()));
    }
  }

  private static System.Collections.Generic.IEnumerable<string> ReadAll(System.Data.IDataReader reader)
  {
    // The iterator disposes the reader once enumeration ends, and string.Join enumerates fully
    // before the command and connection are disposed.
    using (reader) while (reader.Read()) yield return Convert.ToString(reader.GetValue(0));
  }

  /// <summary>A program beside the components that notes its command line (stands for ElsterConfig.exe / LxElster.exe).</summary>
  private static string FakeProgram(string name)
  {
    // Puts the script into the component's program path, where the component looks for the
    // program.
    var path = Path.Combine(Helper.GetElsterProgPath(), name);
    var args = path + ".args";
    // Removes an older argument file, so a missing file shows that the program was not started.
    File.Delete(args);
    // The script writes its arguments into the .args file; making it executable through chmod
    // needs a system with sh and chmod.
    File.WriteAllText(path, "#!/bin/sh\necho \"$@\" > '" + args + "'\n");
    System.Diagnostics.Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
    return args;
  }

  [Fact]
  public void OutboxListsOpenAndErroneousCasesOfKnownCompaniesAndFiltersNarrowIt()
  {
    Ui(() =>
    {
      var list = Outbox().EcObject;

      var rows = list.VisibleRows.ToList();
      // Both sides are sorted, so row order does not matter; the accepted _sent case and the Gamma
      // case are absent.
      Assert.Equal(new[] { _error, _lstbErroneous, _transferError }.OrderBy(g => g), rows.Select(r => r.Guid).OrderBy(g => g));
      var error = rows.Single(r => r.Guid == _error);
      Assert.Equal(new object[] { "Umsatzsteuervoranmeldung", (int)StatusIDs.SendError, "Alpha GmbH", "Meier", "Anzeigen" },
                   new object[] { error.TaxTypeText, error.StatusID, error.Company, error.User, error.ActionType });
      Assert.Equal(2, error.Period.Month);
      Assert.Equal(DateTime.Now.AddDays(-2).Date, error.DeliverDate.Date);

      // Choosing a company leaves only its cases visible, and "Alle" restores the full list.
      list.comboCompany.SelectedItem = "Beta KG";
      Assert.Equal(new[] { _transferError }, list.VisibleRows.Select(r => r.Guid));
      list.comboCompany.SelectedItem = "Alle";
    });
  }

  [Fact]
  public void HistoryListsTheSentCasesWithTheirPeriods()
  {
    Ui(() =>
    {
      var list = Field<HistoryControl>(Host(new ElsterContainer(), true), "historyControl").EcObject;

      var rows = list.VisibleRows.ToList();
      // The history holds the accepted case, the LStB case and the ElstamAn case, and leaves out
      // both send errors and the transfer error.
      Assert.Equal(new[] { _sent, _lstbErroneous, _elstamMay }.OrderBy(g => g), rows.Select(r => r.Guid).OrderBy(g => g));
      var elstam = rows.Single(r => r.Guid == _elstamMay).Period;
      // The period comes from refDatumAG 20240505, so it is year 2024 and month 5, even though the
      // case has code 0.
      Assert.Equal(new[] { 2024, 5 }, new[] { elstam.Year, elstam.Month });
    });
  }

  [Fact]
  public void DeleteRemovesErroneousCasesHidesAcceptedLstbAndDisablesTheButton()
  {
    Ui(() =>
    {
      var outbox = Outbox();
      var list = outbox.EcObject;
      // The button starts enabled because erroneous cases are present.
      Assert.True(Field<Button>(outbox, "buttonDelete").Enabled);

      // The button's loop after its confirmation: erroneous cases are deleted, accepted LStB hidden.
      foreach (var row in list.GetStatusGuids(StatusIDs.Invalid)) list.DeleteOrHideTaxCaseInOutbox(row, false);
      foreach (var row in list.GetStatusGuids(StatusIDs.AnnualTaxReturnRejected)) list.DeleteOrHideTaxCaseInOutbox(row, true);
      // After the loop, only _transferError is left visible, so recomputing the button state
      // disables it.
      outbox.EnableButtonDelete();

      // The deleted case no longer has a TaxData row, while the hidden LStB case keeps its row
      // with ReserveFlag1 set to 1.
      Assert.Equal("", Column($"SELECT Guid FROM TaxData WHERE Guid = '{_error}'"));
      Assert.Equal("1", Column($"SELECT ReserveFlag1 FROM TaxData WHERE Guid = '{_lstbErroneous}'"));
      Assert.Equal(new[] { _transferError }, list.VisibleRows.Select(r => r.Guid));
      Assert.False(Field<Button>(outbox, "buttonDelete").Enabled);
    });
  }

  [Fact]
  public void ConfigureStartsElsterConfigWithAppIdAndDataPath()
  {
    Ui(() =>
    {
      // The script is placed before the click, so the handler finds it when starting the program.
      var args = FakeProgram("ElsterConfig.exe");
      Click(Outbox(), "buttonconfig_Click");

      Assert.StartsWith($"/appid:LG /datapath:{_dataPath}", File.ReadAllText(args).Trim());
    });
  }

  [Fact]
  public void ResendWritesTheSelectedCaseIntoSendCaseAndStartsTheTransmission()
  {
    Ui(() =>
    {
      Options.UserDidReadEricDataProtection = true;
      var args = FakeProgram("LxElster.exe");
      var outbox = Outbox();
      var grid = outbox.EcObject.grid;
      grid.ClearSelection();
      // Selects exactly the grid row whose bound data row has the transfer error's GUID.
      grid.Rows.Cast<DataGridViewRow>().Single(r => ((ElsterDataSet.ElsterDatenRow)((System.Data.DataRowView)r.DataBoundItem).Row).Guid == _transferError).Selected = true;

      Click(outbox, "buttonsend_Click");

      // After the click, SendCases holds only the selected case, and ScaleOption in General has
      // changed from the seeded value.
      Assert.Equal(_transferError.ToString(), Column("SELECT Guid FROM SendCases"));
      Assert.Equal(";X", Column("SELECT ScaleOption FROM General"));
      Assert.StartsWith("/appid:LG /datapath:" + _dataPath, File.ReadAllText(args).Trim());
    });
  }

  [Fact]
  public void ResendStartsNoTransmissionWhenTheSendListIsNotSaved()
  {
    Ui(() =>
    {
      Options.UserDidReadEricDataProtection = true;
      var args = FakeProgram("LxElster.exe");
      // The trigger aborts every insert into SendCases, so saving the send list fails.
      Column("CREATE TRIGGER refuse BEFORE INSERT ON SendCases BEGIN SELECT RAISE(ABORT, 'voll'); END");
      var outbox = Outbox();
      var messages = 0;
      // A WinForms timer on this thread keeps ticking while the handler's modal message box pumps
      // messages. It clicks the first button of the last visible form other than the host and
      // counts each click.
      var answer = new Timer { Interval = 300 };
      answer.Tick += (sender, e) =>
      {
        var ok = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != _form && f.Visible)?.Controls.OfType<Button>().FirstOrDefault();
        if (ok != null)
        {
          messages++;
          ok.PerformClick();
        }
      };
      answer.Start();

      Click(outbox, "buttonsend_Click");
      answer.Stop();

      // Exactly one message was confirmed, and no argument file exists because the program was
      // never started.
      Assert.Equal(1, messages);
      Assert.False(File.Exists(args));
    });
  }

  [Fact]
  public void ContainerThatFailsToLoadOrIsNeverShownEndsItsLoadingStateAndCloses()
  {
    Ui(() =>
    {
      Options.SilentDbUpdate = 0;
      // A data path that is a file: the data server cannot be opened.
      var file = Path.Combine(_dataPath, "keinOrdner");
      // An empty file serves as the data path, so opening the data server from it fails.
      File.WriteAllText(file, "");
      var failing = new ElsterContainer();
      var neverShown = new ElsterContainer();
      _form = new Form();
      _form.Controls.Add(failing);
      _form.Controls.Add(neverShown);
      _form.Show();
      failing.SetDataPath(file);
      failing.SetAppId("LG");
      neverShown.SetAppId("LG");

      // After the failed load, the outbox control is enabled again and the wait cursor is off.
      Assert.ThrowsAny<IOException>(() => failing.ShowOutbox());
      Assert.True(Field<AusgangskorbControl>(failing, "ausgangskorbControl").Enabled);
      Assert.False(failing.UseWaitCursor);

      // Closing the window releases both, though neither has loaded its lists.
      Exception thrown = null;
      // Exceptions raised during disposal and routed to ThreadException are recorded here instead
      // of failing silently.
      System.Threading.ThreadExceptionEventHandler noted = (sender, e) => thrown = e.Exception;
      Application.ThreadException += noted;
      try { _form.Dispose(); }
      finally { Application.ThreadException -= noted; }
      Assert.Null(thrown);
    });
  }

  [Fact]
  public void TabContainerShownAgainReleasesTheDataServerOfTheShowBefore()
  {
    Ui(() =>
    {
      var container = Host(new ElsterTabContainer());
      // Keeps the server of the first show so it can be checked after the container is shown
      // again.
      var first = Field<IElsterDataServer>(container, "_dataServer");

      container.ShowOutbox();
      Pump();

      Assert.NotSame(first, Field<IElsterDataServer>(container, "_dataServer"));
      // Using the earlier server now throws InvalidOperationException, which shows that the second
      // show released it.
      Assert.Throws<InvalidOperationException>(() => first.GetField(_error.ToString(), "Status", out _));
    });
  }

  [Fact]
  public void LstbStateWarningIsNotifiedOnceThenHintedUntilTurnedOff()
  {
    Ui(() =>
    {
      // With the registry values cleared, the first load shows the warning box once; it is
      // disposed before the host closes.
      Outbox();
      Assert.Single(Application.OpenForms.OfType<LstbStateErrorMessageBox>()).Dispose();
      _form.Dispose();

      // The second load shows the box again, this time with a checkbox that has text.
      Outbox();
      var hint = Application.OpenForms.OfType<LstbStateErrorMessageBox>().Single();
      Assert.NotEmpty(Field<CheckBox>(hint, "_checkBox").Text);

      using (var server = DataServerProvider.GetInitializedDataServer(_dataPath, "LG"))
      {
        var checker = new LstbStateChecker(server);
        // Of all seeded cases, only the accepted LStB case with the mixed protocol counts as
        // erroneous.
        Assert.Equal(new[] { _lstbErroneous }, checker.CheckErroneousCases().Select(c => c.Guid));
        Assert.False(checker.CheckTaxCases());
        // Once deactivated, the checker no longer needs to show its message.
        checker.DeactivateChecker();
        Assert.False(checker.NeedToShowMessage);
      }
    });
  }

  [Fact]
  public void LoadingTimesAreSavedWhenTheContainerCloses()
  {
    Ui(() =>
    {
      // The static store path is redirected into the test directory and restored in finally, so
      // other tests keep the old path.
      var path = Statistics.StorePath;
      Statistics.StorePath = Path.Combine(_dataPath, "statistics.xml");
      try
      {
        Outbox();
        _form.Dispose();

        var statistics = Statistics.Load();
        Assert.NotEmpty(statistics.LoadingTimeInitElsterDb);
        Assert.NotEmpty(statistics.LoadingTimeSdbContentForOutbox);
        Assert.True(statistics.HasMatchingAppId(Valvavel.Components.ElsterControl20.ApplicationId.LOHN_GEHALT));
      }
      finally
      {
        Statistics.StorePath = path;
      }
    });
  }

  [Fact]
  public void SilentDatabaseUpdateRunsWhenTheOutboxLoads()
  {
    Ui(() =>
    {
      // Stores a database volume of 100 MB under the service settings key, and SilentDbUpdate is
      // reset to -1 before the outbox loads.
      using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Lannetra.Components.ElsterService.DataServiceClient.SettingsKey))
        key.SetValue("ElsterServiceInfo_DatabaseVolumeInMb", "100");
      Options.SilentDbUpdate = -1;

      Outbox();

      // After one outbox load, the option has changed from -1 to 1.
      Assert.Equal(1, Options.SilentDbUpdate);
    });
  }

  [Theory]
  [InlineData("<Elster xmlns='" + Ns + "'><TransferHeader><RC><Rueckgabe><Code>0</Code></Rueckgabe></RC></TransferHeader></Elster>", LstbProtocolState.Accepted)]
  [InlineData(ProtocolMixed, LstbProtocolState.AcceptedWithError)]
  [InlineData("<Elster><TransferHeader><RC><Rueckgabe><Code>0</Code></Rueckgabe></RC></TransferHeader><FehlerRegelpruefung/></Elster>", LstbProtocolState.SendError)]
  [InlineData("<Elster><TransferHeader><RC><Rueckgabe><Code>610301200</Code></Rueckgabe></RC></TransferHeader></Elster>", LstbProtocolState.DataTransferError)]
  public void LstbProtocolStateComesFromTheReturnCodes(string protocol, LstbProtocolState state)
  {
    // Each protocol must parse as given and valid, and its state must follow from its return codes
    // or from the FehlerRegelpruefung element.
    var repairer = LstbProtocolStateRepairer.Create(protocol);
    Assert.True(repairer.ProtocolIsGivenAndValid);
    Assert.Equal(state, repairer.Protocol.State);
  }

  [Fact]
  public void UnreadableProtocolIsCorruptedAndAnEmptyOneNotGiven()
  {
    // Truncated XML counts as corrupted, while an empty string counts as neither corrupted nor
    // given.
    Assert.True(LstbProtocolStateRepairer.Create("<Elster><TransferHeader>").ProtocolIsCorrupted);
    var none = LstbProtocolStateRepairer.Create("");
    Assert.False(none.ProtocolIsCorrupted || none.ProtocolIsGivenAndValid);
  }
}
