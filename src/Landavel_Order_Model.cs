/*
 * Declares the XML shape of one order: ProgramOrder is the root element OrderHeader, bound to a
 * fixed XML namespace, and carries header fields plus an array of OrderedItem lines. Both types
 * are nested inside LandavelOrder, which has no members of its own.
 */
namespace SyncDhis2ElmisOrders.Models
{
    using System.Xml.Serialization;
    public class LandavelOrder
    {

    [System.Serializable]
    [XmlRoot("OrderHeader", Namespace = "http://www.medicalwarehouse.example", IsNullable=false)]
    public class ProgramOrder
    {
        public int transactionId;
        public string orderNo;
        public System.DateTime orderDate;
        public System.DateTime orderPrepDate;
        public System.DateTime orderDeadline;        
        public string district;
        public string subCounty;
        public string facilityUid;
        public string cycle;
        public string orderType;
        public string warehouse;
        public string warehouseZone;
        public string routeEmerg;        
        public string category;
        /// <summary>
        /// Serialized as a wrapper element named lines, whose children take the default element
        /// name OrderedItem.
        /// </summary>
        [XmlArray("lines")]
        public OrderedItem[] OrderedItems;
    }

    public class OrderedItem
    {
        public string partNo;
        public string description;
        public int orderQty;
    }

    }
}
