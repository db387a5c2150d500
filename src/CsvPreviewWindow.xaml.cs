/*
 * Shows the first 100 records of the source CSV log in a grid, with columns taken from the header.
 */
using System.Data;
using System.Linq;
using System.Windows;
using myPMlib;

namespace myPMgui
{
    /// <summary>
    /// первые 100 строк csv журнала
    /// </summary>
    public partial class CsvPreviewWindow : Window
    {
        public CsvPreviewWindow(LogInfo logInfo)
        {
            InitializeComponent();
            DataTable dt = new DataTable();
            using (var reader = new CsvReader(logInfo.sourceLogPath))
            {
                foreach (var name in reader.Header)
                    dt.Columns.Add(name);
                // Reading stops at end of file or at 100 rows. Each record is cut to the header's
                // column count, because DataTable rejects rows with extra values.
                for (var record = reader.ReadRecord(); record != null && dt.Rows.Count < 100; record = reader.ReadRecord())
                    dt.Rows.Add(record.Take(dt.Columns.Count).ToArray<object>());
            }
            dgPreview.ItemsSource = dt.AsDataView();
        }
    }
}
