/*
 * Main window of a desktop tool for analysing CSV and XES event logs. The constructor restores
 * settings and the UI culture, requires a valid dot executable path, and loads the last log into
 * the shared logInfo field; the log's format and statistics decide which button groups LockGUI
 * enables. Users build filter and modifier rows at run time, and GetFilter and GetModyfier later
 * read them back into myPMlib Filter and GraphModifiers objects, using control Name strings and
 * the selection lists kept in button Tag properties. Long jobs run a LogWorker inside Task.Run and
 * report through callbacks to a modal ProgressWindow held in the progress field. Results come back
 * to the UI thread through Dispatcher.BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using System.Threading;
using System.Globalization;
using System.IO;
using System.Net;
using System.Diagnostics;
using Xceed.Wpf.Toolkit;
using myPMlib;
using System.Windows.Input;
using System.ComponentModel;

namespace myPMgui
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Startup order matters here. Settings are migrated first, then the UI culture is set,
        /// then the XAML is built, and only after that are the controls filled from settings. The
        /// dot path is checked last, before the log is loaded. Any exception on this path is
        /// reported through ShowMessageBox, so the window still opens and shows the error once the
        /// message loop runs.
        /// </summary>
        public MainWindow()
        {
            try
            {
                //migration settings
                {
                    // An empty dotExePath is taken as the sign that the user settings hold nothing
                    // yet, so Upgrade asks the settings store to import earlier saved user values
                    // before anything else reads them.
                    if (string.IsNullOrEmpty(Properties.Settings.Default.dotExePath))
                    {
                        Properties.Settings.Default.Upgrade();
                    }
                    // An empty Language setting would make GetCultureInfo below fail, so it gets a
                    // default that is saved right away. Every later read then sees a valid culture
                    // name.
                    if (Properties.Settings.Default.Language == "")
                    {
                        Properties.Settings.Default.Language = "ru-RU";
                        Properties.Settings.Default.Save();
                    }
                }
                // This must run before InitializeComponent and before any Properties.Resources
                // lookup, because localized resource strings are resolved against CurrentUICulture
                // when they are read.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(Properties.Settings.Default.Language);
                // Controls exist only after InitializeComponent. The next step locks every
                // interface group, so nothing can be clicked until loadLogInfo decides which
                // groups a loaded log allows.
                InitializeComponent();
                //отключить интерфейс до загрузки файла
                LockGUI(InterfaceGroup.ALL, false);
                //последний файл
                tbSource.Text = Properties.Settings.Default.sourceLogPath;

                //схемы рендерера графа
                cbEdgeShowCnt.IsChecked = Properties.Settings.Default.cbEdgeShowCnt;
                // These renderer checkboxes are restored from settings here. btGraphRender_Click
                // writes all eight back, and Window_Closing writes back the four edge ones.
                // cbSaveGraphToFile is saved by its own click handler.
                cbEdgeShowMaxTime.IsChecked = Properties.Settings.Default.cbEdgeShowMaxTime;
                cbEdgeShowMedTime.IsChecked = Properties.Settings.Default.cbEdgeShowMedTime;
                cbEdgeShowMinTime.IsChecked = Properties.Settings.Default.cbEdgeShowMinTime;
                cbTracesShowCnt.IsChecked = Properties.Settings.Default.cbTracesShowCnt;
                cbTracesShowMinTime.IsChecked = Properties.Settings.Default.cbTracesShowMinTime;
                cbTracesShowMedTime.IsChecked = Properties.Settings.Default.cbTracesShowMedTime;
                cbTracesShowMaxTime.IsChecked = Properties.Settings.Default.cbTracesShowMaxTime;
                cbSaveGraphToFile.IsChecked = Properties.Settings.Default.cbSaveGraphToFile;


                //отображаем то что если нет грфиза заставляем настроить до закрытия маинфрейма
                while (string.IsNullOrEmpty(Properties.Settings.Default.dotExePath) || !File.Exists(Properties.Settings.Default.dotExePath))
                {
                    // The loop only ends once the stored path names an existing file. OK opens
                    // SettingsWindow modally and then checks again. Cancel asks the application to
                    // shut down and returns at once, because Shutdown does not stop the rest of
                    // this constructor from running.
                    var res = System.Windows.MessageBox.Show(Properties.Resources.mbGvPathText, Properties.Resources.mbGvPathCaption, MessageBoxButton.OKCancel);
                    if (res == MessageBoxResult.Cancel)
                    {
                        Application.Current.Shutdown();
                        return;
                    }
                    SettingsWindow settings = new SettingsWindow();
                    settings.ShowDialog();
                }

                // This reads the path already placed in tbSource from settings. If that text is
                // empty, loadLogInfo does nothing, logInfo stays null and the preview button stays
                // disabled.
                loadLogInfo();
                // Only CSV logs can be previewed, so XES logs and a missing log both leave the
                // button off.
                btPreview.IsEnabled = logInfo != null && logInfo.format == LogInfo.Format.CSV;
            }
            catch (Exception e)
            {
                // ShowMessageBox posts the box through the dispatcher, so it appears only after
                // the constructor returns and the message loop starts.
                ShowMessageBox(e.Message, Properties.Resources.mbStartErrorText);
            }
        }

        /// <summary>
        /// Decodes the full response body with the encoding the caller gives. No charset is taken
        /// from the response headers.
        /// </summary>
        private string GetResponseText(HttpWebResponse resp, Encoding encoding)
        {
            return encoding.GetString(GetResponseBytes(resp));
        }

        /// <summary>
        /// The response stream is first copied into a MemoryStream, because a network stream need
        /// not report a length. A byte array is then sized to the buffered length and filled. For a
        /// 5-byte body, stream.Length is 5 and the loop copies indexes 0 through 4.
        /// </summary>
        private byte[] GetResponseBytes(HttpWebResponse resp)
        {
            MemoryStream stream = new MemoryStream();
            resp.GetResponseStream().CopyTo(stream);
            byte[] ms = new byte[stream.Length];
            // CopyTo leaves the memory stream positioned at its end, so it must be rewound.
            // Without this, ReadByte would return -1 for every index.
            stream.Seek(0, SeekOrigin.Begin);
            for (int i = 0; i < stream.Length; i++)
            {
                ms[i] = (byte)(stream.ReadByte());
            }
            return ms;
        }

        /// <summary>
        /// Each member except ALL maps to a set of controls in LockGUI. ALL is expanded there into
        /// every other member, and CSV maps to no control.
        /// </summary>
        public enum InterfaceGroup { ALL, CSV, UPD_INFO_BUTTON, XES, RENDER_GRAPH, GET_TRACE, SHOW_INFO };

        /// <summary>
        /// разблокирует группу кнопок на форме
        /// </summary>
        public void LockGUI(InterfaceGroup group, bool isEnabled)
        {
            // ALL is handled by calling LockGUI again for each other enum value with the same
            // flag. The early return keeps ALL out of the switch below.
            if (group == InterfaceGroup.ALL)
            {
                foreach (var item in Enum.GetValues(typeof(InterfaceGroup)))
                    if ((InterfaceGroup)item != InterfaceGroup.ALL)
                        LockGUI((InterfaceGroup)item, isEnabled);
                return;
            }
            switch (group)
            {
                case InterfaceGroup.XES:
                    btConvertXesToCsv.IsEnabled = isEnabled;
                    break;
                case InterfaceGroup.GET_TRACE:
                    btGetTrace.IsEnabled = isEnabled;
                    break;
                case InterfaceGroup.UPD_INFO_BUTTON:
                    btCalcStatistic.IsEnabled = isEnabled;
                    break;
                case InterfaceGroup.SHOW_INFO:
                    btActivities.IsEnabled = isEnabled;
                    btTraces.IsEnabled = isEnabled;
                    btEdges.IsEnabled = isEnabled;
                    break;
                case InterfaceGroup.RENDER_GRAPH:
                    gbRenderGraph.IsEnabled = isEnabled;
                    break;
                // Enabling or disabling the CSV group changes no control. loadLogInfo still calls
                // it for CSV logs, alongside the XES branch.
                case InterfaceGroup.CSV:
                    break;
            }
        }

        /// <summary>
        /// This is null until a file has been loaded. Every filter, modifier, dialog and worker
        /// handler below reads it without a null check, so they are meant to be reachable only
        /// after loadLogInfo has enabled their buttons.
        /// </summary>
        LogInfo logInfo;
        /// <summary>
        /// Loads the log named in tbSource into logInfo, enables the button groups that suit its
        /// format and content, and fills the info text boxes from its statistics. Any exception is
        /// caught and posted as a message box, so callers carry on with whatever logInfo now holds.
        /// </summary>
        private void loadLogInfo()
        {
            try
            {
                // With no path, nothing is cleared or loaded, and the interface keeps whatever
                // lock state the caller left.
                if (!string.IsNullOrEmpty(tbSource.Text))
                {
                    // Filter and modifier rows are cleared before logInfo is replaced, because
                    // their button Tags hold Activity, Edge and trace selections taken from the
                    // previous log. UpdInfo also comes through here, so every background reload
                    // clears the user's rows too.
                    removeAllFilters();
                    removeAllModiriers();
                    logInfo = LogInfo.Load(tbSource.Text);

                    // A CSV log hides the XES group box, and an XES log shows it and enables the
                    // XES-to-CSV button. Any other format shows a message and returns before
                    // further groups are enabled. logInfo still holds the unsupported log in that
                    // case.
                    switch (logInfo.format)
                    {
                        case LogInfo.Format.CSV:
                            LockGUI(InterfaceGroup.CSV, true);
                            grXes.Visibility = Visibility.Hidden;
                            break;
                        case LogInfo.Format.XES:
                            LockGUI(InterfaceGroup.XES, true);
                            grXes.Visibility = Visibility.Visible;
                            break;
                        case LogInfo.Format.Undefined:
                        default:
                            System.Windows.MessageBox.Show(Properties.Resources.mbSupportedFormatsText);
                            return;
                    }
                    // Statistics can be recalculated for any recognized log. The info, render and
                    // trace groups are enabled only when the loaded log already has at least one
                    // activity, so an empty activity list leaves them locked.
                    LockGUI(InterfaceGroup.UPD_INFO_BUTTON, true);
                    LockGUI(InterfaceGroup.SHOW_INFO, logInfo.activityList.list.Count > 0);
                    LockGUI(InterfaceGroup.RENDER_GRAPH, logInfo.activityList.list.Count > 0);
                    LockGUI(InterfaceGroup.GET_TRACE, logInfo.activityList.list.Count > 0);
                    // The box is ticked when the sorted copy of the log exists on disk. XES logs
                    // are always shown as sorted, whether or not that file exists.
                    cbInfoLogIsSorted.IsChecked = File.Exists(logInfo.GetSortedFilePath) || logInfo.format == LogInfo.Format.XES;

                    // "N0" prints whole numbers with the group separators of the thread's
                    // CurrentCulture. Under en-US, 1234567 becomes "1,234,567".
                    tbInfoRowsCnt.Text = logInfo.statistics.rowCnt.ToString("N0");
                    tbInfoCaseCnt.Text = logInfo.statistics.caseCnt.ToString("N0");
                    tbInfoTracesCnt.Text = logInfo.statistics.traceCnt.ToString("N0");
                    // The dates are nullable. When one is null, its text box keeps the previous
                    // text, otherwise it is printed in the fixed day.month.year
                    // hours:minutes:seconds pattern, whatever the culture.
                    if (logInfo.statistics.minDate != null)
                        tbInforMinDate.Text = ((DateTime)(logInfo.statistics.minDate)).ToString("dd.MM.yyyy HH:mm:ss");
                    if (logInfo.statistics.maxDate != null)
                        tbInforMaxDate.Text = ((DateTime)(logInfo.statistics.maxDate)).ToString("dd.MM.yyyy HH:mm:ss");

                    // The window title changes only when the path points at an existing file.
                    if (File.Exists(tbSource.Text))
                        Title = new FileInfo(tbSource.Text).Name + " - myPM";

                }
            }
            catch (Exception e)
            {
                // Errors are posted through the dispatcher, so the box appears after the current
                // handler finishes, not at once.
                ShowMessageBox(e.Message, "loadLogInfo error");
            }
        }

        /// <summary>
        /// Removes the first child again and again until the filter panel is empty, dropping every
        /// filter row.
        /// </summary>
        private void removeAllFilters()
        {
            while (sGraphFilter.Children.Count > 0)
            {
                sGraphFilter.Children.Remove(sGraphFilter.Children[0]);
            }
        }

        /// <summary>
        /// Adds one empty filter row to sGraphFilter. Each row is a Grid whose fixed children sit
        /// in five columns: the type selector in 0, the operator selector in 1, inputs created
        /// later in 2, a help button in 3 and the remove button in 4. Later code finds these
        /// children by their Name strings, so a renamed control breaks
        /// cbFilterType_SelectionChanged and GetFilter.
        /// </summary>
        private void btGraphAddFilter_Click(object sender, RoutedEventArgs e)
        {
            Grid grid = new Grid();
            //типовой вид фильтра ("тип фильтра кнопка_открыть 'операторы' textbox кнопка_удалить строку)
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Name = "col_filter_cb_type", Width = new GridLength(200) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Name = "col_1", Width = new GridLength(100) });
            // This column has no width, so it takes the remaining space as a star column. The
            // dynamic inputs added by the selection handlers go here.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Name = "col_2" }); //textbox 
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Name = "col_help", Width = new GridLength(25) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Name = "col_remove", Width = new GridLength(25) });

            grid.Background = System.Windows.Media.Brushes.LightBlue;

            //столбец 1
            ComboBox cbFilterType = new ComboBox() { Name = "cbFilterType" };
            cbFilterType.SelectedValuePath = "Key";
            cbFilterType.DisplayMemberPath = "Value";
            // Every entry is a KeyValuePair. With SelectedValuePath set to "Key", SelectedValue
            // returns the FilterType, and DisplayMemberPath shows the localized text. The first
            // entry stands for an unselected row.
            cbFilterType.Items.Add(new KeyValuePair<myPMlib.Filter.FilterType, string>(myPMlib.Filter.FilterType.DEFAULT_EMPTY_FILTER, ""));
            cbFilterType.Items.Add(new KeyValuePair<myPMlib.Filter.FilterType, string>(myPMlib.Filter.FilterType.START, Properties.Resources.StartActivity));
            cbFilterType.Items.Add(new KeyValuePair<myPMlib.Filter.FilterType, string>(myPMlib.Filter.FilterType.ACTIVITY, Properties.Resources.Activity));
            cbFilterType.Items.Add(new KeyValuePair<myPMlib.Filter.FilterType, string>(myPMlib.Filter.FilterType.END, Properties.Resources.EndActivity));
            cbFilterType.Items.Add(new KeyValuePair<myPMlib.Filter.FilterType, string>(myPMlib.Filter.FilterType.EDGE, Properties.Resources.Edges));
            cbFilterType.Items.Add(new KeyValuePair<myPMlib.Filter.FilterType, string>(myPMlib.Filter.FilterType.EDGE_TIME, Properties.Resources.EdgeTime));
            cbFilterType.Items.Add(new KeyValuePair<myPMlib.Filter.FilterType, string>(myPMlib.Filter.FilterType.TIME_BETWEEN_ACTIVITY, Properties.Resources.DurationBetweenActivities));
            cbFilterType.Items.Add(new KeyValuePair<myPMlib.Filter.FilterType, string>(myPMlib.Filter.FilterType.TRACE, Properties.Resources.Trace));
            cbFilterType.Items.Add(new KeyValuePair<myPMlib.Filter.FilterType, string>(myPMlib.Filter.FilterType.ONE_EDGE_TRACE, Properties.Resources.HideOneVertexTraces));
            cbFilterType.Items.Add(new KeyValuePair<myPMlib.Filter.FilterType, string>(myPMlib.Filter.FilterType.DATETIME, Properties.Resources.DatetimeAllRows));
            cbFilterType.Items.Add(new KeyValuePair<myPMlib.Filter.FilterType, string>(myPMlib.Filter.FilterType.TRACE_DURATION, Properties.Resources.TraceDuration));
            cbFilterType.Items.Add(new KeyValuePair<myPMlib.Filter.FilterType, string>(myPMlib.Filter.FilterType.CASE_ID, "Case_id"));
            // User columns all share one FilterType each. The column name exists only in the
            // display text after the "UserTraceColumn " or "UserEventColumn " prefix, and
            // GetFilter recovers it by stripping that prefix, so the prefixes here and there must
            // match.
            foreach (var item in logInfo.TraceUserColumns)
                cbFilterType.Items.Add(new KeyValuePair<myPMlib.Filter.FilterType, string>(myPMlib.Filter.FilterType.USER_COLUMN_TRACE, "UserTraceColumn " + item.Name));
            foreach (var item in logInfo.EventUserColumns)
                cbFilterType.Items.Add(new KeyValuePair<myPMlib.Filter.FilterType, string>(myPMlib.Filter.FilterType.USER_COLUMN_EVENT, "UserEventColumn " + item.Name));
            // The combo box starts with no selection, so nothing beyond these fixed controls is
            // built until the user picks a type.
            cbFilterType.SelectionChanged += cbFilterType_SelectionChanged;
            grid.Children.Add(cbFilterType);
            Grid.SetColumn(cbFilterType, 0);

            //столбец 2
            ComboBox cbFilterOperator = new ComboBox() { IsEnabled = false, Width = 100, Name = "cbFilterOperator" };
            cbFilterOperator.SelectedValuePath = "Key";
            cbFilterOperator.DisplayMemberPath = "Value";
            grid.Children.Add(cbFilterOperator);
            Grid.SetColumn(cbFilterOperator, 1);

            //*столбец 3 динамический

            //столбец 4
            Button btHelp = new Button() { Content = "?" };
            grid.Children.Add(btHelp);
            Grid.SetColumn(btHelp, 3);

            //столбец 5
            Button btRemoveRow = new Button();
            // The close icon is turned into an image source from the resource bitmap. A click
            // clears and removes the whole row in btDelFilterRow_Click.
            btRemoveRow.Content = new Image() { Source = (Properties.Resources.Actions_dialog_close_icon).ToBitmapImage() };
            btRemoveRow.Click += btDelFilterRow_Click;
            grid.Children.Add(btRemoveRow);
            Grid.SetColumn(btRemoveRow, 4);


            // Rows are appended, and GetFilter reads them in panel order, so conditions reach the
            // Filter in the order the rows were added.
            sGraphFilter.Children.Add(grid);
        }

        /// <summary>
        /// Resets a filter row when its type changes. It removes every dynamic input, rebuilds the
        /// operator list for the new type and selects its first operator, which builds the matching
        /// inputs through cbFilterOperator_SelectionChanged. Selections held in the old inputs'
        /// Tags are lost.
        /// </summary>
        private void cbFilterType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbFilterType = sender as ComboBox;
            Grid grid = cbFilterType.Parent as Grid;

            //удалим всего нафиг
            var item = grid.FindChild<StackPanel>("spInput");
            if (item != null)
            {
                item.Children.Clear();
                grid.Children.Remove(item);
            }
            var btFilter = grid.FindChild<Button>("btSelect");
            if (btFilter != null)
                grid.Children.Remove(btFilter);
            var tbVal = grid.FindChild<TextBox>("tbTextInput");
            if (tbVal != null)
                grid.Children.Remove(tbVal);
            // The combo box is missing after the removal above if it had been moved into spInput.
            // A new one is then built with the same Name and settings and put back into column 1
            // of the grid.
            ComboBox cbFilterOperator = grid.FindChild<ComboBox>("cbFilterOperator");
            if (cbFilterOperator == null)
            {
                cbFilterOperator = new ComboBox() { IsEnabled = false, Width = 100, Name = "cbFilterOperator" };
                cbFilterOperator.SelectedValuePath = "Key";
                cbFilterOperator.DisplayMemberPath = "Value";
                grid.Children.Add(cbFilterOperator);
                Grid.SetColumn(cbFilterOperator, 1);
            }
            cbFilterOperator.Items.Clear();
            cbFilterOperator.IsEnabled = false;
            // The handler is detached while Items are cleared and refilled, so those changes do
            // not run the operator logic against a half-built list. It is attached again after the
            // switch.
            cbFilterOperator.SelectionChanged -= cbFilterOperator_SelectionChanged;

            //выбираем на выпадающего списка и выводим подходящий набор операторов
            var t = (myPMlib.Filter.FilterType)(cbFilterType.SelectedValue);
            switch (t)
            {
                // Trace, start and end filters take set membership. The numeric kinds get
                // comparisons plus a localized BETWEEN label, case ids get a single IN entry, and
                // user columns get equality and text-style matches.
                case myPMlib.Filter.FilterType.TRACE:
                case myPMlib.Filter.FilterType.END:
                case myPMlib.Filter.FilterType.START:
                    cbFilterOperator.Items.Add(new KeyValuePair<myPMlib.Filter.Operator, string>(myPMlib.Filter.Operator.IN, "IN"));
                    cbFilterOperator.Items.Add(new KeyValuePair<myPMlib.Filter.Operator, string>(myPMlib.Filter.Operator.NOT_IN, "NOT_IN"));
                    break;
                case myPMlib.Filter.FilterType.DATETIME:
                case myPMlib.Filter.FilterType.TRACE_DURATION:
                case myPMlib.Filter.FilterType.EDGE_TIME:
                    cbFilterOperator.Items.Add(new KeyValuePair<myPMlib.Filter.Operator, string>(myPMlib.Filter.Operator.GREATER, ">"));
                    cbFilterOperator.Items.Add(new KeyValuePair<myPMlib.Filter.Operator, string>(myPMlib.Filter.Operator.GREATER_THAN, ">="));
                    cbFilterOperator.Items.Add(new KeyValuePair<myPMlib.Filter.Operator, string>(myPMlib.Filter.Operator.LESS, "<"));
                    cbFilterOperator.Items.Add(new KeyValuePair<myPMlib.Filter.Operator, string>(myPMlib.Filter.Operator.LESS_THAN, "<="));
                    cbFilterOperator.Items.Add(new KeyValuePair<myPMlib.Filter.Operator, string>(myPMlib.Filter.Operator.BETWEEN, Properties.Resources.Between));
                    break;
                case myPMlib.Filter.FilterType.CASE_ID:
                    cbFilterOperator.Items.Add(new KeyValuePair<myPMlib.Filter.Operator, string>(myPMlib.Filter.Operator.IN, "IN (" + Properties.Resources.Delimiter + " <,>)"));
                    cbFilterOperator_SelectionChanged(cbFilterOperator, null);
                    break;
                case myPMlib.Filter.FilterType.USER_COLUMN_EVENT:
                case myPMlib.Filter.FilterType.USER_COLUMN_TRACE:
                    cbFilterOperator.Items.Add(new KeyValuePair<myPMlib.Filter.Operator, string>(myPMlib.Filter.Operator.EQUAL, "="));
                    cbFilterOperator.Items.Add(new KeyValuePair<myPMlib.Filter.Operator, string>(myPMlib.Filter.Operator.TRACE_CONTAINS, Properties.Resources.Contains));
                    cbFilterOperator.Items.Add(new KeyValuePair<myPMlib.Filter.Operator, string>(myPMlib.Filter.Operator.TRACE_NOT_CONTAINS, Properties.Resources.NotContains));
                    cbFilterOperator.Items.Add(new KeyValuePair<myPMlib.Filter.Operator, string>(myPMlib.Filter.Operator.START_FROM, Properties.Resources.StartFrom));
                    cbFilterOperator.Items.Add(new KeyValuePair<myPMlib.Filter.Operator, string>(myPMlib.Filter.Operator.END_FROM, Properties.Resources.EndFrom));
                    break;
                case myPMlib.Filter.FilterType.ACTIVITY:
                case myPMlib.Filter.FilterType.EDGE:
                    cbFilterOperator.Items.Add(new KeyValuePair<myPMlib.Filter.Operator, string>(myPMlib.Filter.Operator.TRACE_CONTAINS, Properties.Resources.TraceContains));
                    cbFilterOperator.Items.Add(new KeyValuePair<myPMlib.Filter.Operator, string>(myPMlib.Filter.Operator.TRACE_NOT_CONTAINS, Properties.Resources.TraceNotContains));
                    break;
                case myPMlib.Filter.FilterType.TIME_BETWEEN_ACTIVITY:
                    cbFilterOperator.Items.Add(new KeyValuePair<myPMlib.Filter.Operator, string>(myPMlib.Filter.Operator.GREATER, ">"));
                    cbFilterOperator.Items.Add(new KeyValuePair<myPMlib.Filter.Operator, string>(myPMlib.Filter.Operator.LESS, "<"));
                    break;
                // The empty type and ONE_EDGE_TRACE get no operators. The operator box is still
                // enabled below but stays empty, and GetFilter adds ONE_EDGE_TRACE without any
                // operator.
                case myPMlib.Filter.FilterType.DEFAULT_EMPTY_FILTER:
                    break;
                case myPMlib.Filter.FilterType.ONE_EDGE_TRACE:
                    break;
                default:
                    System.Windows.MessageBox.Show("Не задан алгоритм для " + cbFilterType.SelectedValue.ToString());
                    break;
            }
            Grid.SetColumn(cbFilterOperator, 1);
            cbFilterOperator.IsEnabled = true;
            // Once the handler is attached again, selecting the first item fires
            // cbFilterOperator_SelectionChanged a single time. That call builds the inputs for the
            // default operator.
            cbFilterOperator.SelectionChanged += cbFilterOperator_SelectionChanged;

            //проставим первый оператор по умолчанию
            if (cbFilterOperator.Items.Count > 0)
                cbFilterOperator.SelectedItem = cbFilterOperator.Items[0];
        }

        /// <summary>
        /// Adds or adjusts the input controls of a row for its current type and operator. Most
        /// inputs are created only when missing, so a selection stored in a button Tag survives
        /// operator changes and is lost only when the type changes.
        /// </summary>
        private void cbFilterOperator_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbFilterOperator = sender as ComboBox;
            // For EDGE_TIME and TIME_BETWEEN_ACTIVITY the combo box sits inside spInput, so its
            // parent is a StackPanel. The row Grid is then that panel's parent.
            Grid grid = cbFilterOperator.Parent as Grid;
            //связанные с этим оператором поля - выбираем и обновляем нужные визуальные элементы
            if (grid == null)
                grid = (cbFilterOperator.Parent as StackPanel).Parent as Grid;
            ComboBox cbFilterType = grid.FindChild<ComboBox>("cbFilterType");
            // SelectedValue is null while Items are being cleared or when nothing is selected yet,
            // and then there is nothing to build.
            if (cbFilterOperator.SelectedValue == null)
                return;
            StackPanel filterInput = grid.FindChild<StackPanel>("spInput");
            Button btFilter = grid.FindChild<Button>("btSelect");

            switch ((myPMlib.Filter.FilterType)(cbFilterType.SelectedValue))
            {
                // Trace, edge and activity types each get one "..." button named btSelect in
                // column 2. Its click handler opens the matching selection dialog and keeps the
                // result in the button's Tag, which GetFilter reads.
                case myPMlib.Filter.FilterType.TRACE:
                    //наводим кнопку для выбора труб
                    if (btFilter == null)
                    {
                        btFilter = new Button() { Name = "btSelect", Content = "..." };
                        grid.Children.Add(btFilter);
                        btFilter.Click += btSelectTraceMulty_Click;
                        Grid.SetColumn(btFilter, 2);
                    }
                    break;
                case myPMlib.Filter.FilterType.EDGE:
                    if (btFilter == null)
                    {
                        btFilter = new Button() { Name = "btSelect", Content = "..." };
                        grid.Children.Add(btFilter);
                        btFilter.Click += btSelectEdgeMulty_Click;
                        Grid.SetColumn(btFilter, 2);
                    }
                    break;
                // Hiding traces with a single event needs no input beyond the type itself.
                case myPMlib.Filter.FilterType.ONE_EDGE_TRACE:  //TRACE_CNT_1_EVENT
                    break;
                case myPMlib.Filter.FilterType.START:
                case myPMlib.Filter.FilterType.END:
                //выбираем кнопки активностей
                case myPMlib.Filter.FilterType.ACTIVITY:
                    if (btFilter == null)
                    {
                        btFilter = new Button() { Name = "btSelect", Content = "..." };
                        grid.Children.Add(btFilter);
                        btFilter.Click += btSelectActivityMulty_Click;
                        Grid.SetColumn(btFilter, 2);
                    }
                    break;
                // dp1 is created once, bounded by the log's earliest and latest dates and starting
                // at the earliest. BETWEEN adds a label named "l" and dp2 starting at the latest
                // date. Any other operator removes both again, so going from BETWEEN to ">" keeps
                // dp1's value and drops dp2.
                case myPMlib.Filter.FilterType.DATETIME:
                    //меняем инпут в зависимости от числа вводимых полей
                    if (filterInput == null)
                    {
                        filterInput = new StackPanel() { Name = "spInput", Orientation = Orientation.Horizontal };
                        grid.Children.Add(filterInput);
                        Grid.SetColumn(filterInput, 2);
                    }
                    var dp1 = filterInput.FindChild<DateTimePicker>("dp1");
                    if (dp1 == null)
                        filterInput.Children.Add(new DateTimePicker() { Name = "dp1", Height = 25, Minimum = logInfo.statistics.minDate, Maximum = logInfo.statistics.maxDate, DefaultValue = logInfo.statistics.minDate, Value = logInfo.statistics.minDate });

                    var dp2 = filterInput.FindChild<DateTimePicker>("dp2");
                    if ((Filter.Operator)cbFilterOperator.SelectedValue == Filter.Operator.BETWEEN)
                    {
                        if (dp2 == null)
                        {
                            filterInput.Children.Add(new Label() { Content = " - ", Name = "l" });
                            filterInput.Children.Add(new DateTimePicker() { Name = "dp2", Height = 25, Minimum = logInfo.statistics.minDate, Maximum = logInfo.statistics.maxDate, Value = logInfo.statistics.maxDate });
                        }
                    }
                    else
                    {
                        if (dp2 != null)
                        {
                            var l = filterInput.FindChild<Label>("l");
                            filterInput.Children.Remove(l);
                            filterInput.Children.Remove(dp2);
                        }
                    }
                    break;
                case myPMlib.Filter.FilterType.CASE_ID:
                case myPMlib.Filter.FilterType.USER_COLUMN_EVENT:
                case myPMlib.Filter.FilterType.USER_COLUMN_TRACE:
                    // These types share one free-text box in column 2, created only once.
                    // GetFilter later splits its text by commas for case ids or pairs it with the
                    // column name for user columns.
                    var tbVal = grid.FindChild<TextBox>("tbTextInput");
                    if (tbVal == null && (myPMlib.Filter.FilterType)(cbFilterType.SelectedValue) != myPMlib.Filter.FilterType.DEFAULT_EMPTY_FILTER)
                    {
                        tbVal = new TextBox() { Name = "tbTextInput" };
                        grid.Children.Add(tbVal);
                        Grid.SetColumn(tbVal, 2);
                    }
                    break;
                // Unlike the other types, spInput is rebuilt on every operator change, so
                // durations already entered are reset. BETWEEN adds the label and a second picker
                // named dp2.
                case myPMlib.Filter.FilterType.TRACE_DURATION:
                    if (filterInput != null)
                        grid.Children.Remove(filterInput);
                    filterInput = new StackPanel() { Name = "spInput", Orientation = Orientation.Horizontal };
                    var TsPicker1 = new TimeSpanPicker() { Height = 25, Name = "dp1" };
                    filterInput.Children.Add(TsPicker1);
                    if ((Filter.Operator)cbFilterOperator.SelectedValue == Filter.Operator.BETWEEN)
                    {
                        filterInput.Children.Add(new Label() { Content = " - ", Name = "l" });
                        filterInput.Children.Add(new TimeSpanPicker() { Name = "dp2" });
                    }
                    grid.Children.Add(filterInput);
                    Grid.SetColumn(filterInput, 2);
                    break;
                // spInput spans columns 1 and 2 and holds the edge button, the operator combo box
                // moved in from the grid, dp1, and for BETWEEN also the label and dp2. Because of
                // this move, the handlers here and in cbFilterType_SelectionChanged have to look
                // for the operator box in two places.
                case myPMlib.Filter.FilterType.EDGE_TIME:
                    //меняем инпут в зависимости от числа вводимых полей
                    if (filterInput == null)
                    {
                        filterInput = new StackPanel() { Name = "spInput", Orientation = Orientation.Horizontal };
                        grid.Children.Add(filterInput);
                        Grid.SetColumn(filterInput, 1);
                        Grid.SetColumnSpan(filterInput, 2);
                    }
                    if (btFilter == null)
                    {
                        btFilter = new Button() { Name = "btSelect", Content = "...", MinWidth = 100 };
                        btFilter.Click += btSelectEdgeForEdgeTimeFilter_Click;
                        filterInput.Children.Add(btFilter);
                    }
                    // The Contains check makes the move from grid to panel happen only on the
                    // first operator selection. Later calls find it already inside spInput.
                    if (grid.Children.Contains(cbFilterOperator))
                    {
                        grid.Children.Remove(cbFilterOperator);
                        filterInput.Children.Add(cbFilterOperator);
                    }
                    var tsEdge1 = filterInput.FindChild<TimeSpanPicker>("dp1");
                    if (tsEdge1 == null)
                    {
                        tsEdge1 = new TimeSpanPicker() { Name = "dp1", Height = 25 };
                        filterInput.Children.Add(tsEdge1);
                    }

                    var tsEdge2 = filterInput.FindChild<TimeSpanPicker>("dp2");
                    if ((Filter.Operator)cbFilterOperator.SelectedValue == Filter.Operator.BETWEEN)
                    {
                        if (tsEdge2 == null)
                        {
                            filterInput.Children.Add(new Label() { Content = " - ", Name = "l" });
                            tsEdge2 = new TimeSpanPicker() { Name = "dp2" };
                            filterInput.Children.Add(tsEdge2);
                        }
                    }
                    else
                    {
                        if (tsEdge2 != null)
                        {
                            var l = filterInput.FindChild<Label>("l");
                            filterInput.Children.Remove(l);
                            filterInput.Children.Remove(tsEdge2);
                        }
                    }
                    // When an edge is already chosen, the time pickers are refilled from that
                    // edge's recorded times to suit the new operator.
                    updEdgeTimeFilter(filterInput, btFilter);
                    break;
                // Two activity buttons, btSelect1 and btSelect2, hold the first and second
                // activity sets. The operator combo box moves into the same panel after them, and
                // one duration picker dp1 holds the threshold GetFilter passes on.
                case myPMlib.Filter.FilterType.TIME_BETWEEN_ACTIVITY:
                    if (filterInput == null)
                    {
                        filterInput = new StackPanel() { Name = "spInput", Orientation = Orientation.Horizontal };
                        grid.Children.Add(filterInput);
                        Grid.SetColumn(filterInput, 1);
                        Grid.SetColumnSpan(filterInput, 2);
                    }
                    var btSelectFirst = filterInput.FindChild<Button>("btSelect1");
                    if (btSelectFirst == null)
                    {
                        btSelectFirst = new Button() { Name = "btSelect1", Content = "...", MinWidth = 100 };
                        filterInput.Children.Add(btSelectFirst);
                        btSelectFirst.Click += btSelectActivityMulty_Click;
                    }
                    var btSelectSecond = filterInput.FindChild<Button>("btSelect2");
                    if (btSelectSecond == null)
                    {
                        btSelectSecond = new Button() { Name = "btSelect2", Content = "...", MinWidth = 100 };
                        filterInput.Children.Add(btSelectSecond);
                        btSelectSecond.Click += btSelectActivityMulty_Click;
                    }
                    if (grid.Children.Contains(cbFilterOperator))
                    {
                        grid.Children.Remove(cbFilterOperator);
                        filterInput.Children.Add(cbFilterOperator);
                    }
                    var tsBetween = filterInput.FindChild<TimeSpanPicker>("dp1");
                    if (tsBetween == null)
                    {
                        tsBetween = new TimeSpanPicker() { Name = "dp1", Height = 25 };
                        filterInput.Children.Add(tsBetween);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Opens the activity dialog in multi-select mode, starting from the list already held in
        /// the button's Tag, which is null the first time. The result replaces the Tag, and the
        /// button caption shows the selected names. The button may sit straight in the row Grid or
        /// inside spInput, so both parents are tried.
        /// </summary>
        private void btSelectActivityMulty_Click(object sender, RoutedEventArgs e)
        {
            Button btSelect = sender as Button;
            var selectList = btSelect.Tag as List<Activity>;
            Grid grid = btSelect.Parent as Grid ?? (btSelect.Parent as StackPanel).Parent as Grid;
            ComboBox cbFilterType = grid.FindChild<ComboBox>("cbFilterType");
            var filter = ActivitiesWindow.AwFilter.ALL;
            //если выбраны фильтры START или END скрывам все не нужные активности и выбрсываем их туда
            if (cbFilterType != null && (myPMlib.Filter.FilterType)(cbFilterType.SelectedValue) == myPMlib.Filter.FilterType.END)
            {
                filter = ActivitiesWindow.AwFilter.END;
            }
            if (cbFilterType != null && (myPMlib.Filter.FilterType)(cbFilterType.SelectedValue) == myPMlib.Filter.FilterType.START)
            {
                filter = ActivitiesWindow.AwFilter.START;
            }
            ActivitiesWindow acWindow = new ActivitiesWindow(logInfo, ActivitiesWindow.Mode.SELECT_MULTY, selectList, filter);
            acWindow.ShowDialog();
            selectList = acWindow.selectResult;
            btSelect.Content = ActivitiesWindow.GetActivitiesNames(selectList);
            btSelect.Tag = selectList;
        }

        /// <summary>
        /// Trace selection is kept in the Tag as a list of strings, passed back to the dialog as
        /// the preselection and shown through GetTraceNames using the loaded log.
        /// </summary>
        private void btSelectTraceMulty_Click(object sender, RoutedEventArgs e)
        {
            Button btSelect = sender as Button;
            var selectList = btSelect.Tag as List<string>;
            TracesWindow tWindow = new TracesWindow(logInfo, TracesWindow.Mode.SELECT_MULTY, selectList);
            tWindow.ShowDialog();
            selectList = tWindow.selectResult;
            btSelect.Content = TracesWindow.GetTraceNames(logInfo, selectList);
            btSelect.Tag = selectList;
        }

        /// <summary>
        /// Edge selection for EDGE filters. The Tag holds a List of Edge that GetFilter passes to
        /// the condition unchanged.
        /// </summary>
        private void btSelectEdgeMulty_Click(object sender, RoutedEventArgs e)
        {
            Button btSelect = sender as Button;
            var selectList = btSelect.Tag as List<myPMlib.Edge>;
            EdgesWindow edgeWindow = new EdgesWindow(logInfo, EdgesWindow.Mode.SELECT_MULTY, selectList);
            edgeWindow.ShowDialog();
            selectList = edgeWindow.selectResult;
            btSelect.Content = EdgesWindow.GetEdgesNames(logInfo, selectList);
            btSelect.Tag = selectList;
        }

        
        /// <summary>
        /// The EDGE_TIME button lives inside spInput, so that panel is its parent. Single-select
        /// mode is used because the filter works on one edge. After the choice the time pickers are
        /// refilled from that edge.
        /// </summary>
        private void btSelectEdgeForEdgeTimeFilter_Click(object sender, RoutedEventArgs e)
        {
            Button btSelect = sender as Button;
            var selectList = btSelect.Tag as List<myPMlib.Edge>;
            StackPanel stackPanel = btSelect.Parent as StackPanel;
            EdgesWindow edgeWindow = new EdgesWindow(logInfo, EdgesWindow.Mode.SELECT_ONE, selectList);
            edgeWindow.ShowDialog();
            selectList = edgeWindow.selectResult;
            btSelect.Content = EdgesWindow.GetEdgesNames(logInfo, selectList);
            btSelect.Tag = selectList;

            updEdgeTimeFilter(stackPanel, btSelect);
        }

        /// <summary>
        /// Does nothing until an edge has been chosen. Otherwise only the first edge is used:
        /// "&gt;" and "&gt;=" start from its minimum time, "&lt;" and "&lt;=" from its maximum, and
        /// BETWEEN sets both. For an edge with minimum 00:02:00 and maximum 01:30:00, BETWEEN gives
        /// dp1 00:02:00 and dp2 01:30:00.
        /// </summary>
        private void updEdgeTimeFilter(StackPanel spInput, Button btSelect)
        {
            var edgeList = btSelect.Tag as List<myPMlib.Edge>;
            if (edgeList == null || edgeList.Count == 0)
                return;
            // The operator box is looked up inside spInput, which works only because the EDGE_TIME
            // branch moved it there.
            ComboBox cbFilterOperator = spInput.FindChild<ComboBox>("cbFilterOperator");
            var dp1 = spInput.FindChild<TimeSpanPicker>("dp1");
            var filterOperator = (myPMlib.Filter.Operator)(cbFilterOperator.SelectedValue);
            switch (filterOperator)
            {
                case myPMlib.Filter.Operator.GREATER:
                case myPMlib.Filter.Operator.GREATER_THAN:
                    dp1.Value = edgeList[0].minTime();
                    break;
                case myPMlib.Filter.Operator.LESS:
                case myPMlib.Filter.Operator.LESS_THAN:
                    dp1.Value = edgeList[0].maxTime();
                    break;
                case myPMlib.Filter.Operator.BETWEEN:
                    dp1.Value = edgeList[0].minTime();
                    spInput.FindChild<TimeSpanPicker>("dp2").Value = edgeList[0].maxTime();
                    break;
            }
        }

        /// <summary>
        /// A single-select version of the activity picker. It expects the button to sit directly in
        /// the row Grid and applies the same START and END narrowing before replacing the Tag with
        /// the dialog's result.
        /// </summary>
        private void btSelectActivitySingle_Click(object sender, RoutedEventArgs e)
        {
            Button btSelect = sender as Button;
            ComboBox cbFilterType = (btSelect.Parent as Grid).FindChild<ComboBox>("cbFilterType");
            var filter = ActivitiesWindow.AwFilter.ALL;
            if ((myPMlib.Filter.FilterType)(cbFilterType.SelectedValue) == myPMlib.Filter.FilterType.END)
            {
                filter = ActivitiesWindow.AwFilter.END;
            }
            else if ((myPMlib.Filter.FilterType)(cbFilterType.SelectedValue) == myPMlib.Filter.FilterType.START)
            {
                filter = ActivitiesWindow.AwFilter.START;
            }

            var selectList = btSelect.Tag as List<Activity>;
            ActivitiesWindow acWindow = new ActivitiesWindow(logInfo, ActivitiesWindow.Mode.SELECT_ONE, selectList, filter);
            acWindow.ShowDialog();
            selectList = acWindow.selectResult;
            btSelect.Content = ActivitiesWindow.GetActivitiesNames(selectList);
            btSelect.Tag = selectList;
        }

        /// <summary>
        /// The row's children are cleared before the row is taken out of the panel, so GetFilter no
        /// longer sees any of its selections.
        /// </summary>
        private void btDelFilterRow_Click(object sender, RoutedEventArgs e)
        {
            Button btRemoveRow = sender as Button;
            var grid = btRemoveRow.Parent as Grid;
            grid.Children.Clear();
            sGraphFilter.Children.Remove(grid);
        }

        /// <summary>
        /// Turns every filter row into at most one condition on a new Filter tied to logInfo, in
        /// panel order. A continue inside the inner switch skips straight to the next row. Rows
        /// with no type, no selection or empty input add nothing, and a missing date or duration
        /// also shows a warning. The loop casts every child to Grid, so only Grid rows may be added
        /// to this panel.
        /// </summary>
        private Filter GetFilter()
        {
            Filter ret = new Filter(logInfo);
            foreach (Grid item in sGraphFilter.Children)
            {
                var cbFilterType = item.FindChild<ComboBox>("cbFilterType");
                var cbFilterOperator = item.FindChild<ComboBox>("cbFilterOperator");
                var tbVal = item.FindChild<TextBox>("tbTextInput");
                // A row whose type was never picked, or which was set back to the empty entry,
                // adds no condition.
                if (cbFilterType.SelectedValue != null)
                {
                    if ((myPMlib.Filter.FilterType)(cbFilterType.SelectedValue) != Filter.FilterType.DEFAULT_EMPTY_FILTER)          //если выбран тип отфильтровать из меню
                    {
                        StackPanel filterInput = item.FindChild<StackPanel>("spInput");
                        var t = (myPMlib.Filter.FilterType)(cbFilterType.SelectedValue);
                        switch (t)
                        {
                            // Activity conditions carry the selected activities' Id values, not
                            // the Activity objects.
                            case Filter.FilterType.ACTIVITY:
                                var btActivity = item.FindChild<Button>("btSelect");
                                if (btActivity.Tag == null)
                                    continue;
                                var activityList = (List<Activity>)(btActivity.Tag);
                                if (activityList.Count == 0)
                                    continue;
                                if (cbFilterOperator.SelectedValue == null || (myPMlib.Filter.Operator)(cbFilterOperator.SelectedValue) == Filter.Operator.DEFAULT_EMPTY_FILTER_OPERATOR)
                                    continue;
                                ret.AddCondition(t, (Filter.Operator)(cbFilterOperator.SelectedValue), activityList.Select((x) => x.Id).ToList());
                                break;
                            // The operator list for these types offers only IN and NOT_IN, which
                            // pass the activity Ids. EQUAL and NOT_EQUAL would pass the same Id
                            // list. Any other operator value adds nothing.
                            case Filter.FilterType.START:
                            case Filter.FilterType.END:
                                var btStartEnd = item.FindChild<Button>("btSelect");
                                if (btStartEnd.Tag == null)
                                    continue;
                                var activities = (List<Activity>)(btStartEnd.Tag);
                                if (activities.Count == 0)
                                    continue;
                                if (cbFilterOperator.SelectedValue == null || (myPMlib.Filter.Operator)(cbFilterOperator.SelectedValue) == Filter.Operator.DEFAULT_EMPTY_FILTER_OPERATOR)
                                    continue;
                                switch ((myPMlib.Filter.Operator)(cbFilterOperator.SelectedValue))
                                {
                                    case Filter.Operator.EQUAL:
                                    case Filter.Operator.NOT_EQUAL:
                                        ret.AddCondition(t, (Filter.Operator)(cbFilterOperator.SelectedValue), activities.Select((x) => x.Id).ToList());
                                        break;
                                    case Filter.Operator.IN:
                                    case Filter.Operator.NOT_IN:
                                        var ids = activities.Select((x) => x.Id).ToList();
                                        ret.AddCondition(t, (Filter.Operator)(cbFilterOperator.SelectedValue), ids);
                                        break;
                                }
                                break;
                            // This condition needs only its type.
                            case Filter.FilterType.ONE_EDGE_TRACE:
                                ret.AddCondition(t);
                                break;
                            // One-sided comparisons send a pair whose second date is null. BETWEEN
                            // sends dp1 and dp2 in that order. A missing date shows a warning and
                            // skips only this row.
                            case Filter.FilterType.DATETIME:
                                var dp1 = filterInput.FindChild<DateTimePicker>("dp1");
                                if (dp1.Value == null)
                                {
                                    ShowMessageBox( Properties.Resources.ForFilter + " " + t +" "+ Properties.Resources.dateMustBeFilled, Properties.Resources.Attention);
                                    continue;
                                }

                                switch ((myPMlib.Filter.Operator)(cbFilterOperator.SelectedValue))
                                {
                                    case Filter.Operator.GREATER:
                                    case Filter.Operator.GREATER_THAN:
                                    case Filter.Operator.LESS:
                                    case Filter.Operator.LESS_THAN:
                                        ret.AddCondition(t, (Filter.Operator)(cbFilterOperator.SelectedValue), new Tuple<DateTime?, DateTime?>(dp1.Value, null));
                                        break;
                                    case Filter.Operator.BETWEEN:
                                        var dp2 = filterInput.FindChild<DateTimePicker>("dp2");
                                        if (dp2.Value == null)
                                        {
                                            ShowMessageBox( Properties.Resources.ForFilter + " " + t +" "+ Properties.Resources.dateMustBeFilled, Properties.Resources.Attention);
                                            continue;
                                        }
                                        ret.AddCondition(t, (Filter.Operator)(cbFilterOperator.SelectedValue), new Tuple<DateTime?, DateTime?>(dp1.Value, dp2.Value));
                                        break;
                                }
                                break;
                            // The text is split on commas and trimmed, so " a, b ,c" becomes
                            // ["a","b","c"]. Empty pieces stay, so "a,,b" gives ["a","","b"].
                            case Filter.FilterType.CASE_ID:
                                if (string.IsNullOrEmpty(tbVal.Text))
                                    continue;
                                var trace = tbVal.Text.Split(',').Select(x => x.Trim()).ToList();
                                ret.AddCondition(t, (Filter.Operator)(cbFilterOperator.SelectedValue), trace);  //case_id=a,b,c
                                break;


                            // The column name comes from the display text with its prefix removed.
                            // "UserTraceColumn Region" with text "north" becomes the pair
                            // ("Region", "north").
                            case Filter.FilterType.USER_COLUMN_TRACE:
                                if (string.IsNullOrEmpty(tbVal.Text))
                                    continue;

                                KeyValuePair<string, string> traceColumnValue = new KeyValuePair<string, string>(((KeyValuePair<myPMlib.Filter.FilterType, string>)(cbFilterType.SelectedItem)).Value.Replace("UserTraceColumn ", "").Replace("UserTraceColumn ", ""), tbVal.Text);
                                ret.AddCondition(t, (Filter.Operator)(cbFilterOperator.SelectedValue), traceColumnValue);
                                break;
                            // Same as trace columns, but the prefix removed is the event one.
                            case Filter.FilterType.USER_COLUMN_EVENT:
                                if (string.IsNullOrEmpty(tbVal.Text))
                                    continue;

                                KeyValuePair<string, string> eventColumnValue = new KeyValuePair<string, string>(((KeyValuePair<myPMlib.Filter.FilterType, string>)(cbFilterType.SelectedItem)).Value.Replace("UserEventColumn ", "").Replace("UserTraceColumn ", ""), tbVal.Text);
                                ret.AddCondition(t, (Filter.Operator)(cbFilterOperator.SelectedValue), eventColumnValue);
                                break;


                            // Works like the DATETIME case but with durations. One-sided operators
                            // send (dp1, null), and BETWEEN needs dp2 as well.
                            case Filter.FilterType.TRACE_DURATION:
                                var tsDuration1 = filterInput.FindChild<TimeSpanPicker>("dp1");
                                if (tsDuration1.Value == null)
                                {
                                    ShowMessageBox( Properties.Resources.ForFilter + " " + t +" "+ Properties.Resources.dateMustBeFilled, Properties.Resources.Attention);
                                    continue;
                                }

                                switch ((myPMlib.Filter.Operator)(cbFilterOperator.SelectedValue))
                                {
                                    case Filter.Operator.GREATER:
                                    case Filter.Operator.GREATER_THAN:
                                    case Filter.Operator.LESS:
                                    case Filter.Operator.LESS_THAN:
                                        ret.AddCondition(t, (Filter.Operator)(cbFilterOperator.SelectedValue), new Tuple<TimeSpan?, TimeSpan?>(tsDuration1.Value, null));
                                        break;
                                    case Filter.Operator.BETWEEN:
                                        var tsDuration2 = filterInput.FindChild<TimeSpanPicker>("dp2");
                                        if (tsDuration2.Value == null)
                                        {
                                            ShowMessageBox( Properties.Resources.ForFilter + " " + t +" "+ Properties.Resources.dateMustBeFilled, Properties.Resources.Attention);
                                            continue;
                                        }
                                        ret.AddCondition(t, (Filter.Operator)(cbFilterOperator.SelectedValue), new Tuple<TimeSpan?, TimeSpan?>(tsDuration1.Value, tsDuration2.Value));
                                        break;
                                }
                                break;
                            // The operator is checked before the selection. The trace list is
                            // copied with ToList, so later changes to the button Tag do not reach
                            // the condition.
                            case Filter.FilterType.TRACE:
                                if (cbFilterOperator.SelectedValue == null || (myPMlib.Filter.Operator)(cbFilterOperator.SelectedValue) == Filter.Operator.DEFAULT_EMPTY_FILTER_OPERATOR)
                                    continue;
                                var btTrace = item.FindChild<Button>("btSelect");
                                if (btTrace.Tag == null)
                                    continue;
                                var traceList = (List<string>)(btTrace.Tag);
                                if (traceList.Count == 0)
                                    continue;

                                switch ((myPMlib.Filter.Operator)(cbFilterOperator.SelectedValue))
                                {
                                    case Filter.Operator.IN:
                                    case Filter.Operator.NOT_IN:
                                        ret.AddCondition(t, (Filter.Operator)(cbFilterOperator.SelectedValue), traceList.ToList());
                                        break;
                                }
                                break;
                            // All three inputs are required: a non-empty first activity set, a
                            // non-empty second activity set and a duration. The condition gets a
                            // tuple of the two Id lists and the duration, with the row's GREATER
                            // or LESS operator. A row missing any of them is skipped with no
                            // warning.
                            case Filter.FilterType.TIME_BETWEEN_ACTIVITY:
                                var tsBetween = filterInput.FindChild<TimeSpanPicker>("dp1");
                                var startFirst = filterInput.FindChild<Button>("btSelect1");
                                if (startFirst.Tag == null)
                                    continue;
                                var firstActivity = ((List<Activity>)(startFirst.Tag)).Select((x) => x.Id).ToList();
                                if (firstActivity.Count == 0)
                                    continue;
                                var startSecond = filterInput.FindChild<Button>("btSelect2");
                                if (startSecond.Tag == null)
                                    continue;
                                var secondActivity = ((List<Activity>)(startSecond.Tag)).Select((x) => x.Id).ToList();
                                if (secondActivity.Count == 0)
                                    continue;
                                if (tsBetween.Value == null)
                                    continue;
                                ret.AddCondition(t, (Filter.Operator)(cbFilterOperator.SelectedValue), new Tuple<List<ushort>, List<ushort>, TimeSpan>(firstActivity, secondActivity, (TimeSpan)(tsBetween.Value)));

                                break;
                            // Only the two trace-contains operators offered for this type produce
                            // a condition. The selected Edge objects are passed as they are.
                            case Filter.FilterType.EDGE:
                                if (cbFilterOperator.SelectedValue == null || (myPMlib.Filter.Operator)(cbFilterOperator.SelectedValue) == Filter.Operator.DEFAULT_EMPTY_FILTER_OPERATOR)
                                    continue;
                                var btEdge = item.FindChild<Button>("btSelect");
                                if (btEdge.Tag == null)
                                    continue;
                                var edgeList = (List<myPMlib.Edge>)(btEdge.Tag);
                                if (edgeList.Count == 0)
                                    continue;

                                switch ((myPMlib.Filter.Operator)(cbFilterOperator.SelectedValue))
                                {
                                    case Filter.Operator.TRACE_CONTAINS:
                                    case Filter.Operator.TRACE_NOT_CONTAINS:
                                        ret.AddCondition(t, (Filter.Operator)(cbFilterOperator.SelectedValue), edgeList);
                                        break;
                                }
                                break;
                            // Only the first selected edge is used. The lower bound is cast to a
                            // non-null TimeSpan, and for BETWEEN the upper bound is passed as
                            // dp2's value. Other operators pass null as the upper bound.
                            case Filter.FilterType.EDGE_TIME:
                                var tsEdge1 = filterInput.FindChild<TimeSpanPicker>("dp1");
                                var btEdgeTime = filterInput.FindChild<Button>("btSelect");
                                if (btEdgeTime.Tag == null)
                                    continue;
                                var edgeListTime = (List<myPMlib.Edge>)(btEdgeTime.Tag);
                                if (edgeListTime.Count == 0)
                                    continue;

                                if ((Filter.Operator)(cbFilterOperator.SelectedValue) == Filter.Operator.BETWEEN)
                                {
                                    var tsEdge2 = filterInput.FindChild<TimeSpanPicker>("dp2");
                                    ret.AddCondition(t, (Filter.Operator)(cbFilterOperator.SelectedValue), new Tuple<myPMlib.Edge, TimeSpan, TimeSpan?>(edgeListTime.First(), (TimeSpan)(tsEdge1.Value), tsEdge2.Value));
                                }
                                else
                                    ret.AddCondition(t, (Filter.Operator)(cbFilterOperator.SelectedValue), new Tuple<myPMlib.Edge, TimeSpan, TimeSpan?>(edgeListTime.First(), (TimeSpan)(tsEdge1.Value), null));
                                break;
                            default:
                                // Types with no branch here are written to the console and add no
                                // condition.
                                Console.WriteLine("GetFilter: Не задан алгоритм для " + t.ToString());
                                break;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Empties the modifier panel by repeatedly removing its first row, the same way
        /// removeAllFilters empties the filter panel.
        /// </summary>
        private void removeAllModiriers()
        {
            //удаляем все ряды
            while (sGraphModifier.Children.Count > 0)
            {
                sGraphModifier.Children.Remove(sGraphModifier.Children[0]);
            }
        }

        /// <summary>
        /// Adds one modifier row with three columns: the type selector, a star-sized input area and
        /// the remove button. Its inputs are built only after a type is chosen, and GetModyfier
        /// reads rows back by the Name strings given here and in cbModyfierType_SelectionChanged.
        /// </summary>
        private void btGraphAddModifier_Click(object sender, RoutedEventArgs e)
        {
            Grid grid = new Grid();
            //типовой вид фильтра ("тип фильтра кнопка_открыть 'операторы' textbox кнопка_удалить строку)
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(200) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { }); //textbox 
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(25) });

            grid.Background = System.Windows.Media.Brushes.LightBlue;

            //столбец 1
            ComboBox cbModifierType = new ComboBox() { Name = "cbModifierType" };
            cbModifierType.SelectedValuePath = "Key";
            cbModifierType.DisplayMemberPath = "Value";
            // Only two modifier types are offered. Each KeyValuePair puts the ModifierType in
            // SelectedValue and the localized text on screen, as in the filter rows.
            cbModifierType.Items.Add(new KeyValuePair<myPMlib.GraphModifiers.ModifierType, string>(myPMlib.GraphModifiers.ModifierType.LEAVE_EVENTS_BETWEEN_X_AND_Y, Properties.Resources.ModLeaveEvents));
            cbModifierType.Items.Add(new KeyValuePair<myPMlib.GraphModifiers.ModifierType, string>(myPMlib.GraphModifiers.ModifierType.DELETE_EVENTS_BETWEEN_X_AND_Y, Properties.Resources.ModDeleteEvents));
            cbModifierType.SelectionChanged += cbModyfierType_SelectionChanged;

            Button btRemoveRow = new Button() { };
            btRemoveRow.Content = new Image() { Source = (Properties.Resources.Actions_dialog_close_icon).ToBitmapImage() };
            btRemoveRow.Click += btDelModyfierRow_Click;

            grid.Children.Add(cbModifierType);
            Grid.SetColumn(cbModifierType, 0);
            grid.Children.Add(btRemoveRow);
            Grid.SetColumn(btRemoveRow, 2);


            sGraphModifier.Children.Add(grid);
        }

        /// <summary>
        /// Clears and removes the modifier row, so GetModyfier no longer sees it.
        /// </summary>
        private void btDelModyfierRow_Click(object sender, RoutedEventArgs e)
        {
            Button btRemoveRow = sender as Button;
            var grid = btRemoveRow.Parent as Grid;
            grid.Children.Clear();
            sGraphModifier.Children.Remove(grid);
        }

        /// <summary>
        /// Rebuilds the input area in column 1 whenever the modifier type changes. Any activity
        /// selections made before are dropped, because new buttons with empty Tags replace the old
        /// ones.
        /// </summary>
        private void cbModyfierType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbModifierType = sender as ComboBox;
            Grid grid = cbModifierType.Parent as Grid;

            //удалим всего нафиг
            foreach (var child in grid.Children)
                if (Grid.GetColumn((UIElement)(child)) == 1)
                {
                    grid.Children.Remove((UIElement)(child));
                    break;
                }

            switch ((myPMlib.GraphModifiers.ModifierType)(cbModifierType.SelectedValue))
            {
                // Builds "from [btSelect1] to [btSelect2]". Each button keeps its own activity
                // list in its Tag, and GetModyfier turns them into start and end Id lists.
                case myPMlib.GraphModifiers.ModifierType.LEAVE_EVENTS_BETWEEN_X_AND_Y:
                    var item1 = grid.FindChild<StackPanel>("spInput");
                    if (item1 != null)
                    {
                        item1.Children.Clear();
                        grid.Children.Remove(item1);
                    }
                    item1 = new StackPanel() { Name = "spInput", Orientation = Orientation.Horizontal };
                    item1.Children.Add(new Label() { Content = Properties.Resources.from });

                    Button btnGetStartActivity = new Button() { Name = "btSelect1", Content = "...", MinWidth = 100 };
                    btnGetStartActivity.HorizontalAlignment = HorizontalAlignment.Stretch;
                        btnGetStartActivity.Click += btSelectModyfierActivityMulty_Click;
                    item1.Children.Add(btnGetStartActivity);

                    item1.Children.Add(new Label() { Content = Properties.Resources.to });

                    Button btnGetEndActivity = new Button() { Name = "btSelect2", Content = "...", MinWidth = 100 };
                    btnGetEndActivity.HorizontalAlignment = HorizontalAlignment.Stretch;
                        btnGetEndActivity.Click += btSelectModyfierActivityMulty_Click;
                    item1.Children.Add(btnGetEndActivity);

                    grid.Children.Add(item1);
                    Grid.SetColumn(item1, 1);
                    break;
                // Builds a single btSelect button whose Tag holds the activities to remove.
                case myPMlib.GraphModifiers.ModifierType.DELETE_EVENTS_BETWEEN_X_AND_Y:
                    var item2 = grid.FindChild<StackPanel>("spInput");
                    if (item2 != null)
                    {
                        item2.Children.Clear();
                        grid.Children.Remove(item2);
                    }
                    item2 = new StackPanel() { Name = "spInput", Orientation = Orientation.Horizontal };
                    Button btnGetActivity1 = new Button() { Name = "btSelect", Content = "...", MinWidth = 100 };
                    btnGetActivity1.HorizontalAlignment = HorizontalAlignment.Stretch;
                    btnGetActivity1.Click += btSelectModyfierActivityMulty_Click;
                    item2.Children.Add(btnGetActivity1);

                    grid.Children.Add(item2);
                    Grid.SetColumn(item2, 1);
                    break;
                default:
                    System.Windows.MessageBox.Show("Не задан алгоритм для " + cbModifierType.SelectedValue.ToString());
                    break;
            }

        }

        /// <summary>
        /// Every modifier button picks several activities from the full list, with no START or END
        /// narrowing. The result replaces the Tag and the caption shows the chosen names.
        /// </summary>
        private void btSelectModyfierActivityMulty_Click(object sender, RoutedEventArgs e)
        {
            Button btSelect = sender as Button;
            var selectList = btSelect.Tag as List<Activity>;
            ActivitiesWindow acWindow = new ActivitiesWindow(logInfo, ActivitiesWindow.Mode.SELECT_MULTY, selectList, ActivitiesWindow.AwFilter.ALL);
            acWindow.ShowDialog();
            selectList = acWindow.selectResult;
            btSelect.Content = ActivitiesWindow.GetActivitiesNames(selectList);
            btSelect.Tag = selectList;
        }

        /// <summary>
        /// A single-select version of the modifier activity picker, otherwise the same as
        /// btSelectModyfierActivityMulty_Click.
        /// </summary>
        private void btSelectActivityModyfier_Click(object sender, RoutedEventArgs e)
        {
            Button btSelect = sender as Button;
            var selectList = btSelect.Tag as List<Activity>;
            ActivitiesWindow acWindow = new ActivitiesWindow(logInfo, ActivitiesWindow.Mode.SELECT_ONE, selectList, ActivitiesWindow.AwFilter.ALL);
            acWindow.ShowDialog();
            selectList = acWindow.selectResult;
            btSelect.Content = ActivitiesWindow.GetActivitiesNames(selectList);
            btSelect.Tag = selectList;
        }

        /// <summary>
        /// Builds a GraphModifiers object for logInfo from the modifier rows, in panel order. Rows
        /// with no type selected are skipped, and the loop casts every child of the panel to Grid.
        /// </summary>
        private GraphModifiers GetModyfier()
        {
            GraphModifiers ret = new GraphModifiers(logInfo);
            foreach (Grid item in sGraphModifier.Children)
            {
                var cbModifierType = item.FindChild<ComboBox>("cbModifierType");
                if (cbModifierType.SelectedValue != null)
                {
                    switch ((myPMlib.GraphModifiers.ModifierType)(cbModifierType.SelectedValue))
                    {
                        // An empty or unopened button leaves its list null. The modifier is still
                        // added, so a row with neither side chosen passes a pair of nulls.
                        case myPMlib.GraphModifiers.ModifierType.LEAVE_EVENTS_BETWEEN_X_AND_Y:
                            var btStart = item.FindChild<Button>("btSelect1");
                            var btEnd = item.FindChild<Button>("btSelect2");
                            List<ushort> listStart = null;
                            List<ushort> listEnd = null;

                            if (btStart.Tag != null)
                            {
                                var startActivities = ((List<Activity>)(btStart.Tag));
                                if (startActivities.Count > 0)
                                {
                                    listStart = startActivities.Select((x) => x.Id).ToList();
                                }
                            }

                            if (btEnd.Tag != null)
                            {
                                var endActivities = ((List<Activity>)(btEnd.Tag));
                                if (endActivities.Count > 0)
                                {
                                    listEnd = endActivities.Select((x) => x.Id).ToList();
                                }
                            }
                            ret.AddModyfier((myPMlib.GraphModifiers.ModifierType)(cbModifierType.SelectedValue), new Tuple<List<ushort>, List<ushort>>(listStart, listEnd));
                            break;
                        // A row whose button was never used is skipped. An empty selection adds
                        // nothing either, and otherwise the selected activity Ids are passed.
                        case myPMlib.GraphModifiers.ModifierType.DELETE_EVENTS_BETWEEN_X_AND_Y:
                            var btActivity = item.FindChild<Button>("btSelect");
                            if (btActivity.Tag == null)
                                continue;
                            var activities = ((List<Activity>)(btActivity.Tag));
                            if (activities.Count > 0)
                            {
                            ret.AddModyfier((myPMlib.GraphModifiers.ModifierType)(cbModifierType.SelectedValue), activities.Select((x) => x.Id).ToList());
                            }
                            break;
                        default:
                            Console.WriteLine("GetModyfier: Не задан алгоритм для " + (cbModifierType.SelectedValue).ToString());
                            break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Worker callbacks run on a background thread, so the reload is posted to the UI thread.
        /// Because loadLogInfo runs again, the filter and modifier rows are cleared each time a
        /// worker calls this.
        /// </summary>
        void UpdInfo()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                loadLogInfo();
            }));
        }

        /// <summary>
        /// Posts the message box to the UI thread and returns at once, so it can be called from any
        /// thread. Several calls in a row show their boxes one after another, in the order they
        /// were posted.
        /// </summary>
        void ShowMessageBox(string message, string caption)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                System.Windows.MessageBox.Show(message, caption);
            }));
        }

        /// <summary>
        /// Saves the four edge-label checkboxes when the window closes. The trace-label and
        /// save-to-file boxes are stored by their own handlers.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //запоминаем выбранные параметры рендера
            Properties.Settings.Default.cbEdgeShowCnt = cbEdgeShowCnt.IsChecked == true;
            Properties.Settings.Default.cbEdgeShowMaxTime = cbEdgeShowMaxTime.IsChecked == true;
            Properties.Settings.Default.cbEdgeShowMedTime = cbEdgeShowMedTime.IsChecked == true;
            Properties.Settings.Default.cbEdgeShowMinTime = cbEdgeShowMinTime.IsChecked == true;

            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Each long operation puts a new progress window here before starting its task, and that
        /// task reads its callbacks from the field. The window's modal ShowDialog keeps the user
        /// from starting another operation while it is open.
        /// </summary>
        Progress.ProgressWindow progress;
        /// <summary>
        /// Recalculates statistics on a background task. If the log has no rows counted yet, the
        /// job starts without asking; otherwise UpdateDialogWindow must return YES. With rowCnt at
        /// 0 the dialog never opens, and doRemoveFile keeps whatever value it starts with.
        /// </summary>
        private async void btCalcStatistic_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateDialogWindow w = new UpdateDialogWindow(logInfo);
                if (logInfo.statistics.rowCnt <= 0 || (logInfo.statistics.rowCnt > 0 && w.Show() == UpdateDialogWindow.DialogResult.YES))
                {
                    progress = new Progress.ProgressWindow(Properties.Resources.UpdateStatistics, false);
                    // Deleting the sorted copy makes the task below sort the log again before
                    // counting.
                    if (w.doRemoveFile)
                        File.Delete(logInfo.GetSortedFilePath);

                    LogWorker worker = new LogWorker(logInfo, CultureInfo.GetCultureInfo(Properties.Settings.Default.Language));

                    // The worker's progress, message, maximum and finish callbacks go to the
                    // progress window, and its info update callback goes to UpdInfo. The log is
                    // sorted only when no sorted file exists, and then statistics are computed.
                    // CloseSlot runs on both success and failure, so the modal window below is
                    // released either way.
                    Task.Run(() =>
                    {
                        Stopwatch s = new Stopwatch();
                        s.Start();
                        try
                        {
                            worker.SetValueAction = progress.SetValue;
                            worker.SetMessageAction = progress.SetMessage;
                            worker.SetMaximumAction = progress.SetMaximum;
                            worker.SetFinishedAction = progress.SetFinished;
                            worker.ShowMessageBoxAction = ShowMessageBox;
                            worker.UpdateInfoAction = UpdInfo;
                            if (!File.Exists(logInfo.GetSortedFilePath))
                                worker.Sort();
                            worker.CaclStatistics();
                            progress.CloseSlot();
                            s.Stop();
                        }
                        catch (Exception ex)
                        {
                            progress.CloseSlot();
                            s.Stop();
                            ShowMessageBox(ex.Message, Properties.Resources.Error);
                        }
                        // When the setting is on, the elapsed time is reported after both success
                        // and failure. The stopwatch is stopped in both branches.
                        if (Properties.Settings.Default.showWorkTime)
                        {
                            ShowMessageBox(Properties.Resources.ExecutionTime + " " + TimeSpan.FromMilliseconds(s.ElapsedMilliseconds).ToString(), Properties.Resources.Finished);
                        }
                    });

                    // This blocks the handler until the task calls CloseSlot, while the window's
                    // modal loop keeps dispatching the messages the task posts.
                    progress.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Error");
            }

        }

        /// <summary>
        /// Opens the activity list read-only, with no preselection and no start or end filter.
        /// </summary>
        private void btActivities_Click(object sender, RoutedEventArgs e)
        {
            ActivitiesWindow w = new ActivitiesWindow(logInfo, ActivitiesWindow.Mode.SHOW, null, ActivitiesWindow.AwFilter.ALL);
            w.ShowDialog();
        }
        /// <summary>
        /// Opens the trace list read-only, with no preselection.
        /// </summary>
        private void btTraces_Click(object sender, RoutedEventArgs e)
        {
            TracesWindow w = new TracesWindow(logInfo, TracesWindow.Mode.SHOW, null);
            w.ShowDialog();
        }

        /// <summary>
        /// Renders the process graph. It saves the checkbox choices, turns them into Painter flags,
        /// and builds the filter and modifiers from the rows. Then a background task filters the
        /// sorted log, draws the result through the dot executable into a PNG, and shows it or
        /// reports why nothing was drawn.
        /// </summary>
        private void btGraphRender_Click(object sender, RoutedEventArgs e)
        {
            progress = new Progress.ProgressWindow("Построение графа", false);

            Properties.Settings.Default.cbEdgeShowCnt = cbEdgeShowCnt.IsChecked == true;
            Properties.Settings.Default.cbEdgeShowMaxTime = cbEdgeShowMaxTime.IsChecked == true;
            Properties.Settings.Default.cbEdgeShowMedTime = cbEdgeShowMedTime.IsChecked == true;
            Properties.Settings.Default.cbEdgeShowMinTime = cbEdgeShowMinTime.IsChecked == true;

            Properties.Settings.Default.cbTracesShowCnt = cbTracesShowCnt.IsChecked == true;
            Properties.Settings.Default.cbTracesShowMinTime = cbTracesShowMinTime.IsChecked == true;
            Properties.Settings.Default.cbTracesShowMedTime = cbTracesShowMedTime.IsChecked == true;
            Properties.Settings.Default.cbTracesShowMaxTime = cbTracesShowMaxTime.IsChecked == true;

            Properties.Settings.Default.Save();

            // Each ticked checkbox adds one flag, in this fixed order. With nothing ticked the
            // list is empty and the Painter gets no label flags.
            List<myPMlib.Painter.DOT_FLAG> dotFlags = new List<myPMlib.Painter.DOT_FLAG>();
            if (cbEdgeShowCnt.IsChecked == true)
                dotFlags.Add(Painter.DOT_FLAG.EDGE_SHOW_CNT);
            if (cbEdgeShowMinTime.IsChecked == true)
                dotFlags.Add(Painter.DOT_FLAG.EDGE_SHOW_MIN_TIME);
            if (cbEdgeShowMedTime.IsChecked == true)
                dotFlags.Add(Painter.DOT_FLAG.EDGE_SHOW_MED_TIME);
            if (cbEdgeShowMaxTime.IsChecked == true)
                dotFlags.Add(Painter.DOT_FLAG.EDGE_SHOW_MAX_TIME);

            if (cbTracesShowCnt.IsChecked == true)
                dotFlags.Add(Painter.DOT_FLAG.TRACES_SHOW_CNT);
            if (cbTracesShowMinTime.IsChecked == true)
                dotFlags.Add(Painter.DOT_FLAG.TRACES_SHOW_MIN_TIME);
            if (cbTracesShowMedTime.IsChecked == true)
                dotFlags.Add(Painter.DOT_FLAG.TRACES_SHOW_MED_TIME);
            if (cbTracesShowMaxTime.IsChecked == true)
                dotFlags.Add(Painter.DOT_FLAG.TRACES_SHOW_MAX_TIME);
            // The checkbox value is copied into a local before Task.Run, so the task never reads a
            // WPF control from its own thread.
            var SaveResultToFile = cbSaveGraphToFile.IsChecked == true;

            // GetFilter and GetModyfier read WPF controls, so they must run here on the UI thread,
            // before the task starts.
            Filter filter = GetFilter();
            GraphModifiers modifiers = GetModyfier();
            //делегат для построения графа
            Task.Run(() =>
            {
                var worker = new LogWorker(logInfo, CultureInfo.GetCultureInfo(Properties.Settings.Default.Language));
                Stopwatch sw = new Stopwatch();
                sw.Start();
                string error = "";
                string ResultImagePath = "";
                try
                {
                    worker.SetValueAction = progress.SetValue;
                    worker.SetMessageAction = progress.SetMessage;
                    worker.SetMaximumAction = progress.SetMaximum;
                    worker.SetFinishedAction = progress.SetFinished;
                    worker.UpdateInfoAction = UpdInfo;

                    // The sorted file is processed with the filter and modifiers, and may also be
                    // saved as a result file. Then the Painter gets the flags and a caption
                    // describing the filter and modifiers, and a header with the log's file name.
                    // ToPng returns an error text, which is empty when it succeeds.
                    var resultTrace = worker.ProcessSortedFile(filter, modifiers, SaveResultToFile);
                    var painter = new Painter(logInfo, resultTrace, CultureInfo.GetCultureInfo(Properties.Settings.Default.Language)).AddFlags(dotFlags);
                    painter.DrawFilter(filter, modifiers);
                    ResultImagePath = logInfo.GetPngFilePath;
                    painter.setHeader(Path.GetFileName(logInfo.sourceLogPath));
                    error = painter.ToPng(ResultImagePath, Properties.Settings.Default.dotExePath);

                    progress.CloseSlot();
                    sw.Stop();
                    // Result handling goes back to the UI thread. A non-empty error text is shown
                    // first. If the PNG exists, it is either opened through Process.Start or shown
                    // with the elapsed time in GraphRenderResultWindow, depending on the setting.
                    // With no file and no error, the user is told no traces were left.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (!string.IsNullOrEmpty(error))
                            System.Windows.MessageBox.Show(error, "Ошибка при рендере");
                        if (File.Exists(ResultImagePath))
                        {
                            if (Properties.Settings.Default.openGraphImageAfterRender)
                            {
                                Process.Start(ResultImagePath);
                            }
                            else
                            {
                                GraphRenderResultWindow grResult = new GraphRenderResultWindow(ResultImagePath, TimeSpan.FromMilliseconds(sw.ElapsedMilliseconds));
                                grResult.ShowDialog();
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(error))
                                System.Windows.MessageBox.Show(Properties.Resources.mbNoTracesText, Properties.Resources.Finished);
                        }
                    }));
                }
                catch (Exception ex)
                {
                    sw.Stop();
                    progress.CloseSlot();
                    ShowMessageBox(ex.Message, Properties.Resources.Error);
                }
                // When the setting is on, the elapsed time is reported whether the render
                // succeeded or threw.
                if (Properties.Settings.Default.showWorkTime)
                {
                    ShowMessageBox(Properties.Resources.ExecutionTime + " " + TimeSpan.FromMilliseconds(sw.ElapsedMilliseconds).ToString(), Properties.Resources.Finished);
                }
            });

            progress.ShowDialog();
        }

        /// <summary>
        /// Shows the About dialog modally.
        /// </summary>
        private void btAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow aw = new AboutWindow();
            aw.ShowDialog();
        }

        /// <summary>
        /// Opens the settings dialog modally. The dot path the constructor checks is edited there.
        /// </summary>
        private void btSettings_Click(object sender, RoutedEventArgs e)
        {
            SettingsWindow sw = new SettingsWindow();
            sw.ShowDialog();
        }

        /// <summary>
        /// Lets the user pick a CSV or XES file. It locks every interface group, stores the path in
        /// tbSource and in settings, and reloads the log, which enables groups again only for a
        /// supported format. Settings are saved after the load, so the path is kept even if loading
        /// failed.
        /// </summary>
        private void btSelectSource_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog op = new OpenFileDialog();
            op.Filter = "UTF8 CSV,XES log file|*.csv;*.xes";
            if (op.ShowDialog() == true)
            {
                LockGUI(InterfaceGroup.ALL, false);
                tbSource.Text = op.FileName;
                Properties.Settings.Default.sourceLogPath = tbSource.Text;
                loadLogInfo();
                btPreview.IsEnabled = logInfo != null && logInfo.format == LogInfo.Format.CSV;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Looks up one case by the id typed into tbTraceCaseId on a background task. Whether the
        /// text is empty or not, the same steps follow: FindTrace gets the text as typed, the
        /// progress window closes, and the UI thread shows TraceViewWindow when rows were found or
        /// a message when none were.
        /// </summary>
        private void btGetTrace_Click(object sender, RoutedEventArgs e)
        {
            progress = new Progress.ProgressWindow(Properties.Resources.FindingCase, false);
            string caseId = tbTraceCaseId.Text;
            if (string.IsNullOrEmpty(caseId))
            {

                Task.Run(() =>
                {
                    var worker = new LogWorker(logInfo, CultureInfo.GetCultureInfo(Properties.Settings.Default.Language));
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    try
                    {
                        worker.SetValueAction = progress.SetValue;
                        worker.SetMessageAction = progress.SetMessage;
                        worker.SetMaximumAction = progress.SetMaximum;
                        worker.SetFinishedAction = progress.SetFinished;
                        worker.UpdateInfoAction = UpdInfo;

                        var graph = worker.FindTrace(caseId);
                        progress.CloseSlot();
                        sw.Stop();
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // sortedCaseRows being empty is the not-found signal, so no viewer
                            // window opens for an empty result.
                            if (graph.sortedCaseRows.Count == 0)
                            {
                                ShowMessageBox(Properties.Resources.FindedNothing, "Увы");
                            }
                            else
                            {
                                TraceViewWindow traceWindow = new TraceViewWindow(logInfo, graph);
                                traceWindow.ShowDialog();
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        sw.Stop();
                        progress.CloseSlot();
                        ShowMessageBox(ex.Message, Properties.Resources.Error);
                    }
                    if (Properties.Settings.Default.showWorkTime)
                    {
                        ShowMessageBox(Properties.Resources.ExecutionTime + " " + TimeSpan.FromMilliseconds(sw.ElapsedMilliseconds).ToString(), Properties.Resources.Finished);
                    }

                });
            }
            else
            {
                Task.Run(() =>
                {
                    var worker = new LogWorker(logInfo, CultureInfo.GetCultureInfo(Properties.Settings.Default.Language));
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    try
                    {
                        worker.SetValueAction = progress.SetValue;
                        worker.SetMessageAction = progress.SetMessage;
                        worker.SetMaximumAction = progress.SetMaximum;
                        worker.SetFinishedAction = progress.SetFinished;
                        worker.UpdateInfoAction = UpdInfo;

                        var graph = worker.FindTrace(caseId);
                        progress.CloseSlot();
                        sw.Stop();
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Same result check as the other branch. An empty row list gives the
                            // nothing-found message, and otherwise the trace viewer opens modally.
                            if (graph.sortedCaseRows.Count == 0)
                            {
                                ShowMessageBox(Properties.Resources.FindedNothing, "Увы");
                            }
                            else
                            {
                                TraceViewWindow traceWindow = new TraceViewWindow(logInfo, graph);
                                traceWindow.ShowDialog();
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        sw.Stop();
                        progress.CloseSlot();
                        ShowMessageBox(ex.Message, Properties.Resources.Error);
                    }
                    if (Properties.Settings.Default.showWorkTime)
                    {
                        ShowMessageBox(Properties.Resources.ExecutionTime + " " + TimeSpan.FromMilliseconds(sw.ElapsedMilliseconds).ToString(), Properties.Resources.Finished);
                    }

                });
            }
            // The handler waits here until the task calls CloseSlot on success or failure.
            progress.ShowDialog();
        }

        /// <summary>
        /// Converts the loaded XES log to CSV on a background task. The path returned by
        /// ConvertXesToCSV is added straight after the localized text in the final message.
        /// </summary>
        private void btConvertXesToCsv_Click(object sender, RoutedEventArgs e)
        {
            progress = new Progress.ProgressWindow(Properties.Resources.Convert, false);
            Task.Run(() =>
            {
                var worker = new LogWorker(logInfo, CultureInfo.GetCultureInfo(Properties.Settings.Default.Language));

                Stopwatch sw = new Stopwatch();
                string resultCsv = "";
                sw.Start();
                try
                {
                    worker.SetValueAction = progress.SetValue;
                    worker.SetMessageAction = progress.SetMessage;
                    worker.SetMaximumAction = progress.SetMaximum;
                    worker.SetFinishedAction = progress.SetFinished;
                    worker.UpdateInfoAction = UpdInfo;

                    resultCsv = worker.ConvertXesToCSV();
                    progress.CloseSlot();
                    sw.Stop();
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ShowMessageBox(Properties.Resources.ResultSaved+ resultCsv, Properties.Resources.Finished);
                    }));
                }
                catch (Exception ex)
                {
                    sw.Stop();
                    progress.CloseSlot();
                    ShowMessageBox(ex.Message, Properties.Resources.Error);
                }
                if (Properties.Settings.Default.showWorkTime)
                {
                    ShowMessageBox(Properties.Resources.ExecutionTime + " " + TimeSpan.FromMilliseconds(sw.ElapsedMilliseconds).ToString(), Properties.Resources.Finished);
                }

            });
            progress.ShowDialog();
        }

        /// <summary>
        /// The save-to-file choice is stored as soon as the box is clicked, not when rendering or
        /// closing the window.
        /// </summary>
        private void cbSaveGraphToFile_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.cbSaveGraphToFile = cbSaveGraphToFile.IsChecked == true;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Opens the edge list read-only, with no preselection.
        /// </summary>
        private void btEdges_Click(object sender, RoutedEventArgs e)
        {
            EdgesWindow edgeWindow = new EdgesWindow(logInfo, EdgesWindow.Mode.SHOW , null);
            edgeWindow.ShowDialog();
        }

        /// <summary>
        /// Opens the CSV preview for the loaded log. loadLogInfo and btSelectSource_Click enable
        /// this button only for CSV logs.
        /// </summary>
        private void btPreview_Click(object sender, RoutedEventArgs e)
        {
            CsvPreviewWindow win = new CsvPreviewWindow(logInfo);
            win.ShowDialog();
        }
    }
}
