/*
 * Turns the options bound from the main window into an argument string and a full command line for
 * an external executable, and launches it. Each option setter stores its value through
 * RaiseAndSetIfChanged and then raises a change for CommandLine, so the shown text is rebuilt by
 * BuildCommandLine on every read. That rebuild also sets IsError from whether the executable was
 * found, which drives the error border and whether the run command can execute. The constructor
 * restores the recent catalog files and the saved options, and RunTheUpdate writes the options
 * back before starting the process and closing the window.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Input;

using Microsoft.Win32;

namespace UpdateConnected.ViewModels
{
    /// <summary>
    /// Builds the SolreVia command line from the chosen options and shows it. It restores and
    /// saves those choices through RegistrySettings and starts SolreVia with them.
    /// </summary>
    internal class MainWindowViewModel : ThemedWindowViewModel
    {
        /// <summary>
        /// Held so CloseWindow can close the window after a successful launch; a null window is
        /// tolerated there.
        /// </summary>
        private MainWindow MainWindow { get; set; }

        public string CurrentCatalogFile
        {
            get => _currentCatalogFile;
            set
            {
                RaiseAndSetIfChanged(ref _currentCatalogFile, value);
                // CommandLine has no backing field, so it is announced on every set, even when
                // RaiseAndSetIfChanged found no change, prompting the view to read and rebuild it.
                OnPropertyChanged(nameof(CommandLine));
            }
        }

        public int SelectedCommandIndex
        {
            get => _selectedCommandIndex;
            set 
            { 
                RaiseAndSetIfChanged(ref _selectedCommandIndex, value); 
                OnPropertyChanged(nameof(CommandLine));
            }
        }

        public int UpdateReportIndex
        {
            get => _updateReportIndex;
            set 
            { 
                RaiseAndSetIfChanged(ref _updateReportIndex, value); 
                OnPropertyChanged(nameof(CommandLine));
            }
        }

        public bool LogEnabled 
        { 
            get => _logEnabled;
            set 
            { 
                RaiseAndSetIfChanged(ref _logEnabled, value);
                OnPropertyChanged(nameof(CommandLine));
            }
        }

        public bool ExitWhenDone
        {
            get => _exitWhenDone;
            set
            {
                RaiseAndSetIfChanged(ref _exitWhenDone, value);
                OnPropertyChanged(nameof(CommandLine));
            }
        }

        public bool ClearLogFile
        {
            get => _clearLogFile;
            set
            {
                RaiseAndSetIfChanged(ref _clearLogFile, value);
                OnPropertyChanged(nameof(CommandLine));
            }
        }

        public string LogFilename 
        { 
            get => _logFilename;
            set 
            { 
                RaiseAndSetIfChanged(ref _logFilename, value);
                OnPropertyChanged(nameof(CommandLine));
            }
        }

        /// <summary>
        /// Computed on each read, and reading it updates IsError as a side effect.
        /// </summary>
        public string CommandLine
        {
            get => BuildCommandLine();
        }

        private string GetCommand()
        {
            // Index 0 selects -UpdateAll; any other index, including the default 1, selects
            // -UpdateConnected.
            return SelectedCommandIndex == 0 ? "-UpdateAll" : "-UpdateConnected";
        }


        private string GetUpdateReport()
        {
            // Only index 1 adds the report switch; 0 or any other value adds nothing.
            return UpdateReportIndex == 1 ? "-UpdateReport show" : string.Empty;
        }

        private string GetCatalogFile()
        {
            if (string.IsNullOrEmpty(CurrentCatalogFile))
            {
                return string.Empty;
            }
            // Quoted so a path with spaces stays one argument, e.g. C:\My Docs\a.w3cat becomes
            // -Open "C:\My Docs\a.w3cat".
            return $"-Open \"{CurrentCatalogFile}\"";
        }

        private string GetLogFile()
        {
            // Both the toggle and a non-empty file name are needed for -Log; BuildArguments also
            // treats an empty result here as the signal to drop -LogClear.
            if (!LogEnabled)
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(LogFilename))
            {
                return string.Empty;
            }
            return $"-Log \"{LogFilename}\"";
        }

        private string GetClearLog()
        {
            return ClearLogFile ? "-LogClear" : string.Empty;
        }

        private string GetExitWhenDone()
        {
            return ExitWhenDone ? "-ExitWhenDone" : string.Empty;
        }


        /// <summary>
        /// These defaults hold until the constructor overwrites them from RegistrySettings;
        /// LogEnabled is not restored there, so it starts true.
        /// </summary>
        private int _selectedCommandIndex = 1;
        private bool _logEnabled = true;
        private bool _exitWhenDone = false;
        private bool _clearLogFile = false;
        private string _logFilename = string.Empty;
        private string _commandLine = string.Empty;
        /// <summary>
        /// Two separate buffers, because BuildCommandLine appends the result of BuildArguments
        /// while its own buffer is still being filled; each build resets Length to 0 first.
        /// </summary>
        private StringBuilder _stringBuilder = new StringBuilder();
        private StringBuilder _argumentsBuilder = new StringBuilder();
        private string _currentCatalogFile = string.Empty;
        private int _updateReportIndex = 0;
        private bool _isError = false;

        public ObservableCollection<string> CatalogFiles { get; } = new ObservableCollection<string>();

        public bool IsError
        {
            get => _isError;
            set
            {
                // ErrorBorderThickness is derived from IsError, so it is re-announced only when
                // IsError actually changes.
                if (RaiseAndSetIfChanged(ref _isError, value))
                {
                    OnPropertyChanged(nameof(ErrorBorderThickness));
                }
            }
        }

        public Thickness ErrorBorderThickness
        {
            get
            {
                // A 2-unit border on all sides marks the error state; a zero thickness hides it.
                if (IsError)
                {
                    return new Thickness(2, 2, 2, 2);
                }
                else
                {
                    return new Thickness(0, 0, 0, 0);
                }
            }

        }



        /// <summary>
        /// Each part gets a leading space, so a non-empty result starts with a space that separates
        /// it from the exe path. The order is fixed: open, command, report, log, clear-log, exit.
        /// Example: catalog C:\a.w3cat, command index 1, report index 0, log off, exit on gives "
        /// -Open "C:\a.w3cat" -UpdateConnected -ExitWhenDone". GetCommand never returns empty, so
        /// the command switch is always present.
        /// </summary>
        private string BuildArguments()
        {
            _argumentsBuilder.Length = 0;
            string catalogFile = GetCatalogFile();
            if (!string.IsNullOrEmpty(catalogFile))
            {
                _argumentsBuilder.Append(" ").Append(catalogFile);
            }
            string command = GetCommand();
            if (!string.IsNullOrEmpty(command))
            {
                _argumentsBuilder.Append(" ").Append(command);
            }
            string updateReport = GetUpdateReport();
            if (!string.IsNullOrEmpty(updateReport))
            {
                _argumentsBuilder.Append(" ").Append(updateReport);
            }
            string logFile = GetLogFile();
            if (!string.IsNullOrEmpty(logFile))
            {
                _argumentsBuilder.Append(" ").Append(logFile);
            }
            string clearLog = GetClearLog();
            // -LogClear is emitted only together with -Log; with logging off or no file name it is
            // dropped even when ClearLogFile is true.
            if (!string.IsNullOrEmpty(logFile) && !string.IsNullOrEmpty(clearLog))
            {
                _argumentsBuilder.Append(" ").Append(clearLog);
            }
            string exitWhenDone = GetExitWhenDone();
            if (!string.IsNullOrEmpty(exitWhenDone))
            {
                _argumentsBuilder.Append(" ").Append(exitWhenDone);
            }
            return _argumentsBuilder.ToString();
        }


        /// <summary>
        /// Returns a message instead of a command line when the exe is missing. The exe path is
        /// quoted only when it contains a space, e.g. "C:\Program Files\SolreVia\SolreVia.exe"
        /// -UpdateConnected.
        /// </summary>
        private string BuildCommandLine()
        {
            _stringBuilder.Length = 0;
            string solreViaPath = FindSolreVia();
            if (string.IsNullOrEmpty(solreViaPath))
            {
                // Setting IsError here means that every read of CommandLine also refreshes the
                // error border and the value the run command's can-execute check reads.
                IsError = true;
                return "SolreVia.exe not found";
            }
            IsError = false;
            if (solreViaPath.Contains(' '))
            {
                _stringBuilder.Append("\"");
            }
            _stringBuilder.Append(solreViaPath);
            if (solreViaPath.Contains(' '))
            {
                _stringBuilder.Append("\"");
            }
            _stringBuilder.Append(BuildArguments());
            return _stringBuilder.ToString();
        }

        /// <summary>
        /// State is restored through the property setters, so each assignment raises change
        /// notifications and, when the value differs from the default, sets WasModified. The first
        /// recent file, if any, becomes the current catalog; with no recent files it stays empty
        /// and no -Open is emitted.
        /// </summary>
        public MainWindowViewModel(MainWindow mainWindow)
        {
            MainWindow = mainWindow;

            foreach (var catalogFile in RegistrySettings.RecentFiles)
            {
                CatalogFiles.Add(catalogFile);
            }
            if (CatalogFiles.Count() > 0)
            {
                CurrentCatalogFile = CatalogFiles.First();
            }
            LogFilename = RegistrySettings.LastLogFile;
            ClearLogFile = RegistrySettings.ClearLogFile;
            ExitWhenDone = RegistrySettings.ExitWhenDone;
            SelectedCommandIndex = RegistrySettings.CommandIndex;
            UpdateReportIndex = RegistrySettings.UpdateReportIndex;
        }

        public ICommand BrowseForCatalogCommand => new RelayCommand(BrowseForCatalog);

        private string FindSolreViaInCurrentFolder()
        {
        
            // The folder of the running assembly is checked first, so an exe placed beside this
            // program takes precedence over one under Program Files.
            string exeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string solreViaPath = Path.Combine(exeFolder, "SolreVia.exe");
            if (File.Exists(solreViaPath))
            {
                return solreViaPath;
            }
            return string.Empty;
        }

        private string FindSolreViaInProgramFiles()
        {
            string programFilesX64 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

                
            // Returns the folder, not the exe. The 64-bit folder wins when both exist, and
            // FindSolreVia then looks for the exe only in the folder returned.
            string x64Path = Path.Combine(programFilesX64, "SolreVia");
            if (Directory.Exists(x64Path))
            {
                return x64Path;
            }
        
            string x86Path = Path.Combine(programFilesX86, "SolreVia");
            if (Directory.Exists(x86Path))
            {
                return x86Path;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns a full exe path or an empty string. BuildCommandLine and RunTheUpdate both call
        /// it, so the file system is probed again on each call.
        /// </summary>
        private string FindSolreVia()
        {
            // 1. Check the current folder.
            string path = FindSolreViaInCurrentFolder();
            if (!string.IsNullOrEmpty(path))
            {
                return path;
            }

            // 2. Find folder in 64-bit Program Files or 32-bit Program Files.
            path = FindSolreViaInProgramFiles();
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            path = Path.Combine(path, "SolreVia.exe");
            if (File.Exists(path))
            {
                return path;
            }

            return string.Empty;
        }


        private void BrowseForCatalog()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "Select the Catalog File";
            dialog.Filter =
                 "SolreVia Catalog Files (*.w3cat)|*.w3cat|"
               + "All files (*.*)|*.*||";
            dialog.Multiselect = false;
            // The chosen catalog must already exist; cancelling leaves CurrentCatalogFile
            // unchanged.
            dialog.CheckFileExists = true;
            dialog.DefaultExt = ".w3cat";
            if (dialog.ShowDialog() == true)
            {
                CurrentCatalogFile = dialog.FileName;
            }

        }

        /// <summary>
        /// Runs only while the last command-line build found the executable.
        /// </summary>
        public ICommand RunTheUpdateCommand => new RelayCommand(RunTheUpdate, () => !IsError);

        private void RunTheUpdate()
        {
            // Options are saved before launching, so they persist even if Process.Start throws.
            RegistrySettings.ClearLogFile = ClearLogFile;
            RegistrySettings.ExitWhenDone = ExitWhenDone;
            RegistrySettings.LastLogFile = LogFilename;
            RegistrySettings.CommandIndex = SelectedCommandIndex;
            RegistrySettings.UpdateReportIndex = UpdateReportIndex;
            RegistrySettings.SaveSettings();

            try
            {
                // The exe path and arguments are recomputed here rather than taken from
                // CommandLine; UseShellExecute has the shell start the process.
                var startInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = FindSolreVia(),
                    Arguments = BuildArguments(),
                    UseShellExecute = true,
                    CreateNoWindow = false
                };

                System.Diagnostics.Process.Start(startInfo);
                // The window closes only after Process.Start returns without throwing; on an
                // exception the message is shown and the window stays open.
                CloseWindowCommand.Execute(null);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand CloseWindowCommand => new RelayCommand(CloseWindow);

        private void CloseWindow()
        {
            MainWindow?.Close();
        }

        public ICommand BrowseForLogFileCommand => new RelayCommand(BrowseForLogFile);

        private void BrowseForLogFile()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = "Select the Log File";
            dialog.DefaultExt = ".log";
            dialog.Filter =
                 "Log files (*.log)|*.log|"
               + "Text files (*.txt)|*.txt|"
               + "All files (*.*)|*.*||";
            // A save dialog allows choosing a log file that does not exist yet; cancelling keeps
            // the previous name.
            if (dialog.ShowDialog() == true)
            {
                LogFilename = dialog.FileName;
            }


        }
    }
}
