/*
 * Keeps a named table of column definitions and rows, and creates or removes rows through methods
 * that raise collection-changed notifications carrying the affected row and its index. After XML
 * deserialization, each row is pointed back at this table.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace CyneZo.Framework.Data
{
  public class NDataTable : XmlSerializableObject<NDataTable>, INotifyCollectionChanged
  {
    public NDataTable()
    {
      Columns = new List<NColumnDefinition>();
      Rows = new List<NDataRow>();
    }

    public event NotifyCollectionChangedEventHandler CollectionChanged;
    public List<NColumnDefinition> Columns { get; set; }
    public List<NDataRow> Rows { get; set; }
    public string TableName { get; set; }


    #region Private
    
    private void FireEvent(NotifyCollectionChangedAction action)
    {
      if (CollectionChanged != null)
        CollectionChanged(this, new NotifyCollectionChangedEventArgs(action));
    }
    private void FireEvent(NotifyCollectionChangedAction action, NDataRow item, int idx)
    {
      if (CollectionChanged != null)
        CollectionChanged(this, new NotifyCollectionChangedEventArgs(action, item, idx));
    }
    #endregion

    #region Methods
    public void Clear()
    {
      // Iterates over an array copy because RemoveRow changes Rows during the loop, and each row
      // raises its own Remove event instead of a single Reset.
      Rows.ToArray().ForEach(x => RemoveRow(x));
    }
    public NDataRow NewRow()
    { 
      var row = new NDataRow
      {
        Table = this,
      };
      Rows.Add(row);
      FireEvent(NotifyCollectionChangedAction.Add, row, Rows.IndexOf(row));
      return row;
    }
    public void RemoveRow(NDataRow row)
    {
      if (Rows.Contains(row))
      {
        // The index is taken before removal because it can't be recovered afterwards, and a row
        // not in Rows raises no event.
        int idx = Rows.IndexOf(row);
        Rows.Remove(row);
        FireEvent(NotifyCollectionChangedAction.Remove, row, idx);
      }
    }
    public override string ToString()
    {
      return string.Format("{0} (RowCount: {1})",
        string.IsNullOrWhiteSpace(TableName)? "(noname)" : TableName, Rows.Count);
    }
    #endregion

    #region XmlSerializableObject
    internal override void Deserialized()
    {
      // Points each loaded row back at this table and skips a null Rows list.
      if (Rows != null)
        Rows.ForEach(x => x.Table = this);
    }
    #endregion
  }
}
