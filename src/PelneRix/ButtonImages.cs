/*
 * Loads the 16- and 32-pixel report button bitmaps into the static properties. Each is taken from
 * a PNG in a Resources folder above the application's base directory when that file exists, and
 * otherwise from the image embedded in the assembly's resources.
 */
using System;
using System.IO;

namespace PelneRix
{
    public static class ButtonImages
    {
        public static void LoadButtonImages()
        {
            string currentPath = AppDomain.CurrentDomain.BaseDirectory;
            // BaseDirectory normally ends in a separator, and GetParent then only drops that
            // separator, so installDirectory ends up as the base directory's parent.
            DirectoryInfo binDirectory = Directory.GetParent(currentPath);
            DirectoryInfo setupDirectory = Directory.GetParent(binDirectory.FullName);
            string installDirectory = setupDirectory.FullName;

            string report16Filename = Path.Combine(installDirectory, "Resources", "report16.png");
            if (File.Exists(report16Filename))
            {
                Report16Image = new System.Drawing.Bitmap(report16Filename);
            }
            else
            {
                //the backup to an image that is built-into the plugin
                Report16Image = PelneRix.Properties.Resources.report16;
            }

            string report32Filename = Path.Combine(installDirectory, "Resources", "report32.png");
            if (File.Exists(report32Filename))
            {
                Report32Image = new System.Drawing.Bitmap(report32Filename);
            }
            else
            {
                //the backup to an image that is built-into the plugin
                Report32Image = PelneRix.Properties.Resources.report32;
            }
        }

        /// <summary>
        /// Both properties stay null until LoadButtonImages has run.
        /// </summary>
        internal static System.Drawing.Bitmap Report16Image { get; set; }
        internal static System.Drawing.Bitmap Report32Image { get; set; }

    }
}
