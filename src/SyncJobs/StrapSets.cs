/*
 * Gathers every facility's order lines from the local database and saves them as XML files.
 * generateOrder runs on a thread-pool task and takes facility codes from GetOrderMetaData. It
 * queries each code through GetData with the same header-and-line query RampClass uses, mapping
 * each row to a ProgramOrder carrying one OrderedItem. The full list is then serialized twice with
 * XmlSerializer. The nested classes model the createOrder SOAP message for XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using SyncDhis2ElmisOrders.Configuration;
using SyncDhis2ElmisOrders.SyncTasks;
using System.Threading.Tasks;
using System.Net.Http;
using System.Xml.Serialization;

namespace SyncDhis2ElmisOrders.SyncJobs
{
    class StrapSets
    {
        DataTable dt = new DataTable();
        DataSet ds = new DataSet();
        string log_file = Properties.Config.Default.log_url;
        /// <summary>
        /// Source of the facility codes; one query runs per code.
        /// </summary>
        GetOrderMetaData facilityList = new GetOrderMetaData();

        /// <summary>
        /// Row and file errors are printed, not thrown, so the awaited task still completes
        /// normally after them.
        /// </summary>
        public async Task generateOrder()
        {
            ISerialization dataContractSerializer = new DataContractSerializerUtility();
            // Shared across all facilities, so both files hold every facility's rows in facility
            // order, then query row order.
            List<Models.LandavelOrder.ProgramOrder> orders = new List<Models.LandavelOrder.ProgramOrder>();

            await Task.Run(() =>
            {
                List<string> facList = facilityList.getFacilities();

                for (int i = 0; i < facList.Count; i++)
                {
                    string facilityCode = facList[i];
                    // A row that fails conversion skips the rest of its facility's rows; orders
                    // added before it remain in the list.
                    try
                    {
                        // Returns only headers that have a non-empty partNo line, one row per
                        // distinct header-line combination.
                        DataTable dt = GetData("SELECT MAX(A.OrderNo) as OrderNo, A.orderDate, A.orderPrepDate, A.orderDeadline, A.district, A.subCounty, A.facilityUid, A.cycle, A.orderType, A.warehouse, A.warehouseZone, A.routeEmerg, A.category,  B.partNo, B.description, B.orderQty FROM cOrderHeader A " +
                              " LEFT JOIN Lines B ON A.OrderNo = B.OrderNo WHERE 1=1 AND partNo != ''  AND facilityUid = @facilityUid GROUP BY A.OrderNo, A.orderDate, A.orderPrepDate, A.orderDeadline, A.district, A.subCounty, A.facilityUid, A.cycle, A.orderType, A.warehouse, A.warehouseZone, A.routeEmerg, A.category, B.partNo, B.description, B.orderQty", facilityCode);

                        foreach (DataRow dr in dt.Rows)
                        {

                            var order = new Models.LandavelOrder.ProgramOrder();

                            order.orderNo = dr["orderNo"].ToString();
                            // NULL dates or quantities arrive as empty strings, and the Convert
                            // calls then throw FormatException.
                            order.orderDate = Convert.ToDateTime(dr["orderDate"].ToString());
                            order.orderPrepDate = Convert.ToDateTime(dr["orderPrepDate"].ToString());
                            order.orderDeadline = Convert.ToDateTime(dr["orderDeadline"].ToString());
                            order.district = dr["district"].ToString();
                            order.subCounty = dr["subCounty"].ToString();
                            order.facilityUid = dr["facilityUid"].ToString();
                            order.cycle = dr["cycle"].ToString();
                            order.orderType = dr["orderType"].ToString();
                            order.warehouse = dr["warehouse"].ToString();
                            order.warehouseZone = dr["warehouseZone"].ToString();
                            order.routeEmerg = dr["routeEmerg"].ToString();
                            order.category = dr["category"].ToString();
                            Models.LandavelOrder.OrderedItem line = new Models.LandavelOrder.OrderedItem();

                            line.partNo = dr["partNo"].ToString();
                            line.description = dr["description"].ToString();
                            line.orderQty = Convert.ToInt32(dr["orderQty"].ToString());
                            // Each order holds exactly one line, so a header with three lines
                            // appears three times in the list.
                            order.OrderedItems = new Models.LandavelOrder.OrderedItem[] { line };

                            orders.Add(order);
                        }
                    }

                    catch (Exception e)
                    {
                        Console.WriteLine(e.StackTrace);
                    }

                }

                try
                {
                    System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(List<Models.LandavelOrder.ProgramOrder>));
                    // file.xml is a relative path and lands in the process's current directory;
                    // the using block flushes and closes it.
                    using (FileStream fileStream = File.Create("file.xml"))
                    {
                        ser.Serialize(fileStream, orders);
                    }
                    // The same list is written again to a fixed path. If that folder is missing,
                    // StreamWriter throws DirectoryNotFoundException, which the catch prints,
                    // while file.xml is already written.
                    TextWriter textWriter = new StreamWriter("C:\\HMIS_ORDERING\\check.xml");
                    ser.Serialize(textWriter, orders);
                    textWriter.Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                }
            });
        }

        private DataTable GetData(string query, string facilityUid)
        {
            SqlCommand cmd = new SqlCommand(query);
            cmd.Parameters.AddWithValue("@facilityUid", (object)facilityUid ?? DBNull.Value);
            using (SqlConnection con = new SqlConnection(DatabaseConnection.getLocalConnectionString()))
            {
                using (SqlDataAdapter sda = new SqlDataAdapter())
                {
                    cmd.Connection = con;
                    sda.SelectCommand = cmd;
                    using (DataTable dt = new DataTable())
                    {
                        sda.Fill(dt);
                        return dt;
                    }
                }
            }
        }

        /// <summary>
        /// XmlSerializer shape of one order line inside a cOrderHeader.
        /// </summary>
        [XmlRoot(ElementName = "lines")]
        public class Lines
        {
            [XmlElement(ElementName = "partNo")]
            public string PartNo { get; set; }
            [XmlElement(ElementName = "description")]
            public string Description { get; set; }
            [XmlElement(ElementName = "orderQty")]
            public int OrderQty { get; set; }
        }

        /// <summary>
        /// Mirrors the cOrderHeader body in RampClass's envelope text, including the subCountry and
        /// routEmerg element names. The dates are plain strings, so their format is set by whoever
        /// fills them.
        /// </summary>
        [XmlRoot(ElementName = "cOrderHeader")]
        public class COrderHeader
        {
            [XmlElement(ElementName = "transactionId")]
            public int TransactionId { get; set; }
            [XmlElement(ElementName = "orderNo")]
            public double OrderNo { get; set; }
            [XmlElement(ElementName = "orderDate")]
            public string OrderDate { get; set; }
            [XmlElement(ElementName = "orderPrepDate")]
            public string OrderPrepDate { get; set; }
            [XmlElement(ElementName = "orderDeadline")]
            public string OrderDeadline { get; set; }
            [XmlElement(ElementName = "district")]
            public string District { get; set; }
            [XmlElement(ElementName = "subCountry")]
            public string SubCountry { get; set; }
            [XmlElement(ElementName = "facilityUid")]
            public string FacilityUid { get; set; }
            [XmlElement(ElementName = "cycle")]
            public string Cycle { get; set; }
            [XmlElement(ElementName = "orderType")]
            public string OrderType { get; set; }
            [XmlElement(ElementName = "warehouseZone")]
            public string WarehouseZone { get; set; }
            [XmlElement(ElementName = "warehouse")]
            public string Warehouse { get; set; }
            [XmlElement(ElementName = "routEmerg")]
            public string RoutEmerg { get; set; }
            [XmlElement(ElementName = "category")]
            public string Category { get; set; }
            /// <summary>
            /// XmlElement on a list writes each item as its own lines element directly under
            /// cOrderHeader, with no wrapping element.
            /// </summary>
            [XmlElement(ElementName = "lines")]
            public List<Lines> Lines { get; set; }
        }

        [XmlRoot(ElementName = "createOrder")]
        public class CreateOrder
        {
            [XmlElement(ElementName = "cOrderHeader")]
            public COrderHeader COrderHeader { get; set; }
        }

        [XmlRoot(ElementName = "Body")]
        public class Body
        {
            [XmlElement(ElementName = "createOrder")]
            public CreateOrder CreateOrder { get; set; }
        }

        /// <summary>
        /// XmlRoot names a type only when it is serialized as the root; nested types take their
        /// names from the XmlElement on the member holding them.
        /// </summary>
        [XmlRoot(ElementName = "Envelope")]
        public class Envelope
        {
            [XmlElement(ElementName = "Header")]
            public object Header { get; set; }
            [XmlElement(ElementName = "Body")]
            public Body Body { get; set; }
            /// <summary>
            /// Soapenv and Ccr are written as ordinary attributes named soapenv and ccr, not as
            /// namespace declarations.
            /// </summary>
            [XmlAttribute(AttributeName = "soapenv")]
            public string Soapenv { get; set; }
            [XmlAttribute(AttributeName = "ccr")]
            public string Ccr { get; set; }
            [XmlText]
            public string Text { get; set; }
        }
    }
}
