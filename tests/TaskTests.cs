using System;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xunit;
using ZenvaDor.DataAccessTasks;
using ZenvaDor.DataAccessTasks.SqlServer;
using static ZenvaDor.Persistence.Tests.StandInFixture;

namespace ZenvaDor.Persistence.Tests
{
    [Collection("StandIn")]
    public class TaskTests
    {
        /// <summary>
        /// A null trans, the default, runs the insert without a transaction; the returned identity
        /// is what the insert test looks its row up by.
        /// </summary>
        private static decimal Insert(string name, int amount, PerformerTransaction trans = null)
        {
            InsertTask insert = new InsertTask("Item");
            insert.CurrentTransaction = trans;
            insert.Set("Name", name);
            insert.Set("Amount", amount);
            insert.Set("Active", true);
            return insert.Execute();
        }

        private static string[] Columns(DataTable table)
        {
            return table.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToArray();
        }

        [Fact]
        public void FormatValue_QuotesStringsAndWritesBoolsNullsAndNumbers()
        {
            ScriptBuilder builder = new ScriptBuilder();
            Assert.Equal("'O''Brien'", builder.FormatValue("O'Brien"));
            Assert.Equal("1", builder.FormatValue(true));
            Assert.Equal("0", builder.FormatValue(false));
            // Null becomes NULL with a space on each side, which is how it appears in the INSERT
            // script below.
            Assert.Equal(" NULL ", builder.FormatValue(null));
            Assert.Equal("42", builder.FormatValue(42));
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under de-DE a double would print as 9,5, so the two checks show numbers and dates
            // are written independent of the current culture; finally restores the culture for the
            // tests that follow.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("9.5", builder.FormatValue(9.5));
                Assert.Equal("'2026-03-04T05:06:07.000'", builder.FormatValue(new DateTime(2026, 3, 4, 5, 6, 7)));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            InsertTask insert = new InsertTask("Item");
            insert.Set("Name", "it's");
            insert.Set("Active", true);
            insert.Set("Amount", null);
            // The columns keep the order of the Set calls, and the quote inside the string is
            // doubled.
            Assert.Equal("INSERT INTO Item (Name,Active,Amount) VALUES ('it''s',1, NULL )", builder.GetScript(insert));
        }

