/*
 * Turns a small in-memory table into nested XML, grouped by its first column and then its second,
 * and prints it.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;

namespace SyncDhis2ElmisOrders.SyncJobs
{
    class test
    {
        public void grabOrder()
        {
            DataTable dt = new DataTable("Data");
            dt.Columns.Add("A");
            dt.Columns.Add("B");
            dt.Columns.Add("C");
            dt.Rows.Add("A1", "B1", "C1");
            dt.Rows.Add("A1", "B1", "C2");
            dt.Rows.Add("A1", "B1", "C3");
            dt.Rows.Add("A1", "B2", "C1");
            dt.Rows.Add("A1", "B2", "C2");
            dt.Rows.Add("A2", "B1", "C1");
            dt.Rows.Add("A2", "B2", "C1");
            dt.Rows.Add("A2", "B2", "C2");

            // GroupBy keeps first-seen order, so A1 comes first: B1 holds a C with labels C1, C2,
            // C3, then B2 holds C1, C2. A2 follows with B1 holding C1 and B2 holding C1, C2.
            // Element names come from the column names.
            var xml = new XElement(dt.TableName,
                            dt.Rows.Cast<DataRow>()
                                .GroupBy(row => (string)row[0])
                                .Select(g => new XElement(dt.Columns[0].ColumnName,
                                    new XElement("label", g.Key),
                                    g.GroupBy(row => (string)row[1])
                                        .Select(g1 => new XElement(dt.Columns[1].ColumnName,
                                            new XElement("label", g1.Key),
                                            new XElement(dt.Columns[2].ColumnName,
                                                from row in g1 select new XElement("label", (string)row[2])))))));

            Console.WriteLine(xml);
        }
    }
}
