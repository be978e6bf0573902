/*
 * Edits the data transmitter record (SendungsLieferant) held by the config controller, binding
 * name, street, postcode, city, phone and e-mail boxes to it. Name, street and city are
 * XML-encoded when written to the record and decoded when shown. Leaving any box replaces its text
 * with GetValidEricString's result, and postcode keystrokes are limited to digits and editing
 * keys. Validate checks the required fields in a fixed order and stops at the first failure. A
 * link opens a PDF from the Elster data directory.
 */
#region

using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Valvavel.Components.ElsterConfig.Controller;
using Valvavel.Components.ElsterConfig.Data;
using VALVAVEL.Core.Diagnostics.LoggingV4;

using Lannetra.Components.ElsterUtilities;
using Valvavel.Components.ElsterConfig.Properties;

#endregion

namespace Valvavel.Components.ElsterConfig.View
{
  /// <summary>
  /// Page for entering the data transmitter.
  /// </summary>
  public class ElsterConfigPageDataSupplier : ElsterConfigPageBase
  {
    #region Fields (15)

    /// <summary>
    /// Used only by the link handler to log a failure to open the PDF.
    /// </summary>
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();
    private System.ComponentModel.IContainer components;
    private Label label1;
    private Label label2;
    private Label label3;
    private Label label4;
    private Label label5;
    private TextBox txtName;
    private TextBox txtStrasse;
    private TextBox txtOrt;
    private TextBox txtTelefon;
    private TextBox txtMail;
    private BindingSource bindingSource1;
    private TextBox txtPlz;
    private LinkLabel linkToEricDataProtectionInfo;

    #endregion Fields

    #region Constructors (1)

    /// <summary>
    /// Initializes a new instance of the <see cref="ElsterConfigPageDataSupplier"/> class.
    /// </summary>
    public ElsterConfigPageDataSupplier()
    {
      InitializeComponent();

      // Must run after InitializeComponent, which creates the boxes and bindingSource1; it swaps
      // the binding source from the SendungsLieferant type to the live record, so the Tel and Plz
      // bindings declared there start showing real data.
      InitializeDataBindings(ControllerFactory.ConfigController);
      txtPlz.KeyDown += txtPlz_KeyDown;
    }

    #endregion Constructors

    #region Methods (20)

    // Protected Methods (1)

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing"><b>true</b> to release both managed and unmanaged resources; <b>false</b> to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
      // components owns bindingSource1, so disposing it releases the binding source too.
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    // Private Methods (18)

    private static void bn_Parse(object sender, ConvertEventArgs e)
    {
      // Parse runs when box text is written back, so the record holds the encoded form; bn_Format
      // reverses it for display, and the user never sees the encoded text.
      e.Value = ConfigController.XmlEncode(e.Value as string);
    }

    private static void bn_Format(object sender, ConvertEventArgs e)
    {
      e.Value = ConfigController.XmlDecode(e.Value as string);
    }

    private static void txtPlz_KeyDown(object sender, KeyEventArgs e)
    {
      // Every key is suppressed by default and re-enabled below only for digits, the number pad,
      // Back, Delete, Home, End, Left and Right. Together with MaxLength 5, this keeps the
      // postcode to at most five digits.
      e.SuppressKeyPress = true;
      switch (e.KeyCode)
      {
        case Keys.Back:
        case Keys.End:
        case Keys.Home:
        case Keys.Left:
        case Keys.Right:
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
        case Keys.Delete:
          e.SuppressKeyPress = false;
          break;
      }
    }

    /// <summary>
    /// This method is called to invoke the validation of the page's data.
    /// </summary>
    /// <returns></returns>
    public override bool Validate()
    {
      // && short-circuits, so only the first failing field shows a message and takes focus. Fields
      // after it are not checked until that one passes.
      return TxtNameValidating(txtName) &&
             TxtStrasseValidating(txtStrasse) &&
             TxtPlzValidating(txtPlz) &&
             TxtOrtValidating(txtOrt) &&
             TxtMailValidating(txtMail);
    }

