namespace Valvavel.Components.ElsterControl20.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>The texts of the ELSTER-Zentrale controls (Resources.resx).</summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Valvavel.Components.ElsterControl20.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>The caption of the send button in Lohn+Gehalt, where it also sends the wage tax certificates.</summary>
        internal static string TextSendButtonForLG => ResourceManager.GetString("TextSendButtonForLG", Culture);
    }
}
