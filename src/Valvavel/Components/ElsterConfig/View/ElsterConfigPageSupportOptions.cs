/*
 * Lets support staff turn on diagnostic logging for the tax-filing program, choose a logging level
 * and a log folder, and later undo all of it. Initialize reads the saved state from HKCU registry
 * values into the check boxes and radio buttons, and the event handlers keep _optionsCopyType in
 * step with the UI. SaveSupportOptions then writes an embedded logging.config template for the
 * chosen level into the program folder and patches its targets to point at _loggingPath. Only
 * after that file is written are the registry values updated. The status-change check box is the
 * exception: it writes or deletes its registry value as soon as it is toggled.
 * btDeleteSupport_Click removes those values and the config file again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

using Valvavel.Components.ElsterConfig.Controller;
using Lannetra.Components.ElsterUtilities;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using System.Globalization;

namespace Valvavel.Components.ElsterConfig.View
{
    
    internal partial class ElsterConfigPageSupportOptions
    : ElsterConfigPageBase
    {
        static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private Controller.OptionsController _controller;
        /// <summary>
        /// Current logging level picked in the UI. It starts as copyNone and is reset to copyNone
        /// when logging is unchecked; SaveSupportOptions refuses to save while it is copyNone.
        /// </summary>
        private CopyType _optionsCopyType;
        /// <summary>
        /// Folder chosen for the log file. It is loaded from the registry or set by the folder
        /// dialog, and is written into both the registry and logging.config.
        /// </summary>
        private string _loggingPath;

        /// <summary>
        /// Full value paths including the hive name, for RegUtil's Get/Set calls. The delete calls
        /// below use the subkey and value name separately, so both spellings must name the same
        /// value.
        /// </summary>
        internal static string _loggingKey = @"HKEY_CURRENT_USER\Software\Tallatix\Elektronische Steueranmeldung\Optionen\LoggingPath";
        internal static string _copyActive = @"HKEY_CURRENT_USER\Software\Tallatix\Elektronische Steueranmeldung\Optionen\CopyActive";
        internal static string _copyType = @"HKEY_CURRENT_USER\Software\Tallatix\Elektronische Steueranmeldung\Optionen\CopyType";
        internal static string _statiChange = @"HKEY_CURRENT_USER\Software\Tallatix\Elektronische Steueranmeldung\Optionen\StatiChange";
                
        /// <summary>
        /// Members are declared in the same order as the numbers 0 to 4 stored under CopyType. The
        /// code converts between them with explicit switches, so reordering the enum would not
        /// change the stored numbers.
        /// </summary>
        internal enum CopyType
        {
            copyNone,
            copyTrace,
            copyDebug,
            copyInfo,
            copySendXml
        }     

        public ElsterConfigPageSupportOptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event handlers are attached before the saved values are applied, so the assignments
        /// below run the handlers. For example, checking cbLogging enables the radio buttons, and
        /// checking a radio button sets _optionsCopyType.
        /// </summary>
        public void Initialize(Controller.OptionsController controller)
        {
            rbTrace.Enabled = false;
            rbDebug.Enabled = false;
            rbInfo.Enabled = false;
            rbSendeXml.Enabled = false;
            _controller = controller;
            _optionsCopyType = CopyType.copyNone;

            cbLogging.CheckStateChanged += OnCheckStateChanged;
            rbTrace.CheckedChanged += OnCheckChanged;
            rbDebug.CheckedChanged += OnCheckChanged;
            rbInfo.CheckedChanged += OnCheckChanged;
            rbSendeXml.CheckedChanged += OnCheckChanged;
            cbStatusChange.CheckStateChanged += OnCheckStateChanged;
            labelVorgehen.Text = "Vorgehensweise: \n1.Logging aktivieren \n2.Logging - Ebene auswählen \n3.Logging Pfad - Ordner für die \nLogdateien anlegen  \n Speichern \n\n Danach bitte das Programm mit \nAdminrechten neu starten !";
            labelEntfernen.Text = "Bitte nach Beenden des Supportvorgangs diesen Button benutzen, damit alles \nwieder deaktiviert wird! \nNicht vergessen : Nach dem Download der Log-Datei den Outputordner und die Datei \nhändisch von dem Computer dauerhaft löschen!";
            // Only a non-empty saved path replaces _loggingPath and the label. Otherwise the path
            // stays unset until the user picks a folder.
            string regValue = RegUtil.GetRegString(_loggingKey);

            if(!string.IsNullOrEmpty(regValue))
            {
                _loggingPath = regValue;
                labelLogPath.Text = _loggingPath;
            }

            long iActive = RegUtil.GetRegLong(_copyActive);

            if (iActive == 1)
            {
                cbLogging.Checked = true;
            }
            else
            {
                cbLogging.Checked = false;
            }

            long iType = RegUtil.GetRegLong(_copyType);
            // A stored number outside 0 to 4 matches no case and leaves copyNone from above. With
            // CopyType = 2, for example, rbDebug is checked and its handler also sets copyDebug.
            switch (iType)
            {
                case 0:
                    _optionsCopyType = CopyType.copyNone;
                    break;
                case 1:
                    _optionsCopyType = CopyType.copyTrace;
                    rbTrace.Checked = true;
                    break;
                case 2:
                    _optionsCopyType = CopyType.copyDebug;
                    rbDebug.Checked = true;
                    break;
                case 3:
                    _optionsCopyType = CopyType.copyInfo;
                    rbInfo.Checked = true;
                    break;
                case 4:
                    _optionsCopyType = CopyType.copySendXml;
                    rbSendeXml.Checked = true;
                    break;
            }
            long iStatiActive = RegUtil.GetRegLong(_statiChange);

            // Checking the box here fires OnCheckStateChanged, which writes 1 back to the same
            // value. Leaving it unchecked fires nothing, because the box starts unchecked.
            if (iStatiActive ==1)
            {
                cbStatusChange.Checked = true;
            }
            else
            {
                cbStatusChange.Checked = false;
            }
        }

        /// <summary>
        /// Both check boxes share this handler and are told apart by the Name the designer assigns.
        /// Renaming a control there would make its case stop matching silently.
        /// </summary>
        private void OnCheckStateChanged(object sender, EventArgs eventArgs)
        {
            string sWhich = ((CheckBox)sender).Name;

            switch (sWhich)
            {
                case "cbLogging":

                    rbTrace.Enabled = cbLogging.Checked;
                    rbDebug.Enabled = cbLogging.Checked;
                    rbInfo.Enabled = cbLogging.Checked;
                    rbSendeXml.Enabled = cbLogging.Checked;
                    // Clearing the radio buttons fires OnCheckChanged, but that handler only
                    // reacts to a button becoming checked. The explicit reset to copyNone is
                    // therefore what actually clears the level.
                    if (!cbLogging.Checked)
                    {
                        rbTrace.Checked = false;
                        rbDebug.Checked = false;
                        rbInfo.Checked = false;
                        rbSendeXml.Checked = false;
                        _optionsCopyType = CopyType.copyNone;
                    }
                    break;
                case "cbStatusChange":

                    // This option takes effect at once rather than on save. Unchecking deletes the
                    // StatiChange value instead of writing 0.
                    if (cbStatusChange.Checked)
                    {
                        RegUtil.SetRegLong(_statiChange, 1);
                    }
                    else
                    {
                        string key = @"Software\Tallatix\Elektronische Steueranmeldung\Optionen";
                        string name = "StatiChange";

                        RegUtil.DeleteValue(Microsoft.Win32.Registry.CurrentUser, key, name);
                    }                    

                    break;          
            }
        }

        /// <summary>
        /// The four buttons share one group box, so checking one unchecks the previous one. Both
        /// raise CheckedChanged, but only the button whose Checked is now true updates the level.
        /// Any other sender name falls to default and resets the level.
        /// </summary>
        private void OnCheckChanged(object sender, EventArgs eventArgs)
        {
            try
            {
                switch (((RadioButton)sender).Name)
                {
                    case "rbTrace":

                        if (rbTrace.Checked)
                        {
                            _optionsCopyType = CopyType.copyTrace;
                        }
                        break;
                    case "rbDebug":

                        if (rbDebug.Checked)
                        {
                            _optionsCopyType = CopyType.copyDebug;
                        }
                        break;
                    case "rbInfo":

                        if (rbInfo.Checked)
                        {
                            _optionsCopyType = CopyType.copyInfo;
                        }
                        break;
                    case "rbSendeXml":

                        if (rbSendeXml.Checked)
                        {
                            _optionsCopyType = CopyType.copySendXml;
                        }
                        break;
                    default:
                        _optionsCopyType = CopyType.copyNone;
                        break;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// When logging is unchecked, the method succeeds without writing files or registry values.
        /// Otherwise it requires a chosen level and stops at the first failing step, after showing
        /// a message.
        /// </summary>
        public bool SaveSupportOptions()
        {
            if (!cbLogging.Checked)
            {
                return true;
            }

            if (cbLogging.Checked && _optionsCopyType == CopyType.copyNone)
            {
                MessageBox.Show("Sie haben das Logging aktiviert, aber keine Ebene ausgewählt. Bitte wählen Sie eine Loggingebene aus!");
                return false;
            }

            if (!CopyLog2Console())
            {
                MessageBox.Show("Es trat ein Fehler beim Kopieren der Dateien auf.");
                return false;
            }

            if (!CopyOption(_optionsCopyType))
            {
                MessageBox.Show("Es trat ein Fehler beim Kopieren der Optionen auf.");
                return false;
            }

            return true;
        }       

        private bool CopyLog2Console()
        {            
            return true;
        }

        /// <summary>
        /// Picks the embedded template for the level and writes it to logging.config in the program
        /// folder. The stored number matches the numbers Initialize reads back. Registry values are
        /// written only when no template write failed, so a failure leaves the previous registry
        /// state in place.
        /// </summary>
        private bool CopyOption(CopyType eCopyType)
        {     
            string sProg = Helper.GetElsterProgPath();

            string dst = Path.Combine(sProg, "logging.config");
            long iCopyType = 0;

            switch (eCopyType)
            {
                case CopyType.copyTrace:
                    if (!WriteResourceToFile("Valvavel.Components.ElsterConfig.logging_Trace.config", dst, eCopyType))
                    {
                        return false;
                    }
                    iCopyType = 1;
                    break;

                case CopyType.copyDebug:
                    if (!WriteResourceToFile("Valvavel.Components.ElsterConfig.logging_Debug.config", dst, eCopyType))
                    {
                        return false;
                    }
                    iCopyType = 2;
                    break;

                case CopyType.copyInfo:
                    if (!WriteResourceToFile("Valvavel.Components.ElsterConfig.logging_Info.config", dst, eCopyType))
                    {
                        return false;
                    }
                    iCopyType = 3;
                    break;
                
                case CopyType.copySendXml:
                    if (!WriteResourceToFile("Valvavel.Components.ElsterConfig.logging_SendeXml.config", dst, eCopyType))
                    {
                        return false;
                    }
                    iCopyType = 4;
                    break;

                // No template is written for copyNone, but the registry is still updated with type
                // 0.
                case CopyType.copyNone:
                    iCopyType = 0;
                    break;
            }

            //Schreiben der Optionen in die Registry
            RegUtil.SetRegString(_loggingKey, _loggingPath);
            // _loggingPath is stored as is; CopyActive records 1 or 0 from the check box and
            // CopyType the number chosen above.
            RegUtil.SetRegLong(_copyActive, cbLogging.Checked ? 1 : 0);
            RegUtil.SetRegLong(_copyType, iCopyType);
            return true;
        }
   
        /// <summary>
        /// Returns false for a missing resource or an empty path. Exceptions during copying are
        /// shown in a message box and return false as well.
        /// </summary>
        private bool WriteResourceToFile(string resourceName, string fileName, CopyType eCopyType)
        {
            // The resource check comes before the path check, so a missing template is reported
            // even when no folder is chosen. The log folder is created if needed, but the file
            // itself is written to fileName in the program folder.
            try
            {
                using Stream source = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                if (source == null)
                {
                    MessageBox.Show("Fehler beim Kopieren der config Datei");
                    return false;
                }

                if (string.IsNullOrEmpty(_loggingPath))
                {
                    MessageBox.Show("Bitte wählen Sie einen Pfad aus, in dem die Log Datei gespeichert werden soll.");
                    return false;
                }

                if (!Directory.Exists(_loggingPath))
                {
                    Directory.CreateDirectory(_loggingPath);
                }

                using FileStream destination = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
                // Copies the resource one byte at a time, for exactly source.Length bytes.
                // FileMode.Create truncates any previous logging.config.
                for (int i = 0; i < source.Length; i++)
                {
                    destination.WriteByte((byte)source.ReadByte());
                }
                destination.Close();

                //jetzt noch in diese Datei den Logging Path hinzufügen
                AddPathToFile(fileName, eCopyType);
                
            }
            catch(Exception e)
            {
                MessageBox.Show(e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rewrites each targets element of the copied template so that it holds one target writing
        /// to &lt;_loggingPath&gt;\&lt;process name&gt;-log.txt. The SendXml level gets a plain
        /// date/callsite/message layout; the other levels get the XML event layout. Errors are
        /// shown in a message box and not passed on, so WriteResourceToFile still reports success.
        /// </summary>
        private void AddPathToFile(string fileName, CopyType eCopyType)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(fileName);
                    XmlNodeList xmlNodeList = doc.GetElementsByTagName("targets");
                    // The target is only inserted when the log folder exists. Otherwise the
                    // template is left exactly as copied from the resource.
                    if (xmlNodeList != null && !string.IsNullOrEmpty(_loggingPath) && Directory.Exists(_loggingPath))
                    {
                        string zielpfad;

                        if (eCopyType == CopyType.copySendXml)
                        {
                            zielpfad = "<target name='Log' xsi:type='File' layout=\"${date}|${callsite}:${newline}${message}${newline}---\" filename=\"" + _loggingPath + "\\${processname}-log.txt\"/>"; 
                        }   
                        else
                        {
                            zielpfad = "<target name='File' xsi:type='File' layout=\"${log4jxmlevent:includeSourceInfo=true:includeCallSite=true}\" filename=\"" + _loggingPath + "\\${processname}-log.txt\"/>";
                        }

                        foreach (XmlNode node in xmlNodeList)
                        {
                            // Setting InnerText escapes the markup, so the < and > are turned back
                            // into real characters further down before the document is written
                            // raw.
                            node.InnerText = zielpfad;
                            using (XmlWriter writer = XmlWriter.Create(fileName))
                            {
                                string sAll = doc.InnerXml;
                                //erstmal keine müll & nehmen
                                sAll = sAll.Replace("&gt;", ">");
                                sAll = sAll.Replace("&lt;", "<");                                
                                // The output is then adjusted to the quoting the template uses.
                                // Every backslash becomes a forward slash, so a path like C:\logs
                                // ends up as filename="C:/logs/${processname}-log.txt".
                                sAll = XmlUtils.RemoveEncoding(sAll);
                                //danach namen umwandlung
                                sAll = sAll.Replace("name=\"file\"", "name='file'");
                                sAll = sAll.Replace("name=\"log\"", "name='log'");
                                sAll = sAll.Replace("xsi:type=\"File\"", "xsi:type='File'");
                                sAll = sAll.Replace("\\", "/");
                                //und nun schreiben
                                writer.WriteRaw(sAll);
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                MessageBox.Show(e.ToString(), @"Fehler beim Speichern des logging.config");
            }
        }

        /// <summary>
        /// Suggests a logs folder on the desktop. If the dialog is cancelled, the previous path and
        /// label are kept.
        /// </summary>
        private void btLogPath_Click(object sender, EventArgs e)
        {

            try
            {
                string sDesktop = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                string sLogFolder = Path.Combine(sDesktop, "logs");
                folderBrowserDialogSupport.SelectedPath = string.IsNullOrWhiteSpace(sLogFolder) ? sDesktop : sLogFolder;
                if (folderBrowserDialogSupport.ShowDialog(this) == DialogResult.OK)
                {
                    _loggingPath = folderBrowserDialogSupport.SelectedPath;
                    labelLogPath.Text = _loggingPath;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Fehler beim Auslesen des Pfades");
            }

        }

        /// <summary>
        /// Undoes the support setup. It deletes the page's activation value and the four option
        /// values under Optionen, then deletes logging.config from the program folder. Log files
        /// are not deleted: if the log folder still contains files, the user is only told to remove
        /// them by hand. The in-memory path and the check boxes are left unchanged.
        /// </summary>
        private void btDeleteSupport_Click(object sender, EventArgs e)
        {
            try
            {
                Log.Trace("SupportOptions.btDeleteSupport_Click Start");

                string key = @"Software\Tallatix\Elektronische Steueranmeldung\Optionen";
                string name = "ActivateSupportOptionPage";

                RegUtil.DeleteValue(Microsoft.Win32.Registry.CurrentUser, key, name);
                name = "LoggingPath";
                RegUtil.DeleteValue(Microsoft.Win32.Registry.CurrentUser, key, name);
                name = "CopyActive";
                RegUtil.DeleteValue(Microsoft.Win32.Registry.CurrentUser, key, name);
                name = "CopyType";
                RegUtil.DeleteValue(Microsoft.Win32.Registry.CurrentUser, key, name);
                name = "StatiChange";
                RegUtil.DeleteValue(Microsoft.Win32.Registry.CurrentUser, key, name);

                //nach Dateien schauen ob es noch welche gibt
                if (!string.IsNullOrEmpty(_loggingPath))
                {
                    if (Directory.Exists(_loggingPath))
                    {
                        var files = Directory.GetFiles(_loggingPath);
                        if (files.Length > 0)
                        {
                            MessageBox.Show($"In dem Ordner {_loggingPath} befinden sich noch Dateien. " +
                                "Bitte löschen Sie diese Dateien dauerhaft von dem Rechner.");
                        }
                    }
                }


                string sProg = Helper.GetElsterProgPath();

                string dst = Path.Combine(sProg, "logging.config");

                if (!string.IsNullOrEmpty(dst))
                {
                    if (File.Exists(dst))
                    {
                        File.Delete(dst); 
                    }
                }       
            }
            catch (Exception ex)
            {
                // Any failure is only written to the log, not shown to the user. Because all steps
                // share one try block, the first exception skips the steps after it.
                Log.Error(CultureInfo.CurrentCulture, "SupportOptions.btDeleteSupport_Click Fehler beim Löschen der Datei; Exception: {0}", ex.ToString());
            }


        }

    }
}
