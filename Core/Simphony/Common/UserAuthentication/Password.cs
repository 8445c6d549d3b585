/*
 * Loads, checks, rotates and stores an employee's password history in the PASSWORD table. Read
 * fills PasswordList with one PasswordCore per row in PasswordIndex order, decoding each stored
 * byte value and tagging it with an algorithm inferred from its length. SetCurrentPassword relies
 * on that list and on mEmployeeID, so it must follow Read on the same object. A new password is
 * always encrypted with Sha1 and placed in index 1, pushing older values one index back, and every
 * row is then written back. The reporting methods copy the Sha1 values into CORE_USER.
 */
using System;
using System.Collections;
using System.Data;
using RENRILIO.Data.Sql;
using static RENRILIO.Data.Constants;
using Simphony.Common.UserAuthentication.Encryption;


namespace Simphony.Common.UserAuthentication
{
	/// <summary>
	/// One history row: mPassword holds the decoded encrypted text, mAlg records how it was
	/// produced, and an mPasswordID of 0 marks a row not yet inserted.
	/// </summary>
	public class PasswordCore
	{
		public long mPasswordID;
		public int mPasswordIndex;
		public string mPassword;
		public bool mIsVisible;
		public bool mIsDeleted;
		public EncryptionAlgorithm mAlg;

		/// <summary>
		/// Re-encrypts the candidate with this row's own algorithm and the same fixed key used when
		/// storing, then compares it with the stored text after trailing spaces are stripped, so
		/// both Sha1 and legacy rows can be checked.
		/// </summary>
		public bool Matches(string strPassword)
		{
			Encryptor encryptor = new Encryptor(mAlg);      
			String encryptedStr = encryptor.Encrypt(strPassword, "abcdefgh");
			return mPassword.TrimEnd(' ') == encryptedStr;  
		}
	}

	public class Password
	{
		/// <summary>
		/// After Read this list is ordered by PasswordIndex, so element 0 is the current password
		/// (index 1) and later elements are older ones.
		/// </summary>
		public ArrayList	PasswordList = new ArrayList();
		public long			mEmployeeID;

		public bool Read(long employeeID, DatabaseConnection db, IDbTransaction trans)
		{
			mEmployeeID = employeeID;

            // ORDER BY makes list position follow PasswordIndex, which the history scan and the
            // rotation in SetCurrentPassword rely on.
            string sql = @"select PasswordID, PasswordIndex, Password, IsVisible, IsDeleted from PASSWORD where EmployeeID="+employeeID.ToString()+" ORDER BY PasswordIndex";
			PasswordList.Clear();

			IDataReader rs = db.ExecuteReaderSql(sql, trans);
			try
			{
				while (rs.Read())
				{
					PasswordCore pwc  = new PasswordCore();
					// Columns are read by position, so pos++ must follow the order of the select
					// list.
					int pos = 0;
					pwc.mPasswordID = db.GetInt64(rs, pos++);
					pwc.mPasswordIndex = db.GetInt32(rs, pos++);
					pwc.mPassword = Password.DecodePassword(rs, pos++, out pwc.mAlg);
					pwc.mIsVisible = db.GetBoolean(rs, pos++);
					pwc.mIsDeleted = db.GetBoolean(rs, pos++);

					PasswordList.Add(pwc);
				}
			}
			finally
			{
				rs.Close();
			}

			// An employee with no rows gets false and an empty list, which SetCurrentPassword
			// treats as a first insert.
			if (PasswordList.Count == 0)
			{
				return false;
			}

			return true;
		}

		//Update (after login) the user's password to the current algorithm.
		//This  method commits to the DB the new password for the passed user/employee ID
		public static void Upgrade(long employeeID, String password, DatabaseConnection db, IDbTransaction trans)
		{
			// Requires an existing row with PasswordIndex 1 for the employee, since the reader is
			// read once and its columns are taken directly.
			string sql = @"select PasswordID, IsVisible, IsDeleted from PASSWORD where PasswordIndex=1 and EmployeeID="+employeeID.ToString()+" ORDER BY PasswordIndex";
			PasswordCore pwc = new PasswordCore();
			pwc.mPasswordIndex = 1;

			IDataReader rs = db.ExecuteReaderSql(sql, trans);
			try
			{
				rs.Read();
				int pos = 0;
				pwc.mPasswordID = db.GetInt64(rs, pos++);
				pwc.mIsVisible = db.GetBoolean(rs, pos++);
				pwc.mIsDeleted = db.GetBoolean(rs, pos++);
			}
			finally
			{
				rs.Close();
			}


			//Update his password
			Encryptor encryptor = new Encryptor(EncryptionAlgorithm.Sha1);      
			// Only the text and algorithm change; the ID, flags and index 1 are written back as
			// read, so the row keeps its slot.
			pwc.mAlg = EncryptionAlgorithm.Sha1;
			pwc.mPassword = encryptor.Encrypt(password, "abcdefgh");
			Password.Update(pwc, db, trans);
		}

