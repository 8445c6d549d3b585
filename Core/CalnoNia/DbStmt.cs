/*
 * Builds named, typed parameters on IDbCommand objects for SQL Server or Oracle and fills in their
 * values, turning null and chosen "empty" values into DBNull. Each class is built with one
 * DatabaseSourceType, which picks the name prefix ("@" or ":") and the Oracle type and value
 * conversions. Callers first Add a parameter and later Set or SetZ it by the bare column name. The
 * SetZ overloads decide whether a value counts as empty and then route through Set, which handles
 * null and bool. DbParams finds parameters again through the command's own collection by prefixed
 * name, while CachedDbParams keeps them in a dictionary keyed by column name.
 */
using System;
using System.Data;
using System.Collections.Generic;
using RENRILIO.Data.Sql;
using SimphonyUtilities.Settings;

namespace CalnoNia
{
    /// <summary>
    /// Holds no per-command state beyond the source type, so one instance can serve several
    /// commands; Set finds the parameter again through cmd.Parameters by its prefixed name.
    /// </summary>
    public class DbParams
    {
        /// <summary>
        /// Fixed at construction; only SqlServer and Oracle get a name prefix and value conversion,
        /// and other source types fall through each branch.
        /// </summary>
        private DatabaseSourceType mDbType;

        //this class does not support default constructor
        private DbParams() { ; }

        public  DbParams( DatabaseSourceType dbType )
        {
            mDbType = dbType;
        }

        /// <summary>
        /// Creates the parameter on cmd, names it from sColumn and adds it to the command,
        /// returning it so the overloads can set size, precision or scale. Example on Oracle:
        /// Add(cmd, "active", DbType.Boolean) yields ":active" typed Int32.
        /// </summary>
        public IDbDataParameter Add(IDbCommand cmd, string sColumn, DbType paramType)
        {
            IDbDataParameter param = cmd.CreateParameter();

            if (mDbType == DatabaseSourceType.SqlServer)
            {
                param.ParameterName = "@" + sColumn;
            }
            else if (mDbType == DatabaseSourceType.Oracle)
            {
                param.ParameterName = ":" + sColumn;

                // Booleans become Int32 on Oracle because Set writes bool values there as 1 or 0.
                if (paramType == DbType.Boolean)
                {
                    paramType = DbType.Int32;
                }
                else if (paramType == DbType.DateTime)
                {
                    // On Oracle, DateTime parameters are typed DbType.Date; CachedDbParams.Add
                    // keeps DateTime instead.
                    paramType = DbType.Date;
                }
            }

            param.DbType = paramType;
            cmd.Parameters.Add(param);
            return param;
        }

        /// <summary>
        /// Size is applied after the base Add, so it replaces whatever the provider set on
        /// creation.
        /// </summary>
        public IDbDataParameter Add(IDbCommand cmd, string sColumn, DbType paramType, Int32 iLength)
        {
            IDbDataParameter param = this.Add(cmd, sColumn, paramType);
            param.Size = iLength;
            return param;
        }

        /// <summary>
        /// Precision and scale for decimal-style columns, e.g. iPrecision 10 and iScale 2 allow
        /// values up to 99999999.99.
        /// </summary>
        public IDbDataParameter Add(IDbCommand cmd, string sColumn, DbType paramType, Byte iPrecision, Byte iScale)
        {
            IDbDataParameter param = this.Add(cmd, sColumn, paramType);
            param.Precision = iPrecision;
            param.Scale = iScale;
            return param;
        }

        /// <summary>
        /// Looks the parameter up by prefix plus column, so Add must already have been called for
        /// the same column on the same command. A null obj becomes DBNull.Value on both platforms.
        /// </summary>
        public void Set(IDbCommand cmd, string sColumn, object obj)
        {
            if (mDbType == DatabaseSourceType.SqlServer)
            {
                string sLookup = "@" + sColumn;
                IDbDataParameter param = (IDbDataParameter)cmd.Parameters[sLookup];

                if (obj == null)
                {
                    param.Value = DBNull.Value;
                }
                else
                {
                    param.Value = obj;
                }
            }
            else if (mDbType == DatabaseSourceType.Oracle)
            {
                string sLookup = ":" + sColumn;
                IDbDataParameter param = (IDbDataParameter)cmd.Parameters[sLookup];

                // On Oracle an empty string is also sent as DBNull, and bool is written as 1 or 0
                // to match the Int32 type chosen in Add; SQL Server keeps "" and bool as given.
                if ((null == obj) || ((obj is string) && ((string)obj).Length == 0))
                {
                    param.Value = DBNull.Value;
                }
                else if (obj is bool)
                {
                    param.Value = ((bool)obj) ? 1 : 0;
                }
                else
                {
                    param.Value = obj;
                }
            }
        }

