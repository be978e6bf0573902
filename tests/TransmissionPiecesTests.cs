/*
 * ProgressHandler and ResultHandler are checked against Controller, a recording
 * ITransmissionController that appends one string per call. Progress builds a ProgressHandler for
 * a send case type, feeds it a sequence of transmission steps and returns what it told the
 * controller. The result tests pass the shared Transmission model with different results and
 * compare the recorded calls, or the last failure model, with the expected dialog states.
 */
using System;
using System.Collections.Generic;
using Lannetra.Components.Elster.Transmission.Dialog;
using Lannetra.Components.Elster.Transmission.Dialog.Model;
using Lannetra.Components.Elster.Transmission.Result;
using Lannetra.Components.Elster.TransmissionInterfaces;
using Xunit;

public class TransmissionPiecesTests
{
    /// <summary>Records what the handlers tell the dialog.</summary>
    private sealed class Controller : ITransmissionController
    {
        /// <summary>
        /// Calls are kept in order. Failure keeps only the latest failure model, so a test must
        /// copy it before passing the next result.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public TransmissionFailureModel Failure;

        public void SetStepToTransmission() => Calls.Add("transmission");
        public void SetTransmissionStepDataRetrieval(TransmissionStepDataRetrieval step) => Calls.Add(step.ToString());
        public void SetSuccess(string appId) => Calls.Add("success " + appId);
        /// <summary>
        /// Only the ticket and the year of DateSupplied are recorded; with Transmission this gives
        /// "long et42 2024".
        /// </summary>
        public void SetLstbProtocolPendingLongLasting(string appId, string transferTicket, DateTime dateSupplied) => Calls.Add("long " + transferTicket + " " + dateSupplied.Year);
        public void SetLstbProtocolPending(string appId) => Calls.Add("pending");
        public void SetLstbProtocolDifferentCertificate(string appId, string errorMessage) => Calls.Add("certificate " + errorMessage);
        public void SetLstbProtocolPartiallyAccepted(string appId) => Calls.Add("partially");
        public void SetLstbProtocolRejected(string appId) => Calls.Add("rejected");
        public void SetFailure(TransmissionFailureModel failure)
        {
            Failure = failure;
            Calls.Add("failure");
        }
    }

    /// <summary>
    /// A result that always reports success and carries a settable ElsterInfo.
    /// </summary>
    private sealed class Success : ITransmissionResult
    {
        public string ElsterInfo { get; set; }
        public bool WasSuccessful => true;
    }

    /// <summary>
    /// Shared by the result tests; AppId "LG" and ticket "et42" reappear in the expected strings.
    /// </summary>
    private static readonly TransmissionModel Transmission = new TransmissionModel { AppId = "LG", TransferTicket = "et42", DateSupplied = new DateTime(2024, 2, 1) };

    private static List<string> Progress(SendCaseType type, params TransmissionStep[] steps)
    {
        var controller = new Controller();
        var handler = new ProgressHandler(controller, type);
        // Steps reach OnProgress in the given order.
        Array.ForEach(steps, handler.OnProgress);
        return controller.Calls;
    }

    [Fact]
    public void StandardSendingShowsOnlyTheStepToTheOutbox()
    {
        // Three steps produce a single "transmission" call for Uvax.
        Assert.Equal(new[] { "transmission" }, Progress(SendCaseType.Uvax, TransmissionStep.Preparation, TransmissionStep.TransmissionToOutbox, TransmissionStep.Completed));
    }

    [Fact]
    public void RetrievalOfMessagesWalksIdListDataRequestConfirmationAndStaysThere()
    {
        var p = TransmissionStep.Preparation;
        var c = TransmissionStep.Completed;
        // Four Preparation/Completed pairs give four retrieval steps, and the fourth repeats
        // Confirmation.
        Assert.Equal(new[] { "RequestOfIdList", "DataRequest", "Confirmation", "Confirmation" }, Progress(SendCaseType.ElsterAbholungMitteilungen, p, c, p, c, p, c, p, c));
    }

    [Fact]
    public void ChangeListRetrievalStartsAtConfirmation()
    {
        Assert.Equal(new[] { "Confirmation" }, Progress(SendCaseType.ElsterAbholungAenderungsliste, TransmissionStep.Preparation, TransmissionStep.Completed));
    }

    [Fact]
    public void LstbRetrievalStartsAtTheIdListNotAtTheHiddenPreparationStep()
    {
        // Preparation, Completed, Preparation give just two calls, starting at RequestOfIdList.
        Assert.Equal(new[] { "RequestOfIdList", "DataRequest" }, Progress(SendCaseType.ZmLstb, TransmissionStep.Preparation, TransmissionStep.Completed, TransmissionStep.Preparation));
    }

    [Fact]
    public void SuccessIsReportedAndTheLastElsterInfoKept()
    {
        var controller = new Controller();
        var handler = new ResultHandler(controller);
        handler.OnResult(Transmission, new Success { ElsterInfo = "Hinweis" });
        handler.OnResult(Transmission, new Success { ElsterInfo = "" });

        Assert.Equal(new[] { "success LG", "success LG" }, controller.Calls);
        // The later empty ElsterInfo does not replace "Hinweis".
        Assert.Equal("Hinweis", handler.ElsterInfo);
    }

    [Fact]
    public void LstbProtocolStatesMapToTheirDialogStates()
    {
        var controller = new Controller();
        var handler = new ResultHandler(controller);
        handler.OnResult(Transmission, new ProtocolPendingFailureLongLasting());
        handler.OnResult(Transmission, new ProtocolPendingFailure());
        handler.OnResult(Transmission, new ProtocolDifferentCertificateFailure { ErrorMessage = "anderes Zertifikat" });
        handler.OnResult(Transmission, new ProtocolPartiallyAcceptedFailure());
        handler.OnResult(Transmission, new LstbProtocolFailure());

        Assert.Equal(new[] { "long et42 2024", "pending", "certificate anderes Zertifikat", "partially", "rejected" }, controller.Calls);
    }

    [Fact]
    public void OnlyARepeatableTransmissionFailureOffersARetry()
    {
        var controller = new Controller();
        var handler = new ResultHandler(controller);
        handler.OnResult(Transmission, new TransmissionFailure { IsRepeatable = true, ErrorCode = 610301200, ErrorMessage = "Server nicht erreichbar" });
        // Copied here because the next failure replaces controller.Failure.
        var transmission = controller.Failure;
        handler.OnResult(Transmission, new PlausibilityFailure { IsRepeatable = true, ErrorCode = 610001002, Explanation = "Steuernummer fehlt" });

        Assert.True(transmission.Repeat);
        Assert.Equal(610301200, transmission.ErrorCode);
        Assert.Equal("Server nicht erreichbar", transmission.ErrorMessage);
        // The plausibility failure is marked repeatable, yet its model offers no retry; its AppId
        // comes from Transmission.
        Assert.False(controller.Failure.Repeat);
        Assert.Equal("Steuernummer fehlt", controller.Failure.Explanation);
        Assert.Equal("LG", controller.Failure.AppId);
    }
}
