/*
 * Locates a package's folder under Packages in the local application data folder, for the two
 * fixed package names exposed as Preview and Release; the private constructor makes those two the
 * only instances.
 */
using System;
using System.IO;

namespace Fensatra.Uwp.Helper.Xd
{
    public class PackageLocator
    {
        private readonly string name;
        private PackageLocator(string name)
        {
            this.name = name;
        }

        public string FullPath
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(
                        Environment.SpecialFolder.LocalApplicationData
                    ), "Packages",
                    name
                );
            }
        }

        public bool Exists
        {
            get
            {
                // Existence is tested by listing the folder's files, so any exception, whether a
                // missing folder or denied access, counts as not existing.
                try
                {
                    Directory.GetFiles(FullPath);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public static PackageLocator Preview { get; } = new PackageLocator("Adobe.CC.XD.Prerelease_adky2gkssdxte");
        public static PackageLocator Release { get; } = new PackageLocator("Adobe.CC.XD_adky2gkssdxte");
    }
}
