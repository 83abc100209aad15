/*
 * Gives each test its own new temporary folder and writes text files into it, creating any missing
 * subfolders so that names such as "map/ExpLy.xml" work.
 */
using System.IO;

namespace SYRELIN.RosettaNet.Tests
{
    static class Files
    {
        public static string NewDir()
        {
            return Directory.CreateTempSubdirectory("rosettanet-test").FullName;
        }

        public static string Write(string dir, string name, string text)
        {
            string path = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }
    }
}
