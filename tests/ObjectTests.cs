using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;
using ZenvaDor.DataAccessTasks;
using ZenvaDor.Persistence.PersistentObjects;
using static ZenvaDor.Persistence.Tests.StandInFixture;

namespace ZenvaDor.Persistence.Tests
{
    /// <summary>
    /// No [MapTo]: the table is named after the class
    /// </summary>
    public class Customer : PersistentObject
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        [NullsAllowed]
        public string Email { get; set; }
        [NullsAllowed]
        public int? Visits { get; set; }
        [IgnoreMapping]
        public string Remark { get; set; }
    }

    [MapTo("Orders")]
    public class Order : PersistentObject
    {
        [PrimaryKey]
        public int Id { get; set; }
        /// <summary>
        /// The Orders column CustomerId holds the related Customer's Id, as the related-object test
        /// asserts.
        /// </summary>
        [ForaignKey, MapTo("CustomerId")]
        public Customer Customer { get; set; } = new Customer();
        public double Total { get; set; }
    }

    [MappingFile("Notes.xml")]
    public class Note : PersistentObject
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// Its mapping file lists Note only, so each load of the file maps Note again
    /// </summary>
    [MappingFile("Notes.xml")]
    public class NoteCopy : PersistentObject
    {
    }

    /// <summary>
    /// NoSuchTable is meant to be missing from the schema, so saving an Unstored fails with a
    /// SqlException.
    /// </summary>
    [MapTo("NoSuchTable")]
    public class Unstored : PersistentObject
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
    }

    [Collection("StandIn")]
    public class ObjectTests
    {
        /// <summary>
        /// Assert.Single fails the test when the key matches no row or several, and otherwise gives
        /// the one row.
        /// </summary>
        private static DataRow Row(string table, int id)
        {
            return Assert.Single(Query(table, "Id = " + id).Rows.Cast<DataRow>());
        }

        [Fact]
        public void Save_New_InsertsTheMappedPropertiesAndSetsTheKey()
        {
            Customer ada = new Customer { Name = "Ada", Remark = "not stored" };
            ada.Save();
            // Created turns true once the object has a stored row.
            Assert.True(ada.Created);
            DataRow row = Row("Customer", ada.Id);
            Assert.Equal("Ada", row["Name"]);
            Assert.Equal(DBNull.Value, row["Email"]);
            Assert.Equal(DBNull.Value, row["Visits"]);
        }

        [Fact]
        public void Save_Again_UpdatesTheRowByKey_NullsIncluded()
        {
            Customer bob = new Customer { Name = "Bob", Email = "bob@example.org" };
            bob.Save();
            bob.Name = "Robert";
            bob.Email = null;
            bob.Visits = 4;
            bob.Save();
            DataRow row = Row("Customer", bob.Id);
            Assert.Equal("Robert", row["Name"]);
            Assert.Equal(DBNull.Value, row["Email"]);
            Assert.Equal(4, row["Visits"]);
            // No row is left named Bob, so the second Save changed the existing row instead of
            // inserting another.
            Assert.Empty(Query("Customer", "Name = 'Bob'").Rows);
        }

        [Fact]
        public void RelatedObject_IsSavedBeforeItsOwnerAndLoadedBack()
        {
            Order order = new Order { Customer = new Customer { Name = "Grace" }, Total = 9.5 };
            order.Save();
            Assert.Equal("Grace", Row("Customer", order.Customer.Id)["Name"]);
            Assert.Equal(order.Customer.Id, Row("Orders", order.Id)["CustomerId"]);
            // Saving the order again must not store its customer a second time.
            order.Save();
            Assert.Single(Query("Customer", "Name = 'Grace'").Rows);

            Order loaded = new Order();
            loaded.Load(order.Id);
            Assert.Equal(9.5, loaded.Total);
            Assert.Equal("Grace", loaded.Customer.Name);
        }

        [Fact]
        public void Load_FillsThePropertiesAndRefusesAnUnknownKey()
        {
            Customer cy = new Customer { Name = "Cy", Visits = 2 };
            cy.Save();
            Customer loaded = new Customer();
            loaded.Load(cy.Id);
            Assert.True(loaded.Created);
            Assert.Equal(cy.Id, loaded.Id);
            Assert.Equal("Cy", loaded.Name);
            Assert.Null(loaded.Email);
            Assert.Equal(2, loaded.Visits);

            // No saved customer is expected to have the key -1, so Load must throw with this exact
            // message.
            Exception ex = Assert.Throws<Exception>(() => new Customer().Load(-1));
            Assert.Equal("No information found to load for type 'Customer' with key '-1'.", ex.Message);
        }

        [Fact]
        public void Delete_RemovesTheRow()
        {
            Customer dan = new Customer { Name = "Dan" };
            dan.Save();
            dan.Delete();
            Assert.Empty(Query("Customer", "Id = " + dan.Id).Rows);
        }

        [Fact]
        public void SaveOnTransaction_StoresOnCommitOnly()
        {
            DataTaskPerformer performer = new QueryTask("Customer").Performer;
            PerformerTransaction trans = performer.CreateTransaction();
            Customer kept = new Customer { Name = "Kept" };
            kept.SaveOnTransaction(trans, true);
            trans.Commit();
            trans = performer.CreateTransaction();
            Customer dropped = new Customer { Name = "Dropped" };
            dropped.SaveOnTransaction(trans, true);
            trans.Rollback();
            // Both transactions come from one performer; only the committed save is expected to
            // leave a row.
            Assert.Equal("Kept", Row("Customer", kept.Id)["Name"]);
            Assert.Empty(Query("Customer", "Name = 'Dropped'").Rows);
        }

        [Fact]
        public void Save_WhenTheInsertFails_RollsBackAndThrows()
        {
            // The following Save on the same connection succeeding shows the failed save left no
            // transaction open.
            Assert.Throws<SqlException>(() => new Unstored { Name = "lost" }.Save());
            Customer after = new Customer { Name = "After" };
            after.Save();
            Assert.Equal("After", Row("Customer", after.Id)["Name"]);
        }

        [Fact]
        public void MappingFile_NamesTheTableAndFieldsForSaveLoadAndDelete()
        {
            Note note = new Note { Text = "from the file" };
            note.Save();
            // NoteTable and NoteText come from Notes.xml, not from the class or property names.
            Assert.Equal("from the file", Row("NoteTable", note.Id)["NoteText"]);
            Note loaded = new Note();
            loaded.Load(note.Id);
            Assert.Equal("from the file", loaded.Text);
            loaded.Delete();
            Assert.Empty(Query("NoteTable", "Id = " + note.Id).Rows);
        }

        [Fact]
        public void MappingFile_ReplacesTheMappingOfATypeMappedEarlier()
        {
            // No assertion: the test passes when loading Note and then NoteCopy, which maps Note
            // again, throws nothing.
            PersistenceCatalog.LoadMapping(typeof(Note));
            PersistenceCatalog.LoadMapping(typeof(NoteCopy));
        }
    }
}
