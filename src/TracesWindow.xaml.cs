/*
 * Lists traces read from the log statistics in a grid with count and min, median and max times,
 * filtered by the one-edge checkbox and optional start and end activity lists and capped by a row
 * limit. The window either just shows traces or lets the user pick one or several, whose keys come
 * back through selectResult when the confirm button is pressed. Control changes call FillTable,
 * which rebuilds the filter and the grid and restores the selection by trace key. The checkbox and
 * row limit are saved to settings on close.
 */
using myPMlib;
using myPMlib.Statistics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace myPMgui {
	/// <summary>
	/// Interaction logic for TracesWindow.xaml
	/// </summary>
	public partial class TracesWindow : Window {
		public enum Mode {
			SHOW, SELECT_ONE, SELECT_MULTY
		}
		public List<Activity> startActivitiesList;
		public List<Activity> endActivitiesList;
		private LogInfo logInfo;
		Mode mode;
		Filter filter;
		/// <summary>
		/// Stays false until the constructor has loaded the saved control values, so a TextChanged
		/// raised while they are set returns early from FillTable.
		/// </summary>
		bool formInitialized = false;
		public List<string> selectResult;

		public TracesWindow(LogInfo logInfo, Mode mode = Mode.SHOW, List<string> selected = null) {
			this.mode = mode;
			filter = new Filter(logInfo);
			this.logInfo = logInfo;
			InitializeComponent();
			switch (mode) {
				case Mode.SHOW:
					dGrid.SelectionMode = DataGridSelectionMode.Single;
					// In SHOW mode the confirm button is hidden, so selectResult stays null.
					btConfirmSelect.Visibility = Visibility.Hidden;
					break;
				case Mode.SELECT_ONE:
					dGrid.SelectionMode = DataGridSelectionMode.Single;
					break;
				case Mode.SELECT_MULTY:
					dGrid.SelectionMode = DataGridSelectionMode.Extended;
					break;
			}

			dGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
			cbShowOneEdgeTraces.IsChecked = Properties.Settings.Default.TracesCbShowOneEdge;
			tbTopRows.Text = Properties.Settings.Default.TracesTbTopRows;
			if (string.IsNullOrEmpty(tbTopRows.Text)) {
				tbTopRows.Text = "100";
			}
			formInitialized = true;
			FillTable();
			SelectItems(selected);
		}

		private void ClearSelected() {
			switch (dGrid.SelectionMode) {
				case DataGridSelectionMode.Single:
					dGrid.SelectedItem = null;
					break;
				case DataGridSelectionMode.Extended:
					dGrid.SelectedItems.Clear();
					break;
			}
		}

		private void SelectItems(List<string> selected = null) {
			if (selected != null) {
				ClearSelected();
				foreach (DgRow item in dGrid.Items) {
					// In Single mode each match overwrites SelectedItem, so only the last matching
					// row ends up selected.
					if (selected.Where(x => x == item.TraceKey).ToList().Count > 0) {
						dGrid.ScrollIntoView(item);
						switch (dGrid.SelectionMode) {
							case DataGridSelectionMode.Single:
								dGrid.SelectedItem = item;
								break;
							case DataGridSelectionMode.Extended:
								dGrid.SelectedItems.Add(item);
								break;
						}
					}
				}
				dGrid.Focus();
			}
		}

		public void FillTable() {
			if (!formInitialized) return;

			List<DgRow> data = new List<DgRow>();
			// Conditions are rebuilt on every call, so the filter reflects the current checkbox
			// and activity lists.
			filter.ClearCondition();
			if (cbShowOneEdgeTraces.IsChecked != true) {
				filter.AddCondition(Filter.FilterType.ONE_EDGE_TRACE);
			}

			if (startActivitiesList?.Count > 0) {
				filter.AddCondition(Filter.FilterType.START, Filter.Operator.IN, startActivitiesList.Select(x => x.Id).ToList());
			}
			if (endActivitiesList?.Count > 0) {
				filter.AddCondition(Filter.FilterType.END, Filter.Operator.IN, endActivitiesList.Select(x => x.Id).ToList());
			}

			//Save selected record
			List<DgRow> selectedList = new List<DgRow>();
			// New DgRow objects are created below, so the selection is kept as trace keys and
			// restored by SelectItems after the grid is refilled.
			foreach (DgRow item in dGrid.SelectedItems) {
				selectedList.Add(item);
			}

			ClearSelected();
			List<Tuple<Trace, TraceData>> traces = logInfo.statistics.tracesFromFile();
			foreach (var trace in traces) {
				Trace graph = trace.Item1;
				TraceData traceData = trace.Item2;
				if (filter.IsGraphMeetsTheCondititons(graph)) {
					data.Add(new DgRow {
						Cnt = traceData.cnt,
						MinTime = traceData.minTime,
						MedianTime = traceData.medianTime,
						MaxTime = traceData.maxTime,
						ShortGraph = graph.ToStringFormat(logInfo, false),
						TraceKey = graph.ToString()
					});
				}
				// The check runs after each trace, matching or not; ToInt yields 0 for empty or
				// non-numeric text, so a limit of 0 stops after the first trace, while "100" stops
				// at the 100th matching row.
				if (data.Count >= tbTopRows.Text.ToInt()) break;
			}
			dGrid.ItemsSource = data;

			SelectItems(selectedList.Select(x => x.TraceKey).ToList());

			// The label counts all traces from the file, not the filtered rows shown.
			lbRowsCnt.Content = myPMgui.Properties.Resources.rows + ": " + traces.Count.ToString();
		}
		/// <summary>
		/// Grid row; TraceKey holds graph.ToString() and is the identity used for selection and
		/// results.
		/// </summary>
		private class DgRow {
			public int Cnt { get; set; }
			public TimeSpan MinTime { get; set; }
			public TimeSpan MedianTime { get; set; }
			public TimeSpan MaxTime { get; set; }
			public string ShortGraph { get; set; }
			public string TraceKey { get; set; }

		}

		private void cbShowOneEdgeTraces_Click(object sender, RoutedEventArgs e) {
			FillTable();
		}

		private void tbTopRows_TextChanged(object sender, TextChangedEventArgs e) {
			FillTable();
		}

		/// <summary>
		/// Rejects typed text that contains any non-digit character.
		/// </summary>
		private void NumberValidation(object sender, TextCompositionEventArgs e) {
			System.Text.RegularExpressions.Regex regex = new Regex("[^0-9]+");
			e.Handled = regex.IsMatch(e.Text);
		}

		private void btActivitiesStart_Click(object sender, RoutedEventArgs e) {
			ActivitiesWindow activitiesWindow = new ActivitiesWindow(logInfo, ActivitiesWindow.Mode.SELECT_MULTY, startActivitiesList, ActivitiesWindow.AwFilter.START);
			activitiesWindow.ShowDialog();
			// The dialog's selectResult replaces the list, and the table is refilled with the new
			// start condition.
			startActivitiesList = activitiesWindow.selectResult;
			btActivitiesStart.Content = ActivitiesWindow.GetActivitiesNames(startActivitiesList);
			FillTable();
		}

		private void btActivitiesEnd_Click(object sender, RoutedEventArgs e) {
			ActivitiesWindow activitiesWindow = new ActivitiesWindow(logInfo, ActivitiesWindow.Mode.SELECT_MULTY, endActivitiesList, ActivitiesWindow.AwFilter.END);
			activitiesWindow.ShowDialog();
			endActivitiesList = activitiesWindow.selectResult;
			btActivitiesEnd.Content = ActivitiesWindow.GetActivitiesNames(endActivitiesList);
			FillTable();
		}

		private void Window_Closing(object sender, CancelEventArgs e) {
			Properties.Settings.Default.TracesCbShowOneEdge = cbShowOneEdgeTraces.IsChecked == true;
			Properties.Settings.Default.TracesTbTopRows = tbTopRows.Text;
			Properties.Settings.Default.Save();
		}

		private void btConfirmSelect_Click(object sender, RoutedEventArgs e) {
			// selectResult is null when no row is selected, otherwise it holds the TraceKey of
			// each selected row.
			if (dGrid.SelectedItems.Count > 0) {
				selectResult = new List<string>();
			} else {
				selectResult = null;
			}
			foreach (DgRow item in dGrid.SelectedItems) {
				selectResult.Add(item.TraceKey);
			}
			Close();
		}

		public static string GetTraceNames(LogInfo logInfo, List<string> list) {
			if (list == null || list.Count == 0) {
				return "...";
			}


			// Names follow the order of tracesFromFile, not of list; keys matching no trace are
			// silently dropped.
			return string.Join("\n", logInfo.statistics.tracesFromFile().Where(x => list.Contains(x.Item1.ToString())).Select(x => x.Item1.ToStringFormat(logInfo, false)));
		}

	}
}
