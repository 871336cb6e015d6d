using System.IO;
using CalleZo.Common.Logging;

namespace CalleZo.ConfigurationManagement
{
    /// <summary>
    /// The UI texts from Languages\&lt;culture&gt;.xml beside the add-in assembly (root element
    /// &lt;Language&gt;).
    /// </summary>
    public class LanguageFile : XmlSettingsFileBase
    {
        internal const string DEFAULT_LANGUAGE = "en-US";

        internal const string LANGUAGES_FOLDER_NAME = "Languages";

        /// <summary>
        /// The culture name of the file that was loaded, e.g. "en-US"; never null.
        /// </summary>
        public string LanguageToUse { get; }

        private LanguageFile(string filePath, string languageToUse)
            : base(filePath, "Language", false)
        {
            LanguageToUse = languageToUse;
        }

        /// <summary>
        /// The label of checkbox 1 to 4 of the report dialog (setting Checkbox1 ... Checkbox4);
        /// empty when not set.
        /// </summary>
        public string GetCheckboxText(int checkboxNumber)
        {
            return GetSetting("Checkbox" + checkboxNumber, string.Empty);
        }

        /// <summary>
        /// Loads the file for cultureName, else the en-US one. When neither exists every text is
        /// empty, which AddinModule reports as a missing language file.
        /// </summary>
        internal static LanguageFile Open(string languagesDirectoryPath, string cultureName)
        {
            foreach (string language in new[] { cultureName, DEFAULT_LANGUAGE })
            {
                string filePath = Path.Combine(languagesDirectoryPath, language + ".xml");
                if (!string.IsNullOrEmpty(language) && File.Exists(filePath))
                {
                    return new LanguageFile(filePath, language);
                }
            }
            LoggingUtil.LogError("No language file was found for '" + cultureName + "' or " + DEFAULT_LANGUAGE + " in '" + languagesDirectoryPath + "'.");
            return new LanguageFile(Path.Combine(languagesDirectoryPath, DEFAULT_LANGUAGE + ".xml"), DEFAULT_LANGUAGE);
        }
    }
}
