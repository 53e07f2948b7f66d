/*
 * Declares a pair of byte transforms, taken as an optional argument by IStorage upload and
 * download.
 */
namespace CyneZo.Framework.Data
{
    public interface IDataFilter
    {
        byte[] ApplyEncode(byte[] src);
        byte[] ApplyDecode(byte[] coded);
    }
}
