/*
 * Maps a named Section XML element. Because the list uses XmlElement, its param children are read
 * directly, with no wrapper element.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Resto.Front.Api.KitchenOrderUpdater.Settings
{
  [XmlRoot(ElementName="Section")]
  public class Section
  {
    [XmlElement(ElementName="param")]
    public List<Param> Param { get; set; }

    [XmlAttribute(AttributeName="Name")]
    public string Name { get; set; }
  }
}
