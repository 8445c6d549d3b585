/*
 * Reads and rewrites card account data that is stored encrypted as nibble-packed text. DbUtils
 * decrypts the record, Unpack turns its first 20 bytes into hex characters, and GetAccountInfo
 * parses "account D YY MM" from them. UpdateAccountInfo runs the same path backward: it builds the
 * text, packs it into the decrypted buffer with Pack, and encrypts it again under the latest key
 * id. htoa and atoh convert single nibbles and characters, and Output2Digits writes range-checked
 * two-digit fields.
 */
using System;
using System.Data;
using System.Text;
using RENRILIO.Data.Sql;

namespace CalnoNia
{
	public class CCUtils
	{
		/// <summary>
		/// Fields start as 0 and an empty account number; UpdateAccountInfo reads a null
		/// AccountNumber or a 0 ExpirationMonth as "keep the stored value".
		/// </summary>
		public class AccountInfo
		{
			public short ExpirationYear;
			public short ExpirationMonth;
			public string AccountNumber = string.Empty;
		}

		public static int TOKEN_LEN = 19;
		public static int TOKEN_START_POSITION = 33;
		public static int MASKED_PAN_LEN = 19;
		/// <summary>
		/// Get the Account Info
		/// </summary>
		/// <param name="db"></param>
		/// <param name="encryptedRecord"></param>
		/// <param name="mask"></param>
		/// <returns></returns>
		public static AccountInfo GetAccountInfo(DatabaseConnection db, byte[] encryptedRecord, bool mask)
		{
			// Decrypt data.
			byte[] decrypted = DbUtils.DecryptDBData(db, encryptedRecord);

			// Unpack data.
			byte[] unpacked = Unpack(decrypted);
			// Unpack gives null when the decrypted record is shorter than 20 bytes.
			if (unpacked == null)
			{
				return null;
			}

			// Mask data.
			if (mask)
			{
				// Mask AccountInfo card number, keeping only the last 4 digits.
				AccountInfo mInfo = new AccountInfo();
				// i stops at the first 'D', so the i characters before it are the account number.
				// For example, 16 digits give 12 X's and then the last four. The masked result
				// keeps both expiration fields at 0.
				int i; // Index to track D
				StringBuilder sb = new StringBuilder();
				// find where D is.
				for (i = 0; i < unpacked.Length && unpacked[i] != (byte)'D'; i++) { }
				// Prepend i-4 X's to mCardno.
				sb.Append('X', i - 4);
				// Append the last 4 digits.
				sb.Append((char)unpacked[i - 4]);
				sb.Append((char)unpacked[i - 3]);
				sb.Append((char)unpacked[i - 2]);
				sb.Append((char)unpacked[i - 1]);
				mInfo.AccountNumber = sb.ToString();
				return mInfo;
			}
			else
			{
				// Get AccountInfo.
				return GetAccountInfo(unpacked);
			}
		}

		/// <summary>
		/// Splits the text at the first 'D': the characters before it become the account, and the
		/// digits after it become the year and then the month. For example, "4123D2512F" stops at
		/// index 4 and skips the 'D'. Index 5 is below 10 − 2, so the year is 25. Index 7 is still
		/// below 8, so the month is 12.
		/// </summary>
		public static AccountInfo GetAccountInfo(byte[] unpacked)
		{
			AccountInfo info = new AccountInfo();
			StringBuilder sb = new StringBuilder();
			int i;

			for (i = 0; i < unpacked.Length && unpacked[i] != (byte)'D'; i++)
			{
				sb.Append((char)unpacked[i]);
			}

			info.AccountNumber = sb.ToString();
			i++;

			info.ExpirationYear = 0;
			// A field is read only when at least three characters remain: its two digits plus one
			// more, such as the closing 'F'. Otherwise the field stays 0.
			if (i < unpacked.Length - 2)
			{
				for (int j = 0; j < 2 && i < unpacked.Length; j++, i++)
				{
					info.ExpirationYear *= 10;
					info.ExpirationYear += (short)(unpacked[i] - (byte)'0');
				}
			}

			info.ExpirationMonth = 0;
			if (i < unpacked.Length - 2)
			{
				for (int j = 0; j < 2 && i < unpacked.Length; j++, i++)
				{
					info.ExpirationMonth *= 10;
					info.ExpirationMonth += (short)(unpacked[i] - (byte)'0');
				}
			}

			return info;
		}

