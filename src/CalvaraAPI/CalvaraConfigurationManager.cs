/*
 * Reads named string parameters from already deserialized settings. A single value is looked up
 * across all sections at once. A whole section is copied onto the public fields of a type the
 * caller names.
 */
namespace Resto.Front.Api.KitchenOrderUpdater
{
    using System;
    using System.Linq;
    using System.Reflection;

    using Resto.Front.Api.KitchenOrderUpdater.Settings;

    public class CalvaraConfigurationManager
    {
        private readonly CalvaraSettings _settings;

        public CalvaraConfigurationManager(CalvaraSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public string GetValue(string paramName)
        {
            // Parameters from every section are searched as one list, so SingleOrDefault throws
            // InvalidOperationException if the same name appears in two sections.
            var parameter = _settings.Section.SelectMany(x => x.Param).SingleOrDefault(x => x.Name == paramName);

            if (parameter == null)
            {
                throw new CalvaraConfigurationException($"Could not find parameter with name: '{paramName}.'");
            }

            return parameter.Value;
        }

        public T GetSection<T>(string sectionName)
            where T : class
        {
            if (string.IsNullOrWhiteSpace(sectionName))
            {
                throw new ArgumentException(@"Value cannot be null or whitespace.", nameof(sectionName));
            }

            // T needs a public parameterless constructor, or Activator throws.
            var settings = Activator.CreateInstance<T>();

            // First throws InvalidOperationException when no section has this name.
            var section = _settings.Section.First(x => x.Name == sectionName);

            foreach (var parameter in section.Param)
            {
                // GetField with no binding flags finds only public fields whose name matches
                // exactly, so properties and unmatched parameters are skipped.
                FieldInfo fieldInfo = typeof(T).GetField(parameter.Name);

                if (fieldInfo != null)
                {
                    // The raw string is assigned as it is, so a field whose type cannot hold a
                    // string makes SetValue throw ArgumentException.
                    fieldInfo.SetValue(settings, parameter.Value);
                }
            }

            return settings;
        }
    }
}
