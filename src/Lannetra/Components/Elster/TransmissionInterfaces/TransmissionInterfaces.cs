namespace Lannetra.Components.Elster.TransmissionInterfaces
{
    using System;
    using Lannetra.Components.Elster.Transmission.Dialog.Model;

    /// <summary>
    /// Kinds of transmission the dialog knows.
    /// </summary>
    public enum SendCaseType
    {
        Uvax,
        Lstax,
        Lstb,
        ZmLstb,
        Dfv,
        Zm,
        Bilanz,
        Eür,
        ElsterArbeitnehmerAnmeldung,
        ElsterArbeitnehmerAbmeldung,
        ElsterArbeitnehmerUmmeldung,
        ElsterAbholungMitteilungen,
        ElsterAbholungAenderungsliste,
        Ust
    }

    /// <summary>
    /// Progress steps reported by the transmission engine.
    /// </summary>
    public enum TransmissionStep
    {
        Preparation,
        TransmissionToOutbox,
        Completed
    }

    /// <summary>
    /// Steps of a data retrieval, in the order they run. The first member is the default a
    /// retrieval starts with when no step is set.
    /// </summary>
    public enum TransmissionStepDataRetrieval
    {
        RequestOfIdList,
        DataRequest,
        Confirmation,
        PreparationDataServer
    }

    /// <summary>
    /// How a taxable period is written.
    /// </summary>
    public enum TaxablePeriodType
    {
        Year,
        FullDate
    }

    /// <summary>
    /// The taxable period of a transmitted case.
    /// </summary>
    public interface ITaxablePeriodDetails
    {
        string ToString(TaxablePeriodType periodType);
    }

    /// <summary>
    /// The result of a preparation or a transmission.
    /// </summary>
    public interface ITransmissionResult
    {
        string ElsterInfo { get; }

        bool WasSuccessful { get; }
    }

    /// <summary>
    /// A failed transmission.
    /// </summary>
    public interface ITransmissionFailure : ITransmissionResult
    {
        bool IsRepeatable { get; }
    }

    /// <summary>
    /// The view/dialog that shows a transmission's progress and end state.
    /// </summary>
    public interface ITransmissionController
    {
        void SetStepToTransmission();

        void SetTransmissionStepDataRetrieval(TransmissionStepDataRetrieval step);

        void SetSuccess(string appId);

        void SetLstbProtocolPendingLongLasting(string appId, string transferTicket, DateTime dateSupplied);

        void SetLstbProtocolPending(string appId);

        void SetLstbProtocolDifferentCertificate(string appId, string errorMessage);

        void SetLstbProtocolPartiallyAccepted(string appId);

        void SetLstbProtocolRejected(string appId);

        void SetFailure(TransmissionFailureModel failure);
    }
}
