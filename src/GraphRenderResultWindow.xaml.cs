/*
 * Reports a finished graph render: it shows the elapsed time and lets the user open the result
 * image or its folder through the shell.
 */
using System;
using System.IO;
using System.Windows;

namespace myPMgui {
	/// <summary>
	/// Interaction logic for GraphRenderResultWindow.xaml
	/// </summary>
	public partial class GraphRenderResultWindow : Window {
		private string resultImagePath;
		public GraphRenderResultWindow(string resultImagePath, TimeSpan elapsedtime) {
			this.resultImagePath = resultImagePath;
			InitializeComponent();
			lbTime.Content = myPMgui.Properties.Resources.ExecutionTime + ": " + elapsedtime.ToString();
		}

		private void btOpenFolder_Click(object sender, RoutedEventArgs e) {
			// Directory.GetParent gives the folder holding the image, so the shell opens that
			// folder rather than the file.
			System.Diagnostics.Process.Start(Directory.GetParent(resultImagePath).ToString());
		}

		private void btOpenGraph_Click(object sender, RoutedEventArgs e) {
			System.Diagnostics.Process.Start(resultImagePath);
		}
	}
}
