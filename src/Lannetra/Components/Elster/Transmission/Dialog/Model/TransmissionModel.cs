/*
 * Plain data passed from a transmission to the dialog's controller: the identity of the sent case
 * and, for a failure, its error text and hints.
 */
namespace Lannetra.Components.Elster.Transmission.Dialog.Model
{
    using System;

    /// <summary>
    /// The transmission the dialog shows.
    /// </summary>
    public class TransmissionModel
    {
        public string AppId { get; set; }

        public string TransferTicket { get; set; }

        public DateTime DateSupplied { get; set; }
    }

    /// <summary>
    /// What the dialog shows of a failed transmission.
    /// </summary>
    public class TransmissionFailureModel
    {
        public int ErrorCode { get; set; }

        public int ErrorSubcode { get; set; }

        public string ErrorMessage { get; set; }

        public string Explanation { get; set; }

        public string Workaround { get; set; }

        public string AdditionalInfo { get; set; }

        public bool SuppressErrorMessage { get; set; }

        public bool InfoIsGiven { get; set; }

        /// <summary>
        /// When this is true, TransmissionForm appends a request to send again.
        /// </summary>
        public bool Repeat { get; set; }

        public string AppId { get; set; }
    }
}
