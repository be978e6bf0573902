namespace Lannetra.Components.ElsterUtilities
{
  using System.Linq;
  using System.Text.RegularExpressions;
  using System.Xml;
  using Tallatix.Elster.DataServer;

  /// <summary>The data transmitter (sender) written into ELSTER XML.</summary>
  public class ProviderInfo
  {
    public string Name { get; set; }

    public string City { get; set; }

    public string Street { get; set; }

    public string ZipCode { get; set; }

    public string Email { get; set; }
  }

  /// <summary>Fills in what ELSTER XML lacks so that it passes the plausibility check.</summary>
  public class PlausibilityRepairer
  {
    // local-part@domain with at least one dot in the domain; no spaces, one '@'.
    private static readonly Regex EmailPattern = new Regex(
      @"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*@([A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?\.)+[A-Za-z]{2,}$",
      RegexOptions.CultureInvariant);

    private readonly XmlDocument _doc;
    private readonly ElsterTaxType _taxType;

    private PlausibilityRepairer(XmlDocument doc, ElsterTaxType taxType)
    {
      _doc = doc;
      _taxType = taxType;
    }

    /// <summary>Takes ELSTER XML of the given kind; empty XML stays empty.</summary>
    public static PlausibilityRepairer Create(string taxDataXml, ElsterTaxType taxType)
    {
      var doc = new XmlDocument();
      if (!string.IsNullOrWhiteSpace(taxDataXml))
      {
        doc.LoadXml(taxDataXml);
      }

      return new PlausibilityRepairer(doc, taxType);
    }

    /// <summary>Whether the text is an e-mail address ELSTER accepts for the data transmitter.</summary>
    public static bool IsEmailValid(string email)
    {
      return !string.IsNullOrEmpty(email) && EmailPattern.IsMatch(email);
    }

    /// <summary>
    /// Writes the transmitter where the data lacks it: the transfer header's DatenLieferant and,
    /// for the tax returns of kind UStVA, LStA and UStDV, the empty or missing fields of
    /// Anmeldungssteuern/DatenLieferant. Given values are kept.
    /// </summary>
    public void RepairDataTransmitter(ProviderInfo provider)
    {
      if (_doc.DocumentElement == null)
      {
        return;
      }

      var header = Child(_doc.DocumentElement, "TransferHeader");
      if (header != null)
      {
        Fill(header, "DatenLieferant", provider.Name, "Verfahren", "DatenArt", "Vorgang", "Testmerker", "HerstellerID");
      }

      if (_taxType != ElsterTaxType.UStVA && _taxType != ElsterTaxType.LStA && _taxType != ElsterTaxType.UStDV)
      {
        return;
      }

      var anmeldung = _doc.DocumentElement.GetElementsByTagName("*").OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Anmeldungssteuern");
      if (anmeldung == null)
      {
        return;
      }

      var lieferant = Child(anmeldung, "DatenLieferant");
      if (lieferant == null)
      {
        lieferant = (XmlElement)anmeldung.PrependChild(_doc.CreateElement(anmeldung.Prefix, "DatenLieferant", anmeldung.NamespaceURI));
      }

      // The schema's order is Name, Strasse, PLZ, Ort, Telefon, Email.
      Fill(lieferant, "Name", provider.Name);
      Fill(lieferant, "Strasse", provider.Street, "Name");
      Fill(lieferant, "PLZ", provider.ZipCode, "Name", "Strasse");
      Fill(lieferant, "Ort", provider.City, "Name", "Strasse", "PLZ");
      Fill(lieferant, "Email", provider.Email, "Name", "Strasse", "PLZ", "Ort", "Telefon");
    }

    /// <summary>The repaired XML.</summary>
    public override string ToString()
    {
      return _doc.DocumentElement == null ? string.Empty : _doc.OuterXml;
    }

    /// <summary>Sets an empty or missing child, placing a new one after its predecessors.</summary>
    private void Fill(XmlElement parent, string name, string value, params string[] predecessors)
    {
      var element = Child(parent, name);
      if (element == null)
      {
        element = _doc.CreateElement(parent.Prefix, name, parent.NamespaceURI);
        var after = parent.ChildNodes.OfType<XmlElement>().LastOrDefault(e => predecessors.Contains(e.LocalName));
        if (after != null)
        {
          parent.InsertAfter(element, after);
        }
        else
        {
          parent.PrependChild(element);
        }
      }

      if (element.InnerText.Trim().Length == 0)
      {
        element.InnerText = value ?? string.Empty;
      }
    }

    private static XmlElement Child(XmlElement parent, string localName)
    {
      return parent.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == localName);
    }
  }
}
