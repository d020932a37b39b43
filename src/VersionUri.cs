/*
 * Describes one version for a platform in XML form. The string properties carry the serialized
 * text, and their setters parse that text into the Uri and Version objects.
 */
using System;
using System.Xml.Serialization;

namespace ServiceChecker
{
    public class VersionUri
    {
        private string _uriStr;
        private string _versionStr;

        [XmlIgnore]
        public Uri Uri { get; private set; }

        [XmlElement("Uri")]
        public string UriStr 
        { 
            get => _uriStr;
            set
            {
                Uri = new Uri(value, UriKind.RelativeOrAbsolute);
                _uriStr = value;
            }
        }

        public string Platform { get; set; }
        [XmlIgnore]
        public Version Version { get; private set; }

        [XmlElement("Version")]
        public string VersionStr 
        { 
            get => _versionStr;
            set
            {
                // Parsing comes before storing, so text that cannot be parsed throws and leaves
                // both the previous Version and string unchanged.
                Version = new Version(value);
                _versionStr = value;
            }
        }
    }
}
