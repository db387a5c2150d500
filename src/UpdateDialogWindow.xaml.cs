/*
 * Asks the user a yes/no question in a modal window and also reports whether a sorted file linked
 * to the log should be removed. The checkbox is shown only when that file exists, and its state is
 * loaded from the application settings and saved back on each click. Callers use Show, which
 * blocks until the window closes and then returns the answer.
 */
using System.Windows.Controls;
using System.Windows;
using myPMlib;

namespace myPMgui
{
    /// <summary>
    /// Логика взаимодействия для UpdateDialogWindow.xaml
    /// </summary>
    public partial class UpdateDialogWindow : Window
    {
        LogInfo logInfo;
        public bool doRemoveFile;
        /// <summary>
        /// Stays NO when the window is closed without pressing either button.
        /// </summary>
        DialogResult result = DialogResult.NO;
        public enum DialogResult {
            YES,
            NO
        }
        public UpdateDialogWindow(LogInfo logInfo)
        {
            this.logInfo = logInfo;
            InitializeComponent();
            if (System.IO.File.Exists(logInfo.GetSortedFilePath))
            {
                cbRemoveSortedFile.Visibility = Visibility.Visible;
                cbRemoveSortedFile.IsChecked = Properties.Settings.Default.cbRemoveSortedFile;
            }
            else {
                cbRemoveSortedFile.Visibility = Visibility.Hidden;
                // When there is no sorted file, the hidden box is checked, so doRemoveFile ends up
                // true.
                cbRemoveSortedFile.IsChecked = true;
            }
            doRemoveFile = cbRemoveSortedFile.IsChecked == true;
        }

        private void cbRemoveSortedFile_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.cbRemoveSortedFile = cbRemoveSortedFile.IsChecked == true;
            Properties.Settings.Default.Save();
            doRemoveFile = cbRemoveSortedFile.IsChecked == true;
        }

        public DialogResult Show() {
            ShowDialog();
            return result;
        }

        private void btYes_Click(object sender, RoutedEventArgs e)
        {
            result = DialogResult.YES;
            Close();
        }

        private void btNo_Click(object sender, RoutedEventArgs e)
        {
            result = DialogResult.NO;
            Close();
        }
    }
}
