/*
 * Shows every row of one trace in a grid, building a DataTable with case id, time and activity
 * name plus one column per user trace and event column of the log.
 */
using myPMlib;
using System.Data;
using System.Windows;

namespace myPMgui {
	/// <summary>
	/// Interaction logic for TraceViewWindow.xaml
	/// </summary>
	public partial class TraceViewWindow : Window {
		Trace graph;

		public TraceViewWindow(LogInfo logInfo, Trace graph) {
			this.graph = graph;
			InitializeComponent();
			DataTable dt = new DataTable();
			// Indexes the first sorted row, so the trace must hold at least one row.
			Title = "Просмотр строк case_id=" + graph.sortedCaseRows[0].caseId;
			dt.Columns.AddRange(new DataColumn[] {
				new DataColumn("Case id"),
				new DataColumn("DateTime", typeof(System.DateTime)),
				new DataColumn("activity")
			});

			foreach (LogInfo.UserColumn uc in logInfo.TraceUserColumns) {
				dt.Columns.Add(new DataColumn(uc.Name));
			}

			foreach (LogInfo.UserColumn uc in logInfo.EventUserColumns) {
				dt.Columns.Add(new DataColumn(uc.Name));
			}

			foreach (Row row in graph.sortedCaseRows) {
				DataRow dr = dt.NewRow();
				dr["Case id"] = row.caseId;
				dr["DateTime"] = row.datetime;
				dr["activity"] = logInfo.activityList.GetActivityName(row.activityId);

				// Each key must name a column added above, otherwise the DataRow indexer throws.
				foreach (string key in row.userEventColumns.columns.Keys) {
					dr[key] = row.userEventColumns.columns[key];
				}
				foreach (string key in row.userTraceColumns.columns.Keys) {
					dr[key] = row.userTraceColumns.columns[key];
				}
				dt.Rows.Add(dr);
			}
			dgTrace.ItemsSource = dt.AsDataView();
		}
	}
}
