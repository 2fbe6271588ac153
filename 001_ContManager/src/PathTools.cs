/*
 * Builds file paths for the application. Per-user data files go into a subfolder of the roaming
 * application-data folder, which is created on demand. Templates, descriptions, item images and
 * point styles resolve against the folder that holds the assembly. The folder constants use
 * backslash separators.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace ContManager
{
    internal class PathTools
    {
        private static string KTemplateFolder = "templates\\";
        private static string KDescriptionsFolder = "description\\";
        private static string KItemsImgFolder = "description\\img\\";
        private static string KPointStyleFolder = "point\\";
        private static string KDirDelim = "\\";
        private static string KAppDataFolder = "VelsaVel\\ContManager2";

        public static string FormFullDataFileName(string fileName)
        {
            string appPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string dataFolder = Path.Combine(appPath, KAppDataFolder);
            // The folder is created before the path is returned, so a caller can write to the file
            // at once.
            if (!Directory.Exists(dataFolder)) Directory.CreateDirectory(dataFolder);
            return Path.Combine(dataFolder, fileName);
        }

        public static string FormFullTemplateFileName(string shortName)
        {
            string appDir = Path.GetDirectoryName(typeof(PathTools).Assembly.Location);
            // Plain concatenation, unlike the other methods: assembly folder + "\" + "templates\"
            // + shortName.
            return appDir + KDirDelim + KTemplateFolder + shortName;
        }

        public static string DescriptionsFolder
        {
            get
            {
                string appDir = Path.GetDirectoryName(typeof(PathTools).Assembly.Location);
                return Path.Combine(appDir, KDescriptionsFolder);
            }
        }

        public static string FormFullDescriptionFileName(string shortName)
        {
            string appDir = Path.GetDirectoryName(typeof(PathTools).Assembly.Location);
            // Combines only with the assembly folder, not the description folder. It pairs with
            // FormRelDescriptionFileName, whose "description\name" result gives the same path as
            // DescriptionsFolderFileName.
            return Path.Combine(appDir, shortName);
        }

        public static string DescriptionsFolderFileName(string shortName)
        {
            string appDir = Path.Combine(Path.GetDirectoryName(typeof(PathTools).Assembly.Location), KDescriptionsFolder);
            return Path.Combine(appDir, shortName);
        }

        public static string FormRelDescriptionFileName(string shortName)
        {
            // The result is relative (description\shortName), so it does not depend on where the
            // assembly sits.
            string appDir = KDescriptionsFolder;
            return Path.Combine(appDir, shortName);
        }

        public static string FormFullSmallImagesPathFileName(string shortName)
        {
            string appDir = Path.GetDirectoryName(typeof(PathTools).Assembly.Location);
            // The nested Combine gives assemblyFolder\description\img\shortName. If shortName is
            // rooted, Path.Combine returns shortName unchanged.
            return Path.Combine(appDir, Path.Combine(KItemsImgFolder, shortName));
        }

        public static string FormFullPointStyleFileName(string shortName)
        {
            string appDir = Path.GetDirectoryName(typeof(PathTools).Assembly.Location);
            return Path.Combine(appDir, Path.Combine(KPointStyleFolder, shortName));
        }

    }
}
