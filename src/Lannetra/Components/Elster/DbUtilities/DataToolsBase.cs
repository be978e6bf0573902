/*
 * Reads values out of tax-case XML and finds the linked data files that a case may name instead of
 * holding its data inline. The constructor opens an entity context on the database file, and
 * Dispose closes it so that the members calling CheckIfObjectIsDisposed throw afterwards. The
 * child-node readers select a child by XPath under the given node. When that child is missing they
 * return an empty string, false, -1 or DateTime.MinValue. The exception is "RealData" and
 * "Employees", which follow the node's "LinkData" path through GetTaxDataFromLinkedFile.
 */
using System;
using System.IO;
using System.Xml;
using Lannetra.Components.ElsterUtilities;
using Valvavel.Core.Persistence;

namespace Lannetra.Components.Elster.DbUtilities
{
  /// <summary>
  /// What the data tools of both databases share: the context on the database file, the XML value
  /// helpers, the linked-file lookup and the identifiers of a tax case read from its data.
  /// </summary>
  public abstract partial class DataToolsBase : IDisposable
  {
    private bool _disposed;

    protected DataToolsBase(string databaseFile, SqlCatalog catalog)
    {
      SqLiteEntityContext = new EntityContext(databaseFile, catalog);
    }

    /// <summary>The context on the database file.</summary>
    internal IEntityContext SqLiteEntityContext { get; }

    /// <summary>
    /// Disposal is final; the static helpers and the helpers without a disposal check keep working
    /// afterwards.
    /// </summary>
    public void Dispose()
    {
      SqLiteEntityContext.Dispose();
      _disposed = true;
    }

