namespace CyneZo.Framework.Encryption
{
    /// <summary>
    /// Both keys are Base64 strings; PrivateKey holds the whole key pair.
    /// </summary>
    public class Key
    {
        public string PublicKey { get; set; }
        public string PrivateKey { get; set; }
    }
}
