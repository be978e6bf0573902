/*
 * The result of an accepted transmission. WasSuccessful is fixed at true, unlike the failure
 * results, and ElsterInfo is its only data.
 */
namespace Lannetra.Components.Elster.Transmission.Result
{
    using Lannetra.Components.Elster.TransmissionInterfaces;

    /// <summary>The data was sent and accepted.</summary>
    public class TransmissionSuccess : ITransmissionResult
    {
        public string ElsterInfo { get; set; }

        public bool WasSuccessful
        {
            get { return true; }
        }
    }
}
