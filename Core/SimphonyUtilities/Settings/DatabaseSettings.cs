/*
 * Loads named database connection settings from an XML file into a process-wide cache and hands
 * out one DatabaseSettings per alias. On the first lookup, GetDbSettingsWODflt reads every db
 * element and builds an instance for each new alias. Each instance goes through a constructor and
 * then Init, which parses the numbers, applies defaults and decrypts the password through the
 * SecurityApi. The table stays in a static field until ResetSettingsFile switches the file or the
 * compatibility flag. GetDbSettings either falls back to the default alias (string overload) or
 * throws (enum overload). The hex and byte helpers convert between strings and the byte buffers
 * used by the encryption calls, and the static mDecryptPassword flag decides whether decryption
 * happens at all.
 */
using System;
using System.Xml;
using System.Collections;
using GalbeRia.EGateway;

namespace SimphonyUtilities.Settings
{
    public class DatabaseSettings
    {
        /// <summary>
        /// Member names are the lookup keys: ToString gives, for example, "SDATA1", which is
        /// upper-cased and matched against the alias attribute. Renaming a member therefore changes
        /// which db entry it finds.
        /// </summary>
        public enum DatabaseAlias
        {
            First_Alias = 0, // Fixed.  Don't remove.
            DbSync,
            TotalsPosting,
            LocalDb,
            CPServiceDb,
            RENRILIOHandler,
            SDATA1,
            SDATA2,
            SDATA1Sys,
            SDATA2Sys,
            Master,
            Cache,
            Location_Activity_Db,
            CoreDb,
            RENRILIOReporting,
            MediaServiceDb,
            KdsServiceDb,
            CPServiceDbBackup,
            ChkReprocessDb,
            CMLocal,
            CMPosting,
            Last_Alias       // Fixed.  Don't remove.
        }

        // AddressBook Provider Type 
        public enum DatabaseProviderType
        {
            /// <summary>
            /// None is also what DatabaseProvider returns for an empty or null provider string.
            /// </summary>
            None = 0, 
            SqlCE,
            OraMS,
            SQLite,
            ODBC
        }

        /// <summary>
        /// Init keeps these only when no positive timeout is given, because a positive timeout
        /// overwrites both mTimeout and mCmdTimeout with the same value.
        /// </summary>
        public const int CONNECTION_TIMEOUT = 30;
        public const int COMMAND_TIMEOUT    = 60;
        /// <summary>
        /// Pool sizes that Init applies when the given size is zero or negative.
        /// </summary>
        public const int DEFAULT_MAX_POOL_SIZE = 100;
        public const int DEFAULT_MIN_POOL_SIZE = 1;

        /// <summary>
        /// Bare file name; SimphonySettings.GetSettingsFileName turns it into a path.
        /// </summary>
        const string DB_SETTINGS_FILE = "DbSettings.xml";
        /// <summary>
        /// Element and attribute names read from each db element of the settings file.
        /// </summary>
        const string DB_NODE_NAME      = "db";
        const string DB_ALIAS          = "alias";
        const string DB_SERVER         = "dataSource";
        const string DB_TYPE           = "dbType";
        const string DB_CATALOG        = "catalog";
        const string DB_USERNAME       = "uid";
        const string DB_PSWD           = "pwd";
        const string DB_DBAPRIVILEGE   = "DBAPrivilege";
        const string DB_TIMEOUT        = "timeout";
        const string DB_MAX_POOL_SIZE  = "maxpoolsize";
        const string DB_MIN_POOL_SIZE  = "minpoolsize";
        /// <summary>
        /// Alias of the fallback entry used by GetDbSettings(string); it is upper-cased before
        /// lookup, like every key.
        /// </summary>
        public const string DB_DFLT_ALIAS = "default";
        /// <summary>
        /// Every constructor goes through Init, which overwrites the server, catalog, username and
        /// password, so these initial values are always replaced. Only the timeouts keep their
        /// initial values, and only when no positive timeout is given.
        /// </summary>
        public string mDatabaseServer      = "";
        public string mDBCatalog           = "MCRSPOS";
        public string mUsername            = "elmetor";
        public string mPassword            = "elmetor";
        public string mDBAPrivilege        = "";
        public int    mTimeout             = CONNECTION_TIMEOUT;
        public int    mCmdTimeout          = COMMAND_TIMEOUT;
        public int    mMaxPoolSize         = DEFAULT_MAX_POOL_SIZE;
        public int    mMinPoolSize         = DEFAULT_MIN_POOL_SIZE;

