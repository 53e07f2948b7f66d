/*
 * Names one column of a table and gives its NType.
 */
namespace CyneZo.Framework.Data
{
  public class NColumnDefinition
  {
    public string Name { get; set; }
    public NType Type { get; set; }
  }
}
