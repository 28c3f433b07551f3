// Stand-in for System.Data.DataTableExtensions.AsDataView(DataTable) of the .NET Framework's
// System.Data.DataSetExtensions: the package served for netstandard2.0 leaves it out.
namespace System.Data
{
    public static class DataTableAsDataView
    {
        /// <summary>A new view of every row of the table.</summary>
        public static DataView AsDataView(this DataTable table)
        {
            return new DataView(table);
        }
    }
}
