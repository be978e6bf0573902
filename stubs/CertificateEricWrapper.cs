// Stands in for ERiC's certificate access (Lannetra.Components.EricWrapper over the tax
// authority's native library): a software certificate (.pfx) is opened with its PIN through
// X509Certificate2, which gives the PIN check and the certificate's properties; a security stick
// is a device that no PKCS#11 driver here can reach, so it is always reported as not connected.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Lannetra.Components.Elster.TransmissionInterfaces.Exceptions;

namespace Lannetra.Components.EricWrapper
{
  /// <summary>A certificate ERiC signs with.</summary>
  public abstract class Certificate
  {
    internal abstract KeyStoreCredentials Open();
  }

  /// <summary>A software certificate: a PKCS#12 file and its PIN.</summary>
  public class SoftwareCertificate : Certificate
  {
    private readonly string _path;
    private readonly string _pin;

    public SoftwareCertificate(string path, string pin)
    {
      _path = path;
      _pin = pin;
    }

    internal override KeyStoreCredentials Open()
    {
      if (!File.Exists(_path))
      {
        throw new TransmissionException("Zertifikatsdatei nicht gefunden: " + _path);
      }

      try
      {
        using (var certificate = new X509Certificate2(_path, _pin ?? string.Empty))
        {
          return new KeyStoreCredentials(true, new KeyStoreCertificateProperties(certificate));
        }
      }
      catch (CryptographicException ex)
      {
        // A PKCS#12 file that does not open with this PIN: the PIN is wrong. Anything else is
        // no certificate file at all.
        if (!IsPkcs12(File.ReadAllBytes(_path)))
        {
          throw new CertificateNotValidException("Keine Zertifikatsdatei: " + _path, ex);
        }

        return new KeyStoreCredentials(false, null);
      }
    }

    private static bool IsPkcs12(byte[] data)
    {
      // PFX ::= SEQUENCE { version INTEGER (3), authSafe ContentInfo, macData MacData OPTIONAL }
      if (data.Length < 8 || data[0] != 0x30)
      {
        return false;
      }

      var index = 2;
      if ((data[1] & 0x80) != 0)
      {
        index += data[1] & 0x7F;
      }

      return index + 2 < data.Length && data[index] == 0x02 && data[index + 1] == 0x01 && data[index + 2] == 0x03;
    }
  }

  /// <summary>A certificate on a security stick, reached through its PKCS#11 driver file.</summary>
  public class StickCertificate : Certificate
  {
    private readonly string _device;
    private readonly string _file;

    public StickCertificate(string device, string file) : this(device, file, null)
    {
    }

    public StickCertificate(string device, string file, string pin)
    {
      _device = device;
      _file = file;
    }

    internal override KeyStoreCredentials Open()
    {
      throw new CertificateNotConnectedException("Kein Sicherheitsstick angeschlossen: " + _device + " (" + _file + ")");
    }
  }

  /// <summary>Opens a certificate's key store; Credentials tell whether the PIN opened it and what it holds.</summary>
  public sealed class KeyStoreHandler : IDisposable
  {
    public KeyStoreHandler(Certificate certificate)
    {
      Credentials = certificate.Open();
    }

    public KeyStoreCredentials Credentials { get; }

    public void Dispose()
    {
    }
  }

  public sealed class KeyStoreCredentials
  {
    internal KeyStoreCredentials(bool pinIsValid, KeyStoreCertificateProperties properties)
    {
      PinIsValid = pinIsValid;
      Properties = properties;
    }

    public bool PinIsValid { get; }

    /// <summary>The certificate's properties; null when the PIN did not open the store.</summary>
    public KeyStoreCertificateProperties Properties { get; }
  }

  /// <summary>What ERiC reports about a signing certificate.</summary>
  public sealed class KeyStoreCertificateProperties
  {
    internal KeyStoreCertificateProperties(X509Certificate2 certificate)
    {
      Subject = certificate.Subject;
      Issuer = certificate.Issuer;
      SerialNumber = certificate.SerialNumber;
      ValidFrom = certificate.NotBefore;
      ValidTo = certificate.NotAfter;
    }

    public string Subject { get; }

    public string Issuer { get; }

    public string SerialNumber { get; }

    public DateTime ValidFrom { get; }

    public DateTime ValidTo { get; }
  }
}
