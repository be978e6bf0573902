/*
 * Tests four configuration pieces, each on its own: page switching and closing of the wizard form,
 * the PIN check on a PKCS#12 software certificate built with the openssl tool, the mail check for
 * the data supplier, and the encryption of a saved PIN. The certificate test needs openssl on the
 * path. It works in a temporary folder that its finally block deletes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Lannetra.Components.Elster.TransmissionInterfaces.Exceptions;
using Lannetra.Components.ElsterUtilities;
using Tallatix.WizardFramework;
using Xunit;

namespace Elster.Tests
{
  public class ConfigPiecesTests
  {
    [Fact]
    public void WizardSelectingCancelKeepsThePageAndOkClosesWithItsResult()
    {
      using (var form = new WizardFormDPI())
      {
        var first = new UserControl();
        var second = new UserControl();
        form.Add("Eins", first);
        form.Add("Zwei", second);
        var pageIsValid = false;
        // Leaving a page is refused only while a page is active and pageIsValid is false. So
        // Select(0), with nothing active, goes through; the first Select(1) is refused and the
        // form stays on the first page; the second Select(1), after pageIsValid is set to true,
        // moves on.
        form.Selecting += (s, e) => e.Cancel = form.ActiveWizardItem != null && !pageIsValid;
        DialogResult resultWhenClosing = DialogResult.None;
        var allowClose = false;
        form.Closing += (s, e) =>
        {
          resultWhenClosing = form.DialogResult;
          e.Cancel = !allowClose;
        };
        form.Show();

        form.Select(0);
        form.Select(1);
        Assert.Same(first, form.SelectedPage);
        pageIsValid = true;
        form.Select(1);
        Assert.Same(second, form.ActiveWizardItem.Page);

        // A cancelled close keeps the form open and forgets the result.
        form.GetButton(Buttons.OK).PerformClick();
        Assert.Equal(DialogResult.OK, resultWhenClosing);
        Assert.True(form.Visible);
        Assert.Equal(DialogResult.None, form.DialogResult);

        allowClose = true;
        form.GetButton(Buttons.Cancel).PerformClick();
        Assert.Equal(DialogResult.Cancel, resultWhenClosing);
        // A form opened with Show is disposed once its close goes through.
        Assert.True(form.IsDisposed);
      }
    }

    [Fact]
    public void PinCheckOpensTheSoftwareCertificateOnlyWithItsPin()
    {
      var folder = Path.Combine(Path.GetTempPath(), "cfgtest-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      try
      {
        var pfx = Path.Combine(folder, "zertifikat.pfx");
        OpenSsl(folder, "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 30 -subj \"/CN=Erika Muster\"");
        // The 3DES and SHA-1 options write the older PKCS#12 encryption instead of the AES default
        // of OpenSSL 3.
        OpenSsl(folder, "pkcs12 -export -inkey key.pem -in cert.pem -out zertifikat.pfx -passout pass:4711 -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");

        var model = new Valvavel.Components.ElsterConfig.Model.SoftwareCertificateModel { Identifier = pfx };
        Assert.False(Valvavel.Components.ElsterConfig.Controller.ConfigController.PinIsValid(model, "1234"));
        Assert.True(Valvavel.Components.ElsterConfig.Controller.ConfigController.PinIsValid(model, "4711"));

        File.WriteAllText(pfx, "kein Zertifikat");
        // A file that holds no certificate makes PinIsValid throw instead of returning false.
        Assert.Throws<CertificateNotValidException>(() => Valvavel.Components.ElsterConfig.Controller.ConfigController.PinIsValid(model, "4711"));
      }
      finally
      {
        Directory.Delete(folder, true);
      }
    }

    [Fact]
    public void MailAddressesOfTheDataSupplierAreChecked()
    {
      Assert.True(PlausibilityRepairer.IsEmailValid("info@muster-gmbh.de"));
      Assert.False(PlausibilityRepairer.IsEmailValid("info@muster"));
      Assert.False(PlausibilityRepairer.IsEmailValid("in fo@muster.de"));
    }

    [Fact]
    public void SavedPinIsEncryptedAndComesBack()
    {
      var encrypted = ElsterEncryption.EncryptString("4711");
      Assert.NotEqual("4711", encrypted);
      Assert.Equal("4711", ElsterEncryption.DecryptString(encrypted));
    }

    private static void OpenSsl(string folder, string arguments)
    {
      var start = new ProcessStartInfo("openssl", arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true };
      using (var process = Process.Start(start))
      {
        // Standard error is read to its end before WaitForExit, so a full pipe cannot block the
        // process; its text becomes the assertion's failure message.
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, error);
      }
    }
  }
}
