/*
 * Proxy settings page for the ELSTER data transfer, built as a WinForms control on
 * ElsterConfigPageBase. The constructor creates the controls, then binds them two-way to the proxy
 * section of the shared configuration data held by ControllerFactory.ConfigController, so edits
 * flow straight into that object. The proxy check box enables or disables the whole input panel,
 * and the IP and URL radio buttons decide which address and port fields are editable. Input is
 * checked at two points: the IP field on leaving it, and all required fields together when the
 * page's Validate is called.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Globalization;

using Lannetra.Components.Elster.UI.IpControl;
using Valvavel.Components.ElsterConfig.Controller;

namespace Valvavel.Components.ElsterConfig.View
{
	public class ElsterConfigPageProxy : ElsterConfigPageBase
	{
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox chkHttps;
        private System.Windows.Forms.Panel panelHttps;
        private System.Windows.Forms.CheckBox chkAuths;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtUrl2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.RadioButton rbUrl2;
        private System.Windows.Forms.RadioButton rbIp2;
        private System.Windows.Forms.TextBox txtPortUrlHttps;
        private System.Windows.Forms.TextBox txtPortIpHttps;
        private System.Windows.Forms.ToolTip toolTipIp;
        private Lannetra.Components.Elster.UI.IpControl.IPControl txtIp2;

		public ElsterConfigPageProxy()
		{
            InitializeComponent();
            // Must run after InitializeComponent, because every binding below refers to controls
            // that only exist once it has run.
            InitializeDataBindings(ControllerFactory.ConfigController.Data);
		}

        private void InitializeDataBindings(Valvavel.Components.ElsterConfig.Data.ElsterConfigData data)
        {
            chkHttps.DataBindings.Add("Checked", data.Zentrale.Proxy, "UseProxy");
            txtIp2.DataBindings.Add("Ip", data.Zentrale.Proxy, "IP");
            var bindingUseUrl = new Binding("Checked", data.Zentrale.Proxy, "UseURL", true, DataSourceUpdateMode.OnPropertyChanged);
            // rbIp2 shows the inverse of UseURL: with UseURL true, Format turns it into false, so
            // the IP button is off. Checking the IP button makes Parse write false back, and
            // OnPropertyChanged pushes that at once instead of waiting for validation.
            bindingUseUrl.Format += (sender, args) => args.Value = !(bool)args.Value;
            bindingUseUrl.Parse += (sender, args) => args.Value = !(bool)args.Value;
            rbIp2.DataBindings.Add(bindingUseUrl);
            rbUrl2.DataBindings.Add("Checked", data.Zentrale.Proxy, "UseURL");

            chkAuths.DataBindings.Add("Checked", data.Zentrale.Proxy, "AuthentificationProxy");
            txtUrl2.DataBindings.Add("Text", data.Zentrale.Proxy, "Url");
            txtPortIpHttps.DataBindings.Add("Text", data.Zentrale.Proxy, "Port");
            txtPortUrlHttps.DataBindings.Add("Text", data.Zentrale.Proxy, "UrlPort");
            // Each address and port field is enabled only while its own radio button is checked,
            // so just one mode is editable at a time.
            txtUrl2.DataBindings.Add("Enabled", rbUrl2, "Checked");
            txtPortUrlHttps.DataBindings.Add("Enabled", rbUrl2, "Checked");
            txtIp2.DataBindings.Add("Enabled", rbIp2, "Checked");
            txtPortIpHttps.DataBindings.Add("Enabled", rbIp2, "Checked");

            txtIp2.Validating += TxtIp2Validating;
            // Sets the panel's starting state from the bound check box; ChkHttpsCheckedChanged
            // keeps it in step afterwards.
            panelHttps.Enabled = chkHttps.Checked;
        }

        /// <summary>
        /// Prüft die eingegebene IP-Adresse über ValidateIp. Ist sie ungültig, wird das Verlassen des Eingabefelds
        /// verhindert und das Feld rot markiert, andernfalls wird es wieder weiß dargestellt.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtIp2Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the Validating event keeps focus in the IP field until it holds a valid
            // address or is empty again.
            e.Cancel = !ValidateIp(txtIp2, txtIp2.Ip);
            txtIp2.BackColor = e.Cancel ? System.Drawing.Color.Tomato : System.Drawing.Color.White;
        }

        private void ChkHttpsCheckedChanged(object sender, System.EventArgs e)
        {
            // This local shadows the chkHttps field; in InitializeComponent only chkHttps is wired
            // to this handler, and the null check skips any other sender.
            var chkHttps = (sender as System.Windows.Forms.CheckBox);
            
            if (chkHttps != null)
                panelHttps.Enabled = chkHttps.Checked;
        }

        private void NumericKeyDown(object sender, KeyEventArgs e)
        {
            // Suppression is the default; only the listed digit, navigation and delete keys reach
            // the line that lifts it. Pressing "A" falls into default and returns with the key
            // still suppressed.
            e.SuppressKeyPress = true;
            switch (e.KeyCode)
            {
                //Number section
                case Keys.D0:
                case Keys.D1:
                case Keys.D2:
                case Keys.D3:
                case Keys.D4:
                case Keys.D5:
                case Keys.D6:
                case Keys.D7:
                case Keys.D8:
                case Keys.D9:
                //Number Pad section    
                case Keys.NumPad0:
                case Keys.NumPad1:
                case Keys.NumPad2:
                case Keys.NumPad3:
                case Keys.NumPad4:
                case Keys.NumPad5:
                case Keys.NumPad6:
                case Keys.NumPad7:
                case Keys.NumPad8:
                case Keys.NumPad9:
                case Keys.Back:
                case Keys.Delete:
                case Keys.Left:
                case Keys.Right:
                case Keys.Home:
                case Keys.End:
                    break;
                default:
                    return;
            }

            e.SuppressKeyPress = false;
        }

        /// <summary>
        /// Returns true for an empty field or a string that IPAddress.Parse accepts. Any exception
        /// inside the try, including a missing fourth part or a non-numeric first or last part,
        /// lands in the catch and yields false.
        /// </summary>
        private bool ValidateIp(object sender, string szIp)
        {
            // Use this flag to decide if the validation is okay
            bool isOk = false;

            IPControl ipControl = sender as IPControl;

            const string PUNKT = ".";
            string[] strSeparators = { PUNKT };

            // An empty IP control reads "..." (the designer presets it), so after removing spaces
            // this comparison detects an empty field and accepts it.
            if (szIp.Replace(" ", "") != "...") // if the textbox is empty, the ip is 0.0.0.0, nothing changed
            {
                try
                {
                    if (ipControl != null)
                    {
                        string[] szIpParts = ipControl.Ip.Replace(" ", "").Split(strSeparators, System.StringSplitOptions.None);
                        
                        if (!string.IsNullOrEmpty(szIpParts[0]) && (int.Parse(szIpParts[0], CultureInfo.CurrentCulture) == 0)) 
                            szIpParts[0] = "";

                        if (!string.IsNullOrEmpty(szIpParts[3]) && (int.Parse(szIpParts[3], CultureInfo.CurrentCulture) == 0)) 
                            szIpParts[3] = "";
                    }

                    // This parsing attempt may throw an exception
                    if (ipControl != null) 
                        IPAddress.Parse(ipControl.Ip.Replace(" ", ""));
                    
                    // IP validiert, ist okay
                    isOk = true;
                }
                catch
                {
                    // Noch falsch, Eingabefeld markieren mit einem Rot und weiterhin die Eingabe blockieren
                    isOk = false;

                    // Shows the error hint at the control for 1000 ms; the red colour is set by
                    // the caller.
                    if (ipControl != null) 
                        toolTipIp.Show("Ungültige IP Adresse erkannt, bitte korrigieren!", ipControl, 1000);
                }
            }
            else
                isOk = true; // Eingabe okay, kein Text eingegeben, oder nur Punkte, aber -> nichts geändert -> okay

            return isOk;
        }

        /// <summary>
        /// Validiert act. Controls.
        /// </summary>
        /// <returns>Alle Validierungen okay --> true, ansonsten false</returns>
        public override bool Validate()
        {
            // With the proxy turned off, nothing is checked and the page always passes.
            bool returnFlag = true;
            if (chkHttps.Checked)
            {
                if (rbIp2.Checked)
                {
                    // IP mode needs an address other than the empty "..." and some port text.
                    if (txtIp2.Ip == "..." || string.IsNullOrEmpty(txtPortIpHttps.Text))
                    {
                        MessageBox.Show(Valvavel.Components.ElsterConfig.Properties.Resources.Proxyeinstellung, Valvavel.Components.ElsterConfig.Properties.Resources.Error);
                        returnFlag = false;
                    }
                }
                else
                {
                    // URL mode needs a URL and a port that is neither empty nor exactly "0".
                    if (string.IsNullOrEmpty(txtUrl2.Text) || (string.IsNullOrEmpty(txtPortUrlHttps.Text) ||
                        (txtPortUrlHttps.Text.Equals("0"))))
                    {
                        MessageBox.Show(Valvavel.Components.ElsterConfig.Properties.Resources.Urleinstellung, Valvavel.Components.ElsterConfig.Properties.Resources.Error);
                        returnFlag = false;
                    }
                }
            }

            return returnFlag;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container owns toolTipIp, so disposing it also releases the tooltip;
            // base.Dispose runs in every case.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.panelHttps = new System.Windows.Forms.Panel();
            this.txtIp2 = new Lannetra.Components.Elster.UI.IpControl.IPControl();
            this.txtPortUrlHttps = new System.Windows.Forms.TextBox();
            this.txtPortIpHttps = new System.Windows.Forms.TextBox();
            this.chkAuths = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtUrl2 = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.rbIp2 = new System.Windows.Forms.RadioButton();
            this.rbUrl2 = new System.Windows.Forms.RadioButton();
            this.chkHttps = new System.Windows.Forms.CheckBox();
            this.toolTipIp = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox1.SuspendLayout();
            this.panelHttps.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.Margin = new System.Windows.Forms.Padding(0);
            this.labelTitle.Size = new System.Drawing.Size(122, 18);
            this.labelTitle.Text = "Proxy-Einstellungen";
            // 
            // labelSubtitle
            // 
            this.labelSubtitle.Margin = new System.Windows.Forms.Padding(0);
            this.labelSubtitle.Text = "Sofern für den ELSTER Datenversand ein Proxyserver verwendet werden soll, muss d" +
    "ieser hier konfiguriert werden.";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.panelHttps);
            this.groupBox1.Controls.Add(this.chkHttps);
            this.groupBox1.Location = new System.Drawing.Point(10, 93);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(10);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(559, 163);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Proxyeinstellungen";
            // 
            // panelHttps
            // 
            this.panelHttps.Controls.Add(this.txtIp2);
            this.panelHttps.Controls.Add(this.txtPortUrlHttps);
            this.panelHttps.Controls.Add(this.txtPortIpHttps);
            this.panelHttps.Controls.Add(this.chkAuths);
            this.panelHttps.Controls.Add(this.label4);
            this.panelHttps.Controls.Add(this.txtUrl2);
            this.panelHttps.Controls.Add(this.label5);
            this.panelHttps.Controls.Add(this.rbIp2);
            this.panelHttps.Controls.Add(this.rbUrl2);
            this.panelHttps.Location = new System.Drawing.Point(6, 51);
            this.panelHttps.Name = "panelHttps";
            this.panelHttps.Size = new System.Drawing.Size(544, 105);
            this.panelHttps.TabIndex = 14;
            // 
            // txtIp2
            // 
            this.txtIp2.BackColor = System.Drawing.Color.White;
            this.txtIp2.Ip = "...";
            this.txtIp2.Location = new System.Drawing.Point(81, 10);
            this.txtIp2.Name = "txtIp2";
            this.txtIp2.Size = new System.Drawing.Size(152, 26);
            this.txtIp2.TabIndex = 10;
            // 
            // txtPortUrlHttps
            // 
            this.txtPortUrlHttps.Location = new System.Drawing.Point(428, 43);
            this.txtPortUrlHttps.Name = "txtPortUrlHttps";
            this.txtPortUrlHttps.Size = new System.Drawing.Size(72, 20);
            this.txtPortUrlHttps.TabIndex = 14;
            this.txtPortUrlHttps.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericKeyDown);
            // 
            // txtPortIpHttps
            // 
            this.txtPortIpHttps.Location = new System.Drawing.Point(428, 10);
            this.txtPortIpHttps.Name = "txtPortIpHttps";
            this.txtPortIpHttps.Size = new System.Drawing.Size(72, 20);
            this.txtPortIpHttps.TabIndex = 11;
            this.txtPortIpHttps.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumericKeyDown);
            // 
            // chkAuths
            // 
            this.chkAuths.AutoSize = true;
            this.chkAuths.Location = new System.Drawing.Point(26, 77);
            this.chkAuths.Name = "chkAuths";
            this.chkAuths.Size = new System.Drawing.Size(120, 17);
            this.chkAuths.TabIndex = 15;
            this.chkAuths.Text = "mit Authentifizierung";
            this.chkAuths.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(379, 48);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(26, 13);
            this.label4.TabIndex = 16;
            this.label4.Text = "Port";
            // 
            // txtUrl2
            // 
            this.txtUrl2.Location = new System.Drawing.Point(78, 42);
            this.txtUrl2.Name = "txtUrl2";
            this.txtUrl2.Size = new System.Drawing.Size(290, 20);
            this.txtUrl2.TabIndex = 13;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(379, 13);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(26, 13);
            this.label5.TabIndex = 13;
            this.label5.Text = "Port";
            // 
            // rbIp2
            // 
            this.rbIp2.AutoSize = true;
            this.rbIp2.CausesValidation = false;
            this.rbIp2.Location = new System.Drawing.Point(26, 14);
            this.rbIp2.Name = "rbIp2";
            this.rbIp2.Size = new System.Drawing.Size(35, 17);
            this.rbIp2.TabIndex = 9;
            this.rbIp2.TabStop = true;
            this.rbIp2.Tag = "0";
            this.rbIp2.Text = "IP";
            this.rbIp2.UseVisualStyleBackColor = true;
            // 
            // rbUrl2
            // 
            this.rbUrl2.AutoSize = true;
            this.rbUrl2.CausesValidation = false;
            this.rbUrl2.Location = new System.Drawing.Point(26, 43);
            this.rbUrl2.Name = "rbUrl2";
            this.rbUrl2.Size = new System.Drawing.Size(47, 17);
            this.rbUrl2.TabIndex = 12;
            this.rbUrl2.TabStop = true;
            this.rbUrl2.Tag = "1";
            this.rbUrl2.Text = "URL";
            this.rbUrl2.UseVisualStyleBackColor = true;
            // 
            // chkHttps
            // 
            this.chkHttps.AutoSize = true;
            this.chkHttps.Location = new System.Drawing.Point(8, 24);
            this.chkHttps.Name = "chkHttps";
            this.chkHttps.Size = new System.Drawing.Size(288, 17);
            this.chkHttps.TabIndex = 8;
            this.chkHttps.Text = "&Proxyserver für den ELSTER Datenversand verwenden";
            this.chkHttps.UseVisualStyleBackColor = true;
            this.chkHttps.CheckedChanged += new System.EventHandler(this.ChkHttpsCheckedChanged);
            // 
            // ElsterConfigPageProxy
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.Controls.Add(this.groupBox1);
            this.Name = "ElsterConfigPageProxy";
            this.Size = new System.Drawing.Size(579, 447);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.labelTitle, 0);
            this.Controls.SetChildIndex(this.labelSubtitle, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panelHttps.ResumeLayout(false);
            this.panelHttps.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
	}
}
