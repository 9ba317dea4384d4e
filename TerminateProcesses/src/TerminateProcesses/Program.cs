/*
 * Prepares a machine for installing or uninstalling the RALVAVAN applications. Main sets the
 * static install flag from an optional "uninstall" argument. In both modes it then checks SQL
 * Server data folders for pcsec database files tied to no known account, and offers to move those
 * files aside; when installing it also creates saved-files folders under Documents. The other
 * helpers back up VistaDB .vdb files to a dated "_uninstall event" folder, point the user at the
 * newest such backup, kill RALVAVAN processes, stop a Windows service and remove leftover program
 * and Start menu folders. Recursive folder scans go through getFolders, which appends to the
 * shared static foundFolders list, so callers empty it before a fresh scan.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Collections;
using Ralvavan.SQL;         //The utilities for localSql in RALVAVAN
using LocalRalvavanAccounts; //The utilities for localSql in RALVAVAN
namespace TerminateProcesses
{
    /// <summary>
    /// Program is both the entry point and the holder of the instance helpers; Main builds one
    /// instance to run them, while the two flags and foundFolders are static, so every instance
    /// reads and writes the same values.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Shared scratch list of full folder paths, filled by getFolders. getFolders only appends,
        /// so two scans without emptying the list in between leave both results in it.
        /// </summary>
        public static ArrayList foundFolders = new ArrayList();
        /// <summary>
        /// Guard for detect_MoveOldVistaDBfolders and kill_RalvavanProcesses: when true, both
        /// return at once. It starts false.
        /// </summary>
        private static bool stop=false; //to by-pass all
        /// <summary>
        /// True for installing, false when the first argument is "uninstall". When false, Main
        /// skips folder creation, and detect_OldVistaDB_backup and delete_OldRALVAVANFiles return
        /// at once.
        /// </summary>
        private static bool install = true;
        [STAThread]
        static void Main(string[] args)
        {
            // Only the first argument is read. Extra arguments are ignored, and any first argument
            // other than "uninstall" leaves install at its default of true.
            if (args != null)
            {
                if (args.Length > 0)
                {   //when called from uninstall process...
                    // The compare is on the lowercased argument, so "UNINSTALL" or "UnInstall"
                    // also switch to uninstall mode.
                    if (args[0].ToLower() == "uninstall")
                    {
                        install = false;
                    }
                }
            }
            else
            {
                install = true;
            }
            // The pcsec database check runs in both install and uninstall modes. Any exception it
            // lets out is swallowed here, so the folder creation below still runs.
            try
            {
                Program p = new Program();
                p.rename_Abandon_PcsecDatabaseFiles();
                
            }
            catch
            {
            }
            if (install)
            {
                try
                {
                    // All saved-files folders live under the user's Documents folder in "Ralvavan
                    // Saved Files".
                    string personal_folder = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Ralvavan Saved Files";
                    string folder = personal_folder + "\\Personal Settings\\";
                    // Directory.CreateDirectory also creates missing parents, so the first call
                    // also makes "Ralvavan Saved Files"; the Exists checks skip folders that are
                    // already there.
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                     folder = personal_folder + "\\SQL backup\\";
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    folder = personal_folder + "\\Notes\\";
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    folder = personal_folder + "\\Emails\\";

                }
                catch
                {
                }
            }
        }
        

        /// <summary>
        /// Backs up VistaDB data files. For each folder under Program Files\RALVAVAN\One Album
        /// Server whose path contains "vistadb", then each subfolder whose path contains "data",
        /// every file with "vdb" in its extension is copied flat into one dated folder under the
        /// Documents SQL backup area. If the server folder is missing, nothing is created or
        /// copied.
        /// </summary>
        private void detect_MoveOldVistaDBfolders()
        {
            if (stop) return;
            //detect all vistaDB folders
            string folderStart = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\RALVAVAN\\One Album Server";
            if (Directory.Exists(folderStart))
            {
                string[] folders = Directory.GetDirectories(folderStart);
                if (folders == null) return;
                // The date parts are taken from the month/day/year date split on '/', whatever the
                // system's date format; e.g. "3/5/2024" gives "2024-3-5".
                string[] timeParts = DateTime.Now.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');
                string dateStamp = timeParts[2] + "-" + timeParts[0] + "-" + timeParts[1];

                // The "_uninstall event" suffix is what detect_OldVistaDB_backup searches for. The
                // stamp has day resolution, so runs on the same day share this folder. A file
                // copied later replaces an earlier file of the same name, even one from a
                // different data folder.
                string timeStamp_folder = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Ralvavan Saved Files\\SQL backup\\VistaDb\\" + dateStamp + "_uninstall event";
                if (!Directory.Exists(timeStamp_folder))
                {
                    Directory.CreateDirectory(timeStamp_folder);
                }
                foreach (string current in folders)
                {
                    // The match is on the lowercased full path, so a folder is picked whenever
                    // "vistadb" appears anywhere in its path, e.g. "WWWROOT_vistaDb". The "data"
                    // test below works the same way.
                    if (current.ToLower().IndexOf("vistadb") > -1)
                    {   //identified vistaDb folder
                        // Any error while listing this folder's subfolders or files skips the rest
                        // of this VistaDB folder silently and moves on to the next one. Only a
                        // failed copy of a single file is reported to the user.
                        try
                        {
                            string[] subFolders = Directory.GetDirectories(current);
                            if (subFolders == null) continue;
                            foreach (string dataFolder in subFolders)
                            {
                                if (dataFolder.ToLower().IndexOf("data") > -1)
                                {
                                    string[] dataFiles = Directory.GetFiles(dataFolder);
                                    if (dataFiles != null)
                                    {
                                        foreach (string dataFile in dataFiles)
                                        {
                                            // The extension test uses IndexOf, so any extension
                                            // that contains "vdb" counts, not only exactly ".vdb".
                                            if (Path.GetExtension(dataFile).ToLower().IndexOf("vdb") > -1)
                                            {
                                                try
                                                {
                                                    // File.Copy without the overwrite flag throws if the
                                                    // target exists, so an existing copy is deleted
                                                    // first. If the delete or the copy fails, the
                                                    // message below reports it and the loop goes on with
                                                    // the next file.
                                                    if (File.Exists(timeStamp_folder + "\\" + Path.GetFileName(dataFile))) File.Delete(timeStamp_folder + "\\" + Path.GetFileName(dataFile));
                                                    File.Copy(dataFile, timeStamp_folder + "\\" + Path.GetFileName(dataFile));
                                                }
                                                catch
                                                {
                                                    MessageBox.Show("RALVAVAN Database data files '" + dataFile + "' failed to backup. The data will not be restored for future installation.");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }

            }

        }
        /// <summary>
        /// Finds the most recently written "_uninstall event" backup folder that holds at least one
        /// .vdb file, opens it in Explorer and tells the user where to copy the files to restore
        /// them. Runs only when installing. The VistaDb backup folder must exist, because it is
        /// listed before the try, so a missing folder throws to the caller.
        /// </summary>
        private void detect_OldVistaDB_backup()
        {
            if (!install) return;
            //detect if we have new folder
            string folderStart = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Ralvavan Saved Files\\SQL backup\\VistaDb"; //use as startup
            string[] folders = Directory.GetDirectories(folderStart);
            try
            {
                if (folders != null)
                {
                    string folder = "";
                    if (install)
                    {
                        foreach (string current in folders)
                        {
                            // GetDirectories returns full paths, so the suffix always sits well
                            // past index 1 when present, and the test acts as a plain contains
                            // check.
                            if (current.ToLower().IndexOf("_uninstall event") > 1)
                            {   //found uninstall event
                              
                                string[] files = Directory.GetFiles(current);
                                if (files != null)
                                {
                                    foreach (string file in files)
                                    {
                                        // Only the first .vdb file in a folder is looked at,
                                        // because every branch below breaks out of the file loop;
                                        // that file just proves the folder holds a backup. The
                                        // folder becomes the choice if it is the first candidate
                                        // or if its last write time is later than the current
                                        // choice's. On a tie the earlier-listed folder stays. E.g.
                                        // folder A written at 10:00 and folder B at 11:00 gives B.
                                        if (Path.GetExtension(file).ToLower().IndexOf("vdb") > -1)
                                        {
                                            if (folder != "")
                                            {
                                                if (Directory.GetLastWriteTime(folder).CompareTo(Directory.GetLastWriteTime(current)) >= 0)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    folder = current;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                folder = current;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        {
                            string dataFolder;
                            // With no candidate folder nothing is shown. dataFolder is used only
                            // in the message text. Explorer is started first, then the code pauses
                            // one second before the modal message box appears.
                            if (folder != "")
                            {
                                 dataFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Ralvavan\\One Album Server\\WWWROOT_vistaDb\\Data";
                                Process.Start("Explorer.exe", folder);
                                System.Threading.Thread.Sleep(1000);
                                MessageBox.Show("The latest backup folder for 'RALVAVAN Personal Database-Light' is available at '" + folder + "'. You may restore the data later by copying them to the data folder at '" + dataFolder + "' when needed.");
                            }
                        }
                    }
                }

            }
            catch
            {
            }

        }

        /// <summary>
        /// Returns true when the process name starts with any listed name, ignoring case. It is a
        /// prefix test, so "PSBackup" also matches a process named "PSBackupHelper". An empty name
        /// matches none of the entries and returns false.
        /// </summary>
        private bool isRalvavanProcess(string name)
        {
            string[] names = { "Ralvavan File Sync",
                              "ralvavan_browser2",
                              "BelreTra",
                              "ralvavan lorrelix",
                              "ralvavan_quicknote",
                              "thumbnails_spinOff",
                              "FenneTro",
                              "PSImport",
                              "Ralvavan Folder Scanner_Local",
                              "PSBGui",
                             "PSBackup",
                              "RALVAVAN.FlashMessage",
                              "LocalRalvavanAccounts",
                              "Portfolio"
                         };

            if (names == null) return true;
            foreach (string local in names)
            {
                if (name.ToLower().StartsWith(local.ToLower()))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Kills every running process that isRalvavanProcess recognises. The process list is a
        /// snapshot taken before any prompt. The user is asked once, on the first match: Cancel
        /// warns and returns without killing anything, while Ok kills that process and every later
        /// match without asking again.
        /// </summary>
        private void kill_RalvavanProcesses()
        {
            bool firsttime = true;
            if (stop) return;
            Process[] currents = Process.GetProcesses();
            if (currents == null) return;
            foreach (Process currentProcess in currents)
            {
                try
                {
                    if (isRalvavanProcess(currentProcess.ProcessName))
                    {
                        if (firsttime)
                        {
                            DialogResult dr = MessageBox.Show("Found RALVAVAN applications that are still  running. Please quit the application then click Ok to proceed.", "Need to terminate RALVAVAN applications for installation", MessageBoxButtons.OKCancel);
                            if (dr == DialogResult.Cancel)
                            {
                                MessageBox.Show("Warning: The installation will not proceed properly due to some RALVAVAN applications are still running. Please cancel the installation wizard and try at a later time.");
                                return;
                            }
                            firsttime = false;
                        }
                        // Processes the user quit after the prompt are still in the snapshot. Kill
                        // on them throws, and the empty catch skips them, as it also does for a
                        // process that cannot be killed.
                        currentProcess.Kill();
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Removes a leftover Program Files\RALVAVAN tree and leftover RALVAVAN Start menu folders,
        /// each after a Yes/No prompt. Runs only when installing and only if the program folder
        /// exists. The RALVAVAN folder itself and the files directly in it are never deleted,
        /// because getFolders does not add its starting folder to the list.
        /// </summary>
        private void delete_OldRALVAVANFiles()
        {
            if (!install) return;
            string programFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\RALVAVAN";
            if (!Directory.Exists(programFolder)) return;
            if (foundFolders == null) return;
            // Empties the shared list, so only this tree's folders are walked and deleted.
            foundFolders.RemoveRange(0, foundFolders.Count);
            getFolders(programFolder);
            DialogResult dr = MessageBox.Show("Found an old RALVAVAN application folder \n(" + programFolder + ")\n that was not cleanup by Windows Installer. Do you want to remove it?", "RALVAVAN Installer Preparation", MessageBoxButtons.YesNo);
            if (dr == DialogResult.No)
            {
                MessageBox.Show("Warning****\nThe presense of old RALVAVAN application files may result in improper installation!!!");
                return;
            }
            if (foundFolders == null) return;
            // Deepest folders first, so each folder is emptied before its parent is deleted.
            foundFolders.Reverse();
            foreach (string current in foundFolders)
            {
                // Any folder whose path contains "\prep" (any case) keeps all its files, and so
                // does everything below it. Directory.Delete here is not recursive, so the parents
                // of such a folder stay non-empty and their deletes fail silently.
                if (Directory.Exists(current) && current.ToLower().IndexOf("\\prep") <= -1)
                {

                    string[] items = Directory.GetFiles(current);
                    if (items != null)
                    {
                        foreach (string item in items)
                        {
                            try
                            {
                                File.Delete(item);
                            }
                            catch
                            {
                            }
                        }
                        try
                        {
                            // foundFolders is reversed above, so a parent's subfolders are already gone.
                            Directory.Delete(current);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // Both Start menu checks share one try. If the first Directory.Delete throws, for
            // instance because that folder still has subfolders, the per-user check below is
            // skipped.
            try
            {
                string startfolder;
                string commonAppData = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // The all-users Start menu is built from the common application data folder, not
                // taken from a special-folder value.
                startfolder = commonAppData + "\\" + "Microsoft\\Windows\\Start Menu\\Programs\\RALVAVAN";
                if (Directory.Exists(startfolder))
                {
                    dr = MessageBox.Show("Found an old RALVAVAN startup folder \n(" + startfolder + ")\n that was not cleanup by Windows Installer. Do you want to remove it?", "RALVAVAN Installer Preparation", MessageBoxButtons.YesNo);
                    if (dr == DialogResult.Yes)
                    {
                        string[] items = Directory.GetFiles(startfolder);
                        if (items != null)
                        {
                            foreach (string item in items)
                            {
                                try
                                {
                                    File.Delete(item);
                                }
                                catch
                                {
                                }
                            }
                        }
                        Directory.Delete(startfolder);
                    }
                }
                // The same prompt and delete steps as above, for the current user's Start menu.
                startfolder = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) + "\\programs\\RALVAVAN";
                if (Directory.Exists(startfolder))
                {
                    dr = MessageBox.Show("Found an old RALVAVAN startup folder \n(" + startfolder + ")\n that was not cleanup by Windows Installer. Do you want to remove it?", "RALVAVAN Installer Preparation", MessageBoxButtons.YesNo);
                    if (dr == DialogResult.Yes)
                    {
                        string[] items = Directory.GetFiles(startfolder);
                        if (items != null)
                        {
                            foreach (string item in items)
                            {
                                try
                                {
                                    File.Delete(item);
                                }
                                catch
                                {
                                }
                            }
                        }
                        Directory.Delete(startfolder);
                    }
                }
            }
            catch
            {
            }

        }
        /// <summary>
        /// Looks in SQL Server data folders for files whose names start with "pcsec" and keeps
        /// those tied to account IDs from accountsIn_RALVAVAN_Database. It offers to move each
        /// other pcsec file into a time-stamped subfolder, with "_old" added to its name. It then
        /// warns about any account that lacks its .mdf or _log.ldf file.
        /// </summary>
        private void rename_Abandon_PcsecDatabaseFiles()
        {
            //scan thei folder
            string programFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Microsoft SQL Server";
            // foundFolders is shared with delete_OldRALVAVANFiles and filled by getFolders, so it is
            // emptied first to drop folders left by an earlier scan.
            foundFolders.RemoveRange(0, foundFolders.Count);
            ArrayList mainFolders = new ArrayList();
            if (Directory.Exists(programFolder))
            {
                getFolders(programFolder);
                if (foundFolders != null)
                {
                    foreach (string folder in foundFolders)
                    {
                        // The first pass needs a folder named exactly "data" in any case. The
                        // second pass uses EndsWith("\\data"), which is the same test on a full
                        // path.
                        if (Path.GetFileName(folder).ToLower() == "data")
                        {
                            mainFolders.Add(folder);
                        }
                    }
                }
            }
            programFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + " (x86)\\Microsoft SQL Server";
            if (Directory.Exists(programFolder))
            {
                // foundFolders is not emptied here, so this pass also walks the folders from the first
                // scan, and a data folder found earlier can be added to mainFolders a second time.
                getFolders(programFolder);
                if (foundFolders != null)
                {
                    foreach (string folder in foundFolders)
                    {
                        if (folder.ToLower().EndsWith("\\data"))
                        {
                            mainFolders.Add(folder);
                        }
                    }
                }
            }
            if (mainFolders == null) return;
            foreach (string startfolder in mainFolders)
            {   //goes with installed SQL's 'data' folder under Microsoft/Microsoft SQL Server 

                if (Directory.Exists(startfolder))
                {
                    // GetFiles lists only the top level, so files already moved into a saved
                    // subfolder are not seen again.
                    string[] items = Directory.GetFiles(startfolder);
                    ArrayList pcsecFiles = new ArrayList();
                    ArrayList confirmedKeepFile = new ArrayList();
                    bool pcsecISfound = false;
                    if (items != null)
                    {
                        foreach (string item in items)
                        {
                            if (Path.GetFileName(item).ToLower().StartsWith("pcsec"))
                            {//find all pcsec files
                                pcsecISfound = true;
                                pcsecFiles.Add(item);
                            }
                        }
                        if (pcsecISfound)
                        {
                            //get all dbuserIDs
                            ArrayList accounts = new ArrayList();
                            // The account source is picked from the folder path: a path without
                            // "mssql.1" queries the BuiltIn type, and a path containing it queries
                            // Local. Each data folder makes its own query.
                            if (startfolder.ToLower().IndexOf("mssql.1") < 0)
                            {   //this must be Builtin
                                ArrayList builtInIDs = accountsIn_RALVAVAN_Database(sqlTypes.BuiltIn);
                                if (builtInIDs != null)
                                {
                                    foreach (string builtInId in builtInIDs)
                                    {
                                        accounts.Add(builtInId);
                                    }
                                }
                            }
                            else
                            {
                                ArrayList LocalIDs = accountsIn_RALVAVAN_Database(sqlTypes.Local);
                                if (LocalIDs != null)
                                {
                                    foreach (string LocalId in LocalIDs)
                                    {
                                        accounts.Add(LocalId);
                                    }
                                }
                            }
                            if (pcsecFiles != null)
                            {
                                foreach (string current in pcsecFiles)
                                {   //compare with accounts
                                    string justFileName = Path.GetFileNameWithoutExtension(current).ToLower();
                                    // Files whose name contains "pcsecretary" are kept only when
                                    // at least one account was returned. With no accounts, they
                                    // are offered for moving like any other pcsec file.
                                    if (justFileName.IndexOf("pcsecretary") > -1)
                                    {   //retain master file
                                        if (accounts.Count > 0)
                                        {
                                            confirmedKeepFile.Add(current);
                                        }
                                    }
                                    else
                                    {
                                        if (accounts != null)
                                        {
                                            foreach (string actNo in accounts)
                                            {
                                                // The part of the name after the five-letter "pcsec"
                                                // prefix must equal an account ID, or the ID plus
                                                // "_log", ignoring case; the extension plays no part
                                                // here. E.g. "pcsec42.mdf" gives "42" and
                                                // "pcsec42_log.ldf" gives "42_log", so both are kept
                                                // for account "42". "pcsec42old.mdf" gives "42old"
                                                // and is not kept.
                                                string segment = 5 < justFileName.Length ? justFileName.Substring(5) : "";
                                                if ((segment == actNo.ToLower()) ||
                                                     (segment == actNo.ToLower() + "_log"))
                                                {
                                                    confirmedKeepFile.Add(current);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // One target folder per data folder, named to the minute by
                            // GenerateName and created only when the first file is moved. Two runs
                            // in the same minute share it. A move onto a name already there throws
                            // and goes to the warning below.
                            string old_Folder = startfolder + "\\" + GenerateName();

                            foreach (string current in pcsecFiles)
                            {
                                bool keep = false;
                                foreach (string keptfile in confirmedKeepFile)
                                {
                                    if (current.ToLower() == keptfile.ToLower())
                                    {
                                        keep = true;
                                        break;
                                    }
                                }
                                if (!keep)
                                {
                                    DialogResult dr = MessageBox.Show("An old RALVAVAN database \"" + current + "\" is found but it is not registered in the database.\nIt will cause a problem in the future.\nOk to rename it as \"" + current + "\"?", "Unregistered RALVAVAN database file found", MessageBoxButtons.YesNo);
                                    // The dialog offers only Yes and No, so any answer other than
                                    // No goes ahead with the move.
                                    if (dr != DialogResult.No)
                                    {
                                        try
                                        {
                                            try
                                            {
                                                if (!Directory.Exists(old_Folder))
                                                {
                                                    Directory.CreateDirectory(old_Folder);
                                                }
                                            }
                                            catch
                                            {
                                                // If the subfolder can't be created, the file is
                                                // renamed in place. old_Folder then stays pointed at
                                                // the data folder for this folder's remaining files.
                                                old_Folder = Path.GetDirectoryName(current);
                                            }
                                            // E.g. "pcsec7.mdf" becomes "RALVAVAN
                                            // Saved-20240305-0907\pcsec7_old.mdf" inside the same
                                            // data folder.
                                            string newFullName = old_Folder + "\\" + Path.GetFileNameWithoutExtension(current) + "_old" + Path.GetExtension(current);
                                            File.Move(current, newFullName);
                                        }
                                        catch
                                        {
                                            // A failed move, for instance on a file still held
                                            // open, leaves the file where it was. The user is
                                            // warned and the folder is opened in Explorer.
                                            MessageBox.Show("Warning:\nWe are having an issue dealing with an old RALVAVAN database file\n" + current.ToLower() + ".\nThis could be an issue. Please manually remove it if you can.");
                                            if (Directory.Exists(Path.GetDirectoryName(current)))
                                            {
                                                Process.Start("explorer.exe", Path.GetDirectoryName(current));
                                            }
                                        }
                                    }
                                }
                            }

                            //does any of the account fail to provide any databases (mdf/ldf) ?
                            if (accounts != null)
                            {
                                // Only kept files count. Each account needs exactly
                                // "pcsec<ID>.mdf" and "pcsec<ID>_log.ldf" among them, compared
                                // lowercased. E.g. for account 42, a kept "pcsec42.mdf" without a
                                // kept "pcsec42_log.ldf" triggers the warning. This check runs
                                // only for a data folder that held pcsec files, and a data folder
                                // listed twice in mainFolders repeats it.
                                foreach (string actNo in accounts)
                                {
                                    bool found_mdf = false;
                                    bool found_log = false;
                                    foreach (string keptfile in confirmedKeepFile)
                                    {
                                        string filename = Path.GetFileName(keptfile).ToLower();
                                        if (("pcsec" + actNo + ".mdf").ToLower() == filename)
                                        {
                                            found_mdf = true;
                                        }
                                        else if (("pcsec" + actNo + "_log.ldf").ToLower() == filename)
                                        {
                                            found_log = true;
                                        }
                                    }
                                    if (!found_mdf || !found_log)
                                    {
                                        MessageBox.Show("Warning:\nAn old RALVAVAN account ID=" + actNo + " does not have an RALVAVAN database file. This could be an issue for this installation.\nIf you run into an issue, you will need to RE-install again, after you have removed the \"Microsoft SQL Database\" using the Control Panel's remove applications tool (Add/Remove for XP, Programs/Feature for Vista).");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds every folder under parentFolder to foundFolders, depth first, each parent before its
        /// children; parentFolder itself is not added. Deep trees recurse once per level.
        /// </summary>
        private void getFolders(string parentFolder)
        {
            if (!Directory.Exists(parentFolder))
                return;
            // GetDirectories throws on a folder it can't read, such as one with access denied.
            // getFolders has no catch, so that exception ends the whole scan and reaches the
            // caller.
            string[] dirs = Directory.GetDirectories(parentFolder);
            if (dirs == null)
                return;
            foreach (string dir in dirs)
            {
                foundFolders.Add(dir);
                getFolders(dir);
            }
        }

        /// <summary>
        /// Builds a folder name from the local time, e.g. 5 March 2024 at 09:07 gives "RALVAVAN
        /// Saved-20240305-0907".
        /// </summary>
        private string GenerateName()
        {
            DateTime t = DateTime.Now;
            string Year, Month, Day, Hour, Minute;
            Year = t.Year.ToString();
            Month = t.Month.ToString("00");
            Day = t.Day.ToString("00");
            Hour = t.Hour.ToString("00");
            Minute = t.Minute.ToString("00");
            // Month, day, hour and minute are zero-padded and the hour is on the 24-hour clock, so
            // names of this form sort in time order.
            return "RALVAVAN Saved-" + Year + Month + Day + "-" + Hour + Minute;
        }


        /// <summary>
        /// identifies local Ralvavan Accounts
        /// </summary>
        /// <returns></returns>
        private ArrayList accountsIn_RALVAVAN_Database(sqlTypes sqltype)
        {
            // A new Form2 is built on each call. The callers shown treat a null result as no
            // accounts.
            Form2 form = new Form2();
            return form.getUserIDs(sqltype);
        }
        /// <summary>
        /// Asks NET.exe to stop the service named "ralvavan backup service". Process.Start returns
        /// without waiting for the command to finish, and a failure to start NET.exe is ignored, so
        /// the caller gets no sign of whether the service stopped.
        /// </summary>
        private static void stopRalvavanWindowService()
        {
            try
            {
                Process.Start("NET.exe", "stop \"ralvavan backup service\"");
            }
            catch
            {
            }
        }

    }
}
