/*
 * Hosts the history list and the outbox list in one panel for a COM client and shows one of them
 * at a time through ShowHistory and ShowOutbox. The client sets the data path and app id first,
 * since both feed the data server, the statistics and the print preview. The first successful show
 * opens the data server, builds one ElsterController and hands both to the two child controls.
 * Every show then loads the view models for the chosen list synchronously, while the lists are
 * disabled under a wait cursor. After a show, a notice about the state of LSTB tax cases may
 * appear once per instance, and when the window handle goes away the server is released, the lists
 * are cleared and the statistics are saved.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Lannetra.Components.Elster.DbUpdate;
using Lannetra.Components.Elster.TransmissionInterfaces;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using LxContextHelpManagerLib;
using Tallatix.Elster.DataServer;
using Tallatix.Elster.DataServer.Provider;

namespace Valvavel.Components.ElsterControl20
{
	[Guid("33180D82-BA25-438B-825E-41A89C634302")]
	[ProgId("Valvavel.Components.ElsterContainer20")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces(typeof(IElsterContainer20))]
	[ComVisible(true)]
	public class ElsterContainer : UserControl, IElsterContainer20
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		private string _appId;
		private string _dataPath;
		private IElsterDataServer _dataServer;
		private ElsterController _controller;

		//Show popup "please do lst13 state message only once for one start / container instance"
		private bool _showLstbStateErrorMessage = true;

		/// <summary>
		/// True between the two ToggleLoadingState calls of a show; the finally in ShowControl
		/// reads it to tell whether the second call already ran.
		/// </summary>
		private bool _isLoading;
		/// <summary>
		/// Set only after every step of LoadDataFromDb has succeeded, so a load that throws part
		/// way is retried on the next show.
		/// </summary>
		private bool _dbLoaded;

		private IContainer components;
		private HistoryControl historyControl;
		private AusgangskorbControl ausgangskorbControl;
		private Panel panel1;

		public void ShowHistory()
		{
			// Started on every show, before ShowControl opens or reuses the data server.
			new ElsterDbUpdate().StartSilentDbUpdate(_dataPath);

			Log.Debug("ShowHistory");
			ShowControl(true);

            // The notice check goes through the history list's checker for both views, and the
            // flag is cleared only when something was actually shown, so a show without a notice
            // keeps checking on the next one.
            if (_showLstbStateErrorMessage && _dataServer != null)
            {
                if (historyControl.EcObject.LstbStateChecker.CheckTaxCases() ||  historyControl.EcObject.LstbStateChecker.NeedToShowNotification)
                {
                    historyControl.EcObject.LstbStateChecker.ShowNotification(Handle, false);
                    _showLstbStateErrorMessage = false;
                }
            }
        }

        public void ShowOutbox()
        {
            new ElsterDbUpdate().StartSilentDbUpdate(_dataPath);

            Log.Debug("ShowOutbox");
            ShowControl(false);

            if (_showLstbStateErrorMessage && _dataServer != null)
            {
                // Same check as in ShowHistory; only the outbox view falls back to its inline LSTB
                // hint when no notification is due but NeedToShowMessage is set.
                if (historyControl.EcObject.LstbStateChecker.CheckTaxCases() ||  historyControl.EcObject.LstbStateChecker.NeedToShowNotification)
                {
                    historyControl.EcObject.LstbStateChecker.ShowNotification(Handle, false);
                    _showLstbStateErrorMessage = false;
                }
                else if (historyControl.EcObject.LstbStateChecker.NeedToShowMessage)
                {
                    ausgangskorbControl.ShowLstbErrorStateHinweis();
                    _showLstbStateErrorMessage = false;
                }
            }
        }

        public void SetDataPath(string dataPath)
        {
            Log.Debug(CultureInfo.InvariantCulture, "SetDataPath {0}", dataPath);
            _dataPath = dataPath;
        }

        public void SetAppId(string appId)
        {
            Log.Debug(CultureInfo.InvariantCulture, "SetAppId {0}", appId);
            _appId = appId;
        }

        // Druckvorschau lstb
        public void PrintPreview(string xmlData, int parentWnd)
        {
            // The preview takes the app id and data path current at call time, and parentWnd is
            // widened to a window handle for the owner window.
            var printPreview = new CPrintPreview() { AppId = _appId, DataPath = _dataPath };
            printPreview.PrintPreviewLstB(xmlData, new IntPtr(parentWnd));
        }

        /// <summary>
        /// Switches the visible child, then loads its view models on the calling thread: Wait
        /// blocks until CreateViewModelsAsync finishes, and a faulted task makes Wait throw, which
        /// then leaves through the finally.
        /// </summary>
        private void ShowControl(bool showHistory)
        {
            if (showHistory)
            {
                ausgangskorbControl.Visible = false;
                historyControl.Visible = true;
                Dock = DockStyle.Fill;
            }
            else
            {
                historyControl.Visible = false;
                ausgangskorbControl.Visible = true;
                Dock = DockStyle.Fill;
            }

            // This first call disables both lists and sets the wait cursor. The second call in
            // OnShowControlAfterLoading undoes it, so the calls must stay paired; when loading
            // throws before it, the finally block undoes it.
            ToggleLoadingState();

            try
            {
                // Statistics
                InfoIdMeasurementRecorder.Instance.ReloadStatistics();
                // Opens the database only until a load has succeeded; later shows reuse the same
                // server and controller.
                LoadDataFromDb();

                // The flag asks for outbox data: ShowOutbox passes showHistory false, so true goes
                // in here, and the task's Item1 reports which list the data set is for.
                var updateDataSetTask = _controller.CreateViewModelsAsync(!showHistory);
                updateDataSetTask.Wait();
                OnShowControlAfterLoading(updateDataSetTask);
            }
            finally
            {
                if (_isLoading)
                {
                    ToggleLoadingState();
                }
            }
        }

        private void LoadDataFromDb()
        {
            if (_dbLoaded == false)
            {
                // Statistics
                InfoIdMeasurementRecorder.Instance.StartLoadingTimeInitElsterDb();

                // A server left by a load that failed after opening it is released first.
                _dataServer?.Dispose();
                _dataServer = GetDataServer(_dataPath, _appId);

                // Statistics
                InfoIdMeasurementRecorder.Instance.StopLoadingTimeInitElsterDb();

                // Old tax cases are cleaned before the controller and the lists are built, so the
                // counts evaluated below are taken after the cleanup.
                _dataServer.CleanOldTaxCases(_appId);
                // Both child controls get the same controller and the same server instance.
                _controller = new ElsterController(_dataServer);
                historyControl.Initialize(_controller, _dataServer, _dataPath, _appId);
                ausgangskorbControl.Initialize(_controller, _dataServer, _dataPath, _appId);

                // Statistics
                ApplicationId appId = ElsterControlItem.GetApplicationId(_appId);
                InfoIdMeasurementRecorder.Instance.EvaluateTaxCaseCounts(_dataServer, appId);

                _dbLoaded = true;
            }
        }

        /// <summary>
        /// Item1 of the result says which list the data set belongs to and Item2 is the data;
        /// whatever the outcome, the closing ToggleLoadingState re-enables the lists.
        /// </summary>
        private void OnShowControlAfterLoading(Task<System.Tuple<bool, ElsterDataSet>> task)
        {
            if (task.Exception == null)
            {
                var forOutbox = task.Result.Item1;
                var dataSet = task.Result.Item2;
                UpdatePageControl(forOutbox, dataSet);
            }
            else
            {
                Log.Error(task.Exception, "Valvavel.Components.ElsterControl20.ElsterContainer::OnShowControlAfterLoading");
            }

            ToggleLoadingState();
        }

        public ElsterContainer()
        {
            InitializeComponent();

            // Scaling is relative to 96 DPI, so at 144 DPI the 780 by 610 designer layout grows by
            // a factor of 1.5 to 1170 by 915.
            AutoScaleDimensions = new SizeF(96, 96);
            AutoScaleMode = AutoScaleMode.Dpi;

        }

        /// <summary>
        /// DoEvents lets pending window messages run before the list is filled; only the outbox
        /// also re-enables its delete button after an update.
        /// </summary>
        private void UpdatePageControl(bool forOutbox, ElsterDataSet dataSet)
        {
            // UI Refresh
            Application.DoEvents();

            if (forOutbox)
            {
                ausgangskorbControl.UpdateDataSet(dataSet);
                ausgangskorbControl.EnableButtonDelete();
            }
            else
            {
                historyControl.UpdateDataSet(dataSet);

            }
        }

        /// <summary>
        /// Application.UseWaitCursor switches the cursor for all open forms of the application, not
        /// only this control; the DoEvents at the end pumps pending messages so the cursor and the
        /// disabled lists appear before the blocking load starts.
        /// </summary>
        private void ToggleLoadingState()
        {
            if (_isLoading)
            {
                historyControl.Enabled = true;
                ausgangskorbControl.Enabled = true;

                UseWaitCursor = false;
                Application.UseWaitCursor = false;
                _isLoading = false;

            }
            else
            {
                historyControl.Enabled = false;
                ausgangskorbControl.Enabled = false;

                UseWaitCursor = true;
                Application.UseWaitCursor = true;
                _isLoading = true;

            }

            Application.DoEvents();
        }

        /// <summary>
        /// Releases the data server, clears the controller and both lists, disposes the control if
        /// that is not already under way, and then saves the statistics for the current app id;
        /// Save itself does nothing when the loaded statistics belong to another app.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs eventArgs)
        {
            Log.Debug("OnHandleDestroyed");

            base.OnHandleDestroyed(eventArgs);

            // Free DataServer, otherwise we are stuck with file locks
            // on the sqlite database
            if (_dataServer != null)
            {
                _dataServer.Dispose();
                _dataServer = null;
            }

            // Without a show there is no controller yet.
            _controller?.Clear();
            historyControl.EcObject.Clear();
            ausgangskorbControl.EcObject.Clear();

            // Disposing destroys the handle again, which comes back here.
            if (!Disposing)
            {
                Dispose();
            }

            // Statistics
            ApplicationId appId = ElsterControlItem.GetApplicationId(_appId);
            InfoIdMeasurementRecorder.Instance.Save(appId);
        }

        /// <summary>
        /// Builds and initializes a DataServer and hands ownership to the caller: the local is set
        /// to null just before the return, so the finally disposes the server only when SetParam,
        /// Initialize or CleanupElstamRecords threw. Both parameters are set only when data path
        /// and app id are both non-empty; otherwise Initialize runs without them.
        /// </summary>
        private static IElsterDataServer GetDataServer(string dataPath, string appId)
        {
            //DataServer parsing must be moved to StaticDataServer if changed
            DataServer ds = null;

            try
            {
                ds = new DataServer();

                if (!string.IsNullOrEmpty(dataPath) && !string.IsNullOrEmpty(appId))
                {
                    ErrorCode errorCode;
                    string bstrErrorText;

                    //always set mandant application at first
                    ds.SetParam(
                        paramId: ParamIdentifier.MANDANT_APPLIKATION_IDENTIFIER,
                        value: dataPath, errorcode: out errorCode, error: out bstrErrorText);
                    ds.SetParam(
                        paramId: ParamIdentifier.FACHANWENDUNG_IDENTIFIER,
                        value: appId, errorcode: out errorCode, error: out bstrErrorText);
                }

                ds.Initialize();
                ds.CleanupElstamRecords();

                var result = ds;
                ds = null;
                return result;
            }
            finally
            {
                if (ds != null)
                {
                    ds.Dispose();
                }
            }
        }

        /// <summary>
        /// From a non-UI thread, BeginInvoke posts this method back to the UI thread and returns at
        /// once; on arrival InvokeRequired is false and the action runs directly.
        /// </summary>
        private void SafelyCallUiThread(Action action)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => { SafelyCallUiThread(action); }));
                return;
            }
            action.Invoke();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both children fill the same panel and the outbox starts hidden, so the history list is
        /// the visible one until a show switches them.
        /// </summary>
        private void InitializeComponent()
        {
            this.historyControl = new HistoryControl();
            this.ausgangskorbControl = new AusgangskorbControl();
            this.panel1 = new Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // historyControl
            // 
            this.historyControl.Dock = DockStyle.Fill;
            this.historyControl.Location = new Point(0, 0);
            this.historyControl.Name = "historyControl";
            this.historyControl.Size = new Size(780, 610);
            this.historyControl.TabIndex = 1;
            // 
            // ausgangskorbControl
            // 
            this.ausgangskorbControl.Dock = DockStyle.Fill;
            this.ausgangskorbControl.Location = new Point(0, 0);
            this.ausgangskorbControl.Margin = new Padding(2);
            this.ausgangskorbControl.Name = "ausgangskorbControl";
            this.ausgangskorbControl.Size = new Size(780, 610);
            this.ausgangskorbControl.TabIndex = 2;
            this.ausgangskorbControl.Visible = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.historyControl);
            this.panel1.Controls.Add(this.ausgangskorbControl);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Margin = new Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(780, 610);
            this.panel1.TabIndex = 0;
            // 
            // ElsterContainer
            // 
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.panel1);
            this.Name = "ElsterContainer";
            this.Size = new Size(780, 610);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
