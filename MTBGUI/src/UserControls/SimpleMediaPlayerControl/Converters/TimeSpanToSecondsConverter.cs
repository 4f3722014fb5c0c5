using System;
using System.Globalization;
using System.Windows.Data;

namespace MTBGUI.UserControls.SimpleMediaPlayerControl.Converters
{
	/// <summary>
	/// Converts a TimeSpan to its total seconds (for a slider); one-way only.
	/// </summary>
	public class TimeSpanToSecondsConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is TimeSpan ? ((TimeSpan)value).TotalSeconds : 0.0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
