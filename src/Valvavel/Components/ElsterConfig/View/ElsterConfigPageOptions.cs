/*
 * Shows a wizard page of ELSTER test options as checkboxes and two date pickers, backed by an
 * OptionsController. The constructor only builds the controls. Initialize must then be called with
 * the controller: it loads each checkbox state and both dates, and only afterwards wires the event
 * handlers. Toggling a checkbox stores that option and writes it to the registry through the
 * controller. Each date picker is enabled only while its matching option is on. Dates are written
 * as date-only values when a picker loses focus.
 */
using Valvavel.Components.ElsterConfig.Controller;
using System;
using System.Windows.Forms;

namespace Valvavel.Components.ElsterConfig.View
{
	/// <summary>
	/// 
	/// Beschreibung: 	Unser spezieller Wizard-Schritt für die AdminWizardPaxis.
	///             	Wir können eigene Controls hinzufügen.
	/// </summary>
	//--------------------------------------------------------------------------
	internal class ElsterConfigPageOptions : ElsterConfigPageBase
	{
		/// <summary>
		/// Null until Initialize assigns it; the loaders and all event handlers dereference it.
		/// </summary>
		private OptionsController _controller;

		private System.ComponentModel.IContainer components;
		private CheckBox useForTestmerker;
		private CheckBox useForLogging;
		private CheckBox useForOnlyValidation;
		private CheckBox useForQuitUpdateRegKey;
		private CheckBox useForSetSendDate;
		private CheckBox useForDisableSendingLock;
		private CheckBox useForLstbProtsHolenAb2025;
		private CheckBox useForEngel;
		private GroupBox groupBox1;
		private Label label8;
		private Label label7;
		private Label label6;
		private Label label5;
		private Label label4;
		private Label label1;
		private Label label2;
		private Label label3;
		private GroupBox groupBox2;
		private DateTimePicker dateTimePicker1;
		private DateTimePicker dateTimePicker2;

		public ElsterConfigPageOptions()
		{
			this.InitializeComponent();
		}

		public void Initialize(OptionsController controller)
		{
			this._controller = controller;

			// Loading runs before the handlers are attached, so setting Checked here does not fire
			// OnCheckStateChanged and write the loaded values straight back to the registry.
			this.SetEnabledOptions();
			this.SetDateTimeControl();

			this.useForTestmerker.CheckStateChanged += this.OnCheckStateChanged;
			this.useForLogging.CheckStateChanged += this.OnCheckStateChanged;
			this.useForOnlyValidation.CheckStateChanged += this.OnCheckStateChanged;
			this.useForQuitUpdateRegKey.CheckStateChanged += this.OnCheckStateChanged;
			this.useForSetSendDate.CheckStateChanged += this.OnCheckStateChanged;
			this.useForDisableSendingLock.CheckStateChanged += this.OnCheckStateChanged;
			this.useForEngel.CheckStateChanged += this.OnCheckStateChanged;
			this.useForLstbProtsHolenAb2025.CheckStateChanged += this.OnCheckStateChanged;
			this.dateTimePicker1.Leave += this.OnDateTimePickerLeave;
			this.dateTimePicker2.Leave += this.OnLstbDateTimePickerLeave;
		}

		private void SetEnabledOptions()
		{

			this.useForTestmerker.Checked = this._controller.GetOption(OptionsController.OptionType.useForTestmerker);
			this.useForLogging.Checked = this._controller.GetOption(OptionsController.OptionType.useForLogging);
			this.useForOnlyValidation.Checked = this._controller.GetOption(OptionsController.OptionType.useForOnlyValidation);
			this.useForQuitUpdateRegKey.Checked = this._controller.GetOption(OptionsController.OptionType.useForQuitUpdateRegKey);
			this.useForSetSendDate.Checked = this._controller.GetOption(OptionsController.OptionType.useForSetSendDate);
			this.useForDisableSendingLock.Checked = this._controller.GetOption(OptionsController.OptionType.useForDisableSendingLock);
			this.useForEngel.Checked = this._controller.GetOption(OptionsController.OptionType.useForEngel);
			this.useForLstbProtsHolenAb2025.Checked = this._controller.GetOption(OptionsController.OptionType.useForLstbProtsHolenAb2025);

			// Each picker is editable only while its option is on; OnCheckStateChanged repeats
			// this after every toggle.
			this.dateTimePicker1.Enabled = this._controller.GetOption(OptionsController.OptionType.useForSetSendDate);
			this.dateTimePicker2.Enabled = this._controller.GetOption(OptionsController.OptionType.useForLstbProtsHolenAb2025);
		}