		/// <summary>
		/// Update Account Info
		/// </summary>
		/// <param name="db"></param>
		/// <param name="encryptedRecord"></param>
		/// <param name="info"></param>
		/// <returns></returns>
		public static byte[] UpdateAccountInfo(DatabaseConnection db, byte[] encryptedRecord, AccountInfo info)
		{
			// With nothing to change, the record is returned as given, without being decrypted.
			if (info.AccountNumber == null && info.ExpirationMonth == 0)
			{
				return encryptedRecord;
			}

			byte[] decrypted = DbUtils.DecryptDBData(db, encryptedRecord);
			AccountInfo origInfo = GetAccountInfo(Unpack(decrypted));

			// Missing parts are taken from the stored record and written into the caller's info
			// object.
			if (info.AccountNumber == null)
			{
				info.AccountNumber = origInfo.AccountNumber;
			}
			if (info.ExpirationMonth == 0)
			{
				info.ExpirationMonth = origInfo.ExpirationMonth;
				info.ExpirationYear = origInfo.ExpirationYear;
			}

			UTF8Encoding utf8 = new UTF8Encoding();
			int accountCount = utf8.GetByteCount(info.AccountNumber);
			// The account, 'D', two year digits, two month digits and 'F' take accountCount + 6
			// bytes. Every one of them must be a hex character, because Pack passes each one
			// through atoh.
			byte[] unpacked = new byte[accountCount + 6];
			int length = utf8.GetBytes(info.AccountNumber, 0, info.AccountNumber.Length, unpacked, 0);

			unpacked[length++] = (byte)'D';
			// The year must be 0–99 and the month 1–12, or Output2Digits throws.
			length = Output2Digits(info.ExpirationYear, 0, 99, unpacked, length);
			length = Output2Digits(info.ExpirationMonth, 1, 12, unpacked, length);
			unpacked[length] = (byte)'F';

			// Pack data.
			Pack(unpacked, decrypted);

			// Encrypt data.
			int keyId = 11;
			// The 11 goes both to GetLatestKeyID and, as keyType, to EncryptDBData, which stores
			// it as the header's algorithm.
			return DbUtils.EncryptDBData(db, decrypted, DbUtils.GetLatestKeyID(db, keyId), keyId);
		}

		public static byte[] Unpack(byte[] data)
		{
			if (data.Length < 20)
			{
				return null;
			}

			// Find high nibble.
			int nibbles;
			// Scans down from byte 19 to the last non-zero byte and drops the bytes after it; byte
			// 0 is always kept. For example, 41 23 D2 51 2F followed by zeros gives n = 5 and
			// "4123D2512F".
			for (nibbles = 19; nibbles > 0; nibbles--)
			{
				if (data[nibbles] != 0)
				{
					break;
				}
			}

			int j;
			int n = nibbles + 1;
			byte[] unpacked = new byte[n * 2];
			for (nibbles = 0, j = 0; nibbles < n; nibbles++)
			{
				unpacked[j++] = htoa((byte)(data[nibbles] >> 4));
				unpacked[j++] = htoa((byte)(data[nibbles] & 0xf));
			}
			return unpacked;
		}

		public static void Pack(byte[] unpacked, byte[] packed)
		{
			// Fills (length + 1) / 2 bytes, so 22 characters fill 11, then writes zeros up to byte
			// 19. packed needs at least 20 bytes, and bytes beyond that keep their values.
			int count = (unpacked.Length + 1) / 2;
			int j;
			int k;

			for (j = 0, k = 0; j < count; j++)
			{
				// An odd count leaves the last byte's low nibble 0.
				packed[j] = (byte)((atoh(unpacked[k++]) << 4) + (k < unpacked.Length ? atoh(unpacked[k]) : 0));
				k++;
			}

			for (; j < 20; j++)
			{
				packed[j] = 0;
			}
		}

		/// <summary>
		/// Maps 0–9 to '0'–'9' and 10–15 to 'A'–'F'; for example, 13 gives 13 + 65 − 10 = 68, which
		/// is 'D'.
		/// </summary>
		private static byte htoa(byte b)
		{
			const int A = 'A';
			const int ZERO = '0';

			if (b > 9)
			{
				return (byte)(b + A - 10);
			}
			else
			{
				return (byte)(b + ZERO);
			}
		}

		/// <summary>
		/// Reverses htoa. Only '0'–'9' and uppercase 'A'–'F' are accepted; any other character
		/// throws and stops UpdateAccountInfo.
		/// </summary>
		private static byte atoh(byte b)
		{
			const byte ZERO = (byte)'0';
			const byte NINE = (byte)'9';
			const byte A = (byte)'A';
			const byte F = (byte)'F';

			if (b >= ZERO && b <= NINE)
			{
				return (byte)(b - ZERO);
			}
			else if (b >= A && b <= F)
			{
				return (byte)(b - A + 10);
			}
			else
			{
				throw new Exception("Invalid char");
			}
		}

		private static int Output2Digits(short n, short min, short max, byte[] data, int i)
		{
			if (n < min || n > max)
			{
				throw new Exception("Number out of range.");
			}
			// For example, 7 gives temp 0 and writes "07"; 25 writes "25".
			short temp = (short)(n / 10);
			data[i] = (byte)(temp + (byte)'0');
			data[i + 1] = (byte)(n - temp * 10 + (byte)'0');

			return i + 2;
		}

		/// <summary>
		/// If entry is encrypted return true
		/// </summary>
		/// <param name="entry"></param>
		/// <returns></returns>
		public static bool IsEncrypted(byte[] entry)
		{
			// Any byte below 32 or above 122 counts as encrypted; an empty array gives false.
			for (int i = 0; i < entry.Length; i++)
			{
				if (entry[i] < 32 || entry[i] > 122)
				{
					return true;
				}
			}

			return false;
		}
	}
}
