/*
 * Checks the two settings readers against small XML files written to a temporary file. One is
 * CalvaraConfigurationManager over XmlSettingsProvider, the other is CalvaraConfigurationProvider.
 * The tests pin down lookups by name inside sections, mapping a section onto a class, and the
 * exceptions thrown for missing, doubled or absent entries. They also check that an empty int is
 * read as zero.
 */
using System;
using System.IO;
using Resto.Front.Api.KitchenOrderUpdater;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// GetTempFileName creates an empty file for each test instance, and the test then
        /// overwrites it.
        /// </summary>
        private readonly string _path = Path.GetTempFileName();

        [Fact]
        public void XmlSettings_ReadThroughConfigurationManager()
        {
            File.WriteAllText(_path, "<settings><Section Name=\"ComboService\"><param Name=\"Url\" value=\"file:///combos.json\" /></Section></settings>");
            var manager = new CalvaraConfigurationManager(new XmlSettingsProvider(_path).ParseSettings());

            // A parameter inside a section is found by its name alone.
            Assert.Equal("file:///combos.json", manager.GetValue("Url"));
            // The section's parameters fill the public field of the same name.
            Assert.Equal("file:///combos.json", manager.GetSection<ComboServiceFields>("ComboService").Url);
            // A missing parameter throws CalvaraConfigurationException, not ArgumentException.
            Assert.Throws<CalvaraConfigurationException>(() => manager.GetValue("CrmId"));
            Assert.Throws<FileNotFoundException>(() => new XmlSettingsProvider(_path + ".missing").ParseSettings());
            // The file is held open for reading with read sharing, and parsing must still succeed.
            using (new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.NotNull(new XmlSettingsProvider(_path).ParseSettings());
            }
        }

        [Fact]
        public void ConfigurationProvider_RejectsDoubledParameterAndMissingSectionAndReadsEmptyIntAsZero()
        {
            File.WriteAllText(_path, "<Settings><Param name=\"A\" value=\"1\" /><Param name=\"A\" value=\"2\" />"
                + "<Section name=\"ComboService\"><Param name=\"CacheExpirationTimeoutInMinutes\" value=\"\" /></Section></Settings>");
            var provider = new CalvaraConfigurationProvider(_path);

            // When a name appears twice, reading it throws instead of picking one of the two
            // values.
            Assert.Contains("More than one parameter", Assert.Throws<ArgumentException>(() => provider.GetValue("A")).Message);
            Assert.Contains("'Combo' was not found", Assert.Throws<ArgumentException>(() => provider.GetSection<ComboServiceOptions>("Combo")).Message);
            // The empty value is expected to read as 0 instead of failing to parse.
            Assert.Equal(0, provider.GetSection<ComboServiceOptions>("ComboService").CacheExpirationTimeoutInMinutes);
        }

        public class ComboServiceFields
        {
            /// <summary>
            /// This is a field, not a property, so GetSection is expected to fill fields as well.
            /// </summary>
            public string Url;
        }
    }
}
