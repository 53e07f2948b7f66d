using System.Xml.Serialization;

namespace CyneZo.Framework.Data
{
  public class NDataRow
  {
    /// <summary>
    /// Not serialized, since the table holds its rows; NDataTable.Deserialized sets it again.
    /// </summary>
    [XmlIgnore]
    public NDataTable Table { get; set; }
    public object[] Items { get; set; }
  }
}