		public PasswordChangeReturnCode SetCurrentPassword(String Password, DatabaseConnection db, IDbTransaction trans)
		{
			// ReuseCount decides how many history slots are checked and how many rows are kept.
			PasswordParameter par = PasswordParameter.Read(db, trans);

			Encryptor encryptor = new Encryptor(EncryptionAlgorithm.Sha1);
			String encryptedStr = encryptor.Encrypt(Password, "abcdefgh");
			string newPassword = encryptedStr.TrimEnd(' ');
			// The legacy encryption is computed at most once, and only if the scan meets a
			// RMCLegacyDes row.
			string newLegacyPassword = null;
  
			//Test to see if new password same as one of old passwords
			if (par.ReuseCount > 0) 
			{
				foreach (PasswordCore pwc in PasswordList)
				{
					if (pwc.mAlg == EncryptionAlgorithm.RMCLegacyDes && newLegacyPassword == null)
					{
						//need to encrypt the string using DES to compare to old passwords
						encryptor = new Encryptor(EncryptionAlgorithm.RMCLegacyDes);
						encryptedStr = encryptor.Encrypt(Password, "abcdefgh");
						newLegacyPassword = encryptedStr.TrimEnd(' ');
					}
					// Any row that is not Sha1 is compared against the legacy value.
					string check = (pwc.mAlg == EncryptionAlgorithm.Sha1) ? newPassword : newLegacyPassword;

					if (check == pwc.mPassword.TrimEnd(' '))
					{					
						//That was password that we were just changing to
						if (1 == pwc.mPasswordIndex)
						{
							return PasswordChangeReturnCode.Same;
						}

						//else ... we found the password in our history
						return PasswordChangeReturnCode.History;
					}

					// The scan stops after the row whose index equals ReuseCount. With ReuseCount
					// 3, only indexes 1 to 3 are checked: a match at index 1 returns Same and a
					// match at index 2 returns History.
					if (par.ReuseCount == pwc.mPasswordIndex)
					{
						break;
					}
				}
			}

			//Can we insert new record after pushing old back?
			if (PasswordList.Count < par.ReuseCount || PasswordList.Count == 0)
			{
				InsertNewPassword(newPassword);
			}
			else
			{
				//Re-use oldest record
				string	currentString = newPassword;
				EncryptionAlgorithm currentAlg = EncryptionAlgorithm.Sha1;
				String	temp = String.Empty;
				// Each row takes the previous row's text and algorithm, so the new Sha1 value
				// lands in the first row and the value held by the last row is dropped. Row IDs
				// and indexes stay where they are.
				foreach (PasswordCore core in PasswordList)
				{
					temp = core.mPassword;
					EncryptionAlgorithm tempAlg = core.mAlg;
					core.mPassword = currentString;
					core.mAlg = currentAlg;
					currentString = temp;
					currentAlg = tempAlg;
				}
			}

			//Write the records
			foreach (PasswordCore core in PasswordList)
			{
				// A zero ID marks the row appended by InsertNewPassword. The value from Run is
				// kept in mPasswordID, so a later call updates that row instead of inserting it
				// again.
				if (0 == core.mPasswordID) 
				{
					SqlInsert insert = new SqlInsert("PASSWORD", db, trans);
					insert.Add("Password", EncodePassword(core));
					insert.Add("IsVisible", core.mIsVisible);
					insert.Add("IsDeleted", core.mIsDeleted);
					insert.Add("PasswordIndex", core.mPasswordIndex);
					insert.Add("EmployeeID", mEmployeeID);
					core.mPasswordID = insert.Run();
				}
				else
				{
					Update(core, db, trans);
				}
			}
				
			return PasswordChangeReturnCode.Success;
		}

