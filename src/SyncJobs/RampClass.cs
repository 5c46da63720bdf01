/*
 * Builds SOAP order messages and exchanges them with an order web service. CallWebService builds a
 * fixed GetStuff envelope with LINQ to XML, posts it with HttpClient, then reads a result element
 * from the reply. CreateSoapEnvelope walks the facility codes from GetOrderMetaData and queries
 * each one's order headers and lines through GetData. It turns every returned row into its own
 * createOrder envelope holding a single line. CreateWebRequest and
 * InsertSoapEnvelopeIntoWebRequest form the HttpWebRequest pair for sending such an envelope: the
 * request is configured first, then the document is written into its body.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Xml.Serialization;
using System.Data;
using System.Xml;
using SyncDhis2ElmisOrders.Configuration;
using SyncDhis2ElmisOrders.SyncTasks;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Linq;
using System.Data.SqlClient;
using SyncDhis2ElmisOrders.Models;

namespace SyncDhis2ElmisOrders.SyncJobs
{
    /// <summary>
    /// Flat holder for one order row: header values such as district, facility, warehouse and
    /// deadline sit on the same object as the commodity and quantity.
    /// </summary>
    public class Record
    {
        public string Category;
        public string Code;
        public object Comments;
        public string Commodity;
        public string Cycle;
        public DateTime DateOrderEntered;
        public DateTime DateOrderPrepared;
        public string District;
        public string Facility;
        public DateTime OrderDeadline;
        public double OrderNo;
        public string OrderType;
        public int Quantity;
        public string RoutineEmergency;
        public string SubCounty;
        public string Warehouse;
        public string WarehouseZone;
        public int Index;
        public string Text;
    }

    public class Records
    {
        public List<Record> Record;
    }

    /// <summary>
    /// Top-level shape pairing a Columns value with the Records row list.
    /// </summary>
    public class WaosXmlOrder
    {
        public Columns Columns;
        public Records Records;
    }

    public class RampClass
    {
        /// <summary>
        /// Used as HttpClient.Timeout. A call running past 22 seconds is cancelled, and through the
        /// blocking .Result calls this surfaces as an AggregateException wrapping a
        /// TaskCanceledException.
        /// </summary>
        private static TimeSpan _timeout = new TimeSpan(0, 0, 22);
        /// <summary>
        /// Read from settings when the class is first used; every CallWebService call posts to this
        /// address.
        /// </summary>
        private static string _apiUrl = Properties.Config.Default.ifs_order_url;
        private static string _apiUsername = "<API_USERNAME>";
        private static string _apiPassword = "<API_PASSWORD>";

        /// <summary>
        /// Sends one fixed request and blocks until the answer arrives. Nothing is returned, so the
        /// only outputs are the console dump of the reply and any exception.
        /// </summary>
        public void CallWebService()
        {
                XNamespace soapenv = "http://schemas.xmlsoap.org/soap/envelope/";
                // The same namespace qualifies the request elements and is used to find
                // GetStuffResult in the reply, so the lookup only succeeds if the service answers
                // in this namespace.
                XNamespace ccr = "http://mynamespace.com";
                XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
                XNamespace xsd = "http://www.w3.org/2001/XMLSchema";

                // Envelope declares the xsi, xsd and soap prefixes, and its Body carries GetStuff
                // with a client element holding the username and password.
                var xdoc = new XDocument(
                    new XDeclaration("1.0", "UTF-8", "no"),
                    new XElement(soapenv + "Envelope",
                    new XAttribute(XNamespace.Xmlns + "xsi", xsi),
                    new XAttribute(XNamespace.Xmlns + "xsd", xsd),
                    new XAttribute(XNamespace.Xmlns + "soap", soapenv),
			        new XElement(soapenv + "Body",
			            new XElement(ccr + "GetStuff",
				            new XElement(ccr + "client",
				            new XElement(ccr + "Username", _apiUsername),
				            new XElement(ccr + "Password", _apiPassword)))))
                );
                
            try
            {
                // The handler unpacks gzip or deflate replies before XDocument.Load reads them.
                // Disposing the client at the end of the block also disposes this handler.
                using (var httpClient = new HttpClient(new HttpClientHandler
                {
                    AutomaticDecompression = System.Net.DecompressionMethods.GZip |
                        System.Net.DecompressionMethods.Deflate
                }))
                {
                    httpClient.Timeout = _timeout;
                    var request = new HttpRequestMessage();

                    request.RequestUri = new Uri(_apiUrl);
                    request.Method = HttpMethod.Post;
                    // XDocument.ToString leaves out the XML declaration, so the posted UTF-8 body
                    // starts at the Envelope element.
                    request.Content = new StringContent(xdoc.ToString(), Encoding.UTF8, "text/xml");
                    // Clear affects only request headers. Content-Type lives on the content and is
                    // set below, and SOAPAction is added after the clear so it survives.
                    request.Headers.Clear();

                    // Accept is placed on the client's default headers, which are merged into this
                    // request when it is sent.
                    httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("text/xml"));
                    request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/xml");
                    request.Headers.Add("SOAPAction", "http://203.0.113.10:48080/webservices/CCreateDhisOrderMangement");

                    Task<HttpResponseMessage> response = httpClient.SendAsync(request);
                    // A non-success status raises a bare Exception, which the general catch
                    // rethrows.
                    if (!response.Result.IsSuccessStatusCode)
                    {
                        throw new Exception();
                    }

                    Task<Stream> result = response.Result.Content.ReadAsStreamAsync();
                    Stream fetchStream = result.Result;
                    StreamReader readStream = new StreamReader(fetchStream);

                    // The whole reply body is parsed as XML; a body that is not XML throws
                    // XmlException here.
                    var xDoc = XDocument.Load(readStream); 

                    Console.WriteLine(xDoc);
                    // FirstOrDefault yields null when the reply has no GetStuffResult element;
                    // ToString on it then throws NullReferenceException, which reaches the general
                    // catch.
                    var res2 = xDoc.Descendants(ccr + "GetStuffResult").FirstOrDefault().ToString();
                }
            }
            catch (AggregateException ex)
            {
                // A timeout is unwrapped so callers see TaskCanceledException; any other aggregate
                // failure propagates as the aggregate.
                if (ex.InnerException is TaskCanceledException)
                {
                    throw ex.InnerException;
                }
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// Prepares a POST that declares XML in both directions. The body must then be written with
        /// InsertSoapEnvelopeIntoWebRequest before the response is requested.
        /// </summary>
        private static HttpWebRequest CreateWebRequest(string url, string action)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Headers.Add("SOAPAction", action);
            webRequest.ContentType = "text/xml;charset=\"utf-8\"";
            webRequest.Accept = "text/xml";
            webRequest.Method = "POST";
            return webRequest;
        }

        //Create soap envelope flow

        private List<XmlDocument> CreateSoapEnvelope()
        {
            // One envelope per query row, so an order with three lines yields three envelopes in
            // this list.
            List<XmlDocument> envelopes = new List<XmlDocument>();
            GetOrderMetaData facilityList = new GetOrderMetaData();

            List<string> facList = facilityList.getFacilities();

            for (int i = 0; i < facList.Count; i++)
            {
                string facilityCode = facList[i];
                // The try spans a whole facility. A row that fails to convert or parse skips the
                // rest of that facility's rows, keeps the envelopes already added, and moves on to
                // the next code.
                try
                {
                    // The partNo != '' test rejects rows where the LEFT JOIN found no line (partNo
                    // NULL), so only headers with lines return. Grouping by every selected column
                    // merges identical header-line rows, and MAX(OrderNo) equals the grouped
                    // OrderNo.
                    DataTable dt = GetData("SELECT MAX(A.OrderNo) as OrderNo, A.orderDate, A.orderPrepDate, A.orderDeadline, A.district, A.subCounty, A.facilityUid, A.cycle, A.orderType, A.warehouse, A.warehouseZone, A.routeEmerg, A.category,  B.partNo, B.description, B.orderQty FROM cOrderHeader A " +
                      " LEFT JOIN Lines B ON A.OrderNo = B.OrderNo WHERE 1=1 AND partNo != ''  AND facilityUid = @facilityUid GROUP BY A.OrderNo, A.orderDate, A.orderPrepDate, A.orderDeadline, A.district, A.subCounty, A.facilityUid, A.cycle, A.orderType, A.warehouse, A.warehouseZone, A.routeEmerg, A.category, B.partNo, B.description, B.orderQty", facilityCode);

                    foreach (DataRow dr in dt.Rows)
                    {
                        Models.LandavelOrder.ProgramOrder order = new Models.LandavelOrder.ProgramOrder();

                        // Declared inside the row loop, so each envelope carries transactionId 1.
                        int transId = 1;

                        // The column is aliased OrderNo but read as orderNo; DataRow name lookup
                        // falls back to a case-insensitive match, so this resolves.
                        order.orderNo = dr["orderNo"].ToString();
                        string orderNo = order.orderNo;
                        // Dates pass through their string form under the current culture. A NULL
                        // column gives an empty string, and Convert.ToDateTime then throws
                        // FormatException.
                        order.orderDate = Convert.ToDateTime(dr["orderDate"].ToString());
                        DateTime orderDate = order.orderDate;
                        order.orderPrepDate = Convert.ToDateTime(dr["orderPrepDate"].ToString());
                        DateTime orderPrepDate = order.orderPrepDate;
                        order.orderDeadline = Convert.ToDateTime(dr["orderDeadline"].ToString());
                        DateTime orderDeadline = order.orderDeadline;
                        order.district = dr["district"].ToString();
                        string district = order.district;
                        order.subCounty = dr["subCounty"].ToString();
                        string subCounty = order.subCounty;
                        order.facilityUid = dr["facilityUid"].ToString();
                        string facilityUid = order.facilityUid;
                        order.cycle = dr["cycle"].ToString();
                        string cycle = order.cycle;
                        order.orderType = dr["orderType"].ToString();
                        string orderType = order.orderType;
                        order.warehouse = dr["warehouse"].ToString();
                        string warehouse = order.warehouse;
                        order.warehouseZone = dr["warehouseZone"].ToString();
                        string warehouseZone = order.warehouseZone;
                        order.routeEmerg = dr["routeEmerg"].ToString();
                        string routEmerg = order.routeEmerg;
                        order.category = dr["category"].ToString();
                        string category = order.category;
                        Models.LandavelOrder.OrderedItem line = new Models.LandavelOrder.OrderedItem();

                        line.partNo = dr["partNo"].ToString();
                        string partNo = line.partNo;
                        line.description = dr["description"].ToString();
                        string description = line.description;
                        // A NULL or non-integer quantity such as 5.00 throws FormatException here.
                        var qty = line.orderQty = Convert.ToInt32(dr["orderQty"].ToString());

                        order.OrderedItems = new Models.LandavelOrder.OrderedItem[] { line };

                        // Values are spliced in as raw text, with dates written as two-digit day,
                        // two-digit month and four-digit year. The element names subCountry and
                        // routEmerg differ from the column names.
                        string soapString = @"<?xml version=""1.0"" encoding=""utf-8""?>
                            <soapenv:Envelope xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:ccr=""http://ccreatedhisordermangement.managedhisintegration.webservices.ifsworld.com/"">
                            <soapenv:Header/>
                            <soapenv:Body><ccr:createOrder>
                                <cOrderHeader>
                                    <transactionId>" + transId.ToString() + "</transactionId><orderNo>" + orderNo + "</orderNo><orderDate>" + orderDate.ToString("dd/MM/yyyy") + "</orderDate><orderPrepDate>" + orderPrepDate.ToString("dd/MM/yyyy") + "</orderPrepDate><orderDeadline>" + orderDeadline.ToString("dd/MM/yyyy") + "</orderDeadline><district>" + district + "</district><subCountry>" + subCounty + "</subCountry><facilityUid>" + facilityUid + "</facilityUid><cycle>" + cycle + "</cycle><orderType>" + orderType + "</orderType><warehouseZone>" + warehouseZone + "</warehouseZone><warehouse>" + warehouse + "</warehouse><routEmerg>" + routEmerg + "</routEmerg><category>" + category + "</category><lines><partNo>" + partNo + "</partNo> <description>" + description + "</description> <orderQty>" + qty.ToString() + "</orderQty> </lines> </cOrderHeader></ccr:createOrder></soapenv:Body></soapenv:Envelope>";

                        // CDATA lets district, subCountry and description hold characters such as
                        // & or < without breaking LoadXml. Other fields go in unescaped, so such a
                        // character there makes LoadXml throw XmlException.
                        string xmlSchemaString = soapString.Replace("<district>", "<district><![CDATA[").Replace("</district>", "]]></district>").Replace("<subCountry>", "<subCountry><![CDATA[").Replace("</subCountry>", "]]></subCountry>").Replace("<description>", "<description><![CDATA[").Replace("</description>", "]]></description>");

                        XmlDocument soapEnvelopeXml = new XmlDocument();
                        soapEnvelopeXml.LoadXml(xmlSchemaString);

                        transId++;
                        envelopes.Add(soapEnvelopeXml);
                    }
                }

                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
            return envelopes;
        }

        /// <summary>
        /// Obtaining the stream fixes the request's headers and starts the body, so
        /// CreateWebRequest's settings must already be in place; later header changes throw
        /// InvalidOperationException.
        /// </summary>
        private static void InsertSoapEnvelopeIntoWebRequest(XmlDocument soapEnvelopeXml, HttpWebRequest webRequest)
        {
            using (Stream stream = webRequest.GetRequestStream())
            {
                soapEnvelopeXml.Save(stream);
            }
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
                        // Fill opens the closed connection itself and closes it again once the
                        // rows are read.
                        sda.Fill(dt);
                        return dt;
                    }
                }
            }
        }
    }
}
