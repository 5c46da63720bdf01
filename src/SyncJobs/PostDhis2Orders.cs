/*
 * Sends DHIS2 orders held in the local database to the IFS order web service and records the
 * outcome. GenerateDhis2Order walks every facility from GetOrderMetaData and every transaction id
 * that GetTransactionId_byFacility returns for it. For each pair, CreateSoapEnvelope reads the
 * order header from cOrderHeader and Lines, and orderLines adds one lines element per part, both
 * through GetData. The envelope is parsed to check its shape and to pull the transaction id back
 * out, then posted with Basic authentication. The dhisorder reply is read into IfsOrders, and
 * cOrderHeader is updated with the IFS reference, a status of 1 for SUCCESS or 2 otherwise, and
 * the message.
 */
namespace SyncDhis2ElmisOrders.SyncJobs
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SyncDhis2ElmisOrders.Configuration;
    using SyncDhis2ElmisOrders.SyncTasks;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Net;
    using System.Security;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    public class PostDhis2Orders
    {
        /// <summary>
        /// Created once per instance; facilities are fetched once per call to GenerateDhis2Order,
        /// and transaction ids once per facility.
        /// </summary>
        GetOrderMetaData getFacilities = new GetOrderMetaData();
        GetTransactionId_byFacility getTransactions = new GetTransactionId_byFacility();

        public void GenerateDhis2Order()
        {
            //GET FACILITY CODE
            List<string> facilities = getFacilities.getFacilities();

            // Filled from the transactionId element of the built envelope and then used as the key
            // of the update; it is only read after that assignment.
            int transaction_id; 

            // The for loop has no braces, so its body is the foreach, and every transaction of
            // facility i is sent before facility i+1. With two facilities holding 3 and 1
            // transactions, four envelopes are built and posted.
            for (int i = 0; i < facilities.Count; i++)
            foreach (int transactionId in getTransactions.getTransactions(facilities[i]))
            {
                string facilityCode = facilities[i];

                // Each transaction has its own try, so a failure while building, parsing or
                // sending its envelope is logged and the next transaction still runs.
                try
                {
                    //SEND TO IFS
                    string ifsUsername = SyncDhis2ElmisOrders.Properties.Config.Default.api_username;
                    string ifsPassword = SyncDhis2ElmisOrders.Properties.Config.Default.api_password;
                    string plain_ifsAuth = ifsUsername + ":" + ifsPassword;

                    // Basic authentication takes base64 of "username:password", with the text
                    // turned into bytes as ISO-8859-1.
                    string ifsAuth = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(plain_ifsAuth));
                    string url = SyncDhis2ElmisOrders.Properties.Config.Default.ifs_order_url;

                    // A new request object is made for each transaction because an HttpWebRequest
                    // can be sent only once.
                    var post_Order = (HttpWebRequest)WebRequest.Create(url);

                    post_Order.Headers.Add("Authorization", "Basic " + ifsAuth);
                    post_Order.ContentType = "text/xml;charset=\"utf-8\"";
                    post_Order.Accept = "text/xml";
                    post_Order.Method = "POST";

                    // CreateSoapEnvelope returns null when its query finds no row or fails;
                    // LoadXml then throws and the outer catch logs it.
                    String soapBody = CreateSoapEnvelope(facilityCode, transactionId);

                    //DETERMINE IF XML IS WELL-FORMED
                    XmlDocument soapDoc = new XmlDocument();
                    // LoadXml throws on text that is not well-formed XML, which stops this
                    // transaction before anything is sent. By default it also drops
                    // whitespace-only text between elements, and the index lookups below rely on
                    // that.
                    soapDoc.LoadXml(soapBody);

                    // Name is the qualified name including the prefix, so this matches only
                    // because the envelope is built with the soapenv prefix.
                    if (soapDoc.DocumentElement.Name == "soapenv:Envelope")
                    {
                        XmlElement soapEnvelope = soapDoc.DocumentElement;
                        XmlNodeList soapEnvelopeBody = soapEnvelope.ChildNodes;

                        // With whitespace dropped, child 0 of the envelope is soapenv:Header and
                        // child 1 is soapenv:Body.
                        if (soapEnvelopeBody[1].Name == "soapenv:Body")
                        {

                            // The built Body holds a single ccr:createOrder element, so this loop
                            // runs once per envelope.
                            foreach (XmlNode order in soapEnvelopeBody[1].ChildNodes)
                            {
                                // Walks Body, then createOrder, then cOrderHeader, then its first
                                // child, transactionId; InnerText is the id written by
                                // CreateSoapEnvelope, for example "42".
                                string transactionID = soapEnvelopeBody[1].FirstChild.FirstChild.FirstChild.InnerText;

                                if (transactionID != null)
                                {
                                    // int.Parse throws on empty or non-numeric text, and the outer
                                    // catch logs it.
                                    transaction_id = int.Parse(transactionID);

                                    //SEND ORDER TO IFS
                                    try
                                    {
                                        // GetRequestStream opens the connection, so a network
                                        // failure surfaces here; closing the writer finishes the
                                        // request body.
                                        using (var streamWriter = new StreamWriter(post_Order.GetRequestStream()))
                                        {
                                            streamWriter.Write(soapBody);
                                        }

                                        // An HTTP error status makes GetResponse throw
                                        // WebException, and the order row is then left unchanged.
                                        var resp = (HttpWebResponse)post_Order.GetResponse();
                                        using (var streamReader = new StreamReader(resp.GetResponseStream()))
                                        {
                                            var result = streamReader.ReadToEnd();

                                            //GET IFS RESPONSE
                                            XmlSerializer serializer = new XmlSerializer(typeof(IfsOrders));
                                            using (var reader = new StringReader(result))
                                            {
                                                var ifsOrders = (IfsOrders)serializer.Deserialize(reader);

                                                string ifsOrderRef = ifsOrders.TransactionId;
                                                string ifsOrderStatus = ifsOrders.StatusCode;
                                                string ifsOrderStatusMessage = ifsOrders.StatusMessage;
                                                int orderStatus;

                                                // Equals is case-sensitive and throws if statusCode
                                                // was missing from the reply: "SUCCESS" gives 1,
                                                // while "Success" or "FAILED" gives 2.
                                                if (ifsOrderStatus.Equals("SUCCESS"))
                                                {
                                                    orderStatus = 1;
                                                }
                                                else
                                                {
                                                    orderStatus = 2;
                                                }

                                                //UPDATE ORDER
                                                using (SqlConnection conn = new SqlConnection(DatabaseConnection.getLocalConnectionString()))
                                                {
                                                    conn.Open();

                                                    // The update is parameterized and keyed on
                                                    // transaction_id, so every cOrderHeader row of that
                                                    // transaction gets the same reference, status and
                                                    // message.
                                                    string updateQuery = "update [dbo].[cOrderHeader] set orderRef= @orderRef, orderStatus= @orderStatus , orderStatusMessage= @orderStatusMessage  WHERE transaction_id = @transactionId ";
                                                    SqlCommand updateCmd = new SqlCommand(updateQuery, conn);
                                                    // A null reference or message from the reply is
                                                    // stored as an empty string rather than NULL.
                                                    updateCmd.Parameters.AddWithValue("@orderRef", ifsOrderRef ?? string.Empty);
                                                    updateCmd.Parameters.AddWithValue("@orderStatus", orderStatus);
                                                    updateCmd.Parameters.AddWithValue("@orderStatusMessage", ifsOrderStatusMessage ?? string.Empty);
                                                    updateCmd.Parameters.AddWithValue("@transactionId", transaction_id.ToString());

                                                    // A failed update is only logged with its stack
                                                    // trace; the finally closes the connection either
                                                    // way.
                                                    try
                                                    {
                                                        updateCmd.ExecuteNonQuery();
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Console.WriteLine(e.StackTrace);
                                                    }
                                                    finally
                                                    {
                                                        conn.Close();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Console.WriteLine(e);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// Builds the createOrder SOAP envelope for one facility and transaction. The query joins
        /// cOrderHeader, Lines and stgLandavelCustomerData and yields one row per part, but the
        /// loop returns on the first row, so only that row's header fields are used. The order's
        /// lines come from orderLines instead. It returns null if no row is found or any step
        /// throws.
        /// </summary>
        private String CreateSoapEnvelope(string facility_code, int transaction_id)
        {
            try
            {
                // The facility code and transaction id go in as SQL parameters, and a null
                // facility code is passed as an empty string.
                DataTable sourceTable = GetData("SELECT DISTINCT A.transaction_id, MAX(A.OrderNo) as OrderNo, A.orderDate, A.orderPrepDate, A.orderDeadline, A.district, A.subCounty, A.facilityUid, A.cycle, A.orderType, A.warehouse, A.warehouseZone, A.routeEmerg, A.category, B.partNo, B.description, B.orderQty,   CASE      WHEN A.category NOT IN('FAMILY PLANNING COMMODITIES (LANDAVEL)', 'MATERNAL HEALTH COMMODITIES') AND LEFT(B.partNo, 3) = 'PSM'          THEN(SELECT DISTINCT customerId FROM[dbo].[stgLandavelCustomerData] WHERE RIGHT(customerId, 1) NOT LIKE '[A]' AND RIGHT(customerId, 1) NOT LIKE '[N]' AND associationNo = A.facilityUid AND LEFT(customerId, 3) LIKE 'PSM')     WHEN A.category IN('FAMILY PLANNING COMMODITIES (LANDAVEL)', 'MATERNAL HEALTH COMMODITIES') AND LEFT(B.partNo, 3) = 'PSM'          THEN(SELECT TOP 1 customerId FROM[dbo].[stgLandavelCustomerData] WHERE RIGHT(customerId, 1) = '[A]' AND associationNo = A.facilityUid AND LEFT(customerId, 3) LIKE 'PSM')      /* WHEN A.category IN('FAMILY PLANNING COMMODITIES (LANDAVEL)', 'MATERNAL HEALTH COMMODITIES') AND LEFT(B.partNo, 3) NOT LIKE 'PSM'        THEN(SELECT TOP 1 customerId FROM[dbo].[stgLandavelCustomerData] WHERE RIGHT(customerId, 1) = '[A]' AND associationNo = A.facilityUid AND LEFT(customerId, 3) LIKE 'PSM') */      ELSE 'NON-PSM'  END customerId  FROM cOrderHeader A  INNER JOIN Lines B ON A.OrderNo = B.OrderNo INNER JOIN[dbo].[stgLandavelCustomerData] C ON A.facilityUid = C.associationNo  WHERE 1 = 1 AND B.partNo IS NOT NULL AND partNo <> '' AND facilityUid = @facilityCode AND A.transaction_id = @transactionId  GROUP BY A.transaction_id, A.OrderNo, A.orderDate, A.orderPrepDate, A.orderDeadline, A.district, A.subCounty, A.facilityUid, A.cycle, A.orderType,  A.warehouse, A.warehouseZone, A.routeEmerg, A.category, B.partNo, B.description, B.orderQty, c.customerId",
                    new SqlParameter("@facilityCode", facility_code ?? string.Empty), new SqlParameter("@transactionId", transaction_id));

                foreach (DataRow row in sourceTable.Rows)
                {
                    Models.LandavelOrder.ProgramOrder order = new Models.LandavelOrder.ProgramOrder();
                    
                    int transactionID = Convert.ToInt32(row["transaction_id"]);

                    var orderNo = order.orderNo = row["orderNo"].ToString();
                    // Each date is turned to text and parsed back with Convert.ToDateTime under
                    // the current culture, so the stored values must round-trip in that culture or
                    // the whole envelope fails.
                    var orderDate = order.orderDate = Convert.ToDateTime(row["orderDate"].ToString());
                    var preparationDate = order.orderPrepDate = Convert.ToDateTime(row["orderPrepDate"].ToString());
                    var deadline = order.orderDeadline = Convert.ToDateTime(row["orderDeadline"].ToString());
                    var district = order.district = row["district"].ToString();
                    var subCounty = order.subCounty = row["subCounty"].ToString();
                    var code = order.facilityUid = row["facilityUid"].ToString();
                    var cycle = order.cycle = row["cycle"].ToString();
                    var orderType = order.orderType = row["orderType"].ToString();
                    var warehouse = order.warehouse = row["warehouse"].ToString();
                    var warehouseZone = order.warehouseZone = row["warehouseZone"].ToString();
                    var routeEmerg = order.routeEmerg = row["routeEmerg"].ToString();
                    var category = order.category = row["category"].ToString();

                    var line = new Models.LandavelOrder.OrderedItem();
                    var partNo = line.partNo = row["partNo"].ToString();
                    var description = line.description = row["description"].ToString();
                    var orderQty = line.orderQty = Convert.ToInt32(row["orderQty"].ToString());

                    order.OrderedItems = new Models.LandavelOrder.OrderedItem[] { line };

                    // Lines are looked up by facility and order number, not by transaction, so
                    // every distinct part on that order number is included.
                    var lines = orderLines(code, orderNo);

                    // Text fields are XML-escaped with SecurityElement.Escape, and dates are
                    // written day first as dd/MM/yyyy. The lines text is appended as is because
                    // orderLines has already escaped its parts, and a null lines value adds
                    // nothing.
                    string soapoutput = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:ccr=\"http://ccreatedhisordermangement.managedhisintegration.webservices.ifsworld.com/\">\r\n" +
                                        "                                        <soapenv:Header/>\r\n" +
                                        "                                        <soapenv:Body>\r\n" +
                                        "                                        <ccr:createOrder>\r\n" +
                                        "                                            <cOrderHeader>\r\n" +
                                        "                                                <transactionId>" + transactionID.ToString() + "</transactionId>" +
                                        "<orderNo>" + SecurityElement.Escape(orderNo) + "</orderNo>" +
                                        "<orderDate>" + orderDate.ToString("dd/MM/yyyy") + "</orderDate>" +
                                        "<orderPrepDate>" + preparationDate.ToString("dd/MM/yyyy") + "</orderPrepDate>" +
                                        "<orderDeadline>" + deadline.ToString("dd/MM/yyyy") + "</orderDeadline>" +
                                        "<district>" + SecurityElement.Escape(district) + "</district>" +
                                        "<subCountry>" + SecurityElement.Escape(subCounty) + "</subCountry>" +
                                        "<facilityUid>" + SecurityElement.Escape(code) + "</facilityUid>" +
                                        "<cycle>" + SecurityElement.Escape(cycle) + "</cycle>" +
                                        "<orderType>" + SecurityElement.Escape(orderType) + "</orderType>" +
                                        "<warehouseZone>" + SecurityElement.Escape(warehouseZone) + "</warehouseZone>" +
                                        "<warehouse>" + SecurityElement.Escape(warehouse) + "</warehouse>" +
                                        "<routEmerg>" + SecurityElement.Escape(routeEmerg) + "</routEmerg>" +
                                        "<category>" + SecurityElement.Escape(category) + "</category>" +
                                                                                            lines +
                                        "</cOrderHeader>" +
                                        "</ccr:createOrder>" +
                                        "</soapenv:Body>" +
                                        "</soapenv:Envelope>";
                    transactionID++;

                    // Returning inside the loop means each call yields at most one envelope, taken
                    // from whichever row the query returns first.
                    return soapoutput;
                }
            }
            catch (Exception e)
            {
                // Errors are only written to the console; the caller sees null.
                Console.WriteLine(e);
            }
            return null;
        }

        /// <summary>
        /// Maps the IFS reply: a root dhisorder element with transactionId, statusCode and
        /// statusMessage children; a missing child leaves its property null.
        /// </summary>
        [System.Xml.Serialization.XmlRootAttribute(ElementName = "dhisorder")]
        public class IfsOrders
        {
            [XmlElement(ElementName = "transactionId")]
            public string TransactionId { get; set; }
            [XmlElement(ElementName = "statusCode")]
            public string StatusCode { get; set; }
            [XmlElement(ElementName = "statusMessage")]
            public string StatusMessage { get; set; }
        }

        /// <summary>
        /// Concatenates one lines element per distinct part of the order, matching on order number
        /// and facility and skipping rows whose partNo is null or empty.
        /// </summary>
        private string orderLines(string facility_code, string order_no)
        {
            // Starts as null, so an order with no matching lines returns null, and appending that
            // null to the envelope adds no text.
            string soapoutputLines = null;

            try
            {
                DataTable sourceTableLines = GetData("SELECT DISTINCT partNo, description, orderQty FROM [dbo].[Lines] A INNER JOIN [dbo].cOrderHeader B ON A.OrderNo = B.OrderNo WHERE A.OrderNo = @orderNo AND facilityUid = @facilityCode AND partNo IS NOT NULL AND partNo <>'' ",
                    new SqlParameter("@orderNo", order_no ?? string.Empty),
                    new SqlParameter("@facilityCode", facility_code ?? string.Empty));

                foreach (DataRow lineRow in sourceTableLines.Rows)
                {
                    //LINES 
                    string soapoutputlinenos = "<lines>\r\n" +
                                    "                                    <!--Optional:-->" +
                                    "<partNo>" + SecurityElement.Escape(lineRow["partNo"]?.ToString()) + "</partNo>" +
                                    "<description>" + SecurityElement.Escape(lineRow["description"]?.ToString()) + "</description>" +
                                    "<orderQty>" + lineRow["orderQty"]?.ToString() + "</orderQty>" +
                                    "</lines>";

                    // In C#, null plus text is just the text, so the first line needs no special
                    // case; each += builds a new string.
                    soapoutputLines += soapoutputlinenos;
                }

                return soapoutputLines;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return null;

        }

        /// <summary>
        /// Runs one parameterized query on a new connection and returns its rows;
        /// SqlDataAdapter.Fill opens the closed connection itself and closes it again, so no Open
        /// call is needed.
        /// </summary>
        private DataTable GetData(string query, params SqlParameter[] parameters)
        {
            SqlCommand CommandFetchData = new SqlCommand(query);
            // A SqlParameter can belong to only one command's collection, so callers pass new
            // parameter objects on every call.
            CommandFetchData.Parameters.AddRange(parameters);

            using (SqlConnection Connect = new SqlConnection(DatabaseConnection.getLocalConnectionString()))

            using (SqlDataAdapter RetrieveData = new SqlDataAdapter())
            {
                CommandFetchData.Connection = Connect;
                RetrieveData.SelectCommand = CommandFetchData;

                using (var table = new DataTable())
                {
                    RetrieveData.Fill(table);
                    return table;
                }
            }
        }
    }
}