		/// <summary>
		/// Replaces the in-memory history with a single Sha1 row at index 1 and ID 0. Nothing is
		/// written to the database here; UpdateReportingPassword later reads this list.
		/// </summary>
		public bool SetReportingPassword(String Password)
		{
			Encryptor encryptor = new Encryptor(EncryptionAlgorithm.Sha1);
			String encryptedStr = encryptor.Encrypt(Password, "abcdefgh");
			string newPassword = encryptedStr.TrimEnd(' ');

			PasswordList.Clear();
			PasswordCore core = new PasswordCore();
			core.mPasswordIndex = 1;
			core.mPassword = newPassword;
			core.mAlg = EncryptionAlgorithm.Sha1;
			core.mIsVisible = true;
			core.mIsDeleted = false;
					
			PasswordList.Add(core);
			return true;
		}

		public void UpdateReportingPassword(string userName, long orgId, DatabaseConnection db)
		{
			ArrayList list = this.PasswordList;

			//no passwords to update to sql server
			if (list.Count == 0)
			{
				return;
			}

			// Element 0 is taken as the current password.
			PasswordCore pwc = this.PasswordList[0] as PasswordCore;

			//is not a sha1 encryption, so abort
			//this should never happen unless using a legacy database.
			if (pwc.mAlg != EncryptionAlgorithm.Sha1)
			{
				return;
			}

			//get the userId, encrypted password, and active flag
			//based on the login name and organization id.

			SqlSelect select = new SqlSelect(db);
			string selectSql = @"select userID, active, encryptedPassword from CORE_USER 
                         where UPPER(logonName) =@username and organizationID=@orgid";

			select.Add("username", userName.ToUpper());
			select.Add("orgid", orgId);

			db.ReplaceSqlParam("username", ref selectSql);
			db.ReplaceSqlParam("orgid", ref selectSql);

			select.CommandText = selectSql;		
			
			long userId;
			bool isActive;
			string userPassword;

			IDataReader rs = select.Execute();
		
			try
			{
				// No matching user means there is nothing to update.
				if (!rs.Read())
				{
					return;
				}

				int pos = 0;

				userId = db.GetInt32(rs, pos++);
				isActive = db.GetBoolean(rs, pos++);
				userPassword = db.GetString(rs, pos++);
			}
			finally
			{
				rs.Close();
			}

			//not active, so do nothing.
			if (!isActive)
			{
				return;
			}

			//nothing to update yet!
			if (pwc.mPassword == userPassword)
			{
				return;
			}

			

			//build an sql updater and run it

			SqlUpdate update = new SqlUpdate(db, null, "CORE_USER");
			update.Add("encryptedPassword", pwc.mPassword);
			update.Add("passwordResetCode", 0);
		
			//set the password husks as well.
			this.AddPassword(update, 1, "encryptedPassword1");
			this.AddPassword(update, 2, "encryptedPassword2");
			this.AddPassword(update, 3, "encryptedPassword3");
			this.AddPassword(update, 4, "encryptedPassword4");

			update.Run("userID", userId);
		}

		private void AddPassword(SqlUpdate sqlUpdate, int index, string fieldName)
		{
			string password = null;
			// A missing element or a non-Sha1 row passes null to AddZ. For example, with 3 rows,
			// indexes 3 and 4 give null.
			if (PasswordList.Count > index)
			{
				PasswordCore pwc = PasswordList[index] as PasswordCore;
				if (pwc.mAlg == EncryptionAlgorithm.Sha1)
				{
					password = pwc.mPassword;
				}
			}
			sqlUpdate.AddZ(fieldName, password);
		}

		/// <summary>
		/// Rewrites every column except EmployeeID for the row matching PasswordID. It is meant for
		/// rows that already exist; new rows are inserted in SetCurrentPassword.
		/// </summary>
		public static void Update(PasswordCore pwc, DatabaseConnection db, IDbTransaction trans)
		{
			SqlUpdate update = new SqlUpdate(db, trans, "PASSWORD");
			update.Add("Password", EncodePassword(pwc));
			update.Add("IsVisible", pwc.mIsVisible);
			update.Add("IsDeleted", pwc.mIsDeleted);
			update.Add("PasswordIndex", pwc.mPasswordIndex);

			update.Run("PasswordID", pwc.mPasswordID);
		}

