/*
 * Reads settings from an XML file that the constructor loads once and keeps as a tree for every
 * later lookup. GetValue finds a single Param element at any depth by its name attribute and
 * returns its value attribute. GetSection finds exactly one Section under the root Settings
 * element and fills a new T: each child's name attribute picks a property, and its value attribute
 * is converted to that property's type. A missing or duplicate name raises ArgumentException.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Resto.Front.Api.KitchenOrderUpdater
{
  public class CalvaraConfigurationProvider
  {
    private readonly XDocument _settingsTree;


    public CalvaraConfigurationProvider(string pathToXml)
    {
      if(string.IsNullOrWhiteSpace(pathToXml))
      {
        throw new ArgumentException("Value cannot be null or whitespace.", nameof(pathToXml));
      }

      _settingsTree = XDocument.Load(pathToXml);
    }


    public string GetValue(string paramName)
    {
      if(string.IsNullOrEmpty(paramName))
      {
        throw new ArgumentException("Parameter 'paramName' is not set.");
      }
      // Descendants searches the whole tree, so a Param in any Section matches. For example, two
      // sections each holding a Param named "Port" make GetValue("Port") throw the duplicate
      // error.
      var parameters = _settingsTree.Descendants("Param")
        .Where(x => x.Attribute("name")?.Value == paramName)
        .ToList();
      if(parameters.Count == 0)
      {
        throw new ArgumentException($"Parameter with the name '{paramName}' was not found.");
      }
      if(parameters.Count > 1)
      {
        throw new ArgumentException($"More than one parameter with the name '{paramName}' was found.");
      }

      // Returns null when the single match has no value attribute.
      return parameters.Single().Attribute("value")?.Value;
    }

    public T GetSection<T>(string sectionName) where T : new()
    {
      if(string.IsNullOrWhiteSpace(sectionName))
      {
        throw new ArgumentException("Value cannot be null or whitespace.", nameof(sectionName));
      }

      var sectionElements = GetSectionElements(sectionName);

      var section = new T();
      // Elements() takes every direct child whatever its tag, not only Param elements.
      foreach(var param in sectionElements.Elements())
      {

        var paramName = param.Attribute("name")?.Value;
        var paramValue = param.Attribute("value")?.Value;

        // A child missing either attribute is skipped, so its property keeps the value that new
        // T() gave it.
        if(paramName is null || paramValue is null)
        {
          continue;
        }

        // The name match is case-sensitive, and a name with no matching property is ignored
        // without error.
        var propInfo = typeof(T).GetProperty(paramName);
        if(propInfo is null)
        {
          continue;
        }

        // A blank value for an int property becomes 0, because it would not convert. Blank values
        // for other types go to the converter unchanged.
        if(string.IsNullOrWhiteSpace(paramValue) && propInfo.PropertyType == typeof(int))
        {
          propInfo.SetValue(section, 0);
        }
        else
        {
          // Conversion uses the invariant culture, so "1.5" reads as 1.5 for a double property
          // whatever the machine's locale.
          var propInfoValue = System.ComponentModel.TypeDescriptor.GetConverter(propInfo.PropertyType)
            .ConvertFromInvariantString(paramValue);
          propInfo.SetValue(section, propInfoValue);
        }
      }

      return section;
    }

    private XElement GetSectionElements(string sectionName)
    {
      if(string.IsNullOrWhiteSpace(sectionName))
      {
        throw new ArgumentException("Value cannot be null or whitespace.", nameof(sectionName));
      }

      //Settings
      var settingsTag = _settingsTree.Element("Settings");

      //Settings/Section[@name = sectionName]
      var sections = settingsTag?.Elements("Section")
        .Where(x => x.Attribute("name")?.Value == sectionName)
        .ToList();

      //Check for exceptions
      if(sections is null || !sections.Any())
      {
        throw new ArgumentException($"Section with the name '{sectionName}' was not found.");
      }
      if(sections.Count > 1)
      {
        throw new ArgumentException($"More than one section with the name '{sectionName}' was found.");
      }

      return sections.Single();
    }
  }
}
