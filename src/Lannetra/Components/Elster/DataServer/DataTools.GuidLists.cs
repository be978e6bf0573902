/*
 * Builds the configuration export as XML and answers lookups of tax case GUIDs from the SQLite
 * entity context. ReadConfigDataFromDb writes settings from a GeneralEntity, plus the certificate
 * and send case rows it loads, into a detached Zentrale element and returns that element's outer
 * XML. The public and internal Exec methods check disposal first and map enum arguments to text.
 * Several of them treat an empty or "*" filter as no filter, and they forward the work to private
 * helpers. The helpers defined here each open an EntityContextScope, run one named select with SQL
 * parameters, join the returned GUIDs into one string and report the row count separately.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using Lannetra.Components.Elster.DbDeclarations;
using Valvavel.Core.Persistence;


namespace Lannetra.Components.Elster.DataServer
{
    /// <summary>
    /// Declaration of a class DataTools.
    /// </summary>
    public partial class DataTools
    {
        // *********************************************************************
        private static void ReadConfigDataFromDb(
            GeneralEntity generalEntity,
            EntityAccessor<SendCasesEntity> entityAccessorSendCases,
            EntityAccessor<CertificatesEntity> entityAccessorCertificates,
            ref string xmlDataOut)
        {
            // The document only serves as the node factory: the Zentrale element is never attached
            // to it, and the method returns the element's OuterXml rather than the document's.
            var xmlDoc = new System.Xml.XmlDocument();
            var zentraleNode = xmlDoc.CreateNode(System.Xml.XmlNodeType.Element, "Zentrale", "");

            // Each child appears in the output in the order it is appended to its parent, so
            // reordering these append calls changes the element order in the returned XML.
            var konfigurationChildNode = GetNewChildNode(ref xmlDoc, "Konfiguration");
            zentraleNode.AppendChild(konfigurationChildNode);

            // node konfiguration
            var scaleOptionChildNode = GetNewChildNode(ref xmlDoc, "ScaleOption", generalEntity.ScaleOption);
            // ScaleOption and Version open Konfiguration; CertificateCharacteristics is appended
            // to it further down, so it ends up as its third child.
            konfigurationChildNode.AppendChild(scaleOptionChildNode);
            var versionChildNode = GetNewChildNode(ref xmlDoc, "Version", generalEntity.Version);
            konfigurationChildNode.AppendChild(versionChildNode);

            // node datenbereitsteller
            var datenBereitstellerChildNode = GetNewChildNode(ref xmlDoc, "DatenBereitsteller");
            zentraleNode.AppendChild(datenBereitstellerChildNode);
            // The provider section copies the DatBer fields of the general entity one to one, each
            // under its own element name.
            var datGerNameChildNode = GetNewChildNode(ref xmlDoc, "Name", generalEntity.DatBerName);
            datenBereitstellerChildNode.AppendChild(datGerNameChildNode);
            var datGerStrasseChildNode = GetNewChildNode(ref xmlDoc, "Strasse", generalEntity.DatBerStrasse);
            datenBereitstellerChildNode.AppendChild(datGerStrasseChildNode);
            var datGerPlzChildNode = GetNewChildNode(ref xmlDoc, "Plz", generalEntity.DatBerPlz);
            datenBereitstellerChildNode.AppendChild(datGerPlzChildNode);
            var datGerOrtChildNode = GetNewChildNode(ref xmlDoc, "Ort", generalEntity.DatBerOrt);
            datenBereitstellerChildNode.AppendChild(datGerOrtChildNode);
            var datGerTelChildNode = GetNewChildNode(ref xmlDoc, "Tel", generalEntity.DatBerTel);
            datenBereitstellerChildNode.AppendChild(datGerTelChildNode);
            var datGerEmailChildNode = GetNewChildNode(ref xmlDoc, "Email", generalEntity.DatBerEmail);
            datenBereitstellerChildNode.AppendChild(datGerEmailChildNode);
            var datGerWebChildNode = GetNewChildNode(ref xmlDoc, "Web", generalEntity.DatBerWeb);
            datenBereitstellerChildNode.AppendChild(datGerWebChildNode);
            var datGerProviderIsCompanyNode = GetNewChildNode(ref xmlDoc, "ProviderIsCompany", generalEntity.DatBerProviderIsCompany);
            datenBereitstellerChildNode.AppendChild(datGerProviderIsCompanyNode);

            // node sendungslieferant
            var sendungsLieferantChildNode = GetNewChildNode(ref xmlDoc, "SendungsLieferant");
            // The supplier elements below are mostly appended to this node, but one step in
            // between targets Konfiguration; the node an element is appended to decides where it
            // lands, not its position in this method.
            zentraleNode.AppendChild(sendungsLieferantChildNode);
            var slNameChildNode = GetNewChildNode(ref xmlDoc, "Name", generalEntity.SlName);
            sendungsLieferantChildNode.AppendChild(slNameChildNode);
            var slStrasseChildNode = GetNewChildNode(ref xmlDoc, "Strasse", generalEntity.SlStrasse);
            sendungsLieferantChildNode.AppendChild(slStrasseChildNode);
            var slPlzChildNode = GetNewChildNode(ref xmlDoc, "Plz", generalEntity.SlPlz);
            sendungsLieferantChildNode.AppendChild(slPlzChildNode);
            var slOrtChildNode = GetNewChildNode(ref xmlDoc, "Ort", generalEntity.SlOrt);
            sendungsLieferantChildNode.AppendChild(slOrtChildNode);
            var slTelChildNode = GetNewChildNode(ref xmlDoc, "Tel", generalEntity.SlTel);
            sendungsLieferantChildNode.AppendChild(slTelChildNode);
            // The certificate characteristics go under Konfiguration, where the configuration program reads them.
            var slCertificateChildNode = GetNewChildNode(ref xmlDoc, "CertificateCharacteristics", generalEntity.ActiveCertificateCharacteristics);
            konfigurationChildNode.AppendChild(slCertificateChildNode);
            var slEmailChildNode = GetNewChildNode(ref xmlDoc, "Email", generalEntity.SlEmail);
            sendungsLieferantChildNode.AppendChild(slEmailChildNode);
            var slWebChildNode = GetNewChildNode(ref xmlDoc, "Web", generalEntity.SlWeb);
            sendungsLieferantChildNode.AppendChild(slWebChildNode);
            var slStickNameChildNode = GetNewChildNode(ref xmlDoc, "StickName", generalEntity.SlStickName);
            sendungsLieferantChildNode.AppendChild(slStickNameChildNode);
            var slCardNameChildNode = GetNewChildNode(ref xmlDoc, "CardName", generalEntity.SlCardName);
            sendungsLieferantChildNode.AppendChild(slCardNameChildNode);
            var slSignaturePinChildNode = GetNewChildNode(ref xmlDoc, "SignaturPin", generalEntity.SlSignaturePin);
            sendungsLieferantChildNode.AppendChild(slSignaturePinChildNode);
            var slSignatureSavePinChildNode = GetNewChildNode(ref xmlDoc, "SignaturSavePin", generalEntity.SlSignatureSavePin);
            sendungsLieferantChildNode.AppendChild(slSignatureSavePinChildNode);
            var slSignaturChildNode = GetNewChildNode(ref xmlDoc, "Signatur", generalEntity.SlSignatur);
            sendungsLieferantChildNode.AppendChild(slSignaturChildNode);
            var signaturType = 0;

            // SlSignaturType is nullable; a missing value is written as 0, so the SignaturType
            // element always holds an integer.
            if (generalEntity.SlSignaturType != null)
            {
                signaturType = (int)generalEntity.SlSignaturType;
            }
            else
            {
                signaturType = 0;
            }

            var slSignaturTypeChildNode = GetNewChildNode(ref xmlDoc, "SignaturType", signaturType);
            sendungsLieferantChildNode.AppendChild(slSignaturTypeChildNode);

            // HistoryItemList is appended before it is filled; later appends to it still show up
            // in the output because the node is shared by reference.
            var historyItemListChildNode = GetNewChildNode(ref xmlDoc, "HistoryItemList");
            sendungsLieferantChildNode.AppendChild(historyItemListChildNode);

            // LoadEntities is called without parameters; when it returns no rows, HistoryItemList
            // stays an empty element.
            var listCertificatesEntities = entityAccessorCertificates.LoadEntities();
            if (listCertificatesEntities.Count > 0)
            {
                for (var i = 0; i < listCertificatesEntities.Count; i++)
                {
                    // CertificateName holds '|'-separated parts: the first becomes the element
                    // text and the rest go into an info attribute. For example, "A|B|C" yields the
                    // text "A" and info "B|C", and a name without '|' yields only the text.
                    var itemText = listCertificatesEntities[i].CertificateName.Split('|');
                    System.Xml.XmlNode historyItemNode;
                    // The first row is named HistoryItem and later rows get their zero-based index
                    // minus one, so rows 0, 1, 2 and 11 become HistoryItem, HistoryItem0,
                    // HistoryItem1 and HistoryItem10; "d1" only sets a minimum of one digit.
                    if (i > 0)
                    {
                        historyItemNode = GetNewChildNode(ref xmlDoc, "HistoryItem" + (i - 1).ToString("d1"), itemText[0]);
                    }
                    else
                    {
                        historyItemNode = GetNewChildNode(ref xmlDoc, "HistoryItem", itemText[0]);
                    }

                    if (itemText.Count() > 1)
                    {
                        // also described as xml attribute
                        var xmlAttribute = xmlDoc.CreateAttribute("info");
                        // string.Join with start index 1 and count Length - 1 rejoins every part
                        // after the first, putting back the '|' characters that separated them.
                        xmlAttribute.Value = string.Join("|", itemText, 1, itemText.Count() - 1);
                        // Attributes is null for nodes that are not elements; in that case the
                        // info part is dropped without any error.
                        if (historyItemNode.Attributes != null)
                        {
                            historyItemNode.Attributes.Append(xmlAttribute);
                        }
                    }

                    historyItemListChildNode.AppendChild(historyItemNode);
                }
            }

            // node sendcase
            var sendCaseChildNode = GetNewChildNode(ref xmlDoc, "SendCase");
            // SendCase is added only after the whole SendungsLieferant section, including its
            // history list, has been built.
            zentraleNode.AppendChild(sendCaseChildNode);
            // Each send case row adds one GUID element; these siblings all share the same name,
            // unlike the numbered history items.
            var listSendCases = entityAccessorSendCases.LoadEntities();
            foreach (var sendCases in listSendCases)
            {
                var guidChildNode = GetNewChildNode(ref xmlDoc, "GUID", sendCases.Guid);
                sendCaseChildNode.AppendChild(guidChildNode);
            }

            // node proxy https
            var proxyChildNode = GetNewChildNode(ref xmlDoc, "ProxyHttps");
            // ProxyHttps is the last section appended, so it closes the Zentrale element.
            zentraleNode.AppendChild(proxyChildNode);
            var httpsUseProxyChildNode = GetNewChildNode(ref xmlDoc, "UseProxy", generalEntity.HttpsUseProxy);
            proxyChildNode.AppendChild(httpsUseProxyChildNode);
            var httpsUseUrlChildNode = GetNewChildNode(ref xmlDoc, "UseURL", generalEntity.HttpsUseUrl);
            proxyChildNode.AppendChild(httpsUseUrlChildNode);
            var httpsAuthentifyProxyChildNode = GetNewChildNode(ref xmlDoc, "AuthentifyProxy", generalEntity.HttpsAuthentifyProxy);
            proxyChildNode.AppendChild(httpsAuthentifyProxyChildNode);
            var httpsIpChildNode = GetNewChildNode(ref xmlDoc, "IP", generalEntity.HttpsIp);
            proxyChildNode.AppendChild(httpsIpChildNode);
            var httpsIpPortChildNode = GetNewChildNode(ref xmlDoc, "Port", generalEntity.HttpsIpPort);
            proxyChildNode.AppendChild(httpsIpPortChildNode);
            var httpsUrChildNode = GetNewChildNode(ref xmlDoc, "Url", generalEntity.HttpsUrl);
            proxyChildNode.AppendChild(httpsUrChildNode);
            var httpsUrlPortChildNode = GetNewChildNode(ref xmlDoc, "UrlPort", generalEntity.HttpsUrlPort);
            proxyChildNode.AppendChild(httpsUrlPortChildNode);

            // Only the outer XML string leaves the method, and xmlDataOut is overwritten whatever
            // value it held on entry.
            xmlDataOut = zentraleNode.OuterXml;
        }

        /// <summary>
        /// Returns a list of guids of type string, separated by "|".
        /// </summary>
        public void ExecGetGuidList(ref string guidListOut)
        {
            // Every public and internal entry point checks disposal before it touches
            // SqLiteEntityContext; the private helpers rely on that and do not check again.
            CheckIfObjectIsDisposed();

            try
            {
                // Unlike the other lists in this file, these GUIDs are joined with '|'. Each GUID
                // is followed by a separator, and the trailing one is cut off afterwards.
                var strBuilderGuidsOut = new StringBuilder();
                // The scope covers only the database read; the trailing separator is removed after
                // the scope has been disposed.
                using (new EntityContextScope(this.SqLiteEntityContext))
                {
                    // The rows come from a static query on ProminentTaxDataFieldsQueryEntity
                    // rather than a GuidQueryEntity accessor, and it runs inside the scope opened
                    // above.
                    var prominentTaxDataFieldsEntityList = ProminentTaxDataFieldsQueryEntity.LoadEntitiesSelectProminentTaxDataFields();
                    foreach (var prominentTaxData in prominentTaxDataFieldsEntityList)
                    {
                        var guidStr = prominentTaxData.Guid;
                        strBuilderGuidsOut.Append(guidStr);
                        strBuilderGuidsOut.Append("|");
                    }

                    // The list is cleared before the scope ends; by then the GUIDs have already
                    // been copied into the builder.
                    prominentTaxDataFieldsEntityList.Clear();
                }

                // With no rows the builder stays empty and guidListOut keeps the value the caller
                // passed in, because this method never resets it. With the rows "a" and "b" the
                // builder holds "a|b|", and ToString(0, Length - 1) returns "a|b".
                if (strBuilderGuidsOut.Length != 0)
                {
                    guidListOut = strBuilderGuidsOut.ToString(0, strBuilderGuidsOut.Length - 1);
                }
            }
            catch (OutOfMemoryException)
            {
                // An out-of-memory failure is swallowed: the method name goes into EchoPosition,
                // cut by Math.Min to at most 30 characters, and guidListOut is left unchanged.
                var echoPosition = string.Format("OutOfMem: {0}", System.Reflection.MethodBase.GetCurrentMethod().Name);
                Lannetra.Components.ElsterUtilities.Options.EchoPosition = echoPosition.Substring(0, Math.Min(30, echoPosition.Length));
            }
        }

        /// <summary>
        /// Returns a list of guids of type string, separated by ",".
        /// </summary>
        /// <paremeter name="status">Status of the entity.</paremeter>
        ///   <paremeter name="guidListOut">The list of guids as string, separated by ",".</paremeter>
        /// <paramater name="nrOfItems">The number of the guids.</paramater>
        public void ExecGetGuidListWithStatus(ElsterDbDeclarations.StatusIDs status, ref string guidListOut, ref int nrOfItems)
        {
            CheckIfObjectIsDisposed();

            // Both outputs are reset before the query, so an empty result or the early return
            // yields an empty string and a count of 0.
            guidListOut = string.Empty;
            nrOfItems = 0;
            // The status is sent as the text from GetStatusText, not as the enum member's name.
            var statusStr = GetStatusText(status);
            using (new EntityContextScope(this.SqLiteEntityContext))
            {
                // A new accessor and parameter collection are built on each call; the select
                // constant passed to LoadEntities picks the query, and the parameters fill its
                // placeholders.
                var guidAccessor = new QueryEntityAccessor<GuidQueryEntity>();
                var parameters = new SqlParameterCollection
                {
                    new SqlParameter(GuidQueryEntity.Parameters.STATUS, statusStr)
                };

                var entityList = guidAccessor.LoadEntities(parameters, GuidQueryEntity.Selects.SelectGuidWithStatus);
                if (entityList.Count <= 0)
                {
                    return;
                }

                // The count is set before the string is built, so if joining fails with
                // OutOfMemoryException the caller sees a count next to an empty list.
                nrOfItems = entityList.Count;

                try
                {
                    var strBuilderGuidsOut = new StringBuilder();
                    for (var i = 0; i < entityList.Count; i++)
                    {
                        // For the rows "a", "b" and "c" the builder holds "a,b,c,", and the
                        // trailing comma is removed below.
                        strBuilderGuidsOut.Append(entityList[i].Guid);
                        strBuilderGuidsOut.Append(",");
                    }

                    if (strBuilderGuidsOut.Length != 0)
                    {
                        guidListOut = strBuilderGuidsOut.ToString(0, strBuilderGuidsOut.Length - 1);
                    }
                }
                catch (OutOfMemoryException)
                {
                    // Records the method name in EchoPosition from the first 30 characters of the
                    // formatted message; the exception is not rethrown.
                    Lannetra.Components.ElsterUtilities.Options.EchoPosition = string.Format("OutOfMem: {0}", System.Reflection.MethodBase.GetCurrentMethod().Name).Substring(0, 30);
                }
            }
        }

        /// <summary>
        /// Returns a list of guids of type string, separated by ",".
        /// </summary>
        public void ExecGetGuidListWithTaxType(ElsterDbDeclarations.TaxType taxType, string companyId, ref string guidListOut, ref int nrOfItems)
        {
            CheckIfObjectIsDisposed();

            // Trim is called on companyId, so it must not be null; surrounding spaces are removed
            // before the wildcard check, so " * " also counts as all companies.
            companyId = companyId.Trim();
            var taxTypeText = GetTaxTypeAsString(taxType);

            // An empty id or "*" drops the company filter and returns every GUID of the tax type.
            // The ref outputs are forwarded as out, so the helper always overwrites them.
            if (string.IsNullOrEmpty(companyId) || companyId == "*")
            {
                ExecGetAllGuidsWithTaxType(taxTypeText, out guidListOut, out nrOfItems);
            }
            else
            {
                ExecGetAllGuidsWithTaxTypeAndCompany(taxTypeText, companyId, out guidListOut, out nrOfItems);
            }
        }

        /// <summary>
        /// Returns a list of guids of type string, separated by ",".
        /// </summary>
        internal void ExecGetGuidListWithTaxTypeAndCompanyGuid(ElsterDbDeclarations.TaxType taxType, Guid companyGuid, out string guidListOut, out int nrOfItems)
        {
            CheckIfObjectIsDisposed();

            var taxTypeText = GetTaxTypeAsString(taxType);

            // Guid.Empty is the wildcard for all companies here, in the same way as the empty or
            // "*" string in ExecGetGuidListWithTaxType.
            if (companyGuid == Guid.Empty)
            {
                ExecGetAllGuidsWithTaxType(taxTypeText, out guidListOut, out nrOfItems);
            }
            else
            {
                ExecGetAllGuidsWithTaxTypeAndCompanyGuid(taxTypeText, companyGuid, out guidListOut, out nrOfItems);
            }
        }

        /// <summary>
        /// Returns a list of guids of type string, separated by ",".
        /// </summary>
        internal void ExecGetGuidListWithStatusAndCompanyGuid(ElsterDbDeclarations.StatusIDs status, Guid companyGuid, out string guidListOut, out int nrOfItems)
        {
            CheckIfObjectIsDisposed();

            // There is no wildcard case here: Guid.Empty is not special and goes to the query as
            // its string form like any other GUID.
            ExecGetAllGuidsWithStatusAndCompanyGuid(status, companyGuid, out guidListOut, out nrOfItems);
        }

        /// <summary>
        /// Returns a guid of type Guid type of the latest delivered tax case with the given taxtype
        /// </summary>
        internal Guid ExecGetGuidOfLatestSendedTaxCaseWithTaxType(ElsterDbDeclarations.TaxType taxType)
        {
            CheckIfObjectIsDisposed();

            var taxTypeText = GetTaxTypeAsString(taxType);

            using (new EntityContextScope(this.SqLiteEntityContext))
            {
                var guidAccessor = new QueryEntityAccessor<GuidQueryEntity>();
                var parameters = new SqlParameterCollection
                {
                    new SqlParameter(GuidQueryEntity.Parameters.TAXTYPE, taxTypeText)
                };

                // The select orders rows by delivery date and only the first row is used; when
                // nothing matches, default(Guid), that is Guid.Empty, is returned.
                var entityList = guidAccessor.LoadEntities(parameters, GuidQueryEntity.Selects.SelectGuidWithWithTaxTypeOrderedByDateDelivered);
                if (entityList.Count <= 0)
                {
                    return default(Guid);
                }

                // The stored GUID is text; new Guid parses it and throws FormatException if the
                // column does not hold a valid GUID string.
                return new Guid(entityList.First().Guid);
            }
        }

        /// <summary>
        /// Returns a guid of type Guid type of the latest delivered tax case with the given taxtype
        /// </summary>
        internal Guid ExecGetGuidOfLatestSendedTaxCaseWithTaxTypeAndCompanyGuid(ElsterDbDeclarations.TaxType taxType, Guid company)
        {
            CheckIfObjectIsDisposed();

            var taxTypeText = GetTaxTypeAsString(taxType);

            using (new EntityContextScope(this.SqLiteEntityContext))
            {
                var guidAccessor = new QueryEntityAccessor<GuidQueryEntity>();
                // company.ToString() gives the default hyphenated GUID form, and that text is what
                // the query compares against.
                var parameters = new SqlParameterCollection
                {
                    new SqlParameter(GuidQueryEntity.Parameters.TAXTYPE, taxTypeText),
                    new SqlParameter(GuidQueryEntity.Parameters.COMPANYGUID, company.ToString()),
                };

                var entityList = guidAccessor.LoadEntities(parameters, GuidQueryEntity.Selects.SelectGuidWithWithTaxTypeAndCompanyGuidOrderedByDateDelivered);
                if (entityList.Count <= 0)
                {
                    // Returns Guid.Empty when no delivered case matches both the tax type and the
                    // company.
                    return default(Guid);
                }

                return new Guid(entityList.First().Guid);
            }
        }

        /// <summary>
        /// Returns a list of guids of type string, separated by ",".
        /// </summary>
        /// <paremeter name="status">Status of the entity.</paremeter>
        ///   <paremeter name="guidListOut">The list of guids as string, separated by ",".</paremeter>
        /// <paramater name="nrOfItems">The number of the guids.</paramater>
        public void ExecGetGuidListWithStatusAndTaxType(ElsterDbDeclarations.StatusIDs status, ElsterDbDeclarations.TaxType taxType, string companyId, ref string guidListOut, ref int nrOfItems)
        {
            CheckIfObjectIsDisposed();

            // Uses the same wildcard rule as ExecGetGuidListWithTaxType: a trimmed empty or "*"
            // company id drops the company filter.
            companyId = companyId.Trim();
            var taxTypeText = GetTaxTypeAsString(taxType);
            if (string.IsNullOrEmpty(companyId) || companyId == "*")
            {
                // The status goes to the query as status.ToString(), the enum member's name,
                // whereas ExecGetGuidListWithStatus and the status-and-company helper pass the
                // result of GetStatusText.
                ExecGetAllGuidsWithStatusAndTaxType(status.ToString(), taxTypeText, out guidListOut, out nrOfItems);
            }
            else
            {
                ExecGetAllGuidsWithStatusAndTaxTypeAndCompany(status.ToString(), taxTypeText, companyId, out guidListOut, out nrOfItems);
            }
        }

        /// <summary>
        /// Returns a list of guids of type string, separated by ",".
        /// </summary>
        /// <paramater name="taxType">The tax type.</paramater>
        /// <paramater name="year">The year.</paramater>
        /// <paramater name="code">The code.</paramater>
        /// <paramater name="guidListOut">The guid list out.</paramater>
        public void ExecGetGuidListWithCompanyAndTaxTypeAndYearAndCode(string companyGuid, ElsterDbDeclarations.TaxType taxType, int year, int code, ref string guidListOut)
        {
            CheckIfObjectIsDisposed();

            // The company GUID string is trimmed but not checked for "*" or emptiness; it goes to
            // the query as given, and the helper alone sets guidListOut.
            companyGuid = companyGuid.Trim();
            var taxTypeText = GetTaxTypeAsString(taxType);
            ExecGetAllGuidsWithCompanyAndTaxTypeAndYearAndCode(companyGuid, taxTypeText, year, code, out guidListOut);
        }

        /// <summary>
        /// Filters by tax type and federal tax number among cases without a company GUID; a trimmed
        /// empty or "*" number falls back to the tax-type-only lookup.
        /// </summary>
        public void ExecGetGuidListWithTaxTypeAndFedTaxNrAndNoCmpnyGuid(ElsterDbDeclarations.TaxType taxType, string fedTaxNumber, ref string guidListOut, ref int nrOfItems)
        {
            CheckIfObjectIsDisposed();

            fedTaxNumber = fedTaxNumber.Trim();
            var taxTypeText = GetTaxTypeAsString(taxType);

            if (string.IsNullOrEmpty(fedTaxNumber) || fedTaxNumber == "*")
            {
                ExecGetAllGuidsWithTaxType(taxTypeText, out guidListOut, out nrOfItems);
            }
            else
            {
                ExecGetAllGuidsWithTaxTypeAndFedTaxNrAndNoCmpnyGuid(taxTypeText, fedTaxNumber, out guidListOut, out nrOfItems);
            }
        }

        /// <summary>
        /// Needs both the name and the id. If either is empty or "*", the method returns without
        /// calling the helper, and the ref outputs keep the caller's values because there is no
        /// fallback lookup here.
        /// </summary>
        public void ExecGetGuidListWithTaxTypeAndCmpnyNameAndCmpnyIdAndNoCmpnyGuid(ElsterDbDeclarations.TaxType taxType, string companyName, string companyId, ref string guidListOut, ref int nrOfItems)
        {
            CheckIfObjectIsDisposed();

            companyName = companyName.Trim();
            companyId = companyId.Trim();
            var taxTypeText = GetTaxTypeAsString(taxType);

            if (string.IsNullOrEmpty(companyName) || companyName == "*" || string.IsNullOrEmpty(companyId) || companyId == "*")
            {
                return;
            }

            ExecGetAllGuidsWithTaxTypeAndCmpnyNameAndCmpnyIdAndNoCmpnyGuid(taxTypeText, companyName, companyId, out guidListOut, out nrOfItems);
        }

        /// <summary>
        /// A trimmed empty or "*" company name falls back to the tax-type-only lookup; otherwise
        /// the name filters cases without a company GUID.
        /// </summary>
        public void ExecGetGuidListWithTaxTypeAndCmpnyNameAndNoCmpnyGuid(ElsterDbDeclarations.TaxType taxType, string companyName, ref string guidListOut, ref int nrOfItems)
        {
            CheckIfObjectIsDisposed();

            companyName = companyName.Trim();
            var taxTypeText = GetTaxTypeAsString(taxType);

            if (string.IsNullOrEmpty(companyName) || companyName == "*")
            {
                ExecGetAllGuidsWithTaxType(taxTypeText, out guidListOut, out nrOfItems);
            }
            else
            {
                ExecGetAllGuidsWithTaxTypeAndCmpnyNameAndNoCmpnyGuid(taxTypeText, companyName, out guidListOut, out nrOfItems);
            }
        }

        /// <summary>
        /// The orphan count comes back through countOfTaxCaseOrphans and is then handed to
        /// SetRegKeyIfEmpty.
        /// </summary>
        public void ExecGetGuidListWithTaxTypeAndNoCmpnyGuid(ElsterDbDeclarations.TaxType taxType, ref string guidListOut, ref int countOfTaxCaseOrphans)
        {
            CheckIfObjectIsDisposed();

            var taxTypeText = GetTaxTypeAsString(taxType);
            ExecGetAllGuidsWithTaxTypeAndNoCmpnyGuid(taxTypeText, out guidListOut, out countOfTaxCaseOrphans);

            // edit register entry
            var keyConfigPath = $@"HKEY_CURRENT_USER\SOFTWARE\Tallatix\Elektronische Steueranmeldung\Optionen\cln{taxTypeText}";
            // This runs after the lookup, so the count passed along is the one just loaded; the
            // key path's last segment is built from the tax type text, giving each tax type its
            // own path.
            SetRegKeyIfEmpty(keyConfigPath, countOfTaxCaseOrphans);
        }

        /// <summary>
        /// Lists cases without a company GUID across all tax types; unlike the per-tax-type
        /// variant, it does not call SetRegKeyIfEmpty.
        /// </summary>
        public void ExecGetGuidListWithNoCmpnyGuid(ref string guidListOut, ref int countOfTaxCaseOrphans)
        {
            CheckIfObjectIsDisposed();

            ExecGetAllGuidsWithNoCmpnyGuid(out guidListOut, out countOfTaxCaseOrphans);
        }

        /// <summary>
        /// Resets both outputs, queries SelectGuidWithTaxType with the tax type text and joins the
        /// GUIDs with ','. For the rows "a", "b" and "c" the result is "a,b,c" with nrOfItems 3.
        /// </summary>
        private void ExecGetAllGuidsWithTaxType(string taxTypeText, out string guidListOut, out int nrOfItems)
        {
            guidListOut = string.Empty;
            nrOfItems = 0;
            using (new EntityContextScope(this.SqLiteEntityContext))
            {
                var guidAccessor = new QueryEntityAccessor<GuidQueryEntity>();
                var parameters = new SqlParameterCollection
                {
                    new SqlParameter(GuidQueryEntity.Parameters.TAXTYPE, taxTypeText)
                };

                var entityList = guidAccessor.LoadEntities(parameters, GuidQueryEntity.Selects.SelectGuidWithTaxType);
                // An empty result returns early, leaving the empty string and 0; the using block
                // still disposes the scope.
                if (entityList.Count <= 0)
                {
                    return;
                }

                // The count is stored before joining, so a failure while joining leaves the count
                // set and the list empty.
                nrOfItems = entityList.Count;

                try
                {
                    var strBuilderGuidsOut = new StringBuilder();
                    foreach (var guidEntity in entityList)
                    {
                        strBuilderGuidsOut.Append(guidEntity.Guid);
                        strBuilderGuidsOut.Append(",");
                    }

                    if (strBuilderGuidsOut.Length != 0)
                    {
                        guidListOut = strBuilderGuidsOut.ToString(0, strBuilderGuidsOut.Length - 1);
                    }
                }
                catch (OutOfMemoryException)
                {
                    // Out of memory while joining is caught and recorded in EchoPosition; the
                    // exception is not passed on to the caller.
                    Lannetra.Components.ElsterUtilities.Options.EchoPosition = string.Format("OutOfMem: {0}", System.Reflection.MethodBase.GetCurrentMethod().Name).Substring(0, 30);
                }
            }
        }

        /// <summary>
        /// Follows the pattern of ExecGetAllGuidsWithTaxType, with the company GUID added in its
        /// string form as a second parameter.
        /// </summary>
        private void ExecGetAllGuidsWithTaxTypeAndCompanyGuid(string taxTypeText, Guid companyGuid, out string guidListOut, out int nrOfItems)
        {
            guidListOut = string.Empty;
            nrOfItems = 0;
            using (new EntityContextScope(this.SqLiteEntityContext))
            {
                var guidAccessor = new QueryEntityAccessor<GuidQueryEntity>();
                var parameters = new SqlParameterCollection
                {
                    new SqlParameter(GuidQueryEntity.Parameters.TAXTYPE, taxTypeText),
                    new SqlParameter(GuidQueryEntity.Parameters.COMPANYGUID, companyGuid.ToString())
                };

                // Only rows matching both the tax type and the company GUID text come back.
                var entityList = guidAccessor.LoadEntities(parameters, GuidQueryEntity.Selects.SelectGuidWithTaxTypeAndCompanyGuid);
                if (entityList.Count <= 0)
                {
                    return;
                }

                nrOfItems = entityList.Count;

                try
                {
                    var strBuilderGuidsOut = new StringBuilder();
                    foreach (var guidEntity in entityList)
                    {
                        strBuilderGuidsOut.Append(guidEntity.Guid);
                        strBuilderGuidsOut.Append(",");
                    }

                    if (strBuilderGuidsOut.Length != 0)
                    {
                        guidListOut = strBuilderGuidsOut.ToString(0, strBuilderGuidsOut.Length - 1);
                    }
                }
                catch (OutOfMemoryException)
                {
                    Lannetra.Components.ElsterUtilities.Options.EchoPosition = string.Format("OutOfMem: {0}", System.Reflection.MethodBase.GetCurrentMethod().Name).Substring(0, 30);
                }
            }
        }

        private void ExecGetAllGuidsWithStatusAndCompanyGuid(ElsterDbDeclarations.StatusIDs status, Guid companyGuid, out string guidListOut, out int nrOfItems)
        {
            guidListOut = string.Empty;
            nrOfItems = 0;
            // The status enum is converted with GetStatusText inside this helper, so callers pass
            // the enum; the company GUID goes in as its string form, including Guid.Empty.
            var statusText = GetStatusText(status);
            using (new EntityContextScope(this.SqLiteEntityContext))
            {
                var guidAccessor = new QueryEntityAccessor<GuidQueryEntity>();
                var parameters = new SqlParameterCollection
                {
                    new SqlParameter(GuidQueryEntity.Parameters.STATUS, statusText),
                    new SqlParameter(GuidQueryEntity.Parameters.COMPANYGUID, companyGuid.ToString())
                };

                var entityList = guidAccessor.LoadEntities(parameters, GuidQueryEntity.Selects.SelectGuidWithStatusAndCompanyGuid);
                if (entityList.Count <= 0)
                {
                    return;
                }

                // For two matching rows nrOfItems becomes 2 before the list is joined.
                nrOfItems = entityList.Count;

                try
                {
                    var strBuilderGuidsOut = new StringBuilder();
                    foreach (var guidEntity in entityList)
                    {
                        strBuilderGuidsOut.Append(guidEntity.Guid);
                        strBuilderGuidsOut.Append(",");
                    }

                    if (strBuilderGuidsOut.Length != 0)
                    {
                        guidListOut = strBuilderGuidsOut.ToString(0, strBuilderGuidsOut.Length - 1);
                    }
                }
                catch (OutOfMemoryException)
                {
                    Lannetra.Components.ElsterUtilities.Options.EchoPosition = string.Format("OutOfMem: {0}", System.Reflection.MethodBase.GetCurrentMethod().Name).Substring(0, 30);
                }
            }
        }

        /// <summary>
        /// Filters by the company id string, which the public callers have already trimmed and
        /// checked against the wildcard.
        /// </summary>
        private void ExecGetAllGuidsWithTaxTypeAndCompany(string taxTypeText, string companyId, out string guidListOut, out int nrOfItems)
        {
            guidListOut = string.Empty;
            nrOfItems = 0;
            using (new EntityContextScope(this.SqLiteEntityContext))
            {
                var guidAccessor = new QueryEntityAccessor<GuidQueryEntity>();
                var parameters = new SqlParameterCollection
                {
                    new SqlParameter(GuidQueryEntity.Parameters.TAXTYPE, taxTypeText),
                    new SqlParameter(GuidQueryEntity.Parameters.FIRMAID, companyId)
                };

                // Tax type and company id are both bound as parameters of
                // SelectGuidWithTaxTypeAndCompany.
                var entityList = guidAccessor.LoadEntities(parameters, GuidQueryEntity.Selects.SelectGuidWithTaxTypeAndCompany);
                if (entityList.Count <= 0)
                {
                    return;
                }

                nrOfItems = entityList.Count;

                try
                {
                    var strBuilderGuidsOut = new StringBuilder();
                    foreach (var guidEntity in entityList)
                    {
                        strBuilderGuidsOut.Append(guidEntity.Guid);
                        strBuilderGuidsOut.Append(",");
                    }

                    if (strBuilderGuidsOut.Length != 0)
                    {
                        guidListOut = strBuilderGuidsOut.ToString(0, strBuilderGuidsOut.Length - 1);
                    }
                }
                catch (OutOfMemoryException)
                {
                    Lannetra.Components.ElsterUtilities.Options.EchoPosition = string.Format("OutOfMem: {0}", System.Reflection.MethodBase.GetCurrentMethod().Name).Substring(0, 30);
                }
            }
        }

        /// <summary>
        /// Receives the status already as text; ExecGetGuidListWithStatusAndTaxType supplies the
        /// enum member's name.
        /// </summary>
        private void ExecGetAllGuidsWithStatusAndTaxType(string statusText, string taxTypeText, out string guidListOut, out int nrOfItems)
        {
            guidListOut = string.Empty;
            nrOfItems = 0;
            using (new EntityContextScope(this.SqLiteEntityContext))
            {
                var guidAccessor = new QueryEntityAccessor<GuidQueryEntity>();
                var parameters = new SqlParameterCollection
                {
                    new SqlParameter(GuidQueryEntity.Parameters.STATUS, statusText),
                    new SqlParameter(GuidQueryEntity.Parameters.TAXTYPE, taxTypeText)
                };

                // Both status and tax type must match for a row to come back.
                var entityList = guidAccessor.LoadEntities(parameters, GuidQueryEntity.Selects.SelectGuidWithStatusAndTaxType);
                if (entityList.Count <= 0)
                {
                    return;
                }

                nrOfItems = entityList.Count;

                try
                {
                    var strBuilderGuidsOut = new StringBuilder();
                    foreach (var guidEntity in entityList)
                    {
                        strBuilderGuidsOut.Append(guidEntity.Guid);
                        strBuilderGuidsOut.Append(",");
                    }

                    if (strBuilderGuidsOut.Length != 0)
                    {
                        // Removes the comma that follows the last GUID, so "a,b," becomes "a,b".
                        guidListOut = strBuilderGuidsOut.ToString(0, strBuilderGuidsOut.Length - 1);
                    }
                }
                catch (OutOfMemoryException)
                {
                    Lannetra.Components.ElsterUtilities.Options.EchoPosition = string.Format("OutOfMem: {0}", System.Reflection.MethodBase.GetCurrentMethod().Name).Substring(0, 30);
                }
            }
        }
    }
}
