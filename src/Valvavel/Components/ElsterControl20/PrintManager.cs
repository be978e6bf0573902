/*
 * Drives previewing and printing of tax XML through a modal ContentDialog and reads company
 * details out of the same XML. ExecPrintFunction sends a print preview straight to the dialog and
 * stops BdW data it cannot open; any other request goes to ShowPrintForm. For PreviewSend,
 * ShowPrintForm first validates the payload through CheckTaxCase and passes any errors to the
 * dialog as HTML. GetCompanyIdName reads an absolute XPath for the company id and a
 * tax-type-specific path for the name, searching versioned namespaces for BdW documents. Failures
 * are logged and turned into a message box or an empty string.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Lannetra.Components.ElsterAccess;
using Lannetra.Components.ElsterBsObjectLibrary.PdfGenerator;
using Lannetra.Components.ElsterInterfaces.V2;
using Lannetra.Components.ElsterUiLibrary;
using Lannetra.Components.ElsterUtilities;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Tallatix.Elster.DataServer;
using PrintActionTyp = Tallatix.Elster.DataServer.PrintActionType;

namespace Valvavel.Components.ElsterControl20
{
    /// <summary>
    /// Holds no state besides the optional context; each public call parses its XML input from
    /// scratch.
    /// </summary>
    internal class PrintManager
    {
        /// <summary>
        /// May be null; dialogs then get empty AppId and DataPath instead of failing.
        /// </summary>
        private readonly IElsterContext _elsterContext;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Namespace bound to the SchemeElsterYr prefix when Nutzdaten cannot be found without a
        /// namespace.
        /// </summary>
        private const string SchemeElsterV11 = "http://www.elster.de/elsterxml/schema/v11";
        /// <summary>
        /// Filled with a four-digit year and two-digit type, for the years 2010 to 2021 in the
        /// fallback search.
        /// </summary>
        private const string ElsterSchemeContentLstbTemplateDeprecated = "http://www.elsterlohn.de/{0}-{1}/XMLSchema";
        /// <summary>
        /// Prefix name for the current namespaces, e.g. year 2026 and type 1 give "Lstb202601".
        /// </summary>
        private const string ElsterSchemeNameLstbTemplate = "Lstb{0}{1}";
        /// <summary>
        /// Filled with the same year and type as the prefix name and searched from next year back
        /// to 2022.
        /// </summary>
        private const string ElsterSchemeContentLstbTemplate = "http://finkonsens.de/rms/elo/lstb/v{0}{1}";
        private const string SchemeElsterYr = "schemeElsterYr";
        private const string Scheme = "scheme";

        /// <summary>
        /// Creates a fresh PdfGenerator for each export and returns its success flag unchanged.
        /// </summary>
        public bool ExportPdf(string guid, string fileName, TaxType taxType, PrintActionTyp actionType, IElsterDataServer dataServer)
        {
            return new PdfGenerator().ExportPdf(guid, fileName, taxType, actionType, dataServer);
        }

        public PrintManager(IElsterContext elsterContext)
        {
            _elsterContext = elsterContext;
        }

        /// <summary>
        /// Entry point for print actions; a null xmlData throws before the try block, so that
        /// exception reaches the caller instead of the message box.
        /// </summary>
        public void ExecPrintFunction(string xmlData, string xmlProtocol, string formular, TaxType taxType,
                                      int taxYear, int taxTimeCode, PrintActionTyp actionType, string displayDate,
                                      IElsterDataServer dataServer, IntPtr parentWnd)
        {
            if (xmlData == null)
            {
                throw new ArgumentNullException("xmlData");
            }

            try
            {
                // A preview opens immediately whatever the tax type. For BdW, only a non-PrintWork
                // action with non-empty data gets past this block to ShowPrintForm.
                if ((actionType == PrintActionTyp.PrintPreview) || (taxType == TaxType.BdW))
                {
                    if (actionType == PrintActionTyp.PrintPreview)
                    {
                        var pd = new ContentDialog
                        {
                            AppId = _elsterContext != null ? _elsterContext.AppId : string.Empty,
                            DataPath = _elsterContext != null ? _elsterContext.DataPath : string.Empty,
                            ProtocolXml = xmlProtocol
                        };
                        // The tax type is passed with its original casing here, while
                        // ShowPrintForm lowercases it, and no validation echo is supplied.
                        pd.ShowModalEx(parentWnd, xmlData, formular,
                                       taxType.ToString(), displayDate, actionType, string.Empty, dataServer);
                        return;
                    }
                    else if ((actionType == PrintActionTyp.PrintWork) || (xmlData == ""))
                    {
                        MessageBox.Show("Die Mitarbeiterauswahl kann nicht geöffnet werden, da die bereitgestellten Daten unzureichend sind.");
                        return;
                    }
                }

                ShowPrintForm(xmlData, xmlProtocol, formular, taxType, taxYear, taxTimeCode, actionType, displayDate, dataServer, parentWnd);
            }
            catch (Exception exc)
            {
                // Any failure in preview or dispatch is logged and shown with the full exception
                // text instead of being rethrown.
                Log.Warn(exc, "Ausnahmefehler beim Erzeugen der Druckvorschau");
                MessageBox.Show(string.Format("Ausnahmefehler beim Erzeugen der Druckvorschau: {0}", exc));
            }
        }

        /// <summary>
        /// Does nothing when the form file does not exist, and shows no message in that case.
        /// </summary>
        protected void ShowPrintForm(string xmlData, string xmlProtocol, string formular, TaxType taxType,
                                     int taxYear, int taxTimeCode, PrintActionTyp actionType,
                                     string displayDate, IElsterDataServer dataServer, IntPtr parentWnd)
        {
            try
            {
                if (File.Exists(formular))
                {
                    var frm = new ContentDialog
                    {
                        AppId = _elsterContext != null ? _elsterContext.AppId : string.Empty,
                        DataPath = _elsterContext != null ? _elsterContext.DataPath : string.Empty,
                        ProtocolXml = xmlProtocol
                    };
                    // Validation runs only for PreviewSend; every other action gets an empty echo
                    // and the plain ShowModal call.
                    var echo = actionType == PrintActionTyp.PreviewSend ? CheckTaxCase(xmlData, taxType) : string.Empty;
                    if (!string.IsNullOrWhiteSpace(echo))
                    {
                        // Uses the lowercased enum name, e.g. TaxType.BdW becomes "bdw".
                        frm.ShowModalEx(parentWnd, xmlData, formular, Enum.GetName(typeof(TaxType), taxType).ToLower(), displayDate, actionType, echo, dataServer);
                    }
                    else
                    {
                        frm.ShowModal(parentWnd, xmlData, formular, Enum.GetName(typeof(TaxType), taxType).ToLower(), displayDate, actionType, dataServer);
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Warn(exc, "Ausnahmefehler beim Erzeugen der Druckvorschau");
                MessageBox.Show(string.Format("Ausnahmefehler beim Erzeugen der Druckvorschau: {0}", exc));
            }
        }

        /// <summary>
        /// Returns an HTML error report when the ELSTER validator rejects the RealData payload,
        /// otherwise an empty string. The caller treats a non-blank result as the signal to show
        /// errors.
        /// </summary>
        private static string CheckTaxCase(string xmlData, TaxType taxType)
        {
            var sData = string.Empty;
            if (taxType == TaxType.BdW)
            {
                return string.Empty;
            }

            if (xmlData != null)
            {
                var doc = new XmlDocument();
                // Malformed XML throws here; the exception reaches ShowPrintForm, which logs it.
                doc.LoadXml(xmlData);
                var xml_node = doc.SelectSingleNode("//RealData");
                if (xml_node != null)
                {
                    // Only the inner XML of the first RealData element is validated; without such
                    // an element sData stays empty.
                    sData = xml_node.InnerXml;
                }
            }

            if (sData != null)
            {
                // The payload gets a UTF-8 declaration before it is handed to the validator.
                var data = XmlUtils.SetUtf8Declaration(sData);

                using (EricAccess ea = new EricAccess())
                {
                    var eae = new ElsterExecuteOperation(ea);

                    IProcessResult pr = eae.ElsterValidate(data);
                    // A zero error code means the data passed, and the method falls through to
                    // return an empty string.
                    if (pr.ErrorCode != 0)
                    {
                        try
                        {
                            var sb = new StringBuilder();

                            sb.AppendLine("<HTML><BODY>");
                            sb.AppendLine("<H3>Die Plausibilitätsprüfung des ELSTER-Moduls meldet folgende Fehler:</H3>");
                            sb.AppendLine(pr.ErrorText);
                            sb.AppendLine("<UL>");

                            // When the server result is not an IEricBearbeiteVorgang, no HTML is
                            // returned despite the error code, and the caller shows the plain
                            // dialog.
                            var info = pr.ServerResult as IEricBearbeiteVorgang;

                            if (info != null)
                            {
                                var items = info.Items();

                                foreach (var it in (object[])items)
                                {
                                    // Only rule-check errors are listed; other item types in the
                                    // result are skipped.
                                    if (it is IFehlerRegelpruefungTyp)
                                    {
                                        var item = it as IFehlerRegelpruefungTyp;

                                        // The id and text are HTML-encoded so their markup cannot
                                        // break the report.
                                        sb.AppendLine(string.Format("<LI>{0}, <STRONG><FONT color=\"red\">{1}</FONT></STRONG></LI>", WebUtility.HtmlEncode(item.FachlicheFehlerId), WebUtility.HtmlEncode(item.Text)));
                                    }
                                }

                                sb.AppendLine("</UL>");

                                sb.AppendLine("</Body></Html>");

                                return sb.ToString();
                            }
                        }
                        catch (OutOfMemoryException)
                        {
                            // Records the method name in Options.EchoPosition, cut to at most 30
                            // characters, and then returns an empty string.
                            var echoPosition = string.Format("OutOfMem: {0}", MethodBase.GetCurrentMethod().Name);
                            Options.EchoPosition = echoPosition.Substring(0, Math.Min(30, echoPosition.Length));
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// The id comes from an absolute path for every tax type; the name depends on the type, and
        /// unsupported types get an empty name.
        /// </summary>
        public void GetCompanyIdName(string xml, TaxType taxType, out string companyId, out string companyName)
        {
            var tag = string.Format("//{0}/{1}/{2}/{3}/{4}", "ElsterDaten", "Steuerdaten", "Verwaltung", "LX_Elsa", "FirmaId");
            companyId = this.GetTagFromRoot(xml, tag);

            switch (taxType)
            {
                case TaxType.LstA:
                case TaxType.UstVA:
                case TaxType.GewStVZ:
                    tag = string.Format("//{0}/{1}/{2}/{3}/{4}", "ElsterDaten", "Steuerdaten", "Verwaltung", "LX_Elsa", "Firma1");
                    // First tries Firma1 at the same absolute location as FirmaId (fromRoot true).
                    companyName = this.GetTagFromTaxNode(xml, tag, taxType, true);
                    if (companyName == "")
                    {
                        // Fallback: the name of the data supplier, looked up relative to
                        // Nutzdaten/Anmeldungssteuern.
                        tag = string.Format("{0}/{1}", "DatenLieferant", "Name");
                        companyName = this.GetTagFromTaxNode(xml, tag, taxType);
                    }
                    break;
                case TaxType.BdW:
                    // The format string has two placeholders, so only the first two names end up
                    // in the tag.
                    tag = string.Format("{0}/{1}/{2}", "Besteuerungsgrundlagen", "Arbeitgeber", "ArbGName");
                    companyName = this.GetTagFromTaxNode(xml, tag, taxType);
                    break;
                default:
                    companyName = "";
                    break;
            }
        }

        /// <summary>
        /// Looks up a path relative to the tax-specific node, not from the document root.
        /// </summary>
        protected string GetTagFromTaxNode(string xml, string tag, TaxType taxType)
        {
            return GetTagFromTaxNode(xml, tag, taxType, false);
        }

        protected string GetTagFromTaxNode(string xml, string tag, TaxType taxType, bool fromRoot)
        {
            // Empty input returns "" without parsing; a parse or XPath failure is logged and also
            // returns "".
            if (tag == "" || xml == "")
            {
                return "";
            }
            var text = "";
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(xml);
                var sRoot = string.Format("//{0}", "Nutzdaten");
                XmlNode tax_node = null;
                switch (taxType)
                {
                    case TaxType.LstA:
                    case TaxType.UstVA:
                    case TaxType.GewStVZ:
                        // With fromRoot the tag is evaluated as given, so it must be an absolute
                        // XPath.
                        if (fromRoot)
                        {
                            tax_node = doc.SelectSingleNode(tag);
                            break;
                        }
                        // The tag is resolved under the first Anmeldungssteuern child of the first
                        // Nutzdaten element; a missing level yields "".
                        var root_node = doc.SelectSingleNode(sRoot);
                        if (root_node != null)
                        {
                            sRoot = string.Format("{0}", "Anmeldungssteuern");
                            var erf_node = root_node.SelectSingleNode(sRoot);
                            if (erf_node != null)
                            {
                                tax_node = erf_node.SelectSingleNode(tag);
                            }
                        }
                        break;
                    case TaxType.BdW:
                        XmlNode node = null;
                        var nsManager = new XmlNamespaceManager(doc.NameTable);
                        var schemeElsterTy = "";
                        var schemeElsterYr = "";
                        root_node = doc.SelectSingleNode(sRoot);

                        // Documents whose elements live in the v11 namespace need a prefixed
                        // query; otherwise schemeElsterYr stays empty and later paths carry no
                        // prefix.
                        if (root_node == null)
                        {
                            nsManager.AddNamespace(SchemeElsterYr, SchemeElsterV11);
                            schemeElsterYr = SchemeElsterYr+":";
                            sRoot = string.Format("//{0}Nutzdaten", schemeElsterYr);
                            root_node = doc.SelectSingleNode(sRoot, nsManager);
                        }

                        if (root_node != null)
                        {
                            // First attempt: Lohnsteuerbescheinigung with no namespace prefix of
                            // its own.
                            sRoot = string.Format("//{0}Nutzdaten/{1}Lohnsteuerbescheinigung", schemeElsterYr, schemeElsterTy);

                            var nodes = root_node.SelectNodes(sRoot, nsManager);

                            if (nodes != null)
                            {
                                if (nodes.Count <= 0)
                                {
                                    var dt = DateTime.Now;
                                    // Probes current schemas from newest to oldest, e.g. in 2025:
                                    // 2026 type 1, 2026 type 2, 2025 type 1, and so on down to
                                    // 2022 type 2. The first match stops both loops.
                                    for (var yr = dt.Year+1 ; yr >= 2022; yr--)
                                    {
                                        for (var ty = 1; ty <= 2; ty++)
                                        {
                                            var scheme = string.Format(ElsterSchemeContentLstbTemplate, yr.ToString("d4"), ty.ToString("d2"));
                                            var schemeName = string.Format(ElsterSchemeNameLstbTemplate, yr.ToString("d4"), ty.ToString("d2"));

                                            schemeElsterTy = schemeName + ":";

                                            // Each probe registers one more prefix; schemeElsterTy
                                            // keeps the last one tried, which is the matching one
                                            // when the search succeeds.
                                            nsManager.AddNamespace(schemeName, scheme);
                                            sRoot = string.Format("//{0}Nutzdaten/{1}Lohnsteuerbescheinigung", schemeElsterYr, schemeElsterTy);

                                            nodes = root_node.SelectNodes(sRoot, nsManager);

                                            if (nodes != null && nodes.Count > 0)
                                            {
                                                break;
                                            }
                                        }

                                        if (nodes != null && nodes.Count > 0)
                                        {
                                            break;
                                        }
                                    }
                                }

                                // Reached when the current schemas gave no match; it then tries
                                // the older namespace family.
                                if (nodes.Count <= 0)
                                {
                                    for (var yr = 10; yr <= 21; yr++)
                                    {
                                        for (var ty = 1; ty <= 2; ty++)
                                        {
                                            // E.g. yr 10 and ty 1 give ns 1001, prefix
                                            // "scheme1001", and the template filled with 2010 and
                                            // 01.
                                            var ns = yr * 100 + ty;
                                            schemeElsterTy = Scheme+ns.ToString("d4");
                                            var schemeContent = string.Format(ElsterSchemeContentLstbTemplateDeprecated, (yr+2000).ToString("d4"), ty.ToString("d2"));
                                            nsManager.AddNamespace(schemeElsterTy, schemeContent);
                                            schemeElsterTy += ":";
                                            sRoot = string.Format("//{0}Nutzdaten/{1}Lohnsteuerbescheinigung", schemeElsterYr, schemeElsterTy);
                                            nodes = root_node.SelectNodes(sRoot, nsManager);

                                            if (nodes != null && nodes.Count > 0)
                                            {
                                                break;
                                            }
                                        }
                                        if (nodes != null && nodes.Count > 0)
                                        {
                                            break;
                                        }
                                    }
                                }

                                if (nodes != null && nodes.Count > 0)
                                {
                                    // Takes the first non-null node in document order.
                                    for (var i = 0; i < nodes.Count; i++)
                                    {
                                        node = nodes.Item(i);
                                        if(node != null)
                                        {
                                            break;
                                        }
                                    }
                                    if (node != null)
                                    {
                                        // Every step of the relative tag needs the matched prefix.
                                        // For example, "A/B" with prefix "Lstb202601:" becomes
                                        // "Lstb202601:A/Lstb202601:B".
                                        tag = tag.Replace("/", "/" + schemeElsterTy);
                                        sRoot = string.Format("{0}{1}", schemeElsterTy, tag);

                                        tax_node = node.SelectSingleNode(sRoot, nsManager);
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        text = "";
                        break;
                }
                // Returns the element's text content; a path that matches nothing leaves text as
                // "".
                if (tax_node != null)
                {
                    text = tax_node.InnerText;
                }
            }
            catch (Exception exc)
            {
                // Exceptions in the lookup are logged and give an empty result instead of
                // propagating.
                Log.Warn(exc, "PrintManager::GetTaxFromTaxNode");
                text = "";
            }
            return text;
        }

        /// <summary>
        /// Evaluates the tag as an XPath against the whole document and returns the first match's
        /// text, or "" when nothing matches, the input is empty or parsing fails.
        /// </summary>
        internal string GetTagFromRoot(string xml, string tag)
        {
            if (tag == "" || xml == "")
            {
                return "";
            }
            var text = "";
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(xml);
                var xml_node = doc.SelectSingleNode(tag);
                if (xml_node != null)
                {
                    text = xml_node.InnerText;
                }
            }
            catch (Exception exc)
            {
                Log.Warn(exc, "PrintManager::GetTagFromRoot");
                text = "";
            }
            return text;
        }
    }
}
