/*
 * Rebuilds an Oracle key database in three phases. The first phase kills the SData user's
 * sessions, drops its tablespace and user, and moves the instance to a new undo tablespace. The
 * second phase replaces the redo log groups and then recreates the tablespace and user. The last
 * phase creates the ENCRYPTION_KEY and PASSPHRASE tables as the new user. DDL runs on the system
 * connection, while file removal goes through the transaction connection: DeleteFile queues a row
 * in KEY_ROTATION_FILE_DELETE and polls FNC_CHECKFILEEXIST until the file is gone. Each step
 * throws a "Key Rotation:" exception when it cannot finish, so a failure leaves the later steps
 * undone.
 */
using System;
using System.Text;
using System.Data;
using System.Collections;
using System.IO;
using System.Threading;

using RENRILIO.Data.Sql;
using SimphonyUtilities.Settings;
using GalbeRia.EGateway;


namespace CalnoNia
{
	class OracleKeyDbUtils
	{
		/// <summary>
		/// Prefix of the undo tablespace name; RotateUndoFile strips it and reads the rest as a
		/// number.
		/// </summary>
		private const string UNDOFILENAME = "UNDOTBS";
		/// <summary>
		/// Extension given both to the new undo datafile and to a key database datafile created in
		/// the default folder.
		/// </summary>
		private const string UNDOFILENAMEEXT = ".DBF";

		/// <summary>
		/// A v$session sid and serial# pair, the two values "alter system kill session" needs.
		/// </summary>
		private struct OracleUserSessionId
		{
			public int sidNum;
			public int serNum;
		}

		/// <summary>
		/// dbName serves both as the tablespace name and as the user's default tablespace. The user
		/// name and password come from dbSettingsSData.
		/// </summary>
		public static void CreateKeyDb(string dbName, DatabaseSettings dbSettingsSystem, DatabaseSettings dbSettingsSData, DatabaseSettings dbSettingsTransaction)
		{
			string dbFilePath = null;
			string dbFileName = null;
			string userName = dbSettingsSData.mUsername;

			using (DatabaseConnection dbConnSystem = new DatabaseConnection(dbSettingsSystem))
			{
				using (DatabaseConnection dbConnTransaction = new DatabaseConnection(dbSettingsTransaction))
				{
					KillUserSessions(userName, dbConnSystem);

					DropTableSpace(dbName, userName, out dbFilePath, dbConnSystem, dbConnTransaction);

					// If a tablespace existed, its datafile path is reused. Otherwise the file
					// goes beside the first SYSTEM datafile, e.g. <folder>\<dbName>.DBF.
					dbFileName = dbFilePath;
					if (dbFileName == null)
					{
						dbFileName = GetDbFileFolder(dbConnSystem);
						dbFileName = Path.Combine(dbFileName, dbName + UNDOFILENAMEEXT);
					}
					if (dbFileName == null)
					{
						throw new Exception("Key Rotation: Create key database failed (reason: key db table space file location can not be determined)");
					}
					
					// The undo tablespace is rotated before the old datafile is deleted.
					RotateUndoFile(dbConnSystem, dbConnTransaction);

					// DeleteFile returns only once the file is gone, so CreateTableSpace can later
					// take the same path.
					if (dbFilePath != null)
					{
						DeleteFile(dbFilePath, dbConnTransaction);
					}
				}
			}

			// The system connection pool is cleared between the drop phase and the create phase.
			using (DatabaseConnection dbConnSystem = new DatabaseConnection(dbSettingsSystem))
			{
				dbConnSystem.ClearPool();
			}

			using (DatabaseConnection dbConnSystem = new DatabaseConnection(dbSettingsSystem))
			{
				using (DatabaseConnection dbConnTransaction = new DatabaseConnection(dbSettingsTransaction))
				{
					RotateRedoLog(dbConnSystem, dbConnTransaction, dbName);

					// Creates the tablespace with a 1 MB datafile that grows in 512 KB steps.
					CreateTableSpace(dbName, dbFileName, 1, 512, dbConnSystem);

					// The temporary tablespace is the fixed name "temp".
					CreateUser(userName, dbSettingsSData.mPassword, dbName, "temp", dbConnSystem);
				}
			}

			// Runs on the SData settings, so the tables are created as the new user.
			CreateSchemas(dbSettingsSData);
		}

