/*
 * Builds alternative renderings of a sender's name and email from an optional HiddenSettings.xml
 * in the application's base directory. GetAlternativeSenderFormats reads each Option under
 * HiddenSettings/SenderHeaderValidationOptions and assembles one string per option, with
 * CasingFormatted applying the casing. A missing file, a missing section, no options or any
 * exception gives null, not an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace CalleZo.FenvaVioScenarioEmailProcessing
{
    internal static class HiddenFunctionality
    {
        internal static List<string> GetAlternativeSenderFormats(
            string senderName, string senderEmail)
        {
            // The catch turns every failure into null. If an Option lacks UseName, UseEmail or
            // another child read below, SelectSingleNode returns null and reading InnerText
            // throws, so one incomplete option voids the whole list.
            try
            {
                string hiddenSettingsFilePath =
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HiddenSettings.xml");

                if(!File.Exists(hiddenSettingsFilePath))
                    return null;

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(hiddenSettingsFilePath);

                if(xmlDocument.SelectSingleNode("HiddenSettings/SenderHeaderValidationOptions")==null)
                    return null;

                if (xmlDocument.SelectNodes("HiddenSettings/SenderHeaderValidationOptions/Option")!=null
                    && xmlDocument.SelectNodes("HiddenSettings/SenderHeaderValidationOptions/Option").Count>0)
                {
                    List<string> alternativeSenderFormats = new List<string>();

                    foreach (XmlNode optionNode in
                        xmlDocument.SelectNodes("HiddenSettings/SenderHeaderValidationOptions/Option"))
                    {
                        string alternativeSenderFormat = string.Empty;

                        if(optionNode.SelectSingleNode("UseName").InnerText=="1")
                        {
                            string characterToPutAroundName =
                                optionNode.SelectSingleNode("CharacterToPutAroundName").InnerText;

                            alternativeSenderFormat = alternativeSenderFormat
                                + characterToPutAroundName
                                + CasingFormatted(optionNode, "NameCasing", senderName)
                                + characterToPutAroundName
                                + " ";
                        }

                        if (optionNode.SelectSingleNode("UseEmail").InnerText == "1")
                        {
                            string characterToStartEmail =
                                optionNode.SelectSingleNode("CharacterToStartEmail").InnerText;

                            string characterToEndEmail =
                                optionNode.SelectSingleNode("CharacterToEndEmail").InnerText;

                            alternativeSenderFormat = alternativeSenderFormat
                                + characterToStartEmail
                                + CasingFormatted(optionNode, "EmailCasing", senderEmail)
                                + characterToEndEmail;
                        }

                        // An option with neither UseName nor UseEmail set to 1 still adds an empty
                        // string, so the list keeps one entry per Option in document order.
                        alternativeSenderFormats.Add(alternativeSenderFormat);
                    }

                    return alternativeSenderFormats;
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        private static string CasingFormatted(XmlNode optionNode, string xPath, string text)
        {
            XmlNode casingNode = optionNode.SelectSingleNode(xPath);
                                
            // Code 1 upper-cases and 2 lower-cases, both using the current culture; any other
            // value returns the text unchanged.
            if(casingNode.InnerText=="1")
            {
                return text.ToUpper();
            }
            else if(casingNode.InnerText=="2")
            {
                return text.ToLower();
            }
            else
            {
                return text;
            }
        }
    }
}
