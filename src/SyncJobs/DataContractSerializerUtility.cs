namespace SyncDhis2ElmisOrders.SyncJobs
{
    // StrapSets and PostXmlOrder_byFacility construct a serializer of this kind and call none of its members.
    interface ISerialization
    {
    }

    class DataContractSerializerUtility : ISerialization
    {
    }
}
