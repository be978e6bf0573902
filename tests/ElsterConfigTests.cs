/*
 * Tests the configuration component: data saved by ConfigController and read back, the certificate
 * page's file choice and its stick check, the certificate history in the configuration XML, and
 * the support options page when logging.config cannot be written. Each test gets a fresh temporary
 * data folder, which Dispose deletes. The page tests show real WinForms pages. They answer the
 * windows these pages open from a WinForms Timer, whose ticks run on the UI thread while those
 * windows wait for input.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Lannetra.Components.ElsterUtilities;
using Valvavel.Components.ElsterConfig.Controller;
using Valvavel.Components.ElsterConfig.Data;
using Valvavel.Components.ElsterConfig.View;
using Xunit;

public sealed class ElsterConfigTests : IDisposable
{
  private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "elsterconfig-" + Guid.NewGuid().ToString("N"));

  public ElsterConfigTests()
  {
    Directory.CreateDirectory(_dataPath);
  }

  public void Dispose()
  {
    Directory.Delete(_dataPath, true);
  }

  [Fact]
  public void ConfigurationSavedByTheProgramIsReadBackFromTheDatabase()
  {
    var controller = new ConfigController();
    controller.Init("LG", _dataPath);
    // A fresh Init on an empty folder starts out unchanged.
    Assert.False(controller.IsChanged);
    var supplier = controller.Data.Zentrale.SendungsLieferant;
    supplier.Name = "Muster GmbH";
    supplier.Strasse = "Weg 1";
    supplier.Plz = "12345";
    supplier.Ort = "Berlin";
    supplier.Tel = "030 1";
    supplier.Email = "info@muster.de";
    controller.Data.Zentrale.Proxy.UseProxy = true;
    controller.Data.Zentrale.Proxy.IP = "10.1.2.3";
    controller.Data.Zentrale.Proxy.Port = "8080";
    // Save returns true here because fields were changed.
    Assert.True(controller.Save());

    var reloaded = new ConfigController();
    reloaded.Init("LG", _dataPath);
    Assert.Equal("Muster GmbH", reloaded.Data.Zentrale.SendungsLieferant.Name);
    Assert.Equal("12345", reloaded.Data.Zentrale.SendungsLieferant.Plz);
    Assert.Equal("030 1", reloaded.Data.Zentrale.SendungsLieferant.Tel);
    Assert.Equal("info@muster.de", reloaded.Data.Zentrale.SendungsLieferant.Email);
    Assert.True(reloaded.Data.Zentrale.Proxy.UseProxy);
    Assert.Equal("10.1.2.3", reloaded.Data.Zentrale.Proxy.IP);
    Assert.Equal("8080", reloaded.Data.Zentrale.Proxy.Port);

    // Nothing changed: nothing to save.
    Assert.False(reloaded.Save());
  }

  [Fact]
  public void CertificateChosenOnThePageStaysSelectedAndIsSavedIntoTheDatabase()
  {
    // The certificate types and sticks ship beside the program, which the test runner shadow-copies.
    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PKCS_11DLL.xml"), Path.Combine(Helper.GetElsterDatenPath(), "PKCS_11DLL.xml"), true);
    var pfx = Path.Combine(_dataPath, "zertifikat.pfx");
    // The history already holds a certificate, so choosing another one rebuilds a filled list.
    var earlier = new ConfigController();
    earlier.Init("LG", _dataPath);
    // Only the path is recorded here; the test creates no frueher.pfx file.
    earlier.CertificateController.AddSoftwareCertificate(Path.Combine(_dataPath, "frueher.pfx"));
    Assert.True(earlier.Save());
    var controller = new ConfigController();
    controller.Init("LG", _dataPath);
    using (var form = new Form())
    {
      var page = new ElsterConfigPageCertificate();
      page.Initialize(controller);
      form.Controls.Add(page);
      form.Show();

      // "Durchsuchen": the file dialog is answered with the certificate's path once it is open.
      File.WriteAllText(pfx, "");
      // After 500 ms the tick stops the timer, so it answers only once. It takes the last open
      // form as the dialog, writes the path into the dialog's focused control and presses its
      // accept button.
      var answer = new Timer { Interval = 500 };
      answer.Tick += (sender, args) =>
      {
        answer.Stop();
        var dialog = Application.OpenForms[Application.OpenForms.Count - 1];
        dialog.ActiveControl.Text = pfx;
        dialog.AcceptButton.PerformClick();
      };
      answer.Start();
      ((Button)page.Controls["btnDirectory"]).PerformClick();
      // The click returns only after the dialog has closed, so the choice is already in the
      // controller here.
      var chosen = controller.CertificateController.SelectedCertificateModel;
      Assert.Equal(pfx, chosen.Identifier);
      // The combo shows the same model instance that the controller holds as selected.
      Assert.Same(chosen, ((ComboBox)page.Controls["cboValue"]).SelectedItem);
    }
    // Saved after the form is disposed; the next Init must find the chosen path.
    Assert.True(controller.Save());

    var reloaded = new ConfigController();
    reloaded.Init("LG", _dataPath);
    Assert.Equal(pfx, reloaded.CertificateController.SelectedCertificateModel.Identifier);
  }

  [Fact]
  public void CertificatePageResetsAStickTypeWhoseStickIsNoneOfTheKnownOnes()
  {
    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PKCS_11DLL.xml"), Path.Combine(Helper.GetElsterDatenPath(), "PKCS_11DLL.xml"), true);
    var controller = new ConfigController();
    controller.Init("LG", _dataPath);
    var supplier = controller.Data.Zentrale.SendungsLieferant;
    // Stick signature type "1", with a stick name that PKCS_11DLL.xml does not list.
    supplier.SignaturType = "1";
    supplier.StickName = "Unbekannter Stick";

    // The page is never shown; Initialize alone sets the type back to "0".
    new ElsterConfigPageCertificate().Initialize(controller);

    Assert.Equal("0", supplier.SignaturType);
  }

  [Fact]
  public void CertificateHistoryReplacedByAShorterOneKeepsNoOldEntries()
  {
    var data = ElsterConfigData.FromXml("<ElsterDaten><Zentrale><SendungsLieferant><HistoryItemList><HistoryItem>/a.pfx</HistoryItem><HistoryItem0>/b.pfx</HistoryItem0>"
      + "<HistoryItem1>/c.pfx</HistoryItem1><HistoryItem2>/d.pfx</HistoryItem2><HistoryItem3>/e.pfx</HistoryItem3></HistoryItemList></SendungsLieferant></Zentrale></ElsterDaten>");
    var history = data.Zentrale.SendungsLieferant.HistoryItemList;

    // Five entries are replaced by two. After a round trip through ToXml and FromXml only the two
    // new paths remain, in the given order.
    history.Replace(new[] { new HistoryItem { Path = "/e.pfx" }, new HistoryItem { Path = "/a.pfx" } });

    var saved = ElsterConfigData.FromXml(data.ToXml()).Zentrale.SendungsLieferant.HistoryItemList.Items;
    Assert.Equal(new[] { "/e.pfx", "/a.pfx" }, saved.Select(item => item.Path));
  }

  [Fact]
  public void SupportOptionsAreNotSavedWhenTheLoggingConfigurationCannotBeWritten()
  {
    const string options = @"HKEY_CURRENT_USER\Software\Tallatix\Elektronische Steueranmeldung\Optionen\";
    // Logging path, copy switch and copy type go under the current user's options key; finally
    // removes them again.
    RegUtil.SetRegString(options + "LoggingPath", Path.Combine(_dataPath, "log"));
    RegUtil.SetRegLong(options + "CopyActive", 1);
    RegUtil.SetRegLong(options + "CopyType", 2);
    // A folder where logging.config belongs cannot be written over.
    var blocked = Path.Combine(Helper.GetElsterProgPath(), "logging.config");
    // A folder named logging.config in the program folder makes writing that file fail.
    Directory.CreateDirectory(blocked);
    try
    {
      using (var form = new Form())
      {
        var page = new ElsterConfigPageSupportOptions();
        page.Initialize(new OptionsController());
        form.Controls.Add(page);
        form.Show();
        // Every 300 ms the tick clicks the first button of the last visible open form other than
        // the test's own form.
        var answer = new Timer { Interval = 300 };
        // The message boxes of the failure are answered with OK.
        answer.Tick += (sender, args) =>
          Application.OpenForms.Cast<Form>().LastOrDefault(f => f != form && f.Visible)?.Controls.OfType<Button>().FirstOrDefault()?.PerformClick();
        answer.Start();

        // SaveSupportOptions reports the failure with false.
        Assert.False(page.SaveSupportOptions());
        answer.Stop();
      }
    }
    finally
    {
      // The blocking folder is empty, so a non-recursive delete removes it.
      Directory.Delete(blocked);
      foreach (var name in new[] { "LoggingPath", "CopyActive", "CopyType" })
        RegUtil.DeleteValue(Microsoft.Win32.Registry.CurrentUser, @"Software\Tallatix\Elektronische Steueranmeldung\Optionen", name);
    }
  }
}
