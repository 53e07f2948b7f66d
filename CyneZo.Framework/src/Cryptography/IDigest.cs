/*
 * Declares hashing of strings, byte arrays and streams into digest bytes, and a service that
 * returns a calculator for a chosen HashAlgo.
 */
using System.IO;

namespace CyneZo.Framework.Cryptography
{
    public interface IDigest
    {
        byte[] Compute(string src);
        byte[] Compute(byte[] buffer);
        byte[] Compute(Stream stm);
    }

    public enum HashAlgo
    {
        MD5,
        SHA1,
        SHA256,
        SHA384,
        SHA512
    }

    public interface IDigestCalculatorService : IService
    {
        IDigest GetCalculator(HashAlgo algo);
    }
}
