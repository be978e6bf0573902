// The exceptions of Lannetra.Components.Elster.TransmissionInterfaces.Exceptions, which the ERiC
// wrapper throws and the components catch. They are the maker's own types, not a stand-in; they
// live in this assembly because the ERiC stand-in below the components throws them.
using System;

namespace Lannetra.Components.Elster.TransmissionInterfaces.Exceptions
{
  /// <summary>A failure of ERiC while reading a certificate or transmitting.</summary>
  public class TransmissionException : Exception
  {
    public TransmissionException()
    {
    }

    public TransmissionException(string message) : base(message)
    {
    }

    public TransmissionException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }

  /// <summary>The security device holding the certificate is not connected.</summary>
  public class CertificateNotConnectedException : TransmissionException
  {
    public CertificateNotConnectedException(string message) : base(message)
    {
    }
  }

  /// <summary>The file or device holds no usable certificate.</summary>
  public class CertificateNotValidException : TransmissionException
  {
    public CertificateNotValidException()
    {
    }

    public CertificateNotValidException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
