namespace Valvavel.Components.ElsterConfig.Model
{
    using System;
    using Lannetra.Components.Elster.TransmissionInterfaces;
    using Valvavel.Components.ElsterConfig.Data;
    using Valvavel.Components.ElsterConfig.Provider;

    /// <summary>
    /// Equality uses Identifier and Info and requires the exact same runtime type, so a stick and a
    /// software model with equal fields differ.
    /// </summary>
    internal abstract class CertificateModel
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets the info.
        /// </summary>
        /// <value>The info.</value>
        public ICertificateProperties Info { get; set; }

        /// <summary>
        /// Gets or sets the pin.
        /// </summary>
        /// <value>The pin.</value>
        public string Pin { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((CertificateModel)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 and XOR mixes both fields; null fields contribute 0, and
                // unchecked lets overflow wrap instead of throw.
                return ((this.Identifier != null ? this.Identifier.GetHashCode() : 0) * 397) ^ (this.Info != null ? this.Info.GetHashCode() : 0);
            }
        }

        public override string ToString()
        {
            return this.Identifier;
        }

        protected bool Equals(CertificateModel other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            // Pin is not part of equality, so models differing only in PIN compare equal.
            return string.Equals(this.Identifier, other.Identifier) && object.Equals(this.Info, other.Info);
        }
    }
                
    internal class StickCertificateModel : CertificateModel
    {
        /// <summary>
        /// Gets or sets the file.
        /// </summary>
        /// <value>The file.</value>
        public string File { get; set; }

        /// <summary>
        /// Gets or sets the company.
        /// </summary>
        /// <value>The company.</value>
        public string Company { get; set; }

        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        /// <value>The device.</value>
        public string Device { get; set; }

        public bool IsObsoleteCertificateStick
        {
            // Exact, case-sensitive match against one library file name; a null File throws here.
            get { return this.File.Equals("aetpkss1.dll"); }
        }
    }

    internal class SoftwareCertificateModel : CertificateModel
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Converts the model to a <see cref="HistoryItem"/>.
        /// </summary>
        /// <returns>returns <see cref="HistoryItem"/>.</returns>
        public HistoryItem ToHistoryItem()
        {
            // Only Identifier and Info are carried over; Name and Pin are not.
            return new HistoryItem
                       {
                           Path = this.Identifier,
                           Info = this.Info
                       };
        }
    }
}//namespace Valvavel.Components.ElsterConfig.Model
