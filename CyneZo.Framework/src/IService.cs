namespace CyneZo.Framework
{
    /// <summary>
    /// Marker for the types that the ServiceRepository hands out.
    /// </summary>
    public interface IService
    {
    }
}
