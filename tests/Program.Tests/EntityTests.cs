/*
 * Tests Entity on small order, line, part and node classes. The tests cover reading and writing
 * members by dotted paths with [Member=value] list filters, copying and comparing objects, sorting
 * and moving list items, and joining and flattening master-detail lists. They also cover building
 * tree rows and dictionaries, tracking changes between two lists, and joining member values into
 * strings. Most expected numbers come straight from NewOrder and OrdersWithLines, so changing
 * those builders changes what the tests check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Common;
using Xunit;

namespace Program.Tests
{
    [Serializable] public class Customer { public string Name { get; set; } }
    [Serializable] public class Option { public string Code { get; set; } public string Value { get; set; } }
    [Serializable] public class Part { public string Kind { get; set; } }
    [Serializable]
    public class Line
    {
        public int OrderId { get; set; }
        public string Sku { get; set; }
        public List<Part> Parts { get; set; }
    }
    [Serializable]
    public class Order
    {
        /// <summary>
        /// These are public fields, not properties; the write tests show that Entity sets fields as
        /// well.
        /// </summary>
        public string Memo;
        public decimal Discount;
        public int Id { get; set; }
        public string Name { get; set; }
        public decimal Amount { get; set; }
        public string Status { get; set; }
        public bool Paid { get; set; }
        /// <summary>
        /// CompareObjectValue skips members marked NotCompare, so two orders that differ only in
        /// Note compare equal.
        /// </summary>
        [NotCompare] public string Note { get; set; }
        public Customer Customer { get; set; }
        public List<Option> Options { get; set; }
        public List<Line> Lines { get; set; }
    }
    public class OrderView { public int Id { get; set; } public string Name { get; set; } }
    public class Settings { public string E { get; set; } public string F { get; set; } }
    public class Node
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int ParentId { get; set; }
        public int Sort { get; set; }
        public string Tip { get; set; }
    }
    /// <summary>
    /// ConvertDataToTreeRow reads this static member, giving IsFolder "True" in the tree-row test.
    /// </summary>
    public class FolderNode : Node { public static bool IsFolder { get { return true; } } }

    public class EntityTests
    {
        /// <summary>
        /// Every test order has Amount 1.5, customer Ann, and options E=5 then F=6, which the path
        /// tests look up by Code.
        /// </summary>
        static Order NewOrder(int id = 7, string name = "Alpha")
        {
            return new Order
            {
                Id = id, Name = name, Amount = 1.5M, Customer = new Customer { Name = "Ann" },
                Options = new List<Option> { new Option { Code = "E", Value = "5" }, new Option { Code = "F", Value = "6" } }
            };
        }

        /// <summary>
        /// Order 1 has line A (parts x, y) and line B (part x), and order 2 has line A with no
        /// parts: three lines and three parts in all.
        /// </summary>
        static List<Order> OrdersWithLines()
        {
            Order o1 = NewOrder(1, "A"), o2 = NewOrder(2, "B");
            o1.Lines = new List<Line>
            {
                new Line { OrderId = 1, Sku = "A", Parts = new List<Part> { new Part { Kind = "x" }, new Part { Kind = "y" } } },
                new Line { OrderId = 1, Sku = "B", Parts = new List<Part> { new Part { Kind = "x" } } }
            };
            o2.Lines = new List<Line> { new Line { OrderId = 2, Sku = "A", Parts = new List<Part>() } };
            return new List<Order> { o1, o2 };
        }

        [Fact]
        public void ReadsMembersByNameOrPath()
        {
            Order o = NewOrder();
            Assert.Equal("Ann", Entity.GetProperty(o, "Customer.Name"));
            Assert.Equal("Ann", Entity.GetProperty<string>(o, "Customer.Name"));
            Assert.Equal(7, Entity.GetValue<int>(o, "Id"));
            Assert.Equal(1.5M, Entity.GetValue<decimal>(o, "Amount"));
            // Reading a string as char gives its first character, and a null string gives '\0'.
            Assert.Equal('A', Entity.GetValue<char>(o, "Name"));
            Assert.Equal('\0', Entity.GetValue<char>(o, "Status"));
            Assert.Equal('5', Entity.GetComplexValue<char>(o, "Options[Code=E].Value"));
            DataTable dt = new DataTable();
            dt.Columns.Add("Code");
            DataRow row = dt.NewRow();
            row["Code"] = "X";
            // A DataRow is read by column name in the same way.
            Assert.Equal("X", Entity.GetProperty(row, "Code"));
        }

        [Fact]
        public void ReadingThroughNullOrMissingMembersGivesEmptyValues()
        {
            Order o = new Order();
            Assert.Null(Entity.GetProperty(o, "Customer.Name"));
            Assert.Null(Entity.GetProperty(o, "Missing"));
            Assert.Null(Entity.GetProperty(null, "Id"));
            // Missing links give null from GetProperty but the type's empty value from GetValue:
            // "" for string and 0 for int. Text that is not a whole number still throws.
            Assert.Equal("", Entity.GetValue<string>(o, "Customer.Name"));
            Assert.Equal(0, Entity.GetValue<int>(o, "Customer.Name"));
            Assert.Throws<FormatException>(() => Entity.GetValue<int>(new Order { Name = "12.5" }, "Name"));
        }

        [Fact]
        public void ReadsAndWritesThroughListItemFilter()
        {
            Order o = NewOrder();
            Assert.Equal("5", Entity.GetComplexProperty(o, "Options[Code=E].Value"));
            // Quoting the filter value makes no difference.
            Assert.Equal("5", Entity.GetComplexProperty<string>(o, "Options[Code='E'].Value"));
            Assert.Equal(6, Entity.GetComplexValue<int>(o, "Options[Code=F].Value"));
            Entity.SetComplexProperty(o, "Options[Code=E].Value", "9");
            Assert.Equal("9", o.Options[0].Value);
            Entity.SetComplexProperty(o, "Name", "Beta");
            Assert.Equal("Beta", o.Name);
        }

        [Fact]
        public void FilterMatchingTwoItemsOrInvalidReadsAndWritesNothing()
        {
            Order o = NewOrder();
            o.Options.Add(new Option { Code = "E", Value = "7" });
            // Two options now match Code=E, so the filter reads null and writes nothing. A
            // malformed filter reads "" instead of null.
            Assert.Null(Entity.GetComplexProperty(o, "Options[Code=E].Value"));
            Assert.Equal("", Entity.GetComplexProperty(o, "Options[Code=E=1].Value"));
            Entity.SetComplexProperty(o, "Options[Code=E].Value", "9");
            Assert.Equal(new[] { "5", "6", "7" }, o.Options.Select(x => x.Value));
        }

        [Fact]
        public void WritesMembersWithConversion()
        {
            Order o = NewOrder();
            // Writing converts text to the member's type and drops the fraction, turning 12.7 into
            // 12, whereas reading "12.5" as int throws.
            Entity.SetProperty(o, "Id", "12.7");
            Assert.Equal(12, o.Id);
            // When the last argument is false, an empty string leaves the value as it was. By
            // default it writes the type's empty value, 0.
            Entity.SetProperty(o, "Id", "", false);
            Assert.Equal(12, o.Id);
            Entity.SetProperty(o, "Id", "");
            Assert.Equal(0, o.Id);
            Entity.SetProperty(o, "Customer.Name", "Bob");
            Assert.Equal("Bob", o.Customer.Name);
            // A null written to the string field Memo is stored as "", while a null written to the
            // property Name stays null.
            Entity.SetProperty(o, "Memo", null);
            Assert.Equal("", o.Memo);
            o.Discount = 2.5M;
            Entity.SetProperty(o, "Discount", "");
            Assert.Equal(0M, o.Discount);
            Entity.SetProperty(o, "Name", null);
            Assert.Null(o.Name);
            // Text that cannot become a Customer is ignored, and null makes a bool false.
            Entity.SetProperty(o, "Customer", "not a customer");
            Assert.Equal("Bob", o.Customer.Name);
            Entity.SetProperty(o, "Paid", "True");
            Assert.True(o.Paid);
            Entity.SetProperty(o, "Paid", null);
            Assert.False(o.Paid);

            List<Order> list = new List<Order> { NewOrder(1), NewOrder(2), NewOrder(3) };
            // Sets Status on each item whose Id is in the comma list 1,3.
            Entity.SetListItemValue(list, "Status", "paid", "Id", "1,3");
            Assert.Equal(new[] { "paid", null, "paid" }, list.Select(x => x.Status));
        }

        [Fact]
        public void ReachesOrCreatesTheObjectBehindAPath()
        {
            Order o = NewOrder();
            // No option has Code A, so one is created with that Code, appended as the third item
            // and returned as the parent of Value.
            object parent = Entity.GetPropertyParent(o, "Options[Code=A].Value");
            Option created = Assert.IsType<Option>(parent);
            Assert.Equal("A", created.Code);
            Assert.Same(created, o.Options[2]);
            Assert.Same(o.Options[0], Entity.GetPropertyParent(o, "Options[Code=E].Value"));

            Order empty = new Order();
            // When creation is off, a missing Customer gives null and nothing is built. By default
            // the Customer, or a Lines list holding a new line with Sku A, is created on the order
            // and returned.
            Assert.Null(Entity.GetPropertyParent(empty, "Customer.Name", false));
            Assert.Null(empty.Customer);
            object customer = Entity.GetPropertyParent(empty, "Customer.Name");
            Assert.NotNull(customer);
            Assert.Same(empty.Customer, customer);
            object line = Entity.GetPropertyParent(empty, "Lines[Sku=A].OrderId");
            Assert.Equal("A", Assert.IsType<Line>(line).Sku);
            Assert.Same(line, Assert.Single(empty.Lines));
            Order other = new Order();
            object created2 = Entity.GetPropertyObject(other, "Customer");
            Assert.NotNull(created2);
            Assert.Same(other.Customer, created2);
        }

        [Fact]
        public void CopiesBetweenObjects()
        {
            // CreateObject copies the members that share a name, here Id and Name; RefreshObject
            // does the same into an existing object.
            OrderView view = Entity.CreateObject<Order, OrderView>(NewOrder());
            Assert.Equal(7, view.Id);
            Assert.Equal("Alpha", view.Name);
            Assert.Null(Entity.CreateObject<Order, OrderView>(null));
            Entity.RefreshObject(view, NewOrder(8, "Beta"));
            Assert.Equal("Beta", view.Name);
            // Each option's Code names a member of Settings and its Value is written there, so E
            // gets 5 and F gets 6.
            Settings s = Entity.ConvertOptionListToData<Settings>(null, NewOrder().Options, "Code", "Value");
            Assert.Equal("5", s.E);
            Assert.Equal("6", s.F);
        }

        [Fact]
        public void SortsByRulesAndKeepsInputOrderForTies()
        {
            List<Order> list = new List<Order> { NewOrder(1, "B"), NewOrder(2, "A"), NewOrder(3, "B") };
            // Names B, A, B with ids 1, 2, 3 sort by Name descending, then Id descending, to 3, 1,
            // 2. A new list is returned, so the input keeps its order.
            List<Order> sorted = Entity.Sort(list, "Name desc,Id desc");
            Assert.Equal(new[] { 3, 1, 2 }, sorted.Select(x => x.Id));
            Assert.Equal(new[] { 1, 2, 3 }, list.Select(x => x.Id));
            // With false, the list itself is sorted, and the two B orders keep their input order,
            // 1 before 3.
            Entity.Sort(list, "Name", false);
            Assert.Equal(new[] { 2, 1, 3 }, list.Select(x => x.Id));
            List<Order> numbers = new List<Order> { NewOrder(9), NewOrder(10) };
            // Without a type the ids compare as text, so "10" comes before "9"; with typeof(int)
            // they compare as numbers.
            Assert.Equal(new[] { 10, 9 }, Entity.Sort(numbers, "Id").Select(x => x.Id));
            Assert.Equal(new[] { 9, 10 }, Entity.Sort(numbers, "Id", typeof(int), true).Select(x => x.Id));
            list.Add(NewOrder(4, null));
            // A null Name sorts before every other name.
            Assert.Equal(new[] { 4, 2, 1, 3 }, Entity.Sort(list, "Name").Select(x => x.Id));
        }

        [Fact]
        public void MovesResetsAndRefillsListItems()
        {
            List<Order> list = new List<Order> { NewOrder(1), NewOrder(2), NewOrder(3) };
            // MoveListItem returns the item's new index, or -1 when the item cannot move. Index 0
            // cannot go up; moving index 1 up gives 2,1,3, then moving index 1 down gives 2,3,1.
            Assert.Equal(-1, Entity.MoveListItem(list, 0, "up"));
            Assert.Equal(0, Entity.MoveListItem(list, 1, "up"));
            Assert.Equal(2, Entity.MoveListItem(list, 1, "down"));
            Assert.Equal(new[] { 2, 3, 1 }, list.Select(x => x.Id));

            List<Order> init = list.Select(x => NewOrder(x.Id)).ToList();
            Order replacement = NewOrder(9);
            // Replace puts the item itself into the list and a copy of it into init at the same
            // index. Delete removes from the list only, so init keeps three items.
            Entity.ResetListItem(list, "replace", 1, replacement, init);
            Assert.Same(replacement, list[1]);
            Assert.Equal(9, init[1].Id);
            Assert.NotSame(replacement, init[1]);
            Entity.ResetListItem(list, "delete", 0, null, init);
            Assert.Equal(new[] { 9, 1 }, list.Select(x => x.Id));
            Assert.Equal(new[] { 2, 9, 1 }, init.Select(x => x.Id));

            List<Order> target = new List<Order>();
            // ResetListItems fills target with the items of list. ClearListItems empties a list,
            // given directly or by member name.
            Entity.ResetListItems(target, list);
            Assert.Equal(2, target.Count);
            Assert.Same(list, Entity.ClearListItems(list));
            Assert.Empty(list);
            Order o = NewOrder();
            Entity.ClearListItems(o, "Options");
            Assert.Empty(o.Options);
        }

        [Fact]
        public void JoinsMasterAndDetailLists()
        {
            List<Order> orders = new List<Order> { NewOrder(1, "A"), NewOrder(2, "B"), NewOrder(3, "C") };
            List<Line> lines = new List<Line> { new Line { OrderId = 1, Sku = "A" }, new Line { OrderId = 2, Sku = "B" }, new Line { OrderId = 1, Sku = "A" } };
            // Orders 1, 2 and 3 get the lines whose OrderId matches their Id: two, one and none.
            // An order with no match gets an empty list, not null.
            Entity.JoinPrimaryChild(orders, lines, "Lines", "Id", "OrderId");
            Assert.Equal(new[] { 2, 1, 0 }, orders.Select(x => x.Lines.Count));

            List<Order> orders2 = new List<Order> { NewOrder(1, "A"), NewOrder(1, "B") };
            // Composite keys match member by member: order (1, A) takes both lines (1, A), and
            // order (1, B) takes none. Key lists of different lengths throw.
            Entity.JoinPrimaryChild(orders2, lines, "Lines", "Id,Name", "OrderId,Sku");
            Assert.Equal(new[] { 2, 0 }, orders2.Select(x => x.Lines.Count));

            Assert.Throws<Exception>(() => Entity.JoinPrimaryChild(orders2, lines, "Lines", "Id,Name", "OrderId"));
        }

        [Fact]
        public void GetsChildLists()
        {
            List<Order> orders = OrdersWithLines();
            // The first call returns all three lines of both orders; filtered on Sku A, it returns
            // one line from each order.
            Assert.Equal(3, Entity.GetChildList<Order, Line>(orders, "Lines").Count);
            Assert.Equal(2, Entity.GetChildList<Order, Line>(orders, "Lines", "Sku", "A").Count);
            // With no child member the orders themselves are filtered, and null filters return the
            // very same list.
            Assert.Single(Entity.GetChildList(orders, "Name", "B"));
            Assert.Same(orders, Entity.GetChildList(orders, null, null));
            Assert.Equal(3, Entity.GetChildCount<Order, Line>(orders, "Lines"));
            Assert.Equal(2, Entity.GetListCount(orders));
            Assert.Equal(0, Entity.GetListCount(null));

            // On a single object the matching child is returned. With no match the result is null
            // when creation is off; otherwise a new line with Sku Z is appended.
            Line found = Entity.GetChildList<Line>(orders[0], "Lines", "Sku", "B");
            Assert.Same(orders[0].Lines[1], found);
            Assert.Null(Entity.GetChildList<Line>(orders[0], "Lines", "Sku", "Z", false));
            Line added = Entity.GetChildList<Line>(orders[0], "Lines", "Sku", "Z");
            Assert.Equal("Z", added.Sku);
            Assert.Equal(3, orders[0].Lines.Count);

            List<Line> lines = orders[0].Lines;
            Assert.Same(lines[1], Entity.GetChildObject(lines, "Sku", "B"));
            Assert.Same(lines[1], Entity.GetChildObject<object, Line>(lines, "Sku", "B"));
            Assert.Null(Entity.GetChildObject(lines, "Sku", "Q"));
            Assert.Equal(1, Entity.GetChildIndex(lines, "Sku", "B"));
            Assert.Equal(-1, Entity.GetChildIndex(lines, "Sku", "Q"));

            // Order 1 has three lines since Z was added, so merging both orders gives four.
            // Merging into holder appends them to its own list: one plus four.
            Assert.Equal(4, Entity.MergeChildList<Order, Line>(orders, "Lines").Count);
            Order holder = new Order { Lines = new List<Line> { new Line() } };
            List<Line> merged = Entity.MergeChildList<Order, Line>(holder, orders, "Lines");
            Assert.Same(holder.Lines, merged);
            Assert.Equal(5, merged.Count);
        }

        [Fact]
        public void GetsNestedListsAndPaths()
        {
            List<Order> orders = OrdersWithLines();
            // The parts of every line are flattened in order as the same objects. Filtering lines
            // on Sku A and parts on Kind x leaves only order 1's first part.
            List<Part> parts = Entity.GetNestChildList<Order, Line, Part>(orders, "Lines", "Parts");
            Assert.Equal(3, parts.Count);
            Assert.Same(orders[0].Lines[0].Parts[0], parts[0]);
            Assert.Single(Entity.GetNestChildList<Order, Line, Part>(orders, "Lines", "Sku", "A", "Parts", "Kind", "x"));
            // CopyNestChildList returns copies, not the objects themselves.
            List<Part> copies = Entity.CopyNestChildList<Order, Line, Part>(orders, "Lines", "Parts");
            Assert.Equal(3, copies.Count);
            Assert.NotSame(orders[0].Lines[0].Parts[0], copies[0]);
            Assert.Single(Entity.CopyNestChildList<Order, Line, Part>(orders, "Lines", "Sku", "B", "Parts", null, null));

            // The lines come back with Parts cut down to Kind x (1, 1 and 0), yet order 1's first
            // line still has both of its parts.
            List<Line> filtered = Entity.GetChildList<Order, Line, Part>(orders, "Lines", null, null, "Parts", "Kind", "x");
            Assert.Equal(new[] { 1, 1, 0 }, filtered.Select(x => x.Parts.Count));
            Assert.Equal(2, orders[0].Lines[0].Parts.Count);

            // Returns order 1 holding only its Sku A line.
            List<Order> source = Entity.GetSourceList<Order, Line>(orders, "Id", "1", "Lines", "Sku", "A");
            Assert.Single(source);
            Assert.Single(source[0].Lines);
            // This three-level form filters in place, leaving line A of order 1 with part y only.
            Entity.GetSourceList<Order, Line, Part>(orders, "Lines", "Sku", "A", "Parts", "Kind", "y");
            Assert.Single(orders[0].Lines[0].Parts);
            Assert.Empty(orders[1].Lines[0].Parts);

            List<Node> nodes = new List<Node> { new Node { Id = 1, Tip = "" }, new Node { Id = 2, Tip = "-" }, new Node { Id = 3, Tip = "t" } };
            // Along the path 1,2,3 only node 3 has a Tip that is neither empty nor "-", and it is
            // returned. Along 1,2 there is none, so the result is null.
            Assert.Same(nodes[2], Entity.GetObjectFromPath(nodes, "1,2,3", "Id", "Tip", "NotNull", "-"));
            Assert.Same(nodes[1], Entity.GetObjectFromPath(nodes, "1,2,3", "Id", "Tip", "2", null));
            Assert.Null(Entity.GetObjectFromPath(nodes, "1,2", "Id", "Tip", "NotNull", "-"));
            // GetMinValue is an instance method and gives the smallest Id as a long.
            Assert.Equal(1L, new Entity().GetMinValue(nodes, "Id"));
        }

        [Fact]
        public void ConvertsObjectsToTreeRows()
        {
            List<Node> nodes = new List<Node> { new Node { Id = 1, Title = "Root", Sort = 2, Tip = "r" }, new Node { Id = 2, Title = "Leaf", ParentId = 1, Sort = 1 } };
            // Members map to Id, Text, ParentId, Tip and Idx, with numbers turned into strings.
            // With true, Source is the node itself.
            List<TreeRowData> rows = Entity.ConvertListToTreeRowList(nodes, "menu", "Id", "Title", "ParentId", "Tip", "Sort", true);
            Assert.Equal(new[] { "1", "2" }, rows.Select(r => r.Id));
            Assert.Equal("menu", rows[0].Type);
            Assert.Equal("Leaf", rows[1].Text);
            Assert.Equal("1", rows[1].ParentId);
            Assert.Equal("r", rows[0].Tip);
            Assert.Equal(2, rows[0].Idx);
            Assert.Same(nodes[0], rows[0].Source);
            // Passing rows first appends to that list and returns it. Here Type comes out as the
            // Title "Root", and with false Source stays null.
            List<TreeRowData> appended = Entity.ConvertListToTreeRowList(rows, nodes, "Title", "Id", "Title", null, null, null, false);
            Assert.Same(rows, appended);
            Assert.Equal("Root", rows[2].Type);
            Assert.Null(rows[2].Source);

            // A member can feed several fields: Title fills IsFolder, IconExpanded and Status, Id
            // fills Checked, and the null Tip leaves IconCollapsed null.
            TreeRowData row = Entity.ConvertDataToTreeRow(new Node { Id = 5, Title = "Off" }, "t", "Id", null, null, null, null,
                "Title", "Id", "Title", "Tip", "Title", false);
            Assert.Equal("Off", row.IsFolder);
            Assert.Equal("5", row.Checked);
            Assert.Equal("Off", row.IconExpanded);
            Assert.Null(row.IconCollapsed);
            Assert.Equal("Off", row.Status);
            Assert.Equal("True", Entity.ConvertDataToTreeRow(new FolderNode(), null, "Id", null, null, null, null, "Title", null, null, null, null, false).IsFolder);
        }

        [Fact]
        public void ConvertsListsAndBuildsDictionaries()
        {
            List<Order> orders = new List<Order> { NewOrder(1, "A"), NewOrder(2, "B"), NewOrder(1, "C") };
            object boxed = orders;
            // A list held as object is cast back, and null gives an empty list.
            Assert.Equal(3, Entity.ConvertObjectToList<Order>(boxed).Count);
            Assert.Empty(Entity.ConvertObjectToList<Order>(null));
            Assert.Equal(3, Entity.ConvertToObjectList(orders).Count);
            Assert.True(Entity.IsList(typeof(Order), "Options"));
            Assert.False(Entity.IsList(typeof(Order), "Name"));
            Assert.Equal(typeof(Option), Entity.GetListItemType(typeof(List<Option>)));

            // Keys are member values as strings. The duplicate Id 1 keeps its first order, A, so
            // there are two entries; several members are joined with "_", as in "1_A".
            Dictionary<string, Order> byId = Entity.ConvertListToDictionary<Order>(orders, "Id");
            Assert.Equal(2, byId.Count);
            Assert.Equal("A", byId["1"].Name);
            Dictionary<string, Order> byKey = Entity.ConvertListToDictionary<Order>(orders, "Id,Name");
            Assert.Equal(new[] { "1_A", "2_B", "1_C" }, byKey.Keys);
            Dictionary<int, Order> byInt = Entity.ConvertListToIntDictionary<Order>(orders, "Id");
            Assert.Equal("A", byInt[1].Name);
            Assert.Equal("B", Entity.ConvertListToLongDictionary<Order>(orders, "Id")[2L].Name);
            // GetDictionaryData takes either key type and gives null for a missing key.
            Assert.Same(byId["2"], Entity.GetDictionaryData<Order>(byId, "2"));
            Assert.Same(byInt[2], Entity.GetDictionaryData<Order>(byInt, 2));
            Assert.Null(Entity.GetDictionaryData<Order>(byId, "9"));
            Assert.Empty(Entity.ConvertListToDictionary<Order>(null, "Id"));
        }

        [Fact]
        public void TracksChangesBetweenLists()
        {
            List<Order> init = new List<Order> { NewOrder(1, "A"), NewOrder(2, "B"), NewOrder(3, "C") };
            List<Order> src = new List<Order> { NewOrder(1, "A"), NewOrder(2, "B2"), NewOrder(4, "D") };
            src[0].Note = "changed, but not compared";
            // Orders are matched on Id and compared while ignoring Note, so 4 is new, 3 deleted, 2
            // updated, and the unchanged 1 is left out. Status records which case applies to each
            // order.
            List<Order> modified = Entity.GetModifyList(src, init, "Id", "Status",
                (a, b, ex) => !Entity.CompareObjectValue(a, b, ex), "Status", true);
            Assert.Equal(new[] { "4:new", "3:delete", "2:update" }, modified.Select(x => x.Id + ":" + x.Status));
            // The call also changes src, which ends with two items.
            Assert.Equal(2, src.Count);

            // SplitModifyList sorts the items by that Status into three lists.
            ModifySplitResult<Order> split = Entity.SplitModifyList(modified, "Status");
            Assert.Equal(4, split.NewList.Single().Id);
            Assert.Equal(2, split.UpdateList.Single().Id);
            Assert.Equal(3, split.DeleteList.Single().Id);
        }

        [Fact]
        public void ComparesObjectsAndLists()
        {
            Order a = NewOrder(), b = NewOrder();
            b.Note = "skipped";
            // 1.50M equals 1.5M and Note is skipped, so the orders compare equal. A changed option
            // makes them differ unless Options is excluded.
            b.Amount = 1.50M;
            Assert.True(Entity.CompareObjectValue(a, b));
            b.Options[1].Value = "x";
            Assert.False(Entity.CompareObjectValue(a, b));
            Assert.True(Entity.CompareObjectValue(a, b, "Options"));
            b.Name = "Other";
            Assert.False(Entity.CompareObjectValueByFields(a, b, "Name"));
            Assert.True(Entity.CompareObjectValueByFields(a, b, "Id"));
            // ByFields compares only the listed members, and with null it returns true.
            Assert.True(Entity.CompareObjectValueByFields(a, b, null));

            Assert.True(Entity.CompareListValue(new List<Order> { NewOrder() }, new List<Order> { NewOrder() }));
            Assert.False(Entity.CompareListValue(new List<Order> { NewOrder() }, new List<Order>()));
            // Two null lists are equal, but a null list and an empty one are not.
            Assert.False(Entity.CompareListValue(null, new List<Order>()));
            Assert.True(Entity.CompareListValue(null, null));
            Assert.False(Entity.CompareListValueByFields(new List<Order> { a }, new List<Order> { b }, "Name"));
            Assert.True(Entity.CompareListValueByFields(new List<Order> { a }, new List<Order> { b }, "Id"));
        }

        [Fact]
        public void JoinsListValuesIntoStrings()
        {
            List<Order> orders = new List<Order> { NewOrder(3, "A"), NewOrder(3, "B"), NewOrder(7, "") };
            orders[0].Status = "x";
            // GetIDS gives distinct values, so 3 appears once; with a filter and true it quotes
            // the values.
            Assert.Equal("3,7", Entity.GetIDS(orders, "Id", false));
            Assert.Equal("'3'", Entity.GetIDS(orders, "Id", "Name", "B", true));
            Assert.Equal("'1','2'", Entity.GetIDS(new List<int> { 1, 2 }, true));
            // Each Name is followed by its Status in parentheses when Status is set, and the empty
            // Name of order 7 is skipped.
            Assert.Equal("A(x),B", Entity.GetValueString(orders, "Name", "Status"));
            // The first call is filtered to Id 3 and quoted; the sixth argument sets the
            // separator.
            Assert.Equal("'A','B'", Entity.GetValueString(orders, "Name", null, "Id", "3", null, true));
            Assert.Equal("A;B", Entity.GetValueString(orders, "Name", null, null, null, ";"));

            DataTable dt = new DataTable("Items");
            dt.Columns.Add("Name");
            dt.Columns.Add("Code");
            dt.Rows.Add("A", "1");
            dt.Rows.Add("B", "");
            dt.Rows.Add("", "3");
            // A DataTable works the same way. B has an empty Code, so it gets no parentheses, and
            // the row with an empty Name is skipped. Filtering on an empty Code finds B.
            Assert.Equal("A(1),B", Entity.GetValueString(dt, "Name", "Code"));
            Assert.Equal("'B'", Entity.GetValueString(dt, "Name", null, "Code", "", true));

            // Text skips the empty name, but Value keeps every Id, duplicates included, unlike
            // GetIDS.
            SummaryEntityData summary = Entity.CreateListSummaryEntity(orders, "Name", "Id");
            Assert.Equal("A,B", summary.Text);
            Assert.Equal("3,3,7", summary.Value);
            Assert.Same(orders, summary.Source);
            // The format is applied to each Code and placed before the name, giving "[]B" for B's
            // empty Code; Value skips that empty Code.
            SummaryEntityData fromTable = Entity.CreateListSummaryEntity(dt, "Name", "Code", "[{0}]", "Code", null, null);
            Assert.Equal("[1]A,[]B", fromTable.Text);
            Assert.Equal("1,3", fromTable.Value);
        }
    }
}
