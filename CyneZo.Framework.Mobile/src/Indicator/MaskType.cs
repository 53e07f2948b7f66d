/*
 * Indicator mask styles. Numbering starts at 1, so None is 1.
 */
using Xamarin.Forms;
namespace Indicator
{
    public enum MaskType
    {
        None = 1,
        Clear,
        Black
    }
}
