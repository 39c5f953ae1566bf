/*
 * Supplies static data-access helpers: many thin overloads fill in default arguments (null
 * parameters, a connection or a transaction, a fill table name, an appended identity query) and
 * forward to a few fuller methods. Paging builds a SQLite LIMIT/OFFSET query. Batch insert and
 * batch update send a whole DataTable as one SQL Server table-valued parameter, whose type name is
 * the target table's schema-qualified name, so a matching table type must exist;
 * RegisterTableTypes drops and recreates those types. The connection-management helpers open their
 * own connection to the master database to count or end the sessions on a named database. When a
 * method opens a closed connection itself it closes it again afterwards, and a connection that was
 * already open is left open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Text;

namespace Microsoft.Common
{
    /// <summary>
    /// Holds only static members. SelectPage, InsertBatch, UpdateBatch and the private GetSequence
    /// do the real work; each overload in the regions above them only chooses which arguments to
    /// pass.
    /// </summary>
    public class ComEntitySQLite : ComEntityBase
    {
        #region overloads--------------------------------------------------------
        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="_sqlStr">SQL语句</param>
        /// <param name="_conn">数据库连接对象</param>
        /// <returns></returns>
        public static SQLData Select(string _sqlStr, DbConnection _conn)
        {
            // Each Select overload fills the slots it does not take with null and passes true as
            // the final flag. The behaviour for a null connection, transaction or fill table name
            // is therefore decided in one place, the six-argument Select.
            return Select(_sqlStr, null, _conn, null, null, true);
        }
        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="_sqlStr">SQL语句</param>
        /// <param name="_conn">数据库连接对象</param>
        /// <param name="_fillTableName">填充table名称</param>
        /// <returns></returns>
        public static SQLData Select(string _sqlStr, DbConnection _conn, string _fillTableName)
        {
            return Select(_sqlStr, null, _conn, null, _fillTableName, true);
        }
        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="_sqlStr">SQL语句</param>
        /// <param name="_trans">數據庫事務對象</param>
        /// <returns></returns>
        public static SQLData Select(string _sqlStr, DbTransaction _trans)
        {
            // Only a transaction is given here. The connection slot is null, so the query runs on
            // whatever connection the transaction belongs to.
            return Select(_sqlStr, null, null, _trans, null, true);
        }
        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="_sqlStr">SQL语句</param>
        /// <param name="_trans">數據庫事務對象</param>
        /// <param name="_fillTableName">填充table名称</param>
        /// <returns></returns>
        public static SQLData Select(string _sqlStr, DbTransaction _trans, string _fillTableName)
        {
            return Select(_sqlStr, null, null, _trans, _fillTableName, true);
        }
        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="_sqlStr">SQL语句</param>
        /// <param name="_conn">數據庫連接對象</param>
        /// <param name="_trans">數據庫事務對象</param>
        /// <returns></returns>
        public static SQLData Select(string _sqlStr, DbConnection _conn, DbTransaction _trans)
        {
            return Select(_sqlStr, null, _conn, _trans, null, true);
        }
        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="_sqlStr">SQL语句</param>
        /// <param name="_conn">數據庫連接對象</param>
        /// <param name="_trans">數據庫事務對象</param>
        /// <param name="_fillTableName">填充table名称</param>
        /// <returns></returns>
        public static SQLData Select(string _sqlStr, DbConnection _conn, DbTransaction _trans, string _fillTableName)
        {
            return Select(_sqlStr, null, _conn, _trans, _fillTableName, true);
        }
        /// <summary>
        /// 查询多个表，每个表用逗号隔开.参数用表名称替换，比如[库赎回@in表1],[库赎回@in表2]
        /// </summary>
        /// <param name="_sqlStr">SQL语句</param>
        /// <param name="_conn">数据库连接对象</param>
        /// <param name="_tableNames">填充表名</param>
        /// <returns></returns>
        public static SQLData SelectTables(string _sqlStr, DbConnection _conn, string _tableNames)
        {
            // Forwards the comma-separated table names unchanged, with no parameters and true as
            // the final flag, to the five-argument SelectTables.
            return SelectTables(_sqlStr, null, _conn, _tableNames, true);
        }
        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="_sqlStr">SQL语句</param>
        /// <param name="_parameters"></param>
        /// <param name="_conn">数据库连接对象</param>
        /// <returns></returns>
        public static SQLData Select(string _sqlStr, List<DbParameter> _parameters, DbConnection _conn)
        {
            return Select(_sqlStr, _parameters, _conn, null, null, true);
        }
        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="_sqlStr">SQL语句</param>
        /// <param name="_parameters"></param>
        /// <param name="_conn">数据库连接对象</param>
        /// <param name="_fillTableName">填充table名称</param>
        /// <returns></returns>
        public static SQLData Select(string _sqlStr, List<DbParameter> _parameters, DbConnection _conn, string _fillTableName)
        {
            return Select(_sqlStr, _parameters, _conn, null, _fillTableName, true);
        }
        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="_sqlStr">SQL语句</param>
        /// <param name="_parameters"></param>
        /// <param name="_trans">數據庫事務對象</param>
        /// <returns></returns>
        public static SQLData Select(string _sqlStr, List<DbParameter> _parameters, DbTransaction _trans)
        {
            return Select(_sqlStr, _parameters, null, _trans, null, true);
        }
        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="_sqlStr">SQL语句</param>
        /// <param name="_parameters"></param>
        /// <param name="_trans">數據庫事務對象</param>
        /// <param name="_fillTableName">填充table名称</param>
        /// <returns></returns>
        public static SQLData Select(string _sqlStr, List<DbParameter> _parameters, DbTransaction _trans, string _fillTableName)
        {
            return Select(_sqlStr, _parameters, null, _trans, _fillTableName, true);
        }
        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="_sqlStr">SQL语句</param>
        /// <param name="_parameters"></param>
        /// <param name="_conn">數據庫連接對象</param>
        /// <param name="_trans">數據庫事務對象</param>
        /// <returns></returns>
        public static SQLData Select(string _sqlStr, List<DbParameter> _parameters, DbConnection _conn, DbTransaction _trans)
        {
            return Select(_sqlStr, _parameters, _conn, _trans, null, true);
        }
        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="_sqlStr">SQL语句</param>
        /// <param name="_parameters"></param>
        /// <param name="_conn">數據庫連接對象</param>
        /// <param name="_trans">數據庫事務對象</param>
        /// <param name="_fillTableName">填充table名称</param>
        /// <returns></returns>
        public static SQLData Select(string _sqlStr, List<DbParameter> _parameters, DbConnection _conn, DbTransaction _trans, string _fillTableName)
        {
            return Select(_sqlStr, _parameters, _conn, _trans, _fillTableName, true);
        }
        /// <summary>
        /// 查询多个表，每个表用逗号隔开.参数用表名称替换，比如[库赎回@in表1],[库赎回@in表2]
        /// </summary>
        /// <param name="_sqlStr">SQL语句</param>
        /// <param name="_conn">数据库连接对象</param>
        /// <param name="_tableNames">填充表名</param>
        /// <returns></returns>
        public static SQLData SelectTables(string _sqlStr, List<DbParameter> _parameters, DbConnection _conn, string _tableNames)
        {
            return SelectTables(_sqlStr, _parameters, _conn, _tableNames, true);
        }
        #endregion
        #region SelectPage overloads--------------------------------------------------------
        /// <summary>
        /// SQLite分页查询方法
        /// </summary>
        /// <param name="_sqlStr"></param>
        /// <param name="_parameters"></param>
        /// <param name="_startPageIndex"></param>
        /// <param name="_pageSize"></param>
        /// <param name="_isGetRows"></param>
        /// <param name="_conn"></param>
        /// <returns></returns>
        public static PaginationData SQLiteSelect(string _sqlStr, List<DbParameter> _parameters, int _startPageIndex, int _pageSize, bool _isGetRows, SQLiteConnection _conn)
        {
            // Calls SelectPage with no fill table name, no transaction and a null from-tag. When
            // _isGetRows is true, the row count is therefore taken over this same connection.
            return SelectPage(_sqlStr, _parameters, _startPageIndex, _pageSize, _isGetRows, null, _conn, null, null);
        }
        #endregion
        #region Insert overloads--------------------------------------------------------
        /// <summary>
        /// Runs a plain insert of one row, with no field list and no trailing command.
        /// </summary>
        public static SQLData Insert(DataRow _row, SqlConnection _conn)
        {
            return Insert(_row, null, _conn, null, null);
        }
        public static SQLData InsertWithIdentity(DataRow _row, SqlConnection _conn)
        {
            return Insert(_row, null, _conn, null, "SELECT @@IDENTITY");
        }
        public static SQLData Insert(DataRow _row, string _asFieldsList, SqlConnection _conn)
        {
            return Insert(_row, _asFieldsList, _conn, null, null);
        }
        public static SQLData InsertWithIdentity(DataRow _row, string _asFieldsList, SqlConnection _conn)
        {
            return Insert(_row, _asFieldsList, _conn, null, "SELECT @@IDENTITY");
        }
        /// <summary>
        /// Transaction variants pass a null connection, so the insert uses the connection that
        /// belongs to the transaction.
        /// </summary>
        public static SQLData Insert(DataRow _row, SqlTransaction _trans)
        {
            return Insert(_row, null, null, _trans, null);
        }
        public static SQLData InsertWithIdentity(DataRow _row, SqlTransaction _trans)
        {
            return Insert(_row, null, null, _trans, "SELECT @@IDENTITY");
        }
        public static SQLData Insert(DataRow _row, string _asFieldsList, SqlTransaction _trans)
        {
            return Insert(_row, _asFieldsList, null, _trans, null);
        }
        public static SQLData InsertWithIdentity(DataRow _row, string _asFieldsList, SqlTransaction _trans)
        {
            return Insert(_row, _asFieldsList, null, _trans, "SELECT @@IDENTITY");
        }
        #endregion
        #region InsertTreeRow overloads--------------------------------------------------------
        public static TreeRowData InsertTreeRowWithIdentity<S>(DataRow _row, string _primaryCN, string _textCN, string _parentCN, string _sortCN, string _tipCN, string _typeCN, string _refreshWhere, DbTransaction _trans) where S : class, new()
        {
            return InsertTreeRow<S>(_row, null, _primaryCN, _textCN, _parentCN, _sortCN, _tipCN, _typeCN, null, null, null, null, null, _refreshWhere, _trans, "SELECT @@IDENTITY");
        }
        public static TreeRowData InsertTreeRowWithIdentity<S>(DataRow _row, string _asFieldList, string _primaryCN, string _textCN, string _parentCN, string _sortCN, string _tipCN, string _typeCN, string _refreshWhere, DbTransaction _trans) where S : class, new()
        {
            return InsertTreeRow<S>(_row, _asFieldList, _primaryCN, _textCN, _parentCN, _sortCN, _tipCN, _typeCN, null, null, null, null, null, _refreshWhere, _trans, "SELECT @@IDENTITY");
        }
        public static TreeRowData InsertTreeRowWithIdentity<S>(DataRow _row, string _primaryCN, string _textCN, string _parentCN, string _sortCN, string _tipCN, string _typeCN, string _folderCN, string _checkCN, string _iconExpandedCN, string _iconCollapsedCN, string _statusCN, string _refreshWhere, DbTransaction _trans) where S : class, new()
        {
            return InsertTreeRow<S>(_row, null, _primaryCN, _textCN, _parentCN, _sortCN, _tipCN, _typeCN, _folderCN, _checkCN, _iconExpandedCN, _iconCollapsedCN, _statusCN, _refreshWhere, _trans, "SELECT @@IDENTITY");
        }
        public static TreeRowData InsertTreeRowWithIdentity<S>(DataRow _row, string _asFieldList, string _primaryCN, string _textCN, string _parentCN, string _sortCN, string _tipCN, string _typeCN, string _folderCN, string _checkCN, string _iconExpandedCN, string _iconCollapsedCN, string _statusCN, string _refreshWhere, DbTransaction _trans) where S : class, new()
        {
            return InsertTreeRow<S>(_row, _asFieldList, _primaryCN, _textCN, _parentCN, _sortCN, _tipCN, _typeCN, _folderCN, _checkCN, _iconExpandedCN, _iconCollapsedCN, _statusCN, _refreshWhere, _trans, "SELECT @@IDENTITY");
        }
        /// <summary>
        /// The NoParent variants take no parent column name and forward to InsertTreeRowNoParent
        /// instead of InsertTreeRow. They fill the other column-name slots the same way as the
        /// overloads above.
        /// </summary>
        public static TreeRowData InsertTreeRowWithIdentityNoParent<S>(DataRow _row, string _primaryCN, string _textCN, string _sortCN, string _tipCN, string _typeCN, string _refreshWhere, DbTransaction _trans) where S : class, new()
        {
            return InsertTreeRowNoParent<S>(_row, null, _primaryCN, _textCN, _sortCN, _tipCN, _typeCN, null, null, null, null, null, _refreshWhere, _trans, "SELECT @@IDENTITY");
        }
        public static TreeRowData InsertTreeRowWithIdentityNoParent<S>(DataRow _row, string _asFieldList, string _primaryCN, string _textCN, string _sortCN, string _tipCN, string _typeCN, string _refreshWhere, DbTransaction _trans) where S : class, new()
        {
            return InsertTreeRowNoParent<S>(_row, _asFieldList, _primaryCN, _textCN, _sortCN, _tipCN, _typeCN, null, null, null, null, null, _refreshWhere, _trans, "SELECT @@IDENTITY");
        }
        public static TreeRowData InsertTreeRowWithIdentityNoParent<S>(DataRow _row, string _primaryCN, string _textCN, string _sortCN, string _tipCN, string _typeCN, string _folderCN, string _checkCN, string _iconExpandedCN, string _iconCollapsedCN, string _statusCN, string _refreshWhere, DbTransaction _trans) where S : class, new()
        {
            return InsertTreeRowNoParent<S>(_row, null, _primaryCN, _textCN, _sortCN, _tipCN, _typeCN, _folderCN, _checkCN, _iconExpandedCN, _iconCollapsedCN, _statusCN, _refreshWhere, _trans, "SELECT @@IDENTITY");
        }
        public static TreeRowData InsertTreeRowWithIdentityNoParent<S>(DataRow _row, string _asFieldList, string _primaryCN, string _textCN, string _sortCN, string _tipCN, string _typeCN, string _folderCN, string _checkCN, string _iconExpandedCN, string _iconCollapsedCN, string _statusCN, string _refreshWhere, DbTransaction _trans) where S : class, new()
        {
            return InsertTreeRowNoParent<S>(_row, _asFieldList, _primaryCN, _textCN, _sortCN, _tipCN, _typeCN, _folderCN, _checkCN, _iconExpandedCN, _iconCollapsedCN, _statusCN, _refreshWhere, _trans, "SELECT @@IDENTITY");
        }
        #endregion
        #region InsertBatch overloads--------------------------------------------------------
        /// <summary>
        /// Batch-insert overloads for a SqlConnection or a SqlTransaction.
        /// </summary>
        public static SQLData InsertBatch(DataTable _dt, SqlConnection _conn, bool _isGetResult)
        {
            // Forwards to the protected InsertBatch below. In the WithIdentity variants the
            // appended "SELECT @@IDENTITY" replaces the echo of the parameter table that
            // _isGetResult would otherwise add.
            return InsertBatch(_dt, null, _conn, null, null, _isGetResult);
        }
        public static SQLData InsertBatchWithIdentity(DataTable _dt, SqlConnection _conn, bool _isGetResult)
        {
            return InsertBatch(_dt, null, _conn, null, "SELECT @@IDENTITY", _isGetResult);
        }
        public static SQLData InsertBatch(DataTable _dt, string _asFieldsList, SqlConnection _conn, bool _isGetResult)
        {
            return InsertBatch(_dt, _asFieldsList, _conn, null, null, _isGetResult);
        }
        public static SQLData InsertBatchWithIdentity(DataTable _dt, string _asFieldsList, SqlConnection _conn, bool _isGetResult)
        {
            return InsertBatch(_dt, _asFieldsList, _conn, null, "SELECT @@IDENTITY", _isGetResult);
        }
        public static SQLData InsertBatch(DataTable _dt, SqlTransaction _trans, bool _isGetResult)
        {
            return InsertBatch(_dt, null, null, _trans, null, _isGetResult);
        }
        public static SQLData InsertBatchWithIdentity(DataTable _dt, SqlTransaction _trans, bool _isGetResult)
        {
            return InsertBatch(_dt, null, null, _trans, "SELECT @@IDENTITY", _isGetResult);
        }
        public static SQLData InsertBatch(DataTable _dt, string _asFieldsList, SqlTransaction _trans, bool _isGetResult)
        {
            return InsertBatch(_dt, _asFieldsList, null, _trans, null, _isGetResult);
        }
        public static SQLData InsertBatchWithIdentity(DataTable _dt, string _asFieldsList, SqlTransaction _trans, bool _isGetResult)
        {
            return InsertBatch(_dt, _asFieldsList, null, _trans, "SELECT @@IDENTITY", _isGetResult);
        }
        #endregion
        #region UpdateBatch overloads--------------------------------------------------------
        /// <summary>
        /// Each overload passes null for the field list, the connection or the transaction it does
        /// not take. All of them reach the six-argument UpdateBatch, which requires a non-empty
        /// _where.
        /// </summary>
        public static SQLData UpdateBatch(DataTable _dt, string _where, DbConnection _conn, bool _isGetResult)
        {
            return UpdateBatch(_dt, null, _where, _conn, null, _isGetResult);
        }
        public static SQLData UpdateBatch(DataTable _dt, string _asFieldList, string _where, DbConnection _conn, bool _isGetResult)
        {
            return UpdateBatch(_dt, _asFieldList, _where, _conn, null, _isGetResult);
        }
        public static SQLData UpdateBatch(DataTable _dt, string _where, DbTransaction _trans, bool _isGetResult)
        {
            return UpdateBatch(_dt, null, _where, null, _trans, _isGetResult);
        }
        public static SQLData UpdateBatch(DataTable _dt, string _asFieldList, string _where, DbTransaction _trans, bool _isGetResult)
        {
            return UpdateBatch(_dt, _asFieldList, _where, null, _trans, _isGetResult);
        }
        public static SQLData UpdateBatch(DataTable _dt, string _where, DbConnection _conn, DbTransaction _trans, bool _isGetResult)
        {
            return UpdateBatch(_dt, null, _where, _conn, _trans, _isGetResult);
        }
        /// <summary>
        /// 批量更新方法，_where中用db.代表目标表，tb.代表源数据
        /// </summary>
        public static SQLData UpdateBatch(DataTable _dtSrc, string _asFieldList, string _where, DbConnection _conn, DbTransaction _trans, bool _isGetResult)
        {
            // The condition is required because the text is placed after WHERE in an UPDATE ...
            // FROM statement, and _where.Replace would throw on null. This check turns both null
            // and empty into one clear message.
            if (string.IsNullOrEmpty(_where)) throw new Exception("where must be provide!");
            // Each entry in the field list is "column" or "column alias". The first word is the
            // target column and the last word is its name in the inner select, which SET and the
            // where condition read as tb.[alias]. For example, "Name N" writes [Name] from tb.[N].
            string asList = ConvertTableToAsList(_dtSrc, _asFieldList);
            string[] fields = asList.Split(',');
            // The structure is looked up by _dtSrc.TableName. That name must therefore be the
            // target table, and the structure's TableName is later used both as the UPDATE target
            // and as the table type name.
            DataTable tableStruct;
            if (_trans == null)
            {
                tableStruct = GetTableStruct(_dtSrc.TableName, _conn);
            }
            else
            {
                tableStruct = GetTableStruct(_dtSrc.TableName, _trans);
            }
            // DataColumnCollection.Contains also matches names that differ only in case. Renaming
            // the source column to the structure's spelling, for example "name" to "Name", lets
            // ImportRow below copy its values by name.
            foreach (DataColumn column in tableStruct.Columns)
            {
                if (_dtSrc.Columns.Contains(column.ColumnName))
                {
                    _dtSrc.Columns[column.ColumnName].ColumnName = column.ColumnName;
                }
            }
            // Cloning gives an empty table with the target's columns in the target's order.
            // ImportRow copies values by column name, so source columns that are not in the target
            // are dropped. The table-valued parameter maps DataTable columns to the table type by
            // position, which is why the target order is needed.
            DataTable importTable = tableStruct.Clone();
            foreach (DataRow row in _dtSrc.Rows)
            {
                importTable.ImportRow(row);
            }
            _dtSrc = importTable;
            // Keeps the text after the first dot: "dbo.Orders" gives "Orders". A name without a
            // dot is kept whole, because IndexOf returns -1 and Substring(0) returns the full
            // string. The result becomes the parameter name @Orders.
            string typeShortName = tableStruct.TableName.Substring(tableStruct.TableName.IndexOf(".") + 1);
            StringBuilder setList = new StringBuilder("");
            StringBuilder selectList = new StringBuilder("");
            // For table dbo.Orders and field "Name N", this loop appends ",[Name] [N]" to the
            // select list and ",dbo.Orders.[Name]=tb.[N]" to the SET list. A field with no alias
            // is selected without one.
            for (int i = 0; i < fields.Length; i++)
            {
                string field = fields[i].Trim();
                string[] parts = field.Split(' ');
                string fieldName = parts[0].Trim();
                string asName = parts[parts.Length - 1];
                // A listed field that is not in the table structure leaves column null, and
                // reading AutoIncrement on it then throws.
                DataColumn column = tableStruct.Columns[fieldName];
                selectList.Append(",[" + fieldName + "]" + (asName == fieldName ? "" : " [" + asName + "]"));
                // Auto-increment columns are still selected, so _where can compare them (for
                // example tb.[Id]), but they are never assigned in SET.
                if (!column.AutoIncrement)
                {
                    setList.Append("," + tableStruct.TableName + ".[" + fieldName + "]=tb.[" + asName + "]");
                }
            }
            // Substring(1) removes the leading comma. If every listed field is auto-increment, the
            // SET list is empty and Substring(1) throws ArgumentOutOfRangeException.
            string setStr = setList.ToString().Substring(1);
            string selectFields = selectList.ToString().Substring(1);
            string selectStr = string.Format("SELECT {0} FROM @{1}", selectFields, typeShortName);
            // With _where "db.[Id]=tb.[Id]" the statement becomes "Update dbo.Orders SET
            // dbo.Orders.[Name]=tb.[N] FROM (SELECT [Id],[Name] [N] FROM @Orders) tb WHERE
            // dbo.Orders.[Id]=tb.[Id]". Every "db." in _where is replaced by the target table
            // name.
            string sql = string.Format("Update {0} SET {1} FROM ({2}) tb WHERE {3}", tableStruct.TableName, setStr, selectStr, _where.Replace("db.", tableStruct.TableName + "."));
            // The extra statement returns the rows of the parameter table as sent, so with
            // _isGetResult the result shows the imported source rows, not the rows read back from
            // the target table.
            if (_isGetResult) sql = sql + ";select * from @" + typeShortName;
            List<DbParameter> parameters = new List<DbParameter>();
            // The parameter is sent as SqlDbType.Structured, with TypeName set to the
            // schema-qualified table name. A user-defined table type of exactly that name must
            // exist; RegisterTableTypes creates one for each table under that name.
            SqlParameter tableParameter = new SqlParameter("@" + typeShortName, _dtSrc);
            tableParameter.SqlDbType = SqlDbType.Structured;
            tableParameter.TypeName = tableStruct.TableName;
            parameters.Add(tableParameter);
            SQLData result = new SQLData();
            // wasOpen starts true, so the finally block closes the connection only when this
            // method opened it. With only a transaction given, _conn is null and nothing is opened
            // or closed here.
            bool wasOpen = true;
            try
            {
                try
                {
                    if (_conn != null && _conn.State == ConnectionState.Closed)
                    {
                        _conn.Open();
                        wasOpen = false;
                    }
                    if (_trans == null)
                    {
                        if (_isGetResult)
                        {
                            result = Select(sql, parameters, _conn);
                        }
                        else
                        {
                            result = Execute(sql, parameters, _conn);
                        }
                    }
                    else
                    {
                        if (_isGetResult)
                        {
                            result = Select(sql, parameters, _trans);
                        }
                        else
                        {
                            result = Execute(sql, parameters, _trans);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The message is built by formatting m_errMessage with the method name, the
                    // SQL text and the original message. The original exception is not attached as
                    // InnerException.
                    throw new Exception(string.Format(m_errMessage, "UpdateBatch()", sql, ex.Message));
                }
            }
            finally
            {
                if (_conn != null && !wasOpen) _conn.Close();
                // The table structure is disposed on both the success path and the failure path.
                tableStruct.Dispose();
            }
            return result;
        }
        #endregion
        #region GetSequence overloads--------------------------------------------------------
        /// <summary>
        /// The overloads without a count request one sequence value.
        /// </summary>
        public static long GetSequence(string _tbName, SqlConnection _conn)
        {
            return GetSequence(_tbName, 1, _conn, null);
        }
        public static long GetSequence(string _tbName, SqlTransaction _trans)
        {
            return GetSequence(_tbName, 1, null, _trans);
        }
        public static long GetSequence(string _tbName, int _count, SqlConnection _conn)
        {
            return GetSequence(_tbName, _count, _conn, null);
        }
        public static long GetSequence(string _tbName, int _count, SqlTransaction _trans)
        {
            return GetSequence(_tbName, _count, null, _trans);
        }
        #endregion
        #region 数据库连接管理--------------------------------------------------------
        /// <summary>
        /// 关闭连接到指定数据库的所有进程
        /// </summary>
        public static void KillConnections(string _serverName, string _loginName, string _password, string _databaseName)
        {
            // Connects to the master database, not to the database being cleared, so the helper's
            // own session is not one of the sessions it ends.
            string connStr = string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3}", _serverName, "master", _loginName, _password);
            SqlConnection conn = new SqlConnection(connStr);
            try
            {
                try
                {
                    conn.Open();
                    // Checks whether the procedure customer_stopConnections already exists in
                    // master.
                    string sql = "SELECT count(*) FROM dbo.sysobjects WHERE id = object_id(N'[dbo].[customer_stopConnections]') and OBJECTPROPERTY(id, N'IsProcedure') = 1";
                    object count = ComEntityBase.Select(sql, conn, true).Value;
                    // The null and DBNull checks run before int.Parse. A missing or zero count
                    // leads to creating the procedure from m_killConnSQL, which is then kept for
                    // later calls.
                    if (count == DBNull.Value || count == null || int.Parse(count.ToString()) <= 0)
                    {
                        Execute(m_killConnSQL, conn);
                    }
                    // Doubling single quotes keeps the database name inside the N'' literal, and a
                    // null name becomes an empty string. For example, O'Neil becomes N'O''Neil'.
                    sql = string.Format("exec customer_stopConnections N'{0}'", (_databaseName ?? "").Replace("'", "''"));
                    Execute(sql, conn);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            finally
            {
                // Closes only when the connection is open, so if Open itself failed, the finally
                // block does not raise a second error.
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        /// <summary>
        /// 获取连接到指定数据库的进程数
        /// </summary>
        public static int GetCountForConnectioned(string _serverName, string _loginName, string _password, string _databaseName)
        {
            string connStr = string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3}", _serverName, "master", _loginName, _password);
            SqlConnection conn = new SqlConnection(connStr);
            int count;
            try
            {
                try
                {
                    conn.Open();
                    // m_connectionedProcessSQL has a single {0} placeholder, which receives the
                    // quote-escaped database name.
                    string sql = string.Format(m_connectionedProcessSQL, (_databaseName ?? "").Replace("'", "''"));
                    // The scalar result is turned into text and parsed. A null Value throws here,
                    // and the exception propagates after the finally block has closed the
                    // connection.
                    count = int.Parse(ComEntityBase.Select(sql, conn, true).Value.ToString());
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
            return count;
        }
        public static string TestConnection(string _str)
        {
            // Forwards the connection string with the fixed kind "sqlServer".
            return TestConnection(_str, "sqlServer");
        }
        #endregion
        #region 表结构--------------------------------------------------------
        public static bool IsExistTable(string _tableName, SqlConnection _conn)
        {
            // Matches on TABLE_NAME only, so a table with that name in any schema counts as
            // existing. A null name is searched for as an empty name.
            string sql = string.Format("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = N'{0}'", (_tableName ?? "").Replace("'", "''"));
            object value = Select(sql, _conn).Value;
            // An empty value counts as not found, just like a null value.
            if (value == null || value.ToString() == "") return false; else return true;
        }
        /// <summary>
        /// 为所有表重新注册表类型
        /// </summary>
        public static void RegisterTableTypes(SqlTransaction _trans)
        {
            // Runs entirely inside the caller's transaction. All existing table types are dropped
            // first, and only then is one type created per table, because CREATE TYPE fails if a
            // type with the same name already exists. Rolling back the transaction can undo the
            // whole pass.
            try
            {
                string tablesSql = "select [TABLE_SCHEMA]+'.' + [TABLE_Name] as tableName,[TABLE_SCHEMA] as [schema], [TABLE_Name] as tableShortName from information_schema.tables order by TABLE_SCHEMA, TABLE_NAME";
                DataTable tables = ComEntitySQLite.Select(tablesSql, _trans).Table;
                // For the table named in {0}, reads each column's name, its type name, its length
                // in bytes, and its precision and scale.
                string columnsSql = "select a.name, b.name as type, a.length, a.prec, a.scale from syscolumns a\r\nleft join systypes b on a.xusertype=b.xusertype \r\nwhere id=object_id('{0}')";
                // Only {2} and {3} are used: {2} receives the schema-qualified table name and {3}
                // the column list. The type is therefore named exactly like its table, which is
                // the TypeName the batch methods send.
                string createTypeSql = "CREATE TYPE {2} AS TABLE({3})";
                string typesSql = "SELECT b.name as schemaName,a.name FROM sys.table_types a left join sys.schemas b on a.schema_id=b.schema_id";
                DataTable types = Select(typesSql, _trans).Table;
                foreach (DataRow typeRow in types.Rows)
                {
                    // The drop uses each type's schema and name, so types in every schema are
                    // removed, not only those in dbo.
                    string dropSql = string.Format("DROP TYPE {0}.{1}", typeRow["schemaName"].ToString(), typeRow["name"].ToString());
                    Execute(dropSql, _trans);
                }
                foreach (DataRow tableRow in tables.Rows)
                {
                    string sql = string.Format(columnsSql, tableRow["tableName"].ToString());
                    DataTable columns = Select(sql, _trans).Table;
                    StringBuilder columnList = new StringBuilder();
                    foreach (DataRow columnRow in columns.Rows)
                    {
                        string name = columnRow["name"].ToString();
                        string type = columnRow["type"].ToString();
                        // A length is kept only for types whose name contains "char" or "binary",
                        // such as varchar, nchar or varbinary. All other types get no length.
                        string length = (type.IndexOf("char") >= 0 || type.IndexOf("binary") >= 0) ? columnRow["length"].ToString() : "";
                        string prec = columnRow["prec"].ToString();
                        string scale = columnRow["scale"].ToString();
                        // Types starting with "n", such as nchar and nvarchar, report their length
                        // in bytes at two bytes per character, so a length of 100 becomes
                        // nvarchar(50). Types such as numeric or ntext also start with "n" but are
                        // skipped here, because their length is already empty.
                        if (type.Substring(0, 1) == "n" && length != "-1" && length != "")
                        {
                            length = Convert.ToString(int.Parse(length) / 2);
                        }
                        // A length of -1 means the max size, so for example it produces
                        // nvarchar(max).
                        if (length == "-1") length = "max";
                        if (length != "") length = "(" + length + ")";
                        // A decimal column gets its precision and scale: prec 18 and scale 2
                        // produce "[Amount] decimal  (18,2)".
                        if (type == "decimal")
                        {
                            columnList.AppendFormat(",[{0}] {1} {2} ({3},{4})\r\n", name, type, length, prec, scale);
                            continue;
                        }
                        columnList.AppendFormat(",[{0}] {1} {2}\r\n", name, type, length);
                    }
                    // Substring(1) removes the leading comma. A table with no columns returned
                    // would make this throw ArgumentOutOfRangeException.
                    string columnStr = columnList.ToString().Substring(1);
                    string schema = tableRow["schema"].ToString();
                    string tableShortName = tableRow["tableShortName"].ToString();
                    string tableName = tableRow["tableName"].ToString();
                    sql = string.Format(createTypeSql, tableShortName, schema, tableName, columnStr);
                    Execute(sql, _trans);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public static DataTable GetTables(SqlConnection _conn)
        {
            // Opens the connection only if it is closed and closes it again after the query. A
            // connection that was already open stays open.
            bool wasOpen = true;
            if (_conn.State == ConnectionState.Closed)
            {
                _conn.Open();
                wasOpen = false;
            }
            string sql = "select [TABLE_SCHEMA] as [Schema], [TABLE_SCHEMA]+'.' + [TABLE_Name] as TableName\r\nfrom information_schema.tables order by TABLE_SCHEMA, TABLE_NAME";
            DataTable tables = ComEntitySQLite.Select(sql, _conn).Table;
            if (!wasOpen)
            {
                _conn.Close();
            }
            return tables;
        }
        #endregion
        private static long GetSequence(string _tbName, int _count, SqlConnection _conn, SqlTransaction _trans)
        {
            // With only a transaction given, the transaction's connection is used. A name without
            // a dot is given the dbo schema: "Orders" becomes "dbo.Orders".
            if (_conn == null) _conn = _trans.Connection;
            if (_tbName.IndexOf(".") < 0) _tbName = "dbo." + _tbName;
            // Calls the stored procedure GetSequence with the escaped name and the count. For
            // example, "Orders" with count 1 gives "GetSequence 'dbo.Orders',1".
            string sql = string.Format("GetSequence '{0}',{1}", _tbName.Replace("'", "''"), _count);
            DbCommand command = CreateCommand(sql, _conn, _trans);
            bool wasOpen = true;
            long sequence = 0L;
            try
            {
                try
                {
                    if (_conn.State == ConnectionState.Closed)
                    {
                        _conn.Open();
                        wasOpen = false;
                    }
                    // The scalar result is read as text and parsed to long. A null or non-numeric
                    // result throws, and the catch block below wraps that error.
                    sequence = long.Parse(command.ExecuteScalar().ToString());
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format(m_errMessage, "GetSequence()", sql, ex.Message));
                }
            }
            finally
            {
                if (!wasOpen) _conn.Close();
            }
            return sequence;
        }
        /// <summary>
        /// SQLite分页查询方法
        /// </summary>
        public static PaginationData SelectPage(string _sqlStr, List<DbParameter> _parameters, int _startPageIndex, int _pageSize, bool _isGetRows, string _fillTableName, SQLiteConnection _conn, SQLiteTransaction _trans, string _fromTag)
        {
            // The SQL is converted first, so the row count and the page query both use the same
            // converted text.
            _sqlStr = ConvertSQL(_sqlStr);
            // -999 stays in RecNum when no total row count is requested.
            int recNum = -999;
            if (_isGetRows)
            {
                recNum = GetRecNum(_sqlStr, _parameters, _conn, _trans, _fromTag);
            }
            // Page indexes start at 0. SQLite evaluates the offset expression itself: index 2 with
            // size 20 gives "limit 20 offset 2*20", which skips 40 rows and returns rows 41 to 60.
            string sql = _sqlStr + string.Format(" limit {0} offset {1}*{0}", _pageSize, _startPageIndex);
            PaginationData result = new PaginationData();
            bool wasOpen = true;
            // With a transaction, its connection is used and is neither opened nor closed here,
            // because wasOpen stays true. Without one, the given connection is opened only if it
            // is closed.
            if (_trans != null)
            {
                _conn = _trans.Connection;
            }
            else if (_conn.State == ConnectionState.Closed)
            {
                _conn.Open();
                wasOpen = false;
            }
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(sql, _conn);
            // Maps the adapter's default source table name "Table" to _fillTableName, so the
            // filled table keeps the caller's name.
            adapter.TableMappings.Add("Table", _fillTableName);
            if (_trans != null)
            {
                // A command run on a connection that has an open transaction must be enlisted in
                // that transaction.
                adapter.SelectCommand.Transaction = _trans;
            }
            CopyParameters(adapter.SelectCommand, _parameters);
            try
            {
                try
                {
                    using (DataTable table = new DataTable(_fillTableName))
                    {
                        // The page's rows are filled into a table named _fillTableName. That table
                        // is stored in the result together with the page index, the page size and
                        // the row count.
                        adapter.Fill(table);
                        result.Table = table;
                        result.PageIndex = _startPageIndex;
                        result.PageSize = _pageSize;
                        result.RecNum = recNum;
                    }
                }
                catch (Exception ex)
                {
                    // The wrapped message names "Select()" and includes the final page SQL with
                    // its limit and offset.
                    throw new Exception(string.Format(m_errMessage, "Select()", sql, ex.Message));
                }
            }
            finally
            {
                if (!wasOpen)
                {
                    _conn.Close();
                }
            }
            return result;
        }
        protected static SQLData InsertBatch(DataTable _dtSrc, string _asFieldList, DbConnection _conn, DbTransaction _trans, string _appendCommand, bool _isGetResult)
        {
            // Each field is taken as its first word only, so any alias in _asFieldList does not
            // change the column list of the insert.
            string asList = ConvertTableToAsList(_dtSrc, _asFieldList);
            string[] fields = asList.Split(',');
            DataTable tableStruct;
            if (_trans == null)
            {
                tableStruct = GetTableStruct(_dtSrc.TableName, _conn);
            }
            else
            {
                tableStruct = GetTableStruct(_dtSrc.TableName, _trans);
            }
            // Renames source columns that differ only in case to the structure's spelling, as
            // UpdateBatch does, so the merge below lines them up by name.
            foreach (DataColumn column in tableStruct.Columns)
            {
                if (_dtSrc.Columns.Contains(column.ColumnName))
                {
                    _dtSrc.Columns[column.ColumnName].ColumnName = column.ColumnName;
                }
            }
            // Merge adds to the caller's own _dtSrc any structure columns it lacks, which changes
            // that table in place. The table parameter then carries all of the target's columns.
            _dtSrc.Merge(tableStruct);
            StringBuilder fieldList = new StringBuilder("");
            for (int i = 0; i < fields.Length; i++)
            {
                string field = fields[i].Trim();
                string[] parts = field.Split(' ');
                string fieldName = parts[0].Trim();
                DataColumn column = tableStruct.Columns[fieldName];
                // Auto-increment columns are left out of both the insert list and the select list,
                // so the database generates their values.
                if (!column.AutoIncrement) fieldList = fieldList.Append(",[" + fieldName + "]");
            }
            string typeShortName = tableStruct.TableName.Substring(tableStruct.TableName.IndexOf(".") + 1);
            string fieldStr = fieldList.ToString().Substring(1);
            string selectStr = string.Format("SELECT {0} FROM @{1}", fieldStr, typeShortName);
            // For dbo.Orders with fields Name and Qty this gives "INSERT INTO dbo.Orders
            // ([Name],[Qty]) SELECT [Name],[Qty] FROM @Orders".
            string sql = string.Format("INSERT INTO {0} ({1}) {2}", tableStruct.TableName, fieldStr, selectStr);
            // A trailing command takes priority over the echo of the parameter table. With "SELECT
            // @@IDENTITY" and _isGetResult true, the result holds the last identity value
            // generated on that connection.
            if (!string.IsNullOrEmpty(_appendCommand))
            {
                sql = sql + ";" + _appendCommand;
            }
            else
            {
                if (_isGetResult) sql = sql + ";select * from @" + typeShortName;
            }
            List<DbParameter> parameters = new List<DbParameter>();
            // The table-valued parameter is built the same way as in UpdateBatch: it is
            // Structured, and its TypeName must name a table type registered under the table's
            // schema-qualified name.
            SqlParameter tableParameter = new SqlParameter("@" + typeShortName, _dtSrc);
            tableParameter.SqlDbType = SqlDbType.Structured;
            tableParameter.TypeName = tableStruct.TableName;
            parameters.Add(tableParameter);
            SQLData result = new SQLData();
            bool wasOpen = true;
            try
            {
                try
                {
                    // Opens only a closed connection that was passed in. In the transaction-only
                    // path, _conn is null and the transaction's connection is used as it is.
                    if (_conn != null && _conn.State == ConnectionState.Closed)
                    {
                        _conn.Open();
                        wasOpen = false;
                    }
                    if (_trans == null)
                    {
                        if (_isGetResult)
                        {
                            result = Select(sql, parameters, _conn);
                        }
                        else
                        {
                            result = Execute(sql, parameters, _conn);
                        }
                    }
                    else
                    {
                        if (_isGetResult)
                        {
                            result = Select(sql, parameters, _trans);
                        }
                        else
                        {
                            result = Execute(sql, parameters, _trans);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are reported under the name "Insert()" together with the generated
                    // SQL and the original message.
                    throw new Exception(string.Format(m_errMessage, "Insert()", sql, ex.Message));
                }
            }
            finally
            {
                if (_conn != null && !wasOpen) _conn.Close();
                tableStruct.Dispose();
            }
            return result;
        }
        private static string m_killConnSQL = "create proc customer_stopConnections   \r\n@dbname varchar(200) --要关闭进程的数据库名   \r\nas \r\ndeclare @programName nvarchar(200),   \r\n@spid nvarchar(20)   \r\ndeclare cDblogin cursor for   \r\nselect cast(spid as varchar(20)) AS spid from master..sysprocesses where dbid=db_id(@dbname)   \r\nopen cDblogin  \r\nfetch next from cDblogin into  @spid   \r\nwhile @@fetch_status=0   \r\nbegin      \r\n--防止自己终止自己的进程    \r\n--否则会报错不能用KILL 来终止您自己的进程。     \r\nIF @spid <> @@SPID  \r\n   exec( 'KILL   '+@spid)   \r\nfetch next from cDblogin into @spid   \r\nend       \r\nclose cDblogin   \r\ndeallocate cDblogin";
        /// <summary>
        /// Counts the rows in master..sysprocesses that have a spid greater than 50 and whose
        /// database name equals {0}, the quote-escaped database name.
        /// </summary>
        private static string m_connectionedProcessSQL = "select  COUNT(*) from  master..sysprocesses where spid>50 and db_name(dbid)='{0}'";
    }
}