		private void SetDateTimeControl()
		{
			// DateTimePicker throws ArgumentOutOfRangeException if a stored date lies outside the
			// 2023-01-01 to 2040-01-31 range set in InitializeComponent.
			this.dateTimePicker1.Value = _controller.GetSendDateFromRegistry();
            this.dateTimePicker2.Value = _controller.GetLstbAbholenDateFromRegistry();
        }

        private void OnCheckStateChanged(object sender, EventArgs eventArgs)
		{
			// The checkbox Name must spell an OptionType member exactly, for example
			// "useForEngel"; otherwise Enum.Parse throws, so renaming a checkbox breaks this
			// handler.
			var optionType = (OptionsController.OptionType)Enum.Parse(typeof(OptionsController.OptionType), ((CheckBox)sender).Name);
			this._controller.SetOption(optionType, ((CheckBox)sender).Checked);
			this._controller.WriteEnabledOptionTypesToRegistry(optionType);

			// Toggling the LStB option also stores the date currently shown, because the Leave
			// handler only saves it after the user has focused the picker.
			if (sender == this.useForLstbProtsHolenAb2025)
			{
				var time = this.dateTimePicker2.Value;
                this._controller.SetLstbDateToRegistry(time.Date);
			}

            this.dateTimePicker1.Enabled = this._controller.GetOption(OptionsController.OptionType.useForSetSendDate);
			this.dateTimePicker2.Enabled = this._controller.GetOption(OptionsController.OptionType.useForLstbProtsHolenAb2025);
		}

		private void OnDateTimePickerLeave(object sender, EventArgs e)
        {
            // Only the date part is kept. The handler runs on Leave, so a changed date is saved
            // only once focus moves away from the picker.
            var time = ((DateTimePicker)sender).Value;
            this._controller.SetSendDateToRegistry(time.Date);
        }

