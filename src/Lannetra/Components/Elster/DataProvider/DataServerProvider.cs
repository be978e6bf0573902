using System;
using System.IO;
using Lannetra.Components.Elster.DataServer;
using Lannetra.Components.Elster.DbDeclarations;
using Lannetra.Components.Elster.TransmissionInterfaces;
using Lannetra.Components.ElsterUtilities;
using Valvavel.Core.Persistence;
using Valvavel.Core.Persistence.SqlQuery;

namespace Lannetra.Components.Elster.DataProvider
{
  /// <summary>Opens the Magpie database of a data path.</summary>
  public static class DataServerProvider
  {
    public const string DatabaseFileName = "Magpie.sdb";
    public const string TemplateFileName = "MagpieTemplate.sdb";

    /// <summary>
    /// The data server on Magpie.sdb in the data path (or its Elster subfolder); a missing database is
    /// copied from MagpieTemplate.sdb, which is made from the schema. Null when it cannot be opened.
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
          var templateFile = Path.Combine(ElsterDbDeclarations.ElsterDataPath, TemplateFileName);
          if (!File.Exists(templateFile))
          {
            DataTools.CreateDatabase(templateFile);
          }

          Directory.CreateDirectory(path);
          File.Copy(templateFile, databaseFile);
        }

        return new DataServer.DataServer(databaseFile);
      }
      catch (Exception)
      {
        return null;
      }
    }

    /// <summary>The properties of the certificate a case was sent with; null when none were stored.</summary>
    public static ICertificateProperties GetCertificatePropertiesFromSendCase(IDataServer dataServer, Guid guid)
    {
      using (new EntityContextScope(dataServer.GetEntityContextScope()))
      {
        var query = new EntityQuery();
        query.WherePhrase.Terms.AddCompare(BlobDataEntity.Fields.TaxDataGuid, CompareOperator.Equal, guid.ToString());
        return new EntityAccessor<BlobDataEntity>().TryLoadEntity(query, out var blobData)
          ? CertificateProperties.Create(StringUtil.ByteArrayToString(blobData.SendCaseCertificateCharacteristics), true)
          : null;
      }
    }
  }
}