    /// <summary>
    /// Validates the mail.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <returns></returns>
    private static bool TxtMailValidating(object sender)
    {
      bool isValid = true;
      var txt = sender as TextBox;
      if (txt != null)
      {
        if (string.IsNullOrWhiteSpace(txt.Text))
        {
          isValid = false;
          MessageBox.Show(Resources.ElsterConfigPageDataSupplier_TxtMailValidating_Error,
                          Resources.Error);
          txt.Focus();
        }
        else
        {
          // The check uses the Email property of the controller's record, not txt.Text. The
          // binding's value is what gets tested.
          isValid = PlausibilityRepairer.IsEmailValid(
            ControllerFactory.ConfigController.Data.Zentrale.SendungsLieferant.Email
            );

          if (!isValid)
          {
            MessageBox.Show(Resources.ElsterConfigPageDataSupplier_TxtMailValidating_Invalid_Email,
                            Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            txt.Focus();
          }
        }
      }
      return isValid;
    }

    /// <summary>
    /// Validates the name.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <returns></returns>
    private static bool TxtNameValidating(object sender)
    {
      bool isValid = true;
      var textBox = sender as TextBox;
      if (textBox != null)
      {
        if (string.IsNullOrWhiteSpace(textBox.Text))
        {
          isValid = false;
          MessageBox.Show(Resources.ElsterConfigPageDataSupplier_TxtNameValidating_Error,
                          Resources.Error);
          textBox.Focus();
        }
        else
        {
          // A non-empty name must also pass the character check; no other field gets it here.
          isValid = CheckEricConformity(textBox);
        }
      }
      return isValid;
    }

    /// <summary>
    /// Validates the postcode.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <returns></returns>
    private bool TxtPlzValidating(object sender)
    {
      bool isValid = true;
      var textBox = sender as TextBox;
      if (textBox != null)
      {
        if (string.IsNullOrWhiteSpace(textBox.Text))
        {
          isValid = false;
          MessageBox.Show(Resources.ElsterConfigPageDataSupplier_TxtPlzValidating_Error, Resources.Error);
          textBox.Focus();
        }
        else if (txtPlz.Text.Length != 5)
        {
          MessageBox.Show(Resources.ElsterConfigPageDataSupplier_TxtPlzValidating_Error, Resources.Error);
          textBox.Focus();
          isValid = false;
        }
      }
      return isValid;
    }

    /// <summary>
    /// Validates the street.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    private static bool TxtStrasseValidating(object sender)
    {
      bool isValid = true;
      var textBox = sender as TextBox;
      // A null or non-TextBox sender skips the check and counts as valid; street and city are only
      // tested for blank text.
      if (textBox != null && string.IsNullOrWhiteSpace(textBox.Text))
      {
        isValid = false;
        MessageBox.Show(Resources.ElsterConfigPageDataSupplier_TxtStrasseValidating_Error, Resources.Error);
        textBox.Focus();
      }
      return isValid;
    }

    /// <summary>
    /// Validates the city.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    private static bool TxtOrtValidating(object sender)
    {
      bool isValid = true;
      var txt = sender as TextBox;
      if (txt != null && string.IsNullOrWhiteSpace(txt.Text))
      {
        isValid = false;
        MessageBox.Show(Resources.ElsterConfigPageDataSupplier_TxtOrtValidating_Error, Resources.Error);
        txt.Focus();
      }
      return isValid;
    }

    private static bool CheckEricConformity(TextBox text)
    {
      // Forbidden are the control ranges 0x01–0x1F and 0x7F–0x9F plus 0xB4. The query is lazy, and
      // the loop returns on the first match. For example, "Mü\tller" reports only the tab.
      var forbidenChars = from c in text.Text
                          where c >= 0x01 && c <= 0x1F
                             || c >= 0x7F && c <= 0x9F || c == 0xB4
                          select c;

      foreach (char fc in forbidenChars)
      {
        MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resources.InvalidChar, fc));
        text.Focus();
        return false;
      }
      return true;
    }

    /// <summary>
    /// WinForms raises Leave before Validating, so the cleaned text is what the binding writes to
    /// the record when focus moves on.
    /// </summary>
    private void txtName_Leave(object sender, EventArgs e)
    {
      txtName.Text = txtName.Text.GetValidEricString();
    }

    private void txtStrasse_Leave(object sender, EventArgs e)
    {
      txtStrasse.Text = txtStrasse.Text.GetValidEricString();
    }

    private void txtPlz_Leave(object sender, EventArgs e)
    {
      txtPlz.Text = txtPlz.Text.GetValidEricString();
    }

    private void txtOrt_Leave(object sender, EventArgs e)
    {
      txtOrt.Text = txtOrt.Text.GetValidEricString();
    }

    private void txtTelefon_Leave(object sender, EventArgs e)
    {
      txtTelefon.Text = txtTelefon.Text.GetValidEricString();
    }

    private void txtMail_Leave(object sender, EventArgs e)
    {
      txtMail.Text = txtMail.Text.GetValidEricString();
    }


