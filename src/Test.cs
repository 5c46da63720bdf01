/*
 * Declares a second XML shape for order batches. PurchaseOrder is the orders root with one order
 * element per cOrderHeader, and each header holds its fields plus an items wrapper whose lines
 * entries are read into OrderItems. XmlSerializer matches these element names exactly, including
 * case.
 */
namespace SyncDhis2ElmisOrders.Models
{
    using System.Xml.Serialization;
    public class Test
    {
        [XmlRoot("orders")]
        public class PurchaseOrder
        {
            /// <summary>
            /// XmlElement on the array means order elements repeat directly under orders, with no
            /// wrapper element around them.
            /// </summary>
            [XmlElement("order")]
            public cOrderHeader[] OrderList { get; set; }
        }

        public class cOrderHeader
        {
            [XmlElement("transactionId")]
            public int transactionId { get; set; }

            [XmlElement("orderNo")]
            public string orderNo { get; set; }

            /// <summary>
            /// DateTime elements must be in XML date-time form; any other text makes
            /// deserialization throw.
            /// </summary>
            [XmlElement("orderDate")]
            public System.DateTime orderDate { get; set; }

            [XmlElement("orderPrepDate")]
            public System.DateTime orderPrepDate { get; set; }

            [XmlElement("orderDeadline")]
            public System.DateTime orderDeadline { get; set; }

            [XmlElement("district")]
            public string district { get; set; }

            [XmlElement("subCountry")]
            public string subCountry { get; set; }

            [XmlElement("facilityUid")]
            public string facilityUid { get; set; }

            [XmlElement("cycle")]
            public string cycle { get; set; }

            [XmlElement("orderType")]
            public string orderType { get; set; }

            [XmlElement("warehouseZone")]
            public string warehouseZone { get; set; }

            [XmlElement("warehouse")]
            public string warehouse { get; set; }

            [XmlElement("routEmerg")]
            public string routEmerg { get; set; }            

            [XmlElement("category")]
            public string category { get; set; }

            /// <summary>
            /// Reads as an items wrapper whose children are each named lines, with one OrderItems
            /// per child.
            /// </summary>
            [XmlArray("items")]
            [XmlArrayItem("lines")]
            public OrderItems[] items { get; set; }

            }

        /// <summary>
        /// XmlRoot applies only when an OrderItems is serialized on its own; inside cOrderHeader,
        /// the element name lines comes from XmlArrayItem.
        /// </summary>
        [XmlRoot("lines")]
        public class OrderItems
        {

            [XmlElement("partNo")]
            public string partNo { get; set; }


            [XmlElement("description")]
            public string description { get; set; }


            [XmlElement("orderQty")]
            public int orderQty { get; set; }
        }

    }
}
