using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace CalleZo.ConfigurationManagement
{
    /// <summary>
    /// One XML settings file held in memory. A setting is the text of an element below the root
    /// element; a name with slashes is a path, so "EmailSections/Headers" reads
    /// &lt;EmailSections&gt;&lt;Headers&gt;true&lt;/Headers&gt;&lt;/EmailSections&gt;.
    /// All members lock, so the registration thread and the UI thread can share an instance.
    /// </summary>
    public class XmlSettingsFileBase
    {
        private readonly object _lock = new object();

        private readonly XmlDocument _document = new XmlDocument();

        /// <summary>
        /// The file this instance was read from and is saved to.
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        /// Reads filePath. When the file is missing, mustExist makes this throw
        /// FileNotFoundException; otherwise the settings start empty under a rootElementName root
        /// and nothing is written until a save.
        /// </summary>
        protected XmlSettingsFileBase(string filePath, string rootElementName, bool mustExist)
        {
            FilePath = filePath;
            if (File.Exists(filePath))
            {
                try
                {
                    _document.Load(filePath);
                }
                catch (Exception exception)
                {
                    throw new Exception("The settings file '" + filePath + "' could not be read.", exception);
                }
            }
            else if (mustExist)
            {
                throw new FileNotFoundException("The settings file '" + filePath + "' was not found.", filePath);
            }
            else
            {
                _document.AppendChild(_document.CreateElement(rootElementName));
            }
        }

        #region Reading

        /// <summary>
        /// The setting's text, which is empty for an empty element, or defaultValue when the element
        /// is missing.
        /// </summary>
        public string GetSetting(string name, string defaultValue = "")
        {
            lock (_lock)
            {
                XmlNode node = _document.DocumentElement.SelectSingleNode(name);
                return node == null ? defaultValue : node.InnerText;
            }
        }

        /// <summary>
        /// True when the element is present, whatever its text.
        /// </summary>
        public bool SettingExists(string name)
        {
            lock (_lock)
            {
                return _document.DocumentElement.SelectSingleNode(name) != null;
            }
        }

        /// <summary>
        /// Reads true/false (any case) or 1/0; anything else, or a missing setting, gives
        /// defaultValue.
        /// </summary>
        public bool GetSettingAsBool(string name, bool defaultValue)
        {
            string value = (GetSetting(name, null) ?? string.Empty).Trim();
            bool result;
            if (bool.TryParse(value, out result))
            {
                return result;
            }
            return value == "1" ? true : value == "0" ? false : defaultValue;
        }

        /// <summary>
        /// A missing setting or one that is not a whole number gives defaultValue.
        /// </summary>
        public int GetSettingAsInt(string name, int defaultValue)
        {
            int result;
            return int.TryParse(GetSetting(name, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        #endregion Reading

        #region Writing

        /// <summary>
        /// Sets the setting's text, creating its element (and the elements of its path) when
        /// missing. saveNow writes the whole file at once; otherwise the change stays in memory
        /// until a later call saves.
        /// </summary>
        public void UpdateSetting(string name, string value, bool saveNow)
        {
            lock (_lock)
            {
                XmlNode node = _document.DocumentElement;
                foreach (string part in name.Split('/'))
                {
                    node = node.SelectSingleNode(part) ?? node.AppendChild(_document.CreateElement(part));
                }
                node.InnerText = value ?? string.Empty;
                if (saveNow)
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// Adds one to the setting; a missing or non-numeric value counts as 0, so it becomes 1.
        /// </summary>
        public void IncrementSetting(string name, bool saveNow)
        {
            lock (_lock)
            {
                UpdateSetting(name, (GetSettingAsInt(name, 0) + 1).ToString(CultureInfo.InvariantCulture), saveNow);
            }
        }

        /// <summary>
        /// Writes the document to FilePath, creating its folder when needed.
        /// </summary>
        protected void Save()
        {
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                _document.Save(FilePath);
            }
        }

        #endregion Writing
    }
}
