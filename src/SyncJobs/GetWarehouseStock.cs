/*
 * Pulls current warehouse stock from the IFS stock web service, one SOAP request per part number,
 * and lands it in SQL Server. GetWarehouseStockData first empties the stgLandavelStockData staging
 * table. Then, for each part number from GetOrderMetaData, it posts a getStock envelope and
 * deserializes the reply into the nested Envelope, EnvelopeBody and @return types. It copies each
 * returned item into a DataTable, bulk-copies that into the staging table and runs
 * proc_LoadLandavelStock. The staging table is emptied only once, so each run of the procedure
 * sees the rows of every part loaded earlier in the same call. A failure for one part is logged to
 * the console and the loop moves on to the next part.
 */
namespace SyncDhis2ElmisOrders.SyncJobs
{
    using SyncDhis2ElmisOrders.Configuration;
    using SyncDhis2ElmisOrders.SyncTasks;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Net;
    using System.Security;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    public class GetWarehouseStock
    {
        /// <summary>
        /// Supplies the part numbers that drive the loop; it is created with the object, so one
        /// instance serves every call.
        /// </summary>
        GetOrderMetaData getCommodities = new GetOrderMetaData();

        /// <summary>
        /// Runs synchronously, making one HTTP round trip and one database write per part number;
        /// it returns nothing, and failures only reach the console.
        /// </summary>
        public void GetWarehouseStockData()
        {

            //GET COMMODTIES LIST
            List<string> Commodities = getCommodities.getPartNumbers();

            //TRUNCATE STAGE TABLE
            using (SqlConnection conn = new SqlConnection(DatabaseConnection.getLocalConnectionString()))
            {
                conn.Open();

                // The truncate runs before any request is sent, so with an empty part list the
                // staging table is left empty and the procedure is never run.
                string stgStockTruncate = "TRUNCATE TABLE stgLandavelStockData";
                SqlCommand cmdStockTruncate = new SqlCommand(stgStockTruncate, conn);
                cmdStockTruncate.ExecuteNonQuery();
                Console.WriteLine("Stage Table Truncated Successfully");
                conn.Close();
            }

            // Each part number gets its own request, connection and bulk copy; with three parts
            // the procedure runs three times, each time over the staging rows accumulated so far.
            for (int i = 0; i < Commodities.Count; i++)
            {
                string commodity = Commodities[i];

                // This try covers the request, parsing and database steps for one part, so a
                // network error, a SOAP fault reply or a malformed body skips only that part.
                try
                {
                    //GET STOCK
                    string plain_ifsAuth = "YOUR_IFS_USERNAME" + ":" + "YOUR_IFS_PASSWORD";
                    // Basic authentication expects base64 of "user:password"; ISO-8859-1 maps each
                    // character of that text to one byte before it is encoded.
                    string ifsAuth = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(plain_ifsAuth));

                    string url = Properties.Config.Default.ifs_stock_url;
                    var stockRequest = (HttpWebRequest)WebRequest.Create(url);

                    // Because the header is added by hand, the credentials go out with the first
                    // request instead of after a 401 challenge.
                    stockRequest.Headers.Add("Authorization", "Basic " + ifsAuth);
                    stockRequest.ContentType = "text/xml;charset=\"utf-8\"";
                    stockRequest.Accept = "text/xml";
                    stockRequest.Method = "POST";

                    // The part number is XML-escaped with SecurityElement.Escape, so characters
                    // such as & or < cannot break the envelope; the rest of the envelope is fixed
                    // text.
                    string stockRequest_StockData = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:get=\"http://getstockdetails.managedhisintegration.webservices.ifsworld.com/\">\r\n" + "                                    <soapenv:Header/>\r\n" + "                                    <soapenv:Body>\r\n" + "                                        <get:getStock>\r\n" + "                                            <!--Optional:-->\r\n" + "                                            <partNo>" + SecurityElement.Escape(commodity) + "</partNo></get:getStock></soapenv:Body></soapenv:Envelope>";

                    // Disposing the writer flushes the body and closes the request stream, which
                    // has to happen before GetResponse is called.
                    using (var streamWriter = new StreamWriter(stockRequest.GetRequestStream()))
                    {
                        streamWriter.Write(stockRequest_StockData);
                    }

                    // GetResponse throws WebException on an HTTP error status such as 500, and
                    // that exception lands in the outer catch for this part.
                    var resp = (HttpWebResponse)stockRequest.GetResponse();
                    using (var streamReader = new StreamReader(resp.GetResponseStream()))
                    {
                        var result = streamReader.ReadToEnd();
                        using (StringReader stringReader = new StringReader(result))
                        {
                            using (XmlReader xmlReader = XmlReader.Create(stringReader))
                            {
                                // The serializer matches the SOAP Envelope and Body by namespace
                                // onto the nested types below; a reply whose root is not a SOAP
                                // Envelope makes Deserialize throw.
                                XmlSerializer stockDetails = new XmlSerializer(typeof(Envelope));
                                Envelope stock = (Envelope)stockDetails.Deserialize(xmlReader);
                                // The table is rebuilt for every part, so it holds only that
                                // part's rows. The columns actually added are built from a name
                                // only, so each has the default string type and holds its value as
                                // text until the bulk copy.
                                DataTable list = new DataTable("stgGetStockDetails");

                                DataColumn partNo = new DataColumn();
                                partNo.ColumnName = "part_number";
                                list.Columns.Add(new DataColumn("part_number"));

                                DataColumn description = new DataColumn();
                                description.ColumnName = "part_description";
                                list.Columns.Add(new DataColumn("part_description"));

                                DataColumn qty = new DataColumn();
                                qty.DataType = typeof(decimal);
                                qty.ColumnName = "qty";
                                list.Columns.Add(new DataColumn("qty"));

                                DataColumn expDate = new DataColumn();
                                expDate.DataType = typeof(DateTime);
                                expDate.ColumnName = "expiry_date";
                                list.Columns.Add(new DataColumn("expiry_date"));

                                DataColumn lastActivityDate = new DataColumn();
                                lastActivityDate.DataType = typeof(DateTime);
                                lastActivityDate.ColumnName = "lst_chg_date";
                                list.Columns.Add(new DataColumn("lst_chg_date"));

                                // If the reply has no Body or no getStockResponse element, the
                                // array is null and the foreach throws, which the outer catch logs
                                // for this part; an empty array simply adds no rows.
                                foreach (@return item in stock.Body.getStockResponse)
                                {
                                    DataRow row = list.NewRow();
                                    row["part_number"] = item.partNo;
                                    row["part_description"] = item.partDescription;
                                    row["qty"] = item.qtyOnhand;
                                    // XmlSerializer sets expirationDateSpecified only when an
                                    // expirationDate element was present, so a missing date leaves
                                    // expiry_date as DBNull instead of DateTime.MinValue.
                                    if (item.expirationDateSpecified)
                                    {
                                        row["expiry_date"] = item.expirationDate;
                                    }
                                    // lastActivityDate has no Specified flag, so a missing element
                                    // is stored as DateTime.MinValue.
                                    row["lst_chg_date"] = item.lastActivityDate;

                                    list.Rows.Add(row);
                                }

                                // A second connection is opened for every part, after the reply
                                // has been fully read.
                                using (SqlConnection conn = new SqlConnection(DatabaseConnection.getLocalConnectionString()))
                                {
                                    conn.Open();
                                    try
                                    {
                                        using (SqlBulkCopy sbc = new SqlBulkCopy(conn))
                                        {
                                            sbc.DestinationTableName = list.TableName;
                                            // The batch size equals the row count, so the whole
                                            // part goes in one batch; a count of 0, for an empty
                                            // reply, also means a single batch to SqlBulkCopy.
                                            sbc.BatchSize = list.Rows.Count;
                                            // This later assignment is the one in force, so rows
                                            // go to stgLandavelStockData, the table truncated
                                            // above. No column mappings are added, so columns are
                                            // matched by position.
                                            sbc.DestinationTableName = "stgLandavelStockData";
                                            sbc.WriteToServer(list);
                                            list.Clear();
                                        }

                                        //BRING TO ORDER TABLES 
                                        string procedureQuery_stockData = "EXEC proc_LoadLandavelStock";
                                        SqlCommand cmdLandavelStockData = new SqlCommand(procedureQuery_stockData, conn);
                                        cmdLandavelStockData.ExecuteNonQuery();

                                        Console.WriteLine("Stock Details loaded from Stage Table Successfully");
                                    }
                                    catch (SqlException sqlEx)
                                    {
                                        Console.WriteLine(sqlEx);
                                    }
                                    conn.Close();
                                }
                                Console.WriteLine("Stock Status Data Successfully Donwloaded");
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
        /// Root of the SOAP reply. XmlRoot and XmlType bind it to the SOAP 1.1 envelope namespace,
        /// so XmlSerializer matches the soapenv:Envelope element and its Header and Body children
        /// by that namespace.
        /// </summary>
        [Serializable()]
        [DesignerCategory("code")]
        [XmlType(AnonymousType = true, Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
        [XmlRoot(Namespace = "http://schemas.xmlsoap.org/soap/envelope/", IsNullable = false)]
        public class Envelope
        {
            private EnvelopeHeader headerField;

            private EnvelopeBody bodyField;

            public EnvelopeHeader Header
            {
                get
                {
                    return this.headerField;
                }
                set
                {
                    this.headerField = value;
                }
            }

            public EnvelopeBody Body
            {
                get
                {
                    return this.bodyField;
                }
                set
                {
                    this.bodyField = value;
                }
            }
        }

        /// <summary>
        /// Maps the SOAP header; only a WorkContext element in its own namespace is read, and
        /// XmlSerializer skips any other header content as unknown.
        /// </summary>
        [Serializable()]
        [DesignerCategory("code")]
        [XmlType(AnonymousType = true, Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
        public class EnvelopeHeader
        {
            private string workContextField;

            [XmlElement(Namespace = "http://oracle.com/weblogic/soap/workarea/")]
            public string WorkContext
            {
                get
                {
                    return this.workContextField;
                }
                set
                {
                    this.workContextField = value;
                }
            }
        }

        /// <summary>
        /// The reply body. Its getStockResponse property reads the getStockResponse wrapper element
        /// in the service namespace and gathers each return child, which has no namespace, into an
        /// array.
        /// </summary>
        [Serializable()]
        [DesignerCategory("code")]
        [XmlType(AnonymousType = true, Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
        public class EnvelopeBody
        {
            private @return[] getStockResponseField;

            /// <summary>
            /// XmlArray treats getStockResponse as a wrapper element, and XmlArrayItem names its
            /// items "return" in the empty namespace; IsNullable false means items are not written
            /// as xsi:nil.
            /// </summary>
            [XmlArray(Namespace = "http://getstockdetails.managedhisintegration.webservices.ifsworld.com/")]
            [XmlArrayItem("return", Namespace = "", IsNullable = false)]
            public @return[] getStockResponse
            {
                get
                {
                    return this.getStockResponseField;
                }
                set
                {
                    this.getStockResponseField = value;
                }
            }
        }

        /// <summary>
        /// One stock item in the reply; element names are matched case-sensitively to the property
        /// names, such as partNo and qtyOnhand.
        /// </summary>
        [Serializable()]
        [DesignerCategory("code")]
        [XmlType(AnonymousType = true)]
        [XmlRoot(Namespace = "", IsNullable = false)]
        public class @return
        {
            private string partNoField;

            private string partDescriptionField;

            private decimal qtyOnhandField;

            /// <summary>
            /// Paired with expirationDateFieldSpecified because the default DateTime on its own
            /// cannot tell a missing date from a real one.
            /// </summary>
            private System.DateTime expirationDateField;

            private bool expirationDateFieldSpecified;

            private System.DateTime lastActivityDateField;

            public string partNo
            {
                get
                {
                    return this.partNoField;
                }
                set
                {
                    this.partNoField = value;
                }
            }

            public string partDescription
            {
                get
                {
                    return this.partDescriptionField;
                }
                set
                {
                    this.partDescriptionField = value;
                }
            }

            public decimal qtyOnhand
            {
                get
                {
                    return this.qtyOnhandField;
                }
                set
                {
                    this.qtyOnhandField = value;
                }
            }

            public System.DateTime expirationDate
            {
                get
                {
                    return this.expirationDateField;
                }
                set
                {
                    this.expirationDateField = value;
                }
            }

            /// <summary>
            /// XmlIgnore keeps the flag itself out of the XML, while XmlSerializer still follows
            /// the name-plus-Specified pattern and sets it when expirationDate is read.
            /// </summary>
            [XmlIgnore]
            public bool expirationDateSpecified
            {
                get
                {
                    return this.expirationDateFieldSpecified;
                }
                set
                {
                    this.expirationDateFieldSpecified = value;
                }
            }

            public System.DateTime lastActivityDate
            {
                get
                {
                    return this.lastActivityDateField;
                }
                set
                {
                    this.lastActivityDateField = value;
                }
            }
        }

        /// <summary>
        /// Maps a getStockResponse root element with repeated return children;
        /// GetWarehouseStockData deserializes through Envelope, not through this type.
        /// </summary>
        [Serializable()]
        [DesignerCategory("code")]
        [XmlType(AnonymousType = true, Namespace = "http://getstockdetails.managedhisintegration.webservices.ifsworld.com/")]
        [XmlRoot(Namespace = "http://getstockdetails.managedhisintegration.webservices.ifsworld.com/", IsNullable = false)]
        public class getStockResponse
        {
            private GetWarehouseStock.@return[] returnField;

            [XmlElement("return", Namespace = "")]
            public GetWarehouseStock.@return[] @return
            {
                get
                {
                    return this.returnField;
                }
                set
                {
                    this.returnField = value;
                }
            }
        }
    }
}
