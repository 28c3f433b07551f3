// Stand-in for System.Data.DataTableExtensions.AsDataView(DataTable) of the .NET Framework's
// System.Data.DataSetExtensions: the package served for netstandard2.0 leaves it out.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Beltezo.BLL.Archive")]

namespace System.Data
{
    // Internal, so that a project on the full framework, which has the real one, does not see two.
    internal static class DataTableAsDataView
    {
        /// <summary>A new view of every row of the table.</summary>
        public static DataView AsDataView(this DataTable table)
        {
            return new DataView(table);
        }
    }
}
