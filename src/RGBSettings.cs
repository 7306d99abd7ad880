using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SyviRel
{
    /// <summary>
    /// The red, green and blue gains used for colour conversion and display, where 4096 is a gain
    /// of 1.0. They are kept per camera in an XML file.
    /// </summary>
    public class RGBSettings
    {
        public uint RGain = 4096;
        public uint GGain = 4096;
        public uint BGain = 4096;

        /// <summary>
        /// Loads the gains from the file. The settings are left as they are when the file is
        /// missing or can't be read.
        /// </summary>
        public static void LoadSettings(ref RGBSettings settings, string filename)
        {
            if (!File.Exists(filename))
                return;

            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(RGBSettings));
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    settings = (RGBSettings)deserializer.Deserialize(XmlReader.Create(fs, readerSettings));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the gains to the file, replacing what it held.
        /// </summary>
        public static void SaveSettings(ref RGBSettings settings, string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(RGBSettings));
            using (StreamWriter writer = new StreamWriter(filename))
            {
                serializer.Serialize(writer, settings);
            }
        }
    }
}