    protected void CheckIfObjectIsDisposed()
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(GetType().Name);
      }
    }

    #region Transformations-/Formattingmethods
    /// <summary>
    /// Gives 14 digits with no separators: year, month, day, 24-hour hour, minute and second. Null
    /// and DateTime.MinValue give an empty string, which ParseDate in SendCaseTransmission reads
    /// back as DateTime.MinValue.
    /// </summary>
    public string GetFormattedDateTimeString(DateTime? dateTime)
    {
      var dtString = string.Empty;
      if (dateTime.HasValue && dateTime.Value != DateTime.MinValue)
      {
        dtString = string.Format("{0:yyyyMMddHHmmss}", dateTime.Value);
      }
      return dtString;
    }

    #endregion

    #region value-methods from XmlNodes

    /// <summary>
    /// When "RealData" is absent, the "LinkData" text is made absolute against the current
    /// directory, and the outer XML of the linked file's root element is returned instead; if that
    /// file is not found, the result is an empty string.
    /// </summary>
    public string GetStringFromChildNode(XmlNode node, string child)
    {
      CheckIfObjectIsDisposed();
      var result = string.Empty;

      if (node != null)
      {
        var xmlNode = node.SelectSingleNode(child);
        if (xmlNode != null)
        {
          result = xmlNode.InnerText;
        }
        else
        {
          if (child == "RealData")
          {
            var linkData = GetStringFromChildNode(node, "LinkData");
            if (!string.IsNullOrEmpty(linkData))
            {
              var attachmentPathName = Path.GetFullPath(linkData);
              GetTaxDataFromLinkedFile(attachmentPathName, ref result);
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Gets the outer XML of the child node.
    /// </summary>
    protected static string GetInnerXmlFromNode(XmlNode node, string child)
    {
      // Stays empty when the node or the child is missing; this reader has no linked-file
      // fallback.
      var result = string.Empty;

      if (node != null)
      {
        var xmlNode = node.SelectSingleNode(child);
        if (xmlNode != null)
        {
          result = xmlNode.OuterXml;
        }
      }
      return result;
    }

    /// <summary>
    /// Returns InnerXml, which leaves out the child's own tag. An absent "Employees" child is read
    /// from a sibling file: "LSTB_20" in the LinkData path becomes "LSTB_MA20", so "LSTB_2023.xml"
    /// is read as "LSTB_MA2023.xml". A path without that text gives an empty result.
    /// </summary>
    protected string GetInnerXmlFromChildNode(XmlNode node, string child)
    {
      var result = string.Empty;

      if (node != null)
      {
        var xmlNode = node.SelectSingleNode(child);
        if (xmlNode != null)
        {
          result = xmlNode.InnerXml;
        }
        else
        {
          if (child == "RealData")
          {
            var linkData = GetStringFromChildNode(node, "LinkData");
            if (!string.IsNullOrEmpty(linkData))
            {
              var attachmentPathName = Path.GetFullPath(linkData);
              GetTaxDataFromLinkedFile(attachmentPathName, ref result);
            }

          }
          if (child == "Employees")
          {
            if (!string.IsNullOrEmpty(GetStringFromChildNode(node, "LinkData")))
            {
              var attachmentPathName = Path.GetFullPath(GetStringFromChildNode(node, "LinkData"));
              if (attachmentPathName.Contains("LSTB_20"))
              {
                attachmentPathName = attachmentPathName.Replace("LSTB_20", "LSTB_MA20");
                GetTaxDataFromLinkedFile(attachmentPathName, ref result);
              }
            }
            else
            {
              // direktes Holen, wenn es doch mal nodes geben sollte
              xmlNode = node.SelectSingleNode("//" + child);
              // The "//" searches the whole owner document, not only below node, and this branch
              // returns OuterXml, which includes the Employees tag.
              if (xmlNode != null)
              {
                result = xmlNode.OuterXml;
              }
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// True only for non-empty text that matches none of "0", "N" and the trimmed falseToken. The
    /// match is exact and case-sensitive, so with falseToken "F" the text "F" gives false while "n"
    /// and "J" give true. falseToken must not be null, because every token is trimmed.
    /// </summary>
    protected bool GetBoolFromChildNode(XmlNode node, string child, string falseToken)
    {
      var result = false;
      if (node != null)
      {
        var xmlNode = node.SelectSingleNode(child);
        if (xmlNode != null && !string.IsNullOrEmpty(xmlNode.InnerText))
        {
          var falseTokens = new[] { "0", "N", " ", falseToken };
          result = true;
          foreach (var fToken in falseTokens)
          {
            if (xmlNode.InnerText == fToken.Trim()) { result = false; }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Gives -1 when the node or child is missing or the text is not an int, which is the same
    /// result as a stored -1.
    /// </summary>
    protected static int GetLongFromChildNode(XmlNode node, string child)
    {
      var result = -1;
      if (node != null)
      {
        var xmlNode = node.SelectSingleNode(child);
        if (xmlNode != null)
        {
          int value = -1;
          if (int.TryParse(xmlNode.InnerText, out value))
          {
            result = value;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Gets the long from child node.
    /// </summary>
    public int GetLongFromChildNode(XmlNode node, string child, int minVal, int maxVal)
    {
      CheckIfObjectIsDisposed();
      var result = -1;
      var value = GetLongFromChildNode(node, child);
      // Bounds are inclusive: with 1 and 12, "7" gives 7 and "13" gives -1.
      if (value >= minVal && value <= maxVal) { result = value; }
      return result;
    }

    protected DateTime GetDateFromChildNode(XmlNode node, string child)
    {
      var result = DateTime.MinValue;
      if (node != null)
      {
        var xmlNode = node.SelectSingleNode(child);
        if (xmlNode != null)
        {
          result = XmlUtils.GetDateFromString(xmlNode.InnerText);
        }
      }
      return result;
    }

    protected byte[] GetByteArrayFromNode(XmlNode node, string child)
    {
      return (StringUtil.StringToByteArray(GetInnerXmlFromNode(node, child)));
    }

    /// <summary>
    /// Unlike GetByteArrayFromNode, this uses inner XML and gets the RealData and Employees
    /// linked-file fallbacks.
    /// </summary>
    protected byte[] GetByteArrayFromChildNode(XmlNode node, string child)
    {
      return (StringUtil.StringToByteArray(GetInnerXmlFromChildNode(node, child)));
    }

    #endregion

    /// <summary>
    /// Gets the tax data from linked file.
    /// </summary>
    /// <param name="filePathName">Name of the file path.</param>
    /// <param name="outerXml">The outer XML.</param>
    public bool GetTaxDataFromLinkedFile(string filePathName, ref string outerXml)
    {
      CheckIfObjectIsDisposed();
      var success = false;
      // Cleared first, so every failure leaves the caller's string empty.
      outerXml = string.Empty;
      var doc = new XmlDocument();

      // Each of three registry directories is searched starting again from the unchanged
      // filePathName, because the search shortens the path it is given. An empty registry value
      // leaves the path as it is, so the original path itself is then tested.
      var fileName = filePathName;
      var paraValue = RegUtil.GetRegString(@"HKEY_LOCAL_MACHINE\SOFTWARE\Tallatix\Elektronische Steueranmeldung\Verzeichnisse\Daten");
      SearchFileInPathRecursively(paraValue, ref fileName);
      if (!File.Exists(fileName))
      {
        fileName = filePathName;
        paraValue = RegUtil.GetRegString(@"HKEY_LOCAL_MACHINE\SOFTWARE\Tallatix\Tallatix professional\Verzeichnisse\Daten");
        SearchFileInPathRecursively(paraValue, ref fileName);
      }
      if (!File.Exists(fileName))
      {
        fileName = filePathName;
        paraValue = RegUtil.GetRegString(@"HKEY_LOCAL_MACHINE\SOFTWARE\Tallatix\Tallatix professional\Verzeichnisse\Datenbank");
        SearchFileInPathRecursively(paraValue, ref fileName);
      }
      if (File.Exists(fileName))
      {
        filePathName = fileName;
        doc.Load(filePathName);
        var elem = doc.DocumentElement;
        if (elem != null)
        {
          outerXml = elem.OuterXml;
          if (!string.IsNullOrEmpty(outerXml)) { success = true; }
        }
      }
      return success;
    }

    /// <summary>
    /// Tries rootPath combined with dataFile, then drops the leading segment up to the first
    /// backslash and tries again, at most 20 times. An absolute dataFile makes Path.Combine return
    /// it unchanged. With root "D:\r" and "C:\a\x.xml" it tests "C:\a\x.xml", then "D:\r\a\x.xml",
    /// then "D:\r\x.xml". Only a hit replaces dataFile with the found path; otherwise dataFile
    /// stays shortened.
    /// </summary>
    protected static void SearchFileInPathRecursively(string rootPath, ref string dataFile)
    {
      if (string.IsNullOrEmpty(rootPath) || string.IsNullOrEmpty(dataFile)) { return; }

      var foundFile = string.Empty;
      for (var i = 0; i < 20; i++)
      {
        foundFile = Path.Combine(rootPath, dataFile);
        if (File.Exists(foundFile)) { break; }
        var delimiterIndex = dataFile.IndexOf("\\");
        if (delimiterIndex <= 0) { break; }
        delimiterIndex += 1;
        dataFile = dataFile.Substring(delimiterIndex, dataFile.Length - delimiterIndex);
      }
      if (File.Exists(foundFile)) { dataFile = foundFile; }
    }

  }
}
