/*
 * Entry point for sending queued cases. It reads the app id and data path from the command line,
 * opens the database, gets a certificate if the settings ask for one, and runs the transmission
 * window until it is closed. It returns -1 when the database cannot be opened or the PIN dialog is
 * cancelled, and 0 otherwise.
 */
namespace Lannetra.Components.Elster.Transmission.Dialog
{
    using System.Globalization;
    using System.Windows.Forms;
    using Lannetra.Components.ElsterUtilities;
    using Lannetra.Components.EricWrapper;
    using Tallatix.Elster.DataServer.Provider;

    /// <summary>
    /// The transmission program LxElster.exe: /appid /datapath /helppath. Sends the tax cases of
    /// the send list in the database of the data path, signed where the signing settings say so.
    /// </summary>
    public static class TransmissionProgram
    {
        public static int Run(string commandLine)
        {
            string appId = string.Empty, dataPath = string.Empty;
            foreach (var flag in new CommandLineParser(commandLine).Flags)
            {
                // Options match case-insensitively. Any other option, such as helppath, is
                // ignored, and a missing option leaves an empty string.
                switch (flag.Option.ToLower(CultureInfo.InvariantCulture))
                {
                    case "appid":
                        appId = flag.Argument;
                        break;
                    case "datapath":
                        dataPath = flag.Argument;
                        break;
                }
            }

            using (var dataServer = DataServerProvider.GetInitializedDataServer(dataPath, appId))
            {
                if (dataServer == null)
                {
                    MessageBox.Show("Die ELSTER-Datenbank im Datenpfad kann nicht geöffnet werden:\n" + dataPath, "ELSTER", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return -1;
                }

                Certificate certificate = null;
                var config = ConfigDataProvider.Create(dataServer);
                if (config.IsCertificateUsed)
                {
                    certificate = SendCaseTransmission.GetCertificate(config);
                    if (certificate == null)
                    {
                        return -1;
                    }
                }

                // The send list is read before the window opens. Application.Run blocks until the
                // window closes, and the data server is disposed only after that.
                Application.Run(new TransmissionForm(dataServer, appId, SendCaseTransmission.ReadSendCaseList(dataServer), certificate));
            }

            return 0;
        }
    }
}
