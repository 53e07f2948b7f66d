/*
 * Holds the app's shared color palette as hex-parsed static fields, which the style factories in
 * Styles read when building button and label styles.
 */
using Xamarin.Forms;

namespace EvneTra.UI
{
    /// <summary>
    /// Style で適用カラーを定義
    /// </summary>
    public static class Colors
    {
        public static Color Light = Color.FromHex("FAF9F5");
        public static Color Green = Color.FromHex("B9C749");
        public static Color Blue = Color.FromHex("003C6e");
        public static Color ErrorColor = Color.FromHex("000000");
        public static Color Red = Color.FromHex("D20101");
        public static Color Gray = Color.FromHex("DDD9c7");
    }
}