        private void OnLstbDateTimePickerLeave(object sender, EventArgs e)
        {
            var time = ((DateTimePicker)sender).Value;
            this._controller.SetLstbDateToRegistry(time.Date);
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// labelTitle and labelSubtitle come from the base page; the SetChildIndex calls at the end
		/// bring both group boxes in front of them.
		/// </summary>
		private void InitializeComponent()
		{
			this.useForTestmerker = new CheckBox();
			this.useForLogging = new CheckBox();
			this.useForOnlyValidation = new CheckBox();
			this.useForQuitUpdateRegKey = new CheckBox();
			this.useForSetSendDate = new CheckBox();
			this.useForDisableSendingLock = new CheckBox();
			this.useForEngel = new CheckBox();
			this.useForLstbProtsHolenAb2025 = new CheckBox();
			this.groupBox1 = new GroupBox();
			this.dateTimePicker1 = new DateTimePicker();
			this.dateTimePicker2 = new DateTimePicker();
			this.label8 = new Label();
			this.label7 = new Label();
			this.label6 = new Label();
			this.label5 = new Label();
			this.label4 = new Label();
			this.label1 = new Label();
			this.label2 = new Label();
			this.label3 = new Label();
			this.groupBox2 = new GroupBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			this.labelTitle.Location = new System.Drawing.Point(10, 5);
			this.labelTitle.Margin = new Padding(0);
			this.labelTitle.Size = new System.Drawing.Size(182, 23);
			this.labelTitle.Text = "ELSTER Test-Optionen";
			// 
			// labelSubtitle
			// 
			this.labelSubtitle.Location = new System.Drawing.Point(10, 29);
			this.labelSubtitle.Margin = new Padding(0);
			this.labelSubtitle.Text = "Aktivierung verschiedener Test-Optionen. Um die verschiedenen Optionen zu aktivieren/deaktivieren bitte das Programm mit Administratorrechten starten.";
			// 
			// useForTestmerker
			// 
			this.useForTestmerker.AutoSize = true;
			this.useForTestmerker.Location = new System.Drawing.Point(6, 23);
			this.useForTestmerker.Margin = new Padding(4);
			this.useForTestmerker.Name = "useForTestmerker";
			this.useForTestmerker.Size = new System.Drawing.Size(188, 21);
			this.useForTestmerker.TabIndex = 19;
			this.useForTestmerker.Text = "Elster Testmerker setzen";
			this.useForTestmerker.UseVisualStyleBackColor = true;
			// 
			// useForLogging
			// 
			this.useForLogging.AutoSize = true;
			this.useForLogging.Location = new System.Drawing.Point(11, 30);
			this.useForLogging.Margin = new Padding(4);
			this.useForLogging.Name = "useForLogging";
			this.useForLogging.Size = new System.Drawing.Size(124, 21);
			this.useForLogging.TabIndex = 20;
			this.useForLogging.Text = "Versandsperre";
			this.useForLogging.UseVisualStyleBackColor = true;
			// 
			// useForOnlyValidation
			// 
			this.useForOnlyValidation.AutoSize = true;
			this.useForOnlyValidation.Location = new System.Drawing.Point(11, 59);
			this.useForOnlyValidation.Margin = new Padding(4);
			this.useForOnlyValidation.Name = "useForOnlyValidation";
			this.useForOnlyValidation.Size = new System.Drawing.Size(264, 21);
			this.useForOnlyValidation.TabIndex = 21;
			this.useForOnlyValidation.Text = "Elster nur validieren nicht übermitteln";
			this.useForOnlyValidation.UseVisualStyleBackColor = true;
			// 
			// useForQuitUpdateRegKey
			// 
			this.useForQuitUpdateRegKey.AutoSize = true;
			this.useForQuitUpdateRegKey.Location = new System.Drawing.Point(6, 69);
			this.useForQuitUpdateRegKey.Margin = new Padding(4);
			this.useForQuitUpdateRegKey.Name = "useForQuitUpdateRegKey";
			this.useForQuitUpdateRegKey.Size = new System.Drawing.Size(282, 21);
			this.useForQuitUpdateRegKey.TabIndex = 24;
			this.useForQuitUpdateRegKey.Text = "Umgehen der Updateprüfung von Elster";
			this.useForQuitUpdateRegKey.UseVisualStyleBackColor = true;
			// 
			// useForSetSendDate
			// 
			this.useForSetSendDate.AutoSize = true;
			this.useForSetSendDate.Location = new System.Drawing.Point(6, 92);
			this.useForSetSendDate.Margin = new Padding(4);
			this.useForSetSendDate.Name = "useForSetSendDate";
			this.useForSetSendDate.Size = new System.Drawing.Size(282, 21);
			this.useForSetSendDate.TabIndex = 24;
			this.useForSetSendDate.Text = "Fiktives Sendedatum setzen:";
			this.useForSetSendDate.UseVisualStyleBackColor = true;
			// 
			// dateTimePicker1
			// 
			this.dateTimePicker1.Location = new System.Drawing.Point(170, 91);
			this.dateTimePicker1.Name = "dateTimePicker1";
			this.dateTimePicker1.Size = new System.Drawing.Size(90, 21);
			this.dateTimePicker1.TabIndex = 24;
			this.dateTimePicker1.MinDate = new DateTime(2023, 1, 1);
			this.dateTimePicker1.MaxDate = new DateTime(2040, 1, 31);
			this.dateTimePicker1.CustomFormat = "dd.MM.yyyy";
			this.dateTimePicker1.Format = DateTimePickerFormat.Custom;
			this.dateTimePicker1.ShowUpDown = true;
			// 
			// useForDisableSendingLock
			// 
			this.useForDisableSendingLock.AutoSize = true;
			this.useForDisableSendingLock.Location = new System.Drawing.Point(6, 129);
			this.useForDisableSendingLock.Margin = new Padding(4);
			this.useForDisableSendingLock.Name = "useForDisableSendingLock";
			this.useForDisableSendingLock.Size = new System.Drawing.Size(282, 21);
			this.useForDisableSendingLock.TabIndex = 25;
			this.useForDisableSendingLock.Text = "Disable sending lock";
			this.useForDisableSendingLock.UseVisualStyleBackColor = true;
			// 
			// useForEngel
			// 
			this.useForEngel.AutoSize = true;
			this.useForEngel.Location = new System.Drawing.Point(6, 46);
			this.useForEngel.Margin = new Padding(4);
			this.useForEngel.Name = "useForEngel";
			this.useForEngel.Size = new System.Drawing.Size(134, 21);
			this.useForEngel.TabIndex = 26;
			this.useForEngel.Text = "F2 Funktionalität";
			this.useForEngel.UseVisualStyleBackColor = true;
			// 
			// useForLstbProtsHolenAb2025
			// 
			this.useForLstbProtsHolenAb2025.AutoSize = true;
			this.useForLstbProtsHolenAb2025.Location = new System.Drawing.Point(6, 111);
			this.useForLstbProtsHolenAb2025.Margin = new Padding(4);
			this.useForLstbProtsHolenAb2025.Name = "useForLstbProtsHolenAb2025";
			this.useForLstbProtsHolenAb2025.Size = new System.Drawing.Size(282, 21);
			this.useForLstbProtsHolenAb2025.TabIndex = 24;
			this.useForLstbProtsHolenAb2025.Text = "LStB Protokolle abholen ab:";
			this.useForLstbProtsHolenAb2025.UseVisualStyleBackColor = true;
			// 
			// dateTimePicker2
			// 
			this.dateTimePicker2.Location = new System.Drawing.Point(170, 111);
			this.dateTimePicker2.Name = "dateTimePicker2";
			this.dateTimePicker2.Size = new System.Drawing.Size(90, 21);
			this.dateTimePicker2.TabIndex = 24;
			this.dateTimePicker2.MinDate = new DateTime(2023, 1, 1);
			this.dateTimePicker2.MaxDate = new DateTime(2040, 1, 31);
			this.dateTimePicker2.CustomFormat = "dd.MM.yyyy";
			this.dateTimePicker2.Format = DateTimePickerFormat.Custom;
			this.dateTimePicker2.ShowUpDown = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.useForOnlyValidation);
			this.groupBox1.Controls.Add(this.useForLogging);
			this.groupBox1.Location = new System.Drawing.Point(3, 234);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(663, 92);
			this.groupBox1.TabIndex = 28;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "QK Elster";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(286, 60);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(176, 17);
			this.label5.TabIndex = 29;
			this.label5.Text = "( Prüfung der Validierung )";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(286, 31);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(147, 17);
			this.label4.TabIndex = 28;
			this.label4.Text = "( Testmerkerprüfung )";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(281, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(356, 17);
			this.label1.TabIndex = 29;
			this.label1.Text = "( Wichtig ! Gewährleistet dauerhaft eine Testsendung ) ";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(281, 47);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(362, 17);
			this.label2.TabIndex = 30;
			this.label2.Text = "( SetPortalDebugMode für Engeltest, benötigt Neustart )";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(281, 70);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(264, 17);
			this.label3.TabIndex = 31;
			this.label3.Text = "( Abschalten der Elster Updateprüfung. )";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(281, 93);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(264, 17);
			this.label6.TabIndex = 32;
			this.label6.Text = "( 202X_C Test: nur Versandtest, nicht Jahressperre )";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(281, 129);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(264, 17);
			this.label7.TabIndex = 32;
			this.label7.Text = "( 202X_C Test: nur Versandtest, nicht Jahressperre )";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(281, 111);
			this.label8.Name = "label7";
			this.label8.Size = new System.Drawing.Size(264, 17);
			this.label8.TabIndex = 32;
			this.label8.Text = "( Datenabholung ab bestimmten Datum )";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.label8);
			this.groupBox2.Controls.Add(this.label7);
			this.groupBox2.Controls.Add(this.label6);
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Controls.Add(this.useForEngel);
			this.groupBox2.Controls.Add(this.useForQuitUpdateRegKey);
			this.groupBox2.Controls.Add(this.useForSetSendDate);
			this.groupBox2.Controls.Add(this.useForLstbProtsHolenAb2025);
			this.groupBox2.Controls.Add(this.useForDisableSendingLock);
			this.groupBox2.Controls.Add(this.useForTestmerker);
			this.groupBox2.Controls.Add(this.dateTimePicker1);
			this.groupBox2.Controls.Add(this.dateTimePicker2);
			this.groupBox2.Location = new System.Drawing.Point(5, 77);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(660, 152);
			this.groupBox2.TabIndex = 32;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "QK Allgemein";
			// 
			// ElsterConfigPageOptions
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Name = "ElsterConfigPageOptions";
			this.Controls.SetChildIndex(this.labelTitle, 0);
			this.Controls.SetChildIndex(this.labelSubtitle, 0);
			this.Controls.SetChildIndex(this.groupBox1, 0);
			this.Controls.SetChildIndex(this.groupBox2, 0);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
    }
}
