/*
 * Code-behind of a WPF window that only loads its XAML content.
 */
using System.Windows;

namespace myPMgui
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
}
