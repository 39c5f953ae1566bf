/*
 * Runs one query on a SQLite file and prints its rows in pages of the given size, after the total
 * row count; the exit code is 2 for wrong arguments and 0 otherwise.
 */
using System;
using System.Data;
using System.Data.SQLite;
using Microsoft.Common;

namespace CommonExample
{
    /// <summary>
    /// Prints the rows of a query on a SQLite database file, page by page, with the total.
    /// Usage: CommonExample.exe DATABASE_FILE QUERY PAGE_SIZE
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: CommonExample.exe DATABASE_FILE QUERY PAGE_SIZE");
                return 2;
            }
            int pageSize = int.Parse(args[2]);
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + args[0]))
            {
                PaginationData page = ComEntitySQLite.SQLiteSelect(args[1], null, 0, pageSize, true, conn);
                Console.WriteLine("Total: " + page.RecNum);
                // Pages are numbered from zero in the call and from one on screen. Only the first
                // call asks for the total, and the loop stops at the first empty page, so 5 rows
                // at size 2 print pages 1 to 3.
                for (int index = 0; page.Table.Rows.Count > 0; index++)
                {
                    Console.WriteLine("Page " + (index + 1) + ":");
                    foreach (DataRow row in page.Table.Rows)
                    {
                        Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
                    }
                    page = ComEntitySQLite.SQLiteSelect(args[1], null, index + 1, pageSize, false, conn);
                }
            }
            return 0;
        }
    }
}
