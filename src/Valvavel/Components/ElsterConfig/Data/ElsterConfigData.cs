/*
 * Holds the application's ELSTER settings and turns them to and from XML with XmlSerializer, with
 * "ElsterDaten" as the root element and Zentrale holding all the sections. Boolean switches are
 * written as "1" or "0" through string shadow properties, and certificate details are written as
 * escaped strings through ICertificateProperties. The upload history is stored in eleven fixed
 * slot properties. HistoryItemList keeps a lazily built in-memory list of those slots and writes
 * each change back to the matching slot by reflection, so list and slots stay in step only while
 * changes go through Add, Clear and Replace.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Lannetra.Components.Elster.TransmissionInterfaces;
using Lannetra.Components.ElsterInternals;

namespace Valvavel.Components.ElsterConfig.Data

{
    [XmlRoot(ElementName = "ElsterDaten")]
    public class ElsterConfigData
    {
        public Zentrale Zentrale { get; set; }

        public string ToXml()
        {
            return ToXml(false);
        }

        /// <summary>
        /// With readable set, the output is indented and has no XML declaration; otherwise default
        /// writer settings apply, so the output is unindented and starts with a declaration.
        /// </summary>
        public string ToXml(bool readable)
        {
            var settings = readable
                               ? new XmlWriterSettings
                               {
                                   Encoding = new UnicodeEncoding(),
                                   Indent = true,
                                   OmitXmlDeclaration = true
                               }
                               : new XmlWriterSettings();

            var xmlSerializer = new XmlSerializer(typeof(ElsterConfigData));
            using (var stringWriter = new StringWriter(CultureInfo.InvariantCulture))
            {
                // The XmlWriter has to be disposed, and so flushed, before the StringWriter is
                // read; reading inside this block could return output that is not complete.
                using (var writer = XmlWriter.Create(stringWriter, settings))
                {
                    xmlSerializer.Serialize(writer, this);
                }
                return stringWriter.ToString();
            }

        }

        /// <summary>
        /// Malformed XML makes Deserialize throw instead of returning null; null comes back only
        /// when the result is not an ElsterConfigData.
        /// </summary>
        public static ElsterConfigData FromXml(string data)
        {
            using (var stringReader = new StringReader(data))
            {
                var xmlSerializer = new XmlSerializer(typeof(ElsterConfigData));
                return xmlSerializer.Deserialize(stringReader) as ElsterConfigData;
            }
        }

        /// <summary>
        /// Creates a ElsterConfig-Object by loading its values from a xml-file.
        /// </summary>
        /// <param name="filePath">Path to the xml-file</param>
        /// <returns>Configured ElsterConfig-Object</returns>
        public static ElsterConfigData FromXmlFile(string filePath)
        {
            // A missing file gives null rather than an exception, so callers must check for null.
            // Unreadable or malformed content still throws.
            if (!File.Exists(filePath))
            {
                return null;
            }
            using (var reader = new StreamReader(filePath))
            {
                var xmlSerializer = new XmlSerializer(typeof(ElsterConfigData));
                return xmlSerializer.Deserialize(reader) as ElsterConfigData;
            }
        }
    }

    public class Zentrale
    {
        public Konfiguration Konfiguration { get; set; }
        public SendungsLieferant SendungsLieferant { get; set; }
        public SendCase SendCase { get; set; }
        /// <summary>
        /// The proxy section is read and written under the element name "ProxyHttps", not "Proxy".
        /// </summary>
        [XmlElement("ProxyHttps")]
        public Proxy Proxy { get; set; }
    }

    public class SendCase
    {
        /// <summary>
        /// Without a wrapper element, each Guid is written as its own repeated GUID element
        /// directly inside SendCase.
        /// </summary>
        [XmlElement("GUID")]
        public Collection<Guid> Guid { get; set; }
    }

    public class Proxy
    {
        [XmlIgnore]
        public bool UseProxy { get; set; }

        /// <summary>
        /// The setter turns exactly "1" into true. Any other text, such as "true", " 1" or an empty
        /// string, becomes false.
        /// </summary>
        [XmlElement("UseProxy")]
        public string UseProxySerialize
        {
            get { return (UseProxy) ? "1" : "0"; }
            set { UseProxy = value == "1"; }
        }

        [XmlIgnore]
        public bool UseUrl { get; set; }

        [XmlElement("UseURL")]
        public string UseUrlSerialize
        {
            get { return (UseUrl) ? "1" : "0"; }
            set { UseUrl = value == "1"; }
        }

        [XmlIgnore]
        public bool AuthentificationProxy { get; set; }
        [XmlElement("AuthentifyProxy")]
        public string AuthentificationProxySerialize
        {
            get { return (AuthentificationProxy) ? "1" : "0"; }
            set { AuthentificationProxy = value == "1"; }
        }

        public string IP { get; set; }
        public string Port { get; set; }

        public string Url { get; set; }
        public string UrlPort { get; set; }
    }

    public class SendungsLieferant
    {
        public string Name { get; set; }
        public string Strasse { get; set; }
        public string Plz { get; set; }
        public string Ort { get; set; }
        public string Tel { get; set; }
        public string Email { get; set; }
        public string Web { get; set; }

        // Anzeigename des Zertifikats
        public string StickName{ get; set; }

        // Kartenname des Zertifikats
        public string CardName { get; set; }

        // PIN
        public string SignaturPin { get; set; }

        // Pin speichern
        [XmlIgnore]
        public bool SignaturSavePin { get; set; }
        
        /// <summary>
        /// Uses the same "1"/"0" mapping as the proxy flags; only an exact "1" reads back as true.
        /// </summary>
        [XmlElement("SignaturSavePin")]
        public string SignatureSavePinSerialize
        {
            get { return (SignaturSavePin) ? "1" : "0"; }
            set { SignaturSavePin = value == "1"; }
        }

        // Signatur auswählen
        [XmlIgnore]
        public bool Signatur { get; set; }

        [XmlElement("Signatur")]
        public string SignatureSerialize
        {
            get { return (Signatur) ? "1" : "0"; }
            set { Signatur = value == "1"; }
        }

        public string SignaturType { get; set; }

        [XmlElement("HistoryItemList")]
        public HistoryItemList HistoryItemList { get; set; }
    }

    /// <summary>
    /// Holds up to eleven history entries in the slots HistoryItem and HistoryItem0 to
    /// HistoryItem9, which are positions 0 to 10 in that order.
    /// </summary>
    public class HistoryItemList
    {
        private IList<HistoryItem> _historyItems;
        
        public HistoryItem HistoryItem { get; set; }
        public HistoryItem HistoryItem0 { get; set; }
        public HistoryItem HistoryItem1 { get; set; }
        public HistoryItem HistoryItem2 { get; set; }
        public HistoryItem HistoryItem3 { get; set; }
        public HistoryItem HistoryItem4 { get; set; }
        public HistoryItem HistoryItem5 { get; set; }
        public HistoryItem HistoryItem6 { get; set; }
        public HistoryItem HistoryItem7 { get; set; }
        public HistoryItem HistoryItem8 { get; set; }
        public HistoryItem HistoryItem9 { get; set; }

        [XmlIgnore]
        public IEnumerable<HistoryItem> Items
        {
            get { return HistoryItems; }
        }

        /// <summary>
        /// Built only on first access and then reused. If a slot property is set directly after
        /// that, the list does not see the change. TakeWhile stops at the first empty slot, so with
        /// HistoryItem, HistoryItem0 and HistoryItem2 filled but HistoryItem1 empty, only two items
        /// are listed.
        /// </summary>
        [XmlIgnore]
        private IEnumerable<HistoryItem> HistoryItems =>
            _historyItems
            ?? (_historyItems =
                new[]
                {
                    HistoryItem,
                    HistoryItem0,
                    HistoryItem1,
                    HistoryItem2,
                    HistoryItem3,
                    HistoryItem4,
                    HistoryItem5,
                    HistoryItem6,
                    HistoryItem7,
                    HistoryItem8,
                    HistoryItem9
                }.TakeWhile(historyItem => historyItem != null).ToList());

        /// <summary>
        /// The next free position is the current count. With three cached items the new one goes to
        /// position 3, which is the slot HistoryItem2. Reading HistoryItems first also makes sure
        /// the cache exists before AddHistoryItem appends to it.
        /// </summary>
        public void Add(HistoryItem historyItem)
        {
            var count = HistoryItems.Count();
            AddHistoryItem(historyItem, count);
        }

        /// <summary>
        /// Empties the cached list and every slot.
        /// </summary>
        public void Clear()
        {
            // The cache is created here without reading the slots, because all slots are cleared
            // just below anyway.
            if (_historyItems == null)
            {
                _historyItems = new List<HistoryItem>();
            }
            _historyItems.Clear();
            for (var i = 0; i <= 10; i++)
            {
                AssignHistoryItem(i, null);
            }
        }

        public void Replace(IEnumerable<HistoryItem> newHistoryItems)
        {
            // A null sequence leaves the current history unchanged, while an empty sequence clears
            // it.
            if (newHistoryItems == null)
            {
                return;
            }

            // Clearing first resets every slot, so a longer old history leaves no stale entries
            // past the end of the new one.
            Clear();

            var i = 0;
            foreach (var historyItem in newHistoryItems)
            {
                AddHistoryItem(historyItem, i);
                i++;
            }
        }

        /// <summary>
        /// Writes the slot first and then appends to the cache. The caller must make sure
        /// _historyItems is not null, which Add and Replace do by reading HistoryItems or calling
        /// Clear first.
        /// </summary>
        private void AddHistoryItem(HistoryItem historyItem, int i)
        {
            AssignHistoryItem(i, historyItem);
            _historyItems.Add(historyItem);
        }

        private void AssignHistoryItem(int i, HistoryItem historyItem)
        {
            // Position 11 and above has no slot, so those items exist only in memory and are never
            // saved.
            if (i > 10) { return; }

            // Position 0 maps to the slot with no suffix and any other position i maps to suffix
            // i-1. For example, position 5 gives "HistoryItem4".
            var propertyName = string.Format(CultureInfo.InvariantCulture, "HistoryItem{0}",
                                             i == 0 ? string.Empty : (i - 1).ToString(CultureInfo.InvariantCulture));
            GetType().GetProperty(propertyName).SetValue(this, historyItem, null);
        }
    }

    public class HistoryItem
    {
        /// <summary>
        /// The path is written as the text content of the element, not as a child element.
        /// </summary>
        [XmlText]
        public string Path { get; set; }

        [XmlAttribute("info")]
        public string InfoSerialize
        {
            get { return Info != null ? Info.EscapedProperties : string.Empty; }
            set { Info = CertificateProperties.Create(value, true); }
        }

        [XmlIgnore] 
        public ICertificateProperties Info { get; set; }

        /// <summary>
        /// XmlSerializer calls this method by name convention, so the info attribute is left out
        /// whenever the escaped string is null or empty.
        /// </summary>
        public bool ShouldSerializeInfoSerialize()
        {
            return !string.IsNullOrEmpty(InfoSerialize);
        }
    }

    public class Konfiguration
    {
        [XmlElement("ScaleOption")]
        public string ScaleOption { get; set; }

        [XmlIgnore]
        public ICertificateProperties CertificateInfo { get; set; }

        /// <summary>
        /// A null CertificateInfo is written as an empty element. On reading, an empty or missing
        /// value sets CertificateInfo back to null instead of calling Create, which differs from
        /// HistoryItem's info setter.
        /// </summary>
        [XmlElement("CertificateCharacteristics")]
        public string CertificateInfoSerialize
        {
            get { return CertificateInfo != null ? CertificateInfo.EscapedProperties : string.Empty; }
            set
            {
                CertificateInfo = string.IsNullOrEmpty(value)
                                      ? null
                                      : CertificateProperties.Create(value, true);
            }
        }
    }
}
