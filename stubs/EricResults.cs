// Stand-in for ERiC, the tax authority's native library, and the ELSTER server behind it:
// the result types of a validation or a sending (Lannetra.Components.ElsterInterfaces.V2).
namespace Lannetra.Components.ElsterInterfaces.V2
{
    using System.Collections.Generic;

    /// <summary>What ERiC answers to a validation or a sending.</summary>
    public interface IProcessResult
    {
        /// <summary>0 when the data was accepted.</summary>
        int ErrorCode { get; }

        string ErrorText { get; }

        /// <summary>The processing details (an <see cref="IEricBearbeiteVorgang"/>).</summary>
        object ServerResult { get; }

        /// <summary>The ticket the server gave the sent data; empty when nothing was sent.</summary>
        string TransferTicket { get; }

        /// <summary>The server's answer (ELSTER XML) to a sending; empty for a validation.</summary>
        string ServerAnswer { get; }
    }

    /// <summary>The processing details of one case.</summary>
    public interface IEricBearbeiteVorgang
    {
        /// <summary>An object[] of result items, e.g. <see cref="IFehlerRegelpruefungTyp"/>.</summary>
        object Items();
    }

    /// <summary>One failed rule of the plausibility check.</summary>
    public interface IFehlerRegelpruefungTyp
    {
        string FachlicheFehlerId { get; }

        string Text { get; }
    }

    internal sealed class FehlerRegelpruefung : IFehlerRegelpruefungTyp
    {
        public FehlerRegelpruefung(string id, string text)
        {
            FachlicheFehlerId = id;
            Text = text;
        }

        public string FachlicheFehlerId { get; }

        public string Text { get; }
    }

    internal sealed class EricBearbeiteVorgang : IEricBearbeiteVorgang
    {
        private readonly List<object> _items = new List<object>();

        public void Add(object item)
        {
            _items.Add(item);
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public object Items()
        {
            return _items.ToArray();
        }
    }

    internal sealed class ProcessResult : IProcessResult
    {
        public int ErrorCode { get; set; }

        public string ErrorText { get; set; } = string.Empty;

        public object ServerResult { get; set; }

        public string TransferTicket { get; set; } = string.Empty;

        public string ServerAnswer { get; set; } = string.Empty;
    }
}
