/*
 * The ELSTER tab container is exercised in a window against a freshly seeded Elster.sdb in
 * ProAppDataPath. The constructor clears two checker registry values and deletes the database
 * file. It then seeds seven cases that vary by status, tax type, company and date, and stores a
 * protocol for the LStB case. Host wires the host events, which append to _events, then shows the
 * container in a form and pumps messages so it loads. Every test runs through Ui on a thread of
 * its own. Field reads private controls by name through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lannetra.Components.Elster.DbDeclarations;
using Lannetra.Components.ElsterUtilities;
using Tallatix.Components.ElsterControl;
using Tallatix.Elster.DataServer;
using Tallatix.Elster.DataServer.LstbStateError;
using Tallatix.Elster.DataServer.Provider;
using Xunit;

/// <summary>The jobs of the Tallatix ELSTER-Zentrale in a host like examples/ElsterHost, on the Elster.sdb it opens by itself.</summary>
public sealed class TallatixTabContainerTests
{
  /// <summary>
  /// Host makes only Alpha active by default, so the Beta cases must appear in neither the outbox
  /// nor the history.
  /// </summary>
  private const string Alpha = "11111111-1111-1111-1111-111111111111", Beta = "22222222-2222-2222-2222-222222222222";
  /// <summary>
  /// This protocol is stored for the _lstb case. The load test expects that case in the outbox and
  /// exactly one LStB notification box.
  /// </summary>
  private const string ProtocolRejected = "<Elster xmlns='http://www.elster.de/elsterxml/schema/v11'><TransferHeader><RC><Rueckgabe><Code>0</Code></Rueckgabe></RC></TransferHeader>"
    + "<Nutzdatenblock><NutzdatenHeader><RC><Rueckgabe><Code>610301202</Code></Rueckgabe></RC></NutzdatenHeader></Nutzdatenblock></Elster>";

  /// <summary>
  /// Seven cases, named by their status or role; _old is dated 2010 and _preview is a preview-only
  /// case.
  /// </summary>
  private readonly Guid _errorAlpha = Guid.NewGuid(), _errorBeta = Guid.NewGuid(), _preview = Guid.NewGuid(), _lstb = Guid.NewGuid(),
    _sentAlpha = Guid.NewGuid(), _sentBeta = Guid.NewGuid(), _old = Guid.NewGuid();
  /// <summary>
  /// Holds host events in the order the container raised them.
  /// </summary>
  private readonly List<string> _events = new List<string>();

  public TallatixTabContainerTests()
  {
    // Values left by earlier runs are removed so the notification can appear again.
    const string checkerKey = @"SOFTWARE\Tallatix\Elektronische Steueranmeldung\Optionen\LstbStateChecker";
    RegUtil.DeleteValue(Microsoft.Win32.Registry.CurrentUser, checkerKey, "Notified");
    RegUtil.DeleteValue(Microsoft.Win32.Registry.CurrentUser, checkerKey, "Deactivated");
    // File.Delete does nothing when the file is absent, so a first run also works.
    File.Delete(Path.Combine(ElsterDbDeclarations.ProAppDataPath, "Elster.sdb"));
    using (var server = DataServerProvider.GetInitializedDataServer(ElsterDbDeclarations.ProAppDataPath, ""))
    {
      string scope = null, message = null;
      var code = ErrorCode.NO_ERROR;
      server.SetData(DataProviderActionType.DataProviderSetDEI, "", ref scope, "", "<ElsterDaten>"
        + Case(_errorAlpha, "UStVA", "SendError", Alpha, "20240305101112") + Case(_errorBeta, "UStVA", "SendError", Beta, "20240306101112")
        + Case(_preview, "LStA", "PreviewOnly", Alpha, "20240307101112") + Case(_lstb, "LStB", "Accepted", Alpha, "20240308101112")
        + Case(_sentAlpha, "UStVA", "Sent", Alpha, "20240201101112") + Case(_sentBeta, "UStVA", "Sent", Beta, "20240202101112")
        + Case(_old, "UStVA", "Sent", Alpha, "20100202101112") + "</ElsterDaten>", ref code, ref message);
      Assert.Equal(ErrorCode.NO_ERROR, code);
      // The protocol is written after the cases, so the _lstb case already exists when it arrives.
      server.SetData(DataProviderActionType.Protocol, _lstb.ToString(), ref scope, "", ProtocolRejected, ref code, ref message);
    }
  }

  /// <summary>
  /// Preview is "J" only for PreviewOnly and "N" otherwise. Year is the first four characters of
  /// supplied, so "20240305101112" gives "2024". Firma1 is "Firma " plus the first four characters
  /// of the company GUID, for example "Firma 1111". DateSupplied and DateDelivered are both set to
  /// supplied.
  /// </summary>
  private static string Case(Guid guid, string type, string status, string company, string supplied) =>
    $@"<Steuerdaten><GUID>{guid}</GUID><Verwaltung><Konfiguration><PgmID>RT</PgmID></Konfiguration><Parameter><Preview>{(status == "PreviewOnly" ? "J" : "N")}</Preview></Parameter>
      <LX_Elsa><FirmaId>7</FirmaId><FirmaGuid>{company}</FirmaGuid><Firma1>Firma {company.Substring(0, 4)}</Firma1></LX_Elsa>
      <KorbInfo><Status>{status}</Status><TaxType>{type}</TaxType><Year>{supplied.Substring(0, 4)}</Year><Code>1</Code><DateSupplied>{supplied}</DateSupplied><DateDelivered>{supplied}</DateDelivered></KorbInfo>
      </Verwaltung><RealData><Elster xmlns='http://www.elster.de/elsterxml/schema/v11'><Steuernummer>9198012345678</Steuernummer></Elster></RealData></Steuerdaten>";

  /// <summary>The container in a window, with the host's answers of examples/ElsterHost; it loads by itself when shown.</summary>
  private ElsterTabContainer Host(string companies = Alpha, bool rights = true)
  {
    // Handlers are attached before the form is shown, because showing starts the load. The load
    // test expects its ActiveCompanies request as the only event.
    var container = Events(new ElsterTabContainer { Dock = DockStyle.Fill }, companies, rights);
    var form = new Form { ClientSize = new System.Drawing.Size(1000, 640) };
    form.Controls.Add(container);
    form.Show();
    Pump();
    return container;
  }

  private ElsterTabContainer Events(ElsterTabContainer container, string companies, bool rights)
  {
    // Each handler answers through its out parameter and records the call: the mode for
    // ActiveCompanies, and the raw request for rights.
    container.ActiveCompanies += (out string active, int mode, string progPath) => { active = companies; _events.Add("ActiveCompanies " + mode); };
    container.ElsterRights += (string request, out bool answer) => { answer = rights; _events.Add(request); };
    container.SetActiveControlId += id => _events.Add("SetActiveControlId " + id);
    container.CloseClick += () => _events.Add("CloseClick");
    return container;
  }

  private static void Pump()
  {
    // A fixed run of about 3 seconds (150 rounds of DoEvents plus 20 ms sleeps), not a wait for
    // any condition.
    for (var i = 0; i < 150; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
  }

  /// <summary>
  /// Runs the body on an STA thread of its own whose synchronization context posts to that thread:
  /// Mono's WinForms context posts to the thread of the first one the process made.
  /// </summary>
  private static void Ui(Action body)
  {
    // A failure on the UI thread is captured and rethrown on the test thread, with its original
    // stack trace kept by ExceptionDispatchInfo.
    Exception failure = null;
    var thread = new System.Threading.Thread(() =>
    {
      var autoInstall = WindowsFormsSynchronizationContext.AutoInstall;
      // AutoInstall is turned off so creating a control does not install the default WinForms
      // context; the old setting is restored in finally.
      WindowsFormsSynchronizationContext.AutoInstall = false;
      var target = new Control();
      // This gives target its handle on the new thread, which BeginInvoke needs in order to post
      // there.
      target.CreateControl();
      System.Threading.SynchronizationContext.SetSynchronizationContext(new PostTo(target));
      try { body(); }
      catch (Exception e) { failure = e; }
      finally
      {
        // The list is copied first because disposing a form changes OpenForms. This also closes
        // the host form and any message box the test left open.
        foreach (var form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
        target.Dispose();
        WindowsFormsSynchronizationContext.AutoInstall = autoInstall;
      }
    });
    // WinForms needs an STA thread, and Join keeps the test thread waiting until the body
    // finishes.
    thread.SetApartmentState(System.Threading.ApartmentState.STA);
    thread.Start();
    thread.Join();
    if (failure != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
  }

  /// <summary>
  /// Only Post is overridden, so posts are marshalled to target's thread while Send keeps the base
  /// behaviour of running the callback at once.
  /// </summary>
  private sealed class PostTo : System.Threading.SynchronizationContext
  {
    private readonly Control _target;

    public PostTo(Control target) { _target = target; }

    public override void Post(System.Threading.SendOrPostCallback d, object state) => _target.BeginInvoke(d, state);
  }

  /// <summary>
  /// GetField returns null for an unknown name, so a wrong field name ends in a
  /// NullReferenceException.
  /// </summary>
  private static T Field<T>(object owner, string name) =>
    (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

  /// <summary>
  /// Both sides are sorted and materialized, so the check ignores display order and Assert.Equal
  /// compares elements.
  /// </summary>
  private static IEnumerable<Guid> Rows(object page) =>
    ((Valvavel.Components.ElsterControl20.HistoryControl)page).EcObject.VisibleRows.Select(r => r.Guid).OrderBy(g => g).ToList();

  private static IEnumerable<Guid> Sorted(params Guid[] guids) => guids.OrderBy(g => g).ToList();

  [Fact]
  public void LoadsByItselfWithTheOutboxSelectedOldCasesCleanedAndTheLstbNotification()
  {
    Ui(() =>
    {
      var container = Host();

      Assert.Same(Field<TabPage>(container, "tabPageAusgangskorb"), Field<TabControl>(container, "elsterTabControl").SelectedTab);
      // _errorBeta is missing because it belongs to Beta.
      Assert.Equal(Sorted(_errorAlpha, _lstb), Rows(Field<object>(container, "ausgangskorbControl")));
      using (var server = DataServerProvider.GetInitializedDataServer(ElsterDbDeclarations.ProAppDataPath, ""))
      {
        server.GetTaxDataCount(out var count);
        // Seven cases were seeded and two removed, leaving five.
        Assert.Equal(5, count); // the case of 2010 and the preview are gone
      }
      Assert.Single(Application.OpenForms.OfType<LstbStateErrorMessageBox>());
      // Loading asked for the active companies once, with mode 1, and raised no rights request or
      // help id.
      Assert.Equal(new[] { "ActiveCompanies 1" }, _events);
    });
  }

  [Fact]
  public void SwitchingToTheHistoryLoadsItAndTellsTheHostTheHelpIds()
  {
    Ui(() =>
    {
      var container = Host();
      var tabs = Field<TabControl>(container, "elsterTabControl");

      tabs.SelectTab(Field<TabPage>(container, "tabPageHistory"));
      Pump();
      // _sentBeta belongs to Beta, and _old is already gone after loading.
      Assert.Equal(Sorted(_lstb, _sentAlpha), Rows(Field<object>(container, "historyControl")));
      tabs.SelectTab(Field<TabPage>(container, "tabPageAusgangskorb"));
      Pump();

      // Each tab switch reports a help id, first for the history and then for the outbox again.
      Assert.Equal(new[] { "SetActiveControlId 131176", "SetActiveControlId 131175" }, _events.Where(e => e.StartsWith("Set")));
    });
  }

  [Fact]
  public void CloseButtonOfTheHeaderRaisesCloseClick()
  {
    Ui(() =>
    {
      var container = Host();

      // A nested reflection read: the private close button inside the header control.
      Field<Button>(Field<object>(container, "viewHeaderControl1"), "_closeButton").PerformClick();

      Assert.Equal("CloseClick", _events.Last());
    });
  }

  [Fact]
  public void RightsRequestsAskTheHostWithOldPrepaymentTypesAsMonthlyOnes()
  {
    Ui(() =>
    {
      // This container is never shown and so never loads. That keeps _events down to the three
      // rights requests.
      var container = Events(new ElsterTabContainer(), "", false);

      // The return value is the host's answer. ADV_QUARTERLY reaches the host as ADV_MONTHLY with
      // Year kept, RCHG becomes RCHG_MONTHLY, and Ustva passes through unchanged.
      Assert.False(container.GetElsterRights($"<RightsRequest><TaxType>{(int)TaxType.ADV_QUARTERLY}</TaxType><Year>2024</Year></RightsRequest>"));
      container.GetElsterRights($"<RightsRequest><TaxType>{(int)TaxType.RCHG}</TaxType></RightsRequest>");
      container.GetElsterRights($"<RightsRequest><TaxType>{(int)TaxType.Ustva}</TaxType></RightsRequest>");

      Assert.Equal(new[]
      {
        $"<RightsRequest><TaxType>{(int)TaxType.ADV_MONTHLY}</TaxType><Year>2024</Year></RightsRequest>",
        $"<RightsRequest><TaxType>{(int)TaxType.RCHG_MONTHLY}</TaxType></RightsRequest>",
        $"<RightsRequest><TaxType>{(int)TaxType.Ustva}</TaxType></RightsRequest>"
      }, _events);
      // A second container whose host grants rights returns true.
      Assert.True(Events(new ElsterTabContainer(), "", true).GetElsterRights("<RightsRequest><TaxType>1</TaxType></RightsRequest>"));
    });
  }
}
