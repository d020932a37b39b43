/*
 * Registers its own type as the default style key, so its look comes from a theme style keyed to
 * PingableEditor.
 */
using System.Windows;
using System.Windows.Controls;

namespace ServiceChecker
{
    public class PingableEditor : Control
    {
        static PingableEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PingableEditor), new FrameworkPropertyMetadata(typeof(PingableEditor)));
        }
    }
}
