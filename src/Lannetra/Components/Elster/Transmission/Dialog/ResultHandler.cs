/*
 * Maps a transmission result onto the controller's dialog state. OnResult first keeps any
 * ElsterInfo, then reports success, then routes LSTB protocol failures to one of five LSTB states,
 * and finally turns other failures into a TransmissionFailureModel through Helper.TypeSwitch. At
 * most one controller method is called per result, and none when a failure matches no known type.
 */
namespace Lannetra.Components.Elster.Transmission.Dialog
{
    using Lannetra.Components.Elster.Transmission.Dialog.Model;
    using Lannetra.Components.Elster.Transmission.Result;
    using Lannetra.Components.Elster.TransmissionInterfaces;

    /// <summary>
    /// Provides the logic for handling of transmissions results.
    /// </summary>
    public class ResultHandler
    {
        /// <summary>
        /// The controller handling the view/dialog.
        /// </summary>
        private readonly ITransmissionController _controller;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultHandler"/> class.
        /// </summary>
        /// <param name="controller">The controller handling the view/dialog</param>
        public ResultHandler(ITransmissionController controller)
        {
            this._controller = controller;
        }

        /// <summary>
        /// Gets the Elster information.
        /// </summary>
        /// <value>
        /// The Elster information.
        /// </value>
        public string ElsterInfo
        {
            // Only OnResult sets this, and it holds the last nonempty ElsterInfo seen, so an empty
            // info on a later result keeps the earlier value.
            get; private set;
        }

        /// <summary>
        /// Transmission result handler method.
        /// </summary>
        /// <param name="transmission">Current transmission</param>
        /// <param name="result">result from Preparation or Transmission</param>
        public void OnResult(TransmissionModel transmission, ITransmissionResult result)
        {
            if (!string.IsNullOrEmpty(result.ElsterInfo))
            {
                this.ElsterInfo = result.ElsterInfo;
            }

            // Success is tested before the failure types, so a successful result never reaches the
            // LSTB or generic failure handling.
            if (result.WasSuccessful)
            {
                this._controller.SetSuccess(transmission.AppId);
                return;
            }

            // LSTB protocol failures are split off before the generic handling, because they map
            // to their own controller states instead of a TransmissionFailureModel.
            LstbProtocolFailure lstbResult = result as LstbProtocolFailure;
            if (lstbResult != null)
            {
                this.HandleLstbProtocolFailure(transmission, lstbResult);
                return;
            }

            // The as cast gives null for a result that is not an ITransmissionFailure; null
            // matches no Case in TypeSwitch and there is no Default, so the controller is left
            // unchanged.
            this.HandleFailure(transmission, result as ITransmissionFailure);
        }

        /// <summary>
        /// Handles LSTB transmission results.
        /// </summary>
        /// <param name="transmission">Current transmission</param>
        /// <param name="result">result of type Failure</param>
        private void HandleLstbProtocolFailure(TransmissionModel transmission, LstbProtocolFailure result)
        {
            // The long-lasting check comes before ProtocolPendingFailure, so a result that is both
            // gets the long-lasting state, which is also the only one given the transfer ticket
            // and supply date.
            if (result is ProtocolPendingFailureLongLasting)
            {
                this._controller.SetLstbProtocolPendingLongLasting(transmission.AppId, transmission.TransferTicket, transmission.DateSupplied);
                return;
            }

            if (result is ProtocolPendingFailure)
            {
                // The plain pending state passes only the AppId.
                this._controller.SetLstbProtocolPending(transmission.AppId);
                return;
            }

            // Among the LSTB states only this one passes the failure's ErrorMessage on to the
            // controller.
            if (result is ProtocolDifferentCertificateFailure)
            {
                this._controller.SetLstbProtocolDifferentCertificate(transmission.AppId, result.ErrorMessage);
                return;
            }

            if (result is ProtocolPartiallyAcceptedFailure)
            {
                this._controller.SetLstbProtocolPartiallyAccepted(transmission.AppId);
                return;
            }

            // Any other LstbProtocolFailure is reported as rejected.
            this._controller.SetLstbProtocolRejected(transmission.AppId);
        }

        /// <summary>
        /// Handles all other (none LSTB) transmissions results.
        /// </summary>
        /// <param name="transmission">Current transmission</param>
        /// <param name="result">result of type TransmissionFailure</param>
        private void HandleFailure(TransmissionModel transmission, ITransmissionFailure result)
        {
            // Switch runs only the first Case whose type matches, so the order
            // PlausibilityFailure, XmlDataFailure, TransmissionFailure decides which branch a
            // failure deriving from several of them takes.
            Helper.TypeSwitch.On(result)
                .Case<PlausibilityFailure>(r => this._controller.SetFailure(new TransmissionFailureModel
                {
                    ErrorCode = r.ErrorCode,
                    ErrorSubcode = r.ErrorSubcode,
                    ErrorMessage = r.ErrorMessage,
                    Explanation = r.Explanation,
                    Workaround = r.Workaround,
                    AdditionalInfo = r.AdditionalInfo,
                    SuppressErrorMessage = r.SuppressErrorMessage,
                    InfoIsGiven = r.InfoIsGiven,
                    AppId = transmission.AppId
                }))
                .Case<XmlDataFailure>(r => this._controller.SetFailure(new TransmissionFailureModel
                {
                    ErrorCode = r.ErrorCode,
                    ErrorSubcode = r.ErrorSubcode,
                    ErrorMessage = r.ErrorMessage,
                    Explanation = r.Explanation,
                    Workaround = r.Workaround,
                    AdditionalInfo = r.AdditionalInfo,
                    SuppressErrorMessage = r.SuppressErrorMessage,
                    InfoIsGiven = r.InfoIsGiven,
                    AppId = transmission.AppId
                }))
                .Case<TransmissionFailure>(r =>
                {
                    // IsRepeatable is read from the ITransmissionFailure, not from r; for a
                    // repeatable failure the model also gets Repeat = true, which every other
                    // branch leaves at its default.
                    if (result.IsRepeatable)
                    {
                        this._controller.SetFailure(new TransmissionFailureModel
                        {
                            ErrorCode = r.ErrorCode,
                            ErrorSubcode = r.ErrorSubcode,
                            ErrorMessage = r.ErrorMessage,
                            Explanation = r.Explanation,
                            Workaround = r.Workaround,
                            AdditionalInfo = r.AdditionalInfo,
                            SuppressErrorMessage = r.SuppressErrorMessage,
                            InfoIsGiven = r.InfoIsGiven,
                            Repeat = true,
                            AppId = transmission.AppId
                        });
                    }
                    else
                    {
                        // Same fields as the repeatable case, without Repeat.
                        this._controller.SetFailure(new TransmissionFailureModel
                        {
                            ErrorCode = r.ErrorCode,
                            ErrorSubcode = r.ErrorSubcode,
                            ErrorMessage = r.ErrorMessage,
                            Explanation = r.Explanation,
                            Workaround = r.Workaround,
                            AdditionalInfo = r.AdditionalInfo,
                            SuppressErrorMessage = r.SuppressErrorMessage,
                            InfoIsGiven = r.InfoIsGiven,
                            AppId = transmission.AppId
                        });
                    }
                });
        }
    }
}
