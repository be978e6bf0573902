/*
 * Keeps the certificate choice for signed transmissions: the certificate type (software file or
 * stick), the certificate of that type, and the list shown for it. Every choice is written through
 * to the SendungsLieferant settings and the configuration's certificate info. Software
 * certificates come from the supplier's history items, and the selected one is kept at the front.
 * Stick certificates and the available types come from an XML file that is loaded once and cached
 * statically. The constructor fills both lists and restores the PIN and certificate info. After
 * that, the selection setters store the choice, rebuild the bound list and raise PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lannetra.Components.Elster.TransmissionInterfaces;
using Lannetra.Components.ElsterUtilities;
using Valvavel.Components.ElsterConfig.Model;
using Valvavel.Components.ElsterConfig.Data;

namespace Valvavel.Components.ElsterConfig.Controller
{
    internal class CertificateController : INotifyPropertyChanged
    {
        private readonly ElsterConfigData _data;
        /// <summary>
        /// Built lazily from the XML file on first read of CertificateTypes, then kept until the
        /// setter replaces it.
        /// </summary>
        private ICollection<CertificateTypeModel> _certificateTypes;
        /// <summary>
        /// Filled once in Initialize from active stick entries; the list is never refreshed
        /// afterwards.
        /// </summary>
        private IList<StickCertificateModel> _stickCertificates;
        private CertificateTypeModel _selectedCertificateType;
        private CertificateModel _selectedCertificateModel;
        /// <summary>
        /// Static, so one loaded document is shared by every instance and is never reloaded while
        /// the process runs.
        /// </summary>
        private static XDocument _certificateInitFile;
        /// <summary>
        /// The list bound to the view; it is created in Initialize and is cleared and refilled only
        /// by SetCertificates.
        /// </summary>
        private BindingList<CertificateModel> _certificates;

        private const string CertPkcsXml = "PKCS_11DLL.xml";

        public CertificateController(ElsterConfigData data)
        {
            _data = data;
            // Initialize creates _certificates, which the Certificates getter dereferences, and
            // fills both certificate lists that the selection lookups read.
            Initialize();
        }

        private SendungsLieferant SendungsLieferant
        {
            get { return _data.Zentrale.SendungsLieferant; }
        }

        private static XDocument CertificateInitFile
        {
            get
            {
                // XDocument.Load throws if the file is missing or malformed; the first access
                // comes from GetSoftwareCertificates' type lookup or GetStickCertificates during
                // Initialize.
                return _certificateInitFile ??
                       (_certificateInitFile =
                        XDocument.Load(Path.Combine(ControllerFactory.GetElsterDataPath, CertPkcsXml)));
            }
        }

        public ICollection<CertificateTypeModel> CertificateTypes
        {
            get { return _certificateTypes ?? (_certificateTypes = GetCertificateTypes().ToList()); }
            set
            {
                // Null is ignored, so the cached list can be replaced but never cleared back to a
                // lazy rebuild.
                if (value == null)
                    return;
                _certificateTypes = value;
                OnPropertyChanged("CertificateTypes");
            }
        }

        public BindingList<CertificateModel> Certificates
        {
            get
            {
                // An empty list counts as not yet filled, so while the selected type has no
                // certificates, every read rebuilds it and raises Certificates again.
                if (_certificates.Count == 0)
                    SetCertificates(SelectedCertificateType);
                return _certificates;
            }
        }

        public CertificateTypeModel SelectedCertificateType
        {
            // Derived on first read from the stored SignaturType string, which must name one of
            // the active types.
            get { return _selectedCertificateType ?? (_selectedCertificateType = GetInitialCertificateType()); }
            set
            {
                if (value == null)
                    return;

                if (value.Equals(_selectedCertificateType))
                    return;

                // The type must be stored first: the SelectedCertificateModel setter switches on
                // SelectedCertificateType. That setter ignores null, so a type with no
                // certificates leaves the previous model selected. The model is chosen before the
                // list is rebuilt, so the bound combo's write-back finds it already selected.
                SetSelectedCertificateType(value);
                SelectedCertificateModel = GetSelectedCertificate(value);
                SetCertificates(value);
            }
        }

        public CertificateModel SelectedCertificateModel
        {
            get
            {
                // When the type has no certificates this stays null, so every read repeats the
                // lookup.
                return _selectedCertificateModel ??
                       (_selectedCertificateModel = GetSelectedCertificate(SelectedCertificateType));
            }
            set
            {
                if (value == null)
                    return;
                // Re-selecting the model already held does not rewrite the settings, PIN or
                // history.
                if (value.Equals(_selectedCertificateModel))
                    return;
                SetSelectedCertificate(value);
            }
        }

        public SoftwareCertificateModel AddSoftwareCertificate(string pathToCertificate)
        {
            // Adding a file is only possible while the software type is selected; otherwise
            // nothing is selected and null is returned.
            if (_selectedCertificateType.TypeId != CertificateType.Software)
                return null;

            // Reusing an entry with the same path keeps the history free of duplicates; a new
            // model gets only its path and file name here.
            var certificate = FindSoftwareCertificate(pathToCertificate) ??
                              new SoftwareCertificateModel
                              {
                                  Identifier = pathToCertificate,
                                  Name = Path.GetFileName(pathToCertificate)
                              };
            // The setter runs SetSelectedCertificate, which trims the list, moves this model to
            // the front, rebuilds the bound list and writes the history.
            SelectedCertificateModel = certificate;
            return certificate;
        }

        private SoftwareCertificateModel FindSoftwareCertificate(string pathToCertificate)
        {
            // Paths are matched by exact, case-sensitive string equality.
            return SoftwareCertificates.FirstOrDefault(cert => cert.Identifier == pathToCertificate);
        }

        /// <summary>
        /// Index 0 is the current software certificate; the order is written back to the history in
        /// UpdateHistoryList.
        /// </summary>
        private IList<SoftwareCertificateModel> SoftwareCertificates { get; set; }

        public void SetSelectedCertificate(CertificateModel certificateModel)
        {
            // Stored first: rebuilding the list makes the bound combo write its selection back,
            // which must then find this model already selected.
            _selectedCertificateModel = certificateModel;
            // The helpers receive the model cast with as, so a model of the other kind reaches
            // them as null.
            switch (SelectedCertificateType.TypeId)
            {
                case CertificateType.Software:
                    SetSelectedSoftwareCertificate(certificateModel as SoftwareCertificateModel);
                    break;
                case CertificateType.Stick:
                    SetSelectedStickCertificate(certificateModel as StickCertificateModel);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("MissingConfigurationType");
            }

            // The model is announced before the flags, active info and PIN are written from it.
            OnPropertyChanged("SelectedCertificateModel");
            // The model is dereferenced below, so this path needs a non-null model; Signatur
            // therefore becomes true here.
            SetCertificateFlag(certificateModel);
            SetActiveCertificateInfo(certificateModel.Info);
            UpdatePin(certificateModel);
        }

        private void SetSelectedStickCertificate(StickCertificateModel certificateModel)
        {
            SendungsLieferant.StickName = certificateModel.Identifier;
            // Certificate info is fetched only for a stick whose info is still unknown.
            if (certificateModel.Info == null)
                ConfigController.GetCertificateInfoState(certificateModel);
        }

        private void SetSelectedSoftwareCertificate(SoftwareCertificateModel certificateModel)
        {
            // The order matters: trim, move to front, rebuild the bound list from the new order,
            // then persist that order.
            CheckNumberOfSoftwareCertificates();
            ReorderSoftwareCertificates(certificateModel);
            SetCertificates(SelectedCertificateType);
            UpdateHistoryList();
        }

        private void UpdateHistoryList()
        {
            // An empty list leaves the stored history untouched rather than clearing it.
            if (SoftwareCertificates.Count <= 0) return;
            var softwareCertificates = SoftwareCertificates.Select(c => c.ToHistoryItem());
            SendungsLieferant.HistoryItemList.Replace(softwareCertificates);
        }

        private void ReorderSoftwareCertificates(SoftwareCertificateModel certificateModel)
        {
            int index = SoftwareCertificates.IndexOf(certificateModel);
            // Index 0 means it is already first; -1 means a new model, which is inserted without a
            // removal. Example: [A, B, C] with C selected becomes [C, A, B].
            if (index == 0)
                return;
            if (index > 0)
                SoftwareCertificates.RemoveAt(index);
            SoftwareCertificates.Insert(0, certificateModel);
        }

        private void CheckNumberOfSoftwareCertificates()
        {
            // Runs before the reorder, so the count it sees does not yet include a newly added
            // file. It removes at most one entry, the oldest (last), and only when there are more
            // than 11.
            if (SoftwareCertificates.Count > 11)
                SoftwareCertificates.RemoveAt(SoftwareCertificates.Count - 1);
        }

        private CertificateModel GetSelectedCertificate(CertificateTypeModel certificateType)
        {
            switch (certificateType.TypeId)
            {
                case CertificateType.Software:
                    return GetSelectedSoftwareCertificate();
                case CertificateType.Stick:
                    return GetSelectedStickCertificate();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void SetCertificateFlag(CertificateModel certificateModel)
        {
            // True when a model is given, false for null.
            SendungsLieferant.Signatur = certificateModel != null;
        }

        private CertificateModel GetSelectedStickCertificate()
        {
            // With no stored stick name the first stick is used. Example: sticks [X, Y] and an
            // empty StickName give X. A stored name matching no stick yields null.
            var stickName = string.IsNullOrEmpty(SendungsLieferant.StickName)
                ? _stickCertificates.Count > 0 ? _stickCertificates[0].Identifier : null
                : SendungsLieferant.StickName;

            return _stickCertificates.FirstOrDefault(certificate => certificate.Identifier == stickName);
        }

        private CertificateModel GetSelectedSoftwareCertificate()
        {
            // The first entry is the most recently selected software certificate.
            if (SoftwareCertificates.Count <= 0) return null;
            return SoftwareCertificates[0];
        }

        private void SetSelectedCertificateType(CertificateTypeModel certificateType)
        {
            _selectedCertificateType = certificateType;
            SetCertificateTypeFlag(certificateType);
            OnPropertyChanged("SelectedCertificateType");
        }

        private void SetCertificateTypeFlag(CertificateTypeModel certificateType)
        {
            // The enum's integer value is stored as an invariant-culture string, which
            // GetInitialCertificateType parses back.
            SendungsLieferant.SignaturType = ((int)certificateType.TypeId).ToString(CultureInfo.InvariantCulture);
        }

        private CertificateTypeModel GetInitialCertificateType()
        {
            // Enum.Parse accepts the numeric string and throws on an empty one; First throws if
            // the type is not among the active types.
            var certificateTypeId = (CertificateType)Enum.Parse(typeof(CertificateType), SendungsLieferant.SignaturType);
            return CertificateTypes.First(cert => cert.TypeId == certificateTypeId);
        }

        private IEnumerable<SoftwareCertificateModel> GetSoftwareCertificates()
        {
            // Distinct relies on the model's equality and keeps the first occurrence of each
            // duplicate.
            return ExtractSoftwareCertificates().Distinct();
        }

        private IEnumerable<SoftwareCertificateModel> ExtractSoftwareCertificates()
        {
            // This Select overload passes each item's position as id, so CreateSoftwareCertificate
            // can single out the first history item.
            return SendungsLieferant.HistoryItemList.Items.Select<HistoryItem, SoftwareCertificateModel>(CreateSoftwareCertificate);
        }

        private void SetCertificates(CertificateTypeModel certificateType)
        {
            // BindingList raises its own ListChanged for the clear and each add; Certificates is
            // announced once, after the refill.
            _certificates.Clear();

            switch (certificateType.TypeId)
            {
                case CertificateType.Software:
                    foreach (SoftwareCertificateModel softwareCertificate in SoftwareCertificates)
                        _certificates.Add(softwareCertificate);
                    break;
                case CertificateType.Stick:
                    foreach (StickCertificateModel stickCertificate in _stickCertificates)
                        _certificates.Add(stickCertificate);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            OnPropertyChanged("Certificates");
        }

        private static IEnumerable<StickCertificateModel> GetStickCertificates()
        {
            // The tuple items map in order to name, file, device and company; missing elements
            // arrive as empty strings.
            return
                ExtractCertificateSpecifics(
                    CertificateInitFile.Descendants("root").Elements("sticks").Elements("dll")).Select(
                        certificate => new StickCertificateModel
                        {
                            Identifier = certificate.Item1,
                            File = certificate.Item2,
                            Device = certificate.Item3,
                            Company = certificate.Item4
                        });
        }

        private SoftwareCertificateModel CreateSoftwareCertificate(HistoryItem historyItem, int id)
        {
            ICertificateProperties certificateInfo = null;
            // Only the first history item, and only while the software type is selected, takes the
            // configuration's stored info; it falls back to its own history info when that is
            // null. During Initialize this reads SelectedCertificateType, which resolves the
            // initial type from the XML.
            if (id == 0 && SelectedCertificateType.TypeId == CertificateType.Software)
                certificateInfo = _data.Zentrale.Konfiguration.CertificateInfo;
            certificateInfo = certificateInfo ?? historyItem.Info;
            return new SoftwareCertificateModel
            {
                Identifier = historyItem.Path,
                Info = certificateInfo,
                Name = Path.GetFileName(historyItem.Path)
            };
        }

        private void SetActiveCertificateInfo(ICertificateProperties info)
        {
            // The configuration's info is shared with CreateSoftwareCertificate and
            // SetSelectedCertificateInfoOnInit, which read it back.
            _data.Zentrale.Konfiguration.CertificateInfo = info;
        }

        private void UpdatePin(CertificateModel certificateModel)
        {
            // Without a PIN the stored PIN is cleared and saving is switched off; otherwise the
            // PIN is stored encrypted and marked as saved.
            if (certificateModel.Pin == null)
            {
                SendungsLieferant.SignaturPin = string.Empty;
                SendungsLieferant.SignaturSavePin = false;
                return;
            }

            SendungsLieferant.SignaturPin = ElsterEncryption.EncryptString(certificateModel.Pin);
            SendungsLieferant.SignaturSavePin = true;
        }

        private void SetSelectedCertificateInfoOnInit()
        {
            // Reading the property here resolves the initial type and certificate from the lists
            // just filled.
            var selectedCertificate = SelectedCertificateModel;
            if (selectedCertificate == null) return;

            var certificateInfo = _data.Zentrale.Konfiguration.CertificateInfo;
            // Info already held by the configuration takes precedence over a fresh lookup.
            if (certificateInfo != null)
            {
                selectedCertificate.Info = certificateInfo;
                return;
            }

            // A stick certificate gets its info from the device state.
            if (SelectedCertificateType.TypeId != CertificateType.Software)
            {
                ConfigController.GetCertificateInfoState(selectedCertificate as StickCertificateModel);
                return;
            }

            // A software certificate is checked only when a PIN was restored; without one, its
            // info stays as loaded from the history.
            if (selectedCertificate.Pin != null)
                ConfigController.PinIsValid(selectedCertificate as SoftwareCertificateModel, selectedCertificate.Pin);
        }

        private void SetPinOnInit()
        {
            if (SelectedCertificateModel == null) return;
            // When saving was off, the stored PIN is ignored and the model's PIN is left as it is.
            if (!SendungsLieferant.SignaturSavePin) return;
            SelectedCertificateModel.Pin = ElsterEncryption.DecryptString(SendungsLieferant.SignaturPin);
        }

        private void Initialize()
        {
            _certificates = new BindingList<CertificateModel>();

            // Both lists must exist before the two init steps, which resolve the selection from
            // them. The PIN is restored first because the info step for software certificates
            // depends on it.
            SoftwareCertificates = GetSoftwareCertificates().ToList();
            _stickCertificates = GetStickCertificates().ToList();

            SetPinOnInit();
            SetSelectedCertificateInfoOnInit();
        }

        private static IEnumerable<CertificateTypeModel> GetCertificateTypes()
        {
            // A type is kept only if its active element is "1" and it has id and name elements.
            // The file's id is one-based and the enum is zero-based, so id "1" becomes enum value
            // 0. Convert.ToInt32 throws on a non-numeric id, and Enum.Parse accepts any number
            // even outside the named values.
            return
                CertificateInitFile.Descendants("root").Descendants("type").Select(
                    (certificateType) => new
                    {
                        certificateType,
                        nodeActive = certificateType.Element("active")
                    }).Where(c => c.nodeActive != null && c.nodeActive.Value == "1").Select(
                        (c) => new
                        {
                            c,
                            nodeId = c.certificateType.Element("id")
                        }).Where(c => c.nodeId != null).Select(
                            c => new
                            {
                                c,
                                nodeIdValue = Convert.ToInt32(c.nodeId.Value, CultureInfo.InvariantCulture) - 1
                            }).Select(
                                c => new
                                {
                                    c,
                                    nodeName = c.c.c.certificateType.Element("name")
                                }).Where(c => c.nodeName != null).Select(
                                    c =>
                                    (CertificateType)
                                    Enum.Parse(typeof(CertificateType),
                                               c.c.nodeIdValue.ToString(CultureInfo.InvariantCulture))).Select(
                                                   (type) => new CertificateTypeModel { TypeId = type });
        }

        private static IEnumerable<Tuple<string, string, string, string>> ExtractCertificateSpecifics(
            IEnumerable<XElement> certificates)
        {
            // Each select wraps the previous value, hence the nested c.c chains. Only entries
            // whose active element is "1" pass, and unlike types, a missing name is allowed and
            // becomes an empty string.
            return (from XElement certificateNode in certificates
                    select
                        new
                        {
                            certificateNode,
                            nodeActive = certificateNode.Element("active")
                        }
                    into c
                    where c.nodeActive != null && c.nodeActive.Value == "1"
                    select
                        new
                        {
                            c,
                            nodeName = c.certificateNode.Element("name")
                        }
                    into c
                    select
                        new
                        {
                            c,
                            nodeFile = c.c.certificateNode.Element("file")
                        }
                    into c
                    select
                        new
                        {
                            c,
                            nodeDevice = c.c.c.certificateNode.Element("device")
                        }
                    into c
                    select
                        new
                        {
                            c,
                            nodeCompany = c.c.c.c.certificateNode.Element("company")
                        }
                    into c
                    select
                        Tuple.Create(
                            c.c.c.c.nodeName == null ? string.Empty : c.c.c.c.nodeName.Value,
                            c.c.c.nodeFile == null ? string.Empty : c.c.c.nodeFile.Value,
                            c.c.nodeDevice == null ? string.Empty : c.c.nodeDevice.Value,
                            c.nodeCompany == null ? string.Empty : c.nodeCompany.Value));
        }

        #region INotificationPropertyChanged Stuff

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local means a subscriber removed between the check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// A null certificate or unknown info counts as Ok. If ValidTo is on or before today, the
        /// result is Expired. If ValidTo is within two months ahead, for example ten days away, the
        /// result is WillExpire.
        /// </summary>
        public static CertificateValidationDateState ValidationDateState(CertificateModel certificate)
        {
            if (certificate != null && certificate.Info != null)
            {
                var today = DateTime.Today;
                if (today >= certificate.Info.ValidTo)
                    return CertificateValidationDateState.Expired;

                if (today >= certificate.Info.ValidTo.AddMonths(-2))
                    return CertificateValidationDateState.WillExpire;
            }

            return CertificateValidationDateState.Ok;
        }
    }
}
