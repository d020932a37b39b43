/*
 * Abstract source from which VersionWatcher reads the available versions.
 */
using System.Runtime.Serialization.Json;

namespace ServiceChecker
{
    public abstract class VersionsProvider
    {
        public abstract VersionUri[] GetVersions();
    }
}
