/*
 * Turns an integer place into its English ordinal, prefixed by the binding parameter's text, so 3
 * with parameter "#" reads "#3rd"; anything not an int shows as an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace IslandGolf;

public class OrdinalConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not int place) return "";
        // The teens are checked first, since 112 % 100 is 12 and gives "112th", while 22 falls
        // through to its last digit and gives "22nd".
        var suffix = place % 100 is 11 or 12 or 13 ? "th" : (place % 10) switch { 1 => "st", 2 => "nd", 3 => "rd", _ => "th" };
        return $"{parameter}{place}{suffix}";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
