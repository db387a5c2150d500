/*
 * A progress window whose setters may be called from worker threads. Each setter queues its change
 * on the window's dispatcher with BeginInvoke and returns without waiting.
 */
using System;
using System.Windows;

namespace myPMgui.Progress
{
    /// <summary>
    /// окно хода работы; методы вызываются из рабочих потоков
    /// </summary>
    public partial class ProgressWindow : Window
    {
        volatile bool closeRequested;

        public ProgressWindow(string title, bool isIndeterminate)
        {
            InitializeComponent();
            Title = title;
            pbProgress.IsIndeterminate = isIndeterminate;
        }

        public void SetValue(int value)
        {
            Dispatcher.BeginInvoke(new Action(() => pbProgress.Value = value));
        }

        public void SetMaximum(int maximum)
        {
            Dispatcher.BeginInvoke(new Action(() => pbProgress.Maximum = maximum));
        }

        public void SetMessage(string message)
        {
            Dispatcher.BeginInvoke(new Action(() => tbMessage.Text = message));
        }

        public void SetFinished()
        {
            // Maximum is read on the UI thread when this runs, so a SetMaximum queued earlier is
            // already applied.
            Dispatcher.BeginInvoke(new Action(() => pbProgress.Value = pbProgress.Maximum));
        }

        /// <summary>
        /// закрывает окно, в том числе если оно еще не показано
        /// </summary>
        public void CloseSlot()
        {
            // The flag is set before queuing so that a close requested before the window loads is
            // not lost: the queued action skips an unloaded window, and Window_Loaded closes it
            // instead.
            closeRequested = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsLoaded)
                    Close();
            }));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (closeRequested)
                Close();
        }
    }
}
