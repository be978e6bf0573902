/*
 * Gives DataTools its Magpie-specific construction and the entry points the data server calls,
 * over one SQLite entity context from the base class. Every public entry point first checks that
 * the object is not disposed; reads and writes then open an EntityContextScope on
 * SqLiteEntityContext, and writes run in an EntityTransactionScope whose Complete is reached only
 * after all their changes are made. The schema catalog is parsed once per process and shared by
 * every instance and by CreateDatabase. Private helpers build single-field equality queries, prune
 * the SendCases and General tables, copy a Zentrale XML element into the General, SendCases and
 * Certificates tables, map enums to the text stored in TaxData, and run named GUID selects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Lannetra.Components.Elster.DbDeclarations;
using Lannetra.Components.Elster.DbUtilities;
using Lannetra.Components.ElsterUtilities;
using Valvavel.Core.Persistence;
using Valvavel.Core.Persistence.SqlQuery;

namespace Lannetra.Components.Elster.DataServer
{
  /// <summary>
  /// The data tools on one Magpie database: its context, the entry points of the data server and the
  /// members the other parts of this class call.
  /// </summary>
  public partial class DataTools : DataToolsBase
  {
    /// <summary>
    /// Lazy defers reading the embedded Magpie.sql until the first instance or CreateDatabase needs
    /// it, then reuses the parsed catalog; the default Lazy mode builds it only once even under
    /// concurrent first use.
    /// </summary>
    private static readonly Lazy<SqlCatalog> MagpieCatalog = new Lazy<SqlCatalog>(() => SqlCatalog.FromResource(typeof(DataTools), "Magpie.sql"));

    public DataTools(string databaseFile) : base(databaseFile, MagpieCatalog.Value)
    {
    }

    /// <summary>Makes an empty Magpie database from the schema.</summary>
    public static void CreateDatabase(string databaseFile)
    {
      // Static so a database can be made without opening one; the provider uses it to build the
      // template file that new databases are copied from.
      EntityContext.CreateDatabase(databaseFile, MagpieCatalog.Value);
    }

    #region entry points of the data server

    /// <summary>The tax cases of a comma-separated GUID list ("*" for all) as Steuerdaten elements.</summary>
    public void ExecGetTaxData(string guidList, ref string xmlDataOut)
    {
      CheckIfObjectIsDisposed();
      ReadTaxData(guidList, ref xmlDataOut);
    }

    /// <summary>Writes every Steuerdaten element of the XML, new or replacing the case of the same GUID.</summary>
    public void ExecSetTaxData(string xmlDataIn, ref string guidListOut)
    {
      CheckIfObjectIsDisposed();
      var document = new XmlDocument();
      // Malformed XML throws here, before any scope or transaction is opened, so nothing is
      // written.
      document.LoadXml(xmlDataIn);
      var guids = new List<string>();
      using (new EntityContextScope(SqLiteEntityContext))
      {
        var taxDataStore = new EntityAccessor<TaxDataEntity>();
        var blobDataStore = new EntityAccessor<BlobDataEntity>();
        // Complete is only reached after every Steuerdaten node has been written; an exception
        // from any node skips it, so changes from this call are not committed.
        using (var transaction = new EntityTransactionScope())
        {
          // The // path finds Steuerdaten elements at any depth, in document order, which is also
          // the order of guidListOut.
          foreach (XmlNode node in document.SelectNodes("//Steuerdaten"))
          {
            var guid = node.SelectSingleNode("GUID")?.InnerText;
            TaxDataEntity taxDataEntity = null;
            BlobDataEntity blobDataEntity = null;
            if (!string.IsNullOrEmpty(guid))
            {
              // Normalizes the text to Guid's lowercase hyphenated form so braces or case
              // differences still match the stored row; text that is not a GUID throws
              // FormatException and aborts the whole call.
              guid = new Guid(guid).ToString();
              taxDataStore.TryLoadEntity(Query(TaxDataEntity.Fields.Guid, guid), out taxDataEntity);
              blobDataStore.TryLoadEntity(Query(BlobDataEntity.Fields.TaxDataGuid, guid), out blobDataEntity);
            }

            var innerGuid = string.Empty;
            // When a lookup finds no row the ?? creates a new entity, so a node with no GUID or an
            // unknown GUID becomes a new case instead of an update.
            WriteSingleTaxDataCaseToDb(taxDataEntity ?? taxDataStore.New(), node, blobDataEntity ?? blobDataStore.New(), ref innerGuid);
            // One entry per node, even when the writer leaves innerGuid empty, so positions in
            // guidListOut match the nodes.
            guids.Add(innerGuid);
          }

          transaction.Complete();
        }
      }

      // Assigned only after the transaction block finishes; on an exception the caller's value is
      // left unchanged.
      guidListOut = string.Join(",", guids);
    }

    /// <summary>The configuration as a Zentrale element.</summary>
    public void ExecGetConfig(ref string xmlDataOut)
    {
      CheckIfObjectIsDisposed();
      ReadConfigData(ref xmlDataOut);
    }

    /// <summary>Stores the configuration of a Zentrale element; false on empty input.</summary>
    public bool ExecSetConfig(string xmlConfigIn)
    {
      CheckIfObjectIsDisposed();
      // Any disposal check failure surfaces as an exception here rather than as false.
      return AddChgConfigData(xmlConfigIn);
    }

    public IList<GeneralEntity> ExecGetGeneralList()
    {
      CheckIfObjectIsDisposed();
      using (new EntityContextScope(SqLiteEntityContext))
      {
        // Returns every General row, not only the first one CleanupGeneralList keeps.
        return new EntityAccessor<GeneralEntity>().LoadEntities();
      }
    }

    #endregion

    /// <summary>One column of a tax case as text; dates as yyyyMMddHHmmss, empty when the case or value is missing.</summary>
    private void ExecGetField(string guid, string field, ref string value)
    {
      value = string.Empty;
      // The column is picked by property name via reflection; an unknown name gives null and the
      // method returns an empty value.
      var property = typeof(TaxDataEntity).GetProperty(field);
      using (new EntityContextScope(SqLiteEntityContext))
      {
        if (property == null || !new EntityAccessor<TaxDataEntity>().TryLoadEntity(Query(TaxDataEntity.Fields.Guid, guid), out var taxDataEntity))
        {
          return;
        }

        var fieldValue = property.GetValue(taxDataEntity);
        // A Nullable DateTime with a value boxes as DateTime, so it matches the pattern; null
        // converts to "", and other values use invariant culture, e.g. 5 gives "5" and true gives
        // "True".
        value = fieldValue is DateTime dateTime ? GetFormattedDateTimeString(dateTime) : Convert.ToString(fieldValue, System.Globalization.CultureInfo.InvariantCulture);
      }
    }

    /// <summary>
    /// Builds a one-term equality filter; the value is compared as text, which is why GUIDs are
    /// passed as strings.
    /// </summary>
    private static EntityQuery Query(IFieldInfo field, string value)
    {
      var query = new EntityQuery();
      query.WherePhrase.Terms.AddCompare(field, CompareOperator.Equal, value);
      return query;
    }

    /// <summary>Removes send cases without a GUID.</summary>
    private void CleanupSendCasesGuidList()
    {
      using (new EntityContextScope(SqLiteEntityContext))
      {
        var sendCasesStore = new EntityAccessor<SendCasesEntity>();
        using (var transaction = new EntityTransactionScope())
        {
          foreach (var sendCase in sendCasesStore.LoadEntities())
          {
            // Both null and empty GUIDs count as missing.
            if (string.IsNullOrEmpty(sendCase.Guid))
            {
              sendCasesStore.Delete(sendCase);
            }
          }

          transaction.Complete();
        }
      }
    }

    /// <summary>Keeps only the first General row.</summary>
    private void CleanupGeneralList()
    {
      using (new EntityContextScope(SqLiteEntityContext))
      {
        var generalStore = new EntityAccessor<GeneralEntity>();
        using (var transaction = new EntityTransactionScope())
        {
          var generalEntities = generalStore.LoadEntities();
          // Starting at index 1 keeps the row that LoadEntities returns first; with zero or one
          // row nothing is deleted.
          for (var index = 1; index < generalEntities.Count; index++)
          {
            generalStore.Delete(generalEntities[index]);
          }

          transaction.Complete();
        }
      }
    }

    /// <summary>
    /// Stores a Zentrale element: the inverse of ReadConfigDataFromDb. Only the parts present in the
    /// XML are written; the send cases and the certificate history are replaced by the XML's lists.
    /// </summary>
    private void WriteConfigDataToDb(GeneralEntity generalEntity, EntityAccessor<SendCasesEntity> sendCasesTable, EntityAccessor<CertificatesEntity> certificateTable, XmlNode zentrale)
    {
      // Each section below is optional: a missing element leaves the matching columns as they
      // were, while a present one overwrites all of its columns.
      var konfiguration = zentrale.SelectSingleNode("Konfiguration");
      if (konfiguration != null)
      {
        generalEntity.ScaleOption = GetStringFromChildNode(konfiguration, "ScaleOption");
        generalEntity.ActiveCertificateCharacteristics = GetStringFromChildNode(konfiguration, "CertificateCharacteristics");
      }

      var datenBereitsteller = zentrale.SelectSingleNode("DatenBereitsteller");
      if (datenBereitsteller != null)
      {
        generalEntity.DatBerName = GetStringFromChildNode(datenBereitsteller, "Name");
        generalEntity.DatBerStrasse = GetStringFromChildNode(datenBereitsteller, "Strasse");
        generalEntity.DatBerPlz = GetStringFromChildNode(datenBereitsteller, "Plz");
        generalEntity.DatBerOrt = GetStringFromChildNode(datenBereitsteller, "Ort");
        generalEntity.DatBerTel = GetStringFromChildNode(datenBereitsteller, "Tel");
        generalEntity.DatBerEmail = GetStringFromChildNode(datenBereitsteller, "Email");
        generalEntity.DatBerWeb = GetStringFromChildNode(datenBereitsteller, "Web");
        // The XML element names differ from the column names in places (SignaturPin to
        // SlSignaturePin, UseURL to HttpsUseUrl), so a rename must be mirrored in
        // ReadConfigDataFromDb.
        generalEntity.DatBerProviderIsCompany = GetBoolFromChildNode(datenBereitsteller, "ProviderIsCompany", "0");
      }

      var sendungsLieferant = zentrale.SelectSingleNode("SendungsLieferant");
      if (sendungsLieferant != null)
      {
        generalEntity.SlName = GetStringFromChildNode(sendungsLieferant, "Name");
        generalEntity.SlStrasse = GetStringFromChildNode(sendungsLieferant, "Strasse");
        generalEntity.SlPlz = GetStringFromChildNode(sendungsLieferant, "Plz");
        generalEntity.SlOrt = GetStringFromChildNode(sendungsLieferant, "Ort");
        generalEntity.SlTel = GetStringFromChildNode(sendungsLieferant, "Tel");
        generalEntity.SlEmail = GetStringFromChildNode(sendungsLieferant, "Email");
        generalEntity.SlWeb = GetStringFromChildNode(sendungsLieferant, "Web");
        generalEntity.SlStickName = GetStringFromChildNode(sendungsLieferant, "StickName");
        generalEntity.SlCardName = GetStringFromChildNode(sendungsLieferant, "CardName");
        generalEntity.SlSignaturePin = GetStringFromChildNode(sendungsLieferant, "SignaturPin");
        generalEntity.SlSignatureSavePin = GetBoolFromChildNode(sendungsLieferant, "SignaturSavePin", "0");
        generalEntity.SlSignatur = GetBoolFromChildNode(sendungsLieferant, "Signatur", "0");
        // The signature type is read within 0 to int.MaxValue and stored in the Int64 column.
        generalEntity.SlSignaturType = GetLongFromChildNode(sendungsLieferant, "SignaturType", 0, int.MaxValue);

        var historyItemList = sendungsLieferant.SelectSingleNode("HistoryItemList");
        if (historyItemList != null)
        {
          // A present HistoryItemList replaces the whole certificate history; an empty list clears
          // it.
          foreach (var certificate in certificateTable.LoadEntities())
          {
            certificateTable.Delete(certificate);
          }

          var key = 0;
          // Matches every child whose name starts with HistoryItem, such as HistoryItem1 and
          // HistoryItem2, in document order.
          foreach (XmlNode historyItem in historyItemList.SelectNodes("*[starts-with(name(), 'HistoryItem')]"))
          {
            var info = historyItem.Attributes?["info"]?.Value;
            var certificateEntity = certificateTable.New();
            // Keys are renumbered from 0 on each write; e.g. HistoryItem1 with info="x" and text A
            // becomes Key "0" and name "A|x", and one without info is stored as its text alone.
            certificateEntity.Key = (key++).ToString(System.Globalization.CultureInfo.InvariantCulture);
            certificateEntity.CertificateName = string.IsNullOrEmpty(info) ? historyItem.InnerText : $"{historyItem.InnerText}|{info}";
          }
        }
      }

      var sendCase = zentrale.SelectSingleNode("SendCase");
      if (sendCase != null)
      {
        // As with the history, a present SendCase element replaces every stored send case; an
        // empty one leaves none.
        foreach (var sendCaseEntity in sendCasesTable.LoadEntities())
        {
          sendCasesTable.Delete(sendCaseEntity);
        }

        foreach (XmlNode guid in sendCase.SelectNodes("GUID"))
        {
          // GUIDs are stored exactly as written, without the normalization ExecSetTaxData applies.
          sendCasesTable.New().Guid = guid.InnerText;
        }
      }

      var proxy = zentrale.SelectSingleNode("ProxyHttps");
      if (proxy != null)
      {
        generalEntity.HttpsUseProxy = GetBoolFromChildNode(proxy, "UseProxy", "0");
        generalEntity.HttpsUseUrl = GetBoolFromChildNode(proxy, "UseURL", "0");
        generalEntity.HttpsAuthentifyProxy = GetBoolFromChildNode(proxy, "AuthentifyProxy", "0");
        generalEntity.HttpsIp = GetStringFromChildNode(proxy, "IP");
        generalEntity.HttpsIpPort = GetStringFromChildNode(proxy, "Port");
        generalEntity.HttpsUrl = GetStringFromChildNode(proxy, "Url");
        generalEntity.HttpsUrlPort = GetStringFromChildNode(proxy, "UrlPort");
      }
    }

    /// <summary>The text stored in TaxData.Status for a status.</summary>
    private static string GetStatusText(ElsterDbDeclarations.StatusIDs status)
    {
      // The enum member name is the stored text, so renaming a member makes existing rows stop
      // matching.
      return status.ToString();
    }

    /// <summary>The text stored in TaxData.TaxType for a tax type.</summary>
    private static string GetTaxTypeAsString(ElsterDbDeclarations.TaxType taxType)
    {
      // Only these five tax types have stored text; any other value throws.
      switch (taxType)
      {
        case ElsterDbDeclarations.TaxType.ElsterLohnsteuer:
          return "LStB";
        case ElsterDbDeclarations.TaxType.ElsterKappKSt1:
          return "ElstamAn";
        case ElsterDbDeclarations.TaxType.ElsterKappKSt21:
          return "ElstamAb";
        case ElsterDbDeclarations.TaxType.ElsterKappKSt6:
          return "ElstamUm";
        case ElsterDbDeclarations.TaxType.ElsterKappKSt8:
          return "ElstamAenListAbh";
        default:
          throw new ArgumentOutOfRangeException(nameof(taxType), taxType, null);
      }
    }

    private static void SetRegKeyIfEmpty(string keyPath, int value)
    {
      // A key is written only when its current value is null or empty, so existing settings are
      // never overwritten; the int is stored as invariant-culture text.
      if (string.IsNullOrEmpty(RegUtil.GetRegString(keyPath)))
      {
        RegUtil.SetRegString(keyPath, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
      }
    }

    #region guid lists with more conditions

    private void ExecGetAllGuidsWithStatusAndTaxTypeAndCompany(string statusText, string taxTypeText, string companyId, out string guidListOut, out int nrOfItems)
    {
      ExecGetAllGuids(GuidQueryEntity.Selects.SelectGuidWithStatusAndTaxTypeAndCompany, out guidListOut, out nrOfItems,
        new SqlParameter(GuidQueryEntity.Parameters.STATUS, statusText),
        new SqlParameter(GuidQueryEntity.Parameters.TAXTYPE, taxTypeText),
        new SqlParameter(GuidQueryEntity.Parameters.FIRMAID, companyId));
    }

    private void ExecGetAllGuidsWithCompanyAndTaxTypeAndYearAndCode(string companyGuid, string taxTypeText, int year, int code, out string guidListOut)
    {
      // This caller needs only the list, so the count is discarded.
      ExecGetAllGuids(GuidQueryEntity.Selects.SelectGuidWithCompanyGuidAndTaxTypeAndYearAndCode, out guidListOut, out _,
        new SqlParameter(GuidQueryEntity.Parameters.COMPANYGUID, companyGuid),
        new SqlParameter(GuidQueryEntity.Parameters.TAXTYPE, taxTypeText),
        new SqlParameter(GuidQueryEntity.Parameters.YEAR, year),
        new SqlParameter(GuidQueryEntity.Parameters.CODE, code));
    }

    private void ExecGetAllGuidsWithTaxTypeAndFedTaxNrAndNoCmpnyGuid(string taxTypeText, string fedTaxNumber, out string guidListOut, out int nrOfItems)
    {
      ExecGetAllGuids(GuidQueryEntity.Selects.SelectGuidWithTaxTypeAndFedTaxNrAndNoCompanyGuid, out guidListOut, out nrOfItems,
        new SqlParameter(GuidQueryEntity.Parameters.TAXTYPE, taxTypeText),
        new SqlParameter(GuidQueryEntity.Parameters.FEDTAXNR, fedTaxNumber));
    }

    private void ExecGetAllGuidsWithTaxTypeAndCmpnyNameAndCmpnyIdAndNoCmpnyGuid(string taxTypeText, string companyName, string companyId, out string guidListOut, out int nrOfItems)
    {
      ExecGetAllGuids(GuidQueryEntity.Selects.SelectGuidWithTaxTypeAndCompanyNameAndCompanyAndNoCompanyGuid, out guidListOut, out nrOfItems,
        new SqlParameter(GuidQueryEntity.Parameters.TAXTYPE, taxTypeText),
        new SqlParameter(GuidQueryEntity.Parameters.COMPANYNAME, companyName),
        new SqlParameter(GuidQueryEntity.Parameters.FIRMAID, companyId));
    }

    private void ExecGetAllGuidsWithTaxTypeAndCmpnyNameAndNoCmpnyGuid(string taxTypeText, string companyName, out string guidListOut, out int nrOfItems)
    {
      ExecGetAllGuids(GuidQueryEntity.Selects.SelectGuidWithTaxTypeAndCompanyNameAndNoCompanyGuid, out guidListOut, out nrOfItems,
        new SqlParameter(GuidQueryEntity.Parameters.TAXTYPE, taxTypeText),
        new SqlParameter(GuidQueryEntity.Parameters.COMPANYNAME, companyName));
    }

    private void ExecGetAllGuidsWithTaxTypeAndNoCmpnyGuid(string taxTypeText, out string guidListOut, out int nrOfItems)
    {
      ExecGetAllGuids(GuidQueryEntity.Selects.SelectGuidWithTaxTypeAndNoCompanyGuid, out guidListOut, out nrOfItems,
        new SqlParameter(GuidQueryEntity.Parameters.TAXTYPE, taxTypeText));
    }

    private void ExecGetAllGuidsWithNoCmpnyGuid(out string guidListOut, out int nrOfItems)
    {
      ExecGetAllGuids(GuidQueryEntity.Selects.SelectGuidWithNoCompanyGuid, out guidListOut, out nrOfItems);
    }

    /// <summary>The GUIDs a select finds, separated by ",", and their number.</summary>
    private void ExecGetAllGuids(ISelectInfo select, out string guidListOut, out int nrOfItems, params SqlParameter[] parameters)
    {
      using (new EntityContextScope(SqLiteEntityContext))
      {
        var parameterCollection = new SqlParameterCollection();
        parameterCollection.AddRange(parameters);
        var entityList = new QueryEntityAccessor<GuidQueryEntity>().LoadEntities(parameterCollection, select);
        // The count is the number of rows returned, so duplicate or empty GUIDs are counted too.
        nrOfItems = entityList.Count;
        var guids = new List<string>();
        foreach (var guidEntity in entityList)
        {
          guids.Add(guidEntity.Guid);
        }

        // Rows a and b give "a,b"; no rows give "" and a count of 0; a null GUID appears as an
        // empty entry.
        guidListOut = string.Join(",", guids);
      }
    }

    #endregion
  }
}
