/*
 * Shows the activities of a LogInfo in a grid and lets the user view them or pick one or several.
 * The grid holds either every activity or only those listed as start or end activities in the log
 * statistics, with their counts. The constructor configures selection from Mode, checks a radio
 * button from AwFilter, builds an id-to-name lookup, fills the grid and preselects the given
 * activities. Each radio click refills the grid through FillTable, which keeps the selection by
 * id. Confirming stores the chosen rows as new Activity objects in selectResult and closes the
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using myPMlib;

namespace myPMgui
{
    /// <summary>
    /// Логика взаимодействия для ActivitiesWindow.xaml
    /// </summary>
    public partial class ActivitiesWindow : Window
    {
        /// <summary>
        /// Only picks which radio button starts checked, and so which rows the first FillTable
        /// shows.
        /// </summary>
        public enum AwFilter
        {
            ALL,
            START, 
            END
        }
        /// <summary>
        /// SHOW hides the confirm button, so nothing is returned. SELECT_ONE allows one selected
        /// row, and SELECT_MULTY allows several.
        /// </summary>
        public enum Mode {SHOW, SELECT_ONE, SELECT_MULTY}
        LogInfo logInfo;
        /// <summary>
        /// Built once in the constructor, because statistics rows carry only an id and a count and
        /// need this lookup for the name.
        /// </summary>
        Dictionary<ushort, string> activities;
        Mode mode = Mode.SHOW;
        /// <summary>
        /// Cnt stays 0 in the all-activities view, where its column is hidden.
        /// </summary>
        class DgRow {
            public DgRow (ushort Id, string Name, int Cnt = 0) {
                this.Id = Id;
                this.Name = Name;
                this.Cnt = Cnt;
            }
            public ushort Id { get; set; }
            public string Name { get; set; }
            public int Cnt { get; set; }
        }

        public ActivitiesWindow(LogInfo logInfo, Mode mode = Mode.SHOW, List<Activity> selected = null, AwFilter filter = AwFilter.ALL)
        {
            this.mode = mode;
            this.logInfo = logInfo;
            // Must run before the switches below, which set properties on controls created here.
            InitializeComponent();
            switch (mode) 
            {
                case Mode.SHOW:
                    dgActivities.SelectionMode = DataGridSelectionMode.Extended;
                    btConfirmSelect.Visibility = Visibility.Hidden;
                    break;
                case Mode.SELECT_ONE:
                    dgActivities.SelectionMode = DataGridSelectionMode.Single;
                    break;
                case Mode.SELECT_MULTY:
                    dgActivities.SelectionMode = DataGridSelectionMode.Extended;
                    break;
            }
            switch (filter)
            {
                case AwFilter.ALL:
                    rbAll.IsChecked = true;
                    break;
                case AwFilter.START:
                    rbStart.IsChecked = true;
                    break;
                case AwFilter.END:
                    rbEnd.IsChecked = true;
                    break;
            }

            dgActivities.SelectionUnit = DataGridSelectionUnit.FullRow;

            // ToDictionary throws if two activities share an Id.
            activities = logInfo.activityList.list.ToDictionary(x => x.Id, x => x.Name);
            FillTable();
            if (selected != null)
            {
                SelectItems(selected.Select(x => x.Id).ToList());
            }
        }

        /// <summary>
        /// Single mode is cleared through SelectedItem and Extended mode through the SelectedItems
        /// collection.
        /// </summary>
        private void ClearSelected()
        {
            switch (dgActivities.SelectionMode)
            {
                case DataGridSelectionMode.Single:
                    dgActivities.SelectedItem = null;
                    break;
                case DataGridSelectionMode.Extended:
                    dgActivities.SelectedItems.Clear();
                    break;
            }
        }

        /// <summary>
        /// A null list leaves the selection untouched, while an empty list only clears it. In
        /// Single mode each matching row replaces the previous one, so the last match in grid order
        /// stays selected.
        /// </summary>
        private void SelectItems(List<ushort> selected = null)
        {
            if (selected != null)
            {
                ClearSelected();
                foreach (var item in dgActivities.Items)
                {
                    if (selected.Where(x => x == ((DgRow)item).Id).ToList().Count > 0)
                    {
                        dgActivities.ScrollIntoView(item);
                        switch (dgActivities.SelectionMode)
                        {
                            case DataGridSelectionMode.Single:
                                dgActivities.SelectedItem = item;
                                break;
                            case DataGridSelectionMode.Extended:
                                dgActivities.SelectedItems.Add(item);
                                break;
                        }
                    }
                }
                dgActivities.Focus();
            }
        }

        //Заполняем список действиями из списка или метаинформации о событиях
        //эта метаинформация отфильтрована по атрибутам Start и End, соотвецтвенно
        //для них цены потому, что там может поместиться количество запусков, количество окончаний
        //ну или просто все действия если нужно
        public void FillTable()
        {
            var lst = new List<DgRow>();
            List<DgRow> preSelected = new List<DgRow>();
            // The rows are snapshotted before ItemsSource is replaced, because the new rows are
            // new objects and the selection can only be restored by Id. For example, if rows 3 and
            // 5 are selected and the start view lists only 5, then only 5 stays selected.
            foreach (DgRow item in dgActivities.SelectedItems) 
            {
                preSelected.Add(item);
            }
            ClearSelected();

            if (rbAll.IsChecked == true)
            {
                foreach (var a in logInfo.activityList.list)
                    lst.Add(new DgRow(a.Id, a.Name));
                // Column 2 shows Cnt, which is meaningless here.
                dgActivities.Columns[2].Visibility = Visibility.Hidden;
            }
            else
                if (rbStart.IsChecked == true)
                {
                    foreach (KeyValuePair<ushort, int> row in logInfo.statistics.startActivites)
                        lst.Add(new DgRow(row.Key, activities[row.Key], row.Value));
                    dgActivities.Columns[2].Visibility = Visibility.Visible;
                }
                else
                    if (rbEnd.IsChecked == true)
                    {
                        foreach (KeyValuePair<ushort, int> row in logInfo.statistics.endActivites)
                            lst.Add(new DgRow(row.Key, activities[row.Key], row.Value));
                        dgActivities.Columns[2].Visibility = Visibility.Visible;
                    }

            dgActivities.ItemsSource = lst;
            SelectItems(preSelected.Select(x => x.Id).ToList());
            //устанавливаем заодно и количество строк в результате
            lbCnt.Content = Properties.Resources.RowCnt + ": " + lst.Count.ToString();
        }

        private void rb_Click(object sender, RoutedEventArgs e)
        {
            FillTable();
        }
        public List<Activity> selectResult;

        private void btConfirmSelect_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, selectResult becomes null, and the loop below does not run
            // because SelectedItems is empty.
            if (dgActivities.SelectedItems.Count > 0)
            {
                selectResult = new List<Activity>();
            }
            else {
                selectResult = null;
            }
            foreach (DgRow item in dgActivities.SelectedItems)
            {
                // Builds a new Activity from the row's id and name, not the instance from logInfo.
                selectResult.Add(new Activity(item.Id, item.Name));
            }
            Close();
        }

        /// <summary>
        /// Returns "..." for a null or empty list, and otherwise the names one per line.
        /// </summary>
        public static string GetActivitiesNames(List<Activity> list)
        {
            if (list == null || list.Count == 0) {
                return "...";
            }
            return String.Join("\n", list.Select(x => x.Name).ToList());
        }
    }
}
