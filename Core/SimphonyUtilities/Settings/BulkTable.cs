using System.Collections.Generic;
using System.Data;

using System;


namespace SimphonyUtilities.Settings
{
    /// <summary>
    /// Class to hold bulk table info
    /// </summary>
    public class BulkTable
    {
        /// <summary>
        /// Bulk table name
        /// </summary>
        public string TableName;

        /// <summary>
        /// Object describing the bulk table row
        /// </summary>
        public List<BulkTableRowDesc> RowDescList;

        /// <summary>
        /// List of lists of param values per COLUMN.
        /// </summary>
        List<List<object>> ParamvalsList;

        /// <summary>
        /// Fixed at construction: only one of mDataTable and ParamvalsList is created, and every
        /// method branches on this.
        /// </summary>
        bool mStoreAsDataTable;
        DataTable mDataTable;

        /// <summary>
        /// Constructor that creates table row description and cont. list
        /// </summary>
        /// <param name="tableName">Table name</param>
        public BulkTable(string tableName, bool storeAsDataTable)
        {
            TableName = tableName;
            RowDescList = new List<BulkTableRowDesc>();
            
            mStoreAsDataTable = storeAsDataTable;
            if( mStoreAsDataTable )
            {
                // Columns come from AddRowDesc, so every column must be described before rows are
                // added.
                mDataTable = new DataTable( tableName );
            }
            else
            {
                ParamvalsList = new List<List<object>>();
            }
        }

        /// <summary>
        /// Add column description and per column list to hold values
        /// </summary>
        /// <param name="rowDesc">Row (col) description</param>
        public void AddRowDesc(BulkTableRowDesc rowDesc)
        {
            // Column order follows call order, and AddParams values are matched to columns by
            // position.
            RowDescList.Add(rowDesc);

            if( mStoreAsDataTable )
            {
                // The description is recorded before the type is mapped, so an unsupported DbType
                // throws but still leaves the description in RowDescList.
                mDataTable.Columns.Add( rowDesc.ColumnName, FromDbTypeToType( rowDesc.ColumnDbType ) );
            }
            else
            {
                List<object> paramvals = new List<object>();
                ParamvalsList.Add(paramvals);
            }
        }

        /// <summary>
        /// Add column description and per column list to hold values
        /// </summary>
        /// <param name="rowDesc">Row (col) description</param>
        public void AddRowDesc(string colName, DbType colDbType)
        {
            AddRowDesc(new BulkTableRowDesc(colName, colDbType));
        }

        /// <summary>
        /// Add column values to respective col's list
        /// </summary>
        /// <param name="parameters">Column values</param>
        public void AddParams(params object[] parameters)
        {
            if( ! mStoreAsDataTable )
            {
                // Values go to columns by index: more values than columns throws
                // ArgumentOutOfRangeException, and fewer leave the later column lists shorter.
                for (int paramID = 0; paramID <  parameters.Length; paramID++)
                {
                    ParamvalsList[paramID].Add(parameters[paramID]);
                }
            }
            else
            {
                // More values than columns throws; each value must convert to its column type.
                mDataTable.Rows.Add( parameters );
            }
        }

        /// <summary>
        /// Return NON-NULL parameter list for ID
        /// </summary>
        /// <param name="paramID">Parameter ID (column)</param>
        /// <returns>List containing parameters for 1 table column</returns>
        public List<object> GetParamvals(int paramID)
        {
            // Valid only in list mode; in DataTable mode use Data_Table.
            if ( mStoreAsDataTable )
            {
                throw( new Exception( string.Format( "GetParamvals: mStoreAsDataTable is TRUE for table {0}", TableName ) ) );
            }
            return ParamvalsList[paramID];
        }

        public DataTable Data_Table
        {
            get
            {
                if( ! mStoreAsDataTable )
                {
                    throw( new Exception( string.Format( "DataTable: mStoreAsDataTable is FALSE for table {0}", TableName ) ) );
                }
                return mDataTable;
            }
        }

        /// <summary>
        /// Column descriptions are kept and only values are dropped. New lists are assigned rather
        /// than cleared, so lists returned earlier by GetParamvals keep their old values.
        /// </summary>
        public void ClearData()
        {
            if( mStoreAsDataTable )
            {
                mDataTable.Rows.Clear();
            }
            else
            {
                for ( int i = 0; i < ParamvalsList.Count; i ++ )
                {
                    ParamvalsList[i] = new List<object>();
                }
            }
        }

        /// <summary>
        /// Only the listed DbType values are supported; any other, such as Double, throws.
        /// </summary>
        public static Type FromDbTypeToType( DbType type )
        {
            if ( type == DbType.String || type == DbType.AnsiString || type == DbType.AnsiStringFixedLength )
                return typeof(string);
            else if ( type == DbType.Binary )
                return typeof(byte[]);
            else if ( type == DbType.Byte )
                return typeof(byte);
            else if ( type == DbType.Boolean )
                return typeof(Boolean);
            else if ( type == DbType.DateTime )
                return typeof(DateTime);
            else if ( type == DbType.Decimal )
                return typeof(Decimal);
            else if ( type == DbType.Guid )
                return typeof(Guid);
            else if ( type == DbType.Int16 )
                return typeof(Int16);
            else if ( type == DbType.Int32 )
                return typeof(Int32);
            else if ( type == DbType.Int64 )
                return typeof(Int64);
            else if ( type == DbType.SByte )
                return typeof(SByte);
            else if ( type == DbType.UInt16 )
                return typeof(UInt16);
            else if ( type == DbType.UInt32 )
                return typeof(UInt32);
            else if ( type == DbType.UInt64 )
                return typeof(UInt64);
            else
                throw new Exception("Unknow type " + type.ToString());
        }

        /// <summary>
        /// Internal class describing the col, i.e. col name and col type
        /// </summary>
        public class BulkTableRowDesc
        {
           public string ColumnName;
           public DbType ColumnDbType;

           public BulkTableRowDesc(string colName, DbType colDbType)
           {
              ColumnName = colName;
              ColumnDbType = colDbType;
           }
        }
    }
}
