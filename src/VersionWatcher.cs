/*
 * Picks the highest offered version that is newer than the current one, optionally keeping only
 * the same major version or a given platform. Example: with current 1.2, offers 1.3 and 2.0 yield
 * 2.0, or 1.3 when restricted to the same major version. Returns null when nothing remains after
 * filtering or the best is not newer.
 */
using System;
using System.Linq;

namespace ServiceChecker
{
    public class VersionWatcher
    {
        public bool CheckOnlySameMajorVersion { get; set; } = false;
        public string Platform { get; set; } = null;
        public VersionsProvider VersionProvider { get; set; }

        public VersionUri CheckForUpdate(Version currentVersion)
        {
            VersionUri[] versionUris = VersionProvider.GetVersions().ToArray();
            if (CheckOnlySameMajorVersion)
            {
                versionUris = versionUris.Where(v => v.Version.Major == currentVersion.Major).ToArray();
            }
            if (!string.IsNullOrEmpty(Platform))
            {
                versionUris = versionUris.Where(v => v.Platform == Platform).ToArray();
            }
            if(versionUris.Length == 0)
            {
                return null;
            }
            var versionUri = versionUris.OrderByDescending(v => v.Version).First();
            if (versionUri.Version > currentVersion)
            {
                return versionUri;
            }
            return null;
        }
    }
}