		/// <summary>
		/// Shifts each value one slot older and appends a row holding the value pushed out of the
		/// last slot. For example, rows A(1), B(2) plus N become N(1), A(2), B(3). The appended row
		/// has ID 0, so the write loop inserts it. On an empty list, the appended row holds N at
		/// index 1.
		/// </summary>
		protected void InsertNewPassword(String Password)
		{
			PasswordCore core = null;

			IEnumerator enumerator = PasswordList.GetEnumerator();

			//Slide back the existing records to make room for a new one
			EncryptionAlgorithm currentAlg = EncryptionAlgorithm.Sha1;
			String	currentString = Password;
			while (enumerator.MoveNext()) 
			{
				core = enumerator.Current as PasswordCore;
				String temp = core.mPassword;
				core.mPassword = currentString;
				currentString = temp;
				EncryptionAlgorithm tempAlg = core.mAlg;
				core.mAlg = currentAlg;
				currentAlg = tempAlg;
			}

			//Add in new record
			core = new PasswordCore();
			core.mPasswordIndex = PasswordList.Count + 1;
			core.mPassword = currentString;
			core.mAlg = currentAlg;
			core.mIsVisible = true;
			core.mIsDeleted = false;
					
			PasswordList.Add(core);
		}


		//In version 2.0.0.x of the embedded database, passwords were all converted to characters and extra null characters added in,
		//making passwords 96 bytes in length.
		//In later versions, the passwords are again converted to byte array instead of character array.
		//To maintain consistency for all editions, the conversion of the passwords needed to occur whereever they are used.
		public static string DecodePassword(IDataReader reader, int iCol, out EncryptionAlgorithm alg) 
		{
			// A NULL column is returned as null and tagged RMCLegacyDes.
			if (reader.IsDBNull(iCol)) 
			{
				alg = EncryptionAlgorithm.RMCLegacyDes;
				return null;
			} 

			System.Text.StringBuilder stringPassword = new System.Text.StringBuilder();   
      
			//read sql varbinary (96)
			byte[] bytes = new byte[96];
			// GetBytes returns how many bytes were actually copied, at most 96, and that count
			// alone decides the algorithm.
			long length = reader.GetBytes(iCol, 0, bytes, 0, 96);
      
			if (length == 28) 
			{
				//no extra nulls, coming from ASA SHA1
				alg = EncryptionAlgorithm.Sha1;

				int i;
				for (i = 0; i < length; i++) 
				{
					stringPassword.Append((char)bytes[i]);
				}
			} 
			else 
			{
				//clear out every other byte
				alg = EncryptionAlgorithm.RMCLegacyDes;

				// Takes the even-position bytes and drops zeros, so the sequence 'A',0,'B',0
				// yields "AB". Any zero byte inside the text is dropped as well.
				for (int i = 0; i < 48; i++) 
				{
					if (bytes[i*2] != 0) 
					{
						stringPassword.Append((char)bytes[i*2]);
					}
				}
			}

			return stringPassword.ToString();
		}   

		/// <summary>
		/// Reverses DecodePassword. Legacy text goes to the even positions of a 96-byte zeroed
		/// array, and Sha1 text goes to a 28-byte array. Other algorithms return null. Text longer
		/// than 48 or 28 characters overruns the array and throws IndexOutOfRangeException.
		/// </summary>
		public static byte[] EncodePassword(PasswordCore pwc)
		{            
			string password = pwc.mPassword;
			switch (pwc.mAlg)
			{
				case (EncryptionAlgorithm.RMCLegacyDes) :
					byte[] passwordBytes0 = new byte[96];
					for (int i = 0; i < password.Length; i++)
					{
						// The byte cast keeps only the low 8 bits, whereas Convert.ToByte in the
						// Sha1 branch throws OverflowException for characters above 255.
						passwordBytes0[2 * i] = (byte)password[i];
					}
					return passwordBytes0;

				case (EncryptionAlgorithm.Sha1) :            
					byte[] passwordBytes1 = new byte[28]; 
					for(int i = 0; i < password.Length; i++)
					{
						passwordBytes1[i] = Convert.ToByte(password[i]);
					}					
					return passwordBytes1;
			}
      
			return null;
		}
	}
}
