/*
 * Static database helpers that share one execution path. Every query and statement goes through
 * Run, which picks the connection (the transaction's when one is given), attaches parameters,
 * opens the connection only if it was closed, closes only what it opened, and rethrows errors with
 * the method name and SQL. Queries go through Fill, which uses the connection's own provider
 * adapter and always yields at least one table. CreateResult then packs the table, data set and
 * first cell into SQLData. Insert builds a parameterized INSERT from a DataRow, skipping
 * auto-increment columns found by GetTableStruct, and InsertTreeRow reads the new record back by
 * key.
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
    /// 数据库访问基类。所有方法都基于 DbConnection、DbTransaction、DbCommand 与连接自身提供程序的
    /// 适配器，同一代码适用于 SqlConnection 与 SQLiteConnection。可能打开连接的方法只在连接关闭时
    /// 打开它，并只关闭自己打开的连接；传入事务时使用事务的连接，不改变其状态。
    /// </summary>
    public class ComEntityBase
    {
        /// <summary>
        /// 错误信息格式：{0} 方法名，{1} SQL语句，{2} 错误信息
        /// </summary>
        protected const string m_errMessage = "{0} failed.\r\nSQL: {1}\r\nError: {2}";

        #region 查询--------------------------------------------------------
        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="_sqlStr">SQL语句</param>
        /// <param name="_conn">数据库连接对象</param>
        /// <param name="_isConvertSQL">是否转换SQL语句</param>
        /// <returns></returns>
        public static SQLData Select(string _sqlStr, DbConnection _conn, bool _isConvertSQL)
        {
            // No parameters, transaction or table name are passed, so only the connection is used
            // and the first table keeps the adapter's default name.
            return Select(_sqlStr, null, _conn, null, null, _isConvertSQL);
        }

        /// <summary>
        /// 查询方法，返回结果表与第一行第一列的值
        /// </summary>
        /// <param name="_sqlStr">SQL语句</param>
        /// <param name="_parameters">参数</param>
        /// <param name="_conn">数据库连接对象（为 null 时用事务的连接）</param>
        /// <param name="_trans">數據庫事務對象</param>
        /// <param name="_fillTableName">填充table名称</param>
        /// <param name="_isConvertSQL">是否转换SQL语句</param>
        /// <returns></returns>
        public static SQLData Select(string _sqlStr, List<DbParameter> _parameters, DbConnection _conn, DbTransaction _trans, string _fillTableName, bool _isConvertSQL)
        {
            // Conversion only strips surrounding whitespace and trailing semicolons; parameters
            // are bound by name whether or not it runs.
            if (_isConvertSQL) _sqlStr = ConvertSQL(_sqlStr);
            DataSet _ds = Fill("Select()", _sqlStr, _parameters, _conn, _trans, false);
            // Fill always leaves at least one table, so Tables[0] exists here even when the
            // statement returns no result set.
            if (!string.IsNullOrEmpty(_fillTableName)) _ds.Tables[0].TableName = _fillTableName;
            return CreateResult(_ds);
        }

        /// <summary>
        /// 查询多个表，填充表名用逗号隔开，按顺序命名各结果集
        /// </summary>
        /// <param name="_sqlStr">SQL语句</param>
        /// <param name="_parameters">参数</param>
        /// <param name="_conn">数据库连接对象</param>
        /// <param name="_tableNames">填充表名</param>
        /// <param name="_isConvertSQL">是否转换SQL语句</param>
        /// <returns></returns>
        public static SQLData SelectTables(string _sqlStr, List<DbParameter> _parameters, DbConnection _conn, string _tableNames, bool _isConvertSQL)
        {
            if (_isConvertSQL) _sqlStr = ConvertSQL(_sqlStr);
            DataSet _ds = Fill("SelectTables()", _sqlStr, _parameters, _conn, null, false);
            // Names map to result sets by position: "A, ,C" names table 0 A, leaves table 1 with
            // its default name and names table 2 C. Names beyond the number of result sets are
            // ignored, and a null list leaves every name unchanged.
            string[] _asName = (_tableNames ?? "").Split(',');
            for (int i = 0; i < _asName.Length && i < _ds.Tables.Count; i++)
            {
                if (_asName[i].Trim() != "") _ds.Tables[i].TableName = _asName[i].Trim();
            }
            return CreateResult(_ds);
        }

        /// <summary>
        /// 获取表结构（空表，含列、类型与自增列，不含主键、非空、唯一、只读与长度约束）
        /// </summary>
        public static DataTable GetTableStruct(string _tableName, DbConnection _conn)
        {
            return GetTableStruct(_tableName, _conn, null);
        }

        /// <summary>
        /// 获取表结构（空表，含列、类型与自增列，不含主键、非空、唯一、只读与长度约束）
        /// </summary>
        public static DataTable GetTableStruct(string _tableName, DbTransaction _trans)
        {
            return GetTableStruct(_tableName, null, _trans);
        }

        private static DataTable GetTableStruct(string _tableName, DbConnection _conn, DbTransaction _trans)
        {
            // The always-false condition returns no rows, so only the column layout is read.
            string _sql = "SELECT * FROM " + _tableName + " WHERE 1=0";
            // A schema-only fill with source mapping brings in the table's keys, constraints and
            // auto-increment flags; Insert relies on the AutoIncrement flag kept here.
            DataTable _dt = Fill("GetTableStruct()", _sql, null, _conn, _trans, true).Tables[0];
            _dt.TableName = _tableName;
            // Constraints and column limits are dropped so callers can fill rows with partial,
            // null or long values without DataTable validation errors.
            _dt.Constraints.Clear();
            foreach (DataColumn _c in _dt.Columns)
            {
                _c.AllowDBNull = true;
                _c.ReadOnly = false;
                _c.MaxLength = -1;
            }
            return _dt;
        }

        /// <summary>
        /// 获取查询的记录数。指定 _fromTag 时，统计语句为 SELECT COUNT(*) 加上从该标记开始的语句
        /// </summary>
        protected static int GetRecNum(string _sqlStr, List<DbParameter> _parameters, DbConnection _conn, DbTransaction _trans, string _fromTag)
        {
            // Example: with _fromTag "FROM" and "SELECT a,b FROM T WHERE x=1", the count becomes
            // "SELECT COUNT(*) FROM T WHERE x=1". Without a tag, the whole query is wrapped as
            // derived table t. The tag is located at its first occurrence.
            string _sql = string.IsNullOrEmpty(_fromTag)
                ? "SELECT COUNT(*) FROM (" + _sqlStr + ") t"
                : "SELECT COUNT(*) " + _sqlStr.Substring(_sqlStr.IndexOf(_fromTag));
            // The count is the first cell of the single result row, which CreateResult exposes as
            // Value; the original query's parameters are passed along.
            return Convert.ToInt32(Select(_sql, _parameters, _conn, _trans, null, false).Value);
        }
        #endregion

        #region 执行--------------------------------------------------------
        public static SQLData Execute(string _sqlStr, DbConnection _conn)
        {
            return Execute(_sqlStr, null, _conn, null);
        }

        public static SQLData Execute(string _sqlStr, DbTransaction _trans)
        {
            return Execute(_sqlStr, null, null, _trans);
        }

        public static SQLData Execute(string _sqlStr, List<DbParameter> _parameters, DbConnection _conn)
        {
            return Execute(_sqlStr, _parameters, _conn, null);
        }

        public static SQLData Execute(string _sqlStr, List<DbParameter> _parameters, DbTransaction _trans)
        {
            return Execute(_sqlStr, _parameters, null, _trans);
        }

        /// <summary>
        /// 执行方法，Value 为影响的行数
        /// </summary>
        private static SQLData Execute(string _sqlStr, List<DbParameter> _parameters, DbConnection _conn, DbTransaction _trans)
        {
            SQLData _result = new SQLData();
            // Only Value is set, to the affected-row count from ExecuteNonQuery; Table and DataSet
            // stay null.
            _result.Value = Run("Execute()", _sqlStr, _parameters, _conn, _trans, _command => _command.ExecuteNonQuery());
            return _result;
        }
        #endregion

        #region 新增--------------------------------------------------------
        /// <summary>
        /// 新增一行到 _row.Table.TableName 表，自增列不写入，值用参数传递。
        /// 指定 _appendCommand（如 "SELECT @@IDENTITY"）时与插入语句一起查询，Value 为其结果
        /// </summary>
        /// <param name="_row">数据行</param>
        /// <param name="_asFieldsList">字段列表，每项为 "列名" 或 "列名 别名"，别名为数据行的列名</param>
        protected static SQLData Insert(DataRow _row, string _asFieldsList, DbConnection _conn, DbTransaction _trans, string _appendCommand)
        {
            // The row's table name is both the insert target and the name used to read the
            // structure, so it must match a database table.
            string _tableName = _row.Table.TableName;
            DataTable _tableStruct = GetTableStruct(_tableName, _conn, _trans);
            DbCommand _command = CreateCommand("", _conn, _trans);
            // Each entry is "column" or "column alias". For "Name N", the value comes from row
            // column N and is written to [Name]; for a bare "Name", both are the same.
            string[] _fields = ConvertTableToAsList(_row.Table, _asFieldsList).Split(',');
            StringBuilder _fieldList = new StringBuilder();
            StringBuilder _valueList = new StringBuilder();
            List<DbParameter> _parameters = new List<DbParameter>();
            foreach (string _f in _fields)
            {
                string[] _parts = _f.Trim().Split(' ');
                string _fieldName = _parts[0].Trim();
                // Taking the last space-separated part as the alias lets a bare name serve as its
                // own alias.
                string _asName = _parts[_parts.Length - 1];
                DataColumn _column = _tableStruct.Columns[_fieldName];
                // Fields not found in the database structure are still inserted; only known
                // auto-increment columns are skipped, so the database assigns their values.
                if (_column != null && _column.AutoIncrement) continue;
                DbParameter _p = _command.CreateParameter();
                // Parameters are numbered by how many were already added, giving @p0, @p1 and so
                // on with no gaps even when columns are skipped.
                _p.ParameterName = "@p" + _parameters.Count;
                _p.Value = _row[_asName];
                _parameters.Add(_p);
                _fieldList.Append(",[" + _fieldName + "]");
                _valueList.Append("," + _p.ParameterName);
            }
            _tableStruct.Dispose();
            // Substring(1) drops the leading comma that each Append adds before a field or
            // parameter.
            string _sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", _tableName, _fieldList.ToString().Substring(1), _valueList.ToString().Substring(1));
            if (string.IsNullOrEmpty(_appendCommand))
            {
                return Execute(_sql, _parameters, _conn, _trans);
            }
            // With an append command, both statements run in one batch through the query path.
            // Value is then the first cell of the first result set the adapter fills, such as the
            // new identity.
            return Select(_sql + ";" + _appendCommand, _parameters, _conn, _trans, null, false);
        }

        /// <summary>
        /// 新增树节点数据行，读回新记录并转换为树行对象
        /// </summary>
        protected static TreeRowData InsertTreeRow<S>(DataRow _row, string _asFieldList, string _primaryCN, string _textCN, string _parentCN, string _sortCN, string _tipCN, string _typeCN, string _folderCN, string _checkCN, string _iconExpandedCN, string _iconCollapsedCN, string _statusCN, string _refreshWhere, DbTransaction _trans, string _appendCommand) where S : class, new()
        {
            // The new key comes from Insert's Value, so _appendCommand must select that key;
            // without it, Value is the affected-row count. A null connection makes every step use
            // the transaction's connection.
            object _id = Insert(_row, _asFieldList, null, _trans, _appendCommand).Value;
            string _sql = string.Format("SELECT * FROM {0} WHERE [{1}]=@{1}", _row.Table.TableName, _primaryCN);
            if (!string.IsNullOrEmpty(_refreshWhere)) _sql += " AND (" + _refreshWhere + ")";
            // This command only serves to create a parameter of the connection's provider type;
            // its own text is never run.
            DbCommand _command = CreateCommand(_sql, null, _trans);
            DbParameter _p = _command.CreateParameter();
            _p.ParameterName = "@" + _primaryCN;
            _p.Value = _id;
            // Rows[0] below requires the inserted record to be found with the key and the
            // _refreshWhere filter.
            DataTable _dt = Select(_sql, new List<DbParameter> { _p }, null, _trans, null, false).Table;
            S _s = new S();
            foreach (DataColumn _c in _dt.Columns)
            {
                // Each result column is copied onto the matching property of a new S before
                // conversion to a tree row.
                Entity.SetProperty(_s, _c.ColumnName, _dt.Rows[0][_c]);
            }
            return Entity.ConvertDataToTreeRow<S>(_s, _typeCN, _primaryCN, _textCN, _parentCN, _tipCN, _sortCN, _folderCN, _checkCN, _iconExpandedCN, _iconCollapsedCN, _statusCN, true);
        }

        /// <summary>
        /// 新增无父节点的树节点数据行
        /// </summary>
        protected static TreeRowData InsertTreeRowNoParent<S>(DataRow _row, string _asFieldList, string _primaryCN, string _textCN, string _sortCN, string _tipCN, string _typeCN, string _folderCN, string _checkCN, string _iconExpandedCN, string _iconCollapsedCN, string _statusCN, string _refreshWhere, DbTransaction _trans, string _appendCommand) where S : class, new()
        {
            // Passes null as the parent column name and forwards every other argument unchanged.
            return InsertTreeRow<S>(_row, _asFieldList, _primaryCN, _textCN, null, _sortCN, _tipCN, _typeCN, _folderCN, _checkCN, _iconExpandedCN, _iconCollapsedCN, _statusCN, _refreshWhere, _trans, _appendCommand);
        }
        #endregion

        #region 辅助方法--------------------------------------------------------
        /// <summary>
        /// 字段列表：给定时为 _asFieldList，否则为表的列名以逗号连接
        /// </summary>
        protected static string ConvertTableToAsList(DataTable _dt, string _asFieldList)
        {
            // An empty string is treated like null and falls back to every column of the row's
            // table.
            if (!string.IsNullOrEmpty(_asFieldList)) return _asFieldList;
            List<string> _names = new List<string>();
            foreach (DataColumn _c in _dt.Columns) _names.Add(_c.ColumnName);
            return string.Join(",", _names.ToArray());
        }

        /// <summary>
        /// 创建连接（为 null 时用事务的连接）的命令对象
        /// </summary>
        protected static DbCommand CreateCommand(string _sqlStr, DbConnection _conn, DbTransaction _trans)
        {
            // A null connection requires a transaction; the command is always bound to _trans,
            // which may itself be null.
            if (_conn == null) _conn = _trans.Connection;
            DbCommand _command = _conn.CreateCommand();
            _command.CommandText = _sqlStr;
            _command.Transaction = _trans;
            return _command;
        }

        /// <summary>
        /// 将参数加入命令，参数列表为 null 时不加
        /// </summary>
        protected static void CopyParameters(DbCommand _command, List<DbParameter> _parameters)
        {
            if (_parameters == null) return;
            // Parameters are added in list order; their names must match the placeholders in the
            // SQL text.
            foreach (DbParameter _p in _parameters) _command.Parameters.Add(_p);
        }

        /// <summary>
        /// 转换SQL语句：去掉首尾空白与结尾的分号，以便追加子句或嵌套
        /// </summary>
        public static string ConvertSQL(string _sqlStr)
        {
            // Example: "  SELECT 1 ;; " becomes "SELECT 1", so the text can be wrapped in
            // parentheses or followed by another statement.
            return _sqlStr.Trim().TrimEnd(';', ' ', '\t', '\r', '\n');
        }

        /// <summary>
        /// 测试连接，成功返回空串，失败返回错误信息
        /// </summary>
        /// <param name="_connStr">连接字符串</param>
        /// <param name="_dbType">数据库类型：sqlServer 或 sqlite</param>
        public static string TestConnection(string _connStr, string _dbType)
        {
            try
            {
                // Only the exact lowercase value "sqlite" selects SQLite; any other value,
                // including null, uses SQL Server.
                using (DbConnection _conn = _dbType == "sqlite" ? (DbConnection)new SQLiteConnection(_connStr) : new SqlConnection(_connStr))
                {
                    _conn.Open();
                    _conn.Close();
                }
                return "";
            }
            catch (Exception ex)
            {
                // Failures are reported through the returned message instead of being thrown.
                return ex.Message;
            }
        }

        /// <summary>
        /// 用连接自身提供程序的适配器填充数据集；_isSchemaOnly 时只填充表结构
        /// </summary>
        private static DataSet Fill(string _method, string _sqlStr, List<DbParameter> _parameters, DbConnection _conn, DbTransaction _trans, bool _isSchemaOnly)
        {
            DataSet _ds = new DataSet();
            Run(_method, _sqlStr, _parameters, _conn, _trans, _command =>
            {
                // The factory is found from the command's connection, so the adapter matches
                // whichever provider that connection uses.
                DbDataAdapter _adapter = DbProviderFactories.GetFactory(_command.Connection).CreateDataAdapter();
                _adapter.SelectCommand = _command;
                if (_isSchemaOnly) _adapter.FillSchema(_ds, SchemaType.Source);
                else _adapter.Fill(_ds);
                // The lambda returns null because Fill's result is the data set captured from the
                // enclosing method.
                return null;
            });
            // A statement with no result set leaves the data set empty; the added blank table lets
            // callers always read Tables[0].
            if (_ds.Tables.Count == 0) _ds.Tables.Add(new DataTable());
            return _ds;
        }

        /// <summary>
        /// 在连接（有事务时为事务的连接）上运行命令：连接关闭时打开并在结束后关闭，失败时包装错误信息
        /// </summary>
        private static object Run(string _method, string _sqlStr, List<DbParameter> _parameters, DbConnection _conn, DbTransaction _trans, Func<DbCommand, object> _action)
        {
            // A transaction's connection overrides the one passed in, so commands always run on
            // the connection the transaction belongs to.
            if (_trans != null) _conn = _trans.Connection;
            // Starting as true keeps finally from closing a connection when the failure happens
            // before this call opened it.
            bool _wasOpen = true;
            try
            {
                DbCommand _command = CreateCommand(_sqlStr, _conn, _trans);
                CopyParameters(_command, _parameters);
                // Only a fully closed connection is opened; an already open one, such as a
                // transaction's, is left in the state the caller set.
                if (_conn.State == ConnectionState.Closed)
                {
                    _conn.Open();
                    _wasOpen = false;
                }
                return _action(_command);
            }
            catch (Exception ex)
            {
                // The new exception carries only the method name, the SQL text and the original
                // message.
                throw new Exception(string.Format(m_errMessage, _method, _sqlStr, ex.Message));
            }
            finally
            {
                // Closes only a connection this call opened, after both success and failure.
                if (!_wasOpen) _conn.Close();
            }
        }

        private static SQLData CreateResult(DataSet _ds)
        {
            SQLData _result = new SQLData();
            _result.DataSet = _ds;
            _result.Table = _ds.Tables[0];
            // Value is the first cell, or null when the table has no rows or no columns; for a
            // count query returning 42, Value is 42.
            _result.Value = _result.Table.Rows.Count > 0 && _result.Table.Columns.Count > 0 ? _result.Table.Rows[0][0] : null;
            return _result;
        }
        #endregion
    }
}