        /// <summary>
        /// Set by every constructor; text that GetDbType does not recognise gives Unknown.
        /// </summary>
        public DatabaseSourceType mDatabaseType;

        /// <summary>
        /// Process-wide cache of all entries in the settings file, keyed by upper-cased alias. Null
        /// means the file has not been read since the last reset.
        /// </summary>
        private static Hashtable mDbSettingsTable;

        public bool mReplaceViews = false;

        /// <summary>
        /// Lowercase digits shared by encoding and decoding: BytesToHexString writes only
        /// lowercase, and HexToDec accepts only these sixteen chars.
        /// </summary>
        protected static char[] DecToHex = new char[]
        { '0', '1', '2', '3', '4', '5', '6', '7',
          '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };

        /// <summary>
        /// Computed once, when the class is first used, from DefaultRootPath at that moment.
        /// Setting DefaultRootPath later has no effect here until ResetSettingsFile is called.
        /// </summary>
        public static string DbSettingsFileName = SimphonySettings.GetSettingsFileName(DB_SETTINGS_FILE);
        private static Boolean mSearchForDbSettingsFile = true;

        /// <summary>
        /// Static: it decides for every DecryptionKey call. The decryptPwd constructor sets it only
        /// while its own password is read.
        /// </summary>
        public static bool mDecryptPassword = true;

        /// <summary>
        /// Read by the ProviderIs properties; with None, ProviderIsSQLite, ProviderIsSQLCe and
        /// ProviderIsEmbeddedDatabase are all false.
        /// </summary>
        public DatabaseProviderType mProviderType = DatabaseProviderType.None;

        private static bool mLegacyCompatibility = false;

        /// <summary>
        /// Drops the cached table only when the file name or the compatibility flag differs from
        /// the current one. Calling it again with the same values keeps the cached entries, so
        /// edits to that same file are not picked up this way.
        /// </summary>
        public static void ResetSettingsFile(string filename, bool legacyCompatibility)
        {
            if (filename != DbSettingsFileName || legacyCompatibility != mLegacyCompatibility)
            {
                mDbSettingsTable = null;
                DbSettingsFileName = filename;
                mSearchForDbSettingsFile = false;
                mLegacyCompatibility = legacyCompatibility;
            }
        }

        /// <summary>
        /// Recomputes the default path, so it picks up a DefaultRootPath set after the class was
        /// first used, and it switches compatibility off.
        /// </summary>
        public static void ResetSettingsFile()
        {
            ResetSettingsFile(SimphonySettings.GetSettingsFileName(DB_SETTINGS_FILE), false);
        }

        /// <summary>
        /// Uses the lookup without the default fallback, so an alias absent from the file gives
        /// false even when a default entry exists. Errors from reading the file still propagate to
        /// the caller.
        /// </summary>
        public static bool CheckDbSettingsExist(DatabaseAlias alias)
        {
            string aliasName = alias.ToString();
            DatabaseSettings dbSettings = GetDbSettingsWODflt(aliasName);
            return (dbSettings != null);
        }

        /// <summary>
        /// Throws for an alias absent from the file; unlike the string overload, there is no
        /// fallback to the default entry here.
        /// </summary>
        public static DatabaseSettings GetDbSettings(DatabaseAlias alias)
        {
            string aliasName = alias.ToString();
            DatabaseSettings settings = GetDbSettingsWODflt(aliasName);
            if (settings == null)
            {
                throw new Exception(string.Format("DatabaseSettings not found for alias: {0}", alias.ToString()));
            }
            return settings;
        }

        /// <summary>
        /// Delegates to GetDbSettings(DatabaseAlias), so a missing alias throws rather than giving
        /// null.
        /// </summary>
        public static DatabaseSettings GetDbSettingsWODflt(DatabaseAlias alias)
        {
            return GetDbSettings(alias);
        }


        /// <summary>
        /// Maps a provider string to a provider type only where it agrees with the database type,
        /// ignoring case. For example, ("ce", SqlServer) gives SqlCE, while ("CE", Oracle) or any
        /// unlisted string throws.
        /// </summary>
        public static DatabaseProviderType DatabaseProvider(DatabaseSourceType dst, string dpts)
        {
            if (string.IsNullOrEmpty(dpts))
                return DatabaseProviderType.None;

            // Simple strings like SDATA1 may not have provider type specified.
            string dbProviderTypeStr = dpts.ToUpper();

            switch (dbProviderTypeStr) {
                case "MS":   
                    if (dst == DatabaseSourceType.Oracle) return DatabaseProviderType.OraMS;
                    break;
                case "CE":
                    if (dst == DatabaseSourceType.SqlServer) return DatabaseProviderType.SqlCE;
                    break;
                case "SQLITE":
                    if (dst == DatabaseSourceType.SqlServer) return DatabaseProviderType.SQLite;
                    break;
            }
            throw new Exception( string.Format("Unknown/inconsistent provider type {0} for db {1}", 
                                                dpts, dst.ToString()) );
        }

        /// <summary>
        /// Unlike DatabaseProvider, unrecognised text does not throw: it gives Unknown, as null or
        /// empty text does.
        /// </summary>
        public static DatabaseSourceType DatabaseSource(string dsts)
        {
            if (string.IsNullOrEmpty(dsts))
                return DatabaseSourceType.Unknown;

            switch (dsts.ToLower()) {
                case "oracle":
                    return DatabaseSourceType.Oracle;

                case "sqlserver":
                    return DatabaseSourceType.SqlServer;
            }

            return DatabaseSourceType.Unknown;
        }

        // Helper methods to avoid hard-coding points in the code
        public bool ProviderIsEmbeddedDatabase { get { return (ProviderIsSQLCe || ProviderIsSQLite); } }
        public bool ProviderIsSQLite { get { return (mProviderType == DatabaseProviderType.SQLite); } }
        public bool ProviderIsSQLCe { get { return (mProviderType == DatabaseProviderType.SqlCE); } }

        /// <summary>
        /// Turns plain text into a lowercase hex string of the bytes that the SecurityApi encrypts
        /// with the given passphrase.
        /// </summary>
        public static string EncryptionKey(string thePassphrase, string theEncryptData)
        {
            // Encrypt.
            // Convert strings to byte arrays.
            //
            uint thePassphraseLength = (uint)thePassphrase.Length;
            // StringToBytes keeps one byte per char, so lengths counted in chars equal the byte
            // counts passed to the API.
            byte[] thePassphraseBytes = StringToBytes(thePassphrase);

            uint dataLen = (uint)theEncryptData.Length; // Length of string data
            byte[] theData = StringToBytes(theEncryptData);

            uint theCipher = 11; // SEC_CID_AES128
            uint theEncodedOutputLen = 1024; // A larger buffer to encrypt is required

            byte[] theEncodedOutputBuffer = new byte[theEncodedOutputLen];

            GalbeRia.EGateway.SecurityApi.Init();
            // theEncodedOutputLen goes in as the buffer size and comes back as the number of
            // encrypted bytes written.
            GalbeRia.EGateway.SecurityApi.SecEncryptData(thePassphraseBytes, thePassphraseLength,
                               theCipher, theData, dataLen,
                               theEncodedOutputBuffer, ref theEncodedOutputLen);
            byte[] theEncryptedData = new byte[theEncodedOutputLen];
            for (int i = 0; i < theEncodedOutputLen; ++i)
            {
                theEncryptedData[i] = theEncodedOutputBuffer[i];
            }
            // Only the written bytes are hex-encoded, so the result has exactly twice that many
            // characters.
            return BytesToHexString(theEncodedOutputBuffer, (int)theEncodedOutputLen);
        }
        /// <summary>
        /// Reverses EncryptionKey: hex text to bytes, decrypt, then bytes back to chars. When
        /// mDecryptPassword is false the input is returned unchanged, so a plain-text password
        /// passes straight through.
        /// </summary>
        public static string DecryptionKey(string thePassphrase, string theDataEncrypted)
        {
            if (mDecryptPassword == false)
                return ( theDataEncrypted );
            
            uint thePassphraseLength = (uint)thePassphrase.Length;
            byte[] thePassphraseBytes = StringToBytes(thePassphrase);

            // Two hex characters per byte; for example, a 64-character string gives 32 bytes.
            uint theEncodedOutputLen = (uint)theDataEncrypted.Length / 2;
            byte[] theEncodedOutputBuffer = HexStringToBytes(theDataEncrypted);

            // Decrypt.
            uint theCipher = 11; // SEC_CID_AES128
            uint theDataLen = 1024; // Large enough buffer to decrypt data

            byte[] theData = new byte[theDataLen];
            GalbeRia.EGateway.SecurityApi.Init();
            // theDataLen goes in as the buffer size and comes back as the count of decrypted
            // bytes, which is all that BytesToString converts.
            GalbeRia.EGateway.SecurityApi.SecDecryptData(thePassphraseBytes, thePassphraseLength,
                               theCipher, theEncodedOutputBuffer,
                               theEncodedOutputLen,
                               theData, ref theDataLen);
            return BytesToString(theData, (int)theDataLen);
        }
        /// <summary>
        /// One byte per char, keeping only the low 8 bits; for example, 'A' (65) becomes 65.
        /// </summary>
        public static byte[] StringToBytes(string s)
        {
            byte[] b = new Byte[s.Length];
            for (int i = 0; i < s.Length; i++)
            {
                b[i] = (byte)s[i];
            }
            return b;
        }
        /// <summary>
        /// Reads pairs of lowercase hex digits: "0aff" gives {0x0a, 0xff}. Any character outside
        /// 0-9 and a-f, including uppercase A-F, makes it return an empty array instead.
        /// </summary>
        public static byte[] HexStringToBytes(string s)
        {
            byte[] b = new byte[s.Length / 2];
            // For error handling.
            byte[] b_error = new byte[0];
            for (int i = 0; i < s.Length; i += 2)
            {
                byte hi = HexToDec(s[i]);
                byte lo = HexToDec(s[i + 1]);
                if ((lo == 255) || (hi == 255)) // error
                    return b_error;
                // The high digit fills the top four bits: for "af", 10 << 4 = 160, and adding 15
                // gives 175.
                byte ba = (byte)(hi << 4);
                ba += (byte)(lo & 0xF);
                b[i / 2] = ba;
            }
            return b;
        }
        /// <summary>
        /// Returns the char's position in DecToHex, or 255 as the not-a-digit marker that
        /// HexStringToBytes checks for.
        /// </summary>
        public static byte HexToDec(char h)
        {
            byte b = 255;
            for (int i = 0; i < 16; i++)
            {
                if (h == DecToHex[i])
                {
                    return (byte)i;
                }
            }
            return b;
        }
        /// <summary>
        /// Each byte becomes the char with the same code, which undoes StringToBytes for text whose
        /// chars are all below 256. Only the first len bytes are used.
        /// </summary>
        public static string BytesToString(byte[] b, int len)
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder(len);
            for (int i = 0; i < len; ++i)
            {
                s.Append((char)b[i]);
            }
            return s.ToString();
        }
        /// <summary>
        /// Writes two lowercase digits for each of the first len bytes. For example, byte 175 gives
        /// 175 &gt;&gt; 4 = 10 ('a') and 175 &amp; 15 = 15 ('f'), so "af".
        /// </summary>
        public static string BytesToHexString(byte[] b, int len)
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder(2 * len);
            for (int i = 0; i < len; ++i)
            {
                int a = b[i] & 0xFF;
                s.Append(DecToHex[a >> 4]);
                s.Append(DecToHex[a & 0xF]);
            }
            return s.ToString();
        }

