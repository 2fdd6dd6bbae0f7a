/*
 * Pairs a player with a seat number and derives three observable flags from the count passed to
 * Update, so bound views refresh when that count changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using IslandGolf.Models;

namespace IslandGolf.ViewModels;

public partial class GolferSlot : ObservableObject
{
    public Player Player { get; }

    public int Seat { get; }

    [ObservableProperty] private bool _isPlaying;
    [ObservableProperty] private bool _isNext;
    [ObservableProperty] private bool _canGo;

    public GolferSlot(Player player, int seat)
    {
        Player = player;
        Seat   = seat;
    }

    internal void Update(int playing)
    {
        IsPlaying = Seat <  playing;
        IsNext    = Seat == playing;
        // Only the seat just below the count gets this flag, and no seat does when the count is 1
        // or less. For example, playing 3 flags seat 2, which is also IsPlaying.
        CanGo     = playing > 1 && Seat == playing - 1;
    }
}
