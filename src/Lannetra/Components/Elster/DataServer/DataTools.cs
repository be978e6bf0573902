/*
 * Clears out stored LStB XML files from a company's Elster folder when they belong to a stored
 * record, loads the central configuration XML into the general settings table, and maps one tax
 * case XML node onto a tax data entity and its blob entity. Stored record fields are read by
 * record GUID through ExecGetField. That lookup supplies the company id, the reference timestamp
 * and the identifiers that decide whether a file is deleted. Configuration writes run inside an
 * entity context scope over SqLiteEntityContext and an entity transaction. The tax case mapping
 * only fills the entities passed in and does not save them.
 */
using System;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using Valvavel.Core.Diagnostics;
using Valvavel.Core.Persistence;
using Lannetra.Components.Elster.DbDeclarations;
using Lannetra.Components.Elster.DbUtilities;
using Lannetra.Components.ElsterUtilities;

namespace Lannetra.Components.Elster.DataServer
{
  /// <summary>
  /// The class DataTools provides methods for the work with the Data-Base.
  /// </summary>
  public partial class DataTools
  {
    #region parameter solving

    /// <summary>
    /// Remove the referenced xml files from the logE storage
    /// </summary>
    /// <param name="guid">Guid of referencing storage file</param>
    private void RemoveReferencedXmlFilesInLogeDatabase(string guid)
    {
      var product = new[] { "lohn + gehalt pro", "lohn + gehalt" };
      var productRegistryKeyName = new[] { "Tallatix professional", "lohn + gehalt" };
      // The loop runs backwards, so the second product entry is tried before the first; product
      // itself is only used for its length, and the registry key name comes from productRegistryKeyName.
      for (var index = product.Length - 1; index >= 0; index--)
      {
        // The registry value is the database root directory for this product; an empty or missing
        // value skips to the other entry. The loop does not stop after a deletion, so both entries
        // are processed for the same GUID.
        var regPath = RegUtil.GetRegString($"HKEY_LOCAL_MACHINE\\SOFTWARE\\Tallatix\\{productRegistryKeyName[index]}\\Verzeichnisse\\Datenbank");
        if (string.IsNullOrEmpty(regPath))
        {
          continue;
        }

        // Now read the company id using the guid of the storage file
        var firmaId = string.Empty;
        // FirmaId selects the company subfolder and DateSupplied is the reference value the file
        // timestamps are measured against; if either is empty, this product entry is skipped.
        ExecGetField(guid, "FirmaId", ref firmaId);
        var dateSupplied = string.Empty;
        ExecGetField(guid, "DateSupplied", ref dateSupplied);

        if (string.IsNullOrEmpty(firmaId) || string.IsNullOrEmpty(dateSupplied))
        {
          continue;
        }

        // Any exception raised in this block becomes an ElsterException and leaves the method, so
        // a failure on the first tried entry stops the remaining entry from being processed.
        try
        {
          // Prepare the path where the lstb xml file may be found
          regPath = $"{regPath}\\F{firmaId}\\LG\\Elster\\";
          // Maximal difference ddhhmmssffffff
          var valueOfMinDiff = 99999999999999L;

          // Now search for the next lstb xml file
          var fileNameOfMinDiff = string.Empty;
          // A DateSupplied that does not parse leaves the value at 0, which the check below
          // rejects, so no file search happens.
          long.TryParse(dateSupplied, out var valSuppliedDate);
          if ((valSuppliedDate > 0) && Directory.Exists(regPath))
          {
            DirectoryInfo directoryInfo = new DirectoryInfo(regPath);
            // The wildcard pattern is only a prefilter; the regex below requires fourteen digits
            // after the underscore, which the Substring call relies on to cut out the timestamp.
            foreach (FileInfo fileInfo in directoryInfo.GetFiles("LSTB_20*.xml"))
            {
              // Pure xml filename and directory
              var xmlFileName = fileInfo.Name;
              var dirOfXmlFile = fileInfo.DirectoryName;

              xmlFileName.ToLower();
              // Check done to prevent Load Random Files
              if (!string.IsNullOrEmpty(dirOfXmlFile) && new Regex(@"lstb_\d\d\d\d\d\d\d\d\d\d\d\d\d\d\.xml", RegexOptions.IgnoreCase).IsMatch(xmlFileName))
              {
                var nextPathToLsteXmlFile = Path.Combine(dirOfXmlFile, xmlFileName);

                if (File.Exists(nextPathToLsteXmlFile))
                {
                  // "LSTB_" is five characters, so Substring(5, 14) takes exactly the fourteen
                  // matched digits that follow it as the file's timestamp.
                  long.TryParse(xmlFileName.Substring(5, 14), out var valXmlFileName);
                  // Only files strictly older than the supplied value count, and the smallest gap
                  // wins: with supplied value S and files S-200 and S-50, the gaps 200 and 50
                  // leave the S-50 file chosen, while a file at S gives 0 and one at S+10 gives a
                  // negative gap, and both are skipped.
                  var currDiff = valSuppliedDate - valXmlFileName;
                  if ((currDiff > 0) && (currDiff < valueOfMinDiff))
                  {
                    valueOfMinDiff = currDiff;
                    fileNameOfMinDiff = nextPathToLsteXmlFile;
                  }
                }
              }
            }

            // The detected values start at -1 or empty and the compared values at 0 or empty, so
            // the year check can succeed only once both sides have actually been read.
            if (!string.IsNullOrEmpty(fileNameOfMinDiff))
            {
              var TaxTypeDet = string.Empty;
              var FedTaxNrDet = string.Empty;
              var TaxIdentNrDet = string.Empty;
              var YearDet = -1;
              var CodeDet = -1;
              var TaxTypeToCompare = string.Empty;
              var FedTaxNrToCompare = string.Empty;
              var TaxIdentNrToCompare = string.Empty;
              var YearToCompare = 0;
              var CodeToCompare = 0;
              // only delete corresponding Guid
              if (File.ReadAllText(fileNameOfMinDiff).Substring(0, 7) != "LxCrypt")
              {
                var xmlToCheck = LoadXmlFile(fileNameOfMinDiff);

                var xmlnsManager = new XmlNamespaceManager(xmlToCheck.NameTable);
                xmlnsManager.AddNamespace(ElsterSchemeNameV11, ElsterSchemeContentV11);
                var xmlnsPrefix = $"{ElsterSchemeNameV11}:";

                // The Elster node is looked up without a namespace first and then under the V11
                // prefix, so files with or without the namespace are both accepted; Empfaenger is
                // looked up the same way.
                var elsterNode = xmlToCheck.SelectSingleNode("Elster");
                if (elsterNode == null)
                {
                  elsterNode = xmlToCheck.SelectSingleNode(xmlnsPrefix + "Elster", xmlnsManager);
                }

                var baseTaxType = string.Empty;
                // Prepare to search informations for tax case identifier in the stored Lstb-Xml-File

                var empfaengerNode = xmlToCheck.SelectSingleNode("//Empfaenger");
                if (empfaengerNode == null)
                {
                  empfaengerNode = xmlToCheck.SelectSingleNode($"//{xmlnsPrefix}Empfaenger", xmlnsManager);
                }

                // If Empfaenger is found by neither lookup, reading InnerText on null throws and
                // the method ends with the ElsterException below.
                var recipient = empfaengerNode.InnerText;
                var taxTypeInXmlFile = string.Empty;
                // The recipient short string is turned into a state key that the LStB parser
                // needs; the tax type this call returns is not used afterwards.
                GetBuLaKeyFromBuLaShortString(recipient, out taxTypeInXmlFile, out long buLaKey);

                // Read the stored informations
                GetTaxCaseIdentifierFieldsOfLstbData(elsterNode, xmlToCheck.NameTable, buLaKey, ref baseTaxType, ref TaxTypeDet, ref FedTaxNrDet, ref TaxIdentNrDet, ref YearDet, ref CodeDet);

                // The comparison values come from the stored record for the GUID; a year or code
                // that does not parse leaves 0, which cannot equal a detected value of -1.
                ExecGetField(guid, "TaxType", ref TaxTypeToCompare);
                ExecGetField(guid, "FedTaxNr", ref FedTaxNrToCompare);
                ExecGetField(guid, "TaxIdentNr", ref TaxIdentNrToCompare);
                var strValueOfYear = string.Empty;
                ExecGetField(guid, "Year", ref strValueOfYear);
                int.TryParse(strValueOfYear, out YearToCompare);
                var strValueOfCode = string.Empty;
                ExecGetField(guid, "Code", ref strValueOfCode);
                int.TryParse(strValueOfCode, out CodeToCompare);
              }

              // Files are deleted only when the tax type matches, at least one of the two tax
              // numbers matches and both year and code match. Empty numbers on both sides count as
              // a match.
              if (TaxTypeDet == TaxTypeToCompare)
              {
                if ((FedTaxNrDet == FedTaxNrToCompare) || (TaxIdentNrDet == TaxIdentNrToCompare))
                {
                  if ((YearDet == YearToCompare) && (CodeDet == CodeToCompare))
                  {
                    File.Delete(fileNameOfMinDiff);
                    // The companion file with the LSTB_MA20 prefix in the same folder is removed
                    // too. File.Delete does not throw for a missing file, so an absent companion
                    // is not an error.
                    fileNameOfMinDiff = fileNameOfMinDiff.Replace("\\LG\\Elster\\LSTB_20", "\\LG\\Elster\\LSTB_MA20");
                    File.Delete(fileNameOfMinDiff);
                  }
                }
              }
            }
          }
        }
        catch (Exception exc)
        {
          // The original message is kept inside the German text, and the HRESULT-style code is
          // cast unchecked because it exceeds int.MaxValue.
          throw new ElsterException($"Löschen des verlinkten Datensatzes fehlgeschlagen: {exc.Message}", unchecked((int)0x80040207));
        }
      }
    }


