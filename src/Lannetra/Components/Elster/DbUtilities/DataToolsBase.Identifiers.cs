using System;
using System.Xml;
using Lannetra.Components.ElsterUtilities;

namespace Lannetra.Components.Elster.DbUtilities
{
  public abstract partial class DataToolsBase
  {
    protected const string ElsterSchemeNameV11 = "elsterV11";
    protected const string ElsterSchemeContentV11 = "http://www.elster.de/elsterxml/schema/v11";
    protected const string ElsdatElster = "Elster";
    protected const string ElsdatNdblckNdhEmpfaenger = "Empfaenger";
    protected const string ElsdatZentrale = "Zentrale";
    protected const string ElsdatGuid = "GUID";
    protected const string ElsdatVerwaltung = "Verwaltung";
    protected const string ElsdatKonfiguration = "Konfiguration";
    protected const string ElsdatLxElsa = "LX_Elsa";
    protected const string ElsdatRealdata = "RealData";
    protected const string ElsnodeResult = "Result";
    protected const string ElsdatLstb = "LStB";
    protected const string ElsdatEmployees = "Employees";

    /// <summary>The short names of the federal states; the key is the position plus one.</summary>
    private static readonly string[] BuLaShortStrings = { "SH", "HH", "NI", "HB", "NW", "HE", "RP", "BW", "BY", "SL", "BE", "BB", "MV", "SN", "ST", "TH" };

    protected static string WithStartTagBraces(string tag) => $"<{tag}>";

    protected static string WithEndTagBraces(string tag) => $"</{tag}>";

    protected static XmlDocument LoadXmlFile(string path)
    {
      var document = new XmlDocument();
      document.Load(path);
      return document;
    }

    protected static bool IsTaxTypeElstam(string taxType)
    {
      return !string.IsNullOrEmpty(taxType) && taxType.StartsWith("Elstam", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The federal state key of a recipient given as a state's short name ("BY") or as a tax office number.</summary>
    protected static void GetBuLaKeyFromBuLaShortString(string recipient, out string buLaShort, out long buLaKey)
    {
      buLaShort = (recipient ?? string.Empty).Trim().ToUpperInvariant();
      buLaKey = Array.IndexOf(BuLaShortStrings, buLaShort) + 1;
      if (buLaKey == 0 && buLaShort.Length >= 2)
      {
        long.TryParse(buLaShort.Substring(0, 2), out buLaKey);
      }
    }

    /// <summary>
    /// Reads the identifiers of a tax case from its ELSTER data (RealData): data kind, tax number,
    /// identification number, year, period, designation and the test flags.
    /// Throws an ElsterException (code below 5000) when the data cannot be read.
    /// </summary>
    protected void ExecGetTaxCaseIdentifierFieldsOfTaxData(XmlNode node, ref string designation, ref string taxType, ref string fedTaxNr, ref string taxIdentNr, ref int year, ref int code, ref bool isProducerTest, ref bool isTest, ref bool isRepetition, bool fromAst)
    {
      var realData = GetRealDataElement(node);
      if (realData == null)
      {
        throw new ElsterException("No tax data to identify the tax case.", 1001);
      }

      taxType = FindValue(realData, "DatenArt") ?? taxType;
      isTest = !string.IsNullOrEmpty(FindValue(realData, "Testmerker")) && FindValue(realData, "Testmerker") != "000000000";
      isProducerTest = FindValue(realData, "HerstellerID") == "74931";
      isRepetition = FindValue(realData, "Wiederholung") == "1";
      GetTaxCaseIdentifierFieldsOfAstData(realData, ref designation, ref fedTaxNr, ref taxIdentNr, ref year, ref code);
    }

    /// <summary>Reads designation, tax number, identification number, year and period from tax data.</summary>
    protected static void GetTaxCaseIdentifierFieldsOfAstData(XmlNode realData, ref string designation, ref string fedTaxNr, ref string taxIdentNr, ref int year, ref int code)
    {
      designation = FindValue(realData, "Bezeichnung", "Name") ?? designation;
      fedTaxNr = FindValue(realData, "Steuernummer", "StNr") ?? fedTaxNr;
      taxIdentNr = FindValue(realData, "IdNr", "Identifikationsnummer") ?? taxIdentNr;
      int number;
      if (int.TryParse(FindValue(realData, "Jahr", "Zeitraum_Jahr"), out number))
      {
        year = number;
      }

      if (int.TryParse(FindValue(realData, "Zeitraum"), out number))
      {
        code = number;
      }
    }

    /// <summary>Reads the identifiers of an LStB export: tax number of the employer, identification number, year and period.</summary>
    protected static void GetTaxCaseIdentifierFieldsOfLstbData(XmlNode elster, XmlNameTable nameTable, long buLaKey, ref string baseTaxType, ref string taxType, ref string fedTaxNr, ref string taxIdentNr, ref int year, ref int code)
    {
      if (elster == null)
      {
        return;
      }

      baseTaxType = FindValue(elster, "DatenArt") ?? baseTaxType;
      taxType = "LStB";
      var designation = string.Empty;
      GetTaxCaseIdentifierFieldsOfAstData(elster, ref designation, ref fedTaxNr, ref taxIdentNr, ref year, ref code);
    }

    /// <summary>The ELSTER element of a tax case: a child element of RealData, or RealData's text parsed.</summary>
    private XmlNode GetRealDataElement(XmlNode node)
    {
      var realData = node?.SelectSingleNode(ElsdatRealdata);
      if (realData?.FirstChild is XmlElement element)
      {
        return element;
      }

      var text = GetStringFromChildNode(node, ElsdatRealdata);
      if (string.IsNullOrWhiteSpace(text))
      {
        return null;
      }

      try
      {
        var document = new XmlDocument();
        document.LoadXml(text);
        return document.DocumentElement;
      }
      catch (XmlException exc)
      {
        throw new ElsterException($"Tax data is no XML: {exc.Message}", 1002);
      }
    }

    /// <summary>The text of the first element below root with one of the local names, in any namespace.</summary>
    private static string FindValue(XmlNode root, params string[] localNames)
    {
      foreach (var localName in localNames)
      {
        var found = root.SelectSingleNode($"descendant-or-self::*[local-name()='{localName}']");
        if (found != null)
        {
          return found.InnerText.Trim();
        }
      }

      return null;
    }
  }
}