        /// <summary>
        /// SetZ treats zero as "no value": SetZ(cmd, "qty", 0) stores DBNull while 5 stores 5. The
        /// value is boxed as Int32, so the type given to Add should agree.
        /// </summary>
        public void SetZ(IDbCommand cmd, string sColumn, Int32 val)
        {
            if (0 == val)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, val);
            }
        }

        public void SetZ(IDbCommand cmd, string sColumn, Int64 val)
        {
            if (0 == val)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, val);
            }
        }

        public void SetZ(IDbCommand cmd, string sColumn, Decimal val)
        {
            // Decimal equality ignores scale, so 0.00m also counts as zero and is stored as
            // DBNull.
            if (val == new Decimal(0))
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, val);
            }
        }

        /// <summary>
        /// Both null and "" map to null before Set, so the result is DBNull on SQL Server as well
        /// as Oracle.
        /// </summary>
        public void SetZ(IDbCommand cmd, string sColumn, string val)
        {
            if (null == val)
            {
                this.Set(cmd, sColumn, null);
            }
            else if (0 == val.Length)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, val);
            }
        }

        /// <summary>
        /// Zero is stored as DBNull; any other int is converted by ConvertUtils.TimeTToDateTime and
        /// the result is Set.
        /// </summary>
        public void SetTimeTZ(IDbCommand cmd, string sColumn, int val)
        {
            if ( 0 == val )
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, ConvertUtils.TimeTToDateTime(val));
            }
        }

        /// <summary>
        /// A null reference, or a value whose time parts, sequence and process id are zero and
        /// whose node is null or six zero entries, is stored as DBNull; otherwise the string from
        /// ConvertUtils.CGwDruidToString is Set.
        /// </summary>
        public void SetZ(IDbCommand cmd, string sColumn, CGwDruid val)
        {
            if (null == val)
            {
                this.Set(cmd, sColumn, null);
            }
            else 
            {
                // When mNode is not null it is indexed 0 through 5, so it must hold at least six
                // elements.
                if (0 == val.mTimeLow && 0 == val.mTimeHigh &&
                    0 == val.mSequence && 0 == val.mProcessID &&
                    (null == val.mNode 
                     || 
                     (0 == val.mNode[0] && 0 == val.mNode[1] && 0 == val.mNode[2]  &&
                      0 == val.mNode[3] && 0 == val.mNode[4] && 0 == val.mNode[5]))
                    )
                {
                    this.Set(cmd, sColumn, null);
                }
                else
                {
                    this.Set(cmd, sColumn, ConvertUtils.CGwDruidToString(val));
                }
            }
        }

        /// <summary>
        /// The ignore-value overloads generalize the zero rule: SetZ(cmd, "id", -1, -1) gives
        /// DBNull and SetZ(cmd, "id", 7, -1) gives 7.
        /// </summary>
        public void SetZ(IDbCommand cmd, string sColumn, Int32 val, Int32 ignoreVal)
        {
            if (val == ignoreVal)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, val);
            }
        }

        public void SetZ(IDbCommand cmd, string sColumn, Int64 val, Int64 ignoreVal)
        {
            if (val == ignoreVal)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, val);
            }
        }

        public void SetZ(IDbCommand cmd, string sColumn, Decimal val, Decimal ignoreVal)
        {
            if (val == ignoreVal)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, val);
            }
        }

        /// <summary>
        /// A null val always becomes DBNull. Otherwise String.CompareTo does a culture-sensitive
        /// comparison, and against a null ignoreVal it returns a positive value, so val is kept.
        /// </summary>
        public void SetZ(IDbCommand cmd, string sColumn, string val, string ignoreVal)
        {
            if (null == val)
            {
                this.Set(cmd, sColumn, null);
            }
            else if (val.CompareTo(ignoreVal) == 0)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, val);
            }
        }

        /// <summary>
        /// DateTime equality compares ticks only and ignores Kind.
        /// </summary>
        public void SetZ(IDbCommand cmd, string sColumn, DateTime val, DateTime ignoreVal)
        {
            if (val == ignoreVal)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, val);
            }
        }

        /// <summary>
        /// A matching char stores DBNull; otherwise the char is sent as a one-character string,
        /// e.g. 'Y' becomes "Y".
        /// </summary>
        public void SetZ(IDbCommand cmd, string sColumn, Char val, Char ignoreVal)
        {
            if (val == ignoreVal)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, new string(val, 1));
            }
        }

        /// <summary>
        /// Add must come before Set, because Set looks up the parameter that Add just put on cmd.
        /// </summary>
        public void AddAndSet(IDbCommand cmd, string sColumn, DbType paramType, object val)
        {
            this.Add(cmd, sColumn, paramType);
            this.Set(cmd, sColumn, val);
        }

        /// <summary>
        /// If ignoreVal is null, the parameter gets DBNull whatever val holds. Otherwise both
        /// values are unboxed to the type matching paramType and passed to the ignore-value SetZ,
        /// e.g. Int32 with val 0 and ignoreVal 0 gives DBNull.
        /// </summary>
        public void AddAndSetZ(IDbCommand cmd, string sColumn, DbType paramType, object val, object ignoreVal)
        {
            this.Add(cmd, sColumn, paramType);

            if (ignoreVal == null)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                // The casts are unboxing conversions, so a boxed long passed with DbType.Int32
                // throws InvalidCastException. DbTypes other than the four listed leave the new
                // parameter without a value.
                switch (paramType)
                {
                    case DbType.Int32:
                        this.SetZ(cmd, sColumn, (int)val, (int)ignoreVal);
                        break;

                    case DbType.Int64:
                        this.SetZ(cmd, sColumn, (long)val, (long)ignoreVal); ;
                        break;

                    case DbType.DateTime:
                        this.SetZ(cmd, sColumn, (DateTime)val, (DateTime)ignoreVal);
                        break;

                    case DbType.String:
                        this.SetZ(cmd, sColumn, (string)val, (string)ignoreVal);
                        break;
                }
            }
        }
    }

