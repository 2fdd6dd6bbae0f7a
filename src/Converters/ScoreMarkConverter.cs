using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace IslandGolf;

//What a mark on a scorecard says about the ground: level par, a birdie, or worse.
public record ScoreMark(int Strokes, ScoreKind Kind);

public class ScoreMarkConverter : IMultiValueConverter
{
    //Values: the strokes, then the hole's par.
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Missing or non-int values, and strokes of zero or fewer, give no mark at all.
        if (values.Length < 2 || values[0] is not int strokes || values[1] is not int par || strokes <= 0) return null;
        // Only the difference from par counts. 2 on a par 4 is -2, an eagle, and so is anything
        // lower. 6 on a par 4 is +2, and everything above +1 is a double bogey.
        var kind = (strokes - par) switch { < -1 => ScoreKind.Eagle, -1 => ScoreKind.Birdie, 0 => ScoreKind.Par, 1 => ScoreKind.Bogey, _ => ScoreKind.DoubleBogey };
        return new ScoreMark(strokes, kind);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

//One of a hole's several contests, as its result reads on the card. Values: the hole, then at index 2 the
//place whose winners it is checked against; the parameter names the contest.
public record ContestMark(string Text, bool Counted, bool Won);

public class ContestMarkConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // The value at index 1 is never read. The contest index from the parameter must fall
        // inside Results, and a null result gives no mark.
        if (values.Length < 3 || values[0] is not Models.Hole hole || hole.Contest == Models.Contest.None || values[2] is not int place
            || !int.TryParse(parameter?.ToString(), out var contest) || contest >= hole.Results.Length || hole.Results[contest] is not { } feet) return null;
        // A negative distance shows a dash and is neither counted nor won.
        return feet < 0 ? new ContestMark("–", false, false) : new ContestMark(Models.Hole.Measured(hole.Contest, feet), true, hole.Winners(place).Contains(contest));
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

//The total a card gives a hole each direction of play, where its design says one: the parameter names which.
public class TotalAtConverter : IValueConverter
{
    /// <summary>
    /// Zero or negative totals, an index past the end, or a value that isn't an int array all show
    /// as empty.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is int[] totals && int.TryParse(parameter?.ToString(), out var at) && at < totals.Length && totals[at] > 0 ? totals[at].ToString(culture) : "";

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
