using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IslandGolf;

//The card cannot ask for another hole its design has no level for (the clubhouse board tops out at twelve),
//so its "more" button binds here rather than counting its own. Collapsed rather than hidden in place, to
//leave the toolbar where it always was.
public class AtLeastConverter : IValueConverter
{
    /// <summary>
    /// The parameter is parsed with the invariant culture so a XAML literal reads the same
    /// everywhere. With parameter 12, a value of 12 shows and 11 collapses; a null value counts as
    /// 0.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        System.Convert.ToInt32(value, culture) >= System.Convert.ToInt32(parameter, CultureInfo.InvariantCulture)
            ? Visibility.Visible : Visibility.Collapsed;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
