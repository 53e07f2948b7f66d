namespace EvneTra.Capture
{
    /// <summary>
    /// The document code an upload carries, one per DocumentType and in its order.
    /// </summary>
    public static class DocCode
    {
        static readonly string[] codes = { "ALL", "AU", "IM" };

        public static string GetCode(DocumentType type)
        {
            return codes[(int)type];
        }
    }
}
