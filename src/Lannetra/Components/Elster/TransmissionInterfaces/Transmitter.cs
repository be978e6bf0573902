using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Tallatix.Elster.DataServer;

namespace Lannetra.Components.Elster.TransmissionInterfaces
{
    /// <summary>Hands the send list of the central data (Zentrale/SendCase) to the ELSTER transmission program.</summary>
    public static class Transmitter
    {
        /// <summary>
        /// Starts the transmission program for the application and data path and returns when it
        /// has ended; the program reads the cases to send from the database of the data path.
        /// </summary>
        public static void Transmit(IElsterDataServer dataServer, string elsterExePath, string appId, string dataPath, string htmlPath)
        {
            if (!File.Exists(elsterExePath))
            {
                MessageBox.Show("Das ELSTER-Übertragungsprogramm wurde nicht gefunden:\n" + elsterExePath, "ELSTER", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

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