        /// <summary>
        /// Case-insensitive lookup that falls back to the DEFAULT entry; it returns null when
        /// neither the alias nor a default exists.
        /// </summary>
        public static DatabaseSettings GetDbSettings(string dbAlias)
        {
            DatabaseSettings ret = GetDbSettingsWODflt(dbAlias);
            if (ret == null)
            {
                string dflt = DB_DFLT_ALIAS.ToUpper();
                // The table is loaded at this point, since the call above either filled it or
                // threw.
                ret = mDbSettingsTable[dflt] as DatabaseSettings;
            }
            return ret;
        }

        /// <summary>
        /// Lookup ignores case. The first call reads the whole file, and the table is kept until
        /// ResetSettingsFile; a read that fails keeps nothing and is rethrown.
        /// </summary>
        public static DatabaseSettings GetDbSettingsWODflt(string dbAlias)
        {
            // Keys are stored upper-cased, so "localdb" and "LocalDb" find the same entry.
            dbAlias = dbAlias.ToUpper();

            if (mDbSettingsTable == null)
            {
                // Created before reading, so each db element is added to the shared table as soon
                // as it is parsed.
                mDbSettingsTable = new Hashtable();

                XmlTextReader reader = null;

                try
                {
                    reader = new XmlTextReader(DbSettingsFileName );
                    // With no resolver, DTDs and other external references in the file are not
                    // fetched.
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        // Any element named db counts, at any depth, not only children of the
                        // root.
                        if (reader.NodeType == XmlNodeType.Element && 
                            reader.Name == DB_NODE_NAME)
                        {
                            string alias = reader.GetAttribute(DB_ALIAS); 
                            if (alias != null)
                            {
                                alias = alias.ToUpper();

                                // Only the first db element for each alias is kept; later ones
                                // with the same alias, in any letter case, are skipped.
                                if( ! mDbSettingsTable.ContainsKey( alias ) )
                                {
                                    // Missing attributes arrive as null and unparsable numbers
                                    // fall back to defaults in Init. A missing dbType gives
                                    // Unknown.
                                    DatabaseSettings dbSettings = new DatabaseSettings(
                                        reader.GetAttribute(DB_TYPE), 
                                        reader.GetAttribute(DB_SERVER), 
                                        reader.GetAttribute(DB_CATALOG), 
                                        reader.GetAttribute(DB_USERNAME),                                         
                                        reader.GetAttribute(DB_PSWD),
                                        reader.GetAttribute(DB_DBAPRIVILEGE),
                                        reader.GetAttribute(DB_TIMEOUT),
                                        reader.GetAttribute(DB_MAX_POOL_SIZE),
                                        reader.GetAttribute(DB_MIN_POOL_SIZE)
                                        );

                                    mDbSettingsTable.Add(alias, dbSettings);
                                }
                            }
                        }
                    }
                }
                catch ( Exception e )
                {
                    // The partial table is dropped so that the next lookup reads the file again,
                    // and the caller gets the read error rather than a missing alias.
                    System.Console.WriteLine( e.Message );
                    mDbSettingsTable = null;
                    throw;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }

            // A Hashtable gives null for a missing key, so an unknown alias yields null rather
            // than an exception.
            DatabaseSettings ret = mDbSettingsTable[dbAlias] as DatabaseSettings;

            return ret;
        }
        /// <summary>
        /// Returns the shared static cache itself, keyed by upper-case alias. It is null before the
        /// first lookup or after ResetSettingsFile clears it, and changes made to it affect every
        /// caller.
        /// </summary>
        public Hashtable GetDbSettings()
        {
            return mDbSettingsTable;
        }

