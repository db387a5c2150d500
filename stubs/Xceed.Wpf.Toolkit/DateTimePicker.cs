// Stand-in for the DateTimePicker of the package Extended.Wpf.Toolkit, which no registry here serves:
// the date-time is edited as text, in the current culture, and kept between Minimum and Maximum.
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Value is computed from Text on every read, so a value set outside Minimum or Maximum reads
    /// back clamped.
    /// </summary>
    public class DateTimePicker : TextBox
    {
        public DateTime? Minimum { get; set; }
        public DateTime? Maximum { get; set; }
        //значение, когда текст пуст или не читается
        public DateTime? DefaultValue { get; set; }

        public DateTime? Value
        {
            get
            {
                if (!DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime value))
                    return DefaultValue;
                if (Minimum != null && value < Minimum)
                    return Minimum;
                if (Maximum != null && value > Maximum)
                    return Maximum;
                return value;
            }
            set
            {
                Text = value == null ? "" : ((DateTime)value).ToString(CultureInfo.CurrentCulture);
            }
        }
    }
}
