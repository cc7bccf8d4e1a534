/*
 * Round-trips DataTables through XmlHelper's string form, checking column types, row values and
 * non-ASCII text. A further test checks that loading text that is not XML leaves an error in
 * LastError instead of throwing.
 */
using System.Data;
using App.Data;
using Xunit;

namespace App.Tests
{
    public class XmlHelperTests
    {
        [Fact]
        public void TableRoundTripsThroughString()
        {
            DataTable table = new DataTable("Users");
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Age", typeof(int));
            table.Rows.Add("张三", 30);
            table.Rows.Add("Li", 41);
            XmlHelper helper = new XmlHelper();

            DataTable back = helper.DeserializeTable(helper.SerializeTable(table));

            // DeserializeTable returns the same table it keeps in the Table property.
            Assert.Same(helper.Table, back);
            Assert.Equal(typeof(string), back.Columns["Name"].DataType);
            Assert.Equal(typeof(int), back.Columns["Age"].DataType);
            Assert.Equal(2, back.Rows.Count);
            // Row order survives, and the Chinese name comes back unchanged.
            Assert.Equal("张三", back.Rows[0]["Name"]);
            Assert.Equal(41, back.Rows[1]["Age"]);
        }

        [Fact]
        public void UnnamedTableRoundTrips()
        {
            // A table with no name must still make the round trip.
            DataTable table = new DataTable();
            table.Columns.Add("Value", typeof(string));
            table.Rows.Add("x");
            XmlHelper helper = new XmlHelper();

            DataTable back = helper.DeserializeTable(helper.SerializeTable(table));

            Assert.Equal("x", back.Rows[0]["Value"]);
        }

        [Fact]
        public void LoadXmlDocumentKeepsErrorOfBadText()
        {
            XmlHelper helper = new XmlHelper();
            helper.LoadXmlDocument("no xml here");
            Assert.NotNull(helper.LastError);
        }
    }
}
