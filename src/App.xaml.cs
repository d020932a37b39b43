/*
 * Loads the XML settings at startup, writing a default file first when none exists, then builds
 * the main window bound to one view model and either shows it centered or hides it to the tray.
 * The view model's save command and the first-run default both write through one serializer to the
 * same file. When update checking is on, a background task compares the assembly version with a
 * remote version list, asks the user, then downloads and launches the installer and shuts the app
 * down through the UI dispatcher.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using ModernWpf;
using Valterex.MVVM;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace ServiceChecker
{
    public partial class App : Application
    {
        private readonly string _settingsDirectory;
        private readonly string _settingsFileName;
        private readonly XmlSerializer _settingsSerializer;
        private readonly MainViewModel _mainViewModel;

        public App()
        {
            _settingsFileName = "appSettings.xml";
            // One serializer instance is built here and reused for both reading and writing the
            // settings file.
            _settingsSerializer = new XmlSerializer(typeof(AppSettings));
            // Settings live in a subfolder of the per-user local application data folder, combined
            // later with the file name to give the full path.
            _settingsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Valterex\\MarcoPoll");

            // The command takes no argument, so it routes to the overload that saves the view
            // model's current settings.
            _mainViewModel = new MainViewModel
            {
                SaveConfiguration = new Command(OnSaveConfiguration)
            };
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // On first run a default file with StartHidden false is written, so the read below has
            // a file to open.
            if (!new FileInfo(Path.Combine(_settingsDirectory, _settingsFileName)).Exists)
            {
                var appSettings = new AppSettings
                {
                    StartHidden = false
                };
                OnSaveConfiguration(appSettings);
            }

            var settingsFileInfo = new FileInfo(Path.Combine(_settingsDirectory, _settingsFileName));
            using (var settingsStream = settingsFileInfo.OpenRead())
            {
                var appSettings = (AppSettings)_settingsSerializer.Deserialize(settingsStream);
                // StartHidden and CheckUpdateOnStartup are read from the view model only after
                // this assignment.
                _mainViewModel.AppSettings = appSettings;
            }

            var window = new MainWindow
            {
                DataContext = _mainViewModel
            };

            if (_mainViewModel.StartHidden)
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.HideAndDisplayTrayIcon();
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.Show();
            }

            // The update check starts only after the window is shown or hidden, so network delays
            // do not hold up the UI.
            if (!_mainViewModel.CheckUpdateOnStartup) { return; }

            var executingAssembly = Assembly.GetExecutingAssembly();
            var assemblyName = executingAssembly.GetName();
            var updatesUriBase = new Uri("https://www.valterex.example");
            var versionCheckUriBase = new Uri(updatesUriBase, "/static/tools/" + assemblyName.Name + "/");
            // The dispatcher is captured before Task.Run because Shutdown must be invoked on the
            // UI thread, not the worker thread.
            var dispatcher = this.Dispatcher;
            Task.Run(() =>
            {
                var watcher = new VersionWatcher
                {
                    CheckOnlySameMajorVersion = false,
                    Platform = Environment.Is64BitProcess ? "x64" : "x86",
                    VersionProvider = new WebClientVersionsProvider
                    {
                        Uri = new Uri(versionCheckUriBase, "versions.xml")
                    }
                };

                var newVersion = watcher.CheckForUpdate(assemblyName.Version);
                if (newVersion != null)
                {
                    var result = MessageBox.Show($"Une nouvelle version de {assemblyName.Name} est disponible ({newVersion.Version}), voulez-vous la télécharger et l'installer ?",
                        "Mise à jour disponible",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        string msiLocation = newVersion.Uri.ToString();
                        // The entry's URI is resolved against the per-tool folder, so a relative
                        // entry such as "setup.msi" points inside that folder, and the local copy
                        // keeps the same file name in the temp folder.
                        Uri msiSource = new Uri(versionCheckUriBase, msiLocation);
                        var localMsi = Path.Combine(Path.GetTempPath(), Path.GetFileName(msiLocation));
                        using (var webClient = new WebClient())
                        {
                            webClient.DownloadFile(msiSource, localMsi);
                        }
                        // msiexec is started without waiting for it, and the app then shuts down
                        // while the installer runs.
                        Process.Start("msiexec.exe", "/i \"" + localMsi + "\"");
                        dispatcher.Invoke(() =>
                        {
                            Shutdown();
                        });
                    }
                }
            });
        }

        private void OnSaveConfiguration()
        {
            OnSaveConfiguration(_mainViewModel.AppSettings);
        }

        private void OnSaveConfiguration(AppSettings appSettings)
        {
            // File.Create overwrites any existing file, so each save replaces the whole settings
            // file.
            using (var settingsFileStream = File.Create(Path.Combine(_settingsDirectory, _settingsFileName)))
            {
                _settingsSerializer.Serialize(settingsFileStream, appSettings);
            }
        }
    }
}
