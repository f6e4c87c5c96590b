/*
 * Deserializes the XML file at a path fixed at construction into the CalvaraSettings that
 * CalvaraConfigurationManager reads.
 */
namespace Resto.Front.Api.KitchenOrderUpdater
{
    using System;
    using System.IO;
    using System.Xml.Serialization;

    using Resto.Front.Api.KitchenOrderUpdater.Settings;

    public class XmlSettingsProvider
    {
        private readonly string _xmlFilePath;

        public XmlSettingsProvider(string xmlFilePath)
        {
            if (string.IsNullOrWhiteSpace(xmlFilePath))
            {
                throw new ArgumentException(@"Value cannot be null or whitespace.", nameof(xmlFilePath));
            }

            _xmlFilePath = xmlFilePath;
        }

        public CalvaraSettings ParseSettings()
        {
            // The file is checked on each parse rather than in the constructor, so the provider
            // can be built before the file exists.
            if (!File.Exists(_xmlFilePath))
            {
                throw new FileNotFoundException($"Could not file: {_xmlFilePath}");
            }

            var serializer = new XmlSerializer(typeof(CalvaraSettings));

            // The stream is read-only and is disposed whether Deserialize returns or throws.
            using (var fileStream = new FileStream(_xmlFilePath, FileMode.Open, FileAccess.Read))
            {
                return (CalvaraSettings)serializer.Deserialize(fileStream);
            }
        }
    }
}
