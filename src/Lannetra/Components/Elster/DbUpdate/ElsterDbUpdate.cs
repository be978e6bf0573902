/*
 * Migrates the contents of an old Elster database into a Magpie database and records every step in
 * a German-language log text. StartDbUpdateToMagpie drives a run: Init opens a data server for
 * each side from DataPath and AppId, UpdateElsterDbToMagpie copies four tables in a fixed order,
 * and FinalUpdateStep marks the first Magpie General row as finished; after a failure Rollback
 * deletes a Magpie.sdb file instead. The silent entry points first resolve a target folder and
 * skip the run when the Elster file reaches a size limit read from a service. They then ensure
 * both database files exist and track the outcome in Options.SilentDbUpdate. All methods append to
 * one shared message buffer, which WriteLogFile writes out, and step one shared optional progress
 * bar.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Valvavel.Core.Persistence;

namespace Lannetra.Components.Elster.DbUpdate
{
	/// <summary>
	/// Instances keep state across calls: the two data servers set by Init, the progress bar from
	/// the last StartDbUpdateToMagpie call that passed one, and the message buffer, which nothing
	/// resets, so a second run on the same instance logs the earlier run's text again.
	/// </summary>
	public class ElsterDbUpdate
	{
		#region members and constructor
		/// <summary>
		/// Source side of the migration, read by the Update*Table methods; null until Init runs,
		/// and Init leaves it null when the provider returns null.
		/// </summary>
		private Tallatix.Elster.DataServer.IElsterDataServer _elsterDataServer;
		/// <summary>
		/// Target side, into whose entity context the Update*Table methods and FinalUpdateStep
		/// write; set by Init alongside the source server.
		/// </summary>
		private Lannetra.Components.Elster.DataServer.IDataServer _magpieDataServer;
		private string _dataPath;
		/// <summary>
		/// Log buffer appended to by most methods; WriteLogFile writes it to disk at the end of
		/// each run.
		/// </summary>
		private string _outputMessage;
		/// <summary>
		/// Service client used only by the size check, to read the allowed database volume; one is
		/// created per instance.
		/// </summary>
		private readonly Lannetra.Components.ElsterService.DataServiceClient DataServiceClient = new Lannetra.Components.ElsterService.DataServiceClient();
		/// <summary>
		/// Optional progress bar; while it is null every PerformStep call is skipped.
		/// StartDbUpdateToMagpie sets it only when a bar is passed, and it then stays set for later
		/// calls.
		/// </summary>
		private ProgressBar _pbDbUpdateAssi;
		#endregion

		#region public properties
		/// <summary>
		/// Get/set the path where the database is located
		/// </summary>
		public string DataPath 
		{
			get { return _dataPath; }
			set 
			{	
				// Stores the value with at most one trailing directory separator removed and null
				// mapped to an empty string, e.g. "C:\Data\" becomes "C:\Data"; a path ending in
				// two separators loses only the last one.
				try
				{
					_dataPath = value;
					// delete last backslash if there is one
					if (string.IsNullOrEmpty(_dataPath))
					{
						_dataPath = string.Empty;
					}
					else if(_dataPath[_dataPath.Length - 1] == Path.DirectorySeparatorChar)
					{
						_dataPath = _dataPath.Substring(0, _dataPath.Length - 1);
					}
				}
				catch(Exception)
				{
					// If the normalisation throws, the path ends up null rather than holding the
					// raw value.
					_dataPath = null;
				}				
			}
		}

		/// <summary>
		/// Passed to both data server providers by Init; the silent path sets it to an empty string
		/// before initialising.
		/// </summary>
		public string AppId
		{
			get;
			set;
		}

		#endregion

		#region pivate methods
		/// <summary>
		/// Initializes the DataServers for the Elster and Magpie databases.
		/// </summary>
		/// <returns>true when all went okay otherwise false.</returns>
		public bool Init()
		{
			// Init is public but relies on DataPath and AppId being set first, since both data
			// servers are built from them.
			_outputMessage += "Initialisieren der Datenserver";
			_outputMessage += "\n";

			if (_pbDbUpdateAssi != null)
			{
				_pbDbUpdateAssi.PerformStep();
			}
			// Both servers are requested even when the first comes back null, so both helpers
			// always step the progress bar.
			this._elsterDataServer = InitElsterDb();
			this._magpieDataServer = InitMagpieDb();

			// Only a null result counts as failure; success means both providers returned a
			// server.
			if (this._elsterDataServer == null ||
				this._magpieDataServer == null)
			{
                _outputMessage += "Fehler beim Initialisieren des DB Updates";
                _outputMessage += "\n";
                return false;
			}
			_outputMessage += "Initialisierung erfolgreich";
            _outputMessage += "\n";
			return true;
		}

		/// <summary>
		/// Initializes the DataServer for the Elster database.
		/// </summary>
		/// <returns>DataServer or null on failure.</returns>
		private Tallatix.Elster.DataServer.IElsterDataServer InitElsterDb()
		{
			if (_pbDbUpdateAssi != null)
			{
				_pbDbUpdateAssi.PerformStep();
			}

			return Tallatix.Elster.DataServer.Provider.DataServerProvider.GetInitializedDataServer(DataPath, this.AppId);
		}

		/// <summary>
		/// Initializes the DataServer for the Magpie database.
		/// </summary>
		/// <returns>DataServer or null on failure.</returns>
		private Lannetra.Components.Elster.DataServer.IDataServer InitMagpieDb()
		{
			if (_pbDbUpdateAssi != null)
			{
				_pbDbUpdateAssi.PerformStep();
			}

			return Lannetra.Components.Elster.DataProvider.DataServerProvider.GetInitializedDataServer(DataPath, this.AppId);
		}

		/// <summary>
		/// Writes a log file called MagpieDbUpdate.log
		/// </summary>
		private void WriteLogFile()
		{
			if (_pbDbUpdateAssi != null)
			{
				_pbDbUpdateAssi.PerformStep();
			}
			// The end marker gets no trailing newline, so it is the last text of this run's entry
			// in the file.
			_outputMessage += string.Format("Ende des DB Updates {0}", DateTime.Now);

			string filename = "MagpieDBUpdate.log";
			string outputFile = Path.Combine(Lannetra.Components.ElsterUtilities.Helper.GetElsterLogPath(), filename);
			// An existing log is read in full and rewritten with two newlines and this run's text
			// appended, so runs accumulate in one file; otherwise the file is created holding just
			// this run's text.
			if (File.Exists(outputFile))
			{
				string updateOutputFile = File.ReadAllText(outputFile);
				updateOutputFile += "\n\n";
				updateOutputFile += _outputMessage;
				//write to file
				File.WriteAllText(outputFile, updateOutputFile);
			}
			else
			{
				//write the file
				File.WriteAllText(outputFile, _outputMessage);
			}
		}

		/// <summary>
		/// Rollback of the database changes. Deleting created Magpie database file
		/// </summary>
		private void Rollback()
		{
			// Deletes at most one file: the Magpie.sdb directly under DataPath if present,
			// otherwise the one in its Elster subfolder.
			try
			{
				if (File.Exists(Path.Combine(DataPath, "Magpie.sdb")))
				{
					File.Delete(Path.Combine(DataPath, "Magpie.sdb"));
				}
				else if (File.Exists(Path.Combine(DataPath, "Elster", "Magpie.sdb")))
				{
					File.Delete(Path.Combine(DataPath, "Elster", "Magpie.sdb"));
				}
			}
			catch (Exception ex)
			{
				// Any failure, including a null DataPath making Path.Combine throw, is logged and
				// ends the method without the success line.
				_outputMessage += string.Format("Fehler beim Löschen der Datei {0}", ex.Message);
				_outputMessage += "\n";
				return;
			}
			_outputMessage += "Datei erfolgreich gelöscht";
			_outputMessage += "\n";
		}
		#endregion

		#region public methods
		/// <summary>
		/// Starts the whole database update step. 
		/// </summary>
		/// <returns>true if update was successfull otherwise false.</returns>
		public bool StartDbUpdateToMagpie(ProgressBar pbUpdate)
		{
			// The wait cursor is set back to Default on each of the four return paths below.
			Cursor.Current = Cursors.WaitCursor;

			if (pbUpdate != null)
			{
				// The bar is set to ten steps of one; a successful run steps it once here, three
				// times in Init and its helpers, four times in UpdateElsterDbToMagpie, once after
				// success, once in FinalUpdateStep and once in WriteLogFile.
				_pbDbUpdateAssi = pbUpdate;
				_pbDbUpdateAssi.Minimum = 0;
				_pbDbUpdateAssi.Step = 1;
				_pbDbUpdateAssi.Maximum = 10;
			}

			_outputMessage += string.Format("Start des DB Updates {0}", DateTime.Now);
			if (_pbDbUpdateAssi != null)
			{
				_pbDbUpdateAssi.PerformStep();
			}
			_outputMessage += "\n";
			
			try
			{
				#region try
				// After an Init failure no data has been copied, but Rollback still removes any
				// Magpie.sdb it finds under DataPath before the log is written.
				if (!Init())
				{
					if (_pbDbUpdateAssi != null)
					{
						_pbDbUpdateAssi.PerformStep();
					}
					_outputMessage += "Datenbankupdate nach Initialisierung abgebrochen";
					_outputMessage += "\n";
					Rollback();
					WriteLogFile();
					Cursor.Current = Cursors.Default;
					return false;
				}

				// On success the first Magpie General row is finalised before the log is written.
				if (UpdateElsterDbToMagpie())
				{
					if (_pbDbUpdateAssi != null)
					{
						_pbDbUpdateAssi.PerformStep();
					}
					_outputMessage += "Datenbankupdate erfolgreich durchgelaufen";
					_outputMessage += "\n";
					FinalUpdateStep();
					WriteLogFile();
					Cursor.Current = Cursors.Default;
					return true;
				}
				else
				{
					if (_pbDbUpdateAssi != null)
					{
						_pbDbUpdateAssi.PerformStep();
					}
					_outputMessage += "Datenbankupdate fehlgeschlagen";
					_outputMessage += "\n";
					// Rollback deletes the Magpie.sdb file as a whole rather than undoing single
					// tables, each of which was completed in its own transaction scope.
					Rollback();
					WriteLogFile();
					Cursor.Current = Cursors.Default;
					return false;
				}
				#endregion
			}
			catch (Exception ex)
			{
				// Exceptions from any step, including Init, the table copies and FinalUpdateStep,
				// end here: the message is logged, Rollback runs and false is returned.
				_outputMessage += string.Format("Datenbankupdate fehlgeschlagen: \n {0}", ex.Message);
				_outputMessage += "\n";
				Rollback();
				WriteLogFile();
				Cursor.Current = Cursors.Default;
				return false;
			}
		}

		/// <summary>
		/// Updates database without progress bar
		/// </summary>
		/// <returns>true if update was successfull otherwise false.</returns>
		public bool StartDbUpdateToMagpie()
		{
			// Passing null keeps any bar set by an earlier call, because the field is assigned
			// only for a non-null argument.
			return StartDbUpdateToMagpie(null);
		}

		/// <summary>
		/// Starts the whole database update step is called in the silent dbUpdate. 
		/// </summary>
		/// <param name="dataPath">The path where the database is located</param>
		public void StartSilentDbUpdate(string dataPath)
		{
			// With no path the silent flag is reset to 0 and nothing runs, so a later call to the
			// parameterless overload does nothing either.
			if (string.IsNullOrEmpty(dataPath))
			{
                Lannetra.Components.ElsterUtilities.Options.SilentDbUpdate = 0;
                return;
			}

			// The setter normalises the path before the parameterless overload reads it through
			// GetDatabaseTargetPath.
			this.DataPath = dataPath;
			this.StartSilentDbUpdate();
		}

        /// <summary>
        /// Starts the whole database update step only if SilentDbUpdate is set to -1
        /// </summary>
		public void StartSilentDbUpdate()
		{
			// Only if SilentDbUpdate == -1 then DB update is started.
			if (Lannetra.Components.ElsterUtilities.Options.SilentDbUpdate < 0)
			{
				this.AppId = string.Empty; // needed to start init without sql connection string
				// The target folder is resolved once here and reused for the size check and the
				// final delete; the two Assure methods resolve it again themselves.
				string targetPath = this.GetDatabaseTargetPath();
				// When the Elster file is too large the method returns before the flag is changed,
				// so SilentDbUpdate stays negative and the check runs again on the next call.
				if (this.IsDatabaseVolumeBiggerThanThreshold(targetPath))
					return;

				// private memory
				var proc = System.Diagnostics.Process.GetCurrentProcess();
                long privateBytes = proc.PrivateMemorySize64;
                // Both memory figures are turned from bytes into kB with two decimals, e.g.
                // 52,428,800 bytes gives 51200 kB; a negative reading is logged unconverted.
                double privateMemory = privateBytes >= 0 ? Math.Round(privateBytes / 1024.0, 2) : privateBytes;

				// physical allocated Memory
                long bytes = proc.WorkingSet64;
                double physicalAllocatedMemory = bytes >= 0 ? Math.Round(bytes / 1024.0, 2) : bytes;

				// These lines enter the buffer before StartDbUpdateToMagpie adds its start line,
				// so they appear at the top of this run's log entry.
				this._outputMessage += string.Format("private Memory: {0} kB", privateMemory);
				this._outputMessage += "\n";
				this._outputMessage += string.Format("Physical allocated Memory: {0} kB", physicalAllocatedMemory);
				this._outputMessage += "\n";

				// setting SilentDbUpdate to 0
				Lannetra.Components.ElsterUtilities.Options.SilentDbUpdate = 0;

                // The flag is already 0 at this point, so a failed or interrupted update leaves 0,
                // and only a successful update below sets it to 1.
                this.AssureExistingElsterDatabase();
                this.AssureExistingMagpieDatabase();

				// starting db update
				var successfulyUpdated = this.StartDbUpdateToMagpie();

                // delete existing Magpie.sdb in the target path
                var magpieDatabasePath = Path.Combine(targetPath, "Magpie.sdb");
                // After the update, Magpie.sdb in the target folder is deleted whether or not the
                // update succeeded, and any error from the delete is swallowed.
                try
                {
                    if (File.Exists(magpieDatabasePath))
                        File.Delete(magpieDatabasePath);
                }
                catch (Exception){}

				if(successfulyUpdated)
				  Lannetra.Components.ElsterUtilities.Options.SilentDbUpdate = 1;
			}
        }

        /// <summary>
        /// Gets path where database should be copied to
        /// </summary>
        /// <returns></returns>
		public string GetDatabaseTargetPath()
		{
			// An empty DataPath falls back to ProAppDataPath; the base folder must already exist,
			// otherwise the empty string is returned and callers treat it as no target.
			var targetPath =  string.IsNullOrEmpty(DataPath) ? Lannetra.Components.Elster.DbDeclarations.ElsterDbDeclarations.ProAppDataPath : DataPath;
			if (!Directory.Exists(targetPath))
			{
				return string.Empty;
			}
			// Only the subfolder chosen by GetValidElsterDatabaseSubdirectory is created on
			// demand; the base folder never is.
			targetPath = Lannetra.Components.ElsterUtilities.FileUtils.GetValidElsterDatabaseSubdirectory(targetPath);
			if (!Directory.Exists(targetPath))
			{
				Directory.CreateDirectory(targetPath);
			}
            return targetPath;
		}

        /// <summary>
        /// Checks whether the database will exceed the capacity limit at anytime soon, so that it must not be updated.
        /// </summary>
        /// <param name="databaseTargetPath"></param>
        /// <returns></returns>
        private bool IsDatabaseVolumeBiggerThanThreshold(string databaseTargetPath)
        {
            // With an empty target path this combines to a bare "Elster.sdb", which is looked up
            // relative to the current directory.
            var pathToElsterDb = Path.Combine(databaseTargetPath, "Elster.sdb");
            // A missing Elster file counts as not too big, so the update goes ahead.
            if (!File.Exists(pathToElsterDb))
                return false;

            var fileInfo = new FileInfo(pathToElsterDb);
            long databaseSizeInMb = 0;
            long thresholdInMb = 0;
            try
            {
                // The limit comes from the Explanation text of a service info entry and must parse
                // as an invariant-culture integer; the file size is truncated to whole MB, e.g.
                // 5,767,168 bytes gives 5 MB.
                thresholdInMb = Convert.ToInt64(this.DataServiceClient.GetErrorInfo("ElsterServiceInfo_DatabaseVolumeInMb").Explanation, System.Globalization.CultureInfo.InvariantCulture);
                databaseSizeInMb = fileInfo.Length / 1024 / 1024;
            }
            catch
            {
                // If the service call or the parse throws, both values stay 0, and 0 >= 0 then
                // reports the database as too big, so the silent update is skipped.
                this._outputMessage += "Datenbankgröße konnte vom ElsterService nicht gelesen werden";
            }
            // The comparison is inclusive: a file of exactly 500 MB against a limit of 500 is too
            // big.
            var isDatabaseTooBigToBeUpdate = databaseSizeInMb >= thresholdInMb;
            _outputMessage += $"Datenbankgröße: {databaseSizeInMb} MB";
            _outputMessage += "\n";

            return isDatabaseTooBigToBeUpdate;
        }

        /// <summary>
        /// Copies the database Elster.sdb to the AppDataPath if the file doesn't exist
        /// </summary>
        /// <returns></returns>
        public bool AssureExistingElsterDatabase()
        {
            // Steps the progress bar only if a bar was set by an earlier StartDbUpdateToMagpie
            // call on this instance.
            if (_pbDbUpdateAssi != null)
                _pbDbUpdateAssi.PerformStep();

            var targetPath = this.GetDatabaseTargetPath();
            // Returns false without touching any file when no target folder exists.
            if (string.IsNullOrEmpty(targetPath))
                return false;

            //prüfen, ob Datei schon vorhanden; andernfalls copy Datei in ApplicationData-Order
            if (!Lannetra.Components.ElsterUtilities.FileUtils.AssureExistingFileInTargetPath(Lannetra.Components.Elster.DbDeclarations.ElsterDbDeclarations.ElsterDataPath, targetPath,
                "Elster.sdb", "ElsTemplate.sdb"))
            {
                return false;
            }

            var targetFile = Path.Combine(targetPath, "Elster.sdb");
            // The AND with the complement clears only the read-only bit and keeps every other
            // attribute of the file.
            File.SetAttributes(targetFile, File.GetAttributes(targetFile) & ~FileAttributes.ReadOnly);         // Attribute auf „Schreibbar“ setzen

            return true;
        }

        /// <summary>
        /// Copies the database Magpie.sdb to the AppDataPath if the file doesn't exist
        /// </summary>
        /// <returns></returns>
        public bool AssureExistingMagpieDatabase()
        {
            if (_pbDbUpdateAssi != null)
                _pbDbUpdateAssi.PerformStep();

            // Same steps as AssureExistingElsterDatabase, but for Magpie.sdb and its own template
            // file name.
            var targetPath = this.GetDatabaseTargetPath();
            if (string.IsNullOrEmpty(targetPath))
                return false;

            //prüfen, ob Datei schon vorhanden; andernefalls copy Datei in ApplicationData-Order
            if (!Lannetra.Components.ElsterUtilities.FileUtils.AssureExistingFileInTargetPath(Lannetra.Components.Elster.DbDeclarations.ElsterDbDeclarations.ElsterDataPath, targetPath,
                "Magpie.sdb", "MagpieTemplate.sdb"))
            {
                return false;
            }

            var targetFile = Path.Combine(targetPath, "Magpie.sdb");
            File.SetAttributes(targetFile, File.GetAttributes(targetFile) & ~FileAttributes.ReadOnly);         // Attribute auf „Schreibbar“ setzen
            return true;
        }

      
		/// <summary>
		/// Sets the version of the magpie db to a finished state
		/// </summary>
		/// <returns>true when ok otherwise false</returns>
		private bool FinalUpdateStep()
		{
			if (_pbDbUpdateAssi != null)
			{
				_pbDbUpdateAssi.PerformStep();
			}

			// Runs against the Magpie context after all four tables are copied and overwrites the
			// "1.5" and "Update in progress" values that UpdateGeneralTable wrote.
			using (new EntityContextScope(_magpieDataServer.GetEntityContextScope()))
			{
				var generalEntityList = _magpieDataServer.GetGeneralList();

				// With an empty General list nothing is written and true is still returned; when
				// rows exist, only the first one is marked.
				if (generalEntityList.Count > 0)
				{
					using (EntityTransactionScope ts = new EntityTransactionScope())
					{
						if (generalEntityList.Count >= 1)
						{
							var general = generalEntityList[0];
							general.Version = "2.0";
							general.Status = "Update succeeded";
						}
						else
						{
							_outputMessage += "FinalUpdateStep: No Data in GeneralTable";
							_outputMessage += "\n";
						}

						ts.Complete();
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Does the update from Elster.db (1.x) to Magpie.db (2.x)
		/// </summary>
		/// <returns>true if update was successfull otherwise false.</returns>
		private bool UpdateElsterDbToMagpie()
		{
			// Tables are copied in a fixed order and the first failing copy stops the chain; each
			// failure still steps the bar once before returning false.
			if (_pbDbUpdateAssi != null)
			{
				_pbDbUpdateAssi.PerformStep();
			}

			//Certificate Table
			if (!UpdateCertificatesTable())
			{
				if (_pbDbUpdateAssi != null)
				{
					_pbDbUpdateAssi.PerformStep();
				}
				return false;
			}
			//General Table
			if (_pbDbUpdateAssi != null)
			{
				_pbDbUpdateAssi.PerformStep();
			}
			if (!UpdateGeneralTable())
			{
				if (_pbDbUpdateAssi != null)
				{
					_pbDbUpdateAssi.PerformStep();
				}
				return false;
			}
			//SendCases Table
			if (_pbDbUpdateAssi != null)
			{
				_pbDbUpdateAssi.PerformStep();
			}
			if (!UpdateSendCaseTable())
			{
				if (_pbDbUpdateAssi != null)
				{
					_pbDbUpdateAssi.PerformStep();
				}
				return false;
			}
			//TaxDataEntity Table
			if (_pbDbUpdateAssi != null)
			{
				_pbDbUpdateAssi.PerformStep();
			}
			if (!UpdateTaxDataTable())
			{
				if (_pbDbUpdateAssi != null)
				{
					_pbDbUpdateAssi.PerformStep();
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Update the certificate table in the Magpie db
		/// </summary>
		/// <returns>true if update was successfull otherwise false.</returns>
		private bool UpdateCertificatesTable()
		{
			// Reads all certificate rows from the source first; a null list fails the step before
			// any Magpie context is opened.
			var certificatesEntityList = this._elsterDataServer.GetCertificateList();
			if (certificatesEntityList == null)
			{
				_outputMessage += "UpdateCertificatesTable: certificatesEntityList == null";
				_outputMessage += "\n";
				return false;
			}
			using (new EntityContextScope(this._magpieDataServer.GetEntityContextScope()))
			{
				// New() on this accessor adds each target row inside the Magpie context opened
				// just above; the transaction scope is completed once, after the loop.
				var entityAccessorCertifictaeMagpie = new EntityAccessor<Lannetra.Components.Elster.DataServer.CertificatesEntity>();
				if (entityAccessorCertifictaeMagpie == null)
				{
					_outputMessage += "UpdateCertififcateTable: entityAccessorCertifictaeMagpie == null";
					_outputMessage += "\n";
					return false;
				}

				int count = 0;
				using (EntityTransactionScope ts = new EntityTransactionScope())
				{
					//copy to new table in magpie db
					foreach (var c in certificatesEntityList)
					{
						var certificateEntityMagpie = entityAccessorCertifictaeMagpie.New();

						// Source keys are stored in their string form.
						certificateEntityMagpie.Key = c.Key.ToString();
						//CertificateName (old) = path to certificate and CertificateName (new)
						string pathToCertificateAndName = string.Empty;
						string certificateName = string.Empty;
						if (!string.IsNullOrEmpty(c.CertificateName))
						{
							// The old CertificateName holds "path|name"; the path part is also
							// split into directory and file name. The password is written empty.
							var splittedPathToCertificateAndName = c.CertificateName.Split('|');
							certificateName = string.Empty;
							// pathToCertificate
							pathToCertificateAndName = splittedPathToCertificateAndName.Length >= 1 ? splittedPathToCertificateAndName[0] : "";
							// certificateName
							var dummy = splittedPathToCertificateAndName.Length > 1 ? splittedPathToCertificateAndName[1] : "";

						}
						// With no stored path the directory stays empty: GetDirectoryName refuses an
						// empty string.
						certificateEntityMagpie.PathToCertificate = pathToCertificateAndName.Length == 0 ? string.Empty : Path.GetDirectoryName(pathToCertificateAndName);
						certificateEntityMagpie.Password = string.Empty;
						// Example: "C:\Certs\a.pfx|Name" gives PathToCertificate "C:\Certs" and
						// Filename "a.pfx"; a value without '|' is treated as a whole path.
						certificateEntityMagpie.Filename = Path.GetFileName(pathToCertificateAndName);
						// The combined old value is kept unchanged as the new CertificateName.
						certificateEntityMagpie.CertificateName = c.CertificateName;

						count++;
					}
					ts.Complete();
					// The count is the number of source rows looped over and is logged after the
					// scope is completed.
					_outputMessage += string.Format("UpdateCertificatesTable: Es wurden {0} Datensätze in die neue Tabelle übernommen", count);
					_outputMessage += "\n";
				}
			}
			_outputMessage += "UpdateCertificatesTable erfolgreich durchgeführt";
			_outputMessage += "\n";
			return true;
		}

		
		/// <summary>
		/// Update the general table in the Magpie db
		/// </summary>
		/// <returns>true if update was successfull otherwise false.</returns>
		private bool UpdateGeneralTable()
		{
			// Each old General row becomes one new row; several pipe-packed old columns are split
			// into separate new fields.
			var generalEntityList = _elsterDataServer.GetGeneralList();
			if (generalEntityList == null)
			{
				_outputMessage += "UpdateGeneralTable: generalEntityList == null";
				_outputMessage += "\n";
				return false;
			}
			using (new EntityContextScope(this._magpieDataServer.GetEntityContextScope()))
			{
				//copy to general table
				int count = 0;
				var entityAccessorGeneralMagpie = new EntityAccessor<Lannetra.Components.Elster.DataServer.GeneralEntity>();
				if (entityAccessorGeneralMagpie == null)
				{
					this._outputMessage += "UpdateGeneralTable: entityAccessorGeneralMagpie == null";
					this._outputMessage += "\n";
					return false;
				}

				using (EntityTransactionScope ts = new EntityTransactionScope())
				{
					foreach (Tallatix.Elster.DataServer.GeneralEntity g in generalEntityList)
					{
						var generalEntity = entityAccessorGeneralMagpie.New();

						// Marked as in progress; FinalUpdateStep replaces these values on the
						// first row once every table has been copied.
						generalEntity.Version = "1.5";
						generalEntity.Status = "Update in progress";
						generalEntity.ScaleOption = g.ScaleOption;
						generalEntity.SendCase = g.SendCase;
						generalEntity.SlName = g.SlName;
						generalEntity.SlStrasse = g.SlStrasse;
						generalEntity.SlPlz = g.SlPlz;
						generalEntity.SlOrt = g.SlOrt;

						#region //Operational Array SlEmail
						// Email
						string slEmail = string.Empty;
						String slWeb = string.Empty;
						string datBerName = string.Empty;
						string datBerStrasse = string.Empty;
						string datBerPLZ = string.Empty;
						string datBerOrt = string.Empty;
						string datBerTel = string.Empty;
						string datBerEmail = string.Empty;
						string datBerWeb = string.Empty;
						string datBerIsCompany = "1";
						if (!string.IsNullOrEmpty(g.SlEmail))
						{
							var splSlEmail = g.SlEmail.Split('|');
							// Email 
							slEmail = splSlEmail.Length >= 1 ? splSlEmail[0] : "";
							// Web 
							slWeb = splSlEmail.Length > 1 ? splSlEmail[1] : "";
							// DatBerName
							datBerName = splSlEmail.Length > 2 ? splSlEmail[2] : "";
							// DatBerStrasse 
							datBerStrasse = splSlEmail.Length > 3 ? splSlEmail[3] : "";
							// DatBerPlz 
							datBerPLZ = splSlEmail.Length > 4 ? splSlEmail[4] : "";
							// DatBerOrt 
							datBerOrt = splSlEmail.Length > 5 ? splSlEmail[5] : "";
							// DatBerTel 
							datBerTel = splSlEmail.Length > 6 ? splSlEmail[6] : "";
							// DatBerEmail 
							datBerEmail = splSlEmail.Length > 7 ? splSlEmail[7] : "";
							// DatBerWeb 
							datBerWeb = splSlEmail.Length > 8 ? splSlEmail[8] : "";
							// DatBerIsCompany
							datBerIsCompany = splSlEmail.Length > 9 ? splSlEmail[9] : "1";
						}
						#endregion 

						#region //Operational Array SlTel
						// Tel
						string slTel = string.Empty;
						string certificateCharacteristics = string.Empty;
						// SlTel holds the telephone number and, after a '|', the certificate
						// characteristics, e.g. "0123|ABC" gives SlTel "0123" and
						// ActiveCertificateCharacteristics "ABC".
						if (!string.IsNullOrEmpty(g.SlTel))
						{
							var splSlTel = g.SlTel.Split('|');
							// Tel
							slTel = splSlTel.Length >= 1 ? splSlTel[0] : "";
							// Certificatecharecteristic
							certificateCharacteristics = splSlTel.Length > 1 ? splSlTel[1] : "";
						}
						#endregion 

						#region //Operational Array SlSignatur
						generalEntity.SlTel = slTel;
						generalEntity.SlEmail = slEmail;
						generalEntity.SlWeb = slWeb;
						// The signature fields other than the PIN are copied unchanged.
						generalEntity.SlSignatur = g.SlSignatur;
						generalEntity.SlSignaturType = g.SlSignaturType;
						generalEntity.SlStickName = g.SlStickName;


						#endregion 

						#region //Operational Array SlCardName
						// slSignaturePin
						string slSignaturPin = string.Empty;
						string slSignatureSavePin = "1";
						if (!string.IsNullOrEmpty(g.SlCardName))
						{
							var splCardName = g.SlCardName.Split('|');

							// slSignaturePin
							slSignaturPin = splCardName.Length >= 1 ? splCardName[0] : "";
							// slSignatureSavePin
							// If SlCardName has only one field, the save-pin value becomes an
							// empty string here, not the "1" used when SlCardName is empty.
							slSignatureSavePin = splCardName.Length > 1 ? splCardName[1] : "";
						}

						// The first SlCardName field is the PIN and the second the save-pin flag.
						generalEntity.SlSignaturePin = slSignaturPin;
				  

						#endregion 

						// The flag is true only when the second SlCardName field is exactly "1"; an
						// empty SlCardName defaults to "1" and so also yields true.
						generalEntity.SlSignatureSavePin = (string.Compare(slSignatureSavePin, "1") == 0) ? true : false;
						// The decrypt-certificate field has no old source and starts empty.
						generalEntity.SlDecryptCertificate = string.Empty;
						generalEntity.DatBerName = datBerName;
						generalEntity.DatBerStrasse = datBerStrasse;
						generalEntity.DatBerPlz = datBerPLZ;
						generalEntity.DatBerOrt = datBerOrt;
						generalEntity.DatBerTel = datBerTel;
						generalEntity.DatBerEmail = datBerEmail;
						generalEntity.DatBerWeb = datBerWeb;
						// Only an exact "1" yields true, so an empty SlEmail or one with fewer
						// than ten fields counts as a company, while "0" or any other text does
						// not.
						generalEntity.DatBerProviderIsCompany = (string.Compare(datBerIsCompany, "1") == 0) ? true : false;
						generalEntity.CertificateNumber = g.CertificateNumber;
						generalEntity.HttpsUseProxy = g.HttpsUseProxy;
						generalEntity.HttpsUseUrl = g.HttpsUseUrl;
						generalEntity.HttpsAuthentifyProxy = g.HttpsAuthentifyProxy;
						generalEntity.HttpsIp = g.HttpsIp;
						generalEntity.HttpsIpPort = g.HttpsIpPort;
						generalEntity.HttpsUrl = g.HttpsUrl;
						generalEntity.HttpsUrlPort = g.HttpsUrlPort;
						// The old key is carried over, so the new row keeps the source row's key.
						generalEntity.Key = g.Key;
						generalEntity.ActiveCertificateCharacteristics = certificateCharacteristics;

						count++;
					}

					ts.Complete();
                    this._outputMessage += string.Format("UpdateGeneralTable: Es wurden {0} Datensätze in die neue Tabelle übernommen", count);
                    this._outputMessage += "\n";
				}
			}

            this._outputMessage += "UpdateGeneralTable erfolgreich durchgeführt";
            this._outputMessage += "\n";
			return true;
		}

		/// <summary>
		/// Update the SendCase table in the Magpie db
		/// </summary>
		/// <returns>true if update was successfull otherwise false.</returns>
		private bool UpdateSendCaseTable()
		{
			// Only Guid and Key are carried into the Magpie send-case rows.
			var sendCasesEntityList = _elsterDataServer.GetSendCasesList();
			if (sendCasesEntityList == null)
			{
				this._outputMessage += "UpdateSendCaseTable: sendCasesEntityList == null";
				this._outputMessage += "\n";
				return false;
			}
			using (new EntityContextScope(this._magpieDataServer.GetEntityContextScope()))
			{
				//copy to send cases table
				int count = 0;
				var entityAccessorSendCasesMagpie = new EntityAccessor<Lannetra.Components.Elster.DataServer.SendCasesEntity>();
				if (entityAccessorSendCasesMagpie == null)
				{
					this._outputMessage += "UpdateSendCaseTable: entityAccessorSendCasesMagpie == null";
					this._outputMessage += "\n";
					return false;
				}

				using (EntityTransactionScope ts = new EntityTransactionScope())
				{
					foreach (Tallatix.Elster.DataServer.SendCasesEntity sc in sendCasesEntityList)
					{
						var sendCaseEntityMagpie = entityAccessorSendCasesMagpie.New();
						sendCaseEntityMagpie.Guid = sc.Guid;
						sendCaseEntityMagpie.Key = sc.Key;

						count++;
					}

					ts.Complete();
                    this._outputMessage += string.Format("UpdateSendCaseTable: Es wurden {0} Datensätze in die neue Tabelle übernommen", count);
                    this._outputMessage += "\n";
				}
			}

            this._outputMessage += "UpdateSendCaseTable erfolgreich durchgeführt";
            this._outputMessage += "\n";
			return true;
		}

		/// <summary>
		/// Update the TaxData table in the Magpie db
		/// </summary>
		/// <returns>true if update was successfull otherwise false.</returns>
		private bool UpdateTaxDataTable()
		{
			// A null list fails the step; an empty list completes an empty scope and reports 0
			// rows.
			var taxDataEntityList = this._elsterDataServer.GetTaxDataList();
			if (taxDataEntityList == null)
			{
                this._outputMessage += "UpdateTaxDataTable: taxDataEntityList == null";
                this._outputMessage += "\n";
                return false;
			}
			using (new EntityContextScope(this._magpieDataServer.GetEntityContextScope()))
			{
				//copy to tax data and blob data tables
				int count = 0;
				var entityAccessorTaxDataMagpie = new EntityAccessor<Lannetra.Components.Elster.DataServer.TaxDataEntity>();
				var entityAccessorBlobDataMagpie = new EntityAccessor<Lannetra.Components.Elster.DataServer.BlobDataEntity>();
				if (entityAccessorTaxDataMagpie == null ||
					entityAccessorBlobDataMagpie == null)
				{
                    this._outputMessage += "UpdateTaxDataTable: entityAccessorTaxDataMagpie == null || entityAccessorBlobDataMagpie == null";
                    this._outputMessage += "\n";
                    return false;
				}

				using (EntityTransactionScope ts = new EntityTransactionScope())
				{
					// Each source row is split into a TaxData row and a BlobData row, linked by
					// giving TaxDataGuid the same Guid.
					foreach (Tallatix.Elster.DataServer.TaxDataEntity sc in taxDataEntityList)
					{
						var magpieTaxNoteData = entityAccessorTaxDataMagpie.New();
						var magpieBlobData = entityAccessorBlobDataMagpie.New();
						magpieTaxNoteData.Guid = sc.Guid;
                        magpieBlobData.TaxDataGuid = sc.Guid;
						magpieTaxNoteData.Version = sc.Version;
						magpieTaxNoteData.Creator = sc.Creator;
						magpieTaxNoteData.NameSpace1 = sc.NameSpace1;
						magpieTaxNoteData.PgmName = sc.PgmName;
						magpieTaxNoteData.PgmId = sc.PgmId;
						magpieTaxNoteData.AppTitle = sc.AppTitle;
						magpieTaxNoteData.RegPath = sc.RegPath;
						magpieTaxNoteData.Testmerker = sc.Testmerker;
						magpieTaxNoteData.Preview = sc.Preview;
						magpieTaxNoteData.TransferTicket = sc.TransferTicket;
						magpieTaxNoteData.NutzdatenTicket = sc.NutzdatenTicket;
						magpieTaxNoteData.EStTeleNummer = sc.EStTeleNummer;
						magpieTaxNoteData.FirmaId = sc.FirmaId;
						magpieTaxNoteData.Firma1 = sc.Firma1;
						magpieTaxNoteData.Firma2 = sc.Firma2;
						magpieTaxNoteData.Strasse = sc.Strasse;
						magpieTaxNoteData.Plz = sc.Plz;
						magpieTaxNoteData.Ort = sc.Ort;
						magpieTaxNoteData.Tel = sc.Tel;
						magpieTaxNoteData.Email = sc.Email;
						magpieTaxNoteData.Web = sc.Web;
						magpieTaxNoteData.FaName = sc.FaName;
						magpieTaxNoteData.FaStrasse = sc.FaStrasse;
						magpieTaxNoteData.FaPlz = sc.FaPlz;
						magpieTaxNoteData.FaOrt = sc.FaOrt;
						magpieTaxNoteData.FaTel = sc.FaTel;
						magpieTaxNoteData.FaEmail = sc.FaEmail;
						magpieTaxNoteData.FaWeb = sc.FaWeb;
						magpieTaxNoteData.SteuerNr = sc.SteuerNr;
						magpieTaxNoteData.SteuerId = sc.SteuerId;
						magpieTaxNoteData.BundesLand = sc.BundesLand;
						magpieTaxNoteData.DatWVonJahr = sc.DatWVonJahr;
						magpieTaxNoteData.DatWBisJahr = sc.DatWBisJahr;
						magpieTaxNoteData.DatEndElsSend = sc.DatEndElsSend;
						magpieTaxNoteData.VonMonat = sc.VonMonat;
						magpieTaxNoteData.BisMonat = sc.BisMonat;
						magpieTaxNoteData.IsKorrektur = sc.IsKorrektur;
						magpieTaxNoteData.IsKennz39ToSend = sc.IsKennz39ToSend;
						magpieTaxNoteData.DatLiefTransfHead = sc.DatLiefTransfHead;
						magpieTaxNoteData.DatLiefNuDaHead = sc.DatLiefNuDaHead;
						magpieTaxNoteData.DatLiefName = sc.DatLiefName;
						magpieTaxNoteData.DatLiefStrasse = sc.DatLiefStrasse;
						magpieTaxNoteData.DatLiefPlz = sc.DatLiefPlz;
						magpieTaxNoteData.DatLiefOrt = sc.DatLiefOrt;
						magpieTaxNoteData.DatLiefTel = sc.DatLiefTel;
						magpieTaxNoteData.DatLiefEmail = sc.DatLiefEmail;
						magpieTaxNoteData.DatLiefWeb = sc.DatLiefWeb;
						magpieTaxNoteData.DatSendName = sc.DatSendName;
						magpieTaxNoteData.DatSendStrasse = sc.DatSendStrasse;
						magpieTaxNoteData.DatSendPlz = sc.DatSendPlz;
						magpieTaxNoteData.DatSendOrt = sc.DatSendOrt;
						magpieTaxNoteData.DatSendTel = sc.DatSendTel;
						magpieTaxNoteData.DatSendEmail = sc.DatSendEmail;
						magpieTaxNoteData.DatSendWeb = sc.DatSendWeb;
						magpieTaxNoteData.Zeitraum = sc.Zeitraum;
						magpieTaxNoteData.Ident = sc.Ident;
						magpieTaxNoteData.Status = sc.Status;
						magpieTaxNoteData.SendAfterGuid = sc.SendAfterGuid;
						magpieTaxNoteData.DateSupplied = sc.DateSupplied;
						magpieTaxNoteData.DateDelivered = sc.DateDelivered;
						magpieTaxNoteData.UserIdAuthor = sc.UserIdAuthor;
						magpieTaxNoteData.UserIdSender = sc.UserIdSender;
						// Printform is stored under the new name Materialnummer.
						magpieTaxNoteData.Materialnummer = sc.Printform;
						magpieTaxNoteData.IsProducerTest = sc.IsProducerTest;
						magpieTaxNoteData.IsTest = sc.IsTest;
						magpieTaxNoteData.IsRepetition = sc.IsRepetition;
						magpieTaxNoteData.IsCorrection = sc.IsCorrection;
						magpieTaxNoteData.IsToAssignAsSended = sc.IsToAssignAsSended;
						magpieTaxNoteData.IsTransferRefund = sc.IsTransferRefund;
						magpieTaxNoteData.IsRecallDebtOrder = sc.IsRecallDebtOrder;
						magpieTaxNoteData.TaxType = sc.TaxType;
						magpieTaxNoteData.Year = sc.Year;
						magpieTaxNoteData.Code = sc.Code;
						magpieTaxNoteData.FedTaxNr = sc.FedTaxNr;
						magpieTaxNoteData.TaxIdentNr = sc.TaxIdentNr;
						// The old reserve columns feed new named fields: the text columns become
						// CompanyGuid, a date and EricTransferHandle, the flag becomes HideTaxCase
						// and the int becomes EricReturnCode.
						magpieTaxNoteData.CompanyGuid = sc.ReserveText1;
						// ReserveText2 is parsed into a date by GetDateFromString rather than
						// copied as text.
						magpieTaxNoteData.DateAbrech = Lannetra.Components.ElsterUtilities.XmlUtils.GetDateFromString(sc.ReserveText2);
						magpieTaxNoteData.EricTransferHandle = sc.ReserveText3;
						magpieTaxNoteData.HideTaxCase = sc.ReserveFlag1;
						magpieTaxNoteData.EricReturnCode = sc.ReserveInt1;
						// Large payloads go to the blob row, including the three reserve blobs
						// under their new names.
						magpieBlobData.Data = sc.Data;
						magpieBlobData.Result = sc.Result;
						magpieBlobData.Protocol = sc.Protocol;
						magpieBlobData.Employees = sc.Employees;
						magpieBlobData.PdfProtocol = sc.PdfProtocol;
						magpieBlobData.ElstamListenabhBest = sc.ReserveBlob1;
						magpieBlobData.PdfInfoProtocol = sc.ReserveBlob2;
						magpieBlobData.SendCaseCertificateCharacteristics = sc.ReserveBlob3;

						count++;
					}

					ts.Complete();
                    this._outputMessage += string.Format("UpdateTaxDataTable: Es wurden {0} Datensätze in die neue Tabelle übernommen", count);
                    this._outputMessage += "\n";
				}
			}

            this._outputMessage += "UpdateTaxDataTable erfolgreich durchgeführt";
            this._outputMessage += "\n";
			return true;
		}
		#endregion
	}
}