		private static void RotateUndoFile(DatabaseConnection dbConnSystem, DatabaseConnection dbConnTransaction)
		{
			// get current db's undo file name
			string oldUndoTSName = GetDbParameter("undo_tablespace", dbConnSystem);
			if (oldUndoTSName == null)
			{
				throw new Exception("Key Rotation: Rotate Undo log failed (reason: Can not find undo tablespace for " + dbConnSystem.DbSettings.mDBCatalog + ")");
			}

			// undo_tablespace must be UNDOTBS followed by an integer. For example, UNDOTBS1 yields
			// "1", then UNDOTBS2 and UNDOTBS2.DBF in the old file's folder. Any other name makes
			// int.Parse throw.
			int fileSizeMb = 0;
			string oldUndoFile = GetDbFileName(oldUndoTSName, out fileSizeMb, dbConnSystem);
			if (oldUndoFile == null)
			{
				throw new Exception("Key Rotation: Rotate Undo log failed (reason: Can not find undo tablespace file for " + dbConnSystem.DbSettings.mDBCatalog + ")");
			}

			// calculate new name
			string strNum = oldUndoTSName;
			strNum = strNum.Substring(UNDOFILENAME.Length);
			int newNum = int.Parse(strNum) + 1;
			string newUndoTSName = UNDOFILENAME + newNum;
			string newUndoFile = Path.Combine(Path.GetDirectoryName(oldUndoFile), UNDOFILENAME + newNum + UNDOFILENAMEEXT);

			// The new undo tablespace starts at 20 MB and autoextends; REUSE allows the datafile
			// to exist already.
			dbConnSystem.ExecuteSql(string.Format("create undo tablespace {0} datafile '{1}' size 20M REUSE AUTOEXTEND ON", newUndoTSName, newUndoFile));
			
			// switch undo core to a new tablespace
			dbConnSystem.ExecuteSql(string.Format("alter system set undo_tablespace={0}", newUndoTSName));

			// wait for undo to recycle. try drop tablespace, it will succeed when you can
			string sql = "SELECT a.name,b.status FROM v$rollname a, v$rollstat b WHERE a.name IN ( SELECT segment_name FROM dba_segments WHERE tablespace_name='" + oldUndoTSName + "') AND a.usn = b.usn";
			bool notRecycled = false;
			// Polls up to 10 times, sleeping 1 s whenever a rollback segment of the old tablespace
			// is still listed. notRecycled becomes true on the first empty result; if it stays
			// false, the method throws.
			for (int waitCounter = 10, i=0; i<waitCounter; i++)
			{
				using (IDataReader reader = dbConnSystem.ExecuteReaderSql(sql))
				{
					if (reader.Read())
					{
						Thread.Sleep(1000);
					}
					else
					{
						notRecycled = true;
						break;
					}
				}
			}
			
			if (!notRecycled)
			{
				throw new Exception("Key Rotation: Rotate Undo log failed (reason: Unable to drop undo log " + oldUndoTSName + ")");
			}
			LogUtils.Log(ELogLevel.LOG_ALWAYS_DEBUG, string.Format("alter tablespace {0} offline",  oldUndoTSName));
			// The old tablespace is taken offline before it is dropped.
			dbConnSystem.ExecuteSql(string.Format("alter tablespace {0} offline", oldUndoTSName));
			
			LogUtils.Log(ELogLevel.LOG_ALWAYS_DEBUG, string.Format("drop tablespace {0}", oldUndoTSName));
			dbConnSystem.ExecuteSql(string.Format("drop tablespace {0}", oldUndoTSName));
			
			LogUtils.Log(ELogLevel.LOG_ALWAYS_DEBUG, "Preparing restart db");
			
			try
			{
				// The restart runs through the stored procedure host_command on a new connection
				// built from the transaction settings. Its p_command is "restartKeyDb <catalog>
				// <user> <password>" of the system connection.
				using (DatabaseConnection restartDbConn = new DatabaseConnection(dbConnTransaction.DbSettings))
				{
					using (IDbCommand sysCommand = restartDbConn.GetDbCommand())
					{
						sysCommand.Connection = restartDbConn.Connection;
						//escape the passphrase before logging
						string commandText = string.Format("restartKeyDb {0} {1} {2}", dbConnSystem.DbSettings.mDBCatalog, dbConnSystem.DbSettings.mUsername, dbConnSystem.DbSettings.mPassword);
						string loggingCmdText = string.Format("restartKeyDb {0} {1} <password>", dbConnSystem.DbSettings.mDBCatalog, dbConnSystem.DbSettings.mUsername, dbConnSystem);

						sysCommand.CommandText = "host_command";
						sysCommand.CommandType = CommandType.StoredProcedure;

						IDataParameter dataParam = sysCommand.CreateParameter();
						dataParam.ParameterName = "p_command";
						dataParam.DbType = DbType.String;
						dataParam.Value = commandText;
						sysCommand.Parameters.Add(dataParam);

						LogUtils.Log(ELogLevel.LOG_ALWAYS_DEBUG, string.Format("Executing Query: {0} p_command: {1}", sysCommand.CommandText, loggingCmdText));
						sysCommand.ExecuteNonQuery();
						LogUtils.Log(ELogLevel.LOG_ALWAYS_DEBUG, "Query Complete");
						sysCommand.Parameters.Clear();
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			// The old undo datafile is deleted only after the restart command returns.
			DeleteFile(oldUndoFile, dbConnTransaction);
		}
		
		private static void RotateRedoLog(DatabaseConnection dbConnSystem, DatabaseConnection dbConnTransaction, string dbName)
		{
			string dbFile = null;

			int curLogStartNum = 0;

			// Over all members, curLogStartNum ends as the highest group number, and dbFile ends
			// as the member of the last row read. The new log files go into that member's folder.
			using (IDataReader reader = dbConnSystem.ExecuteReaderSql("SELECT a.group#, a.member, b.status, b.bytes/1024/1024 FROM v$logfile a, v$log b WHERE a.group# = b.group#"))
			{
				while (reader.Read())
				{
					int logGroupNum = DbUtils.GetInt32(reader, 0);
					dbFile = DbUtils.GetString(reader, 1);
					string status = DbUtils.GetString(reader, 2);
					int fileSize = DbUtils.GetInt32(reader, 3);
					if (curLogStartNum <= logGroupNum)
					{
						curLogStartNum = logGroupNum;
					}
				}
			}

			// No log rows at all leaves the value 0.
			if (curLogStartNum <= 0)
			{
				throw new Exception("Key Rotation: Rotate Redo log failed (reason: can not determine current redo log)");
			}

			// Moves to the next block of three group numbers after the highest one. A highest
			// group of 3 gives (2/3 + 1) × 3 + 1 = 4, so groups 4–6 are added; 4, 5 or 6 gives
			// 7–9.
			int newLogStartNum = ((curLogStartNum - 1) / 3 + 1) * 3 + 1;

			for (int i = newLogStartNum; i <= newLogStartNum + 2; i++)
			{
				// Each new group has one 20 MB member named "redo0" + number, e.g. redo04.log, or
				// redo010.log for group 10.
				dbConnSystem.ExecuteSql(string.Format("alter database add logfile group {0} ('{1}') size 20M", i, Path.Combine(Path.GetDirectoryName(dbFile), "redo0" + i + ".log")));
			}

			// This first pass drops the old groups that are already INACTIVE or UNUSED.
			DropOldRedoLogs(newLogStartNum, dbConnSystem, dbConnTransaction);

			// Switches the log file and rechecks after 1 s, looping until the CURRENT group is one
			// of the three new ones. If no CURRENT row is found, it throws.
			while (true)
			{
				dbConnSystem.ExecuteSql("alter system switch logfile");

				Thread.Sleep(1000);
				using (IDataReader reader = dbConnSystem.ExecuteReaderSql("select group# from v$log where status = 'CURRENT'"))
				{
					if (reader.Read())
					{
						int curLogNum = DbUtils.GetInt32(reader, 0);
						if (curLogNum >= newLogStartNum && curLogNum <= newLogStartNum + 2)
						{
							break;
						}
					}
					else
					{
						throw new Exception("Key Rotation: Rotate Redo log failed (reason: Can not find current redo log file)");
					}
				}
			}

			// The second pass drops the old groups that became inactive after the switches.
			DropOldRedoLogs(newLogStartNum, dbConnSystem, dbConnTransaction);
		}

		private static void DropOldRedoLogs(int curLogStartNum, DatabaseConnection dbConnSys, DatabaseConnection dbConnTrans)
		{
			// drop inactive / unused log files
			Hashtable groupToDelete = new Hashtable();
			// Gathers every group outside the three new ones; the Hashtable holds each group
			// number once.
			using (IDataReader reader = dbConnSys.ExecuteReaderSql(string.Format("select group#, status from v$log where group# not in ({0}, {1}, {2})", curLogStartNum, curLogStartNum + 1, curLogStartNum + 2)))
			{
				while (reader.Read())
				{
					int logGroupNum = DbUtils.GetInt32(reader, 0);
					string logStatus = DbUtils.GetString(reader, 1);

					groupToDelete[logGroupNum] = logStatus;
				}
			}

			string fileToDelete;
			foreach (int curGroup in groupToDelete.Keys)
			{
				bool hasDeleted = false;
				fileToDelete = null;

				// Status is read again for each group just before the drop, and only INACTIVE or
				// UNUSED groups are dropped. The member read first is the file passed to
				// DeleteFile.
				using (IDataReader reader = dbConnSys.ExecuteReaderSql("SELECT a.member, b.status FROM v$logfile a, v$log b WHERE a.group# = b.group# and a.group# = " + curGroup))
				{
					if (reader.Read())
					{
						fileToDelete = DbUtils.GetString(reader, 0);
						string status = DbUtils.GetString(reader, 1);

						if (status.Equals("INACTIVE", StringComparison.CurrentCultureIgnoreCase)
							|| status.Equals("UNUSED", StringComparison.CurrentCultureIgnoreCase))
						{
							// The drop runs on a new connection with the same settings, while the
							// reader on dbConnSys is still open.
							using (DatabaseConnection newDbConn = new DatabaseConnection(dbConnSys.DbSettings))
							{
								newDbConn.ExecuteSql(string.Format("alter database drop logfile group {0}", curGroup));
							}
							hasDeleted = true;
						}
					}
				}
				if (hasDeleted)
				{
					// delete redo log files
					DeleteFile(fileToDelete, dbConnTrans);
				}
			}
		}

		private static void DropTableSpace(string tsName, string userName, out string tsFileName, DatabaseConnection dbConnSystem, DatabaseConnection dbConnTrans)
		{
			StringBuilder sb = new StringBuilder();
			tsFileName = null;

			// get ts filename
			using (IDataReader reader = dbConnSystem.ExecuteReaderSql(string.Format("select file_name from dba_data_files where tablespace_name = '{0}'", tsName)))
			{
				if (reader.Read())
				{
					tsFileName = DbUtils.GetString(reader, 0);
				}
				else
				{
					// When no datafile exists, the user is not dropped either, and tsFileName
					// stays null.
					return; //no ts created, so nothing to drop
				}
			}

			if (tsFileName == null)
			{
				throw new Exception("Key Rotation: Drop Table space failed (reason: Can not locate table space file for " + tsName + ")");
			}

			// remove user
			sb.AppendFormat("drop user {0} cascade", userName);
			// The user is dropped with cascade first, removing its objects, and only then is the
			// tablespace taken offline and dropped.
			dbConnSystem.ExecuteSql(sb.ToString());

			// remove tablespace
			sb.Length = 0;
			sb.AppendFormat("alter tablespace {0} offline", tsName);
			dbConnSystem.ExecuteSql(sb.ToString());

			sb.Length = 0;
			sb.AppendFormat("drop tablespace {0}", tsName);
			dbConnSystem.ExecuteSql(sb.ToString());
		}

		/// <summary>
		/// needs to kill user sessions, which guarantees file handle being released.
		/// </summary>
		/// <param name="userName"></param>
		/// <param name="dbConnSystem"></param>
		private static void KillUserSessions(string userName, DatabaseConnection dbConnSystem)
		{
			ArrayList aList = new ArrayList();

			// get the sid and serial# for dbName sessions
			using (IDataReader reader = dbConnSystem.ExecuteReaderSql(string.Format("select sid, serial# from v$session where username='{0}'", userName.ToUpper())))
			{
				while (reader.Read())
				{
					OracleUserSessionId id = new OracleUserSessionId();
					id.sidNum = DbUtils.GetInt32(reader, 0);
					id.serNum = DbUtils.GetInt32(reader, 1);
					aList.Add(id);
				}
			}

			// kill sessions
			for (int i = 0; i < aList.Count; i++)
			{
				dbConnSystem.ExecuteSql(string.Format("alter system kill session '{0}, {1}' immediate", ((OracleUserSessionId)aList[i]).sidNum, ((OracleUserSessionId)aList[i]).serNum));
			}

			// check that no session is left
			using (IDataReader reader = dbConnSystem.ExecuteReaderSql(string.Format("select sid, serial# from v$session where username='{0}'", userName.ToUpper())))
			{
				if (reader.Read())
				{
					int sid = DbUtils.GetInt32(reader, 0);
					int ser = DbUtils.GetInt32(reader, 1);

					throw new Exception(string.Format("Key Rotation: Kill user session failed (reason: can not kill user session sid={0}, serial#={1} for user {2})", sid, ser, userName));
				}
			}
		}


		/// <summary>
		/// create key db tablespace
		/// </summary>
		private static void CreateTableSpace(string tsName, string tsFile, int tsFileSizeInMb, int autoExtendSizeInKb, DatabaseConnection dbConnSystem)
		{
			StringBuilder sb = new StringBuilder();

			// CREATE TABLESPACE <name>
			// LOGGING
			// DATAFILE <file> SIZE <size>M
			// AUTOEXTEND ON NEXT <size>K MAXSIZE UNLIMITED
			// EXTENT MANAGEMENT LOCAL
			// SEGMENT SPACE MANAGEMENT AUTO
			sb.AppendFormat("CREATE TABLESPACE {0} ", tsName);
			sb.Append("LOGGING ");
			sb.AppendFormat("DATAFILE '{0}' SIZE {1}M ", tsFile, tsFileSizeInMb);
			sb.AppendFormat("AUTOEXTEND ON NEXT {0}K MAXSIZE UNLIMITED ", autoExtendSizeInKb);
			sb.Append("EXTENT MANAGEMENT LOCAL ");
			sb.Append("SEGMENT SPACE MANAGEMENT AUTO");
			dbConnSystem.ExecuteSql(sb.ToString());
		}

		/// <param name="userName"></param>
		/// <param name="idName"></param>
		/// <param name="defaultTSName"></param>
		/// <param name="tmpTSName"></param>
		private static void CreateUser(string userName, string idName, string defaultTSName, string tmpTSName, DatabaseConnection dbConnSystem)
		{
			StringBuilder sb = new StringBuilder();

			// create user
			// CREATE USER <name> 
			// IDENTIFIED BY { <password> }
			// PROFILE "DEFAULT" 
			// DEFAULT TABLESPACE <name> 
			// TEMPORARY TABLESPACE <name>
			sb.AppendFormat("CREATE USER {0} ", userName);
			// idName follows IDENTIFIED BY, so it is the password; CreateKeyDb passes the SData
			// password here.
			sb.AppendFormat("IDENTIFIED BY {0} ", idName);
			sb.Append("PROFILE \"DEFAULT\" ");
			sb.AppendFormat("DEFAULT TABLESPACE {0} ", defaultTSName);
			sb.AppendFormat("TEMPORARY TABLESPACE {0}", tmpTSName);
			dbConnSystem.ExecuteSql(sb.ToString());

			// grant
			sb.Length = 0;
			// The new user is granted CONNECT, resource and dba.
			sb.AppendFormat("GRANT CONNECT, resource, dba TO {0}", userName);
			dbConnSystem.ExecuteSql(sb.ToString());
		}

		private static void CreateSchemas(DatabaseSettings dbSettings)
		{
			using (DatabaseConnection dbConnSData = new DatabaseConnection(dbSettings))
			{
				// The SData pool is cleared before the new user connects.
				dbConnSData.ClearPool();
			}
			using (DatabaseConnection dbConnSData = new DatabaseConnection(dbSettings))
			{
				// Key table
				dbConnSData.ExecuteSql("CREATE SEQUENCE SEQ_ENCRYPTION_KEY START WITH 1 INCREMENT BY 1 NOMINVALUE NOMAXVALUE NOCYCLE CACHE 20 NOORDER");
				// Inserts need only EncryptionKeyID and KeyData: the trigger below fills EncrKeyID
				// from the sequence, and EncryptionKeyID must be unique.
				dbConnSData.ExecuteSql("CREATE TABLE ENCRYPTION_KEY( " +
											   "EncrKeyID     NUMBER(10, 0)    NOT NULL, " +
											   "EncryptionKeyID       NUMBER(10, 0)    NOT NULL, " +
											   "KeyData       LONG RAW    NOT NULL, " +
											   "CONSTRAINT PK_ENCRYPTIONKEY PRIMARY KEY (EncrKeyID), " +
											   "CONSTRAINT UQ_ENCRYPTIONKEY UNIQUE (EncryptionKeyID))");
				dbConnSData.ExecuteSql("CREATE TRIGGER TRG_ENCRYPTION_KEY " +
											   "BEFORE INSERT ON ENCRYPTION_KEY " +
											   "REFERENCING OLD AS OLD NEW AS NEW " +
											   "FOR EACH ROW " +
											   "BEGIN " +
											   "SELECT SEQ_ENCRYPTION_KEY.NEXTVAL INTO :NEW.EncrKeyID FROM DUAL;" +
											   "END;"
									   );

				// PASSPHRASE follows the same pattern: a trigger fills PassphraseID from a
				// sequence starting at 1.
				dbConnSData.ExecuteSql("CREATE SEQUENCE SEQ_PASSPHRASE START WITH 1 INCREMENT BY 1 NOMINVALUE NOMAXVALUE NOCYCLE CACHE 20 NOORDER");
				dbConnSData.ExecuteSql("CREATE TABLE PASSPHRASE( " +
											"PassphraseID     NUMBER(10, 0)    NOT NULL, " +
											"Data       BLOB    NOT NULL, " +
											"Version       NUMBER(10, 0)    NOT NULL, " +
											"CONSTRAINT PK_PASSPHRASE PRIMARY KEY (PassphraseID))");
				dbConnSData.ExecuteSql("CREATE TRIGGER TRG_PASSPHRASE " +
											   "BEFORE INSERT ON PASSPHRASE " +
											   "REFERENCING OLD AS OLD NEW AS NEW " +
											   "FOR EACH ROW " +
											   "BEGIN " +
											   "SELECT SEQ_PASSPHRASE.NEXTVAL INTO :NEW.PassphraseID FROM DUAL;" +
											   "END;"
									   );
			}
		}

		private static string GetDbParameter(string param, DatabaseConnection dbConnSystem)
		{
			string value = null;

			// Returns the first value found, or null when the parameter has no row.
			using (IDataReader reader = dbConnSystem.ExecuteReaderSql(string.Format("SELECT value FROM v$parameter WHERE NAME IN ('{0}')", param)))
			{
				if (reader.Read())
				{
					value = DbUtils.GetString(reader, 0);
				}
			}

			return value;
		}

		private static string GetDbFileName(string dbFile, out int sizeInMb, DatabaseConnection dbConnSystem)
		{
			string sizeFileName = null;
			sizeInMb = 0;

			// Matches with LIKE and takes only the first datafile and its size in MB. Both stay
			// null and 0 when nothing matches.
			using (IDataReader reader = dbConnSystem.ExecuteReaderSql(string.Format("SELECT file_name, bytes/1024/1024 FROM dba_data_files WHERE tablespace_name like '{0}'", dbFile)))
			{
				if (reader.Read())
				{
					sizeFileName = DbUtils.GetString(reader, 0);
					sizeInMb = DbUtils.GetInt32(reader, 1);
				}
			}
			return sizeFileName;
		}

		//check whether the file still exists
		private static bool IsFileExist(string file, DatabaseConnection dbConnTransaction)
		{
			bool exists = false;

			// The result of FNC_CHECKFILEEXIST is read as a boolean; no row counts as absent.
			using (IDataReader reader = dbConnTransaction.ExecuteReaderSql(string.Format("select FNC_CHECKFILEEXIST('{0}') from dual", file)))
			{
				if (reader.Read())
				{
					exists = DbUtils.GetBoolean(reader, 0);
				}
			}

			return exists;
		}

		private static void DeleteFile(string file, DatabaseConnection dbConnTransaction)
		{
			try
			{
				// Queues the file as its folder, with a trailing backslash, plus its file name. A
				// failed insert is ignored; the polling below alone decides success, so a file
				// that is already gone passes.
				dbConnTransaction.ExecuteSql(string.Format("INSERT INTO KEY_ROTATION_FILE_DELETE (DBFILEPATH, DBFILENAME) VALUES('{0}', '{1}')", Path.GetDirectoryName(file) + "\\", Path.GetFileName(file)));
			}
			catch
			{
				// ignore
			}

			bool exists = true;
			// Checks up to 30 times, 10 s apart, which is about five minutes, and throws if the
			// file is still there.
			for (int retryCount = 30, i = 0; i < retryCount; i++)
			{
				exists = IsFileExist(file, dbConnTransaction);
				if (!exists)
				{
					break;
				}

				Thread.Sleep(10000);
			}
			if (exists)
			{
				throw new Exception("Key Rotation: Delete File failed (reason: Can not delete file " + file + ")");
			}
		}

		private static string GetDbFileFolder(DatabaseConnection dbConnSystem)
		{
			string dbFile = null;
			string path = null;

			// The folder comes from the first datafile whose name contains SYSTEM; with no such
			// file the result is null.
			using (IDataReader reader = dbConnSystem.ExecuteReaderSql("SELECT FILE_NAME FROM DBA_DATA_FILES WHERE FILE_NAME LIKE '%SYSTEM%'"))
			{
				if (reader.Read())
				{
					dbFile = DbUtils.GetString(reader, 0);
					path = Path.GetDirectoryName(dbFile);
				}
			}

			return path;
		}
	}
}