    private void linkToEricDataProtectionInfo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      try
      {
        // Process.Start opens the file with its associated application. A missing file or absent
        // viewer only logs a warning, and the user gets no message.
        Process.Start(Path.Combine(Options.ElsterDataDir, "EricDataProtectionNote.pdf"));
      }
      catch (Exception ex)
      {
        Log.Warn(ex, "Fehler in ElsterConfigPageDataSupplier::linkToEricDataProtectionInfo_LinkClicked");
      }
    }

    /// <summary>
    /// bindingSource1 is first typed to SendungsLieferant so the Tel and Plz bindings can be
    /// declared before the record exists. Each SetChildIndex(…, 0) moves a control to the front in
    /// turn, so the link ends up topmost.
    /// </summary>
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      label1 = new Label();
      label2 = new Label();
      label3 = new Label();
      label4 = new Label();
      label5 = new Label();
      txtName = new TextBox();
      bindingSource1 = new BindingSource(components);
      txtStrasse = new TextBox();
      txtOrt = new TextBox();
      txtTelefon = new TextBox();
      txtMail = new TextBox();
      txtPlz = new TextBox();
      linkToEricDataProtectionInfo = new LinkLabel();
      ((System.ComponentModel.ISupportInitialize)bindingSource1).BeginInit();
      SuspendLayout();
      // 
      // labelTitle
      // 
      labelTitle.Text = "Datenübermittler";
      // 
      // labelSubtitle
      // 
      labelSubtitle.Text = "Hier muss der Datenübermittler angegeben werden, der für die Übertragung der Steuerdaten verantwortlich ist. Bitte korrigieren Sie gegebenenfalls die vorgeschlagenen Angaben. ";
      // 
      // label1
      // 
      label1.AutoSize = true;
      label1.Location = new System.Drawing.Point(36, 147);
      label1.Name = "label1";
      label1.Size = new System.Drawing.Size(35, 13);
      label1.TabIndex = 6;
      label1.Text = "Name*";
      // 
      // label2
      // 
      label2.AutoSize = true;
      label2.Location = new System.Drawing.Point(36, 175);
      label2.Name = "label2";
      label2.Size = new System.Drawing.Size(38, 13);
      label2.TabIndex = 7;
      label2.Text = "Straße*";
      // 
      // label3
      // 
      label3.AutoSize = true;
      label3.Location = new System.Drawing.Point(36, 206);
      label3.Name = "label3";
      label3.Size = new System.Drawing.Size(46, 13);
      label3.TabIndex = 8;
      label3.Text = "PLZ* / Ort*";
      // 
      // label4
      // 
      label4.AutoSize = true;
      label4.Location = new System.Drawing.Point(36, 259);
      label4.Name = "label4";
      label4.Size = new System.Drawing.Size(43, 13);
      label4.TabIndex = 9;
      label4.Text = "Telefon";
      // 
      // label5
      // 
      label5.AutoSize = true;
      label5.Location = new System.Drawing.Point(36, 300);
      label5.Name = "label5";
      label5.Size = new System.Drawing.Size(36, 13);
      label5.TabIndex = 10;
      label5.Text = "E-Mail*";
      // 
      // txtName
      // 
      txtName.Location = new System.Drawing.Point(142, 140);
      txtName.Name = "txtName";
      txtName.Size = new System.Drawing.Size(391, 20);
      txtName.TabIndex = 0;
      txtName.Leave += txtName_Leave;
      // 
      // bindingSource1
      // 
      bindingSource1.AllowNew = false;
      bindingSource1.DataSource = typeof (SendungsLieferant);
      // 
      // txtStrasse
      // 
      txtStrasse.Location = new System.Drawing.Point(142, 168);
      txtStrasse.Name = "txtStrasse";
      txtStrasse.Size = new System.Drawing.Size(391, 20);
      txtStrasse.TabIndex = 1;
      txtStrasse.Leave += txtStrasse_Leave;
      // 
      // txtOrt
      // 
      txtOrt.Location = new System.Drawing.Point(262, 202);
      txtOrt.Name = "txtOrt";
      txtOrt.Size = new System.Drawing.Size(270, 20);
      txtOrt.TabIndex = 3;
      txtOrt.Leave += txtOrt_Leave;
      // 
      // txtTelefon
      // 
      txtTelefon.DataBindings.Add(new Binding("Text", bindingSource1, "Tel", true));
      txtTelefon.Location = new System.Drawing.Point(142, 252);
      txtTelefon.Name = "txtTelefon";
      txtTelefon.Size = new System.Drawing.Size(390, 20);
      txtTelefon.TabIndex = 4;
      txtTelefon.Leave += txtTelefon_Leave; 
      // 
      // txtMail
      // 
      txtMail.Location = new System.Drawing.Point(142, 297);
      txtMail.Name = "txtMail";
      txtMail.Size = new System.Drawing.Size(390, 20);
      txtMail.TabIndex = 5;
      txtMail.Leave += txtMail_Leave;
      // 
      // txtPlz
      // 
      txtPlz.DataBindings.Add(new Binding("Text", bindingSource1, "Plz", true));
      txtPlz.Location = new System.Drawing.Point(142, 202);
      txtPlz.MaxLength = 5;
      txtPlz.Name = "txtPlz";
      txtPlz.Size = new System.Drawing.Size(37, 20);
      txtPlz.TabIndex = 2;
      txtPlz.Leave += txtPlz_Leave;
      // 
      // linkToEricDataProtectionInfo
      // 
      linkToEricDataProtectionInfo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      linkToEricDataProtectionInfo.AutoSize = true;
      linkToEricDataProtectionInfo.Location = new System.Drawing.Point(36, 394);
      linkToEricDataProtectionInfo.Name = "linkToEricDataProtectionInfo";
      linkToEricDataProtectionInfo.Size = new System.Drawing.Size(336, 13);
      linkToEricDataProtectionInfo.TabIndex = 11;
      linkToEricDataProtectionInfo.TabStop = true;
      linkToEricDataProtectionInfo.Text = "Informationen der Finanzverwaltung zur Datenschutzgrundverordnung";
      linkToEricDataProtectionInfo.LinkClicked += linkToEricDataProtectionInfo_LinkClicked;
      // 
      // ElsterConfigPageDataSupplier
      // 
      Controls.Add(linkToEricDataProtectionInfo);
      Controls.Add(txtPlz);
      Controls.Add(txtMail);
      Controls.Add(txtTelefon);
      Controls.Add(txtOrt);
      Controls.Add(txtStrasse);
      Controls.Add(txtName);
      Controls.Add(label5);
      Controls.Add(label4);
      Controls.Add(label3);
      Controls.Add(label2);
      Controls.Add(label1);
      Name = "ElsterConfigPageDataSupplier";
      Size = new System.Drawing.Size(592, 421);
      Controls.SetChildIndex(label1, 0);
      Controls.SetChildIndex(labelTitle, 0);
      Controls.SetChildIndex(labelSubtitle, 0);
      Controls.SetChildIndex(label2, 0);
      Controls.SetChildIndex(label3, 0);
      Controls.SetChildIndex(label4, 0);
      Controls.SetChildIndex(label5, 0);
      Controls.SetChildIndex(txtName, 0);
      Controls.SetChildIndex(txtStrasse, 0);
      Controls.SetChildIndex(txtOrt, 0);
      Controls.SetChildIndex(txtTelefon, 0);
      Controls.SetChildIndex(txtMail, 0);
      Controls.SetChildIndex(txtPlz, 0);
      Controls.SetChildIndex(linkToEricDataProtectionInfo, 0);
      ((System.ComponentModel.ISupportInitialize)bindingSource1).EndInit();
      ResumeLayout(false);
      PerformLayout();
    }

    /// <summary>
    /// Name, Strasse and Ort are bound straight to the record with the encode/decode handlers. Tel
    /// and Plz go through bindingSource1 and Email is bound directly, all three without those
    /// handlers.
    /// </summary>
    private void InitializeDataBindings(ConfigController elster)
    {
      bindingSource1.DataSource = elster.Data.Zentrale.SendungsLieferant;

      var bnName = new Binding("Text", elster.Data.Zentrale.SendungsLieferant, "Name")
                     {
                       FormattingEnabled = true
                     };

      bnName.Format += bn_Format;
      bnName.Parse += bn_Parse;
      txtName.DataBindings.Add(bnName);

      var bnStrasse = new Binding("Text", elster.Data.Zentrale.SendungsLieferant, "Strasse")
                        {
                          FormattingEnabled = true
                        };


      bnStrasse.Format += bn_Format;
      bnStrasse.Parse += bn_Parse;
      txtStrasse.DataBindings.Add(bnStrasse);

      var bnOrt = new Binding("Text", elster.Data.Zentrale.SendungsLieferant, "Ort")
                    {
                      FormattingEnabled = true
                    };


      bnOrt.Format += bn_Format;
      bnOrt.Parse += bn_Parse;
      txtOrt.DataBindings.Add(bnOrt);

      // With formatting off and no Format/Parse handlers, the e-mail is stored exactly as typed,
      // after the Leave cleanup.
      var bnEmail = new Binding("Text", elster.Data.Zentrale.SendungsLieferant, "Email") {FormattingEnabled = false};
      txtMail.DataBindings.Add(bnEmail);
    }

    #endregion Methods
  }
}