        /// <summary>
        /// Leaves out the password, privilege, timeouts and pool sizes.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "DatabaseType = {0},\r\n DatabaseServer = {1},\r\n DbCatalog = {2},\r\n Username = {3}",
                mDatabaseType,
                mDatabaseServer,
                mDBCatalog,
                mUsername);
        }

        /// <summary>
        /// String-typed constructors parse the database type through GetDbType; the shorter
        /// overloads use the default timeout and pool sizes.
        /// </summary>
        public DatabaseSettings( string dbTypeString,
                                 string dbServer, 
                                 string dbCatalog, 
                                 string username, 
                                 string password
                                 )
        {
            Init( GetDbType( dbTypeString ), dbServer, dbCatalog, username, password, null, CONNECTION_TIMEOUT, DEFAULT_MAX_POOL_SIZE, DEFAULT_MIN_POOL_SIZE );
        }

        public DatabaseSettings( string dbTypeString,
                                 string dbServer, 
                                 string dbCatalog, 
                                 string username, 
                                 string password,
                                 string dbaPrivilege
                                 )
       {
            Init( GetDbType( dbTypeString ), dbServer, dbCatalog, username, password, dbaPrivilege, CONNECTION_TIMEOUT, DEFAULT_MAX_POOL_SIZE, DEFAULT_MIN_POOL_SIZE );
       }

        public DatabaseSettings( string dbTypeString,
                                 string dbServer, 
                                 string dbCatalog, 
                                 string username, 
                                 string password,
                                 string dbaPrivilege,
                                 string timeout,
                                 string maxpoolsize,
                                 string minpoolsize
                                 )
        {
            Init( GetDbType( dbTypeString ), dbServer, dbCatalog, username, password, dbaPrivilege, timeout, maxpoolsize, minpoolsize );
        }

        /// <summary>
        /// Enum-typed overloads take the database type as given; every constructor ends in a single
        /// call to one of the Init methods.
        /// </summary>
        public DatabaseSettings( DatabaseSourceType dbType,
                                 string dbServer, 
                                 string dbCatalog, 
                                 string username, 
                                 string password )
        {
             Init( dbType, dbServer, dbCatalog, username, password, null, CONNECTION_TIMEOUT, DEFAULT_MAX_POOL_SIZE, DEFAULT_MIN_POOL_SIZE);
        }

        /// <summary>
        /// mDecryptPassword is set for Init, so it decides whether this password is decrypted, and
        /// is put back afterwards so later instances are not affected.
        /// </summary>
        public DatabaseSettings( DatabaseSourceType dbType,
                                 string dbServer, 
                                 string dbCatalog, 
                                 string username, 
                                 string password,
                                 bool decryptPwd)
        {
            bool decryptBefore = mDecryptPassword;
            mDecryptPassword = decryptPwd;
            Init( dbType, dbServer, dbCatalog, username, password, null, CONNECTION_TIMEOUT, DEFAULT_MAX_POOL_SIZE, DEFAULT_MIN_POOL_SIZE );
            mDecryptPassword = decryptBefore;
        }


        public DatabaseSettings( DatabaseSourceType dbType,
                                 string dbServer, 
                                 string dbCatalog, 
                                 string username, 
                                 string password,
                                 string dbaPrivilege
                                 )
        {
            Init( dbType, dbServer, dbCatalog, username, password, dbaPrivilege, CONNECTION_TIMEOUT, DEFAULT_MAX_POOL_SIZE, DEFAULT_MIN_POOL_SIZE );
        }

        public DatabaseSettings( DatabaseSourceType dbType,
                                 string dbServer, 
                                 string dbCatalog, 
                                 string username, 
                                 string password,
                                 string dbaPrivilege,
                                 string timeout,
                                 string maxpoolsize,
                                 string minpoolsize
                                 )
        {
            Init( dbType, dbServer, dbCatalog, username, password, dbaPrivilege, timeout, maxpoolsize, minpoolsize );
        }

        /// <summary>
        /// Final step of every constructor: stores the fields, decrypts the password and replaces
        /// non-positive numbers with defaults.
        /// </summary>
        private void Init( DatabaseSourceType dbType, 
                           string dbServer, 
                           string dbCatalog, 
                           string username, 
                           string password,
                           string dbaPrivilege, 
                           int    timeout, 
                           int    maxpoolsize,
                           int    minpoolsize )
        {
            mDatabaseType   = dbType;
            mDatabaseServer = dbServer;
            mDBCatalog      = dbCatalog;
            mUsername       = username;
            // The stored password is the decrypted plain text when mDecryptPassword is true;
            // otherwise the given string is kept as is. The passphrase is fixed, and GetPassword
            // uses the same one.
            mPassword       = DecryptionKey("simphony", password);
            // A missing DBA privilege is stored as an empty string, never null.
            mDBAPrivilege   = ( dbaPrivilege == null ) ? string.Empty : dbaPrivilege;

            // A timeout of zero or less leaves mTimeout and mCmdTimeout at their initial 30 and
            // 60; a positive value sets both to it, so 45 makes both 45.
            if ( timeout <= 0 )
            {
                timeout = CONNECTION_TIMEOUT;
            }
            else
            {
                mTimeout = timeout;
                mCmdTimeout = timeout;
            }

            // Zero or less means default: a max pool size of 0 becomes 100, and below, a min pool
            // size of 0 becomes 1.
            if( maxpoolsize <= 0 )
            {
                maxpoolsize = DEFAULT_MAX_POOL_SIZE;
            }
            mMaxPoolSize = maxpoolsize;

            if( minpoolsize <= 0 )
            {
                minpoolsize = DEFAULT_MIN_POOL_SIZE;
            }
            mMinPoolSize = minpoolsize;

            // Use MIN_POOL_SIZE (DEFAULT_MIN_POOL_SIZE) for alternative db
            // connections which do not require continuous connection, e.g.,
            // DbReader (optional alternative db connection from DbSync) for
            // DM Assignment Calc which is done on its own possibly at EC, thus
            // no need to keep more than one connection open.
        }

        /// <summary>
        /// Parses the three numeric strings independently; a null or unparsable one stays 0, which
        /// the int Init then replaces with its default. For example, ("abc", "50", null) passes 0,
        /// 50 and 0, giving timeouts of 30 and 60, a max pool of 50 and a min pool of 1.
        /// </summary>
        private void Init( DatabaseSourceType dbType, 
                           string dbServer, 
                           string dbCatalog, 
                           string username, 
                           string password, 
                           string dbaPrivilege,
                           string timeout, 
                           string maxpoolsize,
                           string minpoolsize )
        { 
            int i = 0;

            int j = 0;
            int k = 0;
            try
            {
                if ( timeout != null )
                {
                    // int.Parse throws on text such as "abc" or on overflow; the empty catch keeps
                    // 0.
                    i = int.Parse( timeout );
                }
            }
            catch {}

            try
            {
                if( maxpoolsize != null )
                {
                    j = int.Parse( maxpoolsize );
                }
            }
            catch {}
            try
            {
                if( minpoolsize != null )
                {
                    k = int.Parse( minpoolsize );
                }
            }
            catch {}

            Init( dbType, dbServer, dbCatalog, username, password, dbaPrivilege, i, j, k );
        }

        /// <summary>
        /// Case-insensitive; a null string gives Unknown.
        /// </summary>
        private DatabaseSourceType GetDbType( string dbTypeString )
        {
            DatabaseSourceType ret;

            switch ( ( dbTypeString ?? "" ).ToLower() )
            {
                case "sqlserver":
                    ret = DatabaseSourceType.SqlServer;
                    break;
                case "oracle":
                    ret = DatabaseSourceType.Oracle;
                    break;
                default:
                    ret = DatabaseSourceType.Unknown;
                    break;
            }
            return ret;
        }
        /// <summary>
        /// Returns a newly encrypted hex string of the stored password, not the stored field
        /// itself; DecryptionKey with the same passphrase turns it back into the plain text.
        /// </summary>
        public string GetPassword()
        {
            return(EncryptionKey("simphony", mPassword));
        }
    }
}
