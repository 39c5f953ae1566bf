/*
 * Tests ComEntitySQLite against a throwaway SQLite file. Each test instance builds the Item and
 * Node tables and five items, and Dispose deletes the file. The tests cover query results and the
 * Value shortcut, paging with totals, identity and tree-row inserts, and the statements that
 * UpdateBatch and batch insert report when they fail. They also check whether each helper leaves
 * the connection in the state it found it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Microsoft.Common;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Reaches the shared insert logic of ComEntityBase on SQLite, whose identity command is
    /// last_insert_rowid() rather than @@IDENTITY.
    /// </summary>
    public class SQLiteEntity : ComEntitySQLite
    {
        /// <summary>
        /// Appended after the insert so that the call's Value is the new row id, which is 6 after
        /// the five seeded items.
        /// </summary>
        public const string IDENTITY = "SELECT last_insert_rowid()";

        public static SQLData InsertRow(DataRow _row, string _asFieldsList, DbConnection _conn, string _appendCommand)
        {
            return Insert(_row, _asFieldsList, _conn, null, _appendCommand);
        }

        public static SQLData InsertRows(DataTable _dt, DbConnection _conn)
        {
            return InsertBatch(_dt, null, _conn, null, null, false);
        }

        public static TreeRowData InsertNode(DataRow _row, string _refreshWhere, DbTransaction _trans)
        {
            // Id, Title, ParentId, Sort and Tip map the row onto the TreeRowData fields checked in
            // the tree test, with "node" as its type.
            return InsertTreeRow<Node>(_row, null, "Id", "Title", "ParentId", "Sort", "Tip", "node", null, null, null, null, null, _refreshWhere, _trans, IDENTITY);
        }

        public static TreeRowData InsertNodeNoParent(DataRow _row, DbTransaction _trans)
        {
            // Has no parent column, so the returned ParentId stays null.
            return InsertTreeRowNoParent<Node>(_row, null, "Id", "Title", "Sort", "Tip", "node", null, null, null, null, null, null, _trans, IDENTITY);
        }
    }

    public class ComEntitySQLiteTests : IDisposable
    {
        /// <summary>
        /// Uses a new file per instance, and xUnit builds one instance per test, so tests share no
        /// data.
        /// </summary>
        readonly string _file = Path.Combine(Path.GetTempPath(), "common-" + Guid.NewGuid().ToString("N") + ".db");
        readonly SQLiteConnection _conn;

        public ComEntitySQLiteTests()
        {
            _conn = new SQLiteConnection("Data Source=" + _file);
            ComEntitySQLite.Execute("CREATE TABLE Item(Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Price REAL)", _conn);
            ComEntitySQLite.Execute("CREATE TABLE Node(Id INTEGER PRIMARY KEY AUTOINCREMENT, Title TEXT, ParentId INTEGER, Sort INTEGER, Tip TEXT)", _conn);
            // Seeds item1 to item5 with ids 1 to 5 and prices 1.5, 3.0, 4.5, 6.0 and 7.5; the
            // counts below depend on these.
            for (int i = 1; i <= 5; i++)
            {
                ComEntitySQLite.Execute("INSERT INTO Item(Name, Price) VALUES (@name, @price)",
                    new List<DbParameter> { new SQLiteParameter("@name", "item" + i), new SQLiteParameter("@price", i * 1.5) }, _conn);
            }
        }

        public void Dispose()
        {
            _conn.Dispose();
            // Pooled connections can still hold the file, so the pools are cleared before it is
            // deleted.
            SQLiteConnection.ClearAllPools();
            File.Delete(_file);
        }

        static List<DbParameter> Params(string _name, object _value)
        {
            return new List<DbParameter> { new SQLiteParameter(_name, _value) };
        }

        [Fact]
        public void QueriesOnAConnectionOrATransaction()
        {
            SQLData all = ComEntitySQLite.Select("select * from Item order by Id;", _conn, "Items");
            Assert.Equal(5, all.Table.Rows.Count);
            Assert.Equal("Items", all.Table.TableName);
            // Value is the first cell of the first row, here Id 1. The helper opens the closed
            // connection and closes it again.
            Assert.Equal(1L, all.Value);
            Assert.Equal(ConnectionState.Closed, _conn.State);

            // Only item5 costs more than 6.0. With no row at all, Value is null.
            SQLData one = ComEntitySQLite.Select("select Name from Item where Price > @min order by Id", Params("@min", 6.0), _conn);
            Assert.Equal("item5", one.Value);
            Assert.Null(ComEntitySQLite.Select("select Name from Item where Id = 99", _conn).Value);

            // With a transaction, the caller's open connection is used and left open. Execute
            // gives 1 for the one deleted row, and the row is back after rollback.
            _conn.Open();
            using (SQLiteTransaction trans = _conn.BeginTransaction())
            {
                Assert.Equal(1, ComEntitySQLite.Execute("DELETE FROM Item WHERE Id = 1", trans).Value);
                Assert.Equal(4L, ComEntitySQLite.Select("select count(*) from Item", trans).Value);
                Assert.Equal(1L, ComEntitySQLite.Select("select count(*) from Item where Id = @id", Params("@id", 2), trans, "T").Value);
                trans.Rollback();
            }
            Assert.Equal(ConnectionState.Open, _conn.State);
            Assert.Equal(5L, ComEntitySQLite.Select("select count(*) from Item", _conn).Value);
            _conn.Close();

            // The two statements fill two tables, named in order from the comma list, and Table is
            // the first of them. Three items cost more than 3.0.
            SQLData tables = ComEntitySQLite.SelectTables("select * from Item; select count(*) as Total from Item where Price > @min",
                Params("@min", 3.0), _conn, "Items,Total");
            Assert.Equal(new[] { "Items", "Total" }, tables.DataSet.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal(3L, tables.DataSet.Tables["Total"].Rows[0][0]);
            Assert.Same(tables.DataSet.Tables[0], tables.Table);
        }

        [Fact]
        public void QueryOnAMissingTableNamesTheSql()
        {
            // A failure is rethrown as a plain Exception that carries both the SQL and SQLite's
            // own text, and the connection is closed again.
            Exception ex = Assert.Throws<Exception>(() => ComEntitySQLite.Select("select * from Missing", _conn));
            Assert.Contains("select * from Missing", ex.Message);
            Assert.Contains("no such table", ex.Message);
            Assert.Equal(ConnectionState.Closed, _conn.State);
        }

        [Fact]
        public void PagesAQueryWithItsTotal()
        {
            // PageIndex is zero-based. Four items cost more than 2.0 (ids 2 to 5), so page 1 of
            // size 2 holds ids 4 and 5, and RecNum counts all four.
            PaginationData page = ComEntitySQLite.SQLiteSelect("select Id from Item where Price > @min order by Id;", Params("@min", 2.0), 1, 2, true, _conn);
            Assert.Equal(new object[] { 4L, 5L }, page.Table.Rows.Cast<DataRow>().Select(r => r[0]));
            Assert.Equal(4, page.RecNum);
            Assert.Equal(1, page.PageIndex);
            Assert.Equal(2, page.PageSize);

            // When no total is asked for, RecNum is -999.
            PaginationData first = ComEntitySQLite.SelectPage("select Id, Name from Item order by Id", null, 0, 3, false, "Items", _conn, null, null);
            Assert.Equal(3, first.Table.Rows.Count);
            Assert.Equal("Items", first.Table.TableName);
            Assert.Equal(-999, first.RecNum);

            _conn.Open();
            using (SQLiteTransaction trans = _conn.BeginTransaction())
            {
                PaginationData tagged = ComEntitySQLite.SelectPage("select Id from Item where Id > 1", null, 0, 10, true, "T", null, trans, "from");
                Assert.Equal(4, tagged.RecNum);
                Assert.Equal(4, tagged.Table.Rows.Count);
            }
            Assert.Equal(ConnectionState.Open, _conn.State);
        }

        [Fact]
        public void InsertsARowAndReturnsItsIdentity()
        {
            // GetTableStruct marks Id as autoincrement, so a row with a null Id can be inserted.
            DataTable dt = ComEntitySQLite.GetTableStruct("Item", _conn);
            Assert.True(dt.Columns["Id"].AutoIncrement);
            dt.Rows.Add(null, "new", 9.5);
            SQLData inserted = SQLiteEntity.InsertRow(dt.Rows[0], null, _conn, SQLiteEntity.IDENTITY);
            Assert.Equal(6L, inserted.Value);

            DataTable src = new DataTable("Item");
            src.Columns.Add("N");
            src.Columns.Add("Price", typeof(double));
            src.Rows.Add("aliased", 2.0);
            // The field list "Name N,Price" writes source column N into table column Name. Without
            // an identity command, Value is 1 for the one row.
            Assert.Equal(1, SQLiteEntity.InsertRow(src.Rows[0], "Name N,Price", _conn, null).Value);
            DataTable rows = ComEntitySQLite.Select("select Id, Name, Price from Item where Id > 5 order by Id", _conn).Table;
            Assert.Equal(new object[] { 6L, "new", 9.5 }, rows.Rows[0].ItemArray);
            Assert.Equal(new object[] { 7L, "aliased", 2.0 }, rows.Rows[1].ItemArray);
        }

        [Fact]
        public void InsertsTreeRowsAndReadsThemBack()
        {
            DataTable dt = new DataTable("Node");
            dt.Columns.Add("Title");
            dt.Columns.Add("ParentId", typeof(int));
            dt.Columns.Add("Sort", typeof(int));
            dt.Rows.Add("Leaf", 1, 3);
            dt.Rows.Add("Root", 0, 1);
            _conn.Open();
            using (SQLiteTransaction trans = _conn.BeginTransaction())
            {
                // Leaf is inserted first and gets id 1; its ParentId 1 becomes the string "1" and
                // its Sort 3 becomes Idx.
                TreeRowData leaf = SQLiteEntity.InsertNode(dt.Rows[0], "Title is not null", trans);
                Assert.Equal("1", leaf.Id);
                Assert.Equal("Leaf", leaf.Text);
                Assert.Equal("1", leaf.ParentId);
                Assert.Equal(3, leaf.Idx);
                Assert.Equal("node", leaf.Type);
                Assert.Equal("Leaf", Assert.IsType<Node>(leaf.Source).Title);

                TreeRowData root = SQLiteEntity.InsertNodeNoParent(dt.Rows[1], trans);
                Assert.Equal("2", root.Id);
                Assert.Null(root.ParentId);
                // A refresh filter that matches nothing makes the insert throw after its row is
                // written, which is why three nodes remain after commit.
                Assert.Throws<IndexOutOfRangeException>(() => SQLiteEntity.InsertNode(dt.Rows[1], "1=0", trans));
                trans.Commit();
            }
            Assert.Equal(3L, ComEntitySQLite.Select("select count(*) from Node", _conn).Value);
            _conn.Close();
        }

        [Fact]
        public void UpdateBatchNeedsAWhereAndReportsItsStatement()
        {
            DataTable dt = new DataTable("Item");
            dt.Columns.Add("id", typeof(long));
            dt.Columns.Add("Name");
            dt.Rows.Add(1L, "renamed");
            // An empty where is refused with this exact message, not with a wrapped SQL error.
            Exception empty = Assert.Throws<Exception>(() => ComEntitySQLite.UpdateBatch(dt, "", _conn, false));
            Assert.Equal("where must be provide!", empty.Message);

            // The update is built as UPDATE ... FROM over a table variable, which fails on SQLite,
            // so the test checks the statement carried in the error. "db." becomes the table name,
            // the field list limits SET, and true appends a select of the table variable.
            Exception ex = Assert.Throws<Exception>(() => ComEntitySQLite.UpdateBatch(dt, "Name", "db.Id=tb.Id", _conn, true));
            Assert.Contains("UpdateBatch()", ex.Message);
            Assert.Contains("Update Item SET Item.[Name]=tb.[Name] FROM (SELECT [Name] FROM @Item) tb WHERE Item.Id=tb.Id;select * from @Item", ex.Message);
            Assert.Equal(ConnectionState.Closed, _conn.State);
            // Id is selected for the join but left out of SET, and "Name N" sets Name from column
            // N.
            ex = Assert.Throws<Exception>(() => ComEntitySQLite.UpdateBatch(dt, "Id,Name N", "db.Id=tb.Id", _conn, false));
            Assert.Contains("Update Item SET Item.[Name]=tb.[N] FROM (SELECT [Id],[Name] [N] FROM @Item) tb WHERE Item.Id=tb.Id", ex.Message);

            // The table's NOT NULL column and key are not required of the caller's rows.
            ComEntitySQLite.Execute("CREATE TABLE Product(Id INTEGER PRIMARY KEY AUTOINCREMENT, Code TEXT NOT NULL, Title TEXT, Price REAL)", _conn);
            DataTable update = new DataTable("Product");
            update.Columns.Add("Id", typeof(long));
            update.Columns.Add("Title");
            update.Columns.Add("Price", typeof(double));
            update.Rows.Add(1L, "Pear", 2.5);
            // With no field list, every column except the key Id is set.
            ex = Assert.Throws<Exception>(() => ComEntitySQLite.UpdateBatch(update, "db.Id=tb.Id", _conn, false));
            Assert.StartsWith("UpdateBatch() failed", ex.Message);
            Assert.Contains("Update Product SET Product.[Title]=tb.[Title],Product.[Price]=tb.[Price] FROM (SELECT [Id],[Title],[Price] FROM @Product) tb WHERE Product.Id=tb.Id", ex.Message);

            DataTable insert = new DataTable("Product");
            insert.Columns.Add("Code");
            insert.Columns.Add("Title");
            insert.Columns.Add("Price", typeof(double));
            insert.Rows.Add("P1", "Pear", 2.5);
            // The batch insert is built the same way, as INSERT ... SELECT from a table variable.
            ex = Assert.Throws<Exception>(() => SQLiteEntity.InsertRows(insert, _conn));
            Assert.StartsWith("Insert() failed", ex.Message);
            Assert.Contains("INSERT INTO Product ([Code],[Title],[Price]) SELECT [Code],[Title],[Price] FROM @Product", ex.Message);
        }

        [Fact]
        public void TestConnectionReportsWhetherItOpened()
        {
            // An empty string means the connection opened. A failure comes back as a message, not
            // as an exception.
            Assert.Equal("", ComEntitySQLite.TestConnection("Data Source=" + _file, "sqlite"));
            // Nothing is expected to answer at this address, and the 2-second timeout keeps the
            // failed attempt short.
            string message = ComEntitySQLite.TestConnection("Data Source=127.0.0.1,1;Connect Timeout=2;User ID=sa;Password=x");
            Assert.NotEqual("", message);
        }
    }
}
