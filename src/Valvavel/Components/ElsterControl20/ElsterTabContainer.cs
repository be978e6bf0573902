/*
 * Offers the same COM interface as ElsterContainer but puts the outbox and the history list on two
 * tabs of a TabControl. Each ShowHistory or ShowOutbox call opens a new data server, builds a new
 * ElsterController and hands both to the two lists, then selects the tab and starts loading its
 * view models in the background. The continuation runs on the UI thread's synchronization context,
 * fills the matching list and re-enables the lists. Switching tabs by hand starts the same load
 * unless one is still running, and help registration happens on load and again on the first paint.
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
	[Guid("5B0B195D-22B3-409A-91C1-FEA705DEBB88")]
	[ProgId("Valvavel.Components.ElsterTabContainer20")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces(typeof(IElsterContainer20))]
	[ComVisible(true)]
	public class ElsterTabContainer : UserControl, IElsterContainer20
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Set by the first Paint, so help registration for the selected page runs only once.
		/// </summary>
		private bool _painted;

		private string _appId;
		private string _dataPath;
		private IElsterDataServer _dataServer;
		private ElsterController _controller;

		/// <summary>
		/// True while a load started by a show or a tab change is pending; the ToggleLoadingState
		/// in AfterLoading resets it.
		/// </summary>
		private bool _isLoading;

		private IContainer components;
		private TabControl elsterTabControl;
		private TabPage tabPageAusgangskorb;
		private TabPage tabPageHistory;
		private AusgangskorbControl ausgangskorbControl;
		private HistoryControl historyControl;

		public void ShowHistory()
		{
			Log.Debug("ShowHistory");
			Initialize();
			elsterTabControl.SelectedTab = tabPageHistory;

			//Disable Controls - defer heavy lifting
			ToggleLoadingState();

            // The continuation has default options, so it also runs when the load faulted and
            // AfterLoading logs the error. FromCurrentSynchronizationContext throws when no
            // synchronization context is set, so this call has to come from the UI thread.
            _controller.CreateViewModelsAsync(false).ContinueWith(t => { SafelyCallUiThread(() => AfterLoading(t)); },
				TaskScheduler.FromCurrentSynchronizationContext());
		}

		public void ShowOutbox()
		{
			Log.Debug("ShowOutbox");
			// Here the lists are disabled before Initialize opens the server, whereas ShowHistory
			// disables them after it.
			ToggleLoadingState();

			Initialize();
			elsterTabControl.SelectedTab = tabPageAusgangskorb;

            _controller.CreateViewModelsAsync(true).ContinueWith(t => { SafelyCallUiThread(() => AfterLoading(t)); },
				TaskScheduler.FromCurrentSynchronizationContext());
		}

		public void SetDataPath(string dataPath)
		{
			Log.Debug(CultureInfo.InvariantCulture, "SetDataPath", dataPath);
			_dataPath = dataPath;
		}

		public void SetAppId(string appId)
		{
			Log.Debug(CultureInfo.InvariantCulture, "SetAppId", appId);
			_appId = appId;
		}

		public void PrintPreview(string szGuid, int parentWnd)
		{
			// This passes szGuid to PrintPreview, where ElsterContainer passes XML data to
			// PrintPreviewLstB.
			var printPreview = new CPrintPreview() { AppId = _appId, DataPath = _dataPath };
			printPreview.PrintPreview(szGuid, new IntPtr(parentWnd));
		}

		public ElsterTabContainer()
		{
			InitializeComponent();

			AutoScaleDimensions = new SizeF(96, 96);
			AutoScaleMode = AutoScaleMode.Dpi;

			// The handler stays attached but returns at once after the first paint, and that paint
			// registers only the page selected at that moment.
			Paint += new PaintEventHandler(delegate (object sender, PaintEventArgs e)
			{
				if (_painted) return;
				if (elsterTabControl.SelectedTab == tabPageHistory)
					historyControl.RegisterControl();
				else
					ausgangskorbControl.RegisterControl();
				_painted = true;
			});
		}

		/// <summary>
		/// Runs on every show, so each show reopens the database and replaces the controller; the
		/// silent database update is started last, after both lists hold the new server.
		/// </summary>
		private void Initialize()
		{
			Log.Debug("Initialize");

			// Statistics
			InfoIdMeasurementRecorder.Instance.ReloadStatistics();
			InfoIdMeasurementRecorder.Instance.StartLoadingTimeInitElsterDb();

			// A second show opens a new server, so the one of the show before is released.
			_dataServer?.Dispose();
			_dataServer = GetDataServer(_dataPath, _appId);

			// Statistics
			InfoIdMeasurementRecorder.Instance.StopLoadingTimeInitElsterDb();

			// Both lists get this controller and server, so after a second show they no longer
			// refer to the previous ones.
			_controller = new ElsterController(_dataServer);
			historyControl.Initialize(_controller, _dataServer, _dataPath, _appId);
			ausgangskorbControl.Initialize(_controller, _dataServer, _dataPath, _appId);

			// Statistics
			ApplicationId appId = ElsterControlItem.GetApplicationId(_appId);
			InfoIdMeasurementRecorder.Instance.EvaluateTaxCaseCounts(_dataServer, appId);

			var dbUpdate = new ElsterDbUpdate() { AppId = _appId, DataPath = _dataPath };
			dbUpdate.StartSilentDbUpdate();
		}

		/// <summary>
		/// Registers both lists with the help engine once the control is loaded; reading their
		/// handles during registration creates them if needed.
		/// </summary>
		protected override void OnLoad(EventArgs eventArgs)
		{
			base.OnLoad(eventArgs);
			historyControl.RegisterControl();
			ausgangskorbControl.RegisterControl();
		}

		/// <summary>
		/// Releases the server, disposes the control when that is not already under way, and saves
		/// the statistics; unlike ElsterContainer it does not clear the controller or the lists.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs eventArgs)
		{
			Log.Debug("OnHandleDestroyed");

			base.OnHandleDestroyed(eventArgs);

			// release DataServer, see MTBA-1317
			if (_dataServer != null)
			{
				_dataServer.Dispose();
				_dataServer = null;
			}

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
		/// Same ownership hand-over as in ElsterContainer: the server is disposed here only if a
		/// step before the return threw.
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
		/// Cancels the tab change while the controller still reports a load in progress; otherwise
		/// the lists are disabled and a load starts, with forOutbox taken from the tab that is
		/// selected when the event fires.
		/// </summary>
		private void elsterTabControltab_Selecting(object sender, TabControlCancelEventArgs e)
		{
			var forOutbox = elsterTabControl.SelectedTab == tabPageAusgangskorb;

			var isLoading = forOutbox
				? _controller.ViewModelsForHistoryStillLoading
				: _controller.ViewModelsForOutboxStillLoading;
			if (isLoading == true)
			{
				// A user interaction is running, prevent tab changing.
				e.Cancel = true;
				return;
			}

			ToggleLoadingState();

			_controller.CreateViewModelsAsync(forOutbox)
			.ContinueWith(t => { SafelyCallUiThread(() => AfterLoading(t)); },
				TaskScheduler.FromCurrentSynchronizationContext());
		}

		/// <summary>
		/// DoEvents first lets pending messages run; only the outbox re-enables its delete button
		/// after the update.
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
		/// Each call flips the state, so every disabling call needs exactly one matching call;
		/// Application.UseWaitCursor switches the cursor for all forms of the application.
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
		/// task.Exception is null for a task that did not fault; the lists are re-enabled in both
		/// cases.
		/// </summary>
		private void AfterLoading(Task<System.Tuple<bool, ElsterDataSet>> task)
		{
			if (task.Exception == null)
			{
				var forOutbox = task.Result.Item1;
				var dataSet = task.Result.Item2;
				UpdatePageControl(forOutbox, dataSet);
			}
			else
			{
				Log.Error(task.Exception, "Valvavel.Components.ElsterControl20.ElsterTabContainer::AfterLoading");
			}

			ToggleLoadingState();
		}

		/// <summary>
		/// From a worker thread, BeginInvoke posts this method back to the UI thread and returns;
		/// on arrival the action runs directly.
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
		/// The outbox tab is added first and SelectedIndex is 0, so the outbox tab is selected
		/// until a show picks another.
		/// </summary>
		private void InitializeComponent()
		{
			this.elsterTabControl = new TabControl();
			this.tabPageAusgangskorb = new TabPage();
			this.ausgangskorbControl = new AusgangskorbControl();
			this.tabPageHistory = new TabPage();
			this.historyControl = new HistoryControl();
			this.elsterTabControl.SuspendLayout();
			this.tabPageAusgangskorb.SuspendLayout();
			this.tabPageHistory.SuspendLayout();
			this.SuspendLayout();
			// 
			// elsterTabControl
			// 
			this.elsterTabControl.Controls.Add(this.tabPageAusgangskorb);
			this.elsterTabControl.Controls.Add(this.tabPageHistory);
			this.elsterTabControl.Dock = DockStyle.Fill;
			this.elsterTabControl.Location = new Point(0, 0);
			this.elsterTabControl.Margin = new Padding(0);
			this.elsterTabControl.Name = "elsterTabControl";
			this.elsterTabControl.SelectedIndex = 0;
			this.elsterTabControl.Size = new Size(780, 610);
			this.elsterTabControl.TabIndex = 0;
			this.elsterTabControl.Selecting += new TabControlCancelEventHandler(this.elsterTabControltab_Selecting);
			// 
			// tabPageAusgangskorb
			// 
			this.tabPageAusgangskorb.Controls.Add(this.ausgangskorbControl);
			this.tabPageAusgangskorb.Location = new Point(4, 22);
			this.tabPageAusgangskorb.Name = "tabPageAusgangskorb";
			this.tabPageAusgangskorb.Padding = new Padding(3);
			this.tabPageAusgangskorb.Size = new Size(772, 584);
			this.tabPageAusgangskorb.TabIndex = 0;
			this.tabPageAusgangskorb.Text = "Offene Vorgänge";
			this.tabPageAusgangskorb.UseVisualStyleBackColor = true;
			// 
			// ausgangskorbControl
			// 
			this.ausgangskorbControl.Dock = DockStyle.Fill;
			this.ausgangskorbControl.Location = new Point(3, 3);
			this.ausgangskorbControl.Margin = new Padding(5);
			this.ausgangskorbControl.Name = "ausgangskorbControl";
			this.ausgangskorbControl.Size = new Size(766, 578);
			this.ausgangskorbControl.TabIndex = 0;
			// 
			// tabPageHistory
			// 
			this.tabPageHistory.Controls.Add(this.historyControl);
			this.tabPageHistory.Location = new Point(4, 22);
			this.tabPageHistory.Name = "tabPageHistory";
			this.tabPageHistory.Padding = new Padding(3);
			this.tabPageHistory.Size = new Size(712, 513);
			this.tabPageHistory.TabIndex = 1;
			this.tabPageHistory.Text = "Historie";
			this.tabPageHistory.UseVisualStyleBackColor = true;
			// 
			// historyControl
			// 
			this.historyControl.Dock = DockStyle.Fill;
			this.historyControl.Location = new Point(3, 3);
			this.historyControl.Margin = new Padding(4);
			this.historyControl.Name = "historyControl";
			this.historyControl.Size = new Size(718, 504);
			this.historyControl.TabIndex = 0;
			// 
			// ElsterTabContainer
			// 
			this.Controls.Add(this.elsterTabControl);
			this.Name = "ElsterTabContainer";
			this.Size = new Size(780, 610);
			this.elsterTabControl.ResumeLayout(false);
			this.tabPageAusgangskorb.ResumeLayout(false);
			this.tabPageHistory.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
