/*
 * Converts between the tables of Elster.sdb and the text and XML forms the data server exchanges.
 * ConfigFields links each central-data element to a General column, or to one "|"-separated part
 * of a column, and both WriteConfigDataToDb and ReadConfigData walk it. TaxDataFields lists the
 * administration elements read back for each tax case. Single-column access uses reflection on
 * TaxDataEntity, with FieldToString and FieldFromString as the shared text format. Each database
 * access opens an EntityContextScope on this instance's SQLite context, and TryLoadTaxData relies
 * on one already being open. GUIDs are normalized before lookups and writes, so braces and letter
 * case do not affect matching.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Lannetra.Components.Elster.DbUtilities;
using Lannetra.Components.ElsterUtilities;
using Valvavel.Core.Persistence;
using Valvavel.Core.Persistence.SqlQuery;

namespace Tallatix.Elster.DataServer
{
    /// <summary>
    /// The schema-specific part of the old data server's DataTools: the database of one data path,
    /// field access by column name and the read side of the central data and the tax cases.
    /// </summary>
    public partial class DataTools : DataToolsBase
    {
        /// <summary>Stamped into TaxData.Version by the write of a tax case.</summary>
        internal const string ProviderVersion = "1.0";

        /// <summary>
        /// Used for both reading and writing, so a date round-trips as fourteen digits, year first,
        /// with no separators.
        /// </summary>
        private const string DateFormat = "yyyyMMddHHmmss";

        /// <summary>The schema and the named SQL of Elster.sdb.</summary>
        private static readonly Lazy<SqlCatalog> ElsterCatalog = new Lazy<SqlCatalog>(() => SqlCatalog.FromResource(typeof(DataTools), "Elster.sql"));

        /// <summary>
        /// The central data as XML elements (section, element) and the General column behind each;
        /// a column given with an index is one part of a "|"-packed column.
        /// </summary>
        private static readonly (string Section, string Element, string Column, int Part)[] ConfigFields =
        {
            ("Konfiguration", "ScaleOption", "ScaleOption", -1),
            ("Konfiguration", "SendCase", "SendCase", -1),
            ("Konfiguration", "CertificateNumber", "CertificateNumber", -1),
            ("Konfiguration", "CertificateCharacteristics", "SlTel", 1),
            ("DatenBereitsteller", "Name", "SlEmail", 2),
            ("DatenBereitsteller", "Strasse", "SlEmail", 3),
            ("DatenBereitsteller", "Plz", "SlEmail", 4),
            ("DatenBereitsteller", "Ort", "SlEmail", 5),
            ("DatenBereitsteller", "Tel", "SlEmail", 6),
            ("DatenBereitsteller", "Email", "SlEmail", 7),
            ("DatenBereitsteller", "Web", "SlEmail", 8),
            ("DatenBereitsteller", "ProviderIsCompany", "SlEmail", 9),
            ("SendungsLieferant", "Name", "SlName", -1),
            ("SendungsLieferant", "Strasse", "SlStrasse", -1),
            ("SendungsLieferant", "Plz", "SlPlz", -1),
            ("SendungsLieferant", "Ort", "SlOrt", -1),
            ("SendungsLieferant", "Tel", "SlTel", 0),
            ("SendungsLieferant", "Email", "SlEmail", 0),
            ("SendungsLieferant", "Web", "SlEmail", 1),
            ("SendungsLieferant", "StickName", "SlStickName", -1),
            ("SendungsLieferant", "SignaturPin", "SlCardName", 0),
            ("SendungsLieferant", "SignaturSavePin", "SlCardName", 1),
            ("SendungsLieferant", "UseCard", "SlCardName", 2),
            ("SendungsLieferant", "Signatur", "SlSignatur", -1),
            ("SendungsLieferant", "SignaturType", "SlSignaturType", -1),
            ("ProxyHttps", "UseProxy", "HttpsUseProxy", -1),
            ("ProxyHttps", "UseURL", "HttpsUseUrl", -1),
            ("ProxyHttps", "AuthentifyProxy", "HttpsAuthentifyProxy", -1),
            ("ProxyHttps", "IP", "HttpsIp", -1),
            ("ProxyHttps", "Port", "HttpsIpPort", -1),
            ("ProxyHttps", "Url", "HttpsUrl", -1),
            ("ProxyHttps", "UrlPort", "HttpsUrlPort", -1),
        };

        /// <summary>The administration part of a tax case as it is read back (section, element, TaxData column).</summary>
        private static readonly (string Section, string Element, string Column)[] TaxDataFields =
        {
            ("Konfiguration", "PgmName", "PgmName"),
            ("Konfiguration", "PgmID", "PgmId"),
            ("Konfiguration", "AppTitle", "AppTitle"),
            ("Konfiguration", "RegPath", "RegPath"),
            ("Konfiguration", "Materialnummer", "Printform"),
            ("Parameter", "Testmerker", "Testmerker"),
            ("Parameter", "TransferTicket", "TransferTicket"),
            ("LX_Elsa", "FirmaId", "FirmaId"),
            ("LX_Elsa", "FirmaGuid", "ReserveText1"),
            ("LX_Elsa", "Firma1", "Firma1"),
            ("LX_Elsa", "Firma2", "Firma2"),
            ("LX_Elsa", "SteuerNr", "SteuerNr"),
            ("LX_Elsa", "BundesLand", "BundesLand"),
            ("LX_Elsa", "DateAbrech", "ReserveText2"),
            ("KorbInfo", "Ident", "Ident"),
            ("KorbInfo", "Status", "Status"),
            ("KorbInfo", "SendAfter", "SendAfterGuid"),
            ("KorbInfo", "DateSupplied", "DateSupplied"),
            ("KorbInfo", "DateDelivered", "DateDelivered"),
            ("KorbInfo", "UserIDAuthor", "UserIdAuthor"),
            ("KorbInfo", "UserIDSender", "UserIdSender"),
            ("KorbInfo", "TaxType", "TaxType"),
            ("KorbInfo", "Year", "Year"),
            ("KorbInfo", "Code", "Code"),
        };

        /// <summary>Opens the tax-case database in the given file.</summary>
        internal DataTools(string databaseFile) : base(databaseFile, ElsterCatalog.Value)
        {
        }

        /// <summary>Makes a new, empty database file from the schema.</summary>
        internal static void CreateDatabase(string file)
        {
            EntityContext.CreateDatabase(file, ElsterCatalog.Value);
        }

        /// <summary>
        /// Reads one TaxData column of the case as text: dates as yyyyMMddHHmmss, flags as 1/0,
        /// blobs as their XML text. An unknown case gives "".
        /// </summary>
        internal void ExecGetField(string guid, string field, ref string value)
        {
            // The property is resolved before the scope opens, so an unknown or read-only field
            // throws ElsterException even when the case does not exist.
            var property = GetTaxDataProperty(field);
            using (new EntityContextScope(SqLiteEntityContext))
            {
                TaxDataEntity taxData;
                // An unknown case and an empty column both give "", so the caller cannot tell them
                // apart.
                value = TryLoadTaxData(guid, out taxData) ? FieldToString(property.GetValue(taxData)) : string.Empty;
            }
        }

        /// <summary>Writes one TaxData column of the case from text (the formats of ExecGetField).</summary>
        internal bool ExecSetField(string guid, string field, string value)
        {
            var property = GetTaxDataProperty(field);
            using (new EntityContextScope(SqLiteEntityContext))
            using (var transaction = new EntityTransactionScope())
            {
                TaxDataEntity taxData;
                if (!TryLoadTaxData(guid, out taxData))
                {
                    return false;
                }

                // A conversion failure, such as unparsable date text, throws here before Complete
                // is reached.
                property.SetValue(taxData, FieldFromString(value, property.PropertyType));
                // Complete is reached only after a successful set; the not-found return leaves the
                // transaction uncompleted.
                transaction.Complete();
                return true;
            }
        }

        private void CleanupSendCasesGuidList()
        {
            using (new EntityContextScope(SqLiteEntityContext))
            {
                ElsterDbActions.CleanupSendCasesGuidList();
            }
        }

        private void CleanupGeneralList()
        {
            using (new EntityContextScope(SqLiteEntityContext))
            {
                ElsterDbActions.CleanupGeneralList();
            }
        }

        /// <summary>
        /// Writes the central data of a Zentrale node: the General columns of the elements given,
        /// the send list when a SendCase element is given, the certificates when a HistoryItemList
        /// is given.
        /// </summary>
        private static void WriteConfigDataToDb(GeneralEntity generalEntity, EntityAccessor<SendCasesEntity> sendCasesEntityAccessor,
            EntityAccessor<CertificatesEntity> certificatesEntityAccessor, XmlNode zentraleNode)
        {

            // Elements missing from the node leave their column unchanged, so a partial Zentrale
            // node updates only the columns it names.
            foreach (var field in ConfigFields)
            {
                var element = zentraleNode.SelectSingleNode(field.Section + "/" + field.Element);
                if (element == null)
                {
                    continue;
                }

                var property = typeof(GeneralEntity).GetProperty(field.Column);
                var text = element.InnerText;
                // A packed column is read back, split on "|", padded to the index and has one part
                // replaced. For example, SlEmail "a|b" with Name at part 2 = "X" gives "a|b|X".
                // SlEmail holds the supplier's Email and Web in parts 0 and 1 and the provider
                // fields in parts 2 to 9.
                if (field.Part >= 0)
                {
                    var parts = ((string)property.GetValue(generalEntity) ?? string.Empty).Split('|').ToList();
                    while (parts.Count <= field.Part)
                    {
                        parts.Add(string.Empty);
                    }

                    parts[field.Part] = text;
                    text = string.Join("|", parts);
                }

                // The text, including a rebuilt packed value, is converted to the column's type by
                // FieldFromString.
                property.SetValue(generalEntity, FieldFromString(text, property.PropertyType));
            }

            // The send list is replaced as a whole only when a SendCase element is present; an
            // empty SendCase element clears it.
            var sendCaseNode = zentraleNode.SelectSingleNode("SendCase");
            if (sendCaseNode != null)
            {
                foreach (var sendCase in sendCasesEntityAccessor.LoadEntities())
                {
                    sendCasesEntityAccessor.Delete(sendCase);
                }

                // Keys are renumbered 0, 1, 2… in document order, and GUIDs are normalized so that
                // later lookups match.
                var key = 0L;
                foreach (XmlNode guidNode in sendCaseNode.SelectNodes("GUID"))
                {
                    var sendCase = sendCasesEntityAccessor.New();
                    sendCase.Key = key++;
                    sendCase.Guid = NormalizeGuid(guidNode.InnerText);
                }
            }

            // The certificates follow the same rule: replaced as a whole only when HistoryItemList
            // is present.
            var historyNode = zentraleNode.SelectSingleNode("SendungsLieferant/HistoryItemList");
            if (historyNode != null)
            {
                foreach (var certificate in certificatesEntityAccessor.LoadEntities())
                {
                    certificatesEntityAccessor.Delete(certificate);
                }

                var key = 0L;
                // Every child element is taken whatever its name, so HistoryItem and HistoryItem0
                // alike become rows, keyed in document order.
                foreach (XmlNode item in historyNode.ChildNodes.OfType<XmlElement>())
                {
                    var certificate = certificatesEntityAccessor.New();
                    certificate.Key = key++;
                    var info = item.Attributes?["info"]?.Value;
                    // For example, text "C1" with info "x" is stored as "C1|x"; ReadConfigData
                    // splits it back at the first "|".
                    certificate.CertificateName = string.IsNullOrEmpty(info) ? item.InnerText : item.InnerText + "|" + info;
                }
            }
        }

        /// <summary>
        /// The central data as <c>&lt;ElsterDaten&gt;&lt;Zentrale&gt;…&lt;/Zentrale&gt;&lt;/ElsterDaten&gt;</c>,
        /// with every element of the write side, the certificate history and the send list.
        /// </summary>
        internal string ReadConfigData()
        {
            var document = new XmlDocument();
            var zentrale = document.AppendChild(document.CreateElement("ElsterDaten")).AppendChild(document.CreateElement("Zentrale"));
            using (new EntityContextScope(SqLiteEntityContext))
            {
                // Only the first General row is used; with no row, every mapped element is still
                // written, but empty.
                var general = new EntityAccessor<GeneralEntity>().LoadEntities().FirstOrDefault();
                // Version is always ProviderVersion and is not in ConfigFields, so
                // WriteConfigDataToDb never stores it.
                GetSection(zentrale, "Konfiguration").AppendChild(document.CreateElement("Version")).InnerText = ProviderVersion;
                foreach (var field in ConfigFields)
                {
                    var text = general == null ? string.Empty : FieldToString(typeof(GeneralEntity).GetProperty(field.Column).GetValue(general));
                    if (field.Part >= 0)
                    {
                        // A missing part gives ""; for example, SlEmail "a|b" read for Name (part
                        // 2) gives "".
                        var parts = text.Split('|');
                        text = field.Part < parts.Length ? parts[field.Part] : string.Empty;
                    }

                    // GetSection reuses an existing section, so the elements of each section end
                    // up grouped under one element in ConfigFields order.
                    GetSection(zentrale, field.Section).AppendChild(document.CreateElement(field.Element)).InnerText = text;
                }

                var history = GetSection(zentrale, "SendungsLieferant").AppendChild(document.CreateElement("HistoryItemList"));
                var certificates = new EntityAccessor<CertificatesEntity>().LoadEntities();
                for (var i = 0; i < certificates.Count; i++)
                {
                    // The count of 2 splits only at the first "|", so info may itself contain "|".
                    var parts = (certificates[i].CertificateName ?? string.Empty).Split(new[] { '|' }, 2);
                    // The first item is named HistoryItem and later ones HistoryItem0,
                    // HistoryItem1…; for example, three certificates give HistoryItem,
                    // HistoryItem0, HistoryItem1.
                    var item = (XmlElement)history.AppendChild(document.CreateElement(i == 0 ? "HistoryItem" : "HistoryItem" + (i - 1).ToString(CultureInfo.InvariantCulture)));
                    item.InnerText = parts[0];
                    if (parts.Length > 1)
                    {
                        item.SetAttribute("info", parts[1]);
                    }
                }

                // SendCase and HistoryItemList are always emitted, even when empty, so writing
                // this XML back replaces both lists with the same content.
                var sendCase = zentrale.AppendChild(document.CreateElement("SendCase"));
                foreach (var entity in new EntityAccessor<SendCasesEntity>().LoadEntities())
                {
                    sendCase.AppendChild(document.CreateElement("GUID")).InnerText = entity.Guid;
                }
            }

            return document.OuterXml;
        }

        /// <summary>
        /// The tax cases of a GUID list ("," or "|" separated; "*" or "" for all) as
        /// <c>&lt;ElsterDaten&gt;&lt;Steuerdaten&gt;…&lt;/Steuerdaten&gt;…&lt;/ElsterDaten&gt;</c>:
        /// GUID, Verwaltung, RealData, Result and, for LStB, Employees. Unknown GUIDs are left out.
        /// </summary>
        internal string ReadTaxData(string guidList)
        {
            // The GUID and the converted Data, Result and Employees are spliced in as text without
            // escaping, so stored XML enters the result as markup.
            var builder = new StringBuilder("<ElsterDaten>");
            using (new EntityContextScope(SqLiteEntityContext))
            {
                IEnumerable<TaxDataEntity> cases;
                // "*" or blank text means every case. Otherwise each piece is trimmed and looked
                // up, unknown GUIDs are dropped, and a GUID listed twice appears twice.
                if (string.IsNullOrWhiteSpace(guidList) || guidList.Trim() == "*")
                {
                    cases = new EntityAccessor<TaxDataEntity>().LoadEntities();
                }
                else
                {
                    var list = new List<TaxDataEntity>();
                    foreach (var guid in guidList.Split(new[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        TaxDataEntity taxData;
                        if (TryLoadTaxData(guid.Trim(), out taxData))
                        {
                            list.Add(taxData);
                        }
                    }

                    cases = list;
                }

                foreach (var taxData in cases)
                {
                    // Verwaltung is built as its own document, so element text is escaped before
                    // its OuterXml is appended.
                    var document = new XmlDocument();
                    var verwaltung = document.AppendChild(document.CreateElement("Verwaltung"));
                    foreach (var field in TaxDataFields)
                    {
                        GetSection(verwaltung, field.Section).AppendChild(document.CreateElement(field.Element)).InnerText =
                            FieldToString(typeof(TaxDataEntity).GetProperty(field.Column).GetValue(taxData));
                    }

                    // A null Preview counts as "N".
                    GetSection(verwaltung, "Parameter").AppendChild(document.CreateElement("Preview")).InnerText = taxData.Preview == true ? "Y" : "N";
                    builder.Append("<Steuerdaten><GUID>").Append(taxData.Guid).Append("</GUID>").Append(verwaltung.OuterXml);
                    builder.Append("<RealData>").Append(StringUtil.ByteArrayToString(taxData.Data)).Append("</RealData>");
                    builder.Append("<Result>").Append(StringUtil.ByteArrayToString(taxData.Result)).Append("</Result>");
                    // The comparison is exact and case-sensitive, so only TaxType "LStB" adds
                    // Employees.
                    if (taxData.TaxType == "LStB")
                    {
                        builder.Append("<Employees>").Append(StringUtil.ByteArrayToString(taxData.Employees)).Append("</Employees>");
                    }

                    builder.Append("</Steuerdaten>");
                }
            }

            return builder.Append("</ElsterDaten>").ToString();
        }

        /// <summary>Loads the case with the given GUID; needs an open EntityContextScope.</summary>
        internal static bool TryLoadTaxData(string guid, out TaxDataEntity taxData)
        {
            var query = new EntityQuery();
            // Normalizing first lets "{ABC…}" or mixed-case input find a row stored in canonical
            // form.
            query.WherePhrase.Terms.AddCompare(TaxDataEntity.Fields.Guid, CompareOperator.Equal, NormalizeGuid(guid));
            return new EntityAccessor<TaxDataEntity>().TryLoadEntity(query, out taxData);
        }

        /// <summary>GUID text as the write side stores it (lower case, no braces); other text unchanged.</summary>
        internal static string NormalizeGuid(string guid)
        {
            Guid parsed;
            // A parsed GUID comes back in lower case with hyphens and no braces. Other text is
            // returned untrimmed, and null stays null.
            return Guid.TryParse(guid?.Trim(), out parsed) ? parsed.ToString() : guid;
        }

        private static System.Reflection.PropertyInfo GetTaxDataProperty(string field)
        {
            // CanWrite is required for reads too, so get-only properties are rejected by
            // ExecGetField as well; a null field name is looked up as "" and rejected.
            var property = typeof(TaxDataEntity).GetProperty(field ?? string.Empty);
            if (property == null || !property.CanWrite)
            {
                throw new ElsterException($"Unbekanntes Feld: {field}", -2147220990);
            }

            return property;
        }

        private static XmlNode GetSection(XmlNode parent, string name)
        {
            // The section is created on first use and found by name afterwards.
            return parent.SelectSingleNode(name) ?? parent.AppendChild(parent.OwnerDocument.CreateElement(name));
        }

        internal static string FieldToString(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case DateTime date:
                    // DateTime.MinValue counts as empty, so an unset date reads as "".
                    return date == DateTime.MinValue ? string.Empty : date.ToString(DateFormat, CultureInfo.InvariantCulture);
                case bool flag:
                    return flag ? "1" : "0";
                case byte[] bytes:
                    return StringUtil.ByteArrayToString(bytes);
                default:
                    // Numbers use the invariant culture, so 1.5 becomes "1.5" and never "1,5".
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        internal static object FieldFromString(string text, Type type)
        {
            // Nullable types are unwrapped, so bool? and DateTime? convert like bool and DateTime.
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
            {
                // Strings are returned before the empty check, so a string column receives "" (or
                // null) just as given.
                return text;
            }

            if (target == typeof(byte[]))
            {
                return StringUtil.StringToByteArray(text);
            }

            // Empty text for any other type becomes null.
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            if (target == typeof(bool))
            {
                // "1", or "true" or "Y" in any case, gives true; every other text, including "0"
                // and "N", gives false.
                return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "Y", StringComparison.OrdinalIgnoreCase);
            }

            if (target == typeof(DateTime))
            {
                DateTime date;
                // The fixed format is tried first; any other text falls back to a general parse,
                // which throws FormatException on unparsable input.
                return DateTime.TryParseExact(text, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                    ? date
                    : DateTime.Parse(text, CultureInfo.InvariantCulture);
            }

            // For example, "42" becomes 42 for an int column; text that does not fit the type
            // throws.
            return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
        }
    }
}
