using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Lannetra.Components.Elster.TransmissionInterfaces;
using Lannetra.Components.Elster.TransmissionInterfaces.Exceptions;
using Lannetra.Components.ElsterInternals;
using Lannetra.Components.ElsterUtilities;
using Lannetra.Components.EricWrapper;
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
        Assert.True(form.IsDisposed);
      }
    }

    [Fact]
    public void CommandLineGivesTheFlagsAfterTheProgram()
    {
      var flags = new CommandLineParser("\"/opt/elster/ElsterConfig.exe\" /appid:LG /datapath \"/tmp/daten ordner\" /PAGE=2 /helppath /srv/help")
        .Flags.ToDictionary(f => f.Option, f => f.Argument);

      Assert.Equal(new[] { "appid", "datapath", "PAGE", "helppath" }, flags.Keys);
      Assert.Equal("LG", flags["appid"]);
      Assert.Equal("/tmp/daten ordner", flags["datapath"]);
      Assert.Equal("2", flags["PAGE"]);
      Assert.Equal("/srv/help", flags["helppath"]);
    }

    [Fact]
    public void SoftwareCertificateOpensOnlyWithItsPinAndItsPropertiesSurviveTheConfigText()
    {
      var folder = Path.Combine(Path.GetTempPath(), "cfgtest-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      try
      {
        var pfx = Path.Combine(folder, "zertifikat.pfx");
        OpenSsl(folder, "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 30 -subj \"/CN=Erika Muster\"");
        OpenSsl(folder, "pkcs12 -export -inkey key.pem -in cert.pem -out zertifikat.pfx -passout pass:4711 -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");

        var model = new Valvavel.Components.ElsterConfig.Model.SoftwareCertificateModel { Identifier = pfx };
        Assert.False(Valvavel.Components.ElsterConfig.Controller.ConfigController.PinIsValid(model, "1234"));
        Assert.True(Valvavel.Components.ElsterConfig.Controller.ConfigController.PinIsValid(model, "4711"));

        ICertificateProperties properties;
        using (var right = new KeyStoreHandler(new SoftwareCertificate(pfx, "4711")))
        {
          Assert.True(right.Credentials.PinIsValid);
          properties = CertificateProperties.Create(right.Credentials.Properties);
        }

        Assert.Equal(DateTime.Today.AddDays(30), properties.ValidTo.Date, TimeSpan.FromDays(1));
        Assert.Equal(CertificateRegisterType.Individual, properties.RegisterType);
        var stored = CertificateProperties.Create(properties.EscapedProperties, true);
        Assert.Equal(properties, stored);
        Assert.Equal(properties.ValidTo, stored.ValidTo);
        Assert.Null(CertificateProperties.Create(string.Empty, true));

        File.WriteAllText(pfx, "kein Zertifikat");
        Assert.Throws<CertificateNotValidException>(() => Valvavel.Components.ElsterConfig.Controller.ConfigController.PinIsValid(model, "4711"));
      }
      finally
      {
        Directory.Delete(folder, true);
      }
    }

    [Fact]
    public void DataSupplierTextsAreCleanedAndMailAddressesChecked()
    {
      Assert.Equal("Muster GmbH Co's", "Muster\tGmbH\u0001 Co\u00B4s\u0085".GetValidEricString());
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

    [Fact]
    public void GuidListsAreReadAsXmlOrSeparatedText()
    {
      var a = Guid.NewGuid();
      var b = Guid.NewGuid();
      Assert.Equal(new[] { a, b }, Casts.GetGuidCollectionFromXml(a + "," + b));
      Assert.Equal(new[] { a, b }, Casts.GetGuidCollectionFromXml("<GuidList><GUID>" + a + "</GUID><GUID>" + b + "</GUID></GuidList>"));
    }

    private static void OpenSsl(string folder, string arguments)
    {
      var start = new ProcessStartInfo("openssl", arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true };
      using (var process = Process.Start(start))
      {
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, error);
      }
    }
  }
}
