/*
 * Edits persisted settings: the constructor copies the language, Graphviz dot path and two flags
 * into the controls, OK writes them back and saves, and the browse button fills the dot path from
 * a file dialog.
 */
using Microsoft.Win32;
using System.Windows;

namespace myPMgui {
	/// <summary>
	/// Interaction logic for SettingsWindow.xaml
	/// </summary>
	public partial class SettingsWindow : Window {
		public SettingsWindow() {
			InitializeComponent();
			// Selects the combo item whose text equals the saved language; if none matches,
			// nothing is selected.
			foreach (var item in cbLanguage.Items) {
				if ((item as System.Windows.Controls.ComboBoxItem).Content.ToString() == Properties.Settings.Default.Language) {
					(item as System.Windows.Controls.ComboBoxItem).IsSelected = true;
				}
			}
			tbGraphvizDotPath.Text = Properties.Settings.Default.dotExePath;
			cbOpenGraphAfterRender.IsChecked = Properties.Settings.Default.openGraphImageAfterRender;
			cbShowWorkTim.IsChecked = Properties.Settings.Default.showWorkTime;
		}

		private void btOk_Click(object sender, RoutedEventArgs e) {
			Properties.Settings.Default.showWorkTime = cbShowWorkTim.IsChecked == true;
			// A path that does not point to an existing file keeps the window open and returns
			// before Save is reached.
			if (!System.IO.File.Exists(tbGraphvizDotPath.Text)) {
				MessageBox.Show(myPMgui.Properties.Resources.IncorrectDotPath);
				return;
			} else {
				Properties.Settings.Default.dotExePath = tbGraphvizDotPath.Text;
			}
			// The restart message is shown only when the chosen language differs from the saved
			// value, and only then is the new value stored.
			if (Properties.Settings.Default.Language != (cbLanguage.SelectedItem as System.Windows.Controls.ComboBoxItem).Content.ToString()) {
				MessageBox.Show("Language will be applyed after restart the app\n Язык будет изменен после перезапуска приложения");
				Properties.Settings.Default.Language = (cbLanguage.SelectedItem as System.Windows.Controls.ComboBoxItem).Content.ToString();
			}
			Properties.Settings.Default.openGraphImageAfterRender = cbOpenGraphAfterRender.IsChecked == true;
			Properties.Settings.Default.Save();
			Close();
		}

		private void btSelectDot_Click(object sender, RoutedEventArgs e) {
			OpenFileDialog openFileDialog = new OpenFileDialog();
			// The filter lists only files named dot.exe.
			openFileDialog.Filter = "graphviz dot|dot.exe";
			if (openFileDialog.ShowDialog() == true) {
				tbGraphvizDotPath.Text = openFileDialog.FileName;
			}
		}
	}
}
