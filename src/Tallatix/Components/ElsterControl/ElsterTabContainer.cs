/*
 * Hosts the ELSTER area as a COM-visible WinForms control with an outbox tab and a history tab,
 * both fed from one data server. OnLoad runs a silent database update, builds the data server and
 * controller, hands both to the two child controls, then loads view models for the selected tab in
 * the background and finishes on the UI thread. Changing tabs repeats that background load and
 * cancels the change while the other set is still loading. ToggleLoadingState is a plain on/off
 * switch, so every call that starts a loading phase is paired with exactly one that ends it. The
 * host is reached through COM events for closing, rights checks, active companies and help IDs.
 * When the window handle is destroyed, the data server and the control are disposed and the
 * measurement recorder is saved.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Components.ElsterControl20;
using Tallatix.Elster.DataServer;
using Tallatix.Common.UI.ViewHeader;
using Lannetra.Components.Elster.TransmissionInterfaces;
using Lannetra.Components.ElsterUtilities;
using System.Xml;
using Lannetra.Components.Elster.DbUpdate;
using Tallatix.UI;
using ApplicationId = Valvavel.Components.ElsterControl20.ApplicationId;

namespace Tallatix.Components.ElsterControl
{
    /// <summary>
    /// The fixed Guid and ProgId are what COM clients use to find and create this control, and
    /// ClassInterface None means only IElsterTabContainer and the IElsterControlEvents source
    /// interface are exposed to them.
    /// </summary>
    [ComVisible(true)]
    [Guid("717A091C-AA43-4ea9-B29B-4BB6DB6E738F")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IElsterControlEvents))]
    [ComDefaultInterface(typeof(IElsterTabContainer))]
    [ProgId("Tallatix.Components.ElsterControl")]
    public class ElsterTabContainer : UserControl, IElsterTabContainer
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set in OnLoad and disposed and set to null in OnHandleDestroyed, so it is null before
        /// load and after teardown.
        /// </summary>
        private IElsterDataServer _dataServer;

        /// <summary>
        /// Ensures help and news are shown only on the first paint, not on every repaint.
        /// </summary>
        private bool _painted = false;

        /// <summary>
        /// Created in OnLoad; tab selection reads its loading flags, so OnLoad must have run first.
        /// </summary>
        private ElsterController _controller;

        /// <summary>
        /// Current state of the loading switch; true between a ToggleLoadingState that disables the
        /// children and the next one that re-enables them.
        /// </summary>
        private bool _isLoading;

        #region [ ElsterInterfacesProgramId ]

        private enum ElsterInterfacesProgramId
        {
            LogeStd = 0,
            LogePro = 1,
            BuhaStd = 2,
            BuhaPro = 3,
            Bueroeasy = 4,
            Quickbooks = 5,
            Finanzmanager = 6,
            NotDefined = 7
        }

        #endregion

        #region | Construktor / Init, Dispose |

        /// <summary>
        /// Default constructor
        /// </summary>
        public ElsterTabContainer()
        {
            // InitializeComponent creates the tab pages, so it must run before
            // InitializeTabControls selects one of them.
            this.InitializeComponent();
            this.InitializeTabControls();

            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;

            // Only left and right margins come from the UI settings; top and bottom keep the
            // designer values of 0 and 20.
            ManagedUISettings settings = new ManagedUISettings();
            this.panel1.Margin = new System.Windows.Forms.Padding(
                settings.GetMeasure(Tallatix.UI.LxMeasure.Margin_DefaultLeft),
                 panel1.Margin.Top,
                 settings.GetMeasure(Tallatix.UI.LxMeasure.Margin_dialog_right), 
                 panel1.Margin.Bottom);

            viewHeaderControl1.SetLook2009();

            // On the first paint, help and news are shown in whichever child control sits on the
            // selected tab, then the flag stops any later paint from showing them again.
            Paint += delegate (object sender, PaintEventArgs e)
                          {
                              if (!_painted)
                              {
                                  if (elsterTabControl.SelectedTab == tabPageHistory)
                                  {
                                      historyControl.ShowHelpAndNews();
                                  }
                                  else
                                  {
                                      ausgangskorbControl.ShowHelpAndNews();
                                  }

                                  _painted = true;
                              }
                          };
        }

        //Load event has to be overwritten because the sole implementation in User Control class does wlll not work with COM interop
        protected override void OnLoad(EventArgs eventArgs)
        {
            Log.Debug("OnLoad");

            #region Update Database

            // The silent update runs before the data server is created in this method.
            var elsterDbUpdate =  new Lannetra.Components.Elster.DbUpdate.ElsterDbUpdate();
            elsterDbUpdate.StartSilentDbUpdate();

            #endregion

            base.OnLoad(eventArgs);

            #region INFO-ID
            // Start and stop bracket only the data server creation, so the recorded time covers
            // Initialize and CleanupElstamRecords.
            InfoIdMeasurementRecorder.Instance.StartLoadingTimeInitElsterDb();
            _dataServer = GetDataServer();
            InfoIdMeasurementRecorder.Instance.StopLoadingTimeInitElsterDb();
            #endregion

            // Disables both child controls; the matching call is at the end of
            // OnLoadAfterDataLoading.
            ToggleLoadingState();

            _dataServer.CleanOldTaxCases("");
            _controller = new ElsterController(_dataServer);
            // Gets an empty string when the host has no handler or its handler throws.
            _controller.SetActiveCompanies(GetActiveCompanies());
            historyControl.Initialize(this, _controller, _dataServer);
            ausgangskorbControl.Initialize(this, _controller, _dataServer);

            // The task result is a tuple of the outbox flag and the data set; the continuation
            // runs on the captured UI context and is routed through SafelyCallUiThread as well.
            _controller.CreateViewModelsAsync(elsterTabControl.SelectedTab == tabPageAusgangskorb)
                    .ContinueWith(t => SafelyCallUiThread(() => OnLoadAfterDataLoading(t)), TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnLoadAfterDataLoading(Task<Tuple<bool, ElsterDataSet>> task)
        {
            // Result is read only when the task has no exception; on failure only a log entry is
            // written, and the notification, ShowEngel and loading-state steps below still run, so
            // the children are always re-enabled.
            if (task.Exception == null)
            {
                bool forOutbox = task.Result.Item1;
                ElsterDataSet dataSet = task.Result.Item2;

                UpdatePageControl(forOutbox, dataSet);

                #region INFO-ID
                InfoIdMeasurementRecorder.Instance.EvaluateTaxCaseCounts(_dataServer, ApplicationId.TALLATIX_READYTAX);
                #endregion
            }
            else
            {
                Log.Error(task.Exception, "Tallatix.Components.ElsterControl.ElsterTabContainer::OnLoadAfterDataLoading");
            }

            /*
             * IMPORTANT: ShowOutbox/History calls must come before ToggleLoadingState because they include
             * a Control.DoWork call. If that happens while we have a BeginInvoked call still runnning
             * it may cause a co-interop side effect.
            */
            if (EcObject.LstbStateChecker.CheckTaxCases() || EcObject.LstbStateChecker.NeedToShowNotification)
            {
                // When tax cases need attention, the notification is shown against this control's
                // handle and the outbox is brought forward.
                EcObject.LstbStateChecker.ShowNotification(Handle, false);
                this.elsterTabControl.SelectTab(this.tabPageAusgangskorb);
            }
            else if (EcObject.LstbStateChecker.NeedToShowMessage && (this.elsterTabControl.SelectedTab == this.tabPageAusgangskorb))
            {
                this.ausgangskorbControl.ShowLstbErrorStateHinweis();
            }

            ShowEngel();

            ToggleLoadingState();
        }

        //HandleeDestroyed event has to be overwritten because the sole implementation in User Control class will not dispose Controller with COM Interop
        protected override void OnHandleDestroyed(EventArgs eventArgs)
        {
            Log.Info("OnHandleDestroyed");

            // The base handler runs first, then the data server and the control are released.
            base.OnHandleDestroyed(eventArgs);

            // Dispose Dataserver
            if (_dataServer != null)
            {
                _dataServer.Dispose();
                _dataServer = null;
            }

            // Dispose Usercontrol; disposing destroys the handle again, which comes back here.
            if (!Disposing) Dispose();

            // Save Info-Id Recorder
            InfoIdMeasurementRecorder.Instance.Save(ApplicationId.TALLATIX_READYTAX);
        }

        /// <summary>
        /// Ownership moves to the caller by clearing the local after success, so the finally block
        /// disposes the server only when Initialize or CleanupElstamRecords throws; that exception
        /// still reaches OnLoad.
        /// </summary>
        private static IElsterDataServer GetDataServer()
        {
            DataServer dataServer = null;
            try
            {
                dataServer = new DataServer();
                dataServer.Initialize();
                dataServer.CleanupElstamRecords();
                IElsterDataServer result = dataServer;
                dataServer = null;
                return result;
            }
            finally
            {
                if (dataServer != null)
                {
                    dataServer.Dispose();
                }
            }

        }

        /// <summary>
        /// Internal MANAGED Access to DbAccess object
        /// </summary>
        public Valvavel.Components.ElsterControl20.ElsterControl EcObject
        {
            // The state checker used for outbox and history notifications is reached through this
            // object, which belongs to the history control.
            get { return historyControl.ecObject; }
        }

        /// <summary>
        /// Makes the outbox the starting tab; OnLoad bases its first load on this choice.
        /// </summary>
        private void InitializeTabControls()
        {
            elsterTabControl.SelectedTab = tabPageAusgangskorb;
        }
        #endregion

        #region | Tab Events |

        /// <summary>
        /// forOutbox is taken from SelectedTab as it stands when Selecting fires; the same flag
        /// picks the help ID (131175 when true, 131176 when false), the loading flag to check and
        /// the view models to request.
        /// </summary>
        private void elsterTabControltab_Selecting(object sender, TabControlCancelEventArgs e)
        {
            bool forOutbox = elsterTabControl.SelectedTab == tabPageAusgangskorb;

            if (SetActiveControlId != null)
            {
                SetActiveControlId(forOutbox
                                        ? 131175
                                        : 131176);
            }

            // A cancelled change returns before ToggleLoadingState, so an early exit never leaves
            // the on/off switch out of step, and no second load overlaps one still running.
            if (forOutbox
                    ? _controller.ViewModelsForHistoryStillLoading
                    : _controller.ViewModelsForOutboxStillLoading)
            {
                e.Cancel = true;
                return;
            }

            ToggleLoadingState();

            _controller.CreateViewModelsAsync(forOutbox)
                    .ContinueWith(t => SafelyCallUiThread(() => OnTabSelectingAfterDataLoading(t)), TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnTabSelectingAfterDataLoading(Task<Tuple<bool, ElsterDataSet>> task)
        {
            // Same completion path as OnLoad without the notification and ShowEngel steps; the
            // loading state is released whether or not the task failed.
            if (task.Exception == null)
            {
                bool forOutbox = task.Result.Item1;
                ElsterDataSet dataSet = task.Result.Item2;

                UpdatePageControl(forOutbox, dataSet);
            }
            else
            {
                Log.Error(task.Exception, "Tallatix.Components.ElsterControl.ElsterTabContainer::OnTabSelectingAfterDataLoading");
            }


            ToggleLoadingState();
        }

        #endregion

        #region | Button Events |

        /// <summary>
        /// Resets the year filter only for more than 3800 tax cases: 4000 resets it, exactly 3800
        /// does not; the control is closed in both cases.
        /// </summary>
        private void viewHeaderControl1_Clicked(object sender, ViewHeaderEventArgs e)
        {
            // 
            // if more than 3800 tax cases were loaded the year filter should be resetted                
            //
            long totalTaxCaseCount;
            _dataServer.GetTaxDataCount(out totalTaxCaseCount);
            if (totalTaxCaseCount > 3800)
            {
                historyControl.ResetYearFilter();
            }

            CloseControl();
        }

        #endregion

        #region | Construktor / Init, Dispose |

        /// <summary>
        /// Close-Event aufrufen, um ELSTER Modul zu verlassen
        /// </summary>
        public void CloseControl()
        {
            // Nothing happens when the host has not subscribed.
            if (CloseClick != null)
            {
                CloseClick();
            }
        }

        #region ! Custom Event - OnCloseClickHandler !

        public event OnCloseClickHandler CloseClick;

        #endregion

        #endregion

        #region | Druck / Print Events |

        public event OnPrintHandler PrintEngine;

        #endregion

        #region | Events Berechtigungen prüfen |

        /// <summary>
        /// Raised only through GetElsterRights; the host answers through the out parameter.
        /// </summary>
        public event OnElsterRightsHandler ElsterRights;

        #endregion

        #region ! Custom Event - OnHelpClickHandler !

        /// <summary>
        /// Receives the numeric help ID chosen in the tab Selecting handler.
        /// </summary>
        public event OnSetActiveControlIdHandler SetActiveControlId;

        #endregion

        public event OnActiveCompanyHandler ActiveCompanies;
        /// <summary>
        /// Asks the host with the constant 1 and the program path; a thrown exception is logged as
        /// a warning and turns into an empty string instead of reaching the caller.
        /// </summary>
        private string GetActiveCompanies()
        {
            string activeCompanies = string.Empty;
            if (ActiveCompanies != null)
            {
                try
                {
                    ActiveCompanies(out activeCompanies, 1, Helper.GetTallatixProProgPath());
                }
                catch (Exception e)
                {
                    Log.Warn(e, $"Exception in ElsterTabContainer::ActiveCompanies: {e.Message}");
                    return string.Empty;
                }
            }

            return activeCompanies;
        }

        /// <summary>
        /// Rights default to false, so a request is denied when no host handler is attached.
        /// </summary>
        public bool GetElsterRights(string rightsRequest)
        {
            ReassignNewTaxTypesForRightRequest(ref rightsRequest);

            bool rights = false;

            if (ElsterRights != null)
            {
                ElsterRights(rightsRequest, out rights);
            }

            return rights;
        }

        /// <summary>
        /// Expects a RightsRequest root with a TaxType child holding an integer; when any of these
        /// is missing, empty or not numeric, or the XML fails to load, the request is left exactly
        /// as passed in.
        /// </summary>
        private static void ReassignNewTaxTypesForRightRequest(ref string rightsRequest)
        {
            try
            {
                var xmlRoot = new XmlDocument();
                xmlRoot.LoadXml(rightsRequest);

                var requestNode = xmlRoot.SelectSingleNode("RightsRequest");
                if (requestNode == null)
                {
                    return;
                }

                var taxTypeNode = requestNode.SelectSingleNode("TaxType");
                if (taxTypeNode == null)
                {
                    return;
                }

                string taxTypeString = taxTypeNode.InnerText;
                if (string.IsNullOrEmpty(taxTypeString))
                {
                    return;
                }

                int taxTypeValue;
                if (!int.TryParse(taxTypeString, out taxTypeValue))
                {
                    return;
                }

                // Enum.ToObject does not validate, so an integer that is not a defined TaxType
                // passes through the switch and is written back unchanged.
                var newTaxType = (TaxType) Enum.ToObject(typeof (TaxType), taxTypeValue);

                // Reassign new tax types for old prepayments e.g. Jahresadhoc (6) is now monthly adhoc (1) and so on...
                switch (newTaxType)
                {
                    case TaxType.ADHOC:
                    case TaxType.ADV_QUARTERLY:
                    case TaxType.ADV_YEARLY:
                    case TaxType.NOTSPECIFIED:
                        newTaxType = TaxType.ADV_MONTHLY;
                        break;
                    case TaxType.RCHG:
                    case TaxType.RCHG_QUARTERLY:
                    case TaxType.RCHG_YEARLY:
                    case TaxType.RCHG_NOTSPECIFIED:
                        newTaxType = TaxType.RCHG_MONTHLY;
                        break;
                }

                // Tax types outside both groups keep their value; for example RCHG_QUARTERLY
                // becomes the numeric value of RCHG_MONTHLY, while ADV_MONTHLY stays as it is.
                taxTypeString = ((int)newTaxType).ToString();

                taxTypeNode.InnerText = taxTypeString;
                // The ref parameter is replaced only after the whole rewrite succeeded, so an
                // exception above leaves the caller's string untouched.
                rightsRequest = xmlRoot.InnerXml;
            }
            catch (Exception e)
            {
                Log.Warn(e, "Exception in ElsterTabContainer::ReassignNewTaxTypesForRightRequest");
            }
        }

        #region | Button Events |

        /// <summary>
        /// The notification is shown before switching, and the switch goes through the Selecting
        /// handler like a user click.
        /// </summary>
        public void ShowHistory()
        {
            if (EcObject.LstbStateChecker.CheckTaxCases() || EcObject.LstbStateChecker.NeedToShowNotification)
            {
                EcObject.LstbStateChecker.ShowNotification(Handle, false);
            }

            elsterTabControl.SelectTab(tabPageHistory);
        }

        public void ShowOutbox()
        {
            /*
            * Don't change order of if statements or twice shown MessageBox when closing and initializing
            * OR
            * opening outbox by click when already opened ElsterModule
            */
            if (EcObject.LstbStateChecker.CheckTaxCases() || EcObject.LstbStateChecker.NeedToShowNotification)
            {
                EcObject.LstbStateChecker.ShowNotification(Handle, false);
                this.elsterTabControl.SelectTab(this.tabPageAusgangskorb);
            }
            else if (EcObject.LstbStateChecker.NeedToShowMessage && (this.elsterTabControl.SelectedTab == this.tabPageAusgangskorb))
            {
                this.ausgangskorbControl.ShowLstbErrorStateHinweis();
            }
            else
            {
                elsterTabControl.SelectTab(tabPageAusgangskorb);
            }

            // Checks the tab that is actually selected instead of assuming one of the branches
            // above switched to the outbox.
            if (this.elsterTabControl.SelectedTab == this.tabPageAusgangskorb)
            {
                ausgangskorbControl.EnableButtonDelete();
            }
        }

        #endregion

        #region | Handle View Update (Tabpages) |

        /// <summary>
        /// DoEvents lets pending window messages run before the data set is handed to the child
        /// control for the loaded tab.
        /// </summary>
        private void UpdatePageControl(bool forOutbox, ElsterDataSet dataSet)
        {
            System.Windows.Forms.Application.DoEvents();

            if (forOutbox)
            {
                ausgangskorbControl.UpdateData(dataSet);

                ausgangskorbControl.EnableButtonDelete();
            }
            else
            {
                historyControl.UpdateData(dataSet);
            }
        }

        #endregion

        #region | Show Engel |

        /// <summary>
        /// Posts itself to the UI thread when called from another thread, then starts the helper in
        /// both child controls.
        /// </summary>
        private void ShowEngel()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(ShowEngel));
                return;
            }

            // Initialisiere Engel
            historyControl.ShowEngel();
            ausgangskorbControl.ShowEngel();


        }

        #endregion

        #region | Thread / Task handling |

        /// <summary>
        /// Called from another thread, it posts itself back and returns at once; on the UI thread
        /// it runs the action synchronously.
        /// </summary>
        private void SafelyCallUiThread(Action action)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action)(() => SafelyCallUiThread(action)));
                return;
            }

            action();
        }
        #endregion

        #region | Loading state handling |

        /// <summary>
        /// Not a counter: two starts in a row would re-enable the children, so callers must
        /// alternate strictly; the wait cursor is set on both the control and the whole
        /// application.
        /// </summary>
        private void ToggleLoadingState()
        {
            if (_isLoading)
            {
                historyControl.Enabled = true;
                ausgangskorbControl.Enabled = true;

                UseWaitCursor = false;
                System.Windows.Forms.Application.UseWaitCursor = false;

                _isLoading = false;
            }
            else
            {
                historyControl.Enabled = false;
                ausgangskorbControl.Enabled = false;

                UseWaitCursor = true;
                System.Windows.Forms.Application.UseWaitCursor = true;

                _isLoading = true;
            }

            // DoEvents lets the enabled state and cursor change show before the caller continues
            // with long-running work.
            System.Windows.Forms.Application.DoEvents();
        }

        #endregion

        #region StandardCase
        #region Dispose
        /// <summary>
        /// Disposes the designer component container before the base control releases its children
        /// and handle.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.TabControl elsterTabControl;
        private System.Windows.Forms.TabPage tabPageAusgangskorb;
        private System.Windows.Forms.TabPage tabPageHistory;
        private AusgangskorbControl ausgangskorbControl;
        private System.ComponentModel.IContainer components = null;

        #endregion


        #region Component Designer generated code

        /// <summary>
        /// Builds a two-row table with the header on top and a panel holding the tab control below;
        /// each tab page hosts one child control, and the tab Selecting and header Clicked events
        /// are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.elsterTabControl = new System.Windows.Forms.TabControl();
            this.tabPageAusgangskorb = new System.Windows.Forms.TabPage();
            this.tabPageHistory = new System.Windows.Forms.TabPage();
            this.viewHeaderControl1 = new Tallatix.Common.UI.ViewHeader.ViewHeaderControl40();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.ausgangskorbControl = new AusgangskorbControl();
            this.historyControl = new HistoryControl();
            this.elsterTabControl.SuspendLayout();
            this.tabPageAusgangskorb.SuspendLayout();
            this.tabPageHistory.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // elsterTabControl
            // 
            this.elsterTabControl.Controls.Add(this.tabPageAusgangskorb);
            this.elsterTabControl.Controls.Add(this.tabPageHistory);
            this.elsterTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elsterTabControl.Location = new System.Drawing.Point(0, 0);
            this.elsterTabControl.Margin = new System.Windows.Forms.Padding(0);
            this.elsterTabControl.Name = "elsterTabControl";
            this.elsterTabControl.SelectedIndex = 0;
            this.elsterTabControl.Size = new System.Drawing.Size(720, 539);
            this.elsterTabControl.TabIndex = 0;
            this.elsterTabControl.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.elsterTabControltab_Selecting);
            // 
            // tabPageAusgangskorb
            // 
            this.tabPageAusgangskorb.Controls.Add(this.ausgangskorbControl);
            this.tabPageAusgangskorb.Location = new System.Drawing.Point(4, 25);
            this.tabPageAusgangskorb.Name = "tabPageAusgangskorb";
            this.tabPageAusgangskorb.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageAusgangskorb.Size = new System.Drawing.Size(712, 510);
            this.tabPageAusgangskorb.TabIndex = 0;
            this.tabPageAusgangskorb.Text = "Ausgangskorb";
            this.tabPageAusgangskorb.UseVisualStyleBackColor = true;
            // 
            // tabPageHistory
            // 
            this.tabPageHistory.Controls.Add(this.historyControl);
            this.tabPageHistory.Location = new System.Drawing.Point(4, 25);
            this.tabPageHistory.Name = "tabPageHistory";
            this.tabPageHistory.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageHistory.Size = new System.Drawing.Size(724, 510);
            this.tabPageHistory.TabIndex = 1;
            this.tabPageHistory.Text = "Historie";
            this.tabPageHistory.UseVisualStyleBackColor = true;
            // 
            // viewHeaderControl1
            // 
            ManagedUISettings settings = new ManagedUISettings();

            this.viewHeaderControl1.BackColor = settings.GetColor(LxColor.Lx_DialogBackground_ebene1);
            this.viewHeaderControl1.CustomText = "Custom";
            this.viewHeaderControl1.DetailText = "detail";
            this.viewHeaderControl1.DialogColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
            this.viewHeaderControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.viewHeaderControl1.EllipsisPosition = Tallatix.Common.UI.ViewHeader.EllipsisPositions.Clicked;
            this.viewHeaderControl1.ForeColorDropDown = System.Drawing.Color.FromArgb(((int)(((byte)(139)))), ((int)(((byte)(162)))), ((int)(((byte)(189)))));
            this.viewHeaderControl1.Location = new System.Drawing.Point(0, 0);
            this.viewHeaderControl1.MainText = "ELSTER Zentrale";
            this.viewHeaderControl1.Margin = new System.Windows.Forms.Padding(0);
            this.viewHeaderControl1.MonthText = "Month";
            this.viewHeaderControl1.Name = "viewHeaderControl1";
            this.viewHeaderControl1.SelectedCustom = -1;
            this.viewHeaderControl1.SelectedMonth = -1;
            this.viewHeaderControl1.SelectedTimeMode = -1;
            this.viewHeaderControl1.SelectedYear = -1;
            this.viewHeaderControl1.Size = new System.Drawing.Size(780, 51);
            this.viewHeaderControl1.TabIndex = 1;
            this.viewHeaderControl1.TimeModeText = "TimeMode";
            this.viewHeaderControl1.UseCloseButton = true;
            this.viewHeaderControl1.UseCustomButton = false;
            this.viewHeaderControl1.UseDetailText = false;
            this.viewHeaderControl1.UseMonthButton = false;
            this.viewHeaderControl1.UseTimeModeButton = false;
            this.viewHeaderControl1.UseYearButton = false;
            this.viewHeaderControl1.YearText = "Year";
            this.viewHeaderControl1.Clicked += new System.EventHandler<Tallatix.Common.UI.ViewHeader.ViewHeaderEventArgs>(this.viewHeaderControl1_Clicked);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Controls.Add(this.viewHeaderControl1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 8.360656F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 91.63934F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(780, 610);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
            this.panel1.Controls.Add(this.elsterTabControl);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(40, 51);
            this.panel1.Margin = new System.Windows.Forms.Padding(40, 0, 20, 20);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(720, 539);
            this.panel1.TabIndex = 2;
            // 
            // ausgangskorbControl
            // 
            this.ausgangskorbControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ausgangskorbControl.Location = new System.Drawing.Point(3, 3);
            this.ausgangskorbControl.Margin = new System.Windows.Forms.Padding(5);
            this.ausgangskorbControl.Name = "ausgangskorbControl";
            this.ausgangskorbControl.Size = new System.Drawing.Size(706, 504);
            this.ausgangskorbControl.TabIndex = 0;
            // 
            // historyControl
            // 
            this.historyControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.historyControl.Location = new System.Drawing.Point(3, 3);
            this.historyControl.Margin = new System.Windows.Forms.Padding(4);
            this.historyControl.Name = "historyControl";
            this.historyControl.Size = new System.Drawing.Size(718, 504);
            this.historyControl.TabIndex = 0;
            // 

            this.BackColor = settings.GetColor(LxColor.Lx_DialogBackground_ebene1);

            // ElsterTabContainer
            // 
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ElsterTabContainer";
            this.Size = new System.Drawing.Size(780, 610);
            this.elsterTabControl.ResumeLayout(false);
            this.tabPageAusgangskorb.ResumeLayout(false);
            this.tabPageHistory.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;

        /// <summary>
        /// Besides showing the history, this control supplies EcObject for the state checks.
        /// </summary>
        private HistoryControl historyControl;
        private ViewHeaderControl40 viewHeaderControl1;


        #endregion
        #endregion

    }
}
