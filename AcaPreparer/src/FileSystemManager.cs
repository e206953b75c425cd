/*
 * Manages a session's data folders on disk: a working copy, a per-company draft folder and
 * timestamped history folders, all located through BratalinSettings. Draft and history saves copy
 * the working folder's top-level files out, point the audit file's status and package AefPath at
 * the copied database, save the audit file and copy the two company config files. Reload does the
 * reverse, copying the folder named by the audit file into a cleared working folder. Copies are
 * flat, and clearing a folder keeps its root.
 */
using System;
using System.IO;
using System.Linq;

using AcaSupport;

namespace AcaPreparer
{
	public static class FileSystemManager
	{
		public enum BratalinDataFolder { Working, Draft, History }

		/// <summary>
		/// Returns "" without touching the disk when the root is empty; otherwise creates the
		/// folder that will hold the file. A filename with no dot is taken as a folder, so "Forms"
		/// creates Root\Forms, while "data.db" only ensures Root.
		/// </summary>
		public static string GetPath(BratalinDataFolder dataFolder, string filename)
		{
			// GetRootPath throws ArgumentOutOfRangeException for History, so only Working and
			// Draft work here.
			var rootPath = GetRootPath(dataFolder);
			if (rootPath == "")
			{
				return "";
			}

			var filepath = Path.Combine(rootPath, filename);
			var folder = Path.GetDirectoryName(filepath);
			if (!filename.Contains("."))
			{
				// it's just a folder, so set folder anyway
				folder = filepath;
			}
			EnsurePathExists(folder);

			return filepath;
		}

		private static void EnsurePathExists(string folder)
		{
			Logger.Log("Ensuring directory {0} exists...", folder);
			// CreateDirectory also creates missing parent folders, and does nothing when the
			// folder already exists.
			Directory.CreateDirectory(folder);
		}

		/// <summary>
		/// The working folder is always emptied first, even when isForNew is false.
		/// </summary>
		public static void SetUpNewWorkingFolder(bool isForNew)
		{
			Logger.Log("Setting up new working folder...");
			ClearWorkingFolder();
			if (isForNew)
			{
				// Each file is copied in its own try, so a missing or failing file is skipped
				// silently without stopping the other copies.
				try{ FileBackup.CopyFile(Path.Combine(BratalinSettings.Locations.BratalinTempFolder, BratalinSettings.FileNames.CompanyEiniFileName), BratalinSettings.Locations.WorkingCopyFolder); }catch { }
				try{ FileBackup.CopyFile(Path.Combine(BratalinSettings.Locations.BratalinTempFolder, BratalinSettings.FileNames.CompanyIniFileName), BratalinSettings.Locations.WorkingCopyFolder); }catch { }
				try{ FileBackup.CopyFile(Path.Combine(BratalinSettings.Locations.BratalinTempFolder, "OriginalAuf.zip"), BratalinSettings.Locations.WorkingCopyFolder); }catch { }
			}
		}

		public static void ObscureAuditFile(string auditFilename)
		{
			// Renames the audit file instead of deleting it, appending ".StartOver" and the
			// current time in MMddyyyyhhmmsstt format (12-hour clock with AM/PM). File.Move throws
			// if the new name already exists.
			File.Move(auditFilename, auditFilename + ".StartOver" + DateTime.Now.ToString("MMddyyyyhhmmsstt"));	
		}

		public static void SaveToDraftFolder()
		{
			Logger.Log("Saving to draft folder...");

			// The files are copied first, and then both AefPath values are pointed at the draft
			// copy of the database before the audit file is saved.
			copyFolder(BratalinDataFolder.Working, BratalinDataFolder.Draft);

			// update audit file with proper path
			AuditFile.Instance.CurrentStatus.AefPath = GetPath(BratalinDataFolder.Draft, BratalinSettings.FileNames.DatabaseFileName);
			AuditFile.Instance.CurrentPackage.AefPath = GetPath(BratalinDataFolder.Draft, BratalinSettings.FileNames.DatabaseFileName);


			// Saves to the temporary audit path; only SaveToHistoryFolder writes the main audit
			// path.
			AuditFile.Instance.Save(BratalinSettings.Paths.TemporaryAuditFilePath);

			// save out the config files
			FileBackup.CopyFile(GetPath(BratalinDataFolder.Working, BratalinSettings.FileNames.CompanyEiniFileName), BratalinSettings.Locations.CompanyDraftFolder);
			// Only the ini copy passes overwrite: true; the eini copy uses FileBackup.CopyFile's
			// default.
			FileBackup.CopyFile(GetPath(BratalinDataFolder.Working, BratalinSettings.FileNames.CompanyIniFileName), BratalinSettings.Locations.CompanyDraftFolder, overwrite: true);
		}

