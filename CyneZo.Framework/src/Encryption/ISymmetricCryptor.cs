using System.IO;

namespace CyneZo.Framework.Encryption
{
    public enum IVMode
    {
        /// <summary>
        /// The same IVMode must be used for Decrypt as was used for Encrypt.
        /// </summary>
        Zero,
        Auto,
        /// <summary>
        /// A random IV is written at the start of the cipher text.
        /// </summary>
        Begin,
        /// <summary>
        /// The IV is derived from the password.
        /// </summary>
        FromKey
    }

    public interface ISymmetricCryptor
    {
        byte[] Encrypt(byte[] data, string password, IVMode ivmode);

        byte[] Decrypt(byte[] data, string password, IVMode ivmode);

        void Decrypt(Stream cryptedData, Stream trgStream, string password, IVMode ivmode);

        void Encrypt(Stream data, Stream trgStream, string password, IVMode ivmode);
    }
}
