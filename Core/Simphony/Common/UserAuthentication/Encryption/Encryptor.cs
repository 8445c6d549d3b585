using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Simphony.Common.UserAuthentication.Encryption
{
	public enum EncryptionAlgorithm
	{
		Des,
		ElmetorTripleDes,
		TripleDes,
		Rc2,
		Rijndael,
		Sha1,
		RMCLegacyDes
	}

	public class Encryptor
	{
		private EncryptionAlgorithm algorithmID;

		public Encryptor(EncryptionAlgorithm algId)
		{
			algorithmID = algId;
		}

		//Returns the stored text form of a password: Sha1 gives the 28 character Base64 of the digest,
		//RMCLegacyDes the Base64 of the DES (CBC, key as IV) encrypted text.
		public string Encrypt(string strData, string strKey)
		{
			byte[] bytesData = Encoding.ASCII.GetBytes(strData);
			switch (algorithmID)
			{
				case EncryptionAlgorithm.Sha1 :
					using (SHA1 sha = new SHA1CryptoServiceProvider())
					{
						return Convert.ToBase64String(sha.ComputeHash(bytesData));
					}

				case EncryptionAlgorithm.RMCLegacyDes :
					byte[] bytesKey = Encoding.ASCII.GetBytes(strKey);
					DES desCSP = new DESCryptoServiceProvider();
					desCSP.Mode = CipherMode.CBC;
					MemoryStream msEncrypt = new MemoryStream();
					CryptoStream csEncrypt = new CryptoStream(msEncrypt, desCSP.CreateEncryptor(bytesKey, bytesKey), CryptoStreamMode.Write);
					csEncrypt.Write(bytesData, 0, bytesData.Length);
					csEncrypt.FlushFinalBlock();
					csEncrypt.Close();
					return Convert.ToBase64String(msEncrypt.ToArray());

				default:
					throw new CryptographicException("Algorithm ID '" + algorithmID + "' not supported.");
			}
		}
	}
}
