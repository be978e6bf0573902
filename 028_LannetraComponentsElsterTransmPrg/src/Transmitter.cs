namespace Lannetra.Components.Elster.TransmissionInterfaces
{
    using System.Diagnostics;
    using Tallatix.Elster.DataServer;

    /// <summary>Hands the send list of the central data (Zentrale/SendCase) to the ELSTER transmission program.</summary>
    public static class Transmitter
    {
        /// <summary>
        /// Starts the transmission program with the application, the data path and the help path,
        /// and returns when it has ended. The program reads the cases from the database of the data path.
        /// </summary>
        public static void Transmit(IElsterDataServer dataServer, string elsterExePath, string appId, string dataPath, string htmlPath)
        {
            var arguments = $"/appid:\"{appId}\" /datapath:\"{dataPath}\"";
            if (!string.IsNullOrEmpty(htmlPath))
            {
                arguments += $" /helppath:\"{htmlPath}\"";
            }

            using (var process = Process.Start(new ProcessStartInfo(elsterExePath, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
        }
    }
}