    /// <summary>
    /// Fill generaíl Config Data
    /// </summary>
    /// <param name="xmlConfigIn">XML input configuration data</param>
    /// <returns>Result of filling</returns>
    private bool AddChgConfigData(string xmlConfigIn)
    {
      // Only null or empty input gives false; every other failure throws an ElsterException
      // instead.
      if (string.IsNullOrEmpty(xmlConfigIn))
      {
        return false;
      }

      // load XML from xmlConfig and parse the required nodes
      try
      {
        var xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(xmlConfigIn);
        // On the document itself this path matches only a root element named Zentrale; the
        // fallback searches the whole document for one at any depth.
        var headNode = xmlDoc.SelectSingleNode("Zentrale");
        if (headNode == null)
        {
          headNode = xmlDoc.SelectSingleNode("//Zentrale");
        }
        // Without a Zentrale node nothing is written, yet the method still returns true.
        if (headNode != null)
        {
          // clean up lists with null guids
          CleanupSendCasesGuidList();
          CleanupGeneralList();

          using (new EntityContextScope(SqLiteEntityContext))
          {
            var generalTable = new EntityAccessor<GeneralEntity>();
            var sendCasesTable = new EntityAccessor<SendCasesEntity>();
            var certificateTable = new EntityAccessor<CertificatesEntity>();

            // first get table and there entity objects
            var entities = generalTable.LoadEntities();

            // write parameter to database
            using (var transaction = new EntityTransactionScope())
            {
              // new or loaded entity
              GeneralEntity generalEntity = entities.Count == 1 ? entities[0] : generalTable.New();
              // write server spec data
              WriteConfigDataToDb(generalEntity, sendCasesTable, certificateTable, headNode);
              // Completion is reached only if WriteConfigDataToDb returns without throwing; an
              // exception skips it and falls through to the catch below.
              transaction.Complete();
            }
          }
        }
      }
      catch (Exception exc)
      {
        // XML parse errors from LoadXml land here too and surface under this code, like failures
        // while writing.
        throw new ElsterException($"Illegal configuration data: {exc.Message}!", unchecked((int)0x80040204));
      }

      return true;
    }

