/*
 * Maps the XML root element settings to a list of Section elements.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Resto.Front.Api.KitchenOrderUpdater.Settings
{
  [XmlRoot(ElementName="settings")]
  public class CalvaraSettings
  {
    [XmlElement(ElementName="Section")]
    public List<Section> Section { get; set; }
  }
}
