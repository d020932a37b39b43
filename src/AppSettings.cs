/*
 * Holds two flags that MainViewModel exposes through its StartHidden and CheckUpdateOnStartup
 * properties.
 */
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace ServiceChecker
{
    public class AppSettings
    {
        public bool StartHidden { get; set; }
        public bool CheckUpdateOnStartup { get; set; }
    }
}
