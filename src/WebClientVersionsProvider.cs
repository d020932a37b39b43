/*
 * Downloads an XML list of versions from the configured address and deserializes it into
 * VersionUri objects, whose setters parse each Uri and Version as they are read.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;

namespace ServiceChecker
{
    public class WebClientVersionsProvider : VersionsProvider
    {
        public Uri Uri { get; set; }

        public override VersionUri[] GetVersions()
        {
            byte[] rawData;
            XmlSerializer serializer;

            try
            {
                using (WebClient client = new WebClient())
                    rawData = client.DownloadData(Uri);

                serializer = new XmlSerializer(typeof(VersionUri[]));
                using (MemoryStream memStream = new MemoryStream())
                {
                    memStream.Write(rawData, 0, rawData.Length);
                    memStream.Seek(0, SeekOrigin.Begin);
                    return (VersionUri[])serializer.Deserialize(memStream);
                }
            }
            catch
            {
                // Any failure, whether in the download, in malformed XML or in a setter that
                // cannot parse a value, returns an empty array instead of throwing, so callers
                // cannot tell an error from an empty list.
                return Array.Empty<VersionUri>();
            }
        }
    }
}
