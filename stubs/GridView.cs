// Stand-in for the grid control library's GridView, which no package registry serves: it holds
// only what the job manager calls, and deletes rows from the DataTable that it is bound to.
using System.Data;

namespace DevExpress.XtraGrid.Views.Grid
{
    /// <summary>
    /// A grid view bound to a DataTable.
    /// </summary>
    public class GridView
    {
        /// <summary>
        /// The table that the grid shows, such as JobManager.Instance.GetDataSource().
        /// </summary>
        public DataTable DataSource { get; set; }

        /// <summary>
        /// Deletes the row at the 0-based aRowHandle from DataSource.
        /// </summary>
        public void DeleteRow(int aRowHandle)
        {
            DataSource.Rows.RemoveAt(aRowHandle);
        }
    }
}
