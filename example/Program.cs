/*
 * Runs two demonstrations against the database the library is configured for. RunTasks builds SQL
 * through query, insert, update and delete tasks on the Category and Product tables, then
 * RunObjects stores, loads and deletes the Customer, Order and Book classes above through their
 * persistence attributes. The two halves use different tables, so neither reads rows the other
 * wrote. Each transaction is taken from a task's Performer and handed to a task's
 * CurrentTransaction or to SaveOnTransaction before any work runs on it, and every result set is
 * shown through Print.
 */
using System;
using System.Data;
using ZenvaDor.DataAccessTasks;
using ZenvaDor.Persistence.PersistentObjects;

namespace Example
{
    /// <summary>
    /// Maps to the table named after the class
    /// </summary>
    public class Customer : PersistentObject
    {
        /// <summary>
        /// Filled by the first Save with the new row's identity, which RunObjects prints right
        /// after saving ada.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        [NullsAllowed]
        public string Email { get; set; }
    }

    /// <summary>
    /// The table is Orders, not the class name, which is why RunObjects queries "Orders" to print
    /// them.
    /// </summary>
    [MapTo("Orders")]
    public class Order : PersistentObject
    {
        [PrimaryKey]
        public int Id { get; set; }
        /// <summary>
        /// The CustomerId column holds the related Customer's key; saving an Order stores its new
        /// Customer first, so RunObjects can print that customer's id after saving only the order.
        /// </summary>
        [ForaignKey, MapTo("CustomerId")]
        public Customer Customer { get; set; } = new Customer();
        public double Total { get; set; }
        /// <summary>
        /// Left null by the order's first save and set to 3 only after it is loaded back, so the
        /// printed Orders table shows the change.
        /// </summary>
        [NullsAllowed]
        public int? Quantity { get; set; }
    }

