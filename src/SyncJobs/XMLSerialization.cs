/*
 * Declares plain data holders for the columns of a WAOS report. Each column type is a pair of
 * public fields, an int Index and a string Text, with no behaviour or checks, and Columns gathers
 * one field of each type. The type names line up with the stgWAOS_Report columns that PostXmlOrder
 * selects.
 */
namespace SyncDhis2ElmisOrders.SyncJobs
{
    using System;
    using System.ComponentModel;

    #region WAOS XML report columns

    /// <summary>
    /// Every column class has this same shape; Index defaults to 0 and Text to null until a caller
    /// sets them.
    /// </summary>
    public class Category
    {
        public int Index;

        public string Text;
    }

    public class Code
    {
        public int Index;

        public string Text;
    }

    public class Comments
    {
        public int Index;

        public string Text;
    }

    public class Commodity
    {
        public int Index;

        public string Text;
    }

    public class Cycle
    {
        public int Index;

        public string Text;
    }

    public class DateOrderEntered
    {
        public int Index;

        public string Text;
    }

    public class DateOrderPrepared
    {
        public int Index;

        public string Text;
    }

    public class District
    {
        public int Index;

        public string Text;
    }

    public class Facility
    {
        public int Index;

        public string Text;
    }

    public class OrderDeadline
    {
        public int Index;

        public string Text;
    }

    public class OrderNo
    {
        public int Index;

        public string Text;
    }

    public class OrderType
    {
        public int Index;

        public string Text;
    }

    public class Quantity
    {
        public int Index;

        public string Text;
    }

    public class RoutineEmergency
    {
        public int Index;

        public string Text;
    }

    public class SubCounty
    {
        public int Index;

        public string Text;
    }

    public class Warehouse
    {
        public int Index;

        public string Text;
    }

    public class WarehouseZone
    {
        public int Index;

        public string Text;
    }

    /// <summary>
    /// Each field is null until assigned, so code reading Columns must check a field before using
    /// its Index or Text. The column types are reference types, so one instance can be shared
    /// between several Columns objects.
    /// </summary>
    public class Columns
    {
        public Category Category;
        public Code Code;
        public Comments Comments;
        public Commodity Commodity;
        public Cycle Cycle;
        public DateOrderEntered DateOrderEntered;
        public DateOrderPrepared DateOrderPrepared;
        public District District;
        public Facility Facility;
        public OrderDeadline OrderDeadline;
        public OrderNo OrderNo;
        public OrderType OrderType;
        public Quantity Quantity;
        public RoutineEmergency RoutineEmergency;
        public SubCounty SubCounty;
        public Warehouse Warehouse;
        public WarehouseZone WarehouseZone;
    }

    #endregion
}
