// Stand-in for the IFS ERP's SOAP web services (not IFS itself): an HttpListener server with a stock list
// of its own (stock.csv beside it). It serves the stock service's getStock and the order service's
// createOrder and GetStuff, keeps the orders it accepts, and checks no password.
namespace Ifs
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;
    using System.Xml.Linq;

    public class StockRecord
    {
        public string partNo, partDescription, qtyOnhand, expirationDate, lastActivityDate;
    }

    public class IfsServer : IDisposable
    {
        static readonly XNamespace soapenv = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace stockNs = "http://getstockdetails.managedhisintegration.webservices.ifsworld.com/";

        readonly HttpListener listener = new HttpListener();
        readonly List<StockRecord> stock;
        public readonly List<string> AcceptedOrders = new List<string>();

        public IfsServer(string prefix, string stockFile)
        {
            stock = File.ReadLines(stockFile).Skip(1).Where(line => line.Trim().Length > 0).Select(line => line.Split(','))
                .Select(f => new StockRecord { partNo = f[0], partDescription = f[1], qtyOnhand = f[2], expirationDate = f[3], lastActivityDate = f[4] })
                .ToList();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(Serve);
        }

        public static int Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:48080/";
            using (new IfsServer(prefix, Path.Combine(AppContext.BaseDirectory, "stock.csv")))
            {
                Console.WriteLine("IFS stand-in listening on " + prefix);
                Task.Delay(-1).Wait();
            }
            return 0;
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                int status = 200;
                string answer;
                try
                {
                    XDocument request = XDocument.Load(context.Request.InputStream);
                    string path = context.Request.Url.AbsolutePath.TrimEnd('/');
                    XElement operation = request.Root.Element(soapenv + "Body")?.Elements().FirstOrDefault();
                    if (path == "/webservices/GetStockDetails" && operation?.Name.LocalName == "getStock")
                        answer = GetStock(Value(operation, "partNo"));
                    else if (path == "/webservices/CCreateDhisOrderMangement" && operation?.Name.LocalName == "createOrder")
                        answer = CreateOrder(operation.Descendants("cOrderHeader").FirstOrDefault());
                    else if (path == "/webservices/CCreateDhisOrderMangement" && operation?.Name.LocalName == "GetStuff")
                        answer = GetStuff(operation.Name.Namespace);
                    else
                    {
                        status = 404;
                        answer = "no such service or operation: " + path;
                    }
                }
                catch (Exception e)
                {
                    status = 500;
                    answer = e.Message;
                }
                byte[] body = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/xml; charset=utf-8";
                await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                context.Response.Close();
            }
        }

        static string Value(XElement element, string name)
        {
            return element?.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value.Trim();
        }

        string GetStock(string partNo)
        {
            var records = stock.Where(s => s.partNo == partNo).Select(s => new XElement("return",
                new XElement("partNo", s.partNo),
                new XElement("partDescription", s.partDescription),
                new XElement("qtyOnhand", s.qtyOnhand),
                new XElement("expirationDate", s.expirationDate + "T00:00:00"),
                new XElement("lastActivityDate", s.lastActivityDate + "T00:00:00")));
            return Envelope(new XElement(stockNs + "getStockResponse", records));
        }

        // Accepts an order with a facility and lines of stocked parts in positive quantities.
        string CreateOrder(XElement order)
        {
            var lines = order == null ? new List<XElement>() : order.Elements("lines").ToList();
            string reason = null;
            if (string.IsNullOrEmpty(Value(order, "facilityUid")))
                reason = "The order has no facility.";
            else if (lines.Count == 0)
                reason = "The order has no lines.";
            foreach (XElement line in lines)
            {
                string partNo = Value(line, "partNo");
                if (reason == null && !stock.Any(s => s.partNo == partNo))
                    reason = "Part " + partNo + " is not in the warehouse's stock list.";
                if (reason == null && !(decimal.TryParse(Value(line, "orderQty"), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal qty) && qty > 0))
                    reason = "Part " + partNo + " has an order quantity that is not above 0.";
            }
            string reference = "";
            lock (AcceptedOrders)
            {
                if (reason == null)
                {
                    reference = "IFS-" + (AcceptedOrders.Count + 1).ToString("D5");
                    AcceptedOrders.Add(reference);
                }
            }
            return new XElement("dhisorder",
                new XElement("transactionId", reference),
                new XElement("statusCode", reason == null ? "SUCCESS" : "FAILED"),
                new XElement("statusMessage", reason ?? "Order " + Value(order, "orderNo") + " created as " + reference + ".")).ToString();
        }

        string GetStuff(XNamespace ns)
        {
            lock (AcceptedOrders)
            {
                return Envelope(new XElement(ns + "GetStuffResponse",
                    new XElement(ns + "GetStuffResult", AcceptedOrders.Select(r => new XElement(ns + "orderRef", r)))));
            }
        }

        static string Envelope(XElement content)
        {
            return new XElement(soapenv + "Envelope", new XAttribute(XNamespace.Xmlns + "soapenv", soapenv),
                new XElement(soapenv + "Header"), new XElement(soapenv + "Body", content)).ToString();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
