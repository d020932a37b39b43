/*
 * Backs the main window by loading the monitored targets from an XML file under the user's local
 * application data folder into an observable collection. If that file is missing, it is first
 * created with one example ping target. Adding or removing a target hooks or unhooks its change
 * events, starts or stops its checks, and rewrites the file. Every later property change except
 * IsChecked rewrites the file again. The view model also derives the fraction of reachable
 * targets, which the window turns into its tray icon colour. It reads and writes the per-user
 * registry Run entry that launches the executable at logon.
 */
using Microsoft.Win32;
using Valterex.MVVM;
using ModernWpf.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;

namespace ServiceChecker
{
    public class MainViewModel : ViewModelBase
    {
        private readonly RegistryKey _runAtStartupKey;
        private readonly string _runAtStartupKeyPath;
        private readonly string _runAtStartupExpectedPath;
        private readonly string _assemblyName;
        private readonly XmlSerializer _xmlSerializer;
        private readonly FileInfo _configurationFileInfo;

        private AppSettings _appSettings;
        private Command<Target> _removeSelected;
        private Command<Target> _editSelected;
        private Target _selected;
        private double _checkRatio;

        public AppSettings AppSettings
        {
            get { return _appSettings; }
            set
            {
                Set(ref _appSettings, value);
                // StartHidden reads through AppSettings, so replacing the whole object must also
                // refresh anything bound to StartHidden.
                RaisePropertyChanged(nameof(StartHidden));
            }
        }

        public ObservableCollection<Target> Targets { get; }
        public ICommand SaveConfiguration { get; set; }
        public ICommand RemoveCheckable => _removeSelected;
        public ICommand EditSelected => _editSelected;
        public Version ProductVersion { get; }
        public string ProductName { get; }
        public string ProductPlatform { get; }

        public MainViewModel() : base()
        {
            var platform = Environment.Is64BitProcess ? "x64" : "x86";
           
            _runAtStartupKey = Registry.CurrentUser;
            _runAtStartupKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            // Full path of the running executable; this exact string is written as the Run value
            // and compared against it when reading.
            _runAtStartupExpectedPath = Process.GetCurrentProcess().MainModule.FileName;
            var assemblyName = Assembly.GetExecutingAssembly().GetName();
            _assemblyName = assemblyName.Name;
            ProductVersion = assemblyName.Version;
            ProductName = _assemblyName;
            ProductPlatform = platform;
            
            Title = _assemblyName;

            // Checkables is typed as the abstract Target, so Pingable must be passed as an extra
            // type for the serializer to write and read the derived elements.
            _xmlSerializer = new XmlSerializer(typeof(Configuration), new Type[] { typeof(Pingable) });

            Targets = new ObservableCollection<Target>();
            // Subscribed before Open so every loaded target is hooked up and activated exactly
            // like one added later.
            Targets.CollectionChanged += Checkables_CollectionChanged;

            var configurationDirectory = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Valterex\\MarcoPoll"));
            if (!configurationDirectory.Exists)
            {
                configurationDirectory.Create();
            }
            _configurationFileInfo = new FileInfo(Path.Combine(configurationDirectory.FullName, "Targets.xml"));
            // On first run, an example target is written to disk and then read back through the
            // same Open path as an existing file.
            if (!_configurationFileInfo.Exists)
            {
                var pingable = new Pingable
                {
                    Title = "Exemple",
                    Interval = 10000d,
                    HostNameOrAddress = "192.168.0.1",
                    IsActivable = true,
                };
                SaveAs(new[] { pingable }, _configurationFileInfo);
            }
            Open(_configurationFileInfo);

            AddTarget = new Command(OnAddTarget);
            // Both commands are enabled only for a non-null target; the Selected setter re-raises
            // CanExecuteChanged so buttons follow the selection.
            _removeSelected = new Command<Target>(OnRemoveCheckable, checkable => checkable != null);
            _editSelected = new Command<Target>(OnEdit, checkable => checkable != null);
        }

        public Target Selected
        {
            get => _selected;
            set
            {
                Set(ref _selected, value);
                _editSelected.RaiseCanExecuteChanged();
                _removeSelected.RaiseCanExecuteChanged();
            }
        }

        private void OnRemoveCheckable(Target checkable)
        {
            Targets.Remove(checkable);
        }
        private void OnEdit(Target target)
        {
            // Edits the live target in place; Checkable_PropertyChanged saves each change as it
            // happens, so the dialog needs only a close button.
            var pingableControl = new PingableEditor { DataContext = target };
            var dlg = new ContentDialog { Title = "Modifier une cible", Content = pingableControl, CloseButtonText = "Fermer" };
            // The returned task is not awaited, so the method returns while the dialog is still
            // open.
            dlg.ShowAsync();
        }

