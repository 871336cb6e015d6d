using System;
using System.IO;

namespace CalleZo.Common
{
    /// <summary>
    /// Contains constants and readonly variables used within Talvivio Reporter Add-in code base.
    /// </summary>
    public static class ProductConstants
    {
        /// <summary>
        /// Defines the full product version in the following format Major.Minor.Build.  Revision becomes a constant starting with v5.
        /// </summary>
        public const string PRODUCT_VERSION_OUTLOOK = "5.0.4";

        /// <summary>
        /// Keep these three in step with PRODUCT_VERSION_OUTLOOK, e.g. 5, 0, 4 for "5.0.4".
        /// </summary>
        public const int ProductVersionMajor = 5;

        public const int ProductVersionMinor = 0;

        public const int ProductVersionBuild = 4;

        /// <summary>
        /// C:\Users\[Username]\AppData\Roaming
        /// If possible, use AppDataDirectoryPath instead.
        /// </summary>
        public static readonly string AppDataFullDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        /// <summary>
        /// Contains the "Talvivio\Talvivio Reporter" subdirectory path.
        /// </summary>
        internal static readonly string DEFAULT_PRODUCT_APP_DATA_SUB_PATH = @"Talvivio\Talvivio Reporter";

        /// <summary>
        /// Contains the full directory path - AppData + product subdit.
        /// For example - C:\users\username\appdata\roaming\talvivio\Talvivio Reporter
        /// </summary>
        public static string ProductAppDataFullDirectoryPath = Path.Combine(AppDataFullDirectoryPath, DEFAULT_PRODUCT_APP_DATA_SUB_PATH);
    }
}
