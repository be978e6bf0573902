using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Lannetra.Components.EricWrapper;

namespace Lannetra.Components.Elster.TransmissionInterfaces
{
  /// <summary>
  /// The kind of signing certificate. The value is stored as a number in the configuration
  /// (SignaturType) and is the id in PKCS_11DLL.xml minus one; names of one kind share a value.
  /// </summary>
  public enum CertificateType
  {
    Software = 0,
    SoftwarePse = Software,
    Stick = 1,
    Personal = Stick
  }

  /// <summary>Whom the certificate was registered for at ELSTER.</summary>
  public enum CertificateRegisterType
  {
    Individual,
    Organization,
    Other
  }

  /// <summary>Where today lies in a certificate's validity: well before, within two months before or after its end.</summary>
  public enum CertificateValidationDateState
  {
    Ok = 0,
    Valid = Ok,
    WillExpire = 1,
    WarningRange = WillExpire,
    Expired = 2
  }

  /// <summary>The properties of a signing certificate that are kept with the configuration and the cases.</summary>
  public interface ICertificateProperties
  {
    DateTime ValidTo { get; }

    CertificateRegisterType RegisterType { get; }

    /// <summary>The text form, "Name=value" pairs joined by ';' with '\' and ';' escaped by '\'.</summary>
    string EscapedProperties { get; }
  }

  public class CertificateProperties : ICertificateProperties
  {
    private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

    private readonly SortedDictionary<string, string> _values;

    private CertificateProperties(SortedDictionary<string, string> values)
    {
      _values = values;
    }

    public DateTime ValidTo => ParseDate(Get("ValidTo"));

    public CertificateRegisterType RegisterType
    {
      get
      {
        CertificateRegisterType type;
        return Enum.TryParse(Get("RegisterType"), out type) ? type : CertificateRegisterType.Other;
      }
    }

    public string EscapedProperties => string.Join(";", _values.Select(p => p.Key + "=" + Escape(p.Value)));

    /// <summary>The properties ERiC read from a certificate.</summary>
    public static ICertificateProperties Create(KeyStoreCertificateProperties properties)
    {
      var values = new SortedDictionary<string, string>(StringComparer.Ordinal)
      {
        { "Subject", properties.Subject ?? string.Empty },
        { "Issuer", properties.Issuer ?? string.Empty },
        { "SerialNumber", properties.SerialNumber ?? string.Empty },
        { "ValidFrom", properties.ValidFrom.ToString(DateFormat, CultureInfo.InvariantCulture) },
        { "ValidTo", properties.ValidTo.ToString(DateFormat, CultureInfo.InvariantCulture) },
        { "RegisterType", RegisterTypeOf(properties.Subject).ToString() }
      };
      return new CertificateProperties(values);
    }

    /// <summary>
    /// Reads the text form; with isEscaped false the values are taken as they stand. An empty text
    /// gives null (no properties known).
    /// </summary>
    public static ICertificateProperties Create(string properties, bool isEscaped)
    {
      if (string.IsNullOrWhiteSpace(properties))
      {
        return null;
      }

      var values = new SortedDictionary<string, string>(StringComparer.Ordinal);
      foreach (var pair in isEscaped ? SplitEscaped(properties) : properties.Split(';').ToList())
      {
        var separator = pair.IndexOf('=');
        if (separator > 0)
        {
          values[pair.Substring(0, separator)] = pair.Substring(separator + 1);
        }
      }

      return new CertificateProperties(values);
    }

    public static bool AreEqual(CertificateProperties first, ICertificateProperties second)
    {
      return first != null && first.Equals(second);
    }

    public override bool Equals(object obj)
    {
      var other = obj as ICertificateProperties;
      return other != null && string.Equals(EscapedProperties, other.EscapedProperties, StringComparison.Ordinal);
    }

    public override int GetHashCode()
    {
      return StringComparer.Ordinal.GetHashCode(EscapedProperties);
    }

    private static CertificateRegisterType RegisterTypeOf(string subject)
    {
      // A certificate issued to an organisation names it (O=) in its subject, a personal one only
      // the holder's name (CN=).
      var names = (subject ?? string.Empty).Split(',').Select(p => p.Trim().Split('=')[0].Trim().ToUpperInvariant()).ToList();
      if (names.Contains("O"))
      {
        return CertificateRegisterType.Organization;
      }

      return names.Contains("CN") ? CertificateRegisterType.Individual : CertificateRegisterType.Other;
    }

    private string Get(string name)
    {
      string value;
      return _values.TryGetValue(name, out value) ? value : string.Empty;
    }

    private static DateTime ParseDate(string text)
    {
      DateTime date;
      return DateTime.TryParseExact(text, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.MinValue;
    }

    private static string Escape(string value)
    {
      return value.Replace("\\", "\\\\").Replace(";", "\\;");
    }

    private static List<string> SplitEscaped(string text)
    {
      var parts = new List<string>();
      var current = new StringBuilder();
      for (var i = 0; i < text.Length; i++)
      {
        if (text[i] == '\\' && i + 1 < text.Length)
        {
          current.Append(text[++i]);
        }
        else if (text[i] == ';')
        {
          parts.Add(current.ToString());
          current.Clear();
        }
        else
        {
          current.Append(text[i]);
        }
      }

      parts.Add(current.ToString());
      return parts;
    }
  }
}
