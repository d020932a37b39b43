/*
 * Keeps the main window alive in the system tray instead of closing it. Closing or minimizing
 * hides the window and shows a tray icon, and double-clicking the icon brings the window back at a
 * screen edge. Only the tray menu's exit item really closes the window. The tray icon turns red
 * while the view model's CheckRatio is below 1 and green otherwise, following its PropertyChanged
 * events.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using System.Windows.Forms;
using ModernWpf.Controls.Primitives;
using System.Timers;

namespace ServiceChecker
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created hidden; it is made visible only while the window itself is hidden.
        /// </summary>
        private readonly NotifyIcon _ni;
        /// <summary>
        /// Set only by the tray menu's exit item; until then OnClosing turns every close request
        /// into a minimize.
        /// </summary>
        private bool _realExit;
        private MainViewModel _mainViewModel;

        public MainWindow()
        {
            InitializeComponent();

            // Starts green; the real colour is applied as soon as a view model becomes the
            // DataContext.
            var firstIcon = GetResourceInfo("MarcoPoll", "Resources\\ledgreen.ico");

            _ni = new NotifyIcon
            {
                Icon = new Icon(firstIcon.Stream),
                Text = "MarcoPoll",
                Visible = false,
                ContextMenuStrip = new ContextMenuStrip { Items = {
                        new ToolStripButton("Quitter", null, Exit)
                } }
            };

            _ni.DoubleClick += Ni_DoubleClick;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Clears and hides the tray icon before disposing it, so nothing is left in the tray
            // once the window is really closed.
            _ni.Icon = null;
            _ni.Visible = false;
            _ni.Dispose();
            base.OnClosed(e);
        }

        private void Exit(object sender, EventArgs e)
        {
            _realExit = true;
            Close();
        }

        private void Ni_DoubleClick(object sender, System.EventArgs e)
        {
            var currentScreen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            // Example: on a screen whose working area starts at X 0 and is 1920 wide, a 400-wide
            // window gets Left 1520, the right edge; a screen starting at X 1920 gets Left 1920,
            // its left edge. Top follows the same rule with Y and height.
            Left = currentScreen.WorkingArea.X > 0 ? currentScreen.WorkingArea.X : currentScreen.WorkingArea.Width - this.ActualWidth;
            Top = currentScreen.WorkingArea.Y > 0 ? currentScreen.WorkingArea.Y : currentScreen.WorkingArea.Height - this.ActualHeight;

            Show();
            // Setting Normal raises OnStateChanged, which shows the window and hides the tray icon
            // again.
            WindowState = WindowState.Normal;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!_realExit)
            {
                e.Cancel = true;
                // Minimizing makes OnStateChanged hide the window and show the tray icon, so the
                // title bar's close button sends the app to the tray.
                WindowState = WindowState.Minimized;
            }

            base.OnClosing(e);
        }

        //Used to hide the window and show the icon in the system tray
        public void HideAndDisplayTrayIcon()
        {
            Hide();
            _ni.Visible = true;
        }

        //Used to show the window and hide the icon in the system tray
        public void ShowAndHideTrayIcon()
        {
            Show();
            _ni.Visible = false;
        }

        protected override void OnStateChanged(EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                // Hides the window so it leaves the taskbar, leaving the tray icon as the only way
                // back.
                HideAndDisplayTrayIcon();
            }
            else
            {
                ShowAndHideTrayIcon();
            }
            base.OnStateChanged(e);
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is MainViewModel oldValue)
            {
                oldValue.PropertyChanged -= OnPropertyChanged;
            }
            var viewModel = e.NewValue as MainViewModel;
            if (viewModel != null)
            {
                viewModel.PropertyChanged += OnPropertyChanged;
                // Raised once on attach so the icon matches the current ratio without waiting for
                // the next change.
                OnPropertyChanged(viewModel, new PropertyChangedEventArgs(nameof(MainViewModel.CheckRatio)));
            }
            _mainViewModel = viewModel;
        }

        private System.Windows.Resources.StreamResourceInfo GetResourceInfo(string assembly, string path)
        {
            // Builds a pack URI for a resource compiled into the named assembly.
            return System.Windows.Application.GetResourceStream(new Uri($"pack://application:,,,/{assembly};component/{path}"));
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainViewModel.CheckRatio))
            {
                var mainViewModel = sender as MainViewModel;
                if (mainViewModel != null)
                {
                    // Example: 2 of 3 reachable gives 0.667, which is below 1, so red; a NaN ratio
                    // with no targets compares false, so green.
                    var iconName = mainViewModel.CheckRatio < 1 ? "ledred" : "ledgreen";
                    var icon = GetResourceInfo("MarcoPoll", $"Resources\\{iconName}.ico");
                    var oldIcon = _ni.Icon;
                    using (var stream = icon.Stream)
                    {
                        _ni.Icon = new Icon(stream);
                    }
                    // The old icon is disposed only after the replacement is assigned, so the tray
                    // never holds a disposed icon.
                    oldIcon?.Dispose();
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowHelper.SetUseModernWindowStyle(this, true);
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // UseShellExecute hands the URL to the shell, which opens it with the default handler
            // instead of trying to run it as a program.
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        }
    }
}