        public ICommand AddTarget { get; }
        private void OnAddTarget()
        {
            // This target is added to Targets only by the primary button command, so closing the
            // dialog drops it without saving or starting it.
            var vm = new Pingable
            {
                Interval = 5000d,
                MACAddress = string.Empty,
                Title = "Nouvelle cible",
                HostNameOrAddress = "192.168.0.1",
                IsActivable = true
            };
            var pingableControl = new PingableEditor { DataContext = vm };
            var dlg = new ContentDialog
            {
                Title = "Ajouter un cible",
                Content = pingableControl,
                PrimaryButtonCommand = new Command(() => { Targets.Add(vm); }),
                PrimaryButtonText = "Enregistrer",
                DefaultButton = ContentDialogButton.Primary,
                CloseButtonText = "Fermer",
            };
            dlg.ShowAsync();
        }

        private void Checkables_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (Target checkable in e.NewItems)
                {
                    checkable.PropertyChanged += Checkable_PropertyChanged;
                    // Starts checks only for targets marked activable; for a Pingable this sends
                    // one ping immediately.
                    checkable.OnActivate(checkable.IsActivable);
                }
                Save();
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (Target checkable in e.OldItems)
                {
                    checkable.PropertyChanged -= Checkable_PropertyChanged;
                    // Removed targets are always stopped, whatever their IsActivable value.
                    checkable.OnActivate(false);
                }
                Save();
            }
            // Runs for every action, including the Reset raised by Targets.Clear in Open.
            UpdateCheckRatio();
        }

        private void Checkable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Target.IsActivable))
            {
                var c = sender as Target;
                if (c != null)
                {
                    // Turning IsActivable on restarts the target's checks and turning it off stops
                    // them; the change then also reaches Save below.
                    c.OnActivate(c.IsActivable);
                }
            }
            // IsChecked is XmlIgnore, so status changes only refresh the ratio and never rewrite
            // the file; any other property, IsActivable included, triggers a full save.
            if (e.PropertyName == nameof(Target.IsChecked))
            {
                UpdateCheckRatio();
            }
            else
            {
                Save();
            }
        }

        private void UpdateCheckRatio()
        {
            var count = Targets.Count;
            var checkedCount = Targets.Count(c => c.IsChecked);
            // Example: 2 of 3 targets reachable gives 0.667, and 3 of 3 gives 1.0; with no targets
            // the double division 0.0 / 0 yields NaN.
            CheckRatio = (double)checkedCount / count;
        }

        public double CheckRatio
        {
            get => _checkRatio;
            private set => Set(ref _checkRatio, value);
        }

        public string Title { get; }

        public bool RunAtStartup
        {
            get
            {
                using var key = _runAtStartupKey.OpenSubKey(_runAtStartupKeyPath);
                if (key == null) { return false; }
                var asString = key.GetValue(_assemblyName) as string;
                // The value is named after the assembly; an entry pointing to any other path, such
                // as an older copy of the executable, reads as false.
                return !string.IsNullOrEmpty(asString) && asString == _runAtStartupExpectedPath;
            }
            set
            {
                // Compares with the registry's current state, so nothing is written or notified
                // when the value would not change.
                if (value != RunAtStartup)
                {
                    using var key = _runAtStartupKey.OpenSubKey(_runAtStartupKeyPath, true);
                    if (value)
                    {
                        key.SetValue(_assemblyName, _runAtStartupExpectedPath);
                    }
                    else
                    {
                        // Passing false means a value that is already absent does not throw.
                        key.DeleteValue(_assemblyName, false);
                    }
                    RaisePropertyChanged();
                }
            }
        }

        public bool StartHidden
        {
            get => AppSettings.StartHidden;
            set
            {
                AppSettings.StartHidden = value;
                // Each change is persisted at once by executing whatever command is assigned to
                // SaveConfiguration.
                SaveConfiguration.Execute(null);
            }
        }

        public bool CheckUpdateOnStartup
        {
            get => AppSettings.CheckUpdateOnStartup;
            set
            {
                AppSettings.CheckUpdateOnStartup = value;
                SaveConfiguration.Execute(null);
            }
        }

        private void Open(FileInfo file)
        {
            Configuration configuration;
            using (var inputStream = file.OpenRead())
            {
                configuration = (Configuration)_xmlSerializer.Deserialize(inputStream);
            }
            // Targets are re-added one by one, and each Add raises CollectionChanged, which
            // rewrites the file once per loaded target.
            Targets.Clear();
            foreach (var checkable in configuration.Checkables)
            {
                Targets.Add(checkable);
            }
        }

        private void Save()
        {
            SaveAs(Targets.ToArray(), _configurationFileInfo);
        }

        private void SaveAs(IEnumerable<Target> targets, FileInfo fileInfo)
        {
            // FileInfo.Create overwrites any existing file, so afterwards it holds exactly the
            // list passed in.
            using (var outputStream = fileInfo.Create())
            {
                var configuration = new Configuration { Checkables = targets.ToList() };
                _xmlSerializer.Serialize(outputStream, configuration);
                outputStream.Flush();
            }
        }
        
    }

}
