/*
 * Turns a boolean binding value into a WPF Visibility: true collapses the element, and anything
 * else shows it.
 */
namespace IslandGolf;

public class CollapsedWhenTrueConverter : System.Windows.Data.IValueConverter
{
    public object Convert(object value,
                          System.Type targetType,
                          object parameter,
                          System.Globalization.CultureInfo culture)
    {
        // The pattern matches only a boxed bool true, so false, null or a non-bool value all give
        // Visible.
        return value is true
            ? System.Windows.Visibility.Collapsed
            : System.Windows.Visibility.Visible;
    }

    public object ConvertBack(object value,
                              System.Type targetType,
                              object parameter,
                              System.Globalization.CultureInfo culture)
    {
        throw new System.NotSupportedException();
    }
}