		/// <summary>
		/// Same steps as SaveToDraftFolder, with SuspendedSession set to true before the audit file
		/// is saved, so the saved file carries the flag.
		/// </summary>
		public static void SaveToSuspendedSessionToDraftFolder()
		{
			Logger.Log("Saving suspended session to draft folder...");

			copyFolder(BratalinDataFolder.Working, BratalinDataFolder.Draft);

			// update audit file with proper path
			AuditFile.Instance.CurrentStatus.AefPath = GetPath(BratalinDataFolder.Draft, BratalinSettings.FileNames.DatabaseFileName);
			AuditFile.Instance.CurrentPackage.AefPath = GetPath(BratalinDataFolder.Draft, BratalinSettings.FileNames.DatabaseFileName);

			// set the suspended session flag
			AuditFile.Instance.SuspendedSession = true;

			AuditFile.Instance.Save(BratalinSettings.Paths.TemporaryAuditFilePath);

			// save out the config files
			FileBackup.CopyFile(GetPath(BratalinDataFolder.Working, BratalinSettings.FileNames.CompanyEiniFileName), BratalinSettings.Locations.CompanyDraftFolder);
			FileBackup.CopyFile(GetPath(BratalinDataFolder.Working, BratalinSettings.FileNames.CompanyIniFileName), BratalinSettings.Locations.CompanyDraftFolder, overwrite: true);
		}

		public static void Reload()
		{
			var sourcePath = AuditFile.Instance.CurrentStatus.AefPath;
			// AefPath may hold either the database file or its folder; a last segment containing a
			// dot is treated as a file and cut back to its directory.
			if (Path.GetFileName(sourcePath).Contains("."))
			{
				// was a full file path, so get directory
				sourcePath = Path.GetDirectoryName(sourcePath);
			}
			var targetPath = GetRootPath(BratalinDataFolder.Working);
			// Clearing the working folder when it is also the source would delete the files about
			// to be copied, so this returns early. The check is an exact string comparison.
			if (sourcePath == targetPath)
			{
				return;
			}

			ClearWorkingFolder();
			// Only for filing year 2015 are form files first copied into the source folder; the
			// copy below then carries them into the working folder.
			if (AuditFile.Instance.FilingYear == 2015)
			{
				_copyForms(sourcePath);
			}
			Logger.Log("Reloading from folder {0}...", sourcePath);
			copyFolder(sourcePath, targetPath);

			// update audit file with proper path
			AuditFile.Instance.CurrentStatus.AefPath = GetPath(BratalinDataFolder.Working, BratalinSettings.FileNames.DatabaseFileName);
			AuditFile.Instance.CurrentPackage.AefPath = GetPath(BratalinDataFolder.Working, BratalinSettings.FileNames.DatabaseFileName);
		}

