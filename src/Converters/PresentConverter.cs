using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IslandGolf;

//A run that nobody has set collapses to nothing rather than standing up as a blank row of the same height.
//The first, the last, and the better run each stand alone, so the underline under each one is its own, and
//none of them reach across to drag along the pair between.
public class PresentConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only a boxed int matches the 0 here; a zero double or long still counts as present.
        var present = value is not null && value is not "" && value is not 0; //a record and a run are both held by the number of them
        // False would otherwise pass every test above and show, so a bool decides on its own.
        if (value is bool flag) present = flag; //and an island can simply be solved, or not
        // Inversion comes last, so a null with "invert" shows.
        if (parameter as string == "invert") present = !present; //the ranking takes over in the hole on the card's back, where a score sets the pace rather than earning one
        return present ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
