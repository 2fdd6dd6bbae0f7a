using System;
using System.Globalization;
using System.Windows.Data;

namespace IslandGolf;

//A toggle that stands for one choice of several (the clubhouse's panel buttons) is checked while that choice is
//the one made: the bound value, by name, is the parameter.
public class EqualsConverter : IValueConverter
{
    /// <summary>
    /// Compares by text. A null value reads as null, so it matches when the parameter is missing or
    /// isn't a string.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value?.ToString() == parameter as string;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
