/*
 * Lays out a random golf course inside a set of rectangles. Generate runs whole-course tries at a
 * scale that starts at 1.0 and shrinks. TryCourse places holes one after another, and TryHole
 * retries each hole over several sizes, tee placements and pars. TryLayout draws the legs, walks a
 * route from the tee, puts a circular island at each stop and rejects the layout if any island
 * leaves the area, touches a keep-out box or crowds another island. The `occupied` list is shared
 * by the holes of one course try and collects the islands of every accepted hole. A finished Hole
 * then gets its tee box, pin, fairways, bunkers, palm clumps and boulders, in that order, because
 * each later step checks against the earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Vector = System.Windows.Vector;

namespace IslandGolf.Models;

/// <summary>
/// Lays out a playable course: per hole a tee, an island for each fairway leg and a green with the
/// cup, then bunkers, palm clumps and boulders on them. Everything has to fit inside the play area
/// and stay clear of the keep-out boxes; if it does not, the course is tried again smaller.
/// </summary>
public static class CourseGenerator
{
    /// <summary>
    /// Used twice: each play rectangle is shrunk by it and each keep-out box is grown by it before
    /// any island is tested.
    /// </summary>
    private const double Margin = 24;        // shortest distance kept between a point and the play area's edge
    /// <summary>
    /// Gap kept between islands that follow each other on one hole; leg lengths also subtract it
    /// when sizing fairway islands.
    /// </summary>
    private const double NextGap = 20;
    /// <summary>
    /// Gap kept between two islands of the same hole that do not follow each other.
    /// </summary>
    private const double OtherGap = 60;
    /// <summary>Shortest distance kept between an island and an island of another hole.</summary>
    private const double HoleGap = 40;
    /// <summary>How many tries each layout size gets before the hole is tried with a lower par.</summary>
    private const int Attempts = 500;
    /// <summary>A course with this many holes is the two contests and nothing else.</summary>
    public const int ContestHoles = 2;
    /// <summary>Where to stop squashing - the smallest scale a course is laid out at.</summary>
    private const double MinScale = 0.3;
    /// <summary>How likely the next tee is placed by the green of the hole before.</summary>
    private const double NextTeeNearGreen = 0.8;
    /// <summary>Shortest and longest walk from a green to the next tee beside it.</summary>
    private const double WalkMin = 40;
    private const double WalkMax = 240;
    /// <summary>Room kept between the line of play and anything that grows or lies beside it.</summary>
    private const double ClearLane = 12;
    /// <summary>
    /// Used as a share of the canopy radius in the line-of-play test. A canopy of 60 at size 1
    /// needs its center 60 × 0.55 + 12 = 45 from the route.
    /// </summary>
    private const double PalmOverLine = 0.55;      // share of a palm's canopy that must stay off the line of play
    /// <summary>How much the green's island grows when it carries green bunkers.</summary>
    private const double GreenBunkerReach = 90;
    /// <summary>
    /// Tee box extent along the first heading; it becomes the tee's W.
    /// </summary>
    private const double TeeLength = 110;
    /// <summary>
    /// Tee box extent across the first heading; it becomes the tee's H.
    /// </summary>
    private const double TeeWidth = 170;
    /// <summary>
    /// 110² + 170² = 41000, so this is half the tee box diagonal, about 101.2. A tee island of this
    /// radius just covers the box at any angle.
    /// </summary>
    private static readonly double TeeReach = Math.Sqrt(41000) / 2;
    /// <summary>Extra room some tee islands get, where a palm clump can stand.</summary>
    private const double TeePalmRoom = 45;
    /// <summary>The smallest scale a tee is squashed to.</summary>
    private const double MinTeeScale = 0.45;
    /// <summary>The smallest scale a palm canopy is squashed to.</summary>
    private const double MinPalmScale = 0.55;
    /// <summary>Half the length of the long-drive hole's fairway island.</summary>
    private const double LongFairwayHalf = 420;
    /// <summary>The smallest scale the long-drive fairway is squashed to.</summary>
    private const double MinLongFairwayScale = 0.6;
    /// <summary>How far the long-drive fairway reaches over the green, as a share of its radius.</summary>
    private const double LongFairwayOnGreen = 0.6;
    /// <summary>The smallest scale a closest-to-pin green is squashed to.</summary>
    private const double MinPinGreenScale = 0.7;
    /// <summary>
    /// Sums to 72. When no pars are passed, any hole count other than 9 or ContestHoles gets this
    /// list.
    /// </summary>
    private static readonly int[] EighteenPars = [3, 3, 3, 3, 4, 4, 4, 4, 4, 4, 4, 4, 4, 4, 5, 5, 5, 5];
    /// <summary>
    /// Sums to 36.
    /// </summary>
    private static readonly int[] NinePars = [3, 3, 4, 4, 4, 4, 4, 5, 5];
    /// <summary>
    /// The order sets hole order on a contest course: closest-to-pin is hole 1 at par 3 and longest
    /// drive is hole 2 at par 4.
    /// </summary>
    private static readonly Contest[] Contests = [Contest.ClosestToPin, Contest.LongestDrive];
    /// <summary>
    /// Shared empty list handed out through `islands` when a layout is rejected. Callers read
    /// `islands` only after a non-null result.
    /// </summary>
    private static readonly List<(Point At, double Radius)> NoIslands = [];

    /// <summary>
    /// Builds a course: one <see cref="Hole"/> with each of <paramref name="pars"/> in turn, each on
    /// its own run of islands and tee area.
    /// </summary>
    /// <param name="playArea">Where the course has to fit - its own rectangles and nothing else.</param>
    /// <param name="keepOut">Anywhere an island is not allowed to reach, like the UI's own boxes.</param>
    public static ObservableCollection<Hole> Generate(IReadOnlyList<Rect> playArea,
                                                      IReadOnlyList<Rect> keepOut, int holeCount, Random random,
                                                      IReadOnlyList<int>? pars = null)
    {
        // Any pars passed in are ignored when the count equals ContestHoles.
        bool contestCourse = holeCount == ContestHoles;
        // Only the built-in par lists are shuffled; passed pars and contest holes keep their
        // order.
        bool shuffle = pars is null && !contestCourse;

        int[] parsForAll = contestCourse
            ? Contests.Select(ParFor).ToArray()
            : pars?.ToArray() ?? (holeCount == 9 ? NinePars : EighteenPars);

        var contests = contestCourse ? Contests : parsForAll.Select(_ => Contest.None).ToArray();

        // A rectangle smaller than two margins in either direction is dropped here.
        List<Rect> area = playArea.Select(r => Deflate(r, Margin)).Where(r => !r.IsEmpty).ToList();

        // Inflated boxes are tested in Fits against the full island radius, so an island stays
        // Margin clear of each box.
        var avoid = keepOut.Select(r => Inflate(r, Margin)).ToList();

        // From full size, then smaller and smaller until every island and tee comes out where it
        // should.
        for (double scale = 1.0; ; scale = Math.Max(scale * 0.9, MinScale))
        {
            // Scale runs 1.0, 0.9, 0.81 and so on, 12 steps above MinScale, with one try each.
            // Math.Max then pins it at exactly 0.3, where the course gets 50 tries.
            for (int attempt = 0; attempt < (scale > MinScale ? 1 : 50); attempt++)
            {
                Hole[]? holes = TryCourse(parsForAll, contests, shuffle, area, avoid, scale, random);
                if (holes is not null)
                {
                    return new ObservableCollection<Hole>(holes);
                }
            }

            // Exact equality holds because Math.Max returns MinScale itself once the product falls
            // below it.
            if (scale == MinScale)
            {
                throw new InvalidOperationException("The play area is too small to lay out a course.");
            }
        }
    }

    /// <summary>
    /// Contest holes have a fixed par: 4 for longest drive and 3 for anything else.
    /// </summary>
    private static int ParFor(Contest contest)
        => contest == Contest.LongestDrive ? 4 : 3;

    // --- The whole course: every hole laid in turn ------------------------------------------------

    private static Hole[]? TryCourse(int[] pars, Contest[] contests, bool shuffle, List<Rect> area,
                                    List<Rect> avoid, double scale, Random random)
    {
        // Both lists are created fresh for each course try, so a failed try leaves nothing behind.
        var holes = new List<Hole>();
        var occupied = new List<(Point At, double Radius)>();
        var order = pars.Zip(contests).ToArray();

        // Ordering by random keys shuffles the holes. Numbers come from placement order, so hole 1
        // is whichever par came first.
        foreach (var (par, contest) in shuffle ? order.OrderBy(_ => random.Next()).ToArray() : order)
        {
            (Point At, double Radius)? previousGreen = null;
            // The 80% choice is made once per hole. TryHole then tries near-green placements first
            // and falls back to anywhere.
            if (holes.Count > 0 && random.NextDouble() < NextTeeNearGreen)
            {
                Pin pin = holes[^1].PinLoc;
                // Half the pin's W is treated as the green's radius for placing the next tee.
                previousGreen = (pin.GetCenterPoint(), pin.W * 0.5);
            }

            var hole = TryHole(holes.Count + 1, par, contest, previousGreen, area, avoid, occupied, scale, random);
            if (hole is null)
            {
                // One hole that cannot be placed fails the whole course, and Generate retries at
                // the next scale.
                return null;
            }

            holes.Add(hole);
        }

        return holes.ToArray();
    }

    // --- One hole ---------------------------------------------------------------------------------

    /// <summary>
    /// Tries the hole at full, then smaller sizes, first with its tee by the previous green and then
    /// anywhere; failing all of that, with a lower par.
    /// </summary>
    private static Hole? TryHole(int number, int par, Contest contest, (Point At, double Radius)? previousGreen,
                                 List<Rect> area, List<Rect> avoid,
                                 List<(Point At, double Radius)> occupied, double scale, Random random)
    {
        // With a previous green this gives six tries: sizes 1.0, 0.8 and 0.65 near the green, then
        // the same three anywhere. Without one it gives just the three anywhere.
        var tries = new List<(double Size, bool NearGreen)>();
        foreach (var nearGreen in previousGreen is null ? new[] { false } : new[] { true, false })
            foreach (var size in new[] { 1.0, 0.8, 0.65 })
                tries.Add((size, nearGreen));

        // Par is lowered only at MinScale on a non-contest hole, down to 3. A par 5 there tries 5,
        // 4 and 3, which is up to 3 × 6 × 500 = 9000 layouts.
        for (int tryPar = par; tryPar >= (scale > MinScale || contest != Contest.None ? par : 3); tryPar--)
        {
            foreach (var (size, nearGreen) in tries)
            {
                for (int attempt = 0; attempt < Attempts; attempt++)
                {
                    var built = TryLayout(number, tryPar, contest, size * scale,
                                          nearGreen ? previousGreen : null,
                                          area, avoid, occupied, random, out var islands);
                    if (built is not null)
                    {
                        // Islands join `occupied` only for the accepted layout, so later holes
                        // keep HoleGap from them.
                        occupied.AddRange(islands);
                        return built;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null on any rejection. On success `islands` holds the tee island, one island per
    /// fairway stop, the approach island if any and the green island last; later code relies on
    /// index 0 being the tee and the last entry being the green.
    /// </summary>
    private static Hole? TryLayout(int number, int par, Contest contest, double size, (Point At, double Radius)? previousGreen,
                                   List<Rect> area, List<Rect> avoid,
                                   List<(Point At, double Radius)> occupied, Random random,
                                   out List<(Point At, double Radius)> islands)
    {
        // Assigned first so every early `return null` still leaves the out parameter set.
        islands = NoIslands;

        var legs = contest switch
        {
            Contest.ClosestToPin => ClosestToPinLegs(random),
            Contest.LongestDrive => LongestDriveLegs(random),
            _ => Legs(par, random),
        };
        bool isClosest = contest == Contest.ClosestToPin;
        double teeScale = Math.Max(size, MinTeeScale);
        // A quarter of non-closest tees get TeePalmRoom. At scale 1 the radius is about 101.2, or
        // 146.2 with the room.
        double teeRadius = (TeeReach + (!isClosest && random.NextDouble() < 0.25 ? TeePalmRoom : 0)) * teeScale;
        // Closest-to-pin greens are smaller and shrink no further than 0.7; other greens scale
        // fully with size.
        double greenRadius = isClosest ? Between(random, 75, 115) * Math.Max(size, MinPinGreenScale)
                                       : Between(random, 105, 175) * size;
        // Only ordinary holes may get an approach, with a 40% chance.
        double approach = contest == Contest.None && random.NextDouble() < 0.4 ? Between(random, 220, 320) * size : 0;
        // Next(1, 3) yields 1 or 2 bunkers.
        int greenBunkers = random.NextDouble() < 0.5 ? random.Next(1, 3) : 0;
        double greenIsland = greenRadius + (greenBunkers > 0 ? GreenBunkerReach * size : 0);
        // The approach island is centered greenRadius + 0.3 × approach back from the cup and has
        // radius 0.5 × approach, so its far edge sits greenRadius + 0.8 × approach out. For
        // example, green 140 and approach 250 give a reach of 340, while greenIsland is at most
        // 230.
        double greenReach = Math.Max(greenRadius + approach * 0.8, greenIsland);
        bool isLongDrive = contest == Contest.LongestDrive;
        double longHalf = LongFairwayHalf * Math.Max(size, MinLongFairwayScale);
        double pinTeeClear = 55 * teeScale;
        // Room the last leg must leave before the green: 55 × teeScale on a closest hole, the tee
        // island on any other one-leg hole, and otherwise 150 × size for the fairway island before
        // it.
        double lastStart = isClosest ? pinTeeClear : legs.Count == 1 ? teeRadius : 150 * size;

        // The last leg has to be long enough to carry from the island before it onto the green.
        var lastLeg = legs[^1];
        // On a long-drive hole the placeholder zero-length leg becomes longHalf + 0.6 ×
        // greenRadius, for example 420 + 84 = 504 at size 1 with green 140. Otherwise the drawn
        // length is raised if needed; a par 3 with tee 101.2 and reach 175 needs at least 296.2.
        legs[^1] = (isLongDrive ? longHalf + greenRadius * LongFairwayOnGreen
                                : Math.Max(lastLeg.Length, lastStart + NextGap + (isClosest ? greenRadius : greenReach)),
                    lastLeg.Turn);

        Point tee;
        double heading;
        if (previousGreen is { } green)
        {
            // The tee lands on a circle around the previous green, with a 40–240 walk between the
            // two island edges.
            double away = random.NextDouble() * 2 * Math.PI;
            tee = green.At + new Vector(Math.Cos(away), Math.Sin(away)) * (green.Radius + teeRadius + Between(random, WalkMin, WalkMax));
            // The first shot's heading stays within 110° of the direction pointing away from that
            // green.
            heading = away + Degrees(Between(random, -110, 110));
        }
        else
        {
            // With no green to start from, the tee is any point in the area, weighted by rectangle
            // size.
            tee = RandomPoint(area, random);
            heading = random.NextDouble() * 2 * Math.PI;
        }

        var route = new List<Point> { tee };
        var headings = new List<double>();
        foreach (var (length, turn) in legs)
        {
            // Every leg set starts with a zero turn, so the first heading is the drawn one.
            // headings[i] is the direction of leg i, and the route ends with one point more than
            // there are legs.
            heading += turn;
            headings.Add(heading);
            route.Add(route[^1] + new Vector(Math.Cos(heading), Math.Sin(heading)) * length);
        }

        islands = [(route[0], teeRadius)];
        var fairwaySizes = new List<(double Length, double Width)>();
        // Only route points between tee and cup get a fairway island, so par 3 and closest-to-pin
        // holes have none.
        for (int leg = 1; leg < route.Count - 1; leg++)
        {
            // After the first leg the island may use the room past the tee island. Later legs are
            // split in half between the two islands they join. For example, with legs 500 and 400,
            // tee 101.2 and reach 175, `before` is 378.8 and `after` is 400 − 195 = 205.
            double before = leg == 1 ? legs[leg - 1].Length - teeRadius - NextGap : (legs[leg - 1].Length - NextGap) * 0.5;
            double after = leg == route.Count - 2
                ? legs[leg].Length - (isLongDrive ? greenRadius * LongFairwayOnGreen : greenReach + NextGap)
                : (legs[leg].Length - NextGap) * 0.5;
            // Continuing that example, a drawn radius of 230 is cut to 205. On a long-drive hole
            // `after` works out to longHalf, so the radius is capped by the tee side alone.
            double radius = Math.Min(isLongDrive ? longHalf : Between(random, 190, 270) * size, Math.Min(before, after));
            // An island squeezed below 120 × size rejects the whole layout.
            if (radius < 120 * size)
            {
                return null;
            }

            bool bent = Math.Abs(legs[leg].Turn) > Degrees(20);
            // Turns over 20° allow wider fairways, up to 340 instead of 290. Long-drive fairways
            // are drawn 340–400.
            double width = Between(random, isLongDrive ? 340 : 220, isLongDrive ? 400 : bent ? 340 : 290) * size;
            // Width is capped at the island's diameter, which is also the fairway's length.
            fairwaySizes.Add((radius * 2, Math.Min(radius * 2, width)));
            islands.Add((route[leg], radius));
        }

        // Unit vector from the cup back along the last leg.
        Vector back = new Vector(Math.Cos(headings[^1]), Math.Sin(headings[^1])) * -1;
        Point approachAt = route[^1] + back * (greenRadius + approach * 0.3);
        int approachIndex = -1;
        if (approach > 0)
        {
            // The index is recorded before adding, so the green, added next, sits at approachIndex
            // + 1.
            approachIndex = islands.Count;
            islands.Add((approachAt, approach * 0.5));
        }

        islands.Add((route[^1], greenIsland));

        // Each island must fit the area, miss the keep-out boxes and stay HoleGap clear of every
        // island already placed on the course.
        foreach (var (at, radius) in islands)
        {
            if (!Fits(at, radius, area, avoid))
            {
                return null;
            }

            foreach (var other in occupied)
            {
                if ((other.At - at).Length < other.Radius + radius + HoleGap)
                {
                    return null;
                }
            }
        }

        // Islands of the hole keep apart, except the approach and its green, the long-drive
        // fairway and its green, and everything on a closest-to-pin hole.
        for (int first = 0; first < islands.Count; first++)
        {
            for (int second = first + 1; second < islands.Count; second++)
            {
                // The approach island is meant to overlap its green.
                if (first == approachIndex && second == first + 1)
                {
                    continue;
                }

                if (isClosest)
                {
                    continue;
                }

                // A long-drive hole has no approach, so its islands are tee, fairway and green,
                // and only fairway-to-green is exempt.
                if (isLongDrive && first == 1 && second == islands.Count - 1)
                {
                    continue;
                }

                // Neighbouring islands along the route need NextGap; any other pair needs
                // OtherGap.
                double gap = second == first + 1 ? NextGap : OtherGap;
                if ((islands[first].At - islands[second].At).Length < islands[first].Radius + islands[second].Radius + gap)
                {
                    return null;
                }
            }
        }

        // TeeToPinDistance is the rounded sum of leg lengths along the route, not the straight
        // tee-to-cup distance.
        var hole = new Hole
        {
            Number = number,
            Par = par,
            Contest = contest,
            Route = route,
            TeeToPinDistance = Math.Round(legs.Sum(l => l.Length)),
        };
        // The tee box is centered on the tee point and rotated to the first heading, converted to
        // degrees.
        hole.TeeLoc = new Tee
        {
            W = TeeLength * teeScale,
            H = TeeWidth * teeScale,
            X = route[0].X - TeeLength * teeScale * 0.5,
            Y = route[0].Y - TeeWidth * teeScale * 0.5,
            A = headings[0] * 180 / Math.PI,
        };
        hole.PinLoc = Pin.Create(route[^1], greenRadius, random.Next());

        // Each fairway points midway between its incoming and outgoing legs, so a dogleg fairway
        // sits at half the turn.
        for (int leg = 1; leg < route.Count - 1; leg++)
        {
            hole.Fairways.Add(MakeFairway(route[leg], (headings[leg - 1] + headings[leg]) * 0.5,
                                          fairwaySizes[leg - 1].Length, fairwaySizes[leg - 1].Width, random));
        }

        if (approach > 0)
        {
            // The approach fairway starts at the green's edge facing the tee and runs back along
            // the last leg. Its center sits at that edge plus 0.3 × approach.
            double edge = hole.PinLoc.EdgeToward(headings[^1] + Math.PI);
            hole.Fairways.Add(MakeFairway(route[^1] + back * (edge + approach * 0.3), headings[^1], approach,
                                          Between(random, 160, 220) * size, random));
        }

        // Order matters here: palms test IsInSand, so bunkers come first, and boulders avoid palm
        // trunks and use the returned clumps, so palms come before them.
        AddBunkers(hole, greenBunkers, headings[^1], size, random);
        var clumps = AddPalms(hole, islands, headings, legs, size, random);
        AddBoulders(hole, islands, clumps, size, random);
        return hole;
    }

    // --- Palms and boulders -----------------------------------------------------------------------

    private static List<(Point At, double Canopy, (Point At, double Radius) Island)> AddPalms(
        Hole hole, List<(Point At, double Radius)> islands, List<double> headings,
        List<(double Length, double Turn)> legs, double size, Random random)
    {
        // Unit vector for an angle in radians.
        Vector Heading(double radians) => new(Math.Cos(radians), Math.Sin(radians));

        Point tee = hole.Route[0];
        Point cup = hole.Route[^1];
        var clumps = new List<(Point At, double Canopy, (Point At, double Radius) Island)>();

        // A palm needs at least 40% of its canopy radius inside the island and must keep clear of
        // the line of play, the tee, the cup, sand and the tee box. Its center must also lie on
        // one of the hole's islands.
        bool CanPlant(Point center, double canopy, (Point At, double Radius) island)
            => (center - island.At).Length + canopy * 0.6 <= island.Radius
               && OffTheLine(hole.Route, center, canopy * PalmOverLine, size)
               && (center - tee).Length >= canopy + 10
               && (center - cup).Length >= canopy + 20
               && hole.Islands.Any(i => i.Contains(center))
               && !hole.IsInSand(center)
               && !hole.TeeLoc.Contains(center);

        void PlantClump(Point center, (Point At, double Radius) island)
        {
            double canopy = Between(random, 55, 78) * Math.Max(size, MinPalmScale);
            // Pushes the center out to exactly the distance OffTheLine asks for the first palm,
            // when it starts closer.
            center = AwayFromLine(hole.Route, center, canopy * PalmOverLine + ClearLane * size);

            var palms = new List<(Point At, double Canopy)>();
            // If the center itself cannot be planted, the loop below never runs and the clump is
            // dropped.
            if (CanPlant(center, canopy, island))
            {
                palms.Add((center, canopy));
            }

            // Aims for 2 or 3 palms within 12 tries.
            for (int wanted = random.Next(2, 4), attempt = 0; attempt < 12 && palms.Count > 0 && palms.Count < wanted; attempt++)
            {
                double angle = random.NextDouble() * 2 * Math.PI;
                Point next = center + Heading(angle) * canopy * Between(random, 0.7, 1.1);
                double nextCanopy = canopy * Between(random, 0.7, 0.95);
                // New palms may overlap their neighbours' canopies, but their centers must be at
                // least 45% of the two canopies' sum apart.
                if (!palms.Any(p => (p.At - next).Length < (p.Canopy + nextCanopy) * 0.45)
                    && CanPlant(next, nextCanopy, island))
                {
                    palms.Add((next, nextCanopy));
                }
            }

            // A single palm is not kept; a clump needs two or more.
            if (palms.Count < 2)
            {
                return;
            }

            // The whole clump is dropped if any of its canopies overlaps a palm already on the
            // hole.
            if (palms.Any(p => hole.Palms.Any(o => (o.GetCenterPoint() - p.At).Length < o.CanopyRadius + p.Canopy)))
            {
                return;
            }

            foreach (var (at, palmCanopy) in palms)
            {
                // Trunk radius is 7 × size, never below 5.
                hole.Palms.Add(new PalmTree(at, palmCanopy, Math.Max(5, 7 * size), random.Next()));
            }

            // Records the center after it was pushed off the line, for the boulders placed later.
            clumps.Add((center, canopy, island));
        }

        // Beside the tee, when its island has room past the tee box.
        double teeHalfDiagonal = Math.Sqrt(hole.TeeLoc.W * hole.TeeLoc.W + hole.TeeLoc.H * hole.TeeLoc.H) * 0.5;
        // A tee island without TeePalmRoom has a radius exactly equal to the half diagonal, so
        // only the tees that got the extra room pass this check.
        if (islands[0].Radius > teeHalfDiagonal + 1)
        {
            double side = random.Next(2) == 0 ? -1 : 1;
            // Aims 40–80° to one side of the first heading, just past the tee box corner plus the
            // clear lane.
            PlantClump(tee + Heading(headings[0] + Degrees(Between(random, 40, 80)) * side) * (teeHalfDiagonal + ClearLane), islands[0]);
        }

        // On the fairway islands: in the corner of a dogleg, and now and then to one side.
        for (int leg = 1; leg < hole.Route.Count - 1; leg++)
        {
            var island = islands[leg];
            double turn = legs[leg].Turn;
            Vector across = Heading((headings[leg - 1] + headings[leg]) * 0.5 + Math.PI / 2);
            // Across is +90° from the mean heading, and Math.Sign(turn) picks the side the leg
            // turns toward, so the clump goes on the inside of the dogleg.
            if (Math.Abs(turn) > Degrees(20) && random.NextDouble() < 0.6)
            {
                PlantClump(island.At + across * Math.Sign(turn) * island.Radius * Between(random, 0.3, 0.45), island);
            }

            if (random.NextDouble() < 0.4)
            {
                double side = random.Next(2) == 0 ? -1 : 1;
                Vector along = Heading((headings[leg - 1] + headings[leg]) * 0.5);
                // Anywhere within 40% of the radius along the fairway and 25–40% out to one side.
                PlantClump(island.At + along * island.Radius * Between(random, -0.4, 0.4)
                           + across * side * island.Radius * Between(random, 0.25, 0.4), island);
            }
        }

        // By the green.
        if (random.NextDouble() < 0.4)
        {
            var greenIsland = islands[^1];
            double side = random.Next(2) == 0 ? -1 : 1;
            double angle = headings[^1] + Degrees(Between(random, 25, 120)) * side;
            // Aims 25–120° off the last heading, at 70–95% of the pin's EdgeToward value in that
            // direction.
            PlantClump(cup + Heading(angle) * hole.PinLoc.EdgeToward(angle) * Between(random, 0.7, 0.95), greenIsland);
        }

        return clumps;
    }

    private static void AddBoulders(Hole hole, List<(Point At, double Radius)> islands,
                                    List<(Point At, double Canopy, (Point At, double Radius) Island)> clumps,
                                    double size, Random random)
    {
        Point tee = hole.Route[0];
        Point cup = hole.Route[^1];

        // Half the palm clumps get a boulder group within 0.5–1.1 canopy radii of the clump
        // center, on the clump's island.
        foreach (var (center, canopy, island) in clumps)
        {
            if (random.NextDouble() < 0.5)
            {
                double angle = random.NextDouble() * 2 * Math.PI;
                PlaceBoulders(center + new Vector(Math.Cos(angle), Math.Sin(angle)) * canopy * Between(random, 0.5, 1.1), island);
            }
        }

        // 40% of bunkers get a group just past their half length, placed on the island chosen by
        // NearestIsland.
        foreach (Bunker bunker in hole.Bunkers.ToList())
        {
            if (random.NextDouble() < 0.4)
            {
                double angle = random.NextDouble() * 2 * Math.PI;
                Point near = bunker.GetCenterPoint() + new Vector(Math.Cos(angle), Math.Sin(angle)) * bunker.W * 0.5 * Between(random, 0.9, 1.3);
                PlaceBoulders(near, NearestIsland(near));
            }
        }

        (Point At, double Radius) NearestIsland(Point p)
            => islands.OrderBy(i => (p - i.At).Length - i.Radius).First();

        void PlaceBoulders(Point near, (Point At, double Radius) island)
        {
            var stones = new List<(Point At, double Radius)>();
            // Aims for 3–5 stones within 40 tries, so most of the tries may be rejected.
            for (int wanted = random.Next(3, 6), attempt = 0; attempt < 40 && stones.Count < wanted; attempt++)
            {
                // The first stone is the big one at 34–44; the rest are 18–28, all scaled by size.
                double radius = (stones.Count == 0 ? Between(random, 34, 44) : Between(random, 18, 28)) * size;
                double angle = random.NextDouble() * 2 * Math.PI;
                Point at;
                if (stones.Count == 0)
                {
                    // The first try puts the lead stone exactly on `near`; later tries scatter it
                    // up to 30 × size away.
                    at = near + new Vector(Math.Cos(angle), Math.Sin(angle)) * (attempt == 0 ? 0 : Between(random, 0, 30) * size);
                }
                else
                {
                    var anchor = random.NextDouble() < 0.7 ? stones[0] : stones[random.Next(stones.Count)];
                    // Placing at 55–75% of the summed radii makes neighbouring stones overlap into
                    // a pile.
                    at = anchor.At + new Vector(Math.Cos(angle), Math.Sin(angle)) * (anchor.Radius + radius) * Between(random, 0.55, 0.75);
                }

                // The same kind of island, tee, cup, line, sand and tee-box rules as palms apply,
                // with wider tee and cup clearances. Stones must also not sit too deep in each
                // other or touch a palm trunk.
                if ((at - island.At).Length + radius * 0.6 > island.Radius
                    || (at - tee).Length < radius + 25
                    || (at - cup).Length < radius + 30
                    || !OffTheLine(hole.Route, at, radius, size)
                    || !hole.Islands.Any(i => i.Contains(at))
                    || hole.IsInSand(at)
                    || hole.TeeLoc.Contains(at)
                    || stones.Any(s => (s.At - at).Length < (s.Radius + radius) * 0.55)
                    || hole.Palms.Any(p => (p.GetCenterPoint() - at).Length < p.TrunkRadius + radius + 2))
                {
                    continue;
                }

                stones.Add((at, radius));
            }

            // Groups of fewer than three stones are discarded.
            if (stones.Count < 3)
            {
                return;
            }

            // Added in order of increasing Y.
            foreach (var (at, radius) in stones.OrderBy(s => s.At.Y))
            {
                hole.Boulders.Add(new Boulder(at, radius, random.Next()));
            }
        }
    }

    // --- The line of play -------------------------------------------------------------------------

    private static bool OffTheLine(IReadOnlyList<Point> route, Point center, double reach, double size)
        => (center - NearestOnLine(route, center)).Length >= reach + ClearLane * size;

    /// <summary>
    /// Projects p onto each route segment, clamping t to 0–1, and keeps the closest result. For a
    /// segment (0,0)–(100,0) and p = (30,40), t = 0.3, giving (30,0). A zero-length segment uses
    /// its start point.
    /// </summary>
    private static Point NearestOnLine(IReadOnlyList<Point> route, Point p)
    {
        Point nearest = route[0];
        for (int i = 1; i < route.Count; i++)
        {
            Vector segment = route[i] - route[i - 1];
            double t = segment.LengthSquared > 0
                ? Math.Clamp(Vector.Multiply(p - route[i - 1], segment) / segment.LengthSquared, 0, 1)
                : 0;
            Point onSegment = route[i - 1] + segment * t;
            if ((onSegment - p).Length < (nearest - p).Length)
            {
                nearest = onSegment;
            }
        }

        return nearest;
    }

    private static Point AwayFromLine(IReadOnlyList<Point> route, Point p, double distance)
    {
        Point nearest = NearestOnLine(route, p);
        Vector offset = p - nearest;
        // A point already far enough away is left alone. So is a point lying on the line, since it
        // has no direction to move in.
        if (offset.Length >= distance || offset.Length < 1e-6)
        {
            return p;
        }

        offset.Normalize();
        // Moves the point straight out from its nearest line point to exactly `distance`.
        return nearest + offset * distance;
    }

    // --- Bunkers and fairways ---------------------------------------------------------------------

    private static void AddBunkers(Hole hole, int greenBunkers, double finalHeading, double size, Random random)
    {
        Point pin = hole.PinLoc.GetCenterPoint();
        // Green bunkers alternate sides, starting on a random one.
        double side = random.Next(2) == 0 ? -1 : 1;
        for (int i = 0; i < greenBunkers; i++)
        {
            // Angles run 40–140° off the last heading, or only up to 90° on a closest-to-pin hole.
            double angle = finalHeading + Degrees(Between(random, 40, hole.Contest == Contest.ClosestToPin ? 90 : 140)) * side;
            double length = Between(random, 90, 130) * size;
            // The bunker center sits 15% of its length past the pin's EdgeToward value in that
            // direction. Adding Math.PI / 2 to the angle makes the bunker lie along the green's
            // rim.
            Point at = pin + new Vector(Math.Cos(angle), Math.Sin(angle)) * (hole.PinLoc.EdgeToward(angle) + length * 0.5 * 0.3);
            hole.Bunkers.Add(MakeBunker(at, angle + Math.PI / 2, length, Between(random, 60, 85) * size, random));
            side = -side;
        }

        // Fairway bunkers, never on the approach.
        int legFairways = hole.Route.Count - 2;
        // Leg fairways are added before the approach in TryLayout, so the first Route.Count − 2
        // fairways are exactly the leg ones.
        foreach (Fairway fairway in hole.Fairways.Take(legFairways))
        {
            if (random.NextDouble() < 0.35)
            {
                double heading = fairway.A * Math.PI / 180;
                Vector along = new(Math.Cos(heading), Math.Sin(heading));
                Vector across = new Vector(-along.Y, along.X) * (random.Next(2) == 0 ? -1 : 1);
                double length = Between(random, 80, 120) * size;
                // The bunker goes within ±25% of the fairway's length from its center, and 35% of
                // its width out to one side.
                Point at = fairway.GetCenterPoint() + along * Between(random, -0.25, 0.25) * fairway.W + across * fairway.H * 0.35;
                // The bunker is kept only if it ends within the fairway's half length from its
                // center; otherwise the fairway goes without one.
                if ((at - fairway.GetCenterPoint()).Length + length * 0.5 <= fairway.W * 0.5)
                {
                    hole.Bunkers.Add(MakeBunker(at, heading, length, Between(random, 55, 80) * size, random));
                }
            }
        }
    }

    private static Bunker MakeBunker(Point center, double heading, double length, double width, Random random)
        => new(random.Next())
        {
            W = length,
            H = width,
            X = center.X - length * 0.5,
            Y = center.Y - width * 0.5,
            A = heading * 180 / Math.PI,
        };

    private static Fairway MakeFairway(Point center, double heading, double length, double width, Random random)
        => new(random.Next())
        {
            W = length,
            H = width,
            X = center.X - length * 0.5,
            Y = center.Y - width * 0.5,
            A = heading * 180 / Math.PI,
        };

    // --- Legs: length and turn of each shot from the tee to the cup ---------------------------------

    private static List<(double Length, double Turn)> Legs(int par, Random random)
    {
        // Par 4 has two legs, with a 60% chance of a dogleg. Any other par gets three legs from
        // one draw: below 0.2 both later turns are straight, 0.2–0.4 dogleg then straight, 0.4–0.6
        // straight then dogleg, and above that both are doglegs.
        switch (par)
        {
            case 3:
                return [(Between(random, 280, 620), 0)];
            case 4:
                return [(Between(random, 420, 640), 0),
                        (Between(random, 300, 500), random.NextDouble() < 0.6 ? Dogleg(random) : Straight(random))];
            default:
                double pick = random.NextDouble();
                double secondTurn = pick < 0.2 ? Straight(random) : pick < 0.4 ? Dogleg(random) : pick < 0.6 ? Straight(random) : Dogleg(random);
                double thirdTurn = pick < 0.2 ? Straight(random) : pick < 0.4 ? Straight(random) : Dogleg(random);
                return [(Between(random, 420, 620), 0),
                        (Between(random, 360, 560), secondTurn),
                        (Between(random, 280, 420), thirdTurn)];
        }
    }

    private static List<(double Length, double Turn)> ClosestToPinLegs(Random random)
        => [(Between(random, 150, 215), 0)];

    /// <summary>
    /// The second leg's zero length is a placeholder that TryLayout always replaces, sized from the
    /// green.
    /// </summary>
    private static List<(double Length, double Turn)> LongestDriveLegs(Random random)
        => [(Between(random, 580, 620), 0), (0, Straight(random))];

    /// <summary>
    /// A 30–70° turn to either side.
    /// </summary>
    private static double Dogleg(Random random)
        => Degrees(Between(random, 30, 70)) * (random.Next(2) == 0 ? -1 : 1);

    private static double Straight(Random random)
        => Degrees(Between(random, -12, 12));

    // --- Helpers ----------------------------------------------------------------------------------

    private static bool Fits(Point center, double radius, List<Rect> area, List<Rect> avoid)
    {
        // The center must lie in some rectangle, and so must 16 points spaced around the circle.
        // They may fall in different rectangles, so an island can span adjoining ones.
        if (!area.Any(r => r.Contains(center)))
        {
            return false;
        }

        for (int i = 0; i < 16; i++)
        {
            double angle = 2 * Math.PI * i / 16;
            Point edge = center + new Vector(Math.Cos(angle), Math.Sin(angle)) * radius;
            if (!area.Any(r => r.Contains(edge)))
            {
                return false;
            }
        }

        foreach (Rect box in avoid)
        {
            // dx and dy are how far the center lies outside the box on each axis, 0 when within
            // its span. Together they give the distance to the nearest point of the box.
            double dx = Math.Max(Math.Max(box.Left - center.X, 0), center.X - box.Right);
            double dy = Math.Max(Math.Max(box.Top - center.Y, 0), center.Y - box.Bottom);
            if (dx * dx + dy * dy < radius * radius)
            {
                return false;
            }
        }

        return true;
    }

    private static Point RandomPoint(List<Rect> area, Random random)
    {
        // Picks in proportion to area. With rectangles of 100×100 and 300×100, the second is
        // chosen three times in four.
        double pick = random.NextDouble() * area.Sum(r => r.Width * r.Height);
        foreach (Rect r in area)
        {
            pick -= r.Width * r.Height;
            if (pick <= 0)
            {
                return new Point(Between(random, r.Left, r.Right), Between(random, r.Top, r.Bottom));
            }
        }

        // Reached only if rounding leaves `pick` just above zero after the last rectangle; it
        // falls back to that rectangle's center.
        Rect last = area[^1];
        return new Point(last.Left + last.Width * 0.5, last.Top + last.Height * 0.5);
    }

    private static double Between(Random random, double min, double max)
        => min + random.NextDouble() * (max - min);

    private static double Degrees(double degrees)
        => degrees * Math.PI / 180;

    private static Rect Deflate(Rect r, double by)
    {
        // Written with negations so a NaN size is also rejected. Callers drop the returned empty
        // rect.
        if (!(r.Width > 2 * by) || !(r.Height > 2 * by))
        {
            return Rect.Empty;
        }

        return new Rect(r.X + by, r.Y + by, r.Width - 2 * by, r.Height - 2 * by);
    }

    private static Rect Inflate(Rect r, double by)
        => new(r.X - by, r.Y - by, r.Width + 2 * by, r.Height + 2 * by);
}
