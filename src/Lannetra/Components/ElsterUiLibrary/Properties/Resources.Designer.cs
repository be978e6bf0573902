namespace Lannetra.Components.ElsterUiLibrary.Properties
{
  using System.Globalization;
  using System.Resources;

  /// <summary>The texts of the ELSTER task dialogs (Resources.resx).</summary>
  internal class Resources
  {
    private static ResourceManager resourceMan;

    internal static ResourceManager ResourceManager
    {
      get
      {
        if (resourceMan == null)
        {
          resourceMan = new ResourceManager("Lannetra.Components.ElsterUiLibrary.Properties.Resources", typeof(Resources).Assembly);
        }

        return resourceMan;
      }
    }

    internal static CultureInfo Culture { get; set; }

    internal static string ElsterConfiguration => ResourceManager.GetString("ElsterConfiguration", Culture);

    internal static string MissingConfigurationMainInstruction => ResourceManager.GetString("MissingConfigurationMainInstruction", Culture);

    internal static string MissingConfigurationAccess1 => ResourceManager.GetString("MissingConfigurationAccess1", Culture);

    internal static string MissingConfigurationAccess2 => ResourceManager.GetString("MissingConfigurationAccess2", Culture);

    internal static string ElsterDataTransmission => ResourceManager.GetString("ElsterDataTransmission", Culture);

    internal static string NoCertificateAccessMainInstruction => ResourceManager.GetString("NoCertificateAccessMainInstruction", Culture);

    internal static string NoCertificateAccess1 => ResourceManager.GetString("NoCertificateAccess1", Culture);

    internal static string NoCertificateAccess3 => ResourceManager.GetString("NoCertificateAccess3", Culture);

    internal static string NoCertificateStickAccess1 => ResourceManager.GetString("NoCertificateStickAccess1", Culture);

    internal static string NoCertificateStickAccess2 => ResourceManager.GetString("NoCertificateStickAccess2", Culture);
  }
}
