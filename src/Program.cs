/*
 * Runs each sync job once, strictly one after another: every awaited job finishes before the next
 * starts, and the synchronous calls block Main until they return. An exception from any job ends
 * Main, so the jobs after it do not run.
 */
namespace SyncDhis2ElmisOrders
{
    using SyncDhis2ElmisOrders.SyncJobs;
    using System.Threading.Tasks;

    class Program
    {
        /// <summary>
        /// args is never read; the run order comes only from the sequence of calls below.
        /// </summary>
        static async Task Main(string[] args)
        {
            UploadCsvOrder uploadCsvOrder = new UploadCsvOrder();
            await uploadCsvOrder.loadCsv();

            RampClass rampClass = new RampClass();
            rampClass.CallWebService();

            GetWarehouseStock getWarehouseStock = new GetWarehouseStock();
            getWarehouseStock.GetWarehouseStockData();

            PostDhis2Orders postDhis2Orders = new PostDhis2Orders();
            postDhis2Orders.GenerateDhis2Order();

            StrapSets strapSets = new StrapSets();
            await strapSets.generateOrder();

            PostXmlOrder_byFacility postXmlOrder_byFacility = new PostXmlOrder_byFacility();
            await postXmlOrder_byFacility.generateOrder();

            test grabOrder = new test();
            grabOrder.grabOrder();

            PostXmlOrder postXmlOrder = new PostXmlOrder();
            await postXmlOrder.generateOrder();
        }
    }
}
