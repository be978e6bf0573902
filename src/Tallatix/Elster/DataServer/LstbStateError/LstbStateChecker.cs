using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Lannetra.Components.Elster.LstbStateChecker;
using Lannetra.Components.ElsterInternals.TaxDataAccess.Lstb;
using Lannetra.Components.ElsterUtilities;
using Tallatix.Elster.DataServer.Provider;

namespace Tallatix.Elster.DataServer.LstbStateError
{
  /// <summary>An LStB case that counted as accepted while its protocol reports errors.</summary>
  public class LstbStateErrorCase
  {
    public Guid Guid { get; set; }

    public TaxType TaxType { get; set; }

    public long Code { get; set; }

    public long Year { get; set; }

    public DateTime DateDelivered { get; set; }
  }

  /// <summary>
  /// Finds the wage tax certificates (LStB) in the state "accepted" whose protocol, fetched again,
  /// reports errors. New ones are announced once by a notification; the hint about all of them is
  /// shown until the user turns the checker off.
  /// </summary>
  [ComVisible(true)]
  [Guid("6A1E5C27-3B0D-4C8E-9F41-2D7B8E0A5C93")]
  [ClassInterface(ClassInterfaceType.None)]
  public class LstbStateChecker : ILstbStateChecker
  {
    private const string SettingsKey = Options.OptionsKey + @"\LstbStateChecker";
    private const string NotifiedValue = SettingsKey + @"\Notified";
    private const string DeactivatedValue = SettingsKey + @"\Deactivated";

    private readonly List<LstbStateErrorCase> _casesToNotify = new List<LstbStateErrorCase>();
    private IElsterDataServer _dataServer;

    public LstbStateChecker()
    {
    }

    public LstbStateChecker(IElsterDataServer dataServer)
    {
      Init(dataServer);
    }

    public void Init(IElsterDataServer elsterDataServer)
    {
      _dataServer = elsterDataServer;
      _casesToNotify.Clear();
    }

    /// <summary>Cases found by CheckTaxCases that no notification has shown yet.</summary>
    public bool NeedToShowNotification => _casesToNotify.Count > 0;

    /// <summary>While the checker is on and there are erroneous cases.</summary>
    public bool NeedToShowMessage => RegUtil.GetRegLong(DeactivatedValue) == 0 && CheckErroneousCases().Any();

    /// <summary>Looks for erroneous cases no notification has named; true when there are new ones.</summary>
    public bool CheckTaxCases()
    {
      var notified = NotifiedGuids();
      var found = CheckErroneousCases().Where(c => !notified.Contains(c.Guid) && _casesToNotify.All(n => n.Guid != c.Guid)).ToList();
      _casesToNotify.AddRange(found);
      return found.Count > 0;
    }

    /// <summary>Names the new erroneous cases, then counts them as notified.</summary>
    public void ShowNotification(IntPtr parentWnd, bool modal)
    {
      if (_casesToNotify.Count == 0) return;

      var text = new StringBuilder("<p>Für folgende Lohnsteuerbescheinigungen (LStB), die als erfolgreich verarbeitet gemeldet waren, zeigt das Protokoll Fehler:</p><ul>");
      foreach (var erroneousCase in _casesToNotify)
      {
        text.AppendFormat(CultureInfo.InvariantCulture, "<li>LStB {0} erstellt am {1:dd.MM.yyyy HH:mm:ss}</li>", erroneousCase.Year, erroneousCase.DateDelivered);
      }
      text.Append("</ul><p>Sie finden diese Vorgänge unter \"Offene Vorgänge\"; das Protokoll zeigt die Spalte Protokoll unter \"Details\".</p>");

      var notified = NotifiedGuids();
      notified.UnionWith(_casesToNotify.Select(c => c.Guid));
      RegUtil.SetRegString(NotifiedValue, string.Join(",", notified));
      _casesToNotify.Clear();

      var messageBox = new LstbStateErrorMessageBox();
      messageBox.SetHeader("Fehler in LStB-Protokollen");
      messageBox.SetMessage(text.ToString());
      var owner = parentWnd == IntPtr.Zero ? null : new Owner(parentWnd);
      if (modal)
      {
        using (messageBox)
        {
          messageBox.ShowDialog(owner);
        }
      }
      else
      {
        messageBox.Show(owner);
      }
    }

    /// <summary>Turns the hint about the erroneous cases off for good.</summary>
    public void DeactivateChecker()
    {
      RegUtil.SetRegLong(DeactivatedValue, 1);
    }

    public bool IsLstbStateErrorCase(Guid guid)
    {
      return CheckErroneousCases().Any(c => c.Guid == guid);
    }

    /// <summary>The accepted LStB cases, not hidden, whose protocol reports rejected certificates.</summary>
    public IEnumerable<LstbStateErrorCase> CheckErroneousCases()
    {
      if (_dataServer == null) return Enumerable.Empty<LstbStateErrorCase>();

      var result = new List<LstbStateErrorCase>();
      foreach (var entity in _dataServer.GetProminentTaxDataOutboxFieldList())
      {
        Guid guid;
        if (entity.HiddenFlag || !Guid.TryParse(entity.Guid, out guid) ||
            DataTools.GetTaxTypeFromTaxTypeString(entity.TaxType) != TaxType.Lstb ||
            DataTools.GetStatusEnum(entity.Status) != StatusIDs.Accepted)
        {
          continue;
        }

        var repairer = LstbProtocolStateRepairer.Create(DataServerProvider.GetProtocol(_dataServer, guid));
        if (repairer.ProtocolIsGivenAndValid && repairer.Protocol.State != LstbProtocolState.Accepted)
        {
          result.Add(new LstbStateErrorCase
          {
            Guid = guid,
            TaxType = TaxType.Lstb,
            Code = entity.Code,
            Year = entity.Year,
            DateDelivered = entity.DateDelivered
          });
        }
      }
      return result;
    }

    private static HashSet<Guid> NotifiedGuids()
    {
      var guids = new HashSet<Guid>();
      foreach (var text in RegUtil.GetRegString(NotifiedValue).Split(','))
      {
        Guid guid;
        if (Guid.TryParse(text, out guid)) guids.Add(guid);
      }
      return guids;
    }

    private sealed class Owner : IWin32Window
    {
      public Owner(IntPtr handle)
      {
        Handle = handle;
      }

      public IntPtr Handle { get; }
    }
  }
}