/******************************************************************************
 *  CachedDbParams class provides a consolidated mechanism for adding
 *  parameters to an SQL statement and providing typical logic to setting
 *  values for columns with respect to database types and null values.  Use
 *  of this class removes the need to perform appropriate type conversions 
 *  for the database type or why not insert a null value when the field value 
 *  may be default.  This version of the class caches information for parameter 
 *  (column) names within the DbParam object to help avoid parameter naming 
 *  problems.
 ******************************************************************************/
    public class CachedDbParams
    {
        /// <summary>
        /// Chosen at construction and used for the name prefix and conversions as in DbParams.
        /// </summary>
        private DatabaseSourceType mDbType;
        private Dictionary<string, IDbDataParameter> mParams;       // cache the parameters in use


        /*****************************************************************************
         * CachedDbParams Constructor
         * Use this to indicate what dbType we are a CachedDbParams object from.
         *
         * params:  DatabaseSourceType  dbType  The database platform the object is to
         *                                      represent.
         *****************************************************************************/
        public CachedDbParams(DatabaseSourceType dbType)
        {
            mDbType = dbType;
            // Keys are bare column names shared across every command passed to this instance, so
            // each column can be added only once per instance.
            mParams = new Dictionary<string, IDbDataParameter>();
        }

        /// <summary>
        /// Uses the same naming and Oracle Boolean-to-Int32 mapping as DbParams.Add, but DateTime
        /// stays DateTime on Oracle, and the parameter is also cached under sColumn.
        /// </summary>
        public IDbDataParameter Add(IDbCommand cmd, string sColumn, DbType paramType)
        {
            IDbDataParameter param = cmd.CreateParameter();

            if (mDbType == DatabaseSourceType.SqlServer)
            {
                param.ParameterName = "@" + sColumn;
            }
            else if (mDbType == DatabaseSourceType.Oracle)
            {
                param.ParameterName = ":" + sColumn;

                if (paramType == DbType.Boolean)
                {
                    paramType = DbType.Int32;
                }
            }

            param.DbType = paramType;
            cmd.Parameters.Add(param);
            // Dictionary.Add throws ArgumentException if sColumn was already added through this
            // instance, even for another command; by then the parameter is already on cmd.
            mParams.Add(sColumn, param);
            return param;
        }

        public IDbDataParameter Add(IDbCommand cmd, string sColumn, DbType paramType, Int32 iLength)
        {
            IDbDataParameter param = this.Add(cmd, sColumn, paramType);
            param.Size = iLength;
            return param;
        }

        public IDbDataParameter Add(IDbCommand cmd, string sColumn, DbType paramType, Byte iPrecision, Byte iScale)
        {
            IDbDataParameter param = this.Add(cmd, sColumn, paramType);
            param.Precision = iPrecision;
            param.Scale = iScale;
            return param;
        }

        /// <summary>
        /// Reads the parameter from the cache rather than from cmd, so the value lands on the
        /// object created in Add whatever command is passed. A column never added throws
        /// KeyNotFoundException.
        /// </summary>
        public void Set(IDbCommand cmd, string sColumn, object obj)
        {
            if (mDbType == DatabaseSourceType.SqlServer)
            {
                IDbDataParameter param = mParams[sColumn];

                if (obj == null)
                {
                    param.Value = DBNull.Value;
                }
                else
                {
                    param.Value = obj;
                }
            }
            else if (mDbType == DatabaseSourceType.Oracle)
            {
                IDbDataParameter param = mParams[sColumn];

                // Follows the same Oracle rule as DbParams.Set: null and empty strings become
                // DBNull, and bool becomes 1 or 0.
                if ((null == obj) || ((obj is string) && ((string)obj).Length == 0))
                {
                    param.Value = DBNull.Value;
                }
                else if (obj is bool)
                {
                    param.Value = ((bool)obj) ? 1 : 0;
                }
                else
                {
                    param.Value = obj;
                }
            }
        }

        /// <summary>
        /// These SetZ overloads mirror DbParams: zero, empty or matching values go to Set as null
        /// and become DBNull.
        /// </summary>
        public void SetZ(IDbCommand cmd, string sColumn, Int32 val)
        {
            if (0 == val)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, val);
            }
        }

        public void SetZ(IDbCommand cmd, string sColumn, Int64 val)
        {
            if (0 == val)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, val);
            }
        }

        public void SetZ(IDbCommand cmd, string sColumn, Decimal val)
        {
            if (val == new Decimal(0))
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, val);
            }
        }

        public void SetZ(IDbCommand cmd, string sColumn, string val)
        {
            if (null == val)
            {
                this.Set(cmd, sColumn, null);
            }
            else if (0 == val.Length)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, val);
            }
        }

        public void SetTimeTZ(IDbCommand cmd, string sColumn, int val)
        {
            if ( 0 == val )
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, ConvertUtils.TimeTToDateTime(val));
            }
        }

        public void SetZ(IDbCommand cmd, string sColumn, CGwDruid val)
        {
            if (null == val)
            {
                this.Set(cmd, sColumn, null);
            }
            else 
            {
                if (0 == val.mTimeLow && 0 == val.mTimeHigh &&
                    0 == val.mSequence && 0 == val.mProcessID &&
                    (null == val.mNode 
                     || 
                     (0 == val.mNode[0] && 0 == val.mNode[1] && 0 == val.mNode[2]  &&
                      0 == val.mNode[3] && 0 == val.mNode[4] && 0 == val.mNode[5]))
                    )
                {
                    this.Set(cmd, sColumn, null);
                }
                else
                {
                    this.Set(cmd, sColumn, ConvertUtils.CGwDruidToString(val));
                }
            }
        }

        public void SetZ(IDbCommand cmd, string sColumn, Int32 val, Int32 ignoreVal)
        {
            if (val == ignoreVal)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, val);
            }
        }

        public void SetZ(IDbCommand cmd, string sColumn, Int64 val, Int64 ignoreVal)
        {
            if (val == ignoreVal)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, val);
            }
        }

        public void SetZ(IDbCommand cmd, string sColumn, Decimal val, Decimal ignoreVal)
        {
            if (val == ignoreVal)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, val);
            }
        }

        public void SetZ(IDbCommand cmd, string sColumn, string val, string ignoreVal)
        {
            if (null == val)
            {
                this.Set(cmd, sColumn, null);
            }
            else if (val.CompareTo(ignoreVal) == 0)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, val);
            }
        }

        public void SetZ(IDbCommand cmd, string sColumn, DateTime val, DateTime ignoreVal)
        {
            if (val == ignoreVal)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, val);
            }
        }

        public void SetZ(IDbCommand cmd, string sColumn, Char val, Char ignoreVal)
        {
            if (val == ignoreVal)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                this.Set(cmd, sColumn, new string(val, 1));
            }
        }

        public void AddAndSet(IDbCommand cmd, string sColumn, DbType paramType, object val)
        {
            this.Add(cmd, sColumn, paramType);
            this.Set(cmd, sColumn, val);
        }

        /// <summary>
        /// Follows the same flow as DbParams.AddAndSetZ; Add registers the column in the cache
        /// first, so a second call for one column on this instance throws.
        /// </summary>
        public void AddAndSetZ(IDbCommand cmd, string sColumn, DbType paramType, object val, object ignoreVal)
        {
            this.Add(cmd, sColumn, paramType);

            if (ignoreVal == null)
            {
                this.Set(cmd, sColumn, null);
            }
            else
            {
                switch (paramType)
                {
                    case DbType.Int32:
                        this.SetZ(cmd, sColumn, (int)val, (int)ignoreVal);
                        break;

                    case DbType.Int64:
                        this.SetZ(cmd, sColumn, (long)val, (long)ignoreVal); ;
                        break;

                    case DbType.DateTime:
                        this.SetZ(cmd, sColumn, (DateTime)val, (DateTime)ignoreVal);
                        break;

                    case DbType.String:
                        this.SetZ(cmd, sColumn, (string)val, (string)ignoreVal);
                        break;
                }
            }
        }
    }
}