		private static void _copyForms(string sourcePath)
		{
			// The forms folder is the configured app folder, or its Forms subfolder when the
			// setting does not already end in "forms" (case ignored, backslashes at either end
			// trimmed).
			string formsDir = BratalinSettings.GetSetting<string>("ConfigIni.AppDir");
			if (!formsDir.ToLower().Trim('\\').EndsWith("forms"))
			{
				formsDir = Path.Combine(formsDir, "Forms");
			}
			string historyDir = sourcePath;
			var failList = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();
			try
			{
				Logger.Log("Copying 2015 forms to local history folder \"{0}\"...", sourcePath);
				string[] _1095B = new string[] { "1095-B_NOTICE_2015.AFM", "1095-B_PAGE_2_2015.AFM", "1095-B_PAGE_2_EMPLOYEE_2015.AFM", "1095-B_PAGE_2_EMPLOYER_2015.AFM", "1094-B_FORM_2015.AFM", "1095-B_EMPLOYEE_2015.AFM", "1095-B_EMPLOYER_2015.AFM", "1095-B_FORM_2015.AFM" };
				string[] _1095C = new string[] { "1095-C_PAGE_2_EMPLOYEE_2015.AFM", "1095-C_PAGE_2_EMPLOYER_2015.AFM", "1094-C_FORM_2015.AFM", "1094-C_PAGE_2_2015.AFM", "1094-C_PAGE_3_2015.AFM", "1095-C_EMPLOYEE_2015.AFM", "1095-C_EMPLOYER_2015.AFM", "1095-C_FORM_2015.AFM", "1095-C_NOTICE_2015.AFM", "1095-C_PAGE_2_2015.AFM" };
				Action<string> _copyFile = (fileName) =>
				{
					try
					{
						// Each form loses "_2015." from its name, so 1095-C_FORM_2015.AFM is
						// stored as 1095-C_FORM.AFM. File.Copy without overwrite fails if that
						// name already exists.
						File.Copy(Path.Combine(formsDir, fileName), Path.Combine(historyDir, fileName.Replace("_2015.", ".")));
					}
					catch (Exception ex)
					{
						// Failures are grouped by message; every missing-file message folds into
						// one key, so all missing forms are listed together.
						string exKey = ex.Message;
						if (exKey.ToLower().StartsWith("could not find file")) { exKey = "Could not find file(s)."; }
						if (!failList.ContainsKey(exKey)) { failList.Add(exKey, new System.Collections.Generic.List<string>()); }
						failList[exKey].Add(fileName);
					}
				};
				if (BratalinSettings.FormSeries.Letter == "B")
				{
					foreach (string formBFile in _1095B)
					{
						_copyFile(formBFile);
					}
				}
				else if (BratalinSettings.FormSeries.Letter == "C")
				{
					foreach (string formCFile in _1095C)
					{
						_copyFile(formCFile);
					}
				}
				else
				{
					// Exceptions inside this try, including the two thrown here, are caught below
					// and only logged, so Reload goes on copying.
					throw new Exception("Unknown form series (not B or C).");
				}
				if (failList.Count > 0)
				{
					// Example line: "Could not find file(s). Form(s): 1094-C_FORM_2015.AFM,
					// 1095-C_FORM_2015.AFM". A period is added only when the key does not already
					// end in punctuation.
					throw new Exception(string.Join(Environment.NewLine, failList.Select(f => string.Format("{0}{1} Form(s): {2}", f.Key, char.IsPunctuation(f.Key.Last()) ? "" : ".", string.Join(", ", f.Value)))));
				}
				Logger.Log("Success copying forms to local history folder.");
			}
			catch (Exception ex)
			{
				// A multi-line message starts on its own line; a single-line message follows a
				// space.
				Logger.Log("Failed to copy forms from \"{0}\" to local history folder \"{1}\":{2}{3}", formsDir, historyDir, (ex.Message.Contains(Environment.NewLine) ? Environment.NewLine : " "), ex.Message);
			}
		}

		public static void SaveToHistoryFolder()
		{
			Logger.Log("Saving to history folder...");
			// Each history save gets a new folder named from the form's short name and the current
			// time in yyyyMMddhhmmss format.
			var historyPath = Path.Combine(BratalinSettings.Locations.MainHistoryFolder, string.Format("{0}_{1}", BratalinSettings.FormSeries.ProperShortFormName, DateTime.Now.ToString("yyyyMMddhhmmss")));

			copyFolder(GetRootPath(BratalinDataFolder.Working), historyPath);

			// save new audit file
			var dbPath = Path.Combine(historyPath, BratalinSettings.FileNames.DatabaseFileName);
			AuditFile.Instance.CurrentStatus.AefPath = dbPath;
			AuditFile.Instance.CurrentPackage.AefPath = dbPath;
			// The audit file is saved twice, to the main audit path and inside the history folder,
			// and both copies point at the history database.
			AuditFile.Instance.Save(BratalinSettings.Paths.AuditFilePath);
			AuditFile.Instance.Save(System.IO.Path.Combine(historyPath, BratalinSettings.FileNames.AuditFileName));

			// save out the config files
			FileBackup.CopyFile(GetPath(BratalinDataFolder.Working, BratalinSettings.FileNames.CompanyEiniFileName), BratalinSettings.Locations.MainHistoryFolder);
			// The config files go to the main history folder, not the timestamped subfolder, and
			// the ini copy overwrites any earlier one.
			FileBackup.CopyFile(GetPath(BratalinDataFolder.Working, BratalinSettings.FileNames.CompanyIniFileName), BratalinSettings.Locations.MainHistoryFolder, true);
		}