        [Fact]
        public void Performer_IsTheConfiguredProvider_AndRefusesAClassThatIsNoPerformer()
        {
            DataTaskPerformer performer = new QueryTask("Item").Performer;
            Assert.IsType<SqlTaskPerformer>(performer);
            Assert.Contains("127.0.0.1,14331", performer.ConnectionString);

            // Reads the library's settings by reflection to point ProviderClass at ScriptBuilder,
            // a class that is no performer, then clears the cached loadedperformer so the next
            // Performer read loads the setting again.
            SettingsBase settings = (SettingsBase)typeof(BaseTask).Assembly.GetType("ZenvaDor.Persistence.Properties.Settings").GetProperty("Default").GetValue(null);
            FieldInfo loaded = typeof(BaseTask).GetField("loadedperformer", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.DoesNotContain("Password", (string)settings.Properties["ConnectionString"].DefaultValue);
            object providerclass = settings["ProviderClass"];
            settings["ProviderClass"] = typeof(ScriptBuilder).FullName;
            loaded.SetValue(null, null);
            try
            {
                Exception ex = Assert.Throws<Exception>(() => new QueryTask("Item").Performer);
                Assert.Equal("Data type on setting file is not a data task performer", ex.Message);
            }
            finally
            {
                // Restoring both the setting and the cached performer keeps later tests on the
                // same performer.
                settings["ProviderClass"] = providerclass;
                loaded.SetValue(null, performer);
            }
        }

        [Fact]
        public void Query_SelectsAllFieldsAliasesAndFilters()
        {
            QueryTask all = new QueryTask("Product");
            all.Select();
            DataTable products = all.Execute();
            // Select() with no arguments returns every field of Product: three columns over three
            // rows.
            Assert.Equal(new[] { "Id", "Name", "CategoryId" }, Columns(products));
            Assert.Equal(3, products.Rows.Count);

            QueryTask query = new QueryTask("Product");
            query.Select("Product.Name", "Title");
            query.Select("CategoryId");
            query.Where("CategoryId = 2");
            DataTable go = query.Execute();
            Assert.Equal(new[] { "Title", "CategoryId" }, Columns(go));
            Assert.Equal("Go", Assert.Single(go.Rows.Cast<DataRow>())["Title"]);
        }

        [Fact]
        public void Joins_ReturnTheRowsOfTheirKind()
        {
            Func<Action<QueryTask>, int> count = join =>
            {
                QueryTask query = new QueryTask("Product");
                join(query);
                return query.Execute().Rows.Count;
            };
            // With 3 products and 3 categories (9 cross-joined rows), 2 rows match; left adds the
            // 1 product without a category, right adds the 1 category without a product, and
            // OutterJoin adds both, giving 2, 3, 3 and 4.
            Assert.Equal(2, count(query => query.InnerJoin("Category", "Category.Id = Product.CategoryId")));
            Assert.Equal(3, count(query => query.LeftJoin("Category", "Category.Id = Product.CategoryId")));
            Assert.Equal(3, count(query => query.RightJoin("Category", "Category.Id = Product.CategoryId")));
            Assert.Equal(4, count(query => query.OutterJoin("Category", "Category.Id = Product.CategoryId")));
            Assert.Equal(9, count(query => query.CrossJoin("Category", "1 = 1")));
            QueryTask cross = new QueryTask("Product");
            cross.CrossJoin("Category", "1 = 1");
            // The cross join is written without its 1 = 1 condition.
            Assert.EndsWith("FROM Product CROSS JOIN Category", new ScriptBuilder().GetScript(cross));
        }

        [Fact]
        public void Insert_StoresTheRowAndReturnsItsIdentity()
        {
            decimal id = Insert("inserted", 5);
            DataRow row = Assert.Single(Query("Item", "Id = " + id).Rows.Cast<DataRow>());
            Assert.Equal("inserted", row["Name"]);
            Assert.Equal(5, row["Amount"]);
            Assert.Equal(true, row["Active"]);
        }

        [Fact]
        public void Update_ChangesTheMatchingRowsOnly()
        {
            Insert("update-a", 1);
            Insert("update-b", 1);
            UpdateTask update = new UpdateTask("Item");
            update.Set("Amount", 2);
            update.Set("Active", false);
            update.Where("Name = 'update-a'");
            update.Execute();
            DataRow updated = Query("Item", "Name = 'update-a'").Rows[0];
            Assert.Equal(2, updated["Amount"]);
            Assert.Equal(false, updated["Active"]);
            Assert.Equal(1, Query("Item", "Name = 'update-b'").Rows[0]["Amount"]);
        }

        [Fact]
        public void Delete_RemovesTheMatchingRowsOnly()
        {
            Insert("delete-a", 1);
            Insert("delete-b", 1);
            Insert("delete-c", 1);
            new DeleteTask("Item", "Name = 'delete-a'").Execute();
            // The condition can also be given through Where after an empty one in the constructor.
            DeleteTask delete = new DeleteTask("Item", "");
            delete.Where("Name = 'delete-b'");
            delete.Execute();
            Assert.Equal("delete-c", Assert.Single(Query("Item", "Name LIKE 'delete-%'").Rows.Cast<DataRow>())["Name"]);
        }

        [Fact]
        public void Transaction_CommitKeepsAndRollbackDrops()
        {
            DataTaskPerformer performer = new QueryTask("Item").Performer;
            PerformerTransaction trans = performer.CreateTransaction();
            Insert("rolled back", 1, trans);
            trans.Rollback();
            trans = performer.CreateTransaction();
            Insert("committed", 1, trans);
            trans.Commit();
            // Both checks run after the commit and the rollback, so only the committed row is
            // expected.
            Assert.Empty(Query("Item", "Name = 'rolled back'").Rows);
            Assert.Single(Query("Item", "Name = 'committed'").Rows);
        }
    }
}
