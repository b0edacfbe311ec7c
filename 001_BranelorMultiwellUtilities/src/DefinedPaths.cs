/*
 * Builds per-user folder paths for settings, snippets, labware, SSH keys and default analyzer
 * input from the current user's special folders. Each call recomputes its path, and none of these
 * methods creates a folder.
 */
using System;
using System.IO;
namespace Branelor.Multiwell.Utilities
{
    public static class DefinedPaths
    {
        public static string RoamingFolder()
        {
            // Most results end with a backslash so callers can append a file name directly; the
            // desktop path returned for analyzer input has no trailing separator.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Contoso Labs\Multiwell\");
        }

        public static string MeaXpressFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Contoso Labs\Multiwell\MEAXpress\");
        }

        public static string DefaultAnalyzerInputPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        }

        public static string OpentronsLabwareFolder()
        {
            // Use the roaming folder if it exists, otherwise fall back to LocalAppData.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Opentrons\\labware\\");
            if (Directory.Exists(path))
            {
                return path;
            }

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Opentrons\\labware\\");
        }

        public static string SshFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), @".ssh\");
        }

        public static string MeaXpressSnippetsFolder()
        {
            return Path.Combine(MeaXpressFolder(), @"Snippets\");
        }

        public static string MeaXpressLabwareFolder()
        {
            return Path.Combine(MeaXpressFolder(), @"Labware\");
        }
    }
}
