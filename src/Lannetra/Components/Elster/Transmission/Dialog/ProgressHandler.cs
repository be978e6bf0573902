namespace Lannetra.Components.Elster.Transmission.Dialog
{
    using System;
    using System.Globalization;
    using Lannetra.Components.Elster.TransmissionInterfaces;

    /// <summary>
    /// Provides the logic for progress handling during presentation of a transmission.
    /// </summary>
    internal class ProgressHandler
    {
        /// <summary>
        /// The controller handling the view/dialog.
        /// </summary>
        private readonly ITransmissionController _controller;

        /// <summary>
        /// Current step in data retrieval.
        /// </summary>
        private TransmissionStepDataRetrieval _dataRetrievalStep;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressHandler"/> class.
        /// </summary>
        /// <param name="controller">The controller handling the view/dialog</param>
        /// <param name="sendCaseType">Type to be transmitted</param>
        public ProgressHandler(ITransmissionController controller, SendCaseType sendCaseType)
        {
            this._controller = controller;

            // Both retrieval kinds use the step based progress, but the first walks all steps
            // starting at the ID list, while the change list starts and stays at Confirmation.
            if (sendCaseType == SendCaseType.ElsterAbholungMitteilungen)
            {
                this._dataRetrievalStep = TransmissionStepDataRetrieval.RequestOfIdList;
                this.OnProgress = this.OnDataRetrievalProgress;
            }
            else if (sendCaseType == SendCaseType.ElsterAbholungAenderungsliste)
            {
                this._dataRetrievalStep = TransmissionStepDataRetrieval.Confirmation;
                this.OnProgress = this.OnDataRetrievalProgress;
            }
            else if (sendCaseType == SendCaseType.ZmLstb)
            {
                // ZmLstb leaves the step at the enum default, so it advances from whatever value
                // that is.
                this.OnProgress = this.OnDataRetrievalProgress;
            }
            else
            {
                // All other types only react to the step that hands data to the outbox.
                this.OnProgress = this.OnStandardProgress;
            }

            // The step TransmissionStepDataRetrieval.PreparationDataServer is omitted. The step should not be displayed,
            // because we don't know whether it will be needed.
        }

        /// <summary>
        /// Gets the progress handler callback.
        /// </summary>
        public Action<TransmissionStep> OnProgress { get; private set; }

        /// <summary>
        /// The handling for standard progress (all transmissions which are not data retrieval).
        /// </summary>
        /// <param name="currentStep">current step</param>
        private void OnStandardProgress(TransmissionStep currentStep)
        {
            if (currentStep == TransmissionStep.TransmissionToOutbox)
            {
                this._controller.SetStepToTransmission();
            }
        }

        /// <summary>
        /// The handling for data retrieval progress (Update, Alteration transmission).
        /// </summary>
        /// <param name="currentStep">current step</param>
        private void OnDataRetrievalProgress(TransmissionStep currentStep)
        {
            switch (currentStep)
            {
                case TransmissionStep.Preparation:
                        // Each Preparation event reports the current retrieval step, so the
                        // controller sees the step before it is carried out.
                        this._controller.SetTransmissionStepDataRetrieval(this._dataRetrievalStep);
                    break;
                case TransmissionStep.Completed:
                    // Confirmation is the final step; advancing from it would throw in
                    // SetNextDataRetrievalStep, so completion there is ignored.
                    if (this._dataRetrievalStep != TransmissionStepDataRetrieval.Confirmation)
                    {
                        this.SetNextDataRetrievalStep();
                    }

                    break;
            }
        }

        /// <summary>
        /// Sets the next step for a data retrieval transmission.RequestOfIdList --> DataRequest  --> Confirmation
        /// </summary>
        private void SetNextDataRetrievalStep()
        {
            // Order is fixed: RequestOfIdList, then DataRequest, then Confirmation. Any other
            // current value throws.
            switch (this._dataRetrievalStep)
            {
                case TransmissionStepDataRetrieval.RequestOfIdList:
                    this._dataRetrievalStep = TransmissionStepDataRetrieval.DataRequest;
                    break;
                case TransmissionStepDataRetrieval.DataRequest:
                    this._dataRetrievalStep = TransmissionStepDataRetrieval.Confirmation;
                    break;
                case TransmissionStepDataRetrieval.Confirmation:
                    throw new ArgumentException(
                        string.Format(CultureInfo.InvariantCulture,
                        "{0} is not valid at this point",
                        this._dataRetrievalStep.ToString()));
                default:
                    throw new ArgumentOutOfRangeException("_dataRetrievalStep", this._dataRetrievalStep, null);
            }
        }
    }
}