    /// <summary>
    /// Write One Tax-Data case to data base
    /// </summary>
    /// <param name="taxDataEntity">Entity of tax data record</param>
    /// <param name="node">xml base node of data set</param>
    /// <param name="blobDataEntity">Entity of embedded binary data of tax data record</param>
    /// <param name="innerGuid">Record Identifier</param>
    private void WriteSingleTaxDataCaseToDb(TaxDataEntity taxDataEntity, XmlNode node, BlobDataEntity blobDataEntity, ref string innerGuid)
    {
      // File Name of last decrypted file
      string origFname = string.Empty;

      // get and check GUID from given input
      var guidNode = node.SelectSingleNode("GUID");
      // A missing GUID element yields a fresh GUID. A present one is parsed by the Guid
      // constructor, which throws FormatException on malformed text. Any accepted form, such as
      // one in braces or uppercase, is re-rendered as lowercase hyphenated text.
      if (guidNode == null)
      {
        innerGuid = Guid.NewGuid().ToString();
      }
      else
      {
        innerGuid = new Guid(guidNode.InnerText).ToString();
      }

      // write values to database object
      taxDataEntity.Guid = innerGuid;
      // The same GUID string on both entities links the blob row to its tax data row.
      blobDataEntity.TaxDataGuid = innerGuid;
      taxDataEntity.Version = "2.0";

      // Read administration part of data
      var manageNode = node.SelectSingleNode("Verwaltung");
      if (manageNode != null)
      {
        XmlAttributeCollection attributes = manageNode.Attributes;
        if (attributes != null)
        {
          // Attributes are copied only when present, so absent ones leave the entity's current
          // values untouched.
          if (attributes.GetNamedItem("creator") != null)
          {
            taxDataEntity.Creator = attributes.GetNamedItem("creator").InnerText;
          }

          if (attributes.GetNamedItem("xmlns:ns1") != null)
          {
            taxDataEntity.NameSpace1 = attributes.GetNamedItem("xmlns:ns1").InnerText;
          }
        }

        // read configuration data
        var configNode = manageNode.SelectSingleNode("Konfiguration");
        if (configNode != null)
        {
          taxDataEntity.PgmName = this.GetStringFromChildNode(configNode, "PgmName");
          taxDataEntity.PgmId = this.GetStringFromChildNode(configNode, "PgmID");
          taxDataEntity.AppTitle = this.GetStringFromChildNode(configNode, "AppTitle");
          taxDataEntity.RegPath = this.GetStringFromChildNode(configNode, "RegPath");
        }

        // read parameter data
        var paraNode = manageNode.SelectSingleNode("Parameter");
        if (paraNode != null)
        {
          taxDataEntity.Testmerker = this.GetStringFromChildNode(paraNode, "Testmerker");
          taxDataEntity.Preview = this.GetBoolFromChildNode(paraNode, "Preview", "N");
          taxDataEntity.TransferTicket = this.GetStringFromChildNode(paraNode, "TransferTicket");
        }

        // get lx_Elsa data
        var elsaStandardNode = manageNode.SelectSingleNode("LX_Elsa");
        if (elsaStandardNode != null)
        {
          taxDataEntity.FirmaId = this.GetStringFromChildNode(elsaStandardNode, "FirmaId");

          // Read Company GUID (New in Tallatix 8)
          var strNavValue = this.GetStringFromChildNode(elsaStandardNode, "FirmaGuid");
          // The company GUID is assigned only when non-blank, so an empty FirmaGuid element does
          // not overwrite an existing value.
          if (!string.IsNullOrWhiteSpace(strNavValue))
          {
            taxDataEntity.CompanyGuid = strNavValue;
          }

          taxDataEntity.Firma1 = this.GetStringFromChildNode(elsaStandardNode, "Firma1");
          taxDataEntity.Firma2 = this.GetStringFromChildNode(elsaStandardNode, "Firma2");
          taxDataEntity.Strasse = this.GetStringFromChildNode(elsaStandardNode, "Strasse");
          taxDataEntity.Plz = this.GetStringFromChildNode(elsaStandardNode, "Plz");
          taxDataEntity.Ort = this.GetStringFromChildNode(elsaStandardNode, "Ort");
          taxDataEntity.Tel = this.GetStringFromChildNode(elsaStandardNode, "Tel");
          taxDataEntity.Email = this.GetStringFromChildNode(elsaStandardNode, "Email");
          taxDataEntity.Web = this.GetStringFromChildNode(elsaStandardNode, "Web");
          taxDataEntity.FaName = this.GetStringFromChildNode(elsaStandardNode, "FaName");
          taxDataEntity.FaStrasse = this.GetStringFromChildNode(elsaStandardNode, "FaStrasse");
          taxDataEntity.FaPlz = this.GetStringFromChildNode(elsaStandardNode, "FaPlz");
          taxDataEntity.FaOrt = this.GetStringFromChildNode(elsaStandardNode, "FaOrt");
          taxDataEntity.SteuerNr = this.GetStringFromChildNode(elsaStandardNode, "SteuerNr");
          // Check validation of bundes land to long with long
          taxDataEntity.BundesLand = this.GetLongFromChildNode(elsaStandardNode, "BundesLand", 0, 15);
          taxDataEntity.DatWVonJahr = this.GetDateFromChildNode(elsaStandardNode, "DatWVonJahr");
          taxDataEntity.DatWBisJahr = this.GetDateFromChildNode(elsaStandardNode, "DatWBisJahr");
          taxDataEntity.DatEndElsSend = this.GetDateFromChildNode(elsaStandardNode, "DatEndElsA");
          taxDataEntity.VonMonat = this.GetLongFromChildNode(elsaStandardNode, "VonMonat", 1, 12);
          taxDataEntity.BisMonat = this.GetLongFromChildNode(elsaStandardNode, "BisMonat", 1, 12);
          taxDataEntity.DateAbrech = this.GetDateFromChildNode(elsaStandardNode, "DateAbrech");
          taxDataEntity.IsKorrektur = this.GetBoolFromChildNode(elsaStandardNode, "IsKorrektur", "0");
          taxDataEntity.IsKennz39ToSend = this.GetBoolFromChildNode(elsaStandardNode, "GetKz39", "0");
        }

        // read interface data
        var ifNode = manageNode.SelectSingleNode("IF_Vars");
        if (ifNode != null)
        {
          taxDataEntity.DatLiefTransfHead = this.GetStringFromChildNode(ifNode, "DatenLiefTH");
          taxDataEntity.DatLiefNuDaHead = this.GetStringFromChildNode(ifNode, "DatenLiefNDH");
          taxDataEntity.DatLiefName = this.GetStringFromChildNode(ifNode, "IFSenderName");
          taxDataEntity.DatLiefStrasse = this.GetStringFromChildNode(ifNode, "IFSenderStrasse");
          taxDataEntity.DatLiefPlz = this.GetStringFromChildNode(ifNode, "IFSenderPlz");
          taxDataEntity.DatLiefOrt = this.GetStringFromChildNode(ifNode, "IFSenderOrt");
          taxDataEntity.DatLiefTel = this.GetStringFromChildNode(ifNode, "IFSenderTel");
          taxDataEntity.DatLiefEmail = this.GetStringFromChildNode(ifNode, "IFSenderEmail");
          // IFZeitraumArt is read with bounds 0 to 3 and cast to PeriodType, and IFZeitraumWahl
          // with bounds 0 to 54. For a quarter, choice 2 becomes 42. Choice 0 or a value from 5 to
          // 54 is kept as read, as are values for other period types.
          var rangePeriodArt = this.GetLongFromChildNode(ifNode, "IFZeitraumArt", 0, 3);
          var valueRangePeriod = this.GetLongFromChildNode(ifNode, "IFZeitraumWahl", 0, 54);
          var taxApplicationPeriod = (ElsterDbDeclarations.PeriodType)rangePeriodArt;
          if (taxApplicationPeriod == ElsterDbDeclarations.PeriodType.Quarter && valueRangePeriod >= 1 && valueRangePeriod <= 4)
          {
            // quarters are stored as periods 41 to 44
            valueRangePeriod += 40;
          }

          taxDataEntity.Zeitraum = valueRangePeriod;
        }

        // read Korb-Info of data
        var korbInfoNode = manageNode.SelectSingleNode("KorbInfo");
        if (korbInfoNode != null)
        {
          taxDataEntity.Ident = this.GetStringFromChildNode(korbInfoNode, "Ident");
          taxDataEntity.Status = this.GetStringFromChildNode(korbInfoNode, "Status");
          taxDataEntity.SendAfterGuid = this.GetStringFromChildNode(korbInfoNode, "SendAfter");
          taxDataEntity.DateSupplied = this.GetDateFromChildNode(korbInfoNode, "DateSupplied");
          taxDataEntity.DateDelivered = this.GetDateFromChildNode(korbInfoNode, "DateDelivered");
          taxDataEntity.UserIdAuthor = this.GetStringFromChildNode(korbInfoNode, "UserIDAuthor");
          taxDataEntity.UserIdSender = this.GetStringFromChildNode(korbInfoNode, "UserIDSender");
          taxDataEntity.Materialnummer = this.GetStringFromChildNode(configNode, "Materialnummer");
          taxDataEntity.IsProducerTest = this.GetBoolFromChildNode(korbInfoNode, "ProducerTest", "0");
          taxDataEntity.IsTest = this.GetBoolFromChildNode(korbInfoNode, "Test", "0");
          taxDataEntity.IsRepetition = this.GetBoolFromChildNode(korbInfoNode, "Repetition", "0");
          taxDataEntity.IsCorrection = this.GetBoolFromChildNode(korbInfoNode, "Correction", "0");
          taxDataEntity.IsToAssignAsSended = this.GetBoolFromChildNode(korbInfoNode, "IndicateAsSended", "0");
          taxDataEntity.IsTransferRefund = this.GetBoolFromChildNode(korbInfoNode, "TransferRefund", "0");
          taxDataEntity.IsRecallDebtOrder = this.GetBoolFromChildNode(korbInfoNode, "RecallDirectoryDebitAuth", "0");
          taxDataEntity.TaxType = this.GetStringFromChildNode(korbInfoNode, "TaxType");
          // Year is read with bounds 2000 to 2100, and Code with bounds 1 to 31122100.
          taxDataEntity.Year = this.GetLongFromChildNode(korbInfoNode, "Year", 2000, 2100);
          taxDataEntity.Code = this.GetLongFromChildNode(korbInfoNode, "Code", 1, 31122100);
        }
      }

      // Try to evaluate the identifying data from the decrypted data
      if (string.IsNullOrEmpty(taxDataEntity.TaxType) || (taxDataEntity.Year == -1) || (taxDataEntity.Code == -1) || string.IsNullOrEmpty(taxDataEntity.Firma1))
      {
        string Designation = string.Empty;
        string TaxType = string.Empty;
        string FedTaxNr = string.Empty;
        string TaxIdentNr = string.Empty;
        int Year = -1;
        int Code = -1;
        bool IsProducerTest = false;
        bool IsTest = false;
        bool IsRepetition = false;

        // ElsterExceptions with codes below 5000 are swallowed so whatever fields were found can
        // still be used. Codes of 5000 and above are rethrown, and other exception types pass
        // through.
        try
        {
          ExecGetTaxCaseIdentifierFieldsOfTaxData(node, ref Designation, ref TaxType, ref FedTaxNr, ref TaxIdentNr, ref Year, ref Code, ref IsProducerTest, ref IsTest, ref IsRepetition, false);
        }
        catch (ElsterException e)
        {
          if (e.ErrorCode >= 5000)
          {
            throw;
          }
        }

        // Within this branch a parsed non-empty value replaces what KorbInfo supplied, for the tax
        // type and both tax numbers alike; empty results keep the existing value.
        if (!string.IsNullOrEmpty(TaxType))
        {
          taxDataEntity.TaxType = TaxType;
        }

        if (!string.IsNullOrEmpty(FedTaxNr))
        {
          taxDataEntity.FedTaxNr = FedTaxNr;
        }

        if (!string.IsNullOrEmpty(TaxIdentNr))
        {
          taxDataEntity.TaxIdentNr = TaxIdentNr;
        }

        // Determine from all informations the last posible combination of Year and Code,
        // prefer the values from XML as the values from model are taken
        // from the description and may differ, see feature 13848 from 3.2.2016
        if (IsTaxTypeElstam(TaxType) && (Year == -1 || Year >= 2015) && !string.IsNullOrEmpty(origFname))
        {
          DateTime val;
          taxDataEntity.Year = DateTime.TryParseExact(origFname, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out val)
            ? val.Year
            : Year;
        }
        else if (Year != -1)
        {
          taxDataEntity.Year = Year;
        }

        if (Code != -1)
        {
          taxDataEntity.Code = Code;
        }

        // The designation fills the first company line only when neither the configuration nor
        // KorbInfo provided one.
        if (string.IsNullOrEmpty(taxDataEntity.Firma1) && !string.IsNullOrEmpty(Designation))
        {
          taxDataEntity.Firma1 = Designation;
        }
      }
      else if (string.IsNullOrEmpty(taxDataEntity.FedTaxNr) && string.IsNullOrEmpty(taxDataEntity.TaxIdentNr))
      {
        // TaxCaseIdentifierOfTaxData in Ext-Interface is incomplete
        // so additional data must be searched for in the  to XML data
        // in the real tax data or AST
        string Designation = string.Empty;
        string FedTaxNr = string.Empty;
        string TaxIdentNr = string.Empty;
        int Year = -1;
        int Code = -1;

        // This may fail, but is not vital.
        var realDataNode = node.SelectSingleNode("RealData");

        // Data may be encoede, see task 0002294
        var TempDoc = new XmlDocument();
        // When RealData is not an element child, its string content is wrapped in RealData tags
        // and parsed. LoadXml is not guarded here, so malformed content throws out of this method.
        if (realDataNode == null)
        {
          TempDoc.LoadXml($"{WithStartTagBraces("RealData")}{this.GetStringFromChildNode(node, "RealData")}{WithEndTagBraces("RealData")}");
          realDataNode = TempDoc.SelectSingleNode("RealData");
        }

        if (realDataNode != null)
        {
          // Designation, year and code from this parse are not applied; only the two tax numbers
          // below are copied.
          GetTaxCaseIdentifierFieldsOfAstData(realDataNode, ref Designation, ref FedTaxNr, ref TaxIdentNr, ref Year, ref Code);
        }

        if (!string.IsNullOrEmpty(FedTaxNr))
        {
          taxDataEntity.FedTaxNr = FedTaxNr;
        }

        if (!string.IsNullOrEmpty(TaxIdentNr))
        {
          taxDataEntity.TaxIdentNr = TaxIdentNr;
        }
      }

      // get decrypted data
      blobDataEntity.Data = this.GetByteArrayFromChildNode(node, "RealData");

      // and result data, may be empty
      blobDataEntity.Result = this.GetByteArrayFromNode(node, "Result");

      // get Employee data only for LStB, may be empty
      if (taxDataEntity.TaxType == "LStB")
      {
        blobDataEntity.Employees = this.GetByteArrayFromChildNode(node, "Employees");
      }
    }

    #endregion
  }
}
