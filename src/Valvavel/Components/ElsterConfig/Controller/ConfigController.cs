/*
 * Loads the configuration XML through a data server after a database update has succeeded, keeps a
 * serialized snapshot of it, and writes it back only when the current XML text differs from that
 * snapshot. Certificate helpers open a KeyStoreHandler on a stick or software certificate to check
 * a PIN or read its properties, and turn exceptions into a CertificateInfoState, false or null.
 * ExtractCertificateInfo runs a PIN dialog flow through CertificatePinProvider, whose callbacks
 * fill the model's Info, and then passes the certificate to CertificateController. A single
 * registry-backed option is read in the constructor, changed in memory by SetOption and persisted
 * only by WriteEnabledOptionTypesToRegistry. Init has to run before Save or IsChanged, because
 * Data and the snapshot are only set there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Lannetra.Components.Elster.DataProvider;
using Lannetra.Components.Elster.DataServer;
using Lannetra.Components.Elster.DbDeclarations;
using Lannetra.Components.Elster.TransmissionInterfaces;
using Lannetra.Components.Elster.TransmissionInterfaces.Exceptions;
using Lannetra.Components.EricWrapper;
using Lannetra.Components.ElsterInternals;
using Lannetra.Components.ElsterUtilities;
using Valvavel.Components.ElsterConfig.Data;
using Valvavel.Components.ElsterConfig.Model;
using Valvavel.Components.ElsterConfig.Provider;
using Lannetra.Components.Elster.DbUpdate.Assistant;

namespace Valvavel.Components.ElsterConfig.Controller
{
  internal sealed class ConfigController
  {
    #region Constants

    /// <summary>
    /// Read once in the constructor; the option counts as on only when this value is exactly "1",
    /// and it is written back as "1" or "0".
    /// </summary>
    private const string EnabledTemporaryCertificateStoringRegKey =
      "HKEY_CURRENT_USER\\SOFTWARE\\Tallatix\\Elektronische Steueranmeldung\\Optionen\\UserDidReadTemporaryCertificateStoringNote";

    /// <summary>
    /// Gets the current time when the option is written as on, and an empty string when it is
    /// written as off.
    /// </summary>
    private const string StoreTemporaryCertificateAtRegKey =
      "HKEY_CURRENT_USER\\SOFTWARE\\Tallatix\\Elektronische Steueranmeldung\\Optionen\\UserDidAcknowledgeTemporaryCertificateStoringAt";

    #endregion

    #region Fields

    private static readonly Logger Log = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Item1 is the option's current flag and Item2 the registry value it is stored under; the
    /// tuple is immutable, so SetOption replaces the whole entry.
    /// </summary>
    private Dictionary<OptionType, Tuple<bool, string>> _optionMap ;
    /// <summary>
    /// XML of Data as last loaded or saved; Save and IsChanged compare the current ToXml output
    /// against it as plain text.
    /// </summary>
    private string _xmlDataOriginal;

    private string _path;
    private string _appId;

    private LstbCaseHelper _lstbCaseHelper;
    private ElstamCaseHelper _elstamCaseHelper;
    private CertificateController _certificateController;

    #endregion

    #region Constructor

    /// <summary>
    /// Options reflect the registry as it is when the controller is built, not when Init runs.
    /// </summary>
    public ConfigController()
    {
      GetEnabledOptionTypesFromRegistry();
    }

    #endregion

    #region Properties

    public ElsterConfigData Data { get; set; }

    /// <summary>
    /// Built once from whatever Data holds at first access; assigning Data later does not rebuild
    /// it.
    /// </summary>
    public CertificateController CertificateController => _certificateController ??= new CertificateController(Data);
  
    /// <summary>
    ///   Must be enabled to save
    /// </summary>
    public bool IsSaveAllowed { get; set; }

    public bool ForceShutdown { get; set; }

    #endregion

    #region Public methods

    public void Init(string appId, string path)
    {
      // Set before the update runs, so it is already true even when Init returns early below.
      IsSaveAllowed = true;
      _appId = appId;
      _path = path;

      // The database update must succeed before the configuration is read; on failure the exit
      // code is set to -1 and Data and the snapshot stay unset.
      var updateAssistant = new ElsterDbUpdateAssistant {DataPath = path};
      var doneSucessfully = updateAssistant.StartElsterDbUpdate(new WindowHandles().GetMainProcessWindowHandle());

      if (!doneSucessfully)
      {
        Program.SetExitCode(-1);
        return;
      }

      var config = GetConfig(appId, path);
      Data = ElsterConfigData.FromXml(config);
      // The snapshot is taken from ToXml rather than from the stored string, so the first
      // comparison is not affected by formatting differences between the two.
      _xmlDataOriginal = Data.ToXml();
    }

    public string GetAppId()
    {
      return _appId;
    }

    public string GetDatabasePath()
    {
      return _path;
    }

    /// <summary>
    /// Opens the stick's key store without a PIN; on success it copies the credential properties
    /// into certificateModel.Info as a side effect before returning Available.
    /// </summary>
    public static CertificateInfoState GetCertificateInfoState(StickCertificateModel certificateModel)
    {
      // Liegt kein Zertifikat vor?
      if (certificateModel == null)
      {
        return CertificateInfoState.NotAvailable;
      }

      try
      {
        using (var keyStoreHandler =
          new KeyStoreHandler(new StickCertificate(certificateModel.Device, certificateModel.File)))
        {
          certificateModel.Info = CertificateProperties.Create(keyStoreHandler.Credentials.Properties);
          return CertificateInfoState.Available;
        }
      }
      catch (CertificateNotConnectedException)
      {
        return CertificateInfoState.CertificateNotConnected;
      }
      catch (TransmissionException)
      {
        return CertificateInfoState.NotAvailable;
      }
      catch (Exception)
      {
        return CertificateInfoState.NotAvailable;
      }
    }

    /// <summary>
    /// The PIN check runs first, and the certificate becomes the selected one whatever state it
    /// produced.
    /// </summary>
    public CertificateInfoState ExtractCertificateInfo(CertificateModel certificate, CertificateTypeModel certificateType)
    {
      var returnValue = GetCertificateInfoState(certificate, certificateType);
      CertificateController.SetSelectedCertificate(certificate);
      return returnValue;
    }

    /// <summary>
    /// Any model that is not a StickCertificateModel is opened as a software certificate using its
    /// Identifier; the result is the credentials' own PinIsValid flag.
    /// </summary>
    public static bool PinIsValid(CertificateModel certificateModel, string pin)
    {
      if (certificateModel == null)
      {
        return false;
      }

      try
      {
        var stickModel = certificateModel as StickCertificateModel;
        Certificate certificate = stickModel == null
                                    ? (Certificate)new SoftwareCertificate(certificateModel.Identifier, pin)
                                    : new StickCertificate(stickModel.Device, stickModel.File, pin);

        using (var keyStoreHandler = new KeyStoreHandler(certificate))
        {
          return keyStoreHandler.Credentials.PinIsValid;
        }
      }
      catch (CertificateNotValidException)
      {
        // CertificateNotValidException is the only failure passed to the caller; other
        // transmission errors give false, and anything else is logged and gives false.
        throw new CertificateNotValidException();
      }
      catch (TransmissionException)
      {
        return false;
      }
      catch (Exception ex)
      {
        Log.Warn(ex.ToString());
        return false;
      }
    }

    /// <summary>
    /// Same certificate selection as PinIsValid, but returns the certificate properties; a null
    /// model or any failure yields null.
    /// </summary>
    private static ICertificateProperties GetCertificateInfo(CertificateModel certificateModel, string pin)
    {
      if (certificateModel == null)
      {
        return null;
      }

      try
      {
        Certificate certificate;
        var stickCertificateModel = certificateModel as StickCertificateModel;
        if (stickCertificateModel == null)
        {
          certificate = new SoftwareCertificate(certificateModel.Identifier, pin);
        }
        else
        {
          certificate = new StickCertificate(
            stickCertificateModel.Device,
            stickCertificateModel.File,
            pin);
        }

        using (var keyStoreHandler = new KeyStoreHandler(certificate))
        {
          return CertificateProperties.Create(keyStoreHandler.Credentials.Properties);
        }
      }
      catch (TransmissionException)
      {
        return null;
      }
      catch (Exception ex)
      {
        Log.Warn(ex.ToString());
        return null;
      }
    }

    /// <summary>
    /// Opens its own data server for the query and disposes it on return; the pending-Lstb check is
    /// skipped when Elstam cases already exist.
    /// </summary>
    public bool DatabaseContainsCertainCases()
    {
      using var dataServer = DataServerProvider.GetInitializedDataServer(_path, _appId);
      return ElstamCaseHelper.ElstamCasesExist(dataServer) || LstbCaseHelper.PendingLstbExists(dataServer);
    }

    /// <summary>
    ///   Saves the configuration data only if changes are found.
    /// </summary>
    public bool Save()
    {
      // With saving disabled nothing is written and the snapshot is left as it was, so IsChanged
      // can still report true.
      if (!IsSaveAllowed)
      {
        return false;
      }

      var xmlData = Data.ToXml();
      bool modified = false;
      // Plain string comparison: a value edited and then set back gives identical XML, so nothing
      // is stored and false is returned.
      if (_xmlDataOriginal != xmlData)
      {
        StoreConfig(_appId, _path, xmlData);
        // Updating the snapshot after storing makes IsChanged false until the next edit.
        _xmlDataOriginal = xmlData;
        modified = true;
      }

      return modified;
    }

    /// <summary>
    ///   Just returns true if the configuration data
    ///   has been changed since loading or last saving.
    /// </summary>
    public bool IsChanged => _xmlDataOriginal != Data.ToXml();

    /// <summary>
    /// The ampersand is replaced first so the entities added by the later replacements are not
    /// escaped again; for example "a&lt;b&amp;c" becomes "a&amp;lt;b&amp;amp;c". Null or empty
    /// input gives an empty string.
    /// </summary>
    public static string XmlEncode(string xml)
    {
      return string.IsNullOrEmpty(xml) ? string.Empty : xml.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").
        Replace("<", "&lt;").Replace(">", "&gt;");
    }

    /// <summary>
    /// Null and empty input both give an empty string, matching XmlEncode, so
    /// XmlDecode(XmlEncode(s)) returns s for any non-empty s.
    /// </summary>
    public static string XmlDecode(string xml)
    {
      // The ampersand is decoded last so "&amp;lt;" comes back as "&lt;" and not "<".
      return string.IsNullOrEmpty(xml) ? string.Empty : xml.Replace("&apos;", "'").Replace("&quot;", "\"").
        Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
    }

    /// <summary>
    /// Persists the flag currently held in _optionMap, so SetOption must be called first for a
    /// change to reach the registry; a type missing from the map throws KeyNotFoundException.
    /// </summary>
    public void WriteEnabledOptionTypesToRegistry(OptionType type)
    {
      Log.Debug("Begin WriteEnabledConfigTypesToRegistry");
      if (type == OptionType.storeCertificateTemporary)
      {
        Log.Debug("OptionType TemporaryCertificateStoring");
        RegUtil.SetRegString(_optionMap[type].Item2, _optionMap[type].Item1 ? "1" : "0");

        // if acknowledged store data and time
        if (_optionMap[type].Item1)
        {
          // Invariant culture with the pattern dd.MM.yyyy HH:mm:ss keeps the stored text
          // independent of the user's regional settings.
          RegUtil.SetRegString(StoreTemporaryCertificateAtRegKey, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture));
        }
        else
        {
          RegUtil.SetRegString(StoreTemporaryCertificateAtRegKey, "");
        }
      }
      else
      {
        Log.Debug("OptionType Debug");
        RegUtil.SetRegString(_optionMap[type].Item2, _optionMap[type].Item1 ? "1" : "0");
      }

      Log.Debug("End WriteEnabledOptionTypesToRegistry");

    }

    #endregion

    #region Properties

    private LstbCaseHelper LstbCaseHelper => _lstbCaseHelper ??= new LstbCaseHelper();

    private ElstamCaseHelper ElstamCaseHelper => _elstamCaseHelper ??= new ElstamCaseHelper();

    #endregion

    #region Private methods

    /// <summary>
    /// Requests the GetConfig action with empty arguments and returns the data out value; the other
    /// out value is discarded.
    /// </summary>
    private static string GetConfig(string appId, string path)
    {
      using var dataServer = DataServerProvider.GetInitializedDataServer(path, appId);
      dataServer.GetData(ElsterDbDeclarations.DataProviderActionType.GetConfig, "", out _, "", out var data);
      return data;
    }

    private static void StoreConfig(string appId, string path, string xmlData)
    {
      using var dataServer = DataServerProvider.GetInitializedDataServer(path, appId);
      // The configuration is stored with a fixed wrapper holding an empty GUID list; all out
      // values from the call are ignored.
      dataServer.SetData(ElsterDbDeclarations.DataProviderActionType.SetConfig, "<GUID><GuidList></GuidList></GUID>",
        out _, string.Empty, xmlData, out _, out _);
    }

    /// <summary>
    /// The provider starts from the stored PIN, and SavePin is true only when a PIN was stored
    /// before; the result tuple carries validity, the PIN entered and whether to keep it.
    /// </summary>
    private static CertificateInfoState GetCertificateInfoState(CertificateModel certificate, CertificateTypeModel certificateType)
    {
      var result =
        new CertificatePinProvider
          {
            Pin = certificate.Pin,
            SavePin = certificate.Pin != null
          }
          .CheckPin(
            certificate,
            certificateType,
            p => OnCheckIfPinIsValid(certificate, p),
            () => OnCheckIfCertificateExists(certificate));

      var isValid = result.Item1;
      var pin = result.Item2;
      var isSave = result.Item3;

      // A valid PIN is kept only when saving was chosen and is cleared otherwise; after an invalid
      // check the stored PIN is left untouched.
      if (isValid)
      {
        certificate.Pin = isSave ? pin : null;
      }

      // Nur einzigartige Sticks mit angeschlossenem Zertifikat werden akzeptiert.
      var stickCertificateModel = certificate as StickCertificateModel;
      // For current sticks the result rests only on whether Info was filled, because their
      // callback reads the key store without the PIN and always reports success.
      if (stickCertificateModel != null &&
          !stickCertificateModel.IsObsoleteCertificateStick)
      {
        return stickCertificateModel.Info == null
                 ? CertificateInfoState.CertificateNotConnected
                 : CertificateInfoState.Available;
      }

      // Software certificates and obsolete sticks count as available when the PIN checked out or
      // Info was already present from an earlier lookup.
      return isValid || (certificate.Info != null) ? CertificateInfoState.Available : CertificateInfoState.NotAvailable;
    }

    /// <summary>
    /// Only software certificates are checked against the file system, with Identifier used as the
    /// file path; every other model type counts as existing.
    /// </summary>
    private static bool OnCheckIfCertificateExists(CertificateModel certificate)
    {
      return !(certificate is SoftwareCertificateModel) ||
             File.Exists(certificate.Identifier);
    }

    /// <summary>
    /// Software certificates and obsolete sticks have their PIN verified and then their Info loaded
    /// with that PIN; current sticks ignore the PIN and go through GetCertificateInfoState; any
    /// other model type returns false.
    /// </summary>
    private static bool OnCheckIfPinIsValid(
      CertificateModel certificate, string pin)
    {
      var softwareCertificateModel = certificate as SoftwareCertificateModel;

      if (softwareCertificateModel != null)
      {
        if (!PinIsValid(softwareCertificateModel, pin))
        {
          return false;
        }

        // PinIsValid can throw CertificateNotValidException, which passes through here and out of
        // CheckPin.
        softwareCertificateModel.Info = GetCertificateInfo(certificate, pin);
        return true;
      }

      var stickCertificateModel = certificate as StickCertificateModel;

      if (stickCertificateModel != null &&
          stickCertificateModel.IsObsoleteCertificateStick)
      {
        if (!PinIsValid(stickCertificateModel, pin))
        {
          return false;
        }

        stickCertificateModel.Info = GetCertificateInfo(certificate, pin);
        return true;
      }

      if (stickCertificateModel == null)
      {
        return false;
      }

      // The returned state is discarded; what matters is that Info is set on success and left as
      // it was otherwise, which the caller then inspects.
      GetCertificateInfoState(stickCertificateModel);
      return true;
    }

    #endregion

    [Flags]
    internal enum OptionType
    {
      storeCertificateTemporary = 0x0
    }

    /// <summary>
    /// Reads the in-memory flag, not the registry; a type missing from the map throws
    /// KeyNotFoundException.
    /// </summary>
    internal bool GetOption(OptionType type)
    {
      return _optionMap[type].Item1;
    }

    /// <summary>
    /// Keeps the registry value path from the existing entry and changes only the flag; nothing is
    /// written until WriteEnabledOptionTypesToRegistry.
    /// </summary>
    internal void SetOption(OptionType type, bool value)
    {
      _optionMap[type] = new Tuple<bool, string>(value, _optionMap[type].Item2);
    }

    /// <summary>
    /// The flag is true only when the registry string equals "1" exactly; any other value gives
    /// false.
    /// </summary>
    private void GetEnabledOptionTypesFromRegistry()
    {
      _optionMap = new Dictionary<OptionType, Tuple<bool, string>>
      {
        {
          OptionType.storeCertificateTemporary, new Tuple<bool, string>(
            string.Compare((RegUtil.GetRegString(EnabledTemporaryCertificateStoringRegKey)), "1",
              StringComparison.InvariantCulture) == 0, EnabledTemporaryCertificateStoringRegKey)
        }
      };
    }

  }
}
