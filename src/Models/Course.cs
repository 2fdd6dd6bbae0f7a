using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IslandGolf.Models;

/// <summary>
/// The full course: a list of holes, either generated over a play area or supplied ready-made.
/// </summary>
public partial class Course : ObservableObject, IMove
{
    public Point GetCenterPoint() => new(X + W * 0.5, Y + H * 0.5);

    /// <summary>
    /// A null pars is passed straight through to the generator.
    /// </summary>
    public Course(IReadOnlyList<Rect> playArea, IReadOnlyList<Rect> keepOut, int holeCount, Random random, IReadOnlyList<int> pars = null)
    {
        // Box and angle stay at zero until set. The field is assigned directly, so no change is
        // raised here.
        _holeList = CourseGenerator.Generate(playArea, keepOut, holeCount, random, pars);
    }

    /// <summary>A course built from already-made holes.</summary>
    public Course(ObservableCollection<Hole> holes)
    {
        // Keeps the caller's collection instance itself, so later edits to it show up in HoleList.
        _holeList = holes;
    }

    [ObservableProperty]
    private double _w;

    [ObservableProperty]
    private double _h;

    [ObservableProperty]
    private double _x;

    [ObservableProperty]
    private double _y;

    [ObservableProperty]
    private double _a;

    [ObservableProperty]
    private ObservableCollection<Hole> _holeList;
}
