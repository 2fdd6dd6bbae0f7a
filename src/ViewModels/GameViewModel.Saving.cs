using System.Collections.ObjectModel;
using IslandGolf.Models;
using IslandGolf.Services;

namespace IslandGolf.ViewModels;

// Putting a round away and picking it up again: whole, on the screens it was played on, or just its
// golfers and scores, carried onto a new course here.
public partial class GameViewModel
{
    /// <summary>
    /// The round as it stands, for <see cref="RoundStore"/>. A round that is over is saved with nobody's
    /// turn (the seat after the last).
    /// </summary>
    public RoundFile SaveRound(string name, int playersInRound) => new(
        name,
        DateTime.Now,
        [.. _screens],
        ScreenWidth,
        ScreenHeight,
        [.. PlayArea.Select(Box.Of)],
        [.. Players.Select(p => p.Name)],
        [.. Players.Select(p => p.Color.ToString())],
        playersInRound,
        IsRoundOver ? playersInRound : _seat,
        HoleIndex,
        CurrentX,
        CurrentY,
        Strokes,
        SelectedClub?.Description ?? "",
        ClubOrientation,
        [.. (Course?.HoleList ?? []).Select(HoleFile.Of)],
        Settings.Background,
        [.. Players.Select(p => p.IsComputer)]);

    /// <summary>
    /// Picks a saved round up where it was left, on the screens it was played on (see
    /// <see cref="FitsScreens"/>): its course, golfers, backdrop, hole, turn, ball, club and aim.
    /// </summary>
    public void LoadRound(RoundFile file)
    {
        // Laid out on the screens and play area the round was saved on, so its saved ball, holes
        // and scenery positions line up again.
        PlaceOn(Measure(file.Screens), [.. file.PlayArea.Select(b => b.ToRect())]);
        SetPlayers(file);
        var holes = new ObservableCollection<Hole>(file.Holes.Select(h => h.ToHole()));
        var winds = Wind.ForCourse(holes.Count, _random);
        for (int i = 0; i < holes.Count; i++)
        {
            if (!holes[i].HasWind)
                holes[i].Wind = winds[i];      // saved before holes kept their wind
        }

        // Held to 1..Seats before the seat is clamped below, which reads PlayersInRound - 1.
        PlayersInRound = Math.Clamp(file.PlayersInRound, 1, Seats);
        SetCourse(new Course(holes));
        // A round saved when over stores the seat after the last. It is held to a real seat here
        // so the hole and club can be set, and the unclamped value ends the round further down.
        _seat = Math.Clamp(file.ActivePlayer, 0, PlayersInRound - 1);
        SetHole(Math.Clamp(file.ActiveHole, 0, HoleCount - 1));
        SelectSeat();
        Strokes = file.Strokes;
        CurrentX = file.BallX;
        CurrentY = file.BallY;
        // Comes after the ball is placed because a putter's power target is worked out from the
        // ball's distance to the pin. A club name that is not in the bag, or "" for none, falls
        // back to the planned club.
        SetClub(Bag.FirstOrDefault(c => c.Description == file.Club) ?? Plan(ActiveHole!).Club);
        ClubOrientation = file.ClubOrientation;
        if (file.ActivePlayer >= PlayersInRound)
            EndRound();
        // An unknown backdrop name keeps the current backdrop.
        if (UserSettings.IsBackground(file.Background))
            Settings.Background = file.Background;
        StartRoundAfresh();
    }

    /// <summary>
    /// Carries a saved round's golfers and scores onto a new course laid out on these screens, with
    /// the same pars; the hole in play starts again from the tee. Null when it did, else what went wrong.
    /// </summary>
    public string? LoadScores(RoundFile file)
    {
        PlaceOn(Measure(Settings.Screens));
        Course course;
        try
        {
            // The course is laid out fresh on these screens with the saved pars. When it can't be
            // laid out, it throws, and the message goes back to the caller.
            course = new Course(PlayArea, KeepOut(), file.Holes.Length, _random, [.. file.Holes.Select(h => h.Par)]);
        }
        catch (InvalidOperationException ex)
        {
            return $"\"{file.Name}\" couldn't be carried onto a course here: {ex.Message}";
        }

        var winds = Wind.ForCourse(course.HoleList.Count, _random);
        for (int i = 0; i < course.HoleList.Count; i++)
        {
            course.HoleList[i].Wind = winds[i];
            // The indexes line up because the course was built with exactly file.Holes.Length
            // holes. Results may be null in a file, and are then taken as empty.
            course.HoleList[i].SetScores(file.Holes[i].Scores);
            course.HoleList[i].SetResults(file.Holes[i].Results ?? []);
        }

        SetPlayers(file);
        PlayersInRound = Math.Clamp(file.PlayersInRound, 1, Seats);
        // Over is judged from the unclamped saved seat, which SaveRound sets to playersInRound for
        // a finished round.
        Begin(course, file.ActiveHole, file.ActivePlayer, over: file.ActivePlayer >= PlayersInRound);
        return null;
    }
}
