/*
 * Turns outgoing bytes into GZip-compressed, then AES-encrypted bytes, and reverses both steps on
 * receipt. Both ends therefore need the same Password and DefaultIVMode.
 */
using CyneZo.Framework.Data;
using CyneZo.Framework.Compress;
using CyneZo.Framework.Encryption;

namespace CyneZo.Framework.Communication
{
    public class DefaultNetFilter : IDataFilter
    {
        public IVMode DefaultIVMode { get; set; }

        public string Password { get; set; }

        public byte[] ApplyDecode(byte[] coded)
        {
            return Compressor.GZip.Decompress(Cryptor.AES.Decrypt(coded, Password, DefaultIVMode));
        }

        public byte[] ApplyEncode(byte[] src)
        {
            return Cryptor.AES.Encrypt(Compressor.GZip.Compress(src), Password, DefaultIVMode);
        }
    }
}
