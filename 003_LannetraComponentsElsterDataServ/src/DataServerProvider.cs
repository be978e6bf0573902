using System;
using System.IO;
using Lannetra.Components.Elster.DataServer;
using Lannetra.Components.Elster.DbDeclarations;

namespace Lannetra.Components.Elster.DataProvider
{
  /// <summary>Opens the Magpie database of a data path.</summary>
  public static class DataServerProvider
  {
    public const string DatabaseFileName = "Magpie.sdb";

    /// <summary>
    /// The data server on Magpie.sdb in the data path (or its Elster subfolder); a missing database is
    /// made from the schema. Null when it cannot be opened.
    /// </summary>
    public static IDataServer GetInitializedDataServer(string path, string appId)
    {
      try
      {
        var databaseFile = Path.Combine(path, DatabaseFileName);
        if (!File.Exists(databaseFile) && File.Exists(Path.Combine(path, "Elster", DatabaseFileName)))
        {
          databaseFile = Path.Combine(path, "Elster", DatabaseFileName);
        }

        if (!File.Exists(databaseFile))
        {
          DataTools.CreateDatabase(databaseFile);
        }

        return new DataServer.DataServer(databaseFile);
      }
      catch (Exception)
      {
        return null;
      }
    }
  }
}
