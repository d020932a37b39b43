/*
 * Root object of the targets file, serialized as XML by MainViewModel.
 */
using System.Collections.Generic;
using System.Windows;
using ModernWpf;
using System.Xml.Serialization;

namespace ServiceChecker
{
    public class Configuration
    {
        public List<Target> Checkables { get; set; }
    }
}
