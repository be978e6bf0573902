namespace Lannetra.Components.ElsterBsObjectLibrary
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    /// <summary>
    /// A tax case prepared for the preview: its kind and its filled-in fields.
    /// </summary>
    public class PreviewObject
    {
        private PreviewObject(string xml, string title, IList<KeyValuePair<string, string>> fields)
        {
            this.Xml = xml;
            this.Title = title;
            this.Fields = fields;
        }

        /// <summary>The ELSTER XML the preview was built from.</summary>
        public string Xml { get; private set; }

        /// <summary>The kind of data (TransferHeader/DatenArt), or the payload's element name.</summary>
        public string Title { get; private set; }

        /// <summary>Every filled-in field of the payload as (path, value), in document order.</summary>
        public IList<KeyValuePair<string, string>> Fields { get; private set; }

        /// <summary>
        /// Builds the preview of ELSTER XML. Empty XML gives an empty preview; XML that is not
        /// well-formed throws <see cref="XmlException"/>.
        /// </summary>
        public static PreviewObject Create(string xml)
        {
            var fields = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrWhiteSpace(xml))
            {
                return new PreviewObject(xml ?? string.Empty, string.Empty, fields);
            }

            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var nutzdaten = Descendant(doc.DocumentElement, "Nutzdaten");
            var start = nutzdaten ?? doc.DocumentElement;
            foreach (XmlElement child in start.ChildNodes.OfType<XmlElement>())
            {
                AddFields(child, string.Empty, fields);
            }

            var datenArt = Descendant(doc.DocumentElement, "DatenArt");
            var title = datenArt != null ? datenArt.InnerText.Trim() : start.ChildNodes.OfType<XmlElement>().Select(e => e.LocalName).FirstOrDefault() ?? start.LocalName;
            return new PreviewObject(xml, title, fields);
        }

        private static void AddFields(XmlElement element, string parentPath, List<KeyValuePair<string, string>> fields)
        {
            var path = parentPath.Length == 0 ? element.LocalName : parentPath + "/" + element.LocalName;
            var children = element.ChildNodes.OfType<XmlElement>().ToList();
            if (children.Count == 0)
            {
                var text = element.InnerText.Trim();
                if (text.Length > 0)
                {
                    fields.Add(new KeyValuePair<string, string>(path, text));
                }

                return;
            }

            foreach (var child in children)
            {
                AddFields(child, path, fields);
            }
        }

        private static XmlElement Descendant(XmlElement root, string localName)
        {
            return root.GetElementsByTagName("*").OfType<XmlElement>().FirstOrDefault(e => e.LocalName == localName);
        }
    }
}
