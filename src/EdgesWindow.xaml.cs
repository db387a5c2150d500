/*
 * Shows the edges from a log's statistics in a grid and two charts, and can let the user pick
 * edges from them. The constructor sets the selection mode, restores the saved row limit and calls
 * FillTable. FillTable rebuilds the filter from the chosen start and end activities, refills the
 * grid up to that limit, keeps the previous selection and then calls updateCntChart to rebuild
 * both charts from the grid rows. Clicking a time-chart point selects the row with the same edge
 * name, and the confirm button copies the selected edges into selectResult and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.ComponentModel;

using LiveCharts;
using LiveCharts.Wpf;

using myPMlib;

namespace myPMgui
{
    public partial class EdgesWindow : Window
    {
        /// <summary>
        /// Start and end activities chosen through the activity picker; null or empty means that
        /// end of the edge is not restricted.
        /// </summary>
        public List<Activity> startActivitiesList = null;
        public List<Activity> endActivitiesList = null;
        private LogInfo logInfo;
        /// <summary>
        /// SHOW hides the confirm button, SELECT_ONE allows a single row and SELECT_MULTY allows
        /// several.
        /// </summary>
        public enum Mode { SHOW = 0, SELECT_ONE, SELECT_MULTY}
        private Mode mode;

        private Filter filter = null;

        /// <summary>
        /// Stays false until the constructor has finished setup, so FillTable ignores calls raised
        /// while the controls are created and the saved text is assigned.
        /// </summary>
        private bool formInitialized = false;
        /// <summary>
        /// Filled by the confirm button; stays null if the window closes without confirming or with
        /// no rows selected.
        /// </summary>
        public List<Edge> selectResult = null;

        #region Control

        //---------------------------- Control ---------------------------------
        public EdgesWindow(LogInfo logInfo, Mode mode = Mode.SHOW, List<Edge> selected = null)
        {
            this.mode = mode;
            filter = new Filter(logInfo);

            this.logInfo = logInfo;
            InitializeComponent();

            switch (mode)
            {
                case Mode.SHOW:
                    dGrid.SelectionMode = DataGridSelectionMode.Extended;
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

            // Assigning Text raises TextChanged, which FillTable ignores here because
            // formInitialized is still false. An empty saved value falls back to 100.
            tbTopRows.Text = myPMgui.Properties.Settings.Default.EdgesTopRows;
            if(String.IsNullOrEmpty(tbTopRows.Text))
            {
                tbTopRows.Text = "100";
            }

            formInitialized = true;
            FillTable();

            // Preselects the caller's edges after the grid is filled; null leaves nothing
            // selected.
            SelectItems(selected);
        }

        /// <summary>
        /// Single mode is cleared through SelectedItem and Extended through SelectedItems; the
        /// constructor sets no other mode.
        /// </summary>
        private void ClearSelected()
        {
            switch (dGrid.SelectionMode)
            {
                case DataGridSelectionMode.Single:
                    dGrid.SelectedItem = null;
                    break;
                case DataGridSelectionMode.Extended:
                    dGrid.SelectedItems.Clear();
                    break;
            }
        }

        /// <summary>
        /// Selects every grid row whose (v1, v2) pair matches an edge in the list, so edges from
        /// other lists or rebuilt rows still match. In Single mode each match replaces the previous
        /// one, so the last matching row stays selected. A null list leaves the current selection
        /// as it is.
        /// </summary>
        private void SelectItems(List<Edge> selected = null)
        {
            if (selected != null)
            {
                ClearSelected();

                foreach (DgRow row in dGrid.Items)
                {
                    if ((from x in selected where ((x.v1 == row.v1) && (x.v2 == row.v2)) select x).ToList().Count > 0)
                    {
                        dGrid.ScrollIntoView(row);
                        switch (dGrid.SelectionMode)
                        {
                            case DataGridSelectionMode.Single:
                                dGrid.SelectedItem = row;
                                break;
                            case DataGridSelectionMode.Extended:
                                dGrid.SelectedItems.Add(row);
                                break;
                        }
                    }
                }
                dGrid.Focus();
            }
        }

        /// <summary>
        /// Selects the rows whose formatted edge name equals edgeName, the same text used for the
        /// chart labels; in Extended mode every row with that name is selected.
        /// </summary>
        private void SelectItem(string edgeName)
        {
            ClearSelected();

            foreach (DgRow row in dGrid.Items)
            {
                if (row.e.ToStringFormat(logInfo, false) == edgeName)
                {
                    dGrid.ScrollIntoView(row);
                    switch (dGrid.SelectionMode)
                    {
                        case DataGridSelectionMode.Single:
                            dGrid.SelectedItem = row;
                            break;
                        case DataGridSelectionMode.Extended:
                            dGrid.SelectedItems.Add(row);
                            break;
                    }
                }
            }
            dGrid.Focus();
        }

        // заполнение таблицы
        public void FillTable()
        {
            if (!formInitialized) return;

            List<DgRow> dataList = new List<DgRow>();


            // The filter is rebuilt from scratch on each call, so removed start or end activities
            // stop applying. Each condition keeps only edges whose start or end activity id is in
            // the chosen list.
            filter.ClearCondition();
            if (startActivitiesList != null && startActivitiesList.Count > 0)
                filter.AddCondition(Filter.FilterType.START, Filter.Operator.IN, (from x in startActivitiesList select x.Id).ToList());
            if (endActivitiesList != null && endActivitiesList.Count > 0)
                filter.AddCondition(Filter.FilterType.END, Filter.Operator.IN, (from x in endActivitiesList select x.Id).ToList());


            // The selected rows are copied before ItemsSource is replaced, because the new list
            // holds new DgRow objects; they are matched back by (v1, v2) after the refill.
            List<DgRow> selected = new List<DgRow>();
            foreach (DgRow row in dGrid.SelectedItems)
            {
                selected.Add(row);
            }
            ClearSelected();


            List<Edge> dataFullList = logInfo.statistics.edgesList;
            foreach (Edge edge in dataFullList)
            {
                if (filter.IsEdgeMeetsTheCondititons(edge))
                {
                    dataList.Add(new DgRow(edge, logInfo));
                }
                // The limit is checked after each match, so with a limit of 100 the loop stops as
                // soon as the 100th matching edge is added. Rows keep the order of edgesList.
                if (dataList.Count >= tbTopRows.Text.ToInt()) break;
            }


            dGrid.ItemsSource = dataList;

            SelectItems((from x in selected select x.e).ToList());

            // The label shows the total number of edges in the statistics, not the number of rows
            // displayed after filtering and limiting.
            lbRowsCnt.Content = myPMgui.Properties.Resources.rows + ": " + dataFullList.Count.ToString(); // строк
            updateCntChart();
        }

        // открытие окна выбора начальных активностей
        private void btActivitiesStart_Click(object sender, RoutedEventArgs e)
        {
            ActivitiesWindow activitiesWindow = new ActivitiesWindow(logInfo, ActivitiesWindow.Mode.SELECT_MULTY, startActivitiesList, ActivitiesWindow.AwFilter.ALL);
            activitiesWindow.ShowDialog();
            // The picker's result replaces the previous start list, and the button shows the
            // chosen names before the grid is refilled.
            startActivitiesList = activitiesWindow.selectResult;
            btActivitiesStart.Content = ActivitiesWindow.GetActivitiesNames(startActivitiesList);

            FillTable();
        }

        // открытие окна выбора конечных активностей
        private void btActivitiesEnd_Click(object sender, RoutedEventArgs e)
        {
            ActivitiesWindow activitiesWindow = new ActivitiesWindow(logInfo, ActivitiesWindow.Mode.SELECT_MULTY, endActivitiesList, ActivitiesWindow.AwFilter.ALL);
            activitiesWindow.ShowDialog();
            endActivitiesList = activitiesWindow.selectResult;
            btActivitiesEnd.Content = ActivitiesWindow.GetActivitiesNames(endActivitiesList);

            FillTable();
        }
        //---------------------------- End Control -----------------------------
        #endregion Control

        #region TextBox Validation
        //---------------------- TextBox validation ------------------------
        // обработчик изменения строки количества строк
        private void tbTopRows_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every edit of the row limit refills the grid and the charts at once.
            FillTable();
        }

        // проверка на ввод только числовых значений
        void NumberValidation(object sender, TextCompositionEventArgs e)
        {
            // Any non-digit in the typed text marks the input as handled, so it is not inserted;
            // for example, typing "a" is rejected and "5" passes.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }
        //---------------------- End TextBox validation --------------------
        #endregion TextBox Validation

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Saves the row limit, which the constructor reads back the next time the window
            // opens.
            myPMgui.Properties.Settings.Default.EdgesTopRows = tbTopRows.Text;
            myPMgui.Properties.Settings.Default.Save();
        }

        private void btConfirmSelect_Click(object sender, RoutedEventArgs e)
        {
            // No selection gives null rather than an empty list; the loop below then has nothing
            // to add.
            if (dGrid.SelectedItems.Count > 0)
            {
                selectResult = new List<Edge>();
            }
            else
            {
                selectResult = null;
            }

            foreach (DgRow row in dGrid.SelectedItems)
            {   
                selectResult.Add(row.e);
            }

            Close();
        }

        public static string GetEdgesNames(LogInfo logInfo, List<Edge> list)
        {
            // Returns "..." for a null or empty list; otherwise one "start -> end" line per edge,
            // joined by newlines.
            if (list == null || list.Count == 0) return "...";
            return String.Join("\n", (from x in list select logInfo.activityList.GetActivityName(x.v1) + " -> " + logInfo.activityList.GetActivityName(x.v2)).ToList());
        }

        #region Charts
        /// <summary>
        /// Grid row wrapper: activity names are looked up once when the row is built, while the
        /// count and times are read from the edge each time the grid asks for them.
        /// </summary>
        private class DgRow
        {
            public Edge e;

            public DgRow(Edge e, LogInfo logInfo)
            {
                this.e = e;
                this.v1str = logInfo.activityList.GetActivityName(e.v1);
                this.v2str = logInfo.activityList.GetActivityName(e.v2);
            }
            public int Cnt { get { return e.cnt; } }

            public TimeSpan MinTime { get { return e.minTime(); } }

            public TimeSpan MedianTime { get { return e.medianTime(); } }

            public TimeSpan MaxTime { get { return e.maxTime(); } }
            public int v1 { get { return e.v1; } }
            public int v2 { get { return e.v2; } }

            public string v1str { get; set; }
            public string v2str { get; set; }
        }

        //---------------------- Graphics ---------------------
        public SeriesCollection cntChartData { get; set; }
        public string[] cntChartXlabels { get; set; }

        public SeriesCollection timeChartData { get; set; }
        public string[] timeChartXlabels { get; set; }
        public Func<double, string> timeSpanFormatter { get; set; }

        public void updateCntChart()
        {
            // Chart axis values are seconds; for example, 90061 is shown as "01 01:01:01".
            timeSpanFormatter = value => TimeSpan.FromSeconds(value).ToString(@"dd\ hh\:mm\:ss");

            ChartValues<int> cntValues = new ChartValues<int>();
            ChartValues<int> minTimeValues = new ChartValues<int>();
            ChartValues<int> medianTimeValues = new ChartValues<int>();
            ChartValues<int> maxTimeValues = new ChartValues<int>();
            List<string> edgesNames = new List<string>();

            
            // Rows are read from last to first, so index 0 of every series and label array is the
            // last grid row. Chart point keys follow the same order.
            for (int i = dGrid.Items.Count - 1; i >= 0; i--)
            {
                DgRow item = (DgRow)dGrid.Items[i];
                cntValues.Add(item.Cnt);
                minTimeValues.Add((int)item.MinTime.TotalSeconds);
                medianTimeValues.Add((int)item.MedianTime.TotalSeconds);
                maxTimeValues.Add((int)item.MaxTime.TotalSeconds);
                edgesNames.Add(item.e.ToStringFormat(logInfo, false));
            }
             
            cntChartData = new SeriesCollection
            {
                new RowSeries
                {
                    Title = myPMgui.Properties.Resources.Count,  // Количество
                    Values = cntValues
                }
            };
            // Each bar gets 36 pixels, so 100 rows make the chart 3600 pixels tall.
            cntChart.Height = cntValues.Count * 36; // объявлена высота
            cntChartXlabels = edgesNames.ToArray();


            timeChartData = new SeriesCollection
            {
                new LineSeries
                {
                    Values = minTimeValues,
                    Title = myPMgui.Properties.Resources.MinTime
                },
                new LineSeries
                {
                    Values = medianTimeValues,
                    Title = myPMgui.Properties.Resources.MedianTime
                },
                new LineSeries
                {
                    Values = maxTimeValues,
                    Title = myPMgui.Properties.Resources.MaxTime
                }
            };
            timeChartXlabels = edgesNames.ToArray();
            
          
            // обновляем графики
            DataContext = null;
            // Clearing DataContext first makes every binding re-evaluate when it is set back, so
            // the new series, labels and formatter are picked up.
            DataContext = this;
        }

        private void timeChart_DataClick(object sender, ChartPoint chartPoint)
        {
            timeChart.ConvertToPixels(chartPoint.AsPoint(), 0, 0);
            // chartPoint.Key is the point's index in the series, which matches the position of its
            // name in timeChartXlabels, so clicking a point selects the row with that edge name.
            SelectItem(timeChartXlabels[chartPoint.Key]);
            dGrid.Focus();
        }

        //------------------------------ End Graphics ------------------------------

        #endregion Charts
    }
}
