/*
 * Lets the user pick a certificate type and a certificate in two combo boxes, keeps that choice in
 * the ConfigController's CertificateController through data bindings, and shows type and expiry
 * details of the chosen certificate. Initialize must run after construction. It repairs stored
 * signature settings, keeps the controller, hooks the combo events, binds the data sources, and
 * only then wires the checkbox handler. The combo handlers remember the selection from before a
 * change, so they can put it back when CertificateChangeIsPossible refuses the change. That method
 * asks about database conditions first and a stored password second. Validate shows message boxes
 * and blocks leaving the page, while ValidateSilently runs the same checks without any dialog.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Valvavel.Components.ElsterConfig.Controller;
using Valvavel.Components.ElsterConfig.Data;
using Valvavel.Components.ElsterConfig.Model;
using Valvavel.Components.ElsterConfig.Properties;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Lannetra.Components.Elster.TransmissionInterfaces;
using Lannetra.Components.ElsterUtilities;
using Lannetra.Common.UI.TaskDialog;

#endregion

namespace Valvavel.Components.ElsterConfig.View
{
    /// <summary>
    /// A page of the ELSTER configuration pages. It uses labelTitle and labelSubtitle from
    /// ElsterConfigPageBase and overrides its Validate. Nothing on it is bound to data until
    /// Initialize is called.
    /// </summary>
    internal class ElsterConfigPageCertificate : ElsterConfigPageBase
    {
        /// <summary>
        /// Used only by the two link buttons, to log a browser start that failed.
        /// </summary>
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Null until Initialize sets it. SetEnabledOptions, the checkbox handler, the
        /// CertificateController property and the change questions all read it, so they depend on
        /// Initialize having run.
        /// </summary>
        private ConfigController _controller;

        /// <summary>
        /// Disposed in Dispose only when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Label txtBoxGeneralInfo;
        private Button btnRegister;
        private Label lblTestmerker;
        private Label lblOnlyValidation;
        private Button btnPin;
        private OpenFileDialog ofn;
        private ComboBox cboValue;
        private Button btnDirectory;
        private Label lblCertificateType;
        private ComboBox cboType;
        private Label lblCertificates;
        private Label lblHinweis;
        private GroupBox CertificateInfoBox;
        private Button btnShowCertificateInfos;
        private Panel panelCertificateInfo;
        private Label lblValidTo;
        private Label lblType;
        private TextBox txtBxCertificateType;
        private TextBox txtBxValidTo;
        private Label lblNoCertificateInfoAvailable;
        private Label lblName;
        private TextBox txtBoxCertificateName;
        private CheckBox storeCertificateTemporary;

        /// <summary>
        /// Builds the controls, then replaces the subtitle and the general info text with resource
        /// strings. No controller is attached yet.
        /// </summary>
        public ElsterConfigPageCertificate()
        {
            InitializeComponent();
            base.labelSubtitle.Text = Resources.ElsterConfigPageCertificate_InitializeComponent_SendingWithoutCertifificateNotPossible;
            txtBoxGeneralInfo.Text = Resources.ElsterConfigPageCertificate_InitializeComponent_GeneralCertificateInfo;
        }

        /// <summary>
        /// Must be called once, before the page is shown. The stored settings are corrected before
        /// any binding reads them, and the handlers are wired before the bindings so that their
        /// order of calls holds.
        /// </summary>
        public void Initialize(ConfigController controller)
        {
            // Fix for AP 36454559: Corrupt registry key SignaturType is checked on certificate page load and is replaces with the default value
            if (controller.Data.Zentrale.SendungsLieferant.SignaturType == "2")
            {
                // Sets the type back to "0" and replaces the history item with a new empty one, so
                // no path kept from before stays in use.
                controller.Data.Zentrale.SendungsLieferant.SignaturType = "0";
                controller.Data.Zentrale.SendungsLieferant.HistoryItemList.HistoryItem = new HistoryItem();
            }

            // For type "1", a stick name other than the two fixed names resets the type and the
            // history item like the corrupt type above.
            if (controller.Data.Zentrale.SendungsLieferant.SignaturType == "1")
            {
                // String.Equals is ordinal and case-sensitive, so a name that differs only in case
                // resets the setting too. A null StickName also fails both comparisons and resets
                // it.
                if (!String.Equals(controller.Data.Zentrale.SendungsLieferant.StickName, "StarKey100 (ELSTER-Stick)") && !String.Equals(controller.Data.Zentrale.SendungsLieferant.StickName, "G&D StarSign USB Token für ELSTER"))
                {
                    controller.Data.Zentrale.SendungsLieferant.SignaturType = "0";
                    controller.Data.Zentrale.SendungsLieferant.HistoryItemList.HistoryItem = new HistoryItem();
                }
            }

            // Kept before the helpers run, because SetEnabledOptions and the CertificateController
            // property read it.
            _controller = controller;

            // Must come before InitializeDataBindings. The SelectedValueChanged handler added
            // there has to be subscribed before the binding subscribes its own handler, so it
            // still sees the old type.
            InitializeData(controller.CertificateController);
            InitializeDataBindings(controller.CertificateController);
            // Sets the checkbox from the stored option while no CheckStateChanged handler is
            // attached yet, so loading the value writes nothing back.
            SetEnabledOptions();
            // Attached last. From here on, every user toggle is stored.
            storeCertificateTemporary.CheckStateChanged += OnCheckStateChanged;
        }

		/// <summary>
		/// Copies the stored storeCertificateTemporary option into the checkbox of the same name.
		/// </summary>
		private void SetEnabledOptions()
        {
            storeCertificateTemporary.Checked = _controller.GetOption(ConfigController.OptionType.storeCertificateTemporary);
        }

		private void OnCheckStateChanged(object sender, EventArgs eventArgs)
        {
            // The checkbox's Name is parsed as an OptionType member, so the control name must
            // match a member exactly, as storeCertificateTemporary does. A name with no matching
            // member makes Enum.Parse throw.
            ConfigController.OptionType currentOptionType = (ConfigController.OptionType)Enum.Parse(typeof(ConfigController.OptionType), ((CheckBox) sender).Name);

            _controller.SetOption(currentOptionType, ((CheckBox) sender).Checked);
            // The option is set in the controller first, then the same option type is written to
            // the registry.
            _controller.WriteEnabledOptionTypesToRegistry(currentOptionType);
        }

		/// <summary>
		/// The indexes 0 and 1 rely on the order of CertificateTypes. Given the file check, index 0
		/// is the file-based type, and index 1 is the type that needs a chosen list entry. Any
		/// other index, including -1 when nothing is selected, passes.
		/// </summary>
		public override bool Validate()
        {
            switch (cboType.SelectedIndex)
            {
                case 0:
                    if (string.IsNullOrEmpty(cboValue.Text))
                    {
                        MessageBox.Show(
                            Resources.ElsterConfigPageCertificate_Validate_SelectSoftwareCertificate,
                            Resources.Error);
                        return false;
                    }
                    // File.Exists also returns false for a malformed path or one the process
                    // cannot access, so those get the not-found message as well.
                    if (!File.Exists(cboValue.Text))
                    {
                        MessageBox.Show(
                            Resources.ElsterConfigPageCertificate_Validate_SoftwareCertificateNotFound,
                            Resources.Error);
                        return false;
                    }
                    break;

                case 1:
                    // For index 1, typed text is not enough: an entry of the list must be
                    // selected.
                    if (cboValue.SelectedIndex < 0)
                    {
                        MessageBox.Show(
                            Resources.ElsterConfigPageCertificate_Validate_SelectStickCertificate,
                            Resources.Error);
                        return false;
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// A shortcut that reads through _controller each time, so it works only after Initialize.
        /// </summary>
        private CertificateController CertificateController
        {
            get { return _controller.CertificateController; }
        }

        private void InitializeData(CertificateController certificateController)
        {
            // After a type change, the controller's current certificate is put back into cboValue.
            // The labels and the info panel are then adapted to the new type.
            cboType.SelectedIndexChanged += (sender, args) =>
                                                {
                                                    cboValue.SelectedItem = certificateController.SelectedCertificateModel;
                                                    UpdateCertificatePage();
                                                    UpdateCertificateInfoPanel();
                                                };

            // With no certificate to choose from, a typed path is taken like a chosen one when the
            // combo is left (for "Passwort" or OK).
            cboValue.Leave += (sender, args) =>
                {
                    // Only registers text when the controller has no certificate selected. Leaving
                    // an empty combo, or leaving with a certificate already selected, adds
                    // nothing.
                    if (cboValue.Text.Length > 0 && certificateController.SelectedCertificateModel == null)
                    {
                        certificateController.AddSoftwareCertificate(cboValue.Text);
                    }
                };

            // The binding switches the controller before SelectionChangeCommitted comes, so the
            // type and certificate before a change are kept here, ahead of the binding's handler.
            CertificateModel selectedCertModel = null;
            // Both locals are captured by the two handlers below and shared between them.
            CertificateTypeModel selectedCertType = null;
            // Runs before the binding's own handler, because it was subscribed first. It therefore
            // records the certificate and type that are in effect before the change.
            cboType.SelectedValueChanged += (sender, args) =>
                {
                    selectedCertModel = certificateController.SelectedCertificateModel;
                    selectedCertType = certificateController.SelectedCertificateType;
                };

            cboType.SelectionChangeCommitted += (sender, args) =>
                {
                    // The newly committed type. The check below needs it only to be non-null; its
                    // value is not otherwise used.
                    var newSelectedCertType = cboType.SelectedItem as CertificateTypeModel;

                    // Nothing needs protecting when there was no previous certificate or type. The
                    // change then goes through without any question.
                    if (selectedCertModel == null
                        || selectedCertType == null
                        || newSelectedCertType == null)
                    {
                        return;
                    }

                    bool changeCert = CertificateChangeIsPossible(selectedCertModel);

                    if (!changeCert)
                    {
                        // Setting SelectedItem back also runs the binding again, so the controller
                        // returns to the previous type as well.
                        cboType.SelectedItem = selectedCertType;
                    }
                };

            // The info panel is refreshed on every certificate change. The name box is filled only
            // for software certificates; for other types it keeps its text but is hidden by
            // UpdateCertificatePage.
            cboValue.SelectedIndexChanged += (sender, args) =>
                                                {
                                                    UpdateCertificateInfoPanel();
                                                    var softwareCertificate = certificateController.SelectedCertificateModel as SoftwareCertificateModel;
                                                    if (softwareCertificate != null)
                                                    {
                                                        txtBoxCertificateName.Text = softwareCertificate.Name;
                                                    }
                                                };

            // The binding also switches the certificate before SelectionChangeCommitted comes, and
            // rebuilds the list, so the certificate before a pick is kept when the list is opened.
            CertificateModel certModelBeforePick = null;
            // Holds the certificate from the latest DropDown. It stays null until the list has
            // been opened once.
            cboValue.DropDown += (sender, args) => certModelBeforePick = certificateController.SelectedCertificateModel;

            cboValue.SelectionChangeCommitted += (sender, args) =>
                {
                    // Uses the DropDown snapshot, not the shared selectedCertModel of the type
                    // combo.
                    var selectedCertModel = certModelBeforePick;

                    if (selectedCertModel == null)
                        return;

                    bool changeCert = CertificateChangeIsPossible(selectedCertModel);

                    if (!changeCert)
                    {
                        // Re-selecting the previous model undoes the pick, both in the combo and,
                        // through the binding, in the controller.
                        cboValue.SelectedItem = selectedCertModel;
                    }
                };

            // The registry is read once when the page is initialized, so the warning labels do not
            // follow later changes.
            SetTestModeInfo();
            SetValidationModeInfo();
        }

        private void InitializeDataBindings(CertificateController certificateController)
        {
            // With ValueMember null, SelectedValue is the list item itself. This lets the bindings
            // below exchange model objects directly with the controller.
            cboValue.ValueMember = null;
            cboValue.DisplayMember = "Identifier";
            cboValue.DataSource = certificateController.Certificates;

            cboType.ValueMember = null;
            cboType.DisplayMember = "Name";
            cboType.DataSource = certificateController.CertificateTypes;

            // OnPropertyChanged pushes every selection change to SelectedCertificateType right
            // away, instead of waiting for validation.
            cboType.DataBindings.Add("SelectedValue", certificateController, "SelectedCertificateType", true, DataSourceUpdateMode.OnPropertyChanged);
            // Sets the starting selection explicitly from the controller once the list and the
            // binding are in place.
            cboType.SelectedItem = certificateController.SelectedCertificateType;

            // The same pattern as for the type: the selected list item is the CertificateModel
            // object stored in SelectedCertificateModel.
            cboValue.DataBindings.Add("SelectedValue", certificateController, "SelectedCertificateModel", true, DataSourceUpdateMode.OnPropertyChanged);
            cboValue.SelectedItem = certificateController.SelectedCertificateModel;
        }

        /// <summary>
        /// Only SoftwarePse and Stick change the layout. Any other TypeId, or no selection, leaves
        /// the controls as they were.
        /// </summary>
        private void UpdateCertificatePage()
        {
            var selectedCertificateType = cboType.SelectedItem as CertificateTypeModel;

            if (selectedCertificateType == null)
                return;

            switch (selectedCertificateType.TypeId)
            {
                case CertificateType.SoftwarePse:
                    btnDirectory.Visible = true;
                    lblCertificates.Text = Resources.Directory;
                    lblHinweis.Visible = true;
                    lblHinweis.Text = Resources.DirectoryHint;
                    // The password button stays visible for both handled types.
                    btnPin.Visible = true;

                    lblName.Visible = true;
                    txtBoxCertificateName.Visible = true;
                    break;
                case CertificateType.Stick:
                    btnDirectory.Visible = false;
                    lblHinweis.Visible = false;
                    lblCertificates.Text = Resources.Sticktype;
                    btnPin.Visible = true;

                    // The name row is hidden for sticks, so the software name left in the text box
                    // is not shown.
                    lblName.Visible = false;
                    txtBoxCertificateName.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// With no stored PIN there is nothing to overwrite, so the change is allowed without a
        /// question. Otherwise only No blocks it; Yes, and any other dialog result, allow it.
        /// </summary>
        private static bool OverwriteStoredPassword(CertificateModel certificateModel)
        {
            if (string.IsNullOrEmpty(certificateModel.Pin))
            {
                return true;
            }

            var result = MessageBox.Show(Resources.ElsterConfigPageCertificate_OverwriteStoredPassword,
                                         Resources.ConfigCaption,
                                         MessageBoxButtons.YesNo,
                                         MessageBoxIcon.None);

            switch (result)
            {
                case DialogResult.Yes:
                    return true;
                case DialogResult.No:
                    return false;

                default:
                    return true;
            }
        }

        /// <summary>
        /// The label is shown only when the registry string is exactly "1". A missing value or any
        /// other text leaves it hidden, since string.Equals with null is false.
        /// </summary>
        private void SetTestModeInfo()
        {
            string testMerker = RegUtil.GetRegString("HKEY_CURRENT_USER\\Software\\Tallatix\\elektronische Steueranmeldung\\Testmerker");
            lblTestmerker.Visible = string.Equals(testMerker, "1");
        }

        /// <summary>
        /// Same rule as SetTestModeInfo, read from a second registry value.
        /// </summary>
        private void SetValidationModeInfo()
        {
            string onlyValidation = RegUtil.GetRegString("HKEY_CURRENT_USER\\Software\\Tallatix\\elektronische Steueranmeldung\\Optionen\\OnlyValidationNoTransmission");
            lblOnlyValidation.Visible = string.Equals(onlyValidation, "1");
        }

        /// <summary>
        /// Repeats the checks of Validate without message boxes. ShowCertificateInfoNotAvailable
        /// uses it to choose its text.
        /// </summary>
        private bool ValidateSilently()
        {
            switch (cboType.SelectedIndex)
            {
                case 0:
                    if (string.IsNullOrEmpty(cboValue.Text))
                    {
                        return false;
                    }

                    if (!File.Exists(cboValue.Text))
                    {
                        return false;
                    }
                    break;

                case 1:
                    if (cboValue.SelectedIndex < 0)
                    {
                        return false;
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Derives the panel state from the selection. A software PSE with Info null gives
        /// NotAvailable, any other type with Info null gives CertificateNotConnected, and a
        /// certificate with Info gives Available. With no certificate the panel is cleared; with no
        /// type it is left unchanged.
        /// </summary>
        private void UpdateCertificateInfoPanel()
        {
            var certificateModel = cboValue.SelectedItem as CertificateModel;

            if (certificateModel == null)
            {
                ShowNoCertificateSelected();
                return;
            }

            var certificateTypeModel = cboType.SelectedItem as CertificateTypeModel;

            if (certificateTypeModel == null)
                return;

            CertificateInfoState certInfoState;

            if (certificateTypeModel.TypeId == CertificateType.SoftwarePse)
                certInfoState = certificateModel.Info == null
                    ? CertificateInfoState.NotAvailable
                    : CertificateInfoState.Available;

            else
                certInfoState = certificateModel.Info == null
                    ? CertificateInfoState.CertificateNotConnected
                    : CertificateInfoState.Available;

            UpdateCertificateInfoPanel(certInfoState, certificateModel);
        }

        /// <summary>
        /// Also called by BtnPinClick with a state that comes from the controller. A state outside
        /// the three handled ones throws.
        /// </summary>
        private void UpdateCertificateInfoPanel(CertificateInfoState infoState, CertificateModel certificateModel)
        {
            switch (infoState)
            {
                case CertificateInfoState.NotAvailable:
                {
                    ShowCertificateInfoNotAvailable();
                    break;
                }
                case CertificateInfoState.Available:
                {
                    ShowCertificateInfo(certificateModel);
                    break;
                }
                case CertificateInfoState.CertificateNotConnected:
                {
                    ShowWrongCertificateSelected();
                    break;
                }

                default:
                    throw new ArgumentOutOfRangeException("infoState");
            }
        }

        /// <summary>
        /// Hides the details and shows the red label with the wrong-certificate text.
        /// </summary>
        private void ShowWrongCertificateSelected()
        {
            panelCertificateInfo.Hide();

            int oldHeight = lblNoCertificateInfoAvailable.Height;

            lblNoCertificateInfoAvailable.Text = Resources.ElsterConfigPageCertificate_ShowWrongCertificateSelected;
            // The label sizes itself to its text, so Top is shifted by half the change in height
            // to keep it centred. For example, a height going from 13 to 26 gives (13 - 26) / 2 =
            // -6, so the label moves up 6 pixels.
            lblNoCertificateInfoAvailable.Top += (oldHeight - lblNoCertificateInfoAvailable.Height) / 2;
            lblNoCertificateInfoAvailable.Show();
        }

        /// <summary>
        /// Hides both the details and the message, leaving the group box empty.
        /// </summary>
        private void ShowNoCertificateSelected()
        {
            panelCertificateInfo.Hide();
            lblNoCertificateInfoAvailable.Hide();
        }

        /// <summary>
        /// Expects Info not to be null. UpdateCertificateInfoPanel picks Available only when Info
        /// is set; from BtnPinClick, the state comes from the controller.
        /// </summary>
        private void ShowCertificateInfo(CertificateModel certificateModel)
        {
            lblNoCertificateInfoAvailable.Hide();
            panelCertificateInfo.Show();

            switch (certificateModel.Info.RegisterType)
            {
                case CertificateRegisterType.Individual:
                    txtBxCertificateType.Text = Resources.ElsterConfigPageCertificate_ShowCertificateInfo_Persönliches_Zertifikat;
                    break;
                case CertificateRegisterType.Organization:
                    txtBxCertificateType.Text = Resources.ElsterConfigPageCertificate_ShowCertificateInfo_Organisationszertifikat;
                    break;

                default:
                    txtBxCertificateType.Text = Resources.ElsterConfigPageCertificate_ShowCertificateInfo_Sonstiger_Zertifikatstyp;
                    break;
            }
            // The fixed pattern and the invariant culture give day.month.four-digit year, whatever
            // the user's regional settings are.
            txtBxValidTo.Text = certificateModel.Info.ValidTo.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);

            // Valid gives black "valid until", WarningRange gives dark orange with the same text,
            // and Expired gives red "expired on". Any other state throws.
            var dateState = CertificateController.ValidationDateState(certificateModel);
            switch (dateState)
            {
                case CertificateValidationDateState.Valid:
                    lblValidTo.Text = Resources.ElsterConfigPageCertificate_ShowCertificateInfo_Gültig_bis;
                    lblValidTo.ForeColor = System.Drawing.Color.Black;
                    break;
                case CertificateValidationDateState.Expired:
                    lblValidTo.Text = Resources.ElsterConfigPageCertificate_ShowCertificateInfo_Abgelaufen_am;
                    lblValidTo.ForeColor = System.Drawing.Color.Red;
                    break;
                case CertificateValidationDateState.WarningRange:
                    lblValidTo.Text = Resources.ElsterConfigPageCertificate_ShowCertificateInfo_Gültig_bis;
                    lblValidTo.ForeColor = System.Drawing.Color.DarkOrange;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// When the page would pass validation, the information is only unavailable. Otherwise the
        /// selection itself is reported as wrong.
        /// </summary>
        private void ShowCertificateInfoNotAvailable()
        {
            panelCertificateInfo.Hide();
            lblNoCertificateInfoAvailable.Show();

            lblNoCertificateInfoAvailable.Text = ValidateSilently()
                                                     ? Resources.ElsterConfigPageCertificate_ShowNoCertificateInfoAvailable
                                                     : Resources.ElsterConfigPageCertificate_ShowWrongCertificateSelected;
        }

        /// <summary>
        /// Does nothing unless both a certificate and a type are selected. The controller's
        /// ExtractCertificateInfo supplies the state that the panel then shows.
        /// </summary>
        private void BtnPinClick(object sender, EventArgs e)
        {
            var certificateModel = cboValue.SelectedItem as CertificateModel;
            var certificateTypeModel = cboType.SelectedItem as CertificateTypeModel;

            if (certificateModel == null
                || certificateTypeModel == null)
            {
                return;
            }

            var infoState = _controller.ExtractCertificateInfo(certificateModel, certificateTypeModel);

            UpdateCertificateInfoPanel(infoState, certificateModel);
        }

        /// <summary>
        /// Asks the change questions only when a certificate is already selected. A refusal, a
        /// cancelled dialog or a null result from AddSoftwareCertificate leaves the selection as it
        /// was.
        /// </summary>
        private void BtnDirectoryClick(object sender, EventArgs e)
        {
            var selectedCertificateModel = cboValue.SelectedItem as CertificateModel;
            if (selectedCertificateModel != null)
            {
                bool changeCert = CertificateChangeIsPossible(selectedCertificateModel);

                if (!changeCert)
                {
                    return;
                }
            }

            // The dialog is set up for .pfx files in InitializeComponent.
            if (ofn.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            selectedCertificateModel = CertificateController.AddSoftwareCertificate(ofn.FileName);

            if (selectedCertificateModel == null)
                return;

            // The rebuilt list can leave the combo without a selection; the chosen file is
            // selected again, as after a type change.
            cboValue.SelectedItem = selectedCertificateModel;
            UpdateCertificateInfoPanel();
        }

        private void cboValue_TextUpdate(object sender, EventArgs e)
        {
            // Typed text goes straight into the history item's Path on every keystroke, with no
            // validation; an empty history gets its first item here.
            (_controller.Data.Zentrale.SendungsLieferant.HistoryItemList.HistoryItem ??= new HistoryItem()).Path = cboValue.Text;
        }

        /// <summary>
        /// wird hier verwendet um ungewolltem Zertifikatswechsel zu verhindern.
        /// </summary>
        /// <param name="certificateModel">zur Validation verwendetes Zertifikat</param>
        /// <returns>True wenn .Wechsel vom Zertifikat möglich ist. False wenn Wechsel verhindert wird.</returns>
        private bool CertificateChangeIsPossible(CertificateModel certificateModel)
        {
            // The database question comes first. Declining it ends the check before the password
            // question is asked.
            bool goOn = ContinueDespiteCertainConditions();
            if (!goOn)
            {
                return false;
            }

            // Reached only when the user continued, or when no database conditions were reported.
            var changeCert = OverwriteStoredPassword(certificateModel);
            if (!changeCert)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gibt es bestimmte Gegebenheiten in der Datenbank für die ein Zertifikatswechsel nicht empfohlen ist?
        /// Falls Ja, dann müssen der Anwender entscheiden ob er fortfahren will.
        /// </summary>
        /// <returns>True wenn  trotz Empfehlung fortgefahren werden möchte. False wenn Fortfahren doch nicht gewünscht ist.</returns>
        private bool ContinueDespiteCertainConditions()
        {
            // Asks only when the controller reports such cases; otherwise the change is allowed
            // without a dialog.
            if (_controller.DatabaseContainsCertainCases())
            {
                int answer = LxTaskDialog.ShowCommandBox(
                                    Resources.ConfigCaption,
                                    "Möchten Sie Ihr Zertifikat wechseln?",
                                    "Bitte beachten Sie, dass bei einem Zertifikatswechsel folgende Aktionen in Tallatix lohn+gehalt notwendig sind:" +
                                    "\n\n" +
                                    "- Holen Sie vor dem Zertifikatswechsel unbedingt offene LStB-Übertragungsprotokolle und ELStAM-Änderungslisten ab." +
                                    "\n\n" +
                                    "- Führen Sie nach dem Zertifikatswechsel im Menü 'Extras - ELStAM - ELStAM Meldungen' einen Wechsel des Datenübermittlers durch.",
                                    "",
                                    "",
                                    "",
                                    "Zertifikat wechseln|Abbrechen");
                // Only a result of 1 stops the change. Every other value returned by the command
                // box lets it continue.
                if (answer == 1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Opens the registration web page with the shell's default handler, in a maximized window.
        /// </summary>
        private void BtnRegisterClick(object sender, EventArgs e)
        {
            var registerProcess = new ProcessStartInfo
                                      {
                                          UseShellExecute = true,
                                          Verb = "open",
                                          WindowStyle = ProcessWindowStyle.Maximized,
                                          FileName = @"https://www.elsteronline.de/eportal/"
                                      };
            try
            {
                // A failure to start the browser is only logged as a warning. The user sees no
                // message.
                Process.Start(registerProcess);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Fehler in ElsterConfigPageCertificate::BtnRegisterClick");
            }
        }

        /// <summary>
        /// Opens the help page on certificate renewal in the same way as BtnRegisterClick,
        /// including its logging on failure.
        /// </summary>
        private void BtnShowCertificateInfosClick(object sender, EventArgs e)
        {
            var infoProcess = new ProcessStartInfo
                                  {
                                      UseShellExecute = true, 
                                      Verb = "open",
                                      WindowStyle = ProcessWindowStyle.Maximized,
                                      FileName = @"https://www.tallatix.de/support/faq/faq-beitrag/000002203/"
                                  };
            try
            {
                Process.Start(infoProcess);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Fehler in ElsterConfigPageCertificate::BtnShowCertificateInfosClick");
            }
        }

        /// <summary>
        /// Disposes the component container when there is one, then lets the base page dispose its
        /// own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Creates and places the controls and wires the button clicks and cboValue.TextUpdate. The
        /// other combo handlers and the data bindings are attached later, in Initialize. Both
        /// combos have CausesValidation set to false.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtBoxGeneralInfo = new System.Windows.Forms.Label();
            this.btnRegister = new System.Windows.Forms.Button();
            this.lblTestmerker = new System.Windows.Forms.Label();
            this.lblOnlyValidation = new System.Windows.Forms.Label();
            this.btnPin = new System.Windows.Forms.Button();
            this.ofn = new System.Windows.Forms.OpenFileDialog();
            this.cboValue = new System.Windows.Forms.ComboBox();
            this.btnDirectory = new System.Windows.Forms.Button();
            this.lblCertificateType = new System.Windows.Forms.Label();
            this.cboType = new System.Windows.Forms.ComboBox();
            this.lblCertificates = new System.Windows.Forms.Label();
            this.lblHinweis = new System.Windows.Forms.Label();
            this.CertificateInfoBox = new System.Windows.Forms.GroupBox();
            this.lblNoCertificateInfoAvailable = new System.Windows.Forms.Label();
            this.panelCertificateInfo = new System.Windows.Forms.Panel();
            this.lblType = new System.Windows.Forms.Label();
            this.txtBxCertificateType = new System.Windows.Forms.TextBox();
            this.txtBxValidTo = new System.Windows.Forms.TextBox();
            this.lblValidTo = new System.Windows.Forms.Label();
            this.btnShowCertificateInfos = new System.Windows.Forms.Button();
            this.lblName = new System.Windows.Forms.Label();
            this.txtBoxCertificateName = new System.Windows.Forms.TextBox();
            this.storeCertificateTemporary = new System.Windows.Forms.CheckBox();
            this.CertificateInfoBox.SuspendLayout();
            this.panelCertificateInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.Margin = new System.Windows.Forms.Padding(0);
            this.labelTitle.Size = new System.Drawing.Size(109, 18);
            this.labelTitle.Text = "ELSTER Zertifikat";
            // 
            // labelSubtitle
            // 
            this.labelSubtitle.Margin = new System.Windows.Forms.Padding(0);
            // 
            // txtBoxGeneralInfo
            // 
            this.txtBoxGeneralInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtBoxGeneralInfo.AutoEllipsis = true;
            this.txtBoxGeneralInfo.Location = new System.Drawing.Point(11, 102);
            this.txtBoxGeneralInfo.Name = "txtBoxGeneralInfo";
            this.txtBoxGeneralInfo.Size = new System.Drawing.Size(542, 42);
            this.txtBoxGeneralInfo.TabIndex = 9;
            // 
            // btnRegister
            // 
            this.btnRegister.Location = new System.Drawing.Point(173, 157);
            this.btnRegister.Name = "btnRegister";
            this.btnRegister.Size = new System.Drawing.Size(222, 28);
            this.btnRegister.TabIndex = 11;
            this.btnRegister.Text = "Zertifikat beantragen oder registrieren";
            this.btnRegister.UseVisualStyleBackColor = true;
            this.btnRegister.Click += new System.EventHandler(this.BtnRegisterClick);
            // 
            // lblTestmerker
            // 
            this.lblTestmerker.AutoSize = true;
            this.lblTestmerker.ForeColor = System.Drawing.Color.Red;
            this.lblTestmerker.Location = new System.Drawing.Point(437, 70);
            this.lblTestmerker.Name = "lblTestmerker";
            this.lblTestmerker.Size = new System.Drawing.Size(137, 13);
            this.lblTestmerker.TabIndex = 14;
            this.lblTestmerker.Text = "--- Testmerker ist aktiviert ---";
            this.lblTestmerker.Visible = false;
            // 
            // lblOnlyValidation
            // 
            this.lblOnlyValidation.AutoSize = true;
            this.lblOnlyValidation.ForeColor = System.Drawing.Color.Red;
            this.lblOnlyValidation.Location = new System.Drawing.Point(249, 70);
            this.lblOnlyValidation.Name = "lblOnlyValidation";
            this.lblOnlyValidation.Size = new System.Drawing.Size(171, 13);
            this.lblOnlyValidation.TabIndex = 34;
            this.lblOnlyValidation.Text = "--- Nur Validierung, kein Versand ---";
            this.lblOnlyValidation.Visible = false;
            // 
            // btnPin
            // 
            this.btnPin.Location = new System.Drawing.Point(452, 378);
            this.btnPin.Name = "btnPin";
            this.btnPin.Size = new System.Drawing.Size(101, 28);
            this.btnPin.TabIndex = 20;
            this.btnPin.Text = "Passwort Eingabe";
            this.btnPin.UseVisualStyleBackColor = true;
            this.btnPin.Click += new System.EventHandler(this.BtnPinClick);
            // 
            // ofn
            // 
            this.ofn.DefaultExt = "pfx";
            this.ofn.Filter = "\"Zertifikat-Datei (*.pfx)|*.pfx||\"";
            // 
            // cboValue
            // 
            this.cboValue.CausesValidation = false;
            this.cboValue.FormattingEnabled = true;
            this.cboValue.Location = new System.Drawing.Point(107, 280);
            this.cboValue.Name = "cboValue";
            this.cboValue.Size = new System.Drawing.Size(358, 21);
            this.cboValue.TabIndex = 25;
            this.cboValue.TextUpdate += new System.EventHandler(this.cboValue_TextUpdate);
            // 
            // btnDirectory
            // 
            this.btnDirectory.Location = new System.Drawing.Point(471, 278);
            this.btnDirectory.Name = "btnDirectory";
            this.btnDirectory.Size = new System.Drawing.Size(82, 23);
            this.btnDirectory.TabIndex = 29;
            this.btnDirectory.Text = "Durchsuchen";
            this.btnDirectory.UseVisualStyleBackColor = true;
            this.btnDirectory.Click += new System.EventHandler(this.BtnDirectoryClick);
            // 
            // lblCertificateType
            // 
            this.lblCertificateType.AutoSize = true;
            this.lblCertificateType.Location = new System.Drawing.Point(8, 198);
            this.lblCertificateType.Name = "lblCertificateType";
            this.lblCertificateType.Size = new System.Drawing.Size(89, 13);
            this.lblCertificateType.TabIndex = 22;
            this.lblCertificateType.Text = "Art des Zertifikats*";
            // 
            // cboType
            // 
            this.cboType.CausesValidation = false;
            this.cboType.FormattingEnabled = true;
            this.cboType.Location = new System.Drawing.Point(107, 195);
            this.cboType.Name = "cboType";
            this.cboType.Size = new System.Drawing.Size(358, 21);
            this.cboType.TabIndex = 23;
            // 
            // lblCertificates
            // 
            this.lblCertificates.AutoSize = true;
            this.lblCertificates.Location = new System.Drawing.Point(8, 283);
            this.lblCertificates.Name = "lblCertificates";
            this.lblCertificates.Size = new System.Drawing.Size(48, 13);
            this.lblCertificates.TabIndex = 24;
            this.lblCertificates.Text = "Zertifikat*";
            // 
            // lblHinweis
            // 
            this.lblHinweis.AutoSize = true;
            this.lblHinweis.Location = new System.Drawing.Point(8, 229);
            this.lblHinweis.Name = "lblHinweis";
            this.lblHinweis.Size = new System.Drawing.Size(44, 13);
            this.lblHinweis.TabIndex = 26;
            this.lblHinweis.Text = "Hinweis";
            // 
            // CertificateInfoBox
            // 
            this.CertificateInfoBox.Controls.Add(this.lblNoCertificateInfoAvailable);
            this.CertificateInfoBox.Controls.Add(this.panelCertificateInfo);
            this.CertificateInfoBox.Location = new System.Drawing.Point(11, 319);
            this.CertificateInfoBox.Name = "CertificateInfoBox";
            this.CertificateInfoBox.Size = new System.Drawing.Size(542, 49);
            this.CertificateInfoBox.TabIndex = 30;
            this.CertificateInfoBox.TabStop = false;
            this.CertificateInfoBox.Text = "Zertifikatsinfos";
            // 
            // lblNoCertificateInfoAvailable
            // 
            this.lblNoCertificateInfoAvailable.AutoSize = true;
            this.lblNoCertificateInfoAvailable.ForeColor = System.Drawing.Color.Red;
            this.lblNoCertificateInfoAvailable.Location = new System.Drawing.Point(96, 13);
            this.lblNoCertificateInfoAvailable.Name = "lblNoCertificateInfoAvailable";
            this.lblNoCertificateInfoAvailable.Size = new System.Drawing.Size(0, 13);
            this.lblNoCertificateInfoAvailable.TabIndex = 32;
            // 
            // panelCertificateInfo
            // 
            this.panelCertificateInfo.Controls.Add(this.lblType);
            this.panelCertificateInfo.Controls.Add(this.txtBxCertificateType);
            this.panelCertificateInfo.Controls.Add(this.txtBxValidTo);
            this.panelCertificateInfo.Controls.Add(this.lblValidTo);
            this.panelCertificateInfo.Location = new System.Drawing.Point(96, 18);
            this.panelCertificateInfo.Name = "panelCertificateInfo";
            this.panelCertificateInfo.Size = new System.Drawing.Size(358, 20);
            this.panelCertificateInfo.TabIndex = 4;
            this.panelCertificateInfo.Visible = false;
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Location = new System.Drawing.Point(-3, 3);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(25, 13);
            this.lblType.TabIndex = 5;
            this.lblType.Text = "Typ";
            // 
            // txtBxCertificateType
            // 
            this.txtBxCertificateType.CausesValidation = false;
            this.txtBxCertificateType.Location = new System.Drawing.Point(28, 0);
            this.txtBxCertificateType.Name = "txtBxCertificateType";
            this.txtBxCertificateType.ReadOnly = true;
            this.txtBxCertificateType.Size = new System.Drawing.Size(137, 20);
            this.txtBxCertificateType.TabIndex = 5;
            // 
            // txtBxValidTo
            // 
            this.txtBxValidTo.CausesValidation = false;
            this.txtBxValidTo.Location = new System.Drawing.Point(283, 0);
            this.txtBxValidTo.Name = "txtBxValidTo";
            this.txtBxValidTo.ReadOnly = true;
            this.txtBxValidTo.Size = new System.Drawing.Size(75, 20);
            this.txtBxValidTo.TabIndex = 5;
            // 
            // lblValidTo
            // 
            this.lblValidTo.Location = new System.Drawing.Point(182, 3);
            this.lblValidTo.Name = "lblValidTo";
            this.lblValidTo.Size = new System.Drawing.Size(95, 17);
            this.lblValidTo.TabIndex = 5;
            this.lblValidTo.Text = "Gültig bis";
            this.lblValidTo.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // btnShowCertificateInfos
            // 
            this.btnShowCertificateInfos.Location = new System.Drawing.Point(11, 378);
            this.btnShowCertificateInfos.Name = "btnShowCertificateInfos";
            this.btnShowCertificateInfos.Size = new System.Drawing.Size(187, 28);
            this.btnShowCertificateInfos.TabIndex = 31;
            this.btnShowCertificateInfos.Text = "Infos zur Zertifikatsverlängerung";
            this.btnShowCertificateInfos.UseVisualStyleBackColor = true;
            this.btnShowCertificateInfos.Click += new System.EventHandler(this.BtnShowCertificateInfosClick);
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(8, 255);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(35, 13);
            this.lblName.TabIndex = 32;
            this.lblName.Text = "Name";
            // 
            // txtBoxCertificateName
            // 
            this.txtBoxCertificateName.CausesValidation = false;
            this.txtBoxCertificateName.Location = new System.Drawing.Point(107, 252);
            this.txtBoxCertificateName.Name = "txtBoxCertificateName";
            this.txtBoxCertificateName.ReadOnly = true;
            this.txtBoxCertificateName.Size = new System.Drawing.Size(358, 20);
            this.txtBoxCertificateName.TabIndex = 33;
            // 
            // storeCertificateTemporary
            // 
            this.storeCertificateTemporary.AutoSize = true;
            this.storeCertificateTemporary.Location = new System.Drawing.Point(13, 418);
            this.storeCertificateTemporary.Margin = new System.Windows.Forms.Padding(4);
            this.storeCertificateTemporary.Name = "storeCertificateTemporary";
            this.storeCertificateTemporary.Size = new System.Drawing.Size(513, 17);
            this.storeCertificateTemporary.TabIndex = 35;
            this.storeCertificateTemporary.Text = "ELSTER Software Zertifikate dürfen vorübergehend für die LStB Protokollabholung gespeichert werden";
            this.storeCertificateTemporary.UseVisualStyleBackColor = true;
            // 
            // ElsterConfigPageCertificate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.Controls.Add(this.storeCertificateTemporary);
            this.Controls.Add(this.lblOnlyValidation);
            this.Controls.Add(this.txtBoxCertificateName);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.btnShowCertificateInfos);
            this.Controls.Add(this.CertificateInfoBox);
            this.Controls.Add(this.cboValue);
            this.Controls.Add(this.btnDirectory);
            this.Controls.Add(this.lblCertificateType);
            this.Controls.Add(this.cboType);
            this.Controls.Add(this.lblCertificates);
            this.Controls.Add(this.lblHinweis);
            this.Controls.Add(this.btnPin);
            this.Controls.Add(this.lblTestmerker);
            this.Controls.Add(this.btnRegister);
            this.Controls.Add(this.txtBoxGeneralInfo);
            this.Name = "ElsterConfigPageCertificate";
            this.Controls.SetChildIndex(this.labelTitle, 0);
            this.Controls.SetChildIndex(this.labelSubtitle, 0);
            this.Controls.SetChildIndex(this.txtBoxGeneralInfo, 0);
            this.Controls.SetChildIndex(this.btnRegister, 0);
            this.Controls.SetChildIndex(this.lblTestmerker, 0);
            this.Controls.SetChildIndex(this.btnPin, 0);
            this.Controls.SetChildIndex(this.lblHinweis, 0);
            this.Controls.SetChildIndex(this.lblCertificates, 0);
            this.Controls.SetChildIndex(this.cboType, 0);
            this.Controls.SetChildIndex(this.lblCertificateType, 0);
            this.Controls.SetChildIndex(this.btnDirectory, 0);
            this.Controls.SetChildIndex(this.cboValue, 0);
            this.Controls.SetChildIndex(this.CertificateInfoBox, 0);
            this.Controls.SetChildIndex(this.btnShowCertificateInfos, 0);
            this.Controls.SetChildIndex(this.lblName, 0);
            this.Controls.SetChildIndex(this.txtBoxCertificateName, 0);
            this.Controls.SetChildIndex(this.lblOnlyValidation, 0);
            this.Controls.SetChildIndex(this.storeCertificateTemporary, 0);
            this.CertificateInfoBox.ResumeLayout(false);
            this.CertificateInfoBox.PerformLayout();
            this.panelCertificateInfo.ResumeLayout(false);
            this.panelCertificateInfo.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
