/*
 * Wraps one ElsterControl list that fills the whole control. Initialize hands the list the data
 * server, data path, app id and controller, and records the tax case count, which decides at
 * handle destruction whether the year combo box is reset. RegisterControl registers the control
 * with a COM context-help manager and stores the manager's HTML path in a static property shared
 * by every instance.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Tallatix.Elster.DataServer;
using LxContextHelpManagerLib;
using System.Runtime.InteropServices;

namespace Valvavel.Components.ElsterControl20
{
	public partial class HistoryControl : UserControl
	{
		protected IElsterDataServer DataServer;

		public static string HtmlPath { protected get; set; }

		/// <summary>
		/// Filled by Initialize from GetTaxDataCount and read only in OnHandleDestroyed.
		/// </summary>
		private long nrOfTaxCaseRecords = 0;

		private IContainer components;
		protected ElsterControl _elsterListControl;

		public void Initialize(ElsterController controller, IElsterDataServer dataServer, string dataPath, string appId)
		{
			DataServer = dataServer;
			DataServer.GetTaxDataCount(out nrOfTaxCaseRecords);
			// Set these properties AFTER Initialize Method, wqithout the ElsterControlobject was not ready by this to handle
			_elsterListControl.DataPath = dataPath;

#pragma warning disable CS0618 // Typ oder Element ist veraltet
			// see MTBA-2846: still needed for NLA XML Data!
			_elsterListControl.AppId = appId;
#pragma warning restore CS0618 // Typ oder Element ist veraltet

			_elsterListControl.Initialize(controller, dataServer);
		}

		protected virtual string ContextHelpRegistrationString
		{
			get { return "Valvavel.Components.ElsterControl20.HistoryControl"; }
		}

		public void UpdateDataSet(ElsterDataSet dataSet)
		{
			_elsterListControl.UpdateDataSet(dataSet);
		}

		public HistoryControl()
		{
			InitializeComponent();

			AutoScaleDimensions = new SizeF(96, 96);
			AutoScaleMode = AutoScaleMode.Dpi;

			// Set after InitializeComponent, since the list control only exists from that point
			// on.
			_elsterListControl.UserSettingsKey = "History";
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			// With more than 3800 records the year combo box is reset; at 3800 or fewer, or when
			// Initialize never ran and the count is still 0, it keeps its state.
			if (nrOfTaxCaseRecords > 3800)
				_elsterListControl.ResetYearComboBox();
			base.OnHandleDestroyed(e);
		}

		/// <summary>
		/// F1 help ...
		/// </summary>
		public void RegisterControl()
		{
			RegisterControl(this, ContextHelpRegistrationString);
		}

		/// <summary>
		/// Register given control to COM based help engine.
		/// </summary>
		/// <param name="control">Control instance</param>
		/// <param name="dialogId">ID used in the help system.</param>
		private static void RegisterControl(IWin32Window control, string dialogId)
		{
			if (control == null)
			{
				return;
			}

			ILXContextHelpManager contextHelpManager = null;
			try
			{
				contextHelpManager = new LXContextHelpManager();
				// Reading Handle creates the window handle if there is none yet; a zero value
				// skips registration and leaves HtmlPath unchanged.
				int handle = control.Handle.ToInt32();
				if (handle != 0)
				{
					// Save path
					HtmlPath = contextHelpManager.HtmlPath;

					contextHelpManager.RegisterDialog(handle, dialogId);
				}
			}
			finally
			{
				// The COM manager is released even when registration throws; an object that is not
				// a COM object is left alone.
				if (contextHelpManager != null && Marshal.IsComObject(contextHelpManager))
				{
					Marshal.ReleaseComObject(contextHelpManager);
				}
			}
		}

		public ElsterControl EcObject { get { return _elsterListControl; } }

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The list control receives true only when this instance is an AusgangskorbControl.
		/// </summary>
		private void InitializeComponent()
		{
			this._elsterListControl = new ElsterControl(this is AusgangskorbControl);
			this.SuspendLayout();
			// 
			// _elsterListControl
			// 
			this._elsterListControl.Dock = DockStyle.Fill;
			this._elsterListControl.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this._elsterListControl.Location = new Point(0, 0);
			this._elsterListControl.Name = "_elsterListControl";
			this._elsterListControl.Size = new Size(661, 398);
			this._elsterListControl.TabIndex = 5;
			// 
			// HistoryControl
			// 
			this.Controls.Add(this._elsterListControl);
			this.Name = "HistoryControl";
			this.Size = new Size(661, 398);
			this.ResumeLayout(false);
		}
	}
}
