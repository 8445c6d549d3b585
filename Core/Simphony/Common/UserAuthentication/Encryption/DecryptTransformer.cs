/*
 * Builds a .NET decryption transform for the algorithm chosen at construction and runs ciphertext
 * through it. Decryptor holds the caller's IV and passes it to its DecryptTransformer just before
 * asking for a transform, so IV should be set on Decryptor before Decrypt is called. The key is
 * supplied on each call. Decrypt writes all input through a CryptoStream into a memory buffer and
 * returns the plaintext bytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Simphony.Common.UserAuthentication.Encryption
{
	internal class DecryptTransformer : System.Object
	{
		private EncryptionAlgorithm algorithmID;
		private byte[] initVec;

		internal byte[] IV
		{
			set
			{
				initVec = value;
			}
		}

		internal DecryptTransformer(EncryptionAlgorithm deCryptId)
		{
			algorithmID = deCryptId;
		}

		/// <summary>
		/// Each call builds a fresh provider, so no key or IV state carries over between calls. The
		/// ElmetorTripleDes branch uses ECB with zero padding, so the IV it passes has no effect on
		/// the output. The other branches use CBC with the provider's default padding.
		/// </summary>
		internal ICryptoTransform GetCryptoServiceProvider(byte[] bytesKey)
		{
			switch (algorithmID)
			{
				case EncryptionAlgorithm.Des :
					DES desCSP = new DESCryptoServiceProvider();
					desCSP.Mode = CipherMode.CBC;
					desCSP.Key = bytesKey;
					desCSP.IV = initVec;
					return desCSP.CreateDecryptor();
				
				case EncryptionAlgorithm.ElmetorTripleDes :
					TripleDES mtdesCSP = new TripleDESCryptoServiceProvider();
					mtdesCSP.Padding = PaddingMode.Zeros;
					mtdesCSP.Mode = CipherMode.ECB;
					return mtdesCSP.CreateDecryptor(bytesKey, initVec);

				case EncryptionAlgorithm.TripleDes :
					TripleDES tdesCSP = new TripleDESCryptoServiceProvider();
					tdesCSP.Mode = CipherMode.CBC;
					return tdesCSP.CreateDecryptor(bytesKey, initVec);

				case EncryptionAlgorithm.Rc2 :
					RC2 rc2CSP = new RC2CryptoServiceProvider();
					rc2CSP.Mode = CipherMode.CBC;

					return rc2CSP.CreateDecryptor(bytesKey, initVec);

				case EncryptionAlgorithm.Rijndael :
					Rijndael rijCSP = new RijndaelManaged();
					rijCSP.Mode = CipherMode.CBC;

					return rijCSP.CreateDecryptor(bytesKey, initVec);
				
				default:
					// Sha1 and RMCLegacyDes, which the password code uses, have no branch here and
					// throw.
					throw new CryptographicException("Algorithm ID '" + algorithmID + "' not supported.");
			}
		}
	}

	public class Decryptor 
	{
		private DecryptTransformer transformer;
		private byte[] initVec;

		public byte[] IV
		{
			set
			{
				initVec = value;
			}
		}

		public Decryptor(EncryptionAlgorithm algId)
		{
			transformer = new DecryptTransformer(algId);
		}

		public byte[] Decrypt(byte[] bytesData, byte[] bytesKey)
		{
			MemoryStream msDecrypt = new MemoryStream();

			// The IV is copied across on every call, so a change to Decryptor.IV takes effect on
			// the next Decrypt.
			transformer.IV = initVec;
			ICryptoTransform transform = transformer.GetCryptoServiceProvider(bytesKey);
			CryptoStream csEncrypt = new CryptoStream(msDecrypt, transform, CryptoStreamMode.Write);

			try 
			{
				csEncrypt.Write(bytesData, 0, bytesData.Length);
			}
			catch(System.Exception e)
			{
				throw new System.Exception("Error while writing encrypted data to the stream: \n" + e.Message);
			}
			// FlushFinalBlock processes the last buffered block. It sits outside the try, so
			// errors raised here, such as bad padding, are not wrapped.
			csEncrypt.FlushFinalBlock();
			csEncrypt.Close();
        
			// ToArray still returns the written bytes after Close, because a MemoryStream keeps
			// its buffer readable once closed.
			return msDecrypt.ToArray();
		}
	}
}
