// Stand-in for ModernWpf (package ModernWpfUI, which no registry here serves): the window keeps WPF's own style.
using System.Windows;

namespace ModernWpf.Controls.Primitives
{
    public static class WindowHelper
    {
        public static void SetUseModernWindowStyle(Window window, bool value)
        {
        }
    }
}
