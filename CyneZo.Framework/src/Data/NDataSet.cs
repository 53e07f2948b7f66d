/*
 * A list of NDataTable objects that passes the base class's Deserialized step on to every table.
 */
using System.Collections.Generic;

namespace CyneZo.Framework.Data
{
  public class NDataSet : XmlSerializableObject<NDataSet>
  {
    public NDataSet()
    {
      Tables = new List<NDataTable>();
    }

    public List<NDataTable> Tables { get; set; }

    internal override void Deserialized()
    {
      Tables.ForEach(x => x.Deserialized());
    }
  }
}
