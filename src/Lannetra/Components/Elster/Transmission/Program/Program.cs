/*
 * Starts the ELSTER transmission program as a Windows Forms process, hands it the whole command
 * line and returns its result as the exit code.
 */
namespace Lannetra.Components.Elster.Transmission.Program
{
    using System;
    using System.Windows.Forms;
    using Lannetra.Components.Elster.Transmission.Dialog;

    /// <summary>LxElster.exe, the ELSTER transmission program: /appid /datapath /helppath.</summary>
    public static class Program
    {
        [STAThread]
        public static int Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            return TransmissionProgram.Run(Environment.CommandLine);
        }
    }
}
