/*
 * A duration text box: typing is limited to digits, leaving it with malformed text restores the
 * last accepted value, and Value parses the current text through the ToTimeSpan extension.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;



namespace myPMgui {
	/// <summary>
	/// Interaction logic for TimeSpanPicker.xaml
	/// </summary>
	public partial class TimeSpanPicker : UserControl {
		private TimeSpan? lastValue;

		public TimeSpanPicker() {
			InitializeComponent();
		}

		private void tbTimeSpan_PreviewTextInput(object sender, TextCompositionEventArgs e) {
			if (!Regex.IsMatch(e.Text, "[0-9]")) {
				e.Handled = true;
			}
		}

		private void FillTextBox(TimeSpan? timeSpan) {
			if (timeSpan == null) {
				tbTimeSpan.Text = "0 дн. 00:00:00";
				return;
			}
			tbTimeSpan.Text = timeSpan.Value.Days.ToString().PadLeft(1, '0') + " дн. " +
				timeSpan.Value.Hours.ToString().PadLeft(2, '0') + ":" +
				timeSpan.Value.Minutes.ToString().PadLeft(2, '0') + ":" +
				timeSpan.Value.Seconds.ToString().PadLeft(2, '0');
		}

		private void tbTimeSpan_LostFocus(object sender, RoutedEventArgs e) {
			// The pattern allows up to three digits of days and two per time part, so 99 minutes
			// is accepted and the TimeSpan constructor later normalizes it to 1:39:00.
			if (!Regex.IsMatch(tbTimeSpan.Text, "^[0-9]{1,3} дн. [0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}$")) {
				FillTextBox(lastValue);
				return;
			}
			TimeSpan? timespan;
			if (tbTimeSpan.Text.ToTimeSpan(out timespan)) {
				lastValue = timespan;
			}
		}

		public TimeSpan? Value {
			get {
				TimeSpan? timeSpan;
				// Reads the text rather than lastValue, so text not yet checked by LostFocus is
				// returned whenever it parses; otherwise null.
				if (tbTimeSpan.Text.ToTimeSpan(out timeSpan)) {
					return timeSpan;
				}
				return null;

			}
			set {
				FillTextBox(value);
				lastValue = value;
			}
		}


	}

	public static class Extentions {
		public static int ToInt(this string source) {
			int value = 0;
			int.TryParse(source, out value);
			return value;
		}

		public static bool ToTimeSpan(this string str, out TimeSpan? timespan) {
			bool ok = true;

			try {
				// Example: "1 дн. 2:3:4" splits into the count, the label and "2:3:4", giving
				// 1.02:03:04; text with too few parts throws and ends in the catch.
				string[] days = str.Split(new char[] { ' ' });
				int d = days[0].ToInt();

				string[] hms = days[2].Split(new char[] { ':' });
				int h = hms[0].ToInt();
				int m = hms[1].ToInt();
				int s = hms[2].ToInt();

				timespan = new TimeSpan(d, h, m, s);

			} catch {
				ok = false;
				timespan = null;
			}
			return ok;
		}
	}

}
