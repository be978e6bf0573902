namespace Lannetra.Components.Elster.Transmission.Result
{
    using Lannetra.Components.Elster.TransmissionInterfaces;

    /// <summary>
    /// Common fields of a failed preparation or transmission.
    /// </summary>
    public abstract class FailureResult : ITransmissionFailure
    {
        public string ElsterInfo { get; set; }

        public bool WasSuccessful
        {
            get { return false; }
        }

        public bool IsRepeatable { get; set; }

        public int ErrorCode { get; set; }

        public int ErrorSubcode { get; set; }

        public string ErrorMessage { get; set; }

        public string Explanation { get; set; }

        public string Workaround { get; set; }

        public string AdditionalInfo { get; set; }

        public bool SuppressErrorMessage { get; set; }

        public bool InfoIsGiven { get; set; }
    }

    /// <summary>
    /// The data failed the plausibility check.
    /// </summary>
    public class PlausibilityFailure : FailureResult
    {
    }

    /// <summary>
    /// The data is no usable XML.
    /// </summary>
    public class XmlDataFailure : FailureResult
    {
    }

    /// <summary>
    /// The sending itself failed.
    /// </summary>
    public class TransmissionFailure : FailureResult
    {
    }

    /// <summary>
    /// The protocol of an annual payroll certificate (LStB) reports no full acceptance; a plain
    /// instance means rejected.
    /// </summary>
    public class LstbProtocolFailure : ITransmissionResult
    {
        public string ElsterInfo { get; set; }

        public bool WasSuccessful
        {
            get { return false; }
        }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// The LStB protocol is not there yet.
    /// </summary>
    public class ProtocolPendingFailure : LstbProtocolFailure
    {
    }

    /// <summary>
    /// The LStB protocol is not there yet and has been missing for long.
    /// </summary>
    public class ProtocolPendingFailureLongLasting : ProtocolPendingFailure
    {
    }

    /// <summary>
    /// The LStB protocol can only be fetched with another certificate.
    /// </summary>
    public class ProtocolDifferentCertificateFailure : LstbProtocolFailure
    {
    }

    /// <summary>
    /// The LStB protocol accepts only part of the certificates.
    /// </summary>
    public class ProtocolPartiallyAcceptedFailure : LstbProtocolFailure
    {
    }
}
