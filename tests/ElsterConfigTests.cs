using System;
using System.IO;
using Valvavel.Components.ElsterConfig.Controller;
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
}
