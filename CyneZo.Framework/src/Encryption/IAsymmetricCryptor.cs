namespace CyneZo.Framework.Encryption
{
    public enum AsymmetricAlgorithm
    {
        RsaPkcs1,
        RsaOaepSha1,
        RsaOaepSha256,
        RsaOaepSha512
    }

    public interface IAsymmetricCryptor
    {
        /// <summary>
        /// Key length is in bits; 2048 is the default for each call.
        /// </summary>
        Key CreateKeyPair(int keylength = 2048);
        byte[] Encrypt(byte[] data, string pubkey, int keylength = 2048);
        /// <summary>
        /// The key length must match the one used for Encrypt.
        /// </summary>
        byte[] Decrypt(byte[] data, string keypair, int keylength = 2048);
    }
}
