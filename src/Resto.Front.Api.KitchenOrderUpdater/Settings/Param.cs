/*
 * Maps one param XML element and reads its Name and value attributes as strings.
 */
using System.Xml.Serialization;

namespace Resto.Front.Api.KitchenOrderUpdater.Settings
{
  [XmlRoot(ElementName="param")]
  public class Param
  {
    [XmlAttribute(AttributeName="Name")]
    public string Name { get; set; }

    [XmlAttribute(AttributeName="value")]
    public string Value { get; set; }
  }
}