		private static void copyFolder(BratalinDataFolder source, BratalinDataFolder target)
		{
			var sourcePath = GetRootPath(source);
			var targetPath = GetRootPath(target);

			copyFolder(sourcePath, targetPath);
		}

		/// <summary>
		/// Copies top-level files only. Any failure is rethrown as FileNotFoundException naming the
		/// file and target, with the original as inner exception, and the files after it are not
		/// copied.
		/// </summary>
		private static void copyFolder(string sourcePath, string targetPath)
		{
			foreach (var file in Directory.GetFiles(sourcePath))
			{
				try
				{
					FileBackup.CopyFile(file, Path.Combine(targetPath, Path.GetFileName(file)));
				}
				catch (Exception ex)
				{
					throw new FileNotFoundException("The file \"" + file + "\" could not be copied to \"" + targetPath + "\": " + ex.Message, file, ex);
				}
			}
		}

		public static void ClearWorkingFolder()
		{
			Logger.Log("Clearing working folder...");
			deleteFolder(GetRootPath(BratalinDataFolder.Working), false);
		}

		public static void ClearDraftFolder()
		{
			Logger.Log("Clearing draft folder...");
			deleteFolder(GetRootPath(BratalinDataFolder.Draft), false);
			// Also removes the crash and temporary audit files and the draft config copies, each
			// skipped if absent.
			DeleteFile(BratalinSettings.Paths.CrashAuditFilePath);
			DeleteFile(BratalinSettings.Paths.TemporaryAuditFilePath);
			// delete the config files too
			DeleteFile(System.IO.Path.Combine(BratalinSettings.Locations.CompanyDraftFolder, BratalinSettings.FileNames.CompanyEiniFileName));
			DeleteFile(System.IO.Path.Combine(BratalinSettings.Locations.CompanyDraftFolder, BratalinSettings.FileNames.CompanyIniFileName));
		}

		/// <summary>
		/// With includeRoot false, subfolders are deleted recursively and top-level files one by
		/// one, leaving an empty root. A missing folder is a no-op.
		/// </summary>
		private static void deleteFolder(string folder, bool includeRoot)
		{
			if (!Directory.Exists(folder))
			{
				return;
			}
			if (includeRoot)
			{
				Logger.Log("Deleting directory \"{0}\"...", folder);
				Directory.Delete(folder, true);
				return;
			}
			foreach (var subfolder in Directory.GetDirectories(folder))
			{
				Logger.Log("Deleting directory \"{0}\"...", subfolder);
				Directory.Delete(subfolder, true);
			}
			foreach (var file in Directory.GetFiles(folder))
			{
				DeleteFile(file);
			}
		}

		public static void DeleteFile(string file)
		{
			// A missing file is ignored, so callers need not check first.
			if (!File.Exists(file))
			{
				return;
			}
			Logger.Log("Deleting file \"{0}\"...", file);
			File.Delete(file);
		}

		public static string GetRootPath(BratalinDataFolder dataFolder)
		{
			// Only Draft and Working have roots; any other value, History included, throws
			// ArgumentOutOfRangeException.
			switch (dataFolder)
			{
				case BratalinDataFolder.Draft:
					return BratalinSettings.Locations.CompanyDraftDatabaseFolder;
				case BratalinDataFolder.Working:
					return BratalinSettings.Locations.WorkingCopyFolder;
				default:
					throw new ArgumentOutOfRangeException(nameof(dataFolder));
			}
		}

	}
}
