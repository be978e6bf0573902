/*
 * Asks for a certificate PIN and checks it before closing. The host subscribes to
 * CertificateExists and IsPinValid, sets CertificateName and CertificateType for the prompt, and
 * reads Pin and SavePin after ShowDialog returns. The OK button has no DialogResult of its own;
 * OnOk sets it only after both checks pass, so any failure keeps the form open with a message in
 * the red label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Lannetra.Components.Elster.TransmissionInterfaces.Exceptions;

namespace Lannetra.Components.ElsterUiLibrary
{
  /// <summary>
  /// Asks for the PIN of a certificate. OK closes the dialog only when the certificate exists and
  /// the PIN opens it; otherwise the error is shown and the dialog stays open.
  /// </summary>
  public class PinDialog : Form
  {
    private readonly Label _labelCertificate = new Label { Location = new Point(12, 12), Size = new Size(360, 36) };
    private readonly TextBox _textPin = new TextBox { Location = new Point(12, 56), Size = new Size(360, 20), UseSystemPasswordChar = true, Name = "textPin" };
    private readonly CheckBox _checkSavePin = new CheckBox { Location = new Point(12, 84), Size = new Size(360, 20), Text = "PIN speichern", Name = "checkSavePin" };
    private readonly Label _labelError = new Label { Location = new Point(12, 108), Size = new Size(360, 20), ForeColor = Color.Red, Name = "labelError" };
    private string _certificateName;
    private string _certificateType;

    public PinDialog()
    {
      Text = "PIN-Eingabe";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      StartPosition = FormStartPosition.CenterParent;
      ClientSize = new Size(384, 168);
      var buttonOk = new Button { Text = "OK", Location = new Point(216, 134), Name = "buttonOk" };
      // Cancel closes the form directly, without any check.
      var buttonCancel = new Button { Text = "Abbrechen", Location = new Point(297, 134), DialogResult = DialogResult.Cancel, Name = "buttonCancel" };
      buttonOk.Click += OnOk;
      Controls.AddRange(new Control[] { _labelCertificate, _textPin, _checkSavePin, _labelError, buttonOk, buttonCancel });
      AcceptButton = buttonOk;
      CancelButton = buttonCancel;
    }

    /// <summary>
    /// Without a handler, any PIN is accepted. With several handlers, C# returns only the last
    /// handler's result.
    /// </summary>
    public event Func<string, bool> IsPinValid;

    public event Func<bool> CertificateExists;

    public string Pin
    {
      get => _textPin.Text;
      // A null value clears the box instead of throwing.
      set => _textPin.Text = value ?? string.Empty;
    }

    public bool SavePin
    {
      get => _checkSavePin.Checked;
      set => _checkSavePin.Checked = value;
    }

    public string CertificateName
    {
      set
      {
        // Each setter rebuilds the prompt, so the two can be set in any order; a part not yet set
        // shows as empty.
        _certificateName = value;
        ShowCertificate();
      }
    }

    public string CertificateType
    {
      set
      {
        _certificateType = value;
        ShowCertificate();
      }
    }

    private void ShowCertificate()
    {
      _labelCertificate.Text = $"Bitte geben Sie die PIN für das Zertifikat \"{_certificateName}\" ({_certificateType}) ein.";
    }

    private void OnOk(object sender, EventArgs e)
    {
      // The file check comes first, so a missing certificate is not reported as a wrong PIN.
      if (CertificateExists != null && !CertificateExists())
      {
        _labelError.Text = "Zertifikatsdatei nicht gefunden.";
        return;
      }

      try
      {
        if (IsPinValid != null && !IsPinValid(Pin))
        {
          _labelError.Text = "PIN falsch.";
          // The PIN is selected so the next typing replaces it.
          _textPin.SelectAll();
          _textPin.Focus();
          return;
        }
      }
      catch (CertificateNotValidException exc)
      {
        _labelError.Text = exc.Message;
        return;
      }

      // On a modal form, setting DialogResult closes the form and makes ShowDialog return OK.
      DialogResult = DialogResult.OK;
    }
  }
}
