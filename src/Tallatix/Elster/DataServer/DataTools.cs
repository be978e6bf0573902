/*
 * Keeps a tax data store and LG export files in step with each other.
 * RemoveReferencedXmlFilesInLogeDatabase reads a case's stored fields by guid through
 * ExecGetField, finds the nearest earlier LSTB file in the client's LG\Elster folder, and deletes
 * it and its LSTB_MA companion only when the identifiers parsed from the file match the stored
 * ones. AddChgConfigData parses configuration XML and writes it into the single general row inside
 * an entity transaction. WriteSingleTaxDataCaseToDb maps one tax data XML node onto a
 * TaxDataEntity, falling back to identifier lookups when core fields are missing. All three turn
 * failures into ElsterException with their own error codes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Lannetra.Components.ElsterUtilities;
using Valvavel.Core.Persistence;

namespace Tallatix.Elster.DataServer
{
    public partial class DataTools
    {
        #region Template functions from source.

        /// <summary>
        /// Handles the delete of a system-side attached data.
        /// </summary>
        /// <remarks>
        /// The FirmaId and the 'DateSupplied' stored for the Guid are used to find the matching file
        /// in the 'LG\Elster' folder, which is then erased.
        /// The complexity comes from the fact that since Lohn + Gehalt 2018 the LG\Elster
        /// folder contains files with Client-IDs (FirmaIDs) instead of "Firmenname" usage
        /// (remember these names could change (edit) but FirmaIDs are persistent).
        /// There exist 'before' and 'after' transition files belonging the same client.
        /// </remarks>
        private void RemoveReferencedXmlFilesInLogeDatabase(string guid)
        {
            // Both arrays have two entries. lgVersion only sets the loop bound, while
            // lgRegistryKeyName supplies the registry key at each index.
            var lgVersion = new string[] { @"lohn + gehalt pro", @"lohn + gehalt" };
            var lgRegistryKeyName = new string[] { @"Tallatix professional", @"lohn + gehalt" };

            // The loop walks the arrays backwards, so the "lohn + gehalt" registry key is tried
            // before "Tallatix professional". Each install with a database path gets its own
            // search, and both can delete a file for the same guid.
            for (int i = lgVersion.Length - 1; i >= 0; i--)
            {
                // An empty result from the registry read skips this pass, so only installs that
                // report a database path are searched.
                string lgPath = RegUtil.GetRegString($@"HKEY_LOCAL_MACHINE\SOFTWARE\Tallatix\{lgRegistryKeyName[i]}\Verzeichnisse\Datenbank");
                if (lgPath != "")
                {
                    string firmaId = "";
                    // FirmaId selects the F<firmaId> client folder and DateSupplied is the
                    // reference number for picking a file. Both come from the stored case for
                    // guid, and an empty value for either skips the search.
                    ExecGetField(guid, "FirmaId", ref firmaId);
                    string ordNr = "";
                    ExecGetField(guid, "DateSupplied", ref ordNr);
                    if (firmaId != "" && ordNr != "")
                    {
                        try
                        {
                            lgPath = $@"{lgPath}\F{firmaId}\LG\Elster\";
                            // Running minimum of the positive distance found so far. xmlFilePath
                            // stays empty when no file qualifies, and then nothing is deleted.
                            long minDelta = 99999999999999L;
                            string xmlFilePath = "";

                            long ordNrInt;
                            // A DateSupplied that is not numeric leaves ordNrInt at 0, which the
                            // next check treats as nothing to search.
                            Int64.TryParse(ordNr, out ordNrInt);
                            if (ordNrInt > 0 && Directory.Exists(lgPath))
                            {
                                var lgPathDirInfo = new DirectoryInfo(lgPath);
                                // The wildcard only filters by prefix and extension. The regex
                                // below also requires exactly 14 digits after "lstb_", which
                                // Substring(5, 14) relies on.
                                foreach (FileInfo item in lgPathDirInfo.GetFiles("LSTB_20*.xml"))
                                {
                                    string xmlUnitFileName = item.Name;
                                    string xmlUnitFileDirectory = item.DirectoryName;

                                    xmlUnitFileName.ToLower();
                                    if (!String.IsNullOrEmpty(xmlUnitFileDirectory))
                                    {
                                        // check files in folder
                                        Regex regex = new Regex(@"lstb_\d\d\d\d\d\d\d\d\d\d\d\d\d\d\.xml", RegexOptions.IgnoreCase);
                                        if (regex.IsMatch(xmlUnitFileName))
                                        {
                                            string xmlUnitFilePath = Path.Combine(xmlUnitFileDirectory, xmlUnitFileName);
                                            if (File.Exists(xmlUnitFilePath))
                                            {
                                                // find the file with min delta to the OrdNr of the deleted TaxData
                                                long xmlUnitFileDate;
                                                // Characters 5 to 18 are the digits after "LSTB_".
                                                // For example, LSTB_20230115103000.xml yields
                                                // 20230115103000, compared as a plain number with
                                                // ordNrInt.
                                                Int64.TryParse(xmlUnitFileName.Substring(5, 14), out xmlUnitFileDate);
                                                var actDelta = ordNrInt - xmlUnitFileDate;
                                                // Picks the file whose number is closest below
                                                // ordNrInt. With ordNrInt 20230115120000, a file
                                                // number 20230115110000 (delta 10000) beats
                                                // 20230114120000 (delta 1000000). An equal or later
                                                // file gives a delta of 0 or less and is never
                                                // chosen.
                                                if (actDelta > 0 && actDelta < minDelta)
                                                {
                                                    minDelta = actDelta;
                                                    xmlFilePath = xmlUnitFilePath;
                                                }
                                            }
                                        }
                                    }
                                }
                                // At most one file is considered per install pass, namely the
                                // closest one found above.
                                if (!String.IsNullOrEmpty(xmlFilePath))
                                {
                                    // remove the file
                                    string taxType = "", firmaKey = "", crypValue = "";
                                    int taxYear = -1;
                                    int taxCode = -1;
                                    string taxTypeDb = "", firmaKeyDb = "", crypValueDb = "";
                                    int taxYearDb = 0;
                                    int taxCodeDb = 0;
                                    string xmlContent = File.ReadAllText(xmlFilePath);
                                    // Content starting with "LxCrypt" is not parsed. The
                                    // identifiers then keep taxYear -1 against taxYearDb 0, so
                                    // the year check below fails and such a file is never deleted.
                                    // A file shorter than 7 characters makes Substring throw,
                                    // which ends in the ElsterException below.
                                    if (xmlContent.Substring(0, 7) != "LxCrypt")
                                    {
                                        // Each node is first looked up without a namespace and
                                        // then with the V11 prefix registered in xmlns, so files
                                        // written with or without that namespace are both read.
                                        var xmlFileDoc = LoadXmlFile(xmlFilePath);
                                        XmlNamespaceManager xmlns = new XmlNamespaceManager(xmlFileDoc.NameTable);
                                        xmlns.AddNamespace(ElsterSchemeNameV11, ElsterSchemeContentV11);

                                        var nsSchemeLeft = ElsterSchemeNameV11 + ":";
                                        var elsterNode = xmlFileDoc.SelectSingleNode(ElsdatElster);
                                        if (elsterNode == null)
                                            elsterNode = xmlFileDoc.SelectSingleNode(nsSchemeLeft + ElsdatElster, xmlns);

                                        string realDataXml = "";

                                        // The recipient text of this header is turned into
                                        // bulaKey, which GetTaxCaseIdentifierFieldsOfLstbData
                                        // takes to read the identifiers. If neither lookup finds
                                        // the node, InnerText throws and the catch below wraps the
                                        // error.
                                        var nodeNdh = xmlFileDoc.SelectSingleNode("//" + ElsdatNdblckNdhEmpfaenger);
                                        if (nodeNdh == null)
                                            nodeNdh = xmlFileDoc.SelectSingleNode("//" + nsSchemeLeft + ElsdatNdblckNdhEmpfaenger, xmlns);

                                        var ndhEmpfaenger = nodeNdh.InnerText;
                                        string bulaShort;
                                        long bulaKey;
                                        GetBuLaKeyFromBuLaShortString(ndhEmpfaenger, out bulaShort, out bulaKey);

                                        GetTaxCaseIdentifierFieldsOfLstbData(elsterNode, xmlFileDoc.NameTable, bulaKey, ref realDataXml, ref taxType, ref firmaKey, ref crypValue, ref taxYear, ref taxCode);
                                        // The stored values are read for comparison. A Year or
                                        // Code that fails to parse becomes 0.
                                        ExecGetField(guid, "TaxType", ref taxTypeDb);
                                        ExecGetField(guid, "FedTaxNr", ref firmaKeyDb);
                                        ExecGetField(guid, "TaxIdentNr", ref crypValueDb);
                                        var taxYearStr = "";
                                        ExecGetField(guid, "Year", ref taxYearStr);
                                        Int32.TryParse(taxYearStr, out taxYearDb);
                                        var taxCodeStr = "";
                                        ExecGetField(guid, "Code", ref taxCodeStr);
                                        Int32.TryParse(taxCodeStr, out taxCodeDb);
                                    }

                                    // Deletion requires the same tax type, a matching FedTaxNr or
                                    // TaxIdentNr (either one is enough), and the same year and
                                    // code.
                                    if (taxType == taxTypeDb)
                                    {
                                        if (firmaKey == firmaKeyDb || crypValue == crypValueDb)
                                        {
                                            if (taxYear == taxYearDb && taxCode == taxCodeDb)
                                            {
                                                File.Delete(xmlFilePath);
                                                // The companion file shares the timestamp and swaps
                                                // the LSTB_20 prefix for LSTB_MA20. File.Delete does
                                                // not throw when that file is absent, so a missing
                                                // companion does no harm.
                                                xmlFilePath = xmlFilePath.Replace(@"\LG\Elster\LSTB_20", @"\LG\Elster\LSTB_MA20");
                                                File.Delete(xmlFilePath);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            // Any failure inside the search, including I/O, XML parsing and the
                            // field reads, surfaces as this ElsterException. Only the message of
                            // the original exception is kept.
                            throw new ElsterException($"Löschen des verlinkten Datensatzes fehlgeschlagen: {exc.Message}", -2147220985);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does the actual update or insert of the configuration node into the database.
        /// </summary>
        /// <param name="xmlConfigIn">The XML of the configuration node as a string.</param>
        /// <returns>true, if adding the new data succeeded.</returns>
        /// <remarks>In case old leftovers still exist, then this method will also perform their deletion (cleanup).
        /// In case problems occur while handling configuration, then all information is thrown away.</remarks>
        private bool AddChgConfigData(string xmlConfigIn)
        {
            // Empty input reports false without touching the database. Every other outcome either
            // returns true or throws.
            if (xmlConfigIn == "")
            {
                return false;
            }

            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlConfigIn);
                // The node is first tried directly under the document, then at any depth. If it is
                // absent in both places, nothing is written and true is still returned.
                XmlNode generalNode = xmlDoc.SelectSingleNode(ElsdatZentrale);
                if (generalNode == null)
                {
                    generalNode = xmlDoc.SelectSingleNode("//" + ElsdatZentrale);
                }

                if (generalNode != null)
                {
                    // Both cleanups run before the entity scope opens, outside the transaction
                    // below.
                    CleanupSendCasesGuidList();
                    CleanupGeneralList();
                    using (new EntityContextScope(SqLiteEntityContext))
                    {
                        var generalEntityAccessor = new EntityAccessor<GeneralEntity>();
                        var sendCasesEntityAccessor = new EntityAccessor<SendCasesEntity>();
                        var certificatesEntityAccessor = new EntityAccessor<CertificatesEntity>();
                        var listGeneralEntity = generalEntityAccessor.LoadEntities();
                        using (var transaction = new EntityTransactionScope())
                        {
                            GeneralEntity generalEntity;
                            // Exactly one stored general row is updated in place. With zero rows,
                            // or with several, a new entity is created, and existing rows are left
                            // as they are here.
                            if (listGeneralEntity.Count == 1)
                            {
                                generalEntity = listGeneralEntity[0];
                            }
                            else
                            {
                                generalEntity = generalEntityAccessor.New();
                            }

                            WriteConfigDataToDb(generalEntity, sendCasesEntityAccessor, certificatesEntityAccessor, generalNode);
                            // Complete is reached only when WriteConfigDataToDb returns without
                            // throwing.
                            transaction.Complete();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Wraps every failure, including malformed XML passed to LoadXml, into this
                // ElsterException.
                throw new ElsterException($"Illegal configuration data: {exc.Message}!", -2147220988);
            }

            return true;
        }

        /// <summary>
        /// Processes a single TaxData entry.
        /// </summary>
        /// <param name="node">The XML node for the TaxData entry.</param>
        /// <param name="innerGuid">Returns the inner GUID.</param>
        private void WriteSingleTaxDataCaseToDb(TaxDataEntity taxDataEntity, XmlNode node, ref string innerGuid)
        {
            string anforderungszeitraum = string.Empty;

            // create Guid from node or set new one
            var innerGuidNode = node.SelectSingleNode(ElsdatGuid);
            // Passing the text through Guid stores it in the default lowercase hyphenated form
            // whatever format the XML used. Text that is not a valid GUID throws FormatException,
            // which is not caught in this method.
            innerGuid = innerGuidNode == null ? Guid.NewGuid().ToString() : new Guid(innerGuidNode.InnerText).ToString();
            taxDataEntity.Guid = innerGuid;
            taxDataEntity.Version = ProviderVersion;

            // All field reads below sit under this node. When it is missing, only Guid and Version
            // are set here, and the fallback lookup further down fills the core fields.
            var taxDataNode = node.SelectSingleNode(ElsdatVerwaltung);
            if (taxDataNode != null)
            {
                XmlAttributeCollection xmlAttributeCollection = taxDataNode.Attributes;
                if (xmlAttributeCollection != null)
                {
                    if (xmlAttributeCollection.GetNamedItem("creator") != null)
                    {
                        taxDataEntity.Creator = xmlAttributeCollection.GetNamedItem("creator").InnerText;
                    }

                    // The attribute is looked up by its qualified name, so only a namespace
                    // declaration written with the ns1 prefix is picked up.
                    if (xmlAttributeCollection.GetNamedItem("xmlns:ns1") != null)
                    {
                        taxDataEntity.NameSpace1 = xmlAttributeCollection.GetNamedItem("xmlns:ns1").InnerText;
                    }
                }

                var configNode = taxDataNode.SelectSingleNode(ElsdatKonfiguration);
                if (configNode != null)
                {
                    taxDataEntity.PgmName = GetStringFromChildNode(configNode, "PgmName");
                    taxDataEntity.PgmId = GetStringFromChildNode(configNode, "PgmID");
                    taxDataEntity.AppTitle = GetStringFromChildNode(configNode, "AppTitle");
                    taxDataEntity.RegPath = GetStringFromChildNode(configNode, "RegPath");
                }

                var paramNode = taxDataNode.SelectSingleNode("Parameter");
                if (paramNode != null)
                {
                    taxDataEntity.Testmerker = GetStringFromChildNode(paramNode, "Testmerker");
                    taxDataEntity.Preview = GetBoolFromChildNode(paramNode, "Preview", "N");
                    taxDataEntity.TransferTicket = GetStringFromChildNode(paramNode, "TransferTicket");
                }

                var eLsaNode = taxDataNode.SelectSingleNode(ElsdatLxElsa);
                if (eLsaNode != null)
                {
                    taxDataEntity.FirmaId = GetStringFromChildNode(eLsaNode, "FirmaId");

                    // ReserveText1 is only overwritten by a non-blank FirmaGuid, so an existing
                    // value survives a blank or missing element.
                    var guid = GetStringFromChildNode(eLsaNode, "FirmaGuid");
                    if (!string.IsNullOrWhiteSpace(guid))
                    {
                        taxDataEntity.ReserveText1 = guid;
                    }

                    taxDataEntity.Firma1 = GetStringFromChildNode(eLsaNode, "Firma1");
                    taxDataEntity.Firma2 = GetStringFromChildNode(eLsaNode, "Firma2");
                    taxDataEntity.Strasse = GetStringFromChildNode(eLsaNode, "Strasse");
                    taxDataEntity.Plz = GetStringFromChildNode(eLsaNode, "Plz");
                    taxDataEntity.Ort = GetStringFromChildNode(eLsaNode, "Ort");
                    taxDataEntity.Tel = GetStringFromChildNode(eLsaNode, "Tel");
                    taxDataEntity.Email = GetStringFromChildNode(eLsaNode, "Email");
                    taxDataEntity.Web = GetStringFromChildNode(eLsaNode, "Web");
                    taxDataEntity.FaName = GetStringFromChildNode(eLsaNode, "FaName");
                    taxDataEntity.FaStrasse = GetStringFromChildNode(eLsaNode, "FaStrasse");
                    taxDataEntity.FaPlz = GetStringFromChildNode(eLsaNode, "FaPlz");
                    taxDataEntity.FaOrt = GetStringFromChildNode(eLsaNode, "FaOrt");
                    taxDataEntity.SteuerNr = GetStringFromChildNode(eLsaNode, "SteuerNr");
                    // GetLongFromChildNode takes a lower and an upper bound. Here BundesLand is
                    // limited to 0..15, and VonMonat and BisMonat to 1..12.
                    taxDataEntity.BundesLand = this.GetLongFromChildNode(eLsaNode, "BundesLand", 0, 15);
                    taxDataEntity.DatWVonJahr = GetDateFromChildNode(eLsaNode, "DatWVonJahr");
                    taxDataEntity.DatWBisJahr = GetDateFromChildNode(eLsaNode, "DatWBisJahr");
                    taxDataEntity.DatEndElsSend = GetDateFromChildNode(eLsaNode, "DatEndElsA");
                    taxDataEntity.VonMonat = this.GetLongFromChildNode(eLsaNode, "VonMonat", 1, 12);
                    taxDataEntity.BisMonat = this.GetLongFromChildNode(eLsaNode, "BisMonat", 1, 12);
                    // DateAbrech is kept in a local as well as in ReserveText2, because the ELSTAM
                    // year resolution below depends on it.
                    anforderungszeitraum = GetStringFromChildNode(eLsaNode, "DateAbrech");
                    taxDataEntity.ReserveText2 = anforderungszeitraum;
                    taxDataEntity.IsKorrektur = GetBoolFromChildNode(eLsaNode, "IsKorrektur", "0");
                    taxDataEntity.IsKennz39ToSend = GetBoolFromChildNode(eLsaNode, "GetKz39", "0");
                }

                var ifVarsNode = taxDataNode.SelectSingleNode("IF_Vars");
                if (ifVarsNode != null)
                {
                    taxDataEntity.DatLiefTransfHead = GetStringFromChildNode(ifVarsNode, "DatenLiefTH");
                    taxDataEntity.DatLiefNuDaHead = GetStringFromChildNode(ifVarsNode, "DatenLiefNDH");
                    taxDataEntity.DatLiefName = GetStringFromChildNode(ifVarsNode, "IFSenderName");
                    taxDataEntity.DatLiefStrasse = GetStringFromChildNode(ifVarsNode, "IFSenderStrasse");
                    taxDataEntity.DatLiefPlz = GetStringFromChildNode(ifVarsNode, "IFSenderPlz");
                    taxDataEntity.DatLiefOrt = GetStringFromChildNode(ifVarsNode, "IFSenderOrt");
                    taxDataEntity.DatLiefTel = GetStringFromChildNode(ifVarsNode, "IFSenderTel");
                    taxDataEntity.DatLiefEmail = GetStringFromChildNode(ifVarsNode, "IFSenderEmail");
                    var periodType = this.GetLongFromChildNode(ifVarsNode, "IFZeitraumArt", 0, 3);
                    var periodTimeRange = this.GetLongFromChildNode(ifVarsNode, "IFZeitraumWahl", 0, 54);
                    // For quarters, selections 1 to 4 are moved into the 41..44 range; for
                    // example, quarter 2 is stored as Zeitraum 42. Every other type or value is
                    // stored unchanged.
                    if ((PeriodType)periodType == PeriodType.Quarter && periodTimeRange >= 1 && periodTimeRange <= 4)
                    {
                        periodTimeRange = 40 +  periodTimeRange;
                    }

                    taxDataEntity.Zeitraum = periodTimeRange;
                }

                var kbInfoNode = taxDataNode.SelectSingleNode("KorbInfo");
                if (kbInfoNode != null)
                {
                    taxDataEntity.Ident = GetStringFromChildNode(kbInfoNode, "Ident");
                    taxDataEntity.Status = GetStringFromChildNode(kbInfoNode, "Status");
                    taxDataEntity.SendAfterGuid = GetStringFromChildNode(kbInfoNode, "SendAfter");
                    taxDataEntity.DateSupplied = GetDateFromChildNode(kbInfoNode, "DateSupplied");
                    taxDataEntity.DateDelivered = GetDateFromChildNode(kbInfoNode, "DateDelivered");
                    taxDataEntity.UserIdAuthor = GetStringFromChildNode(kbInfoNode, "UserIDAuthor");
                    taxDataEntity.UserIdSender = GetStringFromChildNode(kbInfoNode, "UserIDSender");
                    // Materialnummer is read from the Konfiguration node found above, not from
                    // KorbInfo.
                    taxDataEntity.Printform = GetStringFromChildNode(configNode, "Materialnummer");
                    taxDataEntity.IsProducerTest = GetBoolFromChildNode(kbInfoNode, "ProducerTest", "0");
                    taxDataEntity.IsTest = GetBoolFromChildNode(kbInfoNode, "Test", "0");
                    taxDataEntity.IsRepetition = GetBoolFromChildNode(kbInfoNode, "Repetition", "0");
                    taxDataEntity.IsCorrection = GetBoolFromChildNode(kbInfoNode, "Correction", "0");
                    taxDataEntity.IsToAssignAsSended = GetBoolFromChildNode(kbInfoNode, "IndicateAsSended", "0");
                    taxDataEntity.IsTransferRefund = GetBoolFromChildNode(kbInfoNode, "TransferRefund", "0");
                    taxDataEntity.IsRecallDebtOrder = GetBoolFromChildNode(kbInfoNode, "RecallDirectoryDebitAuth", "0");
                    taxDataEntity.TaxType = GetStringFromChildNode(kbInfoNode, "TaxType");
                    // Year is bounded to 2000..2100 and Code to 1..31122100. The check below
                    // treats -1 as a year or code that was not determined.
                    taxDataEntity.Year = this.GetLongFromChildNode(kbInfoNode, "Year", 2000, 2100);
                    taxDataEntity.Code = this.GetLongFromChildNode(kbInfoNode, "Code", 1, 31122100);
                }
            }

            // The identifier lookup runs when any core field is missing. Its results only
            // overwrite fields when they are non-empty or not -1, so values read from the XML
            // above stay as the default.
            if (taxDataEntity.TaxType == "" || taxDataEntity.Year == -1 || taxDataEntity.Code == -1 || taxDataEntity.Firma1 == "")
            {
                string debitorNr = "";
                string taxType = "";
                string firmaKey = "";
                string crypValue = "";
                int taxYear = -1;
                int taxCode = -1;
                bool isCorrection = false;
                bool isTest = false;
                bool isElsterTest = false;
                try
                {
                    // Fills the locals from the whole node. The final false is passed through
                    // unchanged.
                    ExecGetTaxCaseIdentifierFieldsOfTaxData(node, ref debitorNr, ref taxType, ref firmaKey, ref crypValue, ref taxYear, ref taxCode,
                        ref isCorrection, ref isTest, ref isElsterTest, false);
                }
                catch (ElsterException exc)
                {
                    // An ElsterException with an ErrorCode below 5000 is swallowed, and whatever
                    // outputs were filled before it are still used. Codes of 5000 and above, and
                    // all other exception types, propagate to the caller.
                    if (exc.ErrorCode >= 5000)
                    {
                        throw;
                    }
                }
                // taxType here is the lookup result. An empty result keeps the TaxType read from
                // KorbInfo.
                if (!string.IsNullOrEmpty(taxType))
                {
                    taxDataEntity.TaxType = taxType;
                }

                if (!string.IsNullOrEmpty(firmaKey))
                {
                    taxDataEntity.FedTaxNr = firmaKey;
                }

                if (!string.IsNullOrEmpty(crypValue))
                {
                    taxDataEntity.TaxIdentNr = crypValue;
                }
                // elster final year resolution must depend on anforderungszeitraum if given and valid
                if (IsTaxTypeElstam(taxType))
                {
                    // For ELSTAM cases with an unknown year, or a year from 2015 on, a DateAbrech
                    // in the form yyyyMMdd decides the year; for example, "20230115" gives 2023.
                    // An unparsable DateAbrech falls back to taxYear, or keeps the year read from the
                    // XML when the lookup found none.
                    if ((taxYear == -1 || taxYear >= 2015) && !(string.IsNullOrEmpty(anforderungszeitraum)))
                    {
                        taxDataEntity.Year = DateTime.TryParseExact(anforderungszeitraum, "yyyyMMdd", CultureInfo.InvariantCulture
                            , DateTimeStyles.None,out DateTime anforderungszeitraumDateTime) 
                            ? anforderungszeitraumDateTime.Year 
                            : taxYear != -1 ? taxYear : taxDataEntity.Year;
                    }
                    else if (taxYear != -1)
                    {
                        taxDataEntity.Year = taxYear;
                    }
                }
                else if (taxYear != -1)
                {
                    taxDataEntity.Year = taxYear;
                }
                if (taxCode != -1)
                {
                    taxDataEntity.Code = taxCode;
                }

                // debitorNr only fills Firma1 when the XML supplied no company name.
                if (string.IsNullOrEmpty(taxDataEntity.Firma1) && !string.IsNullOrEmpty(debitorNr))
                {
                    taxDataEntity.Firma1 = debitorNr;
                }

            }
            else if (string.IsNullOrEmpty(taxDataEntity.FedTaxNr) && string.IsNullOrEmpty(taxDataEntity.TaxIdentNr))
            {
                // not yet set by TaxData  -  A S T
                string taxType = "";
                // Reached only when TaxType, Year, Code and Firma1 are all set but neither
                // FedTaxNr nor TaxIdentNr came from the XML.
                string firmaKey = "";
                string crypValue = "";
                int taxYear = -1;
                int taxCode = -1;
                var realDataNode = node.SelectSingleNode(ElsdatRealdata);
                var xmlRealdata = new XmlDocument();
                if (realDataNode == null)
                {
                    // When Realdata is not a child element, its text is wrapped in start and end
                    // tags and parsed as a new document. Content that is not well-formed XML
                    // throws XmlException, which is not caught here.
                    xmlRealdata.LoadXml(WithStartTagBraces(ElsdatRealdata) + GetStringFromChildNode(node, ElsdatRealdata) + WithEndTagBraces(ElsdatRealdata));
                    realDataNode = xmlRealdata.SelectSingleNode(ElsdatRealdata);
                }

                if (realDataNode != null)
                {
                    // Only firmaKey and crypValue from this lookup are applied. Its type, year and
                    // code results are discarded.
                    GetTaxCaseIdentifierFieldsOfAstData(realDataNode, ref taxType, ref firmaKey, ref crypValue, ref taxYear, ref taxCode);
                }

                if (!string.IsNullOrEmpty(firmaKey))
                {
                    taxDataEntity.FedTaxNr = firmaKey;
                }

                if (!string.IsNullOrEmpty(crypValue))
                {
                    taxDataEntity.TaxIdentNr = crypValue;
                }
            }

            // Data and Result are stored for every case. Employees is only stored when the final
            // TaxType, after any fallback above, equals ElsdatLstb.
            taxDataEntity.Data = GetByteArrayFromChildNode(node, ElsdatRealdata);
            taxDataEntity.Result = GetByteArrayFromNode(node, ElsnodeResult);
            if (taxDataEntity.TaxType == ElsdatLstb)
            {
                taxDataEntity.Employees = GetByteArrayFromChildNode(node, ElsdatEmployees);
            }
        }

        #endregion Template functions from source.
    }
}
