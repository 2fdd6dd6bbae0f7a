/*
 * Code-behind for a score card control: clicking an element bound to a hole toggles that hole's
 * highlight in the current game.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using IslandGolf.Models;
using IslandGolf.ViewModels;

namespace IslandGolf;

public partial class ScoreCard : UserControl
{
    public ScoreCard()
    {
        InitializeComponent();
    }

    private void HoleColumn_Click(object sender, MouseButtonEventArgs e)
    {
        // Does nothing unless the card's context has a non-null GameVm and the clicked element is
        // bound to a Hole.
        if (DataContext is ClubhouseViewModel { GameVm: { } game }
            && sender is FrameworkElement { DataContext: Hole hole })
        {
            game.ToggleHighlight(hole);
        }
    }
}
