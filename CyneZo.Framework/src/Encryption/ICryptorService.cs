/*
 * Declares access to an AES symmetric cryptor and to asymmetric cryptors chosen by algorithm.
 */
namespace CyneZo.Framework.Encryption
{
	public interface ICryptorService
	{
	    ISymmetricCryptor GetAESCryptor();
	    IAsymmetricCryptor GetCryptor(AsymmetricAlgorithm asymmetricAlgorithm);
	}
}