    /// <summary>
    /// Table and field names come from Book.xml
    /// </summary>
    [MappingFile("Book.xml")]
    public class Book : PersistentObject
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Title { get; set; }
        public int Pages { get; set; }
    }

    public static class Program
    {
        public static void Main()
        {
            RunTasks();
            RunObjects();
        }

        /// <summary>
        /// Queries, inserts, updates, deletes and a transaction through the data access tasks
        /// </summary>
        private static void RunTasks()
        {
            decimal books = Insert("Category", "Name", "Books");
            decimal games = Insert("Category", "Name", "Games");
            Insert("Category", "Name", "Music");
            // Each array is Name, CategoryId, Price and InStock, read by position in the Set
            // calls; Go and Chess share the games category and Music gets no product.
            foreach (object[] product in new[] { new object[] { "Dune", books, 9.5, true }, new object[] { "Go", games, 30.0, false }, new object[] { "Chess", games, 15.0, true } })
            {
                InsertTask insert = new InsertTask("Product");
                insert.Set("Name", product[0]);
                insert.Set("CategoryId", product[1]);
                insert.Set("Price", product[2]);
                insert.Set("InStock", product[3]);
                Console.WriteLine("Inserted product " + product[0] + " with id " + insert.Execute());
            }

            QueryTask all = new QueryTask("Product");
            all.Select();
            Print("All products", all.Execute());

            QueryTask join = new QueryTask("Product");
            join.Select("Product.Name", "Product");
            join.Select("Category.Name", "Category");
            join.InnerJoin("Category", "Category.Id = Product.CategoryId");
            // Of the prices 9.5, 30.0 and 15.0, only Go and Chess pass, so Dune is absent even
            // though it has a category.
            join.Where("Product.Price > 10");
            Print("Products over 10 with their category (inner join)", join.Execute());

            QueryTask left = new QueryTask("Category");
            left.Select("Category.Name", "Category");
            left.Select("Product.Name", "Product");
            // Music has no product, so its row carries NULL in the Product column, which Print
            // writes as NULL.
            left.LeftJoin("Product", "Product.CategoryId = Category.Id");
            Print("Categories with their products (left join)", left.Execute());

            UpdateTask update = new UpdateTask("Product");
            update.Set("Price", 12.0);
            update.Set("InStock", true);
            // FormatValue quotes the string and doubles any quote inside it, so the condition
            // becomes Name = 'Go'.
            update.Where("Name = " + update.Performer.FormatValue("Go"));
            update.Execute();

            DeleteTask delete = new DeleteTask("Product", "Name = 'Chess'");
            delete.Execute();

            // The transaction comes from the same Performer the tasks use, and the insert joins it
            // through CurrentTransaction before Execute.
            PerformerTransaction trans = all.Performer.CreateTransaction();
            InsertTask rolledback = new InsertTask("Product");
            rolledback.CurrentTransaction = trans;
            rolledback.Set("Name", "Rolled back");
            rolledback.Execute();
            // Rolling back drops the "Rolled back" row, so it is missing from the final list.
            trans.Rollback();

            trans = all.Performer.CreateTransaction();
            InsertTask committed = new InsertTask("Product");
            committed.CurrentTransaction = trans;
            committed.Set("Name", "Committed");
            committed.Execute();
            trans.Commit();

            QueryTask after = new QueryTask("Product");
            after.Select("Name", "Price", "InStock");
            // Expected rows: Dune, Go now at 12 and in stock, and Committed; Chess was deleted and
            // the rolled-back insert never stayed.
            Print("Products after the update of Go, the delete of Chess and the rolled-back transaction", after.Execute());
        }

        /// <summary>
        /// Persistent objects saved, changed, loaded, refused, deleted and rolled back
        /// </summary>
        private static void RunObjects()
        {
            Customer ada = new Customer { Name = "Ada" };
            ada.Save();
            Console.WriteLine("Saved customer " + ada.Name + " with id " + ada.Id + ", created: " + ada.Created);

            Order order = new Order { Customer = new Customer { Name = "Grace", Email = "grace@example.org" }, Total = 42.5 };
            order.Save();
            Console.WriteLine("Saved order " + order.Id + " after its customer " + order.Customer.Name + ", stored with id " + order.Customer.Id);

            ada.Email = "ada@example.org";
            // A second Save updates ada's row by its key rather than adding another.
            ada.Save();

            Order loaded = new Order();
            loaded.Load(order.Id);
            loaded.Quantity = 3;
            loaded.Save();
            Print("Customers after Ada's email was changed", new QueryTask("Customer").Execute());
            Print("Orders after the order's quantity was changed", new QueryTask("Orders").Execute());

            Order again = new Order();
            again.Load(order.Id);
            Console.WriteLine("Loaded order " + again.Id + ": total " + again.Total + ", quantity " + again.Quantity + ", customer " + again.Customer.Name + " <" + again.Customer.Email + ">");

            try
            {
                // No customer is expected to have the key 999, so Load throws with a message
                // naming the type and the key.
                new Customer().Load(999);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unknown key refused: " + ex.Message);
            }

            ada.Delete();

            PerformerTransaction trans = new QueryTask("Customer").Performer.CreateTransaction();
            new Customer { Name = "Rolled back" }.SaveOnTransaction(trans, true);
            trans.Rollback();
            // Of the three customers saved, only the order's customer is left: ada was deleted and
            // the transaction's save rolled back.
            Print("Customers after Ada's delete and the rolled-back save", new QueryTask("Customer").Execute());

            Book book = new Book { Title = "Dune", Pages = 412 };
            book.Save();
            Book loadedbook = new Book();
            loadedbook.Load(book.Id);
            Console.WriteLine("Loaded book " + loadedbook.Id + " through Book.xml: " + loadedbook.Title + ", " + loadedbook.Pages + " pages");
            Print("Library table (BookTitle and PageCount are Book.xml's field names)", new QueryTask("Library").Execute());
        }

        private static decimal Insert(string table, string field, object value)
        {
            InsertTask insert = new InsertTask(table);
            insert.Set(field, value);
            return insert.Execute();
        }

        /// <summary>
        /// Pads every header and value to 14 characters and writes DBNull as NULL; PadRight never
        /// shortens, so a longer value shifts the columns after it.
        /// </summary>
        private static void Print(string title, DataTable table)
        {
            Console.WriteLine();
            Console.WriteLine(title + ":");
            foreach (DataColumn column in table.Columns)
                Console.Write(column.ColumnName.PadRight(14));
            Console.WriteLine();
            foreach (DataRow row in table.Rows)
            {
                foreach (object value in row.ItemArray)
                    Console.Write((value is DBNull ? "NULL" : value.ToString()).PadRight(14));
                Console.WriteLine();
            }
            Console.WriteLine();
        }
    }
}
