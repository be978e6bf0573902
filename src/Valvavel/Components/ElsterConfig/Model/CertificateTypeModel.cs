using System;
using Lannetra.Components.Elster.TransmissionInterfaces;

namespace Valvavel.Components.ElsterConfig.Model
{
    /// <summary>
    /// Pairs a certificate type with the German display name shown for it; ToString returns that
    /// name so list controls can show it directly.
    /// </summary>
    public class CertificateTypeModel
    {
        public CertificateType TypeId { get; set; }
        public string Name
        {
            get
            {
                switch (TypeId)
                {
                    case CertificateType.Software:
                        return "ELSTER-Basis (Software-Zertifikat)";
                    case CertificateType.Stick:
                        return "ELSTER-Spezial (Sicherheitsstick)";
                    default:
                        // Any type other than Software or Stick has no display name, so reading
                        // Name or calling ToString throws.
                        throw new ArgumentOutOfRangeException();
                }

            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
