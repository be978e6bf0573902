namespace Valvavel.Components.ElsterControl20
{
    using System;

    /// <summary>
    /// The host products of the ELSTER components. Declared in the namespace of its users, so it
    /// wins over System.ApplicationId, which every user file also imports with "using System".
    /// </summary>
    public enum ApplicationId
    {
        /// <summary>Lohn+Gehalt ("LG").</summary>
        LOHN_GEHALT,

        /// <summary>Buchhaltung ("BH").</summary>
        BUCHHALTUNG,

        /// <summary>büro easy ("QB").</summary>
        BUERO_EASY,

        /// <summary>Finanzmanager ("QW").</summary>
        FINANZMANAGER,

        /// <summary>Tallatix ReadyTax ("RT").</summary>
        TALLATIX_READYTAX
    }

    public static class ApplicationIdExtensions
    {
        /// <summary>The short id the host passes as AppId ("LG", "BH", "QB", "QW", "RT").</summary>
        public static string GetBridgeIdentifier(this ApplicationId applicationId)
        {
            switch (applicationId)
            {
                case ApplicationId.LOHN_GEHALT:
                    return "LG";
                case ApplicationId.BUCHHALTUNG:
                    return "BH";
                case ApplicationId.BUERO_EASY:
                    return "QB";
                case ApplicationId.FINANZMANAGER:
                    return "QW";
                case ApplicationId.TALLATIX_READYTAX:
                    return "RT";
                default:
                    throw new ArgumentOutOfRangeException(nameof(applicationId));
            }
        }
    }
}
