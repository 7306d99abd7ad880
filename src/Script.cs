using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SyviRel
{
    /// <summary>
    /// One line of a camera script: a feature name, or a command such as #Sleep,
    /// #StartImageAcquisition or #StopImageAcquisition, and the value that goes with it.
    /// </summary>
    public class Command
    {
        public string FeatureName { get; set; }
        public string FeatureValue { get; set; }

        /// <summary>
        /// Needed by XmlSerializer when a script file is loaded.
        /// </summary>
        public Command()
        {
        }

        public Command(string featureName, string featureValue)
        {
            FeatureName = featureName;
            FeatureValue = featureValue;
        }
    }

    /// <summary>
    /// A camera script: its commands in the order they run. It is kept on disk as XML.
    /// </summary>
    public class Script
    {
        public List<Command> CommandList = new List<Command>();

        /// <summary>
        /// Reads a script file. Returns null when the file can't be read or its XML is wrong.
        /// </summary>
        public static Script LoadScript(string filename)
        {
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(Script));
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    return (Script)deserializer.Deserialize(XmlReader.Create(fs, readerSettings));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the script to a file in the XML form that LoadScript reads.
        /// </summary>
        public static void SaveScript(string filename, Script script)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Script));
            using (StreamWriter writer = new StreamWriter(filename))
            {
                serializer.Serialize(writer, script);
            }
        }
    }
}
